/*
 * Walks from the start page through the instructions to the game screen, checking each screen's
 * controls in three dumps. It also checks that clicking a name no visible element has is reported
 * by the host rather than ending the run.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void StartPageThenInstructionsThenGameScreen()
    {
        string output = HostRun.Run("frames 300\ndump\nclick PlayButton\nframes 30\ndump\nclick ContinueButton\nframes 30\ndump\nclick NoSuchButton\n");
        var dumps = HostRun.Dumps(output);
        Assert.Equal(3, dumps.Count);
        Assert.Contains("PlayButton", dumps[0]);
        Assert.Contains("ContinueButton", dumps[1]);
        Assert.DoesNotContain("PlayButton", dumps[1]);
        Assert.Contains("ctrToolBar ", dumps[2]);
        Assert.Contains("ctrToolBarCenter", dumps[2]);
        Assert.Contains("ctrToolBarRight", dumps[2]);
        Assert.Contains("movieBar", dumps[2]);
        Assert.Contains("\"0 lines\"", dumps[2]);
        Assert.DoesNotContain("Error", output);
        Assert.Contains("host: no visible element named NoSuchButton", output);
    }
}

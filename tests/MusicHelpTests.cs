/*
 * Covers the music popup and the help features through scripted runs. The music tests check that
 * the chosen song's player state follows the ride, the movie bar and an incoming message. The help
 * test steps through the toolbar help overlay, help mode and the scrolling information screen.
 * Unnamed controls are reached by screen coordinates.
 */
using Xunit;

public class MusicHelpTests
{
    const string Game = HostRun.GameScreen;
    // The left toolbar's music button (7th, unnamed) and song 3's row in the music popup.
    const string MusicButton = "down 16 237\nup 16 237\n";
    /// <summary>
    /// Pressing this row once plays the song and pressing it again stops it, as the first two dumps
    /// show.
    /// </summary>
    const string Song3Play = "down 458 227\nup 458 227\n";

    static string Line(string dump, string part)
    {
        // Returns an empty string when no line matches, so a missing element fails the Contains
        // checks below instead of passing null to them.
        return dump.Split('\n').FirstOrDefault(l => l.Contains(part)) ?? "";
    }

    [Fact]
    public void ChosenSongPlaysWithTheRideAndFollowsTheMovieBar()
    {
        // A drag draws a line, then song 3 is played and stopped in the popup. A click at 250,227
        // and OK make it the track's music, and reopening the popup and pressing OK leaves no
        // popup. The ride plays and stops, and the movie plays and pauses. Holding 730,565 for 20
        // frames leaves volume 0.74, then an incoming message arrives after the movie stops.
        string output = HostRun.Run(Game + "down 200 200\nmove 300 260\nmove 400 330\nup 400 330\n" + MusicButton +
            Song3Play + "dump\n" + Song3Play + "dump\ndown 250 227\nup 250 227\nclick butOK\n" + MusicButton + "click butOK\ndump\n" +
            "click ctrToolBarCenter.butPlay\nframes 120\ndump\nclick ctrToolBarCenter.butStop\nframes 30\ndump\n" +
            "click ctrToolBarCenter.butWatchMovie\nframes 30\nclick movieBar.btnPause\ndump\n" +
            "click movieBar.btnBackward\ndown 730 565\nframes 20\nup 730 565\ndump\n" +
            "click movieBar.butStop\npage AddMessage 1|bob@example.com|Hello\ndump\n");
        var d = HostRun.Dumps(output);
        // Eight dumps for eight dump commands keeps the indexes below aligned with the script.
        Assert.Equal(8, d.Count);
        string song3 = " source=http://localhost/music/song3.mp3 volume=";
        Assert.Contains("Playing" + song3, Line(d[0], "meMusic"));
        Assert.Contains("\"Pause\"", Line(d[0], "butPlayPause"));
        Assert.Contains("canStop", d[0]);
        Assert.Contains("Stopped" + song3, Line(d[1], "meMusic"));
        Assert.Contains("\"Song 3 - Loop\"", Line(d[2], "TextBlock txtSong @590"));
        Assert.DoesNotContain("popup:", d[2]);
        Assert.Contains("Playing" + song3, Line(d[3], "meMusic"));
        // The last token of the progress slider line moved away from value=0 while the ride
        // played.
        Assert.NotEqual("value=0", Line(d[3], "Slider progress").Split(' ').Last());
        Assert.Contains("Stopped" + song3, Line(d[4], "meMusic"));
        Assert.Contains("Paused" + song3, Line(d[5], "meMusic"));
        Assert.Contains("\"Play\"", Line(d[5], "butPlayPause"));
        // After the bar's backward button and the held press, the music plays again at volume
        // 0.74.
        Assert.Contains("Playing" + song3 + "0.74", Line(d[6], "meMusic"));
        Assert.Contains("Stopped" + song3, Line(d[7], "meMusic"));
        Assert.Contains("Playing", Line(d[7], "sound35"));
        Assert.DoesNotContain("Error", output);
    }

    [Fact]
    public void SongFromTheListWithNoneSelectedGivesNoSong()
    {
        // Choosing the list option without picking a song leaves both the song label and the
        // player source empty, and playing the ride raises no error.
        string output = HostRun.Run(Game + MusicButton + "click optSongList\nclick butOK\nclick ctrToolBarCenter.butPlay\nframes 10\ndump\n");
        var d = HostRun.Dumps(output);
        Assert.Contains("\"\"", Line(d[0], "TextBlock txtSong @590"));
        Assert.Contains("Stopped source= ", Line(d[0], "meMusic"));
        Assert.DoesNotContain("Error", output);
    }

    [Fact]
    public void HelpOverlayAndHelpModeAndInformation()
    {
        // Information opens and sits for 600 frames, then the click at 240,190 replays its scroll.
        // That click comes 10 s in, so the rate is 60 frames per second. d[5] is taken 1500 frames
        // (25 s) after opening and d[6] 1900 frames (about 31.7 s) after, past the 30 s mark where
        // the replayed scroll ends.
        string output = HostRun.Run(Game + "click ctrToolBarRight.imgHelp\nover canPencil\ndump\nover canFlag\ndump\nclick canClose\ndump\n" +
            "key H\nover pencilB\ndump\nkey H\ndump\nclick ctrToolBarRight.imgInformation\nframes 600\ndown 240 190\nup 240 190\n" +
            "frames 900\ndump\nframes 400\ndump\nclick canClose\ndump\n");
        var d = HostRun.Dumps(output);
        Assert.Equal(8, d.Count);
        Assert.Contains("uc_ToolbarHelp ctrToolbarHelp", d[0]);
        Assert.Contains("\"Pencil (Q)", Line(d[0], "txtHelp"));
        Assert.Contains("\"Flag (I)", Line(d[1], "txtHelp"));
        Assert.DoesNotContain("popup:", d[2]);
        Assert.DoesNotContain("ctrToolbarHelp", d[2]);
        Assert.Contains("pop_Help", d[3]);
        Assert.Contains("help_text_pencil", d[3]);
        Assert.DoesNotContain("popup:", d[4]);
        // The image replayed the 20 s scroll 10 s in, so 25 s after opening it has not ended yet.
        Assert.Contains("textScroll @280,430", d[5]);
        Assert.Contains("textScroll @280,-210", d[6]);
        Assert.DoesNotContain("popup:", d[7]);
        Assert.DoesNotContain("Error", output);
    }

    [Fact]
    public void ClosingTheHelpPopupEndsHelpModeInTheGame()
    {
        // Ended by the popup's X, then by H, with the mouse last left a panel button in help mode.
        var d = HostRun.Dumps(HostRun.Run(Game + "key H\nover pencilB\nover trashB\nmove 400 300\nclick canClose\n" +
            "move 100 200\ndown 100 200\nmove 250 290\nmove 250 290\nup 250 290\nkey H\ndump\nover trashB\nmove 400 300\nkey H\n" +
            "move 100 400\ndown 100 400\nmove 250 490\nmove 250 490\nup 250 490\ndump\n"));
        // The counts show that each drag after help mode ends draws a line: "1 lines" after the X
        // and "2 lines" after the second H.
        Assert.Contains("pop_Help", d[0]);
        Assert.Contains("\"1 lines\"", d[0]);
        Assert.Contains("\"2 lines\"", d[1]);
    }
}

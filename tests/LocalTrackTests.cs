using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// Jobs 8-9: the save popup's local tracks (isolated storage) and the import from the page's track store.
public class LocalTrackTests
{
    const string Start = HostRun.GameScreen;
    const string OpenSave = "down 16 271\nup 16 271\n"; // the left toolbar's 8th button (ChooseSaveTrack)

    static string SaveAs(string name) { return OpenSave + "text txtTrackName " + name + "\nclick butSave\nframes 30\n"; }

    // The black track lines of a dump: "M x1,y1 L x2,y2" in the track layer.
    static string[] Lines(string dump)
    {
        return Regex.Matches(dump, "Path @-16,-24 .*stroke=#FF000000 .*data=\"(M [0-9.]+,[0-9.]+ L [0-9.]+,[0-9.]+)\"")
            .Select(m => m.Groups[1].Value).OrderBy(s => s).ToArray();
    }

    static string StoreFolder(string dataDir)
    {
        return Path.GetDirectoryName(Directory.GetFiles(dataDir, "LineRider.xml", SearchOption.AllDirectories).Single());
    }

    static string TrackFile(string dataDir, string name)
    {
        string folder = StoreFolder(dataDir);
        string line = File.ReadAllLines(Path.Combine(folder, "LineRider.xml")).Single(l => l.TrimStart('\uFEFF').StartsWith(name + "|"));
        return File.ReadAllText(Path.Combine(folder, line.Split('|')[1]));
    }

    [Fact]
    public void SavedTracksOutliveARestart_LoadResaveAndDelete()
    {
        string dir = Path.Combine(Path.GetTempPath(), "lr-data-" + Guid.NewGuid());
        string first = HostRun.RunIn(dir, Start + "key Q\ndown 100 200\nmove 200 260\nmove 300 280\nmove 400 340\nmove 400 340\nup 400 340\n" +
            "key Y\nframes 120\nkey U\ndump\n" + SaveAs("hill") + "down 100 450\nmove 300 500\nup 300 500\n" + SaveAs("low|valley"));
        string hill = TrackFile(dir, "hill");
        string[] hillLines = Lines(HostRun.Dumps(first)[0]);
        Assert.Equal(3, hillLines.Length);

        // Read and written again where a comma is the decimal separator.
        string output = HostRun.RunInCulture("de_DE.UTF-8", dir, Start + OpenSave + "dump\nselect lbTracks 0\nclick butLoad\nframes 10\ndump\n" +
            "click butWatchMovie\nframes 60\ndump\nclick butStop\nframes 30\n" + SaveAs("hill") + OpenSave + "dump\n" +
            "select lbTracks 0\nclick butDelete\nframes 15\nclick butConfirmNo\nframes 5\ndump\nclick butDelete\nframes 15\nclick butConfirmYes\nframes 5\n" +
            // a straight line from near the loaded track's free end snaps onto it
            "key W\ndown 404 344\nmove 470 400\nmove 470 400\nup 470 400\n" + OpenSave + "dump\n");
        Assert.DoesNotContain("Error", output);
        var d = HostRun.Dumps(output);
        Assert.Equal(6, d.Count);
        Assert.Matches("\"hill\"(.|\n)*\"low\\|valley\"", d[0].Substring(d[0].IndexOf("popup:")));
        Assert.Equal(hillLines, Lines(d[1]));
        Assert.Contains("Ellipse StartPoint", d[1]);
        Assert.Matches("barProg .*scale\\(0\\.[1-9]", d[2]);
        Assert.Matches("\"low\\|valley\"(.|\n)*\"hill\"", d[3].Substring(d[3].IndexOf("popup:")));
        Assert.Contains("butDelete", d[4]);
        Assert.DoesNotContain("canVerifyDeletion", d[4]);
        string popup = d[5].Substring(d[5].IndexOf("popup:"));
        Assert.Contains("\"hill\"", popup);
        Assert.DoesNotContain("\"low|valley\"", popup);
        Assert.Contains("data=\"M 416,364 L 486,424\"", d[5]);

        // The index holds one line per track, and only the files it names stay in the store.
        string folder = StoreFolder(dir);
        string index = File.ReadAllText(Path.Combine(folder, "LineRider.xml")).TrimStart('\uFEFF');
        Assert.Matches("^hill\\|[0-9a-f-]{36}\\.track\\r?\\n$", index);
        Assert.Equal(new[] { "LineRider.xml", index.Split('|')[1].Trim() }.Order(), Directory.GetFiles(folder).Select(Path.GetFileName).Order());

        // Load and save again give back the same track: lines with their links, start point, movie frames.
        var before = XDocument.Parse(hill.Trim().TrimStart('\uFEFF')).Root;
        var after = XDocument.Parse(TrackFile(dir, "hill").Trim().TrimStart('\uFEFF')).Root;
        Assert.Contains(before.Elements("LRTLD"), l => l.Value == "False|1|1|0|2|0|0|216|316|284|304");
        Assert.Equal(before.Elements("LRTLD").Select(l => l.Value).OrderBy(s => s), after.Elements("LRTLD").Select(l => l.Value).OrderBy(s => s));
        Assert.True(before.Elements("movieData").Count() > 10);
        before.Elements("LRTLD").Remove();
        after.Elements("LRTLD").Remove();
        Assert.Equal(before.ToString(), after.ToString());
    }

    [Fact]
    public void ImportFromThePagesTrackStore()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "linerider.sln"))) root = root.Parent;
        string json = Path.Combine(root.FullName, "stubs", "SilverlightHost", "flash-tracks.json");
        string output = HostRun.Run(Start + OpenSave + "click btnScroll\nframes 30\nclick butImport\nframes 2\ndump\n" +
            "select lbOldTracks 0\nclick butImport\nframes 10\nkey Q\ndown 300 450\nmove 400 480\nmove 400 480\nup 400 480\ndump\nkey Y\nframes 90\ndump\n",
            "--flash-tracks", json);
        Assert.DoesNotContain("Error", output);
        var d = HostRun.Dumps(output);
        Assert.Contains("ListBoxItem @200,320 300x22 \"slope\"", d[0]);
        Assert.Contains("txtImportFeedBack @200,426 300x16 \"Sorry unable to import your track!\"", d[0]);
        Assert.Contains("page: SLtoFL_GetTrackListData(slope)", output);
        // The track's lines, the start point, and a line drawn under the mouse (the layer sits at -16,-24).
        Assert.Equal(new[] { "M 300,250 L 500,270", "M 316,474 L 416,504", "M 500,270 L 700,230", "M 90,150 L 300,250" }, Lines(d[1]));
        Assert.Contains("Ellipse StartPoint @74,66", d[1]);
        Assert.Contains("\"4 lines\"", d[1]);
        // After 1.5 s the rider (its scarf's first point) is on the first line, y = 150 + (x - 90) * 100 / 210.
        var m = Regex.Match(d[2], "stroke=#FFD20202 .*data=\"M ([0-9.]+),([0-9.]+)");
        double x = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), y = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
        Assert.True(x > 120 && Math.Abs(y - (150 + (x - 90) * 100 / 210)) < 20, x + "," + y);
    }

    [Fact]
    public void EmptyTrackWritesNothing_UnusableStoreShowsTheFailedPopup()
    {
        string dir = Path.Combine(Path.GetTempPath(), "lr-data-" + Guid.NewGuid());
        string output = HostRun.RunIn(dir, Start + SaveAs("nothing") + "dump\n");
        Assert.DoesNotContain("Error", output);
        Assert.Equal(new[] { "LineRider.xml" }, Directory.GetFiles(StoreFolder(dir)).Select(Path.GetFileName));
        Assert.Equal(0, new FileInfo(Path.Combine(StoreFolder(dir), "LineRider.xml")).Length);

        // A data folder under a plain file: GetUserStoreForApplication throws, so the store is disabled.
        string file = Path.GetTempFileName();
        output = HostRun.RunIn(Path.Combine(file, "data"), Start + OpenSave + "dump\nclick butNo\nframes 2\ndump\n");
        Assert.DoesNotContain("Error", output);
        var d = HostRun.Dumps(output);
        Assert.Contains("pop_IsolatedStorageFailed", d[0]);
        Assert.DoesNotContain("popup:", d[1]);
        Assert.DoesNotContain("pop_SaveTrack", output);
    }
}

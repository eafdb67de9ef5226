using System.Diagnostics;

// Runs the game in the host program, as the README's start command does, with a script.
static class HostRun
{
    // From the start page through the instructions to the game screen.
    public const string GameScreen = "frames 300\nclick PlayButton\nframes 30\nclick ContinueButton\nframes 30\n";

    public static string Run(string script, params string[] options)
    {
        return RunIn(Path.Combine(Path.GetTempPath(), "lr-data-" + Guid.NewGuid()), script, options);
    }

    // dataDir holds the user's files (isolated storage); runs given the same one share them.
    public static string RunIn(string dataDir, string script, params string[] options)
    {
        return RunInCulture(null, dataDir, script, options);
    }

    // As RunIn, with the host's culture set by the locale (e.g. de_DE.UTF-8), or the tests' own for null.
    public static string RunInCulture(string locale, string dataDir, string script, params string[] options)
    {
        string dir = AppContext.BaseDirectory;
        string file = Path.Combine(Path.GetTempPath(), "lr-script-" + Guid.NewGuid() + ".txt");
        File.WriteAllText(file, script);
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.Environment["XDG_DATA_HOME"] = dataDir;
        if (locale != null) psi.Environment["LC_ALL"] = locale;
        psi.ArgumentList.Add(Path.Combine(dir, "SilverlightHost.dll"));
        foreach (var o in options) psi.ArgumentList.Add(o);
        psi.ArgumentList.Add(file);
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        File.Delete(file);
        return output + err.Result;
    }

    // The dump blocks of the output, in order.
    public static List<string> Dumps(string output)
    {
        var dumps = new List<string>();
        foreach (var line in output.Split('\n'))
        {
            if (line.StartsWith("scrHostContainer ")) dumps.Add("");
            if (dumps.Count > 0) dumps[^1] += line + "\n";
        }
        return dumps;
    }
}

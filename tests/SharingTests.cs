/*
 * Exercises movie sharing against a local sharing service started for each test. It covers account
 * login, upload, listing, loading, deleting, opening a public movie from a query, an upload the
 * service fails, and attaching a chosen movie to a messenger reply. Server starts the service with
 * a fresh temporary data folder, optionally seeded with movie files, and waits for its listening
 * line. Dispose kills it at the end of the test's using scope. Tests read the stored movie files
 * to check what was saved.
 */
using System.Diagnostics;
using Xunit;

public class SharingTests
{
    const string GameScreen = HostRun.GameScreen;
    const string MovieButton = "down 16 309\nup 16 309\nframes 2\n";
    // A straight line from ({0}, 300) to ({1}, 300); the last move is repeated before up.
    const string Line = "key W\ndown {0} 300\nmove {1} 300\nmove {1} 300\nup {1} 300\n";

    // The movie-sharing service replacement on the loopback, its data in a temp folder; while another
    // run holds the port, it waits and tries again.
    sealed class Server : IDisposable
    {
        public readonly string Movies;
        readonly Process process;

        public Server(Action<string> seed = null)
        {
            // A new Guid per server keeps each run's movies apart.
            string data = Path.Combine(Path.GetTempPath(), "lr-cloud-" + Guid.NewGuid());
            Movies = Path.Combine(data, "movies");
            Directory.CreateDirectory(Movies);
            seed?.Invoke(Movies);
            string dir = AppContext.BaseDirectory, root = dir;
            while (!File.Exists(Path.Combine(root, "linerider.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // Mirrors the test build path onto the service project: output under tests/bin/Debug/
            // maps to stubs/CloudServer/bin/Debug/CloudServer.dll.
            string dll = Path.Combine(root, "stubs/CloudServer", Path.GetRelativePath(Path.Combine(root, "tests"), dir), "CloudServer.dll");
            // Retries every 2 s and fails the assertion once 3 minutes have passed without the
            // service listening.
            for (var until = DateTime.Now.AddMinutes(3); ; Thread.Sleep(2000))
            {
                var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (var a in new[] { dll, "--data", data }) psi.ArgumentList.Add(a);
                var p = Process.Start(psi);
                var listening = new TaskCompletionSource<bool>();
                // The first stdout line starting with "listening" completes with true. End of
                // output (null Data) completes with false, so a process that exits does not hold
                // the 60 s wait. TrySetResult ignores later lines.
                p.OutputDataReceived += (s, e) => { if (e.Data == null || e.Data.StartsWith("listening")) listening.TrySetResult(e.Data != null); };
                // stderr is read and dropped so the redirected pipe keeps draining.
                p.ErrorDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                if (listening.Task.Wait(60000) && listening.Task.Result) { process = p; return; }
                p.Kill();
                p.WaitForExit();
                Assert.True(DateTime.Now < until, "the sharing service could not listen");
            }
        }

        public void Dispose() { process.Kill(); process.WaitForExit(); }
    }

    [Fact]
    public void LogInUploadListLoadDeleteThenOpenThePublicMovieReadOnly()
    {
        using var server = new Server();
        // The first login with dex fails. From dex, Back leaves de, "**o" adds o after the two
        // masked characters, and "**m*" puts m third, giving demo. The list then holds ramp
        // (public, 1 line) and loop (2 lines); index 1 loads loop and is then deleted.
        string output = HostRun.Run(GameScreen + string.Format(Line, 100, 150) + MovieButton +
            "click registerAccount\ntext txtUserName demo\ntext txtPassword dex\nclick butOK\nframes 600\ndump\n" +
            // Back takes the character before the caret; one typed in the middle goes in there.
            "click txtPassword\nkey Back\ntext txtPassword **o\ntext txtPassword **m*\nclick butOK\nframes 600\n" +
            "text txtMovieName ramp\nclick chkPublic\nclick butSave\nframes 600\ndump\n" +
            string.Format(Line, 200, 250) + MovieButton + "frames 600\ntext txtMovieName loop\nclick butSave\nframes 600\n" +
            string.Format(Line, 300, 350) + MovieButton + "frames 600\ndump\n" +
            "select lbMovies 1\nclick butLoad\nframes 600\ndump\n" +
            MovieButton + "frames 600\nselect lbMovies 1\nclick butDelete\ndump\nclick butConfirmYes\nframes 600\ndump\n");
        var dumps = HostRun.Dumps(output);
        Assert.Contains("page: Navigate http://localhost/linerider/register.html (_blank)", output);
        Assert.Contains("\"There was a problem logging in.\"", dumps[0]);
        Assert.Contains("\"uploadingCompleted\"", dumps[1]);
        Assert.Contains("\"3 lines\"", dumps[2]);
        Assert.Matches("\"ramp \\([0-9.]+kb\\)\"[^\n]*\n[^\n]*\"loop \\([0-9.]+kb\\)\"", dumps[2]);
        Assert.Contains("\"2 lines\"", dumps[3]);
        Assert.DoesNotContain("pop_ShareMovie", dumps[3]);
        Assert.Contains("Button butConfirmYes", dumps[4]);
        Assert.Contains("\"ramp (", dumps[5]);
        Assert.DoesNotContain("\"loop (", dumps[5]);
        string movie = Assert.Single(Directory.GetFiles(server.Movies));
        // The stored file's first lines are user, movie name and the public flag set by chkPublic,
        // in the same layout as the seeded files below.
        Assert.Equal(new[] { "demo", "ramp", "Y" }, File.ReadAllLines(movie).Take(3));

        // The second run opens the remaining movie by its file name as movieId; it holds ramp's
        // single line and is read-only.
        string shared = HostRun.Run(GameScreen + "click butOK\nframes 600\ndump\nclick btnPencil\nframes 2\ndump\n",
            "--query", "movieId=" + Path.GetFileNameWithoutExtension(movie));
        dumps = HostRun.Dumps(shared);
        Assert.Contains("\"1 lines\"", dumps[0]);
        Assert.DoesNotContain("pop_LoadPublicMovie", dumps[0]);
        Assert.Contains("pop_MovieReadOnly", dumps[1]);
        Assert.DoesNotContain("Unhandled Error", output + shared);
    }

    [Fact]
    public void AnUploadThatTheServiceFailsIsReportedAndTheNextUploadIsSent()
    {
        // A movie whose stored time is not a number makes the service fail while listing after an upload.
        using var server = new Server(movies =>
            File.WriteAllLines(Path.Combine(movies, new string('c', 32) + ".txt"), ["demo", "bad", "N", "x", "", "1", "00"]));
        string upload = "frames 600\ntext txtMovieName {0}\nclick butSave\nframes 600\ndump\n";
        string output = HostRun.Run(GameScreen + string.Format(Line, 100, 150) + MovieButton +
            "text txtUserName demo\ntext txtPassword demo\nclick butOK\n" + string.Format(upload, "ramp") +
            string.Format(Line, 200, 250) + MovieButton + string.Format(upload, "loop"));
        var dumps = HostRun.Dumps(output);
        Assert.Matches("txtFeedback [^\n]*\"error\"", dumps[0]);
        // The seeded file plus both uploads: ramp was stored although its upload was reported as
        // an error, and loop was sent after it.
        Assert.Equal(3, Directory.GetFiles(server.Movies).Length);
    }

    [Fact]
    public void ChooseListAfterTheMessengerLoginLeavesPrivateMoviesOutAndAttachesTheChosenOnce()
    {
        using var server = new Server(movies =>
        {
            File.WriteAllLines(Path.Combine(movies, new string('a', 32) + ".txt"), ["rider", "mine", "N", "1", "", "1", "00"]);
            File.WriteAllLines(Path.Combine(movies, new string('b', 32) + ".txt"), ["rider", "shared", "Y", "2", "", "1", "00"]);
        });
        string output = HostRun.Run(GameScreen + "page AddMessage Friend|hello|friend@example.com\nclick imgReply\nclick butAttachMovie\n" +
            "text txtUserName rider\ntext txtPassword ice&snow\nclick butOK\nframes 600\ndump\nselect lbMovies 0\nclick butOK\ndump\n" +
            "text popSendMessage.txtMessage hi {there}\nclick popSendMessage.butSend\n");
        var dumps = HostRun.Dumps(output);
        Assert.Contains("\"shared (0.001kb)\"", dumps[0]);
        Assert.DoesNotContain("\"mine (", dumps[0]);
        Assert.Contains("\"Movie: shared (0.001kb)\"", dumps[1]);
        // Splitting on the call gives one more part than it occurs, so 3 parts means it was called
        // twice.
        Assert.Equal(2, output.Split("page: SLtoJS_PrepareConversation(friend@example.com)").Length - 1);
        // The text as written, and the link to the chosen public movie.
        Assert.Matches("page: SLtoJS_AddMessage\\(friend@example.com, hi \\{there\\}(.|\n)*\\[shared \\(0.001kb\\)\\] - http://localhost/linerider/\\?movieId=" + new string('b', 32) + "\\)", output);
    }
}

/*
 * Tests the ride physics end to end through scripted runs: sled motion, the binding breaking, the
 * view following, stopping, resuming from the flag, movie replay with its bar controls, and slow
 * motion. It also drives Stick, the floor line types and movie interpolation directly on
 * LineRiderSL objects and the Globals instance. Helpers pull the sled's translation and transform
 * out of dumps with regular expressions.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using LineRiderSL;
using Xunit;

public class RideTests
{
    // Game screen, then a slope, a steep drop and a red floor drawn with the line tool.
    const string Track = HostRun.GameScreen +
        "key W\ndown 100 200\nmove 250 290\nmove 250 290\nup 250 290\ndown 250 290\nmove 300 520\nmove 300 520\nup 300 520\n" +
        "key D2\ndown 300 520\nmove 780 530\nmove 780 530\nup 780 530\n";

    static string Repeat(string s, int n) { return string.Concat(Enumerable.Repeat(s, n)); }

    // The sled's translation (track coordinates) in a dump, or null when the rider is hidden.
    static double[] Sled(string dump)
    {
        // A line such as Canvas sanke ... translate(12.5,40) gives {12.5, 40}. The invariant
        // culture keeps "." as the decimal point on any machine.
        var m = Regex.Match(dump, @"Canvas sanke .*translate\(([-\d.]+),([-\d.]+)\)");
        if (!m.Success) return null;
        return new[] { double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
    }

    /// <summary>
    /// Returns the sled's whole transform text, or "" when no sled is shown. Poses are compared as
    /// exact strings.
    /// </summary>
    static string Pose(string dump) { return Regex.Match(dump, @"Canvas sanke .*(transform=.*)").Groups[1].Value; }

    // The two binding links are drawn (black, two segments) only while the rider sits on the sled.
    static bool Bound(string dump) { return Regex.IsMatch(dump, "stroke=#FF000000 fill=#FF000000 data=\"M [^M\"]*M"); }

    [Fact]
    public void RideFallsSlidesCrashesStopsAndResumesFromTheFlag()
    {
        var d = HostRun.Dumps(HostRun.Run(Track + "click butPlay\nframes 20\ndump\nframes 20\ndump\nframes 160\ndump\n" +
            "click butStop\ndump\nkey Y\nframes 40\nkey I\nframes 10\nkey U\ndump\nkey Y\ndump\n"));
        Assert.Equal(6, d.Count);
        double[] a = Sled(d[0]), b = Sled(d[1]);
        // Y grows downward, so a larger y means the sled fell.
        Assert.True(b[0] > a[0] + 5 && b[1] > a[1] + 5, "the rider slides down and along the slope");
        Assert.True(Bound(d[1]));
        Assert.False(Bound(d[2]), "the binding broke on landing after the drop");
        // The view (track and rider layers) follows the rider.
        var view = Regex.Matches(d[0] + d[2], @"Canvas (@\S+) 32x48 transform=scale\(2,2\)");
        Assert.NotEqual(view[0].Groups[1].Value, view[2].Groups[1].Value);
        // Stopped (toolbar, then U): the editor again, the lines in their colours.
        Assert.Null(Sled(d[3]));
        Assert.Null(Sled(d[4]));
        // The first slope's drawing points 100,200 and 250,290 appear shifted by 15,25 in the path
        // data.
        Assert.Contains("fill=#FF0066FF data=\"M 115,225 L 265,315\"", d[4]);
        Assert.Contains("stroke=#FFCC0000", d[4]);
        Assert.Contains("\"3 lines\"", d[4]);
        var flag = Regex.Match(d[4], @"Canvas flag .*translate\(([-\d.]+),([-\d.]+)\)");
        Assert.True(flag.Success, "the flag is shown");
        double fx = double.Parse(flag.Groups[1].Value, CultureInfo.InvariantCulture), fy = double.Parse(flag.Groups[2].Value, CultureInfo.InvariantCulture);
        var resumed = Sled(d[5]);
        Assert.True(Math.Abs(resumed[0] - fx) < 6 && Math.Abs(resumed[1] - fy) < 6, "the next ride starts at the flag");
        Assert.True(resumed[0] > a[0] + 5);
    }

    [Fact]
    public void MovieReplaysTheRideWithPauseReverseScrubVolumeAndStop()
    {
        string script = Track + "key Y\n" + Repeat("frames 2\ndump\n", 12) + "frames 100\nkey U\n" +
            "click butWatchMovie\n" + Repeat("frames 2\ndump\n", 12) +
            "click movieBar.btnBackward\nframes 10\ndump\nclick movieBar.btnPause\nframes 10\ndump\nframes 10\ndump\n" +
            "down 385 565\nframes 40\nup 385 565\ndump\ndown 700 565\nframes 30\nup 700 565\nclick movieBar.butStop\nframes 20\ndump\n";
        var d = HostRun.Dumps(HostRun.Run(script));
        Assert.Equal(29, d.Count);
        var ride = d.Take(12).Select(Pose).ToList();
        var replay = d.Skip(12).Take(12).Select(Pose).ToList();
        // Every fourth frame is stored and shown as recorded; the frames between are interpolated.
        Assert.True(replay.Distinct().Count() >= 10);
        Assert.Equal(new[] { ride[0], ride[4], ride[8] }, new[] { replay[0], replay[4], replay[8] });
        Assert.DoesNotContain(replay[2], ride);
        // d[23] is the last forward replay dump, so a smaller x in d[24] means the sled moved
        // back.
        Assert.True(Sled(d[24])[0] < Sled(d[23])[0], "reverse plays backwards");
        // While paused, poses 10 frames apart are identical.
        Assert.Equal(Pose(d[25]), Pose(d[26]));
        Assert.NotEqual(Pose(d[26]), Pose(d[27]));
        double knob = double.Parse(Regex.Match(d[27], @"Image knob @([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        // With the press held at x 385, the knob lands near (385 − 107) / 557 ≈ 0.50 along the
        // bar, inside the range from 329.8 to 441.2.
        Assert.InRange(knob, 107 + 557 * 0.4, 107 + 557 * 0.6);
        double volume = double.Parse(Regex.Match(d[28], @"barVolume .*scale\(([\d.]+),").Groups[1].Value, CultureInfo.InvariantCulture);
        Assert.InRange(volume, 0.24, 0.26);
        Assert.Contains("toolbarMain @0,3", d[28]);
        Assert.Null(Sled(d[28]));
    }

    [Fact]
    public void SlowMotionStepsOnceInFourFramesAlsoOnceTheRecordingIsFull()
    {
        // After an 11000-frame ride, key M and then the centre toolbar's button each give eight
        // dumps two frames apart. Two or three distinct poses means the pose still changes, but
        // far less often than once per dump.
        var d = HostRun.Dumps(HostRun.Run(Track + "key Y\nframes 11000\nkey M\n" + Repeat("frames 2\ndump\n", 8) +
            "key M\nclick butSlowMotion\n" + Repeat("frames 2\ndump\n", 8)));
        Assert.InRange(d.Take(8).Select(Pose).Distinct().Count(), 2, 3);
        // The centre toolbar's button does the same, and opens no popup.
        Assert.InRange(d.Skip(8).Select(Pose).Distinct().Count(), 2, 3);
        Assert.DoesNotContain("popup:", d[15]);
    }

    [Fact]
    public void SticksKeepTheirLengthAndTheBindingBreaksPastItsEndurance()
    {
        var s = new Stick(new LineRiderSL.Point(0, 0), new LineRiderSL.Point(10, 0));
        s.b.x = 14;
        // A plain Stick stretched to 14 is pulled back to length 10; a RepellStick stretched the
        // same way stays at 14.
        s.satisfyDistance();
        Assert.Equal(10, s.b.x - s.a.x, 9);
        var r = new RepellStick(new LineRiderSL.Point(0, 0), new LineRiderSL.Point(10, 0));
        r.b.x = 14;
        r.satisfyDistance();
        Assert.Equal(14, r.b.x);

        // crash is static and shared by every BindStick, so it is reset before this check and
        // again after it. This way neither this check nor later tests see a crash left over.
        BindStick.crash = false;
        var bind = new BindStick(new LineRiderSL.Point(0, 0), new LineRiderSL.Point(10, 0), 0.057);
        var other = new BindStick(new LineRiderSL.Point(0, 0), new LineRiderSL.Point(10, 0), 0.057);
        bind.b.x = 10.2;
        // A stretch of 10.2 is within the 0.057 endurance: the call returns false and the length
        // goes back to 10.
        Assert.False(bind.satisfyDistance());
        Assert.Equal(10, bind.b.x - bind.a.x, 9);
        bind.b.x = 30;
        Assert.True(bind.satisfyDistance());
        Assert.True(BindStick.crash);
        // other was never stretched, yet it also returns true, because the crash set by bind is
        // shared.
        Assert.True(other.satisfyDistance());
        BindStick.crash = false;
    }

    [Fact]
    public void RedLinesSpeedTheRiderUpAndSceneryLetsItThrough()
    {
        // A point dropped onto each flat line, under gravity, for 30 steps.
        FloorBase[] lines = { new Floor(0, 0, 100, 0, false, 0), new FloorAcc(0, 0, 100, 0, false, 0), new FloorScenery(0, 0, 100, 0) };
        var ends = lines.Select(line =>
        {
            var p = new LineRiderSL.Point(10, -1, 0) { vx = 10, vy = -1 };
            // Gravity (0, 0.175) is passed to verlet as a Point, and the line's colide runs after
            // every step.
            for (int i = 0; i < 30; i++) { p.verlet(new LineRiderSL.Point(0, 0.175)); line.colide(p); }
            return p;
        }).ToList();
        // On the plain Floor the point ends at rest at (10, 0).
        Assert.Equal(0, ends[0].y, 9);
        Assert.Equal(10, ends[0].x, 9);
        Assert.Equal(0, ends[1].y, 9);
        Assert.True(ends[1].x > 20, "the red line pushes the rider along");
        Assert.True(ends[2].y > 50, "scenery does not hold the rider");
    }

    [Fact]
    public void MovieFramesBetweenStoredOnesAreInterpolated()
    {
        // Globals.Get gives shared state, so every list is cleared first, and dots and movieData
        // again at the end, leaving nothing for other tests.
        var g = Globals.Get();
        g.dots.Clear(); g.dots2.Clear(); g.edges.Clear(); g.edges2.Clear(); g.movieData.Clear();
        g.dots.Add(new LineRiderSL.Point(0, 0));
        foreach (var (frame, x) in new[] { (0, 10.0), (4, 30.0) })
        {
            g.dots[0].x = x;
            g.movieData.Add(frame, new LRMovieData());
            g.movieData[frame].SaveCurrentFrameData();
        }
        g.iCurMovieLength = 6;
        g.iCurMovieFrame = 1;
        g.InterpolateCurrentFrameData();
        // Frame 1 lies a quarter of the way from stored frame 0 (x 10) to frame 4 (x 30): 10 + 20
        // × 1/4 = 15.
        Assert.Equal(15, g.dots[0].x, 9);
        g.iCurMovieFrame = 5;
        g.InterpolateCurrentFrameData();
        // Frame 5 has no stored frame after it, and x holds at the last stored 30.
        Assert.Equal(30, g.dots[0].x, 9);
        g.dots.Clear(); g.movieData.Clear();
    }
}

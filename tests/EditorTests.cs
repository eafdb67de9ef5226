/*
 * Drives the game through the host program with scripts of mouse and key commands, and checks the
 * text dumps of its screen: the pencil, line and eraser tools, undo and the trash popup, the
 * recorded movie, and zoom, pan and the start point. Each script is appended to GameScreen, so it
 * begins on the game screen. Run fails a test on any "Error" in the output, then hands back only
 * the dumps, which the asserts index in the order of the script's dump commands. Drag and Stroke
 * build the move, down and up lines these scripts are made of.
 */
using Xunit;

// Editor jobs 2-5. A track point (x,y) shows at page (x-16, y-24) while the track layer is at its
// start; the game reads the mouse one move late, so each drag repeats its last move.
public class EditorTests
{
    const string Game = HostRun.GameScreen;
    /// <summary>
    /// Each constant is the stroke and fill text that a dump prints for a track line of one colour;
    /// the asserts join it to the data that follows on the same dump line.
    /// </summary>
    const string Blue = "stroke=#FF0066FF fill=#FF0066FF", Red = "stroke=#FFCC0000 fill=#FFCC0000",
        Green = "stroke=#FF00CC00 fill=#FF00CC00", Grey = "stroke=#FFCCCCCC fill=#FFCCCCCC", Black = "stroke=#FF000000 fill=#FF000000";

    static string Drag(int x1, int y1, int x2, int y2)
    {
        // The end point is moved to twice, so the end the game records is x2,y2; with one move it
        // would get the start point instead.
        return $"move {x1} {y1}\ndown {x1} {y1}\nmove {x2} {y2}\nmove {x2} {y2}\nup {x2} {y2}\n";
    }

    // A pencil stroke that turns at each move: three segments.
    static string Stroke(int x, int y)
    {
        // For example, Stroke(100, 300) visits page points 100,300, 120,300, 140,310 and 160,325,
        // which are track points 116,324, 136,324, 156,334 and 176,349.
        return $"move {x} {y}\ndown {x} {y}\nmove {x + 20} {y}\nmove {x + 40} {y + 10}\nmove {x + 60} {y + 25}\nmove {x + 60} {y + 25}\nup {x + 60} {y + 25}\n";
    }

    static List<string> Run(string script)
    {
        string output = HostRun.Run(Game + script);
        Assert.DoesNotContain("Error", output);
        // Only the dump blocks come back, so d[0] is the screen at the script's first dump
        // command.
        return HostRun.Dumps(output);
    }

    [Fact]
    public void PencilDrawsStrokesInTheChosenLineType()
    {
        // The asserts below expect D2 to give red lines and D1 blue ones; the last drag is
        // straight, four equal 20 px moves along y = 500.
        var d = Run("key W\nclick btnPencil\nkey D2\n" + Stroke(100, 300) + "dump\nclick ctlSwatches.butGreen\n" + Stroke(100, 400)
            + "key W\nkey Q\nkey D1\n" + Stroke(100, 200) + "move 100 500\ndown 100 500\nmove 120 500\nmove 140 500\nmove 160 500\nmove 160 500\nup 160 500\ndump\n");
        Assert.Contains("\"3 lines\"", d[0]);
        Assert.Contains(Red + " data=\"M 116,325 L 136,325 M", d[0]);
        Assert.Contains(Black + " data=\"M 136,324 L 156,334\"", d[0]);
        Assert.Contains(Green + " data=\"M 116,424 L 136,424\"", d[1]);
        Assert.Contains(Green + " data=\"M 156,434 L 176,449\"", d[1]);
        Assert.Contains(Blue + " data=\"M 116,225 L 136,225\"", d[1]);
        // A straight stroke keeps its first segment and, on release, the rest.
        Assert.Contains(Blue + " data=\"M 136,525 L 176,525\"", d[1]);
        Assert.Contains("\"11 lines\"", d[1]);
    }

    [Fact]
    public void LineToolSnapsEndsToFreeLineEnds()
    {
        var d = Run("key Q\nclick btnLine\n" + Drag(300, 150, 400, 150) + Drag(404, 152, 500, 200) // B starts at A's end
            + "key Q\nkey W\n" + Drag(200, 100, 297, 148)                                         // ends at A's free start
            + "keydown S\n" + Drag(503, 202, 600, 250) + "keyup S\n"                              // S held: no snap
            + Drag(203, 102, 150, 50) + "dump\n");                                                // start to start: no snap
        // Each expected line is its drag's page points plus 16,24, except where an end snapped. B
        // starts at 416,174, not at 420,176, and C ends at 316,174, not at 313,172. The line drawn
        // with S held keeps 519,226, although that point is beside B's end at 516,224.
        Assert.Contains(Black + " data=\"M 316,174 L 416,174\"", d[0]);
        Assert.Contains(Black + " data=\"M 416,174 L 516,224\"", d[0]);
        Assert.Contains(Black + " data=\"M 216,124 L 316,174\"", d[0]);
        Assert.Contains(Black + " data=\"M 519,226 L 616,274\"", d[0]);
        // The start 219,126 is beside C's start at 216,124 but stays where it is, because a start
        // does not snap to another start.
        Assert.Contains(Black + " data=\"M 219,126 L 166,74\"", d[0]);
        Assert.Contains("\"5 lines\"", d[0]);
    }

    [Fact]
    public void EraserUndoAndTrash()
    {
        // In track points, the first line runs from 216 to 316 at y 324, the D2 line from 274 to
        // 374 at x 266, and the D3 line from 416 to 516 at y 324. The eraser clicks land on
        // 466,324 and on the crossing at 266,324.
        var d = Run("key W\n" + Drag(200, 300, 300, 300) + "key D2\n" + Drag(250, 250, 250, 350) + "key D3\n" + Drag(400, 300, 500, 300)
            + "click btnEraser\nmove 450 300\ndown 450 300\nup 450 300\n"   // all colours: the green line goes
            + "key D1\nmove 250 300\ndown 250 300\nup 250 300\ndump\n"      // blue only, where blue and red cross
            + "key Back\ndump\n"                                              // skips the erased line, takes the red one
            + "key W\n" + Drag(200, 300, 300, 300) + "move 16 201\ndown 16 201\nup 16 201\ndump\nclick butNo\ndump\n"
            + "move 16 201\ndown 16 201\nup 16 201\nclick butYes\ndump\n" + Drag(200, 300, 300, 300) + "key P\ndump\n"); // P: no popup
        Assert.Contains(Grey + " data=\"M 265,274 L 265,374", d[0]);
        Assert.DoesNotContain("M 216,324", d[0]);
        Assert.DoesNotContain("M 416,324", d[0]);
        Assert.Contains("\"1 lines\"", d[0]);
        Assert.DoesNotContain("M 266,274", d[1]);
        Assert.Contains("\"0 lines\"", d[1]);
        // d[2] is dumped while the popup from the click at page 16,201 is open. butNo must close
        // it and keep the line (d[3]); after the second click, butYes must empty the track (d[4]).
        Assert.Contains("Button butYes", d[2]);
        Assert.Contains("Button butNo", d[2]);
        Assert.DoesNotContain("popup:", d[3]);
        Assert.Contains(Blue + " data=\"M 216,325 L 316,325\"", d[3]);
        Assert.Contains("\"1 lines\"", d[3]);
        Assert.Contains("\"0 lines\"", d[4]);
        Assert.DoesNotContain("popup:", d[5]);
        // "Path @-16,-24" marks a line in the track layer, so after P no drawn line may remain,
        // and no popup may open either.
        Assert.DoesNotContain("Path @-16,-24", d[5]);
        Assert.Contains("\"0 lines\"", d[5]);
    }

    [Fact]
    public void APlainClickOnTheStartPointAfterADragKeepsTheRecordedMovie()
    {
        var d = Run("key W\n" + Drag(200, 300, 300, 330) + "keydown D\n" + Drag(200, 275, 210, 280) + "keyup D\n"
            + "key Y\nframes 60\nkey U\nclick StartPoint\nclick butWatchMovie\nframes 10\ndump\n");
        // The movie is checked only through the sanke canvas, which must carry a translate
        // transform 10 frames after butWatchMovie.
        Assert.Matches("Canvas sanke .*translate", d[0]);
    }

    [Fact]
    public void ZoomPanViewKeysCompassAndStartPoint()
    {
        var d = Run("key W\n" + Drag(200, 300, 300, 300) + Drag(400, 400, 500, 400) + "dump\n"
            + "key R\nmove 400 300\ndown 400 300\nmove 400 250\nmove 400 200\nmove 400 200\nup 400 200\ndump\n"   // up 100 px: scale 1.5
            + "keydown Shift\nmove 400 300\ndown 400 300\nup 400 300\nkeyup Shift\n"
            + "key T\n" + Drag(400, 300, 450, 330)
            + "key W\nkeydown Space\n" + Drag(400, 300, 380, 290) + "keyup Space\ndump\n"
            + "key Tab\ndump\nkey Tab\nkey End\ndump\nkey Home\n"
            + "keydown D\nmove 384 276\ndown 384 276\nmove 389 279\nmove 394 282\nmove 399 285\nmove 399 285\nup 399 285\nkeyup D\ndump\n"
            + "key E\nmove 434 301\ndown 434 301\nup 434 301\n"                                          // erase the first line
            + "keydown Shift\nkeydown D\nclick StartPoint\nkeyup D\nkeyup Shift\ndump\n");
        Assert.Contains("Ellipse StartPoint @190,265 ", d[0]);
        Assert.Contains("\"583 pixels\"", d[0]);
        Assert.Contains("Canvas @-216,-174 32x48 transform=scale(1.5,1.5)", d[1]);
        // The layer starts at -16,-24. The T drag adds 50,30 and the Space drag adds -20,-10,
        // which gives the 14,-4 expected here, at scale 1.
        Assert.Contains("Canvas @14,-4 32x48 transform=scale(1,1)", d[2]);
        Assert.Contains("Canvas cursor_line", d[2]);
        Assert.Contains("Canvas @-592,-721.33 32x48 transform=scale(2.667,2.667)", d[3]);
        Assert.Contains("Canvas @-132,-148 32x48 transform=scale(1,1)", d[4]);
        Assert.Contains("Ellipse StartPoint @389,275 ", d[5]);
        Assert.Contains("\"399 pixels\"", d[5]);
        Assert.Contains("Ellipse StartPoint @574,366 ", d[6]);
        Assert.Contains("\"1 lines\"", d[6]);
    }
}

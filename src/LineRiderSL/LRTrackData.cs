/*
 * Plain data classes for saving a track and its recorded movie. LRTrackData holds track settings,
 * line records and movie snapshots keyed by frame number. LRMovieData copies the rider's live dots
 * and edge endpoints out of Globals into its own point objects with SaveCurrentFrameData, and
 * writes them back with LoadCurrentFrameData. Because coordinates are copied as values, later
 * simulation steps do not change a saved frame.
 */
using System.Collections.Generic;
using LineRiderSL;

namespace LineRiderSL
{
    public class LRMovieDataPoint
    {
        public LRMovieDataPoint()
        {
            x = y = 0.0;
        }
        public LRMovieDataPoint(double __x, double __y) { x = __x; y = __y; }
        public double x, y;
    }

    public class LRMovieDataStick
    {
        public LRMovieDataStick()
        {
            a = new LRMovieDataPoint();
            b = new LRMovieDataPoint();
        }
        /// <summary>
        /// Keeps the given point objects themselves rather than copies.
        /// </summary>
        public LRMovieDataStick(LRMovieDataPoint _a, LRMovieDataPoint _b) { a = _a; b = _b; }
        public LRMovieDataPoint a;
        public LRMovieDataPoint b;
    }

    public class LRMovieData
    {
        public List<LRMovieDataStick> edges = new List<LRMovieDataStick>();
        public List<LRMovieDataStick> edges2 = new List<LRMovieDataStick>();
        public List<LRMovieDataPoint> dots = new List<LRMovieDataPoint>();
        public List<LRMovieDataPoint> dots2 = new List<LRMovieDataPoint>();

        /// <summary>
        /// Appends to the lists rather than replacing them, so calling it twice on one object
        /// doubles their length; Load then reads only the first set.
        /// </summary>
        public void SaveCurrentFrameData()
        {
            int i;
            for (i = 0; i < Globals.Get().dots.Count; i++)
            {
                LRMovieDataPoint tmpMovieDataPoint = new LRMovieDataPoint(Globals.Get().dots[i].x, Globals.Get().dots[i].y);
                dots.Add(tmpMovieDataPoint);
            }
            for (i = 0; i < Globals.Get().dots2.Count; i++)
            {
                LRMovieDataPoint tmpMovieDataPoint = new LRMovieDataPoint(Globals.Get().dots2[i].x, Globals.Get().dots2[i].y);
                dots2.Add(tmpMovieDataPoint);
            }
           for (i = 0; i < Globals.Get().edges.Count; i++)
            {
                LRMovieDataPoint tmpMovieDataPointA = new LRMovieDataPoint(Globals.Get().edges[i].a.x, Globals.Get().edges[i].a.y);
                LRMovieDataPoint tmpMovieDataPointB = new LRMovieDataPoint(Globals.Get().edges[i].b.x, Globals.Get().edges[i].b.y);
                LRMovieDataStick tmpMovieDataStick = new LRMovieDataStick(tmpMovieDataPointA, tmpMovieDataPointB);
                edges.Add(tmpMovieDataStick);
            }
            for (i = 0; i < Globals.Get().edges2.Count; i++)
            {
                LRMovieDataPoint tmpMovieDataPointA = new LRMovieDataPoint(Globals.Get().edges2[i].a.x, Globals.Get().edges2[i].a.y);
                LRMovieDataPoint tmpMovieDataPointB = new LRMovieDataPoint(Globals.Get().edges2[i].b.x, Globals.Get().edges2[i].b.y);
                LRMovieDataStick tmpMovieDataStick = new LRMovieDataStick(tmpMovieDataPointA, tmpMovieDataPointB);
                edges2.Add(tmpMovieDataStick);
            }
        }

        /// <summary>
        /// Writes into the existing live Point objects in place, so anything holding those objects
        /// sees the restored positions. The stored lists must be at least as long as the live ones,
        /// or indexing throws ArgumentOutOfRangeException.
        /// </summary>
        public void LoadCurrentFrameData()
        {
            int i;
            for (i = 0; i < Globals.Get().dots.Count; i++)
            {
                Globals.Get().dots[i].x = dots[i].x;
                Globals.Get().dots[i].y = dots[i].y;
            }
            for (i = 0; i < Globals.Get().dots2.Count; i++)
            {
                Globals.Get().dots2[i].x = dots2[i].x;
                Globals.Get().dots2[i].y = dots2[i].y;
             }
            for (i = 0; i < Globals.Get().edges.Count; i++)
            {
                Globals.Get().edges[i].a.x = edges[i].a.x;
                Globals.Get().edges[i].a.y = edges[i].a.y;
                Globals.Get().edges[i].b.x = edges[i].b.x;
                Globals.Get().edges[i].b.y = edges[i].b.y;
             }
            for (i = 0; i < Globals.Get().edges2.Count; i++)
            {
                Globals.Get().edges2[i].a.x = edges2[i].a.x;
                Globals.Get().edges2[i].a.y = edges2[i].a.y;
                Globals.Get().edges2[i].b.x = edges2[i].b.x;
                Globals.Get().edges2[i].b.y = edges2[i].b.y;
             }
        }
    }

    /// <summary>
    /// Snapshot of a whole track for saving: start position, title, editability, line records and
    /// the movie frames with their zoom values, both keyed by frame number.
    /// </summary>
    public class LRTrackData
    {
        public int version;
        public double startPointX;
        public string title = "";
        public int totLines = 0;
        public double startPointY = 0.0;
        public bool bEditable = true;
        public List<LRTrackLineData> data = new List<LRTrackLineData>();
        public Dictionary<int, LRMovieData> movieData = new Dictionary<int, LRMovieData>();
        public Dictionary<int, double> movieZoomData = new Dictionary<int, double>();
    }

    /// <summary>
    /// One track line in saved form: its two endpoints plus flags, neighbour names and name fields
    /// held as plain text and numbers.
    /// </summary>
    public class LRTrackLineData
    {
        public double x1 = 0.0;
        public double y1 = 0.0;
        public double x2 = 0.0;
        public double y2 = 0.0;
        public int lim = 0;
        public bool inv = false;
        public string nextLine = "";
        public string prevLine = "";
        public string name = "";
        public int nameInt = 0;
        public int type = 0;
    }
}

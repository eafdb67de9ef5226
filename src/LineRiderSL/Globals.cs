/*
 * Holds the program's shared state in one static instance reached through Get(): physics tuning
 * values, the rider's points and sticks, track lines and grid, editing flags and movie state.
 * During movie playback, snapshots are stored per frame number in movieData.
 * InterpolateCurrentFrameData rebuilds the live dots and edges for the current frame by blending
 * the nearest stored frames before and after it. The percent methods map a 0–1 position to and
 * from frame numbers. StringToInt builds a number from only the digit characters of a string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PelvoMex;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Ink;

namespace LineRiderSL
{
    public class Globals
    {
        public const string VERSION = "7.01";

        public bool colided;

        public int ITERATE = 6;
        /// <summary>
        /// SCALEDOWN and INVSCALE are reciprocals (0.5 × 2.0 = 1), so changing one without the
        /// other breaks that pairing.
        /// </summary>
        public double SCALEDOWN = 0.5;
        public double INVSCALE = 2.0;
        public double ENDURANCE = 0.057;
        public double BLINK_RATE = 0;
        public double AIR_FRICTION = 0.9;
        public double SNAP_DISTANCE = 14;
        public double ERASER_SIZE = 5;
        public double MAX_LENGTH = 10000;
        public double MIN_LENGTH = 10;
        public double MIN_ANGLE = 0.03;
        public double GRIDSIZE = 14;
        /// <summary>
        /// Multiplying radians by this gives degrees, e.g. π/2 × TO_DEG = 90.
        /// </summary>
        public double TO_DEG = 180 / Math.PI;


        public Stick startLine;

        /// <summary>
        /// edges, edges2, dots and dots2 are copied index by index by LRMovieData and
        /// InterpolateCurrentFrameData, so their order and counts must match between saving a frame
        /// and loading it.
        /// </summary>
        public List<Stick> edges = new List<Stick>();
        public List<Stick> edges2 = new List<Stick>();
        public List<Point> dots = new List<Point>();
        public List<Point> dots2 = new List<Point>();
        public bool simulation = false;
        public bool riding;

        public int frameCounter = 0;
        public double canvasX = 0;
        public double canvasY = 0;
        public double bufScale = 1;

        public Point a = new Point(0, 0.175);
        public bool active = true;
        public bool active2 = true;

        public Point point1 = new Point();
        public Point point2 = new Point();
        public Point point3 = new Point();
        public Point tmpPoint = new Point();
        public Point dataStorage = new Point();

        public int sledState;
        public int faceState;

        public bool saved = false;
        public bool saveNow = false;
        public int Lines = 0;
        public int totLines = 0;
        public Dictionary<string, FloorBase> lines = new Dictionary<string, FloorBase>();

        public int pencilMode = 0;
        public double tempZoom = 0;

        public double ttZoom = 0;

        public List<int> undoList = new List<int>();
        public bool slowMotion = false;
        public int lastTool;
        public FloorBase tempLine = new FloorBase();
        public FloorBase prevLine = new FloorBase();
        public FloorBase nextLine = new FloorBase();

        public int segmentsRemainingToLoad;
        public int loadPerFrame = 15;

        /// <summary>
        /// Starts with the same text as VERSION but, as an instance field, can be changed at run
        /// time while VERSION stays fixed.
        /// </summary>
        public string compatible = new string(VERSION.ToCharArray());

        public string cursorMode = "pencil";

        public bool bHelpMode = false;

        public bool checks_0 = false;
        public bool checks_1 = false;
        public double checks_2 = 0;

        public bool checks2_0 = false;
        public bool checks2_1 = false;
        public double checks2_2 = 0;

        public int snaped = 0;

        public int tempLines = 0;

        /// <summary>
        /// The left/right pair is symmetric about x = 400 (400 ± 94.424) and the top/bottom pair
        /// about y = 300 (300 ± 70.818).
        /// </summary>
        public double barrierR = 494.424;
        public double barrierL = 305.576;
        public double barrierT = 229.182;
        public double barrierB = 370.818;

        public bool drawing = false;
        public double minX, maxX, minY, maxY;
        public Dictionary<string, GridObject> grid = new Dictionary<string, GridObject>();
        public double oldScale, oldY;

        public int UID = 50;

        public Random rand = new Random();
        public DateTime pre, bur;

        public bool bEraseModeAll = false;

        #region Movies
        public LRTrackData saveData = new LRTrackData();
        public Dictionary<int, LRMovieData> movieData = new Dictionary<int, LRMovieData>();
        public bool bMoviePlayback = false;
        public int iCurMovieFrame;
        public int iLastMovieFrameSimulated;
        public int iCurMovieFrameSimulated;
        public int iCaptureMovieFrame = 0;
        public int iCurMovieLength;
        public bool bMoviePlaybackForward = true;
        public bool bMoviePlaybackPause = false;
        public bool bMovieIsValid = false;
        public int MOVIE_FRAME_SKIP = 4;
        public bool bMovieScrubBarHeld = false;
        /// <summary>
        /// 60 × 90 = 5400 frames; GetMovieRecordingPercent divides by this.
        /// </summary>
        public int MAX_MOVIE_LENGTH = 60*90;
        public Dictionary<int, double> movieZoomData = new Dictionary<int, double>();
        public double previousMovieZoomData = 0.0;
        #endregion Movies
        public bool bEditable = true;
        #region Singleton
        /// <summary>
        /// Created once when the class is first used. The constructor is public, so new Globals()
        /// gives a separate object that does not share this state.
        /// </summary>
        static Globals globalsInstance = new Globals();

        public Globals()
        {
        }

        public static Globals Get()
        {
            return globalsInstance;
        }
        #endregion Singleton

        public double GetMovieRecordingPercent()
        {
            // The cast makes the division floating point, e.g. 2700 recorded frames gives 0.5;
            // integer division would give 0.
            return (double)iCurMovieLength / MAX_MOVIE_LENGTH;
        }

        public double GetMoviePlaybackPercent()
        {
            // With iCurMovieLength 0 this gives NaN (frame 0) or infinity (any other frame).
            return (double)iCurMovieFrame / iCurMovieLength;
        }
        public void SetMoviePlaybackPercent(double percent)
        {
            // Requests are ignored unless playback is on, the movie is valid and percent lies in
            // 0–1. The frame is truncated, e.g. 0.5 × 1001 = 500.5 becomes 500, and 1.0 gives
            // iCurMovieLength itself.
            if (bMoviePlayback && bMovieIsValid && percent >= 0.0 && percent <= 1.0)
            {
                int newFrameNumber = (int)(percent * iCurMovieLength);
                iCurMovieFrame = newFrameNumber;
            }
        }
        public void SetValidMovie(bool bValid)
        {
            bMovieIsValid = bValid;
        }
        public void InterpolateCurrentFrameData()
        {
            // -1 marks that no stored frame was found in that direction.
            int firstMovieFrameNumber = -1;
            int lastMovieFrameNumber = -1;

            int i;
            // Searches backward for the nearest stored frame, starting one below the current
            // frame, so the current frame's own entry is never looked up.
            for (i = iCurMovieFrame - 1; i >= 0; i--)
            {
                if (movieData.ContainsKey(i))
                {
                    firstMovieFrameNumber = i;
                    break;
                }
            }

            // The forward search starts one above the current frame and stops before
            // iCurMovieLength.
            for (i = iCurMovieFrame + 1; i < iCurMovieLength ; i++)
            {
                if (movieData.ContainsKey(i))
                {
                    lastMovieFrameNumber = i;
                    break;
                }
            }

            //if no last movie frame, just load first movie frame
            if (lastMovieFrameNumber == -1 && firstMovieFrameNumber != -1)
            {
                movieData[firstMovieFrameNumber].LoadCurrentFrameData();
            }
            //if no first movie frame, just load last movie frame
            else if (lastMovieFrameNumber != -1 && firstMovieFrameNumber == -1)
            {
                movieData[lastMovieFrameNumber].LoadCurrentFrameData();
            }
            else if (lastMovieFrameNumber != -1 && firstMovieFrameNumber != -1)
            {
                // Blend weight: with stored frames 8 and 12 and current frame 9, it is
                // (9-8)/(12-8) = 0.25, so x = x8 + (x12 - x8) × 0.25. If neither search finds a
                // frame, no branch runs and the live positions stay as they were.
                double interpolatee = (double)(iCurMovieFrame - firstMovieFrameNumber) / (double)(lastMovieFrameNumber - firstMovieFrameNumber);
                // These loops write through Globals.Get(), not this, and index each snapshot by
                // the live list counts. Each snapshot must therefore hold at least that many
                // entries.
                for (i = 0; i < Globals.Get().dots.Count; i++)
                {
                    Globals.Get().dots[i].x = movieData[firstMovieFrameNumber].dots[i].x + (movieData[lastMovieFrameNumber].dots[i].x - movieData[firstMovieFrameNumber].dots[i].x) * interpolatee;
                    Globals.Get().dots[i].y = movieData[firstMovieFrameNumber].dots[i].y + (movieData[lastMovieFrameNumber].dots[i].y - movieData[firstMovieFrameNumber].dots[i].y) * interpolatee;
                }
                for (i = 0; i < Globals.Get().dots2.Count; i++)
                {
                    Globals.Get().dots2[i].x = movieData[firstMovieFrameNumber].dots2[i].x + (movieData[lastMovieFrameNumber].dots2[i].x - movieData[firstMovieFrameNumber].dots2[i].x) * interpolatee;
                    Globals.Get().dots2[i].y = movieData[firstMovieFrameNumber].dots2[i].y + (movieData[lastMovieFrameNumber].dots2[i].y - movieData[firstMovieFrameNumber].dots2[i].y) * interpolatee;
                }
                for (i = 0; i < Globals.Get().edges.Count; i++)
                {
                    Globals.Get().edges[i].a.x = movieData[firstMovieFrameNumber].edges[i].a.x + (movieData[lastMovieFrameNumber].edges[i].a.x - movieData[firstMovieFrameNumber].edges[i].a.x) * interpolatee;
                    Globals.Get().edges[i].a.y = movieData[firstMovieFrameNumber].edges[i].a.y + (movieData[lastMovieFrameNumber].edges[i].a.y - movieData[firstMovieFrameNumber].edges[i].a.y) * interpolatee;
                    Globals.Get().edges[i].b.x = movieData[firstMovieFrameNumber].edges[i].b.x + (movieData[lastMovieFrameNumber].edges[i].b.x - movieData[firstMovieFrameNumber].edges[i].b.x) * interpolatee;
                    Globals.Get().edges[i].b.y = movieData[firstMovieFrameNumber].edges[i].b.y + (movieData[lastMovieFrameNumber].edges[i].b.y - movieData[firstMovieFrameNumber].edges[i].b.y) * interpolatee;
                }
                for (i = 0; i < Globals.Get().edges2.Count; i++)
                {
                    Globals.Get().edges2[i].a.x = movieData[firstMovieFrameNumber].edges2[i].a.x + (movieData[lastMovieFrameNumber].edges2[i].a.x - movieData[firstMovieFrameNumber].edges2[i].a.x) * interpolatee;
                    Globals.Get().edges2[i].a.y = movieData[firstMovieFrameNumber].edges2[i].a.y + (movieData[lastMovieFrameNumber].edges2[i].a.y - movieData[firstMovieFrameNumber].edges2[i].a.y) * interpolatee;
                    Globals.Get().edges2[i].b.x = movieData[firstMovieFrameNumber].edges2[i].b.x + (movieData[lastMovieFrameNumber].edges2[i].b.x - movieData[firstMovieFrameNumber].edges2[i].b.x) * interpolatee;
                    Globals.Get().edges2[i].b.y = movieData[firstMovieFrameNumber].edges2[i].b.y + (movieData[lastMovieFrameNumber].edges2[i].b.y - movieData[firstMovieFrameNumber].edges2[i].b.y) * interpolatee;
                }
            }
        }
        /// <summary>
        /// Reads characters right to left and skips non-digits, so "a1b2" gives 12, "-5" gives 5
        /// and an empty string gives 0; very long digit runs overflow int.
        /// </summary>
        public int StringToInt( string s)
        {
            int sum = 0;
            int digitPower = 1;
            for( int i = s.ToCharArray().Length-1;i>=0;i--)
            {
                if( s.ToCharArray()[i]>='0' && s.ToCharArray()[i]<='9')
                {
                    sum+= (s.ToCharArray()[i]-'0')*digitPower;
                    digitPower*=10;
                }
            }
            return sum;
        }
    }
}

/*
 * Defines the straight line segments that points collide with. FloorBase holds the endpoints and
 * the constants derived from them, and Floor adds the collision test. calculateConstants must run
 * after the endpoints and inv are set, and before lim is assigned or colide is called, because
 * both read its results. addPrevLine and addNextLine link a segment to its neighbours by name and
 * can widen the range along the segment where a hit counts by LIM at either end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LineRiderSL
{
    public class FloorBase
    {
        public double x;
        public double y;
        public double x1;
        public double y1;
        public double x2;
        public double y2;
        public double dx;
        public double dy;
        public double nx;
        public double ny;
        public double hx;
        public double hy;
        public double C;
        public double invSqrDis;
        public double invNorDis;
        public double dst;
        public double invDst;

        /// <summary>
        /// The range of the projection fraction dp (0 at x1,y1 and 1 at x2,y2) inside which colide
        /// accepts a hit. It is set only through lim.
        /// </summary>
        public double _lim1;
        public double _lim2;
        public int __lim;
        /// <summary>
        /// The code 0 means no extension, 1 extends the start, 2 extends the end and 3 extends
        /// both. The setter reads LIM, so calculateConstants must run first. Values outside 0 to 3
        /// are stored but leave _lim1 and _lim2 unchanged.
        /// </summary>
        public int lim
        {
            get { return __lim; }
            set
            {
                switch (value)
                {
                    case 0: _lim1 = 0; _lim2 = 1; break;
                    case 1: _lim1 = -LIM; _lim2 = 1; break;
                    case 2: _lim1 = 0; _lim2 = 1 + LIM; break;
                    case 3: _lim1 = -LIM; _lim2 = 1 + LIM; break;
                }
                __lim = value;
            }
        }
        public double LIM;

        public struct LineGridsObject
        {
            public double g_0;
            public double g_1;
        }
        public List<LineGridsObject> grids = new List<LineGridsObject> { };

        public bool inv;
        public int type = 0;
        public bool bCanBeCleared = true;

        /// <summary>
        /// The collision depth along the normal and the base of LIM. It is shared by every segment,
        /// and a change reaches a segment's LIM only at its next calculateConstants.
        /// </summary>
        public static double zone = 10;


        public bool valid = false;

        public LineObject parent;
        public System.Windows.FrameworkElement parentRoot;
        public string nextLine;
        public string prevLine;
        public double index;
        public double saveIndex;
        public string name;

        public FloorBase()
        {

        }


        //calculate constants for faster calculations
        public virtual void calculateConstants()
        {
            // C is the constant of the line equation dy*x - dx*y = C. A zero-length segment
            // divides by zero below, which gives infinite inverses and NaN normals rather than an
            // exception.
            dx = x2 - x1;
            dy = y2 - y1;
            C = dy * x1 - dx * y1;

            var sqrDist = Math.Pow(dx, 2) + Math.Pow(dy, 2);
            invSqrDis = 1 / sqrDist;
            dst = Math.Sqrt(sqrDist);
            invDst = 1 / dst;
            // With inv false the unit normal is (-dy, dx)/dst, and inv flips it. For (0,0)-(10,0)
            // it is (0,1).
            nx = dy * invDst * (inv ? 1 : -1);
            ny = dx * invDst * (inv ? -1 : 1);
            x = x1 + dx * 0.5;
            y = y1 + dy * 0.5;
            hx = Math.Abs(dx) * 0.5;
            hy = Math.Abs(dy) * 0.5;
            // The end extension is zone/dst as a fraction of the length, capped at a quarter. With
            // zone 10, a length of 10 gives 0.25 and a length of 100 gives 0.1.
            LIM = Math.Min(0.25, zone / dst);
        }

        public virtual void addPrevLine(FloorBase line, bool extend)
        {
            // Extending the start adds -LIM to the accepted range: 0 becomes 1 and 2 becomes 3,
            // and any other value is kept.
            if (extend)
            {
                switch (lim)
                {
                    case 0: lim = 1; break;
                    case 2: lim = 3; break;
                }
            }
            prevLine = line.name;
        }

        public virtual void addNextLine(FloorBase line, bool extend)
        {
            // Extending the end adds 1+LIM to the accepted range: 0 becomes 2 and 1 becomes 3.
            if (extend)
            {
                switch (lim)
                {
                    case 0: lim = 2; break;
                    case 1: lim = 3; break;
                }
            }
            nextLine = line.name;
        }


        public virtual Boolean colide(Point dot)
        {
            return false;
        }


        public FloorBase(double _x1, double _y1, double _x2, double _y2)
        {
            x1 = _x1;
            y1 = _y1;
            x2 = _x2;
            y2 = _y2;
            //from grid (round acuracy fix)
            string _vx1 = x1.ToString();
            string _vy1 = y1.ToString();
            string _vx2 = x2.ToString();
            string _vy2 = y2.ToString();
            x1 = Convert.ToDouble(_vx1);
            y1 = Convert.ToDouble(_vy1);
            x2 = Convert.ToDouble(_vx2);
            y2 = Convert.ToDouble(_vy2);

            grids.Clear();
        }
    }


    public class Floor : FloorBase
    {
        //calculate constants for faster calculations
        public override void calculateConstants()
        {
            dx = x2 - x1;
            dy = y2 - y1;
            C = dy * x1 - dx * y1;

            var sqrDist = Math.Pow(dx, 2) + Math.Pow(dy, 2);
            invSqrDis = 1 / sqrDist;
            dst = Math.Sqrt(sqrDist);
            invDst = 1 / dst;
            nx = dy * invDst * (inv ? 1 : -1);
            ny = dx * invDst * (inv ? -1 : 1);
            x = x1 + dx * 0.5;
            y = y1 + dy * 0.5;
            hx = Math.Abs(dx) * 0.5;
            hy = Math.Abs(dy) * 0.5;
            LIM = Math.Min(0.25, FloorBase.zone / dst);
        }

        public override void addPrevLine(FloorBase line, bool extend)
        {
            if (extend)
            {
                switch (lim)
                {
                    case 0: lim = 1; break;
                    case 2: lim = 3; break;
                }
            }
            prevLine = line.name;
        }

        public override void addNextLine(FloorBase line, bool extend)
        {
            if (extend)
            {
                switch (lim)
                {
                    case 0: lim = 2; break;
                    case 1: lim = 3; break;
                }
            }
            nextLine = line.name;
        }


        public override Boolean colide(Point dot)
        {
            // dn is the point's signed distance along the normal and dp is its projection as a
            // fraction of the segment. For (0,0)-(10,0) and a point at (5,3), dn is 3 and dp is
            // 0.5.
            double dox = dot.x - x1;
            double doy = dot.y - y1;
            double dn = nx * dox + ny * doy;
            double dp = (dox * dx + doy * dy) * invSqrDis;
            // A hit needs the point's dx,dy to have a positive part along the normal, a depth
            // between 0 and zone, and dp inside the lim range.
            if (((dot.dx) * nx + (dot.dy) * ny) > 0)
            {
                if ((dn > 0) && (dn < zone) && (dp >= _lim1) && (dp <= _lim2))
                {
                    // This moves the point back by dn along the normal onto the line: in the
                    // example, y goes from 3 to 0.
                    dot.x -= dn * nx;
                    dot.y -= dn * ny;

                    dot.vx = dot.vx + ny * dot.friction * dn * (dot.vx < dot.x ? 1 : -1);
                    dot.vy = dot.vy - nx * dot.friction * dn * (dot.vy < dot.y ? -1 : 1);
                    return true;
                }
            }
            return false;
        }


        public Floor(double _x1, double _y1, double _x2, double _y2, bool _inv, double _lim)
            : base(_x1, _y1, _x2, _y2)
        {
            type = 0;
            inv = _inv;
            calculateConstants();
            // A NaN link code becomes 0, and other values are truncated to an int.
            lim = Double.IsNaN(_lim) ? 0 : (int)_lim;
        }
    }
}

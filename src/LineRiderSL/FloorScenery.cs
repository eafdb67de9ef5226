/*
 * Defines a line segment that computes its geometry up front but never reports a collision, so
 * points pass straight through it. The constructor tags it with type 2 and fills the cached values
 * right away.
 */
using System;

namespace LineRiderSL
{
    public class FloorScenery:FloorBase
    {
        public FloorScenery(double _x1, double _y1, double _x2, double _y2) : base(_x1, _y1, _x2, _y2)
        {
            type = 2;
            calculateConstants();
        }

        public override void calculateConstants()
        {
            dx = x2 - x1;
            dy = y2 - y1;
            C = dy * x1 - dx * y1;
            // A zero-length segment makes sqrdis 0, so invSqrDis, invdst and the normal become
            // infinite or NaN.
            double sqrdis = Math.Pow(dx, 2) + Math.Pow(dy, 2);
            invSqrDis = 1 / sqrdis;
            dst = Math.Sqrt(sqrdis);
            double invdst = 1 / dst;
            // Unit normal is the direction rotated a quarter turn and divided by the length, e.g.
            // (0,0) to (3,4) gives nx -0.8, ny 0.6; x, y is the midpoint and hx, hy are half the
            // extents.
            nx = -dy * invdst;
            ny = dx * invdst;
            x = x1 + dx * 0.5;
            y = y1 + dy * 0.5;
            hx = Math.Abs(dx)*0.5;
            hy = Math.Abs(dy)*0.5;
        }

        public override bool colide(Point dot)
        {
            return false;
        }
    }
}

/*
 * A stick that restores its rest length by moving only its b end, leaving a where it is;
 * satisfyDistance always returns false.
 */
using System;

namespace LineRiderSL
{
    public class Shal : Stick           // Solid Half Stick
    {
        public Shal(Point _a, Point _b)
        {
            a = _a; b = _b;
            getRestLength();
        }
        public override bool satisfyDistance()
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            // E.g. rest 10 and distance 12 give corr 1/6, moving b 2 units toward a; coincident
            // ends make dist 0 and give NaN.
            double corr = (dist - restLength) / (dist);
            double dix = dx * corr;
            double diy = dy * corr;
            b.x += dix;
            b.y += diy;
            return false;
        }
    }
}

/*
 * Keeps two points at a stick's rest length, like its base Stick, but returns true without moving
 * them once the stretch passes a limit. That limit is fixed at construction from the endurance
 * ratio and the rest length.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace LineRiderSL
{
    public class BreakableStick : Stick
    {
        public double endurance;

        public override bool satisfyDistance()
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double d = Math.Sqrt(dx * dx + dy * dy);
            // f is half the relative stretch, so a rest length of 10 and a current length of 12
            // give (2/12)*0.5 ≈ 0.083.
            double f = ((d - restLength) / d) * 0.5;
            if (f > endurance * 0.5) return true;

            double cx = dx * f;
            double cy = dy * f;

            a.x -= cx;
            a.y -= cy;
            b.x += cx;
            b.y += cy;

            return false;
        }

        public BreakableStick()
            : base()
        {
            
        }
        public BreakableStick(Point _a, Point _b, double _endurance)
        {
            a = _a;
            b = _b;
            getRestLength();
            endurance = _endurance * restLength;
        }
    }

}

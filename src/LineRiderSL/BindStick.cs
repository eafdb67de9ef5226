using System;
using System.Windows;

namespace LineRiderSL
{
    /// <summary>
    /// Stick that breaks once stretched past its endurance; after any one breaks, the static flag
    /// makes every BindStick report broken.
    /// </summary>
    public class BindStick:BreakableStick
    {
        public static bool crash=false;

        public override bool satisfyDistance()
        {
            double dx=a.x-b.x;
            double dy=a.y-b.y;
            double d=Math.Sqrt(dx*dx+dy*dy);

            // Half the relative stretch, split equally between both ends. Rest 10, length 12 gives
            // f = 1/12. If both points coincide, d is 0 and f is not finite.
            double f=(d-restLength)/d*0.5;
            // Only stretching can break it; a compressed stick gives a negative f.
            if(f>endurance || crash)
            {
                crash=true;
                return true;
            }
            {
                double fx=dx*f;
                double fy=dy*f;

                a.x-=fx;
                a.y-=fy;
                b.x+=fx;
                b.y+=fy;
                return false;
            }
        }

        public BindStick(Point _a, Point _b, double _endurance) 
        {
            a=_a;
            b=_b;
            getRestLength();
            // Scaled by restLength*0.5 to match f's units; endurance 2 with rest 10 gives 10.
            endurance=_endurance*restLength*0.5;
        }

	}
}

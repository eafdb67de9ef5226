/*
 * Distance constraints between pairs of points. satisfyDistance moves both ends equally along the
 * line joining them, toward the rest length captured by getRestLength at construction. RepellStick
 * applies the same correction only when its ends are closer than that length.
 */
using System;

namespace LineRiderSL
{
    public class Stick
    {
        public Point a;
        public Point b;
        public double restLength;

        public virtual bool satisfyDistance()
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double currLength = Math.Sqrt(dx * dx + dy * dy);
            // Each end takes half of the length error. With a rest length of 10, a length of 12
            // and dx of 12, correction is 1/12, so a moves -1 and b moves +1, which gives 10.
            // Points that coincide give a length of 0, and the division then yields NaN.
            double correction = (currLength - restLength) / currLength * 0.5f;
            double correctionX = dx * correction;
            double correctionY = dy * correction;

            a.x -= correctionX;
            a.y -= correctionY;
            b.x += correctionX;
            b.y += correctionY;

            return false;
        }

        public void getRestLength()
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            restLength = Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Leaves a and b null, so they must be assigned before any other member is used.
        /// </summary>
        public Stick()
        {}

        public Stick(Point _a, Point _b)
        {
            a = _a;
            b = _b;
            getRestLength();
        }

        public void render(World target)
        {
            //Sets the Graphics pen to draw at this particle's location.
            target.moveTo(a.x, a.y);
            //Draws the line to the second particle's position.
            target.lineTo(b.x, b.y);
        }
    }


    public class RepellStick : Stick
    {

        public override bool satisfyDistance()
        {
            double dx = a.x - b.x;
            double dy = a.y - b.y;
            double currLength = Math.Sqrt(dx * dx + dy * dy);

            // Only a stick shorter than its rest length is pushed apart; a longer one is left
            // alone.
            if (currLength < restLength)
            {
                double correction = (currLength - restLength) / currLength * 0.5f;
                double correctionX = dx * correction;
                double correctionY = dy * correction;

                a.x -= correctionX;
                a.y -= correctionY;
                b.x += correctionX;
                b.y += correctionY;
            }
            return false;
        }


        public RepellStick(Point _a, Point _b)
        {
            a = _a;
            b = _b;
            getRestLength();
        }
    }
}

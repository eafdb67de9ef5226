/*
 * A point whose Verlet step keeps only airFriction of its previous motion before adding the
 * acceleration; vx, vy hold the previous position.
 */
namespace LineRiderSL
{
    public class PointAirFri : Point   // air friction Point
    {
        private double airFriction;
        public PointAirFri(double __x, double __y, double __afr)
        {
            x = __x;
            y = __y;
            dx = 0;
            dy = 0;
            vx = 0;
            vy = 0;
            airFriction = __afr;
        }
        public override void verlet(Point a)
        {
            // With factor 0.9, a point that moved 10 last step moves 9 + a.x this step.
            dx = (x - vx) * airFriction + a.x;
            dy = (y - vy) * airFriction + a.y;
            vx = x;
            vy = y;
            x += dx;
            y += dy;
        }
    }
}

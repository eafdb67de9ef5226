namespace LineRiderSL
{
    /// <summary>
    /// Mass point of the rider, moved by Verlet steps: (vx,vy) is the previous position and
    /// (dx,dy) the last step. Sticks and Globals.dots share the same objects. gx,gy are only used
    /// by grid lookups, as the offset inside a cell.
    /// </summary>
    public class Point
    {
        public double x;
        public double y;
        public double dx;
        public double dy;
        public double vx;
        public double vy;
        public double friction;
        public double gx;
        public double gy;

        private double savedX;
        private double savedY;
        private double savedVx;
        private double savedVy;

        public Point()
        {
        }
        public Point(double __x, double __y)
        {
            x = __x;
            y = __y;
        }
        public Point(double __x, double __y, double __fr)
        {
            x = __x;
            y = __y;
            friction = __fr;
        }
        /// <summary>
        /// The flag is read by nothing; the point behaves as one made without it.
        /// </summary>
        public Point(double __x, double __y, double __fr, bool __flag)
            : this(__x, __y, __fr)
        {
        }

        /// <summary>
        /// Verlet step without damping: the velocity is the move since the previous position plus
        /// acceleration a.
        /// </summary>
        public virtual void verlet(Point a)
        {
            dx = x - vx + a.x;
            dy = y - vy + a.y;
            vx = x;
            vy = y;
            x += dx;
            y += dy;
        }

        /// <summary>
        /// Keeps the position and previous position for the flag checkpoint; restore puts both
        /// back, so the point resumes with the velocity it had.
        /// </summary>
        public void savePoint()
        {
            savedX = x;
            savedY = y;
            savedVx = vx;
            savedVy = vy;
        }
        public void restore()
        {
            x = savedX;
            y = savedY;
            vx = savedVx;
            vy = savedVy;
        }
    }
}

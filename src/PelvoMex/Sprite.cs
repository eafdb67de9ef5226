/*
 * Adds a velocity, a collision radius and a circle overlap test between two sprites to the base
 * object; Init and Tick only pass through to the base.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelvoMex
{
    public class Sprite : RKObject
    {
        internal static System.Random rand = new System.Random();

        public Vector Velocity;
        public double CollisionRadius;

        public static bool Collides(Sprite s1, Sprite s2)
        {
            Vector vec = new Vector(s1.Position.X - s2.Position.X, s1.Position.Y - s2.Position.Y);

            double sumRadii = s1.CollisionRadius + s2.CollisionRadius;

            // The comparison is strict: radii 3 and 4 with centers 7 apart do not collide, but 6.9
            // apart they do.
            if (sumRadii > vec.Length)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Tick(System.TimeSpan deltaTime)
        {
            base.Tick(deltaTime);
        }

    }
}

/*
 * Stores settings for spawning particles: a start position with a deviation, a lifespan in
 * seconds, and a start and end opacity that both default to 1.0. HostCanvas is static, so every
 * factory shares one canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace PelvoMex
{
    public class ParticleFactory
    {
        public static Canvas HostCanvas;

        public Vector StartPosition;

        public double StartPositionDeviation = 0;
        public double LifeSpanSeconds;
        public double FromOpacity = 1.0;
        public double ToOpacity = 1.0;

        Random rand = new Random();

        public ParticleFactory()
        {
        }

        public void AddParticle(FrameworkElement particle, Vector velocity)
        {

        }

        void sb_Completed(object sender, EventArgs e)
        {
        }
    }
}

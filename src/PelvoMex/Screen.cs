/*
 * A game object whose Init, after the base adds its root to the host canvas, centres that root on
 * point (320,240).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace PelvoMex
{
	public class Screen : RKObject
	{
		public override void Init()
		{
			base.Init();
			Position = new Vector( 320,240 );
		}
		
		public override void Kill()
		{
			base.Kill();
		}
		
		public override void Tick(TimeSpan deltaTime)
		{
			base.Tick(deltaTime);
		}

	}
}

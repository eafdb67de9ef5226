/*
 * Base for on-screen game objects that own a XAML root element placed on the shared host canvas.
 * Init inserts the root into the host canvas's children and Kill removes it, with
 * bHasBeenInitialized keeping the two paired so neither runs twice. Position moves the root so its
 * centre sits on the given point. Tick moves a dragged object by the mouse delta. The animation
 * methods look up storyboards by name in root, using indices into the anims list that AddAnim
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace PelvoMex
{
	public class RKObject : System.Windows.Controls.UserControl
	{
		public Vector position;
		public Vector Position
		{
			get{ return position; }
			set{ 
				// The root is placed so that its centre, not its top-left corner, sits on the
				// point: a 640 by 480 root at (320,240) gets Left 0 and Top 0.
				position = value;
				// Update the canvas explicitly for this object.
				double left = value.X - root.Width/2;
				double top = value.Y - root.Height/2;
				root.SetValue(Canvas.LeftProperty, left);
				root.SetValue(Canvas.TopProperty, top);
			}
		}
		
		public FrameworkElement root = null;
		public FrameworkElement parentRoot = null;
		
		protected List<string> anims = new List<string>();
		public bool bHasBeenInitialized = false;
		public bool bDragging = false;
		public double dragScale = 1.0;
		
		public RKObject ()
		{
		}

		public virtual void Init()
		{
			if (root != null && !bHasBeenInitialized)
			{
				// Index 0 puts the root beneath children already on the canvas, since later
				// children draw over earlier ones.
				GameInfo.Get().HostCanvas.Children.Insert(0, root);
				bHasBeenInitialized = true;
			}
		}
		
		public virtual void Kill()
		{
			if (root != null && bHasBeenInitialized)
			{
				GameInfo.Get().HostCanvas.Children.Remove(root);
				bHasBeenInitialized = false;
			}
		}
		
		public virtual void Tick(TimeSpan deltaTime)
		{
			if (bDragging)
			{
				// Mouse movement is divided by dragScale, so with dragScale 2 a 10-pixel mouse
				// move shifts the object 5 units.
				Vector newPos = new Vector( position.X+Input.Get().MouseGetPosDX()*(1/dragScale),position.Y+Input.Get().MouseGetPosDY()*(1/dragScale) );
				Position = newPos;
			}
		}
		
		// Drag toggling
		public void startDrag()
		{
			bDragging = true;
			// A scale of 1 makes the object follow the mouse one to one.
			startDrag(1);
		}
		public void startDrag(double dragScaleNew)
		{
			bDragging = true;
			dragScale= dragScaleNew;
		}
		public void stopDrag()
		{
			bDragging = false;
		}
		
		private Vector WrapPositionToScreen ( Vector p )
		{
			Vector newP = p;
			// Once the object is more than half its Width past an edge, it moves by screen width
			// plus Width, which puts it half its size beyond the opposite edge.
			if ( newP.X > GameInfo.SCREEN_WIDTH+Width/2  )		newP -= new Vector( GameInfo.SCREEN_WIDTH+Width, 0 );
			if ( newP.X < (0 - Width/2)  )						newP += new Vector( GameInfo.SCREEN_WIDTH+Width, 0 );
			if ( newP.Y > GameInfo.SCREEN_HEIGHT+Height/2  )	newP -= new Vector( 0, GameInfo.SCREEN_HEIGHT+Height );
			if ( newP.Y < (0 - Height/2) )						newP += new Vector( 0, GameInfo.SCREEN_HEIGHT+Height );
			return newP;
		}
		
		
		// Animation handling
		public void AddAnim( string AnimName )
		{
			anims.Add( AnimName );
		}
		
		// pass in an animation index, and receive back the storyboard
		public Storyboard PlayAnim( int animIdx )
		{
			return PlayAnim( animIdx, true, true );
		}
		public Storyboard PlayAnim( int animIdx, bool bStopAllOtherAnims )
		{
			return PlayAnim( animIdx, bStopAllOtherAnims, true );
		}
		public Storyboard PlayAnim( int animIdx, bool bStopAllOtherAnims, bool bResetAnim )
		{
			if ( bStopAllOtherAnims )
			{
				for (int i=0; i<anims.Count; ++i)
				{
					Storyboard tmpStoryboard = root.FindName( anims[i] ) as Storyboard;
					if (tmpStoryboard != null)
					{
						tmpStoryboard.Stop();
						// Seeking to zero after Stop leaves every stopped storyboard at its start.
						tmpStoryboard.Seek(TimeSpan.Zero);
					}
				}
			}
			
			// animIdx is used directly as a list index, so it must be an index that AddAnim has
			// filled.
			Storyboard sb = root.FindName( anims[animIdx] ) as Storyboard;
			if (sb != null)
			{
				sb.Begin();
				if ( bResetAnim )
				{
					sb.Seek(TimeSpan.Zero);
				}
			}
			
			return sb;
		}
		
		public void StopAnim( int animIdx )
		{
			StopAnim( animIdx, true );
		}
		public void StopAnim( int animIdx, bool bResetAnim )
		{
			// -1 stops every storyboard in anims, and any other value stops only that one.
			if ( animIdx == -1 )
			{
				for (int i=0; i<anims.Count; ++i)
				{
					Storyboard sb = root.FindName( anims[i] ) as Storyboard;
					if (sb != null)
					{
						sb.Stop();
						if ( bResetAnim )
						{
							sb.Seek(TimeSpan.Zero);
						}
					}
				}
			}
			else
			{
				Storyboard sb = root.FindName( anims[animIdx] ) as Storyboard;
				if (sb != null)
				{
					sb.Stop();
					if ( bResetAnim )
					{
						sb.Seek(TimeSpan.Zero);
					}
				}
			}
		}
		
		public void SetAnimPct( int animIdx, double pct )
		{
			// As in StopAnim, -1 applies the seek to every listed storyboard.
			if ( animIdx == -1 )
			{
				for (int i=0; i<anims.Count; ++i)
				{
					Storyboard sb = root.FindName( anims[i] ) as Storyboard;
					if (sb != null && sb.Duration.HasTimeSpan)
					{
						// Seeks to pct of the set Duration: a 2.5 s storyboard at pct 0.5 goes to
						// 1.25 s. One with an automatic duration has no length to take a share of.
						sb.Seek(TimeSpan.FromSeconds(sb.Duration.TimeSpan.TotalSeconds * pct));
					}
				}
			}
			else
			{
				Storyboard sb = root.FindName( anims[animIdx] ) as Storyboard;
				if (sb != null && sb.Duration.HasTimeSpan)
				{
					sb.Seek(TimeSpan.FromSeconds(sb.Duration.TimeSpan.TotalSeconds * pct));
				}
			}
		}
		
		// Xaml in, Canvas out.  It's your job to add Canvas into existing Canvas.
		public Canvas InitializeFromXaml( string xaml )
		{
			// Returns null when the XAML's root element is not a Canvas.
			return XamlReader.Load( xaml ) as Canvas;
		}
	}
}

/*
 * Builds the instructions screen from a XAML resource embedded in the assembly and wires up a
 * continue control on it. Hovering shows an underline element and leaving hides it again, while a
 * left-button press asks the shared state manager to switch to state 2.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Markup;
using PelvoMex;

namespace LineRiderSL
{
	public class Screen_InstructionsPage : Screen
	{
		private FrameworkElement ContinueButton = null;
		private FrameworkElement ContinueButtonUnderline = null;
		
		public Screen_InstructionsPage()
		{
	        // The resource name must match the embedded resource exactly, because a missing
	        // resource gives a null stream and the reader built from it on the next line throws.
	        Stream stream = base.GetType().Assembly.GetManifestResourceStream( "linerider.Silverlight.Main.LineRiderSL.Assets.Instructions.xaml" );
    	    this.root = InitializeFromXaml( new System.IO.StreamReader( stream ).ReadToEnd() );
			stream.Close();
			ContinueButton = root.FindName("ContinueButton") as FrameworkElement;
			ContinueButtonUnderline = root.FindName("ContinueButtonUnderline") as FrameworkElement;
			ContinueButton.Cursor = Cursors.Hand;
			ContinueButton.MouseEnter += new MouseEventHandler(ContinueButton_MouseEnter);
			ContinueButton.MouseLeave += new MouseEventHandler(ContinueButton_MouseLeave);
			ContinueButton.MouseLeftButtonDown += new MouseButtonEventHandler(ContinueButton_MouseLeftButtonDown);
			// It starts hidden so that the underline appears only while the pointer is over the
			// button.
			ContinueButtonUnderline.Visibility = Visibility.Collapsed;
		}
		
		private void ContinueButton_MouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			GameInfo.Get().stateManager.SwitchStates( 2 );
		}
		
		private void ContinueButton_MouseLeave(object sender, EventArgs e)
		{
			ContinueButtonUnderline.Visibility = Visibility.Collapsed;
		}
		
		private void ContinueButton_MouseEnter(object sender, MouseEventArgs e)
		{
			ContinueButtonUnderline.Visibility = Visibility.Visible;
		}
	}
}

/*
 * Builds the left drawing toolbar in code, tracks which tool button is highlighted, and slides the
 * colour swatch panel in or out to suit the tool. initTemplate must run before use: it creates the
 * buttons, each with a Tag naming its choice, and hooks up their mouse handlers. A click
 * highlights the button, decides from its Tag whether the tool uses swatches, plays showSwatch or
 * hideSwatch only when that need changes, and forwards the Tag through toolbarIconClicked.
 * refreshToolbar does the same highlighting and panel work from the current Globals cursorMode,
 * and swatch clicks are forwarded with their own value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using LineRiderSL;
using PelvoMex;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class ec_toolbarLeft : UserControl
    {
		//Create an event, and handler delegate to notify container
		public event CallbackDelegate toolbarIconClicked;
		/// <summary>
		/// It starts true because the pencil, which initTemplate highlights first, uses swatches,
		/// and a click compares against it so the animations play only when the need changes.
		/// </summary>
		private bool isShowingSwatches = true;
		/// <summary>
		/// A placeholder button gives the first collapse of currentOn.bkg an object to act on until
		/// initTemplate stores the pencil here.
		/// </summary>
		private uc_ImageButton currentOn = new uc_ImageButton();
		
        public ec_toolbarLeft()
        {
            InitializeComponent();
        }

		public void refreshToolbar()
		{
			// The old highlight is cleared before the new button is chosen.
			currentOn.bkg.Visibility = Visibility.Collapsed;
			
			// A mode not listed here leaves currentOn as the old button, so that button is
			// highlighted again and isShowingSwatches keeps its last value.
			switch ( Globals.Get().cursorMode )
			{
				case "pencil":
					currentOn = this.FindName("btnPencil") as uc_ImageButton;
					ctlSwatches.curOn.Visibility = Visibility.Visible;
					isShowingSwatches = true;
					break;
					
				case "line":
					currentOn = this.FindName("btnLine") as uc_ImageButton;
					ctlSwatches.curOn.Visibility = Visibility.Visible;
					isShowingSwatches = true;
					break;
					
				case "eraser":
					currentOn = this.FindName("btnEraser") as uc_ImageButton;
					isShowingSwatches = true;
					
					// In erase-all mode the current-swatch marker is hidden; in any other eraser
					// mode it is shown.
					if ( Globals.Get().bEraseModeAll )
					{
						ctlSwatches.curOn.Visibility = Visibility.Collapsed;
					}
					else
					{
						ctlSwatches.curOn.Visibility = Visibility.Visible;
					}
					break;

				// Zoom and hand use no colour, so the swatch panel is hidden, as a toolbar click
				// on them does.
				case "zoom":
					currentOn = this.FindName("btnZoom") as uc_ImageButton;
					isShowingSwatches = false;
					break;
				
				case "hand":
					currentOn = this.FindName("btnHand") as uc_ImageButton;
					isShowingSwatches = false;
					break;
			}
			
			currentOn.bkg.Visibility = Visibility.Visible;
			
			// Unlike a click, this plays the show or hide animation even when the panel is already
			// in that state.
			if ( isShowingSwatches )
			{
				showSwatch.Begin();
			}
			else
			{
				hideSwatch.Begin();
			}
		}
		
		public void movieReadOnly()
		{
			// Stopping first makes Begin replay the hide animation from its start.
			hideSwatch.Stop();
			hideSwatch.Begin();
			isShowingSwatches = false;
			// A handler must be attached to toolbarIconClicked before this runs, since the event
			// is raised directly; it reports the zoom choice as a button click would.
			toolbarIconClicked(new CallbackEventArgs("clicked", "ChooseMagnifyingGlass", null));
		}
			
		public void initTemplate()
		{
			//Add pencil button
			uc_ImageButton btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoPencil.png", UriKind.Relative));
			// refreshToolbar looks buttons up by these names, and only pencil, line, eraser, zoom
			// and hand get one, matching the modes it handles.
			btn.SetValue( FrameworkElement.NameProperty, "btnPencil" );
			// The Tag is the value sent through toolbarIconClicked on a click, and it decides
			// whether the swatch panel is needed.
			btn.Tag = "ChoosePencil";
			// The pencil starts highlighted and is stored in currentOn below, in step with
			// isShowingSwatches starting true.
			btn.bkg.Visibility = Visibility.Visible;
			
			// Add Events to buttons
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			currentOn = btn;
			
			//Add line button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoLine.png", UriKind.Relative));
			btn.SetValue( FrameworkElement.NameProperty, "btnLine" );
			btn.Tag = "ChooseLine";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			//Add eraser button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoEraser.png", UriKind.Relative));
			btn.SetValue( FrameworkElement.NameProperty, "btnEraser" );
			btn.Tag = "ChooseEraser";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			//Add a separator
			uc_ToolbarSeparator sep = new uc_ToolbarSeparator();
			spToolbar.Children.Add(sep);
			
			//Add zoom button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoMagnifier.png", UriKind.Relative));
			btn.Tag = "ChooseMagnifyingGlass";
			btn.SetValue( FrameworkElement.NameProperty, "btnZoom" );
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			//Add hand button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoHand.png", UriKind.Relative));
			btn.SetValue( FrameworkElement.NameProperty, "btnHand" );
			btn.Tag = "ChooseHand";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			//Add trash button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoTrash.png", UriKind.Relative));
			btn.Tag = "ChooseTrash";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			//Add a separator
			sep = new uc_ToolbarSeparator();
			spToolbar.Children.Add(sep);
			
			//Add load song button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoSaveMusic.png", UriKind.Relative));
			btn.Tag = "ChooseSong";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);

			//Add save track button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoSaveTrack.png", UriKind.Relative));
			btn.Tag = "ChooseSaveTrack";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			//Add upload button
			btn = new uc_ImageButton();
			btn.imgIcon.Source = new BitmapImage(new Uri( "../Assets/icons/icoUploadMovie.png", UriKind.Relative));
			btn.Tag = "ChooseMovie";
			btn.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
			btn.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			btn.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
			spToolbar.Children.Add(btn);
			
			// Add swatches
			ctlSwatches.initValues();
			ctlSwatches.toolbarIconClicked +=new CallbackDelegate(ctlSwatches_toolbarIconClicked);
			// The toolbar background also hides the drawing cursor while the pointer is over it.
			this.imgBkg.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
			this.imgBkg.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
		}
		
		/// <summary>
		/// This is only valid while the current state object is a State_Game; its game screen hides
		/// the cursor on entering the toolbar and shows it again on leaving.
		/// </summary>
		void toolbarIcon_Enter(object sender, MouseEventArgs e)
		{
			(PelvoMex.GameInfo.Get().stateManager.currentStateObject as State_Game).screenGame.CursorShow(false, e);
		}
		
		void toolbarIcon_Leave(object sender, MouseEventArgs e)
		{
			(PelvoMex.GameInfo.Get().stateManager.currentStateObject as State_Game).screenGame.CursorShow(true, e);
		}

        void ctlSwatches_toolbarIconClicked(CallbackEventArgs args)
        {
			if (toolbarIconClicked != null)
			{
				// The event is raised again with the swatch's Value under the same "clicked" kind
				// that toolbar buttons use.
				toolbarIconClicked(new CallbackEventArgs("clicked", args.Value, null));
			}
        }
		
		void toolbarIcon_Clicked(object sender, MouseButtonEventArgs e)
		{
			// Color the icon-button
			currentOn.bkg.Visibility = Visibility.Collapsed;
			(sender as uc_ImageButton).bkg.Visibility = Visibility.Visible;
			// This handler is attached only to uc_ImageButton instances, so the casts hold.
			currentOn = (sender as uc_ImageButton);
			
			// The Tag string set in initTemplate drives every branch below and is the value
			// forwarded at the end.
			string btnType = (sender as FrameworkElement).Tag.ToString();
			bool usesSwatches = false;
			ctlSwatches.resetOn();
			
			if ( btnType == "ChoosePencil")
			{
				usesSwatches = true;
			}
			else if ( btnType == "ChooseLine" )
			{
				usesSwatches = true;
			}
			else if ( btnType == "ChooseEraser" )
			{
				ctlSwatches.tempClear();
				usesSwatches = true;
			}
			else
			{
				// Every other Tag, such as zoom, hand, trash, song, save track and movie, leaves
				// the panel hidden.
				usesSwatches = false;
			}
			
			// Show Swatches
			if ( isShowingSwatches )
			{
				// Only a change in need plays an animation: going from pencil to line plays
				// nothing, while going from pencil to zoom plays hideSwatch once.
				if (!usesSwatches)
				{
					hideSwatch.Stop();
					hideSwatch.Begin();
					isShowingSwatches = false;
				}
			}
			else
			{
				if ( usesSwatches )
				{
					showSwatch.Stop();
					showSwatch.Begin();
					isShowingSwatches = true;
				}
			}

			// The event is raised after the highlight and the panel are updated and carries the
			// button's Tag.
			if (toolbarIconClicked != null)
			{
				toolbarIconClicked(new CallbackEventArgs("clicked", btnType, null));
			}
		}
				
		
	}
}

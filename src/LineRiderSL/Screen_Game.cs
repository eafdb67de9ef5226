/*
 * Runs the track editor and the rider simulation on one screen: it loads its layout from an
 * embedded XAML resource, wires mouse and keyboard input to tools that add, link and erase track
 * lines, and drives a storyboard loop that moves a point-and-stick rider over those lines. Lines
 * are kept twice, in the Globals.lines dictionary under "line"+name and in a spatial grid of
 * "x<col>" and "y<row>" cells that collision, snapping and erasing search. Most state lives in the
 * Globals singleton, so call order matters: Init must fill the point and stick lists before
 * OnPlay, and a line must be in the grid before it can be collided with or erased. Play records
 * sampled frames as a movie that can be replayed, and tracks cross to and from the host as
 * pipe-separated XML through stub_FromMainContainer and stub_ToMainContainer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using linerider.Silverlight.Common;
using PelvoMex;

namespace LineRiderSL
{
    /// <summary>
    /// A Screen whose Tick handles keyboard shortcuts each frame, while the mouse handlers on
    /// gameBack and the storyboard callbacks OnSimulate and framerate do the drawing and the
    /// simulation work.
    /// </summary>
    public class Screen_Game : Screen
	{
		/// <summary>
		/// Storyboard with a 17 ms duration whose Completed event runs OnSimulate, which starts it
		/// again; it is created in Simulate and stopped, unhooked and removed from the resources in
		/// OnStop.
		/// </summary>
		Storyboard simulateStoryboard;
		/// <summary>
		/// One-second storyboard whose Completed handler, framerate, shows the number of OnSimulate
		/// calls in that second and then starts it again.
		/// </summary>
		Storyboard framerateStoryboard;
		/// <summary>
		/// Canvas the rider and scarf are drawn on during a run; it is hidden in the editor, and
		/// render and the zoom keys keep its position and scale equal to tla's.
		/// </summary>
		World world;

		/// <summary>
		/// Canvas that holds the track lines, the start point, the flag and the dummy; its Position
		/// and tla_scale form the editor view that canvasX, canvasY and bufScale copy.
		/// </summary>
		public Tla tla;
		/// <summary>
		/// A second instance of the same type, set up like tla and ticked every frame, but kept
		/// collapsed.
		/// </summary>
		Tla temp;
		/// <summary>
		/// Background element that receives the mouse events for the drawing area; its four mouse
		/// events go to the Screen_Game_Mouse handlers.
		/// </summary>
		GameBack gameBack;

		// Elements from the XAML
		public FrameworkElement panel = null;
		/// <summary>
		/// Toolbar buttons; all ten share the PanelButton handlers, which tell them apart by
		/// comparing the sender with these fields.
		/// </summary>
		public FrameworkElement pencilB = null;
		public FrameworkElement lineB = null;
		public FrameworkElement eraserB = null;
		public FrameworkElement zoomB = null;
		public FrameworkElement handB = null;
		public FrameworkElement playB = null;
		public FrameworkElement stopB = null;
		public FrameworkElement flagB = null;
		public FrameworkElement saveB = null;
		public FrameworkElement trashB = null;
		/// <summary>
		/// Swatch group and its blue, red and green buttons, which select pencil modes 0, 1 and 2
		/// through OnBlue, OnRed and OnGreen.
		/// </summary>
		public FrameworkElement swatches = null;
		public FrameworkElement blue = null;
		public FrameworkElement red = null;
		public FrameworkElement green = null;
		/// <summary>
		/// Selection outlines; OnBlue, OnRed and OnGreen collapse all three and then show one, so
		/// exactly one is visible after any swatch choice.
		/// </summary>
		public FrameworkElement blueSelection = null;
		public FrameworkElement redSelection = null;
		public FrameworkElement greenSelection = null;
		public FrameworkElement text_help = null;
		/// <summary>
		/// Custom cursor that follows the mouse at an offset of (-1, -28); the host's system cursor
		/// is set to None while it shows, and the tool images below are toggled inside it.
		/// </summary>
		public FrameworkElement cursor = null;
		public FrameworkElement cursor_pencil = null;
		public FrameworkElement cursor_pencil_blue = null;
		public FrameworkElement cursor_pencil_red = null;
		public FrameworkElement cursor_pencil_green = null;
		public FrameworkElement cursor_hand = null;
		public FrameworkElement cursor_eraser = null;
		public FrameworkElement cursor_zoom = null;
		public FrameworkElement cursor_line = null;
		/// <summary>
		/// Help popup parts; SetHelpText shows one help_text element at a time, chosen by the
		/// element under the mouse.
		/// </summary>
		public FrameworkElement help_main = null;
		public FrameworkElement help_startPoint = null;
		public FrameworkElement help_editor = null;
		public FrameworkElement help_simulator = null;
		public FrameworkElement help_text_default = null;
		public FrameworkElement help_text_pencil = null;
		public FrameworkElement help_text_line = null;
		public FrameworkElement help_text_eraser = null;
		public FrameworkElement help_text_swatches = null;
		public FrameworkElement help_text_zoom = null;
		public FrameworkElement help_text_hand = null;
		public FrameworkElement help_text_play = null;
		public FrameworkElement help_text_stop = null;
		public FrameworkElement help_text_flag = null;
		public FrameworkElement help_text_save = null;
		public FrameworkElement help_text_trash = null;
		public FrameworkElement help_text_editor = null;
		public FrameworkElement help_text_simulator = null;
		public FrameworkElement help_text_startPoint = null;
		/// <summary>
		/// Compass that pointToStartPoint fills with the distance in pixels and the direction from
		/// the compass to the start point.
		/// </summary>
		public FrameworkElement compas = null;
		public FrameworkElement compas_dial = null;
		public RotateTransform compas_dial_rotation = null;
		public TextBlock compas_distance = null;
		/// <summary>
		/// Status text that shows the line count in the editor, "N fps" during a run and "N%
		/// loaded" while a track loads.
		/// </summary>
		public TextBlock steuc = null;
		public double steucPosX = 0;
		/// <summary>
		/// Parts of the trash confirmation overlay; the Trash handlers show the highlight on hover
		/// and the pressed look on mouse down.
		/// </summary>
		public FrameworkElement trash_back = null;
		public FrameworkElement yes_highlight = null;
		public FrameworkElement no_highlight = null;
		public FrameworkElement yes_press = null;
		public FrameworkElement no_press = null;
		public FrameworkElement yes = null;
		public FrameworkElement no = null;

		/// <summary>
		/// Element under the mouse, set on enter and cleared on leave; curButtonSave keeps the last
		/// entered element after it is cleared.
		/// </summary>
		FrameworkElement curButton = null;
		FrameworkElement curButtonSave = null;

		bool bFirstHelp = true;
		/// <summary>
		/// Whether swatch clicks and the 1, 2 and 3 keys take effect; it is true for pencil, line
		/// and eraser and false for zoom and hand.
		/// </summary>
		bool bSwatchesActive = true;
		bool bSwatchesActivePreHelp = true;
		/// <summary>
		/// Swatch state saved by OnPlay before it hides the swatches and restored by OnStop.
		/// </summary>
		bool bSwatchesActivePreSim = true;
		/// <summary>
		/// Swatch state that the trash overlay's button-up handler restores when the overlay
		/// closes.
		/// </summary>
		bool bSwatchesActivePreTrash = true;
		/// <summary>
		/// Current tool code: 1 pencil, 2 hand, 3 eraser, 4 zoom and 5 line, as set by OnPencil,
		/// OnHand, OnEraser, OnZoom and OnLine; the mouse handlers and renderLine branch on it.
		/// </summary>
		int cursorCurrentFrame = 1;
		/// <summary>
		/// Tool that was active when Space started a temporary pan; it is restored when Space is
		/// released.
		/// </summary>
		int cursorLastFrame = 1;
		/// <summary>
		/// Drag flags, set in the button-down handler and cleared in the button-up handler; while
		/// any of them is true, Tick skips all editor shortcuts.
		/// </summary>
		bool bPencilDrawing = false;
		bool bLineDrawing = false;
		bool bErasing = false;
		bool bZooming = false;
		/// <summary>
		/// Set when Space is pressed and cleared on release; only a release that follows a press
		/// restores the saved tool.
		/// </summary>
		bool bSpaceHeldPanMode = true;
		bool bHaveMadeStartPoint = false;
		/// <summary>
		/// While true, Tick ignores every key and both button handlers on the drawing area skip
		/// their work; the trash overlay's button-up handler sets it back to false.
		/// </summary>
		bool bTrashActive = false;

		/// <summary>
		/// These starter storyboards and keyframes are replaced in the constructor by the ones
		/// found on the host canvas.
		/// </summary>
		Storyboard moveToolbar = new Storyboard();
		Storyboard moveMoviebar = new Storyboard();
		SplineDoubleKeyFrame moveToolbarTarget = new SplineDoubleKeyFrame();
		SplineDoubleKeyFrame moveMoviebarTarget = new SplineDoubleKeyFrame();

		public Screen_Game() 
		{
			// The layout is read from an embedded resource as a whole string and parsed, then the
			// stream is closed.
			Stream docStream = this.GetType().Assembly.GetManifestResourceStream("linerider.Silverlight.Main.LineRiderSL.Assets.Game.xaml");
			root = InitializeFromXaml(new StreamReader(docStream).ReadToEnd());
			docStream.Close();

			// Check if the Screen has not already been added
			if (root != null && !bHasBeenInitialized)
			{
				// Inserting at index 0 puts this screen's root behind the host canvas's other
				// children; the flag stops a second insert.
				GameInfo.Get().HostCanvas.Children.Insert(0, root);
				bHasBeenInitialized = true;
			}

			// Initialize the World
			world = new World();
			// The world canvas must be set up before Init, which writes to its sprite scale
			// transforms.
			world.Init();
			world.parentCanvas = (Canvas)world.root;

			tla = new Tla();
			tla.Init();
			tla.parentCanvas = (Canvas)tla.root;
			tla.Position = new Vector(100, 150);
			tla.Init();
            // tla ends at (0,0), the origin that canvasX and canvasY start from in Reset.
            tla.Position = new Vector(0, 0);
			// Both the canvas and its start point need the host canvas and this screen as parents;
			// temp gets the same wiring below.
			tla.parentRoot = GameInfo.Get().HostCanvas;
			tla.parentScreen = this;
			tla.startPoint.parentRoot = GameInfo.Get().HostCanvas;
			tla.startPoint.parentScreen = this;
			temp = new Tla();
			temp.Init();
			temp.Position = new Vector(0, 0);
			temp.parentRoot = GameInfo.Get().HostCanvas;
			temp.parentScreen = this;
			temp.startPoint.parentRoot = GameInfo.Get().HostCanvas;
			temp.startPoint.parentScreen = this;

			// Init the GameBackScreen
			gameBack = new GameBack();
			gameBack.Init();
			gameBack.Position = new Vector(400, 300);

            // Each named element is looked up once and kept in a field; a name the layout lacks
            // gives null, and the event hookups below would then throw a NullReferenceException.
            panel = (FrameworkElement)root.FindName("panel");
			pencilB = (FrameworkElement)root.FindName("pencilB");
			lineB = (FrameworkElement)root.FindName("lineB");
			eraserB = (FrameworkElement)root.FindName("eraserB");
			zoomB = (FrameworkElement)root.FindName("zoomB");
			handB = (FrameworkElement)root.FindName("handB");
			playB = (FrameworkElement)root.FindName("playB");
			stopB = (FrameworkElement)root.FindName("stopB");
			flagB = (FrameworkElement)root.FindName("flagB");
			saveB = (FrameworkElement)root.FindName("saveB");
			trashB = (FrameworkElement)root.FindName("trashB");
			swatches = (FrameworkElement)root.FindName("swatches");
			blue = (FrameworkElement)root.FindName("blue");
			red = (FrameworkElement)root.FindName("red");
			green = (FrameworkElement)root.FindName("green");
			blueSelection = (FrameworkElement)root.FindName("BlueSelection");
			redSelection = (FrameworkElement)root.FindName("RedSelection");
			greenSelection = (FrameworkElement)root.FindName("GreenSelection");
			text_help = (FrameworkElement)root.FindName("text_help");
			cursor = (FrameworkElement)root.FindName("cursor");
			cursor_pencil = (FrameworkElement)root.FindName("cursor_pencil");
			cursor_pencil_blue = (FrameworkElement)root.FindName("cursor_pencil_blue");
			cursor_pencil_red = (FrameworkElement)root.FindName("cursor_pencil_red");
			cursor_pencil_green = (FrameworkElement)root.FindName("cursor_pencil_green");
			cursor_hand = (FrameworkElement)root.FindName("cursor_hand");
			cursor_eraser = (FrameworkElement)root.FindName("cursor_eraser");
			cursor_zoom = (FrameworkElement)root.FindName("cursor_zoom");
			cursor_line = (FrameworkElement)root.FindName("cursor_line");
			help_main = (FrameworkElement)root.FindName("help_main");
			help_startPoint = (FrameworkElement)root.FindName("help_startPoint");
			help_editor = (FrameworkElement)root.FindName("help_editor");
			help_simulator = (FrameworkElement)root.FindName("help_simulator");
			help_text_default = (FrameworkElement)root.FindName("help_text_default");
			help_text_pencil = (FrameworkElement)root.FindName("help_text_pencil");
			help_text_line = (FrameworkElement)root.FindName("help_text_line");
			help_text_eraser = (FrameworkElement)root.FindName("help_text_eraser");
			help_text_swatches = (FrameworkElement)root.FindName("help_text_swatches");
			help_text_zoom = (FrameworkElement)root.FindName("help_text_zoom");
			help_text_hand = (FrameworkElement)root.FindName("help_text_hand");
			help_text_play = (FrameworkElement)root.FindName("help_text_play");
			help_text_stop = (FrameworkElement)root.FindName("help_text_stop");
			help_text_flag = (FrameworkElement)root.FindName("help_text_flag");
			help_text_save = (FrameworkElement)root.FindName("help_text_save");
			help_text_trash = (FrameworkElement)root.FindName("help_text_trash");
			help_text_editor = (FrameworkElement)root.FindName("help_text_editor");
			help_text_simulator = (FrameworkElement)root.FindName("help_text_simulator");
			help_text_startPoint = (FrameworkElement)root.FindName("help_text_startPoint");
			compas = (FrameworkElement)root.FindName("compas");
			compas_dial = (FrameworkElement)root.FindName("dial");
			// The `as` cast yields null instead of throwing if the element is not a
			// RotateTransform.
			compas_dial_rotation = root.FindName("rotateTransform_dial") as RotateTransform;
			compas_distance = (TextBlock)root.FindName("distance"); 
			steuc = (TextBlock)root.FindName("steuc"); 
			steucPosX = 780.1f;
			// The line count starts at zero, so the status text starts with it.
			SetSteucText("0 lines");
			trash_back = (FrameworkElement)root.FindName("TrashBack");
			yes_highlight = (FrameworkElement)root.FindName("YesHighlight");
			no_highlight = (FrameworkElement)root.FindName("NoHighlight");
			yes_press = (FrameworkElement)root.FindName("YesPress");
			no_press = (FrameworkElement)root.FindName("NoPress");
			yes = (FrameworkElement)root.FindName("Yes");
			no = (FrameworkElement)root.FindName("No");

            // And finally add EventListeners   
            gameBack.root.MouseLeftButtonDown += new MouseButtonEventHandler(Screen_Game_MouseLeftButtonDown);
			// Only gameBack receives drawing-area mouse events; the cursor, help text and compass
			// are made hit-test invisible below so clicks pass through them to it.
			gameBack.root.MouseLeftButtonUp += new MouseButtonEventHandler(Screen_Game_MouseLeftButtonUp);
			gameBack.root.MouseLeave += new MouseEventHandler(Screen_Game_MouseLeave);
			gameBack.root.MouseMove += new MouseEventHandler(Screen_Game_MouseMove);
			pencilB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			pencilB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			pencilB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			pencilB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			lineB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			lineB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			lineB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			lineB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			eraserB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			eraserB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			eraserB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			eraserB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			zoomB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			zoomB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			zoomB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			zoomB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			handB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			handB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			handB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			handB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			playB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			playB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			playB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			playB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			stopB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			stopB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			stopB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			stopB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			flagB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			flagB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			flagB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			flagB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			saveB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			saveB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			saveB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			saveB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			trashB.MouseEnter += new MouseEventHandler(PanelButtonMouseEnter);
			trashB.MouseLeave += new MouseEventHandler(PanelButtonMouseLeave);
			trashB.MouseLeftButtonDown += new MouseButtonEventHandler(PanelButtonMouseLeftButtonDown);
			trashB.MouseLeftButtonUp += new MouseButtonEventHandler(PanelButtonMouseLeftButtonUp);
			// Swatches choose on button down and have no button-up handler.
			blue.MouseEnter += new MouseEventHandler(SwatchButtonMouseEnter);
			blue.MouseLeave += new MouseEventHandler(SwatchButtonMouseLeave);
			blue.MouseLeftButtonDown += new MouseButtonEventHandler(SwatchButtonMouseLeftButtonDown);
			red.MouseEnter += new MouseEventHandler(SwatchButtonMouseEnter);
			red.MouseLeave += new MouseEventHandler(SwatchButtonMouseLeave);
			red.MouseLeftButtonDown += new MouseButtonEventHandler(SwatchButtonMouseLeftButtonDown);
			green.MouseEnter += new MouseEventHandler(SwatchButtonMouseEnter);
			green.MouseLeave += new MouseEventHandler(SwatchButtonMouseLeave);
			green.MouseLeftButtonDown += new MouseButtonEventHandler(SwatchButtonMouseLeftButtonDown);
			// The help buttons only change the help text on hover; they have no click handlers.
			help_startPoint.MouseEnter += new MouseEventHandler(HelpButtonMouseEnter);
			help_startPoint.MouseLeave += new MouseEventHandler(HelpButtonMouseLeave);
			help_editor.MouseEnter += new MouseEventHandler(HelpButtonMouseEnter);
			help_editor.MouseLeave += new MouseEventHandler(HelpButtonMouseLeave);
			help_simulator.MouseEnter += new MouseEventHandler(HelpButtonMouseEnter);
			help_simulator.MouseLeave += new MouseEventHandler(HelpButtonMouseLeave);
			// Yes and No share one set of handlers, which tell them apart by comparing the sender
			// with the yes field.
			yes.MouseEnter += new MouseEventHandler(TrashButtonMouseEnter);
			yes.MouseLeave += new MouseEventHandler(TrashButtonMouseLeave);
			yes.MouseLeftButtonDown += new MouseButtonEventHandler(TrashButtonMouseLeftButtonDown);
			yes.MouseLeftButtonUp += new MouseButtonEventHandler(TrashButtonMouseLeftButtonUp);
			no.MouseEnter += new MouseEventHandler(TrashButtonMouseEnter);
			no.MouseLeave += new MouseEventHandler(TrashButtonMouseLeave);
			no.MouseLeftButtonDown += new MouseButtonEventHandler(TrashButtonMouseLeftButtonDown);
			no.MouseLeftButtonUp += new MouseButtonEventHandler(TrashButtonMouseLeftButtonUp);

			// setup mouse, cursors and swatches 
			redSelection.Visibility = Visibility.Collapsed;
			// Only the blue outline stays visible, which matches the PencilMode(0) call that
			// follows.
			greenSelection.Visibility = Visibility.Collapsed;
			PencilMode(0);
			CursorMode("pencil");
			cursor.Visibility = Visibility.Visible;
			// The system cursor is hidden so that only the custom cursor element shows over the
			// drawing area.
			GameInfo.Get().HostCanvas.Cursor = Cursors.None;
			cursor.IsHitTestVisible = false;
			text_help.IsHitTestVisible = false;
			compas.IsHitTestVisible = false;
			// The first placement uses the same (-1, -28) offset as the mouse-move handler, so the
			// cursor image does not jump on the first move.
			cursor.SetValue(Canvas.LeftProperty, Input.Get().MouseGetPosX() - 1.0);
			cursor.SetValue(Canvas.TopProperty, Input.Get().MouseGetPosY() - 28.0);

			help_main.Visibility = Visibility.Collapsed;
			help_main.IsHitTestVisible = false;
			// HelpMode(false) also sends closePopup to the host and makes the cursor visible
			// again.
			HelpMode(false);

			// The rider canvas stays hidden until OnPlay shows it.
			world.root.Visibility = Visibility.Collapsed;

			temp.root.Visibility = Visibility.Collapsed;

			// hide trashcan stuff
			trash_back.Visibility = Visibility.Collapsed;
			trash_back.IsHitTestVisible = false;

			// No movie has been recorded yet, so movie playback is not offered.
			Globals.Get().SetValidMovie(false);

			// The slide animations come from the host canvas; a missing name gives null and
			// showToolbar would then throw.
			moveToolbar = GameInfo.Get().HostCanvas.FindName("moveToolbar") as Storyboard;
			moveMoviebar = GameInfo.Get().HostCanvas.FindName("moveMoviebar") as Storyboard;
			moveToolbarTarget = GameInfo.Get().HostCanvas.FindName("moveToolbarTarget") as SplineDoubleKeyFrame;
			moveMoviebarTarget = GameInfo.Get().HostCanvas.FindName("moveMoviebarTarget") as SplineDoubleKeyFrame;

			showToolbar();
		}


		/// <summary>
		/// Sets the end values of both slide animations and starts them; showProgbar uses the same
		/// two storyboards with -160 and 545 in place of 3 and 650.
		/// </summary>
		public void showToolbar() {

			moveToolbarTarget.Value = 3.0;
            moveMoviebarTarget.Value = 650.0;
			moveToolbar.Begin();
			moveMoviebar.Begin();
		}

		/// <summary>
		/// Used by OnPlayMovie before movie playback; OnStop calls showToolbar to slide the bars
		/// back.
		/// </summary>
		public void showProgbar() {

			moveToolbarTarget.Value = -160.0;
            moveMoviebarTarget.Value = 545.0;
			moveToolbar.Begin();
			moveMoviebar.Begin();
		}

		// Custom Init() for the Screen_Game class which inherits from the Screen Class
		public override void Init()
		{
			// Builds the rider model into the shared Globals lists: 10 points in dots, 6 in dots2,
			// 22 sticks in edges and 6 links in edges2. Items are inserted at fixed indexes that
			// render, OnSimulate and OnFlag read by number (dots 0, 1, 4, 5, edges 17 and 18,
			// dots2 1), so the lists must be empty first; OnPlay calls cleanUp before calling this
			// again.
			base.Init();

			// The crash flag is static and shared by every BindStick, so it is cleared here before
			// the new sticks are made.
			BindStick.crash = false;

	        Globals.Get().dots.Insert(0, new Point(0, 0, 0.8000000119209290));
	        Globals.Get().dots.Insert(1, new Point(0, 10, 0.0000000000000000));
	        Globals.Get().dots.Insert(2, new Point(30, 10, 0.0000000000000000));
	        Globals.Get().dots.Insert(3, new Point(35, 0, 0.0000000000000000));
	        Globals.Get().dots.Insert(4, new Point(10, 0, 0.8000000119209290));
	        Globals.Get().dots.Insert(5, new Point(10, -11, 0.8000000119209290));
	        Globals.Get().dots.Insert(6, new Point(23, -10, 0.10000000149011612, true));
	        Globals.Get().dots.Insert(7, new Point(23, -10, 0.10000000149011612));
	        Globals.Get().dots.Insert(8, new Point(20, 10, 0.0000000000000000));
	        Globals.Get().dots.Insert(9, new Point(20, 10, 0.0000000000000000));
	        Globals.Get().dots2.Insert(0, new PointAirFri(7, -10, Globals.Get().AIR_FRICTION));
	        Globals.Get().dots2.Insert(1, new PointAirFri(3, -10, Globals.Get().AIR_FRICTION));
	        Globals.Get().dots2.Insert(2, new PointAirFri(0, -10, Globals.Get().AIR_FRICTION));
	        Globals.Get().dots2.Insert(3, new PointAirFri(-4, -10, Globals.Get().AIR_FRICTION));
	        Globals.Get().dots2.Insert(4, new PointAirFri(-7, -10, Globals.Get().AIR_FRICTION));
	        Globals.Get().dots2.Insert(5, new PointAirFri(-11, -10, Globals.Get().AIR_FRICTION));
	        // Points are placed in unscaled units and then scaled; with a SCALEDOWN of 0.5,
	        // dots[2] at (30, 10) becomes (15, 5). resetPosition repeats the same coordinates and
	        // scaling.
	        for (int i = 0; i < Globals.Get().dots.Count; i++)
	        {
	            Globals.Get().dots[i].x = Globals.Get().dots[i].x * Globals.Get().SCALEDOWN;
	            Globals.Get().dots[i].y = Globals.Get().dots[i].y * Globals.Get().SCALEDOWN;
	        }
	        for (int i = 0; i < Globals.Get().dots2.Count; i++)
	        {
	            Globals.Get().dots2[i].x = Globals.Get().dots2[i].x * Globals.Get().SCALEDOWN;
	            Globals.Get().dots2[i].y = Globals.Get().dots2[i].y * Globals.Get().SCALEDOWN;
	        }
	        // The part sprites in both canvases use SCALEDOWN as their scale, so the images match
	        // the scaled point coordinates.
	        world.sankac_scale.ScaleX = world.sankac_scale.ScaleY = world.sanke_scale.ScaleX = world.sanke_scale.ScaleY = world.garvaro1_scale.ScaleX = world.garvaro1_scale.ScaleY = world.garvaro2_scale.ScaleX = world.garvaro2_scale.ScaleY = world.noga1_scale.ScaleX = world.noga1_scale.ScaleY = world.noga2_scale.ScaleX = world.noga2_scale.ScaleY = Globals.Get().SCALEDOWN * 1;
	        tla.sankac_scale.ScaleX = tla.sankac_scale.ScaleY = tla.sanke_scale.ScaleX = tla.sanke_scale.ScaleY = tla.garvaro1_scale.ScaleX = tla.garvaro1_scale.ScaleY = tla.garvaro2_scale.ScaleX = tla.garvaro2_scale.ScaleY = tla.noga1_scale.ScaleX = tla.noga1_scale.ScaleY = tla.noga2_scale.ScaleX = tla.noga2_scale.ScaleY = Globals.Get().SCALEDOWN * 1;

	        // Edges 0 to 5 join every pair of dots 0 to 3: the four sides plus both diagonals.
	        Globals.Get().edges.Insert(0, new Stick(Globals.Get().dots[0], Globals.Get().dots[1]));
	        Globals.Get().edges.Insert(1, new Stick(Globals.Get().dots[1], Globals.Get().dots[2]));
	        Globals.Get().edges.Insert(2, new Stick(Globals.Get().dots[2], Globals.Get().dots[3]));
	        Globals.Get().edges.Insert(3, new Stick(Globals.Get().dots[3], Globals.Get().dots[0]));
	        Globals.Get().edges.Insert(4, new Stick(Globals.Get().dots[0], Globals.Get().dots[2]));
	        Globals.Get().edges.Insert(5, new Stick(Globals.Get().dots[3], Globals.Get().dots[1]));
	        // BindStick entries take ENDURANCE and share the static crash flag that render,
	        // OnSimulate and OnPlay read.
	        Globals.Get().edges.Insert(6, new BindStick(Globals.Get().dots[0], Globals.Get().dots[4], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(7, new BindStick(Globals.Get().dots[1], Globals.Get().dots[4], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(8, new BindStick(Globals.Get().dots[2], Globals.Get().dots[4], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(9, new Stick(Globals.Get().dots[5], Globals.Get().dots[4]));
	        Globals.Get().edges.Insert(10, new Stick(Globals.Get().dots[5], Globals.Get().dots[6]));
	        Globals.Get().edges.Insert(11, new Stick(Globals.Get().dots[5], Globals.Get().dots[7]));
	        Globals.Get().edges.Insert(12, new Stick(Globals.Get().dots[4], Globals.Get().dots[8]));
	        Globals.Get().edges.Insert(13, new Stick(Globals.Get().dots[4], Globals.Get().dots[9]));
	        Globals.Get().edges.Insert(14, new Stick(Globals.Get().dots[5], Globals.Get().dots[7]));
	        Globals.Get().edges.Insert(15, new BindStick(Globals.Get().dots[5], Globals.Get().dots[0], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(16, new BindStick(Globals.Get().dots[3], Globals.Get().dots[6], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(17, new BindStick(Globals.Get().dots[3], Globals.Get().dots[7], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(18, new BindStick(Globals.Get().dots[8], Globals.Get().dots[2], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(19, new BindStick(Globals.Get().dots[9], Globals.Get().dots[2], Globals.Get().ENDURANCE));
	        Globals.Get().edges.Insert(20, new RepellStick(Globals.Get().dots[5], Globals.Get().dots[8]));
	        Globals.Get().edges.Insert(21, new RepellStick(Globals.Get().dots[5], Globals.Get().dots[9]));
	        // Both RepellStick entries have their rest length halved after it is set by their
	        // constructors.
	        Globals.Get().edges[20].restLength = Globals.Get().edges[20].restLength * 0.5;
	        Globals.Get().edges[21].restLength = Globals.Get().edges[21].restLength * 0.5;
	        // edges2 forms a chain from dots[5] through dots2[0] to dots2[5]; satisfyConstraints
	        // solves it once after the main iterations, and render draws the even links white and
	        // the odd links red.
	        Globals.Get().edges2.Insert(0, new Shal(Globals.Get().dots[5], Globals.Get().dots2[0]));
	        Globals.Get().edges2.Insert(1, new Shal(Globals.Get().dots2[0], Globals.Get().dots2[1]));
	        Globals.Get().edges2.Insert(2, new Shal(Globals.Get().dots2[1], Globals.Get().dots2[2]));
	        Globals.Get().edges2.Insert(3, new Shal(Globals.Get().dots2[2], Globals.Get().dots2[3]));
	        Globals.Get().edges2.Insert(4, new Shal(Globals.Get().dots2[3], Globals.Get().dots2[4]));
	        Globals.Get().edges2.Insert(5, new Shal(Globals.Get().dots2[4], Globals.Get().dots2[5]));
		}

		// Cleanup clears up all memory for objects that no longer are needed
		public void cleanUp()
		{
			// Empties the four model lists so that Init can insert at index 0 again without
			// leaving the old points and sticks behind them.
			Globals.Get().dots.Clear();
			Globals.Get().dots2.Clear();
			Globals.Get().edges.Clear();
			Globals.Get().edges2.Clear();
		}


		// runs a SINGLE frame, will not run again until the next onframe event of some sort
		public override void Tick(TimeSpan deltaTime)
		{
			// Each frame ticks the base screen and the three canvases first, then handles keys.
			// Keys are skipped while the trash overlay is open; in the editor they only act when
			// no drag is in progress, and during a run only Stop, Flag and slow motion act.
			base.Tick(deltaTime);

			// Update all objects
			world.Tick(deltaTime);
			tla.Tick(deltaTime);
			temp.Tick(deltaTime);
			
			// shortcut key board handler
			if (!bTrashActive)
			{
				// In the editor, only the first key that matches in the else-if chain below acts
				// in a frame.
				if (!Globals.Get().simulation)
				{

					// track editor
					if (!bPencilDrawing && !bLineDrawing && !bErasing && !bZooming)
					{

						// help mode
						if (Input.Get().KeyPressedNew(Key.H))
						{
							// H toggles help at any time in the editor; every other shortcut below
							// needs help to be off.
							if (Globals.Get().bHelpMode)
							{
								HelpMode(false);
							}
							else
							{
								HelpMode(true);
							}
						}

						// help mode is not enabled
						if (!Globals.Get().bHelpMode)
						{
							if (Input.Get().KeyPressedRepeat(Key.Back))
							{
								// Backspace removes the newest line still on the track; see undo.
								undo();
							}
							else if (Input.Get().KeyPressedNew(Key.Q))
							{
								// Q, W, E, R and T pick the pencil, line, eraser, zoom and hand
								// tools.
								OnPencil();
							}
							else if (Input.Get().KeyPressedNew(Key.W))
							{
								OnLine();
							}
							else if (Input.Get().KeyPressedNew(Key.E))
							{
								OnEraser();
							}
							else if (Input.Get().KeyPressedNew(Key.R))
							{
								OnZoom();
							}
							else if (Input.Get().KeyPressedNew(Key.T))
							{
								OnHand();
							}
							else if (Input.Get().KeyPressedNew(Key.Y))
							{
								// shortcut key: play
								OnPlay(false);
							}
							else if (Input.Get().KeyPressedNew(Key.O))
							{
								// shortcut key: save
								OnSave();
							}
							else if (Input.Get().KeyPressedNew(Key.P))
							{
								// shortcut key: trash
								OnTrash();
							}
							else if (Input.Get().KeyPressedNew(Key.D1) && bSwatchesActive == true)
							{
								// shortcut key: blue
								OnBlue();
							}
							else if (Input.Get().KeyPressedNew(Key.D2) && bSwatchesActive == true)
							{
								// shortcut key: red
								OnRed();
							}
							else if (Input.Get().KeyPressedNew(Key.D3) && bSwatchesActive == true)
							{
								// shortcut key: green
								OnGreen();
							}
							else if (Input.Get().KeyPressedNew(Key.Tab))
							{
								// Tab toggles. When no overview is active, or the view scale has
								// changed since the last overview, it fits the whole track and
								// stores the previous scale in tempZoom. Otherwise it returns to
								// tempZoom, keeping the track point under the mouse in place.
								if (Globals.Get().tempZoom == 0 || tla.tla_scale.ScaleX != Globals.Get().ttZoom)
								{
									// not the same lines so we need to recalculate
									if (Globals.Get().Lines != Globals.Get().tempLines)
									{
										// The bounds are recomputed only when the line count has
										// changed since the last overview; an edit that keeps the
										// count the same reuses the stored bounds.
										Globals.Get().tempLines = Globals.Get().Lines;
										getBounds();
									}
									// zoom the track
									Globals.Get().tempZoom = this.tla.tla_scale.ScaleX * 1;
									showAll();
									Globals.Get().ttZoom = this.tla.tla_scale.ScaleX;
								}
								else
								{
									var mouseX = this.tla.mouseX();
									var mouseY = this.tla.mouseY();
									var mxCache = Input.Get().MouseGetPosX();
									var myCache = Input.Get().MouseGetPosY();
									// canvasX is chosen so the track point under the mouse stays
									// put: with mouseX 200, tempZoom 2 and the mouse at screen x
									// 300, canvasX = -(400 - 300) = -100, and -100 + 200 × 2 =
									// 300.
									Globals.Get().canvasX = -(mouseX * Globals.Get().tempZoom * 1 - mxCache);
									Globals.Get().canvasY = -(mouseY * Globals.Get().tempZoom * 1 - myCache);
									this.tla.Position = new Vector(Globals.Get().canvasX, Globals.Get().canvasY);
									Globals.Get().bufScale = Globals.Get().tempZoom;
									this.tla.tla_scale.ScaleX = Globals.Get().tempZoom;
									this.tla.tla_scale.ScaleY = Globals.Get().tempZoom;

									// Zero marks that no overview is active, so the next Tab fits
									// the whole track.
									Globals.Get().tempZoom = 0;
								}
							}
							else if (Input.Get().KeyPressedNew(Key.Home))
							{
								// Home centres the start point: its position is turned into screen
								// coordinates, and tla moves by the gap to the screen centre. With
								// a width of 800, a point at screen x 500 and tla at x 100, the
								// new x is 400 - 500 + 100 = 0.
								Globals.Get().tmpPoint.x = tla.startPoint.position.X;
								Globals.Get().tmpPoint.y = tla.startPoint.position.Y;
								// tmpPoint is a shared scratch point; localToGlobal overwrites it
								// in place through the ref.
								tla.localToGlobal(ref Globals.Get().tmpPoint);
								var newPos = new Vector(PelvoMex.GameInfo.SCREEN_WIDTH * 0.5 - Globals.Get().tmpPoint.x + tla.position.X, PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5 - Globals.Get().tmpPoint.y + tla.position.Y);
								tla.Position = newPos;
								// canvasX and canvasY must follow every view move, because zoom,
								// Tab and OnStop rebuild the view from them.
								Globals.Get().canvasX = tla.position.X;
								Globals.Get().canvasY = tla.position.Y;
							}
							else if (Input.Get().KeyPressedNew(Key.End))
							{
								// End centres the far end of the newest line that still exists,
								// using the same centring as Home; it does nothing on an empty
								// track.
								var lastLine = getLastLine();
								if (lastLine != null)
								{
									Globals.Get().tmpPoint.x = lastLine.x2;
									Globals.Get().tmpPoint.y = lastLine.y2;
									tla.localToGlobal(ref Globals.Get().tmpPoint);
									var newPos = new Vector(PelvoMex.GameInfo.SCREEN_WIDTH * 0.5 - Globals.Get().tmpPoint.x + tla.position.X, PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5 - Globals.Get().tmpPoint.y + tla.position.Y);
									tla.Position = newPos;
									Globals.Get().canvasX = tla.position.X;
									Globals.Get().canvasY = tla.position.Y;
								}
							}
							else if (Input.Get().KeyPressedNew(Key.F))
							{
								// F centres the flag, and only while it is visible; its
								// translation is in tla's local coordinates.
								if (tla.flag.Visibility == Visibility.Visible)
								{
									Globals.Get().tmpPoint.x = tla.flag_translation.X;
									Globals.Get().tmpPoint.y = tla.flag_translation.Y;
									tla.localToGlobal(ref Globals.Get().tmpPoint);
									var newPos = new Vector(PelvoMex.GameInfo.SCREEN_WIDTH * 0.5 - Globals.Get().tmpPoint.x + tla.position.X, PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5 - Globals.Get().tmpPoint.y + tla.position.Y);
									tla.Position = newPos;
									Globals.Get().canvasX = tla.position.X;
									Globals.Get().canvasY = tla.position.Y;
								}
							}
							else if (Input.Get().KeyPressedNew(Key.M))
							{
								// Toggles slow motion; OnSimulate then runs a physics step only
								// every fourth tick.
								Globals.Get().slowMotion = !Globals.Get().slowMotion;
							}
							else if (Input.Get().KeyPressedNew(Key.B))
							{
							}
							else if (Input.Get().KeyPressedNew(Key.Space))
							{
								// Holding Space switches to the hand tool and remembers the
								// previous tool, so a drag pans the view.
								bSpaceHeldPanMode = true;
								this.cursorLastFrame = this.cursorCurrentFrame;
								OnHand();
							}
							else if (Input.Get().KeyUpNew(Key.Space))
							{
								if (bSpaceHeldPanMode == true)
								{
									bSpaceHeldPanMode = false;
									// The saved tool code maps back to its tool: 1 pencil, 5 line,
									// 3 eraser and 4 zoom. A saved 2, the hand itself, matches no
									// case, so the hand stays.
									switch (this.cursorLastFrame)
									{
										case 1:
											OnPencil();
											break;
										case 5:
											OnLine();
											break;
										case 3:
											OnEraser();
											break;
										case 4:
											OnZoom();
											break;
									}
								}
							}
						}
					}
				}
				else
				{

					// someone is currently simulating
					if (!Globals.Get().bMoviePlayback)
					{
						if (Input.Get().KeyPressedNew(Key.U))
						{
							OnStop();
						}
						else if (Input.Get().KeyPressedNew(Key.I))
						{
							OnFlag();
						}
						else if (Input.Get().KeyPressedNew(Key.M))
						{
							Globals.Get().slowMotion = !Globals.Get().slowMotion;
						}
					}
				}
			}
		}

		private FloorBase getLastLine()
		{
			// Get the last line added to the UI stack
			var i = Globals.Get().undoList.Count - 1;
			FloorBase line = null;
			while (line == null && Globals.Get().Lines > 0 && i >= 0)
			{
				var name = "line" + Globals.Get().undoList[i].ToString();
				if (Globals.Get().lines.ContainsKey(name))
				{
					line = Globals.Get().lines[name];
				}
				i--;
			}
			return line;
		}

		private void showAll()
		{
			// use this function to display all lines in view
			var tw = Globals.Get().maxX - Globals.Get().minX;
			// Fits the stored bounds to the screen with the smaller of the two ratios, capped at
			// 3, and centres the other axis. With a screen of 800 × 600 and bounds 1600 × 300, the
			// ratios are 0.5 and 2, so the else branch uses 0.5 and canvasY = (600 - 150) × 0.5 =
			// 225.
			var th = Globals.Get().maxY - Globals.Get().minY;
			var newScaleX = PelvoMex.GameInfo.SCREEN_WIDTH / tw;
			var newScaleY = PelvoMex.GameInfo.SCREEN_HEIGHT / th;
			var newScaleXObject = Math.Min(newScaleX, 3.0);
			var newScaleYObject = Math.Min(newScaleY, 3.0);
			// A zero width or height gives an infinite ratio, which the cap turns into 3; the
			// infinite side is then the larger one, so the other ratio is used.
			if (newScaleX > newScaleY)
			{
				Globals.Get().bufScale = newScaleYObject * 1;
				tla.tla_scale.ScaleX = Globals.Get().bufScale;
				tla.tla_scale.ScaleY = Globals.Get().bufScale;
				Globals.Get().canvasX = -Globals.Get().minX * newScaleYObject + (PelvoMex.GameInfo.SCREEN_WIDTH - tw * newScaleYObject) * 0.5;
				Globals.Get().canvasY = -Globals.Get().minY * newScaleYObject;
				tla.Position = new Vector(Globals.Get().canvasX, Globals.Get().canvasY);
			}
			else
			{
				Globals.Get().bufScale = newScaleXObject * 1;
				tla.tla_scale.ScaleX = Globals.Get().bufScale;
				tla.tla_scale.ScaleY = Globals.Get().bufScale;
				Globals.Get().canvasX = -Globals.Get().minX * newScaleXObject;
				Globals.Get().canvasY = -Globals.Get().minY * newScaleXObject + (PelvoMex.GameInfo.SCREEN_HEIGHT - th * newScaleXObject) * 0.5;
				tla.Position = new Vector(Globals.Get().canvasX, Globals.Get().canvasY);
			}
		}

		/// <summary>
		/// Finds the bounding box of all lines. maxX starts at 0 and minX at the screen width, so
		/// the box always reaches x = 0 on the max side and the screen width on the min side; with
		/// a width of 800 and lines only between x = 1000 and 1200, minX stays 800.
		/// </summary>
		private void getBounds()
		{
			Globals.Get().maxX = 0;
			Globals.Get().maxY = 0;
			Globals.Get().minX = PelvoMex.GameInfo.SCREEN_WIDTH;
			Globals.Get().minY = PelvoMex.GameInfo.SCREEN_HEIGHT;
			foreach (string name in Globals.Get().lines.Keys)
			{
				var line = Globals.Get().lines[name];
				Globals.Get().maxX = Math.Max(Globals.Get().maxX, Math.Max(line.x1, line.x2));
				Globals.Get().maxY = Math.Max(Globals.Get().maxY, Math.Max(line.y1, line.y2));
				Globals.Get().minX = Math.Min(Globals.Get().minX, Math.Min(line.x1, line.x2));
				Globals.Get().minY = Math.Min(Globals.Get().minY, Math.Min(line.y1, line.y2));
			}
		}

		// Reset all GLOBALS to initial state
		public void Reset()
		{
			// Clears all lines, then resets the counters, the bounds and the view to the origin at
			// scale 1, so the next line gets the name "0".
			ClearFloor();
			Globals.Get().Lines = 0;
			Globals.Get().totLines = 0;

			Globals.Get().maxX = 0;
			Globals.Get().maxY = 0;
			Globals.Get().minX = (int)PelvoMex.GameInfo.SCREEN_WIDTH;
			Globals.Get().minY = (int)PelvoMex.GameInfo.SCREEN_HEIGHT;
			Globals.Get().canvasX = Globals.Get().canvasY = tla.tla_translation.X = tla.tla_translation.Y = 0;
			Globals.Get().bufScale = tla.tla_scale.ScaleX = tla.tla_scale.ScaleY = 1;
		}

		/// <summary>
		/// Removes every line. startLine is cleared first, and the keys are copied before the loop
		/// because removeLine deletes from the dictionary, which would break an enumeration of it.
		/// </summary>
		public void ClearFloor()
		{
			Globals.Get().startLine = null;
			var names = new List<string>();
			foreach (string name in Globals.Get().lines.Keys)
			{
				names.Add(name);
			}
			for (int i = 0; i < names.Count; i++)
			{
				removeLine(Globals.Get().lines[names[i]]);
			}
		}

		/// <summary>
		/// Removes lines near (x, y) in track units, searching the point's grid cell and its eight
		/// neighbours. A line is hit when either endpoint is within the radius, or when its
		/// distance along the normal is within it and the projection factor b lies between 0 and 1.
		/// </summary>
		public void erase(double x, double y)
		{
			Point pos = gridPos(x, y);
			// The radius is set in screen pixels, so it is divided by the zoom: at scale 2 the
			// reach is half of ERASER_SIZE in track units.
			double vScale = 1 / (tla.tla_scale.ScaleX * 1);
			for (int i = -1; i < 2; i++)
			{
				var n = "x" + (pos.x + i).ToString();
				if (!Globals.Get().grid.ContainsKey(n))
				{
					continue;
				}
				for (int j = -1; j < 2; j++)
				{
					var m = "y" + (pos.y + j).ToString();
					if (!Globals.Get().grid[n].Y.ContainsKey(m))
					{
						continue;
					}
					// The names are copied because removeLine deletes from this cell's storage2
					// while the loop runs.
					var arr = new List<string>();
					foreach (string name in Globals.Get().grid[n].Y[m].storage2.Keys)
					{
						arr.Add(name);
					}
					FloorBase line;
					double dx1, dy1, hypo1, hypo2, nx, b;
					for (int k = 0; k < arr.Count; k++)
					{
						line = Globals.Get().grid[n].Y[m].storage2[arr[k]];
						dx1 = x - line.x1;
						dy1 = y - line.y1;
						hypo1 = Math.Sqrt(Math.Pow(dx1, 2) + Math.Pow(dy1, 2));
						hypo2 = Math.Sqrt(Math.Pow(x - line.x2, 2) + Math.Pow(y - line.y2, 2));
						nx = Math.Abs(line.nx * dx1 + line.ny * dy1);
						b = (dx1 * line.dx + dy1 * line.dy) * line.invSqrDis;
						if (hypo1 < Globals.Get().ERASER_SIZE * vScale || hypo2 < Globals.Get().ERASER_SIZE * vScale || (nx < Globals.Get().ERASER_SIZE * vScale && b >= 0 && b <= 1))
						{
							// With bEraseModeAll false, only lines of the selected swatch type are
							// removed; see OnBlue.
							if (Globals.Get().bEraseModeAll || Globals.Get().pencilMode == line.type)
							{
								removeLine(line);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores the state of every rider point; OnSimulate calls this when a flag is requested,
		/// and restore in OnPlay brings the state back.
		/// </summary>
		public void save()
		{
			for (int i = 0; i < Globals.Get().dots.Count; i++)
			{
				Globals.Get().dots[i].savePoint();
			}
			for (int i = 0; i < Globals.Get().dots2.Count; i++)
			{
				Globals.Get().dots2[i].savePoint();
			}
		}

		public void restore()
		{
			for (int i = 0; i < Globals.Get().dots.Count; i++)
			{
				Globals.Get().dots[i].restore();
			}
			for (int i = 0; i < Globals.Get().dots2.Count; i++)
			{
				Globals.Get().dots2[i].restore();
			}
		}

		/// <summary>
		/// Starts the run loop. The 17 ms storyboard calls OnSimulate on completion, which starts
		/// it again, and the one-second storyboard drives framerate.
		/// </summary>
		public void Simulate()
		{
			simulateStoryboard = new Storyboard();
			simulateStoryboard.SetValue(FrameworkElement.NameProperty, "SimulateStoryboard");
			simulateStoryboard.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 17));
			// Resource keys must be new; ResourceDictionary.Add throws on a key already present,
			// so OnStop removes both before the next Simulate.
			this.root.Resources.Add("simulateStoryboard", simulateStoryboard);

			Globals.Get().pre = DateTime.Now;
			Globals.Get().frameCounter = 0;
			// A new recording clears the old movie; a replay keeps the movie and only rewinds the
			// frame counters.
			if (!Globals.Get().bMoviePlayback)
			{
				Globals.Get().movieData.Clear();
				Globals.Get().movieZoomData.Clear();
				Globals.Get().iCurMovieLength = 0;
				Globals.Get().iCaptureMovieFrame = 0;
			}
			Globals.Get().iCurMovieFrame = 0;
			Globals.Get().iLastMovieFrameSimulated = 0;
			Globals.Get().iCurMovieFrameSimulated = 0;
			simulateStoryboard.Completed += new EventHandler(OnSimulate);
			simulateStoryboard.Begin();

			framerateStoryboard = new Storyboard();
			framerateStoryboard.SetValue(FrameworkElement.NameProperty, "framerateStoryboard");
			framerateStoryboard.Duration = new Duration(new TimeSpan(0, 0, 1));
			this.root.Resources.Add("framerateStoryboard", framerateStoryboard);
			framerateStoryboard.Completed += new EventHandler(framerate);
			framerateStoryboard.Begin();
		}

		public void OnSimulate(object sender, EventArgs e)
		{
			Globals.Get().bur = DateTime.Now;

			// The && binds before ||: a replay always takes the branch, while a recording takes it
			// unless slow motion is on and fewer than 4 ticks have passed since the last step.
			if (!Globals.Get().bMoviePlayback && (!Globals.Get().slowMotion || (Globals.Get().iCurMovieFrameSimulated - Globals.Get().iLastMovieFrameSimulated) >= 4) || Globals.Get().bMoviePlayback)
			{
				Globals.Get().pre = Globals.Get().bur;

				if (Globals.Get().bMoviePlayback)
				{
					// A replay loads the stored sample for the current frame, or interpolates when
					// the frame falls between stored samples.
					if (!Globals.Get().movieData.ContainsKey(Globals.Get().iCurMovieFrame))
					{
						Globals.Get().InterpolateCurrentFrameData();
					}
					else
					{
						Globals.Get().movieData[Globals.Get().iCurMovieFrame].LoadCurrentFrameData();
					}

					PelvoMex.GameInfo.Get().scrHostContainer.movieBar.setProgressPerc(Globals.Get().GetMoviePlaybackPercent());
				}
				else
				{
					// One physics step: move the main points, nudge dots2[1], move the scarf
					// points, then apply the constraints and collisions.
					verlet(Globals.Get().dots);
					// The nudge points against dots[5]'s dx and dy, each capped at 125; with a dx
					// of 10 the x shift lies in (-3, 0].
					Globals.Get().dots2[1].x += Globals.Get().rand.NextDouble() * 0.3 * -Math.Min(Globals.Get().dots[5].dx, 125);
					Globals.Get().dots2[1].y += Globals.Get().rand.NextDouble() * 0.3 * -Math.Min(Globals.Get().dots[5].dy, 125);
					verlet(Globals.Get().dots2);
					satisfyConstraints();

					// A frame is recorded only while the recording is under MAX_MOVIE_LENGTH and
					// the capture counter is 0. With MOVIE_FRAME_SKIP = 4, frames 0, 4, 8 … are
					// stored.
					if (Globals.Get().iCurMovieLength < Globals.Get().MAX_MOVIE_LENGTH && Globals.Get().iCaptureMovieFrame == 0)
					{
						Globals.Get().movieData.Add(Globals.Get().iCurMovieFrame, new LRMovieData());
						Globals.Get().movieData[Globals.Get().iCurMovieFrame].SaveCurrentFrameData();
					}

					// The step counter moves to now, so slow motion counts its 4 ticks from this
					// step.
					Globals.Get().iLastMovieFrameSimulated = Globals.Get().iCurMovieFrameSimulated;
					PelvoMex.GameInfo.Get().toolbarCenter.setProgAngle(Globals.Get().GetMovieRecordingPercent() * 360);
					// The capture counter cycles from 0 to MOVIE_FRAME_SKIP - 1; only a 0 stores a
					// sample.
					Globals.Get().iCaptureMovieFrame++;
					if (Globals.Get().iCaptureMovieFrame > (Globals.Get().MOVIE_FRAME_SKIP - 1))
					{
						Globals.Get().iCaptureMovieFrame = 0;
					}
				}
				// Drawing happens only on ticks that stepped or replayed, so slow-motion ticks
				// that skip leave the frame as it was.
				render();

				// A flag request from OnFlag is handled on the next tick that steps, after the new
				// positions have been drawn.
				if (Globals.Get().saveNow)
				{
					save();
					// Holding C copies the rider's part transforms onto the dummy in tla and hides
					// the flag.
					if (Input.Get().KeyPressed(Key.C))
					{
						this.tla.flag.Visibility = Visibility.Collapsed;
						this.tla.dummy.Visibility = Visibility.Visible;
						this.tla.sankac_translation.X = world.sankac_translation.X;
						this.tla.sankac_translation.Y = world.sankac_translation.Y;
						this.tla.sankac_rotation.Angle = world.sankac_rotation.Angle;
						this.tla.garvaro1_translation.X = world.garvaro1_translation.X;
						this.tla.garvaro1_translation.Y = world.garvaro1_translation.Y;
						this.tla.garvaro1_rotation.Angle = world.garvaro1_rotation.Angle;
						this.tla.garvaro2_translation.X = world.garvaro2_translation.X;
						this.tla.garvaro2_translation.Y = world.garvaro2_translation.Y;
						this.tla.garvaro2_rotation.Angle = world.garvaro2_rotation.Angle;
						this.tla.noga1_translation.X = world.noga1_translation.X;
						this.tla.noga1_translation.Y = world.noga1_translation.Y;
						this.tla.noga1_rotation.Angle = world.noga1_rotation.Angle;
						this.tla.noga2_translation.X = world.noga2_translation.X;
						this.tla.noga2_translation.Y = world.noga2_translation.Y;
						this.tla.noga2_rotation.Angle = world.noga2_rotation.Angle;
						this.tla.sanke_translation.X = world.sanke_translation.X;
						this.tla.sanke_translation.Y = world.sanke_translation.Y;
						this.tla.sanke_rotation.Angle = world.sanke_rotation.Angle;
						this.tla.sanke_scale.ScaleY = world.sanke_scale.ScaleY;
					}
					else
					{
						this.tla.dummy.Visibility = Visibility.Collapsed;
						this.tla.flag.Visibility = Visibility.Visible;
						// The flag goes at dots[4] once crashed, otherwise at dots[1]; riding
						// keeps the crash state so OnPlay knows whether to clear it when
						// restarting from the flag.
						if (BindStick.crash)
						{
							this.tla.flag_translation.X = Globals.Get().dots[4].x;
							this.tla.flag_translation.Y = Globals.Get().dots[4].y;
						}
						else
						{
							this.tla.flag_translation.X = Globals.Get().dots[1].x;
							this.tla.flag_translation.Y = Globals.Get().dots[1].y;
						}
					}
					Globals.Get().saveNow = false;
					Globals.Get().riding = BindStick.crash;
				}
			}

			// While recording, the frame and length counters advance every tick, even when slow
			// motion skipped the step, until MAX_MOVIE_LENGTH is reached.
			if (!Globals.Get().bMoviePlayback)
			{
				if (Globals.Get().iCurMovieLength < Globals.Get().MAX_MOVIE_LENGTH)
				{
					// A zoom entry is kept for frame 0 and for each frame where the rider canvas's
					// scale changed, so render can replay zoom changes at those frames.
					if (Globals.Get().iCurMovieFrame == 0 || world.world_scale.ScaleX != Globals.Get().previousMovieZoomData)
					{
						Globals.Get().movieZoomData.Add(Globals.Get().iCurMovieFrame, world.world_scale.ScaleX);
					}
					Globals.Get().previousMovieZoomData = world.world_scale.ScaleX;
					Globals.Get().iCurMovieFrame++;
					Globals.Get().iCurMovieLength++;
				}
				// This counter runs on past the length cap, so slow motion keeps working after
				// recording stops.
				Globals.Get().iCurMovieFrameSimulated++;
			}
			else
			{
				// If playback and not pausing and not scrubbing - keep increasing the frame during playback
				if (!Globals.Get().bMoviePlaybackPause && !Globals.Get().bMovieScrubBarHeld)
				{
					// A replay moves one frame per tick, held between 0 and the last recorded
					// frame; pause and a held scrub bar freeze it.
					if (Globals.Get().bMoviePlaybackForward)
					{
						Globals.Get().iCurMovieFrame++;
						if (!(Globals.Get().iCurMovieFrame < Globals.Get().iCurMovieLength))
						{
							Globals.Get().iCurMovieFrame = Globals.Get().iCurMovieLength - 1;
						}
					}
					else
					{
						Globals.Get().iCurMovieFrame--;
						if (Globals.Get().iCurMovieFrame < 0)
						{
							Globals.Get().iCurMovieFrame = 0;
						}
					}
				}
			}

			// Counted for framerate, which shows and resets it once a second.
			Globals.Get().frameCounter++;
			// Starting the storyboard again keeps the loop alive; without it, OnSimulate would not
			// be called again.
			simulateStoryboard.Begin();
		}

		private void render()
		{
			// check if keyboard scaling has been used since our last tick
			if (Input.Get().KeyPressed(Key.X))
			{
				// While X or Z is held, each call zooms by 10% around the screen centre, between
				// 0.2 and 3. With scale 1, Z gives 1.1, and a position of 100 on an 800-wide
				// screen becomes 400 + (100 - 400) × 1.1 = 70.
				var oldScale = this.tla.tla_scale.ScaleX;
				var newScale = Math.Max(oldScale * 0.9f, 0.2f);
				this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = newScale;
				var newX = PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (tla.position.X - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * (newScale / oldScale);
				var newY = PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (tla.position.Y - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * (newScale / oldScale);
				var newPosition = new Vector(newX, newY);
				this.world.Position = newPosition;
				this.tla.Position = newPosition;
			}
			if (Input.Get().KeyPressed(Key.Z))
			{
				var oldScale = this.tla.tla_scale.ScaleX;
				var newScale = Math.Min(oldScale * 1.1f, 3);
				this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = newScale;
				var newX = PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (tla.position.X - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * (newScale / oldScale);
				var newY = PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (tla.position.Y - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * (newScale / oldScale);
				var newPosition = new Vector(newX, newY);
				this.world.Position = newPosition;
				this.tla.Position = newPosition;
			}

			// check if we have any zoom changes from a movie since our last render?
			if (Globals.Get().bMoviePlayback)
			{
				// In a replay, a stored zoom entry for this frame rescales both canvases around
				// the screen centre the same way.
				if (Globals.Get().movieZoomData.ContainsKey(Globals.Get().iCurMovieFrame))
				{
					var oldScale = this.tla.tla_scale.ScaleX;
					var newScale = Globals.Get().movieZoomData[Globals.Get().iCurMovieFrame];
					this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = newScale;
					var newX = PelvoMex.GameInfo.SCREEN_WIDTH * 0.5 + (tla.position.X - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5) * (newScale / oldScale);
					var newY = PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5 + (tla.position.Y - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5) * (newScale / oldScale);
					var newPosition = new Vector(newX, newY);
					this.world.Position = newPosition;
					this.tla.Position = newPosition;
				}
			}

			// The rider points are turned into screen coordinates; only point2, taken from
			// dots[4], drives the camera below.
			Globals.Get().point1.x = Globals.Get().dots[0].x;
			Globals.Get().point1.y = Globals.Get().dots[0].y;
			this.world.localToGlobal(ref Globals.Get().point1);
			Globals.Get().point2.x = Globals.Get().dots[4].x;
			Globals.Get().point2.y = Globals.Get().dots[4].y;
			this.world.localToGlobal(ref Globals.Get().point2);
			Globals.Get().point3.x = Globals.Get().dots[5].x;
			Globals.Get().point3.y = Globals.Get().dots[5].y;
			this.world.localToGlobal(ref Globals.Get().point3);

			double diffX = 0;
			double diffY = 0;
			// When dots[4] leaves the barrier rectangle, both canvases shift by the overshoot.
			// With barrierR 500 and the point at 530, diffX is -30 and the view moves 30 to the
			// left.
			if (Globals.Get().point2.x > Globals.Get().barrierR)
			{
				diffX = Globals.Get().barrierR - Globals.Get().point2.x;
			}
			else if (Globals.Get().point2.x < Globals.Get().barrierL)
			{
				diffX = Globals.Get().barrierL - Globals.Get().point2.x;
			}
			else
			{
				diffX = 0;
			}
			if (Globals.Get().point2.y > Globals.Get().barrierB)
			{
				diffY = Globals.Get().barrierB - Globals.Get().point2.y;
			}
			else if (Globals.Get().point2.y < Globals.Get().barrierT)
			{
				diffY = Globals.Get().barrierT - Globals.Get().point2.y;
			}
			else
			{
				diffY = 0;
			}
			var newPos = new Vector(this.world.position.X + diffX, this.world.position.Y + diffY);
			
			this.world.Position = newPos;
			this.tla.Position = newPos;
			// The rider canvas is cleared and the scarf and sticks are redrawn on every call.
			this.world.clear();

			// draw scarf
			this.world.lineStyle(1 * Globals.Get().SCALEDOWN, 0xff000000, false, "", "", "");
			// Edges 17 and 18 are drawn in thin black only until the crash flag is set.
			if (!BindStick.crash)
			{
				this.world.lineStyle(1 * Globals.Get().SCALEDOWN, 0xff000000, false, "", "", "");
				Globals.Get().edges[17].render(this.world);
				Globals.Get().edges[18].render(this.world);
			}
			// The scarf links alternate: the even links of edges2 are white and the odd links are
			// red.
			this.world.lineStyle(4 * Globals.Get().SCALEDOWN, 0xffffffff, false, "none", "none", "");
			Globals.Get().edges2[0].render(this.world);
			Globals.Get().edges2[2].render(this.world);
			Globals.Get().edges2[4].render(this.world);
			this.world.lineStyle(4 * Globals.Get().SCALEDOWN, 0xffd20202, false, "none", "none", "");
			Globals.Get().edges2[1].render(this.world);
			Globals.Get().edges2[3].render(this.world);
			Globals.Get().edges2[5].render(this.world);

			this.world.EndLine();

			// The part sprites are placed on their anchor points: dots[0], dots[4] and dots[5].
			this.world.sanke_translation.X = Globals.Get().dots[0].x;
			this.world.sanke_translation.Y = Globals.Get().dots[0].y;
			this.world.sankac_translation.X = Globals.Get().dots[4].x;
			this.world.sankac_translation.Y = Globals.Get().dots[4].y;
			this.world.garvaro1_translation.X = this.world.garvaro2_translation.X = Globals.Get().dots[5].x;
			this.world.garvaro1_translation.Y = this.world.garvaro2_translation.Y = Globals.Get().dots[5].y;
			this.world.noga1_translation.X = this.world.noga2_translation.X = Globals.Get().dots[4].x;
			this.world.noga1_translation.Y = this.world.noga2_translation.Y = Globals.Get().dots[4].y;

			// manageBike - flip man if hes riding upside down
			var testAngle1 = Globals.Get().dots[3].x - Globals.Get().dots[0].x;
			var testAngle2 = Globals.Get().dots[3].y - Globals.Get().dots[0].y;
			// The cross product of (dots[3] - dots[0]) and (dots[1] - dots[0]) picks the side.
			// With the start shape, 35 × 10 - 0 × 0 = 350 is positive; a negative value sets the
			// crash flag and mirrors the sanke sprite with a negative ScaleY.
			if ((testAngle1 * (Globals.Get().dots[1].y - Globals.Get().dots[0].y) - testAngle2 * (Globals.Get().dots[1].x - Globals.Get().dots[0].x)) < 0)
			{
				BindStick.crash = true;
				// ScaleY is written only when it differs from the target value.
				if (this.world.sanke_scale.ScaleY != -Globals.Get().SCALEDOWN * 1)
				{
					this.world.sanke_scale.ScaleY = -Globals.Get().SCALEDOWN * 1;
				}
			}
			else
			{
				if (this.world.sanke_scale.ScaleY != Globals.Get().SCALEDOWN * 1)
				{
					this.world.sanke_scale.ScaleY = Globals.Get().SCALEDOWN * 1;
				}
			}
			// A second test uses (dots[5] - dots[4]) against the same base; with the start shape
			// it gives 35 × (-11) = -385, and any positive value sets the crash flag. Nothing in
			// render clears it again.
			if ((testAngle1 * (Globals.Get().dots[5].y - Globals.Get().dots[4].y) - testAngle2 * (Globals.Get().dots[5].x - Globals.Get().dots[4].x)) > 0)
			{
				BindStick.crash = true;
			}
			// Each sprite angle is Atan2 of its anchor-to-target vector times TO_DEG.
			this.world.sanke_rotation.Angle = Math.Atan2(testAngle2, testAngle1) * Globals.Get().TO_DEG;
			this.world.sankac_rotation.Angle = Math.Atan2(Globals.Get().dots[5].y - Globals.Get().dots[4].y, Globals.Get().dots[5].x - Globals.Get().dots[4].x) * Globals.Get().TO_DEG;
			this.world.noga1_rotation.Angle = Math.Atan2(Globals.Get().dots[8].y - Globals.Get().dots[4].y, Globals.Get().dots[8].x - Globals.Get().dots[4].x) * Globals.Get().TO_DEG;
			this.world.garvaro1_rotation.Angle = Math.Atan2(Globals.Get().dots[7].y - Globals.Get().dots[5].y, Globals.Get().dots[7].x - Globals.Get().dots[5].x) * Globals.Get().TO_DEG;
			this.world.noga2_rotation.Angle = Math.Atan2(Globals.Get().dots[9].y - Globals.Get().dots[4].y, Globals.Get().dots[9].x - Globals.Get().dots[4].x) * Globals.Get().TO_DEG;
			this.world.garvaro2_rotation.Angle = Math.Atan2(Globals.Get().dots[6].y - Globals.Get().dots[5].y, Globals.Get().dots[6].x - Globals.Get().dots[5].x) * Globals.Get().TO_DEG;
		}

		/// <summary>
		/// Puts the rider back into the same unscaled shape as Init and scales it, without
		/// rebuilding the lists; OnPlay uses it when a flag exists but the run should start from
		/// the beginning.
		/// </summary>
		private void resetPosition()
		{
			Globals.Get().dots[0].x = 0;
			Globals.Get().dots[0].y = 0;
			Globals.Get().dots[1].x = 0;
			Globals.Get().dots[1].y = 10;
			Globals.Get().dots[2].x = 30;
			Globals.Get().dots[2].y = 10;
			Globals.Get().dots[3].x = 35;
			Globals.Get().dots[3].y = 0;
			Globals.Get().dots[4].x = 10;
			Globals.Get().dots[4].y = 0;
			Globals.Get().dots[5].x = 10;
			Globals.Get().dots[5].y = -11;
			Globals.Get().dots[6].x = 23;
			Globals.Get().dots[6].y = -10;
			Globals.Get().dots[7].x = 23;
			Globals.Get().dots[7].y = -10;
			Globals.Get().dots[8].x = 20;
			Globals.Get().dots[8].y = 10;
			Globals.Get().dots[9].x = 20;
			Globals.Get().dots[9].y = 10;
			Globals.Get().dots2[0].x = 7;
			Globals.Get().dots2[0].y = -10;
			Globals.Get().dots2[1].x = 3;
			Globals.Get().dots2[1].y = -10;
			Globals.Get().dots2[2].x = 0;
			Globals.Get().dots2[2].y = -10;
			Globals.Get().dots2[3].x = -4;
			Globals.Get().dots2[3].y = -10;
			Globals.Get().dots2[4].x = -7;
			Globals.Get().dots2[4].y = -10;
			Globals.Get().dots2[5].x = -11;
			Globals.Get().dots2[5].y = -10;
			for (int i = 0; i < Globals.Get().dots.Count; i++)
			{
				Globals.Get().dots[i].x = Globals.Get().dots[i].x * Globals.Get().SCALEDOWN;
				Globals.Get().dots[i].y = Globals.Get().dots[i].y * Globals.Get().SCALEDOWN;
			}
			for (int i = 0; i < Globals.Get().dots2.Count; i++)
			{
				Globals.Get().dots2[i].x = Globals.Get().dots2[i].x * Globals.Get().SCALEDOWN;
				Globals.Get().dots2[i].y = Globals.Get().dots2[i].y * Globals.Get().SCALEDOWN;
			}
		}

		/// <summary>
		/// Shifts every point by the start point's position, then sets vx to 0.8 × SCALEDOWN less
		/// than x and vy equal to y; with a SCALEDOWN of 0.5, a point at x 100 gets vx 99.6.
		/// </summary>
		private void moveToStartPos()
		{
			for (int i = 0; i < Globals.Get().dots.Count; i++)
			{
				Globals.Get().dots[i].x += this.tla.startPoint.position.X;
				Globals.Get().dots[i].y += this.tla.startPoint.position.Y;
				Globals.Get().dots[i].vx = Globals.Get().dots[i].x - 0.8 * Globals.Get().SCALEDOWN;
				Globals.Get().dots[i].vy = Globals.Get().dots[i].y;
			}
			for (int i = 0; i < Globals.Get().dots2.Count; i++)
			{
				Globals.Get().dots2[i].x += this.tla.startPoint.position.X;
				Globals.Get().dots2[i].y += this.tla.startPoint.position.Y;
				Globals.Get().dots2[i].vx = Globals.Get().dots2[i].x - 0.8 * Globals.Get().SCALEDOWN;
				Globals.Get().dots2[i].vy = Globals.Get().dots2[i].y;
			}
		}

		/// <summary>
		/// Runs each point's own verlet step with the shared value Globals.a.
		/// </summary>
		private void verlet(List<Point> dots)
		{
			for (int i = 0; i < dots.Count; i++)
			{
				dots[i].verlet(Globals.Get().a);
			}
		}

		/// <summary>
		/// colided is reset here and set by any collision in the passes. The main sticks and the
		/// collisions alternate ITERATE times, then the scarf chain is solved once.
		/// </summary>
		private void satisfyConstraints()
		{
			Globals.Get().colided = false;
			for (int i = 0; i < Globals.Get().ITERATE; i++)
			{
				satisfyDistance(Globals.Get().edges);
				satisfyBoundaries();
			}
			satisfyDistance(Globals.Get().edges2);
		}

		/// <summary>
		/// Applies each stick's distance constraint in list order; the returned bool is not used.
		/// </summary>
		private void satisfyDistance(List<Stick> edges)
		{
			for (int i = 0; i < edges.Count; i++)
			{
				if (edges[i].satisfyDistance())
				{
				}
			}
		}

		/// <summary>
		/// Collides only the main points in dots against lines in their 3 × 3 cell block; the scarf
		/// points in dots2 are not tested.
		/// </summary>
		private void satisfyBoundaries()
		{
			for (int i = 0; i < Globals.Get().dots.Count; i++)
			{
				Point pos = Globals.Get().dots[i];
				Point gPos = gridPos(pos.x, pos.y);
				for (int j = -1; j < 2; j++)
				{
					string n = "x" + (gPos.x + j).ToString();
					if (!Globals.Get().grid.ContainsKey(n))
					{
						continue;
					}
					for (int k = -1; k < 2; k++)
					{
						string m = "y" + (gPos.y + k).ToString();
						if (!Globals.Get().grid[n].Y.ContainsKey(m))
						{
							continue;
						}
						foreach (var name in Globals.Get().grid[n].Y[m].storage2.Keys)
						{
							// Only names also found in storage collide; register leaves scenery
							// lines (type 2) out of storage, so the rider passes through them.
							if (Globals.Get().grid[n].Y[m].storage.ContainsKey(name) && Globals.Get().grid[n].Y[m].storage[name].colide(pos))
							{
								Globals.Get().colided = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the cell indexes in x and y, and the offsets inside the cell in gx and gy. With
		/// a GRIDSIZE of 14, x = -5 gives cell -1 and gx = -5 + 14 = 9; Math.Floor rounds toward
		/// negative infinity, so negative coordinates land in negative cells.
		/// </summary>
		private Point gridPos(double x, double y)
		{
			var grid = new Point();

			grid.x = Math.Floor(x / Globals.Get().GRIDSIZE);
			grid.y = Math.Floor(y / Globals.Get().GRIDSIZE);
			grid.gx = x - Globals.Get().GRIDSIZE * grid.x;
			grid.gy = y - Globals.Get().GRIDSIZE * grid.y;
			return grid;
		}

		/// <summary>
		/// Starts dragging tla with the mouse and updates the compass; the button-up handler stops
		/// the drag.
		/// </summary>
		private void pan()
		{
			this.tla.startDrag();
			pointToStartPoint();
		}

		/// <summary>
		/// Finds the nearest free line end within SNAP_DISTANCE on screen. A line's start counts
		/// only when it has no prevLine and its end only when it has no nextLine. Outputs the
		/// snapped point, which end was found (0 none, 1 start, 2 end) and the line found. Holding
		/// S skips the search and reports 0.
		/// </summary>
		private void snap(double x, double y, int vert, bool invert, ref double xOut, ref double yOut, ref int snapOut, ref FloorBase snappedLineOut)
		{
			// The squared radius shrinks as the view zooms in and becomes the best distance so
			// far, so each closer endpoint lowers the bar for the next.
			var vDistance = Math.Pow(Globals.Get().SNAP_DISTANCE / (tla.tla_scale.ScaleX * 1), 2);
			var bX = x;
			var bY = y;
			int start = 0;
			Point pos = gridPos(x, y);
			// While S is held, this empty FloorBase is what comes back; callers only read the line
			// when the end code is not 0.
			var snappedLine = new FloorBase();
			if (!Input.Get().KeyPressed(Key.S))
			{
				for (int i = -1; i < 2; i++)
				{
					string n = "x" + (pos.x + i).ToString();
					if (!Globals.Get().grid.ContainsKey(n))
					{
						continue;
					}
					for (int j = -1; j < 2; j++)
					{
						string m = "y" + (pos.y + j).ToString();
						if (!Globals.Get().grid[n].Y.ContainsKey(m))
						{
							continue;
						}
						foreach (FloorBase line in Globals.Get().grid[n].Y[m].storage2.Values)
						{
							var d1 = Math.Pow(x - line.x1, 2) + Math.Pow(y - line.y1, 2);
							var d2 = Math.Pow(x - line.x2, 2) + Math.Pow(y - line.y2, 2);
							if (d1 < vDistance && string.IsNullOrEmpty(line.prevLine))
							{
								vDistance = d1;
								bX = line.x1;
								bY = line.y1;
								start = 1;
								snappedLine = line;
							}
							if (d2 < vDistance && string.IsNullOrEmpty(line.nextLine))
							{
								vDistance = d2;
								bX = line.x2;
								bY = line.y2;
								start = 2;
								snappedLine = line;
							}
						}
					}
				}
				// The snap is dropped when the endpoint found (1 = line start, 2 = line end) and
				// the requested side agree and the inversion flags match, or when they disagree
				// and the flags differ. A scenery line (type 2) never counts as a snap.
				bool isNextLine = vert == start;
				// Example: a pencil press (vert 1) that finds another line's end (start 2) with
				// equal inversion keeps the snap; finding that line's start instead keeps it only
				// when the inversions differ. With nothing found, start stays 0 either way.
				bool isInverted = invert != snappedLine.inv; 
			    if ((isNextLine && !isInverted) || (!isNextLine && isInverted) || snappedLine.type == 2)
				{
					start = 0;
					snappedLine = null;
					bX = x;
					bY = y;
				}	
			}
			// The point and line found are returned through the ref outputs.
			xOut = bX;
			yOut = bY;
			snapOut = start;
			snappedLineOut = snappedLine;
		}

		/// <summary>
		/// Works out whether line1 may join line2. vAngle is the angle between their directions,
		/// from 0 to π; crossProd is the sign of the turn. With directions (10, 0) and (10, 10),
		/// the cosine is 100 / (10 × 14.14) ≈ 0.707, so vAngle ≈ π/4, and the cross product 100
		/// makes crossProd true.
		/// </summary>
		private void checkAngles(FloorBase line1, FloorBase line2, ref bool con1Out, ref bool con2Out, ref double angOut)
		{
			// A zero length in either line makes this NaN, and every comparison with NaN below is
			// false.
			var vAngle = Math.Acos((line1.dx * line2.dx + line1.dy * line2.dy) / (line1.dst * line2.dst));
			var crossProd = (line1.dx * line2.dy - line2.dx * line1.dy) > 0 ? true : false;
			bool con1, con2;
			// The four inversion cases give con1, which the callers use as the validity test, and
			// con2, which is passed on to addPrevLine and addNextLine; for two non-inverted lines
			// turning by π/4 with crossProd true, both are true.
			if (line1.inv)
			{
				if (line1.inv == line2.inv)	
				{
					con1 = crossProd ? vAngle < Math.PI * 0.5f : true;
					con2 = !crossProd;
				}
				else
				{
					con1 = crossProd || vAngle > Math.PI * 0.5f;
					con2 = crossProd;
				}
			}
			else
			{
				if (line1.inv == line2.inv)
				{
					con1 = crossProd || vAngle < Math.PI * 0.5f;
					con2 = crossProd;
				}
				else
				{
					con1 = crossProd ? vAngle > Math.PI * 0.5f : true;
					con2 = !crossProd;
				}
			}
			con1Out = con1;
			con2Out = con2;
			angOut = vAngle;
		}

		/// <summary>
		/// Places the start point 50 × SCALEDOWN above the first line's start; addLine calls this
		/// only when the track has no lines.
		/// </summary>
		private void makeStartPoint(FloorBase line)
		{
			tla.startPoint.Position = new Vector(line.x1, line.y1 - 50.0f * Globals.Get().SCALEDOWN);
			tla.startPoint.root.Visibility = Visibility.Visible;
			pointToStartPoint();
			bHaveMadeStartPoint = true;
		}

		/// <summary>
		/// Registers the line in every grid cell it crosses. It starts at the first endpoint's cell
		/// and steps to whichever cell border, vertical or horizontal, comes first along the line.
		/// It stops once a step leaves the box spanned by the two endpoint cells.
		/// </summary>
		private void registerInGrid(FloorBase line)
		{
			var tempA = gridPos(line.x1, line.y1);
			var tempB = gridPos(line.x2, line.y2);
			// xA and yA are the larger column and row and xB and yB the smaller, chosen by the
			// direction of dx and dy.
			var xA = line.dx > 0 ? tempB.x : tempA.x;
			var xB = line.dx > 0 ? tempA.x : tempB.x;
			var yA = line.dy > 0 ? tempB.y : tempA.y;
			var yB = line.dy > 0 ? tempA.y : tempB.y;
			// A zero-length line, or one that stays inside a single cell, is registered only once.
			if ((line.dx == 0 && line.dy == 0) || (tempA.x == tempB.x && tempA.y == tempB.y))
			{
				register(line, tempA.x, tempA.y);
			}
			else
			{
				register(line, tempA.x, tempA.y);
				double foundX = line.x1;
				double foundY = line.y1;
				var invDX = 1 / line.dx;
				var invDY = 1 / line.dy;
				// With a GRIDSIZE of 10 and a line from (2, 2) to (25, 7), the walk visits x = 10,
				// y ≈ 3.74 in cell (1, 0), then x = 20, y ≈ 5.91 in cell (2, 0), then reaches x =
				// 30 in column 3, past xA = 2, and returns; cells (0, 0), (1, 0) and (2, 0) are
				// registered.
				while (true)
				{
					double xLoop;
					// The distance to the next border depends on the sign of the cell index as
					// well as the sign of dx; the same holds for y below.
					if (tempA.x < 0)
					{
						xLoop = line.dx > 0 ? Globals.Get().GRIDSIZE + tempA.gx : -Globals.Get().GRIDSIZE - tempA.gx;
					}
					else
					{
						xLoop = line.dx > 0 ? Globals.Get().GRIDSIZE - tempA.gx : -(tempA.gx + 1);
					}
					double yLoop;
					if (tempA.y < 0)
					{
						yLoop = line.dy > 0 ? Globals.Get().GRIDSIZE + tempA.gy : -Globals.Get().GRIDSIZE - tempA.gy;
					}
					else
					{
						yLoop = line.dy > 0 ? Globals.Get().GRIDSIZE - tempA.gy : -(tempA.gy + 1);
					}
					// A vertical or horizontal line steps along one axis only, which avoids the
					// infinite inverse of a zero dx or dy.
					if (line.dx == 0)
					{
						foundY += yLoop;
					}
					else if (line.dy == 0)
					{
						foundX += xLoop;
					}
					else
					{
						// tempY is where the line meets the next vertical border: if that is
						// closer than the horizontal border the step goes to it, if both are
						// equally close the step goes to the corner, and otherwise it goes to the
						// horizontal border.
						var tempY = foundY + line.dy * xLoop * invDX;
						if (Math.Abs(tempY - foundY) < Math.Abs(yLoop))
						{
							foundX += xLoop;
							foundY = tempY;
						}
						else if (Math.Abs(tempY - foundY) == Math.Abs(yLoop))
						{
							foundX += xLoop;
							foundY += yLoop;
						}
						else
						{
							foundX += line.dx * yLoop * invDY;
							foundY += yLoop;
						}
					}
					tempA = gridPos(foundX, foundY);
					// The loop ends only here, when a step leaves the endpoint-cell box; register
					// uses Dictionary.Add, so the walk must never visit the same cell twice.
					if (tempA.x >= xB && tempA.x <= xA && tempA.y >= yB && tempA.y <= yA)
					{
						register(line, tempA.x, tempA.y);
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Adds the line to one cell, creating the column and row entries as needed, and records
		/// the cell on line.grids so removeFromGrid can find it again. Lines the rider can touch go
		/// into storage, which collision reads; all lines go into storage2, which snapping and
		/// erasing read.
		/// </summary>
		private void register(FloorBase line, double x, double y)
		{
			// Keys are built from the whole-number cell indexes, for example "x-1" and "y3";
			// removeFromGrid builds the same strings from the stored values.
			var x1 = "x" + x.ToString();
			var y1 = "y" + y.ToString();
			if (!Globals.Get().grid.ContainsKey(x1))
			{
				Globals.Get().grid.Add(x1, new GridObject());
			}
			if (!Globals.Get().grid[x1].Y.ContainsKey(y1))
			{
				Globals.Get().grid[x1].Y.Add(y1, new GridObjectY());
			}
			var lgo = new FloorBase.LineGridsObject();
			lgo.g_0 = x;
			lgo.g_1 = y;
			line.grids.Add(lgo);
			if (line.type != 2)
			{
				Globals.Get().grid[x1].Y[y1].storage.Add(line.name, line);
			}
			// Dictionary.Add throws if this name is already in the cell.
			Globals.Get().grid[x1].Y[y1].storage2.Add(line.name, line);
		}

		/// <summary>
		/// Removes the line from every cell recorded in line.grids; cells emptied this way stay in
		/// the grid.
		/// </summary>
		public void removeFromGrid(FloorBase line)
		{
			for (int i = 0; i < line.grids.Count; i++) 
			{
				var x1 = "x" + line.grids[i].g_0;
				var y1 = "y" + line.grids[i].g_1;
				Globals.Get().grid[x1].Y[y1].storage.Remove(line.name);
				Globals.Get().grid[x1].Y[y1].storage2.Remove(line.name);
			}
		}

		/// <summary>
		/// Redraws one line on its own drawing object. Every line is coloured, except that in the
		/// editor with the eraser in single-type mode, lines of other types are drawn grey
		/// (0xffcccccc).
		/// </summary>
		private void renderLine(FloorBase line)
		{
			var bColoured = !((Globals.Get().simulation == false) && (cursorCurrentFrame == 3) && (Globals.Get().bEraseModeAll != true)) || (Globals.Get().pencilMode == line.type);
			uint col;
			var obj = line.parent;
			obj.clear();
			// The normal is rounded away from zero to whole units, so 0.3 gives 1, -0.3 gives -1
			// and 0 stays 0; the coloured stroke is drawn at that offset and the black stroke on
			// the line itself, which leaves the colour showing along one side.
			var a = line.nx > 0 ?  Math.Ceiling(line.nx) : Math.Floor(line.nx);
			var b = line.ny > 0 ? Math.Ceiling(line.ny) : Math.Floor(line.ny);
			switch (line.type)
			{
				case 0:
					col = bColoured ? 0xff0066ff : 0xffcccccc;
					obj.lineStyle(4.0 * Globals.Get().SCALEDOWN, col, true, "normal", "round", "none");
					obj.moveTo(line.x1 + a, line.y1 + b);
					obj.lineTo(line.x2 + a, line.y2 + b);
					obj.lineStyle(4.0 * Globals.Get().SCALEDOWN, 0xff000000, true, "normal", "round", "none");
					obj.moveTo(line.x1, line.y1);
					obj.lineTo(line.x2, line.y2);
					obj.EndLine();
					break;
				case 1:
					col = bColoured ? 0xffcc0000 : 0xffcccccc;
					obj.lineStyle(5.0 * Globals.Get().SCALEDOWN, col, true, "normal", "none", "miter");
					obj.moveTo(line.x1 + a, line.y1 + b);
					obj.lineTo(line.x2 + a, line.y2 + b);
					obj.moveTo(line.x2, line.y2);
					// Type 1 also draws a small mark at the end point: out 4 units along the
					// normal and 5 back along the line, then to the point 5 back on the line.
					obj.lineTo(line.x2 + (line.nx * 4 - line.dx * line.invDst * 5), line.y2 + (line.ny * 4 - line.dy * line.invDst * 5));
					obj.lineTo(line.x2 - line.dx * line.invDst * 5, line.y2 - line.dy * line.invDst * 5);
					obj.lineStyle(4.0 * Globals.Get().SCALEDOWN, 0xff000000, true, "normal", "round", "none");
					obj.moveTo(line.x1, line.y1);
					obj.lineTo(line.x2, line.y2);
					obj.EndLine();
					break;
				case 2:
					col = bColoured ? 0xff00cc00 : 0xffcccccc;
					obj.lineStyle(4.0 * Globals.Get().SCALEDOWN, col, true, "normal", "round", "none");
					// Scenery (type 2) gets a single coloured stroke with no black core and no
					// offset.
					obj.moveTo(line.x1, line.y1);
					obj.lineTo(line.x2, line.y2);
					obj.EndLine();
					break;
			}
		}
		/// <summary>
		/// The start point is turned into screen coordinates and measured from the compass's
		/// Canvas.Left and Top. A start 30 right and 40 below the compass shows "50 pixels", and
		/// the dial turns to Atan2(40, 30) ≈ 0.927 radians times TO_DEG.
		/// </summary>
		public void pointToStartPoint()
		{
			var cachePos = new Point();
			cachePos.x = this.tla.startPoint.position.X;
			cachePos.y = this.tla.startPoint.position.Y;
			this.tla.localToGlobal(ref cachePos);
			this.compas_distance.Text = (Math.Floor(Math.Sqrt(Math.Pow(cachePos.x - (double)this.compas.GetValue(Canvas.LeftProperty), 2) + Math.Pow(cachePos.y - (double)this.compas.GetValue(Canvas.TopProperty), 2)))).ToString() + " pixels";
			this.compas_dial_rotation.Angle = Math.Atan2(cachePos.y - (double)this.compas.GetValue(Canvas.TopProperty), cachePos.x - (double)this.compas.GetValue(Canvas.LeftProperty)) * Globals.Get().TO_DEG;
		}

		private void undo()
		{
			FloorBase line = null;
			// Ids are removed from the end of the list until one names a line that still exists;
			// ids of lines already erased are thrown away along the way.
			while (line == null && Globals.Get().Lines > 0)
			{
				var name = "line" + Globals.Get().undoList[Globals.Get().undoList.Count - 1];
				Globals.Get().undoList.RemoveAt(Globals.Get().undoList.Count - 1);
				if (Globals.Get().lines.ContainsKey(name))
				{
					line = Globals.Get().lines[name];
				}
			}
			if (Globals.Get().Lines > 0 && line != null) removeLine(line);
		}

		/// <summary>
		/// Adds a finished line. Its name is the running total totLines, which is never lowered by
		/// erasing, so names and undo ids stay unique; the first line on an empty track also places
		/// the start point.
		/// </summary>
		private void addLine(FloorBase line)
		{
			line.name = Globals.Get().totLines.ToString();
			Globals.Get().undoList.Add(Globals.Get().totLines);
			if (Globals.Get().Lines == 0)
			{
				makeStartPoint(line);
			}
			Globals.Get().Lines++;
			this.SetSteucText(Globals.Get().Lines.ToString() + " lines");
			Globals.Get().totLines++;
			// The line goes into the grid before the dictionary, so collisions and snapping can
			// find it from the next step on.
			registerInGrid(line);
			var n = "line" + line.name;
			Globals.Get().lines.Add(n, line);
			// Each line gets its own drawing object inside tla, so it can be cleared and redrawn
			// on its own.
			var obj = new Empty();
			obj.parentCanvas = (Canvas)tla.root;
			line.parent = obj;
            line.parentRoot = obj.root;
			renderLine(line);
			// Any new line the rider can touch makes the recorded movie invalid; scenery leaves it
			// valid.
			if (line.type != 2)
			{
				Globals.Get().SetValidMovie(false);
			}
		}

		/// <summary>
		/// Removes a line from the count, the screen, the grid, its neighbours' links and the
		/// dictionary, in that order.
		/// </summary>
		public void removeLine(FloorBase line)
		{
			if (line.type != 2)
			{
				Globals.Get().SetValidMovie(false);
			}
			Globals.Get().Lines--;
			this.SetSteucText(Globals.Get().Lines.ToString() + " lines");
			line.parent.clear();
			removeFromGrid(line);
			if (Globals.Get().Lines == 0)
			{
				Globals.Get().startLine = null;
			}
			// A missing link gives the key "line" with nothing after it, which no line uses, so
			// the checks below are simply skipped.
			var nextLine = "line" + line.nextLine;
			var prevLine = "line" + line.prevLine;
			// For each neighbour that points back at this line, the pointer is cleared and lim is
			// updated as two flags: clearing prevLine removes 1 (3 becomes 2, 1 becomes 0) and
			// clearing nextLine removes 2 (3 becomes 1, 2 becomes 0).
			if (Globals.Get().lines.ContainsKey(nextLine) && Globals.Get().lines[nextLine].prevLine == line.name)
			{
				Globals.Get().lines[nextLine].prevLine = null;
				switch (Globals.Get().lines[nextLine].lim)
				{
					case 1:
						Globals.Get().lines[nextLine].lim = 0;
						break;
					case 3:
						Globals.Get().lines[nextLine].lim = 2;
						break;
				}
			}
			if (Globals.Get().lines.ContainsKey(nextLine) && Globals.Get().lines[nextLine].nextLine == line.name)
			{
				Globals.Get().lines[nextLine].nextLine = null;
				switch (Globals.Get().lines[nextLine].lim)
				{
					case 2:
						Globals.Get().lines[nextLine].lim = 0;
						break;
					case 3:
						Globals.Get().lines[nextLine].lim = 1;
						break;
				}
			}
			if (Globals.Get().lines.ContainsKey(prevLine) && Globals.Get().lines[prevLine].prevLine == line.name)
			{
				Globals.Get().lines[prevLine].prevLine = null;
				switch (Globals.Get().lines[prevLine].lim)
				{
					case 1:  
						Globals.Get().lines[prevLine].lim = 0;
						break;
					case 3:
						Globals.Get().lines[prevLine].lim = 2;
						break;
				}
			}
			if (Globals.Get().lines.ContainsKey(prevLine) && Globals.Get().lines[prevLine].nextLine == line.name)
			{
				Globals.Get().lines[prevLine].nextLine = null;
				switch (Globals.Get().lines[prevLine].lim)
				{
					case 2: 
						Globals.Get().lines[prevLine].lim = 0;
						break;
					case 3:
						Globals.Get().lines[prevLine].lim = 1;
						break;
				}
			}
			var n = "line" + line.name;
			Globals.Get().lines.Remove(n);
			// When the last line goes, the undo history is emptied as well.
			if (Globals.Get().Lines == 0)
			{
				Globals.Get().undoList.Clear();
			}
		}

		/// <summary>
		/// In the editor, clears the rider canvas and redraws every line, so the grey and coloured
		/// look follows the eraser mode; during a run it does nothing.
		/// </summary>
		private void ReRenderAllLines()
		{
			if (!Globals.Get().simulation)
			{
				world.clear();
				var names = new List<string>();
				foreach (string name in Globals.Get().lines.Keys)
				{
					names.Add(name);
				}
				for (int i = 0; i < names.Count; i++)
				{
					renderLine(Globals.Get().lines[names[i]]);
				}
			}
		}

		private void Screen_Game_MouseMove(object sender, MouseEventArgs e)
		{
			// The cursor follows the mouse at an offset of (-1, -28); any exception from reading
			// the position is ignored.
			try
			{
				// It can happen that the mouse is outside our application client window, which throws an error
				cursor.SetValue(Canvas.LeftProperty, e.GetPosition(root).X - 1.0);
				cursor.SetValue(Canvas.TopProperty, e.GetPosition(root).Y - 28.0);
			}
			catch
			{
			}
			
		    if (cursor.Visibility == Visibility.Visible && !bTrashActive)
			{
				if (bPencilDrawing)
				{
					// Pencil: each move stretches tempLine from x1 to the mouse. A valid segment
					// is committed at once and the next one starts at the mouse, so a drag leaves
					// a chain of segments; an invalid one is shown as a red preview.
					if (Globals.Get().active == true && Globals.Get().active2 == true && cursorCurrentFrame != 2)
					{
						Globals.Get().tempLine.x2 = tla.mouseX();
						Globals.Get().tempLine.y2 = tla.mouseY();
						Globals.Get().tempLine.dx = Globals.Get().tempLine.x2 - Globals.Get().tempLine.x1;
						Globals.Get().tempLine.dy = Globals.Get().tempLine.y2 - Globals.Get().tempLine.y1;
						Globals.Get().tempLine.dst = Math.Sqrt(Math.Pow(Globals.Get().tempLine.dx, 2) + Math.Pow(Globals.Get().tempLine.dy, 2));
						var vScale = 1 / (tla.tla_scale.ScaleX * 1);
						var bTurns = true;
						// Scenery lines are never chained, so they skip the angle test.
						if (Globals.Get().prevLine != null && Globals.Get().pencilMode != 2)
						{
							checkAngles(Globals.Get().tempLine, Globals.Get().prevLine, ref Globals.Get().checks_0, ref Globals.Get().checks_1, ref Globals.Get().checks_2);
						    // During the drag a pencil segment is committed only at an angle above MIN_ANGLE
						    // to the previous one (mouse-up commits the tail at any angle). Line mode checks only con1.
						    Globals.Get().tempLine.valid = Globals.Get().tempLine.dst > Globals.Get().MIN_LENGTH * vScale && Globals.Get().checks_0 && Globals.Get().tempLine.dst < Globals.Get().MAX_LENGTH;
							bTurns = Globals.Get().checks_2 > Globals.Get().MIN_ANGLE;
						}
						else
						{
							Globals.Get().tempLine.valid = Globals.Get().tempLine.dst > Globals.Get().MIN_LENGTH * vScale && Globals.Get().tempLine.dst < Globals.Get().MAX_LENGTH;
						}
						// A segment is committed only while the mouse is inside the screen, from 0
						// to SCREEN_WIDTH and 0 to SCREEN_HEIGHT, not on the edges.
						if (Globals.Get().tempLine.valid && bTurns && Input.Get().MouseGetPosX() < PelvoMex.GameInfo.SCREEN_WIDTH && Input.Get().MouseGetPosX() > 0 && Input.Get().MouseGetPosY() < PelvoMex.GameInfo.SCREEN_HEIGHT && Input.Get().MouseGetPosY() > 0)
						{
							// Clearing valid stops the button-up handler from committing this
							// segment again unless a later move makes tempLine valid.
							Globals.Get().tempLine.valid = false;
							FloorBase newLine = null;
							switch (Globals.Get().pencilMode)
							{
								case 0:
									newLine = new Floor(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, Globals.Get().tempLine.inv, 0.0);
									break;
								case 1:
									newLine = new FloorAcc(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, Globals.Get().tempLine.inv, 0.0);
									break;
								case 2:
									newLine = new FloorScenery(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2);
									break;
							}
							addLine(newLine);
							// The link direction uses snaped, which records which end of a line
							// the drag snapped to on button down: 1 links the new segment as
							// prevLine's previous line, anything else as its next.
							if (Globals.Get().pencilMode != 2)
							{
								if (Globals.Get().prevLine != null)
								{
									if (Globals.Get().snaped == 1)
									{
										Globals.Get().prevLine.addPrevLine(newLine, Globals.Get().checks_1);
									}
									else
									{
										Globals.Get().prevLine.addNextLine(newLine, Globals.Get().checks_1);
									}
									newLine.addPrevLine(Globals.Get().prevLine, Globals.Get().checks_1);
								}
								// The new segment becomes prevLine, so the next segment of the
								// drag chains onto it.
								Globals.Get().prevLine = newLine;
							}
							// The next segment starts at the mouse position at commit time.
							Globals.Get().tempLine.x1 = tla.mouseX();
							Globals.Get().tempLine.y1 = tla.mouseY();
							tla.clear();
						}
						else
						{
							tla.clear();
							tla.lineStyle(1, 0xffff0000, false, "none", "none", "none");
							tla.moveTo(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1);
							tla.lineTo(Globals.Get().tempLine.x2, Globals.Get().tempLine.y2);
							tla.EndLine();
						}
					}
				}
				else if (bLineDrawing)
				{
					// Line tool: only a preview is drawn while dragging, grey when valid and red
					// when not; the line is made on button up.
					Globals.Get().tempLine.x2 = tla.mouseX();
					Globals.Get().tempLine.y2 = tla.mouseY();
					Globals.Get().tempLine.dx = Globals.Get().tempLine.x2 - Globals.Get().tempLine.x1;
					Globals.Get().tempLine.dy = Globals.Get().tempLine.y2 - Globals.Get().tempLine.y1;
					Globals.Get().tempLine.dst = Math.Sqrt(Math.Pow(Globals.Get().tempLine.dx, 2) + Math.Pow(Globals.Get().tempLine.dy, 2));
					var vScale = 1 / (tla.tla_scale.ScaleX * 1);
					if (Globals.Get().prevLine != null && Globals.Get().pencilMode != 2)
					{
						checkAngles(Globals.Get().tempLine, Globals.Get().prevLine, ref Globals.Get().checks_0, ref Globals.Get().checks_1, ref Globals.Get().checks_2);
						Globals.Get().tempLine.valid = Globals.Get().tempLine.dst > Globals.Get().MIN_LENGTH * vScale && Globals.Get().checks_0 && Globals.Get().tempLine.dst < Globals.Get().MAX_LENGTH;
					}
					else
					{
						Globals.Get().tempLine.valid = Globals.Get().tempLine.dst > Globals.Get().MIN_LENGTH * vScale && Globals.Get().tempLine.dst < Globals.Get().MAX_LENGTH;
					}
					if (Globals.Get().tempLine.valid && Input.Get().MouseGetPosX() < PelvoMex.GameInfo.SCREEN_WIDTH && Input.Get().MouseGetPosX() > 0 && Input.Get().MouseGetPosY() < PelvoMex.GameInfo.SCREEN_HEIGHT && Input.Get().MouseGetPosY() > 0 && cursorCurrentFrame != 2)
					{
						tla.clear();
						tla.lineStyle(1, 0xff777777, false, "none", "non", "none");
						tla.moveTo(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1);
						tla.lineTo(Globals.Get().tempLine.x2, Globals.Get().tempLine.y2);
						tla.EndLine();
					}
					else
					{
						tla.clear();
						tla.lineStyle(1, 0xffff0000, false, "none", "none", "none");
						tla.moveTo(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1);
						tla.lineTo(Globals.Get().tempLine.x2, Globals.Get().tempLine.y2);
						tla.EndLine();
					}
				}
				else if (bErasing)
				{
					// Erasing goes on at every move while the button is held.
					erase(tla.mouseX(), tla.mouseY());
				}
				else if (bZooming)
				{
					// Zoom drag: each 100 pixels of upward movement adds 0.5 to the scale from the
					// start of the drag, held between 0.05 and 6, so 60 pixels up from scale 1
					// gives 1.3; the view scales around the screen centre from the canvasX and
					// canvasY stored at the start.
					var scaleNew = Math.Min(Math.Max(Globals.Get().oldScale + (Globals.Get().oldY - Input.Get().MouseGetPosY()) / 100 * 0.5, 0.05), 6);
					tla.tla_scale.ScaleX = tla.tla_scale.ScaleY = scaleNew;
					var newPosition = new Vector(PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (Globals.Get().canvasX - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * (scaleNew / Globals.Get().oldScale), PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (Globals.Get().canvasY - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * (scaleNew / Globals.Get().oldScale));
					tla.Position = newPosition;
				}
			}
		}

        private void Screen_Game_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
			// Drawing-area presses act only while the custom cursor shows, the trash overlay is
			// closed, a run is not in progress and the system cursor is hidden.
			if (cursor.Visibility == Visibility.Visible && !bTrashActive)
			{
				if (!Globals.Get().simulation && GameInfo.Get().HostCanvas.Cursor == Cursors.None)
				{
					Globals.Get().tempLine.valid = false;
					if (Globals.Get().active2 == true)
					{
						// Each tool turns off hit testing on every toolbar button and the start
						// point, and the button-up handler turns it back on, so the buttons get no
						// mouse events during a drag.
						if (cursorCurrentFrame == 2)
						{
							pan();
							pencilB.IsHitTestVisible = false;
							lineB.IsHitTestVisible = false;
							eraserB.IsHitTestVisible = false;
							zoomB.IsHitTestVisible = false;
							handB.IsHitTestVisible = false;
							playB.IsHitTestVisible = false;
							stopB.IsHitTestVisible = false;
							flagB.IsHitTestVisible = false;
							saveB.IsHitTestVisible = false;
							trashB.IsHitTestVisible = false;
							swatches.IsHitTestVisible = false;
							tla.startPoint.root.IsHitTestVisible = false;
						}
						else if (cursorCurrentFrame == 1)
						{
							if (!bPencilDrawing)
							{
								Globals.Get().drawing = true;
								Globals.Get().prevLine = null;
								Globals.Get().snaped = 0;
								// Shift at the moment of pressing sets the inversion for every
								// segment of this drag.
								Globals.Get().tempLine.inv = Input.Get().KeyPressed(Key.Shift);
								Globals.Get().tempLine.x1 = tla.mouseX();
								Globals.Get().tempLine.y1 = tla.mouseY();
								double xOut = 0;
								double yOut = 0;
								int snapOutPencil = 0;
								FloorBase snappedLineOutPencil = null;
								// The start snaps to a free line end, asked for as a start (vert
								// 1); when it snaps, the line found becomes prevLine and the end
								// code goes into snaped.
								snap(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, 1, Globals.Get().tempLine.inv, ref xOut, ref yOut, ref snapOutPencil, ref snappedLineOutPencil);
								if (snapOutPencil != 0)
								{
									Globals.Get().tempLine.x1 = xOut;
									Globals.Get().tempLine.y1 = yOut;
									Globals.Get().prevLine = snappedLineOutPencil;
									Globals.Get().snaped = snapOutPencil;
								}
								bPencilDrawing = true;
								pencilB.IsHitTestVisible = false;
								lineB.IsHitTestVisible = false;
								eraserB.IsHitTestVisible = false;
								zoomB.IsHitTestVisible = false;
								handB.IsHitTestVisible = false;
								playB.IsHitTestVisible = false;
								stopB.IsHitTestVisible = false;
								flagB.IsHitTestVisible = false;
								saveB.IsHitTestVisible = false;
								trashB.IsHitTestVisible = false;
								swatches.IsHitTestVisible = false;
								tla.startPoint.root.IsHitTestVisible = false;
							}
						}
						else if (cursorCurrentFrame == 5)
						{
							if (!bLineDrawing)
							{
								Globals.Get().drawing = true;
								Globals.Get().prevLine = null;
								Globals.Get().snaped = 0;
								Globals.Get().tempLine.inv = Input.Get().KeyPressed(Key.Shift);
								Globals.Get().tempLine.x1 = tla.mouseX();
								Globals.Get().tempLine.y1 = tla.mouseY();
								Globals.Get().tempLine.valid = false;
								double xOut = 0;
								double yOut = 0;
								int snapOutLine = 0;
								FloorBase snappedLineOutLine = null;
								snap(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, 1, Globals.Get().tempLine.inv, ref xOut, ref yOut, ref snapOutLine, ref snappedLineOutLine);
								if (snapOutLine != 0)
								{
									Globals.Get().tempLine.x1 = xOut;
									Globals.Get().tempLine.y1 = yOut;
									Globals.Get().prevLine = snappedLineOutLine;
									Globals.Get().snaped = snapOutLine;
								}
								bLineDrawing = true;
								pencilB.IsHitTestVisible = false;
								lineB.IsHitTestVisible = false;
								eraserB.IsHitTestVisible = false;
								zoomB.IsHitTestVisible = false;
								handB.IsHitTestVisible = false;
								playB.IsHitTestVisible = false;
								stopB.IsHitTestVisible = false;
								flagB.IsHitTestVisible = false;
								saveB.IsHitTestVisible = false;
								trashB.IsHitTestVisible = false;
								swatches.IsHitTestVisible = false;
								tla.startPoint.root.IsHitTestVisible = false;
							}
						}
						else if (cursorCurrentFrame == 3)
						{
							erase(tla.mouseX(), tla.mouseY());
							bErasing = true;
							pencilB.IsHitTestVisible = false;
							lineB.IsHitTestVisible = false;
							eraserB.IsHitTestVisible = false;
							zoomB.IsHitTestVisible = false;
							handB.IsHitTestVisible = false;
							playB.IsHitTestVisible = false;
							stopB.IsHitTestVisible = false;
							flagB.IsHitTestVisible = false;
							saveB.IsHitTestVisible = false;
							trashB.IsHitTestVisible = false;
							swatches.IsHitTestVisible = false;
							tla.startPoint.root.IsHitTestVisible = false;
						}
						else if (cursorCurrentFrame == 4)
						{
							// Shift-click first resets the zoom to 1 around the screen centre; the
							// drag then starts from that scale.
							if (Input.Get().KeyPressed(Key.Shift))
							{
								var oldScale = this.tla.tla_scale.ScaleX;
								var newScale = 1;
								tla.tla_scale.ScaleX = tla.tla_scale.ScaleY = (double)newScale;
								var newPosition = new Vector(PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (Globals.Get().canvasX - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * ((double)newScale / (double)oldScale), PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (Globals.Get().canvasY - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * ((double)newScale / (double)oldScale));
								tla.Position = newPosition;
							}
							// The scale and mouse y at the start of the drag are the base that the
							// move handler measures from.
							Globals.Get().oldScale = tla.tla_scale.ScaleX;
							Globals.Get().oldY = Input.Get().MouseGetPosY();
							bZooming = true;
							pencilB.IsHitTestVisible = false;
							lineB.IsHitTestVisible = false;
							eraserB.IsHitTestVisible = false;
							zoomB.IsHitTestVisible = false;
							handB.IsHitTestVisible = false;
							playB.IsHitTestVisible = false;
							stopB.IsHitTestVisible = false;
							flagB.IsHitTestVisible = false;
							saveB.IsHitTestVisible = false;
							trashB.IsHitTestVisible = false;
							swatches.IsHitTestVisible = false;
							tla.startPoint.root.IsHitTestVisible = false;
						}
					}
				}
			}
			// Starting a drawing or an erase tells the host container to fade the toolbar; the
			// button-up handler brings it back.
			if (Globals.Get().drawing == true || bErasing == true)
			{
				GameInfo.Get().scrHostContainer.forceToolbarFade();
			}
        }

		/// <summary>
		/// Leaving the drawing area ends any drag exactly as releasing the button would.
		/// </summary>
		private void Screen_Game_MouseLeave(object sender, MouseEventArgs e)
		{
			Screen_Game_MouseLeftButtonUp(sender, e);
		}

		private void Screen_Game_MouseLeftButtonUp(object sender, MouseEventArgs e)
		{
			if (cursor.Visibility == Visibility.Visible && !bTrashActive)
			{
				if (!Globals.Get().simulation)
				{
					// In the editor, every release turns buttons back on, ends a pan drag, copies
					// the view into canvasX and canvasY and clears the preview, whatever tool was
					// active.
					pencilB.IsHitTestVisible = true;
					lineB.IsHitTestVisible = true;
					eraserB.IsHitTestVisible = true;
					zoomB.IsHitTestVisible = true;
					handB.IsHitTestVisible = true;
					playB.IsHitTestVisible = true;
					stopB.IsHitTestVisible = true;
					flagB.IsHitTestVisible = true;
					saveB.IsHitTestVisible = true;
					trashB.IsHitTestVisible = true;
					swatches.IsHitTestVisible = true;
					tla.startPoint.root.IsHitTestVisible = true;
					tla.stopDrag();
					Globals.Get().canvasX = tla.position.X;
					Globals.Get().canvasY = tla.position.Y;
					tla.clear();
					Globals.Get().drawing = false;
					pointToStartPoint();
				}
				if (bPencilDrawing)
				{
					bPencilDrawing = false;
					// Pencil release commits the remaining tail if it is valid, at any angle. Its
					// end snaps to a free line end (vert 2) only when checkAngles with the snapped
					// line passes con1.
					if (Globals.Get().active2 == true && Globals.Get().tempLine.valid == true && cursorCurrentFrame != 2)
					{
						Globals.Get().nextLine = null;
						double xOut = 0;
						double yOut = 0;
						int snapOutPencil = 0;
						FloorBase snappedLinePencil = null;
						// The tail's start links use checks_1 from the last mouse move; its end
						// links use checks2_1 from this end test.
						snap(Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, 2, Globals.Get().tempLine.inv, ref xOut, ref yOut, ref snapOutPencil, ref snappedLinePencil);
						if (snapOutPencil != 0)
						{
							checkAngles(snappedLinePencil, Globals.Get().tempLine, ref Globals.Get().checks2_0, ref Globals.Get().checks2_1, ref Globals.Get().checks2_2);
							if (Globals.Get().checks2_0)
							{
								Globals.Get().tempLine.x2 = xOut;
								Globals.Get().tempLine.y2 = yOut;
								Globals.Get().nextLine = snappedLinePencil;
							}
						}
						FloorBase line = null;
						switch (Globals.Get().pencilMode)
						{
							case 0:
								line = new Floor(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, Globals.Get().tempLine.inv, 0.0);
								break;
							case 1:
								line = new FloorAcc(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, Globals.Get().tempLine.inv, 0.0);
								break;
							case 2:
								line = new FloorScenery(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2);
								break;
						}
						// The tail is added before linking, because addLine gives it its name.
						addLine(line);
						if (Globals.Get().pencilMode != 2)
						{
							if (Globals.Get().prevLine != null)
							{
								if (Globals.Get().snaped == 1)
								{
									Globals.Get().prevLine.addPrevLine(line, Globals.Get().checks_1);
								}
								else
								{
									Globals.Get().prevLine.addNextLine(line, Globals.Get().checks_1);
								}
								line.addPrevLine(Globals.Get().prevLine, Globals.Get().checks_1);
							}
							// The end link goes the same way as the start link: the found line's
							// previous or next pointer depending on which end was snapped, then
							// the new line's next pointer.
							if (Globals.Get().nextLine != null)
							{
								if (snapOutPencil == 1)
								{
									Globals.Get().nextLine.addPrevLine(line, Globals.Get().checks2_1);
								}
								else
								{
									Globals.Get().nextLine.addNextLine(line, Globals.Get().checks2_1);
								}
								line.addNextLine(Globals.Get().nextLine, Globals.Get().checks2_1);
							}
						}
					}
				}
				else if (bLineDrawing)
				{
					bLineDrawing = false;
					// Line release does the same as the pencil release, with tempLine running from
					// the press point to the release point.
					if (Globals.Get().active2 == true && Globals.Get().tempLine.valid == true && cursorCurrentFrame != 2)
					{
						Globals.Get().nextLine = null;
						double xOut = 0;
						double yOut = 0;
						int snapOutLine = 0;
						FloorBase snappedLineLine = null;
						snap(Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, 2, Globals.Get().tempLine.inv, ref xOut, ref yOut, ref snapOutLine, ref snappedLineLine);
						if (snapOutLine != 0)
						{
							checkAngles(snappedLineLine, Globals.Get().tempLine, ref Globals.Get().checks2_0, ref Globals.Get().checks2_1, ref Globals.Get().checks2_2);
							if (Globals.Get().checks2_0)
							{
								Globals.Get().tempLine.x2 = xOut;
								Globals.Get().tempLine.y2 = yOut;
								Globals.Get().nextLine = snappedLineLine;
							}
						}
						FloorBase line = null;
						switch (Globals.Get().pencilMode)
						{
							case 0:
								line = new Floor(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, Globals.Get().tempLine.inv, 0.0);
								break;
							case 1:
								line = new FloorAcc(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2, Globals.Get().tempLine.inv, 0.0);
								break;
							case 2:
								line = new FloorScenery(Globals.Get().tempLine.x1, Globals.Get().tempLine.y1, Globals.Get().tempLine.x2, Globals.Get().tempLine.y2);
								break;
						}
						addLine(line);
						if (Globals.Get().pencilMode != 2)
						{
							if (Globals.Get().prevLine != null)
							{
								if (Globals.Get().snaped == 1)
								{
									Globals.Get().prevLine.addPrevLine(line, Globals.Get().checks_1);
								}
								else
								{
									Globals.Get().prevLine.addNextLine(line, Globals.Get().checks_1);
								}
								line.addPrevLine(Globals.Get().prevLine, Globals.Get().checks_1);
							}
							if (Globals.Get().nextLine != null)
							{
								if (snapOutLine == 1)
								{
									Globals.Get().nextLine.addPrevLine(line, Globals.Get().checks2_1);
								}
								else
								{
									Globals.Get().nextLine.addNextLine(line, Globals.Get().checks2_1);
								}
								line.addNextLine(Globals.Get().nextLine, Globals.Get().checks2_1);
							}
						}
					}
				}
				else if (bErasing)
				{
					bErasing = false;
				}
				else if (bZooming)
				{
					// The finished zoom becomes bufScale, which OnStop uses to restore the editor
					// scale after a run.
					Globals.Get().bufScale = this.tla.tla_scale.ScaleX;
					bZooming = false;
				}
			}
			// The toolbar is asked to reappear on every release, even when nothing was drawn.
			GameInfo.Get().scrHostContainer.forceToolbarAppear();
        }

		/// <summary>
		/// Hovering over a button dims it to 0.5 and switches to the system hand cursor; opacity
		/// 0.3 marks pressed and 1 marks normal. The help text changes only in help mode.
		/// </summary>
		private void PanelButtonMouseEnter(object sender, MouseEventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			btn.Opacity = 0.5;
			GameInfo.Get().HostCanvas.Cursor = Cursors.Hand;
            cursor.Visibility = Visibility.Collapsed;
			curButton = btn;
			curButtonSave = btn;
			if (Globals.Get().bHelpMode)
			{
				this.SetHelpText(curButton);
			}
		}

		private void PanelButtonMouseLeave(object sender, EventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			btn.Opacity = 1;
			curButton = null;
			// The custom cursor comes back only in editor mode with help off; otherwise the arrow
			// stays.
			if (Globals.Get().bHelpMode || Globals.Get().simulation)
			{
				GameInfo.Get().HostCanvas.Cursor = Cursors.Arrow;
                cursor.Visibility = Visibility.Collapsed;
			}
			else
			{
				GameInfo.Get().HostCanvas.Cursor = Cursors.None;
                cursor.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Tool choosers store the tool code read by the mouse handlers; pencil, line and eraser
		/// show the swatches, while zoom and hand hide them.
		/// </summary>
		private void OnPencil()
		{
			CursorMode("pencil");
			bSwatchesActive = true;
			swatches.Visibility = Visibility.Visible;
			cursorCurrentFrame = 1;
		}

		private void OnLine()
		{
			CursorMode("line");
			bSwatchesActive = true;
			swatches.Visibility = Visibility.Visible;
			cursorCurrentFrame = 5;
		}

		private void OnEraser()
		{
			CursorMode("eraser");
			bSwatchesActive = true;
			swatches.Visibility = Visibility.Visible;
			cursorCurrentFrame = 3;
			// Choosing the eraser always starts in erase-all mode; a swatch click then switches
			// it, see OnBlue.
			Globals.Get().bEraseModeAll = true;
		}

		private void OnZoom()
		{
			CursorMode("zoom");
			bSwatchesActive = false;
			swatches.Visibility = Visibility.Collapsed;
			cursorCurrentFrame = 4;
		}

		private void OnHand()
		{
			CursorMode("hand");
			bSwatchesActive = false;
			swatches.Visibility = Visibility.Collapsed;
			cursorCurrentFrame = 2;
		}

		/// <summary>
		/// Starts a run from the editor on a track with at least one line. With a flag and A not
		/// held, it restores the flag state; otherwise it starts at the start point, rebuilding the
		/// model if no flag was ever set. It then draws the lines plain black, sets the zoom, hides
		/// the tools, renders once and starts the loop.
		/// </summary>
		private void OnPlay(bool bMoviePlayback)
		{
			if (!Globals.Get().simulation)
			{
				// A replay starts forward and unpaused.
				Globals.Get().bMoviePlayback = bMoviePlayback;
				if(bMoviePlayback) {
					Globals.Get().bMoviePlaybackForward = true;
					Globals.Get().bMoviePlaybackPause = false;
				}

				if (Globals.Get().Lines > 0)
				{
					// turn off slow motion if we are already in it and playing the track for the first time
					Globals.Get().slowMotion = false;

					if (Globals.Get().saved && !Input.Get().KeyPressed(Key.A))
					{
						// start from the flag if we have one
						restore();
						// A flag set before any crash clears the crash flag; a flag set after one
						// keeps it.
						if (!Globals.Get().riding)
						{
							BindStick.crash = false;
						}
					}
					else
					{
						// start from the beginning
						if (!Globals.Get().saved)
						{
							// cleanUp must run before Init, because Init inserts at fixed indexes.
							cleanUp();
							Init();
                            this.Position = new Vector(0, 0);
						}
						else
						{
							// When a flag exists but A is held, the existing model is reused with
							// its shape and crash flag reset.
							resetPosition();
							BindStick.crash = false;
						}
						moveToStartPos();
					}
					tla.clear();
					if (!Globals.Get().simulation)
					{
						Globals.Get().simulation = true;
						// During a run every line is drawn plain black at 4 × SCALEDOWN with no
						// colour offset.
						foreach (var line in Globals.Get().lines.Values)
						{
							line.parent.clear();
							line.parent.lineStyle(4.0 * Globals.Get().SCALEDOWN, 0xff000000, false, "normal", "round", "none");
							line.parent.moveTo(line.x1, line.y1);
							line.parent.lineTo(line.x2, line.y2);
							line.parent.EndLine();
						}
					}
					// Without Shift the view uses INVSCALE; holding Shift keeps the editor zoom.
					// The rider canvas then copies tla's scale, so both always match.
					if (!Input.Get().KeyPressed(Key.Shift))
					{
						this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = Globals.Get().INVSCALE;
					}
					this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = this.tla.tla_scale.ScaleY;
					this.world.root.Visibility = Visibility.Visible;

					if (Input.Get().KeyPressed(Key.Z))
					{
						var oldScale = this.tla.tla_scale.ScaleX;
						var newScale = Math.Max(oldScale * 0.9f, 0.2f);
						this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = newScale;
						var newPosX = PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (tla.position.X - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * (newScale / oldScale);
						var newPosY = PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (tla.position.Y - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * (newScale / oldScale);
						var newPosition = new Vector(newPosX, newPosY);
						this.world.Position = newPosition;
						this.tla.Position = newPosition;
					}
					if (Input.Get().KeyPressed(Key.X))
					{
						double oldScale = this.tla.tla_scale.ScaleX;
						var newScale = Math.Min(oldScale * 1.1f, 4);
						this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = this.world.world_scale.ScaleX = this.world.world_scale.ScaleY = newScale;
						var newPosX = PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (tla.position.X - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * (newScale / oldScale);
						var newPosY = PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (tla.position.Y - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * (newScale / oldScale);
						var newPosition = new Vector(newPosX, newPosY);
						this.world.Position = newPosition;
						this.tla.Position = newPosition;
					}

					text_help.Visibility = Visibility.Collapsed;
					compas.Visibility = Visibility.Collapsed;
					// The swatch state is saved so OnStop can put it back.
					bSwatchesActivePreSim = bSwatchesActive;
					bSwatchesActive = false;
					swatches.Visibility = Visibility.Collapsed;
					pencilB.Opacity = 0.3;
					pencilB.IsHitTestVisible = false;
					lineB.Opacity = 0.3;
					lineB.IsHitTestVisible = false;
					eraserB.Opacity = 0.3;
					eraserB.IsHitTestVisible = false;
					zoomB.Opacity = 0.3;
					zoomB.IsHitTestVisible = false;
					handB.Opacity = 0.3;
					handB.IsHitTestVisible = false;
					trashB.Opacity = 0.3;
					trashB.IsHitTestVisible = false;
					this.tla.startPoint.root.Visibility = Visibility.Collapsed;
					// One render before the loop starts shows the rider at the start, with the
					// camera follow applied, before the first step.
					render();
					Simulate();
				}
			}
		}

		private void OnStop()
		{
			// The toolbar is slid back on every call, even outside a run.
			showToolbar();

			if (Globals.Get().simulation)
			{
				// The handlers are unhooked and the resource keys removed, so the next Simulate
				// can create and add them again without a duplicate-key error; -= with a new
				// delegate removes the matching one because delegates compare by target and
				// method.
				simulateStoryboard.Stop();
				simulateStoryboard.Completed -= new EventHandler(OnSimulate);
				this.root.Resources.Remove("simulateStoryboard");
				framerateStoryboard.Stop();
				framerateStoryboard.Completed -= new EventHandler(framerate);
				this.root.Resources.Remove("framerateStoryboard");
				world.root.Visibility = Visibility.Collapsed;
				text_help.Visibility = Visibility.Visible;
				compas.Visibility = Visibility.Visible;
				Globals.Get().simulation = false;
				bSwatchesActive = bSwatchesActivePreSim;
				if (bSwatchesActive)
				{
					swatches.Visibility = Visibility.Visible;
				}
				else
				{
					swatches.Visibility = Visibility.Collapsed;
				}
				pencilB.Opacity = 1;
				pencilB.IsHitTestVisible = true;
				lineB.Opacity = 1;
				lineB.IsHitTestVisible = true;
				eraserB.Opacity = 1;
				eraserB.IsHitTestVisible = true;
				zoomB.Opacity = 1;
				zoomB.IsHitTestVisible = true;
				handB.Opacity = 1;
				handB.IsHitTestVisible = true;
				trashB.Opacity = 1;
				trashB.IsHitTestVisible = true;
				this.tla.startPoint.root.Visibility = Visibility.Visible;
				// The editor view comes back from canvasX, canvasY and bufScale, which a run does
				// not change.
				var startCache = new Vector(Globals.Get().canvasX, Globals.Get().canvasY);
				tla.Position = startCache;
				tla.tla_scale.ScaleX = tla.tla_scale.ScaleY = Globals.Get().bufScale;
				// Lines get their colours back, and the status text goes from fps back to the line
				// count.
				foreach (var line in Globals.Get().lines.Values)
				{
					renderLine(line);
				}
				SetSteucText(Globals.Get().Lines.ToString() + " lines");
				// Any recorded frames make the movie available for playback.
				if (Globals.Get().iCurMovieLength > 0)
				{
					Globals.Get().SetValidMovie(true);
				}
				Globals.Get().bMoviePlayback = false;
			}
		}

		private void OnFlag()
		{
			if (!Globals.Get().bMoviePlayback)
			{
				if (Globals.Get().simulation)
				{
					// During a run the flag request is only noted; the next stepping tick in
					// OnSimulate saves the points and places the flag.
					Globals.Get().saveNow = true;
					Globals.Get().saved = true;
				}
				else
				{
					// In the editor the flag is removed, so the next play starts from the start
					// point with a rebuilt model.
					Globals.Get().saved = false;
					this.tla.dummy.Visibility = Visibility.Collapsed;
					this.tla.flag.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void OnSave()
		{
		}

		/// <summary>
		/// Asks the host to open its music popup; nothing else changes here.
		/// </summary>
		private void OnMusic()
		{
			stub_ToMainContainer("showLoadMusicPopup", new string[]
			{
			});
		}

		private void OnShareMovie()
		{
			stub_ToMainContainer("showShareMovieLoginPopup", new string[]
			{
			});
		}

		/// <summary>
		/// Replay needs a valid recorded movie and no run in progress; the bars switch to the
		/// progress layout first.
		/// </summary>
		private void OnPlayMovie()
		{
			if (!Globals.Get().bMoviePlayback && !Globals.Get().simulation && Globals.Get().bMovieIsValid)
			{
				showProgbar();
				OnPlay(true);
			}
		}

		/// <summary>
		/// Clears the track at once, without the yes/no overlay.
		/// </summary>
		private void OnTrash()
		{
			ClearFloor();
		}

		/// <summary>
		/// Slow motion can be toggled only during a live run, not during a replay.
		/// </summary>
		private void OnSlowMotion()
		{
			if (Globals.Get().simulation && !Globals.Get().bMoviePlayback)
			{
				Globals.Get().slowMotion = !Globals.Get().slowMotion;
			}
		}

		/// <summary>
		/// Playback direction and pause have an effect only during a replay; OnSimulate reads them
		/// each tick.
		/// </summary>
		private void OnMovieForward()
		{
			if (Globals.Get().bMoviePlayback)
			{
				Globals.Get().bMoviePlaybackForward = true;
				Globals.Get().bMoviePlaybackPause = false;
			}
		}

		private void OnMovieReverse()
		{
			if (Globals.Get().bMoviePlayback)
			{
				Globals.Get().bMoviePlaybackForward = false;
				Globals.Get().bMoviePlaybackPause = false;
			}
		}

		private void OnMoviePause()
		{
			if (Globals.Get().bMoviePlayback)
			{
				Globals.Get().bMoviePlaybackPause = true;
			}
		}

		/// <summary>
		/// Builds an LRTrackData from the live track, or returns null when there are no lines. The
		/// lines are copied in dictionary order with their links, lim, inversion and type, along
		/// with the start point, totLines, every recorded movie sample and the zoom entries.
		/// </summary>
		private LRTrackData OnSaveTrack(string trackTitle)
		{
			if (Globals.Get().Lines > 0)
			{
				// Setting active is required by the pencil handler in the mouse-move handler.
				Globals.Get().active = true;
				Globals.Get().saveData = new LRTrackData();
				Globals.Get().saveData.version = 1;
				Globals.Get().saveData.title = trackTitle;
				Globals.Get().saveData.totLines = Globals.Get().totLines;
				Globals.Get().saveData.startPointX = this.tla.startPoint.position.X;
				Globals.Get().saveData.startPointY = this.tla.startPoint.position.Y;
				if (Globals.Get().saveData.data.Count > 0)
				{
					Globals.Get().saveData.data.Clear();
				}
				foreach (string name in Globals.Get().lines.Keys)
				{
					var line = Globals.Get().lines[name];
					Globals.Get().saveData.data.Add(new LRTrackLineData());
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].x1 = line.x1;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].y1 = line.y1;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].x2 = line.x2;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].y2 = line.y2;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].lim = line.lim;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].inv = line.inv;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].prevLine = line.prevLine;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].nextLine = line.nextLine;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].name = line.name;
					Globals.Get().saveData.data[Globals.Get().saveData.data.Count - 1].type = line.type;
				}
				if(Globals.Get().saveData.movieData.Count > 0) {
					Globals.Get().saveData.movieData.Clear();
				}
				// Each sample is copied by loading it and saving into a new LRMovieData, the same
				// pair used in OnSimulate and FinishLoad.
				foreach(int frame in Globals.Get().movieData.Keys) {
					Globals.Get().saveData.movieData.Add(frame, new LRMovieData());
					Globals.Get().movieData[frame].LoadCurrentFrameData();
					Globals.Get().saveData.movieData[frame].SaveCurrentFrameData();
				}
				if(Globals.Get().saveData.movieZoomData.Count > 0) {
					Globals.Get().saveData.movieZoomData.Clear();
				}
				foreach(int frame in Globals.Get().movieZoomData.Keys) {
					Globals.Get().saveData.movieZoomData.Add(frame, Globals.Get().movieZoomData[frame]);
				}
				// The result is also kept in Globals.saveData and is replaced on the next save.
				return Globals.Get().saveData;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Replaces the track with loaded data: it clears everything, removes the flag, fits the
		/// view to the incoming bounds with the zoom capped at 1, then adds the lines in batches
		/// and finally calls FinishLoad for the movie, start point and counters.
		/// </summary>
		private void OnLoadTrack(LRTrackData loadData)
		{
			Globals.Get().undoList.Clear();
			Reset();
			Globals.Get().active = true;
			Globals.Get().saved = false;
			this.tla.dummy.Visibility = Visibility.Collapsed;
			this.tla.flag.Visibility = Visibility.Collapsed;
			var linez = loadData.data;
			int remainingLinesToLoad = linez.Count;
			// The batch size is 0.2% of the lines, rounded, but at least 1: 1200 lines give
			// batches of 2 and 100 lines give batches of 1.
			int numberOfLinesAddedPerFrame = (int)Math.Max(1, Math.Round(remainingLinesToLoad * 0.002));
			loadBounds(linez);
			showAll();
			// A small track would fit at a zoom above 1, so in that case the view goes back to
			// scale 1 at the origin.
			if (this.tla.tla_scale.ScaleX > 1)
			{
				this.tla.tla_scale.ScaleX = this.tla.tla_scale.ScaleY = Globals.Get().bufScale = 1;
				Globals.Get().canvasY = Globals.Get().canvasX = 0;
				this.tla.Position = new Vector(Globals.Get().canvasX, Globals.Get().canvasY);
			}
			// All batches run within this call; the loop ends only through FinishLoad. With zero
			// lines it calls FinishLoad at once and the percentage line is never reached.
			while (true)
			{
				if (remainingLinesToLoad > 0)
				{
					for (int i = 0; i < numberOfLinesAddedPerFrame && remainingLinesToLoad > 0; i++)
					{
						// Lines are taken from the end of the list back to the start.
						var line = linez[remainingLinesToLoad - 1];
						remainingLinesToLoad--;

						// An unknown type becomes a normal line (type 0).
						if (line.type < 0 || line.type > 2)
						{
							line.type = 0;
						}
						FloorBase l = null;
						switch (line.type)
						{
							case 0:
								l = new Floor(line.x1, line.y1, line.x2, line.y2, line.inv, line.lim);
								break;
							case 1:
								l = new FloorAcc(line.x1, line.y1, line.x2, line.y2, line.inv, line.lim);
								break;
							case 2:
								l = new FloorScenery(line.x1, line.y1, line.x2, line.y2);
								break;
						}
						Globals.Get().Lines++;
						// Names and links are kept from the data, so prevLine and nextLine still
						// match; totLines is not raised here, and FinishLoad sets it from the
						// data.
						l.name = line.name;
						// The undo history is rebuilt from the numeric names in load order.
						Globals.Get().undoList.Add(Globals.Get().StringToInt(line.name));
						l.prevLine = line.prevLine;
						l.nextLine = line.nextLine;
						registerInGrid(l);
						var n = "line" + l.name;
						Globals.Get().lines.Add(n, l);
						var obj = new Empty();
						obj.parentCanvas = (Canvas)tla.root;
						l.parent = obj;
						l.parentRoot = obj.root;
						renderLine(l);
					}
					// Example: after 600 of 1200 lines the text reads "50% loaded".
					steuc.Text = Math.Floor(((double)(linez.Count - remainingLinesToLoad) / (double)linez.Count) * 100).ToString() + "% loaded";

				}
				else
				{
					// FinishLoad runs only after the last batch, so its status text replaces the
					// percentage.
					FinishLoad(loadData);
					return;
				}
			}
		}

		private void FinishLoad(LRTrackData loadData) 
		{
			if(Globals.Get().movieData.Count > 0) {
				Globals.Get().movieData.Clear();
			}
			// Each sample is copied with a load-then-save pair into new LRMovieData objects.
			foreach(int frame in loadData.movieData.Keys) {
				Globals.Get().movieData.Add(frame, new LRMovieData());
				loadData.movieData[frame].LoadCurrentFrameData();
				Globals.Get().movieData[frame].SaveCurrentFrameData();
			}
			if(Globals.Get().movieZoomData.Count > 0) {
				Globals.Get().movieZoomData.Clear();
			}
			foreach(int frame in loadData.movieZoomData.Keys) {
				Globals.Get().movieZoomData.Add(frame, loadData.movieZoomData[frame]);
			}
			// The movie length counts frames, not stored samples. For example, 40 stored samples
			// with a skip of 4 give a length of 160, and the gaps are filled by interpolation
			// during playback.
			Globals.Get().iCurMovieLength = loadData.movieData.Count * Globals.Get().MOVIE_FRAME_SKIP;

			// The movie becomes valid only when at least one sample was loaded.
			Globals.Get().SetValidMovie(false);
			if (Globals.Get().iCurMovieLength > 0)
			{
				Globals.Get().SetValidMovie(true);
			}
			Globals.Get().bEditable = loadData.bEditable;
			this.tla.startPoint.Position = new Vector(loadData.startPointX, loadData.startPointY);
			this.tla.startPoint.root.Visibility = Visibility.Visible;
			// The loaded totLines lets new lines continue numbering after the loaded names.
			Globals.Get().totLines = loadData.totLines;
			pointToStartPoint();
			steuc.Text = Globals.Get().Lines + " lines";
		}

		/// <summary>
		/// Works the same way as getBounds, but over the incoming data, since the lines are not on
		/// the track yet.
		/// </summary>
		private void loadBounds(List<LRTrackLineData> linez) 
		{
			Globals.Get().maxX = 0;
			Globals.Get().maxY = 0;
			Globals.Get().minX = PelvoMex.GameInfo.SCREEN_WIDTH;
			Globals.Get().minY = PelvoMex.GameInfo.SCREEN_HEIGHT;
			for (int i = 0; i < linez.Count; i++)
			{
				var line = linez[i];
				Globals.Get().maxX = Math.Max(Globals.Get().maxX, Math.Max(line.x1, line.x2));
				Globals.Get().maxY = Math.Max(Globals.Get().maxY, Math.Max(line.y1, line.y2));
				Globals.Get().minX = Math.Min(Globals.Get().minX, Math.Min(line.x1, line.x2));
				Globals.Get().minY = Math.Min(Globals.Get().minY, Math.Min(line.y1, line.y2));
			}
		}

		private void PanelButtonMouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			// A press dims the button to 0.3; in help mode that is all it does.
			btn.Opacity = 0.3;
			if (!Globals.Get().bHelpMode)
			{
				if (btn == pencilB)
				{
					OnPencil();
				}
				else if (btn == lineB)
				{
					OnLine();
				}
				else if (btn == eraserB)
				{
					OnEraser();
				}
				else if (btn == zoomB)
				{
					OnZoom();
				}
				else if (btn == handB)
				{
					OnHand();
				}
				else if (btn == playB)
				{
					OnPlay(false);
				}
				else if (btn == stopB)
				{
					OnStop();
				}
				else if (btn == flagB)
				{
					OnFlag();
				}
				else if (btn == saveB)
				{
					OnSave();
				}
				else if (btn == trashB)
				{
					OnTrash();
				}
			}
		}

		/// <summary>
		/// Release returns to the hover opacity, since the mouse is still over the button.
		/// </summary>
		private void PanelButtonMouseLeftButtonUp(object sender, MouseEventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			btn.Opacity = 0.5;
		}

		/// <summary>
		/// Swatch hovering is ignored while the swatches are inactive; unlike the toolbar, it
		/// updates the help text even outside help mode.
		/// </summary>
		private void SwatchButtonMouseEnter(object sender, MouseEventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			if (bSwatchesActive)
			{
				GameInfo.Get().HostCanvas.Cursor = Cursors.Hand;
                cursor.Visibility = Visibility.Collapsed;
				curButton = btn;
				curButtonSave = btn;
				SetHelpText(curButton);
			}
		}

		private void SwatchButtonMouseLeave(object sender, EventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			if (bSwatchesActive)
			{
				if (Globals.Get().bHelpMode)
				{
					GameInfo.Get().HostCanvas.Cursor = Cursors.Arrow;
                    cursor.Visibility = Visibility.Collapsed;
				}
				else
				{
					GameInfo.Get().HostCanvas.Cursor = Cursors.None;
                    cursor.Visibility = Visibility.Visible;
				}
				curButton = null;
			}
		}

		/// <summary>
		/// Swatch clicks act only when the swatches are active and help is off.
		/// </summary>
		private void SwatchButtonMouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			if (bSwatchesActive && !Globals.Get().bHelpMode)
			{
				if (btn == blue)
				{
					OnBlue();
				}
				else if (btn == red)
				{
					OnRed();
				}
				else if (btn == green)
				{
					OnGreen();
				}
			}
		}

		/// <summary>
		/// Picks pencil mode 0 and shows only its outline. With the eraser active, picking the
		/// colour already selected toggles erase-all, and a different colour switches to erasing
		/// only that type; the lines are then redrawn to grey out the other types. From erase-all,
		/// a click on blue with blue selected switches to blue-only, and a second click switches
		/// back.
		/// </summary>
		private void OnBlue()
		{
			var pencilModeCache = Globals.Get().pencilMode;
			blueSelection.Visibility = Visibility.Collapsed;
			redSelection.Visibility = Visibility.Collapsed;
			greenSelection.Visibility = Visibility.Collapsed;
			blueSelection.Visibility = Visibility.Visible;
			PencilMode(0);
			if (cursorCurrentFrame == 3)
			{
				if (pencilModeCache == Globals.Get().pencilMode)
				{
					Globals.Get().bEraseModeAll = !Globals.Get().bEraseModeAll;
				}
				else
				{
					Globals.Get().bEraseModeAll = false;
				}
				ReRenderAllLines();
			}
		}

		/// <summary>
		/// Same as OnBlue for pencil mode 1.
		/// </summary>
		private void OnRed()
		{
			var pencilModeCache = Globals.Get().pencilMode;
			blueSelection.Visibility = Visibility.Collapsed;
			redSelection.Visibility = Visibility.Collapsed;
			greenSelection.Visibility = Visibility.Collapsed;
			redSelection.Visibility = Visibility.Visible;
			PencilMode(1);
			if (cursorCurrentFrame == 3)
			{
				if (pencilModeCache == Globals.Get().pencilMode)
				{
					Globals.Get().bEraseModeAll = !Globals.Get().bEraseModeAll;
				}
				else
				{
					Globals.Get().bEraseModeAll = false;
				}
				ReRenderAllLines();
			}
		}

		/// <summary>
		/// Same as OnBlue for pencil mode 2.
		/// </summary>
		private void OnGreen()
		{
			var pencilModeCache = Globals.Get().pencilMode;
			blueSelection.Visibility = Visibility.Collapsed;
			redSelection.Visibility = Visibility.Collapsed;
			greenSelection.Visibility = Visibility.Collapsed;
			greenSelection.Visibility = Visibility.Visible;
			PencilMode(2);
			if (cursorCurrentFrame == 3)
			{
				if (pencilModeCache == Globals.Get().pencilMode)
				{
					Globals.Get().bEraseModeAll = !Globals.Get().bEraseModeAll;
				}
				else
				{
					Globals.Get().bEraseModeAll = false;
				}
				ReRenderAllLines();
			}
		}

		/// <summary>
		/// The help buttons always show their help text on hover and switch to the system hand
		/// cursor.
		/// </summary>
		private void HelpButtonMouseEnter(object sender, MouseEventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			GameInfo.Get().HostCanvas.Cursor = Cursors.Hand;
            cursor.Visibility = Visibility.Collapsed;
			curButton = btn;
			curButtonSave = btn;
			SetHelpText(curButton);
		}

		/// <summary>
		/// Leaving a help button keeps the arrow cursor, since help is showing.
		/// </summary>
		private void HelpButtonMouseLeave(object sender, EventArgs e)
		{
			FrameworkElement btn = (FrameworkElement)sender;
			curButton = null;
			GameInfo.Get().HostCanvas.Cursor = Cursors.Arrow;
            cursor.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Entering Yes or No highlights it, and shows the pressed look too if the left button is
		/// already down.
		/// </summary>
		private void TrashButtonMouseEnter(object sender, MouseEventArgs e)
		{
			if ((FrameworkElement)sender == yes)
			{
				yes_highlight.Visibility = Visibility.Visible;
                if (Input.Get().MouseLPressed())
				{
					yes_press.Visibility = Visibility.Visible;
				}
			}
			else
			{
				no_highlight.Visibility = Visibility.Visible;
                if (Input.Get().MouseLPressed())
				{
					no_press.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Leaving either button clears every highlight and pressed look.
		/// </summary>
		private void TrashButtonMouseLeave(object sender, EventArgs e)
		{
			yes_highlight.Visibility = Visibility.Collapsed;
			no_highlight.Visibility = Visibility.Collapsed;
			yes_press.Visibility = Visibility.Collapsed;
			no_press.Visibility = Visibility.Collapsed;
		}

		private void TrashButtonMouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			if ((FrameworkElement)sender == yes)
			{
				yes_press.Visibility = Visibility.Visible;
			}
			else
			{
				no_press.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Releasing over Yes clears the track; both buttons then close the overlay, turn every
		/// toolbar button back on, restore the saved swatch state and bring the custom cursor back
		/// at the mouse.
		/// </summary>
		private void TrashButtonMouseLeftButtonUp(object sender, MouseEventArgs e)
		{
			if ((FrameworkElement)sender == yes)
			{
				ClearFloor();
			}

			// hide trashcan stuff
			trash_back.Visibility = Visibility.Collapsed;
			trash_back.IsHitTestVisible = false;
			yes_highlight.Visibility = Visibility.Collapsed;
			no_highlight.Visibility = Visibility.Collapsed;
			yes_press.Visibility = Visibility.Collapsed;
			no_press.Visibility = Visibility.Collapsed;

			// restore buttons 
			pencilB.Opacity = 1;
			pencilB.IsHitTestVisible = true;
			lineB.Opacity = 1;
			lineB.IsHitTestVisible = true;
			eraserB.Opacity = 1;
			eraserB.IsHitTestVisible = true;
			zoomB.Opacity = 1;
			zoomB.IsHitTestVisible = true;
			handB.Opacity = 1;
			handB.IsHitTestVisible = true;
			trashB.Opacity = 1;
			trashB.IsHitTestVisible = true;
			flagB.Opacity = 1;
			flagB.IsHitTestVisible = true;
			saveB.Opacity = 1;
			saveB.IsHitTestVisible = true;
			playB.Opacity = 1;
			playB.IsHitTestVisible = true;
			stopB.Opacity = 1;
			stopB.IsHitTestVisible = true;
			if (bSwatchesActivePreTrash)
			{
				bSwatchesActive = true;
				swatches.Visibility = Visibility.Visible;
				swatches.IsHitTestVisible = true;
			}
			else
			{
				bSwatchesActive = false;
				swatches.Visibility = Visibility.Collapsed;
				swatches.IsHitTestVisible = false;
			}

			// mouse handling
			GameInfo.Get().HostCanvas.Cursor = Cursors.None;
            // The cursor is placed at the release point with the usual (-1, -28) offset.
            cursor.Visibility = Visibility.Visible;
			cursor.SetValue(Canvas.LeftProperty, e.GetPosition(root).X - 1.0);
			cursor.SetValue(Canvas.TopProperty, e.GetPosition(root).Y - 28.0);

		    // Not trash icon active
		    bTrashActive = false;
		}

        /// <summary>
        /// Shows the custom cursor at the event's position, or hides it.
        /// </summary>
        public void CursorShow(bool bShow, MouseEventArgs e)
        {
            if (bShow) {
                cursor.Visibility = Visibility.Visible;
                cursor.SetValue(Canvas.LeftProperty, e.GetPosition(root).X - 1.0);
                cursor.SetValue(Canvas.TopProperty, e.GetPosition(root).Y - 28.0);
            }
            else {
                cursor.Visibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Stores the mode name and shows only the matching cursor image; a name other than pencil,
		/// hand, eraser, zoom or line leaves none visible.
		/// </summary>
		public void CursorMode(string cursorModeNew)
		{
			Globals.Get().cursorMode = cursorModeNew;
			cursor_pencil.Visibility = Visibility.Collapsed;
			cursor_hand.Visibility = Visibility.Collapsed;
			cursor_eraser.Visibility = Visibility.Collapsed;
			cursor_zoom.Visibility = Visibility.Collapsed;
			cursor_line.Visibility = Visibility.Collapsed;
			if (cursorModeNew == "pencil")
			{
				cursor_pencil.Visibility = Visibility.Visible;
			}
			else if (cursorModeNew == "hand")
			{
				cursor_hand.Visibility = Visibility.Visible;
			}
			else if (cursorModeNew == "eraser")
			{
				cursor_eraser.Visibility = Visibility.Visible;
			}
			else if (cursorModeNew == "zoom")
			{
				cursor_zoom.Visibility = Visibility.Visible;
			}
			else if (cursorModeNew == "line")
			{
				cursor_line.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Stores the pencil mode, which is also the type of new lines, and shows the matching
		/// pencil colour; values other than 0, 1 and 2 show none.
		/// </summary>
		public void PencilMode(int pencilModeNew)
		{
			Globals.Get().pencilMode = pencilModeNew;
			cursor_pencil_blue.Visibility = Visibility.Collapsed;
			cursor_pencil_red.Visibility = Visibility.Collapsed;
			cursor_pencil_green.Visibility = Visibility.Collapsed;
			if (pencilModeNew == 0)
			{
				cursor_pencil_blue.Visibility = Visibility.Visible;
			}
			else if (pencilModeNew == 1)
			{
				cursor_pencil_red.Visibility = Visibility.Visible;
			}
			else if (pencilModeNew == 2)
			{
				cursor_pencil_green.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Help on asks the host for the help popup; help off closes it and brings the custom
		/// cursor back.
		/// </summary>
		public void HelpMode(bool bHelpModeNew)
		{
			Globals.Get().bHelpMode = bHelpModeNew;
			if (bHelpModeNew)
			{
				stub_ToMainContainer("showHelpPopup", new string[]
				{
				});
			}
			else
			{
				stub_ToMainContainer("closePopup", new string[]
				{
				});
				GameInfo.Get().HostCanvas.Cursor = Cursors.None;
				cursor.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Hides every help text and shows the one for the given element; the first match wins, and
		/// null or any other element shows the default text.
		/// </summary>
		public void SetHelpText(FrameworkElement curButton)
		{
			help_text_default.Visibility = Visibility.Collapsed;
			help_text_pencil.Visibility = Visibility.Collapsed;
			help_text_line.Visibility = Visibility.Collapsed;
			help_text_eraser.Visibility = Visibility.Collapsed;
			help_text_swatches.Visibility = Visibility.Collapsed;
			help_text_zoom.Visibility = Visibility.Collapsed;
			help_text_hand.Visibility = Visibility.Collapsed;
			help_text_play.Visibility = Visibility.Collapsed;
			help_text_stop.Visibility = Visibility.Collapsed;
			help_text_flag.Visibility = Visibility.Collapsed;
			help_text_save.Visibility = Visibility.Collapsed;
			help_text_trash.Visibility = Visibility.Collapsed;
			help_text_editor.Visibility = Visibility.Collapsed;
			help_text_simulator.Visibility = Visibility.Collapsed;
			help_text_startPoint.Visibility = Visibility.Collapsed;
			if (curButton == pencilB)
			{
				help_text_pencil.Visibility = Visibility.Visible;
			}
			else if (curButton == lineB)
			{
				help_text_line.Visibility = Visibility.Visible;
			}
			else if (curButton == eraserB)
			{
				help_text_eraser.Visibility = Visibility.Visible;
			}
			else if (curButton == zoomB)
			{
				help_text_zoom.Visibility = Visibility.Visible;
			}
			else if (curButton == handB)
			{
				help_text_hand.Visibility = Visibility.Visible;
			}
			else if (curButton == playB)
			{
				help_text_play.Visibility = Visibility.Visible;
			}
			else if (curButton == stopB)
			{
				help_text_stop.Visibility = Visibility.Visible;
			}
			else if (curButton == flagB)
			{
				help_text_flag.Visibility = Visibility.Visible;
			}
			else if (curButton == saveB)
			{
				help_text_save.Visibility = Visibility.Visible;
			}
			else if (curButton == trashB)
			{
				help_text_trash.Visibility = Visibility.Visible;
			}
			else if (curButton == help_startPoint)
			{
				help_text_startPoint.Visibility = Visibility.Visible;
			}
			else if (curButton == help_editor)
			{
				help_text_editor.Visibility = Visibility.Visible;
			}
			else if (curButton == help_simulator)
			{
				help_text_simulator.Visibility = Visibility.Visible;
			}
			else if (curButton == blue || curButton == red || curButton == green)
			{
				help_text_swatches.Visibility = Visibility.Visible;
			}
			else
			{
				help_text_default.Visibility = Visibility.Visible;
			}
		}

		public void SetSteucText(string str)
		{
			steuc.Text = str;
		}

		public void framerate(object sender, EventArgs e)
		{
			// The storyboard lasts one second, so the counter is the number of simulation ticks in
			// that second.
			SetSteucText(Globals.Get().frameCounter.ToString() + " fps");
			Globals.Get().frameCounter = 0;
			framerateStoryboard.Begin();
		}

		// This is our event handler to know what got clicked on
		public event CallbackDelegate hostProxy;

		#region Javascript api

		// Casts to double are culture specific so eg. the "," character in "1,0" and "0,1"
		// are read as different numbers in certain cultures. Since we were given string doubles from the back end
		// we have no clue what culture they came from. This function attempts to convert these doubles properly.
		private double culturalCatchAll(string original) {
			// try the invariant culture
			// Invariant culture uses '.'
			var dTester = Convert.ToDouble(original, CultureInfo.InvariantCulture);
			// A result above 100000000 is taken as commas parsed as group separators and is parsed
			// again with commas turned into dots: "123456,789" first reads as 123456789, then as
			// 123456.789. Text that cannot be parsed throws a FormatException.
			if(dTester > 100000000) {
				// might be a culture issue with '.'
				return Convert.ToDouble(original.Replace(",", "."), CultureInfo.InvariantCulture);
			}
			return dTester;
		}

		/// <summary>
		/// Runs the host command named by call. Every command, including a failed load, ends with
		/// all lines redrawn, because the break in the catch leaves only the switch.
		/// </summary>
		public void stub_FromMainContainer(string call, params object[] args)
		{
			switch (call) {
				case "HelpModeOff":
					HelpMode(false);
					break;
				case "ChoosePencil":
					OnPencil();
					break;
				case "ChooseLine":
					OnLine();
					break;
				case "ChooseEraser":
					OnEraser();
					break;
				case "ChooseMagnifyingGlass":
					OnZoom();
					break;
				case "ChooseHand":
					OnHand();
					break;
				case "ChoosePlay":
					OnPlay(false);
					break;
				case "ChooseStop":
					OnStop();
					break;
				case "ChooseStopMovie":
					OnStop();
					break;
				case "ChooseFlag":
					OnFlag();
					break;
				case "ChooseSaveTrack":
					OnSave();
					break;
				case "DoTrash":
					OnTrash();
					break;
				case "ChoosePencilBlue":
					OnBlue();
					break;
				case "ChoosePencilRed":
					OnRed();
					break;
				case "ChoosePencilGreen":
					OnGreen();
					break;
				case "ChooseSong":
					OnMusic();
					break;
				case "ChooseMovie":
					OnShareMovie();
					break;
				case "ChooseWatchMovie":
					OnPlayMovie();
					break;
				case "ChooseRecordMovie":
					break;
				case "ChooseMovieForward":
					OnMovieForward();
					break;
				case "ChooseMoviePause":
					OnMoviePause();
					break;
				case "ChooseMovieReverse":
					OnMovieReverse();
					break;
				case "ChooseSlowMotion":
					OnSlowMotion();
					break;
				case "saveTrack":
					// The track is saved in the pipe format and sent to the host with its title;
					// an empty track sends nothing.
					var lr = OnSaveTrack((string)args[0]);
					if (lr != null)
					{
						// save the current track to session
						this.stub_ToMainContainer("persistTrack", getTrackToPersist(lr), lr.title);
					}
					break;
				case "loadTrackFromPersist":
					try
					{
						var argumentsString = (string) args[0];
						// Any missing element or unparsable value below throws, and the catch
						// shows the error popup instead of closing the request popup.
						XDocument xmlD = XDocument.Parse (argumentsString);

						var listOfLRs = new List<LRTrackData> ();
						var lr2 = new LRTrackData ();
						lr2.startPointX = culturalCatchAll (xmlD.Element ("LRTrackData").Element ("startPointX").Value);
						lr2.startPointY = culturalCatchAll (xmlD.Element ("LRTrackData").Element ("startPointY").Value);
						lr2.title = xmlD.Element ("LRTrackData").Element ("title").Value;
						// bEditable and the line flags are read with Convert.ToBoolean, which
						// accepts the "True" and "False" that the writer produces.
						lr2.bEditable = Convert.ToBoolean (xmlD.Element ("LRTrackData").Element ("bEditable").Value);
						lr2.version = Convert.ToInt32 (xmlD.Element ("LRTrackData").Element ("version").Value);
						lr2.totLines = Convert.ToInt32 (xmlD.Element ("LRTrackData").Element ("totLines").Value);
						listOfLRs.Add (lr2);
						var fieldSeparator = "|";
						// Version "1" data separates fields with commas; any other version uses
						// "|", which getTrackToPersist always writes with version "2".
						var version = xmlD.Element ("LRTrackData").Element ("version").Value;
						if (version == "1") {
							fieldSeparator = ",";
						}
						// Movie data
						var movieZoomDatastrings = xmlD.Descendants ("mzd");
						// listOfLRs holds only the one track built above, so this loop runs once.
						foreach (var trackdata in listOfLRs) {
							foreach (var dataxml in xmlD.Descendants("LRTLD")) {
								// inv|lim|name|nameInt|nextLine|prevLine|type|x1|x2|y1|y2
								var resultStrings = dataxml.Value.Split (fieldSeparator.ToCharArray ());
								var result = new LRTrackLineData ();
								// The eleven fields are read by position in the order inv, lim,
								// name, nameInt, nextLine, prevLine, type, x1, x2, y1, y2, the
								// same order getTrackToPersist writes; an empty link field comes
								// back as an empty string.
								result.inv = Convert.ToBoolean (resultStrings [0]);
								result.lim = Convert.ToInt32 (resultStrings [1]);
								result.name = Convert.ToString (resultStrings [2]);
								result.nameInt= Convert.ToInt32 (resultStrings [3]);
								result.nextLine = Convert.ToString (resultStrings [4]);
								result.prevLine = Convert.ToString (resultStrings [5]);
								result.type = Convert.ToInt32 (resultStrings [6]);
								result.x1 = culturalCatchAll (resultStrings [7]);
								result.x2 = culturalCatchAll (resultStrings [8]);
								result.y1 = culturalCatchAll (resultStrings [9]);
								result.y2 = culturalCatchAll (resultStrings [10]);
								trackdata.data.Add (result);
							}
							foreach (var dataxml in xmlD.Descendants("movieData")) {
								var movieDataObject = new LRMovieData();

								// Dots
								var xmlSub = dataxml.Element("dots").Value;
								// The writer puts a separator before every number, so the leading
								// one is cut off before splitting: "|1.5|2|3|4" gives "1.5", "2",
								// "3", "4".
								if(xmlSub.StartsWith(fieldSeparator)) xmlSub = xmlSub.Substring(1,xmlSub.Length-1);
								var resultStringsMovie = xmlSub.Split (fieldSeparator.ToCharArray ());
								// Values are taken in pairs; a point is added when its second
								// value arrives, so "1.5", "2", "3", "4" gives points (1.5, 2) and
								// (3, 4), and a value left without a partner is dropped.
								var xmlIndex = 2;
								LRMovieDataPoint dataPointToAdd = null;
								for (int i = 0; i < resultStringsMovie.Count(); i++) {
									if (xmlIndex == 2) {
										xmlIndex = 0;
										dataPointToAdd = new LRMovieDataPoint ();
									}
									if (xmlIndex == 0) dataPointToAdd.x = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 1) dataPointToAdd.y = culturalCatchAll (resultStringsMovie [i]);
									xmlIndex++;
									if (xmlIndex == 2) {
										movieDataObject.dots.Add(dataPointToAdd);
									}
								}

								// Dots2
								xmlSub = dataxml.Element("dots2").Value;
								if(xmlSub.StartsWith(fieldSeparator)) xmlSub = xmlSub.Substring(1,xmlSub.Length-1);
								resultStringsMovie = xmlSub.Split (fieldSeparator.ToCharArray ());
								xmlIndex = 2;
								for (int i = 0; i < resultStringsMovie.Count(); i++) {
									if (xmlIndex == 2) {
										xmlIndex = 0;
										dataPointToAdd = new LRMovieDataPoint ();
									}
									if (xmlIndex == 0) dataPointToAdd.x = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 1) dataPointToAdd.y = culturalCatchAll (resultStringsMovie [i]);
									xmlIndex++;
									if (xmlIndex == 2) {
										movieDataObject.dots2.Add(dataPointToAdd);
									}
								}

								// Edges
								xmlSub = dataxml.Element("edges").Value;
								if(xmlSub.StartsWith(fieldSeparator)) xmlSub = xmlSub.Substring(1,xmlSub.Length-1);
								resultStringsMovie = xmlSub.Split (fieldSeparator.ToCharArray ());
								// Sticks are read in groups of four values, a.x, a.y, b.x, b.y,
								// added when the fourth arrives.
								xmlIndex = 4;
								LRMovieDataStick dataStickToAdd = null;
								for (int i = 0; i < resultStringsMovie.Count(); i++) {
									if (xmlIndex == 4) {
										xmlIndex = 0;
										dataStickToAdd = new LRMovieDataStick ();
									}
									if (xmlIndex == 0) dataStickToAdd.a.x = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 1) dataStickToAdd.a.y = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 2) dataStickToAdd.b.x = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 3) dataStickToAdd.b.y = culturalCatchAll (resultStringsMovie [i]);
									xmlIndex++;
									if (xmlIndex == 4) {
										movieDataObject.edges.Add(dataStickToAdd);
									}
								}

								// Edges 2
								xmlSub = dataxml.Element("edges2").Value;
								if(xmlSub.StartsWith(fieldSeparator)) xmlSub = xmlSub.Substring(1,xmlSub.Length-1);
								resultStringsMovie = xmlSub.Split (fieldSeparator.ToCharArray ());
								xmlIndex = 4;
								for (int i = 0; i < resultStringsMovie.Count(); i++) {
									if (xmlIndex == 4) {
										xmlIndex = 0;
										dataStickToAdd = new LRMovieDataStick ();
									}
									if (xmlIndex == 0) dataStickToAdd.a.x = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 1) dataStickToAdd.a.y = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 2) dataStickToAdd.b.x = culturalCatchAll (resultStringsMovie [i]);
									if (xmlIndex == 3) dataStickToAdd.b.y = culturalCatchAll (resultStringsMovie [i]);
									xmlIndex++;
									if (xmlIndex == 4) {
										movieDataObject.edges2.Add(dataStickToAdd);
									}
								}

								// The k attribute is the frame number the sample belongs to.
								trackdata.movieData.Add(Convert.ToInt32(dataxml.Attribute("k").Value),movieDataObject);
							}
							foreach(var mzd in movieZoomDatastrings) {
								trackdata.movieZoomData.Add(Convert.ToInt32(mzd.Attribute("k").Value),culturalCatchAll(mzd.Value));
							}
							// The parsed track replaces the current one, including its movie.
							this.OnLoadTrack(trackdata);
						}
					} catch(Exception) {
						// The track could not be read: the failure popup replaces the one that asked for it.
						stub_ToMainContainer("showISOErrorPopup", new string[] { });
						break;
					}
					try
					{
						var cachedBufScale = 1.0;
						// With cachedBufScale 1 the factor is 1, so each coordinate reduces to
						// canvasX and canvasY, and tla moves to the stored view.
						this.tla.Position = new Vector(PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f + (Globals.Get().canvasX - PelvoMex.GameInfo.SCREEN_WIDTH * 0.5f) * (cachedBufScale / 1), PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f + (Globals.Get().canvasY - PelvoMex.GameInfo.SCREEN_HEIGHT * 0.5f) * (cachedBufScale / 1));
					}
					catch
					{
					}
					// The request popup closes only after a successful load; a failure has already
					// shown the error popup.
					stub_ToMainContainer("closePopup",  new string[] { });
					break;
				case "CloudRequestToSaveTrack":
					// Same as saveTrack, but the host command is CloudSaveTrack and no title is
					// sent.
					var lr3 = OnSaveTrack((string)args[0]);
					if (lr3 != null)
					{
						// save the current track to session
						this.stub_ToMainContainer("CloudSaveTrack", getTrackToPersist(lr3));
					}
					break;
				case "loadTrackFromFlash":
					// This path receives an LRTrackData object directly, with no parsing.
					var lrData = (LRTrackData)args[0];
					OnLoadTrack(lrData);
					break;
			}

			ReRenderAllLines();
		}
		/// <summary>
		/// Writes a track with one element per field, using the current culture for numbers. A null
		/// link throws inside its try, and that field is written as an empty element; any other
		/// exception makes the whole result an empty string.
		/// </summary>
		private string getTrackToPersistXML(LRTrackData dataToPersist)
		{
			try
			{
				if (dataToPersist != null) { 
					// Use string builder instead, less memory!
					var trackDataString = new StringBuilder();
					trackDataString.Append("<LRTrackData>");
					foreach (var lr in dataToPersist.data)
					{
						trackDataString.Append("<LRTrackLineData>");

						trackDataString.Append("<inv>"+lr.inv.ToString()+"</inv>");
						trackDataString.Append("<lim>"+lr.lim.ToString()+"</lim>");
						trackDataString.Append("<name>"+lr.name.ToString()+"</name>");
						trackDataString.Append("<nameInt>"+lr.nameInt.ToString()+"</nameInt>");

						try
						{
							trackDataString.Append("<nextLine>" + lr.nextLine.ToString() + "</nextLine>");
						}
						catch
						{
							trackDataString.Append("<nextLine />");
						}

						try
						{
							trackDataString.Append("<prevLine>" + lr.prevLine.ToString() + "</prevLine>");
						}
						catch
						{
							trackDataString.Append("<prevLine />");
						}

						trackDataString.Append("<type>"+lr.type.ToString()+"</type>");
						trackDataString.Append("<x1>"+lr.x1.ToString()+"</x1>");
						trackDataString.Append("<x2>"+lr.x2.ToString()+"</x2>");
						trackDataString.Append("<y1>"+lr.y1.ToString()+"</y1>");
						trackDataString.Append("<y2>"+lr.y2.ToString()+"</y2>");

						trackDataString.Append("</LRTrackLineData>");
					}
					trackDataString.Append("<startPointX>"+dataToPersist.startPointX.ToString()+"</startPointX>");
					trackDataString.Append("<startPointY>"+dataToPersist.startPointY.ToString()+"</startPointY>");
					trackDataString.Append("<title>"+dataToPersist.title.ToString()+"</title>");
					trackDataString.Append("<totLines>"+dataToPersist.totLines.ToString()+"</totLines>");
					trackDataString.Append("<bEditable>"+dataToPersist.bEditable.ToString()+"</bEditable>");
					trackDataString.Append("<version>"+dataToPersist.version.ToString()+"</version>");

					// The movie samples are read through the dictionary indexer with keys 0 to
					// Count - 1.
					for(int i = 0; i < dataToPersist.movieData.Count; i++) {
						var dataPoint = dataToPersist.movieData[i];
						trackDataString.Append("<movieData>");

						foreach(var point in dataPoint.dots) {
							trackDataString.Append("<dots>");
							trackDataString.Append("<x>"+point.x.ToString()+"</x>");
							trackDataString.Append("<y>"+point.y.ToString()+"</y>");
							trackDataString.Append("</dots>");
						}
						foreach(var point in dataPoint.dots2) {
							trackDataString.Append("<dots2>");
							trackDataString.Append("<x>"+point.x.ToString()+"</x>");
							trackDataString.Append("<y>"+point.y.ToString()+"</y>");
							trackDataString.Append("</dots2>");
						}
						foreach(var point in dataPoint.edges) {
							trackDataString.Append("<edges>");
							trackDataString.Append("<ax>"+point.a.x.ToString()+"</ax>");
							trackDataString.Append("<ay>"+point.a.y.ToString()+"</ay>");
							trackDataString.Append("<bx>"+point.b.x.ToString()+"</bx>");
							trackDataString.Append("<by>"+point.b.y.ToString()+"</by>");
							trackDataString.Append("</edges>");
						}
						foreach(var point in dataPoint.edges2) {
							trackDataString.Append("<edges2>");
							trackDataString.Append("<ax>"+point.a.x.ToString()+"</ax>");
							trackDataString.Append("<ay>"+point.a.y.ToString()+"</ay>");
							trackDataString.Append("<bx>"+point.b.x.ToString()+"</bx>");
							trackDataString.Append("<by>"+point.b.y.ToString()+"</by>");
							trackDataString.Append("</edges2>");
						}

						trackDataString.Append("</movieData>");
					}
					for(int i = 0; i < dataToPersist.movieZoomData.Count; i++) {
						var dataPoint = dataToPersist.movieZoomData[i];
						trackDataString.Append("<movieZoomData>");
						trackDataString.Append("<value>"+dataPoint.ToString()+"</value>");
						trackDataString.Append("</movieZoomData>");
					}

					trackDataString.Append("</LRTrackData>");

					return trackDataString.ToString();
				}
				else
				{
					return "";
				}
			}
			catch (Exception e)
			{
				return "";
			}
		}

		/// <summary>
		/// Writes a track in the version 2 format that loadTrackFromPersist reads: one LRTLD
		/// element per line holding its eleven fields joined by "|", then the start point, title
		/// and counters, each movie sample under its frame number, and the zoom entries. Any
		/// exception returns an empty string.
		/// </summary>
		private string getTrackToPersist(LRTrackData dataToPersist)
		{
			var version = "2";
			var fieldSeparator = "|";
			try
			{
				if (dataToPersist != null)
				{ 
					// Use string builder instead, less memory!
					// inv|lim|name|nameInt|nextLine|prevLine|type|x1|x2|y1|y2
					var trackDataString = new StringBuilder();
					trackDataString.Append("<LRTrackData>");
					foreach (var lr in dataToPersist.data)
					{
						trackDataString.Append("<LRTLD>");

						// Field order must match the reader's indexes from 0 to 10.
						trackDataString.Append(lr.inv.ToString());
						trackDataString.Append(fieldSeparator+lr.lim.ToString());
						trackDataString.Append(fieldSeparator+lr.name.ToString());
						trackDataString.Append(fieldSeparator+lr.nameInt.ToString());

						try
						{
							// A null link throws inside its try, so only the separator is written,
							// leaving an empty field.
							trackDataString.Append(fieldSeparator + lr.nextLine.ToString());
						}
						catch
						{
							trackDataString.Append(fieldSeparator);
						}

						try
						{
							trackDataString.Append(fieldSeparator + lr.prevLine.ToString());
						}
						catch
						{
							trackDataString.Append(fieldSeparator);
						}

						trackDataString.Append(fieldSeparator+lr.type.ToString());
						// Numbers use the invariant culture, so the decimal point is always "."
						// and culturalCatchAll reads them without change.
						trackDataString.Append(fieldSeparator+lr.x1.ToString(CultureInfo.InvariantCulture));
						trackDataString.Append(fieldSeparator+lr.x2.ToString(CultureInfo.InvariantCulture));
						trackDataString.Append(fieldSeparator+lr.y1.ToString(CultureInfo.InvariantCulture));
						trackDataString.Append(fieldSeparator+lr.y2.ToString(CultureInfo.InvariantCulture));

						trackDataString.Append("</LRTLD>");
					}
					trackDataString.Append("<startPointX>"+dataToPersist.startPointX.ToString(CultureInfo.InvariantCulture)+"</startPointX>");
					trackDataString.Append("<startPointY>"+dataToPersist.startPointY.ToString(CultureInfo.InvariantCulture)+"</startPointY>");
					// The title goes inside a CDATA section, surrounded by double-quote
					// characters.
					trackDataString.Append("<title><![CDATA[\""+dataToPersist.title.ToString()+"\"]]></title>");
					trackDataString.Append("<totLines>"+dataToPersist.totLines.ToString()+"</totLines>");
					trackDataString.Append("<bEditable>"+dataToPersist.bEditable.ToString()+"</bEditable>");
					trackDataString.Append("<version>"+version+"</version>");

					// Each number in a sample is written with a separator before it, which is why
					// the reader removes the first character before splitting.
					foreach(int frame in dataToPersist.movieData.Keys) {
						var dataPoint = dataToPersist.movieData[frame];
						trackDataString.Append("<movieData k=\""+frame.ToString()+"\">");

						trackDataString.Append("<dots>");
						foreach(var point in dataPoint.dots) {
							trackDataString.Append(fieldSeparator+point.x.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.y.ToString(CultureInfo.InvariantCulture));
						}
						trackDataString.Append("</dots>");
						trackDataString.Append("<dots2>");
						foreach(var point in dataPoint.dots2) {
							trackDataString.Append(fieldSeparator+point.x.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.y.ToString(CultureInfo.InvariantCulture));
						}
						trackDataString.Append("</dots2>");
						trackDataString.Append("<edges>");
						foreach(var point in dataPoint.edges) {
							trackDataString.Append(fieldSeparator+point.a.x.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.a.y.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.b.x.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.b.y.ToString(CultureInfo.InvariantCulture));
						}
						trackDataString.Append("</edges>");
						trackDataString.Append("<edges2>");
						foreach(var point in dataPoint.edges2) {
							trackDataString.Append(fieldSeparator+point.a.x.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.a.y.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.b.x.ToString(CultureInfo.InvariantCulture));
							trackDataString.Append(fieldSeparator+point.b.y.ToString(CultureInfo.InvariantCulture));
						}
						trackDataString.Append("</edges2>");

						trackDataString.Append("</movieData>");
					}


					foreach(int frame in dataToPersist.movieZoomData.Keys) {
						var dataPoint = dataToPersist.movieZoomData[frame];
						// Zoom entries are written as mzd elements keyed by frame, matching the
						// mzd elements the reader looks for.
						trackDataString.Append("<mzd k=\""+frame.ToString()+"\">"+dataPoint.ToString(CultureInfo.InvariantCulture)+"</mzd>");
					}

					trackDataString.Append("</LRTrackData>");

					return trackDataString.ToString();
				}
				else
				{
					return "";
				}
			}
			catch (Exception e)
			{
				return "";
			}
		}
		#endregion

        /// <summary>
        /// Sends a command to the host through the hostProxy event with the category "general";
        /// with no subscriber the call is dropped.
        /// </summary>
        public void stub_ToMainContainer(string call, params string[] args)
        {
			if(hostProxy!=null) {
				hostProxy(new CallbackEventArgs("general", call, args));
			}
        }

	}
}

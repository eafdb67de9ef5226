/*
 * A movie bar with four icon images (stop, reverse, forward, pause) and two sliders, progress and
 * volume, drawn as scale transforms from 0 to 1. An icon click highlights that icon and raises
 * toolbarIconClicked with its Tag. Pressing a slider captures the mouse and sets a target scale
 * from the pointer's x. An empty storyboard, restarted from its own Completed handler, then eases
 * the shown scale toward the target and reports each step. UserControl_Loaded must run before any
 * input, because it sets curChosen, the tags and the storyboards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class uc_moviebar : UserControl
    {
        /// <summary>
        /// The highlighted icon, at opacity 1. Other icons rest at 0.3.
        /// </summary>
        private FrameworkElement curChosen;

        public event CallbackDelegate toolbarIconClicked;
        public event CallbackDelegate progressBarChanged;
        public event CallbackDelegate volumeChanged;


        /// <summary>
        /// Created empty in UserControl_Loaded. Restarting one from its Completed handler gives a
        /// repeating tick that runs only while a drag lasts.
        /// </summary>
        Storyboard sbMoveProg;
        Storyboard sbMoveVolume;
        bool isProgDrag = false;
        bool isVolumeDrag = false;

        double targetProgScale = 0;
        /// <summary>
        /// Volume starts eased toward the middle of its track.
        /// </summary>
        double targetVolumeScale = .5;

        public uc_moviebar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Dims the old icon and highlights the clicked one. A stop click moves the highlight to
        /// the forward button, so forward shows as selected after stopping. The Tag set in
        /// UserControl_Loaded is sent as the callback's second argument.
        /// </summary>
        private void toolbarIcon_Clicked(object sender, MouseButtonEventArgs e)
        {

            //clear tool selection graphic
            curChosen.Opacity = .3;
            curChosen = sender as FrameworkElement;
            curChosen.Opacity = 1;

            string val = ((FrameworkElement)sender).Tag.ToString();

            if(val=="ChooseStopMovie")
            {
                curChosen.Opacity=.3;
                curChosen=btnForward;
                curChosen.Opacity=1;
            }

            //call clicked base
            if (toolbarIconClicked != null)
            {
                toolbarIconClicked(new CallbackEventArgs("clicked", val, null));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            curChosen = btnForward;
            curChosen.Opacity = 1;

            //default tools are set up in ugly xaml, redo tags with more readable names here
            butStop.Tag = "ChooseStopMovie";
            // butStop gets no hover handlers, so its opacity changes only through clicks.
            butStop.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            btnBackward.Tag = "ChooseMovieReverse";
            btnBackward.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            btnForward.Tag = "ChooseMovieForward";
            btnForward.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            btnPause.Tag = "ChooseMoviePause";
            btnPause.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);

            btnBackward.MouseEnter += generic_MouseEnter;
            btnBackward.MouseLeave += generic_MouseLeave;
            btnPause.MouseEnter += generic_MouseEnter;
            btnPause.MouseLeave += generic_MouseLeave;
            btnForward.MouseEnter += generic_MouseEnter;
            btnForward.MouseLeave += generic_MouseLeave;


            sbMoveProg = new Storyboard();
            sbMoveProg.Completed += new EventHandler(sbMoveProg_Completed);
            this.Resources.Add("sbMoveProg", sbMoveProg);

            sbMoveVolume = new Storyboard();
            sbMoveVolume.Completed += new EventHandler(sbMoveVolume_Completed);
            this.Resources.Add("sbMoveVolume", sbMoveVolume);

            hotProg.MouseLeftButtonDown += new MouseButtonEventHandler(hotProg_MouseLeftButtonDown);
            hotProg.MouseLeftButtonUp += new MouseButtonEventHandler(hotProg_MouseLeftButtonUp);
            hotVolume.MouseLeftButtonDown += new MouseButtonEventHandler(hotVolume_MouseLeftButtonDown);
            hotVolume.MouseLeftButtonUp += new MouseButtonEventHandler(hotVolume_MouseLeftButtonUp);

            //allow mouse over to target hover
            knob.IsHitTestVisible = false;

        }



        /// <summary>
        /// Dims the icon on leave unless it is the selected one, compared by Name.
        /// </summary>
        void generic_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((sender as Image).Name != curChosen.Name)
            {
                (sender as Image).Opacity = .3;
            }
        }

        void generic_MouseEnter(object sender, MouseEventArgs e)
        {

            (sender as Image).Opacity = 1;
        }

        /// <summary>
        /// Takes a 0 to 1 fraction from outside and ignores it while the user drags. The knob's
        /// left is 67 + 557 × perc, so 0.5 places it at 345.5.
        /// </summary>
        public void  setProgressPerc(double perc)
        {
            if (isProgDrag) return;
            scaleProg.ScaleX=perc;
            
            double newLeft = 67 + (541+16) * scaleProg.ScaleX;
            knob.SetValue(Canvas.LeftProperty, newLeft);
        }

        /// <summary>
        /// Each tick closes 15% of the gap to the target. Going from 0 toward 1 gives 0.15, 0.2775
        /// and then 0.3859. It restarts only while dragging, so after mouse up one last step runs
        /// and the easing can stop short of the target.
        /// </summary>
        void sbMoveProg_Completed(object sender, EventArgs e)
        {
            double curScale = scaleProg.ScaleX;
            curScale = curScale + (targetProgScale - curScale) * .15;
            scaleProg.ScaleX = curScale;

            double newLeft = 67 + (541+16) * scaleProg.ScaleX;
            knob.SetValue(Canvas.LeftProperty, newLeft);

            // The scale goes to the host as a string made with the current culture's ToString.
            if (progressBarChanged != null) progressBarChanged(new CallbackEventArgs("changed", curScale.ToString(), null));


            if (isProgDrag)
            {

                sbMoveProg.Stop();
                sbMoveProg.Begin();

            }
        }
        /// <summary>
        /// Same easing as the progress bar, but with no knob to move.
        /// </summary>
        void sbMoveVolume_Completed(object sender, EventArgs e)
        {

            double curScale = scaleVolume.ScaleX;
            curScale = curScale + (targetVolumeScale - curScale) * .15;
            scaleVolume.ScaleX = curScale;
            if (volumeChanged != null) volumeChanged(new CallbackEventArgs("changed", curScale.ToString(), null));

            
            if (isVolumeDrag)
            {

                sbMoveVolume.Stop();
                sbMoveVolume.Begin();

            }
        }
        /// <summary>
        /// Clears the global scrub flag and attaches the move handler. It also captures the mouse,
        /// so moves outside the 60-pixel track still arrive. Pointer x over 60 is clamped to 0 to
        /// 1, so x = 45 gives 0.75 and x = -10 gives 0.
        /// </summary>
        void hotVolume_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LineRiderSL.Globals.Get().bMovieScrubBarHeld = false;
             
            hotVolume.MouseMove += new MouseEventHandler(hotVolume_MouseMove);
            hotVolume.CaptureMouse();
            isVolumeDrag = true;

            double newScaleX = (e.GetPosition(hotVolume).X) / 60;


            if (newScaleX < 0) newScaleX = 0;
            if (newScaleX > 1) newScaleX = 1;
            targetVolumeScale = (newScaleX);
            sbMoveVolume.Stop();
            sbMoveVolume.Begin();

        }

        void hotVolume_MouseMove(object sender, MouseEventArgs e)
        {
            double newScaleX = (e.GetPosition(hotVolume).X) / 60;
            if (newScaleX < 0) newScaleX = 0;
            if (newScaleX > 1) newScaleX = 1;
            targetVolumeScale = (newScaleX);

        }
        void hotVolume_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            hotVolume.MouseMove -= new MouseEventHandler(hotVolume_MouseMove);
            hotVolume.ReleaseMouseCapture();
            isVolumeDrag = false;
        }

        /// <summary>
        /// 557 is the track width (541 + 16), the same span setProgressPerc uses for the knob. A
        /// pointer at 278.5 gives 0.5.
        /// </summary>
        void hotProg_MouseMove(object sender, MouseEventArgs e)
        {
            double newScaleX = (e.GetPosition(hotProg).X) / 557;
            if (newScaleX < 0) newScaleX = 0;
            if (newScaleX > 1) newScaleX = 1;
            targetProgScale = (newScaleX);

        }

        void hotProg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            hotProg.MouseMove += new MouseEventHandler(hotProg_MouseMove);
            hotProg.CaptureMouse();
            isProgDrag = true;
            // The global flag stays true while the bar is held and is cleared on mouse up.
            LineRiderSL.Globals.Get().bMovieScrubBarHeld = true;

            double newScaleX = (e.GetPosition(hotProg).X) / 557;

            if (newScaleX < 0) newScaleX = 0;
            if (newScaleX > 1) newScaleX = 1;
            targetProgScale = (newScaleX);
            sbMoveProg.Stop();
            sbMoveProg.Begin();


        }
        /// <summary>
        /// Ends the drag. The running tick then does one last step and stops.
        /// </summary>
        void hotProg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            hotProg.MouseMove -= new MouseEventHandler(hotProg_MouseMove);
            hotProg.ReleaseMouseCapture();
            isProgDrag = false;

            LineRiderSL.Globals.Get().bMovieScrubBarHeld = false;
        }
    }
}

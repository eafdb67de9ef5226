/*
 * The centre playback toolbar. initTemplate tags each button with a key string, attaches click and
 * hover handlers and creates the storyboard, so it must run before any click. A click switches a
 * local stopped or started state, shows or hides the matching buttons and then passes the key to
 * toolbarIconClicked subscribers. A completed storyboard advances a circular progress ring by one
 * degree and restarts itself until it reaches 359 degrees or killSB is set. Hovering a button
 * hides the game cursor, and leaving it shows the cursor again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using linerider.Silverlight.Common;
using System.Net.Browser;
using System.Windows.Threading;
using linerider.Silverlight.Game;

namespace linerider.Silverlight.Main
{
    public partial class ec_toolbarCenter : UserControl
    {
        public event CallbackDelegate toolbarIconClicked;

        private Storyboard sb;

        /// <summary>
        /// The toolbar's own copy of the play state, which decides whether Play or Stop clicks act.
        /// </summary>
        private GamePlayStates state = GamePlayStates.State_Stopped;
        /// <summary>
        /// The progress ring angle in degrees.
        /// </summary>
        private double _progAngle = 0.0;
        
        /// <summary>
        /// When set, the storyboard loop stops restarting.
        /// </summary>
        private Boolean killSB = false;
        
        public ec_toolbarCenter()
        {
            InitializeComponent();
        }

   
        #region   PUBLIC METHODS
   
        public void initTemplate()
        {
            butFlag.Tag = "ChooseFlag";
            butFlag.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butFlag.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butFlag.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butPlay.Tag = "ChoosePlay";
            butPlay.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butPlay.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butPlay.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butSlowMotion.Tag = "ChooseSlowMotion";
            butSlowMotion.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butSlowMotion.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butSlowMotion.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butWatchMovie.Tag = "ChooseWatchMovie";
            butWatchMovie.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butWatchMovie.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butWatchMovie.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butStop.Tag = "ChooseStop";
            butStop.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butStop.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butStop.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butMovieForward.Tag = "ChooseMovieForward";
            butMovieForward.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butMovieForward.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butMovieForward.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butMoviePause.Tag = "ChooseMoviePause";
            butMoviePause.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butMoviePause.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butMoviePause.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            butMovieReverse.Tag = "ChooseMovieReverse";
            butMovieReverse.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butMovieReverse.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butMovieReverse.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);

            // The storyboard is registered in the control's resources under the key "sb".
            sb = new Storyboard();
            sb.Completed += new EventHandler(sb_Completed);
            base.Resources.Add("sb", sb);
        }
        #endregion PUBLIC METHODS

        /// <summary>
        /// The current state object must be a State_Game; the hard cast throws otherwise.
        /// </summary>
        private void toolbarIcon_Enter(object sender, MouseEventArgs e)
        {
            ((LineRiderSL.State_Game)PelvoMex.GameInfo.Get().stateManager.currentStateObject).screenGame.CursorShow(false, e);
        }

        private void toolbarIcon_Leave(object sender, MouseEventArgs e)
        {
            ((LineRiderSL.State_Game)PelvoMex.GameInfo.Get().stateManager.currentStateObject).screenGame.CursorShow(true, e);
        }

        void sb_Completed(object sender, EventArgs e)
        {
            // The ring draws the angle before the increment, so the first completion after Play
            // shows 0 degrees.
            setProgAngle(_progAngle);
            _progAngle++;
            // Restarting on each completion forms the loop, which ends once the angle reaches 359
            // or Stop sets killSB.
            if (_progAngle < 359 && !killSB)
            {
                sb.Stop();
                sb.Begin();
            }

        }

        public void setProgAngle(double progAngle)
        {
            // progressRing0 sits at the top (15,0) below 180 degrees and at the bottom (15,30)
            // above it. At exactly 180 its point stays unchanged.
            if (progAngle < 180 && progressRing0.Point.Y != 0)
            {
                progressRing0.Point = new Point(15, 0);
            }
            if (progAngle > 180 && progressRing0.Point.Y != 30)
            {
                progressRing0.Point = new Point(15, 30);
            }
            // The point lies on a circle of radius 15 centred at (15,15), measured clockwise from
            // the top. For example, 0 gives (15,0) and 90 gives (30,15).
            double radians = progAngle * Math.PI / 180;
            double x0 = Math.Sin(radians) * 15;
            double y0 = Math.Cos(radians) * 15;
            progressRing.Point = new Point(15 + x0, 15 - y0);
        }
        //toolbarIcon has been clicked
        void toolbarIcon_Clicked(object sender, MouseButtonEventArgs e)
        {
            // The key is the Tag string assigned in initTemplate.
            string key=((FrameworkElement)sender).Tag.ToString();
            //play  button
            if (key == "ChoosePlay" && state == GamePlayStates.State_Stopped)
            {
                state = GamePlayStates.State_Started;
                butPlay.Visibility = Visibility.Collapsed;
                imgPlay.Visibility = Visibility.Collapsed;
                pulseFilm.Stop();
                pulseFilm.Begin();
                // Play resets the angle and clears killSB so the ring loop can run again.
                _progAngle = 0.0;
                killSB = false;
                butStop.Visibility = Visibility.Visible;
                imgStop.Visibility = Visibility.Visible;


            }
            else if (key == "ChooseStop" && (state == GamePlayStates.State_Started || state == GamePlayStates.State_Started_Movie))
            {
                //restart or stop the game
                state = GamePlayStates.State_Stopped;
                butPlay.Visibility = Visibility.Visible;
                imgPlay.Visibility = Visibility.Visible;
                pulseFilm.Stop();
                // killSB is set before sb.Stop so that any pending completion does not restart the
                // loop. setProgAngle(359) then draws the ring almost closed.
                killSB = true;
                sb.Stop();
                imgWatchMovie.Opacity = 1;
                setProgAngle(359);
                butStop.Visibility = Visibility.Collapsed;
                imgStop.Visibility = Visibility.Collapsed;


                butFlag.Visibility = Visibility.Visible;
                imgFlag.Visibility = Visibility.Visible;

                butSlowMotion.Visibility = Visibility.Visible;
                imgSlowMotion.Visibility = Visibility.Visible;

                butWatchMovie.Visibility = Visibility.Visible;
                imgWatchMovie.Visibility = Visibility.Visible;

                // Stopping hides the movie forward, reverse and pause controls and shows the edit
                // buttons again.
                butMovieForward.Visibility = Visibility.Collapsed;
                imgMovieForward.Visibility = Visibility.Collapsed;

                butMovieReverse.Visibility = Visibility.Collapsed;
                imgMovieReverse.Visibility = Visibility.Collapsed;

                butMoviePause.Visibility = Visibility.Collapsed;
                imgMoviePause.Visibility = Visibility.Collapsed;

            }
            else if (key == "ChooseWatchMovie" && state == GamePlayStates.State_Stopped)
            {
                //watch movie clicked
            }
            // The event fires for every click, even one that changed no state, such as Play while
            // already started.
            if (toolbarIconClicked != null)
            {
                toolbarIconClicked(new CallbackEventArgs("clicked", key, null));
            }
        }
    }
}

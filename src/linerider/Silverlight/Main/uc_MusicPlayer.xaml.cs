/*
 * Small music player built around the MediaElement meMusic. initValues sets the song source, and
 * the media events drive a download bar, the Play/Pause button and a progress slider. For a new
 * song the button stays disabled until more than 5% is downloaded or buffering completes. Once the
 * media opens, a timer updates the slider with the fraction played. CurrentStateChanged keeps
 * isPlaying and the button text in line with the element's actual state. All handlers are wired in
 * LayoutRoot_Loaded, so they only react to songs set after that has run.
 */
using linerider.Silverlight.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace linerider.Silverlight.Main
{
    public partial class uc_MusicPlayer : UserControl
    {
        #region Variables

        /// <summary>
        /// Mirrors whether meMusic is playing; the click handler flips it at once, and
        /// CurrentStateChanged later overwrites it with the real state.
        /// </summary>
        private bool isPlaying = false;
        /// <summary>
        /// Full width of the download bar; at a DownloadProgress of 0.5 the bar is 99 wide.
        /// </summary>
        private double downloadProgressMaxWidth = 198;
        private DispatcherTimer progressTimer = new DispatcherTimer();

        #endregion

        #region Constructor

        public uc_MusicPlayer()
        {
            InitializeComponent();
        }

        #endregion

        #region Layout
        #region Load/Unload Data

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            meMusic.BufferingProgressChanged += new RoutedEventHandler(meMusic_BufferingProgressChanged);
            meMusic.Loaded += new RoutedEventHandler(meMusic_Loaded);
            meMusic.CurrentStateChanged += new RoutedEventHandler(meMusic_CurrentStateChanged);
            meMusic.DownloadProgressChanged += new RoutedEventHandler(meMusic_DownloadProgressChanged);
            meMusic.MediaEnded += new RoutedEventHandler(meMusic_MediaEnded);
            meMusic.MediaOpened += new RoutedEventHandler(meMusic_MediaOpened);

            // Default that initValues replaces with its startSong argument.
            meMusic.AutoPlay = true;
            meMusic.Volume = 0.5;

            butPlayPause.Click += new RoutedEventHandler(butPlayPause_Click);

            // The timer is configured here but only started in meMusic_MediaOpened.
            progressTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            progressTimer.Tick += new EventHandler(progressTimer_Tick);
        }

        #endregion

        #endregion

        #region Methods

        public void initValues(Song song, bool startSong)
        {
            recDownloadProgress.Width = 0;
            txtSong.Text = "";

            meMusic.AutoPlay = startSong;
            // RelativeOrAbsolute accepts both relative paths and full URLs; a null Url makes the
            // Uri constructor throw.
            meMusic.Source = new Uri(song.Url, UriKind.RelativeOrAbsolute);

            recDownloadProgress.Width = 0;            
            txtSong.Text = song.Title;
            // Enabled again by the download or buffering handler once enough of the new song has
            // arrived.
            butPlayPause.IsEnabled = false;
            butPlayPause.Content = "Play";

            // Reset until the song opens; meMusic_CurrentStateChanged then follows its state.
            this.isPlaying = false;
            progress.Value = 0;
        }

        public void setVolume(double volume)
        {
            meMusic.Volume = volume;
        }

        public void stopMusic()
        {
            meMusic.Stop();
        }
        #endregion

        #region Events

        private void progressTimer_Tick(object sender, EventArgs e)
        {
            // The slider value is a fraction from 0 to 1; 30 seconds into a 120-second song it
            // becomes 0.25.
            double songLengthSeconds = meMusic.NaturalDuration.TimeSpan.TotalSeconds;
            double currentPosition = meMusic.Position.TotalSeconds;

            // A zero length would divide by zero, so the slider keeps its last value until the
            // length is known.
            if (songLengthSeconds > 0)
            {
                progress.Value = currentPosition / songLengthSeconds;
            }
        }

        #region MediaElement

        private void meMusic_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The song's length is known from here on, so the slider can follow it.
            progressTimer.Start();
        }

        private void meMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
        }

        private void meMusic_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            //First show how much of the song is already downloaded!
            recDownloadProgress.Width = downloadProgressMaxWidth * meMusic.DownloadProgress;

            // Play is allowed once more than 5% has arrived; a progress of 0.04 keeps the button
            // disabled, while 0.06 enables it.
            if (meMusic.DownloadProgress > 0.05)
            {
                butPlayPause.IsEnabled = true;
            }
        }

        private void meMusic_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Every state other than Playing, such as paused, buffering, stopped or opening,
            // counts as not playing.
            this.isPlaying = meMusic.CurrentState == System.Windows.Media.MediaElementState.Playing;
            butPlayPause.Content = isPlaying ? "Pause" : "Play";
        }

        private void meMusic_BufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            // Full buffering enables the button even when the download has not yet passed 5%.
            if (meMusic.BufferingProgress == 1)
            {
                butPlayPause.IsEnabled = true;
            }
        }

        private void meMusic_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Play/Pause

        private void butPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the local flag, so the button text changes immediately instead of waiting
            // for the state event.
            if (isPlaying)
            {
                meMusic.Pause();
                butPlayPause.Content = "Play";
                this.isPlaying = false;
            }
            else
            {
                meMusic.Play();
                butPlayPause.Content = "Pause";
                this.isPlaying = true;
            }
        }

        #endregion

        #endregion
    }
}

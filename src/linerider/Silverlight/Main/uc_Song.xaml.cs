/*
 * One row of the song list, holding a title, a URL and a Play/Stop pair of canvases whose
 * visibility swaps on each click. Each click raises Play or Stop with a new Song built from the
 * URL and the displayed title. The owning list calls CheckIsSelected to find and focus the row for
 * a given title, and ResetStopOnlyIfNotSong to set rows back to showing Play.
 */
using linerider.Silverlight.Common;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace linerider.Silverlight.Main
{
    public partial class uc_Song : UserControl
    {
        #region Variables

        /// <summary>
        /// Backing field for SongURL; set through initValues and copied into every Song this row
        /// raises.
        /// </summary>
        private string _songURL;

        #endregion

        #region Delegates
        public event CallbackDelegate Play;
        public event CallbackDelegate Stop;
        #endregion

        #region Constructor
        public uc_Song()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public string SongURL
        {
            get { return _songURL; }
            set { _songURL = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The length text is always "0:00"; nothing updates it.
        /// </summary>
        public void initValues(string song, string songurl)
        {
            this.SongURL = songurl;
            this.txtSong.Text = song;
            txtSongLength.Text = "0:00";
        }

        /// <summary>
        /// The title match is exact and case-sensitive; the matching row takes focus before
        /// returning true.
        /// </summary>
        public bool CheckIsSelected(string songTitle)
        {
            if (txtSong.Text == songTitle)
            {
                this.Focus();
                return true;
            }
            return false;
        }

        public void ResetStopOnlyIfNotSong(string songTitle)
        {
            // A row whose title matches keeps its current buttons, so the playing song's Stop
            // stays visible.
            if (txtSong.Text != songTitle)
            {
                this.canStop.Visibility = System.Windows.Visibility.Collapsed;
                this.canPlay.Visibility = System.Windows.Visibility.Visible;
            }

        }

        #endregion

        #region Events

        private void canPlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A new Song is built on each click from the stored URL and the shown title.
            Song song = new Song(SongURL, txtSong.Text, 0);

            canPlay.Visibility = System.Windows.Visibility.Collapsed;
            canStop.Visibility = System.Windows.Visibility.Visible;
            if (Play != null)
            {
                // The event's second argument is null, and the Song travels as the third.
                Play(new CallbackEventArgs("PlaySelected", null, song));
            }
        }

        private void canStop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Song song = new Song(SongURL, txtSong.Text, 0);

            canPlay.Visibility = System.Windows.Visibility.Visible;
            canStop.Visibility = System.Windows.Visibility.Collapsed;

            if (Stop != null)
            {
                // Stop receives the same kind of Song as Play, built from this row.
                Stop(new CallbackEventArgs("StopSelected", null, song));
            }
        }

        #endregion
    }
}

/*
 * Popup for choosing a song: none, a URL typed by the user, or an entry from a list that a
 * RadioStation fills through lbSongs. initValues must run first, because it creates the
 * RadioStation and shows the current track. List events either update the selected title or pass
 * on play and stop requests. The OK button builds a Song from whichever option is checked. Every
 * result leaves through hostContainerCallback as a CallbackEventArgs whose second argument names
 * the action: loadMusic, playMusic, stopMusic or closePopup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using linerider.Silverlight.Common;
using linerider.Silverlight.SoundSystem;

namespace linerider.Silverlight.Main
{
    public partial class pop_LoadMusic : UserControl, IPopup
    {
        #region Constants

        /// <summary>
        /// Written to txtSongSelected by Clear selection; OK only uses it as a list choice if
        /// GetSong returns a URL for this text.
        /// </summary>
        private const string defaultSongText = "None";

        #endregion

        #region Delegates

        public event CallbackDelegate hostContainerCallback;

        #endregion

        #region Variables       

        //Playlist with songs
        RadioStation rs = null;
        
        #endregion

        #region Constructors

        public pop_LoadMusic()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        public void initValues(Song MovieTrack)
        {           
            // Each call builds a new RadioStation bound to lbSongs and subscribes the three
            // handlers to it.
            rs = new RadioStation(lbSongs);
            rs.songSelected += new CallbackDelegate(rs_songSelected);
            rs.songPlaySelected += new CallbackDelegate(rs_songPlaySelected);
            rs.songStopSelected += new CallbackDelegate(rs_songStopSelected);

            txtCurrentlySelected.Text = "Currently selected : ";
            // A null track, or one with an empty title, leaves the list option unchecked and shows
            // only the label prefix.
            if (MovieTrack != null && MovieTrack.Title.Length > 0)
            {
                txtCurrentlySelected.Text += MovieTrack.Title;
                txtSongSelected.Text = MovieTrack.Title;
                optSongList.IsChecked = true;

                // CheckIsSelected compares titles exactly and already focuses the matching item
                // itself.
                foreach (uc_Song song in lbSongs.Items)
                {
                    if (song.CheckIsSelected(MovieTrack.Title))
                    {
                        song.Focus();
                    }
                }
            }
        }

        #endregion

        #region Events

        private void butOK_Click(object sender, RoutedEventArgs e)
        {
            string songUrl = "";
            string songTitle = "";

            // When no option is checked, url and title stay empty, the same as with None.
            if (optNone.IsChecked == true)
            {
                songUrl = "";
                songTitle = "";
            }
            else if (optSongUrl.IsChecked == true)
            {
                songUrl = txtOwnMusic.Text;                
                songTitle = "Personal Song";
            }
            else if (optSongList.IsChecked == true && rs.GetSong(txtSongSelected.Text) != null)
            {     
                songTitle = txtSongSelected.Text;
                songUrl = rs.GetSong(songTitle);
            }

            Song song = new Song(songUrl, songTitle, 0);

            if (hostContainerCallback != null)
            {
                // The Song is sent as the loadMusic payload even when its url and title are empty.
                hostContainerCallback(new CallbackEventArgs("clicked", "loadMusic", song));
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            if (hostContainerCallback != null)
            {
                hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded event adds one more subscription of this handler.
            butClearSelection.Click += new RoutedEventHandler(butClearSelection_Click);
        }


        private void butClearSelection_Click(object sender, RoutedEventArgs e)
        {
            txtSongSelected.Text = defaultSongText;
        }
      

        void rs_songSelected(CallbackEventArgs args)
        {
            optSongList.IsChecked = true;
            // args.Value carries the chosen title, which becomes both the pending selection and
            // the label text.
            string song = args.Value;
            txtSongSelected.Text = song;
            txtCurrentlySelected.Text = "Currently selected : " + song;
        }

        private void rs_songPlaySelected(CallbackEventArgs args)
        {
            Song song = (Song)args.Sender;

            foreach (uc_Song item in lbSongs.Items)
            {
                // Every list item whose title differs from the played song goes back to showing
                // its Play button, so only the playing item keeps Stop visible.
                item.ResetStopOnlyIfNotSong(song.Title);
            }

            if (hostContainerCallback != null)
            {
                hostContainerCallback(new CallbackEventArgs("clicked", "playMusic", song));
            }
        }

        private void rs_songStopSelected(CallbackEventArgs args)
        {
            Song song = (Song)args.Sender;

            if (hostContainerCallback != null)
            {
                // The stopped song is not passed on; the request carries a null payload.
                hostContainerCallback(new CallbackEventArgs("clicked", "stopMusic", null));
            }
        }

        #endregion

        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (hostContainerCallback != null)
            {
                hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }




    }
}

/*
 * Loads a fixed playlist of nine song names mapped to URLs from LineriderResources and, when a
 * ListBox is given, adds one uc_Song item per entry to it. Each item's mouse click, Play and Stop
 * events are routed through private handlers that re-raise them as songSelected, songPlaySelected
 * and songStopSelected with CallbackEventArgs. Callers can then look up a URL by song name with
 * GetSong, or add and remove names.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using linerider.Silverlight.Common;
using linerider.Silverlight.Main;
using linerider.Silverlight.Main.Resource;

namespace linerider.Silverlight.SoundSystem {
    public class RadioStation{
        #region events
        /// <summary>
        /// Subscribers receive the uc_Song item as sender; songSelected also carries the item's
        /// txtSong text as its value, while the play and stop events pass null.
        /// </summary>
        public event CallbackDelegate songSelected;
        public event CallbackDelegate songPlaySelected;
        public event CallbackDelegate songStopSelected;

        #endregion

        #region variables

        ListBox player;
        /// <summary>
        /// Keyed by song name, with the song URL as the value.
        /// </summary>
        Dictionary<string, string> playlist;

        #endregion

        #region constructor
        public RadioStation(ListBox listBoxOfSongs) {
          player = listBoxOfSongs;
          playlist = new Dictionary<string, string>();

          // Dictionary.Add throws ArgumentException on a repeated key, so the nine resource names
          // must all differ.
          playlist.Add(LineriderResources.Song1_Name, LineriderResources.Song1_URL);
          playlist.Add(LineriderResources.Song2_Name, LineriderResources.Song2_URL);
          playlist.Add(LineriderResources.Song3_Name, LineriderResources.Song3_URL);
          playlist.Add(LineriderResources.Song4_Name, LineriderResources.Song4_URL);
          playlist.Add(LineriderResources.Song5_Name, LineriderResources.Song5_URL);
          playlist.Add(LineriderResources.Song6_Name, LineriderResources.Song6_URL);
          playlist.Add(LineriderResources.Song7_Name, LineriderResources.Song7_URL);
          playlist.Add(LineriderResources.Song8_Name, LineriderResources.Song8_URL);
          playlist.Add(LineriderResources.Song9_Name, LineriderResources.Song9_URL);

          // With a null ListBox the playlist still loads, but no items exist, so none of the
          // events can be raised.
          if(player != null) {



            foreach(string key in playlist.Keys) {
              uc_Song song = new uc_Song();
              song.MouseLeftButtonDown += song_Selected;
              song.Play += song_Play;
              song.Stop += song_Stop;
              song.initValues(key, playlist[key]);
              player.Items.Add(song);
            }
          }          
      }
        #endregion

        #region event handlers
        void song_Stop(CallbackEventArgs args) {
          if(songStopSelected != null) {
            // The incoming sender is forwarded so subscribers can tell which song item was
            // stopped.
            songStopSelected(new CallbackEventArgs("songStopSelected", null, args.Sender));
          }
        }

        void song_Play(CallbackEventArgs args) {
          if(songPlaySelected != null) {
            songPlaySelected(new CallbackEventArgs("songPlaySelected", null, args.Sender));
          }
        }

        private void song_Selected(object sender, MouseButtonEventArgs e) {
          // The cast holds because this handler is only attached to uc_Song items in the
          // constructor.
          uc_Song target = (uc_Song)sender;
          if(songSelected != null) {
            songSelected(new CallbackEventArgs("songSelected", target.txtSong.Text, target));
          }
        }
        #endregion

        public string GetSong(string key) {
          string song;
          // TryGetValue leaves song null for an unknown key, so GetSong returns null instead of
          // throwing.
          playlist.TryGetValue(key, out song);
          return song;
        }

        public void Add(string name, string songUrl) {
          // A name already present is ignored and keeps its first URL; songs added here get no
          // list item, since items are only created in the constructor.
          if(!playlist.ContainsKey(name)) {
            playlist.Add(name, songUrl);
          }
        }

        public bool IsPlaying(string name) {
          if(!playlist.ContainsKey(name)) {
            throw new Exception("The song " + name + " could not be found");
          }
          return false;
        }

        public void Mute(bool isMute) {

        }

        public void Play(string name) {
          if(!playlist.ContainsKey(name)) {
            throw new Exception("The song " + name + " could not be found");
          }
        }

        public void Play(string name, float volume) {
          if(!playlist.ContainsKey(name)) {
            throw new Exception("The song " + name + " could not be found");
          }

        }
        public void Play(string name, float volume, bool blockIfPlaying) {
          if(!blockIfPlaying) {
            Play(name, volume);
          }

          if(!playlist.ContainsKey(name)) {
            throw new Exception("The song " + name + " could not be found");
          }
        }

        public void Remove(string name) {
          // Dictionary.Remove simply returns false for an unknown name; any list item for the song
          // stays in the ListBox.
          playlist.Remove(name);
        }
  }
}

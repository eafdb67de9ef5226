/*
 * Holds MediaElement sounds keyed by integer id and attaches each one to the given canvas when it
 * is added. Playback always goes through Stop then Play, so every call restarts the sound from the
 * beginning. A blocking variant leaves a sound alone while it is already playing. Mute applies to
 * every stored sound, and lookups of an unknown id throw.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.SoundSystem {
    public class SoundEffects {

        Canvas player;
        Dictionary<int, MediaElement> sounds;

        public SoundEffects(Canvas ghostCanvas) {
            player = ghostCanvas;
            sounds = new Dictionary<int, MediaElement>();
          }

        public void Add(int name, MediaElement mediaElement) {
          if(!sounds.ContainsKey(name)) {
            // AutoPlay is turned off so that attaching the element to the canvas does not start
            // it; only the Play methods do. A duplicate id is ignored and its element is never
            // attached.
            mediaElement.AutoPlay = false;
            player.Children.Add(mediaElement);
            sounds.Add(name, mediaElement);
          }
        }

        public bool IsPlaying(int name) {

          if(!sounds.ContainsKey(name)) {
            throw new Exception("The sound " + name + " could not be found");
          }

          MediaElement sound = sounds[name];

          return sound.CurrentState == MediaElementState.Playing;
        }

        public void Mute(bool isMute) {
          foreach(MediaElement sound in sounds.Values) {
            sound.IsMuted = isMute;
          }
        }

        public void Play(int name) {

          if(!sounds.ContainsKey(name)) {
            throw new Exception("The sound " + name + " could not be found");
          }

        MediaElement sound = sounds[name];

        // Calling Stop first rewinds the sound, so a sound that is already playing restarts from
        // the start.
        sound.Stop();
        sound.Play();
      }

        public void Play(int name, float volume) {
        
          if(!sounds.ContainsKey(name)) {
            throw new Exception("The sound " + name + " could not be found");
          }

        MediaElement sound = sounds[name];
        // The volume stays set on the element, so later calls to Play(name) without a volume reuse
        // it.
        sound.Volume = volume;
        sound.Stop();
        sound.Play();
      }
        public void Play(int name, float volume, bool blockIfPlaying) {
          if(!blockIfPlaying) {
            Play(name, volume);
            return;
          }

          if(!sounds.ContainsKey(name)) {
            throw new Exception("The sound " + name + " could not be found");
          }

        MediaElement sound = sounds[name];

          // While the sound is playing, both its volume and its position are left as they are.
          if(!(sound.CurrentState == MediaElementState.Playing)) {
            sound.Volume = volume;
            sound.Stop();
            sound.Play();
          }
        }

        public void Remove(int name) {
          // The indexer throws KeyNotFoundException for an unknown id before anything is removed.
          player.Children.Remove(sounds[name]);
          sounds.Remove(name);
      }
  }
}

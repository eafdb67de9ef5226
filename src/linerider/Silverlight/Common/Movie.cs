/*
 * Pairs a song with a track. streamMe and deStreamMe read and write the track's Data string, so
 * track must be set before either is called.
 */
namespace linerider.Silverlight.Common {
	public class Movie {
		private Song _song;
		public Song song {
			get { return _song; }
			set {
				_song = value;
			}
		}


		private Track _track;
		public Track track {
			get { return _track; }
			set {
				_track = value;
			}
		}

		public string streamMe() {
			return track.Data;
		}

		public void deStreamMe(string stream) {
			track.Data = stream;
		}

	}
}

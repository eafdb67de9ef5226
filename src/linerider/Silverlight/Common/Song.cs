/*
 * Describes a song by URL, album, artist, title and a duration stored as a double. Each
 * constructor sets only the values it takes.
 */
namespace linerider.Silverlight.Common {
	public class Song {
		private string _url;
		private string _album;
		private string _artist;
		private string _title;
		private double _duration;

		public string Url {
			get { return _url; }
			set { _url = value; }
		}

		public string Album {
			get { return _album; }
			set { _album = value; }
		}

		public string Artist {
			get { return _artist; }
			set { _artist = value; }
		}

		public string Title {
			get { return _title; }
			set { _title = value; }
		}

		public double Duration {
			get { return _duration; }
			set { _duration = value; }
		}

		/// <summary>
		/// Leaves the strings null and Duration at 0.
		/// </summary>
		public Song() { }

		/// <summary>
		/// Album and Artist stay null.
		/// </summary>
		public Song(string url, string title, double duration) {
			this.Url = url;
			this.Title = title;
			this.Duration = duration;
		}

		public Song(string url, string title, double duration, string album, string artist) {
			this.Url = url;
			this.Title = title;
			this.Duration = duration;
			this.Album = album;
			this.Artist = artist;
		}


	}
}

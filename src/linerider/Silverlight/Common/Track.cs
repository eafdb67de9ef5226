/*
 * Describes a track by name, description, author, file name and a Data string holding its content,
 * with a Public flag. Movie reads and writes Data. The flag starts false.
 */
namespace linerider.Silverlight.Common {
	public class Track {
		private string _Name;
		private string _Description;
		private string _Author;
		private string _Data;
		private bool _Public;

		public string Name {
			get { return _Name; }
			set { _Name = value; }
		}

		public string Description {
			get { return _Description; }
			set { _Description = value; }
		}

		public string Author {
			get { return _Author; }
			set { _Author = value; }
		}

		public string Data {
			get { return _Data; }
			set { _Data = value; }
		}

		public bool Public {
			get { return _Public; }
			set { this._Public = value; }
		}



		private string _FileName;

		public string FileName {
			get { return _FileName; }
			set { this._FileName = value; }
		}



		/// <summary>
		/// Leaves every string null.
		/// </summary>
		public Track() {
		}
	}
}

/*
 * Describes a message with a recipient, content and sender. It can also carry the sender's
 * logged-in UID and a shared movie's name and file ID. Constructors that omit these optional
 * values set them to empty strings, not null. Only the seven-argument constructor sets
 * ToDisplayName.
 */
namespace linerider.Silverlight.Common {
	public class Message {
		/// <summary>
		/// Leaves every field null.
		/// </summary>
		public Message() {
		}

		private string _todisplayname;
		private string _to;
		private string _content;
		private string _movietoshareName;
		private string _movietoshareID;
		private string _from;
		private string _loggedinasUID;

		#region Public Properties

		public string ToDisplayName {
			get { return _todisplayname; }
			set { _todisplayname = value; }
		}

		public string To {
			get { return _to; }
			set { _to = value; }
		}

		public string Content {
			get { return _content; }
			set { _content = value; }
		}

		public string MovieToShareName {
			get { return _movietoshareName; }
			set { _movietoshareName = value; }
		}

		public string MovieToShareFileID {
			get { return _movietoshareID; }
			set { _movietoshareID = value; }
		}

		public string From {
			get { return _from; }
			set { _from = value; }
		}

		public string LoggedInAsUID {
			get { return _loggedinasUID; }
			set { _loggedinasUID = value; }
		}
		#endregion

		/// <summary>
		/// LoggedInAsUID and both movie values become empty strings; ToDisplayName stays null.
		/// </summary>
		public Message(string to, string msg, string from) {
			To = to;
			Content = msg;
			From = from;
			LoggedInAsUID = "";
			MovieToShareFileID = "";
			MovieToShareName = "";

		}

		public Message(string to, string msg, string from, string loggedinasuid) {
			To = to;
			Content = msg;
			From = from;
			LoggedInAsUID = loggedinasuid;
			MovieToShareFileID = "";
			MovieToShareName = "";
		}

		/// <summary>
		/// In the parameter list the movie name comes before its ID.
		/// </summary>
		public Message(string to, string msg, string from, string loggedinasuid, string moviename, string movieid) {
			To = to;
			Content = msg;
			From = from;
			LoggedInAsUID = loggedinasuid;
			MovieToShareFileID = movieid;
			MovieToShareName = moviename;
		}

		/// <summary>
		/// The only constructor that sets ToDisplayName.
		/// </summary>
		public Message(string to, string msg, string from, string loggedinasuid, string moviename, string movieid, string todisplayname) {
			ToDisplayName = todisplayname;
			To = to;
			Content = msg;
			From = from;
			LoggedInAsUID = loggedinasuid;
			MovieToShareFileID = movieid;
			MovieToShareName = moviename;
		}


	}
}

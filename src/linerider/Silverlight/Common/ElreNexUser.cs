/*
 * Holds a user's ID, password, session ID and unique ID as plain settable strings with no checks.
 * Every value starts null until it is set.
 */
namespace linerider.Silverlight.Common {
	public class ElreNexUser {
		private string _userID;
		private string _password;
		private string _sessionID;
		private string _uniqueID;

		public string userID {
			get { return _userID; }
			set { _userID = value; }
		}

		public string password {
			get { return _password; }
			set { _password = value; }
		}

		public string SessionId {
			get { return _sessionID; }
			set { _sessionID = value; }
		}

		public string UniqueId {
			get { return this._uniqueID; }
			set { this._uniqueID = value; }
		}
	}
}

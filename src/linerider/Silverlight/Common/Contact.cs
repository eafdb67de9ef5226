/*
 * Holds a contact's display name, ID, presence, personal message, presence URL and sort key as
 * settable strings. Each constructor fills the leading values and sets PresenceUrl to an empty
 * string. Contacts order by UID alone.
 */
using System;

namespace linerider.Silverlight.Common {
	public class Contact : IComparable {
		/// <summary>
		/// Leaves every field null, including PresenceUrl.
		/// </summary>
		public Contact() {
		}

		private string _DisplayName;
		private string _uid;
		private string _Presence;
		private string _PersonalMessage;
		private string _PresenceUrl;
		private string _PresenceSort;

		#region Public Properties

		public string DisplayName {
			get { return _DisplayName; }
			set { _DisplayName = value; }
		}


		public string UID {
			get { return _uid; }
			set { _uid = value; }
		}


		public string Presence {
			get { return _Presence; }
			set { _Presence = value; }
		}

		public string PersonalMessage {
			get { return _PersonalMessage; }
			set { _PersonalMessage = value; }
		}

		public string PresenceUrl {
			get { return _PresenceUrl; }
			set { _PresenceUrl = value; }
		}

		public string PresenceSort {
			get { return _PresenceSort; }
			set { _PresenceSort = value; }
		}


		#endregion

		/// <summary>
		/// PersonalMessage and PresenceSort stay null here.
		/// </summary>
		public Contact(string displayname, string uid, string presence) {
			DisplayName = displayname;
			UID = uid;
			Presence = presence;
			PresenceUrl = "";

		}

		public Contact(string displayname, string uid, string presence, string personalmessage) {
			DisplayName = displayname;
			UID = uid;
			Presence = presence;
			PresenceUrl = "";
			this.PersonalMessage = personalmessage;
		}

		public Contact(string displayname, string uid, string presence, string personalmessage, string presencesort) {
			DisplayName = displayname;
			UID = uid;
			Presence = presence;
			PresenceUrl = "";
			PersonalMessage = personalmessage;
			PresenceSort = presencesort;
		}
		#region IComparable Members

		/// <summary>
		/// obj is cast directly, so a non-Contact argument throws InvalidCastException. The
		/// comparison is culture-sensitive on UID. A null argument compares UID with null, which
		/// places this contact after it. A null UID on this contact throws.
		/// </summary>
		public int CompareTo(object obj) {
			Contact tmpContact = (Contact)obj;
			return UID.CompareTo(tmpContact != null ? tmpContact.UID : null);
		}

		#endregion

	}
}

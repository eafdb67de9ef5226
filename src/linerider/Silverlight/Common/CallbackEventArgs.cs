/*
 * Event data with an action string, a value string and an optional object. The two-argument
 * constructor leaves Sender null, and callers may pass any payload in that slot.
 */
using System;

namespace linerider.Silverlight.Common {
	public class CallbackEventArgs : EventArgs {
		private string _action;
		private string _value;
		private object _sender;

		public string Action {
			get { return _action; }
		}

		public string Value {
			get { return _value; }
		}

		public object Sender {
			get { return _sender; }
		}

		public CallbackEventArgs(string Action, string Value, object sender) {
			_action = Action;
			_value = Value;
			_sender = sender;
		}

		public CallbackEventArgs(string Action, string Value) {
			_action = Action;
			_value = Value;
		}
	}
}

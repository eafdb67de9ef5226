/*
 * Binding converter that turns a presence string into a relative icon path. Parentheses are
 * stripped, so "(Away)" gives ../assets/icons/icoMsgAway.jpg. A null value throws. Converting back
 * returns the value's string form.
 */
using System;
using System.Windows.Data;

namespace linerider.Silverlight.Common {
	public class PresenceToImageConverter : IValueConverter {

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			string tmpState = (string)value;
			return ("../assets/icons/icoMsg" + tmpState.Replace("(", "").Replace(")", "") + ".jpg");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			return value.ToString();
		}

		#endregion
	}
}

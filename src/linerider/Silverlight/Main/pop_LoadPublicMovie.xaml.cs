/*
 * Popup that reports to its host by raising hostContainerCallback with action "clicked". Clicking
 * the close canvas sends closePopup. OK restarts the sbLoading storyboard, and when it completes,
 * CloudLoadTrack is sent with movieID in the object slot. The completion handler is attached in
 * LayoutRoot_Loaded, so the request depends on Loaded having fired first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using linerider.Silverlight.Common;
namespace linerider.Silverlight.Main {
	public partial class pop_LoadPublicMovie : UserControl, IPopup {
		/// <summary>
		/// Set by the host before OK is clicked. It is sent as an empty string if never set.
		/// </summary>
		public string movieID = "";

		public pop_LoadPublicMovie() {
			InitializeComponent();
		}

		#region IPopup Members

		public event CallbackDelegate hostContainerCallback;

		#endregion

		private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "closePopup", null));
			}
		}

		private void butOK_Click(object sender, RoutedEventArgs e) {
			// Stopping first lets a repeated click restart the animation from the beginning.
			sbLoading.Stop();
			sbLoading.Begin();
		}

		private void LayoutRoot_Loaded(object sender, RoutedEventArgs e) {
			sbLoading.Completed += new EventHandler(sbLoading_Completed);
		}

		private void sbLoading_Completed(object sender, EventArgs e) {
			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "CloudLoadTrack", movieID));
			}
		}


	}
}

/*
 * Popup for saving, loading and deleting tracks, which talks to its host through
 * hostContainerCallback. initValues must be called to attach the storyboard handler and request
 * the track list with CloudLoadTracks. Save and Load record a state, show the waiting canvas and
 * restart sbGameSaving. When the storyboard completes, state decides what is sent to the host: a
 * Track built from the name box and Public checkbox, or the selected movie ID. Delete shows a
 * confirmation, and Yes sends CloudDeleteTrack with the selected ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main {
	public partial class pop_ShareMovie : UserControl, IPopup {
		public event CallbackDelegate hostContainerCallback;

		/// <summary>
		/// Empty until Save or Load sets it to "saving" or "loading". Until then, storyboard
		/// completion sends nothing.
		/// </summary>
		private string state = "";

		public pop_ShareMovie() {
			InitializeComponent();
		}

		#region IPopup Members

		/// <summary>
		/// Each call adds another Completed handler, so calling twice makes each completion send
		/// its request twice.
		/// </summary>
		public void initValues() {
			sbGameSaving.Completed += new EventHandler(sbGameSaving_Completed);

			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "CloudLoadTracks", null));
			}
		}

		#endregion
		/// <summary>
		/// OK and Cancel both only ask the host to close.
		/// </summary>
		private void butOK_Click(object sender, RoutedEventArgs e) {
			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "closePopup", null));
			}
		}

		private void butCancel_Click(object sender, RoutedEventArgs e) {
			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "closePopup", null));
			}
		}

		private void butSave_Click(object sender, RoutedEventArgs e) {
			state = "saving";
			txtLoading.Text = "Please wait as we save your game...";
			canSaving.Visibility = Visibility.Visible;
			sbGameSaving.Stop();
			sbGameSaving.Begin();
		}

		private void butLoad_Click(object sender, RoutedEventArgs e) {
			state = "loading";
			txtLoading.Text = "Please wait as we load your game...";
			canSaving.Visibility = Visibility.Visible;
			sbGameSaving.Stop();
			sbGameSaving.Begin();
		}

		private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "closePopup", null));
			}
		}

		private void sbGameSaving_Completed(object sender, EventArgs e) {
			if (state == "saving") {
				Track trck = new Track();
				trck.Name = txtMovieName.Text;
				// IsChecked is nullable, and Value needs it to be true or false.
				trck.Public = chkPublic.IsChecked.Value;

				if (hostContainerCallback != null) {
					hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "CloudRequestToSaveTrack", trck));
				}
			} else if (state == "loading") {
				// An empty ID is sent when nothing is selected. Each selected item must be a
				// TextBlock whose Tag holds the ID, or the cast throws.
				string movieID = "";
				if (lbMovies.SelectedItem != null) {
					movieID = (string)((TextBlock)lbMovies.SelectedItem).Tag;
				}

				if (hostContainerCallback != null) {
					hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "CloudLoadTrack", movieID));
				}
			}
		}

		private void butDelete_Click(object sender, RoutedEventArgs e) {
			canVerifyDeletion.Visibility = Visibility.Visible;

			sbConfirmDeletion.Stop();
			sbConfirmDeletion.Begin();
		}

		/// <summary>
		/// The confirmation is hidden before the request is sent, and the same selection rule
		/// applies.
		/// </summary>
		private void butConfirmYes_Click(object sender, RoutedEventArgs e) {
			canVerifyDeletion.Visibility = Visibility.Collapsed;

			string movieID = "";
			if (lbMovies.SelectedItem != null) {
				movieID = (string)((TextBlock)lbMovies.SelectedItem).Tag;
			}

			if (hostContainerCallback != null) {
				hostContainerCallback.Invoke(new CallbackEventArgs("clicked", "CloudDeleteTrack", movieID));
			}
		}

		/// <summary>
		/// Declining only hides the confirmation and sends nothing.
		/// </summary>
		private void butConfirmNo_Click(object sender, RoutedEventArgs e) {
			canVerifyDeletion.Visibility = Visibility.Collapsed;
		}
	}
}

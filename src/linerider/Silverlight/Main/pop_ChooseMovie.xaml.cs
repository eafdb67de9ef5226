/*
 * A popup for picking a saved movie that talks to its host only through one callback. The init
 * methods ask the host to load track lists. OK sends the chosen item's name and id joined by '^',
 * while Cancel or the close area sends a not-chosen message. No call is made when no handler is
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using LineRiderSL;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class pop_ChooseMovie : UserControl, IPopup
    {
        private event CallbackDelegate callback;
        /// <summary>
        /// Only add and remove are exposed, so hosts can subscribe while only this control can
        /// raise callback.
        /// </summary>
        public event CallbackDelegate hostContainerCallback
        {
            add { callback += value; }
            remove { callback -= value; }
        }

        public pop_ChooseMovie()
        {
            InitializeComponent();
        }

        public void initValues()
        {
            if (callback != null)
                callback(new CallbackEventArgs("clicked", "CloudLoadTracksForChooseScreen", null));
        }

        public void initValues2()
        {
            if (callback != null)
                callback(new CallbackEventArgs("clicked", "CloudLoadTracksForChooseScreen2", null));
        }

        private void butOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each list item is expected to be a TextBlock whose Text is the name and whose
                // Tag is the movie id.
                string trackName = (lbMovies.SelectedItem as TextBlock).Text;
                // With nothing selected, SelectedItem is null and this throws; a non-string Tag
                // throws InvalidCastException. The empty catch below then swallows it, so the
                // click does nothing.
                string movieID = (string)((TextBlock)(lbMovies.SelectedItem)).Tag;
                if (callback != null)
                    callback(new CallbackEventArgs("clicked", "movieChosenToShareWithMSN", trackName + "^" + movieID));

            }
            catch (Exception)
            {
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            if (callback != null)
                callback(new CallbackEventArgs("clicked", "movieNotChosenToShareWithMSN", null));
        }

        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing the popup sends the same message as Cancel.
            if (callback != null)
                callback(new CallbackEventArgs("clicked", "movieNotChosenToShareWithMSN", null));
        }
    }
}

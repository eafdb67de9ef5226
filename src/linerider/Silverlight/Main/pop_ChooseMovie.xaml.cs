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
        /// <summary>
        /// Host callback; every action goes through it and is dropped when nothing is subscribed.
        /// </summary>
        private event CallbackDelegate cf;
        public event CallbackDelegate hostContainerCallback
        {
            add { cf += value; }
            remove { cf -= value; }
        }

        public pop_ChooseMovie()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks the host to fill the list for the choose screen; initValues2 sends the second
        /// request name.
        /// </summary>
        public void initValues()
        {
            if (cf != null)
                cf(new CallbackEventArgs("clicked", "CloudLoadTracksForChooseScreen", null));
        }

        public void initValues2()
        {
            if (cf != null)
                cf(new CallbackEventArgs("clicked", "CloudLoadTracksForChooseScreen2", null));
        }

        private void butOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each list item is expected to be a TextBlock whose Text is the name and whose
                // Tag is the address string.
                string trackName = (lbMovies.SelectedItem as TextBlock).Text;
                string trackURL = (string)((TextBlock)(lbMovies.SelectedItem)).Tag;
                if (cf != null)
                    cf(new CallbackEventArgs("clicked", "movieChosenToShareWithMSN", trackName + "^" + trackURL));

            }
            catch (Exception)
            {
            }
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            if (cf != null)
                cf(new CallbackEventArgs("clicked", "movieNotChosenToShareWithMSN", null));
        }

        /// <summary>
        /// Closing the dialog sends the same message as Cancel.
        /// </summary>
        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cf != null)
                cf(new CallbackEventArgs("clicked", "movieNotChosenToShareWithMSN", null));
        }
    }
}

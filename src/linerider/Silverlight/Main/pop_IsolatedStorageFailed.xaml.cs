/*
 * A popup that only reports back to its host. The yes button, the no button and the close area
 * each raise hostContainerCallback with the same "clicked"/"closePopup" arguments, so the host
 * cannot tell which one was used. If no host has subscribed, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class pop_IsolatedStorageFailed : UserControl, IPopup
    {
        /// <summary>
        /// Subscribed by the hosting container. Every handler checks it for null before raising it.
        /// </summary>
        public event CallbackDelegate hostContainerCallback;

        public pop_IsolatedStorageFailed()
        {
            InitializeComponent();
        }

        private void butYes_Click(object sender, RoutedEventArgs e)
        {
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }

        private void butNo_Click(object sender, RoutedEventArgs e)
        {
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }

        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.hostContainerCallback != null)
            {
                this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }
    }
}

/*
 * Popup that restarts its sbScroll storyboard when it loads or when its image is clicked, and that
 * asks its host to close it through hostContainerCallback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class pop_Information : UserControl, IPopup
    {
        #region Delegates

        /// <summary>
        /// Raised toward the hosting container and stays null until the host subscribes, so every
        /// raise checks it first.
        /// </summary>
        public event CallbackDelegate hostContainerCallback;

        #endregion

        #region Constructors

        public pop_Information()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Stopping first makes Begin replay the storyboard from its start.
            sbScroll.Stop();
            sbScroll.Begin();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sbScroll.Stop();
            sbScroll.Begin();
        }

        #endregion

        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (hostContainerCallback != null)
            {
                // Sends the closePopup action with no payload.
                hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }


    }
}

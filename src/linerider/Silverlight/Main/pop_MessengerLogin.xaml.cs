/*
 * Shows a popup whose only handled interaction is an image click, which asks the host container to
 * close the popup through the callback registered via hostContainerCallback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;

using linerider.Silverlight.Common;
using linerider.Silverlight.Net;

namespace linerider.Silverlight.Main
{
    public partial class pop_MessengerLogin : UserControl, IPopup
    {
      private CallbackDelegate callback;

      public pop_MessengerLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The explicit add and remove store subscribers in the private callback field, which the
        /// click handler then invokes directly.
        /// </summary>
        public event CallbackDelegate hostContainerCallback
       {
         add
         {
           callback += value;
         }
         remove
         {
           callback -= value;
         }
       }

   
      /// <summary>
      /// With no subscriber the click does nothing; otherwise every subscriber receives a
      /// "clicked"/"closePopup" request with no payload.
      /// </summary>
      private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
        if (callback != null)
        {
          callback(new CallbackEventArgs("clicked", "closePopup", null));
        }
      }
    
    }
}

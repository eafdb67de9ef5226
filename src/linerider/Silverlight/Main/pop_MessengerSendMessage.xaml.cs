using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class pop_MessengerSendMessage : UserControl, IPopup
    {
        public event CallbackDelegate hostContainerCallback;

        /// <summary>
        /// The same Message travels to the choose-movie popup and back, so the text typed before
        /// attaching a movie is kept in its Content.
        /// </summary>
        private Message message;

        public pop_MessengerSendMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called before the host subscribes, so nothing is raised here. m may be null: the popup
        /// then starts with an empty message.
        /// </summary>
        public void initValues(Message m)
        {
            message = m;
            if (message == null)
                message = new Message("", "", "", "", "", "", "");
            txtTo.Text = "To: " + message.ToDisplayName;
            txtMessage.Text = message.Content;
            if (message.MovieToShareName.Length > 0)
                txtMovie.Text = "Movie: " + message.MovieToShareName;
        }

        /// <summary>
        /// The host closes the popup after either reply, showing the error text in its feedback
        /// line.
        /// </summary>
        private void butSend_Click(object sender, RoutedEventArgs e)
        {
            if (hostContainerCallback != null)
            {
                if (txtMessage.Text.Trim().Length == 0)
                    hostContainerCallback(new CallbackEventArgs("clicked", "sendMessengerMessageError", "The message was not sent: it was empty."));
                else
                {
                    message.Content = txtMessage.Text;
                    hostContainerCallback(new CallbackEventArgs("clicked", "sendMessengerMessage", message));
                }
            }
        }

        /// <summary>
        /// The host replaces this popup with the choose-movie popup and reopens a new one with
        /// this Message, its movie fields filled in.
        /// </summary>
        private void butAttachMovie_Click(object sender, RoutedEventArgs e)
        {
            message.Content = txtMessage.Text;
            if (hostContainerCallback != null)
                hostContainerCallback(new CallbackEventArgs("clicked", "showChooseMoviePopup", message));
        }

        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (hostContainerCallback != null)
                hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
        }
    }
}

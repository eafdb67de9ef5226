/*
 * Shows one contact, with its display name, UID, a presence icon and a personal message, and
 * raises ContactSelected with that contact when its chat element is pressed. The two comparers
 * order contacts by PresenceSort and by DisplayName for sorting lists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using linerider.Silverlight.Common;
using System.Windows.Media.Imaging;

namespace linerider.Silverlight.Main
{
    public class CompareByPresenceSort : System.Collections.Generic.IComparer<Contact>
    {
        public CompareByPresenceSort()
        {
        }

        public int Compare(Contact x, Contact y)
        {
            return x.PresenceSort.CompareTo(y.PresenceSort);
        }
    }

    public class CompareByName : System.Collections.Generic.IComparer<Contact>
    {
        public CompareByName()
        {
        }

        public int Compare(Contact x, Contact y)
        {
            return x.DisplayName.CompareTo(y.DisplayName);
        }
    }



    public partial class uc_Contact : UserControl
    {
        public event CallbackDelegate ContactSelected;
        Contact _contact;
        public Contact contact { get { return _contact; } set { _contact = value; } }

        public uc_Contact()
        {
            InitializeComponent();
        }

        public void initValues(Contact contact)
        {
            this.contact = contact;
            // An empty display name leaves whatever text the XAML gives txtDisplayName.
            if (contact.DisplayName.Length > 0)
                txtDisplayName.Text = contact.DisplayName;
            txtName.Text = contact.UID;
            imgIcon.Source = presenceToImage(contact.Presence);
            txtPersonalMessage.Text = contact.PersonalMessage;
        }

        void pthChat_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ContactSelected != null)
            {
                // The UID goes as the event id and the whole Contact as its payload.
                ContactSelected(new CallbackEventArgs("ContactSelected", contact.UID, contact));
            }
        }

        BitmapImage presenceToImage(string presence)
        {
            // Parentheses are removed from the presence text, so "(Away)" loads
            // "../assets/icons/icoMsgAway.png".
            string url = "../assets/icons/icoMsg"+presence.Replace("(","").Replace(")","")+".png";
            return new BitmapImage(new Uri(url, UriKind.Relative));
        }
    }
}

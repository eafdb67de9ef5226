/*
 * Runs the right-hand toolbar: icon clicks, messenger sign-in state, a contact list and a stack of
 * incoming messages. The host pushes data in through AddContact, UpdateContact, AddMessage and the
 * login methods. Icon clicks, repeated clicks on a contact and reply clicks leave through the
 * toolbarIconClicked event as "clicked" callbacks. Contacts live in AllContacts and are copied
 * into lbFriends as uc_Contact items on each rebuild. Hovering a wired element hides the game
 * cursor through the current State_Game, and leaving shows it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using linerider.Silverlight.Common;
using PelvoMex;
using LineRiderSL;
using System.Collections.Generic;


namespace linerider.Silverlight.Main
{
    public partial class ec_toolbarRight : UserControl
    {
        #region declarations
        /// <summary>
        /// Number of AddContact calls since the last sign-out or failed login, shown as the "N
        /// friends" label.
        /// </summary>
        private int _contacts = 0;

        /// <summary>
        /// True while the contact panel is slid open; showHideContacts flips it and
        /// successfullyLoggedIn resets it to closed.
        /// </summary>
        private bool isShowingContacts = false;
        private bool isShowingMessages = false;
        private bool isLoggedIn = false;
        private string loggedInUID = "";
        /// <summary>
        /// UID of the contact clicked last; a second click on the same UID opens the send popup,
        /// and the value is then cleared.
        /// </summary>
        private string previouslySelectedContact = "";
        /// <summary>
        /// When false, list rebuilds show only contacts whose PresenceSort is "1".
        /// </summary>
        private bool showALL = true;

        private List<Contact> _AllContacts;
        /// <summary>
        /// Created on first access, so callers never see null; failedLogIn and logOut clear it
        /// rather than replace it.
        /// </summary>
        public List<Contact> AllContacts
        {
            get
            {
                if (_AllContacts == null) { _AllContacts = new List<Contact>(); }
                return _AllContacts;
            }
        }


        /// <summary>
        /// Suffix for message item names; it only grows, so each "msg" name added to spMessages is
        /// distinct and the remove handler can find its item by name.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Replaced in initSB. It carries no animations; each Completed applies one easing step in
        /// sb_Completed, which restarts it.
        /// </summary>
        Storyboard sb = new Storyboard();
        /// <summary>
        /// Counts easing steps since the last restart; sb_Completed stops restarting once it
        /// reaches 40, and every action that moves the message panel resets it to 0.
        /// </summary>
        int kill = 0;

        /// <summary>
        /// Extra scroll distance in pixels added to the resting Top of the messages panel, changed
        /// in steps of 100 by the scroll buttons and kept within the range that moves the panel.
        /// </summary>
        double offset;

        double topTarget = 0;
        #endregion

        public event CallbackDelegate toolbarIconClicked;

        string tester = "";
        #region main methods

        bool isCollapsed = false;

        public ec_toolbarRight()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Sets each icon's Tag to the id toolbarIcon_Clicked sends, wires click and hover
        /// handlers, and starts the message easing loop; run it once after construction, since it
        /// adds handlers and a resource each time.
        /// </summary>
        public void initTemplate()
        {
            imgHelp.Tag              = "ChooseHelp";
            imgInformation.Tag       = "ChooseInformation";
            imgMessenger.Tag         = "ChooseMessengerLogin";

            imgHelp.MouseLeftButtonUp         += toolbarIcon_Clicked;
            imgInformation.MouseLeftButtonUp  += toolbarIcon_Clicked;
            imgMessenger.MouseLeftButtonUp    += toolbarIcon_Clicked;

            recFriendsOnline.MouseLeftButtonUp += showHideContacts;


            imgHelp.MouseEnter += toolbarIcon_Enter;
            imgHelp.MouseLeave += toolbarIcon_Leave;

            imgInformation.MouseEnter += toolbarIcon_Enter;
            imgInformation.MouseLeave += toolbarIcon_Leave;

            imgMessenger.MouseEnter += toolbarIcon_Enter;
            imgMessenger.MouseLeave += toolbarIcon_Leave;

            recFriendsOnline.MouseEnter += toolbarIcon_Enter;
            recFriendsOnline.MouseLeave += toolbarIcon_Leave;

            imgBkg.MouseEnter += toolbarIcon_Enter;
            imgBkg.MouseLeave += toolbarIcon_Leave;

            imgMessenger_off.MouseEnter += toolbarIcon_Enter;
            imgMessenger_off.MouseLeave += toolbarIcon_Leave;

            lblSignInMessage.MouseEnter += toolbarIcon_Enter;
            lblSignInMessage.MouseLeave += toolbarIcon_Leave;

            msgFooterBar.MouseEnter += toolbarIcon_Enter;
            msgFooterBar.MouseLeave += toolbarIcon_Leave;

            
            sbSlideContacts.Completed += sbSlideContacts_Completed;

            initSB();
        }

        private void sbSlideContacts_Completed(object sender, EventArgs e)
        {
            
        }


       
        #endregion
        //---------------------------------------
        #region toolbar icon methods
        private void toolbarIcon_Enter(object sender, MouseEventArgs e)
        {
           ((State_Game)GameInfo.Get().stateManager.currentStateObject).screenGame.CursorShow(false,e);
        
        }

        /// <summary>
        /// Both hover handlers cast the current state to State_Game, so they expect the game state
        /// to be active; entering hides the game cursor over the toolbar and leaving shows it
        /// again.
        /// </summary>
        private void toolbarIcon_Leave(object sender, MouseEventArgs e)
        {
            ((State_Game)GameInfo.Get().stateManager.currentStateObject).screenGame.CursorShow(true, e);
                      
        }
        private void toolbarIcon_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Tag is one of the ids set in initTemplate, e.g. clicking imgHelp sends Value
            // "ChooseHelp" with a null Sender; the Image cast holds for the three icons wired to
            // this handler.
            string id = (sender as Image).Tag.ToString();
            if (toolbarIconClicked != null) { toolbarIconClicked(new CallbackEventArgs("clicked", id, null)); }
                
            
            
        }
        #endregion

        //---------------------------------------
        #region contact methods
        public void AddContact(string msg)
        {
            // Field layout, matching UpdateContact: 0 display name, 1 presence, 2 UID, 3 personal
            // message, 5 PresenceSort; field 4 is not read. Each call adds a new entry and bumps
            // the count, even for a UID already in the list, and the visible list is not rebuilt
            // here.
            _contacts++;
            lblFriendsOnlineMessage.Text = _contacts.ToString() + " friends";
            string[] _split = msg.Split("|".ToCharArray());

            // Only six or more fields fill PresenceSort; four or five fill the personal message
            // alone.
            if (_split.Length >= 6)
            {
                // An empty display name falls back to the UID, e.g. "|online|u7|hi||1" is added
                // with name "u7"; this fallback applies only in the six-field branch.
                if (_split[0].Length == 0) AllContacts.Add(new Contact(_split[2], _split[2], _split[1], _split[3], _split[5]));
                else AllContacts.Add(new Contact(_split[0], _split[2], _split[1], _split[3], _split[5]));
            }
            else if (_split.Length >= 4) AllContacts.Add(new Contact(_split[0], _split[2], _split[1], _split[3]));

            else AllContacts.Add(new Contact(_split[0], _split[2], _split[1]));

        }

        public void UpdateContact(string msg)
        {
            // Updates in place every contact whose UID equals field 2, falling back to the UID for
            // an empty name; an unmatched UID changes nothing.
            string[] _split = msg.Split("|".ToCharArray());
            for (int i = 0; i < AllContacts.Count; i++)
            {
                if (AllContacts[i].UID == _split[2])
                {
                    if (_split[0].Length > 0) AllContacts[i].DisplayName = _split[0];
                    else AllContacts[i].DisplayName = _split[2];
                    AllContacts[i].Presence = _split[1];
                    // Shorter messages leave the stored PersonalMessage or PresenceSort as they
                    // were.
                    if (_split.Length >= 6)
                    {
                        AllContacts[i].PersonalMessage = _split[3];
                        AllContacts[i].PresenceSort = _split[5];

                    }
                    else if (_split.Length >= 4) AllContacts[i].PersonalMessage = _split[3];

                    // Only the matching list item is refreshed; the list is not re-sorted, so a
                    // presence change keeps its place until the next initContactList.
                    updateContactListItem(AllContacts[i]);
                }
            }
        }

        private void showHideContacts(object sender, MouseButtonEventArgs e)
        {

            // Opening rebuilds and re-sorts the list before focusing it; closing only slides the
            // panel away.
            isShowingContacts = !isShowingContacts;
            if (isShowingContacts)
            {
                slideContactsUp(false);
                initContactList();
                lbFriends.Focus();
            }
            else
            {

                slideContactsUp(true);
            }
        }


        private void initContactList()
        {
            


            //sort the list by Presence then alphabetical..
            CompareByName namer;
            CompareByPresenceSort preser;
            try
            {
                namer = new CompareByName();
                preser = new CompareByPresenceSort();

                // After this sort the loop below takes the first "2" entry as the boundary, and
                // each side is then ordered by name, so the presence grouping is kept.
                AllContacts.Sort(preser);

                int end = AllContacts.Count;
                for (int i = 0; i< AllContacts.Count; i++)
                {
                    // Finds the first contact with PresenceSort "2". Example: if it sits at index
                    // 3, contacts 0 to 2 are name-sorted as one range and 3 to the end as the
                    // other. With no "2" entry the whole list is the first range.
                    if (AllContacts[i].PresenceSort == "2")
                    {
                        end = i;
                        break;
                    }
                    
                }
                

                AllContacts.Sort(0, end, namer);
                AllContacts.Sort(end, AllContacts.Count - end, namer);//sort the "offline" list.
            }
            catch (Exception)
            {
                // If either sort throws, the list is ordered by name alone; a failure there too
                // leaves the order as it is.
                try
                {
                    namer = new CompareByName();
                    AllContacts.Sort(namer);
                }
                catch (Exception) { }
            }


            //populate the list
            try
            {
                // Rebuilds from scratch: every shown item is a new uc_Contact made from
                // AllContacts and wired to ContactClicked.
                if (lbFriends.Items.Count > 0) lbFriends.Items.Clear();
                
                foreach (Contact container in AllContacts)
                {
                    if (showALL)
                    {
                        uc_Contact cc = new uc_Contact();
                        cc.initValues(container);
                        cc.MouseLeftButtonUp += ContactClicked;
                        lbFriends.Items.Add(cc);
                    }
                    else
                    {
                        if (container.PresenceSort == "1")
                        {
                            uc_Contact cc = new uc_Contact();
                            cc.initValues(container);
                            cc.MouseLeftButtonUp += ContactClicked;
                            lbFriends.Items.Add(cc);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private void showHideOnline()
        {
            if (showALL)
            {
                showALL = false;
            }
            else
            {
                showALL = true;
            }
            // Flips the online-only filter and rebuilds, which also re-sorts the list.
            initContactList();
        }
        private void updateContactListItem(Contact contact)
        {
            try
            {
                // Matching items are refreshed from the same Contact object; any exception ends
                // the loop silently, and the list is focused either way.
                foreach (uc_Contact item in lbFriends.Items)
                {
                    if (item.contact.UID == contact.UID)
                    {
                        item.initValues(contact);

                    }
                }
            }
            catch { }
            lbFriends.Focus();
        }

        private void ContactClicked(object sender, MouseButtonEventArgs e)
        {
            //first click will select the Contact in the List
            //second click will send the selected user details back to show the message popup
            uc_Contact cc = (uc_Contact)sender;
            string UID = cc.contact.UID;

            // Two clicks in a row on the same contact act as a double click; clicking another
            // contact in between just moves the selection.
            if (previouslySelectedContact == UID)
            {
                string action =  "showMsgSendMsgPopup";
                // The Message carries the contact UID, the signed-in UID from successfullyLoggedIn
                // and the contact's display name, and is sent as the callback's Sender.
                Message m = new Message(UID,"",loggedInUID,"","","",cc.contact.DisplayName);
                if (toolbarIconClicked != null) { toolbarIconClicked(new CallbackEventArgs("clicked", action, m)); }
                previouslySelectedContact = "";
                // isShowingContacts is true here because the list was open, so this call toggles
                // it off and slides the panel away.
                showHideContacts(sender, e);
            }
            else
            {
                previouslySelectedContact = UID;
            }
           
      
        }


        private void butOnlineOnly_Click(object sender, RoutedEventArgs e)
        {
            showHideOnline();
        }
       #endregion

        //---------------------------------------
        //MESSENGER LOGIN LOGOUT
        #region Messenger Login Logout

        public void successfullyLoggedIn(string msg)
        {
            // The login text doubles as the signed-in UID used by ContactClicked, e.g. "bob" shows
            // "Hi bob". The contact panel is reset to closed so the next click on recFriendsOnline
            // opens it.
            imgMessenger_off.Visibility     = System.Windows.Visibility.Collapsed;
            lblSignInMessage.Visibility     = System.Windows.Visibility.Collapsed;
            canLoggedIn.Visibility          = System.Windows.Visibility.Visible;
            lblWelcomeMessage.Text = "Hi " +msg;
            isLoggedIn = true;
            loggedInUID = msg;

            isShowingContacts = false;
            slideContactsUp(true);
        }
        public void failedLogIn()
        {
            // Returns to the signed-out look and forgets contacts; lbFriends keeps its items until
            // the next rebuild.
            imgMessenger_off.Visibility = System.Windows.Visibility.Visible;
            lblSignInMessage.Visibility = System.Windows.Visibility.Visible;
            canLoggedIn.Visibility      = System.Windows.Visibility.Collapsed;
            lblWelcomeMessage.Text      = "";
            _contacts = 0;
            AllContacts.Clear();
        }
        public void logOut()
        {
            // Same reset as failedLogIn, plus hiding and emptying the message stack.
            imgMessenger_off.Visibility = System.Windows.Visibility.Visible;
            lblSignInMessage.Visibility = System.Windows.Visibility.Visible;
            canLoggedIn.Visibility      = System.Windows.Visibility.Collapsed;
            lblWelcomeMessage.Text      = "";
            _contacts = 0;
            AllContacts.Clear();
            closeMessages();
        }
        #endregion


        //MESSENGER
        //---------------------------------------
        #region add Messages
        public void AddMessage(Message msg)
        {



            // The first message after closeMessages shows the message canvas again.
            if (!isShowingMessages)
            {
                isShowingMessages = true;
                canMessages.Visibility = System.Windows.Visibility.Visible;
            }

            // Older messages are dimmed to half opacity, or hidden when the stack is collapsed, so
            // the new one stands out.
            foreach (UIElement itc in spMessages.Children)
            {
                if (isCollapsed)
                {
                    itc.Visibility = System.Windows.Visibility.Collapsed;
                  
                    
                }
                else
                {
                    itc.Opacity = 0.5;
                }
                
            }


            uc_MessageItem itemMessage = new uc_MessageItem();
            // The item name and the remove button Tag share one string, which is how
            // btnRemove_MouseLeftButtonUp finds the item.
            itemMessage.Name = "msg" + count.ToString();

            itemMessage.btnRemove.Tag = "msg" + count.ToString();
            count++;
            itemMessage.initValues(msg);

            itemMessage.imgReply.MouseLeftButtonUp += replyBack;
            itemMessage.btnRemove.MouseLeftButtonUp += btnRemove_MouseLeftButtonUp;

            itemMessage.MouseEnter += toolbarIcon_Enter;
            itemMessage.MouseLeave += toolbarIcon_Leave;

            spMessages.Children.Add(itemMessage);

            // Zero offset and a fresh step count let the easing loop bring the panel back to its
            // resting position; the try keeps a storyboard failure from blocking the add.
            offset = 0;
            kill = 0;
            try
            {
                sb.Stop();
                sb.Begin();
            }
            catch { }

            lblMessagesInQueue.Text = spMessages.Children.Count.ToString();
        }
        private void btnRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // The remove button is a Canvas whose Tag holds the item name set in AddMessage; a
            // name no longer found is ignored.
            string msgName = (sender as Canvas).Tag.ToString();

            uc_MessageItem messageToDelete = spMessages.FindName(msgName) as uc_MessageItem;

            if (messageToDelete != null)
            {
                spMessages.Children.Remove(messageToDelete);
            }

            lblMessagesInQueue.Text = spMessages.Children.Count.ToString();
            

            // Restarts easing with zero offset so the stack re-settles after it shrinks.
            offset = 0;
            kill = 0;
            sb.Stop();
            sb.Begin();
        }
        private void replyBack(object sender, MouseButtonEventArgs e)
        {
            // Sends the reply image's Tag, "from|display name" as uc_MessageItem.initValues sets it,
            // as the Sender.
            if (toolbarIconClicked != null) { toolbarIconClicked(new CallbackEventArgs("clicked", "showMsgSendMsgPopupFromReply", (sender as Image).Tag)); }
        }
        private void closeMessages()
        {
            // Hides and empties the stack; setting isShowingMessages to false lets the next
            // AddMessage show it again.
            isShowingMessages = false;
            canMessages.Visibility = System.Windows.Visibility.Collapsed;
            spMessages.Children.Clear(); 
        }
        #endregion
       
        //slide up our control
        #region slide contacts control
        private void slideContactsUp(bool isUp)
        {
            // true sets the target to -220, the position showHideContacts uses for closing; false
            // sets 0 for opening.
            if (isUp)
            {
                sbSlideContactsTarget.Value = -220;
            }
            else
            {
                sbSlideContactsTarget.Value = 0;
            }

            sbSlideContacts.Begin();
        }
        #endregion
        //---------------------------------------
        //slide messages up #mini messenger#

        #region slide Messages Up
        void initSB()
        {
            // Replaces the field's initial storyboard, hooks sb_Completed and starts the first
            // step; the "sb" resource key can be added only once per control, so a second call
            // throws.
            sb = new Storyboard();
            sb.Completed += new EventHandler(sb_Completed);
            this.Resources.Add("sb", sb);
            sb.Begin();
            
        }

        void sb_Completed(object sender, EventArgs e)
        {
            try
            {
                // Target Top is 510 minus the stack height plus offset, clamped between 510 -
                // height and 450. Example: height 300 and offset 0 give 210; from Top 450 one step
                // moves 20% of the gap, to 450 + (210 - 450) * 0.2 = 402, then 363.6 and so on.
                double target = 510 - spMessages.ActualHeight + offset;
                if (target < 510 - spMessages.ActualHeight) target = 510 - spMessages.ActualHeight;
                if (target > 450) target = 450;
                double a = (double)moveMsg.GetValue(Canvas.TopProperty);
                a += ((target - a) * 0.2);
                moveMsg.SetValue(Canvas.TopProperty, a);
                // Restarts while kill is 0 to 39, so 41 steps run after each reset; 0.8^41 leaves
                // about 0.01% of the starting gap.
                if (kill++ < 40)
                {
                    sb.Stop();
                    sb.Begin();
                }
            }
            catch (Exception)
            {
                // Any exception ends the loop; the next action that restarts sb resumes it.
                sb.Stop();
            }
        }
        private void canScrollDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each click lowers the offset by 100, never below 0, e.g. 240, 140, 40, 0.
            offset = Math.Max(0, offset - 100);
            kill = 0;
            sb.Stop();
            sb.Begin();
        }

        private void canScrollUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Raises the offset by 100 but caps it at stack height minus 60, e.g. height 300 goes
            // 0, 100, 200, 240; a stack under 60 high keeps it at 0.
            offset = Math.Max(0, Math.Min(offset + 100, spMessages.ActualHeight - 60));
            kill = 0;
            sb.Stop();
            sb.Begin();
        }

        private void imgHistory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           toggleCollapse();
        }

        private void toggleCollapse()
        {
            // Collapsing hides every message and both scroll buttons; expanding shows them all
            // again.
            isCollapsed = !isCollapsed;
            canScrollDown.Visibility = System.Windows.Visibility.Collapsed;
            canScrollUp.Visibility = System.Windows.Visibility.Collapsed;
            if (isCollapsed)
            {
                foreach (UIElement i in spMessages.Children)
                {
                    i.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                canScrollDown.Visibility = System.Windows.Visibility.Visible;
                canScrollUp.Visibility = System.Windows.Visibility.Visible;
                foreach (UIElement i in spMessages.Children)
                {
                    i.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // In both modes the newest message stays visible, so a collapsed stack still shows one
            // item.
            if (spMessages.Children.Count > 0)
            {
                spMessages.Children[spMessages.Children.Count-1].Visibility = System.Windows.Visibility.Visible;
            }
            // The offset resets and the easing loop restarts so the panel settles for the changed
            // height.
            kill = 0;
            offset = 0;
            sb.Stop();
            sb.Begin();
        }
        #endregion
        //---------------------------------------
    }
}

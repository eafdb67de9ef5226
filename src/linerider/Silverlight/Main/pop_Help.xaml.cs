/*
 * Shows the help text for the toolbar item under the mouse. The constructor fills txtHelp with the
 * general text, and showHelp then replaces it whenever it is given a new key. The close control
 * never removes the popup itself: it only reports the click through hostContainerCallback, and
 * whoever subscribed decides what happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class pop_Help : UserControl, IPopup
    {
        /// <summary>
        /// Null until the host subscribes. In this class it is raised only by the close control, so
        /// a click before subscription does nothing.
        /// </summary>
        public event CallbackDelegate hostContainerCallback;

        public pop_Help()
        {
            // Must run before showHelp, because InitializeComponent creates the named txtHelp
            // element that showHelp writes to; swapping the two lines would dereference a null
            // field.
            InitializeComponent();
            // "Help" has no case of its own and falls to default, so the popup opens on the
            // general text before any shape has been hovered.
            showHelp("Help");
        }

        /// <summary>
        /// key is the Tag of the uc_ToolbarHelp shape under the mouse; "Help" (also sent when the
        /// mouse leaves a shape) and any other key show the general text.
        /// </summary>
        public void showHelp(string key)
        {
            // A string switch matches exactly and case-sensitively, so "pencil", an empty string
            // or null all reach default rather than a tool's text.
            switch (key)
            {
                case "Pencil":
                    // Each text is fixed here and names its keyboard shortcut in parentheses after
                    // the title, so a changed shortcut or tool behaviour must be changed in this
                    // text by hand.
                    txtHelp.Text = "Pencil (Q)\n\nHold the left mouse button and drag to draw freehand lines of the chosen line type. A line that starts or ends close to a free end of another line snaps onto it; hold S to draw without snapping.";
                    break;
                case "Line":
                    txtHelp.Text = "Line (W)\n\nPress where the line starts and release where it ends to draw a straight line of the chosen line type. Ends close to a free end of another line snap onto it; hold S to draw without snapping.";
                    break;
                case "Eraser":
                    txtHelp.Text = "Eraser (E)\n\nDrag over lines to erase them. The eraser erases lines of every colour; click a colour swatch to erase only lines of that colour, and click it again to erase every colour. Backspace undoes the last line you drew.";
                    break;
                case "Zoom":
                    txtHelp.Text = "Zoom (R)\n\nPress and drag up to zoom in, drag down to zoom out. Shift-click returns to normal size. Tab shows the whole track, Tab again goes back. Home centres the view on the start point, End on the last line drawn, F on the flag.";
                    break;
                case "Hand":
                    txtHelp.Text = "Hand (T)\n\nDrag to move the view around the track. Hold Space to use the hand for a moment with any other tool.";
                    break;
                // The key is the shape's Tag, not the title shown, so they can differ: "Bin" shows
                // "Trash", "Disk" shows "Save track" and "MovieCloud" shows "Share movies".
                case "Bin":
                    txtHelp.Text = "Trash\n\nClears the whole track after you confirm. To take back only the last line you drew, press Backspace.";
                    break;
                case "Music":
                    txtHelp.Text = "Music\n\nChoose the song that plays while the rider rides: a song from the list, the address of your own song, or no music. You can listen to a song before you choose it.";
                    break;
                case "Disk":
                    txtHelp.Text = "Save track\n\nSaves your track with its movie on this computer under a name, and lists the tracks you saved so you can load or delete them. Tracks made with the previous version can be imported here too.";
                    break;
                case "MovieCloud":
                    txtHelp.Text = "Share movies\n\nLog in (or register) to upload the movie of your track, as public or private, and to list, load or delete your movies. Public movies can be sent to friends with a message.";
                    break;
                case "PlayStop":
                    txtHelp.Text = "Play (Y) / Stop (U)\n\nPlay sets the rider off from the start point, or from the flag if one is set, and the view follows him. Every ride is recorded as a movie. Stop ends the ride and returns to drawing. While riding, Z zooms in and X zooms out.";
                    break;
                case "Flag":
                    txtHelp.Text = "Flag (I)\n\nWhile riding, sets a checkpoint where the rider is; the next Play starts from it (hold A as you press Play to start from the beginning). Clicking the flag when not riding removes it.";
                    break;
                case "MoviePlayback":
                    txtHelp.Text = "Watch movie\n\nPlays the movie of your last ride. With the movie bar you can pause, play forward or backward, drag to any point of the movie, set the volume and stop.";
                    break;
                case "SlowMotion":
                    txtHelp.Text = "Slow motion (M)\n\nWhile riding, slows the ride down; click it or press M again for normal speed.";
                    break;
                case "Messenger":
                    txtHelp.Text = "Chat with friends\n\nSign in to the messenger to see your contacts, all of them or only those online. Click a contact twice to write a message, to which you can attach one of your public movies. Messages you receive appear here; you can reply to them or remove them.";
                    break;
                case "Info":
                    txtHelp.Text = "Information\n\nOpens the window with information about the game.";
                    break;
                // One key serves every colour swatch, so the text describes all three line types
                // and the eraser's colour filter together.
                case "Swatch":
                    txtHelp.Text = "Line types\n\nBlue (1): a normal line the rider rides on.\nRed (2): a line that speeds the rider up.\nGreen (3): scenery, which the rider passes through.\nWith the eraser, a colour limits erasing to lines of that colour.";
                    break;
                // Every key without its own case ends here, including "Help", which the toolbar
                // sends when the mouse leaves a shape.
                default:
                    txtHelp.Text = "Move the mouse over a button of the toolbars to read what it does. Press H while drawing to open or close help, or close this window to go back to the game.";
                    break;
            }
        }

        /// <summary>
        /// Does not close or hide the popup itself; without a subscriber the click has no effect.
        /// </summary>
        private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (hostContainerCallback != null)
            {
                // The same "clicked"/"closePopup" pair, with a null value, that
                // pop_MessengerSendMessage sends from its close control.
                hostContainerCallback(new CallbackEventArgs("clicked", "closePopup", null));
            }
        }
    }
}

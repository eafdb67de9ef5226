/*
 * Shows three pencil color buttons and marks the chosen one by making its background rectangle
 * visible. initValues must be called after construction to wire the buttons, tag each with the id
 * that clicks report, and make blue the current choice. Hovering any button or the background
 * hides the game's drawing cursor and leaving shows it again, which needs the current state to be
 * State_Game. A click updates the marked background and raises toolbarIconClicked with the
 * button's id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using linerider.Silverlight.Common;
using LineRiderSL;

namespace linerider.Silverlight.Main
{
    public partial class uc_ColorSwatchs : UserControl
    {
        /// <summary>
        /// Raised with "clicked" and the button's tag, such as "ChoosePencilRed", after the
        /// highlight has been updated.
        /// </summary>
        public event CallbackDelegate toolbarIconClicked;

        /// <summary>
        /// Background of the selected color; resetOn shows it again after tempClear hides all
        /// three.
        /// </summary>
        public Rectangle curOn;

        public uc_ColorSwatchs()
        {
            InitializeComponent();
        }

        public void initValues()
        {
            butBlue.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butBlue.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butBlue.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
            butBlue.Tag = "ChoosePencilBlue";

            butGreen.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butGreen.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butGreen.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
            butGreen.Tag = "ChoosePencilGreen";

            butRed.MouseLeftButtonUp += new MouseButtonEventHandler(toolbarIcon_Clicked);
            butRed.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            butRed.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
            butRed.Tag = "ChoosePencilRed";

            curOn = blue_bkg;

            imgBkg.MouseEnter += new MouseEventHandler(toolbarIcon_Enter);
            imgBkg.MouseLeave += new MouseEventHandler(toolbarIcon_Leave);
        }

        void toolbarIcon_Enter(object sender, MouseEventArgs e)
        {
            ((State_Game)PelvoMex.GameInfo.Get().stateManager.currentStateObject).screenGame.CursorShow(false, e);
        }

        void toolbarIcon_Leave(object sender, MouseEventArgs e)
        {
            ((State_Game)PelvoMex.GameInfo.Get().stateManager.currentStateObject).screenGame.CursorShow(true, e);
        }

        public void tempClear()
        {
            blue_bkg.Visibility = Visibility.Collapsed;
            red_bkg.Visibility = Visibility.Collapsed;
            green_bkg.Visibility = Visibility.Collapsed;
        }
        public void resetOn()
        {
            curOn.Visibility = Visibility.Visible;
        }
        void toolbarIcon_Clicked(object sender, MouseButtonEventArgs e)
        {
            // A tag outside the three cases leaves curOn unchanged.
            string id = ((FrameworkElement)sender).Tag.ToString();

            switch (id)
            {
                case "ChoosePencilBlue":
                    curOn = blue_bkg;
                    break;
                case "ChoosePencilRed":
                    curOn = red_bkg;
                    break;
                case "ChoosePencilGreen":
                    curOn = green_bkg;
                    break;
            }
            bool doubleClick = false;
            // Clicking the color that is already marked while cursorMode is "eraser" counts as a
            // repeat click, and all three backgrounds end up hidden. For example, with blue marked
            // in eraser mode, clicking blue again leaves nothing visible.
            if (curOn.Visibility == Visibility.Visible && Globals.Get().cursorMode == "eraser") doubleClick = true;

            blue_bkg.Visibility = Visibility.Collapsed;
            red_bkg.Visibility = Visibility.Collapsed;
            green_bkg.Visibility = Visibility.Collapsed;
            curOn.Visibility = Visibility.Visible;

            if (doubleClick)
            {
                curOn.Visibility = Visibility.Collapsed;
            }

            if (toolbarIconClicked != null)
            {
                toolbarIconClicked(new CallbackEventArgs("clicked", id, null));
            }
        }

    }
}

/*
 * Lights up toolbar ellipses and rectangles under the pointer and reports which one is hovered
 * through the loadHelp event. Entering a shape makes it fully opaque and raises loadHelp with
 * "show" and the shape's Tag text. Leaving makes it transparent again and raises "show" with the
 * fixed value "Help". Nothing is raised when no handler is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using linerider.Silverlight.Common;

namespace linerider.Silverlight.Main
{
    public partial class uc_ToolbarHelp : UserControl
    {
        //Create an event, and handler delegate to notify container
        public event CallbackDelegate loadHelp;

        public uc_ToolbarHelp()
        {
            InitializeComponent();
        }

        private void canTool_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender is cast directly, so this handler may only be attached to Ellipse shapes,
            // and each needs a non-null Tag or ToString throws.
            System.Windows.Shapes.Ellipse tmp = (System.Windows.Shapes.Ellipse)sender;
            tmp.Opacity = 1;

            if (loadHelp != null)
            {
                loadHelp(new CallbackEventArgs("show", tmp.Tag.ToString(), null));
            }
        }

        private void canTool_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Shapes.Ellipse tmp = (System.Windows.Shapes.Ellipse)sender;
            tmp.Opacity = 0;

            if (loadHelp != null)
            {
                loadHelp(new CallbackEventArgs("show", "Help", null));
            }
        }

        private void canSwatch_MouseEnter(object sender, MouseEventArgs e)
        {
            // The same as the ellipse case but for Rectangle shapes, with the same need for a Tag.
            System.Windows.Shapes.Rectangle tmp = (System.Windows.Shapes.Rectangle)sender;
            tmp.Opacity = 1;

            if (loadHelp != null)
            {
                loadHelp(new CallbackEventArgs("show", tmp.Tag.ToString(), null));
            }
        }

        private void canSwatch_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Shapes.Rectangle tmp = (System.Windows.Shapes.Rectangle)sender;
            tmp.Opacity = 0;

            if (loadHelp != null)
            {
                loadHelp(new CallbackEventArgs("show", "Help", null));
            }
        }
    }
}

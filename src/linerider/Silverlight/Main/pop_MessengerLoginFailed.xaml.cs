/*
 * A user control whose code only loads its XAML-defined content through InitializeComponent and
 * adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace linerider.Silverlight.Main
{
    public partial class pop_MessengerLoginFailed : UserControl
    {
        public pop_MessengerLoginFailed()
        {
            InitializeComponent();
        }
    }
}

/*
 * A toolbar separator control whose content comes entirely from its XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace linerider.Silverlight.Main
{
    public partial class uc_ToolbarSeparator : UserControl
    {
        public uc_ToolbarSeparator()
        {
            InitializeComponent();
        }
    }
}

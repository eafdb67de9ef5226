/*
 * Login panel whose code-behind only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace linerider.Silverlight.Main
{
    public partial class uc_LoginPanel : UserControl
    {
        public uc_LoginPanel()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace linerider.Silverlight.Main
{
    public partial class uc_ImageButton : UserControl
    {
        /// <summary>
        /// The owner sets imgIcon.Source and shows bkg to mark the selected tool; bkg starts
        /// collapsed.
        /// </summary>
        public uc_ImageButton()
        {
            InitializeComponent();
        }
    }
}

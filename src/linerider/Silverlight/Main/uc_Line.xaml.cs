/*
 * Shows one line entry as its text and author name; initValues fills both text blocks and keeps
 * the address, and must follow construction, which builds those controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace linerider.Silverlight.Main
{
    public partial class uc_Line : UserControl
    {
        /// <summary>
        /// Stored but never read.
        /// </summary>
        private string _address;
        public uc_Line()
        {
            InitializeComponent();
        }
        public void initValues(string by, string line, string address)
        {
            txtLine.Text = line;
            txtName.Text = by;
            _address = address;
        }
    }
}

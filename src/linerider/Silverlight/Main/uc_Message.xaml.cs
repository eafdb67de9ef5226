/*
 * Builds the control from its markup through InitializeComponent; no further logic is attached
 * here.
 */
using linerider.Silverlight.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace linerider.Silverlight.Main
{
  public partial class uc_Message : UserControl
  {
    
    public uc_Message()
    {
      InitializeComponent();
    }
  }
}

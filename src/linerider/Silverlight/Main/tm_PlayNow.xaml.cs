/*
 * Builds the control from its markup through InitializeComponent and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace linerider.Silverlight.Main
{
  public partial class tm_PlayNow : UserControl
  {
    public tm_PlayNow()
    {
            this.InitializeComponent();
    }
  }
}

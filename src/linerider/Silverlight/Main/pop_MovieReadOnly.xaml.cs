/*
 * Popup whose image click asks its host, through hostContainerCallback, to close it by sending a
 * "clicked"/"closePopup" event. When no host has subscribed, the click does nothing, because the
 * control never closes itself.
 */
namespace linerider.Silverlight.Main
{
  using linerider.Silverlight.Common;
  using Net;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media.Animation;

  public partial class pop_MovieReadOnly : UserControl, IPopup
  {
    public event CallbackDelegate hostContainerCallback;
    public pop_MovieReadOnly()
    {
      this.InitializeComponent();
    }

    private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup"));
    }
  }
}

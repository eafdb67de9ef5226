/*
 * Confirmation popup for trashing a movie. Yes sends "clicked"/"DoTrash" to the host, while No and
 * the close canvas both send "clicked"/"closePopup". Every handler does nothing when no host has
 * subscribed.
 */
namespace linerider.Silverlight.Main
{
  using linerider.Silverlight.Common;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  public partial class pop_TrashMovie : UserControl, IPopup
  {
    public event CallbackDelegate hostContainerCallback;
    public pop_TrashMovie()
    {
      InitializeComponent();
    }

    private void butYes_Click(object sender, RoutedEventArgs e)
    {
      // This control neither trashes nor closes anything itself; both are left to the subscriber
      // that receives DoTrash.
      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "DoTrash"));      
    }

    private void butNo_Click(object sender, RoutedEventArgs e)
    {
      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup"));
    }

    private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup"));
    }
  }
}

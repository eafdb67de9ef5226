/*
 * Lets a popup expose one event of the CallbackDelegate type, taking CallbackEventArgs.
 */
namespace linerider.Silverlight.Common
{
  public delegate void CallbackDelegate(CallbackEventArgs args);

  public interface IPopup
  {
    event CallbackDelegate hostContainerCallback;
  }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;

using linerider.Silverlight.Common;
using linerider.Silverlight.Net;
using linerider.Silverlight.Main.Resource;

namespace linerider.Silverlight.Main
{
  public partial class pop_ShareMovieLogin : UserControl, IPopup
  {
    public event CallbackDelegate hostContainerCallback;
    private bool loginFromMessenger = false;
    private string _password = string.Empty;
    private char _passwordChar = '*';

    /// <summary>
    /// A status of loggingIn hides canLogin, so the form is not offered while a sign-in is already
    /// under way.
    /// </summary>
    public pop_ShareMovieLogin(string status, bool loginfrommessenger)
    {
      this.InitializeComponent();
      this.loginFromMessenger = loginfrommessenger;
      if(status == LineRiderServices.eStatus.loggingIn.ToString())
        this.canLogin.Visibility = Visibility.Collapsed;
      txtPassword.TextChanged += new TextChangedEventHandler(txtPassword_TextChanged);
      txtPassword.KeyDown += new KeyEventHandler(txtPassword_KeyDown);
    }
    /// <summary>
    /// _password holds the real text and the box only ever shows one '*' per character. The caret
    /// is clamped to the new length.
    /// </summary>
    private void showMaskedChars()
    {
      int CharIndex = txtPassword.SelectionStart;
      txtPassword.Text = new string(_passwordChar, _password.Length);
      txtPassword.Select(CharIndex > _password.Length ? _password.Length : CharIndex, 0);
    }
    /// <summary>
    /// Back and Delete remove from _password at the caret: the selected span, or one character,
    /// Back the one before the caret and Delete the one after it. Example: "abc" with the caret at 1
    /// becomes "bc" on Back and "ac" on Delete.
    /// </summary>
    void txtPassword_KeyDown(object sender, KeyEventArgs e)
    {
      int CharIndex = txtPassword.SelectionStart;
      int SelectionLength = txtPassword.SelectionLength;
      if (e.Key == Key.Back || e.Key == Key.Delete)
      {
        if (e.Key == Key.Back && SelectionLength == 0) { if (CharIndex > 0) _password = _password.Remove(--CharIndex, 1); }
        else if (CharIndex < _password.Length) _password = _password.Remove(CharIndex, SelectionLength > 0 ? SelectionLength : 1);
      }
      txtPassword.Text = _password;
      txtPassword.Select(CharIndex > _password.Length ? _password.Length : CharIndex, 0);
      showMaskedChars();
    }
    /// <summary>
    /// The typed characters stand just before the caret, after the box's leading '*'s, and replace
    /// the part of _password that the box no longer masks. Example: _password "ab" and box "*c*"
    /// with the caret at 2 give "acb"; _password "abcd" and box "x" (all selected, x typed) give "x".
    /// Setting the masked or the plain text raises this event again, which changes nothing.
    /// </summary>
    void txtPassword_TextChanged(object sender, TextChangedEventArgs e)
    {
      string text = txtPassword.Text;
      int end = txtPassword.SelectionStart, tail = text.Length - end;
      int start = Math.Min(text.Length - text.TrimStart(_passwordChar).Length, Math.Min(end, _password.Length - tail));
      if (text != _password && text != new string(_passwordChar, _password.Length))
        _password = _password.Substring(0, start) + text.Substring(start, end - start) + _password.Substring(_password.Length - tail);
      showMaskedChars();
    }
    /// <summary>
    /// Stop before Begin makes sbLoginFailed replay from its start even if it is still running.
    /// </summary>
    public void LogInFailed()
    {
      this.canLogginIn.Visibility = Visibility.Collapsed;
      this.canProblemLogginIn.Visibility = Visibility.Visible;
      this.sbLoginFailed.Stop();
      this.sbLoginFailed.Begin();
    }

    /// <summary>
    /// Nothing happens if the user name or password is empty. Otherwise the logging-in canvas
    /// replaces the problem canvas before the host is asked to log in.
    /// </summary>
    private void butOK_Click(object sender, RoutedEventArgs e)
    {
      if (txtUserName.Text.Length == 0 || _password.Length == 0) return;
      ElreNexUser currentUser = new ElreNexUser();
      currentUser.userID = txtUserName.Text;
      currentUser.password = _password;
      
      this.canProblemLogginIn.Visibility = Visibility.Collapsed;
      this.canLogginIn.Visibility = Visibility.Visible;
      this.sbLoggingIn.Stop();
      this.sbLoggingIn.Begin(); 

      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "CloudLogin", currentUser));
        
    }

    private void butCancel_Click(object sender, RoutedEventArgs e)
    {
      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup"));
    }

    private void canClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (this.hostContainerCallback != null)
        this.hostContainerCallback(new CallbackEventArgs("clicked", "closePopup"));
    }

    /// <summary>
    /// Opens the registration page in a new browser window, leaving this page in place.
    /// </summary>
    private void registerAccount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      HtmlPage.Window.Navigate(new Uri(LineriderResources.RegistrationURL), "_blank");
    }
  }
}

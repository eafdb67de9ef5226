using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using linerider.Silverlight.Common;
using System.Windows.Browser;

namespace linerider.Silverlight.Main
{
    public static class Utilities
    {
        public static string GetStringFromMemoryStream(MemoryStream m)
        {
            if (m == null || m.Length == 0)
                return null;

            m.Flush();
            // Rewinding makes the whole stream readable even when a writer left the position at
            // the end, as GetMemoryStreamFromString does.
            m.Position=0;

            StreamReader sr = new StreamReader(m);
            string s = sr.ReadToEnd();
            return s;            
        }

        public static MemoryStream GetMemoryStreamFromString(string s)
        {
            if (s == null || s.Length == 0)
                return null;

            MemoryStream m = new MemoryStream();
            StreamWriter sw = new StreamWriter(m);
            sw.Write(s);
            sw.Flush();
            // The stream comes back with its position at the end of the written text, so a reader
            // must rewind it first.
            return m;
        }
    }




    public partial class uc_MessageItem : UserControl
    {
        string linkToLaunch = "";

        public uc_MessageItem()
        {
            InitializeComponent();
        }

        public void initValues(Message msg)
        {
            if (msg != null)
            {
                bool bHas_hyperlink = false;
                if (msg.Content.Length > 0)
                {
                    try
                    {
                        if (msg.Content.Contains("http://"))
                        {
                            bHas_hyperlink = true;
                            // With several links only the last one is used, and the text from it
                            // to the end is cut at the first space, so words after the link are
                            // dropped.
                            int startIdx = msg.Content.LastIndexOf("http://");
                            string url = msg.Content.Substring(startIdx, msg.Content.Length - startIdx);

                            string[] tokens = url.Split(" ".ToCharArray());


                            // If the token is not a valid absolute Uri this throws, the catch
                            // clears bHas_hyperlink, and canLink stays as the XAML set it.
                            linkToLaunch = new Uri(tokens[0], UriKind.Absolute).OriginalString;
                            canLink.Visibility = Visibility.Visible;

                        }
                    }
                    catch { bHas_hyperlink = false; }
                }

                if (msg.LoggedInAsUID.Length > 0 && msg.LoggedInAsUID == msg.From)
                {
                    txtName.Text = "You said to " + msg.ToDisplayName + ":";
                    txtMessage.Text = msg.Content;
                    imgReply.Visibility = Visibility.Collapsed;
                }
                else
                { 
                    txtName.Text = msg.ToDisplayName + " says:";
                    txtMessage.Text = msg.Content;
                    // The sender and display name are joined with a pipe, so sender u1 and display
                    // name N give "u1|N".
                    imgReply.Tag = msg.From + "|" + msg.ToDisplayName;
                    imgReply.Visibility = Visibility.Visible;
                }

    
                if (bHas_hyperlink)
                    canLink.MouseLeftButtonUp += new MouseButtonEventHandler(canLink_MouseLeftButtonUp);

            }

            // This runs even for a null message, so the text frame does not take mouse input in
            // any case.
            textFrame.IsHitTestVisible = false;
        }

        void canLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (linkToLaunch.Length > 0)
            {
                // initValues keeps only a link that makes an absolute Uri.
                System.Windows.Browser.HtmlPage.Window.Navigate(new Uri(linkToLaunch, UriKind.Absolute));
            }
        }


    }
}

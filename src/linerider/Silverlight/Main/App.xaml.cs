/*
 * Sets up the application. The constructor hooks the startup, exit and unhandled-exception events,
 * startup makes a scrHostContainer the root visual, and unhandled errors are passed to the hosting
 * page when no debugger is attached.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices.Automation;
using System.Windows.Browser;
using System.Diagnostics;

namespace linerider.Silverlight.Main
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.OnStartup;
            this.Exit += this.OnExit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
                // A failure while building or sending the report is swallowed, so this handler
                // throws nothing itself.
                try
                {
                    string errorMsg = e.ExceptionObject.Message + "\n" + e.ExceptionObject.StackTrace;
                    // Backslashes are escaped first so the later escapes are not doubled, and
                    // "\r\n" is replaced before "\n" and "\r" so one line break becomes one \n in
                    // the JavaScript string literal.
                    errorMsg = errorMsg.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
                    HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application: " + errorMsg + "\");");
                }
                catch (Exception) { }
            }

        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new scrHostContainer();
        }

        private void OnExit(object sender, EventArgs e)
        {
        }
    }
}

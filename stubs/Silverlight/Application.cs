// Stand-in for Silverlight's Application, its plug-in host (System.Windows.Interop), the
// dispatcher and timer (System.Windows.Threading), the data-binding converter interface, and the
// namespaces that the game only imports.
using System;
using System.Collections.Generic;
using System.Windows.Interop;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        UIElement rootVisual;
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set { rootVisual = value; }
        }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public SilverlightHost Host { get; } = new SilverlightHost();

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application() { Current = this; }

        // Applies the .xaml at the component path (embedded in the component's assembly) to the component.
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        internal void RaiseStartup() { if (Startup != null) Startup(this, new StartupEventArgs()); }

        // An exception out of the game's code goes to UnhandledException; unhandled, it is thrown on.
        internal bool RaiseUnhandled(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    // The plug-in's area on the page: 800x600.
    public class Content
    {
        public double ActualWidth { get { return 800; } }
        public double ActualHeight { get { return 600; } }
    }
}

namespace System.Windows.Threading
{
    // Ticks on the Runtime's frame clock.
    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;
        internal TimeSpan Due;

        public void Start() { IsEnabled = true; Due = Runtime.Now + Interval; Runtime.AddTimer(this); }
        public void Stop() { IsEnabled = false; Runtime.RemoveTimer(this); }
        internal void RaiseTick() { if (Tick != null) Tick(this, EventArgs.Empty); }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Ink
{
    // Only imported by the game; Silverlight's ink stroke type.
    public class Stroke : DependencyObject { }
}

namespace System.Windows.Documents
{
    // Only imported by the game; Silverlight's text run type.
    public class Run : DependencyObject { }
}

namespace System.Windows.Resources
{
    // Only imported by the game; what Application.GetResourceStream answers in Silverlight.
    public class StreamResourceInfo { }
}

namespace System.Runtime.InteropServices.Automation
{
    // Only imported by the game; Silverlight's out-of-browser automation entry.
    public static class AutomationFactory { }
}

namespace System.Net.Browser
{
    // Only imported by the game; Silverlight's choice of HTTP stack.
    public static class WebRequestCreator { }
}

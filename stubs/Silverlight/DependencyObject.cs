// Stand-in for Silverlight's System.Windows dependency-property system: a per-object value store,
// attached properties, and the small value types the game uses. No rendering.
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public class DependencyProperty
    {
        static readonly Dictionary<string, DependencyProperty> registry = new Dictionary<string, DependencyProperty>();

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        internal object DefaultValue;

        internal static DependencyProperty Register(string name, Type propertyType, Type ownerType, object defaultValue)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, DefaultValue = defaultValue };
            registry[ownerType.Name + "." + name] = dp;
            return dp;
        }

        // Finds an attached or own property by "Owner.Name" (as written in XAML and property paths).
        static bool allRegistered;

        internal static DependencyProperty Find(string ownerName, string name)
        {
            // Registers the stand-in's own properties before the first look-up by name.
            if (!allRegistered)
                foreach (var t in typeof(DependencyProperty).Assembly.GetTypes())
                    if (typeof(DependencyObject).IsAssignableFrom(t)) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            allRegistered = true;
            DependencyProperty dp;
            return registry.TryGetValue(ownerName + "." + name, out dp) ? dp : null;
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // A value of another type is turned into text and converted through XamlValues, where
            // Silverlight's SetValue throws for a wrong type; no property-changed callback or
            // notification follows in this stub.
            if (value != null && !dp.PropertyType.IsInstanceOfType(value))
                value = Markup.XamlValues.Convert(value is string ? (string)value : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), dp.PropertyType);
            values[dp] = value;
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) { Left = Top = Right = Bottom = uniform; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
        public override string ToString() { return X + "," + Y; }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
    }

    public struct Rect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct Duration
    {
        readonly TimeSpan? span;
        public Duration(TimeSpan timeSpan) { span = timeSpan; }
        public bool HasTimeSpan { get { return span.HasValue; } }
        public TimeSpan TimeSpan { get { return span ?? TimeSpan.Zero; } }
        public static Duration Automatic { get { return new Duration(); } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

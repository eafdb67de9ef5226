// Stand-in for Silverlight's XAML parser: XamlReader.Load builds a new tree from markup, and
// Application.LoadComponent applies a component's .xaml to the existing object (root attributes,
// children, names in the root's namescope, event handlers bound to the component's methods).
// Attribute strings are converted to the property's type as Silverlight's parser does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return new XamlLoader(null).Build(XDocument.Parse(xaml).Root, null);
        }
    }

    internal class XamlLoader
    {
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging"
        };

        readonly object component;
        Dictionary<string, object> scope;

        internal XamlLoader(object component) { this.component = component; }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            // "/assembly;component/path/File.xaml" is embedded as "component/path/File.xaml".
            string path = resourceLocator.OriginalString;
            int i = path.IndexOf(";component/", StringComparison.Ordinal);
            string name = "component/" + path.Substring(i + ";component/".Length);
            var assembly = component.GetType().Assembly;
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null) throw new IOException("XAML resource not found: " + resourceLocator);
                new XamlLoader(component).Build(XDocument.Load(stream).Root, component);
            }
        }

        // Builds the element (or fills the given root object) and returns it.
        internal object Build(XElement xml, object rootObject)
        {
            object obj = rootObject ?? Activator.CreateInstance(ResolveType(xml.Name));
            bool isRoot = scope == null;
            if (isRoot)
            {
                scope = new Dictionary<string, object>();
                var fe = obj as FrameworkElement;
                if (fe != null) fe.NameScope = scope;
            }

            foreach (var attr in xml.Attributes())
                SetAttribute(obj, attr);

            foreach (var node in xml.Nodes())
            {
                var text = node as XText;
                if (text != null) { AddContent(obj, text.Value.Trim()); continue; }
                var child = node as XElement;
                if (child == null) continue;
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                    SetPropertyElement(obj, local.Substring(dot + 1), child);
                else
                    AddContent(obj, Build(child, null));
            }
            return obj;
        }

        Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = ns.Substring("clr-namespace:".Length).Split(';')[0];
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var t = a.GetType(clr + "." + name.LocalName);
                    if (t != null) return t;
                }
            }
            else
            {
                // Any namespace other than clr-namespace, including none at all, is looked up in
                // the presentation namespaces. Silverlight's XamlReader.Load needs the default
                // presentation namespace declared and fails without it.
                foreach (var n in PresentationNamespaces)
                {
                    var t = typeof(XamlLoader).Assembly.GetType(n + "." + name.LocalName);
                    if (t != null) return t;
                }
            }
            throw new XamlParseException("Unknown element: " + name);
        }

        void SetAttribute(object obj, XAttribute attr)
        {
            if (attr.IsNamespaceDeclaration) return;
            string local = attr.Name.LocalName;
            if (attr.Name.NamespaceName == XamlNs)
            {
                if (local == "Name") SetName(obj, attr.Value);
                return;
            }
            // Attributes in any namespace other than x: are matched by local name alone. So
            // designer attributes marked mc:Ignorable, such as d:DesignWidth and mc:Ignorable
            // itself, throw here, where Silverlight's parser skips them.
            if (local == "Name") { SetName(obj, attr.Value); return; }

            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var dp = DependencyProperty.Find(local.Substring(0, dot), local.Substring(dot + 1));
                if (dp == null) throw new XamlParseException("Unknown attached property: " + local);
                ((DependencyObject)obj).SetValue(dp, Convert(attr.Value, dp.PropertyType));
                return;
            }

            var ev = obj.GetType().GetEvent(local);
            if (ev != null)
            {
                // With no component, as from XamlReader.Load, event attributes are skipped
                // silently. Silverlight's XamlReader.Load rejects markup with event attributes by
                // throwing a XamlParseException.
                if (component == null) return;
                var method = component.GetType().GetMethod(attr.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, component, method));
                return;
            }

            var prop = FindProperty(obj.GetType(), local);
            if (prop == null) throw new XamlParseException("Unknown property " + local + " on " + obj.GetType().Name);
            prop.SetValue(obj, Convert(attr.Value, prop.PropertyType));
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            // The most derived declaration (e.g. a control's own Background over a base one).
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        void SetName(object obj, string name)
        {
            var d = obj as DependencyObject;
            if (d != null) d.SetValue(FrameworkElement.NameProperty, name);
            scope[name] = obj;
        }

        void SetPropertyElement(object obj, string propName, XElement xml)
        {
            var prop = FindProperty(obj.GetType(), propName);
            if (prop == null) throw new XamlParseException("Unknown property element " + xml.Name.LocalName);
            var children = xml.Elements().Select(c => Build(c, null)).ToList();
            if (propName == "Resources")
            {
                var dict = (IDictionary)prop.GetValue(obj);
                foreach (var pair in xml.Elements().Zip(children, (x, o) => new { x, o }))
                {
                    var key = (string)pair.x.Attribute(XName.Get("Key", XamlNs)) ?? (string)pair.x.Attribute(XName.Get("Name", XamlNs));
                    if (dict is ResourceDictionary) ((ResourceDictionary)dict).Add(key, pair.o);
                    else dict.Add(key, pair.o);
                }
                return;
            }
            var list = prop.GetValue(obj) as IList;
            if (list != null && !(prop.PropertyType.IsInstanceOfType(children.FirstOrDefault())))
            {
                foreach (var c in children) list.Add(c);
                return;
            }
            prop.SetValue(obj, children.FirstOrDefault());
        }

        // Child elements and text go to the element's content property.
        static void AddContent(object obj, object child)
        {
            if (child is string && (string)child == "") return;
            if (obj is Panel) ((Panel)obj).Children.Add((UIElement)child);
            else if (obj is ItemsControl) ((ItemsControl)obj).Items.Add(child);
            else if (obj is ContentControl) ((ContentControl)obj).Content = child;
            else if (obj is Popup) ((Popup)obj).Child = (UIElement)child;
            else if (obj is TextBlock) ((TextBlock)obj).Text += (string)child;
            else if (obj is Storyboard) ((Storyboard)obj).Children.Add((Timeline)child);
            else if (obj is DoubleAnimationUsingKeyFrames) ((DoubleAnimationUsingKeyFrames)obj).KeyFrames.Add((DoubleKeyFrame)child);
            else if (obj is TransformGroup) ((TransformGroup)obj).Children.Add((Transform)child);
            else if (obj is PathGeometry) ((PathGeometry)obj).Figures.Add((PathFigure)child);
            else if (obj is PathFigure) ((PathFigure)obj).Segments.Add((PathSegment)child);
            else if (obj is TextBox) ((TextBox)obj).Text = (string)child;
            else throw new XamlParseException(obj.GetType().Name + " takes no content");
        }

        internal static object Convert(string s, Type type)
        {
            return XamlValues.Convert(s, type);
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    // Attribute strings to property values.
    internal static class XamlValues
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, Inv)).ToArray();
        }

        internal static object Convert(string s, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return s == null || s == "null" ? null : Convert(s, underlying);
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type == typeof(double)) return s == "Auto" || s == "NaN" ? double.NaN : double.Parse(s, Inv);
            if (type == typeof(int)) return int.Parse(s, Inv);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(ParseColor(s));
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (type == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (type == typeof(Rect)) { var n = Numbers(s); return new Rect(n[0], n[1], n[2], n[3]); }
            if (type == typeof(PointCollection))
            {
                var n = Numbers(s);
                var pc = new PointCollection();
                for (int i = 0; i + 1 < n.Length; i += 2) pc.Add(new Point(n[i], n[i + 1]));
                return pc;
            }
            if (typeof(Geometry).IsAssignableFrom(type)) return new Geometry { Markup = s };
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            // "Forever" becomes Duration.Automatic here. Silverlight parses it to
            // Duration.Forever, so a timeline meant to run without end is given an automatic
            // length instead.
            if (type == typeof(Duration)) return s == "Automatic" || s == "Forever" ? Duration.Automatic : new Duration(TimeSpan.Parse(s, Inv));
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s, Inv));
            if (type == typeof(Cursor)) return typeof(Cursors).GetProperty(s).GetValue(null);
            if (type == typeof(PropertyPath)) return new PropertyPath(s);
            if (type == typeof(FontWeight)) return new FontWeight { Name = s };
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), Inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, Inv));
            }
            throw new XamlParseException("Cannot convert '" + s + "' to " + type.Name);
        }

        static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                string h = s.Substring(1);
                if (h.Length == 6) h = "FF" + h;
                uint v = uint.Parse(h, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            // Names resolve through System.Drawing's KnownColor, which also accepts system colour
            // names such as Window or ControlText. Silverlight's XAML colour names do not include
            // these.
            var known = (System.Drawing.KnownColor)Enum.Parse(typeof(System.Drawing.KnownColor), s, true);
            var c = System.Drawing.Color.FromKnownColor(known);
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}

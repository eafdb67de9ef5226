// Stand-in for Silverlight's UIElement and FrameworkElement: the element tree, namescopes,
// resources, mouse/key/focus events and the Loaded event. No rendering; positions are worked out
// by Layout for hit-testing and the host's dump.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), Visibility.Visible);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), 1.0);

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Geometry Clip { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler LostFocus;

        // The parent in the element tree (a panel, content control, border or popup).
        internal UIElement VisualParent;
        // Absolute position and size of the last layout pass (Layout.Update).
        internal Rect Bounds;

        internal virtual IEnumerable<UIElement> VisualChildren { get { yield break; } }

        /// <summary>
        /// In this stub, capture always succeeds and takes over from any element that holds it.
        /// Silverlight's CaptureMouse returns false when another element already has the capture.
        /// </summary>
        public bool CaptureMouse() { Runtime.Captured = this; return true; }
        public void ReleaseMouseCapture() { if (Runtime.Captured == this) Runtime.Captured = null; }

        // Whether the element itself takes the mouse (a panel only with a Background, a shape with a Fill).
        internal virtual bool HitsItself { get { return false; } }

        internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e); }
        internal virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e); }
        internal void RaiseMouseMove(MouseEventArgs e) { if (MouseMove != null) MouseMove(this, e); }
        internal void RaiseMouseEnter(MouseEventArgs e) { if (MouseEnter != null) MouseEnter(this, e); }
        internal void RaiseMouseLeave(MouseEventArgs e) { if (MouseLeave != null) MouseLeave(this, e); }
        internal virtual void OnKeyDown(KeyEventArgs e) { if (KeyDown != null) KeyDown(this, e); }
        internal void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) KeyUp(this, e); }
        /// <summary>
        /// LostFocus goes only to the element that lost focus, and there is no GotFocus for the new
        /// one. In Silverlight, GotFocus and LostFocus are routed events that bubble up the tree.
        /// </summary>
        internal void RaiseLostFocus() { if (LostFocus != null) LostFocus(this, new RoutedEventArgs { OriginalSource = this }); }

        /// <summary>
        /// A child that already has a parent is simply moved under this one. Silverlight throws an
        /// InvalidOperationException when an element that already has a parent is added to a second
        /// one.
        /// </summary>
        internal void AttachChild(UIElement child)
        {
            if (child == null) return;
            child.VisualParent = this;
            if (Runtime.IsLive(this)) Runtime.QueueLoaded(child);
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null) return;
            if (child.VisualParent == this) child.VisualParent = null;
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), "");
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), double.NaN);
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), double.NaN);

        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double ActualWidth { get { Layout.Update(); return Bounds.Width; } }
        public double ActualHeight { get { Layout.Update(); return Bounds.Height; } }
        public object Tag { get; set; }
        public Cursor Cursor { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;

        ResourceDictionary resources;
        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary { Owner = this }); }
            set { resources = value; if (value != null) value.Owner = this; }
        }

        public event RoutedEventHandler Loaded;

        // Names from one XAML file belong to that file's root (null: not a namescope root).
        internal Dictionary<string, object> NameScope;

        internal void RaiseLoaded() { if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this }); }

        public object FindName(string name)
        {
            FrameworkElement scope = this;
            while (scope.NameScope == null && scope.VisualParent is FrameworkElement)
                scope = (FrameworkElement)scope.VisualParent;
            object found;
            if (scope.NameScope != null && scope.NameScope.TryGetValue(name, out found)) return found;
            return FindUnscoped(scope, name, true);
        }

        // A name set in code on an element that was added to the tree, not entering another XAML root's names.
        static object FindUnscoped(UIElement element, string name, bool isScopeRoot)
        {
            var fe = element as FrameworkElement;
            if (fe != null && !isScopeRoot)
            {
                if (fe.Name == name) return fe;
                if (fe.NameScope != null) return null;
            }
            if (fe != null && fe.resources != null)
                foreach (var item in fe.resources.Values)
                {
                    var sb = item as DependencyObject;
                    if (sb != null && (sb.GetValue(NameProperty) as string) == name) return sb;
                }
            foreach (var child in element.VisualChildren)
            {
                var r = FindUnscoped(child, name, false);
                if (r != null) return r;
            }
            return null;
        }

        // The size the element asks for when no Width/Height is set.
        internal virtual Size NaturalSize { get { return new Size(0, 0); } }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        internal FrameworkElement Owner;

        public new void Add(object key, object value)
        {
            base.Add(key, value);
            var sb = value as Media.Animation.Storyboard;
            if (sb != null) sb.Owner = Owner;
        }
    }
}

// Stand-in for Silverlight's System.Windows.Controls: panels, content controls and the controls
// the game's views use. No rendering; the host drives them through the Runtime.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    // Children of a panel; adding and removing sets the parent and raises Loaded in the live tree.
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.AttachChild(item); }
        protected override void RemoveItem(int index) { owner.DetachChild(this[index]); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var c in this) owner.DetachChild(c); base.ClearItems(); }
        protected override void SetItem(int index, UIElement item) { owner.DetachChild(this[index]); base.SetItem(index, item); owner.AttachChild(item); }
    }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        public Panel() { Children = new UIElementCollection(this); }
        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
        internal override bool HitsItself { get { return Background != null; } }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), typeof(Canvas), 0.0);
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), typeof(Canvas), 0.0);
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(int), typeof(Grid), 0);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register("Column", typeof(int), typeof(Grid), 0);
        public List<RowDefinition> RowDefinitions { get; private set; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; private set; } = new List<ColumnDefinition>();
    }

    public class Control : FrameworkElement
    {
        bool isEnabled = true;
        public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 11;
        public FontWeight FontWeight { get; set; }

        public bool Focus()
        {
            if (!IsEnabled || Visibility != Visibility.Visible) return false;
            Runtime.SetFocus(this);
            return true;
        }

        internal override bool HitsItself { get { return true; } }
    }

    public class ContentControl : Control
    {
        object content;
        public object Content
        {
            get { return content; }
            set { DetachChild(content as UIElement); content = value; AttachChild(value as UIElement); }
        }
        internal override IEnumerable<UIElement> VisualChildren { get { if (content is UIElement) yield return (UIElement)content; } }
        internal override bool HitsItself { get { return !(content is UIElement) || Background != null; } }
        internal override Size NaturalSize
        {
            get
            {
                var s = content as string;
                // The size is a fixed estimate of 7 px per character plus 16 wide and 22 high for
                // string content, and zero for anything else, where Silverlight measures the
                // template; "OK" gives 30 by 22.
                return s != null ? new Size(s.Length * 7 + 16, 22) : new Size(0, 0);
            }
        }
    }

    public class UserControl : ContentControl
    {
        internal override bool HitsItself { get { return false; } }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 11;
        public FontWeight FontWeight { get; set; }
        public TextWrapping TextWrapping { get; set; }
        internal override bool HitsItself { get { return true; } }
        internal override Size NaturalSize
        {
            get
            {
                // The size is counted without fonts: 7 px per character of the longest line and 16
                // px per line, ignoring FontSize and TextWrapping, unlike Silverlight; "ab\ncde"
                // gives 21 by 32.
                var lines = (Text ?? "").Split('\n');
                int w = 0;
                foreach (var l in lines) w = Math.Max(w, l.Length);
                return new Size(w * 7, 16 * lines.Length);
            }
        }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : Control
    {
        string text = "";
        public string Text
        {
            get { return text; }
            set { if (text == (value ?? "")) return; text = value ?? ""; if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this }); }
        }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public event TextChangedEventHandler TextChanged;
        /// <summary>
        /// The size is a fixed 100 by 22 whatever the text, where Silverlight measures the
        /// template.
        /// </summary>
        internal override Size NaturalSize { get { return new Size(100, 22); } }
        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e) { Focus(); base.OnMouseLeftButtonDown(e); }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        internal override bool HitsItself { get { return true; } }
    }

    public class ItemCollection : Collection<object>
    {
        readonly ItemsControl owner;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); owner.AttachChild(item as UIElement); }
        protected override void RemoveItem(int index) { owner.DetachChild(this[index] as UIElement); base.RemoveItem(index); owner.ItemRemoved(); }
        protected override void ClearItems() { foreach (var c in this) owner.DetachChild(c as UIElement); base.ClearItems(); owner.ItemRemoved(); }
    }

    public class ItemsControl : Control
    {
        public ItemCollection Items { get; private set; }
        public ItemsControl() { Items = new ItemCollection(this); }
        internal virtual void ItemRemoved() { }
        /// <summary>
        /// Only items that are UIElements are shown; Silverlight would generate a container for a
        /// data item such as a string, but here such an item stays out of the visual tree and of
        /// hit-testing.
        /// </summary>
        internal override IEnumerable<UIElement> VisualChildren { get { foreach (var i in Items) if (i is UIElement) yield return (UIElement)i; } }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ListBoxItem : ContentControl { }

    public class ListBox : ItemsControl
    {
        int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }
        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }
        internal override void ItemRemoved() { if (selectedIndex >= Items.Count) SelectedIndex = -1; }
        internal override Size NaturalSize { get { return new Size(100, 100); } }
    }

    public class Slider : Control
    {
        double value;
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public double Value { get { return value; } set { this.value = Math.Max(Minimum, Math.Min(Maximum, value)); } }
        internal override Size NaturalSize { get { return new Size(100, 20); } }
    }

    public class Button : Primitives.ButtonBase { }

    public class CheckBox : Primitives.ToggleButton
    {
        /// <summary>
        /// The width is 20 plus 7 px per character of string content and the height is 18; other
        /// content counts as empty.
        /// </summary>
        internal override Size NaturalSize { get { var s = Content as string; return new Size(20 + (s ?? "").Length * 7, 18); } }
    }

    public class RadioButton : Primitives.ToggleButton
    {
        public string GroupName { get; set; }
        internal override void Toggle() { IsChecked = true; }
        // Checking one, by a click or in code, unchecks the others of its group.
        internal override void OnChecked()
        {
            // Only siblings in the same Panel are searched, even for a named group, whereas
            // Silverlight scopes a GroupName across the whole visual root; with no Panel parent,
            // nothing is unchecked.
            var parent = VisualParent as Panel;
            if (parent == null) return;
            foreach (var c in parent.Children)
            {
                var rb = c as RadioButton;
                if (rb != null && rb != this && rb.GroupName == GroupName) rb.IsChecked = false;
            }
        }
    }

    public class MediaElement : FrameworkElement
    {
        Uri source;
        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                Position = TimeSpan.Zero;
                SetState(MediaElementState.Opening);
                Runtime.Post(() =>
                {
                    if (source != value) return;
                    // The device stand-in: every source opens at once as a fixed-length track.
                    NaturalDuration = new Duration(TimeSpan.FromMinutes(3));
                    DownloadProgress = 1;
                    BufferingProgress = 1;
                    if (DownloadProgressChanged != null) DownloadProgressChanged(this, new RoutedEventArgs { OriginalSource = this });
                    if (BufferingProgressChanged != null) BufferingProgressChanged(this, new RoutedEventArgs { OriginalSource = this });
                    if (MediaOpened != null) MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
                    if (AutoPlay) Play(); else SetState(MediaElementState.Stopped);
                });
            }
        }
        public bool AutoPlay { get; set; } = true;
        public TimeSpan BufferingTime { get; set; }
        public double Volume { get; set; } = 0.5;
        public bool IsMuted { get; set; }
        public TimeSpan Position { get; set; }
        public Duration NaturalDuration { get; private set; }
        public double DownloadProgress { get; private set; }
        public double BufferingProgress { get; private set; }
        public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler DownloadProgressChanged;
        public event RoutedEventHandler BufferingProgressChanged;

        public void Play() { if (source != null) SetState(MediaElementState.Playing); }
        public void Pause() { if (CurrentState == MediaElementState.Playing) SetState(MediaElementState.Paused); }
        public void Stop() { Position = TimeSpan.Zero; if (source != null) SetState(MediaElementState.Stopped); }

        void SetState(MediaElementState state)
        {
            if (CurrentState == state) return;
            CurrentState = state;
            if (CurrentStateChanged != null) CurrentStateChanged(this, new RoutedEventArgs { OriginalSource = this });
        }

        // Played time advances with the frame clock while playing.
        internal void Advance(TimeSpan step)
        {
            if (CurrentState != MediaElementState.Playing) return;
            Position += step;
            if (NaturalDuration.HasTimeSpan && Position >= NaturalDuration.TimeSpan)
            {
                Position = NaturalDuration.TimeSpan;
                SetState(MediaElementState.Paused);
                if (MediaEnded != null) MediaEnded(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
    }

}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        bool pressed;

        internal override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!IsEnabled) return;
            pressed = true;
            e.Handled = true;
        }

        internal override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!pressed) return;
            pressed = false;
            e.Handled = true;
            if (IsEnabled && Runtime.IsUnder(this)) OnClick();
        }

        internal virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal override bool HitsItself { get { return true; } }
    }

    public class ToggleButton : ButtonBase
    {
        bool? isChecked = false;
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value == true) OnChecked();
            }
        }
        internal virtual void OnChecked() { }
        internal virtual void Toggle() { IsChecked = IsChecked != true; }
        internal override void OnClick() { Toggle(); base.OnClick(); }
    }

    public class Popup : FrameworkElement
    {
        UIElement child;
        bool isOpen;
        public UIElement Child
        {
            get { return child; }
            set { DetachChild(child); child = value; AttachChild(value); }
        }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                if (value) Runtime.OpenPopup(this); else Runtime.ClosePopup(this);
            }
        }
        internal override IEnumerable<UIElement> VisualChildren { get { if (child != null) yield return child; } }
    }
}

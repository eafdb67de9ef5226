// Stand-in for Silverlight's System.Windows.Media.Animation. A begun Storyboard completes on the
// first frame of the Runtime's clock at or after its Duration (an empty one on the next frame);
// then each animation sets its end value on its target and holds it. No values in between.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
        public static implicit operator KeyTime(TimeSpan timeSpan) { return FromTimeSpan(timeSpan); }
    }

    public class Timeline : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.Register("TargetName", typeof(string), typeof(Storyboard), (object)null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.Register("TargetProperty", typeof(PropertyPath), typeof(Storyboard), (object)null);

        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public event EventHandler Completed;

        // The time at which this timeline has reached its end.
        internal virtual TimeSpan NaturalEnd { get { return (BeginTime ?? TimeSpan.Zero) + (Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.Zero); } }
        internal virtual void ApplyEnd(FrameworkElement scope) { }
        internal void RaiseCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }

        // Sets the end value on the element and property that Storyboard.TargetName/TargetProperty name.
        internal void SetTargetValue(FrameworkElement scope, object value)
        {
            string name = (string)GetValue(TargetNameProperty);
            var path = (PropertyPath)GetValue(TargetPropertyProperty);
            if (name == null || path == null || scope == null) return;
            var target = scope.FindName(name) as DependencyObject;
            if (target != null) path.SetOn(target, value);
        }
    }

    public class TimelineCollection : Collection<Timeline> { }

    public class Storyboard : Timeline
    {
        public TimelineCollection Children { get; private set; } = new TimelineCollection();

        // The element whose resources hold this storyboard: target names are looked up from it.
        internal FrameworkElement Owner;
        internal TimeSpan StartedAt;
        internal bool Running;

        public void Begin() { Runtime.BeginStoryboard(this); }
        public void Stop() { Runtime.StopStoryboard(this); }
        /// <summary>
        /// In this stub Pause does the same as Stop, whereas Silverlight's Pause holds the
        /// storyboard at its current time so that Resume can continue from there.
        /// </summary>
        public void Pause() { Runtime.StopStoryboard(this); }
        /// <summary>
        /// The body is empty, so the offset is ignored here; in Silverlight, Seek moves the
        /// storyboard's clock to that offset.
        /// </summary>
        public void Seek(TimeSpan offset) { }

        internal override TimeSpan NaturalEnd
        {
            get
            {
                if (Duration.HasTimeSpan) return base.NaturalEnd;
                TimeSpan end = TimeSpan.Zero;
                foreach (var c in Children) if (c.NaturalEnd > end) end = c.NaturalEnd;
                return end;
            }
        }

        internal override void ApplyEnd(FrameworkElement scope)
        {
            foreach (var c in Children) c.ApplyEnd(scope);
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        internal override void ApplyEnd(FrameworkElement scope)
        {
            // With To unset, this stub sets no value at all, whereas Silverlight, given only From,
            // animates back to the property's base value.
            if (To.HasValue) SetTargetValue(scope, To.Value);
        }
    }

    public class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }

    public class SplineDoubleKeyFrame : DoubleKeyFrame { }

    public class DoubleKeyFrameCollection : Collection<DoubleKeyFrame> { }

    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleKeyFrameCollection KeyFrames { get; private set; } = new DoubleKeyFrameCollection();

        DoubleKeyFrame Last
        {
            get
            {
                DoubleKeyFrame last = null;
                foreach (var k in KeyFrames) if (last == null || k.KeyTime.TimeSpan >= last.KeyTime.TimeSpan) last = k;
                return last;
            }
        }

        internal override TimeSpan NaturalEnd
        {
            get
            {
                if (Duration.HasTimeSpan || Last == null) return base.NaturalEnd;
                return (BeginTime ?? TimeSpan.Zero) + Last.KeyTime.TimeSpan;
            }
        }

        internal override void ApplyEnd(FrameworkElement scope)
        {
            if (Last != null) SetTargetValue(scope, Last.Value);
        }
    }
}

namespace System.Windows
{
    using System.Reflection;

    // A property path such as "Opacity", "(UIElement.Opacity)" or "(Canvas.Top)".
    public class PropertyPath
    {
        public string Path { get; private set; }
        public PropertyPath(string path) { Path = path; }
        public PropertyPath(object parameter) { Path = parameter as string ?? Convert.ToString(parameter); }

        internal void SetOn(DependencyObject target, object value)
        {
            string p = Path.Trim().TrimStart('(').TrimEnd(')');
            int dot = p.LastIndexOf('.');
            string owner = dot > 0 ? p.Substring(0, dot) : null;
            string name = dot > 0 ? p.Substring(dot + 1) : p;
            var dp = owner != null ? DependencyProperty.Find(owner, name) : null;
            if (dp != null) { target.SetValue(dp, value); return; }
            PropertyInfo prop = target.GetType().GetProperty(name);
            if (prop != null) prop.SetValue(target, Markup.XamlValues.Convert(Convert.ToString(value, Globalization.CultureInfo.InvariantCulture), prop.PropertyType));
        }
    }
}

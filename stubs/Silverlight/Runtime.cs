// Stand-in for the Silverlight plug-in runtime: the frame clock (1/60 s of virtual time a frame)
// that completes storyboards and ticks timers, the UI-thread queue that async completions are
// posted to, the live tree (root visual and open popups) with Loaded, focus, and mouse and key
// input raised on the elements as the plug-in does. The host program drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

// The host program that plays the plug-in's and the page's part reads element positions.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SilverlightHost")]

namespace System.Windows
{
    public static class Runtime
    {
        public static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        public static TimeSpan Now { get; private set; }
        public static Application App { get; private set; }
        internal static UIElement Captured;

        static readonly List<Storyboard> storyboards = new List<Storyboard>();
        static readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        static readonly List<MediaElement> media = new List<MediaElement>();
        static readonly Queue<Action> posted = new Queue<Action>();
        static readonly object postedLock = new object();
        static int outstanding;
        static readonly List<Popup> popups = new List<Popup>();
        static UIElement focused;
        static List<UIElement> overChain = new List<UIElement>();
        static Point mouse;

        public static IEnumerable<Popup> OpenPopups { get { return popups; } }

        // Starts the application as the plug-in does: Startup, root visual, Loaded.
        public static void Start(Application app)
        {
            App = app;
            SynchronizationContext.SetSynchronizationContext(new FrameContext());
            Guard(app.RaiseStartup);
            if (app.RootVisual != null) QueueLoaded(app.RootVisual);
            Pump();
        }

        // Runs one frame of 1/60 s: posted work, storyboards that reached their end, timers, media.
        public static void RunFrame()
        {
            // While async work (a WebClient request) is outstanding, a frame takes up to its 1/60 s
            // of wall time, as the plug-in's frames do, so that replies arrive within the frames run.
            lock (postedLock) if (outstanding > 0 && posted.Count == 0) Monitor.Wait(postedLock, FrameTime);
            Now += FrameTime;
            Pump();
            foreach (var sb in storyboards.ToList())
            {
                if (!sb.Running || Now - sb.StartedAt < sb.NaturalEnd) continue;
                sb.Running = false;
                storyboards.Remove(sb);
                Guard(() => { sb.ApplyEnd(sb.Owner); sb.RaiseCompleted(); });
            }
            foreach (var t in timers.ToList())
            {
                if (!t.IsEnabled || Now < t.Due) continue;
                t.Due = Now + t.Interval;
                Guard(t.RaiseTick);
            }
            foreach (var m in media.ToList()) Guard(() => m.Advance(FrameTime));
            Pump();
        }

        // Runs what was posted to the UI thread and raises pending Loaded events.
        public static void Pump()
        {
            for (int guard = 0; guard < 1000; guard++)
            {
                Action a;
                lock (postedLock)
                {
                    if (posted.Count == 0) return;
                    a = posted.Dequeue();
                }
                Guard(a);
            }
        }

        internal static void Post(Action a) { lock (postedLock) { posted.Enqueue(a); Monitor.PulseAll(postedLock); } }

        // Runs game code as the plug-in does: an exception goes to Application.UnhandledException.
        public static void Guard(Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                if (App == null || !App.RaiseUnhandled(ex)) throw;
            }
        }

        internal static void BeginStoryboard(Storyboard sb)
        {
            sb.StartedAt = Now;
            sb.Running = true;
            if (!storyboards.Contains(sb)) storyboards.Add(sb);
            // An empty storyboard completes on the next frame.
            if (sb.NaturalEnd == TimeSpan.Zero) sb.StartedAt = Now - TimeSpan.FromTicks(1);
        }

        internal static void StopStoryboard(Storyboard sb) { sb.Running = false; storyboards.Remove(sb); }
        internal static void AddTimer(DispatcherTimer t) { if (!timers.Contains(t)) timers.Add(t); }
        internal static void RemoveTimer(DispatcherTimer t) { timers.Remove(t); }

        // --- live tree ---

        public static IEnumerable<UIElement> Roots
        {
            get
            {
                if (App != null && App.RootVisual != null) yield return App.RootVisual;
                foreach (var p in popups) if (p.Child != null) yield return p;
            }
        }

        internal static bool IsLive(UIElement e)
        {
            while (e.VisualParent != null) e = e.VisualParent;
            return Roots.Contains(e);
        }

        internal static void QueueLoaded(UIElement e)
        {
            Post(() => RaiseLoadedTree(e));
        }

        static void RaiseLoadedTree(UIElement e)
        {
            if (!IsLive(e)) return;
            var me = e as MediaElement;
            if (me != null && !media.Contains(me)) media.Add(me);
            foreach (var c in e.VisualChildren.ToList()) RaiseLoadedTree(c);
            var fe = e as FrameworkElement;
            if (fe != null) Guard(fe.RaiseLoaded);
        }

        internal static void OpenPopup(Popup p) { popups.Add(p); if (p.Child != null) QueueLoaded(p.Child); }
        internal static void ClosePopup(Popup p) { popups.Remove(p); }

        internal static void SetFocus(UIElement e)
        {
            if (focused == e) return;
            var old = focused;
            focused = e;
            if (old != null) Guard(old.RaiseLostFocus);
        }

        // --- input ---

        static IEnumerable<UIElement> Chain(UIElement e)
        {
            for (; e != null; e = e.VisualParent) yield return e;
        }

        internal static bool IsUnder(UIElement e) { return Chain(HitTest(mouse)).Contains(e); }

        // The topmost visible, hit-testable element at the point: open popups above the root visual.
        public static UIElement HitTest(Point p)
        {
            Layout.Update();
            foreach (var root in Roots.Reverse())
            {
                var hit = HitTest(root, p);
                if (hit != null) return hit;
            }
            return null;
        }

        static UIElement HitTest(UIElement e, Point p)
        {
            if (e.Visibility != Visibility.Visible || !e.IsHitTestVisible) return null;
            foreach (var c in Layout.ZOrder(e).Reverse())
            {
                var hit = HitTest(c, p);
                if (hit != null) return hit;
            }
            var b = e.Bounds;
            if (e.HitsItself && p.X >= b.X && p.Y >= b.Y && p.X < b.X + b.Width && p.Y < b.Y + b.Height) return e;
            return null;
        }

        public static void MouseMove(double x, double y)
        {
            mouse = new Point(x, y);
            var hit = HitTest(mouse);
            var chain = Chain(hit).ToList();
            var args = new MouseEventArgs { PagePoint = mouse, OriginalSource = hit };
            foreach (var e in overChain.Where(e => !chain.Contains(e)).ToList()) Guard(() => e.RaiseMouseLeave(args));
            foreach (var e in Enumerable.Reverse(chain).Where(e => !overChain.Contains(e)).ToList()) Guard(() => e.RaiseMouseEnter(args));
            overChain = chain;
            var target = Captured ?? hit;
            foreach (var e in Chain(target).ToList()) Guard(() => e.RaiseMouseMove(args));
            Pump();
        }

        // A press or release raises MouseMove only if the mouse moved, as the plug-in does.
        public static void MouseDown(double x, double y)
        {
            if (mouse.X != x || mouse.Y != y) MouseMove(x, y);
            var target = Captured ?? HitTest(mouse);
            var args = new MouseButtonEventArgs { PagePoint = mouse, OriginalSource = target };
            if (!(target is Control)) SetFocus(App.RootVisual);
            foreach (var e in Chain(target).ToList())
            {
                Guard(() => e.OnMouseLeftButtonDown(args));
                if (args.Handled) break;
            }
            Pump();
        }

        public static void MouseUp(double x, double y)
        {
            if (mouse.X != x || mouse.Y != y) MouseMove(x, y);
            var target = Captured ?? HitTest(mouse);
            var args = new MouseButtonEventArgs { PagePoint = mouse, OriginalSource = target };
            foreach (var e in Chain(target).ToList())
            {
                Guard(() => e.OnMouseLeftButtonUp(args));
                if (args.Handled) break;
            }
            Captured = null;
            Pump();
        }

        public static void KeyDown(Key key) { RaiseKey(key, true); }
        public static void KeyUp(Key key) { RaiseKey(key, false); }

        // Key events go to the focused element, by default the root visual, and bubble up.
        static void RaiseKey(Key key, bool down)
        {
            var args = new KeyEventArgs { Key = key, OriginalSource = focused ?? App.RootVisual };
            foreach (var e in Chain(focused ?? App.RootVisual).ToList())
            {
                Guard(() => { if (down) e.OnKeyDown(args); else e.RaiseKeyUp(args); });
                if (args.Handled) break;
            }
            Pump();
        }

        // Posts async completions (WebClient and the like) back to the frame loop, as Silverlight
        // raises them on the UI thread, and counts the async operations outstanding.
        sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { Runtime.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            public override SynchronizationContext CreateCopy() { return this; }
            public override void OperationStarted() { Interlocked.Increment(ref outstanding); }
            public override void OperationCompleted() { Interlocked.Decrement(ref outstanding); }
        }
    }
}

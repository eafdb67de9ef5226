// Stand-in for the web page and the browser plug-in that start the game: creates App, raises
// Startup, sets up the root visual and Loaded, then runs a script of commands (a file, or standard
// input) on the Silverlight stand-in's frame clock and prints the screen as text.
//   dotnet run --project stubs/SilverlightHost -- [--query key=value] [--flash-tracks FILE] [SCRIPT]
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace SilverlightHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var page = new Page();
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--query")
                {
                    var kv = args[++i].Split('=', 2);
                    page.QueryString[kv[0]] = kv.Length > 1 ? kv[1] : "";
                }
                else if (args[i] == "--flash-tracks") page.FlashTracksFile = args[++i];
                else script = args[i];
            }
            var host = new Host(page, Console.Out);
            host.Start();
            TextReader reader = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = reader.ReadLine()) != null) host.Run(line);
            return 0;
        }
    }

    // Runs the game and the script's commands.
    public class Host
    {
        readonly TextWriter output;
        public Page Page { get; private set; }

        public Host(Page page, TextWriter output)
        {
            Page = page;
            this.output = output;
            page.Output = output;
        }

        public void Start()
        {
            HtmlPage.Page = Page;
            var app = new linerider.Silverlight.Main.App();
            Runtime.Start(app);
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++) Runtime.RunFrame();
        }

        public void Run(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            try { Command(parts); }
            catch (HostException ex) { output.WriteLine("host: " + ex.Message); }
        }

        static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        void Command(string[] p)
        {
            string arg = p.Length > 1 ? p[1] : null;
            switch (p[0])
            {
                case "frames": Frames(int.Parse(arg)); break;
                case "click":
                    {
                        var c = Center(Find(arg));
                        Runtime.MouseDown(c.X, c.Y); Frames(1);
                        Runtime.MouseUp(c.X, c.Y); Frames(1);
                        break;
                    }
                case "over": { var c = Center(Find(arg)); Runtime.MouseMove(c.X, c.Y); Frames(1); break; }
                case "down": Runtime.MouseDown(Num(p[1]), Num(p[2])); Frames(1); break;
                case "move": Runtime.MouseMove(Num(p[1]), Num(p[2])); Frames(1); break;
                case "up": Runtime.MouseUp(Num(p[1]), Num(p[2])); Frames(1); break;
                case "key": Runtime.KeyDown(ParseKey(arg)); Frames(1); Runtime.KeyUp(ParseKey(arg)); Frames(1); break;
                case "keydown": Runtime.KeyDown(ParseKey(arg)); Frames(1); break;
                case "keyup": Runtime.KeyUp(ParseKey(arg)); Frames(1); break;
                case "text":
                    {
                        var box = Find(arg) as TextBox ?? throw new HostException(arg + " is not a TextBox");
                        string old = box.Text, now = p.Length > 2 ? p[2] : "";
                        // The caret goes where typing the change leaves it: after the part that differs.
                        int same = 0, tail = 0;
                        while (same < old.Length && same < now.Length && old[same] == now[same]) same++;
                        while (tail < Math.Min(old.Length, now.Length) - same && old[old.Length - 1 - tail] == now[now.Length - 1 - tail]) tail++;
                        box.Select(now.Length - tail, 0);
                        // Setting Text replaces the content in one step and sends no key events,
                        // while a user in a browser would type it key by key.
                        Runtime.Guard(() => box.Text = now);
                        Runtime.Pump();
                        break;
                    }
                case "select":
                    {
                        var list = Find(arg) as ListBox ?? throw new HostException(arg + " is not a ListBox");
                        Runtime.Guard(() => list.SelectedIndex = int.Parse(p[2]));
                        Runtime.Pump();
                        break;
                    }
                case "page":
                    {
                        object target;
                        if (!HtmlPage.ScriptableObjects.TryGetValue("SLObj", out target)) throw new HostException("no scriptable object registered");
                        var method = target.GetType().GetMethod("MessengerCallback");
                        output.WriteLine("page -> MessengerCallback(" + arg + ", " + (p.Length > 2 ? p[2] : "") + ")");
                        Runtime.Guard(() => method.Invoke(target, new object[] { arg, p.Length > 2 ? p[2] : "" }));
                        Runtime.Pump();
                        break;
                    }
                case "dump": output.Write(Dump()); break;
                default: throw new HostException("unknown command: " + p[0]);
            }
        }

        static Key ParseKey(string name)
        {
            Key key;
            if (name == null || !char.IsLetter(name[0]) || !Enum.TryParse(name, true, out key)) throw new HostException("unknown key: " + name);
            return key;
        }

        static bool Visible(UIElement e) { return e.Visibility == Visibility.Visible; }

        static IEnumerable<FrameworkElement> VisibleTree(UIElement e)
        {
            if (!Visible(e)) yield break;
            if (e is FrameworkElement) yield return (FrameworkElement)e;
            foreach (var c in Layout.ZOrder(e))
                foreach (var d in VisibleTree(c)) yield return d;
        }

        // The first visible element of that name, root visual first, then the open popup;
        // "Owner.Name" picks it inside the named control.
        public FrameworkElement Find(string name)
        {
            if (name == null) throw new HostException("a name is needed");
            IEnumerable<UIElement> roots = Runtime.Roots;
            var parts = name.Split('.');
            FrameworkElement found = null;
            foreach (var part in parts)
            {
                found = roots.SelectMany(VisibleTree).FirstOrDefault(e => e.Name == part && e != found);
                if (found == null) throw new HostException("no visible element named " + name);
                roots = new UIElement[] { found };
            }
            return found;
        }

        static Point Center(FrameworkElement e)
        {
            Layout.Update();
            var b = e.Bounds;
            return new Point(b.X + b.Width / 2, b.Y + b.Height / 2);
        }

        // One line per visible element, indented by depth, then the open popups.
        public string Dump()
        {
            Layout.Update();
            var sb = new StringBuilder();
            foreach (var root in Runtime.Roots)
            {
                if (root is Popup) sb.AppendLine("popup:");
                DumpElement(sb, root, 0);
            }
            return sb.ToString();
        }

        static string F(double d) { return d.ToString("0.##", CultureInfo.InvariantCulture); }

        static void DumpElement(StringBuilder sb, UIElement e, int depth)
        {
            if (!Visible(e)) return;
            var b = e.Bounds;
            sb.Append(' ', depth * 2).Append(e.GetType().Name);
            var fe = e as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name)) sb.Append(" ").Append(fe.Name);
            sb.Append(" @").Append(F(b.X)).Append(',').Append(F(b.Y)).Append(' ').Append(F(b.Width)).Append('x').Append(F(b.Height));
            if (e is TextBlock) sb.Append(" \"").Append(((TextBlock)e).Text).Append('"');
            if (e is TextBox) sb.Append(" \"").Append(((TextBox)e).Text).Append('"');
            if (e is ContentControl && ((ContentControl)e).Content is string) sb.Append(" \"").Append(((ContentControl)e).Content).Append('"');
            if (e is ListBox) sb.Append(" selected=").Append(((ListBox)e).SelectedIndex);
            if (e is ToggleButton) sb.Append(" checked=").Append(((ToggleButton)e).IsChecked);
            if (e is Slider) sb.Append(" value=").Append(F(((Slider)e).Value));
            if (e is MediaElement) { var me = (MediaElement)e; sb.Append(" ").Append(me.CurrentState).Append(" source=").Append(me.Source).Append(" volume=").Append(F(me.Volume)); }
            if (e.Opacity < 1) sb.Append(" opacity=").Append(F(e.Opacity));
            var shape = e as Shape;
            if (shape != null)
            {
                if (shape.Stroke != null) sb.Append(" stroke=").Append(shape.Stroke);
                if (shape.Fill != null) sb.Append(" fill=").Append(shape.Fill);
            }
            if (e is Path && ((Path)e).Data != null) sb.Append(" data=\"").Append(((Path)e).Data.ToString().Trim()).Append('"');
            if (e is Line) { var l = (Line)e; sb.Append(" line=").Append(F(l.X1)).Append(',').Append(F(l.Y1)).Append("->").Append(F(l.X2)).Append(',').Append(F(l.Y2)); }
            if (e.RenderTransform != null && e.RenderTransform.ToString() != "") sb.Append(" transform=").Append(e.RenderTransform);
            sb.AppendLine();
            foreach (var c in Layout.ZOrder(e)) DumpElement(sb, c, depth + 1);
        }
    }

    class HostException : Exception
    {
        public HostException(string message) : base(message) { }
    }
}

// Stand-in for Silverlight's layout pass, reduced to what hit-testing and the host's dump need:
// absolute position and size of each element from Canvas.Left/Top, Margin, alignment, Grid rows
// and columns, and StackPanel stacking. No rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows
{
    public static class Layout
    {
        public static void Update()
        {
            var app = Application.Current;
            if (app == null) return;
            if (app.RootVisual != null) Arrange(app.RootVisual, 0, 0, app.Host.Content.ActualWidth, app.Host.Content.ActualHeight, true, true);
            foreach (var p in Runtime.OpenPopups)
            {
                p.Bounds = new Rect(p.HorizontalOffset, p.VerticalOffset, 0, 0);
                if (p.Child != null) Arrange(p.Child, p.HorizontalOffset, p.VerticalOffset, 0, 0, false, false);
            }
        }

        // Children in the order they were added: the last is on top.
        public static IEnumerable<UIElement> ZOrder(UIElement e)
        {
            // Any z-index setting is ignored here, unlike Silverlight.
            return e.VisualChildren.ToList();
        }

        static double Size(double set, double available, bool stretch, double natural, double margins)
        {
            if (!double.IsNaN(set)) return set;
            if (stretch) return Math.Max(0, available - margins);
            return natural;
        }

        // Places the element in the slot (x, y, w, h) of its parent, then its children.
        static void Arrange(UIElement e, double x, double y, double w, double h, bool stretchW, bool stretchH)
        {
            var fe = e as FrameworkElement;
            double width = 0, height = 0;
            if (fe != null)
            {
                var m = fe.Margin;
                var natural = Natural(fe);
                stretchW &= fe.HorizontalAlignment == HorizontalAlignment.Stretch;
                stretchH &= fe.VerticalAlignment == VerticalAlignment.Stretch;
                width = Size(fe.Width, w, stretchW, natural.Width, m.Left + m.Right);
                height = Size(fe.Height, h, stretchH, natural.Height, m.Top + m.Bottom);
                x += Align((int)fe.HorizontalAlignment, w, width, m.Left, m.Right);
                y += Align((int)fe.VerticalAlignment, h, height, m.Top, m.Bottom);
            }
            e.Bounds = new Rect(x, y, width, height);

            var grid = e as Grid;
            var stack = e as StackPanel;
            double offset = 0;
            foreach (var c in e.VisualChildren)
            {
                if (e is Canvas)
                    Arrange(c, x + (double)c.GetValue(Canvas.LeftProperty), y + (double)c.GetValue(Canvas.TopProperty), 0, 0, false, false);
                else if (grid != null)
                {
                    var cell = Cell(grid, c, width, height);
                    Arrange(c, x + cell.X, y + cell.Y, cell.Width, cell.Height, true, true);
                }
                else if (stack != null || e is ItemsControl) // an ItemsControl's default panel stacks its items
                {
                    bool horizontal = stack != null && stack.Orientation == Orientation.Horizontal;
                    if (horizontal) Arrange(c, x + offset, y, 0, height, false, true);
                    else Arrange(c, x, y + offset, width, 0, true, false);
                    var m = c is FrameworkElement ? ((FrameworkElement)c).Margin : new Thickness();
                    offset += horizontal ? c.Bounds.Width + m.Left + m.Right : c.Bounds.Height + m.Top + m.Bottom;
                }
                else
                    Arrange(c, x, y, width, height, true, true);
            }
        }

        // Offset inside the slot for an alignment (Left/Top = 0, Center = 1, Right/Bottom = 2, Stretch = 3).
        static double Align(int alignment, double slot, double size, double before, double after)
        {
            if (alignment == 1 && slot > 0) return before + (slot - before - after - size) / 2;
            if (alignment == 2 && slot > 0) return slot - after - size;
            return before;
        }

        static Size Natural(FrameworkElement fe)
        {
            var n = fe.NaturalSize;
            var grid = fe as Grid;
            if (grid != null)
            {
                // A grid's natural size counts only pixel rows and columns; star and auto tracks
                // add nothing, where Silverlight measures their content.
                double w = grid.ColumnDefinitions.Sum(c => c.Width.GridUnitType == GridUnitType.Pixel ? c.Width.Value : 0);
                double h = grid.RowDefinitions.Sum(r => r.Height.GridUnitType == GridUnitType.Pixel ? r.Height.Value : 0);
                return new Size(w, h);
            }
            var stack = fe as StackPanel;
            if (stack != null)
            {
                double w = 0, h = 0;
                foreach (var c in stack.Children.OfType<FrameworkElement>())
                {
                    var s = Natural(c);
                    double cw = double.IsNaN(c.Width) ? s.Width : c.Width, ch = double.IsNaN(c.Height) ? s.Height : c.Height;
                    if (stack.Orientation == Orientation.Horizontal) { w += cw + c.Margin.Left + c.Margin.Right; h = Math.Max(h, ch); }
                    else { h += ch + c.Margin.Top + c.Margin.Bottom; w = Math.Max(w, cw); }
                }
                return new Size(w, h);
            }
            var content = (fe is ContentControl ? ((ContentControl)fe).Content : null) as FrameworkElement;
            if (content != null && !(fe is Popup))
            {
                var s = Natural(content);
                return new Size(double.IsNaN(content.Width) ? s.Width : content.Width, double.IsNaN(content.Height) ? s.Height : content.Height);
            }
            return n;
        }

        // The slot of a child of a grid: pixel rows and columns as set, the rest shared out.
        static Rect Cell(Grid grid, UIElement c, double width, double height)
        {
            int row = (int)c.GetValue(Grid.RowProperty), col = (int)c.GetValue(Grid.ColumnProperty);
            var cols = Tracks(grid.ColumnDefinitions.Select(d => d.Width).ToList(), width);
            var rows = Tracks(grid.RowDefinitions.Select(d => d.Height).ToList(), height);
            col = Math.Min(col, cols.Count - 1);
            row = Math.Min(row, rows.Count - 1);
            return new Rect(cols.Take(col).Sum(), rows.Take(row).Sum(), cols[col], rows[row]);
        }

        static List<double> Tracks(List<GridLength> defs, double total)
        {
            if (defs.Count == 0) return new List<double> { total };
            double fixedSum = defs.Where(d => d.GridUnitType == GridUnitType.Pixel).Sum(d => d.Value);
            // Every non-pixel track, Auto included, is treated as a star that shares the remainder
            // by its Value, where Silverlight sizes Auto to content; with a width of 300 and
            // columns 100px, 1* and 2*, the shares are 100, 66.7 and 133.3.
            double stars = defs.Where(d => d.GridUnitType != GridUnitType.Pixel).Sum(d => d.Value);
            return defs.Select(d => d.GridUnitType == GridUnitType.Pixel ? d.Value : stars > 0 ? Math.Max(0, total - fixedSum) * d.Value / stars : 0).ToList();
        }
    }
}

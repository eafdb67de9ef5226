/*
 * Draws line art by writing XAML Path markup as text and parsing it only when a path ends.
 * lineStyle opens a Path element with stroke settings, moveTo and lineTo append path commands, and
 * EndLine closes the element, loads it with XamlReader and puts it on parentCanvas, which must be
 * set first. Each finished path is kept in lines, so clear can take them all off the canvas again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Globalization;
using PelvoMex;


namespace LineRiderSL
{
    public class LineObject : Sprite
    {
        public Canvas parentCanvas;
        public List<FrameworkElement> lines = new List<FrameworkElement>();
        public bool bLineActive;
        public bool bLineHasPathData;
        public string lineStyleStr = "";

        public void clear()
        {
            for (int i = 0; i < lines.Count; i++)
                parentCanvas.Children.Remove(lines[i]);
            lines.Clear();

            lineStyleStr = "";
            bLineActive = false;
            bLineHasPathData = false;
        }
        /// <summary>
        /// Calling lineStyle while a path is open ends that path first, so each style change starts
        /// a new Path element.
        /// </summary>
        public void lineStyle(double width, uint color, bool bPixelHinting, string noScale, string capsStyle, string jointStyle)
        {
            if (bLineActive)
                EndLine();

            // Stroke and Fill share the color, written as hex with at least four digits, so 0x12
            // becomes "#0012".
            lineStyleStr += string.Format(CultureInfo.InvariantCulture, "<Path xmlns=\"http://schemas.microsoft.com/client/2007\" StrokeThickness=\"{0}\" Stroke=\"#{1:x4}\" Fill=\"#{1:x4}\" ", width, color);

            if (bPixelHinting)
            {
            }

            if (noScale != "")
            {
            }

            if (capsStyle == "round")
            {
                lineStyleStr += string.Format("StrokeStartLineCap=\"Round\" StrokeEndLineCap=\"Round\" ");
            }
            else if (capsStyle == "squad")
            {
                lineStyleStr += string.Format("StrokeStartLineCap=\"Round\" StrokeEndLineCap=\"Square\" ");
            }

            if (jointStyle == "round")
            {
                lineStyleStr += string.Format("StrokeLineJoin=\"Round\" ");
            }
            else if (jointStyle == "miter")
            {
                lineStyleStr += string.Format("StrokeLineJoin=\"Miter\" ");
            }

            lineStyleStr += "Data=\"";

            bLineActive = true;
        }
        public void EndLine()
        {
            // A path that got no moveTo or lineTo is dropped instead of loaded, and the buffer is
            // reset either way.
            if (bLineHasPathData)
            {
                lineStyleStr += "\"/>";

                Path path = XamlReader.Load(lineStyleStr) as Path;
                path.IsHitTestVisible = false;
                lines.Insert(lines.Count, path);
                // Inserting at index 0 puts each new path behind every child already on the
                // canvas.
                parentCanvas.Children.Insert(0, lines[lines.Count - 1]);
            }

            lineStyleStr = "";
            bLineActive = false;
            bLineHasPathData = false;
        }
        public void moveTo(double x, double y)
        {
            // Invariant culture keeps a dot as the decimal separator, so the path data parses in
            // any locale.
            lineStyleStr += string.Format(CultureInfo.InvariantCulture, "M {0:g},{1:g} ", x, y);
            bLineHasPathData = true;
        }
        public void lineTo(double x, double y)
        {
            lineStyleStr += string.Format(CultureInfo.InvariantCulture, "L {0:g},{1:g} ", x, y);
            bLineHasPathData = true;
        }
    }


}

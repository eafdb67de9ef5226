// Stand-in for Silverlight's System.Windows.Media, Media.Imaging and Shapes: brushes, colours,
// transforms, geometry kept as data, and the shapes. No rendering.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace System.Windows
{
    public struct FontWeight
    {
        internal string Name;
        public override string ToString() { return Name ?? "Normal"; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        internal static GridLength Star { get { return new GridLength(1, GridUnitType.Star); } }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public override string ToString() { return Color.ToString(); }
    }

    public class ImageSource : DependencyObject { }

    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped, Individualizing, AcquiringLicense }

    public class Transform : DependencyObject { }

    public class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), 1.0);
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), 1.0);
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public override string ToString() { return string.Format(Globalization.CultureInfo.InvariantCulture, "scale({0:0.###},{1:0.###})", ScaleX, ScaleY); }
    }

    public class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), 0.0);
        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
        public override string ToString() { return string.Format(Globalization.CultureInfo.InvariantCulture, "rotate({0:0.###})", Angle); }
    }

    public class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), 0.0);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), 0.0);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
        public override string ToString() { return string.Format(Globalization.CultureInfo.InvariantCulture, "translate({0:0.###},{1:0.###})", X, Y); }
    }

    public class TransformCollection : Collection<Transform> { }

    public class TransformGroup : Transform
    {
        public TransformCollection Children { get; private set; } = new TransformCollection();
        public override string ToString() { return string.Join(" ", Children); }
    }

    public class Geometry : DependencyObject
    {
        // Path markup (Data="M 0,0 L 10,10") is kept as written.
        internal string Markup;
        public override string ToString() { return Markup ?? ""; }
    }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public enum SweepDirection { Counterclockwise, Clockwise }

    public class PathSegment : DependencyObject { }

    /// <summary>
    /// This ArcSegment has no RotationAngle or IsLargeArc property, which Silverlight's has; its
    /// string always writes 0 for both, so an arc given either in markup fails as an unknown
    /// property here.
    /// </summary>
    public class ArcSegment : PathSegment
    {
        public Point Point { get; set; }
        public Size Size { get; set; }
        public SweepDirection SweepDirection { get; set; }
        public override string ToString() { return string.Format("A {0:0.#},{1:0.#} 0 0 {2} {3:0.#},{4:0.#}", Size.Width, Size.Height, (int)SweepDirection, Point.X, Point.Y); }
    }

    public class PathSegmentCollection : Collection<PathSegment> { }

    public class PathFigure : DependencyObject
    {
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public PathSegmentCollection Segments { get; private set; } = new PathSegmentCollection();
        public override string ToString() { return string.Format("M {0:0.#},{1:0.#} ", StartPoint.X, StartPoint.Y) + string.Join(" ", Segments) + (IsClosed ? " Z" : ""); }
    }

    public class PathFigureCollection : Collection<PathFigure> { }

    public class PathGeometry : Geometry
    {
        public PathFigureCollection Figures { get; private set; } = new PathFigureCollection();
        public override string ToString() { return string.Join(" ", Figures); }
    }

    public class PointCollection : Collection<Point> { }

    public enum PenLineCap { Flat, Square, Round, Triangle }
    public enum PenLineJoin { Miter, Bevel, Round }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        /// <summary>
        /// The URI is ignored in this stub: no UriSource is kept and nothing is fetched. In
        /// Silverlight, this constructor sets UriSource and the image is downloaded and decoded.
        /// </summary>
        public BitmapImage(Uri uriSource) { }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
        public PenLineCap StrokeStartLineCap { get; set; }
        public PenLineCap StrokeEndLineCap { get; set; }
        public PenLineJoin StrokeLineJoin { get; set; }
        /// <summary>
        /// Here only a Fill makes a shape take the mouse, and then over its whole layout rectangle.
        /// Silverlight hit-tests the drawn fill and stroke geometry, so a stroked outline or a Line
        /// is hit there but never in this stub.
        /// </summary>
        internal override bool HitsItself { get { return Fill != null; } }
    }

    public class Rectangle : Shape { }

    public class Ellipse : Shape { }

    public class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }

    public class Path : Shape
    {
        public Geometry Data { get; set; }
    }

    public class Polygon : Shape
    {
        public PointCollection Points { get; set; } = new PointCollection();
    }
}

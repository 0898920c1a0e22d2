// Stand-in for the Silverlight runtime (not the real one): VisualTreeHelper, transforms, projections, brushes,
// colors, image sources, fonts, and the Rectangle shape. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            if (reference == null) throw new ArgumentNullException("reference");
            var e = reference as UIElement;
            return e == null ? null : e.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            if (reference == null) throw new ArgumentNullException("reference");
            var e = reference as UIElement;
            return e == null ? 0 : e.VisualChildCount;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            if (reference == null) throw new ArgumentNullException("reference");
            var e = reference as UIElement;
            if (e == null || childIndex < 0 || childIndex >= e.VisualChildCount) throw new ArgumentOutOfRangeException("childIndex");
            return e.GetVisualChild(childIndex);
        }

        // Elements of the subtree hit at a point in root coordinates, topmost first (see TreeHelper.HitTest for the rule).
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return TreeHelper.HitTest(intersectingPoint, subtree);
        }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        internal GeneralTransform() { }
        public Point Transform(Point point) => Apply(point);
        internal abstract Point Apply(Point p);
    }

    public abstract class Transform : GeneralTransform
    {
        internal Transform() { }
    }

    // Only the offsets are modelled (the stand-in's transforms are translations).
    public struct Matrix
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public override string ToString() => OffsetX.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + OffsetY.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class MatrixTransform : Transform
    {
        public MatrixTransform() { }
        public Matrix Matrix { get; set; }
        internal override Point Apply(Point p) => new Point(p.X + Matrix.OffsetX, p.Y + Matrix.OffsetY);
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public TranslateTransform() { }
        public double X { get => (double)GetValue(XProperty); set => SetValue(XProperty, value); }
        public double Y { get => (double)GetValue(YProperty); set => SetValue(YProperty, value); }
        internal override Point Apply(Point p) => new Point(p.X + X, p.Y + Y);
    }

    // Stored and animatable; as a RenderTransform it does not change layout, hit testing or TransformToVisual here.
    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public ScaleTransform() { }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        /// <summary>
        /// CenterX and CenterY are plain properties here, so unlike Silverlight's, which are
        /// dependency properties, they cannot be animated or set by a Style Setter.
        /// </summary>
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override Point Apply(Point p) => new Point(CenterX + (p.X - CenterX) * ScaleX, CenterY + (p.Y - CenterY) * ScaleY);
    }

    public abstract class Projection : DependencyObject
    {
        internal Projection() { }
    }

    // Stored and animatable only.
    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = DependencyProperty.Register("RotationX", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public PlaneProjection() { CenterOfRotationX = CenterOfRotationY = 0.5; }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        /// <summary>
        /// CenterOfRotationX and CenterOfRotationY are plain properties here, unlike Silverlight's
        /// dependency properties, so they cannot be animated or set by a Style Setter.
        /// </summary>
        public double CenterOfRotationX { get; set; }
        public double CenterOfRotationY { get; set; }
    }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public abstract class Brush : DependencyObject
    {
        internal Brush() { }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), new PropertyMetadata(new Color()));
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public override string ToString() => Color.ToString();
    }

    // Subclassable (protected constructor) so that a host or a test can supply an image.
    public abstract class ImageSource : DependencyObject
    {
        protected ImageSource() { }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) => Source = familyName;
        public string Source { get; private set; }
        public override bool Equals(object o) { var f = o as FontFamily; return f != null && f.Source == Source; }
        public override int GetHashCode() => Source == null ? 0 : Source.GetHashCode();
        public override string ToString() => Source;
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.RegisterCore("Fill", typeof(Brush), typeof(Shape), null, false, Affects.None);
        internal Shape() { }
        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        /// <summary>
        /// Only a non-null Fill makes a shape hittable here, and this Shape has no Stroke; in
        /// Silverlight a shape's stroke is hit as well.
        /// </summary>
        internal override bool HitsContent(Point local) => Fill != null;
    }

    // Natural size 0 (Width/Height give it one); it fills the space it is arranged in.
    public sealed class Rectangle : Shape
    {
        public Rectangle() { }
        protected override Size MeasureOverride(Size availableSize) => new Size();
        protected override Size ArrangeOverride(Size finalSize) => finalSize;
    }
}

// Stand-in for the Silverlight runtime (not the real one): value types, enums and small classes of System.Windows.
using System;
using System.Globalization;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point a, Point b) => !(a == b);
        public override bool Equals(object o) => o is Point && (Point)o == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31);
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    // As in Silverlight, a negative width or height throws ArgumentException (Size.Empty is the one exception).
    public struct Size
    {
        private double _w, _h;
        public Size(double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            _w = width; _h = height;
        }
        public double Width
        {
            get { return _w; }
            set { if (IsEmpty) throw new InvalidOperationException("Cannot modify Size.Empty."); if (value < 0) throw new ArgumentException("Width cannot be negative."); _w = value; }
        }
        public double Height
        {
            get { return _h; }
            set { if (IsEmpty) throw new InvalidOperationException("Cannot modify Size.Empty."); if (value < 0) throw new ArgumentException("Height cannot be negative."); _h = value; }
        }
        public static Size Empty { get { Size s = new Size(); s._w = double.NegativeInfinity; s._h = double.NegativeInfinity; return s; } }
        public bool IsEmpty => _w < 0;
        public static bool operator ==(Size a, Size b) => a._w == b._w && a._h == b._h;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size && (Size)o == this;
        public override int GetHashCode() => _w.GetHashCode() ^ (_h.GetHashCode() * 31);
        public override string ToString() { return IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0},{1}", _w, _h); }
    }

    public struct Rect
    {
        private double _x, _y, _w, _h;
        public Rect(double x, double y, double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            _x = x; _y = y; _w = width; _h = height;
        }
        public Rect(Point location, Size size)
        {
            if (size.IsEmpty) { this = Empty; return; }
            _x = location.X; _y = location.Y; _w = size.Width; _h = size.Height;
        }
        public Rect(Size size) : this(new Point(), size) { }
        public double X { get { return _x; } set { if (IsEmpty) throw new InvalidOperationException("Cannot modify Rect.Empty."); _x = value; } }
        public double Y { get { return _y; } set { if (IsEmpty) throw new InvalidOperationException("Cannot modify Rect.Empty."); _y = value; } }
        public double Width { get { return _w; } set { if (IsEmpty) throw new InvalidOperationException("Cannot modify Rect.Empty."); if (value < 0) throw new ArgumentException("Width cannot be negative."); _w = value; } }
        public double Height { get { return _h; } set { if (IsEmpty) throw new InvalidOperationException("Cannot modify Rect.Empty."); if (value < 0) throw new ArgumentException("Height cannot be negative."); _h = value; } }
        public double Left => _x;
        public double Top => _y;
        public double Right => IsEmpty ? double.NegativeInfinity : _x + _w;
        public double Bottom => IsEmpty ? double.NegativeInfinity : _y + _h;
        public static Rect Empty { get { Rect r = new Rect(); r._x = r._y = double.PositiveInfinity; r._w = r._h = double.NegativeInfinity; return r; } }
        public bool IsEmpty => _w < 0;
        public bool Contains(Point p) => !IsEmpty && p.X >= _x && p.X <= _x + _w && p.Y >= _y && p.Y <= _y + _h;
        internal Size Size => IsEmpty ? Size.Empty : new Size(_w, _h);
        public static bool operator ==(Rect a, Rect b) => a._x == b._x && a._y == b._y && a._w == b._w && a._h == b._h;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public override bool Equals(object o) => o is Rect && (Rect)o == this;
        public override int GetHashCode() => _x.GetHashCode() ^ _y.GetHashCode() * 7 ^ _w.GetHashCode() * 31 ^ _h.GetHashCode() * 131;
        public override string ToString() { return IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", _x, _y, _w, _h); }
    }

    /// <summary>
    /// No == or != operator is defined here, unlike Silverlight's Thickness, which has both; Equals
    /// falls back to the default field-by-field struct comparison.
    /// </summary>
    public struct Thickness
    {
        public Thickness(double uniformLength) : this() => Left = Top = Right = Bottom = uniformLength;
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom); }
    }

    // Auto is the 0 member, so new GridLength() means Auto.
    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }

    public struct GridLength
    {
        private readonly double _value;
        private readonly GridUnitType _type;
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0) throw new ArgumentException("Invalid GridLength value.");
            _value = type == GridUnitType.Auto ? 1.0 : value; _type = type;
        }
        public static GridLength Auto => new GridLength(1.0, GridUnitType.Auto);
        public double Value => _type == GridUnitType.Auto ? 1.0 : _value;
        public GridUnitType GridUnitType => _type;
        public bool IsAuto => _type == GridUnitType.Auto;
        public bool IsStar => _type == GridUnitType.Star;
        public bool IsAbsolute => _type == GridUnitType.Pixel;
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public struct Duration
    {
        private readonly TimeSpan _ts;
        private readonly int _kind; // 0 Automatic, 1 TimeSpan, 2 Forever
        public Duration(TimeSpan timeSpan) { _ts = timeSpan; _kind = 1; }
        private Duration(int kind) { _ts = TimeSpan.Zero; _kind = kind; }
        public static Duration Automatic => new Duration(0);
        public static Duration Forever => new Duration(2);
        public bool HasTimeSpan => _kind == 1;
        public TimeSpan TimeSpan { get { if (_kind != 1) throw new InvalidOperationException("Duration has no TimeSpan."); return _ts; } }
        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
        public override string ToString() => _kind == 0 ? "Automatic" : _kind == 2 ? "Forever" : _ts.ToString();
    }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum Visibility { Visible, Collapsed }

    // Only stored (copied from control to control); nothing is drawn.
    public struct FontStyle { }
    /// <summary>
    /// Neither FontStyle nor FontWeight has a field, so every value equals every other and Bold
    /// cannot be told from Normal; in Silverlight the two weights are different values.
    /// </summary>
    public struct FontWeight { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    // As in Silverlight, Handled lives on the key and mouse-button arguments, not here.
    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }
        public object OriginalSource { get; internal set; }
    }

    public sealed class PropertyPath : DependencyObject
    {
        public PropertyPath(object parameter)
        {
            DependencyProperty = parameter as DependencyProperty;
            if (DependencyProperty != null) Path = DependencyProperty.Name;
            else if (parameter is string) Path = (string)parameter;
            else throw new ArgumentException("PropertyPath needs a DependencyProperty or a string.");
        }
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
            if (pathParameters != null && pathParameters.Length > 0) DependencyProperty = pathParameters[0] as DependencyProperty;
        }
        public string Path { get; private set; }
        internal DependencyProperty DependencyProperty { get; private set; }

        // Resolves the path on a target: the DP itself, "Name", "(Name)", "(Owner.Name)" or "Owner.Name".
        internal DependencyProperty Resolve(Type targetType)
        {
            if (DependencyProperty != null) return DependencyProperty;
            string p = (Path ?? "").Trim();
            if (p.StartsWith("(") && p.EndsWith(")")) p = p.Substring(1, p.Length - 2);
            int colon = p.IndexOf(':');
            if (colon >= 0) p = p.Substring(colon + 1);
            int dot = p.LastIndexOf('.');
            if (dot < 0) return DependencyProperty.Lookup(targetType, p);
            string owner = p.Substring(0, dot), name = p.Substring(dot + 1);
            return DependencyProperty.LookupByOwnerName(owner, name) ?? DependencyProperty.Lookup(targetType, name);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public TemplateVisualStateAttribute() { }
        public string Name { get; set; }
        public string GroupName { get; set; }
    }
}

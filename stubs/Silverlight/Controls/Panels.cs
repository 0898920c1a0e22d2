// Stand-in for the Silverlight runtime (not the real one): Panel and its children collection, Canvas, StackPanel, Grid and Border.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.RegisterCore("Background", typeof(Brush), typeof(Panel), null, false, Affects.None);

        private readonly UIElementCollection _children;

        protected Panel() => _children = new UIElementCollection(this);

        public UIElementCollection Children => _children;
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }

        internal override int VisualChildCount => _children.Count;
        internal override UIElement GetVisualChild(int index) => _children[index];
        internal override bool HitsContent(Point local) => Background != null;

        // An SL Panel has no layout of its own: the base measures nothing and returns the final size.
        protected override Size MeasureOverride(Size availableSize) => new Size();
        protected override Size ArrangeOverride(Size finalSize) => finalSize;
    }

    // Children of a panel: adding sets the visual parent (an element already parented elsewhere throws).
    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        private readonly Panel _owner;
        internal UIElementCollection(Panel owner) => _owner = owner;
        internal override void Attach(UIElement item) { base.Attach(item); _owner.AddVisualChild(item); }
        internal override void Detach(UIElement item) => _owner.RemoveVisualChild(item);
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterCore("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0), true, Affects.ParentArrange);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterCore("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0), true, Affects.ParentArrange);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterCore("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0), true, Affects.None);

        public Canvas() { }

        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
        public static int GetZIndex(UIElement element) => (int)element.GetValue(ZIndexProperty);
        public static void SetZIndex(UIElement element, int value) => element.SetValue(ZIndexProperty, value);

        // Children are measured with infinity and placed at Left/Top with their desired size; the canvas itself wants no space.
        protected override Size MeasureOverride(Size availableSize)
        {
            var inf = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement c in Children) c.Measure(inf);
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement c in Children)
            {
                double x = GetLeft(c), y = GetTop(c);
                c.Arrange(new Rect(double.IsNaN(x) ? 0 : x, double.IsNaN(y) ? 0 : y, c.DesiredSize.Width, c.DesiredSize.Height));
            }
            return finalSize;
        }
    }

    public enum Orientation { Vertical, Horizontal }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.RegisterCore("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical), false, Affects.Measure);

        public StackPanel() { }

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool h = Orientation == Orientation.Horizontal;
            var constraint = h ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity);
            double along = 0, across = 0;
            foreach (UIElement c in Children)
            {
                c.Measure(constraint);
                along += h ? c.DesiredSize.Width : c.DesiredSize.Height;
                across = Math.Max(across, h ? c.DesiredSize.Height : c.DesiredSize.Width);
            }
            return h ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool h = Orientation == Orientation.Horizontal;
            double pos = 0;
            foreach (UIElement c in Children)
            {
                if (h) { c.Arrange(new Rect(pos, 0, c.DesiredSize.Width, finalSize.Height)); pos += c.DesiredSize.Width; }
                else { c.Arrange(new Rect(0, pos, finalSize.Width, c.DesiredSize.Height)); pos += c.DesiredSize.Height; }
            }
            return finalSize;
        }
    }

    public abstract class DefinitionBase : DependencyObject
    {
        internal Grid Owner;
        internal double Size, Offset;
        internal DefinitionBase() { }
        internal abstract GridLength Length { get; }
        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            if (Owner != null) Owner.InvalidateMeasure();
        }
    }

    public sealed class RowDefinition : DefinitionBase
    {
        /// <summary>
        /// RowDefinition here has only Height; Silverlight's also has MinHeight and MaxHeight,
        /// which its Grid applies while sizing rows.
        /// </summary>
        public static readonly DependencyProperty HeightProperty = DependencyProperty.RegisterCore("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)), false, Affects.None);
        public RowDefinition() { }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public double ActualHeight => Size;
        internal override GridLength Length => Height;
    }

    public sealed class ColumnDefinition : DefinitionBase
    {
        /// <summary>
        /// ColumnDefinition here has only Width; Silverlight's also has MinWidth and MaxWidth,
        /// which its Grid applies while sizing columns.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.RegisterCore("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)), false, Affects.None);
        public ColumnDefinition() { }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double ActualWidth => Size;
        internal override GridLength Length => Width;
    }

    public abstract class DefinitionCollection<T> : PresentationFrameworkCollection<T> where T : DefinitionBase
    {
        private readonly Grid _owner;
        internal DefinitionCollection(Grid owner) => _owner = owner;
        internal override void Attach(T d)
        {
            base.Attach(d);
            if (d.Owner != null) throw new ArgumentException("The definition already belongs to a Grid.");
            d.Owner = _owner;
        }
        internal override void Detach(T d) => d.Owner = null;
        internal override void Changed(System.Collections.Specialized.NotifyCollectionChangedAction a, object n, object o, int i) => _owner.InvalidateMeasure();
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { internal RowDefinitionCollection(Grid g) : base(g) { } }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { internal ColumnDefinitionCollection(Grid g) : base(g) { } }

    // Grid with Pixel, Auto and Star rows/columns and spans (a plain version of SL's sizing rules).
    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterCore("Row", typeof(int), typeof(Grid), new PropertyMetadata(0), true, Affects.ParentMeasure);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterCore("Column", typeof(int), typeof(Grid), new PropertyMetadata(0), true, Affects.ParentMeasure);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterCore("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1), true, Affects.ParentMeasure);
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterCore("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1), true, Affects.ParentMeasure);

        private readonly RowDefinitionCollection _rows;
        private readonly ColumnDefinitionCollection _cols;

        public Grid() { _rows = new RowDefinitionCollection(this); _cols = new ColumnDefinitionCollection(this); }

        public RowDefinitionCollection RowDefinitions => _rows;
        public ColumnDefinitionCollection ColumnDefinitions => _cols;

        public static int GetRow(FrameworkElement element) => (int)element.GetValue(RowProperty);
        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);
        public static int GetColumn(FrameworkElement element) => (int)element.GetValue(ColumnProperty);
        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
        public static int GetRowSpan(FrameworkElement element) => (int)element.GetValue(RowSpanProperty);
        public static void SetRowSpan(FrameworkElement element, int value) => element.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(FrameworkElement element) => (int)element.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(FrameworkElement element, int value) => element.SetValue(ColumnSpanProperty, value);

        private sealed class Def { public GridUnitType Type; public double Value, Size, Start; }

        private struct Cell { public UIElement El; public int C0, C1, R0, R1; }

        private Def[] _c, _r;

        private static Def[] Build<T>(DefinitionCollection<T> defs) where T : DefinitionBase
        {
            if (defs.Count == 0) return new[] { new Def { Type = GridUnitType.Star, Value = 1 } };
            var a = new Def[defs.Count];
            for (int i = 0; i < a.Length; i++) { GridLength l = defs[i].Length; a[i] = new Def { Type = l.GridUnitType, Value = l.Value }; }
            return a;
        }

        private Cell[] Cells()
        {
            var cells = new Cell[Children.Count];
            for (int i = 0; i < cells.Length; i++)
            {
                UIElement e = Children[i];
                int c = Clamp((int)e.GetValue(ColumnProperty), _c.Length), r = Clamp((int)e.GetValue(RowProperty), _r.Length);
                int cs = Math.Max(1, (int)e.GetValue(ColumnSpanProperty)), rs = Math.Max(1, (int)e.GetValue(RowSpanProperty));
                cells[i] = new Cell { El = e, C0 = c, C1 = Math.Min(_c.Length, c + cs), R0 = r, R1 = Math.Min(_r.Length, r + rs) };
            }
            return cells;
        }

        private static int Clamp(int i, int n) => Math.Max(0, Math.Min(i, n - 1));

        private static bool HasStar(Def[] d, int a, int b) { for (int i = a; i < b; i++) if (d[i].Type == GridUnitType.Star) return true; return false; }

        // Constraint for a span: pixels and resolved sizes add up; Auto (or unresolved Star) is unbounded.
        private static double Constraint(Def[] d, int a, int b, bool starsResolved)
        {
            double s = 0;
            for (int i = a; i < b; i++)
            {
                if (d[i].Type == GridUnitType.Pixel) s += d[i].Value;
                else if (d[i].Type == GridUnitType.Star && starsResolved) s += d[i].Size;
                else if (d[i].Type == GridUnitType.Auto && starsResolved) s += d[i].Size;
                else return double.PositiveInfinity;
            }
            return s;
        }

        // Grows the Auto (or auto-like Star) definitions of a span so that it holds `need`.
        private static void Grow(Def[] d, int a, int b, double need, bool starsAsAuto)
        {
            double have = 0; int last = -1;
            for (int i = a; i < b; i++)
            {
                have += d[i].Size;
                if (d[i].Type == GridUnitType.Auto || (starsAsAuto && d[i].Type == GridUnitType.Star)) last = i;
            }
            // The whole shortfall of a spanning cell goes to the last Auto definition in the span,
            // so a span of two Auto columns needing 100 px leaves the first at its own size and
            // adds the rest to the second; Silverlight's Grid spreads such a shortfall over the
            // spanned definitions instead.
            if (last >= 0 && need > have) d[last].Size += need - have;
        }

        private static void ResolveStars(Def[] d, double available)
        {
            double fixedSum = 0, weight = 0;
            foreach (Def x in d) if (x.Type == GridUnitType.Star) weight += x.Value; else fixedSum += x.Size;
            if (weight <= 0) return;
            double unit = Math.Max(0, available - fixedSum) / weight;
            foreach (Def x in d) if (x.Type == GridUnitType.Star) x.Size = x.Value * unit;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _c = Build(_cols); _r = Build(_rows);
            foreach (Def d in _c) d.Size = d.Type == GridUnitType.Pixel ? d.Value : 0;
            foreach (Def d in _r) d.Size = d.Type == GridUnitType.Pixel ? d.Value : 0;
            bool cInf = double.IsInfinity(availableSize.Width), rInf = double.IsInfinity(availableSize.Height);
            if (!cInf) ResolveStars(_c, availableSize.Width);
            if (!rInf) ResolveStars(_r, availableSize.Height);
            // Cells without finite stars first, then those in star rows only, then those in star columns,
            // so that Auto sizes settle before the stars share what is left.
            var order = new List<KeyValuePair<int, Cell>>();
            foreach (Cell k in Cells())
            {
                int key = (HasStar(_c, k.C0, k.C1) && !cInf ? 2 : 0) + (HasStar(_r, k.R0, k.R1) && !rInf ? 1 : 0);
                order.Add(new KeyValuePair<int, Cell>(Math.Min(key, 2), k));
            }
            var sorted = new List<KeyValuePair<int, Cell>>();
            for (int key = 0; key <= 2; key++) foreach (var kv in order) if (kv.Key == key) sorted.Add(kv);
            var starDesired = new Dictionary<Def, double>();
            foreach (var kv in sorted)
            {
                Cell k = kv.Value;
                bool cs = HasStar(_c, k.C0, k.C1) && !cInf, rs = HasStar(_r, k.R0, k.R1) && !rInf;
                k.El.Measure(new Size(Constraint(_c, k.C0, k.C1, cs), Constraint(_r, k.R0, k.R1, rs)));
                if (!cs) Grow(_c, k.C0, k.C1, k.El.DesiredSize.Width, cInf);
                else if (k.C1 - k.C0 == 1) Note(starDesired, _c[k.C0], k.El.DesiredSize.Width);
                if (!rs) Grow(_r, k.R0, k.R1, k.El.DesiredSize.Height, rInf);
                else if (k.R1 - k.R0 == 1) Note(starDesired, _r[k.R0], k.El.DesiredSize.Height);
                if (!cInf) ResolveStars(_c, availableSize.Width);
                if (!rInf) ResolveStars(_r, availableSize.Height);
            }
            return new Size(Desired(_c, !cInf, starDesired), Desired(_r, !rInf, starDesired));
        }

        private static void Note(Dictionary<Def, double> map, Def d, double v) { double o; map[d] = map.TryGetValue(d, out o) ? Math.Max(o, v) : v; }

        // Desired size: fixed and Auto sizes, plus (for finite stars) the largest content of each star definition.
        private static double Desired(Def[] d, bool finiteStars, Dictionary<Def, double> starDesired)
        {
            double s = 0;
            foreach (Def x in d)
            {
                if (x.Type != GridUnitType.Star || !finiteStars) s += x.Size;
                else { double v; if (starDesired.TryGetValue(x, out v)) s += v; }
            }
            return s;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_c == null) MeasureOverride(finalSize);
            ResolveStars(_c, finalSize.Width);
            ResolveStars(_r, finalSize.Height);
            Offsets(_c, _cols); Offsets(_r, _rows);
            foreach (Cell k in Cells())
            {
                double x = _c[k.C0].Start, y = _r[k.R0].Start;
                double w = 0, h = 0;
                for (int i = k.C0; i < k.C1; i++) w += _c[i].Size;
                for (int i = k.R0; i < k.R1; i++) h += _r[i].Size;
                k.El.Arrange(new Rect(x, y, w, h));
            }
            return finalSize;
        }

        private static void Offsets<T>(Def[] d, DefinitionCollection<T> defs) where T : DefinitionBase
        {
            double o = 0;
            for (int i = 0; i < d.Length; i++)
            {
                d[i].Start = o; o += d[i].Size;
                if (i < defs.Count) { defs[i].Size = d[i].Size; defs[i].Offset = d[i].Start; }
            }
        }
    }

    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = Reg("Child", typeof(UIElement), null, Affects.Measure);
        public static readonly DependencyProperty BackgroundProperty = Reg("Background", typeof(Brush), null, Affects.None);
        public static readonly DependencyProperty BorderBrushProperty = Reg("BorderBrush", typeof(Brush), null, Affects.None);
        /// <summary>
        /// This Border has no CornerRadius, which Silverlight's Border offers for rounding the
        /// corners of its background and outline.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty = Reg("BorderThickness", typeof(Thickness), new Thickness(), Affects.Measure);
        public static readonly DependencyProperty PaddingProperty = Reg("Padding", typeof(Thickness), new Thickness(), Affects.Measure);

        private static DependencyProperty Reg(string name, Type type, object def, Affects affects)
        {
            return DependencyProperty.RegisterCore(name, type, typeof(Border), new PropertyMetadata(def), false, affects);
        }

        public Border() { }

        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp != ChildProperty) return;
            var oldEl = oldValue as UIElement;
            if (oldEl != null) { if (oldEl.ContentOwner == this) oldEl.ContentOwner = null; RemoveVisualChild(oldEl); }
            var newEl = newValue as UIElement;
            if (newEl != null) { AddVisualChild(newEl); newEl.ContentOwner = this; }
        }

        internal override int VisualChildCount => Child != null ? 1 : 0;
        internal override UIElement GetVisualChild(int index)
        {
            if (index != 0 || Child == null) throw new ArgumentOutOfRangeException("index");
            return Child;
        }

        internal override bool HitsContent(Point local)
        {
            if (Background != null) return true;
            if (BorderBrush == null) return false;
            Thickness t = BorderThickness;
            return local.X < t.Left || local.Y < t.Top || local.X >= RenderSize.Width - t.Right || local.Y >= RenderSize.Height - t.Bottom;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness b = BorderThickness, p = Padding;
            double ew = b.Left + b.Right + p.Left + p.Right, eh = b.Top + b.Bottom + p.Top + p.Bottom;
            UIElement c = Child;
            if (c == null) return new Size(ew, eh);
            c.Measure(new Size(Math.Max(0, availableSize.Width - ew), Math.Max(0, availableSize.Height - eh)));
            return new Size(c.DesiredSize.Width + ew, c.DesiredSize.Height + eh);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElement c = Child;
            if (c != null)
            {
                Thickness b = BorderThickness, p = Padding;
                double l = b.Left + p.Left, t = b.Top + p.Top;
                c.Arrange(new Rect(l, t, Math.Max(0, finalSize.Width - l - b.Right - p.Right), Math.Max(0, finalSize.Height - t - b.Bottom - p.Bottom)));
            }
            return finalSize;
        }
    }
}

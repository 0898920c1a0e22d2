// Stand-in for the Silverlight runtime (not the real one): FrameworkElement (sizes, margins, alignment), the layout manager and tree helpers.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = Reg("Width", typeof(double), double.NaN, Affects.Measure);
        public static readonly DependencyProperty HeightProperty = Reg("Height", typeof(double), double.NaN, Affects.Measure);
        public static readonly DependencyProperty MinWidthProperty = Reg("MinWidth", typeof(double), 0.0, Affects.Measure);
        public static readonly DependencyProperty MinHeightProperty = Reg("MinHeight", typeof(double), 0.0, Affects.Measure);
        public static readonly DependencyProperty MaxWidthProperty = Reg("MaxWidth", typeof(double), double.PositiveInfinity, Affects.Measure);
        public static readonly DependencyProperty MaxHeightProperty = Reg("MaxHeight", typeof(double), double.PositiveInfinity, Affects.Measure);
        public static readonly DependencyProperty MarginProperty = Reg("Margin", typeof(Thickness), new Thickness(), Affects.Measure);
        public static readonly DependencyProperty HorizontalAlignmentProperty = Reg("HorizontalAlignment", typeof(HorizontalAlignment), HorizontalAlignment.Stretch, Affects.Arrange);
        public static readonly DependencyProperty VerticalAlignmentProperty = Reg("VerticalAlignment", typeof(VerticalAlignment), VerticalAlignment.Stretch, Affects.Arrange);
        public static readonly DependencyProperty TagProperty = Reg("Tag", typeof(object), null, Affects.None);
        public static readonly DependencyProperty CursorProperty = Reg("Cursor", typeof(Cursor), null, Affects.None);
        public static readonly DependencyProperty NameProperty = Reg("Name", typeof(string), "", Affects.None);

        private static DependencyProperty Reg(string name, Type type, object def, Affects affects)
        {
            return DependencyProperty.RegisterCore(name, type, typeof(FrameworkElement), new PropertyMetadata(def), false, affects);
        }

        internal bool _loaded;

        protected FrameworkElement() { }

        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public double MinHeight { get => (double)GetValue(MinHeightProperty); set => SetValue(MinHeightProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public double MaxHeight { get => (double)GetValue(MaxHeightProperty); set => SetValue(MaxHeightProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public HorizontalAlignment HorizontalAlignment { get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public VerticalAlignment VerticalAlignment { get => (VerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
        public Cursor Cursor { get => (Cursor)GetValue(CursorProperty); set => SetValue(CursorProperty, value); }
        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }

        public double ActualWidth => RenderSize.Width;
        public double ActualHeight => RenderSize.Height;

        // Logical parent: the owning ItemsControl, else the content owner (ContentControl, Popup, Border, UserControl), else the Panel.
        public DependencyObject Parent
        {
            get { return (DependencyObject)ItemsOwner ?? ContentOwner ?? (VisualParent as Panel); }
        }

        public event RoutedEventHandler Loaded;
        internal void RaiseLoaded() { var h = Loaded; if (h != null) h(this, new RoutedEventArgs { OriginalSource = this }); }

        public virtual void OnApplyTemplate() { }

        // Default layout: a single visual child (template root, presented content) fills the element.
        protected virtual Size MeasureOverride(Size availableSize)
        {
            if (this is Panel || VisualChildCount == 0) return new Size();
            UIElement child = GetVisualChild(0);
            child.Measure(availableSize);
            return child.DesiredSize;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            if (!(this is Panel) && VisualChildCount > 0) GetVisualChild(0).Arrange(new Rect(new Point(), finalSize));
            return finalSize;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            if (binding == null) throw new ArgumentNullException("binding");
            return binding.Attach(this, dp);
        }

        internal virtual void OnBeforeMeasure() { }

        private struct MinMax
        {
            public double MinW, MaxW, MinH, MaxH;
            public MinMax(FrameworkElement e)
            {
                double w = e.Width, h = e.Height;
                MaxW = Math.Max(Math.Min(double.IsNaN(w) ? double.PositiveInfinity : w, e.MaxWidth), e.MinWidth);
                MinW = Math.Max(Math.Min(MaxW, double.IsNaN(w) ? 0 : w), e.MinWidth);
                MaxH = Math.Max(Math.Min(double.IsNaN(h) ? double.PositiveInfinity : h, e.MaxHeight), e.MinHeight);
                MinH = Math.Max(Math.Min(MaxH, double.IsNaN(h) ? 0 : h), e.MinHeight);
            }
        }

        private static double Finite(double v) => double.IsNaN(v) || double.IsInfinity(v) || v < 0 ? 0 : v;

        internal sealed override Size MeasureCore(Size availableSize)
        {
            OnBeforeMeasure();
            Thickness m = Margin;
            double mw = m.Left + m.Right, mh = m.Top + m.Bottom;
            var mm = new MinMax(this);
            double aw = Math.Max(0, availableSize.Width - mw), ah = Math.Max(0, availableSize.Height - mh);
            aw = Math.Max(mm.MinW, Math.Min(aw, mm.MaxW));
            ah = Math.Max(mm.MinH, Math.Min(ah, mm.MaxH));
            Size d = MeasureOverride(new Size(aw, ah));
            double w = Math.Max(Finite(d.Width), mm.MinW), h = Math.Max(Finite(d.Height), mm.MinH);
            _unclippedDesired = new Size(w, h);
            w = Math.Min(w, mm.MaxW) + mw; h = Math.Min(h, mm.MaxH) + mh;
            w = Math.Min(w, availableSize.Width); h = Math.Min(h, availableSize.Height);
            return new Size(Math.Max(0, Finite(w)), Math.Max(0, Finite(h)));
        }

        internal sealed override void ArrangeCore(Rect finalRect)
        {
            Thickness m = Margin;
            double cw = Math.Max(0, finalRect.Width - m.Left - m.Right), ch = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double w = cw, h = ch;
            HorizontalAlignment ha = HorizontalAlignment;
            VerticalAlignment va = VerticalAlignment;
            if (ha != HorizontalAlignment.Stretch) w = Math.Min(w, _unclippedDesired.Width);
            if (va != VerticalAlignment.Stretch) h = Math.Min(h, _unclippedDesired.Height);
            var mm = new MinMax(this);
            w = Math.Min(Math.Max(w, mm.MinW), mm.MaxW);
            h = Math.Min(Math.Max(h, mm.MinH), mm.MaxH);
            Size r = ArrangeOverride(new Size(w, h));
            double rw = double.IsNaN(r.Width) || double.IsInfinity(r.Width) ? w : r.Width;
            double rh = double.IsNaN(r.Height) || double.IsInfinity(r.Height) ? h : r.Height;
            rw = Math.Min(rw, mm.MaxW); rh = Math.Min(rh, mm.MaxH);
            _renderSize = new Size(Math.Max(0, rw), Math.Max(0, rh));
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            if (ha == HorizontalAlignment.Right) x += cw - rw;
            else if (ha == HorizontalAlignment.Center || (ha == HorizontalAlignment.Stretch && rw < cw)) x += (cw - rw) / 2;
            if (va == VerticalAlignment.Bottom) y += ch - rh;
            else if (va == VerticalAlignment.Center || (va == VerticalAlignment.Stretch && rh < ch)) y += (ch - rh) / 2;
            _offset = new Point(x, y);
        }
    }

    // Runs layout: the live tree from the root at the plug-in size, open popups, and detached trees on request.
    internal static class LayoutManager
    {
        [ThreadStatic] private static bool s_inLayout;
        private const int MaxPasses = 250;

        internal static void UpdateLayout(UIElement requester)
        {
            if (s_inLayout) return;
            for (int round = 0; round < 10; round++)
            {
                s_inLayout = true;
                try { RunPasses(requester); }
                finally { s_inLayout = false; }
                if (!RaiseLoaded()) break;
            }
        }

        private static void RunPasses(UIElement requester)
        {
            for (int pass = 0; ; pass++)
            {
                if (pass >= MaxPasses) throw new InvalidOperationException("Layout cycle detected: layout did not settle after " + MaxPasses + " passes.");
                bool did = false;
                Application app = Application.Current;
                UIElement root = app.RootVisual;
                if (root != null)
                {
                    var hostRect = new Rect(0, 0, app.Host.Content.ActualWidth, app.Host.Content.ActualHeight);
                    if (root.IsLayoutDirty || root._lastFinal != hostRect)
                    {
                        root.Measure(new Size(hostRect.Width, hostRect.Height));
                        root.Arrange(hostRect);
                        did = true;
                    }
                }
                foreach (Popup popup in app.OpenPopups.ToArray())
                {
                    UIElement child = popup.Child;
                    if (child == null || !TreeHelper.IsPopupShown(popup) || !child.IsLayoutDirty) continue;
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    child.Arrange(new Rect(new Point(), child.DesiredSize));
                    did = true;
                }
                if (requester != null)
                {
                    UIElement top = requester;
                    while (top.VisualParent != null) top = top.VisualParent;
                    bool handled = top == root || (top.PopupOwner != null && TreeHelper.IsPopupShown(top.PopupOwner));
                    if (!handled && top.IsLayoutDirty)
                    {
                        top.Measure(top._lastAvailable ?? new Size(double.PositiveInfinity, double.PositiveInfinity));
                        top.Arrange(top._lastFinal ?? new Rect(new Point(), top.DesiredSize));
                        did = true;
                    }
                }
                if (!did) return;
            }
        }

        // Raises Loaded once for elements that have joined the live tree; true if any was raised.
        private static bool RaiseLoaded()
        {
            var pending = new List<FrameworkElement>();
            Application app = Application.Current;
            Collect(app.RootVisual, pending);
            foreach (Popup p in app.OpenPopups.ToArray()) if (TreeHelper.IsPopupShown(p)) Collect(p.Child, pending);
            foreach (FrameworkElement fe in pending) { fe._loaded = true; fe.RaiseLoaded(); }
            return pending.Count > 0;
        }

        private static void Collect(UIElement e, List<FrameworkElement> pending)
        {
            if (e == null) return;
            var fe = e as FrameworkElement;
            if (fe != null && !fe._loaded) pending.Add(fe);
            int n = e.VisualChildCount;
            for (int i = 0; i < n; i++) Collect(e.GetVisualChild(i), pending);
        }
    }

    // Tree walks shared by input, hit testing and transforms.
    internal static class TreeHelper
    {
        // The route of routed events: the visual parent, else the popup (for a popup's child), else the logical parent.
        internal static UIElement RouteParent(UIElement e)
        {
            if (e.VisualParent != null) return e.VisualParent;
            if (e.PopupOwner != null) return e.PopupOwner;
            var fe = e as FrameworkElement;
            return fe == null ? null : fe.Parent as UIElement;
        }

        internal static bool IsPopupShown(Popup p)
        {
            return p.IsOpen && (p.VisualParent == null || IsLive(p));
        }

        // In the tree shown by the plug-in: under the root visual, or under a shown popup.
        internal static bool IsLive(UIElement e)
        {
            UIElement root = Application.Current.RootVisual;
            for (UIElement cur = e; cur != null;)
            {
                if (cur == root) return true;
                if (cur.VisualParent != null) { cur = cur.VisualParent; continue; }
                if (cur.PopupOwner != null && cur.PopupOwner.IsOpen)
                {
                    if (cur.PopupOwner.VisualParent == null) return true;
                    cur = cur.PopupOwner; continue;
                }
                return false;
            }
            return false;
        }

        // Visible: neither the element nor an ancestor on the route is collapsed.
        internal static bool IsVisibleOnRoute(UIElement e)
        {
            for (UIElement cur = e; cur != null; cur = RouteParent(cur))
                if (cur.Visibility == Visibility.Collapsed) return false;
            return true;
        }

        internal static bool IsAncestorOrSelf(UIElement ancestor, UIElement e)
        {
            for (UIElement cur = e; cur != null; cur = RouteParent(cur)) if (cur == ancestor) return true;
            return false;
        }

        /// <summary>
        /// Only a TranslateTransform's X and Y or a MatrixTransform's offsets count here; a
        /// ScaleTransform, RotateTransform, TransformGroup or any other render transform gives no
        /// offset at all. Silverlight applies every kind of render transform, with
        /// RenderTransformOrigin, when it hit-tests and builds TransformToVisual, so positions here
        /// differ for scaled or rotated elements.
        /// </summary>
        internal static Point RenderOffset(UIElement e)
        {
            Transform t = e.RenderTransform;
            var tt = t as TranslateTransform;
            if (tt != null) return new Point(tt.X, tt.Y);
            var mt = t as MatrixTransform;
            if (mt != null) return new Point(mt.Matrix.OffsetX, mt.Matrix.OffsetY);
            return new Point();
        }

        // The element's origin in the coordinates of its top ancestor (a popup's child continues at the popup).
        internal static Point OffsetToTop(UIElement e, out UIElement top)
        {
            double x = 0, y = 0;
            UIElement cur = e;
            while (true)
            {
                Point r = RenderOffset(cur);
                x += cur._offset.X + r.X; y += cur._offset.Y + r.Y;
                if (cur.VisualParent != null) { cur = cur.VisualParent; continue; }
                Popup p = cur.PopupOwner;
                if (p != null && p.IsOpen)
                {
                    x += p.HorizontalOffset; y += p.VerticalOffset;
                    if (p.VisualParent == null) { top = Application.Current.RootVisual ?? p; return new Point(x, y); }
                    cur = p; continue;
                }
                top = cur;
                return new Point(x, y);
            }
        }

        internal static GeneralTransform TransformToVisual(UIElement from, UIElement to)
        {
            UIElement topA, topB;
            Point a = OffsetToTop(from, out topA);
            Point b = new Point();
            if (to == null)
            {
                UIElement root = Application.Current.RootVisual;
                if (root != null && topA != root) throw new ArgumentException("The element is not in the visual tree of the root.");
            }
            else
            {
                b = OffsetToTop(to, out topB);
                if (topA != topB) throw new ArgumentException("The specified Visual and this Visual do not share a common ancestor.");
            }
            return new MatrixTransform { Matrix = new Matrix { OffsetX = a.X - b.X, OffsetY = a.Y - b.Y } };
        }

        // A position in root coordinates seen from an element (null: the root).
        internal static Point FromRoot(Point rootPoint, UIElement relativeTo)
        {
            if (relativeTo == null) return rootPoint;
            UIElement top;
            Point o = OffsetToTop(relativeTo, out top);
            return new Point(rootPoint.X - o.X, rootPoint.Y - o.Y);
        }

        // Visual children in paint order (ZIndex, then child order): the last one is on top.
        internal static List<UIElement> PaintOrder(UIElement e)
        {
            int n = e.VisualChildCount;
            var list = new List<UIElement>(n);
            for (int i = 0; i < n; i++) list.Add(e.GetVisualChild(i));
            if (e is Panel && n > 1)
            {
                var keyed = new List<KeyValuePair<int, UIElement>>();
                for (int i = 0; i < n; i++) keyed.Add(new KeyValuePair<int, UIElement>(i, list[i]));
                keyed.Sort((p, q) => { int c = Canvas.GetZIndex(p.Value).CompareTo(Canvas.GetZIndex(q.Value)); return c != 0 ? c : p.Key.CompareTo(q.Key); });
                for (int i = 0; i < n; i++) list[i] = keyed[i].Value;
            }
            return list;
        }

        // Every element of the subtree hit at a root point, and its ancestors in the subtree, topmost (deepest) first.
        internal static List<UIElement> HitTest(Point rootPoint, UIElement subtree)
        {
            var results = new List<UIElement>();
            Application app = Application.Current;
            UIElement root = app.RootVisual;
            if (subtree == null) subtree = root;
            if (subtree == null) return results;
            var popups = app.OpenPopups.ToArray();
            for (int i = popups.Length - 1; i >= 0; i--)
            {
                Popup p = popups[i];
                if (p.Child == null || !IsPopupShown(p)) continue;
                bool inside = p.VisualParent == null ? subtree == root : IsAncestorOrSelf(subtree, p);
                if (!inside) continue;
                UIElement top;
                Point anchor = OffsetToTop(p, out top);
                if (p.VisualParent == null) anchor = new Point(p.HorizontalOffset, p.VerticalOffset);
                else { anchor.X += p.HorizontalOffset; anchor.Y += p.VerticalOffset; }
                Collect(p.Child, anchor, rootPoint, results);
            }
            UIElement t;
            Point o = OffsetToTop(subtree, out t);
            Point r = RenderOffset(subtree);
            Collect(subtree, new Point(o.X - subtree._offset.X - r.X, o.Y - subtree._offset.Y - r.Y), rootPoint, results);
            return results;
        }

        private static bool Collect(UIElement e, Point parentOrigin, Point pt, List<UIElement> results)
        {
            if (e.Visibility == Visibility.Collapsed || !e.IsHitTestVisible) return false;
            Point r = RenderOffset(e);
            var origin = new Point(parentOrigin.X + e._offset.X + r.X, parentOrigin.Y + e._offset.Y + r.Y);
            bool any = false;
            List<UIElement> kids = PaintOrder(e);
            for (int i = kids.Count - 1; i >= 0; i--)
                if (Collect(kids[i], origin, pt, results)) any = true;
            var local = new Point(pt.X - origin.X, pt.Y - origin.Y);
            bool self = local.X >= 0 && local.Y >= 0 && local.X < e._renderSize.Width && local.Y < e._renderSize.Height && e.HitsContent(local);
            if (any || self) results.Add(e);
            return any || self;
        }
    }
}

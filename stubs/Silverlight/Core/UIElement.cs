// Stand-in for the Silverlight runtime (not the real one): UIElement, with the visual tree slots, layout core and input events.
using System;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.RegisterCore("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0), false, Affects.None);
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.RegisterCore("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible), false, Affects.Measure);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.RegisterCore("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true), false, Affects.None);
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.RegisterCore("RenderTransform", typeof(Transform), typeof(UIElement), null, false, Affects.None);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.RegisterCore("Projection", typeof(Projection), typeof(UIElement), null, false, Affects.None);

        // Tree slots: the (exclusive) visual parent, and the logical owners used by FrameworkElement.Parent.
        internal UIElement VisualParent;
        internal ItemsControl ItemsOwner;
        internal DependencyObject ContentOwner;
        internal Popup PopupOwner;

        // Layout state.
        internal Size _desired, _renderSize, _unclippedDesired;
        internal Point _offset;
        internal bool _measureDirty = true, _arrangeDirty = true;
        internal Size? _lastAvailable;
        internal Rect? _lastFinal;
        internal AutomationPeer _peer;

        internal UIElement() { }

        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public bool IsHitTestVisible { get => (bool)GetValue(IsHitTestVisibleProperty); set => SetValue(IsHitTestVisibleProperty, value); }
        public Transform RenderTransform { get => (Transform)GetValue(RenderTransformProperty); set => SetValue(RenderTransformProperty, value); }
        public Projection Projection { get => (Projection)GetValue(ProjectionProperty); set => SetValue(ProjectionProperty, value); }

        public Size DesiredSize => _desired;
        public Size RenderSize => _renderSize;

        public void Measure(Size availableSize)
        {
            if (Visibility == Visibility.Collapsed)
            {
                _desired = new Size(); _lastAvailable = availableSize; _measureDirty = false;
                return;
            }
            if (!_measureDirty && _lastAvailable == availableSize) return;
            _measureDirty = false;
            _lastAvailable = availableSize;
            _desired = MeasureCore(availableSize);
        }

        public void Arrange(Rect finalRect)
        {
            if (finalRect.IsEmpty) finalRect = new Rect();
            if (double.IsInfinity(finalRect.Width) || double.IsNaN(finalRect.Width) || double.IsInfinity(finalRect.Height) || double.IsNaN(finalRect.Height))
                finalRect = new Rect(finalRect.X, finalRect.Y,
                    double.IsInfinity(finalRect.Width) || double.IsNaN(finalRect.Width) ? _desired.Width : finalRect.Width,
                    double.IsInfinity(finalRect.Height) || double.IsNaN(finalRect.Height) ? _desired.Height : finalRect.Height);
            if (Visibility == Visibility.Collapsed)
            {
                _renderSize = new Size(); _lastFinal = finalRect; _arrangeDirty = false;
                return;
            }
            if (_measureDirty || _lastAvailable == null) Measure(_lastAvailable ?? finalRect.Size);
            if (!_arrangeDirty && _lastFinal == finalRect) return;
            _arrangeDirty = false;
            _lastFinal = finalRect;
            ArrangeCore(finalRect);
        }

        internal abstract Size MeasureCore(Size availableSize);
        internal abstract void ArrangeCore(Rect finalRect);

        // Marks this element and its visual ancestors for a new measure (and arrange).
        public void InvalidateMeasure()
        {
            for (UIElement e = this; e != null; e = e.VisualParent) { e._measureDirty = true; e._arrangeDirty = true; }
        }

        public void InvalidateArrange()
        {
            for (UIElement e = this; e != null; e = e.VisualParent) e._arrangeDirty = true;
        }

        internal bool IsLayoutDirty => _measureDirty || _arrangeDirty;

        public void UpdateLayout() => LayoutManager.UpdateLayout(this);

        public bool CaptureMouse() => InputManager.Capture(this);
        public void ReleaseMouseCapture() => InputManager.Release(this);

        public GeneralTransform TransformToVisual(UIElement visual) => TreeHelper.TransformToVisual(this, visual);

        protected virtual AutomationPeer OnCreateAutomationPeer() => null;
        internal AutomationPeer CreateAutomationPeerInternal() => OnCreateAutomationPeer();

        // Visual children (the order of GetChild; panels sort by ZIndex for painting and hit testing).
        internal virtual int VisualChildCount => 0;
        internal virtual UIElement GetVisualChild(int index) => throw new ArgumentOutOfRangeException("index");

        internal void AddVisualChild(UIElement child)
        {
            if (child == null) throw new ArgumentNullException("value");
            if (child.VisualParent != null || child.PopupOwner != null)
                throw new InvalidOperationException("Element is already the child of another element.");
            for (UIElement a = this; a != null; a = a.VisualParent)
                if (a == child) throw new InvalidOperationException("An element cannot be its own ancestor.");
            child.VisualParent = this;
            child.InvalidateMeasure();
            InputManager.OnTreeChanged();
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || child.VisualParent != this) return;
            child.VisualParent = null;
            InvalidateMeasure();
            InputManager.OnTreeChanged();
        }

        // Whether the element draws something at a point in its own coordinates (the hit-test rule).
        internal virtual bool HitsContent(Point local) => false;

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            if ((dp.Affects & Affects.Measure) != 0) InvalidateMeasure();
            if ((dp.Affects & Affects.Arrange) != 0) InvalidateArrange();
            if ((dp.Affects & (Affects.ParentMeasure | Affects.ParentArrange)) != 0 && VisualParent != null)
            {
                if ((dp.Affects & Affects.ParentMeasure) != 0) VisualParent.InvalidateMeasure(); else VisualParent.InvalidateArrange();
            }
            if (dp == VisibilityProperty) InputManager.OnTreeChanged();
        }

        // Input events (raised by the stand-in's input routing).
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler LostMouseCapture;
        public event KeyEventHandler KeyDown;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>
        /// These are plain CLR events with no RoutedEvent fields and no AddHandler with
        /// handledEventsToo. In Silverlight, mouse and key events can be subscribed that way to see
        /// events already marked handled. Here a handler on a parent element never runs once an
        /// earlier element on the route sets Handled.
        /// </summary>
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) { var h = MouseLeftButtonDown; if (h != null) h(this, e); }
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) { var h = MouseLeftButtonUp; if (h != null) h(this, e); }
        internal void RaiseMouseMove(MouseEventArgs e) { var h = MouseMove; if (h != null) h(this, e); }
        internal void RaiseMouseEnter(MouseEventArgs e) { var h = MouseEnter; if (h != null) h(this, e); }
        internal void RaiseMouseLeave(MouseEventArgs e) { var h = MouseLeave; if (h != null) h(this, e); }
        internal void RaiseLostMouseCapture(MouseEventArgs e) { var h = LostMouseCapture; if (h != null) h(this, e); }
        internal void RaiseKeyDown(KeyEventArgs e) { var h = KeyDown; if (h != null) h(this, e); }
        internal void RaiseGotFocus(RoutedEventArgs e) { var h = GotFocus; if (h != null) h(this, e); }
        internal void RaiseLostFocus(RoutedEventArgs e) { var h = LostFocus; if (h != null) h(this, e); }
    }
}

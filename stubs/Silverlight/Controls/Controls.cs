// Stand-in for the Silverlight runtime (not the real one): TextBlock, Image, buttons, ScrollViewer, Popup, ToolTipService and drag event args.
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    // Measures deterministically: 7 px per character at FontSize 11 (scaled by FontSize/11), FontSize*1.3 per line, plus Padding.
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = Reg("Text", typeof(string), "", Affects.Measure);
        /// <summary>
        /// Foreground defaults to null in this stub, whereas Silverlight's TextBlock starts with a
        /// black brush.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = Reg("Foreground", typeof(Brush), null, Affects.None);
        public static readonly DependencyProperty FontSizeProperty = Reg("FontSize", typeof(double), 11.0, Affects.Measure);
        public static readonly DependencyProperty PaddingProperty = Reg("Padding", typeof(Thickness), new Thickness(), Affects.Measure);

        private static DependencyProperty Reg(string name, Type type, object def, Affects affects)
        {
            return DependencyProperty.RegisterCore(name, type, typeof(TextBlock), new PropertyMetadata(def), false, affects);
        }

        public TextBlock() { }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value ?? ""); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override bool HitsContent(Point local) => true;

        protected override Size MeasureOverride(Size availableSize)
        {
            string[] lines = (Text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
            double fs = FontSize;
            Thickness p = Padding;
            return new Size(longest * 7.0 * fs / 11.0 + p.Left + p.Right, lines.Length * fs * 1.3 + p.Top + p.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize) => finalSize;
    }

    // Its natural size is 0 (Width/Height give it one).
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterCore("Source", typeof(ImageSource), typeof(Image), null, false, Affects.Measure);
        public Image() { }
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        internal override bool HitsContent(Point local) => true;
        protected override Size MeasureOverride(Size availableSize) => new Size();
        protected override Size ArrangeOverride(Size finalSize) => finalSize;
    }

    public class Button : System.Windows.Controls.Primitives.ButtonBase
    {
        public Button() { }
    }

    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    // Template-less: lays out its content, measured with infinite width unless horizontal scrolling is Disabled.
    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterCore("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled), false, Affects.Measure);
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterCore("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible), false, Affects.None);

        private double _hOffset, _extent, _viewport;

        public ScrollViewer() { }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        // Stored only: vertical scrolling is not modelled (content gets the viewport height).
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public double HorizontalOffset => _hOffset;
        public double ViewportWidth => _viewport;
        public double ExtentWidth => _extent;
        public double ScrollableWidth => Math.Max(0, _extent - _viewport);

        public void ScrollToHorizontalOffset(double offset)
        {
            if (double.IsNaN(offset)) return;
            double o = Math.Max(0, Math.Min(offset, ScrollableWidth));
            if (o == _hOffset) return;
            _hOffset = o;
            InvalidateArrange();
        }

        private UIElement Child => VisualChildCount > 0 ? GetVisualChild(0) : null;

        protected override Size MeasureOverride(Size availableSize)
        {
            UIElement c = Child;
            if (c == null || TemplateRoot != null) return base.MeasureOverride(availableSize);
            bool scroll = HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled;
            c.Measure(new Size(scroll ? double.PositiveInfinity : availableSize.Width, availableSize.Height));
            return new Size(Math.Min(c.DesiredSize.Width, availableSize.Width), Math.Min(c.DesiredSize.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElement c = Child;
            if (c == null || TemplateRoot != null) return base.ArrangeOverride(finalSize);
            _viewport = finalSize.Width;
            _extent = HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled ? c.DesiredSize.Width : finalSize.Width;
            _hOffset = Math.Max(0, Math.Min(_hOffset, ScrollableWidth));
            c.Arrange(new Rect(-_hOffset, 0, Math.Max(_extent, _viewport), finalSize.Height));
            return finalSize;
        }
    }

    /// <summary>
    /// Only stores the value on the element: this stub never opens a tooltip, whereas Silverlight's
    /// ToolTipService shows one when the pointer rests over the element.
    /// </summary>
    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterCore("ToolTip", typeof(object), typeof(ToolTipService), null, true, Affects.None);
        public static object GetToolTip(DependencyObject element) => element.GetValue(ToolTipProperty);
        public static void SetToolTip(DependencyObject element, object value) => element.SetValue(ToolTipProperty, value);
    }
}

namespace System.Windows.Controls.Primitives
{
    // Captures the mouse on press; a release over the pressed button raises Click.
    public abstract class ButtonBase : ContentControl
    {
        private bool _pressed;

        protected ButtonBase() { LostMouseCapture += delegate { _pressed = false; }; }

        public bool IsPressed => _pressed;

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>
        /// Only the left mouse button leads to Click in this stub; Silverlight's ButtonBase also
        /// clicks on Space or Enter while it has focus, and this class has no key handling.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled) return;
            e.Handled = true;
            _pressed = CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.Handled || !_pressed) return;
            e.Handled = true;
            _pressed = false;
            Point p = e.GetPosition(this);
            bool over = p.X >= 0 && p.Y >= 0 && p.X < RenderSize.Width && p.Y < RenderSize.Height;
            ReleaseMouseCapture();
            if (over) OnClick();
        }
    }

    // IsOpen shows Child as its own layout root, placed at the popup's position plus the offsets, above everything.
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty IsOpenProperty = Reg("IsOpen", typeof(bool), false);
        public static readonly DependencyProperty ChildProperty = Reg("Child", typeof(UIElement), null);
        public static readonly DependencyProperty HorizontalOffsetProperty = Reg("HorizontalOffset", typeof(double), 0.0);
        public static readonly DependencyProperty VerticalOffsetProperty = Reg("VerticalOffset", typeof(double), 0.0);

        private static DependencyProperty Reg(string name, Type type, object def)
        {
            return DependencyProperty.RegisterCore(name, type, typeof(Popup), new PropertyMetadata(def), false, Affects.None);
        }

        public Popup() { }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public double HorizontalOffset { get => (double)GetValue(HorizontalOffsetProperty); set => SetValue(HorizontalOffsetProperty, value); }
        public double VerticalOffset { get => (double)GetValue(VerticalOffsetProperty); set => SetValue(VerticalOffsetProperty, value); }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp == ChildProperty)
            {
                var oldEl = oldValue as UIElement;
                if (oldEl != null)
                {
                    if (oldEl.PopupOwner == this) oldEl.PopupOwner = null;
                    if (oldEl.ContentOwner == this) oldEl.ContentOwner = null;
                }
                var newEl = newValue as UIElement;
                if (newEl != null)
                {
                    if (newEl.VisualParent != null || newEl.PopupOwner != null)
                        throw new InvalidOperationException("Element is already the child of another element.");
                    newEl.PopupOwner = this; newEl.ContentOwner = this;
                    newEl.InvalidateMeasure();
                }
                InputManager.OnTreeChanged();
            }
            else if (dp == IsOpenProperty)
            {
                var open = Application.Current.OpenPopups;
                open.Remove(this);
                if ((bool)newValue) open.Add(this);
                if (Child != null) Child.InvalidateMeasure();
                InputManager.OnTreeChanged();
            }
        }

        protected override Size MeasureOverride(Size availableSize) => new Size();
        protected override Size ArrangeOverride(Size finalSize) => finalSize;
    }

    public sealed class DragStartedEventArgs : RoutedEventArgs
    {
        public DragStartedEventArgs(double horizontalOffset, double verticalOffset) { HorizontalOffset = horizontalOffset; VerticalOffset = verticalOffset; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
    }

    public sealed class DragDeltaEventArgs : RoutedEventArgs
    {
        public DragDeltaEventArgs(double horizontalChange, double verticalChange) { HorizontalChange = horizontalChange; VerticalChange = verticalChange; }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
    }

    public sealed class DragCompletedEventArgs : RoutedEventArgs
    {
        public DragCompletedEventArgs(double horizontalChange, double verticalChange, bool canceled) { HorizontalChange = horizontalChange; VerticalChange = verticalChange; Canceled = canceled; }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public bool Canceled { get; private set; }
    }

    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);
    public delegate void DragDeltaEventHandler(object sender, DragDeltaEventArgs e);
    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);
}

/*
 * Hosts floating child windows inside a panel and places each one by its state: maximized windows
 * fill the panel, minimized ones are tiled upward from the bottom edge, and restored ones are
 * centered, staggered or kept at their X and Y attached values. Changes to the X, Y, RestoredSize
 * and MinimizedPosition attached properties call back into the host to invalidate arrangement or
 * to notify the window. Modal windows use a stack of contexts: SetUpModalContext pushes a context
 * with a blackout rectangle, SetUpModal then disables what that context recorded, and
 * TearDownModal pops it and re-enables those elements. A default host is created on first use and
 * added to the application's root grid.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// Provides a panel that supports non-modal and modal child windows.
    /// </summary>
    public class WindowHost : Panel
    {
        /// <summary>
        /// Created and added to the panel only when the license validator reports an invalid
        /// license; otherwise it stays null.
        /// </summary>
        private TextBlock textBlock;

        /// <summary>
        /// Backing field for Default, filled on first access by AttachDefaultWindowHost.
        /// </summary>
        internal static WindowHost defaultWindowHost;

        private bool animateWindows = true;

        /// <summary>
        /// Next top-left corner for a staggered window; ArrangeStaggered receives this field by ref
        /// and moves it 28 pixels down and right after each placement.
        /// </summary>
        private Point placementPoint = new Point(0, 0);

        /// <summary>
        /// Starts at the infinite sentinel so that the first minimized window arranged without a
        /// stored position starts a new row at the bottom of the panel.
        /// </summary>
        private Point minimizedTracker = defaultMinimizedPosition;

        /// <summary>
        /// The top of the stack is the innermost modal window; SetUpModal and CheckOpenModal read
        /// it with Peek, so they expect at least one context to be pushed.
        /// </summary>
        private Stack<ModalContext> modalContexts = new Stack<ModalContext>();

        /// <summary>
        /// Initializes a new instance of the WindowHost class.
        /// </summary>
        public WindowHost()
        {
            SetUpTextBlock();
        }

        /// <summary>
        /// Controls outside the panel that are disabled while any modal window is open; for the
        /// default host these are the controls found in the root grid.
        /// </summary>
        IEnumerable<Control> modalDisableElements;

        /// <summary>
        /// Generates the ArrangeOverride value.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Windows are placed by ArrangeWindow according to their state; any other child, such
            // as the blackout rectangle or the text block, is stretched over the whole panel.
            foreach (var element in this.Children)
            {
                Window window = element as Window;
                if (window != null)
                {
                    ArrangeWindow(window, finalSize);
                }
                else
                {
                    element.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                }
            }

            return finalSize;
        }

        private int zIndex;

        /// <summary>
        /// Brings an element to the front.
        /// </summary>
        /// <param name="element">The element to bring to the front.</param>
        public void BringToFront(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Each call takes a z-index one higher than the last, so the most recent call wins
            // regardless of the element's previous z-index.
            Canvas.SetZIndex(element, ++zIndex);
            this.UpdateLayout();

            // Every 50th call runs SetUpTextBlock again, which resets the text block's z-index to
            // 99999 and adds it back if it was removed.
            if (zIndex % 50 == 0)
            {
                SetUpTextBlock();
            }
        }

        /// <summary>
        /// Gets the value of the MinimizedPosition attached property.
        /// </summary>
        public static Point GetMinimizedPosition(Window element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (Point)element.GetValue(MinimizedPositionProperty);
        }

        /// <summary>
        /// Gets the value of the RestoredSize attached property.
        /// </summary>
        public static Size GetRestoredSize(Window element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (Size)element.GetValue(RestoredSizeProperty);
        }

        /// <summary>
        /// Gets the value of the X attached property.
        /// </summary>
        public static double GetX(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)element.GetValue(XProperty);
        }

        /// <summary>
        /// Gets the value of the Y attached property.
        /// </summary>
        public static double GetY(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (double)element.GetValue(YProperty);
        }

        /// <summary>
        /// Generates the MeasureOverride value.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Non-maximized children are measured without limits so that their DesiredSize is
            // their natural size, which the arrange helpers then use as-is.
            Size infSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

            foreach (var element in this.Children)
            {
                Window window = element as Window;
                if (window != null)
                {
                    // If a window is maximized, it's measured with the available size
                    if (window.WindowState == WindowState.Maximized)
                    {
                        window.Measure(availableSize);
                    }

                    // Otherwise, we measure all child windows with an infinite size to let them set their natural size.
                    else
                    {
                        window.Measure(infSize);
                    }
                }
                else
                {
                    element.Measure(infSize);
                }
            }

            // The size returned does not depend on the children, since their desired sizes are
            // ignored here.
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Sets the value of the MinimizedPosition attached property.
        /// </summary>
        public static void SetMinimizedPosition(Window element, Point value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(MinimizedPositionProperty, value);
        }

        /// <summary>
        /// Sets the value of the RestoredSize attached property.
        /// </summary>
        public static void SetRestoredSize(Window element, Size value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(RestoredSizeProperty, value);
        }

        /// <summary>
        /// Sets the value of the X attached property.
        /// </summary>
        public static void SetX(UIElement element, double value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(XProperty, value);
        }

        /// <summary>
        /// Sets the value of the Y attached property.
        /// </summary>
        public static void SetY(UIElement element, double value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(YProperty, value);
        }

        /// <summary>
        /// Runs when X or Y changes: the element's logical parent panel is asked to arrange again,
        /// and a window is also told that its location changed.
        /// </summary>
        private static void arrangeable_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = obj as FrameworkElement;
            if (element != null)
            {
                Panel parent = element.Parent as Panel;
                if (parent != null)
                {
                    parent.InvalidateArrange();
                }
            }

            Window window = obj as Window;
            if (window != null)
            {
                window.OnLocationChanged();
            }
        }

        // Used by the Window class
        internal void TearDownModal()
        {
            // Throws InvalidOperationException when no modal context is open, so each call must
            // pair with an earlier SetUpModalContext.
            var context = modalContexts.Pop();
            context.Window.IsModal = false;
            this.Children.Remove(context.Blackout);
            // Only the windows this context disabled are re-enabled; windows already disabled by
            // an outer context were left out of the list and stay disabled.
            foreach (var window in context.DisabledWindows)
            {
                window.IsEnabled = true;
            }

            // Outside controls are restored only when the last context closes, because only the
            // first context disabled them.
            if (modalContexts.Count == 0 && context.DisabledElements != null)
            {
                foreach (var e in context.DisabledElements)
                {
                    e.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Registered on MinimizedPosition, not on WindowState: a new minimized position triggers a
        /// fresh arrange only while the window is minimized and its visual parent is a WindowHost.
        /// </summary>
        private static void arrangeable_WindowStatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Window window = obj as Window;
            if (window != null && window.WindowState == WindowState.Minimized)
            {
                WindowHost host = VisualTreeHelper.GetParent(window) as WindowHost;
                if (host != null)
                {
                    host.InvalidateArrange();
                }
            }
        }

        // Used by the Window class
        internal void SetUpModal(Window window)
        {
            // Relies on SetUpModalContext having pushed this window's context first; that context
            // lists the open windows that were still enabled.
            foreach (var w in modalContexts.Peek().DisabledWindows)
            {
                w.IsEnabled = false;
            }

            // The controls outside the panel are disabled by the first modal context only, and
            // only those still enabled are recorded, so that its teardown leaves the rest disabled.
            if (modalContexts.Count == 1 && modalDisableElements != null)
            {
                modalContexts.Peek().DisabledElements = modalDisableElements.Where(e => e.IsEnabled).ToList();
                foreach (var e in modalContexts.Peek().DisabledElements)
                {
                    e.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Without a stored position, the window is placed at the tracker, which fills rows left to
        /// right from the bottom up. Example, panel 800x600 and windows 200x30: the first goes to
        /// (0,570), the fourth to (600,570) since 600+200 is not over 800, and the fifth wraps to
        /// (0,540). When a row would go above the top, placement starts again at the bottom row.
        /// </summary>
        private void ArrangeMinimized(Window element, Size finalSize)
        {
            if (GetMinimizedPosition(element) == defaultMinimizedPosition)
            {
                if (minimizedTracker == defaultMinimizedPosition)
                {
                    minimizedTracker = new Point(0, finalSize.Height - element.DesiredSize.Height);
                }

                if (minimizedTracker.X + element.DesiredSize.Width > finalSize.Width)
                {
                    minimizedTracker.X = 0;
                    minimizedTracker.Y = minimizedTracker.Y - element.DesiredSize.Height;
                    if (minimizedTracker.Y < 0)
                    {
                        minimizedTracker.Y = finalSize.Height - element.DesiredSize.Height;
                    }
                }

                // Storing the position makes later arranges reuse it instead of taking a new slot
                // from the tracker.
                SetMinimizedPosition(element, minimizedTracker);
                minimizedTracker.X = minimizedTracker.X + element.DesiredSize.Width;
            }

            // Clamping keeps at least 12 pixels of the window inside horizontally and lets it go
            // at most 10 pixels above the top. Example, panel 800x600 and window 200x30: X is
            // limited to -188 through 788 and Y to -10 through 570.
            Point location = GetMinimizedPosition(element);
            location.X = Math.Min(location.X, finalSize.Width - 12);
            location.X = Math.Max(location.X, 12 - element.DesiredSize.Width);
            location.Y = Math.Min(location.Y, finalSize.Height - element.DesiredSize.Height);
            location.Y = Math.Max(location.Y, -10);
            element.Arrange(new Rect(location, element.DesiredSize));
        }

        /// <summary>
        /// An unset (NaN) X or Y is treated as 0. X is clamped so at least 12 pixels stay visible;
        /// for a 300-wide window in an 800-wide panel, X 900 becomes 788 and X -500 becomes -288. Y
        /// is clamped between -10 and the panel height minus 12.
        /// </summary>
        private void ArrangeRestored(UIElement element, Size finalSize)
        {
            double x = GetX(element);
            if (Double.IsNaN(x))
            {
                x = 0;
            }

            x = Math.Max(Math.Min(x, finalSize.Width - 12), 12 - element.DesiredSize.Width);

            double y = GetY(element);
            if (Double.IsNaN(y))
            {
                y = 0;
            }

            y = Math.Max(Math.Min(y, finalSize.Height - 12), -10);
            element.Arrange(new Rect(x, y, element.DesiredSize.Width, element.DesiredSize.Height));
        }

        /// <summary>
        /// The default host is added to the application's root grid. All controls already in
        /// that grid are recorded so that they are disabled while a modal window is open.
        /// </summary>
        private static void AttachDefaultWindowHost()
        {
            // Controls are collected before the host is added, so the host itself is not among the
            // elements disabled during modal use.
            Grid g = Util.RootLayoutHelper.GetRootGrid();
            if (g == null)
            {			    
                throw new InvalidOperationException(Properties.Resources.ExceptionDefaultWindowHost);
            }


            List<Control> ctrls = new List<Control>();
            for (int i = 0; i < g.Children.Count; i++)			    
            {
                if (g.Children[i] is Control)
                    ctrls.Add(g.Children[i] as Control);                
            }

            defaultWindowHost = new WindowHost();
            defaultWindowHost.ModalDisableElements = ctrls;

            // The host is added to that grid at z-index 5.
            Util.RootLayoutHelper.AddToRootGrid(defaultWindowHost, 5);

        }

        /// <summary>
        /// Any change to the stored restored size is passed on to the window, which is also told
        /// that its size changed.
        /// </summary>
        private static void restored_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Window window = obj as Window;
            if (window != null)
            {
                window.RefreshContentSize();
                window.OnSizeChanged();
            }
        }

        internal Rectangle SetUpBlackout()
        {
            Rectangle blackout = new Rectangle();
            // Binding the fill to this host's ModalBlackoutBrush means a later change to that
            // brush also repaints open blackouts.
            Binding bind = new Binding();
            bind.Source = this;
            bind.Path = new PropertyPath("ModalBlackoutBrush");
            blackout.SetBinding(Rectangle.FillProperty, bind);

            // The blackout fades in from 0.1 to full opacity over 300 ms; the storyboard is
            // started before the rectangle is added to the panel.
            Storyboard s = new Storyboard();
            DoubleAnimation a = new DoubleAnimation();
            a.From = 0.1;
            a.To = 1;
            a.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard.SetTarget(a, blackout);
            Storyboard.SetTargetProperty(a, new PropertyPath(OpacityProperty));
            s.Children.Add(a);
            s.Begin();
            return blackout;
        }

        /// <summary>
        /// Centers the element's desired size in the given rectangle; for a 300x200 window in
        /// (0,0,800,600) the corner is (250,200). X and Y are not stored, so centering is
        /// recomputed on every arrange.
        /// </summary>
        private void ArrangeCentered(UIElement element, Rect parentRect)
        {
            double x = parentRect.X + parentRect.Width / 2 - element.DesiredSize.Width / 2;
            double y = parentRect.Y + parentRect.Height / 2 - element.DesiredSize.Height / 2;
            element.Arrange(new Rect(x, y, element.DesiredSize.Width, element.DesiredSize.Height));
        }

        /// <summary>
        /// Restarts at the origin when the window would cross the right or bottom edge from the
        /// current point. Because X and Y are stored, later arranges use ArrangeRestored and the
        /// window keeps this spot.
        /// </summary>
        private void ArrangeStaggered(UIElement element, Size finalSize, ref Point placementPoint)
        {
            if (placementPoint.X + element.DesiredSize.Width > finalSize.Width || placementPoint.Y + element.DesiredSize.Height > finalSize.Height)
            {
                placementPoint = new Point(0, 0);
            }

            SetX(element, placementPoint.X);
            SetY(element, placementPoint.Y);

            element.Arrange(new Rect(placementPoint, element.DesiredSize));

            placementPoint.X = placementPoint.X + 28;
            placementPoint.Y = placementPoint.Y + 28;
        }

        private void ArrangeWindow(Window window, Size finalSize)
        {
            switch (window.WindowState)
            {
                case WindowState.Restored:
                    Size restoredSize = GetRestoredSize(window);
                    // A restored window with no size, unless centered on the canvas, is given 70%
                    // of the panel, such as 700x560 for a 1000x800 panel, and is not arranged in
                    // this pass.
                    if (restoredSize.IsEmpty && window.InitialPosition != InitialWindowPosition.CenterCanvas)
                    {
                        SetRestoredSize(window, new Size(Math.Max(0, finalSize.Width * 0.7), Math.Max(0, finalSize.Height * 0.7)));
                        break;
                    }

                    // If either coordinate is NaN, the window counts as never placed and its
                    // initial position rule applies.
                    bool locationUnset = Double.IsNaN(GetX(window)) ||
                                         Double.IsNaN(GetY(window));

                    if (locationUnset)
                    {
                        
                        if (window.InitialPosition == InitialWindowPosition.CenterCanvas)
                        {
                            ArrangeCentered(window, new Rect(0, 0, finalSize.Width, finalSize.Height));
                        }
                        else if (window.InitialPosition == InitialWindowPosition.CenterParent &&
                                 window.ParentWindow != null &&
                                 this.Children.Contains(window.ParentWindow))
                        {
                            // The parent's top-left corner in this panel's coordinates, so the
                            // centering rectangle matches where the parent is actually drawn.
                            Point parentOffset = window.ParentWindow.TransformToVisual(this).Transform(new Point(0, 0));
                            ArrangeCentered(window, new Rect(parentOffset.X, parentOffset.Y, window.ParentWindow.ActualWidth, window.ParentWindow.ActualHeight));
                        }
                        else
                        {
                            ArrangeStaggered(window, finalSize, ref placementPoint);
                        }
                    }
                    else
                    {
                        ArrangeRestored(window, finalSize);
                    }


                    break;

                case WindowState.Minimized:
                    ArrangeMinimized(window, finalSize);
                    break;

                case WindowState.Maximized:
                    window.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                    break;
            }
        }

        /// <summary>
        /// Only open windows among the children are returned, in child order.
        /// </summary>
        private IEnumerable<Window> FindAllWindows()
        {
            List<Window> windows = new List<Window>();
            foreach (var window in this.Children.OfType<Window>())
            {
                if (window.IsOpen)
                {
                    windows.Add(window);
                }
            }

            return windows;
        }

        // Used by the Window class
        internal void CheckOpenModal(Window window)
        {
            // A modal window may only open as the innermost modal context; Peek throws if no
            // context is open.
            if (window.IsModal && modalContexts.Peek().Window != window)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionModalContext);
            }
        }

        /// <summary>
        /// Does something only when the license validator reports an invalid license: a faint,
        /// non-hit-testable text block at z-index 99999 is placed in the bottom-right corner. Its
        /// text depends on whether the browser page's host contains a fixed substring, and it is
        /// added to the panel only once.
        /// </summary>
        private void SetUpTextBlock()
        {
            if (!Licensing.LicenseValidator.IsLicenseValid)
            {
                if(textBlock == null)
                    textBlock = new TextBlock();

                Canvas.SetZIndex(textBlock, 99999);
                textBlock.Foreground = new SolidColorBrush(Color.FromArgb(30, 0, 0, 0));
                textBlock.FontSize = 16;
                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                textBlock.IsHitTestVisible = false;
                textBlock.Padding = new Thickness(10);
                textBlock.Visibility = Visibility.Visible;
                textBlock.Width = Double.NaN;
                textBlock.Height = Double.NaN;
                if (System.Windows.Browser.HtmlPage.IsEnabled && System.Windows.Browser.HtmlPage.Document.DocumentUri.Host.ToLower().IndexOf("garvelix") != -1)
                {
                    textBlock.Text = "Demo";
                }
                else
                {
                    textBlock.Text = "";
                }

                // Put the textblock in the control
                if (!this.Children.Contains(textBlock))
                {
                    this.Children.Add(textBlock);
                }
            }

        }

        // Used by the Window class
        internal void SetUpModalContext(Window window)
        {
            // A window that already has a visual parent cannot start a modal context.
            if (VisualTreeHelper.GetParent(window) != null)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionAlreadyParented);
            }

            // DisabledWindows is built before the blackout is added and while the new window is
            // not yet a child, so neither ends up in the list.
            ModalContext mc = new ModalContext
            {
                // Add our blackout
                Blackout = SetUpBlackout(),
                Window = window,

                // Set up key objects: only the windows still enabled, so that tearing this
                // context down leaves those of an outer context disabled
                DisabledWindows = FindAllWindows().Where(w => w.IsEnabled).ToList()
            };
            this.Children.Add(mc.Blackout);
            // The blackout gets a z-index above every window brought to front so far, so it covers
            // them until the modal window is placed higher.
            BringToFront(mc.Blackout);
            modalContexts.Push(mc);
            window.IsModal = true;
        }

        /// <summary>
        /// Returns the open window with the latest LastActivated, skipping notThisOne, or null if
        /// no other window is open.
        /// </summary>
        internal Window FindMostRecentlyActivatedWindow(Window notThisOne)
        {
            foreach (Window w in FindAllWindows().Where(w => w != notThisOne).OrderByDescending(w => w.LastActivated))
            {
                return w;
            }

            return null;
        }

        /// <summary>
        /// Holds what one modal window changed, so TearDownModal can undo exactly that: the windows
        /// and outside controls it disabled and the blackout it added.
        /// </summary>
        private class ModalContext
        {
            public Window Window;
            public IEnumerable<Window> DisabledWindows;
            public IEnumerable<Control> DisabledElements;
            public Rectangle Blackout;
        }

        /// <summary>
        /// Gets or sets a value indicating whether child windows should 
        /// be animated by default.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool AnimateWindows
        {
            // Only stored here; this class does not read it when arranging.
            get { return animateWindows; }
            set { animateWindows = value; }
        }

        /// <summary>
        /// Gets the default WindowHost element for the application.
        /// </summary>
        public static WindowHost Default
        {
            // Created on first access; AttachDefaultWindowHost throws InvalidOperationException if
            // no root grid is found.
            get
            {
                if (defaultWindowHost == null)
                {
                    AttachDefaultWindowHost();
                }

                return defaultWindowHost;
            }
        }

        /// <summary>
        /// Gets or sets the Brush used as the modal blackout.
        /// </summary>
        public Brush ModalBlackoutBrush
        {
            get { return (Brush)GetValue(ModalBlackoutBrushProperty); }
            set { SetValue(ModalBlackoutBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the collection of controls which will be disabled when 
        /// the first modal window goes into effect.
        /// </summary>
        public IEnumerable<Control> ModalDisableElements
        {
            // Read by SetUpModal when the first context opens; setting it while modals are open
            // does not affect controls already disabled.
            get { return modalDisableElements; }
            set { modalDisableElements = value; }
        }

        /// <summary>
        /// Infinite coordinates serve as the "no position" marker for MinimizedPosition and the
        /// tracker, since a real arrange never produces them.
        /// </summary>
        private static Point defaultMinimizedPosition = new Point(Double.PositiveInfinity, Double.PositiveInfinity);

        /// <summary>
        /// Defines the MinimizedPosition attached property.
        /// </summary>
        public static readonly DependencyProperty MinimizedPositionProperty = DependencyProperty.RegisterAttached("MinimizedPosition", typeof(Point), typeof(WindowHost), new PropertyMetadata(defaultMinimizedPosition, arrangeable_WindowStatePropertyChanged));

        /// <summary>
        /// Defines the ModalBlackoutBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty ModalBlackoutBrushProperty = DependencyProperty.Register("ModalBlackoutBrush", typeof(Brush), typeof(WindowHost), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(50, 0, 0, 0))));

        /// <summary>
        /// Defines the RestoredSize attached property.
        /// </summary>
        public static readonly DependencyProperty RestoredSizeProperty = DependencyProperty.RegisterAttached("RestoredSize", typeof(Size), typeof(WindowHost), new PropertyMetadata(Size.Empty, restored_PropertyChanged));

        /// <summary>
        /// Defines the X attached property.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.RegisterAttached("X", typeof(double), typeof(WindowHost), new PropertyMetadata(Double.NaN, arrangeable_PropertyChanged));

        /// <summary>
        /// Defines the Y attached property.
        /// </summary>
        public static readonly DependencyProperty YProperty = DependencyProperty.RegisterAttached("Y", typeof(double), typeof(WindowHost), new PropertyMetadata(Double.NaN, arrangeable_PropertyChanged));
    }
}

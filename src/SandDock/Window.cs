/*
 * A floating window control placed on a WindowHost panel: it takes its chrome from a template,
 * moves and resizes itself by handling drags on named Splitter parts, and switches visual states
 * for window style, focus and Restored/Minimized/Maximized. Show and ShowModal add it to a host,
 * setting up a modal context when asked. Close raises a cancellable Closing, hands focus to the
 * host's most recently activated other window, then either removes the window at once or fades it
 * out and removes it when the storyboard completes. Position and restored size live in WindowHost
 * attached values (X, Y, RestoredSize, MinimizedPosition), which the drag handlers write and
 * UpdateContentSize turns into grid row and column sizes. Focus moving in or out drives IsActive,
 * which stamps the activation time and raises Activated.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
    using VALRELIO.Workflow.Designer.SandDock.Primitives;
    using VALRELIO.Workflow.Designer.SandDock.Properties;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// The six template states form three independent groups; each group is driven by its own
    /// method (UpdateWindowStyleVisualState, UpdateFocusVisualState, UpdateWindowStateVisualState),
    /// and the state names must match the enum member names because the style and state methods
    /// pass ToString() straight to GoToState.
    /// </summary>
    [TemplateVisualState(Name="ToolWindow", GroupName="WindowStyle"), TemplateVisualState(Name="Normal", GroupName="WindowStyle"), TemplateVisualState(Name="FocusWithout", GroupName="FocusState"), TemplateVisualState(Name="FocusWithin", GroupName="FocusState"), TemplateVisualState(Name="Maximized", GroupName="WindowState"), TemplateVisualState(Name="Restored", GroupName="WindowState")]
    public class Window : ContentControl
    {
        /// <summary>
        /// Changing Icon only re-evaluates whether the system icon part is shown; the image itself
        /// is left to the template.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(Window), new PropertyMetadata(null, new PropertyChangedCallback(Window.OnIconChanged)));
        public static readonly DependencyProperty InitialPositionProperty = DependencyProperty.Register("InitialPosition", typeof(InitialWindowPosition), typeof(Window), new PropertyMetadata(InitialWindowPosition.Manual));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Window), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Every WindowState change refreshes edge cursors, the visual state, the button tooltips
        /// and the content grid sizes, in that order, through OnWindowStateChanged.
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty = DependencyProperty.Register("WindowState", typeof(WindowState), typeof(Window), new PropertyMetadata(WindowState.Restored, new PropertyChangedCallback(Window.OnWindowStateChanged)));
        /// <summary>
        /// A change of style re-runs the style visual state, the icon visibility and the min/max
        /// button rules, since the icon and both buttons are shown only for the Normal style.
        /// </summary>
        public static readonly DependencyProperty WindowStyleProperty = DependencyProperty.Register("WindowStyle", typeof(WindowStyle), typeof(Window), new PropertyMetadata(WindowStyle.Normal, new PropertyChangedCallback(Window.OnWindowStyleChanged)));
        /// <summary>
        /// Template parts below are null until OnApplyTemplate runs and stay null if the template
        /// lacks them, so every method that touches one checks it first.
        /// </summary>
        private ColumnDefinition contentColumn;
        private Splitter LeftEdgeSplitter;
        private Image systemIcon;
        private Button closeButton;
        /// <summary>
        /// Set only through the internal IsModal setter; inside this class it gates the Escape key,
        /// the DialogResult auto-close and the modal teardown in Close.
        /// </summary>
        private bool isModal;
        /// <summary>
        /// Non-null only between a permitted move drag start and its completion; DragDelta ignores
        /// input while it is null.
        /// </summary>
        private MoveTrackingData moveTrackingData;
        private Button maximizeButton;
        /// <summary>
        /// Starts at DateTime.MinValue so a window that was never activated sorts before any that
        /// was.
        /// </summary>
        private DateTime lastActivated;
        /// <summary>
        /// Guards Close against being entered again from a Closing or Closed handler; reset in a
        /// finally block so an exception does not leave the window unclosable.
        /// </summary>
        private bool isClosing;
        private Splitter TopEdgeSplitter;
        private bool isActive;
        private bool isOpen;
        /// <summary>
        /// Non-null while a close fade is running; MeasureOverride and ShowCore check it to tell a
        /// closing window from an open one.
        /// </summary>
        private Storyboard closeStoryboard;
        private Splitter BottomEdgeSplitter;
        private Splitter MoveSplitter;
        private Control focusControl;
        private Window parentWindow;
        private Button minimizeButton;
        /// <summary>
        /// Non-null only between an edge drag start that passed the CanResize and Restored checks
        /// and its completion.
        /// </summary>
        private ResizeTrackingData resizeTrackingData;
        private Splitter RightEdgeSplitter;
        private ContentPresenter contentPresenter;
        private Splitter SystemIconSplitter;
        private ResizeMode resizeMode;
        private bool showMinMaxButtons;
        private bool allowMove;
        private bool showActivated;
        /// <summary>
        /// Starts as None; ShowCore resets it to None before each modal show so a later non-None
        /// value closes the window again.
        /// </summary>
        private DialogResult dialogResult;
        private RowDefinition contentRow;

        public event System.EventHandler Activated;

        public event System.EventHandler Closed;

        public event EventHandler<CancelEventArgs> Closing;

        /// <summary>
        /// Defaults: movable, activated on show, min/max buttons on, fully resizable. Local tab
        /// navigation keeps Tab cycling among the window's own controls instead of leaving the
        /// window.
        /// </summary>
        public Window()
        {
            this.allowMove = true;
            this.showActivated = true;
            this.showMinMaxButtons = true;
            this.lastActivated = DateTime.MinValue;
            this.resizeMode = VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize;
            base.DefaultStyleKey = typeof(Window);
            base.TabNavigation = KeyboardNavigationMode.Local;
        }

        /// <summary>
        /// Runs the default constructor first so all defaults are in place before the title and
        /// content are set.
        /// </summary>
        public Window(string title, UIElement content) : this()
        {
            this.Title = title;
            base.Content = content;
        }

        /// <summary>
        /// Moves focus into the window only when it is not already inside, preferring FocusControl
        /// and otherwise the first focusable control found; the activation time is stamped even
        /// when no control could take focus.
        /// </summary>
        public void Activate()
        {
            if (!FocusHelper.HasFocusWithin(this))
            {
                Control control = (this.FocusControl != null) ? this.FocusControl : FocusHelper.FindFocusableControl(this);
                if (control != null)
                {
                    control.Focus();
                }
            }
            this.UpdateLastActivated();
        }

        /// <summary>
        /// Does nothing unless the visual parent is a WindowHost, for example while the window is
        /// not shown.
        /// </summary>
        public void BringToFront()
        {
            WindowHost parent = VisualTreeHelper.GetParent(this) as WindowHost;
            if (parent != null)
            {
                parent.BringToFront(this);
            }
        }

        /// <summary>
        /// Returns false only when a Closing handler cancels; throws if called again while already
        /// closing or if the window is not on a WindowHost. The modal check on the host runs before
        /// Closing is raised, so it sees the window still in place.
        /// </summary>
        public bool Close()
        {
            if (this.isClosing)
            {
                throw new System.InvalidOperationException(VALRELIO.Workflow.Designer.SandDock.Properties.Resources.ExceptionNotReentrant);
            }
            // Set before any check that can throw, which is why the reset sits in the finally
            // block rather than after the try.
            this.isClosing = true;
            try
            {
                WindowHost parent = VisualTreeHelper.GetParent(this) as WindowHost;
                if (parent == null)
                {
                    throw new System.InvalidOperationException(VALRELIO.Workflow.Designer.SandDock.Properties.Resources.ExceptionNoParentWindowHost);
                }
                parent.CheckOpenModal(this);
                CancelEventArgs e = new CancelEventArgs();
                this.OnClosing(e);
                if (e.Cancel)
                {
                    return false;
                }
                // The modal context is torn down only after Closing has had its chance to cancel,
                // so a cancelled close leaves the modal setup intact.
                if (this.IsModal)
                {
                    parent.TearDownModal();
                }
                // Focus is handed on only if it was inside this window; a window closed while
                // another has focus leaves focus where it is.
                if (FocusHelper.HasFocusWithin(this))
                {
                    Window window = parent.FindMostRecentlyActivatedWindow(this);
                    if (window != null)
                    {
                        window.Activate();
                        // Puts the closing window 10 above the window just activated, so it stays
                        // drawn over it for the rest of the close; with animation on, that covers
                        // the fade. For example, if the activated window sits at z-index 3, this
                        // one moves to 13.
                        Canvas.SetZIndex(this, Canvas.GetZIndex(window) + 10);
                    }
                }
                // With animation, the window stays a child of the host until the storyboard
                // completes and FinishCloseAnimation removes it; IsOpen and Closed below still
                // happen now, before the fade ends.
                if (parent.AnimateWindows)
                {
                    this.AnimateVisibility(false);
                }
                else
                {
                    parent.Children.Remove(this);
                }
                this.IsOpen = false;
                this.OnClosed(System.EventArgs.Empty);
            }
            finally
            {
                this.isClosing = false;
            }
            return true;
        }

        /// <summary>
        /// Returns the element itself if it is a Window, otherwise the nearest Window found by
        /// climbing parents via GetParentElement; returns null when the chain ends without one.
        /// </summary>
        public static Window GetWindow(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            for (UIElement current = element; current != null; current = GetParentElement(current))
            {
                Window window = current as Window;
                if (window != null)
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// Each measure pass marks the window open unless a close fade is running, so a window
        /// being closed is not flipped back to open by layout during its fade.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.CloseStoryboard == null)
            {
                this.IsOpen = true;
            }
            return base.MeasureOverride(availableSize);
        }

        protected virtual void OnActivated(System.EventArgs e)
        {
            if (this.Activated != null)
            {
                this.Activated(this, e);
            }
        }

        /// <summary>
        /// Old handlers are removed from the previous parts before new parts are fetched, so
        /// re-templating never leaves a part subscribed twice or an old part still wired to this
        /// window.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (this.closeButton != null)
            {
                this.closeButton.Click -= new RoutedEventHandler(this.OnCloseButtonClick);
            }
            if (this.minimizeButton != null)
            {
                this.minimizeButton.Click -= new RoutedEventHandler(this.OnMinimizeButtonClick);
            }
            if (this.maximizeButton != null)
            {
                this.maximizeButton.Click -= new RoutedEventHandler(this.OnMaximizeButtonClick);
            }
            if (this.SystemIconSplitter != null)
            {
                this.SystemIconSplitter.DoubleClick -= new System.EventHandler(this.OnSystemIconDoubleClick);
            }
            if (this.MoveSplitter != null)
            {
                this.MoveSplitter.DragStarted -= new DragStartedEventHandler(this.OnMoveSplitterDragStarted);
                this.MoveSplitter.DragDelta -= new DragDeltaEventHandler(this.OnMoveSplitterDragDelta);
                this.MoveSplitter.DragCompleted -= new DragCompletedEventHandler(this.OnMoveSplitterDragCompleted);
                this.MoveSplitter.BeforeDrag -= new System.EventHandler(this.OnMoveSplitterSingleClick);
                this.MoveSplitter.DoubleClick -= new System.EventHandler(this.OnMoveSplitterDoubleClick);
            }
            // The same four edge splitters, in the same order, are detached here and attached
            // below, so the handler sets stay matched.
            this.DetachEdgeSplitters(new Splitter[] { this.RightEdgeSplitter, this.LeftEdgeSplitter, this.TopEdgeSplitter, this.BottomEdgeSplitter });
            this.closeButton = base.GetTemplateChild("CloseButton") as Button;
            this.MoveSplitter = base.GetTemplateChild("MoveSplitter") as Splitter;
            this.RightEdgeSplitter = base.GetTemplateChild("RightEdgeSplitter") as Splitter;
            this.LeftEdgeSplitter = base.GetTemplateChild("LeftEdgeSplitter") as Splitter;
            this.TopEdgeSplitter = base.GetTemplateChild("TopEdgeSplitter") as Splitter;
            this.BottomEdgeSplitter = base.GetTemplateChild("BottomEdgeSplitter") as Splitter;
            this.contentPresenter = base.GetTemplateChild("ContentPresenter") as ContentPresenter;
            this.contentRow = base.GetTemplateChild("ContentRow") as RowDefinition;
            this.contentColumn = base.GetTemplateChild("ContentColumn") as ColumnDefinition;
            this.systemIcon = base.GetTemplateChild("SystemIcon") as Image;
            this.minimizeButton = base.GetTemplateChild("MinimizeButton") as Button;
            this.maximizeButton = base.GetTemplateChild("MaximizeButton") as Button;
            this.SystemIconSplitter = base.GetTemplateChild("SystemIconSplitter") as Splitter;
            if (this.closeButton != null)
            {
                this.closeButton.Click += new RoutedEventHandler(this.OnCloseButtonClick);
                // A floating window whose single group shows a window that may not be closed
                // hides the button; every other window keeps it.
                FloatingDockWindow floating = this as FloatingDockWindow;
                // Null-checks go left to right, so a plain Window, a floating window with no
                // group, or a group with no selected window all keep the close button visible.
                this.closeButton.Visibility = ((floating == null || floating.ActiveWindowGroup == null || floating.ActiveWindowGroup.SelectedWindow == null || floating.ActiveWindowGroup.SelectedWindow.AllowClose) ? Visibility.Visible : Visibility.Collapsed);
            }
            if (this.minimizeButton != null)
            {
                this.minimizeButton.Click += new RoutedEventHandler(this.OnMinimizeButtonClick);
            }
            if (this.maximizeButton != null)
            {
                this.maximizeButton.Click += new RoutedEventHandler(this.OnMaximizeButtonClick);
            }
            if (this.SystemIconSplitter != null)
            {
                this.SystemIconSplitter.DoubleClick += new System.EventHandler(this.OnSystemIconDoubleClick);
            }
            if (this.MoveSplitter != null)
            {
                this.MoveSplitter.DragStarted += new DragStartedEventHandler(this.OnMoveSplitterDragStarted);
                this.MoveSplitter.DragDelta += new DragDeltaEventHandler(this.OnMoveSplitterDragDelta);
                this.MoveSplitter.DragCompleted += new DragCompletedEventHandler(this.OnMoveSplitterDragCompleted);
                this.MoveSplitter.BeforeDrag += new System.EventHandler(this.OnMoveSplitterSingleClick);
                this.MoveSplitter.DoubleClick += new System.EventHandler(this.OnMoveSplitterDoubleClick);
            }
            // After wiring, every derived part state is recomputed because the new parts start
            // with template defaults that know nothing of the current style, state, focus or size.
            this.AttachEdgeSplitters(new Splitter[] { this.RightEdgeSplitter, this.LeftEdgeSplitter, this.TopEdgeSplitter, this.BottomEdgeSplitter });
            this.UpdateEdgeCursors();
            this.UpdateContentSize();
            this.UpdateMinMaxButtons();
            this.UpdateFocusVisualState();
            this.UpdateWindowStyleVisualState();
            this.UpdateWindowStateVisualState();
            this.UpdateSystemIcon();
            this.UpdateButtonToolTips();
        }

        protected virtual void OnClosed(System.EventArgs e)
        {
            if (this.Closed != null)
            {
                this.Closed(this, e);
            }
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            if (this.Closing != null)
            {
                this.Closing(this, e);
            }
        }

        /// <summary>
        /// IsActive is recomputed from where focus is rather than set to true, so the same check
        /// works for focus arriving on any element inside the window.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            this.IsActive = FocusHelper.HasFocusWithin(this);
            this.BringToFront();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // In a modal window Escape sets DialogResult to Cancel, and the DialogResult setter
            // then closes the window; a non-modal window lets the key pass.
            if ((e.Key == Key.Escape) && this.IsModal)
            {
                this.DialogResult = VALRELIO.Workflow.Designer.SandDock.DialogResult.Cancel;
                e.Handled = true;
            }
        }

        protected internal virtual void OnLocationChanged()
        {
        }

        /// <summary>
        /// Recomputed rather than set to false, because focus leaving one child for another inside
        /// the window must keep the window active.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            this.IsActive = FocusHelper.HasFocusWithin(this);
        }

        /// <summary>
        /// Any left click inside the window raises and activates it, including clicks on content
        /// that handled nothing.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.BringToFront();
            this.Activate();
        }

        protected internal virtual void OnSizeChanged()
        {
        }

        /// <summary>
        /// EnsureDefaultHost runs first so that WindowHost.defaultWindowHost has been created
        /// before it is read.
        /// </summary>
        public void Show()
        {
            this.EnsureDefaultHost();
            this.Show(WindowHost.defaultWindowHost);
        }

        public void Show(WindowHost canvas)
        {
            this.ShowCore(canvas, false);
        }

        public void ShowModal()
        {
            this.EnsureDefaultHost();
            this.ShowModal(WindowHost.defaultWindowHost);
        }

        public void ShowModal(WindowHost canvas)
        {
            this.ShowCore(canvas, true);
        }

        /// <summary>
        /// Toggles between Maximized and Restored; any other state, including Minimized, goes to
        /// Maximized.
        /// </summary>
        private void OnMaximizeButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Maximized)
            {
                this.WindowState = VALRELIO.Workflow.Designer.SandDock.WindowState.Restored;
            }
            else
            {
                this.WindowState = VALRELIO.Workflow.Designer.SandDock.WindowState.Maximized;
            }
            this.BringToFront();
            this.Activate();
        }

        /// <summary>
        /// Null entries are skipped, so a template that omits some edges still wires the rest; each
        /// edge shares the same four handlers and they tell edges apart by the sender.
        /// </summary>
        private void AttachEdgeSplitters(Splitter[] splitters)
        {
            foreach (Splitter splitter in splitters)
            {
                if (splitter != null)
                {
                    splitter.DragStarted += new DragStartedEventHandler(this.OnEdgeSplitterDragStarted);
                    splitter.DragDelta += new DragDeltaEventHandler(this.OnEdgeSplitterDragDelta);
                    splitter.DragCompleted += new DragCompletedEventHandler(this.OnEdgeSplitterDragCompleted);
                    splitter.BeforeDrag += new System.EventHandler(this.OnEdgeSplitterSingleClick);
                }
            }
        }

        /// <summary>
        /// Runs before a drag on an edge: it sets the splitter's coordinate space to the logical
        /// parent, raises and activates the window, and when the window can be resized fills in any
        /// unset position or restored size so the drag start reads real numbers instead of NaN.
        /// </summary>
        private void OnEdgeSplitterSingleClick(object sender, System.EventArgs e)
        {
            Splitter splitter = (Splitter) sender;
            splitter.CoordinateSpace = base.Parent as UIElement;
            this.BringToFront();
            this.Activate();
            if ((this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize) && (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored))
            {
                this.CaptureRestoredBounds();
            }
        }

        /// <summary>
        /// The visual parent is preferred; the logical parent is the fallback for elements not yet
        /// in a visual tree, and null is returned when neither is a UIElement.
        /// </summary>
        internal static UIElement GetParentElement(UIElement element)
        {
            UIElement visualParent = VisualTreeHelper.GetParent(element) as UIElement;
            if (visualParent != null)
            {
                return visualParent;
            }
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
            {
                UIElement logicalParent = frameworkElement.Parent as UIElement;
                if (logicalParent != null)
                {
                    return logicalParent;
                }
            }
            return null;
        }

        /// <summary>
        /// Both buttons are shown only for the Normal style with ShowMinMaxButtons on and a
        /// ResizeMode of CanResize or CanMinimize; with CanMinimize the maximize button stays
        /// visible but disabled. ShowCore turns ShowMinMaxButtons off for modal windows, so they
        /// never show them.
        /// </summary>
        private void UpdateMinMaxButtons()
        {
            if (this.ShowMinMaxButtons && (this.WindowStyle == VALRELIO.Workflow.Designer.SandDock.WindowStyle.Normal) && ((this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize) || (this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanMinimize)))
            {
                if (this.minimizeButton != null)
                {
                    this.minimizeButton.Visibility = Visibility.Visible;
                }
                if (this.maximizeButton != null)
                {
                    this.maximizeButton.Visibility = Visibility.Visible;
                    this.maximizeButton.IsEnabled = this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize;
                }
            }
            else
            {
                if (this.minimizeButton != null)
                {
                    this.minimizeButton.Visibility = Visibility.Collapsed;
                }
                if (this.maximizeButton != null)
                {
                    this.maximizeButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private static void OnWindowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = (Window) d;
            window.UpdateEdgeCursors();
            window.UpdateWindowStateVisualState();
            window.UpdateButtonToolTips();
            window.UpdateContentSize();
        }

        private void UpdateWindowStateVisualState()
        {
            // The enum name is the state name, so a WindowState value with no matching template
            // state is simply ignored by GoToState.
            VisualStateManager.GoToState(this, this.WindowState.ToString(), false);
        }

        private void UpdateWindowStyleVisualState()
        {
            VisualStateManager.GoToState(this, this.WindowStyle.ToString(), false);
        }

        private void OnMoveSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.moveTrackingData = null;
        }

        /// <summary>
        /// Fills in what a drag needs: if X or Y is NaN and the window sits on a WindowHost, its
        /// current top-left in host coordinates becomes X and Y. Then an empty restored size is
        /// seeded from the content presenter's rendered size, and any NaN width or height is filled
        /// in separately. For example, a restored size of (NaN, 200) with a rendered size of
        /// 320×180 becomes (320, 200).
        /// </summary>
        private void CaptureRestoredBounds()
        {
            if (((this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored) && (double.IsNaN(WindowHost.GetX(this)) || double.IsNaN(WindowHost.GetY(this)))) && (VisualTreeHelper.GetParent(this) is WindowHost))
            {
                // The window's own origin mapped into the host gives where layout actually placed
                // it, which becomes the explicit position from now on.
                Point point = base.TransformToVisual((UIElement) VisualTreeHelper.GetParent(this)).Transform(new Point(0.0, 0.0));
                WindowHost.SetX(this, point.X);
                WindowHost.SetY(this, point.Y);
            }
            if (this.contentPresenter != null)
            {
                if (WindowHost.GetRestoredSize(this).IsEmpty)
                {
                    WindowHost.SetRestoredSize(this, this.contentPresenter.RenderSize);
                }
                Size restoredSize = WindowHost.GetRestoredSize(this);
                if (double.IsNaN(restoredSize.Width) || double.IsNaN(restoredSize.Height))
                {
                    if (double.IsNaN(restoredSize.Width))
                    {
                        restoredSize.Width = this.contentPresenter.RenderSize.Width;
                    }
                    if (double.IsNaN(restoredSize.Height))
                    {
                        restoredSize.Height = this.contentPresenter.RenderSize.Height;
                    }
                    WindowHost.SetRestoredSize(this, restoredSize);
                }
            }
        }

        private void UpdateLastActivated()
        {
            this.lastActivated = DateTime.Now;
        }

        internal void RefreshContentSize()
        {
            this.UpdateContentSize();
        }

        /// <summary>
        /// Offsets accumulate over the whole drag and are added to the start point, rather than
        /// being applied one after another to the current position. For example, a start of (100,
        /// 50) with deltas (5, 3) then (2, -1) gives offsets (7, 2) and a position of (107, 52).
        /// </summary>
        private void OnMoveSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.moveTrackingData != null)
            {
                this.moveTrackingData.OffsetX += e.HorizontalChange;
                this.moveTrackingData.OffsetY += e.VerticalChange;
                double x = this.moveTrackingData.StartX + this.moveTrackingData.OffsetX;
                double y = this.moveTrackingData.StartY + this.moveTrackingData.OffsetY;
                // A restored window moves by X and Y; a minimized one keeps a separate position,
                // so moving it leaves the restored position untouched.
                if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored)
                {
                    WindowHost.SetX(this, x);
                    WindowHost.SetY(this, y);
                }
                else
                {
                    WindowHost.SetMinimizedPosition(this, new Point(x, y));
                }
            }
        }

        /// <summary>
        /// Order matters: any unfinished close fade is ended first, so a window still fading from
        /// an earlier close is removed from its old host and passes the already-parented check; the
        /// modal context is set up before the window is added; and SetUpModal runs only after it is
        /// in the host and activated.
        /// </summary>
        private void ShowCore(WindowHost canvas, bool modal)
        {
            if (canvas == null)
            {
                throw new System.ArgumentNullException("canvas");
            }
            this.FinishCloseAnimation();
            if (VisualTreeHelper.GetParent(this) != null)
            {
                throw new System.InvalidOperationException(VALRELIO.Workflow.Designer.SandDock.Properties.Resources.ExceptionAlreadyParented);
            }
            if (modal)
            {
                this.DialogResult = VALRELIO.Workflow.Designer.SandDock.DialogResult.None;
                this.ShowMinMaxButtons = false;
                canvas.SetUpModalContext(this);
            }
            canvas.Children.Add(this);
            this.BringToFront();
            // Forces a layout pass so the template is applied and the content exists before
            // Activate searches it for a control to focus.
            canvas.UpdateLayout();
            if (this.ShowActivated)
            {
                this.Activate();
            }
            if (canvas.AnimateWindows)
            {
                this.AnimateVisibility(true);
            }
            if (modal)
            {
                canvas.SetUpModal(this);
            }
            this.IsOpen = true;
        }

        private void AnimateVisibility(bool show)
        {
            if (show)
            {
                return;
            }
            // The close effect fades opacity from 1 to 0 and shrinks the window to 0.7 of its
            // width and 0.8 of its height around its centre, all over 200 ms.
            Storyboard storyboard = new Storyboard();
            DoubleAnimation opacityAnimation = new DoubleAnimation();
            opacityAnimation.From = 1.0;
            opacityAnimation.To = 0.0;
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(200.0);
            Storyboard.SetTarget(opacityAnimation, this);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(opacityAnimation);
            ScaleTransform transform = new ScaleTransform {
                CenterX = base.RenderSize.Width / 2.0,
                CenterY = base.RenderSize.Height / 2.0
            };
            // The window's render transform is replaced with the new scale transform that the two
            // scale animations target.
            base.RenderTransform = transform;
            DoubleAnimation scaleXAnimation = new DoubleAnimation();
            scaleXAnimation.From = 1.0;
            scaleXAnimation.To = 0.7;
            scaleXAnimation.Duration = TimeSpan.FromMilliseconds(200.0);
            Storyboard.SetTarget(scaleXAnimation, transform);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath(ScaleTransform.ScaleXProperty));
            storyboard.Children.Add(scaleXAnimation);
            DoubleAnimation scaleYAnimation = new DoubleAnimation();
            scaleYAnimation.From = 1.0;
            scaleYAnimation.To = 0.8;
            scaleYAnimation.Duration = TimeSpan.FromMilliseconds(200.0);
            Storyboard.SetTarget(scaleYAnimation, transform);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath(ScaleTransform.ScaleYProperty));
            storyboard.Children.Add(scaleYAnimation);
            // Hit testing is turned off so clicks during the fade reach whatever lies beneath;
            // FinishCloseAnimation turns it back on.
            base.IsHitTestVisible = false;
            // Assigning the storyboard hooks its Completed handler and starts it through the
            // CloseStoryboard setter.
            this.CloseStoryboard = storyboard;
        }

        /// <summary>
        /// Three cases. A restored window with a stored size gets a fixed content column and row,
        /// and a NaN dimension becomes the default GridLength, which is Auto. A minimized window
        /// gets a 150-wide column and a zero-height row, leaving only the chrome. A maximized
        /// window, or a restored one with an empty stored size, gets star sizing so the content
        /// fills the space.
        /// </summary>
        private void UpdateContentSize()
        {
            if ((this.contentColumn != null) && (this.contentRow != null))
            {
                Size restoredSize = WindowHost.GetRestoredSize(this);
                if ((this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored) && !restoredSize.IsEmpty)
                {
                    if (double.IsNaN(restoredSize.Width))
                    {
                        this.contentColumn.Width = new GridLength();
                    }
                    else
                    {
                        this.contentColumn.Width = new GridLength(restoredSize.Width);
                    }
                    if (double.IsNaN(restoredSize.Height))
                    {
                        this.contentRow.Height = new GridLength();
                    }
                    else
                    {
                        this.contentRow.Height = new GridLength(restoredSize.Height);
                    }
                }
                else if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Minimized)
                {
                    this.contentColumn.Width = new GridLength(150.0);
                    this.contentRow.Height = new GridLength(0.0);
                }
                else
                {
                    this.contentColumn.Width = new GridLength(1.0, GridUnitType.Star);
                    this.contentRow.Height = new GridLength(1.0, GridUnitType.Star);
                }
            }
        }

        private void DetachEdgeSplitters(Splitter[] splitters)
        {
            foreach (Splitter splitter in splitters)
            {
                if (splitter != null)
                {
                    splitter.DragStarted -= new DragStartedEventHandler(this.OnEdgeSplitterDragStarted);
                    splitter.DragDelta -= new DragDeltaEventHandler(this.OnEdgeSplitterDragDelta);
                    splitter.DragCompleted -= new DragCompletedEventHandler(this.OnEdgeSplitterDragCompleted);
                    splitter.BeforeDrag -= new System.EventHandler(this.OnEdgeSplitterSingleClick);
                }
            }
        }

        /// <summary>
        /// Does nothing unless a close fade is active; clearing the property stops and unhooks the
        /// storyboard before the window is removed from its host and made clickable again.
        /// </summary>
        private void FinishCloseAnimation()
        {
            if (this.CloseStoryboard != null)
            {
                this.CloseStoryboard = null;
                WindowHost parent = VisualTreeHelper.GetParent(this) as WindowHost;
                if (parent != null)
                {
                    parent.Children.Remove(this);
                }
                base.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// The icon part is shown only for the Normal style with a non-null Icon.
        /// </summary>
        private void UpdateSystemIcon()
        {
            if (this.systemIcon != null)
            {
                if ((this.WindowStyle == VALRELIO.Workflow.Designer.SandDock.WindowStyle.Normal) && (this.Icon != null))
                {
                    this.systemIcon.Visibility = Visibility.Visible;
                }
                else
                {
                    this.systemIcon.Visibility = Visibility.Collapsed;
                }
            }
        }

        private static void OnWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = (Window) d;
            window.UpdateWindowStyleVisualState();
            window.UpdateSystemIcon();
            window.UpdateMinMaxButtons();
        }

        /// <summary>
        /// Applies the same gate as the min/max buttons. A restored window that can be resized
        /// maximizes; any other case, such as maximized, minimized or a restored window limited to
        /// CanMinimize, is set to Restored.
        /// </summary>
        private void OnMoveSplitterDoubleClick(object sender, System.EventArgs e)
        {
            if (this.ShowMinMaxButtons && (this.WindowStyle == VALRELIO.Workflow.Designer.SandDock.WindowStyle.Normal) && ((this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize) || (this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanMinimize)))
            {
                if ((this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored) && (this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize))
                {
                    this.WindowState = VALRELIO.Workflow.Designer.SandDock.WindowState.Maximized;
                }
                else
                {
                    this.WindowState = VALRELIO.Workflow.Designer.SandDock.WindowState.Restored;
                }
            }
        }

        private void OnEdgeSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.resizeTrackingData = null;
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Window) d).UpdateSystemIcon();
        }

        /// <summary>
        /// Tooltip text follows the state: the button that would undo the current state reads
        /// Restore, otherwise Maximize or Minimize.
        /// </summary>
        private void UpdateButtonToolTips()
        {
            if (this.maximizeButton != null)
            {
                if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Maximized)
                {
                    ToolTipService.SetToolTip(this.maximizeButton, "Restore");
                }
                else
                {
                    ToolTipService.SetToolTip(this.maximizeButton, "Maximize");
                }
            }
            if (this.minimizeButton != null)
            {
                if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Minimized)
                {
                    ToolTipService.SetToolTip(this.minimizeButton, "Restore");
                }
                else
                {
                    ToolTipService.SetToolTip(this.minimizeButton, "Minimize");
                }
            }
        }

        /// <summary>
        /// Edges show resize cursors only when the window can be resized and is restored, matching
        /// the check OnEdgeSplitterDragStarted makes before it starts tracking.
        /// </summary>
        private void UpdateEdgeCursors()
        {
            bool canResize = (this.ResizeMode == VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize) && (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored);
            if (this.RightEdgeSplitter != null)
            {
                this.RightEdgeSplitter.Cursor = canResize ? Cursors.SizeWE : Cursors.Arrow;
            }
            if (this.LeftEdgeSplitter != null)
            {
                this.LeftEdgeSplitter.Cursor = canResize ? Cursors.SizeWE : Cursors.Arrow;
            }
            if (this.TopEdgeSplitter != null)
            {
                this.TopEdgeSplitter.Cursor = canResize ? Cursors.SizeNS : Cursors.Arrow;
            }
            if (this.BottomEdgeSplitter != null)
            {
                this.BottomEdgeSplitter.Cursor = canResize ? Cursors.SizeNS : Cursors.Arrow;
            }
        }

        /// <summary>
        /// Reading WindowHost.Default is done only so that the default host exists before
        /// defaultWindowHost is used.
        /// </summary>
        private void EnsureDefaultHost()
        {
            WindowHost host = WindowHost.Default;
        }

        private void UpdateFocusVisualState()
        {
            // The state name is picked from IsActive, so it is updated by the IsActive setter and
            // on each template application.
            VisualStateManager.GoToState(this, this.IsActive ? "FocusWithin" : "FocusWithout", false);
        }

        /// <summary>
        /// Runs before a drag on the title area: it raises and activates the window, and when
        /// moving is allowed on a restored window, fills in any unset position so the drag starts
        /// from real coordinates.
        /// </summary>
        private void OnMoveSplitterSingleClick(object sender, System.EventArgs e)
        {
            this.BringToFront();
            this.Activate();
            // Accessed without a null check, because this handler is only ever subscribed to
            // MoveSplitter itself.
            this.MoveSplitter.CoordinateSpace = base.Parent as UIElement;
            if (this.AllowMove && (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored))
            {
                this.CaptureRestoredBounds();
            }
        }

        /// <summary>
        /// No tracking data is created for a maximized window or when moving is off, so the delta
        /// handler does nothing for that drag.
        /// </summary>
        private void OnMoveSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.AllowMove && (this.WindowState != VALRELIO.Workflow.Designer.SandDock.WindowState.Maximized))
            {
                this.moveTrackingData = new MoveTrackingData();
                if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Restored)
                {
                    this.moveTrackingData.StartX = WindowHost.GetX(this);
                    this.moveTrackingData.StartY = WindowHost.GetY(this);
                }
                else
                {
                    this.moveTrackingData.StartX = WindowHost.GetMinimizedPosition(this).X;
                    this.moveTrackingData.StartY = WindowHost.GetMinimizedPosition(this).Y;
                }
            }
        }

        /// <summary>
        /// Toggles between Minimized and other states; only restoring from minimized also raises
        /// and activates the window.
        /// </summary>
        private void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == VALRELIO.Workflow.Designer.SandDock.WindowState.Minimized)
            {
                this.WindowState = VALRELIO.Workflow.Designer.SandDock.WindowState.Restored;
                this.BringToFront();
                this.Activate();
            }
            else
            {
                this.WindowState = VALRELIO.Workflow.Designer.SandDock.WindowState.Minimized;
            }
        }

        private void OnCloseStoryboardCompleted(object sender, System.EventArgs e)
        {
            this.FinishCloseAnimation();
        }

        private void OnSystemIconDoubleClick(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Records the starting bounds and host, then decides which edges move from the splitter
        /// that was grabbed plus where along it the pointer is. The corner zone is a third of the
        /// window's size capped at 15, so a 30-high window gets 10 and a 300-high one gets 15.
        /// </summary>
        private void OnEdgeSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.ResizeMode != VALRELIO.Workflow.Designer.SandDock.ResizeMode.CanResize)
            {
                return;
            }
            if (this.WindowState != VALRELIO.Workflow.Designer.SandDock.WindowState.Restored)
            {
                return;
            }
            this.resizeTrackingData = new ResizeTrackingData();
            this.resizeTrackingData.StartX = WindowHost.GetX(this);
            this.resizeTrackingData.StartY = WindowHost.GetY(this);
            this.resizeTrackingData.StartWidth = WindowHost.GetRestoredSize(this).Width;
            this.resizeTrackingData.StartHeight = WindowHost.GetRestoredSize(this).Height;
            this.resizeTrackingData.Host = VisualTreeHelper.GetParent(this) as WindowHost;
            MatrixTransform transform = ((UIElement) sender).TransformToVisual(base.Parent as UIElement) as MatrixTransform;
            // The pointer's position along the grabbed splitter is the drag's start offset minus
            // the splitter's own offset inside the parent. For example, on a 200-high right edge
            // with a 15 corner zone, 8 adds the top edge and 190 adds the bottom edge.
            double offsetX = e.HorizontalOffset - transform.Matrix.OffsetX;
            double offsetY = e.VerticalOffset - transform.Matrix.OffsetY;
            double cornerHeight = Math.Min(base.ActualHeight / 3.0, 15.0);
            double cornerWidth = Math.Min(base.ActualWidth / 3.0, 15.0);
            if (sender == this.RightEdgeSplitter)
            {
                this.resizeTrackingData.ResizeRight = true;
                if ((offsetY >= 0.0) && (offsetY <= cornerHeight))
                {
                    this.resizeTrackingData.ResizeTop = true;
                }
                if ((offsetY >= (this.RightEdgeSplitter.ActualHeight - cornerHeight)) && (offsetY <= this.RightEdgeSplitter.ActualHeight))
                {
                    this.resizeTrackingData.ResizeBottom = true;
                }
            }
            if (sender == this.LeftEdgeSplitter)
            {
                this.resizeTrackingData.ResizeLeft = true;
                if ((offsetY >= 0.0) && (offsetY <= cornerHeight))
                {
                    this.resizeTrackingData.ResizeTop = true;
                }
                if ((offsetY >= (this.LeftEdgeSplitter.ActualHeight - cornerHeight)) && (offsetY <= this.LeftEdgeSplitter.ActualHeight))
                {
                    this.resizeTrackingData.ResizeBottom = true;
                }
            }
            if (sender == this.TopEdgeSplitter)
            {
                this.resizeTrackingData.ResizeTop = true;
                if ((offsetX >= 0.0) && (offsetX <= cornerWidth))
                {
                    this.resizeTrackingData.ResizeLeft = true;
                }
                if ((offsetX >= (this.TopEdgeSplitter.ActualWidth - cornerWidth)) && (offsetX <= this.TopEdgeSplitter.ActualWidth))
                {
                    this.resizeTrackingData.ResizeRight = true;
                }
            }
            if (sender == this.BottomEdgeSplitter)
            {
                this.resizeTrackingData.ResizeBottom = true;
                if ((offsetX >= 0.0) && (offsetX <= cornerWidth))
                {
                    this.resizeTrackingData.ResizeLeft = true;
                }
                if ((offsetX >= (this.BottomEdgeSplitter.ActualWidth - cornerWidth)) && (offsetX <= this.BottomEdgeSplitter.ActualWidth))
                {
                    this.resizeTrackingData.ResizeRight = true;
                }
            }
        }

        /// <summary>
        /// Each moving edge is clamped so the size stays between 100 and the host's rendered size.
        /// With a start width of 300 on an 800-wide host, dragging the right edge by 600 is held to
        /// +500 (width 800), and by -250 is held to -200 (width 100).
        /// </summary>
        private void OnEdgeSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.resizeTrackingData != null)
            {
                this.resizeTrackingData.DeltaX += e.HorizontalChange;
                this.resizeTrackingData.DeltaY += e.VerticalChange;
                double x = 0.0;
                double y = 0.0;
                double widthChange = 0.0;
                double heightChange = 0.0;
                if (this.resizeTrackingData.ResizeRight)
                {
                    widthChange = Math.Max(Math.Min(this.resizeTrackingData.DeltaX, this.resizeTrackingData.Host.RenderSize.Width - this.resizeTrackingData.StartWidth), 100.0 - this.resizeTrackingData.StartWidth);
                }
                // The left edge moves X by the clamped delta and changes the width by the opposite
                // amount, so the right edge stays put. With a start width of 300, a delta of 250
                // is held to 200: X grows by 200 and the width becomes 100.
                if (this.resizeTrackingData.ResizeLeft)
                {
                    x = Math.Min(Math.Max(this.resizeTrackingData.DeltaX, this.resizeTrackingData.StartWidth - this.resizeTrackingData.Host.RenderSize.Width), this.resizeTrackingData.StartWidth - 100.0);
                    widthChange = -x;
                }
                // The top edge works like the left one on the vertical axis, moving Y and
                // shrinking or growing the height by the opposite amount.
                if (this.resizeTrackingData.ResizeTop)
                {
                    y = Math.Min(Math.Max(this.resizeTrackingData.DeltaY, this.resizeTrackingData.StartHeight - this.resizeTrackingData.Host.RenderSize.Height), this.resizeTrackingData.StartHeight - 100.0);
                    heightChange = -y;
                }
                if (this.resizeTrackingData.ResizeBottom)
                {
                    heightChange = Math.Max(Math.Min(this.resizeTrackingData.DeltaY, this.resizeTrackingData.Host.RenderSize.Height - this.resizeTrackingData.StartHeight), 100.0 - this.resizeTrackingData.StartHeight);
                }
                // X and Y are written on every delta even when only the right or bottom edge
                // moves; in that case the offsets are 0 and the start position is written back.
                WindowHost.SetX(this, this.resizeTrackingData.StartX + x);
                WindowHost.SetY(this, this.resizeTrackingData.StartY + y);
                Size restoredSize = new Size(this.resizeTrackingData.StartWidth + widthChange, this.resizeTrackingData.StartHeight + heightChange);
                // The new size raises OnSizeChanged through RestoredSize, so a drag pinned at a
                // limit raises nothing.
                WindowHost.SetRestoredSize(this, restoredSize);
            }
        }

        /// <summary>
        /// A plain flag read when a move drag begins; changing it mid-drag does not stop a drag
        /// already being tracked.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowMove
        {
            get
            {
                return this.allowMove;
            }
            set
            {
                this.allowMove = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DialogResult DialogResult
        {
            get
            {
                return this.dialogResult;
            }
            // The window closes only when the value actually changes to something other than None
            // while it is open and modal. Setting the same non-None value twice does not close it
            // twice.
            set
            {
                if (value != this.dialogResult)
                {
                    this.dialogResult = value;
                    if ((this.IsOpen && this.IsModal) && (value != VALRELIO.Workflow.Designer.SandDock.DialogResult.None))
                    {
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Consulted only by Activate, and only when focus is not already inside the window.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Control FocusControl
        {
            get
            {
                return this.focusControl;
            }
            set
            {
                this.focusControl = value;
            }
        }

        public ImageSource Icon
        {
            get
            {
                return (ImageSource) base.GetValue(IconProperty);
            }
            set
            {
                base.SetValue(IconProperty, value);
            }
        }

        public InitialWindowPosition InitialPosition
        {
            get
            {
                return (InitialWindowPosition) base.GetValue(InitialPositionProperty);
            }
            set
            {
                base.SetValue(InitialPositionProperty, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            // Acts only on a real change; becoming active stamps the time and raises Activated,
            // while becoming inactive just updates the visual state.
            private set
            {
                if (value != this.isActive)
                {
                    this.isActive = value;
                    this.UpdateFocusVisualState();
                    if (this.IsActive)
                    {
                        this.UpdateLastActivated();
                        this.OnActivated(System.EventArgs.Empty);
                    }
                }
            }
        }

        public bool IsModal
        {
            get
            {
                return this.isModal;
            }
            internal set
            {
                this.isModal = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }
            private set
            {
                this.isOpen = value;
            }
        }

        /// <summary>
        /// A window may not be its own parent; any other value, including null, is stored as given.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                return this.parentWindow;
            }
            set
            {
                if (value == this)
                {
                    throw new System.ArgumentException("value");
                }
                this.parentWindow = value;
            }
        }

        [DefaultValue(typeof(ResizeMode), "CanResize")]
        public ResizeMode ResizeMode
        {
            get
            {
                return this.resizeMode;
            }
            // Both cursors and button visibility depend on ResizeMode, so both are refreshed when
            // it changes.
            set
            {
                if (value != this.resizeMode)
                {
                    this.resizeMode = value;
                    this.UpdateEdgeCursors();
                    this.UpdateMinMaxButtons();
                }
            }
        }

        [DefaultValue(true)]
        public bool ShowActivated
        {
            get
            {
                return this.showActivated;
            }
            set
            {
                this.showActivated = value;
            }
        }

        [DefaultValue(true)]
        public bool ShowMinMaxButtons
        {
            get
            {
                return this.showMinMaxButtons;
            }
            // ShowCore sets this to false for every modal show, so the buttons are refreshed here
            // as well.
            set
            {
                if (value != this.showMinMaxButtons)
                {
                    this.showMinMaxButtons = value;
                    this.UpdateMinMaxButtons();
                }
            }
        }

        public string Title
        {
            get
            {
                return (string) base.GetValue(TitleProperty);
            }
            set
            {
                base.SetValue(TitleProperty, value);
            }
        }

        public WindowState WindowState
        {
            get
            {
                return (WindowState) base.GetValue(WindowStateProperty);
            }
            set
            {
                base.SetValue(WindowStateProperty, value);
            }
        }

        public WindowStyle WindowStyle
        {
            get
            {
                return (WindowStyle) base.GetValue(WindowStyleProperty);
            }
            set
            {
                base.SetValue(WindowStyleProperty, value);
            }
        }

        private Storyboard CloseStoryboard
        {
            get
            {
                return this.closeStoryboard;
            }
            // Swapping the storyboard stops the old one, so its held fade and shrink no longer
            // apply, and moves the Completed handler to the new one and starts it, so only one
            // close animation is ever hooked at a time.
            set
            {
                if (value != this.closeStoryboard)
                {
                    if (this.closeStoryboard != null)
                    {
                        this.closeStoryboard.Completed -= new System.EventHandler(this.OnCloseStoryboardCompleted);
                        this.closeStoryboard.Stop();
                    }
                    this.closeStoryboard = value;
                    if (this.closeStoryboard != null)
                    {
                        this.closeStoryboard.Completed += new System.EventHandler(this.OnCloseStoryboardCompleted);
                        this.closeStoryboard.Begin();
                    }
                }
            }
        }

        /// <summary>
        /// Read-only outside the class; updated by Activate and whenever IsActive becomes true.
        /// </summary>
        internal System.DateTime LastActivated
        {
            get
            {
                return this.lastActivated;
            }
        }

        /// <summary>
        /// Start position captured when a move drag begins, plus the running total of drag deltas
        /// since then.
        /// </summary>
        private class MoveTrackingData
        {
            public double StartY;
            public double OffsetY;
            public double StartX;
            public double OffsetX;
        }

        /// <summary>
        /// Start position and size, running drag totals, the host whose rendered size bounds the
        /// resize, and which of the four edges this drag moves; a corner drag sets two edge flags.
        /// </summary>
        private class ResizeTrackingData
        {
            public WindowHost Host;
            public bool ResizeRight;
            public double StartY;
            public double DeltaX;
            public bool ResizeLeft;
            public double StartWidth;
            public double StartX;
            public double DeltaY;
            public bool ResizeBottom;
            public double StartHeight;
            public bool ResizeTop;
        }
    }
}

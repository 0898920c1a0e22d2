using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock.Automation;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using VALRELIO.Workflow.Designer.SandDock.Properties;

namespace VALRELIO.Workflow.Designer.SandDock
{
    /// <summary>
    /// Represents a window that can be docked within a <see cref="DockSite"/>.
    /// </summary>
    /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/remarks/*"/>
    public class ToolWindow : ContentControl
    {
        #region Events

        /// <summary>
        /// Occurs after a <see cref="ToolWindow"/> has been closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs before a <see cref="ToolWindow"/> is closed.
        /// </summary>
        public event EventHandler<CancelEventArgs> Closing;

        /// <summary>
        /// Occurs when the <see cref="DockSituation"/> changes.
        /// </summary>
        public event EventHandler DockSituationChanged;

        #endregion Events

        #region Fields

        internal const double DefaultPopupSize = 225;

        private WindowTab tab;
        private WindowGroup windowGroup;
        private WindowMetaData metadata;
        private WindowCloseMethod closeMethod;
        private bool isFocusWithin;
        private DockSite dockSite;
        private bool allowClose;
        private int dockUpdatedCount;
        private Action<object, KeyEventArgs> beforeKeyDown;
        private Action<object, MouseButtonEventArgs> beforeDoubleClick;

        bool _isDialog = false;

        /// <summary>
        /// Identifies the <see cref="DockingRules"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DockingRulesProperty =
            DependencyProperty.Register("DockingRules", typeof(DockingRules), typeof(ToolWindow),
                new PropertyMetadata(new DockingRules(true, false, true)));

        /// <summary>
        /// Identifies the <see cref="DockSituation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DockSituationProperty =
            DependencyProperty.Register("DockSituation", typeof(DockSituation), typeof(ToolWindow),
                new PropertyMetadata(DockSituation.None));

        /// <summary>
        /// Identifies the <see cref="FloatingLocation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FloatingLocationProperty =
            DependencyProperty.Register("FloatingLocation", typeof(Point?), typeof(ToolWindow),
                new PropertyMetadata(null, new PropertyChangedCallback(OnFloatingLocationChanged)));

        /// <summary>
        /// Identifies the <see cref="FloatingSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FloatingSizeProperty =
            DependencyProperty.Register("FloatingSize", typeof(Size), typeof(ToolWindow),
                new PropertyMetadata(new Size(182, 260), new PropertyChangedCallback(OnFloatingSizeChanged)));

        /// <summary>
        /// Identifies the <see cref="PopupSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupSizeProperty =
            DependencyProperty.Register("PopupSize", typeof(double), typeof(ToolWindow),
                new PropertyMetadata(DefaultPopupSize, new PropertyChangedCallback(OnPopupSizeChanged)));

        /// <summary>
        /// Identifies the <see cref="TabImage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TabImageProperty =
            DependencyProperty.Register("TabImage", typeof(ImageSource), typeof(ToolWindow),
                new PropertyMetadata(null, new PropertyChangedCallback(OnTabImageChanged)));

        /// <summary>
        /// Identifies the <see cref="TabText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TabTextProperty =
            DependencyProperty.Register("TabText", typeof(string), typeof(ToolWindow),
                new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnTabTextChanged)));

        /// <summary>
        /// Identifies the <see cref="TabToolTip"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TabToolTipProperty =
            DependencyProperty.Register("TabToolTip", typeof(object), typeof(ToolWindow),
                new PropertyMetadata(null, new PropertyChangedCallback(OnTabToolTipChanged)));

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ToolWindow),
                new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnTitleChanged)));

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindow"/> class.
        /// </summary>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/constructor[@name='()']/summary/*"/>
        public ToolWindow()
        {
            allowClose = true;

            DefaultStyleKey = typeof(ToolWindow);

            metadata = new WindowMetaData();
            // Both start as Docked, so the first Open with no history docks the window.
            Metadata.LastOpenDockSituation = DockSituation.Docked;
            Metadata.LastFixedDockSituation = DockSituation.Docked;
            BeforeDoubleClick = OnBeforeDoubleClick;
            BeforeKeyDown = OnBeforeKeyDown;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindow"/> class with the specified
        /// <see cref="DockSite"/> and title.
        /// </summary>
        /// <param name="dockSite">Initial <see cref="DockSite"/> for the new instance.</param>
        /// <param name="title">The default title text for the new instance.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/constructor[@name='(DockSite, String)']/*"/>
        public ToolWindow(DockSite dockSite, string title)
            : this()
        {
            DockSite = dockSite;
            Title    = title;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolWindow"/> class with the specified
        /// <see cref="DockSite"/>, title and content.
        /// </summary>
        /// <param name="dockSite">Initial <see cref="DockSite"/> for the new instance.</param>
        /// <param name="title">The default title text for the new instance.</param>
        /// <param name="content">The visual object that is the content of the tool window.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/constructor[@name='(DockSite, String, UIElement)']/*"/>
        public ToolWindow(DockSite dockSite, string title, UIElement content)
            : this(dockSite, title)
        {
            Content = content;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the user is allowed to close the window.
        /// </summary>
        [Category("Common")]
        public bool AllowClose
        {
            get { return allowClose; }
            set
            {
                if (value != allowClose)
                {
                    allowClose = value;
                    RefreshTabVisuals();
                    if (WindowGroup != null)
                    {
                        WindowGroup.RefreshCloseAvailability();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the method used when the window is closed.
        /// </summary>
        public WindowCloseMethod CloseMethod
        {
            get { return closeMethod; }
            set { closeMethod = value; }
        }

        /// <summary>
        /// Gets or sets the rules that determine where the window may be docked.
        /// </summary>
        [Category("Docking")]
        public DockingRules DockingRules
        {
            get { return (DockingRules)GetValue(DockingRulesProperty); }
            set { SetValue(DockingRulesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="DockSite"/> the window belongs to.
        /// </summary>
        public DockSite DockSite
        {
            get { return dockSite; }
            set
            {
                // A window is registered with only one site: it leaves the old one before joining
                // the new.
                if (value != dockSite)
                {
                    if (dockSite != null)
                    {
                        dockSite.RemoveWindow(this);
                    }
                    dockSite = value;
                    if (dockSite != null)
                    {
                        dockSite.AddWindow(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current docking situation of the window.
        /// </summary>
        public DockSituation DockSituation
        {
            get { return (DockSituation)GetValue(DockSituationProperty); }
            private set { SetValue(DockSituationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the location of the window when it is floating.
        /// </summary>
        [Category("Docking")]
        public Point? FloatingLocation
        {
            get { return (Point?)GetValue(FloatingLocationProperty); }
            set { SetValue(FloatingLocationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the window when it is floating.
        /// </summary>
        [Category("Docking")]
        public Size FloatingSize
        {
            get { return (Size)GetValue(FloatingSizeProperty); }
            set { SetValue(FloatingSizeProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether the keyboard focus is within the window.
        /// </summary>
        public bool IsFocusWithin
        {
            get { return isFocusWithin; }
            private set
            {
                if (value != isFocusWithin)
                {
                    isFocusWithin = value;
                    if (Tab != null)
                    {
                        Tab.SetCommonVisualState();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window group of the window is pinned.
        /// </summary>
        [Category("Docking")]
        public bool IsPinned
        {
            get
            {
                if (WindowGroup != null)
                {
                    return WindowGroup.IsPinned;
                }
                // A window outside any group reports pinned, and setting the value then has no
                // effect.
                return true;
            }
            set
            {
                if (WindowGroup != null)
                {
                    WindowGroup.IsPinned = value;
                }
            }
        }

        /// <summary>
        /// Gets the layout data remembered for the window.
        /// </summary>
        public WindowMetaData Metadata
        {
            get { return metadata; }
        }

        /// <summary>
        /// Gets or sets the size of the window when it pops up from a collapsed group.
        /// </summary>
        [Category("Docking")]
        public double PopupSize
        {
            get { return (double)GetValue(PopupSizeProperty); }
            set { SetValue(PopupSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image shown on the tab of the window.
        /// </summary>
        [Category("Common")]
        public ImageSource TabImage
        {
            get { return (ImageSource)GetValue(TabImageProperty); }
            set { SetValue(TabImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text shown on the tab of the window.
        /// </summary>
        public string TabText
        {
            get { return (string)GetValue(TabTextProperty); }
            set { SetValue(TabTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tool tip shown on the tab of the window.
        /// </summary>
        public object TabToolTip
        {
            get { return GetValue(TabToolTipProperty); }
            set { SetValue(TabToolTipProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title of the window.
        /// </summary>
        [Category("Common")]
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets the <see cref="WindowGroup"/> that contains the window.
        /// </summary>
        public WindowGroup WindowGroup
        {
            get { return windowGroup; }
            internal set { windowGroup = value; }
        }

        internal WindowTab Tab
        {
            get { return tab; }
            set
            {
                if (value != tab)
                {
                    // The old tab is detached before the new one is attached, so a tab never
                    // points to a window that no longer owns it.
                    if (tab != null)
                    {
                        tab.Window = null;
                    }
                    tab = value;
                    if (tab != null)
                    {
                        tab.Window = this;
                        RefreshTabVisuals();
                    }
                }
            }
        }

        public bool IsDialog
        {
            get
            {
                return _isDialog;
            }
            set
            {
                _isDialog = value;
            }
        }

        public Action<object, KeyEventArgs> BeforeKeyDown
        {
            get { return beforeKeyDown; }
            set { beforeKeyDown = value; }
        }

        public Action<object, MouseButtonEventArgs> BeforeDoubleClick
        {
            get { return beforeDoubleClick; }
            set { beforeDoubleClick = value; }
        }

        #endregion Properties

        #region Methods

		/// <summary>
		/// Closes the tool window and removes it from its parent <see
		/// cref="WindowGroup"/>.
		/// </summary>
		/// <returns>
		/// <see langword="true"/> if the window was closed successfully;
		/// <see langword="false"/> if the close operation was cancelled by an
		/// event handler.
		/// </returns>
		/// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Close()']/*"/>
		public bool Close()
        {
            // Listeners can cancel through Closing before anything changes; a cancelled close
            // leaves the window where it was and returns false.
            CancelEventArgs e = new CancelEventArgs();
            OnClosing(e);

            if (e.Cancel)
            {
                return false;
            }

            DockingManager.HideWindow(this, true);

            OnClosed(EventArgs.Empty);

            // With the Detach method the window leaves its DockSite only when hiding really took
            // it out of every group.
            if (CloseMethod == WindowCloseMethod.Detach && DockSituation == DockSituation.None)
            {
                DockSite = null;
            }

            // Set last, after Closed has run, so the window counts as not opened once Close
            // returns.
            Metadata.LastIsOpened = false;

            return true;
        }

        /// <summary>
        /// Docks the window to its default dock location.
        /// </summary>
        /// <param name="openMethod">Action to take after docking.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Dock(WindowOpenMethod)']/*"/>
        public void Dock(WindowOpenMethod openMethod)
        {
            VerifyDockSite();

            if (DockSituation != DockSituation.Docked)
            {
                DockingManager.HideWindow(this);

                // An existing group matching the remembered tab data is reused, and the saved
                // index is clamped so it never exceeds the group's current count.
                WindowGroup windowGroup = DockingManager.GetWindowGroupForSituation(DockSite, DockSituation.Docked, Metadata.DockedTabM);
                if (windowGroup != null)
                {
                    windowGroup.Windows.Insert(Math.Min(Metadata.DockedTabM.Index, windowGroup.Windows.Count), this);

                    if (openMethod != WindowOpenMethod.Background)
                    {
                        OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
                    }
                }
                else
                {
                    // No matching group: a splitter is placed from the remembered path and a fresh
                    // single-window group is inserted at the recorded size.
                    SplitInsertion insertion = DockingManager.CreateAndInsertSplitter(DockSite, Metadata);

                    windowGroup = new WindowGroup(new ToolWindow[] { this });
                    
                    // A new group keeps the remembered Id, or gets one once, so later docks can
                    // find this group again.
                    if (Metadata.DockedTabM.GroupId == Guid.Empty)
                    {
                        Metadata.DockedTabM.GroupId = Guid.NewGuid();
                    }

                    windowGroup.Identifier = Metadata.DockedTabM.GroupId;
                    ProportionalPanel.SetWorkingSize(windowGroup, Metadata.DockedTabM.Size);

                    insertion.Container.Items.Insert(insertion.Position, windowGroup);
                    // Layout is forced before OpenTab so focus and visibility checks see the
                    // inserted group.
                    DockSite.UpdateLayout();

                    if (openMethod != WindowOpenMethod.Background)
                    {
                        OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
                    }
                }
            }
        }

        /// <summary>
        /// Docks the window to the specified side of its dock site.
        /// </summary>
        /// <param name="openMethod">Action to take after docking.</param>
        /// <param name="side">Side of the dock site to dock the window to.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Dock(WindowOpenMethod,DockSide)']/*"/>
        public void Dock(WindowOpenMethod openMethod, DockSide side)
        {
            VerifyDockSite();

            // Docking to a new side clears the remembered group Id and path so Dock(openMethod)
            // builds a fresh group on that side instead of returning to the old one.
            if (DockSituation != DockSituation.Docked || Metadata.LastFixedDockSide != side)
            {
                DockingManager.HideWindow(this);
                Metadata.LastFixedDockSide = side;
                Metadata.DockedTabM.GroupId = Guid.Empty;
                Metadata.DockedTabM.Path = new int[0];
                Dock(openMethod);
            }
        }

        /// <summary>
        /// Docks the window as a document tab within its parent
        /// <see cref="DockSite"/>.
        /// </summary>
        /// <param name="openMethod">Action to take after docking.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Document(WindowOpenMethod)']/*"/>
        public void Document(WindowOpenMethod openMethod)
        {
            VerifyDockSite();

            // Document mode needs a document container; without one this throws before the window
            // is hidden.
            if (DockSite.DocumentContainer == null)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionDocumentContainerRequired);
            }

            if (DockSituation == DockSituation.Document)
            {
                return;
            }

            DockingManager.HideWindow(this);

            WindowGroup windowGroup = DockingManager.GetWindowGroupForSituation(DockSite, DockSituation.Document, Metadata.DocumentTabM);
            if (windowGroup != null)
            {
                windowGroup.Windows.Insert(Math.Min(Metadata.DocumentTabM.Index, windowGroup.Windows.Count), this);
                if (openMethod != WindowOpenMethod.Background)
                {
                    OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
                }
            }
            else
            {
                // No remembered group: the first group of the document container is used, and one
                // is created when the container is empty.
                WindowGroup[] groups = DockHelper.GetAllChildWindowGroups(DockSite.DocumentContainer);
                
                windowGroup = groups.Length > 0 ? groups[0] : null;
                
                if (windowGroup == null)
                {
                    windowGroup = new WindowGroup();
                    
                    DockSite.DocumentContainer.Items.Add(windowGroup);
                }

                if (DockSite.DocumentContainer.WindowOpenPosition == DocumentContainerWindowOpenPosition.First)
                {
                    windowGroup.Windows.Insert(0, this);
                }
                else
                {
                    windowGroup.Windows.Add(this);
                }

                if (openMethod != WindowOpenMethod.Background)
                {
                    OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
                }
            }
        }

        /// <summary>
        /// Applies the docking state with the specified number.
        /// </summary>
        /// <param name="iType">Number of the docking state to apply.</param>
        public void SetDockState(int iType)
        {
            // 0 docks unpinned and opens, 1 docks pinned, 2 floats, 3 docks unpinned, 4 closes, 5
            // restores from metadata; any other value throws.
            switch (iType)
            {
                case 0:
                    Dock(WindowOpenMethod.OpenSelectActivate);
                    IsPinned = false;
                    Open();
                    break;
                case 1:
                    Dock(WindowOpenMethod.OpenSelectActivate);
                    IsPinned = true;
                    break;
                case 2:
                    Float(WindowOpenMethod.OpenSelectActivate);
                    break;
                case 3:
                    Dock(WindowOpenMethod.OpenSelectActivate);
                    IsPinned = false;
                    break;

                case 4:
                    Close();
                    break;
                case 5:
                    // State 5 replays the LastIsHidden, LastIsPinned and LastIsOpened flags saved
                    // by Float, choosing close, pinned, unpinned and open, or unpinned.
                    if (!Metadata.LastIsHidden)
                    {
                        if (Metadata.LastIsPinned)
                            SetDockState(1);
                        else
                            if (Metadata.LastIsOpened)
                                SetDockState(0);
                            else
                                SetDockState(3);
                    }
                    else
                        SetDockState(4);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("iType");
            }
        }

        /// <summary>
        /// Floats the window.
        /// </summary>
        /// <param name="openMethod">Action to take after floating.</param>
        public void Float(WindowOpenMethod openMethod)
        {
            // Captured before Hide, which clears LastIsOpened, so the pre-float state can be
            // written back when a new float window is shown and later restored through
            // SetDockState(5).
            bool prevIsOpened = Metadata.LastIsOpened;
            bool prevIsPinned = IsPinned;
            bool prevIsHidden = (Visibility == System.Windows.Visibility.Collapsed);
            
            VerifyDockSite();

            if (DockSituation != DockSituation.Floating)
            {
                // Holds back DockSituationChanged across Hide and reinsertion so listeners see one
                // change instead of None then Floating.
                using (new ToolTabNotifier(this))
                {
                    // Bounds are computed before Hide because FindFloatLocation uses the window's
                    // current on-screen position, which is lost once it leaves its group.
                    Rect bounds = new Rect(FindFloatLocation(), FloatingSize);

                    Hide();

                    WindowGroup windowGroup = DockingManager.GetWindowGroupForSituation(DockSite, DockSituation.Floating, Metadata.FloatingTabM);
                    if (windowGroup != null)
                    {
                        windowGroup.Windows.Insert(Math.Min(Metadata.FloatingTabM.Index, windowGroup.Windows.Count), this);
                        if (openMethod != WindowOpenMethod.Background)
                        {
                            OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
                        }
                    }
                    else
                    {
                        FloatingDockWindow floatWindow = DockSite.FindWindowManager(Metadata.FloatWindowId);
                        if (floatWindow == null)
                        {
                            // An Id is created once and kept in metadata so the same float window
                            // can be found again by FindWindowManager later.
                            if (Metadata.FloatWindowId == Guid.Empty)
                            {
                                Metadata.FloatWindowId = Guid.NewGuid();
                            }

                            floatWindow = DockSite.CreateWindowManager(Metadata.FloatWindowId);
                            floatWindow.FloatingLocation = new Point(bounds.X, bounds.Y);
                            floatWindow.FloatingSize = new Size(bounds.Width, bounds.Height);
                        }

                        SplitInsertion insertion = DockingManager.CreateAndInsertSplitter(floatWindow.DockContainer, Metadata.FloatingTabM.Path);
                        windowGroup = new WindowGroup(new ToolWindow[] { this });
                        ProportionalPanel.SetWorkingSize(windowGroup, Metadata.FloatingTabM.Size);
                        insertion.Container.Items.Insert(insertion.Position, windowGroup);

                        // Only a float window that was just created is bound to this tool window
                        // and shown; reusing an open one keeps its owner.
                        if (!floatWindow.IsOpen) 
                        {
                            Metadata.LastIsOpened = prevIsOpened;
                            Metadata.LastIsPinned = prevIsPinned;
                            Metadata.LastIsHidden = prevIsHidden;
                            IsDialog = true;
                            floatWindow.ToolWindow = this;
                            floatWindow.Show(DockSite.FloatingCanvas);
                        }
                        // Layout is forced so the new group has a size before OpenTab tries to
                        // focus or reveal it.
                        DockSite.FloatingCanvas.UpdateLayout();

                        if (openMethod != WindowOpenMethod.Background)
                        {
                            OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the window until its next opening.
        /// </summary>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Hide()']/*"/>
        public void Hide()
        {
            // Clearing LastIsOpened first keeps it false even if hiding raises events that read
            // it.
            Metadata.LastIsOpened = false;
            DockingManager.HideWindow(this);
        }

        /// <summary>
        /// Raises the <see cref="Closed"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnClosed(EventArgs)']/*"/>
        protected virtual void OnClosed(EventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Closing"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnClosing(CancelEventArgs)']/*"/>
        protected virtual void OnClosing(CancelEventArgs e)
        {
            if (Closing != null)
            {
                Closing(this, e);
            }
        }

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> subclass to support
        /// automation.
        /// </summary>
        /// <returns>
        /// An <see cref="AutomationPeer"/> that is specific to this class and supports
        /// automation.
        /// </returns>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnCreateAutomationPeer()']/*"/>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ToolWindowAutomationPeer(this);
        }

        /// <summary>
        /// Raises the <see cref="DockSituationChanged"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnDockSituationChanged(EventArgs)']/*"/>
        protected internal virtual void OnDockSituationChanged(EventArgs e)
        {
            if (tab != null)
            {
                tab.SetLocationVisualState();
            }

            // The dock update count is raised around the event so moves made inside handlers are
            // treated as nested updates, and finally restores it even when a handler throws.
            ElementHelper.BeginUpdate();

            try
            {
                if (DockSituationChanged != null)
                {
                    DockSituationChanged(this, e);
                }
            }
            finally
            {
                ElementHelper.EndUpdate();
            }
        }

        /// <summary>
        /// Raises the <see cref="UIElement.GotFocus"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnGotFocus(RoutedEventArgs)']/*"/>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            UpdateIsFocusWithin();
            if (IsFocusWithin)
                RecordFocused();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The BeforeKeyDown hook runs before the built-in Escape handling; marking the event
            // handled skips hiding the popup.
            if (BeforeKeyDown != null) BeforeKeyDown(this, e);
            if (!e.Handled)
                if (e.Key == Key.Escape && (DockSituation == DockSituation.Docked || DockSituation == DockSituation.Floating))
                    e.Handled = DockSite.HidePopupToolWindow();
        }

        /// <summary>
        /// Double-click on a window flagged IsDialog restores the state saved when it was floated.
        /// </summary>
        private void OnBeforeDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsDialog)
            {
                SetDockState(5);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape on a window flagged IsDialog restores the saved state if it was pinned, otherwise
        /// docks it unpinned.
        /// </summary>
        private void OnBeforeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (IsDialog)
                {
                    if (Metadata.LastIsPinned)
                    {
                        SetDockState(5);
                        e.Handled = true;
                    }
                    else
                    {
                        SetDockState(3);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="UIElement.LostFocus"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnLostFocus(RoutedEventArgs)']/*"/>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateIsFocusWithin();
        }

        /// <summary>
        /// Raises the <see cref="UIElement.MouseLeftButtonDown"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OnMouseLeftButtonDown(MouseButtonEventArgs)']/*"/>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled)
            {
                FocusTab();
            }
        }

        /// <summary>
        /// Opens the tool window using the current docking situation.
        /// </summary>
        /// <returns><see langword="true"/> if the window was opened successfully, otherwise <see langword="false"/>.</returns>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Open()']/*"/>
        public bool Open()
        {
            return Open(WindowOpenMethod.OpenSelectActivate);
        }

        /// <summary>
        /// Opens the tool window using the current docking situation and the specified open method.
        /// </summary>
        /// <param name="openMethod">Action to take after opening.</param>
        /// <returns><see langword="true"/> if the window was opened successfully, otherwise <see langword="false"/>.</returns>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='Open(WindowOpenMethod)']/*"/>
        public bool Open(WindowOpenMethod openMethod)
        {
            // Set before VerifyDockSite, so the flag stays true even when the missing-DockSite
            // exception is thrown.
            Metadata.LastIsOpened = true;
            VerifyDockSite();

            // A closed window reopens in its last placement. An open one, or one whose last
            // placement is not recognized, only has its tab brought forward, and the call still
            // returns true.
            if (DockSituation == DockSituation.None)
            {
                switch (Metadata.LastOpenDockSituation)
                {
                    case DockSituation.Docked:
                        Dock(openMethod);
                        return true;
                    case DockSituation.Document:
                        Document(openMethod);
                        return true;
                    case DockSituation.Floating:
                        Float(openMethod);
                        return true;
                }
            }

            if (openMethod != WindowOpenMethod.Background)
            {
                OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
            }

            return true;
        }

        /// <summary>
        /// Opens the tool window using its current docking situation to its side of an
        /// existing docked window's <see cref="WindowGroup"/>.
        /// </summary>
        /// <param name="openMethod">Action to take after opening.</param>
        /// <param name="existingWindow">The <see cref="ToolWindow"/> for which the opened window will be added to its <see cref="WindowGroup"/>.</param>
        /// <param name="side">Side of the existing window's <see cref="WindowGroup"/> to split.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OpenBeside(WindowOpenMethod,ToolWindow,DockSide)']/*"/>
        public void OpenBeside(WindowOpenMethod openMethod, ToolWindow existingWindow, DockSide side)
        {
            if (existingWindow == null)
            {
                throw new ArgumentNullException();
            }
            // Opening a window beside or with itself does nothing.
            if (existingWindow == this)
            {
                return;
            }

            // The target must be in a group; a closed one has no WindowGroup to split or join.
            if (existingWindow.DockSituation == DockSituation.None)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionWindowNotOpen);
            }

            // Hide first so the window is removed from its current group before it joins the new
            // one.
            Hide();
            existingWindow.WindowGroup.SplitForElement(new WindowGroup(new ToolWindow[] { this }), side);

            if (openMethod != WindowOpenMethod.Background)
            {
                OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
            }
        }

        /// <summary>
        /// Opens the tool window using its current docking situation with an existing
        /// docked window's <see cref="WindowGroup"/>.
        /// </summary>
        /// <param name="openMethod">Action to take after opening.</param>
        /// <param name="existingWindow">The <see cref="ToolWindow"/> for which the opened window will be added to its <see cref="WindowGroup"/>.</param>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='OpenWith(WindowOpenMethod,ToolWindow)']/*"/>
        public void OpenWith(WindowOpenMethod openMethod, ToolWindow existingWindow)
        {
            if (existingWindow == null)
            {
                throw new ArgumentNullException();
            }
            if (existingWindow == this)
            {
                return;
            }

            if (existingWindow.DockSituation == DockSituation.None)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionWindowNotOpen);
            }

            Hide();
            existingWindow.WindowGroup.Windows.Add(this);

            if (openMethod != WindowOpenMethod.Background)
            {
                OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
            }
        }

        /// <summary>
        /// Returns a string representation of the window for debugging purposes.
        /// </summary>
        /// <returns>A string representation of the window.</returns>
        /// <include file="ToolWindow.xml" path="doc/class[@name='ToolWindow']/method[@name='ToString()']/*"/>
        public override string ToString()
        {
            return base.ToString() + " \"" + Title + "\"";
        }

        internal void RefreshTabVisuals()
        {
            if (tab != null)
            {
                tab.Text = TabText;
                tab.Image = TabImage;
                tab.AllowClose = AllowClose;
                ToolTipService.SetToolTip(tab, TabToolTip);
            }
        }

        private void RecordFloatWindowMetadata()
        {
            FloatingDockWindow window = DockingManager.GetFloatingWindow(this);

            if (window != null)
            {
                Metadata.FloatWindowId = window.WindowId;
            }
        }

        private void VerifyDockSite()
        {
            // Every placement call runs through here: it throws without a DockSite, then lets
            // DockingManager correct stale window state before any layout work.
            if (DockSite == null)
            {
                throw new InvalidOperationException(Properties.Resources.ExceptionDockSiteRequired);
            }
            DockingManager.CorrectWindowsDockState();
        }

        internal Point FindFloatLocation()
        {
            // An explicit or previously computed location always wins over the centring logic.
            if (FloatingLocation.HasValue)
            {
                return FloatingLocation.Value;
            }

            VerifyDockSite();
            Point centerOnScreen = DockSite.TransformToVisual(DockSite.FloatingCanvas).Transform(new Point(DockSite.RenderSize.Width / 2, DockSite.RenderSize.Height / 2));
            Point centerLocation = centerOnScreen;

            if (DockSituation != DockSituation.None)
            {
                // The transform can throw when the window is not in the visual tree; the site
                // centre then stands in as the window centre.
                try
                {
                    centerLocation = TransformToVisual(DockSite.FloatingCanvas).Transform(new Point(RenderSize.Width / 2, RenderSize.Height / 2));
                }
                catch
                {
                }
            }

            // Moves the float position 30% of the way from the window's own centre toward the
            // site's centre, then offsets by half the floating size to centre the box there.
            // Example: window centre (100,100), site centre (400,300) gives (190,160); with the
            // default 182x260 size the top-left is (99,30).
            Point result = new Point(
                centerLocation.X - ((centerLocation.X - centerOnScreen.X) * 0.30),
                centerLocation.Y - ((centerLocation.Y - centerOnScreen.Y) * 0.30));
            result.X -= FloatingSize.Width / 2;
            result.Y -= FloatingSize.Height / 2;

            // The computed spot is stored, so later floats reuse it instead of recomputing.
            FloatingLocation = result;
            return result;
        }

        private static void OnTabToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolWindow)d).RefreshTabVisuals();
        }

        internal void OnWindowGroupChanged(DockSite dockSite, ContainerLocation location)
        {
            // An existing DockSite is never replaced here; the passed site only fills in a missing
            // one.
            if ((DockSite == null) && (dockSite != null))
            {
                DockSite = dockSite;
            }

            OnWindowGroupChanged(location);
        }

        internal void OnWindowGroupChanged(ContainerLocation location)
        {
            DockSituation oldDockSituation = DockSituation;
            TabMetaData tabMetadata = null;

            switch (location)
            {
                // Document and docked locations update LastFixedDockSituation; floating does not,
                // so ToggleFloating can return a floating window to where it was fixed before.
                case ContainerLocation.Document:
                    DockSituation = DockSituation.Document;
                    Metadata.LastFixedDockSituation = DockSituation;
                    tabMetadata = Metadata.DocumentTabM;
                    break;

                case ContainerLocation.DockedLeft:
                case ContainerLocation.DockedRight:
                case ContainerLocation.DockedTop:
                case ContainerLocation.DockedBottom:
                    DockSituation = DockSituation.Docked;
                    Metadata.LastFixedDockSituation = DockSituation;
                    tabMetadata = Metadata.DockedTabM;
                    RememberRelativeDockContainer();
                    break;

                case ContainerLocation.Floating:
                    DockSituation = DockSituation.Floating;
                    tabMetadata = Metadata.FloatingTabM;
                    RecordFloatWindowMetadata();
                    break;

                default:
                    DockSituation = DockSituation.None;
                    break;
            }

            if (tabMetadata != null)
            {
                RecordLastTabData(tabMetadata);
            }

            // LastOpenDockSituation keeps the last real placement so Open can restore it after a
            // close, which sets DockSituation to None.
            if (DockSituation != DockSituation.None)
            {
                Metadata.LastOpenDockSituation = DockSituation;
            }

            // While a ToolTabNotifier is open the event is deferred; its Dispose raises it once at
            // the end, so raising here too would report the same move twice.
            if (DockSituation == oldDockSituation || dockUpdatedCount != 0)
            {
                return;
            }

            // A closed window that was last active clears the active record before listeners hear
            // about the change; with no DockSite there is nothing to clear.
            if (DockSituation != DockSituation.None || DockSite == null)
            {
                OnDockSituationChanged(EventArgs.Empty);
                return;
            }

            // Only the closed-window path reaches here, so the active-window check runs only when
            // the window left every container.
            if (DockSite.LastActiveWindow == this)
                DockSite.UpdateLastActiveWindow();
            OnDockSituationChanged(EventArgs.Empty);
        }

        private static void OnTabTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolWindow)d).RefreshTabVisuals();
        }

        /// <summary>
        /// Moves the keyboard focus into the window.
        /// </summary>
        /// <returns><see langword="true"/> if the focus was set, otherwise <see langword="false"/>.</returns>
        internal bool FocusTab()
        {
            bool success = false;

            if (DockSituation == DockSituation.Floating)
            {
                FloatingDockWindow floatingWindow = DockingManager.GetFloatingWindow(this);
                if (floatingWindow != null)
                {
                    floatingWindow.BringToFront();
                }
            }

            // Tab stop is turned off while focus goes to the first tabbable child, and turned on
            // only when there is none, so the window itself never keeps focus ahead of its
            // content.
            IsTabStop = false;
            Control control = FocusHelper.FindFocusableControl(this);
            if (control != null)
            {
                success = control.Focus();
            }
            else
            {
                IsTabStop = true;
                success = Focus();
            }

            // Recorded even when Focus fails, so LastFocused reflects the last attempt.
            RecordFocused();

            if (tab != null)
            {
                DockingManager.EnsureTabElementVisible(tab);
            }

            return success;
        }

        private void RecordFocused()
        {
            Metadata.LastFocused = DateTime.Now;
            if (DockSite != null)
                DockSite.UpdateLastActiveWindow();
        }

        internal void OpenTab(bool selectAndActivate)
        {
            if (windowGroup != null)
            {
                // The window is selected first so a collapsed group pops up showing this window;
                // that group then handles activation, and focus is set here only when the group is
                // expanded.
                if (windowGroup.SelectedWindow != this)
                {
                    windowGroup.SelectedWindow = this;
                    windowGroup.UpdateLayout();
                }
                if (windowGroup.IsCollapsed)
                {
                    windowGroup.ShowUnpinnedWindow(this, selectAndActivate);
                    return;
                }
            }
            if (selectAndActivate)
            {
                FocusTab();
            }
        }

        private static void OnTabImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ToolWindow)d).RefreshTabVisuals();
        }

        private static void OnFloatingLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolWindow window = d as ToolWindow;
            Point? newValue = e.NewValue as Point?;
            // Location is pushed to the float window only when a value is set; clearing it to null
            // leaves the window where it is.
            if (newValue.HasValue && (window.WindowGroup != null))
            {
                FloatingDockWindow floatingWindow = DockingManager.GetFloatingWindow(window.WindowGroup);
                if (floatingWindow != null)
                {
                    floatingWindow.FloatingLocation = newValue.Value;
                }
            }
        }

        private void UpdateIsFocusWithin()
        {
            IsFocusWithin = FocusHelper.HasFocusWithin(this);
        }

        private int[] GetWindowGroupPath(WindowGroup windowGroup)
        {
            List<int> indexes = new List<int>();
            // Walks up through SplitContainer parents, collecting each child's index, then
            // reverses the list to give a root-to-group path. Example: group at index 1 inside a
            // container at index 0 gives [0, 1].
            for (FrameworkElement element = windowGroup; element != null; element = element.Parent as SplitContainer)
            {
                SplitContainer parent = element.Parent as SplitContainer;
                if (parent != null)
                {
                    indexes.Add(parent.Items.IndexOf(element));
                }
            }
            indexes.Reverse();
            return indexes.ToArray();
        }

        private static void OnFloatingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolWindow window = d as ToolWindow;
            if (window.WindowGroup != null)
            {
                FloatingDockWindow floatingWindow = DockingManager.GetFloatingWindow(window.WindowGroup);
                if (floatingWindow != null)
                {
                    floatingWindow.FloatingSize = (Size)e.NewValue;
                }
            }
        }

        private static void OnPopupSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolWindow toolWindow = (ToolWindow)d;

            // A popup is measured only while the group is collapsed, so an expanded group ignores
            // PopupSize changes.
            if ((toolWindow.WindowGroup != null) && toolWindow.WindowGroup.IsCollapsed)
            {
                PopupWindowHost host = DockingManager.FindElement(toolWindow.WindowGroup, typeof(PopupWindowHost)) as PopupWindowHost;
                if (host != null)
                {
                    host.InvalidateMeasure();
                }
            }
        }

        internal void ToggleFloating()
        {
            using (new ToolTabNotifier(this))
            {
                // Docked or document windows float when allowed. Floating windows return to their
                // last docked side only when that side is allowed, or to the document area when
                // LastFixedDockSituation is Document and AllowTab is set.
                switch (DockSituation)
                {
                    case DockSituation.Docked:
                    case DockSituation.Document:
                        if (DockingRules.AllowFloat)
                        {
                            Float(WindowOpenMethod.OpenSelectActivate);
                        }
                        return;

                    case DockSituation.Floating:
                        if (Metadata.LastFixedDockSituation != DockSituation.Docked)
                        {
                            break;
                        }

                        DockSide side = Metadata.LastFixedDockSide;
                        bool canDock = (side == DockSide.Left && DockingRules.AllowDockLeft)
                            || (side == DockSide.Right && DockingRules.AllowDockRight)
                            || (side == DockSide.Top && DockingRules.AllowDockTop)
                            || (side == DockSide.Bottom && DockingRules.AllowDockBottom);

                        if (canDock)
                        {
                            Dock(WindowOpenMethod.OpenSelectActivate);
                            WindowGroup.ActivateSelectedWindow();
                        }
                        return;

                    default:
                        return;
                }

                if (Metadata.LastFixedDockSituation == DockSituation.Document && DockingRules.AllowTab)
                {
                    Document(WindowOpenMethod.OpenSelectActivate);
                }
            }
        }

        private void RememberRelativeDockContainer()
        {
            if (WindowGroup != null)
            {
                DockedSplitContainer container = DockingManager.FindContainingDockedSplitContainer(windowGroup);
                if (container != null)
                {
                    Metadata.LastFixedDockSide = container.Dock;
                    Metadata.DockedContentSize = container.ContentSize;

                    // The z-order of all docked containers is saved only when this container sits
                    // directly in the DockSite.
                    if (container.Parent == DockSite)
                    {
                        DockedInfo[] zOrder = new DockedInfo[DockSite.DockedSplitContainers.Count];

                        for (int i = 0; i < DockSite.DockedSplitContainers.Count; i++)
                        {
                            zOrder[i] = new DockedInfo()
                            {
                                DockSide = DockSite.DockedSplitContainers[i].Dock,
                                Position = i
                            };
                        }

                        Metadata.DockedContainerZOrder = zOrder;
                    }

                    if (DockSite != null)
                    {
                        // The position among same-side containers is stored; IndexOf gives -1 if
                        // this container is not in the sorted list.
                        SplitContainer[] containers = DockSite.DockedSplitContainersThatTouch(Metadata.LastFixedDockSide);
                        Metadata.DockedTabM.ContainerCount = containers.Length;
                        Metadata.DockedTabM.ContainerIndex = Array.IndexOf<SplitContainer>(containers, container);
                    }
                }
            }
        }

        private void RecordLastTabData(TabMetaData tabMetadata)
        {
            if (WindowGroup != null)
            {
                tabMetadata.GroupId = WindowGroup.Identifier;
                tabMetadata.Index = WindowGroup.Windows.IndexOf(this);
                tabMetadata.Size = ProportionalPanel.GetWorkingSize(WindowGroup);
                tabMetadata.Path = GetWindowGroupPath(WindowGroup);
            }
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolWindow window = (ToolWindow)d;
            string oldValue = (string)e.OldValue;
            string newValue = (string)e.NewValue;

            // TabText follows Title while it is empty or still equals the old Title; a custom
            // TabText is kept.
            if ((window.TabText == null) || (window.TabText.Length == 0) || window.TabText == oldValue)
            {
                window.TabText = newValue;
            }

            if ((window.WindowGroup != null) && window.WindowGroup.SelectedWindow == window)
            {
                window.WindowGroup.UpdateTitle();
            }
        }

        #endregion Methods

        /// <summary>
        /// Suppresses DockSituationChanged while a multi-step move runs: it bumps dockUpdatedCount
        /// so OnWindowGroupChanged skips raising the event, then on the last Dispose raises it once
        /// if the situation, fixed side or docked group changed. Nested notifiers on the same
        /// window only act when the count returns to zero.
        /// </summary>
        internal class ToolTabNotifier : IDisposable
        {
            private Guid groupId;
            private ToolWindow toolWindow;
            private DockSide fixedDockSide;
            private ToolTabNotifier[] notifyForGroup;
            private DockSituation previousSituation;
            private ToolWindow[] toolWindows;

            public ToolTabNotifier(ToolWindow window)
            {
                groupId = Guid.Empty;
                toolWindow = window;
                window.dockUpdatedCount++;
                previousSituation = window.DockSituation;
                fixedDockSide = window.Metadata.LastFixedDockSide;
                if (window.WindowGroup != null)
                {
                    groupId = window.WindowGroup.Identifier;
                }
            }

            /// <summary>
            /// Group form wraps one notifier per window; its own fields stay unset and Dispose only
            /// forwards to the children, so it never touches toolWindow.
            /// </summary>
            public ToolTabNotifier(ToolWindow[] windows)
            {
                groupId = Guid.Empty;
                toolWindows = windows;
                notifyForGroup = new ToolTabNotifier[windows.Length];
                for (int i = 0; i < windows.Length; i++)
                {
                    notifyForGroup[i] = new ToolTabNotifier(windows[i]);
                }
            }

            public void Dispose()
            {
                // A group notifier returns here; decrementing toolWindow would fail because it is
                // null for this form.
                if (notifyForGroup != null)
                {
                    for (int i = 0; i < notifyForGroup.Length; i++)
                    {
                        notifyForGroup[i].Dispose();
                    }
                    return;
                }
                toolWindow.dockUpdatedCount--;
                // Only the outermost notifier compares state; inner ones just unwind the count.
                if (toolWindow.dockUpdatedCount == 0)
                {
                    bool unchanged;
                    // A docked window that moved to another side counts as changed even when
                    // DockSituation itself is unchanged.
                    if ((toolWindow.DockSituation == previousSituation) && ((toolWindow.DockSituation != DockSituation.Docked) || (toolWindow.Metadata.LastFixedDockSide == fixedDockSide)))
                    {
                        // Within the same situation, a docked window that moved into a group with
                        // a different Id counts as changed. No recorded group Id, or no current
                        // group, is treated as unchanged.
                        unchanged = !((toolWindow.DockSituation == DockSituation.Docked) && (toolWindow.WindowGroup != null))
                            || (groupId == Guid.Empty)
                            || (toolWindow.WindowGroup.Identifier == groupId);
                    }
                    else
                    {
                        unchanged = false;
                    }

                    if (!unchanged)
                    {
                        toolWindow.OnDockSituationChanged(EventArgs.Empty);
                    }

                    // A window that ended up closed while it was the last active window must not
                    // stay recorded as active.
                    if ((toolWindow.DockSituation == DockSituation.None) && (toolWindow.DockSite != null) && (toolWindow.DockSite.LastActiveWindow == toolWindow))
                    {
                        toolWindow.DockSite.UpdateLastActiveWindow();
                    }
                }
            }
        }

    }
}

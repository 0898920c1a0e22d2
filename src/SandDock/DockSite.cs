/*
 * Hosts a docking layout as an ItemsControl whose Items hold DockedSplitContainers and at most one
 * other UIElement, which becomes the central content. OnItemsChanged keeps a parallel container
 * collection and VisualContent in step with Items, and the template's LayoutPanel part is what
 * containers and content are attached to. Tool windows and floating window managers are registered
 * in a list and a Guid-keyed dictionary, and LastActiveWindow is recomputed from them by most
 * recent focus. Each side has an auto-hide popup host and an unpinned tray that wraps it, and the
 * interactive docking manager that shows docking hints is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using VALRELIO.Workflow.Designer.SandDock.InteractiveDocking;
using VALRELIO.Workflow.Designer.SandDock.Automation;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using VALRELIO.Workflow.Designer.Licensing;
using VALRELIO.Workflow.Designer.SandDock.Properties;
using VALRELIO.Workflow.Designer.Util;
using DockSitePanel = VALRELIO.Workflow.Designer.SandDock.Primitives.DockSitePanel;

namespace VALRELIO.Workflow.Designer.SandDock
{
    /// <summary>
    /// Containers are passed to this site through Items (see CreateDockedSplitContainer), and tool
    /// windows join through AddWindow and leave through RemoveWindow.
    /// </summary>
    public class DockSite : ItemsControl
    {
        internal const double NumberOfPixelsToAllowBetweenChildren = 10.0;

        /// <summary>
        /// The change callback forwards to the instance OnLastActiveWindowChanged, which raises
        /// LastActiveWindowChanged inside an ElementHelper update bracket.
        /// </summary>
        public static readonly DependencyProperty LastActiveWindowProperty = DependencyProperty.Register("LastActiveWindow", typeof(ToolWindow), typeof(DockSite), new PropertyMetadata(default(ToolWindow), OnLastActiveWindowChanged));

        private PopupAnimationType _AnimationType = PopupAnimationType.Combined;
        private DocumentContainer _DocumentContainer;
        private WindowHost _FloatingCanvas;
        private DockSitePanel _LayoutPanel;
        private PopupWindowHost _LeftAutoHideHost;
        private UIElement _VisualContent;
        private PopupWindowHost _RightAutoHideHost;
        private PopupWindowHost _TopAutoHideHost;
        private PopupWindowHost _BottomAutoHideHost;
        /// <summary>
        /// Registered tool windows, kept in the order AddWindow received them; FindWindow and the
        /// selectors below scan this list.
        /// </summary>
        private List<ToolWindow> _ToolWindows;
        /// <summary>
        /// Floating window managers keyed by their WindowId; an entry is dropped when its manager
        /// raises Closed.
        /// </summary>
        private Dictionary<Guid, FloatingDockWindow> _ToolWindowManagers;
        private UnpinnedTray _LeftTray;
        private UnpinnedTray _RightTray;
        private UnpinnedTray _TopTray;
        private UnpinnedTray _BottomTray;
        /// <summary>
        /// Holds only the DockedSplitContainers found among Items, in the same relative order as in
        /// Items.
        /// </summary>
        private DockedSplitContainerCollection _DockedSplitContainers;
        /// <summary>
        /// Stays null until the InteractiveDockingManager property is first read, so DockingManager
        /// can return null before then.
        /// </summary>
        private InteractiveDockingManager _InteractiveDockingManager;
        private ShowWindowGroupTabs _ShowWindowGroupTabs = ShowWindowGroupTabs.WhenNecessary;
        private bool _ShowWindowOptionsButton;
        private bool _FloatWindowGroups = true;

        public DockSite()
        {
            // Makes the default template and style be looked up for DockSite rather than for
            // ItemsControl.
            DefaultStyleKey = typeof(DockSite);

            _DockedSplitContainers = new DockedSplitContainerCollection(this);
            _ToolWindows = new List<ToolWindow>();
            _ToolWindowManagers = new Dictionary<Guid, FloatingDockWindow>();

            // The popup hosts are built before the trays because each tray is given the host on
            // its side.
            _LeftAutoHideHost = new PopupWindowHost(this, DockSide.Left);
            _RightAutoHideHost = new PopupWindowHost(this, DockSide.Right);
            _TopAutoHideHost = new PopupWindowHost(this, DockSide.Top);
            _BottomAutoHideHost = new PopupWindowHost(this, DockSide.Bottom);

            // Hosts get Z-index 2 and trays 1, so an open auto-hide popup is drawn over the tray
            // tabs.
            Canvas.SetZIndex(_LeftAutoHideHost, 2);
            Canvas.SetZIndex(_RightAutoHideHost, 2);
            Canvas.SetZIndex(_TopAutoHideHost, 2);
            Canvas.SetZIndex(_BottomAutoHideHost, 2);

            _LeftTray = new UnpinnedTray(this, DockSide.Left, _LeftAutoHideHost);
            _RightTray = new UnpinnedTray(this, DockSide.Right, _RightAutoHideHost);
            _TopTray = new UnpinnedTray(this, DockSide.Top, _TopAutoHideHost);
            _BottomTray = new UnpinnedTray(this, DockSide.Bottom, _BottomAutoHideHost);

            Canvas.SetZIndex(_LeftTray, 1);
            Canvas.SetZIndex(_RightTray, 1);
            Canvas.SetZIndex(_TopTray, 1);
            Canvas.SetZIndex(_BottomTray, 1);

            Loaded += HandleLoad;
        }

        [Category("Common Properties")]
        [DefaultValue(typeof(PopupAnimationType), "Combined")]
        public PopupAnimationType AnimationType
        {
            get { return _AnimationType; }
            set { _AnimationType = value; }
        }

        public DocumentContainer DocumentContainer
        {
            get { return _DocumentContainer; }
            set
            {
                // Assigning the current container again leaves it attached instead of detaching
                // and reattaching it.
                if (value != _DocumentContainer)
                {
                    // The outgoing container is given DockLocation.None and no site before the
                    // field changes, so only one container is ever tied to this site.
                    if (_DocumentContainer != null)
                        _DocumentContainer.SetDockContext(null, DockLocation.None, null, 0);

                    _DocumentContainer = value;

                    if (_DocumentContainer != null)
                        _DocumentContainer.SetDockContext(this, DockLocation.Document, null, 0);
                }
            }
        }

        public WindowHost FloatingCanvas
        {
            get
            {
                // The first read stores WindowHost.Default in the field, so later reads return
                // that same host.
                if (_FloatingCanvas == null)
                    _FloatingCanvas = WindowHost.Default;
                return _FloatingCanvas;
            }
            // This site's floating windows move from the old host to the new one; the host's other
            // children stay. Null is rejected, since the getter would otherwise fall back to the
            // default host.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // Stays empty when the field was never set, e.g. when the getter has not yet been
                // read, so the first assignment then moves nothing.
                var windows = new Window[0];
                if (_FloatingCanvas != null)
                {
                    // Only managers whose visual parent is the current host are moved; managers
                    // placed in some other element stay where they are.
                    windows = GetToolWindowManagers().Where(w => VisualTreeHelper.GetParent(w) == _FloatingCanvas).ToArray();
                    foreach (var window in windows)
                        _FloatingCanvas.Children.Remove(window);
                }

                _FloatingCanvas = value;

                foreach (var window in windows)
                    _FloatingCanvas.Children.Add(window);
            }
        }

        public ToolWindow LastActiveWindow
        {
            get { return (ToolWindow) GetValue(LastActiveWindowProperty); }
            // UpdateLastActiveWindow is the only place in this class that assigns it.
            private set { SetValue(LastActiveWindowProperty, value); }
        }

        public ShowWindowGroupTabs ShowWindowGroupTabs
        {
            get { return _ShowWindowGroupTabs; }
            set
            {
                // Groups are refreshed only when the value really changes.
                if (value != _ShowWindowGroupTabs)
                {
                    _ShowWindowGroupTabs = value;
                    // A group holding several registered windows is refreshed once per window, and
                    // windows without a group are skipped.
                    foreach (var window in GetAllWindows())
                    {
                        if (window.WindowGroup != null)
                            window.WindowGroup.UpdateTabVisibility();
                    }
                }
            }
        }

        [Category("Common")]
        public bool ShowWindowOptionsButton
        {
            get { return _ShowWindowOptionsButton; }
            set
            {
                // Same pattern as ShowWindowGroupTabs: every group of a registered window
                // reevaluates its options button only on a real change.
                if (value != _ShowWindowOptionsButton)
                {
                    _ShowWindowOptionsButton = value;
                    foreach (var window in GetAllWindows())
                    {
                        if (window.WindowGroup != null)
                            window.WindowGroup.UpdateWindowOptionsAvailability();
                    }
                }
            }
        }

        /// <summary>
        /// Whether a group with more than one window may float as a whole.
        /// </summary>
        [Category("Common")]
        public bool FloatWindowGroups
        {
            get { return _FloatWindowGroups; }
            set { _FloatWindowGroups = value; }
        }

        public UIElement VisualContent
        {
            get { return _VisualContent; }
            private set
            {
                if (value != _VisualContent)
                {
                    // Without a layout panel (template not applied yet) the panel children are
                    // left as they are and only the field changes.
                    if (_LayoutPanel != null && _VisualContent != null)
                        _LayoutPanel.Children.Remove(_VisualContent);

                    // Content leaving the site that is the current DocumentContainer is detached
                    // through the DocumentContainer setter.
                    if (_VisualContent != null && _VisualContent == DocumentContainer)
                        DocumentContainer = null;

                    _VisualContent = value;

                    if (_LayoutPanel != null && _VisualContent != null)
                        _LayoutPanel.Children.Add(_VisualContent);

                    // New content that is a DocumentContainer is attached with
                    // DockLocation.Document through the same setter.
                    var documentContainer = _VisualContent as DocumentContainer;
                    if (documentContainer != null)
                        DocumentContainer = documentContainer;
                }
            }
        }

        internal int AutoHideShowDuration
        {
            get { return 350; }
        }

        /// <summary>
        /// Rect.Empty is returned until the template supplies the layout panel.
        /// </summary>
        internal Rect DockingBounds
        {
            get
            {
                if (_LayoutPanel != null)
                    return _LayoutPanel.RemainingClientBounds;

                return Rect.Empty;
            }
        }

        internal InteractiveDockingManager DockingManager { get { return _InteractiveDockingManager; } }

        internal bool HasDockableAreas { get { return true; } }

        /// <summary>
        /// Created on first read and given Z-index 99, above the trays (1) and auto-hide hosts (2).
        /// </summary>
        internal InteractiveDockingManager InteractiveDockingManager
        {
            get
            {
                if (_InteractiveDockingManager == null)
                {
                    // The field is assigned before the Z-index check, so if the check throws, a
                    // later read returns this instance without repeating the check.
                    _InteractiveDockingManager = new InteractiveDockingManager(this);
                    Canvas.SetZIndex(_InteractiveDockingManager, 99);

                    // When the manager is not rendered at Z-index 99, it is put into the layout
                    // panel; without a panel there is nowhere to put it, so this throws.
                    if (!_InteractiveDockingManager.IsRenderedWithZIndex(99))
                    {
                        if (_LayoutPanel == null)
                        {
                            throw new InvalidOperationException("SandDock was unable to show docking hints. " +
                                                                "Ensure the root element within your application is a Grid.");
                        }

                        _LayoutPanel.Children.Add(_InteractiveDockingManager);
                    }
                }

                return _InteractiveDockingManager;
            }
        }

        internal int PopupAnimationTime
        {
            get { return 200; }
        }

        /// <summary>
        /// An element the layout panel spreads over its whole area when it is one of its children.
        /// </summary>
        internal UIElement FullDocumentArea { get; set; }

        /// <summary>
        /// The canvas docking hints are placed on with Canvas.Left and Canvas.Top.
        /// </summary>
        internal Canvas LayoutRootGrid
        {
            // Reading this creates the docking manager if needed, and the manager itself is the
            // canvas.
            get { return InteractiveDockingManager; }
        }

        internal DockedSplitContainerCollection DockedSplitContainers
        {
            get { return _DockedSplitContainers; }
        }

        internal Key ShortcutKey { get { return Key.Q; } }

        public event EventHandler<DockingStartedEventArgs> DockingStarted;

        public event EventHandler DockingStopped;

        public event EventHandler LastActiveWindowChanged;

        public event EventHandler<LoadWindowEventArgs> LoadWindow;

        public event EventHandler<ShowWindowOptionsEventArgs> ShowWindowOptions;

        public event EventHandler<ToolWindowEventArgs> WindowRegistered;

        public event EventHandler<ToolWindowEventArgs> WindowUnregistered;

        /// <summary>
        /// Activates a product using a license key.
        /// </summary>
        /// <param name="licenseKey">
        ///     The license info used to activate the product.
        /// </param>
        public static void ActivateProduct(string licenseKey)
        {
            LicenseValidator.ValidateLicenseKey(licenseKey);
        }

        public DockedSplitContainer CreateDockedSplitContainer(DockSide dock, DockSiteEdge edge, double contentSize)
        {
            // Outside inserts at Items index 0, before every other item; any other edge appends at
            // Items.Count.
            if (edge == DockSiteEdge.Outside)
                return CreateDockedSplitContainer(dock, 0, contentSize);
            return CreateDockedSplitContainer(dock, Items.Count, contentSize);
        }

        public DockedSplitContainer CreateDockedSplitContainer(DockSide dock, int index, double contentSize)
        {
            var splitContainer = new DockedSplitContainer
            {
                Dock = dock,
                ContentSize = contentSize,
            };
            // Inserting into Items raises OnItemsChanged, which is what records the container in
            // DockedSplitContainers.
            Items.Insert(index, splitContainer);
            return splitContainer;
        }

        public ToolWindow FindWindow(Guid guid)
        {
            // Looks first among registered windows by the Guid that LayoutSerialization stores on
            // each window.
            foreach (var window in _ToolWindows)
            {
                if (LayoutSerialization.GetGuid(window) == guid)
                    return window;
            }

            // On no match, LoadWindow handlers get a chance to supply the window, inside an
            // ElementHelper update bracket that the finally block always closes.
            var args = new LoadWindowEventArgs(guid);
            ElementHelper.BeginUpdate();
            try
            {
                OnLoadWindow(args);
            }
            finally
            {
                ElementHelper.EndUpdate();
            }
            // A supplied window gets this site and the requested Guid, so it is tagged for later
            // lookups; null is returned when no handler sets a window.
            if (args.Window != null)
            {
                args.Window.DockSite = this;
                LayoutSerialization.SetGuid(args.Window, guid);
                return args.Window;
            }
            return null;
        }

        public IEnumerable<ToolWindow> GetAllWindows()
        {
            // Returns a copy, so callers may register or remove windows while enumerating the
            // result.
            return new List<ToolWindow>(_ToolWindows);
        }

        public IEnumerable<ToolWindow> GetAllWindows(DockSituation dockSituation)
        {
            // Unlike the overload above this is a lazy filter over the live list, so changing the
            // registered windows during enumeration makes List throw InvalidOperationException.
            return _ToolWindows.Where(w => w.DockSituation == dockSituation);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied more than once, so the old panel is unlinked before the
            // new one is looked up.
            if (_LayoutPanel != null)
                _LayoutPanel.DockSite = null;
            // A template without a DockSitePanel named LayoutPanel leaves the field null, and the
            // members that use the panel check for that.
            _LayoutPanel = GetTemplateChild("LayoutPanel") as DockSitePanel;
            if (_LayoutPanel != null)
                _LayoutPanel.DockSite = this;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DockSiteAutomationPeer(this);
        }

        protected internal virtual void OnDockingStarted(DockingStartedEventArgs e)
        {
            if (DockingStarted != null)
                DockingStarted(this, e);
        }

        protected internal virtual void OnDockingStopped(EventArgs e)
        {
            if (DockingStopped != null)
                DockingStopped(this, e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Base handling runs first, so Items already reflects the change when this method
            // reads it.
            base.OnItemsChanged(e);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Adds must carry exactly one item; the index math below handles a single
                    // insertion only.
                    if (e.NewItems.Count == 0 || e.NewItems.Count > 1)
                        throw new InvalidOperationException(Properties.Resources.ExceptionOnlyOneAdditionSupported);

                    // A container is placed in DockedSplitContainers at the position given by the
                    // containers that precede it in Items (see GetDockedSplitContainerIndex).
                    var splitContainer = e.NewItems[0] as DockedSplitContainer;
                    if (splitContainer != null)
                        _DockedSplitContainers.Insert(GetDockedSplitContainerIndex(splitContainer), splitContainer);
                    else
                    {
                        var uiElement = e.NewItems[0] as UIElement;
                        // Any other UIElement becomes the content only while there is none; a
                        // second content element or a non-UIElement item throws.
                        if (uiElement != null && VisualContent == null)
                            VisualContent = uiElement;
                        else
                            throw new InvalidOperationException(Properties.Resources.ExceptionDockSiteContent);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Only the first removed item is examined.
                    var s = e.OldItems[0] as DockedSplitContainer;
                    if (s != null)
                        _DockedSplitContainers.Remove(s);

                    if (e.OldItems[0] == VisualContent)
                        VisualContent = null;
                    break;

                default:
                    // Reset, Replace and Move rebuild the container collection from Items in
                    // order, and drop the content if it is no longer among the items.
                    _DockedSplitContainers.Clear();
                    foreach (var item in Items)
                    {
                        var dockedSplitContainer = item as DockedSplitContainer;
                        if (dockedSplitContainer != null)
                            _DockedSplitContainers.Add(dockedSplitContainer);
                    }

                    if (VisualContent != null && !Items.Contains(VisualContent))
                        VisualContent = null;
                    break;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected virtual void OnLastActiveWindowChanged(EventArgs e)
        {
            // The finally block closes the update bracket even if a handler throws.
            ElementHelper.BeginUpdate();
            try
            {
                if (LastActiveWindowChanged != null)
                    LastActiveWindowChanged(this, e);
            }
            finally
            {
                ElementHelper.EndUpdate();
            }
        }

        protected virtual void OnLoadWindow(LoadWindowEventArgs e)
        {
            if (LoadWindow != null)
                LoadWindow(this, e);
        }

        protected internal virtual void OnShowWindowOptions(ShowWindowOptionsEventArgs e)
        {
            if (ShowWindowOptions != null)
                ShowWindowOptions(this, e);
        }

        protected virtual void OnWindowRegistered(ToolWindowEventArgs e)
        {
            if (WindowRegistered != null)
                WindowRegistered(this, e);
        }

        protected virtual void OnWindowUnregistered(ToolWindowEventArgs e)
        {
            if (WindowUnregistered != null)
                WindowUnregistered(this, e);
        }

        internal void RemoveWindowManager(FloatingDockWindow manager)
        {
            // Called from the Closed handler, and it unsubscribes so the same manager cannot
            // remove itself twice.
            _ToolWindowManagers.Remove(manager.WindowId);
            manager.Closed -= OnWindowManagerClosed;
        }

        internal void RemoveWindow(ToolWindow window)
        {
            // Captured before removal so LastActiveWindow is recomputed only when the window
            // leaving was the last active one.
            var lastActiveWindowUnregistered = LastActiveWindow == window;

            _ToolWindows.Remove(window);
            // WindowUnregistered is raised after removal, so handlers no longer see the window in
            // GetAllWindows.
            OnWindowUnregistered(new ToolWindowEventArgs(window));

            if (lastActiveWindowUnregistered)
                UpdateLastActiveWindow();
        }

        internal FloatingDockWindow CreateWindowManager(Guid guid)
        {
            var manager = new FloatingDockWindow(this, guid);
            // The manager is registered under its Guid before its font settings are copied; the
            // fonts are copied only at creation.
            AddWindowManager(manager);
            manager.FontFamily = FontFamily;
            manager.FontSize = FontSize;
            manager.FontStyle = FontStyle;
            manager.FontWeight = FontWeight;
            return manager;
        }

        void OnWindowManagerClosed(object sender, EventArgs e)
        {
            var manager = (FloatingDockWindow) sender;
            RemoveWindowManager(manager);
        }

        internal void AddWindow(ToolWindow window)
        {
            // WindowRegistered is raised after the window is in the list, so handlers already find
            // it in GetAllWindows.
            _ToolWindows.Add(window);
            OnWindowRegistered(new ToolWindowEventArgs(window));
        }

        /// <summary>
        /// Any side other than Left, Right or Top maps to the bottom tray.
        /// </summary>
        internal UnpinnedTray GetUnpinnedTray(DockSide side)
        {
            switch (side)
            {
                case DockSide.Left: return _LeftTray;
                case DockSide.Right: return _RightTray;
                case DockSide.Top: return _TopTray;
                default: return _BottomTray;
            }
        }

        internal GeneralTransform GetTransformToVisualWithDockSitePanel(UIElement element)
        {
            // Coordinates are relative to the layout panel when there is one, else to this site.
            if (_LayoutPanel != null)
                return element.TransformToVisual(_LayoutPanel);
            return element.TransformToVisual(this);
        }

        /// <summary>
        /// Counts the containers before the given one in Items. Example: Items [A, content, B] with
        /// C inserted at Items index 2 gives [A, content, C, B]; A counts 1, content does not
        /// count, C then matches and returns 1, so DockedSplitContainers becomes [A, C, B]; -1 is
        /// returned when the container is not in Items.
        /// </summary>
        private int GetDockedSplitContainerIndex(DockedSplitContainer container)
        {
            var index = 0;
            for (var i = 0; i < Items.Count; i++)
            {
                if (Items[i] == container)
                    return index;

                if (Items[i] is DockedSplitContainer)
                    index++;
            }

            return -1;
        }

        /// <summary>
        /// Selects any window whose situation is not None.
        /// </summary>
        private static bool ToolWindowDockSituationSelector(ToolWindow window)
        {
            return window.DockSituation != DockSituation.None;
        }

        internal PopupWindowHost GetAutoHideHost(DockSide side)
        {
            switch (side)
            {
                case DockSide.Left: return _LeftAutoHideHost;
                case DockSide.Right: return _RightAutoHideHost;
                case DockSide.Top: return _TopAutoHideHost;
                default: return _BottomAutoHideHost;
            }
        }

        /// <summary>
        /// Hides the auto-hide popup that is showing, if any, and tells whether there was one.
        /// </summary>
        internal bool HidePopupToolWindow()
        {
            // Sides are checked in this order, and only the first host that holds a group is
            // hidden.
            foreach (DockSide side in new[] { DockSide.Left, DockSide.Right, DockSide.Top, DockSide.Bottom })
            {
                if (GetAutoHideHost(side).WindowGroup != null)
                {
                    GetUnpinnedTray(side).HideGroup(false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A container's size or side changed: it and this site are measured again.
        /// </summary>
        internal void InvalidateMeasure(DockedSplitContainer container)
        {
            container.InvalidateMeasure();
            InvalidateMeasure();
        }

        /// <summary>
        /// Raises DockingStarted and DockingStopped for a group that moves to its tray.
        /// </summary>
        internal void RaiseDockingEvents()
        {
            // A start and a stop are raised back to back, with a title-bar source and fresh
            // DockingRules, so listeners see a complete pair without a drag.
            OnDockingStarted(new DockingStartedEventArgs(WindowDragSourceType.WindowGroupTitleBar, new DockingRules()));
            OnDockingStopped(EventArgs.Empty);
        }

        internal void DetachDockedSplitContainer(DockedSplitContainer container)
        {
            // The container leaves the panel first, then loses its site, location and tray.
            if (_LayoutPanel != null)
                _LayoutPanel.RemoveContainer(container);

            container.SetDockContext(null, DockLocation.None, null, 0);
        }

        private void HandleLoad(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The reverse of DetachDockedSplitContainer: the container joins the panel, then gets its
        /// site context for its side.
        /// </summary>
        internal void ActivateDockedSplitContainer(DockedSplitContainer container)
        {
            // include the container in the list of controls that get docked
            if (_LayoutPanel != null)
                _LayoutPanel.AddContainer(container);

            UpdateDockedSplitContainerParent(container);
        }

        internal void UpdateDockedSplitContainerParent(DockedSplitContainer container)
        {
            // Each side pairs the location with its own tray; a Dock value outside the four sides
            // leaves the container's context unchanged.
            switch (container.Dock)
            {
                case DockSide.Left:
                    container.SetDockContext(this, DockLocation.Left, _LeftTray, 0);
                    break;
                case DockSide.Right:
                    container.SetDockContext(this, DockLocation.Right, _RightTray, 0);
                    break;
                case DockSide.Top:
                    container.SetDockContext(this, DockLocation.Top, _TopTray, 0);
                    break;
                case DockSide.Bottom:
                    container.SetDockContext(this, DockLocation.Bottom, _BottomTray, 0);
                    break;
            }
        }

        private void UpdateSplitContainerParents()
        {
            foreach (var container in DockedSplitContainers)
                UpdateDockedSplitContainerParent(container);
        }

        internal void OnDockedSplitContainerChanged(DockedSplitContainer container)
        {
        }

        internal FloatingDockWindow FindWindowManager(Guid guid)
        {
            FloatingDockWindow manager;
            // Returns null when no manager has that Guid.
            return _ToolWindowManagers.TryGetValue(guid, out manager) ? manager : null;
        }

        internal void AddWindowManager(FloatingDockWindow manager)
        {
            // The indexer replaces an existing entry with the same WindowId instead of throwing.
            _ToolWindowManagers[manager.WindowId] = manager;
            manager.Closed += OnWindowManagerClosed;
        }

        internal DockedSplitContainer[] DockedSplitContainersThatTouch(DockSide side)
        {
            // The buffer is sized for every container and then trimmed. Example: containers docked
            // [Left, Top, Left] asked for Left fill two of three slots, and a two-element array
            // keeps their collection order.
            var l = new DockedSplitContainer[_DockedSplitContainers.Count];
            var index = 0;
            for (var i = 0; i < _DockedSplitContainers.Count; i++)
            {
                if (_DockedSplitContainers[i].Dock == side)
                    l[index++] = _DockedSplitContainers[i];
            }

            var correctSizeList = new DockedSplitContainer[index];
            Array.Copy(l, correctSizeList, index);
            return correctSizeList;
        }

        internal FloatingDockWindow[] GetToolWindowManagers()
        {
            // A snapshot array, so callers may close or remove managers while iterating over it.
            var managers = new FloatingDockWindow[_ToolWindowManagers.Count];
            _ToolWindowManagers.Values.CopyTo(managers, 0);
            return managers;
        }

        private static void OnLastActiveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DockSite) d).OnLastActiveWindowChanged(EventArgs.Empty);
        }

        private void HandleUnload(object sender, RoutedEventArgs e)
        {
        }

        internal bool FocusDocumentContent()
        {
            {
                // Picks the document window focused most recently; OrderByDescending is a stable
                // sort, so on equal LastFocused times the earlier-registered window wins.
                var window = GetAllWindows()
                    .Where(ToolWindowIsDocumentSelector)
                    .OrderByDescending(ToolWindowLastFocusedSelector).FirstOrDefault();
                if (window != null)
                {
                    window.OpenTab(true);
                    return true;
                }
            }

            // Without a document window, focus goes to the last focusable child of the content,
            // and false is returned when neither exists.
            if (VisualContent != null)
            {
                var c = VisualContent.GetLastFocusableChild();
                if (c != null)
                {
                    c.Focus();
                    return true;
                }
            }

            return false;
        }

        internal void UpdateLastActiveWindow()
        {
            // The window focused most recently among those with a situation other than None, or
            // null if none; the property callback, and so the event, runs only when the value
            // actually changes.
            LastActiveWindow = GetAllWindows()
                .Where(ToolWindowDockSituationSelector)
                .OrderByDescending(ToolWindowLastFocusedSelector)
                .FirstOrDefault();
        }

        private static bool ToolWindowIsDocumentSelector(ToolWindow w)
        {
            return w.DockSituation == DockSituation.Document;
        }

        private static DateTime ToolWindowLastFocusedSelector(ToolWindow w)
        {
            return w.Metadata.LastFocused;
        }
    }
}

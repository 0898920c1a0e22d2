/*
 * Hosts window groups in a floating tool window whose content is a SplitContainer placed in the
 * dock site's floating dock context. When that container holds exactly one WindowGroup, it becomes
 * the active group: its own titlebar is hidden and the window title follows its selected window.
 * Moving or resizing the window is copied onto every child tool window. Dragging the template's
 * MoveSplitter hands the window to a DockingManager, and double-clicking it redocks everything
 * through ReDockWindows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
    /// <summary>
    /// A floating <see cref="Window"/> that hosts a <see cref="SplitContainer"/> of window groups.
    /// </summary>
    internal class FloatingDockWindow : Window
    {
        #region Private Methods (26) 

        /// <summary>
        /// _dockSite must be set before DockContainer is assigned below, because the DockContainer
        /// setter passes it to SetDockContext; that assignment also wires the collection handler
        /// and picks the active group.
        /// </summary>
        public FloatingDockWindow(DockSite dockSite, Guid guid)
        {
            _dockSite = dockSite;
            _windowId = guid;

            WindowStyle = WindowStyle.ToolWindow;
            Background = dockSite.Background;
            ShowActivated = false;


            DockContainer = new SplitContainer();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the previous splitter before the template part is looked up again,
            // so reapplying a template neither leaves the old splitter wired nor subscribes twice;
            // with no MoveSplitter part the window cannot be dragged or redocked by double-click.
            if (_moveSplitter != null)
            {
                _moveSplitter.DoubleClick -= _moveSplitter_DoubleClick;
                _moveSplitter.BeforeDrag -= _moveSplitter_BeforeDrag;
                _moveSplitter.DragStarted -= _moveSplitter_DragStarted;
            }

            _moveSplitter = GetTemplateChild("MoveSplitter") as Splitter;

            if (_moveSplitter != null)
            {
                _moveSplitter.DoubleClick += _moveSplitter_DoubleClick;
                _moveSplitter.BeforeDrag += _moveSplitter_BeforeDrag;
                _moveSplitter.DragStarted += _moveSplitter_DragStarted;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // A Closing handler that cancelled leaves every child open.
            if (e.Cancel)
                return;

            ToolWindow[] childWindows = DockHelper.GetAllChildWindows(DockContainer);

            // Every child is checked before any is closed, so one window with AllowClose false
            // cancels the whole close and leaves all of them open.
            foreach (ToolWindow window in childWindows)
            {
                if (!window.AllowClose)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // IsClosing reads true only while the children are being closed here; the finally
            // block resets it on every path.
            _closing = true;

            try
            {
                // Focus only takes effect on a control whose IsTabStop is true, so it is switched
                // on for this call and back off in the finally block.
                _dockSite.IsTabStop = true;
                _dockSite.Focus();

                childWindows = DockHelper.GetAllChildWindows(DockContainer);

                foreach (ToolWindow window in childWindows)
                {
                    // A child whose Close returns false cancels the window close; children closed
                    // before it in this loop stay closed.
                    if (!window.Close())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            finally
            {
                // Runs whether or not the close was cancelled, clearing IsDialog on the ToolWindow
                // property's window when one is set.
                if (ToolWindow != null)
                    ToolWindow.IsDialog = false;

                _closing = false;
                DockHelper.GetLastFloatingWindowExceptThis(_dockSite, null);

                _dockSite.IsTabStop = false;
            }
        }

        protected internal override void OnLocationChanged()
        {
            base.OnLocationChanged();

            // Every tool window in every group receives this window's location, so each carries
            // the position it floated at.
            foreach (WindowGroup windowGroup in DockHelper.GetAllChildWindowGroups(DockContainer))
            {
                foreach (ToolWindow child in windowGroup.Windows)
                    child.FloatingLocation = FloatingLocation;
            }
        }

        protected internal override void OnSizeChanged()
        {
            base.OnSizeChanged();

            foreach (WindowGroup windowGroup in DockHelper.GetAllChildWindowGroups(DockContainer))
            {
                foreach (ToolWindow child in windowGroup.Windows)
                    child.FloatingSize = FloatingSize;
            }
        }

        /// <summary>
        /// Wired to the group's SelectedWindowChanged, so the window title follows the active group's
        /// selected window.
        /// </summary>
        private void _windowGroup_SelectedWindowChanged(object sender, EventArgs e)
        {
            Title = _windowGroup.SelectedWindow != null ? _windowGroup.SelectedWindow.Title : null;
        }

        private void ApplyToolWindowGroupIfOnlyOneExists()
        {
            // Only a single item that is a WindowGroup becomes active; an empty container, two
            // groups side by side or a single item of another type leaves no active group, so each
            // group shows its own titlebar and the title is empty.
            if (DockContainer != null && DockContainer.Items.Count == 1 && DockContainer.Items[0] is WindowGroup)
                ActiveWindowGroup = (WindowGroup)DockContainer.Items[0];
            else
                ActiveWindowGroup = null;
        }

        internal void UpdateTitle()
        {
            // Empty with no active group, but null when the active group has no selected window.
            if (ActiveWindowGroup == null)
                Title = string.Empty;
            else
                Title = ActiveWindowGroup.SelectedWindow != null ? ActiveWindowGroup.SelectedWindow.Title : null;
        }

        private void DockContainer_ItemsCollectionChanged(object sender, EventArgs e)
        {
            ApplyToolWindowGroupIfOnlyOneExists();
        }

        private void _moveSplitter_DoubleClick(object sender, EventArgs e)
        {
            ReDockWindows();
        }

        /// <summary>
        /// Docks all of the Window Groups contained in this container.
        /// </summary>
        public void ReDockWindows()
        {
            // Firstly, we'll get the active tool window, to reactivate it later on.
            ToolWindow activeToolWindow = null;

            // Only a window that DockHelper reports as floating remembers a tool window to
            // reactivate; otherwise nothing is reopened at the end.
            if (DockHelper.IsWindowFloating(this))
                activeToolWindow = GetFirstActiveContainerTool();

            using (new ToolWindow.ToolTabNotifier(DockHelper.GetAllChildWindows(DockContainer)))
            {
                // Secondly, we'll dock all of the Window Group's Windows
                WindowGroup[] childWindowGroups = DockHelper.GetAllChildWindowGroups(DockContainer);

                foreach (WindowGroup childWindowGroup in childWindowGroups)
                {
                    // The group's selected window decides for the whole group: when it was last
                    // fixed as Docked the group is docked together, otherwise every window in it
                    // is documented one by one.
                    if (childWindowGroup.SelectedWindow.Metadata.LastFixedDockSituation == DockSituation.Docked)
                    {
                        WindowGroup lastDockedFloatingWindowGroup = childWindowGroup;
                        // Only a single-window group tracks its window, because after Dock() that
                        // window may sit in a different group, and it is the group it landed in that
                        // is arranged again.
                        ToolWindow lastDockedToolWindow = childWindowGroup.Windows.Count == 1 ? childWindowGroup.Windows[0] : null;

                        // Dock the WindowGroup.
                        childWindowGroup.Dock(WindowOpenMethod.OpenSelectActivate);

                        // Set the last docked tool window, if this group was docked.
                        if (lastDockedToolWindow != null)
                            lastDockedFloatingWindowGroup = lastDockedToolWindow.WindowGroup;

                        lastDockedFloatingWindowGroup.InvalidateArrange();
                    }
                    else
                    {
                        // The windows are copied out first so the loop does not enumerate the
                        // group's own Windows collection while each window is being documented.
                        ToolWindow[] windows = new ToolWindow[childWindowGroup.Windows.Count];
                        childWindowGroup.Windows.CopyTo(windows, 0);

                        foreach (ToolWindow toolWindow in windows)
                        {
                            DockHelper.SizeWindowAccordingToType(toolWindow);
                            toolWindow.Document(WindowOpenMethod.OpenSelectActivate);
                        }
                    }
                }

                if (activeToolWindow != null)
                {
                    // Layout is updated before OpenTab so the redocked windows have been arranged
                    // when the remembered window activates.
                    _dockSite.UpdateLayout();

                    // Tell the window to activate itself.
                    activeToolWindow.OpenTab(true);
                }
            }
        }

        private void _moveSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Mouse capture is released before the DockingManager starts, and the manager gets the
            // position recorded in _moveSplitter_BeforeDrag, which must have run first for this
            // drag.
            Splitter moveSplitter = (Splitter)sender;
            moveSplitter.ReleaseMouseCapture();

            new InteractiveDocking.DockingManager(_dockSite, this, _lastMousePosition).Start();
        }

        private ToolWindow GetFirstActiveContainerTool()
        {
            // Returns the selected window of the first group, in DockHelper's order, that has one,
            // or null when no group has a selection.
            foreach (WindowGroup windowGroup in DockHelper.GetAllChildWindowGroups(DockContainer))
            {
                if (windowGroup.SelectedWindow != null)
                    return windowGroup.SelectedWindow;
            }

            return null;
        }


        private void _moveSplitter_BeforeDrag(object sender, EventArgs e)
        {
            ToolWindow lastFocusedWindow = null;
            DateTime lastFocused = DateTime.MinValue;

            // The event arguments are cast to MouseEventArgs, so the splitter must raise
            // BeforeDrag with mouse data; the position is taken relative to this window.
            _lastMousePosition = ((MouseEventArgs)e).GetPosition(this);

            foreach (WindowGroup windowGroup in DockHelper.GetAllChildWindowGroups(DockContainer))
            {
                // Picks the most recently focused selected window; with >= a later group wins
                // ties, and a window whose LastFocused is still DateTime.MinValue can be picked.
                // For groups A, B, C focused at times t1 < t2 = t2, C is chosen.
                if (windowGroup.SelectedWindow != null && windowGroup.SelectedWindow.Metadata.LastFocused >= lastFocused)
                {
                    lastFocused = windowGroup.SelectedWindow.Metadata.LastFocused;
                    lastFocusedWindow = windowGroup.SelectedWindow;
                }
            }

            // With no selected window in any group nothing is opened before the drag starts.
            if (lastFocusedWindow != null)
                lastFocusedWindow.OpenTab(true);
        }

        #endregion Private Methods 

        #region Properties (7) 

        public ToolWindow ToolWindow
        {
            get
            {
                return _toolWindow;
            }
            set
            {
                _toolWindow = value;
            }
        }

        public Guid WindowId
        {
            get
            {
                return _windowId;
            }
        }

        public Point FloatingLocation
        {
            get
            {
                // The location lives in WindowHost's X and Y values on this window; each read
                // builds a new Point.
                return new Point(WindowHost.GetX(this), WindowHost.GetY(this));
            }
            set
            {
                WindowHost.SetX(this, value.X);
                WindowHost.SetY(this, value.Y);
            }
        }

        public bool IsClosing
        {
            get
            {
                return _closing;
            }
        }

        public SplitContainer DockContainer
        {
            get
            {
                return Content as SplitContainer;
            }
            set
            {
                if (value != Content)
                {
                    // The outgoing container is unhooked and its dock context cleared before
                    // Content changes, and the incoming one is put in this dock site's floating
                    // context and hooked, so only the current container drives the active group.
                    if (DockContainer != null)
                    {
                        DockContainer.ItemsCollectionChanged -= DockContainer_ItemsCollectionChanged;
                        DockContainer.SetDockContext(null, DockLocation.None, null, 0);
                    }

                    Content = value;

                    if (DockContainer != null)
                    {
                        DockContainer.SetDockContext(_dockSite, DockLocation.Floating, null, 0);
                        DockContainer.ItemsCollectionChanged += DockContainer_ItemsCollectionChanged;
                    }

                    ApplyToolWindowGroupIfOnlyOneExists();
                }
            }
        }

        public Size FloatingSize
        {
            get
            {
                return WindowHost.GetRestoredSize(this);
            }
            set
            {
                WindowHost.SetRestoredSize(this, value);
            }
        }

        public WindowGroup ActiveWindowGroup
        {
            get
            {
                return _windowGroup;
            }
            set
            {
                if (value != _windowGroup)
                {
                    // The previous group gets its titlebar back and stops driving the title; the
                    // new group hides its titlebar, because this window's title now shows its
                    // selected window.
                    if (_windowGroup != null)
                    {
                        _windowGroup.ShowTitlebar = true;
                        _windowGroup.SelectedWindowChanged -= _windowGroup_SelectedWindowChanged;
                    }

                    _windowGroup = value;

                    if (_windowGroup != null)
                    {
                        _windowGroup.ShowTitlebar = false;
                        _windowGroup.SelectedWindowChanged += _windowGroup_SelectedWindowChanged;
                    }

                    UpdateTitle();
                }
            }
        }

        #endregion Properties 

        #region Fields (7) 

        private WindowGroup _windowGroup;
        private bool _closing;
        private DockSite _dockSite;
        /// <summary>
        /// Set in _moveSplitter_BeforeDrag, relative to this window, and read when a drag starts.
        /// </summary>
        private Point _lastMousePosition;
        private Splitter _moveSplitter;
        private Guid _windowId;
        private ToolWindow _toolWindow;

        #endregion Fields 
    }
}

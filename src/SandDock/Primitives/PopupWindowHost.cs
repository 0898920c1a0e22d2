/*
 * Shows the window group of one dock side in a host whose length along that side's axis is the
 * selected window's PopupSize, with the other axis left to the parent. The group is placed in the
 * template's ContentHost grid, whether it is assigned before or after the template is applied. A
 * template Splitter resizes the popup. Before a drag the splitter's coordinate space is set.
 * DragStarted records the starting size and how far the popup may grow, and each delta writes a
 * new PopupSize clamped to that range. The group's PopupLayoutChanged event triggers a new
 * measure, so MeasureOverride reads the current size.
 */
namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// One visual state per dock side; OnApplyTemplate enters the one matching the side given at
    /// construction, without a transition.
    /// </summary>
    [TemplateVisualState(GroupName="DockSide", Name="Left"), TemplateVisualState(GroupName="DockSide", Name="Right"), TemplateVisualState(GroupName="DockSide", Name="Top"), TemplateVisualState(GroupName="DockSide", Name="Bottom")]
    public class PopupWindowHost : Control
    {
        /// <summary>
        /// Template part named Splitter; its drag handlers are hooked in OnApplyTemplate and taken
        /// off again when the template is reapplied.
        /// </summary>
        private Splitter splitter;
        /// <summary>
        /// Group shown in this host; it sits in contentHost's children whenever both exist, and its
        /// PopupLayoutChanged event is hooked while it is assigned.
        /// </summary>
        private WindowGroup windowGroup;
        /// <summary>
        /// Template part named ContentHost; it is null until the template is applied, and in that
        /// case the group is added later by OnApplyTemplate.
        /// </summary>
        private Grid contentHost;
        private bool isMouseOver;
        private DockSite dockSite;
        /// <summary>
        /// Side of the dock site, fixed at construction; it picks the resize axis, the sign of the
        /// drag offset, the expansion limit and the visual state.
        /// </summary>
        private DockSide dock;
        /// <summary>
        /// Non-null only during a splitter drag that began while a window was selected; IsResizing
        /// reports this.
        /// </summary>
        private ResizeInfo resizeInfo;

        internal PopupWindowHost(DockSite dockSite, DockSide dock)
        {
            this.dockSite = dockSite;
            this.dock = dock;
            base.DefaultStyleKey = typeof(PopupWindowHost);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // With no group or no selected window the host takes no space at all.
            if ((this.WindowGroup == null) || (this.WindowGroup.SelectedWindow == null))
            {
                return new System.Windows.Size(0.0, 0.0);
            }
            // Only the length along the dock axis is replaced by PopupSize, and the size returned
            // is this one, not the template's desired size. Example: docked Left with PopupSize
            // 250, offered 800 by 600, the host asks for 250 by 600.
            if ((this.dock == DockSide.Left) || (this.dock == DockSide.Right))
            {
                availableSize = new System.Windows.Size(this.WindowGroup.SelectedWindow.PopupSize, availableSize.Height);
            }
            else
            {
                availableSize = new System.Windows.Size(availableSize.Width, this.WindowGroup.SelectedWindow.PopupSize);
            }
            base.MeasureOverride(availableSize);
            return availableSize;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The group leaves the previous ContentHost first, since a reapplied template brings a
            // new grid and the element can only be a child of one of them.
            if ((this.contentHost != null) && (this.windowGroup != null))
            {
                this.contentHost.Children.Remove(this.windowGroup);
            }
            // Handlers come off the old splitter so it no longer resizes this host.
            if (this.splitter != null)
            {
                this.splitter.DragStarted -= new DragStartedEventHandler(this.OnSplitterDragStarted);
                this.splitter.DragDelta -= new DragDeltaEventHandler(this.OnSplitterDragDelta);
                this.splitter.DragCompleted -= new DragCompletedEventHandler(this.OnSplitterDragCompleted);
                this.splitter.BeforeDrag -= new EventHandler(this.OnSplitterDragStarting);
            }
            this.contentHost = base.GetTemplateChild("ContentHost") as Grid;
            this.splitter = base.GetTemplateChild("Splitter") as Splitter;
            if ((this.contentHost != null) && (this.windowGroup != null))
            {
                this.contentHost.Children.Add(this.windowGroup);
            }
            if (this.splitter != null)
            {
                this.splitter.DragStarted += new DragStartedEventHandler(this.OnSplitterDragStarted);
                this.splitter.DragDelta += new DragDeltaEventHandler(this.OnSplitterDragDelta);
                this.splitter.DragCompleted += new DragCompletedEventHandler(this.OnSplitterDragCompleted);
                this.splitter.BeforeDrag += new EventHandler(this.OnSplitterDragStarting);
            }
            // Any side other than Left, Right or Top, Bottom included, selects the Bottom state.
            if (this.dock ==  DockSide.Left)
            {
                VisualStateManager.GoToState(this, "Left", false);
            }
            else if (this.dock == DockSide.Right)
            {
                VisualStateManager.GoToState(this, "Right", false);
            }
            else if (this.dock == DockSide.Top)
            {
                VisualStateManager.GoToState(this, "Top", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Bottom", false);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            IsMouseOver = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsMouseOver = false;
        }

        /// <summary>
        /// Measures how far the popup can grow before it comes within MinimumWorkingSize of the far
        /// edge of the dock site. For Left it is the space to the right of this host; for Right it
        /// is the space to its left. If the transform fails, for example when the host is not in
        /// the site's visual tree, the result is 0 and the popup cannot grow.
        /// </summary>
        private double GetMaximumExpansion()
        {
            System.Windows.Media.GeneralTransform transform;
            try
            {
                transform = this.dockSite.GetTransformToVisualWithDockSitePanel(this);
            }
            catch
            {
                return 0.0;
            }
            // Top measures the room below the host's bottom edge, and Bottom the room above its
            // top edge. The default branch serves Right and any other side. Example: docked Bottom
            // with the host's top at Y 500 in the site, the limit is 500 minus MinimumWorkingSize.
            switch (this.dock)
            {
                case DockSide.Left:
                    return (((this.dockSite.ActualWidth - transform.Transform(new Point(base.ActualWidth, 0.0)).X) - ProportionalPanel.MinimumWorkingSize));

                case DockSide.Top:
                    return (((this.dockSite.ActualHeight - transform.Transform(new Point(0.0, base.ActualHeight)).Y) - ProportionalPanel.MinimumWorkingSize));

                case DockSide.Bottom:
                    return (transform.Transform(new Point(0.0, 0.0)).Y - ProportionalPanel.MinimumWorkingSize);
            }
            return (transform.Transform(new Point(0.0, 0.0)).X - ProportionalPanel.MinimumWorkingSize);
        }

        /// <summary>
        /// Ends the drag; later deltas are ignored until the next DragStarted.
        /// </summary>
        private void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.resizeInfo = null;
        }

        /// <summary>
        /// Measure runs again so that MeasureOverride picks up the group's current PopupSize.
        /// </summary>
        private void OnWindowGroupPopupLayoutChanged(object sender, EventArgs e)
        {
            base.InvalidateMeasure();
        }

        private void OnSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            // Without a selected window no ResizeInfo is made, so the whole drag does nothing. The
            // growth limit is taken once, from the host's position when the drag starts.
            if ((this.WindowGroup != null) && (this.WindowGroup.SelectedWindow != null))
            {
                this.resizeInfo = new ResizeInfo();
                this.resizeInfo.InitialSize = this.WindowGroup.SelectedWindow.PopupSize;
                this.resizeInfo.MaximumExpansion = this.GetMaximumExpansion();
            }
        }

        private void OnSplitterDragStarting(object sender, EventArgs e)
        {
            // Before each drag the splitter is given the host's parent as its CoordinateSpace in
            // place of this host, whose size the drag itself changes.
            this.splitter.CoordinateSpace = (UIElement)base.Parent;
        }

        private void OnSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            if ((this.resizeInfo != null) && (this.WindowGroup != null) && (this.WindowGroup.SelectedWindow != null))
            {
                // Changes add up from the start of the drag along the dock axis: vertical for Top
                // and Bottom, horizontal for Left and Right.
                this.resizeInfo.Offset += ((this.dock != DockSide.Left) && (this.dock != DockSide.Right)) ? e.VerticalChange : e.HorizontalChange;
                double offset = this.resizeInfo.Offset;
                // On Right and Bottom the popup grows toward the site's origin, so a negative
                // change means a larger popup. Example: docked Right at 200, dragging 30 pixels
                // left sums to -30, flips to 30 and gives 230.
                if ((this.dock == DockSide.Right) || (this.dock == DockSide.Bottom))
                {
                    offset = -offset;
                }
                // Example: start at 200 with MinimumWorkingSize m; the size stays at least m and
                // grows by at most MaximumExpansion.
                offset = Math.Min(Math.Max(offset, ProportionalPanel.MinimumWorkingSize - this.resizeInfo.InitialSize), this.resizeInfo.MaximumExpansion);
                this.WindowGroup.SelectedWindow.PopupSize = this.resizeInfo.InitialSize + offset;
            }
        }

        public WindowGroup WindowGroup
        {
            get
            {
                return this.windowGroup;
            }
            internal set
            {
                // Assigning the group that is already set does nothing.
                if (value != this.windowGroup)
                {
                    if ((this.windowGroup != null) && (this.contentHost != null))
                    {
                        this.contentHost.Children.Remove(this.windowGroup);
                    }
                    if (this.windowGroup != null)
                    {
                        this.windowGroup.PopupLayoutChanged -= new EventHandler(this.OnWindowGroupPopupLayoutChanged);
                    }
                    this.windowGroup = value;
                    // If the template is not applied yet, contentHost is null and OnApplyTemplate
                    // adds the group later.
                    if ((this.windowGroup != null) && (this.contentHost != null))
                    {
                        this.contentHost.Children.Add(this.windowGroup);
                    }
                    if (this.windowGroup != null)
                    {
                        this.windowGroup.PopupLayoutChanged += new EventHandler(this.OnWindowGroupPopupLayoutChanged);
                    }
                    // MeasureOverride depends on the group and its selected window, so a new group
                    // forces a new measure.
                    base.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// True between a DragStarted that found a selected window and the matching DragCompleted.
        /// </summary>
        internal bool IsResizing
        {
            get
            {
                return (this.resizeInfo != null);
            }
        }

        /// <summary>
        /// Set by the mouse enter and leave overrides; it holds the last pointer state and raises
        /// no event.
        /// </summary>
        internal bool IsMouseOver
        {
            get
            {
                return this.isMouseOver;
            }
            set
            {
                if (value != this.isMouseOver)
                {
                    this.isMouseOver = value;
                }
            }
        }

        /// <summary>
        /// State of one popup drag: InitialSize is PopupSize at drag start, MaximumExpansion the
        /// growth limit from GetMaximumExpansion, and Offset the summed movement along the dock
        /// axis.
        /// </summary>
        private class ResizeInfo
        {
            public double InitialSize;
            public double MaximumExpansion;
            public double Offset;
        }
    }
}

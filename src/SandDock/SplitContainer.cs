/*
 * Arranges docked content as nested splits: the items, which may be further SplitContainers or
 * WindowGroups, go into the template's ProportionalPanel with a Splitter between each pair of
 * visible neighbours. Dragging a splitter moves proportional working size between that pair. A
 * dock context of site, location, unpinned tray and nesting level arrives through SetDockContext
 * and is pushed down to every child, each nested container one level deeper, and the level's
 * parity flips the split direction. Adds and removes rebuild this panel and every ancestor's,
 * since whether a container shows depends on its descendants. PanelChildrenChanged fires after
 * each rebuild and ItemsCollectionChanged after each item change.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using VALRELIO.Workflow.Designer.SandDock.Primitives;

    public class SplitContainer : ItemsControl
    {
        /// <summary>
        /// Defaults to ProportionalPanel.DefaultPanelSize; every change is copied onto this
        /// container's ProportionalPanel attached WorkingSize, which is the value splitter drags in
        /// a parent container read and write.
        /// </summary>
        public static readonly DependencyProperty WorkingSizeProperty = DependencyProperty.Register("WorkingSize", typeof(System.Windows.Size), typeof(SplitContainer), new PropertyMetadata(ProportionalPanel.DefaultPanelSize, new PropertyChangedCallback(SplitContainer.OnWorkingSizeChanged)));
        private ProportionalPanel proportionalPanel;
        /// <summary>
        /// Depth below the top container of a dock location: 0 at the top, one more per nested
        /// container; its parity sets the split direction.
        /// </summary>
        private int nestingLevel;
        private DockSite dockSite;
        private DockLocation dockLocation;
        private UnpinnedTray unpinnedTray;
        /// <summary>
        /// Non-null only during a drag whose splitter has neighbours with non-empty working sizes
        /// on both sides.
        /// </summary>
        private SplitterDragInfo dragInfo;
        /// <summary>
        /// Raised after every panel rebuild, even when the children come out the same.
        /// </summary>
        internal event EventHandler PanelChildrenChanged;
        internal event EventHandler ItemsCollectionChanged;

        public SplitContainer()
        {
            base.DefaultStyleKey = typeof(SplitContainer);
            // Property-changed callbacks do not run for a default value, so the default is copied
            // onto the attached WorkingSize here by hand.
            OnWorkingSizeChanged(this, new DependencyPropertyChangedEventArgs());
        }

        /// <summary>
        /// Left, Right and Fill give Horizontal at even levels and Vertical at odd ones, while Top,
        /// Bottom and any other location give the opposite. Example: Left at level 0 is Horizontal,
        /// and a container nested in it at level 1 is Vertical, so splits alternate with depth.
        /// </summary>
        public Orientation CalculateSplitterOrientation()
        {
            if ((this.dockLocation == DockLocation.Left) || (this.dockLocation == DockLocation.Right) || (this.dockLocation == DockLocation.Fill))
            {
                if ((this.nestingLevel % 2) != 0)
                {
                    return Orientation.Vertical;
                }
                return Orientation.Horizontal;
            }
            if ((this.nestingLevel % 2) != 0)
            {
                return Orientation.Horizontal;
            }
            return Orientation.Vertical;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Children leave the old panel before the new one is filled, since an element can have
            // only one parent panel.
            if (this.proportionalPanel != null)
            {
                this.proportionalPanel.Children.Clear();
            }
            this.proportionalPanel = base.GetTemplateChild("ProportionalPanel") as ProportionalPanel;
            if (this.proportionalPanel != null)
            {
                // Fill first, then push the context to the items, then set the orientation: that
                // last step also corrects the cursor on the splitters just created.
                this.RebuildPanel();
                this.PropagateDockContext();
                this.UpdateOrientation();
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The ancestors are refreshed as well, since an added item can show this
                    // container again.
                    this.RefreshLayout();
                    // New items then receive this container's dock context.
                    this.PropagateDockContext();
                    break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        // The first removed item is detached: a container gets an empty context at
                        // level 0 and a group gets its properties cleared.
                        SplitContainer container = e.OldItems[0] as SplitContainer;
                        if (container != null)
                        {
                            container.SetDockContext(null, DockLocation.None, this.unpinnedTray, 0);
                        }
                        WindowGroup group = e.OldItems[0] as WindowGroup;
                        if (group != null)
                        {
                            group.ExtractProperties(null, DockLocation.None, null);
                        }
                        // The ancestors are refreshed as well, since a removal can leave only
                        // collapsed items here.
                        this.RefreshLayout();
                        break;
                    }
                // Replace, Move and Reset rebuild only this panel, not the ancestors, and push the
                // context to the current items.
                default:
                    if (this.proportionalPanel != null)
                    {
                        this.RebuildPanel();
                    }
                    this.PropagateDockContext();
                    break;
            }
            // Listeners get the same arguments once the panel and context are updated.
            if (this.ItemsCollectionChanged != null)
            {
                this.ItemsCollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Visible UIElement items are packed to the front of the array, each hidden one
        /// overwritten by the next item, then added with a splitter between each pair. Example:
        /// items A, a collapsed group B and C give the children A, splitter, C. Items that are not
        /// UIElements are left out.
        /// </summary>
        private void RebuildPanel()
        {
            this.proportionalPanel.Children.Clear();
            int length = 0;
            UIElement[] elementArray = new UIElement[base.Items.Count];
            for (int i = 0; i < base.Items.Count; i++)
            {
                elementArray[length] = base.Items[i] as UIElement;
                if ((elementArray[length] != null) && HasVisibleContent(elementArray[length]))
                {
                    length++;
                }
            }
            for (int j = 0; j < length; j++)
            {
                this.proportionalPanel.Children.Add(elementArray[j]);
                if (j < (length - 1))
                {
                    this.proportionalPanel.Children.Add(this.CreateSplitter(elementArray[j], elementArray[j + 1]));
                }
            }
            this.OnPanelChildrenChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Runs at the end of every SetDockContext; an override that skips this base leaves the
        /// panel's orientation unchanged.
        /// </summary>
        internal virtual void OnDockContextChanged()
        {
            this.UpdateOrientation();
        }

        /// <summary>
        /// The panel runs across the splitter direction: a Vertical splitter orientation lays the
        /// items side by side, and a Horizontal one stacks them.
        /// </summary>
        private void UpdateOrientation()
        {
            if (this.proportionalPanel != null)
            {
                if (this.CalculateSplitterOrientation() == Orientation.Vertical)
                {
                    this.proportionalPanel.Orientation = Orientation.Horizontal;
                }
                else
                {
                    this.proportionalPanel.Orientation = Orientation.Vertical;
                }
                // Existing splitters get their cursor updated so that it matches the direction
                // they move in: up and down between stacked items, sideways between items side by
                // side.
                for (int i = 0; i < this.proportionalPanel.Children.Count; i++)
                {
                    Splitter splitter = this.proportionalPanel.Children[i] as Splitter;
                    if (splitter != null)
                    {
                        if (this.proportionalPanel.Orientation == Orientation.Vertical)
                        {
                            splitter.Cursor = Cursors.SizeNS;
                        }
                        else
                        {
                            splitter.Cursor = Cursors.SizeWE;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tag holds the element before the splitter, and the minimum size is 4 by 4. The cursor
        /// follows the panel's current orientation, and UpdateOrientation corrects it if the
        /// orientation changes later.
        /// </summary>
        private FrameworkElement CreateSplitter(UIElement elementBefore, UIElement elementAfter)
        {
            Splitter splitter = new Splitter();
            splitter.Tag = elementBefore;
            splitter.MinWidth = 4.0;
            splitter.MinHeight = 4.0;
            splitter.DragStarted += new DragStartedEventHandler(this.OnSplitterDragStarted);
            splitter.DragDelta += new DragDeltaEventHandler(this.OnSplitterDragDelta);
            splitter.DragCompleted += new DragCompletedEventHandler(this.OnSplitterDragCompleted);
            if ((this.proportionalPanel != null) && (this.proportionalPanel.Orientation == Orientation.Vertical))
            {
                splitter.Cursor = Cursors.SizeNS;
                return splitter;
            }
            splitter.Cursor = Cursors.SizeWE;
            return splitter;
        }

        /// <summary>
        /// The sender must be a Splitter whose parent is a ProportionalPanel, or the casts throw. A
        /// splitter at either end, or next to an element with an empty working size, leaves
        /// dragInfo null, so the drag moves nothing.
        /// </summary>
        private void OnSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            Splitter splitter = (Splitter)sender;
            ProportionalPanel panel = (ProportionalPanel)splitter.Parent;
            this.dragInfo = null;
            if ((panel.Children.IndexOf(splitter) > 0) && (panel.Children.IndexOf(splitter) < (panel.Children.Count - 1)))
            {
                FrameworkElement elementBefore = panel.Children[panel.Children.IndexOf(splitter) - 1] as FrameworkElement;
                FrameworkElement elementAfter = panel.Children[panel.Children.IndexOf(splitter) + 1] as FrameworkElement;
                if (!ProportionalPanel.GetWorkingSize(elementBefore).IsEmpty && !ProportionalPanel.GetWorkingSize(elementAfter).IsEmpty)
                {
                    this.dragInfo = new SplitterDragInfo(panel, elementBefore, elementAfter);
                }
            }
        }

        /// <summary>
        /// Climbs the logical parent chain and rebuilds each SplitContainer's panel, stopping at
        /// the first parent that is not a SplitContainer.
        /// </summary>
        internal void RefreshLayout()
        {
            if (this.proportionalPanel != null)
            {
                this.RebuildPanel();
            }
            SplitContainer parent = base.Parent as SplitContainer;
            if (parent != null)
            {
                parent.RefreshLayout();
            }
        }

        private static void OnWorkingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitContainer container = (SplitContainer)d;
            ProportionalPanel.SetWorkingSize(container, container.WorkingSize);
        }

        /// <summary>
        /// Ends the drag; deltas before the next DragStarted are ignored.
        /// </summary>
        private void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.dragInfo = null;
        }

        private void OnSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.dragInfo != null)
            {
                SplitterDragInfo info = this.dragInfo;
                // Offset adds up the movement along the panel's axis since the drag started, so
                // each delta is applied against the sizes taken at drag start rather than building
                // on earlier rounding.
                bool vertical = info.Panel.Orientation == Orientation.Vertical;
                // Example of the clamp below: with SizeBefore 100 and SizeAfter 300, the offset is
                // held between MinimumWorkingSize minus 100 and 300 minus MinimumWorkingSize.
                info.Offset += vertical ? e.VerticalChange : e.HorizontalChange;
                // Clamps the offset so each neighbour keeps at least ProportionalPanel.MinimumWorkingSize
                // in pixels.
                double clampedOffset = Math.Min(Math.Max(this.dragInfo.Offset, ProportionalPanel.MinimumWorkingSize - this.dragInfo.SizeBefore), this.dragInfo.SizeAfter - ProportionalPanel.MinimumWorkingSize);
                // Example: sizes 100 and 300 with an offset of 50 give a ratio of 150/400 =
                // 0.375.
                double ratio = (this.dragInfo.SizeBefore + clampedOffset) / (this.dragInfo.SizeBefore + this.dragInfo.SizeAfter);
                System.Windows.Size workingSizeBefore = ProportionalPanel.GetWorkingSize(this.dragInfo.ElementBefore);
                System.Windows.Size workingSizeAfter = ProportionalPanel.GetWorkingSize(this.dragInfo.ElementAfter);
                // The ratio splits the pair's combined working length along the axis, which is a
                // proportional unit and not pixels. The other axis stays as it was, and other
                // siblings are not affected.
                if (vertical)
                {
                    // Example: working heights of 1 and 1 total 2, and a ratio of 0.375 sets them
                    // to 0.75 and 1.25, so the pair's total stays the same.
                    double totalHeight = workingSizeBefore.Height + workingSizeAfter.Height;
                    ProportionalPanel.SetWorkingSize(this.dragInfo.ElementBefore, new System.Windows.Size(workingSizeBefore.Width, totalHeight * ratio));
                    ProportionalPanel.SetWorkingSize(this.dragInfo.ElementAfter, new System.Windows.Size(workingSizeAfter.Width, totalHeight * (1.0 - ratio)));
                    return;
                }
                double totalWidth = workingSizeBefore.Width + workingSizeAfter.Width;
                ProportionalPanel.SetWorkingSize(this.dragInfo.ElementBefore, new System.Windows.Size(totalWidth * ratio, workingSizeBefore.Height));
                ProportionalPanel.SetWorkingSize(this.dragInfo.ElementAfter, new System.Windows.Size(totalWidth * (1.0 - ratio), workingSizeAfter.Height));
            }
        }

        internal void OnPanelChildrenChanged(EventArgs e)
        {
            if (this.PanelChildrenChanged != null)
            {
                this.PanelChildrenChanged(this, e);
            }
        }

        /// <summary>
        /// Stores the context, hands it to every child first, and only then lets this container
        /// react through OnDockContextChanged.
        /// </summary>
        internal void SetDockContext(DockSite dockSite, DockLocation dockLocation, UnpinnedTray unpinnedTray, int nestingLevel)
        {
            this.dockSite = dockSite;
            this.dockLocation = dockLocation;
            this.unpinnedTray = unpinnedTray;
            this.nestingLevel = nestingLevel;
            this.PropagateDockContext();
            this.OnDockContextChanged();
        }

        /// <summary>
        /// Each SplitContainer item goes one level deeper, and each WindowGroup item gets the site,
        /// location and tray through ExtractProperties. Other items are skipped.
        /// </summary>
        private void PropagateDockContext()
        {
            for (int i = 0; i < base.Items.Count; i++)
            {
                SplitContainer container = base.Items[i] as SplitContainer;
                if (container != null)
                {
                    this.PropagateDockContext(container);
                }
                WindowGroup group = base.Items[i] as WindowGroup;
                if (group != null)
                {
                    this.PropagateDockContext(group);
                }
            }
        }

        private void PropagateDockContext(SplitContainer container)
        {
            container.SetDockContext(this.dockSite, this.dockLocation, this.unpinnedTray, this.nestingLevel + 1);
        }

        private void PropagateDockContext(WindowGroup group)
        {
            group.ExtractProperties(this.dockSite, this.dockLocation, this.unpinnedTray);
        }

        /// <summary>
        /// A container with no items counts as visible, one with items only if some descendant is,
        /// a group when it is not collapsed, and any other element always. Example: a container
        /// holding two collapsed groups returns false, so its parent's panel leaves out both it and
        /// the splitter next to it.
        /// </summary>
        internal static bool HasVisibleContent(UIElement element)
        {
            SplitContainer container = element as SplitContainer;
            if (container != null)
            {
                if (container.Items.Count == 0)
                {
                    return true;
                }
                using (IEnumerator<object> enumerator = container.Items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        UIElement child = (UIElement)enumerator.Current;
                        if (HasVisibleContent(child))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            WindowGroup group = element as WindowGroup;
            if (group != null)
            {
                return !group.IsCollapsed;
            }
            return true;
        }

        [Category("Common")]
        public System.Windows.Size WorkingSize
        {
            get
            {
                return (System.Windows.Size)base.GetValue(WorkingSizeProperty);
            }
            set
            {
                base.SetValue(WorkingSizeProperty, value);
            }
        }

        /// <summary>
        /// State of one drag: SizeBefore and SizeAfter are the neighbours' rendered sizes in pixels
        /// when it starts, and Offset is the movement summed since then.
        /// </summary>
        private class SplitterDragInfo
        {
            public FrameworkElement ElementBefore;
            public double SizeBefore;
            public ProportionalPanel Panel;
            public double SizeAfter;
            public FrameworkElement ElementAfter;
            public double Offset;

            public SplitterDragInfo(ProportionalPanel panel, FrameworkElement elementBefore, FrameworkElement elementAfter)
            {
                this.Panel = panel;
                this.ElementBefore = elementBefore;
                this.ElementAfter = elementAfter;
                // The sizes are taken along the panel's axis: heights for stacked items, widths
                // for items side by side.
                bool vertical = panel.Orientation == Orientation.Vertical;
                this.SizeBefore = vertical ? elementBefore.ActualHeight : elementBefore.ActualWidth;
                this.SizeAfter = vertical ? elementAfter.ActualHeight : elementAfter.ActualWidth;
            }
        }
    }
}

namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using VALRELIO.Workflow.Designer.SandDock.Primitives;

    /// <summary>
    /// Places tool windows and window groups in the containers of a DockSite and takes them out
    /// again.
    /// </summary>
    internal static class DockingManager
    {
        /// <summary>
        /// Groups emptied while an update was open; they leave the layout when it has ended.
        /// </summary>
        private static List<WindowGroup> emptiedGroups = new List<WindowGroup>();

        internal static void HideWindow(ToolWindow window)
        {
            HideWindow(window, false);
        }

        /// <summary>
        /// Records where the window is, so that it opens there again, and takes it out of its
        /// group. A group left empty leaves the layout, and so does
        /// every container it leaves empty. A window that is closing while its group is shown in
        /// an auto-hide popup also hides that popup at once.
        /// </summary>
        internal static void HideWindow(ToolWindow window, bool closing)
        {
            WindowGroup group = window.WindowGroup;
            if (group == null)
            {
                return;
            }

            if (closing && FindElement(group, typeof(PopupWindowHost)) != null)
            {
                group.TriggerCollapse(false);
            }

            // The group hands the window its present location again, which records the window's
            // place there; the situation stays, so nothing is raised.
            group.OnDockSiteChanged(window);
            group.Windows.Remove(window);

            if (group.Windows.Count == 0)
            {
                if (ElementHelper.IsUpdating)
                {
                    emptiedGroups.Add(group);
                }
                else
                {
                    RemoveWindowGroup(group);
                }
            }
        }

        /// <summary>
        /// Removes the groups emptied during the updates that have now ended, if they are still
        /// empty. While an update is open nothing is done.
        /// </summary>
        internal static void CorrectWindowsDockState()
        {
            if (ElementHelper.IsUpdating || emptiedGroups.Count == 0)
            {
                return;
            }

            WindowGroup[] groups = emptiedGroups.ToArray();
            emptiedGroups.Clear();
            foreach (WindowGroup group in groups)
            {
                if (group.Windows.Count == 0)
                {
                    RemoveWindowGroup(group);
                }
            }
        }

        /// <summary>
        /// Takes the group out of its container, then every container left empty out of its own
        /// parent: an empty docked container leaves its site and an empty floating window closes.
        /// </summary>
        internal static void RemoveWindowGroup(WindowGroup group)
        {
            SplitContainer container = group.Parent as SplitContainer;
            if (container == null)
            {
                return;
            }

            container.Items.Remove(group);

            while (container.Items.Count == 0)
            {
                SplitContainer parent = container.Parent as SplitContainer;
                if (parent != null)
                {
                    parent.Items.Remove(container);
                    container = parent;
                    continue;
                }

                DockSite dockSite = container.Parent as DockSite;
                if (dockSite != null && container is DockedSplitContainer)
                {
                    dockSite.Items.Remove(container);
                }

                FloatingDockWindow floatingWindow = container.Parent as FloatingDockWindow;
                if (floatingWindow != null && floatingWindow.IsOpen && !floatingWindow.IsClosing)
                {
                    floatingWindow.Close();
                }
                break;
            }
        }

        /// <summary>
        /// Returns the group the tab data names when a window of the site is in it in that
        /// situation; otherwise null.
        /// </summary>
        internal static WindowGroup GetWindowGroupForSituation(DockSite dockSite, DockSituation situation, TabMetaData tabMetadata)
        {
            if (tabMetadata.GroupId != Guid.Empty)
            {
                foreach (ToolWindow window in dockSite.GetAllWindows(situation))
                {
                    if (window.WindowGroup != null && window.WindowGroup.Identifier == tabMetadata.GroupId)
                    {
                        return window.WindowGroup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the docked container the window was last in while its side still holds as many
        /// containers as then; otherwise makes a new one on that side, with the last content size
        /// and at the last place among the docked containers. The remembered path is then
        /// followed inside it.
        /// </summary>
        internal static SplitInsertion CreateAndInsertSplitter(DockSite dockSite, WindowMetaData metadata)
        {
            TabMetaData tabMetadata = metadata.DockedTabM;
            DockedSplitContainer[] containers = dockSite.DockedSplitContainersThatTouch(metadata.LastFixedDockSide);

            if (tabMetadata.Path.Length > 0 && tabMetadata.ContainerCount == containers.Length &&
                tabMetadata.ContainerIndex >= 0 && tabMetadata.ContainerIndex < containers.Length)
            {
                return CreateAndInsertSplitter(containers[tabMetadata.ContainerIndex], tabMetadata.Path);
            }

            DockedSplitContainer container = dockSite.CreateDockedSplitContainer(metadata.LastFixedDockSide,
                GetDockedContainerIndex(dockSite, metadata), metadata.DockedContentSize);
            return CreateAndInsertSplitter(container, tabMetadata.Path);
        }

        /// <summary>
        /// Follows the index path from the root container down through nested containers. The
        /// last index, kept within the container it leads to, is where the group goes; an empty
        /// path appends to the root. Example: [1, 0] with a container at index 1 gives index 0 in
        /// that container.
        /// </summary>
        internal static SplitInsertion CreateAndInsertSplitter(SplitContainer root, int[] path)
        {
            SplitContainer container = root;
            int position = root.Items.Count;
            for (int i = 0; i < path.Length; i++)
            {
                SplitContainer next = (i < path.Length - 1 && path[i] < container.Items.Count) ? container.Items[path[i]] as SplitContainer : null;
                if (next == null)
                {
                    position = Math.Min(path[i], container.Items.Count);
                    break;
                }
                container = next;
                position = container.Items.Count;
            }
            return new SplitInsertion(container, position);
        }

        /// <summary>
        /// The Items index that puts a new container back at its recorded place among the docked
        /// containers, or after all of them when no place is recorded.
        /// </summary>
        private static int GetDockedContainerIndex(DockSite dockSite, WindowMetaData metadata)
        {
            int position = dockSite.DockedSplitContainers.Count;
            if (metadata.DockedContainerZOrder != null)
            {
                // The recorded place is that of the ContainerIndex-th container on the side.
                int sameSide = 0;
                foreach (DockedInfo info in metadata.DockedContainerZOrder)
                {
                    if (info.DockSide == metadata.LastFixedDockSide && sameSide++ == metadata.DockedTabM.ContainerIndex)
                    {
                        position = Math.Min(info.Position, position);
                        break;
                    }
                }
            }

            // Items may also hold the content, so the place among containers is turned into an
            // Items index.
            if (position < dockSite.DockedSplitContainers.Count)
            {
                return dockSite.Items.IndexOf(dockSite.DockedSplitContainers[position]);
            }
            return dockSite.Items.Count;
        }

        internal static FloatingDockWindow GetFloatingWindow(ToolWindow window)
        {
            return window.WindowGroup != null ? GetFloatingWindow(window.WindowGroup) : null;
        }

        /// <summary>
        /// Returns the floating window the group is in, or null.
        /// </summary>
        internal static FloatingDockWindow GetFloatingWindow(WindowGroup group)
        {
            return FindParent<FloatingDockWindow>(group);
        }

        internal static DockedSplitContainer FindContainingDockedSplitContainer(WindowGroup group)
        {
            return FindParent<DockedSplitContainer>(group);
        }

        /// <summary>
        /// Walks the logical parents, through nested containers, up to the first of the type.
        /// </summary>
        private static T FindParent<T>(FrameworkElement element) where T : class
        {
            for (FrameworkElement parent = element.Parent as FrameworkElement; parent != null; parent = parent.Parent as FrameworkElement)
            {
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest ancestor of the type, following visual parents and logical ones
        /// where there is no visual parent; null when there is none.
        /// </summary>
        internal static UIElement FindElement(UIElement element, Type type)
        {
            for (UIElement parent = Window.GetParentElement(element); parent != null; parent = Window.GetParentElement(parent))
            {
                if (type.IsInstanceOfType(parent))
                {
                    return parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Scrolls the scroll viewer that holds the tab so that the whole tab is in view.
        /// </summary>
        internal static void EnsureTabElementVisible(WindowTab tab)
        {
            ScrollViewer viewer = tab != null ? FindElement(tab, typeof(ScrollViewer)) as ScrollViewer : null;
            if (viewer == null)
            {
                return;
            }

            double left = tab.TransformToVisual(viewer).Transform(new Point(0, 0)).X;
            if (left < 0)
            {
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + left);
            }
            else if (left + tab.RenderSize.Width > viewer.ViewportWidth)
            {
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + left + tab.RenderSize.Width - viewer.ViewportWidth);
            }
        }
    }

    /// <summary>
    /// Where a window group is to be inserted: a container and the index in its Items.
    /// </summary>
    internal class SplitInsertion
    {
        public SplitInsertion(SplitContainer container, int position)
        {
            Container = container;
            Position = position;
        }

        public SplitContainer Container { get; private set; }

        public int Position { get; private set; }
    }
}

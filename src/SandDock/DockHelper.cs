namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Collections.Generic;
    using VALRELIO.Workflow.Designer.SandDock.Primitives;

    /// <summary>
    /// Reads the groups and windows held by a split container, nested containers included.
    /// </summary>
    internal static class DockHelper
    {
        internal static ToolWindow[] GetAllChildWindows(SplitContainer container)
        {
            List<ToolWindow> windows = new List<ToolWindow>();
            foreach (WindowGroup group in GetAllChildWindowGroups(container))
            {
                windows.AddRange(group.Windows);
            }
            return windows.ToArray();
        }

        /// <summary>
        /// The groups in Items order, each nested container's groups in its place.
        /// </summary>
        internal static WindowGroup[] GetAllChildWindowGroups(SplitContainer container)
        {
            List<WindowGroup> groups = new List<WindowGroup>();
            AddChildWindowGroups(container, groups);
            return groups.ToArray();
        }

        private static void AddChildWindowGroups(SplitContainer container, List<WindowGroup> groups)
        {
            foreach (object item in container.Items)
            {
                WindowGroup group = item as WindowGroup;
                if (group != null)
                {
                    groups.Add(group);
                }

                SplitContainer child = item as SplitContainer;
                if (child != null)
                {
                    AddChildWindowGroups(child, groups);
                }
            }
        }

        /// <summary>
        /// Returns the site's open floating window, other than the given one, whose windows were
        /// focused last, or null when there is none.
        /// </summary>
        internal static FloatingDockWindow GetLastFloatingWindowExceptThis(DockSite dockSite, FloatingDockWindow window)
        {
            FloatingDockWindow last = null;
            DateTime lastFocused = DateTime.MinValue;
            foreach (FloatingDockWindow floatingWindow in dockSite.GetToolWindowManagers())
            {
                if (floatingWindow == window || !floatingWindow.IsOpen)
                {
                    continue;
                }

                foreach (ToolWindow child in GetAllChildWindows(floatingWindow.DockContainer))
                {
                    if (last == null || child.Metadata.LastFocused > lastFocused)
                    {
                        last = floatingWindow;
                        lastFocused = child.Metadata.LastFocused;
                    }
                }
            }
            return last;
        }

        /// <summary>
        /// A floating window floats while it is shown.
        /// </summary>
        internal static bool IsWindowFloating(FloatingDockWindow window)
        {
            return window.IsOpen;
        }

        /// <summary>
        /// A window about to become a document drops any fixed size, so it fills its group.
        /// </summary>
        internal static void SizeWindowAccordingToType(ToolWindow window)
        {
            window.Width = double.NaN;
            window.Height = double.NaN;
        }
    }
}

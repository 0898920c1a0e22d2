namespace VALRELIO.Workflow.Designer.SandDock
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The tool windows of a window group, in tab order. The group's Items are kept in step, and
    /// each window added gets its tab and the group's placement; each window removed loses them.
    /// </summary>
    public class WindowCollection : IEnumerable<ToolWindow>
    {
        private WindowGroup group;
        private List<ToolWindow> windows = new List<ToolWindow>();

        internal WindowCollection(WindowGroup group)
        {
            this.group = group;
        }

        public int Count
        {
            get { return windows.Count; }
        }

        public ToolWindow this[int index]
        {
            get { return windows[index]; }
        }

        public void Add(ToolWindow window)
        {
            Insert(windows.Count, window);
        }

        /// <summary>
        /// The window is in this collection before the group's Items hear of it, so the group does
        /// not add it a second time.
        /// </summary>
        public void Insert(int index, ToolWindow window)
        {
            windows.Insert(index, window);
            if (!group.Items.Contains(window))
            {
                group.Items.Insert(index, window);
            }
            group.LayoutRoot_AddTabForWindow(index, window);
        }

        public bool Remove(ToolWindow window)
        {
            if (!windows.Remove(window))
            {
                return false;
            }
            if (group.Items.Contains(window))
            {
                group.Items.Remove(window);
            }
            group.LayoutRoot_RemoveTabForWindow(window);
            return true;
        }

        /// <summary>
        /// Only the windows and their tabs go: the group clears this to rebuild it from its Items,
        /// which are left as they are.
        /// </summary>
        public void Clear()
        {
            foreach (ToolWindow window in windows.ToArray())
            {
                windows.Remove(window);
                group.LayoutRoot_RemoveTabForWindow(window);
            }
        }

        public bool Contains(ToolWindow window)
        {
            return windows.Contains(window);
        }

        public int IndexOf(ToolWindow window)
        {
            return windows.IndexOf(window);
        }

        public void CopyTo(ToolWindow[] array, int arrayIndex)
        {
            windows.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ToolWindow> GetEnumerator()
        {
            return windows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

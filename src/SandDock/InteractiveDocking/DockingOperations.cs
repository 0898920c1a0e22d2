using System.Linq;
using System.Windows;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    /// <summary>
    /// A place that the windows being dragged can be docked to.
    /// </summary>
    public abstract class DockingOperationBase
    {
        internal DockingOperationBase()
        {
        }

        /// <summary>
        /// The element whose area the windows will take all or part of.
        /// </summary>
        internal abstract FrameworkElement Target { get; }

        /// <summary>
        /// The side of Target the windows go to; null when they are tabbed into it.
        /// </summary>
        internal abstract DockSide? Side { get; }

        /// <summary>
        /// Docks the windows. A group that moves as a whole is given; otherwise the windows leave
        /// their groups and move on their own.
        /// </summary>
        internal abstract void Execute(DockingInputArgs args, ToolWindow[] windows, WindowGroup group);

        /// <summary>
        /// Takes the windows out of where they are and returns the group that now holds them.
        /// </summary>
        internal static WindowGroup Take(ToolWindow[] windows, WindowGroup group)
        {
            if (group != null)
            {
                SandDock.DockingManager.RemoveWindowGroup(group);
                return group;
            }

            foreach (ToolWindow window in windows)
                SandDock.DockingManager.HideWindow(window);

            return new WindowGroup(windows);
        }
    }

    /// <summary>
    /// Docks the windows in a new docked container on a side of the site: outside every other
    /// container, or inside them next to the content.
    /// </summary>
    public class CreateNewContainerOperation : DockingOperationBase
    {
        private DockSite _dockSite;
        private DockSide _side;
        private DockSiteEdge _edge;

        internal CreateNewContainerOperation(DockSite dockSite, DockSide side, DockSiteEdge edge)
        {
            _dockSite = dockSite;
            _side = side;
            _edge = edge;
        }

        internal override FrameworkElement Target
        {
            get
            {
                FrameworkElement content = _dockSite.VisualContent as FrameworkElement;
                return (_edge == DockSiteEdge.Inside && content != null) ? content : _dockSite;
            }
        }

        internal override DockSide? Side
        {
            get { return _side; }
        }

        /// <summary>
        /// The new container takes the content size the first window last had while docked.
        /// </summary>
        internal override void Execute(DockingInputArgs args, ToolWindow[] windows, WindowGroup group)
        {
            WindowGroup moved = Take(windows, group);
            _dockSite.CreateDockedSplitContainer(_side, _edge, windows[0].Metadata.DockedContentSize).Items.Add(moved);
        }
    }

    /// <summary>
    /// Opens the windows as documents in the document area.
    /// </summary>
    public class TabOperation : DockingOperationBase
    {
        private DocumentContainer _container;

        internal TabOperation(DocumentContainer container)
        {
            _container = container;
        }

        internal override FrameworkElement Target
        {
            get { return _container; }
        }

        internal override DockSide? Side
        {
            get { return null; }
        }

        internal override void Execute(DockingInputArgs args, ToolWindow[] windows, WindowGroup group)
        {
            foreach (ToolWindow window in windows)
                window.Document(WindowOpenMethod.OpenSelectActivate);
        }
    }

    /// <summary>
    /// Splits a window group and docks the windows on one side of it.
    /// </summary>
    public class SplitWindowGroupOperation : DockingOperationBase
    {
        private WindowGroup _target;
        private DockSide _side;

        internal SplitWindowGroupOperation(WindowGroup target, DockSide side)
        {
            _target = target;
            _side = side;
        }

        internal override FrameworkElement Target
        {
            get { return _target; }
        }

        internal override DockSide? Side
        {
            get { return _side; }
        }

        internal override void Execute(DockingInputArgs args, ToolWindow[] windows, WindowGroup group)
        {
            _target.SplitForElement(Take(windows, group), _side);
        }
    }

    /// <summary>
    /// Adds the windows to a window group as tabs.
    /// </summary>
    public class JoinWindowGroupOperation : DockingOperationBase
    {
        private WindowGroup _target;

        internal JoinWindowGroupOperation(WindowGroup target)
        {
            _target = target;
        }

        internal override FrameworkElement Target
        {
            get { return _target; }
        }

        internal override DockSide? Side
        {
            get { return null; }
        }

        /// <summary>
        /// The windows go where the pointer is over the tabs, or after the last tab. Dragged
        /// windows of the target before that point leave first, so it moves back by one for each.
        /// </summary>
        internal override void Execute(DockingInputArgs args, ToolWindow[] windows, WindowGroup group)
        {
            int dropPoint = _target.GetLayoutRootDropPosition(args);
            int index = dropPoint - windows.Count(w => _target.Windows.IndexOf(w) >= 0 && _target.Windows.IndexOf(w) < dropPoint);

            foreach (ToolWindow window in windows)
                SandDock.DockingManager.HideWindow(window);

            if (index < 0 || index > _target.Windows.Count)
                index = _target.Windows.Count;

            foreach (ToolWindow window in windows)
                _target.Windows.Insert(index++, window);
        }
    }
}

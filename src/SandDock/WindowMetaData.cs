namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Windows;
    using VALRELIO.Workflow.Designer.SandDock.Primitives;

    /// <summary>
    /// What a tool window remembers about where it was, recorded as it is placed and again as it
    /// leaves, so that it can be put back there.
    /// </summary>
    public class WindowMetaData
    {
        public WindowMetaData()
        {
            DockedTabM = new TabMetaData();
            DocumentTabM = new TabMetaData();
            FloatingTabM = new TabMetaData();
            DockedContentSize = 200.0;
        }

        public DockSituation LastOpenDockSituation { get; set; }

        public DockSituation LastFixedDockSituation { get; set; }

        public DockSide LastFixedDockSide { get; set; }

        /// <summary>
        /// The group, index and path the window last had while docked.
        /// </summary>
        public TabMetaData DockedTabM { get; private set; }

        /// <summary>
        /// The group, index and path the window last had in the document area.
        /// </summary>
        public TabMetaData DocumentTabM { get; private set; }

        /// <summary>
        /// The group, index and path the window last had while floating.
        /// </summary>
        public TabMetaData FloatingTabM { get; private set; }

        public bool LastIsOpened { get; set; }

        public bool LastIsPinned { get; set; }

        public bool LastIsHidden { get; set; }

        /// <summary>
        /// The id of the floating window the window last floated in.
        /// </summary>
        public Guid FloatWindowId { get; set; }

        public DateTime LastFocused { get; set; }

        /// <summary>
        /// The content size of the docked container the window was last in.
        /// </summary>
        public double DockedContentSize { get; set; }

        /// <summary>
        /// The sides of all docked containers of the site, outermost first, when the window was
        /// last docked in one of them.
        /// </summary>
        public DockedInfo[] DockedContainerZOrder { get; set; }
    }

    /// <summary>
    /// Where a window was in one situation: its group, its index there, the group's working size
    /// and the index path from the root container to the group.
    /// </summary>
    public class TabMetaData
    {
        public TabMetaData()
        {
            Size = ProportionalPanel.DefaultPanelSize;
            Path = new int[0];
        }

        public Guid GroupId { get; set; }

        public int Index { get; set; }

        public Size Size { get; set; }

        public int[] Path { get; set; }

        /// <summary>
        /// How many docked containers were on the window's side.
        /// </summary>
        public int ContainerCount { get; set; }

        /// <summary>
        /// The window's container among those on its side, outermost first.
        /// </summary>
        public int ContainerIndex { get; set; }
    }

    /// <summary>
    /// One docked container's side and its position among all docked containers.
    /// </summary>
    public class DockedInfo
    {
        public DockSide DockSide { get; set; }

        public int Position { get; set; }
    }

    /// <summary>
    /// Base of the layout records.
    /// </summary>
    internal abstract class LayoutInfo
    {
    }
}

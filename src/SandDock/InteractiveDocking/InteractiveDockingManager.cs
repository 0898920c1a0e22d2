namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    /// <summary>
    /// The canvas over the application's root grid that docking hints are shown on.
    /// </summary>
    internal class InteractiveDockingManager : DockSiteCanvas
    {
        public InteractiveDockingManager(DockSite dockSite)
            : base(dockSite)
        {
        }

        /// <summary>
        /// Adds this canvas over the whole root grid at the z-index. False means there is no root
        /// grid and the canvas was not added.
        /// </summary>
        internal bool IsRenderedWithZIndex(int zIndex)
        {
            return Util.RootLayoutHelper.AddToRootGrid(this, zIndex);
        }
    }
}

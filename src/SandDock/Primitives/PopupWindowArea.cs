namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
    using System.Windows.Controls;

    /// <summary>
    /// The panel of one unpinned group in a tray. Its tabs line up along the tray: top to bottom
    /// on the Left and Right, left to right on the Top and Bottom.
    /// </summary>
    internal class PopupWindowArea : StackPanel
    {
        internal DockSide dockSide;

        internal PopupWindowArea(DockSide dockSide)
        {
            this.dockSide = dockSide;
            this.Orientation = (dockSide == DockSide.Left || dockSide == DockSide.Right) ? Orientation.Vertical : Orientation.Horizontal;
        }
    }
}

/*
 * Event data for showing a tool window with placement details: besides the base class's window it
 * carries a target element and a rectangle, both set once by the internal constructor and
 * read-only afterwards.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
    using System.Windows;

    public class ShowWindowOptionsEventArgs : ToolWindowEventArgs
    {
        private UIElement placementTarget;
        private System.Windows.Rect placementRectangle;

        internal ShowWindowOptionsEventArgs(ToolWindow window, UIElement placementTarget, System.Windows.Rect placementRectangle) : base(window)
        {
            this.placementTarget = placementTarget;
            this.placementRectangle = placementRectangle;
        }

        public System.Windows.Rect PlacementRectangle
        {
            get
            {
                return this.placementRectangle;
            }
        }

        public UIElement PlacementTarget
        {
            get
            {
                return this.placementTarget;
            }
        }
    }
}

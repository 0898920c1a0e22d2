/*
 * Tab for a tool window that chooses its TabAppearance visual state and its alignment from where
 * it sits. Inside a PopupWindowArea it follows that area's dock side; anywhere else it uses the
 * same state and alignment as a top-docked area. The choice only changes when
 * SetLocationVisualState is called, as nothing in this class watches the parent or the dock side.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
    [TemplateVisualState(GroupName = "TabAppearance", Name = "DockTop"),
    TemplateVisualState(GroupName = "TabAppearance", Name = "DockRight"),
    TemplateVisualState(GroupName = "TabAppearance", Name = "DockBottom"),
    TemplateVisualState(GroupName = "TabAppearance", Name = "DockLeft")]
    public class ToolWindowTab : WindowTab
    {
        public ToolWindowTab(ToolWindow window)
            : base(window)
        {
            // Makes WPF look up the theme style keyed by ToolWindowTab, whose template is expected
            // to provide the four TabAppearance states listed on the class.
            this.DefaultStyleKey = typeof(ToolWindowTab);
        }

        /// <summary>
        /// Picks the TabAppearance state and alignment from the parent PopupWindowArea's dock side.
        /// Transitions are never animated (false).
        /// </summary>
        protected internal override void SetLocationVisualState()
        {
            if (this.Parent is PopupWindowArea)
            {
                DockSide dsk = ((PopupWindowArea)this.Parent).dockSide;
                // Each state is named for the side opposite the dock side, while the alignment
                // pins the tab to the dock side itself. For example, docked Left gives DockRight,
                // aligned Left and stretched vertically. Any DockSide value not listed here leaves
                // the previous state and alignment in place.
                switch (dsk)
                {
                    case DockSide.Left:
                        VisualStateManager.GoToState(this, "DockRight", false);
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        break;
                    case DockSide.Right:
                        VisualStateManager.GoToState(this, "DockLeft", false);
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        break;
                    case DockSide.Top:
                        VisualStateManager.GoToState(this, "DockBottom", false);
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        break;
                    case DockSide.Bottom:
                        VisualStateManager.GoToState(this, "DockTop", false);
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        break;
                }
            }
            else
            {
                // With any other parent, or a null Parent, the tab takes the Top case's state and
                // alignment.
                VisualStateManager.GoToState(this, "DockBottom", false);
                this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            }
        }
    }
}

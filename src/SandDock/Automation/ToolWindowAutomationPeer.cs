/*
 * Reports a ToolWindow to UI automation under the class name "ToolWindow", leaving all other peer
 * behaviour to FrameworkElementAutomationPeer.
 */
namespace VALRELIO.Workflow.Designer.SandDock.Automation
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Exposes a ToolWindow to UI automation.
    /// </summary>
    public class ToolWindowAutomationPeer : FrameworkElementAutomationPeer
    {
        public ToolWindowAutomationPeer(ToolWindow owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "ToolWindow";
        }
    }
}

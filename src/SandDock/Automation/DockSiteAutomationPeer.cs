/*
 * Reports a DockSite to UI automation under the class name "DockSite", leaving all other peer
 * behaviour to FrameworkElementAutomationPeer.
 */
namespace VALRELIO.Workflow.Designer.SandDock.Automation
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Exposes a DockSite to UI automation.
    /// </summary>
    public class DockSiteAutomationPeer : FrameworkElementAutomationPeer
    {
        public DockSiteAutomationPeer(DockSite owner)
            : base(owner)
        {
        }

        protected override string GetClassNameCore()
        {
            return "DockSite";
        }
    }
}

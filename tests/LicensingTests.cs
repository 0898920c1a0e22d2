/*
 * Checks that product activation rejects a wrong or null key and names the licenseKey parameter,
 * that the layout panel and a new WindowHost each carry one TextBlock watermark that takes no hit
 * tests, and that the site and tool windows create their own automation peers.
 */
using System;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Automation;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void AWrongKeyIsRejectedAndTheWatermarksStay()
        {
            // ActivateProduct is static, so the rejected key leaves the watermark in the Page
            // built afterwards.
            var error = Assert.Throws<ArgumentException>(() => DockSite.ActivateProduct("1|Someone|wrong"));
            Assert.Equal("licenseKey", error.ParamName);
            Assert.Equal("licenseKey", Assert.Throws<ArgumentNullException>(() => DockSite.ActivateProduct(null)).ParamName);

            var page = new Page();
            TextBlock panelMark = Page.Part<DockSitePanel>(page.Site, "LayoutPanel").Children.OfType<TextBlock>().Single();
            TextBlock hostMark = new WindowHost().Children.OfType<TextBlock>().Single();
            // With IsHitTestVisible off, neither watermark can catch clicks meant for the layout
            // beneath it.
            Assert.False(panelMark.IsHitTestVisible);
            Assert.False(hostMark.IsHitTestVisible);
        }

        [Fact]
        public void TheSiteAndItsWindowsHaveTheirOwnAutomationPeers()
        {
            var page = new Page();
            AutomationPeer site = FrameworkElementAutomationPeer.CreatePeerForElement(page.Site);
            AutomationPeer window = FrameworkElementAutomationPeer.CreatePeerForElement(page.Docked("A", DockSide.Left));

            Assert.IsType<DockSiteAutomationPeer>(site);
            Assert.IsType<ToolWindowAutomationPeer>(window);
            // Each peer reports its control's class name.
            Assert.Equal("DockSite", site.GetClassName());
            Assert.Equal("ToolWindow", window.GetClassName());
        }
    }
}

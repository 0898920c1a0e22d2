/*
 * Drags splitters on a 1000x700 page to check docked pane sizes and the sharing of space between
 * groups inside a pane. Pane takes a docked window's group's parent as its DockedSplitContainer.
 * PaneSplitter finds that pane's splitter among the layout panel's children by Tag.
 * SplitterBetween relies on a ProportionalPanel holding group, splitter and group in turn. Sizes
 * are read both from ContentSize or working sizes and from laid-out bounds.
 */
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class SplitterTests
    {
        [Fact]
        public void DraggingAPaneSplitterResizesThePane()
        {
            var page = new Page();
            DockedSplitContainer left = Pane(page.Docked("A", DockSide.Left));

            Page.Drag(PaneSplitter(page, left), 60, 0);

            // A pane starts at 200 and the 60-pixel drag gives 260; the 4-pixel splitter puts the
            // documents at 264.
            Assert.Equal(260, left.ContentSize);
            Assert.Equal(new Rect(0, 0, 260, 700), Page.Bounds(left));
            Assert.Equal(264, Page.Bounds(page.Site.DocumentContainer).Left);
        }

        [Fact]
        public void APaneResizedWithItsSplitterReopensAtItsNewSize()
        {
            var page = new Page();
            ToolWindow props = page.Docked("Props", DockSide.Right);
            Page.Drag(PaneSplitter(page, Pane(props)), -60, 0);

            props.Close();
            props.Open();

            Assert.Equal(DockSide.Right, Pane(props).Dock);
            // The Right pane dragged 60 left grew from 200 to 260; closing and reopening keeps
            // both its side and that width.
            Assert.Equal(260, Page.Bounds(Pane(props)).Width);
        }

        [Fact]
        public void APaneKeepsTenPixelsAndGrowsOnlyIntoTheFreeSpace()
        {
            var page = new Page();
            DockedSplitContainer left = Pane(page.Docked("A", DockSide.Left));
            DockedSplitContainer right = Pane(page.Docked("B", DockSide.Right));
            DockedSplitContainer top = Pane(page.Docked("C", DockSide.Top));
            DockedSplitContainer bottom = Pane(page.Docked("D", DockSide.Bottom));

            Page.Drag(PaneSplitter(page, left), -400, 0);
            // Dragging 400 left from 200 would give -200; the size is held at 10.
            Assert.Equal(10, left.ContentSize);

            Page.Drag(PaneSplitter(page, bottom), 0, 500);
            Assert.Equal(10, bottom.ContentSize);
            // The bottom pane sits between the left column, 10 plus its 4-pixel splitter, and the
            // right column of 200 + 4, so x is 14 and width 1000 - 14 - 204 = 782; it ends at y
            // 690.
            Assert.Equal(new Rect(14, 690, 782, 10), Page.Bounds(bottom));

            // The free height is 700 - 204 - 14 = 482, the free width 1000 - 14 - 204 = 782;
            // Right and Bottom panes grow towards the top left.
            Page.Drag(PaneSplitter(page, top), 0, 2000);
            // However far the drag goes, Top stops at its 200 plus all the free height.
            Assert.Equal(200 + 482, top.ContentSize);

            Page.Drag(PaneSplitter(page, right), -2000, 0);
            Assert.Equal(200 + 782, right.ContentSize);
            // Right taking all the free width leaves the document container zero wide.
            Assert.Equal(0, Page.Bounds(page.Site.DocumentContainer).Width);
        }

        [Fact]
        public void APaneGrownOverAllTheFreeSpaceStillLaysOutOnASmallerPlugIn()
        {
            var page = new Page();
            DockedSplitContainer left = Pane(page.Docked("A", DockSide.Left));
            Page.Drag(PaneSplitter(page, left), 1000, 0);
            // 1000 minus the 4-pixel splitter is 996, all the width there is.
            Assert.Equal(996, left.ContentSize);

            PluginHost.Resize(600, 700);

            // At 600 wide the 996 pane no longer fits, yet layout completes and the documents get
            // zero width.
            Assert.Equal(0, Page.Bounds(page.Site.DocumentContainer).Width);
        }

        [Fact]
        public void DraggingBetweenStackedGroupsSharesTheirHeights()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Bottom);
            WindowGroup upper = a.WindowGroup, lower = b.WindowGroup;
            Rect before = Page.Bounds(upper), after = Page.Bounds(lower);
            Size working = ProportionalPanel.GetWorkingSize(upper);
            double total = working.Height + ProportionalPanel.GetWorkingSize(lower).Height;

            Page.Drag(SplitterBetween(upper, lower), 0, 50);

            double ratio = (before.Height + 50) / (before.Height + after.Height);
            // The drag shares the stored total in the pixel ratio: with both groups 348 high,
            // ratio is 398 / 696, and the upper working height becomes total times that.
            Assert.Equal(total * ratio, ProportionalPanel.GetWorkingSize(upper).Height, 6);
            Assert.Equal(total * (1 - ratio), ProportionalPanel.GetWorkingSize(lower).Height, 6);
            // A vertical drag leaves the working width alone.
            Assert.Equal(working.Width, ProportionalPanel.GetWorkingSize(upper).Width);
            Assert.Equal(before.Height + 50, Page.Bounds(upper).Height, 6);
            Assert.Equal(after.Height - 50, Page.Bounds(lower).Height, 6);
            // The lower group's top moves down with the splitter by the same 50.
            Assert.Equal(after.Top + 50, Page.Bounds(lower).Top, 6);
        }

        [Fact]
        public void DraggingBetweenGroupsSideBySideSharesTheirWidths()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow b = page.Window("B");
            b.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Right);
            WindowGroup first = a.WindowGroup, second = b.WindowGroup;
            Rect before = Page.Bounds(first), after = Page.Bounds(second);

            Page.Drag(SplitterBetween(first, second), -100, 0);

            Assert.Equal(before.Width - 100, Page.Bounds(first).Width, 6);
            Assert.Equal(after.Width + 100, Page.Bounds(second).Width, 6);
            // A sideways drag leaves the height alone.
            Assert.Equal(before.Height, Page.Bounds(first).Height, 6);
        }

        [Fact]
        public void EachGroupKeepsTheMinimumSize()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Bottom);
            ToolWindow c = page.Docked("C", DockSide.Top);
            ToolWindow d = page.Window("D");
            d.OpenBeside(WindowOpenMethod.OpenSelect, c, DockSide.Right);

            Page.Drag(SplitterBetween(a.WindowGroup, b.WindowGroup), 0, -1000);
            Page.Drag(SplitterBetween(c.WindowGroup, d.WindowGroup), 2000, 0);

            // Each group keeps at least 15 pixels: A ends 15 high after the upward drag, D 15 wide
            // after the rightward one.
            Assert.Equal(15, Page.Bounds(a.WindowGroup).Height, 6);
            Assert.Equal(15, Page.Bounds(d.WindowGroup).Width, 6);
        }

        private static DockedSplitContainer Pane(ToolWindow window)
        {
            // A docked window's group sits directly in its pane, so this cast holds only for
            // docked windows.
            return (DockedSplitContainer)window.WindowGroup.Parent;
        }

        private static Splitter PaneSplitter(Page page, DockedSplitContainer container)
        {
            DockSitePanel panel = Page.Part<DockSitePanel>(page.Site, "LayoutPanel");
            // Single throws unless exactly one splitter is tagged with this pane.
            return panel.Children.OfType<Splitter>().Single(s => s.Tag == container);
        }

        private static Splitter SplitterBetween(WindowGroup before, WindowGroup after)
        {
            var panel = (ProportionalPanel)System.Windows.Media.VisualTreeHelper.GetParent(before);
            int index = panel.Children.IndexOf(before);
            // Groups and splitters alternate in the panel, so the next group is at index + 2 and
            // the splitter between them at index + 1; the assert checks that order.
            Assert.Same(after, panel.Children[index + 2]);
            return (Splitter)panel.Children[index + 1];
        }
    }
}

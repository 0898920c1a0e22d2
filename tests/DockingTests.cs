/*
 * Exercises the docking model of a dock site through its public calls, with no pointer input:
 * where docked split containers sit around the content, registering windows with the site,
 * docking, opening as a document, splitting and joining groups, closing and reopening, and looking
 * windows up by id. Each test builds a fresh Page, whose Site is the dock site under test, and
 * reads the results back through Page.Bounds and the site's items. Several tests close or hide a
 * window and then reopen it, so they depend on the site remembering the window's last container,
 * index and side. The pixel figures assume a 1000 by 700 layout and 4-pixel splitters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class DockingTests
    {
        [Fact]
        public void DockedContainersTakeTheirSizesAroundTheContent()
        {
            var page = new Page();
            // The edge argument decides nesting: an Outside container wraps the containers already
            // there, an Inside one goes within them. Left is made before Bottom, yet Bottom ends
            // up outermost because it is added Outside after Left.
            DockedSplitContainer left = page.Site.CreateDockedSplitContainer(DockSide.Left, DockSiteEdge.Outside, 150);
            DockedSplitContainer right = page.Site.CreateDockedSplitContainer(DockSide.Right, DockSiteEdge.Inside, 120);
            DockedSplitContainer top = page.Site.CreateDockedSplitContainer(DockSide.Top, DockSiteEdge.Inside, 80);
            DockedSplitContainer bottom = page.Site.CreateDockedSplitContainer(DockSide.Bottom, DockSiteEdge.Outside, 90);

            // Bottom is outermost, then Left; Right and Top fit inside, each with a 4-pixel splitter.
            Assert.Equal(new Rect(0, 610, 1000, 90), Page.Bounds(bottom));
            // Left stops 4 pixels above Bottom: 610 - 4 = 606. Right starts at 1000 - 120 = 880,
            // and its splitter fills 876 to 880.
            Assert.Equal(new Rect(0, 0, 150, 606), Page.Bounds(left));
            Assert.Equal(new Rect(880, 0, 120, 606), Page.Bounds(right));
            // Top runs from 150 + 4 = 154 to Right's splitter at 876, so its width is 876 - 154 =
            // 722.
            Assert.Equal(new Rect(154, 0, 722, 80), Page.Bounds(top));
            // The content gets what is left: from 80 + 4 = 84 down to Left's bottom at 606, so its
            // height is 606 - 84 = 522.
            Assert.Equal(new Rect(154, 84, 722, 522), Page.Bounds(page.Site.DocumentContainer));
        }

        [Fact]
        public void OnlyOneContentElementIsAccepted()
        {
            var page = new Page();
            // The site already holds its content element, so a second one is refused whether it is
            // an element or a plain string.
            Assert.Throws<InvalidOperationException>(() => page.Site.Items.Add(new Grid()));
            Assert.Throws<InvalidOperationException>(() => page.Site.Items.Add("text"));
        }

        [Fact]
        public void SettingTheDockSiteRegistersTheWindow()
        {
            var page = new Page();
            ToolWindow registered = null, unregistered = null;
            page.Site.WindowRegistered += (s, e) => registered = e.Window;
            page.Site.WindowUnregistered += (s, e) => unregistered = e.Window;

            // Page.Window sets the window's DockSite, and that assignment alone raises
            // WindowRegistered before any dock or open call.
            ToolWindow window = page.Window("A");
            Assert.Same(window, registered);
            Assert.Contains(window, page.Site.GetAllWindows());

            // Clearing DockSite is what unregisters the window; the window also disappears from
            // GetAllWindows.
            window.DockSite = null;
            Assert.Same(window, unregistered);
            Assert.Empty(page.Site.GetAllWindows());
        }

        [Fact]
        public void DockPutsTheWindowInAContainerOnThatSide()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");
            int changes = 0;
            window.DockSituationChanged += (s, e) => changes++;

            window.Dock(WindowOpenMethod.OpenSelectActivate, DockSide.Right);

            Assert.Equal(DockSituation.Docked, window.DockSituation);
            // A single Dock call raises DockSituationChanged once, even though it also creates a
            // container and a group.
            Assert.Equal(1, changes);
            DockedSplitContainer container = page.Site.Items.OfType<DockedSplitContainer>().Single();
            Assert.Equal(DockSide.Right, container.Dock);
            Assert.Same(window.WindowGroup, container.Items[0]);
            // No size was given, so the test expects a 200-pixel width on the right edge over the
            // full 700-pixel height.
            Assert.Equal(new Rect(800, 0, 200, 700), Page.Bounds(container));
        }

        [Fact]
        public void WindowGroupDockDocksTheWholeGroup()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Top);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;
            // Floating the group carries b along with a, which the next assert checks before
            // docking it again.
            group.Float(WindowOpenMethod.Background);
            Assert.Equal(DockSituation.Floating, b.DockSituation);

            // Dock with no side returns the group to the side it last had, Top here, and keeps a
            // before b.
            group.Dock(WindowOpenMethod.OpenSelectActivate);

            Assert.Equal(new[] { a, b }, group.Windows.ToArray());
            Assert.All(group.Windows, w => Assert.Equal(DockSituation.Docked, w.DockSituation));
            Assert.Equal(DockSide.Top, ((DockedSplitContainer)group.Parent).Dock);
        }

        [Fact]
        public void OpenReopensAClosedWindowWhereItWas()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            // b gets its own group next to a's group in a's container, at index 1.
            b.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Bottom);
            var container = (DockedSplitContainer)a.WindowGroup.Parent;

            b.Close();
            Assert.Equal(DockSituation.None, b.DockSituation);
            // Closing b removes its group, so the container keeps only a's group.
            Assert.Single(container.Items);

            Assert.True(b.Open());
            Assert.Equal(DockSituation.Docked, b.DockSituation);
            Assert.Same(container, b.WindowGroup.Parent);
            // Open with no arguments puts b back at the index it held before it was closed, not at
            // the end.
            Assert.Equal(1, container.Items.IndexOf(b.WindowGroup));
        }

        [Fact]
        public void AReopenedWindowGetsItsRemovedPaneBackAtItsPlace()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            // B's Top container is added after A's Left one, so Left is the outer container and
            // spans the full height.
            page.Docked("B", DockSide.Top);
            var pane = (DockedSplitContainer)a.WindowGroup.Parent;

            a.Hide();
            // Hiding the only window in a pane removes the pane from the site's items.
            Assert.DoesNotContain(pane, page.Site.Items.OfType<DockedSplitContainer>());

            a.Open();
            var reopened = (DockedSplitContainer)a.WindowGroup.Parent;
            Assert.Equal(DockSide.Left, reopened.Dock);
            // The rebuilt pane goes back to index 0, the outermost position, so it spans all 700
            // pixels again rather than fitting inside Top.
            Assert.Same(reopened, page.Site.Items.OfType<DockedSplitContainer>().First());
            Assert.Equal(700, Page.Bounds(reopened).Height);
        }

        [Fact]
        public void DocumentPutsTheWindowFirstOrLastInTheDocumentGroup()
        {
            var page = new Page();
            ToolWindow a = page.Window("A"), b = page.Window("B"), c = page.Window("C");
            a.Document(WindowOpenMethod.OpenSelectActivate);
            // With the default open position First, b goes in front of a, giving [b, a].
            b.Document(WindowOpenMethod.OpenSelect);
            page.Site.DocumentContainer.WindowOpenPosition = DocumentContainerWindowOpenPosition.Last;
            // After the switch to Last, c is appended: [b, a, c]. Background opening leaves b
            // selected.
            c.Document(WindowOpenMethod.Background);

            Assert.Equal(new[] { b, a, c }, a.WindowGroup.Windows.ToArray());
            Assert.Same(page.Site.DocumentContainer, a.WindowGroup.Parent);
            Assert.Equal(DockSituation.Document, c.DockSituation);
            Assert.Same(b, a.WindowGroup.SelectedWindow);

            // Floated, the group's documents swap their tabs for tool window tabs, one each.
            WindowGroup group = a.WindowGroup;
            group.Float(WindowOpenMethod.Background);
            PluginHost.UpdateLayout();
            Assert.Equal(new[] { b, a, c }, Page.Descendants(group).OfType<WindowTab>().Select(t => t.Window).ToArray());
            Assert.All(Page.Descendants(group).OfType<WindowTab>(), t => Assert.IsType<ToolWindowTab>(t));
        }

        [Fact]
        public void AReopenedDocumentComesBackAtTheIndexItLeftFrom()
        {
            var page = new Page();
            page.Site.DocumentContainer.WindowOpenPosition = DocumentContainerWindowOpenPosition.Last;
            ToolWindow readme = page.Window("Readme"), notes = page.Window("Notes"), todo = page.Window("Todo"), news = page.Window("News");
            foreach (ToolWindow window in new[] { readme, notes, todo })
                window.Document(WindowOpenMethod.OpenSelect);
            page.Site.DocumentContainer.WindowOpenPosition = DocumentContainerWindowOpenPosition.First;
            news.Document(WindowOpenMethod.OpenSelect);
            WindowGroup group = todo.WindowGroup;

            todo.Close();
            todo.Open(WindowOpenMethod.OpenSelect);

            Assert.Equal(new[] { news, readme, notes, todo }, group.Windows.ToArray());
        }

        [Fact]
        public void DocumentNeedsADocumentContainerAndADockSite()
        {
            // The page is built without a document container, so Document has nowhere to put the
            // window.
            var page = new Page(documents: false);
            ToolWindow window = page.Docked("A", DockSide.Left);
            Assert.Throws<InvalidOperationException>(() => window.Document(WindowOpenMethod.OpenSelect));
            // The failed call leaves the window exactly where it was.
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            // A window with no dock site fails the same way.
            Assert.Throws<InvalidOperationException>(() => new ToolWindow().Document(WindowOpenMethod.OpenSelect));
        }

        [Fact]
        public void OpenBesideSplitsOnTheGivenSideAndOpenWithJoins()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow right = page.Window("Right"), below = page.Window("Below"), with = page.Window("With");

            right.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Right);
            below.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Bottom);
            with.OpenWith(WindowOpenMethod.OpenSelect, a);

            Rect bounds = Page.Bounds(a.WindowGroup);
            // Only a direction is checked, because the exact split sizes are not the point of this
            // test.
            Assert.True(Page.Bounds(right.WindowGroup).Left >= bounds.Right);
            Assert.True(Page.Bounds(below.WindowGroup).Top >= bounds.Bottom);
            Assert.Same(a.WindowGroup, with.WindowGroup);
            // A window put in another's place in the group's items takes its place in the group.
            ToolWindow other = page.Window("Other");
            // Replacing an item of the group's Items swaps the window out of the group; the
            // displaced window has no group afterwards.
            a.WindowGroup.Items[1] = other;
            Assert.Equal(new[] { a, other }, a.WindowGroup.Windows.ToArray());
            Assert.Null(with.WindowGroup);
            // The target window was never opened, so there is no place beside it and the call
            // throws.
            Assert.Throws<InvalidOperationException>(() => page.Window("D").OpenBeside(WindowOpenMethod.OpenSelect, page.Window("Closed"), DockSide.Left));
            Assert.Throws<ArgumentNullException>(() => a.OpenWith(WindowOpenMethod.OpenSelect, null));
        }

        [Fact]
        public void LeftAndRightSplitsOfAStackedPaneGoSideBySide()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow left = page.Window("L");
            // Splitting a pane stacked on the Left edge toward Left puts the new group side by
            // side with a, with the same top, and does not stack it.
            left.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Left);

            Rect bounds = Page.Bounds(a.WindowGroup);
            Rect leftBounds = Page.Bounds(left.WindowGroup);
            Assert.True(leftBounds.Right <= bounds.Left);
            Assert.Equal(bounds.Top, leftBounds.Top);
        }

        [Fact]
        public void CloseTakesTheWindowOutUnlessCancelled()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            bool cancel = true;
            // The handler reads the captured flag each time it runs, so one subscription first
            // cancels and later allows closing.
            b.Closing += (s, e) => e.Cancel = cancel;

            // A cancelled Close returns false and leaves b docked.
            Assert.False(b.Close());
            Assert.Equal(DockSituation.Docked, b.DockSituation);

            cancel = false;
            // Detach also clears the window's DockSite, as the next asserts show.
            b.CloseMethod = WindowCloseMethod.Detach;
            Assert.True(b.Close());
            Assert.Equal(DockSituation.None, b.DockSituation);
            Assert.Null(b.DockSite);

            // Hide takes a out of view but keeps it registered with the site; its pane is the last
            // container and goes away.
            a.Hide();
            Assert.Equal(DockSituation.None, a.DockSituation);
            Assert.Same(page.Site, a.DockSite);
            Assert.Empty(page.Site.Items.OfType<DockedSplitContainer>());
        }

        [Fact]
        public void APaneEmptiedInsideAHandlerLeavesWhenTheHandlerEnds()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Docked("B", DockSide.Right);
            var pane = (DockedSplitContainer)a.WindowGroup.Parent;
            bool stayedDuringHandler = false;
            // The handler runs while b's close is still under way and hides a from inside it.
            b.DockSituationChanged += (s, e) =>
            {
                a.Hide();
                // This records whether a's emptied pane was still among the site's items while the
                // handler ran.
                stayedDuringHandler = page.Site.Items.Contains(pane);
            };

            b.Close();

            Assert.True(stayedDuringHandler);
            // The removal is held back until the handler returns and is then carried out.
            Assert.DoesNotContain(pane, page.Site.Items.OfType<DockedSplitContainer>());
        }

        [Fact]
        public void TheGroupCloseButtonClosesTheSelectedWindow()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelectActivate, a);

            // The group's close button closes the selected window, b, since it was opened with
            // selection; a then becomes selected.
            Page.Click(Page.Part<Button>(a.WindowGroup, "CloseButton"));

            Assert.Equal(DockSituation.None, b.DockSituation);
            Assert.Same(a, a.WindowGroup.SelectedWindow);
        }

        [Fact]
        public void DockSituationChangedFollowsEveryMove()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");
            var seen = new System.Collections.Generic.List<DockSituation>();
            window.DockSituationChanged += (s, e) => seen.Add(window.DockSituation);

            window.Dock(WindowOpenMethod.OpenSelect, DockSide.Left);
            window.Float(WindowOpenMethod.OpenSelect);
            // Moving from floating to document passes through None, so this call raises the event
            // twice.
            window.Document(WindowOpenMethod.OpenSelect);
            window.Close();

            // Five entries for four calls, because the Document step reports None and then
            // Document.
            Assert.Equal(new[] { DockSituation.Docked, DockSituation.Floating, DockSituation.None, DockSituation.Document, DockSituation.None }, seen);
        }

        [Fact]
        public void FindWindowFindsARegisteredWindowOrLoadsOne()
        {
            var page = new Page();
            ToolWindow known = page.Window("Known");
            Guid knownId = Guid.NewGuid(), loadedId = Guid.NewGuid();
            LayoutSerialization.SetGuid(known, knownId);
            var loaded = new ToolWindow { Title = "Loaded" };
            // The handler supplies a window only for loadedId; for any other guid it supplies
            // null.
            page.Site.LoadWindow += (s, e) => e.Window = e.Guid == loadedId ? loaded : null;

            // A window already registered is found by its guid without raising LoadWindow.
            Assert.Same(known, page.Site.FindWindow(knownId));
            Assert.Same(loaded, page.Site.FindWindow(loadedId));
            // A window supplied by LoadWindow is attached to the site and given the guid it was
            // requested under.
            Assert.Same(page.Site, loaded.DockSite);
            Assert.Equal(loadedId, LayoutSerialization.GetGuid(loaded));
            // An unknown guid for which the handler supplies null makes FindWindow return null.
            Assert.Null(page.Site.FindWindow(Guid.NewGuid()));
        }
    }
}

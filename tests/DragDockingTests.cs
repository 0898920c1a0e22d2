/*
 * Drives drag-and-drop docking with simulated pointer input through PluginHost. Each test presses
 * on a tab, a title bar or a splitter, moves past the drag threshold so the site shows DockingHint
 * elements, then releases over the element of the hint that stands for a DockingOperationType.
 * Hints and Target look for hints anywhere under the application's root visual, so they also find
 * hints shown outside the dock site. Assertions cover the DockingStarted and DockingStopped
 * events, which hints are offered under given DockingRules, and the window, group and container
 * layout after the drop. Several tests also confirm that a press released without a drag leaves no
 * session behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.InteractiveDocking;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class DragDockingTests
    {
        [Fact]
        public void DraggingATabToTheLeftEdgeHintDocksItOutermostOnTheLeft()
        {
            var page = new Page();
            page.Docked("Top", DockSide.Top);
            ToolWindow a = page.Docked("A", DockSide.Right);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            DockingStartedEventArgs started = null;
            int stopped = 0;
            page.Site.DockingStarted += (s, e) => started = e;
            page.Site.DockingStopped += (s, e) => stopped++;

            // Dragging starts from b's tab, so only b leaves a's group and a stays where it was.
            StartDrag(Tab(b));

            Assert.Equal(WindowDragSourceType.WindowTab, started.DragSource);
            // The session is still open while the pointer is pressed, so nothing has stopped yet.
            Assert.Equal(0, stopped);
            Assert.All(new[] { DockingOperationType.DockLeftOutside, DockingOperationType.DockTopOutside, DockingOperationType.DockRightOutside, DockingOperationType.DockBottomOutside },
                operation => Assert.NotNull(Target(operation)));
            // The outside left hint puts the new container outside every existing one, including
            // Top.
            DropOn(Target(DockingOperationType.DockLeftOutside));

            Assert.Equal(1, stopped);
            Assert.Empty(Hints());
            Assert.Equal(new[] { a }, a.WindowGroup.Windows.ToArray());
            var container = (DockedSplitContainer)b.WindowGroup.Parent;
            Assert.Equal(DockSide.Left, container.Dock);
            // Outermost means index 0 of the site's items, so the container spans the full
            // 700-pixel height next to Top.
            Assert.Same(container, page.Site.Items[0]);
            Assert.Equal(new Rect(0, 0, 200, 700), Page.Bounds(container));
        }

        [Fact]
        public void TheGroupHintJoinsOrSplitsTheGroupUnderThePointer()
        {
            var page = new Page();
            // Group tabs are always shown, even for a single window, so each window has a tab to
            // drag.
            page.Site.ShowWindowGroupTabs = ShowWindowGroupTabs.Always;
            ToolWindow target = page.Docked("Target", DockSide.Left);
            ToolWindow joined = page.Docked("Joined", DockSide.Right);
            ToolWindow left = page.Window("L"), top = page.Window("T"), right = page.Window("R"), bottom = page.Window("B");
            foreach (ToolWindow window in new[] { left, top, right, bottom })
                window.OpenBeside(WindowOpenMethod.OpenSelect, joined, DockSide.Bottom);

            // Each drag ends over the centre of target's group, where the group hint offers join
            // and the four splits.
            DragOverGroup(Tab(joined), target.WindowGroup, DockingOperationType.JoinGroup);
            DragOverGroup(Tab(left), target.WindowGroup, DockingOperationType.SplitGroupLeft);
            DragOverGroup(Tab(top), target.WindowGroup, DockingOperationType.SplitGroupTop);
            DragOverGroup(Tab(right), target.WindowGroup, DockingOperationType.SplitGroupRight);
            DragOverGroup(Tab(bottom), target.WindowGroup, DockingOperationType.SplitGroupBottom);

            // Only the JoinGroup drop added a window to target's group; the splits made new groups
            // around it.
            Assert.Equal(new[] { target, joined }, target.WindowGroup.Windows.ToArray());
            // Each split wraps the target again: L | (T / ((Target / B) | R)).
            Rect bounds = Page.Bounds(target.WindowGroup);
            Rect l = Page.Bounds(left.WindowGroup), t = Page.Bounds(top.WindowGroup);
            Rect r = Page.Bounds(right.WindowGroup), b = Page.Bounds(bottom.WindowGroup);
            // Each check uses inequalities because every later split shrinks target's group inside
            // the area the earlier split left.
            Assert.True(l.Right <= bounds.Left && l.Top <= bounds.Top && l.Bottom >= bounds.Bottom);
            Assert.True(t.Bottom <= bounds.Top && t.Left <= bounds.Left && t.Right >= bounds.Right);
            Assert.True(r.Left >= bounds.Right && r.Top == bounds.Top);
            Assert.True(b.Top >= bounds.Bottom && b.Left == bounds.Left && b.Width == bounds.Width);
            Assert.All(new[] { joined, left, top, right, bottom }, w => Assert.Equal(DockSituation.Docked, w.DockSituation));
            // Every window was dragged out of the right pane, so the emptied pane is gone.
            Assert.DoesNotContain(page.Site.Items.OfType<DockedSplitContainer>(), c => c.Dock == DockSide.Right);
        }

        [Fact]
        public void ADropOnTheTabStripPutsTheWindowBeforeTheTabUnderThePointer()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B"), c = page.Window("C");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            c.OpenWith(WindowOpenMethod.OpenSelect, a);
            ToolWindow d = page.Docked("D", DockSide.Right);
            // E keeps D's group in place when D is dragged out, so the test moves a single tab and
            // not a whole group.
            page.Window("E").OpenWith(WindowOpenMethod.OpenSelect, d);

            StartDrag(Tab(d));
            // A drop on the left half of b's tab inserts before b: [a, b, c] becomes [a, d, b, c].
            DropOn(LeftHalf(Page.TabOf(b)));
            Assert.Equal(new[] { a, d, b, c }, a.WindowGroup.Windows.ToArray());

            // Within its own group the window goes to the same place among the others.
            StartDrag(Tab(a));
            // a is removed first, giving [d, b, c], and then inserted before c: [d, b, a, c].
            DropOn(LeftHalf(Page.TabOf(c)));
            Assert.Equal(new[] { d, b, a, c }, a.WindowGroup.Windows.ToArray());
        }

        [Fact]
        public void TheMiddleHintsTabTargetOpensTheWindowAsADocument()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);

            StartDrag(Tab(b));
            // TabGeneral is the middle hint's tab element; dropping there opens b as a document.
            DropOn(Target(DockingOperationType.TabGeneral));

            Assert.Equal(DockSituation.Document, b.DockSituation);
            Assert.Same(page.Site.DocumentContainer, b.WindowGroup.Parent);
        }

        [Fact]
        public void RulesThatDenyDockingOfferNoEdgeHintsAndADropOnNothingLeavesTheWindow()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Right);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            // The test reads these rules as denying every edge, so the event args show all four
            // AllowDock flags as false.
            b.DockingRules = new DockingRules(false, true, true);
            DockingRules rules = null;
            int stopped = 0;
            page.Site.DockingStarted += (s, e) => rules = e.DockingRules;
            page.Site.DockingStopped += (s, e) => stopped++;
            // A press on a tab released away from it leaves no drag for a later hover to start.
            Point pressed = Page.Center(Tab(a));
            PluginHost.MouseDown(pressed);
            // The release lands 200 pixels below the press, away from the tab, with no drag
            // started.
            DropOn(new Point(pressed.X, pressed.Y + 200));
            // Before this move the press had already ended, so this move must not begin a drag.
            PluginHost.MouseMove(new Point(pressed.X + 6, pressed.Y));
            Assert.Empty(Hints());

            StartDrag(Tab(b));

            Assert.False(rules.AllowDockLeft || rules.AllowDockRight || rules.AllowDockTop || rules.AllowDockBottom);
            Assert.All(new[] { DockingOperationType.DockLeftOutside, DockingOperationType.DockTopOutside, DockingOperationType.DockRightOutside, DockingOperationType.DockBottomOutside },
                operation => Assert.Null(Target(operation)));
            // The rules offer no docking target here, and the test expects the drop to leave b
            // where it was.
            DropOn(Target(DockingOperationType.DockLeftInside));

            Assert.Equal(1, stopped);
            Assert.Empty(Hints());
            // Hovering over the tab afterwards starts no second drag.
            Point tab = Page.Center(Tab(b));
            PluginHost.MouseMove(new Point(tab.X + 6, tab.Y));
            Assert.Empty(Hints());
            // b stays in a's group and stays docked after the empty drop.
            Assert.Same(a.WindowGroup, b.WindowGroup);
            Assert.Equal(DockSituation.Docked, b.DockSituation);
        }

        [Fact]
        public void RulesThatDenyTabbingKeepTheWindowOutOfOtherGroups()
        {
            var page = new Page();
            page.Site.ShowWindowGroupTabs = ShowWindowGroupTabs.Always;
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Docked("B", DockSide.Right);
            WindowGroup group = b.WindowGroup;
            // These rules deny tabbing, so a drop on a's tab strip must not join b to a's group.
            b.DockingRules = new DockingRules(true, true, false);

            StartDrag(Tab(b));
            DropOn(LeftHalf(Page.TabOf(a)));

            Assert.Equal(new[] { a }, a.WindowGroup.Windows.ToArray());
            // b keeps its own group object, so the refused drop left the group in place.
            Assert.Same(group, b.WindowGroup);
        }

        [Fact]
        public void DraggingTheTitleBarMovesTheWholeGroup()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;
            WindowDragSourceType? source = null;
            page.Site.DockingStarted += (s, e) => source = e.DragSource;

            // A drag from the title bar splitter moves the group and not a single window.
            StartDrag(Page.Part<Splitter>(group, "TitlebarSplitter"));

            Assert.Equal(WindowDragSourceType.WindowGroupTitleBar, source);
            DropOn(Target(DockingOperationType.DockRightOutside));

            Assert.Same(group, b.WindowGroup);
            Assert.Equal(new[] { a, b }, group.Windows.ToArray());
            Assert.Equal(DockSide.Right, ((DockedSplitContainer)group.Parent).Dock);
            // The group's old container on the left is removed, leaving only the new right one.
            Assert.Single(page.Site.Items.OfType<DockedSplitContainer>());
        }

        [Fact]
        public void DraggingAFloatingWindowMovesItAndDocksItWhereDropped()
        {
            var page = new Page();
            ToolWindow a = page.Window("A");
            a.Float(WindowOpenMethod.OpenSelect);
            PluginHost.UpdateLayout();
            // The floating window that holds a is found only after the layout pass has created it.
            SandDock.Window floating = SandDock.Window.GetWindow(a);
            Rect bounds = Page.Bounds(floating);
            WindowDragSourceType? source = null;
            page.Site.DockingStarted += (s, e) => source = e.DragSource;

            Splitter title = Page.Part<Splitter>(floating, "MoveSplitter");
            Point press = Page.Center(title);
            PluginHost.MouseDown(press);
            // For a floating window the press alone starts the session; no threshold move is
            // needed.
            Assert.Equal(WindowDragSourceType.FloatingWindowTitleBar, source);
            PluginHost.MouseMove(new Point(press.X + 30, press.Y + 20));
            Rect moved = Page.Bounds(floating);
            // A move of (+30, +20) moves the floating window by the same offset.
            Assert.Equal(new Point(bounds.X + 30, bounds.Y + 20), new Point(moved.X, moved.Y));

            DropOn(Target(DockingOperationType.DockTopOutside));

            Assert.Equal(DockSituation.Docked, a.DockSituation);
            Assert.Equal(DockSide.Top, ((DockedSplitContainer)a.WindowGroup.Parent).Dock);
            // After docking, the floating window that held a is closed.
            Assert.False(floating.IsOpen);
        }

        [Fact]
        public void PressingATabsCloseButtonAndMovingLeavesNoDockingSession()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Right);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            int started = 0, stopped = 0;
            page.Site.DockingStarted += (s, e) => started++;
            page.Site.DockingStopped += (s, e) => stopped++;

            // The press is on the close button inside b's tab, and not on its text.
            Point press = Page.Center(Page.Part<Button>(Page.TabOf(b), "CloseButton"));
            PluginHost.MouseDown(press);
            PluginHost.MouseMove(new Point(press.X - 10, press.Y - 10));
            // The release is far from the press, so a drag would have docked b somewhere if one
            // had started.
            PluginHost.MouseUp(new Point(press.X - 200, press.Y - 100));

            Assert.Empty(Hints());
            // Every start is matched by a stop, so no session is still open.
            Assert.Equal(started, stopped);
            // A later click where the left edge hint was must not dock the window.
            PluginHost.Click(new Point(26, 350));
            Assert.Same(a.WindowGroup, b.WindowGroup);
        }

        /// <summary>
        /// The text of the window's tab, where a user grabs it (the middle of the tab may be its
        /// close button).
        /// </summary>
        private static TextBlock Tab(ToolWindow window)
        {
            // Page.First returns the tab's first TextBlock under the tab.
            return Page.First<TextBlock>(Page.TabOf(window));
        }

        /// <summary>
        /// Presses the element and moves the pointer 4 pixels, which starts no drag yet, then 6.
        /// </summary>
        private static void StartDrag(UIElement element)
        {
            // The pointer is pressed at the element's centre, so it still lies on the element when
            // the drag starts.
            Point start = Page.Center(element);
            PluginHost.MouseDown(start);
            PluginHost.MouseMove(new Point(start.X + 4, start.Y - 4));
            // A 4-pixel move in each direction shows no hints yet, so the drag threshold has not
            // been passed.
            Assert.Empty(Hints());
            // Moving 6 pixels across, with the same 4 pixels up, crosses the threshold and starts
            // the session.
            PluginHost.MouseMove(new Point(start.X + 6, start.Y - 4));
        }

        private static void DragOverGroup(UIElement source, WindowGroup group, DockingOperationType operation)
        {
            StartDrag(source);
            // Hovering over the group's centre makes the site show the group hint before its
            // target is looked up.
            PluginHost.MouseMove(Page.Center(group));
            DropOn(Target(operation));
        }

        private static void DropOn(UIElement element)
        {
            DropOn(Page.Center(element));
        }

        private static void DropOn(Point point)
        {
            // The move comes before the release so the hint under the point is active when the
            // drop happens.
            PluginHost.MouseMove(point);
            PluginHost.MouseUp(point);
        }

        private static Point LeftHalf(UIElement element)
        {
            Rect bounds = Page.Bounds(element);
            // The point lies 2 pixels inside the left edge at half the height, which selects the
            // insert-before side of a tab.
            return new Point(bounds.X + 2, bounds.Y + bounds.Height / 2);
        }

        private static List<DockingHint> Hints()
        {
            // The search starts at the application's root visual rather than at the page, so hints
            // shown outside the site are found too.
            return Page.Descendants(Application.Current.RootVisual).OfType<DockingHint>().ToList();
        }

        /// <summary>
        /// The shown element of a docking hint that stands for the operation, or null.
        /// </summary>
        private static FrameworkElement Target(DockingOperationType operation)
        {
            // The layout pass is needed so ActualWidth reflects the hints just shown.
            PluginHost.UpdateLayout();
            // Elements with zero width are not shown and are skipped; more than one shown match
            // for the same operation makes SingleOrDefault throw.
            return Hints().SelectMany(Page.Descendants).OfType<FrameworkElement>()
                .SingleOrDefault(e => DockingHint.GetDockingOperation(e) == operation && e.ActualWidth > 0);
        }
    }
}

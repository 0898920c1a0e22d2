/*
 * Checks floating windows: creating them at a window's stored location and size, keeping that
 * location and size in step in both directions, moving and resizing by dragging, changing the
 * canvas that hosts them, and returning to the dock by double click, Escape or SetDockState. A
 * floating window is found through Window.GetWindow and measured with Page.TopLeft and
 * WindowHost.GetRestoredSize. Several tests set FloatingLocation or FloatingSize on one window of
 * a group and read it back from another, which shows that the floating window holds these values
 * on behalf of every window in its group.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class FloatingTests
    {
        [Fact]
        public void FloatPutsTheWindowInAFloatingWindowAtItsPlace()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");
            // Location and size are set before floating, so Float uses them rather than computing
            // a place.
            window.FloatingLocation = new Point(100, 80);
            window.FloatingSize = new Size(300, 200);

            window.Float(WindowOpenMethod.OpenSelectActivate);

            Assert.Equal(DockSituation.Floating, window.DockSituation);
            Window floating = Window.GetWindow(window);
            Assert.True(floating.IsOpen);
            // The floating window is a child of the site's FloatingCanvas.
            Assert.Same(page.Site.FloatingCanvas, VisualTreeHelper.GetParent(floating));
            Assert.Equal(new Point(100, 80), Page.TopLeft(floating));
            Assert.Equal(new Size(300, 200), WindowHost.GetRestoredSize(floating));
            // The group fills the floating window's restored size, 300 by 200.
            Assert.Equal(new Size(300, 200), SizeOf(window.WindowGroup));
            // The floating window takes the tool window's title.
            Assert.Equal("A", floating.Title);
        }

        [Fact]
        public void FloatAfterDockFloatsAgainAtTheRememberedPlace()
        {
            var page = new Page();
            ToolWindow window = page.Docked("A", DockSide.Left);
            window.Float(WindowOpenMethod.OpenSelectActivate);
            Window first = Window.GetWindow(window);
            // The floating window's id is saved in the metadata so that a later Float can reuse
            // it.
            Guid id = window.Metadata.FloatWindowId;
            Point location = window.FloatingLocation.Value;

            window.Dock(WindowOpenMethod.OpenSelectActivate);
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            // Docking closes the floating window; it is not kept open empty.
            Assert.False(first.IsOpen);
            window.Float(WindowOpenMethod.OpenSelectActivate);

            Assert.Equal(DockSituation.Floating, window.DockSituation);
            Assert.NotEqual(Guid.Empty, id);
            // A second Float keeps the same id and the remembered location.
            Assert.Equal(id, window.Metadata.FloatWindowId);
            Assert.Equal(location, Page.TopLeft(Window.GetWindow(window)));
            // A window with no dock site cannot float.
            Assert.Throws<InvalidOperationException>(() => new ToolWindow().Float(WindowOpenMethod.OpenSelect));
        }

        [Fact]
        public void WindowGroupFloatFloatsTheWholeGroup()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;

            // The rect gives both the location, 50 by 60, and the size, 250 by 150.
            group.Float(new Rect(50, 60, 250, 150), WindowOpenMethod.OpenSelectActivate);

            Assert.All(new[] { a, b }, w => Assert.Equal(DockSituation.Floating, w.DockSituation));
            Assert.Equal(new[] { a, b }, group.Windows.ToArray());
            Window floating = Window.GetWindow(group);
            Assert.Same(page.Site.FloatingCanvas, VisualTreeHelper.GetParent(floating));
            Assert.Equal(new Point(50, 60), Page.TopLeft(floating));
            Assert.Equal(new Size(250, 150), WindowHost.GetRestoredSize(floating));
            Assert.Empty(page.Site.Items.OfType<DockedSplitContainer>());
            // Each window's FloatingSize takes the rect's size.
            Assert.All(new[] { a, b }, w => Assert.Equal(new Size(250, 150), w.FloatingSize));

            // Setting the size on one window resizes the shared floating window and reaches every
            // window in the group.
            b.FloatingSize = new Size(182, 260);
            Assert.Equal(new Size(182, 260), WindowHost.GetRestoredSize(floating));
            Assert.Equal(new Size(182, 260), a.FloatingSize);
        }

        [Fact]
        public void MovingTheFloatingWindowUpdatesItsWindowsLocation()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            a.WindowGroup.Float(new Rect(100, 100, 250, 150), WindowOpenMethod.OpenSelectActivate);
            Window floating = Window.GetWindow(a);

            // Changing FloatingLocation on one window moves the floating window and updates b as
            // well.
            a.FloatingLocation = new Point(200, 120);
            Assert.Equal(new Point(200, 120), Page.TopLeft(floating));
            Assert.Equal(new Point(200, 120), b.FloatingLocation);

            // A drag of (+40, +30) moves the window from (200, 120) to (240, 150), and every
            // window's location follows.
            Page.Drag(Page.Part<Splitter>(floating, "MoveSplitter"), 40, 30);

            Assert.Equal(DockSituation.Floating, a.DockSituation);
            Assert.Equal(new Point(240, 150), Page.TopLeft(floating));
            Assert.Equal(new Point(240, 150), a.FloatingLocation);
            Assert.Equal(new Point(240, 150), b.FloatingLocation);
        }

        [Fact]
        public void ResizingTheFloatingWindowUpdatesItsWindowsSize()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");
            window.FloatingLocation = new Point(100, 100);
            window.FloatingSize = new Size(200, 150);
            window.Float(WindowOpenMethod.OpenSelectActivate);
            Window floating = Window.GetWindow(window);

            // Right edge dragged 60 pixels: width 200 + 60 = 260, height unchanged.
            Page.Drag(Page.Part<Splitter>(floating, "RightEdgeSplitter"), 60, 0);
            Assert.Equal(new Size(260, 150), window.FloatingSize);
            // Bottom edge dragged 40 pixels: height 150 + 40 = 190.
            Page.Drag(Page.Part<Splitter>(floating, "BottomEdgeSplitter"), 0, 40);
            Assert.Equal(new Size(260, 190), window.FloatingSize);
            Assert.Equal(new Size(260, 190), SizeOf(window.WindowGroup));

            // Setting FloatingSize directly resizes both the floating window and the group within
            // it.
            window.FloatingSize = new Size(220, 120);
            Assert.Equal(new Size(220, 120), WindowHost.GetRestoredSize(floating));
            Assert.Equal(new Size(220, 120), SizeOf(window.WindowGroup));
        }

        [Fact]
        public void AClickOnTheFloatingTitleDoesNotDockTheWindow()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");
            window.FloatingLocation = new Point(400, 300);
            window.Float(WindowOpenMethod.OpenSelectActivate);
            Window floating = Window.GetWindow(window);
            Splitter title = Page.Part<Splitter>(floating, "MoveSplitter");
            // The title lies over the middle of the content, where a drag shows the tab hint.
            Point middle = Page.Center(page.Site.DocumentContainer), centre = Page.Center(title);
            // The window's top-left was (400, 300) and the title centre moves with it, so adding
            // (middle - centre) puts the title centre over the content centre.
            window.FloatingLocation = new Point(400 + middle.X - centre.X, 300 + middle.Y - centre.Y);
            Point location = Page.TopLeft(floating);

            // A click with no move in between must neither drag the window nor dock it through the
            // hint below.
            PluginHost.Click(Page.Center(title));

            Assert.Equal(DockSituation.Floating, window.DockSituation);
            Assert.True(floating.IsOpen);
            Assert.Equal(location, Page.TopLeft(floating));
        }

        [Fact]
        public void ANewFloatingCanvasTakesTheFloatingWindowsOnly()
        {
            var page = new Page();
            ToolWindow a = page.Window("A");
            a.Float(WindowOpenMethod.OpenSelectActivate);
            Window floating = Window.GetWindow(a);
            // A window that is not floating for a tool window, shown on the default host.
            var dialog = new Window("Dialog", null);
            dialog.Show();
            var host = new WindowHost();
            page.Root.Children.Add(host);

            // Assigning a new canvas moves the existing floating windows onto it.
            page.Site.FloatingCanvas = host;

            Assert.Same(host, VisualTreeHelper.GetParent(floating));
            // The dialog stays on WindowHost.Default, so only floating tool windows move.
            Assert.Same(WindowHost.Default, VisualTreeHelper.GetParent(dialog));
            ToolWindow b = page.Window("B");
            b.Float(WindowOpenMethod.OpenSelectActivate);
            // Windows floated later also go to the new canvas.
            Assert.Same(host, VisualTreeHelper.GetParent(Window.GetWindow(b)));
            // The canvas cannot be set to null.
            Assert.Throws<ArgumentNullException>(() => page.Site.FloatingCanvas = null);
        }

        [Fact]
        public void DoubleClickOnTheTitleBarFloatsAndOnTheFloatingTitleDocksAgain()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");
            window.DockingRules = new DockingRules(true, true, true);
            window.Dock(WindowOpenMethod.OpenSelectActivate, DockSide.Right);

            // A double click on the docked title bar floats the group.
            DoubleClick(Page.Part<Splitter>(window.WindowGroup, "TitlebarSplitter"));
            Assert.Equal(DockSituation.Floating, window.DockSituation);

            // A double click on the floating title docks it back on the Right side it came from.
            DoubleClick(Page.Part<Splitter>(Window.GetWindow(window), "MoveSplitter"));
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            Assert.Equal(DockSide.Right, ((DockedSplitContainer)window.WindowGroup.Parent).Dock);
        }

        [Fact]
        public void DoubleClickFloatsAGroupOnlyWhenEveryWindowMayFloat()
        {
            var page = new Page();
            ToolWindow denied = page.Docked("Denied", DockSide.Left);
            // D2 is not given the rules assigned to the other windows, so the group named Denied
            // has one window without them.
            page.Window("D2").OpenWith(WindowOpenMethod.OpenSelect, denied);
            denied.DockingRules = new DockingRules(true, true, true);
            ToolWindow a = page.Docked("A", DockSide.Top);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            a.DockingRules = b.DockingRules = new DockingRules(true, true, true);

            // The test expects this double click to leave the Denied group docked.
            DoubleClick(Page.Part<Splitter>(denied.WindowGroup, "TitlebarSplitter"));
            // Here both windows in the group have the rules, so the group floats as a whole.
            DoubleClick(Page.Part<Splitter>(a.WindowGroup, "TitlebarSplitter"));

            Assert.Equal(DockSituation.Docked, denied.DockSituation);
            Assert.All(new[] { a, b }, w => Assert.Equal(DockSituation.Floating, w.DockSituation));
            Assert.Same(a.WindowGroup, b.WindowGroup);

            // The floating window's title docks both windows back to Top, in the same group.
            DoubleClick(Page.Part<Splitter>(Window.GetWindow(a), "MoveSplitter"));
            Assert.All(new[] { a, b }, w => Assert.Equal(DockSituation.Docked, w.DockSituation));
            Assert.Equal(DockSide.Top, ((DockedSplitContainer)a.WindowGroup.Parent).Dock);
        }

        [Fact]
        public void SetDockStateAppliesEachPreset()
        {
            var page = new Page();
            ToolWindow window = page.Window("A");

            // Presets as the test expects them: 2 floats; 1 docks pinned; 3 docks unpinned; 4
            // removes from view; 0 docks unpinned with focus inside.
            window.SetDockState(2);
            Assert.Equal(DockSituation.Floating, window.DockSituation);
            window.SetDockState(1);
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            Assert.True(window.IsPinned);
            window.SetDockState(3);
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            Assert.False(window.IsPinned);
            window.SetDockState(4);
            Assert.Equal(DockSituation.None, window.DockSituation);
            window.SetDockState(0);
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            Assert.False(window.IsPinned);
            Assert.True(window.IsFocusWithin);

            // Only 0 to 5 are accepted; 6 and -1 throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => window.SetDockState(6));
            Assert.Throws<ArgumentOutOfRangeException>(() => window.SetDockState(-1));
        }

        [Fact]
        public void SetDockStateFiveReplaysTheFlagsSavedByFloat()
        {
            var page = new Page();
            ToolWindow pinned = page.Docked("Pinned", DockSide.Left);
            ToolWindow unpinned = page.Docked("Unpinned", DockSide.Right);
            ToolWindow hidden = page.Docked("Hidden", DockSide.Top);
            unpinned.IsPinned = false;
            // The collapsed window is meant to come back hidden from preset 5.
            hidden.Visibility = Visibility.Collapsed;

            foreach (ToolWindow window in new[] { pinned, unpinned, hidden })
            {
                window.Float(WindowOpenMethod.OpenSelectActivate);
                // Preset 5 replays the pinned and visibility state that Float saved when the
                // window left its dock.
                window.SetDockState(5);
            }

            Assert.Equal(DockSituation.Docked, pinned.DockSituation);
            Assert.True(pinned.IsPinned);
            Assert.Equal(DockSituation.Docked, unpinned.DockSituation);
            Assert.False(unpinned.IsPinned);
            // The hidden window stays out of view rather than docking.
            Assert.Equal(DockSituation.None, hidden.DockSituation);
        }

        [Fact]
        public void EscapeSendsAFloatedWindowBack()
        {
            var page = new Page();
            ToolWindow window = page.Docked("A", DockSide.Bottom);
            window.Float(WindowOpenMethod.OpenSelectActivate);
            // A floated window counts as a dialog and holds the focus, so it receives the Escape
            // key.
            Assert.True(window.IsDialog);
            Assert.True(window.IsFocusWithin);

            PluginHost.KeyDown(Key.Escape);

            // Escape docks the window back at Bottom, pinned, and it stops being a dialog.
            Assert.Equal(DockSituation.Docked, window.DockSituation);
            Assert.True(window.IsPinned);
            Assert.Equal(DockSide.Bottom, ((DockedSplitContainer)window.WindowGroup.Parent).Dock);
            Assert.False(window.IsDialog);
        }

        /// <summary>
        /// Two presses in quick succession, each released where it was made.
        /// </summary>
        private static void DoubleClick(UIElement element)
        {
            // Both clicks use the same point, so the pair reads as a double click and not as a
            // drag.
            Point point = Page.Center(element);
            PluginHost.Click(point);
            PluginHost.Click(point);
        }


        private static Size SizeOf(UIElement element)
        {
            // Width and height are taken from the element's bounds; its position is ignored.
            Rect bounds = Page.Bounds(element);
            return new Size(bounds.Width, bounds.Height);
        }
    }
}

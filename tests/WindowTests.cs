/*
 * Tests for windows shown on a `WindowHost` inside a test `Page`, driven by simulated input
 * through `PluginHost` and inspected through `Page` helpers. They cover placement on show, z-order
 * and activation on a press, and stacked modal windows that disable the other windows and the page
 * site. They also cover close with cancellation and a fade-out, dragging to move and resize, and
 * the state buttons. Each test builds a fresh `Page`. Most add a host through `Host` and create
 * windows through `Make`, so nothing is shared between tests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class WindowTests
    {
        [Fact]
        public void ShowStaggersWindowsAndCentresOnRequest()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window first = Make("First"), second = Make("Second");
            Window centred = Make("Centred");
            centred.InitialPosition = InitialWindowPosition.CenterCanvas;

            first.Show(host);
            second.Show(host);
            centred.Show(host);

            Assert.True(first.IsOpen);
            Assert.Same(host, VisualTreeHelper.GetParent(first));
            // The first window shown lands at the canvas origin, and the second is offset by 28 on
            // both axes from it.
            Assert.Equal(new Point(0, 0), Page.TopLeft(first));
            Assert.Equal(new Point(28, 28), Page.TopLeft(second));
            // The offset is stored in the host's attached X and Y values as well as in the
            // rendered position, so both must agree.
            Assert.Equal(new Point(28, 28), new Point(WindowHost.GetX(second), WindowHost.GetY(second)));
            Rect bounds = Page.Bounds(centred);
            // The centred window's midpoint is checked against 500 by 350, the middle of the 1000
            // by 700 area that a maximized window fills below; the last argument is a precision of
            // six decimal places.
            Assert.Equal(500, bounds.X + bounds.Width / 2, 6);
            Assert.Equal(350, bounds.Y + bounds.Height / 2, 6);
        }

        [Fact]
        public void APressBringsAWindowToTheFrontAndMarksItActive()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window back = Make("Back"), front = Make("Front");
            back.Show(host);
            front.Show(host);
            Assert.True(Canvas.GetZIndex(front) > Canvas.GetZIndex(back));

            // Pressing the title's move splitter of the back window is the simulated press; it
            // must raise that window above the other one.
            PluginHost.Click(Page.Center(Page.Part<Splitter>(back, "MoveSplitter")));

            Assert.True(Canvas.GetZIndex(back) > Canvas.GetZIndex(front));
            Assert.True(back.IsActive);
            Assert.False(front.IsActive);
            // Activation is also reflected in the "FocusState" visual state group, so templates
            // can style active and inactive windows differently.
            Assert.Equal("FocusWithin", Page.State(back, "FocusState"));
            Assert.Equal("FocusWithout", Page.State(front, "FocusState"));
            // The title bar brush of the active window differs from the inactive one's, which
            // shows the focus state reaches the template parts.
            Assert.NotEqual(((SolidColorBrush)Page.Part<Grid>(front, "Titlebar").Background).Color, ((SolidColorBrush)Page.Part<Grid>(back, "Titlebar").Background).Color);
        }

        [Fact]
        public void ShowNeedsAHostAndAnUnparentedWindow()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window window = Make("A");
            window.Show(host);

            // A window already parented by a host cannot be shown again, whether into the same
            // host or into a new one.
            Assert.Throws<InvalidOperationException>(() => window.Show(host));
            Assert.Throws<InvalidOperationException>(() => window.Show(Host(page)));
            Assert.Throws<ArgumentNullException>(() => Make("B").Show(null));
        }

        [Fact]
        public void ShowModalDisablesTheRestUntilEscape()
        {
            var page = new Page();
            var save = new Button { IsEnabled = false };
            page.Root.Children.Add(save);
            Window other = Make("Other");
            // The parameterless `Show` is used here with no host created by the test, so the
            // window still takes part in modal disabling.
            other.Show();
            Window modal = Make("Modal");
            bool closed = false;
            // `closed` becomes true only if the result is `Cancel` when `Closed` fires, which is
            // what Escape is expected to set.
            modal.Closed += (s, e) => closed = modal.DialogResult == DialogResult.Cancel;

            modal.ShowModal();

            Assert.True(modal.IsModal);
            Assert.True(modal.IsEnabled);
            Assert.False(other.IsEnabled);
            Assert.False(page.Site.IsEnabled);

            PluginHost.KeyDown(Key.Escape);

            Assert.True(closed);
            Assert.False(modal.IsOpen);
            Assert.False(modal.IsModal);
            Assert.True(other.IsEnabled);
            Assert.True(page.Site.IsEnabled);
            // Closing the modal re-enables only what it disabled; the button that was already
            // disabled stays disabled.
            Assert.False(save.IsEnabled);
        }

        [Fact]
        public void OnlyTheTopModalWindowClosesAndTheLastEnablesThePage()
        {
            var page = new Page();
            Window outer = Make("Outer"), inner = Make("Inner");
            outer.ShowModal();
            inner.ShowModal();
            Assert.False(outer.IsEnabled);

            // Only the topmost modal window may close; closing one lower in the stack throws.
            Assert.Throws<InvalidOperationException>(() => outer.Close());
            // Setting `DialogResult` on a modal window closes it, with no call to `Close`.
            inner.DialogResult = DialogResult.OK;
            Assert.False(inner.IsOpen);
            Assert.True(outer.IsEnabled);
            // The page site stays disabled while any modal window is still open.
            Assert.False(page.Site.IsEnabled);

            outer.DialogResult = DialogResult.OK;
            Assert.False(outer.IsOpen);
            Assert.True(page.Site.IsEnabled);
        }

        [Fact]
        public void AnInnerModalLeavesTheOuterModalsWindowsDisabled()
        {
            var page = new Page();
            Window palette = Make("Palette"), options = Make("Options"), confirm = Make("Confirm");
            palette.Show();
            options.ShowModal();
            confirm.ShowModal();

            confirm.DialogResult = DialogResult.OK;
            Assert.True(options.IsEnabled);
            // The palette was disabled by the outer modal, so closing the inner one alone must not
            // re-enable it.
            Assert.False(palette.IsEnabled);

            options.DialogResult = DialogResult.OK;
            Assert.True(palette.IsEnabled);
        }

        [Fact]
        public void ARefusedEscapeKeepsTheModalWindowAndItsResult()
        {
            var page = new Page();
            Window modal = Make("Modal");
            // Every close attempt is refused through the `Closing` event.
            modal.Closing += (s, e) => e.Cancel = true;
            modal.ShowModal();

            PluginHost.KeyDown(Key.Escape);

            Assert.True(modal.IsOpen);
            Assert.True(modal.IsModal);
            // Escape still sets `DialogResult` to `Cancel` even though the close was refused and
            // the window stays modal.
            Assert.Equal(DialogResult.Cancel, modal.DialogResult);
            Assert.False(page.Site.IsEnabled);
        }

        [Fact]
        public void CloseFadesOutAndActivatesThePreviouslyActiveWindow()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window earlier = Make("Earlier"), previous = Make("Previous"), later = Make("Later"), window = Make("Window");
            earlier.Show(host);
            previous.Show(host);
            later.Show(host);
            // Activating `previous` by a press makes it the window to return to, rather than
            // `later`, which was shown after it.
            PluginHost.Click(Page.Center(Page.Part<Splitter>(previous, "MoveSplitter")));
            window.Show(host);
            Assert.True(window.IsActive);

            Assert.True(window.Close());

            Assert.False(window.IsOpen);
            Assert.True(previous.IsActive);
            Assert.False(earlier.IsActive || later.IsActive);
            // During the fade-out the closed window stays in the visual tree; after 250 ms of
            // simulated time it is removed.
            Assert.Same(host, VisualTreeHelper.GetParent(window));
            PluginHost.Advance(250);
            Assert.Null(VisualTreeHelper.GetParent(window));

            window.Show(host);
            // Showing again after the fade must reset opacity and scale to full, or the window
            // would reappear faded or shrunk.
            Assert.Equal(1.0, window.Opacity);
            Assert.Equal(1.0, ((ScaleTransform)window.RenderTransform).ScaleX);
        }

        [Fact]
        public void CloseCanBeCancelledAndNeedsAHost()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window window = Make("A");
            window.Show(host);
            window.Closing += (s, e) => e.Cancel = true;

            // `Close` returns false when a `Closing` handler cancels, and no fade or removal
            // follows.
            Assert.False(window.Close());
            Assert.True(window.IsOpen);
            PluginHost.Advance(250);
            Assert.Same(host, VisualTreeHelper.GetParent(window));

            // Closing a window that was never shown throws.
            Assert.Throws<InvalidOperationException>(() => Make("B").Close());
        }

        [Fact]
        public void DraggingTheTitleMovesAndTheEdgesResize()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window window = Make("A");
            window.Show(host);
            WindowHost.SetRestoredSize(window, new Size(300, 200));
            Point start = Page.TopLeft(window);

            // Dragging the move splitter shifts the position by the drag delta: 120 right and 80
            // down.
            Page.Drag(Page.Part<Splitter>(window, "MoveSplitter"), 120, 80);
            Assert.Equal(start.X + 120, WindowHost.GetX(window));
            Assert.Equal(start.Y + 80, WindowHost.GetY(window));
            Assert.Equal(new Point(start.X + 120, start.Y + 80), Page.TopLeft(window));

            Page.Drag(Page.Part<Splitter>(window, "RightEdgeSplitter"), 50, 0);
            Assert.Equal(new Size(350, 200), WindowHost.GetRestoredSize(window));
            // Dragging the bottom edge up by 400 would give 200 - 400 = -200, but the height stops
            // at 100.
            Page.Drag(Page.Part<Splitter>(window, "BottomEdgeSplitter"), 0, -400);
            Assert.Equal(new Size(350, 100), WindowHost.GetRestoredSize(window));
            // A left-edge drag of 30 shrinks the width from 350 to 320 and moves X by 30, so X
            // ends at the earlier start.X + 120 plus 30.
            Page.Drag(Page.Part<Splitter>(window, "LeftEdgeSplitter"), 30, 0);
            Assert.Equal(new Size(320, 100), WindowHost.GetRestoredSize(window));
            Assert.Equal(start.X + 150, WindowHost.GetX(window));
        }

        [Fact]
        public void TheButtonsAndADoubleClickChangeTheWindowState()
        {
            var page = new Page();
            WindowHost host = Host(page);
            Window window = Make("A");
            window.Show(host);

            Page.Click(Page.Part<Button>(window, "MaximizeButton"));
            Assert.Equal(WindowState.Maximized, window.WindowState);
            // Maximized, the window fills the whole 1000 by 700 host area.
            Assert.Equal(new Rect(0, 0, 1000, 700), Page.Bounds(window));
            Page.Click(Page.Part<Button>(window, "MaximizeButton"));
            Assert.Equal(WindowState.Restored, window.WindowState);

            Page.Click(Page.Part<Button>(window, "MinimizeButton"));
            Assert.Equal(WindowState.Minimized, window.WindowState);
            Page.Click(Page.Part<Button>(window, "MinimizeButton"));
            Assert.Equal(WindowState.Restored, window.WindowState);

            Point title = Page.Center(Page.Part<Splitter>(window, "MoveSplitter"));
            // Two clicks at the same point count as a double-click on the title, which maximizes
            // the restored window.
            PluginHost.Click(title);
            PluginHost.Click(title);
            Assert.Equal(WindowState.Maximized, window.WindowState);
        }

        /// <summary>
        /// Adds a new host to the page root and runs a layout pass so positions and bounds can be
        /// measured right away.
        /// </summary>
        private static WindowHost Host(Page page)
        {
            var host = new WindowHost();
            page.Root.Children.Add(host);
            PluginHost.UpdateLayout();
            return host;
        }

        /// <summary>
        /// Creates a window whose title and button content carry the same text, so tests can tell
        /// windows apart.
        /// </summary>
        private static Window Make(string title)
        {
            return new Window(title, new Button { Content = title });
        }
    }
}

/*
 * Tests how tool window groups are unpinned into a tray on their dock side and shown in a popup
 * host. Each test builds a Page, then drives it through PluginHost's simulated pointer, keyboard
 * and clock. PluginHost.Advance moves time forward, so hover delays, tray polls and show/hide
 * animations can be checked at exact moments. The asserted bounds show a site 1000 wide and 700
 * tall. Three helpers support the tests: LeftPopup finds the left popup host, Hover points at a
 * tab's text, and Ancestor walks up the visual tree.
 */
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
    /// <summary>
    /// Times passed to PluginHost.Advance are milliseconds of the simulated clock, matching the
    /// 150-ms hover delay and 200-ms polls asserted below.
    /// </summary>
    public class AutoHideTests
    {
        [Fact]
        public void ThePinButtonUnpinsTheGroupIntoTheTrayOfItsSide()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;
            UIElement content = page.Site.DocumentContainer;
            Rect pinned = Page.Bounds(content);

            Page.Click(Page.Part<Button>(group, "PinButton"));

            Assert.False(group.IsPinned);
            Assert.True(group.IsCollapsed);
            WindowTab tabA = Page.TabOf(a), tabB = Page.TabOf(b);
            Assert.IsType<ToolWindowTab>(tabA);
            Assert.IsType<PopupWindowArea>(VisualTreeHelper.GetParent(tabA));
            // Both tabs share one PopupWindowArea, so the whole group goes into a single area of
            // the tray, not one area per window.
            Assert.Same(VisualTreeHelper.GetParent(tabA), VisualTreeHelper.GetParent(tabB));
            Rect tray = Page.Bounds(Ancestor<UnpinnedTray>(tabA));
            // On the left side the tray starts at the origin and spans the full 700-pixel height;
            // only its width is left to the template.
            Assert.Equal(new Rect(0, 0, tray.Width, 700), tray);
            // The tray stacks the group's tabs vertically, with B's tab below A's.
            Assert.True(Page.Bounds(tabB).Top >= Page.Bounds(tabA).Bottom);
            // The pane is gone: the content reaches from the tray to the right edge.
            Assert.Equal(new Rect(tray.Right, 0, 1000 - tray.Right, 700), Page.Bounds(content));

            // The group shows in the popup for a moment and is animated out.
            PopupWindowHost host = Ancestor<PopupWindowHost>(group);
            Assert.Equal(Visibility.Visible, host.Visibility);
            // After 400 ms the hide animation has ended, so the host collapses and releases the
            // group.
            PluginHost.Advance(400);
            Assert.Equal(Visibility.Collapsed, host.Visibility);
            Assert.Null(host.WindowGroup);

            // Pinning one window pins its whole group: the group expands and the tab moves back
            // into the group's own WindowTabPanel.
            a.IsPinned = true;

            Assert.False(group.IsCollapsed);
            Assert.Same(Page.Part<WindowTabPanel>(group, "WindowTabPanel"), VisualTreeHelper.GetParent(Page.TabOf(a)));
            Assert.Equal(pinned, Page.Bounds(content));

            // A group split in beside the unpinned one shows; once it closes, the group below
            // takes the whole height again.
            ToolWindow below = page.Window("Below"), left = page.Window("L");
            below.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Bottom);
            a.IsPinned = false;
            // The group below A is still pinned, so the new group can open in the left pane next
            // to the tray.
            left.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Left);
            // The new group's left edge sits at tray.Right because the tray takes the site's left
            // edge.
            Assert.Equal(tray.Right, Page.Bounds(left.WindowGroup).Left);
            left.Close();
            // Below reaching Top 0 shows that the unpinned group above it takes no height once the
            // group beside it is gone.
            Assert.Equal(0, Page.Bounds(below.WindowGroup).Top);
        }

        [Fact]
        public void ThePinButtonOfTheGroupInThePopupPinsItBack()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Right);
            WindowGroup group = a.WindowGroup;
            // Unpinning through the group property works the same way as through a window's
            // IsPinned.
            group.IsPinned = false;
            Hover(Page.TabOf(a));
            // 500 ms lets the 150-ms hover delay pass and the popup show the group before its pin
            // button is clicked.
            PluginHost.Advance(500);
            PopupWindowHost host = Ancestor<PopupWindowHost>(group);

            Page.Click(Page.Part<Button>(group, "PinButton"));

            Assert.True(a.IsPinned);
            Assert.False(group.IsCollapsed);
            Assert.Equal(Visibility.Collapsed, host.Visibility);
            // Pinned back on the right, the group fills its 200-pixel pane against the right edge
            // at x 800.
            Assert.Equal(new Rect(800, 0, 200, 700), Page.Bounds(group));
        }

        [Fact]
        public void HoveringATrayTabShowsItsWindowUntilThePointerLeaves()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            a.IsPinned = false;
            PopupWindowHost host = LeftPopup(page);
            WindowTab tab = Page.TabOf(a);

            Hover(tab);
            // The show delay is exactly 150 ms: at 149 the host is still collapsed, and one more
            // millisecond shows it.
            PluginHost.Advance(149);
            Assert.Equal(Visibility.Collapsed, host.Visibility);
            PluginHost.Advance(1);

            Assert.Equal(Visibility.Visible, host.Visibility);
            Assert.Same(a.WindowGroup, host.WindowGroup);
            Assert.Same(a, a.WindowGroup.SelectedWindow);
            PluginHost.Advance(400);
            Rect tray = Page.Bounds(Ancestor<UnpinnedTray>(tab));
            // Without a PopupSize set, the popup is 225 wide and opens against the tray's right
            // edge.
            Assert.Equal(new Rect(tray.Right, 0, 225, 700), Page.Bounds(host));

            // The tray polls every 200 ms; the next poll starts the 200-ms hide animation.
            PluginHost.MouseMove(new Point(600, 300));
            PluginHost.Advance(200);
            Assert.Equal(Visibility.Visible, host.Visibility);
            // The poll at 200 ms starts the 200-ms hide, so 250 ms more is past its end.
            PluginHost.Advance(250);
            Assert.Equal(Visibility.Collapsed, host.Visibility);
            Assert.Null(host.WindowGroup);
        }

        [Fact]
        public void PressingATrayTabShowsAndFocusesItsWindowUntilEscape()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            b.PopupSize = 300;
            a.IsPinned = false;
            PopupWindowHost host = LeftPopup(page);

            // The click lands on the TextBlock because the tab's centre may be its close button.
            Page.Click(Page.First<TextBlock>(Page.TabOf(a)));
            Assert.Same(a, a.WindowGroup.SelectedWindow);
            Assert.Equal(225, Page.Bounds(host).Width);

            // Another tab of the shown group switches the window and the popup's size.
            Page.Click(Page.First<TextBlock>(Page.TabOf(b)));
            Assert.Same(b, host.WindowGroup.SelectedWindow);
            // Pressing a tab, unlike hovering, moves keyboard focus into the window.
            Assert.True(b.IsFocusWithin);
            Assert.Equal(300, Page.Bounds(host).Width);

            // Focus inside keeps the popup open after the pointer has left.
            PluginHost.MouseMove(new Point(600, 300));
            // 1000 ms covers several polls; none hides the popup while focus is inside it.
            PluginHost.Advance(1000);
            Assert.Equal(Visibility.Visible, host.Visibility);

            PluginHost.KeyDown(Key.Escape);
            // Escape starts the hide, and 400 ms lets it finish.
            PluginHost.Advance(400);
            Assert.Equal(Visibility.Collapsed, host.Visibility);
        }

        [Fact]
        public void HoveringAnotherGroupsTabReplacesTheShownGroup()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenBeside(WindowOpenMethod.OpenSelect, a, DockSide.Bottom);
            a.IsPinned = false;
            b.IsPinned = false;
            PopupWindowHost host = LeftPopup(page);
            Hover(Page.TabOf(a));
            // 150 ms starts A's show, so the next hover arrives during the slide-in.
            PluginHost.Advance(150);

            // Asked for while A still slides in: the request waits for the animation.
            Hover(Page.TabOf(b));
            // 550 ms covers the end of A's animation and the delayed switch to B's group.
            PluginHost.Advance(550);

            Assert.Same(b.WindowGroup, host.WindowGroup);
            Assert.Equal(Visibility.Visible, host.Visibility);
            // The replaced group is taken out of the visual tree and not left in the host.
            Assert.Null(VisualTreeHelper.GetParent(a.WindowGroup));
        }

        [Fact]
        public void AnimationTypeNoneShowsAndHidesAtOnceAndSlideMovesThePopupIn()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            a.IsPinned = false;
            PopupWindowHost host = LeftPopup(page);
            WindowTab tab = Page.TabOf(a);
            double trayRight = Page.Bounds(Ancestor<UnpinnedTray>(tab)).Right;
            // With None, the popup appears at its final position once the 150-ms delay has passed.
            page.Site.AnimationType = PopupAnimationType.None;

            Hover(tab);
            PluginHost.Advance(150);
            Assert.Equal(trayRight, Page.Bounds(host).Left);
            PluginHost.MouseMove(new Point(600, 300));
            PluginHost.Advance(200);
            Assert.Equal(Visibility.Collapsed, host.Visibility);

            page.Site.AnimationType = PopupAnimationType.Slide;
            Hover(tab);
            PluginHost.Advance(150);
            // With Slide, the popup starts one popup width (225) to the left of the tray edge and
            // moves to trayRight over 400 ms.
            Assert.Equal(trayRight - 225, Page.Bounds(host).Left);
            PluginHost.Advance(400);
            Assert.Equal(trayRight, Page.Bounds(host).Left);
        }

        [Fact]
        public void DraggingThePopupSplitterResizesThePopupWithinTheSite()
        {
            var page = new Page();
            // Setting None first means the popup is already in place after 150 ms, so the
            // splitter's centre is final when the drag starts.
            page.Site.AnimationType = PopupAnimationType.None;
            ToolWindow a = page.Docked("A", DockSide.Left);
            a.IsPinned = false;
            PopupWindowHost host = LeftPopup(page);
            Hover(Page.TabOf(a));
            PluginHost.Advance(150);
            Point start = Page.Center(Page.Part<Splitter>(host, "Splitter"));

            PluginHost.MouseDown(start);
            PluginHost.MouseMove(new Point(start.X + 100, start.Y));
            // A 100-pixel drag from the 225 default gives 225 + 100 = 325, written to the window's
            // PopupSize and shown as the host width.
            Assert.Equal(325, a.PopupSize);
            Assert.Equal(325, Page.Bounds(host).Width);
            PluginHost.MouseMove(new Point(start.X - 400, start.Y));
            // 225 − 400 would be −175, but the size is held at a minimum of 15.
            Assert.Equal(15, a.PopupSize);
            // Growing stops 15 pixels before the far edge of the site.
            PluginHost.MouseMove(new Point(start.X + 2000, start.Y));
            // A 2000-pixel drag is clamped so the right edge stops at 985, which is 1000 − 15.
            Assert.Equal(985, Page.Bounds(host).Right);
            // Releasing the button ends the drag, so the splitter does not keep capturing the
            // pointer.
            PluginHost.MouseUp(new Point(start.X + 2000, start.Y));
        }

        [Fact]
        public void ATrayTabHoveredWhileItsPopupHidesShowsItAgain()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            a.IsPinned = false;
            PopupWindowHost host = LeftPopup(page);
            WindowTab tab = Page.TabOf(a);
            Hover(tab);
            // The show happens at 150 ms, so polls fall at 350 and 550 on the overall clock.
            PluginHost.Advance(150 + 350);

            // Polls come 200, 400, ... ms after the show: the one at 400 starts hiding, until 600.
            PluginHost.MouseMove(new Point(600, 300));
            // At 560 ms overall, the poll at 550 has started fading the popup, but the 200-ms hide
            // has not ended.
            PluginHost.Advance(60);
            Assert.Equal(Visibility.Visible, host.Visibility);
            Assert.True(host.Opacity < 1);
            // Hovering the tab again during the fade shows the same group again instead of letting
            // the hide finish.
            Hover(tab);
            PluginHost.Advance(800);

            Assert.Equal(Visibility.Visible, host.Visibility);
            Assert.Same(a.WindowGroup, host.WindowGroup);
        }

        [Fact]
        public void ClosingTheWindowShownInThePopupHidesThePopupAtOnce()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Window("B");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            a.IsPinned = false;
            // Opening an unpinned window shows its group in the popup without any hover.
            a.Open();
            PluginHost.Advance(500);
            PopupWindowHost host = LeftPopup(page);
            Assert.Same(a.WindowGroup, host.WindowGroup);

            a.Close();

            // No Advance comes before this check, so the hide on close happens immediately rather
            // than animated.
            Assert.Equal(Visibility.Collapsed, host.Visibility);
            // B is left in a group that is still unpinned and collapsed, so closing A does not pin
            // the group back.
            Assert.True(b.WindowGroup.IsCollapsed);
        }

        /// <summary>
        /// The popup host of the left side: the first one in the site's panel.
        /// </summary>
        private static PopupWindowHost LeftPopup(Page page)
        {
            // Layout is updated first so that the search sees the site's current visual tree.
            PluginHost.UpdateLayout();
            return Page.First<PopupWindowHost>(page.Site);
        }

        /// <summary>
        /// Moves the pointer onto the tab's text (its centre may be its close button).
        /// </summary>
        private static void Hover(UIElement tab)
        {
            PluginHost.MouseMove(Page.Center(Page.First<TextBlock>(tab)));
        }

        /// <summary>
        /// The search starts at the element's parent, so the element itself never matches; it
        /// returns null when no ancestor has type T.
        /// </summary>
        private static T Ancestor<T>(DependencyObject element) where T : class
        {
            for (DependencyObject e = VisualTreeHelper.GetParent(element); e != null; e = VisualTreeHelper.GetParent(e))
                if (e is T found)
                    return found;
            return null;
        }
    }
}

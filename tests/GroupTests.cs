/*
 * Exercises the tabbed window group through simulated input on a fresh Page. Each test docks or
 * opens tool windows into a group, then clicks tabs, list items or buttons, or sends keys through
 * PluginHost. It then checks the group's selected window, keyboard focus, template parts, visual
 * states and the events the DockSite raises. Each test first constructs a Page, which clears the
 * default WindowHost and starts the plug-in host at 1000x700, so no test relies on windows, layout
 * or selection left by an earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

namespace VALRELIO.Workflow.Designer.Tests
{
    public class GroupTests
    {
        [Fact]
        public void PressingATabSelectsItsWindowAndShowsIt()
        {
            var page = new Page();
            // Docked opens A with OpenSelectActivate and runs a layout pass, so A's group exists
            // and is laid out before any other window joins it.
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow b = page.Window("B");
            // OpenWith puts B into A's group, and OpenSelect makes B the selected window; starting
            // from B means the later click on A's tab produces a visible change.
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;
            Assert.Same(b, group.SelectedWindow);

            WindowTab tab = Page.TabOf(a);
            // The click lands on the centre of the tab's first TextBlock, its title text, so the
            // press reaches the tab through its content as a pointer on the title would.
            Page.Click(Page.First<TextBlock>(tab));

            Assert.Same(a, group.SelectedWindow);
            // The group's ContentPresenter part must now hold A itself, so selecting a tab swaps
            // the shown window and not only the tab highlight.
            Assert.Same(a, Page.Part<ContentPresenter>(group, "ContentPresenter").Content);
            Assert.True(tab.IsSelected);
            Assert.False(Page.TabOf(b).IsSelected);
            Assert.True(WindowGroup.GetIsSelected(a));
            // A's content is a Button, so selecting by tab also moves keyboard focus inside A.
            Assert.True(a.IsFocusWithin);
        }

        [Fact]
        public void CtrlPageDownAndPageUpMoveTheSelectionAndStopAtTheEnds()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow b = page.Window("B"), c = page.Window("C");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            c.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;
            // The click selects A and puts focus inside the group, so the key presses below start
            // from the first of A, B, C.
            Page.Click(Page.First<TextBlock>(Page.TabOf(a)));

            var seen = new List<ToolWindow>();
            for (int i = 0; i < 3; i++)
            {
                PluginHost.KeyDown(Key.PageDown, ModifierKeys.Control);
                seen.Add(group.SelectedWindow);
            }
            // From A, three PageDown presses give B, C and then C again: at the last window the
            // selection stays put rather than wrapping to A.
            Assert.Equal(new[] { b, c, c }, seen);
            // Focus follows the keyboard selection and ends inside C.
            Assert.True(c.IsFocusWithin);

            seen.Clear();
            for (int i = 0; i < 3; i++)
            {
                PluginHost.KeyDown(Key.PageUp, ModifierKeys.Control);
                seen.Add(group.SelectedWindow);
            }
            // Going back from C gives B, A and A, so the first window is a stop in the same way.
            Assert.Equal(new[] { b, a, a }, seen);

            // Without Ctrl the keys are not for the group.
            PluginHost.KeyDown(Key.PageDown);
            // A plain PageDown would have moved the selection to B if the group handled it; it
            // stays A.
            Assert.Same(a, group.SelectedWindow);
        }

        [Fact]
        public void TheWindowsListActivatesTheChosenWindowAndCloses()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow b = page.Window("B"), c = page.Window("C");
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            c.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowGroup group = a.WindowGroup;
            Button button = Page.Part<Button>(group, "WindowsButton");
            var popup = Page.Part<Popup>(group, "WindowsPopup");
            // The ListBox is looked up under popup.Child rather than under the group, because the
            // popup's content is searched separately from the group's template.
            var list = Page.Part<ListBox>(popup.Child, "WindowsListBox");

            Page.Click(button);
            Assert.True(popup.IsOpen);
            // Items come in group order, A, B, C, by their ToString; index 2 is C, the window
            // selected last by OpenWith.
            Assert.Equal(new[] { "A", "B", "C" }, list.Items.Select(item => item.ToString()));
            Assert.Equal(2, list.SelectedIndex);
            // Opening the list hands keyboard focus to the ListBox, so the arrow and Enter keys
            // below act on it.
            Assert.Same(list, FocusManager.GetFocusedElement());

            PluginHost.KeyDown(Key.Up);
            // Up moves the list from C at index 2 to B at index 1; Enter commits that choice,
            // closing the popup and selecting and focusing B.
            PluginHost.KeyDown(Key.Enter);
            Assert.False(popup.IsOpen);
            Assert.Same(b, group.SelectedWindow);
            Assert.True(b.IsFocusWithin);

            Page.Click(button);
            // A mouse choice needs no Enter: clicking the first item, A, closes the list and
            // selects A at once.
            Page.Click(Page.First<ListBoxItem>(list));
            Assert.False(popup.IsOpen);
            Assert.Same(a, group.SelectedWindow);

            // Focus leaving the list closes it and activates nothing.
            Page.Click(button);
            // A's own Button content lies outside the popup, so clicking it takes focus away from
            // the list.
            Page.Click((UIElement)a.Content);
            Assert.False(popup.IsOpen);
            Assert.Same(a, group.SelectedWindow);
        }

        [Fact]
        public void TheOptionsButtonShowsOnlyWhenAskedAndReportsTheSelectedWindow()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            WindowGroup group = a.WindowGroup;
            Button options = Page.Part<Button>(group, "OptionsButton");
            // The options button starts collapsed; the site's ShowWindowOptionsButton switch
            // decides its visibility.
            Assert.Equal(Visibility.Collapsed, options.Visibility);
            var raised = new List<ShowWindowOptionsEventArgs>();
            page.Site.ShowWindowOptions += (s, e) => raised.Add(e);

            page.Site.ShowWindowOptionsButton = true;
            Assert.Equal(Visibility.Visible, options.Visibility);
            ToolWindow later = page.Docked("Later", DockSide.Left);
            // The switch reaches groups created after it was set as well, as the new Left pane
            // shows.
            Assert.Equal(Visibility.Visible, Page.Part<Button>(later.WindowGroup, "OptionsButton").Visibility);

            Page.Click(options);

            // One click raises ShowWindowOptions exactly once, with the selected window A and the
            // group itself as placement target.
            ShowWindowOptionsEventArgs args = Assert.Single(raised);
            Assert.Same(a, args.Window);
            Assert.Same(group, args.PlacementTarget);
            Rect button = Page.Bounds(options), bounds = Page.Bounds(group);
            // The placement rectangle is the button's offset inside the group with a fixed 16 by
            // 16 size; a button at (980, 500) in a group at (0, 480) would give (980, 20, 16, 16).
            Assert.Equal(new Rect(button.X - bounds.X, button.Y - bounds.Y, 16, 16), args.PlacementRectangle);

            page.Site.ShowWindowOptionsButton = false;
            Assert.Equal(Visibility.Collapsed, options.Visibility);
        }

        [Fact]
        public void ADocumentGroupOffersItsListAndOptionsButtonsAtItsTabStrip()
        {
            var page = new Page();
            // The switch is set before the documents open, so the document group is created with
            // it already on.
            page.Site.ShowWindowOptionsButton = true;
            ToolWindow one = page.Window("Chapter 1"), two = page.Window("Chapter 2");
            one.Document(WindowOpenMethod.OpenSelect);
            two.Document(WindowOpenMethod.OpenSelect);
            WindowGroup group = two.WindowGroup;
            // Both windows opened with Document land in the same group.
            Assert.Same(group, one.WindowGroup);
            var raised = new List<ShowWindowOptionsEventArgs>();
            page.Site.ShowWindowOptions += (s, e) => raised.Add(e);
            Rect strip = Page.Bounds(Page.Part<Grid>(group, "TabStrip"));
            // The document group's TitlebarHost has zero height, so the list and options buttons
            // cannot sit in a titlebar; the checks below find them inside the TabStrip bounds.
            Assert.Equal(0, Page.Bounds(Page.Part<Border>(group, "TitlebarHost")).Height);

            Button windows = Page.Part<Button>(group, "WindowsButton");
            Assert.True(strip.Contains(Page.Center(windows)));
            Page.Click(windows);
            var popup = Page.Part<Popup>(group, "WindowsPopup");
            Assert.True(popup.IsOpen);
            // The item is found by its content text, not by its position in the list.
            Page.Click(Page.Descendants(popup.Child).OfType<ListBoxItem>().Single(item => item.Content.ToString() == "Chapter 1"));
            Assert.False(popup.IsOpen);
            Assert.Same(one, group.SelectedWindow);

            Button options = Page.Part<Button>(group, "OptionsButton");
            Assert.True(strip.Contains(Page.Center(options)));
            Page.Click(options);
            // After Chapter 1 is chosen from the list, the options event reports it as the
            // selected window.
            Assert.Same(one, Assert.Single(raised).Window);
        }

        [Fact]
        public void FocusMarksAWindowAndItsGroupAndMakesItTheLastActiveOneUntilItCloses()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Left);
            ToolWindow b = page.Docked("B", DockSide.Right);
            ToolWindow d = page.Window("D");
            d.Document(WindowOpenMethod.OpenSelect);
            // A and B were docked with OpenSelectActivate, D only opened with OpenSelect, so the
            // last active window is still B.
            Assert.Same(b, page.Site.LastActiveWindow);
            var seen = new List<ToolWindow>();
            // The handler records LastActiveWindow at every change, so the list shows the order in
            // which changes happened.
            page.Site.LastActiveWindowChanged += (s, e) => seen.Add(page.Site.LastActiveWindow);

            Page.Click((UIElement)a.Content);
            Assert.True(a.IsFocusWithin);
            Assert.True(a.WindowGroup.IsFocusWithin);
            Assert.False(b.IsFocusWithin);
            Assert.False(b.WindowGroup.IsFocusWithin);
            Assert.Equal("FocusWithin", Page.State(a.WindowGroup, "FocusState"));
            Assert.Equal("FocusWithout", Page.State(b.WindowGroup, "FocusState"));
            // The focused state also shows in colour: the unfocused group's titlebar brush differs
            // from the focused one.
            Assert.NotEqual(((SolidColorBrush)Page.Part<Grid>(b.WindowGroup, "Titlebar").Background).Color, ((SolidColorBrush)Page.Part<Grid>(a.WindowGroup, "Titlebar").Background).Color);

            // Clicking the document tab focuses D and clears the focus marks from A and its group.
            Page.Click(Page.First<TextBlock>(Page.TabOf(d)));
            Assert.True(d.IsFocusWithin);
            Assert.False(a.IsFocusWithin);
            Assert.False(a.WindowGroup.IsFocusWithin);

            d.Close();

            // Changes come in as A on its click, D on the tab click, then A again when D closes,
            // the window active before D.
            Assert.Equal(new[] { a, d, a }, seen);
            Assert.Same(a, page.Site.LastActiveWindow);
        }

        [Fact]
        public void TabsShowTheTextImageAndCloseButtonOfTheirWindow()
        {
            var page = new Page();
            ToolWindow a = page.Docked("A", DockSide.Bottom);
            ToolWindow b = page.Window("B");
            b.Title = "Second";
            b.OpenWith(WindowOpenMethod.OpenSelect, a);
            WindowTab tab = Page.TabOf(b);
            // A window opened into a docked group gets a ToolWindowTab; a document gets a
            // DocumentWindowTab, as the last check shows.
            Assert.IsType<ToolWindowTab>(tab);
            Assert.Equal("Second", Page.First<TextBlock>(tab).Text);
            // With no TabImage the image part stays collapsed, and before AllowClose is changed
            // the close button shows.
            Assert.Equal(Visibility.Collapsed, Page.Part<Image>(tab, "Image").Visibility);
            Assert.Equal(Visibility.Visible, Page.Part<Button>(tab, "CloseButton").Visibility);
            // The group's Title follows its selected window, B.
            Assert.Equal("Second", b.WindowGroup.Title);

            var image = new TestImage();
            b.TabImage = image;
            b.AllowClose = false;
            b.Title = "Renamed";
            // The layout pass lets the tab pick up the changed properties before they are read.
            PluginHost.UpdateLayout();

            Assert.Equal("Renamed", Page.First<TextBlock>(tab).Text);
            Assert.Same(image, Page.Part<Image>(tab, "Image").Source);
            Assert.Equal(Visibility.Visible, Page.Part<Image>(tab, "Image").Visibility);
            Assert.Equal(Visibility.Collapsed, Page.Part<Button>(tab, "CloseButton").Visibility);
            Assert.Equal("Renamed", b.WindowGroup.Title);

            // A TabText of its own no longer follows the title.
            b.TabText = "Tab";
            b.Title = "Third";
            PluginHost.UpdateLayout();
            Assert.Equal("Tab", Page.First<TextBlock>(tab).Text);
            // The group's Title still follows Title, not TabText.
            Assert.Equal("Third", b.WindowGroup.Title);
            // Cleared to null, it follows the title again.
            b.TabText = null;
            PluginHost.UpdateLayout();
            b.Title = "Fourth";
            PluginHost.UpdateLayout();
            Assert.Equal("Fourth", Page.First<TextBlock>(tab).Text);

            ToolWindow doc = page.Window("Doc");
            doc.Document(WindowOpenMethod.OpenSelect);
            Assert.Equal("Doc", Page.First<TextBlock>(Assert.IsType<DocumentWindowTab>(Page.TabOf(doc))).Text);
        }

        /// <summary>
        /// An empty ImageSource subclass, used only to check that the tab's Image shows the same
        /// instance that was set.
        /// </summary>
        private class TestImage : ImageSource
        {
        }
    }
}

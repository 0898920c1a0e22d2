// The host's part of a page that uses the docking controls: it builds the page a Silverlight
// application would, places tool windows through the public API, clicks one button through the
// stand-in host's input and prints the resulting tree.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock;

public static class Program
{
    public static void Main()
    {
        var root = new Grid();
        var site = new DockSite();
        // Windows opened with Document are listed later from the site's DocumentContainer, under
        // "documents".
        site.Items.Add(new DocumentContainer());
        root.Children.Add(site);
        PluginHost.Start(root, 1000, 700);

        var explorer = new ToolWindow(site, "Explorer", new TextBlock { Text = "files" });
        var properties = new ToolWindow(site, "Properties", new TextBlock { Text = "grid" });
        var output = new ToolWindow(site, "Output", new TextBlock { Text = "log" });
        var toolbox = new ToolWindow(site, "Toolbox", new TextBlock { Text = "tools" });
        var find = new ToolWindow(site, "Find", new TextBlock { Text = "results" });
        var start = new ToolWindow(site, "Start Page", new TextBlock { Text = "welcome" });
        var readme = new ToolWindow(site, "Readme", new TextBlock { Text = "notes" });

        // Explorer has to be docked before Properties, because OpenBeside places Properties on the
        // bottom side of Explorer's place.
        explorer.Dock(WindowOpenMethod.OpenSelectActivate, DockSide.Left);
        output.Dock(WindowOpenMethod.OpenSelectActivate, DockSide.Bottom);
        properties.OpenBeside(WindowOpenMethod.OpenSelect, explorer, DockSide.Bottom);
        start.Document(WindowOpenMethod.OpenSelectActivate);
        readme.Document(WindowOpenMethod.OpenSelect);
        find.Float(WindowOpenMethod.OpenSelectActivate);
        // Toolbox is docked on the right first and then unpinned, so it is reported in the Right
        // tray, with the side taken from LastFixedDockSide.
        toolbox.Dock(WindowOpenMethod.OpenSelectActivate, DockSide.Right);
        toolbox.IsPinned = false;

        // A click on the close button of the Output group, through the host's mouse, once the host
        // has laid out the page.
        PluginHost.UpdateLayout();
        // If the group's visual tree holds no element named CloseButton, this returns null and the
        // next line throws.
        var closeButton = FindPart(output.WindowGroup, "CloseButton");
        // TransformToVisual(null) gives root coordinates, so the click lands on the button's
        // centre; a 16x16 button at (900, 500) is clicked at (908, 508).
        PluginHost.Click(closeButton.TransformToVisual(null).Transform(new Point(closeButton.ActualWidth / 2, closeButton.ActualHeight / 2)));
        PluginHost.Advance(500);

        Console.WriteLine("DockSite " + site.ActualWidth + "x" + site.ActualHeight);
        foreach (DockedSplitContainer container in site.Items.OfType<DockedSplitContainer>())
        {
            // A container whose ActualWidth is 0 after layout is printed as hidden.
            Console.WriteLine("  docked " + container.Dock + ", size " + container.ContentSize + (container.ActualWidth > 0 ? "" : ", hidden"));
            Print(container, "    ");
        }
        Console.WriteLine("  documents");
        Print(site.DocumentContainer, "    ");
        foreach (ToolWindow window in site.GetAllWindows(DockSituation.Floating))
            Console.WriteLine("  floating \"" + window.Title + "\" at " + window.FloatingLocation + ", size " + window.FloatingSize);
        foreach (ToolWindow window in site.GetAllWindows().Where(w => !w.IsPinned))
            Console.WriteLine("  in the " + window.Metadata.LastFixedDockSide + " tray: \"" + window.Title + "\"");
        foreach (ToolWindow window in site.GetAllWindows())
            Console.WriteLine("  \"" + window.Title + "\": " + window.DockSituation);
    }

    /// <summary>
    /// Walks the container depth-first and prints each group at one more indent level per nesting;
    /// every item that is not a WindowGroup is cast to SplitContainer.
    /// </summary>
    private static void Print(SplitContainer container, string indent)
    {
        foreach (object item in container.Items)
        {
            var group = item as WindowGroup;
            if (group != null)
                Console.WriteLine(indent + "group " + (group.IsCollapsed ? "(unpinned)" : group.ActualWidth + "x" + group.ActualHeight) + ": " + string.Join(", ", group.Windows.Select(w => w.Title)));
            else
            {
                Console.WriteLine(indent + "split");
                Print((SplitContainer)item, indent + "  ");
            }
        }
    }

    /// <summary>
    /// Returns the first FrameworkElement with the name in depth-first visual order, not checking
    /// the element itself, or null when there is none.
    /// </summary>
    private static FrameworkElement FindPart(DependencyObject element, string name)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
        {
            var child = VisualTreeHelper.GetChild(element, i);
            // A matching child is returned before its own children are searched.
            var found = (child as FrameworkElement)?.Name == name ? (FrameworkElement)child : FindPart(child, name);
            if (found != null)
                return found;
        }
        return null;
    }
}

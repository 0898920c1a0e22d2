using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.Primitives;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Workflow.Designer.Tests
{
    /// <summary>
    /// The page a host builds: a root Grid holding a DockSite, whose content is a
    /// DocumentContainer unless asked otherwise, on a 1000x700 plug-in.
    /// </summary>
    internal class Page
    {
        public readonly Grid Root = new Grid();
        public readonly DockSite Site = new DockSite();

        public Page(bool documents = true)
        {
            // The default WindowHost belongs to the root grid of the page that made it.
            WindowHost.defaultWindowHost = null;
            if (documents)
                Site.Items.Add(new DocumentContainer());
            Root.Children.Add(Site);
            PluginHost.Start(Root, 1000, 700);
        }

        /// <summary>
        /// A tool window of this site whose content is a button, so that it can take focus.
        /// </summary>
        public ToolWindow Window(string title)
        {
            return new ToolWindow(Site, title, new Button { Content = title });
        }

        public ToolWindow Docked(string title, DockSide side)
        {
            ToolWindow window = Window(title);
            window.Dock(WindowOpenMethod.OpenSelectActivate, side);
            PluginHost.UpdateLayout();
            return window;
        }

        /// <summary>
        /// The elements below the element in the visual tree, depth first.
        /// </summary>
        public static IEnumerable<DependencyObject> Descendants(DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                foreach (DependencyObject descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// The named template part inside the element.
        /// </summary>
        public static T Part<T>(DependencyObject element, string name) where T : FrameworkElement
        {
            return Descendants(element).OfType<T>().FirstOrDefault(e => e.Name == name);
        }

        public static T First<T>(DependencyObject element) where T : UIElement
        {
            return Descendants(element).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The tab that shows the window, wherever it is on the page.
        /// </summary>
        public static WindowTab TabOf(ToolWindow window)
        {
            PluginHost.UpdateLayout();
            return Descendants(Application.Current.RootVisual).OfType<WindowTab>().FirstOrDefault(t => t.Window == window);
        }

        /// <summary>
        /// The element's bounds in root coordinates, after a layout pass.
        /// </summary>
        public static Rect Bounds(UIElement element)
        {
            PluginHost.UpdateLayout();
            Point origin = element.TransformToVisual(null).Transform(new Point(0, 0));
            return new Rect(origin, element.RenderSize);
        }

        public static Point TopLeft(UIElement element)
        {
            Rect bounds = Bounds(element);
            return new Point(bounds.X, bounds.Y);
        }

        public static Point Center(UIElement element)
        {
            Rect bounds = Bounds(element);
            return new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }

        /// <summary>
        /// The name of the control's current state in the named state group of its template.
        /// </summary>
        public static string State(Control control, string group)
        {
            var root = (FrameworkElement)VisualTreeHelper.GetChild(control, 0);
            return VisualStateManager.GetVisualStateGroups(root).Cast<VisualStateGroup>().Single(g => g.Name == group).CurrentState.Name;
        }

        public static void Click(UIElement element)
        {
            PluginHost.Click(Center(element));
        }

        /// <summary>
        /// Presses at the element's centre, moves by the offset in steps and releases there.
        /// </summary>
        public static void Drag(UIElement element, double dx, double dy)
        {
            Point start = Center(element);
            PluginHost.MouseDown(start);
            for (int step = 1; step <= 4; step++)
                PluginHost.MouseMove(new Point(start.X + dx * step / 4, start.Y + dy * step / 4));
            PluginHost.MouseUp(new Point(start.X + dx, start.Y + dy));
        }
    }
}

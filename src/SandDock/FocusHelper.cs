namespace VALRELIO.Workflow.Designer.SandDock
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Finds where keyboard focus is and which controls can take it.
    /// </summary>
    internal static class FocusHelper
    {
        /// <summary>
        /// Tells whether the focused element is the element itself or inside it. Visual parents
        /// are followed, and logical ones where there is no visual parent, so focus inside a
        /// popup counts for the element that holds the popup.
        /// </summary>
        internal static bool HasFocusWithin(UIElement element)
        {
            for (UIElement current = FocusManager.GetFocusedElement() as UIElement; current != null; current = Window.GetParentElement(current))
            {
                if (current == element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first control inside the element, in visual order, that can take focus,
        /// or null. The element itself is not considered.
        /// </summary>
        internal static Control FindFocusableControl(UIElement element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                UIElement child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null && child.Visibility == Visibility.Visible)
                {
                    Control control = IsFocusable(child) ? (Control)child : FindFocusableControl(child);
                    if (control != null)
                    {
                        return control;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the last control inside the element, in visual order, that can take focus, or
        /// null.
        /// </summary>
        internal static Control GetLastFocusableChild(this UIElement element)
        {
            for (int i = VisualTreeHelper.GetChildrenCount(element) - 1; i >= 0; i--)
            {
                UIElement child = VisualTreeHelper.GetChild(element, i) as UIElement;
                if (child != null && child.Visibility == Visibility.Visible)
                {
                    Control control = child.GetLastFocusableChild();
                    if (control == null && IsFocusable(child))
                    {
                        control = (Control)child;
                    }
                    if (control != null)
                    {
                        return control;
                    }
                }
            }
            return null;
        }

        private static bool IsFocusable(UIElement element)
        {
            Control control = element as Control;
            return control != null && control.IsTabStop && control.IsEnabled;
        }
    }
}

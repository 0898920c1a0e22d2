/*
 * Finds the application's root Grid, either the root visual itself or the first child of a root
 * UserControl, and lays an element over it spanning every row and column at a given z-order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VALRELIO.Workflow.Designer.Util
{
    /// <summary>
    /// Helper methods for placing elements on the application's root grid.
    /// </summary>
    internal static class RootLayoutHelper
    {
        public static System.Windows.Controls.Grid GetRootGrid()
        {
            System.Windows.Controls.Grid rootGrid = Application.Current.RootVisual as Grid;

            if (rootGrid != null)
            {
                return rootGrid;
            }
            else
            {
                // Designer workaround - the root visual may be a UserControl wrapping the grid.
                UserControl rootVisualUserControl = Application.Current.RootVisual as UserControl;
                // Only the first visual child is checked; any other root, or a UserControl whose
                // first child is not a Grid, yields null.
                if (rootVisualUserControl != null && VisualTreeHelper.GetChildrenCount(rootVisualUserControl) > 0)
                {
                    rootGrid = VisualTreeHelper.GetChild(rootVisualUserControl, 0) as Grid;

                    if (rootGrid != null)
                        return rootGrid;
                }

                return null;
            }
        }

        public static bool AddToRootGrid(FrameworkElement element, int zIndex)
        {
            Grid rootGrid = GetRootGrid();
            if (rootGrid != null)
            {
                // Math.Max keeps the span at least 1: a grid with no column definitions gets span
                // 1, one with three gets 3.
                Grid.SetColumnSpan(element, Math.Max(rootGrid.ColumnDefinitions.Count, 1));
                Grid.SetRowSpan(element, Math.Max(rootGrid.RowDefinitions.Count, 1));

                Canvas.SetZIndex(element, zIndex);

                rootGrid.Children.Add(element);
                // The layout pass runs now so the element is measured and arranged before the
                // caller uses it.
                rootGrid.UpdateLayout();

                return true;
            }
            
            return false;
        }
    }
}

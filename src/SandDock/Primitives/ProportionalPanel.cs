/*
 * Stacks its children along one axis, sizing each either by its own desired size, when its
 * attached WorkingSize is empty, or by a share of the remaining space proportional to its
 * WorkingSize. ComputeTotals sums the fixed lengths and the proportional weights along the current
 * orientation; MeasureOverride and ArrangeOverride both use those totals to split whatever space
 * is left after the fixed children. Setting WorkingSize on a child makes its parent panel measure
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
    public class ProportionalPanel : Panel
    {
        /// <summary>
        /// Defaults to Vertical.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ProportionalPanel), new PropertyMetadata(Orientation.Vertical));
        /// <summary>
        /// Size.Empty marks a child as fixed; any other value is a weight, and only its component
        /// along the orientation is used for the split.
        /// </summary>
        public static readonly DependencyProperty WorkingSizeProperty = DependencyProperty.RegisterAttached("WorkingSize", typeof(Size), typeof(ProportionalPanel), new PropertyMetadata(Size.Empty, new PropertyChangedCallback(ProportionalPanel.OnWorkingSizeChanged)));
        internal static Size DefaultPanelSize = new Size(180.0, 180.0);
        /// <summary>
        /// Lower bound on the arranged length of each proportional child.
        /// </summary>
        internal static double MinimumWorkingSize = 15.0;

        protected override Size ArrangeOverride(Size finalSize)
        {
            double totalStar;
            double totalFixed = 0.0;
            // ComputeTotals reads DesiredSize, so the fixed totals are those from the last measure
            // pass.
            this.ComputeTotals(out totalStar, out totalFixed);
            // Vertical stacks the children top to bottom; Horizontal places them left to right.
            bool vertical = this.Orientation == Orientation.Vertical;
            double availableForStar = (vertical ? finalSize.Height : finalSize.Width) - totalFixed;
            double currentPosition = 0.0;
            foreach (FrameworkElement element in base.Children)
            {
                Size workingSize = GetWorkingSize(element);
                // Example: vertical, final height 300, one fixed child of desired height 60 and
                // proportional children with working heights 100 and 300; 240 is left, giving
                // 100/400*240 = 60 and 300/400*240 = 180.
                double length = workingSize.IsEmpty ? (vertical ? element.DesiredSize.Height : element.DesiredSize.Width) : System.Math.Max(((vertical ? workingSize.Height : workingSize.Width) / totalStar) * availableForStar, MinimumWorkingSize);
                element.Arrange(vertical ? new Rect(0.0, currentPosition, finalSize.Width, length) : new Rect(currentPosition, 0.0, length, finalSize.Height));
                // Positions accumulate, so the 15 minimum can push the children past finalSize
                // when space is short.
                currentPosition += length;
            }
            return finalSize;
        }

        public static Size GetWorkingSize(FrameworkElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            return (Size)element.GetValue(WorkingSizeProperty);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double totalStar;
            double totalFixed;
            double length;
            // With unbounded width the panel asks for the sum of the children's finite WorkingSize
            // widths; Size.Empty has infinite components, so fixed children are skipped here.
            if (availableSize.Width == double.PositiveInfinity)
            {
                availableSize.Width = 0.0;
                foreach (FrameworkElement element in base.Children)
                {
                    length = GetWorkingSize(element).Width;
                    if (!double.IsPositiveInfinity(length) && !double.IsNegativeInfinity(length) && !double.IsNaN(length))
                    {
                        availableSize.Width = availableSize.Width + length;
                    }
                }
            }
            if (availableSize.Height == double.PositiveInfinity)
            {
                availableSize.Height = 0.0;
                foreach (FrameworkElement heightElement in base.Children)
                {
                    length = GetWorkingSize(heightElement).Height;
                    if (!double.IsPositiveInfinity(length) && !double.IsNegativeInfinity(length) && !double.IsNaN(length))
                    {
                        availableSize.Height = availableSize.Height + length;
                    }
                }
            }
            foreach (FrameworkElement fixedElement in base.Children)
            {
                // Fixed children are measured before ComputeTotals so their DesiredSize is current
                // when summed.
                if (GetWorkingSize(fixedElement).IsEmpty)
                {
                    fixedElement.Measure(new Size(4.0, 4.0));
                }
            }
            this.ComputeTotals(out totalStar, out totalFixed);
            bool vertical = this.Orientation == Orientation.Vertical;
            // Clamped at zero so proportional children never get a negative constraint.
            double availableForStar = System.Math.Max((vertical ? availableSize.Height : availableSize.Width) - totalFixed, 0.0);
            foreach (FrameworkElement starElement in base.Children)
            {
                Size workingSize = GetWorkingSize(starElement);
                if (!workingSize.IsEmpty)
                {
                    // Each proportional child gets its share along the axis and the full extent
                    // across it.
                    starElement.Measure(vertical ? new Size(availableSize.Width, (workingSize.Height / totalStar) * availableForStar) : new Size(((workingSize.Width / totalStar) * availableForStar), availableSize.Height));
                }
            }
            // Returns the offered size, or the summed working sizes where the offer was unbounded,
            // so the panel claims all of it.
            return availableSize;
        }

        private static void OnWorkingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)d;
            // Only a direct visual parent that is a ProportionalPanel is invalidated.
            ProportionalPanel panel = VisualTreeHelper.GetParent(element) as ProportionalPanel;
            if (panel != null)
            {
                panel.InvalidateMeasure();
            }
        }

        public static void SetWorkingSize(FrameworkElement element, Size value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            element.SetValue(WorkingSizeProperty, value);
        }

        /// <summary>
        /// Example: vertical, a fixed child of desired height 40 and working sizes (0,100) and
        /// (0,50) give totalFixed 40 and totalStar 150.
        /// </summary>
        private void ComputeTotals(out double totalStar, out double totalFixed)
        {
            totalStar = 0.0;
            totalFixed = 0.0;
            foreach (FrameworkElement element in base.Children)
            {
                Size workingSize = GetWorkingSize(element);
                if (workingSize.IsEmpty)
                {
                    totalFixed += (this.Orientation == Orientation.Vertical) ? element.DesiredSize.Height : element.DesiredSize.Width;
                }
                else
                {
                    totalStar += (this.Orientation == Orientation.Vertical) ? workingSize.Height : workingSize.Width;
                }
            }
        }

        public Orientation Orientation
        {
            get
            {
                return (Orientation)base.GetValue(OrientationProperty);
            }
            set
            {
                base.SetValue(OrientationProperty, value);
            }
        }
    }
}

/*
 * Lays WindowTab children out in a row or a column. When horizontal with unbounded width, or with
 * AllowShrink off, each tab keeps its natural width; otherwise the available length is divided
 * among tabs in proportion to the length of their tab text, counting at least 1 per tab.
 * ArrangeOverride then places each tab at its measured length one after another, spanning the full
 * cross extent. Changing AllowShrink triggers a new measure.
 */
using System.Windows;
using System.Windows.Controls;

namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
    public class WindowTabPanel : Panel
    {
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty AllowShrinkProperty = DependencyProperty.Register("AllowShrink", typeof(bool), typeof(WindowTabPanel), new PropertyMetadata(true, new PropertyChangedCallback(WindowTabPanel.OnAllowShrinkChanged)));
        /// <summary>
        /// Defaults to Horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(WindowTabPanel), new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// Uses DesiredSize from the last measure, so tabs can run past finalSize when their
        /// natural lengths exceed it.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double currentPosition = 0.0;
            foreach (UIElement element in base.Children)
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    double width = element.DesiredSize.Width;
                    element.Arrange(new Rect(currentPosition, 0.0, width, finalSize.Height));
                    currentPosition += width;
                }
                else
                {
                    double height = element.DesiredSize.Height;
                    element.Arrange(new Rect(0.0, currentPosition, finalSize.Width, height));
                    currentPosition += height;
                }
            }
            return new Size(finalSize.Width, finalSize.Height);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double totalLength;
            double maxBreadth;
            // Without AllowShrink, the tabs keep their natural lengths at any size.
            if ((this.Orientation == Orientation.Horizontal) && (double.IsInfinity(availableSize.Width) || !this.AllowShrink))
            {
                totalLength = 0.0;
                maxBreadth = 0.0;
                // Children are cast to WindowTab by the foreach, so any other child type throws
                // InvalidCastException.
                foreach (WindowTab tab in base.Children)
                {
                    tab.Measure(availableSize);
                    totalLength += tab.DesiredSize.Width;
                    maxBreadth = System.Math.Max(maxBreadth, tab.DesiredSize.Height);
                }
                return new Size(totalLength, maxBreadth);
            }
            totalLength = 0.0;
            maxBreadth = 0.0;
            // Each tab counts at least 1, so an empty title still gets a share and the total is
            // never zero when there are tabs.
            int totalWeight = 0;
            foreach (WindowTab weightedTab in base.Children)
            {
                totalWeight += System.Math.Max(this.GetTabText(weightedTab).Length, 1);
            }
            foreach (WindowTab measuredTab in base.Children)
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    // Example: width 280 with tab texts of lengths 6 and 1 gives a total weight of
                    // 7 and constraints of 240 and 40.
                    measuredTab.Measure(new Size(((double)System.Math.Max(this.GetTabText(measuredTab).Length, 1)) / totalWeight * availableSize.Width, availableSize.Height));
                    totalLength += measuredTab.DesiredSize.Width;
                    maxBreadth = System.Math.Max(maxBreadth, measuredTab.DesiredSize.Height);
                    continue;
                }
                // Vertical with AllowShrink off measures at unbounded height so each tab takes its
                // natural height; with it on, each tab gets its text-weighted share of the height.
                measuredTab.Measure(new Size(availableSize.Width, this.AllowShrink ? ((((double)System.Math.Max(this.GetTabText(measuredTab).Length, 1)) / totalWeight) * availableSize.Height) : double.PositiveInfinity));
                totalLength += measuredTab.DesiredSize.Height;
                maxBreadth = System.Math.Max(maxBreadth, measuredTab.DesiredSize.Width);
            }
            // Lengths were summed along the orientation axis, so the vertical result swaps them
            // back into width and height.
            if (this.Orientation == Orientation.Horizontal)
            {
                return new Size(totalLength, maxBreadth);
            }
            return new Size(maxBreadth, totalLength);
        }

        private static void OnAllowShrinkChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((WindowTabPanel)o).InvalidateMeasure();
        }

        /// <summary>
        /// Returns an empty string when the tab has no window or the window's text is null, which
        /// weighs 1 in the split.
        /// </summary>
        private string GetTabText(WindowTab tab)
        {
            if (tab.Window != null)
            {
                return tab.Window.TabText ?? string.Empty;
            }
            return string.Empty;
        }

        public bool AllowShrink
        {
            get
            {
                return (bool)base.GetValue(AllowShrinkProperty);
            }
            set
            {
                base.SetValue(AllowShrinkProperty, value);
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

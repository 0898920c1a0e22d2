/*
 * Draws a docking hint control over a display element inside the dock site's layout root grid.
 * SetPreview maps the element's top-left corner into grid coordinates and keeps it as
 * DisplayOffset. It then places the hint there, inset by the margin from GetMargin, and adds it to
 * the grid. RemoveFromTree takes it back out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    public abstract class DockingHintBase : Control
    {
        private Point _displayOffset;
        private DockSite _dockSite;
        private UIElement _displayElement;

        protected DockingHintBase(DockSite dockSite, UIElement displayElement)
        {
            // Keeps the hint out of the keyboard focus order.
            IsTabStop = false;
            _dockSite = dockSite;
            _displayElement = displayElement;
        }

        /// <summary>
        /// Subclasses override this to inset the hint inside the display element; the default is no
        /// inset.
        /// </summary>
        protected virtual Thickness GetMargin()
        {
            return new Thickness();
        }

        internal void RemoveFromTree()
        {
            _dockSite.LayoutRootGrid.Children.Remove(this);
        }

        internal void SetPreview()
        {
            // Both the offset and the margin math below depend on this mapping into
            // LayoutRootGrid's coordinates.
            var transform = _displayElement.TransformToVisual(_dockSite.LayoutRootGrid);
            var p = transform.Transform(new Point(0, 0));
            _displayOffset = new Point(p.X, p.Y);
            var m = GetMargin();
            // For an element at (100,50), sized 200x80, with a margin of 4 on every side, the hint
            // gets Left 104, Top 54 and size 192x72.
            this.SetValue(Canvas.LeftProperty, _displayOffset.X + m.Left);
            this.SetValue(Canvas.TopProperty, _displayOffset.Y + m.Top);
            this.Width = _displayElement.RenderSize.Width - (m.Left + m.Right);
            this.Height = _displayElement.RenderSize.Height - (m.Top + m.Bottom);

            _dockSite.LayoutRootGrid.Children.Add(this);
        }

        public UIElement DisplayElement
        {
            get { return _displayElement; }
        }

        protected Point DisplayOffset
        {
            get { return _displayOffset; }
        }

        protected DockSite DockSite
        {
            get { return _dockSite; }
        }
    }
}

using System.Windows;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    /// <summary>
    /// The pointer position during a docking drag.
    /// </summary>
    internal class DockingInputArgs
    {
        private Point _position;

        /// <param name="position">The position in root coordinates.</param>
        internal DockingInputArgs(Point position)
        {
            _position = position;
        }

        /// <summary>
        /// Gives the position relative to an element; null gives root coordinates.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null)
                return _position;

            return Application.Current.RootVisual.TransformToVisual(relativeTo).Transform(_position);
        }
    }
}

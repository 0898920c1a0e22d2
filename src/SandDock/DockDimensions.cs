/*
 * Holds a start and an end position as two plain integers on top of LayoutInfo; the setters store
 * any value, with no check that Start comes before End.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
    /// <summary>
    /// Layout information holding a start and an end position.
    /// </summary>
    internal class DockDimensions : LayoutInfo
    {
        private int _end;
        private int _start;

        public DockDimensions()
        {
        }

        public int Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }

        public int End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
            }
        }
    }
}

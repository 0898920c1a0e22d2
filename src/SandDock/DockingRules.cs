namespace VALRELIO.Workflow.Designer.SandDock
{
    /// <summary>
    /// Says where a window may be docked, whether it may float and whether it may be tabbed with
    /// other windows. An instance is never changed once made, except by Combine on a fresh one.
    /// </summary>
    public class DockingRules
    {
        private bool allowDockLeft;
        private bool allowDockRight;
        private bool allowDockTop;
        private bool allowDockBottom;
        private bool allowFloat;
        private bool allowTab;
        private bool allowMerge;

        /// <summary>
        /// Allows everything.
        /// </summary>
        public DockingRules()
            : this(true, true, true)
        {
        }

        /// <summary>
        /// Docking covers all four sides; tabbing covers both the document area and other groups.
        /// </summary>
        public DockingRules(bool allowDock, bool allowFloat, bool allowTab)
        {
            allowDockLeft = allowDock;
            allowDockRight = allowDock;
            allowDockTop = allowDock;
            allowDockBottom = allowDock;
            this.allowFloat = allowFloat;
            this.allowTab = allowTab;
            allowMerge = allowTab;
        }

        public bool AllowDockLeft
        {
            get { return allowDockLeft; }
        }

        public bool AllowDockRight
        {
            get { return allowDockRight; }
        }

        public bool AllowDockTop
        {
            get { return allowDockTop; }
        }

        public bool AllowDockBottom
        {
            get { return allowDockBottom; }
        }

        public bool AllowFloat
        {
            get { return allowFloat; }
        }

        public bool AllowTab
        {
            get { return allowTab; }
        }

        public bool AllowMerge
        {
            get { return allowMerge; }
        }

        /// <summary>
        /// Keeps only what every one of the given rules allows.
        /// </summary>
        internal void Combine(DockingRules[] rules)
        {
            foreach (DockingRules other in rules)
            {
                allowDockLeft &= other.AllowDockLeft;
                allowDockRight &= other.AllowDockRight;
                allowDockTop &= other.AllowDockTop;
                allowDockBottom &= other.AllowDockBottom;
                allowFloat &= other.AllowFloat;
                allowTab &= other.AllowTab;
                allowMerge &= other.AllowMerge;
            }
        }
    }
}

/*
 * Event data carrying one ToolWindow, set by the internal constructor and exposed read-only;
 * ShowWindowOptionsEventArgs builds on it.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Windows;

    public class ToolWindowEventArgs : EventArgs
    {
        private ToolWindow window;

        internal ToolWindowEventArgs(ToolWindow window)
        {
            this.window = window;
        }

        public ToolWindow Window
        {
            get
            {
                return this.window;
            }
        }
    }
}

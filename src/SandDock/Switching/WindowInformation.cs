namespace VALRELIO.Workflow.Designer.SandDock.Switching
{
    /// <summary>
    /// An entry of a window group's window list.
    /// </summary>
    public class WindowInformation
    {
        private ToolWindow window;

        public WindowInformation(ToolWindow window)
        {
            this.window = window;
        }

        public ToolWindow Window
        {
            get { return window; }
        }

        /// <summary>
        /// The list shows the window's title.
        /// </summary>
        public override string ToString()
        {
            return window.Title;
        }
    }
}

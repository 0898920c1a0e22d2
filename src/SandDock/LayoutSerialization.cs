namespace VALRELIO.Workflow.Designer.SandDock
{
    using System;
    using System.Windows;

    /// <summary>
    /// Holds the Guid a tool window is known by, so that DockSite.FindWindow can find it again.
    /// </summary>
    public static class LayoutSerialization
    {
        /// <summary>
        /// Identifies the Guid attached property.
        /// </summary>
        public static readonly DependencyProperty GuidProperty =
            DependencyProperty.RegisterAttached("Guid", typeof(Guid), typeof(LayoutSerialization),
                new PropertyMetadata(Guid.Empty));

        public static Guid GetGuid(ToolWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            return (Guid)window.GetValue(GuidProperty);
        }

        public static void SetGuid(ToolWindow window, Guid value)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            window.SetValue(GuidProperty, value);
        }
    }

    /// <summary>
    /// Asks a LoadWindow handler for the tool window with a Guid; the handler sets Window.
    /// </summary>
    public class LoadWindowEventArgs : EventArgs
    {
        private Guid guid;

        internal LoadWindowEventArgs(Guid guid)
        {
            this.guid = guid;
        }

        public Guid Guid
        {
            get { return guid; }
        }

        public ToolWindow Window { get; set; }
    }
}

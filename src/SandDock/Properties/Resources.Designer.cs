namespace VALRELIO.Workflow.Designer.SandDock.Properties
{
    using System.Resources;

    /// <summary>
    /// The messages of the exceptions the controls throw, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager = new ResourceManager("VALRELIO.Workflow.Designer.SandDock.Properties.Resources", typeof(Resources).Assembly);

        internal static string ExceptionAlreadyParented
        {
            get { return resourceManager.GetString("ExceptionAlreadyParented"); }
        }

        internal static string ExceptionDefaultWindowHost
        {
            get { return resourceManager.GetString("ExceptionDefaultWindowHost"); }
        }

        internal static string ExceptionDockSiteContent
        {
            get { return resourceManager.GetString("ExceptionDockSiteContent"); }
        }

        internal static string ExceptionDockSiteRequired
        {
            get { return resourceManager.GetString("ExceptionDockSiteRequired"); }
        }

        internal static string ExceptionDocumentContainerRequired
        {
            get { return resourceManager.GetString("ExceptionDocumentContainerRequired"); }
        }

        internal static string ExceptionModalContext
        {
            get { return resourceManager.GetString("ExceptionModalContext"); }
        }

        internal static string ExceptionNoParentWindowHost
        {
            get { return resourceManager.GetString("ExceptionNoParentWindowHost"); }
        }

        internal static string ExceptionNotReentrant
        {
            get { return resourceManager.GetString("ExceptionNotReentrant"); }
        }

        internal static string ExceptionOnlyDockableWindowsAllowed
        {
            get { return resourceManager.GetString("ExceptionOnlyDockableWindowsAllowed"); }
        }

        internal static string ExceptionOnlyOneAdditionSupported
        {
            get { return resourceManager.GetString("ExceptionOnlyOneAdditionSupported"); }
        }

        internal static string ExceptionWindowNotOpen
        {
            get { return resourceManager.GetString("ExceptionWindowNotOpen"); }
        }
    }
}

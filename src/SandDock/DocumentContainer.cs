namespace VALRELIO.Workflow.Designer.SandDock
{
    using System.ComponentModel;

    /// <summary>
    /// The split container of a DockSite's document area. Set as the DockSite's content, it holds
    /// the window groups whose windows are documents.
    /// </summary>
    public class DocumentContainer : SplitContainer
    {
        private DocumentContainerWindowOpenPosition windowOpenPosition;

        /// <summary>
        /// Gets or sets where a window opened as a document is placed in its group.
        /// </summary>
        [Category("Common")]
        public DocumentContainerWindowOpenPosition WindowOpenPosition
        {
            get { return windowOpenPosition; }
            set { windowOpenPosition = value; }
        }
    }
}

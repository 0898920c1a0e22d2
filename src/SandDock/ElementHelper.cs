namespace VALRELIO.Workflow.Designer.SandDock
{
    /// <summary>
    /// Counts the updates that are open while event handlers run. Docking moves made inside
    /// handlers are nested updates: the clean-up they leave is done when the outermost update
    /// ends.
    /// </summary>
    internal static class ElementHelper
    {
        private static int updateCount;

        internal static bool IsUpdating
        {
            get { return updateCount > 0; }
        }

        internal static void BeginUpdate()
        {
            updateCount++;
        }

        internal static void EndUpdate()
        {
            updateCount--;
            if (updateCount == 0)
            {
                DockingManager.CorrectWindowsDockState();
            }
        }
    }
}

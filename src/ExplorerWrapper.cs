using System.Linq;
using QuataVik;
using Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    /// <summary>
    /// Wrapper class for Outlook Explorer objects
    /// </summary>
    partial class ExplorerWrapper : WrapperClass
    {
        /// <summary>
        /// Returns the reference to the wrapped Explorer object
        /// </summary>
        public global::Microsoft.Office.Interop.Outlook.Explorer Explorer
        {
            // The reference is cleared on close, so it is null after the explorer closes.
            get;
            private set;
        }

        /// <summary>
        /// Wrapper constructor
        /// </summary>
        
         //*	@parameter {Outlook.Explorer} explorer - The explorer object to wrap
        
        public ExplorerWrapper(Explorer explorer)
        {
            // Save reference to Explorer object
            Explorer = explorer;

            // Setup for event handling
            ConnectEvents();
        }

        /// <summary>
        /// Called when the explorer closes - perform any cleanup and release all references, and notify any owners
        /// </summary>
        private void ExplorerWrapper_Close()
        {
            //clean up the event handlers
            DisconnectEvents();

            // get rid of the explorer object.
            Explorer = null;

            // Notify any owners of our close event
            OnClosed();
        }

        /// <summary>
        /// The ViewSwitch event occurs after the display mode has actually been switched
        /// </summary>
        private void ExplorerWrapper_ViewSwitch()
        {
           
        }

        /// <summary>
        /// The BeforeViewSwitch event occurs just before the display mode is switched
        /// </summary>
        private void ExplorerWrapper_BeforeViewSwitch(object NewView, ref bool Cancel)
        {
        }

       

        /// <summary>
        /// The SelectionChange event occurs when the selection changes in the main viewing pane
        /// </summary>
        private void ExplorerWrapper_SelectionChange()
        {
        }

        /// <summary>
        /// The FolderSwitch event occurs after switching to a different folder in the same explorer window, after the current folder changed, and after the view for the new selected folder is shown.
        /// </summary>
        private void ExplorerWrapper_FolderSwitch()
        {
        }

        /// <summary>
        /// The BeforeFolderSwitch event occurs when switching to a different folder in the same explorer window, before the current folder changed and before the view for the new selected folder is shown.
        /// </summary>
        private void ExplorerWrapper_BeforeFolderSwitch(object NewFolder, ref bool Cancel)
        {
        }

        /// <summary>
        /// Called when the explorer is activated
        /// </summary>
        private void ExplorerWrapper_Activate()
        {
        }

        /// <summary>
        /// Called when the user deactivates the explorer
        /// </summary>
        private void ExplorerWrapper_Deactivate()
        {
        }

        /// <summary>
        /// Called when the user attempts to resize the explorer.
        /// </summary>
        private void ExplorerWrapper_BeforeSize(ref bool Cancel)
        {
        }

        /// <summary>
        /// Called when the user tries to move the explorer
        /// </summary>
        private void ExplorerWrapper_BeforeMove(ref bool Cancel)
        {
        }

        /// <summary>
        /// Called when the user tries to minimize the explorer
        /// </summary>
        private void ExplorerWrapper_BeforeMinimize(ref bool Cancel)
        {
        }

        /// <summary>
        /// Called when the user attempts to maximize the explorer
        /// </summary>
        private void ExplorerWrapper_BeforeMaximize(ref bool Cancel)
        {
        }

        /// <summary>
        /// Called before an item from the clipboard is pasted into the explorer
        /// </summary>
        private void ExplorerWrapper_BeforeItemPaste(ref object ClipboardContent, MAPIFolder Target, ref bool Cancel)
        {
        }

        /// <summary>
        /// Called before
        ///  Cut
        /// operation is performed on any item in the explorer
        /// </summary>
        private void ExplorerWrapper_BeforeItemCut(ref bool Cancel)
        {
        }

        /// <summary>
        /// Called before
        ///  Copy
        ///  operation is performed on any item in the explorer
        /// </summary>
        private void ExplorerWrapper_BeforeItemCopy(ref bool Cancel)
        {
        }
    }
}

/*
 * Attaches and detaches the explorer wrapper's handlers for fifteen events of the wrapped Outlook
 * explorer: close, view and folder switches, selection, activation, sizing, moving, minimizing,
 * maximizing, and item cut, copy and paste. Both methods go through the same
 * ExplorerEvents_10_Event view and name the same handlers in the same order. Calling
 * DisconnectEvents after ConnectEvents therefore leaves no handler behind.
 */
using Microsoft.Office.Interop.Outlook;

namespace QuataVik
{
    partial class ExplorerWrapper
    {
        private void ConnectEvents()
        {
            // Explorer has methods and events with the same names, such as Close and Activate, so
            // the event interface is used to make each += bind to the event without ambiguity.
            ExplorerEvents_10_Event events = Explorer;
            events.Close += ExplorerWrapper_Close;
            events.ViewSwitch += ExplorerWrapper_ViewSwitch;
            events.BeforeViewSwitch += ExplorerWrapper_BeforeViewSwitch;
            events.SelectionChange += ExplorerWrapper_SelectionChange;
            events.FolderSwitch += ExplorerWrapper_FolderSwitch;
            events.BeforeFolderSwitch += ExplorerWrapper_BeforeFolderSwitch;
            events.Activate += ExplorerWrapper_Activate;
            events.Deactivate += ExplorerWrapper_Deactivate;
            events.BeforeSize += ExplorerWrapper_BeforeSize;
            events.BeforeMove += ExplorerWrapper_BeforeMove;
            events.BeforeMinimize += ExplorerWrapper_BeforeMinimize;
            events.BeforeMaximize += ExplorerWrapper_BeforeMaximize;
            events.BeforeItemPaste += ExplorerWrapper_BeforeItemPaste;
            events.BeforeItemCut += ExplorerWrapper_BeforeItemCut;
            events.BeforeItemCopy += ExplorerWrapper_BeforeItemCopy;
        }

        /// <summary>
        /// Every handler added in ConnectEvents must be removed here; one left attached keeps a
        /// delegate to this wrapper inside the COM explorer's event list.
        /// </summary>
        private void DisconnectEvents()
        {
            ExplorerEvents_10_Event events = Explorer;
            events.Close -= ExplorerWrapper_Close;
            events.ViewSwitch -= ExplorerWrapper_ViewSwitch;
            events.BeforeViewSwitch -= ExplorerWrapper_BeforeViewSwitch;
            events.SelectionChange -= ExplorerWrapper_SelectionChange;
            events.FolderSwitch -= ExplorerWrapper_FolderSwitch;
            events.BeforeFolderSwitch -= ExplorerWrapper_BeforeFolderSwitch;
            events.Activate -= ExplorerWrapper_Activate;
            events.Deactivate -= ExplorerWrapper_Deactivate;
            events.BeforeSize -= ExplorerWrapper_BeforeSize;
            events.BeforeMove -= ExplorerWrapper_BeforeMove;
            events.BeforeMinimize -= ExplorerWrapper_BeforeMinimize;
            events.BeforeMaximize -= ExplorerWrapper_BeforeMaximize;
            events.BeforeItemPaste -= ExplorerWrapper_BeforeItemPaste;
            events.BeforeItemCut -= ExplorerWrapper_BeforeItemCut;
            events.BeforeItemCopy -= ExplorerWrapper_BeforeItemCopy;
        }
    }
}

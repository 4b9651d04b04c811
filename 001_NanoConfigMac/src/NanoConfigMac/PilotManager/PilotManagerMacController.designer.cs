using System;
using Foundation;
using AppKit;

namespace NanoConfig.MacGUI.PilotManager
{
    partial class PilotManagerMacController
    {
        [Outlet]
        public NSTableView pilotGrid { get; private set; }

        [Outlet]
        public NSTableColumn colPilot { get; private set; }

        [Outlet]
        public NSTableColumn colCopilot { get; private set; }

        [Outlet]
        public NSTableColumn colGliderType { get; private set; }

        [Outlet]
        public NSTableColumn colRegistration { get; private set; }

        [Outlet]
        public NSTableColumn colClass { get; private set; }

        [Outlet]
        public NSTableColumn colCompetition { get; private set; }

        [Action ("menuSelect_Click:")]
        partial void menuSelect_Click (NSObject sender);

        [Action ("menuRemove_Click:")]
        partial void menuRemove_Click (NSObject sender);

        [Action ("pilotGrid_CellDoubleClick:")]
        partial void pilotGrid_CellDoubleClick (NSObject sender);
    }
}

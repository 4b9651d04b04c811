/*
 * Backs a dialog that lists the pilots of a PilotDB and lets the user pick or remove one. The
 * constructor creates the Mac controller and keeps the database, and the grid and column
 * properties fetch outlets from that controller. LoadPilots fills the grid when the form loads and
 * after each removal. The select handlers rebuild a Pilot from the chosen row's cells, store it in
 * SelectedPilot and close the dialog with OK.
 */
using System;
using NanoConfig.Core;
using NanoConfig.Data;

namespace NanoConfig.GUI.PilotManager
{
    public class PilotManagerAbstract : FormAbstract
    {
        PilotDB pilotDB;
        public Pilot SelectedPilot { get; set; }

        public PilotManagerAbstract(PilotDB pilots)
        {
            // Form must stay this controller type: every grid and column property casts it with
            // as, so any other type would make them throw on access.
            Form = new NanoConfig.MacGUI.PilotManager.PilotManagerMacController(this);
            pilotDB = pilots;
            SelectedPilot = null;
        }

        public AppKit.NSTableView pilotGrid
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).pilotGrid; }
        }

        public AppKit.NSTableColumn colPilot
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).colPilot; }
        }

        public AppKit.NSTableColumn colCopilot
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).colCopilot; }
        }

        public AppKit.NSTableColumn colGliderType
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).colGliderType; }
        }

        public AppKit.NSTableColumn colRegistration
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).colRegistration; }
        }

        public AppKit.NSTableColumn colClass
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).colClass; }
        }

        /// <summary>
        /// Exposed as colCompetitionID but read from the controller's colCompetition outlet.
        /// </summary>
        public AppKit.NSTableColumn colCompetitionID
        {
            get { return (Form as NanoConfig.MacGUI.PilotManager.PilotManagerMacController).colCompetition; }
        }


        public override void FormLoaded()
        {
            LoadPilots();
        }

        private void LoadPilots()
        {
            GridSimpleInit(pilotGrid);
            // Grid updates stay suspended while rows are cleared and added again. The rows are
            // then sorted ascending by the first (pilot name) column and updates are resumed.
            GridSuspend(pilotGrid);
            GridClear(pilotGrid);
            foreach (Pilot pilot in pilotDB.Pilots)
            {
                // This cell order must match the indices 0 to 5 that menuSelect_Click and
                // menuRemove_Click read back.
                GridAddRow(pilotGrid, new string[] { pilot.PilotName, pilot.CopilotName, pilot.GliderType, pilot.Registration, pilot.Class, pilot.CompetitionID });
            }
            GridSort(pilotGrid, 0, System.ComponentModel.ListSortDirection.Ascending);
            GridRefresh(pilotGrid);
            GridResume(pilotGrid);
        }

        public void menuSelect_Click(object sender, EventArgs e)
        {
            if (pilotGrid.SelectedRows.Count == 0) return;
            Pilot selectedPilot = new Pilot();
            // The Pilot is built from the displayed cells of the row at GridSelectedRowFirstIndex
            // rather than taken from pilotDB.
            int selectedIndex = GridSelectedRowFirstIndex(pilotGrid);
            object singleRow = GridGetRow(pilotGrid, selectedIndex);
            selectedPilot.PilotName = GridGetValue(singleRow, 0);
            selectedPilot.CopilotName = GridGetValue(singleRow, 1);
            selectedPilot.GliderType = GridGetValue(singleRow, 2);
            selectedPilot.Registration = GridGetValue(singleRow, 3);
            selectedPilot.Class = GridGetValue(singleRow, 4);
            selectedPilot.CompetitionID = GridGetValue(singleRow, 5);
            SelectedPilot = selectedPilot;
            CloseDialog(DialogResult.OK);
        }

        public void menuRemove_Click(object sender, EventArgs e)
        {
            if (GridSelectedRowsCount(pilotGrid) == 0) return;
            Pilot selectedPilot = new Pilot();
            int selectedIndex = GridSelectedRowFirstIndex(pilotGrid);
            object singleRow = GridGetRow(pilotGrid, selectedIndex);
            selectedPilot.PilotName = GridGetValue(singleRow, 0);
            selectedPilot.CopilotName = GridGetValue(singleRow, 1);
            selectedPilot.GliderType = GridGetValue(singleRow, 2);
            selectedPilot.Registration = GridGetValue(singleRow, 3);
            selectedPilot.Class = GridGetValue(singleRow, 4);
            selectedPilot.CompetitionID = GridGetValue(singleRow, 5);
            // Removes by a Pilot rebuilt from the row's cells, then reloads the grid from pilotDB.
            pilotDB.Remove(selectedPilot);
            LoadPilots();
        }

        public void pilotGrid_CellMouseDown(object sender, EventArgs e)
        {
        }

        public void pilotGrid_UserDeletingRow(object sender, EventArgs e)
        {
            // Within this class, SelectedPilot is set only in the constructor (to null) and by
            // menuSelect_Click. pilotGrid_UserDeletedRow then reloads the grid.
            pilotDB.Remove(SelectedPilot);
        }

        public void pilotGrid_UserDeletedRow(object sender, EventArgs e)
        {
            LoadPilots();
        }

        public void pilotGrid_CellDoubleClick(object sender, EventArgs e)
        {
            // A double-click acts like the Select menu: it picks the row and closes the dialog
            // with OK.
            menuSelect_Click(sender, e);
        }

        public void PilotManager_KeyUp(object sender, EventArgs e)
        {
        }
    }
}

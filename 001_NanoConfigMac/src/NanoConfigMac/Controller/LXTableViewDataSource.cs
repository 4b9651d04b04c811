/*
 * Backs the task grid, where each row is an array of six strings and a blank placeholder row is
 * kept at the bottom. Column identifiers map to array positions 0 to 5. Only the Name column can
 * be edited: the typed text is accepted only if it matches an entry in WaypointList, ignoring
 * case. After an edit, the parent form is flagged as changed when the value differs, and it is
 * then asked to revalidate the rows. Sorting uses SortDelegate when it is set, and otherwise a
 * string order that handles empty cells in its own way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using Foundation;

namespace NanoConfig
{
    public class LXTableViewDataSource : LXTableViewSimpleDataSource
    {
        #region Variables & Properties

        /// <summary>
        /// Receives the hasChanged flag and the ValidateRows call after each Name edit.
        /// </summary>
        public MainFormAbstract Parent;

        /// <summary>
        /// Must be set before a Name cell is edited; entries give the accepted spelling.
        /// </summary>
        public List<String> WaypointList;

        /// <summary>
        /// When set, it replaces the built-in comparison; it receives the two cell values already
        /// swapped for the sort direction.
        /// </summary>
        public SortWpDelegate SortDelegate;

        #endregion
	
        #region Constructors & Destructors

        public LXTableViewDataSource(MainFormAbstract parent)
        {
            Parent = parent;
            // The base constructor has already created Rows; clearing here leaves the single blank
            // placeholder row.
            RowsClear();
        }

        #endregion

        #region NSTableViewDataSource

        public override void SetObjectValue (NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
        {
            // Get the column index
            String Identifier = tableColumn.Identifier;
            int ColIdx = 0;

            // An empty identifier and any unrecognised identifier both map to column 0.
            if (Identifier == null || Identifier.Equals("")) ColIdx = 0;
            else if (Identifier.Equals("Name", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 1;
            else if (Identifier.Equals("Latitude", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 2;
            else if (Identifier.Equals("Longitude", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 3;
            else if (Identifier.Equals("Distance", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 4;
            else if (Identifier.Equals("Course", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 5;

            // Edits to any column other than Name are ignored.
            if (ColIdx != 1)
                return;
            String NewValue = theObject.ToString();
            // Starts as the current cell value, so text that matches no waypoint leaves the cell
            // unchanged.
            String AcceptedValue = Rows[(int)row][ColIdx];

            // Check if the waypoint name is valid
            for (int i = 0; i < WaypointList.Count; i++)
            {
                // For example, typing "lake" when the list holds "LAKE" stores "LAKE".
                if (WaypointList[i].Equals(NewValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    AcceptedValue = WaypointList[i];
                    break;
                }
            }

            // Uses OR-assignment so a change flagged by an earlier edit is not cleared.
            Parent.hasChanged |= !Rows[(int)row][ColIdx].Equals(AcceptedValue);
            Rows[(int)row][ColIdx] = AcceptedValue;
            Parent.ValidateRows(true);
        }

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Get the column index
            String Identifier = tableColumn.Identifier;
            int ColIdx = 0;

            if (Identifier == null || Identifier.Equals("")) ColIdx = 0;
            else if (Identifier.Equals("Name", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 1;
            else if (Identifier.Equals("Latitude", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 2;
            else if (Identifier.Equals("Longitude", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 3;
            else if (Identifier.Equals("Distance", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 4;
            else if (Identifier.Equals("Course", StringComparison.CurrentCultureIgnoreCase)) ColIdx = 5;

            // Uses the same identifier-to-index mapping as SetObjectValue.
            return new NSString(Rows[(int)row][ColIdx]);
        }

        public override void Sort (int Column, ListSortDirection Direction)
        {
            Rows.Sort((r1, r2) =>
                {
                    String s1 = (Direction == ListSortDirection.Ascending ? r1 : r2)[Column];
                    String s2 = (Direction == ListSortDirection.Ascending ? r2 : r1)[Column];
                    if (SortDelegate != null) return SortDelegate.Invoke(s1, s2);
                    // When a cell is empty, the lengths are compared in reverse order. For r1 ""
                    // and r2 "abc" ascending, 3.CompareTo(0) is 1, so empty cells go last;
                    // descending swaps s1 and s2, so empty cells come first.
                    if (s1 == "" || s2 == "") return s2.Length.CompareTo(s1.Length);
                    return s1.CompareTo(s2);
                });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inserts before the last row so the blank placeholder stays at the bottom; on an empty
        /// list the row is simply appended.
        /// </summary>
        public override void RowsAdd(string[] Row)
        {
            if (Rows.Count > 0)
                Rows.Insert(Rows.Count - 1, Row);
            else
                Rows.Add(Row);
        }

        public override void RowsInsert(Int32 index, string[] Row)
        {
            Rows.Insert(index, Row);
        }

        public override void RowsClear()
        {
            Rows.Clear();
            // Six empty cells, one for each column index from 0 to 5.
            Rows.Add(new String[] { "", "", "", "", "", "" });
        }

        #endregion
    }
}

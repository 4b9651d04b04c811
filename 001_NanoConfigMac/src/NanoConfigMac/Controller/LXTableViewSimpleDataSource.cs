/*
 * Holds table rows as string arrays in a list and serves them to an NSTableView. The row count
 * comes from the list size, and cell values are looked up by the column's position in the table.
 * The Rows methods and Sort are virtual so that subclasses can keep extra rules, such as a fixed
 * trailing row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using Foundation;

namespace NanoConfig
{
    public class LXTableViewSimpleDataSource : NSTableViewDataSource
    {
        #region Variables & Properties

        /// <summary>
        /// Each array holds one row's cells in table column order.
        /// </summary>
        public List<String[]> Rows;

        #endregion

        public LXTableViewSimpleDataSource()
        {
            Rows = new List<string[]>();
        }

        #region NSTableViewDataSource

        public override nint GetRowCount(NSTableView tableView)
        {
            return Rows.Count;
        }
        #endregion

        #region Methods
        
        public virtual void RowsAdd(String[] Row)
        {
            Rows.Add(Row);
        }

        public virtual void RowsInsert(int index, String[] Row)
        {
            Rows.Insert(index, Row);
        }

        public virtual void RowsClear()
        {
            Rows.Clear();
        }

        public virtual void Sort(int Column, ListSortDirection Direction)
        {
            Rows.Sort((r1, r2) =>
            {
                String s1 = (Direction == ListSortDirection.Ascending ? r1 : r2)[Column];
                // Descending order is produced by swapping the two rows before comparing them, not
                // by negating the result.
                String s2 = (Direction == ListSortDirection.Ascending ? r2 : r1)[Column];
                return s1.CompareTo(s2);
            });
        }

        #endregion

        #region Legacy

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Looks the column up by its identifier in the table view, so each array's order must
            // match the table's current column order.
            int ColIdx = (int)tableView.FindColumn(new NSString(tableColumn.Identifier));
            return new NSString(Rows[(int)row][ColIdx]);
        }

        #endregion
    }
}

// Stands in for Xamarin.Mac's cell-based table: NSTableView (rows from its data source, row selection, editing a cell
// through NSTableViewDataSource.SetObjectValue), NSTableColumn, NSCell, NSComboBoxCell and its data source (completion).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) { return 0; }
        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }

        public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, nint row)
        {
            throw new NotSupportedException("the table's data source takes no edits");
        }
    }

    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSCell(NSCoder coder) { }
    }

    public class NSComboBoxCellDataSource : NSObject
    {
        public virtual nint ItemCount(NSComboBoxCell comboBox) { return 0; }
        public virtual NSObject ObjectValueForItem(NSComboBoxCell comboBox, nint index) { return null; }
        public virtual string CompletedString(NSComboBoxCell comboBox, string uncompletedString) { return uncompletedString; }
    }

    public class NSComboBoxCell : NSCell
    {
        public NSComboBoxCell() { }
        public NSComboBoxCell(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSComboBoxCell(NSCoder coder) : base(coder) { }

        public bool UsesDataSource { get; set; }
        public bool Completes { get; set; }
        public NSComboBoxCellDataSource DataSource { get; set; }
        public nint SelectedIndex { get; private set; } = -1;
        internal nint VisibleItem = -1;

        public void SelectItem(nint index) { SelectedIndex = index; }
        public void ScrollItemAtIndexToVisible(nint index) { VisibleItem = index; }

        // the text a user ends up with after typing text into the cell
        internal string Complete(string typed)
        {
            if (UsesDataSource && Completes && DataSource != null)
                return DataSource.CompletedString(this, typed);
            return typed;
        }
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn() { }
        public NSTableColumn(IntPtr handle) : base(handle) { }

        public string Identifier { get; set; }
        public string Title { get; set; } = "";
        public bool Editable { get; set; } = true;
        public NSCell DataCell { get; set; }
    }

    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        readonly SortedSet<nint> selection = new SortedSet<nint>();
        int updates;
        bool reloadPending;

        public NSTableView() { }
        public NSTableView(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSTableView(NSCoder coder) : base(coder) { }

        public NSTableViewDataSource DataSource { get; set; }
        internal string DoubleAction;

        public NSTableColumn[] TableColumns() { return columns.ToArray(); }

        public void AddColumn(NSTableColumn column)
        {
            columns.Add(column);
        }

        public nint FindColumn(NSString identifier)
        {
            return columns.FindIndex(c => c.Identifier == identifier.ToString());
        }

        public nint RowCount { get { return DataSource == null ? 0 : DataSource.GetRowCount(this); } }

        /// <summary>
        /// Gives the highest selected index here, whereas AppKit's SelectedRow gives the row last
        /// selected or added to the selection.
        /// </summary>
        public nint SelectedRow { get { return selection.Count == 0 ? -1 : selection.Max; } }
        public nint SelectedRowCount { get { return selection.Count; } }
        public NSIndexSet SelectedRows { get { return new NSIndexSet(selection.Select(i => (nuint)(long)i)); } }

        public void SelectRow(nint row, bool byExtendingSelection)
        {
            if (row < 0 || row >= RowCount)
                throw new ArgumentOutOfRangeException("row", "row " + row + " is not in the table");
            if (!byExtendingSelection)
                selection.Clear();
            selection.Add(row);
        }

        public void DeselectRow(nint row) { selection.Remove(row); }
        public void DeselectAll(NSObject sender) { selection.Clear(); }

        // the cell being edited, -1 when none
        public nint EditedColumn { get; private set; } = -1;
        public nint EditedRow { get; private set; } = -1;

        /// <summary>
        /// Only records the cell's position here, whereas AppKit's EditColumn opens a field editor
        /// on the cell.
        /// </summary>
        public void EditColumn(nint column, nint row, NSEvent theEvent, bool select)
        {
            if (select)
                SelectRow(row, false);
            EditedColumn = column;
            EditedRow = row;
        }

        internal void EndEditing()
        {
            EditedColumn = EditedRow = -1;
        }

        public void BeginUpdates() { updates++; }

        public void EndUpdates()
        {
            if (updates > 0 && --updates == 0 && reloadPending)
                ReloadData();
        }

        // takes the rows anew from the data source: a selection past the last row goes
        public void ReloadData()
        {
            if (updates > 0)
            {
                reloadPending = true;
                return;
            }
            reloadPending = false;
            nint count = RowCount;
            selection.RemoveWhere(r => r >= count);
            if (EditedRow >= count)
                EndEditing();
        }

        internal string GetText(NSTableColumn column, nint row)
        {
            NSObject value = DataSource.GetObjectValue(this, column, row);
            return value == null ? "" : value.ToString();
        }
    }
}

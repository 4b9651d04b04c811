/*
 * Gives form logic that handles controls only as Object the AppKit operations it needs: each
 * method casts its arguments to the AppKit type it expects, so a control of another kind throws
 * InvalidCastException. Modal forms run through ShowDialog and end through CloseDialog, which pass
 * the result through the instance's dialogResult field. ShowMessage and Invoke move their work
 * onto the main thread and wait for it. Grid methods work on the rows held by the table's data
 * source. The waypoint name column shares its cell's completion list with the table's data source.
 */
using System;
using System.Collections;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using NanoConfig.MacGUI.Ads;
using NanoConfig.MacGUI.LXTableView;

namespace NanoConfig
{
    public enum MessageBoxButtons
    {
        OK,
        YesNo,
        YesNoCancel,
        RetryCancel
    }

    public enum MessageBoxIcon
    {
        Asterisk,
        Error,
        Information,
        Question
    }

    public enum DialogResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
        Retry
    }

    /// <summary>
    /// Signature only: two strings in, an int out; nothing in this class calls it.
    /// </summary>
    public delegate int SortWpDelegate(String s1, String s2);

    /// <summary>
    /// Base of the forms' logic: the form's controls reached through AppKit.
    /// </summary>
    public abstract class FormAbstract
    {
        #region Grid rows and cells

        // a row of a table: the data source's values of that row
        private class GridRow
        {
            public NSTableView Table;
            public String[] Values;
        }

        /// <summary>
        /// A cell is only a row and a column index, not a view; the grid methods turn it back into
        /// a table row and column when they need one.
        /// </summary>
        private class GridCell
        {
            public GridRow Row;
            public int Column;
        }

        /// <summary>
        /// Timer is null while the timer is stopped; Interval is in milliseconds and is converted
        /// to seconds whenever an NSTimer is scheduled.
        /// </summary>
        private class FormTimer
        {
            public NSTimer Timer;
            public double Interval;
            public EventHandler Tick;
        }

        #endregion

        /// <summary>
        /// Written by CloseDialog and read by ShowDialog once the modal loop ends; None until the
        /// first dialog runs.
        /// </summary>
        private DialogResult dialogResult = DialogResult.None;

        /// <summary>
        /// For a modal form this must be its NSWindowController, because ShowDialog casts it to
        /// one.
        /// </summary>
        public Object Form { get; set; }

        public abstract void FormLoaded();

        #region Messages and dialogs

        /// <summary>
        /// Takes the caption as the alert's title and the text as its detail; only the Error icon
        /// gives a critical alert, and every other icon gives an informational one.
        /// </summary>
        public static DialogResult ShowMessage(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // AppKit alerts must run on the main thread; InvokeOnMainThread waits for the call, so
            // res is set before it is returned.
            if (!NSThread.IsMain)
            {
                DialogResult res = DialogResult.None;
                NSApplication.SharedApplication.InvokeOnMainThread(() => { res = ShowMessage(text, caption, buttons, icon); });
                return res;
            }

            // Buttons are added in this order and titled with the enum names, for example "Yes",
            // "No", "Cancel".
            DialogResult[] results;
            switch (buttons)
            {
                case MessageBoxButtons.YesNo: results = new DialogResult[] { DialogResult.Yes, DialogResult.No }; break;
                case MessageBoxButtons.YesNoCancel: results = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
                case MessageBoxButtons.RetryCancel: results = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel }; break;
                default: results = new DialogResult[] { DialogResult.OK }; break;
            }

            NSAlert alert = new NSAlert();
            alert.MessageText = caption;
            alert.InformativeText = text;
            alert.AlertStyle = icon == MessageBoxIcon.Error ? NSAlertStyle.Critical : NSAlertStyle.Informational;
            foreach (DialogResult r in results)
                alert.AddButton(r.ToString());

            // NSAlert numbers its buttons from 1000 in the order they were added: with
            // YesNoCancel, a click on the second button gives 1001, which maps to results[1], No.
            return results[(int)alert.RunModal() - 1000];
        }

        // runs the form's window as a modal window
        public DialogResult ShowDialog(Object owner)
        {
            NSWindowController controller = (NSWindowController)Form;
            // Cancel is the result unless CloseDialog sets another one before it ends the modal
            // loop.
            dialogResult = DialogResult.Cancel;
            // Blocks until StopModal is called, normally from CloseDialog; the window is closed
            // only afterwards.
            NSApplication.SharedApplication.RunModalForWindow(controller.Window);
            controller.Close();
            return dialogResult;
        }

        /// <summary>
        /// Must run while ShowDialog's modal loop is active, because StopModal ends that loop and
        /// lets ShowDialog return the result set here.
        /// </summary>
        public void CloseDialog(DialogResult result)
        {
            dialogResult = result;
            NSApplication.SharedApplication.StopModal();
        }

        /// <summary>
        /// Lets the user pick exactly one .cup file; on cancel, fileName is null and the method
        /// returns false.
        /// </summary>
        public bool OpenFileDialog(Object dialog, Object owner, out String fileName)
        {
            NSOpenPanel panel = (NSOpenPanel)dialog;
            panel.CanChooseFiles = true;
            panel.CanChooseDirectories = false;
            panel.AllowsMultipleSelection = false;
            panel.AllowedFileTypes = new String[] { "cup" };

            fileName = null;
            if (panel.RunModal() != (int)NSModalResponse.OK)
                return false;

            fileName = panel.Url.Path;
            return true;
        }

        public void OpenFileDialogInitialFolder(Object dialog, String folder)
        {
            ((NSOpenPanel)dialog).DirectoryUrl = NSUrl.FromFilename(folder);
        }

        #endregion

        #region Controls

        public void SetText(Object control, String text)
        {
            // NSButton is also an NSControl, so it is tested before the StringValue fallback;
            // windows, boxes and buttons have a title instead of a value.
            if (control is NSWindowController) ((NSWindowController)control).Window.Title = text;
            else if (control is NSWindow) ((NSWindow)control).Title = text;
            else if (control is NSBox) ((NSBox)control).Title = text;
            else if (control is NSButton) ((NSButton)control).Title = text;
            else ((NSControl)control).StringValue = text;
        }

        public String GetText(Object control)
        {
            if (control is NSWindowController) return ((NSWindowController)control).Window.Title;
            if (control is NSWindow) return ((NSWindow)control).Title;
            if (control is NSBox) return ((NSBox)control).Title;
            if (control is NSButton) return ((NSButton)control).Title;
            return ((NSControl)control).StringValue;
        }

        public void SetToolTip(Object control, String text, Object toolTip)
        {
            ((NSView)control).ToolTip = text;
        }

        // shows the text in a popover beside the control for duration milliseconds
        public void ShowToolTip(Object toolTip, String text, Object control, int x, int y, int duration)
        {
            // The popover points at a one-pixel rectangle at (x, y), where y is counted from the
            // top of the control.
            NSView view = (NSView)control;
            NSPopover popover = new NSPopover();
            popover.ContentViewController = new NSViewController();
            popover.ContentViewController.View = NSTextField.CreateLabel(text);
            // In a view that is not flipped, y is converted to a bottom-up coordinate: with a
            // 100-point-high view and y = 20, the anchor lies at 80.
            popover.Show(new CGRect(x, view.IsFlipped ? y : view.Frame.Height - y, 1, 1), view, NSRectEdge.MaxYEdge);
            // duration is in milliseconds, so 3000 closes the popover after 3.0 seconds.
            NSTimer.CreateScheduledTimer(duration / 1000.0, t => popover.Close());
        }

        public bool GetChecked(Object control)
        {
            return ((NSButton)control).State == NSCellStateValue.On;
        }

        public void SetChecked(Object control, bool value)
        {
            ((NSButton)control).State = value ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        public int GetItemsCount(Object combo)
        {
            return (int)((NSComboBox)combo).Count;
        }

        public void AddItem(Object combo, String item)
        {
            ((NSComboBox)combo).Add(new NSString(item));
        }

        public void AddItems(Object combo, IEnumerable items)
        {
            foreach (Object item in items)
                AddItem(combo, item.ToString());
        }

        public int GetSelectedIndex(Object combo)
        {
            return (int)((NSComboBox)combo).SelectedIndex;
        }

        public void SetSelectedIndex(Object combo, int index)
        {
            ((NSComboBox)combo).SelectItem(index);
        }

        public void SetActiveTab(Object tabControl, Object tab)
        {
            ((NSTabView)tabControl).Select((NSTabViewItem)tab);
        }

        public int GetWidth(Object control)
        {
            return (int)((NSView)control).Frame.Width;
        }

        public int GetHeight(Object control)
        {
            return (int)((NSView)control).Frame.Height;
        }

        // the control's background (its window's) as 0xRRGGBB
        public int GetColor(Object control)
        {
            // The colour is converted to device RGB first, so that its red, green and blue
            // components can be read.
            NSColor c = ((NSView)control).Window.BackgroundColor.UsingColorSpace(NSColorSpace.DeviceRGBColorSpace);
            // Each component is scaled to 0–255 and packed: components 1.0, 0.2 and 0 give
            // 0xFF3300.
            return ((int)Math.Round(c.RedComponent * 255) << 16) + ((int)Math.Round(c.GreenComponent * 255) << 8) + (int)Math.Round(c.BlueComponent * 255);
        }

        // a control not placed in a window is not live
        public bool DesignMode(Object control)
        {
            // Anything that is not an NSView, or a view not yet placed in a window, counts as
            // design mode.
            NSView view = control as NSView;
            return view == null || view.Window == null;
        }

        #endregion

        #region Threads

        public bool InvokeRequired(Object control)
        {
            // The control is ignored; only the current thread decides.
            return !NSThread.IsMain;
        }

        public Object Invoke(Object control, Delegate method, params Object[] args)
        {
            Object res = null;
            // Without an NSObject control, the shared application is used as the target for the
            // main-thread call.
            NSObject target = control as NSObject ?? NSApplication.SharedApplication;
            // Runs the delegate on the main thread and waits, so res holds its return value;
            // DynamicInvoke wraps any exception it throws in a TargetInvocationException.
            target.InvokeOnMainThread(() => { res = method.DynamicInvoke(args); });
            return res;
        }

        #endregion

        #region Timers

        /// <summary>
        /// Only records the interval and the handler; nothing ticks until StartTimer.
        /// </summary>
        public void CreateTimer(out Object timer, int interval, EventHandler tick)
        {
            FormTimer t = new FormTimer();
            t.Interval = interval;
            t.Tick = tick;
            timer = t;
        }

        public void StartTimer(Object timer)
        {
            FormTimer t = (FormTimer)timer;
            // Invalidating the previous NSTimer keeps a second StartTimer from leaving two timers
            // ticking.
            if (t.Timer != null)
                t.Timer.Invalidate();
            // The handler gets the timer object itself as sender; 250 ms becomes a repeating
            // 0.25-second NSTimer.
            t.Timer = NSTimer.CreateRepeatingScheduledTimer(t.Interval / 1000.0, nst => t.Tick(timer, EventArgs.Empty));
        }

        public void StopTimer(Object timer)
        {
            FormTimer t = (FormTimer)timer;
            if (t.Timer != null)
                t.Timer.Invalidate();
            // Clearing the reference marks the timer as stopped for SetTimerInterval.
            t.Timer = null;
        }

        public void SetTimerInterval(Object timer, int interval)
        {
            FormTimer t = (FormTimer)timer;
            t.Interval = interval;
            // A running timer is restarted with the new interval; a stopped one only keeps the
            // value for its next StartTimer.
            if (t.Timer != null)
                StartTimer(timer);
        }

        #endregion

        #region Images

        public int GetImageWidth(Object image)
        {
            return (int)((NSImage)image).Size.Width;
        }

        public int GetImageHeight(Object image)
        {
            return (int)((NSImage)image).Size.Height;
        }

        public void DrawImage(Object image, Object control, EventArgs e, int x, int y, int width, int height)
        {
            // The control must be an AdBoxMac; because that view is flipped, y is measured from
            // its top.
            AdBoxMac box = (AdBoxMac)control;
            box.ImageView.Frame = new CGRect(x, y, width, height);
            box.ImageView.Image = (NSImage)image;
        }

        // the fade is the control's colour laid over the image with the colour's alpha (0xAARRGGBB)
        public void Fade(Object image, Object control, int color, EventArgs e, int x, int y, int width, int height)
        {
            AdBoxMac box = (AdBoxMac)control;
            // Only the alpha byte is used. Masking with 0xFF after the shift cancels the sign
            // extension of negative colours: 0x80FFFFFF gives 128, so the image view's alpha
            // becomes about 0.498.
            box.ImageView.AlphaValue = 1 - ((color >> 24) & 0xFF) / 255.0;
        }

        #endregion

        #region Grid

        /// <summary>
        /// The grid methods below go through this cast, so the table's data source must be an
        /// LXTableViewSimpleDataSource, as GridSimpleInit sets, before they are called.
        /// </summary>
        private static LXTableViewSimpleDataSource Source(Object grid)
        {
            return (LXTableViewSimpleDataSource)((NSTableView)grid).DataSource;
        }

        public void GridInit(Object grid, Object form)
        {
            ((NSTableView)grid).DataSource = new LXTableViewDataSource((MainFormAbstract)form);
        }

        public void GridSimpleInit(Object grid)
        {
            ((NSTableView)grid).DataSource = new LXTableViewSimpleDataSource();
        }

        public void GridSuspend(Object grid)
        {
            ((NSTableView)grid).BeginUpdates();
        }

        /// <summary>
        /// Ends the BeginUpdates started by GridSuspend, then reloads so rows changed in between
        /// are shown.
        /// </summary>
        public void GridResume(Object grid)
        {
            ((NSTableView)grid).EndUpdates();
            ((NSTableView)grid).ReloadData();
        }

        public void GridRefresh(Object grid)
        {
            ((NSTableView)grid).ReloadData();
        }

        public void GridFocus(Object grid)
        {
            NSTableView table = (NSTableView)grid;
            table.Window.MakeFirstResponder(table);
        }

        public int GridRowCount(Object grid)
        {
            return (int)Source(grid).GetRowCount((NSTableView)grid);
        }

        public void GridAddRow(Object grid, String[] row)
        {
            Source(grid).RowsAdd(row);
        }

        public void GridInsertRow(Object grid, int index, String[] row)
        {
            Source(grid).RowsInsert(index, row);
        }

        public void GridRemoveRow(Object grid, int index)
        {
            // Rows is changed directly here, so the table is reloaded by hand.
            Source(grid).Rows.RemoveAt(index);
            ((NSTableView)grid).ReloadData();
        }

        public void GridClear(Object grid)
        {
            // Deselecting keeps the selection from naming rows that were just removed.
            Source(grid).RowsClear();
            ((NSTableView)grid).DeselectAll(null);
        }

        public void GridSort(Object grid, int column, ListSortDirection direction)
        {
            Source(grid).Sort(column, direction);
        }

        /// <summary>
        /// The row holds the table and the values the source had at that index.
        /// </summary>
        public Object GridGetRow(Object grid, int index)
        {
            GridRow row = new GridRow();
            row.Table = (NSTableView)grid;
            row.Values = Source(grid).Rows[index];
            return row;
        }

        public int GridCellCount(Object row)
        {
            return ((GridRow)row).Values.Length;
        }

        public String GridGetValue(Object row, int column)
        {
            return ((GridRow)row).Values[column];
        }

        public void GridSetValue(Object row, int column, String value)
        {
            ((GridRow)row).Values[column] = value;
        }

        public Object GridGetCell(Object row, int column)
        {
            GridCell cell = new GridCell();
            cell.Row = (GridRow)row;
            cell.Column = column;
            return cell;
        }

        public void GridSetSelectedCell(Object cell, bool selected)
        {
            GridRow row = ((GridCell)cell).Row;
            // The row's index is looked up again by its value array, which compares by reference,
            // rather than kept from when the row was read.
            int index = Source(row.Table).Rows.IndexOf(row.Values);
            // Selecting extends the current selection instead of replacing it.
            if (selected) row.Table.SelectRow(index, true);
            else row.Table.DeselectRow(index);
        }

        // the cell the user types into next
        public void GridSetCurrentCell(Object grid, Object cell)
        {
            GridCell c = (GridCell)cell;
            // Starts editing the cell and selects its text, so typing goes straight into it.
            c.Row.Table.EditColumn(c.Column, Source(grid).Rows.IndexOf(c.Row.Values), null, true);
        }

        public int GridSelectedRowsCount(Object grid)
        {
            return (int)((NSTableView)grid).SelectedRowCount;
        }

        public int GridSelectedRowFirstIndex(Object grid)
        {
            // Only meaningful when GridSelectedRowsCount is above zero.
            return (int)((NSTableView)grid).SelectedRows.FirstIndex;
        }

        public void GridSelectedClear(Object grid)
        {
            ((NSTableView)grid).DeselectAll(null);
        }

        public void GridSetSelectedRow(Object grid, int index, bool selected)
        {
            // As in GridSetSelectedCell, selecting adds the row to the rows already selected.
            if (selected) ((NSTableView)grid).SelectRow(index, true);
            else ((NSTableView)grid).DeselectRow(index);
        }

        #endregion

        #region Column of waypoint names

        /// <summary>
        /// The column's data cell must be an LXComboBoxCell, as set in the interface file.
        /// </summary>
        private static LXComboBoxCell NameCell(Object column)
        {
            return (LXComboBoxCell)((NSTableColumn)column).DataCell;
        }

        // the table checks typed names against the names the column's cell completes from
        public void ColInit(Object grid, Object column, Object form)
        {
            ((LXTableViewDataSource)((NSTableView)grid).DataSource).WaypointList = NameCell(column).Names;
        }

        public void ColClear(Object column)
        {
            // Clears the list the column's cell completes from.
            NameCell(column).Names.Clear();
        }

        public void ColAdd(Object column, String name)
        {
            NameCell(column).Names.Add(name);
        }

        #endregion
    }
}

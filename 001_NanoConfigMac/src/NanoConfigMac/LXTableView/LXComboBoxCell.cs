using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace NanoConfig.MacGUI.LXTableView
{
    /// <summary>
    /// The task table's waypoint name cell: a combo box cell completing from the names of the loaded waypoints.
    /// </summary>
    [Register("LXComboBoxCell")]
    public class LXComboBoxCell : NSComboBoxCell
    {
        private LXComboBoxCellDataSource source;

        public LXComboBoxCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LXComboBoxCell(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            source = new LXComboBoxCellDataSource();
            source.List = new List<String>();
            UsesDataSource = true;
            Completes = true;
            DataSource = source;
        }

        public List<String> Names
        {
            get { return source.List; }
        }
    }
}

/*
 * Window controller for the pilot manager dialog loaded from the PilotManager nib. It forwards the
 * window load and each user action to a PilotManagerAbstract, passing null event arguments.
 * Closing the window stops the application's modal session, so the dialog is meant to run modally.
 */
using System;
using AppKit;
using Foundation;
using NanoConfig.GUI.PilotManager;

namespace NanoConfig.MacGUI.PilotManager
{
    [Register("PilotManagerMacController")]
    public partial class PilotManagerMacController : NSWindowController
    {
        /// <summary>
        /// Set only by the constructor that takes a PilotManagerAbstract; the handle and coder
        /// constructors leave it null, yet WindowDidLoad and every action dereference it.
        /// </summary>
        private PilotManagerAbstract Abstract = null;

        #region Constructors

        public PilotManagerMacController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PilotManagerMacController(NSCoder coder) : base(coder)
        {
        }

        public PilotManagerMacController(PilotManagerAbstract pilotManager) : base("PilotManager")
        {
            Abstract = pilotManager;
        }

        #endregion

        #region Methods

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // closing the dialog ends its modal run
            Window.WillClose += delegate { NSApplication.SharedApplication.StopModal(); };
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            Abstract.FormLoaded();
        }

        #endregion

        #region ActionManagers

        partial void menuSelect_Click(NSObject sender)
        {
            Abstract.menuSelect_Click(sender, null);
        }

        partial void menuRemove_Click(NSObject sender)
        {
            Abstract.menuRemove_Click(sender, null);
        }

        partial void pilotGrid_CellDoubleClick(NSObject sender)
        {
            Abstract.pilotGrid_CellDoubleClick(sender, null);
        }

        #endregion
    }
}

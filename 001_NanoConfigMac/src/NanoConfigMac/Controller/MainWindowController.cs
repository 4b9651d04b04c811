/*
 * A window controller that forwards each nib action to a MainFormAbstract instance, which holds
 * the form logic. AwakeFromNib must create that instance before WindowDidLoad calls
 * MainForm_Shown, and each handler depends on it. Handlers pass null in place of event arguments.
 * The four text fields all route to Input_Validating, so the sender is what tells them apart.
 * Closing the window is decided by MainForm_FormClosing. Pressing the close button additionally
 * stops any modal session and exits the application.
 */
using System;
using Foundation;
using AppKit;

namespace NanoConfig
{
    [Register ("MainWindowController")]
    public partial class MainWindowController : NSWindowController
    {
        /// <summary>
        /// Created once in AwakeFromNib; the null check there stops a second instance from
        /// replacing it if AwakeFromNib runs again.
        /// </summary>
        private MainFormAbstract Abstract = null;
        /// <summary>
        /// Created in AwakeFromNib and disposed in Close.
        /// </summary>
        public NSOpenPanel openFileDlg;

        #region Constructors

        public MainWindowController (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public MainWindowController (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// Loads the window from the nib named "MainWindow".
        /// </summary>
        public MainWindowController () : base ("MainWindow")
        {

        }

        #endregion

        #region Methods

        public override void AwakeFromNib()
        {
            base.AwakeFromNib ();

            if(Abstract == null)
            {
                // Ads are shown unless one process argument is exactly "/noads"; the match is
                // case-sensitive and covers the whole argument.
                Boolean ShowAds = Array.IndexOf<String>(NSProcessInfo.ProcessInfo.Arguments, "/noads") < 0;
                Abstract = new MainFormAbstract(this, ShowAds);
            }

            this.openFileDlg = new NSOpenPanel();

            // The window closes only when MainForm_FormClosing returns true.
            Window.WindowShouldClose = sender => Abstract.MainForm_FormClosing(sender, EventArgs.Empty);
            // Runs in addition to the WindowShouldClose check: it ends any modal session with code
            // 0 and then exits the application.
            this.Window.StandardWindowButton(NSWindowButton.CloseButton).Activated += delegate
            {
                NSApplication.SharedApplication.StopModalWithCode(0);
                UtilAbstract.ExitApplication();
            };
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            // Depends on AwakeFromNib having set Abstract; null is passed for both the sender and
            // the event arguments.
            Abstract.MainForm_Shown(null, null);
        }

        public override void Close()
        {
            base.Close();
            // The panel is disposed only after the base close has completed.
            this.openFileDlg.Dispose();
        }

        /// <summary>
        /// Hides the base property to return the typed window; the cast throws if the nib's window
        /// is not a MainWindow.
        /// </summary>
        public new MainWindow Window
        {
            get { return (MainWindow)base.Window; }
        }

        #endregion

        #region ActionManagers

        partial void bAddPilot_Click(NSObject sender)
        {
            Abstract.bAddPilot_Click(sender, null);
        }

        partial void bCancel_Click(NSObject sender)
        {
            Abstract.bCancel_Click(sender, null);
        }
        partial void bDeclaration_Click(NSObject sender)
        {
            Abstract.bDeclaration_Click(sender, null);
        }
        partial void bDeleteTask_Click(NSObject sender)
        {
            Abstract.bDeleteTask_Click(sender, null);
        }
        partial void bLoadWaypoints_Click(NSObject sender)
        {
            Abstract.bLoadWaypoints_Click(sender, null);
        }
        partial void bLoggerSettings_Click(NSObject sender)
        {
            Abstract.bLoggerSettings_Click(sender, null);
        }
        partial void bOK_Click(NSObject sender)
        {
            Abstract.bOK_Click(sender, null);
        }
        partial void bPointAdd_Click(NSObject sender)
        {
            Abstract.bPointAdd_Click(sender, null);
        }
        partial void bPointDelete_Click(NSObject sender)
        {
            Abstract.bPointDelete_Click(sender, null);
        }
        partial void bSelectPilot_Click(NSObject sender)
        {
            Abstract.bSelectPilot_Click(sender, null);
        }
        partial void cbAutoFinishFlight_CheckedChanged(NSObject sender)
        {
            Abstract.cbAutoFinishFlight_CheckedChanged(sender, null);
        }
        partial void cbBluetooth_CheckedChanged(NSObject sender)
        {
            Abstract.cbBluetooth_CheckedChanged(sender, null);
        }
        partial void cbClass_TextChanged(NSObject sender)
        {
            Abstract.cbClass_TextChanged(sender, null);
        }
        partial void cbDistanceUnit_SelectedIndexChanged(NSObject sender)
        {
            Abstract.cbDistanceUnit_SelectedIndexChanged(sender, null);
        }
        partial void cbLatLonFormat_SelectedIndexChanged(NSObject sender)
        {
            Abstract.cbLatLonFormat_SelectedIndexChanged(sender, null);
        }
        partial void cbNMEA_CheckedChanged(NSObject sender)
        {
            Abstract.cbNMEA_CheckedChanged(sender, null);
        }
        partial void cbNmeaBaudrate_SelectedIndexChanged(NSObject sender)
        {
            Abstract.cbNmeaBaudrate_SelectedIndexChanged(sender, null);
        }
        partial void cbStartRecordingPwrON_CheckedChanged(NSObject sender)
        {
            Abstract.cbStartRecordingPwrON_CheckedChanged(sender, null);
        }
        /// <summary>
        /// The nib action names use a "cd" prefix, while the MainFormAbstract methods they call use
        /// "cb".
        /// </summary>
        partial void cdAutoTurnOff_CheckedChanged(NSObject sender)
        {
            Abstract.cbAutoTurnOff_CheckedChanged(sender, null);
        }
        partial void cdGliderType_TextChanged(NSObject sender)
        {
            Abstract.cbGliderType_TextChanged(sender, null);
        }
        partial void numLoggingInterval_ValueChanged(NSObject sender)
        {
            Abstract.numLoggingInterval_ValueChanged(sender, null);
        }
        /// <summary>
        /// Competition ID, copilot, pilot and registration edits all call the same validator, which
        /// tells the fields apart only by the sender.
        /// </summary>
        partial void tCompetitionID_Changed(NSObject sender)
        {
            Abstract.Input_Validating(sender, null);
        }
        partial void tCopilot_Changed(NSObject sender)
        {
            Abstract.Input_Validating(sender, null);
        }
        partial void tPilot_Changed(NSObject sender)
        {
            Abstract.Input_Validating(sender, null);
        }
        partial void tRegistration_Changed(NSObject sender)
        {
            Abstract.Input_Validating(sender, null);
        }
        #endregion
    }
}

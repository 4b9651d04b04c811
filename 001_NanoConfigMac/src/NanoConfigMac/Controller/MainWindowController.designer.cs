using System;
using Foundation;
using AppKit;

namespace NanoConfig
{
    partial class MainWindowController
    {
        [Outlet]
        public NanoConfig.MacGUI.Ads.AdBoxMac adBoxImage { get; private set; }

        [Outlet]
        public NSButton bAddPilot { get; private set; }

        [Outlet]
        public NSButton bCancel { get; private set; }

        [Outlet]
        public NSButton bDeclaration { get; private set; }

        [Outlet]
        public NSButton bDeleteTask { get; private set; }

        [Outlet]
        public NSButton bLoadWaypoints { get; private set; }

        [Outlet]
        public NSButton bOK { get; private set; }

        [Outlet]
        public NSButton bPointAdd { get; private set; }

        [Outlet]
        public NSButton bPointDelete { get; private set; }

        [Outlet]
        public NSButton bSelectPilot { get; private set; }

        [Outlet]
        public NSButton bSettings { get; private set; }

        [Outlet]
        public NSButton cbAutoFinishFlight { get; private set; }

        [Outlet]
        public NSButton cbAutoTurnOff { get; private set; }

        [Outlet]
        public NSButton cbBluetooth { get; private set; }

        [Outlet]
        public NSComboBox cbClass { get; private set; }

        [Outlet]
        public NSComboBox cbDistanceUnit { get; private set; }

        [Outlet]
        public NSComboBox cbGliderType { get; private set; }

        [Outlet]
        public NSComboBox cbLatLonFormat { get; private set; }

        [Outlet]
        public NSButton cbNMEA { get; private set; }

        [Outlet]
        public NSComboBox cbNmeaBaudrate { get; private set; }

        [Outlet]
        public NSButton cbStartRecordingPwrOn { get; private set; }

        [Outlet]
        public NSTableColumn colName { get; private set; }

        [Outlet]
        public NanoConfig.MacGUI.LXTableView.LXComboBoxCell colNameCell { get; private set; }

        [Outlet]
        public NSTableView gridTask { get; private set; }

        [Outlet]
        public NSBox groupBox1 { get; private set; }

        [Outlet]
        public NSBox groupBox2 { get; private set; }

        [Outlet]
        public NSBox groupBox3 { get; private set; }

        [Outlet]
        public NSTextField lClass { get; private set; }

        [Outlet]
        public NSTextField lCompetitionID { get; private set; }

        [Outlet]
        public NSTextField lCopilot { get; private set; }

        [Outlet]
        public NSTextField lDeclarationDate { get; private set; }

        [Outlet]
        public NSTextField lDistanceUnit { get; private set; }

        [Outlet]
        public NSTextField lGliderType { get; private set; }

        [Outlet]
        public NSTextField lLatLonFormat { get; private set; }

        [Outlet]
        public NSTextField lLoggingInterval { get; private set; }

        [Outlet]
        public NSTextField lNmeaBaudrate { get; private set; }

        [Outlet]
        public NSTextField lPilot { get; private set; }

        [Outlet]
        public NSTextField lRecordingInterval { get; private set; }

        [Outlet]
        public NSTextField lRegistration { get; private set; }

        [Outlet]
        public NSTextField lStatus { get; private set; }

        [Outlet]
        public NSStepper numLoggingInterval { get; private set; }

        [Outlet]
        public NSTabView tabControl { get; private set; }

        [Outlet]
        public NSTabViewItem tabDeclaration { get; private set; }

        [Outlet]
        public NSTabViewItem tabSettings { get; private set; }

        [Outlet]
        public NSBox taskGroup { get; private set; }

        [Outlet]
        public NSTextField tCompetitionID { get; private set; }

        [Outlet]
        public NSTextField tCopilot { get; private set; }

        [Outlet]
        public NSTextField tPilot { get; private set; }

        [Outlet]
        public NSTextField tRegistration { get; private set; }

        [Action ("bAddPilot_Click:")]
        partial void bAddPilot_Click (NSObject sender);

        [Action ("bCancel_Click:")]
        partial void bCancel_Click (NSObject sender);

        [Action ("bDeclaration_Click:")]
        partial void bDeclaration_Click (NSObject sender);

        [Action ("bDeleteTask_Click:")]
        partial void bDeleteTask_Click (NSObject sender);

        [Action ("bLoadWaypoints_Click:")]
        partial void bLoadWaypoints_Click (NSObject sender);

        [Action ("bLoggerSettings_Click:")]
        partial void bLoggerSettings_Click (NSObject sender);

        [Action ("bOK_Click:")]
        partial void bOK_Click (NSObject sender);

        [Action ("bPointAdd_Click:")]
        partial void bPointAdd_Click (NSObject sender);

        [Action ("bPointDelete_Click:")]
        partial void bPointDelete_Click (NSObject sender);

        [Action ("bSelectPilot_Click:")]
        partial void bSelectPilot_Click (NSObject sender);

        [Action ("cbAutoFinishFlight_CheckedChanged:")]
        partial void cbAutoFinishFlight_CheckedChanged (NSObject sender);

        [Action ("cbBluetooth_CheckedChanged:")]
        partial void cbBluetooth_CheckedChanged (NSObject sender);

        [Action ("cbClass_TextChanged:")]
        partial void cbClass_TextChanged (NSObject sender);

        [Action ("cbDistanceUnit_SelectedIndexChanged:")]
        partial void cbDistanceUnit_SelectedIndexChanged (NSObject sender);

        [Action ("cbLatLonFormat_SelectedIndexChanged:")]
        partial void cbLatLonFormat_SelectedIndexChanged (NSObject sender);

        [Action ("cbNMEA_CheckedChanged:")]
        partial void cbNMEA_CheckedChanged (NSObject sender);

        [Action ("cbNmeaBaudrate_SelectedIndexChanged:")]
        partial void cbNmeaBaudrate_SelectedIndexChanged (NSObject sender);

        [Action ("cbStartRecordingPwrON_CheckedChanged:")]
        partial void cbStartRecordingPwrON_CheckedChanged (NSObject sender);

        [Action ("cdAutoTurnOff_CheckedChanged:")]
        partial void cdAutoTurnOff_CheckedChanged (NSObject sender);

        [Action ("cdGliderType_TextChanged:")]
        partial void cdGliderType_TextChanged (NSObject sender);

        [Action ("numLoggingInterval_ValueChanged:")]
        partial void numLoggingInterval_ValueChanged (NSObject sender);

        [Action ("tCompetitionID_Changed:")]
        partial void tCompetitionID_Changed (NSObject sender);

        [Action ("tCopilot_Changed:")]
        partial void tCopilot_Changed (NSObject sender);

        [Action ("tPilot_Changed:")]
        partial void tPilot_Changed (NSObject sender);

        [Action ("tRegistration_Changed:")]
        partial void tRegistration_Changed (NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (adBoxImage != null) {
                adBoxImage.Dispose ();
                adBoxImage = null;
            }

            if (bAddPilot != null) {
                bAddPilot.Dispose ();
                bAddPilot = null;
            }

            if (bCancel != null) {
                bCancel.Dispose ();
                bCancel = null;
            }

            if (bDeclaration != null) {
                bDeclaration.Dispose ();
                bDeclaration = null;
            }

            if (bDeleteTask != null) {
                bDeleteTask.Dispose ();
                bDeleteTask = null;
            }

            if (bLoadWaypoints != null) {
                bLoadWaypoints.Dispose ();
                bLoadWaypoints = null;
            }

            if (bOK != null) {
                bOK.Dispose ();
                bOK = null;
            }

            if (bPointAdd != null) {
                bPointAdd.Dispose ();
                bPointAdd = null;
            }

            if (bPointDelete != null) {
                bPointDelete.Dispose ();
                bPointDelete = null;
            }

            if (bSelectPilot != null) {
                bSelectPilot.Dispose ();
                bSelectPilot = null;
            }

            if (bSettings != null) {
                bSettings.Dispose ();
                bSettings = null;
            }

            if (cbAutoFinishFlight != null) {
                cbAutoFinishFlight.Dispose ();
                cbAutoFinishFlight = null;
            }

            if (cbAutoTurnOff != null) {
                cbAutoTurnOff.Dispose ();
                cbAutoTurnOff = null;
            }

            if (cbBluetooth != null) {
                cbBluetooth.Dispose ();
                cbBluetooth = null;
            }

            if (cbClass != null) {
                cbClass.Dispose ();
                cbClass = null;
            }

            if (cbDistanceUnit != null) {
                cbDistanceUnit.Dispose ();
                cbDistanceUnit = null;
            }

            if (cbGliderType != null) {
                cbGliderType.Dispose ();
                cbGliderType = null;
            }

            if (cbLatLonFormat != null) {
                cbLatLonFormat.Dispose ();
                cbLatLonFormat = null;
            }

            if (cbNMEA != null) {
                cbNMEA.Dispose ();
                cbNMEA = null;
            }

            if (cbNmeaBaudrate != null) {
                cbNmeaBaudrate.Dispose ();
                cbNmeaBaudrate = null;
            }

            if (cbStartRecordingPwrOn != null) {
                cbStartRecordingPwrOn.Dispose ();
                cbStartRecordingPwrOn = null;
            }

            if (colName != null) {
                colName.Dispose ();
                colName = null;
            }

            if (colNameCell != null) {
                colNameCell.Dispose ();
                colNameCell = null;
            }

            if (gridTask != null) {
                gridTask.Dispose ();
                gridTask = null;
            }

            if (groupBox1 != null) {
                groupBox1.Dispose ();
                groupBox1 = null;
            }

            if (groupBox2 != null) {
                groupBox2.Dispose ();
                groupBox2 = null;
            }

            if (groupBox3 != null) {
                groupBox3.Dispose ();
                groupBox3 = null;
            }

            if (lClass != null) {
                lClass.Dispose ();
                lClass = null;
            }

            if (lCompetitionID != null) {
                lCompetitionID.Dispose ();
                lCompetitionID = null;
            }

            if (lCopilot != null) {
                lCopilot.Dispose ();
                lCopilot = null;
            }

            if (lDeclarationDate != null) {
                lDeclarationDate.Dispose ();
                lDeclarationDate = null;
            }

            if (lDistanceUnit != null) {
                lDistanceUnit.Dispose ();
                lDistanceUnit = null;
            }

            if (lGliderType != null) {
                lGliderType.Dispose ();
                lGliderType = null;
            }

            if (lLatLonFormat != null) {
                lLatLonFormat.Dispose ();
                lLatLonFormat = null;
            }

            if (lLoggingInterval != null) {
                lLoggingInterval.Dispose ();
                lLoggingInterval = null;
            }

            if (lNmeaBaudrate != null) {
                lNmeaBaudrate.Dispose ();
                lNmeaBaudrate = null;
            }

            if (lPilot != null) {
                lPilot.Dispose ();
                lPilot = null;
            }

            if (lRecordingInterval != null) {
                lRecordingInterval.Dispose ();
                lRecordingInterval = null;
            }

            if (lRegistration != null) {
                lRegistration.Dispose ();
                lRegistration = null;
            }

            if (lStatus != null) {
                lStatus.Dispose ();
                lStatus = null;
            }

            if (numLoggingInterval != null) {
                numLoggingInterval.Dispose ();
                numLoggingInterval = null;
            }

            if (tabControl != null) {
                tabControl.Dispose ();
                tabControl = null;
            }

            if (tabDeclaration != null) {
                tabDeclaration.Dispose ();
                tabDeclaration = null;
            }

            if (tabSettings != null) {
                tabSettings.Dispose ();
                tabSettings = null;
            }

            if (taskGroup != null) {
                taskGroup.Dispose ();
                taskGroup = null;
            }

            if (tCompetitionID != null) {
                tCompetitionID.Dispose ();
                tCompetitionID = null;
            }

            if (tCopilot != null) {
                tCopilot.Dispose ();
                tCopilot = null;
            }

            if (tPilot != null) {
                tPilot.Dispose ();
                tPilot = null;
            }

            if (tRegistration != null) {
                tRegistration.Dispose ();
                tRegistration = null;
            }
        }
    }
}

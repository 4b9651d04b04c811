/*
 * Runs the main NanoConfig window on macOS. It finds a connected Nano drive, loads the IGC
 * declaration and an optional CUP waypoint file from the drive's system folder into the pilot
 * fields and the task grid, and writes them back on save. Grid edits follow a fixed sequence: rows
 * change, UpdatePointNames relabels column 0, GridSort orders rows with SortCompare, and
 * RecalcDisCrsGeom refills the leg cells and the task title. BuildTask turns the grid back into a
 * task. The shared hasChanged flag drives the exit prompts. A BackgroundWorker checks for updates,
 * and the update handlers re-invoke themselves on the UI thread.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Globalization;
using NanoConfig.Core;
using NanoConfig.Data;
using NanoConfig.Updating;
using NanoConfig.Modules.DataStructures;
using NanoConfig.GUI.PilotManager;
using NanoConfig.GUI.Ads;
using SeeYouStructure;
using NanoConfig.MacGUI.LXTableView;

#endregion


namespace NanoConfig
{
    public class MainFormAbstract : FormAbstract
    {
        #region Variables
        /// <summary>
        /// Both paths are appended directly to NanoDrive.DriveLetter, so that string is expected to
        /// end with a separator. MainForm_Shown creates the system folder that both files live in.
        /// </summary>
        public const string DeclarationFile = "system/decl";
        public const string AutoloadFile = "system/autoload.cup";

        /// <summary>
        /// These labels are written into column 0 of the task grid by UpdatePointNames and ranked
        /// by SortCompare. strPoint is a format string: formatting it with 3 gives "3. Point".
        /// </summary>
        public const string strStart = "Start";
        public const string strFinish = "Finish";
        public const string strPoint = "{0}. Point";
        public const string strNewPoint = "New Point";

        /// <summary>
        /// Created in MainForm_Shown from the drive letter. bSelectPilot_Click and bAddPilot_Click
        /// use it, so they depend on detection having run first.
        /// </summary>
        public NanoConfig.Core.PilotDB pilotDB;
        public bool userAddedRow;
        public IAsyncResult asyncInvoke;

        /// <summary>
        /// Null until detection succeeds in MainForm_Shown. Every file path in this class is built
        /// from its DriveLetter.
        /// </summary>
        internal NanoConfig.Core.NanoInfo NanoDrive { get; set; }

        private NanoConfig.Updating.LXUpdater updater = new LXUpdater();
        /// <summary>
        /// Runs UpdateNano off the UI thread once MainForm_Shown has finished loading.
        /// </summary>
        public BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Guards MainForm_Shown so that the detection and loading sequence runs only on its first
        /// call.
        /// </summary>
        public bool detectNano = true;

        /// <summary>
        /// Holds what LoadDeclaration parsed. Its Waypoints collection is the fallback lookup for
        /// grid names that are absent from waypointList.
        /// </summary>
        private NanoConfig.Modules.DataStructures.Declaration declaration = new NanoConfig.Modules.DataStructures.Declaration();
        /// <summary>
        /// Holds waypoints from the autoload CUP file or from a file the user picks. Lookups use
        /// upper-cased names, and the names also fill the choices of the name column.
        /// </summary>
        private WaypointList waypointList = new WaypointList();
        public IList<ITaskLX> taskList = new List<ITaskLX> ();
        /// <summary>
        /// Set only when the user loads a waypoint file. Only then does WriteDeclaration rewrite
        /// the autoload CUP file.
        /// </summary>
        public bool saveCup = false;
        /// <summary>
        /// Set just before exiting from OK or Cancel, so that MainForm_FormClosing does not ask
        /// about saving a second time.
        /// </summary>
        public bool skipClosingDialog = false;
        /// <summary>
        /// Set by nearly every edit handler and by LoadDeclaration's result. MainForm_FormClosing
        /// and bCancel_Click ask for confirmation before discarding changes when it is true.
        /// </summary>
        public bool hasChanged = false;
        /// <summary>
        /// Declaration dates not later than this are treated as absent, and LoadDeclaration
        /// replaces them with the current UTC time.
        /// </summary>
        public readonly DateTime FirstDate = new DateTime(2013, 1, 1);
        public LatLonFormat latLonFormat = LatLonFormat.DegreesDecimalMinutes;
        /// <summary>
        /// Written into the flight and the task by WriteDeclaration. UpdateDeclarationDate keeps
        /// this field and the date label in step, and every task edit resets it to the current
        /// time.
        /// </summary>
        public DateTime declarationDate = DateTime.UtcNow;

        public bool showAds;
        public DistanceUnit distanceUnit;

        /// <summary>
        /// Opaque tooltip handles passed to SetToolTip and ShowToolTip. messageTT is shared by the
        /// short warnings of the add-point and delete-point buttons.
        /// </summary>
        public object messageTT;
        public object selectPilotEmptyTT;
        public object pointAddTT;
        public object pointDeleteTT;
        public object pathDeleteTT;
        public object addPilotTT;
        public object selectPilotTT;
        public object saveTT;
        public object cancelTT;
        public object loadWptsTT;
        public object webTT;
        public object recorderSettingsTT;
        public object recorderSettings2TT;

        #endregion

        #region Properties

        public LatLonFormat LatLonFormat
        {
            get { return this.latLonFormat; }
            // On first use the setter fills the combo box with one description per enum name, in
            // declaration order, then selects the item whose index equals the numeric value. This
            // mapping holds only while the enum's values run 0, 1, 2 in that order.
            // cbLatLonFormat_SelectedIndexChanged casts the index back the same way.
            set
            {
                this.latLonFormat = value;
                if (GetItemsCount(this.cbLatLonFormat) < 1)
                {
                    Type t = typeof(LatLonFormat);
                    foreach (string s in Enum.GetNames(t))
                        AddItem(this.cbLatLonFormat, Tools.GetEnumDescription(t, s));
                }

                SetSelectedIndex(this.cbLatLonFormat, (int)value);
            }
        }

        public DistanceUnit DistanceUnit
        {
            get { return this.distanceUnit; }
            // Uses the same lazy fill and index mapping as LatLonFormat, for the distance combo
            // box. RecalcDisCrsGeom reads this value both to convert metres and to pick the unit
            // suffix.
            set
            {
                this.distanceUnit = value;
                if (GetItemsCount(this.cbDistanceUnit) < 1)
                {
                    Type t = typeof(DistanceUnit);
                    foreach (string s in Enum.GetNames(t))
                        AddItem(this.cbDistanceUnit, Tools.GetEnumDescription(t, s));
                }

                SetSelectedIndex(this.cbDistanceUnit, (int)value);
            }
        }

        #endregion

        #region Form Components

        #region Other components
        /// <summary>
        /// Every control accessor casts Form to MainWindowController on each access. If Form is
        /// some other type, the cast gives null and the access throws NullReferenceException.
        /// </summary>
        public AppKit.NSButton bDeclaration { get { return (this.Form as MainWindowController).bDeclaration; } }
        public AppKit.NSButton bSettings { get { return (this.Form as MainWindowController).bSettings; } }
        #endregion

        #region NSTabView declarationTab
        public AppKit.NSTabView tabControl { get { return (this.Form as MainWindowController).tabControl; } }
        public AppKit.NSTabViewItem tabDeclaration { get { return (this.Form as MainWindowController).tabDeclaration; } }
        public AppKit.NSTabViewItem tabSettings { get { return (this.Form as MainWindowController).tabSettings; } }
        #endregion

        #region declaration
        public AppKit.NSTextField tPilot { get { return (this.Form as MainWindowController).tPilot; } }
        public AppKit.NSTextField lPilot { get { return (this.Form as MainWindowController).lPilot; } }

        public AppKit.NSBox groupBox1 { get { return (this.Form as MainWindowController).groupBox1; } }

        public AppKit.NSTextField tCopilot { get { return (this.Form as MainWindowController).tCopilot; } }
        public AppKit.NSTextField lCopilot { get { return (this.Form as MainWindowController).lCopilot; } }

        public AppKit.NSTextField lCompetitionID { get { return (this.Form as MainWindowController).lCompetitionID; } }

        public AppKit.NSComboBox cbClass { get { return (this.Form as MainWindowController).cbClass; } }
        public AppKit.NSTextField lClass { get { return (this.Form as MainWindowController).lClass; } }

        public AppKit.NSTextField tRegistration { get { return (this.Form as MainWindowController).tRegistration; } }
        public AppKit.NSTextField lRegistration { get { return (this.Form as MainWindowController).lRegistration; } }

        public AppKit.NSTextField lGliderType { get { return (this.Form as MainWindowController).lGliderType; } }
        public AppKit.NSTextField tCompetitionID { get { return (this.Form as MainWindowController).tCompetitionID; } }
        public AppKit.NSButton bSelectPilot { get { return (this.Form as MainWindowController).bSelectPilot; } }
        #endregion

        #region declaration - task
        public AppKit.NSBox taskGroup { get { return (this.Form as MainWindowController).taskGroup; } }
        public AppKit.NSTableView gridTask { get { return (this.Form as MainWindowController).gridTask; } }
        public AppKit.NSButton bPointAdd { get { return (this.Form as MainWindowController).bPointAdd; } }
        public AppKit.NSButton bPointDelete { get { return (this.Form as MainWindowController).bPointDelete; } }

        public AppKit.NSTextField lRecordingInterval { get { return (this.Form as MainWindowController).lRecordingInterval; } }
        public AppKit.NSButton bLoadWaypoints { get { return (this.Form as MainWindowController).bLoadWaypoints; } }
        public AppKit.NSTextField lDeclarationDate { get { return (this.Form as MainWindowController).lDeclarationDate; } }
        public AppKit.NSOpenPanel openFileDlg { get { return (this.Form as MainWindowController).openFileDlg; } }
        public AppKit.NSComboBox cbGliderType { get { return (this.Form as MainWindowController).cbGliderType; } }
        public AppKit.NSButton bAddPilot { get { return (this.Form as MainWindowController).bAddPilot; } }
        #endregion

        #region Ok & Cancel
        public AppKit.NSButton bOK { get { return (this.Form as MainWindowController).bOK; } }
        public AppKit.NSButton bCancel { get { return (this.Form as MainWindowController).bCancel; } }
        #endregion

        #region declaration - logger settings
        public AppKit.NSBox groupBox2 { get { return (this.Form as MainWindowController).groupBox2; } }
        public AppKit.NSBox groupBox3 { get { return (this.Form as MainWindowController).groupBox3; } }

        public AppKit.NSStepper numLoggingInterval { get { return (this.Form as MainWindowController).numLoggingInterval; } }
        public AppKit.NSTextField lLoggingInterval { get { return (this.Form as MainWindowController).lLoggingInterval; } }
        public AppKit.NSButton cbAutoFinishFlight { get { return (this.Form as MainWindowController).cbAutoFinishFlight; } }
        public AppKit.NSButton cbBluetooth { get { return (this.Form as MainWindowController).cbBluetooth; } }


        public AppKit.NSComboBox cbLatLonFormat { get { return (this.Form as MainWindowController).cbLatLonFormat; } }
        public AppKit.NSTextField lLatLonFormat { get { return (this.Form as MainWindowController).lLatLonFormat; } }

        public AppKit.NSComboBox cbDistanceUnit { get { return (this.Form as MainWindowController).cbDistanceUnit; } }
        public AppKit.NSTextField lDistanceUnit { get { return (this.Form as MainWindowController).lDistanceUnit; } }

        public AppKit.NSButton bDeleteTask { get { return (this.Form as MainWindowController).bDeleteTask; } }

        public AppKit.NSTableColumn colName { get { return (this.Form as MainWindowController).colName; } }
        public LXComboBoxCell colNameCell { get { return (this.Form as MainWindowController).colNameCell; } }

        public AppKit.NSButton cbNMEA { get { return (this.Form as MainWindowController).cbNMEA; } }
        public AppKit.NSTextField lNmeaBaudrate { get { return (this.Form as MainWindowController).lNmeaBaudrate; } }
        public AppKit.NSComboBox cbNmeaBaudrate { get { return (this.Form as MainWindowController).cbNmeaBaudrate; } }

        #endregion

        /// <summary>
        /// Forwards to the ad view's Abstract. The constructor starts it only when ads are enabled.
        /// </summary>
        public NanoConfig.GUI.Ads.AdBoxAbstract adBoxAbstract { get { return this.adBox.Abstract; } }
        public NanoConfig.MacGUI.Ads.AdBoxMac adBox { get { return (this.Form as MainWindowController).adBoxImage; } }
        public AppKit.NSTextField lStatus { get { return (this.Form as MainWindowController).lStatus; } }
        public AppKit.NSButton cbAutoTurnOff { get { return (this.Form as MainWindowController).cbAutoTurnOff; } }
        public AppKit.NSButton cbStartRecordingPwrON { get { return (this.Form as MainWindowController).cbStartRecordingPwrOn; } }
        #endregion

        /// <summary>
        /// Wires the worker and the three updater events before anything can raise them, then sets
        /// the tooltips. The Nano itself is detected later, in MainForm_Shown via FormLoaded.
        /// </summary>
        public MainFormAbstract(object form, bool ads)
            : base()
        {
            this.Form = form;
            this.showAds = ads;
            SetText(this.Form, "NanoConfig v" + UtilAbstract.RunningVersion().ToString(3));

            this.worker.DoWork += this.UpdateNano;

            this.updater.UpdateAvailable += this.updater_UpdateAvailable;
            this.updater.DownloadFailed += this.updater_DownloadFailed;
            this.updater.Updating += this.updater_Updating;
            SetToolTip(this.bPointAdd, "Add point to task", this.pointAddTT);
            SetToolTip(this.bPointDelete, "Remove selected point from task", this.pointDeleteTT);
            SetToolTip(this.bDeleteTask, "Clear current task", this.pathDeleteTT);
            SetToolTip(this.bAddPilot, "Add current pilot data to pilot list", this.addPilotTT);
            SetToolTip(this.bSelectPilot, "Select pilot from pilot list", this.selectPilotTT);
            SetToolTip(this.bOK, "Save settings and exit", this.saveTT);
            SetToolTip(this.bCancel, "Exit without saving", this.cancelTT);
            SetToolTip(this.bLoadWaypoints, "Load waypoints from file", this.loadWptsTT);
            SetToolTip(this.adBox, "Click for more information", this.webTT);
            // These two tooltips describe the mutual exclusion that the two recorder checkbox
            // handlers enforce.
            SetToolTip(this.cbStartRecordingPwrON, "Disables 'Automatic Nano shutdown on finished flight'", this.recorderSettingsTT);
            SetToolTip(this.cbAutoTurnOff, "Disables 'Start recording on power on'", this.recorderSettings2TT);

            if (this.showAds) this.adBoxAbstract.Start();
        }

        /// <summary>
        /// Rebuilds the task grid from declaration.Task, or with seven blank rows when there is no
        /// task. It then relabels, recomputes legs and sorts by column 0, all while the grid is
        /// suspended. With seven blank rows, rows 0 to 5 get Start, "1. Point" to "4. Point" and
        /// Finish, and row 6 is left unlabelled.
        /// </summary>
        public void LoadGrid()
        {
            // Initialises the column first, so the name column's cell choices exist before rows
            // are added.
            ColInit(this.gridTask, this.colName, this);

            GridSuspend(this.gridTask);
            if (this.declaration.Task == null || this.declaration.Task.Count == 0)
            { //no task
                for (int i = 0; i < 7; i++)
                    GridAddRow(this.gridTask, new string[] { "", "", "", "", "", "" });
            }

            else
            {
                ITaskLX task = this.declaration.Task;
                // Only this branch clears the grid. The empty-task branch appends its seven rows
                // to whatever the grid already holds.
                GridClear(this.gridTask);

                for (int i = 0; i < task.Count; i++)
                {
                    IWaypoint wp = task[i];
                    // Column layout: 0 point label, 1 waypoint name, 2 latitude, 3 longitude, 4
                    // leg distance, 5 leg course. The label and leg cells are left blank here and
                    // filled by the two calls below the loop.
                    GridAddRow(this.gridTask, new string[] { "", wp.Name, Tools.LatitudeToString(wp.Latitude, this.LatLonFormat),
                        Tools.LongitudeToString(wp.Longitude, this.LatLonFormat), "", "" });
                }
            }

            UpdatePointNames();

            RecalcDisCrsGeom();

            GridSort(this.gridTask, 0, ListSortDirection.Ascending);
            GridResume(this.gridTask);
        }


        public void SetRowData(IWaypoint wp, int rowIndex)
        {
            // Indexes outside the grid are ignored instead of throwing.
            if (rowIndex < 0 || GridRowCount(this.gridTask) <= rowIndex) return;

            this.SetRowData(wp, GridGetRow(this.gridTask, rowIndex));
        }

        /// <summary>
        /// With a waypoint, writes the name and formatted coordinates and blanks the leg cells so
        /// RecalcDisCrsGeom can refill them. With null, blanks every cell except the label in
        /// column 0.
        /// </summary>
        public void SetRowData(IWaypoint wp, Object row)
        {
            if (wp != null)
            {
                GridSetValue(row, 1, wp.Name);
                GridSetValue(row, 2, Tools.LatitudeToString(wp.Latitude, this.LatLonFormat));
                GridSetValue(row, 3, Tools.LongitudeToString(wp.Longitude, this.LatLonFormat));
                GridSetValue(row, 4, "");
                GridSetValue(row, 5, "");

            }

            else
            {
                for (int i = 1; i < GridCellCount(row); i++)
                    GridSetValue(row, i, "");
            }
        }


        /// <summary>
        /// Labels every row except the last: the first as Start, the second-to-last as Finish, and
        /// the rows between as numbered points. With 5 rows, numRows is 4, giving Start, "1.
        /// Point", "2. Point", Finish, and row 4 keeps its old label. With 2 rows only Start is
        /// written; with 1 row nothing is written.
        /// </summary>
        public void UpdatePointNames()
        {
            int numRows = GridRowCount(this.gridTask) - 1;
            int count = 1;
            for (int i = 0; i < numRows; i++)
            {
                Object row = GridGetRow(this.gridTask, i);

                if (i == 0)
                    GridSetValue(row, 0, strStart);

                else if (i == numRows - 1)
                    GridSetValue(row, 0, strFinish);

                else
                    GridSetValue(row, 0, String.Format(strPoint, count++));
            }
        }

        /// <summary>
        /// For each row whose name resolves, first in waypointList and then in the declaration's
        /// waypoints, rewrites its cells with the current coordinate format when reload is true.
        /// This is how a format change reaches existing rows. Empty or unresolved rows are left as
        /// they are. Legs are recomputed once at the end.
        /// </summary>
        public void ValidateRows(bool reload)
        {
            for (int i = 0; i < GridRowCount(this.gridTask); i++)
            {
                Object row = GridGetRow(this.gridTask, i);
                String name = GridGetValue(row, 1);
                IWaypoint wp;
                // Lookup keys are upper-cased with the invariant culture, so matching does not
                // depend on the user's locale casing rules.
                if (String.IsNullOrEmpty(name) || ((wp = this.waypointList[name.ToUpper(CultureInfo.InvariantCulture)]) == null))
                {
                    if (reload && !String.IsNullOrEmpty(name) && ((wp = this.declaration.Waypoints[name.ToUpper(CultureInfo.InvariantCulture)]) != null))
                        this.SetRowData(wp, row);
                }

                else if (reload)
                    this.SetRowData(wp, row);
            }

            if (reload)
                this.RecalcDisCrsGeom();
        }

        /// <summary>
        /// Comparison the grid's data source uses to order rows by their column 0 label. Ranks:
        /// Start 0, "n. Point" 2+n, Finish MaxValue-3, New Point MaxValue-2, empty MaxValue-1, null
        /// MaxValue; any other text keeps rank 2. Example: "3. Point" against Finish compares 5
        /// with 2147483644 and returns -1.
        /// </summary>
        public int SortCompare(String s1, String s2)
        {
            int num1 = 2;
            int num2 = 2;
            int res = 0;

            switch (s1)
            {
                case null: num1 = Int32.MaxValue; break;
                default:
                    int index = s1.IndexOf('.');
                    // The text before the first dot must parse as an integer, or Int32.Parse
                    // throws. A dot at index 0 skips this branch.
                    if (index > 0) num1 = 2 + Int32.Parse(s1.Substring(0, index));
                    else if (s1 == strStart) num1 = 0;
                    else if (s1 == strFinish) num1 = 2147483644;
                    else if (s1 == strNewPoint) num1 = 2147483645;
                    else if (s1 == "") num1 = 2147483646;
                    break;
            }

            switch (s2)
            {
                case null: num2 = Int32.MaxValue; break;
                default:
                    int index = s2.IndexOf('.');
                    if (index > 0) num2 = 2 + Int32.Parse(s2.Substring(0, index));
                    else if (s2 == strStart) num2 = 0;
                    else if (s2 == strFinish) num2 = 2147483644;
                    else if (s2 == strNewPoint) num2 = 2147483645;
                    else if (s2 == "") num2 = 2147483646;
                    break;
            }

            // When both labels keep the default rank 2, the result stays 0 and they compare as
            // equal.
            if (num1 != 2 || num2 != 2)
                res = num1.CompareTo(num2);

            return res;
        }

        /// <summary>
        /// Reads the declaration file and fills the pilot fields and the date, then loads the
        /// autoload CUP file if present, and finally rebuilds the grid. Returns true when the date
        /// had to be set to now because the file is missing, reading failed or there was no usable
        /// date. MainForm_Shown stores this result as hasChanged, so the fresh date is offered for
        /// saving.
        /// </summary>
        public bool LoadDeclaration()
        {
            bool setTime = false;
            FileStream f = null;

            try
            {
                f = new FileStream(this.NanoDrive.DriveLetter + MainFormAbstract.DeclarationFile, FileMode.Open);
                // Parse fills the declaration's FlightInfo and Task through out arguments.
                // InitWaypoints then prepares declaration.Waypoints, which serves as the fallback
                // for name lookups.
                NanoConfig.Core.IGCParser.Parse(f, out this.declaration.FlightInfo, out this.declaration.Task);

                this.declaration.InitWaypoints();

                // Blank values and the literal "Unknown" are skipped, so the control keeps
                // whatever text it held before.
                if (this.IsValidString(this.declaration.FlightInfo.Pilot))
                    SetText(this.tPilot, this.declaration.FlightInfo.Pilot);

                if (this.IsValidString(this.declaration.FlightInfo.CoPilot))
                    SetText(this.tCopilot, this.declaration.FlightInfo.CoPilot);

                if (this.IsValidString(this.declaration.FlightInfo.Glider))
                    SetText(this.cbGliderType, this.declaration.FlightInfo.Glider);

                if (this.IsValidString(this.declaration.FlightInfo.Registration))
                    SetText(this.tRegistration, this.declaration.FlightInfo.Registration);

                if (this.IsValidString(this.declaration.FlightInfo.Cclass))
                    SetText(this.cbClass, this.declaration.FlightInfo.Cclass);

                if (this.IsValidString(this.declaration.FlightInfo.Cnumber))
                    SetText(this.tCompetitionID, this.declaration.FlightInfo.Cnumber);

                // A null task, or a date not after FirstDate, falls back to the current UTC time.
                if (this.declaration.Task != null && this.declaration.Task.DeclarationDate > FirstDate)
                    this.UpdateDeclarationDate(this.declaration.Task.DeclarationDate);

                else
                {
                    this.UpdateDeclarationDate(DateTime.UtcNow);
                    setTime = true;
                }
            }

            catch (FileNotFoundException)
            {
                // A missing declaration file is not reported to the user. The date is simply set
                // to now and flagged as new.
                this.UpdateDeclarationDate(DateTime.UtcNow);
                setTime = true;
            }

            catch (Exception ex)
            {
                ShowMessage("Error loading declaration.\r\nException info: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                this.UpdateDeclarationDate(DateTime.UtcNow);
                setTime = true;
            }

            finally
            {
                if (f != null)
                    f.Close();
            }


            // The autoload step runs whether or not the declaration step succeeded. Any error here
            // is swallowed without a message, so a bad CUP file does not stop loading.
            f = null;
            try
            {
                if (File.Exists(this.NanoDrive.DriveLetter + MainFormAbstract.AutoloadFile))
                {
                    f = new FileStream(this.NanoDrive.DriveLetter + MainFormAbstract.AutoloadFile, FileMode.Open);
                    SeeYouStructure.CupParser.Load(f, this.waypointList, this.taskList, Encoding.ASCII);
                    // Replaces the name column's choices with the loaded waypoint names, then
                    // refreshes the existing rows against them.
                    ColClear(this.colName);
                    foreach (IWaypoint wp in this.waypointList)
                    {
                        ColAdd(this.colName, wp.Name);
                    }

                    this.ValidateRows(true);
                }
            }

            catch (Exception) { ;}
            finally
            {
                if (f != null)
                    f.Close();
            }


            // Runs last so that the grid and the leg values reflect both the declaration and any
            // autoload waypoints.
            this.LoadGrid();

            return setTime;
        }


        /// <summary>
        /// Builds the flight header from the pilot fields and the task from the grid, overwrites
        /// the declaration file, and rewrites the autoload CUP file when saveCup is set. Errors
        /// writing the declaration propagate to SaveData, which offers a retry; errors writing the
        /// CUP file are swallowed. Returns true whenever it returns normally.
        /// </summary>
        public bool WriteDeclaration()
        {
            SeeYouStructure.FlightImplementation.Flight flight = new SeeYouStructure.FlightImplementation.Flight();

            flight.Pilot = GetText(this.tPilot);
            flight.CoPilot = GetText(this.tCopilot);
            flight.Glider = GetText(this.cbGliderType);
            flight.Registration = GetText(this.tRegistration);
            flight.Cclass = GetText(this.cbClass);
            flight.Cnumber = GetText(this.tCompetitionID);
            flight.FrType = "NanoConfig";
            flight.UtcDate = declarationDate;

            // The chained assignment clears the engine, firmware and hardware fields of the
            // flight.
            flight.GpsEng = flight.FwVer = flight.HwVer = null;

            ITaskLX task = this.BuildTask();
            task.DeclarationDate = declarationDate;
            task.FlightDate = DateTime.MinValue;
            // The task id packs month and day: month 3, day 7 gives 307.
            task.Id = declarationDate.Month * 100 + declarationDate.Day;

            FileStream f = null;
            try
            {
                // FileMode.Create replaces any existing declaration file before IGCParser.Write
                // fills it.
                f = new FileStream(this.NanoDrive.DriveLetter + MainFormAbstract.DeclarationFile, FileMode.Create);
                NanoConfig.Core.IGCParser.Write(f, flight, task);
                f.Flush();
                f.Close();
            }

            finally
            {
                if (f != null)
                    f.Close();
            }

            if (this.saveCup)
            {
                f = null;
                try
                {
                    f = new FileStream(this.NanoDrive.DriveLetter + MainFormAbstract.AutoloadFile, FileMode.Create);

                    SeeYouStructure.CupParser.ContinentVersion version = new SeeYouStructure.CupParser.ContinentVersion();
                    SeeYouStructure.CupParser.Save(f, this.waypointList, taskList, version, Encoding.ASCII, true);
                }
                catch (Exception) { ;}
                finally
                { if (f != null) f.Close(); }
            }

            return true;
        }


        /// <summary>
        /// Shows the time in the current culture's long date and time formats. The value is stored
        /// unchanged, so a UTC time stays UTC.
        /// </summary>
        public void UpdateDeclarationDate(DateTime date)
        {
            SetText(this.lDeclarationDate, "Declaration date: " + date.ToLongDateString() + " " + date.ToLongTimeString());
            this.declarationDate = date;
        }


        #region events
        /// <summary>
        /// Replaces waypointList and taskList with the chosen file's contents and sets saveCup, so
        /// the set is written to the autoload file on save. The lists are cleared before the file
        /// is opened. If opening or parsing throws, the name column still offers the old names.
        /// </summary>
        public void bLoadWaypoints_Click(Object sender, EventArgs e)
        {
            string fileName;
            if (OpenFileDialog(this.openFileDlg, this.Form, out fileName))
            {
                FileStream f = null;
                try
                {
                    this.waypointList.Clear();
                    this.taskList.Clear();
                    f = new FileStream(fileName, FileMode.Open);
                    SeeYouStructure.CupParser.Load(f, this.waypointList, this.taskList, Encoding.ASCII);
                    ColClear(this.colName);
                    foreach (IWaypoint wp in this.waypointList)
                    {
                        ColAdd(this.colName, wp.Name);
                    }

                    this.ValidateRows(true);
                    this.saveCup = true;
                }

                catch (Exception ex)
                {
                    ShowMessage("Error loading waypoint file.\r\nException info: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                finally
                {
                    if (f != null)
                        f.Close();
                }
            }
        }

        public void bDeclaration_Click(Object sender, EventArgs e)
        {
            SetActiveTab(this.tabControl, this.tabDeclaration);
        }

        public void bLoggerSettings_Click(Object sender, EventArgs e)
        {
            SetActiveTab(this.tabControl, this.tabSettings);
        }

        public void bAdvanced_Click(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Inserts a blank row after the selected one, or appends one, then relabels, re-sorts and
        /// places the cursor on the name cell of the new row.
        /// </summary>
        public void bPointAdd_Click(Object sender, EventArgs e)
        {
            // A 22-row grid still accepts a row and grows to 23. At 23 rows only the tooltip is
            // shown and nothing changes.
            if (GridRowCount(this.gridTask) > 22)
            {
                ShowToolTip(this.messageTT, "Cannot add more than 20 points.", this.bPointAdd,
                    GetWidth(this.bPointAdd) - 20, - 40, 1500);
                return;
            }

            int index = Int32.MaxValue;
            if (GridSelectedRowsCount(this.gridTask) > 0)
                index = GridSelectedRowFirstIndex(this.gridTask);

            // When nothing is selected, or the last row is selected, the row is appended instead
            // of inserted.
            if (index != Int32.MaxValue && index != GridRowCount(this.gridTask) - 1)
                GridInsertRow(this.gridTask, index + 1, new string[] { "", "", "", "", "", "" });

            else
                GridAddRow(this.gridTask, new string[] { "", "", "", "", "", "" });

            this.UpdatePointNames();

            GridSort(this.gridTask, 0, ListSortDirection.Ascending);
            GridSelectedClear(this.gridTask);

            // With row 2 selected, the new row is at 3 and index becomes 3. With no selection, the
            // row two from the end is chosen, which UpdatePointNames labels Finish.
            if (index != Int32.MaxValue)
                index++;
            else
                index = GridRowCount(this.gridTask) - 2;

            Object c = GridGetCell(GridGetRow(this.gridTask, index), 1);
            GridSetSelectedCell(c, true);
            GridSetCurrentCell(this.gridTask, c);

            GridFocus(this.gridTask);

            this.hasChanged = true;
            // Any task edit restamps the declaration date with the current time.
            this.UpdateDeclarationDate(DateTime.UtcNow);

            GridRefresh(this.gridTask);
        }

        /// <summary>
        /// Deletes the selected row. With three rows or fewer, it instead blanks all rows and keeps
        /// one row fewer. The last row is never deleted. Afterwards the selection moves up one row,
        /// clamped to the valid range, and legs are recomputed.
        /// </summary>
        public void bPointDelete_Click(Object sender, EventArgs e)
        {
            if (GridSelectedRowsCount(this.gridTask) > 0)
            {
                int index = GridSelectedRowFirstIndex(this.gridTask);
                if (index == GridRowCount(this.gridTask) - 1)
                    return;


                // Example: with 3 rows, the grid is rebuilt as 2 blank rows no matter which row
                // was selected.
                if (GridRowCount(this.gridTask) <= 3)
                {
                    int rows = GridRowCount(this.gridTask) - 1;
                    GridClear(this.gridTask);
                    for (int i = 0; i < rows; i++)
                        GridAddRow(this.gridTask, new string[] { "", "", "", "", "", "" });
                }

                else
                    GridRemoveRow(this.gridTask, index);


                this.UpdatePointNames();

                GridSort(this.gridTask, 0, ListSortDirection.Ascending);
                GridFocus(this.gridTask);

                GridSelectedClear(this.gridTask);
                // Example: with 7 rows, deleting row 5 leaves 6 rows; index becomes 4, which is
                // not above 6 - 2, so row 4 is selected. Deleting row 0 gives -1, which is clamped
                // to 0.
                index--;
                if (index > GridRowCount(this.gridTask) - 2 && (GridRowCount(this.gridTask) - 1) > 0)
                    index--;

                if (index < 0)
                    index = 0;

                GridSetSelectedRow(this.gridTask, index, true);

                this.RecalcDisCrsGeom();

                this.hasChanged = true;
                GridRefresh(this.gridTask);
                this.UpdateDeclarationDate(DateTime.UtcNow);
            }

            else ShowToolTip(this.messageTT, "You need to select a waypoint first.", this.bPointDelete, GetWidth(this.bPointDelete) - 20,
                - 40, 1500);

        }

        /// <summary>
        /// Clears the task by rebuilding the grid with one row fewer than before, all blank, then
        /// relabels and restamps the date.
        /// </summary>
        public void bDeleteTask_Click(Object sender, EventArgs e)
        {
            int rows = GridRowCount(this.gridTask) - 1;
            GridClear(this.gridTask);
            for (int i = 0; i < rows; i++)
                GridAddRow(this.gridTask, new string[] { "", "", "", "", "", "" });

            this.UpdatePointNames();
            this.RecalcDisCrsGeom();

            this.hasChanged = true;
            GridRefresh(this.gridTask);
            this.UpdateDeclarationDate(DateTime.UtcNow);
        }


        /// <summary>
        /// Opens the pilot manager only when the database holds pilots. A non-null selection copies
        /// all six fields into the form and marks it changed.
        /// </summary>
        public void bSelectPilot_Click(Object sender, EventArgs e)
        {
            if (this.pilotDB.Pilots.Length == 0)
            {
                ShowToolTip(this.selectPilotEmptyTT, "Pilot list is empty. You need to add a pilot first.",
                    this.bSelectPilot, GetWidth(this.bSelectPilot) - 20, - 40, 1500);
            }

            else
            {
                PilotManagerAbstract pm = new PilotManagerAbstract(this.pilotDB);
                pm.ShowDialog(this);

                Pilot p = pm.SelectedPilot;
                if (p != null)
                {
                    SetText(this.tPilot, p.PilotName);
                    SetText(this.tCopilot, p.CopilotName);
                    SetText(this.cbGliderType, p.GliderType);
                    SetText(this.tRegistration, p.Registration);
                    SetText(this.cbClass, p.Class);
                    SetText(this.tCompetitionID, p.CompetitionID);
                    this.hasChanged = true;
                }
            }
        }

        /// <summary>
        /// Adds the current field values to the pilot database as a new pilot. hasChanged is not
        /// set here.
        /// </summary>
        public void bAddPilot_Click(Object sender, EventArgs e)
        {
            Pilot p = new Pilot();

            p.PilotName = GetText(this.tPilot);
            p.CopilotName = GetText(this.tCopilot);
            p.GliderType = GetText(this.cbGliderType);
            p.Registration = GetText(this.tRegistration);
            p.Class = GetText(this.cbClass);
            p.CompetitionID = GetText(this.tCompetitionID);

            this.pilotDB.Add(p);
        }
        #endregion

        /// <summary>
        /// Fills the distance and course cells of each named row from the previous resolved
        /// waypoint and sums the legs. It then titles the task box with the total and the task's
        /// shape. Needs at least three rows. Rows whose names resolve to nothing are skipped
        /// without breaking the chain, so A, blank, B gives one leg, from A to B, on B's row.
        /// </summary>
        public void RecalcDisCrsGeom()
        {
            if (GridRowCount(this.gridTask) < 3) return;

            SeeYouStructure.FixImplementation.Waypoint last = null;
            Object row = GridGetRow(this.gridTask, 0);
            String name = GridGetValue(row, 1);
            // If the first row is blank or its name is unknown, last stays null and no leg is
            // computed for any row. This is because last only advances inside the branch that
            // requires it to be non-null.
            if (!String.IsNullOrEmpty(name))
            {
                last = (SeeYouStructure.FixImplementation.Waypoint)this.waypointList[name.ToUpper(CultureInfo.InvariantCulture)];
                if (last == null) last = (SeeYouStructure.FixImplementation.Waypoint)this.declaration.Waypoints[name.ToUpper(CultureInfo.InvariantCulture)];
            }

            double totalDistance = 0;
            // The unit suffix is the enum's description text, appended directly after each number.
            String unitString = Tools.GetEnumDescription(typeof(DistanceUnit), this.DistanceUnit.ToString());

            for (int i = 1; i < GridRowCount(this.gridTask); i++)
            {
                row = GridGetRow(this.gridTask, i);
                name = GridGetValue(row, 1);
                if (!String.IsNullOrEmpty(name))
                {
                    SeeYouStructure.FixImplementation.Waypoint wpt = this.waypointList[name.ToUpper(CultureInfo.InvariantCulture)] as SeeYouStructure.FixImplementation.Waypoint;
                    if (wpt == null) wpt = (SeeYouStructure.FixImplementation.Waypoint)this.declaration.Waypoints[name.ToUpper(CultureInfo.InvariantCulture)];

                    if (last != null && wpt != null)
                    {
                        double distance = 0;
                        double course = 0;
                        // DisCrs yields the distance in metres and the course in radians, which
                        // are converted below. If it fails, the method returns at once and the
                        // task title is left as it was.
                        if (Globals.DisCrs(ref distance, ref course, last.Latitude, last.Longitude, wpt.Latitude, wpt.Longitude))
                        {
                            totalDistance += distance;
                            GridSetValue(row, 4, Globals.ConvertFromMetres(distance, this.DistanceUnit).ToString("0.0") + unitString);
                            // The course is rounded to whole degrees; 1.5708 rad prints as "90°".
                            GridSetValue(row, 5, Math.Round(course * Globals.RAD2DEG).ToString() + "°");
                        }

                        else return;

                        last = wpt;
                    }
                }
            }

            // The title uses BuildTask, which skips the last grid row, while the leg loop above
            // includes that row.
            TaskLX t = this.BuildTask();
            if (t.Count > 2)
            {
                t.Geometry();
                // Polygon tasks report the number of points between the first and the last, so 6
                // task points read as "Polygon with 4 points".
                if (t.Description == TaskType.MultiPointPolygon)
                    SetText(this.taskGroup,
                        String.Format("Task: {0:F1}{1}, Polygon with {2} points", Globals.ConvertFromMetres(totalDistance, this.DistanceUnit),
                        unitString, t.Count - 2));

                else 
                    SetText(this.taskGroup, 
                        String.Format("Task: {0:F1}{1}, {2}", Globals.ConvertFromMetres(totalDistance, this.DistanceUnit), 
                        unitString, t.ShortDescription));
            }

            else SetText(this.taskGroup, "Task");
        }


        /// <summary>
        /// Builds a task from every grid row except the last, skipping blank names and names that
        /// resolve in neither lookup. Each resolved waypoint is assigned into a new TaskPoint. With
        /// two or more points, the first becomes the takeoff and the last the landing.
        /// </summary>
        public TaskLX BuildTask()
        {
            TaskLX task = new TaskLX();
            for (int i = 0; i < GridRowCount(this.gridTask) - 1; i++)
            {
                Object row = GridGetRow(this.gridTask, i);
                String name = GridGetValue(row, 1);
                IWaypoint wp;
                if (String.IsNullOrEmpty(name))
                    continue;

                if ((wp = this.waypointList[name.ToUpper(CultureInfo.InvariantCulture)]) == null)
                {
                    if ((wp = this.declaration.Waypoints[name.ToUpper(CultureInfo.InvariantCulture)]) == null) continue;
                }

                SeeYouStructure.FixImplementation.TaskPoint tp = new SeeYouStructure.FixImplementation.TaskPoint();
                tp.Assign(wp);
                task.Add(tp);
            }

            if (task.Count >= 2)
            {
                task.Takeoff = task[0];
                task.Landing = task[task.Count - 1];
            }

            return task;
        }

        /// <summary>
        /// Treats null, the empty string and the placeholder "Unknown" as missing.
        /// </summary>
        public bool IsValidString(string s)
        {
            return !String.IsNullOrEmpty(s) && s != "Unknown";
        }

        public void cbGliderType_TextChanged(object sender, EventArgs e)
        {
            this.hasChanged = true;
        }

        public void cbClass_TextChanged(object sender, EventArgs e)
        {
            this.hasChanged = true;
        }

        /// <summary>
        /// Replaces the control's text with an IGC-compliant version when IGCParser rejects it.
        /// Compliant text is left untouched.
        /// </summary>
        public void Input_Validating(Object sender, CancelEventArgs e)
        {
            if (!SeeYouStructure.IGCParser.IsStringIgcCompliant(GetText(sender)))
                SetText(sender, Tools.MakeIgcCompliant(GetText(sender), true));
        }

        public void numLoggingInterval_ValueChanged(Object sender, EventArgs e)
        {
            // Copies the stepper's value into its label as text.
            this.lLoggingInterval.StringValue = this.numLoggingInterval.StringValue;
            this.hasChanged = true;
        }

        public void cbLatLonFormat_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (GetSelectedIndex(this.cbLatLonFormat) >= 0)
            {
                this.hasChanged = true;
                // Passes the index back through the LatLonFormat setter, then rewrites every
                // resolvable row so its coordinates show in the new format.
                this.LatLonFormat = (LatLonFormat)GetSelectedIndex(this.cbLatLonFormat);
                this.ValidateRows(true);
            }
        }

        public void cbDistanceUnit_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (GetSelectedIndex(this.cbDistanceUnit) >= 0)
            {
                this.hasChanged = true;
                this.DistanceUnit = (DistanceUnit)GetSelectedIndex(this.cbDistanceUnit);
                // ValidateRows rewrites the rows and then calls RecalcDisCrsGeom, which converts
                // the distances to the new unit.
                this.ValidateRows(true);
            }
        }

        public void cbNmeaBaudrate_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (GetSelectedIndex(this.cbNmeaBaudrate) >= 0)
                this.hasChanged = true;
        }

        public void cbNMEA_CheckedChanged(Object sender, EventArgs e)
        {
            this.hasChanged = true;
        }

        public void cbBluetooth_CheckedChanged(Object sender, EventArgs e)
        {
            this.hasChanged = true;
        }

        public void cbAutoFinishFlight_CheckedChanged(Object sender, EventArgs e)
        {
            this.hasChanged = true;
        }


        /// <summary>
        /// The two recorder options exclude each other: turning one on clears the other, and
        /// turning one off changes nothing.
        /// </summary>
        public void cbStartRecordingPwrON_CheckedChanged(Object sender, EventArgs e)
        {
            this.hasChanged = true;
            if (GetChecked(this.cbStartRecordingPwrON))
                SetChecked(this.cbAutoTurnOff, false);
        }

        public void cbAutoTurnOff_CheckedChanged(Object sender, EventArgs e)
        {
            this.hasChanged = true;
            if (GetChecked(this.cbAutoTurnOff))
                SetChecked(this.cbStartRecordingPwrON, false);
        }

        /// <summary>
        /// Saves the settings first, then writes the declaration until it succeeds or the user
        /// stops. After a failure, Yes retries, No stops but returns true so the caller carries on,
        /// and Cancel returns false. Any other answer loops again.
        /// </summary>
        public bool SaveData()
        {
            NanoConfig.Core.Settings.Save(this);

            bool res;
            while (true)
            {
                try
                {
                    res = this.WriteDeclaration();
                    break;
                }

                catch (Exception ex)
                {
                    ShowMessage("Error writing IGC file.\r\nException info: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    DialogResult dialogResult = ShowMessage("IGC write failed. Do you wish to try again?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error);
                    if (dialogResult == DialogResult.Yes) continue;
                    if (dialogResult == DialogResult.No) { res = true; break; }
                    if (dialogResult == DialogResult.Cancel) { res = false; break; }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns true to let the window close. When there are unsaved changes and the prompt is
        /// not skipped, Yes returns the save result, Cancel returns false and No returns true.
        /// </summary>
        public bool MainForm_FormClosing(Object sender, Object args)
        {
            if (!this.skipClosingDialog && this.hasChanged)
            {
                DialogResult result = ShowMessage("Do you wish to save changes?", "Exiting NanoConfig", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                    return this.SaveData();
                if (result == DialogResult.Cancel)
                    return false;
            }
            return true;
        }

        public void bOK_Click(Object sender, EventArgs e)
        {
            // Set before saving so that MainForm_FormClosing, if reached while exiting, does not
            // prompt again. It is reset when SaveData returns false, so a later close still asks.
            this.skipClosingDialog = true;
            if (this.SaveData())
                UtilAbstract.ExitApplication();
            else
                this.skipClosingDialog = false;
        }

        /// <summary>
        /// With unsaved changes, answering No leaves the window open. Without changes, it exits at
        /// once. Both exit paths skip the closing prompt.
        /// </summary>
        public void bCancel_Click(Object sender, EventArgs e)
        {
            if (this.hasChanged)
            {
                DialogResult result = ShowMessage("Do you wish to continue without saving?", "Exiting NanoConfig", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    this.skipClosingDialog = true;
                    UtilAbstract.ExitApplication();
                }
            }

            else 
            {
                this.skipClosingDialog = true;
                UtilAbstract.ExitApplication();
            }
        }

        public override void FormLoaded()
        {
            MainForm_Shown(null, null);
        }


        /// <summary>
        /// Runs its body only once. It loops on drive detection until a Nano is found or the user
        /// cancels, ensures the system folder exists, fills the lists, loads settings and the
        /// declaration, then starts the update worker. GridInit and the sort delegate must be in
        /// place before LoadDeclaration fills and sorts the grid.
        /// </summary>
        public void MainForm_Shown(Object sender, EventArgs e)
        {
            if (this.detectNano)
            {
                this.detectNano = false;
                do
                {
                    this.NanoDrive = Nano.DetectNano();

                    if (this.NanoDrive == null)
                    {
                        // Cancel shows a final message and exits; Retry goes round the loop to
                        // detect again.
                        if (ShowMessage("Nano cannot be detected. Please make sure Nano is properly connected to the PC and recognised as a removable drive.",
                            "", MessageBoxButtons.RetryCancel, MessageBoxIcon.Asterisk) == DialogResult.Cancel)
                        {
                            ShowMessage("NanoConfig cannot operate without Nano connected to the PC. Connect Nano to PC and restart NanoConfig.",
                                    "Closing", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                            UtilAbstract.ExitApplication();

                            return;
                        }
                    }
                }
                while (this.NanoDrive == null);

                SetText(this.lStatus, NanoDrive.Type + " detected on drive " + NanoDrive.DriveLetter);
                try
                {
                    // The declaration and autoload files live in this folder, so a failure to
                    // create it is reported and exit is requested.
                    if (!Directory.Exists(this.NanoDrive.DriveLetter + "system" + Path.AltDirectorySeparatorChar))
                    {
                        Directory.CreateDirectory(this.NanoDrive.DriveLetter + "system" + Path.AltDirectorySeparatorChar);
                    }
                }

                catch (Exception ex)
                {
                    ShowMessage("Error creating system directory. Cannot continue without it.\r\nException info: " + ex.Message,
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    UtilAbstract.ExitApplication();
                }

                OpenFileDialogInitialFolder(this.openFileDlg, this.NanoDrive.DriveLetter);
                AddItems(this.cbGliderType, NanoConfig.Core.Constants.GliderTypes);
                AddItems(this.cbClass, NanoConfig.Core.Constants.GliderClasses);

                this.pilotDB = new NanoConfig.Core.PilotDB(this.NanoDrive.DriveLetter);

                // Settings are loaded after the pilot database and the combo lists exist, and
                // before the declaration. The check below reapplies the recorder-option exclusion
                // to the loaded values.
                NanoConfig.Core.Settings.Load(this);
                GridInit(this.gridTask, this);
                LXTableViewDataSource ds = this.gridTask.DataSource as LXTableViewDataSource;
                ds.SortDelegate = SortCompare;
                // hasChanged takes LoadDeclaration's result, so a freshly stamped date counts as
                // an unsaved change.
                this.hasChanged = this.LoadDeclaration();
                if (GetChecked(this.cbAutoTurnOff))
                {
                    SetChecked(this.cbStartRecordingPwrON, false);
                    this.hasChanged = true;
                }

                int boot;
                int app;
                this.updater.GetBootAppVersion(this.NanoDrive.DriveLetter, out boot, out app);
                // From here on, UpdateNano runs on the worker thread.
                this.worker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Runs on the worker thread. It refreshes NanoConfig on the Nano and reports that in the
        /// status label, then asks the updater to check for updates; the updater's events arrive in
        /// the handlers below. Without a detected drive, it shows a message and exits.
        /// </summary>
        public void UpdateNano(Object sender, DoWorkEventArgs e)
        {
            if (this.NanoDrive != null)
            {
                // The status line is added only when UpdateNano returns true. CheckForUpdate runs
                // either way.
                if (NanoConfig.Core.Nano.UpdateNano(this.NanoDrive.DriveLetter))
                {
                    if (InvokeRequired(this.lStatus))
                    {
                        // The label is changed through Invoke because this code runs off the UI
                        // thread.
                        Invoke(this.lStatus, new EventHandler((Object c, EventArgs ev) =>
                        {
                            SetText(this.lStatus, GetText(this.lStatus)
                            + "\r\nNanoConfig on Nano updated to version " + UtilAbstract.RunningVersion().ToString(3) + ".");
                        }), new object[2]);
                    }
                }

                this.updater.CheckForUpdate(this.NanoDrive);
            }

            else
            {
                ShowMessage("NanoConfig cannot operate without Nano connected to the PC. Connect Nano to PC and restart NanoConfig.",
                    "Closing", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                UtilAbstract.ExitApplication();
            }
        }

        /// <summary>
        /// Joins the names of the flagged parts with commas, in the fixed order NanoConfig, Nano
        /// Bootloader, Nano Application. For example, NanoConfig plus NanoApp gives
        /// "NanoConfig,Nano Application", and None gives an empty string.
        /// </summary>
        private String UpdateList(UpdateApps update)
        {
            String text = "";
            bool first = false;
            if ((update & UpdateApps.NanoConfig) == UpdateApps.NanoConfig)
            {
                text += "NanoConfig";
                first = true;
            }
            if ((update & UpdateApps.NanoBoot) == UpdateApps.NanoBoot)
            {
                if (first)
                    text += ",";

                text += "Nano Bootloader";
                first = true;
            }
            if ((update & UpdateApps.NanoApp) == UpdateApps.NanoApp)
            {
                if (first)
                    text += ",";

                text += "Nano Application";
            }

            return text;
        }

        private void updater_Updating(object sender, UpdateArgs args)
        {
            // Each updater handler first re-invokes itself on the form's thread when called from
            // another thread, then returns, so the body below runs on the form's thread.
            if (InvokeRequired(this.Form))
            {
                Invoke(this.Form, new UpdateEventHandler(this.updater_Updating), sender, args);
                return;
            }

            // Any value other than exactly one flag counts as multiple and makes the title plural.
            // Each flagged part adds its own line to the message.
            bool multiple = !(args.Updates == UpdateApps.NanoApp || args.Updates == UpdateApps.NanoBoot || args.Updates == UpdateApps.NanoConfig);
            String msg = "";
            if ((args.Updates & UpdateApps.NanoBoot) == UpdateApps.NanoBoot)
                msg += "Nano Bootloader update is ready and will auto-install when battery is fully charged and Nano is disconnected from USB.\r\n";
            if ((args.Updates & UpdateApps.NanoApp) == UpdateApps.NanoApp)
                msg += "Nano Application update is ready and will auto-install after you disconnect Nano from USB.\r\n";


            if ((args.Updates & UpdateApps.NanoConfig) == UpdateApps.NanoConfig)
                msg += "NanoConfig update is ready and will auto-install after you exit NanoConfig.\r\n";

            ShowMessage(msg, "Update" + (multiple ? "s" : "") + " ready", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void updater_DownloadFailed(object sender, UpdateArgs args)
        {
            if (InvokeRequired(this.Form))
            {
                Invoke(this.Form, new UpdateEventHandler(this.updater_DownloadFailed), sender, args);
                return;
            }

            // Retry restarts the download of the same set of parts.
            if (ShowMessage("Downloading of " + this.UpdateList(args.Updates) + " failed. Please check your firewall settings to allow download of Nano updates.\r\nDo you want to retry?",
                "Download Failed", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                this.updater.Update(this.NanoDrive, args.Updates);
        }

        private void updater_UpdateAvailable(object sender, UpdateArgs args)
        {
            if (InvokeRequired(this.Form))
            {
                Invoke(this.Form, new UpdateEventHandler(this.updater_UpdateAvailable), sender, args);
                return;
            }

            // None only appends an up-to-date line. Otherwise the status gets a summary line, and
            // the user is asked whether to update now unless a download is already running.
            if (args.Updates == UpdateApps.None)
            {
                SetText(this.lStatus, GetText(this.lStatus) + "\r\nNano is up to date.");
                return;
            }

            String text = "";
            if (args.Updates == UpdateApps.NanoApp || args.Updates == UpdateApps.NanoBoot || args.Updates == UpdateApps.NanoConfig)
                text += "New update is available for ";
            else text += "New updates are available for ";

            text += this.UpdateList(args.Updates);
            SetText(this.lStatus, GetText(this.lStatus) + "\r\n" + text + ".");
            text += ". Do you wish to update now (updates will be downloaded in the background)?";

            if (!this.updater.IsUpdating() && ShowMessage(text, "New version available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                this.updater.Update(this.NanoDrive, args.Updates);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SeeYouStructure.FixImplementation
{

    #region class Fix

    /// <summary>
    /// Basic flight file navigation point with two degrees of accuracy container.
    /// </summary>
    [System.Serializable()]
    public class Fix : IFix
    {
        /// <summary>
        /// Thread lock flag
        /// </summary>
        [XmlIgnore]
        public object Lock;

        /// <summary>
        /// Fix's longitude
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Fix's latitude
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Fix's altitude
        /// </summary>
        [XmlIgnore]
        public double Altitude { get; set; }

        /// <summary>
        /// Creation of an empty Fix
        /// </summary>
        public Fix()
        {
            // Each instance gets its own lock object. It is excluded from XML, and XmlSerializer
            // runs this constructor, so a deserialized Fix still has one.
            Lock = new object();
            // Globals.NODATA marks unset coordinates; HasValue tests against it.
            Longitude = Globals.NODATA;
            Latitude = Globals.NODATA;
            Altitude = Globals.NODATA;
        }

        /// <summary>
        /// Fix's container copy from another container.
        /// </summary>
        /// <param name="fix">Reference to original fix</param>
        public void Assign(IFix fix)
        {
            // Copies only the coordinates. Assign is redeclared, not overridden, in each subclass,
            // so a call through a reference typed as a base class runs only that class's copy.
            Longitude = fix.Longitude;
            Latitude = fix.Latitude;
            Altitude = fix.Altitude;
        }
    }

    #endregion

    #region Class FixCU

    /// <summary>
    /// CU flight tracklog GPS position with additional parameters.
    /// </summary>
    public class FixCU : FixExt, IFixCU
    {
        /// <summary>
        /// SIU voltage.
        /// </summary>
        public double siu;

        /// <summary>
        /// Ground speed, m/s.
        /// </summary>
        public double gsp;

        /// <summary>
        /// True airspeed, m/s.
        /// </summary>
        public double tas;

        /// <summary>
        /// Ground path, rad.
        /// </summary>
        public double trk;

        /// <summary>
        /// True course, rad.
        /// </summary>
        public double hdg;

        /// <summary>
        /// Magnetic deviation, rad.
        /// </summary>
        public double var;

        /// <summary>
        /// Wind speed along the longitudinal axis of the glider, m/s.
        /// </summary>
        public double wx;

        /// <summary>
        /// Wind speed along the lateral axis of the glider, m/s.
        /// </summary>
        public double wy;

        /// <summary>
        /// Index of current Fix in TL.
        /// </summary>
        public int index;

        /// <summary>
        /// Distance to task, m.
        /// </summary>
        public double d;

        /// <summary>
        /// Influence of wind set in task, m/s.
        /// </summary>
        public double dot;

        /// <summary>
        /// Leading speed on route, m/s.
        /// </summary>
        public double sot;

        /// <summary>
        /// Netto speed, m/s.
        /// </summary>
        public double net;

        /// <summary>
        /// Influence of pilot instructions on ground speed.
        /// </summary>
        public double gnd;

        #region IFixCU

        /// <summary>
        /// Each property reads and writes the public field of the same name, so both paths share
        /// one value.
        /// </summary>
        public double SIU
        {
            get { return this.siu; }
            set { this.siu = value; }
        }

        public double GSP
        {
            get { return this.gsp; }
            set { this.gsp = value; }
        }

        public double TAS
        {
            get { return this.tas; }
            set { this.tas = value; }
        }

        public double TRK
        {
            get { return this.trk; }
            set { this.trk = value; }
        }

        public double HDG
        {
            get { return this.hdg; }
            set { this.hdg = value; }
        }

        public double VAR
        {
            get { return this.var; }
            set { this.var = value; }
        }

        public double WX
        {
            get { return this.wx; }
            set { this.wx = value; }
        }

        public double WY
        {
            get { return this.wy; }
            set { this.wy = value; }
        }

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public double D
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public double DoT
        {
            get { return this.dot; }
            set { this.dot = value; }
        }

        public double SoT
        {
            get { return this.sot; }
            set { this.sot = value; }
        }

        public double NET
        {
            get { return this.net; }
            set { this.net = value; }
        }

        public double GND
        {
            get { return this.gnd; }
            set { this.gnd = value; }
        }

        #endregion

        /// <summary>
        /// Initialize empty Fix
        /// </summary>
        public FixCU()
        {
            SIU = Globals.NODATA;
            GSP = Globals.NODATA;
            TAS = Globals.NODATA;
            TRK = Globals.NODATA;
            HDG = Globals.NODATA;
            this.VAR = Globals.NODATA;
            WX = Globals.NODATA;
            WY = Globals.NODATA;
            // Globals.NODATA is also stored in int fields such as this one, so it has to remain an
            // integer constant.
            Index = Globals.NODATA;
            D = Globals.NODATA;
            DoT = Globals.NODATA;
            SoT = Globals.NODATA;
            NET = Globals.NODATA;
            GND = Globals.NODATA;
        }

        /// <summary>
        /// Copy FixCU from another container
        /// </summary>
        /// <param name="fix"> Reference to original fix</param>
        public void Assign(IFix fix)
        {
            // Base fields are copied first from any IFix. The CU fields are copied only when the
            // source implements IFixCU; otherwise they keep their current values rather than being
            // reset.
            base.Assign(fix);
            if (fix is IFixCU)
            {
                IFixCU newFix = fix as IFixCU;
                    SIU = newFix.SIU;
                    GSP = newFix.GSP;
                    TAS = newFix.TAS;
                    TRK = newFix.TRK;
                    HDG = newFix.HDG;
                    VAR = newFix.VAR;
                    WX = newFix.WX;
                    WY = newFix.WY;
                    Index = newFix.Index;
                    D = newFix.D;
                    DoT = newFix.DoT;
                    SoT = newFix.SoT;
                    NET = newFix.NET;
                    GND = newFix.GND;
            }
        }
    }

    #endregion

    #region Class FixExt

    /// <summary>
    /// Additional fix file parameters container (time, speed, etc).
    /// </summary>
    public class FixExt : FixUtc, IFixExt
    {
        /// <summary>
        /// GPS flight altitude, m.
        /// </summary>
        public double GA { get; set; }

        public int FXA { get; set; }

        public int ENL { get; set; }

        /// <summary>
        /// Flight mode.
        /// </summary>
        public FixMode Status { get; set; }

        #region IFixExt

        #endregion

        /// <summary>
        /// Initialize empty FixExt
        /// </summary>
        public FixExt()
        {
            GA = Globals.NODATA;
            FXA = Globals.NODATA;
            ENL = Globals.NODATA;
            Status = FixMode.None;
        }

        /// <summary>
        /// Copy FixExt container from another container.
        /// </summary>
        /// <param name="fix">Reference to original fix</param>
        public void Assign(IFix fix)
        {
            // Extended fields are copied only from an IFixExt source; otherwise they are left as
            // they are.
            base.Assign(fix);
            if (fix is IFixExt)
            {
                IFixExt newFix = fix as IFixExt;
                    GA = newFix.GA;
                    FXA = newFix.FXA;
                    ENL = newFix.ENL;
                    Status = newFix.Status;
            }
        }
    }

    #endregion

    #region Class FixTarget

    /// <summary>
    /// Base simple waypoint file class.
    /// </summary>
    [System.Serializable()]
    public class FixTarget : Fix, IFixTarget
    {
        /// <summary>
        /// Waypoint name.
        /// </summary>
        public string Name { get; set; }


        #region IFixTarget

        /// <summary>
        /// Copy FixTarget from another container
        /// </summary>
        /// <param name="fix">Reference to original FixTarget fix</param>
        public void Assign(IFix fix)
        {
            // Name is left unchanged when the source is not an IFixTarget.
            base.Assign(fix);
            if (fix is IFixTarget)
            {
                IFixTarget newFix = fix as IFixTarget;
                    this.Name = newFix.Name;
                }
               
            }


        #endregion

        /// <summary>
        /// Waypoint name
        /// </summary>
        /// <returns> Waypoint name string representation</returns>
        public override string ToString()
        {
            // Returns null when no Name was set.
            return Name;
        }

        /// <summary>
        /// Compare name of FixTarget with parameter
        /// </summary>
        /// <param name="obj">Comp object</param>
        /// <returns>True if equals</returns>
        public override bool Equals(object obj)
        {
            // A string is compared against Name, so Name must be set. The reverse call, a string's
            // Equals with a FixTarget, still returns false.
            if (obj is string)
            {
                return Name.Equals(obj);
            }
            // Any other object falls back to reference equality, since Fix does not override
            // Equals.
            return base.Equals(obj);
        }

        /// <summary>
        /// Get struct hash
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Hashing stays reference-based, so a hashed collection will not find a FixTarget by
            // its name string.
            return base.GetHashCode();
        }

    }

    #endregion

    #region Class FixUtc
    /// <summary>
    /// Gps fix with time mark file container.
    /// </summary>
    public class FixUtc : Fix, IFixUtc
    {
        /// <summary>
        /// Time at wich this fix was created, seconds from midnight.
        /// </summary>
        public int UtcTime { get; set; }

        /// <summary>
        /// Create empty FixUtc object
        /// </summary>
        public FixUtc()
        {
            UtcTime = Globals.NODATA;
        }

        /// <summary>
        /// Copy FixUtc object parameters from another object
        /// </summary>
        /// <param name="fix">Another FixUtc object</param>
        public void Assign(IFix fix)
        {
            base.Assign(fix);
            // UtcTime is copied only from an IFixUtc source and otherwise stays as it was.
            if (fix is IFixUtc)
            {
                IFixUtc newFix = fix as IFixUtc;
                UtcTime = newFix.UtcTime;
            }
        }
    }

    #endregion

    #region Class StatPoint

    /// <summary>
    /// Task execution trace fix with additional parameters.
    /// </summary>
    public class StatPoint : FixUtc, IStatPoint
    {
        /// <summary>
        /// Container for task tr.item point.
        /// </summary>
        public ITaskPoint taskpoint { get; set; }

        /// <summary>
        /// Index of task tr.item point in TR.Index parameter.
        /// </summary>
        public int FixInd { get; set; }

        /// <summary>
        /// Distance from fix to another fix or task point, m.
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// Speed of flight to another task point or marker, m/s.
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Average altitude gain.
        /// </summary>
        public double XcSpeed { get; set; }

        /// <summary>
        /// Wind speed, m/s.
        /// </summary>
        public double WindSpeed { get; set; }

        /// <summary>
        /// Wind direction, rad.
        /// </summary>
        public double WindDirection { get; set; }

        /// <summary>
        /// Create a new StatPoint container,
        /// Initialize all parameters.
        /// </summary>
        public StatPoint()
        {
            // StatPoint uses its own unset markers instead of Globals.NODATA: 1000.0 lies outside
            // any valid latitude or longitude in degrees or radians, and -1 marks an unknown time
            // or speed. HasValue only tests for NODATA, so check these values against the markers.
            taskpoint = null;
            FixInd = 0;
            Latitude = 1000.0;
            Longitude = 1000.0;
            Altitude = 0.0;
            UtcTime = -1;
            Distance = 0.0;
            Speed = -1.0;
            XcSpeed = -1.0;
            WindSpeed = Globals.NODATA;
            WindDirection = Globals.NODATA;
        }
    }

    #endregion

    #region class TaskPoint

    /// <summary>
    /// Represents a single flight task and its parameters.
    /// </summary>
    public class TaskPoint : Waypoint, ITaskPoint
    {
        /// <summary>
        /// Distance from previous TR point to this point.
        /// </summary>
        public double Dis { get; set; }

        /// <summary>
        /// (Planned) Path through turning point. ref.javadoc path.
        /// </summary>
        public double Pp { get; set; }

        /// <summary>
        /// Course into this point
        /// </summary>
        public double CrsIn { get; set; }

        /// <summary>
        /// Course from Point to next
        /// </summary>
        public double CrsOut { get; set; }

        /// <summary>
        /// Type of TaskPoint.
        /// </summary>
        public TaskPointStyle Style { get; set; }

        /// <summary>
        /// Observation zone.
        /// </summary>
        public IObservationZone OZ { get; set; }

        /// <summary>
        /// Create task point with default parameters.
        /// </summary>
        public TaskPoint()
        {
            // Runs after the Fix constructor and replaces its NODATA coordinates with 0.0, a valid
            // position, so HasValue reports them as set.
            Longitude = Latitude = Altitude = 0.0;
            Style = TaskPointStyle.None;
            // Each point owns its zone; Assign copies into it with CopyZone instead of sharing the
            // source's zone object.
            OZ = new ObservationZone();
        }

        /// <summary>
        /// Create a waypoint from another waypoint container.
        /// </summary>
        /// <param name="tp"></param>
        public TaskPoint(TaskPoint tp) : this()
        {
            // this() must run first so OZ exists before Assign calls CopyZone on it.
            Assign(tp);
        }

        /// <summary>
        /// Compute OZ center latitude.
        /// </summary>
        /// <param name="ADir">If ADir = start, calculate exit point, truncate OZ radius R1.<br></br>
        /// if ADir = End, calculate the entry point, the truncated radius of OZ R1/></param>
        /// <returns>Resulting latitude.</returns>
        public double CalculateLatitude(TaskPointDir ADir)
        {
            double R;

            double result = 0.0;

            double TempLat = 0.0;

            double TempLon = 0.0;

            // With ReduceDistance the point moves by R1: along CrsOut when leaving (Start), and
            // along CrsIn + π, back the way the course came, when arriving (End). Any other
            // direction keeps the point's own latitude.
            if (OZ.ReduceDistance)
            {
                if (ADir == TaskPointDir.Start)
                    Globals.DcLaLo(ref TempLat, ref TempLon, Latitude, Longitude, OZ.R1, this.CrsOut);
                else if (ADir == TaskPointDir.End)
                    Globals.DcLaLo(ref TempLat, ref TempLon, Latitude, Longitude, OZ.R1, this.CrsIn + Math.PI);
                else
                    TempLat = Latitude;

                result = TempLat;
            }
            else if (OZ.MovePoint)
            {
                // The offset comes from the first sector angle that matches: A1 within 0.001 rad
                // of π gives -R1, A2 exactly 0 gives R2, A2 within 0.001 rad of π gives -R2, and
                // anything else uses a zero offset. The sign decides which way along A12 + π the
                // point moves.
                if (Math.Abs(OZ.A1 - Math.PI) < 0.001) R = -OZ.R1;
                else if (OZ.A2 == 0.0) R = OZ.R2;
                else if (Math.Abs(OZ.A2 - Math.PI) < 0.001) R = -OZ.R2;
                else R = 0.0;

                Globals.DcLaLo(ref TempLat, ref TempLon, Latitude, Longitude, R, OZ.A12 + Math.PI);

                result = TempLat;
            }
            else
            {
                result = Latitude;
            }

            return result;

        }

        /// <summary>
        /// Compute OZ center longitude.
        /// </summary>
        /// <param name="ADir">If ADir = start, calculate exit point, truncate OZ radius R1.<br></br>
        /// if ADir = End, calculate the entry point, the truncated radius of OZ R1/></param>
        /// <returns>Resulting longitude.</returns>
        public double CalculateLongitude(TaskPointDir ADir)
        {
            // This must mirror CalculateLatitude branch for branch; DcLaLo fills both coordinates,
            // and the two results describe one point only while both methods stay in step.
            double R;

            double result = 0.0;

            double TempLat = 0.0;

            double TempLon = 0.0;

            if (OZ.ReduceDistance)
            {
                if (ADir == TaskPointDir.Start)
                    Globals.DcLaLo(ref TempLat, ref TempLon, Latitude, Longitude, OZ.R1, this.CrsOut);
                else if (ADir == TaskPointDir.End)
                    Globals.DcLaLo(ref TempLat, ref TempLon, Latitude, Longitude, OZ.R1, this.CrsIn + Math.PI);
                else
                    TempLon = Longitude;

                result = TempLon;
            }
            else if (OZ.MovePoint)
            {
                if (Math.Abs(OZ.A1 - Math.PI) < 0.001) R = -OZ.R1;
                else if (OZ.A2 == 0.0) R = OZ.R2;
                else if (Math.Abs(OZ.A2 - Math.PI) < 0.001) R = -OZ.R2;
                else R = 0.0;

                Globals.DcLaLo(ref TempLat, ref TempLon, Latitude, Longitude, R, OZ.A12 + Math.PI);

                result = TempLon;
            }
            else
            {
                result = Longitude;
            }

            return result;

        }


        #region ITaskPoint

        /// <summary>
        /// Copy container from another container.
        /// </summary>
        /// <param name="fix"> Reference to Origin Task Point</param>
        public void Assign(IFix fix)
        {
            base.Assign(fix);
            if (fix is ITaskPoint)
            {
                ITaskPoint newPoint = fix as ITaskPoint;
                Dis = newPoint.Dis;
                Pp = newPoint.Pp;
                CrsIn = newPoint.CrsIn;
                CrsOut = newPoint.CrsOut;
                Style = newPoint.Style;
                // The zone is copied into the existing OZ, so OZ must not be null here; both
                // constructors create one.
                OZ.CopyZone(newPoint.OZ);
            }
        }

        #endregion



    }

    #endregion

    #region Class Waypoint

    /// <summary>
    /// Represents a geographical place with specific information.
    /// </summary>
    [System.Serializable()]
    public class Waypoint : FixTarget, IWaypoint
    {
        /// <summary>
        /// Waypoint code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Geographical country code.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Waypoint altitude, m.
        /// </summary>
        public double Elevation { get; set; }

        /// <summary>
        /// Waypoint type.
        /// </summary>
        public WaypointStyle WpStyle { get; set; }

        /// <summary>
        /// Direction of takeoff landing strip, rad.
        /// </summary>
        public double RunwayDirection { get; set; }

        /// <summary>
        /// Length of strip, m.
        /// </summary>
        public double RunwayLength { get; set; }

        /// <summary>
        /// Width of strip, m.
        /// </summary>
        public double RunwayWidth { get; set; }

        /// <summary>
        /// Airport/airport/waypoint radio frequency.
        /// </summary>
        public string AirportFrequency { get; set; }

        /// <summary>
        /// Description record.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// (Reserved), about the user-Description.
        /// </summary>
        public string UserData { get; set; }

        public string Pictures { get; set; }

        private List<string> other = new List<string>();


        /// <summary>
        /// Create empty waypoint
        /// </summary>
        public Waypoint() : base() { }

        /// <summary>
        /// Create a waypoint from another waypoint container.
        /// </summary>
        /// <param name="iWp"></param>
        public Waypoint(IWaypoint iWp)
        {
            // The base constructors run first, so fields not copied here, such as Altitude, keep
            // their NODATA defaults.
            Name = iWp.Name;
            Code = iWp.Code;
            Country = iWp.Country;
            Latitude = iWp.Latitude;
            Longitude = iWp.Longitude;
            Elevation = iWp.Elevation;
            WpStyle = iWp.WpStyle;
            RunwayDirection = iWp.RunwayDirection;
            RunwayLength = iWp.RunwayLength;
            RunwayWidth = iWp.RunwayWidth;
            AirportFrequency = iWp.AirportFrequency;
            Description = iWp.Description;
            UserData = iWp.UserData;
            Pictures = iWp.Pictures;
            // Other is copied into a new list so later edits do not reach the source; a null
            // source list throws ArgumentNullException.
            Other = new List<string>(iWp.Other);
        }


        #region IWaypoint

        /// <summary>
        /// The setter keeps the given list itself, so the caller and this waypoint then share it.
        /// </summary>
        public List<string> Other
        {
            get { return other; }
            set { other = value; }
        }

        /// <summary>
        /// Copy container from another waypoint
        /// </summary>
        /// <param name="fix"></param>
        public void Assign(IFix fix)
        {
            // Unlike the copy constructor, this takes Name from FixTarget.Assign and the
            // coordinates from Fix.Assign through base.Assign.
            base.Assign(fix);
            if (fix is IWaypoint)
            {
                IWaypoint newWp = fix as IWaypoint;
                Code = newWp.Code;
                Country = newWp.Country;
                Elevation = newWp.Elevation;
                WpStyle = newWp.WpStyle;
                RunwayDirection = newWp.RunwayDirection;
                RunwayLength = newWp.RunwayLength;
                RunwayWidth = newWp.RunwayWidth;
                AirportFrequency = newWp.AirportFrequency;
                Description = newWp.Description;
                UserData = newWp.UserData;
                Pictures = newWp.Pictures;
                Other = new List<string>(newWp.Other);
            }
        }

        #endregion

        /// <summary>
        /// Waypoint details
        /// </summary>
        /// <returns>Full waypoint description in string format</returns>
        public override string ToString()
        {
            // Fields come in a fixed order, separated by commas, always in metres and
            // degrees-minutes-seconds. Distances are rounded with Math.Round, which rounds halves
            // to even, so 2.5 m gives 2m. RunwayDirection is converted from radians to degrees
            // without rounding.
            return Name + ","
                 + Code + ","
                 + Tools.GetCountryFullName(Country) + ","
                 + Tools.LatitudeToString(Latitude, LatLonFormat.DegreesMinutesSeconds) + ","
                 + Tools.LongitudeToString(Longitude, LatLonFormat.DegreesMinutesSeconds) + ","
                 + Math.Round(Elevation) + "m,"
                 + Tools.GetEnumDescription(WpStyle) + ","
                 + RunwayDirection * Globals.RAD2DEG + ","
                 + Math.Round(RunwayLength) + "m,"
                 + Math.Round(RunwayWidth) + "m,"
                 + AirportFrequency + ","
                 + Description + ","
                 + Pictures;
        }

        /// <summary>
        /// Waypoint details
        /// </summary>
        /// <param name="latLonFormat">Preferred coordinates format</param>
        /// <param name="unit">Preferred distance unit</param>
        /// <returns> Full waypoint description in string format</returns>
        public string ToString(LatLonFormat latLonFormat, MeasurmentUnit unit)
        {
            // Feet values are converted before rounding, so the rounding applies to the feet
            // figure; any unit other than ft prints metres.
            return Name + ","
                 + Code + ","
                 + Tools.GetCountryFullName(Country) + ","
                 + Tools.LatitudeToString(Latitude, latLonFormat) + ","
                 + Tools.LongitudeToString(Longitude, latLonFormat) + ","
                 + (unit == MeasurmentUnit.ft
                    ? Math.Round(Elevation * Globals.M2FT) + "ft,"
                    : Math.Round(Elevation) + "m,")
                 + Tools.GetEnumDescription(WpStyle) + ","
                 + RunwayDirection * Globals.RAD2DEG + ","
                 + (unit == MeasurmentUnit.ft
                    ? Math.Round(RunwayLength * Globals.M2FT) + "ft,"
                    : Math.Round(RunwayLength) + "m,")
                 + (unit == MeasurmentUnit.ft 
                    ? Math.Round(RunwayWidth * Globals.M2FT) + "ft,"
                    : Math.Round(RunwayWidth) + "m,")
                 + AirportFrequency + ","
                 + Description + ","
                 + Pictures;
        }
    }
    #endregion

}

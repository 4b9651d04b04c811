using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;

namespace SeeYouStructure
{
    #region Settings
    /// <summary>
    /// Style of isoline drawing.
    /// </summary>
    [Flags]
    public enum IsoStyle
    {
        /// <summary>
        /// No isoline data
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Draw isoline as straight lines.
        /// </summary>
        Line = 0x01,

        /// <summary>
        /// Draw isoline as filled polygon.
        /// </summary>
        Filled = 0x02,

        /// <summary>
        /// Draw isolines as lines and filled polygon.
        /// </summary>
        Both = Filled | Line,

        /// <summary>
        /// Use contrasting colors when drawing isoline
        /// </summary>
        Height = 0x04
    }

    /// <summary>
    /// Elements drawn on the map after the task creation.
    /// </summary>
    [Flags]
    public enum PaintItems
    {
        /// <summary>
        /// AltitudeMap is zero, so it is the empty set. HasFlag(AltitudeMap) is always true, and it
        /// can only be detected by comparing the whole value with zero. Every other item is a
        /// distinct power of two and items combine with |, e.g. Road | Town = 16 + 32 = 48.
        /// </summary>
        AltitudeMap = 0,
        Iso300 = 1,
        Iso100 = 2,
        Iso50 = 4,
        Rail = 8,
        Road = 16,
        Town = 32,
        Water = 64,
        Forest = 128,
        Flatland = 256,
        Selected = 512,
        MinorWater = 1024,
        MinorRoad = 2048,
        Power = 4096,
        Glacier = 8192,
        Track = 16384
    }

    /// <summary>
    /// The flags of the auto-correction units of measurement altitude, pressure
    /// and speed in flights. Used when reading flights from CU-files.
    /// </summary>
    [Flags]
    public enum AutoAlt
    {
        /// <summary>
        /// Qnh and Qfe are separate bits and may be set together. None means neither correction is
        /// applied.
        /// </summary>
        None = 0,
        /// <summary>
        /// For the tracking CU plane altitude Qnh Bad
        /// less than 0, then the unit was added Qnh with that value.
        /// </summary>
        Qnh = 0x01,
        /// <summary>
        /// For the tracking CU plane altitude of Qnh zero
        /// or less, the plane's altitude Qfe Bad less than 0, And altitude
        /// the site is not zero, then the plane's altitude added altitude
        /// of the departure site.
        /// This makes it possible to automatically gain altitude
        /// planes, if Qnh not installed. Will be added after Qnh
        /// correction is applied.
        /// </summary>
        Qfe = 0x02
    }

    /// <summary>
    /// A change in settings handler.
    /// </summary>
    /// <param name="sender"> Link to the settings object that was changed.</param>
    public delegate void ChangingHandler(ISettings sender);

    /// <summary>
    /// Settings object which notifies its clients about changes.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Raised when the settings were changed.
        /// </summary>
        event ChangingHandler Change;

        /// <summary>
        /// Notify clients about a change.
        /// </summary>
        void Changed();

        /// <summary>
        /// Reset settings to default values.
        /// </summary>
        void SetDefault();

        /// <summary>
        /// Get the value of a settings member.
        /// </summary>
        /// <param name="member">Member name.</param>
        /// <returns>Member value.</returns>
        object Member(string member);

        /// <summary>
        /// Get the value of a settings member for a target.
        /// </summary>
        /// <param name="member">Member name.</param>
        /// <param name="target">Target object.</param>
        /// <returns>Member value.</returns>
        object Member(string member, object target);
    }

    /// <summary>
    /// Object which uses settings.
    /// </summary>
    public interface ISettingsClient
    {
        /// <summary>
        /// Reload settings after a change.
        /// </summary>
        /// <param name="sender">Changed settings.</param>
        void ReloadSettings(ISettings sender);

        /// <summary>
        /// Apply default settings.
        /// </summary>
        void SetDefaultSettings();
    }

    #endregion

    #region Coordinates

    /// <summary>
    /// Format in which the coordinates are displayed.
    /// </summary>
    public enum LatLonFormat
    {
        /// <summary>
        /// Decimal degrees (DD.dddd°)
        /// </summary>
        [Description("Decimal degrees (DD.dddd°)")]
        DecimalDegrees,

        /// <summary>
        /// Degrees, decimal minutes (DD°MM.mmm')
        /// </summary>
        [Description("Degrees, decimal minutes (DD°MM.mmm')")]
        DegreesDecimalMinutes,

        /// <summary>
        /// Degrees, minutes, seconds (DD°MM'SS")
        /// </summary>
        [Description("Degrees, minutes, seconds (DD°MM'SS\")")]
        DegreesMinutesSeconds
    }

    #endregion

    #region Distance Calculation

    /// <summary>
    /// Distance calculation method
    /// </summary>
    public enum DistanceFormula
    {
        /// <summary>
        /// Simplified estimation (Haversine formula)
        /// </summary>
        Spheroid,

        /// <summary>
        /// using Vincenty Inverse formula. Slow.
        /// </summary>
        Ellipsoid
    }

    /// <summary>
    /// Unit of measure of distance
    /// </summary>
    public enum DistanceUnit
    {
        /// <summary>
        /// Kilometers
        /// </summary>
        [Description("km")]
        km,

        /// <summary>
        /// Nautical miles
        /// </summary>
        [Description("nm")]
        nm,

        /// <summary>
        /// International miles
        /// </summary>
        [Description("mi")]
        mi
    }

    /// <summary>
    /// Unit of measure of elevation
    /// </summary>
    public enum MeasurmentUnit
    {
        /// <summary>
        /// Meters
        /// </summary>
        [Description("Meters")]
        m,

        /// <summary>
        /// Feet
        /// </summary>
        [Description("Feet")]
        ft
    }
    #endregion

    #region Fix

    /// <summary>
    /// Basic navigation point.
    /// </summary>
    public interface IFix
    {
        /// <summary>
        /// Longitude.
        /// </summary>
        double Longitude { get; set; }

        /// <summary>
        /// Latitude.
        /// </summary>
        double Latitude { get; set; }

        /// <summary>
        /// Altitude.
        /// </summary>
        double Altitude { get; set; }

        /// <summary>
        /// Copy the point from another point.
        /// </summary>
        /// <param name="fix">Original point.</param>
        void Assign(IFix fix);
    }

    /// <summary>
    /// Navigation point with a time mark.
    /// </summary>
    public interface IFixUtc : IFix
    {
        /// <summary>
        /// Time at which the fix was created, seconds from midnight.
        /// </summary>
        int UtcTime { get; set; }
    }

    /// <summary>
    /// Navigation point with additional parameters.
    /// </summary>
    public interface IFixExt : IFixUtc
    {
        /// <summary>
        /// Extends the timed point with a Status holding FixMode bits, so one fix can be flagged as
        /// several modes at once.
        /// </summary>
        double GA { get; set; }
        int FXA { get; set; }
        int ENL { get; set; }
        /// <summary>
        /// Status is a combination of FixMode bits. Check a mode with &amp;, not with equality.
        /// </summary>
        FixMode Status { get; set; }
    }

    /// <summary>
    /// CU flight tracklog point.
    /// </summary>
    public interface IFixCU : IFixExt
    {
        double SIU { get; set; }
        double GSP { get; set; }
        double TAS { get; set; }
        double VAR { get; set; }
        double TRK { get; set; }
        double HDG { get; set; }
        double WX { get; set; }
        double WY { get; set; }
        int Index { get; set; }
        double D { get; set; }
        double DoT { get; set; }
        double SoT { get; set; }
        double GND { get; set; }
        double NET { get; set; }
    }

    /// <summary>
    /// Named navigation point.
    /// </summary>
    public interface IFixTarget : IFix
    {
        /// <summary>
        /// Point name.
        /// </summary>
        string Name { get; set; }
    }

    #endregion

    #region Waypoint and TaskPoint

    #region TaskPoint

    /// <summary>
    /// Values are implicit: Start = 0, Mid = 1, End = 2. A member inserted before End changes End's
    /// number.
    /// </summary>
    public enum TaskPointDir
    {
        Start,
        Mid,
        End
    }

    /// <summary>
    /// Values are implicit from Start = 0 to Landing = 6. default(TaskPointStyle) is therefore
    /// Start, not None; None is 3.
    /// </summary>
    public enum TaskPointStyle
    {
        Start,
        Point,
        Finish,
        None,
        Marker,
        TakeOff,
        Landing
    }

    /// <summary>
    /// If the Waypoint airfield returns the type of the airport.
    /// </summary>
    public enum TaskPointType
    {
        /// <summary>
        /// None = 0, so a field that was never assigned reads as None.
        /// </summary>
        None,
        Takeoff,
        Landing
    }

    /// <summary>
    /// Single point of a flight task.
    /// </summary>
    public interface ITaskPoint : IWaypoint
    {
        /// <summary>
        /// A task point is also a full waypoint, so it carries Name, Code, coordinates and
        /// Elevation as well as its route and zone data.
        /// </summary>
        double Dis { get; set; }
        double Pp { get; set; }
        double CrsIn { get; set; }
        double CrsOut { get; set; }
        TaskPointStyle Style { get; set; }
        IObservationZone OZ { get; set; }

        /// <summary>
        /// Compute OZ center latitude.
        /// </summary>
        double CalculateLatitude(TaskPointDir ADir);

        /// <summary>
        /// Compute OZ center longitude.
        /// </summary>
        double CalculateLongitude(TaskPointDir ADir);
    }

    #endregion

    #region Waypoint
    /// <summary>
    /// Waypoint struct fields.
    /// </summary>
    public enum WaypointField : uint
    {
        /// <summary>
        /// Values are explicit, with Name = 1 and Unknown = 0, which is also
        /// default(WaypointField). Reordering members keeps their numbers; changing a number
        /// changes the value every comparison against it sees.
        /// </summary>
        Unknown = 0,
        Name = 1,
        Code = 2,
        Country = 3,
        Latitude = 4,
        Longitude = 5,
        Elevation = 6,
        Style = 7,
        RunwayDirection = 8,
        RunwayLength = 9,
        RunwayWidth = 10,
        AirportFrequency = 11,
        Description = 12,
        UserData = 13,
        Pictures = 14
    }

    /// <summary>
    /// Geographical place with specific information.
    /// </summary>
    public interface IWaypoint : IFixTarget
    {
        string Code { get; set; }
        string Country { get; set; }
        double Elevation { get; set; }
        WaypointStyle WpStyle { get; set; }
        double RunwayDirection { get; set; }
        double RunwayLength { get; set; }
        double RunwayWidth { get; set; }
        string AirportFrequency { get; set; }
        string Description { get; set; }
        string UserData { get; set; }
        string Pictures { get; set; }
        List<string> Other { get; set; }
    }
    #endregion



    #endregion

    #region Task

    /// <summary>
    /// Type of task and/or the OLC (Online Contest) rules in accordance with
    /// which the task is carried out.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// Unknown type of task
        /// </summary>
        [Description("Unknown type of task")]
        Unknown,

        /// <summary>
        /// Random order task
        /// </summary>
        [Description("Random order task")]
        RandomOrder,

        /// <summary>
        /// Straight distance to a goal
        /// </summary>
        [Description("Straight distance to a goal")]
        StraightToGoal,

        /// <summary>
        /// Broken Leg
        /// </summary>
        [Description("Broken Leg")]
        BrokenLeg,

        /// <summary>
        /// Out and return
        /// </summary>
        [Description("Out and return")]
        OutAndReturn,

        /// <summary>
        /// Polygon with two points
        /// </summary>
        [Description("Polygon with two points")]
        TwoPointPolygon,

        /// <summary>
        /// Polygon with three points
        /// </summary>
        [Description("Polygon with three points")]
        ThreePointPolygon,

        /// <summary>
        /// Multipoint polygon
        /// </summary>
        [Description("Multipoint polygon")]
        MultiPointPolygon,

        /// <summary>
        /// Assigned area
        /// </summary>
        [Description("Assigned area")]
        AssignedArea,

        /// <summary>
        /// Triangle
        /// </summary>
        [Description("Triangle")]
        BasicTriangle,

        /// <summary>
        /// FAI triangle
        /// </summary>
        [Description("FAI triangle")]
        FaiTriangle
    }

    /// <summary>
    /// Flight task as a list of task points.
    /// </summary>
    public interface ITask : IList<ITaskPoint>
    {
        /// <summary>
        /// The task itself is the ordered list of its points. Takeoff, Landing, TriPnt, Photo and
        /// the Starts list are held separately from the list's own items.
        /// </summary>
        string Name { get; set; }
        List<ITaskPoint> Starts { get; set; }
        ITaskPoint Takeoff { get; set; }
        ITaskPoint Landing { get; set; }
        ITaskPoint TriPnt { get; set; }
        ITaskPoint Photo { get; set; }
        DateTime FlightDate { get; set; }
        DateTime DeclarationDate { get; set; }
        int Id { get; set; }

        /// <summary>
        /// Load the task.
        /// </summary>
        void Load();

        /// <summary>
        /// Create an empty task point.
        /// </summary>
        /// <returns>New task point.</returns>
        ITaskPoint NewTaskPoint();
    }

    /// <summary>
    /// Task with competition rules.
    /// </summary>
    public interface ITaskLX : ITask
    {
        int NoStartBeforeTime { get; set; }
        int TaskTime { get; set; }
        bool IsRandomOrder { get; set; }
        bool IsWpDist { get; set; }
        bool IsMinDist { get; set; }
        double NearDis { get; set; }
        double NearAlt { get; set; }
        int MaxPts { get; set; }
        int BeforePts { get; set; }
        int AfterPts { get; set; }
        double Bonus { get; set; }
        bool StartOnEntry { get; set; }
        bool MultiStart { get; set; }
        double MinFinishAlt { get; set; }
        double StartMaxGsp { get; set; }
        double StartMaxAlt { get; set; }
        double StartBelowAlt { get; set; }
        int StartBelowTimer { get; set; }
        bool Finish1000m { get; set; }
    }

    /// <summary>
    /// Task of a CU flight with execution statistics.
    /// </summary>
    public interface ITaskCU : ITaskLX
    {
        /// <summary>
        /// Each IStatPoint is also a timed fix, and through its taskpoint property it points back
        /// to a task point.
        /// </summary>
        List<IStatPoint> Stat { get; set; }

        /// <summary>
        /// Load the task from a flight.
        /// </summary>
        /// <param name="flight">Flight.</param>
        void Load(IFlightCU flight);
    }

    #endregion

    #region Observation Zone

    /// <summary>
    /// TaskPoint observation zone type.
    /// </summary>
    public enum ObservationZoneStyle
    {
        /// <summary>
        /// Unknown is the last member, not the first, so default(ObservationZoneStyle) and any
        /// zeroed field read as Fixed. Values are implicit (Fixed = 0 through Unknown = 5), so
        /// inserting a member shifts the number of every member after it.
        /// </summary>
        Fixed,
        Symmetric,
        Next,
        Prev,
        Start,
        Unknown
    }

    /// <summary>
    /// Observation zone of a task point.
    /// </summary>
    public interface IObservationZone
    {
        /// <summary>
        /// A zeroed Style reads as Fixed, because Fixed is the first ObservationZoneStyle member.
        /// </summary>
        ObservationZoneStyle Style { get; set; }
        int R1 { get; set; }
        int R2 { get; set; }
        double A1 { get; set; }
        double A2 { get; set; }
        double A12 { get; set; }
        double MaxAlt { get; set; }
        bool MovePoint { get; set; }
        bool LineOnly { get; set; }
        bool ReduceDistance { get; set; }
        bool IsAutoNext { get; set; }
        bool IsAAT { get; set; }
        double AATLat { get; set; }
        double AATLon { get; set; }

        /// <summary>
        /// Copy zone parameters from a scheme.
        /// </summary>
        /// <param name="zi">Scheme index.</param>
        void CopyScheme(int zi);

        /// <summary>
        /// Copy zone parameters from another zone.
        /// </summary>
        /// <param name="AZone">Original zone.</param>
        void CopyZone(IObservationZone AZone);
    }
    #endregion

    #region Polar

    /// <summary>
    /// None is 0 and therefore the default sort style.
    /// </summary>
    public enum PolarSortStyle
    {
        None,
        Name,
        Stall,
        LoadMin,
        Emax
    }

    /// <summary>
    /// Glider polar.
    /// </summary>
    public interface IPolar
    {
        /// <summary>
        /// PolarParser.LoadFromString fills Name, LoadMin, Vmin, A, B and C in that field order.
        /// EMax and WMin have no setters.
        /// </summary>
        string Name { get; set; }
        double A { get; set; }
        double B { get; set; }
        double C { get; set; }
        double Vmin { get; set; }
        double LoadMin { get; set; }
        /// <summary>
        /// The parser never sets Flag or Selected, so polars read from a stream keep whatever
        /// values NewPolar gave them.
        /// </summary>
        byte Flag { get; set; }
        bool Selected { get; set; }
        double EMax { get; }
        double WMin { get; }

        /// <summary>
        /// Sink speed at the given speed.
        /// </summary>
        /// <param name="v">Speed.</param>
        /// <returns>Sink speed.</returns>
        double W(double v);
    }

    /// <summary>
    /// List of glider polars.
    /// </summary>
    public interface IPolarContainer : IList<IPolar>
    {
        /// <summary>
        /// PolarParser.Load calls this once for every line, including blank or rejected lines whose
        /// polar is then discarded.
        /// </summary>
        IPolar NewPolar();
        IPolar NewPolar(IPolar PolarItem);
    }
    #endregion

    #region Task and Flight Statistic

    /// <summary>
    /// Flight mode
    /// </summary>
    [Flags]
    public enum FixMode
    {
        /// <summary>
        /// None is zero and every other member is a single bit, up to Side = 0x20000, so one value
        /// holds a combination of modes, e.g. Ok | Circling | Left = 2 + 4 + 32 = 38. Test single
        /// bits with &amp; rather than ==. Bad and Ok are separate bits and nothing here makes them
        /// exclusive.
        /// </summary>
        None = 0,

        /// <summary>
        /// Wrong or incomplete data
        /// </summary>
        Bad = 1,

        /// <summary>
        /// Data is ok
        /// </summary>
        Ok = 2,

        /// <summary>
        /// Turning
        /// </summary>
        Circling = 4,

        /// <summary>
        /// Straihgt flight
        /// </summary>
        Straight = 8,

        Pev = 0x10,

        /// <summary>
        /// Circling left
        /// </summary>
        Left = 0x20,

        /// <summary>
        /// Circling right
        /// </summary>
        Right = 0x40,

        /// <summary>
        ///  engine power increase from min to max
        /// </summary>
        Air1 = 128,

        /// <summary>
        /// queue min to max"
        /// </summary>
        Air2 = 256,

        /// <summary>
        /// max to min
        /// </summary>
        Air3 = 512,

        /// <summary>
        /// No Soaring
        /// </summary>
        NoSoaring = 1024,

        /// <summary>
        /// Enging on
        /// </summary>
        EngineOn = 2048,

        /// <summary>
        /// Flying
        /// </summary>
        Flying = 4096,
        /// <summary>
        /// From here the values are written in hex, but they continue the same bit sequence: Wind =
        /// 8192 = 0x2000, then 0x4000, 0x8000, 0x10000, 0x20000.
        /// </summary>
        Wind = 8192,
        Extrapolated = 0x4000,
        Event = 0x8000,
        Declutter = 0x10000,
        Side = 0x20000
    }

    /// <summary>
    /// Task execution trace point.
    /// </summary>
    public interface IStatPoint : IFixUtc
    {
        ITaskPoint taskpoint { get; set; }
        int FixInd { get; set; }
        double Distance { get; set; }
        double Speed { get; set; }
        double XcSpeed { get; set; }
        double WindSpeed { get; set; }
        double WindDirection { get; set; }
    }

    /// <summary>
    /// Flight stage between two track points.
    /// </summary>
    public interface IEtap
    {
        /// <summary>
        /// StartIndex, EndIndex and Time are ints, while the remaining values of a stage are stored
        /// as strings rather than numbers.
        /// </summary>
        int StartIndex { get; set; }
        int EndIndex { get; set; }
        int Time { get; set; }
        string dt { get; set; }
        string dh { get; set; }
        string w { get; set; }
        string e { get; set; }
        string v { get; set; }
        string d { get; set; }
        string netto { get; set; }
        string ias { get; set; }
        /// <summary>
        /// Mode is a FixMode, so a stage can carry several mode bits at once, e.g. Circling |
        /// Right.
        /// </summary>
        FixMode Mode { get; set; }

        /// <summary>
        /// Clear the stage.
        /// </summary>
        void Empty();
    }

    #endregion

    #region FixData
    /// <summary>
    /// Fix data description size.
    /// Note: Used internally when Nro flight tracking file is loaded.
    /// </summary>
    [Flags]
    public enum FixData
    {
        /// <summary>
        /// Each member is one bit, so a set of present fields is the OR of its members, e.g. Time |
        /// Lat | Lon = 1 + 2 + 4 = 7. The highest member, WVE = 0x01000000, is bit 24 and still
        /// fits in int.
        /// </summary>
        Unknown = 0x00000000,

        /// <summary>
        /// Time in milliseconds.
        /// </summary>
        Time = 0x00000001,

        /// <summary>
        /// Latitude size
        /// </summary>
        Lat = 0x00000002,

        /// <summary>
        /// Longitude size
        /// </summary>
        Lon = 0x00000004,

        /// <summary>
        /// Air altitude size.
        /// </summary>
        AirAlt = 0x00000008,

        /// <summary>
        /// GPS altitude size
        /// </summary>
        GpsAlt = 0x00000010,

        /// <summary>
        /// No support, not used.
        /// </summary>
        ENL = 0x00000020,

        /// <summary>
        /// No support, not used.
        /// </summary>
        RPM = 0x00000040,

        /// <summary>
        /// Air speed as indicated by air data computer sensor
        /// </summary>
        SIU = 0x00000080,

        /// <summary>
        /// No support, not used.
        /// </summary>
        FXA = 0x00000100,

        /// <summary>
        /// Desired altitude for return to the.
        /// </summary>
        DAE = 0x00000200,

        /// <summary>
        /// Desired angle is declination from the straight course to the point of return
        /// </summary>
        DAN = 0x00000400,

        /// <summary>
        /// GPS speed
        /// </summary>
        GSP = 0x00000800,

        /// <summary>
        /// No support, not used.
        /// </summary>
        HDM = 0x00001000,

        /// <summary>
        /// No support, not used.
        /// </summary>
        HDT = 0x00002000,

        /// <summary>
        /// Not documented.
        /// </summary>
        IAS = 0x00004000,

        /// <summary>
        /// No support, not used.
        /// </summary>
        RAI = 0x00008000,

        /// <summary>
        /// No support, not used.
        /// </summary>
        REX = 0x00010000,

        /// <summary>
        /// Air speed.
        /// </summary>
        TAS = 0x00020000,

        /// <summary>
        /// Onboard temperature
        /// </summary>
        TEN = 0x00040000,

        /// <summary>
        /// No support, not used..
        /// </summary>
        TRM = 0x00080000,

        /// <summary>
        /// Track.
        /// </summary>
        TRT = 0x00100000,

        /// <summary>
        /// Vertical speed
        /// </summary>
        VXA = 0x00200000,

        /// <summary>
        /// Magnetic deviation.
        /// </summary>
        VAR = 0x00400000,

        /// <summary>
        /// No support, not used..
        /// </summary>
        WDI = 0x00800000,

        /// <summary>
        /// The speed of the wind.
        /// </summary>
        WVE = 0x01000000
    }

    #endregion

    #region FlightType
    /// <summary>
    /// Flight file type.
    /// </summary>
    [Flags]
    public enum FlightType
    {
        /// <summary>
        /// Not recognized or not found.
        /// </summary>
        Bad = 0x00000000,

        /// <summary>
        /// IGC file 
        /// </summary>
        IGC = 0x00000001,

        /// <summary>
        /// Open varioMeter file.
        /// </summary>
        Fil = 0x00000002,

        /// <summary>
        /// LXN file
        /// </summary>
        Lo4 = 0x00000004,

        /// <summary>
        /// Not recognized file.
        /// </summary>
        Log400 = 0x00000008,

        /// <summary>
        /// Not recognized file.
        /// </summary>
        Log4000 = 0x00000010,

        /// <summary>
        /// Not recognized file.
        /// </summary>
        GarminTrk = 0x00000020,

        /// <summary>
        /// Flight file has the CAIFax format.
        /// </summary>
        Cai = 0x00000040,

        /// <summary>
        /// Not recognized file.
        /// </summary>
        Zander = 0x00000080,

        /// <summary>
        /// Not recognized file.
        /// </summary>
        Ctc = 0x00000100

    }
    #endregion

    #region Flight

    /// <summary>
    /// Flight file with header data and track points.
    /// </summary>
    public interface IFlight
    {
        /// <summary>
        /// UtcDate carries the day, while each fix carries only UtcTime in seconds from midnight,
        /// e.g. 13:30:15 is 13 * 3600 + 30 * 60 + 15 = 48615.
        /// </summary>
        DateTime UtcDate { get; set; }
        string FrType { get; set; }
        string Serial { get; set; }
        string Manufacture { get; set; }
        string HwVer { get; set; }
        string FwVer { get; set; }
        string GpsEng { get; set; }
        string GpsDatum { get; set; }
        string Pilot { get; set; }
        string CoPilot { get; set; }
        string Glider { get; set; }
        string Registration { get; set; }
        string Cnumber { get; set; }
        string Cclass { get; set; }
        /// <summary>
        /// This FXA is a single value for the whole flight. IFixExt has its own FXA on every point.
        /// </summary>
        int FXA { get; set; }
        /// <summary>
        /// Points are typed as IFixUtc. Code that needs Status or the CU values has to test for
        /// IFixExt or IFixCU before using them.
        /// </summary>
        List<IFixUtc> Fixes { get; set; }

        /// <summary>
        /// Create an empty track point.
        /// </summary>
        IFixUtc NewFix();

        /// <summary>
        /// Create a copy of a track point.
        /// </summary>
        IFixUtc NewFix(IFixUtc fix);

        /// <summary>
        /// Load the flight.
        /// </summary>
        void Load();
    }

    /// <summary>
    /// CU flight with task, polar, wind and computed statistics.
    /// </summary>
    public interface IFlightCU : IFlight, ISettingsClient
    {
        /// <summary>
        /// Parameters is a FixData value, so it holds several field bits at once rather than a
        /// single kind.
        /// </summary>
        FixData Parameters { get; set; }
        ITaskCU TaskItem { get; set; }
        IEtap EtapItem { get; set; }
        IPolar PolarItem { get; set; }
        bool Event { get; set; }
        /// <summary>
        /// These single fixes are IFixCU, while Fixes is typed only as IFixUtc.
        /// </summary>
        IFixCU Takeoff { get; set; }
        IFixCU Landing { get; set; }
        IFixCU MinFix { get; set; }
        IFixCU MaxFix { get; set; }
        IFixCU DifFix { get; set; }
        IFixCU SelFix { get; set; }
        double VarioAverage { get; set; }
        double VarioAbsolute { get; set; }
        double VarioSq2 { get; set; }
        double MaxAltGain { get; set; }
        double AptPressure { get; set; }
        double AptElevation { get; set; }
        double AvgGsp { get; set; }
        double QnhOffset { get; set; }
        double AltOffset { get; set; }
        double OldAltOffset { get; set; }
        int SynTime { get; set; }
        int TimeOffset { get; set; }
        int OldTimeOffset { get; set; }
        int TimeZoneOffset { get; set; }
        int Sunset { get; set; }
        int Sunrise { get; set; }
        int EngineTime { get; set; }
        bool PureGlider { get; set; }
        bool BeginEqualTakeOff { get; set; }
        IWindContainer WindContainerRef { get; set; }
        IVm2Container Vm2ContainerRef { get; set; }
        int SoaringBegin { get; set; }
        int SoaringEnd { get; set; }
        int BundesBegin { get; set; }
        int BundesEnd { get; set; }
        int AltGainBegin { get; set; }
        int AltGainEnd { get; set; }
        int AltGainSi { get; set; }
        int AltGainEi { get; set; }

        /// <summary>
        /// Compute flight statistics.
        /// </summary>
        void Calculate();

        /// <summary>
        /// Find the index of the track point nearest to the given time.
        /// </summary>
        /// <param name="Time">Time, seconds from midnight.</param>
        /// <param name="Status">Required flight mode.</param>
        /// <returns>Track point index.</returns>
        int FindNearestTime(int Time, FixMode Status);
    }

    /// <summary>
    /// Parser of a data stream.
    /// </summary>
    public interface IParser
    {
        void Parse(Stream stream);
    }

    #endregion

    #region Task and Statistic
    /// <summary>
    /// Identifier is used to set the properties of a task of random declaration type.
    /// </summary>
    public enum OptPtsType
    {
        /// <summary>
        /// None = 0, so default(OptPtsType) selects no point system.
        /// </summary>
        None,

        /// <summary>
        /// OLC Plus 2003 system.
        /// </summary>
        OLC2003,

        /// <summary>
        /// 3D_Lines OLC system.
        /// </summary>
        OLCHGPG,

        /// <summary>
        /// DMst system.
        /// </summary>
        DMSt
    }

    /// <summary>
    /// Kind of optimized flight.
    /// </summary>
    public enum OptKind
    {
        /// <summary>
        /// Values are implicit from Triangle = 0. There is no empty member, so a zeroed value reads
        /// as Triangle.
        /// </summary>
        Triangle,
        Fai,
        FreeOpen,
        FreeClose,
        Goal,
        OutReturn,
        SixOpen
    }
    #endregion

    #region Isoline

    /// <summary>
    /// Map zone type.
    /// </summary>
    public enum RegionType
    {
        /// <summary>
        /// Values are implicit, so a zeroed RegionType reads as North.
        /// </summary>
        North,
        South,
        East,
        West
    }

    /// <summary>
    /// Object for calculating isolines of elevation.
    /// Contains a matrix of elevation and coordinates of the restored map.
    /// </summary>
    public interface IVm2Container
    {
        /// <summary>
        /// Returns the altitude of the ground at the point with the specified coordinates.
        /// Note: Points to the north and West of the map are returned as negative.
        /// </summary>
        /// <param name="Lo">longitude</param>
        /// <param name="La">latitude</param>
        /// <returns>the altitude</returns>
        double GetAltAt(double Lo, double La);
    }
    #endregion







    /// <summary>
    /// Attention. Used auxiliary in the local processing of wind, when
    /// viewing plots.
    /// </summary>
    public interface IWind
    {
        /// <summary>
        /// Time.
        /// </summary>
        DateTime t { get; set; }

        /// <summary>
        /// Longitude.
        /// </summary>
        double Longitude { get; set; }

        /// <summary>
        /// Latitude.
        /// </summary>
        double Latitude { get; set; }

        /// <summary>
        /// Altitude.
        /// </summary>
        double Altitude { get; set; }

        /// <summary>
        /// Wind speed along the longitudinal axis of the planet.
        /// </summary>
        double wx { get; set; }

        /// <summary>
        /// Wind speed along the latitudinal axis of the planet.
        /// </summary>
        double wy { get; set; }

        /// <summary>
        /// Measurement method.
        /// </summary>
        WindStyle Style { get; set; }

        /// <summary>
        /// Measurement quality (0 - Very bad! 255 - Excellent).
        /// </summary>
        byte Quality { get; set; }

        /// <summary>
        /// To measure the flight value can be assigned user flags.
        /// </summary>
        byte Flags { get; set; }

        /// <summary>
        /// Calculates the distance between the elements and the current wind,
        /// by taking into account the coordinates, time and altitude.
        /// </summary>
        /// <param name="aLo">Longitude in radians.</param>
        /// <param name="aLa">Latitude in radians.</param>
        /// <param name="aAlt">Method of measuring wind.</param>
        /// <param name="aT">Time.</param>
        /// <returns>Distance between points.</returns>
        double GetDistance(double aLo, double aLa, int aAlt, DateTime aT);
    }

    /// <summary>
    /// Elements are created through NewWind, so the implementation decides the concrete wind type
    /// placed in the list.
    /// </summary>
    public interface IWindContainer : IList<IWind>
    {
        List<byte[]> HashList { get; set; }

        /// <summary>
        /// Returns an empty wind element.
        /// </summary>
        /// <returns>IWind.</returns>
        IWind NewWind();

        /// <summary>
        /// Возвращает копию переданного элемеента ветра.
        /// Add a copy of the transferred element of the wind.
        /// </summary>
        /// <param name="WindItem">Reference element.</param>
        /// <returns>Wind element.</returns>
        IWind NewWind(IWind WindItem);

        /// <summary>
        /// Creates a list of elements of the subset of the entire wind data.
        /// </summary>
        /// <param name="MinFix">Starting point.</param>
        /// <param name="MaxFix">Breakpoint.</param>
        /// <param name="DateTimeItem">Date of the document to which apply etc.</param>
        /// <returns>Subset of data.</returns>
        List<IWind> MakeWindList(IFixUtc MinFix, IFixUtc MaxFix, DateTime DateTimeItem);

        /// <summary>
        /// Get the wind elements specified time and place.
        /// </summary>
        /// <param name="Longitude">Longitude.</param>
        /// <param name="Latitude">Latitude.</param>
        /// <param name="Altitude">Altitude.</param>
        /// <param name="DateTimeItem">Date of the document to which the element of the wind (????)</param>
        /// <param name="WindList">Wind link with heights.</param>
        /// <returns>Elements of the wind (?)</returns>
        IWind GetWindAt(double Longitude, double Latitude, int Altitude, DateTime DateTimeItem, List<IWind> WindList);

        void Calculate(IFlightCU flightCU);
    }
}

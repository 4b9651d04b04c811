/*
 * Holds the options of an LX-style task and, from its points, classifies the task and scores it.
 * The constructor loads defaults through SetDefaultSettings, ReloadSettings overwrites groups of
 * values from settings objects, and Assign copies the task options from another ITaskLX. Geometry
 * is the main path: after base.Geometry it measures every leg, then picks a TaskType from the
 * point count and from whether the first and last point coincide. Waypoint tasks go through
 * TriangleDescription, IsFaiLeg and GetPoints; assigned areas go through MinMaxDistance. TotDis,
 * TriDis, MinDis, MaxDis, Points and the triangle flags are results shared by these calls, and
 * Geometry resets them at its start.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SeeYouStructure
{
    /// <summary>
    /// OLC, DMST or self planned task
    /// </summary>
    public class TaskLX : Task, ITaskLX
    {
        #region constants

        /// <summary>
        /// Default task options; IsDefault compares against them and SetDefaultSettings loads them.
        /// </summary>
        internal const int defNoStartBeforeTime = 0;
        internal const int defTaskTime = 0;
        internal const bool defWpDist = true;
        internal const bool defMinDist = true;
        internal const double defNearDis = 500;
        internal const double defNearAlt = 200;
        internal const int defMaxPts = 10;
        internal const int defBeforePts = 1;
        internal const int defAfterPts = 1;
        internal const double defBonus = 0.1;
        internal const bool defRandomOrder = false;
        internal const bool defStartOnEntry = false;
        internal const bool defMultiStart = false;
        internal const double defMinFinishAlt = 0;
        internal const bool defFinish1000m = false;

        #endregion constants

        /// <summary>
        /// Selects the formula in GetPoints; with None, the default, every score comes out as
        /// -0.001.
        /// </summary>
        private OptPtsType OptPts;
        /// <summary>
        /// Triangle size in meters at which IsFaiLeg switches from the Fac28 minimum rule to the
        /// Fac25..Fac45 band; 750000 by default.
        /// </summary>
        private double FaiDist;
        private double Fac25;
        private double Fac28;
        private double Fac45;
        /// <summary>
        /// DMSt multipliers: DmstDFaiFac applies to FAI triangles, DmstDeclFac to every other kind.
        /// </summary>
        private double DmstDFaiFac;
        private double DmstDeclFac;
        /// <summary>
        /// OLC HG/PG multipliers per task kind; OlcFac1..3 instead weight legs by their position
        /// under OLC2003.
        /// </summary>
        private double OlcTriFac;
        private double OlcFaiFac;
        private double OlcFreeFac;
        private double OlcFac1;
        private double OlcFac2;
        private double OlcFac3;
        /// <summary>
        /// Set by Geometry: Triangle only by IsTriangle on closed five-point tasks, FAITriangle by
        /// TriangleDescription.
        /// </summary>
        protected bool Triangle;
        protected bool FAITriangle;

        /// <summary>
        /// Task distance (in meters)
        /// </summary>
        public double TotDis { get; protected set; }

        /// <summary>
        /// Task triangle distance (in meters)
        /// </summary>
        public double TriDis { get; protected set; }

        /// <summary>
        /// Min possible task distance (in meters)
        /// </summary>
        public double MinDis { get; protected set; }

        /// <summary>
        /// Max possible task distance (in meters)
        /// </summary>
        public double MaxDis { get; protected set; }

        /// <summary>
        /// rating (in points)
        /// </summary>
        protected double Points;

        /// <summary>
        /// Task type
        /// </summary>
        public TaskType Description { get; protected set; }

        /// <summary>
        /// Task short description text
        /// </summary>
        public string ShortDescription
        {
            get
            {
                return Tools.GetEnumDescription(Description);
            }
        }

        /// <summary>
        /// True while every task option still holds its default; the scoring factors are not part
        /// of this check. Doubles are compared with Tools.IsEqualDouble rather than ==.
        /// MinFinishAlt is tested against 0.0, which equals defMinFinishAlt, and the four start
        /// limits must still be Globals.NODATA.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return NoStartBeforeTime == 0 &&
                       TaskTime == 0 &&
                       !IsRandomOrder &&
                       IsWpDist &&
                       IsMinDist &&
                       Tools.IsEqualDouble(NearDis, defNearDis) &&
                       Tools.IsEqualDouble(NearAlt, defNearAlt) &&
                       MaxPts == defMaxPts &&
                       BeforePts == defBeforePts &&
                       AfterPts == defAfterPts &&
                       Tools.IsEqualDouble(Bonus, defBonus) &&
                       !StartOnEntry &&
                       !MultiStart &&
                       Tools.IsEqualDouble(MinFinishAlt, 0.0) &&
                       StartMaxGsp == Globals.NODATA &&
                       StartMaxAlt == Globals.NODATA &&
                       StartBelowAlt == Globals.NODATA &&
                       StartBelowTimer == Globals.NODATA &&
                       !Finish1000m;
            }
        }

        /// <summary>
        /// No start allowed before (in seconds from midnight)
        /// </summary>
        public int NoStartBeforeTime { get; set; }

        /// <summary>
        /// Task time (in seconds) or 0 if undefined
        /// </summary>
        public int TaskTime { get; set; }

        /// <summary>
        /// Random order for approach at control points
        /// </summary>
        public bool IsRandomOrder { get; set; }

        /// <summary>
        /// Distance measuring method for Waypoint distance (otherwise Airspace Min dist)
        /// </summary>
        public bool IsWpDist { get; set; }

        /// <summary>
        /// Distance measuring method for assigned area (otherwise it is Airspace Max dist)
        /// </summary>
        public bool IsMinDist { get; set; }

        /// <summary>
        /// Distance to near center of cylinder (in meters)
        /// </summary>
        public double NearDis { get; set; }

        /// <summary>
        /// Max Altitude for near zone (in meters)
        /// </summary>
        public double NearAlt { get; set; }

        /// <summary>
        /// Total number of taskpoints
        /// </summary>
        public int MaxPts { get; set; }

        /// <summary>
        /// Number of taskpoints before start
        /// </summary>
        public int BeforePts { get; set; }

        /// <summary>
        /// Number of taskpoints after finish
        /// </summary>
        public int AfterPts { get; set; }

        /// <summary>
        /// Score bonus for far zones: 0.10=10% score bonus
        /// </summary>
        public double Bonus { get; set; }

        /// <summary>
        /// Start at point entry by pilot (FAI rules)
        /// </summary>
        public bool StartOnEntry { get; set; }

        /// <summary>
        /// Multi start for OLC
        /// </summary>
        public bool MultiStart { get; set; }

        /// <summary>
        /// Minimum finish altitude (meters)
        /// </summary>
        public double MinFinishAlt { get; set; }

        /// <summary>
        /// Max GPS Speed at start
        /// </summary>
        public double StartMaxGsp { get; set; }

        /// <summary>
        /// Max Altitude above start
        /// </summary>
        public double StartMaxAlt { get; set; }

        /// <summary>
        /// Min Altitude below start for start
        /// </summary>
        public double StartBelowAlt { get; set; }

        /// <summary>
        /// Max Time below start Altitude
        /// </summary>
        public int StartBelowTimer { get; set; }

        public bool Finish1000m { get; set; }

        #region Constructors

        /// <summary>
        /// A new task starts from the defaults, so ReloadSettings only needs to override what a
        /// settings object provides.
        /// </summary>
        public TaskLX() { SetDefaultSettings(); }

        #endregion Constructors

        /// <summary>
        /// Reload settings from PropertiesClass
        /// </summary>
        public void ReloadSettings(ISettings sender)
        {
            ISettings settings = sender;

            // The case is chosen by the runtime class name of the settings object. A class with
            // any other name matches no case and leaves all values unchanged.
            switch (settings.GetType().Name)
            {
                case "OlcOptimizationSettings":
                    // OLC options
                    OlcTriFac = (double)settings.Member("OlcTriFac", OlcTriFac);
                    // Each value is fetched by the field's own name, with the current value passed
                    // as second argument, and then unboxed. Unboxing throws InvalidCastException
                    // if the stored object is not exactly the target type, for example an int read
                    // into a double field.
                    OlcFaiFac = (double)settings.Member("OlcFaiFac", OlcFaiFac);
                    OlcFreeFac = (double)settings.Member("OlcFreeFac", OlcFreeFac);
                    OlcFac1 = (double)settings.Member("OlcFac1", OlcFac1);
                    OlcFac2 = (double)settings.Member("OlcFac2", OlcFac2);
                    OlcFac3 = (double)settings.Member("OlcFac3", OlcFac3);
                    break;

                case "TaskPlanningSettings":
                    // OptPts decides which formula GetPoints applies on the next Geometry call;
                    // reloading it here does not rescore the task by itself.
                    OptPts = (OptPtsType)settings.Member("OptPts", OptPts);
                    FaiDist = (double)settings.Member("FaiDist", FaiDist);
                    Fac25 = (double)settings.Member("Fac25", Fac25);
                    Fac28 = (double)settings.Member("Fac28", Fac28);
                    Fac45 = (double)settings.Member("Fac45", Fac45);
                    break;

                case "TaskSettings":
                    IsWpDist = (bool)settings.Member("IsWpDist", IsWpDist);
                    IsMinDist = (bool)settings.Member("IsMinDist", IsMinDist);
                    MinFinishAlt = (double)settings.Member("MinFinishAlt", MinFinishAlt);
                    NearDis = (double)settings.Member("NearDis", NearDis);
                    NearAlt = (double)settings.Member("NearAlt", NearAlt);
                    break;

                case "DmstOptimizationSettings":
                    DmstDFaiFac = (double)settings.Member("DmstDFaiFac", DmstDFaiFac);
                    DmstDeclFac = (double)settings.Member("DmstDeclFac", DmstDeclFac);
                    break;
            }
        }

        /// <summary>
        /// Set all settings to their default value
        /// </summary>
        public void SetDefaultSettings()
        {
            // Clears the results as well as the factors, so the task has no distance or score
            // until Geometry runs again.
            Points = 0;
            TotDis = 0;
            TriDis = 0;
            MinDis = 0;
            MaxDis = 0;

            // TaskPlanningSettings
            OptPts = OptPtsType.None;
            FaiDist = 750000;
            Fac28 = 0.28;
            Fac25 = 0.25;
            Fac45 = 0.45;

            // DmstOptimizationSettings
            DmstDFaiFac = 1.3;
            DmstDeclFac = 1.1;

            // OlcOptimizationSettings
            OlcFac1 = 1.0;
            OlcFac2 = 0.8;
            OlcFac3 = 0.6;
            OlcTriFac = 1.75;
            OlcFaiFac = 2;
            OlcFreeFac = 1.5;

            // TaskSettings
            NoStartBeforeTime = defNoStartBeforeTime;
            TaskTime = defTaskTime;
            IsRandomOrder = defRandomOrder;
            IsWpDist = defWpDist;
            IsMinDist = defMinDist;
            NearDis = defNearDis;
            NearAlt = defNearAlt;
            MaxPts = defMaxPts;
            BeforePts = defBeforePts;
            AfterPts = defAfterPts;
            Bonus = defBonus;
            StartOnEntry = defStartOnEntry;
            MultiStart = defMultiStart;
            MinFinishAlt = defMinFinishAlt;
            // NODATA marks the start limits as unset, and IsDefault tests for exactly this value.
            StartMaxGsp = Globals.NODATA;
            StartMaxAlt = Globals.NODATA;
            StartBelowAlt = Globals.NODATA;
            StartBelowTimer = Globals.NODATA;
            Finish1000m = defFinish1000m;
        }

        /// <summary>
        /// Builds the task name, then the takeoff name, the name of each entry in Starts and the
        /// landing, comma separated. The landing is appended as an object, so its own ToString text
        /// is used.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"Task name: " + Name + @" Points: " + Takeoff.Name);
            for (int i = 0; i < Starts.Count; i++)
            {
                sb.Append(',' + Starts[i].Name);
            }
            sb.Append(',').Append(Landing);
            return sb.ToString();
        }

        /// <summary>
        /// Copies only the user task options; scoring factors, points and geometry results stay as
        /// they are. A task that does not implement ITaskLX is ignored without error.
        /// </summary>
        public void Assign(ITask baseTask)
        {
            if (baseTask is ITaskLX)
            {
                ITaskLX aLX = baseTask as ITaskLX;
                NoStartBeforeTime = aLX.NoStartBeforeTime;
                TaskTime = aLX.TaskTime;
                IsWpDist = aLX.IsWpDist;
                IsMinDist = aLX.IsMinDist;
                IsRandomOrder = aLX.IsRandomOrder;
                Finish1000m = aLX.Finish1000m;
                NearDis = aLX.NearDis;
                NearAlt = aLX.NearAlt;
                MaxPts = aLX.MaxPts;
                BeforePts = aLX.BeforePts;
                AfterPts = aLX.AfterPts;
                Bonus = aLX.Bonus;
                StartOnEntry = aLX.StartOnEntry;
                MultiStart = aLX.MultiStart;
                MinFinishAlt = aLX.MinFinishAlt;
                StartMaxGsp = aLX.StartMaxGsp;
                StartMaxAlt = aLX.StartMaxAlt;
                StartBelowAlt = aLX.StartBelowAlt;
                StartBelowTimer = aLX.StartBelowTimer;
            }
        }

        /// <summary>
        /// Calculation all geometrical task parameters
        /// </summary>
        public override void Geometry()
        {
            // Points = -1 means no score. It stays -1 for random order, for assigned areas and for
            // more than five points.
            Description = TaskType.Unknown;
            Points = -1;
            TotDis = 0;
            TriDis = 0;
            MinDis = 0;
            MaxDis = 0;
            Triangle = false;
            FAITriangle = false;

            // calculate leg distances and courses
            base.Geometry();

            // Leg i runs from the Start position of point i-1 to the End position of point i.
            // GetDisCrs stores the leg on point i; its Dis is added to TotDis and its CrsIn
            // becomes the previous point's CrsOut. Pp is reset to -1, so only legs later tested by
            // IsFaiLeg carry a ratio.
            for (int i = 1; i < Count; i++)
            {
                GetDisCrs(this[i], this[i - 1].CalculateLatitude(TaskPointDir.Start), this[i - 1].CalculateLongitude(TaskPointDir.Start), this[i].CalculateLatitude(TaskPointDir.End), this[i].CalculateLongitude(TaskPointDir.End));
                this[i - 1].CrsOut = this[i].CrsIn;
                TotDis += this[i].Dis;
                this[i].Pp = -1;
            }
            // Instead of a leg, point 0 receives the distance between the centers of the first and
            // last point. Below, this[0].Dis == 0 is read as a closed task and any other value as
            // an open one.
            GetDisCrs(this[0], this[0].CalculateLatitude(TaskPointDir.Mid), this[0].CalculateLongitude(TaskPointDir.Mid), this[Count - 1].CalculateLatitude(TaskPointDir.Mid), this[Count - 1].CalculateLongitude(TaskPointDir.Mid));
            this[Count - 1].CrsOut = this[0].CrsIn;

            Description = TaskType.Unknown;

            if (IsRandomOrder)
            {
                Description = TaskType.RandomOrder;
            }
            else if (IsWpDist)
            {
                // For example, three points form an out-and-return when closed and a broken leg
                // when open, four closed points form a triangle, and five closed points form a
                // triangle only if IsTriangle accepts them.
                switch (Count)
                {
                    case 2:
                        Points = GetPoints(OptKind.Goal);
                        // A zero-length goal leg still gets a score but stays TaskType.Unknown.
                        if (this[1].Dis > 0)
                        {
                            Description = TaskType.StraightToGoal;
                        }
                        break;

                    case 3:
                        if (this[0].Dis > 0)
                        {
                            Points = GetPoints(OptKind.FreeOpen);
                            Description = TaskType.BrokenLeg;
                        }
                        else
                        {
                            Points = GetPoints(OptKind.OutReturn);
                            Description = TaskType.OutAndReturn;
                        }
                        break;

                    case 4:
                        if (this[0].Dis == 0)
                        {
                            Description = TriangleDescription();
                        }
                        else
                        {
                            Points = GetPoints(OptKind.FreeOpen);
                            Description = TaskType.TwoPointPolygon;
                        }
                        break;

                    case 5:
                        if (this[0].Dis == 0)
                        {
                            if (IsTriangle())
                            {
                                Description = TriangleDescription();
                            }
                            else
                            {
                                Points = GetPoints(OptKind.FreeClose);
                                Description = TaskType.ThreePointPolygon;
                            }
                        }
                        else
                        {
                            Points = GetPoints(OptKind.FreeOpen);
                            Description = TaskType.ThreePointPolygon;
                        }
                        break;

                    default:
                        if (Count > 5)
                        {
                            Description = TaskType.MultiPointPolygon;
                        }
                        break;
                }
            }
            else
            {
                // When IsWpDist is false the points are treated as areas, and only MinDis and
                // MaxDis are produced.
                MinMaxDistance();
                Description = TaskType.AssignedArea;
            }
        }

        /// <summary>
        /// Four points always count as a triangle. With five points, the first and last legs are
        /// replaced by the direct side from point 1 to point 3, and that triangle must be at least
        /// 1.5/1.75 (about 85.7%) of TotDis. Example: TotDis 300 km with a 270 km triangle gives
        /// 472.5 &gt;= 450, so true; a 250 km triangle gives 437.5 &lt; 450, so false. Any other
        /// count gives false.
        /// </summary>
        private bool IsTriangle()
        {
            bool Result = false;
            double dis = 0;
            double closingDis = 0;

            if (Count == 4)
            {
                Result = true;
            }
            else if (Count == 5)
            {
                Globals.DisCrs(ref closingDis, ref dis, this[1].Latitude, this[1].Longitude, this[Count - 2].Latitude, this[Count - 2].Longitude);
                dis = TotDis - this[1].Dis - this[Count - 1].Dis + closingDis;
                Result = dis * 1.75 >= TotDis * 1.5;
            }
            Triangle = Result;
            return Result;
        }

        /// <summary>
        /// Computes TriDis, tests every side with IsFaiLeg, sets FAITriangle and Points, and
        /// returns FaiTriangle or BasicTriangle. With four points the whole route is the triangle.
        /// With five, the first and last legs are left out, and TriPnt holds the closing side from
        /// point 3 back to point 1, named after point 1, so it can be tested like a leg. Any other
        /// count returns BasicTriangle without touching Points or FAITriangle.
        /// </summary>
        private TaskType TriangleDescription()
        {
            TaskType Result = TaskType.BasicTriangle;
            bool isFai = true;

            if (Count == 4)
            {
                TriDis = TotDis;
                for (int i = 1; i < Count; i++)
                {
                    // Every side is tested even after one has failed, so each side's point still
                    // gets its ratio in Pp.
                    if (!IsFaiLeg(this[i], TriDis))
                    {
                        isFai = false;
                    }
                }
            }
            else if (Count == 5)
            {
                TriPnt.Name = this[1].Name;
                GetDisCrs(TriPnt, this[1].Latitude, this[1].Longitude, this[Count - 2].Latitude, this[Count - 2].Longitude);
                TriDis = TotDis - this[1].Dis - this[Count - 1].Dis + TriPnt.Dis;
                // Only the legs into points 2 and 3 lie on the triangle; the first and last legs
                // are outside it.
                for (int i = 2; i <= Count - 2; i++)
                {
                    if (!IsFaiLeg(this[i], TriDis))
                    {
                        isFai = false;
                    }
                }
                if (!IsFaiLeg(TriPnt, TriDis))
                {
                    isFai = false;
                }
            }
            else
            {
                return Result;
            }

            FAITriangle = isFai;

            if (FAITriangle)
            {
                Points = GetPoints(OptKind.Fai);
            }
            else
            {
                Points = GetPoints(OptKind.Triangle);
            }

            if (FAITriangle)
            {
                Result = TaskType.FaiTriangle;
            }

            return Result;
        }

        /// <summary>
        /// Writes the computed leg ratio back to tp.Pp so callers can read each side's share after
        /// the test.
        /// </summary>
        private bool IsFaiLeg(ITaskPoint tp, double td)
        {
            double pp = tp.Pp;
            bool result = IsFaiLeg(tp.Dis, td, out pp);
            tp.Pp = pp;
            return result;
        }

        /// <summary>
        /// pp is the leg's share of the triangle. Below FaiDist a leg needs at least Fac28 of the
        /// total; at or above FaiDist it must lie between Fac25 and Fac45. With defaults, a 150 km
        /// leg of a 500 km triangle gives 0.30 and passes, while a 380 km leg of an 800 km triangle
        /// gives 0.475 &gt; 0.45 and fails. A zero total sets pp to 0, which fails the Fac28 test
        /// with the default factors.
        /// </summary>
        private bool IsFaiLeg(double dis, double td, out double pp)
        {
            if (td != 0)
            {
                pp = dis / td;
            }
            else
            {
                pp = 0;
            }
            if (td < FaiDist)
            {
                if ((pp < Fac28)) // short distances - no max. length of tp
                {
                    return false;
                }
            }
            else
            {
                // long distances
                if ((pp < Fac25) || (pp > Fac45))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Estimates the shortest and longest route through assigned areas. Each zone gets a few
        /// candidate points on its edges and center. A layer-by-layer pass then keeps, for every
        /// candidate, the best cumulative distance from any candidate of the previous zone. MinDis
        /// and MaxDis are read from the single candidate of the last point.
        /// </summary>
        private void MinMaxDistance()
        {
            // usage of altitude is not implemented

            int i;
            int j;
            int k;
            double d = 0;
            double d1 = 0;
            double cc = 0;
            double la = 0;
            double lo = 0;
            double lstart;

            List<List<AAPoint>> pl = new List<List<AAPoint>>(Count);

            for (i = 0; i < Count; i++)
            {
                pl.Add(new List<AAPoint>());
            }

            AAPoint p0 = new AAPoint();

            // The last point contributes only its End position, so the final layer holds exactly
            // one candidate.
            p0.Longitude = this[Count - 1].CalculateLongitude(TaskPointDir.End);
            p0.Latitude = this[Count - 1].CalculateLatitude(TaskPointDir.End);

            pl[Count - 1].Add(p0);
            // Half-angles of π minus 0.5° or more count as full circles. For them the mirrored
            // edge point is skipped because it would nearly coincide with the first one, and no
            // center point is added.
            lstart = Math.PI - Globals.DegreeToRadian(0.5);
            for (i = 0; i <= Count - 2; i++)
            {
                this[i].OZ.A12 = Globals.ModCrs(this[i].OZ.A12);
                // Replaces the list created above with one of capacity defMaxPts; the capacity is
                // only an initial size, not a limit.
                pl[i] = new List<AAPoint>(defMaxPts);
                // cc comes from GetSymmetricCourse. A point on cc, or on its reverse, is added
                // when that course falls inside the sector around A12.
                cc = GetSymmetricCourse(i);
                if (!this[i].OZ.LineOnly)
                { // if not LINE, compute touchpoints
                    MinMaxDistance_AddPoint(this[i].OZ.A12 + this[i].OZ.A1, this[i].OZ.R1, la, lo, this[i], pl[i]);
                    if (this[i].OZ.A1 < lstart)
                    {
                        MinMaxDistance_AddPoint(this[i].OZ.A12 - this[i].OZ.A1, this[i].OZ.R1, la, lo, this[i], pl[i]);
                    }
                    // if direction line is within the radial cone then also
                    // check for the current task leg crossing the cone corner

                    if (Math.Abs(Globals.AngleDif(cc, this[i].OZ.A12)) <= this[i].OZ.A1)
                    {
                        MinMaxDistance_AddPoint(cc, this[i].OZ.R1, la, lo, this[i], pl[i]);
                    }
                    else if (Math.Abs(Globals.AngleDif(cc + Math.PI, this[i].OZ.A12)) <= this[i].OZ.A1)
                    {
                        MinMaxDistance_AddPoint(cc + Math.PI, this[i].OZ.R1, la, lo, this[i], pl[i]);
                    }
                    // With a positive R2, the A1 edges are repeated at that radius. Then either
                    // the A2 edges are added (when A2 > 0) or the cc point at R2, the latter using
                    // a strict < where the R1 test used <=.
                    if (this[i].OZ.R2 > 0)
                    {
                        MinMaxDistance_AddPoint(this[i].OZ.A12 + this[i].OZ.A1, this[i].OZ.R2, la, lo, this[i], pl[i]);
                        if (this[i].OZ.A1 < lstart)
                        {
                            MinMaxDistance_AddPoint(this[i].OZ.A12 - this[i].OZ.A1, this[i].OZ.R2, la, lo, this[i], pl[i]);
                        }
                        if (this[i].OZ.A2 > 0)
                        {
                            MinMaxDistance_AddPoint(this[i].OZ.A12 + this[i].OZ.A2, this[i].OZ.R2, la, lo, this[i], pl[i]);
                            if (this[i].OZ.A2 < lstart)
                            {
                                MinMaxDistance_AddPoint(this[i].OZ.A12 - this[i].OZ.A2, this[i].OZ.R2, la, lo, this[i], pl[i]);
                            }
                        }
                        else
                        {
                            if (Math.Abs(Globals.AngleDif(cc, this[i].OZ.A12)) < this[i].OZ.A1)
                            {
                                MinMaxDistance_AddPoint(cc, this[i].OZ.R2, la, lo, this[i], pl[i]);
                            }
                            else if (Math.Abs(Globals.AngleDif(cc + Math.PI, this[i].OZ.A12)) < this[i].OZ.A1)
                            {
                                MinMaxDistance_AddPoint(cc + Math.PI, this[i].OZ.R2, la, lo, this[i], pl[i]);
                            }
                        }
                    }
                }
                // The center is added for partial sectors without R2, for R2 zones with a partial
                // A2 sector, and for line zones, where it is the only candidate.
                if ((this[i].OZ.A1 < lstart) && (this[i].OZ.R2 == 0) || (this[i].OZ.R2 > 0) && (this[i].OZ.A2 > 0) && (this[i].OZ.A2 < lstart) || this[i].OZ.LineOnly)
                { // add the zone center
                    MinMaxDistance_AddPoint(0, 0, la, lo, this[i], pl[i]);
                }
            }

            // Layer 0 starts at distance 0. Later layers start dmin at Int32.MaxValue so that the
            // first comparison always replaces it, and start dmax at 0.
            for (i = 0; i < Count; i++)
            {
                for (j = 0; j < pl[i].Count; j++)
                {
                    //  start with first point
                    if (i > 0)
                    {
                        pl[i][j].dmin = Int32.MaxValue;
                    }
                    else
                    {
                        pl[i][j].dmin = 0;
                    }
                    pl[i][j].dmax = 0;
                    pl[i][j].imin = 0;
                    pl[i][j].imax = 0;
                }
            }
            for (i = 1; i < Count; i++)
            {
                for (j = 0; j < pl[i].Count; j++)
                {
                    for (k = 0; k < pl[i - 1].Count; k++)
                    {
                        // d1 extends the shortest path to candidate k and d extends the longest;
                        // imin and imax record which k won. Example: with candidates A and B both
                        // at dmin 0, a next candidate 100 km from A and 120 km from B ends with
                        // dmin 100 km via A and dmax 120 km via B.
                        Globals.DisCrs(ref d, ref cc, pl[i][j].Latitude, pl[i][j].Longitude, pl[i - 1][k].Latitude, pl[i - 1][k].Longitude);
                        d1 = d + pl[i - 1][k].dmin;
                        d += pl[i - 1][k].dmax;
                        if (d > pl[i][j].dmax)
                        {
                            pl[i][j].dmax = d;
                            pl[i][j].imax = k;
                        }
                        if (d1 < pl[i][j].dmin)
                        {
                            pl[i][j].dmin = d1;
                            pl[i][j].imin = k;
                        }
                    }
                }
            }

            // Index 0 is the only candidate of the last layer.
            MinDis = pl[Count - 1][0].dmin;
            MaxDis = pl[Count - 1][0].dmax;

            for (i = 0; i < Count; i++)
            {
                pl[i] = null;
            }

            pl = null;
        }

        /// <summary>
        /// Places a candidate at distance rr from the zone's center, on course aa + π, via
        /// Globals.DcLaLo. la and lo are passed by value, so they act as scratch and the caller's
        /// variables stay unchanged.
        /// </summary>
        private void MinMaxDistance_AddPoint(double aa, double rr, double la, double lo, ITaskPoint point, List<AAPoint> PointList)
        {
            Globals.DcLaLo(ref la, ref lo, point.Latitude, point.Longitude, rr, aa + Math.PI);

            AAPoint p = new AAPoint();

            p.Latitude = la;
            p.Longitude = lo;
            PointList.Add(p);
        }

        /// <summary>
        /// Turns the route into points under the chosen OptPts scheme, dividing meters by 1000. d
        /// is the triangle distance for five-point tasks (first and last leg replaced by the side
        /// from point 1 to point 3) and TotDis otherwise. Only the FAI and triangle kinds use d;
        /// the others use TotDis.
        /// </summary>
        private double GetPoints(OptKind AKind)
        {
            double result;
            double d = 0;
            double d1 = 0;

            if (Count == 5)
            {
                Globals.DisCrs(ref d1, ref d, this[1].Latitude, this[1].Longitude, this[Count - 2].Latitude, this[Count - 2].Longitude);
                d = TotDis - this[1].Dis - this[Count - 1].Dis + d1;
            }
            else
            {
                d = TotDis;
            }

            switch (OptPts)
            {
                case OptPtsType.DMSt:
                    if (AKind == OptKind.Fai)
                    {
                        result = d * DmstDFaiFac;
                    }
                    else
                    {
                        result = TotDis * DmstDeclFac;
                    }
                    break;

                // AKind is ignored here. Legs 1 to 4 are weighted by OlcFac1, leg 5 by OlcFac2 and
                // leg 6 by OlcFac3, and later legs add nothing. With defaults, legs of 100, 100,
                // 100, 100, 50 and 50 km give 400 + 40 + 30 = 470 points.
                case OptPtsType.OLC2003:
                    result = 0;
                    for (int i = 1; i < Count; i++)
                    {
                        switch (i)
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                                result += this[i].Dis * OlcFac1;
                                break;

                            case 5:
                                result += this[i].Dis * OlcFac2;
                                break;

                            case 6:
                                result += this[i].Dis * OlcFac3;
                                break;
                        }
                    }
                    break;

                // Example: a 300 km FAI triangle gives 300000 * 2 / 1000 = 600 points.
                case OptPtsType.OLCHGPG:
                    switch (AKind)
                    {
                        case OptKind.Triangle:
                            result = d * OlcTriFac;
                            break;

                        case OptKind.Fai:
                            result = d * OlcFaiFac;
                            break;

                        default:
                            result = TotDis * OlcFreeFac;
                            break;
                    }
                    break;

                default:
                    // Any other scheme, including the default None, returns -1 / 1000 = -0.001.
                    result = -1;
                    break;
            }
            return result / 1000;
        }
    }
}

/*
 * Scores a flight against a task: it finds the runs of fixes where the flight reached each task
 * point's observation zone, turns them into candidate sequences of zone visits, and keeps the
 * sequence with the best scored distance as a list of statistic points in Stat. Load(IFlightCU)
 * fills default unit ranges, builds geometry and zone schemes, and then calls Calculate. Calculate
 * resets the per-fix distance and speed on task, scores the soaring window through CalculateRange
 * (once per alternative start when multi-start is on), and then derives altitude, wind and a
 * smoothed speed-on-task series from the result. CalculateRange hands each candidate sequence to
 * one of three scorers chosen by IsRandomOrder and IsWpDist. The scorers share Stat and its
 * TotalDistanceFlown, and each replaces Stat only when its candidate beats the stored total, so
 * the best candidate across all calls remains.
 */
using System;
using System.Collections.Generic;

namespace SeeYouStructure
{

    public class TaskCU : TaskLX, ITaskCU
    {

        /// <summary>
        /// Lower and upper bounds for fix quantities, read from UnitSettings; when both are still
        /// null, Load creates them from the flight's fix type. Their SoT values also become the
        /// flight's speed-on-task range in Calculate unless SoTAutoRange is set.
        /// </summary>
        private IFixCU MinUnit;
        private IFixCU MaxUnit;

        /// <summary>
        /// When true, Calculate keeps the speed-on-task range measured from the flight and ignores
        /// the SoT bounds of MinUnit and MaxUnit.
        /// </summary>
        private bool SoTAutoRange;

        /// <summary>
        /// Upper limit on the weight given to the previous smoothed speed when Calculate filters
        /// speed on task; it is compared with UtcTime differences, so it is in the same time unit.
        /// </summary>
        private int DotFilter;
        /// <summary>
        /// Statistics thresholds read from StatisticsSettings, defaulting to 45 and 200.
        /// </summary>
        private int StatMinCirc;
        private int StatMinDist;

        /// <summary>
        /// When false, a start (or finish) is measured from the task point's computed Mid position
        /// instead of from the actual fix.
        /// </summary>
        private bool UseFixForStart;
        private bool UseFixForFinish;

        /// <summary>
        /// When true, InterpolateFix estimates the start (or finish) crossing between two
        /// neighbouring fixes instead of using the fix itself.
        /// </summary>
        private bool InterpolateStartTime;
        private bool InterpolateFinishTime;

        //---------------------------------------------------------- implements ISettingsClient
        public new void ReloadSettings(ISettings sender)
        {
            // Settings are routed by the runtime type name of the sender, so each settings group
            // updates only its own fields, and each Member call receives the field's current value
            // along with the key. Because the method is declared with new, a call made through a
            // base-class reference runs only the base version.
            switch (sender.GetType().Name)
            {
                case "UnitSettings":
                    MinUnit = (IFixCU)sender.Member("MinUnit", MinUnit);
                    MaxUnit = (IFixCU)sender.Member("MaxUnit", MaxUnit);
                    SoTAutoRange = (bool)sender.Member("SoTAutoRange", SoTAutoRange);
                    break;
                case "StatisticsSettings":
                    DotFilter = (int)sender.Member("DotFilter", DotFilter);
                    StatMinCirc = (int)sender.Member("StatMinCirc", StatMinCirc);
                    StatMinDist = (int)sender.Member("StatMinDist", StatMinDist);
                    break;
                case "TaskSettings":
                    // Task settings reach the base class first, so the shared task options are
                    // refreshed before the start and finish flags of this class are read.
                    base.ReloadSettings(sender);

                    UseFixForStart = (bool)sender.Member("UseFixForStart", UseFixForStart);
                    UseFixForFinish = (bool)sender.Member("UseFixForFinish", UseFixForFinish);

                    InterpolateStartTime = (bool)sender.Member("InterpolateStartTime", InterpolateStartTime);
                    InterpolateFinishTime = (bool)sender.Member("InterpolateFinishTime", InterpolateFinishTime);
                    break;
                // Any other settings group goes to the base class unchanged.
                default:
                    base.ReloadSettings(sender);
                    break;
            }
        }

        /// <summary>
        /// Declared with new, so this replaces the base method only for calls made through a TaskCU
        /// reference. MinUnit and MaxUnit are not reset here; Load supplies them only while both
        /// are still null.
        /// </summary>
        public new void SetDefaultSettings()
        {
            base.SetDefaultSettings();

            DotFilter = 1800;
            StatMinCirc = 45;
            StatMinDist = 200;
            UseFixForStart = false;
            UseFixForFinish = false;
            InterpolateStartTime = true;
            InterpolateFinishTime = true;
        }

        //---------------------------------------------------------- TaskCU.Stat
        public List<IStatPoint> Stat { get; set; }

        //---------------------------------------------------------- TaskCU.Constructors
        public TaskCU()
        {
            // Defaults are set at construction, so a task can be scored before any settings
            // reload.
            SetDefaultSettings();
        }

        //---------------------------------------------------------- TaskCU.Load
        public override void Load()
        {
            // This overload throws on every call. Scoring needs the flight's fixes, so callers
            // must use Load(IFlightCU).
            throw new Exception("Class 'TaskCU' cannot call method 'Load()': IFlightCU parameter needed");
        }

        public void Load(IFlightCU flight)
        {
            // A task with no points returns at once, leaving Stat, the unit ranges and the
            // flight's fixes untouched.
            if (this.Count <= 0)
            {
                return;
            }

            //---------- set default altitude and speed ranges, if none were loaded from UnitSettings

            if (MinUnit == null && MaxUnit == null)
            {
                // The bounds are created from the flight's own fix factory, so they have the same
                // fields as the flight's fixes.
                MinUnit = flight.NewFix() as IFixCU;
                MaxUnit = flight.NewFix() as IFixCU;

                // The default ranges are: altitude and GA 0 to 4000, VAR and NET -5 to 5, GSP, TAS
                // and SoT 0 to 250 km/h, FXA 0 to 100 and ENL 0 to 1000.
                MinUnit.Altitude = 0;
                MinUnit.GA = 0;
                MinUnit.VAR = -5;
                MinUnit.NET = -5;
                MinUnit.GSP = 0;
                MinUnit.TAS = 0;
                MinUnit.FXA = 0;
                MinUnit.ENL = 0;
                MinUnit.SoT = 0;

                MaxUnit.Altitude = 4000;
                MaxUnit.GA = 4000;
                MaxUnit.VAR = 5;
                MaxUnit.NET = 5;
                // 250 * 1000 / 3600 converts 250 km/h into distance per second, about 69.44.
                MaxUnit.GSP = 250 * 1000.0 / 3600.0;
                MaxUnit.TAS = 250 * 1000.0 / 3600.0;
                MaxUnit.SoT = 250 * 1000.0 / 3600.0;
                MaxUnit.FXA = 100;
                MaxUnit.ENL = 1000;
            }

            //----------

            this.Geometry();

            // Zone schemes are applied only when at least one point's zone still has Unknown
            // style; a task whose zones are all known keeps them.
            if (this.NeedZones() == true)
            {
                this.AssignZones();
            }

            //---------- forward TaskPoint data and calculate results

            this.Calculate(flight);
        }

        /// <summary>
        /// Returns true at the first point whose observation zone style is Unknown. It returns
        /// false when every zone is known, and also for an empty task.
        /// </summary>
        private bool NeedZones()
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].OZ.Style == ObservationZoneStyle.Unknown)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls CopyScheme on every point, including points whose zone was already known. The
        /// scheme is chosen by role: 0 for a start, 2 for a finish and 1 for every other point.
        /// </summary>
        private void AssignZones()
        {
            for (int i = 0; i < this.Count; i++)
            {
                int idx;

                switch (this[i].Style)
                {
                    case TaskPointStyle.Start: idx = 0; break;
                    case TaskPointStyle.Finish: idx = 2; break;
                    default: idx = 1; break;
                }

                this[i].OZ.CopyScheme(idx);
            }
        }

        /// <summary>
        /// Default entry point; it also rebuilds each fix's distance and speed on task.
        /// </summary>
        public void Calculate(IFlightCU flight)
        {
            this.Calculate(flight, true);
        }

        /// <summary>
        /// Runs one full scoring pass. It resets Photo and Stat, optionally clears DoT and SoT on
        /// every fix, and scores the soaring window. It then fills altitude and wind for each stat
        /// point and, when DoDot is set and a route was found, recomputes distance and speed on
        /// task for the fixes.
        /// </summary>
        public void Calculate(IFlightCU flight, bool DoDot)
        {
            int HeadInd, TailInd;

            int IndRangeFrom, IndRangeTo;

            ITaskPoint BackupStart;

            //----------

            int i, j;
            int IndSoT;
            // SoT and MaxSoT are reused later as scratch variables: first as sums of wind
            // components, then as a DisCrs course output, then as speeds and weights.
            double SoT = Globals.NODATA, MaxSoT;
            double Alt;

            //----------

            double Dist = -32768;
            // Dist and Diff are scratch variables; each branch that reads them assigns them first.
            double Diff = -32768;

            // Stat is created lazily as a StatList, the concrete type the scorers cast to when
            // they use TotalDistanceFlown and CalcSpeed.
            if (this.Stat == null)
            {
                this.Stat = new StatList();
            }

            // -100 lies outside any valid latitude, in degrees or radians. The scorers overwrite
            // these coordinates only when they record an end point for an unfinished route.
            this.Photo.Latitude = -100;
            this.Photo.Longitude = -100;

            // Stat is emptied so that points from an earlier pass are not mixed into this one.
            this.Stat.Clear();

            //----------
            //----------
            if (DoDot)
            {
                // With DoDot, every fix starts at zero distance and speed on task. Fixes before
                // the first stat point therefore stay at zero after the recomputation below.
                for (i = 0; i < flight.Fixes.Count; i++)
                {
                    (flight.Fixes[i] as IFixCU).DoT = 0;
                    (flight.Fixes[i] as IFixCU).SoT = 0;
                }

                // These extremes are provisional; they are set to zero and recomputed later when a
                // route was found.
                flight.MaxFix.SoT = this.MaxUnit.SoT;
                flight.MinFix.SoT = this.MinUnit.SoT;
                flight.MaxFix.DoT = this.MaxUnit.DoT;
                flight.MinFix.DoT = this.MinUnit.DoT;
            }

            //----------
            //----------

            IndRangeFrom = flight.SoaringBegin;

            // A nonzero NoStartBeforeTime moves the search start to the fix nearest that time, but
            // never before SoaringBegin. For example, if soaring begins at fix 120 and the nearest
            // fix is 300, the window starts at 300; if the nearest fix is 80, it stays at 120.
            if (this.NoStartBeforeTime != 0)
            {
                IndRangeFrom = Math.Max(
                    flight.FindNearestTime(this.NoStartBeforeTime, FixMode.None),
                    flight.SoaringBegin
                );
            }

            IndRangeTo = flight.SoaringEnd;

            // Multi-start puts each alternative start into slot 0 in turn, and every
            // CalculateRange call competes for the best Stat. The configured start is restored
            // afterwards.
            if (this.MultiStart == true && this.Starts.Count > 0)
            {
                BackupStart = this[0];

                for (i = 0; i < this.Starts.Count; i++)
                {
                    this[0] = this.Starts[i];
                    // Each alternative start takes the zone of the configured start, so only its
                    // position differs between attempts.
                    this[0].OZ.CopyZone(BackupStart.OZ);
                    this.CalculateRange(flight, IndRangeFrom, IndRangeTo);
                }

                // The configured start is put back, and it then takes the values of the start that
                // produced the winning route through Assign. Geometry is rebuilt afterwards,
                // because leg distances depend on the first point.
                this[0] = BackupStart;

                if (this.Stat.Count > 0)
                {
                    this[0].Assign(this.Stat[0].taskpoint);
                }

                //----------

                this.Geometry();
            }
            else
            {
                this.CalculateRange(flight, IndRangeFrom, IndRangeTo);
            }

            //----------

            for (i = 0; i < this.Stat.Count; i++)
            {
                // Alt starts as NODATA. When Extensions.HasValue reports no value, the landing
                // altitude is used, and the result is written to the stat point's task point.
                Alt = Globals.NODATA;

                //----------

                if (Extensions.HasValue(Alt) == false)
                {
                    Alt = flight.Landing.Altitude;
                }

                this.Stat[i].taskpoint.Altitude = Alt;
            }

            //---------- Windrichtung berechnen

            for (i = 1; i < this.Stat.Count; i++)
            {
                // For each leg, this averages the fixes' WX and WY between consecutive stat points
                // (both end fixes included), with SoT and MaxSoT holding the sums of X and Y.
                SoT = 0;
                MaxSoT = 0;

                IndSoT = 0;

                for (j = this.Stat[i - 1].FixInd; j <= this.Stat[i].FixInd; j++)
                {
                    // A fix that lacks either component is skipped, and IndSoT counts only the
                    // fixes that were used.
                    if (Extensions.HasValue((flight.Fixes[j] as IFixCU).WX) == true &&
                        Extensions.HasValue((flight.Fixes[j] as IFixCU).WY) == true)
                    {
                        SoT += (flight.Fixes[j] as IFixCU).WX;
                        MaxSoT += (flight.Fixes[j] as IFixCU).WY;

                        IndSoT++;
                    }
                }

                // A leg with no wind data keeps its previous WindDirection and WindSpeed. The
                // direction is Atan2(mean WX, mean WY), and the speed is the vector length; for
                // example, means of 3 and 4 give a speed of 5.
                if (IndSoT > 0)
                {
                    SoT /= IndSoT;
                    MaxSoT /= IndSoT;

                    this.Stat[i].WindDirection = Math.Atan2(SoT, MaxSoT);
                    this.Stat[i].WindSpeed = Math.Sqrt(SoT * SoT + MaxSoT * MaxSoT);
                }
            }

            //----------
            //----------

            if (DoDot && this.Stat.Count > 0)
            {
                // The extremes are cleared so that the maximum found below comes from this route
                // only.
                flight.MaxFix.SoT = 0;
                flight.MinFix.SoT = 0;
                flight.MaxFix.DoT = 0;
                flight.MinFix.DoT = 0;

                // Distance on task: for leg i, each fix from the previous stat point to this one
                // gets the length of all earlier legs, plus leg i's length, minus the fix's
                // straight distance to the leg's end point. Example: earlier legs 50000, leg 30000
                // and a fix 10000 from the end give 70000.
                Dist = 0;

                TailInd = -1;

                for (i = 1; i < this.Stat.Count; i++)
                {
                    for (j = this.Stat[i - 1].FixInd; j <= this.Stat[i].FixInd; j++)
                    {
                        // DisCrs writes a course into SoT, which is not read afterwards; only the
                        // distance in Diff is used.
                        Globals.DisCrs(
                            ref Diff,
                            ref SoT,
                            flight.Fixes[j].Latitude,
                            flight.Fixes[j].Longitude,
                            this.Stat[i].Latitude,
                            this.Stat[i].Longitude
                        );

                        (flight.Fixes[j] as IFixCU).DoT = this.Stat[i].Distance - Diff + Dist;

                        // A fix shared by two legs is visited twice and keeps the later leg's
                        // value. TailInd ends as the last fix on the route.
                        TailInd = j;
                    }

                    Dist += this.Stat[i].Distance;
                }

                // Fixes after the route's end keep its final distance on task, so the series does
                // not drop back to zero after the last stat point.
                if (TailInd >= 0)
                {
                    var TailFix = flight.Fixes[TailInd] as IFixCU;
                    for (i = TailInd + 1; i < flight.Fixes.Count; i++)
                    {
                        (flight.Fixes[i] as IFixCU).DoT = TailFix.DoT;
                    }
                }

                //----------

                HeadInd = Math.Max(1, this.Stat[0].FixInd + 1);

                // Smoothing starts at the fix after the first stat point, but never before index
                // 1, so a previous fix always exists. Dist holds the previous fix's DoT, and
                // TailInd is reused to hold the UTC time of the first smoothed fix.
                Dist = (flight.Fixes[HeadInd - 1] as IFixCU).DoT;
                TailInd = flight.Fixes[HeadInd].UtcTime;

                Diff = 0;

                // Each fix's SoT is a weighted mean. The previous smoothed SoT is weighted by the
                // time elapsed since the first smoothed fix (at most DotFilter), and the speed
                // over the last step is weighted by the step's duration. Example: elapsed 600,
                // step 4, previous 30, step speed 40 give (18000 + 160) / 604 ≈ 30.07. The first
                // fix has zero elapsed time, so it takes the raw step speed.
                for (i = HeadInd; i <= this.Stat[this.Stat.Count - 1].FixInd; i++)
                {
                    IFixCU FirstFix = flight.Fixes[i] as IFixCU;
                    IFixCU SecondFix = flight.Fixes[i - 1] as IFixCU;

                    double SecondTime = FirstFix.UtcTime - SecondFix.UtcTime;
                    double SecondDis = FirstFix.DoT - Dist;

                    Dist = FirstFix.DoT;

                    // A step with zero or negative duration counts as zero speed instead of
                    // dividing by zero.
                    if (SecondTime > 0)
                    {
                        SoT = SecondDis / SecondTime;
                    }
                    else
                    {
                        SoT = 0;
                    }

                    MaxSoT = Math.Min(this.DotFilter, FirstFix.UtcTime - TailInd);

                    FirstFix.SoT =
                        (SecondFix.SoT * MaxSoT + SoT * SecondTime) /
                        (SecondTime + MaxSoT);

                    // Diff holds the highest smoothed speed and becomes the flight's upper SoT
                    // bound.
                    Diff = Math.Max(FirstFix.SoT, Diff);
                }

                flight.MaxFix.SoT = Math.Max(Diff, flight.MaxFix.SoT);
                flight.MinFix.SoT = 0;

                // A configured SoT range whose maximum is above its minimum replaces the measured
                // range, unless SoTAutoRange is set.
                if (this.MaxUnit.SoT > this.MinUnit.SoT && this.SoTAutoRange == false)
                {
                    flight.MaxFix.SoT = this.MaxUnit.SoT;
                    flight.MinFix.SoT = this.MinUnit.SoT;
                }
            }
        }

        //---------- Hauptschleife
        private void CalculateRange(IFlightCU flight, int si, int ei)
        {
            // Scans fixes si to ei and records, for each task point, runs of fixes inside its zone
            // and near-misses within NearDis and NearAlt. It then prunes and orders these entries,
            // builds candidate sequences in a ZoneTable and scores each one. Geometry is
            // recomputed first because multi-start may have just replaced point 0.
            this.Geometry();

            bool IsRightDir;

            int i, j, p, FirstPos;

            double OzDis;
            double MaxZoneDis;
            double Lat, Lon, MisAlt;

            // The table is sized for the larger of the point count and MaxPts.
            var ZoneTable = new ZoneTable(Math.Max(this.Count, this.MaxPts), this);
            var ZoneList = ZoneTable.List;

            // Near-misses are tracked only when at least one tolerance is positive.
            bool NearFold = (this.NearDis > 0 || this.NearAlt > 0);

            for (i = 0; i < this.Count; i++)
            {
                Zone ZoneItem = null;

                // MaxZoneDis holds the smallest near-miss distance found so far in the current
                // run; it only ever decreases.
                MaxZoneDis = 0;

                for (j = si; j <= ei; j++)
                {
                    Lat = flight.Fixes[j].Latitude;
                    Lon = flight.Fixes[j].Longitude;

                    MisAlt = 0;

                    double Dis;

                    // A line is tested on the segment to a neighbouring fix. A start looks at the
                    // next fix (clamped to ei) and every other point at the previous fix (clamped
                    // to si), so a start line counts at the fix before the crossing and other
                    // lines at the fix after it.
                    if (this[i].OZ.LineOnly == true)
                    {
                        if (this[i].Style == TaskPointStyle.Start)
                        {
                            Dis = this.CheckLine(flight.Fixes[j], flight.Fixes[Math.Min(ei, j + 1)], this[i], ref MisAlt);
                        }
                        else
                        {
                            Dis = this.CheckLine(flight.Fixes[j], flight.Fixes[Math.Max(si, j - 1)], this[i], ref MisAlt);
                        }
                    }
                    else
                    {
                        Dis = this.CheckZone(flight.Fixes[j], this[i], ref MisAlt);
                    }

                    // A non-negative result means the fix is inside. The first inside fix opens a
                    // Zone. A run that began as a near-miss becomes a real entry and restarts at
                    // this fix.
                    if (Dis >= 0)
                    {
                        if (ZoneItem == null)
                        {
                            ZoneItem = new Zone();
                            ZoneItem.InInd = j;
                            ZoneItem.OutInd = j;
                            ZoneItem.Ind = i;
                            ZoneItem.Style = this[i].Style;
                            ZoneItem.IsNear = false;

                            ZoneList.Add(ZoneItem);
                        }
                        else if (ZoneItem.IsNear == true)
                        {
                            ZoneItem.IsNear = false;
                            ZoneItem.InInd = j;
                            ZoneItem.OutInd = j;
                        }

                        // Runs of points other than the finish extend OutInd to the latest inside
                        // fix. A finish run keeps its first fix as OutInd, so only its first hit
                        // is used.
                        if (this[ZoneItem.Ind].Style != TaskPointStyle.Finish)
                        {
                            ZoneItem.OutInd = j;
                        }

                        // Without StartOnEntry, the start's InInd follows the latest inside fix,
                        // so the start is taken on leaving the zone. Example: inside fixes 100 to
                        // 120 give InInd 120, or 100 with StartOnEntry.
                        if (this[ZoneItem.Ind].Style == TaskPointStyle.Start && StartOnEntry == false)
                        {
                            ZoneItem.InInd = j;
                        }
                    }
                    else if (NearFold == true && this[i].Style != TaskPointStyle.Finish)
                    {
                        // calculate misdis with the given settings:

                        if (MisAlt == 0)
                        {
                            // The fix is outside for geometric reasons (MisAlt is still zero). The
                            // miss is the shortest distance to the zone boundary, and the altitude
                            // excess is measured against MaxAlt, where a MaxAlt of zero means
                            // there is no ceiling.
                            OzDis = this.MinOzDis(Lon, Lat, this[i], true);

                            MisAlt = flight.Fixes[j].Altitude - this[i].OZ.MaxAlt;

                            if (MisAlt < 0 || this[i].OZ.MaxAlt == 0)
                            {
                                MisAlt = 0;
                            }
                        }
                        else
                        {
                            // The fix was geometrically inside but too high. The check negated its
                            // result and set MisAlt, so the negated value is used as the miss
                            // distance.
                            OzDis = -Dis;
                        }

                        // Within both tolerances, a new near-miss run is opened, or an existing
                        // near-miss run moves to this fix if it is at least as close. A near-miss
                        // that follows real inside fixes closes that run instead.
                        if (OzDis <= this.NearDis && MisAlt <= this.NearAlt)
                        {
                            if (ZoneItem == null)
                            {
                                ZoneItem = new Zone();
                                ZoneItem.InInd = j;
                                ZoneItem.OutInd = j;
                                ZoneItem.Ind = i;
                                ZoneItem.Style = this[i].Style;
                                ZoneItem.IsNear = true;

                                ZoneList.Add(ZoneItem);

                                MaxZoneDis = OzDis;
                            }
                            else if (ZoneItem.IsNear == true)
                            {
                                if (OzDis <= MaxZoneDis)
                                {
                                    ZoneItem.InInd = j;
                                    ZoneItem.OutInd = j;

                                    MaxZoneDis = OzDis;
                                }
                            }
                            else
                            {
                                ZoneItem = null;
                            }
                        }
                        else
                        {
                            // Leaving the tolerances, or any outside fix when near-misses are off
                            // or the point is a finish, ends the current run, so the next hit
                            // opens a new entry.
                            ZoneItem = null;
                        }
                    }
                    else
                    {
                        ZoneItem = null;
                    }
                }
            }

            //----------

            // sorting according to OutInd, InInd and Ind - critical step
            ZoneList.Sort((Item1, Item2) => (2 * Math.Sign(Item1.OutInd - Item2.OutInd) + 2 * Math.Sign(Item1.InInd - Item2.InInd) + Math.Sign(Item1.Ind - Item2.Ind)));

            //---------- Wenden die einmal geflogen wurden
            for (i = 0; i < ZoneList.Count; i++)
            {
                // The sort orders entries by the sum of the signs of the OutInd and InInd
                // differences (weight 2 each) plus the sign of the point index difference (weight
                // 1). For each real entry, near-misses of the same point are marked -2, forward
                // until the next point's entry and backward until the previous point's entry; in
                // random order only the directly adjacent ones are marked.
                if (ZoneList[i].IsNear == false)
                {
                    for (j = i + 1; j < ZoneList.Count; j++)
                    {
                        if (ZoneList[j].IsNear == true && ZoneList[j].Ind == ZoneList[i].Ind)
                        {
                            ZoneList[j].Ind = -2;
                        }
                        else if (this.IsRandomOrder == true || ZoneList[j].Ind == ZoneList[i].Ind + 1)
                        {
                            break;
                        }
                    }

                    for (j = i - 1; j >= 0; j--)
                    {
                        if (ZoneList[j].IsNear == true && ZoneList[j].Ind == ZoneList[i].Ind)
                        {
                            ZoneList[j].Ind = -2;
                        }
                        else if (this.IsRandomOrder == true || ZoneList[j].Ind == ZoneList[i].Ind - 1)
                        {
                            break;
                        }
                    }
                }
            }
            // remove -2

            for (i = ZoneList.Count - 1; i >= 0; i--)
            {
                // Removal runs backwards, so RemoveAt does not shift entries that are still to be
                // checked.
                if (ZoneList[i].Ind < 0)
                {
                    ZoneList.RemoveAt(i);
                }
            }

            //---------- Ziele die überflogen wurden
            IsRightDir = false;

            // Scanning backwards, IsRightDir becomes true once an entry of point 1 is seen later
            // in time (in random order, any point other than the start). After that, every
            // near-miss start before a real start entry is dropped, and i is decremented for each
            // removal so it keeps pointing at the same entry.
            for (i = ZoneList.Count - 1; i >= 0; i--)
            {
                if (ZoneList[i].Ind == 1 || (this.IsRandomOrder == true && ZoneList[i].Ind != 0))
                {
                    IsRightDir = true;
                }

                if (ZoneList[i].Ind == 0 && ZoneList[i].IsNear == false && IsRightDir == true)
                {
                    for (j = i - 1; j >= 0; j--)
                    {
                        if (ZoneList[j].Ind == 0 && ZoneList[j].IsNear == true)
                        {
                            ZoneList.RemoveAt(j);
                            i--;
                        }
                    }
                }
            }

            //---------- other Take-offs
            FirstPos = -1;

            // Entries before the first start entry are discarded, so every sequence begins at a
            // start. If there is no start entry, FirstPos stays -1 and nothing is removed.
            for (i = 0; i < ZoneList.Count; i++)
            {
                if (ZoneList[i].Ind == 0)
                {
                    FirstPos = i;

                    break;
                }
            }

            for (i = FirstPos - 1; i >= 0; i--)
            {
                ZoneList.RemoveAt(i);
            }

            //---------- remove 2nd waypoint hit
            if (this.IsRandomOrder == true || this.IsWpDist == true)
            {
                // In random order or waypoint-distance mode, consecutive entries of the same
                // non-start point collapse to the first one, while repeated starts remain.
                // Example: points 0,0,2,2,3 become 0,0,2,3.
                if (ZoneList.Count > 0)
                {
                    // start at 1 to avoid removing the start even when multiple crossings occur
                    i = 1;
                    p = ZoneList[0].Ind;

                    while (i < ZoneList.Count)
                    {
                        if (ZoneList[i].Ind == p && p > 0)
                        {
                            ZoneList.RemoveAt(i);
                        }
                        else
                        {
                            p = ZoneList[i].Ind;
                            ++i;
                        }
                    }
                }
            }

            //----------
            //----------

            ZoneTable.Cancel = false;

            // Random order builds sequences under the MaxPts, BeforePts and AfterPts limits.
            if (this.IsRandomOrder == true)
            {

                ZoneTable.mPt = this.MaxPts;
                ZoneTable.bPt = this.BeforePts;
                ZoneTable.lPt = this.Count - this.AfterPts;
                ZoneTable.aPt = this.MaxPts - this.AfterPts;
                ZoneTable.MakeRandom(0, 0, 0);
            }
            else
            {
                // Entries are ordered by point index, with InInd breaking ties. The point
                // difference is weighted by 1,000,000, so fix indices decide only within the same
                // point.
                ZoneList.Sort((Item1, Item2) => (Item1.InInd - Item2.InInd + 1000000 * (Item1.Ind - Item2.Ind)));

                ZoneTable.MakeNormal(0, 0, 0);
            }

            // The table's last list is deleted and null entries are removed before the sequences
            // are trimmed.
            ZoneTable.Delete(ZoneTable.ListCnt - 1);
            ZoneTable.RemoveNull();

            //----------

            p = -1;

            // Each sequence is cut at its first entry past the time limit that GetLastInd gives
            // for the sequence's first entry. The limit is recomputed only when that first InInd
            // differs from the previous sequence's; p starts at -1, so the first sequence always
            // computes it.
            FirstPos = flight.Landing.Index;

            for (i = 0; i < ZoneTable.Table.Count; i++)
            {
                if (p != ZoneTable.Table[i][0].InInd)
                {
                    FirstPos = this.GetLastInd(flight, ZoneTable.Table[i][0].InInd);
                    p = ZoneTable.Table[i][0].InInd;
                }

                for (j = 0; j < ZoneTable.Table[i].Count; j++)
                {
                    // Everything from the first late entry onwards is removed, because later
                    // entries are in InInd order as well.
                    if (ZoneTable.Table[i][j].InInd > FirstPos)
                    {
                        ZoneTable.Table[i].RemoveRange(j, ZoneTable.Table[i].Count - j);

                        break;
                    }
                }
            }

            //----------

            if (this.IsRandomOrder == true)
            {
                // With AfterPts, each sequence is scanned from its end for the last AfterPts task
                // points in task order. Once they are found, anything after them is cut, and
                // earlier entries of those trailing points are removed. Example: Count 6, AfterPts
                // 2 and points 0,2,4,1,4,5,3 give 0,2,1,4,5. If the full run is never found, every
                // trailing-point entry is removed.
                if (this.AfterPts > 0)
                {
                    i = ZoneTable.Table.Count - 1;

                    for (; i >= 0; i--)
                    {
                        j = this.Count - 1;
                        p = ZoneTable.Table[i].Count - 1;

                        for (int k = p; k >= 0; k--)
                        {
                            if (this[ZoneTable.Table[i][k].Ind] == this[j])
                            {
                                --j;
                            }
                            else
                            {
                                j = this.Count - 1;
                            }

                            if (j < this.Count - this.AfterPts)
                            {
                                ZoneTable.Table[i].RemoveRange(k + this.AfterPts, ZoneTable.Table[i].Count - k - this.AfterPts);
                                p = k - 1;
                                break;
                            }
                        }

                        // Shifting the later entries left and dropping the last slot removes entry
                        // k; scanning downwards keeps the positions still to be visited valid.
                        for (int k = p; k >= 0; k--)
                        {
                            if (ZoneTable.Table[i][k].Ind >= this.Count - this.AfterPts)
                            {
                                for (j = k; j < ZoneTable.Table[i].Count - 1; j++)
                                {
                                    ZoneTable.Table[i][j] = ZoneTable.Table[i][j + 1];
                                }
                                ZoneTable.Table[i].RemoveAt(ZoneTable.Table[i].Count - 1);
                            }
                        }
                    }
                }

                //----------
                p = ZoneTable.Table.Count;
                for (i = 0; i < p; i++)
                {
                    this.CalculateRandomDistance(flight, ZoneTable.Table[i]);
                }

                // Random order is scored here and returns; the Compress step of the other modes
                // does not apply to it.
                return;
            }

            if (this.IsWpDist == true)
            {
                // Compress is applied to the sequences before scoring. Each sequence then competes
                // for Stat through TotalDistanceFlown.
                ZoneTable.Compress();

                p = ZoneTable.Table.Count;
                for (i = 0; i < p; i++)
                {
                    this.CalculateWaypointDistance(flight, ZoneTable.Table[i]);
                }
            }
            else
            {
                ZoneTable.Compress();

                p = ZoneTable.Table.Count;
                for (i = 0; i < p; i++)
                {
                    this.CalculateFixDistance(flight, ZoneTable.Table[i]);
                }
            }
        }

        //---------------------------------------------------------- TaskCU.CalculateFixDistance
        private void CalculateFixDistance(IFlightCU flight, List<Zone> ZoneList)
        {
            // A dynamic programme over fixes. Dis[i][j] is the longest route that ends at fix j of
            // entry i and comes from the best fix m of entry i-1 with m no later than j; Ind[i][j]
            // stores that m for backtracking. An unfinished route may then be extended to a free
            // end fix up to LastIndex, and the result replaces Stat only if it beats the stored
            // total.
            int i, j, m;
            int MaxIndex, TestIndex, LastIndex;
            int PrevPoint, NextPoint;
            double MaxLength;
            int BestPrevInd;

            double Lat, Lon;
            double MisLat, MisLon;

            double Length = Globals.NODATA;
            double OzDis = Globals.NODATA;
            double LegDis = Globals.NODATA;
            double DummyDir = Globals.NODATA;

            int s, e, StepSize;

            var TestFix = flight.NewFix();

            double[][] Dis;
            int[][] Ind;

            IStatPoint StatPoint;

            // ----------
            Dis = new double[ZoneList.Count][];
            // Each entry gets arrays the length of the whole flight, so memory grows with entries
            // times fixes. Only the indices inside an entry's range are filled; the rest stay
            // zero.
            Ind = new int[ZoneList.Count][];

            for (i = 0; i < ZoneList.Count; i++)
            {
                Dis[i] = new double[flight.Fixes.Count];
                Ind[i] = new int[flight.Fixes.Count];
            }

            // LastIndex limits any extension to TaskTime after the first entry's InInd, or to
            // SoaringEnd.
            LastIndex = this.GetLastInd(flight, ZoneList[0].InInd);

            for (i = 1; i < ZoneList.Count; i++)
            {
                for (j = ZoneList[i].InInd; j <= ZoneList[i].OutInd; j++)
                {
                    // BestPrevInd stays at the previous entry's InInd when no candidate gives a
                    // positive length.
                    BestPrevInd = ZoneList[i - 1].InInd;

                    MaxLength = 0;

                    Lat = flight.Fixes[j].Latitude;
                    Lon = flight.Fixes[j].Longitude;

                    if (this[ZoneList[i].Ind].Style == TaskPointStyle.Finish && this.UseFixForFinish == false)
                    {
                        Lat = this[ZoneList[i].Ind].CalculateLatitude(TaskPointDir.Mid);
                        Lon = this[ZoneList[i].Ind].CalculateLongitude(TaskPointDir.Mid);
                    }

                    // Candidates m cover the previous entry but never pass j, which keeps the
                    // route moving forward in time. Example: previous entry 100 to 140 with j at
                    // 120 gives m from 100 to 120.
                    for (m = ZoneList[i - 1].InInd; m <= Math.Min(ZoneList[i - 1].OutInd, j); m++)
                    {
                        MisLat = flight.Fixes[m].Latitude;
                        MisLon = flight.Fixes[m].Longitude;

                        if (this[ZoneList[i - 1].Ind].Style == TaskPointStyle.Start && this.UseFixForStart == false)
                        {
                            MisLat = this[ZoneList[i - 1].Ind].CalculateLatitude(TaskPointDir.Mid);
                            MisLon = this[ZoneList[i - 1].Ind].CalculateLongitude(TaskPointDir.Mid);
                        }

                        Globals.DisCrs(
                            ref Length, ref DummyDir,
                            MisLat, MisLon,
                            Lat, Lon
                        );

                        // The first entry's Dis row stays zero, so first-leg lengths are pure
                        // distances. Because only strictly longer lengths are taken, ties keep the
                        // earlier m.
                        Length += Dis[i - 1][m];

                        if (Length > MaxLength)
                        {
                            MaxLength = Length;
                            BestPrevInd = m;
                        }
                    }

                    Ind[i][j] = BestPrevInd;
                    Dis[i][j] = MaxLength;
                }
            }

            // Default result: the route ends at the last entry's InInd with no end fix (TestIndex
            // -1).
            TestIndex = -1;
            MaxIndex = ZoneList[ZoneList.Count - 1].InInd;
            MaxLength = Dis[ZoneList.Count - 1][MaxIndex];

            // For a finished route, zeroing TotalDistanceFlown lets this route win the comparison
            // below, and zeroing MaxLength makes it lose. It wins when its average speed beats the
            // stored result's first-point speed, or when the stored result did not finish.
            if (this[ZoneList[ZoneList.Count - 1].Ind].Style == TaskPointStyle.Finish)
            {
                if (this.Stat.Count > 0)
                {
                    if (MaxLength / (flight.Fixes[MaxIndex].UtcTime - flight.Fixes[ZoneList[0].InInd].UtcTime) > this.Stat[0].Speed ||
                        this.Stat[this.Stat.Count - 1].taskpoint.Style != TaskPointStyle.Finish)
                    {
                        (this.Stat as StatList).TotalDistanceFlown = 0;
                    }
                    else
                    {
                        MaxLength = 0;
                    }
                }
            }
            else
            {
                // The route is unfinished. PrevPoint is the last point reached, and NextPoint is
                // the one whose zone the free end fix is measured toward.
                PrevPoint = ZoneList[ZoneList.Count - 1].Ind;

                NextPoint = PrevPoint + 1;

                // Anzahl zu berechnender Differenzen bestimmen
                // unter Annahme, dass GPS >= 1 Punkt/Sekunde
                StepSize = (Math.Min(ZoneList[ZoneList.Count - 1].OutInd, LastIndex) - ZoneList[ZoneList.Count - 1].InInd) / 500;
                // StepSize samples about 500 positions from the last entry. Example: InInd 1000
                // with limit 3500 gives (3500 - 1000) / 500 = 5, so only j divisible by 5 searches
                // for end fixes.
                if (StepSize < 1)
                {
                    StepSize = 1;
                }

                // IsMinDist: an end fix m after j scores the leg from j (or from the start's Mid
                // position) to TestFix, the nearest boundary point of the next zone, minus m's
                // distance to that zone, floored at zero. The end candidates are thinned to fixes
                // whose index is divisible by e, about 500 of them.
                if (this.IsMinDist == true)
                {
                    for (j = ZoneList[ZoneList.Count - 1].InInd; j <= Math.Min(ZoneList[ZoneList.Count - 1].OutInd, LastIndex); j++)
                    {
                        Length = Dis[ZoneList.Count - 1][j];

                        if (Length > MaxLength)
                        {
                            MaxLength = Length;
                            MaxIndex = j;
                            TestIndex = j;
                        }

                        if (j % StepSize == 0)
                        {
                            e = (LastIndex - j - 1) / 500;
                            if (e < StepSize)
                            {
                                e = StepSize;
                            }

                            s = j + 1;

                            for (m = s; m <= LastIndex; m++)
                            {
                                if (m % e == 0)
                                {
                                    // Fixes below MinFinishAlt are skipped (here the test is at
                                    // least equal); a MinFinishAlt of zero accepts every fix.
                                    if (flight.Fixes[m].Altitude >= this.MinFinishAlt || this.MinFinishAlt == 0)
                                    {
                                        // Passing TestFix makes MinOzDis also write the nearest
                                        // boundary point into it, and that point is then used for
                                        // the leg length.
                                        OzDis = this.MinOzDis(
                                            flight.Fixes[m].Longitude,
                                            flight.Fixes[m].Latitude,
                                            this[NextPoint], false, TestFix
                                        );

                                        if (this[PrevPoint].Style == TaskPointStyle.Start && this.UseFixForStart == false)
                                        {
                                            Globals.DisCrs(
                                                ref LegDis, ref DummyDir,
                                                this[PrevPoint].CalculateLatitude(TaskPointDir.Mid),
                                                this[PrevPoint].CalculateLongitude(TaskPointDir.Mid),
                                                TestFix.Latitude,
                                                TestFix.Longitude
                                            );
                                        }
                                        else
                                        {
                                            Globals.DisCrs(
                                                ref LegDis, ref DummyDir,
                                                flight.Fixes[j].Latitude,
                                                flight.Fixes[j].Longitude,
                                                TestFix.Latitude,
                                                TestFix.Longitude
                                            );
                                        }

                                        // Example: a leg of 40000 to the zone point, an end fix
                                        // 5000 from the zone and a route of 120000 so far give
                                        // 155000.
                                        Length = Math.Max(LegDis - OzDis, 0) + Dis[ZoneList.Count - 1][j];

                                        if (Length > MaxLength)
                                        {
                                            MaxLength = Length;
                                            MaxIndex = j;
                                            TestIndex = m;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without IsMinDist, every later fix m up to LastIndex is a candidate end,
                    // scored by its straight distance from j (or from the start's Mid position).
                    // The work grows with the entry length times the remaining fixes.
                    for (j = ZoneList[ZoneList.Count - 1].InInd; j <= Math.Min(ZoneList[ZoneList.Count - 1].OutInd, LastIndex); j++)
                    {
                        Length = Dis[ZoneList.Count - 1][j];

                        if (Length > MaxLength)
                        {
                            MaxLength = Length;
                            MaxIndex = j;
                            TestIndex = j;
                        }

                        for (m = j + 1; m <= LastIndex; m++)
                        {
                            if (flight.Fixes[m].Altitude > this.MinFinishAlt || this.MinFinishAlt == 0)
                            {
                                if (this[PrevPoint].Style == TaskPointStyle.Start && this.UseFixForStart == false)
                                {
                                    Globals.DisCrs(
                                        ref Length, ref DummyDir,
                                        this[PrevPoint].CalculateLatitude(TaskPointDir.Mid),
                                        this[PrevPoint].CalculateLongitude(TaskPointDir.Mid),
                                        flight.Fixes[m].Latitude,
                                        flight.Fixes[m].Longitude
                                    );
                                }
                                else
                                {
                                    Globals.DisCrs(
                                        ref Length, ref DummyDir,
                                        flight.Fixes[j].Latitude,
                                        flight.Fixes[j].Longitude,
                                        flight.Fixes[m].Latitude,
                                        flight.Fixes[m].Longitude
                                    );
                                }

                                Length += Dis[ZoneList.Count - 1][j];

                                if (Length > MaxLength)
                                {
                                    MaxLength = Length;
                                    MaxIndex = j;
                                    TestIndex = m;
                                }
                            }
                        }
                    }
                }
            }

            // A strictly longer route wins, and an equal length wins only if its first entry is
            // later than the stored route's first fix. Example: two candidates of 300000 each
            // starting at fixes 50 and 80: the one from 80 is kept.
            if (MaxLength > (this.Stat as StatList).TotalDistanceFlown ||
                (this.Stat.Count > 0 && MaxLength == (this.Stat as StatList).TotalDistanceFlown && ZoneList[0].InInd > this.Stat[0].FixInd))
            {
                this.Stat.Clear();

                (this.Stat as StatList).TotalDistanceFlown = MaxLength;

                // Backtracking from MaxIndex through Ind recovers the chosen fix of each entry.
                // Points are inserted at the front, so Stat ends up in route order.
                m = MaxIndex;

                for (i = ZoneList.Count - 1; i >= 0; i--)
                {
                    // InterpolateFix may move the time and position of a start or finish between
                    // neighbouring fixes; FixInd still records the real fix index.
                    var Fix = InterpolateFix(flight, m, ZoneList[i].Ind);

                    StatPoint = new SeeYouStructure.FixImplementation.StatPoint();
                    StatPoint.FixInd = m;
                    StatPoint.UtcTime = Fix.UtcTime;
                    StatPoint.Altitude = Fix.Altitude;

                    if (this[ZoneList[i].Ind].Style == TaskPointStyle.Start && this.UseFixForStart == false)
                    {
                        StatPoint.Latitude = this[ZoneList[i].Ind].CalculateLatitude(TaskPointDir.Mid);
                        StatPoint.Longitude = this[ZoneList[i].Ind].CalculateLongitude(TaskPointDir.Mid);
                    }
                    else if (this[ZoneList[i].Ind].Style == TaskPointStyle.Finish && this.UseFixForFinish == false)
                    {
                        StatPoint.Latitude = this[ZoneList[i].Ind].CalculateLatitude(TaskPointDir.Mid);
                        StatPoint.Longitude = this[ZoneList[i].Ind].CalculateLongitude(TaskPointDir.Mid);
                    }
                    else
                    {
                        StatPoint.Latitude = Fix.Latitude;
                        StatPoint.Longitude = Fix.Longitude;
                    }

                    StatPoint.taskpoint = this[ZoneList[i].Ind];

                    if (i > 0)
                    {
                        // A leg's distance is the route length at this fix minus the length at its
                        // chosen predecessor; the first point gets no distance here.
                        StatPoint.Distance = Dis[i][m] - Dis[i - 1][Ind[i][m]];
                    }

                    this.Stat.Insert(0, StatPoint);

                    m = Ind[i][m];
                }

                // TestIndex stays -1 for a finished route, so only an unfinished route gets a
                // Photo end point. Its name depends on how close its time is to the landing time.
                if (TestIndex > 0)
                {
                    var TestFixCU = flight.Fixes[TestIndex];

                    this.Photo.Latitude = TestFixCU.Latitude;
                    this.Photo.Longitude = TestFixCU.Longitude;
                    this.Photo.Name = this.GetPhotoName(TestFixCU.UtcTime, flight.Landing.UtcTime);

                    StatPoint = new SeeYouStructure.FixImplementation.StatPoint();
                    StatPoint.FixInd = TestIndex;
                    StatPoint.taskpoint = this.Photo;
                    StatPoint.UtcTime = TestFixCU.UtcTime;
                    StatPoint.Altitude = TestFixCU.Altitude;
                    StatPoint.Latitude = TestFixCU.Latitude;
                    StatPoint.Longitude = TestFixCU.Longitude;
                    // The end point's distance is the extra length beyond the route length at
                    // MaxIndex.
                    StatPoint.Distance = MaxLength - Dis[ZoneList.Count - 1][MaxIndex];
                    this.Stat.Add(StatPoint);
                }

                (this.Stat as StatList).CalcSpeed();
            }
        }

        //---------------------------------------------------------- TaskCU.CalculateWaypointDistance
        private void CalculateWaypointDistance(IFlightCU flight, List<Zone> ZoneList)
        {
            // Scores a sequence with the task's fixed leg distances (this[j].Dis) instead of fix
            // positions. A finished route scores TotDis. An unfinished one scores its completed
            // legs plus progress toward the next point, taken from the best later fix.
            int i, j;
            int MaxIndex, LastIndex;
            double MaxLength, LegsDis;
            double Length = Globals.NODATA;
            double DummyDir = Globals.NODATA;

            int s, e;

            //----------

            LastIndex = this.GetLastInd(flight, ZoneList[0].InInd);

            // i is the task point index of the last entry, not a list position; legs 1 to i are
            // the completed legs.
            i = ZoneList[ZoneList.Count - 1].Ind;

            MaxLength = 0;
            MaxIndex = -1;

            // A finished route competes on average speed against an earlier finished result, in
            // the same way as in the fix-distance scorer.
            if (this[i].Style == TaskPointStyle.Finish)
            {
                MaxLength = this.TotDis;

                if (this.Stat.Count > 0)
                {
                    if (MaxLength / (flight.Fixes[ZoneList[ZoneList.Count - 1].InInd].UtcTime - flight.Fixes[ZoneList[0].InInd].UtcTime) > this.Stat[0].Speed ||
                        this.Stat[this.Stat.Count - 1].taskpoint.Style != TaskPointStyle.Finish)
                    {
                        (this.Stat as StatList).TotalDistanceFlown = 0;
                    }
                    else
                    {
                        MaxLength = 0;
                    }
                }
            }
            else if (this.IsMinDist == true)
            {
                // IsMinDist: the score is the completed legs plus the distance from point i to the
                // next point s, minus the fix's distance to s. With IsWpDist set and ForceMinDis
                // false, MinOzDis returns that plain distance to the point. The starting score is
                // the completed legs alone, with MaxIndex at LastIndex.
                s = i + 1;

                //----------

                LegsDis = 0;

                for (j = 1; j <= i; j++)
                {
                    LegsDis += this[j].Dis;
                }

                MaxLength = LegsDis;
                MaxIndex = LastIndex;

                Globals.DisCrs(ref Length, ref DummyDir, this[i].CalculateLatitude(TaskPointDir.Mid), this[i].CalculateLongitude(TaskPointDir.Mid), this[s].CalculateLatitude(TaskPointDir.Mid), this[s].CalculateLongitude(TaskPointDir.Mid));

                LegsDis += Length;

                //----------

                for (j = ZoneList[ZoneList.Count - 1].InInd; j <= LastIndex; j++)
                {
                    // Once the scan passes the last entry's exit fix, the leg to s is measured
                    // from point i's Start position instead of its Mid position.
                    if (j == ZoneList[ZoneList.Count - 1].OutInd + 1)
                    {
                        LegsDis = 0;

                        for (e = 1; e <= i; e++)
                        {
                            LegsDis += this[e].Dis;
                        }

                        Globals.DisCrs(ref Length, ref DummyDir, this[i].CalculateLatitude(TaskPointDir.Start), this[i].CalculateLongitude(TaskPointDir.Start), this[s].CalculateLatitude(TaskPointDir.Mid), this[s].CalculateLongitude(TaskPointDir.Mid));

                        LegsDis += Length;
                    }

                    // Only fixes strictly above MinFinishAlt count, unless MinFinishAlt is zero.
                    if (flight.Fixes[j].Altitude > this.MinFinishAlt || this.MinFinishAlt == 0)
                    {
                        Length = LegsDis - this.MinOzDis(flight.Fixes[j].Longitude, flight.Fixes[j].Latitude, this[s]);

                        if (Length > MaxLength)
                        {
                            MaxLength = Length;
                            MaxIndex = j;
                        }
                    }
                }
            }
            else
            {
                // Without IsMinDist, the score is the completed legs plus the straight distance
                // from point i's Mid position to the fix, over fixes after the last entry's InInd.
                LegsDis = 0;
                for (j = 1; j <= i; j++)
                {
                    LegsDis += this[j].Dis;
                }

                for (j = ZoneList[ZoneList.Count - 1].InInd + 1; j <= LastIndex; j++)
                {
                    if (flight.Fixes[j].Altitude > this.MinFinishAlt || this.MinFinishAlt == 0)
                    {
                        Globals.DisCrs(ref Length, ref DummyDir, flight.Fixes[j].Latitude, flight.Fixes[j].Longitude, this[i].CalculateLatitude(TaskPointDir.Mid), this[i].CalculateLongitude(TaskPointDir.Mid));

                        Length += LegsDis;

                        if (Length > MaxLength)
                        {
                            MaxLength = Length;
                            MaxIndex = j;
                        }
                    }
                }
            }

            // The same replacement rule as in the fix-distance scorer: a longer route wins, and an
            // equal one wins only if it starts later.
            if (MaxLength > (this.Stat as StatList).TotalDistanceFlown ||
                (this.Stat.Count > 0 && MaxLength == (this.Stat as StatList).TotalDistanceFlown && ZoneList[0].InInd > this.Stat[0].FixInd))
            {
                this.Stat.Clear();

                (this.Stat as StatList).TotalDistanceFlown = MaxLength;

                // Each stat point takes its entry's InInd, the task point's Mid position and the
                // task point's fixed leg distance.
                for (j = 0; j < ZoneList.Count; j++)
                {
                    var Fix = InterpolateFix(flight, ZoneList[j].InInd, ZoneList[j].Ind);

                    var StatPoint = new SeeYouStructure.FixImplementation.StatPoint();
                    StatPoint.FixInd = ZoneList[j].InInd;
                    StatPoint.UtcTime = Fix.UtcTime;
                    StatPoint.Altitude = Fix.Altitude;
                    StatPoint.taskpoint = this[ZoneList[j].Ind];
                    StatPoint.Latitude = this[ZoneList[j].Ind].CalculateLatitude(TaskPointDir.Mid);
                    StatPoint.Longitude = this[ZoneList[j].Ind].CalculateLongitude(TaskPointDir.Mid);
                    StatPoint.Distance = this[ZoneList[j].Ind].Dis;
                    this.Stat.Add(StatPoint);
                }

                // A positive MaxIndex marks the end fix of an unfinished route. Its distance is
                // MaxLength minus the completed legs, which are summed again because LegsDis was
                // reused.
                if (MaxIndex > 0)
                {
                    var TestFix = flight.Fixes[MaxIndex];

                    this.Photo.Latitude = TestFix.Latitude;
                    this.Photo.Longitude = TestFix.Longitude;
                    this.Photo.Name = this.GetPhotoName(TestFix.UtcTime, flight.Landing.UtcTime);

                    var StatPoint = new SeeYouStructure.FixImplementation.StatPoint();
                    StatPoint.FixInd = MaxIndex;
                    StatPoint.taskpoint = this.Photo;
                    StatPoint.UtcTime = TestFix.UtcTime;
                    StatPoint.Altitude = TestFix.Altitude;
                    StatPoint.Latitude = TestFix.Latitude;
                    StatPoint.Longitude = TestFix.Longitude;

                    LegsDis = 0;
                    for (j = 1; j <= i; j++)
                    {
                        LegsDis += this[j].Dis;
                    }

                    StatPoint.Distance = MaxLength - LegsDis;

                    this.Stat.Add(StatPoint);
                }

                (this.Stat as StatList).CalcSpeed();
            }
        }

        //---------------------------------------------------------- TaskCU.CalculateRandomDistance
        private void CalculateRandomDistance(IFlightCU flight, List<Zone> ZoneList)
        {
            // Scores a sequence whose points may be visited in any order. Legs run between
            // consecutive entries' task points (the later point's End position to the earlier
            // point's Start position). A free end fix may extend the route, and with AfterPts a
            // route that ends on the trailing points may be scored instead when the extension
            // gains less than Bonus.
            int i, j, LastZone;
            int MaxIndex, LastIndex, FinishZone;
            double MaxLength;
            double LegsDis;

            double Length = Globals.NODATA;
            double DummyDir = Globals.NODATA;

            // An empty sequence scores nothing and leaves Stat unchanged.
            if (ZoneList.Count == 0)
            {
                return;
            }

            //----------

            LastIndex = this.GetLastInd(flight, ZoneList[0].InInd);

            //----------

            LegsDis = 0;
            MaxLength = 0;

            MaxIndex = -1;

            LastZone = ZoneList.Count - 1;

            //----------

            for (j = 1; j <= LastZone; j++)
            {
                // Sums the leg lengths over all entries in the sequence; this is the basis for the
                // extended score.
                Globals.DisCrs(ref Length, ref DummyDir, this[ZoneList[j].Ind].CalculateLatitude(TaskPointDir.End), this[ZoneList[j].Ind].CalculateLongitude(TaskPointDir.End), this[ZoneList[j - 1].Ind].CalculateLatitude(TaskPointDir.Start), this[ZoneList[j - 1].Ind].CalculateLongitude(TaskPointDir.Start));

                LegsDis += Length;
            }

            //----------

            for (i = ZoneList[LastZone].InInd + 1; i <= LastIndex; i++)
            {
                // Within the last entry the extension is measured from the point's Mid position,
                // and after OutInd from its Start position.
                if (i > ZoneList[LastZone].OutInd)
                {
                    Globals.DisCrs(ref Length, ref DummyDir, flight.Fixes[i].Latitude, flight.Fixes[i].Longitude, this[ZoneList[LastZone].Ind].CalculateLatitude(TaskPointDir.Start), this[ZoneList[LastZone].Ind].CalculateLongitude(TaskPointDir.Start));
                }
                else
                {
                    Globals.DisCrs(ref Length, ref DummyDir, flight.Fixes[i].Latitude, flight.Fixes[i].Longitude, this[ZoneList[LastZone].Ind].CalculateLatitude(TaskPointDir.Mid), this[ZoneList[LastZone].Ind].CalculateLongitude(TaskPointDir.Mid));
                }

                Length += LegsDis;

                if (Length > MaxLength)
                {
                    MaxLength = Length;
                    MaxIndex = i;
                }
            }

            //----------

            FinishZone = 0;

            // Searches backwards for the last AfterPts task points in task order. FinishZone is
            // the list position of the final task point in the run that completes; if no run
            // completes, it is the last position where the final point matched, or 0.
            j = Count - 1;

            for (i = LastZone; i >= 0; i--)
            {
                if (this[ZoneList[i].Ind] == this[j])
                {
                    if (j == Count - 1)
                    {
                        FinishZone = i;
                    }

                    j--;
                }
                else
                {
                    j = Count - 1;
                }

                if (j < this.Count - this.AfterPts)
                {
                    break;
                }
            }

            // LegsDis becomes the route length up to FinishZone, with no extension.
            LegsDis = 0;

            for (j = 1; j <= FinishZone; j++)
            {
                Globals.DisCrs(ref Length, ref DummyDir, this[ZoneList[j].Ind].CalculateLatitude(TaskPointDir.End), this[ZoneList[j].Ind].CalculateLongitude(TaskPointDir.End), this[ZoneList[j - 1].Ind].CalculateLatitude(TaskPointDir.Start), this[ZoneList[j - 1].Ind].CalculateLongitude(TaskPointDir.Start));

                LegsDis += Length;
            }

            // Length holds the bar this candidate must beat, starting at the stored total.
            Length = (this.Stat as StatList).TotalDistanceFlown;

            // If the extension gains less than Bonus times the finished route, the finished route
            // is scored without an end fix. Example: finished 300000, Bonus 0.1 and extended
            // 320000 give a gain of 20000, below 30000, so 300000 is scored.
            if (MaxLength - LegsDis < this.Bonus * LegsDis && this.AfterPts > 0)
            {
                MaxLength = LegsDis;
                LastZone = FinishZone;
                MaxIndex = -1;

                //----------

                if (this.Stat.Count > 0)
                {
                    // Against a stored finished result, a higher average speed lowers the bar to
                    // zero. Against a stored unfinished result, the bar drops to zero when that
                    // result exceeds this one by less than Bonus times it.
                    if (this.Stat[this.Stat.Count - 1].taskpoint.Style == TaskPointStyle.Finish)
                    {
                        if (MaxLength / (flight.Fixes[ZoneList[LastZone].InInd].UtcTime - flight.Fixes[ZoneList[0].InInd].UtcTime) > this.Stat[0].Speed)
                        {
                            Length = 0;
                        }
                    }
                    else if ((this.Stat as StatList).TotalDistanceFlown - MaxLength < this.Bonus * MaxLength)
                    {
                        Length = 0;
                    }
                }
            }
            else if (this.Stat.Count > 0 && this.Stat[this.Stat.Count - 1].taskpoint.Style == TaskPointStyle.Finish)
            {
                // An extended candidate facing a stored finished result must beat it by the Bonus
                // factor. Example: 300000 with Bonus 0.1 requires more than 330000.
                Length = (this.Stat as StatList).TotalDistanceFlown * (1 + this.Bonus);
            }

            // Only a strictly greater length replaces the stored result; in this mode an equal
            // length never does.
            if (MaxLength > Length)
            {
                this.Stat.Clear();

                (this.Stat as StatList).TotalDistanceFlown = MaxLength;

                for (j = 0; j <= LastZone; j++)
                {
                    var Fix = InterpolateFix(flight, ZoneList[j].InInd, ZoneList[j].Ind);

                    var StatPoint = new SeeYouStructure.FixImplementation.StatPoint();
                    StatPoint.FixInd = ZoneList[j].InInd;
                    StatPoint.UtcTime = Fix.UtcTime;
                    StatPoint.Altitude = Fix.Altitude;
                    StatPoint.taskpoint = this[ZoneList[j].Ind];
                    StatPoint.Latitude = this[ZoneList[j].Ind].CalculateLatitude(TaskPointDir.Mid);
                    StatPoint.Longitude = this[ZoneList[j].Ind].CalculateLongitude(TaskPointDir.Mid);

                    // Each point's distance is its leg from the previous entry; the first point
                    // gets zero.
                    Length = 0;

                    if (j > 0)
                    {
                        Globals.DisCrs(ref Length, ref DummyDir, this[ZoneList[j].Ind].CalculateLatitude(TaskPointDir.End), this[ZoneList[j].Ind].CalculateLongitude(TaskPointDir.End), this[ZoneList[j - 1].Ind].CalculateLatitude(TaskPointDir.Start), this[ZoneList[j - 1].Ind].CalculateLongitude(TaskPointDir.Start));
                    }

                    StatPoint.Distance = Length;

                    this.Stat.Add(StatPoint);
                }

                // The end point's distance is the total minus the leg distances already in Stat.
                if (MaxIndex > 0)
                {
                    var TestFix = flight.Fixes[MaxIndex];

                    this.Photo.Latitude = TestFix.Latitude;
                    this.Photo.Longitude = TestFix.Longitude;
                    this.Photo.Name = this.GetPhotoName(TestFix.UtcTime, flight.Landing.UtcTime);

                    var StatPoint = new SeeYouStructure.FixImplementation.StatPoint();
                    StatPoint.FixInd = MaxIndex;
                    StatPoint.taskpoint = this.Photo;
                    StatPoint.UtcTime = TestFix.UtcTime;
                    StatPoint.Altitude = TestFix.Altitude;
                    StatPoint.Latitude = TestFix.Latitude;
                    StatPoint.Longitude = TestFix.Longitude;
                    LegsDis = 0;

                    for (j = 1; j < this.Stat.Count; j++)
                    {
                        LegsDis += this.Stat[j].Distance;
                    }

                    StatPoint.Distance = MaxLength - LegsDis;

                    this.Stat.Add(StatPoint);
                }

                (this.Stat as StatList).CalcSpeed();
            }
        }

        private IFixUtc InterpolateFix(IFlightCU flight, int FixIndex, int PointIndex)
        {
            // Returns a copy of the fix, changed only for a start or finish with interpolation
            // enabled. The crossing is placed between the fix and its predecessor (finish) or its
            // successor (start), with indices clamped to the flight's ends.
            IFixUtc NewFix = flight.NewFix(flight.Fixes[FixIndex]);

            int FirstInd, SecondInd;

            if (this[PointIndex].Style == TaskPointStyle.Finish && this.InterpolateFinishTime == true)
            {
                FirstInd = FixIndex;
                SecondInd = Math.Max(FixIndex - 1, 0);
            }
            else if (this[PointIndex].Style == TaskPointStyle.Start && this.InterpolateStartTime == true)
            {
                FirstInd = FixIndex;
                SecondInd = Math.Min(FixIndex + 1, flight.Fixes.Count - 1);
            }
            else
            {
                return NewFix;
            }

            double Ratio;
            double Dis = 0;

            if (this[PointIndex].OZ.LineOnly == true)
            {
                // For a line, CheckLine's fraction along the segment locates the crossing. A
                // negative fraction caused by an altitude excess is still used after taking its
                // absolute value; a plain miss (-1 with no excess) leaves the copy unchanged.
                Ratio = this.CheckLine(flight.Fixes[FirstInd], flight.Fixes[SecondInd], this[PointIndex], ref Dis);

                if (Ratio > 0 || Dis != 0)
                {
                    Ratio = Math.Abs(Ratio);

                    // Time is floored, and a finish adds one so the time falls after the crossing.
                    // Example: times 1000 and 1004 with a fraction of 0.6 give 1002, or 1003 for a
                    // finish.
                    NewFix.UtcTime = (int)Math.Floor(flight.Fixes[FirstInd].UtcTime + Ratio * (flight.Fixes[SecondInd].UtcTime - flight.Fixes[FirstInd].UtcTime));

                    if (this[PointIndex].Style == TaskPointStyle.Finish)
                    {
                        ++NewFix.UtcTime;
                    }

                    NewFix.Longitude = flight.Fixes[FirstInd].Longitude + Ratio * (flight.Fixes[SecondInd].Longitude - flight.Fixes[FirstInd].Longitude);
                    NewFix.Latitude = flight.Fixes[FirstInd].Latitude + Ratio * (flight.Fixes[SecondInd].Latitude - flight.Fixes[FirstInd].Latitude);
                    NewFix.Altitude = flight.Fixes[FirstInd].Altitude + Ratio * (flight.Fixes[SecondInd].Altitude - flight.Fixes[FirstInd].Altitude);
                }
            }
            else
            {
                // A zone is interpolated only when the two fixes fall on opposite sides of the
                // full check, so that the product is negative.
                double Dis1 = this.CheckZone(flight.Fixes[FirstInd], this[PointIndex], ref Dis);
                double Dis2 = this.CheckZone(flight.Fixes[SecondInd], this[PointIndex], ref Dis);

                if (Dis1 * Dis2 < 0)
                {
                    // If they also differ when altitude is ignored, the fraction comes from
                    // distances to the boundary: 30 and 10 give 30 / 40 = 0.75. Otherwise the
                    // difference is due to altitude, and the fraction is where altitude reaches
                    // MaxAlt: 1900 and 2100 with MaxAlt 2000 give 0.5.
                    Dis1 = CheckObservationZone(flight.Fixes[FirstInd].Longitude, flight.Fixes[FirstInd].Latitude, this[PointIndex]);
                    Dis2 = CheckObservationZone(flight.Fixes[SecondInd].Longitude, flight.Fixes[SecondInd].Latitude, this[PointIndex]);

                    if (Dis1 * Dis2 < 0)
                    {
                        Dis1 = this.MinOzDis(flight.Fixes[FirstInd].Longitude, flight.Fixes[FirstInd].Latitude, this[PointIndex], true);
                        Dis2 = this.MinOzDis(flight.Fixes[SecondInd].Longitude, flight.Fixes[SecondInd].Latitude, this[PointIndex], true);

                        Ratio = Dis1 / (Dis1 + Dis2);
                    }
                    else
                    {
                        Ratio = (this[PointIndex].OZ.MaxAlt - flight.Fixes[FirstInd].Altitude) / (flight.Fixes[SecondInd].Altitude - flight.Fixes[FirstInd].Altitude);
                    }

                    NewFix.UtcTime = (int)Math.Floor(flight.Fixes[FirstInd].UtcTime + Ratio * (flight.Fixes[SecondInd].UtcTime - flight.Fixes[FirstInd].UtcTime));

                    if (this[PointIndex].Style == TaskPointStyle.Finish)
                    {
                        ++NewFix.UtcTime;
                    }

                    NewFix.Longitude = flight.Fixes[FirstInd].Longitude + Ratio * (flight.Fixes[SecondInd].Longitude - flight.Fixes[FirstInd].Longitude);
                    NewFix.Latitude = flight.Fixes[FirstInd].Latitude + Ratio * (flight.Fixes[SecondInd].Latitude - flight.Fixes[FirstInd].Latitude);
                    NewFix.Altitude = flight.Fixes[FirstInd].Altitude + Ratio * (flight.Fixes[SecondInd].Altitude - flight.Fixes[FirstInd].Altitude);
                }
            }

            return NewFix;
        }

        //---------------------------------------------------------- TaskCU.CheckLine
        private double CheckLine(IFixUtc fix1, IFixUtc fix2, ITaskPoint taskpoint, ref double MisDis)
        {
            // Tests whether the segment from fix1 to fix2 crosses the line. Fix1 must lie on the
            // side whose bearing offset from A12 is under 90 degrees, and fix2 on the other side.
            // The method returns the crossing fraction in (0, 1], or a negative value for a miss,
            // for a crossing beyond half-length R1, or for a crossing above MaxAlt.
            double Qdm1 = Globals.NODATA;
            double Qdm2 = Globals.NODATA;
            double Dis1 = Globals.NODATA;
            double Dis2 = Globals.NODATA;
            double Alt;

            Globals.DisCrs(
                ref Dis1, ref Qdm1,
                fix1.Latitude, fix1.Longitude,
                taskpoint.Latitude, taskpoint.Longitude
            );

            // A fix within 10 of the point gets bearing A12 and a tiny distance, because the
            // bearing is not meaningful so close.
            if (Math.Abs(Dis1) < 10)
            {
                Qdm1 = taskpoint.OZ.A12;
                Dis1 = 0.001;
            }

            Qdm1 = Globals.AngleDif(Qdm1, taskpoint.OZ.A12);

            var Fix1Side = Math.Abs(Qdm1) < Math.PI / 2;

            Globals.DisCrs(
                ref Dis2, ref Qdm2,
                fix2.Latitude, fix2.Longitude,
                taskpoint.Latitude, taskpoint.Longitude
            );

            if (Math.Abs(Dis2) < 10)
            {
                Qdm2 = taskpoint.OZ.A12;
                Dis2 = 0.001;
            }

            Qdm2 = Globals.AngleDif(Qdm2, taskpoint.OZ.A12);

            //----------
            var Fix2Side = Math.Abs(Qdm2) < Math.PI / 2;

            double Y1, X2, Y2, Ratio;

            if (Fix1Side == true && Fix2Side == false)
            {
                var X1 = Dis1 * Math.Cos(Qdm1);
                Y1 = Dis1 * Math.Sin(Qdm1);
                X2 = Dis2 * Math.Cos(Qdm2);
                Y2 = Dis2 * Math.Sin(Qdm2);

                // In a frame aligned with A12, X is the offset across the line and Y the offset
                // along it; the fraction is where X reaches zero. Example: X1 300 and X2 -100 give
                // 0.75.
                Ratio = X1 / (X1 - X2);

                // A crossing farther than R1 along the line counts as a miss. A crossing above a
                // nonzero MaxAlt is negated as well, and MisDis receives the height excess.
                if (taskpoint.OZ.R1 < Math.Abs(Y1 + Ratio * (Y2 - Y1)))
                {
                    Ratio = -Ratio;
                }
                else if (taskpoint.OZ.MaxAlt != 0)
                {
                    Alt = fix1.Altitude + Ratio * (fix2.Altitude - fix1.Altitude);

                    if (Alt > taskpoint.OZ.MaxAlt)
                    {
                        Ratio = -Ratio;
                        MisDis = Alt - taskpoint.OZ.MaxAlt;
                    }
                }
            }
            else
            {
                Ratio = -1;
            }

            return Ratio;
        }

        //---------------------------------------------------------- TaskCU.CheckZone
        private double CheckZone(IFixUtc fix, ITaskPoint taskpoint, ref double MisDis)
        {
            // A fix inside the zone but above a nonzero MaxAlt counts as outside: the distance is
            // negated and MisDis receives the height excess.
            double Dis = CheckObservationZone(fix.Longitude, fix.Latitude, taskpoint);

            if (Dis >= 0 && taskpoint.OZ.MaxAlt != 0 && fix.Altitude > taskpoint.OZ.MaxAlt)
            {
                Dis = -Dis;
                MisDis = fix.Altitude - taskpoint.OZ.MaxAlt;
            }

            return Dis;
        }

        private double CheckObservationZone(double Longitude, double Latitude, ITaskPoint taskpoint)
        {
            // Returns the distance to the point, positive inside and negative outside. A fix is
            // inside when its bearing offset from A1 2 is below A1 and its distance lies between
            // R2 and R1, or when the offset is below A2 and the distance is under R2.
            double Dis;

            double QDM = Globals.NODATA;
            double PointDis = Globals.NODATA;

            IObservationZone OZ = taskpoint.OZ;

            Globals.DisCrs(
                ref PointDis, ref QDM,
                Latitude, Longitude,
                taskpoint.Latitude, taskpoint.Longitude
            );

            if (Math.Abs(PointDis) < 10)
            {
                QDM = OZ.A12;
                PointDis = 0.001;
            }

            QDM = Math.Abs(Globals.AngleDif(QDM, OZ.A12));

            Dis = -PointDis;

            if (QDM < OZ.A1 && PointDis < OZ.R1 && PointDis >= OZ.R2)
            {
                Dis = PointDis;
            }
            else if (QDM < OZ.A2 && PointDis < OZ.R2)
            {
                Dis = PointDis;
            }

            return Dis;
        }

        //---------------------------------------------------------- TaskCU.MinOzDis
        private double MinOzDis(double Longitude, double Latitude, ITaskPoint taskpoint)
        {
            // These overloads default ForceMinDis to false and fix to null.
            return this.MinOzDis(Longitude, Latitude, taskpoint, false);
        }

        private double MinOzDis(double Longitude, double Latitude, ITaskPoint taskpoint, bool ForceMinDis)
        {
            return this.MinOzDis(Longitude, Latitude, taskpoint, ForceMinDis, null);
        }

        /// <summary>
        /// Returns the shortest distance from a position to the zone boundary, and when fix is
        /// given it also writes the nearest boundary point into it. In waypoint-distance mode
        /// without ForceMinDis, it returns the plain distance to the point and leaves fix
        /// untouched.
        /// </summary>
        private double MinOzDis(double Longitude, double Latitude, ITaskPoint taskpoint, bool ForceMinDis, IFix fix)
        {
            double Dis;

            double QDM = Globals.NODATA;
            double PointDis = Globals.NODATA;

            double MinDis, Radial, LRR;
            double TestAngle, TestLen;
            double SOL, so, so2;
            int i, SN;

            double LATOZ = Globals.NODATA;
            double LONOZ = Globals.NODATA;

            Globals.DisCrs(
                ref PointDis, ref QDM,
                Latitude, Longitude,
                taskpoint.Latitude, taskpoint.Longitude
            );

            // Radial is QDM turned by half a circle; the R1 and R2 arc points are placed along it.
            Radial = QDM + Math.PI;

            if (this.IsWpDist == true && ForceMinDis == false)
            {
                Dis = PointDis;
            }
            else if (taskpoint.OZ.LineOnly == true)
            {
                // For a line, the position splits into an offset along the line (LRR) and a
                // perpendicular distance (MinDis). Beyond the half-length R1, the distance to the
                // line's end is used instead. Example: PointDis 5000, LRR 4000 and R1 3000 give
                // sqrt(25e6 - 15e6) ≈ 3162.
                i = 1;

                if (fix != null)
                {
                    // With a fix, i is the sign of the sine of the bearing offset; it selects the
                    // side of the line on which the nearest point is placed.
                    i = Math.Sign(Math.Sin(QDM - taskpoint.OZ.A12));
                }

                QDM = Math.Abs(Globals.AngleDif(QDM, taskpoint.OZ.A12));

                TestAngle = Math.Abs(Globals.AngleDif(QDM, Math.PI / 2));
                MinDis = Math.Abs(PointDis * Math.Sin(TestAngle));

                LRR = Math.Abs(PointDis * Math.Cos(TestAngle));

                if (LRR > taskpoint.OZ.R1)
                {
                    MinDis = Math.Sqrt(PointDis * PointDis + taskpoint.OZ.R1 * (taskpoint.OZ.R1 - 2 * LRR));

                    if (fix != null)
                    {
                        Globals.DcLaLo(
                            ref LATOZ, ref LONOZ,
                            taskpoint.Latitude, taskpoint.Longitude,
                            taskpoint.OZ.R1, taskpoint.OZ.A12 + i * Math.PI / 2 + Math.PI
                        );
                    }
                }
                else if (fix != null)
                {
                    Globals.DcLaLo(
                        ref LATOZ, ref LONOZ,
                        taskpoint.Latitude, taskpoint.Longitude,
                        LRR, taskpoint.OZ.A12 + i * Math.PI / 2 + Math.PI
                    );
                }

                if (fix != null)
                {
                    fix.Latitude = LATOZ;
                    fix.Longitude = LONOZ;
                }

                Dis = MinDis;
            }
            else
            {
                // For a sector, the candidates are the R1 arc and, for a plain ring (A2 zero), the
                // R2 arc when the bearing is within A1, and the A1 edge ray (its perpendicular
                // foot, or the R2 or R1 end when the foot falls outside). When A2 is positive, the
                // R2 arc and the A2 edge are candidates too. i records the nearest candidate so
                // the boundary point can be placed.
                QDM = Math.Abs(Globals.AngleDif(QDM, taskpoint.OZ.A12));

                MinDis = int.MaxValue;

                LRR = int.MaxValue;

                i = -1;
                so2 = 0;

                if (QDM < taskpoint.OZ.A1)
                {
                    MinDis = Math.Abs(taskpoint.OZ.R1 - PointDis);

                    i = 1;

                    if (taskpoint.OZ.R2 > 0 && taskpoint.OZ.A2 == 0)
                    {
                        TestLen = Math.Abs(taskpoint.OZ.R2 - PointDis);

                        if (TestLen < MinDis)
                        {
                            MinDis = TestLen;
                            i = 2;
                        }
                    }
                }

                TestAngle = Math.Abs(Globals.AngleDif(QDM, taskpoint.OZ.A1));
                TestLen = PointDis * Math.Sin(TestAngle);

                so = PointDis * Math.Cos(TestAngle);

                SN = 5;

                // SN labels the A1 edge candidate: 5 for the perpendicular foot, 3 for the R2 end
                // and 4 for the R1 end.
                if (so < taskpoint.OZ.R2)
                {
                    TestLen = Math.Sqrt(PointDis * PointDis + taskpoint.OZ.R2 * (taskpoint.OZ.R2 - 2 * so));
                    SN = 3;
                }
                else if (so > taskpoint.OZ.R1)
                {
                    TestLen = Math.Sqrt(PointDis * PointDis + taskpoint.OZ.R1 * (taskpoint.OZ.R1 - 2 * so));
                    SN = 4;
                }

                if (TestLen < MinDis)
                {
                    MinDis = TestLen;
                    i = SN;
                }

                // A second sector with a positive A2 is used only when the bearing is outside A1.
                // It adds the R2 arc when the bearing is within A2, and the A2 edge (7 beyond R2,
                // 8 at the foot); SN becomes 6 when the arc is nearer than the edge.
                if (taskpoint.OZ.A2 > 0 && QDM > taskpoint.OZ.A1)
                {
                    if (QDM < taskpoint.OZ.A2)
                    {
                        LRR = Math.Abs(taskpoint.OZ.R2 - PointDis);
                    }

                    TestAngle = Math.Abs(Globals.AngleDif(QDM, taskpoint.OZ.A2));
                    TestLen = PointDis * Math.Sin(TestAngle);
                    so2 = PointDis * Math.Cos(TestAngle);

                    if (so2 > taskpoint.OZ.R2)
                    {
                        TestLen = Math.Sqrt(PointDis * PointDis + taskpoint.OZ.R2 * (taskpoint.OZ.R2 - 2 * so2));
                        SN = 7;
                    }
                    else
                    {
                        SN = 8;
                    }

                    if (TestLen < LRR)
                    {
                        LRR = TestLen;
                    }
                    else
                    {
                        SN = 6;
                    }
                }

                if (LRR < MinDis)
                {
                    MinDis = LRR;
                    i = SN;
                }

                if (fix != null)
                {
                    // SOL puts the edge point on the same side of A12 as the position.
                    SOL = Math.Sign(Math.Sin(Radial - Math.PI - taskpoint.OZ.A12));

                    switch (i)
                    {
                        case 1:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, taskpoint.OZ.R1, Radial);

                            break;
                        case 2:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, taskpoint.OZ.R2, Radial);

                            break;
                        case 3:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, taskpoint.OZ.R2, taskpoint.OZ.A12 + SOL * taskpoint.OZ.A1 + Math.PI);

                            break;
                        case 4:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, taskpoint.OZ.R1, taskpoint.OZ.A12 + SOL * taskpoint.OZ.A1 + Math.PI);

                            break;
                        case 5:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, so, taskpoint.OZ.A12 + SOL * taskpoint.OZ.A1 + Math.PI);

                            break;
                        case 6:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, taskpoint.OZ.R2, Radial);

                            break;
                        case 7:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, taskpoint.OZ.R2, taskpoint.OZ.A12 + SOL * taskpoint.OZ.A2 + Math.PI);

                            break;
                        case 8:
                            Globals.DcLaLo(ref LATOZ, ref LONOZ, taskpoint.Latitude, taskpoint.Longitude, so2, taskpoint.OZ.A12 + SOL * taskpoint.OZ.A2 + Math.PI);

                            break;
                    }

                    fix.Longitude = LONOZ;
                    fix.Latitude = LATOZ;
                }

                Dis = MinDis;
            }

            return Dis;
        }

        //---------------------------------------------------------- TaskCU.GetPhotoName
        private string GetPhotoName(int t1, int t2)
        {
            // An end point within 60 of the landing time, either way, is named an outlanding;
            // otherwise it is a photo landing.
            if (Math.Abs(t1 - t2) < 60)
            {
                return "Outlanding";
            }

            return "Photo Landing";
        }

        //---------------------------------------------------------- TaskCU.GetLastInd
        private int GetLastInd(IFlightCU flight, int si)
        {
            // Returns the latest fix a route starting at si may use: SoaringEnd, or the fix
            // nearest si's time plus TaskTime when TaskTime is positive and that fix is earlier.
            // Example: a start at 36000 with TaskTime 7200 gives the fix nearest 43200.
            int Result = flight.SoaringEnd;

            if (this.TaskTime > 0)
            {
                Result = Math.Min(Result, (flight.FindNearestTime(flight.Fixes[si].UtcTime + this.TaskTime, FixMode.None)));
            }

            return Result;
        }

        //---------------------------------------------------------- TaskCU.MinMax
        private void MinMax(ref double MinLatitude, ref double MaxLatitude, ref double MinLongitude, ref double MaxLongitude)
        {
            // Builds a bounding box by padding each point by R1; with one point or none the refs
            // are left unchanged.
            if (this.Count <= 1)
                return;

            double Lat, Lon;

            for (var i = 0; i < this.Count; ++i)
            {
                Lat = this[i].Latitude + this[i].OZ.R1 / Globals.LATRADM;
                // Math.Cos takes radians, so the longitude padding treats the padded latitude as
                // radians.
                Lon = this[i].Longitude + this[i].OZ.R1 / (Globals.LATRADM * Math.Cos(Lat));

                if (i == 0 || Lat > MaxLatitude) MaxLatitude = Lat;
                if (i == 0 || Lon > MaxLongitude) MaxLongitude = Lon;

                Lat = this[i].Latitude - this[i].OZ.R1 / Globals.LATRADM;
                Lon = this[i].Longitude - this[i].OZ.R1 / (Globals.LATRADM * Math.Cos(Lat));

                if (i == 0 || Lat < MinLatitude) MinLatitude = Lat;
                if (i == 0 || Lon < MinLongitude) MinLongitude = Lon;
            }
        }

        //---------------------------------------------------------- TaskCU.FindNearestPoint
        public int FindNearestPoint(double Latitude, double Longitude, double MinDis)
        {
            // Returns the index of the nearest point strictly closer than MinDis, or -1 if there
            // is none. Scanning from the end with a strict comparison means ties go to the later
            // index.
            var Index = -1;

            double PointDis = 0;
            double DummyDir = 0;

            for (int i = this.Count - 1; i >= 0; --i)
            {
                Globals.DisCrs(ref PointDis, ref DummyDir, Latitude, Longitude, this[i].Latitude, this[i].Longitude);

                if (PointDis < MinDis)
                {
                    Index = i;
                    MinDis = PointDis;
                }
            }

            return Index;
        }

        //---------------------------------------------------------- TaskCU.FindNearestLeg
        public int FindNearestLeg(double Latitude, double Longitude, double MinDis)
        {
            // Projects the position onto each leg ending at point i, with the bearing taken
            // relative to the leg's inbound course. A leg qualifies when the projection falls
            // strictly inside its length and the lateral offset is below MinDis; the leg with the
            // smallest offset wins, and -1 is returned when none qualifies.
            int Index = -1;
            double PointDis = 0;
            double PointDir = 0;
            int i;
            double Radial, LatDis;

            for (i = 1; i < this.Count; i++)
            {
                Globals.DisCrs(ref PointDis, ref PointDir, Latitude, Longitude, this[i].CalculateLatitude(TaskPointDir.Mid), this[i].CalculateLongitude(TaskPointDir.Mid));

                PointDir -= this[i].CrsIn;
                LatDis = Math.Abs(PointDis * Math.Sin(PointDir));
                Radial = PointDis * Math.Cos(PointDir);

                if ((Radial > 0) && (Radial < this[i].Dis) && (LatDis < MinDis))
                {
                    Index = i;
                    MinDis = LatDis;
                }
            }

            return Index;
        }

        /// <summary>
        /// Tasks are equal only when the base comparison holds and every scoring option listed
        /// below matches; the settings fields of this class are not compared.
        /// </summary>
        public bool IsEqual(ITaskCU TaskItem, bool CmpNames)
        {
            if (base.IsEqual(TaskItem, CmpNames) == false)
            {
                return false;
            }

            if ((
                    this.NoStartBeforeTime != TaskItem.NoStartBeforeTime ||
                    this.TaskTime != TaskItem.TaskTime ||
                    this.IsRandomOrder != TaskItem.IsRandomOrder ||
                    this.IsWpDist != TaskItem.IsWpDist ||
                    this.IsMinDist != TaskItem.IsMinDist ||
                    this.MultiStart != TaskItem.MultiStart ||
                    this.StartOnEntry != TaskItem.StartOnEntry ||
                    this.MaxPts != TaskItem.MaxPts ||
                    this.BeforePts != TaskItem.BeforePts ||
                    this.AfterPts != TaskItem.AfterPts ||
                    this.NearAlt != TaskItem.NearAlt ||
                    this.NearDis != TaskItem.NearDis ||
                    this.MinFinishAlt != TaskItem.MinFinishAlt ||
                    this.Bonus != TaskItem.Bonus
                ) == true
            )
            {
                return false;
            }

            return true;
        }
    }

}

/*
 * Builds synthetic IGC flights and checks what FlightCU derives from them: takeoff, landing,
 * extremes, sunrise and sunset, straight and circling fix modes with direction, engine runs, task
 * scoring and legs around a fix. Track writes B records on a plane tangent at 46N 14E, and the
 * task is given as C records. IgcTests.Parse reads the text into a FlightCU. Load or Calculate
 * then analyses the fixes, and tests that change task settings do so between Parse and Load so
 * that scoring sees them. Times in the assertions include the two-hour zone offset.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SeeYouStructure;
using SeeYouStructure.FlightImplementation;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class FlightTests
    {
        const double Deg = Math.PI / 180.0;
        /// <summary>
        /// Used as metres per radian of arc, to turn metre offsets into angles and to check leg
        /// distances.
        /// </summary>
        const double R = 6370775.019839137;
        const int T0 = 10 * 3600;                  // first fix 10:00:00 UTC
        const int Tz = 2 * 3600;                   // HFTZNTIMEZONE:2

        // IGC text of a flight over a plane tangent at 46N 14E: x east, y north in metres
        sealed class Track
        {
            readonly StringBuilder igc = new StringBuilder();
            /// <summary>
            /// Time is the time of the next fix in seconds of the day. Each Fix advances it by its
            /// step.
            /// </summary>
            public int Time = T0;

            public Track(string head) { igc.Append(head); }

            public static string Lat(double y) { return Globals.LatToIgcStr(46 * Deg + y / R, false, false); }
            /// <summary>
            /// x is divided by R·cos(46°) because a radian of longitude covers less ground away
            /// from the equator.
            /// </summary>
            public static string Lon(double x) { return Globals.LonToIgcStr(14 * Deg + x / (R * Math.Cos(46 * Deg)), false, false); }

            public Track Fix(double x, double y, double alt, int step = 10, int enl = -1)
            {
                // B record: the time as HHMMSS, the latitude and longitude, "A", the altitude
                // written twice in 5 digits, then the optional 3-digit ENL. A first fix at 36000 s
                // with altitude 300 gives "B100000…A0030000300".
                igc.AppendFormat("B{0:00}{1:00}{2:00}{3}{4}A{5:00000}{5:00000}{6}\r\n", Time / 3600, Time / 60 % 60, Time % 60,
                    Lat(y), Lon(x), (int)Math.Round(alt), enl >= 0 ? enl.ToString("000") : "");
                Time += step;
                return this;
            }

            public Track Ground(double x, int count)
            {
                // Ground fixes stay at one point at 300 m, 10 s apart.
                for (int i = 0; i < count; i++) Fix(x, 0, 300);
                return this;
            }

            public override string ToString() { return igc.ToString(); }
        }

        /// <summary>
        /// Header records for the flight date and the time zone.
        /// </summary>
        const string Head = "HFDTE150718\r\nHFTZNTIMEZONE:2\r\n";

        // start and finish at 46N 14E, turn point 38.7 km east of it
        static readonly string Task =
            "C150718080000150718000101\r\n" +
            "C" + Track.Lat(0) + Track.Lon(-6000) + "Home\r\n" +
            "C" + Track.Lat(0) + Track.Lon(0) + "Gate\r\n" +
            "C" + Track.Lat(0) + Track.Lon(38700) + "Turn\r\n" +
            "C" + Track.Lat(0) + Track.Lon(0) + "Gate\r\n" +
            "C" + Track.Lat(0) + Track.Lon(-6000) + "Home\r\n";

        // ground roll at x = -6000, straight tow east to 1300 m at x = -3900, then a glide
        // at 30 m/s through the start gate (t = 250 s) to 'end' and back to 'land'
        static Track TowAndGlide(double end, double land, string task = null)
        {
            // Six ground fixes at x = -6000 from 0 to 50 s. Then seven tow fixes from 60 to 120 s
            // bring x to -3900 and altitude to 1300.
            var t = new Track(Head + (task ?? Task)).Ground(-6000, 6);
            for (int i = 1; i <= 7; i++) t.Fix(-6000 + 300 * i, 0, 300 + 1000 * i / 7.0);
            // length is the whole glide path, out (end + 3900) plus back (end - land), over which
            // altitude falls linearly from 1300 to 300.
            double x = -3900, dir = 1, s = 0, length = (end + 3900) + (end - land);
            while (dir > 0 || x > land)
            {
                // Glide fix k is at x = -3900 + 300k and time 120 + 10k, so x = 0 is reached at k
                // = 13, which is 250 s.
                s += 300;
                x += 300 * dir;
                // A step past end is folded back by the overshoot, and the glider turns west.
                if (dir > 0 && x >= end) { x = end - (x - end); dir = -1; }
                // Clamping to land makes the last fix exactly at land and ends the loop.
                if (dir < 0 && x < land) x = land;
                t.Fix(x, 0, 1300 - 1000 * Math.Min(s / length, 1));
            }
            return t;
        }

        static FlightCU Load(Track track)
        {
            var flight = new FlightCU();
            // Parse returns 0 on success.
            Assert.Equal(0, IgcTests.Parse(flight, track.ToString()));
            flight.Load();
            return flight;
        }

        [Fact]
        public void Load_FindsTakeoffLandingAndScoresTheCompletedTask()
        {
            // Worked example: 147 steps out to 40200 and 139 back to -1500 make 286 glide fixes,
            // so the last one is at 120 + 2860 = 2980 s.
            FlightCU flight = Load(TowAndGlide(40200, -1500).Ground(-1500, 40));

            // local times: the glider left the ground after 50 s and stopped at 2980 s
            Assert.InRange(flight.Takeoff.UtcTime, T0 + Tz + 40, T0 + Tz + 60);
            Assert.InRange(flight.Landing.UtcTime, T0 + Tz + 2970, T0 + Tz + 2990);
            // UtcTime already includes the header's zone offset.
            Assert.Equal(T0 + Tz, flight.Fixes[0].UtcTime);
            Assert.Equal(300, flight.Takeoff.Altitude, 0);
            Assert.Equal(1300, flight.MaxFix.Altitude, 0);
            Assert.Equal(300, flight.MinFix.Altitude, 0);
            Assert.True(((IFixCU)flight.Fixes[100]).Status.Contains(FixMode.Straight));

            // sunrise about 03:25 and sunset about 18:50 UTC in mid July at 46N 14E
            Assert.InRange(flight.Sunrise, 3 * 3600 + 10 * 60, 3 * 3600 + 40 * 60);
            Assert.InRange(flight.Sunset, 18 * 3600 + 35 * 60, 19 * 3600 + 5 * 60);

            ITaskCU task = flight.TaskItem;
            Assert.Equal(3, task.Stat.Count);
            Assert.Equal(new[] { "Gate", "Turn", "Gate" }, task.Stat.Select(s => s.taskpoint.Name));
            // The great-circle distance from Gate to Turn by the spherical law of cosines, with
            // the same R as the track.
            double leg = R * Math.Acos(Math.Sin(task[0].Latitude) * Math.Sin(task[1].Latitude)
                + Math.Cos(task[0].Latitude) * Math.Cos(task[1].Latitude) * Math.Cos(task[1].Longitude - task[0].Longitude));
            Assert.Equal(leg, task.Stat[1].Distance, 1);
            Assert.Equal(leg, task.Stat[2].Distance, 1);
            // The total distance in Stat[0] is the two legs.
            Assert.Equal(2 * leg, task.Stat[0].Distance, 1);
            Assert.Equal(T0 + Tz + 250, task.Stat[0].UtcTime);         // through the gate eastbound
            Assert.Equal(T0 + Tz + 2931, task.Stat[2].UtcTime);        // back through it, finish +1 s
            Assert.Equal(2 * leg / (2931 - 250), task.Stat[0].Speed, 6);
        }

        [Fact]
        public void Load_ScoresTheDistanceTowardsAMissedTurnPoint()
        {
            // With end and land both 20100 the loop stops on reaching 20100, so the glider lands
            // 18.6 km short of Turn.
            FlightCU flight = Load(TowAndGlide(20100, 20100).Ground(20100, 40));
            var stat = flight.TaskItem.Stat;
            Assert.Equal(2, stat.Count);
            Assert.Equal("Gate", stat[0].taskpoint.Name);
            Assert.Equal("Outlanding", stat[1].taskpoint.Name);
            // The outlanding is scored as the distance covered from the gate at x = 0.
            Assert.InRange(stat[0].Distance, 20100 - 5, 20100 + 5);
            Assert.Equal(flight.Landing.UtcTime, stat[1].UtcTime);
        }

        [Fact]
        public void Load_MeasuresAnAreaTaskThroughTheFurthestFixInTheArea()
        {
            var flight = new FlightCU();
            IgcTests.Parse(flight, TowAndGlide(40200, -1500).Ground(-1500, 40).ToString());
            // Clearing IsWpDist turns the points into areas, so the distance runs through the
            // furthest fix reached.
            flight.TaskItem.IsWpDist = false;
            flight.Load();
            var stat = flight.TaskItem.Stat;
            Assert.Equal(3, stat.Count);
            Assert.InRange(stat[1].Distance, 40200 - 3, 40200 + 3);     // turned 1.5 km beyond the turn point
            Assert.InRange(stat[0].Distance, 2 * 40200 - 6, 2 * 40200 + 6);
        }

        [Fact]
        public void Load_CountsOnlyAStartAfterTheOpeningTime()
        {
            var flight = new FlightCU();
            IgcTests.Parse(flight, TowAndGlide(40200, -1500).Ground(-1500, 40).ToString());
            // The only start is at 250 s, before the opening time, so nothing is scored.
            flight.TaskItem.NoStartBeforeTime = T0 + Tz + 600;     // the gate opens after the only start
            flight.Load();
            Assert.Empty(flight.TaskItem.Stat);
        }

        [Fact]
        public void Load_ScoresARandomOrderTaskWhoseFinishWasCrossedEarly()
        {
            // start at x = 0, turn point at 20 km, finish at 10 km: crossed on the way out and on the way back
            string task = "C150718080000150718000101\r\n" + string.Concat(new[] { -6000, 0, 20000, 10000, -6000 }
                .Select((x, i) => "C" + Track.Lat(0) + Track.Lon(x) + "P" + i + "\r\n"));
            var flight = new FlightCU();
            IgcTests.Parse(flight, TowAndGlide(20100, 9000, task).Ground(9000, 40).ToString());
            flight.TaskItem.IsRandomOrder = true;
            flight.Load();
            Assert.Equal(new[] { "P1", "P2", "P3" }, flight.TaskItem.Stat.Select(s => s.taskpoint.Name));
        }

        [Fact]
        public void Load_DropsANearMissOfTheStartBeforeTheRealStart()
        {
            // random order: start at x = 0, P2 20 km east, P3 and P4 west of the start; the glider passes 400 m short
            // of the start zone, turns P3 and P4, loops back east through the start, turns P2 and finishes
            int[] xs = { -6000, 0, 20000, -4000, -9000, 10000, -6000 }, ys = { 0, 0, 0, 7000, 0, 0, 0 };
            var t = new Track(Head + "C150718080000150718000101\r\n" + string.Concat(xs.Select((x, i) =>
                "C" + Track.Lat(ys[i]) + Track.Lon(x) + "P" + i + "\r\n"))).Ground(-6000, 6);
            for (int i = 1; i <= 7; i++) t.Fix(-6000 + 300 * i, 0, 300 + 1000 * i / 7.0);
            double px = -3900, py = 0, alt = 1300;
            foreach (int[] p in new[] { new[] { -3400, 0 }, new[] { -4000, 7000 }, new[] { -9000, 0 }, new[] { 2000, 0 },
                new[] { 4000, 6000 }, new[] { 6000, 0 }, new[] { 20100, 0 }, new[] { 9000, 0 } })
            {
                // Each segment is split into steps of at most 300 m, and each fix is 3 m lower
                // than the one before.
                int n = (int)Math.Ceiling(Math.Sqrt((p[0] - px) * (p[0] - px) + (p[1] - py) * (p[1] - py)) / 300);
                for (int k = 1; k <= n; k++) t.Fix(px + (p[0] - px) * k / n, py + (p[1] - py) * k / n, alt -= 3);
                px = p[0]; py = p[1];
            }
            var flight = new FlightCU();
            IgcTests.Parse(flight, t.Ground(9000, 40).ToString());
            flight.TaskItem.IsRandomOrder = true;
            flight.Load();
            Assert.Equal(new[] { "P1", "P2", "P5" }, flight.TaskItem.Stat.Select(s => s.taskpoint.Name));
        }

        /// <summary>
        /// A minimal IEtap that only receives what Etap fills in.
        /// </summary>
        sealed class Leg : IEtap
        {
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
            public int Time { get; set; }
            public string dt { get; set; }
            public string dh { get; set; }
            public string w { get; set; }
            public string e { get; set; }
            public string v { get; set; }
            public string d { get; set; }
            public string netto { get; set; }
            public string ias { get; set; }
            public FixMode Mode { get; set; }
            public void Empty() { }
        }

        // takeoff at fix 4 and a short tow to fix 5, a glide east from fix 6, a thermal at 9 km (circling from fix 39),
        // a glide on and the landing
        static FlightCU GlideAndThermal()
        {
            var t = new Track(Head).Ground(0, 6);
            for (int i = 1; i <= 30; i++) t.Fix(300 * i, 0, 1000);
            // 30 fixes, 4 s apart, on a 100 m circle centred at (9000, -100): fixes 36 to 65.
            for (int i = 1; i <= 30; i++) t.Fix(9000 + 100 * Math.Sin(i * 0.5), 100 * Math.Cos(i * 0.5) - 100, 1000, 4);
            // A glide from 9300 to 18000 m, losing 23 m a fix: fixes 66 to 95.
            for (int i = 1; i <= 30; i++) t.Fix(9000 + 300 * i, 0, 1000 - 23 * i);
            FlightCU flight = Load(t.Ground(18000, 20));
            flight.EtapItem = new Leg { Mode = FixMode.Straight };
            return flight;
        }

        [Fact]
        public void Etap_MeasuresTheGlideAroundAFixFromTheReleaseToTheThermal()
        {
            FlightCU flight = GlideAndThermal();
            // Fix 20 lies in the first glide.
            flight.Etap(20);
            Assert.Equal(5, flight.EtapItem.StartIndex);
            Assert.Equal(39, flight.EtapItem.EndIndex);
            Assert.Equal(flight.Fixes[39].UtcTime - flight.Fixes[6].UtcTime, int.Parse(flight.EtapItem.dt));
            // Fix 6 at x = 300 to fix 35 at x = 9000 is 8700 m. The range allows 150 to 250 m more
            // in the circle before fix 39.
            Assert.InRange(double.Parse(flight.EtapItem.d, CultureInfo.InvariantCulture), 8700 + 150, 8700 + 250);
        }

        [Fact]
        public void Etap_OfTheTakeoffEndsWithTheTow()
        {
            FlightCU flight = GlideAndThermal();
            flight.Etap(flight.Takeoff.Index);
            Assert.Equal(4, flight.EtapItem.StartIndex);
            Assert.Equal(6, flight.EtapItem.EndIndex);
        }

        [Fact]
        public void Calculate_MarksCirclingWithItsDirectionAndEngineRuns()
        {
            var t = new Track("HFDTE150718\r\nI013638ENL\r\n");
            for (int i = 0; i < 6; i++) t.Fix(0, 0, 300, 10, 20);
            // ENL is 900 for the first 12 climb fixes and 20 elsewhere.
            for (int i = 1; i <= 20; i++) t.Fix(300 * i, 0, 300 + 30 * i, 10, i <= 12 ? 900 : 20);   // engine climb
            int straightEnd = t.Time;
            // 30 fixes, 4 s apart, circling right (clockwise) on a 100 m circle
            for (int i = 1; i <= 30; i++)
            {
                // The angle grows by 2π·4/25 a fix, one turn every 25 s. Starting north at sin 0
                // and cos 1, it moves east, which is clockwise.
                double a = i * 2 * Math.PI * 4 / 25;
                t.Fix(6100 + 100 * Math.Sin(a), 100 * Math.Cos(a) - 100, 900 + i, 4, 20);
            }
            for (int i = 1; i <= 20; i++) t.Fix(6100 + 300 * i, -200, 900 - 10 * i, 10, 20);
            for (int i = 0; i < 40; i++) t.Fix(12100, -200, 300, 10, 20);

            var flight = new FlightCU();
            IgcTests.Parse(flight, t.ToString());
            flight.Calculate();

            var fixes = flight.Fixes.Cast<IFixCU>().ToList();
            // The 15th circling fix, well inside the turn.
            IFixCU circling = fixes.First(f => f.UtcTime == straightEnd + 15 * 4);
            Assert.True(circling.Status.Contains(FixMode.Circling | FixMode.Right));
            Assert.False(circling.Status.Contains(FixMode.Left));
            // 100 s after the circle, the tenth fix of the straight glide.
            Assert.True(fixes.First(f => f.UtcTime == straightEnd + 30 * 4 + 100).Status.Contains(FixMode.Straight));

            // Fix 10 is the fifth climb fix, with ENL 900.
            Assert.True(fixes[10].Status.Contains(FixMode.EngineOn | FixMode.NoSoaring));
            // Fix 30 is a circling fix with ENL 20.
            Assert.False(fixes[30].Status.Contains(FixMode.EngineOn));
            Assert.InRange(flight.EngineTime, 100, 150);      // engine ran for 12 to 13 fixes
        }

        [Fact]
        public void NewFix_CopiesTheSiuVoltageOfACuFix()
        {
            var fix = new SeeYouStructure.FixImplementation.FixCU { SIU = 12.5, GSP = 30 };
            // NewFix copies the SIU and GSP values of a FixCU into the new fix.
            var copy = (IFixCU)new FlightCU().NewFix(fix);
            Assert.Equal(12.5, copy.SIU);
            Assert.Equal(30, copy.GSP);
        }

        [Fact]
        public void Calculate_RejectsAFlightWithoutFixes()
        {
            // Calculate on a flight with no fixes throws a plain Exception with this exact
            // message.
            var ex = Assert.Throws<Exception>(() => new FlightCU().Calculate());
            Assert.Equal("Flight file is empty!", ex.Message);
        }
    }
}

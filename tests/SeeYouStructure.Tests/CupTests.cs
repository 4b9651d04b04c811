/*
 * Checks CupParser's reading and writing of the waypoint-and-task text format. The format has an
 * optional "<!" line with continent and version, a header row naming the columns, one
 * comma-separated row per waypoint with quoted text fields, and an optional "-----Related
 * Tasks-----" section. Each task row in that section can be followed by an Options line and
 * ObsZone lines. Load fills caller-supplied lists and returns the continent and version. Save
 * writes the same lists back out, and the round-trip test loads that output again and compares it
 * field by field. Angles come out in radians, distances in metres and times in seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SeeYouStructure;
using SeeYouStructure.FixImplementation;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class CupTests
    {
        const double Deg = Math.PI / 180.0;

        /// <summary>
        /// The blank line between Bled and Kranj is skipped, so three waypoints load. Kranj's S and
        /// W hemispheres test negative coordinates.
        /// </summary>
        const string Cup =
            "<!name=Europe;version=1.2\r\n" +
            "name,code,country,lat,lon,elev,style,rwdir,rwlen,freq,desc\r\n" +
            "\"Lesce\",LJBL,SI,4621.400N,01410.433E,504.0m,5,130,1140.0m,\"123.500\",\"Home, sweet\"\r\n" +
            "\"Bled\",BLED,SI,4622.000N,01406.000E,1640ft,1,,,,\r\n" +
            "\r\n" +
            "\"Kranj\",KRAN,SI,4614.500S,01421.500W,385.0m,1,,,,\r\n" +
            "-----Related Tasks-----\r\n" +
            "\"Out and back\",\"Lesce\",\"Lesce\",\"Kranj\",\"Lesce\",\"Lesce\"\r\n" +
            "Options,NoStart=12:30:00,TaskTime=03:00:00,WpDis=False,NearDis=0.7km,Bonus=0.2\r\n" +
            "ObsZone=0,Style=2,R1=5km,A1=180,Line=1\r\n" +
            "ObsZone=1,Style=1,R1=500m,A1=45,AAT=1,Autonext=0,Lat=4614.600S,Lon=01421.600W\r\n" +
            "ObsZone=2,Style=3,R1=3km,A12=90.5\r\n";

        static CupParser.ContinentVersion Load(string text, List<IWaypoint> points, List<ITaskLX> tasks)
        {
            // The text is encoded as ASCII into a MemoryStream and parsed with the same encoding.
            return CupParser.Load(new MemoryStream(Encoding.ASCII.GetBytes(text)), points, tasks, Encoding.ASCII);
        }

        [Fact]
        public void Load_ReadsWaypointsAndTaskWithZonesAndOptions()
        {
            var points = new List<IWaypoint>();
            var tasks = new List<ITaskLX>();
            var cv = Load(Cup, points, tasks);

            Assert.Equal("Europe", cv.Continent);
            Assert.Equal("1.2", cv.Version);

            Assert.Equal(3, points.Count);
            IWaypoint lesce = points[0];
            Assert.Equal("Lesce", lesce.Name);
            Assert.Equal("LJBL", lesce.Code);
            Assert.Equal("SI", lesce.Country);
            // "4621.400N" is 46 degrees and 21.400 minutes, so (46 + 21.4/60) degrees, converted
            // to radians.
            Assert.Equal((46 + 21.4 / 60) * Deg, lesce.Latitude, 9);
            Assert.Equal((14 + 10.433 / 60) * Deg, lesce.Longitude, 9);
            Assert.Equal(504.0, lesce.Elevation);
            // Style column 5 maps to AirfieldSolid.
            Assert.Equal(WaypointStyle.AirfieldSolid, lesce.WpStyle);
            // The runway direction is read in degrees and stored in radians. The runway length
            // "1140.0m" is stored in metres.
            Assert.Equal(130 * Deg, lesce.RunwayDirection, 9);
            Assert.Equal(1140.0, lesce.RunwayLength);
            Assert.Equal("123.500", lesce.AirportFrequency);
            // The comma inside the quoted description stays part of the field.
            Assert.Equal("Home, sweet", lesce.Description);
            // An elevation in feet is converted to metres: 1640 × 0.3048 = 499.872.
            Assert.Equal(1640 * 0.3048, points[1].Elevation, 6);
            // S latitudes and W longitudes are stored as negative values.
            Assert.Equal(-(46 + 14.5 / 60) * Deg, points[2].Latitude, 9);
            Assert.Equal(-(14 + 21.5 / 60) * Deg, points[2].Longitude, 9);

            // The task row is name, takeoff, the task points, then landing. Six fields therefore
            // give three task points.
            ITaskLX task = Assert.Single(tasks);
            Assert.Equal("Out and back", task.Name);
            Assert.Equal("Lesce", task.Takeoff.Name);
            Assert.Equal("Lesce", task.Landing.Name);
            Assert.Equal(new[] { "Lesce", "Kranj", "Lesce" }, new[] { task[0].Name, task[1].Name, task[2].Name });
            // Task points take their coordinates from the waypoint of the same name.
            Assert.Equal(points[2].Latitude, task[1].Latitude);
            Assert.Equal(points[0].Longitude, task[2].Longitude);

            // NoStart=12:30:00 becomes 45000 seconds.
            Assert.Equal(12 * 3600 + 30 * 60, task.NoStartBeforeTime);
            Assert.Equal(3 * 3600, task.TaskTime);
            Assert.False(task.IsWpDist);
            // NearDis=0.7km becomes 700 metres.
            Assert.Equal(700.0, task.NearDis, 6);
            Assert.Equal(0.2, task.Bonus);

            // "ObsZone=n" addresses the task point at index n, counted from 0.
            IObservationZone start = task[0].OZ, tp = task[1].OZ, finish = task[2].OZ;
            // Style=2 becomes Next, R1=5km becomes 5000 m and A1=180 becomes π.
            Assert.Equal(ObservationZoneStyle.Next, start.Style);
            Assert.Equal(5000, start.R1);
            Assert.Equal(Math.PI, start.A1, 9);
            Assert.True(start.LineOnly);
            // Style=1 becomes Symmetric and A1=45 becomes π/4. AAT=1 and Autonext=0 set the two
            // flags.
            Assert.Equal(ObservationZoneStyle.Symmetric, tp.Style);
            Assert.Equal(500, tp.R1);
            Assert.Equal(Math.PI / 4, tp.A1, 9);
            Assert.True(tp.IsAAT);
            Assert.False(tp.IsAutoNext);
            // The zone's own Lat/Lon give the area centre, negative because of S and W.
            Assert.Equal(-(46 + 14.6 / 60) * Deg, tp.AATLat, 9);
            Assert.Equal(-(14 + 21.6 / 60) * Deg, tp.AATLon, 9);
            // Style=3 becomes Prev. A12 is read in degrees, fractions included.
            Assert.Equal(ObservationZoneStyle.Prev, finish.Style);
            Assert.Equal(3000, finish.R1);
            Assert.Equal(90.5 * Deg, finish.A12, 9);
        }

        [Fact]
        public void Load_GivesEveryTaskOfTheFileItsTakeoffLandingZonesAndOptions()
        {
            // The Options and ObsZone lines belong to the task row above them. The second task has
            // none of its own.
            const string cup =
                "name,code,country,lat,lon,elev,style,rwdir,rwlen,freq,desc\r\n" +
                "\"Zell am See\",LOWZ,AT,4717.550N,01247.500E,753.0m,5,,,,\r\n" +
                "\"Mauterndorf\",LOSM,AT,4708.000N,01341.800E,1110.0m,5,,,,\r\n" +
                "\"Niederoeblarn\",LOGO,AT,4728.700N,01400.500E,640.0m,5,,,,\r\n" +
                "-----Related Tasks-----\r\n" +
                "\"Tri A\",\"Zell am See\",\"Zell am See\",\"Mauterndorf\",\"Niederoeblarn\",\"Zell am See\",\"Zell am See\"\r\n" +
                "Options,NoStart=10:30\r\n" +
                "ObsZone=1,Style=1,R1=500m\r\n" +
                "\"Out B\",\"Zell am See\",\"Zell am See\",\"Mauterndorf\",\"Zell am See\",\"Zell am See\"\r\n";
            var tasks = new List<ITaskLX>();
            Load(cup, new List<IWaypoint>(), tasks);

            Assert.Equal(2, tasks.Count);
            foreach (TaskLX task in tasks)
            {
                Assert.Equal("Zell am See", task.Takeoff.Name);
                Assert.Equal("Zell am See", task.Landing.Name);
                // Geometry() works out the task's Description from its points.
                task.Geometry();
            }
            Assert.Equal(new[] { "Zell am See", "Mauterndorf", "Niederoeblarn", "Zell am See" }, tasks[0].Select(tp => tp.Name));
            Assert.Equal(TaskType.BasicTriangle, ((TaskLX)tasks[0]).Description);
            Assert.Equal(500, tasks[0][1].OZ.R1);
            // NoStart=10:30, with no seconds, becomes 37800 seconds.
            Assert.Equal(10 * 3600 + 30 * 60, tasks[0].NoStartBeforeTime);
            // "Out B" has three task points between its takeoff and landing.
            Assert.Equal(3, tasks[1].Count);
            Assert.Equal(TaskType.OutAndReturn, ((TaskLX)tasks[1]).Description);
        }

        [Fact]
        public void Load_GivesTaskPointsTheirOwnCopyOfTheWaypointFields()
        {
            var points = new List<IWaypoint>();
            var tasks = new List<ITaskLX>();
            // The columns come in a different order and include userdata, pics and one more,
            // "extra", whose value ends up in Other.
            Load("name,lat,lon,userdata,pics,extra\r\n\"A\",4600.000N,01400.000E,\"note\",\"a.jpg\",\"x\"\r\n" +
                "-----Related Tasks-----\r\n\"T\",\"A\",\"A\",\"A\"\r\n", points, tasks);
            ITaskPoint tp = tasks[0][0];
            Assert.Equal("note", tp.UserData);
            Assert.Equal("a.jpg", tp.Pictures);
            tp.Other.Add("y");
            // Adding to the task point's Other leaves the waypoint's list unchanged, so each holds
            // its own list.
            Assert.Equal(new[] { "x" }, points[0].Other);
        }

        [Fact]
        public void Load_ReadsAnAreaFlagSetOff()
        {
            var tasks = new List<ITaskLX>();
            Load(Cup.Replace("AAT=1", "AAT=0"), new List<IWaypoint>(), tasks);
            Assert.False(tasks[0][1].OZ.IsAAT);
        }

        [Fact]
        public void Save_WritesWhatLoadReadsBack()
        {
            var points = new List<IWaypoint>();
            var tasks = new List<ITaskLX>();
            Load(Cup, points, tasks);
            ITaskLX task = tasks[0];
            // These task options are absent from the file, so setting them here checks that Save
            // writes them and Load reads them back.
            task.IsMinDist = false;
            task.StartOnEntry = true;
            task.MultiStart = true;
            task.Finish1000m = true;
            task.StartMaxGsp = 40;
            task.StartBelowTimer = 300;

            var ms = new MemoryStream();
            CupParser.Save(ms, points, tasks, new CupParser.ContinentVersion { Continent = "Europe", Version = "2" },
                Encoding.ASCII, false);
            string text = Encoding.ASCII.GetString(ms.ToArray());
            // Task rows end with Environment.NewLine.
            Assert.Contains("\"Out and back\",\"Lesce\",\"Lesce\",\"Kranj\",\"Lesce\",\"Lesce\"" + Environment.NewLine, text);
            Assert.Contains(",AAT=1,", text);

            var points2 = new List<IWaypoint>();
            var tasks2 = new List<ITaskLX>();
            var cv = Load(text, points2, tasks2);
            Assert.Equal("2", cv.Version);

            Assert.Equal(points.Count, points2.Count);
            for (int i = 0; i < points.Count; i++)
            {
                Assert.Equal(points[i].Name, points2[i].Name);
                Assert.Equal(points[i].Latitude, points2[i].Latitude, 9);
                Assert.Equal(points[i].Longitude, points2[i].Longitude, 9);
                // Elevations need only agree to one decimal place.
                Assert.Equal(points[i].Elevation, points2[i].Elevation, 1);
                Assert.Equal(points[i].WpStyle, points2[i].WpStyle);
                Assert.Equal(points[i].Description, points2[i].Description);
            }
            Assert.Equal(points[0].RunwayDirection, points2[0].RunwayDirection, 9);
            Assert.Equal(points[0].RunwayLength, points2[0].RunwayLength);

            ITaskLX task2 = Assert.Single(tasks2);
            Assert.Equal(task.Name, task2.Name);
            Assert.Equal(task.Count, task2.Count);
            Assert.Equal("Lesce", task2.Takeoff.Name);
            Assert.Equal("Lesce", task2.Landing.Name);
            for (int i = 0; i < task.Count; i++)
            {
                Assert.Equal(task[i].Name, task2[i].Name);
                Assert.Equal(task[i].OZ.Style, task2[i].OZ.Style);
                Assert.Equal(task[i].OZ.R1, task2[i].OZ.R1);
                Assert.Equal(task[i].OZ.A1, task2[i].OZ.A1, 9);
                // A12 is compared to three decimal places.
                Assert.Equal(task[i].OZ.A12, task2[i].OZ.A12, 3);
                Assert.Equal(task[i].OZ.LineOnly, task2[i].OZ.LineOnly);
                Assert.Equal(task[i].OZ.IsAAT, task2[i].OZ.IsAAT);
                Assert.Equal(task[i].OZ.IsAutoNext, task2[i].OZ.IsAutoNext);
            }
            Assert.Equal(task[1].OZ.AATLat, task2[1].OZ.AATLat, 9);

            Assert.Equal(task.NoStartBeforeTime, task2.NoStartBeforeTime);
            Assert.Equal(task.TaskTime, task2.TaskTime);
            Assert.Equal(task.IsWpDist, task2.IsWpDist);
            Assert.Equal(task.IsMinDist, task2.IsMinDist);
            Assert.Equal(task.NearDis, task2.NearDis, 6);
            Assert.Equal(task.NearAlt, task2.NearAlt, 6);
            Assert.Equal(task.MaxPts, task2.MaxPts);
            Assert.Equal(task.Bonus, task2.Bonus);
            Assert.Equal(task.StartOnEntry, task2.StartOnEntry);
            Assert.Equal(task.MultiStart, task2.MultiStart);
            Assert.Equal(task.Finish1000m, task2.Finish1000m);
            Assert.Equal(task.StartMaxGsp, task2.StartMaxGsp, 6);
            Assert.Equal(task.StartBelowTimer, task2.StartBelowTimer);
            Assert.Equal(task.StartMaxAlt, task2.StartMaxAlt);
        }

        [Fact]
        public void Save_DefinesATaskPointMissingFromTheWaypoints()
        {
            var points = new List<IWaypoint>();
            var tasks = new List<ITaskLX>();
            Load(Cup, points, tasks);
            // Kranj is still a task point, so Save has to write the point's definition itself.
            // Loading with an empty waypoint list then still yields its latitude.
            points.RemoveAt(2);     // Kranj
            var ms = new MemoryStream();
            CupParser.Save(ms, points, tasks, null, Encoding.ASCII, true);

            var tasks2 = new List<ITaskLX>();
            Load(Encoding.ASCII.GetString(ms.ToArray()), new List<IWaypoint>(), tasks2);
            Assert.Equal(tasks[0][1].Latitude, tasks2[0][1].Latitude, 9);
        }

        [Fact]
        public void Load_ReadsTheZoneOfAPointPastTheNinth()
        {
            var tasks = new List<ITaskLX>();
            // "Long" has 12 task points alternating Bled and Lesce, so index 10 is Bled.
            // "ObsZone=10" must be read as two digits.
            Load(Cup.Substring(0, Cup.IndexOf("\"Out")) + "\"Long\",\"Lesce\"" + string.Concat(Enumerable.Repeat(",\"Bled\",\"Lesce\"", 6)) +
                ",\"Lesce\"\r\nObsZone=10,Style=1,R1=500m\r\n", new List<IWaypoint>(), tasks);
            Assert.Equal(500, tasks[0][10].OZ.R1);
            // Point 1 keeping its default shows that "10" was not taken as "1".
            Assert.NotEqual(500, tasks[0][1].OZ.R1);
        }

        [Fact]
        public void Load_WithoutTaskSectionGivesOnlyWaypoints()
        {
            var points = new List<IWaypoint>();
            var tasks = new List<ITaskLX>();
            var cv = Load("name,lat,lon\r\n\"A\",4600.000N,01400.000E\r\n", points, tasks);
            // Without a "<!" line the continent stays null.
            Assert.Null(cv.Continent);
            Assert.Equal("A", Assert.Single(points).Name);
            Assert.Empty(tasks);
        }

        [Fact]
        public void Load_RejectsALineWithMissingFields()
        {
            // The header names four columns but the row has three fields, so loading throws.
            var ex = Assert.Throws<Exception>(() =>
                Load("name,code,lat,lon\r\n\"A\",4600.000N,01400.000E\r\n", new List<IWaypoint>(), new List<ITaskLX>()));
            Assert.Contains("Incomplete or invalid data file", ex.Message);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SeeYouStructure;
using SeeYouStructure.FixImplementation;
using SeeYouStructure.FlightImplementation;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class IgcTests
    {
        const double Deg = Math.PI / 180.0;
        /// <summary>
        /// IGC coordinates are degrees and decimal minutes: "4621400N" is 46 degrees 21.400
        /// minutes. The expected values are built the same way and then turned into radians.
        /// </summary>
        static readonly double LesceLat = (46 + 21.4 / 60) * Deg, LesceLon = (14 + 10.433 / 60) * Deg;
        static readonly double KranjLat = (46 + 14.5 / 60) * Deg, KranjLon = (14 + 21.5 / 60) * Deg;

        /// <summary>
        /// The first C record holds the declaration date and time as DDMMYYHHMMSS, then the flight
        /// date, a four-digit task id and the turn point count. The takeoff, start, turn point,
        /// finish and landing lines follow in that order.
        /// </summary>
        const string Declaration =
            "C150718103000150718000101\r\n" +
            "C4621400N01410433ELesce\r\n" +
            "C4621400N01410433EStart\r\n" +
            "C4614500N01421500EKranj\r\n" +
            "C4621400N01410433EFinish\r\n" +
            "C4621400N01410433ELesce\r\n";

        internal static int Parse(IFlight flight, string igc)
        {
            // 0 means every record was read, and a malformed record makes the result -1.
            return flight.Parse(new MemoryStream(Encoding.ASCII.GetBytes(igc)));
        }

        [Fact]
        public void Parse_ReadsHeaderFixesAndDeclaration()
        {
            string igc =
                "ALXNABCFLIGHT:1\r\n" +
                "HFDTE150718\r\n" +
                "HFFXA035\r\n" +
                "HFPLTPILOTINCHARGE:Jan Novak\r\n" +
                "HFCM2CREW2:Ana Novak\r\n" +
                "HFGTYGLIDERTYPE:LS8\r\n" +
                "HFGIDGLIDERID:S5-1234\r\n" +
                "HFDTM100GPSDATUM:WGS-1984\r\n" +
                "HFFTYFRTYPE:LX Nano\r\n" +
                "HFGPS:uBlox\r\n" +
                "HFCIDCOMPETITIONID:JN\r\n" +
                "HFCCLCOMPETITIONCLASS:Standard\r\n" +
                "HFTZNTIMEZONE:2\r\n" +
                "I013638ENL\r\n" +
                Declaration +
                "B1010004621400N01410433EA0050000510012\r\n" +
                "B1010104614500S01421500WV0052000530300\r\n";

            var flight = new FlightCU();
            Assert.Equal(0, Parse(flight, igc));

            // The three letters after A select the manufacturer, and the rest of the line is the
            // serial.
            Assert.Equal("LX Navigation", flight.Manufacture);
            Assert.Equal("ABCFLIGHT:1", flight.Serial);
            Assert.Equal(new DateTime(2018, 7, 15), flight.UtcDate);
            Assert.Equal(35, flight.FXA);
            Assert.Equal("Jan Novak", flight.Pilot);
            Assert.Equal("Ana Novak", flight.CoPilot);
            Assert.Equal("LS8", flight.Glider);
            Assert.Equal("S5-1234", flight.Registration);
            Assert.Equal("WGS-1984", flight.GpsDatum);
            Assert.Equal("LX Nano", flight.FrType);
            Assert.Equal("uBlox", flight.GpsEng);
            Assert.Equal("JN", flight.Cnumber);
            Assert.Equal("Standard", flight.Cclass);
            // The hours in the TZN field become seconds, so 2 h gives 7200.
            Assert.Equal(7200, flight.TimeZoneOffset);

            Assert.Equal(2, flight.Fixes.Count);
            var f0 = (IFixCU)flight.Fixes[0];
            var f1 = (IFixCU)flight.Fixes[1];
            Assert.Equal(10 * 3600 + 10 * 60, f0.UtcTime);
            Assert.Equal(LesceLat, f0.Latitude, 9);
            Assert.Equal(LesceLon, f0.Longitude, 9);
            Assert.Equal(500, f0.Altitude);
            Assert.Equal(510, f0.GA);
            Assert.Equal(12, f0.ENL);
            // The FXA header value is copied onto every fix.
            Assert.Equal(35, f0.FXA);
            Assert.Equal(FixMode.Ok, f0.Status);
            // S and W hemispheres give negative radians, and validity V marks the fix as bad.
            Assert.Equal(-KranjLat, f1.Latitude, 9);
            Assert.Equal(-KranjLon, f1.Longitude, 9);
            Assert.Equal(FixMode.Bad, f1.Status);
            Assert.Equal(1, f1.Index);

            ITaskCU task = flight.TaskItem;
            Assert.Equal(new DateTime(2018, 7, 15, 10, 30, 0), task.DeclarationDate);
            Assert.Equal(new DateTime(2018, 7, 15), task.FlightDate);
            Assert.Equal(1, task.Id);
            Assert.Equal("Lesce", task.Takeoff.Name);
            Assert.Equal(TaskPointStyle.TakeOff, task.Takeoff.Style);
            Assert.Equal("Lesce", task.Landing.Name);
            Assert.Equal(TaskPointStyle.Landing, task.Landing.Style);
            Assert.Equal(new[] { "Start", "Kranj", "Finish" }, new[] { task[0].Name, task[1].Name, task[2].Name });
            Assert.Equal(KranjLat, task[1].Latitude, 9);
            Assert.Equal(KranjLon, task[1].Longitude, 9);

            // a plain flight keeps time, position and altitude and skips the declaration
            var plain = new Flight();
            Assert.Equal(0, Parse(plain, igc));
            Assert.Equal(2, plain.Fixes.Count);
            // A plain Flight builds FixUtc fixes, without the CU fields such as GA or ENL.
            Assert.IsType<FixUtc>(plain.Fixes[1]);
            // Altitude is the pressure altitude field, 00520.
            Assert.Equal(520, plain.Fixes[1].Altitude);
            Assert.Equal(10 * 3600 + 10 * 60 + 10, plain.Fixes[1].UtcTime);
        }

        [Fact]
        public void EncodeDeclaration_IsReadBackByParse()
        {
            var info = new FlightCU
            {
                UtcDate = new DateTime(2018, 7, 15),
                FXA = 35,
                Pilot = "Jan Novak",
                Glider = "LS8",
                Registration = "S5-1234",
                Cnumber = "JN",
                Cclass = "Standard",
                TimeZoneOffset = 7200
            };
            var task = new TaskLX { DeclarationDate = new DateTime(2018, 7, 14, 18, 0, 0), Id = 7 };
            foreach (var p in new[] { Tuple.Create("Lesce", LesceLat, LesceLon), Tuple.Create("Kranj", KranjLat, KranjLon),
                                      Tuple.Create("Lesce", LesceLat, LesceLon) })
                task.Add(new TaskPoint { Name = p.Item1, Latitude = p.Item2, Longitude = p.Item3 });
            task.Takeoff = task[0];
            task.Landing = task[task.Count - 1];

            var ms = new MemoryStream();
            var writer = new StreamWriter(ms, Encoding.ASCII);
            IGCParser.EncodeHRecord(writer, info);
            IGCParser.EncodeCRecord(writer, task);
            string igc = Encoding.ASCII.GetString(ms.ToArray());

            Assert.Contains("HFDTE150718\r\n", igc);
            Assert.Contains("HFPLTPILOT:Jan Novak\r\n", igc);
            // The encoder writes zero takeoff and landing lines around the three task points,
            // writes the flight date as zeros, and counts one turn point. The id 7 becomes 0007.
            Assert.Contains("C140718180000000000000701\r\nC0000000N00000000E\r\nC4621400N01410433ELesce\r\n" +
                            "C4614500N01421500EKranj\r\nC4621400N01410433ELesce\r\nC0000000N00000000E\r\n", igc);

            var flight = new FlightCU();
            Assert.Equal(0, Parse(flight, igc));
            Assert.Equal(info.UtcDate, flight.UtcDate);
            Assert.Equal(35, flight.FXA);
            Assert.Equal("Jan Novak", flight.Pilot);
            Assert.Equal("LS8", flight.Glider);
            Assert.Equal("S5-1234", flight.Registration);
            Assert.Equal("JN", flight.Cnumber);
            Assert.Equal("Standard", flight.Cclass);
            Assert.Equal(7200, flight.TimeZoneOffset);

            ITaskCU read = flight.TaskItem;
            Assert.Equal(task.DeclarationDate, read.DeclarationDate);
            // When the flight date is written as zeros, the declaration date is read back as the
            // flight date.
            Assert.Equal(task.DeclarationDate, read.FlightDate);
            Assert.Equal(7, read.Id);
            Assert.Equal(3, read.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(task[i].Name, read[i].Name);
                Assert.Equal(task[i].Latitude, read[i].Latitude, 9);
                Assert.Equal(task[i].Longitude, read[i].Longitude, 9);
            }
            // The zero takeoff and landing lines read back as a point with no name at latitude 0.
            Assert.Equal("", read.Takeoff.Name);
            Assert.Equal(0, read.Landing.Latitude);

            // With true as the second argument, an over-long header line is cut until it is 78
            // characters long.
            Assert.Equal(78, IGCParser.EnsureIgcLineLength("HFPLTPILOT:" + new string('x', 80) + "\r\n", true).Length);
        }

        /// <summary>
        /// The two-digit years 18 and 03 fall in the 2000s and 99 falls in the 1900s. The DATE:
        /// form with a trailing flight number is read too.
        /// </summary>
        [Theory]
        [InlineData("HFDTE150718", 2018, 7, 15)]
        [InlineData("HFDTE150799", 1999, 7, 15)]
        [InlineData("HFDTEDATE:010203,01", 2003, 2, 1)]
        public void Parse_DateTakesTheCenturyFromTheYear(string record, int year, int month, int day)
        {
            var flight = new Flight();
            Assert.Equal(0, Parse(flight, record + "\r\n"));
            Assert.Equal(new DateTime(year, month, day), flight.UtcDate);
        }

        /// <summary>
        /// Each case has a non-digit in a numeric field, a bad extension count, or an impossible
        /// day and month. The result turns -1 but parsing goes on, so the following B record still
        /// adds its fix.
        /// </summary>
        [Theory]
        [InlineData("B10x0004621400N01410433EA0050000510")]
        [InlineData("B1010004621x00N01410433EA0050000510")]
        [InlineData("B1010004621400N01410433EA00x0000510")]
        [InlineData("IXX")]
        [InlineData("HFDTE321318")]
        public void Parse_MalformedRecordSetsResultMinusOne(string record)
        {
            var flight = new FlightCU();
            Assert.Equal(-1, Parse(flight, record + "\r\nB1010004621400N01410433EA0050000510\r\n"));
            Assert.Single(flight.Fixes);
        }

        [Fact]
        public void Parse_ExtensionsOfBAndKRecordsFillTheFix()
        {
            var flight = new FlightCU();
            Parse(flight,
                "I023638ENL3941GSP\r\n" +
                "J020810WDI1113WVE\r\n" +
                "B1010004621400N01410433EA0050000510012090\r\n" +
                "K101000090036\r\n");
            var fix = (IFixCU)Assert.Single(flight.Fixes);
            Assert.Equal(12, fix.ENL);
            Assert.Equal(25.0, fix.GSP, 6);          // 90 km/h
            Assert.Equal(10.0, fix.WX, 6);           // 36 km/h from the east
            Assert.Equal(0.0, fix.WY, 6);
        }

        [Fact]
        public void Parse_SkipsBRecordsShorterThanAFixOrItsExtensions()
        {
            // A B record too short for the GPS altitude, or for the last declared extension (GSP
            // ends at byte 41), is dropped without setting the result to -1.
            var flight = new FlightCU();
            Assert.Equal(0, Parse(flight,
                "I023638ENL3941GSP\r\n" +
                "B1010004621400N01410433EA00500\r\n" +                   // no GPS altitude
                "B1010054621400N01410433EA0050000\r\n" +                // short GPS altitude
                "B1010104621400N01410433EA0050000510012090\r\n" +
                "B1010204621400N01410433EA0050000510012\r\n" +           // ends before GSP
                "B1010304621400N01410433EA0050000510012090\r\n"));
            // These are 10:10:10 and 10:10:30 in seconds of the day.
            Assert.Equal(new[] { 36610, 36630 }, flight.Fixes.Select(f => f.UtcTime));
        }

        [Fact]
        public void IsFlightSigned_LooksForTheClosingGRecord()
        {
            // The empty last line after the G record still counts as signed.
            Assert.True(Globals.IsFlightSigned(new List<string> { "AXXX001", "B1010004621400N01410433EA0050000510", "GA1B2C3", "" }));
        }

        [Fact]
        public void TypeOfFlight_IgnoresTheCaseOfTheExtension()
        {
            // The upper-case .IGC extension is still recognised, even though the file itself is
            // empty.
            string path = Path.Combine(Path.GetTempPath(), "flight.IGC");
            File.WriteAllText(path, "");
            using (var f = File.OpenRead(path))
                Assert.Equal(FlightType.IGC, Globals.TypeOfFlight(f));
            File.Delete(path);
        }

        [Fact]
        public void Parse_SeeYouRecordsSetTaskOptionsAndZones()
        {
            var flight = new FlightCU();
            // OZ=-1 applies to the start and OZ=0 to the first turn point. Style 2 selects Next
            // and Style 1 selects Symmetric. A1 is in degrees, and R1 is in metres.
            Parse(flight, Declaration +
                "LSEEYOU OZ=-1,Style=2,R1=5000m,A1=180,Line=1\r\n" +
                "LSEEYOU OZ=0,Style=1,R1=500m,A1=45,AAT=0\r\n" +
                "LSEEYOU TSK,NoStart=12:30:00,TaskTime=03:00:00,WpDis=False,NearDis=0.7km\r\n" +
                "LCU::NOut and back\r\n");
            ITaskCU task = flight.TaskItem;
            Assert.Equal("Out and back", task.Name);
            Assert.Equal(ObservationZoneStyle.Next, task[0].OZ.Style);
            Assert.Equal(5000, task[0].OZ.R1);
            Assert.Equal(Math.PI, task[0].OZ.A1, 9);
            Assert.True(task[0].OZ.LineOnly);
            Assert.Equal(ObservationZoneStyle.Symmetric, task[1].OZ.Style);
            Assert.Equal(500, task[1].OZ.R1);
            Assert.Equal(Math.PI / 4, task[1].OZ.A1, 9);
            Assert.False(task[1].OZ.IsAAT);
            // Times become seconds of the day, NearDis 0.7km becomes 700 m, and LCU::N gives the
            // task name.
            Assert.Equal(12 * 3600 + 30 * 60, task.NoStartBeforeTime);
            Assert.Equal(3 * 3600, task.TaskTime);
            Assert.False(task.IsWpDist);
            Assert.Equal(700, task.NearDis, 6);
        }
    }
}

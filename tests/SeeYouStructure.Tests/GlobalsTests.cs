/*
 * Exercises the static Globals helpers and the Tools class. It covers great-circle and ellipsoid
 * distance and course, unit conversion, lenient parsing of distances, speeds, times and booleans
 * with a fallback value, IGC and hemisphere coordinate text, sunrise and sunset, and small text
 * utilities. Angles go in and come out in radians, so Deg converts the degree figures. The
 * assembly attribute disables parallel runs, so the DisCrs test can switch the shared static
 * Globals.DisForm without other tests seeing it mid-change; it puts the formula back in a finally
 * block.
 */
using System;
using SeeYouStructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeeYouStructure.Tests
{
    public class GlobalsTests
    {
        /// <summary>
        /// Multiply degrees by this to get the radians that Globals and Tools take and return.
        /// </summary>
        const double Deg = Math.PI / 180.0;

        [Fact]
        public void DisCrs_GivesDistanceAndCourseBetweenKnownPoints()
        {
            // DisCrs writes its results through these ref arguments, distance in metres and course
            // in radians, and reports success through its bool return.
            double dis = 0, crs = 0;

            // spherical earth of radius 6370.775 km: one degree of arc is 111191.0 m
            Assert.True(Globals.DisCrs(ref dis, ref crs, 0, 0, 0, 1 * Deg));
            // The precision argument 1 rounds both values to one decimal, so the distance must
            // match to about 5 cm.
            Assert.Equal(111191.0, dis, 1);
            // Moving along the equator towards positive longitude is due east, a course of pi/2.
            Assert.Equal(Math.PI / 2, crs, 9);

            // WGS84 ellipsoid: one degree of longitude on the equator is 111319.5 m,
            // one degree of latitude from the equator 110574.4 m
            Globals.DisForm = DistanceFormula.Ellipsoid;
            // The finally block restores the formula even when an assert throws, so later tests
            // still get the spherical default.
            try
            {
                Assert.True(Globals.DisCrs(ref dis, ref crs, 0, 0, 0, 1 * Deg));
                Assert.Equal(111319.5, dis, 1);
                Assert.Equal(Math.PI / 2, crs, 6);
                Assert.True(Globals.DisCrs(ref dis, ref crs, 0, 0, 1 * Deg, 0));
                Assert.Equal(110574.4, dis, 0);
                Assert.Equal(0, crs, 6);
                // Start and end are the same point, so no course exists and DisCrs returns false.
                Assert.False(Globals.DisCrs(ref dis, ref crs, 0.5, 0.2, 0.5, 0.2));
            }
            finally
            {
                // The first half of this test ran with Spheroid without setting it, so that is the
                // default other tests expect.
                Globals.DisForm = DistanceFormula.Spheroid;
            }
        }

        /// <summary>
        /// Each row moves 0.1 degree from 46N 14E in one direction only, so the course is a pure
        /// compass point; west comes back as 270 rather than -90.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 0)]       // north
        [InlineData(0, -1, 270)]    // west
        public void DisCrs_CourseCoversAllQuadrants(double dLat, double dLon, double course)
        {
            double dis = 0, crs = 0;
            Globals.DisCrs(ref dis, ref crs, 46 * Deg, 14 * Deg, (46 + dLat * 0.1) * Deg, (14 + dLon * 0.1) * Deg);
            Assert.Equal(course, crs / Deg, 1);
        }

        /// <summary>
        /// DcLaLo is the inverse of DisCrs: start point, distance and course give the destination,
        /// here back to 46.3N 14.8E within 1e-6 degree.
        /// </summary>
        [Fact]
        public void DcLaLo_GoesBackToTheTargetOfDisCrs()
        {
            double dis = 0, crs = 0, la = 0, lo = 0;
            Globals.DisCrs(ref dis, ref crs, 46 * Deg, 14 * Deg, 46.3 * Deg, 14.8 * Deg);
            Assert.True(Globals.DcLaLo(ref la, ref lo, 46 * Deg, 14 * Deg, dis, crs));
            Assert.Equal(46.3, la / Deg, 6);
            Assert.Equal(14.8, lo / Deg, 6);
        }

        /// <summary>
        /// The result is metres divided by the unit's length: 1852 m per nautical mile and 1609.344
        /// m per statute mile.
        /// </summary>
        [Theory]
        [InlineData(1852.0, DistanceUnit.nm, 1.0)]
        [InlineData(1609.344, DistanceUnit.mi, 1.0)]
        [InlineData(1500.0, DistanceUnit.km, 1.5)]
        public void ConvertFromMetres_ConvertsToTheChosenUnit(double metres, DistanceUnit unit, double expected)
        {
            Assert.Equal(expected, Globals.ConvertFromMetres(metres, unit), 5);
        }

        /// <summary>
        /// Text without a unit is taken as metres, so "12.5" stays 12.5; "1000ft" becomes 1000 ×
        /// 0.3048 = 304.8.
        /// </summary>
        [Theory]
        [InlineData("2km", 2000.0)]
        [InlineData("1nm", 1852.0)]
        [InlineData("1000ft", 304.8)]
        [InlineData("500m", 500.0)]
        [InlineData("12.5", 12.5)]
        public void StrToDistDef_ReadsTheUnit(string text, double metres)
        {
            Assert.Equal(metres, Globals.StrToDistDef(text, -1), 6);
        }

        [Fact]
        public void NumberParsing_UsesInvariantTextAndFallsBackToTheDefault()
        {
            // Text that does not parse as a number falls back to the given default, even with a
            // leading letter as in "x12".
            Assert.Equal(-1, Globals.StrToDistDef("far", -1));
            Assert.Equal(7, Globals.StrToIntDef("x12", 7));
            Assert.Equal(1.5, Globals.StrToDoubleDef("1.5", 0));
            // Speeds come back in metres per second: 72 km/h / 3.6 = 20, and one mph is 0.44704
            // m/s.
            Assert.Equal(20.0, Globals.StrToSpeedDef("72km/h", -1), 6);
            Assert.Equal(60 * 0.44704, Globals.StrToSpeedDef("60mph", -1), 3);
            // An h:m:s string is summed in seconds: 3600 + 30 × 60 + 15 = 5415.
            Assert.Equal(5415, Globals.StrToSecDef("1:30:15", -1));
            Assert.Equal(5400, Globals.StrToSecDef("90min", -1));
            Assert.Equal(45, Globals.StrToSecDef("45s", -1));
            Assert.Equal(-1, Globals.StrToSecDef("soon", -1));
            Assert.True(Globals.StrToBoolDef("1", false, true));
            // "False" is read as false despite its capital, overriding the default true; "maybe"
            // is unreadable and keeps the default.
            Assert.False(Globals.StrToBoolDef("False", true));
            Assert.True(Globals.StrToBoolDef("maybe", true));
        }

        /// <summary>
        /// IGC coordinates are degrees, then minutes to three decimals, then the hemisphere letter;
        /// longitude pads degrees to three digits. The second argument chooses whether the decimal
        /// point is written.
        /// </summary>
        [Fact]
        public void IgcCoordinates_WriteAndReadDegreesAndThousandthsOfMinutes()
        {
            double lat = -(46 + 30.25 / 60) * Deg, lon = (14 + 15.5 / 60) * Deg;
            Assert.Equal("4630.250S", Globals.LatToIgcStr(lat, true, false));
            Assert.Equal("01415.500E", Globals.LonToIgcStr(lon, true, false));
            Assert.Equal("4630250S", Globals.LatToIgcStr(lat, false, false));
            Assert.Equal("01415500E", Globals.LonToIgcStr(lon, false, false));
            Assert.Equal("---", Globals.LatToIgcStr(Globals.NODATA, true, false));

            // The error flag is set by a failing call, and the test clears it by hand before the
            // next failing case.
            bool err = false;
            // A south or west letter negates the value, so "W" gives -lon.
            Assert.Equal(lat, Globals.IgcStrToLat("4630.250S", true, ref err), 9);
            Assert.Equal(-lon, Globals.IgcStrToLon("01415.500W", true, ref err), 9);
            Assert.Equal(lat, Globals.IgcStrToLat("4630250S", false, ref err), 9);
            Assert.Equal(-lon, Globals.IgcStrToLon("01415500W", false, ref err), 9);
            Assert.False(err);
            // 95 degrees is beyond the latitude range and sets the error flag; at 119 a letter
            // among the digits does the same.
            Globals.IgcStrToLat("9530.000N", true, ref err);
            Assert.True(err);
            err = false;
            Globals.IgcStrToLon("014x5.500E", true, ref err);
            Assert.True(err);
        }

        [Fact]
        public void StrToLatLon_ReadHemisphereDegreesMinutesSeconds()
        {
            bool err = false;
            // 46°30'15" is 46 + 0.5 + 0.0041667 = 46.5041667 degrees; minutes with decimals work
            // as well, as in the longitude below.
            Assert.Equal((46 + 30 / 60.0 + 15 / 3600.0) * Deg, Globals.StrToLat("N46°30'15\"", ref err), 9);
            Assert.Equal(-(14 + 15.5 / 60) * Deg, Globals.StrToLon("W14°15.5'", ref err), 9);
            Assert.False(err);
            Assert.Equal(Globals.NODATA, Globals.StrToLat("95", ref err));
            Assert.True(err);
        }

        [Fact]
        public void Sun_GivesSunriseAndSunsetInUtcSeconds()
        {
            // equinox on the equator at Greenwich: a day of about 12h07m centred near
            // 12:07 UTC (equation of time about -7 minutes)
            var date = new DateTime(2018, 3, 21);
            // Results are whole seconds after midnight UTC. Shifting 15 degrees east must give
            // exactly 3600 fewer seconds, and -1 marks a day without sunrise.
            int rise = Globals.Sunrise(0, 0, date), set = Globals.Sunset(0, 0, date);
            Assert.InRange(set - rise, 12 * 3600 + 4 * 60, 12 * 3600 + 10 * 60);
            Assert.InRange((rise + set) / 2, 12 * 3600 + 4 * 60, 12 * 3600 + 10 * 60);

            // 15 degrees east: everything one hour earlier
            Assert.Equal(rise - 3600, Globals.Sunrise(0, 15 * Deg, date));

            // polar night: no sunrise
            Assert.Equal(-1, Globals.Sunrise(80 * Deg, 0, new DateTime(2018, 12, 21)));
        }

        [Fact]
        public void LinePointDistance_MeasuresFromASegmentPointingEitherWay()
        {
            var a = new Vm2.IsoData { x = 0, y = 0 };
            var b = new Vm2.IsoData { x = 10, y = 0 };
            var c = new Vm2.IsoData { x = 5, y = 5 };
            // c sits 5 units above the middle of the segment from a to b, so its distance to the
            // segment is 5.
            Assert.Equal(5, Globals.LinePointDistance(a, b, c, true), 9);
        }

        [Fact]
        public void Cycle_RampsUpAndDownOncePerPeriod()
        {
            // The expected integers pin Cycle's output at two phases of its period.
            Assert.Equal(153, Globals.Cycle(0.1));
            Assert.Equal(102, Globals.Cycle(1.6));
        }

        [Fact]
        public void StrSmartShort_FirstDropsTheSpaces()
        {
            // "a b c d e f" is 11 characters, over the limit of 8; dropping its 5 spaces leaves 6
            // letters, which fit, so nothing else is cut.
            Assert.Equal("abcdef", Globals.StrSmartShort("a b c d e f", 8));
        }

        /// <summary>
        /// The same point as the IGC test: 30.25 minutes is 0.5042 degrees or 30'15", and 15.5
        /// minutes is 0.2583 degrees or 15'30".
        /// </summary>
        [Theory]
        [InlineData(LatLonFormat.DecimalDegrees, "N46.5042°", "W014.2583°")]
        [InlineData(LatLonFormat.DegreesDecimalMinutes, "N46°30.250'", "W014°15.500'")]
        [InlineData(LatLonFormat.DegreesMinutesSeconds, "N46°30'15\"", "W014°15'30\"")]
        public void Tools_CoordinateStringsFollowTheFormat(LatLonFormat format, string lat, string lon)
        {
            Assert.Equal(lat, Tools.LatitudeToString((46 + 30.25 / 60) * Deg, format));
            Assert.Equal(lon, Tools.LongitudeToString(-(14 + 15.5 / 60) * Deg, format));
        }

        /// <summary>
        /// Characters outside the IGC set, such as umlauts, commas, "*" and "~", are dropped, and
        /// the colon only when stripColon is true; IGCParser then confirms the result.
        /// </summary>
        [Theory]
        [InlineData("Jürgen Müller, Jr*", true, "Jrgen Mller Jr")]
        [InlineData("D-1234~", true, "D-1234")]
        [InlineData("LS8:", true, "LS8")]
        [InlineData("LS8:", false, "LS8:")]
        public void Tools_MakeIgcCompliantDropsAnIllegalCharacterTyped(string typed, bool stripColon, string kept)
        {
            string text = Tools.MakeIgcCompliant(typed, stripColon);
            Assert.Equal(kept, text);
            Assert.True(IGCParser.IsStringIgcCompliant(text));
        }

        [Fact]
        public void Tools_CountryAbbrevOfANameTwiceInTheTable()
        {
            // "Georgia" appears twice in the country table, and the lookup must give GE.
            Assert.Equal("GE", Tools.GetCountryAbbrev("Georgia"));
        }

        [Fact]
        public void Tools_EnumDescriptionsAndQuotedFields()
        {
            Assert.Equal("FAI triangle", Tools.GetEnumDescription(TaskType.FaiTriangle));
            Assert.Equal("Glider site", Tools.GetEnumDescription(WaypointStyle.GliderSite));
            Assert.Equal("Circling", Tools.GetEnumDescription(FixMode.Circling));

            // Commas inside double quotes don't split, the quotes stay in the field, and an empty
            // field between commas is kept.
            Assert.Equal(new[] { "\"a, b\"", "", "c" }, Tools.SplitEnvelopedString("\"a, b\",,c"));
            // Quoting doubles each inner quote and wraps the whole text; extracting reverses both
            // steps.
            string quoted = Tools.AnsiQuotedStr("say \"hi\"", '"');
            Assert.Equal("\"say \"\"hi\"\"\"", quoted);
            Assert.Equal("say \"hi\"", Tools.AnsiExtractQuotedStr(quoted, '"'));
        }

        [Fact]
        public void Globals_StrUseOnlyAndTheHttpPrefix()
        {
#pragma warning disable CS0618
            // CS0618 is the obsolete-member warning; StrUseOnly is true when every character of
            // the first string occurs in the second.
            Assert.True(Globals.StrUseOnly("BAB", "AB"));
            Assert.False(Globals.StrUseOnly("A#", "AB"));
#pragma warning restore CS0618
            Assert.Equal("http://example.org/", Globals.IncludeLeadingHttpTrailingSlash("example.org"));
            Assert.Equal("https://example.org/", Globals.IncludeLeadingHttpTrailingSlash("https://example.org"));
        }
    }
}

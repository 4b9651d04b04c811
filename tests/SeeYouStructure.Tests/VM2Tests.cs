using System;
using System.Drawing;
using System.IO;
using System.Text;
using SeeYouStructure.FixImplementation;
using SeeYouStructure.FlightImplementation;
using SeeYouStructure.Vm2;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class VM2Tests
    {
        const double RefLo = 0.25, RefLa = 0.8;

        // One item at RefLo/RefLa: 4x4 altitude grid (100 + 100*column + 200*row m, 1e-4 rad cells),
        // a full contour at 300 m, a lake, a road, a two-point town outline, a town point and its label; points of 1e-5 rad.
        static MemoryStream Vm2File(string ident, int cut)
        {
            var body = new MemoryStream();
            var b = new BinaryWriter(body);
            // The header written below takes 241 bytes and the single item 88 bytes. Offsets in
            // the item are therefore file positions counted from 329.
            const int start = 241 + 88;
            // Each point is a flag byte and two 16-bit coordinates, 5 bytes as SizeOfPoint says.
            Action<byte, int, int> pt = (f, x, y) => { b.Write(f); b.Write((ushort)x); b.Write((ushort)y); };
            int iso = start + (int)body.Position; pt(133, 1, 300);
            int water = start + (int)body.Position;
            pt(31, 10, 10); pt(31, 60, 10); pt(31, 60, 60); pt(31, 10, 60); pt(192, 0, 0);
            int road = start + (int)body.Position; pt(31, 0, 80); pt(31, 100, 80); pt(160, 0, 0);
            int town = start + (int)body.Position; pt(31, 20, 90); pt(31, 30, 90); pt(192, 0, 0); pt(31, 80, 30); pt(160, 0, 0);
            // A label is its point, a length byte and the name, 10 bytes in all.
            int names = start + (int)body.Position; pt(1, 80, 30); b.Write((byte)4); b.Write(Encoding.UTF8.GetBytes("Town"));
            int alt = start + (int)body.Position;
            for (int i = 0; i < 16; i++)
                b.Write((short)(100 + 100 * (i % 4) + 200 * (i / 4)));

            var file = new MemoryStream();
            var w = new BinaryWriter(file);
            w.Write(Encoding.ASCII.GetBytes(ident + "\0"));
            w.Write(new byte[128]);
            foreach (int v in new[] { 1, 64, 8, 0 }) w.Write(v);           // HdrItems, MaxPts, MaxSkip, MaxSize
            foreach (float v in new[] { 0.25f, 0.8f, 0.26f, 0.81f }) w.Write(v);
            foreach (int v in new[] { 5, 88, 0, 0, 0, 0, 0 }) w.Write(v); // SizeOfPoint, SizeOfItem, Iso300..AltData
            w.Write(1e-5); w.Write(65535d); w.Write(32767d); w.Write((byte)0);
            w.Write(1e-4); w.Write(1e-4); w.Write(4); w.Write(16);          // dx, dy, RowSize, AltSize
            w.Write(RefLo); w.Write(RefLa);
            // The item lists an offset and a count for each layer, with -1 and 0 for an empty
            // layer. The counts are 5 water points, 10 name bytes and 16 altitudes.
            foreach (int v in new[] { iso, 1, -1, 0, -1, 0, water, 5, road, 3, -1, 0, town, 5, names, 10, alt, 16 }) w.Write(v);
            body.WriteTo(file);
            // Cutting 10 bytes leaves the 32-byte altitude block short. Cutting 150 bytes removes
            // the whole 112-byte body and reaches into the item table.
            file.SetLength(file.Length - cut);
            file.Position = 0;
            return file;
        }

        [Fact]
        public void AltitudeGradientAndPaint()
        {
            var map = new VM2Container(Vm2File("VM2", 0));
            double lo = RefLo + 1.25e-4, la = RefLa + 1.5e-4;

            // The point is 1.25 cells east and 1.5 cells north, giving 100 + 100 · 1.25 + 200 ·
            // 1.5 = 525.
            Assert.Equal(525, map.GetAltAt(lo, la), 6);
            // 128 * (altitude 2 cells back - 2 cells ahead) / cell size in m, along azimuth (0.6, 0.8)
            Assert.Equal(-88, map.GetItemAt(lo, la).GetGradAlt(lo, la, 0.6, 0.8));

            // 100 pixels across 1e-3 rad make one pixel equal to one point unit. Rows count down
            // from the top latitude, so point (35, 35) lands on pixel (35, 65).
            var bmp = new Bitmap(100, 100);
            using (Graphics g = Graphics.FromImage(bmp))
                map.Paint(g, new Fix { Longitude = RefLo, Latitude = RefLa + 1e-3 }, new Fix { Longitude = RefLo + 1e-3, Latitude = RefLa },
                    100, 100, PaintItems.Iso300 | PaintItems.Water | PaintItems.Road | PaintItems.Town);

            Assert.Equal(map.GetAltRGB(300).ToArgb(), bmp.GetPixel(2, 2).ToArgb());
            Assert.Equal(map.OsmScheme.Get("water").ToArgb(), bmp.GetPixel(35, 65).ToArgb());
            Assert.Equal(map.OsmScheme.Get("road").ToArgb(), bmp.GetPixel(50, 20).ToArgb());
            Assert.Equal(map.OsmScheme.Get("town").ToArgb(), bmp.GetPixel(78, 70).ToArgb());   // not joined to the outline
            Assert.Equal("Town", Assert.Single(map.Labels).Name);
        }

        [Fact]
        public void FlightOnTheMap_IsOffsetToTheGroundOfTheMap()
        {
            string at = Globals.LatToIgcStr(RefLa + 1.5e-4, false, false) + Globals.LonToIgcStr(RefLo + 1.25e-4, false, false);
            var igc = new StringBuilder("HFDTE150718\r\nHFATS:1013\r\n");
            for (int i = 0; i < 20; i++)
                igc.AppendFormat("B10{0:00}{1:00}{2}A0030000300\r\n", i / 6, i % 6 * 10, at);
            var flight = new FlightCU { Vm2ContainerRef = new VM2Container(Vm2File("VM2", 0)) };
            IgcTests.Parse(flight, igc.ToString());
            flight.Load();
            // GPS altitude 300 m on ground of 525 m: the fixes are raised to the ground (2 m more at QNH 1013 hPa)
            Assert.InRange(flight.Takeoff.Altitude, 525, 528);
            Assert.Equal(flight.Takeoff.Altitude, flight.Fixes[0].Altitude);
        }

        [Theory]
        [InlineData(0, RefLo + 5e-4, RefLa + 1e-4)]  // east of the altitude grid
        [InlineData(10, RefLo + 1e-4, RefLa + 1e-4)] // altitude block cut short: it cannot load
        public void AltitudeIsNodataWhereNoItemHasIt(int cut, double lo, double la)
        {
            var map = new VM2Container(Vm2File("VM2", cut));
            Assert.Equal(Globals.NODATA, map.GetAltAt(lo, la));
        }

        [Theory]
        [InlineData("VMX", 0)]   // not a VM2 file
        [InlineData("VM2", 150)] // item table cut short
        public void BadFileIsRejected(string ident, int cut)
        {
            Assert.Equal("Invalid Stream - VM2Container", Assert.Throws<Exception>(() => new VM2Container(Vm2File(ident, cut))).Message);
        }
    }
}

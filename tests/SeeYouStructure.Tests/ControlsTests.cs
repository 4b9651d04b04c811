/*
 * Checks that CUPictureBox paints its image with double-buffering styles set, and that
 * BaseSettings notifies its clients. A settings subclass raises Change with itself from Changed(),
 * and a client's ReloadSettings copies the subclass's values into TaskLX or ObservationZone.
 * ObservationZone takes its values from one index of the scheme arrays, chosen by CopyScheme. A
 * client given a settings class it does not handle throws.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SeeYouStructure;
using Xunit;

namespace SeeYouStructure.Tests
{
    public class ControlsTests
    {
        class StyledBox : CUPictureBox
        {
            /// <summary>
            /// GetStyle is protected on Control, so this subclass exposes it to the test.
            /// </summary>
            public bool Has(ControlStyles styles) { return GetStyle(styles); }
        }

        [Fact]
        public void CUPictureBox_PaintsItsImageDoubleBuffered()
        {
            using (var image = new Bitmap(16, 16))
            using (var shot = new Bitmap(16, 16))
            using (var box = new StyledBox { Size = new Size(16, 16) })
            {
                using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.Red);
                box.Image = image;
                // DrawToBitmap renders the control off-screen, so no window is needed.
                box.DrawToBitmap(shot, new Rectangle(0, 0, 16, 16));
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(8, 8).ToArgb());
                // GetStyle with several flags is true only when every one of them is set.
                Assert.True(box.Has(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer));
            }
        }

        // settings objects are told apart by their class name
        class TaskSettings : BaseSettings
        {
            /// <summary>
            /// Each property holds the value that the TaskLX property of the same name should take
            /// after Changed().
            /// </summary>
            public bool IsWpDist { get; set; }
            public bool IsMinDist { get; set; }
            public double MinFinishAlt { get; set; }
            public double NearDis { get; set; }
            public double NearAlt { get; set; }
        }

        class ObservationZoneShemeSettings : BaseSettings
        {
            /// <summary>
            /// The arrays are indexed by scheme number, three schemes here.
            /// </summary>
            public int[] r1 { get; set; }
            public int[] r2 { get; set; }
            public double[] a1 { get; set; }
            public double[] a2 { get; set; }
            public double[] a12 { get; set; }
            public double[] MaxAlt { get; set; }
            public bool[] LineOnly { get; set; }
            public bool[] MovePnt { get; set; }
            public bool[] ReduceDist { get; set; }
        }

        class UnitSettings : BaseSettings
        {
            public string Name { get; set; }
        }

        [Fact]
        public void BaseSettings_ChangeNotifiesItsClients()
        {
            var task = new TaskLX();
            var settings = new TaskSettings { IsWpDist = false, IsMinDist = false, MinFinishAlt = 400, NearDis = 1000, NearAlt = 300 };
            settings.Change += task.ReloadSettings;
            settings.Changed();
            Assert.False(task.IsWpDist);
            Assert.False(task.IsMinDist);
            Assert.Equal(400, task.MinFinishAlt);
            Assert.Equal(1000, task.NearDis);
            Assert.Equal(300, task.NearAlt);

            var zone = new ObservationZone();
            var scheme = new ObservationZoneShemeSettings
            {
                r1 = new[] { 500, 20000, 1000 }, r2 = new[] { 0, 0, 0 }, a1 = new[] { Math.PI, Math.PI, Math.PI / 2 },
                a2 = new double[3], a12 = new double[3], MaxAlt = new double[] { 0, 2500, 0 },
                LineOnly = new[] { true, false, false }, MovePnt = new bool[3], ReduceDist = new[] { false, true, false }
            };
            scheme.Change += zone.ReloadSettings;
            scheme.Changed();
            // Values are checked only after CopyScheme(1), so they come from index 1 of each
            // array: r1 20000, a1 π, MaxAlt 2500, ReduceDist true, LineOnly false.
            zone.CopyScheme(1);
            Assert.Equal(ObservationZoneStyle.Symmetric, zone.Style);
            Assert.Equal(20000, zone.R1);
            Assert.Equal(Math.PI, zone.A1);
            Assert.Equal(2500, zone.MaxAlt);
            Assert.True(zone.ReduceDistance);
            Assert.False(zone.LineOnly);
        }

        [Fact]
        public void BaseSettings_ChangeWithoutClientsIsQuiet()
        {
            // With no handler attached, Changed() must not throw.
            new UnitSettings().Changed();
        }

        [Fact]
        public void BaseSettings_MemberFallsBackToTheTargetAndClientsRejectStrangers()
        {
            var units = new UnitSettings { Name = null };
            // Member returns the fallback while the named property is null, and returns the
            // property's value once it is set.
            Assert.Equal("kept", units.Member("Name", "kept"));
            units.Name = "set";
            Assert.Equal("set", units.Member("Name", "kept"));

            // ObservationZone does not handle UnitSettings, so it throws a plain Exception with
            // this exact message.
            var ex = Assert.Throws<Exception>(() => new ObservationZone().ReloadSettings(units));
            Assert.Equal("Unhandled Change Event", ex.Message);
        }
    }
}

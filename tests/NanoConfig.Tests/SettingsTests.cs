/*
 * Checks the logger settings tab. Values read from system/settings.txt set its controls and the
 * task table's coordinate and distance formats, and changing them reformats the grid. OK rewrites
 * the file with all nine keys in a fixed order.
 */
using System.IO;
using AppKit;
using Xunit;

namespace NanoConfig.Tests
{
    // the logger settings tab
    public class SettingsTests
    {
        [Fact]
        public void Settings_AreLoadedFromTheNano_ReformatTheGrid_AndAreSavedOnOK()
        {
            // Keys missing here, such as AUTOFINISH, load as off.
            const string saved = "LOGINTERVAL=5\nBLUETOOTH=1\nNMEA=1\nBAUDRATE=19200\nLATLONFORMAT=0\nDISTANCEUNIT=1\n";
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/settings.txt", saved, "system/decl", NanoHarness.Declaration)))
            {
                Assert.Equal(5, h.Controller.numLoggingInterval.IntValue);
                Assert.Equal("5", h.Controller.lLoggingInterval.StringValue);
                Assert.Equal(NSCellStateValue.On, h.Controller.cbBluetooth.State);
                Assert.Equal(NSCellStateValue.Off, h.Controller.cbAutoFinishFlight.State);
                Assert.Equal("19200", h.Controller.cbNmeaBaudrate.StringValue);
                // With these saved formats the second row shows coordinates in decimal degrees and
                // the leg in nautical miles.
                Assert.Equal(new[] { "1. Point", "Celje", "N46.2353°", "E015.2325°", "44.4nm", "99°" }, h.Rows[1]);

                // Picks are list indexes. Baud rate index 1 is written as 9600, lat/lon format 1
                // gives degrees and minutes, and distance unit 0 gives kilometres.
                h.Run("click bSettings", "set numLoggingInterval 10", "uncheck cbBluetooth", "check cbAutoFinishFlight", "pick cbNmeaBaudrate 1",
                    "pick cbLatLonFormat 1", "pick cbDistanceUnit 0", "click bDeclaration");
                Assert.Equal(new[] { "1. Point", "Celje", "N46°14.117'", "E015°13.950'", "82.2km", "99°" }, h.Rows[1]);

                h.Run("click bOK");
                // Keys absent from the loaded file are still written, in this order.
                Assert.Equal(new[] { "LOGINTERVAL=10", "AUTOFINISH=1", "BLUETOOTH=0", "NMEA=1", "BAUDRATE=9600", "AUTOTURNOFF=0",
                    "STARTRECORDINGPWRON=0", "LATLONFORMAT=1", "DISTANCEUNIT=0" }, File.ReadAllLines(Path.Combine(h.Drive, "system/settings.txt")));
            }
        }

        [Fact]
        public void AutoTurnOff_AndStartRecordingOnPowerOn_ClearEachOther()
        {
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/settings.txt", "AUTOTURNOFF=1\nSTARTRECORDINGPWRON=1\n")))
            {
                // both saved on: auto turn-off wins, and that is a change to save
                Assert.Equal(NSCellStateValue.On, h.Controller.cbAutoTurnOff.State);
                // When both are saved on, start-recording is cleared on load and the form marks
                // itself changed.
                Assert.Equal(NSCellStateValue.Off, h.Controller.cbStartRecordingPwrOn.State);
                Assert.True(h.Form.hasChanged);

                // Checking one box clears the other, in either direction.
                h.Run("click bSettings", "check cbStartRecordingPwrOn");
                Assert.Equal(NSCellStateValue.Off, h.Controller.cbAutoTurnOff.State);

                h.Run("check cbAutoTurnOff");
                Assert.Equal(NSCellStateValue.Off, h.Controller.cbStartRecordingPwrOn.State);
            }
        }
    }
}

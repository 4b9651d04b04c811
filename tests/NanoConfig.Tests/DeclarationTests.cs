/*
 * Checks how the main window fills its pilot fields, task table and waypoint name list from the
 * Nano's drive at start, loads a chosen waypoint file, cleans pilot fields as they are typed, and
 * writes the declaration and waypoints on OK. The files each harness lays on the drive decide what
 * the start loads. Run plays user actions and the answers to any alerts in order. A second harness
 * reads back what OK wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SeeYouStructure;
using Xunit;

namespace NanoConfig.Tests
{
    // the declaration loaded from the Nano, waypoints from a file, pilot fields, OK
    public class DeclarationTests
    {
        static NanoHarness Declared()
        {
            // Lays both the declaration and the autoload waypoint file, so the start loads the
            // task and also fills the name cell's list.
            return new NanoHarness(NanoHarness.Files("system/decl", NanoHarness.Declaration, "system/autoload.cup", NanoHarness.Waypoints));
        }

        [Fact]
        public void Start_LoadsPilotTaskAndDateFromTheNano_AndItsAutoloadWaypoints()
        {
            using (NanoHarness h = Declared())
            {
                Assert.Equal("Janez Novak", h.Controller.tPilot.StringValue);
                Assert.Equal("Discus 2", h.Controller.cbGliderType.StringValue);
                Assert.Equal("S5-3012", h.Controller.tRegistration.StringValue);
                // The table keeps one empty row after the task's four points, so five names come
                // back.
                Assert.Equal(new[] { "Lesce Bled", "Celje", "Ptuj", "Lesce Bled", "" }, h.Names);
                Assert.Equal(new[] { "Start", "1. Point", "2. Point", "Finish", "" }, h.Rows.Select(r => r[0]));
                DateTime declared = new DateTime(2026, 12, 10, 12, 0, 0);
                Assert.Equal("Declaration date: " + declared.ToLongDateString() + " " + declared.ToLongTimeString(), h.Controller.lDeclarationDate.StringValue);
                Assert.Equal(new[] { "Lesce Bled", "Ptuj", "Celje" }, h.Controller.colNameCell.Names);
                // Loading at start is not a change, so leaving will not ask about saving.
                Assert.False(h.Form.hasChanged);
            }
        }

        [Fact]
        public void Start_WithABrokenDeclaration_SaysSo_AndStartsANewOne()
        {
            // the new declaration is dated in UTC, whatever the local time zone
            string tz = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ to a zone far from UTC and clearing the cached zone data makes any
            // local-time date fall outside the UTC window checked below.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // A file holding only one short C line makes loading fail.
                using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/decl", "C1012\r\n")))
                {
                    Assert.Contains("Error loading declaration.", h.StartOutput);
                    Assert.Equal(new[] { "", "", "", "", "", "", "", "" }, h.Names);
                    // A fresh declaration counts as changed, so leaving will ask about saving.
                    Assert.True(h.Form.hasChanged);
                    Assert.InRange(h.Form.declarationDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void LoadWaypoints_FillsTheNameList_OrReportsABadFile()
        {
            // bad.cup has a header and one row with fewer fields than the header names.
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("wp.cup", NanoHarness.Waypoints, "bad.cup", "name,code,lat\r\n\"A\",\"A\"\r\n")))
            {
                h.Run("click bLoadWaypoints", "wp.cup");
                Assert.Equal(new[] { "Lesce Bled", "Ptuj", "Celje" }, h.Controller.colNameCell.Names);
                // Loading sets saveCup, and the OK test shows that such waypoints are then written
                // to autoload.cup.
                Assert.True(h.Form.saveCup);

                string shown = h.Run("click bLoadWaypoints", "bad.cup");
                Assert.Contains("Error loading waypoint file.", shown);
            }
        }

        /// <summary>
        /// Commas and non-ASCII letters are dropped as the user types. A comma goes from the
        /// copilot name while its space stays, and the accented letter goes from the registration.
        /// </summary>
        [Theory]
        [InlineData("tPilot", "Ana Zupan", "Ana Zupan")]
        [InlineData("tCopilot", "Novak, Janez", "Novak Janez")]
        [InlineData("tRegistration", "S5-Kovač", "S5-Kova")]
        public void PilotFields_AreMadeIgcCompliantAsTyped(string field, string typed, string kept)
        {
            using (NanoHarness h = new NanoHarness())
            {
                h.Run("type " + field + " " + typed);
                string text = h.Run("show").Split('\n').First(l => l.Contains("field " + field + ":"));
                Assert.EndsWith(": " + kept, text.TrimEnd());
            }
        }

        [Fact]
        public void OK_WritesTheDeclarationAsIgc_AndTheLoadedWaypoints_ThenExits()
        {
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("wp.cup", NanoHarness.Waypoints)))
            {
                // Row 6 is the finish of a new task's eight rows, so the task is start, one point
                // and finish. cbClass is picked from its list.
                h.Run("click bLoadWaypoints", "wp.cup", "type tPilot Ana Zupan", "pick cbClass Club",
                    "edit gridTask 0 colName Ptuj", "edit gridTask 1 colName Celje", "edit gridTask 6 colName Ptuj", "click bOK");
                Assert.True(h.Terminated);

                string decl = File.ReadAllText(Path.Combine(h.Drive, "system/decl"));
                Assert.Contains("HFPLTPILOT:Ana Zupan\r\n", decl);
                Assert.Contains("HFCCLCOMPETITIONCLASS:Club\r\n", decl);
                // Each task point becomes a C line of latitude and longitude digits followed by
                // the waypoint's name, in task order.
                Assert.Contains("C4623133N01549983EPtuj\r\nC4614117N01513950ECelje\r\nC4623133N01549983EPtuj\r\n", decl);

                List<IWaypoint> points = new List<IWaypoint>();
                using (FileStream f = File.OpenRead(Path.Combine(h.Drive, "system/autoload.cup")))
                    CupParser.Load(f, points, new List<ITaskLX>(), Encoding.ASCII);
                Assert.Equal(new[] { "Lesce Bled", "Ptuj", "Celje" }, points.Select(p => p.Name));
            }
        }

        [Fact]
        public void Declaration_WrittenOnOK_IsReadBackOnTheNextStart()
        {
            string decl;
            using (NanoHarness h = Declared())
            {
                h.Run("type tCopilot Ana Zupan", "click bOK");
                decl = File.ReadAllText(Path.Combine(h.Drive, "system/decl"));
            }
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/decl", decl)))
            {
                Assert.Equal("Janez Novak", h.Controller.tPilot.StringValue);
                Assert.Equal("Ana Zupan", h.Controller.tCopilot.StringValue);
                Assert.Equal(new[] { "Lesce Bled", "Celje", "Ptuj", "Lesce Bled", "" }, h.Names);
                // The title shows a length and task kind computed from the points read back, so
                // the task survived the round trip.
                Assert.Equal("Task: 258.3km, Triangle", h.Controller.taskGroup.Title);
            }
        }

        [Fact]
        public void OK_WhenTheDeclarationCannotBeWritten_OffersToTryAgain()
        {
            using (NanoHarness h = new NanoHarness())
            {
                // A directory at the declaration's path makes writing it fail.
                Directory.CreateDirectory(Path.Combine(h.Drive, "system/decl"));
                // Each failed write shows an alert answered OK and then the try-again question.
                // Cancel stays in the window.
                h.Run("click bOK", "OK", "Cancel");
                Assert.False(h.Terminated);

                string shown = h.Run("click bOK", "OK", "Yes", "OK", "No");
                // Yes retries and fails again, so the question appears twice, and No then exits.
                Assert.Equal(2, shown.Split(new[] { "IGC write failed. Do you wish to try again?" }, StringSplitOptions.None).Length - 1);
                Assert.True(h.Terminated);
            }
        }
    }
}

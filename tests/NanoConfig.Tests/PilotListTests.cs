/*
 * Exercises the pilot list in system/pilots.txt. It covers adding the typed pilot from the main
 * window and the Pilot Manager dialog, which can remove a pilot, select one, or close without
 * choosing. With an empty list, a popover is shown instead of the dialog.
 */
using System.IO;
using Xunit;

namespace NanoConfig.Tests
{
    // the pilot list
    public class PilotListTests
    {
        /// <summary>
        /// One pilot per line with fields split by tabs. The second field is empty, and the glider
        /// type and registration come third and fourth.
        /// </summary>
        const string Janez = "Janez Novak\t\tDiscus 2\tS5-3012\tStandard\tJN";

        [Fact]
        public void AddCurrentPilot_ThenRemoveOneAndSelectOneInThePilotManager()
        {
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/pilots.txt", Janez + "\n")))
            {
                h.Run("type tPilot Ana Zupan", "type tRegistration S5-1111", "click bAddPilot");
                // The added pilot goes before the existing one, and the fields not typed stay
                // empty between the tabs.
                Assert.Equal(new[] { "Ana Zupan\t\t\tS5-1111\t\t", Janez }, File.ReadAllLines(Path.Combine(h.Drive, "system/pilots.txt")));

                // Removing row 0 drops the new pilot and leaves the original at row 0. Selecting
                // it copies its fields into the main window.
                string shown = h.Run("click bSelectPilot", "show", "select pilotGrid 0", "click Remove", "select pilotGrid 0", "click Select");
                Assert.Contains("== Pilot Manager (modal) ==", shown);
                Assert.Equal(new[] { Janez }, File.ReadAllLines(Path.Combine(h.Drive, "system/pilots.txt")));
                Assert.Equal("Janez Novak", h.Controller.tPilot.StringValue);
                Assert.Equal("S5-3012", h.Controller.tRegistration.StringValue);
                Assert.Equal("Discus 2", h.Controller.cbGliderType.StringValue);
            }
        }

        [Fact]
        public void SelectPilot_WithEmptyList_ShowsTooltipInstead()
        {
            using (NanoHarness h = new NanoHarness())
            {
                string shown = h.Run("click bSelectPilot", "show");
                Assert.Contains("popover at bSelectPilot: Pilot list is empty. You need to add a pilot first.", shown);
                Assert.DoesNotContain("Pilot Manager", shown);
            }
        }

        [Theory]
        [InlineData("doubleclick pilotGrid 0", "Janez Novak")]
        [InlineData("close", "Ana Zupan")]   // closing the dialog selects nobody
        public void PilotManager_DoubleClickSelects_ClosingKeepsTheFields(string action, string pilot)
        {
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("system/pilots.txt", Janez + "\n")))
            {
                h.Run("type tPilot Ana Zupan", "click bSelectPilot", action);
                Assert.Equal(pilot, h.Controller.tPilot.StringValue);
                // Either way the dialog ends and the main window stays visible.
                Assert.True(h.Controller.Window.IsVisible);
            }
        }
    }
}

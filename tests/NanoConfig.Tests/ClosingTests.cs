/*
 * Drives the main window's Cancel button and its window close on a drive that holds a saved
 * declaration. It checks which alert each path shows, whether the program ends, and whether the
 * declaration file on the drive changes.
 */
using System.IO;
using Xunit;

namespace NanoConfig.Tests
{
    // Cancel and closing the window
    public class ClosingTests
    {
        static NanoHarness Declared()
        {
            return new NanoHarness(NanoHarness.Files("system/decl", NanoHarness.Declaration));
        }

        [Fact]
        public void Cancel_WithChanges_AsksBeforeLeavingWithoutSaving()
        {
            using (NanoHarness h = Declared())
            {
                // Typing a glider type marks the form changed. Answering No to the
                // leave-without-saving alert keeps the window open.
                string asked = h.Run("type cbGliderType ASW 27", "click bCancel", "No");
                Assert.Contains("Do you wish to continue without saving?", asked);
                Assert.False(h.Terminated);

                h.Run("click bCancel", "Yes");
                Assert.True(h.Terminated);
                // Leaving through Cancel does not write, so the file still holds the declaration
                // the harness laid.
                Assert.Equal(NanoHarness.Declaration, File.ReadAllText(Path.Combine(h.Drive, "system/decl")));
            }
        }

        [Fact]
        public void CancelOrClose_WithoutChanges_LeaveAtOnce()
        {
            using (NanoHarness h = Declared())
            {
                string shown = h.Run("click bCancel");
                Assert.DoesNotContain("[alert", shown);
                Assert.True(h.Terminated);
            }
            using (NanoHarness h = Declared())
            {
                string shown = h.Run("close");
                Assert.DoesNotContain("[alert", shown);
                Assert.True(h.Terminated);
            }
        }

        [Theory]
        [InlineData("Yes", true)]
        [InlineData("No", false)]
        [InlineData("Cancel", false)]
        public void Close_WithChanges_AsksWhetherToSave(string answer, bool saved)
        {
            using (NanoHarness h = Declared())
            {
                string asked = h.Run("type cbGliderType ASW 27", "close", answer);
                Assert.Contains("Do you wish to save changes?", asked);
                // Only Cancel keeps the window open. Yes saves and then exits, and No exits
                // without saving, so the typed type reaches the file only for Yes.
                Assert.Equal(answer != "Cancel", h.Terminated);
                Assert.Equal(saved, File.ReadAllText(Path.Combine(h.Drive, "system/decl")).Contains("ASW 27"));
            }
        }
    }
}

/*
 * Tests the start: finding a mounted Nano and creating its system folder, offering a retry and
 * then exiting when none is found. It also checks copying the running NanoConfig onto the Nano in
 * the background, unless the copy there has the same version.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace NanoConfig.Tests
{
    // start
    public class StartTests
    {
        [Fact]
        public void Start_FindsTheNano_SaysSo_AndCreatesItsSystemFolder()
        {
            using (NanoHarness h = new NanoHarness(NanoHarness.Files("info.txt", "LX Nano3\nApplication v1.00\n")))
            {
                // The status names the model read from info.txt and the mount point with a
                // trailing slash.
                Assert.StartsWith("Nano3 detected on drive " + h.MountPoint + "/", h.Controller.lStatus.StringValue);
                Assert.True(Directory.Exists(Path.Combine(h.Drive, "system")));
                Assert.False(h.Terminated);
            }
        }

        [Fact]
        public void Start_WithoutNano_OffersRetry_ThenTellsWhyAndExits()
        {
            using (NanoHarness h = new NanoHarness(mount: false, answers: new[] { "Retry", "Cancel", "OK" }))
            {
                // Retry shows the not-detected alert a second time, and Cancel then leads to the
                // explanation, answered OK.
                Assert.Equal(2, Regex.Matches(h.StartOutput, "Nano cannot be detected").Count);
                Assert.Contains("NanoConfig cannot operate without Nano connected", h.StartOutput);
                Assert.True(h.Terminated);
            }
        }

        // NanoConfig's copy on the Nano
        [Fact]
        public void Start_CopiesNanoConfigOntoTheNano_UnlessItsCopyIsAsNew()
        {
            string running = typeof(MainFormAbstract).Assembly.Location;
            using (NanoHarness h = new NanoHarness())
            {
                // The copy is made in the background, and waiting lets it finish before its
                // version is read.
                h.Run("wait 2");
                string copy = Path.Combine(h.Drive, "NanoConfig.exe");
                Assert.Equal(AssemblyName.GetAssemblyName(running).Version, AssemblyName.GetAssemblyName(copy).Version);
                Assert.Contains("NanoConfig on Nano updated to version 1.0.0.", h.Controller.lStatus.StringValue);
            }
            // A drive that already holds the running assembly gets no update message.
            using (NanoHarness h = new NanoHarness(drive => File.Copy(running, Path.Combine(drive, "NanoConfig.exe"))))
            {
                h.Run("wait 2");
                Assert.DoesNotContain("NanoConfig on Nano updated", h.Controller.lStatus.StringValue);
            }
        }
    }
}

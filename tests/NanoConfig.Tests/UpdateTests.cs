/*
 * Runs LXUpdater against a StandInServer, whose callback writes a zipped NanoConfig bundle of a
 * chosen version into the folder it is given, and also against a raw TCP responder that serves a
 * bad MD5. Each test gets its own temporary drive folder: Nano4 writes the device's info.txt
 * there, and Dispose deletes the folder. The updater raises its events asynchronously. Events
 * collects them and hands them out in the order they were raised, so each assertion checks the
 * next event together with its UpdateApps flags. Start drives LXUpdater.Init with command-line
 * arguments, feeding Host an answer for one alert and capturing what Host prints.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AppKit;
using NanoConfig.Core;
using NanoConfig.Updating;
using Xunit;

namespace NanoConfig.Tests
{
    // updates of the Nano's firmware and of NanoConfig from the update server
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh GUID-named folder.
        /// The trailing "/" is needed because file names are appended to it directly, as in drive +
        /// "info.txt".
        /// </summary>
        readonly string drive = Path.Combine(Path.GetTempPath(), "nanoconfig-update-" + Guid.NewGuid().ToString("N")) + "/";

        // the program as the harness starts it, its Nano with bootloader 1.00 and application 1.20
        [Fact]
        public void OlderNano_IsOfferedTheServersFirmware_AndYesCopiesItOntoTheNano()
        {
            // The server's NanoConfig is 1.0.0, the same version the program runs as, so only the
            // bootloader and application should be offered.
            using (new StandInServer(folder => AppZip(folder + "/updates/NanoConfig.app_zip", "1.0.0")))
            using (NanoHarness h = new NanoHarness())
            {
                // the offer answered Yes, the message that the updates are ready OK (an alert up before a wait reads past it)
                string shown = h.Run("wait 3", "Yes", "wait 3", "OK");
                Assert.Contains("New version available", shown);
                Assert.Contains("New updates are available for Nano Bootloader,Nano Application.", shown);
                Assert.Contains("Updates ready", shown);
                // The copies on the drive must hash to the MD5 that the server publishes for the
                // same names, which proves they were copied byte for byte.
                Assert.Equal(ServerMd5("boot_nano4.fw"), Md5(Path.Combine(h.Drive, "boot_nano4.fw")));
                Assert.Equal(ServerMd5("nano4.zfw"), Md5(Path.Combine(h.Drive, "nano4.zfw")));
            }
        }

        // the server holds bootloader 1.25, application 1.30 and NanoConfig of the given version; NanoConfig runs as 1.0.0
        [Theory]
        [InlineData("Bootloader v1.25\nApplication v1.30\n", "1.0.0", UpdateApps.None)]
        [InlineData("Bootloader v1.30\nApplication v1.29\n", "0.9.9", UpdateApps.NanoApp)]
        [InlineData("Application v1.31\n", "1.0.1", UpdateApps.NanoBoot | UpdateApps.NanoConfig)]
        public void CheckForUpdate_FlagsWhatIsNewerOnTheServer(string info, string serverNanoConfig, UpdateApps expected)
        {
            using (new StandInServer(folder => AppZip(folder + "/updates/NanoConfig.app_zip", serverNanoConfig)))
            {
                LXUpdater updater = new LXUpdater();
                Events events = new Events(updater);
                // Worked rows, with the server holding 1.25/1.30 and the program at 1.0.0. Row 1
                // has the Nano equal on both and the server's NanoConfig equal, so None. Row 2 has
                // the Nano's bootloader newer, its app 1.29 older and the server's NanoConfig
                // older, so NanoApp only. Row 3 has no Bootloader line, which counts as older, an
                // app 1.31 that is newer and a server NanoConfig of 1.0.1, so NanoBoot and
                // NanoConfig.
                updater.CheckForUpdate(Nano4(info));
                // UpdateAvailable is expected even when nothing is newer. Tuple elements are
                // evaluated left to right, so Next() sets Last before Last.Args is read.
                Assert.Equal(("UpdateAvailable", expected), (events.Next().Name, events.Last.Args.Updates));
            }
        }

        [Theory]
        [InlineData(UpdateApps.NanoBoot)]
        [InlineData(UpdateApps.NanoApp)]
        [InlineData(UpdateApps.NanoConfig)]
        public void Update_OfADownloadNotMatchingItsMd5_FailsThatUpdate_AndCopiesNothing(UpdateApps app)
        {
            // The listener is bound to port 0, so the system picks a free port, which is read back
            // from LocalEndpoint.
            TcpListener server = WrongMd5Server();
            try
            {
                using (StandInServer.Proxy(((IPEndPoint)server.LocalEndpoint).Port))
                {
                    NanoInfo nano = Nano4("Bootloader v1.00\nApplication v1.20\n");
                    LXUpdater updater = new LXUpdater();
                    Events events = new Events(updater);
                    updater.Update(nano, app);
                    Assert.Equal(("DownloadFailed", app), (events.Next().Name, events.Last.Args.Updates));
                    // Only the info.txt written by Nano4 may remain, so a rejected download must
                    // leave no file on the drive.
                    Assert.Equal(new[] { drive + "info.txt" }, Directory.GetFiles(drive));
                }
            }
            finally
            {
                // Stopping the listener makes AcceptTcpClient throw, which ends the responder's
                // background thread.
                server.Stop();
            }
        }

        [Fact]
        public void Update_WithTheServerStopped_FailsEveryUpdate_AndCanBeRetried()
        {
            using (StandInServer server = new StandInServer())
            {
                NanoInfo nano = Nano4("Bootloader v1.00\nApplication v1.20\n");
                LXUpdater updater = new LXUpdater();
                Events events = new Events(updater);
                // the Download Failed prompt answered Retry once
                int retries = 1;
                // This handler is added after Events subscribed, so each failure is recorded
                // before the retry starts. The counter starts at 1, so the first failure retries
                // once and the second only decrements, giving exactly two DownloadFailed events.
                updater.DownloadFailed += (s, e) => { if (retries-- > 0) updater.Update(nano, e.Updates); };
                server.Stop();

                // A request for all apps fails as a whole and reports All, not one event per app.
                updater.Update(nano, UpdateApps.All);
                Assert.Equal(("DownloadFailed", UpdateApps.All), (events.Next().Name, events.Last.Args.Updates));
                Assert.Equal(("DownloadFailed", UpdateApps.All), (events.Next().Name, events.Last.Args.Updates));
                Assert.Equal(new[] { drive + "info.txt" }, Directory.GetFiles(drive));
            }
        }

        [Fact]
        public void Update_ThatSucceeded_CanBeRequestedAgain()
        {
            using (new StandInServer())
            {
                NanoInfo nano = Nano4("Bootloader v1.00\nApplication v1.20\n");
                LXUpdater updater = new LXUpdater();
                Events events = new Events(updater);
                updater.Update(nano, UpdateApps.NanoBoot);
                Assert.Equal(("Updating", UpdateApps.NanoBoot), (events.Next().Name, events.Last.Args.Updates));
                // requested again once the first update has ended
                SpinWait.SpinUntil(() => !updater.IsUpdating(), 10000);
                updater.Update(nano, UpdateApps.NanoApp);
                Assert.Equal(("Updating", UpdateApps.NanoApp), (events.Next().Name, events.Last.Args.Updates));
            }
        }

        // the updated program is started with /delete and the path of the copy that installed it
        [Fact]
        public void DeleteArgument_RemovesTheInstallingCopy_ThenSaysNanoConfigWasUpdated_AndRunsOn()
        {
            string copy = drive + "tmp1.app";
            // A directory with Contents/Info.plist gives the copy the shape of an app bundle.
            Directory.CreateDirectory(copy + "/Contents");
            File.WriteAllText(copy + "/Contents/Info.plist", "");

            string output = Start("/delete", copy);

            Assert.False(Directory.Exists(copy));
            // The version is printed with three components, for example 1.0.0.
            Assert.Contains("NanoConfig successfully updated to version " + UtilAbstract.RunningVersion().ToString(3) + ".", output);
            // The program keeps running after the message.
            Assert.False(NSApplication.SharedApplication.Terminated);
        }

        // the installing copy is started with /update, the new bundle and the program to replace: only a running program is
        // replaced, and the copy ends without running the program itself
        [Fact]
        public void UpdateArgument_ReplacesNoProgramThatIsNotRunning_AndEnds()
        {
            string bundle = drive + "NanoConfig.app", installed = drive + "Installed.app";
            Directory.CreateDirectory(bundle + "/Contents");
            Directory.CreateDirectory(installed + "/Contents");
            // The marker "old" shows whether the installed bundle was overwritten.
            File.WriteAllText(installed + "/Contents/Info.plist", "old");

            Start("/update", bundle, installed);

            Assert.Equal("old", File.ReadAllText(installed + "/Contents/Info.plist"));
            // The new bundle is left in place because nothing was installed from it.
            Assert.True(Directory.Exists(bundle));
            Assert.True(NSApplication.SharedApplication.Terminated);
        }

        public void Dispose()
        {
            // The recursive delete removes the info file, any copied firmware and the bundles.
            if (Directory.Exists(drive))
                Directory.Delete(drive, true);
        }

        // a Nano4's drive with the info file's lines after its first
        NanoInfo Nano4(string info)
        {
            Directory.CreateDirectory(drive);
            // The first line of info.txt is fixed. The caller supplies the version lines after it,
            // one per component, as "Bootloader v1.00".
            File.WriteAllText(drive + "info.txt", "LX Nano4\n" + info);
            // DriveLetter holds the folder path with its trailing slash, which the updater uses as
            // the Nano's drive.
            return new NanoInfo { DriveLetter = drive, Type = NanoType.Nano4 };
        }

        // the program's start with these arguments up to its run loop, an alert answered with OK; returns what the host printed
        static string Start(params string[] args)
        {
            NSApplication.Init();
            StringWriter output = new StringWriter();
            Host.Output = output;
            // One queued "OK" answers the single alert the start-up shows.
            Host.Feed("OK");
            LXUpdater.Init(args);
            // Output goes back to TextWriter.Null so that later tests do not print into this
            // writer.
            Host.Output = TextWriter.Null;
            return output.ToString();
        }

        // the events an updater raises, in turn
        sealed class Events
        {
            /// <summary>
            /// The updater may raise events from other threads. BlockingCollection is thread-safe
            /// and lets Next block until an event arrives.
            /// </summary>
            readonly BlockingCollection<(string Name, UpdateArgs Args)> raised = new BlockingCollection<(string, UpdateArgs)>();

            public Events(LXUpdater updater)
            {
                updater.UpdateAvailable += (s, e) => raised.Add(("UpdateAvailable", e));
                updater.Updating += (s, e) => raised.Add(("Updating", e));
                updater.DownloadFailed += (s, e) => raised.Add(("DownloadFailed", e));
            }

            public (string Name, UpdateArgs Args) Last { get; private set; }

            public (string Name, UpdateArgs Args) Next()
            {
                // Waits up to 30 s for the next event. An update that raises nothing fails with
                // this message instead of hanging.
                Assert.True(raised.TryTake(out var e, 30000), "the updater raised no event");
                return Last = e;
            }
        }

        // NanoConfig of that version as the server holds it: a zipped app bundle
        static void AppZip(string path, string version)
        {
            // ZipFile.Open in Create mode fails on an existing file. File.Delete does nothing when
            // the file is absent, so the bundle can be rewritten for each test.
            File.Delete(path);
            // The bundle's version lives in CFBundleShortVersionString in the Info.plist of
            // NanoConfig.app.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("NanoConfig.app/Contents/Info.plist").Open()))
                w.Write("<plist><dict><key>CFBundleShortVersionString</key><string>" + version + "</string></dict></plist>");
        }

        // a server answering every request with the same file, and with an MD5 that is not the file's
        static TcpListener WrongMd5Server()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // The responder serves one request per connection and then closes it.
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            // MD5 requests are recognised by "req=md5" in the request line. Every
                            // other request gets the file.
                            bool md5 = reader.ReadLine().Contains("req=md5");
                            // Reads the header lines until the blank line that ends them, so the
                            // request is consumed before the reply is written.
                            while (!String.IsNullOrEmpty(reader.ReadLine())) { }
                            // The MD5 reply is 32 characters, the length of a hex digest, but it
                            // is not the digest of the body "firmware".
                            byte[] body = Encoding.ASCII.GetBytes(md5 ? new string('0', 32) : "firmware");
                            // Content-Length and "Connection: close" tell the client where the
                            // body ends.
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + (md5 ? "text/plain" : "application/octet-stream")
                                + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception)
                {
                    // stopped
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// Asks the server for the MD5 it publishes for a file name and trims the trailing
        /// whitespace.
        /// </summary>
        static string ServerMd5(string name)
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
                return client.DownloadString("http://updates.example/downloads/software/download.php?prog=" + name + "&req=md5").Trim();
        }

        /// <summary>
        /// Produces lowercase hex with no dashes, so it compares directly with the server's text.
        /// </summary>
        static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
        }
    }
}

/*
 * Drives the banner code through NanoHarness and a StandInServer whose served folder each test
 * edits first. The first test checks that banners are fetched into a cache in the current folder,
 * faded in inside the ad box, and that a click opens the banner's link. The second checks that a
 * banner list naming no banners ends the fetch as failed. AdManager's status and DownloadFinished
 * event are static, so each test waits out any fetch still running, then switches the current
 * folder and restores it in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AppKit;
using NanoConfig.GUI.Ads;
using Xunit;

namespace NanoConfig.Tests
{
    // banners
    public class BannerTests
    {
        [Fact]
        public void Banners_AreFetchedIntoTheCache_FadedInInTheAdBox_AndAClickOpensTheLink()
        {
            // A fresh root per run keeps runs apart: cwd holds the cache, and bin holds the
            // browser script that records the opened link.
            string root = Path.Combine(Path.GetTempPath(), "nanoconfig-banners-" + Guid.NewGuid().ToString("N"));
            string cache = Path.Combine(root, "cwd"), browser = Path.Combine(root, "bin");
            Directory.CreateDirectory(cache);
            Directory.CreateDirectory(browser);
            string currentDirectory = Environment.CurrentDirectory, path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                using (NanoHarness h = new NanoHarness())
                {
                    // the server holds no updates: the program's own update check asks nothing
                    using (StandInServer server = new StandInServer(folder =>
                    {
                        Directory.Delete(Path.Combine(folder, "updates"), true);
                        // a file named out of the cache is not fetched
                        string list = Path.Combine(folder, "banners/NanoConfig/banners.xml");
                        File.WriteAllText(list, File.ReadAllText(list).Replace("</nanoconfig_win>", "<banner src=\"\">../out.png</banner></nanoconfig_win>")
                            .Replace("src=\"http:", "src=\"https:"));
                        // A real file is served under that name, so its absence from the cache
                        // comes from the name being refused, not from a failed download.
                        File.Copy(Path.Combine(folder, "banners/NanoConfig/win/banner1.png"), Path.Combine(folder, "banners/NanoConfig/out.png"));
                    }))
                    {
                        // the cache is in the current folder; a fetch begun when AdManager was first used ends first
                        Environment.CurrentDirectory = cache;
                        WaitFor(h, () => AdManager.status != AdManager.AdsDownloadStatus.DOWNLOADING);
                        AdBoxAbstract box = h.Form.adBoxAbstract;
                        NSImageView view = h.Controller.adBoxImage.ImageView;
                        AdManager.UpdateAds();
                        box.Start();
                        WaitFor(h, () => view.Image != null);

                        string site = Path.Combine(server.Folder, "banners/NanoConfig");
                        // The list is stored as NanoConfig/img.xml, and win/banner1.png lands flat
                        // as NanoConfig/banner1.png.
                        Assert.Equal(File.ReadAllText(Path.Combine(site, "banners.xml")), File.ReadAllText(Path.Combine(cache, "NanoConfig/img.xml")));
                        Assert.Equal(File.ReadAllBytes(Path.Combine(site, "win/banner1.png")), File.ReadAllBytes(Path.Combine(cache, "NanoConfig/banner1.png")));
                        Assert.False(File.Exists(Path.Combine(cache, "out.png")));
                        using (System.Drawing.Image png = System.Drawing.Image.FromFile(Path.Combine(site, "win/banner1.png")))
                            Assert.Equal((png.Width, png.Height), ((int)view.Image.Size.Width, (int)view.Image.Size.Height));

                        // Fading is driven by run-loop timers, so 0.3 seconds of waiting must
                        // raise opacity by at least 0.1, for example from 0.2 to 0.3 or more,
                        // capped at 1.
                        double opacity = view.AlphaValue;
                        h.Run("wait 0.3");
                        Assert.InRange(view.AlphaValue, opacity + 0.1, 1);

                        // no default browser answers here, so the link goes to Safari.app: one that notes what it opens
                        string opened = Path.Combine(browser, "opened");
                        File.WriteAllText(Path.Combine(browser, "Safari.app"), "#!/bin/sh\necho \"$1\" > \"" + opened + "\"\n");
                        Process.Start("/bin/chmod", "+x \"" + Path.Combine(browser, "Safari.app") + "\"").WaitForExit();
                        // While the click runs, PATH holds only the bin folder, and finally
                        // restores it so later tests see the old value.
                        Environment.SetEnvironmentVariable("PATH", browser);
                        try
                        {
                            h.Run("click adBoxImage");
                        }
                        finally
                        {
                            Environment.SetEnvironmentVariable("PATH", path);
                        }
                        // The script runs in another process, so this polls for up to 10 seconds
                        // until the file has content; echo's newline explains the trailing \n.
                        for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end && (!File.Exists(opened) || new FileInfo(opened).Length == 0);)
                            Thread.Sleep(50);
                        Assert.Equal("https://www.vendor.example/\n", File.ReadAllText(opened));
                        // Stops the box before the harness is disposed.
                        box.Stop();
                    }
                }
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void BannerList_WithoutItsBanners_FailsTheFetch_AndEndsIt()
        {
            string cache = Path.Combine(Path.GetTempPath(), "nanoconfig-banners-" + Guid.NewGuid().ToString("N")), currentDirectory = Environment.CurrentDirectory;
            Directory.CreateDirectory(cache);
            bool finished = false;
            EventHandler done = (s, e) => finished = true;
            try
            {
                using (NanoHarness h = new NanoHarness())
                using (new StandInServer(folder => File.WriteAllText(Path.Combine(folder, "banners/NanoConfig/banners.xml"), "<banners/>")))
                {
                    Environment.CurrentDirectory = cache;
                    WaitFor(h, () => AdManager.status != AdManager.AdsDownloadStatus.DOWNLOADING);
                    // Subscribing only after the earlier fetch has ended means only this fetch
                    // sets finished; the handler is removed in finally because the event is
                    // static.
                    AdManager.DownloadFinished += done;
                    AdManager.UpdateAds();
                    WaitFor(h, () => finished);
                    Assert.Equal(AdManager.AdsDownloadStatus.DOWNLOAD_FAILED, AdManager.status);
                }
            }
            finally
            {
                AdManager.DownloadFinished -= done;
                Environment.CurrentDirectory = currentDirectory;
                Directory.Delete(cache, true);
            }
        }

        // lets the program run until the condition holds
        static void WaitFor(NanoHarness h, Func<bool> condition)
        {
            // Each pass lets the run loop run for 0.05 seconds, so fetch work posted to the main
            // thread and timers make progress. The test fails after 20 seconds.
            for (DateTime end = DateTime.Now.AddSeconds(20); !condition(); h.Run("wait 0.05"))
                Assert.True(DateTime.Now < end, "timed out");
        }
    }
}

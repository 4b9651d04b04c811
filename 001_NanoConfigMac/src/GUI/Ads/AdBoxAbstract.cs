/*
 * Rotates a list of ad images inside a host control: each image fades in, is held, fades out, and
 * then the next one is shown. Clicking opens the current ad's link. A timer created by Start
 * drives timer_Tick, which steps the phase and fade counters and repaints through OnPaint. OnPaint
 * scales the current image and draws an overlay whose alpha follows the fade counter. The ads are
 * read from AdManager at construction and read again whenever AdManager raises DownloadFinished.
 */
using System;

using System.Diagnostics;
using System.Collections.Generic;

namespace NanoConfig.GUI.Ads
{
    public class AdBoxAbstract : FormAbstract
    {
        //common colections
        private Object Control = null;        //desktop AdBox, mobile AdView
        private Object Timer = null;   // timer for controling AdBox
        /// <summary>
        /// Tick interval in milliseconds during fades. With FadeCount at 20 steps, a full fade in
        /// or out takes about 20 × 50 = 1000 ms.
        /// </summary>
        private const int FadeInterval = 50;
        private const int FadeCount = 20;

        private List<Ad> ads;
        private const string ChromeApp = "Chrome.app";
        private const string NativeApp = "Safari.app";
        private const string FireFoxApp = "Firefox.app";

        internal List<Ad> Ads
        {
            get { return ads; }
            set { ads = value; }
        }

        public AdBoxAbstract(Object control)
        {
            Control = control;
            AdManager.DownloadFinished += AdManager_DownloadFinished;
            ads = AdManager.GetAds();
        }

        public override void FormLoaded()
        {
        }        

        private void AdManager_DownloadFinished(object sender, EventArgs e)
        {
            // The handler is re-dispatched through Invoke on the control and this call returns, so
            // the reload only runs in the repeated call.
            if (InvokeRequired(Control))
            {
                Invoke(Control, new EventHandler(AdManager_DownloadFinished), new object[2]);
                return;
            }
            ads = AdManager.GetAds();
            // Runs one tick at once so the new list is shown without waiting for the timer.
            // OnPaint skips drawing if selectedIndex now lies past a shorter list.
            timer_Tick(null, null);
        }

        /// <summary>
        /// Start handling add box
        /// </summary>
        public void Start()
        {
            if (!DesignMode(Control))
            {
                CreateTimer(out Timer, AdBoxAbstract.FadeInterval, timer_Tick);
                StartTimer(Timer);
            }
        }

        /// <summary>
        /// Stop handling add box
        /// </summary>
        public void Stop()
        {
            if (!DesignMode(Control))
            {
                StopTimer(Timer);
            }
        }

        /// <summary>
        /// Repaints at once by calling OnPaint with a null event argument.
        /// </summary>
        private void Invalidate()
        {
            OnPaint(null);
        }

        /// <summary>
        /// Handling timer tick event
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event</param>
        private void timer_Tick(Object sender, EventArgs e)
        {
            // Phase 0 raises fade by one per tick until it reaches 20, and phase 1 switches the
            // timer to a 5000 ms hold. The first phase 2 tick (fade still 20) restores 50 ms, and
            // later ticks lower fade to 0. Then selectedIndex wraps forward (3 ads: 2 becomes 0)
            // and phase returns to 0. An empty list leaves all state unchanged.
            if (ads == null || ads.Count < 1) return;
            switch (phase)
            {
                case 0: //fade in
                    if (fade >= AdBoxAbstract.FadeCount)
                    {
                        phase = 1;
                    }
                    else
                    {
                        fade++;
                    }
                    Invalidate();
                    break;
                case 1://stop
                    SetTimerInterval(Timer, 5000);
                    Invalidate();
                    phase = 2;
                    break;
                case 2: //fade out
                    if (fade >= AdBoxAbstract.FadeCount)
                    {
                        SetTimerInterval(Timer, AdBoxAbstract.FadeInterval);
                    }
                    if (fade < 1)
                    {
                        if (ads != null && ads.Count > 0)
                        {
                            selectedIndex = (selectedIndex + 1) % ads.Count;
                        }
                        phase = 0;
                    }
                    else
                    {
                        fade--;
                        Invalidate();
                    }
                    break;
            }
        }


        private int phase = 0; // 0 Fade In , 1 Keep page, 2 Fade Out
        private int fade = 0;  // 0 - no fade , 20 all faded
        private int selectedIndex = 0;

        /// <summary>
        /// Handling OnPaint event
        /// </summary>
        /// <param name="e">Event</param>
        public void OnPaint(EventArgs e)
        {
            if (DesignMode(Control) || ads == null || ads.Count <= selectedIndex) return;

            Object img = ads[selectedIndex].Image;
            if (img == null) return;

            double w;
            double h;

            w = (double)GetWidth(Control) / (double)GetImageWidth(img);
            h = (double)GetHeight(Control) / (double)GetImageHeight(img);

            // Takes the smaller ratio so the whole image fits. For a 600×100 image in a 300×100
            // control, the ratios are 0.5 and 1.0, so the scale is 0.5. That gives 300×50, drawn
            // at x 0, y 50: centered horizontally and aligned to the bottom.
            if (h < w) w = h;

            int rw = (int)(GetImageWidth(img) * w);
            int rh = (int)(GetImageHeight(img) * w);
            int rx = (GetWidth(Control) - rw) / 2;
            int ry = (GetHeight(Control) - rh);

            DrawImage(img, Control, e, rx, ry, rw, rh);
            int color = GetColor(Control);
            // Overlay alpha goes into the top byte: 255 − 255·fade/20, clamped to 1..255. Fade 0
            // gives 255, fade 10 gives 127 and fade 20 gives 1.
            int newcolor = ((Byte)(Math.Max(1, Math.Min(255, 255 - 255 * ((double)fade / AdBoxAbstract.FadeCount)))) << 24) + color;
            Fade(img, Control, newcolor, e, rx, ry, rw, rh);
        }


        /// <summary>
        /// Handling OnClick event
        /// </summary>
        /// <param name="e">Event</param>
        public void OnClick(EventArgs e)
        {
            if (DesignMode(Control) || ads == null || ads.Count <= selectedIndex) return;
           
            String link = ads[selectedIndex].Http;
            
            if (link == null) return;

            // try open default browser, update http link !
            if (!link.StartsWith("http://", true, System.Globalization.CultureInfo.InvariantCulture)
                && !link.StartsWith("https://", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                link = "http://" + link;
            }

            // First asks the system to open the link directly. Each exception moves on to Safari,
            // then Chrome, then Firefox by app name, and if all four calls throw, the click does
            // nothing.
            try
            {
                Process.Start(link);
            }
            catch
            {
                try
                {
                    Process.Start(NativeApp, link);
                }
                catch
                {
                    try
                    {
                        Process.Start(ChromeApp, link);
                    }
                    catch
                    {
                        try
                        {
                            Process.Start(FireFoxApp, link);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

    }
}

using System;
using AppKit;
using Foundation;
using NanoConfig.GUI.Ads;

namespace NanoConfig.MacGUI.Ads
{
    /// <summary>
    /// The banner view: its AdBoxAbstract shows the banners in its image view and opens a banner's link on a click.
    /// </summary>
    [Register("AdBoxMac")]
    public class AdBoxMac : NSView
    {
        private AdBoxAbstract adBoxAbstract;

        public AdBoxMac(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AdBoxMac(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            ImageView = new NSImageView();
            AddSubview(ImageView);
        }

        public NSImageView ImageView { get; private set; }

        public AdBoxAbstract Abstract
        {
            get
            {
                if (adBoxAbstract == null)
                    adBoxAbstract = new AdBoxAbstract(this);
                return adBoxAbstract;
            }
        }

        // laid out from the top, as the abstract places the banner
        public override bool IsFlipped
        {
            get { return true; }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (ImageView.Image != null)
                Abstract.OnClick(null);
        }
    }
}

/*
 * An NSWindow subclass registered as "MainWindow" so the nib can create it; its constructors only
 * pass the native handle or coder to the base class.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace NanoConfig
{
    [Register ("MainWindow")]
    public class MainWindow : NSWindow
    {
        #region Constructors

        public MainWindow (IntPtr handle) : base (handle)
        {
        }
            
        [Export("initWithCoder:")]
        public MainWindow (NSCoder coder) : base (coder)
        {
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}

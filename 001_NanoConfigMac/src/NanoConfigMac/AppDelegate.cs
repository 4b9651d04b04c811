/*
 * On launch, creates the main window controller, holds it in a field and brings its window to the
 * front as the key window.
 */
using AppKit;
using Foundation;

namespace NanoConfig
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        MainWindowController mainWindowController;

        public AppDelegate()
        {
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            mainWindowController = new MainWindowController();
            mainWindowController.Window.MakeKeyAndOrderFront(this);
        }
    }
}

/*
 * Starts AppKit, hands the arguments to LXUpdater, then runs the application's main loop.
 */
using AppKit;
using NanoConfig.Updating;

namespace NanoConfig
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            LXUpdater.Init(args);
            NSApplication.Main(args);
        }
    }
}

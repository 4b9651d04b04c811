// Stands in for Xamarin.Mac's AppKit windows and application: NSWindow (close button, WillClose, WindowShouldClose,
// PerformClose), NSWindowController (loads its .xib when its window is first asked for, then WindowDidLoad),
// NSApplication (Main runs the delegate from MainMenu.xib and the run loop, modal windows, Terminate), NSAlert and
// NSOpenPanel (print their text and read the user's answer on the host's input, see Host.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    public enum NSWindowButton { CloseButton = 0 }

    public enum NSModalResponse { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001 }

    public enum NSAlertStyle { Warning = 0, Informational = 1, Critical = 2 }

    public delegate bool NSObjectPredicate(NSObject sender);

    public class NSWindow : NSResponder
    {
        NSView contentView;
        readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
        bool closed;

        public NSWindow() { Created(); }
        public NSWindow(IntPtr handle) : base(handle) { Created(); }
        [Export("initWithCoder:")]
        public NSWindow(NSCoder coder) { Created(); }

        void Created()
        {
            ContentView = new NSView();
            Host.Windows.Add(this);
        }

        public NSView ContentView
        {
            get { return contentView; }
            set
            {
                if (contentView != null) contentView.window = null;
                contentView = value;
                contentView.window = this;
            }
        }

        public string Title { get; set; } = "";
        public NSColor BackgroundColor { get; set; } = NSColor.WindowBackground;
        public bool IsVisible { get; private set; }
        public NSResponder FirstResponder { get; private set; }

        public event EventHandler WillClose;

        // asked by PerformClose; false keeps the window open
        public NSObjectPredicate WindowShouldClose { private get; set; }

        public bool MakeFirstResponder(NSResponder responder)
        {
            // The responder is always accepted and true is returned. AppKit first asks the current
            // first responder to resign and the new one to accept, and it can refuse.
            FirstResponder = responder;
            return true;
        }

        // the title bar's buttons; the close button performs a close unless its Activated is handled
        public NSButton StandardWindowButton(NSWindowButton b)
        {
            NSButton button;
            if (!buttons.TryGetValue(b, out button))
            {
                button = new NSButton { Title = b.ToString() };
                if (b == NSWindowButton.CloseButton)
                {
                    button.Target = this;
                    button.Action = "performClose:";
                }
                buttons[b] = button;
            }
            return button;
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            closed = false;
            IsVisible = true;
            Host.OrderFront(this);
        }

        [Export("performClose:")]
        public void PerformClose(NSObject sender)
        {
            if (WindowShouldClose == null || WindowShouldClose(this))
                Close();
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            if (WillClose != null)
                WillClose(this, EventArgs.Empty);
            IsVisible = false;
        }
    }

    public class NSWindowController : NSResponder
    {
        readonly string nibName;
        NSWindow window;
        bool loading;

        public NSWindowController(IntPtr handle) : base(handle) { }
        [Export("initWithCoder:")]
        public NSWindowController(NSCoder coder) { }
        public NSWindowController(string windowNibName) { nibName = windowNibName; }

        // asking for the window loads the nib (the controller is its File's Owner); WindowDidLoad follows
        public NSWindow Window
        {
            get
            {
                if (window == null && nibName != null && !loading)
                {
                    loading = true;
                    NibLoader.Load(nibName, this);
                    loading = false;
                    WindowDidLoad();
                }
                return window;
            }
            set { window = value; }
        }

        public virtual void WindowDidLoad() { }

        public virtual void Close()
        {
            if (window != null)
                window.Close();
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
    }

    public class NSApplication : NSResponder
    {
        class ModalSession
        {
            public NSWindow Window;
            public bool Stopped;
            public nint Code;
        }

        readonly Stack<ModalSession> modals = new Stack<ModalSession>();

        public static NSApplication SharedApplication { get; private set; }
        public NSApplicationDelegate Delegate { get; set; }
        public bool Terminated { get; private set; }

        // a fresh host on the calling thread (the main thread)
        public static void Init()
        {
            Host.Reset();
            SharedApplication = new NSApplication();
        }

        // loads the main nib (MainMenu.xib: the application's delegate), tells the delegate the application has
        // launched and runs the loop of user actions until the application terminates or the input ends
        public static void Main(string[] args)
        {
            NSApplication app = SharedApplication;
            if (app.Terminated) return;
            if (NibLoader.Exists("MainMenu"))
                NibLoader.Load("MainMenu", app);
            if (app.Delegate != null)
                app.Delegate.DidFinishLaunching(new NSNotification());
            Host.Loop(() => app.Terminated);
        }

        public NSWindow[] Windows { get { return Host.Windows.ToArray(); } }
        public NSWindow ModalWindow { get { return modals.Count == 0 ? null : modals.Peek().Window; } }

        public nint RunModalForWindow(NSWindow window)
        {
            ModalSession session = new ModalSession { Window = window };
            modals.Push(session);
            window.MakeKeyAndOrderFront(this);
            Host.Loop(() => session.Stopped || Terminated);
            modals.Pop();
            return session.Stopped ? session.Code : (nint)(long)NSModalResponse.Abort;
        }

        public void StopModal() { StopModalWithCode((nint)(long)NSModalResponse.Stop); }

        public void StopModalWithCode(nint returnCode)
        {
            if (modals.Count == 0) return;
            modals.Peek().Stopped = true;
            modals.Peek().Code = returnCode;
        }

        public void Terminate(NSObject sender)
        {
            // Only the flag is set and a line printed. Control returns to the caller, and the run
            // loops stop when they next check Terminated. AppKit's terminate asks the delegate and
            // then ends the process without returning.
            Terminated = true;
            Host.Print("[terminated]");
        }
    }

    public class NSAlert : NSObject
    {
        readonly List<string> buttons = new List<string>();

        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSAlertStyle AlertStyle { get; set; }

        public NSButton AddButton(string title)
        {
            buttons.Add(title);
            return new NSButton { Title = title };
        }

        // first button answers 1000, the second 1001, ...
        public nint RunModal()
        {
            if (buttons.Count == 0) buttons.Add("OK");
            Host.Print("[alert " + AlertStyle.ToString().ToLowerInvariant() + "] " + MessageText);
            Host.Print(Host.Indent(InformativeText, "  "));
            return 1000 + Host.Choose(buttons);
        }
    }

    public class NSSavePanel : NSObject
    {
        public NSUrl DirectoryUrl { get; set; }
        public NSUrl Url { get; protected set; }
        public string[] AllowedFileTypes { get; set; }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }

        // reads the path of the file chosen (relative to the panel's folder); an empty answer cancels
        public nint RunModal()
        {
            string dir = DirectoryUrl == null ? Environment.CurrentDirectory : DirectoryUrl.Path;
            Host.Print("[open panel] " + dir + (AllowedFileTypes == null ? "" : " (" + string.Join(", ", AllowedFileTypes) + ")")
                + ": type a path, empty to cancel");
            while (true)
            {
                string answer = Host.ReadAnswer();
                if (string.IsNullOrWhiteSpace(answer) || answer.Trim().Equals("cancel", StringComparison.OrdinalIgnoreCase))
                {
                    Host.Print("  -> cancel");
                    return (nint)(long)NSModalResponse.Cancel;
                }
                string path = Path.Combine(dir, answer.Trim());
                string ext = Path.GetExtension(path).TrimStart('.');
                if (CanChooseFiles && File.Exists(path) || CanChooseDirectories && Directory.Exists(path))
                {
                    if (AllowedFileTypes == null || AllowedFileTypes.Any(t => t.Equals(ext, StringComparison.OrdinalIgnoreCase)))
                    {
                        Url = NSUrl.FromFilename(path);
                        Host.Print("  -> " + Url.Path);
                        return (nint)(long)NSModalResponse.OK;
                    }
                    Host.Print("  not a " + string.Join("/", AllowedFileTypes) + " file: " + path);
                }
                else Host.Print("  no such file: " + path);
            }
        }
    }
}

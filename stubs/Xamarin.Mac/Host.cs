// Stands in for the macOS host around a Xamarin.Mac program: the main thread's run loop (work queued for the main
// thread, timers) and the user, whose actions are read as lines, from standard input or, in-process, from Host.Feed/Run.
// Nothing is drawn: `show` prints what a user would see.
//
// The user's actions, one a line (CONTROL is the name of the window controller's outlet for it, or its title or label;
// rows and items count from 0; only controls on screen can be used, and only those of the modal window while one runs):
//   show                          print the windows on screen: title, controls with text/state/items, tooltips,
//                                 tables' rows as their data source gives them, popovers shown
//   click CONTROL                 click a button (a check box toggles), or click into a view
//   check CONTROL / uncheck CONTROL   set a check box on / off (a click when it changes)
//   type CONTROL [TEXT]           type TEXT into a text field or combo box (replacing its text) and press Return
//   pick COMBO INDEX|ITEM         choose an item of a combo box's list
//   set STEPPER VALUE             step a stepper to VALUE
//   select TABLE ROW|none         select a table row (none: clear the selection)
//   select TABVIEW INDEX|LABEL    click a tab
//   edit TABLE ROW COLUMN TEXT    type TEXT into a table cell (COLUMN: outlet, identifier, title or index; a combo
//                                 box cell completes the text from its data source) and press Return
//   doubleclick TABLE ROW         double-click a table row
//   close                         click the close button of the front window (the modal window while one runs)
//   quit                          quit the application (Cmd-Q)
//   wait SECONDS                  let the run loop run (timers, work from background threads) without user actions
//   # ...                         a comment; empty lines are skipped
// An alert prints its title, text and buttons and reads the button (its number from 1, or its title); an open panel
// reads a path (relative to its folder; empty: cancel). At the end of the input an alert answers with its last button
// (Escape), an open panel cancels, a modal window's loop ends, and the application's run loop ends (the program exits).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Foundation;

namespace AppKit
{
    public static class Host
    {
        class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        static readonly object gate = new object();
        static readonly Queue<string> lines = new Queue<string>();
        static readonly Queue<Action> work = new Queue<Action>();
        static readonly List<NSTimer> timers = new List<NSTimer>();
        static int mainThread;
        static bool fed, reading, inputEnded;
        static StringBuilder capture;

        internal static readonly List<NSWindow> Windows = new List<NSWindow>();
        internal static readonly List<NSPopover> Popovers = new List<NSPopover>();
        static readonly List<NSWindow> order = new List<NSWindow>();

        // where the host prints (standard output unless set)
        public static TextWriter Output = Console.Out;

        // the arguments the program is started with (those of this process unless set)
        public static string[] Arguments;

        // ends with each reset, releasing background threads still waiting on the old main thread; a background
        // thread belongs to the session it was started in
        static CancellationTokenSource session = new CancellationTokenSource();
        static readonly AsyncLocal<CancellationTokenSource> startedIn = new AsyncLocal<CancellationTokenSource>();

        internal static void Reset()
        {
            lock (gate)
            {
                lines.Clear();
                work.Clear();
                timers.Clear();
                fed = false;
                mainThread = Thread.CurrentThread.ManagedThreadId;
                session.Cancel();
                session = new CancellationTokenSource();
                startedIn.Value = session;
            }
            Windows.Clear();
            Popovers.Clear();
            order.Clear();
        }

        #region in-process use

        // queues user actions and answers; from then on the input is what is fed, not standard input
        public static void Feed(params string[] actions)
        {
            lock (gate)
            {
                fed = true;
                foreach (string a in actions)
                    lines.Enqueue(a);
                Monitor.PulseAll(gate);
            }
        }

        // feeds the lines, runs them (and the work queued for the main thread) until they are used up; returns what was printed
        public static string Run(params string[] actions)
        {
            StringBuilder outer = capture;
            capture = new StringBuilder();
            try
            {
                Feed(actions);
                Loop(() => NSApplication.SharedApplication != null && NSApplication.SharedApplication.Terminated);
                RunWork();
                return capture.ToString();
            }
            finally
            {
                if (outer != null) outer.Append(capture);
                capture = outer;
            }
        }

        #endregion

        #region main thread

        internal static bool IsMainThread { get { return mainThread == 0 || Thread.CurrentThread.ManagedThreadId == mainThread; } }

        internal static void Post(Action action)
        {
            lock (gate)
            {
                work.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        // runs the action on the main thread and waits for it
        internal static void Send(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            CancellationToken token;
            lock (gate) token = (startedIn.Value ?? session).Token;
            token.ThrowIfCancellationRequested();
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait(token);
            }
            if (error != null)
                throw new TargetInvocationException(error);
        }

        internal static void Schedule(NSTimer timer) { lock (gate) { timers.Add(timer); Monitor.PulseAll(gate); } }
        internal static void Unschedule(NSTimer timer) { lock (gate) timers.Remove(timer); }

        static bool RunWork()
        {
            bool ran = false;
            while (true)
            {
                Action a;
                lock (gate)
                {
                    if (work.Count == 0) return ran;
                    a = work.Dequeue();
                }
                a();
                ran = true;
            }
        }

        static bool RunTimers()
        {
            NSTimer due;
            lock (gate)
                due = timers.Where(t => t.FireDate <= DateTime.UtcNow).OrderBy(t => t.FireDate).FirstOrDefault();
            if (due == null) return false;
            due.Fire();
            return true;
        }

        // how long the loop may sleep before the next timer is due
        static int NextTimer()
        {
            if (timers.Count == 0) return Timeout.Infinite;
            double ms = (timers.Min(t => t.FireDate) - DateTime.UtcNow).TotalMilliseconds;
            return (int)Math.Max(0, Math.Ceiling(ms));
        }

        static void StartReading()
        {
            if (fed || reading) return;
            reading = true;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lock (gate) { lines.Enqueue(line); Monitor.PulseAll(gate); }
                lock (gate) { inputEnded = true; Monitor.PulseAll(gate); }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        static bool AtEnd { get { return lines.Count == 0 && (fed || inputEnded); } }

        // the run loop: main-thread work, timers and user actions until done or the input ends
        internal static void Loop(Func<bool> done)
        {
            while (!done())
            {
                if (RunWork() || RunTimers()) continue;
                string line = null;
                lock (gate)
                {
                    if (AtEnd) return;
                    StartReading();
                    if (lines.Count > 0) line = lines.Dequeue();
                    else if (work.Count == 0) Monitor.Wait(gate, NextTimer());
                }
                if (line != null) Execute(line);
            }
        }

        // the answer to an alert or panel; null at the end of the input
        internal static string ReadAnswer()
        {
            lock (gate)
            {
                while (lines.Count == 0)
                {
                    if (AtEnd) return null;
                    StartReading();
                    Monitor.Wait(gate);
                }
                string answer = lines.Dequeue();
                Echo(answer);
                return answer;
            }
        }

        // reads which of the buttons the user clicks: its number from 1 or its title; the last one at the end of the input
        internal static int Choose(IList<string> buttons)
        {
            Print("  buttons: " + string.Join("  ", buttons.Select((b, i) => "[" + (i + 1) + "] " + b)));
            while (true)
            {
                string answer = ReadAnswer();
                int index;
                if (answer == null)
                    index = buttons.Count - 1;
                else if (!int.TryParse(answer.Trim(), out index) || --index < 0 || index >= buttons.Count)
                    index = buttons.ToList().FindIndex(b => b.Equals(answer.Trim(), StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    Print("  -> " + buttons[index]);
                    return index;
                }
                Print("  ? answer with a button's number or title");
            }
        }

        #endregion

        #region output

        internal static void Print(string text)
        {
            Output.WriteLine(text);
            if (capture != null) capture.AppendLine(text);
        }

        static void Echo(string line)
        {
            if (fed || Console.IsInputRedirected)
                Print("> " + line);
        }

        internal static string Indent(string text, string indent)
        {
            return indent + (text ?? "").Replace("\r\n", "\n").Replace("\n", "\n" + indent);
        }

        #endregion

        #region windows and targets

        internal static void OrderFront(NSWindow window)
        {
            order.Remove(window);
            order.Add(window);
        }

        // the window the user acts in: the modal one while it runs, else the front one
        static IEnumerable<NSWindow> ActiveWindows()
        {
            NSWindow modal = NSApplication.SharedApplication == null ? null : NSApplication.SharedApplication.ModalWindow;
            if (modal != null) return new[] { modal };
            return order.Where(w => w.IsVisible).Reverse();
        }

        static IEnumerable<NSView> ViewsOf(NSView view)
        {
            if (!view.IsShown) yield break;
            yield return view;
            foreach (NSView sub in view.Subviews)
                foreach (NSView v in ViewsOf(sub))
                    yield return v;
        }

        static string TitleOf(NSView v)
        {
            if (v is NSButton) return ((NSButton)v).Title;
            if (v is NSBox) return ((NSBox)v).Title;
            if (v is NSTextField && !((NSTextField)v).Editable) return ((NSTextField)v).StringValue;
            return null;
        }

        static T Find<T>(string name) where T : NSObject
        {
            foreach (NSWindow w in ActiveWindows())
            {
                List<NSView> views = ViewsOf(w.ContentView).ToList();
                NSView v = views.FirstOrDefault(x => x.OutletName == name)
                    ?? views.FirstOrDefault(x => string.Equals(TitleOf(x), name, StringComparison.OrdinalIgnoreCase));
                if (v != null)
                {
                    if (v is T) return (T)(NSObject)v;
                    throw new CommandException(name + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
                }
            }
            throw new CommandException("no " + name + " on screen");
        }

        // sends the action to the target's method exported with that selector
        internal static void Perform(NSObject target, string selector, NSObject sender)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.GetCustomAttributes<ExportAttribute>(false).Any(a => a.Selector == selector));
                if (m != null)
                {
                    try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { sender }); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    return;
                }
            }
            Print("[" + target.GetType().Name + " does not answer " + selector + "]");
        }

        #endregion

        #region user actions

        static string[] Split(string line, int count)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < count)
                throw new CommandException("usage: see the list of user actions at the top of Host.cs");
            return parts;
        }

        static int Index(string s)
        {
            int i;
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                throw new CommandException(s + " is not a number");
            return i;
        }

        // runs one user action against the windows on screen
        static void Execute(string line)
        {
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) return;
            Echo(line);
            string[] w = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "show": Show(); break;
                    case "click": Click(Split(line, 2)[1]); break;
                    case "check":
                    case "uncheck":
                        {
                            NSButton b = Find<NSButton>(Split(line, 2)[1]);
                            if (!b.IsCheckBox) throw new CommandException(b.OutletName + " is no check box");
                            if ((b.State == NSCellStateValue.On) != (w[0].ToLowerInvariant() == "check")) b.PerformClick(null);
                            break;
                        }
                    case "type":
                        {
                            string[] p = Split(line, 2)[1].Split(new[] { ' ' }, 2);
                            NSTextField f = Find<NSTextField>(p[0]);
                            if (!f.Editable || !f.Enabled) throw new CommandException(p[0] + " takes no typing");
                            f.StringValue = p.Length < 2 ? "" : p[1].Trim();
                            f.SendAction();
                            break;
                        }
                    case "pick":
                        {
                            string[] p = Split(line, 3);
                            NSComboBox c = Find<NSComboBox>(p[1]);
                            int i;
                            if (!int.TryParse(p[2], out i))
                                i = Enumerable.Range(0, (int)c.Count).Where(x => c.GetItemObject(x).ToString() == p[2]).DefaultIfEmpty(-1).First();
                            if (i < 0 || i >= c.Count) throw new CommandException(p[1] + " has no item " + p[2]);
                            c.SelectItem(i);
                            c.SendAction();
                            break;
                        }
                    case "set":
                        {
                            string[] p = Split(line, 3);
                            NSStepper s = Find<NSStepper>(p[1]);
                            s.StringValue = p[2];
                            s.SendAction();
                            break;
                        }
                    case "select": Select(Split(line, 3)); break;
                    case "edit": Edit(Split(line, 5)); break;
                    case "doubleclick":
                        {
                            string[] p = Split(line, 3);
                            NSTableView t = Find<NSTableView>(p[1]);
                            t.SelectRow(Row(t, p[2]), false);
                            if (t.DoubleAction != null) Perform(t.Target, t.DoubleAction, t);
                            break;
                        }
                    case "close":
                        {
                            NSWindow front = ActiveWindows().FirstOrDefault();
                            if (front == null) throw new CommandException("no window on screen");
                            front.StandardWindowButton(NSWindowButton.CloseButton).PerformClick(null);
                            break;
                        }
                    case "quit": NSApplication.SharedApplication.Terminate(null); break;
                    case "wait": Wait(double.Parse(Split(line, 2)[1], CultureInfo.InvariantCulture)); break;
                    default: throw new CommandException("unknown action " + w[0]);
                }
            }
            catch (CommandException e)
            {
                Print("? " + e.Message);
            }
        }

        static void Click(string name)
        {
            NSView v = Find<NSView>(name);
            if (v is NSButton) ((NSButton)v).PerformClick(null);
            else if (v is NSControl) throw new CommandException(name + " is no button");
            else v.MouseDown(new NSEvent());
        }

        static int Row(NSTableView t, string s)
        {
            int row = Index(s);
            if (row < 0 || row >= t.RowCount) throw new CommandException(t.OutletName + " has no row " + s);
            return row;
        }

        static void Select(string[] p)
        {
            NSView v = Find<NSView>(p[1]);
            if (v is NSTabView)
            {
                NSTabView tabs = (NSTabView)v;
                int i;
                NSTabViewItem item = int.TryParse(p[2], out i) && i >= 0 && i < tabs.Items.Length ? tabs.Items[i]
                    : tabs.Items.FirstOrDefault(x => x.Label.Equals(p[2], StringComparison.OrdinalIgnoreCase));
                if (item == null) throw new CommandException(p[1] + " has no tab " + p[2]);
                tabs.Select(item);
            }
            else if (v is NSTableView)
            {
                NSTableView t = (NSTableView)v;
                t.EndEditing();
                if (p[2].Equals("none", StringComparison.OrdinalIgnoreCase)) t.DeselectAll(null);
                else t.SelectRow(Row(t, p[2]), false);
            }
            else throw new CommandException(p[1] + " is neither a table nor a tab view");
        }

        static void Edit(string[] p)
        {
            NSTableView t = Find<NSTableView>(p[1]);
            int row = Row(t, p[2]);
            NSTableColumn[] columns = t.TableColumns();
            int ci;
            NSTableColumn column = columns.FirstOrDefault(c => c.OutletName == p[3] || c.Identifier == p[3] || c.Title == p[3])
                ?? (int.TryParse(p[3], out ci) && ci >= 0 && ci < columns.Length ? columns[ci] : null);
            if (column == null) throw new CommandException(p[1] + " has no column " + p[3]);
            if (!column.Editable) throw new CommandException("column " + p[3] + " is not editable");
            t.EditColumn(Array.IndexOf(columns, column), row, null, true);
            NSComboBoxCell cell = column.DataCell as NSComboBoxCell;
            string text = cell == null ? p[4] : cell.Complete(p[4]);
            t.EndEditing();
            t.DataSource.SetObjectValue(t, new NSString(text), column, row);
            t.ReloadData();
        }

        static void Wait(double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (RunWork() || RunTimers()) continue;
                lock (gate)
                    if (work.Count == 0)
                    {
                        int left = (int)Math.Ceiling((end - DateTime.UtcNow).TotalMilliseconds);
                        int next = NextTimer();
                        Monitor.Wait(gate, Math.Max(0, next == Timeout.Infinite ? left : Math.Min(left, next)));
                    }
            }
        }

        #endregion

        #region show

        static void Show()
        {
            foreach (NSWindow w in order.Where(x => x.IsVisible))
            {
                Print("== " + w.Title + (NSApplication.SharedApplication.ModalWindow == w ? " (modal)" : "") + " ==");
                foreach (NSView v in w.ContentView.Subviews)
                    Describe(v, "  ");
            }
            foreach (NSPopover p in Popovers)
            {
                NSTextField text = p.ContentViewController == null ? null : p.ContentViewController.View as NSTextField;
                Print("popover at " + (p.PositioningView == null ? "?" : p.PositioningView.OutletName) + ": " + (text == null ? "" : text.StringValue));
            }
        }

        static void Describe(NSView v, string indent)
        {
            if (!v.IsShown) return;
            string name = v.OutletName == null ? "" : " " + v.OutletName;
            string tip = v.ToolTip == null ? "" : "  (tooltip: " + v.ToolTip + ")";
            string off = v is NSControl && !((NSControl)v).Enabled ? " (disabled)" : "";
            string nested = indent + "  ";

            if (v is NSButton)
            {
                NSButton b = (NSButton)v;
                Print(indent + (b.IsCheckBox ? "checkbox" + name + ": [" + (b.State == NSCellStateValue.On ? "x" : " ") + "] " : "button" + name + ": ")
                    + b.Title + off + tip);
            }
            else if (v is NSComboBox)
            {
                NSComboBox c = (NSComboBox)v;
                Print(indent + "combo" + name + ": " + c.StringValue + off + tip);
                Print(nested + "items: " + string.Join(" | ", Enumerable.Range(0, (int)c.Count).Select(i => (i == c.SelectedIndex ? "*" : "") + c.GetItemObject(i))));
            }
            else if (v is NSStepper)
            {
                NSStepper s = (NSStepper)v;
                Print(indent + "stepper" + name + ": " + s.StringValue + " (" + s.MinValue + ".." + s.MaxValue + ")" + off + tip);
            }
            else if (v is NSTextField)
            {
                NSTextField t = (NSTextField)v;
                Print(indent + (t.Editable ? "field" : "label") + name + ": " + Indent(t.StringValue, nested).TrimStart() + off + tip);
            }
            else if (v is NSTableView)
                DescribeTable((NSTableView)v, indent, name, tip);
            else if (v is NSImageView)
            {
                NSImageView i = (NSImageView)v;
                Print(indent + "image" + name + ": " + (i.Image == null ? "none" : i.Image.Size.Width + "x" + i.Image.Size.Height
                    + " at " + i.Frame + ", opacity " + i.AlphaValue.ToString("0.00", CultureInfo.InvariantCulture)) + tip);
            }
            else if (v is NSTabView)
            {
                NSTabView tabs = (NSTabView)v;
                Print(indent + "tabs" + name + ": " + string.Join(" | ", tabs.Items.Select(i => i == tabs.Selected ? "[" + i.Label + "]" : i.Label)) + tip);
                if (tabs.Selected != null && tabs.Selected.View != null)
                    foreach (NSView sub in tabs.Selected.View.Subviews)
                        Describe(sub, nested);
            }
            else
            {
                if (v is NSBox) Print(indent + "box" + name + ": " + ((NSBox)v).Title + tip);
                else if (v.OutletName != null) Print(indent + "view" + name + tip);
                else nested = indent;
                foreach (NSView sub in v.Subviews)
                    Describe(sub, nested);
            }
        }

        static void DescribeTable(NSTableView t, string indent, string name, string tip)
        {
            NSTableColumn[] columns = t.TableColumns();
            Print(indent + "table" + name + ": " + t.RowCount + " rows" + tip);
            Print(indent + "     " + string.Join(" | ", columns.Select(c => c.Title)));
            for (int r = 0; r < t.RowCount; r++)
                Print(indent + (t.SelectedRows.ToArray().Contains((nuint)r) ? " *" : "  ") + r.ToString().PadLeft(2) + ": "
                    + string.Join(" | ", columns.Select(c => t.GetText(c, r))));
            if (t.EditedRow >= 0)
                Print(indent + "  editing row " + t.EditedRow + ", column " + columns[(int)t.EditedColumn].Title);
        }

        #endregion
    }
}

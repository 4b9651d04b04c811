using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using NanoConfig;
using Xunit;

// the stand-in host is one per process: tests take turns
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NanoConfig.Tests
{
    /// <summary>
    /// NanoConfig's main window started as the host starts it (/noads), over a temporary Nano drive mounted as a volume,
    /// driven by the user actions of the stand-in host (see stubs/Xamarin.Mac/Host.cs).
    /// </summary>
    public sealed class NanoHarness : IDisposable
    {
        public const string Waypoints =
            "name,code,country,lat,lon,elev,style,rwdir,rwlen,freq,desc\r\n" +
            "\"Lesce Bled\",\"LESCE\",SI,4621.500N,01410.633E,503.0m,5,130,1140.0m,123.500,\"Airfield\"\r\n" +
            "\"Ptuj\",\"PTUJ\",SI,4623.133N,01549.983E,212.0m,2,110,1180.0m,123.500,\"Airfield\"\r\n" +
            "\"Celje\",\"CELJE\",SI,4614.117N,01513.950E,244.0m,2,90,1200.0m,123.500,\"Airfield\"\r\n";

        // a declaration of 10 Dec 2026: pilot Janez Novak, task Lesce Bled - Celje - Ptuj - Lesce Bled
        public const string Declaration =
            "HFDTE101226\r\nHFPLTPILOT:Janez Novak\r\nHFGTYGLIDERTYPE:Discus 2\r\nHFGIDGLIDERID:S5-3012\r\n" +
            "C101226120000000000121002\r\nC0000000N00000000E\r\nC4621500N01410633ELesce Bled\r\nC4614117N01513950ECelje\r\n" +
            "C4623133N01549983EPtuj\r\nC4621500N01410633ELesce Bled\r\nC0000000N00000000E\r\n";

        /// <summary>the folder laid out like a Nano's drive (info.txt, system/)</summary>
        public string Drive { get; }

        /// <summary>where it is mounted; the program sees the Nano there (with a trailing '/')</summary>
        public string MountPoint { get; }

        public MainWindowController Controller { get; private set; }

        readonly bool mounted;

        /// <summary>what the host printed while the program started (alerts)</summary>
        public string StartOutput { get; private set; }

        /// <param name="layDrive">adds files to the drive before it is mounted; null: an empty Nano4 with no system folder</param>
        /// <param name="mount">false: no Nano connected</param>
        /// <param name="answers">answers to the alerts the start shows</param>
        public NanoHarness(Action<string> layDrive = null, bool mount = true, params string[] answers)
        {
            string root = Path.Combine(Path.GetTempPath(), "nanoconfig-tests-" + Guid.NewGuid().ToString("N"));
            Drive = Path.Combine(root, "drive");
            MountPoint = Path.Combine(root, "NANO");
            Directory.CreateDirectory(Drive);
            Directory.CreateDirectory(MountPoint);
            // Without layDrive this is all the drive holds: no system folder.
            File.WriteAllText(Path.Combine(Drive, "info.txt"), "LX Nano4\nBootloader v1.00\nApplication v1.20\n");
            layDrive?.Invoke(Drive);
            if (mount)
                Exec("mount", "--bind \"" + Drive + "\" \"" + MountPoint + "\"");
            // Dispose unmounts only what was mounted here.
            mounted = mount;

            NSApplication.Init();
            Host.Arguments = new[] { "NanoConfig.exe", "/noads" };
            Host.Output = TextWriter.Null;
            // Only what the program prints while starting is kept in StartOutput; Run returns what
            // comes after.
            Host.Feed(answers);
            StringWriter start = new StringWriter();
            Host.Output = start;
            Controller = new MainWindowController();
            // Asking for the window loads the controller's nib and then runs WindowDidLoad.
            Controller.Window.MakeKeyAndOrderFront(null);
            StartOutput = start.ToString();
            Host.Output = TextWriter.Null;
        }

        /// <summary>runs user actions (and answers to the alerts they show); returns what the host printed</summary>
        public string Run(params string[] actions)
        {
            return Host.Run(actions);
        }

        /// <summary>the main window's logic behind the controller</summary>
        public MainFormAbstract Form
        {
            // Abstract is a non-public field read by name: renaming it makes GetField return null,
            // and this then fails only at run time.
            get { return (MainFormAbstract)typeof(MainWindowController).GetField("Abstract", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Controller); }
        }

        /// <summary>the task table's rows as its data source holds them</summary>
        public string[][] Rows
        {
            get { return ((LXTableViewSimpleDataSource)Controller.gridTask.DataSource).Rows.ToArray(); }
        }

        /// <summary>lays the given files (path under the drive, content) on the drive</summary>
        public static Action<string> Files(params string[] pathsAndContents)
        {
            return drive =>
            {
                // Arguments come in pairs (path, content); an odd count throws on the last path.
                for (int i = 0; i < pathsAndContents.Length; i += 2)
                {
                    string path = Path.Combine(drive, pathsAndContents[i]);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, pathsAndContents[i + 1]);
                }
            };
        }

        public string[] Names
        {
            get { return Rows.Select(r => r[1]).ToArray(); }
        }

        public bool Terminated
        {
            get { return NSApplication.SharedApplication.Terminated; }
        }

        public void Dispose()
        {
            // A fresh application and host, so nothing this test left behind reaches the next one.
            NSApplication.Init();
            // the program's start-up work on the Nano (its copy of NanoConfig) ends before the Nano is unplugged
            System.Threading.SpinWait.SpinUntil(() => !Form.worker.IsBusy, 10000);
            if (mounted)
                Exec("umount", "\"" + MountPoint + "\"");
            // This comes after the unmount, so the mount point is an empty folder and the drive is
            // deleted only once.
            Directory.Delete(Path.GetDirectoryName(Drive), true);
        }

        static void Exec(string file, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                // Standard error is read to its end before waiting, so a full pipe can't block the
                // child while this waits for it.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + ": " + err);
            }
        }
    }
}

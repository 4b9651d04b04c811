using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;

namespace NanoConfig
{
    /// <summary>
    /// The program's host: its version, its place on disk, other processes, images.
    /// </summary>
    public static class UtilAbstract
    {
        /// <summary>
        /// The version comes from the assembly's metadata.
        /// </summary>
        public static Version RunningVersion()
        {
            return typeof(UtilAbstract).Assembly.GetName().Version;
        }

        // closes the windows (each asks what its closing asks) and ends the application; a window kept open keeps it running
        public static void ExitApplication()
        {
            foreach (NSWindow window in NSApplication.SharedApplication.Windows)
            {
                window.PerformClose(window);
                // Stops at the first window that stays open; the windows after it are not asked.
                if (window.IsVisible) return;
            }
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        // the running program: its .app bundle when it runs from one
        public static String ExecutablePath()
        {
            return GetAppPath(typeof(UtilAbstract).Assembly.Location);
        }

        // the .app bundle enclosing the path, else the path itself
        public static String GetAppPath(String path)
        {
            // Walks up the path until a folder ending in .app is found. For
            // /A/B.app/Contents/x.exe the result is /A/B.app. At the root GetDirectoryName gives
            // null, which ends the loop.
            for (String p = path; !String.IsNullOrEmpty(p); p = Path.GetDirectoryName(p))
            {
                if (p.EndsWith(".app", StringComparison.OrdinalIgnoreCase) && Directory.Exists(p))
                    return p;
            }
            return path;
        }

        public static void StopProcess(Process process)
        {
            process.Kill();
            // Waits at most 5 s and returns even if the process is still running.
            process.WaitForExit(5000);
        }

        // copies a file, or a folder (an app bundle) with all it holds, replacing the destination
        public static void CopyFileOrFolder(String src, String dest)
        {
            if (!Directory.Exists(src))
            {
                File.Copy(src, dest, true);
                return;
            }

            // The destination is removed first, so nothing from an earlier copy is left beside the
            // new one.
            if (Directory.Exists(dest)) Directory.Delete(dest, true);
            else if (File.Exists(dest)) File.Delete(dest);
            Directory.CreateDirectory(dest);
            foreach (String file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
            foreach (String dir in Directory.GetDirectories(src))
                CopyFileOrFolder(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }

        // starts a program: an app bundle's executable (Contents/MacOS), or an assembly on the runtime running this one
        public static void RunExe(String path, String args)
        {
            ProcessStartInfo info;
            if (Directory.Exists(path))
                info = new ProcessStartInfo(Directory.GetFiles(Path.Combine(path, "Contents", "MacOS")).First(), args);
            else if (Type.GetType("Mono.Runtime") != null)
            {
                // Under Mono the running runtime is started, with the quoted assembly path as its
                // first argument.
                info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + path + "\" " + args);
                // a copy of the program elsewhere loads its libraries from the running program's folder
                info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(UtilAbstract).Assembly.Location);
            }
            else
                info = new ProcessStartInfo(path, args);
            // Must be false for EnvironmentVariables to be passed to the new process.
            info.UseShellExecute = false;
            Process.Start(info);
        }

        // the image in the data, null when it is none
        public static Object ImageFromData(byte[] data, String path)
        {
            NSImage image = new NSImage(NSData.FromArray(data));
            // IsValid is false when the data is not a readable image.
            return image.IsValid ? image : null;
        }
    }
}

using System;
using System.IO;
using System.Reflection;

namespace NanoConfig.Core
{
    public enum NanoType
    {
        Nano,
        Nano3,
        Nano4
    }

    /// <summary>
    /// A connected Nano: its drive and its type.
    /// </summary>
    public class NanoInfo
    {
        public string DriveLetter { get; set; }
        public NanoType Type { get; set; }

        // names of the firmware files on the update server
        public string GetRemoteBootName()
        {
            switch (Type)
            {
                case NanoType.Nano3: return "boot_n3.fw";
                case NanoType.Nano4: return "boot_nano4.fw";
                default: return "lxboot.fw";
            }
        }

        public string GetRemoteAppName()
        {
            switch (Type)
            {
                case NanoType.Nano3: return "nano3.fw";
                case NanoType.Nano4: return "nano4.zfw";
                default: return "lxnano.fw";
            }
        }

        public string GetRemoteAppInitName()
        {
            switch (Type)
            {
                case NanoType.Nano3: return "n3_init.bin";
                case NanoType.Nano4: return "n4_init.bin";
                default: return null;
            }
        }
    }

    public static class Nano
    {
        public const string InfoFile = "info.txt";

        /// <summary>
        /// Finds the Nano among the mounted volumes by its info file.
        /// </summary>
        /// <returns>the Nano found, null when none is connected</returns>
        public static NanoInfo DetectNano()
        {
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                try
                {
                    string drive = d.RootDirectory.FullName;
                    if (!drive.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        drive += Path.DirectorySeparatorChar;
                    if (!File.Exists(drive + InfoFile))
                        continue;

                    NanoInfo nano = new NanoInfo();
                    nano.DriveLetter = drive;
                    nano.Type = NanoType.Nano;
                    foreach (string line in File.ReadAllLines(drive + InfoFile))
                    {
                        if (line.Contains("Nano4")) nano.Type = NanoType.Nano4;
                        else if (line.Contains("Nano3")) nano.Type = NanoType.Nano3;
                    }
                    return nano;
                }
                catch
                {
                    // drive not ready or not readable
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the copy of NanoConfig on the Nano up to date.
        /// </summary>
        /// <returns>true when the running version was copied to the Nano</returns>
        public static bool UpdateNano(string drive)
        {
            string app = UtilAbstract.GetAppPath(UtilAbstract.ExecutablePath());
            string dest = drive + Path.GetFileName(app);
            Version onNano = CopyVersion(dest);
            if (onNano != null && onNano >= UtilAbstract.RunningVersion())
                return false;

            UtilAbstract.CopyFileOrFolder(app, dest);
            return true;
        }

        // version of a copy of NanoConfig: the assembly itself or the one inside its app bundle
        private static Version CopyVersion(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    path = Path.Combine(path, "Contents/MonoBundle/NanoConfig.exe");
                if (File.Exists(path))
                    return AssemblyName.GetAssemblyName(path).Version;
            }
            catch
            {
                // not an assembly
            }
            return null;
        }
    }
}

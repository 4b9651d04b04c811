/*
 * Checks for and installs firmware updates for a connected device, and new versions of the desktop
 * app itself. Callers push CheckForUpdate or Update jobs onto a stack, and one BackgroundWorker
 * drains it and reports through the UpdateAvailable, Updating and DownloadFailed events. Firmware
 * files are downloaded, checked against the server's MD5, and copied to the device drive under
 * model-specific names. A self-update unzips the downloaded app bundle, copies the running app to
 * a temp .app and starts that copy with /update. Init in that copy replaces the original and
 * relaunches it with /delete, which waits for the temp copy to be removed and then confirms the
 * new version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using NanoConfig.Core;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using System.IO.Compression;

namespace NanoConfig.Updating
{
    class LXUpdater
    {
        #region constants

        // Names of the update files
        private const string NANO_BOOT  = "lxboot.fw";      // filename at nano1
        /// <summary>
        /// Target names at the root of the device drive, picked by drive.Type in the Update job;
        /// for a Nano3 the init image is written alongside the application firmware.
        /// </summary>
        private const string NANO_APP   = "lxnano.fw";
        private const string NANO3_BOOT = "boot_n3.fw";     // filename at nano3
        private const string NANO3_APP  = "nano3.fw";
        private const string NANO3_APPINIT = "n3_init.bin";
        private const string NANO4_BOOT = "boot_nano4.fw";  // filename at nano4
        private const string NANO4_APP  = "nano4.zfw";
        private const string NANO4_APPINIT = "n4_init.bin";

        // Name of the NanoConfig download file
        //    NanoConfig on homepage is ZIP compressed
        //    We rename it temporary to "*.app_zip" and then unzip it
        private const string APP_EXT = ".app_zip";
        #endregion
        #region events
        /// <summary>
        /// All three are raised from worker_DoWork, so handlers run on the background thread and
        /// must marshal any UI work themselves.
        /// </summary>
        public event UpdateEventHandler UpdateAvailable;
        public event UpdateEventHandler DownloadFailed;
        public event UpdateEventHandler Updating;
        #endregion
        #region declarations

        /// <summary>
        /// Kind of job the worker is processing now. IsUpdating reads it, and it keeps the last
        /// job's kind after the worker has finished.
        /// </summary>
        private UpdateTaskType curTaskType;
        private BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Jobs are popped last-in first-out, so a job pushed while the worker runs is handled
        /// before older jobs still waiting.
        /// </summary>
        private Stack<UpdateTask> tasks = new Stack<UpdateTask>();
        /// <summary>
        /// Cleared by Update and set again only near the end of an Update job, so Update calls made
        /// in between are dropped without notice.
        /// </summary>
        private bool AllowUpdate = true;    // used to avoid more than one update thread!
        #endregion
        #region methods

        /// <summary>
        /// Only DoWork is wired, and results are reported through this class's own events instead
        /// of worker completion.
        /// </summary>
        public LXUpdater()
        {
            // define worker parameters
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        }

        /// <summary>
        /// Queues a version check and starts the worker if it is idle; if it is busy, the running
        /// loop picks the job up when it next pops.
        /// </summary>
        public void CheckForUpdate(NanoInfo drive)
        {
            tasks.Push(new UpdateTask(UpdateTaskType.CheckForUpdate, new object[] { drive }));
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// True only while the worker runs an Update job; a running version check gives false.
        /// </summary>
        public bool IsUpdating()
        {
            if (worker.IsBusy && curTaskType == UpdateTaskType.Update)
                return true;
            return false;
        }

        /// <summary>
        /// update is a flag set, e.g. NanoBoot | NanoApp = 6 installs both firmware images but not
        /// the desktop app.
        /// </summary>
        public void Update(NanoInfo drive, UpdateApps update)
        {
            if (AllowUpdate)
            {
                AllowUpdate = false; // whle updating, no more updates are allowed!

                // The drive and flags travel in the task's object array and are cast back in
                // worker_DoWork in this order.
                tasks.Push(new UpdateTask(UpdateTaskType.Update, new object[] { drive, update }));
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs inside the temporary copy started with /update. It finds the process whose main
        /// module path resolves to dest, stops it, copies src over dest, removes src and relaunches
        /// dest with /delete naming this copy's path. If no running process matches dest, nothing
        /// is copied.
        /// </summary>
        public static void Update(string src, string dest)
        {
            try
            {
                foreach (Process p in Process.GetProcesses())
                {
                    string apath = null;
                    // find the running copy of the program
                    try
                    {
                        if (p.MainModule != null)
                        {
                            apath = Path.GetFullPath(p.MainModule.FileName);
                            // if it is inside an executable, extract the path to the executable!
                            apath = UtilAbstract.GetAppPath(apath);
                        }
                    }
                    catch
                    {
                        // sometimes there are zombie processes running with current name!
                        // but that throws an error if asked for MainModule.FileName
                    }
                    if (Path.GetFullPath(dest) == apath)
                    {
                        // ... and kill it, then...
                        UtilAbstract.StopProcess(p);
                        // Gives the stopped process a second to release its files before the copy.
                        Thread.Sleep(1000); // Wait a seccond
                        // copy/move the new verison of the program
                        for (int tryCount = 0; tryCount < 3; tryCount++)
                        {
                            try
                            {
                                UtilAbstract.CopyFileOrFolder(src, dest);
                                break;
                            }
                            catch (Exception) when (tryCount < 2)
                            {
                                //File locked... retrying
                                Thread.Sleep(1000);
                            }
                        }
                       
                        // check if acting file still exists, if yes, wait until it is deleted!
                        WaitDelete(src);

                        // ... and run it
                        UtilAbstract.RunExe(dest, String.Format("/delete \"{0}\"", UtilAbstract.ExecutablePath()));

                        // Only the first matching process is handled.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                FormAbstract.ShowMessage(
                    "Error while updating NanoConfig:\r\n" + ex.Message,
                    "NanoConfig Update Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

            }
        }

        /// <summary>
        /// Keeps retrying deletion once a second until neither a file nor a directory with this
        /// name exists. It returns at once if the path is already gone and keeps looping as long as
        /// deletion fails.
        /// </summary>
        public static void WaitDelete(string filename)
        {
            while (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }
            while (Directory.Exists(filename))
            {
                try
                {
                    Directory.Delete(filename, true);
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Returns the file's MD5 as 32 lowercase hex characters, two per byte, e.g. bytes 0x0A
        /// 0xFF give "0aff". Any error while reading yields null.
        /// </summary>
        private string CalcMD5(string filename)
        {
            FileStream instream = null;
            try
            {
                MD5 md5 = MD5.Create();
                instream = File.OpenRead(filename);
                byte[] hash = md5.ComputeHash(instream);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2").ToLower());
                return sb.ToString();
            }
            catch
            {
            }
            finally
            {
                if (instream != null)
                    instream.Close();
            }
            return null;
        }

        /// <summary>
        /// Each On method builds an UpdateArgs only when a handler is attached.
        /// </summary>
        private void OnUpdateAvailable(UpdateApps updates, int bootVer, int appVer)
        {
            if (UpdateAvailable != null)
            {
                UpdateArgs e = new UpdateArgs(updates, bootVer, appVer);
                UpdateAvailable(this, e);
            }
        }

        public void OnDownloadFailed(UpdateApps updates, int bootVer, int appVer)
        {
            if (DownloadFailed != null)
            {
                UpdateArgs e = new UpdateArgs(updates, bootVer, appVer);
                DownloadFailed(this, e);
            }
        }

        /// <summary>
        /// The Update job passes 0 for both versions; only CheckForUpdate reports real local
        /// versions.
        /// </summary>
        public void OnUpdating(UpdateApps updates, int bootVer, int appVer)
        {
            if (this.Updating != null)
            {
                UpdateArgs e = new UpdateArgs(updates, bootVer, appVer);
                this.Updating(this, e);
            }
        }

        /// <summary>
        /// Reserves a unique temp path ending in ext. A fresh temp name is deleted and drawn again
        /// while name plus ext already exists, then name plus ext is created empty so later calls
        /// skip it, e.g. X.tmp becomes X.tmp.app_zip.
        /// </summary>
        private string GetTempFileName(string ext)
        {
            string tempFilename = null;
            do
            {
                tempFilename = Path.GetTempFileName();
                File.Delete(tempFilename);
            } while (File.Exists(tempFilename + ext));

            File.Create(tempFilename + ext).Close();
            return tempFilename + ext;
        }

        

        /// <summary>
        /// Reads the info file on the drive and turns the "Bootloader v" and "Application v" lines
        /// into hundredths, e.g. "Application v2.05" gives 205. A value stays 0 if the file is
        /// missing or unreadable or lacks that line.
        /// </summary>
        public void GetBootAppVersion(string drive, out int bootVer, out int appVer)
        {
            bootVer = 0;
            appVer = 0;
            StreamReader sr = null;
            try
            {
                string infofile = drive + Nano.InfoFile;
                if (File.Exists(infofile))
                {
                    sr = new StreamReader(infofile);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        double ver;
                        if (line.StartsWith("Bootloader v"))
                        {
                            // Substring(12) and Substring(13) skip exactly the matched prefixes.
                            // The invariant culture parses "2.05" with a dot in any locale, and a
                            // failed parse leaves ver at 0.
                            Double.TryParse(line.Substring(12), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out ver);
                            // Math.Round matters because 2.05 * 100 is slightly below 205 in
                            // binary floating point, and a plain cast would give 204.
                            bootVer = (int)Math.Round(ver * 100);
                        }
                        else if (line.StartsWith("Application v"))
                        {
                            Double.TryParse(line.Substring(13), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out ver);
                            appVer = (int)Math.Round(ver * 100);
                        }
                        // Reading stops once both versions are non-zero, so later lines cannot
                        // override them.
                        if (bootVer != 0 && appVer != 0)
                            return;
                    }
                }
            }
            catch
            {
                // files is corrupt
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
        }

        #endregion
        #region events
        /// <summary>
        /// Drains the stack one job at a time. progName, the assembly name plus .app_zip, is the
        /// prog name sent for the desktop app's version, hash and download.
        /// </summary>
        public void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // extract all update tasks from stack and work on them...
            string progName = Assembly.GetExecutingAssembly().GetName().Name + APP_EXT;
            while (tasks.Count > 0)
            {
                UpdateTask task = tasks.Pop();
                // Kept in the field so IsUpdating can see which kind of job is running.
                curTaskType = task.TaskType;
                string proginfo;
                NanoInfo drive = null;
                string bootName, appName;
                switch (curTaskType)
                {
                    #region check for available updates
                    case UpdateTaskType.CheckForUpdate:
                        UpdateApps updates = UpdateApps.None;
                        int remoteBootVer, remoteAppVer;
                        int localBootVer, localAppVer;

                        remoteBootVer = remoteAppVer = 0;
                        drive = (NanoInfo)task.Arguments[0];

                        // The check runs only when the drive reports both remote names; otherwise
                        // no event is raised for this job.
                        bootName = drive.GetRemoteBootName();
                        appName = drive.GetRemoteAppName();
                        if (!String.IsNullOrEmpty(appName) && !String.IsNullOrEmpty(bootName))
                        {
                            GetBootAppVersion(drive.DriveLetter, out localBootVer, out localAppVer);

                            proginfo = WebClient.GetResponse(bootName, RequestType.ver);
                            if (!String.IsNullOrEmpty(proginfo))
                            {
                                // A firmware part is flagged only when the reply parses to a
                                // positive number above the local value, e.g. local 204 and remote
                                // 205 sets NanoBoot. An unparsable reply leaves 0 and flags
                                // nothing.
                                Int32.TryParse(proginfo, out remoteBootVer);
                                if (remoteBootVer > 0 && localBootVer < remoteBootVer)
                                    updates |= UpdateApps.NanoBoot;
                            }
                            proginfo = WebClient.GetResponse(appName, RequestType.ver);
                            if (!String.IsNullOrEmpty(proginfo))
                            {
                                Int32.TryParse(proginfo, out remoteAppVer);
                                if (remoteAppVer > 0 && localAppVer < remoteAppVer)
                                    updates |= UpdateApps.NanoApp;
                            }
                            proginfo = WebClient.GetResponse(progName, RequestType.ver);
                            // A reply starting with "...." is skipped instead of being parsed as a
                            // Version.
                            if (!String.IsNullOrEmpty(proginfo) && !proginfo.StartsWith("...."))
                            {
                                Version remoteVersion = new Version(proginfo);
                                // Version compares component by component, so 1.10.0 counts as
                                // newer than 1.9.0.
                                if (UtilAbstract.RunningVersion() < remoteVersion)
                                    updates |= UpdateApps.NanoConfig;
                            }

                            // Raised even when nothing is newer, with flags None, and it carries
                            // the local versions.
                            OnUpdateAvailable(updates, localBootVer, localAppVer);
                        }
                        break;
                    #endregion
                    #region apply available updates
                    // Applies the flagged parts in the order bootloader, application, desktop app.
                    // A failed download or hash check adds that part's flag to error, while an
                    // error copying to the device is shown in a dialog and adds no flag.
                    case UpdateTaskType.Update:
                        UpdateApps error = UpdateApps.None;
                        string bootFile = null, appFile = null;

                        // make sure to access defined drive
                        drive = (NanoInfo)task.Arguments[0];
                        UpdateApps toUpdate = (UpdateApps)task.Arguments[1];

                        // perform NanoBoot update
                        if ((toUpdate & UpdateApps.NanoBoot) == UpdateApps.NanoBoot)
                        {
                            bootName = drive.GetRemoteBootName();
                            appName = drive.GetRemoteAppName();
                            // Without both remote names the job ends here, and no Updating or
                            // DownloadFailed event is raised.
                            if (String.IsNullOrEmpty(appName) || String.IsNullOrEmpty(bootName))
                                break;
                            try
                            {
                                // The MD5 is fetched before the file, and only a download whose
                                // computed hash equals that reply is copied.
                                proginfo = WebClient.GetResponse(bootName, RequestType.md5);
                                bootFile = WebClient.GetResponse(bootName, RequestType.file);
                                if (!String.IsNullOrEmpty(bootFile) && File.Exists(bootFile) && String.Equals(CalcMD5(bootFile), proginfo))
                                {
                                    try
                                    {
                                        // The bootloader image goes to the drive root under the
                                        // model's file name; a type not listed here copies nothing
                                        // and sets no error.
                                        switch (drive.Type)
                                        {
                                            case NanoType.Nano:
                                                File.Copy(bootFile, drive.DriveLetter + NANO_BOOT, true);
                                                break;
                                            case NanoType.Nano3:
                                                File.Copy(bootFile, drive.DriveLetter + NANO3_BOOT, true);
                                                break;
                                            case NanoType.Nano4:
                                                File.Copy(bootFile, drive.DriveLetter + NANO4_BOOT, true);
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        FormAbstract.ShowMessage(
                                            "Error copying Nano Bootloader update to Nano device.\r\nError: " + ex.Message,
                                            "Error",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                                        try
                                        {
                                            // The rejected download is removed from the temp
                                            // folder; a failed delete is ignored.
                                            File.Delete(bootFile);
                                        }
                                        catch
                                        {
                                            // schon gut 
                                        }
                                    }
                                }
                                else 
                                    error |= UpdateApps.NanoBoot;
                            }
                            catch
                            {
                                error |= UpdateApps.NanoBoot;
                            }
                        }

                        // perform NanoApp update
                        if ((toUpdate & UpdateApps.NanoApp) == UpdateApps.NanoApp)
                        {
                            bootName = drive.GetRemoteBootName();
                            appName = drive.GetRemoteAppName();
                            if (String.IsNullOrEmpty(appName) || String.IsNullOrEmpty(bootName))
                                break;
                            try
                            {
                                // The original model takes the firmware alone under NANO_APP.
                                if (drive.Type == NanoType.Nano)
                                {
                                    proginfo = WebClient.GetResponse(appName, RequestType.md5);
                                    appFile = WebClient.GetResponse(appName, RequestType.file);
                                    if (!String.IsNullOrEmpty(appFile) && File.Exists(appFile) && String.Equals(CalcMD5(appFile), proginfo))
                                    {
                                        try
                                        {
                                            File.Copy(appFile, drive.DriveLetter + NANO_APP, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            FormAbstract.ShowMessage(
                                                "Error copying Nano Application update to Nano device.\r\nError: " + ex.Message,
                                                "Error",
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Error);
                                            try
                                            {
                                                File.Delete(appFile);
                                            }
                                            catch
                                            {
                                                // schon gut 
                                            }
                                        }
                                    }
                                    else
                                        error |= UpdateApps.NanoApp;
                                }
                                else if (drive.Type == NanoType.Nano3 || drive.Type == NanoType.Nano4)
                                {
                                    proginfo = WebClient.GetResponse(appName, RequestType.md5);
                                    appFile = WebClient.GetResponse(appName, RequestType.file);
                                    // A Nano3 also needs its init image. Both downloads must pass
                                    // their hash checks, and the init file is copied first, so if
                                    // that copy throws the firmware is not copied.
                                    if (drive.Type == NanoType.Nano3)
                                    {
                                        string appinitProgInfo = WebClient.GetResponse(drive.GetRemoteAppInitName(), RequestType.md5);
                                        string appinitFile = WebClient.GetResponse(drive.GetRemoteAppInitName(), RequestType.file);
                                        if (!String.IsNullOrEmpty(appFile) && File.Exists(appFile) && String.Equals(CalcMD5(appFile), proginfo) &&
                                            !String.IsNullOrEmpty(appinitFile) && File.Exists(appinitFile) && String.Equals(CalcMD5(appinitFile), appinitProgInfo))
                                        {
                                            try
                                            {
                                                File.Copy(appinitFile, drive.DriveLetter + NANO3_APPINIT, true);
                                                File.Copy(appFile, drive.DriveLetter + NANO3_APP, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                FormAbstract.ShowMessage(
                                                    "Error copying Nano Application update to Nano device.\r\nError: " + ex.Message,
                                                    "Error",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);
                                                try
                                                {
                                                    File.Delete(appinitFile);
                                                }
                                                catch
                                                {
                                                    // schon gut
                                                }
                                                try
                                                {
                                                    File.Delete(appFile);
                                                }
                                                catch
                                                {
                                                    // schon gut
                                                }
                                            }
                                        }
                                        else
                                            error |= UpdateApps.NanoApp;
                                    }
                                    else
                                    {
                                        // A Nano4 takes only the application file, copied under
                                        // NANO4_APP.
                                        if (!String.IsNullOrEmpty(appFile) && File.Exists(appFile) && String.Equals(CalcMD5(appFile), proginfo))
                                        {
                                            try
                                            {
                                                File.Copy(appFile, drive.DriveLetter + NANO4_APP, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                FormAbstract.ShowMessage(
                                                    "Error copying Nano Application update to Nano device.\r\nError: " + ex.Message,
                                                    "Error",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Error);
                                                try
                                                {
                                                    File.Delete(appFile);
                                                }
                                                catch
                                                {
                                                    // schon gut
                                                }
                                            }
                                        }
                                        else
                                            error |= UpdateApps.NanoApp;
                                    }
                                }
                            }
                            catch
                            {
                                error |= UpdateApps.NanoApp;
                            }
                        }

                        // perform NanoConfig update
                        if ((toUpdate & UpdateApps.NanoConfig) == UpdateApps.NanoConfig)
                        {
                            try
                            {
                                // Same hash-then-file order as the firmware parts, but using the
                                // desktop app's prog name.
                                proginfo = WebClient.GetResponse(progName, RequestType.md5);
                                appFile = WebClient.GetResponse(progName, RequestType.file);
                                if (!String.IsNullOrEmpty(appFile) && File.Exists(appFile) && String.Equals(CalcMD5(appFile), proginfo))
                                {

                                    // Reserves an empty .app_zip temp file. The same name with
                                    // .app becomes the path for the copy of the running app.
                                    string tempExe = GetTempFileName(APP_EXT);
                                    bool unzipped = false;
                                    //Make sure file get a correct *.app extension
                                    // Note: Started app from a *.app_zip file will not be recognized 
                                    //       as a correct bundle package, and hence don't work!
                                    //       So lets make it all correct from the beginning! 
                                    tempExe = tempExe.Replace(APP_EXT, ".app");
                                    string zipFileName = appFile;
                                    string fileDirectory = Path.GetDirectoryName(appFile);
                                    // Scans the archive for the bundle's top-level folder entry.
                                    // Without it nothing is extracted, unzipped stays false and no
                                    // update starts, and no error flag is set.
                                    using (ZipArchive archive = ZipFile.Open(appFile, ZipArchiveMode.Read))
                                    {
                                        foreach (var entry in archive.Entries)
                                        {
                                            if (entry.FullName.Equals("NanoConfig.app/"))
                                            {

                                                // The archive is extracted next to the downloaded
                                                // zip in the temp folder, so appFile now names the
                                                // extracted bundle passed with /update.
                                                appFile = fileDirectory + "/NanoConfig.app";

                                                // Sometimes, NanoConfig.app allready exists! (what went... wrong?)
                                                if (Directory.Exists(appFile))
                                                    Directory.Delete(appFile, true);

                                                
                                                // Unzip files
                                                archive.ExtractToDirectory(fileDirectory);
                                                // Not sure maybe executable at main apps are not grabed, so run an explizit command line
                                                Process.Start("/bin/chmod", "+x " + appFile + "/Contents/MacOS/NanoConfig");
                                                unzipped = true;
                                                break;
                                            }
                                        }
                                    }
                                    // Don't wana keep zip file
                                    File.Delete(zipFileName);

                                    // If unzipped correctly, start update process 
                                    if (unzipped)
                                    {
                                        // The temp copy gets the new bundle as source and the
                                        // running app's path as destination, which Init passes on
                                        // to the static Update.
                                        string targs = String.Format("/update \"{0}\" \"{1}\"", appFile, UtilAbstract.ExecutablePath());
                                        // The running app is copied to the temp .app and started
                                        // from there, so the original path can be replaced once
                                        // this process is stopped.
                                        UtilAbstract.CopyFileOrFolder(UtilAbstract.ExecutablePath(), tempExe);
                                        UtilAbstract.RunExe(tempExe, targs);

                                    }
                                }
                                else
                                {
                                    error |= UpdateApps.NanoConfig;
                                }
                            }
                            catch (Exception)
                            {
                                error |= UpdateApps.NanoConfig;
                            }
                        }
                        // Reset before the events are raised, so a handler can queue another
                        // Update.
                        AllowUpdate = true; // unlock update process
                        // Parts asked for minus failed parts, e.g. toUpdate 7 and error 2
                        // (NanoApp) gives ~2 & 7 = 5, which is NanoConfig and NanoBoot.
                        UpdateApps updated = (UpdateApps)((~((uint)error)) & (uint)toUpdate);
                        // Update Okay message works like a callback, hence it should have a context dependent update function
                        if ((uint)updated > 0)
                            OnUpdating(updated, 0, 0);

                        // Error messages also need to know the context..., this way bootloader comunication is optimized
                        if ((uint)error > 0)
                        {
                            // Updating and DownloadFailed can both fire for one job when some
                            // parts succeed and others fail.
                            OnDownloadFailed(error, 0, 0);
                        }

                        break;
                        #endregion
                }
            }
        }
        /// <summary>
        /// Handles the relaunch arguments at startup. /update takes the two arguments after it,
        /// source bundle then destination app, replaces the app and ends this process. /delete
        /// takes the path after it, waits until that path is gone, then shows the running version.
        /// </summary>
        public static void Init(string[] args)
        {
            // Installation file is mac app zip
            int index;
            if (args.Length >= 3)
                if ((index = Array.IndexOf(args, "/update")) >= 0)
                {
                    // 1) downloaded app is stored in a temp folder
                    // 2) new app replaces current app
                    Update(args[index + 1], args[index + 2]);
                    UtilAbstract.ExitApplication();
                    return;
                }
            if (args.Length >= 2)
                if ((index = Array.IndexOf(args, "/delete")) >= 0)
                {
                    // wait until /update setup package deleted and then notify user
                    WaitDelete(args[index + 1]);
                    // ToString(3) shows three components, e.g. 2.3.1.
                    FormAbstract.ShowMessage("NanoConfig successfully updated to version " + UtilAbstract.RunningVersion().ToString(3) + ".",
                        "NanoConfig Update",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                }
        }

        #endregion
    }
}

/*
 * Defines the request kinds sent to the update server and the bit flags naming which programs to
 * update. It also holds the two job kinds and the event payload, which carries the flags plus
 * bootloader and application versions.
 */
using System;

namespace NanoConfig.Updating
{
    public enum RequestType
    {
        ver,
        md5,
        file
    }

    [Flags]
    public enum UpdateApps
    {
        None = 0,
        NanoConfig = 1,
        NanoApp = 2,
        NanoBoot = 4,
        /// <summary>
        /// All is the three flag bits 1 | 2 | 4 combined.
        /// </summary>
        All = 7
    }

    public enum UpdateTaskType
    {
        CheckForUpdate,
        Update
    }

    #region UpdateEvent

    delegate void UpdateEventHandler(object sender, UpdateArgs e);

    class UpdateArgs
    {
        public UpdateApps Updates;
        public int BootVer, AppVer;

        public UpdateArgs(UpdateApps updates, int bootVer, int appVer)
        {
            Updates = updates;
            BootVer = bootVer;
            AppVer = appVer;
        }
    }

    #endregion
}

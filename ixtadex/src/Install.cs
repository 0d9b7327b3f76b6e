using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using drvletcore;

namespace ixtadex
{
    /// <summary>
    /// Install, start, stop and uninstall of the tray program for the user. Installed means it
    /// starts when the user logs in: an autostart entry in the user's autostart folder (the XDG
    /// autostart folder of the user's configuration folder). Start and stop go through the IPC
    /// of the running trays.
    /// </summary>
    public static class Install
    {
        /// <summary>
        /// The file whose removal UninstallWait waits for (-f).
        /// </summary>
        public static string FileToWaitFor { get; set; } = "";

        /// <summary>
        /// Uninstall removes the tray's files too (-nd turns it off).
        /// </summary>
        public static bool DeleteFilesOnUninstall { get; set; } = true;

        /// <summary>
        /// Seconds to wait for the file (-wf), for a start (-ws), for a stop (-wx).
        /// </summary>
        public static int WaitForFile { get; set; } = 60;
        public static int WaitForStart { get; set; } = 10;
        public static int WaitForStop { get; set; } = 10;

        private static string ProgramFile()
        {
            return Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.cfgmgr1);
        }

        /// <summary>
        /// The autostart entry of the tray.
        /// </summary>
        private static string AutostartFile()
        {
            string szFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "autostart");
            return Path.Combine(szFolder, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblyname) + ".desktop");
        }

        /// <summary>
        /// Makes the tray start when the user logs in, and starts it.
        /// </summary>
        public static bool InstallApp()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AutostartFile()));
                File.WriteAllText(AutostartFile(),
                    "[Desktop Entry]\nType=Application\nName=" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle) + "\nExec=mono \"" + ProgramFile() + "\"\n");
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Oslib.LogError("install - unable to write " + AutostartFile() + ": " + exception.Message);
                return false;
            }
            Oslib.LogInfo("installed: " + AutostartFile());
            return StartApp();
        }

        /// <summary>
        /// Starts the tray unless one runs, and waits up to WaitForStart seconds for it; a tray
        /// that ends at once (one that is stopping still holds the single-instance lock) is started
        /// again.
        /// </summary>
        public static bool StartApp()
        {
            Process process = null;
            for (int iWaited = 0; iWaited <= WaitForStart * 1000; iWaited += 250)
            {
                if (Ipc.IsAnyRunning())
                {
                    return true;
                }
                if (process == null || process.HasExited)
                {
                    try
                    {
                        process = Process.Start(new ProcessStartInfo(ProgramFile()) { UseShellExecute = false });
                    }
                    catch (Exception exception) when (exception is System.ComponentModel.Win32Exception || exception is InvalidOperationException)
                    {
                        Oslib.LogError("start - unable to run " + ProgramFile() + ": " + exception.Message);
                        return false;
                    }
                }
                Thread.Sleep(250);
            }
            Oslib.LogError("start - the tray did not start");
            return false;
        }

        /// <summary>
        /// Stops every running tray.
        /// </summary>
        public static bool StopApp()
        {
            return Ipc.IssueStop(WaitForStop);
        }

        /// <summary>
        /// The tray is needed while an installed drvlet was installed for it.
        /// </summary>
        public static bool IsNeeded()
        {
            foreach (string szDrvlet in Oslib.GetDrvlets())
            {
                if (new CfgmgrDataDrvlet(szDrvlet, false).InstallCfgmgr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops the trays and removes the autostart entry, and with DeleteFilesOnUninstall the
        /// tray's files (its IPC folder).
        /// </summary>
        public static bool UninstallApp()
        {
            if (!StopApp())
            {
                return false;
            }
            OslibFile.Delete(AutostartFile(), false);
            if (DeleteFilesOnUninstall)
            {
                string szFolder = OslibFile.PathAppend(Oslib.CfgGetConst("RootCommonDirectoryLegacy"), Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processname));
                if (OslibDirectory.Exists(szFolder))
                {
                    Directory.Delete(szFolder, true);
                }
            }
            Oslib.LogInfo("uninstalled");
            return true;
        }

        /// <summary>
        /// Waits up to WaitForFile seconds for FileToWaitFor to go away, then uninstalls, or starts
        /// the tray again when it is still needed.
        /// </summary>
        public static bool UninstallWait()
        {
            if (!OslibFile.Wait(FileToWaitFor, false, true, WaitForFile * 1000))
            {
                Oslib.LogError("uninstall - file still there: " + FileToWaitFor);
                return false;
            }
            return IsNeeded() ? StartApp() : UninstallApp();
        }
    }
}

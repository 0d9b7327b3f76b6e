using System;
using System.Linq;

namespace drvlet
{
    public class Driverext : drvletcore.Driverext
    {
        /// <summary>
        /// Called after reading shell configuration to perform (optional)
        /// additional initialization.
        /// </summary>
        /// <param name="a_aszArgs">Reference to array with the arguments with which the
        ///                         program was invoked.</param>
        /// <returns>Exit code indicating success or type of failure.</returns>
        protected override drvletcore.ExitCode Initialize(string[] a_aszArgs)
        {
            // Register pre-entry callback for feeder.
            {
                // Ref parameters need assignable variables, so each registration uses its own
                // local copies in a separate block.
                drvletcore.IDriverext.DelegatePreDevicemanagerEntry pre = PreDevicemanagerEntryAdf;
                bool isFeeder = true;
                drvletcore.Driverext.RegisterPreDevicemanagerEntry(ref pre, ref isFeeder);
            }
            // Register post-entry callback for feeder.
            {
                drvletcore.IDriverext.DelegatePostDevicemanagerEntry post = PostDevicemanagerEntryAdf;
                bool isFeeder = true;
                drvletcore.Driverext.RegisterPostDevicemanagerEntry(ref post, ref isFeeder);
            }
            {
                // The flatbed registers only a pre-entry hook. Flatbed replies get no post-entry
                // rewriting here.
                drvletcore.IDriverext.DelegatePreDevicemanagerEntry pre = PreDevicemanagerEntryFlatbed;
                bool isFeeder = false;
                drvletcore.Driverext.RegisterPreDevicemanagerEntry(ref pre, ref isFeeder);
            }
            return drvletcore.ExitCode.Success;
        }

        /// <summary>
        /// Called to create UI object when driver UI is requested.
        /// </summary>
        /// <returns>UI object.</returns>
        protected override drvletcore.BaseForm CreateUi()
        {
            // Each UI request gets a new form bound to this driverext.
            return new DriverextUi(this);
        }

        /// <summary>
        /// Called after device manager's entry function has processed entry.
        /// </summary>
        /// <param name="a_szTask">Reference to XML task.</param>
        /// <param name="a_szReply">Reference to variable to receive XML reply.</param>
        /// <returns>True if handled and reply is set, false otherwise.</returns>
        protected override bool PostDriverEntry(string a_szTask, ref string a_szReply)
        {
            // Every sessionbegin overwrites the serial number and model folder, so they always
            // describe the current session's scanner.
            if (drvletcore.Oslib.XmlTaskGetCommand(ref a_szTask) == "sessionbegin")
            {
                // Set serial number.
                drvletcore.Oslib.CfgDrvlet cfgdrvlet = drvletcore.Oslib.CfgDrvlet.DrvletSerial;
                SettingsDriverext.SerialNumber.Value = drvletcore.Oslib.CfgGetDrvlet(ref cfgdrvlet);
                // Set model directory.
                cfgdrvlet = drvletcore.Oslib.CfgDrvlet.DrvletModelDir;
                SettingsDriverext.ModelDir.Value = drvletcore.Oslib.CfgGetDrvlet(ref cfgdrvlet);
            }

            // Always false, so the device manager's reply goes out unchanged. This hook only
            // records values.
            return false;
        }

        /// <summary>
        /// Called before device manager entry to handle remote entry.
        /// </summary>
        /// <param name="a_szTask">Reference to XML task.</param>
        /// <returns>Reply string if reply to be sent, null otherwise.</returns>
        protected override string PreRemoteEntry(ref string a_szTask)
        {
            // A UI can start before any session. The serial is filled only while it is still
            // empty, and the model folder is not set here.
            if ((drvletcore.Oslib.XmlTaskGetCommand(ref a_szTask) == "uibegin") && String.IsNullOrEmpty(SettingsDriverext.SerialNumber.Value))
            {
                // Set serial number once.
                drvletcore.Oslib.CfgDrvlet cfgdrvlet = drvletcore.Oslib.CfgDrvlet.DrvletSerial;
                SettingsDriverext.SerialNumber.Value = drvletcore.Oslib.CfgGetDrvlet(ref cfgdrvlet);
            }

            // The base processing runs in every case, whether or not the serial was set.
            return PreRemoteEntryProcessTask();
        }

        /// <summary>
        /// Shows error message for a failed task.
        /// </summary>
        /// <param name="a_szText">Reference to text returned by Lexe.</param>
        /// <param name="a_szMsg">Reference to message to be returned by Lexe.</param>
        /// <param name="a_szCommand">Command from original client task.</param>
        /// <param name="a_szStatus">Status returned by device manager.</param>
        /// <param name="a_szStatusInfo">Additional status info returned by device manager (or empty).</param>
        /// <returns>True to continue with Lexe's default, false if handled inside function.</returns>
        protected override bool ShowLexexeError(ref string a_szText, ref string a_szMsg, in string a_szCommand, in string a_szStatus, in string a_szStatusInfo)
        {
            // Handle failure status?
            if (a_szStatus == "fail")
            {
                // Handle scanbegin or setupbegin command?
                if (a_szCommand == "scanbegin" || a_szCommand == "setupbegin")
                {
                    // Handle missing package?
                    if (a_szStatusInfo == "" || a_szStatusInfo == "nopkg")
                        a_szText = drvlet.Resources.Strings.ScanErrorNoPkg;
                }
            }

            // Always true, so Lexe still shows its default. A failed scanbegin or setupbegin with
            // empty or "nopkg" status info shows the missing-package text instead.
            return true;
        }

        /// <summary>
        /// Called before device manager's entry function to pre-process entry for
        /// feeder.
        /// </summary>
        /// <param name="a_szTask">Reference to XML task.</param>
        /// <returns>Reply string if reply to be sent, null otherwise.</returns>
        private static string PreDevicemanagerEntryAdf(ref string a_szTask)
        {
            // App and Undefined UI modes both count as developer mode. The same rule is repeated
            // in the other hooks, so change all three together.
            bool isDeveloperMode = drvletcore.Driverext.UiMode == drvletcore.Core.UiModes.App || drvletcore.Driverext.UiMode == drvletcore.Core.UiModes.Undefined;

            // The false flag selects feeder settings, and the flatbed hook passes true, which
            // keeps the two sources apart.
            string szReply = m_imagesettingsDevman.PreDriverext(ref a_szTask, false, isDeveloperMode);
            // A non-empty reply answers the task directly and skips the default task processing.
            if (!String.IsNullOrEmpty(szReply))
                return szReply;

            return PreDevicemanagerEntryProcessTask();
        }

        /// <summary>
        /// Called after device manager's entry function has processed entry for feeder.
        /// </summary>
        /// <param name="a_szTask">Reference to XML task.</param>
        /// <param name="a_szReply">Reference to variable to receive XML reply.</param>
        /// <returns>New XML reply or null if not to be modified.</returns>
        private string PostDevicemanagerEntryAdf(string a_szTask, string a_szReply)
        {
            bool isDeveloperMode = drvletcore.Driverext.UiMode == drvletcore.Core.UiModes.App || drvletcore.Driverext.UiMode == drvletcore.Core.UiModes.Undefined;

            // Uses the same feeder flag and developer-mode rule as the feeder pre-entry hook, so
            // both sides of a task agree.
            return m_imagesettingsDevman.PostDriverext(a_szTask, a_szReply, false, isDeveloperMode);
        }

        /// <summary>
        /// Called before device manager's entry function to pre-process entry for
        /// flatbed.
        /// </summary>
        /// <param name="a_szTask">Reference to XML task.</param>
        /// <returns>Reply string if reply to be sent, null otherwise.</returns>
        private static string PreDevicemanagerEntryFlatbed(ref string a_szTask)
        {
            bool isDeveloperMode = drvletcore.Driverext.UiMode == drvletcore.Core.UiModes.App || drvletcore.Driverext.UiMode == drvletcore.Core.UiModes.Undefined;

            // The true flag selects flatbed settings on the same shared settings object.
            string szReply = m_imagesettingsDevman.PreDriverext(ref a_szTask, true, isDeveloperMode);
            if (!String.IsNullOrEmpty(szReply))
                return szReply;

            return PreDevicemanagerEntryProcessTask();
        }

        /// <summary>
        /// Image settings object for device manager of driverext.
        /// </summary>
        private static readonly ImageSettings m_imagesettingsDevman = new ImageSettings("scanner devman");
    }
}

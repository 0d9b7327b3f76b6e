/*
 * Rewrites scan tasks before they reach the device manager and hippo, so that a windowadd command
 * asks for compressionmode none. Initialize registers an ADF and a flatbed hook for each path.
 * Every hook passes the task to PreTask, which changes the XML through its ref parameter. Device
 * manager hooks return an error string or the result of PreDevicemanagerEntryProcessTask. Hippo
 * hooks return the changed task, or an empty string when PreTask reports an error.
 */
using System;
using System.Windows.Forms;
using drvletcore;

namespace drvlet
{
    public class Driverext : drvletcore.Driverext
    {
		protected override ExitCode Initialize(string[] a_aszArgs)
		{
			RegisterPreDevicemanagerEntry(PreDevicemanagerEntryAdf, true);
			RegisterPreDevicemanagerEntry(PreDevicemanagerEntryFlatbed, false);
			RegisterPreHippoTaskModifier(PreHippoTaskModifierAdf, true);
			RegisterPreHippoTaskModifier(PreHippoTaskModifierFlatbed, false);
			return ExitCode.CoreError_Success;
		}

		protected override BaseForm CreateUi()
		{
			return new DriverextUi(this);
		}

        protected override bool ShowLexexeError(ref string a_szText, ref string a_szMsg, in string a_szCommand, in string a_szStatus, in string a_szStatusInfo)
        {
            return true;
        }

        private static string PreDevicemanagerEntryAdf(ref string a_szTask)
        {
			// The prompt is skipped in the Start and LexExe UI modes and kept in every other mode.
			bool a_blSkipPrompt = UiMode == Core.UiModes.Start || UiMode == Core.UiModes.LexExe;
            // false picks the ADF case, and the label is added to the debug log line.
            string szError = PreTask(ref a_szTask, false, a_blSkipPrompt,"devman adf");
			if (!String.IsNullOrEmpty(szError))
			{
				return szError;
			}
            return PreDevicemanagerEntryProcessTask();
        }

        private static string PreDevicemanagerEntryFlatbed(ref string a_szTask)
        {
			bool a_blSkipPrompt = UiMode == Core.UiModes.Start || UiMode == Core.UiModes.LexExe;
            string szError = PreTask(ref a_szTask, true, a_blSkipPrompt,"devman flatbed");
			if (!String.IsNullOrEmpty(szError))
			{
				return szError;
			}
            return PreDevicemanagerEntryProcessTask();
        }

        private static string PreHippoTaskModifierAdf(string a_szTask)
        {
			bool a_blSkipPrompt = true;
            if (!String.IsNullOrEmpty(PreTask(ref a_szTask, false, a_blSkipPrompt, "hippo adf")))
            {
                // An empty string stands in for the task when PreTask reports an error.
                return "";
            }
            return a_szTask;
        }

        private static string PreHippoTaskModifierFlatbed(string a_szTask)
        {
			bool a_blSkipPrompt = true;
            if (!String.IsNullOrEmpty(PreTask(ref a_szTask, true, a_blSkipPrompt, "hippo flatbed")))
            {
                return "";
            }
            return a_szTask;
        }

		private static string PreTask(ref string a_szTask, bool a_blFlatbed, bool a_blSkipPrompt, string a_szLogText)
		{
			string szError = ""; // in variable for debug purpose 
            string command = drvletcore.Oslib.XmlTaskGetCommand(a_szTask);
            // Only windowadd is changed, and any other command leaves a_szTask as it came in.
            if (command == "windowadd")
            {
                string windowadd = drvletcore.Oslib.XmlGetContent(a_szTask, "windowadd", "", true, "");
                // The window id is read only to label the log line: with window id 1 and the label
                // hippo adf, it logs FORCING compressionmode to none [hippo adf 1].
                string windowid = drvletcore.Oslib.XmlGetContent(windowadd, "windowid", "", true, "");
                drvletcore.Oslib.LogDebug("FORCING compressionmode to none [" + a_szLogText + " " + windowid + "]");
                // Writes none as compressionmode inside the windowadd element and hands the new
                // XML back to the caller through the ref parameter.
                a_szTask = drvletcore.Oslib.XmlUpdateContent(a_szTask, "compressionmode", "none", "windowadd", false, "_EMPTY_");
            }
			if (!String.IsNullOrEmpty(szError))
			{
				drvletcore.Oslib.LogDebug("this is not going to devicemanager/hippo: " + a_szTask + " [" + a_szLogText + "]");
                return szError;
			}
			// An empty return means no error, which callers test with String.IsNullOrEmpty.
			return "";
		}
	}
}

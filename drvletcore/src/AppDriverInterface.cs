using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace drvletcore
{
    /// <summary>
    /// The drvlet's side of the scanner driver: loads the driver library, binds its DriverEntry
    /// (an XML task in, an XML reply out) and sends it the tasks of a scan session.
    /// </summary>
    public class AppDriverInterface : IDisposable
    {
        /// <summary>
        /// The driver's DriverEntry export.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr DelegateDriverEntry(IntPtr a_intptrTask);

        /// <summary>
        /// Where the session stands after the last successful task.
        /// </summary>
        public enum ScannerState
        {
            Closed,
            Open,
            Session,
            UI,
            Scanning
        }

        private IntPtr m_intptrEntry = IntPtr.Zero;
        private DelegateDriverEntry m_delegatedriverentry;
        private Driverext m_driverext;
        private ScannerState m_scannerstate = ScannerState.Closed;
        private string m_szLastChanceStatus = "";

        public AppDriverInterface()
        {
        }

        /// <summary>
        /// Loads the driver library and binds its entry. With a Driverext, tasks go through its
        /// DriverEntry, so the drvlet's own handling of the driver tasks runs too.
        /// </summary>
        public ExitCode Init(string a_szDllPath, Driverext a_driverext, string a_szEntryName)
        {
            m_driverext = a_driverext;
            Oslib.LexiconDllLoad(a_szDllPath ?? "", a_szEntryName, out m_intptrEntry);
            if (m_intptrEntry == IntPtr.Zero)
            {
                Oslib.LogError("failed to load driver dll..." + a_szDllPath);
                return ExitCode.MissingFile;
            }
            m_delegatedriverentry = (DelegateDriverEntry)Marshal.GetDelegateForFunctionPointer(m_intptrEntry, typeof(DelegateDriverEntry));
            return ExitCode.NoError;
        }

        public DelegateDriverEntry GetDriverEntry()
        {
            return m_delegatedriverentry;
        }

        public ScannerState GetScannerState()
        {
            return m_scannerstate;
        }

        /// <summary>
        /// The status word of the last task that failed in this session; "" when none did.
        /// </summary>
        public string LastChanceStatus()
        {
            return m_szLastChanceStatus;
        }

        /// <summary>
        /// Sends one task and returns the reply; the session state follows the successful tasks.
        /// </summary>
        private string Send(string a_szTask)
        {
            string szReply;
            if (m_driverext != null)
            {
                szReply = m_driverext.DriverEntry(a_szTask);
            }
            else if (m_delegatedriverentry == null)
            {
                Oslib.LogError("programmer error - no entry point");
                szReply = Oslib.XmlTaskGenerateReportStatus("fail");
            }
            else
            {
                IntPtr intptrTask = Oslib.GetIntPtrFromString(a_szTask);
                try
                {
                    IntPtr intptrReply = m_delegatedriverentry(intptrTask);
                    szReply = Oslib.GetStringFromIntptr(ref intptrReply);
                }
                finally
                {
                    Oslib.FreeIntptr(ref intptrTask);
                }
            }

            string szStatus = Oslib.XmlGetStatus(szReply);
            if (szStatus != "success")
            {
                m_szLastChanceStatus = (szStatus == "") ? "fail" : szStatus;
                return szReply;
            }
            switch (Oslib.XmlTaskGetCommand(a_szTask))
            {
                case "interfaceopen": m_scannerstate = ScannerState.Open; break;
                case "sessionbegin":
                case "uiend":
                case "scanend": m_scannerstate = ScannerState.Session; break;
                case "uibegin": m_scannerstate = ScannerState.UI; break;
                case "scanbegin": m_scannerstate = ScannerState.Scanning; break;
                case "sessionend": m_scannerstate = ScannerState.Open; break;
                case "interfaceclose": m_scannerstate = ScannerState.Closed; break;
            }
            return szReply;
        }

        private static string Task(string a_szBody)
        {
            return Oslib.XmlTaskBegin() + a_szBody + Oslib.XmlTaskEnd();
        }

        public string Interfaceopen()
        {
            m_szLastChanceStatus = "";
            return Send(Task("\t<interfaceopen>\n\t\t<callername>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblyname) + "</callername>\n" +
                "\t\t<versioncallername>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblyversion) + "</versioncallername>\n\t</interfaceopen>\n"));
        }

        public string Sessionbegin()
        {
            return Send(Task("\t<sessionbegin>\n\t\t<modeldir>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir) + "</modeldir>\n\t</sessionbegin>\n"));
        }

        public string SetId(string a_szId, string a_szValue)
        {
            return Send(Task("\t<set>\n\t\t<id>" + a_szId + "</id>\n\t\t<value>" + a_szValue + "</value>\n\t</set>\n"));
        }

        public string Scanbegin()
        {
            return Send(TaskScanbegin());
        }

        /// <summary>
        /// Takes the images as the driver announces them (getoutput until endofoutput after each
        /// imageavailable) until the driver reports the end of the job, a failure or a disconnect.
        /// </summary>
        public void WaitUntilScanningIsComplete()
        {
            while (true)
            {
                string szReply = Send(TaskGetId("eventlist"));
                if (!Oslib.XmlIsStatusSuccess(szReply))
                {
                    return;
                }
                foreach (string szItem in Oslib.XmlGetListItems(szReply, "reporteventlist", "eventitem"))
                {
                    string szEvent = Oslib.XmlGetContent(szItem, "event");
                    if (szEvent == "disconnected")
                    {
                        m_szLastChanceStatus = "disconnected";
                        return;
                    }
                    if (szEvent != "imageavailable")
                    {
                        continue;
                    }
                    while (true)
                    {
                        string szOutput = Send(Task("\t<getoutput/>\n"));
                        string szStatus = Oslib.XmlGetStatus(szOutput);
                        if (szStatus == "endofjob")
                        {
                            m_szLastChanceStatus = "";
                            return;
                        }
                        if (szStatus != "success")
                        {
                            if (szStatus != "endofoutput")
                            {
                                return;
                            }
                            m_szLastChanceStatus = "";
                            break;
                        }
                        Oslib.LogInfo("image: " + Oslib.XmlGetContent(szOutput, "imagefilename"));
                    }
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Ends the scan; with a_blReturnAllImages the driver hands back (and frees) every image
        /// that was not taken.
        /// </summary>
        public string Scanend(bool a_blReturnAllImages)
        {
            return Send(Task("\t<scanend>\n\t\t<returnallimages>" + Oslib.BoolString(a_blReturnAllImages) + "</returnallimages>\n\t</scanend>\n"));
        }

        public string Sessionend()
        {
            return Send(Task("\t<sessionend/>\n"));
        }

        public string Interfaceclose()
        {
            return Send(Task("\t<interfaceclose/>\n"));
        }

        public void Dispose()
        {
            if (m_intptrEntry != IntPtr.Zero)
            {
                Oslib.LexiconDllFree(m_intptrEntry);
                m_intptrEntry = IntPtr.Zero;
                m_delegatedriverentry = null;
            }
        }

        public static string TaskGetId(string a_szId)
        {
            return Task("\t<get>\n\t\t<id>" + a_szId + "</id>\n\t</get>\n");
        }

        public static string TaskSetProfile(string a_szProfileId)
        {
            return Task("\t<set>\n\t\t<id>profile</id>\n\t\t<value>" + a_szProfileId + "</value>\n\t</set>\n");
        }

        /// <summary>
        /// A uibegin in the mode; a_blShowUi asks for the driver's window, over the app's window
        /// when its handle is given.
        /// </summary>
        public static string TaskUibegin(string a_szUimode, bool a_blShowUi, IntPtr? a_intptrApp)
        {
            return Task("\t<uibegin>\n\t\t<uimode>" + a_szUimode + "</uimode>\n\t\t<showui>" + Oslib.BoolString(a_blShowUi) + "</showui>\n" +
                "\t\t<parenthandle>" + (a_intptrApp?.ToString("X") ?? "") + "</parenthandle>\n\t</uibegin>\n");
        }

        public static string TaskUiend()
        {
            return Task("\t<uiend/>\n");
        }

        public static string TaskScanbegin()
        {
            return Task("\t<scanbegin>\n\t</scanbegin>\n");
        }

        /// <summary>
        /// Takes the event item a_szEvent out of an event list reply: the reply without it comes
        /// back, the item goes out ("" when there is none).
        /// </summary>
        public static string GetEventItem(string a_szReply, string a_szEvent, out string a_szEventXml)
        {
            a_szEventXml = "";
            foreach (string szItem in Oslib.XmlGetListItems(a_szReply, "reporteventlist", "eventitem"))
            {
                if (Oslib.XmlGetContent(szItem, "event").Trim() == a_szEvent)
                {
                    a_szEventXml = szItem;
                    string szWhole = "<eventitem>" + szItem + "</eventitem>";
                    int iAt = a_szReply.IndexOf(szWhole, StringComparison.Ordinal);
                    return (iAt < 0) ? a_szReply : a_szReply.Remove(iAt, szWhole.Length);
                }
            }
            return a_szReply;
        }
    }
}

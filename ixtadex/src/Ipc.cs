/*
 * Receives inter-process messages through an OslibIpc reader and sends commands to other running
 * copies of the program. Start hooks IpcRead up as the reader callback. Until Ready is called,
 * IpcRead holds the incoming message in m_ipcdata under m_objectReadyLock. Ready either marks the
 * object ready or has a BackgroundWorker replay the held message after a delay, and ProcessIpc
 * then dispatches Stop and the custom actions. The static Issue methods build payloads with
 * CreateCustom and send them. IssueStop then polls AnyRunning and falls back to StopViaKill, which
 * finds peers by executable name, PID and brand path segment.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using drvletcore;
using static drvletcore.Oslib;

namespace ixtadex
{
    // --------------------------------------------------------------
    //
    // Ipc
    //
    // --------------------------------------------------------------
    class Ipc : IDisposable
    {
        // --------------------------------------------------------------
        //
        // Construction
        //
        // --------------------------------------------------------------
        public Ipc()
        {
        }

        /// <summary>
        /// The finalizer does the same work as Dispose(): Dispose(bool) ignores its flag, disposes
        /// the worker and calls Stop.
        /// </summary>
        ~Ipc()
        {
            Dispose(false);
        }

        // --------------------------------------------------------------
        //
        // Public functions
        //
        // --------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // --------------------------------------------------------------
        // start()
        // --------------------------------------------------------------
        public void Start()
        {
            LogDebug("starting ipc...");
            // Clearing readiness before the reader starts means any message from now on goes to
            // IpcRead's hold path instead of straight to ProcessIpc, so Start must come before
            // Ready.
            m_blReady = false;
            m_ipcdata = null;

            m_oslibipc = new OslibIpc();
            // IpcRead is the callback for every received message. A failure to start the reader is
            // only logged; the caller gets no result.
            if (!m_oslibipc.StartReader(IpcRead, -1))
            {
                LogError("***Unable to watch for inter process messages***");
            }
        }

        // --------------------------------------------------------------
        // Ready
        // --------------------------------------------------------------
        public void Ready(int a_iDelay = 100)
        {
            // Shares the lock with IpcRead and DoWork, so a message cannot arrive between checking
            // for held data and setting the ready flag.
            lock (m_objectReadyLock)
            {
                // A repeated Ready call discards any held message and changes nothing else.
                if (m_blReady)
                {
                    LogDebug("ipc was already ready");
                    m_ipcdata = null;
                    return;
                }
                // With nothing held, the object becomes ready at once, and later messages are
                // processed directly on the reader's callback in IpcRead.
                if (m_ipcdata == null)
                {
                    LogDebug("ipc is ready - no ipc came in yet");
                    m_blReady = true;
                    return;
                }
            }
            // if here, we received an IPC before we got 'Ready()' called
            LogInfo("an ipc came in that we need to process");

            // The ready flag stays false here, so messages arriving before DoWork finishes are
            // still held. The worker is created once and reused on later calls.
            if (m_backgroundworker == null)
            {
                m_backgroundworker = new BackgroundWorker();
                m_backgroundworker.DoWork += DoWork;
            }
            // The delay reaches DoWork as e.Argument. For example, Ready() passes 100, and DoWork
            // sleeps 100 ms before processing the held message.
            m_backgroundworker.RunWorkerAsync(a_iDelay);
        }

        // --------------------------------------------------------------
        // Stop
        // --------------------------------------------------------------
        public void Stop()
        {
            LogDebug("stopping ipc...");
            // Null-conditional calls plus resetting the field to null make repeated Stop calls
            // harmless, for example ProcessIpc's Stop followed later by Dispose.
            m_oslibipc?.Stop();
            m_oslibipc?.Dispose();
            m_oslibipc = null;
            LogDebug("stopped ipc...");
        }

        // --------------------------------------------------------------
        // IsAnyRunning()
        // --------------------------------------------------------------
        static public bool IsAnyRunning()
        {
            // AnyRunning returns the PID of another matching process, or 0 if there is none.
            // Passing true turns on detailed logging.
            return (AnyRunning(true) != 0);
        }

        // --------------------------------------------------------------
        // IssueShowConfig()
        // --------------------------------------------------------------
        static public bool IssueShowConfig(string a_szModelDir, int a_iStale = 0)
        {
            // For a_szModelDir "D:\m" the payload is "<a>sc</a><1>D:\m</1>". It goes to a specific
            // user, and a_iStale is passed through unchanged.
            string szData = CreateCustom("sc", a_szModelDir);
            if (!OslibIpc.Send(OslibIpc.Action.Custom, szData, OslibIpc.AffectedUser.SpecificUser, a_iStale))
            {
                LogDebug("unable to issue show config command");
                return (false);
            }
            LogDebug("issued show config command");
            return (true);
        }

        // --------------------------------------------------------------
        // IssueDebugGet()
        // --------------------------------------------------------------
        static public bool IssueDebugGet(string a_szFile, int a_iStale = 0)
        {
            // The path is Base64-encoded here, and the dbgget branch of ProcessIpc decodes it
            // before writing to it.
            string szData = CreateCustom("dbgget", OslibConvert.StringToBase64(a_szFile));
            if (!OslibIpc.Send(OslibIpc.Action.Custom, szData, OslibIpc.AffectedUser.SpecificUser, a_iStale))
            {
                LogDebug("unable to issue get debug command");
                return (false);
            }
            LogDebug("issued get debug command");
            return (true);
        }

        // --------------------------------------------------------------
        // IssueDebugSet()
        // --------------------------------------------------------------
        static public bool IssueDebugSet(int a_iDebug, int a_iStale = 0)
        {
            // The value is sent as decimal text, and the receiver parses it with int.TryParse. For
            // example, 5 becomes "<a>dbgset</a><1>5</1>".
            string szData = CreateCustom("dbgset", a_iDebug.ToString());
            if (!OslibIpc.Send(OslibIpc.Action.Custom, szData, OslibIpc.AffectedUser.SpecificUser, a_iStale))
            {
                LogDebug("unable to issue set debug command");
                return (false);
            }
            LogDebug("issued set debug command");
            return (true);
        }

        // --------------------------------------------------------------
        // issueStop(iWait)
        // --------------------------------------------------------------
        static public bool IssueStop(int a_iWait)
        {
            LogDebug("issue a stop to all other apps");

            // if there are no other instances, we are done
            int iRunningBefore = AnyRunning(true);
            // AnyRunning returns a PID rather than a count, so this variable holds the first other
            // process found.
            if (iRunningBefore == 0)
            {
                LogDebug("nothing is running");
                return (true);
            }

            // send command to any other instances to kill themselves
            if (!OslibIpc.Send(OslibIpc.Action.Stop, "", OslibIpc.AffectedUser.All, 0))
            {
                LogDebug("unable to issue stop command to apps");
                return (false);
            }

            // wait for the others to stop
            DateTime dtStart = DateTime.Now;
            int iSecondsLast = -1;
            // The wait is never shorter than 10 seconds. For example, IssueStop(3) waits as long
            // as IssueStop(10).
            if (a_iWait < 10)
            {
                a_iWait = 10;
            }
            while (true)
            {
                int iRunningNow = AnyRunning(false);
                if (iRunningNow == 0)
                {
                    break;
                }
                // Because these are PIDs, this fires when a different process is now the first
                // match, and the log line shows its PID.
                if (iRunningNow != iRunningBefore)
                {
                    iRunningBefore = iRunningNow;
                    LogInfo("Found another one running: " + iRunningBefore.ToString());
                }

                // Convert.ToInt32 rounds the elapsed seconds to the nearest integer, with halves
                // going to even. With a_iWait = 10, an elapsed 10.4 s gives 10 and keeps waiting,
                // while 10.6 s gives 11 and triggers the kill.
                int iSeconds = System.Convert.ToInt32((DateTime.Now - dtStart).TotalSeconds);
                if (iSeconds > a_iWait)
                {
                    LogInfo("waited too long, so kill any remaining");
                    // StopViaKill kills the remaining processes one by one and returns false only
                    // if one could not be removed.
                    if (!StopViaKill())
                    {
                        LogError("waited too long, so give up");
                        return (false);
                    }
                    break;
                }
                // Logs "waiting" at most once per rounded second, although the loop checks far
                // more often.
                if (iSeconds > iSecondsLast)
                {
                    LogDebug("waiting");
                    iSecondsLast = iSeconds;
                }
            }
            return (true);
        }

        // --------------------------------------------------------------
        // Disposable
        // --------------------------------------------------------------
        protected virtual void Dispose(bool a_blDisposing)
        {
            // stop ipcing
            m_backgroundworker?.Dispose();
            Stop();
        }

        // --------------------------------------------------------------
        //
        // Private functions
        //
        // --------------------------------------------------------------
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread started by Ready. A non-int argument falls back to 100 ms.
            if (m_ipcdata != null)
            {
                int iDelay;
                if (e.Argument is int)
                {
                    iDelay = (int)e.Argument;
                }
                else
                {
                    iDelay = 100;
                }
                LogInfo("process IPC that came in before Ready(): " + iDelay.ToString());
                Thread.Sleep(iDelay);
                // The held message goes through the same dispatch as live ones, so a held Stop
                // still exits the program here.
                ProcessIpc(m_ipcdata.Action, m_ipcdata.Xml);
                m_ipcdata = null;
            }
            // The ready flag is set even when nothing was held, so after this point IpcRead
            // processes messages directly.
            lock (m_objectReadyLock)
            {
                LogDebug("ipc is ready - handled ipc that came in before Ready()");
                m_blReady = true;
            }
        }

        // --------------------------------------------------------------
        // IpcRead()
        // --------------------------------------------------------------
        private void IpcRead(OslibIpc.Action a_action, string a_szXml)
        {
            lock (m_objectReadyLock)
            {
                if (!m_blReady)
                {
                    // Each new message before readiness replaces the previous one, so only the
                    // latest pending message is kept.
                    m_ipcdata = new IpcData(a_action, a_szXml);
                    LogDebug("saving ipc: " + a_action.ToString()
                                + "<" + a_szXml + ">");
                    return;
                }
            }
            // Called outside the lock, so handling, such as a debug file write, does not block
            // Ready or other callbacks on the lock.
            ProcessIpc(a_action, a_szXml);
        }

        // --------------------------------------------------------------
        // ProcessIpc()
        // --------------------------------------------------------------
        private void ProcessIpc(OslibIpc.Action a_action, string a_szXml)
        {
            if (a_action == OslibIpc.Action.Stop)
            {
                LogInfo("ipc said to stop");
                // Shuts down the reader before asking the program to exit.
                Stop();
                Program.Exit();
                return;
            }
            if (a_action == OslibIpc.Action.Custom)
            {
                // GetCustom returns the action tag and puts the first value in szData. The second
                // value is discarded.
                string szXml = GetCustom(a_szXml, out string szData, out _);
                if (szXml == "sc")
                {
                    LogInfo("ipc said to show: " + szData);
                    Program.ShowConfigFromIpc(szData);
                    return;
                }
                if (szXml == "dbgget")
                {
                    // Decodes the Base64 path sent by IssueDebugGet and writes the current debug
                    // setting to that file as decimal text. It is logged in hex, so 26 logs as
                    // 0x1A.
                    szData = OslibConvert.StringFromBase64(szData);
                    LogInfo("ipc said to get debug: " + szData);
                    int iDebug = FormDiag.GetDebugSettings();
                    if (!OslibFile.Write(szData, iDebug.ToString()))
                    {
                        LogError("ipc unable to get debug");
                        return;
                    }
                    LogInfo("ipc did get debug: 0x" + iDebug.ToString("X2"));
                    return;
                }
                if (szXml == "dbgset")
                {
                    LogInfo("ipc said to set debug " + szData);
                    // Values that do not parse as an int are rejected before SetDebugSettings is
                    // called.
                    if (!int.TryParse(szData, out int iDebug))
                    {
                        LogError("invalid debug value");
                        return;
                    }
                    // Anything other than ExitCode.Success is logged as a failure. Nothing is
                    // reported back to the sender.
                    ExitCode exitcode = FormDiag.SetDebugSettings(iDebug);
                    if (exitcode != ExitCode.Success)
                    {
                        LogError("ipc unable to set debug");
                        return;
                    }
                    LogInfo("ipc did set debug");
                    return;
                }
            }
            // Any other action, or a custom message with an unknown tag, is only logged.
            LogDebug("ignoring ipc: " + a_action.ToString()
                        + "<" + a_szXml + ">");
        }

        // --------------------------------------------------------------
        // CreateCustom()
        // --------------------------------------------------------------
        static private string CreateCustom(string a_szAction
            , string a_szValue1 = null
            , string a_szValue2 = null)
        {
            // Values are concatenated without escaping, which is why IssueDebugGet encodes its
            // path. A null value leaves out its tag, while an empty string still writes an empty
            // tag.
            string szXml = "<a>" + a_szAction + "</a>";
            if (a_szValue1 != null)
            {
                szXml += "<1>" + a_szValue1 + "</1>";
            }
            if (a_szValue2 != null)
            {
                szXml += "<2>" + a_szValue2 + "</2>";
            }
            return (szXml);
        }

        // --------------------------------------------------------------
        // GetCustom()
        // --------------------------------------------------------------
        static private string GetCustom(string a_szXml, out string a_szValue1, out string a_szValue2)
        {
            // The action is read from inside a "data" element of the received text, but both
            // values are read from the whole text.
            string szData = Oslib.XmlGetContent(a_szXml, "data");
            string szPath = Oslib.XmlGetContent(szData, "a");
            a_szValue1 = Oslib.XmlGetContent(a_szXml, "1");
            a_szValue2 = Oslib.XmlGetContent(a_szXml, "2");
            return (szPath);
        }

        // --------------------------------------------------------------
        // AnyRunning()
        // --------------------------------------------------------------
        static private int AnyRunning(bool a_blLogDetails = false)
        {
            // The executable name comes from configuration, and the first qualifying process's PID
            // is returned.
            int iPid = ProcessNameRunning(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.IxtaDexExeName)
                                            , a_blLogDetails);
            if (iPid != 0)
            {
                if (a_blLogDetails)
                {
                    LogDebug("found at least one");
                }
                return (iPid);
            }
            if (a_blLogDetails)
            {
                LogDebug("no process found");
            }
            return (0);
        }

        /// <summary>
        /// Walks every process with the given name and returns the first that is not the configured
        /// own PID, has not exited and passes the brand check. It returns 0 if none qualifies.
        /// </summary>
        static private int ProcessNameRunning(string a_szProcessName, bool a_blLogDetails)
        {
            if (a_blLogDetails)
            {
                LogDebug("Looking for: " + a_szProcessName);
            }
            // The PID stored in configuration is treated as this instance and is never reported or
            // killed.
            int iID = Oslib.CfgGetDrvletInt(Oslib.CfgDrvlet.ProcessIdIxtaDex);

            Process[] local = Oslib.GetProcessesByName(a_szProcessName);
            for (int i = 0; i < local.Length; i++)
            {
                Process process = local[i];

                if (process.Id == iID)
                {
                    if (a_blLogDetails)
                    {
                        LogDebug("Leave process running (is us): " + process.Id.ToString() + ","
                                    + process.SessionId.ToString());
                    }
                    continue;
                }
                if (process.HasExited)
                {
                    LogDebug("process exited: " + process.Id.ToString() + ","
                                + process.SessionId.ToString());
                    continue;
                }
                if (!OurBrandedApp(process, a_blLogDetails))
                {
                    if (a_blLogDetails)
                    {
                        LogDebug("Leave process running (is NOT our brand): " + process.Id.ToString() + ","
                                    + process.SessionId.ToString());
                    }
                    continue;
                }
                if (a_blLogDetails)
                {
                    LogInfo("Found another one running: " + process.Id);
                }
                
                return (process.Id);
            }
            return (0);
        }

        /// <summary>
        /// Keeps finding and killing the first other matching process until none remain. If the
        /// same PID turns up twice in a row, that process did not go away, and the method returns
        /// false. After a failed Kill the PID stays recorded, so a process that survives ends the
        /// loop through that check.
        /// </summary>
        static private bool StopViaKill()
        {
            bool blRet = true;

            int iLastPid = 0;
            while (true)
            {
                int iPid = AnyRunning(false);
                if (iPid == 0)
                {
                    break;
                }
                if (iPid == iLastPid)
                {
                    LogError("Process did not go away: " + iPid.ToString());
                    return (false);
                }
                iLastPid = iPid;
                try
                {
                    // If the process has already gone, GetProcessById throws. The catch then logs
                    // the error and marks the result false, but the loop still rechecks.
                    Process process = Process.GetProcessById(iPid);
                    if (process != null)
                    {
                        LogInfo("Killing process: " + iPid.ToString());
                        process.Kill();
                        // Waits up to 5 seconds for the process to exit before the next AnyRunning
                        // check.
                        process.WaitForExit(5000);
                    }
                }
                catch (Exception ex)
                {
                    LogError("Couldn't kill process " + iPid.ToString() + ": " + ex.Message);
                    blRet = false;
                }
            }
            LogDebug("all apps killed: " + blRet.ToString());
            return (blRet);
        }

        /// <summary>
        /// A process counts as ours when any backslash-separated segment of its executable path
        /// matches the configured brand, compared case-insensitively. For brand "xyz", the path
        /// segments "C:", "XYZ", "APP.EXE" match on "XYZ".
        /// </summary>
        static private bool OurBrandedApp(Process a_process, bool a_blLogDetails)
        {
            // make sure it is an exe of our brand
            string szName = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.DrvBrand);
            szName = OslibFile.PathSplit(szName, true);
            string szFileName = "";
            try
            {
                // Reading MainModule can throw for processes this one cannot inspect, so failures
                // fall back to an empty path.
                szFileName = a_process.MainModule?.FileName ?? "";
            }
            catch (Exception)
            {
                szFileName = "";
            }
            string szLeaf = OslibFile.PathBase(szFileName, true).Replace("/", "\\");
            // An unreadable path is counted as ours, so such processes can still be stopped or
            // killed.
            if (String.IsNullOrEmpty(szLeaf))
            {
                if (a_blLogDetails)
                {
                    LogDebug("Unable to get process path, assume it is ours: " + a_process.Id.ToString());
                }
                return (true);
            }
            if (a_blLogDetails)
            {
                LogDebug("Process path: " + szLeaf + ", check for: " + szName);
            }
            string[] aszTokens = szLeaf.ToUpperInvariant().Split('\\', StringSplitOptions.RemoveEmptyEntries);
            szName = szName.ToUpperInvariant();
            foreach (string szToken in aszTokens)
            {
                if (szToken == szName)
                {
                    if (a_blLogDetails)
                    {
                        LogDebug("Process is ours");
                    }
                    return (true);
                }
            }
            if (a_blLogDetails)
            {
                LogDebug("Process is NOT ours");
            }
            return (false);
        }

        // -----------------------------------------------------------------
        // members
        // -----------------------------------------------------------------
        private OslibIpc m_oslibipc = null;
        /// <summary>
        /// Guarded by m_objectReadyLock. It is false from Start until Ready or DoWork sets it.
        /// </summary>
        private bool m_blReady = false;
        /// <summary>
        /// Holds the single latest message received before readiness. It is cleared once replayed
        /// or discarded.
        /// </summary>
        private IpcData m_ipcdata = null;
        private BackgroundWorker m_backgroundworker = null;
        /// <summary>
        /// Serialises the ready flag and held message between the reader callback, Ready and the
        /// worker.
        /// </summary>
        private readonly object m_objectReadyLock = new object();

        /// <summary>
        /// Pairs a received action with its raw XML so it can be replayed later. Copy returns null
        /// for null input and turns a null Xml into an empty string.
        /// </summary>
        private class IpcData
        {
            public IpcData(OslibIpc.Action a_action, string a_szXml)
            {
                Action = a_action;
                Xml = a_szXml;
            }
            static public IpcData Copy(IpcData a_ipcdata)
            {
                if (a_ipcdata == null)
                {
                    return (null);
                }
                return (new IpcData(a_ipcdata.Action, (a_ipcdata.Xml ?? "")));
            }
            public OslibIpc.Action Action { get; set; }
            public string Xml { get; set; }
        }
    }
}

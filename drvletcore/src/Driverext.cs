/*
 * Bridges a caller, reached over local sockets, to a driver DLL entry point: XML task strings come
 * in, pass through local handling and derived-class hooks, and XML replies go back. Program runs
 * Init, which reads the socket identity from the arguments, initializes Oslib and settings, and
 * then Run. In normal mode Run's reading loop splits socket data into whole tasks and queues them,
 * and ProcessThread drains the queue through DriverEntry and writes each reply on a second socket.
 * Config mode without the stack flag uses RemoteRun on one socket instead. Static state holds the
 * registered device manager hooks, the getoutput cancel override and the first recorded lexexe
 * error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// Base class for a drvlet process. Derived classes change behaviour only through the virtual
    /// methods in the Overridables section, and Init stores the running instance in ms_driverext so
    /// static code, such as LexexeErrorSend, can reach ShowLexexeError. Several threads share the
    /// instance: the socket reading loop, ProcessThread, the scanbegin thread, the UI thread and
    /// short-lived imageavailable threads.
    /// </summary>
    public class Driverext: IDisposable
    {
        //---------------------------------------------------------
        // Public
        //---------------------------------------------------------
        public Driverext()
        {
        }
        ~Driverext()
        {
            // Dispose(bool) does not branch on its flag, so the finalizer disposes the same three
            // members as an explicit Dispose call.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, so those members are not
            // disposed a second time.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The three Pre...ProcessTask strings are sentinels that mean "not handled, keep going".
        /// Callers compare them with plain string equality, so a hook that returns anything else,
        /// even a success report, has its value treated as the final reply and the later stages are
        /// skipped.
        /// </summary>
        public static string PreDriverEntryProcessTask()
        {
            return "<predriverentryprocesstask><status>success</status></predriverentryprocesstask>";
        }
        public static string PreDevicemanagerEntryProcessTask()
        {
            return "<predevicemanagerentryprocesstask><status>success</status></predevicemanagerentryprocesstask>";
        }
        public static string PreRemoteEntryProcessTask()
        {
            return "<preremoteentryprocesstask><status>success</status></preremoteentryprocesstask>";
        }

        /// <summary>
        /// Init's result decides whether setup succeeded. Exit passes the code through the Cleanup
        /// override before handing it to Oslib.Exit.
        /// </summary>
        public static void Program(Driverext a_driverext, string[] a_aszArgs, Settings a_settingsConfig, Settings a_settingsDriverext)
        {
            ExitCode exitcode;

            exitcode = a_driverext.Init(a_driverext, a_aszArgs, a_settingsConfig, a_settingsDriverext);
            if (exitcode != ExitCode.NoError)
            {
                a_driverext.Exit(exitcode);
                
            }

            exitcode = a_driverext.Run();
            a_driverext.Exit(exitcode);
        }

        /// <summary>
        /// Single-socket loop used in config mode when the stack flag is off. It loads the driver
        /// DLL through AppDriverInterface using the configured path and the "DriverEntry" export,
        /// opens the interface and a session, and connects to the port taken from &lt;port&gt; in
        /// the identity. Each task read then passes through RemoteEntryInit, PreRemoteEntry,
        /// RemoteEntryEnd and PostRemoteEntry on this thread, and the reply goes back on the same
        /// socket. No process thread is used here.
        /// </summary>
        public ExitCode RemoteRun(Driverext a_driverext)
        {
            ExitCode exitcode;

            string szStatus;
            string szTask;
            string szTaskAccum = "";

            // Load the driver dll entry
            m_appdriverinterface = new AppDriverInterface();
            exitcode = m_appdriverinterface.Init(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.pathdriverdll), a_driverext, "DriverEntry");
            if (exitcode != ExitCode.NoError)
            {
                Oslib.LogError("Initialize failed...");
                return exitcode;
            }
            // Kept so DriverEntry can call the native entry directly from this mode as well.
            m_delegatedriverentry = m_appdriverinterface.GetDriverEntry();

            // Driver dll open
            szStatus = m_appdriverinterface.Interfaceopen();
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                Oslib.LogError("Interfaceopen failed...");
                return ExitCodeConvert.FromXmlStatus(szStatus);
            }
            szStatus = m_appdriverinterface.Sessionbegin();
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                Oslib.LogError("Sessionbegin failed...");
                return ExitCodeConvert.FromXmlStatus(szStatus);
            }

            // Caller socket setup
            if (string.IsNullOrEmpty(m_szSocketAddr) || string.IsNullOrEmpty(m_szSocketPort))
            {
                Oslib.LogError("programmer error - addr or port not set");
                return ExitCode.MissingArgument;
            }
            // One socket carries both directions here, unlike Run, which uses separate read and
            // write ports.
            m_socketCaller = new OslibSocket();
            szStatus = m_socketCaller.Connect(m_szSocketAddr, m_szSocketPort, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp), "drvlet");
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                Oslib.LogError("Connect failed..." + szStatus);
                return ExitCode.SocketConnectFailed;
            }

            // The recorded lexexe error is cleared before the first task, so LexexeErrorSet can
            // record the first failure of this session.
            LexexeErrorReset();

            // The loop ends on a failed read or write, on interfaceclose, or on any exception.
            while (m_blIsRunning)
            {
                try
                {
                    // A single read can hold part of a task, exactly one task, or several tasks,
                    // so the framing loop below reassembles them using the task end marker.
                    szStatus = m_socketCaller.ReadTask(out szTask);
                    if (!Oslib.XmlIsStatusSuccess(szStatus))
                    {
                        Oslib.LogError("ReadTask failed..." + szStatus);
                        m_blIsRunning = false;
                        continue;
                    }
                    // An empty read is not an error; the loop simply reads again.
                    if (string.IsNullOrEmpty(szTask))
                    {
                        continue;
                    }

                    // Framing: any leftover from earlier reads is put in front of the new data. If
                    // no end marker is found, the whole text becomes leftover and the loop waits
                    // for more data. Example: a read holding task A, its end marker and the first
                    // half of task B gives szTask = A up to the marker, and the half of B stays in
                    // szTaskAccum until the rest arrives.
                    while (true)
                    {
                        szTask = szTaskAccum + szTask;
                        int iEnd = szTask.IndexOf(Oslib.XmlTaskEnd());
                        if (iEnd < 0)
                        {
                            szTaskAccum = szTask;
                            break;
                        }

                        // If at most one character follows the marker (typically a trailing
                        // newline), the buffer counts as fully used: the leftover is cleared and
                        // that character stays at the end of szTask. Example: length 100 with the
                        // marker ending at index 99 gives 99 + 1 >= 100, so nothing is carried
                        // over.
                        if (iEnd + Oslib.XmlTaskEnd().Length + 1 >= szTask.Length)
                        {
                            szTaskAccum = "";
                        }
                        else
                        {
                            // Otherwise the text after the marker, with leading newlines trimmed,
                            // becomes the leftover, and the task is cut right after its marker so
                            // it holds exactly one task.
                            szTaskAccum = szTask.Substring(iEnd + Oslib.XmlTaskEnd().Length).TrimStart(new char[] { '\n' });
                            szTask = szTask.Remove(iEnd + Oslib.XmlTaskEnd().Length);
                        }

                        string szCommand = Oslib.XmlTaskGetCommand(szTask);
                        // On interfaceclose the session and interface are closed before the task
                        // goes through the remote hooks, so those hooks run with the driver DLL
                        // already closed.
                        if (szCommand == "interfaceclose")
                        {
                            m_appdriverinterface.Sessionend();
                            m_appdriverinterface.Interfaceclose();
                        }

                        // drvext -> driver pre task
                        string szReply;

                        // RemoteEntryInit answers directly when it pops a queued event for an
                        // eventlist get. Any answer other than the sentinel skips PreRemoteEntry
                        // and RemoteEntryEnd, and RemoteEntryEnd runs only if PreRemoteEntry also
                        // returns the sentinel.
                        szReply = RemoteEntryInit(ref szTask);
                        if (szReply == Driverext.PreRemoteEntryProcessTask())
                        {
                            szReply = this.PreRemoteEntry(ref szTask);

                            if (szReply == Driverext.PreRemoteEntryProcessTask())
                            {
                                szReply = RemoteEntryEnd(szTask);
                            }
                        }

                        // PostRemoteEntry sees every reply, whichever stage produced it.
                        szReply = this.PostRemoteEntry(szTask, szReply);

                        // After interfaceopen, the drvletevent content of the task names an event.
                        // DrvletEventListPush sets that event whenever it queues a new event.
                        if (szCommand == "interfaceopen")
                        {
                            string szRepeortname = Oslib.XmlGetContent(szTask, "drvletevent");
                            if(!string.IsNullOrEmpty(szRepeortname))
                            {
                                m_eventDriverDll = new OslibEvent();
                                m_eventDriverDll.Open(szRepeortname);
                            }
                        }

                        // The reply is written only after all local handling, so the
                        // interfaceclose reply is written after the DLL has been closed.
                        szStatus = m_socketCaller.Write(szReply);
                        if (!Oslib.XmlIsStatusSuccess(szStatus))
                        {
                            Oslib.LogError("Write failed..." + szStatus);
                            m_blIsRunning = false;
                            break;
                        }

                        // interfaceclose ends the session once its reply is written, and any tasks
                        // still in the leftover are dropped.
                        if (szCommand == "interfaceclose")
                        {
                            m_blIsRunning = false;
                            break;
                        }

                        // tasks (within one receive) are handled as though they were one at a time,
                        //   i.e., each with its own begin/reply/end as opposed to making a list
                        //   the other thing to note is the reply will be a reply to the first task in the
                        //   list received over this socket, which in most cases this will be
                        //   interfaceclose
                        szTask = "";
                        // The framing loop repeats only while the leftover holds another complete
                        // task; a partial leftover waits for the next read.
                        if (!szTaskAccum.Contains(Oslib.XmlTaskEnd()))
                        {
                            break;
                        }
                    }

                }
                catch
                {
                    // Any exception in reading, handling or writing ends the session without a log
                    // entry.
                    m_blIsRunning = false;
                    break;
                }
            }

            // Cleanup runs on every way out of the loop; Oslib.Interfaceclose pairs with the
            // Oslib.Interfaceopen done in Init.
            m_eventDriverDll?.Close();
            m_socketCaller?.Close();

            Oslib.Interfaceclose();

            GC.Collect();

            // Failures inside the loop still return NoError here; only setup failures above return
            // specific exit codes.
            return ExitCode.NoError;
        }

        /// <summary>
        /// Sends one task to the native driver entry. With a_blUseDrvletCalls, PreDriverEntryLocal
        /// runs first and can answer without calling the driver, for example queued events, our own
        /// UI or canceled scans. Otherwise the task gets the next sequential id, is copied to
        /// unmanaged memory, passed to m_delegatedriverentry, and the reply is read back and run
        /// through PostDriverEntryLocal. a_blLexexeErrorReset clears the recorded lexexe error when
        /// a scanbegin or uibegin starts.
        /// </summary>
        public string DriverEntry(in string a_szTask,
                                   in bool a_blUseDrvletCalls = false,
                                   in bool a_blLexexeErrorReset = false)
        {
            // szTask is the working copy that local handling may rewrite (scanbegin to uibegin,
            // scanend to uiend). a_szTask keeps the caller's original so its attributes can be
            // copied onto the reply.
            string szTask = (a_szTask ?? "");
            string szReply = "";
            string szData;
            IntPtr intptrTask, intptrReply;
            string szCommand;

            if (string.IsNullOrEmpty(a_szTask))
            {
                Oslib.LogError("no task provided");
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            szCommand = Oslib.XmlTaskGetCommand(a_szTask);
            // Starts a performance record for the task. Only the local-reply path and the normal
            // driver path reach the matching PostTask; the early fail returns and the event return
            // do not.
            ms_logperf.PreTask(szTask);

            if (a_blLexexeErrorReset)
            {
                if (szCommand == "scanbegin" || szCommand == "uibegin")
                {
                    Driverext.LexexeErrorReset();
                }
            }

            string szResult;

            if (a_blUseDrvletCalls)
            {
                szResult = PreDriverEntryLocal(szCommand, ref szTask);
                // For an eventlist get, a queued event is popped here and returned directly. The
                // original task's attributes are copied into it and the driver DLL event is set
                // before returning.
                if (szCommand == "get" && Oslib.XmlTaskIsEventList(szTask))
                {
                    string szEvent = DrvletEventListPop(true);
                    if (!string.IsNullOrEmpty(szEvent))
                    {
                        szReply = szEvent;
                        Oslib.XmlTaskReplyUpdateAttributes(a_szTask, ref szReply);
                        if (m_eventDriverDll == null)
                        {
                            Oslib.LogError("programmer error - no event set");
                            return Oslib.XmlTaskGenerateReportStatus("fail");
                        }
                        // At debug level 1 or higher, each task and reply pair is written to the
                        // performance log in both directions.
                        if (Oslib.GetDebugLevel() > 0)
                        {
                            Oslib.LogPerf("<DRVEXT2DRV>" + szTask + "</DRVEXT2DRV>");
                            Oslib.LogPerf("<DRV2DRVEXT>" + szReply + "</DRV2DRVEXT>");
                        }

                        m_eventDriverDll.Set();
                        return szReply;
                    }
                }

                // skip the driver when the local pre task already produced the reply
                if (szResult != Driverext.PreDriverEntryProcessTask())
                {
                    // A locally produced reply gets the original task's attributes so the caller
                    // can match it to its request.
                    Oslib.XmlTaskReplyUpdateAttributes(a_szTask, ref szResult);
                    if (Oslib.GetDebugLevel() > 0)
                    {
                        Oslib.LogPerf("<DRVEXT2DRV>" + szTask + "</DRVEXT2DRV>");
                        Oslib.LogPerf("<DRV2DRVEXT>" + szResult + "</DRV2DRVEXT>");
                    }
                    ms_logperf.PostTask(szTask, szResult);
                    return szResult;
                }
            }

            // DriverEntry runs on ProcessThread, the scanbegin thread and UI paths (ScanBegin,
            // DriverUiShow, DriverUiClose, ScanbeginPre), so the id counter is incremented under a
            // lock. The post-increment gives the first task id 0, the next 1, and so on.
            lock (m_objectDriverDllTaskIdLock)
            {
                szTask = Oslib.XmlTaskUpdateAttributes(szTask, m_iDriverDllTaskId++, false);
            }
            if (Oslib.GetDebugLevel() > 0)
            {
                Oslib.LogPerf("<DRVEXT2DRV>" + szTask + "</DRVEXT2DRV>");
            }

            // The unmanaged copy of the task is released with Marshal.FreeHGlobal right after the
            // native call returns.
            intptrTask = Oslib.GetIntPtrFromString(szTask, false);
            try
            {
                if (m_delegatedriverentry == null)
                {
                    Oslib.LogError("programmer error - no entry point");
                    return Oslib.XmlTaskGenerateReportStatus("fail");
                }

                // The native entry takes and returns pointers to task and reply text;
                // GetStringFromIntptr converts the reply back to a managed string.
                intptrReply = m_delegatedriverentry(intptrTask);
                Marshal.FreeHGlobal(intptrTask);
                intptrTask = IntPtr.Zero;
            }
            catch
            {
                Oslib.LogError("exception from entry point");
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            szData = Oslib.GetStringFromIntptr(ref intptrReply);
            // PostDriverEntryLocal always updates the UI state for uibegin and uiend replies. The
            // caller bookkeeping and the PostDriverEntry hook run only with drvlet calls.
            szData = PostDriverEntryLocal(a_blUseDrvletCalls, szCommand, a_szTask, szData);

            if (Oslib.GetDebugLevel() > 0)
            {
                Oslib.LogPerf("<DRV2DRVEXT>" + szData + "</DRV2DRVEXT>");
            }

            ms_logperf.PostTask(szTask, szData);
            return szData;
        }

        /// <summary>
        /// Calls the native ADF device manager entry that DrvletDevicemanagerEntryHelper resolved
        /// on an earlier call. A missing entry or an empty task returns a fail report, and an
        /// exception during the call or the conversion is also turned into a fail report.
        /// </summary>
        public static string DevicemanagerentryAdf(in string a_szTask)
        {
            IntPtr intptrPtr = IntPtr.Zero;
            IntPtr intptrReturn;

            if (ms_delegate.DelegateDevicemanagerEntryAdfCpp == null
            || string.IsNullOrEmpty(a_szTask))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            // intptrReturn holds the marshaled task, not the result. A zero pointer means the
            // conversion produced nothing and is reported as fail.
            intptrReturn = Oslib.GetIntPtrFromString(a_szTask, false);
            if (intptrReturn == IntPtr.Zero)
            {
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            string szData;
            try
            {
                intptrPtr = ms_delegate.DelegateDevicemanagerEntryAdfCpp(intptrReturn);

                szData = Oslib.GetStringFromIntptr(ref intptrPtr);
            }
            catch
            {
                szData = Oslib.XmlTaskGenerateReportStatus("fail");
            }

            return szData;
        }

        /// <summary>
        /// Flatbed twin of DevicemanagerentryAdf, using the flatbed native entry slot.
        /// </summary>
        public static string DevicemanagerentryFlatbed(in string a_szTask)
        {
            IntPtr intptrPtr = IntPtr.Zero;
            IntPtr intptrReturn;

            if (ms_delegate.DelegateDevicemanagerEntryFlatbedCpp == null
            || string.IsNullOrEmpty(a_szTask))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            intptrReturn = Oslib.GetIntPtrFromString(a_szTask, false);
            if (intptrReturn == IntPtr.Zero)
            {
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            string szData;
            try
            {
                intptrPtr = ms_delegate.DelegateDevicemanagerEntryFlatbedCpp(intptrReturn);

                szData = Oslib.GetStringFromIntptr(ref intptrPtr);
            }
            catch
            {
                szData = Oslib.XmlTaskGenerateReportStatus("fail");
            }

            return szData;
        }

        /// <summary>
        /// Reads the inquirydrvletinqdata string from an inquiry reply and splits it on ';'.
        /// Example: "a;b" gives ["a", "b"], and an empty string gives one empty element, because
        /// String.Split on "" returns [""].
        /// </summary>
        public static string[] DrvletDevicemanagerInquiryFlags(string a_szReply)
        {
            string szInquirydrvletinqdata;

            Oslib.XmlReportInquiryString(a_szReply, "inquirydrvletinqdata", out szInquirydrvletinqdata);

            return szInquirydrvletinqdata.Split(';');
        }

        public static string[] DrvletDevicemanagerOverrideFlags(string a_szReply)
        {
            // <reportsetupbegin>...<requestoverrides>...<drvletovrdata>a;b;c</drvletovrdata>...
            string szData = Oslib.XmlGetContent(a_szReply, "reportsetupbegin");
            // Each XmlGetContent narrows the search to the inner element, so drvletovrdata is only
            // found nested as the example shows. "a;b;c" gives three flags.
            szData = Oslib.XmlGetContent(szData, "requestoverrides");
            szData = Oslib.XmlGetContent(szData, "drvletovrdata");
            return szData.Split(';');
        }

        /// <summary>
        /// Looks at the first queued event without removing it. A uibutton event is removed and
        /// returned when only our UI is up. When both our UI and the driver's UI are up, it is
        /// removed, the driver UI is closed and fail is returned. Every other case returns the
        /// sentinel so the task goes on to the driver.
        /// </summary>
        public string GetPre(in string a_szTask)
        {
            if (Oslib.XmlTaskIsEventList(a_szTask))
            {
                string szEvent;

                szEvent = DrvletEventListPop(false);
                
                // With an empty queue, DrvletEventListPop returns "", which never contains
                // "uibutton".
                if (szEvent.Contains("uibutton"))
                {
                    if (GetUiState() == Driverext.UiState.Ui)
                    {
                        DrvletEventListPop();
                        return szEvent;
                    }
                    else if (GetUiState() == Driverext.UiState.DrvletAndDriverUi)
                    {
                        DrvletEventListPop();

                        DriverUiClose();

                        return Oslib.XmlTaskGenerateReportStatus("fail");
                    }
                }
            }

            return Driverext.PreDriverEntryProcessTask();
        }

        /// <summary>
        /// Runs for get replies when the PostDriverEntry hook declines. It only acts on an
        /// event-list reply while both UIs are up: the uibutton item is taken out by GetEventItem,
        /// the driver UI is closed, and our form is told about it on its own thread. szData is what
        /// is returned in place of the original reply.
        /// </summary>
        public string GetPost(in string a_szTask, in string a_szReply)
        {
            string szData;
            string szClose;

            if (!a_szReply.Contains("<reporteventlist>"))
            {
                return a_szReply;
            }
            if (GetUiState() != Driverext.UiState.DrvletAndDriverUi)
            {
                return a_szReply;
            }

            szData = AppDriverInterface.GetEventItem(a_szReply, "uibutton", out string szEvent);
            if (string.IsNullOrEmpty(szEvent))
            {
                return szData;
            }

            // get values
            bool blOkButton = Oslib.XmlGetContent(szEvent, "value") == "ok";

            // The ok flag is true only when the event value is exactly "ok", and it is forced to
            // false if the driver does not report success on closing its UI.
            Oslib.LogDebug("got uibutton event: " + blOkButton);

            Oslib.LogDebug("tell driver it can close its ui");

            // tell the driver it can close its ui
            szClose = DriverUiClose();
            if (!Oslib.XmlIsStatusSuccess(szClose))
            {
                blOkButton = false;
            }

            // let ourselves know that the driver closed its ui
            if (m_baseform != null && m_threadUi != null)
            {
                Oslib.LogDebug("tell ourselves that the driver ui was closed");

                // Invoke runs DriverUiClosed on the thread that owns the form (DriverextUiThread)
                // and blocks until it returns. The check for m_threadUi makes sure the form was
                // created by that thread.
                m_baseform.Invoke((MethodInvoker)delegate
                {
                    m_baseform.DriverUiClosed(blOkButton);
                });
            }

            return szData;
        }

        /// <summary>
        /// Runs before a scanbegin reaches the driver. Both settings objects are validated, and an
        /// invalid one shows an error and fails the scan. Then a lexexesetupbegin block holding
        /// both settings' XML is inserted right after the scanbegin open tag. Finally, unless the
        /// caller opts out, the configured profile id is applied by sending a set-profile task to
        /// the driver. A null settings object adds an empty element, because the null from ?. is
        /// concatenated as empty text.
        /// </summary>
        public string ScanbeginPre(ref string a_szTask, out bool a_blOkToScan, in bool a_blOkToSetProfile = true)
        {
            string szOut;

            // validate the settings before scanning
            if (m_settingsConfig != null && !m_settingsConfig.Validate(true, true, out szOut))
            {
                MessageBox.ShowErrorScan(szOut, MessageBox.ExitButton.Exit);
                a_blOkToScan = false;
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }
            if (m_settingsDriverext != null && !m_settingsDriverext.Validate(true, true, out szOut))
            {
                MessageBox.ShowErrorScan(szOut, MessageBox.ExitButton.Exit);
                a_blOkToScan = false;
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            // set to lexexe's settings
            string szSettings =
                "<lexexesetupbegin>\n" +
                "\t<settingsconfig>" +
                m_settingsConfig?.GetXml() +
                "</settingsconfig>\n" +
                "\t<settingsdriverext>" +
                m_settingsDriverext?.GetXml() +
                "</settingsdriverext>\n" +
                "</lexexesetupbegin>\n";

            a_szTask = Oslib.XmlInsertAfterOpenTag(a_szTask, "scanbegin", szSettings, false);

            // set to profile's settings
            if (a_blOkToSetProfile)
            {
                // The profile is applied only when a profileid string setting exists, and is
                // skipped when the profileappchanges bool setting is true.
                if (m_settingtypestringProfileId != null)
                {
                    if (m_settingtypestringProfileAppChanges != null
                    && m_settingtypestringProfileAppChanges.Value == true)
                    {
                        Oslib.LogDebug("have profile settings, but was asked to leave any app settings");
                    }
                    else
                    {
                        string szProfileId = m_settingtypestringProfileId.Value;
                        Oslib.LogDebug("have profile settings, was asked to override any app settings: "+szProfileId);
                        string szTemp;
                        szTemp = AppDriverInterface.TaskSetProfile(szProfileId);
                        // This DriverEntry call uses the default of no drvlet calls, so the
                        // set-profile task skips PreDriverEntryLocal and goes straight to the
                        // driver with a fresh id.
                        szTemp = DriverEntry(szTemp);
                        if (!Oslib.XmlIsStatusSuccess(szTemp))
                        {
                            Oslib.LogError("unable to set the profile: "+szProfileId);
                            a_blOkToScan = false;
                            return Oslib.XmlTaskGenerateReportStatus("fail");
                        }
                    }
                }
            }

            a_blOkToScan = true;
            return Driverext.PreDriverEntryProcessTask();
        }

        /// <summary>
        /// Shows our settings form on a new STA thread, which Windows Forms needs for its message
        /// loop. It then polls for the form's window handle up to 10 times at 100 ms, about one
        /// second in all. If the form takes longer, the uibegin reply carries a zero handle.
        /// </summary>
        public string UibeginPre()
        {
            // show our settings ui
            Oslib.LogDebug("show our settings ui");

            m_intptrUi = IntPtr.Zero;
            m_threadUi = new Thread(DriverextUiThread);
            m_threadUi.SetApartmentState(ApartmentState.STA);
            m_threadUi.Start();
            for (int i = 0; m_intptrUi == IntPtr.Zero && i < 10; i++)
            {
                Thread.Sleep(100);
            }

            // If the driver UI is already up, the combined state is kept; otherwise the state
            // becomes "our UI only".
            if (GetUiState() != Driverext.UiState.DrvletAndDriverUi)
            {
                SetUiState(Driverext.UiState.Ui);
            }

            return OslibRemotedrvlet.UibeginReply("success", m_intptrUi);
        }

        /// <summary>
        /// Closes our settings form and builds the uiend reply. The chosen button defaults to
        /// "cancel" when no form exists. ProgrammaticUiend is set before closing so the form can
        /// tell this close from a user action. If the driver UI is also up, it is closed without
        /// restoring the cursor. The form is then closed on its own thread and the UI thread is
        /// joined.
        /// </summary>
        public string UiendPre()
        {
            string szDriverReply = "";
            string szUiButton = "cancel";

            // close our settings ui
            Oslib.LogDebug("close our settings ui");

            if (m_baseform != null)
            {
                szUiButton = m_baseform.UiButton;

                m_baseform.ProgrammaticUiend = true;
                
                if (GetUiState() == Driverext.UiState.DrvletAndDriverUi)
                {
                    szDriverReply = DriverUiClose(false);
                }

                try
                {
                    m_baseform.Invoke((MethodInvoker)delegate
                    {
                        m_baseform.Close();
                    });
                    FormCore.StopAll();
                }
                catch(Exception e)
                {
                    Oslib.LogError("unable to close the form, may already be gone: " + e.Message);
                }

                try
                {
                    if (m_threadUi != null)
                    {
                        Oslib.LogDebug("join ui thread");
                        // Join waits for ShowDialog in DriverextUiThread to return after the form
                        // closes.
                        m_threadUi.Join();
                        m_threadUi = null;
                    }
                }
                catch (Exception e)
                {
                    Oslib.LogError("unable to terminate the form's thread: " + e.Message);
                }

                m_threadUi = null;
                m_baseform = null;
                // This overload sets m_uistate under the lock.
                SetUiState(Driverext.UiState.NoUi);
            }

            // The call without arguments is the other SetUiState overload, which resets UiMode,
            // m_szUimode, MakeParent and IntptrApp. It runs even when there was no form.
            SetUiState();

            // The reply carries the driver's uiend reply (empty if the driver UI was not closed
            // here), the button and the config settings XML.
            return OslibRemotedrvlet.UiendReply(szDriverReply, "success", szUiButton, m_settingsConfig?.GetXml() ?? "");
        }

        /// <summary>
        /// Stores a pre device manager hook for the ADF or the flatbed side. It also installs the
        /// managed entry point (DrvletDevicemanagerEntryAdf or ...Flatbed) in ms_delegate if none
        /// is set yet, so pre and post registrations for one side share one entry point.
        /// ms_delegate is handed to the IDriverext on interfaceopen.
        /// </summary>
        public static void RegisterPreDevicemanagerEntry(in IDriverext.DelegatePreDevicemanagerEntry a_delegatepreddevicemanagerentry,
                                                          in bool a_blAdf)
        {
            if (a_blAdf)
            {
                ms_delegate.DelegatePreDevicemanagerEntryAdf = a_delegatepreddevicemanagerentry;
                if (ms_delegate.DelegateDrvletDevicemanagerEntryAdfCs == null)
                {
                    ms_delegate.DelegateDrvletDevicemanagerEntryAdfCs = Driverext.DrvletDevicemanagerEntryAdf;
                }
            }
            else
            {
                ms_delegate.DelegatePreDevicemanagerEntryFlatbed = a_delegatepreddevicemanagerentry;
                if (ms_delegate.DelegateDrvletDevicemanagerEntryFlatbedCs == null)
                {
                    ms_delegate.DelegateDrvletDevicemanagerEntryFlatbedCs = Driverext.DrvletDevicemanagerEntryFlatbed;
                }
            }
        }

        /// <summary>
        /// Post counterpart of RegisterPreDevicemanagerEntry; it installs the same shared entry
        /// point only if none exists yet.
        /// </summary>
        public static void RegisterPostDevicemanagerEntry(in IDriverext.DelegatePostDevicemanagerEntry a_delegatepostdevicemanagerentry,
                                                           in bool a_blAdf)
        {
            if (a_blAdf)
            {
                ms_delegate.DelegatePostDevicemanagerEntryAdf = a_delegatepostdevicemanagerentry;
                if (ms_delegate.DelegateDrvletDevicemanagerEntryAdfCs == null)
                {
                    ms_delegate.DelegateDrvletDevicemanagerEntryAdfCs = Driverext.DrvletDevicemanagerEntryAdf;
                }
            }
            else
            {
                ms_delegate.DelegatePostDevicemanagerEntryFlatbed = a_delegatepostdevicemanagerentry;
                if (ms_delegate.DelegateDrvletDevicemanagerEntryFlatbedCs == null)
                {
                    ms_delegate.DelegateDrvletDevicemanagerEntryFlatbedCs = Driverext.DrvletDevicemanagerEntryFlatbed;
                }
            }
        }

        /// <summary>
        /// Stores the string hook together with an IntPtr wrapper that converts native task
        /// pointers to strings and back, so native code can call the managed hook.
        /// </summary>
        public static void RegisterPreHippoTaskModifier(in IDriverext.DelegatePreHippoTaskModifier a_delegateprehippotaskmodifier,
                                                         in bool a_blAdf)
        {
            if (a_blAdf)
            {
                ms_delegate.DelegatePreHippoTaskModifierAdfCsIntptr = PreHippoTaskModifierAdfCsIntptr;
                ms_delegate.DelegatePreHippoTaskModifierAdfCs = a_delegateprehippotaskmodifier;
            }
            else
            {
                ms_delegate.DelegatePreHippoTaskModifierFlatbedCsIntptr = PreHippoTaskModifierFlatbedCsIntptr;
                ms_delegate.DelegatePreHippoTaskModifierFlatbedCs = a_delegateprehippotaskmodifier;
            }
        }

        public static void RegisterPostHippoReplyModifier(in IDriverext.DelegatePostHippoReplyModifier a_delegateposthipporeplymodifier,
                                                           in bool a_blAdf)
        {
            if (a_blAdf)
            {
                ms_delegate.DelegatePostHippoReplyModifierAdfCsIntptr = PostHippoReplyModifierAdfCsIntptr;
                ms_delegate.DelegatePostHippoReplyModifierAdfCs = a_delegateposthipporeplymodifier;
            }
            else
            {
                ms_delegate.DelegatePostHippoReplyModifierFlatbedCsIntptr = PostHippoReplyModifierFlatbedCsIntptr;
                ms_delegate.DelegatePostHippoReplyModifierFlatbedCs = a_delegateposthipporeplymodifier;
            }
        }

        /// <summary>
        /// Same pairing as the hippo modifiers, for tasks going from drvlet to lexexe.
        /// </summary>
        public static void RegisterPreDrvletLexexeTaskModifier(in IDriverext.DelegatePreHippoTaskModifier a_delegatepredrvletlexexetaskmodifier,
                                                                in bool a_blAdf)
        {
            if (a_blAdf)
            {
                ms_delegate.DelegatePreDrvletLexexeTaskModifierAdfCsIntptr = PreDrvletLexexeTaskModifierAdfCsIntptr;
                ms_delegate.DelegatePreDrvletLexexeTaskModifierAdfCs = a_delegatepredrvletlexexetaskmodifier;
            }
            else
            {
                ms_delegate.DelegatePreDrvletLexexeTaskModifierFlatbedCsIntptr = PreDrvletLexexeTaskModifierFlatbedCsIntptr;
                ms_delegate.DelegatePreDrvletLexexeTaskModifierFlatbedCs = a_delegatepredrvletlexexetaskmodifier;
            }
        }

        /// <summary>
        /// Init registers LexexePostDrvletReplyAdf and ...Flatbed here before calling Initialize,
        /// so a derived class that registers its own modifier replaces them.
        /// </summary>
        public static void RegisterPostDrvletLexexeReplyModifier(in IDriverext.DelegatePostHippoReplyModifier a_delegatepostdrvletlexexereplymodifier,
                                                                  in bool a_blAdf)
        {
            if (a_blAdf)
            {
                ms_delegate.DelegatePostDrvletLexexeReplyModifierAdfCsIntptr = PostDrvletLexexeReplyModifierAdfCsIntptr;
                ms_delegate.DelegatePostDrvletLexexeReplyModifierAdfCs = a_delegatepostdrvletlexexereplymodifier;
            }
            else
            {
                ms_delegate.DelegatePostDrvletLexexeReplyModifierFlatbedCsIntptr = PostDrvletLexexeReplyModifierFlatbedCsIntptr;
                ms_delegate.DelegatePostDrvletLexexeReplyModifierFlatbedCs = a_delegatepostdrvletlexexereplymodifier;
            }
        }

        /// <summary>
        /// Set only by the Core.UiModes overload of SetUiState. IntptrApp is zero when the task
        /// gave no app window.
        /// </summary>
        public static Core.UiModes UiMode { get; set; } = Core.UiModes.Unknown;
        public static IntPtr IntptrApp { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Builds a complete reply document for one of three event kinds (uibutton, imageavailable,
        /// disconnected) and queues it for later eventlist gets. Any other kind is ignored.
        /// Queueing happens under the list lock, imageavailable is queued at most once at a time,
        /// and the driver DLL event is set only when something was actually queued.
        /// </summary>
        public void DrvletEventListPush(string a_szEvent,
                                         string a_szValue)
        {
            string szData = null;
            bool blListItemSend = true;

            if (a_szEvent == "uibutton")
            {
                szData = Oslib.XmlTaskBegin() +
                            "\t<reportstatus>\n" +
                            "\t\t<status>success</status>\n" +
                            "\t</reportstatus>\n" +
                            "\t<reporteventlist>\n" +
                            "\t\t<eventitem>\n" +
                            "\t\t\t<event>uibutton</event>\n" +
                            "\t\t\t<folder>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir) + "</folder>\n" +
                            "\t\t\t<value>" + a_szValue + "</value>\n" +
                            "\t\t</eventitem>\n" +
                            "\t</reporteventlist>\n" +
                            Oslib.XmlTaskEnd();
            }

            if (a_szEvent == "imageavailable")
            {
                szData = Oslib.XmlTaskBegin() +
                            "\t<reportstatus>\n" +
                            "\t\t<status>success</status>\n" +
                            "\t</reportstatus>\n" +
                            "\t<reporteventlist>\n" +
                            "\t\t<eventitem>\n" +
                            "\t\t\t<event>imageavailable</event>\n" +
                            "\t\t\t<value>" + a_szValue + "</value>\n" +
                            "\t\t</eventitem>\n" +
                            "\t</reporteventlist>\n" +
                            Oslib.XmlTaskEnd();
                            
                // The first non-empty imageavailable value becomes the getoutput override. For
                // example, "cancel" from ImageavailableThreadCancel makes later getoutput tasks
                // answer endofoutput in PreDriverEntryLocal. An existing override is never
                // replaced here.
                if (!string.IsNullOrEmpty(a_szValue) && string.IsNullOrEmpty(ms_szGetoutputStatusOverride))
                {
                    ms_szGetoutputStatusOverride = a_szValue;
                }
            }

            if (a_szEvent == "disconnected")
            {
                szData = Oslib.XmlTaskBegin() +
                            "\t<reportstatus>\n" +
                            "\t\t<status>success</status>\n" +
                            "\t</reportstatus>\n" +
                            "\t<reporteventlist>\n" +
                            "\t\t<eventitem>\n" +
                            "\t\t\t<event>disconnected</event>\n" +
                            "\t\t</eventitem>\n" +
                            "\t</reporteventlist>\n" +
                            Oslib.XmlTaskEnd();
            }

            if (string.IsNullOrEmpty(szData))
            {
                return;
            }

            lock (m_lszEvents)
            {
                if (a_szEvent == "imageavailable")
                {
                    // ensure that "imageavailable" is only queued once
                    int i;
                    // The check scans the queued documents for the imageavailable event tag, so a
                    // second one stays out until the first has been popped.
                    for (i = 0; i < m_lszEvents.Count; i++)
                    {
                        if (m_lszEvents[i].Contains("<event>imageavailable</event>"))
                        {
                            blListItemSend = false;
                            break;
                        }
                    }
                }

                if (blListItemSend)
                {
                    m_lszEvents.Add(szData);
                }
            }

            if (blListItemSend)
            {
                // ?. is used because the driver DLL event exists only once interfaceopen or a
                // reply with an event name has opened it.
                m_eventDriverDll?.Set();
            }
        }

        /// <summary>
        /// RemoteEntryInit sets this to true on uiend and to false on uibegin, so it shows whether
        /// the last UI ended through a uiend task.
        /// </summary>
        public bool IsButtonlessUiend()
        {
            return m_blIsButtonlessUiEnd;
        }

        /// <summary>
        /// Builds a scanbegin that asks for end-of-sheet reporting and sends it through DriverEntry
        /// with lexexe error reset on, so a new scan starts with no recorded error.
        /// </summary>
        public string ScanBegin(in bool a_blUseDrvletCalls = false)
        {
            string szTask;

            szTask = Oslib.XmlTaskBegin() +
                     "\t<scanbegin>\n" +
                     "\t\t<useendofsheet>true</useendofsheet>\n" +
                     "\t</scanbegin>\n" +
                     Oslib.XmlTaskEnd();

            return DriverEntry(szTask, a_blUseDrvletCalls, true);
        }

        /// <summary>
        /// Shows the driver's own UI over ours. It sets a wait cursor, builds a uibegin for the
        /// current m_szUimode with the app handle, inserts the settings block and sends it straight
        /// to the driver without local handling. The previous cursor is restored here only on
        /// failure; on success it stays saved until DriverUiClose.
        /// </summary>
        public string DriverUiShow(in nint? a_intptrAppHandle = null)
        {
            string szTask;
            string szReply;
            string szTemp;

            if (m_baseform != null)
            {
                m_cursorPrevious = m_baseform.Cursor;
                m_baseform.Cursor = Cursors.WaitCursor;
            }

            szTask = AppDriverInterface.TaskUibegin(m_szUimode, true, a_intptrAppHandle);

            szTemp =
                "<lexexesetupbegin>\n" +
                "\t<settingsconfig>" +
                m_settingsConfig?.GetXml() +
                "</settingsconfig>\n" +
                "\t<settingsdriverext>" +
                m_settingsDriverext?.GetXml() +
                "</settingsdriverext>\n" +
                "</lexexesetupbegin>\n";

            szTask = Oslib.XmlInsertAfterOpenTag(szTask, "uibegin", szTemp, false);

            szReply = DriverEntry(szTask, false);
            SetUiState(Driverext.UiState.DrvletAndDriverUi);

            if (!Oslib.XmlIsStatusSuccess(szReply))
            {
                if (m_baseform != null)
                {
                    m_baseform.Cursor = m_cursorPrevious;
                }
            }

            return szReply;
        }

        /// <summary>
        /// Closes the driver UI with a uiend task. When no UI is up it only restores the cursor and
        /// reports success. The reply's settings are saved through CfgSetIniFromTaskReply.
        /// m_uistate is not changed here; PostDriverEntryLocal changes it when the uiend reply
        /// reports success.
        /// </summary>
        public string DriverUiClose(in bool a_blResetCursor = true)
        {
            string szTask, szReply;

            if (GetUiState() == Driverext.UiState.NoUi)
            {
                // nothing to close
                if (a_blResetCursor)
                {
                    if (m_cursorPrevious != null && m_baseform != null)
                    {
                        m_baseform.Cursor = m_cursorPrevious;
                    }
                }

                m_cursorPrevious = null;
                
                return Oslib.XmlTaskGenerateReportStatus("success");
            }

            szTask = AppDriverInterface.TaskUiend();
            szReply = DriverEntry(szTask, false, false);

            Oslib.CfgSetIniFromTaskReply("uiend", szReply);

            if (a_blResetCursor)
            {
                if (m_cursorPrevious != null && m_baseform != null)
                {
                    m_baseform.Cursor = m_cursorPrevious;
                }
            }

            m_cursorPrevious = null;

            return szReply;
        }

        /// <summary>
        /// Starts scanning from our UI. If no scanbegin is pending, a new one is built and stored,
        /// and the UI stays up. If PreDriverEntryLocalScanbegin stored one, the driver UI and the
        /// form are closed first. Either way the stored task then goes through DriverEntry with
        /// drvlet calls, where PreDriverEntryLocalScanbegin sees the pending task, skips the UI
        /// swap and clears it.
        /// </summary>
        public void UiEndScan(Form a_form)
        {
            string szTask, szReply;

            if (string.IsNullOrEmpty(m_szScanbeginForUi))
            {
                // we get here if TWAIN hit the ui for scanning
                Oslib.LogDebug("TWAIN told us to show ui for scanning, leave the ui up, but start scanning");

                szTask = AppDriverInterface.TaskScanbegin();

                // No push delegate is given here, so the imageavailable threads do not queue
                // events for this scan.
                SetScanBeginAfterUi(szTask);
            }
            else
            {
                // we get here if the driver hit the ui for scanning (based on settings)
                Oslib.LogDebug("drvlet showed ui for scanning (based on settings), close so we can scan");

                DriverUiClose(true);
                a_form.DialogResult = DialogResult.OK;
                a_form.Close();
                a_form.Visible = false;
            }

            szReply = DriverEntry(m_szScanbeginForUi, true);
            if (!Oslib.XmlIsStatusSuccess(szReply))
            {
                Oslib.LogDebug("DriverEntry failed. but we should have issued imageavailable");
            }

            // Cleared here too, in case DriverEntry returned before PreDriverEntryLocalScanbegin
            // cleared it.
            m_szScanbeginForUi = "";
        }

        /// <summary>
        /// Null means the task's appinfo did not say whether our window should be parented to the
        /// app window.
        /// </summary>
        public static bool? MakeParent
        {
            get
            {
                return ms_blMakeParent;
            }
            set
            {
                ms_blMakeParent = value;
            }
        }

        //---------------------------------------------------------
        // Internal - Private
        //---------------------------------------------------------
        private ExitCode Init(Driverext a_driverext,
                               string[] a_aszArgs,
                               Settings a_settingsConfig,
                               Settings a_settingsDriverext)
        {
            // Sets up everything Run needs: shared state, socket addresses from the identity
            // argument, Oslib, language, legacy scanner config, settings and the default lexexe
            // reply modifiers, then the derived Initialize. Any failure returns a specific exit
            // code, and Oslib.Interfaceclose is called only when the derived Initialize fails.
            string szIdentity = "";

            ms_driverext = a_driverext;
            m_settingsConfig = a_settingsConfig;
            m_settingsDriverext = a_settingsDriverext;

            // Lets the ShowCoreError override take part in core error message boxes.
            MessageBoxExit.Register(ShowCoreError);

            // Get the entry assembly
            System.Reflection.Assembly asmList = System.Reflection.Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null when the process has no managed entry point;
            // Oslib.Initialize needs the assembly.
            if (asmList == null)
            {
                // bizarre, unlikely
                return ExitCode.Unexpected;
            }

            // The running flag is set before the process thread is created. That thread is only
            // started in Run, after the driver entry is loaded.
            m_blIsRunning = true;
            m_autoreseteventInput = new AutoResetEvent(false);
            m_lszInput = new List<string> { };
            m_threadProcess = new Thread(ProcessThread);
            m_lszEvents = new List<string> { };

            m_objectDriverDllTaskIdLock = new object();

            m_blInterfaceopenSeen = false;

            m_blConfigModeStack = false;

            // remote ui
            m_uistate = UiState.NoUi;
            m_objectLockUiState = new object();

            m_szScanbeginCommand = "";

            {
                ISettingType st;

                // used to override the profile id (vs always applying profile)
                st = m_settingsConfig?.Find("profileid");
                if (st != null)
                {
                    // The as-cast gives null for a setting of another type, so a wrongly typed
                    // profileid is treated as if it were absent.
                    SettingTypeString sts = st as SettingTypeString;
                    if (sts != null)
                    {
                        m_settingtypestringProfileId = sts;
                    }
                    else
                    {
                        m_settingtypestringProfileId = null;
                    }
                }
                else
                {
                    m_settingtypestringProfileId = null;
                }

                // used to override the profile app-changes setting (vs always applying profile)
                st = m_settingsConfig?.Find("profileappchanges");
                if (st != null)
                {
                    SettingTypeBool sts = st as SettingTypeBool;
                    if (sts != null)
                    {
                        m_settingtypestringProfileAppChanges = sts;
                    }
                    else
                    {
                        m_settingtypestringProfileAppChanges = null;
                    }
                }
                else
                {
                    m_settingtypestringProfileAppChanges = null;
                }
            }

            // Parse arguments. Supported arguments:
            ExitCode exitcode;
            foreach (string szArg in a_aszArgs)
            {
                // Splitting with a count of 2 keeps any later '=' in the value. Example:
                // "--identityb64=QUJD==" gives key "--identityb64" and value "QUJD==". Unknown
                // keys are ignored.
                var splah = szArg.Split(new[] { '=' }, 2);
                switch (splah[0])
                {
                    case "--identity":
                        // Braces are turned into angle brackets so the XML identity can be passed
                        // on a command line. Example: "{identity}{addr}h{/addr}" becomes
                        // "<identity><addr>h</addr>".
                        szIdentity = splah[1].Replace('{', '<').Replace('}', '>');
                        break;
                    case "--identityb64":
                        byte[] data = Convert.FromBase64String(splah[1]);
                        szIdentity = Encoding.UTF8.GetString(data);
                        break;
                }
            }

            // Without an <identity> element the socket fields stay unset, and Run or RemoteRun
            // then stop with MissingArgument.
            if (szIdentity.Contains("<identity>"))
            {
                m_szSocketAddr = Oslib.XmlGetContent(szIdentity, "addr");
                m_szSocketPort = Oslib.XmlGetContent(szIdentity, "port");
                m_szSocketPortRead = Oslib.XmlGetContent(szIdentity, "portread");
                m_szSocketPortWrite = Oslib.XmlGetContent(szIdentity, "portwrite");
            }

            if (!Oslib.Initialize(a_driverext,
                                   asmList,
                                   Oslib.DrvletType.driverext))
            {
                return ExitCode.OslibFailed;
            }
            // Pairs with the Oslib.Interfaceclose calls at the end of Run and RemoteRun and in the
            // Initialize failure path below.
            if (!Oslib.XmlIsStatusSuccess(Oslib.Interfaceopen("")))
            {
                return ExitCode.OslibFailed;
            }

            // required to be first setting code for MessageBox
            // set language selection
            CfgmgrDataLanguage.SetUiLanguage(false);
            FormResources.MessageBoxCaption = FormResources.String("Title", Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle));

            // legacy
            if (!string.IsNullOrEmpty(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey)))
            {
                // Used only when a config key is configured. Each step (open, load scanner by
                // model folder, get scanner config) runs only if the one before succeeded, and the
                // config text is stored only if the last step succeeded.
                CfgmgrData cfgmgrdata = new CfgmgrData();
                string szStatus;

                szStatus = cfgmgrdata.Open("");
                if (Oslib.XmlIsStatusSuccess(szStatus))
                {
                    szStatus = cfgmgrdata.LoadScanner(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir));
                    if (Oslib.XmlIsStatusSuccess(szStatus))
                    {
                        szStatus = cfgmgrdata.GetScannerConfig(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey), true);
                    }

                    if (Oslib.XmlIsStatusSuccess(szStatus))
                    {
                        string szConfig = Oslib.XmlGetContent(szStatus, "config");

                        Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.cfgmgrdata, szConfig);

                        Oslib.DrvletType drvletType = Oslib.DrvletType.none;
                        Oslib.CfgUpdateCfgmgrdataSettings(szConfig, drvletType);
                    }

                    cfgmgrdata.Close();
                }
            }

            // Clears the UI info and any pending scanbegin before the first task.
            SetUiState();
            SetScanBeginAfterUi("");

            // In config mode the settings start from defaults (empty XML) and the stack flag is
            // read; otherwise they load from the stored drvlet settings.
            if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
            {
                if (m_settingsConfig != null)
                {
                    m_settingsConfig.InitializeFromXml("", true);
                }
                m_blConfigModeStack = (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmodestack) == "true");
            }
            else
            {
                if (m_settingsConfig != null)
                {
                    m_settingsConfig.InitializeFromXml(Oslib.CfgGetDrvletSettings(Oslib.DrvletType.none), true);
                }
            }

            // default driver functionality
            {
                // These default modifiers record and report lexexe errors for the ADF and flatbed
                // sides. The derived Initialize runs afterwards, so it can replace them.
                Driverext.RegisterPostDrvletLexexeReplyModifier(Driverext.LexexePostDrvletReplyAdf, true);
                Driverext.RegisterPostDrvletLexexeReplyModifier(Driverext.LexexePostDrvletReplyFlatbed, false);
            }

            // driver specific initialization
            exitcode = Initialize(a_aszArgs);
            if (exitcode != ExitCode.NoError)
            {
                Oslib.LogError("drvlet did not initialize");
                // Undoes the Oslib.Interfaceopen done above before the failure is returned.
                Oslib.Interfaceclose();
                return exitcode;
            }

            return ExitCode.NoError;
        }

        /// <summary>
        /// Picks the IDriverext for this process. Config mode without the stack flag hands the
        /// whole session to RemoteRun. Otherwise this thread reads tasks from the read port and
        /// queues them, ProcessThread answers them on the write port, and this method waits for
        /// ProcessThread to finish before closing down.
        /// </summary>
        private ExitCode Run()
        {
            bool blException = false;
            string szStatus;
            string szTask;
            string szTaskAccum = "";

            if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
            {
                if(m_blConfigModeStack == false)
                {
                    m_idriverext = new DriverextNormal();    
                    return RemoteRun(this);
                }
                else
                {
                    m_idriverext = new DriverextStack();
                }
            }
            else
            {
                m_idriverext = new DriverextNormal();
            }

            // Caller socket setup
            if (string.IsNullOrEmpty(m_szSocketAddr) || string.IsNullOrEmpty(m_szSocketPortRead))
            {
                Oslib.LogError("programmer error - addr or port not set");
                return ExitCode.MissingArgument;
            }
            m_socketReadFromCaller = new OslibSocket();
            szStatus = m_socketReadFromCaller.Connect(m_szSocketAddr, m_szSocketPortRead, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp), "drvletread");
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                Oslib.LogError("Connect failed..." + m_szSocketPortRead);
                return ExitCode.SocketConnectFailed;
            }

            // Driver dll open
            if (m_idriverext == null || !m_idriverext.LoadDriverEntry(out m_delegatedriverentry))
            {
                // LoadDriverEntry supplies the native entry delegate that DriverEntry calls.
                return ExitCode.Unexpected;
            }

            // Driver dll task thread
            if (m_threadProcess == null)
            {
                Oslib.LogError("programmer error - thread not set");
                return ExitCode.Unexpected;
            }
            if (m_autoreseteventInput == null)
            {
                Oslib.LogError("programmer error - reset event not set");
                return ExitCode.Unexpected;
            }
            m_blProcessReady = false;
            m_threadProcess.Start();
            // The loop spins until ProcessThread has connected the write socket (or has ended), so
            // tasks are only queued once replies can be written.
            while (m_blProcessReady == false && m_threadProcess.IsAlive)
            {
                // Sleep(0) yields the rest of the time slice while waiting.
                Thread.Sleep(0);
            }
            // If ProcessThread ended without setting the ready flag (a missing port or a failed
            // write connect), the read socket is closed and the run fails.
            if (m_blProcessReady == false)
            {
                Oslib.LogError("process thread did not start");
                m_socketReadFromCaller.Close();
                return ExitCode.Unexpected;
            }

            while (m_blIsRunning)
            {
                try
                {
                    szStatus = m_socketReadFromCaller.ReadTask(out szTask);
                    if (!Oslib.XmlIsStatusSuccess(szStatus))
                    {
                        m_blIsRunning = false;
                        // Setting the event wakes ProcessThread so it sees the cleared flag and
                        // leaves its loop.
                        m_autoreseteventInput.Set();
                        Oslib.LogError("ReadTask failed..." + szStatus);
                        continue;
                    }
                    if (string.IsNullOrEmpty(szTask))
                    {
                        continue;
                    }

                    // Same framing as in RemoteRun, written as a do-while that repeats while the
                    // leftover still holds a complete task.
                    do
                    {
                        szTask = szTaskAccum + szTask;
                        int iEnd = szTask.IndexOf(Oslib.XmlTaskEnd());
                        if (iEnd < 0)
                        {
                            szTaskAccum = szTask;
                            break;
                        }

                        if (iEnd + Oslib.XmlTaskEnd().Length + 1 >= szTask.Length)
                        {
                            szTaskAccum = "";
                        }
                        else
                        {
                            szTaskAccum = szTask.Substring(iEnd + Oslib.XmlTaskEnd().Length).TrimStart(new char[] { '\n' });
                            szTask = szTask.Remove(iEnd + Oslib.XmlTaskEnd().Length);
                        }

                        string szCommand = Oslib.XmlTaskGetCommand(szTask);
                        // continue in a do-while goes to the loop condition, so other complete
                        // tasks in the leftover are still handled after a redirected reply. szTask
                        // is cleared so that the next round uses only the leftover.
                        if (szCommand == "stackredirect" && Oslib.XmlGetContent(szTask, "type") == "driverentry")
                        {
                            // The reply to a driver call goes straight to the stack: the process
                            // thread is the one waiting for it in DriverextStack.DriverEntry.
                            m_idriverext.GetTask(ref szTask, out _);
                            szTask = "";
                            continue;
                        }
                        // The driver ext interface is closed and process monitoring stopped on
                        // this thread, before the close task is queued for ProcessThread.
                        if (szCommand == "interfaceclose")
                        {
                            m_idriverext.Interfaceclose();
                            Oslib.StopProcessMonitorThread();
                        }

                        lock (m_lszInput)
                        {
                            // The lock is shared with ProcessThread, which removes tasks from the
                            // front, so tasks are handled in arrival order.
                            m_lszInput.Add(szTask);
                        }

                        // An AutoResetEvent folds several Set calls into one wake-up, which is why
                        // ProcessThread empties the whole queue each time it wakes.
                        m_autoreseteventInput.Set();

                        // interfaceclose is then delayed (so client finishes) here relative to signaling
                        // the process thread (which close the driver dll while the client's readtask
                        // call is still alive)
                        // tasks (within one receive) are handled as though they were one at a time,
                        //   i.e., each with its own begin/reply/end as opposed to making a list
                        //   the other thing to note is the reply will be a reply to the first task in the
                        //   list received over this socket, which in most cases this will be
                        //   interfaceclose
                        if (szCommand == "interfaceclose")
                        {
                            // Waits up to 2000 ms in 50 ms steps (at most 40 sleeps) for
                            // ProcessThread to clear the running flag after writing the
                            // interfaceclose reply, then stops reading in any case.
                            for (int i = 0; i < 2000; i += 50)
                            {
                                if (m_blIsRunning == false)
                                {
                                    break;
                                }
                                Thread.Sleep(50);
                            }
                            m_blIsRunning = false;
                            break;
                        }

                        szTask = "";
                    } 
                    while (szTaskAccum.Contains(Oslib.XmlTaskEnd()));
                }
                catch
                {
                    // After an exception, blException skips FreeDriverEntry and
                    // Oslib.Interfaceclose below.
                    m_blIsRunning = false;
                    blException = true;
                    break;
                }
            }

            m_socketReadFromCaller.Close();

            if (m_eventDriverDll != null)
            {
                m_eventDriverDll.Close();
                m_eventDriverDll = null;
            }

            // ProcessThread may be blocked in WaitOne; this wake-up lets it see the cleared flag,
            // so the Join below can return.
            m_autoreseteventInput.Set();
            if (m_threadProcess != null)
            {
                m_threadProcess.Join();
                m_threadProcess = null;
            }
            if (!blException)
            {
                m_idriverext?.FreeDriverEntry();
            }

            if (!blException)
            {
                Oslib.Interfaceclose();
            }

            GC.Collect();

            return ExitCode.NoError;
        }

        /// <summary>
        /// The Cleanup override can replace the exit code before Oslib.Exit receives it.
        /// </summary>
        private void Exit(ExitCode a_exitcode)
        {
            a_exitcode = Cleanup(a_exitcode);
            Oslib.Exit((int)a_exitcode);
        }

        /// <summary>
        /// The UI state is read and written under m_objectLockUiState because the UI thread,
        /// ProcessThread and UI callbacks all reach it.
        /// </summary>
        private UiState GetUiState()
        {
            UiState uistate;
            lock (m_objectLockUiState)
            {
                uistate = m_uistate;
            }
            return uistate;
        }
        private void SetUiState(in UiState a_uistate)
        {
            lock (m_objectLockUiState)
            {
                m_uistate = a_uistate;
            }
        }
        /// <summary>
        /// Removes the oldest queued event, or only looks at it when the flag is false. An empty
        /// queue returns "".
        /// </summary>
        private string DrvletEventListPop(in bool a_blRemoveFirstEvent = true)
        {
            string szData = "";
            lock (m_lszEvents)
            {
                if(m_lszEvents.Count > 0)
                {
                    szData = m_lszEvents[0];
                    if(a_blRemoveFirstEvent)
                    {
                        m_lszEvents.RemoveAt(0);
                    }
                }
            }
            return szData;
        }
        private void SetDriverDllEvent()
        {
            if(m_eventDriverDll != null)
            {
                m_eventDriverDll.Set();
            }
        }

        /// <summary>
        /// ProcessThread also disposes m_autoreseteventScanbegin after each scan; the ?. here
        /// covers the case where no scan ever ran.
        /// </summary>
        protected virtual void Dispose(bool a_blDisposing)
        {
            m_autoreseteventInput?.Dispose();
            m_autoreseteventInput = null;
            
            m_appdriverinterface?.Dispose();
            m_appdriverinterface = null;

            m_autoreseteventScanbegin?.Dispose();
            m_autoreseteventScanbegin = null;
        }

        /// <summary>
        /// Handed to the IDriverext on interfaceopen as its write delegate. It returns a fail
        /// report until ProcessThread has connected the write socket.
        /// </summary>
        private string SocketWriteToCaller(string a_szData)
        {
            if (m_socketWriteToCaller == null)
            {
                Oslib.LogError("WriteToCaller not set");
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }
            return m_socketWriteToCaller.Write(a_szData);
        }

        /// <summary>
        /// Local stage before the driver, in three steps. First, command-specific handling may
        /// answer, rewrite the task (scanbegin to uibegin, scanend to uiend) or just update state.
        /// Second, the derived PreDriverEntry hook may answer, and statuses it reports as failures
        /// become a canceling success. Third, scanbegin, uibegin and uiend get local pre handlers.
        /// Returning the sentinel lets DriverEntry call the driver.
        /// </summary>
        private string PreDriverEntryLocal(string a_szCommand,
                                            ref string a_szTask)
        {
            string szData, szCommand;
            
            if (m_idriverext == null)
            {
                Oslib.LogError("m_idriverext is not set");
                return Oslib.XmlTaskGenerateReportStatus("fail");
            }

            // szCommand keeps the original command so a rewrite can be detected after the switch.
            szCommand = (a_szCommand ?? "");
            switch (a_szCommand)
            {
                case "interfaceopen":
                {
                    IDriverext.DelegateWriteToCaller del = SocketWriteToCaller;

                    // ms_delegate is passed by reference so the IDriverext works on the shared
                    // static hook table.
                    m_idriverext.Interfaceopen(ref a_szTask, ref Driverext.ms_delegate, del);
                    break;
                }

                case "sessionbegin":
                {
                    // apply the configured profile id to the profile item
                    if (m_settingtypestringProfileId != null)
                    {
                        // Only the value element inside the task's profileitem is replaced with
                        // the configured id; the whole old item text is then swapped for the new
                        // one by string replacement.
                        string szProfileItem = Oslib.XmlGetContent(a_szTask, "profileitem", "", false);
                        if (!string.IsNullOrEmpty(szProfileItem))
                        {
                            string szProfileItemNew = Oslib.XmlReplaceContent(szProfileItem, "value", m_settingtypestringProfileId.Value, true);
                            a_szTask = a_szTask.Replace(szProfileItem, szProfileItemNew);
                        }
                    }
                    break;
                }

                case "get":
                {
                    if (Oslib.XmlTaskIsEventList(a_szTask))
                    {
                        // When an event is popped, the driver DLL event is set as well, and the
                        // event document becomes the reply.
                        szData = DrvletEventListPop(true);
                        if (!string.IsNullOrEmpty(szData))
                        {
                            SetDriverDllEvent();
                            return szData;
                        }
                    }
                    return Driverext.PreDriverEntryProcessTask();
                }

                case "getoutput":
                {
                    // While an override is set, getoutput never reaches the driver. "cancel"
                    // becomes endofoutput so the caller stops asking for images, and any other
                    // value is used as the status itself, with status info "drvletui".
                    if (!string.IsNullOrEmpty(Driverext.ms_szGetoutputStatusOverride))
                    {
                        Oslib.LogDebug("guiaction>>> *** drvlet ui canceled by user after scan button was pressed");
                        if (Driverext.ms_szGetoutputStatusOverride == "cancel")
                        {
                            return Oslib.XmlTaskGenerateReportStatus("endofoutput", "drvletui");
                        }
                        return Oslib.XmlTaskGenerateReportStatus(Driverext.ms_szGetoutputStatusOverride, "drvletui");
                    }

                    break;
                }

                case "scanbegin":
                {
                    PreDriverEntryLocalScanbegin(ref a_szTask, ref a_szCommand);
                    break;
                }

                case "scanend":
                {
                    // A scanend while a scanbegin is pending means the user canceled the UI that
                    // replaced the scan, so the task becomes a uiend with the same id. Example: id
                    // "7" keeps 7, and an id that is not a number becomes 0.
                    if (string.IsNullOrEmpty(m_szScanbeginForUi))
                    {
                        Oslib.LogDebug("guiaction>>> *** scanend");
                    }
                    else
                    {
                        Oslib.LogDebug("guiaction>>> *** scanend --> uipath (cancel button pressed)");

                        if(!int.TryParse(Oslib.XmlTaskGetAttributeId(a_szTask), out int iId))
                        {
                            iId = 0;
                        }

                        a_szCommand = "uiend";
                        a_szTask = AppDriverInterface.TaskUiend();
                        a_szTask = Oslib.XmlTaskUpdateAttributes(a_szTask, iId, false);
                    }

                    // After any scanend the UI info and the pending scanbegin are cleared.
                    SetUiState();

                    SetScanBeginAfterUi("");
                    break;
                }

                case "uibegin":
                {
                    Oslib.LogDebug("guiaction>>> *** uibegin");

                    MessageBoxExit.FileClear();

                    IntPtr intptrAppHwnd;
                    Rectangle rectangleApp;
                    string szAppMonitor;
                    bool? blMakeParent;
                    Driverext.ParseAppInfo(
                        a_szTask,
                        out intptrAppHwnd,
                        out rectangleApp,
                        out szAppMonitor,
                        out blMakeParent);

                    szData = Oslib.XmlGetContent(a_szTask, "uibegin", "");
                    string szUimode = Oslib.XmlGetContent(szData, "uimode");

                    // A uimode that starts with "scan" selects DriverScan; any other value,
                    // including "", selects DriverSetup.
                    if (szUimode.StartsWith("scan"))
                    {
                        SetUiState(Core.UiModes.DriverScan, szUimode, intptrAppHwnd, blMakeParent);
                    }
                    else
                    {
                        SetUiState(Core.UiModes.DriverSetup, szUimode, intptrAppHwnd, blMakeParent);
                    }

                    break;
                }

                case "uiend":
                {
                    Oslib.LogDebug("guiaction>>> *** uiend");
                    break;
                }
            }

            // When the command was rewritten, the performance record is restarted for the new
            // task.
            if(szCommand != a_szCommand)
            {
                OslibLogPerf.Log("--- command has been changed, so ignore previous begin for: " + szCommand);
                ms_logperf.PreTask(a_szTask);
            }


            string szPreDriverEntryReply;
            // A true return means the derived hook supplies the reply. Any status other than
            // success, noimageready or endofoutput becomes success with "canceling", and a thread
            // queues an imageavailable "cancel" after 500 ms; that thread only queues if a push
            // delegate is set, which happens when a scanbegin was swapped for our UI.
            if (PreDriverEntry(ref a_szTask, out szPreDriverEntryReply))
            {
                string szXmlStatus = Oslib.XmlGetStatus(szPreDriverEntryReply);
                if( szXmlStatus != "success"
                 && szXmlStatus != "noimageready"
                 && szXmlStatus != "endofoutput")
                {
                    ThreadStart del = ImageavailableThreadCancel;
                    new Thread(del).Start();

                    szPreDriverEntryReply = Oslib.XmlTaskGenerateReportStatus("success", "canceling");
                    // scan thread will throw error and cancel dialog.
                }
                return szPreDriverEntryReply;
            }

            switch (a_szCommand)
            {
                case "scanbegin":
                {
                    bool blOkToScan;
                    // A failed validation or profile step is turned into a canceling success in
                    // the same way as a failed hook above.
                    szData = ScanbeginPre(ref a_szTask, out blOkToScan);
                    if (!Oslib.XmlIsStatusSuccess(szData))
                    {
                        ThreadStart del = ImageavailableThreadCancel;
                        new Thread(del).Start();

                        szData = Oslib.XmlTaskGenerateReportStatus("success", "canceling");
                        // scan thread will throw error and cancel dialog.
                    }
                    return szData;
                }

                case "uibegin":
                {
                    // A uibegin, whether sent by the caller or swapped in for a scanbegin, is
                    // answered by our form without calling the driver.
                    return UibeginPre();
                }

                case "uiend":
                {
                    return UiendPre();
                }
            }

            return Driverext.PreDriverEntryProcessTask();
        }

        /// <summary>
        /// Decides whether a scanbegin should show our UI first. That is checked only if the
        /// environment variable tested here is not "true", the process is not in config mode, the
        /// scanner is not already in UI state, and no scanbegin is pending. Then our UI is shown
        /// when the settings ask for it or fail validation. In that case the scanbegin is stored
        /// for later, the push delegate is set and the task becomes a scan-mode uibegin with the
        /// same id and the original appinfo.
        /// </summary>
        private void PreDriverEntryLocalScanbegin(ref string a_szTask, ref string a_szCommand)
        {
            MessageBoxExit.FileClear();

            IntPtr intptrAppHwnd;
            Rectangle rectangleApp;
            string szAppMonitor;
            bool? blMakeParent;
            Driverext.ParseAppInfo(
                a_szTask,
                out intptrAppHwnd,
                out rectangleApp,
                out szAppMonitor,
                out blMakeParent);

            if ((Environment.GetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI") ?? "") != "true")
            {
                if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) != "true")
                {
                    if (m_appdriverinterface == null || m_appdriverinterface.GetScannerState() != AppDriverInterface.ScannerState.UI)
                    {
                        if (string.IsNullOrEmpty(m_szScanbeginForUi))
                        {
                            bool blShowUi = false;
                            if(m_settingsConfig?.IsShowSettings ?? false)
                            {
                                Oslib.LogDebug("show ui - settings said to");
                                blShowUi = true;
                            } 
                            else if (m_settingsConfig != null && !m_settingsConfig.Validate(true, false, out string szOut))
                            {
                                Oslib.LogDebug("show ui - settings invalid");
                                blShowUi = true;
                            }

                            if (blShowUi)
                            {
                                Oslib.LogDebug("guiaction>>> *** scanbegin --> uibegin");

                                if (!int.TryParse(Oslib.XmlTaskGetAttributeId(a_szTask), out int iId))
                                {
                                    iId = 0;
                                }

                                string szAppinfo = Oslib.XmlGetContent(a_szTask, "appinfo");

                                SetScanBeginAfterUi(a_szTask, DrvletEventListPush);

                                {
                                    string szUimode = "scan";
                                    SetUiState(Core.UiModes.DriverScan, szUimode, intptrAppHwnd, blMakeParent);
                                }

                                // swap the scanbegin for a uibegin
                                a_szCommand = "uibegin";
                                a_szTask = AppDriverInterface.TaskUibegin("scan", true, null);
                                a_szTask = Oslib.XmlTaskUpdateAttributes(a_szTask, iId, false);

                                if (!string.IsNullOrEmpty(szAppinfo))
                                {
                                    a_szTask = Oslib.XmlInsertAfterOpenTag(a_szTask, a_szCommand, szAppinfo, false);
                                }
                            }

                            // Returns without clearing the pending task, whether or not the UI was
                            // shown. The clearing below is reached only when an outer check
                            // failed, for example the second pass from UiEndScan with a scanbegin
                            // already pending.
                            return;
                        }
                    }
                }
            }

            // the user clicked scan in our ui
            Oslib.LogDebug("guiaction>>> *** scan button pressed");
            
            m_szScanbeginForUi = "";
        }

        /// <summary>
        /// Called with no arguments, this overload resets the UI mode to Unknown, the mode string
        /// to "", MakeParent to null and the app handle to zero.
        /// </summary>
        private void SetUiState(in Core.UiModes a_uimode = Core.UiModes.Unknown,
                                 in string a_szUimode = "",
                                 in IntPtr? a_intptrApp = null,
                                 in bool? a_blMakeParent = null)
        {
            Driverext.UiMode = a_uimode;
            m_szUimode = a_szUimode;
            Driverext.MakeParent = a_blMakeParent;
            Driverext.IntptrApp = a_intptrApp == null ? IntPtr.Zero : (IntPtr)a_intptrApp;
        }

        /// <summary>
        /// The static push delegate is what the imageavailable threads check before queuing, so
        /// clearing the pending scanbegin also stops them from queuing events.
        /// </summary>
        private void SetScanBeginAfterUi(in string a_szScanbeginTask = "", 
                                          in Oslib.DelegateDrvletEventListPush a_delegatedrvleteventlistpush = null)
        {
            m_szScanbeginForUi = (a_szScanbeginTask ?? "");
            Driverext.ms_delegatedrvleteventlistpush = a_delegatedrvleteventlistpush;
        }

        /// <summary>
        /// Reads the window handle, rectangle, monitor and makeparent flag from the task's appinfo,
        /// and leaves every output at its default when appinfo is missing or empty.
        /// </summary>
        private static void ParseAppInfo(in string a_szTask,
                                         out IntPtr a_intptrAppHwnd,
                                         out Rectangle a_rectangleApp,
                                         out string a_szAppMonitor,
                                         out bool? a_blMakeParent)
        {
            string szAppInfo;

            a_intptrAppHwnd = IntPtr.Zero;
            a_szAppMonitor = "";
            a_rectangleApp = new Rectangle();
            a_blMakeParent = null;

            szAppInfo = Oslib.XmlGetContent(a_szTask, "appinfo", "");
            if (string.IsNullOrEmpty(szAppInfo))
            {
                return;
            }

            // The handle is hex with an optional "0x" prefix. Example: "0x1A2B" becomes "1A2B",
            // which is 6699; a missing element gives "0", which is 0. A value that is not hex
            // makes Convert.ToUInt64 throw.
            string szAppHwnd = Oslib.XmlGetContent(szAppInfo, "hwndptr", "0").Replace("0x", "");
            if (!string.IsNullOrEmpty(szAppHwnd))
            {
                a_intptrAppHwnd = (IntPtr)Convert.ToUInt64(szAppHwnd, 16);
            }
            // A value that does not parse leaves that rectangle field at 0.
            if (int.TryParse(Oslib.XmlGetContent(szAppInfo, "x", "0"), out int iTemp))
            {
                a_rectangleApp.X = iTemp;
            }
            if (int.TryParse(Oslib.XmlGetContent(szAppInfo, "y", "0"), out iTemp))
            {
                a_rectangleApp.Y = iTemp;
            }
            if (int.TryParse(Oslib.XmlGetContent(szAppInfo, "width", "0"), out iTemp))
            {
                a_rectangleApp.Width = iTemp;
            }
            if (int.TryParse(Oslib.XmlGetContent(szAppInfo, "height", "0"), out iTemp))
            {
                a_rectangleApp.Height = iTemp;
            }
            a_szAppMonitor = Oslib.XmlGetContent(szAppInfo, "monitor", "0");
            a_blMakeParent = Oslib.XmlGetContentBool(szAppInfo, "makeparent");
        }

        /// <summary>
        /// Tracks the UI state from successful replies. uibegin moves NoUi to Ui and Ui to
        /// DrvletAndDriverUi; uiend moves Ui to NoUi and DrvletAndDriverUi to Ui. Other states are
        /// logged and left unchanged. The caller bookkeeping and hooks below run only with drvlet
        /// calls.
        /// </summary>
        private string PostDriverEntryLocal(in bool a_blUseDrvletCalls,
                                             in string a_szCommand,
                                             in string a_szDriverTask,
                                             string a_szDriverReply)
        {
            if (a_szCommand == "uibegin" && Oslib.XmlIsStatusSuccess(a_szDriverReply))
            {
                switch(GetUiState())
                {
                    case UiState.NoUi:
                        SetUiState(UiState.Ui);
                        break;
                    case UiState.Ui:
                        SetUiState(UiState.DrvletAndDriverUi);
                        break;
                    default:
                    {
                        // we shouldn't be in this case, we're going to leave it unchanged...
                        Oslib.LogError("we shouldn't be seeing this state, we're going to leave it unchanged..." + GetUiState());
                        break;
                    }
                }
            }
            if (a_szCommand == "uiend" && Oslib.XmlIsStatusSuccess(a_szDriverReply))
            {
                switch (GetUiState())
                {
                    case UiState.Ui:
                        SetUiState(UiState.NoUi);
                        break;
                    case UiState.DrvletAndDriverUi:
                        SetUiState(UiState.Ui);
                        break;
                    default:
                    {
                        // we shouldn't be in this case, we're going to leave it unchanged...
                        Oslib.LogError("we shouldn't be seeing this state, we're going to leave it unchanged..." + GetUiState());
                        break;
                    }
                }
            }

            if (a_blUseDrvletCalls)
            {
                string szData;

                // Runs only for the first interfaceopen: it records the caller's name and version
                // and, on success, adds our folder and process id to the reply.
                if (!m_blInterfaceopenSeen)
                {
                    if (Oslib.XmlTaskGetCommand(a_szDriverTask) == "interfaceopen")
                    {
                        // remember who is calling us
                        Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callername, Oslib.XmlGetContent(a_szDriverTask, "callername"));
                        Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callerversion, Oslib.XmlGetContent(a_szDriverTask, "versioncallername"));

                        m_blInterfaceopenSeen = true;

                        // add our folder and process id to the reply
                        if (Oslib.XmlIsStatusSuccess(a_szDriverReply))
                        {
                            // Replace acts on every end marker in the reply, so the block goes
                            // just before the end marker of a normal single-task reply.
                            a_szDriverReply = a_szDriverReply.Replace(Oslib.XmlTaskEnd(),
                                        "\t<reportdrvletext>\n" +
                                        "\t\t<folder><![CDATA[" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.drvletdir) + "]]></folder>\n" +
                                        "\t\t<piddriverext>" + Environment.ProcessId + "</piddriverext>\n" +
                                        "\t</reportdrvletext>\n" +
                                         Oslib.XmlTaskEnd());
                        }
                    }
                }

                if (a_szCommand == "sessionbegin")
                {
                    // A non-empty serial number from the sessionbegin inquiry is stored in the
                    // drvlet config.
                    if (Oslib.XmlReportInquiryString(a_szDriverReply, "serialnumber", out szData))
                    {
                        if (!string.IsNullOrEmpty(szData))
                        {
                            Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.serialnumber, szData);
                        }
                    }
                }

                // The derived PostDriverEntry returns true when it has handled the reply.
                // Otherwise the default handling applies: a disconnected status ends the process
                // unless the caller name is twain or isis, and get replies go through GetPost.
                if (!PostDriverEntry(a_szDriverTask, ref a_szDriverReply))
                {
                    if (Oslib.XmlGetStatus(a_szDriverReply) == "disconnected")
                    {
                        if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callername) != "twain"
                         && Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callername) != "isis")
                        {
                            Oslib.LogError("disconnected, aborting...");
                            Oslib.Exit(0);
                        }
                    }

                    if (Oslib.XmlTaskGetCommand(a_szDriverTask) == "get")
                    {
                        a_szDriverReply = GetPost(a_szDriverTask, a_szDriverReply);        // uibutton
                    }
                }

                Oslib.XmlTaskReplyUpdateAttributes(a_szDriverTask, ref a_szDriverReply);
            }

            return a_szDriverReply;
        }

        /// <summary>
        /// Waits 500 ms, then queues an imageavailable event with an empty value and marks the
        /// drvlet as scanning. The delegate is checked again after the wait because
        /// SetScanBeginAfterUi can clear it in the meantime. The empty value does not set the
        /// getoutput override.
        /// </summary>
        private static void ImageavailableThread()
        {
            Oslib.LogDebug("imageavailable thread: started");

            if (Driverext.ms_delegatedrvleteventlistpush != null)
            {
                Oslib.LogDebug("imageavailable thread: wait before sending");
                Thread.Sleep(500);
                Oslib.LogDebug("imageavailable thread: wait complete");

                if (Driverext.ms_delegatedrvleteventlistpush != null)
                {
                    Oslib.LogDebug("imageavailable thread: sending imageavailable");
                    Driverext.ms_delegatedrvleteventlistpush("imageavailable", "");
                    Oslib.SetDrvletStateScanning();
                }
            }
        }

        /// <summary>
        /// Same as ImageavailableThread but queues the value "cancel", which sets the getoutput
        /// override if none is set yet.
        /// </summary>
        private static void ImageavailableThreadCancel()
        {
            Oslib.LogDebug("imageavailable thread: started");

            if (Driverext.ms_delegatedrvleteventlistpush != null)
            {
                Oslib.LogDebug("imageavailable thread: wait before sending");
                Thread.Sleep(500);
                Oslib.LogDebug("imageavailable thread: wait complete");

                if (Driverext.ms_delegatedrvleteventlistpush != null)
                {
                    Oslib.LogDebug("imageavailable thread: sending imageavailable with cancel");
                    Driverext.ms_delegatedrvleteventlistpush("imageavailable", "cancel");
                    Oslib.SetDrvletStateScanning();
                }
            }
        }

        /// <summary>
        /// Managed entry point given to native code for the ADF side. It passes the ADF hook slots
        /// by reference so the helper can fill in the native entry.
        /// </summary>
        private static IntPtr DrvletDevicemanagerEntryAdf(IntPtr a_intptrTask)
        {
            return Driverext.DrvletDevicemanagerEntryHelper(a_intptrTask,
                                                             "adf",
                                                             ref ms_delegate.DelegatePreDevicemanagerEntryAdf,
                                                             ref ms_delegate.DelegatePostDevicemanagerEntryAdf,
                                                             ref ms_delegate.DelegateDevicemanagerEntryAdfCpp);
        }

        private static IntPtr DrvletDevicemanagerEntryFlatbed(IntPtr a_intptrTask)
        {
            return Driverext.DrvletDevicemanagerEntryHelper(a_intptrTask,
                                                             "flatbed",
                                                             ref ms_delegate.DelegatePreDevicemanagerEntryFlatbed,
                                                             ref ms_delegate.DelegatePostDevicemanagerEntryFlatbed,
                                                             ref ms_delegate.DelegateDevicemanagerEntryFlatbedCpp);
        }

        /// <summary>
        /// The first call, while the native slot is empty, is set-up: the task's devicemanagerentry
        /// element for this device holds the native entry address, which becomes a delegate stored
        /// through the ref into ms_delegate. Later calls run the cancel short-circuit, the pre
        /// hook, the native entry and the post hook. Replies are returned as newly marshaled
        /// pointers, except when no post hook is set.
        /// </summary>
        private static IntPtr DrvletDevicemanagerEntryHelper(IntPtr a_intptrTask,
                                                              string a_szDevice,
                                                              ref IDriverext.DelegatePreDevicemanagerEntry a_delegatepredevicemanagerentryDrvlet,
                                                              ref IDriverext.DelegatePostDevicemanagerEntry a_delegatepostdevicemanagerentryDrvlet,
                                                              ref IDriverext.DelegateDrvletDevicemanagerEntry a_delegatedevicemanagerentryCpp)
        {
            string szTask, szCommand, szReply, szData;
            
            szTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szTask))
            {
                Oslib.LogError("task is null or empty...");
                return Oslib.GetIntPtrFromString(Oslib.XmlTaskGenerateReportStatus("fail"), true);
            }
            szCommand = Oslib.XmlTaskGetCommand(szTask);

            // While the override is "cancel", getoutput answers endofoutput, and the setup
            // commands and scanbegin answer a canceling success without calling the native entry.
            // Scanbegin also reports one output image and starts ImageavailableThread, so the
            // caller receives an imageavailable and its getoutput then ends.
            if (Driverext.ms_szGetoutputStatusOverride == "cancel")
            {
                if (szCommand == "getoutput")
                {
                    return Oslib.GetIntPtrFromString(Oslib.XmlTaskGenerateReportStatus("endofoutput", "canceling"), true);
                }

                if (szCommand == "setupbegin"
                 || szCommand == "setconfig"
                 || szCommand == "createcamera"
                 || szCommand == "windowadd"
                 || szCommand == "setwindoworder"
                 || szCommand == "setupend"
                 || szCommand == "scanbegin")
                {
                    Oslib.LogDebug("had cancel...<" + szCommand + ">");
                    if (szCommand == "scanbegin")
                    {
                        ThreadStart del = Driverext.ImageavailableThread;
                        new Thread(del).Start();

                        return Oslib.GetIntPtrFromString(
                               Oslib.XmlTaskBegin() 
                             + Oslib.XmlTaskGenerateReportStatus("success", "canceling", null, false)
                             + "\t<reportscanbegin>\n" +
                               "\t\t<outputimagecount>1</outputimagecount>\n" +
                               "\t</reportscanbegin>\n" +
                               Oslib.XmlTaskEnd(), true);
                    }

                    return Oslib.GetIntPtrFromString(Oslib.XmlTaskGenerateReportStatus("success", "canceling"), true);
                }
            }

            if (a_delegatedevicemanagerentryCpp == null)
            {
                ulong iPtr = 0;
                szData = Oslib.XmlGetContent(szTask, "devicemanagerentry" + a_szDevice, "");
                if (!string.IsNullOrEmpty(szData))
                {
                    // The address may be hex or decimal. Example: "0x7FF0" is parsed as hex from
                    // "7FF0", "32752" is parsed as decimal, and text that does not parse becomes
                    // 0, which is reported as fail below.
                    if (szData.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!ulong.TryParse(szData.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iPtr))
                        {
                            iPtr = 0;
                        }
                    }
                    else
                    {
                        if (!ulong.TryParse(szData, out iPtr))
                        {
                            iPtr = 0;
                        }
                    }
                }
                if (iPtr == 0)
                {
                    Oslib.LogError("failed to find entry point...<devicemanagerentry" + a_szDevice + ">");
                    return Oslib.GetIntPtrFromString(Oslib.XmlTaskGenerateReportStatus("fail"), true);
                }

                // call address directly
                a_delegatedevicemanagerentryCpp = (IDriverext.DelegateDrvletDevicemanagerEntry)Marshal.GetDelegateForFunctionPointer((IntPtr)iPtr, typeof(IDriverext.DelegateDrvletDevicemanagerEntry));

                return Oslib.GetIntPtrFromString(Oslib.XmlTaskGenerateReportStatus("success"), true);
            }
            else
            {
                IntPtr intptrTask;
                // Without a pre hook, the caller's original pointer goes to the native entry
                // unchanged.
                if (a_delegatepredevicemanagerentryDrvlet == null)
                {
                    intptrTask = a_intptrTask;
                }
                else
                {
                    // A setupbegin starts a new scan setup, so any earlier cancel override is
                    // cleared and the preview flag is set from the task.
                    if (szCommand == "setupbegin")
                    {
                        ms_szGetoutputStatusOverride = "";
                        ms_szGetoutputStatusOriginatorTask = "";
                        ms_szGetoutputStatusOriginatorReply = "";

                        Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.previewscan, szTask.Contains("<previewmode>true</previewmode>") ? "true" : "false");
                    }

                    // Pre 
                    szReply = a_delegatepredevicemanagerentryDrvlet(ref szTask);
                    // The hook accepted the task. If a scanend arrives while an override is set,
                    // an imageavailable is queued after a delay, and the override and preview flag
                    // are then cleared.
                    if (szReply == Driverext.PreDevicemanagerEntryProcessTask() || Oslib.XmlIsStatusSuccess(szReply))
                    {
                        if (szCommand == "scanend")
                        {
                            if (!string.IsNullOrEmpty(ms_szGetoutputStatusOverride))
                            {
                                ThreadStart del = Driverext.ImageavailableThread;
                                new Thread(del).Start();
                            }
                            ms_szGetoutputStatusOverride = "";
                            ms_szGetoutputStatusOriginatorTask = "";
                            ms_szGetoutputStatusOriginatorReply = "";

                            Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.previewscan, "false");
                        }
                    }
                    else
                    {
                        // A rejected setup command becomes a canceling success and sets the
                        // override to "cancel", so the rest of the sequence is short-circuited
                        // above. Example: a rejected setconfig leads to scanbegin reporting one
                        // image plus an imageavailable, and then getoutput answering endofoutput.
                        if (szCommand == "setupbegin"
                         || szCommand == "setconfig"
                         || szCommand == "createcamera"
                         || szCommand == "windowadd"
                         || szCommand == "setwindoworder"
                         || szCommand == "setupend")
                        {
                            Oslib.LogDebug("canceling on...<" + szCommand + ">");

                            ms_szGetoutputStatusOverride = "cancel";
                            ms_szGetoutputStatusOriginatorTask = szTask;
                            ms_szGetoutputStatusOriginatorReply = szReply;

                            Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.previewscan, "false");
                            if (szCommand == "setupend")
                            {
                                Oslib.LogDebug("_got setupend, but expect scanbegin to handle issuing imageavailable_");
                            }

                            szReply = Oslib.XmlTaskGenerateReportStatus("success", "canceling");
                        }
                    }
                    // Any reply other than the sentinel, including a success report from the hook,
                    // is returned without calling the native entry.
                    if (szReply != Driverext.PreDevicemanagerEntryProcessTask())
                    {
                        return Oslib.GetIntPtrFromString(szReply, true);
                    }

                    // A hook may have changed the task, so the current text is marshaled again
                    // rather than reusing the original pointer.
                    intptrTask =  Oslib.GetIntPtrFromString(szTask, false);
                }

                IntPtr intptrReply;
                try
                {
                    // Call
                    intptrReply = a_delegatedevicemanagerentryCpp(intptrTask);
                }
                catch
                {
                    Oslib.LogDebug("devicemanager exception..." + szTask);
                    return Oslib.GetIntPtrFromString(Oslib.XmlTaskGenerateReportStatus("fail"), true);
                }

                // Without a post hook, the native reply pointer is returned as is. With one, its
                // failures on setup commands are turned into a cancel the same way as pre hook
                // failures.
                if (a_delegatepostdevicemanagerentryDrvlet != null)
                {
                    // Post
                    szReply = Oslib.GetStringFromIntptr(ref intptrReply);
                    szReply = a_delegatepostdevicemanagerentryDrvlet(szTask, szReply);
                    if (!Oslib.XmlIsStatusSuccess(szReply))
                    {
                        if (szCommand == "setupbegin"
                         || szCommand == "setconfig"
                         || szCommand == "createcamera"
                         || szCommand == "windowadd"
                         || szCommand == "setwindoworder"
                         || szCommand == "setupend")
                        {
                            Oslib.LogDebug("canceling on...<" + szCommand + ">");

                            ms_szGetoutputStatusOverride = "cancel";
                            ms_szGetoutputStatusOriginatorTask = szTask;
                            ms_szGetoutputStatusOriginatorReply = szReply;

                            Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.previewscan, "false");

                            szReply = Oslib.XmlTaskGenerateReportStatus("success", "canceling");
                        }
                    }
                    intptrReply = Oslib.GetIntPtrFromString(szReply, true);
                }

                return intptrReply;
            }
        }

        /// <summary>
        /// Runs the stored scanbegin through DriverEntry with drvlet calls and error reset, stores
        /// the reply, and signals ProcessThread, which is waiting for it.
        /// </summary>
        private void ScanbeginThread()
        {
            Oslib.LogDebug("scanbegin thread started");
            if (!string.IsNullOrEmpty(m_szScanbeginCommand))
            {
                m_szScanbeginReply = DriverEntry(m_szScanbeginCommand, true, true);
                m_autoreseteventScanbegin?.Set();
            }
        }

        /// <summary>
        /// Worker that answers queued tasks. It connects the write socket, sets the ready flag that
        /// Run waits for, then sleeps until signaled and empties the queue in order. Each task goes
        /// through GetTask (which may consume it), DriverEntry, reply attribute copying, event
        /// setup, SetDrvletState and GetReply, and the reply is then written to the caller. A
        /// failed write, a bad reply or a failed event open ends the loop.
        /// </summary>
        private void ProcessThread()
        {
            string szData, szStatus, szCommand, szReply;

            Thread threadScanbegin = null;

            if (m_idriverext == null)
            {
                Oslib.LogError("programmer error - m_idriverext not set");
                return;
            }

            // Caller socket setup
            if (string.IsNullOrEmpty(m_szSocketAddr) || string.IsNullOrEmpty(m_szSocketPortWrite))
            {
                Oslib.LogError("programmer error - addr or port not set");
                return;
            }
            m_socketWriteToCaller = new OslibSocket();
            szStatus = m_socketWriteToCaller.Connect(m_szSocketAddr, m_szSocketPortWrite, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp), "drvletwrite");
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                Oslib.LogError("Connect failed..." + m_szSocketPortWrite);
                return;
            }

            if (m_autoreseteventInput == null)
            {
                Oslib.LogError("programemr error - port not set");
                return;

            }
            m_blProcessReady = true;
            while (m_blIsRunning)
            {
                try
                {
                    // sleep until signaled
                    m_autoreseteventInput.WaitOne();
                }
                catch
                {
                    m_blIsRunning = false;
                    break;
                }

                while (m_blIsRunning)
                {
                    string szTask;
                    lock (m_lszInput)
                    {
                        if (m_lszInput.Count == 0)
                        {
                            // input queue is empty
                            break;
                        }

                        szTask = m_lszInput[0];
                        m_lszInput.RemoveAt(0);
                    }

                    // Driver dll task pre
                    //     - this will return "driver was handled" in the case where local UI, for example, did not require driver to be
                    //       informed of this button push
                    if (!m_idriverext.GetTask(ref szTask, out object objectStack))
                    {
                        Oslib.LogDebug("task was handled");
                        continue;
                    }

                    // Driver dll task
                    szCommand = Oslib.XmlTaskGetCommand(szTask);
                    if (szCommand != "scanbegin")
                    {
                        szReply = DriverEntry(szTask, true, true);
                    }
                    else
                    {
                        // scanbegin runs in a separate thread
                        m_autoreseteventScanbegin = new AutoResetEvent(false);
                        // ProcessThread still blocks until the scanbegin thread signals, so queued
                        // tasks wait behind the scan. The thread is joined before its reply is
                        // read.
                        m_szScanbeginCommand = szTask;
                        threadScanbegin = new Thread(ScanbeginThread);
                        threadScanbegin.Start();
                        // wait for scanbegin
                        m_autoreseteventScanbegin.WaitOne();
                        m_autoreseteventScanbegin.Dispose();
                        threadScanbegin.Join();

                        // A null reply is replaced by a fail report before it is sent.
                        string szReplyForScanbeginEntryMessage = m_szScanbeginReply ?? Oslib.XmlTaskGenerateReportStatus("fail");
                        szReply = szReplyForScanbeginEntryMessage;
                    }

                    Oslib.XmlTaskReplyUpdateAttributes(szTask, ref szReply);

                    // Driver 'first' event
                    if (m_eventDriverDll == null && szReply.Contains("<reporteventname>"))
                    {
                        // The first reply that names an event opens it, and later
                        // DrvletEventListPush calls set it. If it cannot be opened, the loop
                        // stops.
                        szData = Oslib.XmlGetContent(szReply, "eventname");

                        m_eventDriverDll = new OslibEvent();
                        szStatus = m_eventDriverDll.Open(szData);
                        if (!Oslib.XmlIsStatusSuccess(szStatus))
                        {
                            Oslib.LogError("Open event failed..." + szData);
                            m_blIsRunning = false;
                            continue;
                        }
                    }

                    Oslib.SetDrvletState(szTask, szReply);

                    // Driver dll task post
                    //     - this will build the actual response to send, normally just szReply is fine, but IGetOutput Obj
                    //       may need extra lines
                    if (!m_idriverext.GetReply(ref szReply, objectStack))
                    {
                        Oslib.LogError("bad reply");
                        m_blIsRunning = false;
                        continue;
                    }

                    // Caller
                    szStatus = SocketWriteToCaller(szReply);
                    if (!Oslib.XmlIsStatusSuccess(szStatus))
                    {
                        Oslib.LogError("Write failed..." + szStatus);
                        m_blIsRunning = false;
                        continue;
                    }

                    if (Oslib.XmlTaskGetCommand(szTask) == "interfaceclose")
                    {
                        // give reply a chance to flow back to caller before killing socket
                        Thread.Sleep(20);
                        // Clearing the flag here also ends Run's wait loop for interfaceclose
                        // early.
                        m_blIsRunning = false;
                    }
                }
            }

            // Joins the scanbegin thread if the loop ended while that thread was still running.
            if (threadScanbegin != null)
            {
                threadScanbegin.Join();
            }

            m_socketWriteToCaller.Close();
        }

        /// <summary>
        /// Body of the UI thread started by UibeginPre. If CreateUi returns no form, a uibutton
        /// "cancel" is queued so the caller's event polling sees the UI end. Reading Handle creates
        /// the window on this thread; UibeginPre polls m_intptrUi for it. ShowDialog blocks until
        /// UiendPre closes the form through Invoke.
        /// </summary>
        private void DriverextUiThread()
        {
            Oslib.LogDebug("ui thread started");

            // create
            m_baseform = CreateUi();
            if (m_baseform == null)
            {
                Oslib.LogError("no form was created");
                DrvletEventListPush("uibutton", "cancel");
                return;
            }

            m_baseform.ProgrammaticUiend = false;

            FormCore.StopReset();

            m_intptrUi = m_baseform.Handle;

            // synchronous
            m_baseform.ShowDialog();

            Oslib.LogInfo("ui thread ended");
        }

        /// <summary>
        /// First remote stage. interfaceopen records the caller's name and version and updates the
        /// config settings. An eventlist get (matched on the id content) pops the oldest event and
        /// returns it as the reply. uibegin reads the app window and UI settings, sets Plugin mode
        /// "setup" and loads the settings. uiend resets the UI info. Every other case returns the
        /// sentinel.
        /// </summary>
        private string RemoteEntryInit(ref string a_szTask)
        {
            string szCommand = Oslib.XmlTaskGetCommand(a_szTask);
            IntPtr intptrUi;
            string szUiSettings;

            switch (szCommand)
            {
                case "interfaceopen":
                {
                    Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callername, Oslib.XmlGetContent(a_szTask, "callername"));
                    Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callerversion, Oslib.XmlGetContent(a_szTask, "versioncallername"));

                    Oslib.CfgUpdateCfgmgrdataSettings(a_szTask, Oslib.GetCurrentDrvletType());
                    break;
                }

                case "get":
                {
                    if (Oslib.XmlGetContent(a_szTask, "id") == "eventlist")
                    {
                        lock (m_lszEvents)
                        {
                            if (m_lszEvents.Count > 0)
                            {
                                string szData = m_lszEvents[0];
                                m_lszEvents.RemoveAt(0);
                                return szData;
                            }
                        }
                    }

                    break;
                }

                case "uibegin":
                {
                    Oslib.CfgUpdateCfgmgrdataSettings(a_szTask, Oslib.GetCurrentDrvletType());

                    OslibRemotedrvlet.UibeginGetValues(a_szTask,
                                                        out intptrUi,
                                                        out szUiSettings);

                    SetUiState(Core.UiModes.Plugin, "setup", intptrUi);

                    if (m_settingsConfig != null)
                    {
                        m_settingsConfig.InitializeFromXml(szUiSettings, true);
                    }

                    m_blIsButtonlessUiEnd = false;

                    break;
                }

                case "uiend":
                {
                    SetUiState();

                    m_blIsButtonlessUiEnd = true;

                    break;
                }
            }

            return Driverext.PreRemoteEntryProcessTask();
        }

        /// <summary>
        /// Last remote stage. uibegin and uiend open or close our form, and any other command is
        /// answered with a plain success; this method itself does not call the driver entry.
        /// </summary>
        private string RemoteEntryEnd(in string a_szTask)
        {
            switch (Oslib.XmlTaskGetCommand(a_szTask))
            {
                case "uibegin":
                {
                    return UibeginPre();
                }

                case "uiend":
                {
                    return UiendPre();
                }
            }
            return Oslib.XmlTaskGenerateReportStatus("success");
        }

        // task is about to go to the driver dll
        private static IntPtr PreHippoTaskModifierAdfCsIntptr(IntPtr a_intptrTask)
        {
            // Each of the IntPtr wrappers below returns IntPtr.Zero when no hook is registered,
            // when the incoming text is empty, or when the hook returns empty. Otherwise it
            // returns the hook's text as a newly marshaled pointer.
            if (ms_delegate.DelegatePreHippoTaskModifierAdfCs == null)
            {
                return IntPtr.Zero;
            }

            string szLegacyIn = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szLegacyIn))
            {
                return IntPtr.Zero;
            }

            string szDrvletTask = ms_delegate.DelegatePreHippoTaskModifierAdfCs(szLegacyIn);
            if (string.IsNullOrEmpty(szDrvletTask))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szDrvletTask, true);
        }

        /// <summary>
        /// Flatbed twin of PreHippoTaskModifierAdfCsIntptr, using the flatbed hook.
        /// </summary>
        private static IntPtr PreHippoTaskModifierFlatbedCsIntptr(IntPtr a_intptrTask)
        {
            if (ms_delegate.DelegatePreHippoTaskModifierFlatbedCs == null)
            {
                return IntPtr.Zero;
            }

            string szLegacyIn = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szLegacyIn))
            {
                return IntPtr.Zero;
            }

            string szDrvletTask = ms_delegate.DelegatePreHippoTaskModifierFlatbedCs(szLegacyIn);
            if (string.IsNullOrEmpty(szDrvletTask))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szDrvletTask, true);
        }

        // reply is back from the driver dll, post process it
        private static IntPtr PostHippoReplyModifierAdfCsIntptr(IntPtr a_intptrTask, IntPtr a_intptrReply)
        {
            // Both the task and the reply must be non-empty before the hook is called.
            if (ms_delegate.DelegatePostHippoReplyModifierAdfCs == null)
            {
                return IntPtr.Zero;
            }

            string szDrvletTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szDrvletTask))
            {
                return IntPtr.Zero;
            }

            string szDrvletReply = Oslib.GetStringFromIntptr(ref a_intptrReply);
            if (string.IsNullOrEmpty(szDrvletReply))
            {
                return IntPtr.Zero;
            }

            string szLegacyOut = ms_delegate.DelegatePostHippoReplyModifierAdfCs(szDrvletTask, szDrvletReply);
            if (string.IsNullOrEmpty(szLegacyOut))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szLegacyOut, true);
        }

        /// <summary>
        /// Flatbed twin of PostHippoReplyModifierAdfCsIntptr.
        /// </summary>
        private static IntPtr PostHippoReplyModifierFlatbedCsIntptr(IntPtr a_intptrTask, IntPtr a_intptrReply)
        {
            if (ms_delegate.DelegatePostHippoReplyModifierFlatbedCs == null)
            {
                return IntPtr.Zero;
            }

            string szDrvletTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szDrvletTask))
            {
                return IntPtr.Zero;
            }

            string szDrvletReply = Oslib.GetStringFromIntptr(ref a_intptrReply);
            if (string.IsNullOrEmpty(szDrvletReply))
            {
                return IntPtr.Zero;
            }

            string szLegacyOut = ms_delegate.DelegatePostHippoReplyModifierFlatbedCs(szDrvletTask, szDrvletReply);
            if (string.IsNullOrEmpty(szLegacyOut))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szLegacyOut, true);
        }

        // task is about to go from drvlet to lexexe
        private static IntPtr PreDrvletLexexeTaskModifierAdfCsIntptr(IntPtr a_intptrTask)
        {
            // Same contract as the hippo wrappers, for tasks on their way from drvlet to lexexe.
            if (ms_delegate.DelegatePreDrvletLexexeTaskModifierAdfCs == null)
            {
                return IntPtr.Zero;
            }

            string szTaskIn = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szTaskIn))
            {
                return IntPtr.Zero;
            }

            string szTaskOut = ms_delegate.DelegatePreDrvletLexexeTaskModifierAdfCs(szTaskIn);
            if (string.IsNullOrEmpty(szTaskOut))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szTaskOut, true);
        }

        /// <summary>
        /// Flatbed twin of PreDrvletLexexeTaskModifierAdfCsIntptr.
        /// </summary>
        private static IntPtr PreDrvletLexexeTaskModifierFlatbedCsIntptr(IntPtr a_intptrTask)
        {
            if (ms_delegate.DelegatePreDrvletLexexeTaskModifierFlatbedCs == null)
            {
                return IntPtr.Zero;
            }

            string szTaskIn = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szTaskIn))
            {
                return IntPtr.Zero;
            }

            string szTaskOut = ms_delegate.DelegatePreDrvletLexexeTaskModifierFlatbedCs(szTaskIn);
            if (string.IsNullOrEmpty(szTaskOut))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szTaskOut, true);
        }

        // reply is back from lexexe, post process it
        private static IntPtr PostDrvletLexexeReplyModifierAdfCsIntptr(IntPtr a_intptrTask, IntPtr a_intptrReply)
        {
            // Wraps the reply modifier that Init installs by default. The lexexe handlers return
            // "", so by default this wrapper returns IntPtr.Zero after recording any error.
            if (ms_delegate.DelegatePostDrvletLexexeReplyModifierAdfCs == null)
            {
                return IntPtr.Zero;
            }

            string szTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szTask))
            {
                return IntPtr.Zero;
            }

            string szReply = Oslib.GetStringFromIntptr(ref a_intptrReply);
            if (string.IsNullOrEmpty(szReply))
            {
                return IntPtr.Zero;
            }

            string szReplyOut = ms_delegate.DelegatePostDrvletLexexeReplyModifierAdfCs(szTask, szReply);
            if (string.IsNullOrEmpty(szReplyOut))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szReplyOut, true);
        }

        /// <summary>
        /// Flatbed twin of PostDrvletLexexeReplyModifierAdfCsIntptr.
        /// </summary>
        private static IntPtr PostDrvletLexexeReplyModifierFlatbedCsIntptr(IntPtr a_intptrTask, IntPtr a_intptrReply)
        {
            if (ms_delegate.DelegatePostDrvletLexexeReplyModifierFlatbedCs == null)
            {
                return IntPtr.Zero;
            }

            string szTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
            if (string.IsNullOrEmpty(szTask))
            {
                return IntPtr.Zero;
            }

            string szReply = Oslib.GetStringFromIntptr(ref a_intptrReply);
            if (string.IsNullOrEmpty(szReply))
            {
                return IntPtr.Zero;
            }

            string szReplyOut = ms_delegate.DelegatePostDrvletLexexeReplyModifierFlatbedCs(szTask, szReply);
            if (string.IsNullOrEmpty(szReplyOut))
            {
                return IntPtr.Zero;
            }

            return Oslib.GetIntPtrFromString(szReplyOut, true);
        }

        // the first lexexe error recorded since the last reset
        protected static bool LexexeErrorGetDetails(out string a_szTask,
                                                     out string a_szReply,
                                                     out bool a_blAdf)
        {
            // Returns true only if a reply is recorded and it is not a success. The task and reply
            // outputs are never null, and they may hold a record even when false is returned.
            bool blHadLexexeError = false;
            
            if (!string.IsNullOrEmpty(m_szLexexeErrorReply) && Oslib.XmlIsStatusSuccess(m_szLexexeErrorReply) == false)
            {
                blHadLexexeError = true;
            }

            a_szTask = (m_szLexexeErrorTask ?? "");
            a_szReply = (m_szLexexeErrorReply ?? "");
            a_blAdf = m_blLexexeErrorAdf;

            return blHadLexexeError;
        }

        /// <summary>
        /// After a reset, the side flag defaults to ADF.
        /// </summary>
        protected static void LexexeErrorReset()
        {
            m_szLexexeErrorReply = "";
            m_szLexexeErrorTask = "";
            m_blLexexeErrorAdf = true;
        }

        /// <summary>
        /// Statuses success, busy, endofoutput and endofsheet are not errors. Any other status is
        /// logged, and it is recorded only if nothing is recorded yet or a_blForce is set. Example:
        /// a first "fail" on scanbegin is recorded and returns true, while a second "fail" is
        /// logged, ignored and returns false.
        /// </summary>
        protected static bool LexexeErrorSet(string a_szTask,
                                              string a_szReply,
                                              bool a_blAdf,
                                              bool a_blForce = false)
        {
            string szStatus;

            szStatus = Oslib.XmlGetStatus(a_szReply);
            if (szStatus == "success"
             || szStatus == "busy"
             || szStatus == "endofoutput"
             || szStatus == "endofsheet")
            {
                return false;
            }

            Oslib.LogError("lexexe error:\n" + a_szTask + "\n" + a_szReply);

            // unless forced, only the first failure is recorded
            if (string.IsNullOrEmpty(m_szLexexeErrorReply) == false && a_blForce == false)
            {
                Oslib.LogInfo("lexexe error ignored");
                return false;
            }

            m_szLexexeErrorReply = (a_szReply ?? "");
            m_szLexexeErrorTask = (a_szTask ?? "");
            m_blLexexeErrorAdf = a_blAdf;

            return true;
        }

        /// <summary>
        /// Returns null for a success status, which means "no message". Otherwise it returns the
        /// standard text for the status; szData is always empty at the check, so that default
        /// always applies.
        /// </summary>
        protected static string LexexeErrorText(string a_szStatus,
                                                 string a_szStatusInfo)
        {
            string szData;

            szData = "";

            if (a_szStatus == "success")
            {
                // for example, noimageready
                return null;
            }

            // default that coincides with legacy
            if (string.IsNullOrEmpty(szData))
            {
                szData = MessageBoxExit.StatusToText(a_szStatus);
            }

            return szData;
        }

        /// <summary>
        /// Builds the log line as command, status, status info and side. Example: "scanbegin fail:
        /// jam (adf)". The derived ShowLexexeError may edit the text and log line, or return false
        /// to suppress the modal box; with no instance recorded, the box is always shown.
        /// </summary>
        private static void LexexeErrorSend()
        {
            string szLexexeErrorCommand = Oslib.XmlTaskGetCommand(m_szLexexeErrorTask);
            string szLexexeErrorStatus = Oslib.XmlGetStatus(m_szLexexeErrorReply);
            string szLexexeErrorStatusInfo = Oslib.XmlGetStatusInfo(m_szLexexeErrorReply);

            string szMsg = szLexexeErrorCommand + " " + szLexexeErrorStatus + ": " + szLexexeErrorStatusInfo + " (" + (m_blLexexeErrorAdf ? "adf" : "flatbed") + ")";
            Oslib.LogError(szMsg);

            string szText = LexexeErrorText(szLexexeErrorStatus, szLexexeErrorStatusInfo);

            if (szText == null)
            {
                // no error/message for this case
                return;
            }

            // modal
            if (Driverext.ms_driverext == null
             || Driverext.ms_driverext.ShowLexexeError(ref szText, ref szMsg, szLexexeErrorCommand, szLexexeErrorStatus, szLexexeErrorStatusInfo))
            {
                MessageBox.ShowErrorScan(szText, MessageBox.ExitButton.Exit, szMsg);
            }
        }

        /// <summary>
        /// Returns "" after recording, so the IntPtr wrapper hands back IntPtr.Zero.
        /// </summary>
        private static string LexexePostDrvletReplyAdf(string a_szTask,
                                                        string a_szReply)
        {
            if (LexexeErrorSet(a_szTask, a_szReply, true))
            {
                LexexeErrorSend();
            }

            return "";
        }

        /// <summary>
        /// Flatbed counterpart of LexexePostDrvletReplyAdf, recording the error with the flatbed
        /// flag.
        /// </summary>
        public static string LexexePostDrvletReplyFlatbed(string a_szTask,
                                                           string a_szReply)
        {
            if (LexexeErrorSet(a_szTask, a_szReply, false))
            {
                LexexeErrorSend();
            }

            return "";
        }

        //-------------------------------------------------
        // Overridables
        //-------------------------------------------------
        protected virtual ExitCode Initialize(string[] a_aszArgs)
        {
            // Runs at the end of Init, after the default lexexe modifiers are registered; any code
            // other than NoError stops startup.
            return ExitCode.NoError;
        }

        protected virtual ExitCode Cleanup(ExitCode a_exitcode)
        {
            // Receives the code passed to Exit, and its return value becomes the process exit
            // code.
            return a_exitcode;
        }

        protected virtual BaseForm CreateUi()
        {
            // Returning null makes DriverextUiThread queue a uibutton "cancel".
            Oslib.LogError("an ui is expected, but Driverext.cs did not provide an override for this CreateUi()");
            return null;
        }

        protected virtual bool PreDriverEntry(ref string a_szTask, out string a_szReply)
        {
            // Returning true makes the reply final and skips the driver.
            a_szReply = "";
            return false;
        }

        protected virtual bool PostDriverEntry(string a_szTask, ref string a_szReply)
        {
            // Returning false keeps the default handling for disconnected replies and for get
            // replies (GetPost).
            return false;
        }

        protected virtual string PreRemoteEntry(ref string a_szTask)
        {
            // Returning anything other than the sentinel skips RemoteEntryEnd.
            return PreRemoteEntryProcessTask();
        }

        protected virtual string PostRemoteEntry(string a_szTask, string a_szReply)
        {
            return a_szReply;
        }

        protected virtual bool ShowLexexeError(ref string a_szText,
                                               ref string a_szMsg,
                                               in string a_szCommand,
                                               in string a_szStatus,
                                               in string a_szStatusInfo)
        {
            // Returning false suppresses the lexexe error box.
            return true;
        }

        protected virtual bool ShowCoreError(string a_szReply, string a_szCommand, string a_szText)
        {
            // Registered with MessageBoxExit in Init.
            return false;
        }

        //-------------------------------------------------
        // MemberVariables
        //-------------------------------------------------
        // ...ui...
        private BaseForm m_baseform;
        /// <summary>
        /// Saved by DriverUiShow before setting the wait cursor, and restored and cleared by
        /// DriverUiClose.
        /// </summary>
        private Cursor m_cursorPrevious;
        /// <summary>
        /// Volatile because the UI thread writes the handle while UibeginPre polls it from another
        /// thread.
        /// </summary>
        private volatile IntPtr m_intptrUi = IntPtr.Zero;
        private Thread m_threadUi;

        // ...settings...
        private Settings m_settingsConfig;
        private Settings m_settingsDriverext;

        // ..(used when applying profile from config.settings)
        private SettingTypeString m_settingtypestringProfileId;

        // ..leave the app's changes instead of applying the profile
        private SettingTypeBool m_settingtypestringProfileAppChanges;

        // connecting to the caller
        private string m_szSocketAddr;
        /// <summary>
        /// Run reads tasks on the read port and ProcessThread writes replies on the write port;
        /// m_socketCaller is RemoteRun's single socket on the port from the identity's
        /// &lt;port&gt;.
        /// </summary>
        private string m_szSocketPortRead;
        private string m_szSocketPortWrite;
        private OslibSocket m_socketReadFromCaller;
        private OslibSocket m_socketWriteToCaller;
        private OslibSocket m_socketCaller;

        // specific to the dll setup
        private string m_szSocketPort;

        private bool m_blIsButtonlessUiEnd;

        // drvlet.dll to/from driver.dll
        private AppDriverInterface.DelegateDriverEntry m_delegatedriverentry;
        private OslibEvent m_eventDriverDll;
        /// <summary>
        /// Guards m_iDriverDllTaskId across the threads that call DriverEntry.
        /// </summary>
        private object m_objectDriverDllTaskIdLock = new object();
        private int m_iDriverDllTaskId;
        /// <summary>
        /// FIFO of complete reply documents for eventlist gets, locked on the list itself.
        /// </summary>
        private List<string> m_lszEvents = new List<string>();

        /// <summary>
        /// Makes the caller bookkeeping in PostDriverEntryLocal run once per process.
        /// </summary>
        private bool m_blInterfaceopenSeen;

        // Driver ext types
        private bool m_blConfigModeStack;

        // ..local ui...
        private UiState m_uistate;
        private object m_objectLockUiState = new object();

        private string m_szUimode = "";                  // "": no ui, otherwise the ui mode
        private string m_szScanbeginForUi = "";          // "": remote ui called normally, !"": remote ui called after scan button

        // process thread
        private volatile bool m_blIsRunning;
        /// <summary>
        /// Tasks waiting for ProcessThread; Run adds to it and ProcessThread removes from it, both
        /// under this list's lock.
        /// </summary>
        private List<string> m_lszInput = new List<string>();
        private AutoResetEvent m_autoreseteventInput;
        private Thread m_threadProcess;
        /// <summary>
        /// Volatile because ProcessThread sets it while Run spins on it.
        /// </summary>
        private volatile bool m_blProcessReady = false;

        // threads connected to scanbegin
        private string m_szScanbeginCommand;
        private string m_szScanbeginReply;
        private AutoResetEvent m_autoreseteventScanbegin;

        // appdriverinterface per thread instance
        private AppDriverInterface m_appdriverinterface;

        // idriverext that handles drvlet and driver specifics used in the resulting server process
        private IDriverext m_idriverext;

        private static bool? ms_blMakeParent = default;
        public struct ThreadSafeIntPtr
        {
            public int iThread;
            public IntPtr intptrAlloc;
        }

        // other objects/methods
        private static Driverext ms_driverext = null;

        /// <summary>
        /// Volatile because the imageavailable threads read it while other threads set or clear it
        /// through SetScanBeginAfterUi.
        /// </summary>
        private static volatile Oslib.DelegateDrvletEventListPush ms_delegatedrvleteventlistpush = null;
        /// <summary>
        /// "" means no override; "cancel" makes getoutput end and short-circuits the setup commands
        /// in DrvletDevicemanagerEntryHelper.
        /// </summary>
        private static string ms_szGetoutputStatusOverride = "";
        private static string ms_szGetoutputStatusOriginatorTask = "";  // used for debug knowing what is causing this override
        private static string ms_szGetoutputStatusOriginatorReply = "";   // used for debug knowing what is causing this override

        /// <summary>
        /// NoUi: no UI up; Ui: one UI up (our form, or the driver's after a uibegin);
        /// DrvletAndDriverUi: our form and the driver's UI are both up.
        /// </summary>
        public enum UiState
        {
            NoUi,
            Ui,
            DrvletAndDriverUi
        }
        /// <summary>
        /// Static table shared by the Register methods, the device manager helper and the
        /// IDriverext, which receives it by reference on interfaceopen.
        /// </summary>
        private static IDriverext.DelegateData ms_delegate = new IDriverext.DelegateData();

        #region performance logging
        static readonly LogPerf ms_logperf = new LogPerf(null, null, null);
        #endregion

        /// <summary>
        /// Static, so the process holds one lexexe error record, shared across all instances and
        /// both sides.
        /// </summary>
        private static string m_szLexexeErrorTask = "";
        private static string m_szLexexeErrorReply = "";
        private static bool m_blLexexeErrorAdf = true;
    }
}

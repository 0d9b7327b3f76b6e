/*
 * Drives a drvlet through a native delegate exposed by Oslib. Every request is an XML args string
 * with an action such as start, write, readtask or stop, and the reply is read back as a status
 * string. Start validates the modeldir, launches the drvlet, and keeps the returned socket
 * pointer, plugin pid and event name. It then sends interfaceopen. Uibegin, Uiend and Stop each
 * send one task and read one report under a shared lock. An optional background thread waits on a
 * named event, fetches the event list, and hands it to the caller's callback. Static helpers build
 * uibegin/uiend replies and start or stop a separate about-dialog process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static drvletcore.Oslib;

namespace drvletcore
    {
    public class OslibRemotedrvlet
    {
        #region members

        //object
        private bool m_blIsUiUp;//whether a dialog is showing
        /// <summary>
        /// Selects how settings are wrapped in cfgmgrdata: app-config uses an app element,
        /// driverext-config and driverext-stack-config use driverext, and any other mode sends no
        /// settings.
        /// </summary>
        private string m_szDrvletmode;//settings mode
        /// <summary>
        /// Parsed as hex from the objectptr in the start reply, sent back as hex in every write,
        /// readtask and stop request, and reset to zero by Stop.
        /// </summary>
        private IntPtr m_intptrSocket;//socket from drvlet dll

        /// <summary>
        /// Created only when the start reply names a drvletevent; Stop joins it before the
        /// transport is stopped.
        /// </summary>
        private Thread m_threadMonitorEvents;
        /// <summary>
        /// Comes from the start reply; Write inserts it into interfaceopen, and Start opens the
        /// event with it for the monitor thread.
        /// </summary>
        string m_szDrvletEventName;
        OslibEvent m_oslibeventMonitorEvents; 
        /// <summary>
        /// Volatile because the monitor thread polls it while Start and Stop write it from the
        /// caller's thread.
        /// </summary>
        private volatile bool m_blIsRunning;
        /// <summary>
        /// Invoked through Task.Run, so the caller's handler runs on a thread-pool thread rather
        /// than on the monitor loop.
        /// </summary>
        private DelegateProcessEvents m_delegateprocessevents; //set if we wish to receive events via a callback
        /// <summary>
        /// Zero when the start reply has no parsable pid, which turns off the plugin-exit check in
        /// MonitorEvents.
        /// </summary>
        private volatile int mv_iPluginPid;//pid of the Process that contains the plugin
        /// <summary>
        /// Write and ReadTask do not lock themselves; each caller holds this lock around its
        /// Write/ReadTask pair so the monitor thread cannot interleave a get eventlist between
        /// them.
        /// </summary>
        private readonly object m_objectSocketLock = new object();//one write/read pair on the socket at a time

        //static  
        private static string ms_szUiendReply;//used to allow dialog to be different when closing
        /// <summary>
        /// Static, so at most one about-dialog process is tracked for the whole process.
        /// </summary>
        private static OslibProcess m_oslibprocessAbout;


        #endregion
        #region constructor
        public OslibRemotedrvlet()
            {
            }
        #endregion
        #region Start
        //========================================================================

        /// <summary>
        /// Start the drvlet in the backround.
        /// </summary>
        /// <param name="a_szModeldir">the modeldir</param>
        /// <param name="a_szSimmodel">if the modeldir is offline then either a simmodel or an empty string</param>
        /// <param name="a_szDrvlet">the drvlet</param>
        /// <param name="a_szMode">the mode</param>
        /// <param name="a_szSettings">the settings data as xml string beginning: <settings/></param>
        /// <param name="a_delegateprocessevents">if you want to receive events then provide a callback here</param>
        /// <returns></returns>
        public string Start(in string a_szModeldir,in string a_szSimmodel ,in string a_szDrvlet, in string a_szMode,in string a_szSettings, in DelegateProcessEvents a_delegateprocessevents)
            {
            // Nothing can be sent without the Oslib instance, since every request goes through its
            // m_delegateoslibremotedrvlet.
            if(Oslib.GetOslib() == null)
                {
                return Oslib.XmlTaskGenerateReportStatus("fail");
                }
             // a_szSimmodel may be empty here; it only matters when the modeldir is offline.
             if(string.IsNullOrEmpty(a_szDrvlet) || string.IsNullOrEmpty(a_szMode) || string.IsNullOrEmpty(a_szModeldir))
                {
                Oslib.LogError("null or empty argument...");
                return Oslib.XmlTaskGenerateReportStatus("fail");
                }
            m_szDrvletmode = a_szMode;
            m_blIsUiUp = false;

            //we need to check the modeldir is setup correctly
            List<string> lszConnected = Oslib.GetModelDirs(in a_szModeldir);
            // Only the first entry returned for the modeldir is consulted below.
            if(lszConnected.Count == 0)
                { 
                Oslib.LogDebug("no info for this modeldir..." + a_szModeldir);
                return Oslib.XmlTaskGenerateReportStatus("fail");
                }
            // Connection decides the simmodel sent in identity: online needs a configured model
            // but sends an empty simmodel, simulation sends the configured model, offline sends
            // the caller's simmodel, and anything else fails.
            string lszConnection = Oslib.XmlGetContent(lszConnected[0], "connection");
            //and the model has been setup correctly
            string lszModel;
            if (lszConnection == "online") 
                {
                lszModel = Oslib.XmlGetContent(lszConnected[0], "model");
                if (string.IsNullOrEmpty(lszModel))
                    { 
                    Oslib.LogError("online, but no model..." + lszConnected[0]);
                    return Oslib.XmlTaskGenerateReportStatus("fail");
                    }
                lszModel = "";//real hardware
                }
            else if (lszConnection == "simulation")
                {
                lszModel = Oslib.XmlGetContent(lszConnected[0], "model");
                if (string.IsNullOrEmpty(lszModel))
                    { 
                    Oslib.LogError("simulation, but no model..." + lszConnected[0]);
                    return Oslib.XmlTaskGenerateReportStatus("fail");
                    }
                }
            else if (lszConnection == "offline" && !string.IsNullOrEmpty(a_szSimmodel))
                { 
                lszModel = a_szSimmodel;
                }
            else
                {
                Oslib.LogError("cannot start with an offline scanner..." + lszConnected[0]);
                return Oslib.XmlTaskGenerateReportStatus("fail");
                }
            // Set before the monitor thread is created, otherwise its loop would exit at once.
            m_blIsRunning = true;
            m_delegateprocessevents = a_delegateprocessevents;

            // The debug level is embedded so the drvlet starts with the same logging level as this
            // process.
            string lszIdentity = "<identity>" + "<mode>" + a_szMode + "</mode>" + "<modeldir>" + a_szModeldir + "</modeldir>" + "<debug>" + Oslib.GetDebugLevel().ToString() + "</debug>" + "<simmodel>" + lszModel + "</simmodel>" + "</identity>";
            string lszPost = "<args>" + "<action>start</action>" + "<drvlet><![CDATA[" + a_szDrvlet + "]]></drvlet>" + "<mode>" + a_szMode + "</mode>" + lszIdentity + "</args>";
            // From here on lszPostptr and lszReply are released on every return path, including
            // the failures after interfaceopen.
            IntPtr lszPostptr = Oslib.GetIntPtrFromString(lszPost);
            string lszPre = "<osservicesoverride>"
                + "<callersuniquename><![CDATA[" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblyname) + "]]></callersuniquename>"
                + "<overridefoldername><![CDATA[" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.foldername) + "]]></overridefoldername>"
                + "<modeldir><![CDATA[" + a_szModeldir + "]]></modeldir>"
                + "<app><![CDATA[" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerapp) + "]]></app>"
                + "</osservicesoverride>";
            // Base64 keeps the CDATA XML intact inside a single environment-variable value.
            string lszB64OsOverride = Convert.ToBase64String(Encoding.UTF8.GetBytes(lszPre));            
            // Set the value
            Environment.SetEnvironmentVariable("KDS_OSSERVICESOVERRIDEB64", lszB64OsOverride);
            // With no delegate registered, lszReply stays IntPtr.Zero and that is what gets
            // converted to the task string.
            IntPtr lszReply = (Oslib.GetOslib().m_delegateoslibremotedrvlet?.Invoke(lszPostptr)) ?? IntPtr.Zero;
            string lszTask = Oslib.GetStringFromIntptr(ref lszReply);
            if (!Oslib.XmlIsStatusSuccess(in lszTask))
                {
                Oslib.LogError("remotedrvlet failed..." + lszTask);
                Oslib.FreeIntptr(ref lszPostptr);
                Oslib.MemFree(lszReply);
                return lszTask;
                }
            string ptr = Oslib.XmlGetContent(lszTask, "objectptr");
            //warning: has to be ulong as intptr is 32 bit. (UInt64)x vs x
            try { m_intptrSocket = (IntPtr)ulong.Parse(ptr, System.Globalization.NumberStyles.HexNumber); }
            catch (Exception) { m_intptrSocket = (IntPtr)0ul; }
            // A missing or non-numeric pid leaves 0 after TryParse.
            string lszPid = Oslib.XmlGetContent(lszTask, "pid");
            int.TryParse(lszPid, out int liRtn);mv_iPluginPid = liRtn;
            m_szDrvletEventName = Oslib.XmlGetContent(lszTask, "drvletevent");

            // Without an event name no monitor thread runs, so the callback never receives events.
            if (!string.IsNullOrEmpty(m_szDrvletEventName))
                {
                // Create a non-shared event
                m_oslibeventMonitorEvents = new OslibEvent();
                m_oslibeventMonitorEvents.Open(m_szDrvletEventName);
                // Create a thread to wait for events
                m_threadMonitorEvents = new Thread(new ThreadStart(MonitorEvents) );
                m_threadMonitorEvents.Start();
                }
            string lszSettings = "";
            // Same wrapping as in Uibegin; e.g. mode app-config with settings S gives
            // <cfgmgrdata><app><settings>S</settings></app></cfgmgrdata>.
            if (m_szDrvletmode == "app-config")  
                {
                lszSettings = "<cfgmgrdata>" + "<app>" + "<settings>" + a_szSettings + "</settings>" + "</app>" + "</cfgmgrdata>";
                }
            else if (m_szDrvletmode == "driverext-config" || m_szDrvletmode == "driverext-stack-config")  
                {
                lszSettings = "<cfgmgrdata>" + "<driverext>" + "<settings>" + a_szSettings + "</settings>" + "</driverext>" + "</cfgmgrdata>";
                }

            string lszInterfaceopen = Oslib.XmlTaskBegin()
                + "	<interfaceopen>\n"
                + "		<callername></callername>\n"
                + "		<versioncallername></versioncallername>\n"
                + "		<debug>\n"
                + "			<logging></logging>\n"
                + "			<logginglevel></logginglevel>\n"
                + "			<imagesfromscanner>off</imagesfromscanner>\n"
                + "			<imagestoapp>off</imagestoapp>\n"
                + "		</debug>\n"
                + "		<simulate>\n"
                + "			<simulation></simulation>\n"
                + "			<simmodel></simmodel>\n"
                + "			<simflatbed></simflatbed>\n"
                + "		</simulate>\n"
                + lszSettings
                + "	</interfaceopen>\n"
                + Oslib.XmlTaskEnd();
            // Write will also insert drvletevent right after the interfaceopen open tag.
            string lszCopy = Oslib.UpdateInterfaceopen(lszInterfaceopen);
            string lszReport = "";
            bool lblWritten;
            // The monitor thread may already be running, so the write and its matching readtask
            // are kept together.
            lock (m_objectSocketLock)
                {
                lszTask = this.Write(lszCopy);
                lblWritten = Oslib.XmlIsStatusSuccess(lszTask);
                if (lblWritten)
                    {
                    lszTask = this.ReadTask(out lszReport);
                    }
                }
            // If the write fails, Stop still sends interfaceclose, stops the monitor thread and
            // sends the stop action, so Start leaves no running transport behind.
            if (!lblWritten)
                {
                Oslib.LogError("interfaceopen failed..." + lszTask);
                Oslib.FreeIntptr(ref lszPostptr);
                Oslib.MemFree(lszReply);
                Stop();
                return lszTask;
                }
            // Here the write succeeded but the readtask did not; an empty status is replaced by a
            // generated fail report.
            if (!Oslib.XmlIsStatusSuccess(lszTask))
                {
                Oslib.LogError("interfaceopen failed..." + lszTask);
                Oslib.FreeIntptr(ref lszPostptr);
                Oslib.MemFree(lszReply);
                Stop();
                if (string.IsNullOrEmpty(lszTask))//if empty use dummy message
                    {
                    return Oslib.XmlTaskGenerateReportStatus("fail");
                    }
                return lszTask;
                }            
            // A failed interfaceopen report is only logged; the report is still returned to the
            // caller to inspect.
            if (!Oslib.XmlIsStatusSuccess(lszReport))
                {
                Oslib.LogError("interfaceopen failed..." + lszReport);
                }

            Oslib.FreeIntptr(ref lszPostptr);
            Oslib.MemFree(lszReply);
            return lszReport;
            }
        #endregion
        #region UI
        //===========================================================================================

        public static IntPtr ShowAboutDialog(Form a_form, EventHandler a_eventhandler, string a_szDrvletkey) 
            {
            // Only the first drvlet returned for the key is used to find the executable.
            List<string> lszDrvlets = Oslib.GetDrvlets(in a_szDrvletkey);
            string lszFile = "";
            if (lszDrvlets.Count > 0)
                {
                lszFile = Oslib.XmlGetContent(lszDrvlets[0], "drvletfile");
                }
            if(string.IsNullOrEmpty(lszFile) ) 
                {
                Oslib.LogError("drvlet file not found");
                return IntPtr.Zero;
                }
            // Any earlier about process is stopped and disposed before the field is replaced.
            CloseAboutDialog();//should not be required

            m_oslibprocessAbout = new OslibProcess();
            // The parent form handle is written in hex, or left empty when no form is given,
            // together with this process id; the whole args XML is base64-encoded into one
            // command-line value.
            string lszModeldb64 = OslibConvert.StringToBase64("<args>" + "<parenthandle>" + (a_form == null ? "" : a_form.Handle.ToString("X")) + "</parenthandle>" + "<pidixtadex>" + Environment.ProcessId.ToString() + "</pidixtadex>" + "</args>");
            string lszArgs = "--mode=about" + " --showdialogb64=" + lszModeldb64;
            // The returned handle is whatever StartWithUi gives back; IntPtr.Zero is returned
            // above when no drvlet file is found.
            IntPtr laboutui = m_oslibprocessAbout.StartWithUi(lszFile, lszArgs, a_form, a_eventhandler);
            return laboutui;
            }
        //=================================
        public static void CloseAboutDialog()
            {    
            // Does nothing when no about process exists; nulling the field lets the next
            // ShowAboutDialog start fresh.
            m_oslibprocessAbout?.StopWithUi();
            m_oslibprocessAbout?.Dispose();
            m_oslibprocessAbout = null;
            }
        #endregion
        #region stop
        //==========================================

        /// <summary>
        /// Stop the drvlet.
        /// </summary>
        public void Stop()
            {
            //interfaceclose
            lock (m_objectSocketLock)
                {
                // interfaceclose is sent first, while the transport and socket pointer are still
                // valid.
                string lszTask = this.Write(Oslib.XmlTaskBegin()
                    + "	<interfaceclose>\n"
                    + "	</interfaceclose>\n"
                    + Oslib.XmlTaskEnd());
                // The reply is read only if the write succeeded, so a failed write does not leave
                // a readtask waiting for a report that was never requested.
                if (!Oslib.XmlIsStatusSuccess(lszTask))
                    {
                    Oslib.LogError("interfaceclose failed..." + lszTask);
                    }
                string lszReport;
                if (Oslib.XmlIsStatusSuccess(lszTask)) 
                    {
                    lszTask = this.ReadTask(out lszReport);
                    if (!Oslib.XmlIsStatusSuccess(lszTask))
                        {
                        Oslib.LogError("interfaceclose failed..." + lszTask);
                        }
                    else if (!Oslib.XmlIsStatusSuccess(lszReport))
                        {
                        Oslib.LogError("interfaceclose failed..." + lszReport);
                        }
                    }
                }
            // Both exist only when Start received an event name, so this block is skipped
            // otherwise.
            if ( m_oslibeventMonitorEvents != null && m_threadMonitorEvents != null )
                {
                // Clear the flag before Set so the woken thread sees it and returns instead of
                // fetching events.
                m_blIsRunning = false;        
                m_oslibeventMonitorEvents.Set();
                // Join before Close so the thread is no longer waiting on the event when it is
                // closed.
                m_threadMonitorEvents.Join();
                m_oslibeventMonitorEvents.Close();
                m_oslibeventMonitorEvents = null;
                m_threadMonitorEvents = null;
                }
            //stop and free the transport
            string lszPost = "<args>" + "<action>stop</action>" + "<objectptr>" + m_intptrSocket.ToString ("X")+ "</objectptr>" + "</args>";
            IntPtr lszPostptr = Oslib.GetIntPtrFromString(lszPost);
            IntPtr lszReply = (Oslib.GetOslib().m_delegateoslibremotedrvlet?.Invoke(lszPostptr)) ?? IntPtr.Zero;
            Oslib.FreeIntptr(ref lszPostptr);
            Oslib.MemFree(lszReply);
            // Zeroing the pointer means any later request carries objectptr 0 rather than the
            // released socket.
            m_intptrSocket = IntPtr.Zero;
            }
        #endregion
        #region read

        //======================================================================
        // READ
        //======================================================================

        public string ReadTask(out string a_szTask)
            { 
            int lslSize = 1048576;
            a_szTask = "";
            IntPtr lintptrBuffer = Oslib.AllocIntptr(in lslSize);

            string lszpost = "<args>"
                +"<action>readtask</action>"
                + "<objectptr>" + m_intptrSocket.ToString("X") + "</objectptr>"
                + "<dataptr>" + lintptrBuffer.ToString("X") + "</dataptr>"
                + "<bytes>" + lslSize.ToString () + "</bytes>"
                + "</args>";

                
            IntPtr lintptrInData = Oslib.GetIntPtrFromString(in lszpost);
            IntPtr lintptrReply = GetOslib().m_delegateoslibremotedrvlet?.Invoke(lintptrInData) ?? IntPtr.Zero;
            string lszStatus = Oslib.GetStringFromIntptr(ref lintptrReply);
            // The buffer is converted only when the status element is exactly success; otherwise
            // a_szTask stays empty.
            if (Oslib.XmlGetContent(lszStatus,"status") == "success")
                {
                a_szTask = Oslib.GetStringFromIntptr(ref lintptrBuffer);
                }
            // All three unmanaged pointers are released whether the read succeeded or not.
            Oslib.FreeIntptr(ref lintptrBuffer);
            Oslib.FreeIntptr(ref lintptrInData);
            Oslib.MemFree(lintptrReply);

            return lszStatus;
            }
        #endregion
        #region uibegin
        //==========================================

        /// <summary>
        /// Tell the drvlet that a dialog is showing.
        /// The drvlet may draw on this dialog until UiEnd has returned.
        /// UiEnd returns the results of the dialog and the settings.
        /// </summary>
        /// <param name="a_intptrApp">the handle of the dialog that the driver software may write too.</param>
        /// <param name="a_szSettings">the settings as xml starting: <settings/></param>
        /// <returns></returns>
        public string Uibegin(in IntPtr a_intptrApp, in string a_szSettings)
            {
            string lszStatus;
            string szSettings = "";
            // Clearing the cached reply stops UiendReply from returning a reply cached for an
            // earlier dialog.
            ms_szUiendReply = "";//the reply may be set by a button click

            //the previously called uiend might have set the settings
            //the RemoteDlvet code uses the fake settings we provide with cfgmgrdata
            if (m_szDrvletmode == "app-config") 
                { 
                szSettings = "<cfgmgrdata>" + "<app>" + "<settings>" + a_szSettings + "</settings>" + "</app>" + "</cfgmgrdata>"; 
                }
            else if (m_szDrvletmode == "driverext-config" || m_szDrvletmode == "driverext-stack-config") 
                { 
                szSettings = "<cfgmgrdata>" + "<driverext>" + "<settings>" + a_szSettings + "</settings>" + "</driverext>" + "</cfgmgrdata>"; 
                }

            lock (m_objectSocketLock)
                {
                // The app handle is written as decimal via ToString, which UibeginGetValues parses
                // back with Int32.TryParse.
                lszStatus = this.Write(Oslib.XmlTaskBegin()
                    + "<uibegin>" 
                    + "<intptrapp>" + a_intptrApp.ToString() + "</intptrapp>"
                    + szSettings
                    + "</uibegin>" 
                    + Oslib.XmlTaskEnd());
                // On success Write has already set m_blIsUiUp, so a later Uiend will contact the
                // drvlet.
                if (!Oslib.XmlIsStatusSuccess(lszStatus))
                    { 
                    Oslib.LogError("uibegin failed..." + lszStatus);
                    return lszStatus;
                    }
                string lszReport;
                lszStatus = this.ReadTask(out lszReport);
                if (!Oslib.XmlIsStatusSuccess(lszStatus))
                    { 
                    Oslib.LogError("uibegin failed..." + lszStatus);
                    return lszStatus;
                    }

                // The lock is held until the report is read, so the monitor thread cannot take the
                // reply meant for this uibegin.
                return lszReport;
                }
            }
        //==================================================
        public static void UibeginGetValues(in string a_szTask,out IntPtr a_intptrApp, out string a_szSettings)
            {
            a_intptrApp =IntPtr.Zero;
            string lszintptrapp = Oslib.XmlGetContent(in a_szTask, "intptrapp");
            if (!string.IsNullOrEmpty(lszintptrapp))
                {
                // A handle that does not fit in Int32, or is not decimal, leaves a_intptrApp as
                // IntPtr.Zero.
                if (Int32.TryParse(lszintptrapp, out Int32 liRtn))                
                    {
                    a_intptrApp = new IntPtr(liRtn);
                    }
                }
            // The currently stored settings are the default and are replaced only when the task
            // carries cfgmgrdata containing non-empty settings.
            a_szSettings = CfgGetDrvletSettings(Oslib.DrvletType.none);
            if (a_szTask.Contains("cfgmgrdata"))
                {
                string lszcfgmgrdata = Oslib.XmlGetContent(in a_szTask, "cfgmgrdata");
                if(!string.IsNullOrEmpty(lszcfgmgrdata)) 
                    {
                    // cfgmgrdata is stored before settings are extracted, so UiendReply can later
                    // rebuild it with CfgGetDrvlet.
                    CfgSetDrvlet(Oslib.CfgDrvlet.cfgmgrdata, in lszcfgmgrdata);
                    string lszSettings = Oslib.XmlGetContent(lszcfgmgrdata, "settings");
                    if(!string.IsNullOrEmpty(lszSettings)) 
                        {
                        // The settings content is rewrapped in a settings element, matching the
                        // form that callers pass to Start and Uibegin.
                        a_szSettings = "<settings>" + lszSettings + "</settings>";                    
                        }
                    }
                }
            } 
        //=========================================
        public static string UibeginReply(in string a_szStatus,in IntPtr a_intptrUi)
            {
            string lszContents = "	<reportuibegin>\n"
            +"		<intptr>" + a_intptrUi.ToString() + "</intptr>\n"
            +"	</reportuibegin>\n"; 
            string lszReport = Oslib.XmlTaskGenerateReportStatus(a_szStatus);
            lszReport = Oslib.XmlInsertAfterClosingTag(in lszReport, "reportstatus", in lszContents);
            return lszReport;
            }
        #endregion
        #region uiend
        //==========================================

        /// <summary>
        /// The drvlet knows the dialog has ceased to be on the screen.
        /// The driver software should capture the results of the dialog, alter and store the settings.
        /// </summary>
        /// <param name="a_szUiButton">a string stating what button was pressed.</param>
        /// <param name="a_szSettings">the settings as xml starting: <settings/>.</param>
        /// <returns></returns>
        public string Uiend(out string a_szUiButton, out string a_szSettings)
            {
            a_szUiButton = "";
            a_szSettings = "";

            // With no successful uibegin there is no dialog to close, so success is returned
            // without writing to the socket.
            if (!m_blIsUiUp) 
                {
                //uiend not required, as we have not done a uibegin. eg we templated the UI and do not need any interaction.
                return Oslib.XmlTaskGenerateReportStatus("success");//drvlet called uiend() even though we no longer need/want a Ui 
                }

            string lszStatus;
            string lszReport;
            lock (m_objectSocketLock)
                {
                lszStatus = this.Write(Oslib.XmlTaskBegin()
                    +"	<uiend>\n"
                    +"	</uiend>\n"
                    +Oslib.XmlTaskEnd());

                // An empty write status is logged but reported as success, unlike a non-empty
                // failure status, which is returned.
                if (string.IsNullOrEmpty(lszStatus))
                    {
                    Oslib.LogError("uiend returned empty...");
                    return Oslib.XmlTaskGenerateReportStatus("success");//not an error
                    }
                if (!Oslib.XmlIsStatusSuccess(lszStatus))
                    {
                    Oslib.LogError("uiend failed..." + lszStatus);
                    return lszStatus;
                    }
                lszStatus = this.ReadTask(out lszReport);
                if (!Oslib.XmlIsStatusSuccess(lszStatus))
                    {
                    Oslib.LogError("uiend failed..." + lszStatus);
                    return lszStatus;
                    }
                }

            // Runs after the lock is released, since it only uses the report already read.
            Oslib.CfgSetIniFromTaskReply("uiend",lszReport);

            string lszReportuiend = Oslib.XmlGetContent(lszReport, "reportuiend");
            a_szUiButton = Oslib.XmlGetContent(lszReportuiend, "uibutton");
            string lszType = Oslib.XmlGetContent(lszReportuiend, "drvlettype");
            // Only app and driverext update and return settings; any other drvlettype leaves
            // a_szSettings empty while the report is still returned.
            switch (lszType) 
                { 
                case "app": 
                    Oslib.CfgUpdateCfgmgrdataSettings(lszReport,Oslib.DrvletType.app);
                    a_szSettings = Oslib.CfgGetDrvletSettings(Oslib.DrvletType.app);
                    break;
                case "driverext": 
                    Oslib.CfgUpdateCfgmgrdataSettings(lszReport, Oslib.DrvletType.driverext);
                    a_szSettings = Oslib.CfgGetDrvletSettings(Oslib.DrvletType.driverext);
                    break;
                default: break;
                }
            return lszReport;
            }
        //=======================================================
        public static string UiendReply(in string a_szUiendReply, in string a_szStatus, in string a_szUiButton = "", in string a_szSettings ="")
            {//if app has responded to osex event...
            string lszReply;
            string lszSettings ="";
            // The cached reply wins only when the caller passes no explicit reply; e.g. a button
            // handler that already built one means a later call with an empty reply returns it
            // unchanged.
            if (string.IsNullOrEmpty(a_szUiendReply) && !string.IsNullOrEmpty(ms_szUiendReply))
                {
                return ms_szUiendReply;
                }
            // Settings are merged into the stored cfgmgrdata first, and the full cfgmgrdata rather
            // than just the settings is placed in the reply.
            if(!string.IsNullOrEmpty(a_szSettings)) 
                { 
                Oslib.CfgUpdateCfgmgrdataSettings(in a_szSettings, Oslib.DrvletType.none);
                lszSettings =  "		<cfgmgrdata>" + CfgGetDrvlet(Oslib.CfgDrvlet.cfgmgrdata) + "</cfgmgrdata>\n";
                }
            // This custom reply is not cached, unlike the explicit-reply path below.
            if (string.IsNullOrEmpty(a_szUiendReply))//custom reply
                { 
                string lszContents = "	<reportuiend>\n"
                + "		<uibutton>" + a_szUiButton + "</uibutton>\n"
                + "		<drvlettype>" + Oslib.GetCurrentDrvletType() .ToString() + "</drvlettype>\n"
                +lszSettings 
                +"	</reportuiend>\n";

                lszReply = Oslib.XmlTaskGenerateReportStatus(a_szStatus);
                lszReply = Oslib.XmlInsertAfterClosingTag(in lszReply, "reportstatus", in lszContents);

                return lszReply;
                }

            // Insertion order gives reportuiend → uibutton → drvlettype → cfgmgrdata, because each
            // insert is anchored on the element added before it.
            lszReply= Oslib.XmlInsertAfterOpenTag(in a_szUiendReply, "reportuiend", "		<uibutton>" + a_szUiButton + "</uibutton>\n");
            lszReply = Oslib.XmlInsertAfterClosingTag(in lszReply, "uibutton","		<drvlettype>" + Oslib.GetCurrentDrvletType().ToString() + "</drvlettype>\n");
            if(!string.IsNullOrEmpty(lszSettings)) 
                { 
                lszReply = Oslib.XmlInsertAfterClosingTag(in lszReply, "drvlettype", in lszSettings);        
                }
            ms_szUiendReply = lszReply;
            return lszReply;
            }
        #endregion
        #region write
        //======================================================================
        //WRITE AND READ
        //======================================================================
        public string Write(string a_szData)
            {
            IntPtr pszWritepost;
            IntPtr pszInData;
            IntPtr pszReply;
            string lszTask = Oslib.XmlTaskGetCommand(a_szData);
            // interfaceopen is the only task that carries the event name, which is how the drvlet
            // learns which event to signal.
            if (lszTask == "interfaceopen") 
                { 
                a_szData = Oslib.XmlInsertAfterOpenTag(a_szData, "interfaceopen", "		<drvletevent>" + m_szDrvletEventName + "</drvletevent>");    
                }

            pszInData = Oslib.GetIntPtrFromString(in a_szData);
            // Both the socket and the data pointer go in hex, matching how Start parses objectptr.
            string lszPost = "<args>" +  "<action>write</action>" +"<objectptr>"+ m_intptrSocket.ToString("X") + "</objectptr>"+ "<dataptr>"+ pszInData.ToString("X") + "</dataptr>"+ "</args>";
            pszWritepost = Oslib.GetIntPtrFromString(in lszPost);
            pszReply = GetOslib().m_delegateoslibremotedrvlet?.Invoke(pszWritepost) ?? IntPtr.Zero;
            string szStatus = Oslib.GetStringFromIntptr(ref pszReply);
            // uibegin marks the UI up only on success, while uiend clears it even if the write
            // failed, so a failed uiend is not retried by Uiend.
            switch (lszTask)
                {
                case "uibegin": 
                    if (Oslib.XmlIsStatusSuccess(szStatus)) 
                        { 
                        m_blIsUiUp = true;
                        }
                    break;
                case "uiend" : 
                    m_blIsUiUp = false;
                    break;
                }

            // The data pointer is released only after the delegate call has returned, since the
            // post refers to it by address.
            Oslib.FreeIntptr(ref pszWritepost);
            Oslib.FreeIntptr(ref pszInData);
            Oslib.MemFree(pszReply);

            return szStatus;
            }
        #endregion

        #region event waiting
        //======================================================================
        //RECEIVE ASYNC EVENTS
        //======================================================================

        /// <summary>
        /// This is the callback that manages the waiting for events to happen.
        /// </summary>
        public delegate void DelegateProcessEvents(List<string> a_lszEvents);
        //=============================
        private void MonitorEvents()
            {
            bool blTimeout;
            List<string> lszEvents = new List<string> ();
            if (m_oslibeventMonitorEvents == null) 
                {
                Oslib.LogError("programmer error - monitor not set");
                return;
                }
            while (m_blIsRunning)
                {
                // The 1000 passed to Wait is its timeout, so the loop wakes regularly to recheck
                // m_blIsRunning and the plugin pid even when no event arrives.
                string lszstatus = m_oslibeventMonitorEvents.Wait(1000);
                // Stop sets the event after clearing the flag; returning here avoids a get
                // eventlist on a transport that is being closed.
                if (!m_blIsRunning) 
                    { 
                    return;
                    }
                blTimeout = Oslib.XmlGetStatus(in lszstatus) == "timeout";

                if (mv_iPluginPid > 0) 
                    {
                    Process? p = null;
                    try
                        {
                        // GetProcessById throws when no process has that id; the empty catch
                        // leaves p null, which counts as exited.
                        p = Process.GetProcessById (mv_iPluginPid);
                        }
                    catch { }
                    if (p == null || p.HasExited) 
                        { 
                        // A vanished plugin is reported as a cancel button press for the
                        // configured modeldir, so the callback sees the dialog end normally.
                        string szEvent = Oslib.XmlTaskBegin ()
                            +"	<reportstatus>\n"
                            +"		<status>success</status>\n"
                            +"	</reportstatus>\n"
                            +"	<reporteventlist>\n"
                            +"		<eventitem>\n"
                            +"			<event>uibutton</event>\n"
                            +"			<folder>"+Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir) +"</folder>\n"
                            +"			<value>cancel</value>\n"
                            +"		</eventitem>\n"
                            +"	</reporteventlist>\n"
                            +Oslib.XmlTaskEnd()
                            ;
                        // The loop ends here for good; Stop still joins the thread, which has
                        // already returned.
                        m_blIsRunning = false;
                        if(m_delegateprocessevents != null)
                            {
                            Task.Run(() =>
                                {
                                // The synthetic report is passed as one entry per eventitem, as in
                                // the normal path.
                                m_delegateprocessevents?.Invoke(Oslib.XmlGetListItems(szEvent, "reporteventlist", "eventitem"));
                                });
                            }
                        return;
                        }
                    }

                // A timeout means nothing was signalled, so no get eventlist request is sent.
                if (!blTimeout) 
                    {
                    // Shares the socket lock with Start, Uibegin, Uiend and Stop so this
                    // get/readtask pair is not split by another request.
                    lock (m_objectSocketLock)
                        {
                        lszstatus = Write (Oslib.XmlTaskBegin()
                            +"	<get>\n"
                            +"		<id>eventlist</id>\n"
                            +"	</get>\n"
                            +Oslib.XmlTaskEnd());

                        if(Oslib.XmlIsStatusSuccess(lszstatus))
                            {
                            lszstatus = ReadTask(out string lszReport);
                            if(Oslib.XmlIsStatusSuccess(lszstatus))
                                {
                                lszEvents = Oslib.XmlGetListItems(lszReport, "reporteventlist", "eventitem");
                                // The list is copied into a per-iteration local, so each Task.Run
                                // lambda captures its own list rather than the shared lszEvents
                                // variable that later iterations reassign.
                                List<string> lszEventsToSend = lszEvents;
                                // Empty event lists are not delivered to the callback.
                                if(m_delegateprocessevents != null && lszEventsToSend.Count > 0)
                                    {
                                    Task.Run(() =>
                                        {
                                        m_delegateprocessevents?.Invoke(lszEventsToSend);
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        #endregion
        }
    }

/*
 * Starts, drives and stops one drvlet instance through the native rundrvlet callback held by
 * Oslib. Each call turns an XML args string into a native buffer, invokes the callback, reads the
 * XML reply back and frees both buffers. Start sends an identity block built from drvlet
 * configuration and stores the object and socket pointers from the reply. When the reply carries a
 * nonzero pid, Start also launches a thread that polls whether that process is still alive.
 * SendTask and Stop send the stored object pointer back, so they only reach a real instance after
 * a successful Start.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;

namespace drvletcore
{
    // rundrvlet native interface
    public class OslibRundrvlet
    {
        /// <summary>
        /// Filled by Start from the objectptrreader and objectptrwriter reply elements; each stays
        /// zero when its element is missing or is not hex.
        /// </summary>
        public IntPtr SocketReader { get; set; } = IntPtr.Zero;
        public IntPtr SocketWriter { get; set; } = IntPtr.Zero;

        /// <summary>
        /// Native handle from the objectptr reply element; SendTask and Stop send it back as hex,
        /// and Stop resets it to zero.
        /// </summary>
        private IntPtr m_intptrDrvlet = IntPtr.Zero;

        /// <summary>
        /// Read by the monitor thread; zero means the reply had no parsable pid, and then no
        /// monitoring is set up.
        /// </summary>
        volatile int mv_iDrvletPid;
        private Thread m_threadMonitorDrvlet;
        /// <summary>
        /// Event the monitor thread waits on for up to one second per pass; Stop sets it so the
        /// thread wakes without waiting out the timeout.
        /// </summary>
        private OslibEvent m_oslibeventMonitorDrvlet;
        /// <summary>
        /// Keeps the delegate reachable, because the function pointer handed to native code is only
        /// callable while its delegate is alive.
        /// </summary>
        private DelegateEventListEntry m_delegateeventlistentry = null;
        /// <summary>
        /// m_blStarted makes a second Start fail; m_blIsRunning is the loop flag shared with the
        /// monitor thread and is cleared by Stop or when the process exits.
        /// </summary>
        bool m_blStarted = false;
        bool m_blIsRunning = false;

        public OslibRundrvlet()
        {

        }

        public delegate void DelegateEventListEntry(ref IntPtr a_intptrEventlist);
        /// <summary>
        /// Returns the native reply XML on success and on native failure; it returns a generated
        /// fail status without calling native code when Oslib is unavailable, an argument is empty,
        /// or this instance is already started.
        /// </summary>
        public string Start(in string a_szDrvlet, in string a_szMode = "driverext", in string a_szEventNamePrefix = "", in DelegateEventListEntry a_delegateeventlistentry=null)
        {
            if (Oslib.GetOslib() == null) { return Oslib.XmlTaskGenerateReportStatus("fail", null, null); }



            if (string.IsNullOrEmpty(a_szDrvlet) || string.IsNullOrEmpty(a_szMode))
            {
                Oslib.LogError("null or empty argument...", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 66);
                return Oslib.XmlTaskGenerateReportStatus("fail", null, null);
            }

            if (m_blStarted == true)
            {
                Oslib.LogError("connection already started", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 71);
                return Oslib.XmlTaskGenerateReportStatus("fail", null, null);
            }

            IntPtr intptreventlistentry = IntPtr.Zero;
            if (a_delegateeventlistentry != null) 
            {
                m_delegateeventlistentry = a_delegateeventlistentry;
                // The function pointer travels as hex inside the eventlistentry element; it is
                // left out when no delegate is given.
                intptreventlistentry = Marshal.GetFunctionPointerForDelegate(m_delegateeventlistentry);
            }

            IntPtr intptrStart, intptrResult;
            string szStart = "", szResult = "", szMonitor = "", szConfig = "";

            // The addr element is sent empty and the port as 0; the brand value is appended as is,
            // without an enclosing element of its own.
            szConfig = "<identity>" +
                       "<mode>" + a_szMode + "</mode>" +
                       "<modeldir>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir) + "</modeldir>" +
                       "<langid>" + CfgmgrDataLanguage.CurrentLanguageXml + "</langid>" +
                       "<configkey>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey) + "</configkey>" +
                       "<simmodel>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.simmodel) + "</simmodel>" +
                       "<debug>" + Oslib.GetDebugLevel() + "</debug>" +
                       "<appsave>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.appsave) + "</appsave>" +
                       "<devsave>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.devsave) + "</devsave>" +
                       "<pidapp>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp) + "</pidapp>" +
                       "<piddriverext>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpiddriverext) + "</piddriverext>" +
                       "<addr></addr>" +
                       "<port>0</port>" +
                       Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.brand) +
                       "</identity>";

            szStart = "<args>" +
                         "<action>start</action>" +
                         "<drvlet><![CDATA[" + a_szDrvlet + "]]></drvlet>" + 
                         "<mode>" + a_szMode + "</mode>" +
                         (string.IsNullOrEmpty(a_szEventNamePrefix) ? "" : ("<eventnameprefix>" + a_szEventNamePrefix + "</eventnameprefix>")) +
                         (intptreventlistentry == IntPtr.Zero ? "" : ("<eventlistentry>" + intptreventlistentry.ToString("X") + "</eventlistentry>")) +
                         szConfig +
                       "</args>";

            intptrStart = Oslib.GetIntPtrFromString(szStart);

            // If no rundrvlet callback is registered, intptrResult is zero, and that reply goes
            // through the same status check as any other.
            intptrResult = Oslib.GetOslib().m_delegateoslibrundrvlet?.Invoke(intptrStart) ?? IntPtr.Zero;
 
            szResult = Oslib.GetStringFromIntptr(ref intptrResult);

            // Both flags stay false on this path, so Start can be called again after a failure.
            if (Oslib.XmlIsStatusSuccess(szResult) == false)
            {
                Oslib.LogError("rundrvlet failed..." + szResult, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 139);
                Oslib.FreeIntptr(ref intptrStart);
                IntPtr intptrLast = intptrResult;
                Oslib.MemFree(intptrLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 141);
                return szResult;
            }

            // The flags are set before the pointers are parsed, so a success reply that lacks them
            // still counts as started.
            m_blStarted = true;
            m_blIsRunning = true;

            szMonitor = Oslib.XmlGetContent(szResult, "objectptr", "");
            try
            {
                // The value is parsed as hex, so "1A2B" becomes 0x1A2B; an empty or malformed
                // value throws and leaves the handle zero.
                ulong ulngPtr = UInt64.Parse(szMonitor, NumberStyles.HexNumber);
                m_intptrDrvlet = (IntPtr)ulngPtr;
            }
            catch { m_intptrDrvlet = IntPtr.Zero; }

            szMonitor = Oslib.XmlGetContent(szResult, "objectptrwriter", "");
            try
            {
                ulong ulngPtr = UInt64.Parse(szMonitor, NumberStyles.HexNumber);
                SocketWriter = (IntPtr)ulngPtr;
            }
            catch { SocketWriter = IntPtr.Zero; }

            szMonitor = Oslib.XmlGetContent(szResult, "objectptrreader", "");
            try
            {
                ulong ulngPtr = UInt64.Parse(szMonitor, NumberStyles.HexNumber);
                SocketReader = (IntPtr)ulngPtr;
            }
            catch { SocketReader = IntPtr.Zero; }

            // get pid of drvlet and setup process monitoring
            String szPid = Oslib.XmlGetContent(szResult, "pid", "");
            // TryParse writes zero on failure, which skips the monitor setup below.
            Int32.TryParse(szPid, out mv_iDrvletPid);

            if (mv_iDrvletPid!=0)
            {
                m_oslibeventMonitorDrvlet = new OslibEvent();
                // The event name is the configured process name followed by a timestamp down to
                // ten-thousandths of a second.
                m_oslibeventMonitorDrvlet.Create(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processname) + DateTime.Now.ToString("yyyyMMddHHmmssffff"));
                m_threadMonitorDrvlet = new Thread(new ThreadStart(MonitorDrvlet));
                m_threadMonitorDrvlet.Start();
            }

            Oslib.FreeIntptr(ref intptrStart);
            IntPtr intptrLast1 = intptrResult;
            Oslib.MemFree(intptrLast1, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 198);
            return szResult;
        }

        /// <summary>
        /// Does nothing unless Start succeeded. The running flag is cleared before the event is
        /// set, so the woken thread leaves its loop. The thread is joined before the event is
        /// closed, so the event is never closed while the thread waits on it.
        /// </summary>
        public void Stop()
        {
            IntPtr intptrStop, intptrResult;
            String szStop;

            if (m_blStarted == false)
            {
                return;
            }

            if (m_oslibeventMonitorDrvlet != null && m_threadMonitorDrvlet != null)
            {
                m_blIsRunning = false;
                m_oslibeventMonitorDrvlet.Set();
                m_threadMonitorDrvlet.Join();
                m_oslibeventMonitorDrvlet.Close();
                m_oslibeventMonitorDrvlet = null;
                m_threadMonitorDrvlet = null;
            }

            // The reply to the stop action is not inspected, only freed.
            szStop = "<args><action>stop</action><objectptr>" + m_intptrDrvlet.ToString("X") + "</objectptr></args>";

            intptrStop = Oslib.GetIntPtrFromString(szStop);

            intptrResult = Oslib.GetOslib().m_delegateoslibrundrvlet?.Invoke(intptrStop) ?? IntPtr.Zero;

            Oslib.FreeIntptr(ref intptrStop);

            Oslib.MemFree(intptrResult, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 243);

            m_intptrDrvlet = IntPtr.Zero;
        }
        
        /// <summary>
        /// The task text is inserted unescaped inside sendtask, and the timeout goes to the native
        /// side with a default of 5000. Before a successful Start, the object pointer is sent as
        /// "0".
        /// </summary>
        public string SendTask(in string a_szTask, in int a_iTimeout = 5000)
        {
            IntPtr intptrTask, intptrResult;
            string szTask, szResult;

            if (string.IsNullOrEmpty(a_szTask)) { return Oslib.XmlTaskGenerateReportStatus("fail", null, null); }

            szTask = "<args>" +
                        "<action>sendtask</action>" +
                        "<objectptr>" + m_intptrDrvlet.ToString("X") + "</objectptr>" +
                        "<sendtask>" + a_szTask + "</sendtask>" +
                        "<timeout>" + a_iTimeout.ToString() + "</timeout>" +
                     "</args>";

            intptrTask = Oslib.GetIntPtrFromString(szTask);

            intptrResult = Oslib.GetOslib().m_delegateoslibrundrvlet?.Invoke(intptrTask) ?? IntPtr.Zero;

            szResult = Oslib.GetStringFromIntptr(ref intptrResult);

            Oslib.FreeIntptr(ref intptrTask);

            Oslib.MemFree(intptrResult, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 289);

            return szResult;
        }

        /// <summary>
        /// Each pass waits up to 1000 ms on the event and then checks the drvlet process. The loop
        /// ends when Stop clears the flag or when the process is gone.
        /// </summary>
        private void MonitorDrvlet()
        {
            if (m_oslibeventMonitorDrvlet == null)
            {
                Oslib.LogError("programmer error - monitor not set", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibRundrvlet.cs", 332);
                return;
            }

            while(m_blIsRunning)
            {
                String szEvent;
                bool blTimeout;
                szEvent = m_oslibeventMonitorDrvlet.Wait(1000);

                // This check comes right after the wait, so a Set from Stop ends the loop without
                // a process lookup.
                if (m_blIsRunning == false) { break; }

                blTimeout = (Oslib.XmlGetStatus(szEvent) == "timeout");

                // if pid set, check if pid has exited
                if (mv_iDrvletPid > 0)
                {
                    Process p = null;
                    // GetProcessById throws when no process has that id; p then stays null, which
                    // counts as exited.
                    try { p = Process.GetProcessById(mv_iDrvletPid); } catch { }
                    if (p == null || p.HasExited == true)
                    {
                        m_blIsRunning = false;
                        break;
                    }
                }
            }
        }
    }
}

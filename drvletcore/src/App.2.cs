/*
 * Runs a drvlet process in one of two ways, chosen by the isconfigmode setting: as a standalone
 * scan app, or as a socket server that answers XML tasks from a caller. Program calls Init, which
 * parses the identity argument, sets up Oslib and the settings, and usually starts RunScanOpen on
 * a worker thread that creates and opens the driver interface. RunScanRun then joins that thread
 * and reads the exit code it left in a shared field. It then either scans once or enters
 * RemoteRun. In RemoteRun each task passes through RemoteEntryInit, the overridable
 * PreRemoteEntry, RemoteEntryEnd and PostRemoteEntry, and events queued by DrvletEventListPush are
 * handed out on an eventlist get.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static drvletcore.Core;

namespace drvletcore
{
  /// <summary>
  /// State here is touched by three threads: the thread running Program and RemoteRun, the
  /// RunScanOpen worker, and the settings-form thread started by UibeginPre.
  /// </summary>
  public class App : IDisposable
  {
    /// <summary>
    /// Settings form shown on m_threadUi. UiendPre reads its button, closes it and then clears both
    /// fields.
    /// </summary>
    private BaseForm m_baseform;
    private Thread m_threadUi;
    /// <summary>
    /// Created by RunScanOpen through the CreateDriverInterface override. It stays null until that
    /// thread has run, and again after Dispose.
    /// </summary>
    private AppDriverInterface m_appdriverinterface;
    /// <summary>
    /// Written only by the RunScanOpen thread and read by RunScanRun after Join, which makes the
    /// write visible to the reading thread.
    /// </summary>
    private ExitCode m_exitcodeRunScanOpenStatus;
    private Thread m_threadRunScanOpen;
    private Settings m_settingsConfig;
    /// <summary>
    /// Opened from the drvletevent content of an interfaceopen task. DrvletEventListPush sets it so
    /// the caller knows an event is waiting.
    /// </summary>
    private OslibEvent m_eventCfgmgr;
    private OslibSocket m_socketCaller;
    /// <summary>
    /// Filled from the addr and port of an identity argument. RemoteRun refuses to start if either
    /// is empty.
    /// </summary>
    private string m_szSocketAddr;
    private string m_szSocketPort;
    /// <summary>
    /// Keeps RemoteRun's read loop going. It is cleared on a read or write failure, on
    /// interfaceclose and on any exception.
    /// </summary>
    private bool m_blIsRunning;
    /// <summary>
    /// Set true by a caller's uiend task and false by uibegin, and reported by IsButtonlessUiend.
    /// </summary>
    private bool m_blIsButtonlessUiEnd;
    /// <summary>
    /// Volatile because the form thread writes the window handle while UibeginPre polls it from
    /// another thread.
    /// </summary>
    private volatile IntPtr m_intptrUi = IntPtr.Zero;
    /// <summary>
    /// Serves both as the event queue and as its own lock object. Init replaces it with a fresh
    /// list.
    /// </summary>
    private List<string> m_lszEvents = new();

    /// <summary>
    /// Releases the driver interface if Dispose was never called.
    /// </summary>
    ~App()
    {
      Dispose(false);
    }

    //////////////////////////////////////////
    // public methods

    public static string PreRemoteEntryProcessTask() => "<preremoteentryprocesstask><status>success</status></preremoteentryprocesstask>";

    /// <summary>
    /// Calls Exit with Init's code if Init fails, and otherwise with the code RunScanRun returns.
    /// </summary>
    public static void Program(App a_app, string[] a_aszArgs, Settings a_settingsConfig)
    {
      ExitCode exitcode = a_app.Init(a_app, a_aszArgs, a_settingsConfig);
      if (exitcode != ExitCode.NoError)
      {
        a_app.Exit(exitcode);
      }
      exitcode = a_app.RunScanRun();
      a_app.Exit(exitcode);
    }

    /// <summary>
    /// Static, so shared across App instances. Init sets App or Plugin from config mode, a uibegin
    /// task sets Plugin, and uiend resets it to Unknown.
    /// </summary>
    public static Core.UiModes UiMode { get; set; } = Core.UiModes.Unknown;
    /// <summary>
    /// Host window handle taken from a uibegin task, and zero otherwise.
    /// </summary>
    public static IntPtr IntptrApp { get; set; } = IntPtr.Zero;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns the oldest queued event, or an empty string when the queue is empty; pass false to
    /// peek without removing it. It takes the same lock as the push and the eventlist get, so
    /// threads see a consistent queue.
    /// </summary>
    public string DrvletEventListPop(bool a_blRemoveFirstEvent = true)
    {
      string szEvent = "";

      lock (m_lszEvents)
      {
        if (m_lszEvents.Count > 0)
        {
          szEvent = m_lszEvents[0];

          if (a_blRemoveFirstEvent)
          {
            m_lszEvents.RemoveAt(0);
          }
        }
      }

      return szEvent;
    }

    /// <summary>
    /// Builds an event task in XML from a name and a value, queues it and signals the caller's
    /// event. Only uibutton, which also carries the model folder, and imageavailable are known. Any
    /// other name leaves szEvent null and returns without queuing. The value is inserted as given.
    /// </summary>
    public void DrvletEventListPush(string a_szEvent,string a_szValue)
    {
      bool blAddEvent = true;
      string szEvent = null;

      if (a_szEvent == "uibutton")
      {
        szEvent = Oslib.XmlTaskBegin() + "\t<reportstatus>\n\t\t<status>success</status>\n\t</reportstatus>\n\t" +
                  "<reporteventlist>\n\t\t<eventitem>\n\t\t\t<event>uibutton</event>\n\t\t\t" +
                  "<folder>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir) + "</folder>\n\t\t\t" +
                  "<value>" + a_szValue + "</value>\n\t\t</eventitem>\n\t</reporteventlist>\n" + Oslib.XmlTaskEnd();
      }
      if (a_szEvent == "imageavailable")
      {
        szEvent = Oslib.XmlTaskBegin() + "\t<reportstatus>\n\t\t<status>success</status>\n\t</reportstatus>\n\t" +
                  "<reporteventlist>\n\t\t<eventitem>\n\t\t\t<event>imageavailable</event>\n\t\t\t" +
                  "<value>" + a_szValue + "</value>\n\t\t</eventitem>\n\t</reporteventlist>\n" + Oslib.XmlTaskEnd();
      }

      if (szEvent == null || szEvent.Length == 0)
      {
        return;
      }

      // if previous eventlist contains same event's value, overwrite
      lock (m_lszEvents)
      {
        // At most one imageavailable event is kept queued. When one is already waiting, the new
        // one and its value are dropped and the event is not signalled again.
        if (a_szEvent == "imageavailable")
        {
          for (int i = 0; i < m_lszEvents.Count; i++)
          {
            if (m_lszEvents[i].Contains("<event>imageavailable</event>"))
            {
              blAddEvent = false;
              break;
            }
          }
        }

        if (blAddEvent)
        {
          m_lszEvents.Add(szEvent);
        }
      }

      // Signals outside the lock. Nothing is signalled until an interfaceopen task has opened the
      // event.
      if (blAddEvent)
      {
        m_eventCfgmgr?.Set();
      }
    }

    public bool IsButtonlessUiend()
    {
      return m_blIsButtonlessUiEnd;
    }

    // designed to have this function 
    // thread finish when:
    //   a) generating the scan ui in an update user interface request
    //   b) processing in an interface open request
    //   c) processing in a scan begin request
    //
    private void RunScanOpen()
    {
      // Runs on the thread Init starts, so startup can go on while the driver opens. Its result
      // goes only into m_exitcodeRunScanOpenStatus.
      ExitCode exitcode;
      string szTask;
      string szReply;

      string szReport = "create AppDriverInterface";
      string szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
      int nLine = 240;
      Oslib.LogDebug(szReport, szFile, nLine);
      // The base CreateDriverInterface logs and returns null, so a subclass must override it.
      // Otherwise the open closes Oslib and records Unexpected.
      m_appdriverinterface = CreateDriverInterface();
      if (m_appdriverinterface == null)
      {
        Oslib.Interfaceclose();
        m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
        return;
      }

      // in config mode, escape early so settings may be completed by user
      if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
      {
        // In config mode the interface is created but not initialized or opened, and RunScanRun
        // then goes to RemoteRun instead of scanning.
        m_exitcodeRunScanOpenStatus = ExitCode.NoError;
        return;
      }

      if (m_appdriverinterface == null)
      {
        szReport = "AppDriverInterface not set...";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 262;
        Oslib.LogError(szReport, szFile, nLine);
        m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
        return;
      }

      //////////////////////////////////////////
      exitcode = m_appdriverinterface.Init(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.pathdriverextdll), null, "DriverEntry");
      // Init is given the configured extension DLL path and the entry name DriverEntry. A failure
      // code from it is passed through unchanged.
      if (exitcode != ExitCode.NoError)
      {
        szReport = "AppDriverInterface initialize failed...";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 272;
        Oslib.LogError(szReport, szFile, nLine);
        m_exitcodeRunScanOpenStatus = exitcode;
        return;
      }

      // load the settings into the driver
      //
      szReply = m_appdriverinterface.Interfaceopen();
      // Interfaceopen and then Sessionbegin must each report success in their XML reply. On
      // failure the status text is logged and the result is Unexpected.
      if (!Oslib.XmlIsStatusSuccess(szReply))
      {
        szTask = Oslib.XmlGetStatus(szReply);
        szReport = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 282;
        Oslib.LogError(szTask, szReport, nLine);
        m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
        return;
      }
      szReply = m_appdriverinterface.Sessionbegin();
      if (!Oslib.XmlIsStatusSuccess(szReply))
      {
        szTask = Oslib.XmlGetStatus(szReply);
        szReport = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 292;
        Oslib.LogError(szTask, szReport, nLine);
        m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
        return;
      }
      m_exitcodeRunScanOpenStatus = ExitCode.NoError;
    }

    /// <summary>
    /// Waits for RunScanOpen, then either serves caller tasks in config mode or runs one scan. It
    /// fails with Unexpected when Init never started the open thread, which happens when Initialize
    /// reported that it handled startup.
    /// </summary>
    private ExitCode RunScanRun()
    {
      string szTask, szReply, szFile, szReport;
      int nLine;

      if (m_threadRunScanOpen == null)
      {
        szReport = "The RunScanOpen thread wasn't created...";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 316;
        Oslib.LogError(szReport, szFile, nLine);
        return ExitCode.Unexpected;
      }
      // Join must come before reading m_exitcodeRunScanOpenStatus. Clearing the field stops
      // RunScanClose from joining a second time.
      m_threadRunScanOpen.Join();
      m_threadRunScanOpen = null;
      if (m_exitcodeRunScanOpenStatus != ExitCode.NoError)
      {
        szReport = "RunScanOpen failed..." + m_exitcodeRunScanOpenStatus.ToString();
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 327;
        Oslib.LogError(szReport, szFile, nLine);
        // Runs the normal close path even after a failed open, then returns the open thread's
        // code.
        RunScanClose();
        return m_exitcodeRunScanOpenStatus;
      }

      if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
      {
        // Config mode skips the scan and RunScanClose. RemoteRun returns NoError unless the
        // address is missing or the connect fails.
        return RemoteRun();
      }

      if (m_appdriverinterface == null)
      {
        szReport = "AppDriverInterface not set...";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 343;
        Oslib.LogError(szReport, szFile, nLine);
        RunScanClose();
        return ExitCode.Unexpected;
      }

      // Turns on the driver's progress UI before the scan. Success is read from the status in the
      // returned XML.
      szTask = m_appdriverinterface.SetId("uiprogress", "true");
      if (!Oslib.XmlIsStatusSuccess(szTask))
      {
        szReply = Oslib.XmlGetStatus(szTask);
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 353;
        Oslib.LogError(szReply, szFile, nLine);
        RunScanClose();
        return ExitCode.Unexpected;
      }

      szTask = m_appdriverinterface.Scanbegin();
      if (!Oslib.XmlIsStatusSuccess(szTask))
      {
        szReply = Oslib.XmlGetStatus(szTask);
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 363;
        Oslib.LogError(szReply, szFile, nLine);
        RunScanClose();
        return ExitCode.ScanbeginFailed;
      }
      // Blocks this thread until the driver reports the scan complete, then closes everything.
      m_appdriverinterface.WaitUntilScanningIsComplete();
      RunScanClose();
      return ExitCode.NoError;
    }

    /// <summary>
    /// Joins the open thread if it is still running, so Init can call this before RunScanRun. In
    /// config mode nothing else is closed. Otherwise it ends the scan, then the session, then the
    /// interface, and finally closes Oslib.
    /// </summary>
    private ExitCode RunScanClose()
    {
      if (m_threadRunScanOpen != null)
      {
        m_threadRunScanOpen.Join();
        m_threadRunScanOpen = null;
      }

      if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
      {
        return ExitCode.NoError;
      }

      string szReport, szFile;
      int nLine;

      if (m_appdriverinterface == null)
      {
        szReport = "AppDriverInterface not set...";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 412;
        Oslib.LogError(szReport, szFile, nLine);
        return ExitCode.Unexpected;
      }
      m_appdriverinterface.Scanend(true);
      m_appdriverinterface.Sessionend();
      m_appdriverinterface.Interfaceclose();
      // A non-empty last-chance status from the driver is wrapped in an XML status reply. It is
      // shown as a core error with empty command and text and no timeout.
      if (!string.IsNullOrEmpty(m_appdriverinterface.LastChanceStatus()))
      {
        string szReply, szCommand, szText;
        szReply = Oslib.XmlGenerateReplyStatus(m_appdriverinterface.LastChanceStatus(),"");
        szCommand = "";
        szText = "";
        bool blTimeout = false;
        MessageBoxExit.ShowCoreError(szReply, szCommand, szText, blTimeout);
      }
      Oslib.Interfaceclose();
      return ExitCode.NoError;
    }

    /// <summary>
    /// Hides the please-wait window Init showed and lets Cleanup replace the code. It closes any
    /// settings form through UiendPre, then passes the code as an int to Oslib.Exit.
    /// </summary>
    private void Exit(ExitCode a_exitcode)
    {
      MessageModaless.Hide();
      a_exitcode = Cleanup(a_exitcode);
      UiendPre();
      int nExitCode = (int)a_exitcode;
      Oslib.Exit(nExitCode);
    }

    /// <summary>
    /// Connects back to the caller and answers its XML tasks until interfaceclose, a read or write
    /// failure, or an exception. Data may arrive holding part of a task or several tasks, so
    /// szEvents carries unprocessed text between reads and between passes.
    /// </summary>
    public ExitCode RemoteRun()
    {
      string szTask, szId, szTaskReply;
      string szEvents = "";
      int nLine;
      string szReport, szFile;

      if (string.IsNullOrEmpty(m_szSocketAddr) || string.IsNullOrEmpty(m_szSocketPort))
      {
        szReport = "programemr error - addr or port not set";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 467;
        Oslib.LogError(szReport, szFile, nLine);
        return ExitCode.MissingArgument;
      }

      m_socketCaller = new OslibSocket();
      // Sends the configured caller process id and the name drvlet along with the address and
      // port.
      szTask = m_socketCaller.Connect(m_szSocketAddr, m_szSocketPort, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp), "drvlet");
      if (!Oslib.XmlIsStatusSuccess(szTask))
      {
        szReport = "Connect failed..." + szTask;
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 474;
        Oslib.LogError(szReport, szFile, nLine);
        return ExitCode.SocketConnectFailed;
      }

      m_blIsRunning = true;
      while (m_blIsRunning)
      {
        // receive task(s) from caller
        // execute task... send reply back to caller
        try
        {
          string szTaskCaller;

          szTask = m_socketCaller.ReadTask(out szTaskCaller);
          if (!Oslib.XmlIsStatusSuccess(szTask))
          {
            szReport = "ReadTask failed..." + szTask;
            szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
            nLine = 490;
            Oslib.LogError(szReport, szFile, nLine);
            m_blIsRunning = false;
            continue;
          }
          // An empty read holds no task, so the loop reads again.
          if (string.IsNullOrEmpty(szTaskCaller))
          {
            continue;
          }
          while(true)
          {
            // Text left from the previous chunk goes in front. Without it, a task split across two
            // reads would be lost.
            szTaskCaller = szEvents + szTaskCaller;
            int nTaskEnd = szTaskCaller.IndexOf(Oslib.XmlTaskEnd());
            if (nTaskEnd < 0)
            {
              // No complete task yet, so everything is kept and the loop waits for the next read.
              szEvents = szTaskCaller;
              break;
            }
            // Example: with the end marker at index 40, marker length 10 and text length 51,
            // 40+10+1 = 51 >= 51. At most one character follows the marker, so the whole text is
            // this task. With length 60, 51 < 60, so the task is cut just after its marker. Text
            // from index 50 on, minus leading newlines, is kept.
            if (nTaskEnd + Oslib.XmlTaskEnd().Length + 1 >= szTaskCaller.Length)
            {
              // this is the last task in the series
              szEvents = "";
            }
            else
            {
              // save any events from a drvlet back to caller
              szEvents = szTaskCaller.Substring(nTaskEnd + Oslib.XmlTaskEnd().Length).TrimStart(new char[] { '\n' });
              szTaskCaller = szTaskCaller.Remove(nTaskEnd + Oslib.XmlTaskEnd().Length);
            }

            szId = Oslib.XmlTaskGetCommand(szTaskCaller);

            // A stage passes the task on by returning exactly PreRemoteEntryProcessTask, and any
            // other reply ends the chain. RemoteEntryInit answers a non-empty eventlist get this
            // way, and a PreRemoteEntry override can answer a task itself.
            szTaskReply = RemoteEntryInit(ref szTaskCaller);
            if (szTaskReply == PreRemoteEntryProcessTask())
            {
              szTaskReply = PreRemoteEntry(ref szTaskCaller);
              if (szTaskReply == PreRemoteEntryProcessTask())
              {
                szTaskReply = RemoteEntryEnd(szTaskCaller);
              }
            }

            // PostRemoteEntry sees every reply, including a queued event, and may replace it.
            szTaskReply = PostRemoteEntry(szTaskCaller, szTaskReply);

            // The event is opened only after the reply is built. Events pushed before this are
            // queued but not signalled.
            if (szId == "interfaceopen")
            {
              // save event manager to signal when key pressed/released
              string szEventmgrMyC = Oslib.XmlGetContent(szTaskCaller, "drvletevent");
              if (!string.IsNullOrEmpty(szEventmgrMyC))
              {
                m_eventCfgmgr = new OslibEvent();
                m_eventCfgmgr.Open(szEventmgrMyC);
              }
            }

            // The reply is written before the stop checks, so an interfaceclose task still gets
            // its reply before the loop ends.
            szTask = m_socketCaller.Write(szTaskReply);
            if (!Oslib.XmlIsStatusSuccess(szTask))
            {
              szReport = "Write failed..." + szTask;
              szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
              nLine = 578;
              Oslib.LogError(szReport, szFile, nLine);
              m_blIsRunning = false;
              break;
            }
            else if (szId == "interfaceclose")
            {
              m_blIsRunning = false;
              break;
            }
            else
            {
              // Clears the handled task. The inner loop goes on only while szEvents still holds a
              // complete task, and the next pass moves that task into szTaskCaller.
              szTaskCaller = "";
              if (!szEvents.Contains(Oslib.XmlTaskEnd()))
              {
                break;
              }
            }
          }
        }
        catch
        {
          // likely: caller closed connection
          m_blIsRunning = false;
          break;
        }
      }
      // Closes the event, the socket and Oslib however the loop ended. The result is NoError even
      // after a read or write failure.
      m_eventCfgmgr?.Close();
      m_socketCaller?.Close();
      Oslib.Interfaceclose();
      GC.Collect();
      return ExitCode.NoError;
    }

    /// <summary>
    /// Checks the settings before a scan starts, and a scan with no settings object is allowed.
    /// Invalid settings show a scan error with an exit button, set a_blOkToScan false and return a
    /// fail status. Otherwise the reply comes from Driverext.PreDriverEntryProcessTask.
    /// </summary>
    public string ScanbeginPre(ref string a_szTask,out bool a_blOkToScan)
    {
      string szReply;

      // in case user launched dlclet while button scanning and hit the settings button
      if (m_settingsConfig != null && !m_settingsConfig.Validate(true, true, out szReply))
      {
        MessageBox.ShowErrorScan(szReply, MessageBox.ExitButton.Exit,"");
        a_blOkToScan = false;
        return Oslib.XmlTaskGenerateReportStatus("fail");
      }

      a_blOkToScan = true;
      return Driverext.PreDriverEntryProcessTask();
    }

    /// <summary>
    /// Starts the settings form on its own STA thread, as Windows Forms needs, and polls for its
    /// window handle up to ten times at 100 ms, about one second. If CreateUi returns null or the
    /// form is slower, the reply still says success but carries a zero handle.
    /// </summary>
    public string UibeginPre()
    {
      string szReport, szFile;
      int nLine;

      szReport = "show our settings ui";
      szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
      nLine = 684;
      Oslib.LogDebug(szReport, szFile, nLine);

      // Reset so the poll below cannot see a handle from an earlier form.
      m_intptrUi = IntPtr.Zero;
      m_threadUi = new Thread(AppUiThread);

      m_threadUi.SetApartmentState(ApartmentState.STA);

      m_threadUi.Start();
      for (int n = 0; (m_intptrUi == IntPtr.Zero) && (n < 10); n++)
      {
        Thread.Sleep(100);
      }

      szReport = "success";
      return OslibRemotedrvlet.UibeginReply(szReport, m_intptrUi);
    }

    /// <summary>
    /// Closes the settings form if one is open. The reply carries the button the form recorded, or
    /// cancel when there is no form, plus the current settings XML or an empty string.
    /// </summary>
    public string UiendPre()
    {
      string szReport, szFile;
      int nLine;

      szReport = "close our settings ui";
      szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
      nLine = 707;
      Oslib.LogDebug(szReport, szFile, nLine);

      string szButton = "cancel";
      if (m_baseform != null)
      {
        // Read while the form object is still set, before closing.
        szButton = m_baseform.UiButton;
        try
        {
          // Close must run on the form's own thread, so it goes through Invoke. Closing ends
          // ShowDialog and lets the form thread finish, which the Join below waits for.
          m_baseform.Invoke(new MethodInvoker(() => m_baseform.Close()));
        }
        catch(Exception e)
        {
          szReport = "unable to close the form, may already be gone: " + e.Message;
          szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
          nLine = 727;
          Oslib.LogError(szReport, szFile, nLine);
        }

        try
        {
          if (m_threadUi != null)
          {
            m_threadUi.Join();
            m_threadUi = null;
          }
        }
        catch (Exception e)
        {
          szReport = "unable to terminate the form's thread: " + e.Message;
          szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
          nLine = 741;
          Oslib.LogError(szReport, szFile, nLine);
        }
        // Cleared even when closing or joining threw, so a later call does not touch the old form.
        m_threadUi = null;
        m_baseform = null;
      }
      szReport = "";
      string szReply = "success";
      string szSettings = m_settingsConfig?.GetXml() ?? "";
      return OslibRemotedrvlet.UiendReply(szReport, szReply, szButton, szSettings);
    }

    //////////////////////////////////////////
    // virtual methods

    protected virtual void Dispose(bool a_blDisposing)
    {
      // Runs for both Dispose and the finalizer. The field is cleared after disposing, so a second
      // call does nothing.
      if (m_appdriverinterface != null)
      {
        m_appdriverinterface.Dispose();
        m_appdriverinterface = null;
      }
    }

    //////////////////////////////////////////
    // protected methods
    private ExitCode Init(object a_objectDrvletThis, string[] a_aszArgs,Settings a_settingsConfig)
    {
      // Order matters: the identity is parsed before RemoteRun needs it, and Oslib is initialized
      // before the config is read. Settings are loaded before Initialize and before the decision
      // to show the UI. Each early return passes back its own exit code.
      string szTask = "";
      string szReply = "";
      string szReport, szFile;
      int nLine;

      m_settingsConfig = a_settingsConfig;
      // Registers the virtual ShowCoreError as the handler MessageBoxExit calls for core errors.
      MessageBoxExit.Register(ShowCoreError);

      //////////////////////////////////////////
      // SECOND := it reads the command line

      // get the command line content
      Assembly assemblyDrvlet = Assembly.GetEntryAssembly();
      // GetEntryAssembly returns null when the process was started from unmanaged code.
      // Oslib.Initialize needs the assembly.
      if (assemblyDrvlet == null)
      {
        return ExitCode.Unexpected;
      }

      foreach (string szArg in a_aszArgs)
      {
        // --identity={xml} to provide the drvlet its identity (primarily for --satellite running drvlets)
        string[] aszArg = szArg.Split(new char[] { '=' }, 2);
        // Each argument is split at its first '=' only, so a value may itself contain '='. For
        // example, --identity={identity}{addr}h{/addr}{/identity} becomes
        // <identity><addr>h</addr></identity>. The base64 form is decoded as UTF-8, and when
        // several identity arguments appear the last one wins.
        switch (aszArg[0])
        {
          case "--identity":
            szTask = aszArg[1].Replace('{', '<').Replace('}', '>');
            break;
          case "--identityb64":
            byte[] rgBytes = Convert.FromBase64String(aszArg[1]);
            szTask = Encoding.UTF8.GetString(rgBytes);
            break;
          default:
            break;
        }
      }
      // Without an identity element the address stays unset, and RemoteRun later fails with
      // MissingArgument.
      if (szTask.Contains("<identity>"))
      {
        m_szSocketAddr = Oslib.XmlGetContent(szTask, "addr");
        m_szSocketPort = Oslib.XmlGetContent(szTask, "port");
      }

      //////////////////////////////////////////
      // THIRD := setup oslib
      if (!Oslib.Initialize(a_objectDrvletThis, assemblyDrvlet, Oslib.DrvletType.app))
      {
        return ExitCode.OslibFailed;
      }
      szReply = Oslib.Interfaceopen();
      if (!Oslib.XmlIsStatusSuccess(szReply))
      {
        return ExitCode.OslibFailed;
      }

      // ok.  if we made it this far i guess oslib is setup...
      //      + show some progress
      CfgmgrDataLanguage.SetUiLanguage(false);
      FormResources.MessageBoxCaption = FormResources.String("Title", Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle));

      // Each Init starts a fresh queue, so events pushed before this are dropped.
      m_lszEvents = new List<string>();

      // Scanner settings come from the configuration manager only when a config key is set. The
      // scanner config is asked for only if loading the scanner succeeded. Its config content is
      // stored and applied only if that request also succeeded.
      if (!string.IsNullOrEmpty(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey)))
      {
        CfgmgrData cfgmgrdata = new CfgmgrData();

        // cfg manager ini for eosmgr... it's currently the only drvlet that allows a running drvlet (weird)
        // if (we are in this block) then eosmgr is calling us (when it says it shouldn't)
        // otherwise, existing crash protection in cfgmgr seems to cover this thread too
        szReply = cfgmgrdata.Open("");
        if (Oslib.XmlIsStatusSuccess(szReply))
        {
          szReply = cfgmgrdata.LoadScanner(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir));
          if (Oslib.XmlIsStatusSuccess(szReply))
          {
            szReply = cfgmgrdata.GetScannerConfig(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir),
                                                  Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model),
                                                  Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey));
          }
          if (Oslib.XmlIsStatusSuccess(szReply))
          {
            szReply = Oslib.XmlGetContent(szReply, "config");
            Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.cfgmgrdata, szReply);
            Oslib.CfgUpdateCfgmgrdataSettings(szReply, Oslib.DrvletType.none);
          }
          cfgmgrdata.Close();
        }
      }

      // dl_setconfigcwl is relevant in config mode
      if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
      {
        // Config mode starts from empty settings XML, and app mode from the stored drvlet
        // settings.
        UiMode = UiModes.Plugin;
        IntptrApp = IntPtr.Zero;
        m_settingsConfig?.InitializeFromXml("");
      }
      else
      {
        UiMode = UiModes.App;
        IntptrApp = IntPtr.Zero;
        m_settingsConfig?.InitializeFromXml(Oslib.CfgGetDrvletSettings(Oslib.DrvletType.none));
      }
      //      + let the drvlet have custom initialization requirements
      bool blHandledStartup = false;
      // A subclass may set blHandledStartup to skip the open thread and the settings UI.
      // RunScanRun then returns Unexpected because no open thread exists.
      ExitCode exitcode = Initialize(a_aszArgs, ref blHandledStartup);
      if (exitcode != ExitCode.NoError)
      {
        szReply = "drvlet did not initialize";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 943;
        Oslib.LogError(szReply, szFile, nLine);
        Oslib.Interfaceclose();
        return exitcode;
      }

      // FOURTH := start a thread to open/close a hid/raw interface for responsiveness
      // so this can be done hrere while we wait for more instructions from the caller
      if (!blHandledStartup)
      {
        // The driver opens on this thread while the settings dialog below may be up, so both run
        // at once.
        m_threadRunScanOpen = new System.Threading.Thread(RunScanOpen);
        m_threadRunScanOpen.Start();

        // FIFTH := check if we need to show settings ui to compile settings (rather than waiting for caller instructions)
        if (UiMode == UiModes.App)
        {
          // 1. settings say let's do this.
          //    + if they say nothing, or if they say dont show... fallback to 2) below
          bool blShowUi = false;

          // A showsettings setting shows the form only if it is a bool and passes
          // Oslib.ShowUiAllowed. A missing or differently typed setting falls through to the
          // validity check.
          ISettingType setting = m_settingsConfig?.Find("showsettings");
          if (setting != null)
          {
            if (setting is SettingTypeBool boolshowsettings)
            {
              if (Oslib.ShowUiAllowed(boolshowsettings.Value))
              {
                szReport = "show ui - settings said to";
                szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
                nLine = 968;
                Oslib.LogDebug(szReport, szFile, nLine);
                blShowUi = true;
              }
            }
          }
          // 2. settings say there may be a problem, so show settings ui (since this is a scan intercept)
          //    + if settings are valid, OR if the ui is for configuration, skip
          if (!blShowUi && m_settingsConfig != null && !m_settingsConfig.Validate(true, false, out szReply))
          {
            szReport = "show ui - settings invalid";
            szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
            nLine = 977;
            Oslib.LogDebug(szReport, szFile, nLine);
            blShowUi = true;
          }

          if (blShowUi)
          {
            BaseForm baseform = CreateUi();
            if (baseform != null)
            {
              // Any result other than OK ends startup: the open thread is joined and the driver
              // closed before CreateUiFailed is returned. A null form from CreateUi is skipped and
              // startup goes on.
              if (baseform.ShowDialog() != DialogResult.OK)
              {
                RunScanClose();
                Oslib.Interfaceclose();
                return ExitCode.CreateUiFailed;
              }
            }
          }

          // puts up a please wait window until all aspects of this drvlet's scanning cycle has been setup
          // RunScanOpen/RunScanClose kills this message
          szReport = "show please wait";
          szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
          nLine = 993;
          Oslib.LogDebug(szReport, szFile, nLine);
          // Exit hides this message.
          MessageModaless.Show(FormResources.String("Initializing"));
        }
      }

      // Done
      return ExitCode.NoError;
    }

    // make an window that we can show.. and return
    // it is the callers job to delete it after it is closed...
    private void AppUiThread()
    {
      // Body of the form thread started by UibeginPre. Reading Handle forces the window to be
      // created, so UibeginPre's poll can end before ShowDialog runs. ShowDialog then blocks this
      // thread until UiendPre closes the form.
      string szReport = "ui thread started";
      string szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
      int nLine = 1009;
      Oslib.LogDebug(szReport, szFile, nLine);

      m_baseform = CreateUi();
      if (m_baseform == null)
      {
        szReport = "no form was created";
        szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\App.cs";
        nLine = 1016;
        Oslib.LogError(szReport, szFile, nLine);
        return;
      }
      m_intptrUi = m_baseform.Handle;
      m_baseform.ShowDialog();
    }

    //////////////////////////////////////////
    // override methods
    private string RemoteEntryInit(ref string a_szTask)
    {
      // First stage of a task: it records caller details and settings, switches the UI mode, or
      // answers an eventlist get from the queue. Every path except a non-empty eventlist get
      // returns the pass-on reply.
      string szId = Oslib.XmlTaskGetCommand(a_szTask);
      switch (szId)
      {
        case "interfaceopen":
          Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callername, Oslib.XmlGetContent(a_szTask, "callername"));
          Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callerversion, Oslib.XmlGetContent(a_szTask, "versioncallername"));
          Oslib.CfgUpdateCfgmgrdataSettings(a_szTask, Oslib.GetCurrentDrvletType());
          break;
        case "get":
          // The oldest event is removed and sent as the reply. With an empty queue the get falls
          // through, and RemoteEntryEnd answers success.
          if (Oslib.XmlGetContent(a_szTask, "id") == "eventlist")
          {
            lock (m_lszEvents)
            {
              if (m_lszEvents.Count > 0)
              {
                string szEvent = m_lszEvents[0];
                m_lszEvents.RemoveAt(0);
                return szEvent;
              }
            }
          }
          break;
        case "uibegin": // needed for direct driver initialization
          Oslib.CfgUpdateCfgmgrdataSettings(a_szTask, Oslib.GetCurrentDrvletType());
          // uibegin carries the host window handle and the settings XML.
          OslibRemotedrvlet.UibeginGetValues(a_szTask, out IntPtr intptrApp, out string szSettings);
          UiMode = UiModes.Plugin;
          IntptrApp = intptrApp;
          m_settingsConfig?.InitializeFromXml(szSettings);
          m_blIsButtonlessUiEnd = false;
          break;
        case "uiend":
          UiMode = UiModes.Unknown;
          IntptrApp = IntPtr.Zero;
          m_blIsButtonlessUiEnd = true;
          break;
        case "interfaceclose":
        default:
          break;
      }
      // caller will get this reply, and next thing we'll get back are actual caller commands
      // (so there's no need for the previously given reply from this, to our end task handler)
      return PreRemoteEntryProcessTask();
    }

    private string RemoteEntryEnd(string a_szTask)
    {
      // Last stage: uibegin and uiend open or close the settings form, and every other command
      // gets a plain success status.
      string szId = Oslib.XmlTaskGetCommand(a_szTask);
      switch (szId)
      {
        case "uibegin": // needed for application driver initialization
          return UibeginPre();
        case "uiend":
          return UiendPre();
        case "interfaceopen":
        case "get":
        case "interfaceclose":
        default:
          break;
      }
      return Oslib.XmlTaskGenerateReportStatus("success");
    }

    // callback's job: setup context with the system... e.g., show a form
    protected virtual ExitCode Initialize(string[] a_aszArgs, ref bool a_blHandledStartup)
    {
      // The default does nothing and leaves a_blHandledStartup false, so Init starts the open
      // thread.
      return ExitCode.NoError;
    }

    protected virtual ExitCode Cleanup(ExitCode a_exitcode)
    {
      // The default keeps the exit code; Exit uses whatever this returns.
      return a_exitcode;
    }

    protected virtual AppDriverInterface CreateDriverInterface()
    {
      // if there actually wasn't an ui, 
      // the driver interface must have been created (as expected) by App.Init
      string szReport = "an ui is expected, but App.cs did not provide an override for CreateDriverInterface()";
      // The null return makes RunScanOpen close Oslib and record Unexpected.
      string szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\AppVirtual.cs";
      int nLine = 66;
      Oslib.LogError(szReport, szFile, nLine);
      return null;
    }

    protected virtual BaseForm CreateUi()
    {
      // Returning null makes AppUiThread log and leave the handle zero, and makes Init skip its
      // dialog.
      string szReport = "an ui is expected, but App.cs did not provide an override for this CreateUi()";
      string szFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\AppVirtual.cs";
      int nLine = 78;
      Oslib.LogError(szReport, szFile, nLine);
      return null;
    }

    protected virtual string PreRemoteEntry(ref string a_szTask)
    {
      // The default passes every task on to RemoteEntryEnd.
      return PreRemoteEntryProcessTask();
    }

    protected virtual string PostRemoteEntry(string a_szTask, string a_szReply)
    {
      // The default sends the reply unchanged.
      return a_szReply;
    }

    protected virtual bool ShowCoreError(string a_szReply, string a_szCommand, string a_szText)
    {
      // Registered with MessageBoxExit in Init; the default returns false.
      return false;
    }
  }
}

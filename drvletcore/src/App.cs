using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Microsoft;
using Microsoft.CSharp;

namespace drvletcore
{
	public class App : IDisposable
	{
		public static Core.UiModes UiMode { get; set; } = Core.UiModes.Unknown;
		public static IntPtr IntptrApp { get; set; } = IntPtr.Zero;

		/// <summary>
		/// Written on the UI thread and polled from the task thread, so it is volatile.
		/// </summary>
		private volatile IntPtr m_intptrUi = IntPtr.Zero;
		private BaseForm m_baseform;
		private Thread m_threadUi;
		private AppDriverInterface m_appdriverinterface = null;

		private ExitCode m_exitcodeRunScanOpenStatus = ExitCode.NoError;
		private Thread m_threadRunScanOpen;

		private Settings m_settingsConfig = null;

		private List<string> m_lszEvents = new List<string>();

		private OslibEvent m_eventCfgmgr;

		private OslibSocket m_socketCaller;
		private string m_szSocketAddr;
		private string m_szSocketPort;

		private bool m_blIsRunning = false;
		private bool m_blIsButtonlessUiEnd = false;

		public static string PreRemoteEntryProcessTask()
		{
			return "<preremoteentryprocesstask><status>success</status></preremoteentryprocesstask>";
		}

		/* Run the drvlet: initialize, scan and exit. */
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

		public App()
		{
		}

		~App()
		{
			Dispose(false);
		}

		/* Implement IDisposable.Dispose(). */
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/* Read and remove events from the event list. */
		public string DrvletEventListPop(bool a_blRemoveFirstEvent = true)
		{
			string szEvent = "";

			lock (m_lszEvents)
			{
				if (m_lszEvents.Count > 0)
				{
					szEvent = m_lszEvents[0];

					if (a_blRemoveFirstEvent == true)
					{
						m_lszEvents.RemoveAt(0);
					}
				}
			}

			return szEvent;
		}

		/* Push an event to the drvlet event list. */
		public void DrvletEventListPush(string a_szEvent, string a_szValue)
		{
			string szEvent = null;
			bool blPushTask = true;
			/* If the event triggered when the button was pressed. */
			if (a_szEvent == "uibutton")
			{
				szEvent =
					Oslib.XmlTaskBegin() +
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

			/* If the event triggered when the an image was available. */
			if (a_szEvent == "imageavailable")
			{
				szEvent =
					Oslib.XmlTaskBegin() +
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
			}

			// Only uibutton and imageavailable are recognised, and any other event name is
			// ignored.
			if (string.IsNullOrEmpty(szEvent))
			{
				return;
			}

			/* Add the task to the queue. */
			lock (m_lszEvents)
			{
				// At most one imageavailable event is queued at a time, and a duplicate is
				// dropped. uibutton events are always queued.
				if (a_szEvent == "imageavailable")
				{
					/* Check to see if there's an existing 'imageavailable' in the queue and don't add another. */
					for (int iEventIndex = 0; iEventIndex < m_lszEvents.Count; iEventIndex++)
					{
						if (m_lszEvents[iEventIndex].Contains("<event>imageavailable</event>"))
						{
							blPushTask = false;
							break;
						}
					}
				}

				if (blPushTask == true)
				{
					m_lszEvents.Add(szEvent);
				}
			}

			// The waiting side is signalled only when an event was actually queued. Until an
			// interfaceopen task supplies a drvletevent handle, this handle is null and nothing is
			// signalled.
			if (blPushTask == true)
			{
				m_eventCfgmgr?.Set();
			}
		}

		public bool IsButtonlessUiend()
		{
			return m_blIsButtonlessUiEnd;
		}

		/* Open the scan run driver interface; runs on its own thread. */
		private void RunScanOpen()
		{
			Oslib.LogDebug("create AppDriverInterface");
			m_appdriverinterface = CreateDriverInterface();
			if (m_appdriverinterface == null)
			{
				Oslib.Interfaceclose();
				m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
				return;
			}

			// In config mode only the interface object is created. Opening the driver is left to
			// remote tasks handled by RemoteRun.
			if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
			{
				m_exitcodeRunScanOpenStatus = ExitCode.NoError;
				return;
			}

			if (m_appdriverinterface == null)
			{
				Oslib.LogError("AppDriverInterface not set...");
				m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
				return;
			}

			ExitCode status;
			status = m_appdriverinterface.Init(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.pathdriverextdll), null, "DriverEntry");
			if (status != ExitCode.NoError)
			{
				Oslib.LogError("AppDriverInterface initialize failed...");
				m_exitcodeRunScanOpenStatus = status;
				return;
			}

			/* Open the driver. */
			string szReply;
			string szStatus;
			// The order is Init, then Interfaceopen, then Sessionbegin. The first failure records
			// its code and stops.
			szReply = m_appdriverinterface.Interfaceopen();
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				szStatus = Oslib.XmlGetStatus(szReply);
				Oslib.LogError(szStatus);
				m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
				return;
			}

			szReply = m_appdriverinterface.Sessionbegin();
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				szStatus = Oslib.XmlGetStatus(szReply);
				Oslib.LogError(szStatus);
				m_exitcodeRunScanOpenStatus = ExitCode.Unexpected;
				return;
			}

			m_exitcodeRunScanOpenStatus = ExitCode.NoError;
		}

		/* Wait until device open and scan begin are complete. */
		private ExitCode RunScanRun()
		{
			string szReply;
			string szStatus;
			if (m_threadRunScanOpen == null)
			{
				Oslib.LogError("The RunScanOpen thread wasn't created...");
				return ExitCode.Unexpected;
			}

			m_threadRunScanOpen.Join();
			m_threadRunScanOpen = null;

			if (m_exitcodeRunScanOpenStatus != ExitCode.NoError)
			{
				Oslib.LogError("RunScanOpen failed..." + m_exitcodeRunScanOpenStatus.ToString());
				RunScanClose();
				return m_exitcodeRunScanOpenStatus;
			}

			if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
			{
				/* RemoteRun handles running through scan run for remote use cases. */
				return RemoteRun();
			}

			/* When running as native, RemoteRun is not called so we need to perform the scan run steps here. */
			if (m_appdriverinterface == null)
			{
				Oslib.LogError("AppDriverInterface not set...");
				RunScanClose();
				return ExitCode.Unexpected;
			}

			/* Activate the UI by setting the uiprogress=true as soon as we kick off the scanbegin. */
			szReply = m_appdriverinterface.SetId("uiprogress", "true");
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				szStatus = Oslib.XmlGetStatus(szReply);
				Oslib.LogError(szStatus);
				RunScanClose();
				return ExitCode.Unexpected;
			}

			szReply = m_appdriverinterface.Scanbegin();
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				szStatus = Oslib.XmlGetStatus(szReply);
				Oslib.LogError(szStatus);
				RunScanClose();
				return ExitCode.ScanbeginFailed;
			}

			/* tell driverext to wait for scan status complete. */
			m_appdriverinterface.WaitUntilScanningIsComplete();

			RunScanClose();
			return ExitCode.NoError;
		}

		/* Close the scan run driver interface. */
		private ExitCode RunScanClose()
		{
			/* If the thread object still exists, we're trying to exit too early.  Wait for the open thread to exit first. */
			if (m_threadRunScanOpen != null)
			{
				m_threadRunScanOpen.Join();
				m_threadRunScanOpen = null;
			}

			// Config mode returns without closing the driver, because RemoteRun closes the Oslib
			// interface itself.
			if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
			{
				return ExitCode.NoError;
			}

			if (m_appdriverinterface == null)
			{
				Oslib.LogError("AppDriverInterface not set...");
				return ExitCode.Unexpected;
			}

			/* Tell driverext to return all images if it can.  This puts the responsibility on driverext
			 * to free image memory.
			 */
			m_appdriverinterface.Scanend(true);
			// Teardown runs in the reverse order of opening: scan, then session, then interface.
			m_appdriverinterface.Sessionend();
			m_appdriverinterface.Interfaceclose();

			if (string.IsNullOrEmpty(m_appdriverinterface.LastChanceStatus()) != true)
			{
				string szReply = Oslib.XmlGenerateReplyStatus(m_appdriverinterface.LastChanceStatus(), "");
				string szScanFrom = "";
				string szCommand = "";
				MessageBoxExit.ShowCoreError(szReply, szScanFrom, szCommand, false);
			}

			Oslib.Interfaceclose();

			return ExitCode.NoError;
		}

		/* Call the drvlet's uiend function and exit. */
		private void Exit(ExitCode a_exitcode)
		{
			// The wait message is hidden before Cleanup, and Cleanup may replace the exit code.
			// UiendPre then closes any settings form that is still open.
			MessageModaless.Hide();
			a_exitcode = Cleanup(a_exitcode);
			UiendPre();
			Oslib.Exit((int)a_exitcode);
		}

		public ExitCode RemoteRun()
		{
			string szReply;
			string szCommand;
			string szUnprocessed = "";

			string szRemoteEntryInitReply;

			if (String.IsNullOrEmpty(m_szSocketAddr) || string.IsNullOrEmpty(m_szSocketPort))
			{
				Oslib.LogError("programemr error - addr or port not set");
				return ExitCode.MissingArgument;
			}

			m_socketCaller = new OslibSocket();
			szReply = m_socketCaller.Connect(m_szSocketAddr, m_szSocketPort, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp), "drvlet");
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				Oslib.LogError("Connect failed..." + szReply);
				return ExitCode.SocketConnectFailed;
			}

			m_blIsRunning = true;
			while (m_blIsRunning)
			{
				try
				{
					string szTask;
					szReply = m_socketCaller.ReadTask(out szTask);
					if (Oslib.XmlIsStatusSuccess(szReply) != true)
					{
						Oslib.LogError("ReadTask failed..." + szReply);
						m_blIsRunning = false;
						continue;
					}

					if (string.IsNullOrEmpty(szTask))
					{
						continue;
					}

					while (true)
					{
						szTask = szUnprocessed + szTask;
						// A read can hold part of a task, one task, or several, so text left over
						// from earlier reads is put in front before looking for the task end
						// marker; each pass of this loop handles exactly one complete task.
						int iTaskEndOffset = szTask.IndexOf(Oslib.XmlTaskEnd());
						if (iTaskEndOffset < 0)
						{
							szUnprocessed = szTask;
							break;
						}

						// The buffer is treated as a single task when at most one character
						// follows the end marker. For example, with the marker at offset 40, a
						// marker length of 10 and a buffer length of 51, 40+10+1 >= 51, so the
						// trailing character stays in the task and nothing is kept. At length 60,
						// characters 50 to 59 become the remainder and the task is cut to 50
						// characters.
						if (iTaskEndOffset + Oslib.XmlTaskEnd().Length + 1 >= szTask.Length)
						{
							szUnprocessed = "";
						} else
						{
							// Leading newlines are stripped so the next task starts at its own
							// text rather than at the separator.
							szUnprocessed = szTask.Substring(iTaskEndOffset + Oslib.XmlTaskEnd().Length).TrimStart(new Char[] { '\n' });
							szTask = szTask.Remove(iTaskEndOffset + Oslib.XmlTaskEnd().Length);
						}

						szCommand = Oslib.XmlTaskGetCommand(szTask);

						/* Do any necessary handling of the task commands. */
						szRemoteEntryInitReply = RemoteEntryInit(ref szTask);
						// Each stage passes the task on by returning the exact sentinel string,
						// compared by value. Any other reply stops the chain and becomes the
						// answer, so a stage that handles a command must not return the sentinel.
						if (szRemoteEntryInitReply == App.PreRemoteEntryProcessTask())
						{
							/* App specific handling of the task commands. */
							szRemoteEntryInitReply = PreRemoteEntry(ref szTask);
							if (szRemoteEntryInitReply == App.PreRemoteEntryProcessTask())
							{
								/* Handling of the task commands that are unique to the drvlet. */
								szRemoteEntryInitReply = RemoteEntryEnd(szTask); ;
							}
						}

						szReply = PostRemoteEntry(szTask, szRemoteEntryInitReply);

						// The event handle is opened after the reply is built but before it is
						// written, so it exists by the time the caller can push or read events.
						if (szCommand == "interfaceopen")
						{
							string szDrvletEventCfgMgrFd = Oslib.XmlGetContent(szTask, "drvletevent");
							if (string.IsNullOrEmpty(szDrvletEventCfgMgrFd) != true)
							{
								m_eventCfgmgr = new OslibEvent();
								m_eventCfgmgr.Open(szDrvletEventCfgMgrFd);
							}
						}

						szReply = m_socketCaller.Write(szReply);
						if (Oslib.XmlIsStatusSuccess(szReply) != true)
						{
							Oslib.LogError("Write failed..." + szReply);
							m_blIsRunning = false;
							break;
						}

						// The loop ends only after the interfaceclose reply has been written, so
						// the caller always receives it.
						if (szCommand == "interfaceclose")
						{
							m_blIsRunning = false;
							break;
						}

						szTask = "";

						// Another pass runs only if the remainder already holds a full task;
						// otherwise the loop waits for the next socket read.
						if (szUnprocessed.Contains(Oslib.XmlTaskEnd()) != true)
						{
							break;
						}
					}
				} catch
				{
					m_blIsRunning = false;
					break;
				}
			}

			m_eventCfgmgr?.Close();

			/* Normally the socket is disconnected on the Java end and the close below will
			 * not matter.  If the user closed the connection on their end, the close below
			 * will send the tcp close.  However, in the case of a programepr call it will
			 * not since the process exit will handle the tcp close.  In that case the Java
			 * application using the drvlet will not know that the scanning has terminated.
			 * This bit of overkill will help in that regard.
			 */
			m_socketCaller?.Close();
			Oslib.Interfaceclose();

			/* Force .NET to run its garbage collector to release COM object. */
			GC.Collect();

			return ExitCode.NoError;
		}

		/* Do any processing that's needed for the ScanbeginPre from scanbegin. */
		public string ScanbeginPre(ref string a_szTask, out bool a_blOkToScan)
		{
			/* Are the settings valid for scanning? */
			if (m_settingsConfig != null)
			{
				string szMessage;
				// On failure the error is shown and a fail report is returned with a_blOkToScan
				// false. When there are no settings, scanning is always allowed.
				if (m_settingsConfig.Validate(true, true, out szMessage) != true)
				{
					MessageBox.ShowErrorScan(szMessage, MessageBox.ExitButton.Exit, "", null);
					a_blOkToScan = false;
					string szStatus = "fail";
					string szMessageFailure = null;
					string szErrorType = null;
					return Oslib.XmlTaskGenerateReportStatus(szStatus, szMessageFailure, szErrorType, true);
				}
			}

			/* Don't do anything special in the driverext special entry for preprocessing a task. */
			a_blOkToScan = true;
			return Driverext.PreDriverEntryProcessTask();
		}

		/* Do any processing that's needed for the UibeginPre from uibegin. */
		public string UibeginPre()
		{
			Oslib.LogDebug("show our settings ui");

			/* Start a thread to keep the ui responsive. */
			m_intptrUi = IntPtr.Zero;

			m_threadUi = new Thread(AppUiThread);
			// Windows Forms requires a single-threaded apartment on the thread that owns the form.
			m_threadUi.SetApartmentState(ApartmentState.STA);
			m_threadUi.Start();

			/* Wait for the gui to be built. */
			for (int iLoop = 0; ((m_intptrUi == IntPtr.Zero) && (iLoop < 10)); iLoop++)
			{
				Thread.Sleep(100);
			}

			string szUiBeginStatus = "success";

			return OslibRemotedrvlet.UibeginReply(szUiBeginStatus, m_intptrUi);
		}

		/* Do any processing that's needed for the UiendPre from uiend. */
		public string UiendPre()
		{
			Oslib.LogDebug("close our settings ui");

			string szUiButton = "cancel";

			/* Close the form if it exsits */
			if (m_baseform != null)
			{
				// The button is read before the form closes. If no form exists, the reported
				// button stays "cancel".
				szUiButton = m_baseform.UiButton;
				try
				{
					// Close has to run on the thread that owns the form, so it is marshalled
					// through Invoke.
					m_baseform.Invoke(new MethodInvoker(delegate
					{
						m_baseform.Close();
					}));
				}
				catch (Exception except)
				{
					Oslib.LogError("unable to close the form, may already be gone: " + except.Message);
				}

				try
				{
					if (m_threadUi != null)
					{
						m_threadUi.Join();
						m_threadUi = null;
					}
				}
				catch (Exception except)
				{
					Oslib.LogError("unable to terminate the form's thread: " + except.Message);
				}
				m_threadUi = null;
				m_baseform = null;
			}

			string szUiEndReason = "";
			string szUiEndStatus = "success";
			string szSettingsConfig = m_settingsConfig?.GetXml() ?? "";

			return OslibRemotedrvlet.UiendReply(szUiEndReason, szUiEndStatus, szUiButton, szSettingsConfig);
		}

		protected virtual void Dispose(bool a_blDisposing)
		{
			// Both Dispose and the finalizer release the driver interface. Clearing the field
			// makes a second call do nothing.
			if (m_appdriverinterface != null)
			{
				m_appdriverinterface.Dispose();
				m_appdriverinterface = null;
			}
		}

		private ExitCode Init(object a_objectDrvletThis, string[] a_aszArgs, Settings a_settingsConfig)
		{
			string szIdentity = "";
			string szReply = "";

			m_settingsConfig = a_settingsConfig;

			MessageBoxExit.Register(ShowCoreError);

			/* Read up the cmd arguments to find what we need. */
			Assembly assembly = Assembly.GetEntryAssembly();
			if (assembly == null)
			{
				return ExitCode.Unexpected;
			}

			foreach (string szArg in a_aszArgs)
			{
				// Splits on the first '=' only, so a value may itself contain '='.
				string[] aszArg = szArg.Split(new[] { '=' }, 2);
				string szArgKey = aszArg[0];
				switch (szArgKey)
				{
					case "--identity":
						// Braces stand in for angle brackets so that XML can be passed on the
						// command line.
						szIdentity = aszArg[1].Replace('{', '<').Replace('}', '>');
						break;

					case "--identityb64":
						byte[] data = System.Convert.FromBase64String(aszArg[1]);
						szIdentity = Encoding.UTF8.GetString(data);
						break;
				}
			}

			// Address and port are taken only from an identity element. Without them, RemoteRun
			// returns MissingArgument.
			if (szIdentity.Contains("<identity>"))
			{
				m_szSocketAddr = Oslib.XmlGetContent(szIdentity, "addr");
				m_szSocketPort = Oslib.XmlGetContent(szIdentity, "port");
			}

			if (!Oslib.Initialize(a_objectDrvletThis, assembly, Oslib.DrvletType.app))
			{
				return ExitCode.OslibFailed;
			}

			szReply = Oslib.Interfaceopen();
			if (Oslib.XmlIsStatusSuccess(szReply) != true)
			{
				return ExitCode.OslibFailed;
			}

			CfgmgrDataLanguage.SetUiLanguage(false);
			FormResources.MessageBoxCaption = FormResources.String("Title", Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle));

			m_lszEvents = new List<string>();
			// Stored scanner settings are loaded only when a config key is set. A failed step
			// skips the rest silently, and the config data is closed once it has been opened.
			if (string.IsNullOrEmpty(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey)) != true)
			{
				CfgmgrData cfgmgrdata = new CfgmgrData();
				szReply = cfgmgrdata.Open("");
				if (Oslib.XmlIsStatusSuccess(szReply))
				{
					szReply = cfgmgrdata.LoadScanner(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir));
					if (Oslib.XmlIsStatusSuccess(szReply))
					{
						szReply = cfgmgrdata.GetScannerConfig(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.configkey));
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

			// Config mode starts with empty settings and waits for uibegin to supply them. Native
			// mode reads its settings inline from the configuration.
			if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
			{
				UiMode = Core.UiModes.Plugin;
				IntptrApp = IntPtr.Zero;
				m_settingsConfig?.InitializeFromXml("", true);
			} else
			{
				/* In non-remote mode the drvlet is provided it's settings inline. */
				UiMode = Core.UiModes.App;
				IntptrApp = IntPtr.Zero;
				m_settingsConfig?.InitializeFromXml(Oslib.CfgGetDrvletSettings(Oslib.DrvletType.none));
			}

			bool blHandledStartup = false;
			ExitCode exitcode = Initialize(a_aszArgs, ref blHandledStartup);
			if (exitcode != ExitCode.NoError)
			{
				Oslib.LogError("drvlet did not initialize");
				Oslib.Interfaceclose();
				return exitcode;
			}

			/* Can the program continue? */
			if (blHandledStartup != true)
			{
				/* The RunScanOpen is what opens the driver interface. */
				m_threadRunScanOpen = new Thread(RunScanOpen);
				m_threadRunScanOpen.Start();
			
				/* Only when running as a native app are we expected to show the ui. */
				if (UiMode == Core.UiModes.App)
				{
					/* By default we will not show the ui.  We will show the ui
					 * if the settings have an explicit showsettings of true. Or,
					 * if the scan settings are evaluated as not valid. */
					bool blShowUi = false;

					/* What do the settings say? */
					ISettingType setting = m_settingsConfig?.Find("showsettings");
					if (setting != null)
					{
						SettingTypeBool setting_typebool = setting as SettingTypeBool;

						if (setting_typebool != null)
						{
							if (Oslib.ShowUiAllowed(setting_typebool.Value))
							{
								Oslib.LogDebug("show ui - settings said to");
								blShowUi = true;
							}
						}
					}

					/* Is the scan available from the settings? */
					if (m_settingsConfig != null)
					{
						string szSettingsErrorMessage;
						if (m_settingsConfig.Validate(true, false, out szSettingsErrorMessage) != true)
						{
							Oslib.LogDebug("show ui - settings invalid");
							blShowUi = true;
						}
					}

					if (blShowUi == true)
					{
						BaseForm baseform = CreateUi();
						// A null form means no dialog is shown and the scan goes ahead. Any result
						// other than OK waits for the open thread and closes the driver.
						if ((baseform != null) && (DialogResult.OK != baseform.ShowDialog()))
						{
							RunScanClose();
							Oslib.Interfaceclose();
							return ExitCode.CreateUiFailed;
						}
					}

					Oslib.LogDebug("show please wait");
					MessageModaless.Show(FormResources.String("Initializing"));
				}
			}

			return ExitCode.NoError;
		}

		/* Is just like Winmain for the ui thread. */
		private void AppUiThread()
		{
			Oslib.LogDebug("ui thread started");
			m_baseform = CreateUi();
			if (m_baseform == null)
			{
				Oslib.LogError("no form was created");
				return;
			}

			m_intptrUi = m_baseform.Handle;

			// ShowDialog runs this thread's message loop and returns only when the form closes.
			// UiendPre's Join depends on this.
			m_baseform.ShowDialog();
		}

		/* Do remote setup for any of the entry commands. */
		private string RemoteEntryInit(ref string a_szTask)
		{
			string szCommand = Oslib.XmlTaskGetCommand(a_szTask);
			switch (szCommand)
			{
				case "interfaceopen":
					/* Save off information about the caller. */
					Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callername, Oslib.XmlGetContent(a_szTask, "callername"));
					Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.callerversion, Oslib.XmlGetContent(a_szTask, "versioncallername"));
					Oslib.CfgUpdateCfgmgrdataSettings(a_szTask, Oslib.GetCurrentDrvletType());

					return PreRemoteEntryProcessTask();

				case "get":
					if (Oslib.XmlGetContent(a_szTask, "id") == "eventlist")
					{
						// A queued event is returned as the whole reply. That reply is not the
						// sentinel, so the rest of the chain is skipped. With an empty queue,
						// RemoteEntryEnd produces a plain success report.
						lock (m_lszEvents)
						{
							/* Check for and return an item from the list. */
							if (m_lszEvents.Count > 0)
							{
								string szEvent = m_lszEvents[0];
								m_lszEvents.RemoveAt(0);
								return szEvent;
							}
						}
					}

					return PreRemoteEntryProcessTask();

				case "uibegin":
					/* call the includer files xml setting handler */
					Oslib.CfgUpdateCfgmgrdataSettings(a_szTask, Oslib.GetCurrentDrvletType());

					/* Get the uiparent pointer from the uibegin task. */
					OslibRemotedrvlet.UibeginGetValues(a_szTask, out IntPtr intptrApp, out string szSettings);
					UiMode = Core.UiModes.Plugin;
					IntptrApp = intptrApp;
					m_settingsConfig?.InitializeFromXml(szSettings);

					// uiend sets this flag and uibegin clears it, so IsButtonlessUiend reports
					// whether the last UI session was ended by task rather than by a button.
					m_blIsButtonlessUiEnd = false;
					break;

				case "uiend":
					UiMode = Core.UiModes.Unknown;
					IntptrApp = IntPtr.Zero;
					m_blIsButtonlessUiEnd = true;
					break;
			}

			return PreRemoteEntryProcessTask();
		}

		/* Do remote trailing code for any of the entry commands. */
		private string RemoteEntryEnd(string a_szTask)
		{
			string szCommand = Oslib.XmlTaskGetCommand(a_szTask);
			switch (szCommand)
			{
				case "uibegin":
					return UibeginPre();

				case "uiend":
					return UiendPre();

				/* Let these just fall through as unknown for now... */
				case "interfaceopen":
				case "get":
				case "interfaceclose":
				default:
					string szStatus = "success";
					string szMessageFailure = null;
					string szErrorType = null;
					return Oslib.XmlTaskGenerateReportStatus(szStatus, szMessageFailure, szErrorType, true);
			}
		}

		/* Initialize() is intended as a virtual call for system specific startup needs.  It is also
		 * intended to provide the ability to do initialization tasks that were outside the standard
		 * bounds that the base class expects.  For example, if a require comand line argument was
		 * missing the app could set a task result and return ExitCode.NoError indicating that the
		 * drvlet should exit without doing anything else.
		 */
		protected virtual ExitCode Initialize(string[] a_aszArgs, ref bool a_blHandledStartup)
		{
			return ExitCode.NoError;
		}

		/* Cleanup() is intended to provide a virtual call for system specific cleanup needs before exiting. */
		protected virtual ExitCode Cleanup(ExitCode a_exitcode)
		{
			return a_exitcode;
		}

		/* CreateDriverInterface() is a virtual call to create the app's driver interface.  It is
		 * intended to be implemented as a override by an app specific AppDriverInterfaceXXX object.
		 */
		protected virtual AppDriverInterface CreateDriverInterface()
		{
			Oslib.LogError("an ui is expected, but App.cs did not provide an override for CreateDriverInterface()");
			return null;
		}

		/* CreateUi() is a virtual call to create the app's ui.  It is intended to be implemented
		 * as a override by an app specific ui.
		 */
		protected virtual BaseForm CreateUi()
		{
			Oslib.LogError("an ui is expected, but App.cs did not provide an override for this CreateUi()");
			return null;
		}

		protected virtual string PreRemoteEntry(ref string a_szTask)
		{
			return PreRemoteEntryProcessTask();
		}

		protected virtual string PostRemoteEntry(string a_szTask, string a_szReply)
		{
			return a_szReply;
		}

		/* ShowCoreError() must be provided by the app to handle the specific core error messages
		 * that need to be displayed.
		 */
		protected virtual bool ShowCoreError(string a_szReply, string a_szCommand, string a_szText)
		{
			return false;
		}
	}
}

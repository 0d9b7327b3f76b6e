/*
 * Starts external programs and, for StartWithUi, keeps track of one child process with a visible
 * window at a time. All state is guarded by m_objLock: StartWithUi stops any previous child,
 * starts the new one and waits briefly for its main window. A background STA thread waits for the
 * child to exit, then cleans up and raises the caller's event on the form's UI thread. StopWithUi
 * and Dispose close the child's main window and kill its process tree if it does not exit within a
 * second.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace drvletcore
{
	public class OslibProcess : IDisposable
	{
		readonly private object m_objLock = new();
		// protected
		protected virtual void Dispose(bool a_blDisposing)
		{
			// Repeated Dispose calls do nothing.
			if (m_blDisposed)
			{
				return;
			}
			if (a_blDisposing)
			{
				lock (m_objLock)
				{
					StopWithUiNoLock();
				}
			}
			m_blDisposed = true;
		}

		// private
		private bool m_blDisposed = false;
		// to get feedback when the app closes and the window handle cannot be accessed any more
		private volatile Process m_process = null;
		private Thread m_thread = null;
		private Form m_form = null;
		private EventHandler m_eventhandler = null;
		// public
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		// a_szMessage - output that is set and also if failed
		public static bool Start(Process a_process, bool a_blKdsTopmost, out string a_szMessage)
		{
			// The static Start changes two environment variables only around the Start call and
			// restores them afterwards; the saved value is put back only if it was non-empty.
			bool bSuccess = true;
			a_szMessage = "";

			string strInfoB64 = "";
			if (a_blKdsTopmost)
			{
				strInfoB64 = Environment.GetEnvironmentVariable("KDS_DRVLETINFOB64") ?? "";
				Environment.SetEnvironmentVariable("KDS_DRVLETINFOB64", null);
				Environment.SetEnvironmentVariable("KDS_OSSERVICESARGUMENTSDISABLED", "1");
			}

			try
			{
				bSuccess = a_process.Start();
			}
			catch (Exception eException)
			{
				// Exceptions from Process.Start are turned into a false result and the message
				// text.
				a_szMessage = eException.Message;
				bSuccess = false;
			}

			if (a_blKdsTopmost)
			{
				Environment.SetEnvironmentVariable("KDS_OSSERVICESARGUMENTSDISABLED", null);
				if (!string.IsNullOrEmpty(strInfoB64))
				{
					Environment.SetEnvironmentVariable("KDS_DRVLETINFOB64", strInfoB64);
				}
			}

			return bSuccess;
		}

		// Start to start exe, work with it and eventually kill it
		// show only one instance per process
		public nint StartWithUi(string a_szExe, string a_szArguments, Form a_form, EventHandler a_eventhandler)
		{
			if (string.IsNullOrEmpty(a_szExe) && !OslibFile.Exists(a_szExe))
			{
				Oslib.LogError("no exe to start");
				return 0;
			}

			lock (m_objLock)
			{
				// Only one child is tracked per instance, so any earlier child is closed before a
				// new one is started.
				StopWithUiNoLock();
				m_process = new()
				{
					StartInfo = new()
					{
						Arguments = a_szArguments,
						FileName = a_szExe
					}
				};

				try
				{
					if (!m_process.Start())
					{
						Oslib.LogError("unable to start exe with ui");
						StopWithUiNoLock();
						return 0;
					}

					// thread for it to get the feedback once the window closes to also close the launcher
					m_form = a_form;
					m_eventhandler = a_eventhandler;
					// STA is set because the thread's work ends in a Windows Forms call.
					m_thread = new(ExeThread);
					m_thread.SetApartmentState(ApartmentState.STA);
					m_thread.Start(m_process);

					// Waits up to one second for the child to become idle and then polls in 100 ms
					// steps; i is reset while a main window handle exists, so the 10-step limit
					// only counts polls without a window, and the loop ends once
					// Oslib.IsDrvletDelay returns false.
					m_process.WaitForInputIdle(1000);
					m_process.Refresh();
					for (int i = 0; (Oslib.IsDrvletDelay(m_process.MainWindowHandle, true)) && (i < 10); i++)
					{
						if (m_process.MainWindowHandle != IntPtr.Zero)
						{
							i = 0;
						}
						Thread.Sleep(100);
						m_process.Refresh();
					}

					// Returns the child's main window handle, which can still be zero; 0 is also
					// returned on every failure.
					return m_process.MainWindowHandle;
				}
				catch (Exception eException)
				{
					Oslib.LogError("staring exe with ui failed: " + eException.Message);
					m_form = null;
					m_eventhandler = null;
					StopWithUiNoLock();
					return 0;
				}
			}
		}

		public void StopWithUi()
		{
			lock (m_objLock)
			{
				StopWithUiNoLock();
			}
		}

		/// <summary>
		/// The caller must already hold m_objLock.
		/// </summary>
		private void StopWithUiNoLock()
		{
			bool blRunning = false;
			try
			{
				// HasExited throws InvalidOperationException when no process was started, which is
				// treated as not running.
				blRunning = (m_process != null) && !m_process.HasExited;
			}
			catch (InvalidOperationException)
			{
				// the process was never started
			}

			if (blRunning)
			{
				bool exited = false;
				if (m_process.MainWindowHandle != IntPtr.Zero)
				{
					try
					{
						Oslib.LogDebug("tell process to close: " + m_process.Id);
						m_process.CloseMainWindow();
						exited = m_process.WaitForExit(1000);
						Oslib.LogDebug("process ended: " + exited);
					}
					catch
					{
						Oslib.LogError("could not send WM_CLOSE: " + m_process.Id);
					}
				}

				if (!exited)
				{
					// Kill(true) also ends the child's descendant processes.
					m_process.Kill(true);
				}
			}

			m_process?.Dispose();
			m_process = null;
			m_form = null;
			m_eventhandler = null;
		}

		private void ExeThread(object? a_object)
		{
			EventHandler? eventhandler;
			Form? formMessage;
			Process? process = a_object as Process;
			Oslib.LogDebug("waiting for exe to close");
			process?.WaitForExit();
			Oslib.LogDebug("exe has been closed");

			lock (m_objLock)
			{
				// Another StartWithUi or stop may have replaced or cleared m_process in the
				// meantime; in that case this thread's process is no longer tracked and nothing is
				// cleaned up or reported.
				if (!ReferenceEquals(process, m_process))
				{
					return;
				}
				// Form and handler are read before StopWithUiNoLock clears them.
				formMessage = m_form;
				eventhandler = m_eventhandler;
				StopWithUiNoLock();
			}

			// The handler runs after the lock is released, so it can call StopWithUi while Invoke
			// blocks this thread without a deadlock.
			if ((formMessage != null) && (eventhandler != null) && formMessage.IsHandleCreated && !formMessage.IsDisposed)
			{
				Oslib.LogDebug("notify caller that exe closed");
				formMessage?.Invoke(new MethodInvoker(() => { eventhandler?.Invoke(null, EventArgs.Empty); }));
			}
		}
	} // class
} // namespace drvletcore

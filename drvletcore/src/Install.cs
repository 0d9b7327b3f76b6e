using System;
using System.Reflection;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace drvletcore
{
	/// <summary>
	/// handle driver install steps
	/// </summary>
	public partial class Install : IDisposable
		{
		/// <summary>
		/// Set from --silent and passed to Initialize and DoInstall.
		/// </summary>
		private bool m_blSilent;

		/// <summary>
		/// Run happens only when Init succeeds, but Exit, and so Cleanup, always runs with the
		/// final code.
		/// </summary>
		public static void Program(Install a_install, String[] a_aszArgs)
			{
			// initialize the drvlet
			ExitCode ec = a_install.Init(a_install, a_aszArgs);
			if (ec == ExitCode.NoError)
				{
				// run drvlet
				ec = a_install.Run();
				}

			// exit
			a_install.Exit(ec);
			}


		/// <summary>
		/// constructor
		/// </summary>
		public Install()
			{
			}


		/// <summary>
		/// destructor
		/// </summary>
		~Install()
			{
			Dispose(false);
			}



		/// <summary>
		/// standard dispose
		/// </summary>
		public void Dispose()
			{
			Dispose(true);
			// Stops the finalizer from calling Dispose(false) after a full dispose.
			GC.SuppressFinalize(this);
			}


		/// <summary>
		/// standard dispose
		/// </summary>
		/// <param name="a_blDisposing"></param>
		protected virtual void Dispose(bool a_blDisposing)
			{
			}


		/// <summary>
		/// initialize the drvlet
		/// </summary>
		/// <param name="a_aszArgs"></param>
		private ExitCode Init(Object a_objectDrvletThis, String[] a_aszArgs)
			{
			// will be set during command line parsing
			m_blSilent = false;

			// parse the command line
			foreach (string szArg in a_aszArgs)
				{
				// Only the part before the first '=' is compared, so "--silent=yes" also sets
				// silent mode. The match is case-sensitive.
				string szSwitch = szArg.Split(new char[] { '=' }, 2)[0];
				if (szSwitch == "--silent")
					{
					m_blSilent = true;
					}
				}

			// initialize the native library
			Assembly assembly = Assembly.GetEntryAssembly();
			// GetEntryAssembly returns null when the process was started from unmanaged code.
			if (assembly == null)
				{
				return ExitCode.Unexpected;
				}
			if (Oslib.Initialize(a_objectDrvletThis, assembly, DrvletType) == false)
				{
				return ExitCode.Unexpected;
				}

			// open the interface
			string szResult = Oslib.Interfaceopen();
			if (Oslib.XmlIsStatusSuccess(szResult) == false)
				{
				return ExitCode.Unexpected;
				}

			// set the ui language
			CfgmgrDataLanguage.SetUiLanguage();

			// set the ui text
            FormResources.MessageBoxCaption = FormResources.String("Title", Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle));

			// notify of extra arguments
			ExitCode ec = Initialize(a_aszArgs, m_blSilent);
			if (ec != ExitCode.NoError)
				{
				Oslib.LogError("drvlet did not initialize");

				// Closed here because Run, which otherwise closes the interface, is skipped after
				// a failed Init.
				Oslib.Interfaceclose();
				return ec;
				}

			return ExitCode.NoError;
			}


		/// <summary>
		/// start running the drvlet
		/// </summary>
		private ExitCode Run()
			{
			// start running the install process
			ExitCode ec = DoInstall(m_blSilent);

			// close the interface
			Oslib.Interfaceclose();

			return ec;
			}


		/// <summary>
		/// exit the drvlet
		/// </summary>
		/// <param name="a_exitcode"></param>
		private void Exit(ExitCode a_exitcode)
			{
			// do any tidy up
			a_exitcode = Cleanup(a_exitcode);

			// exit with the correct code
			Oslib.Exit((int)a_exitcode);
			}


		/// <summary>
		/// the drvlet type given to Oslib
		/// </summary>
		protected virtual Oslib.DrvletType DrvletType => Oslib.DrvletType.install;


		/// <summary>
		/// initialize the drvlet
		/// </summary>
		/// <param name="a_aszArgs"></param>
		/// <returns></returns>
		protected virtual ExitCode Initialize(String[] a_aszArgs, bool a_blSilent)
			{
			// Returning anything but NoError skips DoInstall, and Cleanup still receives the code.
			return ExitCode.NoError;
			}


		/// <summary>
		/// perform tidy up before exit
		/// </summary>
		/// <param name="a_exitcode"></param>
		/// <returns></returns>
		protected virtual ExitCode Cleanup(ExitCode a_exitcode)
			{
			// The returned value becomes the process exit code.
			return a_exitcode;
			}


		/// <summary>
		/// install
		/// </summary>
		protected virtual ExitCode DoInstall(bool a_blSilent)
			{
			// nothing extra to do by default
			Oslib.LogDebug("no additional steps needed by this drvlet");
			return ExitCode.NoError;
			}


		} // end of class Install
	} // namespace drvletcore

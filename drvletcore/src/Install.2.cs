/*
 * Runs an install drvlet from start to end: Program calls Init, calls Run only when Init returns
 * NoError, and then calls Exit with whatever code resulted. Exit hands that code to Cleanup before
 * passing it to Oslib.Exit. Init reads the silent flag, sets up Oslib with the entry assembly,
 * opens the interface, sets the UI language and caption, and then calls the overridable
 * Initialize. The silent flag set in Init is read again by Run. The interface is closed either on
 * an Initialize failure or after DoInstall.
 */
using FrameworkReflection = System.Reflection;

namespace drvletcore
{
    public partial class Install : System.IDisposable
    {
        public static void Program(Install a_install, string[] a_aszArgs)
        {
            ExitCode code = a_install.Init(a_install, a_aszArgs);
            if (code == ExitCode.NoError)
            {
                code = a_install.Run();
            }

            a_install.Exit(code);
        }
    }

    public partial class Install
    {
        public Install()
        {
        }

        ~Install()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here; a subclass override gets true from Dispose and false from the
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool a_blDisposing)
        {
        }
    }

    public partial class Install
    {
        private bool m_blSilent;

        private ExitCode Init(object a_objectDrvletThis, string[] a_aszArgs)
        {
            m_blSilent = false;
            foreach (var one_szArg in a_aszArgs)
            {
                // Only the text before the first '=' is compared, so both "--silent" and
                // "--silent=x" turn silent mode on.
                if (one_szArg.Split(new char[] { '=' }, 2)[0] == "--silent")
                {
                    m_blSilent = true;
                }
            }

            FrameworkReflection.Assembly assemblyEntry = FrameworkReflection.Assembly.GetEntryAssembly();
            if (assemblyEntry == null)
            {
                return ExitCode.Unexpected;
            }
            if (!Oslib.Initialize(a_objectDrvletThis, assemblyEntry, Oslib.DrvletType.install))
            {
                return ExitCode.Unexpected;
            }

            string szStatus = Oslib.Interfaceopen("");
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                return ExitCode.Unexpected;
            }

            CfgmgrDataLanguage.SetUiLanguage(false);
            FormResources.MessageBoxCaption = FormResources.String("Title", Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle));

            ExitCode code = Initialize(a_aszArgs, m_blSilent);
            if (code != ExitCode.NoError)
            {
                Oslib.LogError("drvlet did not initialize");
                Oslib.Interfaceclose();
                return code;
            }

            return ExitCode.NoError;
        }

        private ExitCode Run()
        {
            var code = DoInstall(m_blSilent);

            Oslib.Interfaceclose();

            return code;
        }

        private void Exit(ExitCode a_exitcode)
        {
            a_exitcode = Cleanup(a_exitcode);

            Oslib.Exit((int)a_exitcode);
        }
    }
}

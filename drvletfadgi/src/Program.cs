/*
 * Program entry point. It hands control to a ProgramCore that supplies the drvlet-namespace
 * implementations of the shared framework's factory hooks. Init is called before Run, and Run
 * receives the command-line arguments together with this assembly's string resources.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using drvletcore;

namespace drvlet
{
	static class Program
	{
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] a_aszArgs)
        {
            // The instance Main sets up and runs the application, so the static entry point only
            // needs to build ProgramCore and pass on the arguments.
            ProgramCore pcorelocal = new ProgramCore();
            pcorelocal.Main(a_aszArgs);
        }
	}

    public class ProgramCore : drvletcore.ProgramCore
    {
        #region constructor
        public ProgramCore()
        {
        }
        public void Main(string[] a_aszArgs)
        {
            // Init runs before Run, so any setup it does is in place before the arguments are
            // processed.
            Init();
            Run(a_aszArgs, Resources.Strings.ResourceManager);
        }
        #endregion

        #region implementation of abstract methods

        /// <summary>
        /// Each settings class is initialized before its Interface is read, so the framework always
        /// receives initialized settings objects.
        /// </summary>
        protected override void CreateSettings (
            out drvletcore.Settings    a_settingsConfig,
            out drvletcore.Settings    a_settingsDriverext)
        {
            SettingsConfig.Initialize();
            a_settingsConfig = SettingsConfig.Interface;

            SettingsDriverext.Initialize();
            a_settingsDriverext = SettingsDriverext.Interface;
        }
        /// <summary>
        /// Each Create method returns a new instance of the local subclass, so the shared framework
        /// ends up running this program's About, Install, Lexexe and other types.
        /// </summary>
        protected override drvletcore.About CreateAbout()
        {
            return new About();
        }
        protected override drvletcore.Install CreateInstall()
        {
            return new Install();
        }
        protected override drvletcore.UnInstall CreateUnInstall()
        {
            return new UnInstall();
        }
        protected override drvletcore.App CreateApp()
        {
            return new App();
        }
        protected override drvletcore.Driverext CreateDriverext()
        {
            return new Driverext();
        }
        protected override drvletcore.Lexexe CreateLexexe()
        {
            return new Lexexe();
        }
        #endregion
    }
}

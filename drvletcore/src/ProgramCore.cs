/*
 * Shared entry point for the drvlet programs. Init prepares Windows Forms and passes the calling
 * assembly to Oslib.DrvletDelay. Run then installs an optional resource manager, lets Launchpad
 * choose a program from the --mode argument, and hands the resulting exit code to Oslib.Exit.
 * Launchpad builds each program through the virtual Create* factories, whose defaults log and
 * return null, so a mode whose factory a subclass has not overridden runs nothing. An exception
 * that escapes the chosen program is logged with one level of inner exception and passed to
 * Oslib.Exit as -2.
 */
#nullable enable

namespace drvletcore
{
    public partial class ProgramCore
    {
        public static void Init()
        {
            // Both calls must come before any window is created, because
            // SetCompatibleTextRenderingDefault throws InvalidOperationException once a window
            // exists; Init therefore has to run before Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // GetCallingAssembly gives the assembly containing the code that called Init, which is
            // not necessarily drvletcore.
            Oslib.DrvletDelay(System.Reflection.Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Starts the program and handles any unexpected error.
        /// </summary>
        /// <param name="a_aszArgs">argument list</param>
        public void Run(string[] a_aszArgs, System.Resources.ResourceManager a_resourcemanager)
        {
            try
            {
                if (a_resourcemanager != null)
                {
                    // The manager is set before Launchpad, so the chosen program and the error
                    // text in Settings.ValidateEnd use it; a null argument keeps whatever
                    // FormResources already had.
                    FormResources.ResourceManager = a_resourcemanager;
                }

                int iResult = (int)Launchpad(a_aszArgs);

                Oslib.Exit(iResult);
            }
            catch (Exception ex)
            {
                // Only the outer exception and its direct inner exception are logged; deeper inner
                // exceptions are not.
                if (ex.Message != null)
                {
                    Oslib.LogError(ex.Message);
                }

                if (ex.StackTrace != null)
                {
                    Oslib.LogError("Stack Trace: \r\n" + ex.StackTrace);
                }

                if (ex.InnerException != null)
                {
                    if (ex.InnerException.Message != null)
                    {
                        Oslib.LogError("Inner exception: \r\n" + ex.InnerException.Message);
                    }

                    if (ex.InnerException.StackTrace != null)
                    {
                        Oslib.LogError("Inner stack trace: \r\n" + ex.InnerException.StackTrace);
                    }
                }

                Oslib.LogError("Exiting because of exception");

                Oslib.Exit(-2);
            }
        }

        /// <summary>
        /// Parses command line args to pick which program to run.
        /// </summary>
        /// <param name="a_aszArgs">arg list</param>
        /// <returns>Returns exit code from program that ran.</returns>
        private ExitCode Launchpad(string[] a_aszArgs)
        {
            // determines which program to run
            bool blHaveMode = false;
            bool blAbout = false;
            bool blApp = false;
            bool blAppConfig = false;
            bool blDriverext = false;
            bool blDriverextConfig = false;
            bool blInstall = false;
            bool blLexexe = false;
            bool blUnInstall = false;
            bool blDone = true; // unless about, install or uninstall is requested

            foreach (string iter in a_aszArgs)
            {
                // Splits at the first '=' only: "--mode=app" gives two parts, "--mode=a=b" keeps
                // "a=b" as the value, and an argument without '=' gives one part.
                string[] aParts = iter.Split(new char[] { '=' }, 2);

                // The key is matched case-sensitively and the value in lower case; once a known
                // mode has been taken, later --mode arguments are ignored.
                if (aParts[0] == "--mode" && !blHaveMode)
                {
                    // A bare "--mode" is skipped and does not lock in a mode.
                    if (aParts.Length != 2)
                    {
                        continue;
                    }

                    blHaveMode = true;

                    switch (aParts[1].ToLowerInvariant())
                    {
                        case "about":
                            blAbout = true;
                            blDone = false;
                            break;

                        case "app":
                            blApp = true;
                            break;

                        case "app-config":
                            blAppConfig = true;
                            break;

                        case "driverext":
                            blDriverext = true;
                            break;

                        case "driverext-config":
                            blDriverextConfig = true;
                            break;

                        case "driverext-stack-config":
                            blDriverextConfig = true;
                            break;

                        case "install":
                            blInstall = true;
                            blDone = false;
                            break;

                        case "lexexe":
                            blLexexe = true;
                            break;

                        case "uninstall":
                            blUnInstall = true;
                            blDone = false;
                            break;

                        default:
                            // An unknown value unlocks the mode again, so "--mode=foo --mode=app"
                            // still selects app.
                            blHaveMode = false;

                            break;
                    }
                }
            }

            // about, install and uninstall clear blDone and run without settings; every other
            // mode, and no mode at all, goes on to CreateSettings. Only one mode can be chosen, so
            // at most one program runs.
            if (!blDone)
            {
                if (blAbout)
                {
                    About? about = CreateAbout();

                    if (about != null)
                    {
                        About.Program(about, a_aszArgs);
                    }
                }
                if (blInstall)
                {
                    Install? install = CreateInstall();

                    if (install != null)
                    {
                        Install.Program(install, a_aszArgs);
                    }
                }
                if (blUnInstall)
                {
                    UnInstall? uninstall = CreateUnInstall();

                    if (uninstall != null)
                    {
                        UnInstall.Program(uninstall, a_aszArgs);
                    }
                }

                // ExitCode.Unexpected is returned once the chosen Program method returns, and also
                // when its factory returned null.
                return ExitCode.Unexpected;
            }

            CreateSettings(out Settings? settingsConfig, out Settings? settingsDriverext);

            if (blApp || blAppConfig)
            {
                App? app = CreateApp();

                if (app != null)
                {
                    App.Program(app, a_aszArgs, settingsConfig);
                }
            }

            if (blDriverext || blDriverextConfig)
            {
                Driverext? driverext = CreateDriverext();

                if (driverext != null)
                {
                    Driverext.Program(driverext, a_aszArgs, settingsConfig, settingsDriverext);
                }
            }

            if (blLexexe)
            {
                Lexexe? lexexe = CreateLexexe();

                if (lexexe != null)
                {
                    Lexexe.Program(lexexe, a_aszArgs, settingsConfig, settingsDriverext);
                }
            }

            // Also reached when no valid --mode was given, for example with an empty argument
            // list, in which case nothing runs.
            return ExitCode.Unexpected;
        }
    }
}

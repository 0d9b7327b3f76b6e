/*
 * Entry point of a Windows tray application that either runs one command-line action and exits, or
 * stays resident behind a hidden form and a tray icon. Main opens the Oslib interface, parses the
 * arguments into static fields, and then runs an action that needs no IPC; otherwise it starts the
 * Ipc object and dispatches Launch, ShowConfig, ShowMessage or the resident mode. Resident mode
 * claims a per-session named event so that only one copy per role keeps running. Another process
 * can then reach it through Exit and ShowConfigFromIpc, which hand their work to the hidden form's
 * thread through a timer. Close is the shared teardown step, and every return path out of Main
 * goes through it.
 */
using drvletcore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ixtadex.Properties;
using ixtadex.Resources;
using MessageBox = drvletcore.MessageBox;

// The entrance

namespace ixtadex
{
   /// <summary>
   /// All state is held in static fields: ProcessCommandLine writes them, and the dispatch in Main,
   /// ProcessNonIpc and the hidden form read them.
   /// </summary>
   static class Program
   {
      //
      // Support a separate instance for this role
      private static OslibEvent ms_eventForSingleInstance = null;

      /// <summary>
      /// Set by "-2". When it is true, AlreadyRunning lets this process continue even though
      /// another process already holds the single-instance event for the role.
      /// </summary>
      private static bool ms_blAlreadyRunningIsOk = false;

      // User wants to see the "hidden" admin link
      private static bool ms_blShowAdmin = false;

      // User wants to see the config screen
      private static System.Windows.Forms.Timer ms_timerShowConfig = null;

      // form and the tray icon
      private static FormHidden ms_formhidden;
      /// <summary>
      /// Created only in RunNormal, so it is null in every one-shot path. That is why Close and
      /// RefreshTrayIcon reach it through null-conditional calls.
      /// </summary>
      private static TrayIcon ms_trayicon = null;

      // from IPC to main
      private static readonly Ipc ms_ipc = new Ipc();

      // the work to be performed
      private enum Action
      {
         // stay in memory
         Normal = 0,

         /// <summary>
         /// The numeric values do not follow the order of declaration; the code in this class only
         /// compares members by name and logs them with ToString.
         /// </summary>
         Admin = 1,
         DebugGet = 2,
         DebugSet = 3,
         ExportConfig = 4,
         Import = 5,
         Install = 9,
         Launch = 6,
         OnlyStart = 10,
         OnlyStop = 11,
         ShowConfig = 7,
         ShowMessage = 8,
         Uninstall = 12,
         UninstallForce = 13,
         UninstallStopRelaunchWait = 14,
         UninstallWait = 15,
      }

      /// <summary>
      /// Each action option overwrites this field, so the last one on the command line wins;
      /// ProcessCommandLine counts them separately to reject more than one.
      /// </summary>
      private static Action ms_action = Action.Normal;

      //
      private static int ms_iButton = 0;
      /// <summary>
      /// Filled by -d and read only by ExportConfig, which treats the empty default as a missing
      /// argument.
      /// </summary>
      private static string ms_szDirectory = "";
      /// <summary>
      /// Filled by -md; Launch, ShowConfig and ExportConfig all reject the empty default with
      /// BadParameters.
      /// </summary>
      private static string ms_szModelDir = "";
      /// <summary>
      /// Holds the message XML from -sm, or the decoded text when -smb64 was used.
      /// </summary>
      private static string ms_szMessageXml = "";
      /// <summary>
      /// True only when -admin was followed by on, off or disabled; otherwise SetAdmin returns true
      /// without touching the admin mode.
      /// </summary>
      private static bool ms_blAdminSet = false;
      /// <summary>
      /// -1 means no debug value; IssueDebugSet rejects it.
      /// </summary>
      private static int ms_iDebug = -1;

      /// <summary>
      /// Meaningful only while ms_blAdminSet is true.
      /// </summary>
      private static Oslib.AdminModeSetting ms_adminmodestting = Oslib.AdminModeSetting.off;

      #region Global Usage
      // app starts here
      [STAThread]
      static int Main(string[] a_aszArgs)
      {
         ///////////
         // vars
         ExitCode eRet;
         // Kept as an int rather than ExitCode because ShowMessage returns the message box result
         // as a plain number, which is later cast to ExitCode and returned unchanged.
         int iRet;
         // Passed to Interfaceopen: "normal" when there were no arguments or only --drvletdelay,
         // "notnormal" when anything else was given.
         string szCustomInfo;

         ///////////
         // top

         // must be setup before any form
         Application.EnableVisualStyles();
         // Must run before the first window is created, because Windows Forms refuses this setting
         // once a window exists.
         Application.SetCompatibleTextRenderingDefault(false);
         // cfgmgr does its own DPI stuff, so system must not do it

         // update any events
         Application.DoEvents();


         // do everything in a "try" so that we don't exit without telling why
         try
         {
            // use this as default - may be replaced
            Oslib.DrvletDelay(Assembly.GetExecutingAssembly());

            // mark that we are running
            System.Environment.SetEnvironmentVariable("GARTEDOR_IXTADEXWASHERE",
                                                      "1");

            // resources used by the core forms
            FormResources.ResourceManager = Strings.ResourceManager;

            //
            // default is to check for uniqueness and start as our main self

            szCustomInfo = "normal";

            ///////////
            // Setup Oslib, Resources, Check arguments

            if (a_aszArgs.Length != 0)
            {
               // Example: arguments "--DrvletDelay" alone become "--drvletdelay "; the option is
               // removed, Trim leaves an empty string, and the start stays "normal". With "-l -md
               // x --drvletdelay" the remainder "-l -md x" is not empty, so the start is
               // "notnormal".
               string szAll = string.Join(" ", a_aszArgs);
               // The trailing space guarantees that the IndexOf(' ') search after the option finds
               // a space even when the option is the last token, so iEnd is never -1.
               string szArgs = szAll.ToLowerInvariant() + " ";
               if (szArgs.Contains("--drvletdelay"))
               {
                  // Only the first occurrence is removed; any other text still marks the start as
                  // not normal.
                  int iStart = szArgs.IndexOf("--drvletdelay");
                  int iEnd = szArgs.IndexOf(' ', iStart);
                  szArgs = szArgs.Remove(iStart, iEnd - iStart);
               }
               szArgs = szArgs.Trim();
               if (!string.IsNullOrEmpty(szArgs))
               {
                  // indicate that we weren't normally started
                  szCustomInfo = "notnormal";
               }
            }

            // LoadOslib must come before the command-line parse, because parsing logs through
            // Oslib and -mn writes a config value with CfgSetDrvlet.
            if (!LoadOslib(szCustomInfo))
            {
               // Even on failure Close still runs, so the IPC stop and Interfaceclose are reached
               // when the interface never opened.
               MessageBox.ShowErrorUi(Strings.ErrorAppStart, MessageBox.ExitButton.None);
               Close();
               return (int)ExitCode.ErrorCfgMgr;
            }

            // process the command-line
            iRet = ProcessCommandLine(a_aszArgs);
            // Any parse error (help, an unknown option, a missing or bad value, more than one
            // action) stops here before any action runs; Usage has already been logged.
            if (iRet != (int)ExitCode.Success)
            {
               Close();
               return iRet;
            }

            // actions done without IPC
            if (ProcessNonIpc(ref iRet))
            {
               // True means ProcessNonIpc ran the action, whether it succeeded or failed, and iRet
               // holds its code; the IPC is never started for those actions.
               Close();
               return iRet;
            }

            ///////////
            // must be in memory from now on

            // start the IPC
            ms_ipc.Start();

            //----
            // do the work
            iRet = (int)ExitCode.Success;
            // Only Normal, Launch, ShowConfig and ShowMessage reach this switch, because
            // ProcessNonIpc returns false for exactly those four.
            switch (ms_action)
            {
               case Action.Launch:
                  Oslib.LogInfo("launch button " + ms_iButton.ToString() + ": "
                                + ms_szModelDir);
                  // LaunchConfig runs the button's config in this process through CfgmgrCore, even
                  // though the IPC has already been started.
                  iRet = (int)LaunchConfig(ms_szModelDir,
                                           ms_iButton);
                  break;

               case Action.ShowConfig: // show config must be an IPC action
                  // Forwards the request to the resident instance over IPC and starts that
                  // instance first if it is not running.
                  iRet = (int)ShowConfigCommandline(ms_szModelDir);
                  break;

               case Action.ShowMessage:
                  Oslib.LogInfo("show message " + ms_szMessageXml);
                  // The number returned from the message box becomes the process exit code, so a
                  // caller can tell which button the user pressed.
                  iRet = (int)ShowMessage(ms_szMessageXml);
                  break;

               case Action.Normal:
                  Oslib.LogInfo("run normally");
                  // Blocks inside Application.Run until the hidden form closes or Exit is called
                  // over IPC.
                  iRet = (int)RunNormal();
                  break;

               default:
                  Oslib.LogError("action not being handled: " + ms_action.ToString());
                  iRet = (int)ExitCode.ErrorCfgMgr;
                  break;
            }

            // Close runs again here even after the hidden form's FormClosed handler has called it,
            // so its steps can be reached twice in resident mode.
            Close();
            eRet = (ExitCode)iRet;
         }
         catch (System.Exception e)
         {
            // Logs the message, the stack trace and one level of inner exception; deeper inner
            // exceptions are not written.
            if (e.Message != null)
            {
               Oslib.LogError(e.Message);
            }
            if (e.StackTrace != null)
            {
               Oslib.LogError("Stack Trace: \r\n" + e.StackTrace);
            }
            if (e.InnerException != null)
            {
               if (e.InnerException.Message != null)
               {
                  Oslib.LogError("Inner exception: \r\n" + e.InnerException.Message);
               }
               if (e.InnerException.StackTrace != null)
               {
                  Oslib.LogError("Inner stack trace: \r\n" + e.InnerException.StackTrace);
               }
            }
            Oslib.LogError("Exiting because of exception");

            Close();
            // The same code is returned for a help request (-? and the others), so callers cannot
            // tell a crash from a help request by the exit code alone.
            eRet = ExitCode.Exception;
         }

         return (int)eRet;
      }

      //************************************************************************
      public static void Exit() // IPC from main
      {
         // Close stops the IPC and the tray icon; Application.Exit then ends the message loop so
         // RunNormal returns, and Main calls Close once more.
         Close();
         Application.Exit();
      } // Exit

      //************************************************************************
      public static bool ShowConfigFromIpc(string a_szModelDir) // IPC from main
      {
         // Both fields are set only after RunNormal has built FormHidden, whose constructor
         // creates the timer; in one-shot modes this returns false.
         if (ms_formhidden != null && ms_timerShowConfig != null)
         {
            Oslib.LogInfo("ShowConfigFromIpc - ask to show menu: " + a_szModelDir);

            // Invoke runs the lambda on the hidden form's UI thread and waits for it, because a
            // Windows Forms timer must be started on the thread that owns the message loop.
            ms_formhidden.Invoke(new MethodInvoker(() => {
                                                      // The "" + form turns a null model dir into an empty
                                                      // string, so the timer tag is never null. If two
                                                      // requests arrive within one interval, the second
                                                      // overwrites the tag before the tick, and only that
                                                      // model dir is shown.
                                                      ms_timerShowConfig.Tag = "" + a_szModelDir;
                                                      ms_timerShowConfig.Start();
            }
                                                  )
                                );
            // True only means the request was queued to the timer, not that the config screen
            // opened.
            return true;
         } else
         {
            Oslib.LogError("ShowConfigFromIpc - unable to open menu");
            return false;
         }
      }

      //************************************************************************
      // needed for TrayIcon
      public static Icon GetTrayIcon(bool a_blError = false)
      {
         // Picks one of four icons: the error and normal variants, each with a diag version when
         // FormDiag.ShowDebugIcon reports true.
         bool blAdmin = FormDiag.ShowDebugIcon();

         if (a_blError)
         {
            if (blAdmin)
            {
               return (Properties.Resources.TrayIconErrorDiag);
            } else
            {
               return (Properties.Resources.TrayIconError);
            }
         } else
         {
            if (blAdmin)
            {
               return (Properties.Resources.TrayIconDiag);
            } else
            {
               return (Properties.Resources.TrayIcon);
            }
         }
      } // GetTrayIcon

      //************************************************************************
      // needed for FormDiag
      public static void RefreshTrayIcon()
      {
         // The null-conditional call makes this a no-op outside resident mode, where no tray icon
         // exists.
         ms_trayicon?.RefreshIcon();
      } // RefreshTrayIcon

      //************************************************************************
      private static void Close()
      {
         // Teardown order: the IPC stops first so no new request arrives mid-shutdown, then the
         // core forms, then the tray icon, and Interfaceclose last to pair with Interfaceopen in
         // LoadOslib.
         Oslib.LogInfo("closing");
         // Called even when Start never ran, for example after a LoadOslib failure or a parse
         // error.
         ms_ipc.Stop();
         Oslib.LogInfo("stopped ipc");

         // close middle and the core
         FormCore.StopAll();

         // by disposing the tray icon, it will be a clean
         // exit without have to multi-click
         ms_trayicon?.Dispose();

         // close core
         Oslib.LogInfo("closed");
         // Runs after the final log call.
         Oslib.Interfaceclose();
      } // Close

      //************************************************************************
      // true if already running; false if not
      private static bool AlreadyRunning()
      {
         // vars
         string szExpectedRole; // name of handle
         // Holds the approles config value that, with the brand and the role, forms the name of
         // the single-instance event.
         string szAppRoles;
         string szEventName;
         bool blFirstInstance;
         Oslib.CfgDrvlet cd;

         ///////////
         // top

         // do everything in a "try" so that we don't exit without telling why
         try
         {
            // we use a role string so that we can have a copy called "cfgmgr" running
            // and yet allow another instance of just this role.  Different
            // roles can then run and share the same tray app, or not.

            //
            // we can assume that we are the cfgmgr call, since if we are not,
            // we will be stopped.  support calls like "ixtadex -2"

            // default to Cfgmgrs
            cd = Oslib.CfgDrvlet.cfgmgrs;
            // The role is read from the cfgmgrs config value; the same role string ends the event
            // name, so different roles get different events.
            szExpectedRole = Oslib.CfgGetDrvlet(cd);

            //
            // if the user cannot see the taskbar, then we won't be used
            if (!OslibUser.IsActive())
            {
               // Returning true here makes callers behave as if an instance exists: RunNormal
               // exits with Success, and StartCfgMgrIfNotRunning reports Success with no stale
               // delay, without starting anything.
               Oslib.LogInfo("Not running app because user doesn't have an active desktop: "
                             + szExpectedRole + " "
                             + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.primary));

               // tell caller that we are already running
               return true;
            }

            //
            // get our role handle
            cd = Oslib.CfgDrvlet.approles;
            szAppRoles = Oslib.CfgGetDrvlet(cd);
            // The Local\ prefix puts the named event in the current session's kernel namespace, so
            // instances in other logon sessions do not collide; the name is approles + brand +
            // "#singleinstance" + role.
            szEventName = @"Local\" + szAppRoles + Oslib.GetBrand()
                          + "#singleinstance" + szExpectedRole;

            // please note that on a multi-user system, you will need to know
            // what you are assuming about how globals are handled.  In this
            // case, you need a single app per Window's user (computer is NOT
            // assumed) - you refer to the kernel by treating it like it is
            // global.  Once logged in as a user, you need to make sure that
            // only one app is running at one time.  To do that, if there
            // is another that is running as the same user account, you cannot
            // start but prior to login, even if the user has logged in,
            // you can start the app for later.  Note that only one user
            // can be logged in on one computer, so this is a safe assumption.
            ms_eventForSingleInstance = new OslibEvent();
            // A success status from Create is taken as this process being the first holder of the
            // name. The event is kept in a static field, so the name stays held for the life of
            // the process.
            blFirstInstance = Oslib.XmlIsStatusSuccess(ms_eventForSingleInstance.Create(szEventName));

            // see if we are the first instance
            if (!blFirstInstance && !ms_blAlreadyRunningIsOk)
            {
               // we already have this intance running, so do not continue
               ms_eventForSingleInstance.Close();
               ms_eventForSingleInstance = null;

               Oslib.LogInfo("App already running for: " + szExpectedRole);

               // tell caller that we are already running
               return true;
            } else if (!blFirstInstance && ms_blAlreadyRunningIsOk)
            {
               Oslib.LogDebug("App already running, but ok to run, for: " + szExpectedRole);
            }
         }
         catch (System.Exception e)
         {
            // The four listed exception types are logged and swallowed, so the method returns
            // false and the caller treats the app as not running; any other exception goes on to
            // Main's catch.
            Oslib.LogError("exception testing for single instance " + e.Message);

            // if the exception is not one of the ones we are expecting, then rethrow
            if (!(e is UnauthorizedAccessException
                  || e is ArgumentException
                  || e is IOException
                  || e is WaitHandleCannotBeOpenedException))
            {
               throw;
            }
         } // end of catch

         // False means the caller may proceed as the running instance for this role.
         return false;
      } // AlreadyRunning

      //************************************************************************
      private static bool LoadOslib(string a_CustomInfo = "")
      {
         ///////////
         // vars
         bool blSuccess;

         ///////////
         // top

         Assembly assembly = Assembly.GetExecutingAssembly();
         // Passed by ref, so Initialize can change the type it is given.
         Oslib.DrvletType dt = Oslib.DrvletType.app;
         // Interfaceopen is only attempted after Initialize reports success, and its XML status
         // decides the final result.
         blSuccess = Oslib.Initialize(null, // caller assembly
                                      assembly,
                                      ref dt);

         string szStatus;
         if (blSuccess)
         {
            // The custom info chosen in Main ("normal" or "notnormal") is handed to Interfaceopen
            // here.
            szStatus = Oslib.Interfaceopen(a_CustomInfo);
            if (!Oslib.XmlIsStatusSuccess(ref szStatus))
            {
               blSuccess = false;
            }
         }

         // The argument to SetUiLanguage depends on whether initialization succeeded: false after
         // a successful open, true after any failure.
         if (blSuccess)
         {
            // try to use the config files language
            CfgmgrDataLanguage.SetUiLanguage(false);
         } else
         {
            CfgmgrDataLanguage.SetUiLanguage(true);
         }

         // Set in both outcomes, after the language is chosen, so later message boxes, including
         // the start error in Main, carry this title.
         FormResources.MessageBoxCaption = Strings.Title;

         return blSuccess;
      } // LoadOslib()

      //************************************************************************
      private static int ProcessCommandLine(string[] a_aszArgs)
      {
         ///////////
         // vars
         int iRet;
         string szCmd;
         int iCount;
         List<string> lszArgs;
         int i;

         ///////////
         // top

         iRet = (int)ExitCode.Success;

         // Builds a string that starts with a space for the log line only, for example " -l -md
         // x"; parsing below works on the list, not on this string.
         string szArgs = "";
         iCount = 0;

         if (a_aszArgs.Length != 0)
         {
            for (i = 0; i < a_aszArgs.Length; i++)
            {
               szArgs += " ";
               szArgs += a_aszArgs[i];
            }

            Oslib.LogInfo("arguments:" + szArgs);
         }


         // A mutable copy, so -cfgmgr64 can append decoded arguments. The loop rereads Count on
         // each pass, so the appended entries are parsed later in the same loop.
         lszArgs = a_aszArgs.ToList();

         for (int iIndex = 0; iIndex < lszArgs.Count; ++iIndex)
         {
            // Each token is trimmed, upper-cased and cut at the first '='. For example,
            // "-admin=on" becomes "-ADMIN", but its value is still taken from the next token,
            // because GetString moves to the next index.
            szCmd = lszArgs[iIndex].Trim().ToUpperInvariant().Split(new char[] { '=' })[0];
            switch (szCmd)
            {
               case "-?":
               case "/?":
               case "-H":
               case "/H":
               case "-HELP":
               case "/HELP":
               case "--HELP":
                  // Help is handled as an error code, so Usage is logged and Main exits before any
                  // action.
                  iRet = (int)ExitCode.Exception;
                  break;

               case "-2":
                  // Needed by the instance that StartCfgMgrIfNotRunning launches: the launching
                  // process may already hold the single-instance event, and this flag lets the
                  // child continue anyway.
                  ms_blAlreadyRunningIsOk = true;
                  break;

               case "-ADMIN":
                  // -admin does not replace an Install already chosen, and -i after -admin turns
                  // Admin into Install without a second count. So both "-i -admin on" and "-admin
                  // on -i" end as Install with a count of 1, and ProcessNonIpc applies the admin
                  // value after installing.
                  if (ms_action != Action.Install)
                  {
                     ms_action = Action.Admin;
                     iCount++;
                  }

                  // The next token is always taken as the mode. An unknown value only logs an
                  // error and does not change iRet, so parsing succeeds, ms_blAdminSet stays
                  // false, and SetAdmin does nothing.
                  string szVar = GetString(ref iIndex,
                                           lszArgs,
                                           ref iRet,
                                           "",
                                           "-admin");

                  string szValue;
                  szValue = szVar.ToUpperInvariant();
                  switch (szValue)
                  {
                     case "ON":
                        ms_blAdminSet = true;
                        ms_adminmodestting = Oslib.AdminModeSetting.on;
                        break;
                     case "OFF":
                        ms_blAdminSet = true;
                        ms_adminmodestting = Oslib.AdminModeSetting.off;
                        break;
                     case "DISABLED":
                        ms_blAdminSet = true;
                        ms_adminmodestting = Oslib.AdminModeSetting.disabled;
                        break;

                     default:
                        Oslib.LogError("invalid admin mode: " + szVar);
                        break;
                  }

                  break;

               case "-BN":
                  // A missing or non-numeric value keeps the previous button number and sets an
                  // error code; the default 0 is rejected later by LaunchConfig.
                  ms_iButton = GetNumber(ref iIndex,
                                         lszArgs,
                                         ref iRet,
                                         ms_iButton,
                                         "-bn");
                  break;

               case "-CFGMGR64":
                  // special, since the arg is base64 encoded
                  string szBase64 = GetString(ref iIndex,
                                              lszArgs,
                                              ref iRet,
                                              "",
                                              "-cfgmgr64");
                  // The decoded arguments go to the end of the list, so they are parsed after all
                  // the original arguments, and each of them still counts toward the one-action
                  // limit.
                  lszArgs.AddRange(OslibConvert.CommandLineGetArguments(szBase64,
                                                                        true,
                                                                        true));
                  break;

               case "-D":
                  // The directory is taken verbatim; ExportConfig checks that it exists.
                  ms_szDirectory = GetString(ref iIndex,
                                             lszArgs,
                                             ref iRet,
                                             ms_szDirectory,
                                             "-d");
                  break;

               case "-DBGGET":
                  ms_action = Action.DebugGet;
                  iCount++;
                  break;

               case "-DBGSET":
                  ms_action = Action.DebugSet;
                  iCount++;
                  // The value is parsed with int.TryParse. "-dbgset -1" parses to -1, which
                  // IssueDebugSet then rejects as a missing setting.
                  ms_iDebug = GetNumber(ref iIndex,
                                        lszArgs,
                                        ref iRet,
                                        0,
                                        "-dbgset");
                  break;

               case "-EXPC":
                  ms_action = Action.ExportConfig;
                  iCount++;
                  break;

               case "-F":
                  // The same -f value serves as the import file for -imp and as the file to wait
                  // on for -uw and -uxrw.
                  Install.FileToWaitFor = GetString(ref iIndex,
                                                    lszArgs,
                                                    ref iRet,
                                                    Install.FileToWaitFor,
                                                    "-f");
                  break;

               case "-I":
                  // Both branches set Install; only the count differs, so -admin followed by -i
                  // stays a single action.
                  if (ms_action == Action.Admin)
                  {
                     ms_action = Action.Install;
                  } else
                  {
                     ms_action = Action.Install;
                     iCount++;
                  }

                  break;

               case "-IMP":
                  ms_action = Action.Import;
                  iCount++;
                  break;

               case "-L":
                  ms_action = Action.Launch;
                  iCount++;
                  break;

               // Accepted here only so it does not reach the default error; it takes no value, and
               // Main uses it only to choose between "normal" and "notnormal".
               case "--DRVLETDELAY":
                  break;

               case "-MD":
                  ms_szModelDir = GetString(ref iIndex,
                                            lszArgs,
                                            ref iRet,
                                            ms_szModelDir,
                                            "-md");
                  break;

               case "-MN": // for kp
                  // The product value is written to config while parsing, before the action count
                  // and the other options are checked.
                  Oslib.CfgSetDrvlet(Oslib.CfgDrvlet.product,
                                     GetString(ref iIndex,
                                               lszArgs,
                                               ref iRet,
                                               "",
                                               "-mn"));
                  break;

               case "-ND":
                  // Applies to -u, -uf and the uninstall that follows -uw.
                  Install.DeleteFilesOnUninstall = false;
                  break;

               case "-OS":
                  ms_action = Action.OnlyStart;
                  iCount++;
                  break;

               case "-OX":
                  ms_action = Action.OnlyStop;
                  iCount++;
                  break;

               case "-SA":
                  // Read by the hidden form's Shown handler, which then asks the tray icon to show
                  // config with the tag "admin".
                  ms_blShowAdmin = true;
                  break;

               case "-SC":
                  ms_action = Action.ShowConfig;
                  iCount++;
                  break;

               case "-SM":
                  ms_action = Action.ShowMessage;
                  iCount++;
                  // -sm takes the next token as raw XML; ShowMessage reads its tags.
                  ms_szMessageXml = GetString(ref iIndex,
                                              lszArgs,
                                              ref iRet,
                                              ms_szMessageXml,
                                              "-sm");
                  break;

               case "-SMB64":
                  ms_action = Action.ShowMessage;
                  iCount++;
                  // The default passed is the Base64 form of the current message, so a missing
                  // value decodes back to the previous message text instead of failing the decode.
                  ms_szMessageXml = GetString(ref iIndex,
                                              lszArgs,
                                              ref iRet,
                                              OslibConvert.StringToBase64(ms_szMessageXml),
                                              "-smb64");
                  ms_szMessageXml = OslibConvert.StringFromBase64(ref ms_szMessageXml, "");
                  break;

               case "-U":
                  ms_action = Action.Uninstall;
                  iCount++;
                  break;

               case "-UW":
                  ms_action = Action.UninstallWait;
                  iCount++;
                  break;

               case "-UF":
                  ms_action = Action.UninstallForce;
                  iCount++;
                  break;

               case "-UXRW":
                  ms_action = Action.UninstallStopRelaunchWait;
                  iCount++;
                  break;

               case "-WF":
                  Install.WaitForFile = GetNumber(ref iIndex,
                                                  lszArgs,
                                                  ref iRet,
                                                  Install.WaitForFile,
                                                  "-wf");
                  break;

               case "-WS":
                  Install.WaitForStart = GetNumber(ref iIndex,
                                                   lszArgs,
                                                   ref iRet,
                                                   Install.WaitForStart,
                                                   "-ws");
                  break;

               case "-WX":
                  Install.WaitForStop = GetNumber(ref iIndex,
                                                  lszArgs,
                                                  ref iRet,
                                                  Install.WaitForStop,
                                                  "-wx");
                  break;

               default:
                  // An unknown option does not stop the loop, so every remaining token is still
                  // checked and logged; later errors can replace this code.
                  Oslib.LogError("unexpected command-line option: " + lszArgs[iIndex]);
                  iRet = (int)ExitCode.BadParameters;
                  break;
            }
         }

         // Overrides any earlier error code. For example, "-l -sc" counts two actions and returns
         // ErrorUnexpected even though each option is valid on its own.
         if (iCount > 1)
         {
            Oslib.LogError("cannot do more than one action");
            iRet = (int)ExitCode.ErrorUnexpected;
         }

         if (iRet != (int)ExitCode.Success)
         {
            // The usage text goes to the Oslib log, not to a console.
            Usage();
         }

         return iRet;
      } // ProcessCommandLine()

      //************************************************************************
      // return true if action is handled
      private static bool ProcessNonIpc(ref int a_iRet)
      {
         // Preset, so a branch that does not fail leaves Success.
         a_iRet = (int)ExitCode.Success;

         switch (ms_action)
         {
            //-------
            // IPC preferred, but will be permitted without
            case Action.Admin:
               Oslib.LogInfo("Admin begin"); // uti.Admin
               // SetAdmin restarts the app after changing the mode, and returns true without any
               // change when no valid -admin value was given.
               if (!SetAdmin(true))
               {
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               Oslib.LogInfo("Admin completed");
               break;

            //-------
            // no IPC required
            case Action.DebugGet:
               Oslib.LogInfo("get debug");
               // On success the exit code carries the debug level; see IssueDebugGet.
               a_iRet = (int)IssueDebugGet();
               break;

            //-------
            // no IPC required
            case Action.DebugSet:
               Oslib.LogInfo("set debug: 0x" + ms_iDebug.ToString("X2"));
               a_iRet = (int)IssueDebugSet(ms_iDebug);
               break;

            //-------
            // no IPC required
            case Action.ExportConfig:
               Oslib.LogInfo("export config for " + ms_szModelDir + " to: " + ms_szDirectory);
               a_iRet = (int)ExportConfig(ms_szModelDir,
                                          ms_szDirectory);
               break;

            //-------
            // no IPC required
            case Action.Import:
               Oslib.LogInfo("import: " + Install.FileToWaitFor);
               // The import file is the -f value stored in Install.FileToWaitFor.
               a_iRet = (int)Import(Install.FileToWaitFor);
               break;

            //-------
            // IPC prefered, but will be permitted without
            case Action.Install:
               Oslib.LogInfo("Install begin");
               // The admin mode is applied only after a successful install, because of the
               // else-if.
               if (!Install.InstallApp())
               {
                  Oslib.LogError("***Unable to install");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               } else if (!SetAdmin(true))
               {
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               Oslib.LogInfo("Install completed");
               break;

            //-------
            // no IPC required
            case Action.OnlyStart:
               Oslib.LogInfo("Start begin");
               if (!Install.StartApp())
               {
                  Oslib.LogError("***Unable to start app");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               Oslib.LogInfo("Start completed");
               break;

            //-------
            // no IPC required
            case Action.OnlyStop:
               Oslib.LogInfo("Stop begin");
               if (!Install.StopApp())
               {
                  Oslib.LogError("***Unable to stop apps");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               Oslib.LogInfo("Stop completed");
               break;

            //-------
            // IPC required
            case Action.Uninstall:
               Oslib.LogInfo("Uninstall begin");
               // When Install.IsNeeded is true, nothing is uninstalled and the result stays
               // Success.
               if (!Install.IsNeeded())
               {
                  if (!Install.UninstallApp())
                  {
                     Oslib.LogError("***Unable to uninstall");
                     a_iRet = (int)ExitCode.ErrorCfgMgr;
                  }
               }

               Oslib.LogInfo("Uninstall completed");
               break;

            //-------
            // IPC required
            case Action.UninstallForce:
               Oslib.LogInfo("Force uninstall");
               if (!Install.UninstallApp())
               {
                  Oslib.LogError("***Unable to uninstall");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               Oslib.LogInfo("Force uninstall completed");
               break;

            //-------
            // IPC required
            case Action.UninstallWait:
               Oslib.LogInfo("Uninstall - wait for: " + Install.FileToWaitFor);
               // -f is mandatory here, and an empty value fails before any wait starts.
               if (string.IsNullOrEmpty(Install.FileToWaitFor))
               {
                  Oslib.LogError("***no file given");
                  a_iRet = (int)ExitCode.BadParameters;
               } else if (!Install.UninstallWait())
               {
                  Oslib.LogError("***Unable to uninstall");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               Oslib.LogInfo("Uninstall wait completed");
               break;

            //-------
            // IPC required
            case Action.UninstallStopRelaunchWait:
               Oslib.LogInfo("Uninstall - relaunch wait for: " + Install.FileToWaitFor);
               // Unlike UninstallWait, a missing file does not end this branch: StopApp and
               // Relaunch still run, and a later failure replaces the code with ErrorCfgMgr.
               if (string.IsNullOrEmpty(Install.FileToWaitFor))
               {
                  Oslib.LogError("***no file given");
                  a_iRet = (int)ExitCode.BadParameters;
               }

               //--
               // stop the apps that are using the specific file
               if (!Install.StopApp())
               {
                  Oslib.LogError("***Unable to stop apps");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;
               }

               //--
               // relaunch ourselves with the wait command
               if (!Relaunch("-uw -f \"" + Install.FileToWaitFor + "\" -wf " + Install.WaitForFile + " -ws " + Install.WaitForStart))
               {
                  // When the relaunch fails, this process waits and uninstalls itself; that call's
                  // result is not used, so the code stays ErrorCfgMgr.
                  Oslib.LogError("***Unable to re-launch");
                  a_iRet = (int)ExitCode.ErrorCfgMgr;

                  // lost our chance, so just wait here
                  Install.UninstallWait();
               }

               Oslib.LogInfo("Uninstall relaunch wait completed");
               break;

            default:
               Oslib.LogDebug("an action that wants the IPC: " + ms_action.ToString());
               // False sends Normal, Launch, ShowConfig and ShowMessage back to Main, which starts
               // the IPC first.
               return false;
         }

         return true;
      } // ProcessNonIpc

      //************************************************************************
      private static int GetNumber(ref int a_iIndex, List<string> a_lszArgs, ref int a_iRetCode,
                                   int a_iDefault, string a_szLog)
      {
         // Moves the caller's loop index past the value, so the value is never parsed as an
         // option. With "-bn -md x", "-md" is consumed as a bad number and "x" then fails as an
         // unknown option.
         a_iIndex++;
         if (a_iIndex < a_lszArgs.Count)
         {
            int iVerCheck;
            // int.TryParse uses the current culture and accepts a leading sign, so negative values
            // pass through.
            if (int.TryParse(a_lszArgs[a_iIndex], out iVerCheck))
            {
               return iVerCheck;
            } else
            {
               Oslib.LogError("value is invalid for " + a_szLog
                              + "s: " + a_lszArgs[a_iIndex]);
               // A bad value and a missing value set different codes: ErrorUnexpected here,
               // BadParameters below. Both return the default.
               a_iRetCode = (int)ExitCode.ErrorUnexpected;
            }
         } else
         {
            Oslib.LogError("value is missing for " + a_szLog);
            a_iRetCode = (int)ExitCode.BadParameters;
         }

         return a_iDefault;
      } // GetNumber

      //************************************************************************
      private static string GetString(ref int a_iIndex, List<string> a_lszArgs, ref int a_iRetCode,
                                      string a_szDefault, string a_szLog)
      {
         // There is no check on the value, so "-md -l" takes "-l" as the model dir, and -l is
         // never seen as an action.
         a_iIndex++;
         if (a_iIndex < a_lszArgs.Count)
         {
            return (a_lszArgs[a_iIndex]);
         } else
         {
            Oslib.LogError("value is missing for " + a_szLog);
            a_iRetCode = (int)ExitCode.BadParameters;
         }

         // Reached only when the option is the last token.
         return (a_szDefault);
      } // GetString

      //************************************************************************
      // launch ourselves with the given arguments
      private static bool Relaunch(string a_szParameters)
      {
         string szApp;
         // The program to start is the cfgmgr1 config value passed through OslibFile.PathSet.
         Oslib.CfgDrvlet cfg = Oslib.CfgDrvlet.cfgmgr1;
         szApp = OslibFile.PathSet(Oslib.CfgGetDrvlet(cfg));

         // Disposing the Process object releases only this process's handle; the started child
         // keeps running.
         using (Process proc = new Process())
         {
            proc.StartInfo = new ProcessStartInfo(szApp, a_szParameters);
            Oslib.LogDebug("run ourselves: " + szApp + " " + a_szParameters);
            try
            {
               // Process.Start returns false when no new process was started; that case and any
               // exception both return false.
               if (proc.Start())
               {
                  return (true);
               }
               Oslib.LogError("   could not start ourselves");
            }
            catch (Exception e)
            {
               Oslib.LogError("   exception starting ourselves " + e.Message);
            }

            return (false);
         }
      } // Relaunch()

      //************************************************************************
      // run normally
      private static ExitCode RunNormal()
      {
         // see if we are already running
         if (AlreadyRunning())
         {
            // An existing instance, or a user without an active desktop, ends resident mode with
            // Success and no UI.
            return (ExitCode.Success);
         }

         // create the tray icon
         ms_trayicon = new TrayIcon();
         // Fill reports failure two ways: a load that worked but left no tray shows the start
         // error, while a failed load returns Success because, per the existing note, Ready was
         // already handled.
         if (!ms_trayicon.Fill(out bool blLoadOk))
         {
            if (blLoadOk)
            {
               // in this mode, no tray
               ms_ipc.Ready(100);
               MessageBox.ShowErrorUi(Strings.ErrorAppStart, MessageBox.ExitButton.None);
               return (ExitCode.ErrorCfgMgr);
            } else
            {
               // ready was taken care of
               return (ExitCode.Success);
            }
         }

         // fake form for getting focus
         // (since cfgmgr does DPI scaling and the system does none, sizes/fonts
         //  may be off)
         ms_formhidden = new FormHidden() {
            Text = Strings.Title, // needed for tray icon
         };

         // this one should be when we are about to do a Run() - it is the last thing to do
         ms_ipc.Ready(100);

         // The hidden form is the main form, so closing it ends Run; its FormClosed handler calls
         // Close before Main calls it again.
         Application.Run(ms_formhidden);

         return (ExitCode.Success);
      } // RunNormal()

      //************************************************************************
      public static bool SetAdmin(bool a_blRestart = true)
      {
         // vars
         bool blRet;

         ///////////
         // top

         if (!ms_blAdminSet) // not requested
         {
            // Callers treat this as success, so Admin and Install succeed when no valid admin
            // value was given.
            return true;
         }

         // The mode can only be changed when AdminModeUpdateAllowed reports true; the log message
         // ties that to running elevated.
         if (!Oslib.AdminModeUpdateAllowed())
         {
            Oslib.LogError("Admin mode - cannot change, not running elevated");
            return false;
         }

         Oslib.LogInfo("Admin mode - set to: " + ms_adminmodestting.ToString());

         // The new mode is written first; a restart only happens after the write succeeds.
         if (!Oslib.AdminModeUpdate(ms_adminmodestting))
         {
            Oslib.LogError("Admin mode - unable to change it");
            return false;
         }

         // success so far
         blRet = true;

         //
         // maybe restart our role
         if (a_blRestart)
         {
            // The start is attempted even when the stop failed, and either failure makes the
            // result false while the other step still runs.
            if (!Install.StopApp())
            {
               Oslib.LogError("Admin mode - unable to stop cfgmgr");
               blRet = false;
            }

            //-------
            // start it
            if (!Install.StartApp())
            {
               Oslib.LogError("Admin mode - unable to start cfgmgr");
               blRet = false;
            }
         }

         Oslib.LogInfo("Admin mode - set to: " + ms_adminmodestting.ToString());
         return blRet;
      } // SetAdmin

      //************************************************************************
      // exit code and text exceptions
      private static ExitCode ExportConfig(string a_szModelDir,
                                           string a_szDirectory)
      {
         // vars
         string szXml;

         ///////////
         // top

         // test args
         if (a_szModelDir == "" || a_szDirectory == "")
         {
            // Both -d and -md are required; only empty strings are tested.
            Oslib.LogError("Missing argument: directory (-d) or modeldir (-md)");
            return (ExitCode.BadParameters);
         }

         // test file
         if (!OslibDirectory.Exists(ref a_szDirectory))
         {
            Oslib.LogError("directory does not exist: " + a_szDirectory);
            return (ExitCode.NotExist);
         }

         // init core
         if (CfgmgrCore.Init(null, false) < 0)
         {
            return (ExitCode.ErrorCfgMgr);
         }

         // get the data
         if (CfgmgrCore.ModelGet(a_szModelDir) == null)
         {
            Oslib.LogError("modeldir not found: " + a_szModelDir);
            CfgmgrCore.Close();
            return (ExitCode.ErrorUnexpected);
         }

         // create the file
         szXml = CfgmgrCore.ConfigExport(a_szModelDir,
                                         a_szDirectory);
         if (string.IsNullOrEmpty(szXml))
         {
            CfgmgrCore.Close();
            return (ExitCode.ErrorCfgMgr);
         }

         CfgmgrCore.Close();
         Oslib.LogInfo(" export created file: " + szXml);
         return (ExitCode.Success);
      } // ExportConfig

      //************************************************************************
      private static ExitCode Import(string a_szFile)
      {
         // vars
         ExitCode eRet;

         ///////////
         // top

         // test args
         if (a_szFile == "")
         {
            // An empty -f is rejected before the core is touched.
            Oslib.LogError("Missing argument: file (-f)");
            return (ExitCode.BadParameters);
         }

         // test file
         if (!OslibFile.Exists(a_szFile))
         {
            Oslib.LogError("file does not exist: " + a_szFile);
            return (ExitCode.NotExist);
         }

         // init core
         if (CfgmgrCore.Init(null, false) < 0)
         {
            // A negative result from Init ends the import before any change.
            return (ExitCode.ErrorCfgMgr);
         }

         // seems to be a slow process, due to a lot of TCP, so do it is a
         // seperate process, so that we won't lag the GUI
         eRet = CfgmgrCore.Import(a_szFile);
         // The core is closed before the stop and start below, so those steps do not depend on it.
         CfgmgrCore.Close();

         // this is not inside of the import, because we also want this to be
         // used manually
         // some people want to use this to force asset upload, etc.
         // need to stop/start if new file
         // need to stop/start for launch button change to take affect
         if (!Install.StopApp())
         {
            Oslib.LogError("***Unable to stop cfgmgr");
            if (eRet == ExitCode.Success)
            {
               eRet = ExitCode.ErrorCfgMgr;
            }
         }

         if (!Install.StartApp())
         {
            Oslib.LogError("***Unable to re-start cfgmgr");
            if (eRet == ExitCode.Success)
            {
               eRet = ExitCode.ErrorCfgMgr;
            }
         }

         if (eRet == ExitCode.Success)
         {
            Oslib.LogInfo("import complete");
         }

         return (eRet);
      } // Import

      //************************************************************************
      private static ExitCode IssueDebugGet()
      {
         // vars
         ExitCode eRet;
         int iStale;

         ///////////
         // top

         //----
         // start cfgmgr
         eRet = StartCfgMgrIfNotRunning(false,
                                        out iStale); // show error
         if (eRet != ExitCode.Success)
         {
            return (eRet);
         }

         //----
         // get debug level via IPC to cfgmgr
         Oslib.CfgDrvlet cd;
         string szFile;
         // The timestamp in the name gives each request its own reply file, so two requests do not
         // read each other's answer.
         szFile = "dbg_ipc" + DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ".txt";
         cd = Oslib.CfgDrvlet.convert;
         // The file is placed in the folder named by the convert config value, which the resident
         // instance writes to.
         szFile = OslibFile.PathAppend(Oslib.CfgGetDrvlet(cd),
                                       szFile);

         // Sends the file path to the resident instance, which is to write its debug level there.
         if (!Ipc.IssueDebugGet(szFile,
                                iStale))
         {
            Oslib.LogError("***Unable to issue get debug command");
            return (ExitCode.ErrorCfgMgr);
         }

         //----
         // wait for file to be returned
         string szValue;
         szValue = OslibFile.Read(szFile,
                                  null,
                                  true,
                                  true,
                                  3000);
         if (string.IsNullOrEmpty(szValue))
         {
            Oslib.LogError("***Did not receive debug settings");
            return (ExitCode.ErrorCfgMgr);
         }

         // file is text
         if (!int.TryParse(szValue, out int iValue))
         {
            Oslib.LogError("***Did not receive debug settings");
            return (ExitCode.ErrorCfgMgr);
         }

         // success
         Oslib.LogInfo("get debug completed: 0x" + iValue.ToString("X2"));
         // The level is added to OkDebug in the exit code. For example, level 3 exits as OkDebug +
         // 3, and the log line shows it in hex as 0x03.
         return (ExitCode.OkDebug + iValue);
      } // IssueDebugGet

      //************************************************************************
      private static ExitCode IssueDebugSet(int a_iDebug)
      {
         // vars
         ExitCode eRet;
         int iStale;

         ///////////
         // top

         
         //----
         // test args
         if (ms_iDebug == -1)
         {
            Oslib.LogError("Missing argument: debug setting");
            return ExitCode.BadParameters;
         }


         //----
         // start cfgmgr
         eRet = StartCfgMgrIfNotRunning(false,
                                        out iStale); // show error
         // Any failure to start the resident instance ends the request with that code.
         if (eRet != ExitCode.Success)
         {
            return (eRet);
         }

         //----
         // set debug level via IPC to cfgmgr
         if (!Ipc.IssueDebugSet(a_iDebug,
                                iStale))
         {
            // A false from the IPC call means the setting was not delivered.
            Oslib.LogError("***Unable to issue set debug command");
            return (ExitCode.ErrorCfgMgr);
         }

         // success
         Oslib.LogInfo("issued set debug");
         return (ExitCode.Success);
      } // IssueDebugSet

      //************************************************************************
      private static ExitCode LaunchConfig(string a_szModelDir, int a_iButton)
      {
         // Both the default button 0 and an empty model dir mean that -bn or -md was not given.
         if (a_szModelDir == "" || a_iButton == 0)
         {
            Oslib.LogError("Missing argument: button (-bn) or modeldir (-md)");
            return (ExitCode.BadParameters);
         }

         CfgmgrCore.CoreError e;
         // Runs in this process; this is the only action dispatched after the IPC starts that does
         // not go through it.
         e = CfgmgrCore.ConfigLaunch(a_szModelDir, a_iButton);
         switch (e)
         {
            case CfgmgrCore.CoreError.Success:
               Oslib.LogDebug("button launched");
               return (ExitCode.Success);

            // Both failure branches show the same error and return the same code; only Success is
            // told apart.
            case CfgmgrCore.CoreError.Launch:
            {
               ms_ipc.Ready(100);
               MessageBox.ShowErrorUi(Strings.ErrorActionLaunch, MessageBox.ExitButton.None);
               return ExitCode.ErrorCfgMgr;
            }

            default:
            {
               ms_ipc.Ready(100);
               MessageBox.ShowErrorUi(Strings.ErrorActionLaunch, MessageBox.ExitButton.None);
               return (ExitCode.ErrorCfgMgr);
            }
         }
      } // LaunchConfig()

      //************************************************************************
      private static ExitCode ShowConfigCommandline(string a_szModelDir)
      {
         // vars
         ExitCode eRet;
         int iStale;

         ///////////
         // top

         //----
         // test args
         if (a_szModelDir == "")
         {
            // Checked before anything is started, so a bad call never launches the resident
            // instance.
            Oslib.LogError("Missing argument: modeldir (-md)");
            return (ExitCode.BadParameters);
         }

         //----
         // start cfgmgr
         eRet = StartCfgMgrIfNotRunning(false,
                                        out iStale); // show error
         // Any failure to start the resident instance ends the request with that code.
         if (eRet != ExitCode.Success)
         {
            return (eRet);
         }

         //----
         // show config via IPC to cfgmgr
         if (!Ipc.IssueShowConfig(a_szModelDir,
                                  iStale))
         {
            Oslib.LogError("***Unable to issue show config command");

            // The error box is shown here even though StartCfgMgrIfNotRunning was asked not to
            // show one.
            ms_ipc.Ready(100);
            MessageBox.ShowErrorUi(Strings.ErrorAppStart, MessageBox.ExitButton.None);

            return (ExitCode.ErrorCfgMgr);
         }

         // success
         Oslib.LogInfo("issued show config");
         return (ExitCode.Success);
      } // ShowConfigCommandline

      //************************************************************************
      private static int ShowMessage(string a_szMessageXml)
      {
         // vars
         string szText;
         string szLabel;
         string szCaption;
         MessageBoxButtons mbb;
         MessageBoxIcon mbi;
         MessageBoxDefaultButton mbd;
         List<string> lszArgs;
         string szCheck;
         string szXmlArg;
         int i;

         /////////
         // top

         //--
         // <label>
         szCheck = "label";
         // The label is used as a resource key, not as text: FormResources.String looks it up, and
         // a missing tag falls back to the ErrorUnexpected key.
         szText = Oslib.XmlGetContent(ref a_szMessageXml,
                                      szCheck,
                                      "ErrorUnexpected");
         szLabel = FormResources.String(szText, null);

         //--
         // <caption>
         szCheck = "caption";
         szCaption = Oslib.XmlGetContent(ref a_szMessageXml,
                                         szCheck);
         // An empty caption is passed as null rather than as an empty title.
         if (szCaption == "")
         {
            szCaption = null;
         }

         //--
         // <buttons>
         szCheck = "buttons";
         szText = Oslib.XmlGetContent(ref a_szMessageXml,
                                      szCheck,
                                      "OK");
         // Enum.TryParse without ignoreCase is case-sensitive, so the tag must match a member name
         // such as "YesNo"; a numeric string also parses.
         if (!Enum.TryParse(szText, out mbb))
         {
            Oslib.LogError("not a supported button: " + szText);
            mbb = MessageBoxButtons.OK;
         }

         //--
         // <icon>
         szCheck = "icon";
         szText = Oslib.XmlGetContent(ref a_szMessageXml,
                                      szCheck,
                                      "Error");
         if (!Enum.TryParse(szText, out mbi))
         {
            Oslib.LogError("not a supported icon: " + szText);
            // A missing tag yields the Error icon, but an unparsable one yields None rather than
            // Error.
            mbi = MessageBoxIcon.None;
         }

         //--
         // <defaultbutton>
         szCheck = "defaultbutton";
         szText = Oslib.XmlGetContent(ref a_szMessageXml,
                                      szCheck,
                                      "Button1");
         if (!Enum.TryParse(szText, out mbd))
         {
            Oslib.LogError("not a supported default button: " + szText);
            mbd = MessageBoxDefaultButton.Button1;
         }

         //--
         // <argX>
         lszArgs = new List<string>();
         // Reads arg1, arg2 and so on until the first missing tag, so with arg1 and arg3 only arg1
         // is used; the sentinel default tells a missing tag from an empty one.
         for (i = 1;
              true;
              i++)
         {
            // construct tag
            szCheck = "arg" + i;
            szXmlArg = Oslib.XmlGetContent(ref a_szMessageXml,
                                           szCheck,
                                           "__$NOTFOUND$__");
            if (szXmlArg == "__$NOTFOUND$__")
            {
               break;
            }

            lszArgs.Add(szXmlArg);
         }

         try
         {
            // string.Format fails when the label names a placeholder with no matching argument;
            // for example, "{0} of {1}" with only arg1 falls back to the ErrorUnexpected text.
            szText = string.Format(szLabel,
                                   lszArgs.ToArray());
         }
         catch
         {
            szText = FormResources.String("ErrorUnexpected", null);
         }

         // success
         ms_ipc.Ready(100);

         // The result of MessageBox.Show is returned as an int and becomes the process exit code
         // through Main.
         return ((int)MessageBox.Show(szText,
                                      MessageBox.ExitButton.None,
                                      "",
                                      mbb,
                                      mbi,
                                      mbd,
                                      szCaption));
      } // ShowMessage

      //************************************************************************
      private static ExitCode StartCfgMgrIfNotRunning(bool a_blShowError, out int a_iStale)
      {
         // Stays Success unless the start below fails or throws.
         ExitCode eRet;

         // is it running?
         if (AlreadyRunning())
         {
            // When AlreadyRunning returns false, this process now holds the single-instance event,
            // which is why the child must be started with "-2".
            a_iStale = 0;
            return (ExitCode.Success);
         }

         ///////////
         // top

         // vars
         Oslib.CfgDrvlet cfg;

         Oslib.LogInfo("cfgmgr not running, so start it");

         a_iStale = 0;

         //----
         // not running, so start it
         eRet = ExitCode.Success;
         try
         {
            // start in "role" mode
            using (Process proc = new Process())
            {
               cfg = Oslib.CfgDrvlet.cfgmgr1;
               // The program is the cfgmgr1 config value, the same one used by Relaunch and Usage.
               proc.StartInfo.FileName = Oslib.CfgGetDrvlet(cfg); // any
               // With "-2", the child's own AlreadyRunning check passes although this process
               // holds the event, so it continues into resident mode.
               proc.StartInfo.Arguments = "-2"; // differentiator

               // start it
               if (!proc.Start())
               {
                  Oslib.LogError("cfgmgr - not started");
                  eRet = ExitCode.ErrorCfgMgr;
               }
            }
         }
         catch (Exception e)
         {
            Oslib.LogError("cfgmgr - new app NOT started: " + e.Message);
            eRet = ExitCode.ErrorCfgMgr;
         }

         // test for success
         if (eRet != ExitCode.Success)
         {
            // Every caller in this class passes false, so failures here only log.
            if (a_blShowError)
            {
               ms_ipc.Ready(100);
               MessageBox.ShowErrorUi(Strings.ErrorAppStart, MessageBox.ExitButton.None);
            }

            return (eRet);
         }

         // it might not be ready right away
         a_iStale = 5000;

         Oslib.LogInfo("cfgmgr now running");
         return (ExitCode.Success);
      } // StartCfgMgrIfNotRunning

      //************************************************************************
      private static void Usage()
      {
         string szText;

         szText = "\n";

         Oslib.CfgDrvlet cfg = Oslib.CfgDrvlet.cfgmgr1;
         // The usage header names the program from the cfgmgr1 config value.
         szText += "\nUsage: " + Oslib.CfgGetDrvlet(cfg) + " [opt [flags]]";
         szText += "\n";
         szText += "\n   where 'opt' is one of following:";
         szText += "\n   --------------------------------";
         szText += "\n      -expc  export a scanner's configs";
         szText += "\n                -d & -md are required";
         szText += "\n      -i     install the app and start it";
         szText += "\n                -ws is optional";
         szText += "\n                -admin is also allowed and is optional";
         szText += "\n      -imp   import an exported filed";
         szText += "\n                -f is required";
         szText += "\n      -l     launch given button's config (# must be next argument)";
         szText += "\n                -md & -bn are required";
         szText += "\n      -os    only start app";
         szText += "\n                -ws is optional";
         szText += "\n      -ox    only stop all apps";
         szText += "\n                -wx is optional";
         szText += "\n      -sc    show scanner configuration screen";
         szText += "\n                -md is required";
         szText += "\n      -sm    show a message (xml about the msg must be next argument";
         szText += "\n      -smb64 show a message (Base64 xml about the msg must be next argument";
         szText += "\n      -u     if no longer needed, uninstall the app";
         szText += "\n                -nd & -wx are optional";
         szText += "\n      -uf    uninstall the app, no matter what";
         szText += "\n                -nd is optional";
         szText += "\n      -uw    wait for given file to be deleted, then uninstall app";
         szText += "\n                if not need otherwise restart app since it is needed";
         szText += "\n                -f is required; -wf & -ws are optional";
         szText += "\n      -uxrw  stop all apps, re-launch this exe with '-uw', then";
         szText += "\n                immediately exit (waiting is done by re-launched exe)";
         szText += "\n                -f is required; -wf, -ws & -wx are optional";
         szText += "\n      -admin set Admin mode, one of the following must be next argument:";
         szText += "\n                on         turn on Admin mode";
         szText += "\n                off        turn off Admin mode";
         szText += "\n                disabled   disable/hide Admin mode";

         szText += "\n";
         szText += "\n   where 'flag' is one of following:";
         szText += "\n   --------------------------------";
         szText += "\n      -bn    the button to launch (# must be next argument)";
         szText += "\n      -d     the directory name (name must be next argument)";
         szText += "\n      -f     the file name (name must be next argument)";
         szText += "\n      -md    the modeldir the action is for (modeldir must be next argument)";
         szText += "\n      -mn    the scanner model number the action is for (model must be next argument)";
         szText += "\n      -nd    no delete for uninstall";
         szText += "\n      -wf    override # secs to wait for file to be deleted (# must be next argument)";
         szText += "\n      -ws    override # secs to wait for app to start (# must be next argument)";
         szText += "\n      -wx    override # secs to wait for apps to stop (# must be next argument)";
         szText += "\n";

         Oslib.LogInfo(szText);
      } // Usage

      //***********************************************************************
      // in-memory app with tray icon (but the window is not visible)
      private class FormHidden : Form
      {
         /// <summary>
         /// The constructor also creates the static show-config timer, so that timer exists only
         /// after the first FormHidden is built.
         /// </summary>
         public FormHidden()
         {
            AutoSize = false;

            FormBorderStyle = FormBorderStyle.FixedToolWindow;

            MinimizeBox = false;
            MaximizeBox = false;
            // A zero size, minimized state and no taskbar button keep the form out of sight while
            // it still owns the message loop.
            Size = new Size(0, 0);
            ShowIcon = false;
            ControlBox = false;
            ShowInTaskbar = false;
            Text = "";
            Visible = false;
            WindowState = System.Windows.Forms.FormWindowState.Minimized;

            // even though the icon is not visible, it will still
            // show up in the task manager applications tab
            ShowIcon = false;

            // this way, we can handle the case where another app loses
            // focus to the tray icon (they will receive the focus
            // event since we did)
            Activated += FormHiddenEvent;
            // Both events set the opacity to 0, so the form stays invisible whenever it is
            // activated or focused.
            GotFocus += FormHiddenEvent;

            Shown += FormShownEvent;

            // if user + command-line exits or a taskmanager kill, we need to close the app
            FormClosed += Form_FormClosed;

            // timer used when showing the config screen
            ms_timerShowConfig = new System.Windows.Forms.Timer() {
               Interval = 100, // 100ms
            };
            // Tick runs on this form's thread, where ShowConfigFromIpc and FormShownEvent start
            // the timer.
            ms_timerShowConfig.Tick += ShowConfigTimer_Tick;
         } // FormHidden() - constructor

         //------------
         // this is used when buttons are launched and something is pulled back
         // into focus - this will prevent the behind app from pulling focus
         private static void FormHiddenEvent(object sender, EventArgs e)
         {
            Form p = sender as Form;
            if (p != null)
            {
               // Only a Form sender is changed; any other sender is ignored.
               p.Opacity = 0;
            }
         } // method: FormHiddenEvent

         //************************************************************************
         // if the user does shift-tab or ctrl-tab, we get a Shown event for this
         // app, so we need to do our work here.
         private static void FormShownEvent(object sender, EventArgs e)
         {
            FormHiddenEvent(sender, e);

            // are we to show the admin link?
            if (ms_blShowAdmin && ms_timerShowConfig != null)
            {
               // Asks the timer to show config with the tag "admin" instead of a model dir, and
               // only when -sa was given.
               ms_timerShowConfig.Tag = "" + "admin";
               ms_timerShowConfig.Start();
            }
         }

         //************************************************************************
         private static void Form_FormClosed(object sender, FormClosedEventArgs e)
         {
            Oslib.LogDebug("hidden form closing");
            // Runs the same teardown as Main, which calls Close again after Application.Run
            // returns.
            Program.Close();
         }


         //************************************************************************
         private void ShowConfigTimer_Tick(object sender, EventArgs e)
         {
            if (ms_timerShowConfig == null)
            {
               // Guards a tick arriving when the timer field is null.
               Oslib.LogInfo("ShowConfig - got extra time tick");
               return;
            }

            // stop normal should be before we check things, in case an
            // error/hang (e.g. modal dialog missing) happens, we won't hammer
            // the process space.
            ms_timerShowConfig.Stop();

            // The timer was stopped before this check, so a missing tray icon drops the request
            // instead of retrying it.
            if (ms_trayicon == null)
            {
               Oslib.LogInfo("ShowConfig - no tray app");
               return;
            }

            // this will handle the hung launch issues
            if (ms_trayicon.ShowConfig(ms_timerShowConfig.Tag as string))
            {
               Oslib.LogInfo("ShowConfig - config launch");
            }

         } // method: ShowConfigTimer_Tick

         public delegate void DelegateShowConfig(string a_szModelDir);
      }
      #endregion
   } // Program
} // ixtadex

/*
 * Runs a drvlet's about step and builds the XML that describes it. Program calls Init, which
 * decodes the base64 --showdialogb64 argument, opens the Oslib interface and asks the virtual
 * AboutData override for the about text and icon. Run then either shows a modal dialog or writes
 * that text as UTF-8 to standard output, and Exit passes the code through the Cleanup hook to
 * Oslib.Exit. The public static AboutData* helpers each return one tab-indented fragment of the
 * <about> document, and an override concatenates them with their Begin/End pairs. The
 * GetCompatibles* methods read other drvlets' about XML and match <compatibles> lists from both
 * sides to find keys that may be paired.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;


namespace drvletcore
{
    public partial class About : IDisposable
    {
        /// <summary>
        /// Parent window handle, parsed as hex from the parenthandle element of the decoded
        /// argument; it stays IntPtr.Zero when that element is absent or does not parse.
        /// </summary>
        public IntPtr IntptrApp { get; set; } = IntPtr.Zero;
        private BaseFormAbout m_baseformabout = null;
        private Icon m_icon = null;
        /// <summary>
        /// Set only when a --showdialogb64 argument is seen; Run uses it to choose the dialog over
        /// standard output, and Init uses it to decide whether to start the monitor thread.
        /// </summary>
        private bool m_blShowAboutDialog;
        /// <summary>
        /// Process id to watch; 0 (argument missing or unparsable) means no monitor thread is
        /// started.
        /// </summary>
        private int m_iPidixtadex;
        private volatile bool mv_blRunMonitorIxtadex; // volatile because it is accessed from other threads and main thread
        /// <summary>
        /// Used by the monitor loop as a one-second sleep that Run can cut short; it exists only
        /// when the monitor thread was started.
        /// </summary>
        private AutoResetEvent m_autoreseteventMonitorIxtadex = null;
        private Thread m_threadMonitorIxtadex = null;
        /// <summary>
        /// Filled by AboutData during Init and written to standard output by Run when no dialog is
        /// requested.
        /// </summary>
        private string m_szAbout = "";

        /// <summary>
        /// Fixed call order: Init, then Run, then Exit. On an Init failure Exit is called with that
        /// code first, so Run and the second Exit are reached only if Oslib.Exit returns.
        /// </summary>
        public static void Program(About a_about, string[] a_aszArgs)
        {
            ExitCode exitcode;

            exitcode = a_about.Init(a_about, a_aszArgs);
            if (exitcode != ExitCode.NoError)
            {
                a_about.Exit(exitcode);
            }

            exitcode = a_about.Run(exitcode);
            a_about.Exit(exitcode);
        }
        /// <summary>
        /// Reads --showdialogb64 (base64 of args with the parent handle and the pid of ixtadex,
        /// whose exit closes the dialog), starts the core, and gets the about data of the drvlet.
        /// </summary>
        private ExitCode Init(About a_about, string[] a_aszArgs)
        {
            foreach (string szArg in a_aszArgs)
            {
                // The split limit of 2 keeps every '=' of base64 padding in the value, e.g.
                // "--showdialogb64=abc=" gives ["--showdialogb64", "abc="].
                string[] aszArg = szArg.Split(new[] { '=' }, 2);
                // The length check skips a bare "--showdialogb64" with no '=' part, which would
                // otherwise index past the array.
                if (aszArg[0] == "--showdialogb64" && aszArg.Length == 2)
                {
                    string szArgs = OslibConvert.StringFromBase64(aszArg[1]);
                    m_blShowAboutDialog = true;
                    // A failed parse leaves m_iPidixtadex at 0, which later keeps the monitor
                    // thread from starting.
                    int.TryParse(Oslib.XmlGetContent(szArgs, "pidixtadex"), out m_iPidixtadex);
                    // The handle is read as hexadecimal with no "0x" prefix, e.g. "1A2B" becomes
                    // 6699; on failure IntptrApp keeps its default of IntPtr.Zero.
                    if (long.TryParse(Oslib.XmlGetContent(szArgs, "parenthandle"), System.Globalization.NumberStyles.HexNumber, null, out long lHandle))
                    {
                        IntptrApp = new IntPtr(lHandle);
                    }
                }
            }

            Assembly assembly = Assembly.GetEntryAssembly();
            // Oslib.Initialize must succeed before Interfaceopen is called; nothing is open yet on
            // this path, so returning directly is enough.
            if (assembly == null || !Oslib.Initialize(a_about, assembly, Oslib.DrvletType.none))
            {
                return ExitCode.OslibFailed;
            }
            if (!Oslib.XmlIsStatusSuccess(Oslib.Interfaceopen()))
            {
                return ExitCode.OslibFailed;
            }
            // Runs before the Initialize and AboutData overrides, so both already see the chosen
            // UI language.
            CfgmgrDataLanguage.SetUiLanguage(false);

            // The override's own setup hook; on failure the interface opened above is closed here
            // because Program then skips Run, where Interfaceclose is otherwise called.
            ExitCode exitcode = Initialize(a_aszArgs);
            if (exitcode != ExitCode.NoError)
            {
                Oslib.Interfaceclose();
                return exitcode;
            }
            // The icon returned here is owned by this object and released in Dispose.
            m_szAbout = AboutData(out m_icon);

            // The monitor is only useful when a dialog will be shown and there is a pid to watch.
            if (m_blShowAboutDialog && m_iPidixtadex != 0)
            {
                mv_blRunMonitorIxtadex = true;
                m_autoreseteventMonitorIxtadex = new AutoResetEvent(false);
                // A background thread does not keep the process alive, so the process can end
                // after the dialog closes even if the loop is still waiting.
                m_threadMonitorIxtadex = new Thread(MonitorIxtadex) { IsBackground = true };
                m_threadMonitorIxtadex.Start();
            }
            return ExitCode.NoError;
        }
        public About() { }
        /// <summary>
        /// The finalizer path calls the same release code as Dispose, so undisposed objects still
        /// free the event, icon and form.
        /// </summary>
        ~About()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the event, icon and form, nulling each so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool a_blDisposing)
        {
            if (m_autoreseteventMonitorIxtadex != null)
            {
                m_autoreseteventMonitorIxtadex.Dispose();
                m_autoreseteventMonitorIxtadex = null;
            }
            if (m_icon != null)
            {
                m_icon.Dispose();
                m_icon = null;
            }
            if (m_baseformabout != null)
            {
                m_baseformabout.Dispose();
                m_baseformabout = null;
            }
        }

        /// <summary>
        /// Polls once a second and closes the dialog once the process with m_iPidixtadex has
        /// exited. It returns at once when there is no pid or no event. GetProcessById throws when
        /// no such process runs, and the catch ends the loop.
        /// </summary>
        private void MonitorIxtadex()
        {
            if (m_iPidixtadex == 0 || m_autoreseteventMonitorIxtadex == null)
            {
                return;
            }

            try
            {
                while (mv_blRunMonitorIxtadex)
                {
                    // If error gets thrown, it is likely because there is no parent ixtadex.exe.
                    System.Diagnostics.Process processParent = System.Diagnostics.Process.GetProcessById(m_iPidixtadex);
                    if (processParent == null || processParent.HasExited)
                    {
                        // The check runs on the monitor thread, so Close is marshalled through
                        // Invoke onto the thread that owns the form; closing ends the ShowDialog
                        // call in ShowAboutDialog.
                        m_baseformabout?.Invoke(new MethodInvoker(() => { m_baseformabout.Close(); }));
                        break; // breaks even if mv_blRunMonitorIxtadex == true
                    }
                    // Waiting on the event rather than sleeping lets Run's Set wake the loop at
                    // once so it can see the cleared flag.
                    m_autoreseteventMonitorIxtadex.WaitOne(1000);
                }
            }
            catch
            {
                // If there were an exception, then ixtadex.exe is no longer the parent.
            }
        }

        /// <summary>
        /// Receives the code from Program and returns it unchanged after closing the Oslib
        /// interface opened in Init.
        /// </summary>
        private ExitCode Run(ExitCode a_exitcode)
        {
            if (m_blShowAboutDialog)
            {
                // Blocks until the form closes, either from the user or from the monitor thread.
                ShowAboutDialog();
                mv_blRunMonitorIxtadex = false; // loop might end on its own if ui's dialog is closed
                // Wakes the monitor's one-second wait so the thread sees the cleared flag
                // promptly; the null check covers runs where no monitor was started.
                m_autoreseteventMonitorIxtadex?.Set();
            }
            else
            {
                if (Oslib.OsIsWindows()) { NativeMethods.AttachConsole(-1); } // parent process stdout
                // Writing encoded bytes to the raw output stream keeps the text in UTF-8 whatever
                // Console.OutputEncoding is set to.
                byte[] bytesUtf8 = Encoding.UTF8.GetBytes(m_szAbout);
                using (Stream stream = Console.OpenStandardOutput())
                {
                    stream.Write(bytesUtf8, 0, bytesUtf8.Length);
                    stream.Flush();
                    stream.Close();
                }
            }
            // Logged before Interfaceclose while the interface is still open.
            Oslib.LogDebug("exit code: " + a_exitcode, Oslib.GetSourcePath(), Oslib.GetLineNum());
            Oslib.Interfaceclose();
            return a_exitcode;
        }
        private void Exit(ExitCode a_exitcode)
        {
            // The Cleanup override may replace the code before it becomes the process exit code.
            a_exitcode = Cleanup(a_exitcode);
            int iExitcode = (int)a_exitcode;
            Oslib.Exit(iExitcode);
        }

        /// <summary>
        /// Opens the &lt;about&gt; element and adds key and graphic; a null or empty key falls back
        /// to this drvlet's configured drvletkey. AboutDataEnd closes the element, so the two must
        /// be used as a pair.
        /// </summary>
        public static string AboutDataBegin(Image a_image = null, string a_szKey = null)
        {
            string szReturn = "<about>\n";

            if (string.IsNullOrEmpty(a_szKey))
            {
                szReturn += "\t<key>" + Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.drvletkey) + "</key>\n";
            }
            else
            {
                szReturn += "\t<key>" + a_szKey + "</key>\n";                
            }
            szReturn += "\t<graphic>" + OslibConvert.ImageToBase64(a_image) + "</graphic>\n";
            return szReturn;
        }
        public static string AboutDataEnd(string a_szLicense = null)
        {
            // An empty or null license is written as "none", so the element is never empty.
            if (string.IsNullOrEmpty(a_szLicense))
            {
                a_szLicense = "none";
            }
            // Closes the <about> element opened by AboutDataBegin.
            return $"\t<license>{a_szLicense}</license>\n</about>";
        }

        /// <summary>
        /// Input is comma-separated id,name pairs, and only the ids are written:
        /// "g1,First,g2,Second" gives groups g1 and g2. With an odd count the last id is still
        /// written, and an empty input gives a single group "any".
        /// </summary>
        public static string AboutDataGroups(string a_szGroups = null)
        {
            string szReturn = "\t<groups>\n";

            if (string.IsNullOrEmpty(a_szGroups))
            {
                szReturn += "\t\t<group>\n\t\t\t<id>any</id>\n\t\t</group>\n";
            }
            else
            {
                string[] aszGroups = a_szGroups.Split(',');
                for (int idx = 0; idx < aszGroups.Length; idx += 2) // id and name together
                {
                    szReturn += $"\t\t<group>\n\t\t\t<id>{aszGroups[idx]}</id>\n\t\t</group>\n";
                }
            }

            szReturn += "\t</groups>\n";
            return szReturn;
        }

        /// <summary>
        /// Builds &lt;languages&gt; with English first, then one entry for each supported UI
        /// language whose text differs from English. The title is required; the description is
        /// optional and is written only when English has one.
        /// </summary>
        public static string AboutDataLanguages(ResourceManager a_resourcemanager, string a_szResourceTitle, string a_szResourceDescription = null, List<string> a_lszLanguages = null)
        {
            string szReturn = "\t<languages>\n";

            // First the default language.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en"); // default culture -- do not change!
            // The "en" culture is the fixed baseline that every other language is compared against
            // below.
            string szEn = null;
            if (!string.IsNullOrEmpty(a_szResourceTitle))
            {
                szEn = a_resourcemanager.GetString(a_szResourceTitle, culture);
            }
            // A null or empty title key, or a key missing from the resources, leaves szEn as the
            // key text itself.
            if (szEn == null)
            {
                szEn = a_szResourceTitle; // default or nohit to right side tells us to show the actual key name
            }

            string szEnDesc = null;
            // With no description key, szEnDesc stays null, which turns off every <description>
            // element below.
            if (!string.IsNullOrEmpty(a_szResourceDescription))
            {
                szEnDesc = a_resourcemanager.GetString(a_szResourceDescription, culture);
                if (szEnDesc == null)
                {
                    szEnDesc = a_szResourceDescription; // default or nohit to right side tells us to show the actual key name
                }
            }

            // English is always written under the core id en_usa, before any other language.
            szReturn += $"\t\t<language>\n\t\t\t<id>en_usa</id>\n\t\t\t<value><![CDATA[{szEn}]]></value>\n";
            if (!string.IsNullOrEmpty(szEnDesc))
            {
                szReturn += $"\t\t\t<description><![CDATA[{szEnDesc}]]></description>\n";
            }
            szReturn += "\t\t</language>\n";

            // When the caller passes no list, all supported UI languages are tried.
            a_lszLanguages ??= CfgmgrDataLanguage.SupportedUiLanguages;

            foreach (string szLang in a_lszLanguages)
            {
                // "en" and every "en-" culture are dropped because the en_usa entry above already
                // covers them.
                if (szLang == "en" || szLang.StartsWith("en-")) // skip all English to keep lang list shorter
                {
                    Oslib.LogDebug($"skipping - English already added: {szLang}", Oslib.GetSourcePath(), Oslib.GetLineNum());
                    continue;
                }

                // Languages without a core id mapping are logged and left out, since the entry
                // needs that id.
                string szLangCore = CfgmgrDataLanguage.LangUiToCore(szLang);
                if (string.IsNullOrEmpty(szLangCore))
                {
                    Oslib.LogError($"skipping - unable to get core lang id: {szLang}", Oslib.GetSourcePath(), Oslib.GetLineNum());
                    continue;
                }

                culture = new System.Globalization.CultureInfo(szLang);
                // ResourceManager falls back through parent cultures to the neutral resources, so
                // a language with no translation usually returns the same text as English.
                string szLangText = a_resourcemanager.GetString(a_szResourceTitle, culture);
                string szLangFriendlyText = null;
                // The description is looked up only when English has one; otherwise
                // szLangFriendlyText stays null, which equals a null szEnDesc in the comparison
                // below.
                if (!string.IsNullOrEmpty(szEnDesc) && !string.IsNullOrEmpty(a_szResourceDescription))
                {
                    szLangFriendlyText = a_resourcemanager.GetString(a_szResourceDescription, culture);
                }

                // A language whose title and description both equal English adds nothing, so
                // untranslated languages stay out of the list.
                if (szLangText == szEn && szLangFriendlyText == szEnDesc)
                {
                    Oslib.LogDebug($"skipping - matches English: {szLang}", Oslib.GetSourcePath(), Oslib.GetLineNum());
                    continue;
                }

                if (szLangText == null)
                {
                    szLangText = szEn; // the resource file was missing the key, so fall back to English
                }
                if (szLangFriendlyText == null)
                {
                    szLangFriendlyText = szEnDesc; // the resource file was missing the key, so fall back to English
                }

                szReturn += $"\t\t<language>\n\t\t\t<id>{szLangCore}</id>\n\t\t\t<value><![CDATA[{szLangText}]]></value>\n";
                // Mirrors the English entry: a description appears only when English has one, with
                // a missing translation already replaced by English above.
                if (!string.IsNullOrEmpty(szEnDesc))
                {
                    szReturn += $"\t\t\t<description><![CDATA[{szLangFriendlyText}]]></description>\n";
                }
                szReturn += "\t\t</language>\n";
            }

            szReturn += "\t</languages>\n";
            return szReturn;
        }

        public static string AboutDataModesBegin()
        {
            return "\t<modes>\n";
        }
        public static string AboutDataModesEnd()
        {
            return "\t</modes>\n";
        }

        /// <summary>
        /// Unlike the driverext and lexexe helpers, this passes an unsupported flag on;
        /// AboutDataModesType then returns "" for it.
        /// </summary>
        public static string AboutDataModesApp(bool a_blSupported, bool a_blHasUi = true, bool a_blHasConfig = true, bool a_blConfigSupportsAdmin = true)
        {
            return AboutDataModesType("app", a_blSupported, a_blHasUi, a_blHasConfig, a_blConfigSupportsAdmin);
        }

        /// <summary>
        /// Unsupported gives "", so calling it adds no mode.
        /// </summary>
        public static string AboutDataModesDriverext(bool a_blSupported, bool a_blHasUi = true, bool a_blHasConfig = true, bool a_blConfigSupportsAdmin = true)
        {
            if (!a_blSupported)
            {
                return "";
            }
            return AboutDataModesType("driverext", a_blSupported, a_blHasUi, a_blHasConfig, a_blConfigSupportsAdmin);
        }

        /// <summary>
        /// Lexexe is written with no ui element and no config mode, so only a single &lt;mode&gt;
        /// with id lexexe is produced.
        /// </summary>
        public static string AboutDataModesLexexe(bool a_blSupported)
        {
            if (!a_blSupported)
            {
                return "";
            }
            return AboutDataModesType("lexexe", a_blSupported, false, false, true);
        }

        public static string AboutDataCompatiblesBegin()
        {
            return "\t<compatibles>\n";
        }
        public static string AboutDataCompatiblesEnd()
        {
            return "\t</compatibles>\n";
        }

        public static string AboutDataCompatibleApp(string a_szKey, string a_szName = "")
        {
            // a_szKey is the drvlet key for what kind of drvlet works with this app
            // a_szName is the name of the drvlet that the app works well with; should only be used if a_szKey is drvlet.

            if (a_szKey != "any" && a_szKey != "anydrvlet" && a_szKey != "anyprogram" && a_szKey != "self" && !IsKeyDrvlet(a_szKey) && !IsKeyProgram(a_szKey))
            {
                // Accepted: any, anydrvlet, anyprogram, self, a well-formed drvlet key or a
                // program-prefixed key; anything else is logged and contributes an empty string.
                Oslib.LogError("bad a_szDrvletkey for app: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                return "";
            }

            // "self" is replaced by this drvlet's own key and program name, so the entry names
            // this drvlet explicitly.
            if (a_szKey == "self")
            {
                a_szKey = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.drvletkey); // takes priority over program, below; used for things like ixtadex as a drvlet and a program
                a_szName = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.programname);
            }

            // A drvlet key without a name is logged and shown as an error, but the entry is still
            // written, without a name.
            if (IsKeyDrvlet(a_szKey) && string.IsNullOrEmpty(a_szName))
            {
                Oslib.LogError("need a name to go with a drvlet key: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                MessageBox.ShowErrorUi("programmer forgot to include a name for drvlet-app: " + a_szKey);
            }

            return AboutDataCompatibleXml("app", a_szKey, a_szName);
        }

        public static string AboutDataCompatibleDriverext(string a_szKey, string a_szName = "")
        {
            // a_szKey is the drvlet key for what kind of drvlet works with this drvlet-include
            // a_szName is the name of the drvlet that the drvlet-ip works well with; should only be used if a_szKey is drvlet.
            // Drvlet-ip compatibility does NOT rely on program keys.

            if (a_szKey != "any" && a_szKey != "anydrvlet" && a_szKey != "none" && a_szKey != "self" && !IsKeyDrvlet(a_szKey))
            {
                // Unlike apps, "none" is accepted here while program keys and anyprogram are
                // rejected.
                Oslib.LogError("bad a_szDrvletkey for driverext: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                return "";
            }

            // Same "self" replacement as for apps.
            if (a_szKey == "self")
            {
                a_szKey = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.drvletkey); // takes priority over program; used for things like ixtadex that listed as a drvlet and a program
                a_szName = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.programname);
            }

            // Same missing-name check as for apps; the entry is still written.
            if (IsKeyDrvlet(a_szKey) && string.IsNullOrEmpty(a_szName))
            {
                Oslib.LogError("need a name to go with a drvlet key: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                MessageBox.ShowErrorUi("programmer forgot to include a name for drvlet-ip: " + a_szKey);
            }

            return AboutDataCompatibleXml("driverext", a_szKey, a_szName);
        }

        public static string AboutDataFilesBegin()
        {
            return "\t<files>\n";
        }
        public static string AboutDataFilesEnd()
        {
            return "\t</files>\n";
        }
        /// <summary>
        /// An empty name or owner gives an empty string, so the file is left out.
        /// </summary>
        public static string AboutDataFilesFile(string a_szName, string a_szOwner)
        {
            string szName = a_szName;

            if (string.IsNullOrEmpty(a_szName) || string.IsNullOrEmpty(a_szOwner))
            {
                return "";
            }

            // A name with no slash of either kind is put under the files folder, e.g. "x.dll"
            // becomes "*\files\x.dll", while "bin/x.dll" is kept as given.
            if (!szName.Contains('\\') && !szName.Contains('/'))
            {
                szName = @$"*\files\{szName}"; // a bare file name goes under the files folder
            }

            return
            "\t\t<file>\n" +
           $"\t\t\t<name><![CDATA[{szName}]]></name>\n" +
           $"\t\t\t<owner><![CDATA[{a_szOwner}]]></owner>\n" + 
            "\t\t</file>\n";
        }

        public static string AboutDataScannersBegin()
        {
            return "\t<scanners>\n";
        }
        public static string AboutDataScannersEnd()
        {
            return "\t</scanners>\n";
        }
        /// <summary>
        /// A null or empty model gives the generic anyadf scanner. Otherwise the first comma field
        /// is the id and each later field is a model or, if it starts with '#', a serial number
        /// with all '#' removed: "m1,#123,m2" gives id m1, serialnumber 123 and model m2.
        /// </summary>
        public static string AboutDataScannerAdf(string a_szModel = null)
        {
            string szReturn = "";
            if (string.IsNullOrEmpty(a_szModel))
            {
                return "\t\t<scanner>\n\t\t\t<id>anyadf</id>\n\t\t</scanner>\n";
            }

            string[] aszModel = a_szModel.Split(',');
            if (aszModel.Length > 0)
            {
                szReturn += $"\t\t<scanner>\n\t\t\t<id>{aszModel[0]}</id>\n";
                for(int idx = 1; idx < aszModel.Length; ++idx) // serial numbers start with '#', everything else is a model
                {
                    if (aszModel[idx].StartsWith('#'))
                    {
                        szReturn += $"\t\t\t<serialnumber>{aszModel[idx].Replace("#", "")}</serialnumber>\n";
                    }
                    else
                    {
                        szReturn += $"\t\t\t<model>{aszModel[idx]}</model>\n";
                    }
                }
                szReturn += "\t\t</scanner>\n";
            }
            else
            {
                Oslib.LogError("scanner model is not formatted properly: " + a_szModel, Oslib.GetSourcePath(), Oslib.GetLineNum());
            }

            return szReturn;
        }
        /// <summary>
        /// A null or empty model gives the generic anyflatbed scanner. Only a single value is
        /// accepted: "a" gives id a, while "a,b" is logged and gives an empty string.
        /// </summary>
        public static string AboutDataScannerFlatbed(string a_szModel = null)
        {
            string szReturn = "";
            if (string.IsNullOrEmpty(a_szModel))
            {
                return "\t\t<scanner>\n\t\t\t<id>anyflatbed</id>\n\t\t</scanner>\n";
            }

            string[] aszModel = a_szModel.Split(',');
            if (aszModel.Length == 1)
            {
                szReturn += $"\t\t<scanner>\n\t\t\t<id>{aszModel[0]}</id>\n";
                szReturn += "\t\t</scanner>\n";
            }
            else
            {
                Oslib.LogError("scanner model is not formatted properly: " + a_szModel, Oslib.GetSourcePath(), Oslib.GetLineNum());
            }

            return szReturn;
        }

        /// <summary>
        /// Writes four fixed version entries (package, drvlet, drvletcore, driverext) followed by
        /// any extra pairs from the caller.
        /// </summary>
        public static string AboutDataVersions(string a_szVersions = null)
        {
            // a_szVersions is a comma delimited set of id,version.
            // <versions>
            //     <version>
            //          <id>drvlet</id>
            //          <number>x.x.x.x</number>
            //     </version>
            // </versions>
            string szReturn = "";

            // package
            string szPackageAppXmlPath = OslibFile.PathBase(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblylocation), true);
            // The package version comes from setupwizard.xml in the same folder as the drvlet's
            // assembly.
            szPackageAppXmlPath = OslibFile.PathAppend(szPackageAppXmlPath, "setupwizard.xml");
            if (OslibFile.Exists(szPackageAppXmlPath))
            {
                string szPackageAppXmlText = OslibFile.Read(szPackageAppXmlPath, null, true, false, 500);
                if (szPackageAppXmlText != null)
                {
                    // The version is taken from the info content of that file; when the file, the
                    // info content or the attribute is missing, the package number is written
                    // empty.
                    szPackageAppXmlText = Oslib.XmlGetContent(szPackageAppXmlText, "info");
                    szPackageAppXmlText = Oslib.XmlGetAttribute(szPackageAppXmlText, "data", "version");
                    if (!string.IsNullOrEmpty(szPackageAppXmlText))
                    {
                        szReturn = szPackageAppXmlText;
                    }
                }
            }

            // drvlet
            szReturn = 
            $"\t<versions>\n" +
            $"\t\t<version>\n" +
            $"\t\t\t<id>package</id>\n" +
            $"\t\t\t<number>{szReturn}</number>\n" +
            $"\t\t</version>\n" +
            $"\t\t<version>\n" +
            $"\t\t\t<id>drvlet</id>\n" +
            $"\t\t\t<number>{Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblyversion)}</number>\n" +
            $"\t\t</version>\n" +
            $"\t\t<version>\n" +
            $"\t\t\t<id>drvletcore</id>\n" +
            $"\t\t\t<number>{Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.drvletcoreversion)}</number>\n" +
            $"\t\t</version>\n" +
            $"\t\t<version>\n" +
            $"\t\t\t<id>driverext</id>\n" +
            $"\t\t\t<number>{Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.driverextversion)}</number>\n" +
            $"\t\t</version>\n";

            // Extra versions must come as id,number pairs: "ocr,1.2,ui,3.4" adds ocr 1.2 and ui
            // 3.4, while "ocr,1.2,ui" is logged and adds nothing.
            if (a_szVersions != null)
            {
                string[] aszVersions = a_szVersions.Split(',');

                if (aszVersions.Length % 2 == 0)
                {
                    for (int idx = 0; idx < aszVersions.Length; idx += 2) // id and number together
                    {
                        szReturn += $"\t\t<version>\n\t\t\t<id>{aszVersions[idx]}</id>\n\t\t\t<number>{aszVersions[idx + 1]}</number>\n\t\t</version>\n";
                    }
                }
                else
                {
                    Oslib.LogError("additional versions are not formatted properly: " + a_szVersions, Oslib.GetSourcePath(), Oslib.GetLineNum());
                }
            }

            szReturn += "\t</versions>\n";
            return szReturn;
        }

        /// <summary>
        /// Takes a driverext drvlet key and returns the keys of the apps that can be paired with
        /// it. Null lists are replaced by Oslib's cached drvlet and program lists; a key that is
        /// not a drvlet key is logged and gives an empty list.
        /// </summary>
        public static List<string> GetCompatiblesAppKeys(
            string a_szKey,
            List<string> a_lszDrvlets = null, 
            List<string> a_lszPrograms = null)
        {
            List<string> szReturn = new List<string>();

            a_lszDrvlets ??= Oslib.GetDrvletsCached();
            a_lszPrograms ??= Oslib.GetProgramsCached();

            if (!IsKeyDrvlet(a_szKey))
            {
                Oslib.LogError("not a valid drvlet key: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                return new List<string>();
            }

            // With true, this finds a_szKey's entry, requires it to have the driverext mode and
            // returns its app-type compatibles; an empty result counts as no restriction in the
            // checks below.
            List<string> lszRestrictions = FindDrvletAndGetRestrictions(a_szKey, a_lszDrvlets, true);

            // Drvlets - check each drvlet compared to requested drvlet.
            foreach (string szOlxml in a_lszDrvlets)
            {
                // Only drvlets that offer the app mode are candidates.
                if (Oslib.XmlGetContent(szOlxml, "modes").Contains("<id>app</id>"))
                {
                    string szCompatDrvletKey = Oslib.XmlGetContent(szOlxml, "key");
                    if (IsCompatibleDrvlet(szCompatDrvletKey, lszRestrictions)) // passing in the app in front of the drivers, which is the right order
                    {
                        // Driver matches restrictions, so double check that the match also holds from the other side.
                        List<string> lszCompatibles = GetCompatiblesForType(szOlxml, false);
                        if (IsCompatibleDrvlet(a_szKey, lszCompatibles)) // passing in the driver in front of the app, which is the right order
                        {
                            szReturn.Add(szCompatDrvletKey);
                        }
                    }
                }
            }

            // Programs
            foreach (string szProgramXml in a_lszPrograms)
            {
                string szKeyProgram = Oslib.XmlGetContent(szProgramXml, "key");
                if (!IsCompatibleProgram(szKeyProgram, lszRestrictions))
                {
                    szReturn.Add(szKeyProgram);
                }
            }

            return szReturn;
        }

        /// <summary>
        /// Takes an app drvlet key or a program key and returns the driverext drvlet keys that can
        /// run with it. An empty string in the result stands for running without any driverext.
        /// </summary>
        public static List<string> GetCompatiblesDriverextKeys(string a_szKey, List<string> a_lszDrvlets = null)
        {
            List<string> szReturn = new List<string>();

            a_lszDrvlets ??= Oslib.GetDrvletsCached();

            // An empty key is only a debug message, while any other unknown key is logged as an
            // error; both give an empty list.
            if (!IsKeyProgram(a_szKey) && !IsKeyDrvlet(a_szKey))
            {
                if (string.IsNullOrEmpty(a_szKey))
                {
                    Oslib.LogDebug("not a valid drvlet or program key: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                    return new List<string>();
                }

                Oslib.LogError("not a valid drvlet or program key: " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                return new List<string>();
            }

            // With false, this requires app mode and returns the driverext-type compatibles. A
            // program key is not a drvlet key, so it always gets an empty list here and counts as
            // unrestricted.
            List<string> lszRestrictions = FindDrvletAndGetRestrictions(a_szKey, a_lszDrvlets, false);
            if (lszRestrictions.Count <= 0 || lszRestrictions.Contains("any") || lszRestrictions.Contains("none"))
            {
                szReturn.Add(""); // no restrictions, so running without a drvlet-ip is also an option
            }

            // Drvlets
            foreach (string szOlxml in a_lszDrvlets)
            {
                // Only drvlets that offer the driverext mode are candidates.
                if (Oslib.XmlGetContent(szOlxml, "modes").Contains("<id>driverext</id>"))
                {
                    string szCompatDrvletKey = Oslib.XmlGetContent(szOlxml, "key");
                    if (IsCompatibleDrvlet(szCompatDrvletKey, lszRestrictions)) // passing in the ui in front of the drivers, which is the right order
                    {
                        // Driver matches restrictions, so double check that the match also holds from the other side.
                        List<string> lszCompatibles = GetCompatiblesForType(szOlxml, true);
                        if (IsCompatibleDrvlet(a_szKey, lszCompatibles) || IsCompatibleProgram(a_szKey, lszCompatibles)) // passing in the driver in front of the ui, which is the right order
                        {
                            szReturn.Add(szCompatDrvletKey);
                        }
                    }
                }
            }

            return szReturn;
        }

        /// <summary>
        /// Writes one &lt;mode&gt; with the given id plus, when config is on, a second mode with
        /// "-config" appended. For example "app" with ui, config and no admin gives mode app with
        /// ui true and mode app-config with admin false. Unsupported gives "".
        /// </summary>
        private static string AboutDataModesType(string a_szType, bool a_blSupported, bool a_blHasUi, bool a_blHasConfig, bool a_blConfigSupportsAdmin)
        {
            string szReturn;

            if (!a_blSupported)
            {
                return "";
            }

            szReturn = "\t\t<mode>\n" + "\t\t\t<id>" + a_szType + "</id>\n";
            if (a_blHasUi)
            {
                szReturn += "\t\t\t<ui>true</ui>\n";
            }
            szReturn += "\t\t</mode>\n";
            if (a_blHasConfig)
            {
                string szConfigSupportsAdmin = "false";
                if (a_blConfigSupportsAdmin)
                {
                    szConfigSupportsAdmin = "true";
                }

                szReturn += "\t\t<mode>\n" + "\t\t\t<id>" + a_szType + "-config</id>\n" + "\t\t\t<admin>" + szConfigSupportsAdmin + "</admin>\n" + "\t\t</mode>\n";
            }

            return szReturn;
        }

        private static string AboutDataCompatibleXml(string a_szType, string a_szKey, string a_szName)
        {
            // drvlettype: app or driverext
            // drvlet-xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx, any, anydrvlet, anyprogram, none, self
            // name is drvlet name (driverext or app) that these compatables work with; optional unless key is drvlet
            string szReturn = "\t\t<compatible>\n" + 
                $"\t\t\t<drvlettype>{a_szType}</drvlettype>\n" + 
                $"\t\t\t<id>{a_szKey}</id>\n";

            // The name is optional and is left out when empty, even for drvlet keys.
            if (!string.IsNullOrEmpty(a_szName))
            {
                szReturn += "\t\t\t<name><![CDATA[" + a_szName + "]]></name>\n";
            }

            szReturn += "\t\t</compatible>\n";

            return szReturn;
        }

        // Passing in a_blNoneAllowed is to allow none during the check, which is a compatible key
        private static bool IsKeyDrvlet(string a_szKey, bool a_blNoneAllowed = false)
        {
            //                          drvlet -  B4F2C85A - 9835 - 44AC - A7DA - 02DC24353CE8
            if (a_szKey.StartsWith("drvlet-") && a_szKey.Length == 43 && a_szKey[15] == '-' && a_szKey[20] == '-' && a_szKey[25] == '-' && a_szKey[30] == '-')
            {
                return true;
            }

            // "none" counts as a drvlet key only when the caller asks for it.
            if (a_blNoneAllowed && a_szKey == "none")
            {
                return true;
            }

            return false;
        }

        private static bool IsKeyProgram(string a_szKey)
        {
            // Any key starting with one of these prefixes counts as a program key; the rest of the
            // key is not checked.
            string[] aszProgramCompatibleKeyPrefixes = { "program-", "programtwain-", "programisis-" };
            foreach (var szPrefix in aszProgramCompatibleKeyPrefixes)
            {
                if (a_szKey.StartsWith(szPrefix))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsCompatibleDrvlet(string a_szKey, List<string> a_lszCompatibleKeys)
        {
            // A non-drvlet key is rejected before the list is read, so a program key never matches
            // here.
            if (!IsKeyDrvlet(a_szKey))
            {
                return false;
            }

            // A null list, an empty list, "any" or "anydrvlet" all accept every drvlet key;
            // otherwise the exact key must be listed.
            if (a_lszCompatibleKeys == null || IsCompatibleAnyDrvlet(a_lszCompatibleKeys) || a_lszCompatibleKeys.Contains(a_szKey))
            {
                return true;
            }

            return false;
        }

        private static bool IsCompatibleAnyDrvlet(List<string> a_lszCompatibleKeys)
        {
            // An empty list is treated as unrestricted, the same as "any".
            if (a_lszCompatibleKeys == null || a_lszCompatibleKeys.Count <= 0 || a_lszCompatibleKeys.Contains("any") || a_lszCompatibleKeys.Contains("anydrvlet"))
            {
                return true;
            }
            return false;
        }

        private static bool IsCompatibleProgram(string a_szKey, List<string> a_lszCompatibleKeys)
        {
            // A key without a program prefix is rejected before the list is read.
            if (!IsKeyProgram(a_szKey))
            {
                return false;
            }

            // A null list, an empty list, "any" or "anyprogram" accept every program key;
            // otherwise the exact key must be listed.
            if (a_lszCompatibleKeys == null || IsCompatibleAnyProgram(a_lszCompatibleKeys) || a_lszCompatibleKeys.Contains(a_szKey))
            {
                return true;
            }

            return false;
        }

        private static bool IsCompatibleAnyProgram(List<string> a_lszCompatibleKeys)
        {
            // As for drvlets, an empty list means unrestricted.
            if (a_lszCompatibleKeys == null || a_lszCompatibleKeys.Count <= 0 || a_lszCompatibleKeys.Contains("any") || a_lszCompatibleKeys.Contains("anyprogram"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// a_blApp picks both the mode the found drvlet must have and the compatibles type to read:
        /// true requires driverext and reads app entries, false requires app and reads driverext
        /// entries. A non-drvlet key, a key not in the list or a wrong mode gives an empty list,
        /// which callers read as unrestricted.
        /// </summary>
        private static List<string> FindDrvletAndGetRestrictions(string a_szKey, List<string> a_lszDrvlets, bool a_blApp)
        {
            // Loop through a drvlet list and return the compatibility restrictions that it has.
            List<string> lszCompatibles = new List<string>();

            if (IsKeyDrvlet(a_szKey))
            {
                string modetag = "<id>" + (a_blApp ? "driverext" : "app") + "</id>";
                foreach (string szOlxml in a_lszDrvlets)
                {
                    if (a_szKey == Oslib.XmlGetContent(szOlxml, "key"))
                    {
                        if (!Oslib.XmlGetContent(szOlxml, "modes").Contains(modetag))
                        {
                            Oslib.LogError("not a drvlet-" + (a_blApp ? "ip" : "app") + ": " + a_szKey, Oslib.GetSourcePath(), Oslib.GetLineNum());
                            break;
                        }
                        lszCompatibles = GetCompatiblesForType(szOlxml, a_blApp);
                        // Stops at the first entry with a matching key, so duplicate entries after
                        // it are ignored.
                        break;
                    }
                }
            }

            return lszCompatibles;
        }

        /// <summary>
        /// Gathers the unique ids of the compatible nodes whose drvlettype matches, then simplifies
        /// the list. "any" replaces everything, and "anydrvlet" or "anyprogram" removes the
        /// specific keys they cover: ["anydrvlet", a drvlet key, "program-x"] becomes ["anydrvlet",
        /// "program-x"].
        /// </summary>
        private static List<string> GetCompatiblesForType(string a_szDrvletXml, bool a_blApp)
        {
            // This restricts to type of drvlet-ip or drvlet-app type inside a list of them from setupwizard.xml, which is all types.

            List<string> lszConfigurationCompatibles = new List<string>();

            string szType = a_blApp ? "app" : "driverext";
            List<string> lszCompatibleNodes = Oslib.XmlGetListItems(a_szDrvletXml, "compatibles", "compatible");
            foreach (string szCompatibleNode in lszCompatibleNodes)
            {
                if (szType == Oslib.XmlGetContent(szCompatibleNode, "drvlettype"))
                {
                    string szCompatibleKey = Oslib.XmlGetContent(szCompatibleNode, "id");
                    if (!lszConfigurationCompatibles.Contains(szCompatibleKey))
                    {
                        lszConfigurationCompatibles.Add(szCompatibleKey);
                    }
                }
            }

            if (lszConfigurationCompatibles.Contains("any"))
            {
                lszConfigurationCompatibles.Clear();
                lszConfigurationCompatibles.Add("any");
            }
            if (lszConfigurationCompatibles.Contains("anydrvlet"))
            {
                // The loop runs backwards so RemoveAt does not shift the indexes still to be
                // visited.
                for (int idx = lszConfigurationCompatibles.Count - 1; idx >= 0; --idx) // remove the specific drvlet keys
                {
                    if (IsKeyDrvlet(lszConfigurationCompatibles[idx]))
                    {
                        lszConfigurationCompatibles.RemoveAt(idx);
                    }
                }
            }
            if (lszConfigurationCompatibles.Contains("anyprogram"))
            {
                for (int idx = lszConfigurationCompatibles.Count - 1; idx >= 0; --idx) // remove the specific program keys
                {
                    if (IsKeyProgram(lszConfigurationCompatibles[idx]))
                    {
                        lszConfigurationCompatibles.RemoveAt(idx);
                    }
                }
            }

            return lszConfigurationCompatibles;
        }

        private void ShowAboutDialog()
        {
            // An override supplies its own form; the base hook logs an error and returns null, and
            // the built-in FormAbout is used instead, with the icon from AboutData.
            m_baseformabout = CreateUi();
            if (m_baseformabout == null)
            {
                m_baseformabout = new FormAbout(this, m_icon);
            }
            // Initialize is called before ShowDialog, and ShowDialog is modal, so this returns
            // only after the form closes.
            m_baseformabout.Initialize();
            m_baseformabout.ShowDialog();
        }

        //Virtual methods
        protected virtual ExitCode Initialize(string[] a_aszArgs)
        {
            // The default hook does nothing. An override that returns any other code makes Init
            // close the interface, and Program then exits with that code.
            return ExitCode.NoError;
        }
        protected virtual ExitCode Cleanup(ExitCode a_exitcode)
        {
            // The default passes the code through; an override can release its own resources and
            // change the final exit code.
            return a_exitcode;
        }

        /// <summary>
        /// An override must return the full about XML, built from the static AboutData* helpers,
        /// and set the icon; this object owns that icon and disposes of it.
        /// </summary>
        public virtual string AboutData(out Icon a_icon)
        {
            Oslib.LogError(
                "About.cs did not provide an override for AboutData()", 
                Oslib.GetSourcePath(), 
                Oslib.GetLineNum());

            IntPtr icon = new Bitmap(0, 0).GetHicon();
            a_icon = Icon.FromHandle(icon);

            return "";
        }
        /// <summary>
        /// An override returns the dialog to show; this base version logs an error and returns
        /// null, so ShowAboutDialog falls back to FormAbout.
        /// </summary>
        protected virtual BaseFormAbout CreateUi()
        {
            Oslib.LogError(
                "an ui is expected, but About.cs did not provide an override for this CreateUi()", 
                Oslib.GetSourcePath(), 
                Oslib.GetLineNum());
            return null;
        }
    }
}

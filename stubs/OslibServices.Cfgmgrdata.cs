// Stand-in for the configuration-manager entry of the native services library (Oslib
// m_delegatecfgmgrdata). It keeps the scanners (the model folders Oslib.GetModelDirs lists) and
// their button configurations in one XML file under the data root (cfgmgr/scanners.xml, or the
// scannertxt file an open names), the registered programs in cfgmgr/programs.xml, and the
// installed drvlets, found in the data root's drvlets folder and asked for their about record
// with --mode=about, in cfgmgr/drvlets.xml. A scanner is loaded into the open session, changed
// there and written back by savescanner(s); the steps of adding or updating a configuration wait
// for that save, while a delete, a move and the scanner's read-only switch are written at once.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace drvletcore
{
    internal static partial class OslibServices
    {
        private sealed class Scanner
        {
            public string ModelDir = "";
            public string Name = "";
            public bool ReadOnly;
            public List<string> Configs = new List<string>();

            public string ToXml()
            {
                return "<scanner><modeldir>" + ModelDir + "</modeldir><name><![CDATA[" + Name + "]]></name><readonly>" + Oslib.BoolString(ReadOnly) + "</readonly><configs>" +
                    string.Concat(Configs.Select(sz => "<config>" + sz + "</config>")) + "</configs></scanner>";
            }

            public static Scanner FromXml(string a_szXml)
            {
                return new Scanner
                {
                    ModelDir = Oslib.XmlGetContent(a_szXml, "modeldir"),
                    Name = Oslib.XmlGetContent(a_szXml, "name"),
                    ReadOnly = Oslib.XmlGetContent(a_szXml, "readonly") == "true",
                    Configs = Oslib.XmlGetListItems(a_szXml, "configs", "config")
                };
            }
        }

        private sealed class Session
        {
            public string File;
            public readonly Dictionary<string, Scanner> Scanners = new Dictionary<string, Scanner>();
        }

        private static string CfgmgrPath(string a_szName)
        {
            string szFolder = Path.Combine(Oslib.GetDataRoot(), "cfgmgr");
            Directory.CreateDirectory(szFolder);
            return Path.Combine(szFolder, a_szName);
        }

        private static List<Scanner> ReadScanners(string a_szFile)
        {
            return File.Exists(a_szFile) ? Oslib.XmlGetListItems(File.ReadAllText(a_szFile), "scanners", "scanner").Select(Scanner.FromXml).ToList() : new List<Scanner>();
        }

        /// <summary>
        /// Writes one scanner (null: all of the session) into the session's file.
        /// </summary>
        private static void WriteScanners(Session a_session, string a_szFile, Scanner a_scanner)
        {
            List<Scanner> lscanner = ReadScanners(a_szFile);
            foreach (Scanner scanner in (a_scanner != null) ? new[] { a_scanner } : a_session.Scanners.Values.ToArray())
            {
                lscanner.RemoveAll(s => s.ModelDir == scanner.ModelDir);
                lscanner.Add(scanner);
            }
            File.WriteAllText(a_szFile, "<scanners>" + string.Concat(lscanner.Select(s => s.ToXml())) + "</scanners>");
        }

        /// <summary>
        /// The scanner of the session, loaded from the file (or new for a model folder that is
        /// here) when it is not loaded yet; null when there is no such scanner.
        /// </summary>
        private static Scanner LoadScanner(Session a_session, string a_szModelDir)
        {
            if (a_session.Scanners.TryGetValue(a_szModelDir ?? "", out Scanner scanner))
            {
                return scanner;
            }
            scanner = ReadScanners(a_session.File).FirstOrDefault(s => s.ModelDir == a_szModelDir);
            if (scanner == null && !string.IsNullOrEmpty(a_szModelDir) && Oslib.GetModelDirs(a_szModelDir).Count > 0)
            {
                scanner = new Scanner { ModelDir = a_szModelDir, Name = Oslib.XmlGetContent(Oslib.GetModelDirs(a_szModelDir)[0], "dialog") };
            }
            if (scanner != null)
            {
                a_session.Scanners[a_szModelDir] = scanner;
            }
            return scanner;
        }

        /// <summary>
        /// Button configurations get the buttons 1, 2, … in their order; the others none.
        /// </summary>
        private static void NumberButtons(Scanner a_scanner)
        {
            int iButton = 0;
            for (int i = 0; i < a_scanner.Configs.Count; i++)
            {
                bool blButton = Oslib.XmlGetContent(a_scanner.Configs[i], "button") == "true";
                a_scanner.Configs[i] = Oslib.XmlUpdateContent(a_scanner.Configs[i], "index", blButton ? (++iButton).ToString() : CfgmgrDataConfig.NonButtonNumber.ToString());
            }
        }

        /// <summary>
        /// The configuration of the key; the key button-&lt;n&gt; names the configuration of
        /// button n.
        /// </summary>
        private static int ConfigIndex(Scanner a_scanner, string a_szKey)
        {
            int iConfig = a_scanner.Configs.FindIndex(sz => Oslib.XmlGetContent(sz, "key") == a_szKey);
            if (iConfig < 0 && a_szKey.StartsWith("button-", StringComparison.Ordinal))
            {
                string szButton = a_szKey.Substring("button-".Length);
                iConfig = a_scanner.Configs.FindIndex(sz => Oslib.XmlGetContent(sz, "button") == "true" && Oslib.XmlGetContent(sz, "index") == szButton);
            }
            return iConfig;
        }

        /// <summary>
        /// A configuration record from the args of createscannerconfig or updatescannerconfig.
        /// </summary>
        private static string ConfigRecord(string a_szArgs, string a_szKey, string a_szOld)
        {
            string szApptype = Oslib.XmlGetContent(a_szArgs, "apptype");
            string szDrvletkeyDriverext = Oslib.XmlGetContent(a_szArgs, "drvletkeydriverext");
            return "<key>" + a_szKey + "</key>" +
                "<model>" + Oslib.XmlGetContent(a_szArgs, "model") + "</model>" +
                "<languages><language><id>en_usa</id><value><![CDATA[" + Oslib.XmlGetContent(a_szArgs, "name") + "]]></value></language></languages>" +
                "<settings>" + Oslib.XmlGetContent(a_szArgs, "settings") + "</settings>" +
                "<button>" + (Oslib.XmlGetContent(a_szArgs, "button") == "true" ? "true" : "false") + "</button><index>0</index>" +
                "<graphic>" + Oslib.XmlGetContent(a_szArgs, "graphic") + "</graphic>" +
                "<readonly>" + Oslib.XmlGetContent(a_szOld ?? "", "readonly", "false") + "</readonly>" +
                "<app><apptype>" + szApptype + "</apptype><key>" + Oslib.XmlGetContent(a_szArgs, "drvletkeypath") + "</key>" +
                "<arguments><![CDATA[" + Oslib.XmlGetContent(a_szArgs, "arguments") + "]]></arguments>" +
                "<settings>" + Oslib.XmlGetContent(Oslib.XmlGetContent(a_szOld ?? "", "app"), "settings") + "</settings></app>" +
                "<driverext><key>" + szDrvletkeyDriverext + "</key>" +
                "<settings>" + Oslib.XmlGetContent(Oslib.XmlGetContent(a_szOld ?? "", "driverext"), "settings") + "</settings></driverext>";
        }

        private static IntPtr Cfgmgrdata(IntPtr a_intptrArgs)
        {
            string szArgs = Args(a_intptrArgs);
            string szAction = Oslib.XmlGetContent(szArgs, "action");
            try
            {
                switch (szAction)
                {
                    case "open":
                        string szFile = Oslib.XmlGetContent(szArgs, "scannertxt");
                        return Reply("success", "", ObjectPtr(Add(new Session { File = (szFile != "") ? szFile : CfgmgrPath("scanners.xml") })));
                    case "close":
                        Remove(szArgs);
                        return Reply("success");
                    case "getdrvlets":
                        return Reply("success", "", "<reportabout>" + string.Concat(Drvlets(Oslib.XmlGetContent(szArgs, "updatedrvletsfile") == "true").Select(sz => "<about>" + sz + "</about>")) + "</reportabout>");
                    case "getprograms":
                    case "loadprograms":
                        return Reply("success", "", "<reportprograms>" + string.Concat(Programs().Select(sz => "<program>" + sz + "</program>")) + "</reportprograms>");
                    case "registerprogram":
                        return RegisterProgram(Oslib.XmlGetContent(szArgs, "program"));
                    case "unregisterprogram":
                        List<string> lszPrograms = Programs();
                        int iRemoved = lszPrograms.RemoveAll(sz => Oslib.XmlGetContent(sz, "key") == Oslib.XmlGetContent(szArgs, "programkey"));
                        WritePrograms(lszPrograms);
                        return (iRemoved > 0) ? Reply("success") : Reply("fail", "programnotfound");
                    case "verifydrvlet":
                        return Drvlets(false).Any(sz => Oslib.XmlGetContent(sz, "key") == Oslib.XmlGetContent(szArgs, "drvlet")) ? Reply("success") : Reply("fail", "drvletnotfound");
                    case "drvletneedslexexe":
                        string szAbout = Drvlets(false).FirstOrDefault(sz => Oslib.XmlGetContent(sz, "key") == Oslib.XmlGetContent(szArgs, "key"));
                        return (szAbout == null) ? Reply("fail", "drvletnotfound")
                            : Reply("success", "", "<needslexexe>" + Oslib.BoolString(Oslib.XmlGetListItems(szAbout, "modes", "mode").Any(sz => Oslib.XmlGetContent(sz, "id") == "lexexe")) + "</needslexexe>");
                }

                Session session = Get<Session>(szArgs);
                if (session == null)
                {
                    return Reply("fail", "notopen");
                }
                return CfgmgrdataScanner(session, szAction, szArgs);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is System.Xml.XmlException)
            {
                Oslib.LogError("cfgmgrdata " + szAction + ": " + exception.Message);
                return Reply("fail", "exception");
            }
        }

        /// <summary>
        /// The actions on one scanner of an open session.
        /// </summary>
        private static IntPtr CfgmgrdataScanner(Session a_session, string a_szAction, string a_szArgs)
        {
            string szLookup = Oslib.XmlGetContent(a_szArgs, "lookup");
            // getscannerconfig and runscannerconfig name the configuration in configkeyprogram.
            string szKey = Oslib.XmlGetContent(a_szArgs, "configkey", Oslib.XmlGetContent(a_szArgs, "configkeyprogram"));
            Scanner scanner;
            switch (a_szAction)
            {
                case "loadscanners":
                    foreach (string szModelDir in Oslib.GetModelDirs().Select(sz => Oslib.XmlGetContent(sz, "name")))
                    {
                        LoadScanner(a_session, szModelDir);
                    }
                    return Reply("success");
                case "savescanners":
                    WriteScanners(a_session, a_session.File, null);
                    return Reply("success");
                case "getscanneridentities":
                    foreach (Scanner scannerFile in ReadScanners(a_session.File))
                    {
                        LoadScanner(a_session, scannerFile.ModelDir);
                    }
                    return Reply("success", "", "<scanners>" + string.Concat(a_session.Scanners.Values.Where(s => szLookup == "" || s.ModelDir == szLookup)
                        .Select(s => "<identity><modeldir>" + s.ModelDir + "</modeldir><name><![CDATA[" + s.Name + "]]></name><readonly>" + Oslib.BoolString(s.ReadOnly) + "</readonly></identity>")) + "</scanners>");
                case "createscanner":
                    string szModelDirNew = Oslib.XmlGetContent(a_szArgs, "modeldir");
                    a_session.Scanners[szModelDirNew] = LoadScanner(a_session, szModelDirNew) ?? new Scanner { ModelDir = szModelDirNew };
                    a_session.Scanners[szModelDirNew].Name = Oslib.XmlGetContent(a_szArgs, "name");
                    return Reply("success");
                case "importscanner":
                    return ImportScanner(a_session, a_szArgs);
            }

            scanner = LoadScanner(a_session, (a_szAction == "loadscanner") ? Oslib.XmlGetContent(a_szArgs, "modeldir") : szLookup);
            if (scanner == null)
            {
                return Reply("fail", "scannernotfound");
            }
            int iConfig = ConfigIndex(scanner, szKey);
            bool blReadOnly = scanner.ReadOnly || (iConfig >= 0 && Oslib.XmlGetContent(scanner.Configs[iConfig], "readonly") == "true");
            switch (a_szAction)
            {
                case "loadscanner":
                    return Reply("success");
                case "savescanner":
                    string szScannertxt = Oslib.XmlGetContent(a_szArgs, "scannertxt");
                    WriteScanners(a_session, (szScannertxt != "") ? szScannertxt : a_session.File, scanner);
                    return Reply("success");
                case "updatescanner":
                    scanner.Name = Oslib.XmlGetContent(a_szArgs, "name");
                    return Reply("success");
                case "deletescanner":
                    a_session.Scanners.Remove(scanner.ModelDir);
                    List<Scanner> lscanner = ReadScanners(a_session.File);
                    lscanner.RemoveAll(s => s.ModelDir == scanner.ModelDir);
                    File.WriteAllText(a_session.File, "<scanners>" + string.Concat(lscanner.Select(s => s.ToXml())) + "</scanners>");
                    return Reply("success");
                case "setscannerreadonly":
                    scanner.ReadOnly = Oslib.XmlGetContent(a_szArgs, "readonly") == "true";
                    WriteScanners(a_session, a_session.File, scanner);
                    return Reply("success");
                case "setscannerbuttons":
                    NumberButtons(scanner);
                    return Reply("success");
                case "exportscanner":
                    return ExportScanner(scanner, Oslib.XmlGetContent(a_szArgs, "path"));
                case "getscannerconfigs":
                    return Reply("success", "", "<configs>" + string.Concat(scanner.Configs.Select(sz => "<config>" + sz + "</config>")) + "</configs>");
                case "createscannerconfig":
                    if (scanner.ReadOnly)
                    {
                        return Reply("fail", "readonly");
                    }
                    string szKeyNew = Oslib.XmlGetContent(a_szArgs, "predefinedconfigkey");
                    if (szKeyNew == "" || ConfigIndex(scanner, szKeyNew) >= 0)
                    {
                        szKeyNew = "cfg" + Guid.NewGuid().ToString("N").Substring(0, 12);
                    }
                    scanner.Configs.Add(ConfigRecord(a_szArgs, szKeyNew, null));
                    NumberButtons(scanner);
                    return Reply("success", "", "<reportcreatescannerconfig><key>" + szKeyNew + "</key></reportcreatescannerconfig>");
                case "movescannerconfig":
                    if (!int.TryParse(Oslib.XmlGetContent(a_szArgs, "currentindex"), out int iFrom) || !int.TryParse(Oslib.XmlGetContent(a_szArgs, "newindex"), out int iTo)
                        || iFrom < 0 || iTo < 0 || iFrom >= scanner.Configs.Count || iTo >= scanner.Configs.Count)
                    {
                        return Reply("fail", "badindex");
                    }
                    if (scanner.ReadOnly)
                    {
                        return Reply("fail", "readonly");
                    }
                    if (Oslib.XmlGetContent(a_szArgs, "dryrun") != "true")
                    {
                        string szMoved = scanner.Configs[iFrom];
                        scanner.Configs.RemoveAt(iFrom);
                        scanner.Configs.Insert(iTo, szMoved);
                        NumberButtons(scanner);
                        WriteScanners(a_session, a_session.File, scanner);
                    }
                    return Reply("success");
            }

            if (iConfig < 0)
            {
                return Reply("fail", "confignotfound");
            }
            string szConfig = scanner.Configs[iConfig];
            switch (a_szAction)
            {
                case "getscannerconfig":
                    return Reply("success", "", "<config>" + szConfig + "</config>");
                case "verifyscannerconfig":
                    return VerifyConfig(szConfig);
                case "getscannerconfigsettings":
                    return Reply("success", "", "<settings>" + Oslib.XmlGetContent(szConfig, "settings") + "</settings>");
                case "getscannerconfigappsettings":
                    return Reply("success", "", "<settings>" + Oslib.XmlGetContent(Oslib.XmlGetContent(szConfig, "app"), "settings") + "</settings>");
                case "getscannerconfigdriverextsettings":
                    return Reply("success", "", "<settings>" + Oslib.XmlGetContent(Oslib.XmlGetContent(szConfig, "driverext"), "settings") + "</settings>");
                case "runscannerconfig":
                    return RunConfig(scanner, szConfig, a_szArgs);
            }

            if (blReadOnly && a_szAction != "setscannerconfigreadonly")
            {
                return Reply("fail", "readonly");
            }
            switch (a_szAction)
            {
                case "updatescannerconfig":
                    scanner.Configs[iConfig] = ConfigRecord(a_szArgs, szKey, szConfig);
                    NumberButtons(scanner);
                    return Reply("success");
                case "deletescannerconfig":
                    scanner.Configs.RemoveAt(iConfig);
                    NumberButtons(scanner);
                    WriteScanners(a_session, a_session.File, scanner);
                    return Reply("success");
                case "setscannerconfigreadonly":
                    scanner.Configs[iConfig] = Oslib.XmlUpdateContent(szConfig, "readonly", Oslib.XmlGetContent(a_szArgs, "readonly") == "true" ? "true" : "false");
                    return Reply("success");
                case "setscannerconfigappsettings":
                case "setscannerconfigdriverextsettings":
                    string szPart = (a_szAction == "setscannerconfigappsettings") ? "app" : "driverext";
                    string szPartXml = Oslib.XmlUpdateContent(Oslib.XmlGetContent(szConfig, szPart), "settings", Oslib.XmlGetContent(a_szArgs, "settings"));
                    scanner.Configs[iConfig] = Oslib.XmlReplaceContent(szConfig, szPart, szPartXml);
                    return Reply("success");
                default:
                    return Reply("fail", "badaction");
            }
        }

        /// <summary>
        /// A configuration is runnable when its app is an installed drvlet or a registered program.
        /// </summary>
        private static IntPtr VerifyConfig(string a_szConfig)
        {
            string szApp = Oslib.XmlGetContent(a_szConfig, "app");
            string szAppKey = Oslib.XmlGetContent(szApp, "key");
            switch (Oslib.XmlGetContent(szApp, "apptype"))
            {
                case "drvlet":
                    return Drvlets(false).Any(sz => Oslib.XmlGetContent(sz, "key") == szAppKey) ? Reply("success") : Reply("fail", "drvletnotfound");
                case "program":
                    return Programs().Any(sz => Oslib.XmlGetContent(sz, "key") == szAppKey) ? Reply("success") : Reply("fail", "programnotfound");
                case "default":
                    return Reply("success");
                default:
                    return Reply("fail", "badapptype");
            }
        }

        /// <summary>
        /// Starts what the configuration names: its drvlet in --mode=app with the scanner and
        /// configuration as identity, or its registered program with its arguments.
        /// </summary>
        private static IntPtr RunConfig(Scanner a_scanner, string a_szConfig, string a_szArgs)
        {
            string szApp = Oslib.XmlGetContent(a_szConfig, "app");
            string szAppKey = Oslib.XmlGetContent(szApp, "key");
            Process process;
            switch (Oslib.XmlGetContent(szApp, "apptype"))
            {
                case "drvlet":
                    string szAbout = Drvlets(false).FirstOrDefault(sz => Oslib.XmlGetContent(sz, "key") == szAppKey);
                    if (szAbout == null)
                    {
                        return Reply("fail", "drvletnotfound");
                    }
                    string szModel = Oslib.XmlGetContent(a_szArgs, "model");
                    string szIdentity = "<identity><mode>app</mode><modeldir>" + a_scanner.ModelDir + "</modeldir><configkey>" + Oslib.XmlGetContent(a_szConfig, "key") + "</configkey>" +
                        "<model>" + szModel + "</model><simmodel>" + (Oslib.XmlGetContent(a_szArgs, "simulation") == "true" ? szModel : "") + "</simmodel>" +
                        "<appsave>" + Oslib.XmlGetContent(a_szArgs, "appsave") + "</appsave><devsave>" + Oslib.XmlGetContent(a_szArgs, "devsave") + "</devsave>" +
                        "<pidapp>" + Environment.ProcessId + "</pidapp></identity>";
                    process = StartProgram(Oslib.XmlGetContent(szAbout, "drvletfile"), "--mode=app --identityb64=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(szIdentity)));
                    break;
                case "program":
                    string szProgram = Programs().FirstOrDefault(sz => Oslib.XmlGetContent(sz, "key") == szAppKey);
                    if (szProgram == null)
                    {
                        return Reply("fail", "programnotfound");
                    }
                    process = StartProgram(Oslib.XmlGetContent(szProgram, "path"), Oslib.XmlGetContent(szApp, "arguments"));
                    break;
                default:
                    return Reply("fail", "badapptype");
            }
            Oslib.LogInfo("runscannerconfig: " + Oslib.XmlGetContent(a_szConfig, "key") + " pid " + process.Id);
            return Reply("success", "", "<pid>" + process.Id + "</pid>");
        }

        /// <summary>
        /// Writes the scanner's configurations to the file.
        /// </summary>
        private static IntPtr ExportScanner(Scanner a_scanner, string a_szPath)
        {
            string szModel = Oslib.XmlGetContent(Oslib.GetModelDirs(a_scanner.ModelDir).FirstOrDefault() ?? "", "model");
            File.WriteAllText(a_szPath, "<demcfg><modeldir>" + a_scanner.ModelDir + "</modeldir><model>" + szModel + "</model>" +
                "<configs>" + string.Concat(a_scanner.Configs.Select(sz => "<config>" + sz + "</config>")) + "</configs></demcfg>");
            return Reply("success");
        }

        /// <summary>
        /// Reads a scanner's configurations from an export: merged (a configuration of the same key
        /// is replaced) or in place of the scanner's own; the scanner is saved.
        /// </summary>
        private static IntPtr ImportScanner(Session a_session, string a_szArgs)
        {
            string szPath = Oslib.XmlGetContent(a_szArgs, "path");
            if (!File.Exists(szPath))
            {
                return Reply("fail", "filenotfound");
            }
            string szExport = File.ReadAllText(szPath);
            string szModelDir = Oslib.XmlGetContent(szExport, "modeldir");
            string szModel = Oslib.XmlGetContent(a_szArgs, "model");
            if (szModel != "" && szModel != Oslib.XmlGetContent(szExport, "model"))
            {
                return Reply("fail", "unsupportedmodeldir");
            }
            if (Oslib.GetModelDirs(szModelDir).Count == 0)
            {
                return Reply("fail", "scannernotfound");
            }
            Scanner scanner = LoadScanner(a_session, szModelDir);
            if (scanner.ReadOnly)
            {
                return Reply("fail", "readonly");
            }
            List<string> lszImported = Oslib.XmlGetListItems(szExport, "configs", "config");
            if (Oslib.XmlGetContent(a_szArgs, "merge") != "true")
            {
                scanner.Configs.Clear();
            }
            foreach (string szConfig in lszImported)
            {
                int iConfig = ConfigIndex(scanner, Oslib.XmlGetContent(szConfig, "key"));
                if (iConfig >= 0)
                {
                    scanner.Configs[iConfig] = szConfig;
                }
                else
                {
                    scanner.Configs.Add(szConfig);
                }
            }
            NumberButtons(scanner);
            WriteScanners(a_session, a_session.File, scanner);
            return Reply("success", "", "<modeldir>" + szModelDir + "</modeldir>");
        }

        /// <summary>
        /// The about records of the drvlet programs in the data root's drvlets folder, each with
        /// its drvletfile; asked anew when a_blUpdate or when none were kept.
        /// </summary>
        private static List<string> Drvlets(bool a_blUpdate)
        {
            string szFile = CfgmgrPath("drvlets.xml");
            if (!a_blUpdate && File.Exists(szFile))
            {
                return Oslib.XmlGetListItems(File.ReadAllText(szFile), "drvlets", "about");
            }
            string szFolder = Path.Combine(Oslib.GetDataRoot(), "drvlets");
            Directory.CreateDirectory(szFolder);
            List<string> lszAbout = new List<string>();
            foreach (string szExe in Directory.GetFiles(szFolder, "*.exe", SearchOption.AllDirectories).OrderBy(sz => sz, StringComparer.Ordinal))
            {
                Process process = StartProgram(szExe, "--mode=about", true);
                string szOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                string szAbout = Oslib.XmlGetContent(szOutput, "about", null);
                if (process.ExitCode != 0 || szAbout == null)
                {
                    Oslib.LogError("not a drvlet: " + szExe);
                    continue;
                }
                lszAbout.Add(Oslib.XmlUpdateContent(szAbout, "drvletfile", szExe));
            }
            File.WriteAllText(szFile, "<drvlets>" + string.Concat(lszAbout.Select(sz => "<about>" + sz + "</about>")) + "</drvlets>");
            return lszAbout;
        }

        private static List<string> Programs()
        {
            string szFile = CfgmgrPath("programs.xml");
            return File.Exists(szFile) ? Oslib.XmlGetListItems(File.ReadAllText(szFile), "programs", "program") : new List<string>();
        }

        private static void WritePrograms(List<string> a_lszPrograms)
        {
            File.WriteAllText(CfgmgrPath("programs.xml"), "<programs>" + string.Concat(a_lszPrograms.Select(sz => "<program>" + sz + "</program>")) + "</programs>");
        }

        /// <summary>
        /// Registers a program by its path; its key is "program-" and its file name. A program
        /// registered before keeps its key.
        /// </summary>
        private static IntPtr RegisterProgram(string a_szPath)
        {
            if (!File.Exists(a_szPath))
            {
                return Reply("fail", "filenotfound");
            }
            List<string> lszPrograms = Programs();
            string szKey = "program-" + Path.GetFileName(a_szPath).ToLowerInvariant();
            if (!lszPrograms.Any(sz => Oslib.XmlGetContent(sz, "key") == szKey))
            {
                lszPrograms.Add("<key>" + szKey + "</key><description><![CDATA[" + Path.GetFileNameWithoutExtension(a_szPath) + "]]></description><path><![CDATA[" + a_szPath + "]]></path>");
                WritePrograms(lszPrograms);
            }
            return Reply("success", "", "<reportregisterprogram><key>" + szKey + "</key></reportregisterprogram>");
        }
    }
}

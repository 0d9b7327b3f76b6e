using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The OS services of the drvlet core: the drvlet's configuration values, its folders under the
    /// data root, logging, the XML task helpers, unmanaged strings, and the entry points of the
    /// services library (configuration manager, sockets, background and remote drvlets, images).
    /// Everything is static but the entry points, which GetOslib() hands out on one instance.
    /// </summary>
    public sealed partial class Oslib
    {
        /// <summary>
        /// The values of the running drvlet. Lower-case names are the core's, the PascalCase ones
        /// are the names drvletfadgi and ixtadex use; where two names are one value they share it.
        /// </summary>
        public enum CfgDrvlet
        {
            AfmClearDisabled, AfmClearError, Base, BaseHost, CfgDrvletType, DebugImagesApp, DebugImagesDev,
            DrvBrand, DrvletModelDir, DrvletSerial, Graphics, IxtaDexExeName, PATH_APP,
            ProcessIdIxtaDex, SerialNumber, THISAPP,
            approles, appsave, assemblylocation, assemblyname, assemblytitle, assemblyversion, brand, callerapp,
            callername, callerpidapp, callerpiddriverext, callerversion, cfgmgr1, cfgmgrdata, cfgmgrs, configkey,
            convert, devsave, driverextversion, drvdir, drvletcoreversion, drvletdir, drvletexe, drvletkey,
            drvmodel, ecfgdrvletdriverext, ecfgdrvlettouch, foldername, isconfigmode, isconfigmodestack, model,
            modeldir, pathdriverdll, pathdriverextdll, previewscan, primary, processid, processname,
            processsessionid, product, programname, serialnumber, simmodel, username
        }

        /// <summary>
        /// The kind of drvlet process; the names go into XML as they are.
        /// </summary>
        public enum DrvletType
        {
            none, app, driverext, install, uninstall, lexexe
        }

        /// <summary>
        /// Well-known paths under the data root.
        /// </summary>
        public enum OsCfgPath
        {
            APP_DATA, CfgInstallConfigs, OS_PATH_WRITEABLE_FILE_DRVLET_PLUGINTXT, OS_PATH_WRITEABLE_FILE_SHOWEXITMESSAGE,
            OS_PATH_WRITEABLE_FOLDER_MODELDIR_PROFILES_USER, UserOutputRoot
        }

        /// <summary>
        /// Admin mode: on, off, or disabled (not allowed at all).
        /// </summary>
        public enum AdminModeSetting
        {
            disabled,
            off,
            on
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr DelegateOslibEntry(IntPtr a_intptrArgs);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr DelegateOslibSocket(IntPtr a_intptrArgs);
        public delegate void DelegateDrvletEventListPush(string a_szEvent, string a_szValue);
        public delegate void DelegateModeldirsUpdated(List<string> a_lszModeldirs);

        // Entry points of the services library: XML in, XML out, through zero-terminated strings.
        public DelegateOslibEntry m_delegatecfgmgrdata;
        public DelegateOslibSocket m_delegateoslibsocket;
        public DelegateOslibEntry m_delegateoslibrundrvlet;
        public DelegateOslibEntry m_delegateoslibremotedrvlet;
        public DelegateOslibEntry m_delegateoslibimage;

        /// <summary>
        /// Environment variable that points the data root elsewhere.
        /// </summary>
        public const string DataRootVariable = "GARTEDOR_DATAROOT";

        private static Oslib ms_oslib;
        private static Assembly ms_assembly;
        private static DrvletType ms_drvlettype = DrvletType.none;
        private static readonly Dictionary<CfgDrvlet, string> ms_dictionaryCfg = new Dictionary<CfgDrvlet, string>();
        private static readonly object ms_objectLock = new object();
        private static Assembly ms_assemblyDelay;
        private static List<string> ms_lszDrvletsCached;
        private static List<string> ms_lszProgramsCached;
        private static string ms_szLanguage = "";
        private static string ms_szIdentity = "";
        private static bool ms_blInterfaceopen;
        private static readonly Dictionary<IntPtr, object> ms_dictionaryLexicon = new Dictionary<IntPtr, object>();
        private static OslibFile.Monitor ms_monitorModeldirs;
        private static DelegateModeldirsUpdated ms_delegatemodeldirsupdated;

        private Oslib()
        {
        }

        /// <summary>
        /// The instance that carries the services library's entry points; null before Initialize.
        /// </summary>
        public static Oslib GetOslib()
        {
            return ms_oslib;
        }

        //==========================================================================================
        // Process life cycle
        //==========================================================================================

        /// <summary>
        /// Start of every program: records the drvlet's assembly and type, fills the
        /// configuration values from the assembly, the process and the command line, and binds
        /// the services library.
        /// </summary>
        public static bool Initialize(object a_objectThis, Assembly a_assembly, in DrvletType a_drvlettype)
        {
            try
            {
                lock (ms_objectLock)
                {
                    ms_assembly = a_assembly ?? Assembly.GetEntryAssembly();
                    ms_drvlettype = a_drvlettype;

                    AssemblyName assemblyname = ms_assembly.GetName();
                    string szLocation = ms_assembly.Location;
                    Process process = Process.GetCurrentProcess();
                    Set(CfgDrvlet.assemblyname, assemblyname.Name);
                    Set(CfgDrvlet.assemblytitle, ms_assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assemblyname.Name);
                    Set(CfgDrvlet.assemblyversion, assemblyname.Version?.ToString() ?? "");
                    Set(CfgDrvlet.assemblylocation, szLocation);
                    Set(CfgDrvlet.drvletcoreversion, typeof(Oslib).Assembly.GetName().Version?.ToString() ?? "");
                    Set(CfgDrvlet.drvletexe, szLocation);
                    Set(CfgDrvlet.drvletdir, Path.GetDirectoryName(szLocation) ?? "");
                    Set(CfgDrvlet.Base, Path.GetDirectoryName(szLocation) ?? "");
                    Set(CfgDrvlet.BaseHost, Path.GetDirectoryName(szLocation) ?? "");
                    // The drvlet key is "drvlet-" and the assembly's GUID; a program without one
                    // has no drvlet key.
                    string szGuid = ms_assembly.GetCustomAttribute<GuidAttribute>()?.Value ?? "";
                    Set(CfgDrvlet.drvletkey, (szGuid != "") ? "drvlet-" + szGuid.ToUpperInvariant() : "");
                    Set(CfgDrvlet.processname, assemblyname.Name);
                    Set(CfgDrvlet.processid, process.Id.ToString());
                    Set(CfgDrvlet.processsessionid, process.SessionId.ToString());
                    Set(CfgDrvlet.username, Environment.UserName);
                    Set(CfgDrvlet.CfgDrvletType, a_drvlettype.ToString());
                    Set(CfgDrvlet.isconfigmode, "false");
                    Set(CfgDrvlet.isconfigmodestack, "false");
                    // The configuration manager program (ixtadex) is this program unless the
                    // settings name another, and the brand's programs run from the folder of the
                    // program that runs this process.
                    Set(CfgDrvlet.cfgmgr1, szLocation);
                    Set(CfgDrvlet.DrvBrand, Path.GetDirectoryName(process.MainModule?.FileName ?? szLocation) ?? "");
                    Set(CfgDrvlet.convert, DataPath("convert"));
                    Directory.CreateDirectory(CfgGetDrvlet(CfgDrvlet.convert));

                    // Values the data root's settings give (drvlet.ini, section [drvlet]), such as
                    // brand, pathdriverdll or IxtaDexExeName.
                    foreach (CfgDrvlet cfgdrvlet in Enum.GetValues(typeof(CfgDrvlet)))
                    {
                        string szValue = CfgGetIni("drvlet.ini", "drvlet", cfgdrvlet.ToString(), null);
                        if (szValue != null)
                        {
                            Set(cfgdrvlet, szValue);
                        }
                    }

                    foreach (CfgDrvlet cfgdrvlet in new[] { CfgDrvlet.DebugImagesApp, CfgDrvlet.DebugImagesDev })
                    {
                        Set(cfgdrvlet, CfgGetIni("drvlet_debug.ini", "dbgdrvlets", cfgdrvlet.ToString(), CfgGetDrvlet(cfgdrvlet)));
                    }

                    if (CfgGetDrvlet(CfgDrvlet.IxtaDexExeName) == "")
                    {
                        Set(CfgDrvlet.IxtaDexExeName, Path.GetFileNameWithoutExtension(CfgGetDrvlet(CfgDrvlet.cfgmgr1)));
                    }

                    ReadCommandLine(Environment.GetCommandLineArgs());

                    RegisterProcess(process);
                    ms_oslib = new Oslib();
                    BindServices(ms_oslib);
                }
                LogDebug("initialized: " + a_drvlettype + " " + CfgGetDrvlet(CfgDrvlet.assemblyname));
                return true;
            }
            catch (Exception exception)
            {
                LogError("initialize failed: " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// The --mode and --identity (or --identityb64) arguments into configuration values.
        /// </summary>
        private static void ReadCommandLine(string[] a_aszArgs)
        {
            string szIdentity = "";
            foreach (string szArg in a_aszArgs)
            {
                string[] aszArg = szArg.Split(new[] { '=' }, 2);
                if (aszArg.Length < 2)
                {
                    continue;
                }
                switch (aszArg[0])
                {
                    case "--mode":
                        SetMode(aszArg[1]);
                        break;
                    case "--identity":
                        szIdentity = aszArg[1].Replace('{', '<').Replace('}', '>');
                        break;
                    case "--identityb64":
                        szIdentity = Encoding.UTF8.GetString(Convert.FromBase64String(aszArg[1]));
                        break;
                }
            }
            if (!szIdentity.Contains("<identity>"))
            {
                return;
            }
            ms_szIdentity = szIdentity;

            string szMode = XmlGetContent(szIdentity, "mode");
            if (szMode != "")
            {
                SetMode(szMode);
            }
            foreach (CfgDrvlet cfgdrvlet in new[] { CfgDrvlet.modeldir, CfgDrvlet.configkey, CfgDrvlet.simmodel, CfgDrvlet.appsave, CfgDrvlet.devsave, CfgDrvlet.model, CfgDrvlet.brand, CfgDrvlet.serialnumber })
            {
                string szValue = XmlGetContent(szIdentity, cfgdrvlet.ToString(), null);
                if (szValue != null)
                {
                    Set(cfgdrvlet, szValue);
                }
            }
            Set(CfgDrvlet.callerpidapp, XmlGetContent(szIdentity, "pidapp", CfgGetDrvlet(CfgDrvlet.callerpidapp)));
            Set(CfgDrvlet.callerpiddriverext, XmlGetContent(szIdentity, "piddriverext", CfgGetDrvlet(CfgDrvlet.callerpiddriverext)));
            if (int.TryParse(XmlGetContent(szIdentity, "debug"), out int iDebug))
            {
                ms_iDebugLevel = iDebug;
            }
        }

        /// <summary>
        /// The identity that the caller gave on the command line (--identity or --identityb64),
        /// or "" when none was given.
        /// </summary>
        public static string GetIdentity()
        {
            return ms_szIdentity;
        }

        private static void SetMode(string a_szMode)
        {
            string szMode = a_szMode.ToLowerInvariant();
            Set(CfgDrvlet.isconfigmode, (szMode.EndsWith("-config") ? "true" : "false"));
            Set(CfgDrvlet.isconfigmodestack, (szMode == "driverext-stack-config") ? "true" : "false");
        }

        /// <summary>
        /// Binds the entry points to the managed replacement of the services library, where one
        /// is built into the core (a static class drvletcore.OslibServices with a method per entry),
        /// and runs its Start.
        /// </summary>
        private static void BindServices(Oslib a_oslib)
        {
            Type type = typeof(Oslib).Assembly.GetType("drvletcore.OslibServices");
            if (type == null)
            {
                return;
            }
            a_oslib.m_delegatecfgmgrdata = Bind<DelegateOslibEntry>(type, "Cfgmgrdata");
            a_oslib.m_delegateoslibsocket = Bind<DelegateOslibSocket>(type, "Socket");
            a_oslib.m_delegateoslibrundrvlet = Bind<DelegateOslibEntry>(type, "Rundrvlet");
            a_oslib.m_delegateoslibremotedrvlet = Bind<DelegateOslibEntry>(type, "Remotedrvlet");
            a_oslib.m_delegateoslibimage = Bind<DelegateOslibEntry>(type, "Image");
            type.GetMethod("Start", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
        }

        private static T Bind<T>(Type a_type, string a_szName) where T : Delegate
        {
            MethodInfo methodinfo = a_type.GetMethod(a_szName, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            return (methodinfo == null) ? null : (T)Delegate.CreateDelegate(typeof(T), methodinfo);
        }

        /// <summary>
        /// Opens the session of the services; the result is an XML status.
        /// </summary>
        public static string Interfaceopen(in string a_sz = "")
        {
            if (ms_oslib == null)
            {
                return XmlTaskGenerateReportStatus("fail", "notinitialized");
            }
            ms_blInterfaceopen = true;
            return XmlTaskGenerateReportStatus("success");
        }

        /// <summary>
        /// Closes the session; several exit paths call it, a second call does nothing.
        /// </summary>
        public static void Interfaceclose()
        {
            if (ms_blInterfaceopen)
            {
                ms_blInterfaceopen = false;
                StopProcessMonitorThread();
                ms_monitorModeldirs?.Dispose();
                ms_monitorModeldirs = null;
                LogDebug("interfaceclose");
            }
        }

        /// <summary>
        /// Ends the process with the exit code.
        /// </summary>
        public static void Exit(int a_iExitCode)
        {
            LogDebug("exit: " + a_iExitCode);
            Environment.Exit(a_iExitCode);
        }

        public static Assembly GetAssembly()
        {
            return ms_assembly ?? Assembly.GetEntryAssembly();
        }

        public static string GetBrand()
        {
            return CfgGetDrvlet(CfgDrvlet.brand);
        }

        public static DrvletType GetCurrentDrvletType()
        {
            return ms_drvlettype;
        }

        /// <summary>
        /// Records the assembly whose programs are started with a delay (the start-up delay
        /// feature, see IsDrvletDelay).
        /// </summary>
        public static void DrvletDelay(Assembly a_assembly)
        {
            ms_assemblyDelay = a_assembly;
        }

        /// <summary>
        /// True while a program just started for a window is still in its start-up delay: the
        /// delay in milliseconds comes from the ini value [drvlet] DrvletDelay.
        /// </summary>
        public static bool IsDrvletDelay(IntPtr a_intptrHwnd, bool a_bl)
        {
            if (a_intptrHwnd != IntPtr.Zero || ms_assemblyDelay == null)
            {
                return false;
            }
            int.TryParse(CfgGetIni("drvlet.ini", "drvlet", "DrvletDelay", "0"), out int iDelay);
            return (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds < iDelay;
        }

        public static void StopProcessMonitorThread()
        {
        }

        /// <summary>
        /// The drvlet state is the services library's own bookkeeping; nothing here reads it.
        /// </summary>
        public static void SetDrvletState(in string a_szTask, in string a_szReply)
        {
        }

        public static void SetDrvletStateScanning()
        {
        }

        /// <summary>
        /// Fills the empty caller, debug and simulate elements of an interfaceopen task.
        /// </summary>
        public static string UpdateInterfaceopen(in string a_szTask)
        {
            string szTask = a_szTask ?? "";
            szTask = szTask.Replace("<callername></callername>", "<callername>" + CfgGetDrvlet(CfgDrvlet.assemblyname) + "</callername>");
            szTask = szTask.Replace("<versioncallername></versioncallername>", "<versioncallername>" + CfgGetDrvlet(CfgDrvlet.assemblyversion) + "</versioncallername>");
            szTask = szTask.Replace("<debug></debug>", "<debug>" + GetDebugLevel() + "</debug>");
            szTask = szTask.Replace("<simulate></simulate>", "<simulate>" + CfgGetDrvlet(CfgDrvlet.simmodel) + "</simulate>");
            return szTask;
        }

        /// <summary>
        /// The settings UI may be shown unless the environment suppresses it.
        /// </summary>
        public static bool ShowUiAllowed(bool a_bl)
        {
            return a_bl && Environment.GetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI") != "true";
        }

        private static string ProcessesFolder(string a_szName)
        {
            return DataPath("processes", a_szName);
        }

        /// <summary>
        /// Records the running program under its name (processes/&lt;name&gt;/&lt;pid&gt; under the
        /// data root, holding its start time), so that other programs find it by name where the
        /// system names it after its runtime.
        /// </summary>
        private static void RegisterProcess(Process a_process)
        {
            string szFolder = ProcessesFolder(CfgGetDrvlet(CfgDrvlet.assemblyname));
            Directory.CreateDirectory(szFolder);
            File.WriteAllText(Path.Combine(szFolder, a_process.Id.ToString()), a_process.StartTime.Ticks.ToString());
        }

        /// <summary>
        /// The running processes of a program: those the system names so, and those registered
        /// under that name that still run.
        /// </summary>
        public static Process[] GetProcessesByName(in string a_szName)
        {
            List<Process> lprocess = new List<Process>(Process.GetProcessesByName(a_szName));
            string szFolder = ProcessesFolder(a_szName);
            if (!Directory.Exists(szFolder))
            {
                return lprocess.ToArray();
            }
            foreach (string szFile in Directory.GetFiles(szFolder))
            {
                Process process = null;
                try
                {
                    process = Process.GetProcessById(int.Parse(Path.GetFileName(szFile)));
                    // The start time tells a reused pid apart; the system gives it only to about a
                    // second.
                    if (!IsRunning(process) || Math.Abs(process.StartTime.Ticks - long.Parse(File.ReadAllText(szFile).Trim())) > TimeSpan.TicksPerSecond * 2)
                    {
                        process = null;
                    }
                }
                catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is InvalidOperationException || exception is IOException)
                {
                    process = null;
                }
                if (process == null)
                {
                    File.Delete(szFile);
                }
                else if (!lprocess.Exists(p => p.Id == process.Id))
                {
                    lprocess.Add(process);
                }
            }
            return lprocess.ToArray();
        }

        /// <summary>
        /// True while the process runs and is not ending. Where Windows is not the host, the system
        /// reports a process that is ending as not exited until it is reaped: its state (the
        /// third field of /proc/&lt;pid&gt;/stat) is then Z, or its memory (the virtual size, the
        /// 23rd field) is already given up.
        /// </summary>
        public static bool IsRunning(Process a_process)
        {
            if (a_process.HasExited || OsIsWindows())
            {
                return !a_process.HasExited;
            }
            try
            {
                string szStat = File.ReadAllText("/proc/" + a_process.Id + "/stat");
                string[] aszField = szStat.Substring(szStat.LastIndexOf(')') + 2).Split(' ');
                return aszField[0] != "Z" && aszField[20] != "0";
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool OsIsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        /// <summary>
        /// Checks that the file exists and is readable; code signatures are Windows' own and are
        /// not checked here.
        /// </summary>
        public static string VerifySignature(in string a_szFile)
        {
            return File.Exists(a_szFile) ? XmlTaskGenerateReportStatus("success") : XmlTaskGenerateReportStatus("fail", "filenotfound");
        }

        //==========================================================================================
        // Libraries
        //==========================================================================================

        /// <summary>
        /// Loads the library and returns its entry as a function pointer. A managed assembly
        /// serves an entry by a public static method of that name (IntPtr in, IntPtr out).
        /// </summary>
        public static string LexiconDllLoad(in string a_szDll, in string a_szEntry, out IntPtr a_intptrEntry)
        {
            a_intptrEntry = IntPtr.Zero;
            try
            {
                if (!File.Exists(a_szDll))
                {
                    LogError("library not found: " + a_szDll);
                    return XmlTaskGenerateReportStatus("fail", "filenotfound");
                }
                bool blManaged = true;
                try
                {
                    AssemblyName.GetAssemblyName(a_szDll);
                }
                catch (BadImageFormatException)
                {
                    blManaged = false;
                }

                object objectKeep;
                if (blManaged)
                {
                    Assembly assembly = Assembly.LoadFrom(a_szDll);
                    MethodInfo methodinfo = null;
                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        methodinfo = type.GetMethod(a_szEntry, BindingFlags.Public | BindingFlags.Static);
                        if (methodinfo != null)
                        {
                            break;
                        }
                    }
                    if (methodinfo == null)
                    {
                        LogError("entry not found: " + a_szEntry + " in " + a_szDll);
                        return XmlTaskGenerateReportStatus("fail", "entrynotfound");
                    }
                    // XML entries take and give a string pointer (the core's DriverEntry type: a
                    // pointer of a managed delegate turns back into that delegate); a probe such
                    // as GpuSupportedEntry takes nothing and gives an int.
                    Type typeDelegate = (methodinfo.GetParameters().Length == 0) ? typeof(DelegateIntEntry) : typeof(AppDriverInterface.DelegateDriverEntry);
                    Delegate delegateEntry = Delegate.CreateDelegate(typeDelegate, methodinfo);
                    a_intptrEntry = Marshal.GetFunctionPointerForDelegate(delegateEntry);
                    objectKeep = delegateEntry;
                }
                else
                {
                    IntPtr intptrLib = OsIsWindows() ? NativeMethods.LoadLibrary(a_szDll) : dlopen(a_szDll, 2);
                    if (intptrLib == IntPtr.Zero)
                    {
                        return XmlTaskGenerateReportStatus("fail", "loadfailed");
                    }
                    a_intptrEntry = OsIsWindows() ? NativeMethods.GetProcAddress(intptrLib, a_szEntry) : dlsym(intptrLib, a_szEntry);
                    if (a_intptrEntry == IntPtr.Zero)
                    {
                        return XmlTaskGenerateReportStatus("fail", "entrynotfound");
                    }
                    objectKeep = intptrLib;
                }
                lock (ms_dictionaryLexicon)
                {
                    ms_dictionaryLexicon[a_intptrEntry] = objectKeep;
                }
                return XmlTaskGenerateReportStatus("success");
            }
            catch (Exception exception)
            {
                LogError("library load failed: " + a_szDll + ": " + exception.Message);
                return XmlTaskGenerateReportStatus("fail", "exception");
            }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DelegateIntEntry();

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string a_szFile, int a_iFlags);
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr a_intptrLib, string a_szName);
        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr a_intptrLib);

        /// <summary>
        /// Frees a library loaded by LexiconDllLoad, named by its entry pointer.
        /// </summary>
        public static void LexiconDllFree(in IntPtr a_intptrEntry)
        {
            object objectKeep;
            lock (ms_dictionaryLexicon)
            {
                if (!ms_dictionaryLexicon.TryGetValue(a_intptrEntry, out objectKeep))
                {
                    return;
                }
                ms_dictionaryLexicon.Remove(a_intptrEntry);
            }
            if (objectKeep is IntPtr intptrLib)
            {
                if (OsIsWindows())
                {
                    NativeMethods.FreeLibrary(intptrLib);
                }
                else
                {
                    dlclose(intptrLib);
                }
            }
        }

        /// <summary>
        /// A named resource of a module file: here a file of that name beside the module, as
        /// the resource of a native module can't be read on this system; null when absent.
        /// </summary>
        public static byte[] GetResource(in string a_szFile, in string a_szName)
        {
            string szFile = (a_szFile ?? "") + "." + a_szName;
            return File.Exists(szFile) ? File.ReadAllBytes(szFile) : null;
        }

        //==========================================================================================
        // Configuration values, ini files and paths
        //==========================================================================================

        private static void Set(CfgDrvlet a_cfgdrvlet, string a_szValue)
        {
            lock (ms_dictionaryCfg)
            {
                ms_dictionaryCfg[Canonical(a_cfgdrvlet)] = a_szValue ?? "";
            }
        }

        /// <summary>
        /// Names that are one value.
        /// </summary>
        private static CfgDrvlet Canonical(CfgDrvlet a_cfgdrvlet)
        {
            switch (a_cfgdrvlet)
            {
                case CfgDrvlet.DrvletSerial:
                case CfgDrvlet.SerialNumber: return CfgDrvlet.serialnumber;
                case CfgDrvlet.DrvletModelDir: return CfgDrvlet.modeldir;
                case CfgDrvlet.THISAPP:
                case CfgDrvlet.PATH_APP: return CfgDrvlet.drvletexe;
                case CfgDrvlet.ProcessIdIxtaDex: return CfgDrvlet.processid;
                default: return a_cfgdrvlet;
            }
        }

        public static string CfgGetDrvlet(in CfgDrvlet a_cfgdrvlet)
        {
            lock (ms_dictionaryCfg)
            {
                return ms_dictionaryCfg.TryGetValue(Canonical(a_cfgdrvlet), out string szValue) ? szValue : "";
            }
        }

        public static int CfgGetDrvletInt(in CfgDrvlet a_cfgdrvlet)
        {
            int.TryParse(CfgGetDrvlet(a_cfgdrvlet), out int iValue);
            return iValue;
        }

        public static void CfgSetDrvlet(in CfgDrvlet a_cfgdrvlet, in string a_szValue)
        {
            Set(a_cfgdrvlet, a_szValue);
            if (a_cfgdrvlet == CfgDrvlet.DebugImagesApp || a_cfgdrvlet == CfgDrvlet.DebugImagesDev)
            {
                // The debug image flags are kept where the debug level is.
                IniWrite(DataPath("drvlet_debug.ini"), "dbgdrvlets", a_cfgdrvlet.ToString(), a_szValue);
            }
        }

        private static string PartTag(DrvletType a_drvlettype)
        {
            DrvletType drvlettype = (a_drvlettype == DrvletType.none) ? ms_drvlettype : a_drvlettype;
            return (drvlettype == DrvletType.app) ? "app" : "driverext";
        }

        /// <summary>
        /// The settings of one part (app or driverext; none is the current type) out of the stored
        /// cfgmgrdata, as a settings element.
        /// </summary>
        public static string CfgGetDrvletSettings(in DrvletType a_drvlettype)
        {
            string szPart = XmlGetContent(CfgGetDrvlet(CfgDrvlet.cfgmgrdata), PartTag(a_drvlettype));
            return "<settings>" + XmlGetContent(szPart, "settings") + "</settings>";
        }

        /// <summary>
        /// Merges the settings that an XML carries into the stored cfgmgrdata of one part.
        /// </summary>
        public static void CfgUpdateCfgmgrdataSettings(in string a_szXml, in DrvletType a_drvlettype)
        {
            string szXml = a_szXml ?? "";
            string szPartTag = PartTag(a_drvlettype);
            string szSettings;
            string szPart = XmlGetContent(szXml, szPartTag, null);
            if (szPart != null)
            {
                szSettings = XmlGetContent(szPart, "settings", null);
            }
            else
            {
                // A bare settings XML (as Settings.GetXml gives it) is the settings themselves; a
                // task that carries none leaves the stored ones as they are.
                szSettings = XmlGetContent(szXml, "settings", null) ?? (szXml.Contains("<task") ? null : szXml);
            }
            if (szSettings == null)
            {
                return;
            }
            string szCfgmgrdata = CfgGetDrvlet(CfgDrvlet.cfgmgrdata);
            string szStoredPart = XmlGetContent(szCfgmgrdata, szPartTag, null);
            if (szStoredPart == null)
            {
                szCfgmgrdata += "<" + szPartTag + "><settings>" + szSettings + "</settings></" + szPartTag + ">";
            }
            else
            {
                szStoredPart = XmlUpdateContent(szStoredPart, "settings", szSettings);
                szCfgmgrdata = XmlReplaceContent(szCfgmgrdata, szPartTag, szStoredPart);
            }
            Set(CfgDrvlet.cfgmgrdata, szCfgmgrdata);
        }

        /// <summary>
        /// Keeps the ini values that a uiend reply carries (its inivalues element: one element per
        /// key, inside one element per section) in the drvlet's own ini file.
        /// </summary>
        public static void CfgSetIniFromTaskReply(in string a_szCommand, in string a_szReply)
        {
            string szIni = XmlGetContent(a_szReply, "inivalues", null);
            if (a_szCommand != "uiend" || szIni == null)
            {
                return;
            }
            foreach (System.Xml.Linq.XElement xelementSection in System.Xml.Linq.XElement.Parse("<x>" + szIni + "</x>").Elements())
            {
                foreach (System.Xml.Linq.XElement xelementKey in xelementSection.Elements())
                {
                    IniWrite(IniFile("@self"), xelementSection.Name.LocalName, xelementKey.Name.LocalName, xelementKey.Value);
                }
            }
        }

        /// <summary>
        /// The data root: GARTEDOR_DATAROOT, else the user's local application data folder.
        /// </summary>
        public static string GetDataRoot()
        {
            string szRoot = Environment.GetEnvironmentVariable(DataRootVariable);
            if (string.IsNullOrEmpty(szRoot))
            {
                szRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "drvlet");
            }
            Directory.CreateDirectory(szRoot);
            return szRoot;
        }

        private static string DataPath(params string[] a_aszParts)
        {
            string szPath = GetDataRoot();
            foreach (string szPart in a_aszParts)
            {
                szPath = Path.Combine(szPath, szPart);
            }
            return szPath;
        }

        private static string IniFile(string a_szFile)
        {
            if (a_szFile == "@self")
            {
                return DataPath(CfgGetDrvlet(CfgDrvlet.assemblyname) + ".ini");
            }
            return Path.IsPathRooted(a_szFile) ? a_szFile : DataPath(a_szFile);
        }

        /// <summary>
        /// A value of an ini file ("@self" is the drvlet's own; other names are under the data
        /// root): Key of [Section], or the default.
        /// </summary>
        public static string CfgGetIni(in string a_szFile, in string a_szSection, in string a_szKey, in string a_szDefault = "")
        {
            string szFile = IniFile(a_szFile ?? "");
            if (!File.Exists(szFile))
            {
                return a_szDefault;
            }
            string szSection = "";
            foreach (string szRaw in File.ReadAllLines(szFile))
            {
                string szLine = szRaw.Trim();
                if (szLine.Length == 0 || szLine[0] == ';' || szLine[0] == '#')
                {
                    continue;
                }
                if (szLine[0] == '[' && szLine.EndsWith("]"))
                {
                    szSection = szLine.Substring(1, szLine.Length - 2).Trim();
                    continue;
                }
                int iEquals = szLine.IndexOf('=');
                if (iEquals > 0
                    && string.Equals(szSection, a_szSection, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(szLine.Substring(0, iEquals).Trim(), a_szKey, StringComparison.OrdinalIgnoreCase))
                {
                    return szLine.Substring(iEquals + 1).Trim();
                }
            }
            return a_szDefault;
        }

        private static void IniWrite(string a_szFile, string a_szSection, string a_szKey, string a_szValue)
        {
            List<string> lszLines = File.Exists(a_szFile) ? new List<string>(File.ReadAllLines(a_szFile)) : new List<string>();
            int iSection = lszLines.FindIndex(sz => string.Equals(sz.Trim(), "[" + a_szSection + "]", StringComparison.OrdinalIgnoreCase));
            if (iSection < 0)
            {
                lszLines.Add("[" + a_szSection + "]");
                lszLines.Add(a_szKey + "=" + a_szValue);
            }
            else
            {
                int iLine = iSection + 1;
                for (; iLine < lszLines.Count && !lszLines[iLine].Trim().StartsWith("["); iLine++)
                {
                    int iEquals = lszLines[iLine].IndexOf('=');
                    if (iEquals > 0 && string.Equals(lszLines[iLine].Substring(0, iEquals).Trim(), a_szKey, StringComparison.OrdinalIgnoreCase))
                    {
                        lszLines[iLine] = a_szKey + "=" + a_szValue;
                        File.WriteAllLines(a_szFile, lszLines);
                        return;
                    }
                }
                lszLines.Insert(iLine, a_szKey + "=" + a_szValue);
            }
            File.WriteAllLines(a_szFile, lszLines);
        }

        /// <summary>
        /// A constant of const.ini ([const] section) under the data root; RootCommonDirectoryLegacy
        /// and Application have defaults.
        /// </summary>
        public static string CfgGetConst(in string a_szName)
        {
            string szValue = CfgGetIni("const.ini", "const", a_szName, null);
            if (szValue != null)
            {
                return szValue;
            }
            switch (a_szName)
            {
                case "RootCommonDirectoryLegacy":
                    return DataPath("common");
                case "Application":
                    string szCaller = CfgGetDrvlet(CfgDrvlet.callerapp);
                    return (szCaller != "") ? szCaller : (Assembly.GetEntryAssembly()?.Location ?? "");
                default:
                    return "";
            }
        }

        /// <summary>
        /// A well-known path under the data root.
        /// </summary>
        public static string CfgGetPath(in OsCfgPath a_oscfgpath)
        {
            switch (a_oscfgpath)
            {
                case OsCfgPath.APP_DATA: return DataPath("appdata");
                case OsCfgPath.CfgInstallConfigs: return DataPath("installconfigs");
                case OsCfgPath.OS_PATH_WRITEABLE_FILE_DRVLET_PLUGINTXT: return DataPath("plugin.txt");
                case OsCfgPath.OS_PATH_WRITEABLE_FILE_SHOWEXITMESSAGE: return DataPath("showexitmessage.txt");
                case OsCfgPath.OS_PATH_WRITEABLE_FOLDER_MODELDIR_PROFILES_USER: return DataPath("profiles", CfgGetDrvlet(CfgDrvlet.modeldir));
                default: return DataPath("output");
            }
        }

        //==========================================================================================
        // Drvlets, programs and model folders
        //==========================================================================================

        /// <summary>
        /// The installed drvlets as their about records; a key keeps only that drvlet.
        /// </summary>
        public static List<string> GetDrvlets(in string a_szKey = "", in bool a_blUpdateDrvletsFile = false, in bool a_bl2 = false)
        {
            List<string> lszDrvlets = new List<string>();
            CfgmgrData cfgmgrdata = new CfgmgrData();
            if (XmlIsStatusSuccess(cfgmgrdata.Open("")))
            {
                lszDrvlets = cfgmgrdata.PrivateGetDrvletsPrivate(a_blUpdateDrvletsFile);
                cfgmgrdata.Close();
            }
            if (!string.IsNullOrEmpty(a_szKey))
            {
                string szKey = a_szKey;
                lszDrvlets = lszDrvlets.FindAll(sz => XmlGetContent(sz, "key") == szKey);
            }
            return lszDrvlets;
        }

        public static List<string> GetDrvletsCached()
        {
            return ms_lszDrvletsCached ??= GetDrvlets();
        }

        /// <summary>
        /// The registered programs as their program records.
        /// </summary>
        public static List<string> GetPrograms(in bool a_bl = false)
        {
            List<string> lszPrograms = new List<string>();
            CfgmgrData cfgmgrdata = new CfgmgrData();
            if (XmlIsStatusSuccess(cfgmgrdata.Open("")))
            {
                lszPrograms = cfgmgrdata.PrivateGetProgramsPrivate();
                cfgmgrdata.Close();
            }
            return lszPrograms;
        }

        public static List<string> GetProgramsCached()
        {
            return ms_lszProgramsCached ??= GetPrograms();
        }

        /// <summary>
        /// The folder of the scanner model folders' records, one file name.xml a model folder.
        /// </summary>
        public static string GetModelDirsFolder()
        {
            string szFolder = DataPath("modeldirs");
            Directory.CreateDirectory(szFolder);
            return szFolder;
        }

        /// <summary>
        /// The records of the scanner model folders (all, or the one named).
        /// </summary>
        public static List<string> GetModelDirs(in string a_szModeldir = "")
        {
            List<string> lszModeldirs = new List<string>();
            string[] aszFiles = Directory.GetFiles(GetModelDirsFolder(), "*.xml");
            Array.Sort(aszFiles, StringComparer.Ordinal);
            foreach (string szFile in aszFiles)
            {
                string szName = Path.GetFileNameWithoutExtension(szFile);
                if (!string.IsNullOrEmpty(a_szModeldir) && szName != a_szModeldir)
                {
                    continue;
                }
                string szRecord = File.ReadAllText(szFile);
                if (XmlGetContent(szRecord, "name", null) == null)
                {
                    szRecord = "<name>" + szName + "</name>" + szRecord;
                }
                lszModeldirs.Add(szRecord);
            }
            return lszModeldirs;
        }

        /// <summary>
        /// Calls the delegate with the model folders whenever their records change.
        /// </summary>
        public static void RegisterModeldirsUpdated(ref DelegateModeldirsUpdated a_delegate)
        {
            ms_delegatemodeldirsupdated = a_delegate;
            if (ms_monitorModeldirs == null)
            {
                ms_monitorModeldirs = new OslibFile.Monitor();
                ms_monitorModeldirs.Start(ModeldirsChanged, Path.Combine(GetModelDirsFolder(), "*.xml"));
            }
        }

        private static void ModeldirsChanged(OslibFile.Monitor.EventType a_eventtype, string a_szFile)
        {
            ms_delegatemodeldirsupdated?.Invoke(GetModelDirs());
        }

        //==========================================================================================
        // Language and admin mode
        //==========================================================================================

        /// <summary>
        /// The core language (a core id such as en_usa): the one set, else [drvlet] language of
        /// drvlet.ini, else English.
        /// </summary>
        public static string LanguageGet()
        {
            if (ms_szLanguage == "")
            {
                ms_szLanguage = CfgGetIni("drvlet.ini", "drvlet", "language", "en_usa");
            }
            return XmlTaskGenerateReportStatus("success", null, null, false) +
                "<reportlanguage><current>" + ms_szLanguage + "</current><default>en_usa</default></reportlanguage>";
        }

        public static string LanguageSet(in string a_szLanguage)
        {
            if (string.IsNullOrEmpty(a_szLanguage))
            {
                return XmlTaskGenerateReportStatus("fail", "badvalue");
            }
            ms_szLanguage = a_szLanguage;
            return XmlTaskGenerateReportStatus("success");
        }

        private static string AdminModeFile()
        {
            return DataPath("adminmode");
        }

        /// <summary>
        /// The admin mode kept under the data root; off when never set.
        /// </summary>
        public static AdminModeSetting AdminMode()
        {
            string szFile = AdminModeFile();
            if (File.Exists(szFile) && Enum.TryParse(File.ReadAllText(szFile).Trim(), out AdminModeSetting adminmodesetting))
            {
                return adminmodesetting;
            }
            return AdminModeSetting.off;
        }

        public static bool AdminModeUpdate(in AdminModeSetting a_adminmodesetting)
        {
            if (!AdminModeUpdateAllowed())
            {
                LogError("admin mode: no rights to change it");
                return false;
            }
            File.WriteAllText(AdminModeFile(), a_adminmodesetting.ToString());
            return true;
        }

        /// <summary>
        /// Only an administrator (root here) may change the admin mode.
        /// </summary>
        public static bool AdminModeUpdateAllowed()
        {
            if (OsIsWindows())
            {
                return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent())
                    .IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            return Environment.UserName == "root";
        }

        //==========================================================================================
        // Window placement
        //==========================================================================================

        private static Rectangle WindowBounds(IntPtr a_intptrHwnd)
        {
            Control control = (a_intptrHwnd == IntPtr.Zero) ? null : Control.FromHandle(a_intptrHwnd);
            return (control != null) ? control.RectangleToScreen(control.ClientRectangle) : Rectangle.Empty;
        }

        private static Point KeepOnScreen(Point a_point, int a_iWidth, int a_iHeight)
        {
            Rectangle rectangle = Screen.FromPoint(a_point).WorkingArea;
            int iX = Math.Max(rectangle.Left, Math.Min(a_point.X, rectangle.Right - a_iWidth));
            int iY = Math.Max(rectangle.Top, Math.Min(a_point.Y, rectangle.Bottom - a_iHeight));
            return new Point(iX, iY);
        }

        /// <summary>
        /// Top-left point that centres a window over another (on the desktop when that is unknown).
        /// </summary>
        public static Point GetCenterLocation(IntPtr a_intptrHwnd, int a_iWidth, int a_iHeight, IntPtr a_intptrOver, bool a_blKeepOnScreen)
        {
            Rectangle rectangle = WindowBounds(a_intptrOver);
            if (rectangle.IsEmpty)
            {
                return GetCenterLocationOnDesktop(a_intptrHwnd, a_iWidth, a_iHeight);
            }
            Point point = new Point(rectangle.Left + (rectangle.Width - a_iWidth) / 2, rectangle.Top + (rectangle.Height - a_iHeight) / 2);
            return a_blKeepOnScreen ? KeepOnScreen(point, a_iWidth, a_iHeight) : point;
        }

        public static Point GetCenterLocationOnDesktop(IntPtr a_intptrHwnd, int a_iWidth, int a_iHeight)
        {
            Rectangle rectangle = Screen.PrimaryScreen.WorkingArea;
            return new Point(rectangle.Left + (rectangle.Width - a_iWidth) / 2, rectangle.Top + (rectangle.Height - a_iHeight) / 2);
        }

        /// <summary>
        /// The point at an offset from another window's top-left corner.
        /// </summary>
        public static Point GetRelativeLocation(IntPtr a_intptrHwnd, int a_iWidth, int a_iHeight, IntPtr a_intptrExternal, int a_iX, int a_iY, bool a_blSetParent)
        {
            Rectangle rectangle = WindowBounds(a_intptrExternal);
            if (a_blSetParent)
            {
                SetWindowParent(a_intptrHwnd, a_intptrExternal);
            }
            return KeepOnScreen(new Point(rectangle.Left + a_iX, rectangle.Top + a_iY), a_iWidth, a_iHeight);
        }

        /// <summary>
        /// Only windows of this process can be parented here.
        /// </summary>
        public static void SetWindowParent(IntPtr a_intptrChild, IntPtr a_intptrParent)
        {
            if (Control.FromHandle(a_intptrChild) is Form form)
            {
                form.Owner = (a_intptrParent == IntPtr.Zero) ? null : Control.FromHandle(a_intptrParent) as Form;
            }
        }
    }
}

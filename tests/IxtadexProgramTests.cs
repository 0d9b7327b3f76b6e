/*
 * Drives the ixtadex executable through its command-line options, each test with its own data root
 * and XDG config folder, and checks exit codes, files written, ixtadex processes left running and
 * lines of ixtadex.log. StartInfo builds every launch with the same environment; Run waits for one
 * short invocation and returns its exit code; StartTray launches a long-lived tray and polls the
 * log until its IPC is ready, after which further Run calls reach that tray. Shown and DebugLevel
 * serve the log-based waits, which need debug logging. Dispose runs -ox before deleting the data
 * root, ending any tray the test left.
 */
using System.Diagnostics;
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// ixtadex: each command-line action run as the program, against the stand-ins.
/// </summary>
public sealed class IxtadexProgramTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own data root and config
    /// folder.
    /// </summary>
    private readonly DataRoot m_dataroot = new DataRoot();
    private readonly string m_szConfig;

    public IxtadexProgramTests()
    {
        // The folder must exist before the first launch; StartInfo points XDG_CONFIG_HOME here,
        // which puts the autostart entry written by -i inside the data root.
        m_szConfig = Path.Combine(m_dataroot.Path, "config");
        Directory.CreateDirectory(m_szConfig);
    }

    public void Dispose()
    {
        // Ends any tray before its folder is removed; a test that started none still costs one
        // short run.
        Run("-ox");
        m_dataroot.Dispose();
    }

    private ProcessStartInfo StartInfo(string a_szArguments)
    {
        ProcessStartInfo processstartinfo = DataRoot.StartInfo(m_dataroot.Path, "ixtadex.exe", a_szArguments);
        // Every launch gets the same two variables, so the tray and the short-lived callers use
        // the same config folder.
        processstartinfo.EnvironmentVariables["XDG_CONFIG_HOME"] = m_szConfig;
        processstartinfo.EnvironmentVariables["GARTEDOR_SHOWMESSAGEDISABLED"] = "1";
        return processstartinfo;
    }

    /// <summary>
    /// Runs ixtadex with the arguments; its exit code.
    /// </summary>
    private int Run(string a_szArguments)
    {
        using Process process = Process.Start(StartInfo(a_szArguments));
        // Each run gets 60 s; on timeout the process is killed and the failure message carries
        // only the log lines that contain its pid between spaces.
        if (!process.WaitForExit(60000))
        {
            process.Kill();
            string szLog = Path.Combine(m_dataroot.Path, "logs", "ixtadex.log");
            Assert.Fail(a_szArguments + " did not end; its log:\n" + (File.Exists(szLog) ? string.Join("\n", File.ReadAllLines(szLog).Where(a_sz => a_sz.Contains(" " + process.Id + " "))) : ""));
        }
        return process.ExitCode;
    }

    /// <summary>
    /// Starts the tray and waits until it takes messages.
    /// </summary>
    private Process StartTray(string a_szArguments = "")
    {
        // The wait below reads a debug line of the log.
        DebugLevel();
        // The caller owns the returned process and disposes it.
        Process process = Process.Start(StartInfo(a_szArguments));
        string szLog = Path.Combine(m_dataroot.Path, "logs", "ixtadex.log");
        // Polls up to 300 × 100 ms = 30 s for "ipc is ready"; the loop ends quietly on timeout,
        // and the HasExited check catches only a tray that died, not one still starting.
        for (int i = 0; i < 300 && !(File.Exists(szLog) && File.ReadAllText(szLog).Contains("ipc is ready")); i++)
        {
            Thread.Sleep(100);
        }
        Assert.False(process.HasExited);
        return process;
    }

    /// <summary>
    /// Waits until the tray's log says that the form was shown.
    /// </summary>
    private bool Shown(string a_szForm)
    {
        string szLog = Path.Combine(m_dataroot.Path, "logs", "ixtadex.log");
        // Waits up to 100 × 100 ms = 10 s; the log is read without an existence check, so this is
        // only called after StartTray has waited for the log.
        for (int i = 0; i < 100 && !File.ReadAllText(szLog).Contains("formcore - shown: " + a_szForm); i++)
        {
            Thread.Sleep(100);
        }
        return File.ReadAllText(szLog).Contains("formcore - shown: " + a_szForm);
    }

    private void DebugLevel()
    {
        // Turns on debug level 1 for programs started in this data root, in the same ini section
        // and key that OslibTests reads back with CfgGetIni.
        File.WriteAllText(Path.Combine(m_dataroot.Path, "drvlet_debug.ini"), "[dbgdrvlets]\nDebugLevel=1\n");
    }

    [Fact]
    public void TrayRunsOnceAndStops()
    {
        using Process process = StartTray();
        // A second plain launch while the tray runs ends with 0 and leaves the first tray running.
        Assert.Equal(0, Run(""));
        Assert.False(process.HasExited);
        // After -ox the running tray must end within 20 s.
        Assert.Equal(0, Run("-ox"));
        Assert.True(process.WaitForExit(20000));
    }

    [Fact]
    public void ShowConfigOpensTheEditorInTheTray()
    {
        using Process process = StartTray();
        // The request goes to the running tray, which then logs FormMain as shown; the loop below
        // is the same 10 s wait as Shown.
        Assert.Equal(0, Run("-sc -md kds_s3000"));
        string szLog = Path.Combine(m_dataroot.Path, "logs", "ixtadex.log");
        for (int i = 0; i < 100 && !File.ReadAllText(szLog).Contains("formcore - shown: FormMain"); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Contains("formcore - shown: FormMain", File.ReadAllText(szLog));
        Assert.Equal(0, Run("-ox"));
        Assert.True(process.WaitForExit(20000));
    }

    [Theory]
    [InlineData("import", "FormImport")]
    [InlineData("export", "FormExport")]
    [InlineData("admin", "FormAdmin")]
    [InlineData("diag", "FormDiag")]
    [InlineData("about", "FormAbout")]
    public void MenuItemsOpenTheirScreens(string a_szItem, string a_szForm)
    {
        using Process process = StartTray();
        // -sc finds any item of the tray's menu by its name.
        Assert.Equal(0, Run("-sc -md " + a_szItem));
        // The screen is opened by the tray, not by the short run, so its log line is what proves
        // it.
        Assert.True(Shown(a_szForm));
        Assert.Equal(0, Run("-ox"));
        Assert.True(process.WaitForExit(20000));
    }

    [Fact]
    public void AdminOptionOpensTheAdminScreenOnStart()
    {
        using Process process = StartTray("-sa");
        // No -ox here; Dispose ends the tray.
        Assert.True(Shown("FormAdmin"));
    }

    [Fact]
    public void MessageEndsWithTheButtonPressed()
    {
        // Without a window the default button answers.
        Assert.Equal((int)DialogResult.No, Run("-sm \"<label>MenuExitPrompt</label><arg1>x</arg1><buttons>YesNo</buttons><defaultbutton>Button2</defaultbutton>\""));
        // The base64 form of the option takes the same XML; with no buttons element the message
        // ends with OK.
        Assert.Equal((int)DialogResult.OK, Run("-smb64 " + OslibConvert.StringToBase64("<label>ErrorUnexpected</label>")));
    }

    [Fact]
    public void BadOptionsEndWithBadParameters()
    {
        // An unknown option, a -md with no value and button 0 are all refused, while
        // ButtonLaunchesItsConfiguration shows that button 1 is accepted, so button numbers start
        // at 1.
        Assert.Equal((int)ixtadex.ExitCode.BadParameters, Run("-nosuchoption"));
        Assert.Equal((int)ixtadex.ExitCode.BadParameters, Run("-l -md"));
        Assert.Equal((int)ixtadex.ExitCode.BadParameters, Run("-l -md kds_s3000 -bn 0"));
        // -ox and -os together end with ErrorUnexpected rather than BadParameters.
        Assert.Equal((int)ixtadex.ExitCode.ErrorUnexpected, Run("-ox -os"));
    }

    [Fact]
    public void ScannerIsExportedAndImported()
    {
        using Process process = StartTray();
        string szFolder = Path.Combine(m_dataroot.Path, "export");
        Directory.CreateDirectory(szFolder);
        // The export must write exactly one file named kds_s3000-*.demcfg into the folder; Single
        // fails on none or several.
        Assert.Equal(0, Run("-expc -md kds_s3000 -d \"" + szFolder + "\""));
        string szExport = Directory.GetFiles(szFolder, "kds_s3000-*.demcfg").Single();
        // An export folder that does not exist ends with NotExist.
        Assert.Equal((int)ixtadex.ExitCode.NotExist, Run("-expc -md kds_s3000 -d \"" + szFolder + "/none\""));
        // An import restarts the tray: one runs after each.
        for (int i = 0; i < 4; i++)
        {
            // Four rounds check that after each import and a one-second pause exactly one ixtadex
            // runs, so a restart leaves neither two trays nor none.
            Assert.Equal(0, Run("-imp -f \"" + szExport + "\""));
            Thread.Sleep(1000);
            Assert.Single(Oslib.GetProcessesByName("ixtadex"));
        }
        // Renaming the model inside the exported file to one that is not there makes the import
        // end with ErrorImportNotExist.
        File.WriteAllText(szExport, File.ReadAllText(szExport).Replace("kds_s3000", "kds_gone"));
        Assert.Equal((int)ixtadex.ExitCode.ErrorImportNotExist, Run("-imp -f \"" + szExport + "\""));
    }

    [Fact]
    public void AdminModeIsSet()
    {
        // The mode word is written as given into the adminmode file of the data root.
        Assert.Equal(0, Run("-admin on"));
        Assert.Equal("on", File.ReadAllText(Path.Combine(m_dataroot.Path, "adminmode")));
        Assert.Equal(0, Run("-admin disabled"));
        Assert.Equal("disabled", File.ReadAllText(Path.Combine(m_dataroot.Path, "adminmode")));
    }

    [Fact]
    public void DebugFlagsAreSetAndReadThroughTheTrayAndKept()
    {
        DebugLevel();
        // -dbgget starts the tray, which then holds the single instance: one tray answers.
        Assert.Equal((int)ixtadex.ExitCode.OkDebug + 1, Run("-dbgget"));
        // A plain run then finds that tray instead of starting a second one.
        Assert.Equal(0, Run(""));
        Assert.Single(Oslib.GetProcessesByName("ixtadex"));
        Assert.Equal(0, Run("-dbgset 9"));
        Assert.Equal((int)ixtadex.ExitCode.OkDebug + 9, Run("-dbgget"));
        // After the tray is ended and -os is run, -dbgget still reports 9, so the level set
        // through the tray was stored rather than only held in that process.
        Assert.Equal(0, Run("-ox"));
        Assert.Equal(0, Run("-os"));
        Assert.Equal((int)ixtadex.ExitCode.OkDebug + 9, Run("-dbgget"));
    }

    [Fact]
    public void ButtonLaunchesItsConfiguration()
    {
        // This test opens the configuration store directly, so Oslib must be initialized in the
        // test process first.
        Assert.True(Oslib.Initialize(null, typeof(IxtadexProgramTests).Assembly, Oslib.DrvletType.none));
        string szMarker = Path.Combine(m_dataroot.Path, "launched");
        CfgmgrData cfgmgrdata = new CfgmgrData();
        Assert.True(Oslib.XmlIsStatusSuccess(cfgmgrdata.Open("")));
        // The program's key from RegisterProgram ties the configuration to /usr/bin/touch, and the
        // marker path given to the configuration is the file expected to appear once it runs.
        string szKey = Oslib.XmlGetContent(cfgmgrdata.RegisterProgram("/usr/bin/touch"), "key");
        CfgmgrDataConfig cfgmgrdataconfig = new CfgmgrDataConfig("", "", "Touch", "", 1, "", CfgmgrDataConfig.ConfigType.Program, szKey, "", szMarker, CfgmgrDataConfig.ConfigType.None);
        Assert.Equal(Core.Status.Success, cfgmgrdataconfig.Add(cfgmgrdata, "kds_s3000", "s3000"));

        // Launches button 1 of the model, then waits up to 50 × 100 ms = 5 s for touch to create
        // the marker.
        Assert.Equal(0, Run("-l -md kds_s3000 -bn 1"));
        for (int i = 0; i < 50 && !File.Exists(szMarker); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(szMarker));

        // A deleted configuration is gone from the store: its button has none.
        Assert.Equal(Core.Status.Success, cfgmgrdataconfig.Delete(cfgmgrdata, "kds_s3000"));
        cfgmgrdata.Close();
        // With the configuration deleted and the store closed, the same button ends with
        // ErrorCfgMgr.
        Assert.Equal((int)ixtadex.ExitCode.ErrorCfgMgr, Run("-l -md kds_s3000 -bn 1"));
    }

    [Fact]
    public void InstallStartsAndUninstallRemovesTheTray()
    {
        // -i writes ixtadex.desktop under the XDG config folder and leaves exactly one tray
        // running.
        Assert.Equal(0, Run("-i"));
        string szAutostart = Path.Combine(m_szConfig, "autostart", "ixtadex.desktop");
        Assert.True(File.Exists(szAutostart));
        Assert.Single(Oslib.GetProcessesByName("ixtadex"));
        // -u removes the autostart entry; the tray then gets up to 5 s to end.
        Assert.Equal(0, Run("-u"));
        Assert.False(File.Exists(szAutostart));
        for (int i = 0; i < 50 && Oslib.GetProcessesByName("ixtadex").Length > 0; i++)
        {
            Thread.Sleep(100);
        }
        Assert.Empty(Oslib.GetProcessesByName("ixtadex"));

        // Uninstall once a file is gone (here it never was), and by force.
        Assert.Equal(0, Run("-i"));
        // With the named file absent, -uw uninstalls at once.
        Assert.Equal(0, Run("-uw -f \"" + Path.Combine(m_dataroot.Path, "setup.lock") + "\""));
        Assert.False(File.Exists(szAutostart));
        Assert.Equal(0, Run("-os"));
        // -uf removes the entry again after -os has run.
        Assert.Equal(0, Run("-uf"));
        Assert.False(File.Exists(szAutostart));

        // Stop, and uninstall from a relaunched copy once the file is gone.
        Assert.Equal(0, Run("-i"));
        string szLock = Path.Combine(m_dataroot.Path, "setup.lock");
        File.WriteAllText(szLock, "");
        // While the lock file exists -uxrw returns 0 but leaves the entry; deleting the lock lets
        // the uninstall finish within 10 s, done by a process that outlives this call.
        Assert.Equal(0, Run("-uxrw -f \"" + szLock + "\""));
        Assert.True(File.Exists(szAutostart));
        File.Delete(szLock);
        for (int i = 0; i < 100 && File.Exists(szAutostart); i++)
        {
            Thread.Sleep(100);
        }
        Assert.False(File.Exists(szAutostart));
    }

    [Fact]
    public void DrvletIsOfferedAndConfiguredThroughTheConfigurationsPlugin()
    {
        // The driver and the lzw drvlet must be in the data root before CfgmgrCore.Init, so the
        // model's drvlet list includes it.
        DataRoot.UseStandInDriver(m_dataroot.Path);
        DataRoot.InstallDrvlet(m_dataroot.Path, "drvletlzw.exe");
        Assert.True(Oslib.Initialize(null, typeof(IxtadexProgramTests).Assembly, Oslib.DrvletType.none));
        // Init must report a count above zero.
        Assert.True(ixtadex.CfgmgrCore.Init(null, false) > 0);
        Assert.NotNull(ixtadex.CfgmgrCore.ScannerFill("kds_s3000"));
        Assert.True(ixtadex.CfgmgrCore.ProgramRegister("/usr/bin/touch", out string szProgram));
        // The image processing drvlet is offered for the program, as the editor offers it.
        CfgmgrDataDrvlet cfgmgrdatadrvlet = ixtadex.CfgmgrCore.ScannerDrvlets("kds_s3000").Single(a_cfgmgrdatadrvlet => a_cfgmgrdatadrvlet.Ip);
        Assert.Contains(cfgmgrdatadrvlet.Key, About.GetCompatiblesDriverextKeys(szProgram));
        // The configuration runs the registered program with the chosen drvlet's key and, for now,
        // no drvlet settings.
        CfgmgrDataConfig cfgmgrdataconfig = new CfgmgrDataConfig("", "", "Scan", "", 1, "", CfgmgrDataConfig.ConfigType.Program, szProgram, "", "", CfgmgrDataConfig.ConfigType.Drvlet, cfgmgrdatadrvlet.Key, "");
        Assert.Equal(Core.Status.Success, ixtadex.CfgmgrCore.ScannerConfigAdd("kds_s3000", cfgmgrdataconfig));

        using FormCore formcore = new Owner();
        using ixtadex.Plugin plugin = new ixtadex.Plugin();
        bool blRunning = false;
        bool blConfigured = false;
        // The timer ticks only in the modal wait: once the drvlet's window is up, its OK is pressed.
        using System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        timer.Tick += (a_object, a_eventargs) =>
        {
            string szWindow = DataRoot.FindWindow("^OK$");
            if (szWindow != "")
            {
                // Records whether exactly one drvletlzw process is running while its window is up.
                blRunning = Oslib.GetProcessesByName("drvletlzw").Length == 1;
                // Clicks 3 pixels into the window found by its OK title, which is taken to be the
                // OK button, and waits for the click tool to end.
                Process.Start(new ProcessStartInfo("xdotool", "mousemove --window " + szWindow + " 3 3 sleep 0.3 click 1") { UseShellExecute = false }).WaitForExit();
            }
        };
        timer.Start();
        // The callback receives the drvlet's settings, stores them in the configuration and
        // records whether ScannerConfigUpdate succeeded.
        Assert.True(Oslib.XmlIsStatusSuccess(plugin.Open("kds_s3000", false, ixtadex.CfgmgrCore.ScannerDrvletGet("kds_s3000", cfgmgrdatadrvlet.Key), cfgmgrdataconfig, formcore, (a_cfgmgrdatadrvlet, a_szSettings) =>
        {
            cfgmgrdataconfig.IpSettings = a_szSettings;
            blConfigured = ixtadex.CfgmgrCore.ScannerConfigUpdate("kds_s3000", cfgmgrdataconfig);
        })));
        // The settings come back on the form's thread once the modal wait has ended.
        for (int i = 0; i < 100 && !blConfigured; i++)
        {
            // DoEvents pumps the form thread's messages so the callback can run; the wait gives up
            // after 10 s.
            Application.DoEvents();
            Thread.Sleep(100);
        }
        Assert.True(blConfigured);
        Assert.True(blRunning);
        // No drvletlzw process remains once its form has closed.
        Assert.Empty(Oslib.GetProcessesByName("drvletlzw"));
        ixtadex.CfgmgrCore.Close();
        // scanners.xml is read only after Close, and the saved configuration must carry the
        // driver's profile id in CDATA.
        string szScanners = File.ReadAllText(Path.Combine(m_dataroot.Path, "cfgmgr", "scanners.xml"));
        Assert.True(szScanners.Contains("<profileid><![CDATA[" + stubdriver.Driver.Profile + "]]></profileid>"), szScanners);
    }

    /// <summary>
    /// The form that opens the plug-in.
    /// </summary>
    private sealed class Owner : FormCore
    {
    }
}

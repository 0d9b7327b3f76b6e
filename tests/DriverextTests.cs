/*
 * Starts drvlets in driverext mode through OslibRundrvlet with the stub driver as their driver.
 * Each test sends XML tasks one by one and checks that every reply succeeds. It then reads the
 * getoutput reply, where the stub echoes the window the device received. A changed value there
 * shows that the drvlet's device-manager hook rewrote the window. The last test runs drvletlzw as
 * an app under mono and reads its log.
 */
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// The driverext mode of the drvlets against the stand-in driver, started as the driver side
/// starts it: through OslibRundrvlet.
/// </summary>
public class DriverextTests
{
    /// <summary>
    /// Uses the same task envelope as LexexeTests, so both test classes send tasks in one form.
    /// </summary>
    private static string Task(string a_szBody) => LexexeTests.Task(a_szBody);

    [Fact]
    public void LzwDrvletMakesTheDeviceScanUncompressed()
    {
        using DataRoot dataroot = new DataRoot();
        // The drvlet.ini makes the stub both pathdriverdll and pathdriverextdll.
        DataRoot.UseStandInDriver(dataroot.Path);
        Assert.True(Oslib.Initialize(null, typeof(DriverextTests).Assembly, Oslib.DrvletType.none));
        // No settings window in place of the scan.
        Environment.SetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI", "true");
        OslibRundrvlet oslibrundrvlet = new OslibRundrvlet();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drvletlzw.exe"), "driverext")));
        try
        {
            // The driverext settings are empty; 10000 is the wait given to each task.
            string szReply = oslibrundrvlet.SendTask(Task("\t<interfaceopen>\n\t\t<cfgmgrdata><driverext><settings></settings></driverext></cfgmgrdata>\n\t</interfaceopen>\n"), 10000);
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<sessionbegin/>\n"), 10000)));
            // The window asks for jpeg, so a reply without jpeg shows a change on the way to the
            // device.
            szReply = oslibrundrvlet.SendTask(Task("\t<windowadd><windowid>1</windowid><imageformat>rgb_24</imageformat><compressionmode>jpeg</compressionmode></windowadd>\n"), 10000);
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<scanbegin/>\n"), 10000)));
            szReply = oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"), 10000);
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            // The drvlet's device-manager hook forced the window uncompressed.
            Assert.Equal("none", Oslib.XmlGetContent(szReply, "compressionmode"));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<scanend/>\n"), 10000)));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceclose/>\n"), 10000)));
        }
        finally
        {
            // Stop is in the finally block so the drvlet process ends even when an assertion
            // fails.
            oslibrundrvlet.Stop();
            Environment.SetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI", null);
        }
    }

    [Fact]
    public void FadgiDrvletMakesTheDeviceScanTheFadgiWindow()
    {
        using DataRoot dataroot = new DataRoot();
        string szHost = Path.Combine(dataroot.Path, "host");
        Directory.CreateDirectory(Path.Combine(szHost, "packages"));
        // The package file is empty, and its name carries the stub's serial number, the one
        // sessionbegin reports.
        File.WriteAllText(Path.Combine(szHost, "packages", "s3000_" + stubdriver.Driver.SerialNumber + ".sn.ekp"), "");
        string szDriver = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubdriver.dll");
        // Unlike UseStandInDriver, this ini sets no pathdriverextdll. Base and BaseHost point at
        // the prepared host folder, and drvmodel is set to kds_s3000.
        File.WriteAllText(Path.Combine(dataroot.Path, "drvlet.ini"), "[drvlet]\npathdriverdll=" + szDriver + "\nBase=" + szHost + "\nBaseHost=" + szHost + "\ndrvmodel=kds_s3000\n");
        Assert.True(Oslib.Initialize(null, typeof(DriverextTests).Assembly, Oslib.DrvletType.none));
        Environment.SetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI", "true");
        OslibRundrvlet oslibrundrvlet = new OslibRundrvlet();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drvletfadgi.exe"), "driverext")));
        try
        {
            // The tasks run in this order; a failure message carries both the task and its reply.
            foreach (string szTask in new[] {
                "\t<interfaceopen>\n\t\t<cfgmgrdata><driverext><settings></settings></driverext></cfgmgrdata>\n\t</interfaceopen>\n",
                "\t<sessionbegin/>\n",
                "\t<querysupport/>\n",
                "\t<setupbegin><papersource>adf</papersource></setupbegin>\n",
                "\t<createcamera><cameraid>c1</cameraid><cameratype>front</cameratype></createcamera>\n",
                "\t<windowadd><windowid>w1</windowid><cameraid>c1</cameraid><windowtype>color</windowtype><imageresolutionx>200_dpi</imageresolutionx><compressionmode>jpeg</compressionmode></windowadd>\n",
                "\t<setupend/>\n",
                "\t<scanbegin/>\n" })
            {
                string szReply = oslibrundrvlet.SendTask(Task(szTask), 10000);
                Assert.True(Oslib.XmlIsStatusSuccess(szReply), szTask + szReply);
            }
            string szOutput = oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"), 10000);
            Assert.True(Oslib.XmlIsStatusSuccess(szOutput), szOutput);
            // The drvlet's hook made the window the FADGI window, at the FADGI resolution.
            Assert.Equal("300_dpi", Oslib.XmlGetContent(szOutput, "imageresolutionx"));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceclose/>\n"), 10000)));
        }
        finally
        {
            oslibrundrvlet.Stop();
            Environment.SetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI", null);
        }
    }

    [Fact]
    public void LzwAppScansAndReportsTheImages()
    {
        using DataRoot dataroot = new DataRoot();
        DataRoot.UseStandInDriver(dataroot.Path);
        // DebugLevel=1 is set so that the run writes the log read below.
        File.WriteAllText(Path.Combine(dataroot.Path, "drvlet_debug.ini"), "[dbgdrvlets]\nDebugLevel=1\n");
        Environment.SetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI", "true");
        try
        {
            // The identity argument uses braces in place of angle brackets; exit code 0 is
            // required and the printed output is discarded.
            Assert.Equal(0, DataRoot.Run(dataroot.Path, "drvletlzw.exe", "--mode=app --identity={identity}{mode}app{/mode}{modeldir}kds_s3000{/modeldir}{/identity}", out _));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GARTEDOR_DRVLETSUPPRESSUI", null);
        }
        string szLog = File.ReadAllText(Path.Combine(dataroot.Path, "logs", "drvletlzw.log"));
        Assert.Contains("image: ", szLog);
        // The stub scans two sheets unless setconfig gives another count, writing page1.bmp and
        // page2.bmp. page2.bmp in the log means the second page also reached the app.
        Assert.Contains("page2.bmp", szLog);
    }
}

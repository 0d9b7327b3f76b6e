/*
 * Runs each drvlet executable as a separate process in a fresh data root and checks what each mode
 * gives back: the about record printed as XML, the about dialog's lifetime tied to another
 * process, install and uninstall, bad modes, and the settings form opened remotely through
 * OslibRemotedrvlet. DataRoot supplies the folder, the process runner and the window search, and
 * Oslib's XML helpers read every reply.
 */
using System.Diagnostics;
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// The drvlet programs (drvletfadgi, drvletlzw), each mode run as the program itself.
/// </summary>
public class DrvletProgramTests
{
    [Theory]
    [InlineData("drvletfadgi.exe", "drvlet-91A0F026-BE4E-49D6-9532-97FDB2AA85D7")]
    [InlineData("drvletlzw.exe", "drvlet-18112EAC-E14D-4DF9-8B3A-9272DD691365")]
    public void AboutPrintsTheDrvletsRecord(string a_szDrvlet, string a_szKey)
    {
        using DataRoot dataroot = new DataRoot();
        // The about mode must exit 0 and print its record on standard output; the record's key
        // must equal the per-drvlet key of the inline data, and the ids of its modes must include
        // lexexe.
        Assert.Equal(0, DataRoot.Run(dataroot.Path, a_szDrvlet, "--mode=about", out string szOutput));
        string szAbout = Oslib.XmlGetContent(szOutput, "about");
        Assert.Equal(a_szKey, Oslib.XmlGetContent(szAbout, "key"));
        Assert.Contains("lexexe", Oslib.XmlGetListItems(szAbout, "modes", "mode").Select(sz => Oslib.XmlGetContent(sz, "id")));
        // Only the first language is checked, and only for a non-empty value, so the record must
        // list at least one language or the index throws.
        Assert.NotEqual("", Oslib.XmlGetContent(Oslib.XmlGetListItems(szAbout, "languages", "language")[0], "value"));
    }

    [Fact]
    public void AboutDialogStaysUntilTheTrayEnds()
    {
        using DataRoot dataroot = new DataRoot();
        using Process processTray = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false });
        // The pid of a process that lives about 3 seconds goes in the pidixtadex element,
        // base64-encoded with the rest of the arguments, so the dialog's lifetime can be measured
        // against that process.
        string szArgs = OslibConvert.StringToBase64("<args><parenthandle></parenthandle><pidixtadex>" + processTray.Id + "</pidixtadex></args>");
        Stopwatch stopwatch = Stopwatch.StartNew();
        Assert.Equal(0, DataRoot.Run(dataroot.Path, "drvletfadgi.exe", "--mode=about --showdialogb64=" + szArgs, out string szOutput));
        // The dialog, not the record, and it closed when the tray's process ended.
        Assert.Equal("", szOutput.Trim());
        // The drvlet returned only after the sleeping process had ended.
        Assert.True(processTray.HasExited);
        // The sleep started before the stopwatch, so 2500 ms rather than 3000 leaves room for the
        // time already spent; a dialog that closed at once would end far below this.
        Assert.True(stopwatch.ElapsedMilliseconds >= 2500);
    }

    [Theory]
    [InlineData("drvletfadgi.exe")]
    [InlineData("drvletlzw.exe")]
    public void InstallAndUninstallEndWithoutError(string a_szDrvlet)
    {
        using DataRoot dataroot = new DataRoot();
        Assert.Equal(0, DataRoot.Run(dataroot.Path, a_szDrvlet, "--mode=install --silent", out _));
        Assert.Equal(0, DataRoot.Run(dataroot.Path, a_szDrvlet, "--mode=uninstall", out _));
    }

    [Fact]
    public void MissingOrUnknownModeEndsUnexpected()
    {
        using DataRoot dataroot = new DataRoot();
        // The exit code seen from outside is a single byte, so the expected value is the enum
        // masked to its low 8 bits.
        Assert.Equal((int)ExitCode.Unexpected & 0xff, DataRoot.Run(dataroot.Path, "drvletfadgi.exe", "--mode=bogus", out _));
        // A bare --mode with no value ends the same way as an unknown mode.
        Assert.Equal((int)ExitCode.Unexpected & 0xff, DataRoot.Run(dataroot.Path, "drvletlzw.exe", "--mode", out _));
    }

    [Theory]
    [InlineData("drvletfadgi.exe", "driverext-config", stubdriver.Driver.Profile)]
    [InlineData("drvletlzw.exe", "driverext-config", stubdriver.Driver.Profile)]
    // On a driver stack the drvlet's driver calls (interfaceopen, the profile list) are answered
    // by the stack as they come, and a cancelled form gives back the drvlet's own settings.
    [InlineData("drvletfadgi.exe", "driverext-stack-config", "Color Perfect Page Document")]
    [InlineData("drvletlzw.exe", "driverext-stack-config", "Color Perfect Page Document")]
    public void SettingsFormOpensAndEndsWithItsSettings(string a_szDrvlet, string a_szMode, string a_szProfile)
    {
        using DataRoot dataroot = new DataRoot();
        // Must come before Start, so the drvlet process finds the driver set up in the data root;
        // in the non-stack cases the expected profile is stubdriver.Driver.Profile.
        DataRoot.UseStandInDriver(dataroot.Path);
        Assert.True(Oslib.Initialize(null, typeof(DrvletProgramTests).Assembly, Oslib.DrvletType.none));
        // Started as ixtadex's Plugin screen starts it.
        OslibRemotedrvlet oslibremotedrvlet = new OslibRemotedrvlet();
        // Start gets the model folder, the full path of the executable beside the test binaries,
        // and the mode taken from the inline data.
        Assert.True(Oslib.XmlIsStatusSuccess(oslibremotedrvlet.Start("kds_s3000", "", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a_szDrvlet), a_szMode, "", null)));
        try
        {
            string szReply = oslibremotedrvlet.Uibegin(IntPtr.Zero, "");
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            Assert.NotEqual("0", Oslib.XmlGetContent(szReply, "intptr"));
            // The caller waits, as a person would, until the form is on the screen.
            for (int i = 0; i < 100 && DataRoot.FindWindow("^OK$") == ""; i++)
            {
                Thread.Sleep(100);
            }
            // Polls for up to 100 × 100 ms = 10 s for a window titled exactly OK, the anchors in
            // the pattern ruling out longer titles.
            Assert.NotEqual("", DataRoot.FindWindow("^OK$"));
            // Uiend without any button pressed ends the form as cancelled, and the settings it
            // returns must still carry the profile id expected for the mode.
            Assert.True(Oslib.XmlIsStatusSuccess(oslibremotedrvlet.Uiend(out string szButton, out string szSettings)));
            Assert.Equal("cancel", szButton);
            Assert.Equal(a_szProfile, Oslib.XmlGetContent(szSettings, "profileid"));
        }
        finally
        {
            // Runs in finally so that a failed assertion does not leave the drvlet process running
            // into the next test.
            oslibremotedrvlet.Stop();
        }
    }
}

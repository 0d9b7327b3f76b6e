/*
 * Checks the validation rules that jobs depend on: the fadgi and lzw settings report failing
 * values, the fadgi image settings leave setup tasks unchanged when the scanner reports no FADGI
 * flag, and an ixtadex ActionInfo is valid or not depending on how its app and IP resolve. Each
 * fact opens a DataRoot that is disposed when the fact ends. Each then calls Oslib.Initialize with
 * no drvlet type before it touches any settings class or the configuration store.
 */
extern alias fadgi;
extern alias lzw;
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// The rules the jobs rest on: the drvlets' settings validation, ixtadex's ActionInfo validity.
/// </summary>
public class RulesTests
{
    [Fact]
    public void FadgiSettingsAreCheckedValueByValue()
    {
        using DataRoot dataroot = new DataRoot();
        Assert.True(Oslib.Initialize(null, typeof(RulesTests).Assembly, Oslib.DrvletType.none));
        // Runs after Oslib.Initialize and before Interface is read, the order every fact here
        // keeps.
        fadgi::drvlet.SettingsConfig.Initialize();
        fadgi::drvlet.SettingsConfig settingsconfig = fadgi::drvlet.SettingsConfig.Interface;
        // Default settings pass; the first argument false means the check is not for a scan.
        Assert.True(settingsconfig.Validate(false, true, out _));
        settingsconfig.InitializeFromXml("<settings><format>srgb</format><resolution>-1</resolution></settings>");
        // Both failures appear in one error string, so validation keeps going after the first bad
        // value: the "srgb" format fails the color space check and -1 fails the resolution check.
        Assert.False(settingsconfig.Validate(false, true, out string szErrors));
        Assert.Contains("Color space", szErrors);
        Assert.Contains("Resolution", szErrors);
        // A scan also needs the configuration package of the scanner.
        settingsconfig.InitializeFromXml("<settings></settings>");
        // Empty settings pass the earlier checks, but with the first argument true (a scan) the
        // missing configuration package is reported.
        Assert.False(settingsconfig.Validate(true, true, out szErrors));
        Assert.Contains("No configuration package", szErrors);
    }

    [Fact]
    public void FadgiRowsOfOtherTypesLeaveAScannerWithoutFadgiAlone()
    {
        using DataRoot dataroot = new DataRoot();
        Assert.True(Oslib.Initialize(null, typeof(RulesTests).Assembly, Oslib.DrvletType.none));
        fadgi::drvlet.SettingsConfig.Initialize();
        // Set only for this fact and cleared in finally, so the value does not reach other facts
        // in the same process.
        Environment.SetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED", "1");
        try
        {
            // An empty inquirydrvletinqdata value stands for a scanner that reports no FADGI flag.
            fadgi::drvlet.ImageSettings imagesettings = new fadgi::drvlet.ImageSettings();
            // The scanner reports no FADGI flag, so the FADGI type stays empty.
            imagesettings.PostDriverext(LexexeTests.Task("\t<querysupport/>\n"), LexexeTests.Task("\t<reportinquiry><inquiryitem><id>inquirydrvletinqdata</id><value></value></inquiryitem></reportinquiry>\n"), false, false);
            foreach (string szBody in new[] {
                "\t<setupbegin><papersource>adf</papersource></setupbegin>\n",
                "\t<createcamera><cameraid>c1</cameraid><cameratype>front</cameratype></createcamera>\n",
                "\t<windowadd><windowid>w1</windowid><cameraid>c1</cameraid><windowtype>color</windowtype><multipleimages>on</multipleimages></windowadd>\n" })
            {
                string szTask = LexexeTests.Task(szBody);
                // An empty result means PreDriverext asks nothing and has nothing to report for
                // this task.
                Assert.Equal("", imagesettings.PreDriverext(ref szTask, false, false));
            }
            // The multipleimages row is for two or more images per side only: nothing to turn off,
            // so setupend asks nothing (the prompt's default, No, would fail it).
            string szSetupend = LexexeTests.Task("\t<setupend/>\n");
            Assert.Equal("", imagesettings.PreDriverext(ref szSetupend, false, false));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GARTEDOR_SHOWMESSAGEDISABLED", null);
        }
    }

    [Fact]
    public void LzwSettingsNeedAProfileWhileEditing()
    {
        using DataRoot dataroot = new DataRoot();
        Assert.True(Oslib.Initialize(null, typeof(RulesTests).Assembly, Oslib.DrvletType.none));
        lzw::drvlet.SettingsConfig.Initialize();
        lzw::drvlet.SettingsConfig settingsconfig = lzw::drvlet.SettingsConfig.Interface;
        // With an empty profile, validation while editing fails, while the scan case at the next
        // check passes.
        lzw::drvlet.SettingsConfig.ProfileId.Value = "";
        Assert.False(settingsconfig.Validate(false, true, out string szErrors));
        Assert.Contains("profile", szErrors);
        Assert.True(settingsconfig.Validate(true, true, out _));
    }

    [Fact]
    public void ActionIsValidOnlyWithItsAppAndIpResolved()
    {
        using DataRoot dataroot = new DataRoot();
        Assert.True(Oslib.Initialize(null, typeof(RulesTests).Assembly, Oslib.DrvletType.none));
        CfgmgrData cfgmgrdata = new CfgmgrData();
        Assert.True(Oslib.XmlIsStatusSuccess(cfgmgrdata.Open("")));
        // Registers a real program and keeps the returned key, so the first ActionInfo below can
        // resolve it.
        string szKey = Oslib.XmlGetContent(cfgmgrdata.RegisterProgram("/usr/bin/touch"), "key");
        cfgmgrdata.Close();
        // A positive return is taken as success; Close runs in finally even when an assertion
        // fails.
        Assert.True(ixtadex.CfgmgrCore.Init(null, false) > 0);
        try
        {
            // A registered program key with no IP step is the one valid case here.
            Assert.True(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Program, szKey, CfgmgrDataConfig.ConfigType.None, "")).Valid);
            // An unregistered program key makes the action invalid.
            Assert.False(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Program, "gone.exe", CfgmgrDataConfig.ConfigType.None, "")).Valid);
            // A drvlet app of this key is invalid here.
            Assert.False(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Drvlet, "drvletlzw", CfgmgrDataConfig.ConfigType.None, "")).Valid);
            // Setting the IP to a program makes the action invalid, even with the same registered
            // key.
            Assert.False(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Program, szKey, CfgmgrDataConfig.ConfigType.Program, szKey)).Valid);
            // A default-constructed ActionInfo is invalid.
            Assert.False(new ixtadex.ActionInfo().Valid);
        }
        finally
        {
            ixtadex.CfgmgrCore.Close();
        }
    }

    private static CfgmgrDataConfig Config(CfgmgrDataConfig.ConfigType a_configtypeApp, string a_szAppKey, CfgmgrDataConfig.ConfigType a_configtypeIp, string a_szIpKey)
    {
        // Only the app and IP types and keys vary; the rest are fixed values.
        return new CfgmgrDataConfig("", "", "Scan", "", 0, "", a_configtypeApp, a_szAppKey, "", "", a_configtypeIp, a_szIpKey, "");
    }
}

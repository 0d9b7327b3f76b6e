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
        fadgi::drvlet.SettingsConfig.Initialize();
        fadgi::drvlet.SettingsConfig settingsconfig = fadgi::drvlet.SettingsConfig.Interface;
        Assert.True(settingsconfig.Validate(false, true, out _));
        settingsconfig.InitializeFromXml("<settings><format>srgb</format><resolution>-1</resolution></settings>");
        Assert.False(settingsconfig.Validate(false, true, out string szErrors));
        Assert.Contains("Color space", szErrors);
        Assert.Contains("Resolution", szErrors);
        // A scan also needs the configuration package of the scanner.
        settingsconfig.InitializeFromXml("<settings></settings>");
        Assert.False(settingsconfig.Validate(true, true, out szErrors));
        Assert.Contains("No configuration package", szErrors);
    }

    [Fact]
    public void LzwSettingsNeedAProfileWhileEditing()
    {
        using DataRoot dataroot = new DataRoot();
        Assert.True(Oslib.Initialize(null, typeof(RulesTests).Assembly, Oslib.DrvletType.none));
        lzw::drvlet.SettingsConfig.Initialize();
        lzw::drvlet.SettingsConfig settingsconfig = lzw::drvlet.SettingsConfig.Interface;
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
        string szKey = Oslib.XmlGetContent(cfgmgrdata.RegisterProgram("/usr/bin/touch"), "key");
        cfgmgrdata.Close();
        Assert.True(ixtadex.CfgmgrCore.Init(null, false) > 0);
        try
        {
            Assert.True(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Program, szKey, CfgmgrDataConfig.ConfigType.None, "")).Valid);
            Assert.False(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Program, "gone.exe", CfgmgrDataConfig.ConfigType.None, "")).Valid);
            Assert.False(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Drvlet, "drvletlzw", CfgmgrDataConfig.ConfigType.None, "")).Valid);
            Assert.False(new ixtadex.ActionInfo("kds_s3000", Config(CfgmgrDataConfig.ConfigType.Program, szKey, CfgmgrDataConfig.ConfigType.Program, szKey)).Valid);
            Assert.False(new ixtadex.ActionInfo().Valid);
        }
        finally
        {
            ixtadex.CfgmgrCore.Close();
        }
    }

    private static CfgmgrDataConfig Config(CfgmgrDataConfig.ConfigType a_configtypeApp, string a_szAppKey, CfgmgrDataConfig.ConfigType a_configtypeIp, string a_szIpKey)
    {
        return new CfgmgrDataConfig("", "", "Scan", "", 0, "", a_configtypeApp, a_szAppKey, "", "", a_configtypeIp, a_szIpKey, "");
    }
}

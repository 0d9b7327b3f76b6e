/*
 * Tests the configuration store through CfgmgrData in a fresh DataRoot, reopening it after Close
 * to see what was kept. The first test adds, updates, moves and deletes configurations under one
 * model folder and then makes the scanner read-only. The second installs drvletlzw into the data
 * root and checks that the store lists it by key and exe.
 */
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// drvletcore's configuration data (CfgmgrData, CfgmgrDataConfig) against the configuration store.
/// </summary>
public class CfgmgrDataTests
{
    private const string ModelDir = "kds_s3000";

    /// <summary>
    /// Oslib.Initialize has to succeed before a CfgmgrData is made. Open and LoadScanners follow in
    /// that order, and the first failing step stops the test. The helper is called again after each
    /// Close to read back what was written.
    /// </summary>
    private static CfgmgrData Open()
    {
        Assert.True(Oslib.Initialize(null, typeof(CfgmgrDataTests).Assembly, Oslib.DrvletType.none));
        CfgmgrData cfgmgrdata = new CfgmgrData();
        Assert.True(Oslib.XmlIsStatusSuccess(cfgmgrdata.Open("")));
        Assert.True(Oslib.XmlIsStatusSuccess(cfgmgrdata.LoadScanners()));
        return cfgmgrdata;
    }

    /// <summary>
    /// The result keeps the store's order, which the order and button assertions depend on.
    /// </summary>
    private static List<CfgmgrDataConfig> Configs(CfgmgrData a_cfgmgrdata)
    {
        return a_cfgmgrdata.GetScannerConfigs(ModelDir, "").Select(sz => new CfgmgrDataConfig(sz, false)).ToList();
    }

    /// <summary>
    /// Only the name and button vary between calls. A button of 0 comes back after reopening as
    /// CfgmgrDataConfig.NonButtonNumber, as the "Scan only" case shows.
    /// </summary>
    private static CfgmgrDataConfig Config(string a_szName, int a_iButton)
    {
        return new CfgmgrDataConfig("", "", a_szName, "", a_iButton, "<cfg/>", CfgmgrDataConfig.ConfigType.Program, "scanapp.exe", "", "-pdf", CfgmgrDataConfig.ConfigType.None);
    }

    [Fact]
    public void ConfigurationsAreAddedChangedMovedDeletedAndKept()
    {
        using DataRoot dataroot = new DataRoot();
        CfgmgrData cfgmgrdata = Open();
        Assert.Equal(Core.Status.Success, Config("Scan to PDF", 1).Add(cfgmgrdata, ModelDir, "s3000"));
        Assert.Equal(Core.Status.Success, Config("Scan to mail", 1).Add(cfgmgrdata, ModelDir, "s3000"));
        CfgmgrDataConfig cfgmgrdataconfig = Config("Scan only", 0);
        Assert.Equal(Core.Status.Success, cfgmgrdataconfig.Add(cfgmgrdata, ModelDir, "s3000"));

        cfgmgrdataconfig.Name = "Scan, no button";
        cfgmgrdataconfig.CfgSettings = "<resolution>300</resolution>";
        Assert.Equal(Core.Status.Success, cfgmgrdataconfig.Update(cfgmgrdata, ModelDir, "s3000"));
        // The adds left PDF, mail, only at indexes 0, 1, 2. Moving 2 to 0 gives only, PDF, mail,
        // and deleting mail leaves the two names asserted after reopening.
        Assert.True(Oslib.XmlIsStatusSuccess(cfgmgrdata.MoveScannerConfig(ModelDir, "2", "0")));
        // A move and a delete are kept without a save of their own.
        Assert.Equal(Core.Status.Success, Configs(cfgmgrdata).Single(c => c.Name == "Scan to mail").Delete(cfgmgrdata, ModelDir));
        cfgmgrdata.Close();

        cfgmgrdata = Open();
        List<CfgmgrDataConfig> lcfgmgrdataconfig = Configs(cfgmgrdata);
        Assert.Equal(new[] { "Scan, no button", "Scan to PDF" }, lcfgmgrdataconfig.Select(c => c.Name));
        Assert.Equal("<resolution>300</resolution>", lcfgmgrdataconfig[0].CfgSettings);
        // Buttons are numbered in order among the button configurations only.
        Assert.Equal(new[] { CfgmgrDataConfig.NonButtonNumber, 1 }, lcfgmgrdataconfig.Select(c => c.Button));
        // Only two configurations remain, so index 5 is out of range and the move fails.
        Assert.False(Oslib.XmlIsStatusSuccess(cfgmgrdata.MoveScannerConfig(ModelDir, "0", "5")));
        Assert.Equal("scannernotfound", Oslib.XmlGetStatusInfo(cfgmgrdata.LoadScanner("nosuchscanner")));

        // A read-only scanner refuses changes, also once opened again.
        Assert.True(Oslib.XmlIsStatusSuccess(cfgmgrdata.SetScannerReadonly(ModelDir, true)));
        cfgmgrdata.Close();
        cfgmgrdata = Open();
        Assert.Equal(Core.Status.Failure, Config("Refused", 0).Add(cfgmgrdata, ModelDir, "s3000"));
        cfgmgrdata.Close();
    }

    [Fact]
    public void InstalledDrvletsAreAskedForTheirRecords()
    {
        using DataRoot dataroot = new DataRoot();
        // Initialize runs after the install so that GetDrvlets finds the copied exe in the drvlets
        // folder.
        string szExe = DataRoot.InstallDrvlet(dataroot.Path, "drvletlzw.exe");
        Assert.True(Oslib.Initialize(null, typeof(CfgmgrDataTests).Assembly, Oslib.DrvletType.none));
        // Single fails unless exactly one drvlet was found.
        string szDrvlet = Oslib.GetDrvlets("", true).Single();
        Assert.Equal("drvlet-18112EAC-E14D-4DF9-8B3A-9272DD691365", Oslib.XmlGetContent(szDrvlet, "key"));
        Assert.Equal(szExe, new CfgmgrDataDrvlet(szDrvlet, false).Exe);
        // A key that was never installed gives an empty list rather than an error.
        Assert.Empty(Oslib.GetDrvlets("drvlet-91A0F026-BE4E-49D6-9532-97FDB2AA85D7"));
    }
}

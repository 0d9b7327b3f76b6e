/*
 * Pins down the Oslib rules the other tests rest on: the string-based XML helpers for tasks, lists
 * and replies, how an identity on the command line becomes configuration values, ini lookup, named
 * events across processes, debug levels and the log, and IPC messages seen by readers that start
 * later. Several tests run Suite.Tests.exe itself through DataRoot.Run, with cfg or event-set
 * arguments, to exercise code in a second process. The assembly attribute turns off parallel runs
 * for every test class, so no two tests overlap in processes such as the ixtadex ones counted by
 * name.
 */
using System.Text;
using drvletcore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Suite.Tests;

/// <summary>
/// drvletcore's Oslib: the rules that every part rests on.
/// </summary>
public class OslibTests
{
    [Fact]
    public void XmlHelpersReadAndEditTheTaskFormat()
    {
        string szTask = Oslib.XmlTaskBegin() +
            "\t<windowadd>\n\t\t<windowid>1</windowid>\n\t\t<compressionmode>jpeg</compressionmode>\n\t\t<data><![CDATA[<b>9</b>]]></data>\n\t</windowadd>\n" +
            Oslib.XmlTaskEnd();
        Assert.Equal("windowadd", Oslib.XmlTaskGetCommand(szTask));
        Assert.Equal("1", Oslib.XmlGetContent(szTask, "windowid"));
        // Content inside CDATA comes back raw, with its inner markup intact.
        Assert.Equal("<b>9</b>", Oslib.XmlGetContent(szTask, "data"));
        // The third argument is returned when the element is missing.
        Assert.Equal("none", Oslib.XmlGetContent(szTask, "missing", "none"));
        // With the fourth argument true, an empty element also gives the default.
        Assert.Equal("none", Oslib.XmlGetContent("<a></a>", "a", "none", true));

        // drvletlzw forces compressionmode inside windowadd; a missing element is added to the parent.
        string szNone = Oslib.XmlUpdateContent(szTask, "compressionmode", "none", "windowadd", false, "_EMPTY_");
        Assert.Equal("none", Oslib.XmlGetContent(szNone, "compressionmode"));
        // An element missing from windowadd is created inside it and can be read back within that
        // parent.
        Assert.Equal("lzw", Oslib.XmlGetContent(Oslib.XmlUpdateContent(szTask, "compressionforeign", "lzw", "windowadd"), "compressionforeign", "", false, "windowadd"));
        // Writing an empty value stores the placeholder given as the last argument, here _EMPTY_.
        Assert.Equal("_EMPTY_", Oslib.XmlGetContent(Oslib.XmlUpdateContent(szTask, "compressionmode", "", "windowadd", false, "_EMPTY_"), "compressionmode"));

        // The id travels from the task to its reply.
        string szNumbered = Oslib.XmlTaskUpdateAttributes(szTask, 7, false);
        // XmlTaskUpdateAttributes gives the task the id 7.
        Assert.Equal("7", Oslib.XmlTaskGetAttributeId(szNumbered));
        string szReply = Oslib.XmlTaskGenerateReportStatus("success");
        // The reply is edited by reference and gets the task's id copied into it.
        Oslib.XmlTaskReplyUpdateAttributes(szNumbered, ref szReply);
        Assert.Equal("7", Oslib.XmlTaskGetAttributeId(szReply));
        Assert.True(Oslib.XmlIsStatusSuccess(szReply));
        // A fail status carries its reason as status info.
        Assert.Equal("scannernotfound", Oslib.XmlGetStatusInfo(Oslib.XmlTaskGenerateReportStatus("fail", "scannernotfound")));
    }

    [Fact]
    public void XmlHelpersHandleNestingListsAndNumericTags()
    {
        string szXml = "<list><item><item>inner</item></item><item>b</item></list>";
        // Only direct items of the list count: the outer item comes back with its nested item as
        // content, so the result has 2 entries, not 3.
        Assert.Equal(new[] { "<item>inner</item>", "b" }, Oslib.XmlGetListItems(szXml, "list", "item"));
        // A missing list gives an empty result.
        Assert.Empty(Oslib.XmlGetListItems(szXml, "nolist", "item"));
        // ixtadex's IPC payload numbers its fields, and reads them through the CDATA that carries them.
        Assert.Equal("msg", Oslib.XmlGetContent("<oslibipc><data><![CDATA[<a>sc</a><1>msg</1><10>x</10>]]></data></oslibipc>", "1"));
        Assert.Equal("<a/>x", Oslib.XmlInsertAfterClosingTag("<a/>", "a", "x"));
        Assert.Equal("<a><b>2</b></a>", Oslib.XmlReplaceContent("<a><b>1</b></a>", "b", "2"));
        // With the last argument true, every matching element is replaced, not only the first.
        Assert.Equal("<v>2</v><v>2</v>", Oslib.XmlReplaceContent("<v>1</v><v>0</v>", "v", "2", true));

        Assert.True(Oslib.XmlReportInquiryString("<reportinquiry><inquiryitem><id>serialnumber</id><value>42</value></inquiryitem></reportinquiry>", "serialnumber", out string szSerial));
        Assert.Equal("42", szSerial);
        List<string> lszValues = null;
        // A null list passed by reference is filled with the enum's values.
        Assert.True(Oslib.XmlReportInquiryEnum("<inquiryitem><id>illumination</id><values><value>fadgi</value></values></inquiryitem>", "illumination", ref lszValues));
        Assert.Equal(new[] { "fadgi" }, lszValues);
    }

    [Fact]
    public void IdentityOnTheCommandLineBecomesConfigurationValues()
    {
        using DataRoot dataroot = new DataRoot();
        string szIdentity = "<identity><mode>driverext-stack-config</mode><modeldir>kds_s3000</modeldir><configkey>k1</configkey><pidapp>77</pidapp><debug>1</debug></identity>";
        // The cfg command prints name=value for each name listed; the identity travels as base64
        // of its UTF-8 XML.
        DataRoot.Run(dataroot.Path, "Suite.Tests.exe", "cfg modeldir configkey callerpidapp isconfigmode isconfigmodestack processname --identityb64=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(szIdentity)), out string szOutput);
        Assert.Contains("modeldir=kds_s3000", szOutput);
        Assert.Contains("configkey=k1", szOutput);
        Assert.Contains("callerpidapp=77", szOutput);
        Assert.Contains("isconfigmode=true", szOutput);
        // Both config flags are true because the identity's mode is driverext-stack-config.
        Assert.Contains("isconfigmodestack=true", szOutput);
        Assert.Contains("processname=Suite.Tests", szOutput);

        // Braces stand for angle brackets in --identity; --mode alone decides the config modes.
        DataRoot.Run(dataroot.Path, "Suite.Tests.exe", "cfg modeldir isconfigmode --mode=driverext --identity={identity}{modeldir}m2{/modeldir}{/identity}", out szOutput);
        Assert.Contains("modeldir=m2", szOutput);
        // With --mode=driverext on the command line the config flag is false, while the model
        // folder still comes from the identity.
        Assert.Contains("isconfigmode=false", szOutput);
    }

    [Fact]
    public void IniValuesAreReadBySectionAndKey()
    {
        using DataRoot dataroot = new DataRoot();
        // The section and key are found without regard to case and with the spaces around the key
        // and value dropped: " debugppm = 3 " under [DbgDrvlets] reads as "3".
        File.WriteAllText(Path.Combine(dataroot.Path, "drvlet_debug.ini"), "; comment\n[other]\nDebugPpm=9\n[DbgDrvlets]\n debugppm = 3 \n");
        Assert.Equal("3", Oslib.CfgGetIni("drvlet_debug.ini", "dbgdrvlets", "DebugPpm"));
        Assert.Equal("9", Oslib.CfgGetIni("drvlet_debug.ini", "other", "DebugPpm"));
        Assert.Equal("0", Oslib.CfgGetIni("drvlet_debug.ini", "dbgdrvlets", "Missing", "0"));
        // A missing file gives the default, as a missing key does.
        Assert.Equal("0", Oslib.CfgGetIni("nofile.ini", "dbgdrvlets", "DebugPpm", "0"));
    }

    [Fact]
    public void EventIsSetByAnotherProcessAndResetsAfterOneWait()
    {
        using DataRoot dataroot = new DataRoot();
        using OslibEvent oslibevent = new OslibEvent();
        // The process id keeps the event name apart from other test processes.
        string szName = "testevent" + Environment.ProcessId;
        Assert.True(Oslib.XmlIsStatusSuccess(oslibevent.Create(szName)));
        // An event not yet set times out after 20 ms.
        Assert.Equal("timeout", Oslib.XmlGetStatus(oslibevent.Wait(20)));

        // A second process sets the event by name.
        DataRoot.Run(dataroot.Path, "Suite.Tests.exe", "event-set " + szName, out _);
        Assert.True(Oslib.XmlIsStatusSuccess(oslibevent.Wait(5000)));
        // One successful wait resets the event, so the next wait times out again.
        Assert.Equal("timeout", Oslib.XmlGetStatus(oslibevent.Wait(20)));
        // Opening an event that was never created fails.
        Assert.False(Oslib.XmlIsStatusSuccess(new OslibEvent().Open("noevent")));
    }

    [Fact]
    public void DebugLevelDecidesWhatIsLogged()
    {
        using DataRoot dataroot = new DataRoot();
        // At level 0, debug and info lines are dropped and errors are still written.
        Oslib.SetDebugLevel(0, false, out string szReply);
        Assert.True(Oslib.XmlIsStatusSuccess(szReply));
        Oslib.LogDebug("debug-at-0");
        Oslib.LogInfo("info-at-0");
        Oslib.LogError("error-at-0");
        // Level 1 with true is also written to drvlet_debug.ini, as checked below.
        Oslib.SetDebugLevel(1, true, out _);
        Oslib.LogDebug("debug-at-1");
        Oslib.LogInfo("info-at-1");

        string szLog = File.ReadAllText(Oslib.GetLogFile());
        Assert.DoesNotContain("debug-at-0", szLog);
        Assert.DoesNotContain("info-at-0", szLog);
        Assert.Contains("error-at-0", szLog);
        Assert.Contains("debug-at-1", szLog);
        Assert.Contains("info-at-1", szLog);
        // Saved for the next programs.
        Assert.Equal("1", Oslib.CfgGetIni("drvlet_debug.ini", "dbgdrvlets", "DebugLevel"));
        // Sets the level back to 0 for later tests in this process.
        Oslib.SetDebugLevel(0, false, out _);
    }

    [Fact]
    public void IpcMessageReachesALaterReaderOnlyWithinItsStaleWindowAndForItsUsers()
    {
        using DataRoot dataroot = new DataRoot();
        Assert.True(Oslib.Initialize(null, typeof(OslibTests).Assembly, Oslib.DrvletType.none));
        List<string> lszRead = new List<string>();
        foreach ((string szData, OslibIpc.AffectedUser affecteduser, int iStale) in new[] {
            ("never", OslibIpc.AffectedUser.All, 0),
            ("recent", OslibIpc.AffectedUser.All, 60000),
            ("others", OslibIpc.AffectedUser.AllButUs, 60000) })
        {
            // Each message is sent before any reader exists; 0 and 60000 are stale windows in
            // milliseconds.
            Assert.True(OslibIpc.Send(OslibIpc.Action.Custom, szData, affecteduser, iStale));
            // A reader that starts after the message was sent.
            using OslibIpc oslibipc = new OslibIpc();
            // The reader records the action and the data element of every message it receives.
            Assert.True(oslibipc.StartReader((a_action, a_szXml) => lszRead.Add(a_action + ":" + Oslib.XmlGetContent(a_szXml, "data"))));
        }
        // Only "recent" arrives: a zero window never reaches a later reader, and AllButUs leaves
        // out this user.
        Assert.Equal(new[] { "Custom:recent" }, lszRead);
    }
}

using System;

using System.Collections.Generic;

namespace drvletcore

{

  // Simple class to work with CfgmgrData functions.  Open() sets up a CfgmgrData object
  // which stays open until Close() is called.
  //
  // Actions are performed immediately the method is called, and the XML output of each
  // action is returned to the caller.

  public class CfgmgrData
  {
    #region Private Member Variables

    // CfgmgrData class member variables
    nint m_intptrCfgmgrdata;

    #endregion

    // Perform all tasks on class initialization that are required before the
    // class is to be used
    public CfgmgrData()
    {
    }

    // Open an instance to cfgmgrdata_t
    public string Open(in string a_szScannertxtFilename = "")
    {
      // Stays zero unless a hex objectptr is parsed from the reply, so a failed open leaves this
      // instance with a zero handle.
      UInt64 ui64Objectptr = 0;

      // Without the OS library there is no native entry point, so a "fail" status report is
      // returned instead of a reply from cfgmgrdata.
      if (Oslib.GetOslib() == null)
        return Oslib.XmlTaskGenerateReportStatus("fail", null, null, true);

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>open</action>" + (String.IsNullOrEmpty(a_szScannertxtFilename) ? "" : "<scannertxt><![CDATA[" + a_szScannertxtFilename + "]]></scannertxt>") + "</args>";
      // This buffer belongs to this method and is released with FreeIntptr once the call returns.
      // Every other action here follows the same pattern.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call cfgmgrdata and pass a pointer to the parameters
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Retrieve the objectptr from within the generated XML
      string szObjectptr = Oslib.XmlGetContent(szRetData, "objectptr", "", true);

      // Convert objectptr to nint for use with this instance
      try
      {
        // The objectptr comes back as bare hex text, for example "1A2B", which parses to 6699.
        // Every later request sends it back with ToString("X"), which produces the same uppercase
        // hex with no prefix, so the handle round-trips unchanged.
        ui64Objectptr = UInt64.Parse(szObjectptr, System.Globalization.NumberStyles.HexNumber);
      }
      catch (Exception)
      {
        // A missing or malformed objectptr becomes zero rather than throwing. The caller learns of
        // the failure from the status in the returned XML.
        ui64Objectptr = 0;
      }
      // This handle is placed into the objectptr element of every later request, so it must stay
      // unchanged between Open and Close.
      m_intptrCfgmgrdata = (nint) ui64Objectptr;

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 77);

      // The raw reply is returned so the caller can test its status, as
      // CreateScannerConfigForPlugin does with XmlIsStatusSuccess.
      return szRetData;
    }

    // Close an instance to cfgmgrdata_t
    public void Close()
    {
      // Close returns nothing, so any status in the native reply is discarded. Only these debug
      // log lines mark that it ran.
      Oslib.LogDebug("closing", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 89);

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>close</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr></args>";
      // The current handle is sent once more so the native side can release the instance it
      // created in Open.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our close function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 105);

      // Clearing the handle means any request made after Close sends objectptr 0 rather than the
      // value of the released instance.
      m_intptrCfgmgrdata = IntPtr.Zero;

      // Logged only after the handle is cleared, so "closed" means the instance is no longer
      // usable from this object.
      Oslib.LogDebug("closed", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 108);
    }

    // Create a scanner
    public string CreateScanner(in string a_szModeldir, in string a_szName)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>createscanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<modeldir>" + Oslib.SafeString(in a_szModeldir) + "</modeldir>" +
                        "<name><![CDATA[" + Oslib.SafeString(in a_szName) + "]]></name>" +
                        "</args>";
      // The request carries the handle from Open, so this must be called between Open and Close.
      // The same holds for every action below.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 146);

      // The reply XML is returned as is. Success or failure is judged only from its status
      // element.
      return szRetData;
    }

    // Create a scanner config
    public string CreateScannerConfig(in string a_szLookup, in string a_szModel, in string a_szName, in string a_szGraphic, in bool a_blButton, in string a_szSettings, in string a_szApptype, in string a_szDrvletkeyPath, in string a_szArguments, in string a_szDrvletkeyDriverext, in string a_szPredefinedConfigKey = "")
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>createscannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<name><![CDATA[" + Oslib.SafeString(in a_szName) + "]]></name>" +
                        "<graphic>" + Oslib.SafeString(in a_szGraphic) + "</graphic>" +
                        "<button>" + Oslib.BoolString(in a_blButton) + "</button>" +
                        "<settings>" + Oslib.SafeString(in a_szSettings) + "</settings>" +
                        "<apptype>" + Oslib.SafeString(in a_szApptype) + "</apptype>" +
                        "<drvletkeypath><![CDATA[" + Oslib.SafeString(in a_szDrvletkeyPath) + "]]></drvletkeypath>" +
                        "<arguments><![CDATA[" + Oslib.SafeString(in a_szArguments) + "]]></arguments>" +
                        "<drvletkeydriverext>" + Oslib.SafeString(in a_szDrvletkeyDriverext) + "</drvletkeydriverext>" +
                        "<predefinedconfigkey>" + Oslib.SafeString(in a_szPredefinedConfigKey) + "</predefinedconfigkey>" +
                        "</args>";
      // The optional predefinedconfigkey is always sent; when it is omitted the element is present
      // but empty.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 210);

      // The returned XML is the caller's only record of whether the config was created.
      return szRetData;
    }

    // Create a scanner config for a plugin (called on an install
    // to create a separate config and scanner for the plugin)
    public static bool CreateScannerConfigForPlugin(in string a_szModeldir, in string a_szModel, in string a_szName, in string a_szGraphic, in bool a_blButton, in string a_szSettings, in string a_szApptype, in string a_szDrvletkeyPath, in string a_szArguments, in string a_szDrvletkeyDriverext)
    {
      // A fixed placeholder name is given to the scanner created for the plugin.
      string szUnusedScannerName = "tmp";
      string szXmlRet;

      // A private instance is used so the plugin work runs in its own session, opened on the
      // writable plugin text file rather than the default one.
      CfgmgrData cfgmgrdata = new CfgmgrData();

      // Open cfgmgrdata for use
      szXmlRet = cfgmgrdata.Open(Oslib.CfgGetPath(Oslib.OsCfgPath.OS_PATH_WRITEABLE_FILE_DRVLET_PLUGINTXT));
      // Each step depends on the one before, so the first failing status stops the sequence and is
      // logged with its full reply.
      if (!Oslib.XmlIsStatusSuccess(szXmlRet))
      {
        // The reply XML is appended to the log text so the native failure details are kept.
        Oslib.LogError("cfgmgrdata.Open failed..." + szXmlRet, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 251);
        // Returns false at the first failed step. Only a run where all three steps succeed reaches
        // the Close call below.
        return false;
      }

      // Create a temporary scanner
      szXmlRet = cfgmgrdata.CreateScanner(in a_szModeldir, in szUnusedScannerName);
      // The scanner must exist before a config can be added to it, which is why creation comes
      // first.
      if (!Oslib.XmlIsStatusSuccess(szXmlRet))
      {
        // Logged with the reply so the failed creation can be traced.
        Oslib.LogError("cfgmgrdata.CreateScanner failed..." + szXmlRet, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 259);
        // Returns false here without attempting to create the config.
        return false;
      }

      // Create a scanner config
      szXmlRet = cfgmgrdata.CreateScannerConfig(in a_szModeldir, in a_szModel, in a_szName, in a_szGraphic, in a_blButton, in a_szSettings, in a_szApptype, in a_szDrvletkeyPath, in a_szArguments, in a_szDrvletkeyDriverext, "");
      // The model directory is passed as the lookup, so the config is attached to the scanner just
      // created from that directory. An empty predefined config key is passed.
      if (!Oslib.XmlIsStatusSuccess(szXmlRet))
      {
        // The reply is logged here too, for the same reason as the earlier steps.
        Oslib.LogError("cfgmgrdata.CreateScannerConfig failed..." + szXmlRet, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 267);
        // Returns false if the config could not be created.
        return false;
      }

      // Close
      cfgmgrdata.Close();

      // Reaching here means open, scanner creation and config creation all reported success.
      return true;
    }

    // Delete a scanner
    public string DeleteScanner(in string a_szLookup)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>deletescanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "</args>";
      // Only the lookup is sent, so the target scanner is identified by it alone.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 306);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Delete a scanner config
    public string DeleteScannerConfig(in string a_szLookup, in string a_szConfigKey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>deletescannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigKey) + "</configkey>" +
                        "</args>";
      // The config is identified by both the scanner lookup and the config key.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 343);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    /// <summary>
    /// The key is inserted into the request without SafeString, unlike the arguments of the other
    /// actions.
    /// </summary>
    public string DrvletNeedsLexexe(in string a_szDrvletKey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>drvletneedslexexe</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr><key>" + a_szDrvletKey + "</key></args>";
      // Same ownership rule: the request buffer is freed once the native call returns.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 377);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Export a scanner
    public string ExportScanner(in string a_szLookup, in string a_szPath)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>exportscanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<path><![CDATA[" + Oslib.SafeString(in a_szPath) + "]]></path>" +
                        "</args>";
      // The path is placed inside CDATA so characters such as '&' and '<' in file paths are not
      // read as XML markup.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 414);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Retrieve the list of drvlets
    public List<string> PrivateGetDrvletsPrivate(in bool a_blUpdateDrvletsFile)
    {
      // Holds the reply text, which is parsed before the native buffer is released.
      string szXmlData;
      // Always assigned, so the caller receives a list and never null: it is empty when the status
      // is not success.
      List<string> colDrvlets;

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getdrvlets</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr><updatedrvletsfile>" + (a_blUpdateDrvletsFile ? "true" : "false") + "</updatedrvletsfile></args>";
      // The updatedrvletsfile flag is sent as literal "true" or "false" text.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      szXmlData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Parse the results and construct an array of the drvlets
      if (Oslib.XmlIsStatusSuccess(szXmlData) == false)
        colDrvlets = new List<string>();
      else
      {
        // Items are read from the "about" entries under "reportabout". Each one is wrapped again
        // below, which suggests XmlGetListItems yields the content inside each element.
        colDrvlets = Oslib.XmlGetListItems(szXmlData, "reportabout", "about");

        // Decorate results because the plugin expects about and report outputs to be of the same level
        for (int nIndex = 0; nIndex < colDrvlets.Count; nIndex++)
        {
          // For example, an item "<name>x</name>" becomes "<about>\n<name>x</name></about>".
          string szDrvlet = "<about>\n" + colDrvlets[nIndex] + "</about>";

          // The list is rewritten in place, so item order matches the order in the reply.
          colDrvlets[nIndex] = szDrvlet;
        }
      }

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 467);

      // Return whatever the actions are
      return colDrvlets;
    }

    // Retrieve the list of programs
    public List<string> PrivateGetProgramsPrivate()
    {
      // Holds the reply text, which is parsed before the native buffer is released.
      string szXmlData;
      // As with the drvlets list, this is empty rather than null when the status is not success.
      List<string> colPrograms;

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getprograms</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr></args>";
      // Only the handle is sent; the native side decides which programs are reported.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      szXmlData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Parse the results and construct an array of the programs
      if (Oslib.XmlIsStatusSuccess(szXmlData) == false)
        colPrograms = new List<string>();
      else
      {
        // Items are read from the "program" entries under "reportprograms" and rewrapped the same
        // way as the drvlet list.
        colPrograms = Oslib.XmlGetListItems(szXmlData, "reportprograms", "program");

        // Decorate results because the plugin expects about and report outputs to be of the same level
        for (int nIndex = 0; nIndex < colPrograms.Count; nIndex++)
        {
          // For example, "<key>a</key>" becomes "<program>\n<key>a</key></program>".
          string szProgram = "<program>\n" + colPrograms[nIndex] + "</program>";

          // Replaced in place, so the count and order match the parsed items.
          colPrograms[nIndex] = szProgram;
        }
      }

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 514);

      // Return whatever the actions are
      return colPrograms;
    }

    // Get scanner config as XML
    public string GetScannerConfig(in string a_szLookup = "", in string a_szModel = "", in string a_szConfigkeyProgram = "", in bool a_blIncludePrograms = false)
    {
      // This works on a copy so the caller's argument is left untouched when the extension is
      // rewritten.
      string szConfigkeyProgram = a_szConfigkeyProgram;

      // Users can configkey-using .dll, but CfgmgrData uses .exe
      if (!String.IsNullOrEmpty(szConfigkeyProgram) && szConfigkeyProgram.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
      {
        // EndsWith has already confirmed a trailing ".dll", so a '.' always exists and the index
        // is never -1.
        int nIndex = szConfigkeyProgram.LastIndexOf('.');
        // Only the last extension is swapped, case-insensitively: "Scan.v2.DLL" becomes
        // "Scan.v2.exe".
        szConfigkeyProgram = szConfigkeyProgram.Remove(nIndex) + ".exe";
      }

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getscannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkeyprogram><![CDATA[" + Oslib.SafeString(in szConfigkeyProgram) + "]]></configkeyprogram>" +
                        "<includeprograms>" + Oslib.BoolString(in a_blIncludePrograms) + "</includeprograms>" +
                        "</args>";
      // All four arguments have defaults, so calling with none sends empty lookup, model and
      // program, and includeprograms set to false.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 577);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    /// <summary>
    /// Unlike GetScannerConfig, includeprograms arrives here as text and is forwarded as given, not
    /// converted from a bool.
    /// </summary>
    public List<string> GetScannerConfigs(in string a_szLookup, in string a_szIncludeprograms)
    {
      // Holds the reply text, which is parsed before the native buffer is released.
      string szXmlData;
      // Empty rather than null on failure, as in the other list methods.
      List<string> colConfigs;

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getscannerconfigs</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<includeprograms>" + Oslib.SafeString(in a_szIncludeprograms) + "</includeprograms>" +
                        "</args>";
      // The request buffer is freed on both the failure path and the success path below.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      szXmlData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Parse the results and construct an array of the configs
      if (Oslib.XmlIsStatusSuccess(szXmlData) == false)
      {
        // This early return must release both buffers itself, because the shared cleanup at the
        // end is skipped.
        Oslib.FreeIntptr(ref intptrParams);
        // The reply buffer is freed here too, before returning the empty list.
        Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 629);
        // A failed status and a reply with no configs both give an empty list.
        return new List<string>();
      }

      // Each item is read from a "config" entry under "configs".
      colConfigs = Oslib.XmlGetListItems(szXmlData, "configs", "config");

      // Decorate results
      for (int nIndex = 0; nIndex < colConfigs.Count; nIndex++)
      {
        // The leading tabs and trailing newline indent each item two levels, so the items can be
        // joined straight into a larger XML document.
        string szConfig = "\t\t<config>\n" + colConfigs[nIndex] + "</config>\n";
        // Replaced in place, so the count and order match the parsed items.
        colConfigs[nIndex] = szConfig;
      }

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 629);

      // Return whatever the actions are
      return colConfigs;
    }

    // Get scanner config settings
    public string GetScannerConfigSettings(in string a_szLookup, in string a_szModel, in string a_szConfigkey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getscannerconfigsettings</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "</args>";
      // The settings are selected by lookup, model and config key together.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 669);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Get scanner application settings
    public string GetScannerConfigAppSettings(in string a_szLookup, in string a_szModel, in string a_szConfigkey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getscannerconfigappsettings</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "</args>";
      // The same three selectors are used as for the general settings, but a different action is
      // sent.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 709);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Get scanner driver ext settings
    public string GetScannerConfigDriverextSettings(in string a_szLookup, in string a_szModel, in string a_szConfigkey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getscannerconfigdriverextsettings</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "</args>";
      // The same selectors are used with the driver-extension action.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 749);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Get scanner identities
    public List<string> GetScannerIdentities(in string a_szLookup = "")
    {
      // Holds the reply text, which is parsed before the native buffer is released.
      string szXmlData;
      // It is empty rather than null on failure.
      List<string> colIdentities;

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>getscanneridentities</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + (!String.IsNullOrEmpty(a_szLookup) ? a_szLookup : "") + "</lookup>" +
                        "</args>";
      // A null or empty lookup sends an empty lookup element. The lookup is not passed through
      // SafeString.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      szXmlData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Parse the results and construct an array of the identities
      if (Oslib.XmlIsStatusSuccess(szXmlData) == false)
      {
        // This early return frees both buffers itself, because the shared cleanup below is
        // skipped.
        Oslib.FreeIntptr(ref intptrParams);
        // The reply buffer is freed here too, before returning.
        Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 798);
        // A failed status and a reply with no identities both give an empty list.
        return new List<string>();
      }

      // Each item is read from an "identity" entry under "scanners".
      colIdentities = Oslib.XmlGetListItems(szXmlData, "scanners", "identity");

      // Decorate results
      for (int nIndex = 0; nIndex < colIdentities.Count; nIndex++)
      {
        // Each item gets the same two-tab indent and trailing newline as the config items.
        string szIdentity = "\t\t<identity>\n" + colIdentities[nIndex] + "</identity>\n";
        // Replaced in place, so the count and order match the parsed items.
        colIdentities[nIndex] = szIdentity;
      }

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 798);

      // Return whatever the actions are
      return colIdentities;
    }

    // Import a scanner
    public string ImportScanner(in bool a_blMerge, in string a_szPath, in string a_szModel = "", in bool a_blComment = false)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>importscanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<merge>" + (a_blMerge ? "true" : "false") + "</merge>" +
                        "<path><![CDATA[" + Oslib.SafeString(in a_szPath) + "]]></path>" +
                        "<model>" + a_szModel + "</model>" +
                        "<comment>" + (a_blComment ? "true" : "false") + "</comment>" +
                        "</args>";
      // The model is inserted without SafeString. Merge and comment are sent as literal "true" or
      // "false".
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 841);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Load programs
    public string LoadPrograms()
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>loadprograms</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr></args>";
      // Only the handle is sent; this action takes no other arguments.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 870);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Load scanner
    public string LoadScanner(in string a_szModeldir)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>loadscanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<modeldir>" + Oslib.SafeString(in a_szModeldir) + "</modeldir>" +
                        "</args>";
      // The model directory is not placed in CDATA, unlike the path arguments.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 904);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Load scanners
    public string LoadScanners()
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>loadscanners</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr></args>";
      // Only the handle is sent.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 933);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Move a scanner config within a scanner
    public string MoveScannerConfig(in string a_szLookup, in string a_szCurrentIndex, in string a_szNewIndex, in string a_szDryRun = "")
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>movescannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<currentindex>" + Oslib.SafeString(in a_szCurrentIndex) + "</currentindex>" +
                        "<newindex>" + Oslib.SafeString(in a_szNewIndex) + "</newindex>" +
                        "<dryrun>" + Oslib.SafeString(in a_szDryRun) + "</dryrun>" +
                        "</args>";
      // Both indexes and the dry-run value are passed as text. Leaving dry-run at its default
      // sends an empty element.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 976);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Register a program
    public string RegisterProgram(in string a_szProgram, in string a_szDrivertype = "twain")
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>registerprogram</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<program><![CDATA[" + Oslib.SafeString(in a_szProgram) + "]]></program>" +
                        "<drivertype>" + a_szDrivertype + "</drivertype>" +
                        "</args>";
      // The driver type defaults to "twain" and is inserted without SafeString.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1013);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Run scanner config file
    public string RunScannerConfig(in string a_szLookup, in string a_szModel, in string a_szConfigkeyProgram, in bool a_blSimulation, in bool a_blAppsave, in bool a_blDevsave)
    {
      // This can be true even when the caller asked for a real run; see below.
      bool blSimulation;

      // Logic will simulate anyway if simmodel is set
      string szSimmodel = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.simmodel);

      // A non-empty simmodel setting forces simulation regardless of the argument, so a real run
      // happens only when the flag is false and simmodel is empty.
      blSimulation = (a_blSimulation || !String.IsNullOrEmpty(szSimmodel));

      // Turn the XML parameters into a pointer
      string szParams = "<args><action>runscannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<simulation>" + (blSimulation ? "true" : "false") + "</simulation>" +
                        "<appsave>" + (a_blAppsave ? "true" : "false") + "</appsave>" +
                        "<devsave>" + (a_blDevsave ? "true" : "false") + "</devsave>" +
                        "<configkeyprogram><![CDATA[" + Oslib.SafeString(in a_szConfigkeyProgram) + "]]></configkeyprogram>" +
                        "</args>";
      // Appsave and devsave are sent as literal "true" or "false".
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1068);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Save a scanner
    public string SaveScanner(in string a_szLookup, in string a_szScannertxtFilename = "", in string a_szConfigkey = "")
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>savescanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        (String.IsNullOrEmpty(a_szScannertxtFilename) ? "<scannertxt></scannertxt>" : "<scannertxt><![CDATA[" + Oslib.SafeString(in a_szScannertxtFilename) + "]]></scannertxt>") +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "</args>";
      // A null or empty filename sends an empty scannertxt element. Any other name is wrapped in
      // CDATA.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1108);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Save scanners
    public string SaveScanners()
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>savescanners</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr></args>";
      // Only the handle is sent; the action covers every scanner in the session.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1137);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Set scanner buttons
    public string SetScannerButtons(in string a_szLookup)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>setscannerbuttons</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "</args>";
      // Only the lookup is sent.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1171);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Set scanner config application settings
    public string SetScannerConfigAppSettings(in string a_szLookup, in string a_szModel, in string a_szConfigkey, in string a_szSettings)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>setscannerconfigappsettings</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "<settings>" + Oslib.SafeString(in a_szSettings) + "</settings>" +
                        "</args>";
      // The settings text is sent without CDATA.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1214);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Set scanner config driver ext settings
    public string SetScannerConfigDriverextSettings(in string a_szLookup, in string a_szModel, in string a_szConfigkey, in string a_szSettings)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>setscannerconfigdriverextsettings</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "<settings>" + Oslib.SafeString(in a_szSettings) + "</settings>" +
                        "</args>";
      // The settings text is sent without CDATA.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1257);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Set scanner config readonly
    public string SetScannerConfigReadonly(in string a_szLookup, in string a_szConfigkey, in bool a_blReadonly)
    {
      // If no lookup is supplied then ensure readonly is not enabled because
      // this function only operates on a scanner
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>setscannerconfigreadonly</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "<readonly>" + (String.IsNullOrEmpty(a_szLookup) ? "false" : Oslib.BoolString(in a_blReadonly)) + "</readonly>" +
                        "</args>";
      // With a null or empty lookup, readonly is always sent as "false", whatever the argument
      // says.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1297);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Set scanner readonly
    public string SetScannerReadonly(in string a_szLookup, in bool a_blReadonly)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>setscannerreadonly</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<readonly>" + Oslib.BoolString(in a_blReadonly) + "</readonly>" +
                        "</args>";
      // The readonly flag is converted with BoolString, as in the config variant.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1334);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Unregister a program
    public string UnregisterProgram(in string a_szProgramkey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>unregisterprogram</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<programkey><![CDATA[" + Oslib.SafeString(in a_szProgramkey) + "]]></programkey>" +
                        "</args>";
      // The program key is placed in CDATA, as the program path is when registering.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1368);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Update a scanner
    public string UpdateScanner(in string a_szLookup, in string a_szName)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>updatescanner</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<name><![CDATA[" + Oslib.SafeString(in a_szName) + "]]></name>" +
                        "</args>";
      // Only the name is changed; the scanner is located by its lookup.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1405);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Update a scanner configuration
    public string UpdateScannerConfig(in string a_szLookup, in string a_szModel, in string a_szConfigkey, in string a_szName, in string a_szGraphic, in bool a_blButton, in string a_szSettings, in string a_szApptype, in string a_szDrvletkeyPath, in string a_szArguments, in string a_szDrvletkeyDriverext)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>updatescannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "<name><![CDATA[" + Oslib.SafeString(in a_szName) + "]]></name>" +
                        "<graphic>" + Oslib.SafeString(in a_szGraphic) + "</graphic>" +
                        "<button>" + Oslib.BoolString(in a_blButton) + "</button>" +
                        "<settings>" + Oslib.SafeString(in a_szSettings) + "</settings>" +
                        "<apptype>" + Oslib.SafeString(in a_szApptype) + "</apptype>" +
                        "<drvletkeypath><![CDATA[" + Oslib.SafeString(in a_szDrvletkeyPath) + "]]></drvletkeypath>" +
                        "<arguments><![CDATA[" + Oslib.SafeString(in a_szArguments) + "]]></arguments>" +
                        "<drvletkeydriverext>" + Oslib.SafeString(in a_szDrvletkeyDriverext) + "</drvletkeydriverext>" +
                        "</args>";
      // The fields match CreateScannerConfig, plus a config key to select the config and without
      // the predefined config key.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1469);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Verify a drvlet
    public string VerifyDrvlet(in string a_szDrvlet)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>verifydrvlet</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<drvlet><![CDATA[" + Oslib.SafeString(in a_szDrvlet) + "]]></drvlet>" +
                        "</args>";
      // The drvlet value is wrapped in CDATA.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1501);

      // The reply XML is returned unchanged.
      return szRetData;
    }

    // Verify a scanner  configuration
    public string VerifyScannerConfig(in string a_szLookup, in string a_szModel, in string a_szConfigkey)
    {
      // Turn the XML parameters into a pointer
      string szParams = "<args><action>verifyscannerconfig</action><objectptr>" + m_intptrCfgmgrdata.ToString("X") + "</objectptr>" +
                        "<lookup>" + Oslib.SafeString(in a_szLookup) + "</lookup>" +
                        "<model>" + Oslib.SafeString(in a_szModel) + "</model>" +
                        "<configkey>" + Oslib.SafeString(in a_szConfigkey) + "</configkey>" +
                        "</args>";
      // The config is selected by lookup, model and config key.
      nint intptrParams = Oslib.GetIntPtrFromString(szParams);

      // Call our cfgmgrdata function
      nint intptrRetData = Oslib.GetOslib().m_delegatecfgmgrdata?.Invoke(intptrParams) ?? IntPtr.Zero;

      // Retrieve the returned data from the pointer
      string szRetData = Oslib.GetStringFromIntptr(ref intptrRetData);

      // Free up the params we sent
      Oslib.FreeIntptr(ref intptrParams);

      // OSLib function
      Oslib.MemFree(intptrRetData, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\CfgmgrData.cs", 1541);

      // The reply XML is returned unchanged.
      return szRetData;
    }
  }
}

/*
 * Launches an external drvlet configuration UI for either the app side or the ip (driverext) side
 * of a scanner config, shows it modally over the calling form, and hands the edited settings back
 * through a callback. Open builds a plugin-specific scanner config, then Launch starts the remote
 * drvlet, calls Uibegin and reads back the window handle it reports. Closed is the shared teardown
 * reached from Close, Dispose and ProcessEvents: it ends the modal wait, calls Uiend and Stop,
 * and, outside disposal, invokes the handler on the form's thread only when the status is "ok".
 */
using drvletcore;
using ixtadex.Resources;

namespace ixtadex
{
  public class Plugin : IDisposable
  {
    //encapsulates drvlet controls, allowing the drvlet to be launched

    public delegate void SettingsChangedHandler(
      CfgmgrDataDrvlet a_cfgmgrdatadrvlet, string a_szSettings);

    private bool m_blDisposed;
    /// <summary>
    /// Window handle parsed from the Uibegin report and passed to ModalShowDialog; it stays 0 if
    /// the report has no parsable value, and Closed resets it.
    /// </summary>
    private nint m_intptrPlugin = IntPtr.Zero;
    private FormCore? m_formcoreApp;
    private CfgmgrDataDrvlet? m_cfgmgrdatadrvlet;
    private SettingsChangedHandler? m_settingschangedhandler;
    private OslibRemotedrvlet? m_oslibremotedrvlet;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool a_blDisposing)
    {
      if (m_blDisposed)
      {
        return;
      }
      if (a_blDisposing)
      {
        // Passing true skips refocusing the form and the settings callback, since the owner is
        // tearing the object down.
        Closed(true);//disposing is called explicitly via owner
      }
      m_blDisposed = true;
    }

    public string Open(
      string a_szModelDir,
      bool a_blApp,
      CfgmgrDataDrvlet? a_cfgmgrdatadrvlet,
      CfgmgrDataConfig a_cfgmgrdataconfig,
      FormCore a_form,
      SettingsChangedHandler a_settingschangedhandler)
    {
      // Exe is required because it is the program Launch starts.
      if (a_cfgmgrdatadrvlet == null || string.IsNullOrEmpty(a_cfgmgrdatadrvlet.Exe))
      {
        Oslib.LogError("no drvletinfo given");
        return Oslib.XmlTaskGenerateReportStatus("fail");
      }

      // a_blApp picks which saved settings string goes both into the plugin config and to the
      // drvlet.
      string szSettings = a_blApp ? a_cfgmgrdataconfig.AppSettings : a_cfgmgrdataconfig.IpSettings;
      Cursor cursorOld = a_form.Cursor;
      a_form.Cursor = Cursors.WaitCursor;

      //create a config file new for the plugin (not what's on SCC)
      //need to modify the config file to use local scanner config
      var modelInfo = CfgmgrCore.ModelGet(a_szModelDir);
      if (modelInfo == null)
      {
        a_form.Cursor = cursorOld;
        Oslib.LogError("model info was not found");
        return Oslib.XmlTaskGenerateReportStatus("fail");
      }

      //set defaults
      Oslib.CfgDrvlet key = 
        Oslib.CfgDrvlet.ecfgdrvletdriverext | 
        Oslib.CfgDrvlet.ecfgdrvlettouch;

      Oslib.CfgSetDrvlet(key, a_szModelDir);

      // a_szModelDir is passed by ref, so Launch below receives whatever value this call leaves in
      // it; an empty config name is written as "blank".
      CfgmgrData.CreateScannerConfigForPlugin(
        ref a_szModelDir,
        modelInfo.ModelNumber,
        a_cfgmgrdataconfig.Name == "" ? "blank" : a_cfgmgrdataconfig.Name,
        a_cfgmgrdataconfig.Graphic,
        a_cfgmgrdataconfig.Button > 0,
        szSettings,
        a_cfgmgrdataconfig.AppConfigType.ToString().ToLowerInvariant(),
        a_cfgmgrdataconfig.AppKey,
        a_cfgmgrdataconfig.AppArgs,
        a_cfgmgrdataconfig.IpKey);

      //and launch the drvlet but don't wait for it to exit
      m_settingschangedhandler = a_settingschangedhandler;
      m_cfgmgrdatadrvlet = a_cfgmgrdatadrvlet;
      // An offline model passes its model number as the simulation model, while an online model
      // passes an empty string.
      string szXml = Launch(
        a_szModelDir,
        modelInfo.Online ? "" : modelInfo.ModelNumber,
        a_blApp,
        a_form.Handle,
        a_cfgmgrdatadrvlet.Exe,
        szSettings);

      // The handler and drvlet are cleared so a later Closed cannot fire a callback for a launch
      // that never showed, and KDS_SIMULATE is cleared just as Closed does.
      if (!Oslib.XmlIsStatusSuccess(szXml))
      {
        //drvlet control is not available
        a_form.Cursor = cursorOld;
        m_settingschangedhandler = null;
        m_cfgmgrdatadrvlet = null;
        Environment.SetEnvironmentVariable(
          "KDS_SIMULATE",
          null);
        Oslib.LogError("Unable to open settings");
        return szXml;
      }

      //wait for the control to complete the UiEnd call
      m_formcoreApp = a_form;

      //this will handle mouse clicks, too, forwarding them to the targetted window
      m_formcoreApp.ModalShowDialog(m_intptrPlugin, Strings.Title);

      // A success status only means the UI was shown; the edited settings arrive later through the
      // handler called from Closed.
      a_form.Cursor = cursorOld;
      return Oslib.XmlTaskGenerateReportStatus("success");
    }

    public void Close()
    {
      Closed(false);
    }

    private string Launch(
      string a_szModeldir,
      string a_szSimmodel,
      bool a_blApp,
      nint a_intptr,
      string a_szExe,
      string a_szSettings)
    {
      Oslib.LogDebug("launch drvlet (" + a_blApp + "): " + a_szExe);

      try
      {
        m_intptrPlugin = 0;

        //pass our dispatch hook
        if (m_oslibremotedrvlet == null)
        {
          m_oslibremotedrvlet = new();
        }

        // Yields "app-config" or "driverext-config".
        string szArgs = (a_blApp ? "app" : "driverext") + "-config";
        string szXml = m_oslibremotedrvlet.Start(
          ref a_szModeldir,
          ref a_szSimmodel,
          ref a_szExe,
          ref szArgs,
          ref a_szSettings,
          new OslibRemotedrvlet.DelegateProcessEvents(ProcessEvents));

        if (!Oslib.XmlIsStatusSuccess(szXml))
        {
          Oslib.LogError("unable to start drvlet: " + Oslib.XmlGetStatus(szXml));
          // Dropping the instance makes a later Closed skip Uiend and Stop.
          m_oslibremotedrvlet = null;
          return szXml;
        }

        szXml = m_oslibremotedrvlet.Uibegin(
          ref a_intptr,
          ref a_szSettings);

        if (!Oslib.XmlIsStatusSuccess(szXml))
        {
          Oslib.LogError("UiBegin failed: " + Oslib.XmlGetStatus(szXml));
          // The drvlet started but its UI did not, so it is stopped here rather than left for
          // Closed.
          m_oslibremotedrvlet.Stop();
          m_oslibremotedrvlet = null;
          return szXml;
        }

        // The handle sits under reportuibegin/intptr; if either element is missing or the text is
        // not an int, m_intptrPlugin keeps the 0 set above.
        szXml = Oslib.XmlGetContent(szXml, "reportuibegin");
        szXml = Oslib.XmlGetContent(szXml, "intptr");
        if (!string.IsNullOrEmpty(szXml) && int.TryParse(szXml, out int iIntptr))
        {
          m_intptrPlugin = iIntptr;
        }

        Oslib.LogDebug("plugin UI is being shown");
        return Oslib.XmlTaskGenerateReportStatus("success");
      }
      catch (Exception ex)
      {
        Oslib.LogError(
          "Unable to launch plugin <" + a_szExe + ">: " + ex.Message);
        m_oslibremotedrvlet = null;
        return Oslib.XmlTaskGenerateReportStatus("fail");
      }
    }

    private void Closed(bool a_blDisposing = false)
    {
      // Closed can run more than once, for example from an event and then from Dispose; nulling
      // m_oslibremotedrvlet below means Uiend and Stop run at most once per launch.
      m_intptrPlugin = 0;

      Oslib.LogDebug("close plugin");
      m_formcoreApp?.ModalClose();

      //stop the remote control and clean up
      string szStatus = "";
      string szSettings = "";
      if (m_oslibremotedrvlet != null)
      {
        m_oslibremotedrvlet.Uiend(
          out szStatus,
          out szSettings);

        m_oslibremotedrvlet.Stop();

        m_oslibremotedrvlet = null;
      }

      //get ui focus back on button we clicked to launch the plugin
      if (a_blDisposing == false && m_formcoreApp != null)
      {
        // Invoke runs these on the form's UI thread, because Closed can be reached from
        // ProcessEvents.
        m_formcoreApp.Invoke(new MethodInvoker(delegate
        {
          FormCenter.PutOnTop(m_formcoreApp);
        }));
        // Settings are reported only for an "ok" status from Uiend; any other status discards
        // szSettings.
        if (string.Equals(szStatus, "ok") &&
          m_settingschangedhandler != null &&
          m_cfgmgrdatadrvlet != null)
        {
          m_formcoreApp.Invoke(new MethodInvoker(delegate
          {
            m_settingschangedhandler.Invoke(m_cfgmgrdatadrvlet, szSettings);
          }));
        }
      }
      m_formcoreApp = null;
      m_settingschangedhandler = null;
      m_cfgmgrdatadrvlet = null;

      Environment.SetEnvironmentVariable(
        "KDS_SIMULATE",
        null);
    }

    //called on a timer async, because data comes in asynchronously
    private void ProcessEvents(List<string> a_lszEvents)
    {
      //https://stackoverflow.com/questions/32658639/how-to-write-to-textbox-from-wmcopydata-message-inside-wndproc

      foreach (string szOneEvent in a_lszEvents)
      {
        // Only uibutton and offline events close the plugin; other event names are ignored.
        switch (Oslib.XmlGetContent(szOneEvent, "event"))
        {
          case "uibutton":
            Oslib.LogDebug("got uibutton event: " +
              Oslib.XmlGetContent(szOneEvent, "value"));
            Closed();
            break;

          case "offline":
            Oslib.LogDebug("went offline");
            Closed();
            break;
        }
      }
    }
  }
}

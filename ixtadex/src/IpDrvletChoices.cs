using drvletcore;
using ixtadex.Resources;

namespace ixtadex
{
  /// <summary>
  /// Keeps two lists of image-processing drvlets. m_lchoiceAll holds every one, with the none
  /// choice first. m_lchoice holds the subset that suits the selected app; it is bound to the
  /// combobox and shares its Choice objects with m_lchoiceAll.
  /// </summary>
  public class IpDrvletChoices
  {
    private readonly List<Choice> m_lchoiceAll = [];
    private readonly List<Choice> m_lchoice = [];
    private CoreControlComboBox? m_corecontrolcombobox;
    private string m_szModelDir = "";

    /// <summary>
    /// Only builds the full list and always returns true. The combobox is not filled until
    /// AppChanged runs.
    /// </summary>
    public bool Fill(string a_szModelDir, CoreControlComboBox a_corecontrolcombobox)
    {
      Oslib.LogDebug("loading drvlet ip list");

      m_lchoiceAll.Clear();
      m_lchoice.Clear();
      m_corecontrolcombobox = a_corecontrolcombobox;
      m_szModelDir = a_szModelDir;

      //get a list of unfiltered entries only so the user can reselect what they had, in case a 
      //filtered combobox is missing that item
      m_lchoiceAll.Add(new Choice(new CfgmgrDataDrvlet(
        "",
        "",
        Strings.DrvletChoiceNone,
        true,
        false,
        false,
        false,
        false,
        false,
        false,
        "",
        null)));
      var lchoice = new List<Choice>();
      lchoice.Clear();
      // Only drvlets flagged Ip are offered here.
      foreach (CfgmgrDataDrvlet drvlet in CfgmgrCore.ScannerDrvlets(a_szModelDir))
      {
        if (drvlet.Ip)
        {
          lchoice.Add(new Choice(drvlet));
        }
      }
      // The none choice was added before this range, so sorting by name leaves it at index 0.
      m_lchoiceAll.AddRange(lchoice.OrderBy(i => i.Drvlet?.Name).ToList());

      Oslib.LogDebug("drvlet ip list loaded");

      return true;
    }

    /// <summary>
    /// Rebuilds the filtered list and its binding. It then selects, in order, the action's IP
    /// drvlet, the previously selected key, or the first entry.
    /// </summary>
    public void AppChanged(ActionInfo a_actioninfo, ref bool a_blLoading)
    {
      Oslib.LogDebug("updating drvlet ip list");

      //keep settings from previous filter
      foreach (var oldchoice in m_lchoice)
      {
        foreach (var allchoice in m_lchoiceAll)
        {
          // The first entry with a matching key wins.
          if (string.Equals(oldchoice.Key, allchoice.Key))
          {
            allchoice.Settings = oldchoice.Settings;
            break;
          }
        }
      }

      // Cleared before the guard below, so an early return leaves the list empty.
      m_lchoice.Clear();

      // Fill has not run, or there is no combobox to bind.
      if (string.IsNullOrEmpty(m_szModelDir) || m_corecontrolcombobox == null)
      {
        return;
      }

      //now we filter by the user-selected app
      var lszCompatible = About.GetCompatiblesDriverextKeys(
        a_actioninfo.AppSelectedKey, 
        null);

      foreach (Choice choice in m_lchoiceAll)
      {
        // The none choice appears here only if its empty key is listed as compatible.
        if (lszCompatible.Contains(choice.Key))
        {
          m_lchoice.Add(choice);
        }
      }

      if (m_lchoice.Count <= 0)
      {
        // if a user filter results in no drvlets at all available, then
        // just show the none choice
        m_lchoice.Add(m_lchoiceAll[0]);
      }

      //remember what we currently have, in case user is changing the app
      string? szCurDrvletKey = null;
      // Read before rebinding, because replacing the data source changes the selection.
      if (m_corecontrolcombobox.SelectedIndex >= 0 && 
        m_corecontrolcombobox.SelectedItem != null)
      {
        szCurDrvletKey = ((Choice)m_corecontrolcombobox.SelectedItem).Key;
        Oslib.LogDebug("currently selected drvlet ip: " + szCurDrvletKey);
      }

      //suppress modified event when SelectedIndex is changed but ui is not on this tab
      bool blLoading = a_blLoading;
      a_blLoading = true;

      //setting the data source in code (instead of by sheets properties) ensures the sorting stays intact
      m_corecontrolcombobox.Sorted = false;
      m_corecontrolcombobox.DisplayMember = "Name";
      m_corecontrolcombobox.ValueMember = "Key";
      // Clearing first makes the combobox rebind even though m_lchoice is the same list instance
      // as before.
      m_corecontrolcombobox.DataSource = null;
      m_corecontrolcombobox.DataSource = m_lchoice;

      a_blLoading = blLoading;
      Oslib.LogDebug("drvlet ip list updated");

      int iIndex = -1;

      //load chamber or app drvlet ip else fallback to current selected ip (if any) else choose first index
      if (a_actioninfo.IpSelectedDrvlet != null)
      {
        for (int i = 0; i < m_lchoice.Count; ++i)
        {
          if (string.Equals(m_lchoice[i].Key, a_actioninfo.IpSelectedDrvlet.Key))
          {
            iIndex = i;
            break;
          }
        }
      }
      if (iIndex == -1 && szCurDrvletKey != null)
      {
        for (int i = 0; i < m_lchoice.Count; ++i)
        {
          if (string.Equals(m_lchoice[i].Key, szCurDrvletKey))
          {
            iIndex = i;
            break;
          }
        }
      }
      // m_lchoice is never empty here, so iIndex ends at 0 or higher.
      if (iIndex == -1 && m_lchoice.Count > 0)
      {
        iIndex = 0;
      }

      Oslib.LogDebug("drvlet ip select index: " + iIndex);

      //this will cause the settings to be loaded, and the app to be selected
      //will use current "loading" state prior to change
      m_corecontrolcombobox.SelectedIndex = iIndex;
    }

    /// <summary>
    /// Returns true when the config was updated, and also when the state can't be checked. In that
    /// case the config is left untouched. Returns false only when the selected key already matches
    /// Config.IpKey.
    /// </summary>
    public bool GetIfSelectionDifferent(ref ActionInfo a_actioninfo)
    {
      if (m_corecontrolcombobox == null)
      {
        return true;
      }

      if (a_actioninfo.Config.IpConfigType != CfgmgrDataConfig.ConfigType.none && 
        a_actioninfo.Config.IpConfigType != CfgmgrDataConfig.ConfigType.drvlet)
      {
        Oslib.LogError("this is not a drvlet or none config: " + 
          a_actioninfo.Config.IpConfigType);
        return true;
      }

      if (m_corecontrolcombobox.SelectedIndex < 0 || 
        m_corecontrolcombobox.SelectedItem == null)
      {
        Oslib.LogError("nothing selected");
        return true;
      }

      Choice choice = (Choice)m_corecontrolcombobox.SelectedItem;

      if (choice.Key == a_actioninfo.Config.IpKey)
      {
        return false;
      }

      a_actioninfo.Config.IpKey = choice.Key;
      a_actioninfo.IpSelectedDrvlet = choice.Drvlet;
      a_actioninfo.Config.IpSettings = choice.Settings;//choice may be out of date, but Renderer will control
      // The empty key belongs to the none choice.
      if (string.Equals(choice.Key, ""))
      {
        a_actioninfo.Config.IpConfigType = CfgmgrDataConfig.ConfigType.none;
      }
      else
      {
        a_actioninfo.Config.IpConfigType = CfgmgrDataConfig.ConfigType.drvlet;
      }

      Oslib.LogDebug("drvlet ip changed to: " + (choice.Key ?? ""));
      return true;
    }

    /// <summary>
    /// Rebuilds the list, resolves an unset type, then applies the config's stored settings to its
    /// choice. Settings on every other choice are discarded.
    /// </summary>
    public void Set(ActionInfo a_actioninfo, ref bool a_blLoading)
    {
      CfgmgrDataConfig data = a_actioninfo.Config;

      //reset the combo box
      AppChanged(a_actioninfo, ref a_blLoading);

      // IpKey is not changed here. So when the first choice is a drvlet, the lookup below may miss
      // and fall back to index 0.
      if (data.IpConfigType == CfgmgrDataConfig.ConfigType.unset &&
        m_lchoice.Count > 0)
      {
        data.IpConfigType = CfgmgrDataConfig.ConfigType.none;
        if (!string.Equals(m_lchoice[0].Key, ""))
        {
          data.IpConfigType = CfgmgrDataConfig.ConfigType.drvlet;
        }
      }

      //clear all settings and set them from config data
      foreach (Choice choice in m_lchoiceAll)
      {
        choice.Settings = "";
      }
      foreach (Choice choice in m_lchoice)
      {
        choice.Settings = "";
      }

      // Any type other than drvlet or none, including unset with an empty list, is forced to none.
      if (data.IpConfigType != CfgmgrDataConfig.ConfigType.drvlet && 
        data.IpConfigType != CfgmgrDataConfig.ConfigType.none)
      {
        data.IpConfigType = CfgmgrDataConfig.ConfigType.none;
        if (m_corecontrolcombobox != null && m_corecontrolcombobox.Items.Count > 0)
        {
          Oslib.LogDebug("defaulting to none ip");
          m_corecontrolcombobox.SelectedIndex = 0;//None
        }
        else
        {
          //in headless mode, there are no combo boxes, but oddly no real reason
          //to have saved these options
          Oslib.LogDebug("no drvlet ip to default to");
        }
      }
      else
      {
        Oslib.LogDebug("setting drvlet ip to: " + (data.IpKey ?? ""));
        foreach (Choice choice in m_lchoice)
        {
          if (choice.Key != data.IpKey)
          {
            continue;
          }
          choice.Settings = data.IpSettings;
          if (m_corecontrolcombobox != null)
          {
            m_corecontrolcombobox.SelectedItem = choice;
          }
          Oslib.LogDebug("drvlet ip set");
          return;
        }
        Oslib.LogDebug("drvlet-ip not found, so clear selection");
        if (m_corecontrolcombobox != null)
        {
          // Going through -1 makes setting 0 a real change, even when 0 was already selected.
          m_corecontrolcombobox.SelectedIndex = -1;
          if (m_corecontrolcombobox.Items.Count > 0)
          {
            Oslib.LogInfo("invalid drvlet-ip, so pick first one. "
              + "NOTE: Cancel button will do nothing");
            m_corecontrolcombobox.SelectedIndex = 0;//None
          }
        }
      }
    }

    /// <summary>
    /// Only searches drvlets shown for the current app. Returns false if the key is filtered out.
    /// </summary>
    public bool UpdateSettings(string a_szKey, string a_szSettings)
    {
      Oslib.LogDebug("update settings for drvlet ip: " + (a_szKey ?? ""));

      foreach (Choice choice in m_lchoice)
      {
        if (string.Equals(choice.Key, a_szKey))
        {
          choice.Settings = a_szSettings;
          Oslib.LogDebug("drvlet ip set");
          return true;
        }
      }
      Oslib.LogError("programmer error - drvlet ip not found so settings not retained");
      return false;
    }
  }
}

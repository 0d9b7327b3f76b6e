using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static drvletcore.CfgmgrDataConfig;
using static ixtadex.Resources.Strings;

namespace ixtadex
{
  //============================================================================
  // Ip drvlet Choices
  //============================================================================
  public class IpDrvletChoices
  {
    //==========================================================================
    // const and static variables
    //==========================================================================
    private readonly List<Choice> m_lchoiceAll = new();           // choices for all scans
    private readonly List<Choice> m_lchoice = new();              // choices for the current app
    private string m_szModelDir = "";
    private drvletcore.CoreControlComboBox? m_corecontrolcombobox;

    //##########################################################################
    // public methods accessed from outside of this class
    //##########################################################################

    //==========================================================================
    // Fill
    //==========================================================================
    public bool Fill(string a_szModelDir, drvletcore.CoreControlComboBox a_corecontrolcombobox)
    {
      List<Choice> lremotedrvlet = new();
      drvletcore.Oslib.LogDebug("loading drvlet ip list");

      // Both lists are rebuilt from scratch, so any settings held on previous choices are
      // discarded.
      m_lchoiceAll.Clear();
      m_lchoice.Clear();

      m_corecontrolcombobox = a_corecontrolcombobox;
      m_szModelDir = a_szModelDir;

      //------------------------------------------------------------------------
      // a default entry for no drvlet at all
      //------------------------------------------------------------------------
      m_lchoiceAll.Add(new Choice(new drvletcore.CfgmgrDataDrvlet(
        "",                                     // guid
        "",                                     // key
        DrvletChoiceNone,                       // name
        true,                                   // ip
        false,                                  // rasteriptobuf
        false,                                  // i2c
        false,                                  // m0
        false,                                  // m4
        false,                                  // volteraip
        false,                                  // rohm_amg_ip
        "",                                     // settings
        null
      )));

      //------------------------------------------------------------------------
      // put all drvlets that are ips together
      //------------------------------------------------------------------------
      lremotedrvlet.Clear();

      // Only drvlets flagged as image processing are offered; the rest of the model's drvlets are
      // skipped.
      foreach (drvletcore.CfgmgrDataDrvlet dataDrvlet in CfgmgrCore.ScannerDrvlets(a_szModelDir))
        if (dataDrvlet.Ip)
          lremotedrvlet.Add(new Choice(dataDrvlet));

      //------------------------------------------------------------------------
      // ordered by name
      //------------------------------------------------------------------------
      m_lchoiceAll.AddRange(lremotedrvlet.OrderBy(i => i.Drvlet?.Name).ToList());

      drvletcore.Oslib.LogDebug("drvlet ip list loaded");
      return true;
    }


    //==========================================================================
    // AppChanged
    //==========================================================================
    public void AppChanged(ActionInfo a_actioninfo, ref bool a_blLoading)
    {
      string? szkey;

      drvletcore.Oslib.LogDebug("updating drvlet ip list");

      //------------------------------------------------------------------------
      // save old settings (among all)
      //------------------------------------------------------------------------
      foreach (Choice i in m_lchoice)
        foreach (Choice j in m_lchoiceAll)
          if (string.Equals(i.Key, j.Key))
          {
            // Settings live on the Choice objects, which are shared between both lists, so this
            // carries edits made under the previous app back to the master entry before the app
            // list is rebuilt.
            j.Settings = i.Settings;
            break;
          }

      //------------------------------------------------------------------------
      // for the app
      //------------------------------------------------------------------------
      m_lchoice.Clear();
      // Without a prior Fill there is no model or combo box; the app list is left empty and the
      // combo box untouched.
      if (string.IsNullOrEmpty(m_szModelDir) || m_corecontrolcombobox == null)
        return;

      // get list of driverextkeys that are compatible with the app
      List<string> lcompatibledriverextkey = drvletcore.About.GetCompatiblesDriverextKeys(a_actioninfo.AppSelectedKey, null);

      // If an entry is compatible add it to the list.
      foreach (Choice i in m_lchoiceAll)
        if (lcompatibledriverextkey.Contains(i.Key))
          m_lchoice.Add(i);

      // if the app did not have a remotedrvlet then add the none drvlet
      if (m_lchoice.Count <= 0)
        m_lchoice.Add(m_lchoiceAll[0]);

      // remember the current selected
      szkey = null;
      // The key is captured before rebinding, because setting DataSource resets the selection.
      if (m_corecontrolcombobox.SelectedIndex >= 0 && m_corecontrolcombobox.SelectedItem != null)
      {
        szkey = ((Choice)m_corecontrolcombobox.SelectedItem).Key;
        drvletcore.Oslib.LogDebug("currently selected drvlet ip: " + szkey);
      }

      //------------------------------------------------------------------------
      // If we are loading then use the previous indirectly vs directly.
      // If we are not loading  then use the currently different indirectly vs directly.
      //------------------------------------------------------------------------
      bool blloadingorig = a_blLoading;
      // Rebinding raises selection events, so the caller's loading flag is forced true while the
      // list is replaced and restored afterwards, letting handlers ignore those changes.
      a_blLoading = true;

      m_corecontrolcombobox.Sorted = false;
      m_corecontrolcombobox.DisplayMember = "Name";
      m_corecontrolcombobox.ValueMember = "Key";
      m_corecontrolcombobox.DataSource = null;
      // DataSource is cleared first so the combo box rebinds to the same list object after it was
      // refilled; assigning the same reference again would not refresh the items.
      m_corecontrolcombobox.DataSource = m_lchoice;

      // Restore one of the original options
      a_blLoading = blloadingorig;

      drvletcore.Oslib.LogDebug("drvlet ip list updated");

      //------------------------------------------------------------------------
      // want the one of:
      //  config, current, first
      //------------------------------------------------------------------------
      // choose on specified config
      int i_selectindex = -1;
      // Selection priority: the drvlet named by the action, then the one selected before the
      // rebind, then the first entry; -1 remains only when the list is empty.
      if (a_actioninfo.IpSelectedDrvlet != null)
        for (int i = 0; i < m_lchoice.Count; i++)
          if (string.Equals(m_lchoice[i].Key, a_actioninfo.IpSelectedDrvlet.Key))
          {
            i_selectindex = i;
            break;
          }

      // choose the currently selected
      if (i_selectindex == -1 && szkey != null)
        for (int i = 0; i < m_lchoice.Count; i++)
          if (string.Equals(m_lchoice[i].Key, szkey))
          {
            i_selectindex = i;
            break;
          }

      // choose the first one
      if (i_selectindex == -1 && m_lchoice.Count > 0)
        i_selectindex = 0;

      drvletcore.Oslib.LogDebug("drvlet ip select index: " + i_selectindex.ToString());
      m_corecontrolcombobox.SelectedIndex = i_selectindex;
    }

    //==========================================================================
    // GetIfSelectionDifferent
    //==========================================================================
    public bool GetIfSelectionDifferent(ref ActionInfo a_actioninfo)
    {
      if (m_corecontrolcombobox == null)
        return true;

      // Only None or Drvlet configs are handled; any other type is reported as different without
      // being changed.
      if ((a_actioninfo.Config.IpConfigType != ConfigType.None) &&
           a_actioninfo.Config.IpConfigType != ConfigType.Drvlet)
      {
        drvletcore.Oslib.LogError("this is not a drvlet or none config: " + a_actioninfo.Config.IpConfigType);
        return true;
      }

      // Nothing selected is also reported as different, but the config is left as it was.
      if (m_corecontrolcombobox.SelectedIndex < 0 || m_corecontrolcombobox.SelectedItem == null)
      {
        drvletcore.Oslib.LogError("nothing selected");
        return true;
      }

      Choice i_choice = (Choice)m_corecontrolcombobox.SelectedItem;
      // Returning false means the combo box matches the config, so nothing is written.
      if (i_choice.Key == a_actioninfo.Config.IpKey)
        return false;                           // Different than the config is false,  so return false

      // record it
      a_actioninfo.Config.IpKey = i_choice.Key;
      a_actioninfo.IpSelectedDrvlet = i_choice.Drvlet;
      a_actioninfo.Config.IpSettings = i_choice.Settings;

      // if there is no drvlet then revert back to drvlet none
      if (string.Equals(i_choice.Key, ""))
        a_actioninfo.Config.IpConfigType = ConfigType.None;
      else
        a_actioninfo.Config.IpConfigType = ConfigType.Drvlet;

      drvletcore.Oslib.LogDebug("drvlet ip changed to: " + i_choice.Key);
      return true;  // Different than the config, so return true
    }


    //==========================================================================
    // Set
    //==========================================================================
    public void Set(ActionInfo a_actioninfo, ref bool a_blLoading)
    {
      drvletcore.CfgmgrDataConfig dataConfig = a_actioninfo.Config;

      //------------------------------------------------------------------------
      // Define the choices given the app
      //------------------------------------------------------------------------
      AppChanged(a_actioninfo, ref a_blLoading);

      // If the configtype is not configured then set default for all the drvlets
      if (dataConfig.IpConfigType == ConfigType.Undefined && m_lchoice.Count > 0)
      {
        // An unconfigured config takes the type of the first app choice: None when that is the
        // "none" entry, otherwise Drvlet.
        dataConfig.IpConfigType = m_lchoice[0].Key == "" ? ConfigType.None : ConfigType.Drvlet;
      }

      // clear all the settings
      foreach (Choice i in m_lchoiceAll)
        i.Settings = "";
      // Both lists share the same Choice objects, so this second loop only repeats the reset;
      // every entry starts blank and only the configured plug-in gets settings back below.
      foreach (Choice i in m_lchoice)
        i.Settings = "";

      switch (dataConfig.IpConfigType)
      {
        case ConfigType.Drvlet:                 // load the drvlet config
          drvletcore.Oslib.LogDebug("setting drvlet ip to: " + dataConfig.IpKey);

          foreach (Choice i in m_lchoice)
            if (string.Equals(i.Key, dataConfig.IpKey))
            {
              // Only the plug-in named in the config gets the stored settings; all others remain
              // blank.
              i.Settings = dataConfig.IpSettings;

              if (m_corecontrolcombobox != null)
                m_corecontrolcombobox.SelectedItem = i;

              drvletcore.Oslib.LogDebug("drvlet ip set");
              return;
            }

          drvletcore.Oslib.LogDebug("drvlet-ip not found, so clear selection");
          if (m_corecontrolcombobox != null)
          {
            // Setting -1 first makes the later move to index 0 a real selection change, so change
            // handlers run.
            m_corecontrolcombobox.SelectedIndex = -1;
            // With an unknown key the first item is picked, but the config is not rewritten here;
            // the choice is written only when GetIfSelectionDifferent is called later.
            if (m_corecontrolcombobox.Items.Count > 0)
            {
              drvletcore.Oslib.LogInfo("invalid drvlet-ip, so pick first one. NOTE: Cancel button will do nothing");
              m_corecontrolcombobox.SelectedIndex = 0;
            }
          }

          break;

        case ConfigType.None:                   // pick the first one (which is the drvlet none)
        default:
          // Any type other than Drvlet, including unexpected ones, is stored as None and the first
          // entry is selected.
          dataConfig.IpConfigType = ConfigType.None;
          if (m_corecontrolcombobox != null && m_corecontrolcombobox.Items.Count > 0)
          {
            drvletcore.Oslib.LogDebug("defaulting to none ip");
            m_corecontrolcombobox.SelectedIndex = 0;
          }
          else
          {
            drvletcore.Oslib.LogDebug("no drvlet ip to default to");
          }
          break;
      }
    }

    //==========================================================================
    // UpdateSettings
    //==========================================================================
    public bool UpdateSettings(string a_szKey, string a_szSettings)
    {
      drvletcore.Oslib.LogDebug("update settings for drvlet ip: " + a_szKey);

      // Only choices valid for the current app are searched; a key missing from that list is
      // dropped and reported with false.
      foreach (Choice i in m_lchoice)
        if (string.Equals(i.Key, a_szKey))
        {
          i.Settings = a_szSettings;
          drvletcore.Oslib.LogDebug("drvlet ip set");
          return true;
        }

      drvletcore.Oslib.LogError("programmer error - drvlet ip not found so settings not retained");
      return false;
    }
  }
}

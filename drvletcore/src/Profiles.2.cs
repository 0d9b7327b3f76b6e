/*
 * Fetches the driver's profile list through an XML task and keeps the selected profile id in a
 * string setting. It can also mirror the list into a combo box. Load sends the stored id to the
 * driver, then Sync fetches the list again, reorders it by a per-user order file, refills the
 * combo box and selects the item matching the setting. A user's pick in the combo box goes through
 * the selection handler, which sets the profile in the driver and then calls the change callback.
 * Load and Cancel clear that callback for their duration so their own selection changes do not
 * notify, and GetCurrentProfile uses a temporary instance to read the driver's current profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

//===========================================================================
// CUSTOM

namespace drvletcore
{
  public class Profiles
  {
    /// <summary>
    /// Takes no arguments, so a receiver reads the new choice from the profile id setting.
    /// </summary>
    public delegate void DelegateProfileChanged();

    /// <summary>
    /// Filled by the private Load, emptied by Unload, and replaced by a reordered list when an
    /// order file exists.
    /// </summary>
    private List<Profile> ProfileList { get; set; } = new List<Profile>();

    private readonly Driverext m_driverext;
    /// <summary>
    /// Holds the selected profile id; Sync, Set and the selection handler write its Value, and
    /// Cancel uses Changed and Revert.
    /// </summary>
    private readonly SettingTypeString m_settingtypestringProfileId;
    private readonly CoreControlComboBox m_corecontrolcomboboxProfiles;
    private DelegateProfileChanged m_delegateprofilechanged;


    /// <summary>
    /// The combo box and callback are optional; without a combo box, Sync calls the callback itself
    /// because no selection event will fire.
    /// </summary>
    public Profiles(Driverext                 a_driverext,
                    SettingTypeString         a_settingtypestringProfileId,
                    CoreControlComboBox       a_comboboxProfiles           = null,
                    DelegateProfileChanged    a_delegateprofilechanged     = null)
    {
      m_driverext                    = a_driverext;
      m_settingtypestringProfileId   = a_settingtypestringProfileId;
      m_corecontrolcomboboxProfiles  = a_comboboxProfiles;
      m_delegateprofilechanged       = a_delegateprofilechanged;

      if (m_corecontrolcomboboxProfiles != null)
      {
        m_corecontrolcomboboxProfiles.SelectedIndexChanged += ComboboxProfiles_SelectedIndexChanged;
      }
    }

    //-----------------------------------------------------------------------
    // GENERAL

    public void Load()
    {
      // Set runs first and sends the stored id to the driver; Sync(true) then takes whatever the
      // driver reports as selected. If Set fails, the setting becomes empty and the driver's own
      // choice is used.
      DelegateProfileChanged delegateprofilechanged = m_delegateprofilechanged;
      m_delegateprofilechanged = null;

      Set(m_settingtypestringProfileId.Value);
      Sync(true);

      m_delegateprofilechanged = delegateprofilechanged;
    }

    public void Sync
    (
      bool    a_blUseDriverProfile
                               = false
    )
    {
      // The wait cursor covers the driver query and is turned off on both exit paths below.
      Form formOwner = null;
      if (m_corecontrolcomboboxProfiles != null)
      {
        formOwner = m_corecontrolcomboboxProfiles.FindForm();
        if (formOwner != null)
        {
          formOwner.UseWaitCursor = true;
        }
        m_corecontrolcomboboxProfiles.Items.Clear();
      }

      // The private Load returns the id to select, or an empty string when nothing could be
      // listed.
      m_settingtypestringProfileId.Value = Load(a_blUseDriverProfile);

      Oslib.LogDebug("selected driver profile " + m_settingtypestringProfileId.Value);
      if (ProfileList.Count <= 0)
      {
        Oslib.LogDebug("no profiles");
      }

      if (m_corecontrolcomboboxProfiles == null)
      {
        m_delegateprofilechanged?.Invoke();
        if (formOwner != null)
        {
          formOwner.UseWaitCursor = false;
        }
        return;
      }

      // Each item is an anonymous object, so the code below reads its Value through dynamic and
      // casts it back to Profile.
      m_corecontrolcomboboxProfiles.DisplayMember = "Text";
      m_corecontrolcomboboxProfiles.ValueMember   = "Value";
      foreach (Profile profile in ProfileList)
      {
        m_corecontrolcomboboxProfiles.Items.Add(new { Text=profile.Text,
                                                      Value = profile
                                                    });
      }

      // Defaults to the first item, or -1 when empty, and is then replaced by the index whose Id
      // matches the setting; items A,B,C with setting "B" give 1, and setting "Z" leaves 0.
      int iSelectedProfileIndex = m_corecontrolcomboboxProfiles.Items.Count > 0 ? 0 : -1;
      if (!string.IsNullOrEmpty(m_settingtypestringProfileId.Value))
      {
        for (int i = 0;
             i < m_corecontrolcomboboxProfiles.Items.Count;
             i++)
        {
          object objValue = ((dynamic)m_corecontrolcomboboxProfiles.Items[i])?.Value;
          if (objValue != null && ((Profile)objValue).Id == m_settingtypestringProfileId.Value)
          {
            iSelectedProfileIndex = i;
            break;
          }
        }
      }

      if (formOwner != null)
      {
        formOwner.UseWaitCursor = false;
      }

      Oslib.LogDebug("selected profile index " + iSelectedProfileIndex);
      // Items were cleared above, so a non-negative index is a change and raises
      // SelectedIndexChanged; the handler then sets the profile in the driver and calls the
      // callback.
      m_corecontrolcomboboxProfiles.SelectedIndex = iSelectedProfileIndex;
    }

    public void Cancel()
    {
      // The callback is held back, so reselecting the reverted item below does not notify; it is
      // restored afterwards.
      DelegateProfileChanged delegateprofilechanged = m_delegateprofilechanged;
      m_delegateprofilechanged = null;

      // Read before Revert because this flag decides whether the combo box must follow the
      // reverted value.
      bool blIsChanged = m_settingtypestringProfileId.Changed;
      m_settingtypestringProfileId.Revert();

      if (blIsChanged &&
          m_corecontrolcomboboxProfiles != null)
      {
        Oslib.LogDebug("revert profile back to: " + m_settingtypestringProfileId.Value);

        // Matching by Id re-enters the selection handler, which sets the reverted profile in the
        // driver. If no item matches, the current selection stays.
        for (int i = 0; i < m_corecontrolcomboboxProfiles.Items.Count; i++)
        {
          object objValue = ((dynamic)m_corecontrolcomboboxProfiles.Items[i])?.Value;
          if (objValue != null && ((Profile)objValue).Id == m_settingtypestringProfileId.Value)
          {
            m_corecontrolcomboboxProfiles.SelectedIndex = i;
            break;
          }
        }
      }
      m_delegateprofilechanged = delegateprofilechanged;
    }

    public static Profile GetCurrentProfile(Driverext a_driverext)
    {
      // A fresh setting with an empty value means the driver's own selection decides which profile
      // is returned.
      SettingTypeString settingtypestring = new SettingTypeString("profileid", "", false, true);
      Profiles profiles = new Profiles(a_driverext, settingtypestring);
      string szProfileId = profiles.Load(a_blUseDriverProfile : true);
      if (string.IsNullOrEmpty(szProfileId))
      {
        return null;
      }

      foreach (Profile profile in profiles.ProfileList)
      {
        if (profile.Id == szProfileId)
        {
          Oslib.LogDebug("driver profile is: " + szProfileId);
          return profile;
        }
      }

      Oslib.LogError("did not find selected profile: " + szProfileId);
      return null;
    }

    //-----------------------------------------------------------------------
    // INTERNAL

    ~Profiles()
    {
      // Only empties the list; no driver call is made here.
      Unload();
    }

    /// <summary>
    /// Rebuilds ProfileList from the driver's profilelist reply and returns the id to select. It
    /// returns an empty string when there is no driver, the status is not success, or the reply has
    /// no profile items.
    /// </summary>
    private string Load
    (
      bool    a_blUseDriverProfile
    )
    {
      Unload();

      if (m_driverext == null)
      {
        Oslib.LogError("profiles: not initialized");
        return "";
      }

      Oslib.LogDebug("profiles: load");

      string szSubtask = "profilelist";
      string szXml     = AppDriverInterface.TaskGetId(szSubtask);
      string szResult  = m_driverext.DriverEntry(szXml);
      if (!Oslib.XmlIsStatusSuccess(szResult))
      {
        Oslib.LogError("Unable to get profiles: " + Oslib.XmlGetStatus(szResult));
        return "";
      }

      string szXpath  = "reportprofilelist";
      string szXtag   = "profileitem";
      var    listXml  = Oslib.XmlGetListItems(szResult, szXpath, szXtag);
      if (listXml.Count < 1)
      {
        Oslib.LogError("no profile info");
        return "";
      }

      // Two candidates: the profile whose Id equals the setting, and the last profile the driver
      // marks current or modified.
      string szProfileSelectedDriver = "";
      string szProfileSelectedModified = "";
      foreach (string szProfile in listXml)
      {
        Profile profile = new Profile(szProfile);
        ProfileList.Add(profile);

        if (profile.Id == m_settingtypestringProfileId.Value)
        {
          szProfileSelectedDriver = profile.Id;
        }

        if (profile.IsSelected)
        {
          szProfileSelectedModified = profile.Id;
        }
      }

      // Example: setting "B" and driver marking "C". With a_blUseDriverProfile false the result is
      // "B", with true it is "C". A setting "Z" that is not in the list also falls back to "C".
      if (a_blUseDriverProfile)
      {
        szProfileSelectedDriver = szProfileSelectedModified;
      }

      if (string.IsNullOrEmpty(szProfileSelectedDriver))
      {
        szProfileSelectedDriver = szProfileSelectedModified;
      }

      // The order file is ui/profileorder.xml under the writable per-user profiles folder.
      Oslib.OsCfgPath os_cfgpath_PROFILE_ORDER_FILENAME = Oslib.OsCfgPath.OS_PATH_WRITEABLE_FOLDER_MODELDIR_PROFILES_USER;
      string szProfilesFilenameProfileOrder = Oslib.CfgGetPath(os_cfgpath_PROFILE_ORDER_FILENAME);

      szProfilesFilenameProfileOrder = OslibFile.PathAppend(szProfilesFilenameProfileOrder, "ui");
      szProfilesFilenameProfileOrder = OslibFile.PathAppend(szProfilesFilenameProfileOrder, "profileorder.xml");

      string szProfilesOrder         = null;
      if (OslibFile.Exists(szProfilesFilenameProfileOrder))
      {
        szProfilesOrder = OslibFile.Read(szProfilesFilenameProfileOrder);
      }

      if (!string.IsNullOrEmpty(szProfilesOrder))
      {
        szXpath             = "profileorder";
        szXtag              = "id";
        List<string>   listXmlProfilesOrder = Oslib.XmlGetListItems(szProfilesOrder, szXpath, szXtag);
        List<Profile>  listProfilesOrder    = new List<Profile>();

        // Ids from the file are matched against UiId, not Id. Matches move to the new list in file
        // order and unknown ids are skipped. Example: UiIds a,b,c with file order c,x,a give
        // C,A,B. The break right after Remove ends the inner loop before the modified list is
        // enumerated again.
        foreach (string szProfileIdUi in listXmlProfilesOrder)
        {
          foreach (Profile profile in ProfileList)
          {
            if (profile.UiId == szProfileIdUi)
            {
              listProfilesOrder.Add(profile);
              ProfileList.Remove(profile);
              break;
            }
          }
        }

        // Profiles not named in the file keep their driver order after the ordered ones.
        listProfilesOrder.AddRange(ProfileList);
        ProfileList = listProfilesOrder;
      }

      Oslib.LogDebug("selected profile " + szProfileSelectedDriver);
      return szProfileSelectedDriver;
    }

    private void Unload()
    {
      Oslib.LogDebug("profiles: unload");

      ProfileList.Clear();
    }

    /// <summary>
    /// Sends the id to the driver. On a missing driver, an empty id or a failed status, it clears
    /// the setting and returns false. On success it stores the id and returns true.
    /// </summary>
    private bool Set
    (
      string    a_szProfileId
    )
    {
      if (m_driverext == null)
      {
        Oslib.LogError("profiles: not initialized");
        m_settingtypestringProfileId.Value = "";
        return false;
      }

      if (string.IsNullOrEmpty(a_szProfileId)) // can be null
      {
        Oslib.LogDebug("profiles: nothing to select");
        m_settingtypestringProfileId.Value = "";
        return false;
      }

      string szProfileId = a_szProfileId;
      Oslib.LogDebug(string.Format("profiles: set '{0}'", szProfileId));

      string szSubtask = AppDriverInterface.TaskSetProfile(szProfileId);
      string szResult  = m_driverext.DriverEntry(szSubtask);
      if (!Oslib.XmlIsStatusSuccess(szResult))
      {
        Oslib.LogError("unable to set the profile: " + szProfileId);
        m_settingtypestringProfileId.Value = "";
        return false;
      }

      // Updates local states so IsSelected matches the new choice without asking the driver for
      // the list again.
      foreach (Profile profile in ProfileList)
      {
        profile.UpdateStateSelected(a_szProfileId == profile.Id);
      }

      m_settingtypestringProfileId.Value = a_szProfileId;
      return true;
    }

    /// <summary>
    /// Reacts to combo box selection changes from the user, from Sync and from Cancel; the last two
    /// run while the callback is held back.
    /// </summary>
    private void ComboboxProfiles_SelectedIndexChanged(object sender, EventArgs e)
    {
      Profile profile = null;

      if (m_corecontrolcomboboxProfiles == null)
      {
        Oslib.LogDebug("not mapped to a control");
        return;
      }

      if (m_corecontrolcomboboxProfiles.SelectedItem != null)
      {
        profile = (Profile)((dynamic)m_corecontrolcomboboxProfiles.SelectedItem).Value;
        Oslib.LogDebug("profile selected: " + profile.Id);

        // With no driver the chosen profile is accepted as is; a driver refusal turns it into no
        // selection.
        if (m_driverext != null && !Set(profile.Id))
        {
          profile = null;
        }
      }

      if (profile != null)
      {
        m_settingtypestringProfileId.Value = profile.Id;
      }
      else
      {
        m_settingtypestringProfileId.Value = "";
        // Clearing SelectedItem re-enters this handler with no selection, which again clears the
        // setting and calls the callback.
        if (m_corecontrolcomboboxProfiles.SelectedItem != null)
        {
          Oslib.LogDebug("profile selected: clear selection, couldn't set profile");
          m_corecontrolcomboboxProfiles.SelectedItem = null;
        }
      }

      m_delegateprofilechanged?.Invoke();
    }

    /// <summary>
    /// One entry of the driver's list, built from a single profileitem XML fragment.
    /// </summary>
    public class Profile
    {
      public string Text { get; set; } = "";
      public string Id   { get; set; } = "";

      public string UiId { get; set; } = "";

      private ProfileState m_state;

      /// <summary>
      /// Reads the value, text, profileid and profilestate elements; any state text other than
      /// current or modified counts as Normal.
      /// </summary>
      public Profile(string a_szProfileitemXml)
      {
        string szText;
        szText = Oslib.XmlGetContent(a_szProfileitemXml,
                                           "value"
                                          ,""
                                          ,true
                                          ,""
                                  );
        Id = szText;
        
        szText = Oslib.XmlGetContent(a_szProfileitemXml,
                                           "text"
                                          ,""
                                          ,true
                                          ,""
                                  );
        Text = szText;

        szText = Oslib.XmlGetContent(a_szProfileitemXml,
                                           "profileid"
                                          ,""
                                          ,true
                                          ,""
                                  );
        UiId = szText;                                  

        szText = Oslib.XmlGetContent(a_szProfileitemXml,
                                           "profilestate"
                                          ,""
                                          ,true
                                          ,""
                                  );
        switch (szText)
        {
          case "normal"   : m_state = ProfileState.Normal;    break;
          case "current"  : m_state = ProfileState.Current;   break;
          case "modified" : m_state = ProfileState.Modified;  break;
          default         : m_state = ProfileState.Normal;    break;
        }
      }

      public override string ToString()
      {
        return Text;
      }

      /// <summary>
      /// Null-safe: two nulls are equal, one null is not, and otherwise equality is decided by Id.
      /// </summary>
      public static bool operator == (Profile a_profile1, Profile a_profile2)
      {
        // if a_profile1 is null..,
        if (((object)a_profile1) == null)
        {
          return ((object)a_profile2) == null;
        }

        // return true/false not the test result https://msdn.microsoft.com/en-us/library/53k8ybth.aspx
        return a_profile1.Equals(a_profile2);
      }
      /// <summary>
      /// Mirrors the == operator, with the result negated.
      /// </summary>
      public static bool operator != (Profile a_profile1, Profile a_profile2)
      {
        // if a_profile1 is null..,
        if (((object)a_profile1) == null)
        {
          return ((object)a_profile2) != null;
        }

        // return true/false not the test result https://msdn.microsoft.com/en-us/library/53k8ybth.aspx
        return !(a_profile1.Equals(a_profile2));
      }
      /// <summary>
      /// Profiles count as equal when their Id strings match, even if Text or state differ.
      /// </summary>
      public override bool Equals(object obj)
      {
        // remove warning: 'Profiles.Profile' defines operator == or operator != but does not override Object.Equals(object o) 
        if (obj == null)
        {
          return false;
        }

        Profile profile = obj as Profile;
        if ((System.Object)profile == null)
        {
          return false;
        }

        // same id == same profile
        return (this.Id == profile.Id);
      }
      public override int GetHashCode()
      {
        // remove warning: 'Profiles.Profile' defines operator == or operator != but does not override Object.GetHashCode() 
        return base.GetHashCode();
      }

      /// <summary>
      /// Both Current and Modified count as selected, so a modified profile can be the driver's
      /// choice in the private Load.
      /// </summary>
      public bool IsSelected
      {
        get
        {
          switch (m_state)
          {
            default:
            case ProfileState.Normal:
              Oslib.LogDebug(string.Format("profiles: '{0}' is not selected", Id));
              return false;

            case ProfileState.Current:
            case ProfileState.Modified:
              Oslib.LogDebug(string.Format("profiles: '{0}' is selected", Id));
              return true;
          }
        }
      }

      /// <summary>
      /// Only Modified counts as changed.
      /// </summary>
      public bool IsChanged
      {
        get
        {
          switch (m_state)
          {
            default:
            case ProfileState.Normal:
            case ProfileState.Current:
              Oslib.LogDebug(string.Format("profiles: '{0}' is not changed", Id));
              return false;

            case ProfileState.Modified:
              Oslib.LogDebug(string.Format("profiles: '{0}' is changed", Id));
              return true;
          }
        }
      }

      /// <summary>
      /// Normal becomes Current when selected; Current or Modified becomes Normal when deselected.
      /// Selecting a Modified profile keeps it Modified.
      /// </summary>
      public void UpdateStateSelected
      (
        bool    a_blSelected
      )
      {
        switch (m_state)
        {
          default:
          case ProfileState.Normal:
            if (a_blSelected)
            {
              Oslib.LogDebug(string.Format("profiles: '{0}' is now selected", Id));
              m_state = ProfileState.Current;
            }
            break;

          case ProfileState.Current:
          case ProfileState.Modified:
            if (!a_blSelected)
            {
              Oslib.LogDebug(string.Format("profiles: '{0}' no longer selected", Id));
              m_state = ProfileState.Normal;
            }
            break;
        }
      }

      /// <summary>
      /// Parsed from the profilestate element in the constructor and changed later only by
      /// UpdateStateSelected.
      /// </summary>
      private enum ProfileState
      {
        Normal,
        Current,
        Modified
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace drvletcore
{
	/// <summary>
	/// Class holds the data used in profile support
	/// </summary>
	public class Profiles
	{
		// used to set the profile
		private readonly Driverext m_driverext;
		// storage for the profile setting id
		private readonly SettingTypeString m_settingtypestringProfileId;
		// ui control for the profile selection
		private readonly CoreControlComboBox m_corecontrolcomboboxProfiles;
		// delegate called when the profile changes
		public delegate void DelegateProfileChanged();
		/// <summary>
		/// Cleared while loading or cancelling, so selection changes made by this class itself do
		/// not notify the caller.
		/// </summary>
		private DelegateProfileChanged m_delegateprofilechanged;
		// a list of all the profiles
		private List<Profile> ProfileList { get; set; } = new List<Profile>();


		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="a_driverext">an interface that can be used to change the profile</param>
		/// <param name="a_settingtypestringProfileId">a place to store the selected profile id</param>
		/// <param name="a_comboboxProfiles">control used for profile selection</param>
		/// <param name="a_delegateprofilechanged">function to call after successfully changing the profile</param>
		public Profiles(Driverext a_driverext, SettingTypeString a_settingtypestringProfileId, CoreControlComboBox a_comboboxProfiles = null, DelegateProfileChanged a_delegateprofilechanged = null)
			{
			m_driverext = a_driverext;
			m_settingtypestringProfileId = a_settingtypestringProfileId;
			m_corecontrolcomboboxProfiles = a_comboboxProfiles;
			m_delegateprofilechanged = a_delegateprofilechanged;

			// connect to the control
			if (m_corecontrolcomboboxProfiles != null)
				{
				m_corecontrolcomboboxProfiles.SelectedIndexChanged += new EventHandler(ComboboxProfiles_SelectedIndexChanged);
				}
			}

		
		#region external

		/// <summary>
		/// load the profiles
		/// </summary>
		public void Load()
			{
			// don't call the delegate
			DelegateProfileChanged delegateTemp = m_delegateprofilechanged;
			// Sync changes the control's selection, which runs the selection handler and would
			// notify during a plain load. The saved copy is put back after Sync.
			m_delegateprofilechanged = null;

			// make sure the profile is set
			Set(m_settingtypestringProfileId.Value);

			// update the control
			Sync(true);

			// reconnect the delegate
			m_delegateprofilechanged = delegateTemp;
			}


		/// <summary>
		/// refresh the profiles
		/// </summary>
		/// <param name="a_blUseDriverProfile">if true will use the driver to determine the profile, false will try and use the stored profile</param>
		public void Sync(bool a_blUseDriverProfile = false)
			{
			// put up the busy cursor
			Form form = null;
			if (m_corecontrolcomboboxProfiles != null)
				{
				// FindForm returns null while the control is not on a form, so the wait cursor is
				// optional.
				form = m_corecontrolcomboboxProfiles.FindForm();
				if (form != null)
					{
					form.UseWaitCursor = true;
					}

				// remove all items
				m_corecontrolcomboboxProfiles.Items.Clear();
				}

			// load the profile list, using the driver profile for the selection
			m_settingtypestringProfileId.Value = Load(a_blUseDriverProfile);

			// check for success
			Oslib.LogDebug($"selected driver profile {m_settingtypestringProfileId.Value}");
			// An empty list is not an error. The control is still cleared and its selection set to
			// -1 below.
			if (ProfileList.Count <= 0)
				{
				Oslib.LogDebug("no profiles");
				}

			// check that there is a ui control to update, standalone is valid here
			if (m_corecontrolcomboboxProfiles == null)
				{
				// Without a control no selection handler runs, so the caller is notified directly.
				m_delegateprofilechanged?.Invoke();

				// remove the busy cursor
				if (form != null)
					{
					form.UseWaitCursor = false;
					}
				return;
				}

			// set independent items
			m_corecontrolcomboboxProfiles.DisplayMember = "Text";
			// Items are anonymous objects, so the combo box shows Text and the Profile sits in
			// Value.
			m_corecontrolcomboboxProfiles.ValueMember = "Value";

			// add the profiles to the ui control
			foreach (Profile profile in ProfileList)
				{
				m_corecontrolcomboboxProfiles.Items.Add(new { Text = profile.Text, Value = profile });
				}
			// if the list is empty select an invalid item
			int iSelect = m_corecontrolcomboboxProfiles.Items.Count > 0 ? 0 : -1;

			// attempt to select the same profile as was previously selected
			if (!String.IsNullOrEmpty(m_settingtypestringProfileId.Value))
				{
				// The first item stays selected when the stored id is empty or not in the list. An
				// empty list leaves -1.
				for (int i = 0; i < m_corecontrolcomboboxProfiles.Items.Count; i++)
					{
					// Items are anonymous types, so Value is read through dynamic binding rather
					// than a cast.
					dynamic item = m_corecontrolcomboboxProfiles.Items[i]; // SelectedItem is weakly typed
					Profile profile = item?.Value;
					if (profile != null && profile.Id == m_settingtypestringProfileId.Value)
						{
						iSelect = i;
						break;
						}
					}
				}

			// remove the busy cursor
			if (form != null)
				{
				form.UseWaitCursor = false;
				}

			// select the profile
			Oslib.LogDebug($"selected profile index {iSelect}");
			// The selection handler wired in the constructor runs on this change and sends the
			// chosen profile to the driver through Set.
			m_corecontrolcomboboxProfiles.SelectedIndex = iSelect;
			}


		/// <summary>
		/// cancel any pending changes, reverting the profile selection
		/// </summary>
		public void Cancel()
			{
			// no notifications about the revert
			DelegateProfileChanged delegateTemp = m_delegateprofilechanged;
			m_delegateprofilechanged = null;
			// Captured before Revert so the check below still sees a pending change. The delegate
			// cleared above is restored once the revert is done.
			bool blChanged = m_settingtypestringProfileId.Changed;
			m_settingtypestringProfileId.Revert();

			// check if there is a profile to notify
			// check that there is a ui control to update, standalone is valid here
			if ((blChanged) && (m_corecontrolcomboboxProfiles != null))
				{
				// select the current profile as we not doing anything
				Oslib.LogDebug($"revert profile back to: {m_settingtypestringProfileId.Value}");
				// If the reverted id is not in the list, the control keeps its current selection.
				for (int i = 0; i < m_corecontrolcomboboxProfiles.Items.Count; i++)
					{
					dynamic item = m_corecontrolcomboboxProfiles.Items[i]; // SelectedItem is weakly typed
					Profile profile = item?.Value;
					if (profile != null && profile.Id == m_settingtypestringProfileId.Value)
						{
						// This runs the selection handler, which sends the reverted profile back
						// to the driver without notifying, since the delegate is cleared.
						m_corecontrolcomboboxProfiles.SelectedIndex = i;
						break;
						}
					}
				}

			// reconnect the delegate
			m_delegateprofilechanged = delegateTemp;
			}
		#endregion


		#region static

		/// <summary>
		/// load and return the current profile
		/// </summary>
		/// <param name="a_driverext">the interface to use to get the profile</param>
		/// <returns></returns>
		public static Profile GetCurrentProfile(Driverext a_driverext)
			{
			// Only the driver's current profile is wanted, so a throwaway empty setting and a
			// control-less instance are enough.
			SettingTypeString settingtypestringProfileId = new SettingTypeString("profileid", "", false, true);
			Profiles profiles = new Profiles(a_driverext, settingtypestringProfileId);
			// Returns the id the driver flags as current or modified, or "" when none is flagged
			// or the request failed.
			string szProfile = profiles.Load(true);

			// see if there is a profile
			if (String.IsNullOrEmpty(szProfile))
				{
				// no profiles available so no id
				return null;
				}

			// find the profile
			foreach (Profile profile in profiles.ProfileList)
				{
				if (profile.Id == szProfile)
					{
					Oslib.LogDebug($"driver profile is: {szProfile}");
					return profile;
					}
				}

			Oslib.LogError($"did not find selected profile: {szProfile}");
			return null;
			}
		#endregion


		#region internal

		/// <summary>
		/// destructor
		/// </summary>
		~Profiles()
			{
			Unload();
			}


		/// <summary>
		/// load the profiles
		/// </summary>
		/// <param name="a_blUseDriverProfile">if true will use the driver to determine the profile, false will try and use the stored profile</param>
		/// <returns></returns>
		private string Load(bool a_blUseDriverProfile)
			{
			// make sure any previous data is removed first
			Unload();


			// Every failure path returns "" and leaves ProfileList empty, because Unload ran
			// first.
			if (m_driverext == null)
				{
				Oslib.LogError("profiles: not initialized");

				// return an failure
				return "";
				}

			// profiles need to be loaded
			Oslib.LogDebug($"profiles: load");


			// send request to load the profiles
			string szTask = AppDriverInterface.TaskGetId("profilelist");
			// The reply must carry a success status, then reportprofilelist/profileitem entries,
			// one Profile per item.
			string szResult = m_driverext.DriverEntry(szTask);
			if (!Oslib.XmlIsStatusSuccess(szResult))
				{
				Oslib.LogError($"Unable to get profiles: {Oslib.XmlGetStatus(szResult)}");
				return "";
				}


			// load the list of profiles
			List<String> listSzProfiles = Oslib.XmlGetListItems(szResult, "reportprofilelist", "profileitem");
			if (listSzProfiles.Count < 1)
				{
				Oslib.LogError("no profile info");
				return "";
				}

			// variables to keep track
			string szSelectedProfile = "";
			string szStreamId = "";

			// build the profile list
			foreach (string szProfile in listSzProfiles)
				{
				// add the profile
				Profile profile = new Profile(szProfile);
				ProfileList.Add(profile);


				// see if this is the selected profile
				if (profile.Id == m_settingtypestringProfileId.Value)
					{
					// With duplicate ids the last match wins.
					szSelectedProfile = profile.Id;
					}

				// see if this is the stream profile
				if (profile.IsSelected)
					{
					// If more than one profile is flagged current or modified, the last one wins.
					szStreamId = profile.Id;
					}
				}

			// see if the profile should come from the driver
			if (a_blUseDriverProfile)
				{
				// Driver mode ignores the stored id entirely.
				szSelectedProfile = szStreamId;
				}

			// Stored mode falls back to the driver's current profile when the stored id is not in
			// the list. The result can still be "" if no profile is flagged.
			if (String.IsNullOrEmpty(szSelectedProfile))
				{
				szSelectedProfile = szStreamId;
				}


			// load the profile order, if there is one use it, otherwise use the order from the driver
			Oslib.OsCfgPath oscfgpath = Oslib.OsCfgPath.OS_PATH_WRITEABLE_FOLDER_MODELDIR_PROFILES_USER;
			string szPath = Oslib.CfgGetPath(in oscfgpath);
			szPath = OslibFile.PathAppend(szPath, "ui");
			szPath = OslibFile.PathAppend(szPath, "profileorder.xml");
			string szProfileOrderList = null;
			if (OslibFile.Exists(szPath))
				{
				szProfileOrderList = OslibFile.Read(szPath, null, true);
				}
			// A missing or empty order file keeps the driver's order.
			if (!String.IsNullOrEmpty(szProfileOrderList))
				{
				// get the order from the config file
				List<String> listUiIdSorder = Oslib.XmlGetListItems(szProfileOrderList, "profileorder", "id");


				// use this order as it is preference set by the user
				List<Profile> listProfilesOrdered = new List<Profile>();

				// fulfill the driver order
				foreach (string szUiIdSorder in listUiIdSorder)
					{
					// find the profilecache entry for the driverid
					foreach (Profile profile in ProfileList)
						{
						// The order file lists UiId, not Id. Removing from ProfileList inside the
						// foreach works only because of the break right after; continuing the loop
						// would throw.
						if (profile.UiId == szUiIdSorder)
							{
							// add the entry
							listProfilesOrdered.Add(profile);

							// remove it from the profilecache list as it has been added
							ProfileList.Remove(profile);

							// done
							break;
							}
						}
					}

				// add any remaining profilecache entries
				listProfilesOrdered.AddRange(ProfileList);
				// Unlisted profiles follow in driver order. Example: driver A, B, C and file C, X,
				// A give C, A, B. Unknown ids and repeats are skipped, since matched profiles are
				// already removed.
				ProfileList = listProfilesOrdered;
				}


			// done sucessfully
			Oslib.LogDebug($"selected profile {szSelectedProfile}");
			// The selection is by Id and does not depend on the order applied above.
			return szSelectedProfile;
			}


		/// <summary>
		/// clear all profiles
		/// </summary>
		private void Unload()
			{
			Oslib.LogDebug($"profiles: unload");

			// delete the profiles
			ProfileList.Clear();
			}


		/// <summary>
		/// set profile
		/// </summary>
		/// <param name="a_szProfileId">the id of the profile to set</param>
		private bool Set(string a_szProfileId)
			{
			// check that the driver interface exists
			if (m_driverext == null)
				{
				Oslib.LogError("profiles: not initialized");
				// On every failure the stored id is cleared, so it never holds an id the driver
				// did not accept.
				m_settingtypestringProfileId.Value = "";
				return false;
				}


			// nothing is being selected
			if (String.IsNullOrEmpty(a_szProfileId))
				{
				Oslib.LogDebug("profiles: nothing to select");
				m_settingtypestringProfileId.Value = "";
				return false;
				}


			string szProfile = a_szProfileId;
			Oslib.LogDebug($"profiles: set '{szProfile}'");


			// send the request
			string szTask = AppDriverInterface.TaskSetProfile(szProfile);
			// The driver is asked to switch before any local state changes.
			string szResult = m_driverext.DriverEntry(szTask);
			if (!Oslib.XmlIsStatusSuccess(szResult))
				{
				Oslib.LogError("unable to set the profile: " + szProfile);
				m_settingtypestringProfileId.Value = "";
				return false;
				}


			// done sucessfully
			// update the profile list
			foreach (Profile profile in ProfileList)
				{
				// Leaves only the new profile in a selected state. A modified profile that is
				// selected again stays modified.
				profile.UpdateStateSelected(a_szProfileId == profile.Id);
				}

			// store the profile
			m_settingtypestringProfileId.Value = a_szProfileId;
			return true;
			}


		/// <summary>
		/// selection changed event
		/// </summary>
		/// <param name="sender">callers id</param>
		/// <param name="e">event details</param>
		private void ComboboxProfiles_SelectedIndexChanged(object sender, EventArgs e)
			{
			Profile profileSelected = null;

			// check that there is a ui control to update
			if (m_corecontrolcomboboxProfiles == null)
				{
				Oslib.LogDebug("not mapped to a control");
				return;
				}

			// check if there is a selected item
			if (m_corecontrolcomboboxProfiles.SelectedItem != null)
				{
				// Items are always the anonymous objects added in Sync, so Value holds a Profile.
				profileSelected = (Profile)((dynamic)m_corecontrolcomboboxProfiles.SelectedItem).Value;

				Oslib.LogDebug($"profile selected: {profileSelected.Id}"); 

				// set the profile if there is one
				if ((m_driverext != null) && (!Set(profileSelected.Id)))
					{
					// couldn't set it, so clear the selection
					profileSelected = null;
					}
				}


			// check for the selection
			if (profileSelected != null)
				{
				// store the selection
				m_settingtypestringProfileId.Value = profileSelected.Id;
				}
			else
				{
				m_settingtypestringProfileId.Value = "";

				// clear the selection in the control if the profile couldn't be set
				if (m_corecontrolcomboboxProfiles.SelectedItem != null)
					{
					Oslib.LogDebug("profile selected: clear selection, couldn't set profile");
					// Clearing the item changes the selection again, so this handler can run a
					// second time with no selection and notify again.
					m_corecontrolcomboboxProfiles.SelectedItem = null;
					}
				}

			// notify the delegate
			m_delegateprofilechanged?.Invoke();
			}
		#endregion


		/// <summary>
		/// internal class to store a profile entry
		/// </summary>
		public class Profile
			{
			// the state of the profile
			private enum ProfileState { Normal, Current, Modified };

			// keep track of the profile state
			private ProfileState m_state;
			/// <summary>
			/// Text is what the control shows, Id (from value) is sent to the driver, and UiId
			/// (from profileid) keys the saved order.
			/// </summary>
			public string Text { get; set; } = "";
			public string Id { get; set; } = "";
			public string UiId { get; set; } = "";

			/// <summary>
			/// constructor
			/// </summary>
			/// <param name="a_szProfileitemXml">xml data to load</param>
			public Profile(string a_szProfileitemXml)
				{
				// load the id
				Id = Oslib.XmlGetContent(a_szProfileitemXml, "value");
				Text = Oslib.XmlGetContent(a_szProfileitemXml, "text");
				UiId = Oslib.XmlGetContent(a_szProfileitemXml, "profileid");
				string szState = Oslib.XmlGetContent(a_szProfileitemXml, "profilestate");
				switch (szState)
					{
					case "normal": m_state = ProfileState.Normal; break;
					case "current": m_state = ProfileState.Current; break;
					case "modified": m_state = ProfileState.Modified; break;
					// A missing or unknown state counts as Normal.
					default: m_state = ProfileState.Normal; break;
					}
				}


			/// <summary>
			/// convert to string
			/// required so can use this class in a ui list
			/// </summary>
			/// <returns></returns>
			public override string ToString()
				{
				return Text;
				}


			/// <summary>
			/// allow comparing
			/// </summary>
			/// <param name="a_profile1"></param>
			/// <param name="a_profile2"></param>
			/// <returns></returns>
			public static bool operator ==(Profile a_profile1, Profile a_profile2)
				{
				// Cast to object so the null test does not call this operator again.
				if ((object)a_profile1 == null)
					{
					return (object)a_profile2 == null;
					}

				// Profiles are equal when their Ids match, whatever their Text, UiId or state.
				return a_profile1.Equals(a_profile2);
				}


			/// <summary>
			/// inequality comparer, just use the == operator
			/// </summary>
			/// <param name="a_profile1"></param>
			/// <param name="a_profile2"></param>
			/// <returns></returns>
			public static bool operator !=(Profile a_profile1, Profile a_profile2)
				{
				if ((object)a_profile1 == null)
					{
					return (object)a_profile2 != null;
					}

				return !a_profile1.Equals(a_profile2);
				}


			/// <summary>
			/// standard object comparer
			/// </summary>
			/// <param name="obj"></param>
			/// <returns></returns>
			public override bool Equals(object obj)
				{
				if (obj == null)
					{
					return false;
					}

				Profile profile = obj as Profile;
				if ((object)profile == null)
					{
					return false;
					}

				return Id == profile.Id;
				}


			/// <summary>
			/// standard object comparer
			/// </summary>
			/// <returns></returns>
			public override int GetHashCode()
				{
				return base.GetHashCode();
				}


			/// <summary>
			/// true if this profile is selected
			/// </summary>
			public bool IsSelected
				{
				get
					{
					switch (m_state)
						{
						// Current and Modified both count as selected. Modified also means
						// customised, see IsChanged.
						case ProfileState.Current:
						case ProfileState.Modified:
							{
							// the profile is selected
							Oslib.LogDebug($"profiles: '{Id}' is selected");
							return true;
							}

						default:
						case ProfileState.Normal:
							{
							// the profile is not selected
							Oslib.LogDebug($"profiles: '{Id}' is not selected");
							return false;
							}
						};
					}
				}


			/// <summary>
			/// true if this profile is selected and has been changed/customized
			/// </summary>
			public bool IsChanged
				{
				get
					{
					switch (m_state)
						{
						case ProfileState.Modified:
							{
							// the profile is selected
							Oslib.LogDebug($"profiles: '{Id}' is changed");
							return true;
							}

						default:
							{
							// the profile is not selected
							Oslib.LogDebug($"profiles: '{Id}' is not changed");
							return false;
							}
						};
					}
				}


			/// <summary>
			/// called externally to update the profile state
			/// </summary>
			public void UpdateStateSelected(bool a_blSelected)
				{
				// Selecting moves Normal to Current and deselecting moves Current or Modified to
				// Normal. Selecting a Modified profile keeps it Modified.
				switch (m_state)
					{
					default:
					case ProfileState.Normal:
						{
						// the profile is only selectable
						if (a_blSelected)
							{
							Oslib.LogDebug($"profiles: '{Id}' is now selected");
							m_state = ProfileState.Current;
							}
						break;
						}

					case ProfileState.Current:
					case ProfileState.Modified:
						{
						// the profile is selected but may become unselected
						if (!a_blSelected)
							{
							Oslib.LogDebug($"profiles: '{Id}' no longer selected");
							m_state = ProfileState.Normal;
							}
						break;
						}
					};
				}

			} // Profile
		} // Profiles
	} // drvletcore

/*
 * Builds the list of application configuration types offered in a combo box, binds that list to
 * the box, and keeps the box's selection in step with a configuration object. Fill must run first:
 * it stores the combo box and fills the list that Set, GetIfSelectionDifferent, the indexer and
 * enumeration all read. Set moves the selection to match a configuration. GetIfSelectionDifferent
 * copies the user's selection back into the caller's configuration.
 */
namespace ixtadex
{
	public class AppType
	{
		public AppType(string a_szResource, drvletcore.CfgmgrDataConfig.ConfigType a_configtype)
		{
			// A null or empty lookup result falls back to the key itself, so a missing resource
			// shows its key as the display name.
			string name = Properties.Resources.ResourceManager.GetString(a_szResource)!;
			if (string.IsNullOrEmpty(name))
			{
				Name = a_szResource;
			}
			else
			{
				Name = name;
			}
			ConfigType = a_configtype;
		}

		/// <summary>
		/// Fill binds this property by the string "Name" as DisplayMember, so renaming it breaks
		/// the combo box text.
		/// </summary>
		public string Name { get; private set; }

		public drvletcore.CfgmgrDataConfig.ConfigType ConfigType { get; private set; }
	}

	public class AppTypeChoices
	{
		private readonly System.Collections.Generic.List<AppType> m_lapptype = [];

		/// <summary>
		/// Stays null until Fill runs, which is why Set and GetIfSelectionDifferent check it before
		/// use.
		/// </summary>
		private drvletcore.CoreControlComboBox? m_corecontrolcombobox;

		public AppTypeChoices()
		{
		}

		public bool Fill(drvletcore.CoreControlComboBox a_corecontrolcombobox)
		{
			{
				var sz = "loading app type list";
				var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				var i1 = 39;
				drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
			}

			// Clearing first keeps repeated Fill calls from adding the three entries twice.
			Clear();
			m_corecontrolcombobox = a_corecontrolcombobox;
			m_lapptype.Add(new AppType(ixtadex.Resources.Strings.AppTypeChoiceDrvlet,
					drvletcore.CfgmgrDataConfig.ConfigType.Drvlet));
			m_lapptype.Add(new AppType(ixtadex.Resources.Strings.AppTypeChoiceProgram,
					drvletcore.CfgmgrDataConfig.ConfigType.Program));
			m_lapptype.Add(new AppType(ixtadex.Resources.Strings.AppTypeChoiceDefault,
					drvletcore.CfgmgrDataConfig.ConfigType.Default));
			// Display and value members are set before DataSource, so binding uses them from the
			// start.
			m_corecontrolcombobox.DisplayMember = "Name";
			m_corecontrolcombobox.ValueMember = "ConfigType";
			m_corecontrolcombobox.DataSource = m_lapptype;
			{
				var sz = "app type list loaded";
				var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				var i1 = 56;
				drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
			}

			return true;
        }

		/// <summary>
		/// Returns false only when the selected type already equals the configuration's type;
		/// having no combo box, having no selection, and writing a change all return true.
		/// </summary>
		public bool GetIfSelectionDifferent(ref ixtadex.ActionInfo a_actioninfo)
		{
			if (m_corecontrolcombobox == null)
			{
				return true;
			}

			if (m_corecontrolcombobox.SelectedIndex < 0 ||
					m_corecontrolcombobox.SelectedItem == null)
			{
				var sz = "nothing selected";
				var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				var i1 = 77;
				drvletcore.Oslib.LogError(ref sz, ref sz1, ref i1);
				return true;
			}
			// The cast holds because the DataSource is m_lapptype, whose items are all AppType.
			var apptypeSel = (ixtadex.AppType) m_corecontrolcombobox.SelectedItem;
			if (apptypeSel.ConfigType == a_actioninfo.Config.AppConfigType)
			{
				return false;
			}

			a_actioninfo.Config.AppConfigType = apptypeSel.ConfigType;
			{
				string sz = "app type changed to: " + apptypeSel.ConfigType.ToString();
					string sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				int i1 = 96;
				drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
			}

			return true;
        }

        /// <summary>
        /// The first entry whose ConfigType matches is selected; when none matches, SelectedIndex
        /// -1 leaves nothing selected.
        /// </summary>
        public void Set(drvletcore.CfgmgrDataConfig a_cfgmgrdataconfig)
		{
			{
				var sz = "setting app type to: " + a_cfgmgrdataconfig.AppConfigType.ToString();
				var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				var i1 = 106;
				drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
			}

			foreach (var apptype in m_lapptype)
			{
				if (apptype.ConfigType == a_cfgmgrdataconfig.AppConfigType)
				{
					if (m_corecontrolcombobox != null)
					{
						m_corecontrolcombobox.SelectedItem = apptype;
					}

					{
						var sz = "app type set";
						var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
						var i1 = 123;
						drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
					}

					return;
				}
			}
			{
				var sz = "app type not found, so clear selection";
				var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				var i1 = 127;
				drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
			}

			if (m_corecontrolcombobox != null)
			{
				m_corecontrolcombobox.SelectedIndex = -1;
			}
		}

		public void Clear()
		{
			{
				var sz = "clearing list";
				var sz1 = "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppTypeChoices.cs";
				var i1 = 139;
				drvletcore.Oslib.LogDebug(ref sz, ref sz1, ref i1);
			}
			// The list object is kept, not replaced, so the combo box's DataSource still refers to
			// it.
			m_lapptype.Clear();
        }

		public System.Collections.Generic.IEnumerator<AppType> GetEnumerator()
		{
			foreach (var apptype in m_lapptype)
			{
				yield return apptype;
			}
		}

		/// <summary>
		/// An index outside 0 to Count-1 reads as null; the setter silently ignores that index or a
		/// null value.
		/// </summary>
		public AppType? this[int a_iIndex]
		{
			get
			{
				if (a_iIndex < 0 || a_iIndex >= Count)
				{
					return null;
				}

				return m_lapptype[a_iIndex];
			}

			set
			{
				if (a_iIndex < 0 || a_iIndex >= Count)
				{
					return;
				}

				if (value == null)
				{
					return;
				}

				m_lapptype[a_iIndex] = value;
			}
		}

		public int Count
		{
			get
			{
				return m_lapptype.Count;
			}
		}
	}
}

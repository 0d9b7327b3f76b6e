/*
 * Fills a combo box with the drvlets from the model directory that are flagged as apps, sorted by
 * name, and moves the app drvlet choice between that combo box and an ActionInfo. Fill must run
 * first: it binds m_lchoice as the data source and keeps the combo box, and the other methods
 * treat a null combo box as having no control. Set pushes a config's key and settings into the
 * list and the selection. UpdateSettings changes one choice's stored settings, and
 * GetIfSelectionDifferent copies the user's choice, together with those settings, back into the
 * action.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using drvletcore;

namespace ixtadex
{
    public class AppDrvletChoices
    {
        /// <summary>
        /// Bound to the combo box as its data source, so it is cleared and refilled in place rather
        /// than replaced.
        /// </summary>
        private readonly List<Choice> m_lchoice = new List<Choice>();
        private CoreControlComboBox m_corecontrolcombobox;

        public bool Fill(string a_szModelDir, CoreControlComboBox a_corecontrolcombobox)
        {
            List<Choice> source = new List<Choice>();
            Oslib.LogDebug("loading drvlet app list", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 35);
            m_lchoice.Clear();
            m_corecontrolcombobox = a_corecontrolcombobox;
            source.Clear();
            foreach (var drvlet in CfgmgrCore.ScannerDrvlets(a_szModelDir))
            {
                if (drvlet.App)
                    source.Add(new Choice(drvlet));
            }
            // OrderBy keeps equal names in scan order, and a choice whose Drvlet is null sorts
            // with a null name, ahead of the named ones.
            m_lchoice.AddRange(source.OrderBy(i => i.Drvlet?.Name).ToList());
            a_corecontrolcombobox.Sorted = false;
            // Each item shows the choice's Name and reports its Key as the value.
            a_corecontrolcombobox.DisplayMember = "Name";
            a_corecontrolcombobox.ValueMember = "Key";
            // The data source is cleared before the same list instance is assigned again, so the
            // control rebinds to the refilled list.
            a_corecontrolcombobox.DataSource = null;
            a_corecontrolcombobox.DataSource = m_lchoice;
            Oslib.LogDebug("drvlet app list loaded", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 61);
            return true;
        }

        /// <summary>
        /// Returns false only when the selected choice's key equals the action's current AppKey. It
        /// returns true both after copying a new selection and on the early exits, where nothing is
        /// copied. The flag only moves the non-drvlet message from the error log to the debug log.
        /// </summary>
        public bool GetIfSelectionDifferent(ref ActionInfo a_actioninfo, bool a_blOkIfNotProgram = false)
        {
            if (m_corecontrolcombobox == null)
                return true;
            if (a_actioninfo.Config.AppConfigType != CfgmgrDataConfig.ConfigType.Drvlet)
            {
                string str = string.Format("this is not a drvlet config: " + a_actioninfo.Config.AppConfigType);
                if (a_blOkIfNotProgram)
                    Oslib.LogDebug(str, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 89);
                else
                    Oslib.LogError(str, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 93);
                return true;
            }
            if (m_corecontrolcombobox.SelectedIndex < 0 || m_corecontrolcombobox.SelectedItem == null)
            {
                Oslib.LogError("nothing selected", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 102);
                return true;
            }
            var selectedItem = (Choice)m_corecontrolcombobox.SelectedItem;
            if (selectedItem.Key == a_actioninfo.Config.AppKey)
                return false;
            // Key, drvlet and settings are copied together, so the action carries the settings
            // last stored on that choice by Set or UpdateSettings.
            a_actioninfo.Config.AppKey = selectedItem.Key;
            a_actioninfo.AppSelectedDrvlet = selectedItem.Drvlet;
            a_actioninfo.Config.AppSettings = selectedItem.Settings;
            Oslib.LogDebug("drvlet app changed to: " + selectedItem.Key, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 121);
            return true;
        }

        /// <summary>
        /// Returns the drvlet of the first item, which after Fill is the first by name. It returns
        /// null when Fill has not run or the list is empty.
        /// </summary>
        public CfgmgrDataDrvlet GetFirst()
        {
            if (m_corecontrolcombobox == null)
                return null;
            if (m_corecontrolcombobox.Items.Count <= 0)
            {
                Oslib.LogDebug("no app drvlets installed", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 140);
                return null;
            }
            var obj = (Choice)m_corecontrolcombobox.Items[0];
            if (obj == null)
            {
                Oslib.LogDebug("programmer error - null choice", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 148);
                return null;
            }
            Oslib.LogDebug("first drvlet: " + obj.Key, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 151);
            return obj.Drvlet;
        }

        /// <summary>
        /// Clears every choice's settings first, so only the choice that matches the config carries
        /// its AppSettings. A non-drvlet config selects the first item. A drvlet config selects the
        /// choice with the same key, or clears the selection with index -1 when no key matches.
        /// </summary>
        public void Set(CfgmgrDataConfig a_cfgmgrdataconfig)
        {
            foreach (var choice in m_lchoice)
                choice.Settings = "";
            if (a_cfgmgrdataconfig.AppConfigType != CfgmgrDataConfig.ConfigType.Drvlet)
            {
                if (m_corecontrolcombobox != null && m_corecontrolcombobox.Items.Count > 0)
                {
                    Oslib.LogDebug("defaulting to first drvlet app", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 175);
                    m_corecontrolcombobox.SelectedIndex = 0;
                }
                else
                    Oslib.LogDebug("no drvlet app to default to", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 180);
            }
            else
            {
                Oslib.LogDebug("setting drvlet app to: " + a_cfgmgrdataconfig.AppKey, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 185);
                foreach (var choice in m_lchoice)
                {
                    if (!(choice.Key != a_cfgmgrdataconfig.AppKey))
                    {
                        choice.Settings = a_cfgmgrdataconfig.AppSettings;
                        if (m_corecontrolcombobox != null)
                            m_corecontrolcombobox.SelectedItem = choice;
                        Oslib.LogDebug("drvlet app set", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 205);
                        return;
                    }
                }
                Oslib.LogDebug("drvlet app not found, so clear selection", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 209);
                if (m_corecontrolcombobox == null)
                    return;
                m_corecontrolcombobox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Stores the settings on the first choice whose key matches by exact, case-sensitive
        /// comparison, and returns false with an error log when no key matches.
        /// </summary>
        public bool UpdateSettings(string a_szKey, string a_szSettings)
        {
            Oslib.LogDebug("update settings for drvlet app: " + a_szKey, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 223);
            foreach (var choice in m_lchoice)
            {
                if (string.Equals(choice.Key, a_szKey))
                {
                    choice.Settings = a_szSettings;
                    Oslib.LogDebug("drvlet app set", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 232);
                    return true;
                }
            }
            Oslib.LogError("programmer error - drvlet app not found so settings not retained", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\AppDrvletChoices.cs", 237);
            return false;
        }
    }
}

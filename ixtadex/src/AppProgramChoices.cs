/*
 * Keeps a combo box list of registered programs, each paired with a per-program argument string,
 * followed by one trailing browse entry whose key is empty. Fill must run first: it stores the
 * combo box and binds the shared choice list as its data source, and until then the other methods
 * either stop early or find an empty list. Set and UpdateSettings push a configuration's program
 * and arguments into the list, while GetIfSelectionDifferent reads the user's pick back into an
 * ActionInfo, first letting the browse entry register a new executable. Delete and browsing both
 * rebuild the list through Fill with reload on, so argument strings typed earlier survive.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using static drvletcore.Core;

namespace ixtadex
{
    public class AppProgramChoices
    {
        /// <summary>
        /// Rebuilds the list from CfgmgrCore.Programs and rebinds it; always returns true. With
        /// a_blReload set, each rebuilt choice takes the Settings of the old choice with the same
        /// key, so a program whose key is gone loses its arguments and a newly registered one
        /// starts with an empty string.
        /// </summary>
        public bool Fill(drvletcore.CoreControlComboBox a_corecontrolcombobox, bool a_blReload = false)
        {
            List<Choice> lchoice = new();

            // The copy has to be taken before m_lchoice is cleared below, or there would be no old
            // settings left to carry over.
            List<Choice> lchoiceHold = a_blReload ? new List<Choice>(m_lchoice) : new List<Choice>();
            drvletcore.Oslib.LogDebug("loading program app list");
            m_lchoice.Clear();

            m_corecontrolcombobox = a_corecontrolcombobox;

            lchoice.Clear();
            foreach (drvletcore.CfgmgrDataProgram program in CfgmgrCore.Programs)
            {
                string szSettings = "";
                if (a_blReload == true)
                {
                    foreach (var choiceHold in lchoiceHold)
                    {
                        // Ordinal key match; the first old choice with that key wins.
                        if (string.Equals(choiceHold.Key, program.Key) == true)
                        {
                            szSettings = choiceHold.Settings;
                            break;
                        }
                    }
                }
                lchoice.Add(new Choice(program, szSettings));
            }
            // Programs are ordered by display name and the browse entry is appended after sorting,
            // so it always sits last; Delete's index arithmetic relies on that.
            m_lchoice.AddRange(lchoice.OrderBy(i => i.Name).ToList());
            // The empty key given here is what Delete and GetIfSelectionDifferent use to recognize
            // the browse entry: Delete refuses it and picking it opens the file dialog.
            m_lchoice.Add(new Choice(new drvletcore.CfgmgrDataDrvlet("", "", Resources.Strings.ProgramBrowse,
                                                                     true, false, false, false, false, false, false,
                                                                     "")));
            // Sorted stays off so the combo box keeps the list order with browse at the end.
            a_corecontrolcombobox.Sorted = false;
            a_corecontrolcombobox.DisplayMember = "Name";
            a_corecontrolcombobox.ValueMember = "Key";
            // Clearing DataSource first makes the combo box re-read m_lchoice, since assigning the
            // same list instance again would not refresh the items.
            a_corecontrolcombobox.DataSource = null;
            a_corecontrolcombobox.DataSource = m_lchoice;

            drvletcore.Oslib.LogDebug("drvlet app list loaded");
            return (true);
        }
        /// <summary>
        /// Unregisters the chosen program after a yes/no prompt, then reloads and selects a
        /// neighbouring entry. Nothing happens if Fill has not run, if nothing or the browse entry
        /// is passed, or if the user declines.
        /// </summary>
        public void Delete(object a_objectItem, string a_szKeyCurrent, ref bool a_blLoading)
        {
            drvletcore.Oslib.LogDebug("unregister program");
            if (m_corecontrolcombobox == null)
            {
                drvletcore.Oslib.LogError("programmer error - combox not set");
                return;
            }
            if (a_objectItem == null)
            {
                drvletcore.Oslib.LogError("nothing selected, so nothing to delete");
                return;
            }
            Choice? choice = a_objectItem as Choice;
            if (choice == null)
            {
                drvletcore.Oslib.LogError("programmer error - combox not set");
                return;
            }
            if (choice.Key == "")
            {
                drvletcore.Oslib.LogDebug("we do not delete other/browse");
                return;
            }
            string szConfirm = string.Format(Resources.Strings.AppProgramDeleteConfirm, choice.Name);
            if (DialogResult.Yes != drvletcore.MessageBox.ShowYesNo(szConfirm))
            {
                drvletcore.Oslib.LogDebug("user did not want to delete: " + choice.Name);
                return;
            }
            drvletcore.Oslib.LogDebug("confirm user wants to delete: " + choice.Name);
            // Index taken before the reload, which replaces the items.
            int iItemSelectedOld = m_corecontrolcombobox.SelectedIndex;

            Status status = CfgmgrCore.ProgramUnregister(choice.Key);
            // Only Busy stops here with an error box; Success and any other status go on to reload
            // the list.
            switch (status)
            {
                case Status.Busy:
                    {
                        string szErr = string.Format(Resources.Strings.AppProgramDeleteBusy, choice.Name);
                        drvletcore.MessageBox.ShowErrorUi(szErr);
                        return;
                    }
                case Status.Success:
                    {
                        drvletcore.Oslib.LogDebug("program deleted: " + choice.Name);
                        break;
                    }
            }

            // force reload of app
            bool blLoadingHold = a_blLoading;
            // Raised only while Fill runs and then restored, so code reading the caller's flag
            // sees the rebinding as loading rather than a user pick.
            a_blLoading = true;
            Fill(m_corecontrolcombobox, true);
            a_blLoading = blLoadingHold;

            // see if the previous index is still valid
            if (iItemSelectedOld >= (m_corecontrolcombobox.Items.Count - 1))
            {
                // we lost selection -- bump down the selection
                if (m_corecontrolcombobox.Items.Count > 1)
                {
                    // With browse last, Count - 1 is its index, so an old index at or past it is
                    // moved to the last program. Example: three programs plus browse, deleting the
                    // third (index 2) leaves three items, 2 >= 2, so index 1 is selected. If only
                    // browse remains, the index becomes -1.
                    iItemSelectedOld = m_corecontrolcombobox.Items.Count - 2;
                }
                else
                {
                    // this really should not happen, browse item is always there -- so if list empty, somethings wrong...
                    iItemSelectedOld = -1;
                }
            }

            // select if index is valid
            Choice? choiceLoop = null;
            // Maps the index back to its Choice object; an index of -1 matches nothing, leaving
            // choiceLoop null and clearing the selection.
            foreach (Choice choiceloop in m_lchoice)
            {
                if (m_corecontrolcombobox.Items.IndexOf(choiceloop) == iItemSelectedOld)
                {
                    choiceLoop = choiceloop;
                    break;
                }
            }

            // even if we set to null, UI never shows null
            // because a blank item will not exist when app is not null
            m_corecontrolcombobox.SelectedItem = choiceLoop;
        }
        /// <summary>
        /// Returns false only when a real program is selected whose key equals the config's AppKey.
        /// It returns true when Fill has not run, when the config type is neither Program nor
        /// Default, when nothing is selected, or when the selection differs, and only that last
        /// case writes into a_actioninfo.
        /// </summary>
        public bool GetIfSelectionDifferent(ref ActionInfo a_actioninfo, bool a_blOkIfNotProgram = false)
        {
            if (m_corecontrolcombobox == null)
            {
                return (true);
            }

            if ((a_actioninfo.Config.AppConfigType != drvletcore.CfgmgrDataConfig.ConfigType.Program) &&
                (a_actioninfo.Config.AppConfigType != drvletcore.CfgmgrDataConfig.ConfigType.Default))
            {
                string szMessage = "this is not a program config: " + a_actioninfo.Config.AppConfigType.ToString();
                // Logged as debug when the caller allows it or the list holds at most the browse
                // entry, otherwise as an error.
                if ((a_blOkIfNotProgram == true) || (m_corecontrolcombobox.Items.Count <= 1))
                {
                    drvletcore.Oslib.LogDebug(szMessage); // use debug, if no other apps to choose from - could be special case like a cmd
                }
                else
                {
                    drvletcore.Oslib.LogError(szMessage);    // app selection setup is not consistent with config type
                }


                return (true);
            }

            if ((m_corecontrolcombobox.SelectedIndex < 0) || (m_corecontrolcombobox.SelectedItem == null))
            {
                string szMessage = "nothing selected";
                if (m_corecontrolcombobox.Items.Count <= 1)
                {
                    drvletcore.Oslib.LogDebug(szMessage); // use debug, we did not run into a situation where this happens - no item
                }
                else
                {
                    drvletcore.Oslib.LogError(szMessage);    // app selection setup - we ran into this, not app selected, but apps exist
                }

                return (true);
            }

            // see if user wants to add a program
            if ((m_corecontrolcombobox.SelectedItem != null) && (((Choice)m_corecontrolcombobox.SelectedItem).Key == ""))
            {
                // Browsing can register and select a new program or, on cancel or failure,
                // reselect the entry for the current key, so the selection is read again below.
                ProgramBrowse(a_actioninfo.Config.AppKey);
            }

            // app may now have changed, check for change
            Choice? choice = (Choice?)m_corecontrolcombobox.SelectedItem;
            if ((choice != null) && (choice.Key == a_actioninfo.Config.AppKey))
            {
                return (false);
            }
            else
            {
                // Empty strings and a null program are stored when the selection ended up empty,
                // for instance when browsing fell back to a key no longer in the list.
                a_actioninfo.Config.AppKey = choice == null ? "" : choice.Key;
                a_actioninfo.AppSelectedProgram = choice?.Program;
                // The arguments come from the choice's Settings, which Set and UpdateSettings
                // maintain.
                a_actioninfo.Config.AppArgs = choice == null ? "" : choice.Settings;
                drvletcore.Oslib.LogDebug("program changed to: " + a_actioninfo.Config.AppKey);
                return (true);
            }
        }
        /// <summary>
        /// Loads a configuration into the list; every choice's Settings is blanked first so
        /// arguments belong only to the configured program.
        /// </summary>
        public void Set(drvletcore.CfgmgrDataConfig a_cfgmgrdataconfig)
        {
            foreach (Choice choice in m_lchoice)
            {
                choice.Settings = "";
            }
            // For other config types the first item is selected if it is a real program, and the
            // selection is cleared when only browse is there.
            if ((a_cfgmgrdataconfig.AppConfigType != drvletcore.CfgmgrDataConfig.ConfigType.Program) &&
                (a_cfgmgrdataconfig.AppConfigType != drvletcore.CfgmgrDataConfig.ConfigType.Default))
            {
                Choice? choice = null;
                if ((m_corecontrolcombobox != null) && (m_corecontrolcombobox.Items.Count > 0))
                {
                    choice = (Choice?)m_corecontrolcombobox.Items[0];
                }

                if ((choice != null) && (choice.Key != ""))
                {
                    drvletcore.Oslib.LogDebug("defaulting to first program");
                    if (m_corecontrolcombobox != null)
                    {
                        m_corecontrolcombobox.SelectedIndex = 0;
                    }
                }
                else
                {
                    drvletcore.Oslib.LogDebug("no program to default to");
                    if (m_corecontrolcombobox != null)
                    {
                        m_corecontrolcombobox.SelectedIndex = -1;
                    }
                }

                return;
            }
            drvletcore.Oslib.LogDebug("setting program to: " + a_cfgmgrdataconfig.AppKey);

            // Only the choice whose key matches gets the config's AppArgs and the selection; an
            // unknown key clears the selection.
            foreach (Choice choice in m_lchoice)
            {
                if (choice.Key != a_cfgmgrdataconfig.AppKey)
                {
                    continue;
                }
                choice.Settings = a_cfgmgrdataconfig.AppArgs;
                if (m_corecontrolcombobox != null)
                {
                    m_corecontrolcombobox.SelectedItem = choice;
                }
                drvletcore.Oslib.LogDebug("program set");
                return;
            }
            drvletcore.Oslib.LogDebug("program not found, so clear selection");
            if (m_corecontrolcombobox != null)
            {
                m_corecontrolcombobox.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Stores an argument string for one key, with null stored as an empty string; returns
        /// false when no choice has that key, for instance before Fill or after the program was
        /// unregistered.
        /// </summary>
        public bool UpdateSettings(string a_szKey, string a_szSettings)
        {
            drvletcore.Oslib.LogDebug("update settings for program: " + a_szKey);
            foreach (Choice choice in m_lchoice)
            {
                if (string.Equals(choice.Key, a_szKey) == false)
                {
                    continue;
                }

                choice.Settings = a_szSettings == null ? "" : a_szSettings;
                drvletcore.Oslib.LogDebug("program set");
                return (true);
            }
            drvletcore.Oslib.LogError("program settings not retained");
            return (false);
        }

        /// <summary>
        /// Lets the user pick an executable, registers it if the file exists, reloads the list
        /// keeping settings, and selects the new key. On cancel, a missing file or an empty
        /// returned key, the entry for a_szKeyCurrent is selected instead, or nothing if that key
        /// is absent.
        /// </summary>
        private void ProgramBrowse(string a_szKeyCurrent)
        {
            string? szKey = a_szKeyCurrent;

            drvletcore.Oslib.LogDebug("browse for program folder");
            if (m_corecontrolcombobox == null)
            {
                drvletcore.Oslib.LogError("programmer error - combox not set");
                return;
            }

            // browse for program
            using (OpenFileDialog dlg = new OpenFileDialog())
            {

                dlg.Title = Resources.Strings.ActionProgramSelectTitle;
                dlg.DefaultExt = ".exe";
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    drvletcore.Oslib.LogDebug("user cancelled browse");
                }
                else
                {
                    drvletcore.Oslib.LogDebug("user picked folder: " + dlg.FileName);

                    // The chosen path is checked on disk before registration; a missing file shows
                    // an error and leaves the list untouched.
                    if (drvletcore.OslibFile.Exists(dlg.FileName) == false)
                    {
                        string szErr = string.Format(Resources.Strings.ErrorActionProgramMissing, dlg.FileName);
                        drvletcore.MessageBox.ShowErrorUi(szErr);
                    }
                    else
                    {
                        // add new item, re-filling
                        CfgmgrCore.ProgramRegister(dlg.FileName, out szKey);

                        // force reload of app
                        Fill(m_corecontrolcombobox, true);

                        // see if we set the key
                        if (String.IsNullOrEmpty(szKey))
                        {
                            szKey = a_szKeyCurrent;
                        }
                    }
                }

                // select if index is valid
                Choice? choiceLoop = null;
                // Ordinal match against the list rebuilt by Fill, so the object found is one
                // currently bound to the combo box.
                foreach (Choice choiceloop in m_lchoice)
                {
                    if (string.Equals(szKey, choiceloop.Key))
                    {
                        choiceLoop = choiceloop;
                        break;
                    }
                }

                // even if we set to null, UI never shows null
                // because a blank item will not exist when app is not null
                m_corecontrolcombobox.SelectedItem = choiceLoop;
            }
        }


        /// <summary>
        /// Same instance throughout, because it is the combo box's DataSource; Fill clears and
        /// refills it instead of replacing it.
        /// </summary>
        readonly List<Choice> m_lchoice = new List<Choice>();
        /// <summary>
        /// Set by Fill; null until then, which each method checks.
        /// </summary>
        private drvletcore.CoreControlComboBox? m_corecontrolcombobox;
    }
}

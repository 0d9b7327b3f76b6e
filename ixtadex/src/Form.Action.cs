/*
 * Lists a scanner model's configs and lets the user add, edit, delete and reorder them, writing
 * each change through CfgmgrCore. The list on the left calls back into this form: a selection goes
 * through SelectedHandler to ActionSet, which keeps the stored config in m_actioninfoOrig and
 * edits a clone in m_actioninfoCur. Each control handler changes only m_actioninfoCur and then
 * calls SaveCancelEnabled, which compares the two to decide whether Save and Cancel appear.
 * ActionSave, Delete_Click and MoveHandler reload m_actioninfoList from the model directory,
 * refresh the list and notify the caller's delegate. The m_blLoading flag makes the combo-box
 * handlers ignore events while choices are being filled. ConnectionChanged disables the form when
 * the scanner goes away and offers a retry, closing any plug-in window first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Oslib = drvletcore.Oslib;
using MessageBoxModaless = drvletcore.MessageBoxModaless;

namespace ixtadex
{
// The UI for creating/updating/deleting configs.
public class FormMain : drvletcore.FormCore
    {
    // Type of plug-in.
    private enum PlugInShowing
        {
        /// <summary>
        /// No plug-in window is open, and ClosePlugin does nothing in this state.
        /// </summary>
        None,
        /// <summary>
        /// Set while AppDrvletConfig_Clicked is blocked in m_pluginAppDrvlet.Open, so that
        /// ClosePlugin closes the app plug-in.
        /// </summary>
        App,
        /// <summary>
        /// Set while IpConfig_Clicked is blocked in m_pluginIpDrvlet.Open, so that ClosePlugin
        /// closes the image-processing plug-in.
        /// </summary>
        Ip
        };
    
    // Currently selected Config.
    private ActionInfo m_actioninfoCur = new ActionInfo();
    
    // Config to edit.
    private ActionInfo m_actioninfoOrig;
    
    // True if loading (avoids inadvertent control functions).
    private bool m_blLoading = true;
    
    // True if adding an item.
    private bool m_blAdding;
    
    // Used to track what was selected before the add was elected.
    private ActionInfo m_actioninfoPrevSelection;
    
    // Used to prevent inadvertent calling of program change.
    private bool m_blProgramChange;
    
    // True if a plugin is showing.
    private PlugInShowing m_pluginshowing = PlugInShowing.None;
    
    // Choices lists.
    private readonly AppTypeChoices m_apptypechoices = new AppTypeChoices();
    /// <summary>
    /// Fills the drvlet app combo box from the model directory in ActionLoad. Its UpdateSettings
    /// stores the settings that the app plug-in hands back.
    /// </summary>
    private readonly AppDrvletChoices m_appdrvletchoices = new AppDrvletChoices();
    /// <summary>
    /// Fills the program combo box and sets the program for a config. It deletes entries through
    /// DelegateDeleteProgram, and its UpdateSettings stores argument text against a program key.
    /// </summary>
    private readonly AppProgramChoices m_appprogramchoices = new AppProgramChoices();
    /// <summary>
    /// Fills the image-processing combo box. AppChanged is called on it whenever the app type,
    /// drvlet app or program changes, because those handlers pass it the edited config.
    /// </summary>
    private readonly IpDrvletChoices m_ipdrvletchoices = new IpDrvletChoices();
    
    // Plug-ins.
    private readonly Plugin m_pluginAppDrvlet = new Plugin();
    /// <summary>
    /// Each plug-in is opened by a blocking Open call. It is closed early by ClosePlugin or when
    /// the matching combo selection changes, and disposed in ActionDispose.
    /// </summary>
    private readonly Plugin m_pluginIpDrvlet = new Plugin();
    
    // Model directory.
    private readonly string m_szModelDir;

    // Maximum number of buttons.
    private readonly int m_iMaxButtons;
    
    // Delegate to notify caller of changes to configs.
    public delegate void ConfigChangeDelegate(String a_szModelDir);
    /// <summary>
    /// Invoked with the model directory after every save attempt, move and delete, including ones
    /// that failed.
    /// </summary>
    private readonly ConfigChangeDelegate m_configchangedelegate;

    // OCP graphic dimensions.
    private readonly int m_iGraphicWidth;
    /// <summary>
    /// The width and height are used only to open FormGraphic.
    /// </summary>
    private readonly int m_iGraphicHeight;
    
    // List of configs.
    private readonly ActionInfoList m_actioninfolist = new ActionInfoList();
    
    // True if this is a read-only scanner.
    private readonly bool m_blReadOnly;
    
    // True if the scanner was not connected when this form was opened.
    private readonly bool m_blNotConnectedAtOpen;
    

    //--------------------------------------------------------------------------
    // Constructor.
    public FormMain(CfgmgrCoreModel a_cfgmgrcoremodel,
                    ConfigChangeDelegate a_configchangedelegate,
                    bool a_blReadOnly)
        {
        // The model directory is the key for every CfgmgrCore call and every choices fill in this
        // form.
        m_szModelDir = a_cfgmgrcoremodel.ModelDir;

        // ActionSetFromCur compares this with the number of buttons already mapped in
        // m_actioninfolist.
        m_iMaxButtons = a_cfgmgrcoremodel.MaxButtons;
        // May be null, since every invocation uses the null-conditional operator.
        m_configchangedelegate = a_configchangedelegate;
        
        m_iGraphicWidth = a_cfgmgrcoremodel.OcpGraphicWidth;
        m_iGraphicHeight = a_cfgmgrcoremodel.OcpGraphicHeight;

        // Read-only mode is applied in several places. ActionSetFromCur uses it for the button
        // toggle, ControlsSyncApp and ControlsSyncIp use it to gate the configure buttons,
        // FormMain_Shown uses it to disable the panels, and the plug-in settings handlers then
        // refuse to store settings.
        m_blReadOnly = a_blReadOnly;
        // When the scanner was not connected at construction, ConnectionChanged ignores every later
        // connect or disconnect for the life of the form.
        m_blNotConnectedAtOpen = !a_cfgmgrcoremodel.Connected;
        
        // Create the UI.
        InitializeComponent();
        Icon = Program.GetTrayIcon(false);
        // The title shows the model's display name in place of the designer's placeholder text.
        Text = a_cfgmgrcoremodel.DisplayName;
        
        // Set up images.
        m_corecontroltoolbuttonAdd.ImageNormal =
            drvletcore.Properties.Resources.Add;
        m_corecontroltoolbuttonAdd.ImageFocus =
            drvletcore.Properties.Resources.AddFocus;
        m_corecontroltoolbuttonAdd.ImageHover =
            drvletcore.Properties.Resources.AddHover;
        m_corecontroltoolbuttonAdd.ImagePressed =
            drvletcore.Properties.Resources.AddPressed;
        m_corecontroltoolbuttonAdd.ImageDisabled =
            drvletcore.Properties.Resources.AddDisabled;
        SetToolTip(m_corecontroltoolbuttonAdd,
                   Resources.Strings.ButtonAdd);
        m_corecontroltoolbuttonDelete.ImageNormal =
            drvletcore.Properties.Resources.Delete;
        m_corecontroltoolbuttonDelete.ImageFocus =
            drvletcore.Properties.Resources.DeleteFocus;
        m_corecontroltoolbuttonDelete.ImageHover =
            drvletcore.Properties.Resources.DeleteHover;
        m_corecontroltoolbuttonDelete.ImagePressed =
            drvletcore.Properties.Resources.DeletePressed;
        m_corecontroltoolbuttonDelete.ImageDisabled =
            drvletcore.Properties.Resources.DeleteDisabled;
        SetToolTip(m_corecontroltoolbuttonDelete,
                   Resources.Strings.ButtonDelete);
        m_corecontroltoolbuttonSave.ImageNormal =
            drvletcore.Properties.Resources.Save;
        m_corecontroltoolbuttonSave.ImageFocus =
            drvletcore.Properties.Resources.SaveFocus;
        m_corecontroltoolbuttonSave.ImageHover =
            drvletcore.Properties.Resources.SaveHover;
        m_corecontroltoolbuttonSave.ImagePressed =
            drvletcore.Properties.Resources.SavePressed;
        m_corecontroltoolbuttonSave.ImageDisabled =
            drvletcore.Properties.Resources.SaveDisabled;
        SetToolTip(m_corecontroltoolbuttonSave,
                   Resources.Strings.ButtonSave);
        m_corecontroltoolbuttonCancel.ImageNormal =
            drvletcore.Properties.Resources.Cancel;
        m_corecontroltoolbuttonCancel.ImageFocus =
            drvletcore.Properties.Resources.CancelFocus;
        m_corecontroltoolbuttonCancel.ImageHover =
            drvletcore.Properties.Resources.CancelHover;
        m_corecontroltoolbuttonCancel.ImagePressed =
            drvletcore.Properties.Resources.CancelPressed;
        m_corecontroltoolbuttonCancel.ImageDisabled =
            drvletcore.Properties.Resources.CancelDisabled;
        SetToolTip(m_corecontroltoolbuttonCancel,
                   drvletcore.FormResources.String("ButtonCancel"));
        
        // Set text.
        m_corecontrollabelsectionName.Text =
            Resources.Strings.ConfigNameLabel;
        m_corecontrollabelsectionAppType.Text =
            Resources.Strings.AppTypeLabel;
        m_corecontroltoggleButton.TextChecked =
            Resources.Strings.ScannerButtonChecked;
        m_corecontroltoggleButton.TextUnChecked =
            Resources.Strings.ScannerButtonUnchecked;
        m_corecontroltoggleMenu.TextChecked =
            Resources.Strings.ShowInMenuChecked;
        m_corecontroltoggleMenu.TextUnChecked =
            Resources.Strings.ShowInMenuUnchecked;
        m_corecontrollabelsectionAppDrvlet.Text =
            Resources.Strings.AppDrvletLabel;
        m_corecontrolbuttonAppDrvlet.Text =
            Resources.Strings.AppDrvletButton;
        m_corecontrollabelsectionAppProgram.Text =
            Resources.Strings.AppProgramLabel;
        m_corecontrollabelsettingAppArgs.Text =
            Resources.Strings.AppProgramArgsLabel;
        m_corecontrollabelsectionIp.Text =
            Resources.Strings.IpLabel;
        m_corecontrolbuttonIp.Text =
            Resources.Strings.IpButton;
        m_corecontrollabelsectionGraphic.Text =
            Resources.Strings.GraphicLabel;
        m_corecontrolbuttonGraphic.Text =
            Resources.Strings.GraphicButton;
        // The designer left the list with Selected set to null, so at this point Add is enabled
        // and Delete is disabled.
        AddDeleteEnabled();

        // Setup the action UI.
        ActionInit();
        // ActionInit ran while m_blLoading was still true from its initializer, so filling the
        // app-type combo could not run AppType_SelectedIndexChanged logic. ActionLoad fills the
        // remaining combos and then clears the flag.
        ActionLoad();
        
        // Set up the available configs.
        m_actioninfolist.Refresh(m_szModelDir);
        // The config list is refreshed from storage before Fill so the control has entries.
        // SelectedHandler shows a config, SelectionAllowedHandler can veto a selection change
        // while an edit is pending, and MoveHandler with MoveAllowedHandler performs and gates
        // reordering.
        m_usercontrolactionlist.Fill(m_actioninfolist,
                                     SelectedHandler,
                                     SelectionAllowedHandler,
                                     MoveHandler,
                                     MoveAllowedHandler);
        }

    
    /// <summary>
    /// Re-reads the model's connection state and, unless the scanner was absent when the form
    /// opened, enables or disables the window to match. When connected, any modeless retry box is
    /// hidden. When disconnected, the open plug-in is closed and a modeless Retry/Cancel box is
    /// shown; its answer comes back through DisconnectButtonPressed, which may call this method
    /// again.
    /// </summary>
    public void ConnectionChanged()
        {
        // See if the scanner is connected.
        CfgmgrCoreModel cfgmgrcoremodel =
            CfgmgrCore.ModelGet(m_szModelDir);
        bool blConnected;
        // A model that can no longer be found is treated the same as a disconnected scanner.
        if (cfgmgrcoremodel == null)
            {
            Oslib.LogInfo("config model not found: " + m_szModelDir);
            blConnected = false;
            }
            else
            if (cfgmgrcoremodel.Connected == false)
                {
                Oslib.LogInfo("***scanner disconnected: " + m_szModelDir);
                blConnected = false;
                }
                else
                {
                Oslib.LogInfo("***scanner connected: " + m_szModelDir);
                blConnected = true;
                }
        
        // If the scanner was not connected when this dialog was opened, do nothing.
        if (m_blNotConnectedAtOpen == true)
            {
            // The state is computed and logged before this check, so the log records every change
            // even when the change is then ignored.
            Oslib.LogInfo("ignoring connection change because scanner " +
                          "was not connected when dialog was opened");
            return;
            }
        
        // Disable or enable the window.
        Invoke((MethodInvoker)delegate ()
            {
            // Invoke runs the Enabled change on the thread that owns the form's window handle, so
            // this method works even when it is called from another thread.
            Enabled = blConnected;
            });
        if (blConnected == true)
            {
            // If the scanner is connected, hide any connect retry
            // window.  The user did not escape out of this form, so
            // it is ok to destroy it.
            MessageBoxModaless.Hide();
            return;
            }
        
        // Close any plugins.
        ClosePlugin();

        // Disconnected message.
        MessageBoxModaless.ShowRetryCancel(
            this,
            drvletcore.FormResources.String("StatusDisconnected"),
            DisconnectButtonPressed,
            false,
            MessageBoxIcon.Error);
        }
    
    
    // Force the UI closed.
    protected override void Stop()
        {
        // The order matters. The plug-in is closed first, then Cancel_Click reassigns the list
        // selection, then Close raises FormClosing, where FormMain_FormClosing can still refuse if
        // an edit is pending.
        Oslib.LogDebug("formcore - " + Name + " was forced closed");
        
        // Close the plugin.
        ClosePlugin();

        // Cancel any edit.
        Cancel_Click(null, EventArgs.Empty);
        
        // Close this window.
        Close();
        }


    // Keyboard processing.
    protected override bool ProcessCmdKey(ref System.Windows.Forms.Message a_msg,
                                          System.Windows.Forms.Keys a_keys)
        {
        // Delete and Insert act only when the focus is on the config list or its add/delete
        // buttons, so these keys still edit text in the name and argument boxes. Checking the
        // toolbutton's Enabled and Visible makes the keys follow the same rules as the mouse.
        if (a_keys == Keys.Delete &&
            m_corecontroltoolbuttonDelete.Enabled == true &&
            m_corecontroltoolbuttonDelete.Visible == true &&
            FocusOnLeftSide() == true)
            {
            Delete_Click(null, EventArgs.Empty);
            return true;
            }
        
        if (a_keys == Keys.Insert &&
            m_corecontroltoolbuttonAdd.Enabled == true &&
            m_corecontroltoolbuttonAdd.Visible == true &&
            FocusOnLeftSide() == true)
            {
            Add_Click(null, EventArgs.Empty);
            return true;
            }
        
        // Escape cancels an edit only while Cancel is visible and enabled, which is
        // SaveCancelEnabled's mark of a pending edit.
        if (a_keys == Keys.Escape &&
            m_corecontroltoolbuttonCancel.Enabled == true &&
            m_corecontroltoolbuttonCancel.Visible == true)
            {
            // Don't handle escape while on a drop-down.
            if (ActiveControl is ComboBox)
                {
                // While a combo box's list is dropped down, Escape is left to the base class so it
                // closes the drop-down instead of discarding the edit.
                ComboBox comboboxCur =
                    (ComboBox)ActiveControl;
                if (comboboxCur.DroppedDown == false)
                    {
                    Cancel_Click(null, EventArgs.Empty);
                    return true;
                    }
                }
             else
                {
                // Not on the combo box, handle the escape.
                Cancel_Click(null, EventArgs.Empty);
                return true;
                }
            }
        
        // Keys not handled above, including Escape on an open drop-down, get the normal
        // processing.
        return base.ProcessCmdKey(ref a_msg, a_keys);
        }


    // Initialize the action UI.
    public void ActionInit()
        {
        // Nothing is showing yet.
        m_tablelayoutpanelAction.Visible = false;
        // Passing true hides Save and Cancel. Through AddDeleteEnabled(false) this also re-enables
        // Add.
        SaveCancelEnabled(true);
        
        // Fill the application types.
        m_apptypechoices.Fill(m_corecontrolcomboboxAppType);
        
        // Allow programs to be deleted from their list.
        m_corecontrolcomboboxAppProgram.CallbackDelete = DelegateDeleteProgram;
        }


    // Load the choices lists.
    public void ActionLoad()
        {
        // Raising the flag makes every SelectedIndexChanged handler return early while the combos
        // are refilled, so filling a list is not taken as a user edit of m_actioninfoCur.
        m_blLoading = true;
        m_appdrvletchoices.Fill(m_szModelDir, m_corecontrolcomboboxAppDrvlet);
        m_ipdrvletchoices.Fill(m_szModelDir, m_corecontrolcomboboxIpDrvlet);
        m_appprogramchoices.Fill(m_corecontrolcomboboxAppProgram, false);
        m_blLoading = false;
        }


    // Release the plug-ins.
    public void ActionDispose()
        {
        // The flag is reset first, so a later ClosePlugin finds None and makes no Close call on a
        // disposed plug-in.
        m_pluginshowing = PlugInShowing.None;
        m_pluginAppDrvlet.Dispose();
        m_pluginIpDrvlet.Dispose();
        }


    // Start adding a new config.
    public bool ActionAdd()
        {
        // Remember what was selected, in case the add is cancelled.
        m_blAdding = true;
        // Cancel_Click restores this saved selection if the add is abandoned.
        m_actioninfoPrevSelection = m_usercontrolactionlist.Selected;
        m_usercontrolactionlist.SelectionClearOnly();
        m_tablelayoutpanelAction.Visible = true;
        
        // Start with a drvlet app config.
        m_actioninfoOrig = null;
        // A new config starts unmapped (Button 0), as a drvlet app using the first drvlet choice.
        // If there are no drvlet choices, AppSelectedDrvlet stays null and AppKey is not set.
        m_actioninfoCur = new ActionInfo();
        m_actioninfoCur.Config.Button = 0;
        m_actioninfoCur.Config.AppConfigType =
            drvletcore.CfgmgrDataConfig.ConfigType.Drvlet;
        m_actioninfoCur.AppSelectedDrvlet = m_appdrvletchoices.GetFirst();
        if (m_actioninfoCur.AppSelectedDrvlet != null)
            {
            m_actioninfoCur.Config.AppKey =
                m_actioninfoCur.AppSelectedDrvlet.Key;
            }
        
        // Show it.
        bool blResult = ActionSetFromCur();
        // ActionSetFromCur always returns true, so ShowInMenu is always turned on here, but only
        // after the controls have already been filled from the config.
        if (blResult == true)
            {
            m_actioninfoCur.ShowInMenu = true;
            }
        // Focus goes to the name box so the new config's name can be typed at once.
        m_corecontroltextboxName.Focus();
        return blResult;
        }


    // Show a config, or hide the details if there is none.
    public bool ActionSet(ActionInfo a_actioninfo)
        {
        // Any selection from the list ends add mode, so a later Save updates an entry instead of
        // adding one.
        m_blAdding = false;
        m_tablelayoutpanelAction.Visible = a_actioninfo != null;
        // With no config, the details are hidden and Save/Cancel are forced hidden, while
        // m_actioninfoCur and m_actioninfoOrig keep their previous values.
        if (a_actioninfo == null)
            {
            SaveCancelEnabled(true);
            return true;
            }
        
        // Edit a copy of it.
        m_actioninfoOrig = a_actioninfo;
        // Edits go to a clone. m_actioninfoOrig keeps the stored version so SaveCancelEnabled can
        // compare against it and Cancel_Click can reselect it.
        m_actioninfoCur = ActionInfo.Clone(a_actioninfo);
        return ActionSetFromCur();
        }


    // Update the controls from the current config.
    private bool ActionSetFromCur()
        {
        // Setting the name text raises Name_TextChanged. That handler finds the text equal to the
        // config's name and returns without marking an edit.
        m_corecontroltextboxName.Text = m_actioninfoCur.Config.Name;
        m_apptypechoices.Set(m_actioninfoCur.Config);
        m_corecontroltoggleButton.Checked = m_actioninfoCur.Config.Button != 0;
        m_corecontroltoggleMenu.Checked = m_actioninfoCur.ShowInMenu;
        
        // If all the buttons are used, only allow unmapping.
        if (m_actioninfolist.Buttons >= m_iMaxButtons)
            {
            // For example, with four buttons allowed and four mapped, a mapped config's toggle
            // stays enabled so it can be unmapped, while an unmapped config's toggle is disabled.
            m_corecontroltoggleButton.Enabled =
                m_corecontroltoggleButton.Checked;
            }
         else
            {
            // Below the limit, the toggle's state depends only on read-only mode.
            m_corecontroltoggleButton.Enabled = !m_blReadOnly;
            }
        
        // Application.
        m_appprogramchoices.Set(m_actioninfoCur.Config);
        // A program that takes no arguments shows an empty box, not text left over from the
        // previous config.
        if (m_actioninfoCur.Config.AppArgsAllowed == true)
            {
            m_corecontroltextboxAppArgs.Text = m_actioninfoCur.Config.AppArgs;
            }
         else
            {
            m_corecontroltextboxAppArgs.Text = "";
            }
        m_appdrvletchoices.Set(m_actioninfoCur.Config);
        // ControlsSyncApp runs after the app choices are set, because it reads AppSelectedDrvlet
        // and the Required flags from m_actioninfoCur.
        ControlsSyncApp();
        
        // Image processing.
        m_ipdrvletchoices.Set(m_actioninfoCur, ref m_blLoading);
        // The ip choice setter receives m_blLoading by reference, so it is able to change the flag
        // that guards the change handlers.
        ControlsSyncIp();
        
        // Graphic.
        m_pictureboxGraphic.Image = m_actioninfoCur.Config.GraphicImage;
        // The picture box is hidden when the config has no image.
        m_pictureboxGraphic.Visible = m_pictureboxGraphic.Image != null;
        
        // With no argument, Save/Cancel show only while adding or when the copy differs from the
        // original.
        SaveCancelEnabled();
        // This method has no failure path, so its result is always true.
        return true;
        }


    // Check if it's ok to exit the edit action.
    private bool ActionBeingEdited(bool a_blPromptAllowed)
        {
        // If no UI or it's currently disabled, exit.
        if (m_corecontroltoolbuttonCancel.Visible == false ||
            m_corecontroltoolbuttonCancel.Enabled == false)
            {
            // No visible, enabled Cancel button means no pending edit. False here means the caller
            // may proceed.
            Oslib.LogDebug("editing config - no");
            return false;
            }
        
        // If can't prompt, don't.
        if (a_blPromptAllowed == false)
            {
            Oslib.LogDebug("editing config - yes, but do not prompt");
            // Callers that must not show a dialog, such as MoveAllowedHandler, get true and are
            // therefore blocked whenever an edit is pending.
            return true;
            }
        
        // Prompt.
        Oslib.LogDebug("editing config - yes, so prompt");
        // The answers map as follows: Yes saves, No discards, and Cancel stays in the edit.
        DialogResult dialogresult =
            drvletcore.MessageBox.ShowYesNoCancelWarning(
                Resources.Strings.ActionUnsavedChanges);
        if (dialogresult == DialogResult.Cancel)
            {
            // Wants to cancel, do nothing.
            Oslib.LogDebug("editing config - yes - user doesn't want to continue");
            // True keeps the user in the edit, so the selection change, add, delete or close that
            // asked is refused.
            return true;
            }
        
        if (dialogresult == DialogResult.No)
            {
            // Do not save, then cancel.
            Oslib.LogDebug("editing config - yes - do not save changes then continue");
            // Cancel_Click reassigns the original or previous selection, and returning false lets
            // the caller go on.
            Cancel_Click(null, new EventArgs());
            return false;
            }
        
        // Save.
        Oslib.LogDebug("editing config - yes - save changes then continue");
        // ActionSave returns true on success. A successful save therefore yields false (free to
        // continue), and a failed save yields true, which keeps the edit open.
        return !ActionSave();
        }


    // Close the plugin.
    private void ClosePlugin()
        {
        // Only the plug-in recorded as showing is closed, and the flag is cleared in every case.
        switch (m_pluginshowing)
            {
            case PlugInShowing.App:
                Oslib.LogDebug("formcore - force app plugin closed");
                m_pluginAppDrvlet.Close();
                break;

            case PlugInShowing.Ip:
                Oslib.LogDebug("formcore - force ip plugin closed");
                m_pluginIpDrvlet.Close();
                break;
            }
        
        // Flag that the plugin is not showing.
        m_pluginshowing = PlugInShowing.None;
        }

    
    // Callback for determining if an application can be deleted.
    private bool DelegateDeleteProgram(
        drvletcore.CoreControlComboBox corecontrolcomboboxNew,
        int iIndex,
        object objectItem)
        {
        // Determine config to check.
        string szConfigKey = m_actioninfoOrig == null
            ? m_actioninfoCur.Config.AppKey
            : m_actioninfoOrig.Config.AppKey;
        
        // Do it.
        m_appprogramchoices.Delete(objectItem,
                                   szConfigKey,
                                   ref m_blLoading);
        
        // Done.
        return true;
        }


    // Call when the edit controls should be locked or enabled.
    private void SaveCancelEnabled(bool a_blHide = false)
        {
        // Enable or disable the controls.
        bool blEnable = !(a_blHide == true ||
                          (m_blAdding == false &&
                           m_actioninfoCur.Equals(m_actioninfoOrig)));
        // Example: for an existing config with nothing changed, Equals is true, so blEnable is
        // false and Save/Cancel vanish. After a rename, Equals is false and both appear. While
        // adding, blEnable is true unless a_blHide is set.
        if (blEnable == false)
            {
            // Hidden buttons are also disabled. ActionBeingEdited and ProcessCmdKey read exactly
            // this state to decide that no edit is pending.
            m_corecontroltoolbuttonSave.Visible = false;
            m_corecontroltoolbuttonCancel.Visible = false;
            
            m_corecontroltoolbuttonSave.Enabled = false;
            m_corecontroltoolbuttonCancel.Enabled = false;
            }
         else
            {
            m_corecontroltoolbuttonSave.Visible = true;
            m_corecontroltoolbuttonCancel.Visible = true;

            // Save is offered only for a config whose Valid is true, while Cancel is always
            // available during an edit.
            m_corecontroltoolbuttonSave.Enabled =
                m_actioninfoCur.Valid;
            m_corecontroltoolbuttonCancel.Enabled = true;
            }
        
        // Update add and delete since clear is done when this method is called.
        AddDeleteEnabled(blEnable);
        }


    // Update the app screen area.
    private void ControlsSyncApp()
        {
        // Start with what's required.
        m_tablelayoutpanelAppDrvlet.Visible =
            m_actioninfoCur.AppDrvletRequired;
        // The configure button needs three things: a required drvlet app, a selected drvlet, and a
        // drvlet that reports AppUi.
        m_corecontrolbuttonAppDrvlet.Visible =
            m_actioninfoCur.AppDrvletRequired &&
            m_actioninfoCur.AppSelectedDrvlet != null &&
            m_actioninfoCur.AppSelectedDrvlet.AppUi;
        m_tablelayoutpanelAppProgram.Visible =
            m_actioninfoCur.AppProgramRequired;
        
        // Update controls with what's allowed.
        m_tablelayoutpanelAppArgs.Visible =
            m_actioninfoCur.Config.AppArgsAllowed;
        // Each toggle is shown only when the config allows it. MapButton_Click and
        // MenuButton_Click check the same flags before acting.
        m_corecontroltoggleButton.Visible =
            m_actioninfoCur.Config.ButtonAllowed;
        m_corecontroltoggleMenu.Visible =
            m_actioninfoCur.ShowInMenuMenuAllowed;

        // Disable the app configure button for read-only confgis.
        if (m_blReadOnly == true &&
            m_actioninfoCur.AppSelectedDrvlet != null)
            {
            // In read-only mode, the configure button stays usable only for a drvlet whose
            // AppUiAdmin is set. Outside read-only mode, Enabled is not touched here.
            m_corecontrolbuttonAppDrvlet.Enabled =
                m_actioninfoCur.AppSelectedDrvlet.AppUiAdmin;
            }
        }


    // Update the ip screen area.
    private void ControlsSyncIp()
        {
        // Start with what's required.
        m_corecontrolbuttonIp.Visible =
            m_actioninfoCur.IpDrvletRequired &&
            m_actioninfoCur.IpSelectedDrvlet != null &&
            m_actioninfoCur.IpSelectedDrvlet.IpUi;

        // Disable the ip configure button for read-only configs.
        if (m_blReadOnly == true &&
            m_actioninfoCur.IpSelectedDrvlet != null)
            {
            // The same rule applies to the ip configure button, using IpUiAdmin.
            m_corecontrolbuttonIp.Enabled =
                m_actioninfoCur.IpSelectedDrvlet.IpUiAdmin;
            }
        }


    // Callback for saving the config.
    private void Save_Click(object sender, EventArgs e)
        {
        Oslib.LogDebug("save config");
        // The result is not needed here, because ActionSave shows its own error message.
        ActionSave();
        }
    
    
    // Save the config.
    // Returns false if it failed and the user was notified.
    private bool ActionSave()
        {
        // blError decides both which config is selected after the refresh and the value returned.
        bool blError = false;
        // In add mode a new entry is created in storage; otherwise the existing entry is updated
        // in place.
        if (m_blAdding == true)
            {
            // Attempt to add it.
            drvletcore.Core.Status coreStatus =
                CfgmgrCore.ScannerConfigAdd(m_szModelDir,
                                            m_actioninfoCur.Config);
            if (coreStatus != drvletcore.Core.Status.Success)
                {
                blError = true;
                
                String szError = Resources.Strings.ErrorActionAdd;
                // A Disabled status for a Default-type config gets a specific message built from
                // the chosen program's text and the app-type label. Every other failure uses the
                // generic add error.
                if (coreStatus == drvletcore.Core.Status.Disabled &&
                    m_actioninfoCur.Config.AppConfigType ==
                    drvletcore.CfgmgrDataConfig.ConfigType.Default)
                    {
                    szError = String.Format(
                        Resources.Strings.ErrorActionAddDefault,
                        m_corecontrolcomboboxAppProgram.SelectedItem?.ToString(),
                        ixtadex.Resources.Strings.AppTypeLabel);
                    }

                drvletcore.MessageBox.ShowErrorUi(szError);
                }
            }
         else
            if (CfgmgrCore.ScannerConfigUpdate(m_szModelDir,
                                               m_actioninfoCur.Config) == false)
                {
                blError = true;
                
                drvletcore.MessageBox.ShowErrorUi(Resources.Strings.ErrorActionSave);
                }

        // Update config list.
        m_actioninfolist.Refresh(m_szModelDir);
        // The list is reloaded from storage even after a failure. On failure, no config is passed
        // for selection; on success, the new config is passed after an add and null after an
        // update.
        if (blError == true)
            {
            m_usercontrolactionlist.Refresh(m_actioninfolist, null, false);
            }
         else
            {
            m_usercontrolactionlist.Refresh(m_actioninfolist,
                                            m_blAdding ? m_actioninfoCur : null,
                                            true);
            }
        
        // Notify caller.
        m_configchangedelegate?.Invoke(m_szModelDir);
        
        // Done.
        return !blError;
        }

    
    // Callback for cancelling the config.
    private void Cancel_Click(object sender, EventArgs e)
        {
        Oslib.LogDebug("cancel config: " + m_blAdding.ToString());
        // Cancelling only reassigns the list's selection and does not change m_actioninfoCur
        // directly.
        if (m_blAdding == true)
            {
            m_usercontrolactionlist.Selected =
                m_actioninfoPrevSelection;
            }
         else
            {
            m_usercontrolactionlist.Selected =
                m_actioninfoOrig;
            }
        }


    // Callback when the config name changes.
    private void Name_TextChanged(object sender, EventArgs e)
        {
        if (m_blLoading == true)
            {
            return;
            }
        
        // Keep the name to a sane length.
        ValidateLength(m_corecontroltextboxName, 75, true);
        // ValidateLength first holds the name to 75 characters. An unchanged name then returns
        // early, so refilling the box does not count as an edit.
        if (String.Equals(m_actioninfoCur.Config.Name,
                          m_corecontroltextboxName.Text))
            {
            return;
            }
        
        // The name is copied into the edited clone only, and the stored config is untouched until
        // Save.
        m_actioninfoCur.Config.Name = m_corecontroltextboxName.Text;
        SaveCancelEnabled();
        }


    // Callback when the application type changes.
    private void AppType_SelectedIndexChanged(object sender, EventArgs e)
        {
        if (m_blLoading == true)
            {
            return;
            }
        
        Oslib.LogDebug("app type changed");
        // The config is passed by reference and may be replaced, and a false result stops the
        // handler here.
        if (m_apptypechoices.GetIfSelectionDifferent(ref m_actioninfoCur) == false)
            {
            return;
            }
        
        // Update the choices that depend on the type.
        m_appdrvletchoices.GetIfSelectionDifferent(ref m_actioninfoCur, true);
        // After a type change, the drvlet and program choices are re-read with true as the second
        // argument. The ip choices are then told the app changed, and only after that are
        // Save/Cancel and the app section refreshed.
        m_appprogramchoices.GetIfSelectionDifferent(ref m_actioninfoCur, true);
        m_ipdrvletchoices.AppChanged(m_actioninfoCur, ref m_blLoading);
        SaveCancelEnabled();
        ControlsSyncApp();
        }


    // Callback when the scanner button toggle is clicked.
    private void MapButton_Click(object sender, EventArgs e)
        {
        // Clicks are ignored for configs that do not allow buttons; the toggle is hidden for them
        // as well.
        if (m_actioninfoCur.Config.ButtonAllowed == false)
            {
            Oslib.LogDebug("map button clicked: not allowed");
            return;
            }
        
        if (m_corecontroltoggleButton.Checked == false)
            {
            // Zero means no scanner button is mapped, which is also how ActionSetFromCur derives
            // the toggle's checked state.
            m_actioninfoCur.Config.Button = 0;
            Oslib.LogDebug("map button clicked: unchecked");
            }
         else
            if (m_actioninfoOrig != null &&
                m_actioninfoOrig.Config.Button != 0)
                {
                // Go back to the number it had.
                m_actioninfoCur.Config.Button = m_actioninfoOrig.Config.Button;
                // Re-checking the toggle on an existing config restores the button number it was
                // saved with.
                Oslib.LogDebug(
                    "map button clicked: checked - go back to original number: " +
                    m_actioninfoCur.Config.Button.ToString());
                }
             else
                {
                // Flag that it needs a number.
                m_actioninfoCur.Config.Button = int.MaxValue;
                // int.MaxValue marks a config that should get a button but has no number yet.
                Oslib.LogDebug(
                    "map button clicked: checked - needs to be assigned a number");
                }
        SaveCancelEnabled();
        }


    // Callback when the show in menu toggle is clicked.
    private void MenuButton_Click(object sender, EventArgs e)
        {
        if (m_actioninfoCur.ShowInMenuMenuAllowed == false)
            {
            Oslib.LogDebug("menu button clicked: not allowed");
            return;
            }
        
        // The toggle's new state is copied into the clone, and SaveCancelEnabled then decides
        // whether this is an edit.
        m_actioninfoCur.ShowInMenu = m_corecontroltoggleMenu.Checked;
        Oslib.LogDebug("map button clicked: " +
                       m_actioninfoCur.ShowInMenu.ToString());
        SaveCancelEnabled();
        }


    // Callback when the drvlet app changes.
    private void AppDrvlet_SelectedIndexChanged(object sender, EventArgs e)
        {
        if (m_blLoading == true)
            {
            return;
            }
        
        Oslib.LogDebug("drvlet app changed");
        // Unlike the app-type handler, false is passed here as the second argument.
        if (m_appdrvletchoices.GetIfSelectionDifferent(ref m_actioninfoCur, false) == false)
            {
            return;
            }
        
        // The old plugin no longer applies.
        m_pluginshowing = PlugInShowing.None;
        m_pluginAppDrvlet.Close();
        
        // The ip choices depend on the app, so they are updated before Save/Cancel and the app
        // section are refreshed.
        m_ipdrvletchoices.AppChanged(m_actioninfoCur, ref m_blLoading);
        SaveCancelEnabled();
        ControlsSyncApp();
        }


    // Callback when the program changes.
    private void AppProgram_SelectedIndexChanged(object sender, EventArgs e)
        {
        if (m_blLoading == true)
            {
            return;
            }
        
        Oslib.LogDebug("program changed");
        // m_blProgramChange blocks a nested call while GetIfSelectionDifferent runs, in case that
        // call changes the program combo and raises this event again. The flag is cleared on both
        // exits.
        if (m_blProgramChange == true)
            {
            return;
            }
        
        m_blProgramChange = true;
        if (m_appprogramchoices.GetIfSelectionDifferent(ref m_actioninfoCur, false) == false)
            {
            m_blProgramChange = false;
            return;
            }
        m_blProgramChange = false;
        
        // Show the program's arguments.
        m_corecontroltextboxAppArgs.Text = m_actioninfoCur.Config.AppArgs;
        // The argument box was just loaded from the new program's stored arguments, and the ip
        // choices are then updated for the new app.
        m_ipdrvletchoices.AppChanged(m_actioninfoCur, ref m_blLoading);
        SaveCancelEnabled();
        ControlsSyncApp();
        }


    // Callback when the program arguments change.
    private void AppArgs_TextChanged(object sender, EventArgs e)
        {
        if (m_blLoading == true)
            {
            return;
            }
        
        // For programs without arguments the box is hidden and any change to its text is ignored.
        if (m_actioninfoCur.Config.AppArgsAllowed == false)
            {
            Oslib.LogDebug("this is an app choice that doesn't have args");
            return;
            }
        
        // Keep the arguments to a sane length.
        ValidateLength(m_corecontroltextboxAppArgs, 256, true);
        // ValidateLength limits arguments to 256 characters. Equal text returns early, so loading
        // the box does not count as an edit.
        if (String.Equals(m_actioninfoCur.Config.AppArgs,
                          m_corecontroltextboxAppArgs.Text))
            {
            return;
            }
        
        m_actioninfoCur.Config.AppArgs = m_corecontroltextboxAppArgs.Text;
        // The arguments are also stored against the program key in the program choices. A failure
        // there is reported, but the config keeps the new text and Save/Cancel are still
        // refreshed.
        if (!m_appprogramchoices.UpdateSettings(m_actioninfoCur.Config.AppKey,
                                                m_actioninfoCur.Config.AppArgs))
            {
            drvletcore.MessageBox.ShowErrorUi(
                Resources.Strings.ErrorActionProgramArgs);
            }
        SaveCancelEnabled();
        }

    
    // Show the app's drvlet hang UI.
    private void AppDrvletConfig_Clicked(object sender, EventArgs e)
        {
        // Verify this is a drvlet app.
        if (m_actioninfoCur.Config.AppConfigType !=
            drvletcore.CfgmgrDataConfig.ConfigType.Drvlet)
            {
            // Both checks only log and return, so the plug-in is opened only for a drvlet app that
            // has a key.
            Oslib.LogError("this is not a drvlet app");
            return;
            }
        
        // Verify it has a key.
        if (String.IsNullOrEmpty(m_actioninfoCur.Config.AppKey) == true)
            {
            Oslib.LogError("drvlet app has no key");
            return;
            }
        
        // The flag is set before the blocking Open. If ConnectionChanged or Stop runs while the
        // plug-in is up, ClosePlugin then closes the right one.
        Oslib.LogDebug("launch drvlet-app");
        
        // Flag that a plugin is showing.
        m_pluginshowing = PlugInShowing.App;
                
        // Create the drvlet object.
        drvletcore.CfgmgrDataDrvlet cfgmgrdatadrvlet =
            CfgmgrCore.ScannerDrvletGet(m_szModelDir,
                                        m_actioninfoCur.Config.AppKey);
                
        // Run it (blocking call).
        String szReply =
            m_pluginAppDrvlet.Open(m_szModelDir,
                                   true,
                                   cfgmgrdatadrvlet,
                                   m_actioninfoCur.Config,
                                   this, AppSettingsChangedHandler);
        // The reply carries an XML status. On failure the flag is cleared before the error is
        // shown, and ShowPlugInError adds any scanner status text.
        if (Oslib.XmlIsStatusSuccess(ref szReply) == false)
            {
            // Flag that the plugin is not showing.
            m_pluginshowing = PlugInShowing.None;
            
            // Display plugin error.
            ShowPlugInError(
                Resources.Strings.ErrorActionShowDrvletAppUi,
                szReply);
            return;
            }
        
        // Flag that the plugin is not showing.
        m_pluginshowing = PlugInShowing.None;
        }


    // Callback when app settings changes in a drvlet plugin.
    private void AppSettingsChangedHandler(
        drvletcore.CfgmgrDataDrvlet a_cfgmgrdatadrvlet,
        string a_szSettings)
        {
        // Called by the app plug-in through the delegate that was passed to Open.
        Oslib.LogDebug("updated drvlet app settings");
        
        // Update the cfgmgr data.
        if (m_blReadOnly == true)
            {
            Oslib.LogDebug(
                "read-only configs so settings not saved");
            return;
            }
        // Settings are stored in the drvlet choices under the drvlet's key. Only on success are
        // they copied into the edited config, with null becoming empty, which makes the config
        // differ from the original so Save and Cancel appear.
        if (!m_appdrvletchoices.UpdateSettings(
            a_cfgmgrdatadrvlet.Key,
            a_szSettings))
            {
            drvletcore.MessageBox.ShowErrorUi(
                Resources.Strings.ErrorActionDrvletAppSettings);
            }
        else
            {
            // Copy the settings so the save button is available.
            m_actioninfoCur.Config.AppSettings =
                (a_szSettings ?? "");
            }
        // This runs on every path, so the buttons match the current state even after an error or
        // in read-only mode.
        SaveCancelEnabled();
        }


    // Callback when the drvlet ip changes.
    private void Ip_SelectedIndexChanged(object sender, EventArgs e)
        {
        if (m_blLoading == true)
            {
            return;
            }
        
        Oslib.LogDebug("drvlet ip changed");
        if (m_ipdrvletchoices.GetIfSelectionDifferent(ref m_actioninfoCur) == false)
            {
            return;
            }
        
        // Unlike the app handler, this one refreshes the controls before closing the plug-in
        // opened for the previous choice.
        SaveCancelEnabled();
        ControlsSyncIp();
        
        // The old plugin no longer applies.
        m_pluginshowing = PlugInShowing.None;
        m_pluginIpDrvlet.Close();
        }

    
    // Show the ip's drvlet hang UI.
    private void IpConfig_Clicked(object sender, EventArgs e)
        {
        // Verify this is a drvlet ip.
        if (m_actioninfoCur.Config.IpConfigType !=
            drvletcore.CfgmgrDataConfig.ConfigType.Drvlet)
            {
            Oslib.LogError("this is not a drvlet ip");
            return;
            }
        
        // Verify it has a key.
        if (String.IsNullOrEmpty(m_actioninfoCur.Config.IpKey) == true)
            {
            Oslib.LogError("drvlet ip has no key");
            return;
            }
        
        // Create the drvlet object.
        drvletcore.CfgmgrDataDrvlet cfgmgrdatadrvlet =
            CfgmgrCore.ScannerDrvletGet(m_szModelDir,
                                        m_actioninfoCur.Config.IpKey);
        
        // On this path the drvlet is looked up before the flag is set, whereas the app path sets
        // the flag first.
        Oslib.LogDebug("launch drvlet-ip");
        
        // Flag that a plugin is showing.
        m_pluginshowing = PlugInShowing.Ip;
                
        // Run it (blocking call).
        String szReply =
            m_pluginIpDrvlet.Open(m_szModelDir,
                                  false,
                                  cfgmgrdatadrvlet,
                                  m_actioninfoCur.Config,
                                  this, IpSettingsChangedHandler);
        // As on the app path, a failed status clears the flag and shows the error with any scanner
        // status appended.
        if (Oslib.XmlIsStatusSuccess(ref szReply) == false)
            {
            // Flag that the plugin is not showing.
            m_pluginshowing = PlugInShowing.None;
            
            // Display plugin error.
            ShowPlugInError(
                Resources.Strings.ErrorActionShowDrvletIpUi,
                szReply);
            return;
            }
        
        // Flag that the plugin is not showing.
        m_pluginshowing = PlugInShowing.None;
        }


    // Callback when settings changes in a drvlet plugin.
    private void IpSettingsChangedHandler(
        drvletcore.CfgmgrDataDrvlet a_cfgmgrdatadrvlet,
        string a_szSettings)
        {
        // Called by the image-processing plug-in through the delegate that was passed to Open.
        Oslib.LogDebug("updated drvlet ip settings");
        
        // Update the cfgmgr data.
        if (m_blReadOnly == true)
            {
            Oslib.LogDebug("read-only configs so settings not saved");
            return;
            }
        // A successful store in the ip choices copies the settings into the edited config, with
        // null becoming empty. A failure shows an error and leaves the config unchanged.
        if (!m_ipdrvletchoices.UpdateSettings(
            a_cfgmgrdatadrvlet.Key,
            a_szSettings))
            {
            drvletcore.MessageBox.ShowErrorUi(
                Resources.Strings.ErrorActionDrvletIpSettings);
            }
        else
            {
            // Copy the settings so the save button is available.
            m_actioninfoCur.Config.IpSettings =
                (a_szSettings ?? "");
            }
        SaveCancelEnabled();
        }
    

    // Callback for showing the graphic editor.
    private void Graphic_Click(object sender, EventArgs e)
        {
        // The app key is passed only while adding; for an existing config an empty string is
        // passed. The editor runs modally.
        FormGraphic formgraphic =
            new FormGraphic(m_actioninfoCur.Config.Graphic,
                            m_blAdding ? m_actioninfoCur.Config.AppKey : "",
                            m_iGraphicWidth,
                            m_iGraphicHeight);
        // Any result other than OK leaves the config and the picture unchanged.
        if (formgraphic.ShowDialog() != DialogResult.OK)
            {
            return;
            }
        
        // User changed something.
        m_actioninfoCur.Config.Graphic =
            formgraphic.Graphic;
        // The preview is reloaded from the config's GraphicImage, and the picture box is hidden if
        // that is null.
        m_pictureboxGraphic.Image =
            m_actioninfoCur.Config.GraphicImage;
        m_pictureboxGraphic.Visible =
            m_pictureboxGraphic.Image != null;
        SaveCancelEnabled();
        }


    // Show a plug-in error, adding the scanner status if there is one.
    private static void ShowPlugInError(string a_szError, string a_szReply)
        {
        // Map the status to its resource.
        string szStatusKey = "";
        // The status element is read from the plug-in's XML reply.
        string szStatus =
            Oslib.XmlGetContent(ref a_szReply, "status", "", true, "");
        // Unknown statuses, including an empty one, leave szStatusKey empty, so the caller's
        // message is shown alone.
        switch (szStatus)
            {
            // A success status shows no box at all, and the caller's message is dropped.
            case "success":
                return;
            // Example: a reply with status "paperjam" maps to StatusPaperjam, whose text is
            // appended after a blank line to the caller's message.
            case "busy":
                szStatusKey = "StatusBusy";
                break;
            case "coveropen":
                szStatusKey = "StatusCoverOpen";
                break;
            case "disconnected":
                szStatusKey = "StatusDisconnected";
                break;
            case "multifeed":
                szStatusKey = "StatusMultiFeed";
                break;
            case "nomemory":
                szStatusKey = "StatusNoMemory";
                break;
            case "paperjam":
                szStatusKey = "StatusPaperjam";
                break;
            }
        
        // Add the status text to the error.
        if (String.IsNullOrEmpty(szStatusKey) == false)
            {
            string szStatusText =
                drvletcore.FormResources.String(szStatusKey, "");
            // The lookup's default is empty, so a missing resource also leaves the message
            // unchanged.
            if (String.IsNullOrEmpty(szStatusText) == false)
                {
                a_szError = a_szError + "\n\n" + szStatusText;
                }
            }
        
        drvletcore.MessageBox.ShowErrorUi(a_szError);
        }


    // Release what this form owns.
    private void MyDisposed()
        {
        // Runs from Dispose(true). The plug-ins are released first, then the config list is
        // closed.
        ActionDispose();
        m_actioninfolist.Close();
        }


    // Callback for the disconnected dialog's buttons.
    private void DisconnectButtonPressed(System.Windows.Forms.DialogResult a_dialogresult)
        {
        // If the user wants to retry, check the connection again.
        if (a_dialogresult == DialogResult.Retry)
            {
            // Retry repeats the connection check. If the scanner is still disconnected,
            // ConnectionChanged shows the box again, so this repeats until connected or cancelled.
            ConnectionChanged();
            return;
            }
        
        // Otherwise exit.
        Close();
        }


    // Set the display mode.
    private void FormMain_Shown(object sender, EventArgs e)
        {
        // When the UI appears, position it on the desktop.
        drvletcore.FormCenter.OnDesktop(this);
        
        // Move this form to the top of the heirarchy.
        bool blSave = TopMost;
        // Setting TopMost on and then back raises the window above others without leaving it
        // topmost.
        TopMost = true;
        TopMost = blSave;
        
        // If there's no selection, select the first entry.
        m_usercontrolactionlist.SelectIfNoneSelected(0, true);
        
        // Disable all controls for read-only scanners.
        if (m_blReadOnly == true)
            {
            // In read-only mode, both toolbars are disabled along with every child of the details
            // panel except the two configure buttons, whose Enabled state ControlsSyncApp and
            // ControlsSyncIp set from the admin flags.
            m_tablelayoutpanelToolbarNav.Enabled = false;
            m_tablelayoutpanelTop.Enabled = false;
            drvletcore.FormUtils.DisableChildren(
                m_panelAction,
                new System.Collections.Generic.List<Control>()
                    {
                    m_corecontrolbuttonAppDrvlet,
                    m_corecontrolbuttonIp
                    });
            }
        }


    // Callback if the window is closed.
    private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
        // SelectionAllowedHandler(null) shows the unsaved-changes prompt when an edit is pending.
        // Choosing Cancel, or a failed save, keeps the form open.
        Oslib.LogDebug("ui close: 'X' was clicked");
        
        // If ok, flag that this window should be closed.
        if (SelectionAllowedHandler(null) == false)
            {
            Oslib.LogDebug("ui close: editing, so denied");
            e.Cancel = true;
            return;
            }
        
        // Go ahead and close.
        MessageBoxModaless.Hide();
        // Any modeless retry box was hidden above so that it does not outlive the form.
        Oslib.LogDebug("ui close: ok to close");
        }


    //--------------------------------------------------------------------------
    // INTERNAL METHODS
    //--------------------------------------------------------------------------

    // Called to determine if the add and delete buttons are enabled.
    private void AddDeleteEnabled(bool a_blEditing = false)
        {
        // Enable or disable the controls.
        Oslib.LogDebug("add/delete enable: " + a_blEditing.ToString());
        // Example: during an edit both buttons are disabled. Otherwise Add is enabled and Delete
        // only when the list has a selection.
        m_corecontroltoolbuttonAdd.Enabled = !a_blEditing;
        m_corecontroltoolbuttonDelete.Enabled =
            a_blEditing == false && m_usercontrolactionlist.Selected != null;
        }


    // Callback when moving an entry in the list.
    private void MoveHandler(ActionInfo a_actioninfoFrom,
                             ActionInfo a_actioninfoTo)
        {
        // Do it.
        Oslib.LogDebug("move config: " +
                       a_actioninfoFrom.Config.Key + " " +
                       a_actioninfoTo.Config.Key);
        // A failed move is reported, but the list is still refreshed and the caller still
        // notified.
        if (m_actioninfolist.Move(m_szModelDir,
                                  a_actioninfoFrom,
                                  a_actioninfoTo) == false)
            {
            drvletcore.MessageBox.ShowErrorUi(Resources.Strings.ErrorActionMove);
            }
        
        // Update the list and title.
        m_usercontrolactionlist.Refresh(m_actioninfolist);
        
        // Notify caller.
        m_configchangedelegate?.Invoke(m_szModelDir);
        }


    // Callback to determine if the move is allowed.
    private bool MoveAllowedHandler(ActionInfo a_actioninfo)
        {
        // If the config list is read-only, not allowed.
        if (m_blReadOnly == true)
            {
            Oslib.LogDebug("not allowed to move, read-only configs");
            return false;
            }
        
        // If in the middle of editing, not allowed.
        if (ActionBeingEdited(false) == true)
            {
            Oslib.LogDebug("not allowed to move, it is being edited");
            return false;
            }
        
        // A move needs a writable list and no pending edit. Unlike selection, a pending edit
        // blocks a move without any prompt.
        Oslib.LogDebug("allowed to move");
        return true;
        }

    
    // Show a config in the UI.
    private void SelectedHandler(ActionInfo a_actioninfo)
        {
        // A null config means the entry was removed, and ActionSet then hides the details.
        Oslib.LogDebug(
            "config clicked: " +
            (a_actioninfo == null ? "removed" : a_actioninfo.Config.Key));
        
        // Clear or update add and delete button state.
        AddDeleteEnabled();
        
        // Update details.
        ActionSet(a_actioninfo);
        }
    
    
    // Called to determine if a config can be selected.
    private bool SelectionAllowedHandler(ActionInfo a_actioninfo)
        {
        // Allowed when no edit is pending, when the user discards changes, or when the user saves
        // and the save succeeds.
        if (ActionBeingEdited(true) == false)
            {
            Oslib.LogDebug("config pre-select - allowed");
            return true;
            }
        Oslib.LogDebug("config pre-select - not allowed");
        return false;
        }


    // True if the input focus on the left hand side of the form.
    private bool FocusOnLeftSide() =>
        m_corecontroltoolbuttonAdd.Focused ||
        m_corecontroltoolbuttonDelete.Focused ||
        ActiveControl is UserControlActionList ||
        ActiveControl is UserControlAction;
    

    // Add a new config.
    private void Add_Click(object sender, EventArgs e)
        {
        // Any pending edit is resolved through the prompt first, and the add starts only after a
        // discard or a successful save.
        Oslib.LogDebug("add config");
        
        // Determine if it's ok.
        if (SelectionAllowedHandler(null) == false)
            {
            return;
            }
        
        // Add.
        ActionAdd();
        }


    // Delete the config.
    private void Delete_Click(object sender, EventArgs e)
        {
        Oslib.LogDebug("delete config");
        
        // One last check.
        if (SelectionAllowedHandler(null) == false)
            {
            Oslib.LogDebug("delete config - skip, in the middle of editing");
            // Both early exits recalculate the Add/Delete state before returning.
            AddDeleteEnabled();
            return;
            }
        
        // Something must be selected.
        ActionInfo actioninfo = m_usercontrolactionlist.Selected;
        if (actioninfo == null)
            {
            Oslib.LogError("nothing is selected, so nothing to delete");
            AddDeleteEnabled();
            return;
            }
        Oslib.LogDebug("delete config - " + actioninfo.Config.Key);
        
        // Delete it.
        String szConfirmation =
            string.Format(Resources.Strings.ActionDeleteConfirmation,
                          actioninfo.Config.Name);
        // The config's name is shown in the confirmation, and any answer but Yes leaves everything
        // as it was.
        if (drvletcore.MessageBox.ShowYesNo(szConfirmation,
                                            drvletcore.MessageBox.ExitButton.None,
                                            "",
                                            true,
                                            MessageBoxIcon.Question) !=
            System.Windows.Forms.DialogResult.Yes)
            {
            Oslib.LogDebug(
                "delete config - user changed their mind");
            return;
            }
        // On failure, no config is passed for selection. On success, the list's SelectOnDelete
        // entry is read before the list is refreshed.
        if (!CfgmgrCore.ScannerConfigDelete(m_szModelDir,
                                            actioninfo.Config))
            {
            drvletcore.MessageBox.ShowErrorUi(Resources.Strings.ErrorActionDelete);
            
            // If delete failed, just refresh the whole thing.
            actioninfo = null;
            }
         else
            {
            // Select the alternative entry.
            actioninfo = m_usercontrolactionlist.SelectOnDelete;
            }

        // Update config list.
        m_actioninfolist.Refresh(m_szModelDir);
        m_usercontrolactionlist.Refresh(m_actioninfolist,
                                        actioninfo);
        // After the refresh, Delete is enabled only if the list now has a selection.
        AddDeleteEnabled();
        
        // Notify caller.
        m_configchangedelegate?.Invoke(m_szModelDir);
        }


    //--------------------------------------------------------------------------
    // DESIGNER
    //--------------------------------------------------------------------------

    // Clean up any resources being used.
    protected override void Dispose(bool disposing)
        {
        // Managed items are freed only on the disposing path: the designer container, then the
        // plug-ins and the config list through MyDisposed, before the base form.
        if (disposing)
            {
            if (components != null)
                {
                components.Dispose();
                }
            MyDisposed();
            }
        base.Dispose(disposing);
        }


    // Create the controls.
    private void InitializeComponent()
        {
        m_tablelayoutpanelMain = new System.Windows.Forms.TableLayoutPanel();
        m_usercontrolactionlist = new UserControlActionList();
        m_panelDividerTop = new System.Windows.Forms.Panel();
        m_panelAction = new System.Windows.Forms.Panel();
        m_tablelayoutpanelAction = new System.Windows.Forms.TableLayoutPanel();
        m_corecontrollabelsectionName = new drvletcore.CoreControlLabelSection();
        m_corecontroltextboxName = new drvletcore.CoreControlTextBox();
        m_corecontrollabelsectionAppType = new drvletcore.CoreControlLabelSection();
        m_corecontrolcomboboxAppType = new drvletcore.CoreControlComboBox();
        m_corecontroltoggleButton = new drvletcore.CoreControlToggle();
        m_corecontroltoggleMenu = new drvletcore.CoreControlToggle();
        m_tablelayoutpanelAppDrvlet = new System.Windows.Forms.TableLayoutPanel();
        m_corecontrolbuttonAppDrvlet = new drvletcore.CoreControlButton();
        m_corecontrollabelsectionAppDrvlet = new drvletcore.CoreControlLabelSection();
        m_corecontrolcomboboxAppDrvlet = new drvletcore.CoreControlComboBox();
        m_tablelayoutpanelAppProgram = new System.Windows.Forms.TableLayoutPanel();
        m_corecontrollabelsectionAppProgram = new drvletcore.CoreControlLabelSection();
        m_corecontrolcomboboxAppProgram = new drvletcore.CoreControlComboBox();
        m_tablelayoutpanelAppArgs = new System.Windows.Forms.TableLayoutPanel();
        m_corecontrollabelsettingAppArgs = new drvletcore.CoreControlLabelSetting();
        m_corecontroltextboxAppArgs = new drvletcore.CoreControlTextBox();
        m_corecontrollabelsectionIp = new drvletcore.CoreControlLabelSection();
        m_corecontrolcomboboxIpDrvlet = new drvletcore.CoreControlComboBox();
        m_corecontrolbuttonIp = new drvletcore.CoreControlButton();
        m_corecontrollabelsectionGraphic = new drvletcore.CoreControlLabelSection();
        m_pictureboxGraphic = new System.Windows.Forms.PictureBox();
        m_corecontrolbuttonGraphic = new drvletcore.CoreControlButton();
        m_tablelayoutpanelToolbarNav = new System.Windows.Forms.TableLayoutPanel();
        m_corecontroltoolbuttonDelete = new drvletcore.CoreControlToolbutton();
        m_corecontroltoolbuttonAdd = new drvletcore.CoreControlToolbutton();
        m_tablelayoutpanelTop = new System.Windows.Forms.TableLayoutPanel();
        m_tablelayoutpanelActionButtons = new System.Windows.Forms.TableLayoutPanel();
        m_corecontroltoolbuttonCancel = new drvletcore.CoreControlToolbutton();
        m_corecontroltoolbuttonSave = new drvletcore.CoreControlToolbutton();
        m_tablelayoutpanelMain.SuspendLayout();
        m_panelAction.SuspendLayout();
        m_tablelayoutpanelAction.SuspendLayout();
        m_tablelayoutpanelAppDrvlet.SuspendLayout();
        m_tablelayoutpanelAppProgram.SuspendLayout();
        m_tablelayoutpanelAppArgs.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)m_pictureboxGraphic).BeginInit();
        m_tablelayoutpanelToolbarNav.SuspendLayout();
        m_tablelayoutpanelTop.SuspendLayout();
        m_tablelayoutpanelActionButtons.SuspendLayout();
        SuspendLayout();
        // 
        // m_tablelayoutpanelMain
        // 
        m_tablelayoutpanelMain.AutoSize = true;
        m_tablelayoutpanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_tablelayoutpanelMain.ColumnCount = 2;
        m_tablelayoutpanelMain.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        m_tablelayoutpanelMain.Controls.Add(m_usercontrolactionlist, 0, 2);
        m_tablelayoutpanelMain.Controls.Add(m_panelDividerTop, 0, 0);
        m_tablelayoutpanelMain.Controls.Add(m_panelAction, 1, 2);
        m_tablelayoutpanelMain.Controls.Add(m_tablelayoutpanelToolbarNav, 0, 1);
        m_tablelayoutpanelMain.Controls.Add(m_tablelayoutpanelTop, 1, 1);
        m_tablelayoutpanelMain.Dock = DockStyle.Fill;
        m_tablelayoutpanelMain.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
        m_tablelayoutpanelMain.Location = new Point(0, 0);
        m_tablelayoutpanelMain.Margin = new Padding(4, 5, 4, 5);
        m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
        m_tablelayoutpanelMain.RowCount = 3;
        m_tablelayoutpanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
        m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        m_tablelayoutpanelMain.Size = new Size(1152, 816);
        m_tablelayoutpanelMain.TabIndex = 0;
        // 
        // m_usercontrolactionlist
        // 
        m_usercontrolactionlist.AutoScroll = true;
        m_usercontrolactionlist.AutoSize = true;
        m_usercontrolactionlist.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_usercontrolactionlist.BackColor = Color.Transparent;
        m_usercontrolactionlist.Location = new Point(0, 22);
        m_usercontrolactionlist.Margin = new Padding(0);
        m_usercontrolactionlist.MaximumSize = new Size(500, 0);
        m_usercontrolactionlist.MinimumSize = new Size(200, 0);
        m_usercontrolactionlist.Name = "m_usercontrolactionlist";
        m_usercontrolactionlist.Selected = null;
        m_usercontrolactionlist.Size = new Size(200, 24);
        m_usercontrolactionlist.TabIndex = 1;
        // 
        // m_panelDividerTop
        // 
        m_panelDividerTop.AutoSize = true;
        m_panelDividerTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_panelDividerTop.BackColor = SystemColors.Control;
        m_tablelayoutpanelMain.SetColumnSpan(m_panelDividerTop, 2);
        m_panelDividerTop.Dock = DockStyle.Fill;
        m_panelDividerTop.Location = new Point(0, 0);
        m_panelDividerTop.Margin = new Padding(0);
        m_panelDividerTop.Name = "m_panelDividerTop";
        m_panelDividerTop.Size = new Size(1152, 2);
        m_panelDividerTop.TabIndex = 0;
        // 
        // m_panelAction
        // 
        m_panelAction.AutoScroll = true;
        m_panelAction.AutoSize = true;
        m_panelAction.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_panelAction.BackColor = SystemColors.Window;
        m_panelAction.Controls.Add(m_tablelayoutpanelAction);
        m_panelAction.Dock = DockStyle.Fill;
        m_panelAction.Location = new Point(200, 22);
        m_panelAction.Margin = new Padding(0);
        m_panelAction.Name = "m_panelAction";
        m_panelAction.Size = new Size(952, 794);
        m_panelAction.TabIndex = 3;
        // 
        // m_tablelayoutpanelAction
        // 
        m_tablelayoutpanelAction.AutoSize = true;
        m_tablelayoutpanelAction.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_tablelayoutpanelAction.BackColor = Color.Transparent;
        m_tablelayoutpanelAction.ColumnCount = 1;
        m_tablelayoutpanelAction.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelAction.Controls.Add(m_corecontrollabelsectionName, 0, 0);
        m_tablelayoutpanelAction.Controls.Add(m_corecontroltextboxName, 0, 1);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrollabelsectionAppType, 0, 2);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrolcomboboxAppType, 0, 3);
        m_tablelayoutpanelAction.Controls.Add(m_corecontroltoggleButton, 0, 4);
        m_tablelayoutpanelAction.Controls.Add(m_corecontroltoggleMenu, 0, 5);
        m_tablelayoutpanelAction.Controls.Add(m_tablelayoutpanelAppDrvlet, 0, 6);
        m_tablelayoutpanelAction.Controls.Add(m_tablelayoutpanelAppProgram, 0, 7);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrollabelsectionIp, 0, 8);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrolcomboboxIpDrvlet, 0, 9);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrolbuttonIp, 0, 10);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrollabelsectionGraphic, 0, 11);
        m_tablelayoutpanelAction.Controls.Add(m_pictureboxGraphic, 0, 12);
        m_tablelayoutpanelAction.Controls.Add(m_corecontrolbuttonGraphic, 0, 13);
        m_tablelayoutpanelAction.Dock = DockStyle.Top;
        m_tablelayoutpanelAction.Location = new Point(0, 0);
        m_tablelayoutpanelAction.Margin = new Padding(0);
        m_tablelayoutpanelAction.Name = "m_tablelayoutpanelAction";
        m_tablelayoutpanelAction.Padding = new Padding(0, 0, 20, 0);
        m_tablelayoutpanelAction.RowCount = 14;
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAction.Size = new Size(931, 953);
        m_tablelayoutpanelAction.TabIndex = 0;
        // 
        // m_corecontrollabelsectionName
        // 
        m_corecontrollabelsectionName.AutoSize = true;
        m_corecontrollabelsectionName.Location = new Point(0, 0);
        m_corecontrollabelsectionName.Margin = new Padding(0, 0, 0, 12);
        m_corecontrollabelsectionName.Name = "m_corecontrollabelsectionName";
        m_corecontrollabelsectionName.Size = new Size(60, 28);
        m_corecontrollabelsectionName.TabIndex = 0;
        m_corecontrollabelsectionName.Text = "name";
        // 
        // m_corecontroltextboxName
        // 
        m_corecontroltextboxName.Location = new Point(6, 40);
        m_corecontroltextboxName.Margin = new Padding(6, 0, 0, 12);
        m_corecontroltextboxName.Name = "m_corecontroltextboxName";
        m_corecontroltextboxName.Size = new Size(437, 27);
        m_corecontroltextboxName.TabIndex = 1;
        m_corecontroltextboxName.TextChanged += new EventHandler(Name_TextChanged);
        // 
        // m_corecontrollabelsectionAppType
        // 
        m_corecontrollabelsectionAppType.AutoSize = true;
        m_corecontrollabelsectionAppType.Location = new Point(0, 111);
        m_corecontrollabelsectionAppType.Margin = new Padding(0, 32, 0, 12);
        m_corecontrollabelsectionAppType.Name = "m_corecontrollabelsectionAppType";
        m_corecontrollabelsectionAppType.Size = new Size(177, 28);
        m_corecontrollabelsectionAppType.TabIndex = 2;
        m_corecontrollabelsectionAppType.Text = "application startup";
        // 
        // m_corecontrolcomboboxAppType
        // 
        m_corecontrolcomboboxAppType.Location = new Point(6, 151);
        m_corecontrolcomboboxAppType.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolcomboboxAppType.MinimumSize = new Size(436, 0);
        m_corecontrolcomboboxAppType.Name = "m_corecontrolcomboboxAppType";
        m_corecontrolcomboboxAppType.Size = new Size(436, 28);
        m_corecontrolcomboboxAppType.TabIndex = 3;
        m_corecontrolcomboboxAppType.SelectedIndexChanged += new EventHandler(AppType_SelectedIndexChanged);
        // 
        // m_corecontroltoggleButton
        // 
        m_corecontroltoggleButton.Location = new Point(6, 191);
        m_corecontroltoggleButton.Margin = new Padding(6, 0, 0, 12);
        m_corecontroltoggleButton.Name = "m_corecontroltoggleButton";
        m_corecontroltoggleButton.Size = new Size(294, 26);
        m_corecontroltoggleButton.TabIndex = 4;
        m_corecontroltoggleButton.TextChecked = "can be started from a scanner button";
        m_corecontroltoggleButton.TextUnChecked = "do not start from a scanner button";
        m_corecontroltoggleButton.Click += new EventHandler(MapButton_Click);
        // 
        // m_corecontroltoggleMenu
        // 
        m_corecontroltoggleMenu.Location = new Point(6, 229);
        m_corecontroltoggleMenu.Margin = new Padding(6, 0, 0, 12);
        m_corecontroltoggleMenu.Name = "m_corecontroltoggleMenu";
        m_corecontroltoggleMenu.Size = new Size(321, 26);
        m_corecontroltoggleMenu.TabIndex = 5;
        m_corecontroltoggleMenu.TextChecked = "show in this application's menu";
        m_corecontroltoggleMenu.TextUnChecked = "do not show in this application's menu";
        m_corecontroltoggleMenu.Click += new EventHandler(MenuButton_Click);
        // 
        // m_tablelayoutpanelAppDrvlet
        // 
        m_tablelayoutpanelAppDrvlet.AutoSize = true;
        m_tablelayoutpanelAppDrvlet.ColumnCount = 1;
        m_tablelayoutpanelAppDrvlet.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelAppDrvlet.Controls.Add(m_corecontrolbuttonAppDrvlet, 0, 2);
        m_tablelayoutpanelAppDrvlet.Controls.Add(m_corecontrollabelsectionAppDrvlet, 0, 0);
        m_tablelayoutpanelAppDrvlet.Controls.Add(m_corecontrolcomboboxAppDrvlet, 0, 1);
        m_tablelayoutpanelAppDrvlet.Location = new Point(0, 267);
        m_tablelayoutpanelAppDrvlet.Margin = new Padding(0);
        m_tablelayoutpanelAppDrvlet.Name = "m_tablelayoutpanelAppDrvlet";
        m_tablelayoutpanelAppDrvlet.RowCount = 3;
        m_tablelayoutpanelAppDrvlet.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppDrvlet.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppDrvlet.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppDrvlet.Size = new Size(442, 160);
        m_tablelayoutpanelAppDrvlet.TabIndex = 6;
        // 
        // m_corecontrolbuttonAppDrvlet
        // 
        m_corecontrolbuttonAppDrvlet.Location = new Point(6, 112);
        m_corecontrolbuttonAppDrvlet.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolbuttonAppDrvlet.Name = "m_corecontrolbuttonAppDrvlet";
        m_corecontrolbuttonAppDrvlet.Size = new Size(112, 36);
        m_corecontrolbuttonAppDrvlet.TabIndex = 2;
        m_corecontrolbuttonAppDrvlet.Text = "configure...";
        m_corecontrolbuttonAppDrvlet.Click += new EventHandler(AppDrvletConfig_Clicked);
        // 
        // m_corecontrollabelsectionAppDrvlet
        // 
        m_corecontrollabelsectionAppDrvlet.AutoSize = true;
        m_corecontrollabelsectionAppDrvlet.Location = new Point(0, 32);
        m_corecontrollabelsectionAppDrvlet.Margin = new Padding(0, 32, 0, 12);
        m_corecontrollabelsectionAppDrvlet.Name = "m_corecontrollabelsectionAppDrvlet";
        m_corecontrollabelsectionAppDrvlet.Size = new Size(181, 28);
        m_corecontrollabelsectionAppDrvlet.TabIndex = 0;
        m_corecontrollabelsectionAppDrvlet.Text = "scanner application";
        // 
        // m_corecontrolcomboboxAppDrvlet
        // 
        m_corecontrolcomboboxAppDrvlet.Location = new Point(6, 72);
        m_corecontrolcomboboxAppDrvlet.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolcomboboxAppDrvlet.Name = "m_corecontrolcomboboxAppDrvlet";
        m_corecontrolcomboboxAppDrvlet.Size = new Size(436, 28);
        m_corecontrolcomboboxAppDrvlet.TabIndex = 1;
        m_corecontrolcomboboxAppDrvlet.SelectedIndexChanged += new EventHandler(AppDrvlet_SelectedIndexChanged);
        // 
        // m_tablelayoutpanelAppProgram
        // 
        m_tablelayoutpanelAppProgram.AutoSize = true;
        m_tablelayoutpanelAppProgram.ColumnCount = 1;
        m_tablelayoutpanelAppProgram.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelAppProgram.Controls.Add(m_corecontrollabelsectionAppProgram, 0, 0);
        m_tablelayoutpanelAppProgram.Controls.Add(m_corecontrolcomboboxAppProgram, 0, 1);
        m_tablelayoutpanelAppProgram.Controls.Add(m_tablelayoutpanelAppArgs, 0, 2);
        m_tablelayoutpanelAppProgram.Location = new Point(0, 427);
        m_tablelayoutpanelAppProgram.Margin = new Padding(0);
        m_tablelayoutpanelAppProgram.Name = "m_tablelayoutpanelAppProgram";
        m_tablelayoutpanelAppProgram.RowCount = 3;
        m_tablelayoutpanelAppProgram.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppProgram.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppProgram.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppProgram.Size = new Size(444, 186);
        m_tablelayoutpanelAppProgram.TabIndex = 7;
        // 
        // m_corecontrollabelsectionAppProgram
        // 
        m_corecontrollabelsectionAppProgram.AutoSize = true;
        m_corecontrollabelsectionAppProgram.Location = new Point(0, 32);
        m_corecontrollabelsectionAppProgram.Margin = new Padding(0, 32, 0, 12);
        m_corecontrollabelsectionAppProgram.Name = "m_corecontrollabelsectionAppProgram";
        m_corecontrollabelsectionAppProgram.Size = new Size(142, 28);
        m_corecontrollabelsectionAppProgram.TabIndex = 0;
        m_corecontrollabelsectionAppProgram.Text = "my application";
        // 
        // m_corecontrolcomboboxAppProgram
        // 
        m_corecontrolcomboboxAppProgram.Location = new Point(6, 72);
        m_corecontrolcomboboxAppProgram.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolcomboboxAppProgram.Name = "m_corecontrolcomboboxAppProgram";
        m_corecontrolcomboboxAppProgram.Size = new Size(436, 28);
        m_corecontrolcomboboxAppProgram.TabIndex = 1;
        m_corecontrolcomboboxAppProgram.SelectedIndexChanged += new EventHandler(AppProgram_SelectedIndexChanged);
        // 
        // m_tablelayoutpanelAppArgs
        // 
        m_tablelayoutpanelAppArgs.AutoSize = true;
        m_tablelayoutpanelAppArgs.ColumnCount = 1;
        m_tablelayoutpanelAppArgs.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelAppArgs.Controls.Add(m_corecontrollabelsettingAppArgs, 0, 0);
        m_tablelayoutpanelAppArgs.Controls.Add(m_corecontroltextboxAppArgs, 0, 1);
        m_tablelayoutpanelAppArgs.Location = new Point(0, 112);
        m_tablelayoutpanelAppArgs.Margin = new Padding(0);
        m_tablelayoutpanelAppArgs.Name = "m_tablelayoutpanelAppArgs";
        m_tablelayoutpanelAppArgs.RowCount = 2;
        m_tablelayoutpanelAppArgs.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppArgs.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelAppArgs.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelAppArgs.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelAppArgs.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelAppArgs.Size = new Size(444, 74);
        m_tablelayoutpanelAppArgs.TabIndex = 2;
        // 
        // m_corecontrollabelsettingAppArgs
        // 
        m_corecontrollabelsettingAppArgs.AutoSize = true;
        m_corecontrollabelsettingAppArgs.Location = new Point(0, 8);
        m_corecontrollabelsettingAppArgs.Margin = new Padding(0, 8, 0, 4);
        m_corecontrollabelsettingAppArgs.Name = "m_corecontrollabelsettingAppArgs";
        m_corecontrollabelsettingAppArgs.Size = new Size(303, 23);
        m_corecontrollabelsettingAppArgs.TabIndex = 3;
        m_corecontrollabelsettingAppArgs.Text = "optional arguments for my application";
        // 
        // m_corecontroltextboxAppArgs
        // 
        m_corecontroltextboxAppArgs.Location = new Point(6, 35);
        m_corecontroltextboxAppArgs.Margin = new Padding(6, 0, 0, 12);
        m_corecontroltextboxAppArgs.Name = "m_corecontroltextboxAppArgs";
        m_corecontroltextboxAppArgs.Size = new Size(438, 27);
        m_corecontroltextboxAppArgs.TabIndex = 4;
        m_corecontroltextboxAppArgs.TextChanged += new EventHandler(AppArgs_TextChanged);
        // 
        // m_corecontrollabelsectionIp
        // 
        m_corecontrollabelsectionIp.AutoSize = true;
        m_corecontrollabelsectionIp.Location = new Point(0, 645);
        m_corecontrollabelsectionIp.Margin = new Padding(0, 32, 0, 12);
        m_corecontrollabelsectionIp.Name = "m_corecontrollabelsectionIp";
        m_corecontrollabelsectionIp.Size = new Size(123, 28);
        m_corecontrollabelsectionIp.TabIndex = 8;
        m_corecontrollabelsectionIp.Text = "scan settings";
        // 
        // m_corecontrolcomboboxIpDrvlet
        // 
        m_corecontrolcomboboxIpDrvlet.Location = new Point(6, 685);
        m_corecontrolcomboboxIpDrvlet.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolcomboboxIpDrvlet.Name = "m_corecontrolcomboboxIpDrvlet";
        m_corecontrolcomboboxIpDrvlet.Size = new Size(436, 28);
        m_corecontrolcomboboxIpDrvlet.TabIndex = 9;
        m_corecontrolcomboboxIpDrvlet.SelectedIndexChanged += new EventHandler(Ip_SelectedIndexChanged);
        // 
        // m_corecontrolbuttonIp
        // 
        m_corecontrolbuttonIp.Location = new Point(6, 725);
        m_corecontrolbuttonIp.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolbuttonIp.Name = "m_corecontrolbuttonIp";
        m_corecontrolbuttonIp.Size = new Size(112, 36);
        m_corecontrolbuttonIp.TabIndex = 10;
        m_corecontrolbuttonIp.Text = "configure...";
        m_corecontrolbuttonIp.Click += new EventHandler(IpConfig_Clicked);
        // 
        // m_corecontrollabelsectionGraphic
        // 
        m_corecontrollabelsectionGraphic.AutoSize = true;
        m_corecontrollabelsectionGraphic.Location = new Point(0, 805);
        m_corecontrollabelsectionGraphic.Margin = new Padding(0, 32, 0, 12);
        m_corecontrollabelsectionGraphic.Name = "m_corecontrollabelsectionGraphic";
        m_corecontrollabelsectionGraphic.Size = new Size(78, 28);
        m_corecontrollabelsectionGraphic.TabIndex = 11;
        m_corecontrollabelsectionGraphic.Text = "graphic";
        // 
        // m_pictureboxGraphic
        // 
        m_pictureboxGraphic.Location = new Point(6, 845);
        m_pictureboxGraphic.Margin = new Padding(6, 0, 0, 12);
        m_pictureboxGraphic.Name = "m_pictureboxGraphic";
        m_pictureboxGraphic.Size = new Size(48, 48);
        m_pictureboxGraphic.SizeMode = PictureBoxSizeMode.AutoSize;
        m_pictureboxGraphic.TabIndex = 12;
        m_pictureboxGraphic.TabStop = false;
        // 
        // m_corecontrolbuttonGraphic
        // 
        m_corecontrolbuttonGraphic.Location = new Point(6, 905);
        m_corecontrolbuttonGraphic.Margin = new Padding(6, 0, 0, 12);
        m_corecontrolbuttonGraphic.Name = "m_corecontrolbuttonGraphic";
        m_corecontrolbuttonGraphic.Size = new Size(112, 36);
        m_corecontrolbuttonGraphic.TabIndex = 13;
        m_corecontrolbuttonGraphic.Text = "select...";
        m_corecontrolbuttonGraphic.Click += new EventHandler(Graphic_Click);
        // 
        // m_tablelayoutpanelToolbarNav
        // 
        m_tablelayoutpanelToolbarNav.AutoSize = true;
        m_tablelayoutpanelToolbarNav.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_tablelayoutpanelToolbarNav.ColumnCount = 3;
        m_tablelayoutpanelToolbarNav.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        m_tablelayoutpanelToolbarNav.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelToolbarNav.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelToolbarNav.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelToolbarNav.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelToolbarNav.Controls.Add(m_corecontroltoolbuttonDelete, 2, 0);
        m_tablelayoutpanelToolbarNav.Controls.Add(m_corecontroltoolbuttonAdd, 1, 0);
        m_tablelayoutpanelToolbarNav.Dock = DockStyle.Fill;
        m_tablelayoutpanelToolbarNav.Location = new Point(0, 2);
        m_tablelayoutpanelToolbarNav.Margin = new Padding(0);
        m_tablelayoutpanelToolbarNav.Name = "m_tablelayoutpanelToolbarNav";
        m_tablelayoutpanelToolbarNav.RowCount = 1;
        m_tablelayoutpanelToolbarNav.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelToolbarNav.Size = new Size(200, 20);
        m_tablelayoutpanelToolbarNav.TabIndex = 0;
        // 
        // m_corecontroltoolbuttonDelete
        // 
        m_corecontroltoolbuttonDelete.Location = new Point(194, 0);
        m_corecontroltoolbuttonDelete.Margin = new Padding(0);
        m_corecontroltoolbuttonDelete.Name = "m_corecontroltoolbuttonDelete";
        m_corecontroltoolbuttonDelete.Size = new Size(6, 6);
        m_corecontroltoolbuttonDelete.TabIndex = 1;
        m_corecontroltoolbuttonDelete.Click += new EventHandler(Delete_Click);
        // 
        // m_corecontroltoolbuttonAdd
        // 
        m_corecontroltoolbuttonAdd.Location = new Point(188, 0);
        m_corecontroltoolbuttonAdd.Margin = new Padding(0);
        m_corecontroltoolbuttonAdd.Name = "m_corecontroltoolbuttonAdd";
        m_corecontroltoolbuttonAdd.Size = new Size(6, 6);
        m_corecontroltoolbuttonAdd.TabIndex = 0;
        m_corecontroltoolbuttonAdd.Click += new EventHandler(Add_Click);
        // 
        // m_tablelayoutpanelTop
        // 
        m_tablelayoutpanelTop.AutoSize = true;
        m_tablelayoutpanelTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_tablelayoutpanelTop.BackColor = SystemColors.Window;
        m_tablelayoutpanelTop.ColumnCount = 1;
        m_tablelayoutpanelTop.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelTop.Controls.Add(m_tablelayoutpanelActionButtons, 1, 1);
        m_tablelayoutpanelTop.Dock = DockStyle.Fill;
        m_tablelayoutpanelTop.Location = new Point(200, 2);
        m_tablelayoutpanelTop.Margin = new Padding(0);
        m_tablelayoutpanelTop.Name = "m_tablelayoutpanelTop";
        m_tablelayoutpanelTop.RowCount = 1;
        m_tablelayoutpanelTop.RowStyles.Add(new RowStyle());
        m_tablelayoutpanelTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelTop.Size = new Size(952, 20);
        m_tablelayoutpanelTop.TabIndex = 2;
        // 
        // m_tablelayoutpanelActionButtons
        // 
        m_tablelayoutpanelActionButtons.AutoSize = true;
        m_tablelayoutpanelActionButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_tablelayoutpanelActionButtons.BackColor = Color.Transparent;
        m_tablelayoutpanelActionButtons.ColumnCount = 3;
        m_tablelayoutpanelActionButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        m_tablelayoutpanelActionButtons.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelActionButtons.ColumnStyles.Add(new ColumnStyle());
        m_tablelayoutpanelActionButtons.Controls.Add(m_corecontroltoolbuttonCancel, 2, 0);
        m_tablelayoutpanelActionButtons.Controls.Add(m_corecontroltoolbuttonSave, 1, 0);
        m_tablelayoutpanelActionButtons.Dock = DockStyle.Fill;
        m_tablelayoutpanelActionButtons.Location = new Point(0, 0);
        m_tablelayoutpanelActionButtons.Margin = new Padding(0);
        m_tablelayoutpanelActionButtons.Name = "m_tablelayoutpanelActionButtons";
        m_tablelayoutpanelActionButtons.RowCount = 1;
        m_tablelayoutpanelActionButtons.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        m_tablelayoutpanelActionButtons.Size = new Size(952, 20);
        m_tablelayoutpanelActionButtons.TabIndex = 0;
        // 
        // m_corecontroltoolbuttonCancel
        // 
        m_corecontroltoolbuttonCancel.Location = new Point(946, 0);
        m_corecontroltoolbuttonCancel.Margin = new Padding(0);
        m_corecontroltoolbuttonCancel.Name = "m_corecontroltoolbuttonCancel";
        m_corecontroltoolbuttonCancel.Size = new Size(6, 6);
        m_corecontroltoolbuttonCancel.TabIndex = 1;
        m_corecontroltoolbuttonCancel.Click += new EventHandler(Cancel_Click);
        // 
        // m_corecontroltoolbuttonSave
        // 
        m_corecontroltoolbuttonSave.Location = new Point(940, 0);
        m_corecontroltoolbuttonSave.Margin = new Padding(0);
        m_corecontroltoolbuttonSave.Name = "m_corecontroltoolbuttonSave";
        m_corecontroltoolbuttonSave.Size = new Size(6, 6);
        m_corecontroltoolbuttonSave.TabIndex = 0;
        m_corecontroltoolbuttonSave.Click += new EventHandler(Save_Click);
        // 
        // FormMain
        // 
        AutoScaleDimensions = new SizeF(8F, 20F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1152, 816);
        Controls.Add(m_tablelayoutpanelMain);
        Margin = new Padding(4, 5, 4, 5);
        Name = "FormMain";
        Text = "scanner";
        FormClosing += new FormClosingEventHandler(FormMain_FormClosing);
        Shown += new EventHandler(FormMain_Shown);
        m_tablelayoutpanelMain.ResumeLayout(false);
        m_tablelayoutpanelMain.PerformLayout();
        m_panelAction.ResumeLayout(false);
        m_panelAction.PerformLayout();
        m_tablelayoutpanelAction.ResumeLayout(false);
        m_tablelayoutpanelAction.PerformLayout();
        m_tablelayoutpanelAppDrvlet.ResumeLayout(false);
        m_tablelayoutpanelAppDrvlet.PerformLayout();
        m_tablelayoutpanelAppProgram.ResumeLayout(false);
        m_tablelayoutpanelAppProgram.PerformLayout();
        m_tablelayoutpanelAppArgs.ResumeLayout(false);
        m_tablelayoutpanelAppArgs.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)m_pictureboxGraphic).EndInit();
        m_tablelayoutpanelToolbarNav.ResumeLayout(false);
        m_tablelayoutpanelToolbarNav.PerformLayout();
        m_tablelayoutpanelTop.ResumeLayout(false);
        m_tablelayoutpanelTop.PerformLayout();
        m_tablelayoutpanelActionButtons.ResumeLayout(false);
        m_tablelayoutpanelActionButtons.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
        }

    // Designer variables.
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMain;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelToolbarNav;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelTop;
    private System.Windows.Forms.Panel m_panelDividerTop;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelActionButtons;
    /// <summary>
    /// SaveCancelEnabled sets this button's Visible and Enabled together, and hidden means no
    /// pending edit.
    /// </summary>
    private drvletcore.CoreControlToolbutton m_corecontroltoolbuttonSave;
    private drvletcore.CoreControlToolbutton m_corecontroltoolbuttonCancel;
    /// <summary>
    /// AddDeleteEnabled sets Enabled, and ProcessCmdKey reads it before handling the Delete key.
    /// </summary>
    private drvletcore.CoreControlToolbutton m_corecontroltoolbuttonDelete;
    private drvletcore.CoreControlToolbutton m_corecontroltoolbuttonAdd;
    /// <summary>
    /// Selected is read by Delete_Click, ActionAdd and AddDeleteEnabled, and assigned by
    /// Cancel_Click.
    /// </summary>
    private UserControlActionList m_usercontrolactionlist;
    /// <summary>
    /// Hidden when no config is shown and made visible while adding or showing a config.
    /// </summary>
    public System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelAction;
    /// <summary>
    /// Checked reflects Button != 0, and Enabled is limited once all buttons are mapped.
    /// </summary>
    private drvletcore.CoreControlToggle m_corecontroltoggleButton;
    private drvletcore.CoreControlButton m_corecontrolbuttonIp;
    public drvletcore.CoreControlComboBox m_corecontrolcomboboxIpDrvlet;
    private drvletcore.CoreControlLabelSection m_corecontrollabelsectionIp;
    public drvletcore.CoreControlComboBox m_corecontrolcomboboxAppDrvlet;
    private drvletcore.CoreControlLabelSection m_corecontrollabelsectionAppDrvlet;
    public drvletcore.CoreControlTextBox m_corecontroltextboxName;
    private drvletcore.CoreControlLabelSection m_corecontrollabelsectionName;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelAppArgs;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelAppDrvlet;
    private System.Windows.Forms.Panel m_panelAction;
    private drvletcore.CoreControlTextBox m_corecontroltextboxAppArgs;
    private drvletcore.CoreControlLabelSetting m_corecontrollabelsettingAppArgs;
    public drvletcore.CoreControlComboBox m_corecontrolcomboboxAppType;
    private drvletcore.CoreControlLabelSection m_corecontrollabelsectionAppType;
    private drvletcore.CoreControlToggle m_corecontroltoggleMenu;
    private drvletcore.CoreControlButton m_corecontrolbuttonAppDrvlet;
    private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelAppProgram;
    private drvletcore.CoreControlLabelSection m_corecontrollabelsectionAppProgram;
    public drvletcore.CoreControlComboBox m_corecontrolcomboboxAppProgram;
    private drvletcore.CoreControlLabelSection m_corecontrollabelsectionGraphic;
    /// <summary>
    /// Visible only while the config's graphic image is not null.
    /// </summary>
    private System.Windows.Forms.PictureBox m_pictureboxGraphic;
    private drvletcore.CoreControlButton m_corecontrolbuttonGraphic;
    
    }    
    }

/*
 * Shows a dialog for turning administrator mode on or off and for marking each scanner model's
 * configuration as read-only, and answers static queries about administrator mode. Init loads
 * three flags from Oslib into statics. The static queries load them once and then reuse them,
 * while the constructor forces a fresh read before building the UI. Users who may not change
 * settings get a disabled panel and a button that relaunches the app elevated and exits this
 * instance. Ok_Click writes the mode first, then each changed model, refreshes scanner identities
 * and closes with OK.
 */
using drvletcore;
using ixtadex.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ixtadex
{
  //--------------------
  public class FormAdmin : FormCore
  {
    //--------------------
    public FormAdmin()
      {
      // designer shim
      InitializeComponent();

      // set icons
      this.Icon=Program.GetTrayIcon(false);

      // update text
      this.Text=FormResources.String("AdminTitle");
      // These resource strings replace the designer defaults set in InitializeComponent, so they
      // must be assigned after it runs.
      m_corecontrollabelAdminModeNote.Text=Strings.AdminNote;
      m_corecontrolbuttonRestart.Text=Strings.AdminRestartButton;
      m_corecontrollabelsectionAdminMode.Text=Strings.AdminModeLabel;
      m_corecontroltoggleAdminMode.TextChecked=Strings.AdminModeChecked;
      m_corecontroltoggleAdminMode.TextUnChecked=Strings.AdminModeUnchecked;
      m_corecontrollabelsectionReadOnly.Text=Strings.AdminReadOnlyLabel;
      m_corecontrolbuttonSelectAll.Text=Strings.AdminSetAllButton;
      m_corecontrolbuttonOk.Text=FormResources.String("ButtonOk");
      m_corecontrolbuttonCancel.Text=FormResources.String("ButtonCancel");

      // refresh variables
      Init(true);

      // ui - user setting
      m_corecontroltoggleAdminMode.Checked=m_blAdminModeOn;

      // ui - changable
      m_corecontrollabelAdminModeNote.Visible=!m_blAdminModeChangable;
      // Users without rights see the note and restart option instead of editable settings.
      m_corecontrolbuttonRestart.Visible=!m_blAdminModeChangable;
      // Disabling the panel also disables the mode toggle and the model list inside it, and
      // disabling Ok means nothing can be saved from this dialog.
      m_tablelayoutpanelSettings.Enabled=m_blAdminModeChangable;
      m_corecontrolbuttonOk.Enabled=m_blAdminModeChangable;

      // ui - model toggles
      List<CoreControlToggle> l_list=new List<CoreControlToggle>();
      // One toggle is built per model, checked when that model's configuration is currently
      // read-only. With no models the list is filled empty.
      foreach (CfgmgrCoreModel l_model in CfgmgrCore.Models)
        {
        CoreControlToggle l_toggle=new CoreControlToggle()
          {
          Checked=CfgmgrCore.ScannerIdentityIsReadOnly(l_model.ModelDir),
          TextChecked=l_model.ModelDirUser,
          TextUnChecked=l_model.ModelDirUser,
          Margin=new Padding(0,0,0,4),
          Name=l_model.ModelDir
          };
        l_list.Add(l_toggle);
        }
      // Each toggle's Name holds the model directory. Ok_Click passes it back as the key when
      // saving, so it must not be changed for display.
      m_corecontroltogglelist.Fill(l_list,null);

      // fix UI
      AdminMode_Click(null,EventArgs.Empty);
      }

    //--------------------
    public static bool IsAdminMode()
      {
      // Without force, only the first call reads Oslib. Later calls return the cached flag, which
      // Ok_Click may have updated.
      Init();
      return m_blAdminModeOn;
      }

    //--------------------
    // you are an administrator
    public static bool IsElevated()
      {
      // True when Oslib allows the administrator mode setting to be updated. The same flag decides
      // whether the dialog is editable.
      Init();
      return m_blAdminModeChangable;
      }

    //--------------------
    public static bool ShowAdminMenu()
      {
      // False only when the stored setting is disabled.
      Init();
      return m_blAdminModeAllowed;
      }

    #region private

    //--------------------
    private void AdminMode_Click(object sender,EventArgs e)
      {
      // Read-only choices only apply while administrator mode is on, so they are greyed out
      // otherwise.
      bool l_blEnabled=m_corecontroltoggleAdminMode.Checked;
      // The constructor calls this with a null sender to match these controls to the initial
      // toggle state.
      m_corecontrollabelsectionReadOnly.Enabled=l_blEnabled;
      m_corecontroltogglelist.Enabled=l_blEnabled;
      m_corecontrolbuttonSelectAll.Enabled=l_blEnabled;
      }

    //--------------------
    private void Restart_Click(object sender,EventArgs e)
      {
      Oslib.LogDebug("admin - asking to restart as admin");
      string l_strMessage=string.Format(Strings.MenuRestartPrompt,Resources.Strings.Title);
      // Any answer other than Yes leaves the dialog open and unchanged.
      if (DialogResult.Yes!=drvletcore.MessageBox.ShowYesNo(l_strMessage,drvletcore.MessageBox.ExitButton.None,"",true,MessageBoxIcon.Question))
        {
        Oslib.LogDebug("admin - user changed their mind");
        return;
        }

      // restart
      Oslib.LogInfo("admin - restarting app");
      try
        {
        Process l_process=new Process();
        // Starts the executable path configured for the app with the arguments "-2 -SA".
        l_process.StartInfo.FileName=Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.PATH_APP);
        l_process.StartInfo.Arguments="-2";
        l_process.StartInfo.Arguments+=" -SA";
        // The runas verb only works with UseShellExecute set to true. If the user declines the
        // elevation prompt, Start throws, and the catch below logs it and keeps this instance
        // running.
        l_process.StartInfo.Verb="runas";
        l_process.StartInfo.UseShellExecute=true;
        // If Start returns false, nothing is logged and this instance keeps running with the
        // dialog open.
        if (l_process.Start())
          {
          Oslib.LogDebug("admin - new app running");
          // Abort is set before exiting so the caller can tell the app is being replaced rather
          // than closed by OK or Cancel.
          this.DialogResult=DialogResult.Abort;
          // DialogResult is already Abort when Program.Exit runs.
          Program.Exit();
          }
        }
      catch (Exception l_exception)
        {
        // Only the message is logged. The dialog stays open, so the user can try again or cancel.
        Oslib.LogError("admin - new app NOT started: "+l_exception.Message);
        }
      }

    //--------------------
    private void SelectAll_Click(object sender,EventArgs e)
      {
      // The button is disabled in the constructor for users without rights. This check guards the
      // handler if it still runs.
      if (m_blAdminModeChangable==false)
        {
        // This re-disables the button and ignores the click.
        m_corecontrolbuttonSelectAll.Enabled=false;
        return;
        }

      // select everything
      m_corecontroltogglelist.CheckAll(true);
      }

    //--------------------
    private void Ok_Click(object sender,EventArgs e)
      {
      // verify
      if (m_blAdminModeChangable==false)
        {
        // Same guard as in SelectAll_Click. Without rights, the click is ignored and no setting is
        // written.
        m_corecontrolbuttonOk.Enabled=false;
        return;
        }

      // save changes
      if (m_corecontroltoggleAdminMode.Checked!=m_blAdminModeOn)
        {
        // Updating the cached flag here lets IsAdminMode report the new value without another
        // Init.
        m_blAdminModeOn=m_corecontroltoggleAdminMode.Checked;
        Oslib.LogInfo("Admin: "+m_blAdminModeOn.ToString());
        // The mode is saved before any model. If saving fails, the cached flag is set back, an
        // error names the setting, and no model changes are written.
        if (Oslib.AdminModeUpdate(m_blAdminModeOn ? Oslib.AdminModeSetting.on : Oslib.AdminModeSetting.off)==false)
          {
          Oslib.LogError("Admin not saved: "+m_blAdminModeOn.ToString());
          m_blAdminModeOn=!m_blAdminModeOn;
          drvletcore.MessageBox.ShowErrorUi(string.Format(Strings.ErrorAdminSave,Strings.AdminModeLabel));
          return;
          }
        }
      // Changes are written one by one, and the first failure stops the loop. Entries written
      // before it stay saved, and the dialog stays open.
      foreach (CoreControlToggle l_toggle in m_corecontroltogglelist.GetChanges())
        {
        // Name carries the model directory key set in the constructor. Checked true asks for
        // read-only.
        if (CfgmgrCore.ScannerIdentitySetReadOnly(l_toggle.Name,l_toggle.Checked)==false)
          {
          // The error names the model by the display text shown on its toggle.
          drvletcore.MessageBox.ShowErrorUi(string.Format(Strings.ErrorAdminSave,l_toggle.TextChecked));
          return;
          }
        }

      // force refresh
      CfgmgrCore.ScannerIdentities(true);

      // done
      this.DialogResult=DialogResult.OK;
      }

    //--------------------
    private void Cancel_Click(object sender,EventArgs e)
      {
      // close the form
      this.DialogResult=DialogResult.Cancel;
      }

    //--------------------
    private static void Init(bool a_blForce=false)
      {
      // Settings are read once and cached in statics for the static queries. The constructor
      // forces a reread so the dialog always starts from the current stored values.
      if (m_blInit==true && a_blForce==false) { return; }

      // refresh = true
      m_blInit=true;

      // user set?
      m_blAdminModeOn=Oslib.AdminMode()==Oslib.AdminModeSetting.on;
      // The menu stays available for both ELEVATE and USER; only NONE hides it.
      m_blAdminModeAllowed=Oslib.AdminMode()!=Oslib.AdminModeSetting.disabled;

      // you are an admin?
      m_blAdminModeChangable=Oslib.AdminModeUpdateAllowed();
      }

    //--------------------
    private static bool m_blInit=false;
    /// <summary>
    /// Cached from Oslib by Init. Ok_Click also writes this flag after a successful or reverted
    /// save.
    /// </summary>
    private static bool m_blAdminModeOn=false;
    /// <summary>
    /// Read by ShowAdminMenu. Only Init sets it.
    /// </summary>
    private static bool m_blAdminModeAllowed=false;
    /// <summary>
    /// Gates every edit in the dialog and the visibility of the note and restart button.
    /// </summary>
    private static bool m_blAdminModeChangable=false;
    #endregion

    #region windows form designer
    //--------------------
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
      {
      // Designer components are disposed only when called from Dispose() and the container exists.
      if (disposing&&(components!=null))
        {
        components.Dispose();
        }
      base.Dispose(disposing);
      }

    //--------------------
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
      {
      this.m_panelDividerTop=new System.Windows.Forms.Panel();
      this.m_tablelayoutpanelMain=new System.Windows.Forms.TableLayoutPanel();
      this.m_corecontrollabelAdminModeNote=new drvletcore.CoreControlLabel();
      this.m_corecontrolbuttonRestart=new drvletcore.CoreControlButton();
      this.m_tablelayoutpanelSettings=new System.Windows.Forms.TableLayoutPanel();
      this.m_corecontrollabelsectionAdminMode=new drvletcore.CoreControlLabelSection();
      this.m_corecontroltoggleAdminMode=new drvletcore.CoreControlToggle();
      this.m_corecontrollabelsectionReadOnly=new drvletcore.CoreControlLabelSection();
      this.m_corecontroltogglelist=new drvletcore.CoreControlToggleList();
      this.m_corecontrolbuttonSelectAll=new drvletcore.CoreControlButton();
      this.m_tablelayoutpanelButtons=new System.Windows.Forms.TableLayoutPanel();
      this.m_corecontrolbuttonOk=new drvletcore.CoreControlButton();
      this.m_corecontrolbuttonCancel=new drvletcore.CoreControlButton();
      this.m_tablelayoutpanelMain.SuspendLayout();
      this.m_tablelayoutpanelSettings.SuspendLayout();
      this.m_tablelayoutpanelButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_panelDividerTop
      // 
      this.m_panelDividerTop.AutoSize=true;
      this.m_panelDividerTop.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_panelDividerTop.BackColor=System.Drawing.SystemColors.Control;
      this.m_panelDividerTop.Dock=System.Windows.Forms.DockStyle.Fill;
      this.m_panelDividerTop.Location=new System.Drawing.Point(0,0);
      this.m_panelDividerTop.Margin=new System.Windows.Forms.Padding(0);
      this.m_panelDividerTop.Name="m_panelDividerTop";
      this.m_panelDividerTop.Size=new System.Drawing.Size(522,2);
      this.m_panelDividerTop.TabIndex=0;
      // 
      // m_tablelayoutpanelMain
      // 
      this.m_tablelayoutpanelMain.AutoSize=true;
      this.m_tablelayoutpanelMain.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_tablelayoutpanelMain.BackColor=System.Drawing.SystemColors.Window;
      this.m_tablelayoutpanelMain.ColumnCount=1;
      this.m_tablelayoutpanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_tablelayoutpanelMain.Controls.Add(this.m_panelDividerTop,0,0);
      this.m_tablelayoutpanelMain.Controls.Add(this.m_corecontrollabelAdminModeNote,0,1);
      this.m_tablelayoutpanelMain.Controls.Add(this.m_corecontrolbuttonRestart,0,2);
      this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelSettings,0,3);
      this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelButtons,0,4);
      this.m_tablelayoutpanelMain.Location=new System.Drawing.Point(0,0);
      this.m_tablelayoutpanelMain.Margin=new System.Windows.Forms.Padding(0);
      this.m_tablelayoutpanelMain.Name="m_tablelayoutpanelMain";
      this.m_tablelayoutpanelMain.RowCount=5;
      this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute,2F));
      this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelMain.Size=new System.Drawing.Size(522,354);
      this.m_tablelayoutpanelMain.TabIndex=0;
      // 
      // m_corecontrollabelAdminModeNote
      // 
      this.m_corecontrollabelAdminModeNote.AutoSize=true;
      this.m_corecontrollabelAdminModeNote.Location=new System.Drawing.Point(6,78);
      this.m_corecontrollabelAdminModeNote.Margin=new System.Windows.Forms.Padding(6,10,0,12);
      this.m_corecontrollabelAdminModeNote.Name="m_corecontrollabelAdminModeNote";
      this.m_corecontrollabelAdminModeNote.Size=new System.Drawing.Size(421,20);
      this.m_corecontrollabelAdminModeNote.TabIndex=1;
      this.m_corecontrollabelAdminModeNote.Text="* changes require you to have administator rights";
      // 
      // m_corecontrolbuttonRestart
      // 
      this.m_corecontrolbuttonRestart.Location=new System.Drawing.Point(10,110);
      this.m_corecontrolbuttonRestart.Margin=new System.Windows.Forms.Padding(10,0,0,36);
      this.m_corecontrolbuttonRestart.Name="m_corecontrolbuttonRestart";
      this.m_corecontrolbuttonRestart.Size=new System.Drawing.Size(178,36);
      this.m_corecontrolbuttonRestart.TabIndex=2;
      this.m_corecontrolbuttonRestart.Text="restart as administrator";
      this.m_corecontrolbuttonRestart.Click+=new System.EventHandler(this.Restart_Click);
      // 
      // m_tablelayoutpanelSettings
      // 
      this.m_tablelayoutpanelSettings.AutoSize=true;
      this.m_tablelayoutpanelSettings.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_tablelayoutpanelSettings.BackColor=System.Drawing.Color.Transparent;
      this.m_tablelayoutpanelSettings.ColumnCount=1;
      this.m_tablelayoutpanelSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelsectionAdminMode,0,0);
      this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontroltoggleAdminMode,0,1);
      this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelsectionReadOnly,0,2);
      this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontroltogglelist,0,3);
      this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrolbuttonSelectAll,0,4);
      this.m_tablelayoutpanelSettings.Location=new System.Drawing.Point(10,12);
      this.m_tablelayoutpanelSettings.Margin=new System.Windows.Forms.Padding(10,10,12,0);
      this.m_tablelayoutpanelSettings.MinimumSize=new System.Drawing.Size(500,0);
      this.m_tablelayoutpanelSettings.Name="m_tablelayoutpanelSettings";
      this.m_tablelayoutpanelSettings.RowCount=5;
      this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelSettings.Size=new System.Drawing.Size(500,260);
      this.m_tablelayoutpanelSettings.TabIndex=3;
      // 
      // m_corecontrollabelsectionAdminMode
      // 
      this.m_corecontrollabelsectionAdminMode.AutoSize=true;
      this.m_corecontrollabelsectionAdminMode.Location=new System.Drawing.Point(0,0);
      this.m_corecontrollabelsectionAdminMode.Margin=new System.Windows.Forms.Padding(0,0,0,12);
      this.m_corecontrollabelsectionAdminMode.Name="m_corecontrollabelsectionAdminMode";
      this.m_corecontrollabelsectionAdminMode.Size=new System.Drawing.Size(63,28);
      this.m_corecontrollabelsectionAdminMode.TabIndex=2;
      this.m_corecontrollabelsectionAdminMode.Text="administrator mode";
      // 
      // m_corecontroltoggleAdminMode
      // 
      this.m_corecontroltoggleAdminMode.Checked=true;
      this.m_corecontroltoggleAdminMode.Click+=new System.EventHandler(this.AdminMode_Click);
      this.m_corecontroltoggleAdminMode.Location=new System.Drawing.Point(6,40);
      this.m_corecontroltoggleAdminMode.Margin=new System.Windows.Forms.Padding(6,0,0,12);
      this.m_corecontroltoggleAdminMode.Name="m_corecontroltoggleAdminMode";
      this.m_corecontroltoggleAdminMode.Size=new System.Drawing.Size(131,26);
      this.m_corecontroltoggleAdminMode.TabIndex=3;
      this.m_corecontroltoggleAdminMode.TextChecked="turned on";
      this.m_corecontroltoggleAdminMode.TextUnChecked="turned off";
      // 
      // m_corecontrollabelsectionReadOnly
      // 
      this.m_corecontrollabelsectionReadOnly.AutoSize=true;
      this.m_corecontrollabelsectionReadOnly.Location=new System.Drawing.Point(0,146);
      this.m_corecontrollabelsectionReadOnly.Margin=new System.Windows.Forms.Padding(0,36,0,12);
      this.m_corecontrollabelsectionReadOnly.Name="m_corecontrollabelsectionReadOnly";
      this.m_corecontrollabelsectionReadOnly.Size=new System.Drawing.Size(228,28);
      this.m_corecontrollabelsectionReadOnly.TabIndex=4;
      this.m_corecontrollabelsectionReadOnly.Text="scanners with read-only configurations";
      // 
      // m_corecontroltogglelist
      // 
      this.m_corecontroltogglelist.AutoScroll=true;
      this.m_corecontroltogglelist.AutoSize=true;
      this.m_corecontroltogglelist.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_corecontroltogglelist.BackColor=System.Drawing.Color.Transparent;
      this.m_corecontroltogglelist.Location=new System.Drawing.Point(6,224);
      this.m_corecontroltogglelist.Margin=new System.Windows.Forms.Padding(6,0,0,12);
      this.m_corecontroltogglelist.MaximumSize=new System.Drawing.Size(500,0);
      this.m_corecontroltogglelist.MinimumSize=new System.Drawing.Size(200,0);
      this.m_corecontroltogglelist.Name="m_corecontroltogglelist";
      this.m_corecontroltogglelist.Size=new System.Drawing.Size(200,24);
      this.m_corecontroltogglelist.TabIndex=5;
      // 
      // m_corecontrolbuttonSelectAll
      // 
      this.m_corecontrolbuttonSelectAll.Location=new System.Drawing.Point(6,0);
      this.m_corecontrolbuttonSelectAll.Margin=new System.Windows.Forms.Padding(6,0,0,12);
      this.m_corecontrolbuttonSelectAll.Name="m_corecontrolbuttonSelectAll";
      this.m_corecontrolbuttonSelectAll.Size=new System.Drawing.Size(112,36);
      this.m_corecontrolbuttonSelectAll.TabIndex=6;
      this.m_corecontrolbuttonSelectAll.Text="set all";
      this.m_corecontrolbuttonSelectAll.Click+=new System.EventHandler(this.SelectAll_Click);
      // 
      // m_tablelayoutpanelButtons
      // 
      this.m_tablelayoutpanelButtons.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom|System.Windows.Forms.AnchorStyles.Right)));
      this.m_tablelayoutpanelButtons.AutoSize=true;
      this.m_tablelayoutpanelButtons.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_tablelayoutpanelButtons.ColumnCount=2;
      this.m_tablelayoutpanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_tablelayoutpanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.m_tablelayoutpanelButtons.Controls.Add(this.m_corecontrolbuttonOk,0,0);
      this.m_tablelayoutpanelButtons.Controls.Add(this.m_corecontrolbuttonCancel,1,0);
      this.m_tablelayoutpanelButtons.Location=new System.Drawing.Point(268,308);
      this.m_tablelayoutpanelButtons.Margin=new System.Windows.Forms.Padding(10,36,10,10);
      this.m_tablelayoutpanelButtons.Name="m_tablelayoutpanelButtons";
      this.m_tablelayoutpanelButtons.RowCount=1;
      this.m_tablelayoutpanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.m_tablelayoutpanelButtons.Size=new System.Drawing.Size(244,36);
      this.m_tablelayoutpanelButtons.TabIndex=4;
      // 
      // m_corecontrolbuttonOk
      // 
      this.m_corecontrolbuttonOk.Location=new System.Drawing.Point(10,0);
      this.m_corecontrolbuttonOk.Margin=new System.Windows.Forms.Padding(10,0,0,0);
      this.m_corecontrolbuttonOk.Name="m_corecontrolbuttonOk";
      this.m_corecontrolbuttonOk.Size=new System.Drawing.Size(112,36);
      this.m_corecontrolbuttonOk.TabIndex=1;
      this.m_corecontrolbuttonOk.Text="ok";
      this.m_corecontrolbuttonOk.Click+=new System.EventHandler(this.Ok_Click);
      // 
      // m_corecontrolbuttonCancel
      // 
      this.m_corecontrolbuttonCancel.Location=new System.Drawing.Point(132,0);
      this.m_corecontrolbuttonCancel.Margin=new System.Windows.Forms.Padding(10,0,0,0);
      this.m_corecontrolbuttonCancel.Name="m_corecontrolbuttonCancel";
      this.m_corecontrolbuttonCancel.Size=new System.Drawing.Size(112,36);
      this.m_corecontrolbuttonCancel.TabIndex=2;
      this.m_corecontrolbuttonCancel.Text="cancel";
      this.m_corecontrolbuttonCancel.Click+=new System.EventHandler(this.Cancel_Click);
      // 
      // FormAdmin
      // 
      this.AutoScaleDimensions=new System.Drawing.SizeF(8F,20F);
      this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize=true;
      this.AutoSizeMode=System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.CancelButton=this.m_corecontrolbuttonCancel;
      this.ClientSize=new System.Drawing.Size(536,378);
      this.Controls.Add(this.m_tablelayoutpanelMain);
      this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox=false;
      this.MinimizeBox=false;
      this.Name="FormAdmin";
      this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text="administration";
      this.m_tablelayoutpanelMain.ResumeLayout(false);
      this.m_tablelayoutpanelMain.PerformLayout();
      this.m_tablelayoutpanelSettings.ResumeLayout(false);
      this.m_tablelayoutpanelSettings.PerformLayout();
      this.m_tablelayoutpanelButtons.ResumeLayout(false);
      this.m_tablelayoutpanelButtons.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

      }

    /// <summary>
    /// Container for designer components. Dispose releases it only when it is not null.
    /// </summary>
    private IContainer components;
    private TableLayoutPanel m_tablelayoutpanelMain;
    private Panel m_panelDividerTop;
    private CoreControlLabel m_corecontrollabelAdminModeNote;
    private CoreControlButton m_corecontrolbuttonRestart;
    private TableLayoutPanel m_tablelayoutpanelSettings;
    private CoreControlLabelSection m_corecontrollabelsectionAdminMode;
    /// <summary>
    /// The designer sets Checked to true. The constructor overwrites it with the stored mode before
    /// AdminMode_Click syncs the read-only controls.
    /// </summary>
    private CoreControlToggle m_corecontroltoggleAdminMode;
    private CoreControlLabelSection m_corecontrollabelsectionReadOnly;
    /// <summary>
    /// Holds one toggle per model. GetChanges returns the toggles whose state differs from what
    /// Fill received, and Ok_Click saves those.
    /// </summary>
    private CoreControlToggleList m_corecontroltogglelist;
    private CoreControlButton m_corecontrolbuttonSelectAll;
    private TableLayoutPanel m_tablelayoutpanelButtons;
    private CoreControlButton m_corecontrolbuttonOk;
    /// <summary>
    /// Also registered as the form's CancelButton, so pressing Escape runs Cancel_Click and closes
    /// with Cancel.
    /// </summary>
    private CoreControlButton m_corecontrolbuttonCancel;
    #endregion
    }
  }

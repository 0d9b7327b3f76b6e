namespace ixtadex
{

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using drvletcore;


public class FormAbout : FormCore
{
  private IContainer components;

  private TableLayoutPanel m_tablelayoutpanelMain;
  /// <summary>
  /// Also set as the form's CancelButton, so Escape and Stop both go through this button.
  /// </summary>
  private CoreControlButton m_corecontrolbuttonOk;

  private Panel m_panelDividerTop;

  private CoreControlDataGridView m_corecontroldatagridview;

  private PictureBox m_picturebox;
  private TableLayoutPanel m_tablelayoutpanel;

  private CoreControlLabel m_corecontrollabelCopyright;
  private CoreControlLabel m_corecontrollabelName;
  private CoreControlLabel m_corecontrollabelVersion;
  private CoreControlLabel m_corecontrollabelTable;
  private CoreControlLabel m_corecontrollabelNote;

  protected override void Stop()
  {
    // Closes any open drvlet about dialog and its modal wait before the form itself is dismissed.
    AboutClosedEvent(null, EventArgs.Empty);
    m_corecontrolbuttonOk.PerformClick();
  }

  public FormAbout()
  {
    // The readonly list has to be assigned here, before the duplicate check below uses it.
    m_lcfgmgrdatadrvlet = new List<CfgmgrDataDrvlet>();
    InitializeComponent();

    Icon = Program.GetTrayIcon(false);

    // user interface
    Text = FormResources.String("AboutTitle");

    //
    // dialog is shown modal and expands to a size of 936 x 483 points
    //

    m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");

    m_corecontrollabelTable.Text = Resources.Strings.AboutGridLabel;
    m_corecontrollabelNote.Text = Resources.Strings.AboutGridNote;

    // tray icon
    m_picturebox.Image = Properties.Resources.TrayIcon.ToBitmap();

    m_corecontrollabelName.Text = Resources.Strings.Title;
    m_corecontrollabelVersion.Text = FormResources.StringVersion("AboutVersion");
    m_corecontrollabelCopyright.Text = FormResources.StringCopyright("AboutCopyright", "2021");

    //
    // populate datagridview with all drvlets installed on the local
    // system; nothing is listed if a drvlet key is found twice
    //
    DataGridViewImageColumn datagridviewcolumnimage = new DataGridViewImageColumn();
    datagridviewcolumnimage.Name = "image";
    datagridviewcolumnimage.HeaderText = "";
    datagridviewcolumnimage.Image = null;
    datagridviewcolumnimage.ImageLayout = DataGridViewImageCellLayout.Zoom;
    datagridviewcolumnimage.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
    datagridviewcolumnimage.Width = 32;

    // With 4 pixels of padding on each side, the 32-pixel column leaves 24 pixels for the zoomed
    // image.
    DataGridViewCell datagridviewcelltemplate = datagridviewcolumnimage.CellTemplate;
    if (datagridviewcelltemplate != null)
    {
      datagridviewcelltemplate.Style.Padding = new Padding(4);
    }

    m_corecontroldatagridview.Columns.Clear();
    m_corecontroldatagridview.Columns.Add(datagridviewcolumnimage);
    m_corecontroldatagridview.Columns.Add("name", Resources.Strings.AboutGridName);
    m_corecontroldatagridview.Columns.Add("version", Resources.Strings.AboutGridVersion);
    m_corecontroldatagridview.Columns.Add("description", Resources.Strings.AboutGridDescription);
    // Hidden column holding each row's drvlet key; ShowDrvletAbout reads it back by the name
    // "key", so the name must stay in sync.
    m_corecontroldatagridview.Columns.Add("key", "");
    m_corecontroldatagridview.Columns.Add("fill", "");

    m_corecontroldatagridview.Rows.Clear(); // restart not manualy added rows

    DataGridViewColumn datagridviewcolumnkey = m_corecontroldatagridview.Columns["key"];
    if (datagridviewcolumnkey != null)
    {
      datagridviewcolumnkey.Visible = false;
    }
    DataGridViewColumn datagridviewcolumnfill = m_corecontroldatagridview.Columns["fill"];
    if (datagridviewcolumnfill != null)
    {
      // The fill column takes the leftover width, so the AllCells-sized data columns keep their
      // natural widths.
      datagridviewcolumnfill.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
    }

    foreach (DataGridViewColumn column in m_corecontroldatagridview.Columns)
    {
      column.SortMode = DataGridViewColumnSortMode.NotSortable;
    }
    m_corecontroldatagridview.EnableHeadersVisualStyles = false;

    // Replaces the designer's CellSelect mode set in InitializeComponent.
    m_corecontroldatagridview.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;

    // on a duplicate key, clear the list and stop
    foreach (string drvletkey in Oslib.GetDrvletsCached())
    {
      CfgmgrDataDrvlet cdata = new CfgmgrDataDrvlet(drvletkey, true);
      // Each new key is compared against every key already collected, so n drvlets cost about
      // n*n/2 comparisons.
      foreach (CfgmgrDataDrvlet cdata_checkcdata in m_lcfgmgrdatadrvlet)
      {
        if (cdata.Key == cdata_checkcdata.Key)
        {
          string msgerror;

          msgerror = "drvlet key already exists: " + cdata_checkcdata.Key;

          Oslib.LogDebug(ref msgerror);
          m_lcfgmgrdatadrvlet.Clear();
          // Returning here leaves the grid with columns but no rows, skips the sort, and never
          // attaches the click and key handlers.
          return;
        }
      }
      m_lcfgmgrdatadrvlet.Add(cdata);
    }

    // fill more than one row, copy from/to local values
    foreach (CfgmgrDataDrvlet cdata in m_lcfgmgrdatadrvlet)
    {
      // Stays null when the drvlet has no image, and is passed to the image cell as it is.
      object imagedrvlet = null;
      Image image = cdata.GraphicImage;
      if (image != null)
      {
        imagedrvlet = image;
      }

      string msg;
      // Copied into locals because the conversion takes both arguments by ref.
      msg = cdata.VersionPackage;
      char endchar = '.';
      m_corecontroldatagridview.Rows.Add(
        imagedrvlet,
        cdata.Name,
        OslibConvert.VersionUserFromMMmmppee(ref msg, ref endchar),
        cdata.Description,
        cdata.Key
        );
    }

    // "sort the datagridview"
    m_corecontroldatagridview.Sort(m_corecontroldatagridview.Columns["name"], ListSortDirection.Ascending);
    // Attached only after a successful fill, so an empty grid from a duplicate key never reacts to
    // input.
    m_corecontroldatagridview.CellClick += Datagridview_CellClick;
    m_corecontroldatagridview.PreviewKeyDown += Datagridview_PreviewKeyDown;
  }

  //
  // About drvlet description support instance.
  //
  private readonly List<CfgmgrDataDrvlet> m_lcfgmgrdatadrvlet;

  //
  // About drvlet support
  //
  private void AboutClosedEvent(object sender, EventArgs e)
  {
    // Closes the drvlet's remote dialog first, then ends the modal wait begun in ShowDrvletAbout.
    OslibRemotedrvlet.CloseAboutDialog();
    ModalClose();
  }

  private void Datagridview_CellClick(object sender, DataGridViewCellEventArgs e)
  {
    // A RowIndex of -1 is the column header row, so header clicks are ignored.
    if (e.RowIndex >= 0)
    {
      ShowDrvletAbout();
    }
  }

  private void Datagridview_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
  {
    // Lets the keyboard open the current row's drvlet the same way a click does.
    if (e.KeyValue == (int)Keys.Space)
    {
      ShowDrvletAbout();
    }
  }

  private void Datagridview_SelectionChanged(object sender, EventArgs e)
  {
    // Clearing the selection on every change keeps rows unhighlighted; CurrentRow is left in
    // place, which ShowDrvletAbout still relies on.
    m_corecontroldatagridview.ClearSelection();
  }

  private void ShowDrvletAbout()
  {
    if (m_corecontroldatagridview.CurrentRow == null)
    {
      string msg;
      msg = "no drvlet key found";
      Oslib.LogError(ref msg);
      return;
    }

    // get the current selected drvlet key
    string drvletkey;
    // A null or non-string cell value becomes an empty string, so the check below handles both the
    // same way.
    drvletkey = m_corecontroldatagridview.CurrentRow.Cells["key"].Value as string ?? "";

    if (string.IsNullOrEmpty(drvletkey))
    {
      string msg;
      msg = "no drvlet key found";
      Oslib.LogError(ref msg);
      return;
    }

    string msgdebug;
    msgdebug = "show drvelt about: " + drvletkey;
    Oslib.LogDebug(ref msgdebug);

    // show the about dialog, of the selected drvlet
    IntPtr handler;
    // AboutClosedEvent is handed over as the callback that ends the wait when the drvlet's dialog
    // closes.
    handler = OslibRemotedrvlet.ShowAboutDialog(this, AboutClosedEvent, drvletkey);
    // A zero handle means the drvlet dialog could not be shown, so no modal wait is started.
    if (handler == IntPtr.Zero)
    {
      // drvlet user interface cannot be show
      return;
    }

    // wait for dialog from drvlet to close
    ModalShowDialog(handler, Resources.Strings.Title);
  }


#region Windows Forms Designer generated code

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    // The components container is disposed only on an explicit Dispose, not during finalization.
    if (disposing && (components != null))
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    m_tablelayoutpanelMain = new TableLayoutPanel();
    m_panelDividerTop = new Panel();
    m_tablelayoutpanel = new TableLayoutPanel();
    m_picturebox = new PictureBox();
    m_corecontrollabelCopyright = new CoreControlLabel();
    m_corecontrollabelName = new CoreControlLabel();
    m_corecontrollabelVersion = new CoreControlLabel();
    m_corecontrollabelTable = new CoreControlLabel();
    m_corecontroldatagridview = new CoreControlDataGridView();
    m_corecontrollabelNote = new CoreControlLabel();
    m_corecontrolbuttonOk = new CoreControlButton();
    m_tablelayoutpanelMain.SuspendLayout();
    m_tablelayoutpanel.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)m_picturebox).BeginInit();
    ((System.ComponentModel.ISupportInitialize)m_corecontroldatagridview).BeginInit();
    SuspendLayout();
    // 
    // m_tablelayoutpanelMain
    // 
    m_tablelayoutpanelMain.AutoSize = true;
    m_tablelayoutpanelMain.AutoSizeMode = AutoSizeMode.GrowOnly;
    m_tablelayoutpanelMain.BackColor = SystemColors.Window;
    m_tablelayoutpanelMain.ColumnCount = 1;
    m_tablelayoutpanelMain.ColumnStyles.Add(new ColumnStyle());
    m_tablelayoutpanelMain.Controls.Add(m_panelDividerTop);
    m_tablelayoutpanelMain.Controls.Add(m_tablelayoutpanel);
    m_tablelayoutpanelMain.Controls.Add(m_corecontrollabelTable);
    m_tablelayoutpanelMain.Controls.Add(m_corecontroldatagridview);
    m_tablelayoutpanelMain.Controls.Add(m_corecontrollabelNote);
    m_tablelayoutpanelMain.Controls.Add(m_corecontrolbuttonOk);
    m_tablelayoutpanelMain.Dock = DockStyle.Fill;
    m_tablelayoutpanelMain.Location = new Point(0, 0);
    m_tablelayoutpanelMain.Margin = new Padding(0);
    m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
    m_tablelayoutpanelMain.RowCount = 6;
    m_tablelayoutpanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
    m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
    m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
    m_tablelayoutpanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
    m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
    m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
    m_tablelayoutpanelMain.Size = new Size(936, 483);
    m_tablelayoutpanelMain.TabIndex = 1;
    // 
    // m_panelDividerTop
    // 
    m_panelDividerTop.AutoSizeMode = AutoSizeMode.GrowOnly;
    m_panelDividerTop.BackColor = SystemColors.Control;
    m_panelDividerTop.Dock = DockStyle.Top;
    m_panelDividerTop.Location = new Point(0, 0);
    m_panelDividerTop.Margin = new Padding(0);
    m_panelDividerTop.Name = "m_panelDividerTop";
    m_panelDividerTop.Size = new Size(938, 2);
    m_panelDividerTop.TabIndex = 1;
    // 
    // m_tablelayoutpanel
    // 
    m_tablelayoutpanel.AutoSize = true;
    m_tablelayoutpanel.AutoSizeMode = AutoSizeMode.GrowOnly;
    m_tablelayoutpanel.ColumnCount = 2;
    m_tablelayoutpanel.ColumnStyles.Add(new ColumnStyle());
    m_tablelayoutpanel.ColumnStyles.Add(new ColumnStyle());
    m_tablelayoutpanel.Controls.Add(m_picturebox, 0, 0);
    m_tablelayoutpanel.Controls.Add(m_corecontrollabelCopyright, 1, 2);
    m_tablelayoutpanel.Controls.Add(m_corecontrollabelName, 1, 0);
    m_tablelayoutpanel.Controls.Add(m_corecontrollabelVersion, 1, 1);
    m_tablelayoutpanel.Location = new Point(12, 12);
    m_tablelayoutpanel.Margin = new Padding(12, 10, 12, 0);
    m_tablelayoutpanel.Name = "m_tablelayoutpanel";
    m_tablelayoutpanel.RowCount = 3;
    m_tablelayoutpanel.RowStyles.Add(new RowStyle());
    m_tablelayoutpanel.RowStyles.Add(new RowStyle());
    m_tablelayoutpanel.RowStyles.Add(new RowStyle());
    m_tablelayoutpanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
    m_tablelayoutpanel.Size = new Size(128, 68);
    m_tablelayoutpanel.TabIndex = 2;
    // 
    // m_picturebox
    // 
    m_picturebox.Location = new Point(0, 0);
    m_picturebox.Margin = new Padding(0, 0, 8, 0);
    m_picturebox.MaximumSize = new Size(48, 48);
    m_picturebox.MinimumSize = new Size(48, 48);
    m_picturebox.Name = "m_picturebox";
    m_tablelayoutpanel.SetRowSpan(m_picturebox, 3);
    m_picturebox.Size = new Size(48, 48);
    m_picturebox.SizeMode = PictureBoxSizeMode.Zoom;
    m_picturebox.TabIndex = 2;
    m_picturebox.TabStop = false;
    // 
    // m_corecontrollabelCopyright
    // 
    m_corecontrollabelCopyright.AutoSize = true;
    m_corecontrollabelCopyright.Location = new Point(56, 48);
    m_corecontrollabelCopyright.Margin = new Padding(0, 4, 0, 0);
    m_corecontrollabelCopyright.Name = "m_corecontrollabelCopyright";
    m_corecontrollabelCopyright.Size = new Size(72, 20);
    m_corecontrollabelCopyright.TabIndex = 3;
    m_corecontrollabelCopyright.Text = "copyright";
    // 
    // m_corecontrollabelName
    // 
    m_corecontrollabelName.AutoSize = true;
    m_corecontrollabelName.Location = new Point(56, 0);
    m_corecontrollabelName.Margin = new Padding(0);
    m_corecontrollabelName.Name = "m_corecontrollabelName";
    m_corecontrollabelName.Size = new Size(46, 20);
    m_corecontrollabelName.TabIndex = 1;
    m_corecontrollabelName.Text = "name";
    // 
    // m_corecontrollabelVersion
    // 
    m_corecontrollabelVersion.AutoSize = true;
    m_corecontrollabelVersion.Location = new Point(56, 24);
    m_corecontrollabelVersion.Margin = new Padding(0, 4, 0, 0);
    m_corecontrollabelVersion.Name = "m_corecontrollabelVersion";
    m_corecontrollabelVersion.Size = new Size(56, 20);
    m_corecontrollabelVersion.TabIndex = 2;
    m_corecontrollabelVersion.Text = "version";
    // 
    // m_corecontrollabelTable
    // 
    m_corecontrollabelTable.AutoSize = true;
    m_corecontrollabelTable.Location = new Point(10, 112);
    m_corecontrollabelTable.Margin = new Padding(10, 32, 12, 0);
    m_corecontrollabelTable.Name = "m_corecontrollabelTable";
    m_corecontrollabelTable.Size = new Size(151, 20);
    m_corecontrollabelTable.TabIndex = 3;
    m_corecontrollabelTable.Text = "installed components";
    // 
    // m_corecontroldatagridview
    // 
    m_corecontroldatagridview.AllowUserToAddRows = false;
    m_corecontroldatagridview.AllowUserToDeleteRows = false;
    m_corecontroldatagridview.AllowUserToResizeRows = false;
    m_corecontroldatagridview.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    m_corecontroldatagridview.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
    m_corecontroldatagridview.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
    m_corecontroldatagridview.CellBorderStyle = DataGridViewCellBorderStyle.None;
    m_corecontroldatagridview.ColumnHeadersHeight = 29;
    m_corecontroldatagridview.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
    m_corecontroldatagridview.Location = new Point(12, 140);
    m_corecontroldatagridview.Margin = new Padding(12, 8, 10, 0);
    m_corecontroldatagridview.MinimumSize = new Size(914, 266);
    m_corecontroldatagridview.MultiSelect = false;
    m_corecontroldatagridview.Name = "m_corecontroldatagridview";
    m_corecontroldatagridview.ReadOnly = true;
    m_corecontroldatagridview.RowHeadersVisible = false;
    m_corecontroldatagridview.RowHeadersWidth = 51;
    m_corecontroldatagridview.SelectionMode = DataGridViewSelectionMode.CellSelect;
    m_corecontroldatagridview.ShowCellErrors = false;
    m_corecontroldatagridview.ShowCellToolTips = false;
    m_corecontroldatagridview.ShowEditingIcon = false;
    m_corecontroldatagridview.ShowRowErrors = false;
    m_corecontroldatagridview.Size = new Size(916, 271);
    m_corecontroldatagridview.TabIndex = 4;
    m_corecontroldatagridview.SelectionChanged += Datagridview_SelectionChanged;
    // 
    // m_corecontrollabelNote
    // 
    m_corecontrollabelNote.AutoSize = true;
    m_corecontrollabelNote.Location = new Point(12, 417);
    m_corecontrollabelNote.Margin = new Padding(12, 6, 12, 0);
    m_corecontrollabelNote.Name = "m_corecontrollabelNote";
    m_corecontrollabelNote.Size = new Size(336, 20);
    m_corecontrollabelNote.TabIndex = 5;
    m_corecontrollabelNote.Text = "* select a component to get more details about it";
    // 
    // m_corecontrolbuttonOk
    // 
    m_corecontrolbuttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
    m_corecontrolbuttonOk.Location = new Point(814, 437);
    m_corecontrolbuttonOk.Margin = new Padding(0, 0, 12, 10);
    m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
    m_corecontrolbuttonOk.Size = new Size(112, 36);
    m_corecontrolbuttonOk.TabIndex = 0;
    m_corecontrolbuttonOk.Text = "ok";
    // 
    // FormAbout
    // 
    AutoScaleDimensions = new SizeF(8F, 20F);
    AutoScaleMode = AutoScaleMode.Font;
    AutoSize = true;
    AutoSizeMode = AutoSizeMode.GrowOnly;
    BackColor = SystemColors.Window;
    CancelButton = m_corecontrolbuttonOk;
    ClientSize = new Size(936, 483);
    Controls.Add(m_tablelayoutpanelMain);
    MinimizeBox = false;
    Name = "FormAbout";
    SizeGripStyle = SizeGripStyle.Hide;
    StartPosition = FormStartPosition.CenterScreen;
    Text = "about";
    m_tablelayoutpanelMain.ResumeLayout(false);
    m_tablelayoutpanelMain.PerformLayout();
    m_tablelayoutpanel.ResumeLayout(false);
    m_tablelayoutpanel.PerformLayout();
    ((System.ComponentModel.ISupportInitialize)m_picturebox).EndInit();
    ((System.ComponentModel.ISupportInitialize)m_corecontroldatagridview).EndInit();
    ResumeLayout(false);
    PerformLayout();

  }
  #endregion
}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using drvletcore;

namespace ixtadex
{
  /// <summary>
  /// Form that displays information about a ixtadex installation
  /// </summary>
  [global::WinRT.WinRTRuntimeClassName("Windows.Foundation.IClosable")]
  [global::WinRT.WinRTExposedType(typeof(global::WinRT.ixtadexVtableClasses.ixtadex_UserControlActionWinRTTypeDetails))]
  public class FormAbout : FormCore
  {
    /// <summary>
    /// Filled only while the constructor runs and used to spot repeated keys before any row exists;
    /// the rows are then built from it in list order.
    /// </summary>
    private readonly List<CfgmgrDataDrvlet> m_lcfgmgrdatadrvlet;

    /// <summary>
    /// Closes any open component dialog and ends the modal state before the OK click closes this
    /// form.
    /// </summary>
    protected override void Stop()
    {
      AboutClosedEvent(null, EventArgs.Empty);
      // Runs after the cleanup call, so the form closes only once the modal state has been ended.
      m_corecontrolbuttonOk.PerformClick();
    }

    public FormAbout()
    {
      // Created before InitializeComponent, so the early return on a duplicate key still leaves a
      // valid, empty list.
      m_lcfgmgrdatadrvlet = new List<CfgmgrDataDrvlet>();
      InitializeComponent();
      this.Icon = Program.GetTrayIcon();
      this.Text = FormResources.String("AboutTitle");
      m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
      m_corecontrollabelTable.Text = Resources.Strings.AboutGridLabel;
      m_corecontrollabelNote.Text = Resources.Strings.AboutGridNote;
      m_picturebox.Image = Properties.Resources.TrayIcon.ToBitmap();
      m_corecontrollabelName.Text = Resources.Strings.Title;
      m_corecontrollabelVersion.Text = FormResources.StringVersion("AboutVersion");
      m_corecontrollabelCopyright.Text = FormResources.StringCopyright("AboutCopyright", null, "2021");
      // AutoSizeMode None keeps this column out of the grid's AllCells sizing, so it stays 32
      // pixels wide; with 4 pixels of padding on each side the zoomed icon gets 24 pixels.
      var columnImage = new DataGridViewImageColumn
      {
        Name = "image",
        HeaderText = "",
        Image = null,
        ImageLayout = DataGridViewImageCellLayout.Zoom,
        AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
        Width = 32
      };
      columnImage.CellTemplate.Style.Padding = new Padding(4);

      m_corecontroldatagridview.Columns.Clear();
      m_corecontroldatagridview.Columns.Add(columnImage);
      m_corecontroldatagridview.Columns.Add("name", Resources.Strings.AboutGridName);
      m_corecontroldatagridview.Columns.Add("version", Resources.Strings.AboutGridVersion);
      m_corecontroldatagridview.Columns.Add("description", Resources.Strings.AboutGridDescription);
      // Hidden column holding each row's drvlet key. ShowDrvletAbout reads the key from the
      // current row, because sorting changes row order and a list index would no longer match.
      m_corecontroldatagridview.Columns.Add("key", "");
      // Takes the width left over by the auto-sized columns so the grid has no blank area at the
      // right.
      m_corecontroldatagridview.Columns.Add("fill", "");
      m_corecontroldatagridview.Rows.Clear();
      m_corecontroldatagridview.Columns["key"].Visible = false;
      m_corecontroldatagridview.Columns["fill"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      // Header clicks never reorder the table; the only ordering is the sort by name once all rows
      // are added.
      foreach (DataGridViewColumn datagridviewcolumn in m_corecontroldatagridview.Columns)
      {
        datagridviewcolumn.SortMode = DataGridViewColumnSortMode.NotSortable;
      }
      m_corecontroldatagridview.EnableHeadersVisualStyles = false;
      // Runs after InitializeComponent, so it replaces the CellSelect mode set there.
      m_corecontroldatagridview.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
      foreach (string filepathdrvlet in Oslib.GetDrvletsCached())
      {
        var cfgmgrdatadrvlet = new CfgmgrDataDrvlet(filepathdrvlet, true);
        // A duplicate key empties the list and leaves the constructor early, so the table stays
        // empty, is not sorted, and the click and Space handlers are never attached.
        foreach (CfgmgrDataDrvlet cfgmgrdatadrvletExisting in m_lcfgmgrdatadrvlet)
        {
          if (cfgmgrdatadrvlet.Key == cfgmgrdatadrvletExisting.Key)
          {
            string message = "drvlet key already exists: " + cfgmgrdatadrvletExisting.Key;
            Oslib.LogDebug(ref message);
            m_lcfgmgrdatadrvlet.Clear();
            return;
          }
        }
        m_lcfgmgrdatadrvlet.Add(cfgmgrdatadrvlet);
      }
      foreach (CfgmgrDataDrvlet cfgmgrdatadrvlet in m_lcfgmgrdatadrvlet)
      {
        // The cell gets null when GraphicImage is not an Image, including when it is null.
        object graphic = null;
        if (cfgmgrdatadrvlet.GraphicImage is Image)
        {
          graphic = cfgmgrdatadrvlet.GraphicImage;
        }
        // Copied to a local because the conversion takes it by ref.
        string version = cfgmgrdatadrvlet.VersionPackage;
        m_corecontroldatagridview.Rows.Add(new object[] {
          graphic,
          cfgmgrdatadrvlet.Name,
          OslibConvert.VersionUserFromMMmmppee(ref version),
          cfgmgrdatadrvlet.Description,
          cfgmgrdatadrvlet.Key });
      }
      m_corecontroldatagridview.Sort(m_corecontroldatagridview.Columns["name"], ListSortDirection.Ascending);
      // The handlers are attached only after all rows are added and sorted, so no click or key can
      // reach ShowDrvletAbout while the grid is still being filled.
      m_corecontroldatagridview.CellClick += Datagridview_CellClick;
      m_corecontroldatagridview.PreviewKeyDown += Datagridview_PreviewKeyDown;
    }

    /// <summary>
    /// Used as the callback when a component's dialog closes and by Stop, so it must end the modal
    /// state in both cases.
    /// </summary>
    private void AboutClosedEvent(object sender, EventArgs e)
    {
      OslibRemotedrvlet.CloseAboutDialog();
      ModalClose();
    }

    private void Datagridview_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      // RowIndex is -1 for a header click, which must not open a dialog.
      if (e.RowIndex < 0)
      {
        return;
      }
      ShowDrvletAbout();
    }

    private void Datagridview_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      // KeyValue is the key code, and the Space key's code equals the character value of a space,
      // 32.
      if (e.KeyValue == ' ')
      {
        ShowDrvletAbout();
      }
    }

    /// <summary>
    /// Clears every highlight, but CurrentRow still follows the clicked or keyed row, which is what
    /// ShowDrvletAbout reads.
    /// </summary>
    private void Datagridview_SelectionChanged(object sender, EventArgs e)
    {
      m_corecontroldatagridview.ClearSelection();
    }

    private void ShowDrvletAbout()
    {
      // CurrentRow is null when the grid has no rows; that ends up in the error branch.
      string drvletkey = m_corecontroldatagridview.CurrentRow?.Cells["key"].Value as string;
      // An empty key string is treated the same as a missing one.
      if (string.IsNullOrEmpty(drvletkey))
      {
        string message = "no drvlet key found";
        Oslib.LogError(ref message);
        return;
      }
      string messageDebug = "show drvelt about: " + drvletkey;
      Oslib.LogDebug(ref messageDebug);
      // AboutClosedEvent is handed over as the callback for when the component's dialog closes.
      IntPtr hwnd_aboutdialog = OslibRemotedrvlet.ShowAboutDialog(this, AboutClosedEvent, drvletkey);
      // A zero handle means no dialog was opened, so no modal state is entered.
      if (hwnd_aboutdialog == IntPtr.Zero)
      {
        return; // failed to open about dialog
      }
      // The remote dialog's window handle and the title go to the base form's modal handling.
      ModalShowDialog(hwnd_aboutdialog, Resources.Strings.Title);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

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
      m_tablelayoutpanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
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
      m_panelDividerTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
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
      m_tablelayoutpanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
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
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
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

    private IContainer components;
    private TableLayoutPanel m_tablelayoutpanelMain;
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
  }

}

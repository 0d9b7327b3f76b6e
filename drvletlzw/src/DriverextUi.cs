/*
 * Builds the driverext dialog as a one-column table: a thin divider, a toggle for showing these
 * settings before scanning, a profiles control, and a scan and cancel button row anchored at the
 * bottom right. The constructor calls InitializeStart, InitializeComponent, Initialize and
 * InitializeEnd in that order. Setting Text after InitializeComponent lets the localized title
 * replace the designer caption.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using drvlet.Properties;
using drvletcore;


namespace drvlet
{
    public class DriverextUi : drvletcore.BaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel m_tablelayoutpanelMain;
        private CoreControlToggle m_corecontroltoggleShowSettings;
        private TableLayoutPanel m_tablelayoutpanelButtons;
        private TableLayoutPanel m_tablelayoutpanelSettings;
        private CoreControlButton m_corecontrolbuttonOk;
        private CoreControlButton m_corecontrolbuttonCancel;
        /// <summary>
        /// A strip in the Control color, held to 2 pixels by the absolute first row style.
        /// </summary>
        private Panel m_panelDividerTop;
        private CoreControlProfiles m_corecontrolprofiles;

        public DriverextUi(Driverext a_driverext) : base(a_driverext, SettingsConfig.Interface)
        {
            InitializeStart();
            InitializeComponent();
            Initialize(drvlet.Properties.Resources.AppIcon);
            Text = drvlet.Resources.Strings.Title;
            InitializeEnd();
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
            this.m_tablelayoutpanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_panelDividerTop = new System.Windows.Forms.Panel();
            this.m_corecontroltoggleShowSettings = new drvletcore.CoreControlToggle();
            this.m_tablelayoutpanelSettings = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrolprofiles = new drvletcore.CoreControlProfiles();
            this.m_tablelayoutpanelButtons = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrolbuttonOk = new drvletcore.CoreControlButton();
            this.m_corecontrolbuttonCancel = new drvletcore.CoreControlButton();
            this.m_tablelayoutpanelMain.SuspendLayout();
            this.m_tablelayoutpanelSettings.SuspendLayout();
            this.m_tablelayoutpanelButtons.SuspendLayout();
            this.SuspendLayout();
            //
            // m_tablelayoutpanelMain
            //
            this.m_tablelayoutpanelMain.AutoSize = true;
            this.m_tablelayoutpanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelMain.BackColor = System.Drawing.SystemColors.Window;
            this.m_tablelayoutpanelMain.ColumnCount = 1;
            this.m_tablelayoutpanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelMain.Controls.Add(this.m_panelDividerTop, 0, 0);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_corecontroltoggleShowSettings, 0, 1);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelSettings, 0, 2);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelButtons, 0, 3);
            this.m_tablelayoutpanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tablelayoutpanelMain.Location = new System.Drawing.Point(0, 0);
            this.m_tablelayoutpanelMain.Margin = new System.Windows.Forms.Padding(0);
            this.m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
            this.m_tablelayoutpanelMain.RowCount = 4;
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.Size = new System.Drawing.Size(524, 275);
            this.m_tablelayoutpanelMain.TabIndex = 0;
            //
            // m_panelDividerTop
            //
            this.m_panelDividerTop.AutoSize = true;
            this.m_panelDividerTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_panelDividerTop.BackColor = System.Drawing.SystemColors.Control;
            this.m_tablelayoutpanelMain.SetColumnSpan(this.m_panelDividerTop, 2);
            this.m_panelDividerTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panelDividerTop.Location = new System.Drawing.Point(0, 0);
            this.m_panelDividerTop.Margin = new System.Windows.Forms.Padding(0);
            this.m_panelDividerTop.Name = "m_panelDividerTop";
            this.m_panelDividerTop.Size = new System.Drawing.Size(524, 2);
            this.m_panelDividerTop.TabIndex = 0;
            //
            // m_corecontroltoggleShowSettings
            //
            this.m_corecontroltoggleShowSettings.Checked = true;
            this.m_corecontroltoggleShowSettings.Location = new System.Drawing.Point(10, 12);
            this.m_corecontroltoggleShowSettings.Margin = new System.Windows.Forms.Padding(10, 10, 0, 12);
            this.m_corecontroltoggleShowSettings.Name = "m_corecontroltoggleShowSettings";
            this.m_corecontroltoggleShowSettings.Size = new System.Drawing.Size(305, 26);
            this.m_corecontroltoggleShowSettings.TabIndex = 1;
            this.m_corecontroltoggleShowSettings.TextChecked = "show these settings before scanning";
            this.m_corecontroltoggleShowSettings.TextUnChecked = "do not show these settings before scanning";
            //
            // m_tablelayoutpanelSettings
            //
            this.m_tablelayoutpanelSettings.AutoSize = true;
            this.m_tablelayoutpanelSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelSettings.BackColor = System.Drawing.Color.Transparent;
            this.m_tablelayoutpanelSettings.ColumnCount = 1;
            this.m_tablelayoutpanelSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrolprofiles, 0, 0);
            this.m_tablelayoutpanelSettings.Location = new System.Drawing.Point(10, 60);
            this.m_tablelayoutpanelSettings.Margin = new System.Windows.Forms.Padding(10, 10, 12, 0);
            this.m_tablelayoutpanelSettings.Name = "m_tablelayoutpanelSettings";
            this.m_tablelayoutpanelSettings.RowCount = 1;
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.Size = new System.Drawing.Size(386, 138);
            this.m_tablelayoutpanelSettings.TabIndex = 2;
            //
            // m_corecontrolprofiles
            //
            this.m_corecontrolprofiles.Location = new System.Drawing.Point(0, 0);
            this.m_corecontrolprofiles.Margin = new System.Windows.Forms.Padding(0);
            this.m_corecontrolprofiles.Name = "m_corecontrolprofiles";
            this.m_corecontrolprofiles.Size = new System.Drawing.Size(386, 138);
            this.m_corecontrolprofiles.TabIndex = 0;
            //
            // m_tablelayoutpanelButtons
            //
            this.m_tablelayoutpanelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tablelayoutpanelButtons.AutoSize = true;
            this.m_tablelayoutpanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelButtons.BackColor = System.Drawing.Color.Transparent;
            this.m_tablelayoutpanelButtons.ColumnCount = 2;
            this.m_tablelayoutpanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelButtons.Controls.Add(this.m_corecontrolbuttonOk, 0, 0);
            this.m_tablelayoutpanelButtons.Controls.Add(this.m_corecontrolbuttonCancel, 1, 0);
            this.m_tablelayoutpanelButtons.Location = new System.Drawing.Point(270, 234);
            this.m_tablelayoutpanelButtons.Margin = new System.Windows.Forms.Padding(10, 36, 10, 10);
            this.m_tablelayoutpanelButtons.Name = "m_tablelayoutpanelButtons";
            this.m_tablelayoutpanelButtons.RowCount = 1;
            this.m_tablelayoutpanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_tablelayoutpanelButtons.Size = new System.Drawing.Size(244, 36);
            this.m_tablelayoutpanelButtons.TabIndex = 3;
            //
            // m_corecontrolbuttonOk
            //
            this.m_corecontrolbuttonOk.Location = new System.Drawing.Point(10, 0);
            this.m_corecontrolbuttonOk.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
            this.m_corecontrolbuttonOk.Size = new System.Drawing.Size(112, 36);
            this.m_corecontrolbuttonOk.TabIndex = 1;
            this.m_corecontrolbuttonOk.Text = "scan";
            //
            // m_corecontrolbuttonCancel
            //
            this.m_corecontrolbuttonCancel.Location = new System.Drawing.Point(132, 0);
            this.m_corecontrolbuttonCancel.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.m_corecontrolbuttonCancel.Name = "m_corecontrolbuttonCancel";
            this.m_corecontrolbuttonCancel.Size = new System.Drawing.Size(112, 36);
            this.m_corecontrolbuttonCancel.TabIndex = 2;
            this.m_corecontrolbuttonCancel.Text = "cancel";
            //
            // DriverextUI
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.m_corecontrolbuttonCancel;
            this.ClientSize = new System.Drawing.Size(524, 275);
            this.Controls.Add(this.m_tablelayoutpanelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(542, 0);
            this.Name = "DriverextUi";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "lzw compression";
            this.m_tablelayoutpanelMain.ResumeLayout(false);
            this.m_tablelayoutpanelMain.PerformLayout();
            this.m_tablelayoutpanelSettings.ResumeLayout(false);
            this.m_tablelayoutpanelSettings.PerformLayout();
            this.m_tablelayoutpanelButtons.ResumeLayout(false);
            this.m_tablelayoutpanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

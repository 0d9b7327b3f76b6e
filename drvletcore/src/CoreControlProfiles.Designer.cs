using System.ComponentModel;

namespace drvletcore
{
    partial class CoreControlProfiles
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutpanel;
        private CoreControlButton m_corecontrolbuttonProfiles;
        private CoreControlComboBox m_corecontrolcomboboxProfiles;
        private CoreControlLabelSection m_corecontrollabelsectionProfiles;
        private CoreControlToggle m_corecontroltoggleAppSettings;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.m_tableLayoutpanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrolbuttonProfiles = new CoreControlButton();
            this.m_corecontrolcomboboxProfiles = new CoreControlComboBox();
            this.m_corecontrollabelsectionProfiles = new CoreControlLabelSection();
            this.m_corecontroltoggleAppSettings = new CoreControlToggle();
            this.m_tableLayoutpanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tableLayoutpanel
            // 
            this.m_tableLayoutpanel.AutoSize = true;
            this.m_tableLayoutpanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutpanel.ColumnCount = 1;
            this.m_tableLayoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutpanel.Controls.Add(this.m_corecontrolbuttonProfiles, 0, 2);
            this.m_tableLayoutpanel.Controls.Add(this.m_corecontrolcomboboxProfiles, 0, 1);
            this.m_tableLayoutpanel.Controls.Add(this.m_corecontrollabelsectionProfiles, 0, 0);
            this.m_tableLayoutpanel.Controls.Add(this.m_corecontroltoggleAppSettings, 0, 3);
            this.m_tableLayoutpanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_tableLayoutpanel.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayoutpanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_tableLayoutpanel.Name = "m_tableLayoutpanel";
            this.m_tableLayoutpanel.RowCount = 4;
            this.m_tableLayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutpanel.Size = new System.Drawing.Size(386, 176);
            this.m_tableLayoutpanel.TabIndex = 0;
            // 
            // m_corecontrolbuttonProfiles
            // 
            this.m_corecontrolbuttonProfiles.Location = new System.Drawing.Point(6, 90);
            this.m_corecontrolbuttonProfiles.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontrolbuttonProfiles.Name = "m_corecontrolbuttonProfiles";
            this.m_corecontrolbuttonProfiles.Size = new System.Drawing.Size(112, 36);
            this.m_corecontrolbuttonProfiles.TabIndex = 2;
            this.m_corecontrolbuttonProfiles.Text = "configure";
            this.m_corecontrolbuttonProfiles.Click += new System.EventHandler(this.Profiles_Click);
            // 
            // m_corecontrolcomboboxProfiles
            // 
            this.m_corecontrolcomboboxProfiles.Location = new System.Drawing.Point(6, 50);
            this.m_corecontrolcomboboxProfiles.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontrolcomboboxProfiles.Name = "m_corecontrolcomboboxProfiles";
            this.m_corecontrolcomboboxProfiles.Size = new System.Drawing.Size(380, 28);
            this.m_corecontrolcomboboxProfiles.TabIndex = 1;
            // 
            // m_corecontrollabelsectionProfiles
            // 
            this.m_corecontrollabelsectionProfiles.AutoSize = true;
            this.m_corecontrollabelsectionProfiles.Location = new System.Drawing.Point(0, 10);
            this.m_corecontrollabelsectionProfiles.Margin = new System.Windows.Forms.Padding(0, 10, 0, 12);
            this.m_corecontrollabelsectionProfiles.Name = "m_corecontrollabelsectionProfiles";
            this.m_corecontrollabelsectionProfiles.Size = new System.Drawing.Size(233, 28);
            this.m_corecontrollabelsectionProfiles.TabIndex = 0;
            this.m_corecontrollabelsectionProfiles.Text = "scanner\'s setting shortcut";
            // 
            // m_corecontroltoggleAppSettings
            // 
            this.m_corecontroltoggleAppSettings.Location = new System.Drawing.Point(6, 138);
            this.m_corecontroltoggleAppSettings.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontroltoggleAppSettings.Name = "m_corecontroltoggleAppSettings";
            this.m_corecontroltoggleAppSettings.Size = new System.Drawing.Size(321, 26);
            this.m_corecontroltoggleAppSettings.TabIndex = 3;
            this.m_corecontroltoggleAppSettings.TextChecked = "use application setting changes when scanning";
            this.m_corecontroltoggleAppSettings.TextUnChecked = "override application setting changes when scanning";
            this.m_corecontroltoggleAppSettings.Click += new System.EventHandler(this.ProfilesAppSettings_Click);
            // 
            // CoreControlProfiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.m_tableLayoutpanel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CoreControlProfiles";
            this.Size = new System.Drawing.Size(386, 176);
            this.m_tableLayoutpanel.ResumeLayout(false);
            this.m_tableLayoutpanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

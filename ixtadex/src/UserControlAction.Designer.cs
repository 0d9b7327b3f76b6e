using System;

namespace ixtadex
{
	partial class UserControlAction
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_tablelayoutpanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_tablelayoutpanelMain = new System.Windows.Forms.TableLayoutPanel();
			this.m_tablelayoutpanelAction = new System.Windows.Forms.TableLayoutPanel();
			this.m_panelSelected = new System.Windows.Forms.Panel();
			this.m_corecontrollabelButton = new drvletcore.CoreControlLabel();
			this.m_picturebox = new System.Windows.Forms.PictureBox();
			this.m_corecontrollabelTitle = new drvletcore.CoreControlLabel();
			this.m_corecontrollabelDetails = new drvletcore.CoreControlLabel();
			this.m_panelDivider = new System.Windows.Forms.Panel();
			this.m_tablelayoutpanel.SuspendLayout();
			this.m_tablelayoutpanelMain.SuspendLayout();
			this.m_tablelayoutpanelAction.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picturebox)).BeginInit();
			this.SuspendLayout();
			// 
			// m_tablelayoutpanel
			// 
			this.m_tablelayoutpanel.AutoSize = true;
			this.m_tablelayoutpanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_tablelayoutpanel.BackColor = System.Drawing.Color.Transparent;
			this.m_tablelayoutpanel.ColumnCount = 1;
			this.m_tablelayoutpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanel.Controls.Add(this.m_tablelayoutpanelMain, 0, 0);
			this.m_tablelayoutpanel.Controls.Add(this.m_panelDivider, 0, 1);
			this.m_tablelayoutpanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tablelayoutpanel.Location = new System.Drawing.Point(0, 0);
			this.m_tablelayoutpanel.Margin = new System.Windows.Forms.Padding(0);
			this.m_tablelayoutpanel.Name = "m_tablelayoutpanel";
			this.m_tablelayoutpanel.Padding = new System.Windows.Forms.Padding(4, 6, 4, 6);
			this.m_tablelayoutpanel.RowCount = 2;
			this.m_tablelayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanel.Size = new System.Drawing.Size(148, 68);
			this.m_tablelayoutpanel.TabIndex = 0;
			this.m_tablelayoutpanel.Click += new System.EventHandler(this.Control_Click);
			this.m_tablelayoutpanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_tablelayoutpanel.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_tablelayoutpanel.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_tablelayoutpanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_tablelayoutpanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_tablelayoutpanelMain
			// 
			this.m_tablelayoutpanelMain.AutoSize = true;
			this.m_tablelayoutpanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_tablelayoutpanelMain.BackColor = System.Drawing.Color.Transparent;
			this.m_tablelayoutpanelMain.ColumnCount = 1;
			this.m_tablelayoutpanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelAction, 0, 0);
			this.m_tablelayoutpanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tablelayoutpanelMain.Location = new System.Drawing.Point(4, 6);
			this.m_tablelayoutpanelMain.Margin = new System.Windows.Forms.Padding(0);
			this.m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
			this.m_tablelayoutpanelMain.RowCount = 1;
			this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanelMain.Size = new System.Drawing.Size(140, 48);
			this.m_tablelayoutpanelMain.TabIndex = 0;
			this.m_tablelayoutpanelMain.Click += new System.EventHandler(this.Control_Click);
			this.m_tablelayoutpanelMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_tablelayoutpanelMain.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_tablelayoutpanelMain.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_tablelayoutpanelMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_tablelayoutpanelMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_tablelayoutpanelAction
			// 
			this.m_tablelayoutpanelAction.AutoSize = true;
			this.m_tablelayoutpanelAction.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_tablelayoutpanelAction.BackColor = System.Drawing.Color.Transparent;
			this.m_tablelayoutpanelAction.ColumnCount = 4;
			this.m_tablelayoutpanelAction.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 6F));
			this.m_tablelayoutpanelAction.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanelAction.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanelAction.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_tablelayoutpanelAction.Controls.Add(this.m_panelSelected, 0, 0);
			this.m_tablelayoutpanelAction.Controls.Add(this.m_corecontrollabelButton, 2, 0);
			this.m_tablelayoutpanelAction.Controls.Add(this.m_picturebox, 1, 0);
			this.m_tablelayoutpanelAction.Controls.Add(this.m_corecontrollabelTitle, 3, 0);
			this.m_tablelayoutpanelAction.Controls.Add(this.m_corecontrollabelDetails, 3, 1);
			this.m_tablelayoutpanelAction.Location = new System.Drawing.Point(0, 0);
			this.m_tablelayoutpanelAction.Margin = new System.Windows.Forms.Padding(0);
			this.m_tablelayoutpanelAction.Name = "m_tablelayoutpanelAction";
			this.m_tablelayoutpanelAction.RowCount = 2;
			this.m_tablelayoutpanelAction.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanelAction.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_tablelayoutpanelAction.Size = new System.Drawing.Size(140, 48);
			this.m_tablelayoutpanelAction.TabIndex = 0;
			this.m_tablelayoutpanelAction.Click += new System.EventHandler(this.Control_Click);
			this.m_tablelayoutpanelAction.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_tablelayoutpanelAction.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_tablelayoutpanelAction.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_tablelayoutpanelAction.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_tablelayoutpanelAction.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_panelSelected
			// 
			this.m_panelSelected.AutoSize = true;
			this.m_panelSelected.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_panelSelected.BackColor = System.Drawing.SystemColors.Highlight;
			this.m_panelSelected.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelSelected.Location = new System.Drawing.Point(0, 2);
			this.m_panelSelected.Margin = new System.Windows.Forms.Padding(0, 2, 2, 2);
			this.m_panelSelected.Name = "m_panelSelected";
			this.m_tablelayoutpanelAction.SetRowSpan(this.m_panelSelected, 2);
			this.m_panelSelected.Size = new System.Drawing.Size(4, 44);
			this.m_panelSelected.TabIndex = 0;
			this.m_panelSelected.Click += new System.EventHandler(this.Control_Click);
			this.m_panelSelected.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_panelSelected.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_panelSelected.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_panelSelected.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_panelSelected.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_corecontrollabelButton
			// 
			this.m_corecontrollabelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_corecontrollabelButton.AutoSize = true;
			this.m_corecontrollabelButton.Location = new System.Drawing.Point(62, 0);
			this.m_corecontrollabelButton.Margin = new System.Windows.Forms.Padding(0);
			this.m_corecontrollabelButton.MinimumSize = new System.Drawing.Size(22, 0);
			this.m_corecontrollabelButton.Name = "m_corecontrollabelButton";
			this.m_corecontrollabelButton.Size = new System.Drawing.Size(25, 28);
			this.m_corecontrollabelButton.TabIndex = 1;
			this.m_corecontrollabelButton.Text = "99";
			this.m_corecontrollabelButton.Click += new System.EventHandler(this.Control_Click);
			this.m_corecontrollabelButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_corecontrollabelButton.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_corecontrollabelButton.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_corecontrollabelButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_corecontrollabelButton.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_picturebox
			// 
			this.m_picturebox.Location = new System.Drawing.Point(8, 0);
			this.m_picturebox.Margin = new System.Windows.Forms.Padding(2, 0, 6, 0);
			this.m_picturebox.MaximumSize = new System.Drawing.Size(48, 48);
			this.m_picturebox.MinimumSize = new System.Drawing.Size(48, 48);
			this.m_picturebox.Name = "m_picturebox";
			this.m_tablelayoutpanelAction.SetRowSpan(this.m_picturebox, 2);
			this.m_picturebox.Size = new System.Drawing.Size(48, 48);
			this.m_picturebox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.m_picturebox.TabIndex = 0;
			this.m_picturebox.TabStop = false;
			this.m_picturebox.Click += new System.EventHandler(this.Control_Click);
			this.m_picturebox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_picturebox.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_picturebox.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_picturebox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_picturebox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_corecontrollabelTitle
			// 
			this.m_corecontrollabelTitle.AutoSize = true;
			this.m_corecontrollabelTitle.Location = new System.Drawing.Point(87, 0);
			this.m_corecontrollabelTitle.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
			this.m_corecontrollabelTitle.Name = "m_corecontrollabelTitle";
			this.m_corecontrollabelTitle.Size = new System.Drawing.Size(35, 20);
			this.m_corecontrollabelTitle.TabIndex = 3;
			this.m_corecontrollabelTitle.Text = "title";
			this.m_corecontrollabelTitle.Click += new System.EventHandler(this.Control_Click);
			this.m_corecontrollabelTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_corecontrollabelTitle.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_corecontrollabelTitle.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_corecontrollabelTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_corecontrollabelTitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_corecontrollabelDetails
			// 
			this.m_corecontrollabelDetails.AutoSize = true;
			this.m_corecontrollabelDetails.Location = new System.Drawing.Point(87, 28);
			this.m_corecontrollabelDetails.Margin = new System.Windows.Forms.Padding(0);
			this.m_corecontrollabelDetails.Name = "m_corecontrollabelDetails";
			this.m_corecontrollabelDetails.Size = new System.Drawing.Size(53, 20);
			this.m_corecontrollabelDetails.TabIndex = 4;
			this.m_corecontrollabelDetails.Text = "details";
			this.m_corecontrollabelDetails.Click += new System.EventHandler(this.Control_Click);
			this.m_corecontrollabelDetails.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Control_MouseDown);
			this.m_corecontrollabelDetails.MouseEnter += new System.EventHandler(this.Control_MouseEnter);
			this.m_corecontrollabelDetails.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
			this.m_corecontrollabelDetails.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Control_MouseMove);
			this.m_corecontrollabelDetails.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// m_panelDivider
			// 
			this.m_panelDivider.AutoSize = true;
			this.m_panelDivider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_panelDivider.BackColor = System.Drawing.SystemColors.Highlight;
			this.m_tablelayoutpanel.SetColumnSpan(this.m_panelDivider, 2);
			this.m_panelDivider.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_panelDivider.Location = new System.Drawing.Point(4, 62);
			this.m_panelDivider.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
			this.m_panelDivider.Name = "m_panelDivider";
			this.m_panelDivider.Size = new System.Drawing.Size(140, 1);
			this.m_panelDivider.TabIndex = 1;
			// 
			// UserControlAction
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.m_tablelayoutpanel);
			this.Name = "UserControlAction";
			this.Size = new System.Drawing.Size(148, 68);
			this.m_tablelayoutpanel.ResumeLayout(false);
			this.m_tablelayoutpanel.PerformLayout();
			this.m_tablelayoutpanelMain.ResumeLayout(false);
			this.m_tablelayoutpanelMain.PerformLayout();
			this.m_tablelayoutpanelAction.ResumeLayout(false);
			this.m_tablelayoutpanelAction.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_picturebox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanel;
		private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMain;
		private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelAction;
		private drvletcore.CoreControlLabel m_corecontrollabelButton;
		private System.Windows.Forms.PictureBox m_picturebox;
		private drvletcore.CoreControlLabel m_corecontrollabelTitle;
		private drvletcore.CoreControlLabel m_corecontrollabelDetails;
		private System.Windows.Forms.Panel m_panelSelected;
		private System.Windows.Forms.Panel m_panelDivider;
	}
}

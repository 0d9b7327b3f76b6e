namespace drvlet
{
	partial class DriverextUi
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
            this.m_tablelayoutpanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.m_panelDividerTop = new System.Windows.Forms.Panel();
            this.m_corecontroltoggleShowSettings = new drvletcore.CoreControlToggle();
            this.m_tablelayoutpanelSettings = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrolcomboboxFormat = new drvletcore.CoreControlComboBox();
            this.m_corecontrollabelsettingFormat = new drvletcore.CoreControlLabelSetting();
            this.m_corecontrollabelSectionFadgi = new drvletcore.CoreControlLabelSection();
            this.m_corecontroltoggleDocument = new drvletcore.CoreControlToggle();
            this.m_corecontrollabelsectionImagesPerSide = new drvletcore.CoreControlLabelSection();
            this.m_corecontrolcomboboxImagesPerSide = new drvletcore.CoreControlComboBox();
            this.m_corecontrollabelsettingResolution = new drvletcore.CoreControlLabelSetting();
            this.m_corecontrolprofiles = new drvletcore.CoreControlProfiles();
            this.m_tablelayoutpanelRsolutionDpi = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrollabelResolutionDpi = new drvletcore.CoreControlLabel();
            this.m_corecontrolcomboboxResolution = new drvletcore.CoreControlComboBox();
            this.m_tablelayoutpanelPackage = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrollabelsectionPackage = new drvletcore.CoreControlLabelSection();
            this.m_corecontrollabelPackageStatus = new drvletcore.CoreControlLabel();
            this.m_corecontrolbuttonPackage = new drvletcore.CoreControlButton();
            this.m_tablelayoutpanelButtons = new System.Windows.Forms.TableLayoutPanel();
            this.m_corecontrolbuttonOk = new drvletcore.CoreControlButton();
            this.m_corecontrolbuttonCancel = new drvletcore.CoreControlButton();
            this.m_tablelayoutpanelMain.SuspendLayout();
            this.m_tablelayoutpanelSettings.SuspendLayout();
            this.m_tablelayoutpanelRsolutionDpi.SuspendLayout();
            this.m_tablelayoutpanelPackage.SuspendLayout();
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
            this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelPackage, 0, 3);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelButtons, 0, 4);
            this.m_tablelayoutpanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tablelayoutpanelMain.Location = new System.Drawing.Point(0, 0);
            this.m_tablelayoutpanelMain.Margin = new System.Windows.Forms.Padding(0);
            this.m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
            this.m_tablelayoutpanelMain.RowCount = 5;
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMain.Size = new System.Drawing.Size(524, 663);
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
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelsectionImagesPerSide, 0, 1);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrolcomboboxImagesPerSide, 0, 2);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelSectionFadgi, 0, 3);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontroltoggleDocument, 0, 4);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelsettingFormat, 0, 5);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrolcomboboxFormat, 0, 6);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelsettingResolution, 0, 7);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_tablelayoutpanelRsolutionDpi, 0, 8);
            this.m_tablelayoutpanelSettings.Location = new System.Drawing.Point(10, 60);
            this.m_tablelayoutpanelSettings.Margin = new System.Windows.Forms.Padding(10, 10, 12, 0);
            this.m_tablelayoutpanelSettings.Name = "m_tablelayoutpanelSettings";
            this.m_tablelayoutpanelSettings.RowCount = 9;
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelSettings.Size = new System.Drawing.Size(386, 477);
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
            // m_corecontrollabelsectionImagesPerSide
            // 
            this.m_corecontrollabelsectionImagesPerSide.AutoSize = true;
            this.m_corecontrollabelsectionImagesPerSide.Location = new System.Drawing.Point(0, 256);
            this.m_corecontrollabelsectionImagesPerSide.Margin = new System.Windows.Forms.Padding(0, 36, 0, 12);
            this.m_corecontrollabelsectionImagesPerSide.Name = "m_corecontrollabelsectionImagesPerSide";
            this.m_corecontrollabelsectionImagesPerSide.Size = new System.Drawing.Size(313, 23);
            this.m_corecontrollabelsectionImagesPerSide.TabIndex = 1;
            this.m_corecontrollabelsectionImagesPerSide.Text = "images per side";
            // 
            // m_corecontrolcomboboxImagesPerSide
            // 
            this.m_corecontrolcomboboxImagesPerSide.Location = new System.Drawing.Point(6, 287);
            this.m_corecontrolcomboboxImagesPerSide.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontrolcomboboxImagesPerSide.Name = "m_corecontrolcomboboxImagesPerSide";
            this.m_corecontrolcomboboxImagesPerSide.Size = new System.Drawing.Size(380, 28);
            this.m_corecontrolcomboboxImagesPerSide.TabIndex = 2;
            this.m_corecontrolcomboboxImagesPerSide.SelectedIndexChanged += new System.EventHandler(this.ImagesPerSide_SelectedIndexChanged);
            // 
            // m_corecontrollabelSectionFadgi
            // 
            this.m_corecontrollabelSectionFadgi.AutoSize = true;
            this.m_corecontrollabelSectionFadgi.Location = new System.Drawing.Point(0, 174);
            this.m_corecontrollabelSectionFadgi.Margin = new System.Windows.Forms.Padding(0, 36, 0, 12);
            this.m_corecontrollabelSectionFadgi.Name = "m_corecontrollabelSectionFadgi";
            this.m_corecontrollabelSectionFadgi.Size = new System.Drawing.Size(139, 28);
            this.m_corecontrollabelSectionFadgi.TabIndex = 3;
            this.m_corecontrollabelSectionFadgi.Text = "image settings";
            // 
            // m_corecontroltoggleDocument
            // 
            this.m_corecontroltoggleDocument.Checked = true;
            this.m_corecontroltoggleDocument.Location = new System.Drawing.Point(6, 214);
            this.m_corecontroltoggleDocument.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontroltoggleDocument.Name = "m_corecontroltoggleDocument";
            this.m_corecontroltoggleDocument.Size = new System.Drawing.Size(202, 26);
            this.m_corecontroltoggleDocument.TabIndex = 4;
            this.m_corecontroltoggleDocument.TextChecked = "scanning documents";
            this.m_corecontroltoggleDocument.TextUnChecked = "scanning a target";
            this.m_corecontroltoggleDocument.Click += new System.EventHandler(this.Document_Click);
            // 
            // m_corecontrollabelsettingFormat
            // 
            this.m_corecontrollabelsettingFormat.AutoSize = true;
            this.m_corecontrollabelsettingFormat.Location = new System.Drawing.Point(2, 331);
            this.m_corecontrollabelsettingFormat.Margin = new System.Windows.Forms.Padding(2, 4, 0, 8);
            this.m_corecontrollabelsettingFormat.Name = "m_corecontrollabelsettingFormat";
            this.m_corecontrollabelsettingFormat.Size = new System.Drawing.Size(118, 23);
            this.m_corecontrollabelsettingFormat.TabIndex = 5;
            this.m_corecontrollabelsettingFormat.Text = "scan as";
            // 
            // m_corecontrolcomboboxFormat
            // 
            this.m_corecontrolcomboboxFormat.Location = new System.Drawing.Point(6, 362);
            this.m_corecontrolcomboboxFormat.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontrolcomboboxFormat.Name = "m_corecontrolcomboboxFormat";
            this.m_corecontrolcomboboxFormat.Size = new System.Drawing.Size(380, 28);
            this.m_corecontrolcomboboxFormat.TabIndex = 6;
            this.m_corecontrolcomboboxFormat.SelectedIndexChanged += new System.EventHandler(this.Format_SelectedIndexChanged);
            // 
            // m_corecontrollabelsettingResolution
            // 
            this.m_corecontrollabelsettingResolution.AutoSize = true;
            this.m_corecontrollabelsettingResolution.Location = new System.Drawing.Point(2, 406);
            this.m_corecontrollabelsettingResolution.Margin = new System.Windows.Forms.Padding(2, 4, 0, 8);
            this.m_corecontrollabelsettingResolution.Name = "m_corecontrollabelsettingResolution";
            this.m_corecontrollabelsettingResolution.Size = new System.Drawing.Size(86, 23);
            this.m_corecontrollabelsettingResolution.TabIndex = 7;
            this.m_corecontrollabelsettingResolution.Text = "resolution";
            // 
            // m_tablelayoutpanelRsolutionDpi
            // 
            this.m_tablelayoutpanelRsolutionDpi.AutoSize = true;
            this.m_tablelayoutpanelRsolutionDpi.ColumnCount = 2;
            this.m_tablelayoutpanelRsolutionDpi.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelRsolutionDpi.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelRsolutionDpi.Controls.Add(this.m_corecontrollabelResolutionDpi, 1, 0);
            this.m_tablelayoutpanelRsolutionDpi.Controls.Add(this.m_corecontrolcomboboxResolution, 0, 0);
            this.m_tablelayoutpanelRsolutionDpi.Location = new System.Drawing.Point(0, 437);
            this.m_tablelayoutpanelRsolutionDpi.Margin = new System.Windows.Forms.Padding(0);
            this.m_tablelayoutpanelRsolutionDpi.Name = "m_tablelayoutpanelRsolutionDpi";
            this.m_tablelayoutpanelRsolutionDpi.RowCount = 1;
            this.m_tablelayoutpanelRsolutionDpi.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelRsolutionDpi.Size = new System.Drawing.Size(125, 40);
            this.m_tablelayoutpanelRsolutionDpi.TabIndex = 8;
            // 
            // m_corecontrollabelResolutionDpi
            // 
            this.m_corecontrollabelResolutionDpi.AutoSize = true;
            this.m_corecontrollabelResolutionDpi.Location = new System.Drawing.Point(93, 4);
            this.m_corecontrollabelResolutionDpi.Margin = new System.Windows.Forms.Padding(2, 4, 0, 8);
            this.m_corecontrollabelResolutionDpi.Name = "m_corecontrollabelResolutionDpi";
            this.m_corecontrollabelResolutionDpi.Size = new System.Drawing.Size(32, 20);
            this.m_corecontrollabelResolutionDpi.TabIndex = 1;
            this.m_corecontrollabelResolutionDpi.Text = "DPI";
            // 
            // m_corecontrolcomboboxResolution
            // 
            this.m_corecontrolcomboboxResolution.Location = new System.Drawing.Point(6, 0);
            this.m_corecontrolcomboboxResolution.Margin = new System.Windows.Forms.Padding(6, 0, 8, 12);
            this.m_corecontrolcomboboxResolution.Name = "m_corecontrolcomboboxResolution";
            this.m_corecontrolcomboboxResolution.Size = new System.Drawing.Size(77, 28);
            this.m_corecontrolcomboboxResolution.TabIndex = 0;
            this.m_corecontrolcomboboxResolution.SelectedIndexChanged += new System.EventHandler(this.Resolution_SelectedIndexChanged);
            // 
            // m_tablelayoutpanelPackage
            // 
            this.m_tablelayoutpanelPackage.AutoSize = true;
            this.m_tablelayoutpanelPackage.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelPackage.BackColor = System.Drawing.Color.Transparent;
            this.m_tablelayoutpanelPackage.ColumnCount = 1;
            this.m_tablelayoutpanelPackage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelPackage.Controls.Add(this.m_corecontrollabelsectionPackage, 0, 0);
            this.m_tablelayoutpanelPackage.Controls.Add(this.m_corecontrollabelPackageStatus, 0, 1);
            this.m_tablelayoutpanelPackage.Controls.Add(this.m_corecontrolbuttonPackage, 0, 2);
            this.m_tablelayoutpanelPackage.Location = new System.Drawing.Point(10, 537);
            this.m_tablelayoutpanelPackage.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.m_tablelayoutpanelPackage.Name = "m_tablelayoutpanelPackage";
            this.m_tablelayoutpanelPackage.RowCount = 3;
            this.m_tablelayoutpanelPackage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelPackage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelPackage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelPackage.Size = new System.Drawing.Size(208, 156);
            this.m_tablelayoutpanelPackage.TabIndex = 3;
            // 
            // m_corecontrollabelsectionPackage
            // 
            this.m_corecontrollabelsectionPackage.AutoSize = true;
            this.m_corecontrollabelsectionPackage.Location = new System.Drawing.Point(0, 36);
            this.m_corecontrollabelsectionPackage.Margin = new System.Windows.Forms.Padding(0, 36, 0, 12);
            this.m_corecontrollabelsectionPackage.Name = "m_corecontrollabelsectionPackage";
            this.m_corecontrollabelsectionPackage.Size = new System.Drawing.Size(208, 28);
            this.m_corecontrollabelsectionPackage.TabIndex = 0;
            this.m_corecontrollabelsectionPackage.Text = "configuration package";
            // 
            // m_corecontrollabelPackageStatus
            // 
            this.m_corecontrollabelPackageStatus.AutoSize = true;
            this.m_corecontrollabelPackageStatus.Location = new System.Drawing.Point(0, 76);
            this.m_corecontrollabelPackageStatus.Margin = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.m_corecontrollabelPackageStatus.Name = "m_corecontrollabelPackageStatus";
            this.m_corecontrollabelPackageStatus.Size = new System.Drawing.Size(50, 20);
            this.m_corecontrollabelPackageStatus.TabIndex = 1;
            this.m_corecontrollabelPackageStatus.Text = "label1";
            // 
            // m_corecontrolbuttonPackage
            // 
            this.m_corecontrolbuttonPackage.Location = new System.Drawing.Point(6, 108);
            this.m_corecontrolbuttonPackage.Margin = new System.Windows.Forms.Padding(6, 0, 0, 12);
            this.m_corecontrolbuttonPackage.Name = "m_corecontrolbuttonPackage";
            this.m_corecontrolbuttonPackage.Size = new System.Drawing.Size(126, 36);
            this.m_corecontrolbuttonPackage.TabIndex = 2;
            this.m_corecontrolbuttonPackage.Text = "install/update...";
            this.m_corecontrolbuttonPackage.Click += new System.EventHandler(this.Package_Clicked);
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
            this.m_tablelayoutpanelButtons.Location = new System.Drawing.Point(270, 729);
            this.m_tablelayoutpanelButtons.Margin = new System.Windows.Forms.Padding(10, 36, 10, 10);
            this.m_tablelayoutpanelButtons.Name = "m_tablelayoutpanelButtons";
            this.m_tablelayoutpanelButtons.RowCount = 1;
            this.m_tablelayoutpanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_tablelayoutpanelButtons.Size = new System.Drawing.Size(244, 36);
            this.m_tablelayoutpanelButtons.TabIndex = 4;
            // 
            // m_corecontrolbuttonOk
            // 
            this.m_corecontrolbuttonOk.Location = new System.Drawing.Point(10, 0);
            this.m_corecontrolbuttonOk.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
            this.m_corecontrolbuttonOk.Size = new System.Drawing.Size(112, 36);
            this.m_corecontrolbuttonOk.TabIndex = 1;
            this.m_corecontrolbuttonOk.Text = "Scan";
            // 
            // m_corecontrolbuttonCancel
            // 
            this.m_corecontrolbuttonCancel.Location = new System.Drawing.Point(132, 0);
            this.m_corecontrolbuttonCancel.Margin = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.m_corecontrolbuttonCancel.Name = "m_corecontrolbuttonCancel";
            this.m_corecontrolbuttonCancel.Size = new System.Drawing.Size(112, 36);
            this.m_corecontrolbuttonCancel.TabIndex = 2;
            this.m_corecontrolbuttonCancel.Text = "Cancel";
            // 
            // DriverextUi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.m_corecontrolbuttonCancel;
            this.ClientSize = new System.Drawing.Size(524, 663);
            this.Controls.Add(this.m_tablelayoutpanelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(542, 0);
            this.Name = "DriverextUi";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FADGI Settings";
            this.m_tablelayoutpanelMain.ResumeLayout(false);
            this.m_tablelayoutpanelMain.PerformLayout();
            this.m_tablelayoutpanelSettings.ResumeLayout(false);
            this.m_tablelayoutpanelSettings.PerformLayout();
            this.m_tablelayoutpanelRsolutionDpi.ResumeLayout(false);
            this.m_tablelayoutpanelRsolutionDpi.PerformLayout();
            this.m_tablelayoutpanelPackage.ResumeLayout(false);
            this.m_tablelayoutpanelPackage.PerformLayout();
            this.m_tablelayoutpanelButtons.ResumeLayout(false);
            this.m_tablelayoutpanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMain;
        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelButtons;
        private drvletcore.CoreControlButton m_corecontrolbuttonOk;
        private drvletcore.CoreControlButton m_corecontrolbuttonCancel;
        private drvletcore.CoreControlLabelSection m_corecontrollabelsectionPackage;
        private drvletcore.CoreControlLabel m_corecontrollabelPackageStatus;
        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelSettings;
        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelPackage;
        private drvletcore.CoreControlComboBox m_corecontrolcomboboxResolution;
        private drvletcore.CoreControlLabelSection m_corecontrollabelSectionFadgi;
        private drvletcore.CoreControlLabelSetting m_corecontrollabelsettingResolution;
        private drvletcore.CoreControlButton m_corecontrolbuttonPackage;
        private drvletcore.CoreControlToggle m_corecontroltoggleDocument;
        private System.Windows.Forms.Panel m_panelDividerTop;
        private drvletcore.CoreControlLabelSection m_corecontrollabelsectionImagesPerSide;
        private drvletcore.CoreControlComboBox m_corecontrolcomboboxImagesPerSide;
        private drvletcore.CoreControlToggle m_corecontroltoggleShowSettings;
        private drvletcore.CoreControlProfiles m_corecontrolprofiles;
        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelRsolutionDpi;
        private drvletcore.CoreControlLabel m_corecontrollabelResolutionDpi;
        private drvletcore.CoreControlComboBox m_corecontrolcomboboxFormat;
        private drvletcore.CoreControlLabelSetting m_corecontrollabelsettingFormat;
    }
}

/*
 * Lets the user pick one installed model and an output folder, then exports that model's
 * configuration there. The constructor builds a list of name and model-directory pairs from the
 * configured models, binds it to the combo box, and fills the folder box from the user output root
 * path. The change handlers call ValidateFolder and SyncButtons, which together decide whether
 * export is enabled. The loading flag makes those handlers do nothing while the constructor or
 * ValidateFolder itself changes the controls. Ok_Click repeats the check before running the export
 * and reporting the result, and the form stays open until it is cancelled.
 */
using drvletcore;
using ixtadex.Resources;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace ixtadex
{
    public class FormExport : FormCore
    {

        /// <summary>
        /// Pairs the name shown in the list with the model directory that the export needs.
        /// Ok_Click casts the selected item back to Choice to read ModelDir.
        /// </summary>
        private sealed class Choice
        {
            public Choice( string a_szName, string a_szModeldir )
            {
                Name     = a_szName;
                ModelDir = a_szModeldir;
            }

            public string Name     { get; set; }
            public string ModelDir { get; set; }
        }


        /// <summary>
        /// The combo box's data source. It is filled once in the constructor and not changed
        /// afterwards.
        /// </summary>
        readonly List<Choice> m_choices;

        /// <summary>
        /// Both change handlers return at once while this is true. Because the field is static,
        /// every FormExport instance shares it.
        /// </summary>
        static bool m_blLoading;


        public FormExport()
        {
            m_choices = new List<Choice>();

            // Set before InitializeComponent so the handlers wired there ignore the text and
            // selection changes made during setup.
            m_blLoading = true;
            InitializeComponent();

            this.Icon        = Program.GetTrayIcon( false );

            this.Text        = FormResources.String( "ExportTitle" );

            m_corecontrollabelsectionScanners.Text = Strings.ExportScannerLabel;
            m_corecontrollabelsectionFolder.Text   = Strings.ExportFolderLabel;
            m_corecontrolbuttonFolder.Text         = Strings.ExportFolderButton;

            m_corecontrolbuttonOk.Text       = FormResources.String( "ButtonExport" );
            m_corecontrolbuttonCancel.Text   = FormResources.String( "ButtonDone" );

            // The path kind is passed by ref to CfgGetPath. The path it returns fills the folder
            // box while loading is still set, so TextChanged does not validate this first value.
            Oslib.OsCfgPath cfgpath = Oslib.OsCfgPath.UserOutputRoot;
            m_corecontroltextboxFolder.Text = Oslib.CfgGetPath( ref cfgpath );

            foreach ( CfgmgrCoreModel model in CfgmgrCore.Models )
            {
                // The list shows the user-facing name, but the export needs the model directory.
                m_choices.Add( new Choice( model.ModelDirUser, model.ModelDir ) );
            }
            m_corecontrolcomboboxScanners.Sorted        = true;
            m_corecontrolcomboboxScanners.DisplayMember = "Name";
            m_corecontrolcomboboxScanners.ValueMember   = "Modeldir";
            // Clearing the source first makes the combo box rebind to the list.
            m_corecontrolcomboboxScanners.DataSource    = null;
            m_corecontrolcomboboxScanners.DataSource    = m_choices;
            // With no models installed nothing is selected, so SyncButtons keeps export disabled.
            m_corecontrolcomboboxScanners.SelectedIndex = m_choices.Count > 0 ? 0 : -1;

            // Runs after the first selection is made, so the export button starts enabled only if
            // the folder is valid and a model is selected.
            SyncButtons();

            m_blLoading = false;
        }


        /// <summary>
        /// A new selection can only change whether export is enabled, so the folder is not checked
        /// again here.
        /// </summary>
        void Scanners_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( m_blLoading ) return;
            SyncButtons();
        }

        void TextboxFolder_TextChanged( object sender, EventArgs e )
        {
            if ( m_blLoading ) return;
            // With true, ValidateFolder may write a changed path back into the box. That write is
            // made under the loading flag, so it does not fire this handler again.
            ValidateFolder( true );
            SyncButtons();
        }

        void ButtonFolder_Click( object sender, EventArgs e )
        {
            using ( FolderBrowserDialog dlg = new FolderBrowserDialog() )
            {
                Oslib.LogDebug( "browse for output folder" );

                string path = m_corecontroltextboxFolder.Text;
                // The dialog only starts at the typed folder when that folder exists.
                if ( OslibDirectory.Exists( ref path ) )
                {
                    dlg.SelectedPath     = m_corecontroltextboxFolder.Text;
                }
                dlg.Description          = Strings.ExportFolderDlgTitle;
                dlg.ShowNewFolderButton  = true;
                if ( dlg.ShowDialog() == DialogResult.OK )
                {
                    path = dlg.SelectedPath;
                    Oslib.LogDebug( "folder: " + path );
                    m_corecontroltextboxFolder.Text         = path;
                    // Puts the caret at the end of the chosen path, with nothing selected.
                    m_corecontroltextboxFolder.SelectionStart  = m_corecontroltextboxFolder.Text.Length;
                    m_corecontroltextboxFolder.SelectionLength = 0;
                    SyncButtons();
                }
            }
        }

        void Ok_Click( object sender, System.EventArgs e )
        {
            // The enabled state is checked again here in case the folder or selection changed
            // after it was last set.
            if ( !SyncButtons() || m_corecontrolcomboboxScanners.SelectedItem == null )
            {
                return;
            }

            // The data source holds only Choice objects, so the selected item is always a Choice.
            Choice selected  = (Choice)m_corecontrolcomboboxScanners.SelectedItem;
            string szMessage = CfgmgrCore.ConfigExport( selected.ModelDir, m_corecontroltextboxFolder.Text );
            // A null or empty result means the export failed. Otherwise it is where the export
            // went, and it is shown to the user.
            if ( String.IsNullOrEmpty( szMessage ) )
            {
                drvletcore.MessageBox.ShowErrorUi( Strings.ErrorExport );
                return;
            }
            // The text returned by the export fills the placeholder in the ExportSuccess format
            // string.
            szMessage = string.Format( Strings.ExportSuccess, szMessage );
            // The dialog stays open after an export, so another model can be exported. Only the
            // done button closes it.
            drvletcore.MessageBox.Show( szMessage );
        }

        void Cancel_Click( object sender, System.EventArgs e )
        {
            // Setting DialogResult closes a form that was shown modally. This button is also the
            // form's CancelButton, so pressing Escape ends up here too.
            DialogResult = DialogResult.Cancel;
        }


        /// <summary>
        /// Export is enabled only when the folder passes validation and a model is selected. For
        /// example, a valid folder with SelectedIndex -1 gives false. The result is returned as
        /// well, so Ok_Click can use the same test.
        /// </summary>
        bool SyncButtons()
        {
            bool blEnabled = true;
            if ( !ValidateFolder( false ) )                            blEnabled = false;
            if ( m_corecontrolcomboboxScanners.SelectedIndex == -1 )   blEnabled = false;
            m_corecontrolbuttonOk.Enabled = blEnabled;
            return blEnabled;
        }

        /// <summary>
        /// Returns true only when OslibValidate.IsPath accepts the text. When the text is rejected
        /// and a_blUpdate is true, any changed text that IsPath handed back is written into the
        /// box.
        /// </summary>
        bool ValidateFolder( bool a_blUpdate )
        {
            string path = m_corecontroltextboxFolder.Text;
            bool blExists = false;
            // The path is passed by ref, so validation may hand back an altered version of the
            // text.
            if ( OslibValidate.IsPath( ref path, true, 6, 128, out blExists ) )
            {
                return true;
            }

            // SyncButtons passes false, so it only checks the folder and never rewrites the text
            // box.
            if ( !a_blUpdate ) return false;

            if ( path != m_corecontroltextboxFolder.Text )
            {
                // This moves the caret back one place to follow the edit, e.g. 10 becomes 9, and
                // never below 0.
                int start     = m_corecontroltextboxFolder.SelectionStart - 1;
                // The previous flag value is restored rather than cleared, because this can run
                // while loading is already set. The flag keeps the write below from firing
                // TextChanged validation again.
                bool blOldVal = m_blLoading;
                m_blLoading  = true;
                m_corecontroltextboxFolder.Text           = path;
                m_corecontroltextboxFolder.SelectionStart = start < 0 ? 0 : start;
                m_blLoading  = blOldVal;
            }

            return false;
        }


        /// <summary>
        /// Disposes the designer's component container, if there is one, before the base form
        /// disposes itself.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        /// <summary>
        /// Builds a main table with three rows: the divider, the settings table (section label,
        /// combo box, section label, folder box and browse button in rows 0 to 4), and the button
        /// table. It also wires the four handlers. Layout is suspended until every property is set.
        /// </summary>
        void InitializeComponent()
        {
            m_panelDividerTop = new Panel();
            m_tablelayoutpanelMain = new TableLayoutPanel();
            m_tablelayoutpanelSettings = new TableLayoutPanel();
            m_corecontrollabelsectionScanners = new CoreControlLabelSection();
            m_corecontrolcomboboxScanners = new CoreControlComboBox();
            m_corecontrollabelsectionFolder = new CoreControlLabelSection();
            m_corecontroltextboxFolder = new CoreControlTextBox();
            m_corecontrolbuttonFolder = new CoreControlButton();
            m_tablelayoutpanelButtons = new TableLayoutPanel();
            m_corecontrolbuttonOk = new CoreControlButton();
            m_corecontrolbuttonCancel = new CoreControlButton();
            m_tablelayoutpanelMain.SuspendLayout();
            m_tablelayoutpanelSettings.SuspendLayout();
            m_tablelayoutpanelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // m_panelDividerTop
            // 
            m_panelDividerTop.AutoSize = true;
            m_panelDividerTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_panelDividerTop.BackColor = SystemColors.Control;
            m_panelDividerTop.Dock = DockStyle.Top;
            m_panelDividerTop.Location = new Point( 0, 0 );
            m_panelDividerTop.Margin = new Padding( 0 );
            m_panelDividerTop.Name = "m_panelDividerTop";
            m_panelDividerTop.Size = new Size( 522, 2 );
            m_panelDividerTop.TabIndex = 0;
            // 
            // m_tablelayoutpanelMain
            // 
            m_tablelayoutpanelMain.AutoSize = true;
            m_tablelayoutpanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tablelayoutpanelMain.BackColor = SystemColors.Window;
            m_tablelayoutpanelMain.ColumnCount = 1;
            m_tablelayoutpanelMain.ColumnStyles.Add( new ColumnStyle() );
            m_tablelayoutpanelMain.Controls.Add( m_panelDividerTop, 0, 0 );
            m_tablelayoutpanelMain.Controls.Add( m_tablelayoutpanelSettings, 0, 1 );
            m_tablelayoutpanelMain.Controls.Add( m_tablelayoutpanelButtons, 0, 2 );
            m_tablelayoutpanelMain.Location = new Point( 0, 0 );
            m_tablelayoutpanelMain.Margin = new Padding( 0 );
            m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
            m_tablelayoutpanelMain.RowCount = 3;
            m_tablelayoutpanelMain.RowStyles.Add( new RowStyle( SizeType.Percent, 2F ) );
            m_tablelayoutpanelMain.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelMain.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelMain.Size = new Size( 522, 348 );
            m_tablelayoutpanelMain.TabIndex = 0;
            // 
            // m_tablelayoutpanelSettings
            // 
            m_tablelayoutpanelSettings.AutoSize = true;
            m_tablelayoutpanelSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tablelayoutpanelSettings.BackColor = Color.Transparent;
            m_tablelayoutpanelSettings.ColumnCount = 1;
            m_tablelayoutpanelSettings.ColumnStyles.Add( new ColumnStyle() );
            m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelsectionScanners, 0, 0 );
            m_tablelayoutpanelSettings.Controls.Add( m_corecontrolcomboboxScanners, 0, 1 );
            m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelsectionFolder, 0, 2 );
            m_tablelayoutpanelSettings.Controls.Add( m_corecontroltextboxFolder, 0, 3 );
            m_tablelayoutpanelSettings.Controls.Add( m_corecontrolbuttonFolder, 0, 4 );
            m_tablelayoutpanelSettings.Location = new Point( 10, 12 );
            m_tablelayoutpanelSettings.Margin = new Padding( 10, 10, 12, 0 );
            m_tablelayoutpanelSettings.MinimumSize = new Size( 500, 0 );
            m_tablelayoutpanelSettings.Name = "m_tablelayoutpanelSettings";
            m_tablelayoutpanelSettings.RowCount = 5;
            m_tablelayoutpanelSettings.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelSettings.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelSettings.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelSettings.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelSettings.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelSettings.Size = new Size( 500, 254 );
            m_tablelayoutpanelSettings.TabIndex = 1;
            // 
            // m_corecontrollabelsectionScanners
            // 
            m_corecontrollabelsectionScanners.AutoSize = true;
            m_corecontrollabelsectionScanners.Location = new Point( 0, 142 );
            m_corecontrollabelsectionScanners.Margin = new Padding( 0, 10, 0, 12 );
            m_corecontrollabelsectionScanners.Name = "m_corecontrollabelsectionScanners";
            m_corecontrollabelsectionScanners.Size = new Size( 179, 28 );
            m_corecontrollabelsectionScanners.TabIndex = 0;
            m_corecontrollabelsectionScanners.Text = "scanner";
            // 
            // m_corecontrolcomboboxScanners
            // 
            m_corecontrolcomboboxScanners.Location = new Point( 6, 182 );
            m_corecontrolcomboboxScanners.Margin = new Padding( 6, 0, 0, 12 );
            m_corecontrolcomboboxScanners.MinimumSize = new Size( 350, 0 );
            m_corecontrolcomboboxScanners.Name = "m_corecontrolcomboboxScanners";
            m_corecontrolcomboboxScanners.Size = new Size( 350, 28 );
            m_corecontrolcomboboxScanners.TabIndex = 1;
            m_corecontrolcomboboxScanners.SelectedIndexChanged += Scanners_SelectedIndexChanged;
            // 
            // m_corecontrollabelsectionFolder
            // 
            m_corecontrollabelsectionFolder.AutoSize = true;
            m_corecontrollabelsectionFolder.Location = new Point( 0, 10 );
            m_corecontrollabelsectionFolder.Margin = new Padding( 0, 32, 0, 12 );
            m_corecontrollabelsectionFolder.Name = "m_corecontrollabelsectionFolder";
            m_corecontrollabelsectionFolder.Size = new Size( 64, 28 );
            m_corecontrollabelsectionFolder.TabIndex = 2;
            m_corecontrollabelsectionFolder.Text = "folder";
            // 
            // m_corecontroltextboxFolder
            // 
            m_corecontroltextboxFolder.Location = new Point( 6, 50 );
            m_corecontroltextboxFolder.Margin = new Padding( 6, 0, 0, 12 );
            m_corecontroltextboxFolder.Name = "m_corecontroltextboxFolder";
            m_corecontroltextboxFolder.Size = new Size( 420, 27 );
            m_corecontroltextboxFolder.TabIndex = 3;
            m_corecontroltextboxFolder.TextChanged += TextboxFolder_TextChanged;
            // 
            // m_corecontrolbuttonFolder
            // 
            m_corecontrolbuttonFolder.Location = new Point( 6, 89 );
            m_corecontrolbuttonFolder.Margin = new Padding( 6, 0, 0, 12 );
            m_corecontrolbuttonFolder.Name = "m_corecontrolbuttonFolder";
            m_corecontrolbuttonFolder.Size = new Size( 128, 36 );
            m_corecontrolbuttonFolder.TabIndex = 4;
            m_corecontrolbuttonFolder.Text = "select a folder...";
            m_corecontrolbuttonFolder.Click += ButtonFolder_Click;
            // 
            // m_tablelayoutpanelButtons
            // 
            m_tablelayoutpanelButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_tablelayoutpanelButtons.AutoSize = true;
            m_tablelayoutpanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_tablelayoutpanelButtons.ColumnCount = 2;
            m_tablelayoutpanelButtons.ColumnStyles.Add( new ColumnStyle() );
            m_tablelayoutpanelButtons.ColumnStyles.Add( new ColumnStyle() );
            m_tablelayoutpanelButtons.Controls.Add( m_corecontrolbuttonOk, 0, 0 );
            m_tablelayoutpanelButtons.Controls.Add( m_corecontrolbuttonCancel, 1, 0 );
            m_tablelayoutpanelButtons.Location = new Point( 268, 302 );
            m_tablelayoutpanelButtons.Margin = new Padding( 10, 36, 10, 10 );
            m_tablelayoutpanelButtons.Name = "m_tablelayoutpanelButtons";
            m_tablelayoutpanelButtons.RowCount = 1;
            m_tablelayoutpanelButtons.RowStyles.Add( new RowStyle() );
            m_tablelayoutpanelButtons.Size = new Size( 244, 36 );
            m_tablelayoutpanelButtons.TabIndex = 3;
            // 
            // m_corecontrolbuttonOk
            // 
            m_corecontrolbuttonOk.Location = new Point( 10, 0 );
            m_corecontrolbuttonOk.Margin = new Padding( 10, 0, 0, 0 );
            m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
            m_corecontrolbuttonOk.Size = new Size( 112, 36 );
            m_corecontrolbuttonOk.TabIndex = 1;
            m_corecontrolbuttonOk.Text = "export";
            m_corecontrolbuttonOk.Click += Ok_Click;
            // 
            // m_corecontrolbuttonCancel
            // 
            m_corecontrolbuttonCancel.Location = new Point( 132, 0 );
            m_corecontrolbuttonCancel.Margin = new Padding( 10, 0, 0, 0 );
            m_corecontrolbuttonCancel.Name = "m_corecontrolbuttonCancel";
            m_corecontrolbuttonCancel.Size = new Size( 112, 36 );
            m_corecontrolbuttonCancel.TabIndex = 2;
            m_corecontrolbuttonCancel.Text = "done";
            m_corecontrolbuttonCancel.Click += Cancel_Click;
            //
            // FormExport
            //
            AutoScaleDimensions = new SizeF( 8F, 20F );
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CancelButton = m_corecontrolbuttonCancel;
            ClientSize = new Size( 536, 378 );
            Controls.Add( m_tablelayoutpanelMain );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormExport";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "export";
            m_tablelayoutpanelMain.ResumeLayout( false );
            m_tablelayoutpanelMain.PerformLayout();
            m_tablelayoutpanelSettings.ResumeLayout( false );
            m_tablelayoutpanelSettings.PerformLayout();
            m_tablelayoutpanelButtons.ResumeLayout( false );
            m_tablelayoutpanelButtons.PerformLayout();
            ResumeLayout( false );
            PerformLayout();
        }

        /// <summary>
        /// Designer container for components. Dispose only releases it when it is not null.
        /// </summary>
        private IContainer components;

        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMain;
        private System.Windows.Forms.Panel m_panelDividerTop;

        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelSettings;
        private CoreControlLabelSection m_corecontrollabelsectionScanners;
        private CoreControlComboBox     m_corecontrolcomboboxScanners;
        private CoreControlLabelSection m_corecontrollabelsectionFolder;
        private CoreControlTextBox      m_corecontroltextboxFolder;
        private CoreControlButton       m_corecontrolbuttonFolder;

        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelButtons;
        private CoreControlButton m_corecontrolbuttonOk;
        private CoreControlButton m_corecontrolbuttonCancel;
    }
}

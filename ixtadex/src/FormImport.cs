/*
 * Runs a dialog that picks one file and imports it through CfgmgrCore.Import. The constructor
 * builds the controls, fills in the localized text and calls SyncButtons. SyncButtons enables the
 * import button only while the text box names a file that OslibFile.Exists accepts. The browse
 * button fills that text box from an OpenFileDialog. The import button checks the file again, runs
 * the import and reports the outcome in a message box. The form stays open afterwards until the
 * done button or Escape closes it.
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
    public class FormImport :
        FormCore
    {
        //
        // private static variables
        //

        private static bool
            m_blLoading;

        //
        // private variables
        //

        private IContainer?
            components;

        private TableLayoutPanel
            m_tablelayoutpanelMain;

        private Panel
            m_panelDividerTop;

        private TableLayoutPanel
            m_tablelayoutpanelSettings;

        private CoreControlLabelSection
            m_corecontrollabelsectionFile;

        private CoreControlTextBox
            m_corecontroltextboxFile;

        private CoreControlButton
            m_corecontrolbuttonFile;

        private TableLayoutPanel
            m_tablelayoutpanelButtons;

        private CoreControlButton
            m_corecontrolbuttonOk;

        private CoreControlButton
            m_corecontrolbuttonCancel;

        //
        // constructors
        //

        public
            FormImport()
        {
            m_blLoading
                =
                true;

            this.InitializeComponent();

            // load the icon

            this.Icon =
                Program.GetTrayIcon(
                    false
                    );

            this.Text =
                Strings.ImportTitle;

            this.m_corecontrollabelsectionFile.Text =
                Strings.ImportFileLabel;

            this.m_corecontrolbuttonFile.Text =
                Strings.ImportFileButton;

            this.m_corecontrolbuttonOk.Text =
                FormResources.String(
                    "ButtonImport"
                    );

            this.m_corecontrolbuttonCancel.Text =
                FormResources.String(
                    "ButtonDone"
                    );

            // This assignment raises TextChanged while m_blLoading is still true, so the handler
            // returns early and the explicit SyncButtons call that follows sets the initial button
            // state instead.
            this.m_corecontroltextboxFile.Text =
                "";

            this.SyncButtons();

            m_blLoading
                =
                false;
        }

        //
        // private event methods
        //

        private void
            TextboxFile_TextChanged(
                object?     sender,
                EventArgs   e
                )
        {
            // Skips events raised during construction, when the button state is handled by the
            // constructor itself.
            if (m_blLoading == true)
            {
                return;
            }

            this.SyncButtons();
        }

        private void
            ButtonFile_Click(
                object?     sender,
                EventArgs   e
                )
        {
            string
                strOldFile;

            string
                strCaller =
                    "browse for input file";

            Oslib.LogDebug(
                strCaller
                );

            List<string>
                list =
                    [
                        "demcfg"
                    ];

            string
                strFilter =
                    "";

            // Joins the extensions with ";" into one pattern list. With the single entry "demcfg"
            // this gives "*.demcfg"; with two entries "a" and "b" it would give "*.a;*.b".
            foreach (
                string
                    sTemp
                    in
                    list
                )
            {
                if (string.IsNullOrEmpty(
                        strFilter
                        ) == false)
                {
                    strFilter
                        +=
                        ";";
                }

                strFilter
                    +=
                    "*."
                        +
                    sTemp;
            }

            // Repeats the pattern as both the description and the filter part of the Filter
            // string, so "*.demcfg" becomes "*.demcfg|*.demcfg".
            strFilter
                +=
                "|"
                    +
                strFilter;

            strOldFile
                =
                    Oslib.CfgGetPath(
                        Oslib.OsCfgPath.APP_DATA
                        );

            // The dialog starts in the app data folder unless the text box already names an
            // existing file, in which case the value PathBase derives from that path is used
            // instead.
            if (OslibFile.Exists(
                    this.m_corecontroltextboxFile.Text
                    ) == true)
            {
                strOldFile
                    =
                    OslibFile.PathBase(
                        this.m_corecontroltextboxFile.Text,
                        false
                        );
            }

            using OpenFileDialog
                openfiledialog =
                new OpenFileDialog();

            openfiledialog.Title =
                Strings.ImportFileDlgTitle;

            openfiledialog.Filter =
                strFilter;

            // FilterIndex is one-based, so 1 selects the first and only filter pair.
            openfiledialog.FilterIndex = 1;
            openfiledialog.CheckFileExists = true;
            openfiledialog.InitialDirectory =
                strOldFile;
            // RestoreDirectory makes the dialog put back the process working directory after it
            // closes, so browsing does not change later relative path lookups.
            openfiledialog.RestoreDirectory = true;

            if (openfiledialog.ShowDialog(this) != DialogResult.OK)
            {
                strCaller = "user cancelled";

                Oslib.LogDebug(
                    strCaller
                    );

                return;
            }

            // Setting the text raises TextChanged, which already calls SyncButtons; the call below
            // repeats it harmlessly.
            this.m_corecontroltextboxFile.Text =
                openfiledialog.FileName;

            strCaller =
                "input file: " +
                    this.m_corecontroltextboxFile.Text;

            Oslib.LogDebug(
                strCaller
                );

            this.SyncButtons();
        }

        private void
            Ok_Click(  
                object?     sender,
                EventArgs   e
                )
        {
            // Checks the file again because it may have been removed since the button was last
            // enabled; on failure this also disables the button, and nothing is imported.
            if (this.SyncButtons() == false)
            {
                return;
            }

            // Run the import.

            ExitCode
                exitcode;

            exitcode =
                CfgmgrCore.Import(
                    this.m_corecontroltextboxFile.Text
                    );

            if (exitcode != ExitCode.SUCCESS)
            {
                string
                    strError;

                strError =
                    Strings.ErrorImport;

                // Only an unsupported-version result gets its own message; every other non-success
                // code shows the general import error.
                if (
                    exitcode
                        ==
                    ExitCode.ERROR_LIBXML2_READER_INVALID_VERSION
                    )
                {
                    strError =
                        Strings.ErrorImportUnsupported;
                }

                drvletcore.MessageBox.ShowErrorUi(
                    strError
                    );

                return;
            }

            // On success the form is left open, so the user can import another file or press done.
            drvletcore.MessageBox.Show(
                Strings.ImportSuccess
                );
        }

        private void
            Cancel_Click(
                object?     sender,
                EventArgs   e
                )
        {
            // Setting DialogResult on a form shown with ShowDialog closes it. The same handler
            // also serves the Escape key, because this button is set as the form's CancelButton.
            this.DialogResult
                =
                DialogResult.Cancel;
        }

        //
        // private methods
        //

        private bool
            SyncButtons()
        {
            // Starts as true and becomes false when the path in the text box does not exist. The
            // result is both applied to the import button and returned, so Ok_Click can use it as
            // a guard.
            bool
                blOk =
                    true;

            if (OslibFile.Exists(
                    this.m_corecontroltextboxFile.Text
                    ) == false)
            {
                blOk =
                    false;
            }

            this.m_corecontrolbuttonOk.Enabled =
                blOk;

            return
                blOk;
        }

        //
        // protected methods
        //

        protected override void
            Dispose(
                bool blDisposing
                )
        {
            if (
                (blDisposing == true)
                    &&
                (this.components != null)
                )
            {
                this.components.Dispose();
            }

            base.Dispose(
                blDisposing
                );
        }

        /// <summary>
        /// Builds the control tree: a main one-column table holds the top divider, the settings
        /// table (label, path box, browse button) and the right-anchored button table. Layout is
        /// suspended for the whole build and resumed at the end, so positions are computed once;
        /// the Text values set here are replaced by the constructor's localized strings.
        /// </summary>
        private void
            InitializeComponent()
        {
            this.m_panelDividerTop = new Panel();
            this.m_tablelayoutpanelMain = new TableLayoutPanel();
            this.m_tablelayoutpanelSettings = new TableLayoutPanel();
            this.m_corecontrollabelsectionFile = new CoreControlLabelSection();
            this.m_corecontroltextboxFile = new CoreControlTextBox();
            this.m_corecontrolbuttonFile = new CoreControlButton();
            this.m_tablelayoutpanelButtons = new TableLayoutPanel();
            this.m_corecontrolbuttonOk = new CoreControlButton();
            this.m_corecontrolbuttonCancel = new CoreControlButton();
            this.m_tablelayoutpanelMain.SuspendLayout();
            this.m_tablelayoutpanelSettings.SuspendLayout();
            this.m_tablelayoutpanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelDividerTop
            // 
            this.m_panelDividerTop.AutoSize = true;
            this.m_panelDividerTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_panelDividerTop.BackColor = SystemColors.Control;
            this.m_panelDividerTop.Dock = DockStyle.Top;
            this.m_panelDividerTop.Location = new Point(0, 0);
            this.m_panelDividerTop.Margin = new Padding(0);
            this.m_panelDividerTop.Name = "m_panelDividerTop";
            this.m_panelDividerTop.Size = new Size(522, 2);
            this.m_panelDividerTop.TabIndex = 0;
            // 
            // m_tablelayoutpanelMain
            // 
            this.m_tablelayoutpanelMain.AutoSize = true;
            this.m_tablelayoutpanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelMain.BackColor = SystemColors.Window;
            this.m_tablelayoutpanelMain.ColumnCount = 1;
            this.m_tablelayoutpanelMain.ColumnStyles.Add(new ColumnStyle());
            this.m_tablelayoutpanelMain.Controls.Add(this.m_panelDividerTop, 0, 0);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelSettings, 0, 1);
            this.m_tablelayoutpanelMain.Controls.Add(this.m_tablelayoutpanelButtons, 0, 2);
            this.m_tablelayoutpanelMain.Location = new Point(0, 0);
            this.m_tablelayoutpanelMain.Margin = new Padding(0);
            this.m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
            this.m_tablelayoutpanelMain.RowCount = 3;
            this.m_tablelayoutpanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 2F));
            this.m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelMain.Size = new Size(522, 348);
            this.m_tablelayoutpanelMain.TabIndex = 0;
            // 
            // m_tablelayoutpanelSettings
            // 
            this.m_tablelayoutpanelSettings.AutoSize = true;
            this.m_tablelayoutpanelSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelSettings.BackColor = Color.Transparent;
            this.m_tablelayoutpanelSettings.ColumnCount = 1;
            this.m_tablelayoutpanelSettings.ColumnStyles.Add(new ColumnStyle());
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrollabelsectionFile, 0, 0);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontroltextboxFile, 0, 1);
            this.m_tablelayoutpanelSettings.Controls.Add(this.m_corecontrolbuttonFile, 0, 2);
            this.m_tablelayoutpanelSettings.Location = new Point(10, 12);
            this.m_tablelayoutpanelSettings.Margin = new Padding(10, 10, 12, 0);
            this.m_tablelayoutpanelSettings.MinimumSize = new Size(500, 0);
            this.m_tablelayoutpanelSettings.Name = "m_tablelayoutpanelSettings";
            this.m_tablelayoutpanelSettings.RowCount = 5;
            this.m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelSettings.Size = new Size(500, 254);
            this.m_tablelayoutpanelSettings.TabIndex = 1;
            // 
            // m_corecontrollabelsectionFile
            // 
            this.m_corecontrollabelsectionFile.AutoSize = true;
            this.m_corecontrollabelsectionFile.Location = new Point(0, 10);
            this.m_corecontrollabelsectionFile.Margin = new Padding(0, 10, 0, 12);
            this.m_corecontrollabelsectionFile.Name = "m_corecontrollabelsectionFile";
            this.m_corecontrollabelsectionFile.Size = new Size(64, 28);
            this.m_corecontrollabelsectionFile.TabIndex = 0;
            this.m_corecontrollabelsectionFile.Text = "file";
            // 
            // m_corecontroltextboxFile
            // 
            this.m_corecontroltextboxFile.Location = new Point(6, 50);
            this.m_corecontroltextboxFile.Margin = new Padding(6, 0, 0, 12);
            this.m_corecontroltextboxFile.Name = "m_corecontroltextboxFile";
            this.m_corecontroltextboxFile.Size = new Size(420, 27);
            this.m_corecontroltextboxFile.TabIndex = 1;
            this.m_corecontroltextboxFile.TextChanged += this.TextboxFile_TextChanged;
            // 
            // m_corecontrolbuttonFile
            // 
            this.m_corecontrolbuttonFile.Location = new Point(6, 89);
            this.m_corecontrolbuttonFile.Margin = new Padding(6, 0, 0, 12);
            this.m_corecontrolbuttonFile.Name = "m_corecontrolbuttonFile";
            this.m_corecontrolbuttonFile.Size = new Size(128, 36);
            this.m_corecontrolbuttonFile.TabIndex = 2;
            this.m_corecontrolbuttonFile.Text = "select a file...";
            this.m_corecontrolbuttonFile.Click += this.ButtonFile_Click;
            // 
            // m_tablelayoutpanelButtons
            // 
            this.m_tablelayoutpanelButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_tablelayoutpanelButtons.AutoSize = true;
            this.m_tablelayoutpanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelButtons.ColumnCount = 2;
            this.m_tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
            this.m_tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
            this.m_tablelayoutpanelButtons.Controls.Add(this.m_corecontrolbuttonOk, 0, 0);
            this.m_tablelayoutpanelButtons.Controls.Add(this.m_corecontrolbuttonCancel, 1, 0);
            this.m_tablelayoutpanelButtons.Location = new Point(268, 302);
            this.m_tablelayoutpanelButtons.Margin = new Padding(10, 36, 10, 10);
            this.m_tablelayoutpanelButtons.Name = "m_tablelayoutpanelButtons";
            this.m_tablelayoutpanelButtons.RowCount = 1;
            this.m_tablelayoutpanelButtons.RowStyles.Add(new RowStyle());
            this.m_tablelayoutpanelButtons.Size = new Size(244, 36);
            this.m_tablelayoutpanelButtons.TabIndex = 3;
            // 
            // m_corecontrolbuttonOk
            // 
            this.m_corecontrolbuttonOk.Location = new Point(10, 0);
            this.m_corecontrolbuttonOk.Margin = new Padding(10, 0, 0, 0);
            this.m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
            this.m_corecontrolbuttonOk.Size = new Size(112, 36);
            this.m_corecontrolbuttonOk.TabIndex = 1;
            this.m_corecontrolbuttonOk.Text = "import";
            this.m_corecontrolbuttonOk.Click += this.Ok_Click;
            // 
            // m_corecontrolbuttonCancel
            // 
            this.m_corecontrolbuttonCancel.Location = new Point(132, 0);
            this.m_corecontrolbuttonCancel.Margin = new Padding(10, 0, 0, 0);
            this.m_corecontrolbuttonCancel.Name = "m_corecontrolbuttonCancel";
            this.m_corecontrolbuttonCancel.Size = new Size(112, 36);
            this.m_corecontrolbuttonCancel.TabIndex = 2;
            this.m_corecontrolbuttonCancel.Text = "done";
            this.m_corecontrolbuttonCancel.Click += this.Cancel_Click;
            // 
            // FormImport
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.m_corecontrolbuttonCancel;
            this.ClientSize = new Size(536, 378);
            this.Controls.Add(this.m_tablelayoutpanelMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormImport";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "import";
            this.m_tablelayoutpanelMain.ResumeLayout(false);
            this.m_tablelayoutpanelMain.PerformLayout();
            this.m_tablelayoutpanelSettings.ResumeLayout(false);
            this.m_tablelayoutpanelSettings.PerformLayout();
            this.m_tablelayoutpanelButtons.ResumeLayout(false);
            this.m_tablelayoutpanelButtons.PerformLayout();

            this.ResumeLayout(
                false
                );

            this.PerformLayout();
        }
    }
}

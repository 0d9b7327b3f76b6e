/*
 * Shows a settings form where the user picks document or target scanning, images per side, color
 * format and resolution, and sees whether a configuration package is installed. The constructor
 * builds the fixed format and resolution choice lists and applies localized text. LoadControls, a
 * base-form override, rebuilds the images-per-side list from the driver's dual and multi stream
 * flags and selects the item matching each stored SettingsConfig value. The toggle and selection
 * handlers write the user's pick back into SettingsConfig, log it and call ValidateControls, but
 * return early while Initializing is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using drvlet.Resources;
using drvletcore;
using static drvletcore.Core;

namespace drvlet
{
    public partial class DriverextUi : BaseForm
    {
        /// <summary>
        /// Passed by reference as the file argument of every Oslib log call in this class.
        /// </summary>
        const string c_szSourceFile = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletfadgi\\drvletfadgi\\source\\DriverextUi.cs";

        /// <summary>
        /// Same driver extension object that is handed to the base form together with
        /// SettingsConfig.Interface.
        /// </summary>
        readonly Driverext m_driverext;

        /// <summary>
        /// Backing lists for the three combo boxes. The images-per-side list is cleared and
        /// refilled on each LoadControls call, while the format and resolution lists are filled
        /// once in the constructor.
        /// </summary>
        readonly List<ChoiceImagesPerSide> m_choiceimagesperside = new List<ChoiceImagesPerSide>();
        readonly List<ChoiceFormat> m_choiceformat = new List<ChoiceFormat>();
        readonly List<ChoiceResolution> m_choiceresolution = new List<ChoiceResolution>();

        /// <summary>
        /// The base initialization calls bracket the designer setup: InitializeStart runs before
        /// InitializeComponent, Initialize receives the icon after it, and InitializeEnd runs only
        /// after all localized text has been applied.
        /// </summary>
        public DriverextUi(Driverext a_driverext) : base(a_driverext, SettingsConfig.Interface)
        {
            m_driverext = a_driverext;

            InitializeStart();
            InitializeComponent();
            Initialize(Properties.Resources.AppIcon);

            // In preview mode the whole package section is hidden, so CheckPackage's status label
            // is never seen there.
            if (UiMode == UiModes.Preview)
            {
                m_tablelayoutpanelPackage.Visible = false;
            }


            // The lexicon string, not the display text, is what gets stored in
            // SettingsConfig.Format and matched in LoadControls.
            m_choiceformat.Add(new ChoiceFormat(drvlet.Resources.Strings.FormatChoiceProPhoto, "prophotorgb"));
            m_choiceformat.Add(new ChoiceFormat(drvlet.Resources.Strings.FormatChoiceGrayscale, "grayscale"));
            m_corecontrolcomboboxFormat.Sorted = false;
            m_corecontrolcomboboxFormat.DisplayMember = "Text";
            m_corecontrolcomboboxFormat.ValueMember = "Lexicon";
            // Clearing DataSource first makes the combo box rebind even when the same list
            // instance is assigned again.
            m_corecontrolcomboboxFormat.DataSource = null;
            m_corecontrolcomboboxFormat.DataSource = m_choiceformat;

            // Only one resolution is offered, so LoadControls disables this combo box and falls
            // back to index 0 when the stored value does not match.
            m_choiceresolution.Add(new ChoiceResolution(drvlet.Resources.Strings.ResolutionChoice300, 300));

            m_corecontrollabelResolutionDpi.Text = drvlet.Resources.Strings.ResolutionDpi;

            m_corecontrolcomboboxResolution.Sorted = false;
            m_corecontrolcomboboxResolution.DisplayMember = "Text";
            m_corecontrolcomboboxResolution.ValueMember = "Resolution";
            m_corecontrolcomboboxResolution.DataSource = null;
            m_corecontrolcomboboxResolution.DataSource = m_choiceresolution;

            Text = drvlet.Resources.Strings.Title;

            m_corecontrollabelSectionFadgi.Text = drvlet.Resources.Strings.FadgiSettingsLabel;
            m_corecontroltoggleDocument.TextChecked = drvlet.Resources.Strings.DocumentChecked;
            m_corecontroltoggleDocument.TextUnChecked = drvlet.Resources.Strings.DocumentUnchecked;

            m_corecontrollabelsectionImagesPerSide.Text = drvlet.Resources.Strings.ImagespersideLabel;

            m_corecontrollabelsettingFormat.Text = drvlet.Resources.Strings.FormatLabel;

            m_corecontrollabelsettingResolution.Text = drvlet.Resources.Strings.ResolutionLabel;

            m_corecontrollabelsectionPackage.Text = drvlet.Resources.Strings.PackageLabel;
            m_corecontrolbuttonPackage.Text = drvlet.Resources.Strings.PackageButton;

            InitializeEnd();
        }

        protected override void LoadControls()
        {
            m_corecontroltoggleDocument.Checked = SettingsConfig.Document.Value;

            // Rebuilt on every load because which multi-image modes are offered depends on the
            // driver's FadgiStreamDual and FadgiStreamMulti flags; "one image" is always the first
            // entry.
            m_choiceimagesperside.Clear();
            m_choiceimagesperside.Add(new ChoiceImagesPerSide(drvlet.Resources.Strings.ImagespersideChoiceOne, SettingsConfig.ImagesPerSideType.One));
            if (SettingsDriverext.FadgiStreamDual.Value)
            {
                m_choiceimagesperside.Add(new ChoiceImagesPerSide(drvlet.Resources.Strings.ImagespersideChoiceTwoBefore, SettingsConfig.ImagesPerSideType.TwoBefore));
                m_choiceimagesperside.Add(new ChoiceImagesPerSide(drvlet.Resources.Strings.ImagespersideChoiceTwoAfter, SettingsConfig.ImagesPerSideType.TwoAfter));
            }
            if (SettingsDriverext.FadgiStreamMulti.Value)
            {
                m_choiceimagesperside.Add(new ChoiceImagesPerSide(drvlet.Resources.Strings.ImagespersideChoiceMultiBefore, SettingsConfig.ImagesPerSideType.MultiBefore));
                m_choiceimagesperside.Add(new ChoiceImagesPerSide(drvlet.Resources.Strings.ImagespersideChoiceMultiAfter, SettingsConfig.ImagesPerSideType.MultiAfter));
            }

            // Binding can raise SelectedIndexChanged; with Initializing set,
            // ImagesPerSide_SelectedIndexChanged returns at once and the stored setting is left
            // untouched.
            Initializing = true;

            m_corecontrolcomboboxImagesPerSide.Sorted = false;
            m_corecontrolcomboboxImagesPerSide.DisplayMember = "Text";
            m_corecontrolcomboboxImagesPerSide.ValueMember = "ImagesPerSide";
            m_corecontrolcomboboxImagesPerSide.DataSource = null;
            m_corecontrolcomboboxImagesPerSide.DataSource = m_choiceimagesperside;

            Initializing = false;


            // With neither stream flag set, the stored value is forced to 0 and the section is
            // hidden and disabled.
            if ((!SettingsDriverext.FadgiStreamDual.Value) && (!SettingsDriverext.FadgiStreamMulti.Value))
            {
                SettingsConfig.ImagesPerSide.Value = 0;
                m_corecontrolcomboboxImagesPerSide.Enabled = false;
                m_corecontrolcomboboxImagesPerSide.Visible = false;
                m_corecontrollabelsectionImagesPerSide.Visible = false;

            }

            // Initializing is already cleared here, so if setting SelectedItem raises
            // SelectedIndexChanged, the handler writes the same value back and calls
            // ValidateControls.
            bool found = false;
            foreach (ChoiceImagesPerSide choice in m_choiceimagesperside)
            {
                if (choice.ImagesPerSide == (SettingsConfig.ImagesPerSideType)SettingsConfig.ImagesPerSide.Value)
                {
                    m_corecontrolcomboboxImagesPerSide.SelectedItem = choice;
                    found = true;
                    break;
                }
            }
            // A stored value outside the offered modes, for example a multi mode after the multi
            // flag was turned off, is logged and leaves the combo box with no selection.
            if (!found)
            {
                string szLine;
                szLine = "images per side not valid: " + ((SettingsConfig.ImagesPerSideType)SettingsConfig.ImagesPerSide.Value).ToString();
                string szFile = c_szSourceFile;
                int iLine = 158;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                m_corecontrolcomboboxImagesPerSide.SelectedIndex = -1;
            }

            found = false;
            foreach (ChoiceFormat choice in m_choiceformat)
            {
                if (choice.Lexicon == SettingsConfig.Format.Value)
                {
                    m_corecontrolcomboboxFormat.SelectedItem = choice;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                string szLine;
                szLine = "format not valid: " + SettingsConfig.Format.Value;
                string szFile = c_szSourceFile;
                int iLine = 175;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                // With exactly one choice the only item is selected; with the two choices built in
                // the constructor, an unknown lexicon leaves nothing selected.
                if (m_choiceformat.Count == 1)
                {
                    m_corecontrolcomboboxFormat.SelectedIndex = 0;
                }
                else
                {
                    m_corecontrolcomboboxFormat.SelectedIndex = -1;
                }
            }
            if (m_choiceformat.Count == 1)
            {
                m_corecontrolcomboboxFormat.Enabled = false;
            }

            found = false;
            foreach (ChoiceResolution choice in m_choiceresolution)
            {
                if (choice.Resolution == SettingsConfig.Resolution.Value)
                {
                    m_corecontrolcomboboxResolution.SelectedItem = choice;
                    found = true;
                    break;
                }
            }
            // Example: a stored resolution of 600 matches nothing, "resolution not valid: 600" is
            // logged, and because the list holds one entry the 300 DPI item is selected.
            if (!found)
            {
                string szLine;
                szLine = "resolution not valid: " + SettingsConfig.Resolution.Value;
                string szFile = c_szSourceFile;
                int iLine = 206;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                if (m_choiceresolution.Count == 1)
                {
                    m_corecontrolcomboboxResolution.SelectedIndex = 0;
                }
                else
                {
                    m_corecontrolcomboboxResolution.SelectedIndex = -1;
                }
            }
            if (m_choiceresolution.Count == 1)
            {
                m_corecontrolcomboboxResolution.Enabled = false;
            }

            // Refreshes the package status label last, after all settings controls are loaded.
            CheckPackage();
        }

        /// <summary>
        /// Reads Checked after the click has toggled it and stores that value as the
        /// document/target setting.
        /// </summary>
        private void Document_Click(object sender, EventArgs e)
        {
            if (Initializing)
            {
                return;
            }
            SettingsConfig.Document.Value = m_corecontroltoggleDocument.Checked;
            String szLine;
            szLine = "document/target changed: " + SettingsConfig.Document.Value.ToString();
            string szFile = c_szSourceFile;
            int iLine = 288;
            Oslib.LogDebug(ref szLine, ref szFile, ref iLine);
            ValidateControls(false);
        }

        private void ImagesPerSide_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Initializing)
            {
                return;
            }
            // An empty selection is stored as -1 rather than keeping the previous value.
            if ((m_corecontrolcomboboxImagesPerSide.SelectedIndex < 0) || (m_corecontrolcomboboxImagesPerSide.SelectedItem == null))
            {
                string szLine;
                szLine = "nothing selected";
                string szFile = c_szSourceFile;
                int iLine = 311;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                SettingsConfig.ImagesPerSide.Value = -1;
            }
            else
            {
                var choice = (ChoiceImagesPerSide)m_corecontrolcomboboxImagesPerSide.SelectedItem;
                SettingsConfig.ImagesPerSide.Value = (int)choice.ImagesPerSide;
                String szLine;
                szLine = "images per side changed: " + choice.ImagesPerSide.ToString();
                string szFile = c_szSourceFile;
                int iLine = 319;
                Oslib.LogDebug(ref szLine, ref szFile, ref iLine);
            }
            ValidateControls(false);
        }

        private void Format_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Initializing)
            {
                return;
            }
            // With nothing selected, the format falls back to "prophotorgb", the same lexicon as
            // the first choice.
            if ((m_corecontrolcomboboxFormat.SelectedIndex < 0) || (m_corecontrolcomboboxFormat.SelectedItem == null))
            {
                string szLine;
                szLine = "nothing selected";
                string szFile = c_szSourceFile;
                int iLine = 343;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                SettingsConfig.Format.Value = "prophotorgb";
            }
            else
            {
                var choice = (ChoiceFormat)m_corecontrolcomboboxFormat.SelectedItem;
                SettingsConfig.Format.Value = choice.Lexicon;
                String szLine;
                szLine = "Format changed: " + choice.Lexicon;
                string szFile = c_szSourceFile;
                int iLine = 351;
                Oslib.LogDebug(ref szLine, ref szFile, ref iLine);
            }
            ValidateControls(false);
        }

        private void Resolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Initializing)
            {
                return;
            }
            // As with images per side, an empty selection stores -1.
            if ((m_corecontrolcomboboxResolution.SelectedIndex < 0) || (m_corecontrolcomboboxResolution.SelectedItem == null))
            {
                string szLine;
                szLine = "nothing selected";
                string szFile = c_szSourceFile;
                int iLine = 375;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                SettingsConfig.Resolution.Value = -1;
            }
            else
            {
                var choice = (ChoiceResolution)m_corecontrolcomboboxResolution.SelectedItem;
                SettingsConfig.Resolution.Value = choice.Resolution;
                String szLine;
                szLine = "Resolution changed: " + choice.Resolution;
                string szFile = c_szSourceFile;
                int iLine = 383;
                Oslib.LogDebug(ref szLine, ref szFile, ref iLine);
            }
            ValidateControls(false);
        }

        private void Package_Clicked(object sender, System.EventArgs e)
        {
            string szLine;
            szLine = "show package dialog";
            string szFile = c_szSourceFile;
            int iLine = 397;
            Oslib.LogDebug(ref szLine, ref szFile, ref iLine);
            // The package dialog is modal, so CheckPackage runs only after it closes and picks up
            // any install or update made there.
            new FormPackage().ShowDialog(this);
            CheckPackage();
        }

        /// <summary>
        /// A non-empty drvlet type from the configuration hides the status label entirely;
        /// otherwise the label shows an installed or not-installed message, formatted with the
        /// device serial number.
        /// </summary>
        private void CheckPackage()
        {
            drvletcore.Oslib.CfgDrvlet cfgdrvlet = drvletcore.Oslib.CfgDrvlet.CfgDrvletType;
            string szPackage = drvletcore.Oslib.CfgGetDrvlet(ref cfgdrvlet);
            if (!string.IsNullOrEmpty(szPackage))
            {
                m_corecontrollabelPackageStatus.Visible = false;
                return;
            }

            m_corecontrollabelPackageStatus.Visible = true;

            // Only the not-installed case is logged as an error.
            if (!Drvlet.HaveSerialNumberPackage)
            {
                string szLine;
                szLine = "No package for: " + SettingsDriverext.SerialNumber.Value;
                string szFile = c_szSourceFile;
                int iLine = 424;
                Oslib.LogError(ref szLine, ref szFile, ref iLine);
                m_corecontrollabelPackageStatus.Text = string.Format(drvlet.Resources.Strings.PackageFormStatusNotInstalled, SettingsDriverext.SerialNumber.Value);
            }
            else
            {
                m_corecontrollabelPackageStatus.Text = string.Format(drvlet.Resources.Strings.PackageFormStatusInstalled, SettingsDriverext.SerialNumber.Value);
            }

        }
        /// <summary>
        /// Text and ImagesPerSide must keep these exact names, because the combo box binds to them
        /// by the strings "Text" and "ImagesPerSide"; the same holds for Lexicon and Resolution in
        /// the classes below.
        /// </summary>
        private class ChoiceImagesPerSide
        {
            public ChoiceImagesPerSide(string a_szText, SettingsConfig.ImagesPerSideType a_imagespersidetype)
            {
                Text = a_szText;
                ImagesPerSide = a_imagespersidetype;
            }
            public string Text { get; set; }
            public SettingsConfig.ImagesPerSideType ImagesPerSide { get; set; }
        }
        private class ChoiceFormat
        {
            /// <summary>
            /// Text is the localized label shown in the combo box; Lexicon is the value saved to
            /// SettingsConfig.Format.
            /// </summary>
            public ChoiceFormat(string a_szText, string a_szLexicon)
            {
                Text = a_szText;
                Lexicon = a_szLexicon;
            }
            public string Text { get; set; }
            public string Lexicon { get; set; }
        }
        private class ChoiceResolution
        {
            /// <summary>
            /// Resolution is compared with SettingsConfig.Resolution.Value in LoadControls and
            /// stored in it when selected.
            /// </summary>
            public ChoiceResolution(string a_szText, int a_iResolution)
            {
                Text = a_szText;
                Resolution = a_iResolution;
            }
            public string Text { get; set; }
            public int Resolution { get; set; }
        }
    }
}

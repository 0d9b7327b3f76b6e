/*
 * Hosts a profile picker, a button that opens the driver's own UI, and a toggle for whether
 * application setting changes are used when scanning. Initialize must run first: it stores the
 * driver and the shared SettingTypeBool, decides from the UI mode and that setting whether a
 * Profiles object is built over the combobox, and loads localized texts. LoadControls, Cancel and
 * Sync then either forward to that Profiles object or, in app-settings mode, work with one fixed,
 * disabled combobox entry. The toggle writes straight into the shared SettingTypeBool, and Cancel
 * reverts it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    public partial class CoreControlProfiles : UserControl
    {
        /// <summary>
        /// Null until Initialize runs; Profiles_Click checks it before calling the driver.
        /// </summary>
        Driverext m_driverext;
        Profiles m_profiles;
        /// <summary>
        /// True only when the mode is ScanService, Oem or DriverSetup and the setting is true;
        /// while true, Initialize builds no Profiles and the combobox only displays.
        /// </summary>
        Boolean m_blUseAppSettings;
        SettingTypeBool m_settingtypeboolProfileAppChanges;

        /// <summary>
        /// Base properties are set after InitializeComponent, so these values win over the
        /// designer's.
        /// </summary>
        public CoreControlProfiles()
        {
            InitializeComponent();
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            AutoValidate = AutoValidate.EnablePreventFocusChange;
            BorderStyle = BorderStyle.None;
            Cursor = Cursors.Default;
            Padding = new Padding(0);
            UseWaitCursor = false;
            UpdateColors();
            BackgroundImage = null;
            BackgroundImageLayout = ImageLayout.Tile;
        }


        /// <summary>
        /// Example: Oem with the setting true hides the button and toggle and skips Profiles, while
        /// DriverSetup with it false builds Profiles and keeps both visible. In any other mode the
        /// setting is never read, and Profiles is always built.
        /// </summary>
        public void Initialize(Driverext a_driverext, Core.UiModes a_uimode, SettingTypeString a_settingtypestringProfileId, SettingTypeBool a_settingtypeboolProfileAppChanges, Profiles.DelegateProfileChanged a_delegateprofilechanged = null)
        {
            m_driverext = a_driverext;
            m_settingtypeboolProfileAppChanges = a_settingtypeboolProfileAppChanges;

            Boolean blHideScannerSettings = false;

            // Reset first so a repeated Initialize call does not keep the previous mode's choice.
            m_blUseAppSettings = false;
            switch (a_uimode)
            {
                case Core.UiModes.ScanService:
                case Core.UiModes.Oem:
                    blHideScannerSettings = true;
                    if (m_settingtypeboolProfileAppChanges.Value == true)
                    {
                        m_blUseAppSettings = true;
                    }
                    break;

                case Core.UiModes.DriverSetup:
                    if (m_settingtypeboolProfileAppChanges.Value == true)
                    {
                        m_blUseAppSettings = true;
                    }
                    break;

                default:
                    break;
            }

            // Only here is the combobox handed to a Profiles object; otherwise LoadControls fills
            // it directly.
            if (m_blUseAppSettings == false)
            {
                m_profiles = new Profiles(m_driverext, a_settingtypestringProfileId, m_corecontrolcomboboxProfiles, a_delegateprofilechanged);
            }

            // These resource strings replace the designer's placeholder texts.
            m_corecontrollabelsectionProfiles.Text = FormResources.String("ProfilesLabel");
            m_corecontrolbuttonProfiles.Text = FormResources.String("ProfilesButton");
            m_corecontroltoggleAppSettings.TextChecked = FormResources.String("ProfileAppChangesChecked");
            m_corecontroltoggleAppSettings.TextUnChecked = FormResources.String("ProfileAppChangesUnchecked");

            if (blHideScannerSettings == true)
            {
                // some profile settings cannot be managed here
                //
                m_corecontrolbuttonProfiles.Visible = false;
                m_corecontroltoggleAppSettings.Visible = false;
            }
        }

        /// <summary>
        /// Reloads the displayed state; it can run repeatedly after Initialize.
        /// </summary>
        public void LoadControls()
        {
            if (m_blUseAppSettings == false)
            {
                // ok to reload
                //
                m_profiles?.Load();
            }
            else
            {
                // Cleared first so repeated loads do not pile up entries; exactly one entry
                // follows, so index 0 is always valid.
                m_corecontrolcomboboxProfiles.Items.Clear();
                Profiles.Profile profile = Profiles.GetCurrentProfile(m_driverext);
                // An unchanged current profile shows its own name, while a missing or changed one
                // shows the generic app-settings text.
                if (profile != null && profile.IsChanged == false)
                {
                    m_corecontrolcomboboxProfiles.Items.Add(profile.Text);
                }
                else
                {
                    m_corecontrolcomboboxProfiles.Items.Add(FormResources.String("ProfileUsingAppSettings"));
                }
                m_corecontrolcomboboxProfiles.SelectedIndex = 0;
                m_corecontrolcomboboxProfiles.Enabled = false;
            }

            // The toggle mirrors the stored value; the check covers a call made before Initialize
            // has set the field.
            if (m_settingtypeboolProfileAppChanges != null)
            {
                m_corecontroltoggleAppSettings.Checked = m_settingtypeboolProfileAppChanges.Value;
            }
        }

        /// <summary>
        /// The setting is reverted in both modes because the toggle's click writes through to it
        /// immediately.
        /// </summary>
        public void Cancel()
        {
            if (m_blUseAppSettings == false)
            {
                m_profiles?.Cancel();
            }
            m_settingtypeboolProfileAppChanges?.Revert();
        }

        /// <summary>
        /// Only the profile path has pending work; the toggle's value is already in the setting.
        /// </summary>
        public void Sync(Boolean a_blOkButton)
        {
            if (m_blUseAppSettings == false)
            {
                m_profiles?.Sync(a_blOkButton);
            }
        }

        /// <summary>
        /// This and the following overrides keep the same behavior but hide each property from the
        /// designer's grid and serialization, leaving the constructor's values in force.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public AutoScaleMode AutoScaleMode { get => base.AutoScaleMode; set => base.AutoScaleMode = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Boolean AutoScroll { get => base.AutoScroll; set => base.AutoScroll = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Boolean AutoSize { get => base.AutoSize; set => base.AutoSize = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public AutoSizeMode AutoSizeMode { get => base.AutoSizeMode; set => base.AutoSizeMode = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public AutoValidate AutoValidate { get => base.AutoValidate; set => base.AutoValidate = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Color BackColor { get => base.BackColor; set => base.BackColor = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Image BackgroundImage { get => base.BackgroundImage; set => base.BackgroundImage = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public ImageLayout BackgroundImageLayout { get => base.BackgroundImageLayout; set => base.BackgroundImageLayout = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public BorderStyle BorderStyle { get => base.BorderStyle; set => base.BorderStyle = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Cursor Cursor { get => base.Cursor; set => base.Cursor = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Font Font { get => base.Font; set => base.Font = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Color ForeColor { get => base.ForeColor; set => base.ForeColor = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Padding Padding { get => base.Padding; set => base.Padding = value; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Boolean UseWaitCursor { get => base.UseWaitCursor; set => base.UseWaitCursor = value; }


        /// <summary>
        /// Asks the driver to show its own settings UI; the reply is a status string checked with
        /// Oslib.XmlIsStatusSuccess. Failures are only logged, and szFunctionName is reused as the
        /// log message.
        /// </summary>
        private void Profiles_Click(object sender, EventArgs e)
        {
            String sz;
            String szFunctionName = "show driver UI";

            Oslib.LogDebug(szFunctionName);

            if (m_driverext == null)
            {
                szFunctionName = "no driver to talk to";
                Oslib.LogError(szFunctionName);
                return;
            }

            sz = m_driverext.DriverUiShow();
            if (Oslib.XmlIsStatusSuccess(sz) == false)
            {
                szFunctionName = "unable to show driver ui";
                Oslib.LogError(szFunctionName);
                return;
            }
        }

        /// <summary>
        /// Writes the toggle's new state straight into the setting, so Cancel must revert it rather
        /// than discard a pending copy.
        /// </summary>
        private void ProfilesAppSettings_Click(object sender, EventArgs e)
        {
            if (m_settingtypeboolProfileAppChanges != null)
            {
                m_settingtypeboolProfileAppChanges.Value = m_corecontroltoggleAppSettings.Checked;
            }
        }


        /// <summary>
        /// Wrapped in SuspendLayout and ResumeLayout(true) so the color change triggers a single
        /// layout pass.
        /// </summary>
        void
        UpdateColors()
        {
            this.SuspendLayout();
            this.BackColor = Color.Transparent;
            this.ResumeLayout(true);
        }
    }
}

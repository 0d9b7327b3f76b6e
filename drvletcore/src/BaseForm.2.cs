/*
 * Provides the shared settings dialog behaviour for a form hosted either by an App or by a
 * Driverext, chosen by which constructor runs; the constructor records the host, ui mode, parent
 * window handle and read-only state. The protected InitializeStart, Initialize(icon) and
 * InitializeEnd steps set Initializing, find named buttons, the settings toggle and the profiles
 * control, wire events, label buttons by ui mode, then disable controls when read-only and clear
 * Initializing. At run time Load fills and validates controls, and the first real showing centres
 * and parents the window. OK, Cancel or the window's close button save or revert the settings and
 * either close the form or push a "uibutton" event to the host. m_blButtonSent and
 * ProgrammaticUiend let FormClosing tell a close that already reported a button from one that must
 * still run the cancel path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    public class BaseForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the button last reported, "cancel", "ok" or "scan"; it is reset to "cancel" on
        /// every Load and is the value sent with the "uibutton" event.
        /// </summary>
        public string UiButton { get; private set; } = "cancel";
        /// <summary>
        /// Stays true from construction until InitializeEnd; while it is true, ShowSettings_Click
        /// returns without touching the setting.
        /// </summary>
        public bool Initializing { get; set; } = true;

        /// <summary>
        /// True when built from an App, false when built from a Driverext; OK and cancel handling
        /// use it to pick which host they talk to.
        /// </summary>
        private bool m_blApp;
        /// <summary>
        /// Starts true, but the private Initialize resets it to false unless config mode is on and
        /// the scanner is read-only, so only the designer constructor leaves the true default. When
        /// it is true, InitializeEnd disables everything but Cancel and ValidateControls keeps OK
        /// disabled.
        /// </summary>
        private bool m_blReadOnly = true;
        /// <summary>
        /// Only one of m_app and m_driverext is set, depending on the constructor used.
        /// </summary>
        private readonly App m_app;
        private readonly Driverext m_driverext;
        private readonly ISettings m_isettings;
        /// <summary>
        /// Makes the placement in Ui_VisibleChanged run only on the first visible, non-transparent
        /// showing.
        /// </summary>
        private bool m_blCentered = false;
        /// <summary>
        /// Holds the result of the FormCenter placement call, which is handed back to
        /// FormCenter.Closing.
        /// </summary>
        private bool m_blParentSet = false;
        private IntPtr m_intptrApp = IntPtr.Zero;
        /// <summary>
        /// Null for App-hosted forms; it is passed through to FormCenter.AsDriverextUi.
        /// </summary>
        private bool? m_blMakeParent;
        /// <summary>
        /// Set once OK or the cancel path has reported a button, so Ui_FormClosing lets the close
        /// through without running the cancel path again.
        /// </summary>
        private bool m_blButtonSent = false;
        private CoreControlButton m_corecontrolbuttonOk;
        private CoreControlButton m_corecontrolbuttonCancel;
        private CoreControlButton m_corecontrolbuttonDriverUi;
        private FormSettingToggle m_formsettingtoggle;
        private CoreControlProfiles m_corecontrolprofiles;

        /// <summary>
        /// Takes the ui mode and window handle from static App members, and leaves the make-parent
        /// flag null.
        /// </summary>
        public BaseForm(App a_app, ISettings a_settings)
        {
            m_app = a_app;
            m_isettings = a_settings;
            Initialize(true, App.UiMode, App.IntptrApp, null);
        }

        /// <summary>
        /// Takes the ui mode, window handle and make-parent flag from static Driverext members.
        /// </summary>
        public BaseForm(Driverext a_driverext, ISettings a_settings)
        {
            m_driverext = a_driverext;
            m_isettings = a_settings;
            Initialize(false, Driverext.UiMode, Driverext.IntptrApp, Driverext.MakeParent);
        }

        /// <summary>
        /// Only creates the settings object, leaving both hosts null, UiMode at its default and
        /// m_blReadOnly true; with error set to true, calling it from code fails to compile.
        /// </summary>
        [Obsolete("Designer only", true)]
        public BaseForm() // Dummy constructor required for designer only.
        {
            m_isettings = new Settings();
        }

        /// <summary>
        /// Runs the overridable DriverUi_Closed hook, then syncs the profiles control with whether
        /// OK was used; the sync is skipped when no profiles control was wired.
        /// </summary>
        public void DriverUiClosed(bool a_blOkButton)
        {
            string szMsg = "driver asked to close us";
            Oslib.LogDebug(in szMsg);

            DriverUi_Closed(a_blOkButton);

            m_corecontrolprofiles?.Sync(a_blOkButton);
        }

        protected void InitializeStart()
        {
            Initializing = true;
        }

        /// <summary>
        /// Each control is looked up by name anywhere in the control tree, and a missing one stays
        /// null behind a null guard at every later use, so derived forms may leave out buttons, the
        /// toggle or profiles. Call it once per form, since each call adds the handlers again.
        /// </summary>
        protected void Initialize(Icon a_iconApp)
        {
            m_corecontrolbuttonOk = FindButton("m_corecontrolbuttonOk");
            m_corecontrolbuttonCancel = FindButton("m_corecontrolbuttonCancel");
            m_corecontrolbuttonDriverUi = FindButton("m_corecontrolbuttonDriverUi");

            // Pairs the control "m_corecontroltoggleShowSettings" with the bool setting
            // "showsettings"; the result is null if either is missing or of the wrong type.
            m_formsettingtoggle = FormSettingToggle.Find(this, m_isettings, "showsettings", "m_corecontroltoggleShowSettings");
            if (m_formsettingtoggle != null)
            {
                m_formsettingtoggle.Control.TextChecked = FormResources.String("ShowSettingsChecked");
                m_formsettingtoggle.Control.TextUnChecked = FormResources.String("ShowSettingsUnchecked");
                m_formsettingtoggle.Control.Click += ShowSettings_Click;
            }

            // A profiles control is only wired when there is a Driverext, so App-hosted forms
            // never get one.
            InitalizeProfiles();

            if (m_corecontrolbuttonOk != null)
            {
                m_corecontrolbuttonOk.Click += ButtonClick_Ok;
            }

            if (m_corecontrolbuttonCancel != null)
            {
                m_corecontrolbuttonCancel.Click += ButtonClick_Cancel;
            }

            if (m_corecontrolbuttonDriverUi != null)
            {
                m_corecontrolbuttonDriverUi.Click += ButtonClick_DriverUi;
            }

            this.FormClosing += Ui_FormClosing;
            this.Load += Ui_Load;
            this.Shown += Ui_Shown;
            this.VisibleChanged += Ui_VisibleChanged;

            // The icon is applied only when ShowIcon is already enabled on the form.
            if (this.ShowIcon)
            {
                this.Icon = a_iconApp;
            }

            // App and DriverScan label OK as the scan button and hide the settings toggle. Plugin
            // and DriverSetup remove minimise and maximise. Any other mode is logged and falls
            // back to the OK label.
            switch (this.UiMode)
            {
                case Core.UiModes.App:
                case Core.UiModes.DriverScan:
                    if (m_corecontrolbuttonOk != null)
                    {
                        m_corecontrolbuttonOk.Text = FormResources.String("ButtonScan");
                    }

                    if (m_formsettingtoggle != null)
                    {
                        m_formsettingtoggle.Control.Visible = false;
                    }
                    break;

                case Core.UiModes.Plugin:
                case Core.UiModes.DriverSetup:
                    this.MinimizeBox = false;
                    this.MaximizeBox = false;

                    if (m_corecontrolbuttonOk != null)
                    {
                        m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
                    }
                    break;

                default:
                    {
                        string szMsg = $"unsupported ui mode: {this.UiMode}";
                        Oslib.LogError(szMsg);

                        if (m_corecontrolbuttonOk != null)
                        {
                            m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
                        }
                    }
                    break;
            }

            if (m_corecontrolbuttonCancel != null)
            {
                m_corecontrolbuttonCancel.Text = FormResources.String("ButtonCancel");
            }

            if (m_corecontrolbuttonDriverUi != null)
            {
                m_corecontrolbuttonDriverUi.Text = FormResources.String("ButtonDriverUi");
            }
        }

        /// <summary>
        /// When read-only, every child control except Cancel is disabled, so the user can still
        /// leave the dialog.
        /// </summary>
        protected void InitializeEnd()
        {
            FormCore.CheckRtl(this);

            if (m_blReadOnly)
            {
                List <Control> controls_ignore = new List<Control>();

                if (m_corecontrolbuttonCancel != null)
                {
                    controls_ignore.Add(m_corecontrolbuttonCancel);
                }

                FormUtils.DisableChildren(this, controls_ignore);
            }

            // Cleared last so that toggle clicks count only after setup is complete.
            Initializing = false;
        }

        protected void PutIntoView()
        {
            FormCenter.PutIntoView(this);
        }

        /// <summary>
        /// Hook called from Ui_Load after the profiles control loads and before the first
        /// validation.
        /// </summary>
        protected virtual void LoadControls()
        {
        }

        /// <summary>
        /// Hook run on Shown; returning false shows a scan-settings error and closes the form.
        /// </summary>
        protected virtual bool FormShown()
        {
            return true;
        }

        /// <summary>
        /// Hook run first in CloseUiCancel, before the profiles are cancelled and the settings
        /// reverted.
        /// </summary>
        protected virtual void ButtonClicked_Cancel()
        {
        }

        /// <summary>
        /// Hook run after validation passes and before the settings are saved.
        /// </summary>
        protected virtual void ButtonClicked_Ok()
        {
        }

        protected virtual void DriverUi_Closed(bool a_blOkButton)
        {
            string szMsg = "driver asked to close us";
            Oslib.LogDebug(in szMsg);
        }

        /// <summary>
        /// Asks the settings to validate themselves and shows the error only when a_blWantErrors is
        /// set and validation fails. OK is enabled only when the settings are valid and the form is
        /// not read-only; for example, valid settings on a read-only form return true but leave OK
        /// disabled.
        /// </summary>
        protected bool ValidateControls(bool a_blWantErrors = false)
        {
            bool blIsValid = m_isettings.Validate(false, a_blWantErrors, out string szErr);
            if (!blIsValid && a_blWantErrors)
            {
                MessageBox.ShowErrorUi(szErr);
            }

            if (m_corecontrolbuttonOk != null)
            {
                m_corecontrolbuttonOk.Enabled = blIsValid && !m_blReadOnly;
            }
            return blIsValid;
        }

        /// <summary>
        /// When true, Ui_FormClosing lets the close through without running the cancel path.
        /// </summary>
        public bool ProgrammaticUiend { get; set; }

        public Core.UiModes UiMode { get; private set; }

        /// <summary>
        /// The scanner's read-only state is consulted only when the isconfigmode value equals
        /// "true"; otherwise the form is editable.
        /// </summary>
        void Initialize(bool a_blApp, Core.UiModes a_uimode, IntPtr a_intptr, bool? a_blMakeParent)
        {
            m_blApp = a_blApp;
            this.UiMode = a_uimode;
            m_intptrApp = a_intptr;
            m_blMakeParent = a_blMakeParent;

            m_blReadOnly = false;
            if (Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
            {
                m_blReadOnly = FormUtils.IsScannerReadOnly();
            }

            Initializing = true;
        }

        /// <summary>
        /// Needs exactly one CoreControlProfiles named "m_corecontrolprofiles", a driver, a string
        /// "profileid" setting and a bool "profileappchanges" setting. If any of these is missing,
        /// it logs and leaves m_corecontrolprofiles null, so every later profile call is skipped.
        /// </summary>
        void InitalizeProfiles()
        {
            Control[] controls = this.Controls.Find("m_corecontrolprofiles", true);
            if ((controls == null) || (controls.Length != 1) || !(controls[0] is CoreControlProfiles corecontrolprofiles))
            {
                string szMsg = $"no profile control to process (ok if no profiles needed)";
                Oslib.LogDebug(in szMsg);

                return;
            }

            if (m_driverext == null)
            {
                string szMsg = $"no driver to talk to";
                Oslib.LogError(in szMsg);

                return;
            }

            ISettingType settingtype_profileid = m_isettings.Find("profileid");
            if ((settingtype_profileid == null) || !(settingtype_profileid is SettingTypeString settingtypestring_profileid))
            {
                string szMsg = $"no profile setting found";
                Oslib.LogError(in szMsg);

                return;
            }

            ISettingType settingtype_profileappchanges = m_isettings.Find("profileappchanges");
            if ((settingtype_profileappchanges == null) || !(settingtype_profileappchanges is SettingTypeBool settingtypebool_profileappchanges))
            {
                string szMsg = $"no profile app changes setting found";
                Oslib.LogError(in szMsg);

                return;
            }

            // Assigned only after every check passes; ProfileChanged is handed over so that a
            // profile change revalidates the form.
            m_corecontrolprofiles = corecontrolprofiles;
            m_corecontrolprofiles.Initialize(m_driverext, UiMode, settingtypestring_profileid, settingtypebool_profileappchanges, ProfileChanged);
        }

        /// <summary>
        /// Resets UiButton, copies the setting into the toggle, loads the profile controls and then
        /// the derived controls, and finally validates with errors shown.
        /// </summary>
        void Ui_Load(object sender, EventArgs e)
        {
            string szMsg = "ui being shown";
            Oslib.LogDebug(in szMsg);

            UiButton = "cancel";

            if (m_formsettingtoggle != null)
            {
                m_formsettingtoggle.Control.Checked = m_formsettingtoggle.Setting.Value;
            }

            m_corecontrolprofiles?.LoadControls();

            LoadControls();
            ValidateControls(true);
        }

        /// <summary>
        /// DriverScan forms are brought on top; the other known modes need nothing more.
        /// </summary>
        void Ui_Shown(object sender, EventArgs e)
        {
            if (!FormShown())
            {
                MessageBox.ShowErrorUi(FormResources.String("ErrorScanSettings"));
                Close();
                return;
            }

            switch (this.UiMode)
            {
                case Core.UiModes.App:
                case Core.UiModes.Plugin:
                case Core.UiModes.DriverSetup:
                    break;

                case Core.UiModes.DriverScan:
                    FormCenter.PutOnTop(this);
                    break;

                default:
                    {
                        string szMsg = $"unsupported ui mode: {this.UiMode}";
                        Oslib.LogError(in szMsg);
                    }
                    break;
            }
        }

        /// <summary>
        /// Skipped while the form is hidden or fully transparent (Opacity 0) and after the first
        /// placement. The placement call is chosen by ui mode, and its result is kept for Closing.
        /// </summary>
        void Ui_VisibleChanged(object sender, EventArgs e)
        {
            if (!Visible || Opacity == 0 || m_blCentered)
            {
                return;
            }

            m_blCentered = true;
            switch (UiMode)
            {
                case Core.UiModes.App:
                    m_blParentSet = FormCenter.AsAppUi(this);
                    break;

                case Core.UiModes.DriverScan:
                case Core.UiModes.DriverSetup:
                    m_blParentSet = FormCenter.AsDriverextUi(this, m_intptrApp, m_blMakeParent);
                    break;

                case Core.UiModes.Plugin:
                    m_blParentSet = FormCenter.AsPlugin(this, m_intptrApp);
                    break;

                default:
                    m_blParentSet = FormCenter.OnDesktop(this);
                    break;
            }
        }

        /// <summary>
        /// A close with CloseReason.None is cancelled outright. A close after a reported button or
        /// a programmatic end only releases the placement. Any other close is treated as the 'X'
        /// button and runs the cancel path, and the form stays open when that path pushed Cancel to
        /// the host.
        /// </summary>
        void Ui_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.None)
            {
                string szMsg = "ui close: not given a reason, so skip it";
                Oslib.LogDebug(in szMsg);

                e.Cancel = true;
                return;
            }

            if (m_blButtonSent || ProgrammaticUiend)
            {
                {
                    string szMsg = "ui close: button already sent to app/driver";
                    Oslib.LogDebug(in szMsg);
                }

                FormCenter.Closing(this, m_blParentSet);

                return;
            }

            {
                string szMsg = "ui close: 'X' was clicked";
                Oslib.LogDebug(in szMsg);
            }

            e.Cancel = CloseUiCancel();
            if (!e.Cancel)
            {
                FormCenter.Closing(this, m_blParentSet);
            }
        }

        /// <summary>
        /// Stops with errors shown if validation fails. Otherwise it runs the hook, saves the
        /// settings, pushes their XML to the configuration and sets UiButton. An App-hosted form
        /// closes with OK when there is no app or the mode is App, and otherwise pushes the event.
        /// A Driverext-hosted form closes when there is no driver, ends the scan in DriverScan
        /// mode, and otherwise pushes the event.
        /// </summary>
        void ButtonClick_Ok(object sender, EventArgs e)
        {
            {
                string szMsg = "OK pressed";
                Oslib.LogDebug(in szMsg);
            }

            if (!ValidateControls(true))
            {
                return;
            }

            ButtonClicked_Ok();

            m_isettings.Save();

            {
                string szSettingXml = m_isettings.GetXml();
                Oslib.CfgUpdateCfgmgrdataSettings(szSettingXml, Oslib.DrvletType.none);
            }

            // For example, DriverScan mode overwrites "ok" with "scan".
            UiButton = "ok";
            if (UiMode == Core.UiModes.DriverScan)
            {
                UiButton = "scan";
            }
            // Set before any Close so that Ui_FormClosing skips the cancel path.
            m_blButtonSent = true;
            if (m_blApp)
            {
                if ((m_app == null) || (this.UiMode == Core.UiModes.App))
                {
                    {
                        string szMsg = "no app, or is not a plugin, so just close";
                        Oslib.LogDebug(in szMsg);
                    }

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    {
                        string szMsg = "send OK to app";
                        Oslib.LogDebug(in szMsg);
                    }

                    m_app.DrvletEventListPush("uibutton", UiButton);
                }
            }
            else
            {
                if (m_driverext == null)
                {
                    {
                        string szMsg = "no driver so just close";
                        Oslib.LogDebug(in szMsg);
                    }

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else if (UiMode == Core.UiModes.DriverScan)
                {
                    m_driverext.UiEndScan(this);
                }
                else
                {
                    {
                        string szMsg = "send OK to driver";
                        Oslib.LogDebug(in szMsg);
                    }

                    m_driverext.DrvletEventListPush("uibutton", UiButton);
                }
            }
        }

        /// <summary>
        /// Closes with DialogResult.Cancel only when CloseUiCancel returns false; when it returns
        /// true, Cancel was pushed to the host and the form stays open.
        /// </summary>
        void ButtonClick_Cancel(object sender, EventArgs e)
        {
            {
                string szMsg = "Cancel pressed";
                Oslib.LogDebug(in szMsg);
            }

            if (!CloseUiCancel())
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Does nothing without a driver; it revalidates only after the driver UI reports a success
        /// status, and a failure just logs.
        /// </summary>
        void ButtonClick_DriverUi(object sender, EventArgs e)
        {
            {
                string szMsg = "show driver UI";
                Oslib.LogDebug(in szMsg);
            }

            if (m_driverext == null)
            {
                return;
            }

            string szXml = m_driverext.DriverUiShow();
            if (!Oslib.XmlIsStatusSuccess(szXml))
            {
                {
                    string szMsg = "unable to show driver ui";
                    Oslib.LogError(in szMsg);
                }

                return;
            }

            ValidateControls();
        }

        /// <summary>
        /// Always runs the hook, cancels the profiles, reverts the settings and marks the button as
        /// sent before checking the host. Returns true only when Cancel was pushed to the host.
        /// Returns false, meaning the caller should close, when there is no host, when an
        /// App-hosted form is not a Plugin, or when the host reports a buttonless UI end.
        /// </summary>
        bool CloseUiCancel()
        {
            ButtonClicked_Cancel();

            m_corecontrolprofiles?.Cancel();

            m_isettings.Revert();
            UiButton = "cancel";
            m_blButtonSent = true;

            bool blClosedByControl;
            if (m_blApp)
            {
                if (m_app == null)
                {
                    {
                        string szMsg = "no app, so just close";
                        Oslib.LogDebug(in szMsg);
                    }

                    return false;
                }
                if (this.UiMode != Core.UiModes.Plugin)
                {
                    {
                        string szMsg = "is not a plugin, so just close";
                        Oslib.LogDebug(in szMsg);
                    }

                    return false;
                }
                blClosedByControl = m_app.IsButtonlessUiend();
            }
            else
            {
                if (m_driverext == null)
                {
                    {
                        string szMsg = "no driver so just close";
                        Oslib.LogDebug(in szMsg);
                    }

                    return false;
                }
                blClosedByControl = m_driverext.IsButtonlessUiend();
            }

            // When the host ended the UI itself, no Cancel event is sent.
            if (blClosedByControl)
            {
                {
                    string szMsg = "cfg mgr closed us";
                    Oslib.LogDebug(in szMsg);
                }

                return false;
            }

            {
                string szMsg = "send Cancel to app/driver";
                Oslib.LogDebug(in szMsg);
            }

            if (m_blApp)
            {
                m_app?.DrvletEventListPush("uibutton", UiButton);
            }
            else
            {
                m_driverext?.DrvletEventListPush("uibutton", UiButton);
            }

            return true;
        }

        /// <summary>
        /// Ignored while Initializing; otherwise copies the toggle's Checked state into the setting
        /// and revalidates.
        /// </summary>
        void ShowSettings_Click(object sender, EventArgs e)
        {
            if (Initializing)
            {
                return;
            }

            if (m_formsettingtoggle != null)
            {
                m_formsettingtoggle.Setting.Value = m_formsettingtoggle.Control.Checked;

                {
                    string szMsg = $"show settings changed: {m_formsettingtoggle.Setting.Value}";
                    Oslib.LogDebug(in szMsg);
                }
            }

            ValidateControls();
        }

        /// <summary>
        /// Returns null unless exactly one control with this name exists and it is a
        /// CoreControlButton.
        /// </summary>
        CoreControlButton FindButton(string a_szControlName)
        {
            Control[] controls = this.Controls.Find(a_szControlName, true);
            if ((controls == null) || (controls.Length != 1) || !(controls[0] is CoreControlButton button))
            {
                return null;
            }

            return button;
        }

        void ProfileChanged()
        {
            ValidateControls();
        }

        /// <summary>
        /// Pairs a toggle control with the bool setting it edits.
        /// </summary>
        class FormSettingToggle
        {
            public CoreControlToggle Control { get; set; }
            public SettingTypeBool Setting { get; set; }

            public FormSettingToggle(CoreControlToggle a_corecontroltoggle, SettingTypeBool a_settingtypebool)
            {
                this.Control = a_corecontroltoggle;
                this.Setting = a_settingtypebool;
            }

            /// <summary>
            /// The control name defaults to the setting name when it is null or empty; the result
            /// is null unless exactly one toggle matches and the setting is a bool.
            /// </summary>
            public static FormSettingToggle Find(Form a_form, ISettings a_isettings, string a_szSettingName, string a_szControlName = null)
            {
                if (string.IsNullOrEmpty(a_szControlName))
                {
                    a_szControlName = a_szSettingName;
                }

                Control[] controls = a_form.Controls.Find(a_szControlName, true);
                if ((controls == null) || (controls.Length != 1) || !(controls[0] is CoreControlToggle corecontroltoggle))
                {
                    return null;
                }

                ISettingType settingtype = a_isettings.Find(a_szSettingName);
                if ((settingtype == null) || !(settingtype is SettingTypeBool settingtypebool))
                {
                    return null;
                }

                return new FormSettingToggle(corecontroltoggle, settingtypebool);
            }
        }
    }
}

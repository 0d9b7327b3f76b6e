/*
 * Provides a shared Windows Forms base for dialogs that run under either an App host or a
 * Driverext host, chosen by which constructor is used. The constructor records the host, UI mode,
 * parent window handle and read-only state. A derived form then calls the protected Initialize
 * with an icon to find its buttons, show-settings toggle and profile control by name and wire
 * their events, and brackets its own setup with InitializeStart and InitializeEnd. At run time,
 * Load refreshes the controls and validation and the first visible change positions the window.
 * OK, Cancel and the close box either close the form directly or push a "uibutton" event to the
 * host, and m_blButtonSent and ProgrammaticUiend tell the closing handler whether that report has
 * already happened.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using drvletcore.Properties;

namespace drvletcore
{
	public class BaseForm:Form
	{
		/// <summary>
		/// True when built with an App; it decides whether OK and Cancel report to m_app or to
		/// m_driverext. Each host constructor sets only one of the two.
		/// </summary>
		bool m_blApp;
		readonly App m_app = null;
		readonly Driverext m_driverext = null;
		readonly ISettings m_isettings = null;

		/// <summary>
		/// Keeps positioning and parenting to the first visible change only.
		/// </summary>
		bool m_blCentered = false;
		/// <summary>
		/// Result of the FormCenter positioning call; it is handed to FormCenter.Closing when the
		/// form closes.
		/// </summary>
		bool m_blParentSet = false;
		IntPtr m_intptrApp = IntPtr.Zero;
		bool? m_blMakeParent = null;

		/// <summary>
		/// Value reported to the host as "uibutton": "cancel", "ok" or "scan". Ui_Load resets it to
		/// "cancel".
		/// </summary>
		public string UiButton {get; private set;} = "cancel";
		/// <summary>
		/// Set once OK or Cancel has reported to the host, so the later FormClosing skips the
		/// cancel path.
		/// </summary>
		bool m_blButtonSent = false;

		CoreControlButton m_corecontrolbuttonOk = null;
		CoreControlButton m_corecontrolbuttonCancel = null;
		CoreControlButton m_corecontrolbuttonDriverUi = null;
		FormSettingToggle m_formsettingtoggle = null;
		CoreControlProfiles m_corecontrolprofiles = null;

		[System.ComponentModel.DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public bool Initializing {get;set;} = true;
		[System.ComponentModel.DesignerSerializationVisibility (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public bool ProgrammaticUiend {get;set;}
		/// <summary>
		/// The default of true holds only for the designer constructor. Initialize resets it to
		/// false unless config mode is on. When true, InitializeEnd disables everything except
		/// Cancel and ValidateControls keeps OK disabled.
		/// </summary>
		bool m_blReadOnly = true;

		public Core.UiModes UiMode{get;private set;}

		public BaseForm(App a_app,ISettings a_settings)
		{
			m_app = a_app;
			m_isettings = a_settings;
			
			// The App path passes no MakeParent value (null).
			Initialize(true,App.UiMode,App.IntptrApp,null);
		}

		public BaseForm(Driverext a_driverext,ISettings a_settings)
		{
			m_driverext = a_driverext;
			m_isettings = a_settings;

			Initialize(false,Driverext.UiMode,Driverext.IntptrApp,Driverext.MakeParent);
		}

		[System.Obsolete("Designer only",true)]
		public BaseForm()
		{
			m_isettings = new Settings();
		}

		/// <summary>
		/// Shared by both host constructors. Read-only is only queried when the drvlet config
		/// reports "true" for isconfigmode; otherwise the form is editable.
		/// </summary>
		void Initialize(bool a_blApp,Core.UiModes a_uimode,IntPtr a_intptr,bool? a_blMakeParent)
		{
			m_blApp = a_blApp;
			UiMode = a_uimode;
			m_intptrApp = a_intptr;
			m_blMakeParent = a_blMakeParent;

			m_blReadOnly = false;
			if(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.isconfigmode) == "true")
			{
				m_blReadOnly = FormUtils.IsScannerReadOnly(null,true);
			}
			
			Initializing = true;
		}

		/// <summary>
		/// Binds the single control named m_corecontrolprofiles to the driver and to the
		/// "profileid" and "profileappchanges" settings. Any missing piece logs and leaves
		/// m_corecontrolprofiles null, and the null-conditional calls elsewhere then skip profile
		/// handling. Under the App constructor m_driverext is null, so profiles are never bound
		/// there.
		/// </summary>
		void InitalizeProfiles()
		{
			Control[] aprofilecontrol = Controls.Find("m_corecontrolprofiles",true);
			CoreControlProfiles corecontrolprofiles;
			// Controls.Find searches recursively. Zero matches, several matches or a control of
			// another type all count as absent.
			if(aprofilecontrol == null || aprofilecontrol.Length != 1 || (corecontrolprofiles = (aprofilecontrol[0] as CoreControlProfiles)) == null)
			{
				Oslib.LogDebug("no profile control to process (ok if no profiles needed)");
				return;
			}

			if(m_driverext == null)
			{
				Oslib.LogError("no driver to talk to");
				return;
			}

			ISettingType isettingtype;
			SettingTypeString settingtypestringProfileId;
			if((isettingtype = m_isettings.Find("profileid")) == null || (settingtypestringProfileId = (isettingtype as SettingTypeString)) == null)
			{
				Oslib.LogError("no profile setting found");
				return;
			}

			SettingTypeBool settingtypeboolProfileAppChanges;
			if((isettingtype = m_isettings.Find("profileappchanges")) == null || (settingtypeboolProfileAppChanges = (isettingtype as SettingTypeBool)) == null)
			{
				Oslib.LogError("no profile app changes setting found");
				return;
			}

			m_corecontrolprofiles = corecontrolprofiles;
			m_corecontrolprofiles.Initialize(m_driverext,UiMode,settingtypestringProfileId,settingtypeboolProfileAppChanges,new Profiles.DelegateProfileChanged(ProfileChanged));
		}
		
		/// <summary>
		/// Call after the designer controls exist, because every lookup is by control name; a
		/// missing control just skips its wiring. Each call attaches handlers again, so calling
		/// twice would run them twice.
		/// </summary>
		protected void Initialize(System.Drawing.Icon a_iconApp)
		{
			m_corecontrolbuttonOk = FindButton("m_corecontrolbuttonOk");
			m_corecontrolbuttonCancel = FindButton("m_corecontrolbuttonCancel");
			m_corecontrolbuttonDriverUi = FindButton("m_corecontrolbuttonDriverUi");

			m_formsettingtoggle = FormSettingToggle.Find(this,m_isettings,"showsettings","m_corecontroltoggleShowSettings");
			if(m_formsettingtoggle != null)
			{
				m_formsettingtoggle.Control.TextChecked = FormResources.String("ShowSettingsChecked");
				m_formsettingtoggle.Control.TextUnChecked = FormResources.String("ShowSettingsUnchecked");

				m_formsettingtoggle.Control.Click += new EventHandler(ShowSettings_Click);
			}

			InitalizeProfiles();

			if(m_corecontrolbuttonOk != null)
			{
				m_corecontrolbuttonOk.Click += new EventHandler(ButtonClick_Ok);
			}

			if(m_corecontrolbuttonCancel != null)
			{
				m_corecontrolbuttonCancel.Click += new EventHandler(ButtonClick_Cancel);
			}

			if(m_corecontrolbuttonDriverUi != null)
			{
				m_corecontrolbuttonDriverUi.Click += new EventHandler(ButtonClick_DriverUi);
			}

			FormClosing += new FormClosingEventHandler(Ui_FormClosing);
			Load += new EventHandler(Ui_Load);
			Shown += new EventHandler(Ui_Shown);
			VisibleChanged += new EventHandler(Ui_VisibleChanged);

			if(ShowIcon)
			{
				Icon = a_iconApp;
			}

			// For example, DriverScan gives OK the "ButtonScan" text and hides the show-settings
			// toggle. Plugin and DriverSetup drop the minimize and maximize boxes and use
			// "ButtonOk".
			switch(UiMode)
			{
				case Core.UiModes.App:
					if(m_corecontrolbuttonOk != null)
					{
						m_corecontrolbuttonOk.Text = FormResources.String("ButtonScan");
					}
					if(m_formsettingtoggle != null)
					{
						m_formsettingtoggle.Control.Visible = false;
					}
					break;
				case Core.UiModes.Plugin:
					MinimizeBox = false;
					MaximizeBox = false;
					if(m_corecontrolbuttonOk != null)
					{
						m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
					}
					break;
				case Core.UiModes.DriverScan:
					if(m_corecontrolbuttonOk != null)
					{
						m_corecontrolbuttonOk.Text = FormResources.String("ButtonScan");
					}
					if(m_formsettingtoggle != null)
					{
						m_formsettingtoggle.Control.Visible = false;
					}
					break;
				case Core.UiModes.DriverSetup:
					MinimizeBox = false;
					MaximizeBox = false;
					if(m_corecontrolbuttonOk != null)
					{
						m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
					}
					break;
				default:
					Oslib.LogError("unsupported ui mode: " + UiMode);
					if(m_corecontrolbuttonOk != null)
					{
						m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
					}
					break;
			}

			if(m_corecontrolbuttonCancel != null)
			{
				m_corecontrolbuttonCancel.Text = FormResources.String("ButtonCancel");
			}
			
			if(m_corecontrolbuttonDriverUi != null)
			{
				m_corecontrolbuttonDriverUi.Text = FormResources.String("ButtonDriverUi");
			}
		}

		protected void InitializeStart()
		{
			Initializing = true;
		}

		protected void InitializeEnd()
		{
			// Steps run in order: RTL check, then read-only disabling, then clearing Initializing,
			// so toggle clicks are accepted only once setup is complete.
			FormCore.CheckRtl(this);

			if(m_blReadOnly)
			{
				List<Control> acontrol = new List<Control>();
				if(m_corecontrolbuttonCancel != null)
				{
					acontrol.Add(m_corecontrolbuttonCancel);
				}
				// Cancel stays enabled so a read-only form can still be dismissed.
				FormUtils.DisableChildren(this,acontrol);
			}

			Initializing = false;
		}

		protected void PutIntoView()
		{
			FormCenter.PutIntoView(this);
		}

		protected virtual void LoadControls()
		{
		}

		protected virtual bool FormShown()
		{
			return true; // keep going
		}

		protected virtual void ButtonClicked_Cancel()
		{
		}

		protected virtual void ButtonClicked_Ok()
		{
		}

		protected virtual void DriverUi_Closed(bool a_blOkButton) // 'X' button of UI also triggers this
		{
			Oslib.LogDebug("driver asked to close us");
		}

		/// <summary>
		/// Lets the driver end the UI. The derived hook runs first, then profiles sync using
		/// whether OK ended it.
		/// </summary>
		public void DriverUiClosed(bool a_blOkButton)
		{
			Oslib.LogDebug( "driver asked to close us" );
			DriverUi_Closed( a_blOkButton );
			m_corecontrolprofiles?.Sync( a_blOkButton );
		}

		/// <summary>
		/// Asks the settings collection to validate. With a_blWantErrors, the returned error text
		/// is shown in an error box. OK is enabled only when the settings are valid and the form is
		/// not read-only. It is called after load, toggle changes, profile changes and a successful
		/// driver UI, so OK tracks the current state.
		/// </summary>
		protected bool ValidateControls(bool a_blWantErrors=false)
		{
			string szError;
			bool blValid = m_isettings.Validate(false,a_blWantErrors,out szError);

			if(!blValid && a_blWantErrors)
			{
				MessageBox.ShowErrorUi(szError,MessageBox.ExitButton.None);
			}

			if(m_corecontrolbuttonOk != null)
			{
				m_corecontrolbuttonOk.Enabled = blValid && !m_blReadOnly;
			}

			return blValid;
		}

		void Ui_Load(object sender,EventArgs e)
		{
			Oslib.LogDebug("ui being shown");

			// Reset on every load so a form shown again does not report the previous button.
			UiButton = "cancel";

			if(m_formsettingtoggle != null) // set visibility of controls inside UI, not about new setting controls appearing
			{
				m_formsettingtoggle.Control.Checked = m_formsettingtoggle.Setting.Value;
			}

			m_corecontrolprofiles?.LoadControls();

			LoadControls();

			ValidateControls(true);
		}

		void Ui_Shown(object sender,EventArgs e)
		{
			// A derived FormShown returning false makes the form show the ErrorScanSettings
			// message and close itself.
			if(!FormShown())
			{
				MessageBox.ShowErrorUi(FormResources.String("ErrorScanSettings"),MessageBox.ExitButton.None);
				Close();
				return;
			}

			switch(UiMode)
			{
				case Core.UiModes.DriverScan:
					FormCenter.PutOnTop(this);
					break;
				case Core.UiModes.App:
				case Core.UiModes.Plugin:
				case Core.UiModes.DriverSetup:
					break;
				default:
					Oslib.LogError("unsupported ui mode: " + UiMode);
					break;
			}
		}

		void Ui_VisibleChanged(object sender,EventArgs e)
		{
			// Skips hides, fully transparent forms (Opacity 0) and every change after the first
			// one that positioned the form.
			if(!Visible || Opacity == 0 || m_blCentered == true)
			{
				return;
			}
			m_blCentered = true;

			switch(UiMode)
			{
				case Core.UiModes.App:
					m_blParentSet = FormCenter.AsAppUi(this);
					break;
				case Core.UiModes.Plugin:
					m_blParentSet = FormCenter.AsPlugin(this,m_intptrApp);
					break;
				case Core.UiModes.DriverScan:
				case Core.UiModes.DriverSetup:
					m_blParentSet = FormCenter.AsDriverextUi(this,m_intptrApp,m_blMakeParent);
					break;
				default:
					m_blParentSet = FormCenter.OnDesktop(this);
					break;
			}
		}

		void Ui_FormClosing(object sender,FormClosingEventArgs e)
		{
			// A close with no reason is always cancelled.
			if(e.CloseReason == CloseReason.None)
			{
				Oslib.LogDebug("ui close: not given a reason, so skip it");
				e.Cancel = true;
			}
			else
			if(m_blButtonSent == true || ProgrammaticUiend == true) // we asked it to close
			{
				Oslib.LogDebug("ui close: button already sent to app/driver");
				FormCenter.Closing(this,m_blParentSet);
			}
			else
			if(e.CloseReason != CloseReason.None)
			{
				Oslib.LogDebug("ui close: 'X' was clicked");
				// CloseUiCancel returns true when it handed the cancel to the host, which keeps
				// the form open until the host ends it.
				e.Cancel = CloseUiCancel();

				if(e.Cancel == false)
				{
					FormCenter.Closing(this,m_blParentSet);
				}
			}
		}

		void ButtonClick_Ok(object sender,EventArgs e)
		{
			Oslib.LogDebug("OK pressed");

			// Order matters: validate, run the derived hook, save settings and push their XML into
			// the config data, and only then tell the host.
			if(!ValidateControls(true))
			{
				return;
			}

			ButtonClicked_Ok();

			m_isettings.Save(); // form -> m_settingCollection -> currentuserxmlconfig

			string szXml = m_isettings.GetXml();
			Oslib.CfgUpdateCfgmgrdataSettings(szXml,Oslib.DrvletType.none);

			UiButton = "ok";
			if(UiMode == Core.UiModes.DriverScan)
			{
				UiButton = "scan";
			}

			m_blButtonSent = true;

			// Under an App, the form closes itself with DialogResult.OK when there is no app or
			// the mode is App. Any other mode pushes the button to the app and leaves the closing
			// to it.
			if(m_blApp == true)
			{
				if(m_app == null || UiMode == Core.UiModes.App)
				{
					Oslib.LogDebug("no app, or is not a plugin, so just close");
					DialogResult = DialogResult.OK;
					Close();
					return;
				}
				else
				{
					Oslib.LogDebug("send OK to app");
					m_app.DrvletEventListPush("uibutton",UiButton);
					return;
				}
			}
			else
			{
				if(m_driverext == null)
				{
					Oslib.LogDebug("no driver so just close");
					DialogResult = DialogResult.OK;
					Close();
					return;
				}
				else
				if(UiMode == Core.UiModes.DriverScan)
				{
					m_driverext.UiEndScan(this);
				}
				else
				{
					Oslib.LogDebug("send OK to driver");
					m_driverext.DrvletEventListPush("uibutton",UiButton);
				}
			}
		}

		void ButtonClick_Cancel(object sender,EventArgs e)
		{
			Oslib.LogDebug("Cancel pressed");

			// Closes only when CloseUiCancel did not hand the cancel to the host.
			if(!CloseUiCancel())
			{
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		void ButtonClick_DriverUi(object sender,EventArgs e)
		{
			Oslib.LogDebug("show driver UI");

			if(m_driverext == null)
			{
				return;
			}

			string szXml = m_driverext.DriverUiShow();
			if(!Oslib.XmlIsStatusSuccess(szXml))
			{
				Oslib.LogError("unable to show driver ui");
				return;
			}

			// OK state is refreshed, without error popups, only after the driver UI reports
			// success.
			ValidateControls(false);
		}

		/// <summary>
		/// Always runs the derived hook, cancels profiles, reverts settings and marks the button as
		/// sent before deciding. Returns false when the form should close itself: no host, an App
		/// host outside Plugin mode, or a buttonless UI end reported by the host. Returns true
		/// after pushing "cancel" to the host.
		/// </summary>
		bool CloseUiCancel()
		{
			ButtonClicked_Cancel();
			m_corecontrolprofiles?.Cancel();
			m_isettings.Revert(); // revert changes from settings collection (settings object)

			UiButton = "cancel";
			m_blButtonSent = true;

			if(m_blApp == true)
			{
				if(m_app == null)
				{
					Oslib.LogDebug("no app, so just close");
					return false;
				}
				else
				if(UiMode != Core.UiModes.Plugin)
				{
					Oslib.LogDebug("is not a plugin, so just close");
					return false;
				}
			}
			else
			{
				if(m_driverext == null)
				{
					Oslib.LogDebug("no driver so just close");
					return false;
				}
			}

			// The checks above guarantee the chosen host is non-null here.
			bool blButtonlessUiend = m_blApp == true ? m_app.IsButtonlessUiend() : m_driverext.IsButtonlessUiend();
			if(blButtonlessUiend == true)
			{
				Oslib.LogDebug("cfg mgr closed us");
				return false;
			}

			Oslib.LogDebug("send Cancel to app/driver");
			if(m_blApp == true)
			{
				m_app?.DrvletEventListPush("uibutton",UiButton);
			}
			else
			{
				m_driverext?.DrvletEventListPush("uibutton",UiButton);
			}

			return true;
		}

		void ShowSettings_Click(object sender,EventArgs e)
		{
			if(Initializing == true)
			{
				return;
			}

			if(m_formsettingtoggle != null)
			{
				// Copies the toggle state into the bool setting.
				m_formsettingtoggle.Setting.Value = m_formsettingtoggle.Control.Checked;
				Oslib.LogDebug("show settings changed: " + m_formsettingtoggle.Setting.Value);
			}

			ValidateControls(false); // will take it on and off if scan settings invalid
		}
		
		/// <summary>
		/// Returns the button only if exactly one CoreControlButton has that name; otherwise null.
		/// </summary>
		private CoreControlButton FindButton(string a_szControlName)
		{
			Control[] acontrol = Controls.Find(a_szControlName,true);

			CoreControlButton corecontrolbutton;
			if(acontrol == null || acontrol.Length != 1 || (corecontrolbutton = (acontrol[0] as CoreControlButton)) == null)
			{
				return null;
			}

			return corecontrolbutton;
		}

		private void ProfileChanged()
		{
			ValidateControls(false);
		}

		/// <summary>
		/// Pairs a toggle control with the bool setting it edits.
		/// </summary>
		private class FormSettingToggle
		{
			public FormSettingToggle(CoreControlToggle a_corecontroltoggle,SettingTypeBool a_settingtypebool)
			{
				Control = a_corecontroltoggle;
				Setting = a_settingtypebool;
			}

			public CoreControlToggle Control{get;set;}
			public SettingTypeBool Setting{get;set;}

			/// <summary>
			/// With no control name given, the setting name is used as the control name. Returns
			/// null unless exactly one matching toggle and a bool setting both exist.
			/// </summary>
			public static FormSettingToggle Find(Form a_form,ISettings a_isettings,string a_szSettingName,string a_szControlName=null)
			{
				if(String.IsNullOrEmpty(a_szControlName))
				{
					a_szControlName = a_szSettingName;
				}

				Control[] acontrol = a_form.Controls.Find(a_szControlName,true);
				CoreControlToggle corecontroltoggle;
				if(acontrol == null || acontrol.Length != 1 || (corecontroltoggle = (acontrol[0] as CoreControlToggle)) == null)
				{
					return null;
				}

				ISettingType isettingtype;
				SettingTypeBool settingtypebool;
				if((isettingtype = a_isettings.Find(a_szSettingName)) == null || (settingtypebool = (isettingtype as SettingTypeBool)) == null)
				{
					return null;
				}

				return new FormSettingToggle(corecontroltoggle,settingtypebool);
			}
		};
	}
}

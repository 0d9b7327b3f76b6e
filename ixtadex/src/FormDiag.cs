/*
 * Runs a diagnostics dialog and keeps a static cache of three settings: the debug level and two
 * debug-image flags. The static entry points (ShowDebugIcon, GetDebugSettings, SetDebugSettings)
 * and each dialog instance share that cache. Init loads the cache from Oslib, and UpdateSettings
 * writes back only the values that changed. The dialog maps the cache onto a toggle and a
 * four-entry images list, then saves through UpdateSettings on OK. It can also start the external
 * ScanValidation.exe tool for a scanner model picked from CfgmgrCore.Models, after finding that
 * model's TWAIN data source and reading its product name.
 */
using System;
using System.Collections.Generic;

using drvletcore;
using MessageBox = drvletcore.MessageBox;

namespace ixtadex
{
	////////////////////////////////////////////////////////////////////////

	public class FormDiag : FormCore
	{
		////////////////////////////////////////////////////////////////////

		static bool m_blLoading;
		/// <summary>
		/// These statics are shared by the static entry points and every dialog. Init loads them
		/// once unless forced.
		/// </summary>
		static bool m_blInit;
		/// <summary>
		/// Mirrors whether Oslib's debug level is nonzero.
		/// </summary>
		static bool m_blDebugOn;
		/// <summary>
		/// Mirrors the DebugImagesDev config value, which is stored as the text "true" or "false".
		/// </summary>
		static bool m_blImagesDev;
		/// <summary>
		/// Mirrors the DebugImagesApp config value, which uses the same "true"/"false" text.
		/// </summary>
		static bool m_blImagesApp;

		////////////////////////////////////////////////////////////////////

		System.ComponentModel.IContainer components;
		System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMain;
		System.Windows.Forms.Panel m_panelDividerTop;
		System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelSettings;
		CoreControlToggle m_corecontroltoggleDebugApp;
		System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelButtons;
		CoreControlButton m_corecontrolbuttonOk;
		CoreControlButton m_corecontrolbuttonCancel;
		CoreControlLabelSection m_corecontrollabelsectionDebug;
		CoreControlLabel m_corecontrollabelDebugAppNote;
		CoreControlLabelSection m_corecontrollabelsectionImages;
		CoreControlComboBox m_corecontrolcomboboxImages;
		CoreControlLabel m_corecontrollabelImagesNote;
		CoreControlLabelSection m_corecontrollabelsectionGenerate;
		CoreControlButton m_corecontrolbuttonGenerate;
		/// <summary>
		/// Bound to m_choices, so each item is a Choice, not a string.
		/// </summary>
		CoreControlComboBox m_corecontrolcomboboxGenerateScanners;
		CoreControlToggle m_corecontroltoggleGenerate;
		CoreControlLabel m_corecontrollabelGenerateNote;

		////////////////////////////////////////////////////////////////////

		public FormDiag()
		{
			// The flag is static, so it is shared by every open instance of the dialog.
			m_blLoading = true;

			// Creates the controls and wires the Click and SelectedIndexChanged handlers, so it
			// must run before any control below is touched.
			InitializeComponent();

			// icon

			Icon = Program.GetTrayIcon();

			// title

			Text = FormResources.String( "DiagTitle" );

			// controls

			m_corecontrollabelsectionDebug.Text = ixtadex.Resources.Strings.DiagDebug;
			// These resource strings replace the designer's literal texts.
			m_corecontroltoggleDebugApp.TextChecked = ixtadex.Resources.Strings.DiagDebugAppChecked;
			m_corecontroltoggleDebugApp.TextUnChecked = ixtadex.Resources.Strings.DiagDebugAppUnchecked;
			m_corecontrollabelDebugAppNote.Text = ixtadex.Resources.Strings.DiagDebugAppNote;

			m_corecontrollabelsectionImages.Text = ixtadex.Resources.Strings.DiagImages;
			m_corecontrollabelImagesNote.Text = ixtadex.Resources.Strings.DiagImagesNote;

			m_corecontrollabelsectionGenerate.Text = ixtadex.Resources.Strings.DiagGenerate;
			m_corecontroltoggleGenerate.TextChecked = ixtadex.Resources.Strings.DiagGenerateChecked;
			m_corecontroltoggleGenerate.TextUnChecked = ixtadex.Resources.Strings.DiagGenerateUnchecked;
			m_corecontrolbuttonGenerate.Text = ixtadex.Resources.Strings.DiagGenerateButton;
			// The tool's display name fills the {0} slot in the note text.
			m_corecontrollabelGenerateNote.Text = String.Format( ixtadex.Resources.Strings.DiagGenerateNote, "SVT Diagnostics" );

			m_corecontrolbuttonOk.Text = FormResources.String( "ButtonOk" );
			m_corecontrolbuttonCancel.Text = FormResources.String( "ButtonCancel" );

			// The designer adds no items, so these four get indices 0 to 3 in this order.
			m_corecontrolcomboboxImages.Items.Add( ixtadex.Resources.Strings.DiagImagesNone );
			m_corecontrolcomboboxImages.Items.Add( ixtadex.Resources.Strings.DiagImagesDev );
			m_corecontrolcomboboxImages.Items.Add( ixtadex.Resources.Strings.DiagImagesApp );
			m_corecontrolcomboboxImages.Items.Add( ixtadex.Resources.Strings.DiagImagesBoth );

			// everything else

			Init( true );

			// Init was forced just above, so the dialog shows stored values rather than a cache
			// from an earlier call.
			m_corecontroltoggleDebugApp.Checked = m_blDebugOn;

			// For example, dev off and app on selects index 2.
			int iSelection;
			// The index order must match the items added above and the switch in Ok_Click: 0 none,
			// 1 dev, 2 app, 3 both.
			if ( !m_blImagesDev && !m_blImagesApp )
				iSelection = 0;
			else
			if ( m_blImagesDev && !m_blImagesApp )
				iSelection = 1;
			else
			if ( !m_blImagesDev && m_blImagesApp )
				iSelection = 2;
			else
				iSelection = 3;
			// This raises SelectedIndexChanged, and the handler returns at once because
			// m_blLoading is still true.
			m_corecontrolcomboboxImages.SelectedIndex = iSelection;

			// Each model gives one entry: ModelDirUser is the shown name and ModelDir is the
			// folder segment.
			foreach ( CfgmgrCoreModel model in CfgmgrCore.Models )
				m_choices.Add( new Choice( model.ModelDirUser, model.ModelDir ) );

			m_corecontrolcomboboxGenerateScanners.Sorted = true;
			m_corecontrolcomboboxGenerateScanners.DisplayMember = "Name";
			m_corecontrolcomboboxGenerateScanners.ValueMember = "Modeldir";
			m_corecontrolcomboboxGenerateScanners.DataSource = null;
			m_corecontrolcomboboxGenerateScanners.DataSource = m_choices;
			// With an empty model list nothing is selected, and LaunchSvt then refuses to start.
			m_corecontrolcomboboxGenerateScanners.SelectedIndex = ( m_choices.Count > 0 ) ? 0 : -1;

			// The generate controls are disabled at load when the tool is missing or too old.
			SvtExist();

			// Cleared last, so only selections the user makes after loading trigger the warning
			// prompt.
			m_blLoading = false;
		}

		////////////////////////////////////////////////////////////////////

		public static bool ShowDebugIcon()
		{
			// Init is not forced here, so after the first load this reads the cache, which only
			// the constructor's forced Init or UpdateSettings change.
			Init();

			// Any one of the three settings is enough to show the debug icon.
			return ( m_blDebugOn || m_blImagesDev || m_blImagesApp );
		}

		////////////////////////////////////////////////////////////////////

		public static int GetDebugSettings()
		{
			// Stored values are read only on first use, and later calls return the cache.
			Init();

			// With all three flags off, the result stays 0x00.
			int iDebug = 0;

			if ( m_blDebugOn )
			{
				// Bit layout is 0x01 debug, 0x04 dev images and 0x08 app images, and 0x02 is never
				// produced. Debug plus app images gives 0x09.
				iDebug |= ( m_blDebugOn ) ? 0x01 : 0x00;
			}

			if ( m_blImagesDev )
			{
				iDebug |= 0x04;
			}

			if ( m_blImagesApp )
			{
				iDebug |= 0x08;
			}

			// X2 gives two hex digits: all three flags on log as "get debug: 0x0D".
			string szInfo = "get debug: 0x"+iDebug.ToString("X2");
			Oslib.LogDebug( ref szInfo );

			return iDebug;
		}

		////////////////////////////////////////////////////////////////////

		public static ExitCode SetDebugSettings( int a_iDebug )
		{
			// Loading first means UpdateSettings compares against stored values and skips writes
			// for unchanged flags.
			Init();

			// Either of the two low bits turns debug on, but GetDebugSettings only reports 0x01,
			// so 0x02 reads back as 0x01. For example, 0x0E turns on debug, dev images and app
			// images.
			bool blDebugOn = ( (a_iDebug & 0x03) != 0 );
			// For example, 0x05 gives debug on, dev images on and app images off.
			bool blImagesDev = ( (a_iDebug & 0x04) != 0 );
			bool blImagesApp = ( (a_iDebug & 0x08) != 0 );

			string szInfo = string.Format( "set debug: {0}; dev {1}; app {2}", blDebugOn, blImagesDev, blImagesApp );
			Oslib.LogDebug( ref szInfo );

			// Starts as success; only the check below changes it.
			ExitCode eeExitCode = ExitCode.Success;

			// Only the debug-level save can turn the result into RetryOperation, because the image
			// flags are stored without a result check.
			if ( !UpdateSettings( blDebugOn, blImagesDev, blImagesApp ) )
				eeExitCode = ExitCode.RetryOperation;

			// The tray icon is refreshed even after a failed save, so it follows the cached flags.
			Program.RefreshTrayIcon();

			return eeExitCode;
		}

		////////////////////////////////////////////////////////////////////

		void Images_SelectedIndexChanged( object sender, EventArgs e )
		{
			// The constructor sets SelectedIndex while loading, and this check keeps that from
			// raising the warning prompt.
			if ( m_blLoading )
				return;

			// None (0) and no selection (-1) need no confirmation. Resetting to 0 below re-enters
			// this handler and returns here.
			if ( 0 >= m_corecontrolcomboboxImages.SelectedIndex )
				return;

			// The section title fills the prompt's placeholder.
			string szMessage = string.Format( ixtadex.Resources.Strings.DiagImagesPrompt, ixtadex.Resources.Strings.DiagImages );
			// Cancelling resets to None, so a dev, app or both choice needs an explicit OK to stay
			// selected.
			if ( DialogResult.OK != MessageBox.ShowOkCancelWarning( szMessage, MessageBox.ExitButton.None ) )
				m_corecontrolcomboboxImages.SelectedIndex = 0;
		}

		////////////////////////////////////////////////////////////////////

		void Generate_Click( object sender, EventArgs e )
		{
			// The checked and unchecked states launch the tool with different argument sets, and
			// both include /sar.
			if ( m_corecontroltoggleGenerate.Checked )
			{
				// LaunchSvt logs the cause, so the user sees only a generic error.
				if ( !LaunchSvt( "/cfglog /sar" ) )
				{
					MessageBox.ShowErrorUi( ixtadex.Resources.Strings.ErrorUnexpected );
				}
			}
			else
			{
				// Same handling as the checked branch; only the tool arguments differ.
				if ( !LaunchSvt( "/crtlog /sar" ) )
				{
					MessageBox.ShowErrorUi( ixtadex.Resources.Strings.ErrorUnexpected );
				}
			}
		}

		////////////////////////////////////////////////////////////////////

		bool LaunchSvt( string a_szParam )
		{
			// The tool is checked again on every launch. Having no scanner selected takes the same
			// early return and logs the tool path.
			if ( !SvtExist() || null == m_corecontrolcomboboxGenerateScanners.SelectedItem )
			{
				string szErrorMessage = "SVT was not found: " + m_szSvt;
				Oslib.LogDebug( ref szErrorMessage );
				return false;
			}

			string szDs;

			// The cast holds because m_choices, a list of Choice, is the only data source.
			Choice choice = (Choice)m_corecontrolcomboboxGenerateScanners.SelectedItem;

			// The chosen scanner's ModelDir fills the model folder in
			// <Windows>\twain_64\<CompanyNameShort>\<model folder>\kds.ds.
			szDs = Environment.GetFolderPath( Environment.SpecialFolder.Windows );
			szDs = OslibFile.PathAppend( szDs, "twain_64" );
			szDs = OslibFile.PathAppend( szDs, OslibBrand.CompanyNameShort );
			szDs = OslibFile.PathAppend( szDs, choice.ModelDir );
			szDs = OslibFile.PathAppend( szDs, "kds.ds" );

			// A missing data source file stops the launch before any process object is created.
			if ( !OslibFile.Exists( szDs ) )
			{
				string szErrorMessage = "TWAIN Datasource file not found: " + szDs;
				Oslib.LogError( ref szErrorMessage );
				return false;
			}

			// The data source's "config" resource is read as UTF-8 and its productname element
			// becomes the /d argument, so an empty name stops the launch.
			byte[] eeaResource = Oslib.GetResource( ref szDs, "config" );
			if ( null == eeaResource )
			{
				string szErrorMessage = "TWAIN Datasource name not found: " + szDs;
				Oslib.LogError( ref szErrorMessage );
				return false;
			}

			// The whole resource is decoded as UTF-8 before the XML lookup.
			string eeResourceContent = System.Text.Encoding.UTF8.GetString( eeaResource, 0, eeaResource.Length );

			string szValue = Oslib.XmlGetContent( ref eeResourceContent, "productname", "", true );

			if ( string.IsNullOrEmpty( szValue ) )
			{
				string szErrorMessage = "TWAIN Datasource name missing: " + eeResourceContent;
				Oslib.LogError( ref szErrorMessage );
				return false;
			}

			// Stays false if an exception leaves the try block; the finally block still disposes
			// the process object.
			bool blSuccess = false;

			// Created outside the try so that the finally block can reach it.
			System.Diagnostics.Process ttProcess = new System.Diagnostics.Process();
			try
			{
				System.Diagnostics.ProcessStartInfo ttInfo = new System.Diagnostics.ProcessStartInfo();
				// The product name is quoted so that a name with spaces stays one argument.
				ttInfo.Arguments = "/t TWAINDSM /d \"" + szValue + "\" " + a_szParam;
				ttInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
				ttInfo.CreateNoWindow = false;
				ttInfo.FileName = m_szSvt;

				ttProcess.StartInfo = ttInfo;

				string szErrorDetail;
				// An early return on failure still runs the finally block, which disposes the
				// process object.
				if ( !OslibProcess.Start( ttProcess, true, out szErrorDetail ) )
				{
					string szErrorMessage = "unable to start SVT: " + m_szSvt + "\n" + szErrorDetail;
					Oslib.LogError( ref szErrorMessage );
					return false;
				}

				string szInfo = "SVT was started";
				Oslib.LogDebug( ref szInfo );

				// Setting Cancel right after the start closes the dialog and drops any unsaved
				// changes on this form. The two second pause keeps a wait cursor up in the
				// meantime.
				Cursor = System.Windows.Forms.Cursors.WaitCursor;
				// The sleep blocks the UI thread, because this runs from the Generate click
				// handler.
				System.Threading.Thread.Sleep( 2000 );

				DialogResult = DialogResult.Cancel;

				blSuccess = true;
			}
			finally
			{
				// This only releases the process object, and the started tool keeps running.
				if ( null != ttProcess )
					ttProcess.Dispose();
			}

			return blSuccess;
		}

		////////////////////////////////////////////////////////////////////

		void Ok_Click( object sender, EventArgs e )
		{
			bool blImagesDev, blImagesApp;
			// The inverse of the constructor's mapping from the two flags to an index.
			switch ( m_corecontrolcomboboxImages.SelectedIndex )
			{
				case 0: blImagesDev = false; blImagesApp = false; break;
				case 1: blImagesDev = true;  blImagesApp = false; break;
				case 2: blImagesDev = false; blImagesApp = true;  break;
				case 3: blImagesDev = true;  blImagesApp = true;  break;
				// No selection (-1) is saved as no images.
				default: blImagesDev = false; blImagesApp = false; break;
			}

			// The dialog still closes with OK after a failed save, and the user only sees the
			// error box.
			if ( !UpdateSettings( m_corecontroltoggleDebugApp.Checked, blImagesDev, blImagesApp ) )
				MessageBox.ShowErrorUi( ixtadex.Resources.Strings.ErrorDiagSave );

			// Set unconditionally after the save attempt.
			DialogResult = DialogResult.OK;
		}

		////////////////////////////////////////////////////////////////////

		static bool UpdateSettings( bool a_blDebugOn, bool a_blImagesDev, bool a_blImagesApp )
		{
			// Only values that differ from the cached statics are written, and each static is
			// updated before its write. A failed debug-level save restores m_blDebugOn, so a
			// retry with the same value writes again.
			bool blSuccess = true;

			// Writes run in this order: dev images, app images, then debug level. Only the
			// debug-level write has its result checked.
			if ( a_blImagesDev != m_blImagesDev )
			{
				m_blImagesDev = a_blImagesDev;

				string szInfo = "Debug Images Dev: " + m_blImagesDev.ToString();
				Oslib.LogInfo( ref szInfo );

				Oslib.CfgDrvlet eeKey = Oslib.CfgDrvlet.DebugImagesDev;
				string szValue = ( m_blImagesDev ) ? "true" : "false";
				Oslib.CfgSetDrvlet( ref eeKey, ref szValue );
			}

			if ( a_blImagesApp != m_blImagesApp )
			{
				m_blImagesApp = a_blImagesApp;

				string szInfo = "Debug Images App: " + m_blImagesApp.ToString();
				Oslib.LogInfo( ref szInfo );

				Oslib.CfgDrvlet eeKey = Oslib.CfgDrvlet.DebugImagesApp;
				string szValue = ( m_blImagesApp ) ? "true" : "false";
				Oslib.CfgSetDrvlet( ref eeKey, ref szValue );
			}

			if ( a_blDebugOn != m_blDebugOn )
			{
				m_blDebugOn = a_blDebugOn;

				string szInfo = "Debug: " + m_blDebugOn.ToString();
				Oslib.LogInfo( ref szInfo );

				string szDetail;
				// The detail output carries an XML status, which is checked next.
				Oslib.SetDebugLevel( ( m_blDebugOn ) ? 1 : 0, true, out szDetail );
				if ( !Oslib.XmlIsStatusSuccess( ref szDetail ) )
				{
					string szError = "Debug not saved: " + m_blDebugOn.ToString();
					Oslib.LogError( ref szError );

					// Puts back the old cached value, so the cache matches what was actually
					// stored.
					m_blDebugOn = !a_blDebugOn;
					blSuccess = false;
				}
			}

			return blSuccess;
		}

		////////////////////////////////////////////////////////////////////

		void Cancel_Click( object sender, EventArgs e )
		{
			// Neither the statics nor the stored settings change, because only Ok_Click and
			// SetDebugSettings reach UpdateSettings.
			DialogResult = DialogResult.Cancel;
		}

		////////////////////////////////////////////////////////////////////

		bool SvtExist( )
		{
			// m_szSvt starts as an empty string, so the first call on each form builds the path
			// and later calls reuse it.
			if ( string.IsNullOrEmpty( m_szSvt ) )
			{
				// The path is built once per form: <Program Files>\<CompanyNameShort>\Document
				// Imaging\ScanValidation.exe.
				m_szSvt = Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles );
				m_szSvt = OslibFile.PathAppend( m_szSvt, OslibBrand.CompanyNameShort );
				m_szSvt = OslibFile.PathAppend( m_szSvt, "LorsaTix" );
				m_szSvt = OslibFile.PathAppend( m_szSvt, "ScanValidation.exe" );
			}

			if ( OslibFile.Exists( m_szSvt ) )
			{
				try
				{
					// Only the major part counts: 25.9 is rejected and 26.0 is accepted.
					int iVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo( m_szSvt ).FileMajorPart;
					// A major version below 26 counts as absent. Both this case and a failed
					// version read end by disabling the generate controls.
					if ( iVersion >= 26 )
					{
						return true;
					}
					else
					{
						string szError = "SVT major version is too low: " + iVersion.ToString() + "< 26";
						Oslib.LogError( ref szError );
					}
				} catch ( Exception ee )
				{
					string szError = "could not get SVT's version: " + m_szSvt + "\n" + ee.Message;
					Oslib.LogError( ref szError );
				}
			}
			else
			{
				string szError = "SVT was not found: " + m_szSvt;
				Oslib.LogError( ref szError );
			}

			// Nothing in this class sets these back to enabled, so after one failed check they
			// stay disabled for the life of the form.
			m_corecontrolcomboboxGenerateScanners.Enabled = false;
			m_corecontroltoggleGenerate.Enabled = false;
			m_corecontrolbuttonGenerate.Enabled = false;
			m_corecontrollabelGenerateNote.Enabled = false;

			return false;
		}

		////////////////////////////////////////////////////////////////////

		static void Init( bool a_blForce = false )
		{
			// The first unforced call loads values; later unforced calls keep the cache.
			if ( m_blInit && !a_blForce )
				return;

			m_blInit = true;

			// Any nonzero level reads as on, while UpdateSettings only writes 1 or 0.
			m_blDebugOn = ( 0 != Oslib.GetDebugLevel() );

			Oslib.CfgDrvlet eeKey = Oslib.CfgDrvlet.DebugImagesApp;
			// Only the exact string "true" counts as on, and any other result reads as off.
			m_blImagesApp = ( "true" == Oslib.CfgGetDrvlet( ref eeKey ) );

			eeKey = Oslib.CfgDrvlet.DebugImagesDev;
			m_blImagesDev = ( "true" == Oslib.CfgGetDrvlet( ref eeKey ) );
		}

		////////////////////////////////////////////////////////////////////

		protected override void Dispose( bool blDisposing )
		{
			// Releases the designer container, if one exists, before the base form's own disposal.
			if ( blDisposing && (components != null) )
				components.Dispose();

			base.Dispose( blDisposing );
		}

		////////////////////////////////////////////////////////////////////

		void InitializeComponent()
		{
			m_panelDividerTop = new System.Windows.Forms.Panel();
			m_tablelayoutpanelMain = new System.Windows.Forms.TableLayoutPanel();
			m_tablelayoutpanelSettings = new System.Windows.Forms.TableLayoutPanel();
			m_corecontrollabelGenerateNote = new CoreControlLabel();
			m_corecontroltoggleGenerate = new CoreControlToggle();
			m_corecontrolbuttonGenerate = new CoreControlButton();
			m_corecontrolcomboboxGenerateScanners = new CoreControlComboBox();
			m_corecontrollabelsectionGenerate = new CoreControlLabelSection();
			m_corecontrollabelsectionDebug = new CoreControlLabelSection();
			m_corecontroltoggleDebugApp = new CoreControlToggle();
			m_corecontrollabelDebugAppNote = new CoreControlLabel();
			m_corecontrollabelsectionImages = new CoreControlLabelSection();
			m_corecontrolcomboboxImages = new CoreControlComboBox();
			m_corecontrollabelImagesNote = new CoreControlLabel();
			m_tablelayoutpanelButtons = new System.Windows.Forms.TableLayoutPanel();
			m_corecontrolbuttonOk = new CoreControlButton();
			m_corecontrolbuttonCancel = new CoreControlButton();
			m_tablelayoutpanelMain.SuspendLayout();
			m_tablelayoutpanelSettings.SuspendLayout();
			m_tablelayoutpanelButtons.SuspendLayout();
			SuspendLayout();

			// m_panelDividerTop

			m_panelDividerTop.AutoSize = true;
			m_panelDividerTop.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_panelDividerTop.BackColor = System.Drawing.SystemColors.Control;
			m_panelDividerTop.Dock = System.Windows.Forms.DockStyle.Fill;
			m_panelDividerTop.Location = new System.Drawing.Point( 0, 0 );
			m_panelDividerTop.Margin = new System.Windows.Forms.Padding( 0 );
			m_panelDividerTop.Name = "m_panelDividerTop";
			m_panelDividerTop.Size = new System.Drawing.Size( 522, 2 );
			m_panelDividerTop.TabIndex = 0;

			// m_tablelayoutpanelMain

			m_tablelayoutpanelMain.AutoSize = true;
			m_tablelayoutpanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_tablelayoutpanelMain.BackColor = System.Drawing.SystemColors.Window;
			m_tablelayoutpanelMain.ColumnCount = 1;
			m_tablelayoutpanelMain.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			m_tablelayoutpanelMain.Controls.Add( m_panelDividerTop, 0, 0 );
			m_tablelayoutpanelMain.Controls.Add( m_tablelayoutpanelSettings, 0, 1 );
			m_tablelayoutpanelMain.Controls.Add( m_tablelayoutpanelButtons, 0, 2 );
			m_tablelayoutpanelMain.Location = new System.Drawing.Point( 0, 0 );
			m_tablelayoutpanelMain.Margin = new System.Windows.Forms.Padding( 0 );
			m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
			m_tablelayoutpanelMain.RowCount = 3;
			m_tablelayoutpanelMain.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 2F ) );
			m_tablelayoutpanelMain.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelMain.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelMain.Size = new System.Drawing.Size( 522, 578 );
			m_tablelayoutpanelMain.TabIndex = 0;

			// m_tablelayoutpanelSettings

			m_tablelayoutpanelSettings.AutoSize = true;
			m_tablelayoutpanelSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_tablelayoutpanelSettings.BackColor = System.Drawing.Color.Transparent;
			m_tablelayoutpanelSettings.ColumnCount = 1;
			m_tablelayoutpanelSettings.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelGenerateNote, 0, 10 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontroltoggleGenerate, 0, 8 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrolbuttonGenerate, 0, 9 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrolcomboboxGenerateScanners, 0, 7 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelsectionGenerate, 0, 6 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelsectionDebug, 0, 0 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontroltoggleDebugApp, 0, 1 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelDebugAppNote, 0, 2 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelsectionImages, 0, 3 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrolcomboboxImages, 0, 4 );
			m_tablelayoutpanelSettings.Controls.Add( m_corecontrollabelImagesNote, 0, 5 );
			m_tablelayoutpanelSettings.Location = new System.Drawing.Point( 10, 12 );
			m_tablelayoutpanelSettings.Margin = new System.Windows.Forms.Padding( 10, 10, 12, 0 );
			m_tablelayoutpanelSettings.MinimumSize = new System.Drawing.Size( 500, 0 );
			m_tablelayoutpanelSettings.Name = "m_tablelayoutpanelSettings";
			m_tablelayoutpanelSettings.RowCount = 11;
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelSettings.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
			m_tablelayoutpanelSettings.Size = new System.Drawing.Size( 500, 484 );
			m_tablelayoutpanelSettings.TabIndex = 1;

			// m_corecontrollabelGenerateNote

			m_corecontrollabelGenerateNote.AutoSize = true;
			m_corecontrollabelGenerateNote.Location = new System.Drawing.Point( 6, 452 );
			m_corecontrollabelGenerateNote.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontrollabelGenerateNote.Name = "m_corecontrollabelGenerateNote";
			m_corecontrollabelGenerateNote.Size = new System.Drawing.Size( 391, 20 );
			m_corecontrollabelGenerateNote.TabIndex = 10;
			m_corecontrollabelGenerateNote.Text = "* this window will close and 'SVT Diagnostics' will be used";

			// m_corecontroltoggleGenerate

			m_corecontroltoggleGenerate.Checked = true;
			m_corecontroltoggleGenerate.Location = new System.Drawing.Point( 6, 366 );
			m_corecontroltoggleGenerate.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontroltoggleGenerate.Name = "m_corecontroltoggleGenerate";
			m_corecontroltoggleGenerate.Size = new System.Drawing.Size( 307, 26 );
			m_corecontroltoggleGenerate.TabIndex = 8;
			m_corecontroltoggleGenerate.TextChecked = "guide me through the entire process";
			m_corecontroltoggleGenerate.TextUnChecked = "use data already on my computer";

			// m_corecontrolbuttonGenerate

			m_corecontrolbuttonGenerate.Location = new System.Drawing.Point( 6, 404 );
			m_corecontrolbuttonGenerate.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontrolbuttonGenerate.Name = "m_corecontrolbuttonGenerate";
			m_corecontrolbuttonGenerate.Size = new System.Drawing.Size( 112, 36 );
			m_corecontrolbuttonGenerate.TabIndex = 9;
			m_corecontrolbuttonGenerate.Text = "generate...";
			m_corecontrolbuttonGenerate.Click += new EventHandler( Generate_Click );

			// m_corecontrolcomboboxGenerateScanners

			m_corecontrolcomboboxGenerateScanners.Location = new System.Drawing.Point( 6, 326 );
			m_corecontrolcomboboxGenerateScanners.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontrolcomboboxGenerateScanners.MinimumSize = new System.Drawing.Size( 350, 0 );
			m_corecontrolcomboboxGenerateScanners.Name = "m_corecontrolcomboboxGenerateScanners";
			m_corecontrolcomboboxGenerateScanners.Size = new System.Drawing.Size( 350, 28 );
			m_corecontrolcomboboxGenerateScanners.TabIndex = 7;

			// m_corecontrollabelsectionGenerate

			m_corecontrollabelsectionGenerate.AutoSize = true;
			m_corecontrollabelsectionGenerate.Location = new System.Drawing.Point( 0, 286 );
			m_corecontrollabelsectionGenerate.Margin = new System.Windows.Forms.Padding( 0, 32, 0, 12 );
			m_corecontrollabelsectionGenerate.Name = "m_corecontrollabelsectionGenerate";
			m_corecontrollabelsectionGenerate.Size = new System.Drawing.Size( 378, 28 );
			m_corecontrollabelsectionGenerate.TabIndex = 6;
			m_corecontrollabelsectionGenerate.Text = "generate scanner data for service provider";

			// m_corecontrollabelsectionDebug

			m_corecontrollabelsectionDebug.AutoSize = true;
			m_corecontrollabelsectionDebug.Location = new System.Drawing.Point( 0, 0 );
			m_corecontrollabelsectionDebug.Margin = new System.Windows.Forms.Padding( 0, 0, 0, 12 );
			m_corecontrollabelsectionDebug.Name = "m_corecontrollabelsectionDebug";
			m_corecontrollabelsectionDebug.Size = new System.Drawing.Size( 69, 28 );
			m_corecontrollabelsectionDebug.TabIndex = 0;
			m_corecontrollabelsectionDebug.Text = "debug";

			// m_corecontroltoggleDebugApp

			m_corecontroltoggleDebugApp.Checked = true;
			m_corecontroltoggleDebugApp.Location = new System.Drawing.Point( 6, 40 );
			m_corecontroltoggleDebugApp.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontroltoggleDebugApp.Name = "m_corecontroltoggleDebugApp";
			m_corecontroltoggleDebugApp.Size = new System.Drawing.Size( 260, 26 );
			m_corecontroltoggleDebugApp.TabIndex = 1;
			m_corecontroltoggleDebugApp.TextChecked = "turned on for this application";
			m_corecontroltoggleDebugApp.TextUnChecked = "turned off for this application";

			// m_corecontrollabelDebugAppNote

			m_corecontrollabelDebugAppNote.AutoSize = true;
			m_corecontrollabelDebugAppNote.Location = new System.Drawing.Point( 6, 78 );
			m_corecontrollabelDebugAppNote.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontrollabelDebugAppNote.Name = "m_corecontrollabelDebugAppNote";
			m_corecontrollabelDebugAppNote.Size = new System.Drawing.Size( 334, 20 );
			m_corecontrollabelDebugAppNote.TabIndex = 2;
			m_corecontrollabelDebugAppNote.Text = "* includes applications started by this application";

			// m_corecontrollabelsectionImages

			m_corecontrollabelsectionImages.AutoSize = true;
			m_corecontrollabelsectionImages.Location = new System.Drawing.Point( 0, 142 );
			m_corecontrollabelsectionImages.Margin = new System.Windows.Forms.Padding( 0, 32, 0, 12 );
			m_corecontrollabelsectionImages.Name = "m_corecontrollabelsectionImages";
			m_corecontrollabelsectionImages.Size = new System.Drawing.Size( 179, 28 );
			m_corecontrollabelsectionImages.TabIndex = 3;
			m_corecontrollabelsectionImages.Text = "save debug images";

			// m_corecontrolcomboboxImages

			m_corecontrolcomboboxImages.Location = new System.Drawing.Point( 6, 182 );
			m_corecontrolcomboboxImages.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontrolcomboboxImages.MinimumSize = new System.Drawing.Size( 350, 0 );
			m_corecontrolcomboboxImages.Name = "m_corecontrolcomboboxImages";
			m_corecontrolcomboboxImages.Size = new System.Drawing.Size( 350, 28 );
			m_corecontrolcomboboxImages.TabIndex = 4;
			m_corecontrolcomboboxImages.SelectedIndexChanged += new EventHandler( Images_SelectedIndexChanged );

			// m_corecontrollabelImagesNote

			m_corecontrollabelImagesNote.AutoSize = true;
			m_corecontrollabelImagesNote.Location = new System.Drawing.Point( 6, 222 );
			m_corecontrollabelImagesNote.Margin = new System.Windows.Forms.Padding( 6, 0, 0, 12 );
			m_corecontrollabelImagesNote.Name = "m_corecontrollabelImagesNote";
			m_corecontrollabelImagesNote.Size = new System.Drawing.Size( 296, 20 );
			m_corecontrollabelImagesNote.TabIndex = 5;
			m_corecontrollabelImagesNote.Text = "* only in effect until this application restarts";

			// m_tablelayoutpanelButtons

			m_tablelayoutpanelButtons.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			m_tablelayoutpanelButtons.AutoSize = true;
			m_tablelayoutpanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_tablelayoutpanelButtons.ColumnCount = 2;
			m_tablelayoutpanelButtons.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			m_tablelayoutpanelButtons.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle() );
			m_tablelayoutpanelButtons.Controls.Add( m_corecontrolbuttonOk, 0, 0 );
			m_tablelayoutpanelButtons.Controls.Add( m_corecontrolbuttonCancel, 1, 0 );
			m_tablelayoutpanelButtons.Location = new System.Drawing.Point( 268, 532 );
			m_tablelayoutpanelButtons.Margin = new System.Windows.Forms.Padding( 10, 36, 10, 10 );
			m_tablelayoutpanelButtons.Name = "m_tablelayoutpanelButtons";
			m_tablelayoutpanelButtons.RowCount = 1;
			m_tablelayoutpanelButtons.RowStyles.Add( new System.Windows.Forms.RowStyle() );
			m_tablelayoutpanelButtons.Size = new System.Drawing.Size( 244, 36 );
			m_tablelayoutpanelButtons.TabIndex = 3;

			// m_corecontrolbuttonOk

			m_corecontrolbuttonOk.Location = new System.Drawing.Point( 10, 0 );
			m_corecontrolbuttonOk.Margin = new System.Windows.Forms.Padding( 10, 0, 0, 0 );
			m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
			m_corecontrolbuttonOk.Size = new System.Drawing.Size( 112, 36 );
			m_corecontrolbuttonOk.TabIndex = 1;
			m_corecontrolbuttonOk.Text = "ok";
			m_corecontrolbuttonOk.Click += new EventHandler( Ok_Click );

			// m_corecontrolbuttonCancel

			m_corecontrolbuttonCancel.Location = new System.Drawing.Point( 132, 0 );
			m_corecontrolbuttonCancel.Margin = new System.Windows.Forms.Padding( 10, 0, 0, 0 );
			m_corecontrolbuttonCancel.Name = "m_corecontrolbuttonCancel";
			m_corecontrolbuttonCancel.Size = new System.Drawing.Size( 112, 36 );
			m_corecontrolbuttonCancel.TabIndex = 2;
			m_corecontrolbuttonCancel.Text = "cancel";
			m_corecontrolbuttonCancel.Click += new EventHandler( Cancel_Click );

			// FormDiag

			AutoScaleDimensions = new System.Drawing.SizeF( 8F, 20F );
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoSize = true;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			CancelButton = m_corecontrolbuttonCancel;
			ClientSize = new System.Drawing.Size( 536, 607 );
			Controls.Add( m_tablelayoutpanelMain );
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormDiag";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "diagnostics";
			m_tablelayoutpanelMain.ResumeLayout( false );
			m_tablelayoutpanelMain.PerformLayout();
			m_tablelayoutpanelSettings.ResumeLayout( false );
			m_tablelayoutpanelSettings.PerformLayout();
			m_tablelayoutpanelButtons.ResumeLayout( false );
			m_tablelayoutpanelButtons.PerformLayout();
			ResumeLayout( false );
			PerformLayout();
		}

		////////////////////////////////////////////////////////////////////

		class Choice
		{
			/// <summary>
			/// Name is the text shown in the list, and ModelDir is the folder segment used to find
			/// the model's data source.
			/// </summary>
			public Choice( string a_szName, string a_szModeldir )
			{
				Name = a_szName;
				ModelDir = a_szModeldir;
			}

			/// <summary>
			/// Read by the combo box through DisplayMember "Name", so it is the text the user sees.
			/// </summary>
			public string Name { get; set; }
			/// <summary>
			/// Read by LaunchSvt as the model folder under the twain_64 company directory.
			/// </summary>
			public string ModelDir { get; set; }
		}

		////////////////////////////////////////////////////////////////////

		List<Choice> m_choices = new List<Choice>();
		/// <summary>
		/// Filled lazily by SvtExist and then used by LaunchSvt as both the process file name and
		/// the text in its error messages.
		/// </summary>
		string m_szSvt = "";
	}
}

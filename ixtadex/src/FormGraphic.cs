/*
 * A modal dialog that lets the user pick one picture from four sources: none, pictures from the
 * scanned components, pictures from the configured programs, or an image file. The constructor
 * fills two lists, each paired with a combo, through FillDrvlets and FillPrograms. Both scale
 * every picture to the size limits and drop duplicates. The constructor then picks a starting
 * option. After each click or focus change, the handlers call OkEnabled, and Ok_Click checks the
 * same conditions again before it writes Graphic and closes the dialog. The two lists, m_sz64User
 * and the limits are the state these methods share.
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
	/// <summary>
	/// This dialog picks one picture as base64 text, scaled to at most m_iMaxWidth by m_iMaxHeight.
	/// </summary>
	public class FormGraphic : FormCore
	{
		/// <summary>
		/// Each index here matches the same index in the component combo's Items. Add to both
		/// together or the lookups break.
		/// </summary>
		readonly List<string> m_lsz64Drvlet = new List<string>();
		/// <summary>
		/// Parallel to the program combo's Items in the same way m_lsz64Drvlet is to the component
		/// combo; only FillPrograms adds to it.
		/// </summary>
		readonly List<string> m_lsz64Program = new List<string>();
		/// <summary>
		/// Scaled base64 of the user's picture, or empty when none is held; set by the constructor
		/// or UserBrowse_Clicked and read by OkEnabled and Ok_Click.
		/// </summary>
		string m_sz64User = "";
		/// <summary>
		/// Fixed after construction; every scaling and file load in the dialog uses these two
		/// limits.
		/// </summary>
		readonly int m_iMaxWidth;
		readonly int m_iMaxHeight;

		public FormGraphic(string a_sz64Graphic = null, string a_szKeyDefault = null, int a_iMaxWidth = 64, int a_iMaxHeight = 64)
		{
			// Non-positive limits fall back to 64 so scaling always has a real target.
			if (a_iMaxWidth <= 0)
			{
				a_iMaxWidth = 64;
			}
			if (a_iMaxHeight <= 0)
			{
				a_iMaxHeight = 64;
			}
			m_iMaxWidth = a_iMaxWidth;
			m_iMaxHeight = a_iMaxHeight;

			// init windows designer controls
			InitializeComponent();

			// init form
			Icon = Program.GetTrayIcon(false);
			Text = Strings.GraphicTitle;
			m_corecontrolradiobuttonNone.Text = Strings.GraphicChoiceNone;
			m_corecontrolradiobuttonDrvlet.Text = Strings.GraphicChoiceDrvlet;
			m_corecontrolradiobuttonProgram.Text = Strings.GraphicChoiceProgram;
			m_corecontrolradiobuttonUser.Text = Strings.GraphicChoiceUser;
			m_corecontrolbuttonUser.Text = Strings.GraphicChoiceUserButton;
			m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
			m_corecontrolbuttonCancel.Text = FormResources.String("ButtonCancel");

			// make drvlets
			int iCurrentDrvlet, iDefaultDrvlet;
			// The fills must run before the choice below, because they give the indexes it uses;
			// each index is -1 when nothing matched.
			FillDrvlets(a_sz64Graphic, a_szKeyDefault, out iCurrentDrvlet, out iDefaultDrvlet);

			// make user apps
			int iCurrentProgram, iDefaultProgram;
			FillPrograms(a_sz64Graphic, a_szKeyDefault, out iCurrentProgram, out iDefaultProgram);

			// choose
			if (iCurrentDrvlet != -1)
			{
				m_corecontrolradiobuttonDrvlet.Checked = true;
				m_corecontrolcomboboxDrvlet.SelectedIndex = iCurrentDrvlet;
				// Graphic is preset to the starting choice, so a cancelled dialog leaves it at
				// this value.
				Graphic = m_lsz64Drvlet[iCurrentDrvlet];
			}
			else if (iCurrentProgram != -1)
			{
				m_corecontrolradiobuttonProgram.Checked = true;
				m_corecontrolcomboboxProgram.SelectedIndex = iCurrentProgram;
				Graphic = m_lsz64Program[iCurrentProgram];
			}
			else if (!string.IsNullOrEmpty(a_sz64Graphic))
			{
				m_corecontrolradiobuttonUser.Checked = true;
				// The incoming picture is scaled and re-encoded so it fits the current limits. If
				// decoding or encoding fails, the choice falls back to none.
				Image image = OslibConvert.ImageFromBase64(ref a_sz64Graphic);
				image = OslibConvert.ImageScale(image, m_iMaxWidth, m_iMaxHeight);
				a_sz64Graphic = OslibConvert.ImageToBase64(image);
				if (string.IsNullOrEmpty(a_sz64Graphic) || image == null)
				{
					m_corecontrolradiobuttonNone.Checked = true;
					Graphic = "";
				}
				else
				{
					m_sz64User = a_sz64Graphic.ToString();
					Graphic = m_sz64User;
					// The preview is decoded again from the stored user string, so it shows
					// exactly what Ok_Click would return.
					SetImage(OslibConvert.ImageFromBase64(ref m_sz64User), m_pictureboxUser);
					m_pictureboxUser.Visible = true;
				}
			}
			else if (!string.IsNullOrEmpty(a_szKeyDefault) && iDefaultDrvlet >= 0)
			{
				m_corecontrolradiobuttonDrvlet.Checked = true;
				m_corecontrolcomboboxDrvlet.SelectedIndex = iDefaultDrvlet;
				Graphic = m_lsz64Drvlet[iDefaultDrvlet];
			}
			else if (!string.IsNullOrEmpty(a_szKeyDefault) && iDefaultProgram >= 0)
			{
				m_corecontrolradiobuttonProgram.Checked = true;
				m_corecontrolcomboboxProgram.SelectedIndex = iDefaultProgram;
				Graphic = m_lsz64Program[iDefaultProgram];
			}
			else
			{
				m_corecontrolradiobuttonNone.Checked = true;
				Graphic = "";
			}

			// The user preview is shown only while a user picture is held.
			m_pictureboxUser.Visible = !string.IsNullOrEmpty(m_sz64User);

			// Both combos get a selection even when their option isn't chosen, so switching to
			// that option later enables OK at once. They use the default index if one was found,
			// otherwise the first entry.
			if (m_corecontrolcomboboxDrvlet.SelectedIndex < 0 && m_corecontrolcomboboxDrvlet.Items.Count > 0)
			{
				// For example, a default found at index 2 selects entry 2, and no default selects
				// entry 0.
				m_corecontrolcomboboxDrvlet.SelectedIndex = iDefaultDrvlet >= 0 ? iDefaultDrvlet : 0;
			}

			if (m_corecontrolcomboboxProgram.SelectedIndex < 0 && m_corecontrolcomboboxProgram.Items.Count > 0)
			{
				m_corecontrolcomboboxProgram.SelectedIndex = iDefaultProgram >= 0 ? iDefaultProgram : 0;
			}

			// Each branch above leaves either a valid combo index, a held user picture or none
			// checked, so OK starts enabled.
			OkEnabled();
		}

		/// <summary>
		/// This holds the result as base64. An empty string means no picture.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Graphic { get; set; } = "";

		/// <summary>
		/// Choosing none needs no other state, so only the OK state is refreshed.
		/// </summary>
		void None_Click(object sender, EventArgs e)
		{
			OkEnabled();
		}

		/// <summary>
		/// Focusing the combo also fires Drvlet_GotFocus, which checks this option, so OkEnabled
		/// runs twice here.
		/// </summary>
		void Drvlet_Click(object sender, EventArgs e)
		{
			m_corecontrolcomboboxDrvlet.Focus();
			OkEnabled();
		}

		/// <summary>
		/// Entering the combo by mouse or keyboard also selects its option.
		/// </summary>
		void Drvlet_GotFocus(object sender, EventArgs e)
		{
			m_corecontrolradiobuttonDrvlet.Checked = true;
			OkEnabled();
		}

		void Program_Click(object sender, EventArgs e)
		{
			m_corecontrolcomboboxProgram.Focus();
			OkEnabled();
		}

		void Program_GotFocus(object sender, EventArgs e)
		{
			m_corecontrolradiobuttonProgram.Checked = true;
			OkEnabled();
		}

		/// <summary>
		/// This only moves focus to the browse button; the file dialog opens only from
		/// UserBrowse_Clicked.
		/// </summary>
		void User_Click(object sender, EventArgs e)
		{
			m_corecontrolbuttonUser.Focus();
			OkEnabled();
		}

		/// <summary>
		/// Clicking the preview picture selects the user option in the same way.
		/// </summary>
		void UserGraphic_Clicked(object sender, EventArgs e)
		{
			m_corecontrolradiobuttonUser.Checked = true;
			m_corecontrolbuttonUser.Focus();
			OkEnabled();
		}

		void UserBrowse_Clicked(object sender, EventArgs e)
		{
			// The user option is checked before the file dialog opens. After a cancel it stays
			// checked, and OK is enabled only if an earlier user picture is still held.
			m_corecontrolradiobuttonUser.Checked = true;
			OkEnabled();

			using (OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Title = Strings.GraphicUserDialog;
				// One filter entry whose label and pattern are the same text; FilterIndex is
				// 1-based, so 1 is that entry.
				openFileDialog.Filter = "*.bmp;*.gif;*.jpg;*.png;*.tif|*.bmp;*.gif;*.jpg;*.png;*.tif";
				openFileDialog.FilterIndex = 1;
				openFileDialog.CheckFileExists = true;
				openFileDialog.InitialDirectory = OslibFile.PathAppend(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.Graphics), "graphics");
				openFileDialog.RestoreDirectory = true;

				if (openFileDialog.ShowDialog(this) != DialogResult.OK)
				{
					Oslib.LogDebug("user cancelled");
					return;
				}

				// The size limits are passed into the load, so the stored string already fits
				// them.
				Image? result = OslibConvert.ImageFromFile(openFileDialog.FileName, m_iMaxWidth, m_iMaxHeight);
				m_sz64User = OslibConvert.ImageToBase64(result);
				// On failure the stored user picture is cleared, even one that was loaded earlier.
				// This keeps OK disabled for the user option.
				if (result == null || string.IsNullOrEmpty(m_sz64User))
				{
					result?.Dispose();
					m_sz64User = "";
					Oslib.LogError("unable to convert the image: " + openFileDialog.FileName);
					drvletcore.MessageBox.ShowErrorUi(Strings.GraphicUserError);
					return;
				}

				// The preview uses the loaded image object itself rather than decoding the base64
				// again.
				SetImage(result, m_pictureboxUser);
				m_pictureboxUser.Visible = true;
				OkEnabled();
			}
		}

		void Ok_Click(object sender, EventArgs e)
		{
			// Options are checked in the same order as in OkEnabled, so the two always agree on
			// which branch applies.
			if (m_corecontrolradiobuttonNone.Checked)
			{
				Graphic = "";
			}
			else if (m_corecontrolradiobuttonDrvlet.Checked)
			{
				int index = m_corecontrolcomboboxDrvlet.SelectedIndex;
				// Returning without setting DialogResult keeps the dialog open. Graphic is then
				// left as it was.
				if (index < 0 || index >= m_lsz64Drvlet.Count)
				{
					Oslib.LogError("invalid index: " + index + " " + m_lsz64Drvlet.Count);
					return;
				}

				Graphic = m_lsz64Drvlet[index];
			}
			else if (m_corecontrolradiobuttonProgram.Checked)
			{
				int index = m_corecontrolcomboboxProgram.SelectedIndex;
				if (index < 0 || index >= m_lsz64Program.Count)
				{
					Oslib.LogError("invalid index: " + index + " " + m_lsz64Program.Count);
					return;
				}

				Graphic = m_lsz64Program[index];
			}
			else if (m_corecontrolradiobuttonUser.Checked)
			{
				if (string.IsNullOrEmpty(m_sz64User))
				{
					Oslib.LogError("user not picked");
					return;
				}

				Graphic = m_sz64User;
			}
			else
			{
				Oslib.LogError("no graphic option was selected");
				return;
			}
			// Only a branch that set Graphic reaches here; assigning DialogResult closes the modal
			// dialog.
			DialogResult = DialogResult.OK;
		}

		void Cancel_Click(object sender, EventArgs e)
		{
			// Graphic is not touched, so it keeps the value chosen in the constructor. The form's
			// CancelButton also routes Escape here.
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Because of the duplicate check, two components whose scaled pictures are equal share one
		/// combo entry. Both out values take the last match, so if keys A and B share entry 0,
		/// either key gives 0.
		/// </summary>
		void FillDrvlets(string? a_sz64Graphic, string a_szKeyDefault, out int a_iCurrent, out int a_iDefault)
		{
			a_iCurrent = -1;
			a_iDefault = -1;

			foreach (CfgmgrDataDrvlet data in CfgmgrCore.ScannerDrvlets(null))
			{
				// Entries without a picture, or whose picture fails to scale or encode, are left
				// out of the list.
				string sz64 = data.Graphic;
				Image? image = data.GraphicImage;
				if (string.IsNullOrEmpty(sz64) || image == null) { continue; }

				// normalize
				image = OslibConvert.ImageScale(image, m_iMaxWidth, m_iMaxHeight);
				sz64 = OslibConvert.ImageToBase64(image);
				if (string.IsNullOrEmpty(sz64) || image == null) { continue; }

				// unique
				int index = m_lsz64Drvlet.IndexOf(sz64);
				if (index < 0)
				{
					// fill
					m_lsz64Drvlet.Add(sz64);
					// The combo holds the scaled Image while the list holds its base64, at the
					// same index.
					m_corecontrolcomboboxDrvlet.Items.Add(image);
					// Both collections grow together, so this equals the new list index.
					index = m_corecontrolcomboboxDrvlet.Items.Count - 1;
				}
				// The match uses the scaled base64, so a_sz64Graphic only matches if it was stored
				// after the same scaling with the same limits.
				if (string.Equals(a_sz64Graphic, sz64)) { a_iCurrent = index; }
				if (string.Equals(data.Key, a_szKeyDefault)) { a_iDefault = index; }
			}

			// With no component pictures, the option stays visible but disabled. The application
			// option is hidden instead (see FillPrograms).
			if (m_lsz64Drvlet.Count <= 0)
			{
				// disable drvlets
				m_corecontrolradiobuttonDrvlet.Enabled = false;
				m_corecontrolcomboboxDrvlet.Enabled = false;
			}
		}

		/// <summary>
		/// The same steps as FillDrvlets, fed from the configured programs.
		/// </summary>
		void FillPrograms(string? a_sz64Graphic, string a_szKeyDefault, out int a_iCurrent, out int a_iDefault)
		{
			a_iCurrent = -1;
			a_iDefault = -1;

			foreach (CfgmgrDataProgram data in CfgmgrCore.Programs)
			{
				string sz64 = data.Graphic;
				Image? image = data.GraphicImage;
				if (string.IsNullOrEmpty(sz64) || image == null) { continue; }

				// normalize
				image = OslibConvert.ImageScale(image, m_iMaxWidth, m_iMaxHeight);
				sz64 = OslibConvert.ImageToBase64(image);
				if (string.IsNullOrEmpty(sz64) || image == null) { continue; }

				// unique
				int index = m_lsz64Program.IndexOf(sz64);
				if (index < 0)
				{
					// fill
					m_lsz64Program.Add(sz64);
					m_corecontrolcomboboxProgram.Items.Add(image);
					index = m_corecontrolcomboboxProgram.Items.Count - 1;
				}
				if (string.Equals(a_sz64Graphic, sz64)) { a_iCurrent = index; }
				if (string.Equals(data.Key, a_szKeyDefault)) { a_iDefault = index; }
			}

			// With no program pictures, the radio button and combo are both hidden and disabled,
			// so the option cannot be chosen.
			if (m_lsz64Program.Count <= 0)
			{
				// disable programs
				m_corecontrolradiobuttonProgram.Enabled = false;
				m_corecontrolradiobuttonProgram.Visible = false;
				m_corecontrolcomboboxProgram.Visible = false;
				m_corecontrolcomboboxProgram.Enabled = false;
			}
		}

		/// <summary>
		/// This accepts the same cases that Ok_Click accepts, so an enabled OK always closes the
		/// dialog.
		/// </summary>
		void OkEnabled()
		{
			bool b = false;
			if (m_corecontrolradiobuttonNone.Checked)
			{
				b = true;
			}
			else if (m_corecontrolradiobuttonDrvlet.Checked)
			{
				int index = m_corecontrolcomboboxDrvlet.SelectedIndex;
				if (index >= 0 && index < m_lsz64Drvlet.Count)
				{
					b = true;
				}
			}
			else if (m_corecontrolradiobuttonProgram.Checked)
			{
				int index = m_corecontrolcomboboxProgram.SelectedIndex;
				if (index >= 0 && index < m_lsz64Program.Count)
				{
					b = true;
				}
			}
			else if (m_corecontrolradiobuttonUser.Checked)
			{
				if (!string.IsNullOrEmpty(m_sz64User))
				{
					b = true;
				}
			}
			else
			{
				// With no option checked, OK stays disabled and the case is logged.
				Oslib.LogError("no graphic option was selected");
			}
			m_corecontrolbuttonOk.Enabled = b;
		}

		/// <summary>
		/// Sets the picture box size mode from the image's size, then shows the image; a null image
		/// takes the AutoSize branch.
		/// </summary>
		static void SetImage(Image a_image, PictureBox a_picturebox)
		{
			// Pictures wider or taller than 128 are zoomed into a 128×128 box, which keeps the
			// aspect ratio. For example, 256×64 shows as 128×32. Smaller pictures are shown at
			// their own size.
			if ((a_image != null) && (a_image.Width > 128 || a_image.Height > 128))
			{
				a_picturebox.SizeMode = PictureBoxSizeMode.Zoom;
				a_picturebox.Width = 128;
				a_picturebox.Height = 128;
			}
			else
			{
				// AutoSize makes the box follow the picture's own size, undoing an earlier 128×128
				// set by the zoom branch.
				a_picturebox.SizeMode = PictureBoxSizeMode.AutoSize;
			}
			a_picturebox.Image = a_image;
		}

		protected override void Dispose(bool disposing)
		{
			// The designer components container is released only on an explicit dispose; the base
			// form handles the rest.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Created and laid out in InitializeComponent; the constructor replaces their placeholder
		/// texts with localized strings.
		/// </summary>
		IContainer components;
		TableLayoutPanel m_tablelayoutpanelMain;
		Panel m_panelDividerTop;
		TableLayoutPanel m_tablelayoutpanelSettings;
		TableLayoutPanel m_tablelayoutpanelButtons;
		CoreControlButton m_corecontrolbuttonOk;
		CoreControlButton m_corecontrolbuttonCancel;
		CoreControlRadioButton m_corecontrolradiobuttonNone;
		CoreControlRadioButton m_corecontrolradiobuttonDrvlet;
		CoreControlComboBox m_corecontrolcomboboxDrvlet;
		Panel m_panelDrvlet;
		CoreControlRadioButton m_corecontrolradiobuttonProgram;
		CoreControlComboBox m_corecontrolcomboboxProgram;
		Panel m_panelProgram;
		CoreControlRadioButton m_corecontrolradiobuttonUser;
		PictureBox m_pictureboxUser;
		CoreControlButton m_corecontrolbuttonUser;

		/// <summary>
		/// Builds a one-column main table with a 2-pixel divider row, an eight-row settings table
		/// and a buttons row. It wires the click and focus handlers and suspends layout until every
		/// control is added.
		/// </summary>
		void InitializeComponent()
		{
			m_panelDividerTop = new Panel();
			m_tablelayoutpanelMain = new TableLayoutPanel();
			m_tablelayoutpanelSettings = new TableLayoutPanel();
			m_corecontrolradiobuttonNone = new CoreControlRadioButton();
			m_corecontrolradiobuttonDrvlet = new CoreControlRadioButton();
			m_panelDrvlet = new Panel();
			m_corecontrolcomboboxDrvlet = new CoreControlComboBox();
			m_corecontrolradiobuttonProgram = new CoreControlRadioButton();
			m_panelProgram = new Panel();
			m_corecontrolcomboboxProgram = new CoreControlComboBox();
			m_corecontrolradiobuttonUser = new CoreControlRadioButton();
			m_pictureboxUser = new PictureBox();
			m_corecontrolbuttonUser = new CoreControlButton();
			m_tablelayoutpanelButtons = new TableLayoutPanel();
			m_corecontrolbuttonOk = new CoreControlButton();
			m_corecontrolbuttonCancel = new CoreControlButton();
			m_tablelayoutpanelMain.SuspendLayout();
			m_tablelayoutpanelSettings.SuspendLayout();
			m_panelDrvlet.SuspendLayout();
			m_panelProgram.SuspendLayout();
			((ISupportInitialize)m_pictureboxUser).BeginInit();
			m_tablelayoutpanelButtons.SuspendLayout();
			SuspendLayout();
			//
			// m_panelDividerTop
			//
			m_panelDividerTop.AutoSize = true;
			m_panelDividerTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_panelDividerTop.BackColor = SystemColors.Control;
			m_panelDividerTop.Dock = DockStyle.Fill;
			m_panelDividerTop.Location = new Point(0, 0);
			m_panelDividerTop.Margin = new Padding(0);
			m_panelDividerTop.Name = "m_panelDividerTop";
			m_panelDividerTop.Size = new Size(482, 2);
			m_panelDividerTop.TabIndex = 0;
			//
			// m_tablelayoutpanelMain
			//
			m_tablelayoutpanelMain.AutoSize = true;
			m_tablelayoutpanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_tablelayoutpanelMain.BackColor = SystemColors.Window;
			m_tablelayoutpanelMain.ColumnCount = 1;
			m_tablelayoutpanelMain.ColumnStyles.Add(new ColumnStyle());
			m_tablelayoutpanelMain.Controls.Add(m_panelDividerTop, 0, 0);
			m_tablelayoutpanelMain.Controls.Add(m_tablelayoutpanelSettings, 0, 1);
			m_tablelayoutpanelMain.Controls.Add(m_tablelayoutpanelButtons, 0, 2);
			m_tablelayoutpanelMain.Dock = DockStyle.Fill;
			m_tablelayoutpanelMain.Location = new Point(0, 0);
			m_tablelayoutpanelMain.Margin = new Padding(0);
			m_tablelayoutpanelMain.Name = "m_tablelayoutpanelMain";
			m_tablelayoutpanelMain.RowCount = 3;
			m_tablelayoutpanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
			m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelMain.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelMain.Size = new Size(482, 432);
			m_tablelayoutpanelMain.TabIndex = 1;
			//
			// m_tablelayoutpanelSettings
			//
			m_tablelayoutpanelSettings.AutoSize = true;
			m_tablelayoutpanelSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_tablelayoutpanelSettings.BackColor = Color.Transparent;
			m_tablelayoutpanelSettings.ColumnCount = 1;
			m_tablelayoutpanelSettings.ColumnStyles.Add(new ColumnStyle());
			m_tablelayoutpanelSettings.Controls.Add(m_corecontrolradiobuttonNone, 0, 0);
			m_tablelayoutpanelSettings.Controls.Add(m_corecontrolradiobuttonDrvlet, 0, 1);
			m_tablelayoutpanelSettings.Controls.Add(m_panelDrvlet, 0, 2);
			m_tablelayoutpanelSettings.Controls.Add(m_corecontrolradiobuttonProgram, 0, 3);
			m_tablelayoutpanelSettings.Controls.Add(m_panelProgram, 0, 4);
			m_tablelayoutpanelSettings.Controls.Add(m_corecontrolradiobuttonUser, 0, 5);
			m_tablelayoutpanelSettings.Controls.Add(m_pictureboxUser, 0, 6);
			m_tablelayoutpanelSettings.Controls.Add(m_corecontrolbuttonUser, 0, 7);
			m_tablelayoutpanelSettings.Location = new Point(10, 12);
			m_tablelayoutpanelSettings.Margin = new Padding(10, 10, 12, 0);
			m_tablelayoutpanelSettings.Name = "m_tablelayoutpanelSettings";
			m_tablelayoutpanelSettings.RowCount = 8;
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelSettings.Size = new Size(460, 324);
			m_tablelayoutpanelSettings.TabIndex = 1;
			//
			// m_corecontrolradiobuttonNone
			//
			m_corecontrolradiobuttonNone.Location = new Point(0, 0);
			m_corecontrolradiobuttonNone.Margin = new Padding(0, 0, 0, 8);
			m_corecontrolradiobuttonNone.Name = "m_corecontrolradiobuttonNone";
			m_corecontrolradiobuttonNone.Size = new Size(66, 20);
			m_corecontrolradiobuttonNone.TabIndex = 0;
			m_corecontrolradiobuttonNone.TabStop = true;
			m_corecontrolradiobuttonNone.Text = "none";
			m_corecontrolradiobuttonNone.Click += new EventHandler(None_Click);
			//
			// m_corecontrolradiobuttonDrvlet
			//
			m_corecontrolradiobuttonDrvlet.Location = new Point(0, 44);
			m_corecontrolradiobuttonDrvlet.Margin = new Padding(0, 16, 0, 8);
			m_corecontrolradiobuttonDrvlet.Name = "m_corecontrolradiobuttonDrvlet";
			m_corecontrolradiobuttonDrvlet.Size = new Size(175, 20);
			m_corecontrolradiobuttonDrvlet.TabIndex = 1;
			m_corecontrolradiobuttonDrvlet.TabStop = true;
			m_corecontrolradiobuttonDrvlet.Text = "installed components";
			m_corecontrolradiobuttonDrvlet.Click += new EventHandler(Drvlet_Click);
			//
			// m_panelDrvlet
			//
			m_panelDrvlet.AutoSize = true;
			m_panelDrvlet.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_panelDrvlet.BackColor = Color.Transparent;
			m_panelDrvlet.Controls.Add(m_corecontrolcomboboxDrvlet);
			m_panelDrvlet.Location = new Point(24, 72);
			m_panelDrvlet.Margin = new Padding(24, 0, 0, 12);
			m_panelDrvlet.Name = "m_panelDrvlet";
			m_panelDrvlet.Size = new Size(436, 28);
			m_panelDrvlet.TabIndex = 2;
			//
			// m_corecontrolcomboboxDrvlet
			//
			m_corecontrolcomboboxDrvlet.Location = new Point(0, 0);
			m_corecontrolcomboboxDrvlet.Margin = new Padding(0);
			m_corecontrolcomboboxDrvlet.MinimumSize = new Size(436, 0);
			m_corecontrolcomboboxDrvlet.Name = "m_corecontrolcomboboxDrvlet";
			m_corecontrolcomboboxDrvlet.Size = new Size(436, 28);
			m_corecontrolcomboboxDrvlet.TabIndex = 0;
			m_corecontrolcomboboxDrvlet.GotFocus += new EventHandler(Drvlet_GotFocus);
			//
			// m_corecontrolradiobuttonProgram
			//
			m_corecontrolradiobuttonProgram.Location = new Point(0, 128);
			m_corecontrolradiobuttonProgram.Margin = new Padding(0, 16, 0, 8);
			m_corecontrolradiobuttonProgram.Name = "m_corecontrolradiobuttonProgram";
			m_corecontrolradiobuttonProgram.Size = new Size(138, 20);
			m_corecontrolradiobuttonProgram.TabIndex = 3;
			m_corecontrolradiobuttonProgram.TabStop = true;
			m_corecontrolradiobuttonProgram.Text = "my applications";
			m_corecontrolradiobuttonProgram.Click += new EventHandler(Program_Click);
			//
			// m_panelProgram
			//
			m_panelProgram.AutoSize = true;
			m_panelProgram.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_panelProgram.BackColor = Color.Transparent;
			m_panelProgram.Controls.Add(m_corecontrolcomboboxProgram);
			m_panelProgram.Location = new Point(24, 156);
			m_panelProgram.Margin = new Padding(24, 0, 0, 12);
			m_panelProgram.Name = "m_panelProgram";
			m_panelProgram.Size = new Size(436, 28);
			m_panelProgram.TabIndex = 4;
			//
			// m_corecontrolcomboboxProgram
			//
			m_corecontrolcomboboxProgram.Location = new Point(0, 0);
			m_corecontrolcomboboxProgram.Margin = new Padding(0);
			m_corecontrolcomboboxProgram.MinimumSize = new Size(436, 0);
			m_corecontrolcomboboxProgram.Name = "m_corecontrolcomboboxProgram";
			m_corecontrolcomboboxProgram.Size = new Size(436, 28);
			m_corecontrolcomboboxProgram.TabIndex = 0;
			m_corecontrolcomboboxProgram.GotFocus += new EventHandler(Program_GotFocus);
			//
			// m_corecontrolradiobuttonUser
			//
			m_corecontrolradiobuttonUser.Location = new Point(0, 212);
			m_corecontrolradiobuttonUser.Margin = new Padding(0, 16, 0, 8);
			m_corecontrolradiobuttonUser.Name = "m_corecontrolradiobuttonUser";
			m_corecontrolradiobuttonUser.Size = new Size(60, 20);
			m_corecontrolradiobuttonUser.TabIndex = 5;
			m_corecontrolradiobuttonUser.TabStop = true;
			m_corecontrolradiobuttonUser.Text = "user";
			m_corecontrolradiobuttonUser.Click += new EventHandler(User_Click);
			//
			// m_pictureboxUser
			//
			m_pictureboxUser.Location = new Point(24, 240);
			m_pictureboxUser.Margin = new Padding(24, 0, 0, 12);
			m_pictureboxUser.Name = "m_pictureboxUser";
			m_pictureboxUser.Size = new Size(12, 24);
			m_pictureboxUser.SizeMode = PictureBoxSizeMode.AutoSize;
			m_pictureboxUser.TabIndex = 6;
			m_pictureboxUser.TabStop = false;
			m_pictureboxUser.Click += new EventHandler(UserGraphic_Clicked);
			//
			// m_corecontrolbuttonUser
			//
			m_corecontrolbuttonUser.Location = new Point(24, 276);
			m_corecontrolbuttonUser.Margin = new Padding(24, 0, 0, 12);
			m_corecontrolbuttonUser.Name = "m_corecontrolbuttonUser";
			m_corecontrolbuttonUser.Size = new Size(112, 36);
			m_corecontrolbuttonUser.TabIndex = 7;
			m_corecontrolbuttonUser.Text = "browse...";
			m_corecontrolbuttonUser.Click += new EventHandler(UserBrowse_Clicked);
			//
			// m_tablelayoutpanelButtons
			//
			m_tablelayoutpanelButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_tablelayoutpanelButtons.AutoSize = true;
			m_tablelayoutpanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_tablelayoutpanelButtons.ColumnCount = 2;
			m_tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
			m_tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
			m_tablelayoutpanelButtons.Controls.Add(m_corecontrolbuttonOk, 0, 0);
			m_tablelayoutpanelButtons.Controls.Add(m_corecontrolbuttonCancel, 1, 0);
			m_tablelayoutpanelButtons.Location = new Point(228, 386);
			m_tablelayoutpanelButtons.Margin = new Padding(10, 36, 10, 10);
			m_tablelayoutpanelButtons.Name = "m_tablelayoutpanelButtons";
			m_tablelayoutpanelButtons.RowCount = 1;
			m_tablelayoutpanelButtons.RowStyles.Add(new RowStyle());
			m_tablelayoutpanelButtons.Size = new Size(244, 36);
			m_tablelayoutpanelButtons.TabIndex = 0;
			//
			// m_corecontrolbuttonOk
			//
			m_corecontrolbuttonOk.Location = new Point(10, 0);
			m_corecontrolbuttonOk.Margin = new Padding(10, 0, 0, 0);
			m_corecontrolbuttonOk.Name = "m_corecontrolbuttonOk";
			m_corecontrolbuttonOk.Size = new Size(112, 36);
			m_corecontrolbuttonOk.TabIndex = 0;
			m_corecontrolbuttonOk.Text = "ok";
			m_corecontrolbuttonOk.Click += new EventHandler(Ok_Click);
			//
			// m_corecontrolbuttonCancel
			//
			m_corecontrolbuttonCancel.Location = new Point(132, 0);
			m_corecontrolbuttonCancel.Margin = new Padding(10, 0, 0, 0);
			m_corecontrolbuttonCancel.Name = "m_corecontrolbuttonCancel";
			m_corecontrolbuttonCancel.Size = new Size(112, 36);
			m_corecontrolbuttonCancel.TabIndex = 1;
			m_corecontrolbuttonCancel.Text = "cancel";
			m_corecontrolbuttonCancel.Click += new EventHandler(Cancel_Click);
			//
			// FormGraphic
			//
			AutoScaleDimensions = new SizeF(8F, 20F);
			AutoScaleMode = AutoScaleMode.Font;
			AutoSize = true;
			CancelButton = m_corecontrolbuttonCancel;
			ClientSize = new Size(482, 432);
			Controls.Add(m_tablelayoutpanelMain);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			Name = "FormGraphic";
			StartPosition = FormStartPosition.CenterParent;
			Text = "graphic";
			m_tablelayoutpanelMain.ResumeLayout(false);
			m_tablelayoutpanelMain.PerformLayout();
			m_tablelayoutpanelSettings.ResumeLayout(false);
			m_tablelayoutpanelSettings.PerformLayout();
			m_panelDrvlet.ResumeLayout(false);
			m_panelProgram.ResumeLayout(false);
			((ISupportInitialize)m_pictureboxUser).EndInit();
			m_tablelayoutpanelButtons.ResumeLayout(false);
			m_tablelayoutpanelButtons.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

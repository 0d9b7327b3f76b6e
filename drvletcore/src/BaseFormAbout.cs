/*
 * Serves as the base for an About dialog positioned as a plugin window over the host handle taken
 * from the About object. A derived form calls Initialize after its controls exist. Initialize
 * finds the OK button, picture box and three labels by name, fills them from FormResources and the
 * icon, and hooks Load, VisibleChanged and FormClosing. The window is positioned once, on first
 * becoming visible, and the parenting result is passed to FormCenter.Closing on close. OK runs the
 * derived hook and closes with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
	public class BaseFormAbout:FormCore
	{
		readonly About m_about = null;
		readonly System.Drawing.Icon m_icon = null;

		/// <summary>
		/// Limits positioning to the first visible change.
		/// </summary>
		bool m_blCentered = false;
		bool m_blParentSet = false;
		readonly IntPtr m_intptrApp = IntPtr.Zero;

		CoreControlButton m_corecontrolbuttonOk = null;
		PictureBox m_picturebox = null;
		CoreControlLabel m_corecontrollabelName = null;
		CoreControlLabel m_corecontrollabelVersion = null;
		CoreControlLabel m_corecontrollabelCopyright = null;

		public BaseFormAbout(About a_about,System.Drawing.Icon a_icon)
			: base()
		{
			m_about = a_about;
			m_icon = a_icon;
			m_intptrApp = a_about.IntptrApp;
		}

		[System.Obsolete("Designer only",true)]
		public BaseFormAbout()
		{
		}

		public void Initialize()
		{
			FormClosing += new FormClosingEventHandler(Ui_FormClosing);
			Load += new EventHandler(Ui_Load);
			VisibleChanged += new EventHandler(Ui_VisibleChanged);

			m_corecontrolbuttonOk = this.FindControl<CoreControlButton>("m_corecontrolbuttonOk");
			if(m_corecontrolbuttonOk != null)
			{
				m_corecontrolbuttonOk.Click += new EventHandler(ButtonClick_Ok);
				m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
			}

			m_picturebox = this.FindControl<PictureBox>("m_picturebox");
			if(m_picturebox != null)
			{
				// With no icon the image is null, and the title-bar icon is hidden below.
				m_picturebox.Image = m_icon?.ToBitmap();
			}

			m_corecontrollabelName = this.FindControl<CoreControlLabel>("m_corecontrollabelName");
			if(m_corecontrollabelName != null)
			{
				m_corecontrollabelName.Text = FormResources.String("Title");
			}

			m_corecontrollabelVersion = this.FindControl<CoreControlLabel>("m_corecontrollabelVersion");
			if(m_corecontrollabelVersion != null)
			{
				m_corecontrollabelVersion.Text = FormResources.StringVersion("AboutVersion");
			}

			m_corecontrollabelCopyright = this.FindControl<CoreControlLabel>("m_corecontrollabelCopyright");
			if(m_corecontrollabelCopyright != null)
			{
				m_corecontrollabelCopyright.Text = FormResources.StringCopyright("AboutCopyright",null,"2021");
			}

			Text = FormResources.String("AboutTitle");
			Icon = m_icon;
			ShowIcon = (m_icon != null);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = true;
		}
		
		protected virtual void LoadControls()
		{
		}

		protected virtual void ButtonClicked_Ok()
		{
		}

		void Ui_Load(object sender,EventArgs e)
		{
			Oslib.LogDebug("ui being shown");

			LoadControls();
		}

		void Ui_VisibleChanged(object sender,EventArgs e)
		{
			if(!Visible || m_blCentered == true)
			{
				return;
			}
			m_blCentered = true;

			// The parenting result is kept for FormCenter.Closing.
			m_blParentSet = FormCenter.AsPlugin(this,m_intptrApp);
		}

		void Ui_FormClosing(object sender,FormClosingEventArgs e)
		{
			Oslib.LogDebug("ui closing");

			FormCenter.Closing(this,m_blParentSet);
		}

		void ButtonClick_Ok(object sender,EventArgs e)
		{
			Oslib.LogDebug("OK pressed");

			ButtonClicked_Ok();

			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

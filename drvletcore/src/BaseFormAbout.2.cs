using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    public class BaseFormAbout : FormCore
    {
        readonly About m_about;
        readonly Icon m_icon;
        bool m_blCentered = false;
        bool m_blParentSet = false;
        readonly System.IntPtr m_intptrApp = System.IntPtr.Zero;
        CoreControlButton m_corecontrolbuttonOk;
        PictureBox m_picturebox;
        CoreControlLabel m_corecontrollabelName;
        CoreControlLabel m_corecontrollabelVersion;
        CoreControlLabel m_corecontrollabelCopyright;

        public BaseFormAbout(About a_about, Icon a_icon)
        {
            m_about = a_about;
            m_icon = a_icon;
            m_intptrApp = a_about.IntptrApp;
        }

        /// <summary>
        /// Leaves m_about null and m_intptrApp at IntPtr.Zero.
        /// </summary>
        [System.Obsolete("Designer only", true)]
        public BaseFormAbout() // Dummy constructor required for designer only.
        {
        }

        /// <summary>
        /// Each control is looked up by name, and a missing one is skipped. The picture box gets
        /// the icon as a bitmap, or null when there is no icon, and ShowIcon follows whether an
        /// icon was given.
        /// </summary>
        public void Initialize()
        {
            this.FormClosing += Ui_FormClosing;
            this.Load += Ui_Load;
            this.VisibleChanged += Ui_VisibleChanged;

            // Load controls.
            m_corecontrolbuttonOk = this.FindControl<CoreControlButton>("m_corecontrolbuttonOk");
            if (m_corecontrolbuttonOk != null)
            {
                m_corecontrolbuttonOk.Click += ButtonClick_Ok;
                m_corecontrolbuttonOk.Text = FormResources.String("ButtonOk");
            }

            m_picturebox = this.FindControl<PictureBox>("m_picturebox");
            if (m_picturebox != null)
            {
                m_picturebox.Image = m_icon?.ToBitmap();
            }

            m_corecontrollabelName = this.FindControl<CoreControlLabel>("m_corecontrollabelName");
            if (m_corecontrollabelName != null)
            {
                m_corecontrollabelName.Text = FormResources.String("Title");
            }

            m_corecontrollabelVersion = this.FindControl<CoreControlLabel>("m_corecontrollabelVersion");
            if (m_corecontrollabelVersion != null)
            {
                m_corecontrollabelVersion.Text = FormResources.StringVersion("AboutVersion");
            }

            m_corecontrollabelCopyright = this.FindControl<CoreControlLabel>("m_corecontrollabelCopyright");
            if (m_corecontrollabelCopyright != null)
            {
                m_corecontrollabelCopyright.Text = FormResources.StringCopyright("AboutCopyright", null, "2021");
            }

            // Load other things.
            this.Text = FormResources.String("AboutTitle");

            this.Icon = m_icon;
            this.ShowIcon = (m_icon != null);
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = true;
        }

        protected virtual void LoadControls()
        {
        }

        protected virtual void ButtonClicked_Ok()
        {
        }

        void Ui_Load(object sender, System.EventArgs e)
        {
            string szMsg = "ui being shown";
            Oslib.LogDebug(in szMsg);

            LoadControls();
        }

        /// <summary>
        /// Placement happens once, the first time the form becomes visible, and its result is kept
        /// for Closing.
        /// </summary>
        void Ui_VisibleChanged(object sender, System.EventArgs e)
        {
            if (!this.Visible || m_blCentered)
            {
                return;
            }

            m_blCentered = true;
            m_blParentSet = FormCenter.AsPlugin(this, m_intptrApp);
        }

        /// <summary>
        /// Every close reason is let through; the only step is releasing the placement with the
        /// stored flag.
        /// </summary>
        void Ui_FormClosing(object sender, FormClosingEventArgs e)
        {
            {
                string szMsg = "ui closing";
                Oslib.LogDebug(in szMsg);
            }

            FormCenter.Closing(this, m_blParentSet);
        }

        void ButtonClick_Ok(object sender, System.EventArgs e)
        {
            {
                string szMsg = "OK pressed";
                Oslib.LogDebug(in szMsg);
            }

            ButtonClicked_Ok();

            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}

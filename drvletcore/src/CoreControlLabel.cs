using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded label, with one text and background colour pair for the enabled look and one
    /// for the disabled look.
    /// </summary>
    public class CoreControlLabel : Label
    {
        /// <summary>
        /// A text and background colour pair; it is replaced as a whole.
        /// </summary>
        public class ColorInfo
        {
            public Color Text { get; set; }
            public Color Background { get; set; }
        }

        private ColorInfo m_colorinfoNormal = new ColorInfo { Text = BrandingColors.DarkGray, Background = Color.Transparent };
        private ColorInfo m_colorinfoDisabled = new ColorInfo { Text = BrandingColors.DisabledText, Background = Color.Transparent };

        public CoreControlLabel()
        {
            ApplyColors();
        }

        public ColorInfo ColorNormal
        {
            get { return m_colorinfoNormal; }
            set { m_colorinfoNormal = value ?? new ColorInfo(); ApplyColors(); }
        }

        public ColorInfo ColorDisabled
        {
            get { return m_colorinfoDisabled; }
            set { m_colorinfoDisabled = value ?? new ColorInfo(); ApplyColors(); }
        }

        private void ApplyColors()
        {
            ColorInfo colorinfo = Enabled ? m_colorinfoNormal : m_colorinfoDisabled;
            ForeColor = colorinfo.Text;
            BackColor = colorinfo.Background;
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            ApplyColors();
            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Enabled)
            {
                base.OnPaint(e);
                return;
            }
            // Windows draws disabled label text embossed; the disabled colour is drawn instead.
            e.Graphics.Clear(m_colorinfoDisabled.Background == Color.Transparent ? (Parent?.BackColor ?? SystemColors.Control) : m_colorinfoDisabled.Background);
            FormCore.DrawDisabledText(this, e, m_colorinfoDisabled.Text);
        }
    }
}

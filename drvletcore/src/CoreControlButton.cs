/*
 * Gives a Button the branded flat teal colours, and when it is disabled repaints its face in the
 * disabled background with text drawn by FormCore.DrawDisabledText.
 */
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded button: flat, teal with light text; grey with the disabled text colour when
    /// disabled.
    /// </summary>
    public class CoreControlButton : Button
    {
        public CoreControlButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = BrandingColors.DarkTealDarker;
            FlatAppearance.MouseOverBackColor = BrandingColors.LightTeal;
            FlatAppearance.MouseDownBackColor = BrandingColors.DarkTealDarker;
            BackColor = BrandingColors.DarkTeal;
            ForeColor = BrandingColors.DarkTealOpposite;
            UseVisualStyleBackColor = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The clear runs after base.OnPaint, so the system's greyed rendering is wiped and
            // only the branded disabled look remains.
            if (!Enabled)
            {
                e.Graphics.Clear(BrandingColors.DisabledBackground);
                FormCore.DrawDisabledText(this, e, BrandingColors.DisabledTextOnDisabledBackground);
            }
        }
    }
}

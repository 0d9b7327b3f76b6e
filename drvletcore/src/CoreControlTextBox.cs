/*
 * Gives a TextBox a single border and dark grey text. Each enable change swaps between the window
 * background with dark grey text and light grey with its matching disabled text.
 */
using System;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded text box: the branded disabled colours.
    /// </summary>
    public class CoreControlTextBox : TextBox
    {
        public CoreControlTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
            ForeColor = BrandingColors.DarkGray;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            BackColor = Enabled ? System.Drawing.SystemColors.Window : BrandingColors.LightGray;
            ForeColor = Enabled ? BrandingColors.DarkGray : BrandingColors.DisabledTextOnLightGray;
            base.OnEnabledChanged(e);
        }
    }
}

using System;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded radio button: dark grey text, the disabled text colour when disabled.
    /// </summary>
    public class CoreControlRadioButton : RadioButton
    {
        public CoreControlRadioButton()
        {
            ForeColor = BrandingColors.DarkGray;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            ForeColor = Enabled ? BrandingColors.DarkGray : BrandingColors.DisabledText;
            base.OnEnabledChanged(e);
        }
    }
}

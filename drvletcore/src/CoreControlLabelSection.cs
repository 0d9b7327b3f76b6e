using System.Drawing;

namespace drvletcore
{
    /// <summary>
    /// The heading of a group of settings: bold teal text.
    /// </summary>
    public class CoreControlLabelSection : CoreControlLabel
    {
        public CoreControlLabelSection()
        {
            Font = new Font(Font, FontStyle.Bold);
            ColorNormal = new ColorInfo { Text = BrandingColors.DarkTeal, Background = Color.Transparent };
        }
    }
}

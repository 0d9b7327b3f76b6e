/*
 * Sets the branded look once, in the constructor: a white borderless background, teal column
 * headers, light grey alternate rows and grid lines, light teal selection with black text, and no
 * row headers.
 */
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded grid: teal headers, light grey alternate rows, no row headers.
    /// </summary>
    public class CoreControlDataGridView : DataGridView
    {
        public CoreControlDataGridView()
        {
            BackgroundColor = Color.White;
            BorderStyle = BorderStyle.None;
            // Without this, the header cell colours are ignored in favour of the visual-style
            // headers.
            EnableHeadersVisualStyles = false;
            RowHeadersVisible = false;
            ColumnHeadersDefaultCellStyle.BackColor = BrandingColors.DarkTeal;
            ColumnHeadersDefaultCellStyle.ForeColor = BrandingColors.DarkTealOpposite;
            AlternatingRowsDefaultCellStyle.BackColor = BrandingColors.LightGray;
            DefaultCellStyle.SelectionBackColor = BrandingColors.LightTeal;
            DefaultCellStyle.SelectionForeColor = Color.Black;
            GridColor = BrandingColors.LightGray;
        }
    }
}

/*
 * Lays out a fixed white dialog with a zoomed 64-pixel picture spanning three rows beside three
 * labels, and one OK button that both accepts and cancels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The core's About dialog of a drvlet: its picture, name, version, copyright and an OK
    /// button, the named controls that BaseFormAbout fills.
    /// </summary>
    public class FormAbout : BaseFormAbout
    {
        public FormAbout(About a_about, Icon a_icon)
            : base(a_about, a_icon)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            TableLayoutPanel tablelayoutpanel = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 4, Padding = new Padding(12), Dock = DockStyle.Fill };
            PictureBox picturebox = new PictureBox { Name = "m_picturebox", SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(64, 64), Margin = new Padding(0, 0, 12, 0) };
            CoreControlLabel corecontrollabelName = new CoreControlLabel { Name = "m_corecontrollabelName", AutoSize = true };
            corecontrollabelName.Font = new Font(corecontrollabelName.Font, FontStyle.Bold);
            CoreControlLabel corecontrollabelVersion = new CoreControlLabel { Name = "m_corecontrollabelVersion", AutoSize = true };
            CoreControlLabel corecontrollabelCopyright = new CoreControlLabel { Name = "m_corecontrollabelCopyright", AutoSize = true };
            CoreControlButton corecontrolbuttonOk = new CoreControlButton { Name = "m_corecontrolbuttonOk", AutoSize = true, MinimumSize = new Size(80, 28), Anchor = AnchorStyles.Right };

            tablelayoutpanel.Controls.Add(picturebox, 0, 0);
            tablelayoutpanel.SetRowSpan(picturebox, 3);
            tablelayoutpanel.Controls.Add(corecontrollabelName, 1, 0);
            tablelayoutpanel.Controls.Add(corecontrollabelVersion, 1, 1);
            tablelayoutpanel.Controls.Add(corecontrollabelCopyright, 1, 2);
            tablelayoutpanel.Controls.Add(corecontrolbuttonOk, 1, 3);

            Controls.Add(tablelayoutpanel);
            AcceptButton = corecontrolbuttonOk;
            CancelButton = corecontrolbuttonOk;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            BackColor = Color.White;
        }
    }
}

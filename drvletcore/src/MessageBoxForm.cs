/*
 * Builds a fixed-border dialog that shows an optional picture, a wrapping text label and a
 * right-aligned row of buttons. One array of dialog results drives the whole button row: Results
 * fixes the order, DefaultDialogResult picks the accept button from that same array, and
 * ButtonText takes each label from FormResources. Closing by a button returns that button's
 * DialogResult, because WinForms closes the form with it. After the form is shown, a handler
 * focuses the accept button. When a modal box has no Owner but does have an external window
 * handle, the handler also repositions the box by that window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The branded message box behind MessageBox and MessageBoxModaless: an icon (or a bitmap),
    /// the text, and the buttons of a MessageBoxButtons choice with the core's button texts.
    /// </summary>
    public class MessageBoxForm : FormCore
    {
        /// <summary>
        /// Window handle used only for a modal box without an Owner; IntPtr.Zero means there is
        /// none, and the form then keeps its screen-centred start.
        /// </summary>
        private readonly IntPtr m_intptrExternal;
        private readonly bool m_blModal;

        /// <summary>
        /// The results of the buttons, in the order shown.
        /// </summary>
        private static DialogResult[] Results(MessageBoxButtons a_messageboxbuttons)
        {
            // The array order is the left-to-right button order, and index 0, 1 and 2 correspond
            // to Button1, Button2 and Button3. MessageBoxButtons.OK, and any value not listed,
            // falls to a single OK button.
            switch (a_messageboxbuttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                default: return new[] { DialogResult.OK };
            }
        }

        /// <summary>
        /// The result of the default button: what the user gets by accepting the box as it opens.
        /// </summary>
        public static DialogResult DefaultDialogResult(MessageBoxButtons a_messageboxbuttons, MessageBoxDefaultButton a_messageboxdefaultbutton)
        {
            DialogResult[] adialogresult = Results(a_messageboxbuttons);
            // Button3 gives index 2 and Button2 gives 1. Any other value gives 0.
            int iDefault = a_messageboxdefaultbutton == MessageBoxDefaultButton.Button3 ? 2 : a_messageboxdefaultbutton == MessageBoxDefaultButton.Button2 ? 1 : 0;
            // The index is clamped to the last button. For example, YesNo with Button3 gives index
            // 2, which is clamped to Length - 1 = 1, so the result is No.
            return adialogresult[Math.Min(iDefault, adialogresult.Length - 1)];
        }

        private static string ButtonText(DialogResult a_dialogresult)
        {
            MessageBox.ButtonText buttontext;
            switch (a_dialogresult)
            {
                case DialogResult.Cancel: buttontext = MessageBox.ButtonText.Cancel; break;
                case DialogResult.Yes: buttontext = MessageBox.ButtonText.Yes; break;
                case DialogResult.No: buttontext = MessageBox.ButtonText.No; break;
                case DialogResult.Abort: buttontext = MessageBox.ButtonText.Abort; break;
                case DialogResult.Retry: buttontext = MessageBox.ButtonText.Retry; break;
                case DialogResult.Ignore: buttontext = MessageBox.ButtonText.Ignore; break;
                default: buttontext = MessageBox.ButtonText.Ok; break;
            }
            // The resource key is "Button" plus the enum name; for example, DialogResult.Retry
            // looks up "ButtonRetry". OK, and every result not listed, reads the Ok text.
            return FormResources.String("Button" + buttontext);
        }

        private static Image IconImage(MessageBoxIcon a_messageboxicon)
        {
            switch (a_messageboxicon)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Warning: return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Information: return SystemIcons.Information.ToBitmap();
                case MessageBoxIcon.Question: return SystemIcons.Question.ToBitmap();
                // No image is returned for None, or for any value not listed, so the form then
                // adds no picture.
                default: return null;
            }
        }

        /// <summary>
        /// A modal box goes over its owner or the external window; a modeless one stays on top.
        /// </summary>
        public MessageBoxForm(string a_szText, string a_szCaption, MessageBoxButtons a_messageboxbuttons, MessageBoxIcon a_messageboxicon,
            MessageBoxDefaultButton a_messageboxdefaultbutton, IntPtr a_intptrExternal, Bitmap a_bitmap, bool a_blModal)
        {
            m_intptrExternal = a_intptrExternal;
            m_blModal = a_blModal;
            // The caption falls back to the core's message box caption, and then to an empty
            // string.
            Text = a_szCaption ?? FormResources.MessageBoxCaption ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            // A modeless box gets a taskbar entry and stays on top, because no owner window keeps
            // it in front.
            ShowInTaskbar = !a_blModal;
            TopMost = !a_blModal;
            // GrowAndShrink makes the form take the size of the layout panel, so the text and the
            // buttons decide the size of the box.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;

            TableLayoutPanel tablelayoutpanel = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 2, Padding = new Padding(12), Dock = DockStyle.Fill };
            // A supplied bitmap takes precedence over the icon.
            Image image = (Image)a_bitmap ?? IconImage(a_messageboxicon);
            if (image != null)
            {
                tablelayoutpanel.Controls.Add(new PictureBox { Name = "m_picturebox", Image = image, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(0, 0, 12, 0) }, 0, 0);
            }
            // A height of 0 in MaximumSize leaves the height unlimited, so text wider than 480
            // pixels wraps onto more lines.
            tablelayoutpanel.Controls.Add(new CoreControlLabel { Name = "m_corecontrollabelText", Text = a_szText ?? "", AutoSize = true, MaximumSize = new Size(480, 0) }, 1, 0);

            // Anchoring to the right keeps the button row at the right edge of its spanning cell.
            FlowLayoutPanel flowlayoutpanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, Anchor = AnchorStyles.Right, Margin = new Padding(0, 12, 0, 0) };
            DialogResult[] adialogresult = Results(a_messageboxbuttons);
            DialogResult dialogresultDefault = DefaultDialogResult(a_messageboxbuttons, a_messageboxdefaultbutton);
            List<CoreControlButton> lcorecontrolbutton = new List<CoreControlButton>();
            foreach (DialogResult dialogresult in adialogresult)
            {
                CoreControlButton corecontrolbutton = new CoreControlButton { Name = "m_corecontrolbutton" + dialogresult, Text = ButtonText(dialogresult), DialogResult = dialogresult, AutoSize = true, MinimumSize = new Size(80, 28) };
                lcorecontrolbutton.Add(corecontrolbutton);
                // The default result is taken from the same array, so exactly one button becomes
                // the AcceptButton, which the Enter key presses.
                if (dialogresult == dialogresultDefault)
                {
                    AcceptButton = corecontrolbutton;
                }
                // Escape presses the Cancel button. When there is a single button, that button
                // serves as the cancel button too. YesNo and AbortRetryIgnore get no CancelButton.
                if (dialogresult == DialogResult.Cancel || adialogresult.Length == 1)
                {
                    CancelButton = corecontrolbutton;
                }
            }
            flowlayoutpanel.Controls.AddRange(lcorecontrolbutton.ToArray());
            tablelayoutpanel.Controls.Add(flowlayoutpanel, 0, 1);
            tablelayoutpanel.SetColumnSpan(flowlayoutpanel, 2);
            Controls.Add(tablelayoutpanel);

            // The Shown handler runs once the handle exists and auto-sizing has finished, so
            // Handle, Width and Height are final when they are passed to GetCenterLocation.
            Shown += (a_object, a_eventargs) =>
            {
                (AcceptButton as Control)?.Focus();
                // A box with an Owner, a modeless box, or a box without an external window keeps
                // its CenterScreen position.
                if (m_blModal && Owner == null && m_intptrExternal != IntPtr.Zero)
                {
                    Location = Oslib.GetCenterLocation(Handle, Width, Height, m_intptrExternal, true);
                }
            };
        }
    }
}

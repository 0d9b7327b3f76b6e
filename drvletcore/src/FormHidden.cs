using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The invisible modal helper of FormCore.ModalShowDialog: it holds its owner modal while the
    /// window of another process (a drvlet's settings or About dialog) is up, hands the owner's
    /// mouse clicks on to that window, and ends when ModalClose closes it.
    /// </summary>
    public class FormHidden : Form
    {
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;

        private IntPtr m_intptrExternal = IntPtr.Zero;

        public FormHidden()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-32000, -32000);
            Size = new Size(1, 1);
            Opacity = 0;
        }

        /// <summary>
        /// Blocks the owner until Close; the title names the external window it waits for.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window a_owner, IntPtr a_intptrExternal, string a_szTitle)
        {
            m_intptrExternal = a_intptrExternal;
            Text = a_szTitle ?? "";
            return ShowDialog(a_owner);
        }

        /// <summary>
        /// Ends the modal wait from any thread; a_blCancel tells the owner it was cancelled.
        /// </summary>
        public void Close(bool a_blCancel)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Close(a_blCancel)));
                return;
            }
            DialogResult = a_blCancel ? DialogResult.Cancel : DialogResult.OK;
            Close();
        }

        /// <summary>
        /// A message of the owner: mouse clicks go on to the external window.
        /// </summary>
        public void WndProc(Message a_message)
        {
            if (m_intptrExternal != IntPtr.Zero && (a_message.Msg == WM_LBUTTONDOWN || a_message.Msg == WM_LBUTTONUP))
            {
                NativeMethods.SendMessage(m_intptrExternal, a_message.Msg, a_message.WParam.ToInt32(), a_message.LParam.ToInt32());
            }
        }
    }
}

/*
 * Base class for the program's forms that keeps a shared list of every shown, not-yet-closed
 * instance, so StopAll can close them all, and keeps each form's right-to-left setting in step
 * with the UI language. The constructor hooks Shown, Layout and FormClosed. Shown adds the form to
 * the list, or closes it at once while a stop is in effect, and FormClosed removes it. The stop
 * flag set by StopAll stays set until StopReset clears it, so forms shown in between close
 * themselves. It also runs a modal dialog through a FormHidden instance that WndProc feeds with
 * this form's messages, and offers static helpers for tooltips, disabled text and text length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
namespace drvletcore
{
    [TypeDescriptionProvider(typeof(AbstractControlDescriptionProvider<FormCore, Form>))]
    public abstract class FormCore : Form
    {
        /// <summary>
        /// Forms that have been shown and not yet closed or popped by StopAll. It is guarded by
        /// locking the list itself, because the Shown and FormClosed handlers and StopAll all
        /// change it.
        /// </summary>
        static readonly List<FormCore> ms_lformcore = new List<FormCore>();
        /// <summary>
        /// StopAll sets this and only StopReset clears it. While it is set, FormCore_Shown closes a
        /// newly shown form instead of registering it.
        /// </summary>
        static bool ms_blStopAll = false;
        /// <summary>
        /// A single ToolTip component shared by every SetToolTip call, so a later call replaces the
        /// text an earlier one gave the same control.
        /// </summary>
        static readonly ToolTip ms_tooltip = new ToolTip();
        /// <summary>
        /// This is non-null only while ModalShowDialog is running. WndProc and ModalClose read it,
        /// and volatile makes a write on one thread visible to a read on another.
        /// </summary>
        volatile FormHidden m_formhidden;
        /// <summary>
        /// StopAll calls this on the form's own thread through Invoke, and FormCore_Shown calls it
        /// when a stop is in effect. The base version logs and closes, and overrides can add work
        /// before closing.
        /// </summary>
        protected virtual void Stop()
        {
            string szMessage = "formcore - " + Name + " was forced closed"; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 29; Oslib.LogDebug(szMessage, szFile, iLine);
            Close();
        }
        /// <summary>
        /// A form joins the shared list only when Shown fires, not here, so a form that is
        /// constructed but never shown is never reached by StopAll.
        /// </summary>
        public FormCore()
        {
            Layout += new LayoutEventHandler(FormCore_Layout);
            Shown += new EventHandler(FormCore_Shown);
            FormClosed += new FormClosedEventHandler(FormCore_FormClosed);
        }
        /// <summary>
        /// Reads the UI language direction and applies it to a Form or a ToolStripDropDown; any
        /// other control only gets an error logged. It writes only when the current value differs,
        /// which matters because Layout calls this on every layout pass.
        /// </summary>
        public static void CheckRtl(Control a_control)
        {
            RightToLeft rtl = CfgmgrDataLanguage.LangUiIsRtl(null) ? RightToLeft.Yes : RightToLeft.No;
            Form form = a_control as Form;
            if (null != form)
            {
                if (form.RightToLeft != rtl)
                {
                    // For a Form, RightToLeft alone does not mirror the layout; RightToLeftLayout
                    // must also be true to mirror the form's contents.
                    form.RightToLeftLayout = RightToLeft.Yes == rtl;
                    form.RightToLeft = rtl;
                }
            }
            else
            {
                ToolStripDropDown dropdown = a_control as ToolStripDropDown;
                if (null != dropdown)
                {
                    if (dropdown.RightToLeft != rtl)
                    {
                        dropdown.RightToLeft = rtl;
                    }
                }
                else
                {
                    string szMessage = "not a control we support doing left-to-right on"; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 84; Oslib.LogError(szMessage, szFile, iLine);
                }
            }
        }
        /// <summary>
        /// After this, newly shown forms register in the list again instead of closing themselves.
        /// </summary>
        public static void StopReset()
        {
            string szMessage = "reset stop flag"; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 92; Oslib.LogDebug(szMessage, szFile, iLine);
            ms_blStopAll = false;
        }
        /// <summary>
        /// Each pass pops the last form from the list under the lock, then invokes Stop on it
        /// outside the lock. Stop's Close raises FormClosed on the UI thread, and that handler
        /// takes the same lock. Holding the lock while Invoke waits for that thread would therefore
        /// deadlock. The loop ends only when the list is empty.
        /// </summary>
        public static void StopAll()
        {
            string szMessage = "stopping all forms"; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 101; Oslib.LogDebug(szMessage, szFile, iLine);
            for (; ; )
            {
                FormCore formcore;
                lock (ms_lformcore)
                {
                    // The flag is set under the lock. A form being shown concurrently is either
                    // added before the next pop, and so is closed, or sees the flag and stops
                    // itself.
                    ms_blStopAll = true;
                    if (0 == ms_lformcore.Count)
                    {
                        szMessage = "formcore - no forms to close"; szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; iLine = 118; Oslib.LogDebug(szMessage, szFile, iLine);
                        break;
                    }
                    // Forms are taken newest first: with the list [A, B, C], C is closed, then B,
                    // then A. Removing the form here makes its later FormClosed Remove find
                    // nothing.
                    formcore = ms_lformcore[ms_lformcore.Count - 1];
                    ms_lformcore.RemoveAt(ms_lformcore.Count - 1);
                    szMessage = "formcore - will close: " + formcore.Name; szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; iLine = 135; Oslib.LogDebug(szMessage, szFile, iLine);
                }
                try
                {
                    szMessage = "formcore - tell it to close: " + formcore.Name; szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; iLine = 146; Oslib.LogDebug(szMessage, szFile, iLine);
                    // Invoke blocks until Stop has run on the form's UI thread. It throws if the
                    // form's handle no longer exists, for example after the user closed the form,
                    // and the catch below logs that and moves on.
                    formcore.Invoke((MethodInvoker)delegate
                    {
                        formcore.Stop();
                    });
                    Thread.Sleep(100);
                    szMessage = "formcore - done waiting"; szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; iLine = 154; Oslib.LogDebug(szMessage, szFile, iLine);
                }
                catch (Exception e)
                {
                    szMessage = "formcore - unable to tell form to close, maybe user closed it: " + e.Message; szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; iLine = 158; Oslib.LogError(szMessage, szFile, iLine);
                }
            }
            szMessage = "stopped all forms"; szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; iLine = 162; Oslib.LogInfo(szMessage, szFile, iLine);
        }
        /// <summary>
        /// Creates a FormHidden and shows it with this form as owner, passing the handle and title
        /// along. Once ShowDialog returns, it closes and disposes it, clears the field and brings
        /// this form back on top through FormCenter.
        /// </summary>
        public void ModalShowDialog(IntPtr a_intptr, string a_szTitle = null)
        {
            m_formhidden = new FormHidden();
            m_formhidden?.ShowDialog(this, a_intptr, a_szTitle);

            m_formhidden?.Close(false);
            m_formhidden?.Dispose();
            // Once the field is cleared, WndProc stops forwarding messages and ModalClose does
            // nothing.
            m_formhidden = null;

            FormCenter.PutOnTop(this);
        }
        /// <summary>
        /// Closes the running modal FormHidden; when no dialog is active, the field is null and
        /// nothing happens.
        /// </summary>
        public void ModalClose()
        {
            m_formhidden?.Close(false);
        }
        /// <summary>
        /// Applies the same tip text to the control and, recursively, to every descendant, so
        /// hovering any child shows the tip.
        /// </summary>
        public static void SetToolTip(Control a_control, string a_szText)
        {
            ms_tooltip.SetToolTip(a_control, a_szText);
            if (!a_control.HasChildren)
            {
                return;
            }
            foreach (Control control in a_control.Controls)
            {
                SetToolTip(control, a_szText);
            }
        }
        /// <summary>
        /// Maps the nine ContentAlignment values to TextRenderer flags; for example, MiddleRight
        /// becomes VerticalCenter | Right. Any other value gives Default, which TextRenderer treats
        /// as top-left.
        /// </summary>
        private static TextFormatFlags ContentAlignmentToTextFormat(ContentAlignment alignment)
        {
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    return TextFormatFlags.Top | TextFormatFlags.Left;
                case ContentAlignment.MiddleLeft:
                    return TextFormatFlags.VerticalCenter | TextFormatFlags.Left;
                case ContentAlignment.BottomLeft:
                    return TextFormatFlags.Bottom | TextFormatFlags.Left;
                case ContentAlignment.TopCenter:
                    return TextFormatFlags.Top | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.MiddleCenter:
                    return TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.BottomCenter:
                    return TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.TopRight:
                    return TextFormatFlags.Top | TextFormatFlags.Right;
                case ContentAlignment.MiddleRight:
                    return TextFormatFlags.VerticalCenter | TextFormatFlags.Right;
                case ContentAlignment.BottomRight:
                    return TextFormatFlags.Bottom | TextFormatFlags.Right;
                default:
                    return TextFormatFlags.Default;
            }
        }
        /// <summary>
        /// Draws the control's text in the given color. It honours a Label's or Button's alignment
        /// and mnemonic setting; any other control is drawn top-left with its text unchanged.
        /// </summary>
        public static void DrawDisabledText(Control control, PaintEventArgs e, System.Drawing.Color color)
        {
            bool useMnemonic = false;
            ContentAlignment textAlign = ContentAlignment.TopLeft;
            Label? label = control as Label;
            if (null != label)
            {
                useMnemonic = label.UseMnemonic;
                textAlign = label.TextAlign;
            }
            else
            {
                Button? button = control as Button;
                if (null != button)
                {
                    useMnemonic = button.UseMnemonic;
                    textAlign = button.TextAlign;
                }
            }
            string text = control.Text;
            if (useMnemonic)
            {
                // Only the first '&' is removed: "&Save" draws "Save", and "A&&B" draws "A&B".
                int index = text.IndexOf('&');
                if (index >= 0)
                {
                    text = text.Remove(index, 1);
                }
            }
            // NoClipping lets text that is longer than the rectangle be drawn past its edge.
            TextFormatFlags flags = TextFormatFlags.NoClipping | ContentAlignmentToTextFormat(textAlign);
            Rectangle rect = control.ClientRectangle;
            if (0 < rect.Height)
            {
                // Shrinks a positive height by one pixel; a zero height stays zero, so the
                // rectangle never gets a negative height.
                rect.Height--;
            }
            TextRenderer.DrawText(e.Graphics, text, control.Font, rect, color, flags);
        }
        protected void PutIntoView()
        {
            FormCenter.PutIntoView(this);
        }
        /// <summary>
        /// Returns true when the text fits within a_iMaxLength. Otherwise it returns false, and
        /// when a_blFix is set it first cuts the text to that length. For example, with a limit of
        /// 5, "abcdefg" becomes "abcde".
        /// </summary>
        protected static bool ValidateLength(TextBox a_textbox, int a_iMaxLength, bool a_blFix = true)
        {
            if (a_textbox.Text.Length <= a_iMaxLength)
            {
                return true;
            }
            if (a_blFix)
            {
                // Assigning Text resets the caret, so the position is saved first and restored
                // afterwards.
                int iSelect = a_textbox.SelectionStart;
                a_textbox.Text = a_textbox.Text.Substring(0, a_iMaxLength);
                a_textbox.SelectionStart = iSelect;
            }
            return false;
        }
        protected override void WndProc(ref Message m)
        {
            // While a modal dialog is active, FormHidden sees each message before the base
            // handling. It receives a copy of the struct, so it cannot change what base.WndProc
            // gets.
            m_formhidden?.WndProc(m);
            base.WndProc(ref m);
        }
        void FormCore_Layout(object? sender, LayoutEventArgs e)
        {
            CheckRtl(this);
        }
        /// <summary>
        /// If a stop is in effect, the form closes at once and is never added to the list;
        /// otherwise it registers under the lock.
        /// </summary>
        void FormCore_Shown(object? sender, EventArgs e)
        {
            if (ms_blStopAll)
            {
                string szMessage = "formcore - already stopping, tell it to close: " + Name; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 372; Oslib.LogInfo(szMessage, szFile, iLine);
                Stop();
            }
            else
            {
                lock (ms_lformcore)
                {
                    ms_lformcore.Add(this);
                    string szMessage = "formcore - shown: " + Name; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 381; Oslib.LogDebug(szMessage, szFile, iLine);
                }
            }
        }
        void FormCore_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // If StopAll has already popped this form, Remove finds nothing and the list is
            // unchanged.
            lock (ms_lformcore)
            {
                ms_lformcore.Remove(this);
                string szMessage = "formcore - closed: " + Name; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormCore.cs"; int iLine = 396; Oslib.LogDebug(szMessage, szFile, iLine);
            }
        }
    }
}

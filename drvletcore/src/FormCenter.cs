/*
 * Centers WinForms windows on the desktop, over another form, or over an external window handle,
 * then brings them to the front. The entry points forward to OnDesktop or OnExternalWindow, which
 * get a location from Oslib and finish with PutOnTop. The returned boolean tells whether the form
 * was reparented, and Closing takes that value to clear the parent again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace drvletcore
{
    public class FormCenter
    {
        public static bool AsAppUi(Form a_form)
        {
            return OnDesktop(a_form);
        }

        public static bool AsDriverextUi(Form a_form, IntPtr a_intptrApp, bool? a_blMakeParent)
        {
            // A null a_blMakeParent counts as true, so only an explicit false skips reparenting.
            return OnExternalWindow(a_form, a_intptrApp, a_blMakeParent != false);
        }

        public static bool AsPlugin(Form a_form, IntPtr a_intptrCfgmgr)
        {
            return OnExternalWindow(a_form, a_intptrCfgmgr, false);
        }

        public static bool OnDesktop(Form a_form)
        {
            if (a_form == null)
                return false;

            // A form that already has a parent control keeps its location and is only brought to
            // the front.
            if (a_form.Parent == null) { 
                a_form.Location = Oslib.GetCenterLocationOnDesktop(a_form.Handle, a_form.Size.Width, a_form.Size.Height);
            }

            PutOnTop(a_form);
            // Always false, since no reparenting happens here.
            return false;
        }

        public static bool OnForm(Form a_form, Form a_formOver)
        {
            if (a_form == null)
                return false;

            a_form.Location = Oslib.GetCenterLocation(a_form.Handle, a_form.Size.Width, a_form.Size.Height, a_formOver.Handle, false);
            PutOnTop(a_form);

            return false;
        }

        public static bool OnExternalWindow(System.Windows.Forms.Form a_form, IntPtr a_intptrExternal, bool a_blSetParent)
        {
            if (a_form == null)
                return false;

            a_form.Location = Oslib.GetCenterLocation(a_form.Handle, a_form.Size.Width, a_form.Size.Height, a_intptrExternal, a_blSetParent);
            PutOnTop(a_form);

            return a_blSetParent;
        }

        public static bool OnExternalWindowRelative(Form a_form, IntPtr a_intptrExternal, int a_iX, int a_iY, bool a_blSetParent)
        {
            if (a_form == null)
                return false;

            a_form.StartPosition = FormStartPosition.Manual;
            a_form.Location = Oslib.GetRelativeLocation(a_form.Handle, a_form.Size.Width, a_form.Size.Height, a_intptrExternal, a_iX, a_iY, a_blSetParent);

            // When the computed location equals the raw offsets, StartPosition is switched to
            // CenterParent.
            if (a_form.Left == a_iX && a_form.Top == a_iY)
                a_form.StartPosition = FormStartPosition.CenterParent;

            PutOnTop(a_form);

            return a_blSetParent;
        }

        public static void Closing(Form a_form, bool a_blParentSet)
        {
            if (a_blParentSet) { 
                // An IntPtr.Zero parent detaches the form from the external window it was attached
                // to.
                Oslib.SetWindowParent(a_form.Handle, IntPtr.Zero);
            }
        }

        public static void PutIntoView(System.Windows.Forms.Form a_form)
        {
            Point pt = Oslib.GetCenterLocation(a_form.Handle, a_form.Size.Width, a_form.Size.Height, a_form.Handle, false);

            // The form moves only when the computed Y differs by more than 4 pixels, e.g. current
            // 100 and computed 103 stays, 105 moves; X differences alone never trigger a move.
            if (pt.Y > a_form.Location.Y + 4 || pt.Y < a_form.Location.Y - 4)
                a_form.Location = pt;
        }

        public static void PutOnTop(System.Windows.Forms.Form a_form)
        {
            if (a_form == null)
                return;

            // The maximized state is captured first so it can be restored after the TopMost
            // toggle.
            bool blMaximized = a_form.WindowState == FormWindowState.Maximized;

            // Setting TopMost on and then off raises the form above other windows without leaving
            // it permanently topmost.
            a_form.TopMost = true;
            a_form.Update();
            a_form.TopMost = false;

            if (blMaximized)
                a_form.WindowState = FormWindowState.Maximized;

            a_form.Activate();
        }
    }
}

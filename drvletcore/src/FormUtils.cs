/*
 * Windows Forms helpers. They disable the leaf controls under a container, decide from the scanner
 * configuration whether it is read-only in admin mode, and sweep simulated mouse moves over the
 * taskbar notification area windows before asking the tray to repaint. A FindControl extension
 * looks up a uniquely named descendant of a given type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace drvletcore
{
    public class FormUtils
    {
        /// <summary>
        /// Only leaf controls, those with no children, are disabled; containers stay enabled. Skip
        /// entries are compared by reference against leaves only, so a skipped container does not
        /// protect its children.
        /// </summary>
        public static void DisableChildren(Control a_control, List<Control>? a_lcontrolSkip = null)
        {
            if (a_control.HasChildren)
            {
                foreach (Control control in a_control.Controls)
                {
                    DisableChildren(control, a_lcontrolSkip);
                }
            }
            else
            {
                if (null != a_lcontrolSkip)
                {
                    foreach (Control control in a_lcontrolSkip)
                    {
                        if (control == a_control)
                        {
                            return;
                        }
                    }
                }
                a_control.Enabled = false;
            }
        }
        /// <summary>
        /// Returns false whenever admin mode is not on. Otherwise it returns the scanner's
        /// "readonly" value, and any failure to open the configuration or load the scanner, or a
        /// scanner count other than exactly one, returns a_blDefault.
        /// </summary>
        public static bool IsScannerReadOnly(string? a_szModelDir = null, bool a_blDefault = true)
        {
            if (Oslib.AdminModeSetting.on != Oslib.AdminMode())
            {
                return false;
            }

            {
                // A null or empty argument falls back to the configured model directory.
                string szModelDir = !string.IsNullOrEmpty(a_szModelDir) ? a_szModelDir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir);
                CfgmgrData cfgmgrdata = new CfgmgrData();
                string szStatus = cfgmgrdata.Open("");
                if (!Oslib.XmlIsStatusSuccess(szStatus))
                {
                    string szMessage1 = "unable to open cfgmgrdata: " + szStatus; string szFile1 = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormUtils.cs"; int iLine1 = 95; Oslib.LogError(szMessage1, szFile1, iLine1);
                    return a_blDefault;
                }
                szStatus = cfgmgrdata.LoadScanner(szModelDir);
                if (!Oslib.XmlIsStatusSuccess(szStatus))
                {
                    string szMessage2 = "unable to load scanner data: " + szStatus; string szFile2 = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormUtils.cs"; int iLine2 = 103; Oslib.LogError(szMessage2, szFile2, iLine2);
                    return a_blDefault;
                }
                List<string> lszIdentitiesScanners = cfgmgrdata.GetScannerIdentities(szModelDir);
                if (1 != lszIdentitiesScanners.Count)
                {
                    string szMessage3 = "unexpectedly did not get just our scanner: " + lszIdentitiesScanners.Count; string szFile3 = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormUtils.cs"; int iLine3 = 111; Oslib.LogError(szMessage3, szFile3, iLine3);
                    return a_blDefault;
                }
                string szXpathReadonly = "readonly";
                // a_blDefault is passed through as the fallback for reading the boolean.
                return Oslib.XmlGetContentBool(lszIdentitiesScanners[0], szXpathReadonly, a_blDefault);
            }
        }
        /// <summary>
        /// Does nothing unless the ini value ForceRefreshTray is exactly "1". It walks
        /// Shell_TrayWnd, then TrayNotifyWnd, then SysPager, to the toolbar captioned "Notification
        /// Area", sweeps it, then sends WM_PAINT to the TrayNotifyWnd window.
        /// </summary>
        public static void RefreshTrayArea()
        {
            string szForceRefreshTray = Oslib.CfgGetIni("@self", "dsidentity", "ForceRefreshTray", "0");
            if ("1" != szForceRefreshTray)
            {
                return;
            }
            const string TrayWndClass = "Shell_TrayWnd";
            const string SysPagerWndClass = "SysPager";
            const string TrayToolbarWndClass1 = "ToolbarWindow32";
            const string TrayToolbarWndClass2 = "TrayNotifyWnd";
            const string NotificationAreaWndText = "Notification Area";
            const string UserPromotedWndText = "User Promoted Notification Area";
            const string OverflowAreaWndClass = "NotifyIconOverflowWindow";
            const string OverflowAreaWndText = "Overflow Notification Area";
            IntPtr hshelltray = NativeMethods.FindWindowExW(NativeMethods.FindWindowW(TrayWndClass, IntPtr.Zero), IntPtr.Zero, TrayToolbarWndClass2, IntPtr.Zero);
            IntPtr hsyspager = NativeMethods.FindWindowExW(hshelltray, IntPtr.Zero, SysPagerWndClass, IntPtr.Zero);
            IntPtr htoolbar = NativeMethods.FindWindowExW(hsyspager, IntPtr.Zero, TrayToolbarWndClass1, NotificationAreaWndText);
            // When the plain caption is not found, it uses the promoted-area toolbar and also
            // sweeps the toolbar inside the overflow window.
            if (htoolbar == IntPtr.Zero)
            {
                htoolbar = NativeMethods.FindWindowExW(hsyspager, IntPtr.Zero, TrayToolbarWndClass1, UserPromotedWndText);
                RefreshTrayArea(NativeMethods.FindWindowExW(NativeMethods.FindWindowW(OverflowAreaWndClass, IntPtr.Zero), IntPtr.Zero, TrayToolbarWndClass1, OverflowAreaWndText));
            }
            RefreshTrayArea(htoolbar);
            NativeMethods.SendMessage(hshelltray, (uint)NativeMethods.WM.WM_PAINT, UIntPtr.Zero, 0);
        }
        /// <summary>
        /// Sends WM_MOUSEMOVE at every fifth pixel across the client area. lParam packs y into the
        /// high word and x into the low word: x = 10 and y = 20 give (20 &lt;&lt; 16) + 10 =
        /// 1310730.
        /// </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            NativeMethods.RECT rect;
            NativeMethods.GetClientRect(windowHandle, out rect);
            for (int x = 0; x < rect.Right; x += 5)
            {
                for (int y = 0; y < rect.Bottom; y += 5)
                {
                    NativeMethods.SendMessage(windowHandle, (uint)NativeMethods.WM.WM_MOUSEMOVE, UIntPtr.Zero, (y << 16) + x);
                }
            }
        }
    }

    /// <summary>
    /// Control lookups.
    /// </summary>
    public static class FormUtilsControl
    {
        /// <summary>
        /// The control of type T with the name, or null unless exactly one carries it.
        /// </summary>
        public static T FindControl<T>(this Control a_control, string a_szName) where T : Control
        {
            // The search recurses through all descendants and matches names regardless of type, so
            // a single match that is not a T also yields null.
            Control[] acontrol = a_control.Controls.Find(a_szName, true);
            return (acontrol.Length == 1) ? acontrol[0] as T : null;
        }
    }
}

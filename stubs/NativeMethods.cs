// Stand-in for the Windows API (user32, kernel32, wtsapi32) that drvletcore calls. This machine
// has none of it; the stand-in answers for this machine: one active console session, owned by
// the user running the program, and no foreign windows to find or message.
using System;
using System.Runtime.InteropServices;

namespace drvletcore
{
    internal static class NativeMethods
    {
        public enum WM : uint
        {
            WM_PAINT = 0x000F,
            WM_MOUSEMOVE = 0x0200
        }

        public enum WtsInfo
        {
            UserName = 5,
            ConnectState = 8
        }

        public enum ConnectState
        {
            WtsActive = 0, WtsConnected, WtsConnectQuery, WtsShadow, WtsDisconnected, WtsIdle, WtsListen, WtsReset, WtsDown, WtsInit
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WtsSessionInfoW
        {
            public int SessionId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string WinStationName;
            public ConnectState State;
        }

        private const int ConsoleSession = 1;

        public static IntPtr FindWindowW(string a_szClass, IntPtr a_intptrWindow) => IntPtr.Zero;
        public static IntPtr FindWindowExW(IntPtr a_intptrParent, IntPtr a_intptrAfter, string a_szClass, IntPtr a_intptrWindow) => IntPtr.Zero;
        public static IntPtr FindWindowExW(IntPtr a_intptrParent, IntPtr a_intptrAfter, string a_szClass, string a_szWindow) => IntPtr.Zero;
        public static IntPtr SendMessage(IntPtr a_intptrWindow, uint a_uiMessage, UIntPtr a_uintptrW, int a_iL) => IntPtr.Zero;
        public static IntPtr SendMessage(IntPtr a_intptrWindow, int a_iMessage, int a_iW, int a_iL) => IntPtr.Zero;

        /// <summary>
        /// Always false with an empty rectangle in this stub; Windows fills in the client area on
        /// success.
        /// </summary>
        public static bool GetClientRect(IntPtr a_intptrWindow, out RECT a_rect)
        {
            a_rect = new RECT();
            return false;
        }

        /// <summary>
        /// Returns true without attaching, unlike Windows, which attaches to the given process's
        /// console.
        /// </summary>
        public static bool AttachConsole(int a_iProcessId) => true;
        /// <summary>
        /// LoadLibrary gives zero here without loading anything, unlike Windows, which returns the
        /// module's handle.
        /// </summary>
        public static IntPtr LoadLibrary(string a_szFile) => IntPtr.Zero;
        public static IntPtr GetProcAddress(IntPtr a_intptrModule, string a_szName) => IntPtr.Zero;
        public static bool FreeLibrary(IntPtr a_intptrModule) => true;

        /// <summary>
        /// Fixed at 1 in this stub; Windows returns the id of whichever session holds the physical
        /// console.
        /// </summary>
        public static uint WTSGetActiveConsoleSessionId() => ConsoleSession;

        /// <summary>
        /// One session, the console, active.
        /// </summary>
        public static int WTSEnumerateSessionsW(IntPtr a_intptrServer, int a_iReserved, int a_iVersion, ref IntPtr a_intptrSessions, ref int a_iCount)
        {
            WtsSessionInfoW wtssessioninfow = new WtsSessionInfoW { SessionId = ConsoleSession, WinStationName = "Console", State = ConnectState.WtsActive };
            a_intptrSessions = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WtsSessionInfoW)));
            Marshal.StructureToPtr(wtssessioninfow, a_intptrSessions, false);
            a_iCount = 1;
            return 1;
        }

        /// <summary>
        /// The console session's user is the one running the program, and it is active.
        /// </summary>
        public static bool WTSQuerySessionInformationW(IntPtr a_intptrServer, int a_iSessionId, WtsInfo a_wtsinfo, out IntPtr a_intptrBuffer, out uint a_uiBytes)
        {
            a_intptrBuffer = IntPtr.Zero;
            a_uiBytes = 0;
            if (a_iSessionId != ConsoleSession)
            {
                return false;
            }
            if (a_wtsinfo == WtsInfo.UserName)
            {
                a_intptrBuffer = Marshal.StringToHGlobalUni(Environment.UserName);
                a_uiBytes = (uint)(Environment.UserName.Length + 1) * 2;
            }
            else
            {
                a_intptrBuffer = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(a_intptrBuffer, (int)ConnectState.WtsActive);
                a_uiBytes = sizeof(int);
            }
            return true;
        }

        public static void WTSFreeMemory(IntPtr a_intptrMemory)
        {
            Marshal.FreeHGlobal(a_intptrMemory);
        }
    }
}

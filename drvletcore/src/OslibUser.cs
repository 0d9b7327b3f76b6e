/*
 * Finds the Windows session that has an active desktop for the drvlet's configured user and
 * reports this as a yes/no answer. IsActive reads the configured user name and passes it to
 * GetActiveUser. GetActiveUser enumerates the sessions on the local server and asks
 * UserFromSessionId about each one. UserFromSessionId returns a UserInfo only when it can read a
 * non-empty user name, and sets Active only when the connection state equals WtsActive.
 * GetActiveUser chooses one of the active sessions and frees the enumeration buffer.
 */
using System.Runtime.InteropServices;

namespace drvletcore
{
    public class OslibUser
    {
        /// <summary>
        ///     Determine of opened session still has an active desktop
        /// </summary>
        /// <returns>Returns true if the session still has an active desktop.</returns>
        public static bool IsActive()
        {
            string szLogMsg = "see if process' user still has active desktop";
            Oslib.LogDebug(szLogMsg);
            // IsActive is true when an active session's user matches the configured name; if the
            // configured name is null or empty, GetActiveUser falls back to the first active
            // session of any user.
            bool blActive = GetActiveUser(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.username)) != null;
            szLogMsg = "active: " + blActive.ToString();
            Oslib.LogDebug(szLogMsg);
            return blActive;
        }
        /// <summary>
        /// Holds one session as read by UserFromSessionId; SessionId and State of -1 and an empty
        /// Name mark values that have not been read.
        /// </summary>
        private class UserInfo
        {
            public UserInfo( int a_iSessionId = -1
                           , string a_szName = ""
                           , bool a_blActive = false 
                           )
            {
                SessionId = a_iSessionId;
                Name = a_szName;
                Active = a_blActive;
                State = -1;
            }

            public int SessionId
            {
                get; set;
            }

            public string Name
            {
                get; set;
            }

            public bool Active
            {
                get; set;
            }

            public int State
            {
                get; set;
            }

            public override string ToString()
            {
                return SessionId.ToString() + "," + Name + "," + Active.ToString() + "," + State.ToString();
            }
        }

        /// <summary>
        ///     Gets the active user.
        /// </summary>
        /// <returns>Returns the user that is active or null if no user is found</returns>
        private static UserInfo? GetActiveUser(string? a_szUserName = null)
        {
            UserInfo? activeuser = null;
            string szLogMsg;
            IntPtr serverHandle = IntPtr.Zero;
            int iSessionCount = 0;
            // Byte stride between consecutive WtsSessionInfoW records in the buffer from
            // WTSEnumerateSessionsW, so record i starts at serverHandle + i * iSessionSize.
            int iSessionSize = Marshal.SizeOf(typeof(NativeMethods.WtsSessionInfoW));

            szLogMsg = "get active user: " + a_szUserName;
            Oslib.LogDebug(szLogMsg);

            try
            {
                szLogMsg = "calling WTSGetActiveConsoleSessionId: ";
                uint uiConsoleSession = NativeMethods.WTSGetActiveConsoleSessionId();
                szLogMsg = szLogMsg + uiConsoleSession.ToString();
                Oslib.LogDebug(szLogMsg);

                // IntPtr.Zero as the server handle means the local machine; a zero return is
                // failure, and on success serverHandle points to iSessionCount records that
                // WTSFreeMemory must release.
                if (NativeMethods.WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, ref serverHandle, ref iSessionCount) == 0)
                {
                    szLogMsg = "no session info: ";
                    int iError = Marshal.GetLastWin32Error();
                    szLogMsg = szLogMsg + iError.ToString();
                    Oslib.LogError(szLogMsg);

                    return null;
                }

                for (int i = 0; i < iSessionCount; i++)
                {
                    object? oSessionInfo = Marshal.PtrToStructure(serverHandle + ((i * iSessionSize)), typeof(NativeMethods.WtsSessionInfoW));
                    if (oSessionInfo == null || !(oSessionInfo is NativeMethods.WtsSessionInfoW))
                    {
                        szLogMsg = "cannot get session " + i.ToString() + " info: ";
                        int iError = Marshal.GetLastWin32Error();
                        szLogMsg = szLogMsg + iError.ToString();
                        Oslib.LogError(szLogMsg);

                        return null;
                    }

                    NativeMethods.WtsSessionInfoW oSessionInfoW = (NativeMethods.WtsSessionInfoW)oSessionInfo;
                    // Sessions with id 0 or with ids of 65536 and above are skipped before any
                    // per-session query.
                    if (oSessionInfoW.SessionId == 0 || oSessionInfoW.SessionId >= 65536)
                    {
                        szLogMsg = "Skip user for session id: " + oSessionInfoW.SessionId.ToString();
                        Oslib.LogDebug(szLogMsg);

                        continue;
                    }

                    // This is null for sessions with no readable user name, so those sessions
                    // never take part in the selection below.
                    UserInfo? ui = UserFromSessionId(oSessionInfoW.SessionId);
                    if (ui != null && ui.Active)
                    {
                        szLogMsg = "Active user: " + ui.ToString();
                        Oslib.LogDebug(szLogMsg);

                        // When a name is requested, the first active session whose user name
                        // equals it exactly (case-sensitive) is chosen and the loop ends.
                        if (!String.IsNullOrEmpty(a_szUserName))
                        {
                            if (ui.Name == a_szUserName)
                            {
                                activeuser = ui;
                                break;
                            }
                        }
                        else if (activeuser != null)
                        {
                            // Multiple users appear to be error.
                            szLogMsg = "Found more than one active user " + activeuser.ToString();
                            // With no requested name, the first active session is kept; each later
                            // active session only logs this error, so active sessions 2 and 5
                            // yield session 2.
                            Oslib.LogError(szLogMsg);

                            continue;
                        }
                        else
                        {
                            activeuser = ui;
                        }
                    }
                }

                // Releases the enumeration buffer after every record used has been copied into a
                // managed structure.
                NativeMethods.WTSFreeMemory(serverHandle);
            }
            catch
            {
                // An exception anywhere in the enumeration is logged here, and the method still
                // returns whatever session was chosen before the exception, possibly null.
                szLogMsg = "Unable to parse all session info " + (activeuser == null ? null : activeuser.SessionId.ToString());
                Oslib.LogError(szLogMsg);
            }

            szLogMsg = "active user: " + (activeuser == null ? null : activeuser.ToString());
            Oslib.LogDebug(szLogMsg);

            // only return if found 
            return activeuser;
        }

        /// <summary>
        ///     Get the user from the session id.
        /// </summary>
        private static UserInfo? UserFromSessionId(int a_iSessionId)
        {
            UserInfo ui = new UserInfo(a_iSessionId);
            string szLogMsg;

            szLogMsg = "get user from session id: " + a_iSessionId.ToString();
            Oslib.LogDebug(szLogMsg);

            try
            {
                uint qulength;

                // The first query reads the user name; if it fails, the method returns null and
                // never queries the connection state.
                if (NativeMethods.WTSQuerySessionInformationW(
                    IntPtr.Zero,
                    ui.SessionId,
                    NativeMethods.WtsInfo.UserName,
                    out IntPtr startAddress,
                    out qulength))
                {
                    try
                    {
                        if (qulength > 0)
                        {
                            // The buffer is read as a null-terminated UTF-16 string; qulength is
                            // only checked for being non-zero.
                            ui.Name = Marshal.PtrToStringUni(startAddress) ?? "";
                        }
                    }
                    catch
                    {
                        szLogMsg = "Error reading user name for " + ui.ToString() + ": " + qulength.ToString();
                        Oslib.LogError(szLogMsg);
                    }

                    NativeMethods.WTSFreeMemory(startAddress);
                }
                else
                {
                    // session doesn't exist
                    int iError = Marshal.GetLastWin32Error();
                    szLogMsg = "session not found (" + iError.ToString() + "): " + ui.ToString();
                    Oslib.LogDebug(szLogMsg);

                    return null;
                }

                // The second query reads the connection state; if it fails, the UserInfo is still
                // returned with State -1 and Active false, which GetActiveUser treats as not
                // active.
                if (NativeMethods.WTSQuerySessionInformationW(
                            IntPtr.Zero,
                            ui.SessionId,
                            NativeMethods.WtsInfo.ConnectState,
                            out startAddress,
                            out qulength
                            ))
                {
                    try
                    {
                        if (qulength > 0)
                        {
#pragma warning disable CS8600
                            // The buffer holds one 32-bit connection state, and Active is true
                            // only when it equals WtsActive, so a disconnected session with a user
                            // name is returned but not as active.
                            object oConnectState = Marshal.PtrToStructure(startAddress, typeof(int));
#pragma warning restore CS8600
                            if (oConnectState != null && oConnectState is int)
                            {
                                int connectState = (int)oConnectState;
                                ui.State = connectState;
                                ui.Active = (ui.State == (int)NativeMethods.ConnectState.WtsActive);
                            }
                        }
                    }
                    catch
                    {
                        szLogMsg = "error reading state " + ui.ToString() + ": " + qulength.ToString();
                        Oslib.LogError(szLogMsg);
                    }

                    NativeMethods.WTSFreeMemory(startAddress);
                }
            }
            catch
            {
                szLogMsg = "error reading session info " + ui.ToString();
                Oslib.LogError(szLogMsg);

                return null;
            }

            // A session whose user name is empty or could not be read is rejected here, so every
            // non-null result has a non-empty Name.
            if (String.IsNullOrEmpty(ui.Name))
            {
                szLogMsg = "user name not valid: " + ui.ToString();
                Oslib.LogDebug(szLogMsg);

                return null;
            }

            szLogMsg = "exit UserFromSessionId - user: " + ui.ToString();
            Oslib.LogDebug(szLogMsg);

            return ui;
        }
    }
}

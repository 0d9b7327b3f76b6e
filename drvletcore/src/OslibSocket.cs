/*
 * Wraps one native socket object, addressed by the hex handle kept in m_intptrSocket, behind the
 * Oslib socket callback. Each native call writes an XML args string with an action, copies it into
 * a native buffer, invokes the callback, reads the XML reply and frees the buffers. Connect,
 * Create and Register set the handle. Accept, Read, ReadTask, Write and Close send it back, and
 * Close resets it to zero. Read and ReadTask lend the native side a 1 MiB buffer and copy text out
 * of it only on success, while Write serialises its callback call with a lock.
 */
using System;
using System.Globalization;

namespace drvletcore
{
    // socket native interface
    public class OslibSocket
    {
        /// <summary>
        /// Zero until Connect, Create or Register stores a handle, after a failed parse, and after
        /// Close; a zero handle is sent as "0".
        /// </summary>
        private IntPtr m_intptrSocket;

        public OslibSocket()
        {

        }

        /// <summary>
        /// Sends a connect action with address, port, pid and name. If the reply holds no parsable
        /// objectptr, the handle becomes zero, but the reply is still returned for the caller to
        /// check.
        /// </summary>
        public string Connect(in string a_szAddr, in string a_szPort, in string a_szPid, in string a_szName)
        {
            if (Oslib.GetOslib() == null) { return Oslib.XmlTaskGenerateReportStatus("fail", null, null); }

            IntPtr intptrLast,  intptrLastResult;
            String szLast, szLastResult, szLastRegister;

            szLast = "<args>" +
                        "<action>connect</action>" +
                        "<addr>" + a_szAddr + "</addr>" +
                        "<port>" + a_szPort + "</port>" +
                        "<pid>" + a_szPid + "</pid>" +
                        "<name>" + a_szName +"</name>" +
                     "</args>";

            intptrLast = Oslib.GetIntPtrFromString(szLast);

            // With no socket callback registered, the reply pointer is zero, and the objectptr
            // parse below then leaves the handle zero.
            intptrLastResult = Oslib.GetOslib().m_delegateoslibsocket?.Invoke(intptrLast) ?? IntPtr.Zero;

            szLastResult = Oslib.GetStringFromIntptr(ref intptrLastResult);

            // save register
            szLastRegister = Oslib.XmlGetContent(szLastResult, "objectptr", "");
            try
            {
                ulong ulngPtr = UInt64.Parse(szLastRegister, NumberStyles.HexNumber);
                m_intptrSocket = (IntPtr)ulngPtr;
            }
            catch { m_intptrSocket = IntPtr.Zero; }

            Oslib.FreeIntptr(ref intptrLast);

            IntPtr intptrLastLast = intptrLastResult;

            Oslib.MemFree(intptrLastLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 84);

            return szLastResult;

        }

        /// <summary>
        /// Creates a native socket; sockettype, listen and listensocket are passed through as raw
        /// strings, and the handle is stored the same way as in Connect.
        /// </summary>
        public string Create(in string a_szAddr, in string a_szPort, in string a_szSockettype, in string a_szName, in string a_szListen, in string a_szListensocket)
        {
            if (Oslib.GetOslib() == null) { return Oslib.XmlTaskGenerateReportStatus("fail", null, null); }

            IntPtr intptrLast, intptrLastResult;
            String szLast, szLastResult, szLastRegister;

            szLast = "<args>" +
                        "<action>create</action>" +
                        "<addr>" + a_szAddr + "</addr>" +
                        "<port>" + a_szPort + "</port>" +
                        "<sockettype>" + a_szSockettype + "</sockettype>" +
                        "<name>" + a_szName+ "</name>" +
                        "<listen>" + a_szListen + "</listen>" +
                        "<listensocket>" + a_szListensocket + "</listensocket>" +
                    "</args>";

            intptrLast = Oslib.GetIntPtrFromString(szLast);

            intptrLastResult = Oslib.GetOslib().m_delegateoslibsocket?.Invoke(intptrLast) ?? IntPtr.Zero;

            szLastResult = Oslib.GetStringFromIntptr(ref intptrLastResult);

            // save register
            szLastRegister = Oslib.XmlGetContent(szLastResult, "objectptr", "");
            try
            {
                ulong ulngPtr = UInt64.Parse(szLastRegister, NumberStyles.HexNumber);
                m_intptrSocket = (IntPtr)ulngPtr;
            }
            catch { m_intptrSocket = IntPtr.Zero; }

            Oslib.FreeIntptr(ref intptrLast);
            IntPtr intptrLastLast = intptrLastResult;
            Oslib.MemFree(intptrLastLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 151);

            return szLastResult;

        }

        /// <summary>
        /// Adopts a handle created elsewhere, given in hex, for example "7FF0" becomes 0x7FF0. The
        /// status is generated locally without calling native code, and the handle is cleared on a
        /// parse failure.
        /// </summary>
        public string Register(in string a_szObjectptr)
        {
            try 
            {
                m_intptrSocket = (IntPtr)UInt64.Parse(a_szObjectptr, NumberStyles.HexNumber);
            }
            catch { m_intptrSocket = IntPtr.Zero; return Oslib.XmlGenerateReplyStatus("fail", ""); }

            return Oslib.XmlGenerateReplyStatus("success", "");
        }

        /// <summary>
        /// The cancel pointer is sent as hex next to the timeout, and both are forwarded unchanged
        /// to the native accept.
        /// </summary>
        public string Accept(in int a_iTimeout, in IntPtr a_intptrSynccancelptr)
        {
            IntPtr intptrLast, intptrLastResult;
            String szLast, szLastResult;

            szLast = "<args>" +
                        "<action>accept</action>" +
                        "<objectptr>" + m_intptrSocket.ToString("X") + "</objectptr>" +
                        "<timeout>" + a_iTimeout.ToString() + "</timeout>" +
                        "<synccancelptr>" + a_intptrSynccancelptr.ToString("X") + "</synccancelptr>" +
                    "</args>";


            intptrLast = Oslib.GetIntPtrFromString(szLast);

            intptrLastResult = Oslib.GetOslib().m_delegateoslibsocket?.Invoke(intptrLast) ?? IntPtr.Zero;

            szLastResult = Oslib.GetStringFromIntptr(ref intptrLastResult);

            Oslib.FreeIntptr(ref intptrLast);
            IntPtr intptrLastLast = intptrLastResult;
            Oslib.MemFree(intptrLastLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 215);

            return szLastResult;
        }

        /// <summary>
        /// The reply to close is freed without being read, and the handle is zeroed whatever the
        /// native side reported.
        /// </summary>
        public void Close()
        {
            IntPtr intptrLast, intptrLastResult;
            String szLast;

            szLast = "<args>" +
                        "<action>close</action>" +
                        "<objectptr>" + m_intptrSocket.ToString("X") + "</objectptr>" +
                    "</args>";


            intptrLast = Oslib.GetIntPtrFromString(szLast);

            intptrLastResult = Oslib.GetOslib().m_delegateoslibsocket?.Invoke(intptrLast) ?? IntPtr.Zero;

            Oslib.FreeIntptr(ref intptrLast);

            Oslib.MemFree(intptrLastResult, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 241);

            m_intptrSocket = IntPtr.Zero;
        }

        public string Read(out String a_szData)
        {
            IntPtr intptrLast, intptrLastResult, intptrData;
            String szLast, szLastResult, szStatus;

            // 1024 * 1024 = 1048576 bytes are allocated and the same count is sent in the bytes
            // element, so the native side knows the buffer size.
            int iBufferSize = 1024 * 1024;

            a_szData = "";

            intptrData = Oslib.AllocIntptr(iBufferSize);

            szLast = "<args>" +
                        "<action>read</action>" +
                        "<objectptr>" + m_intptrSocket.ToString("X") + "</objectptr>" +
                        "<dataptr>" + intptrData.ToString("X") + "</dataptr>" +
                        "<bytes>" + iBufferSize.ToString() + "</bytes>" +
                    "</args>";


            intptrLast = Oslib.GetIntPtrFromString(szLast);

            intptrLastResult = Oslib.GetOslib().m_delegateoslibsocket?.Invoke(intptrLast) ?? IntPtr.Zero;

            szLastResult = Oslib.GetStringFromIntptr(ref intptrLastResult);

            szStatus = Oslib.XmlGetContent(szLastResult, "status", "");

            // Data is copied only when the status is exactly "success"; otherwise a_szData keeps
            // the empty string set above.
            if ( szStatus == "success")
            {
                a_szData = Oslib.GetStringFromIntptr(ref intptrData);
            }

            // The data buffer is freed on both paths, after any copy out of it.
            Oslib.FreeIntptr(ref intptrData);
            Oslib.FreeIntptr(ref intptrLast);
            IntPtr intptrLastLast = intptrLastResult;

            Oslib.MemFree(intptrLastLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 296);

            return szLastResult;
        }

        /// <summary>
        /// Same buffer protocol as Read, with the readtask action; the buffer text is returned in
        /// a_szTask.
        /// </summary>
        public string ReadTask(out String a_szTask)
        {
            IntPtr intptrLast, intptrLastResult, intptrData;
            String szLast, szLastResult, szStatus;

            int iBufferSize = 1024 * 1024;

            a_szTask = "";

            intptrData = Oslib.AllocIntptr(iBufferSize);

            szLast = "<args>" +
                        "<action>readtask</action>" +
                        "<objectptr>" + m_intptrSocket.ToString("X") + "</objectptr>" +
                        "<dataptr>" + intptrData.ToString("X") + "</dataptr>" +
                        "<bytes>" + iBufferSize.ToString() + "</bytes>" +
                    "</args>";


            intptrLast = Oslib.GetIntPtrFromString(szLast);

            intptrLastResult = Oslib.GetOslib().m_delegateoslibsocket?.Invoke(intptrLast) ?? IntPtr.Zero;

            szLastResult = Oslib.GetStringFromIntptr(ref intptrLastResult);

            szStatus = Oslib.XmlGetContent(szLastResult, "status", "");

            if (szStatus == "success")
            {
                a_szTask = Oslib.GetStringFromIntptr(ref intptrData);
            }

            Oslib.FreeIntptr(ref intptrData);
            Oslib.FreeIntptr(ref intptrLast);
            IntPtr intptrLastLast = intptrLastResult;

            Oslib.MemFree(intptrLastLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 350);

            return szLastResult;
        }

        public string Write(in string a_szData)
        {
            // intptrLastResult starts at zero, so it is still zero when no socket callback is
            // registered.
            IntPtr intptrLast, intptrLastResult = IntPtr.Zero, intptrData;
            String szLast, szLastResult;

            // The payload travels as a pointer to its own native buffer, not inside the XML, so
            // its text needs no escaping.
            intptrData = Oslib.GetIntPtrFromString(a_szData);

            szLast = "<args>" +
                        "<action>write</action>" +
                        "<objectptr>" + m_intptrSocket.ToString("X") + "</objectptr>" +
                        "<dataptr>" + intptrData.ToString("X") + "</dataptr>" +
                    "</args>";

            intptrLast = Oslib.GetIntPtrFromString(szLast);

            Oslib.DelegateOslibSocket delegateoslibsocket = Oslib.GetOslib().m_delegateoslibsocket;
            if (delegateoslibsocket != null)
            {
                // The lock is taken on the shared delegate instance, so Write calls from every
                // OslibSocket using this callback run one at a time; the other methods do not take
                // it.
                lock (delegateoslibsocket)
                {
                    intptrLastResult = delegateoslibsocket(intptrLast);
                }
            }

            szLastResult = Oslib.GetStringFromIntptr(ref intptrLastResult);

            Oslib.FreeIntptr(ref intptrLast);
            // The payload buffer is freed only after the native write call has returned.
            Oslib.FreeIntptr(ref intptrData);
            IntPtr intptrLastLast = intptrLastResult;

            Oslib.MemFree(intptrLastLast, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Oslib\\OslibSocket.cs", 398);

            return szLastResult;
        }
    }
}

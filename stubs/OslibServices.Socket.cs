// Stand-in for the socket entry of the native services library (Oslib m_delegateoslibsocket):
// TCP through System.Net.Sockets, on the address and port the caller gives. Actions: connect,
// create (a listener, or a connection accepted from one), accept, read, readtask (one task, cut
// at Oslib.XmlTaskEnd()), write, close.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace drvletcore
{
    internal static partial class OslibServices
    {
        /// <summary>
        /// One connection, with the bytes read but not yet handed out.
        /// </summary>
        private sealed class Connection
        {
            public TcpClient TcpClient;
            public readonly List<byte> Pending = new List<byte>();
            public readonly object Lock = new object();

            public Connection(TcpClient a_tcpclient)
            {
                TcpClient = a_tcpclient;
                TcpClient.NoDelay = true;
            }

            /// <summary>
            /// Reads at least one more byte; false when the peer has closed.
            /// </summary>
            public bool Fill()
            {
                byte[] abBuffer = new byte[65536];
                int iRead = TcpClient.GetStream().Read(abBuffer, 0, abBuffer.Length);
                for (int i = 0; i < iRead; i++)
                {
                    Pending.Add(abBuffer[i]);
                }
                return iRead > 0;
            }
        }

        private static IntPtr Socket(IntPtr a_intptrArgs)
        {
            string szArgs = Args(a_intptrArgs);
            try
            {
                switch (Oslib.XmlGetContent(szArgs, "action"))
                {
                    case "connect":
                        return SocketConnect(szArgs);
                    case "create":
                        return SocketCreate(szArgs);
                    case "accept":
                        return SocketAccept(Get<TcpListener>(szArgs), int.TryParse(Oslib.XmlGetContent(szArgs, "timeout"), out int iTimeout) ? iTimeout : -1);
                    case "read":
                        return SocketRead(szArgs, false);
                    case "readtask":
                        return SocketRead(szArgs, true);
                    case "write":
                        return SocketWrite(szArgs);
                    case "close":
                        object objectSocket = Get<object>(szArgs);
                        (objectSocket as Connection)?.TcpClient.Close();
                        (objectSocket as TcpListener)?.Stop();
                        Remove(szArgs);
                        return Reply("success");
                    default:
                        return Reply("fail", "badaction");
                }
            }
            catch (Exception exception) when (exception is SocketException || exception is System.IO.IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
            {
                Oslib.LogError("socket: " + exception.Message);
                return Reply("fail", "socket");
            }
        }

        private static IntPtr SocketConnect(string a_szArgs)
        {
            if (!int.TryParse(Oslib.XmlGetContent(a_szArgs, "port"), out int iPort))
            {
                return Reply("fail", "badport");
            }
            TcpClient tcpclient = new TcpClient();
            tcpclient.Connect(Oslib.XmlGetContent(a_szArgs, "addr"), iPort);
            return Reply("success", "", ObjectPtr(Add(new Connection(tcpclient))));
        }

        /// <summary>
        /// listen true: a listener on the address and port (port 0 takes a free one, given back
        /// in port); with a listensocket: the next connection to that listener; else a connection.
        /// </summary>
        private static IntPtr SocketCreate(string a_szArgs)
        {
            if (Oslib.XmlGetContent(a_szArgs, "listen") == "true")
            {
                int.TryParse(Oslib.XmlGetContent(a_szArgs, "port"), out int iPort);
                TcpListener tcplistener = new TcpListener(IPAddress.Parse(Oslib.XmlGetContent(a_szArgs, "addr")), iPort);
                tcplistener.Start();
                return Reply("success", "", ObjectPtr(Add(tcplistener)) + "<port>" + ((IPEndPoint)tcplistener.LocalEndpoint).Port + "</port>");
            }
            if (Oslib.XmlGetContent(a_szArgs, "listensocket") != "")
            {
                return SocketAccept(Get<TcpListener>(a_szArgs, "listensocket"), -1);
            }
            return SocketConnect(a_szArgs);
        }

        private static IntPtr SocketAccept(TcpListener a_tcplistener, int a_iTimeout)
        {
            if (a_tcplistener == null)
            {
                return Reply("fail", "badobject");
            }
            var task = a_tcplistener.AcceptTcpClientAsync();
            if (!task.Wait(a_iTimeout < 0 ? -1 : a_iTimeout))
            {
                return Reply("timeout");
            }
            return Reply("success", "", ObjectPtr(Add(new Connection(task.Result))));
        }

        /// <summary>
        /// What has come (read) or the next whole task (readtask), into the caller's buffer.
        /// </summary>
        private static IntPtr SocketRead(string a_szArgs, bool a_blTask)
        {
            Connection connection = Get<Connection>(a_szArgs);
            IntPtr intptrData = (IntPtr)Hex(Oslib.XmlGetContent(a_szArgs, "dataptr"));
            int.TryParse(Oslib.XmlGetContent(a_szArgs, "bytes"), out int iBytes);
            if (connection == null || intptrData == IntPtr.Zero || iBytes < 1)
            {
                return Reply("fail", "badargs");
            }
            byte[] abEnd = Encoding.UTF8.GetBytes(Oslib.XmlTaskEnd());
            byte[] abData;
            lock (connection.Lock)
            {
                int iTake;
                while (true)
                {
                    int iAt = a_blTask ? IndexOf(connection.Pending, abEnd) : -1;
                    iTake = a_blTask ? ((iAt < 0) ? 0 : iAt + abEnd.Length) : connection.Pending.Count;
                    if (iTake > 0)
                    {
                        break;
                    }
                    if (!connection.Fill())
                    {
                        return Reply("fail", "closed");
                    }
                }
                if (iTake > iBytes - 1)
                {
                    return Reply("fail", "buffertoosmall");
                }
                abData = connection.Pending.GetRange(0, iTake).ToArray();
                connection.Pending.RemoveRange(0, iTake);
            }
            Marshal.Copy(abData, 0, intptrData, abData.Length);
            Marshal.WriteByte(intptrData, abData.Length, 0);
            return Reply("success", "", "<bytes>" + abData.Length + "</bytes>");
        }

        private static int IndexOf(List<byte> a_lb, byte[] a_abFind)
        {
            for (int i = 0; i + a_abFind.Length <= a_lb.Count; i++)
            {
                int j = 0;
                while (j < a_abFind.Length && a_lb[i + j] == a_abFind[j])
                {
                    j++;
                }
                if (j == a_abFind.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static IntPtr SocketWrite(string a_szArgs)
        {
            Connection connection = Get<Connection>(a_szArgs);
            IntPtr intptrData = (IntPtr)Hex(Oslib.XmlGetContent(a_szArgs, "dataptr"));
            if (connection == null || intptrData == IntPtr.Zero)
            {
                return Reply("fail", "badargs");
            }
            byte[] abData = Encoding.UTF8.GetBytes(Oslib.GetStringFromIntptr(ref intptrData));
            connection.TcpClient.GetStream().Write(abData, 0, abData.Length);
            return Reply("success");
        }
    }
}

// Stand-in for the background and remote drvlet entries of the native services library (Oslib
// m_delegateoslibrundrvlet, m_delegateoslibremotedrvlet). Start runs the drvlet program with
// --mode and --identityb64, the identity given plus the loopback address and the ports it is to
// connect back to, and accepts its connections; tasks then go over those sockets (the socket
// stand-in's read, readtask and write). Stop ends the program. A drvlet in driverext-stack-config
// mode sits on a driver stack: this side wraps the caller's tasks in stackredirect messages, and
// a reader answers the drvlet's own driver calls through the driver (CfgDrvlet pathdriverdll) as
// they come and keeps the unwrapped replies for the caller.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace drvletcore
{
    internal static partial class OslibServices
    {
        private const int DrvletConnectTimeout = 30000;

        /// <summary>
        /// A started drvlet: its process, the connection it reads tasks from and the one it
        /// writes replies to (the same one but in driverext mode), and the event it signals; on a
        /// driver stack, the reader of its write connection and the replies it keeps.
        /// </summary>
        private sealed class Drvlet
        {
            public Process Process;
            public long Reader;
            public long Writer;
            public OslibEvent OslibEvent;
            public bool Stack;
            public IntPtr DriverEntry;
            public Thread StackReader;
            public readonly BlockingCollection<string> StackReplies = new BlockingCollection<string>();
        }

        /// <summary>
        /// A listener on a free loopback port.
        /// </summary>
        private static TcpListener Listen()
        {
            TcpListener tcplistener = new TcpListener(IPAddress.Loopback, 0);
            tcplistener.Start();
            return tcplistener;
        }

        private static int Port(TcpListener a_tcplistener)
        {
            return ((IPEndPoint)a_tcplistener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Waits for the drvlet to connect; 0 when it does not (or ends first).
        /// </summary>
        private static long Accept(TcpListener a_tcplistener, Process a_process)
        {
            var task = a_tcplistener.AcceptTcpClientAsync();
            for (int iWaited = 0; iWaited < DrvletConnectTimeout; iWaited += 100)
            {
                if (task.Wait(100))
                {
                    return Add(new Connection(task.Result));
                }
                if (a_process.HasExited)
                {
                    break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts the drvlet of the args with its identity; in driverext mode it gets one port to
        /// read tasks from and one to write replies to, else one port for both.
        /// </summary>
        private static IntPtr StartDrvlet(string a_szArgs, bool a_blRemote)
        {
            string szDrvlet = Oslib.XmlGetContent(a_szArgs, "drvlet");
            string szMode = Oslib.XmlGetContent(a_szArgs, "mode");
            bool blTwoPorts = szMode == "driverext" || szMode == "driverext-stack-config";
            TcpListener tcplistenerReader = Listen();
            TcpListener tcplistenerWriter = blTwoPorts ? Listen() : null;
            Drvlet drvlet = new Drvlet { Stack = szMode == "driverext-stack-config" };
            try
            {
                string szEventName = "";
                if (a_blRemote)
                {
                    drvlet.OslibEvent = new OslibEvent();
                    szEventName = "remotedrvlet" + Environment.ProcessId + "_" + DateTime.Now.Ticks;
                    drvlet.OslibEvent.Create(szEventName);
                }
                string szIdentity = Oslib.XmlGetContent(a_szArgs, "identity");
                szIdentity = Oslib.XmlUpdateContent(szIdentity, "addr", "127.0.0.1");
                szIdentity = Oslib.XmlUpdateContent(szIdentity, "port", Port(tcplistenerReader).ToString());
                szIdentity = Oslib.XmlUpdateContent(szIdentity, "pidapp", Environment.ProcessId.ToString());
                if (blTwoPorts)
                {
                    szIdentity = Oslib.XmlUpdateContent(szIdentity, "portread", Port(tcplistenerReader).ToString());
                    szIdentity = Oslib.XmlUpdateContent(szIdentity, "portwrite", Port(tcplistenerWriter).ToString());
                }
                drvlet.Process = StartProgram(szDrvlet, "--mode=" + szMode + " --identityb64=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<identity>" + szIdentity + "</identity>")));
                drvlet.Reader = Accept(tcplistenerReader, drvlet.Process);
                drvlet.Writer = blTwoPorts ? Accept(tcplistenerWriter, drvlet.Process) : drvlet.Reader;
                if (drvlet.Reader == 0 || drvlet.Writer == 0)
                {
                    StopDrvlet(drvlet);
                    return Reply("fail", "noconnection");
                }
                long lDrvlet = Add(drvlet);
                if (drvlet.Stack)
                {
                    drvlet.StackReader = new Thread(() => StackRead(drvlet)) { IsBackground = true };
                    drvlet.StackReader.Start();
                }
                // A remote drvlet is driven through its connection, a background one through itself.
                return Reply("success", "", ObjectPtr(a_blRemote ? drvlet.Reader : lDrvlet) + ObjectPtr(drvlet.Reader, "objectptrreader") + ObjectPtr(drvlet.Writer, "objectptrwriter") +
                    "<pid>" + drvlet.Process.Id + "</pid><drvletevent>" + szEventName + "</drvletevent>");
            }
            catch (Exception exception) when (exception is SocketException || exception is InvalidOperationException || exception is System.ComponentModel.Win32Exception || exception is System.IO.IOException)
            {
                Oslib.LogError("drvlet start failed: " + szDrvlet + ": " + exception.Message);
                StopDrvlet(drvlet);
                return Reply("fail", "startfailed");
            }
            finally
            {
                tcplistenerReader.Stop();
                tcplistenerWriter?.Stop();
            }
        }

        /// <summary>
        /// Closes the connections and ends the program if it does not end by itself.
        /// </summary>
        private static void StopDrvlet(Drvlet a_drvlet)
        {
            foreach (long lConnection in new[] { a_drvlet.Reader, a_drvlet.Writer })
            {
                lock (ms_dictionaryObjects)
                {
                    if (ms_dictionaryObjects.TryGetValue(lConnection, out object objectConnection))
                    {
                        ((Connection)objectConnection).TcpClient.Close();
                        ms_dictionaryObjects.Remove(lConnection);
                    }
                }
            }
            a_drvlet.StackReader?.Join();
            a_drvlet.OslibEvent?.Close();
            Oslib.LexiconDllFree(a_drvlet.DriverEntry);
            if (a_drvlet.Process != null && !a_drvlet.Process.WaitForExit(5000))
            {
                a_drvlet.Process.Kill();
            }
        }

        private static Drvlet DrvletOfConnection(long a_lConnection)
        {
            lock (ms_dictionaryObjects)
            {
                foreach (object objectFound in ms_dictionaryObjects.Values)
                {
                    if (objectFound is Drvlet drvlet && drvlet.Reader == a_lConnection)
                    {
                        return drvlet;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// One call of the socket stand-in: its reply.
        /// </summary>
        private static string SocketCall(string a_szArgs)
        {
            IntPtr intptrArgs = Oslib.GetIntPtrFromString(a_szArgs);
            IntPtr intptrReply = Socket(intptrArgs);
            string szReply = Oslib.GetStringFromIntptr(ref intptrReply);
            Oslib.FreeIntptr(ref intptrReply);
            Oslib.FreeIntptr(ref intptrArgs);
            return szReply;
        }

        /// <summary>
        /// Writes a task to the drvlet over one of its connections: the status.
        /// </summary>
        private static string WriteTask(long a_lConnection, string a_szTask)
        {
            IntPtr intptrTask = Oslib.GetIntPtrFromString(a_szTask);
            string szStatus = SocketCall("<args><action>write</action>" + ObjectPtr(a_lConnection) + "<dataptr>" + intptrTask.ToString("X") + "</dataptr></args>");
            Oslib.FreeIntptr(ref intptrTask);
            return szStatus;
        }

        /// <summary>
        /// A write or readtask of the caller to a drvlet on a driver stack. The task goes out
        /// wrapped; a read takes the next reply the stack's reader has unwrapped.
        /// </summary>
        private static IntPtr StackCall(Drvlet a_drvlet, string a_szArgs)
        {
            IntPtr intptrData = (IntPtr)Hex(Oslib.XmlGetContent(a_szArgs, "dataptr"));
            if (Oslib.XmlGetContent(a_szArgs, "action") == "write")
            {
                lock (a_drvlet)
                {
                    return Oslib.GetIntPtrFromString(WriteTask(a_drvlet.Reader, DriverextStack.CreateTask(Oslib.GetStringFromIntptr(ref intptrData), "task")));
                }
            }
            if (!a_drvlet.StackReplies.TryTake(out string szReply, Timeout.Infinite))
            {
                return Reply("fail", "closed");
            }
            byte[] abReply = Encoding.UTF8.GetBytes(szReply + "\0");
            System.Runtime.InteropServices.Marshal.Copy(abReply, 0, intptrData, abReply.Length);
            return Reply("success");
        }

        /// <summary>
        /// The reader of a stack drvlet's write connection, for as long as it runs: its driver
        /// calls (plain tasks) are answered through the driver at once, the wrapped replies to the
        /// caller's tasks kept unwrapped for the caller's reads.
        /// </summary>
        private static void StackRead(Drvlet a_drvlet)
        {
            const int iBytes = 1024 * 1024;
            IntPtr intptrData = Oslib.AllocIntptr(iBytes);
            while (Oslib.XmlIsStatusSuccess(SocketCall("<args><action>readtask</action>" + ObjectPtr(a_drvlet.Writer) + "<dataptr>" + intptrData.ToString("X") + "</dataptr><bytes>" + iBytes + "</bytes></args>")))
            {
                string szTask = Oslib.GetStringFromIntptr(ref intptrData);
                if (Oslib.XmlTaskGetCommand(szTask) == "stackredirect")
                {
                    DriverextStack.GetTaskInfo(szTask, out string szReply, out _);
                    a_drvlet.StackReplies.Add(szReply);
                    continue;
                }
                string szDriverReply = CallDriver(a_drvlet, szTask);
                lock (a_drvlet)
                {
                    if (!Oslib.XmlIsStatusSuccess(WriteTask(a_drvlet.Reader, DriverextStack.CreateTask(szDriverReply, "driverentry"))))
                    {
                        break;
                    }
                }
            }
            a_drvlet.StackReplies.CompleteAdding();
            Oslib.FreeIntptr(ref intptrData);
        }

        /// <summary>
        /// One call of the driver, loaded at the drvlet's first call: its reply.
        /// </summary>
        private static string CallDriver(Drvlet a_drvlet, string a_szTask)
        {
            if (a_drvlet.DriverEntry == IntPtr.Zero)
            {
                Oslib.LexiconDllLoad(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.pathdriverdll), "DriverEntry", out a_drvlet.DriverEntry);
                if (a_drvlet.DriverEntry == IntPtr.Zero)
                {
                    return Oslib.XmlTaskGenerateReportStatus("fail", "nodriver");
                }
            }
            AppDriverInterface.DelegateDriverEntry delegatedriverentry = (AppDriverInterface.DelegateDriverEntry)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(a_drvlet.DriverEntry, typeof(AppDriverInterface.DelegateDriverEntry));
            IntPtr intptrTask = Oslib.GetIntPtrFromString(a_szTask);
            IntPtr intptrReply = delegatedriverentry(intptrTask);
            Oslib.FreeIntptr(ref intptrTask);
            // the driver keeps its reply
            return Oslib.GetStringFromIntptr(ref intptrReply);
        }

        private static IntPtr Rundrvlet(IntPtr a_intptrArgs)
        {
            string szArgs = Args(a_intptrArgs);
            Drvlet drvlet;
            switch (Oslib.XmlGetContent(szArgs, "action"))
            {
                case "start":
                    return StartDrvlet(szArgs, false);
                case "sendtask":
                    drvlet = Get<Drvlet>(szArgs);
                    if (drvlet == null)
                    {
                        return Reply("fail", "badobject");
                    }
                    string szStatus = WriteTask(drvlet.Reader, Oslib.XmlGetContent(szArgs, "sendtask"));
                    if (!Oslib.XmlIsStatusSuccess(szStatus))
                    {
                        return Oslib.GetIntPtrFromString(szStatus);
                    }
                    const int iBytes = 1024 * 1024;
                    IntPtr intptrData = Oslib.AllocIntptr(iBytes);
                    // The reply is waited for as long as the caller's timeout says.
                    Connection connection = null;
                    lock (ms_dictionaryObjects)
                    {
                        connection = ms_dictionaryObjects[drvlet.Writer] as Connection;
                    }
                    connection.TcpClient.ReceiveTimeout = int.TryParse(Oslib.XmlGetContent(szArgs, "timeout"), out int iTimeout) ? iTimeout : 0;
                    szStatus = SocketCall("<args><action>readtask</action>" + ObjectPtr(drvlet.Writer) + "<dataptr>" + intptrData.ToString("X") + "</dataptr><bytes>" + iBytes + "</bytes></args>");
                    string szReply = Oslib.XmlIsStatusSuccess(szStatus) ? Oslib.GetStringFromIntptr(ref intptrData) : szStatus;
                    Oslib.FreeIntptr(ref intptrData);
                    return Oslib.GetIntPtrFromString(szReply);
                case "stop":
                    drvlet = Get<Drvlet>(szArgs);
                    if (drvlet != null)
                    {
                        StopDrvlet(drvlet);
                        Remove(szArgs);
                    }
                    return Reply("success");
                default:
                    return Reply("fail", "badaction");
            }
        }

        private static IntPtr Remotedrvlet(IntPtr a_intptrArgs)
        {
            string szArgs = Args(a_intptrArgs);
            switch (Oslib.XmlGetContent(szArgs, "action"))
            {
                case "start":
                    return StartDrvlet(szArgs, true);
                case "write":
                case "readtask":
                    Drvlet drvletStack = DrvletOfConnection(Hex(Oslib.XmlGetContent(szArgs, "objectptr")));
                    return (drvletStack != null && drvletStack.Stack) ? StackCall(drvletStack, szArgs) : Socket(a_intptrArgs);
                case "stop":
                    Drvlet drvlet = DrvletOfConnection(Hex(Oslib.XmlGetContent(szArgs, "objectptr")));
                    if (drvlet != null)
                    {
                        StopDrvlet(drvlet);
                        lock (ms_dictionaryObjects)
                        {
                            foreach (var keyvaluepair in ms_dictionaryObjects)
                            {
                                if (keyvaluepair.Value == drvlet)
                                {
                                    ms_dictionaryObjects.Remove(keyvaluepair.Key);
                                    break;
                                }
                            }
                        }
                    }
                    return Reply("success");
                default:
                    return Reply("fail", "badaction");
            }
        }
    }
}

/*
 * Passes small commands between processes that share the configured process name, through one
 * shared XML file. A writer puts an action, optional data, its own identity, a UTC timestamp, an
 * audience rule and a staleness window into the file, retrying while another process holds it
 * open. A reader watches the file through OslibFile.Monitor; on each init, change, creation or
 * rename onto the file, it reads, parses and filters the message and passes a rebuilt XML string
 * to its callback. An instance becomes a reader or a writer through StartReader or StartWriter,
 * and Stop returns it to the unconfigured state. The monitor callback and Stop share a lock that
 * guards the callback and the last-seen timestamp.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
// ReSharper disable UnusedMember.Global
// ReSharper disable RedundantThisQualifier
// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo
// ReSharper disable InvertIf
// ReSharper disable UnusedType.Global
// ReSharper disable RedundantArgumentDefaultValue

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace drvletcore
{
    public class OslibIpc : IDisposable
    {
        /// <summary>
        /// Actions travel as their names in the action element and are read back with
        /// Enum.TryParse, so renaming a member breaks messages between processes built with
        /// different names.
        /// </summary>
        public enum Action
        {
            Unknown,
            /// <summary>
            /// a_szData = freeform/optional
            /// </summary>
            Custom,
            
            /// <summary>
            /// a_szData = freeform/optional
            /// </summary>
            Pause,
            
            /// <summary>
            /// a_szData = freeform/optional
            /// </summary>
            Start,
            
            /// <summary>
            /// a_szData = freeform/optional
            /// </summary>
            Stop
        }

        /// <summary>
        /// Each reader compares its own user name with the sender's. SpecificUser delivers only
        /// when they match, AllButUs only when they differ, and All always delivers.
        /// </summary>
        public enum AffectedUser         
        {                               
            All,             
            SpecificUser,
            AllButUs
        }

        /// <summary>
        /// Receives the parsed action and a rebuilt XML string that holds processid,
        /// processsessionid, username, action and data. It is called on the monitor's thread while
        /// the instance lock is held.
        /// </summary>
        public delegate void DelegateRead(Action a_action, string a_szXml);

        /// <summary>
        /// Unknown means not started; StartReader, StartWriter and Stop move the instance between
        /// the three states.
        /// </summary>
        private enum IpcType
        {
            Unknown,
            ReaderFile,
            WriterFile,
        }

        private readonly object m_objLock = new object();
        private IpcType m_ipctype;
        private DelegateRead m_delegateread = null;
        private string m_szFile;
        /// <summary>
        /// Read retry budget in seconds as given to StartReader; a negative value means 5. It is
        /// turned into attempts spaced 100 ms apart.
        /// </summary>
        private int m_iRetry = -1;
        /// <summary>
        /// Timestamp of the last message handed on. A message with exactly the same millisecond
        /// timestamp is dropped as a repeat.
        /// </summary>
        private DateTime m_datetimeLast = DateTime.MinValue;

        // os info
        private string m_szProcessId = "";
        private string m_szProcessSessionId = "";
        private string m_szUserName = "";

        /// <summary>
        /// Used only in reader mode. Stop disposes it.
        /// </summary>
        private readonly OslibFile.Monitor m_monitor = new OslibFile.Monitor();

        public OslibIpc()
        {
        }

        ~OslibIpc()
        {
            // The finalizer also goes through Stop, so the monitor is stopped even if Dispose was
            // never called.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// One-shot writer: configure, write once, stop. The result is the Write result; a failed
        /// StartWriter also gives false.
        /// </summary>
        public static bool Send(Action a_action, string a_szData = "", AffectedUser a_affecteduser = AffectedUser.All, int a_iStale = 0)
        {
            Oslib.LogDebug("send ipc action: " + a_action);

            bool blRes = false;
            OslibIpc ipc = new OslibIpc();
            if (ipc.StartWriter())
            {
                blRes = ipc.Write(a_action, a_szData, a_affecteduser, a_iStale);
                ipc.Stop();
            }

            if (!blRes)
            {
                Oslib.LogError("Unable to write inter process data");
            }

            Oslib.LogDebug("ipc action sent");
            return blRes;
        }

        /// <summary>
        /// Fails without side effects if the callback is null or the instance is already a reader
        /// or writer. a_iRetry sets the read retry budget in seconds, with -1 meaning the default.
        /// </summary>
        public bool StartReader(DelegateRead a_delegateread, int a_iRetry = -1)
        {
            if (a_delegateread == null)
            {
                Oslib.LogError("invalid args");
                return false;
            }
            
            if (m_ipctype != IpcType.Unknown)
            {
                Oslib.LogError("unable to start - already configured");
                return false;
            }

            m_delegateread = a_delegateread;
            m_szFile = GetFile();
            m_iRetry = a_iRetry;
            // Clearing the last-seen timestamp lets a freshly started reader accept a message
            // again even if an earlier run had seen it.
            m_datetimeLast = DateTime.MinValue;

            // These identity values are only compared with incoming messages; a reader never
            // writes them.
            m_szProcessId = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processid);
            m_szProcessSessionId = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processsessionid);
            m_szUserName = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.username);
            
            // The state changes to ReaderFile only after the monitor starts, so a failed start
            // leaves the instance unconfigured and StartReader can be called again.
            if (!m_monitor.Start(MonitorEventDelegate, m_szFile, true))
            {
                Oslib.LogError("Unable to start");
                return false;
            }

            m_ipctype = IpcType.ReaderFile;
            return true;
        }

        /// <summary>
        /// Unlike StartReader, no monitor is started; the file path and sender identity are only
        /// captured for WriteFile.
        /// </summary>
        public bool StartWriter()
        {
            if (m_ipctype != IpcType.Unknown)
            {
                Oslib.LogError("unable to start - already configured");
                return false;
            }

            m_szFile = GetFile();
            m_ipctype = IpcType.WriterFile;

            m_szProcessId = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processid);
            m_szProcessSessionId = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processsessionid);
            m_szUserName = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.username);

            return true;
        }

        public void Stop()
        {
            // Clearing the delegate under the lock means an event already waiting for the lock
            // returns at the null check instead of calling back after Stop.
            lock (m_objLock)
            {
                m_delegateread = null;
                m_ipctype = IpcType.Unknown;
            }
            // Outside the lock: the monitor waits for an event in flight, which waits for the lock.
            m_monitor.Stop();
            m_monitor.Dispose();
        }

        /// <summary>
        /// Only a writer can write. a_iRetry is a budget in seconds, with -1 meaning 5; a_iStale is
        /// the window in milliseconds that lets a reader starting later still accept the message.
        /// </summary>
        public bool Write(Action a_action, string a_szData, AffectedUser a_affecteduser = AffectedUser.All, int a_iStale = 0, int a_iRetry = -1)
        {
            Oslib.LogDebug("write data to ipc");

            switch (m_ipctype)
            {
                case IpcType.Unknown:
                case IpcType.ReaderFile:
                    Oslib.LogError("Not started yet or not a writer: " + m_ipctype);
                    return false;

                case IpcType.WriterFile:
                    return WriteFile(a_szData, a_action, a_affecteduser, a_iStale, a_iRetry == -1 ? 5 : a_iRetry);

                default:
                    throw new NotSupportedException("missing case statement: " + m_ipctype);
            }
        }

        /// <summary>
        /// Both the Dispose path and the finalizer path call Stop; no other resource is released
        /// here.
        /// </summary>
        protected virtual void Dispose(bool a_blDisposing)
        {
            Stop();
        }

        /// <summary>
        /// Builds RootCommonDirectoryLegacy/&lt;process name&gt;/&lt;lowercased name&gt;_ipc.xml;
        /// for process name "Foo" the file is Foo/foo_ipc.xml under that root. Readers and writers
        /// with the same process name therefore share one file.
        /// </summary>
        private static string GetFile()
        {
            string szProcessName = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.processname);
            string szDirectory = OslibFile.PathAppend(Oslib.CfgGetConst("RootCommonDirectoryLegacy"), szProcessName, null);
            return OslibFile.PathAppend(szDirectory, szProcessName.ToLowerInvariant() + "_ipc.xml", null);
        }

        private void MonitorEventDelegate(OslibFile.Monitor.EventType a_eventtype, string a_szFile)
        {
            Oslib.LogDebug("ipc file changed detected: " + a_eventtype + " <" + a_szFile + ">");

            // Holding the lock for the whole handling serialises events, so the delegate check,
            // the read and the update of the last-seen timestamp happen as one step.
            lock (m_objLock)
            {
                if (m_delegateread == null)
                {
                    Oslib.LogInfo("Delegate not set - ok if closing");
                    return;
                }

                // A rename whose target matches the watched file (compared case-insensitively on
                // the PathSplit result) means a new file was moved into place, so it is read like
                // a creation. Any other rename is treated as a deletion and ignored.
                if (a_eventtype == OslibFile.Monitor.EventType.Renamed)
                {
                    if (string.IsNullOrEmpty(m_szFile) || !OslibFile.PathSplit(a_szFile, true).Equals(OslibFile.PathSplit(m_szFile, true), StringComparison.OrdinalIgnoreCase))
                    {
                        a_eventtype = OslibFile.Monitor.EventType.Deleted;
                    }
                    else
                    {
                        a_eventtype = OslibFile.Monitor.EventType.Created;
                    }
                }

                switch (a_eventtype)
                {
                    case OslibFile.Monitor.EventType.Init:
                    case OslibFile.Monitor.EventType.Changed:
                    case OslibFile.Monitor.EventType.Created:
                        {
                            Action action;
                            // A null result means nothing should be delivered: the read failed,
                            // the message was invalid, stale, already seen or meant for other
                            // users.
                            string szData = ReadFile(a_eventtype, out action);
                            if (szData != null)
                            {
                                m_delegateread(action, szData);
                            }
                        }
                        break;
                    case OslibFile.Monitor.EventType.Deleted:
                        Oslib.LogDebug("file was deleted, but we do not care");
                        break;

                    default:
                        Oslib.LogError("Unhandled event type");
                        break;
                }
            }
        }

        /// <summary>
        /// Opens with FileShare.Read, so it cannot open the file while a writer holds it with
        /// FileShare.None. That gives an IOException, which is retried.
        /// </summary>
        private string ReadFile(OslibFile.Monitor.EventType a_eventtype, out Action a_action)
        {
            Oslib.LogDebug("read ipc data");
            a_action = Action.Unknown;

            if (string.IsNullOrEmpty(m_szFile))
            {
                Oslib.LogError("ipc file not set");
                return null;
            }

            string szValue;
            // The budget in seconds becomes attempts 100 ms apart: the default 5 gives 5*1000/100
            // = 50 attempts, about 5 seconds. A budget of 0 gives no attempt, and the method
            // returns null at once.
            int iRetry = m_iRetry;
            if (iRetry < 0)
            {
                iRetry = 5;
            }
            iRetry = iRetry * 1000 / 100;

            for (; iRetry > 0; iRetry--)
            {
                try
                {
                    using (FileStream fs = new FileStream(m_szFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                        {
                            szValue = sr.ReadToEnd();
                        }
                    }


                    // Parsing runs inside the try, so an exception from ParseData that is not an
                    // I/O error ends the loop instead of being retried.
                    szValue = ParseData(a_eventtype, szValue, out a_action);
                    Oslib.LogDebug("got ipc data");
                    return szValue;
                }
                catch (Exception ex)
                {
                    // Only sharing and access errors are treated as temporary. On the last attempt
                    // the loop gives up with an error instead of sleeping again.
                    if (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        Oslib.LogDebug("File in use <" + m_szFile + ">" + ex.Message);
                        if (iRetry <= 1)
                        {
                            Oslib.LogError("File in use too long <" + m_szFile + ">: " + ex.Message);
                            break;
                        }
                        Thread.Sleep(100);
                        continue;
                    }

                    Oslib.LogError("Unable to read inter process data to <" + m_szFile + ">: " + ex.Message);
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads tags with Oslib.XmlGetContent, step by step from oslibipc to message to each
        /// field. time, processid, processsessionid, username, action and affecteduser are
        /// required; a missing or non-numeric stale becomes 0, and data may be empty.
        /// </summary>
        private string ParseData(OslibFile.Monitor.EventType a_eventtype, string a_szData, out Action a_action)
        {
            a_action = Action.Unknown;

            string szMessage = Oslib.XmlGetContent(a_szData, "oslibipc");
            if (string.IsNullOrEmpty(szMessage))
            {
                Oslib.LogError("Invalid XML data: " + a_szData);
                return null;
            }

            szMessage = Oslib.XmlGetContent(szMessage, "message");
            if (string.IsNullOrEmpty(szMessage))
            {
                Oslib.LogError("Invalid message tag: " + a_szData);
                return null;
            }

            string szValue = Oslib.XmlGetContent(szMessage, "stale");
            if (string.IsNullOrEmpty(szValue) || !int.TryParse(szValue, out int iStale))
            {
                Oslib.LogError("Invalid stale: " + szValue);
                iStale = 0;
            }

            szValue = Oslib.XmlGetContent(szMessage, "time");
            // The time must match the writer's exact format. It is parsed with no kind, but it was
            // written from UtcNow, so comparing it with DateTime.UtcNow below lines up.
            if (!DateTime.TryParseExact(szValue, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime DateTimeSent))
            {
                Oslib.LogError("Invalid date format: " + szValue);
                return null;
            }

            string szProcessId = Oslib.XmlGetContent(szMessage, "processid");
            if (string.IsNullOrEmpty(szProcessId))
            {
                Oslib.LogError("Invalid processid");
                return null;
            }

            string szProcessSessionId = Oslib.XmlGetContent(szMessage, "processsessionid");
            if (string.IsNullOrEmpty(szProcessSessionId))
            {
                Oslib.LogError("Invalid processsessionid");
                return null;
            }

            string szUserName = Oslib.XmlGetContent(szMessage, "username");
            if (string.IsNullOrEmpty(szUserName))
            {
                Oslib.LogError("Invalid username");
                return null;
            }

            string szAction = Oslib.XmlGetContent(szMessage, "action");
            if (!Enum.TryParse(szAction, out Action action))
            {
                Oslib.LogError("not a supported action: " + szMessage);
                return null;
            }
            
            if (!Enum.TryParse(Oslib.XmlGetContent(szMessage, "affecteduser"), out AffectedUser Affecteduser))
            {
                Oslib.LogError("not a supported affected user: " + szMessage);
                return null;
            }

            string szData = Oslib.XmlGetContent(szMessage, "data");

            // Ignore stale messages
            if (a_eventtype == OslibFile.Monitor.EventType.Init)
            {
                if (iStale == 0 || DateTime.Compare(DateTimeSent.AddMilliseconds(iStale), DateTime.UtcNow) <= 0)
                {
                    Oslib.LogDebug("data is from before we started or too old");
                    return null;
                }
                
                Oslib.LogDebug("process stale message: " + szValue);
            }
            
            // Ignore if we already processed this message
            if (m_datetimeLast == DateTimeSent)
            {
                Oslib.LogDebug("already processed this message");
                return null;
            }
            
            // The timestamp is recorded before the audience filter, so a message that is filtered
            // out also counts as already seen.
            m_datetimeLast = DateTimeSent;
            
            switch (Affecteduser)
            {
                // The user compared is the sender's own user name from the message. This branch
                // delivers only to readers running as that same user.
                case AffectedUser.SpecificUser:
                    if (m_szUserName != szUserName)
                    {
                        Oslib.LogDebug("ignore since not for us: " + m_szUserName + ";" + szMessage);
                        return null;
                    }
                    // else fall through...
                    goto case AffectedUser.All;

                case AffectedUser.AllButUs:
                    if (m_szUserName == szUserName)
                    {
                        Oslib.LogDebug("ignore for us: " + m_szUserName + ";" + szMessage);
                        return null;
                    }
                    // else fall through...
                    goto case AffectedUser.All;

                case AffectedUser.All:
                    // Rebuild since we no longer need the stale attribute
                    a_szData = "<oslibipc>\r\n" +
                        "\t<processid>" + szProcessId + "</processid>\r\n" +
                        "\t<processsessionid>" + szProcessSessionId + "</processsessionid>\r\n" +
                        "\t<username><![CDATA[" + szUserName + "]]></username>\r\n" +
                        "\t<action><![CDATA[" + szAction + "]]></action>\r\n" +
                        "\t<data><![CDATA[" + szData + "]]></data>\r\n" +
                        "</oslibipc>\r\n";
                    a_action = action;
                    Oslib.LogDebug("got ipc data: " + a_szData);
                    return a_szData;
                default:
                    Oslib.LogError("***not implemented***");
                    return null;
            }
        }

        private bool WriteFile(string a_szData, Action a_action, AffectedUser a_affecteduser, int a_iStale, int a_iRetry)
        {
            try
            {
                // The message file is created on demand, so its parent directory is created first;
                // an empty path or a failed create ends the write with false.
                if (string.IsNullOrEmpty(m_szFile) ||
                    !OslibDirectory.Create(OslibFile.PathBase(m_szFile, true), true, true, false, 500))
                {
                    Oslib.LogError("Unable to create directory: " + Path.GetDirectoryName(m_szFile));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Oslib.LogError("Unable to create directory for <" + m_szFile + ">: " + ex.Message);
                return false;
            }


            // ParseData reads this layout back. The time format and the tag names must match that
            // parser exactly. Username and data are wrapped in CDATA so their markup characters do
            // not break the tags.
            string szData = "<?xml version='1.0' ?>\r\n" +
                            "<oslibipc>\r\n" +
                            "\t<message>\r\n" +
                            "\t\t<stale>" + a_iStale.ToString(CultureInfo.InvariantCulture) + "</stale>\r\n" +
                            "\t\t<time>" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "</time>\r\n" +
                            "\t\t<processid>" + m_szProcessId + "</processid>\r\n" +
                            "\t\t<processsessionid>" + m_szProcessSessionId + "</processsessionid>\r\n" +
                            "\t\t<username><![CDATA[" + m_szUserName + "]]></username>\r\n" +
                            "\t\t<action>" + a_action + "</action>\r\n" +
                            "\t\t<affecteduser>" + a_affecteduser + "</affecteduser>\r\n" +
                            "\t\t<data><![CDATA[" + a_szData + "]]></data>\r\n" +
                            "\t</message>\r\n" +
                            "</oslibipc>\r\n";            


            // Same conversion as ReadFile: seconds times 10 gives attempts 100 ms apart, so 5
            // gives 50 attempts. FileShare.None keeps readers out until the stream is closed.
            for (int iRetry = a_iRetry * 1000 / 100; iRetry > 0; iRetry--)
            {
                try
                {
                    // OpenOrCreate keeps the old bytes, so a shorter new message would leave the
                    // tail of a longer old one in the file.
                    using (FileStream fs = new FileStream(m_szFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            // https://docs.microsoft.com/en-us/dotnet/api/system.io.streamwriter.write?view=netframework-4.8
                            sw.Write(szData);
                            // The writer buffers, so it must flush before fs.Position shows the
                            // real end of the new content. SetLength then cuts off any leftover
                            // bytes from an earlier, longer message.
                            sw.Flush();
                            fs.SetLength(fs.Position);
                        }
                    }

                    Oslib.LogDebug("wrote ipc data");
                    return true;
                }
                catch (Exception ex)
                {
                    // As in ReadFile, only access and I/O errors are retried. After the last
                    // attempt, or on any other exception, the method falls through and returns
                    // false.
                    if (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        Oslib.LogDebug("File in use <" + m_szFile + ">" + ex.Message);
                        if (iRetry <= 1)
                        {
                            Oslib.LogError("File in use too long <" + m_szFile + ">: " + ex.Message);
                            break;
                        }
                        Thread.Sleep(100);
                        continue;
                    }

                    Oslib.LogError("Unable to write data to <" + m_szFile + ">: " + ex.Message);
                    break;
                }
            }
            return false;
        }
    }
}

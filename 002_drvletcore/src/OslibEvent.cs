using System;
using System.IO;
using System.Threading;

namespace drvletcore
{
    /// <summary>
    /// A named auto-reset event that programs share. The event is a folder under the data root's
    /// events folder; Set leaves a signal file in it and a Wait takes that file, so one Set wakes
    /// one Wait, in whichever process.
    /// </summary>
    public class OslibEvent : IDisposable
    {
        private string m_szFolder;
        private bool m_blCreated;

        private static string Folder(string a_szName)
        {
            return Path.Combine(Oslib.GetDataRoot(), "events", a_szName);
        }

        private string Signal()
        {
            return Path.Combine(m_szFolder, "signal");
        }

        /// <summary>
        /// Makes a new event of that name.
        /// </summary>
        public string Create(in string a_szName)
        {
            if (string.IsNullOrEmpty(a_szName) || a_szName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "badname");
            }
            m_szFolder = Folder(a_szName);
            Directory.CreateDirectory(m_szFolder);
            File.Delete(Path.Combine(m_szFolder, "signal"));
            m_blCreated = true;
            return Oslib.XmlTaskGenerateReportStatus("success");
        }

        /// <summary>
        /// Opens an event that another program created.
        /// </summary>
        public string Open(in string a_szName)
        {
            if (string.IsNullOrEmpty(a_szName) || a_szName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Directory.Exists(Folder(a_szName)))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "notfound");
            }
            m_szFolder = Folder(a_szName);
            return Oslib.XmlTaskGenerateReportStatus("success");
        }

        public string Set()
        {
            if (m_szFolder == null || !Directory.Exists(m_szFolder))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "notopen");
            }
            File.WriteAllText(Signal(), "");
            return Oslib.XmlTaskGenerateReportStatus("success");
        }

        /// <summary>
        /// Waits for a Set (a negative time waits for ever); the status is timeout when none came.
        /// </summary>
        public string Wait(in int a_iMs)
        {
            if (m_szFolder == null)
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "notopen");
            }
            DateTime datetimeEnd = DateTime.UtcNow.AddMilliseconds(a_iMs);
            while (true)
            {
                if (File.Exists(Signal()))
                {
                    try
                    {
                        // Only one waiter can move the signal away: that one is woken.
                        string szTaken = Signal() + "." + Environment.ProcessId + "." + Thread.CurrentThread.ManagedThreadId;
                        File.Move(Signal(), szTaken);
                        File.Delete(szTaken);
                        return Oslib.XmlTaskGenerateReportStatus("success");
                    }
                    catch (IOException)
                    {
                        // another waiter took it
                    }
                }
                if (!Directory.Exists(m_szFolder))
                {
                    return Oslib.XmlTaskGenerateReportStatus("fail", "closed");
                }
                if (a_iMs >= 0 && DateTime.UtcNow >= datetimeEnd)
                {
                    return Oslib.XmlTaskGenerateReportStatus("timeout");
                }
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Closes the event; the program that created it removes it.
        /// </summary>
        public void Close()
        {
            if (m_blCreated && m_szFolder != null)
            {
                try
                {
                    Directory.Delete(m_szFolder, true);
                }
                catch (IOException)
                {
                }
            }
            m_szFolder = null;
            m_blCreated = false;
        }

        public void Dispose()
        {
            Close();
        }
    }
}

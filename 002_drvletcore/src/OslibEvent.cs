using System;
using System.IO;
using System.Linq;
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

        /// <summary>
        /// The event's folder; characters a file name can't hold become '_'.
        /// </summary>
        private static string Folder(string a_szName)
        {
            string szName = a_szName;
            foreach (char ch in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' }))
            {
                szName = szName.Replace(ch, '_');
            }
            return Path.Combine(Oslib.GetDataRoot(), "events", szName);
        }

        private string Signal()
        {
            return Path.Combine(m_szFolder, "signal");
        }

        /// <summary>
        /// Makes a new event of that name; while the program that made one runs, another Create of
        /// the name fails with alreadyexists (and the event is opened).
        /// </summary>
        public string Create(in string a_szName)
        {
            if (string.IsNullOrEmpty(a_szName))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "badname");
            }
            m_szFolder = Folder(a_szName);
            string szOwner = Path.Combine(m_szFolder, "owner");
            if (File.Exists(szOwner) && int.TryParse(File.ReadAllText(szOwner), out int iOwner) && iOwner != Environment.ProcessId && Running(iOwner))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "alreadyexists");
            }
            Directory.CreateDirectory(m_szFolder);
            File.Delete(Signal());
            File.WriteAllText(szOwner, Environment.ProcessId.ToString());
            m_blCreated = true;
            return Oslib.XmlTaskGenerateReportStatus("success");
        }

        private static bool Running(int a_iPid)
        {
            try
            {
                return !System.Diagnostics.Process.GetProcessById(a_iPid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens an event that another program created.
        /// </summary>
        public string Open(in string a_szName)
        {
            if (string.IsNullOrEmpty(a_szName) || !Directory.Exists(Folder(a_szName)))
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

using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace drvletcore
{
    /// <summary>
    /// A named auto-reset event that programs share. The event is a folder under the data root's
    /// events folder; Set leaves a signal file in it and a Wait takes that file, so one Set wakes
    /// one Wait, in whichever process. Like a named event it lives while a program that created or
    /// opened it runs.
    /// </summary>
    public class OslibEvent : IDisposable
    {
        private string m_szFolder;
        private string m_szHolder;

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
        /// Makes a new event of that name. While another program holds one (it created or opened
        /// it, and runs), Create fails with alreadyexists, and the event is opened.
        /// </summary>
        public string Create(in string a_szName)
        {
            if (string.IsNullOrEmpty(a_szName))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "badname");
            }
            m_szFolder = Folder(a_szName);
            Hold();
            if (Held(true))
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "alreadyexists");
            }
            File.Delete(Signal());
            return Oslib.XmlTaskGenerateReportStatus("success");
        }

        /// <summary>
        /// Records this handle of the event: a file holder.&lt;pid&gt;.&lt;id&gt; in its folder.
        /// </summary>
        private void Hold()
        {
            m_szHolder = Path.Combine(m_szFolder, "holder." + Environment.ProcessId + "." + Guid.NewGuid().ToString("N"));
            while (true)
            {
                Directory.CreateDirectory(m_szFolder);
                try
                {
                    File.WriteAllText(m_szHolder, "");
                    return;
                }
                catch (DirectoryNotFoundException)
                {
                    // the last holder removed the folder meanwhile
                }
            }
        }

        /// <summary>
        /// True while a running program holds the event through another handle (with
        /// a_blOtherProgram, another program); the holders that no longer run are removed.
        /// </summary>
        private bool Held(bool a_blOtherProgram)
        {
            bool blHeld = false;
            try
            {
                foreach (string szFile in Directory.GetFiles(m_szFolder, "holder.*"))
                {
                    string[] aszPart = Path.GetFileName(szFile).Split('.');
                    if (szFile == m_szHolder || aszPart.Length != 3 || !int.TryParse(aszPart[1], out int iPid) || (a_blOtherProgram && iPid == Environment.ProcessId))
                    {
                        continue;
                    }
                    if (Running(iPid))
                    {
                        blHeld = true;
                    }
                    else
                    {
                        File.Delete(szFile);
                    }
                }
            }
            catch (IOException)
            {
                // the folder is gone
            }
            return blHeld;
        }

        private static bool Running(int a_iPid)
        {
            try
            {
                return Oslib.IsRunning(System.Diagnostics.Process.GetProcessById(a_iPid));
            }
            catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException)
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
            Hold();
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
        /// Closes this handle; the last holder removes the event.
        /// </summary>
        public void Close()
        {
            if (m_szHolder != null)
            {
                File.Delete(m_szHolder);
                if (!Held(false))
                {
                    try
                    {
                        File.Delete(Signal());
                        // not when a new holder came meanwhile
                        Directory.Delete(m_szFolder, false);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            m_szFolder = null;
            m_szHolder = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}

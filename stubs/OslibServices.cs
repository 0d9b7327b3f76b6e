// Stand-in for the native services library behind Oslib's entry points (m_delegatecfgmgrdata,
// m_delegateoslibsocket, m_delegateoslibrundrvlet, m_delegateoslibremotedrvlet,
// m_delegateoslibimage). Each entry takes <args><action>…</action>…</args> through a
// zero-terminated string and answers with a reply holding a <status>; Oslib.Initialize binds
// them by name. This file holds what the entries share: the table of the objects they hand out
// as objectptr, and the reading and writing of their strings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace drvletcore
{
    internal static partial class OslibServices
    {
        private static readonly Dictionary<long, object> ms_dictionaryObjects = new Dictionary<long, object>();
        private static long ms_lNextObject = 0x1000;

        /// <summary>
        /// The library's start: the stand-in scanners (stubs/modeldirs) are plugged in, their
        /// records copied into the data root's model folders when it has none.
        /// </summary>
        private static void Start()
        {
            string szFolder = Oslib.GetModelDirsFolder();
            if (Directory.GetFiles(szFolder, "*.xml").Length > 0)
            {
                return;
            }
            System.Reflection.Assembly assembly = typeof(OslibServices).Assembly;
            foreach (string szResource in assembly.GetManifestResourceNames())
            {
                const string szPrefix = "stubs.modeldirs.";
                if (szResource.StartsWith(szPrefix, StringComparison.Ordinal))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(szResource))
                    using (FileStream filestream = File.Create(Path.Combine(szFolder, szResource.Substring(szPrefix.Length))))
                    {
                        stream.CopyTo(filestream);
                    }
                }
            }
        }

        private static string Args(IntPtr a_intptrArgs)
        {
            return Oslib.GetStringFromIntptr(ref a_intptrArgs);
        }

        /// <summary>
        /// A reply for the caller, who frees it with Oslib.MemFree.
        /// </summary>
        private static IntPtr Reply(string a_szStatus, string a_szStatusInfo = "", string a_szContent = "")
        {
            return Oslib.GetIntPtrFromString("<reply><status>" + a_szStatus + "</status>" +
                (string.IsNullOrEmpty(a_szStatusInfo) ? "" : "<statusinfo>" + a_szStatusInfo + "</statusinfo>") +
                a_szContent + "</reply>");
        }

        private static long Add(object a_object)
        {
            lock (ms_dictionaryObjects)
            {
                long lObject = ms_lNextObject++;
                ms_dictionaryObjects[lObject] = a_object;
                return lObject;
            }
        }

        private static T Get<T>(string a_szArgs, string a_szTag = "objectptr") where T : class
        {
            lock (ms_dictionaryObjects)
            {
                return ms_dictionaryObjects.TryGetValue(Hex(Oslib.XmlGetContent(a_szArgs, a_szTag)), out object objectFound) ? objectFound as T : null;
            }
        }

        private static void Remove(string a_szArgs)
        {
            lock (ms_dictionaryObjects)
            {
                ms_dictionaryObjects.Remove(Hex(Oslib.XmlGetContent(a_szArgs, "objectptr")));
            }
        }

        private static long Hex(string a_sz)
        {
            return long.TryParse((a_sz ?? "").Trim(), NumberStyles.HexNumber, null, out long l) ? l : 0;
        }

        private static string ObjectPtr(long a_lObject, string a_szTag = "objectptr")
        {
            return "<" + a_szTag + ">" + a_lObject.ToString("X") + "</" + a_szTag + ">";
        }

        /// <summary>
        /// Starts a drvlet program; a .NET program runs under Mono where Windows is not the host.
        /// With a_blReadOutput the caller reads what it prints.
        /// </summary>
        private static Process StartProgram(string a_szProgram, string a_szArguments, bool a_blReadOutput = false)
        {
            ProcessStartInfo processstartinfo = Oslib.OsIsWindows() || !a_szProgram.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo(a_szProgram, a_szArguments)
                : new ProcessStartInfo("mono", "\"" + a_szProgram + "\" " + a_szArguments);
            processstartinfo.UseShellExecute = false;
            processstartinfo.RedirectStandardOutput = a_blReadOutput;
            processstartinfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(a_szProgram));
            return Process.Start(processstartinfo);
        }
    }
}

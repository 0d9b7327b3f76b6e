using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace drvletcore
{
    /// <summary>
    /// Logging, the debug level and unmanaged memory.
    /// </summary>
    public sealed partial class Oslib
    {
        private static int ms_iDebugLevel = -1;
        private static readonly object ms_objectLog = new object();
        private static readonly System.Collections.Generic.List<object> ms_lobjectMemmaps = new System.Collections.Generic.List<object>();

        /// <summary>
        /// The log file of this program under the data root: logs/&lt;assembly name&gt;.log.
        /// </summary>
        public static string GetLogFile()
        {
            string szName = CfgGetDrvlet(CfgDrvlet.assemblyname);
            if (szName == "")
            {
                szName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "drvlet";
            }
            return DataPath("logs", szName + ".log");
        }

        /// <summary>
        /// Errors are always written; info and perf lines when the debug level is not 0; debug
        /// lines when its bit 0x1 is set.
        /// </summary>
        private static void Log(string a_szLevel, bool a_blWrite, string a_szMessage, string a_szFile, int a_iLine)
        {
            if (!a_blWrite)
            {
                return;
            }
            try
            {
                string szLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Environment.ProcessId + " " + a_szLevel + " " +
                    a_szMessage + (string.IsNullOrEmpty(a_szFile) ? "" : " [" + Path.GetFileName(a_szFile.Replace('\\', '/')) + ":" + a_iLine + "]") +
                    Environment.NewLine;
                string szFile = GetLogFile();
                lock (ms_objectLog)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(szFile));
                    File.AppendAllText(szFile, szLine);
                }
            }
            catch (IOException)
            {
                // logging never stops the program
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public static void LogDebug(in string a_szMessage, in string a_szFile = "", in int a_iLine = 0)
        {
            Log("DEBUG", (GetDebugLevel() & 1) != 0, a_szMessage, a_szFile, a_iLine);
        }

        public static void LogInfo(in string a_szMessage, in string a_szFile = "", in int a_iLine = 0)
        {
            Log("INFO", GetDebugLevel() != 0, a_szMessage, a_szFile, a_iLine);
        }

        public static void LogPerf(in string a_szMessage, in string a_szFile = "", in int a_iLine = 0)
        {
            Log("PERF", GetDebugLevel() != 0, a_szMessage, a_szFile, a_iLine);
        }

        public static void LogError(in string a_szMessage, in string a_szFile = "", in int a_iLine = 0)
        {
            Log("ERROR", true, a_szMessage, a_szFile, a_iLine);
        }

        public static string GetSourcePath([CallerFilePath] string a_szFile = "")
        {
            return a_szFile;
        }

        public static int GetLineNum([CallerLineNumber] int a_iLine = 0)
        {
            return a_iLine;
        }

        /// <summary>
        /// The debug bit mask: set by the caller's identity, else the one saved in drvlet_debug.ini
        /// ([dbgdrvlets] DebugLevel), else 0.
        /// </summary>
        public static int GetDebugLevel()
        {
            if (ms_iDebugLevel < 0)
            {
                int.TryParse(CfgGetIni("drvlet_debug.ini", "dbgdrvlets", "DebugLevel", "0"), out int iLevel);
                ms_iDebugLevel = Math.Max(iLevel, 0);
            }
            return ms_iDebugLevel;
        }

        /// <summary>
        /// Sets the debug level, and with a_blSave keeps it for the next programs.
        /// </summary>
        public static void SetDebugLevel(in int a_iLevel, in bool a_blSave, out string a_szReply)
        {
            if (a_iLevel < 0)
            {
                a_szReply = XmlTaskGenerateReportStatus("fail", "badvalue");
                return;
            }
            ms_iDebugLevel = a_iLevel;
            if (a_blSave)
            {
                IniWrite(DataPath("drvlet_debug.ini"), "dbgdrvlets", "DebugLevel", a_iLevel.ToString());
            }
            a_szReply = XmlTaskGenerateReportStatus("success");
        }

        //==========================================================================================
        // Unmanaged memory
        //==========================================================================================

        /// <summary>
        /// The string as a zero-terminated UTF-8 buffer, freed with FreeIntptr (or MemFree when it
        /// is handed on as a reply).
        /// </summary>
        public static IntPtr GetIntPtrFromString(in string a_sz, in bool a_blForNative = false)
        {
            byte[] abData = Encoding.UTF8.GetBytes(a_sz ?? "");
            IntPtr intptr = Marshal.AllocHGlobal(abData.Length + 1);
            Marshal.Copy(abData, 0, intptr, abData.Length);
            Marshal.WriteByte(intptr, abData.Length, 0);
            return intptr;
        }

        /// <summary>
        /// The zero-terminated UTF-8 string at the pointer; "" for none. Nothing is freed.
        /// </summary>
        public static string GetStringFromIntptr(ref IntPtr a_intptr)
        {
            if (a_intptr == IntPtr.Zero)
            {
                return "";
            }
            int iLength = 0;
            while (Marshal.ReadByte(a_intptr, iLength) != 0)
            {
                iLength++;
            }
            byte[] abData = new byte[iLength];
            Marshal.Copy(a_intptr, abData, 0, iLength);
            return Encoding.UTF8.GetString(abData);
        }

        public static void FreeIntptr(ref IntPtr a_intptr)
        {
            if (a_intptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(a_intptr);
                a_intptr = IntPtr.Zero;
            }
        }

        public static IntPtr AllocIntptr(in int a_iBytes)
        {
            IntPtr intptr = Marshal.AllocHGlobal(a_iBytes);
            Marshal.WriteByte(intptr, 0, 0);
            return intptr;
        }

        /// <summary>
        /// Frees a reply of an entry point of the services (allocated as GetIntPtrFromString does).
        /// </summary>
        public static void MemFree(IntPtr a_intptr, string a_szFile = "", int a_iLine = 0)
        {
            if (a_intptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(a_intptr);
            }
        }

        /// <summary>
        /// Writes a_lSize bytes of the stream from a_lOffset (0: all that follows) to the file
        /// a_szName (a new file with a_blCreateNew) and maps it; the map stays open for the
        /// process, its view and the file name are handed out.
        /// </summary>
        public static string MemmapCreateFromStream(Stream a_stream, string a_szName, long a_lOffset, long a_lSize, bool a_blCreateNew, out IntPtr a_intptrMem, out string a_szMemName, int a_iReserved)
        {
            a_intptrMem = IntPtr.Zero;
            a_szMemName = a_szName;
            try
            {
                long lSize = (a_lSize > 0) ? a_lSize : a_stream.Length - a_lOffset;
                using (FileStream filestream = new FileStream(a_szName, a_blCreateNew ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
                {
                    a_stream.Seek(a_lOffset, SeekOrigin.Begin);
                    byte[] abBuffer = new byte[81920];
                    for (long lDone = 0; lDone < lSize;)
                    {
                        int iRead = a_stream.Read(abBuffer, 0, (int)Math.Min(abBuffer.Length, lSize - lDone));
                        if (iRead <= 0)
                        {
                            break;
                        }
                        filestream.Write(abBuffer, 0, iRead);
                        lDone += iRead;
                    }
                }
                MemoryMappedFile memorymappedfile = MemoryMappedFile.CreateFromFile(a_szName, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
                MemoryMappedViewAccessor accessor = memorymappedfile.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
                unsafe
                {
                    byte* pb = null;
                    accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pb);
                    a_intptrMem = (IntPtr)pb;
                }
                lock (ms_lobjectMemmaps)
                {
                    ms_lobjectMemmaps.Add(accessor);
                }
                return XmlTaskGenerateReportStatus("success");
            }
            catch (Exception exception)
            {
                LogError("memmap failed: " + a_szName + ": " + exception.Message);
                return XmlTaskGenerateReportStatus("fail", "memmap");
            }
        }
    }
}

// Stand-in for the FADGI image library that drvletfadgi's lexexe loads from <BaseHost>/files
// (hippo.dll, exports HipEntry and GpuSupportedEntry); the library itself can't be had. It
// reports one illumination, fadgi, takes the setup tasks, and passes each page image given by
// setinput on as its output at the next getoutput.
using System;
using drvletcore;

namespace hippo
{
    public static class Hippo
    {
        private static readonly object ms_objectLock = new object();
        private static IntPtr ms_intptrReply = IntPtr.Zero;
        private static string ms_szInput = "";

        private static string Status(string a_szStatus, string a_szContent = "")
        {
            return Oslib.XmlTaskBegin() + Oslib.XmlTaskGenerateReportStatus(a_szStatus, null, null, false) + a_szContent + Oslib.XmlTaskEnd();
        }

        /// <summary>
        /// One task in, its reply out; the reply stays the library's until the next call.
        /// </summary>
        public static IntPtr HipEntry(IntPtr a_intptrTask)
        {
            lock (ms_objectLock)
            {
                string szTask = Oslib.GetStringFromIntptr(ref a_intptrTask);
                string szReply;
                switch (Oslib.XmlTaskGetCommand(szTask))
                {
                    case "querysupport":
                        szReply = Status("success", "\t<reportinquiry>\n\t\t<inquiryitem><id>illumination</id><values><value>fadgi</value></values></inquiryitem>\n\t</reportinquiry>\n");
                        break;
                    case "setinput":
                        ms_szInput = Oslib.XmlGetContent(szTask, "setinput");
                        szReply = Status("success");
                        break;
                    case "getoutput":
                        szReply = (ms_szInput == "") ? Status("endofoutput") : Status("success", "\t<reportimage>" + ms_szInput + "</reportimage>\n");
                        ms_szInput = "";
                        break;
                    default:
                        szReply = Status("success");
                        break;
                }
                Oslib.FreeIntptr(ref ms_intptrReply);
                ms_intptrReply = Oslib.GetIntPtrFromString(szReply);
                return ms_intptrReply;
            }
        }

        /// <summary>
        /// 1 when a GPU serves the library; there is none here.
        /// </summary>
        public static int GpuSupportedEntry()
        {
            return 0;
        }
    }
}

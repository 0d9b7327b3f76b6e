using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace drvletcore
{
    /// <summary>
    /// The lexexe process: the image post-processing step of a scan. It takes its tasks over a
    /// socket from the caller named in --identity (addr, port, and source adf or flatbed), and
    /// answers each either through the image library (PreHipEntry, HipEntry, PostHipEntry) or
    /// through its own managed pipeline (NoHipEntry with the NoHip helpers). It stops after
    /// interfaceclose.
    /// </summary>
    public class Lexexe : IDisposable
    {
        private static Lexexe ms_lexexe;

        private Settings m_settingsConfig;
        private Settings m_settingsDriverext;
        private bool m_blUsesHippo;
        private IntPtr m_intptrHipEntry = IntPtr.Zero;
        private AppDriverInterface.DelegateDriverEntry m_delegateHipEntry;
        private OslibSocket m_socketCaller;
        private string m_szSocketAddr = "";
        private string m_szSocketPort = "";

        /// <summary>
        /// True when this lexexe serves the flatbed source.
        /// </summary>
        protected bool IsFlatbed { get; private set; }

        public Lexexe()
        {
        }

        /// <summary>
        /// Runs Init, then Run, then Exit with the code.
        /// </summary>
        public static void Program(Lexexe a_lexexe, string[] a_aszArgs, Settings a_settingsConfig, Settings a_settingsDriverext)
        {
            ExitCode exitcode = a_lexexe.Init(a_aszArgs, a_settingsConfig, a_settingsDriverext);
            if (exitcode == ExitCode.NoError)
            {
                exitcode = a_lexexe.Run();
            }
            a_lexexe.Exit(exitcode);
        }

        private ExitCode Init(string[] a_aszArgs, Settings a_settingsConfig, Settings a_settingsDriverext)
        {
            ms_lexexe = this;
            m_settingsConfig = a_settingsConfig;
            m_settingsDriverext = a_settingsDriverext;

            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null || !Oslib.Initialize(this, assembly, Oslib.DrvletType.lexexe))
            {
                return ExitCode.OslibFailed;
            }
            string szIdentity = Oslib.GetIdentity();
            m_szSocketAddr = Oslib.XmlGetContent(szIdentity, "addr");
            m_szSocketPort = Oslib.XmlGetContent(szIdentity, "port");
            IsFlatbed = Oslib.XmlGetContent(szIdentity, "source") == "flatbed";
            if (!Oslib.XmlIsStatusSuccess(Oslib.Interfaceopen()))
            {
                return ExitCode.OslibFailed;
            }
            CfgmgrDataLanguage.SetUiLanguage(false);
            FormResources.MessageBoxCaption = FormResources.String("Title", Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblytitle));

            ExitCode exitcode = Initialize(a_aszArgs, out m_blUsesHippo);
            if (exitcode != ExitCode.NoError)
            {
                Oslib.LogError("drvlet did not initialize");
                Oslib.Interfaceclose();
                return exitcode;
            }
            if (m_blUsesHippo && !HippoLoad())
            {
                Oslib.LogError("unable to load the image library");
                Oslib.Interfaceclose();
                return ExitCode.MissingFile;
            }
            return ExitCode.NoError;
        }

        /// <summary>
        /// Reads the tasks of the caller and writes a reply for each, until interfaceclose.
        /// </summary>
        private ExitCode Run()
        {
            if (string.IsNullOrEmpty(m_szSocketAddr) || string.IsNullOrEmpty(m_szSocketPort))
            {
                Oslib.LogError("programmer error - addr or port not set");
                Oslib.Interfaceclose();
                return ExitCode.MissingArgument;
            }
            m_socketCaller = new OslibSocket();
            string szStatus = m_socketCaller.Connect(m_szSocketAddr, m_szSocketPort, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.callerpidapp), "lexexe");
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                Oslib.LogError("Connect failed..." + szStatus);
                Oslib.Interfaceclose();
                return ExitCode.SocketConnectFailed;
            }

            string szUnprocessed = "";
            bool blRunning = true;
            while (blRunning)
            {
                szStatus = m_socketCaller.ReadTask(out string szRead);
                if (!Oslib.XmlIsStatusSuccess(szStatus))
                {
                    Oslib.LogError("ReadTask failed..." + szStatus);
                    break;
                }
                szUnprocessed += szRead ?? "";
                int iEnd;
                while (blRunning && (iEnd = szUnprocessed.IndexOf(Oslib.XmlTaskEnd(), StringComparison.Ordinal)) >= 0)
                {
                    string szTask = szUnprocessed.Substring(0, iEnd + Oslib.XmlTaskEnd().Length);
                    szUnprocessed = szUnprocessed.Substring(szTask.Length).TrimStart('\n');
                    string szCommand = Oslib.XmlTaskGetCommand(szTask);
                    string szReply = Entry(szTask);
                    m_socketCaller.Write(szReply);
                    blRunning = szCommand != "interfaceclose";
                }
            }
            m_socketCaller.Close();
            Oslib.Interfaceclose();
            return ExitCode.NoError;
        }

        /// <summary>
        /// One task: the settings of a lexexesetupbegin are taken first, then the task goes
        /// through the image library or the managed pipeline.
        /// </summary>
        private string Entry(string a_szTask)
        {
            string szTask = a_szTask;
            string szSetup = Oslib.XmlGetContent(szTask, "lexexesetupbegin", null);
            if (szSetup != null)
            {
                m_settingsConfig?.InitializeFromXml(Oslib.XmlGetContent(szSetup, "settingsconfig"));
                m_settingsDriverext?.InitializeFromXml(Oslib.XmlGetContent(szSetup, "settingsdriverext"));
            }

            string szReply;
            if (!m_blUsesHippo)
            {
                szReply = NoHipEntry(szTask);
            }
            else
            {
                szReply = PreHipEntry(ref szTask);
                if (string.IsNullOrEmpty(szReply))
                {
                    szReply = PostHipEntry(szTask, HipEntry(szTask));
                }
            }
            Oslib.XmlTaskReplyUpdateAttributes(a_szTask, ref szReply);
            return szReply;
        }

        private void Exit(ExitCode a_exitcode)
        {
            a_exitcode = Cleanup(a_exitcode);
            Dispose();
            Oslib.Exit((int)a_exitcode);
        }

        public void Dispose()
        {
            if (m_intptrHipEntry != IntPtr.Zero)
            {
                Oslib.LexiconDllFree(m_intptrHipEntry);
                m_intptrHipEntry = IntPtr.Zero;
                m_delegateHipEntry = null;
            }
        }

        /// <summary>
        /// Binds the image library's entry (an XML task in, an XML reply out).
        /// </summary>
        protected bool LoadHippoDll(string a_szDll, string a_szEntry)
        {
            Oslib.LexiconDllLoad(a_szDll, a_szEntry, out m_intptrHipEntry);
            if (m_intptrHipEntry == IntPtr.Zero)
            {
                return false;
            }
            m_delegateHipEntry = (AppDriverInterface.DelegateDriverEntry)Marshal.GetDelegateForFunctionPointer(m_intptrHipEntry, typeof(AppDriverInterface.DelegateDriverEntry));
            return true;
        }

        /// <summary>
        /// Sends one task straight to the loaded image library and returns its reply.
        /// </summary>
        public static string HipEntry(string a_szTask)
        {
            AppDriverInterface.DelegateDriverEntry delegateHipEntry = ms_lexexe?.m_delegateHipEntry;
            if (delegateHipEntry == null)
            {
                Oslib.LogError("programmer error - no image library loaded");
                return Oslib.XmlTaskGenerateReportStatus("fail", "nohippo");
            }
            IntPtr intptrTask = Oslib.GetIntPtrFromString(a_szTask);
            try
            {
                IntPtr intptrReply = delegateHipEntry(intptrTask);
                return Oslib.GetStringFromIntptr(ref intptrReply);
            }
            finally
            {
                Oslib.FreeIntptr(ref intptrTask);
            }
        }

        //Virtual methods
        protected virtual ExitCode Initialize(string[] a_aszArgs, out bool a_blUsesHippo)
        {
            a_blUsesHippo = false;
            return ExitCode.NoError;
        }

        protected virtual ExitCode Cleanup(ExitCode a_exitcode)
        {
            return a_exitcode;
        }

        /// <summary>
        /// Loads the image library (with LoadHippoDll); false stops the lexexe.
        /// </summary>
        protected virtual bool HippoLoad()
        {
            Oslib.LogError("Lexexe.cs did not provide an override for HippoLoad()");
            return false;
        }

        /// <summary>
        /// "" sends the task on to the image library; anything else is the reply.
        /// </summary>
        protected virtual string PreHipEntry(ref string a_szTask)
        {
            return "";
        }

        protected virtual string PostHipEntry(string a_szTask, string a_szReply)
        {
            return a_szReply;
        }

        protected virtual string NoHipEntry(string a_szTask)
        {
            return NoHipDefault(a_szTask);
        }

        //NoHip helpers: each passes a reply that is not a success on unchanged.

        /// <summary>
        /// The start of a scan; out the signedreportelements count the task asks for.
        /// </summary>
        protected string NoHipScanbegin(string a_szTask, string a_szReply, out int a_iSignedReportElements, out string a_szStatus)
        {
            int.TryParse(Oslib.XmlGetContent(a_szTask, "signedreportelements"), out a_iSignedReportElements);
            a_szStatus = Oslib.XmlGetStatus(a_szReply);
            return a_szReply;
        }

        /// <summary>
        /// Out the whole setinput element of the task and its image file name.
        /// </summary>
        protected string NoHipSetinput(string a_szTask, string a_szReply, out string a_szInputImagefilename, out string a_szSetinput)
        {
            a_szSetinput = "";
            a_szInputImagefilename = "";
            if (!Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return a_szReply;
            }
            string szContent = Oslib.XmlGetContent(a_szTask, "setinput", null);
            a_szInputImagefilename = Oslib.XmlGetContent(szContent, "imagefilename");
            if (szContent == null || a_szInputImagefilename == "")
            {
                Oslib.LogError("setinput without an image: " + a_szTask);
                return Oslib.XmlTaskGenerateReportStatus("fail", "nosetinput");
            }
            a_szSetinput = "<setinput>" + szContent + "</setinput>";
            return a_szReply;
        }

        /// <summary>
        /// Out the output file of image a_iImageNumber: beside the input, named after it.
        /// </summary>
        protected string NoHipCreateOutputFilename(string a_szReply, string a_szInputImagefilename, int a_iImageNumber, out string a_szOutputFilename)
        {
            a_szOutputFilename = "";
            if (!Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return a_szReply;
            }
            a_szOutputFilename = System.IO.Path.ChangeExtension(a_szInputImagefilename, null) + "_" + a_iImageNumber + ".out";
            return a_szReply;
        }

        /// <summary>
        /// Out the report of the output image: the setinput's fields with the image's id.
        /// </summary>
        protected string NoHipCreateOutputImageid(string a_szReply, string a_szSetinput, int a_iImageNumber, out string a_szReportimage)
        {
            a_szReportimage = "";
            if (!Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return a_szReply;
            }
            a_szReportimage = "<reportimage>" + Oslib.XmlUpdateContent(Oslib.XmlGetContent(a_szSetinput, "setinput"), "imageid", a_iImageNumber.ToString()) + "</reportimage>";
            return a_szReply;
        }

        /// <summary>
        /// Out the report with the output file and its memory map.
        /// </summary>
        protected string NoHipCreateReportimage(string a_szReply, string a_szSetinput, string a_szReportimage, string a_szOutputFilename, IntPtr a_intptrMemoryMap, out string a_szReportimageExtra)
        {
            a_szReportimageExtra = a_szReportimage;
            if (!Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return a_szReply;
            }
            a_szReportimageExtra = Oslib.XmlUpdateContent(a_szReportimageExtra, "imagefilename", a_szOutputFilename, "reportimage");
            a_szReportimageExtra = Oslib.XmlUpdateContent(a_szReportimageExtra, "imagememory", a_intptrMemoryMap.ToString("X"), "reportimage");
            return a_szReply;
        }

        /// <summary>
        /// The reply with the report image after its reportstatus.
        /// </summary>
        protected string NoHipAddReportimage(string a_szReply, string a_szReportimageExtra)
        {
            if (!Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return a_szReply;
            }
            return Oslib.XmlInsertAfterClosingTag(a_szReply, "reportstatus", "\t" + a_szReportimageExtra + "\n");
        }

        protected string NoHipScanend(string a_szTask, string a_szReply)
        {
            return a_szReply;
        }

        /// <summary>
        /// Any other task succeeds.
        /// </summary>
        protected string NoHipDefault(string a_szTask)
        {
            return Oslib.XmlTaskGenerateReportStatus("success");
        }
    }
}

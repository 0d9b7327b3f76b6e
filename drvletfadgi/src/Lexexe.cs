/*
 * Adapts the shared lexexe task pipeline to the hippo image-processing DLL. HippoLoad picks either
 * the GPU build or the CPU build of hippo and loads its HipEntry. Every XML task then passes
 * through PreHipEntry before hippo, and the reply passes through PostHipEntry afterwards.
 * PreHipEntry can answer a task itself, or rewrite it and return an empty string so it goes on to
 * hippo. Instance fields carry state between tasks: querysupport sets the illumination that
 * setupbegin and createcamera later write in, setupbegin sets the ICC path that getoutput stamps,
 * and setinput decides whether the next getoutput is answered locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using drvletcore;

using Date = System.DateTime;

namespace drvlet
{
    class Lexexe : drvletcore.Lexexe
    {
        /// <summary>
        /// Signature of the GpuSupportedEntry export: a cdecl function with no arguments whose int
        /// result is 1 when a GPU can be used.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DelegateGpuEntry();

        /// <summary>
        /// Illumination value taken from the querysupport reply. It stays empty until querysupport
        /// succeeds, so querysupport must run before setupbegin or createcamera for them to carry a
        /// real value.
        /// </summary>
        private string              m_szIllumination            = "";
        /// <summary>
        /// True after setinput routes a window away from hippo, so the following getoutput is
        /// answered locally instead of being forwarded.
        /// </summary>
        private bool                m_blGetOutputSkipped        = false;
        /// <summary>
        /// Holds the reportimage fragment built at setinput for a skipped window. It is consumed
        /// and cleared by the first skipped getoutput.
        /// </summary>
        private string              m_szGetOutputReply          = "";
        /// <summary>
        /// Loads the GPU DLL only dynamically, and only after it exists and its signature verifies.
        /// It then calls GpuSupportedEntry and frees the handle. Any failure to load or start, or
        /// any exception from the call, yields false, which lets HippoLoad fall back to the CPU
        /// DLL.
        /// </summary>
        private static bool         IsGpuSupported(string a_szDll)
        {
            // Do NOT use static references to hippo nor hipgpu dlls
            // because it will fail to start the lexexe process if it is missing

            if(!OslibFile.Exists(a_szDll) || !Oslib.XmlIsStatusSuccess(Oslib.VerifySignature(ref a_szDll))) 
            {
                Oslib.LogError("corrupted binary...");
                return false;
            }
            
            bool blGpuSupports;
            IntPtr hippoEntry = IntPtr.Zero;

            Oslib.LogDebug($"hipgpu load begin: {a_szDll}");
            // The load can return an entry pointer and still report a non-success status, so both
            // the pointer and szError are checked.
            string szError = Oslib.LexiconDllLoad(ref a_szDll, "GpuSupportedEntry", out hippoEntry);
            if(hippoEntry == IntPtr.Zero)
            {
                Oslib.LogError("failed to load hippo dll..." + a_szDll);
                Oslib.LogError("make sure their PC has C:\\Windows\\System32\\NVML.dll");
                return false;
            }
            if(!Oslib.XmlIsStatusSuccess(szError))
            {
                Oslib.LogError("hippo dll failed to start");
                return false;
            }
            
            try
            {
                // Wraps the raw export pointer in the cdecl delegate. Only a return value of
                // exactly 1 counts as support; 0, 2 or -1 all mean no GPU.
                DelegateGpuEntry gpuEntry = (DelegateGpuEntry)Marshal.GetDelegateForFunctionPointer(hippoEntry, typeof(DelegateGpuEntry));
                blGpuSupports = gpuEntry() == 1;
            }
            catch(Exception e)
            {
                Oslib.LogError("hippo exception, so no gpu: " + e.Message);
                blGpuSupports = false;
            }

            // Frees the DLL once the answer is known, because the DLL that is actually used later
            // is loaded separately through LoadHippoDll.
            Oslib.LexiconDllFree(ref hippoEntry);
            Oslib.LogDebug("hipgpu load end: " + blGpuSupports.ToString());

            return blGpuSupports;
        }
        private string              m_szIccFilename             = "";
        /// <summary>
        /// Owns the window-id list and the image filter step that PreHipEntry delegates to.
        /// </summary>
        private readonly ImageSettings m_imagesettings          = new ImageSettings("drvlet hippo");
        /// <summary>
        /// Set once in Initialize. When true, no window is sent to hippo, and a missing serial
        /// package falls back to the simulation serial.
        /// </summary>
        private bool                m_blFiat                    = false;

        /// <summary>
        /// Always reports that hippo is used. FIAT mode is detected when the configured Application
        /// value ends with fiat.exe in any letter case, so a path ending in FIAT.EXE matches.
        /// </summary>
        protected override ExitCode Initialize(string[] a_aszArgs, out bool a_blUsesHippo)
        {
            a_blUsesHippo = true;
            m_blFiat = Oslib.CfgGetConst("Application").ToLowerInvariant().EndsWith("fiat.exe");
            if(m_blFiat)
            {
                Oslib.LogInfo("********************************************************************");
                Oslib.LogInfo("being run from FIAT, so do NOT create final images (i.e. skip hippo)");
                Oslib.LogInfo("********************************************************************");
            }
            return ExitCode.Success;
        }
        protected override ExitCode Cleanup(ExitCode a_exitcode)
        {
            return a_exitcode;
        }
        /// <summary>
        /// Chooses the DLL by this order: both DLLs missing fails; a flatbed that has hippo.dll
        /// never tries the GPU; otherwise hipgpu.dll is used if it exists and reports GPU support;
        /// otherwise hippo.dll is used, and the load fails if it is absent. Example: only
        /// hipgpu.dll is present on a non-GPU PC, so blCpu stays true, blHippoDll is false, and the
        /// method returns false.
        /// </summary>
        protected override bool HippoLoad()
        {
            string szHippoDll   = OslibFile.PathAppend(Drvlet.DirHippo, "hippo.dll");
            string szHipgpuDll  = OslibFile.PathAppend(Drvlet.DirHippo, "hipgpu.dll");

            bool blCpu      = true;
            bool blHippoDll = OslibFile.Exists(szHippoDll);
            bool blHipgpuDll= OslibFile.Exists(szHipgpuDll);
            if(!blHippoDll && !blHipgpuDll)
            {
                Oslib.LogError("Missing hipgpu: " + szHipgpuDll);
                Oslib.LogError("Missing hippo: " + szHippoDll);
                return false;
            }
            else if(!blHipgpuDll)
            {
                Oslib.LogInfo("Missing hipgpu, will use hippo: " + szHipgpuDll);
            }
            
            // The flatbed skip only applies when hippo.dll exists, so a flatbed with only
            // hipgpu.dll still tries the GPU path.
            if(IsFlatbed && blHippoDll)
            {
                Oslib.LogDebug("skipping hipgpu for flatbed");
                blHipgpuDll = false;
            }

            if(blHipgpuDll)
            {
                if(IsGpuSupported(szHipgpuDll))
                {
                    Oslib.LogDebug("GPU is supported, so use it");
                    szHippoDll  = szHipgpuDll;
                    blCpu       = false;
                }
                else
                {
                    Oslib.LogInfo("GPU not supported");
                }
            }

            if(blCpu && !blHippoDll)
            {
                Oslib.LogError("Missing hippo: " + szHippoDll);
                return false;
            }
            Oslib.LogDebug("using hippo: " + szHippoDll);
            // Whichever path survived, hippo or hipgpu, is loaded through the same HipEntry
            // export.
            if(!LoadHippoDll(szHippoDll, "HipEntry"))
            {
                Oslib.LogError("failed to load hippo: " + szHippoDll);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Works in two passes. The first switch answers or adjusts tasks: setinput and getoutput
        /// always return from it, while interfaceopen, setupbegin and other commands fall through.
        /// Those tasks then pass the image filter and, for setupbegin and createcamera, get
        /// illumination and package data written in. A non-empty return is the reply sent back in
        /// place of hippo's; an empty one lets the task go on to hippo.
        /// </summary>
        protected override string PreHipEntry(ref string  a_szTask)
        {
            #region ignore windowevent Information for now
            string szCommand = Oslib.XmlTaskGetCommand (ref a_szTask);
            switch (szCommand)
            {
                case "interfaceopen":
                    // Rewrites the callername content of the task to aqist before hippo sees it.
                    a_szTask = Oslib.XmlReplaceContent (a_szTask, "callername", "aqist", false);
                    break;

                // Picks the output ICC profile from the configured format: grayscale uses none,
                // adobergb uses AdobeRGB1998.icc, and any other value uses ProPhoto.icm. The path
                // is kept in m_szIccFilename for PostHipEntry's getoutput step.
                case "setupbegin":
                    //ColorSpace is "Grayscale"
                    if(SettingsConfig.Format.Value == "grayscale")
                    {
                        m_szIccFilename = "";
                        m_blGetOutputSkipped = false;
                        break;
                    }

                    m_szIccFilename = OslibFile.PathSet(Drvlet.DirIcc);
                    string szIccFile;

                    //ColorSpace is Adobe RGB 1998
                    if(SettingsConfig.Format.Value == "adobergb")
                        szIccFile = "AdobeRGB1998.icc";
                    else
                        szIccFile = "ProPhoto.icm";

                    m_szIccFilename = OslibFile.PathAppend(m_szIccFilename, szIccFile);

                    // Stops setup with fail/noicc when the profile file is absent, so hippo is
                    // never configured for a colour space with no profile.
                    if(!OslibFile.Exists(m_szIccFilename))
                    {
                        Oslib.LogError($"ICC profile is missing: {m_szIccFilename}");
                        return Oslib.XmlTaskGenerateReportStatus("fail", "noicc");
                    }

                    // A new setup resets the skip flag so an earlier skipped window cannot affect
                    // this session.
                    m_blGetOutputSkipped = false;
                    break;

                case "setinput":
                    string szWindowId = Oslib.XmlGetContent(ref a_szTask, "windowid", "", true);
                    // Windows whose id is not in FadgiWindowIds, and every window under FIAT,
                    // bypass hippo. The setinput content is wrapped as a reportimage element and
                    // saved for the matching getoutput, and success is returned at once.
                    if(!m_imagesettings.FadgiWindowIds.Contains(szWindowId) || m_blFiat)
                    {
                        Oslib.LogDebug($"window {szWindowId} is not for hippo");
                        m_blGetOutputSkipped = true;
                        m_szGetOutputReply   = "\t<reportimage>" + Oslib.XmlGetContent(ref a_szTask, "setinput") + "</reportimage>\n";
                        return Oslib.XmlTaskGenerateReportStatus("success");
                    }
                    else
                    {
                        m_blGetOutputSkipped = false;
                        Oslib.LogDebug($"send window {szWindowId} to hippo");
                        // send <setinput> to hippo
                        return "";
                    }
                
                case "getoutput":
                    // For a skipped window, the first getoutput returns success with the saved
                    // reportimage after reportstatus and clears it. Any later getoutput for that
                    // window returns endofoutput, which ends the output loop.
                    if(m_blGetOutputSkipped)
                    {
                        if(!String.IsNullOrEmpty(m_szGetOutputReply))
                        {
                            Oslib.LogDebug("skip <getoutput> - return <reportimage>");

                            string szReply =  Oslib.XmlTaskGenerateReportStatus("success");
                            szReply = Oslib.XmlInsertAfterClosingTag(szReply, "reportstatus", m_szGetOutputReply);
                            m_szGetOutputReply = "";

                            return Oslib.XmlInsertAfterClosingTag(szReply, "reportstatus", m_szGetOutputReply);
                        }
                        else
                        {
                            Oslib.LogDebug($"skip <getoutput> - return endofoutput");
                            return Oslib.XmlTaskGenerateReportStatus("endofoutput");
                        }
                    }
                    else
                    {
                        Oslib.LogDebug($"send <getoutput> to hippo");
                        // send <getoutput> to hippo
                        return "";
                    }

                // Commands not handled above go on to the image filter unchanged.
                default:
                    break;
            }
            #endregion
            #region image filter - forward the image processing task to base class
            // A non-empty status from the image filter ends handling here and is returned in place
            // of sending the task to hippo.
            string szReportStatus = m_imagesettings.PreLexexe(ref a_szTask, IsFlatbed);
            if(!String.IsNullOrEmpty(szReportStatus))
            {
                return szReportStatus;
            }
            #endregion
            #region set illumination and update setupbegin
            switch(szCommand)
            {
                case "setupbegin":
                    // Writes the illumination learned from querysupport into the setup task.
                    a_szTask = Oslib.XmlReplaceContent (a_szTask, "illumination", ref m_szIllumination);

                    //4. get Packageidx based on SN
                    SerialNumberPackage pkg;

                    // An empty serial number in the settings is filled from the drvlet
                    // configuration and written back, so later calls reuse it.
                    if(String.IsNullOrEmpty(SettingsDriverext.SerialNumber.Value))
                    {
                        SettingsDriverext.SerialNumber.Value = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.SerialNumber);
                    }

                    pkg = SerialNumberPackage.Get(SettingsDriverext.SerialNumber.Value);
                    // Under FIAT, a serial with no package falls back to the simulation serial
                    // 12345678, so setup can still proceed.
                    if(m_blFiat && pkg == null)
                    {
                        pkg = SerialNumberPackage.Get("12345678");
                    }
                    // Outside FIAT, a serial with no matching package fails setup with fail/nopkg.
                    if(pkg == null)
                    {
                        Oslib.LogError("no serial number package file: " + SettingsDriverext.SerialNumber.Value);
                        return Oslib.XmlTaskGenerateReportStatus("fail", "nopkg");
                    }
                    
                    // Builds a fadgiinfo block that carries the package's model and serial, the
                    // real device serial, the fadgi version 4, the package path and the output
                    // colour space. The package path is wrapped in CDATA so that characters in it
                    // do not break the XML.
                    string szFadgiInfo =
                        "\t\t<fadgiinfo>\n" +
                        $"\t\t\t<model>{pkg.Model}</model>\n" +
                        $"\t\t\t<serialnumber>{pkg.SerialNumber}</serialnumber>\n" +
                        $"\t\t\t<serialnumberreal>{SettingsDriverext.SerialNumber.Value}</serialnumberreal>\n" +
                        "\t\t\t<versionfadgi>4</versionfadgi>\n" +
                        $"\t\t\t<packagefile><![CDATA[{pkg.File}]]></packagefile>\n" +
                        $"\t\t\t<outputcolorspace>{SettingsConfig.Format.Value}</outputcolorspace>\n" +
                        "\t\t</fadgiinfo>\n";
                    // Inserts the block directly after the opening setupbegin tag, making it the
                    // first child that hippo reads.
                    a_szTask = Oslib.XmlInsertAfterOpenTag(a_szTask, szCommand, szFadgiInfo);
                break;

                case "createcamera":
                    a_szTask = Oslib.XmlReplaceContent (a_szTask, "illumination", ref m_szIllumination);
                break;
            }
            #endregion

            Oslib.LogDebug($"send <{szCommand}> to hippo");
            return "";
        }
        /// <summary>
        /// Passes any non-success reply through unchanged. Successful replies are checked or
        /// completed according to the task's command.
        /// </summary>
        protected override string PostHipEntry(string a_szTask, string  a_szReply)
        {
            if (!Oslib.XmlIsStatusSuccess(a_szReply))
            {
                return a_szReply;
            }
            #region after calls to hippo
            string szCommand = Oslib.XmlTaskGetCommand (ref a_szTask);

            switch (szCommand)
            {
                case "querysupport":
                    List<string> illuminationlist = null;
                    bool blResult = Oslib.XmlReportInquiryEnum(ref a_szReply, "illumination", ref illuminationlist);
                    
                    // Requires the querysupport reply to list exactly one illumination value. A
                    // failed parse, an empty list or several values all give fail/noillumination.
                    if (!blResult || illuminationlist.Count != 1)
                    {
                        Oslib.LogError("illumination not found");
                        return Oslib.XmlTaskGenerateReportStatus("fail", "noillumination");
                    }

                    m_szIllumination = illuminationlist [0];
                    // The only illumination accepted is fadgi. Any other value means an
                    // unsupported hippo build and gives fail/badhippo.
                    if (m_szIllumination != "fadgi")
                    {
                        Oslib.LogError("Unsupported hippo");
                        return Oslib.XmlTaskGenerateReportStatus("fail", "badhippo");
                    }
                    break;

                case "getoutput":
                    // Timestamps the image in UTC with millisecond precision, in the pattern
                    // yyyy/MM/dd HH:mm:ss.fff.
                    Date szDateTime = Date.UtcNow;
                    string szDate = szDateTime.ToString("yyyy/MM/dd HH:mm:ss.fff");

                    //update reportimage xml options
                    a_szReply = Oslib.XmlUpdateContent(ref a_szReply, "iccprofilefilename", m_szIccFilename, "reportimage");
                    // Stamps the ICC path chosen at setupbegin into the reportimage; it is empty
                    // for grayscale. The timestamp update also goes into reportimage, with an
                    // extra false argument.
                    a_szReply = Oslib.XmlUpdateContent(ref a_szReply, "imagedatetime", szDate, "reportimage", false);

                    //Convert Reportimage to Tiff
                    OslibImage.ConvertReportimageToTiff(ref a_szReply);
                // The reportimage is converted to TIFF in place through the ref argument, and the
                // changed reply is what gets returned.
                break;
            }
            #endregion

            return a_szReply;
        }
    }
}

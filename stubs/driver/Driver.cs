// Stand-in for the scanner driver library and its device (not rebuilt here): the DriverEntry that
// the drvlets load through Oslib.LexiconDllLoad (CfgDrvlet pathdriverdll, pathdriverextdll), XML
// task in, XML reply out. It keeps a session and one profile, hands the device tasks to the drvlet's
// device-manager hook when the drvlet gave one at interfaceopen (<drvletentryadf>), and its
// device "scans" by writing plain page images (BMP, the size and colour the scan settings give)
// into a folder of the system's temp folder, announced through the event list and handed out by
// getoutput.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace stubdriver
{
    public static class Driver
    {
        /// <summary>
        /// The serial number of the stand-in scanner.
        /// </summary>
        public const string SerialNumber = "12345678";

        /// <summary>
        /// The one profile (the scanner's settings) that the stand-in driver keeps.
        /// </summary>
        public const string Profile = "default";

        private static readonly object ms_objectLock = new object();
        private static readonly drvletcore.IDriverext.DelegateDrvletDevicemanagerEntry ms_delegateDevicemanager = DevicemanagerEntry;
        private static drvletcore.IDriverext.DelegateDrvletDevicemanagerEntry ms_delegateHookAdf;
        private static IntPtr ms_intptrReply = IntPtr.Zero;
        private static IntPtr ms_intptrDeviceReply = IntPtr.Zero;
        private static readonly List<string> ms_lszPages = new List<string>();
        private static int ms_iPagesTaken;
        private static bool ms_blScanning;
        private static string ms_szWindow = "";
        private static int ms_iSheets = 2;

        //==========================================================================================
        // Strings
        //==========================================================================================

        private static string Read(IntPtr a_intptr)
        {
            return drvletcore.Oslib.GetStringFromIntptr(ref a_intptr);
        }

        private static IntPtr Alloc(string a_sz)
        {
            return drvletcore.Oslib.GetIntPtrFromString(a_sz);
        }

        private static string Get(string a_szXml, string a_szTag)
        {
            return drvletcore.Oslib.XmlGetContent(a_szXml, a_szTag).Trim();
        }

        private static string Command(string a_szTask)
        {
            return drvletcore.Oslib.XmlTaskGetCommand(a_szTask);
        }

        private static string Task(string a_szBody)
        {
            return "<task id=\"-1\">\n" + a_szBody + "</task>\n";
        }

        private static string Status(string a_szStatus, string a_szContent = "")
        {
            return Task("\t<reportstatus>\n\t\t<status>" + a_szStatus + "</status>\n\t</reportstatus>\n" + a_szContent);
        }

        //==========================================================================================
        // Entries
        //==========================================================================================

        /// <summary>
        /// The driver: one task in, its reply out; the reply stays the driver's until the next call.
        /// </summary>
        public static IntPtr DriverEntry(IntPtr a_intptrTask)
        {
            lock (ms_objectLock)
            {
                string szReply = Driver.Reply(Read(a_intptrTask));
                drvletcore.Oslib.FreeIntptr(ref ms_intptrReply);
                ms_intptrReply = Alloc(szReply);
                return ms_intptrReply;
            }
        }

        /// <summary>
        /// The device manager: the device tasks, called through the drvlet's hook.
        /// </summary>
        private static IntPtr DevicemanagerEntry(IntPtr a_intptrTask)
        {
            string szReply = Device(Read(a_intptrTask));
            drvletcore.Oslib.FreeIntptr(ref ms_intptrDeviceReply);
            ms_intptrDeviceReply = Alloc(szReply);
            return ms_intptrDeviceReply;
        }

        /// <summary>
        /// A device task goes through the drvlet's hook when it gave one; the hook calls the
        /// device manager and may change the task and the reply.
        /// </summary>
        private static string ToDevice(string a_szTask)
        {
            if (ms_delegateHookAdf == null)
            {
                return Device(a_szTask);
            }
            IntPtr intptrTask = Alloc(a_szTask);
            IntPtr intptrReply = ms_delegateHookAdf(intptrTask);
            Marshal.FreeHGlobal(intptrTask);
            string szReply = Read(intptrReply);
            if (intptrReply != ms_intptrDeviceReply)
            {
                Marshal.FreeHGlobal(intptrReply);
            }
            return szReply;
        }

        private static string Reply(string a_szTask)
        {
            switch (Command(a_szTask))
            {
                case "interfaceopen":
                    ms_delegateHookAdf = null;
                    string szHook = Get(a_szTask, "drvletentryadf");
                    if (szHook.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        && long.TryParse(szHook.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long lHook) && lHook != 0)
                    {
                        // The hook learns the device manager from its first task.
                        ms_delegateHookAdf = (drvletcore.IDriverext.DelegateDrvletDevicemanagerEntry)Marshal.GetDelegateForFunctionPointer(new IntPtr(lHook), typeof(drvletcore.IDriverext.DelegateDrvletDevicemanagerEntry));
                        ToDevice(Task("\t<devicemanagerentryadf>0x" + Marshal.GetFunctionPointerForDelegate(ms_delegateDevicemanager).ToString("x") + "</devicemanagerentryadf>\n"));
                    }
                    return Status("success");
                case "sessionbegin":
                    return Status("success", "\t<reportinquiry>\n\t\t<inquiryitem><id>serialnumber</id><value>" + SerialNumber + "</value></inquiryitem>\n\t</reportinquiry>\n");
                case "querysupport":
                case "setupbegin":
                case "setconfig":
                case "stampconfig":
                case "createcamera":
                case "windowadd":
                case "setwindoworder":
                case "setupend":
                case "scanbegin":
                case "getoutput":
                    return ToDevice(a_szTask);
                case "get":
                    if (Get(a_szTask, "id") == "eventlist")
                    {
                        bool blImages = ms_blScanning && ms_iPagesTaken < ms_lszPages.Count + 1;
                        return Status("success", "\t<reporteventlist>\n" + (blImages ? "\t\t<eventitem>\n\t\t\t<event>imageavailable</event>\n\t\t\t<value></value>\n\t\t</eventitem>\n" : "") + "\t</reporteventlist>\n");
                    }
                    if (Get(a_szTask, "id") == "profilelist")
                    {
                        return Status("success", "\t<reportprofilelist>\n\t\t<profileitem><value>" + Profile + "</value><text>Default</text><profileid>" + Profile + "</profileid><profilestate>current</profilestate></profileitem>\n\t</reportprofilelist>\n");
                    }
                    return Status("fail");
                case "set":
                    return Status(Get(a_szTask, "id") != "profile" || Get(a_szTask, "value") == Profile ? "success" : "fail");
                case "uibegin":
                    return Status("success", "\t<reportuibegin>\n\t</reportuibegin>\n");
                case "scanend":
                    ms_blScanning = false;
                    return Status("success");
                case "sessionend":
                case "interfaceclose":
                    ms_blScanning = false;
                    ms_delegateHookAdf = null;
                    return Status("success");
                default:
                    return Status("success");
            }
        }

        //==========================================================================================
        // The device
        //==========================================================================================

        private static string Device(string a_szTask)
        {
            switch (Command(a_szTask))
            {
                case "devicemanagerentryadf":
                    return Status("success");
                case "querysupport":
                    return Status("success", "\t<reportinquiry>\n\t\t<inquiryitem><id>inquirydrvletinqdata</id><value>F1</value></inquiryitem>\n\t</reportinquiry>\n");
                case "windowadd":
                    ms_szWindow = Get(a_szTask, "windowadd");
                    return Status("success");
                case "setconfig":
                    int.TryParse(Get(a_szTask, "sheets"), out int iSheets);
                    ms_iSheets = (iSheets > 0) ? iSheets : ms_iSheets;
                    return Status("success");
                case "scanbegin":
                    return Scanbegin();
                case "getoutput":
                    return Getoutput();
                default:
                    return Status("success");
            }
        }

        /// <summary>
        /// Scans the sheets: one page image each, in the colour of the window's image format.
        /// </summary>
        private static string Scanbegin()
        {
            string szFolder = Path.Combine(Path.GetTempPath(), "stubdriver" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(szFolder);
            ms_lszPages.Clear();
            ms_iPagesTaken = 0;
            string szFormat = Get(ms_szWindow, "imageformat");
            Color color = (szFormat == "bw") ? Color.Black : (szFormat == "gray_8") ? Color.Gray : Color.SteelBlue;
            for (int iSheet = 1; iSheet <= ms_iSheets; iSheet++)
            {
                string szPage = Path.Combine(szFolder, "page" + iSheet + ".bmp");
                using (Bitmap bitmap = new Bitmap(85, 110, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(color);
                    }
                    bitmap.Save(szPage, ImageFormat.Bmp);
                }
                ms_lszPages.Add(szPage);
            }
            ms_blScanning = true;
            return Status("success", "\t<reportscanbegin>\n\t\t<outputimagecount>" + ms_lszPages.Count + "</outputimagecount>\n\t</reportscanbegin>\n");
        }

        /// <summary>
        /// The next page, then endofjob.
        /// </summary>
        private static string Getoutput()
        {
            if (ms_iPagesTaken >= ms_lszPages.Count)
            {
                ms_iPagesTaken = ms_lszPages.Count + 1;
                return Status("endofjob");
            }
            string szPage = ms_lszPages[ms_iPagesTaken++];
            string szFormat = Get(ms_szWindow, "imageformat");
            return Status("success", "\t<reportimage>\n" +
                "\t\t<imageid>" + ms_iPagesTaken + "</imageid>\n" +
                "\t\t<windowid>" + Get(ms_szWindow, "windowid") + "</windowid>\n" +
                "\t\t<imagefilename>" + szPage + "</imagefilename>\n" +
                "\t\t<imageformat>" + ((szFormat == "") ? "rgb_24" : szFormat) + "</imageformat>\n" +
                "\t\t<compressionmode>" + ((Get(ms_szWindow, "compressionmode") == "") ? "none" : Get(ms_szWindow, "compressionmode")) + "</compressionmode>\n" +
                "\t\t<imageresolutionx>" + Get(ms_szWindow, "imageresolutionx") + "</imageresolutionx>\n" +
                "\t\t<imagesize>" + new FileInfo(szPage).Length + "</imagesize>\n" +
                "\t\t<imagefileext>bmp</imagefileext>\n" +
                "\t</reportimage>\n");
        }
    }
}

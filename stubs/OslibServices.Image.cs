// Stand-in for the image entry of the native services library (Oslib m_delegateoslibimage),
// handing on to System.Drawing and memory-mapped files. An image is described by a reportimage
// (its imagefilename names a page file System.Drawing reads). Actions: create (the image as a
// new file in the format asked for), open, map/unmap (the file's bytes in memory), getheader (the
// reportimage), getimage (the pixels, row by row), close, save, convertreportimagetotiff.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;

namespace drvletcore
{
    internal static partial class OslibServices
    {
        /// <summary>
        /// An image file and, while mapped, its map and a buffer handed to the caller.
        /// </summary>
        private sealed class ImageFile
        {
            public string Filename;
            public string Reportimage;
            public bool Temporary;
            public MemoryMappedFile MemoryMappedFile;
            public MemoryMappedViewAccessor Accessor;
            public IntPtr Buffer = IntPtr.Zero;

            public void Unmap()
            {
                if (Accessor != null)
                {
                    Accessor.SafeMemoryMappedViewHandle.ReleasePointer();
                    Accessor.Dispose();
                    MemoryMappedFile.Dispose();
                    Accessor = null;
                    MemoryMappedFile = null;
                }
                if (Buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(Buffer);
                    Buffer = IntPtr.Zero;
                }
            }
        }

        private static ImageFormat FileFormat(string a_szFormat, string a_szFilename)
        {
            string szFormat = (a_szFormat ?? "").ToUpperInvariant();
            string szExtension = Path.GetExtension(a_szFilename ?? "").ToLowerInvariant();
            if (szFormat.EndsWith("TIFF") || szExtension == ".tif" || szExtension == ".tiff") return ImageFormat.Tiff;
            if (szFormat.EndsWith("JPEG") || szExtension == ".jpg" || szExtension == ".jpeg") return ImageFormat.Jpeg;
            if (szFormat.EndsWith("PNG") || szExtension == ".png") return ImageFormat.Png;
            return ImageFormat.Bmp;
        }

        private static IntPtr Image(IntPtr a_intptrArgs)
        {
            string szArgs = Args(a_intptrArgs);
            try
            {
                ImageFile imagefile;
                switch (Oslib.XmlGetContent(szArgs, "action"))
                {
                    case "create":
                        imagefile = new ImageFile
                        {
                            Filename = Oslib.XmlGetContent(szArgs, "filename"),
                            Reportimage = Oslib.XmlGetContent(szArgs, "reportimage"),
                            Temporary = Oslib.XmlGetContent(szArgs, "temporaryfile") == "true"
                        };
                        SaveImage(Oslib.XmlGetContent(imagefile.Reportimage, "imagefilename"), imagefile.Filename, FileFormat(Oslib.XmlGetContent(szArgs, "imagefileformat"), imagefile.Filename));
                        return Reply("success", "", ObjectPtr(Add(imagefile)));
                    case "open":
                        imagefile = new ImageFile { Filename = Oslib.XmlGetContent(szArgs, "filename") };
                        if (!File.Exists(imagefile.Filename))
                        {
                            return Reply("fail", "filenotfound");
                        }
                        using (System.Drawing.Image image = System.Drawing.Image.FromFile(imagefile.Filename))
                        {
                            imagefile.Reportimage = "<imagefilename>" + imagefile.Filename + "</imagefilename><imagewidth>" + image.Width + "</imagewidth><imageheight>" + image.Height + "</imageheight>";
                        }
                        return Reply("success", "", ObjectPtr(Add(imagefile)));
                    case "map":
                        imagefile = Get<ImageFile>(szArgs);
                        if (imagefile == null)
                        {
                            return Reply("fail", "badobject");
                        }
                        imagefile.Unmap();
                        long lSize = new FileInfo(imagefile.Filename).Length;
                        imagefile.MemoryMappedFile = MemoryMappedFile.CreateFromFile(imagefile.Filename, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
                        imagefile.Accessor = imagefile.MemoryMappedFile.CreateViewAccessor(0, lSize, MemoryMappedFileAccess.Read);
                        IntPtr intptrData;
                        unsafe
                        {
                            byte* pb = null;
                            imagefile.Accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pb);
                            intptrData = (IntPtr)(pb + imagefile.Accessor.PointerOffset);
                        }
                        return Reply("success", "", "<dataptr>" + intptrData.ToString("X") + "</dataptr><datasize>" + lSize + "</datasize>");
                    case "getheader":
                        imagefile = Get<ImageFile>(szArgs);
                        return (imagefile == null) ? Reply("fail", "badobject") : Buffer(imagefile, Encoding.UTF8.GetBytes(imagefile.Reportimage));
                    case "getimage":
                        imagefile = Get<ImageFile>(szArgs);
                        return (imagefile == null) ? Reply("fail", "badobject") : Buffer(imagefile, Pixels(imagefile.Filename));
                    case "unmap":
                        Get<ImageFile>(szArgs)?.Unmap();
                        return Reply("success");
                    case "close":
                        imagefile = Get<ImageFile>(szArgs);
                        imagefile?.Unmap();
                        if (imagefile != null && imagefile.Temporary)
                        {
                            File.Delete(imagefile.Filename);
                        }
                        Remove(szArgs);
                        return Reply("success");
                    case "save":
                        string szFilename = Oslib.XmlGetContent(szArgs, "filename");
                        SaveImage(Oslib.XmlGetContent(Oslib.XmlGetContent(szArgs, "reportimage"), "imagefilename"), szFilename, FileFormat("", szFilename));
                        return Reply("success");
                    case "convertreportimagetotiff":
                        return Oslib.GetIntPtrFromString(ConvertReportimageToTiff(Oslib.XmlGetContent(szArgs, "reportimagedata")));
                    default:
                        return Reply("fail", "badaction");
                }
            }
            catch (Exception exception) when (exception is IOException || exception is ArgumentException || exception is OutOfMemoryException || exception is ExternalException || exception is UnauthorizedAccessException)
            {
                Oslib.LogError("image: " + exception.Message);
                return Reply("fail", "image");
            }
        }

        /// <summary>
        /// Writes an image file in the format. libgdiplus writes no indexed (1-bit or palette)
        /// TIFF: such a page is written as 24-bit colour, with the same pixels.
        /// </summary>
        private static void SaveImage(string a_szSource, string a_szTarget, ImageFormat a_imageformat)
        {
            using (Bitmap bitmap = new Bitmap(a_szSource))
            {
                if (a_imageformat.Guid != ImageFormat.Tiff.Guid || (bitmap.PixelFormat & PixelFormat.Indexed) == 0)
                {
                    bitmap.Save(a_szTarget, a_imageformat);
                    return;
                }
                using (Bitmap bitmapRgb = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmapRgb))
                    {
                        graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    }
                    bitmapRgb.Save(a_szTarget, a_imageformat);
                }
            }
        }

        /// <summary>
        /// Bytes handed out in a buffer the image keeps until unmap or close.
        /// </summary>
        private static IntPtr Buffer(ImageFile a_imagefile, byte[] a_abData)
        {
            a_imagefile.Unmap();
            a_imagefile.Buffer = Marshal.AllocHGlobal(Math.Max(a_abData.Length, 1));
            Marshal.Copy(a_abData, 0, a_imagefile.Buffer, a_abData.Length);
            return Reply("success", "", "<dataptr>" + a_imagefile.Buffer.ToString("X") + "</dataptr><datasize>" + a_abData.Length + "</datasize>");
        }

        /// <summary>
        /// The pixels of an image file as 24-bit rows.
        /// </summary>
        private static byte[] Pixels(string a_szFilename)
        {
            using (Bitmap bitmap = new Bitmap(a_szFilename))
            {
                BitmapData bitmapdata = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] abPixels = new byte[bitmapdata.Stride * bitmap.Height];
                Marshal.Copy(bitmapdata.Scan0, abPixels, 0, abPixels.Length);
                bitmap.UnlockBits(bitmapdata);
                return abPixels;
            }
        }

        /// <summary>
        /// Writes the reply's report image as a TIFF beside it and points the report at that file.
        /// </summary>
        private static string ConvertReportimageToTiff(string a_szReply)
        {
            string szFilename = Oslib.XmlGetContent(a_szReply, "imagefilename", "", false, "reportimage");
            if (szFilename == "")
            {
                return Oslib.XmlTaskGenerateReportStatus("fail", "noimage");
            }
            string szTiff = Path.ChangeExtension(szFilename, ".tif");
            if (szTiff != szFilename)
            {
                SaveImage(szFilename, szTiff, ImageFormat.Tiff);
            }
            string szReply = Oslib.XmlUpdateContent(a_szReply, "imagefilename", szTiff, "reportimage");
            szReply = Oslib.XmlUpdateContent(szReply, "imagefileext", "tif", "reportimage");
            return Oslib.XmlUpdateContent(szReply, "imagesize", new FileInfo(szTiff).Length.ToString(), "reportimage");
        }
    }
}

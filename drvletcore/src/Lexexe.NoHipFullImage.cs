/*
 * Builds a TIFF image file through OslibImage from an XML setinput, maps the file's data into
 * memory and exposes its pointer and byte size. ToBitmap then decodes a Bitmap straight from that
 * mapped memory through an UnmanagedMemoryStream, so Create must succeed first. Free and Close
 * dispose the bitmap, the stream and the image, and reset every public field; the finalizer calls
 * Close. CreateOutputFromStream uses none of this state and only memory-maps a stream into a named
 * file.
 */
using System;
using System.Drawing;
using System.IO;

namespace drvletcore
{
    public class NoHipFullImage
    {
        /// <summary>
        /// Byte length of the mapped image data; set only when Create fully succeeds, and zero
        /// otherwise.
        /// </summary>
        public long Size { get; set; } = 0;
        /// <summary>
        /// Start of the mapped image data; IntPtr.Zero means Create has not succeeded or Free has
        /// run, which ToBitmap checks.
        /// </summary>
        public IntPtr IntPtrData { get; set; } = IntPtr.Zero;
        public string Filename { get; set; } = "";

        #region private

        /// <summary>
        /// Disposes the bitmap before the stream it reads from, and nulls both so a repeat call
        /// does nothing.
        /// </summary>
        private void FreeBitmap()
        {
            if (Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }

            if (UnmanagedMemoryStream != null)
            {
                UnmanagedMemoryStream.Dispose();
                UnmanagedMemoryStream = null;
            }
        }

        OslibImage OslibImage { get; set; } = null;
        Bitmap Bitmap { get; set; } = null;
        UnmanagedMemoryStream UnmanagedMemoryStream { get; set; } = null;
        /// <summary>
        /// Set only after OslibImage.Create succeeds, so Free calls OslibImage.Close only on an
        /// image that was opened.
        /// </summary>
        bool OslibImageOpened = false;

        #endregion

        /// <param name="a_szSetinput"> WARNING, this must be the ENTIRE setinput as it was read in,
        /// else the Oslib.XmlTaskGenerateReport results may not be correct. </param>
        public string Create(string a_szSetinput)
        {
            // Empty input returns a fail status and leaves every field untouched.
            if (string.IsNullOrEmpty(a_szSetinput))
            {
                Oslib.LogError("no setinput", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 38);
                return Oslib.XmlTaskGenerateReportStatus("fail", null, null);
            }

            // make the setinput we'll send to report images.
            string szSetinput = a_szSetinput;
            // For example, "<setinput><imagefilename>scan</imagefilename></setinput>" becomes
            // "<reportimage>…</reportimage>"; the filename is still read from the unchanged input.
            szSetinput = szSetinput.Replace("<setinput>", "<reportimage>");
            szSetinput = szSetinput.Replace("</setinput>", "</reportimage>");

            Filename = Oslib.XmlGetContent(a_szSetinput, "imagefilename");

            if (string.IsNullOrEmpty(Filename))
            {
                Oslib.LogError("no imagefilename found", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 51);
                return Oslib.XmlTaskGenerateReportStatus("fail", null, null);
            }

            // For example, "scan" becomes "scan.tif.tmp".
            Filename += ".tif.tmp";
            OslibImage = new OslibImage();

            const string OS_IMAGEFILEFORMAT_TIFF = "OS_IMAGEFILEFORMAT_TIFF";
            // Opens a new TIFF for writing, with no source file and without loading now.
            string szStatus = OslibImage.Create(Filename,   // szFilenamefull 
                                                szSetinput, // szSetinput
                                                true,       // bForwriting
                                                true,       // bCreatenew
                                                OS_IMAGEFILEFORMAT_TIFF, // szFileformat
                                                "",         // szFromfile
                                                false,      // bLoadnow
                                                true
                                                );

            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                // OslibImageOpened is still false here, so Close resets the fields without calling
                // OslibImage.Close.
                Close();

                string szError = "unable to create combined input image: " + szStatus;
                Oslib.LogError(szError, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 64);

                return szStatus;
            }

            // Set before mapping so that the failure path below closes the opened image.
            OslibImageOpened = true;

            // return the memory area and size of the combined image 
            szStatus = OslibImage.MapImageData(out IntPtr intPtrData, out long lSize);
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                string szError = "unable to get combined TIF image: " + szStatus;
                Oslib.LogError(szError, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 73);

                // Releases the image and resets the fields; the failing status is still returned
                // to the caller.
                Close();
            }
            else
            {
                IntPtrData = intPtrData;
                Size = lSize;
            }
            return szStatus;
        }
        public void Close()
        {
            Free();
        }
        public Bitmap ToBitmap()
        {
            Oslib.LogDebug("create bitmap from full image", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 102);

            if (IntPtrData == IntPtr.Zero)
            {
                Oslib.LogError("Create() was not called","U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 107);
                return null;
            }

            try
            {
                unsafe
                {
                    // use unmanaged memory stream instead to avoid copying data!
                    byte* pMemmapStream = (byte*)IntPtrData.ToPointer();
                    // The stream reads Size bytes directly over the mapped memory. It is kept in a
                    // field because a GDI+ Bitmap built from a stream needs that stream for its
                    // whole lifetime.
                    UnmanagedMemoryStream = new UnmanagedMemoryStream(pMemmapStream, Size);
                }
            }
            catch (Exception err)
            {
                Oslib.LogError("exception creating memory stream for bitmap: " + err.Message, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 129);
                return null;
            }

            try
            {
                // The returned Bitmap belongs to this instance, and Free disposes it. A caller
                // must stop using it after Free or Close.
                Bitmap = new Bitmap(UnmanagedMemoryStream);
            }
            catch (Exception err)
            {
                // Also disposes the stream created above, so a failed decode keeps nothing alive.
                FreeBitmap();
                Oslib.LogError("exception reading image into bitmap: " + err.Message, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 143);
                return null;
            }
            Oslib.LogDebug("bitmap created from full image", "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 147);
            return Bitmap;
        }
        public void Free()
        {
            FreeBitmap();

            if (OslibImageOpened)
            {
                OslibImage?.Close();
                OslibImageOpened = false;
            }

            // With the pointer reset to zero, ToBitmap refuses to run until Create succeeds again.
            OslibImage = null;
            IntPtrData = IntPtr.Zero;
            Filename = "";
            Size = 0;
        }
        /// <summary>
        /// Passes offset 0, size 0 and bCreateNew true to Oslib.MemmapCreateFromStream and discards
        /// its second out string.
        /// </summary>
        public string CreateOutputFromStream(Stream a_stream, string a_szFilename, out IntPtr a_intptrMemptr )
        {
            long lOffset = 0;
            long lSize = 0;
            bool bCreateNew = true;
            string szStatus = Oslib.MemmapCreateFromStream(a_stream, a_szFilename, lOffset, lSize, bCreateNew, out a_intptrMemptr, out string _, 16);
            if (!Oslib.XmlIsStatusSuccess(szStatus))
            {
                // Forces the out pointer to zero on failure, so the caller can test it alone.
                a_intptrMemptr = IntPtr.Zero;

                string szError = "unable to create output file: " + a_szFilename + " " + szStatus;

                Oslib.LogError(szError, "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletcore\\drvletcore\\source\\Lexexe.NoHipFullImage.cs", 206);
                return szStatus;
            }
            return szStatus;
        }
        /// <summary>
        /// Runs Close so the image and stream are released even if the caller never called Close or
        /// Free.
        /// </summary>
        ~NoHipFullImage()
        {
            Close();
        }
    }
}

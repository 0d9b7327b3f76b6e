/*
 * Starts each drvlet in lexexe mode as a background process through OslibRundrvlet and sends it
 * tasks one at a time, each wrapped by Task in the begin and end markers, checking the status or
 * status info of every reply. Page writes a small solid-blue BMP used as input. The lzw test walks
 * interfaceopen, scanbegin, pairs of setinput and getoutput, then scanend and interfaceclose, and
 * opens the TIFF files the replies report. The fadgi test first builds a host folder with library,
 * profile and package files plus drvlet.ini, then sends a setup sequence before one page. Stop in
 * finally ends the process whatever fails.
 */
using System.Drawing;
using System.Drawing.Imaging;
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// The lexexe mode of the drvlets, started in the background through OslibRundrvlet as the
/// driver starts it, fed a page image.
/// </summary>
public class LexexeTests
{
    /// <summary>
    /// Puts one command element between XmlTaskBegin and XmlTaskEnd; callers give the body its own
    /// tab and newline, as the other tasks are written.
    /// </summary>
    internal static string Task(string a_szBody)
    {
        return Oslib.XmlTaskBegin() + a_szBody + Oslib.XmlTaskEnd();
    }

    private static string Page(string a_szFolder, string a_szName)
    {
        // The page is 40 × 20 pixels of 24-bit color filled with blue and saved as BMP in the
        // given folder; the full path is returned.
        string szPage = Path.Combine(a_szFolder, a_szName);
        using Bitmap bitmap = new Bitmap(40, 20, PixelFormat.Format24bppRgb);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(Color.Blue);
        }
        bitmap.Save(szPage, ImageFormat.Bmp);
        return szPage;
    }

    [Fact]
    public void LzwLexexeTurnsAPageIntoATiff()
    {
        using DataRoot dataroot = new DataRoot();
        // Oslib must be initialized in the test process before OslibRundrvlet is used.
        Assert.True(Oslib.Initialize(null, typeof(LexexeTests).Assembly, Oslib.DrvletType.none));
        OslibRundrvlet oslibrundrvlet = new OslibRundrvlet();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drvletlzw.exe"), "lexexe")));
        try
        {
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceopen/>\n"))));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<scanbegin/>\n"))));
            // A second scanbegin without a scanend finds the codec still loaded.
            Assert.Equal("lzwnolib", Oslib.XmlGetStatusInfo(oslibrundrvlet.SendTask(Task("\t<scanbegin/>\n"))));
            // Before any setinput there is nothing to give, so getoutput reports endofoutput.
            Assert.Equal("endofoutput", Oslib.XmlGetStatus(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            string szPage = Page(dataroot.Path, "page1.bmp");
            // The imagesize of 2400 is the pixel data of the page: 40 × 20 pixels × 3 bytes.
            string szSetinput = "<imagefilename>" + szPage + "</imagefilename><imageformat>rgb_24</imageformat><compressionmode>none</compressionmode><imagesize>2400</imagesize><imagefileext>bmp</imagefileext>";
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput + "</setinput>\n"))));
            string szReply = oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"));
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            string szReport = Oslib.XmlGetContent(szReply, "reportimage");
            // The report names lzw as the foreign compression and tif as the extension, and its
            // imagesize must equal the length of the written file.
            Assert.Equal("lzw", Oslib.XmlGetContent(szReport, "compressionmodeforeign"));
            Assert.Equal("tif", Oslib.XmlGetContent(szReport, "imagefileext"));
            string szOutput = Oslib.XmlGetContent(szReport, "imagefilename");
            Assert.Equal(new FileInfo(szOutput).Length.ToString(), Oslib.XmlGetContent(szReport, "imagesize"));
            using (Bitmap bitmap = new Bitmap(szOutput))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, bitmap.RawFormat.Guid);
                // A blue pixel at (5, 5) shows the color survived re-encoding unchanged.
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            }
            // One input gives one output: the next getoutput is endofoutput again.
            Assert.Equal("endofoutput", Oslib.XmlGetStatus(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            // A 1-bit page keeps its pixels: white rows above black ones.
            string szPageBw = Path.Combine(dataroot.Path, "page2.bmp");
            using (Bitmap bitmap = new Bitmap(40, 20, PixelFormat.Format1bppIndexed))
            {
                // Only the top 10 rows are locked; in the default two-color palette index 1 is
                // white, so 0xFF bytes turn rows 0 to 9 white and rows 10 to 19 stay black.
                BitmapData bitmapdata = bitmap.LockBits(new Rectangle(0, 0, 40, 10), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
                // Stride × 10 bytes covers the 10 locked rows: 40 one-bit pixels take 5 bytes,
                // padded to a stride of 8, so 80 bytes.
                System.Runtime.InteropServices.Marshal.Copy(Enumerable.Repeat((byte)0xFF, bitmapdata.Stride * 10).ToArray(), 0, bitmapdata.Scan0, bitmapdata.Stride * 10);
                bitmap.UnlockBits(bitmapdata);
                bitmap.Save(szPageBw, ImageFormat.Bmp);
            }
            // The same setinput with the path swapped to the 1-bit page and the format to bw; the
            // imagesize stays 2400.
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput.Replace(szPage, szPageBw).Replace("rgb_24", "bw") + "</setinput>\n"))));
            szReply = oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"));
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            using (Bitmap bitmap = new Bitmap(Oslib.XmlGetContent(Oslib.XmlGetContent(szReply, "reportimage"), "imagefilename")))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, bitmap.RawFormat.Guid);
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(5, 2).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(5, 15).ToArgb());
            }
            Assert.Equal("endofoutput", Oslib.XmlGetStatus(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            // Only uncompressed input is re-encoded.
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput.Replace("<compressionmode>none", "<compressionmode>jpeg") + "</setinput>\n"))));
            // setinput takes jpeg input without complaint; the refusal comes at getoutput as
            // lzwnotuncompressed.
            Assert.Equal("lzwnotuncompressed", Oslib.XmlGetStatusInfo(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput.Replace("rgb_24", "cmyk_32") + "</setinput>\n"))));
            // An uncompressed cmyk_32 page is refused at getoutput with lzwunsupportedformat.
            Assert.Equal("lzwunsupportedformat", Oslib.XmlGetStatusInfo(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<scanend/>\n"))));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceclose/>\n"))));
        }
        finally
        {
            oslibrundrvlet.Stop();
        }
    }

    [Fact]
    public void FadgiLexexeMakesTheFadgiImageThroughTheLibrary()
    {
        using DataRoot dataroot = new DataRoot();
        // The library, the ICC profile and the package of the scanner, under the drvlet's folders.
        string szHost = Path.Combine(dataroot.Path, "host");
        Directory.CreateDirectory(Path.Combine(szHost, "files"));
        Directory.CreateDirectory(Path.Combine(szHost, "packages"));
        // The library is copied from beside the test binaries; the profile and package files are
        // written empty, which is enough for this test.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hippo.dll"), Path.Combine(szHost, "files", "hippo.dll"));
        File.WriteAllText(Path.Combine(szHost, "files", "ProPhoto.icm"), "");
        // The package name carries the same serial number as the SerialNumber key of drvlet.ini.
        File.WriteAllText(Path.Combine(szHost, "packages", "s3000_12345678.sn.ekp"), "");
        // drvlet.ini, written before the drvlet starts, sets both Base and BaseHost to the host
        // folder, plus the model folder and serial number.
        File.WriteAllText(Path.Combine(dataroot.Path, "drvlet.ini"), "[drvlet]\nBase=" + szHost + "\nBaseHost=" + szHost + "\ndrvmodel=kds_s3000\nSerialNumber=12345678\n");
        Assert.True(Oslib.Initialize(null, typeof(LexexeTests).Assembly, Oslib.DrvletType.none));
        OslibRundrvlet oslibrundrvlet = new OslibRundrvlet();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drvletfadgi.exe"), "lexexe")));
        try
        {
            // The setup tasks are sent in this order, and each must succeed before the next is
            // sent.
            foreach (string szTask in new[] {
                "\t<interfaceopen><callername>x</callername></interfaceopen>\n",
                "\t<querysupport/>\n",
                "\t<setupbegin><papersource>adf</papersource><illumination></illumination></setupbegin>\n",
                "\t<createcamera><cameraid>c1</cameraid><cameratype>front</cameratype><illumination></illumination></createcamera>\n",
                "\t<windowadd><windowid>w1</windowid><cameraid>c1</cameraid><windowtype>color</windowtype><imageresolutionx>200_dpi</imageresolutionx><compressionmode>none</compressionmode></windowadd>\n",
                "\t<setupend/>\n" })
            {
                // Each task gets 10000 as its timeout, in the same unit as the socket waits.
                string szReply = oslibrundrvlet.SendTask(Task(szTask), 10000);
                Assert.True(Oslib.XmlIsStatusSuccess(szReply), szTask + szReply);
            }
            string szPage = Page(dataroot.Path, "page1.bmp");
            // setinput names window w1, created by the windowadd above.
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput><windowid>w1</windowid><imagefilename>" + szPage + "</imagefilename><imageformat>rgb_24</imageformat></setinput>\n"), 10000)));
            string szOutput = oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"), 10000);
            Assert.True(Oslib.XmlIsStatusSuccess(szOutput), szOutput);
            string szReport = Oslib.XmlGetContent(szOutput, "reportimage");
            // The report names the profile placed in host/files and carries a non-empty image date
            // and time.
            Assert.EndsWith("ProPhoto.icm", Oslib.XmlGetContent(szReport, "iccprofilefilename"));
            Assert.NotEqual("", Oslib.XmlGetContent(szReport, "imagedatetime"));
            using (Bitmap bitmap = new Bitmap(Oslib.XmlGetContent(szReport, "imagefilename")))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, bitmap.RawFormat.Guid);
            }
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceclose/>\n"), 10000)));
        }
        finally
        {
            oslibrundrvlet.Stop();
        }
    }
}

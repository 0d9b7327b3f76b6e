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
    private static string Task(string a_szBody)
    {
        return Oslib.XmlTaskBegin() + a_szBody + Oslib.XmlTaskEnd();
    }

    private static string Page(string a_szFolder, string a_szName)
    {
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
        Assert.True(Oslib.Initialize(null, typeof(LexexeTests).Assembly, Oslib.DrvletType.none));
        OslibRundrvlet oslibrundrvlet = new OslibRundrvlet();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drvletlzw.exe"), "lexexe")));
        try
        {
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceopen/>\n"))));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<scanbegin/>\n"))));
            // A second scanbegin without a scanend finds the codec still loaded.
            Assert.Equal("lzwnolib", Oslib.XmlGetStatusInfo(oslibrundrvlet.SendTask(Task("\t<scanbegin/>\n"))));
            Assert.Equal("endofoutput", Oslib.XmlGetStatus(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            string szPage = Page(dataroot.Path, "page1.bmp");
            string szSetinput = "<imagefilename>" + szPage + "</imagefilename><imageformat>rgb_24</imageformat><compressionmode>none</compressionmode><imagesize>2400</imagesize><imagefileext>bmp</imagefileext>";
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput + "</setinput>\n"))));
            string szReply = oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"));
            Assert.True(Oslib.XmlIsStatusSuccess(szReply), szReply);
            string szReport = Oslib.XmlGetContent(szReply, "reportimage");
            Assert.Equal("lzw", Oslib.XmlGetContent(szReport, "compressionmodeforeign"));
            Assert.Equal("tif", Oslib.XmlGetContent(szReport, "imagefileext"));
            string szOutput = Oslib.XmlGetContent(szReport, "imagefilename");
            Assert.Equal(new FileInfo(szOutput).Length.ToString(), Oslib.XmlGetContent(szReport, "imagesize"));
            using (Bitmap bitmap = new Bitmap(szOutput))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, bitmap.RawFormat.Guid);
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            }
            Assert.Equal("endofoutput", Oslib.XmlGetStatus(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            // Only uncompressed input is re-encoded.
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput.Replace("<compressionmode>none", "<compressionmode>jpeg") + "</setinput>\n"))));
            Assert.Equal("lzwnotuncompressed", Oslib.XmlGetStatusInfo(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<setinput>" + szSetinput.Replace("rgb_24", "cmyk_32") + "</setinput>\n"))));
            Assert.Equal("lzwunsupportedformat", Oslib.XmlGetStatusInfo(oslibrundrvlet.SendTask(Task("\t<getoutput/>\n"))));

            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<scanend/>\n"))));
            Assert.True(Oslib.XmlIsStatusSuccess(oslibrundrvlet.SendTask(Task("\t<interfaceclose/>\n"))));
        }
        finally
        {
            oslibrundrvlet.Stop();
        }
    }
}

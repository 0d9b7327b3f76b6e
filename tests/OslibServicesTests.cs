/*
 * Checks drvletcore's socket and image wrappers over the services library, after Start binds it
 * through Oslib.Initialize. The socket test builds a listening socket, a client and the accepted
 * server end on the loopback address, and shows ReadTask cutting one byte stream into whole tasks
 * and failing once the peer closes. The image test writes a red BMP, wraps it as a TIFF through
 * OslibImage, reads the bytes through its mapping, and saves a PNG.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using drvletcore;
using Xunit;

namespace Suite.Tests;

/// <summary>
/// drvletcore's wrappers of the services library's socket and image entries, bound by Oslib.Initialize.
/// </summary>
public class OslibServicesTests
{
    private static void Start()
    {
        Assert.True(Oslib.Initialize(null, typeof(OslibServicesTests).Assembly, Oslib.DrvletType.none));
    }

    [Fact]
    public void TasksGoOverASocketPairAndAreReadBackOneByOne()
    {
        using DataRoot dataroot = new DataRoot();
        Start();
        OslibSocket oslibsocketListen = new OslibSocket();
        // Port "0" lets the system choose a free port, which the reply returns in its port element
        // for the client to connect to.
        string szReply = oslibsocketListen.Create("127.0.0.1", "0", "tcp", "test", "true", "");
        Assert.True(Oslib.XmlIsStatusSuccess(szReply));
        OslibSocket oslibsocketClient = new OslibSocket();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketClient.Connect("127.0.0.1", Oslib.XmlGetContent(szReply, "port"), "1", "client")));
        // Accept waits up to 5000 ms; its reply's objectptr is handed to Register so a separate
        // OslibSocket object handles the accepted connection.
        szReply = oslibsocketListen.Accept(5000, IntPtr.Zero);
        OslibSocket oslibsocketServer = new OslibSocket();
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketServer.Register(Oslib.XmlGetContent(szReply, "objectptr"))));

        string szTask1 = AppDriverInterface.TaskGetId("eventlist");
        string szTask2 = AppDriverInterface.TaskUiend();
        // Two tasks and the start of a third in one write: each read gives one whole task.
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketClient.Write(szTask1 + szTask2 + "<task id=\"3\">")));
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketServer.ReadTask(out string szRead)));
        Assert.Equal(szTask1, szRead);
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketServer.ReadTask(out szRead)));
        Assert.Equal("uiend", Oslib.XmlTaskGetCommand(szRead));
        // This write completes the partial task left after the second one, so the next ReadTask
        // returns a whole interfaceclose task.
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketClient.Write("\t<interfaceclose/>\n" + Oslib.XmlTaskEnd())));
        Assert.True(Oslib.XmlIsStatusSuccess(oslibsocketServer.ReadTask(out szRead)));
        Assert.Equal("interfaceclose", Oslib.XmlTaskGetCommand(szRead));

        oslibsocketClient.Close();
        // Once the client has closed, ReadTask on the server end fails instead of waiting.
        Assert.False(Oslib.XmlIsStatusSuccess(oslibsocketServer.ReadTask(out _)));
        oslibsocketServer.Close();
        oslibsocketListen.Close();
    }

    [Fact]
    public void ImageIsCreatedMappedAndSaved()
    {
        using DataRoot dataroot = new DataRoot();
        Start();
        string szPage = Path.Combine(dataroot.Path, "page1.bmp");
        using (Bitmap bitmap = new Bitmap(8, 4))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Red);
            }
            bitmap.Save(szPage, ImageFormat.Bmp);
        }
        string szReportimage = "<imagefilename>" + szPage + "</imagefilename><imageformat>rgb_24</imageformat>";

        OslibImage oslibimage = new OslibImage();
        string szCombined = szPage + ".tif.tmp";
        // The combined file gets a temporary .tif.tmp name next to the page.
        Assert.True(Oslib.XmlIsStatusSuccess(oslibimage.Create(szCombined, szReportimage, true, true, "OS_IMAGEFILEFORMAT_TIFF")));
        Assert.True(Oslib.XmlIsStatusSuccess(oslibimage.MapImageData(out IntPtr intptrData, out long lSize)));
        byte[] abData = new byte[lSize];
        // The bytes are copied into a managed array while the image is still open; Close comes
        // only afterwards.
        Marshal.Copy(intptrData, abData, 0, abData.Length);
        // A TIFF file starts with "II" or "MM" for its byte order; the first byte here must be
        // 'I'.
        Assert.Equal((byte)'I', abData[0]);
        using (Bitmap bitmap = new Bitmap(new MemoryStream(abData)))
        {
            Assert.Equal(ImageFormat.Tiff.Guid, bitmap.RawFormat.Guid);
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(3, 2).ToArgb());
        }
        oslibimage.Close();
        // Close also deletes the temporary combined file.
        Assert.False(File.Exists(szCombined));

        string szSaved = Path.Combine(dataroot.Path, "saved.png");
        // The static Save writes the reported image to the given path, and the .png name comes out
        // as a PNG file.
        Assert.True(Oslib.XmlIsStatusSuccess(OslibImage.Save(szSaved, szReportimage)));
        using (Bitmap bitmap = new Bitmap(szSaved))
        {
            Assert.Equal(ImageFormat.Png.Guid, bitmap.RawFormat.Guid);
        }
        // Create fails when the reported image file does not exist.
        Assert.False(Oslib.XmlIsStatusSuccess(new OslibImage().Create(szCombined, "<imagefilename>nofile.bmp</imagefilename>")));
    }
}

namespace ixtadex;
using drvletcore;
using System;
using System.Drawing;
using System.IO;

// ///////////////////////////////////////////////////////////////////////////////////
// data from scanner model XML file (i.e. xxxx-model.xml)
// ///////////////////////////////////////////////////////////////////////////////////
public class CfgmgrCoreModel {
  // CfgmgrCoreModel  //V1.23 added
  public CfgmgrCoreModel(
      string a_szXml    // XML file contents
    ) {
    Oslib.LogDebug("get scanner info", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 36);
    // On null or empty XML the object keeps all defaults, so GetGraphic later fails to decode an
    // empty graphic and returns null.
    if (string.IsNullOrEmpty(a_szXml)) {  //V1.36
      Oslib.LogError("programmer error - no XML data", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 41);
      return;
    }
    Xml = (a_szXml ?? "");  //V1.41 no need for Oslib.StringNullEmptyCheck()
    // model info
    ModelDir = Oslib.XmlGetContent(Xml, "name", "");
    Oslib.LogDebug("modeldir: " + ModelDir, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 50);
    ModelDirUser = Oslib.XmlGetContent(Xml, "dialog", "");  //V1.17 modeldir user friendly name
    Oslib.LogDebug("friendly name: " + ModelDirUser, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 54);
    GraphicBase64 = Oslib.XmlGetContent(Xml, "scannerlargeb64", "");
    // connection info
    string config;
    config = Oslib.XmlGetContent(Xml, "connection", "");
    // Connection text is compared case-sensitively: "Online" or "SIMULATION" fall through to the
    // last branch and leave both flags false.
    if (string.IsNullOrEmpty(config)) {
      Oslib.LogError("scanner has no connection info: " + ModelDir, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 63);
    } else if (string.Equals(config, "online")) {
      Oslib.LogDebug("scanner: connected", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 67);
      Online = true;
    } else if (string.Equals(config, "simulation")) {
      Oslib.LogDebug("scanner: simulation", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 72);
      Simulation = true;
    } else {
      Oslib.LogDebug("scanner: " + config, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 78);
    }
    ModelNumber = Oslib.XmlGetContent(Xml, "model", "");
    Oslib.LogDebug("model number: " + ModelNumber, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 83);
    ModelNumberUser = Oslib.XmlGetContent(Xml, "devicefriendlyname", "");
    Oslib.LogDebug("model number name: " + ModelNumberUser, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 85);
    string strButtons = Oslib.XmlGetContent(Xml, "maxbuttons", "");
    // Missing or non-numeric values keep the previous default of 0 rather than throwing.
    if (int.TryParse(strButtons, out int i)) {
      MaxButtons = i;
    }
    Oslib.LogDebug("max buttons: " + MaxButtons, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 92);

    // touchscreen graphic format and size
    OcpGraphicFormat = Oslib.XmlGetContent(Xml, "ocpgraphicformat", "");  //V1.41
    string strTouchWidth = Oslib.XmlGetContent(Xml, "ocpgraphicwidth", "");
    // Width and height parse independently, so one can be set while the other stays 0.
    if (int.TryParse(strTouchWidth, out int g)) {
      OcpGraphicWidth = g;
    }
    string strTouchHeight = Oslib.XmlGetContent(Xml, "ocpgraphicheight", "");
    if (int.TryParse(strTouchHeight, out int h)) {
      OcpGraphicHeight = h;
    }
    Oslib.LogDebug("ocp graphic: " + OcpGraphicWidth.ToString() + " x " + OcpGraphicHeight.ToString(), "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 104);
  } // CfgmgrCoreModel

  public System.Drawing.Image GetGraphic(bool a_blIncludeConnection = true) {
    try {
      // Bad base64 or an undecodable image lands in the catch below, which logs and returns null.
      byte[] byteImage = Convert.FromBase64String(GraphicBase64);   //V1.5 added exception handling
      using (MemoryStream stream = new MemoryStream(byteImage, 0, byteImage.Length)) {  //V1.5 added exception handling
        stream.Position = 0L;  //V1.5 added exception handling
        System.Drawing.Image imgModel = System.Drawing.Image.FromStream(stream, true);
        System.Drawing.Image imgConnect = null;
        if (a_blIncludeConnection) {
          // Only offline or simulation scanners get a badge; online ones are drawn plain.
          if (!Online) {
            if (Simulation) {
              imgConnect = Properties.Resources.ConnectSimulation;
            } else {
              imgConnect = Properties.Resources.ConnectOffline;
            }
          }
        }
        // The result is a fresh bitmap sized to the model picture, so the badge never enlarges it.
        Bitmap result = new Bitmap(imgModel.Width, imgModel.Height);
        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result)) {
          g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
          g.DrawImage(imgModel, 0, 0);  //V1.22 conversion
          if (imgConnect != null) {
            Rectangle destRect = new Rectangle(0, 0, imgModel.Width, imgModel.Height);
            Rectangle srcRect = new Rectangle(0, 0, imgConnect.Width, imgConnect.Height);
            // The badge is anchored to the bottom-right corner. With a 200-wide picture and
            // 50-wide badge, destRect.X is 150 and destRect.Width is 50.
            if (imgConnect.Width < result.Width) {
              destRect.X = result.Width - imgConnect.Width;
              destRect.Width -= destRect.X;
            } else if (imgConnect.Width > result.Width) {
              srcRect.X = imgConnect.Width - result.Width;
              srcRect.Width -= srcRect.X;
            }
            // Same anchoring rule applied vertically, so the badge sits at the bottom edge.
            if (imgConnect.Height < result.Height) {
              destRect.Y = result.Height - imgConnect.Height;
              destRect.Height -= destRect.Y;
            } else if (imgConnect.Height > result.Height) {
              srcRect.Y = imgConnect.Height - result.Height;
              srcRect.Height -= srcRect.Y;
            }
            // Source and destination rectangles always end up the same size, so the badge is drawn
            // unscaled.
            g.DrawImage(imgConnect, destRect,
                        srcRect,
                        GraphicsUnit.Pixel);
          } // else no need to add connection status graphic
        }
        return result;
      }
    } catch (Exception e) {
      // Failure returns null, so callers must handle a missing picture.
      Oslib.LogError("unable to create scanner graphic for: \n" + e.Message, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Model.cs", 196);  // not everything uses real scanners
      return null;
    }
  } // GetGraphic

  // this model generic property
  // model XML file (i.e. {modeldir}-model.xml)
  public string Xml {
    get;
    set;
  } = "";
  // scanner model name
  public string ModelDir {
    get;
    set;
  } = "";
  // user friendly name  //V1.6
  public string ModelDirUser {
    get;
    set;
  } = "";
  // base64 graphic (of this model number)
  public string GraphicBase64 {
    get;
    set;
  } = "";
  // connection status
  public bool Online {
    get;
    set;
  } = false;
  // connection status (simulation)  //V1.16 added
  public bool Simulation {
    get;
    set;
  } = false;
  /// <summary>
  /// True when the scanner is either really online or simulated.
  /// </summary>
  public bool Connected {
    get => Online || Simulation;
  }

  // scanner model
  public string ModelNumber {
    get;
    set;
  } = "";
  // scanner model name user friendly name  //V1.6
  public string ModelNumberUser {
    get;
    set;
  } = "";

  // max buttons  //V1.23 added
  public int MaxButtons {
    get;
    set;
  } = 0;

  // touchscreen graphic format  //V1.41
  public string OcpGraphicFormat {
    get;
    set;
  } = "";
  // touchscreen graphic width in pixels  //V1.5
  public int OcpGraphicWidth {
    get;
    set;
  } = 0;
  // touchscreen graphic height in pixels  //V1.5
  public int OcpGraphicHeight {
    get;
    set;
  } = 0;

  // BEGIN { optional properties

  // return what to call this scanner (depends on connection status)  //V1.16
  public string DisplayName {
    get {
      // A connected scanner prefers the device friendly name; an empty one falls back to the model
      // dir friendly name, which may itself be empty.
      if (Online || Simulation) {
        if (! string.IsNullOrEmpty(ModelNumberUser)) {
          return ModelNumberUser;
        }
      } //  else not online (not connected)
      return ModelDirUser;
    } // get
  } // DisplayName

  // } END optional properties

} // CfgmgrCoreModel

/*
 * Parses an identity XML string into a modeldir text and a readonly flag, and keeps the raw XML.
 * On null or empty input it logs an error and returns early, leaving every property at its
 * default.
 */
namespace ixtadex;
using drvletcore;
using System;

// ///////////////////////////////////////////////////////////////////////////////////
// data from scanner identity XML file (i.e. {modeldir}-ident.xml)
// ///////////////////////////////////////////////////////////////////////////////////
public class CfgmgrCoreIdentity {
  // CfgmgrCoreIdentity
  public CfgmgrCoreIdentity
    (
      string a_szXml    // XML file contents
    ) {
    Oslib.LogDebug("set scanner identity", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Identity.cs", 36);
    if (string.IsNullOrEmpty(a_szXml)) {  //V1.36
      Oslib.LogError("programmer error - no XML data", "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Identity.cs", 41);
      return;
    }
    Xml = (a_szXml ?? "");  //V1.41 no need for Oslib.StringNullEmptyCheck()
    ModelDir = Oslib.XmlGetContent(Xml, "modeldir", "");
    Oslib.LogDebug("modeldir: " + ModelDir, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Identity.cs", 50);
    string config = Oslib.XmlGetContent(Xml, "readonly", "");
    // Only a case-insensitive "true" sets ReadOnly; any other value, such as "yes", leaves it
    // false.
    ReadOnly = config.Equals("true", StringComparison.OrdinalIgnoreCase);
    Oslib.LogDebug("readonly: " + ReadOnly.ToString(), "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\CfgmgrCore.Identity.cs", 55);
  }
  /// <summary>
  /// Holds the raw XML as given, and stays empty when the constructor rejected its input.
  /// </summary>
  public string Xml {
    get;
    set;
  } = "";
  // model dir
  public string ModelDir {
    get;
    set;
  } = "";
  // read only, yes/no
  public bool ReadOnly {
    get;
    set;
  } = false;
} // CfgmgrCoreIdentity

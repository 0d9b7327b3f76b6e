namespace ixtadex;
using drvletcore;

/// <summary>
/// Wraps either a driver or a program as one list entry; the list shows Name through ToString.
/// </summary>
public class Choice {
  //  normally will be the driver, e.g. description
  public string Name {
    get;
    private set;
  } = "";
  // normally will be the program command id string
  public string Key {
    get;
    private set;
  } = "";
  // settings
  public string Settings {
    get;
    set;
  } = "";
  public Choice
    (
      CfgmgrDataDrvlet a_cfgmgrdatadrvlet
    ) {
    Drvlet = a_cfgmgrdatadrvlet;
    // Drvlet must be non-null here, since Key and Name are read from it straight away.
    Key = Drvlet.Key;
    Name = Drvlet.Name;
    return;
  } // Choice
  public Choice
    (
      CfgmgrDataProgram a_cfgmgrdataprogram
    ) {
    Program = a_cfgmgrdataprogram;
    Key = Program.Key;
    Name = Program.Description;
    return;
  } // Choice
  public Choice
    (
      CfgmgrDataProgram a_cfgmgrdataprogram,
      string a_szSettings
    ) {
    Program = a_cfgmgrdataprogram;
    Key = Program.Key;
    Name = Program.Description;
    // Null or empty settings leave Settings as the empty default, so it is never null after
    // construction.
    if (! string.IsNullOrEmpty(a_szSettings)) {
      Settings = (a_szSettings ?? "");  //V1.41 no need for Oslib.StringNullEmptyCheck()
    }
    return;
  } // Choice
  // display friendly string
  public override string ToString() {
    // List controls show this text, so Name is what the user sees.
    return Name;
  } // ToString
  public CfgmgrDataDrvlet Drvlet {
    get;
    set;
  }
  public CfgmgrDataProgram Program {
    get;
    set;
  }

} // Choice

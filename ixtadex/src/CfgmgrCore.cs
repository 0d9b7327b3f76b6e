/*
 * Keeps process-wide static state for scanner model directories, drvlets, programs, configs and
 * scanner identities, all backed by one shared CfgmgrData connection. Init must run first: it
 * resets prior state, builds the model list, optionally subscribes to model-dir updates, caches
 * drvlet XML and programs, then opens CfgmgrData and loads scanners, and most other methods log
 * and return failure or an empty result while that connection is null. ScannerFill makes one model
 * dir the loaded one and fills per-model drvlet and config caches. The add, delete, update and
 * move operations re-read that config cache only when they target the loaded model. One lock
 * guards the model list and another the program list, while ConfigLaunch opens its own separate
 * CfgmgrData connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using drvletcore;

namespace ixtadex;

/// <summary>
/// Every member is static, so all callers in the process share one connection, one loaded model and
/// one set of caches.
/// </summary>
public class CfgmgrCore
{
  /// <summary>
  /// Returns the number of model dirs found, or -1 when CfgmgrData cannot be opened or cannot load
  /// scanners; in the failure case Close has already emptied every cache. A return of zero is a
  /// success with no models.
  /// </summary>
  public static int Init(ScannerChangeDelegate a_scannerchangedelegate, bool a_blNeedModelUpdates)
  {
    Oslib.LogDebug("core - begin init");

    // Drops any connection and caches from an earlier Init, so a second Init does not leave the
    // old connection open or mix old and new lists.
    Close();
    s_scannerchangedelegate = a_scannerchangedelegate;

    // The model list is rebuilt under the same lock that ModeldirsUpdated uses, because that
    // callback rebuilds this same list.
    lock (s_objLockModeldirUpdate)
    {
      s_lcfgmgrcoremodel.Clear();

      string l_szDir = "";

      foreach (string l_szModelDir in Oslib.GetModelDirs(ref l_szDir))
      {
        s_lcfgmgrcoremodel.Add(new CfgmgrCoreModel(l_szModelDir));
      }
    }

    // Without registration the model list stays as read here until the next Init.
    if (a_blNeedModelUpdates)
    {
      Oslib.DelegateModeldirsUpdated l_delegate = ModeldirsUpdated;
      Oslib.RegisterModeldirsUpdated(ref l_delegate);
    }

    {
      bool l_blCli0 = false;
      bool l_blCli1 = false;
      string l_szDir = "";
      // The drvlet XML is read only here, and DrvletsFill filters this cached list per model, so
      // drvlets installed later are not seen until Init runs again.
      s_lszDrvlets = [.. Oslib.GetDrvlets(ref l_szDir, ref l_blCli0, ref l_blCli1)];
    }

    s_lcfgmgrdataprogram.Clear();

    {
      bool l_blProgram = false;
      foreach (string l_szProgram in Oslib.GetPrograms(ref l_blProgram))
      {
        s_lcfgmgrdataprogram.Add(new CfgmgrDataProgram(l_szProgram));
      }
    }
    // The connection is opened only after the caches are built; if Open or LoadScanners fails,
    // Close clears those caches again before -1 is returned.
    s_cfgmgrdata = new CfgmgrData();
    CfgmgrData l_cfgmgrdata = s_cfgmgrdata;
    string l_szFunction = "";
    string l_szStatus = l_cfgmgrdata.Open(ref l_szFunction);
    if (!Oslib.XmlIsStatusSuccess(ref l_szStatus))
    {
      Oslib.LogError(
          "unable to open connection to cfgmgrdata");
      Close();
      return -1;
    }

    l_szStatus = s_cfgmgrdata.LoadScanners();
    if (!Oslib.XmlIsStatusSuccess(ref l_szStatus))
    {
      Oslib.LogError("unable to get list of all configs");
      Close();
      return -1;
    }

    Oslib.LogDebug("core - init completed");
    return s_lcfgmgrcoremodel.Count;
  }

  /// <summary>
  /// Can be called before any Init, because the null check skips closing a connection that was
  /// never opened. Holding the model lock keeps it from interleaving with a ModeldirsUpdated
  /// rebuild.
  /// </summary>
  public static void Close()
  {
    lock (s_objLockModeldirUpdate)
    {
      Oslib.LogDebug("closing");

      // After this, a later ModeldirsUpdated callback still rebuilds the model list but notifies
      // nobody.
      s_scannerchangedelegate = null;
      ScannerClose();

      if (s_cfgmgrdata != null)
      {
        s_cfgmgrdata.Close();
        s_cfgmgrdata = null;
      }
      s_lszDrvlets.Clear();
      s_lcfgmgrdataprogram.Clear();
      s_lcfgmgrcoremodel.Clear();

      Oslib.LogDebug("closed");
    }
  }

  /// <summary>
  /// Returns the shared object held in the model list, not a copy, or null when no entry matches;
  /// string.Equals here is an ordinal, case-sensitive comparison.
  /// </summary>
  public static CfgmgrCoreModel ModelGet(string a_szModelDir)
  {
    lock (s_objLockModeldirUpdate)
    {
      foreach (CfgmgrCoreModel l_cfgmgrcoremodel in s_lcfgmgrcoremodel)
      {
        if (string.Equals(a_szModelDir, l_cfgmgrcoremodel.ModelDir))
        {
          Oslib.LogDebug(
              "model found: " + a_szModelDir);
          return l_cfgmgrcoremodel;
        }
      }

      Oslib.LogDebug("model not found: " + a_szModelDir);
      return null;
    }
  }

  /// <summary>
  /// Makes a_szModelDir the loaded model and fills its drvlet and config caches. ScannerClose runs
  /// first, so the previous model's caches are gone even when this call then returns null.
  /// </summary>
  public static CfgmgrCoreModel ScannerFill(string a_szModelDir)
  {
    CfgmgrCoreModel l_model = null;

    Oslib.LogDebug("core - load scanner: " + a_szModelDir);

    ScannerClose();

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("CfgmgrData has not been opened yet");
      return null;
    }

    lock (s_objLockModeldirUpdate)
    {
      s_szModelDir = a_szModelDir;

      foreach (CfgmgrCoreModel l_cfgmgrcoremodel in s_lcfgmgrcoremodel)
      {
        if (string.Equals(a_szModelDir, l_cfgmgrcoremodel.ModelDir))
        {
          l_model = l_cfgmgrcoremodel;
          break;
        }
      }
      if (l_model == null)
      {
        Oslib.LogError("programmer error - modeldir not found: " + a_szModelDir);
        return null;
      }
    }

    // The config refresh works here only because s_szModelDir was set to this model above;
    // RefreshConfigs ignores any other model dir.
    DrvletsFill(l_model.ModelDir, s_lcfgmgrdatadrvletModel);
    RefreshConfigs(l_model.ModelDir);

    Oslib.LogDebug("core - configs loaded");

    return l_model;

  }

  /// <summary>
  /// Clears everything tied to the loaded model, including cached identities, so the next
  /// ScannerIdentities call queries CfgmgrData again. It takes no lock.
  /// </summary>
  public static void ScannerClose()
  {
    s_szModelDir = "";
    s_lcfgmgrdataconfigModel.Clear();
    s_lcfgmgrdatadrvletModel.Clear();
    s_lcfgmgrcoreidentity.Clear();
  }

  /// <summary>
  /// For the loaded model this returns the cache list object itself, which later refreshes change
  /// in place. For any other model it queries CfgmgrData on each call and returns a new list that
  /// is not cached.
  /// </summary>
  public static List<CfgmgrDataConfig> ScannerConfigs(string a_szModelDir)
  {
    if (string.Equals(a_szModelDir, s_szModelDir))
    {
      Oslib.LogDebug("use already loaded configs");
      return s_lcfgmgrdataconfigModel;
    }

    Oslib.LogDebug("need to load configs for: " + a_szModelDir);

    List<CfgmgrDataConfig> l_lcfgmgrdataconfig = [];

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("CfgMgrData was not opened");
      return l_lcfgmgrdataconfig;
    }

    {
      CfgmgrData l_cfgmgrdata2 = s_cfgmgrdata;
      string? l_szFunction = null;
      foreach (string l_szConfig in l_cfgmgrdata2.GetScannerConfigs(
        ref a_szModelDir, ref l_szFunction))
      {
        l_lcfgmgrdataconfig.Add(new CfgmgrDataConfig(l_szConfig, false));
      }
    }

    Oslib.LogDebug(
        "configs loaded for: " + a_szModelDir);
    return l_lcfgmgrdataconfig;
  }

  /// <summary>
  /// Returns true when any error occurred, the opposite sense of the other bool methods here. For
  /// each model it reads the install config files, takes the config element from each one, skips
  /// keys already installed and configs whose drvlets or programs are missing, and adds the rest.
  /// The whole pass holds the model lock.
  /// </summary>
  public static bool ScannerConfigInstall()
  {
    bool l_blError = false;
    Oslib.OsCfgPath l_oscfgpath = Oslib.OsCfgPath.CfgInstallConfigs;
    string l_szConfigPath = Oslib.CfgGetPath(ref l_oscfgpath);
    {
      // The placeholder is replaced in the full path for each model; for example
      // "/x/XMODELDIRX/configs" with model dir "m1" becomes "/x/m1/configs".
      l_szConfigPath = OslibFile.PathAppend(l_szConfigPath, "configs");
      // one directory per modeldir
      lock (s_objLockModeldirUpdate)
      {
        foreach (CfgmgrCoreModel l_cfgmgrcoremodel in s_lcfgmgrcoremodel)
        {
          string l_szModelConfigPath = l_szConfigPath.Replace(
              "XMODELDIRX", l_cfgmgrcoremodel.ModelDir);
          // A model without an install directory, or with an empty one, is skipped without
          // counting as an error.
          if (!OslibDirectory.Exists(ref l_szModelConfigPath))
          {
            Oslib.LogDebug(
                "no config files to install for: " + l_cfgmgrcoremodel.ModelDir);
            continue;
          }
          List<string>? l_lszFiles = null;
          List<string>? l_lszConfigFile = OslibFile.GetFiles(
              OslibFile.PathAppend(
              l_szModelConfigPath, "*"), ref l_lszFiles, true);
          if (l_lszConfigFile.Count <= 0)
          {
            Oslib.LogDebug(
                "no config files to install for: " + l_cfgmgrcoremodel.ModelDir);
            continue;
          }

          // configs already installed
          List<CfgmgrDataConfig> l_lcfgmgrdataconfig = ScannerConfigs(l_cfgmgrcoremodel.ModelDir);

          // drvlets already installed
          List<CfgmgrDataDrvlet> l_lcfgmgrdatadrvlet = [];
          // The drvlets are filtered for this model into a local list, so the loaded model's
          // drvlet cache is left alone.
          DrvletsFill(l_cfgmgrcoremodel.ModelDir, l_lcfgmgrdatadrvlet);

          // each config file is only expected to have one config
          foreach (string l_szConfigFile in l_lszConfigFile)
          {
            string l_szXml = OslibFile.Read(l_szConfigFile);
            // An unreadable file marks the run as failed, but the remaining files are still
            // processed.
            if (l_szXml == null)
            {
              l_blError = true;
              continue;
            }

            {
              string l_szTag = "config";
              string l_szTagName = "";
              string l_szConfig;
              {
                bool l_blIsTagRequired = true;
                string l_szTagAttributeError = "";
                l_szConfig = Oslib.XmlGetContent(ref l_szXml, ref l_szTag, ref l_szTagName, ref l_blIsTagRequired, ref l_szTagAttributeError);
              }
              // A file without a config element is logged and counted as an error.
              if (string.IsNullOrEmpty(l_szConfig))
              {
                Oslib.LogInfo(
                    "missing config tag: " + OslibFile.PathSplit(l_szConfigFile, true));
                l_blError = true;
                continue;
              }

              CfgmgrDataConfig l_cfgmgrdataconfig = new(l_szConfig, false);
              {
                bool l_blDuplicate2 = false;
                foreach (CfgmgrDataConfig l_cfgmgrdataconfig3 in l_lcfgmgrdataconfig)
                {
                  // A key that is already installed is skipped quietly and is not an error.
                  if (l_cfgmgrdataconfig3.Key == l_cfgmgrdataconfig.Key)
                  {
                    Oslib.LogDebug(
                        "skipping config - already exists: '" + l_cfgmgrdataconfig.Name + "' " + l_cfgmgrdataconfig.Key);
                    l_blDuplicate2 = true;
                    break;
                  }
                }
                if (l_blDuplicate2)
                {
                  continue;
                }
              }
              // Missing drvlets or programs are logged but do not set the error flag, so such a
              // file is simply left uninstalled.
              if (!l_cfgmgrdataconfig.AppIpAvailable(l_lcfgmgrdatadrvlet, s_lcfgmgrdataprogram))
              {
                Oslib.LogInfo(
                    "not all needed drvlets and/or programs are installed: " + OslibFile.PathSplit(l_szConfigFile, true));
                continue;
              }
              Oslib.LogInfo(
                  "***installing config: '" + l_cfgmgrdataconfig.Name + "' " + l_cfgmgrdataconfig.Key);
              if ((s_cfgmgrdata == null) || (l_cfgmgrdataconfig.Add(s_cfgmgrdata, l_cfgmgrcoremodel.ModelDir, l_cfgmgrcoremodel.ModelNumber, true) != Core.Status.Success))
              {
                l_blError = true;
              }
            }
          }

        }
      }
    }

    return l_blError;
  }

  /// <summary>
  /// Returns the status from Add. The config cache is refreshed even after a failed add, and the
  /// refresh does nothing unless a_szModelDir is the loaded model.
  /// </summary>
  public static Core.Status ScannerConfigAdd(string a_szModelDir, CfgmgrDataConfig a_cfgmgrdataconfig)
  {
    Core.Status l_status = Core.Status.Success;

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return Core.Status.Failure;
    }

    CfgmgrCoreModel? l_cfgmgrcoremodel = ModelGet(a_szModelDir);
    if (l_cfgmgrcoremodel == null)
    {
      Oslib.LogError(
          "model info was not found");
      return Core.Status.Failure;
    }

    Core.Status l_statusAdd = a_cfgmgrdataconfig.Add(
        s_cfgmgrdata,
        a_szModelDir, l_cfgmgrcoremodel.ModelNumber, false);
    if (l_statusAdd != Core.Status.Success)
    {
      l_status = l_statusAdd;
    }

    RefreshConfigs(a_szModelDir);

    return l_status;
  }

  /// <summary>
  /// Returns false if the store delete fails or Init was not called; the cache refresh follows the
  /// same loaded-model rule as ScannerConfigAdd.
  /// </summary>
  public static bool ScannerConfigDelete(string a_szModelDir, CfgmgrDataConfig a_cfgmgrdataconfig)
  {
    bool l_blSuccess = true;

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return false;
    }

    if (a_cfgmgrdataconfig.Delete(s_cfgmgrdata, a_szModelDir) != Core.Status.Success)
    {
      l_blSuccess = false;
    }

    RefreshConfigs(a_szModelDir);

    return l_blSuccess;
  }

  /// <summary>
  /// Needs the model's model number, so a model dir missing from the model list fails before
  /// anything is written.
  /// </summary>
  public static bool ScannerConfigUpdate(string a_szModelDir, CfgmgrDataConfig a_cfgmgrdataconfig)
  {
    bool l_blSuccess = true;

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return false;
    }

    CfgmgrCoreModel? l_cfgmgrcoremodel = ModelGet(a_szModelDir);
    if (l_cfgmgrcoremodel == null)
    {
      Oslib.LogError(
          "model info was not found");
      return false;
    }

    if (a_cfgmgrdataconfig.Update(s_cfgmgrdata, a_szModelDir, l_cfgmgrcoremodel.ModelNumber) != Core.Status.Success)
    {
      l_blSuccess = false;
    }

    RefreshConfigs(a_szModelDir);

    return l_blSuccess;
  }

  /// <summary>
  /// The positions are sent as decimal strings, for example 2 and 0 become "2" and "0"; a failed
  /// move still refreshes the cache.
  /// </summary>
  public static bool ScannerConfigMove(string a_szModelDir, int a_iFrom, int a_iTo)
  {
    bool l_blSuccess = true;

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return false;
    }

    {
      CfgmgrData l_cfgmgrdata = s_cfgmgrdata;
      string l_szMoveFrom = a_iFrom.ToString();
      string l_szMoveTo = a_iTo.ToString();
      string l_szFunction = "";
      string l_szError = l_cfgmgrdata.MoveScannerConfig(ref a_szModelDir, ref l_szMoveFrom, ref l_szMoveTo, ref l_szFunction);

      if (!Oslib.XmlIsStatusSuccess(ref l_szError))
      {
        Oslib.LogError(
            "unable to list of scanners");
        l_blSuccess = false;
      }
    }

    RefreshConfigs(a_szModelDir);

    return l_blSuccess;
  }
  /// <summary>
  /// A null model dir returns the drvlets of whatever model is loaded. A non-null one must equal
  /// the loaded model, otherwise an empty list is returned. The result is the shared cache list.
  /// </summary>
  public static List<CfgmgrDataDrvlet> ScannerDrvlets(string? a_szModelDir)
  {
    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return [];
    }

    if (a_szModelDir != null)
    {
      if (!string.Equals(a_szModelDir, s_szModelDir))
      {
        Oslib.LogError("ScannerFill() not called for: " + a_szModelDir);
        return [];
      }
    }

    Oslib.LogDebug("got drvlets for: " + s_szModelDir);
    return s_lcfgmgrdatadrvletModel;
  }

  /// <summary>
  /// Builds the file name from the directory, the model dir, "-", a local 14-digit yyyyMMddHHmmss
  /// timestamp and ".demcfg", then returns that path, or "" on any failure.
  /// </summary>
  public static string ConfigExport(string a_szModelDir, string a_szDirectory)
  {
    Oslib.LogDebug(
        "export configs for " + a_szModelDir + " to: " + a_szDirectory);

    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return "";
    }

    string l_szFile = a_szDirectory;
    l_szFile = OslibFile.PathAppend(l_szFile, a_szModelDir);
    l_szFile =
      l_szFile + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".demcfg";

    string l_szError = s_cfgmgrdata.ExportScanner(ref a_szModelDir, ref l_szFile);
    if (!Oslib.XmlIsStatusSuccess(ref l_szError))
    {
      Oslib.LogError(
          "export - ExportScanner failed: " + l_szError);
      return "";
    }

    Oslib.LogDebug(
        "export configs saved to: " + l_szFile);

    return l_szFile;
  }

  /// <summary>
  /// Result of ConfigLaunch: NoModelNumber when no model number was found, Fail when the connection
  /// or scanner load fails, and Launch when running the config fails.
  /// </summary>
  public enum CoreError
  {
    Success,
    Fail,
    NoModelNumber,
    Launch,
  }

  /// <summary>
  /// Maps a button number to a config key, for example button 3 becomes "button-3".
  /// </summary>
  public static CoreError ConfigLaunch(string a_szModelDir, int a_iButton)
  {
    Oslib.LogDebug(
        "launch button " + a_iButton + ": " + a_szModelDir);
    return ConfigLaunch(a_szModelDir, "button-" + a_iButton);
  }

  /// <summary>
  /// Works without Init: it reads model info fresh from GetModelDirs and uses its own CfgmgrData,
  /// which it closes on every exit after a successful Open. It returns NoModelNumber before opening
  /// any connection when the model is unknown or has an empty model number.
  /// </summary>
  public static CoreError ConfigLaunch(string a_szModelDir, string a_szKey)
  {
    bool blSimulation = false;

    string l_szModelNumber = "";
    Oslib.LogDebug(
        "launch config " + a_szKey + ": " + a_szModelDir);
    foreach (string l_szModelDir in Oslib.GetModelDirs(ref a_szModelDir))
    {
      CfgmgrCoreModel l_cfgmgrcoremodel = new(l_szModelDir);
      if (string.Equals(a_szModelDir, l_cfgmgrcoremodel.ModelDir))
      {
        l_szModelNumber = l_cfgmgrcoremodel.ModelNumber;
        blSimulation = l_cfgmgrcoremodel.Simulation;
        break;
      }
    }

    if (string.IsNullOrEmpty(l_szModelNumber))
    {
      Oslib.LogError(
          "unable to get connected scanner model number");
      return CoreError.NoModelNumber;
    }

    CfgmgrData l_cfgmgrdata = new();
    CfgmgrData l_cfgmgrdata2 = l_cfgmgrdata;
    string l_szFunction = "";
    string l_szStatus = l_cfgmgrdata2.Open(ref l_szFunction);
    if (!Oslib.XmlIsStatusSuccess(ref l_szStatus))
    {
      Oslib.LogError(
          "unable to open connection to cfgmgrdata");
      return CfgmgrCore.CoreError.Fail;
    }

    l_szStatus = l_cfgmgrdata.LoadScanner(ref a_szModelDir);
    if (!Oslib.XmlIsStatusSuccess(ref l_szStatus))
    {
      Oslib.LogError(
          "unable to get list of configs: " + a_szModelDir);
      l_cfgmgrdata.Close();
      return (CfgmgrCore.CoreError.Fail);
    }

    CfgmgrData l_cfgmgrdata3 = l_cfgmgrdata;
    {
      Oslib.CfgDrvlet l_cfgdrvletClearDisabled = Oslib.CfgDrvlet.AfmClearDisabled;
      // Each flag is true only when the drvlet setting equals exactly "true", since the comparison
      // is case-sensitive.
      bool l_blAdfClearDisabled = Oslib.CfgGetDrvlet(ref l_cfgdrvletClearDisabled) == "true";
      Oslib.CfgDrvlet l_cfgdrvletClearError = Oslib.CfgDrvlet.AfmClearError;
      bool l_blAdfClearError = Oslib.CfgGetDrvlet(ref l_cfgdrvletClearError) == "true";
      l_szStatus = l_cfgmgrdata3.RunScannerConfig(
          ref a_szModelDir, ref l_szModelNumber, ref a_szKey,
          ref blSimulation, ref l_blAdfClearDisabled, ref l_blAdfClearError);
    }
    if (!Oslib.XmlIsStatusSuccess(ref l_szStatus))
    {
      Oslib.LogError(
          "unable launch config: " + a_szModelDir);
      l_cfgmgrdata.Close();
      return CfgmgrCore.CoreError.Launch;
    }
    l_cfgmgrdata.Close();

    Oslib.LogDebug(
        "config launched");

    return CfgmgrCore.CoreError.Success;
  }

  /// <summary>
  /// Imports with the force flag set. Both "scannernotfound" and "unsupportedmodeldir" map to
  /// ErrorImportNotExist, and any other failure code maps to ErrorCore.
  /// </summary>
  public static ExitCode Import(string a_szFile)
  {
    Oslib.LogDebug(
        "import: " + a_szFile);

    if (s_cfgmgrdata== null)
    {
      Oslib.LogError(
          "Init() not called");
      return ExitCode.ErrorCore;
    }

    CfgmgrData l_cfgmgrdata = s_cfgmgrdata;
    bool blForce = true;
    string l_szModelDir = "";
    bool l_blExists = false;
    string l_szError = l_cfgmgrdata.ImportScanner(
        ref blForce, ref a_szFile, ref l_szModelDir, ref l_blExists);

    if (!Oslib.XmlIsStatusSuccess(ref l_szError))
    {
      Oslib.LogError(
          "import - ImportScanner failed: " + l_szError);
      string l_szCode = Oslib.XmlGetStatusInfo(ref l_szError);
      switch (l_szCode)
      {
        case "scannernotfound":
          return ExitCode.ErrorImportNotExist;
        case "unsupportedmodeldir":
          return ExitCode.ErrorImportNotExist;
        default:
          return ExitCode.ErrorCore;
      }
    }

    Oslib.LogDebug(
        "import completed");
    return ExitCode.Success;
  }

  /// <summary>
  /// Uses the cached drvlets when the model is loaded, and otherwise filters a temporary list on
  /// each call. It returns the first drvlet whose key matches, or null. After Close the cached
  /// drvlet XML is empty, so nothing is found.
  /// </summary>
  public static CfgmgrDataDrvlet? ScannerDrvletGet(string a_szModelDir, string a_szKey)
  {
    List<CfgmgrDataDrvlet> l_lcfgmgrdatadrvlet;
    if (string.Equals(a_szModelDir, s_szModelDir))
    {
      Oslib.LogDebug(
          "use already loaded drvlets");
      l_lcfgmgrdatadrvlet = s_lcfgmgrdatadrvletModel;
    }
    else
    {
      Oslib.LogDebug(
          "need to load drvlets for: " + a_szModelDir);
      l_lcfgmgrdatadrvlet = [];
      DrvletsFill(a_szModelDir, l_lcfgmgrdatadrvlet);
    }

    foreach (CfgmgrDataDrvlet l_cfgmgrdatadrvlet in l_lcfgmgrdatadrvlet)
    {
      if (l_cfgmgrdatadrvlet.Key == a_szKey)
      {
        return l_cfgmgrdatadrvlet;
      }
    }

    Oslib.LogError(
        "unable to find drvlet for: " + a_szKey);
    return null;
  }

  /// <summary>
  /// The cached identities are reused until a_blForce is set or the cache is empty; an empty result
  /// from the store therefore causes a new query on each call.
  /// </summary>
  public static List<CfgmgrCoreIdentity> ScannerIdentities(bool a_blForce)
  {
    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("CfgmgrData has not been opened yet");
      return [];
    }

    if (a_blForce || s_lcfgmgrcoreidentity.Count == 0)
    {
      s_lcfgmgrcoreidentity.Clear();

      CfgmgrData l_cfgmgrdata = s_cfgmgrdata;
      string l_szFunction = "";
      foreach (string l_szXmlIdentity in l_cfgmgrdata.GetScannerIdentities(ref l_szFunction))
      {
        CfgmgrCoreIdentity l_cfgmgrcoreidentity = new(l_szXmlIdentity);
        s_lcfgmgrcoreidentity.Add(l_cfgmgrcoreidentity);
      }
    }

    return s_lcfgmgrcoreidentity;
  }

  /// <summary>
  /// Reads the cached identities, and a model dir that is not found is reported as read-only by
  /// returning true.
  /// </summary>
  public static bool ScannerIdentityIsReadOnly(string a_szModeldir)
  {
    foreach (CfgmgrCoreIdentity l_cfgmgrcoreidentity in ScannerIdentities(false))
    {
      if (l_cfgmgrcoreidentity.ModelDir == a_szModeldir)
      {
        return (l_cfgmgrcoreidentity.ReadOnly);
      }
    }

    Oslib.LogError(
        "scanner not found: " + a_szModeldir);
    return true;
  }

  /// <summary>
  /// Only writes the store; the cached identity keeps its old ReadOnly value until
  /// ScannerIdentities(true) or ScannerClose.
  /// </summary>
  public static bool ScannerIdentitySetReadOnly(string a_szModeldir, bool a_blReadOnly)
  {
    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("CfgmgrData has not been opened yet");
      return false;
    }

    CfgmgrData l_cfgmgrdata = s_cfgmgrdata;
    string l_szStatus = l_cfgmgrdata.SetScannerReadonly(
        ref a_szModeldir, ref a_blReadOnly);
    if (!Oslib.XmlIsStatusSuccess(ref l_szStatus))
    {
      Oslib.LogError(
          "unable to update read-only: " + a_szModeldir + " " + a_blReadOnly);
      return false;
    }

    Oslib.LogDebug(
        "changed read-only: " + a_szModeldir + " " + a_blReadOnly);
    return true;
  }

  public static CfgmgrDataProgram? ProgramFind(string a_szKey)
  {
    lock (s_objLockProgramUpdate)
    {
      foreach (CfgmgrDataProgram l_cfgmgrdataprogram in s_lcfgmgrdataprogram)
      {
        if (l_cfgmgrdataprogram.Key == a_szKey)
        {
          return l_cfgmgrdataprogram;
        }
      }

      Oslib.LogError(
          "unable to find program for: " + a_szKey);
      return null;
    }
  }

  /// <summary>
  /// a_szKey is set before any early return so the out parameter is always assigned. The program
  /// list is rebuilt whether or not Register succeeded.
  /// </summary>
  public static bool ProgramRegister(string a_szProgram, out string a_szKey)
  {
    lock (s_objLockProgramUpdate)
    {
      a_szKey = "";

      if (s_cfgmgrdata == null)
      {
        Oslib.LogError("CfgmgrData has not been opened yet");
        return false;
      }

      if (!OslibFile.Exists(a_szProgram))
      {
        Oslib.LogError(
            "program does not exist: " + a_szProgram);
        return false;
      }

      bool l_blSuccess = (CfgmgrDataProgram.Register(s_cfgmgrdata,
        a_szProgram, out a_szKey) == Core.Status.Success);

      s_lcfgmgrdataprogram.Clear();

      {
        bool l_blProgram = false;
        foreach (string l_szProgram in Oslib.GetPrograms(ref l_blProgram))
        {
          s_lcfgmgrdataprogram.Add(new CfgmgrDataProgram(l_szProgram));
        }
      }
      return l_blSuccess;
    }
  }

  public static Core.Status ProgramUnregister(string a_szKey)
  {
    lock (s_objLockProgramUpdate)
    {
      if (s_cfgmgrdata == null)
      {
        Oslib.LogError("CfgmgrData has not been opened yet");
        return Core.Status.Failure;
      }

      // The program list is rebuilt for every status except Failure, so other non-success statuses
      // also trigger the rebuild.
      Core.Status l_status = CfgmgrDataProgram.Unregister(
        s_cfgmgrdata, a_szKey);
      {
        if (l_status != Core.Status.Failure)
        {
          s_lcfgmgrdataprogram.Clear();
          bool l_blProgram = false;
          foreach (string l_szProgram in Oslib.GetPrograms(ref l_blProgram))
          {
            s_lcfgmgrdataprogram.Add(new CfgmgrDataProgram(l_szProgram));
          }
        }
      }
      return l_status;
    }
  }

  /// <summary>
  /// The model list and the program list are guarded by separate locks, so program registration
  /// does not wait for a model-dir rebuild.
  /// </summary>
  static readonly object s_objLockModeldirUpdate = new();
  static readonly object s_objLockProgramUpdate = new();

  static ScannerChangeDelegate? s_scannerchangedelegate = null;

  static readonly List<CfgmgrCoreModel> s_lcfgmgrcoremodel = [];

  static readonly List<CfgmgrDataProgram> s_lcfgmgrdataprogram = [];

  /// <summary>
  /// Raw drvlet XML, one string per drvlet, filtered per model by DrvletsFill.
  /// </summary>
  static List<string> s_lszDrvlets = [];

  /// <summary>
  /// Each read returns a new list, so changing it leaves the cache alone, but its elements are the
  /// shared model objects.
  /// </summary>
  public static List<CfgmgrCoreModel> Models
  {
    get
    {
      return [.. s_lcfgmgrcoremodel];
    }
  } // Models

  /// <summary>
  /// Unlike Models, this returns the live list that registration clears and refills.
  /// </summary>
  public static List<CfgmgrDataProgram> Programs
  {
    get
    {
      return s_lcfgmgrdataprogram;
    }
  } // Programs

  /// <summary>
  /// Ignores the passed list and queries GetModelDirs again. The delegate runs while the model lock
  /// is held; C# locks are reentrant, so the delegate can call ModelGet on the same thread, but
  /// other threads block until it returns.
  /// </summary>
  private static void ModeldirsUpdated(List<string> a_lszModeldirs)
  {
    lock (s_objLockModeldirUpdate)
    {
      s_lcfgmgrcoremodel.Clear();

      string l_szDir = "";

      foreach (string l_szModelDir in Oslib.GetModelDirs(ref l_szDir))
      {
        s_lcfgmgrcoremodel.Add(new CfgmgrCoreModel(l_szModelDir));
      }

      s_scannerchangedelegate?.Invoke();
    }
  }

  /// <summary>
  /// Clears the target list and then adds each cached drvlet whose scanners list has an id equal to
  /// the model dir or the value "anyadf". If two matching drvlets share a key, the target is
  /// cleared and left empty instead of keeping one of them.
  /// </summary>
  private static void DrvletsFill(string a_szModelDir, List<CfgmgrDataDrvlet> a_lcfgmgrdatadrvlet)
  {
    Oslib.LogDebug(
        "core - load drvlets: " + a_szModelDir);
    a_lcfgmgrdatadrvlet.Clear();

    {
      foreach (string l_szDrvlet in s_lszDrvlets)
      {
        string l_szXmlDrvlet = l_szDrvlet;
        bool l_blMatch = false;
        string l_szTag = "scanners";
        string l_szAttribute = "scanner";
        foreach (string l_szModeldir in Oslib.XmlGetListItems(ref l_szXmlDrvlet, ref l_szTag, ref l_szAttribute))
        {
          string l_szXmlModeldir = l_szModeldir;
          {
            l_szTag = "id";
            l_szAttribute = "";
            string l_szAttributeValue = "";
            bool l_blIsTagRequired = true;
            string l_szModeldirScanner = Oslib.XmlGetContent(ref l_szXmlModeldir, ref l_szTag, ref l_szAttribute, ref l_blIsTagRequired, ref l_szAttributeValue);
            if (l_szModeldirScanner == "anyadf")
            {
              Oslib.LogDebug(
                  "supports all ADFs: " + a_szModelDir);
              l_blMatch = true;
              break;
            }
            if (l_szModeldirScanner == a_szModelDir)
            {
              Oslib.LogDebug(
                  "modeldir is supported: " + a_szModelDir);
              l_blMatch = true;
              break;
            }
          }
        }

        if (!l_blMatch)
        {
          {
            // The tag variable is reused so the log names the key of the drvlet that does not
            // support this model.
            l_szTag = "key";
            string l_szAttribute2 = "";
            string l_szAttributeValue = "";
            bool l_blIsTagRequired = true;
            Oslib.LogDebug(
                "modeldir " + a_szModelDir + " is not supported for: " + Oslib.XmlGetContent(ref l_szXmlDrvlet, ref l_szTag, ref l_szAttribute2, ref l_blIsTagRequired, ref l_szAttributeValue));
          }
          continue;
        }

        CfgmgrDataDrvlet l_cfgmgrdatadrvlet = new(l_szXmlDrvlet, false);

        foreach (CfgmgrDataDrvlet l_cfgmgrdatadrvlet2 in a_lcfgmgrdatadrvlet)
        {
          if (l_cfgmgrdatadrvlet.Key == l_cfgmgrdatadrvlet2.Key)
          {
            Oslib.LogDebug(
                "drvlet key already exists: " + l_cfgmgrdatadrvlet2.Key);
            // This clears every drvlet already collected, so a duplicate key leaves the model with
            // no drvlets at all.
            a_lcfgmgrdatadrvlet.Clear();
            return;
          }
        }

        a_lcfgmgrdatadrvlet.Add(l_cfgmgrdatadrvlet);
      }
    }

    Oslib.LogDebug("core - drvlets loaded");
  }

  /// <summary>
  /// Does nothing unless a_szModelDir is the loaded model. It refills the config cache in place, so
  /// lists already returned by ScannerConfigs see the new contents.
  /// </summary>
  private static void RefreshConfigs(string a_szModelDir)
  {
    if (s_cfgmgrdata == null)
    {
      Oslib.LogError("Init() not called");
      return;
    }

    if (!string.Equals(a_szModelDir, s_szModelDir))
    {
      Oslib.LogDebug(
          "'" + a_szModelDir + "' is not for loaded model: " + s_szModelDir);
      return;
    }

    s_lcfgmgrdataconfigModel.Clear();

    {
      CfgmgrData l_cfgmgrdata = s_cfgmgrdata;
      string? l_szFunction = null;
      foreach (string l_szConfig in l_cfgmgrdata.GetScannerConfigs(
        ref a_szModelDir, ref l_szFunction))
      {
        s_lcfgmgrdataconfigModel.Add(new CfgmgrDataConfig(l_szConfig, false));
      }
    }
  }

  /// <summary>
  /// Null until Init opens the connection and again after Close; most public methods check it
  /// first.
  /// </summary>
  static CfgmgrData? s_cfgmgrdata = null;

  /// <summary>
  /// The loaded model dir, set by ScannerFill and cleared by ScannerClose. ScannerConfigs,
  /// ScannerDrvlets, ScannerDrvletGet and RefreshConfigs compare against it to decide whether the
  /// caches apply.
  /// </summary>
  static string s_szModelDir = "";

  /// <summary>
  /// Drvlets for the loaded model, filled by ScannerFill and read by ScannerDrvlets and
  /// ScannerDrvletGet.
  /// </summary>
  static readonly List<CfgmgrDataDrvlet> s_lcfgmgrdatadrvletModel = [];

  // config items for scanner

  static readonly List<CfgmgrDataConfig> s_lcfgmgrdataconfigModel = [];

  // scanner identities

  static readonly List<CfgmgrCoreIdentity> s_lcfgmgrcoreidentity = [];

  /// <summary>
  /// Called with no arguments after ModeldirsUpdated has rebuilt the model list, so the handler
  /// must read Models or call ModelGet to see the change.
  /// </summary>
  public delegate void ScannerChangeDelegate();
}

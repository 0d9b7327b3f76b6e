/*
 * Holds one configured action: a CfgmgrDataConfig plus the drvlet or program objects looked up for
 * its app part and the drvlet looked up for its ip part. The public constructor finds those
 * objects from the config's type and key fields through CfgmgrCore. A failed lookup is logged
 * rather than thrown, so it shows up later as Valid being false. The Required, Key and Valid
 * properties each switch on the config's type fields to decide which selection matters. The
 * show-in-menu flag is kept both in m_blShowInMenu and in Config.CfgSettings: it is read from that
 * XML at construction and written back on every set.
 */
using drvletcore;

namespace ixtadex
{
    public class ActionInfo
    {
        /// <summary>
        /// Resolves the app selection and the ip selection separately from the config's type and
        /// key fields, and a failed lookup is only logged, leaving the matching property null. The
        /// config passed in is stored as is, not copied. An unsupported type is written back into
        /// it as Undefined, so the caller's object changes too.
        /// </summary>
        public ActionInfo(string a_szModelDir, CfgmgrDataConfig a_cfgmgrdataconfig)
        {
            CfgmgrDataDrvlet cfgmgrdatadrvletApp = null;
            CfgmgrDataProgram cfgmgrdataprogramApp = null;
            CfgmgrDataDrvlet cfgmgrdatadrvletIp = null;
            switch (a_cfgmgrdataconfig.AppConfigType)
            {
                // Any app type not listed below, None included, is logged and reset to Undefined,
                // which later makes AppValid false.
                default:
                    Oslib.LogError("unsupported app type: " + a_cfgmgrdataconfig.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 41);
                    a_cfgmgrdataconfig.AppConfigType = CfgmgrDataConfig.ConfigType.Undefined;
                    break;
                case CfgmgrDataConfig.ConfigType.Drvlet:
                    // Drvlets are looked up within the model directory, while programs below are
                    // found by key alone.
                    cfgmgrdatadrvletApp = CfgmgrCore.ScannerDrvletGet(a_szModelDir, a_cfgmgrdataconfig.AppKey);
                    if (cfgmgrdatadrvletApp == null)
                        Oslib.LogError("drvlet not found: " + a_cfgmgrdataconfig.AppKey, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 50);
                    break;
                case CfgmgrDataConfig.ConfigType.Program:
                    cfgmgrdataprogramApp = CfgmgrCore.ProgramFind(a_cfgmgrdataconfig.AppKey);
                    if (cfgmgrdataprogramApp == null)
                        Oslib.LogError("program not found: " + a_cfgmgrdataconfig.AppKey, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 59);
                    break;
                // Default resolves exactly like Program: both fill only the program selection.
                case CfgmgrDataConfig.ConfigType.Default:
                    cfgmgrdataprogramApp = CfgmgrCore.ProgramFind(a_cfgmgrdataconfig.AppKey);
                    if (cfgmgrdataprogramApp == null)
                        Oslib.LogError("program not found: " + a_cfgmgrdataconfig.AppKey, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 68);
                    break;
            }
            switch (a_cfgmgrdataconfig.IpConfigType)
            {
                // None leaves the ip drvlet null, and IpValid still accepts that.
                case CfgmgrDataConfig.ConfigType.None:
                    break;
                case CfgmgrDataConfig.ConfigType.Drvlet:
                    cfgmgrdatadrvletIp = CfgmgrCore.ScannerDrvletGet(a_szModelDir, a_cfgmgrdataconfig.IpKey);
                    if (cfgmgrdatadrvletIp == null)
                        Oslib.LogError("drvlet not found: " + a_cfgmgrdataconfig.IpKey, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 87);
                    break;
                // Program, Default and Undefined ip types all land here and become Undefined, so
                // IpValid returns false for this action.
                default:
                    Oslib.LogError("unsupported ip type: " + a_cfgmgrdataconfig.IpConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 78);
                    a_cfgmgrdataconfig.IpConfigType = CfgmgrDataConfig.ConfigType.Undefined;
                    break;
            }
            Config = a_cfgmgrdataconfig;
            AppSelectedDrvlet = cfgmgrdatadrvletApp;
            AppSelectedProgram = cfgmgrdataprogramApp;
            IpSelectedDrvlet = cfgmgrdatadrvletIp;
            // The show-in-menu flag is read only after Config is assigned, because it is parsed
            // from Config.CfgSettings.
            GetCfgSettings();
        }

        /// <summary>
        /// Builds an empty action with both types Undefined and no selections, so AppValid, and
        /// with it Valid, is false until a real config is set.
        /// </summary>
        public ActionInfo()
        {
            Config = new CfgmgrDataConfig("", "", "", "", 0, "", CfgmgrDataConfig.ConfigType.Undefined, "", "", "", CfgmgrDataConfig.ConfigType.Undefined, "", "");
            GetCfgSettings();
        }

        /// <summary>
        /// Used by Clone: it takes objects that are already resolved and skips the CfgmgrCore
        /// lookups that the public constructor does.
        /// </summary>
        private ActionInfo(CfgmgrDataConfig a_cfgmgrdataconfig, CfgmgrDataDrvlet a_cfgmgrdatadrvletApp, CfgmgrDataProgram a_cfgmgrdataprogramApp, CfgmgrDataDrvlet a_cfgmgrdatadrvletIp)
        {
            Config = a_cfgmgrdataconfig;
            AppSelectedDrvlet = a_cfgmgrdatadrvletApp;
            AppSelectedProgram = a_cfgmgrdataprogramApp;
            IpSelectedDrvlet = a_cfgmgrdatadrvletIp;
            GetCfgSettings();
        }

        /// <summary>
        /// Copies the config and each non-null selection through their own Clone methods, so the
        /// copy holds its own Config object. ShowInMenu is not copied directly; the private
        /// constructor reads it again from the cloned CfgSettings.
        /// </summary>
        public static ActionInfo Clone(ActionInfo a_actioninfo)
        {
            CfgmgrDataConfig a_cfgmgrdataconfig = CfgmgrDataConfig.Clone(a_actioninfo.Config);
            var a_cfgmgrdatadrvletApp = (a_actioninfo.AppSelectedDrvlet == null ? null : CfgmgrDataDrvlet.Clone(a_actioninfo.AppSelectedDrvlet));
            var a_cfgmgrdataprogramApp = (a_actioninfo.AppSelectedProgram == null ? null : CfgmgrDataProgram.Clone(a_actioninfo.AppSelectedProgram));
            var a_cfgmgrdatadrvletIp = (a_actioninfo.IpSelectedDrvlet == null ? null : CfgmgrDataDrvlet.Clone(a_actioninfo.IpSelectedDrvlet));
            return new ActionInfo(a_cfgmgrdataconfig, a_cfgmgrdatadrvletApp, a_cfgmgrdataprogramApp, a_cfgmgrdatadrvletIp);
        }

        /// <summary>
        /// Compares the config, then each of the three selections, where a null on this side must
        /// be matched by a null on the other, then the show-in-menu flag. The first difference
        /// returns false.
        /// </summary>
        public bool Equals(ActionInfo a_actioninfo)
        {
            if (a_actioninfo == null)
                return false;
            if (!Config.Equals(a_actioninfo.Config))
                return false;
            if (AppSelectedDrvlet == null && a_actioninfo.AppSelectedDrvlet != null)
                return false;
            if (AppSelectedDrvlet != null && !AppSelectedDrvlet.Equals(a_actioninfo.AppSelectedDrvlet))
                return false;
            if (AppSelectedProgram == null && a_actioninfo.AppSelectedProgram != null)
                return false;
            if (AppSelectedProgram != null && !AppSelectedProgram.Equals(a_actioninfo.AppSelectedProgram))
                return false;
            if (IpSelectedDrvlet == null && a_actioninfo.IpSelectedDrvlet != null)
                return false;
            if (IpSelectedDrvlet != null && !IpSelectedDrvlet.Equals(a_actioninfo.IpSelectedDrvlet))
                return false;
            return ShowInMenu == a_actioninfo.ShowInMenu;
        }

        /// <summary>
        /// Builds a summary of the form "app part, ip part". The app part is the drvlet name or the
        /// program description, and the ip part is the ip drvlet name. A part falls back to "---"
        /// or to the none-choice text when its type needs no selection or the selection is null.
        /// </summary>
        public string Details
        {
            get
            {
                string str1 = "---";
                // When the app type needs a drvlet, a set program selection is ignored, and the
                // reverse holds as well.
                if (AppDrvletRequired)
                {
                    if (AppSelectedDrvlet != null)
                        str1 = AppSelectedDrvlet.Name;
                }
                else if (AppProgramRequired && AppSelectedProgram != null)
                    str1 = AppSelectedProgram.Description;
                string str2 = Resources.Strings.DrvletChoiceNone;
                if (IpDrvletRequired && IpSelectedDrvlet != null)
                    str2 = IpSelectedDrvlet.Name;
                return string.Format("{0}, {1}", str1, str2);
            }
        }

        /// <summary>
        /// All three checks must pass; the app and ip checks look only at the type and at whether
        /// the needed selection is non-null.
        /// </summary>
        public bool Valid => Config.Valid && AppValid && IpValid;

        public CfgmgrDataConfig Config { get; set; }

        public CfgmgrDataDrvlet AppSelectedDrvlet { get; set; }

        /// <summary>
        /// True only for the Drvlet app type; AppProgramRequired is its counterpart, and Undefined
        /// and None make both false.
        /// </summary>
        public bool AppDrvletRequired
        {
            get
            {
                switch (Config.AppConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                    case CfgmgrDataConfig.ConfigType.None:
                    case CfgmgrDataConfig.ConfigType.Program:
                    case CfgmgrDataConfig.ConfigType.Default:
                        return false;
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                        return true;
                    default:
                        Oslib.LogError("unsupported app config type: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 263);
                        return false;
                }
            }
        }

        public CfgmgrDataProgram AppSelectedProgram { get; set; }

        public bool AppProgramRequired
        {
            get
            {
                switch (Config.AppConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                    case CfgmgrDataConfig.ConfigType.None:
                        return false;
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                        return false;
                    case CfgmgrDataConfig.ConfigType.Program:
                    case CfgmgrDataConfig.ConfigType.Default:
                        return true;
                    default:
                        Oslib.LogError("unsupported app config type: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 295);
                        return false;
                }
            }
        }

        /// <summary>
        /// Returns the key of whichever selection the app type uses, or an empty string when the
        /// type needs no selection or that selection is null.
        /// </summary>
        public string AppSelectedKey
        {
            get
            {
                switch (Config.AppConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                    case CfgmgrDataConfig.ConfigType.None:
                        return "";
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                        return AppSelectedDrvlet != null ? AppSelectedDrvlet.Key : "";
                    case CfgmgrDataConfig.ConfigType.Program:
                    case CfgmgrDataConfig.ConfigType.Default:
                        return AppSelectedProgram != null ? AppSelectedProgram.Key : "";
                    default:
                        Oslib.LogError("unsupported app config type: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 322);
                        return "";
                }
            }
        }

        public CfgmgrDataDrvlet IpSelectedDrvlet { get; set; }

        /// <summary>
        /// True only for the Drvlet ip type.
        /// </summary>
        public bool IpDrvletRequired
        {
            get
            {
                switch (Config.IpConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                    case CfgmgrDataConfig.ConfigType.None:
                        return false;
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                        return true;
                    case CfgmgrDataConfig.ConfigType.Program:
                    case CfgmgrDataConfig.ConfigType.Default:
                        return false;
                    default:
                        Oslib.LogError("unsupported ip config type: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 354);
                        return false;
                }
            }
        }

        /// <summary>
        /// Setting the flag rewrites Config.CfgSettings at once, so the field and the stored XML
        /// change together.
        /// </summary>
        public bool ShowInMenu
        {
            get => m_blShowInMenu;
            set
            {
                m_blShowInMenu = value;
                SetCfgSettings();
            }
        }

        /// <summary>
        /// Only the Drvlet and Program app types may appear in a menu. For any other type
        /// SetCfgSettings stores false, whatever ShowInMenu holds.
        /// </summary>
        public bool ShowInMenuMenuAllowed
        {
            get
            {
                switch (Config.AppConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                    case CfgmgrDataConfig.ConfigType.None:
                    case CfgmgrDataConfig.ConfigType.Default:
                        return false;
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                    case CfgmgrDataConfig.ConfigType.Program:
                        return true;
                    default:
                        Oslib.LogError("*** app type not implmented ***: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 407);
                        return false;
                }
            }
        }

        /// <summary>
        /// Undefined and None app types are invalid. For the other types, the selection that
        /// AppDrvletRequired or AppProgramRequired asks for must be non-null; for example, a
        /// Program type with AppSelectedProgram null returns false.
        /// </summary>
        private bool AppValid
        {
            get
            {
                switch (Config.AppConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                    case CfgmgrDataConfig.ConfigType.None:
                        return false;
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                    case CfgmgrDataConfig.ConfigType.Program:
                    case CfgmgrDataConfig.ConfigType.Default:
                        if (AppDrvletRequired && AppSelectedDrvlet == null || AppProgramRequired && AppSelectedProgram == null)
                            return false;
                        return true;
                    default:
                        Oslib.LogError("unsupported app config type: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 433);
                        return false;
                }
            }
        }

        /// <summary>
        /// Unlike the app side, None is valid here because it requires no ip drvlet. Drvlet needs
        /// IpSelectedDrvlet set, and Undefined, Program and Default are invalid.
        /// </summary>
        private bool IpValid
        {
            get
            {
                switch (Config.IpConfigType)
                {
                    case CfgmgrDataConfig.ConfigType.Undefined:
                        return false;
                    case CfgmgrDataConfig.ConfigType.None:
                    case CfgmgrDataConfig.ConfigType.Drvlet:
                        if (IpDrvletRequired && IpSelectedDrvlet == null)
                            return false;
                        return true;
                    case CfgmgrDataConfig.ConfigType.Program:
                    case CfgmgrDataConfig.ConfigType.Default:
                        return false;
                    default:
                        Oslib.LogError("unsupported ip config type: " + Config.AppConfigType, "U:\\P4Build\\sw-host_w_dev\\ixtadex\\source\\ActionInfo.cs", 484);
                        return false;
                }
            }
        }

        /// <summary>
        /// Reads the showinmenu element from Config.CfgSettings with "true" passed as the default
        /// content. The flag is set false only for the exact text "false", so any other content
        /// leaves it true. It writes the field rather than the property, so reading does not call
        /// SetCfgSettings and rewrite the XML.
        /// </summary>
        private void GetCfgSettings()
        {
            var a_blShowInMenu = this;
            var strData = Config.CfgSettings;
            var strContent = "showinmenu";
            var strDefaultContent = "true";
            var blEmptyIsDefault = true;
            var nameSpace = "";
            var str1 = Oslib.XmlGetContent(ref strData, ref strContent, ref strDefaultContent, ref blEmptyIsDefault, ref nameSpace);
            a_blShowInMenu.m_blShowInMenu = str1 != "false";
        }

        /// <summary>
        /// Replaces the whole CfgSettings string with a single showinmenu element. For example, a
        /// Default app type with ShowInMenu true stores false, because ShowInMenuMenuAllowed is
        /// false for that type.
        /// </summary>
        private void SetCfgSettings()
        {
            var str = "<showinmenu>" + (ShowInMenuMenuAllowed && ShowInMenu ? "true" : "false") + "</showinmenu>";
            Config.CfgSettings = str;
        }

        /// <summary>
        /// Every constructor overwrites this from CfgSettings, so the initial value matters only
        /// until that call.
        /// </summary>
        private bool m_blShowInMenu = true;
    }
}

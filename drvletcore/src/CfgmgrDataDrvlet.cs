/*
 * Holds one drvlet's description, either parsed from its XML text or built from explicit values,
 * and offers copying and key-based equality. The XML constructor pulls the key, name, file and
 * install type, then turns each listed mode into app and driver-extension flags. Description,
 * graphic and version are not stored; their properties re-read the Xml string each time they are
 * read. The explicit constructor does not parse Xml, so those derived properties reflect whatever
 * Xml text it was given, not the other arguments.
 */
namespace drvletcore
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using System.Xml;

    ///////////////////////////////////////////////////////////////////////////////
    // The CfgmgrDataDrvlet class describes a drvlet. 
    ///////////////////////////////////////////////////////////////////////////////
    public class CfgmgrDataDrvlet
    {
        
        public CfgmgrDataDrvlet(string a_szXml, bool a_blMakeCopy = false)
        {
            // With a_blMakeCopy set, a null string is replaced by an empty one; otherwise Xml
            // keeps the argument as given, null included, and every later read uses that value.
            if (a_blMakeCopy)
            {
                Xml = (a_szXml ?? "");
            }
            else
            {
                Xml = a_szXml;
            }
            // Each of these reads falls back to KeyNone when the element is missing.
            Key = Oslib.XmlGetContent(Xml, "key", KeyNone, true, "");


            Name = CfgmgrDataLanguage.GetValue(Xml, "value", KeyNone, "");


            Exe = Oslib.XmlGetContent(Xml, "drvletfile", KeyNone, true, "");


            // True only when installtype is exactly "ixtadex". A missing element or any other
            // value gives false.
            InstallCfgmgr = Oslib.XmlGetContent(Xml, "installtype", KeyNone, true, "") == "ixtadex";
            // The flags are cleared first because the mode loop only ever sets them to true; a
            // drvlet listing no modes ends with all six false.
            App = false;
            AppUi = false;
            AppUiAdmin = false;
            Ip = false;
            IpUi = false;
            IpUiAdmin = false;

            // Mode ids other than the four handled here are ignored. If the same config mode
            // appears twice, the admin value of the last one wins.
            foreach (string szMode in Oslib.XmlGetListItems(Xml, "modes", "mode"))
            {
                switch (Oslib.XmlGetContent(szMode, "id", "", true, ""))
                {
                    case "app":
                        {
                            App = true;
                            break;
                        }
                    case "app-config":
                        {
                            AppUi = true;
                            // Admin is read only for config modes, so AppUiAdmin stays false
                            // unless an app-config mode is present.
                            AppUiAdmin = Oslib.XmlGetContentBool(szMode, "admin", false);
                            break;
                        }
                    case "driverext":
                        {
                            Ip = true;
                            break;
                        }
                    // Both config mode ids map to the same driver-extension UI flags.
                    case "driverext-config":
                    case "driverext-stack-config":
                        {
                            IpUi = true;
                            IpUiAdmin = Oslib.XmlGetContentBool(szMode, "admin", false);
                            break;
                        }
                }
            }
            CompatibleIps = new List<string>();
            if (Ip)
            {
                CompatibleIps = new List<string>();
            }
        }

        /// <summary>
        /// Values are stored exactly as passed and Xml is not parsed, so Key and the flags may
        /// differ from what Xml contains.
        /// </summary>
        public CfgmgrDataDrvlet(string a_szKey,
            string a_szXml = "",
            string a_szName = "",
            bool a_blInstallCfgmgr = true,
            bool a_blApp = false,
            bool a_blAppUi = false,
            bool a_blAppUiAdmin = false,
            bool a_blIp = false,
            bool a_blIpUi = false,
            bool a_blIpUiAdmin = false,
            string a_szExe = "",
            List<string> a_lszCompatibleIps = null)
        {
            Key = a_szKey;
            Xml = a_szXml;
            Name = a_szName;
            InstallCfgmgr = a_blInstallCfgmgr;
            App = a_blApp;
            AppUi = a_blAppUi;
            AppUiAdmin = a_blAppUiAdmin;
            Ip = a_blIp;
            IpUi = a_blIpUi;
            IpUiAdmin = a_blIpUiAdmin;
            Exe = a_szExe;
            // A null list becomes a new empty list, so CompatibleIps is never null after this
            // constructor.
            CompatibleIps = a_lszCompatibleIps ?? new List<string>();
        }

        ///////////////////////////////////////////////////////////////////////////
        // ディープコピー
        // オブジェクトを複製
        // [IN] a_cfgmgrdatadrvlet   複製元
        // [ret] 複製されたCfgmgrDataDrvlet オブジェクト
        ///////////////////////////////////////////////////////////////////////////
        public static CfgmgrDataDrvlet Clone(CfgmgrDataDrvlet a_cfgmgrdatadrvlet)
        {
            // Null strings are turned into empty ones and the compatible list is copied into a new
            // List, so the clone and the source do not share that list. A null source or a null
            // CompatibleIps makes this throw.
            return (new CfgmgrDataDrvlet((a_cfgmgrdatadrvlet.Key ?? ""), (a_cfgmgrdatadrvlet.Xml ?? ""), (a_cfgmgrdatadrvlet.Name ?? ""), a_cfgmgrdatadrvlet.InstallCfgmgr, a_cfgmgrdatadrvlet.App, a_cfgmgrdatadrvlet.AppUi, a_cfgmgrdatadrvlet.AppUiAdmin, a_cfgmgrdatadrvlet.Ip, a_cfgmgrdatadrvlet.IpUi, a_cfgmgrdatadrvlet.IpUiAdmin, (a_cfgmgrdatadrvlet.Exe ?? ""), new List<string>(a_cfgmgrdatadrvlet.CompatibleIps)));
        }

        /// <summary>
        /// キーが等しいかどうか
        /// </summary>
        /// <param name="a_cfgmgrdatadrvlet"></param>
        /// <returns></returns>
        public bool Equals(CfgmgrDataDrvlet a_cfgmgrdatadrvlet)
        {
            if (a_cfgmgrdatadrvlet == null)
            {
                return false;
            }
            // Only Key is compared, by ordinal string comparison; two objects with equal keys but
            // different flags or XML count as equal, and two null keys are equal.
            return string.Equals(Key, a_cfgmgrdatadrvlet.Key);
        }

        /// <summary>
        /// キー
        /// </summary>
        public const string KeyNone = "";

        /// <summary>
        /// キー
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// XML
        /// </summary>
        public string Xml { get; set; }

        /// <summary>
        /// 名前
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Configuration Manager 向けインストールするか
        /// </summary>
        public bool InstallCfgmgr { get; set; }

        /// <summary>
        /// アプリケーション機能かどうか
        /// </summary>
        public bool App { get; set; }

        /// <summary>
        /// アプリケーション設定機能があるかどうか
        /// </summary>
        public bool AppUi { get; set; }

        /// <summary>
        /// アプリケーション設定機能が管理者モードか
        /// </summary>
        public bool AppUiAdmin { get; set; }

        /// <summary>
        /// ドライバ拡張機能かどうか
        /// </summary>
        public bool Ip { get; set; }

        /// <summary>
        /// ドライバ拡張設定機能があるかどうか
        /// </summary>
        public bool IpUi { get; set; }

        /// <summary>
        /// ドライバ拡張設定機能が管理者モードか
        /// </summary>
        public bool IpUiAdmin { get; set; }

        /// <summary>
        /// 本体ファイル
        /// </summary>
        public string Exe { get; set; }

        /// <summary>
        /// 説明
        /// </summary>
        public string Description
        {
            get
            {
                // The language-dependent description is looked up in Xml on every read.
                return CfgmgrDataLanguage.GetValue(Xml, "description", KeyNone, "");
            }
        }

        /// <summary>
        /// 適用可能な機能(IP)のリスト
        /// </summary>
        public List<string> CompatibleIps { get; set; }

        /// <summary>
        /// 画像 (Base64)
        /// </summary>
        public string Graphic
        {
            get
            {
                return Oslib.XmlGetContent(Xml, "graphic", "", true, "");
            }
        }

        /// <summary>
        /// 画像
        /// </summary>
        public Image GraphicImage
        {
            get
            {
                // The Base64 text is decoded into a new Image on every read.
                return OslibConvert.ImageFromBase64(Graphic, null);
            }
        }

        /// <summary>
        /// 表示用のバージョン
        /// </summary>
        public string Version
        {
            get
            {
                // The first version item whose id is "drvlet" decides the result; later matches
                // are ignored, and an empty string comes back when none matches.
                foreach (string szVersion in Oslib.XmlGetListItems(Xml, "versions", "version"))
                {
                    if ((Oslib.XmlGetContent(szVersion, "id", "", true, "")) == "drvlet")
                    {
                        return Oslib.XmlGetContent(szVersion, "number", "", true, "");
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// パッケージに付けるバージョン
        /// </summary>
        public string VersionPackage
        {
            get
            {
                foreach (string szVersion in Oslib.XmlGetListItems(Xml, "versions", "version"))
                {
                    // A "package" entry with an empty number is skipped and the search goes on, so
                    // a later package entry can still supply the value.
                    if ((Oslib.XmlGetContent(szVersion, "id", "", true, "")) == "package")
                    {
                        string szData = Oslib.XmlGetContent(szVersion, "number", "", true, "");
                        if (!string.IsNullOrEmpty(szData))
                        {
                            return szData;
                        }
                    }
                }

                // With no usable package number this falls back to the display version; for
                // example, versions holding an empty package number and drvlet number 1.2 yield
                // "1.2".
                return Version;
            }
        }
    }
}

/*
 * Builds drvlet folder paths from configured base roots and reports whether a package exists for
 * the stored serial number. Each path is recomputed on every read, and the serial check returns
 * false before any lookup when no serial is set.
 */
using Oslib = drvletcore.Oslib;
using OslibFile = drvletcore.OslibFile;

namespace drvlet
{
    internal static class Drvlet
    {
        public enum PackageType
        {
            Single, All, Range
        }

        public static string DirHippo { get => OslibFile.PathAppend(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.BaseHost), "files"); }
        /// <summary>
        /// Resolves to the same "files" folder as DirHippo.
        /// </summary>
        public static string DirIcc { get => OslibFile.PathAppend(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.BaseHost), "files"); }
        /// <summary>
        /// User packages sit under the Base root, while drvlet packages below use BaseHost, though
        /// both folders are named "packages".
        /// </summary>
        public static string DirPackagesUser { get => OslibFile.PathAppend(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.Base), "packages"); }
        public static string DirPackagesDrvlet { get => OslibFile.PathAppend(Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.BaseHost), "packages"); }

        public static bool HaveSerialNumberPackage
        {
            get
            {
                // A null or empty serial returns false without calling the lookup.
                if (string.IsNullOrEmpty(SettingsDriverext.SerialNumber.Value))
                {
                    Oslib.LogDebug("no serial number yet");
                    return false;
                }
                else if (SerialNumberPackage.Get(SettingsDriverext.SerialNumber.Value) is not null)
                {
                    Oslib.LogDebug($"have package for: {SettingsDriverext.SerialNumber.Value}");
                    return true;
                }
                // Reached when the lookup returns null.
                Oslib.LogDebug($"no package for: {SettingsDriverext.SerialNumber.Value}");
                return false;
            }
        }
    }
}

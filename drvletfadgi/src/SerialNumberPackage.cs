/*
 * Finds the configuration package file for a scanner serial number by reading package file names
 * from three directories. GetAll collects candidates through GetPackages. GetPackages lists files
 * named model_X.sn.ekp and has GetInfo parse each name into a type (single serial number, range or
 * all) and a Match flag for the requested serial number. GetSortedPackages then orders them: every
 * Single package first, then Range, then All, and within each type user before driver before
 * drvlet, by ascending begin serial number. Get returns the first entry whose Match is set, so
 * that order decides which file wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace drvlet
{
    /// <summary>
    /// Each instance describes one parsed package file, and Match is computed against the serial
    /// number given when it was built, so an instance answers only for that one lookup.
    /// </summary>
    public class SerialNumberPackage
    {
        // static ---------------------------------------------------------

        public static SerialNumberPackage Get(string a_szSerialNumber)
        {
            string szText;

            // A null or empty serial number stops the search before any directory is read, and the
            // logged text then has nothing after the colon.
            if (string.IsNullOrEmpty (a_szSerialNumber))
            {
                szText = "package - no serial number provided: " + a_szSerialNumber;
                drvletcore.Oslib.LogDebug (szText);
                return null;
            }

            // First match wins: for serial 12345500 with files i4000_12345500 and
            // i4000_12345000-12345999 present, the single file is returned because GetAll lists
            // every Single package before any Range.
            foreach (SerialNumberPackage serialnumberpackage in GetAll (a_szSerialNumber))
            {
                if (serialnumberpackage.Match)
                {
                    return serialnumberpackage;
                }
            }

            szText = "package - not found for: " + a_szSerialNumber;
            drvletcore.Oslib.LogDebug (szText);
            return null;
        }

        /// <summary>
        /// a_blSkipSim is handed to GetInfo, which then drops 12345678 packages found in the driver
        /// or drvlet directory.
        /// </summary>
        public static List<SerialNumberPackage> GetAll(string a_szSerialNumber, bool a_blSkipSim = false)
        {
            string szModelMultiple = SerialNumberPackage.GetModel();

            // lists, each is sorted by type
            // - single, range, all
            var alUser = SerialNumberPackage.GetPackages (PackageLocation.User, szModelMultiple, a_szSerialNumber, a_blSkipSim, Drvlet.DirPackagesUser);
            var alDriver = SerialNumberPackage.GetPackages (PackageLocation.Driver, szModelMultiple, a_szSerialNumber, a_blSkipSim, drvletcore.Oslib.CfgGetDrvlet(drvletcore.Oslib.CfgDrvlet.drvdir));
            var alDrvlet = SerialNumberPackage.GetPackages (PackageLocation.Drvlet, szModelMultiple, a_szSerialNumber, a_blSkipSim, Drvlet.DirPackagesDrvlet);

            // combine the lists by
            // - sorted by type, single, range and all, within sorted by location, user, driver and drvlet
            var alPackages = new List<SerialNumberPackage>();
            // Each call filters one location's list down to one type, so the nine calls cover
            // every parsed package once; no package is lost to the Unknown type because GetInfo
            // only returns packages whose type has been set.
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alUser,   PackageType.Single));
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alDriver, PackageType.Single));
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alDrvlet, PackageType.Single));

            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alUser,   PackageType.Range));
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alDriver, PackageType.Range));
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alDrvlet, PackageType.Range));

            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alUser,   PackageType.All));
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alDriver, PackageType.All));
            alPackages.AddRange(SerialNumberPackage.GetSortedPackages (alDrvlet, PackageType.All));
            return alPackages;
        }
        /// <summary>
        /// Strips only the first matching prefix and only at the start, so a configured model
        /// 'kds_i4000' becomes 'i4000' while 'i4000' passes unchanged. The result is both the file
        /// name prefix searched for and the value each file's model part must equal.
        /// </summary>
        public static string GetModel()
        {
            // scanner-specific part of the filename
            // - stripping out some generic prefix
            string[] rgszPrefix = {
                    "kds_" };
            string szModel = drvletcore.Oslib.CfgGetDrvlet (drvletcore.Oslib.CfgDrvlet.drvmodel);
            foreach (string szPrefix in rgszPrefix)
            {
                if (szModel.StartsWith (szPrefix))
                {
                    szModel = szModel.Substring (szPrefix.Length);
                    break;
                }
            }
            return szModel;
        }

        // static non-public --------------------------------------------------

        private static SerialNumberPackage GetInfo(string a_szFile, string a_szModel, string a_szSerialNumber, bool a_blSkipSim, PackageLocation a_packagelocation)
        {
            // The object is built before validation, and every rejection below returns null
            // instead, so callers only ever receive packages with a known type.
            var serialnumberpackage = new SerialNumberPackage()
            {
                // default, to be updated below
                Match            = false,

                // from arguments
                File             = a_szFile,
                Location         = a_packagelocation,

                // default, to be updated below
                Model            = "",
                SerialNumber     = "",
                Type             = PackageType.Unknown,
                SerialNumberBegin  = 0,
                SerialNumberEnd    = 0
            };

            if (! a_szFile.EndsWith (Extension))
            {
                string szText = "invalid package file (ext): " + a_szFile;
                drvletcore.Oslib.LogError (szText);
                return null;
            }

            // validate and get the model
            string szFilename = drvletcore.OslibFile.PathSplit (a_szFile, true);                          // file
            // Example: 'i4000_12345000-12345999.sn.ekp' loses its extension and splits into
            // 'i4000' and '12345000-12345999'; a name with a second underscore gives more than two
            // pieces and is rejected.
            var fileparts = szFilename.Substring (0, szFilename.Length - Extension.Length).Split ('_');             // remove extension, split
            if (fileparts.Length != 2)
            {
                string szText = "invalid package file (mdl): " + a_szFile;
                drvletcore.Oslib.LogError (szText);
                return null;
            }
            serialnumberpackage.Model        = fileparts[0];
            serialnumberpackage.SerialNumber = fileparts[1];
            // Only the 12345678 file is skipped, and only from the driver or drvlet directory; a
            // user-directory copy is still parsed and can match.
            if (a_blSkipSim && (serialnumberpackage.SerialNumber == "12345678") && (a_packagelocation != PackageLocation.User))
            {
                string szText = "skipping simulation package file: " + a_szFile;
                drvletcore.Oslib.LogDebug (szText);
                return null;
            }
            // A requested serial number that is not a whole number is matched as 0, so it can
            // still select a single package named 0 or a range that includes 0.
            if (! Int64.TryParse (a_szSerialNumber, out Int64 nSerialNumberToMatch))
            {
                nSerialNumberToMatch = 0;
            }
            bool blModelMatch = (serialnumberpackage.Model == a_szModel);
            // 'all' is compared case-sensitively; any other text must be a number or a range.
            if (serialnumberpackage.SerialNumber == "all")
            {
                serialnumberpackage.Type         = PackageType.All;
                serialnumberpackage.Match        = blModelMatch;
            }
            else
            {
                // single or range
                string[] rgSerialNumber = serialnumberpackage.SerialNumber.Split ('-');
                // Single: '12345500' must parse as Int64 and match the requested number exactly.
                if (rgSerialNumber.Length == 1)
                {
                    if (! Int64.TryParse (rgSerialNumber[0], out Int64 SerialNumberBegin))
                    {
                        string szText = "invalid package file (SN): " + a_szFile;
                        drvletcore.Oslib.LogError (szText);
                        return null;
                    }

                    serialnumberpackage.Type         = PackageType.Single;
                    serialnumberpackage.SerialNumberBegin = SerialNumberBegin;
                    serialnumberpackage.Match        = (blModelMatch && (nSerialNumberToMatch == SerialNumberBegin));
                }
                else if (rgSerialNumber.Length == 2)
                {
                    if (! Int64.TryParse (rgSerialNumber[0], out Int64 SerialNumberBegin)
                    ||  ! Int64.TryParse (rgSerialNumber[1], out Int64 SerialNumberEnd))
                    {
                        string szText = "invalid package file (SN): " + a_szFile;
                        drvletcore.Oslib.LogError (szText);
                        return null;
                    }

                    serialnumberpackage.Type         = PackageType.Range;
                    serialnumberpackage.SerialNumberBegin = SerialNumberBegin;
                    serialnumberpackage.SerialNumberEnd   = SerialNumberEnd;
                    // Both ends are inclusive, so range 12345000-12345999 matches 12345000 and
                    // 12345999; the ends are not reordered, so a range written high-low matches
                    // nothing.
                    serialnumberpackage.Match        = (blModelMatch && (nSerialNumberToMatch >= SerialNumberBegin) && (nSerialNumberToMatch <= SerialNumberEnd));
                }
                else
                {
                    // Three or more pieces after splitting on '-' are rejected here.
                    string szText = "invalid package file (SN): " + a_szFile;
                    drvletcore.Oslib.LogError (szText);
                    return null;
                }
            }

            string szTextz = "package file: " + serialnumberpackage.Model + " " + serialnumberpackage.SerialNumber + " from: " + a_szFile;
            drvletcore.Oslib.LogDebug (szTextz);
            return serialnumberpackage;
        }

        /// <summary>
        /// A missing directory contributes an empty list rather than an error. Only files starting
        /// with the model and an underscore and ending with the extension are parsed, and files
        /// GetInfo rejects are left out after it logs them.
        /// </summary>
        private static List<SerialNumberPackage> GetPackages(PackageLocation a_packagelocation, string a_szModel, string a_szSerialNumber, bool a_blSkipSim, string a_szDir)
        {
            var alSerialNumberPackages = new List<SerialNumberPackage>();

            // return empty if no dir
            if (! drvletcore.OslibDirectory.Exists (a_szDir))
            {
                return alSerialNumberPackages;
            }

            // package files: model_SSSSSSSS, where SSSSSSSS can be:
            // - 12345678: a specific serial number
            // - 12345000-12345999: a range of serial numbers
            // - all: every serial number
            string szPackageFiles = drvletcore.OslibFile.PathAppend (a_szDir, a_szModel) + "_*" + Extension;

            foreach (var szFile in drvletcore.OslibFile.GetFiles (szPackageFiles, null, true))
            {
                SerialNumberPackage serialnumberpackage = SerialNumberPackage.GetInfo (szFile, a_szModel, a_szSerialNumber, a_blSkipSim, a_packagelocation);
                if (serialnumberpackage != null)
                {
                    alSerialNumberPackages.Add (serialnumberpackage);
                }
            }

            return alSerialNumberPackages;
        }

        /// <summary>
        /// Returns a new list and leaves the input unchanged; All packages keep SerialNumberBegin
        /// 0, so the sort sets no order among them.
        /// </summary>
        private static List<SerialNumberPackage> GetSortedPackages(List<SerialNumberPackage> a_lserialnumberpackages, PackageType a_packagetype)
        {
            // unsorted list, the sublist with PackageType
            var lpackagesPackageType = new List<SerialNumberPackage>();
            foreach (var serialnumberpackage in a_lserialnumberpackages)
            {
                if (serialnumberpackage.Type == a_packagetype)
                {
                    lpackagesPackageType.Add (serialnumberpackage);
                }
            }

            // sorted list, sort the sublist by begin SN, ascending
            lpackagesPackageType.Sort ((x,y) => x.SerialNumberBegin.CompareTo(y.SerialNumberBegin));

            return lpackagesPackageType;
        }

        // properties ---------------------------------------------------------

        // package file '.sn.ekp' extension
        public static string Extension { get; } = ".sn.ekp";

        public bool Match { get; set; }
        public PackageLocation Location { get; set; }
        public PackageType Type { get; set; }
        /// <summary>
        /// SerialNumberEnd is set only for Range; Single and All leave it at 0, and All also leaves
        /// SerialNumberBegin at 0.
        /// </summary>
        public Int64 SerialNumberBegin { get; set; }
        public Int64 SerialNumberEnd { get; set; }

        // instance
        public string File { get; set; } = "";
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";

        // enum ---------------------------------------------------------------

        public enum PackageLocation
        {
            Unknown,
            User,
            Driver,
            Drvlet
        }

        public enum PackageType
        {
            Unknown,
            Single,             // model_serialnumber
            All,                // model_all
            Range,              // model_serialnumberbegin-serialnumberend
        }
    }
}

/*
 * Finds the package file that applies to a device serial number. It scans three directories for
 * files named model_serial.sn.ekp, where the serial part is a single number, a hyphenated
 * inclusive range, or all. GetInfo parses each file name and sets Match against the requested
 * model and serial. GetAll orders the results first by package type (Single, then Range, then
 * All), then by location (User, then Driver, then Drvlet), then by ascending start serial. Get
 * returns the first match in that order, so a more specific package beats a broader one whatever
 * its location.
 */
using System;
using System.Collections.Generic;
using drvletcore;

namespace drvlet
{
    public class SerialNumberPackage
    {
        public string File
        {
            get;
            set;
        } = "";
        public string Model
        {
            get;
            set;
        } = "";
        public string SerialNumber
        {
            get;
            set;
        } = "";
        /// <summary>
        /// Set by GetInfo when the file's model equals the requested model and the file's serial
        /// form covers the requested serial.
        /// </summary>
        public bool Match
        {
            get;
            set;
        }
        #region location
        public enum PackageLocation
        {
            Unknown = 0,
            User    = 1,    // (user) override, usually for debugging, but also for deployment PC in NVLAP lab
            Driver  = 2,    // (driver specific) packages folder from the driver configuration
            Drvlet  = 3     // (SD shared-code) share among S500/S700
        }
        public PackageLocation Location
        {
            get;
            set;
        }
        #endregion

        #region SerialNumber Type
        public enum PackageType
        {
            Unknown = 0,
            Single,     // particular serial number
            All,
            Range       // within inclusive range
        }
        public PackageType Type
        {
            get;
            set;
        }
        /// <summary>
        /// Single packages set only this value, Range packages set both ends, and All packages
        /// leave both at 0. It is also the sort key used within each type and location.
        /// </summary>
        public Int64 SerialNumberBegin
        {
            get;
            set;
        }
        public Int64 SerialNumberEnd
        {
            get;
            set;
        }
        #endregion

        public SerialNumberPackage()
        {
        }
        /// <summary>
        /// The seven-character suffix that every package file must carry. It is also trimmed off
        /// before the name is parsed.
        /// </summary>
        public static string Extension
        {
            get;
        } = ".sn.ekp";

        #region get
        /// <summary>
        /// Returns null when the serial is null or empty, or when no package matches. Simulation
        /// packages are kept here because GetAll is called with the default a_blSkipSim of false.
        /// </summary>
        public static SerialNumberPackage Get(string a_szSerialNumber)
        {
            if(String.IsNullOrEmpty(a_szSerialNumber))
            {
                Oslib.LogDebug("package - no serial number provided: " + a_szSerialNumber);
                return null;
            }

            // Example: for serial 1500, a Drvlet file flipflop_1500.sn.ekp comes before a User
            // file flipflop_1000-2000.sn.ekp, because every Single package is listed ahead of
            // every Range package.
            foreach (SerialNumberPackage options in GetAll(a_szSerialNumber))
            {
                if(options.Match)
                {
                    return options;
                }
            }

            Oslib.LogDebug("package - not found for: " + a_szSerialNumber);
            return null;
        }
        /// <summary>
        /// Returns all valid packages, matching or not, in precedence order. A missing directory
        /// adds nothing to the list.
        /// </summary>
        public static List<SerialNumberPackage> GetAll(string a_szSerialNumber, bool a_blSkipSim = false)
        {
            //list of available package files
            string szModel = GetModel();
            List<SerialNumberPackage>   packagesUser   = GetPackages(PackageLocation.User,   szModel, a_szSerialNumber, a_blSkipSim, Drvlet.DirPackagesUser);
            List<SerialNumberPackage>   packagesDriver = GetPackages(PackageLocation.Driver, szModel, a_szSerialNumber, a_blSkipSim, Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.PackagesDir));
            List<SerialNumberPackage>   packagesDrvlet = GetPackages(PackageLocation.Drvlet, szModel, a_szSerialNumber, a_blSkipSim, Drvlet.DirPackagesDrvlet);
            
            
            //combine these lists and sort
            List<SerialNumberPackage>   lserialnumberpackages = new List<SerialNumberPackage>();
            lserialnumberpackages.AddRange(GetSortedPackages(packagesUser, PackageType.Single));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesDriver, PackageType.Single));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesDrvlet, PackageType.Single));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesUser, PackageType.Range));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesDriver, PackageType.Range));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesDrvlet, PackageType.Range));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesUser, PackageType.All));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesDriver, PackageType.All));
            lserialnumberpackages.AddRange(GetSortedPackages(packagesDrvlet, PackageType.All));
            
            return lserialnumberpackages;
        }
        /// <summary>
        /// Strips a leading kds_ from the configured model name, so kds_flipflop becomes flipflop.
        /// This matters because GetInfo rejects any name with more than one underscore, and a file
        /// named kds_flipflop_all.sn.ekp would split into three parts.
        /// </summary>
        public static string GetModel()
        {
            //try to remove model prefix... should be ex: kds_flipflop -> flipflop
            string szModel = Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.ModelName);
            string[] prefixes = { "kds_"
            };
            foreach (string prefix in prefixes)
            {
                if (szModel.StartsWith(prefix))
                {
                    // Only the first matching prefix is removed, so kds_kds_x becomes kds_x.
                    szModel = szModel.Substring(prefix.Length, szModel.Length - prefix.Length);
                    break;
                }
            }

            return szModel;
        }
        #endregion

        #region obtain package(s) of given package location
        /// <summary>
        /// Parses one file name into a package. It returns null for a wrong extension, a name
        /// without exactly one underscore, an unparsable serial part, or a simulation package that
        /// is being skipped. A file that parses but does not match is still returned, with Match
        /// set to false.
        /// </summary>
        static private SerialNumberPackage GetInfo(
            string          a_szFile,
            string          a_szModel,
            string          a_szSerialNumber,
            bool            a_blSkipSim,
            PackageLocation a_packagelocation)
        {
            SerialNumberPackage lserialnumberpackage = new SerialNumberPackage();

            //defaults
            lserialnumberpackage.Match              = false;
            lserialnumberpackage.File               = a_szFile;
            lserialnumberpackage.Location           = a_packagelocation;
            lserialnumberpackage.Model              = "";
            lserialnumberpackage.SerialNumber       = "";
            lserialnumberpackage.Type               = PackageType.Unknown;
            lserialnumberpackage.SerialNumberBegin  = 0;
            lserialnumberpackage.SerialNumberEnd    = 0;

            //check extension
            if(!a_szFile.EndsWith(Extension))
            {
                Oslib.LogError("invalid package file (ext): " + a_szFile);
                return null;
            }

            //get from the filename
            //	format = model_serialnumber.sn.ekp
            //	where serialnumber = singlevalue | all | minimumvalue-maximumvalue)
            //remove '.sn.ekp'
            string szPackageInfo    = OslibFile.PathSplit(a_szFile);
            // Example: flipflop_1000-2000.sn.ekp, less its seven-character suffix, gives
            // flipflop_1000-2000, which splits into the model flipflop and the serial 1000-2000.
            int    ilength          = szPackageInfo.Length - Extension.Length;
            string[] aszModelAndSerialNumber = szPackageInfo.Substring(0, ilength).Split('_');
            if(aszModelAndSerialNumber.Length != 2)
            {
                Oslib.LogError("invalid package file (mdl): " + a_szFile);
                return null;
            }
            lserialnumberpackage.Model      = aszModelAndSerialNumber[0];
            lserialnumberpackage.SerialNumber   = aszModelAndSerialNumber[1];

            //skip if actual driver and package is simulation but only if the package
            //is not on the c: drive, because deployment is on the c:/ need to force c: packages as actual.
            if(a_blSkipSim && lserialnumberpackage.SerialNumber == "12345678" && a_packagelocation != PackageLocation.User)
            {
                Oslib.LogDebug("skipping simulation package file: " + a_szFile);
                return null;
            }

            //get min/max range (or if range only min)
            Int64 iSerialNumber;
            // A requested serial that cannot be parsed becomes 0. It can then match all packages,
            // or a Single or Range package that covers 0.
            if(!Int64.TryParse (a_szSerialNumber, out iSerialNumber))
            {
                iSerialNumber = 0; //actual serial from driver is negative sometimes for non production devices
            }

            //return package with the range of numbers
            bool blModelMatches = lserialnumberpackage.Model == a_szModel;
            // An all package matches on model alone, for any serial.
            if(lserialnumberpackage.SerialNumber == "all")
            {
                lserialnumberpackage.Type           = PackageType.All;
                lserialnumberpackage.Match = blModelMatches;
            }
            else
            {
                // The serial part is split on hyphens, so a negative-looking value such as -5
                // becomes an empty part and 5. The empty part fails to parse, so the file is
                // rejected as invalid.
                string[] range = lserialnumberpackage.SerialNumber.Split('-');

                //format = singlevalue
                if(range.Length == 1)
                {
                    Int64 iSn;
                    if(!Int64.TryParse(range [0], out iSn))
                    {
                        Oslib.LogError("invalid package file (SN): " + a_szFile);
                        return null;
                    }
                    lserialnumberpackage.Type           = PackageType.Single;
                    lserialnumberpackage.SerialNumberBegin       = iSn;
                    // A single value matches only when it equals the requested serial exactly;
                    // SerialNumberEnd stays 0.
                    lserialnumberpackage.Match          = blModelMatches && (iSerialNumber == iSn);
                }
                //format = minimumvalue-maximumvalue
                else if(range.Length == 2)
                {
                    Int64 iSnMin;
                    Int64 iSnMax;
                    if(!Int64.TryParse (range [0], out iSnMin) ||
                        !Int64.TryParse (range [1], out iSnMax))
                    {
                        Oslib.LogError("invalid package file (SN): " + a_szFile);
                        return null;
                    }
                    lserialnumberpackage.Type               = PackageType.Range;
                    lserialnumberpackage.SerialNumberBegin           = iSnMin;
                    lserialnumberpackage.SerialNumberEnd             = iSnMax;
                    // Both ends are inclusive. With 1000-2000, serials 1000 and 2000 match, and
                    // 999 does not.
                    lserialnumberpackage.Match      = blModelMatches &&
                                                            (iSerialNumber >= iSnMin) &&
                                                            (iSerialNumber <= iSnMax);
                }
                else
                {
                     // Three or more hyphen-separated parts, such as 1-2-3, are rejected.
                     Oslib.LogError("invalid package file (SN): " + a_szFile);
                   return null;
                }
            }

            Oslib.LogDebug("package file: " + lserialnumberpackage.Model + " " + lserialnumberpackage.SerialNumber + " from: " + a_szFile);
            return lserialnumberpackage;
        }

        /// <summary>
        /// Returns an empty list for a missing directory. Files that fail parsing are dropped, so
        /// the result holds only valid packages.
        /// </summary>
        private static List<SerialNumberPackage> GetPackages (
            PackageLocation a_packagelocation,
            string          a_szModel,
            string          a_szSerialNumber,
            bool            a_blSkipSim,
            string          a_szDir)
        {
            if(!OslibDirectory.Exists(ref a_szDir))
            {
                return new List<SerialNumberPackage>();
            }
            // The wildcard selects only files that start with the model and an underscore in this
            // directory, for example dir\flipflop_*.sn.ekp.
            string szMatchString = OslibFile.PathAppend(a_szDir, a_szModel) + "_*" + Extension;
            List<SerialNumberPackage> packages = new List<SerialNumberPackage>();

            //for each package file found get the needed info
            foreach (string szFile in OslibFile.GetFiles(szMatchString)) 
            {
                SerialNumberPackage packageinfo = GetInfo(szFile, a_szModel, a_szSerialNumber, a_blSkipSim, a_packagelocation);
                if (packageinfo != null)
                {
                    packages.Add (packageinfo);
                }
            }

            return packages;
        }

        /// <summary>
        /// Filters one location's packages to a single type and orders them by ascending start
        /// serial, so lower ranges come before higher ones.
        /// </summary>
        private static List<SerialNumberPackage>
            GetSortedPackages(
                List<SerialNumberPackage>   a_lserialnumberpackages,
                PackageType                 a_packagetype
            )
        {
            //get all with specific type
            List<SerialNumberPackage> packages = new List<SerialNumberPackage>();
            foreach (SerialNumberPackage p in a_lserialnumberpackages)
            {
                if(p.Type == a_packagetype)
                {
                    packages.Add(p);
                }
            }

            //sort them by min serial # for specified packaging (ascending order)
            packages.Sort(
                delegate(SerialNumberPackage x, SerialNumberPackage y)
                {
                    return x.SerialNumberBegin.CompareTo(y.SerialNumberBegin);
                }
            );

            return packages;
        }
        #endregion
    }
}

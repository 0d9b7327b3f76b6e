using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace drvletcore
{
    /// <summary>
    /// Provides easy static methods to retrieve resources placed in your executable.
    /// </summary>
    public static class OslibResource
    {
        #region Constants and Enums

        private static readonly object          ms_objectLock = new object();
        private static bool                     ms_blInit = false;
        private static bool                     ms_blAnyResources = false;
        private static List<string>             ms_aszEdresResourceName = null;
        private static List<string>             ms_aszResourceNamesReal = null;
        private static List<string>             ms_aszResourceNamesSrch = null;
        private static Assembly                 ms_assemblyInit = null;

        /// <summary>
        /// Specifies the ResourceType look up
        /// </summary>
        private enum LookupType
        {
            ByteArray,
            Bitmap,
            Icon,
            Number,
            String,
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Does the passed resource exist?
        /// </summary>
        /// <param name="a_szName">the name to look for</param>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <returns>true means it does exist</returns>
        public static bool Exists (in string a_szName, Assembly a_assembly = null)
        {
            // This triggers the one-time scan if it has not run yet.
            return IndexOf(in a_szName, a_assembly) >= 0;
        }

        /// <summary>
        /// Get the bitmap object for the passed resource name
        /// </summary>
        /// <param name="a_szName">the name of the resource</param>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <returns>bitmap, will be null for unexpected cases</returns>
        public static Bitmap GetBitmap (in string a_szName, Assembly a_assembly = null)
        {
            LookupType type = LookupType.Bitmap;
            // Null is returned when the name is missing or the data is not a usable bitmap.
            return (Bitmap)Lookup(in a_szName, in type, a_assembly);
        }

        /// <summary>
        /// Get the byte array object for the passed resource name
        /// </summary>
        /// <param name="a_szName">the name of the resource</param>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <returns>byte array object, will be null for unexpected cases</returns>
        public static byte[] GetBytes (in string a_szName, Assembly a_assembly = null)
        {
            LookupType type = LookupType.ByteArray;
            return (byte[])Lookup(in a_szName, in type, a_assembly);
        }

        /// <summary>
        /// Get the icon object for the passed resource name
        /// </summary>
        /// <param name="a_szName">the name of the resource</param>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <returns>icon object, will be null for unexpected cases</returns>
        public static Icon GetIcon (in string a_szName, Assembly a_assembly = null)
        {
            LookupType type = LookupType.Icon;
            return (Icon)Lookup(in a_szName, in type, a_assembly);
        }

        /// <summary>
        /// Get the number object for the passed resource name
        /// </summary>
        /// <param name="a_szName">the name of the resource</param>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <returns>number object, will be null for unexpected cases</returns>
        public static int? GetNumber (string a_szName, Assembly a_assembly = null)
        {
            LookupType type = LookupType.Number;
            // A missing name or a failed conversion gives 0, not null, because both Lookup and
            // LookupNumber return a plain int.
            return (int?)Lookup(in a_szName, in type, a_assembly);
        }

        /// <summary>
        /// Get the byte string object for the passed resource name
        /// </summary>
        /// <param name="a_szName">the name of the resource</param>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <returns>byte string object, will be null for unexpected cases</returns>
        public static string GetString (in string a_szName, Assembly a_assembly = null)
        {
            LookupType type = LookupType.String;
            // A missing or unconvertible entry gives "", not null.
            return (string)Lookup(in a_szName, in type, a_assembly);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initialize resources
        /// </summary>
        /// <param name="a_assembly">the assembly to get, default = current execution assembly</param>
        /// <remarks>
        /// Class is read all the edres files in the assembly manifest
        /// Individual entries in the .edres need references to the assembly
        /// That they belong to do eliminate accidental discovery
        /// since all apps using Oslib will have a .edres file available.
        /// An identifying string {edres} is in the .edres file                               
        /// an this is used to ID the application's resources.
        /// </remarks>
        private static bool HaveAnyResources (Assembly a_assembly)
        {
            lock (ms_objectLock)
            {
                if (a_assembly == null)
                {
                    a_assembly = Oslib.GetAssembly();
                }

                // The scan runs again whenever a different assembly is passed. Later calls with
                // the same assembly reuse the lists built from it.
                if (!ms_blInit || ms_assemblyInit != a_assembly)
                {
                    //
                    // initialize
                    //
                    ms_aszEdresResourceName = new List<string>();
                    ms_aszResourceNamesReal = new List<string>();
                    ms_aszResourceNamesSrch = new List<string>();

                    string[] aszResourceName = a_assembly.GetManifestResourceNames();
                    ms_blAnyResources = false;

                    // Only manifest resources ending in ".Edres.resources" are read. Any other
                    // embedded resource is invisible to every lookup here.
                    foreach (string szResourceName in aszResourceName)
                    {
                        // look for .edres
                        if (szResourceName.EndsWith(".Edres.resources"))
                        {
                            // A failure anywhere in one bundle is logged here and ends the scan of
                            // that bundle only. That includes an unreadable stream and a bundle
                            // name that ResourceTime cannot parse. Entries already added from it
                            // stay, and the remaining bundles are still read.
                            try
                            {
                                using (Stream sm = a_assembly.GetManifestResourceStream(szResourceName))
                                {
                                    if (sm == null)
                                    {
                                        string szMessage = "unable to get resource stream";
                                        string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                                        int iLine = 185;
                                        Oslib.LogError(in szMessage, in szPath, in iLine);
                                        continue;
                                    }
                                    using (ResourceReader rdr = new ResourceReader(sm))
                                    {
                                        foreach (DictionaryEntry res in rdr)
                                        {
                                            string szRealResourceName = res.Key.ToString();

                                            // Entries with an empty key are skipped.
                                            // OkToAddResource decides whether this entry replaces
                                            // an entry of the same name that an earlier bundle
                                            // already supplied.
                                            if (!string.IsNullOrEmpty(szRealResourceName) && OkToAddResource (in szRealResourceName, in szResourceName))
                                            {
                                                // The three lists are parallel and must stay
                                                // index-aligned. Index i names the bundle, the key
                                                // as stored, and the upper-cased key used for
                                                // case-insensitive search. Every add or remove must
                                                // touch all three.
                                                ms_aszEdresResourceName.Add(szResourceName);
                                                ms_aszResourceNamesReal.Add(szRealResourceName);
                                                ms_aszResourceNamesSrch.Add(szRealResourceName.ToUpperInvariant());
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                string szMessage = "Error reading resources: " + ex.Message;
                                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                                int iLine = 214;
                                Oslib.LogError(in szMessage, in szPath, in iLine);
                            }
                        }
                    }

                    // The flag is set from the list count, not from whether any bundle was found.
                    // A bundle that holds no usable entries counts as no resources.
                    ms_blAnyResources = ms_aszResourceNamesReal.Count > 0;
                    ms_assemblyInit   = a_assembly;
                    ms_blInit         = true;
                }

                return ms_blAnyResources;
            }
        }

        /// <summary>
        /// Should the resource be added to our list?
        /// </summary>
        /// <param name="a_szResourceName">the name of the resource</param>
        /// <param name="a_szEdresName">the name of the edres file</param>
        /// <returns>true means yes add it</returns>
        private static bool OkToAddResource (in string a_szResourceName, in string a_szEdresName)
        {
            // The lists are created only by HaveAnyResources, so this guards against a call from
            // anywhere before the scan has started.
            if (ms_aszResourceNamesSrch == null || ms_aszEdresResourceName == null || ms_aszResourceNamesReal == null)
            {
                string szMessage = "programmer error - not initialized";
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 249;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return false;
            }

            // Matching is case-insensitive. The stored upper-case search key is compared with the
            // upper-cased incoming name, so "Logo" and "LOGO" are one resource.
            int i = ms_aszResourceNamesSrch.IndexOf(a_szResourceName.ToUpperInvariant());
            if (i < 0)
            {
                string szMessage = "Add resource: " + a_szResourceName + " in: " + a_szEdresName;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 258;
                Oslib.LogDebug(in szMessage, in szPath, in iLine);
                return true;
            }

            // already know about this resource
            // both have date encoded in their name, keep the most recent
            string szPrevEdresResourceName = ms_aszEdresResourceName[i];
            DateTime dtmPrev    = ResourceTime(in szPrevEdresResourceName);
            DateTime dtmCurrent = ResourceTime(in a_szEdresName);
            // Only a strictly newer previous bundle keeps its entry. On equal stamps the bundle
            // scanned later replaces the earlier one.
            if (dtmPrev > dtmCurrent)
            {
                string szMessage = "Keeping resource we already have: " + a_szResourceName + " in: " + a_szEdresName;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 270;
                Oslib.LogDebug(in szMessage, in szPath, in iLine);
                return false;
            }

            // older previous
            string szDebugMessage = "Remove previous resource we already have: " + a_szResourceName + " in: " + a_szEdresName;
            string szDebugPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
            int iDebugLine = 275;
            Oslib.LogDebug(in szDebugMessage, in szDebugPath, in iDebugLine);
            // remove older one
            ms_aszEdresResourceName.RemoveAt(i);
            ms_aszResourceNamesReal.RemoveAt(i);
            ms_aszResourceNamesSrch.RemoveAt(i);
            return true;
        }

        /// <summary>
        /// Gets the resource time based on the .edres name
        /// We do this so that if multiple .edres files have the same resource,
        /// we can ignore all but the most recent one
        /// </summary>
        /// <param name="a_szEdresResource">the name of the .edres</param>
        private static DateTime ResourceTime (in string a_szEdresResource)
        {
            // The bundle name is expected to be dot separated with the stamp third from the end.
            // For example, "App.<stamp>.Edres.resources" splits into [..., "<stamp>", "Edres",
            // "resources"], which gives the stamp at Length - 3.
            string[] aszName = a_szEdresResource.Split('.');
            if (aszName.Length < 3)
            {
                string szMessage = "Invalid Resource: " + a_szEdresResource;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 300;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                // With fewer than three segments the current time is used. Such a bundle then
                // counts as newer than any stamped bundle it is compared with.
                return DateTime.Now;
            }

            // we want the third to last one
            string szDateTime = aszName[aszName.Length - 3];
            // The stamp must be exactly 17 digits: year, month, day, hour, minute, second and
            // milliseconds. Any other text makes ParseExact throw, and the caller's catch logs
            // that.
            return DateTime.ParseExact(szDateTime, "yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Search for the passed resource name
        /// </summary>
        /// <param name="a_szName">the resource name</param>
        /// <param name="a_assembly">the assembly to search in</param>
        /// <returns>-1 for not found else index to resource</returns>
        private static int IndexOf(in string a_szName, Assembly a_assembly)
        {
            // The null check covers the case where lookup runs before the lists exist. On failure
            // it returns -1, the same result as a name that is not present.
            if (!HaveAnyResources(a_assembly) || ms_aszResourceNamesSrch == null)
            {
                return -1;
            }
            return ms_aszResourceNamesSrch.IndexOf(a_szName.ToUpperInvariant());
        }

        /// <summary>
        /// Lookup the passed resource
        /// </summary>
        /// <param name="a_szName">the resource name</param>
        /// <param name="a_lookuptype">the type of information</param>
        /// <param name="a_assembly">the assembly to search, default = current execution</param>
        /// <returns>object for bitmap, icon and byte array, string for string etc</returns>
        private static object Lookup(in string a_szName, in LookupType a_lookuptype, Assembly a_assembly)
        {
            // The default assembly is resolved here so that IndexOf and the stream open below both
            // use the same assembly.
            if (a_assembly == null)
            {
                a_assembly = Oslib.GetAssembly();
            }

            int iIndex;
            string szEdresName = null;
            string szRealName = null;
            lock (ms_objectLock)
            {
                if ((iIndex = IndexOf(in a_szName, a_assembly)) >= 0)
                {
                    szEdresName = ms_aszEdresResourceName[iIndex];
                    szRealName = ms_aszResourceNamesReal[iIndex];
                }
            }
            if (iIndex < 0)
            {
                string szMessage = "Resource does not exist: " + a_szName;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 356;
                Oslib.LogDebug(in szMessage, in szPath, in iLine);
            }
            else
            {
                try
                {
                    if (ms_aszEdresResourceName == null || ms_aszResourceNamesReal == null)
                    {
                        string szMessage = "programmer error - not initialized";
                        string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                        int iLine = 365;
                        Oslib.LogError(in szMessage, in szPath, in iLine);
                        return null;
                    }
                    // The bundle is reopened on every lookup rather than cached. Each call reads
                    // the named entry fresh from the manifest stream.
                    using (Stream res = a_assembly.GetManifestResourceStream(szEdresName))
                    {
                        if (res == null)
                        {
                            string szMessage = "Unable to create stream";
                            string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                            int iLine = 373;
                            Oslib.LogError(in szMessage, in szPath, in iLine);
                            return null;
                        }
                        using (ResourceReader resourceReader = new ResourceReader(res))
                        {
                            // GetResourceData gives the stored type name and the raw serialized
                            // bytes. Each Lookup* helper decodes those bytes according to the type
                            // name.
                            resourceReader.GetResourceData(szRealName, out string szResourceType, out byte[] aiResourceData);
                            switch (a_lookuptype)
                            {
                                default:
                                {
                                    string szMessage = "Unsupported type: " + a_lookuptype;
                                    string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                                    int iLine = 381;
                                    Oslib.LogError(in szMessage, in szPath, in iLine);
                                    return null;
                                }
                                case LookupType.ByteArray:
                                {
                                    return LookupByteArray(in a_szName, in szResourceType, in aiResourceData);
                                }
                                case LookupType.Bitmap:
                                {
                                    return LookupBitmap(in a_szName, in szResourceType, in aiResourceData);
                                }
                                case LookupType.Icon:
                                {
                                    return LookupIcon(in a_szName, in szResourceType, in aiResourceData);
                                }
                                case LookupType.Number:
                                {
                                    return LookupNumber(in a_szName, in szResourceType, in aiResourceData);
                                }
                                case LookupType.String:
                                {
                                    return LookupString(in a_szName, in szResourceType, in aiResourceData);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string szMessage = "Unexpected error: " + a_szName + " - " + ex.Message;
                    string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                    int iLine = 403;
                    Oslib.LogError(in szMessage, in szPath, in iLine);
                }
            }

            // This point is reached only when the name was not found or an exception was caught.
            // The defaults are null for objects, 0 for numbers and "" for strings. The boxed 0
            // unboxes cleanly to int? in GetNumber.
            switch (a_lookuptype)
            {
                default:
                {
                    string szMessage = "Unsupported type: " + a_lookuptype + " for " + a_szName;
                    string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                    int iLine = 412;
                    Oslib.LogError(in szMessage, in szPath, in iLine);
                    return null;
                }
                case LookupType.ByteArray:
                {
                    return null;
                }
                case LookupType.Bitmap:
                {
                    return null;
                }
                case LookupType.Icon:
                {
                    return null;
                }
                case LookupType.Number:
                {
                    return 0;
                }
                case LookupType.String:
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Look up the bitmap file
        /// </summary>
        /// <param name="a_szName">the name of the file retrieved</param>
        /// <param name="a_szType">the type that the returned data is in</param>
        /// <param name="a_abData">the data returned</param>
        /// <returns>the converted object or null for failure</returns>
        private static Bitmap LookupBitmap(in string a_szName, in string a_szType, in byte[] a_abData)
        {
            try
            {
                if (a_szType == "ResourceTypeCode.Stream")
                {
                    // Stream data carries a 4-byte little-endian length before the payload. The
                    // image is read from offset 4 for that many bytes, so a value of 1000 reads
                    // bytes 4 to 1003.
                    int iDataLen = BitConverter.ToInt32(a_abData, 0);
                    using (MemoryStream sm = new MemoryStream(a_abData, 4, iDataLen))
                    using (Bitmap bmp = new Bitmap(sm))
                    {
                        return new Bitmap(bmp);
                    }
                }
                else if (a_szType.StartsWith("System.Drawing.Bitmap"))
                {
                    using (MemoryStream sm = new MemoryStream(a_abData))
                    using (Bitmap bmp = new Bitmap(sm))
                    {
                        return new Bitmap(bmp);
                    }
                }

                string szMessage = "Not a bitmap object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 456;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return null;
            }
            catch
            {
                string szMessage = "Unable to convert to a bitmap object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 469;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return null;
            }
        }

        /// <summary>
        /// Look up the byte array
        /// </summary>
        /// <param name="a_szName">the name of the file retrieved</param>
        /// <param name="a_szType">the type that the returned data is in</param>
        /// <param name="a_abData">the data returned</param>
        /// <returns>the converted object or null for failure</returns>
        private static byte[] LookupByteArray(in string a_szName, in string a_szType, in byte[] a_abData)
        {
            try
            {
                // The length prefix is read before the type switch. Data shorter than 4 bytes
                // throws here and is reported through the catch as a conversion failure, whatever
                // its type.
                int iDataLen = BitConverter.ToInt32(a_abData, 0);
                switch (a_szType)
                {
                    case "ResourceTypeCode.ByteArray":
                    {
                        // If the prefix does not equal the remaining length, the bytes are
                        // returned unchanged, prefix included, and this is logged only as info.
                        // For example, 10 bytes with a prefix of 6 are treated as not prefixed.
                        if (iDataLen != a_abData.Length - 4)
                        {
                            string szMessage = "Byte array does not have length in first 4 bytes: " + a_szName + " + is: " + a_szType;
                            string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                            int iLine = 501;
                            Oslib.LogInfo(in szMessage, in szPath, in iLine);
                            return a_abData;
                        }
                        // This copies the payload after the 4-byte prefix. 14 bytes with a prefix
                        // of 10 give a 10-byte array.
                        byte[] aiNewData = new byte[iDataLen];
                        for (int i = 0; i < iDataLen; i++)
                        {
                            aiNewData[i] = a_abData[i + 4];
                        }
                        return aiNewData;
                    }
                    case "ResourceTypeCode.Stream":
                    {
                        // Stream data is trimmed by its prefix without checking the total length.
                        // A prefix larger than the data makes Array.Copy throw, which the catch
                        // turns into null.
                        byte[] aiNewData = new byte[BitConverter.ToInt32(a_abData, 0)];
                        Array.Copy(a_abData, 4, aiNewData, 0, aiNewData.Length);
                        return aiNewData;
                    }
                    default:
                    {
                        string szMessage = "Not a supported byte array type: " + a_szName + " + is: " + a_szType;
                        string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                        int iLine = 495;
                        Oslib.LogError(in szMessage, in szPath, in iLine);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                string szMessage = "Unable to convert to a byte[] object: " + a_szName + " + is: " + a_szType + " - " + ex.Message;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 522;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return null;
            }
        }
        
        /// <summary>
        /// Look up the icon file
        /// </summary>
        /// <param name="a_szName">the name of the file retrieved</param>
        /// <param name="a_szType">the type that the returned data is in</param>
        /// <param name="a_abData">the data returned</param>
        /// <returns>the converted object or null for failure</returns>
        private static Icon LookupIcon(in string a_szName, in string a_szType, in byte[] a_abData)
        {
            try
            {
                if (a_szType == "ResourceTypeCode.Stream")
                {
                    // Same 4-byte length prefix as in LookupBitmap. The icon is read from offset
                    // 4.
                    int iDataLen = BitConverter.ToInt32(a_abData, 0);
                    using (MemoryStream sm = new MemoryStream(a_abData, 4, iDataLen))
                    {
                        return new Icon(sm);
                    }
                }
                else if (a_szType.StartsWith("System.Drawing.Icon"))
                {
                    using (MemoryStream sm = new MemoryStream(a_abData))
                    {
                        return new Icon(sm);
                    }
                }

                string szMessage = "Not an icon object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 552;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return null;
            }
            catch
            {
                string szMessage = "Unable to convert to an icon object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 565;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return null;
            }
        }
        
        /// <summary>
        /// Look up the number or bool
        /// </summary>
        /// <param name="a_szName">the name of the file retrieved</param>
        /// <param name="a_szType">the type that the returned data is in</param>
        /// <param name="a_abData">the data returned</param>
        /// <returns>the converted object or null for failure</returns>
        private static int LookupNumber(in string a_szName, in string a_szType, in byte[] a_abData)
        {
            // BinaryReader does NOT work for numbers
            try
            {
                switch (a_szType)
                {
                    case "System.String":
                    case "ResourceTypeCode.String":
                    {
                        // String data is stored with a 7-bit encoded length prefix, which
                        // BinaryReader.ReadString consumes. The text is then parsed with
                        // Convert.ToInt32, so "42" gives 42, and non-numeric or out-of-range text
                        // gives 0 through the catch.
                        using (MemoryStream memoryStream = new MemoryStream(a_abData))
                        {
                            using (BinaryReader objReader = new BinaryReader(memoryStream))
                            {
                                return Convert.ToInt32(objReader.ReadString());
                            }
                        }
                    }
                    case "ResourceTypeCode.Int32":
                    {
                        // Int32 data is the four value bytes with no length prefix.
                        return BitConverter.ToInt32(a_abData, 0);
                    }
                    case "ResourceTypeCode.Boolean":
                    {
                        // A Boolean is one byte, and any non-zero byte is true. True maps to 1 and
                        // false to 0.
                        return BitConverter.ToBoolean(a_abData, 0) ? 1 : 0;
                    }
                }
                string szMessage = "Not a number object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 589;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                // Unknown types give 0, the same as a missing resource. A caller cannot tell a
                // stored zero from a failure except through the log.
                return 0;
            }
            catch
            {
                string szMessage = "Unable to convert to a number object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 609;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return 0;
            }
        }
        
        /// <summary>
        /// Look up the string
        /// </summary>
        /// <param name="a_szName">the name of the file retrieved</param>
        /// <param name="a_szType">the type that the returned data is in</param>
        /// <param name="a_abData">the data returned</param>
        /// <returns>the converted object or null for failure</returns>
        private static string LookupString(in string a_szName, in string a_szType, in byte[] a_abData)
        {
            try
            {
                switch (a_szType)
                {
                    case "System.String":
                    case "ResourceTypeCode.String":
                    {
                        // Same length-prefixed string layout as in LookupNumber.
                        using (MemoryStream memoryStream = new MemoryStream(a_abData))
                        {
                            using (BinaryReader objReader = new BinaryReader(memoryStream))
                            {
                                return objReader.ReadString();
                            }
                        }
                    }
                    case "ResourceTypeCode.Int32":
                    {
                        return Convert.ToString(BitConverter.ToInt32(a_abData, 0));
                    }
                    case "ResourceTypeCode.Boolean":
                    {
                        // Booleans become "True" or "False" as Convert.ToString formats them.
                        return Convert.ToString(BitConverter.ToBoolean(a_abData, 0));
                    }
                }
                string szMessage = "Not a string object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 633;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                // Unknown types give "", the same as a missing resource.
                return "";
            }
            catch
            {
                string szMessage = "Unable to convert to a string object: " + a_szName + " + is: " + a_szType;
                string szPath = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Oslib\OslibResource.cs";
                int iLine = 653;
                Oslib.LogError(in szMessage, in szPath, in iLine);
                return "";
            }
        }

        #endregion
    }
}

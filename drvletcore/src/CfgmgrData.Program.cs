/*
 * Represents one program entry from the config manager: its XML fragment, plus a key, description
 * and path taken from it. Static helpers register or unregister a program through a CfgmgrData
 * instance. They log each step, and on a failed reply they return the Core.Status that
 * Core.StatusFromReply maps it to. The XML constructor reads key, description and path only once,
 * but Graphic and GraphicImage read the stored Xml again on every access. So assigning Xml later
 * changes the graphic but not those three properties.
 */
using System;
using System.Drawing;

namespace drvletcore
{
    /// <summary>
    /// CfgmgrDataProgram class.
    /// </summary>
    /// 
    public class CfgmgrDataProgram
    {
        /// <summary>
        /// Create CfgmgrDataProgram object from xml.
        /// </summary>
        /// <param name="a_szXml">program xml.</param>
        /// <param name="a_blMakeCopy">true to make a copy.</param>
        public CfgmgrDataProgram(string a_szXml, bool a_blMakeCopy = false)
        {
            // With a_blMakeCopy set, a null xml is stored as "" so Xml is never null. Otherwise a
            // null is stored unchanged and passed to the lookups below.
            if (a_blMakeCopy)
            {
                this.Xml = (a_szXml ?? "");
            }
            else
            {
                this.Xml = a_szXml;
            }

            // Each lookup passes an empty default. The three results are fixed here and are not
            // refreshed if Xml is reassigned later.
            this.Key = Oslib.XmlGetContent(this.Xml, "key", ""/*a_szDefault*/, true, "");
            this.Description = Oslib.XmlGetContent(this.Xml, "description", "", true, "");
            this.Path = Oslib.XmlGetContent(this.Xml, "path", "", true, "");
        }

        /// <summary>
        /// Create CfgmgrDataProgram object.
        /// </summary>
        /// <param name="a_szKey">program key.</param>
        /// <param name="a_szXml">program xml.</param>
        /// <param name="a_szDescription">description.</param>
        /// <param name="a_szPath">path.</param>
        public CfgmgrDataProgram(
            string a_szKey,
            string a_szXml,
            string a_szDescription,
            string a_szPath
            )
        {
            // Nothing is parsed, so these values need not match what a_szXml contains, and any
            // nulls are kept as given.
            this.Key = a_szKey;
            this.Xml = a_szXml;
            this.Description = a_szDescription;
            this.Path = a_szPath;
        }

        /// <summary>
        /// Register program.
        /// </summary>
        /// <param name="a_cfgmgrdata">cfgmgrdata.</param>
        /// <param name="a_szProgram">program.</param>
        /// <param name="a_szKey">out program key.</param>
        /// <returns>status.</returns>
        public static Core.Status Register(
            CfgmgrData a_cfgmgrdata,
            string a_szProgram,
            out string a_szKey
            )
        {
            string szReply;
            string szProgramKey;

            Oslib.LogDebug(
                "program register: " + a_szProgram
                );

            // Cleared before any return, so callers get "" as the key on every failure path.
            a_szKey = "";

            // The literal "twain" is always passed as the second argument.
            szReply = a_cfgmgrdata.RegisterProgram(a_szProgram, "twain");
            if (!Oslib.XmlIsStatusSuccess(szReply))
            {
                Oslib.LogError("unable to register program: " + a_szProgram);

                // A failed reply becomes Busy, AlreadyExists, Disabled or Failure, following the
                // checks in Core.StatusFromReply.
                return Core.StatusFromReply(szReply);
            }

            // The key sits inside a reportregisterprogram element. A successful reply that lacks
            // either element yields an empty key here.
            szProgramKey = Oslib.XmlGetContent(
                Oslib.XmlGetContent(szReply, "reportregisterprogram", "", true, ""),
                "key", "", true, "");
            // Even when the store reported success, a missing key makes this return Failure with
            // a_szKey left as "".
            if (String.IsNullOrEmpty(szProgramKey) == true)
            {
                Oslib.LogError("unable to get program key");

                return Core.Status.Failure;
            }

            a_szKey = szProgramKey;
            Oslib.LogDebug(
                "program registered as: " + a_szKey
                );

            return Core.Status.Success;
        }

        /// <summary>
        /// Unregister program.
        /// </summary>
        /// <param name="a_cfgmgrdata">cfgmgrdata.</param>
        /// <param name="a_szKey">program key.</param>
        /// <returns>status.</returns>
        public static Core.Status Unregister(
            CfgmgrData a_cfgmgrdata,
            string a_szKey
            )
        {
            string szReply;

            Oslib.LogDebug(
                "program unregister: " + a_szKey
                );

            // The key is passed on unchecked. The reply is judged exactly as in Register.
            szReply = a_cfgmgrdata.UnregisterProgram(a_szKey);
            if (!Oslib.XmlIsStatusSuccess(szReply))
            {
                Oslib.LogError(
                    "unable to unregister program: " + a_szKey
                    );

                return Core.StatusFromReply(szReply);
            }

            Oslib.LogDebug(
                "program unregistered"
                );

            return Core.Status.Success;
        }

        /// <summary>
        /// Clone cfgmgr data program object.
        /// </summary>
        /// <param name="a_cfgmgrdataprogram"></param>
        /// <returns></returns>
        public static CfgmgrDataProgram Clone(
            CfgmgrDataProgram a_cfgmgrdataprogram
            )
        {
            // Null fields become "", so the clone can differ from its source. For example, a
            // source with a null Key gives a clone with Key "", and Equals between them returns
            // false.
            return new CfgmgrDataProgram(
                (a_cfgmgrdataprogram.Key ?? ""),
                (a_cfgmgrdataprogram.Xml ?? ""),
                (a_cfgmgrdataprogram.Description ?? ""),
                (a_cfgmgrdataprogram.Path ?? "")
                );
        }

        /// <summary>
        /// Check two CfgmgrDataProgram objects are equal.
        /// </summary>
        /// <param name="a_cfgmgrdataprogram"></param>
        /// <returns></returns>
        public Boolean Equals(
            CfgmgrDataProgram a_cfgmgrdataprogram
            )
        {
            // A null argument yields false instead of throwing.
            if (Object.ReferenceEquals(a_cfgmgrdataprogram, null))
            {
                return false;
            }

            // Only Key and Description are compared, using ordinal case-sensitive string equality,
            // so Xml and Path are ignored. Two null keys count as equal.
            return (
                String.Equals(this.Key, a_cfgmgrdataprogram.Key)
                && String.Equals(this.Description, a_cfgmgrdataprogram.Description)
                );
        }

        /// <summary>
        /// Key property.
        /// </summary>
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Xml property.
        /// </summary>
        public string Xml
        {
            get;
            set;
        }

        /// <summary>
        /// Description property.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Graphic property.
        /// </summary>
        public string Graphic
        {
            get
            {
                // Parsed from the current Xml on every read, with no caching.
                return Oslib.XmlGetContent(Xml, "graphic", "", true, "");
            }
        }

        /// <summary>
        /// GraphicImage property.
        /// </summary>
        public Image GraphicImage
        {
            get
            {
                // Each access decodes the Base64 text again, passing null as the second argument.
                return OslibConvert.ImageFromBase64(Graphic, null);
            }
        }

        /// <summary>
        /// Path property.
        /// </summary>
        public string Path
        {
            get;
            set;
        }
    }
}

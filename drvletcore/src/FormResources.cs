using System;
using System.Reflection;
using System.Resources;
namespace drvletcore
{
    public class FormResources
    {
        /// <summary>
        /// If the configured manager is already the built-in one, a miss is final and no second
        /// lookup is made. When every lookup misses, it returns a_szDefault or, if that is null,
        /// the name itself: String("Foo") returns "Foo".
        /// </summary>
        public static string String(string a_szStringName, string? a_szDefault = null)
        {
            string? s = ResourceManager.GetString(a_szStringName);
            if (null != s)
            {
                return s;
            }
            if (ResourceManager == drvletcore.Resources.Strings.ResourceManager)
            {
                string szMessage = "string not in resource: " + a_szStringName; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormResources.cs"; int iLine = 48; Oslib.LogError(szMessage, szFile, iLine);
                return a_szDefault ?? a_szStringName;
            }

            s = drvletcore.Resources.Strings.ResourceManager.GetString(a_szStringName);
            if (null != s)
            {
                return s;
            }

            {
                string szMessage = "string not in either resource: " + a_szStringName; string szFile = @"U:\P4Build\sw-host_w_dev\drvlet\drvletcore\drvletcore\source\Forms\FormResources.cs"; int iLine = 60; Oslib.LogError(szMessage, szFile, iLine);
                return a_szDefault ?? a_szStringName;
            }
        }
        /// <summary>
        /// Fills the template with {0} as the start year, {1} as the build year and {2} as the
        /// owner. The build year defaults to the argument or the current year, and the assembly's
        /// year attributes override both years when present.
        /// </summary>
        public static string StringCopyright(string a_szStringName = "AboutCopyright", string? a_szBuildDefault = null, string a_szStartDefault = "2021")
        {
            string szStartYear = a_szStartDefault;
            string szBuildYear = a_szBuildDefault ?? System.DateTime.Now.Year.ToString();

            Properties.AssemblyMyYearStart? yearstart = Oslib.GetAssembly().GetCustomAttributes(typeof(Properties.AssemblyMyYearStart), false)[0] as Properties.AssemblyMyYearStart;
            if (null != yearstart)
            {
                szStartYear = yearstart.Value;
            }
            Properties.AssemblyMyYearBuild? yearbuild = Oslib.GetAssembly().GetCustomAttributes(typeof(Properties.AssemblyMyYearBuild), false)[0] as Properties.AssemblyMyYearBuild;
            if (null != yearbuild)
            {
                szBuildYear = yearbuild.Value;
            }
            string szOwner = "Velneto Zalmelio LLC";
            return string.Format(String(a_szStringName), szStartYear, szBuildYear, szOwner);
        }
        /// <summary>
        /// Takes the version from the argument or from the configured assembly version. It converts
        /// that version with VersionUserFromMMmmppee and inserts the result as {0}.
        /// </summary>
        public static string StringVersion(string a_szStringName = "AboutVersion", string? a_szVersion = null)
        {
            string szVersion = a_szVersion ?? Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.assemblyversion);
            return string.Format(String(a_szStringName), OslibConvert.VersionUserFromMMmmppee(szVersion));
        }
        /// <summary>
        /// Setting this points lookups at another resource set; the built-in Strings resources
        /// remain the fallback.
        /// </summary>
        static public ResourceManager ResourceManager { get; set; } = drvletcore.Resources.Strings.ResourceManager;
        static public string MessageBoxCaption { get; set; } = "";
    }
}

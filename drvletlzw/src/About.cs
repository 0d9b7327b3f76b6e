/*
 * Fills in the about hooks of drvletcore.About: Initialize only reports success, and AboutData
 * returns the app icon plus one string joined from base-class section builders, each Begin call
 * closed by its End call.
 */
using drvlet.Properties;
using drvletcore;

namespace drvlet
{
    class About : drvletcore.About
    {
        protected override ExitCode Initialize(string[] a_aszArgs)
        {
            return ExitCode.CoreError_Success;
        }

        public override string AboutData(out System.Drawing.Icon a_icon)
        {
            // The icon goes back through the out parameter, while the return value carries the
            // text.
            a_icon = drvlet.Properties.Resources.AppIcon;
            // The order of the concatenation is the order of the sections in the result, so moving
            // a call moves its section.
            return
                AboutDataBegin(drvlet.Properties.Resources.AppPng) +
                AboutDataVersions() +
                AboutDataLanguages(Resources.Strings.ResourceManager, "Title", "Description") +
                AboutDataModesBegin() +
                    AboutDataModesApp(false, true, true, true) +
                    AboutDataModesDriverext(true, true, true, true) +
                    AboutDataModesLexexe(true) +
                    AboutDataModesEnd() +
                AboutDataGroups() +
                AboutDataScannersBegin() +
                    AboutDataScannerAdf() +
                    AboutDataScannerFlatbed() +
                    AboutDataScannersEnd() +
                AboutDataCompatiblesBegin() +
                    AboutDataCompatibleApp("any", "") +
                    AboutDataCompatiblesEnd() +
                AboutDataEnd();
        }
    }
}

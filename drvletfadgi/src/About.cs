/*
 * Builds the text of this drvlet's about display and returns its icon through an out parameter.
 * The text is one string concatenated from base-class helper sections: an opening with the app
 * image, versions, localized title and description, supported modes, groups, scanners, compatible
 * apps, and listed files. Initialize does no extra setup and always reports success.
 */
namespace drvlet
{
    internal class About : drvletcore.About
    {
        /// <summary>
        /// Ignores the arguments and always returns Success, so no drvlet-specific setup runs
        /// before the about data is requested.
        /// </summary>
        protected override drvletcore.ExitCode Initialize(string[] a_aszArgs)
        {
            return drvletcore.ExitCode.Success;
        }

        public override string AboutData(out System.Drawing.Icon a_icon)
        {
            a_icon = drvlet.Properties.Resources.AppIcon;

            // Each Begin call must come before its entries and be closed by the matching End call,
            // since the result is a plain concatenation in call order.
            return
                AboutDataBegin(drvlet.Properties.Resources.AppPng)

                + AboutDataVersions()

                + AboutDataLanguages(drvlet.Resources.Strings.ResourceManager, "Title", "Description")

                + AboutDataModesBegin()
                + AboutDataModesApp(false, true, true, true)
                + AboutDataModesDriverext(true, true, true, true)
                + AboutDataModesLexexe(true)
                + AboutDataModesEnd()

                + AboutDataGroups()

                + AboutDataScannersBegin()
                + AboutDataScannerAdf("kds_s3000")
                + AboutDataScannerAdf("kds_s5000")
                + AboutDataScannerFlatbed()
                + AboutDataScannersEnd()

                + AboutDataCompatiblesBegin()
                + AboutDataCompatibleApp("any", "")
                + AboutDataCompatiblesEnd()

                + AboutDataFilesBegin()
                + AboutDataFilesFile("hipgpu.dll", "Velneto Zalmelio LLC")
                + AboutDataFilesFile("hippo.dll", "Velneto Zalmelio LLC")
                + AboutDataFilesFile("nvjpeg64_11.dll", "(unsigned)")
                + AboutDataFilesEnd()

                + AboutDataEnd()
                ;
        }
    }
}

namespace drvletcore
{
    /// <summary>
    /// The brand's names.
    /// </summary>
    public static class OslibBrand
    {
        /// <summary>
        /// The short company name, the folder of the brand's programs and drivers.
        /// </summary>
        public static string CompanyNameShort => Oslib.GetBrand();
    }
}

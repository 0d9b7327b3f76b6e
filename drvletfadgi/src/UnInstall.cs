using drvletcore;


namespace drvlet
{
    /// <summary>
    /// Adds nothing; all uninstall behaviour comes from drvletcore.UnInstall.
    /// </summary>
    public class UnInstall : drvletcore.UnInstall
    {
        // nothing for this arch
    }
}

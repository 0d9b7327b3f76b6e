using System.Windows.Forms;
using drvletcore;
using drvlet.Properties;

namespace drvlet
{
    /// <summary>
    /// Adds nothing; all application behavior comes from drvletcore.App.
    /// </summary>
    public class App : drvletcore.App
    {
    }
}

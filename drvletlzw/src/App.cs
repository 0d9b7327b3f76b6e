using System.Windows.Forms;
using drvletcore;
using drvlet.Properties;

namespace drvlet
{
    /// <summary>
    /// The application behavior comes from drvletcore.App, with this drvlet's UI and driver
    /// interface.
    /// </summary>
    public class App : drvletcore.App
    {
        protected override drvletcore.AppDriverInterface CreateDriverInterface() => new AppDriverInterface();

        protected override drvletcore.BaseForm CreateUi() => new AppUi(this);
    }
}

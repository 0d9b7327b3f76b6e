namespace drvlet
{
    /// <summary>
    /// The application behaviour comes from drvletcore.App, with this drvlet's UI and driver
    /// interface.
    /// </summary>
    public class App : drvletcore.App
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public App()
        {
        }

        protected override drvletcore.AppDriverInterface CreateDriverInterface() => new AppDriverInterface();

        protected override drvletcore.BaseForm CreateUi() => new AppUi(this);
    }

}

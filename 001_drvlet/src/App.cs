namespace drvlet
{
    /// <summary>
    /// Has no overrides, so all application behaviour comes from drvletcore.App.
    /// </summary>
    public class App : drvletcore.App
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public App()
        {
        }
    }

}

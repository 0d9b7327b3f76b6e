#nullable enable


namespace drvletcore
{
    public partial class ProgramCore
    {
        /// <summary>
        /// Creates the Settings class.
        /// </summary>
        /// <param name="a_settingsConfig">The drvlet configuraation settings.</param>
        /// <param name="a_settingsDriverext">The driver extension settings.</param>
        protected virtual void CreateSettings(out Settings? a_settingsConfig, out Settings? a_settingsDriverext)
        {
            // Missing settings are logged only at debug level, since modes such as lexexe can run
            // without them.
            const string szLogMsg = "Program.cs did not provide an override for CreateSettings()";

            Oslib.LogDebug(szLogMsg);

            a_settingsConfig = null;
            a_settingsDriverext = null;
        }

        /// <summary>
        /// Creates the About class.
        /// </summary>
        /// <returns>Returns the About class.</returns>
        protected virtual About? CreateAbout()
        {
            const string szLogMsg = "Program.cs did not provide an override for CreateAbout()";

            Oslib.LogError(szLogMsg);

            return null;
        }

        /// <summary>
        /// Creates the Install class.
        /// </summary>
        /// <returns>Returns the Install class.</returns>
        protected virtual Install? CreateInstall()
        {
            const string szLogMsg = "Program.cs did not provide an override for CreateInstall()";

            Oslib.LogError(szLogMsg);

            return null;
        }

        /// <summary>
        /// Creates the Uninstall class.
        /// </summary>
        /// <returns>Returns the Uninstall class.</returns>
        protected virtual UnInstall? CreateUnInstall()
        {
            const string szLogMsg = "Program.cs did not provide an override for CreateUnInstall()";

            Oslib.LogError(szLogMsg);

            return null;
        }

        /// <summary>
        /// Creates the App class.
        /// </summary>
        /// <returns>Returns the App class.</returns>
        protected virtual App? CreateApp()
        {
            const string szLogMsg = "Program.cs did not provide an override for CreateApp()";

            Oslib.LogError(szLogMsg);

            return null;
        }

        /// <summary>
        /// Creates the Driverext class.
        /// </summary>
        /// <returns>Returns the Driverext class.</returns>
        protected virtual Driverext? CreateDriverext()
        {
            const string szLogMsg = "Program.cs did not provide an override for CreateDriverext()";

            Oslib.LogError(szLogMsg);

            return null;
        }

        /// <summary>
        /// Creates the LexExe class.
        /// </summary>
        /// <returns>Returns the LexExe class.</returns>
        protected virtual Lexexe? CreateLexexe()
        {
            const string szLogMsg = "Program.cs did not provide an override for CreateLexexe()";

            Oslib.LogError(szLogMsg);

            return null;
        }
    }
}

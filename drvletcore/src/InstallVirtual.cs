/*
 * Default lifecycle hooks: Initialize and DoInstall succeed without doing any work, and Cleanup
 * passes the exit code through unchanged, so a subclass overrides only what it needs.
 */
namespace drvletcore
{
    public partial class Install
    {
        protected virtual ExitCode Initialize(string[] a_aszArgs, bool a_blSilent)
        {
            return ExitCode.NoError;
        }

        protected virtual ExitCode Cleanup(ExitCode a_exitcode)
        {
            return a_exitcode;
        }

        protected virtual ExitCode DoInstall(bool a_blSilent)
        {
            Oslib.LogDebug("no additional steps needed by this drvlet");
            return ExitCode.NoError;
        }
    }
}

/*
 * Uninstall hooks for this driver: setup and cleanup only pass the exit code through, and the
 * uninstall step only logs a debug note.
 */
using drvletcore; // NoHipFullImage, Oslib etc.


namespace drvlet
{
	public class UnInstall : global::drvletcore.UnInstall
	{

// Initialize
// ----------
//
		protected override ExitCode Initialize (string[] a_aszArgs, bool a_blSilent)
		{
			return ExitCode.success;
		} // Initialize


// Cleanup
// -------
//
		protected override ExitCode Cleanup (ExitCode a_exitcode)
		{
			return a_exitcode;
		} // Cleanup


		/// <summary>
		/// Succeeds at once; the debug log entry is the only action taken.
		/// </summary>
		protected override ExitCode DoUnInstall (bool a_blSilent)
		{
			string szInfo = "no additional steps needed by this drvlet";
			string szModule = "U:\\P4Build\\sw-host_w_dev\\drvlet\\drvletlzw\\drvletlzw\\source\\UnInstall.cs";
			int iLine		= 54;
			Oslib.LogDebug (ref(szInfo), ref(szModule), ref(iLine));
			return ExitCode.success;
		} // DoUnInstall

	} // UnInstall
} // drvlet

using System;


namespace drvletcore
{
	/// <summary>
	/// handle driver uninstall steps: the life cycle of Install, with DoUnInstall as its step
	/// </summary>
	public class UnInstall : Install
		{
		/// <summary>
		/// Runs the uninstall as Install.Program runs the install.
		/// </summary>
		public static void Program(UnInstall a_uninstall, String[] a_aszArgs)
			{
			Install.Program(a_uninstall, a_aszArgs);
			}


		/// <summary>
		/// the drvlet type given to Oslib
		/// </summary>
		protected override Oslib.DrvletType DrvletType => Oslib.DrvletType.uninstall;


		/// <summary>
		/// the install step of this life cycle is the uninstall
		/// </summary>
		protected sealed override ExitCode DoInstall(bool a_blSilent)
			{
			return DoUnInstall(a_blSilent);
			}


		/// <summary>
		/// uninstall
		/// </summary>
		protected virtual ExitCode DoUnInstall(bool a_blSilent)
			{
			// nothing extra to do by default
			Oslib.LogDebug("no additional steps needed by this drvlet");
			return ExitCode.NoError;
			}


		} // end of class UnInstall
	} // namespace drvletcore

using System.Resources;
using System.Windows.Forms;
using drvletcore;

namespace drvlet
{
	/// <summary>
	/// Factory that gives the shared core this add-on's own classes for settings, about, install,
	/// uninstall, the user interface, driver extension and task handling.
	/// </summary>
	public class ProgramCore : global::drvletcore.ProgramCore
	{
/// <summary>
/// Main program body
/// </summary>
/// <param name="a_aszArgs"></param>
		public void Main (string[] a_aszArgs)
		{
			// Init comes before Run because Run works through the objects created by the factory
			// methods below.
			Init();
			Run (a_aszArgs, drvlet.Resources.Strings.ResourceManager);
		}




/// <summary>
/// Create the settings classes
/// </summary>
		protected override void CreateSettings (out Settings a_settingsConfig,
																						out Settings a_settingsDriverext)
		{
			// Each Initialize replaces the static Interface, so it has to run before that
			// Interface is handed back.
			SettingsConfig.Initialize();
			a_settingsConfig = SettingsConfig.Interface;

			SettingsDriverext.Initialize();
			a_settingsDriverext = SettingsDriverext.Interface;
		}


/// <summary>
/// Create the about class
/// </summary>
		protected override global::drvletcore.About CreateAbout()
		{
			return new drvlet.About();
		}


/// <summary>
/// Create the install class
/// </summary>
		protected override global::drvletcore.Install CreateInstall()
		{
			return new drvlet.Install();
		}


/// <summary>
/// Create the uninstall class
/// </summary>
		protected override global::drvletcore.UnInstall CreateUnInstall()
		{
			return new drvlet.UnInstall();
		}


/// <summary>
/// Create the user interface class
/// </summary>
		protected override global::drvletcore.App CreateApp()
		{
			return new drvlet.App();
		}


/// <summary>
/// Create the casper class
/// </summary>
		protected override global::drvletcore.Driverext CreateDriverext()
		{
			return new drvlet.Driverext();
		}


/// <summary>
/// Create the hippo class
/// </summary>
		protected override global::drvletcore.Lexexe CreateLexexe()
		{
			// The task handler that drives the LZW conversion in NoHipEntry.
			return new drvlet.Lexexe();
		}
	} // ProgramCore
} //

using drvletcore; // NoHipFullImage, Oslib etc.

namespace drvlet
{
	/// <summary>
	/// The driver extension needs no settings of its own, so it has an empty settings set.
	/// </summary>
	public class SettingsDriverext : drvletcore.Settings
	{

// Create
// ------
//
		public static new void Initialize ()
		{
			// Replaces the placeholder with a new empty instance.
			Interface = new drvlet.SettingsDriverext();
		} // Initialize


// Properties
// ----------
//
		public new static SettingsDriverext Interface	{ get; private set; } = new SettingsDriverext();
	} // SettingsDriverext
} // drvlet

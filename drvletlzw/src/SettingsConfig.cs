using System;
using drvletcore; // NoHipFullImage, Oslib etc.

namespace drvlet
{
	/// <summary>
	/// Configuration settings: a settings-dialog flag, the selected profile and the
	/// profileappchanges flag.
	/// </summary>
	class SettingsConfig : drvletcore.Settings
	{

// Create
// ------
//
		public static new void Initialize ()
		{
			// A new instance replaces the placeholder, and the settings are added to this new
			// Interface.
			Interface = new drvlet.SettingsConfig();

// show settings Dialog?
			ShowSettings = new drvletcore.SettingTypeBool ("showsettings", true, false);
			Interface.Add (ShowSettings);

// profile id
			ProfileId = new drvletcore.SettingTypeString ("profileid", "Color Perfect Page Document", false, true);
			Interface.Add (ProfileId);

			ProfileAppChanges = new drvletcore.SettingTypeBool ("profileappchanges", true, false);
			Interface.Add (ProfileAppChanges);
		} // Initialize



// Validate
// --------
//
/// <summary>
/// Validate settings for consistency
/// </summary>
/// <param name="a_blStartingScan">start of scanjob</param>
/// <param name="a_blWantErrors">true =  error details will be generated</param>
/// <param name="a_szErrorText">details on validator result</param>
/// <returns>true if valid</returns>
		public override bool Validate (bool a_blStartingScan, bool a_blWantErrors, out string a_szErrorText)
		{
			ValidateInit (a_blWantErrors);
	
// check if profileid is selected 
			if (!a_blStartingScan)
			{
			 if (!ProfileId.ValidateIsNotBlank (false))
			 {
				 ValidateAdd (FormResources.String ("SettingsErrorProfileNotSelected", null), "no profiles");
			 }
			}

		return ValidateEnd (out a_szErrorText);
		} // Validate


// Properties
// ----------
//
		public new static SettingsConfig Interface	{ get; private set; } = new SettingsConfig();

		/// <summary>
		/// The placeholder values keep these properties non-null until Initialize replaces them.
		/// </summary>
		public new static SettingTypeBool			ShowSettings	{ get; private set; } = new SettingTypeBool ("", false, false);

		public new static SettingTypeString		ProfileId			{ get; private set; } = new SettingTypeString ("", "", false, true);

		public new static SettingTypeBool			ProfileAppChanges	{ get; private set; } = new SettingTypeBool ("", false, false);

	} // SettingsConfig
} // drvlet

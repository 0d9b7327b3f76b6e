/*
 * Holds driver-supplied settings (serial number, model directory and FADGI capabilities) in a
 * drvletcore.Settings singleton. Initialize must run before use: it creates Interface, replaces
 * each property with a named setting whose default is empty or false, and registers it with
 * Interface.Add. Validate reports an error only when a scan is starting and no FADGI type has been
 * stored.
 */
using drvletcore;

using System;

namespace drvlet
{
    public class SettingsDriverext : drvletcore.Settings
    {
        // static ---------------------------------------------------------

        public static void Initialize()
        {
            // create the singleton interface
            Interface = new SettingsDriverext();

            SerialNumber         = new drvletcore.SettingTypeString ("serialnumber","",false, false);
            Interface.Add (SerialNumber);

            ModelDir             = new drvletcore.SettingTypeString ("modledir","",false, false);
            Interface.Add (ModelDir);

            // fadgi type like 'sheet' or 'flatbed'
            FadgiType            = new drvletcore.SettingTypeString ("fadgitype","",false, false);
            Interface.Add (FadgiType);

            FadgiStreamDual      = new drvletcore.SettingTypeBool ("fadgistreamdual",false,false);
            Interface.Add (FadgiStreamDual);

            FadgiStreamMulti     = new drvletcore.SettingTypeBool ("fadgistreammulti",false,false);
            Interface.Add (FadgiStreamMulti);

        }

        // instance ------------------------------------------------------

        public override bool Validate(bool a_blStartingScan, bool a_blWantErrors, out string a_szErrorText)
        {
            base.ValidateInit (a_blWantErrors);

            // delay FADGI validation until a scan is starting
            if (a_blStartingScan && string.IsNullOrEmpty (FadgiType.Value))
            {
                base.ValidateAdd (drvletcore.FormResources.String ("SettingsErrorFadgiNotSupported"), "no FADGI support");
            }

            return base.ValidateEnd (out a_szErrorText);
        }

        // properties ---------------------------------------------------------

        // singleton
        public static SettingsDriverext Interface { get; private set; } = new SettingsDriverext();

        /// <summary>
        /// Unlike SettingsConfig, these setters are public, so other code can replace a setting
        /// object after Initialize has registered the original.
        /// </summary>
        public static SettingTypeString SerialNumber { get; set; } = new SettingTypeString ("", "", false, true);

        public static SettingTypeString ModelDir { get; set; } = new SettingTypeString ("", "", false, true);

        public static SettingTypeString FadgiType { get; set; } = new SettingTypeString("", "", false, true);

        public static SettingTypeBool FadgiStreamDual { get; set; } = new SettingTypeBool("", false, false);

        public static SettingTypeBool FadgiStreamMulti { get; set; } = new SettingTypeBool("", false, false);
    }
}

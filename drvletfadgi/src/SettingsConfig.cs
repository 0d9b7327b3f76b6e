/*
 * Holds this driver's scan settings as a drvletcore.Settings singleton and checks them before use.
 * Initialize must run first: it replaces Interface and every setting property with named settings
 * that carry their defaults, and registers each one with Interface.Add. Validate then reads those
 * properties through the base class's ValidateInit, ValidateAdd and ValidateEnd sequence and
 * returns the base result and error text.
 */
using drvletcore;

using System;

namespace drvlet
{
    class SettingsConfig : drvletcore.Settings
    {
        /// <summary>
        /// Validate treats this value as an unset resolution; Initialize stores 300 by default, so
        /// -1 appears only when another value is written.
        /// </summary>
        public const int ResolutionUnknown = -1;

        // static ---------------------------------------------------------

        public static void Initialize()
        {
            // Interface is created first because each Add below registers on this new object.
            Interface = new SettingsConfig();

            ShowSettings         = new drvletcore.SettingTypeBool ("showsettings",true,false);
            Interface.Add (ShowSettings);

            // profiles
            ProfileId            = new drvletcore.SettingTypeString ("profileid","Color Perfect Page Document",false, true);
            Interface.Add (ProfileId);


            ProfileAppChanges    = new drvletcore.SettingTypeBool ("profileappchanges",true,false);
            Interface.Add (ProfileAppChanges);

            // quantitative
            ImagesPerSide        = new drvletcore.SettingTypeInt ("imagesperside",0,false);
            // The default 0 is ImagesPerSideType.One, so Validate's Unknown check fails only once
            // the value becomes -1.
            Interface.Add (ImagesPerSide);

            Document             = new drvletcore.SettingTypeBool ("document",true,false);
            Interface.Add (Document);

            Resolution           = new drvletcore.SettingTypeInt ("resolution",300,false);
            Interface.Add (Resolution);

            Compressed           = new drvletcore.SettingTypeBool ("compressed",false,true);
            Interface.Add (Compressed);

            // The default 'prophotorgb' is one of the three values Validate accepts.
            Format = new drvletcore.SettingTypeString ("format","prophotorgb",true,false);
            Interface.Add (Format);
        }
        // instance ------------------------------------------------------

        public override bool Validate(bool a_blStartingScan, bool a_blWantErrors, out string a_szErrorText)
        {
            // ValidateInit comes first and ValidateEnd last; the checks in between only add
            // messages and never return early, so several errors can be reported together.
            base.ValidateInit (a_blWantErrors);

            // the profile is checked while editing, the package when starting a scan
            if (! a_blStartingScan)
            {
                // A blank profile id is reported only outside scan start; at scan start the
                // package check takes its place.
                if (! ProfileId.ValidateIsNotBlank(false))
                {
                    base.ValidateAdd (drvletcore.FormResources.String ("SettingsErrorProfileNotSelected"), "no profiles");
                }
            }
            else if (! Drvlet.HaveSerialNumberPackage)
            {
                base.ValidateAdd (drvlet.Resources.Strings.SettingsErrorPackage, "no configuration package for the scanner");
            }

            if (ImagesPerSide.Value == (int)ImagesPerSideType.Unknown)
            {
                string szError = string.Format (drvlet.Resources.Strings.SettingsErrorDrvlet, drvlet.Resources.Strings.ImagespersideLabel);
                base.ValidateAdd (szError, "images per side is not set");
            }

            // more specific message
            string szFormat = Format.Value;
            // The comparison is exact and case-sensitive, so 'AdobeRGB' fails.
            if ((szFormat != "adobergb")
            &&  (szFormat != "prophotorgb")
            &&  (szFormat != "grayscale"))
            {
                string szError = string.Format (drvlet.Resources.Strings.SettingsErrorDrvlet, drvlet.Resources.Strings.FormatLabel);
                base.ValidateAdd (szError, "invalid format: " + Format.Value);
            }

            // more specific message
            if (Resolution.Value == ResolutionUnknown)
            {
                string szError = string.Format (drvlet.Resources.Strings.SettingsErrorDrvlet, drvlet.Resources.Strings.ResolutionLabel);
                base.ValidateAdd (szError, "resolution is not set");
            }

            return base.ValidateEnd (out a_szErrorText);
        }

        // properties ---------------------------------------------------------

        // singleton
        public static SettingsConfig Interface { get; private set; } = new SettingsConfig();

        /// <summary>
        /// These initial values have empty names and are not added to Interface; Initialize
        /// replaces them, and the private setters stop other classes from replacing them.
        /// </summary>
        public static SettingTypeBool ShowSettings { get; private set; } = new SettingTypeBool("", false, false);

        // the profile we will use
        public static SettingTypeString ProfileId { get; private set; } = new SettingTypeString("", "", false, true);

        // update the app configuration for the current profile
        public static SettingTypeBool ProfileAppChanges { get; private set; } = new SettingTypeBool("", false, false);

        // images per side
        public static SettingTypeInt ImagesPerSide { get; private set; } = new SettingTypeInt("", 0, false);

        // document or picture workflow
        public static SettingTypeBool Document { get; private set; } = new SettingTypeBool("", false, false);

        // dpi
        public static SettingTypeInt Resolution { get; private set; } = new SettingTypeInt("", 0, false);

        // compressed or standard scan
        public static SettingTypeBool Compressed { get; private set; } = new SettingTypeBool("", false, false);

        // format tag
        public static SettingTypeString Format { get; private set; } = new SettingTypeString("", "", false, true);

        // enum ---------------------------------------------------------------

        public enum ImagesPerSideType
        {
            /// <summary>
            /// -1 marks an unset value, and One is 0, the default Initialize stores.
            /// </summary>
            Unknown=-1,
            One=0,
            TwoBefore,
            TwoAfter,
            MultiBefore,
            MultiAfter
        }
    }
}

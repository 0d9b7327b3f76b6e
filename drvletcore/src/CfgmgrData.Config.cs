/*
 * Holds one config record, either parsed from an XML string or built from explicit values, and
 * sends it to a CfgmgrData instance. The XML constructor reads the top-level fields, then an "app"
 * section whose apptype sets AppConfigType, then a "driverext" section whose key sets
 * IpConfigType. The ButtonAllowed, AppKeyUsed, AppSettingsUsed, AppArgsAllowed, IpKeyUsed and
 * IpSettingsUsed flags are derived from those two types, and they decide which fields Add and
 * Update send and which fields Equals compares. Add and Update first check Valid, then send the
 * config, its app settings, its driverext settings and a save, in that order, and stop at the
 * first reply that is not a success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace drvletcore
{
	/// <summary>
	/// Every property has a public setter, so Valid and the derived flags are worked out on each
	/// read and never cached; changing AppConfigType or IpConfigType at once changes what Add,
	/// Update and Equals treat as relevant.
	/// </summary>
	public class CfgmgrDataConfig
	{
		/// <summary>
		/// Undefined is the zero value, so an unset ConfigType, and an app section whose apptype is
		/// not recognised, both end up Undefined, which Valid rejects for the app type and for the
		/// driverext type.
		/// </summary>
		public enum ConfigType
		{
			Undefined = 0,
			None = 1,
			Drvlet = 2,
			Program = 3,
			Default = 4,
		}

		/// <summary>
		/// Button stays 0 unless the XML has button "true" and an index that parses as a
		/// non-negative integer; an index of "0" also gives NonButtonNumber, so it reads as no
		/// button.
		/// </summary>
		public const int NonButtonNumber = 0;
		public const int NeedButtonNumber = Int32.MaxValue;

		/// <summary>
		/// Valid rejects a Name longer than this; a name of exactly 75 characters passes.
		/// </summary>
		public const int MaxNameLength = 75;
		/// <summary>
		/// Only Program configs, the one type for which AppArgsAllowed is true, are held to this
		/// limit; other types ignore AppArgs in Valid.
		/// </summary>
		public const int MaxAppArgs = 256;

		/// <summary>
		/// App-specific values are read from the extracted "app" section string and driverext
		/// values from the "driverext" section string, not from the whole document.
		/// </summary>
		public	CfgmgrDataConfig(
			string						a_szXml,
			bool						a_blMakeCopy = false
			)
		{
			//  the xml could be from the original owner, get a copy; the resulting copy is the client's responsibility
			if (a_blMakeCopy)
			{
				// With a copy requested, a null input becomes "", so later lookups get a string;
				// without it, the reference is stored exactly as given, possibly null.
				this.Xml = (a_szXml ?? "");
			}
			else
			{
				this.Xml = a_szXml;
			}

			//------------------------------------------------------------
			int						l_iButton = 0;

			string					l_szDriver;
			string					l_szDriverext;

			//
			//  get the key
			//
			this.Key = Oslib.XmlGetContent(this.Xml, "key", "");

			//
			//  get the name
			//
			this.Name = CfgmgrDataLanguage.GetValue(this.Xml, "value", "", "");

			//
			//  get the settings element
			//
			this.CfgSettings = Oslib.XmlGetContent(this.Xml, "settings", "");

			//
			// get the button
			//
			l_iButton = CfgmgrDataConfig.NonButtonNumber;
			// Example: button "true" with index "3" gives Button 3; index "abc" or "-1" gives 0; a
			// missing button element, or any value other than exactly "true", also gives 0.
			if (Oslib.XmlGetContent(this.Xml, "button", "") == "true")
			{
				String		l_szButtonIndex;

				l_szButtonIndex = Oslib.XmlGetContent(this.Xml, "index", "");

				// A negative index such as "-2" parses successfully but is still forced back to
				// NonButtonNumber, so Button is never negative after parsing.
				if (!Int32.TryParse(l_szButtonIndex, out l_iButton) || (l_iButton < 0))
				{
					l_iButton = CfgmgrDataConfig.NonButtonNumber;
				}
			}
			this.Button = l_iButton;

			//
			// get the graphic
			//
			this.Graphic = Oslib.XmlGetContent(this.Xml, "graphic", "");

			//
			//  get the driver element
			//
			l_szDriver = Oslib.XmlGetContent(this.Xml, "app", "");

			//
			//  get the type
			//
			switch (Oslib.XmlGetContent(l_szDriver, "apptype", ""))
			{
				// A switch on a string matches exactly and is case-sensitive, so "Drvlet" or
				// "program " would fall through to the default branch.
				case "drvlet":
					//  get the config type
					this.AppConfigType = CfgmgrDataConfig.ConfigType.Drvlet;

					//
					//  get the drvlet key
					//
					this.AppKey = Oslib.XmlGetContent(l_szDriver, "key", "");

					//  drvlet programs don't have arguments
					this.AppArgs = "";
					break;

				case "program":
					//  get the config type
					this.AppConfigType = CfgmgrDataConfig.ConfigType.Program;

					//
					//  get the program key
					//
					this.AppKey = Oslib.XmlGetContent(l_szDriver, "key", "");

					//
					//  get the arguments
					//
					this.AppArgs = Oslib.XmlGetContent(l_szDriver, "arguments", "");
					break;

				case "default":
					//  get the config type
					this.AppConfigType = CfgmgrDataConfig.ConfigType.Default;

					//
					//  get the default key
					//
					this.AppKey = Oslib.XmlGetContent(l_szDriver, "key", "");

					//  defaults don't have arguments
					this.AppArgs = "";
					break;

				// An unknown or missing apptype leaves the type Undefined with an empty key and
				// arguments, so Valid is false and Apptype is null, and Add and Update refuse to
				// send this config.
				default:
					Oslib.LogError("unsupported type: " + Oslib.XmlGetContent(l_szDriver, "type", ""));

					this.AppConfigType = CfgmgrDataConfig.ConfigType.Undefined;
					this.AppKey = "";
					this.AppArgs = "";
					break;
			}

			//
			//  get the app settings element
			//
			this.AppSettings = Oslib.XmlGetContent(l_szDriver, "settings", "").Trim();

			//------------------------------------------------------------
			//
			//  get the driverext element
			//
			l_szDriverext = Oslib.XmlGetContent(this.Xml, "driverext", "");

			//
			//  get the drvlet key
			//
			this.IpKey = Oslib.XmlGetContent(l_szDriverext, "key", "");
			// The driverext type depends only on whether its key is null or empty: no key gives
			// None and any key gives Drvlet, so parsing never yields Undefined, Program or Default
			// here.
			if (String.IsNullOrEmpty(this.IpKey))
			{
				this.IpConfigType = CfgmgrDataConfig.ConfigType.None;
			}
			else
			{
				//  get the config type
				this.IpConfigType = CfgmgrDataConfig.ConfigType.Drvlet;
			}

			// The settings are trimmed, like AppSettings, because Equals compares strings exactly
			// and leading or trailing whitespace would otherwise make two configs unequal.
			this.IpSettings = Oslib.XmlGetContent(l_szDriverext, "settings", "").Trim();
		}
		/// <summary>
		/// Stores each value as given, with no parsing and no null replacement; with every default,
		/// both types are Undefined, so the result fails Valid until the types and keys are set.
		/// </summary>
		public	CfgmgrDataConfig(
			string						a_szKey = "",
			string						a_szXml = "",
			string						a_szName = "",
			string						a_szGraphic = "",
			int							a_iButton = 0,
			string						a_szCfgSettings = "",
			CfgmgrDataConfig.ConfigType	a_configtypeApp = CfgmgrDataConfig.ConfigType.Undefined,
			string						a_szAppKey = "",
			string						a_szAppSettings = "",
			string						a_szAppArgs = "",
			CfgmgrDataConfig.ConfigType	a_configtypeIp = CfgmgrDataConfig.ConfigType.Undefined,
			string						a_szIpKey = "",
			string						a_szIpSettings = ""
			)
		{
			this.Key = a_szKey;
			this.Xml = a_szXml;
			this.Name = a_szName;
			this.Graphic = a_szGraphic;
			this.Button = a_iButton;
			this.CfgSettings = a_szCfgSettings;
			this.AppConfigType = a_configtypeApp;
			this.AppKey = a_szAppKey;
			this.AppSettings = a_szAppSettings;
			this.AppArgs = a_szAppArgs;
			this.IpConfigType = a_configtypeIp;
			this.IpKey = a_szIpKey;
			this.IpSettings = a_szIpSettings;
			return;
		}

		/// <summary>
		/// Null strings become "", so a Program config with null AppArgs fails Valid while its
		/// clone, with AppArgs "", passes; a null argument throws on the first property access.
		/// </summary>
		public static CfgmgrDataConfig Clone(CfgmgrDataConfig a_cfgmgrdataconfig)
		{
			return new CfgmgrDataConfig((a_cfgmgrdataconfig.Key ?? ""), (a_cfgmgrdataconfig.Xml ?? ""), (a_cfgmgrdataconfig.Name ?? ""), (a_cfgmgrdataconfig.Graphic ?? ""), a_cfgmgrdataconfig.Button, (a_cfgmgrdataconfig.CfgSettings ?? ""), a_cfgmgrdataconfig.AppConfigType, (a_cfgmgrdataconfig.AppKey ?? ""), (a_cfgmgrdataconfig.AppSettings ?? ""), (a_cfgmgrdataconfig.AppArgs ?? ""), a_cfgmgrdataconfig.IpConfigType, (a_cfgmgrdataconfig.IpKey ?? ""), (a_cfgmgrdataconfig.IpSettings ?? ""));
		}

		/// <summary>
		/// Model dir and model fall back to Oslib.CfgGetDrvlet values when empty, and that fallback
		/// is evaluated again for each call; a_blUseCurrentKey sends the current Key to the create
		/// call, otherwise "" is sent.
		/// </summary>
		public Core.Status Add(CfgmgrData a_cfgmgrdata, string a_szModeldir = "", string a_szModel = "", Boolean a_blUseCurrentKey = false)
		{
			String	l_szXml;

			Oslib.LogDebug("config add: " + this.Key);

			//
			//  make sure the config is valid
			//
			if (!this.Valid)
			{
				// Add reports a validation failure as Invalid, while Update reports the same case
				// as Failure.
				return Core.Status.Invalid;
			}

			//
			//  translate the apptype
			//
			String l_szApptype = this.Apptype;
			if (String.IsNullOrEmpty(l_szApptype))
			{
				return Core.Status.Failure;
			}
			
			//
			//	create the config
			//
			l_szXml = a_cfgmgrdata.CreateScannerConfig(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), !String.IsNullOrEmpty(a_szModel) ? a_szModel : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), this.Name, this.Graphic, (this.ButtonAllowed && (this.Button != CfgmgrDataConfig.NonButtonNumber)), this.CfgSettings, l_szApptype, this.AppKeyUsed ? this.AppKey : "", this.AppArgsAllowed ? this.AppArgs : "", this.IpKeyUsed ? this.IpKey : "", a_blUseCurrentKey ? this.Key : "");
			// The create call received only the fields the type uses: a Drvlet sends its key and
			// empty args, a Program sends its key and args, and the button flag is true only for
			// Drvlet or Program with Button not 0.
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to create config: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			//
			//  get the key
			//
			Key = Oslib.XmlGetContent(Oslib.XmlGetContent(l_szXml, "reportcreatescannerconfig", ""), "key", "");
			// Key is overwritten from the reportcreatescannerconfig reply before it is checked,
			// because the settings calls below address the new config through this.Key; a reply
			// with no key leaves Key empty and returns Failure.
			if (String.IsNullOrEmpty(Key))
			{
				Oslib.LogError("unable to get config key");
				return Core.Status.Failure;
			}

			//
			//  update the app settings
			//
			l_szXml = a_cfgmgrdata.SetScannerConfigAppSettings(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), !String.IsNullOrEmpty(a_szModel) ? a_szModel : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), this.Key, this.AppSettingsUsed ? this.AppSettings : "");
			// The call is made even for types without app settings, and in that case it passes ""
			// as the settings; steps that already succeeded are not undone here when this one
			// fails.
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to update config app settings: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			//
			//  update the ip settings
			//
			l_szXml = a_cfgmgrdata.SetScannerConfigDriverextSettings(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), !String.IsNullOrEmpty(a_szModel) ? a_szModel : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), this.Key, this.IpSettingsUsed ? this.IpSettings : "");
			// For IpConfigType None, IpSettingsUsed is false, so "" is sent instead of IpSettings.
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to update config ip settings: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			//
			//  save the changes
			//
			l_szXml = a_cfgmgrdata.SaveScanner(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), "", "");
			// The save receives only the model dir with empty other arguments, and it runs only
			// after the create call and both settings calls succeeded.
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to update config ip settings: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			Oslib.LogDebug("config added");
			return Core.Status.Success;
		}
		/// <summary>
		/// Follows the same sequence as Add but updates the config named by the current Key and
		/// never replaces Key from the reply, so Key must already identify an existing config.
		/// </summary>
		public Core.Status Update(CfgmgrData a_cfgmgrdata, string a_szModeldir = "", string a_szModel = "")
		{
			String	l_szXml;

			Oslib.LogDebug("config save: " + this.Key);

			//
			//  make sure the config is valid
			//
			if (!this.Valid)
			{
				return Core.Status.Failure;
			}

			//
			//  translate the apptype
			//
			String l_szApptype = this.Apptype;
			if (String.IsNullOrEmpty(l_szApptype))
			{
				return Core.Status.Failure;
			}
			
			//
			//	update the config
			//
			l_szXml = a_cfgmgrdata.UpdateScannerConfig(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), !String.IsNullOrEmpty(a_szModel) ? a_szModel : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), this.Key, this.Name, this.Graphic, (this.ButtonAllowed && (this.Button != CfgmgrDataConfig.NonButtonNumber)), this.CfgSettings, l_szApptype, this.AppKeyUsed ? this.AppKey : "", this.AppArgsAllowed ? this.AppArgs : "", this.IpKeyUsed ? this.IpKey : "");
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to save config: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			//
			//  update the app settings
			//
			//  update the config
			//
			l_szXml = a_cfgmgrdata.SetScannerConfigAppSettings(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), !String.IsNullOrEmpty(a_szModel) ? a_szModel : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), this.Key, this.AppSettingsUsed ? this.AppSettings : "");
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to update config app settings: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			//
			//  update the ip settings
			//
			//  update the config
			//
			l_szXml = a_cfgmgrdata.SetScannerConfigDriverextSettings(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), !String.IsNullOrEmpty(a_szModel) ? a_szModel : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.model), this.Key, this.IpSettingsUsed ? this.IpSettings : "");
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to update config ip settings: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			//
			//  save the changes
			//
			l_szXml = a_cfgmgrdata.SaveScanner(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), "", "");
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to update config ip settings: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			Oslib.LogDebug("config save");
			return Core.Status.Success;
		}

		/// <summary>
		/// Runs no Valid check; only Key and the model dir are used, and Key is passed through
		/// unchanged, even when empty.
		/// </summary>
		public Core.Status Delete(CfgmgrData a_cfgmgrdata, string a_szModeldir = "")
		{
			String	l_szXml;

			Oslib.LogDebug("config delete: " + this.Key);

			l_szXml = a_cfgmgrdata.DeleteScannerConfig(!String.IsNullOrEmpty(a_szModeldir) ? a_szModeldir : Oslib.CfgGetDrvlet(Oslib.CfgDrvlet.modeldir), this.Key);
			if (!Oslib.XmlIsStatusSuccess(l_szXml))
			{
				Oslib.LogError("unable to delete config: " + this.Key);
				return Core.StatusFromReply(l_szXml);
			}

			Oslib.LogDebug("config deleted");
			return Core.Status.Success;
		}

		/// <summary>
		/// This overload takes a CfgmgrDataConfig; calls made through object still use the
		/// inherited Equals. Xml is never compared, and a gated field such as AppArgs is compared
		/// only when both sides agree its flag is true.
		/// </summary>
		public bool	Equals(CfgmgrDataConfig	a_cfgmgrdataconfig)
		{
			//
			//  check for null
			//
			if (a_cfgmgrdataconfig == null)
			{
				return false;
			}
			//
			//  check each element one at a time
			//
			if (String.Equals(this.Key, a_cfgmgrdataconfig.Key)
				&& String.Equals(this.Name, a_cfgmgrdataconfig.Name)
				&& String.Equals(this.Graphic, a_cfgmgrdataconfig.Graphic)
				&& (this.ButtonAllowed == a_cfgmgrdataconfig.ButtonAllowed)
				)
			{
				//  only check button when it's valid
				if (this.ButtonAllowed && (this.Button != a_cfgmgrdataconfig.Button))
				{
					// Example: two configs of type Default, whose ButtonAllowed is false, compare
					// equal even when Button is 2 on one side and 5 on the other.
					return false;
				}

				//
				//  continue checking
				//
				if (String.Equals(this.CfgSettings, a_cfgmgrdataconfig.CfgSettings)
					&& (this.AppConfigType == a_cfgmgrdataconfig.AppConfigType)
					&& (this.AppKeyUsed == a_cfgmgrdataconfig.AppKeyUsed)
					)
				{
					//  only check app key when it's valid
					if (this.AppKeyUsed && !String.Equals(this.AppKey, a_cfgmgrdataconfig.AppKey))
					{
						return false;
					}

					//
					//  continue checking
					//
					if ((this.AppSettingsUsed == a_cfgmgrdataconfig.AppSettingsUsed))
					{
						//  only check app settings when it's valid
						if (this.AppSettingsUsed && !String.Equals(this.AppSettings, a_cfgmgrdataconfig.AppSettings))
						{
							return false;
						}

						//
						//  continue checking
						//
						if ((this.AppArgsAllowed == a_cfgmgrdataconfig.AppArgsAllowed))
						{
							//  only check app arguments when they're valid
							if (this.AppArgsAllowed && !String.Equals(this.AppArgs, a_cfgmgrdataconfig.AppArgs))
							{
								// Example: two Drvlet configs that differ only in AppArgs are
								// equal, because AppArgsAllowed is false for Drvlet.
								return false;
							}

							//
							//  continue checking
							//
							if ((this.IpConfigType == a_cfgmgrdataconfig.IpConfigType)
								&& (this.IpKeyUsed == a_cfgmgrdataconfig.IpKeyUsed)
								)
							{ 
								//  only check ip key when it's valid
								if (this.IpKeyUsed && !String.Equals(this.IpKey, a_cfgmgrdataconfig.IpKey))
								{
									return false;
								}

								//
								//  continue checking
								//
								if ((this.IpSettingsUsed == a_cfgmgrdataconfig.IpSettingsUsed))
								{
									//  only check ip settings when it's valid
									if (this.IpSettingsUsed && !String.Equals(this.IpSettings, a_cfgmgrdataconfig.IpSettings))
									{
										return false;
									}

									//
									//  all tests passed
									//
									return true;
								}
							}
						}
					}
				}
			}

			//
			//  must not be equal
			//
			return false;
		}

		//
		//  complex gets and sets
		//
		public string Key { get; set; }
		public string Xml { get; set; }
		public string Name { get; set; }
		public string Graphic { get; set; }
		/// <summary>
		/// The base64 Graphic string is decoded on every read, so each access produces a new
		/// conversion and nothing is cached.
		/// </summary>
		public System.Drawing.Image GraphicImage
		{
			get
			{
				return OslibConvert.ImageFromBase64(this.Graphic);
			}
		}
		public int Button { get; set; }
		public string CfgSettings { get; set; }
		public CfgmgrDataConfig.ConfigType	AppConfigType { get; set; }
		public string AppKey { get; set; }
		public string AppSettings { get; set; }
		public string AppArgs { get; set; }
		public CfgmgrDataConfig.ConfigType	IpConfigType { get; set; }
		public string IpKey { get; set; }
		public string IpSettings { get; set; }

		/// <summary>
		/// Taken together, the flag properties map types to fields: a Drvlet uses a button, a key
		/// and settings; a Program uses a button, a key and args; a Default uses only a key. The
		/// trailing log is reached only for values outside the enum, such as (ConfigType)7.
		/// </summary>
		public Boolean ButtonAllowed
		{
			get
			{
				switch (this.AppConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
					case CfgmgrDataConfig.ConfigType.Default:
						return false;

					//  these types support buttons
					case CfgmgrDataConfig.ConfigType.Drvlet:
					case CfgmgrDataConfig.ConfigType.Program:
						return true;
				}

				Oslib.LogError("*** app type not implmented ***: " + AppConfigType.ToString());
				return false;
			}
		}
		/// <summary>
		/// Default also uses a key, so AppIpAvailable and Valid both expect AppKey to be set for
		/// it.
		/// </summary>
		public bool AppKeyUsed
		{
			get
			{
				switch (this.AppConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
						return false;

					//  these types use keys
					case CfgmgrDataConfig.ConfigType.Drvlet:
					case CfgmgrDataConfig.ConfigType.Program:
					case CfgmgrDataConfig.ConfigType.Default:
						return true;
				}

				Oslib.LogError("*** app type not implmented ***: " + AppConfigType.ToString());
				return false;
			}
		}
		/// <summary>
		/// Only a Drvlet app carries app settings; for every other type, Add and Update send "" as
		/// the settings.
		/// </summary>
		public bool AppSettingsUsed
		{
			get
			{
				switch (this.AppConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
					case CfgmgrDataConfig.ConfigType.Program:
					case CfgmgrDataConfig.ConfigType.Default:
						return false;

					//  these types support settings
					case CfgmgrDataConfig.ConfigType.Drvlet:
						return true;
				}

				Oslib.LogError("*** app type not implmented ***: " + AppConfigType.ToString());
				return false;
			}
		}
		/// <summary>
		/// Only a Program app carries arguments, and only it is held to the MaxAppArgs limit in
		/// Valid.
		/// </summary>
		public bool AppArgsAllowed
		{
			get
			{
				switch (this.AppConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
					case CfgmgrDataConfig.ConfigType.Drvlet:
					case CfgmgrDataConfig.ConfigType.Default:
						return false;

					//  these types arguments
					case CfgmgrDataConfig.ConfigType.Program:
						return true;
				}

				Oslib.LogError("*** app type not implmented ***: " + AppConfigType.ToString());
				return false;
			}
		}
		/// <summary>
		/// Only a Drvlet driverext has a key; Program and Default are rejected by Valid for the
		/// driverext anyway.
		/// </summary>
		public bool	IpKeyUsed
		{
			get
			{
				switch (this.IpConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
						return false;

					//  these types use keys
					case CfgmgrDataConfig.ConfigType.Drvlet:
						return true;

					case CfgmgrDataConfig.ConfigType.Program:
					case CfgmgrDataConfig.ConfigType.Default:
						return false;
				}

				Oslib.LogError("*** ip type not implmented ***: " + IpConfigType.ToString());
				return false;
			}
		}
		/// <summary>
		/// This has the same table as IpKeyUsed, so driverext settings are sent and compared only
		/// for a Drvlet driverext.
		/// </summary>
		public bool	IpSettingsUsed
		{
			get
			{
				switch (this.IpConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
						return false;

					//  these types support settings
					case CfgmgrDataConfig.ConfigType.Drvlet:
						return true;

					case CfgmgrDataConfig.ConfigType.Program:
					case CfgmgrDataConfig.ConfigType.Default:
						return false;
				}

				Oslib.LogError("*** ip type not implmented ***: " + IpConfigType.ToString());
				return false;
			}
		}

		/// <summary>
		/// The checks run in order, and the first one that fails logs a message and returns false;
		/// Add and Update rely on this to send only a Drvlet, Program or Default app type.
		/// </summary>
		public Boolean Valid
		{
			get
			{
				//
				//  name must have a value
				//
				if (String.IsNullOrEmpty(this.Name))
				{
					Oslib.LogDebug("name not filled in");
					return false;
				}

				//  make sure the name isn't too long
				if (this.Name.Length > CfgmgrDataConfig.MaxNameLength)
				{
					Oslib.LogDebug("name too long");
					return false;
				}

				//
				//  button is optional
				//

				//
				//  app type is required
				//
				switch (this.AppConfigType)
				{
					// These three types all need a non-empty key; an AppKey of "" is rejected
					// here.
					case CfgmgrDataConfig.ConfigType.Drvlet:
					case CfgmgrDataConfig.ConfigType.Program:
					case CfgmgrDataConfig.ConfigType.Default:
						//
						//  make sure the key is properly set
						//
						if (String.Equals(this.AppKey, ""))
						{
							Oslib.LogError("key not properly set: " + AppKey);
							return false;
						}
						break;

					default:
						Oslib.LogError("*** app type not implmented ***: " + AppConfigType.ToString());
						return false;

					// The order of case labels has no effect in C#, so Undefined and None land
					// here and not in the default branch.
					case CfgmgrDataConfig.ConfigType.Undefined:
					case CfgmgrDataConfig.ConfigType.None:
						Oslib.LogError("app key not valid: " + AppConfigType.ToString());
						return false;
				}

				//
				//  settings are optional
				//

				//
				//  arguments are optional
				//
				if (this.AppArgsAllowed)
				{
					//
					//  make sure arguments isn't null
					//
					if (AppArgs == null)
					{
						// A Program config with null AppArgs fails here; other types skip the
						// argument checks entirely, even with a very long AppArgs.
						Oslib.LogDebug("app args not filled in");
						return false;
					}

					//
					//  make sure the arguments aren't too long
					//
					if (this.AppArgs.Length > CfgmgrDataConfig.MaxAppArgs)
					{
						Oslib.LogDebug("app args too long");
						return false;
					}
				}

				//
				//  driverext is optional
				//

				//
				//  driverext type is optional
				//
				switch (this.IpConfigType)
				{
					// Undefined fails, so a config built with the field-by-field constructor must
					// have IpConfigType set explicitly, for example to None with an IpKey of "".
					case CfgmgrDataConfig.ConfigType.Undefined:
						//  not properly initialized
						Oslib.LogError("ip type not properly set: " + IpConfigType.ToString());
						return false;

					case CfgmgrDataConfig.ConfigType.None:
						//  key is irrelevant but must be empty
						if (!String.Equals(this.IpKey, ""))
						{
							Oslib.LogError("key not properly set: " + IpKey);
							return false;
						}
						break;

					case CfgmgrDataConfig.ConfigType.Drvlet:
						//
						//  make sure the key is properly set
						//
						if (String.Equals(this.IpKey, ""))
						{
							Oslib.LogError("key not properly set: " + IpKey);
							return false;
						}
						break;

					case CfgmgrDataConfig.ConfigType.Program:
					case CfgmgrDataConfig.ConfigType.Default:
						//  none of these ip types are supported
						Oslib.LogError("ip type not properly set: " + IpConfigType.ToString());
						return false;

					default:
						//  type is not implemented
						Oslib.LogError("*** ip type not implmented ***: " + IpConfigType.ToString());
						return false;
				}
				//  settings are optional

				return true;
			}
		}

		/// <summary>
		/// A Drvlet app key is searched for in the drvlet list, while Program and Default keys are
		/// searched for in the program list; each scan is linear and stops at the first Key match.
		/// A list that is scanned and is null throws, but a list that is not scanned may be null.
		/// </summary>
		public bool	AppIpAvailable(List<CfgmgrDataDrvlet> a_lcfgmgrdatadrvlet, List<CfgmgrDataProgram> a_lcfgmgrdataprogram)
		{
			Boolean		l_blAppFound = false;

			//
			//  find the app associated with the key
			//
			switch (this.AppConfigType)
			{
				case CfgmgrDataConfig.ConfigType.Undefined:
				case CfgmgrDataConfig.ConfigType.None:
					Oslib.LogError("app type not properly set: " + AppConfigType.ToString());
					break;

				case CfgmgrDataConfig.ConfigType.Drvlet:
					foreach (CfgmgrDataDrvlet l_cfgmgrdatadrvlet in a_lcfgmgrdatadrvlet)
					{
						if (String.Equals(l_cfgmgrdatadrvlet.Key, AppKey))
						{
							l_blAppFound = true;
							break;
						}
					}
					break;

				case CfgmgrDataConfig.ConfigType.Program:
				case CfgmgrDataConfig.ConfigType.Default:
					foreach (CfgmgrDataProgram l_cfgmgrdataprogram in a_lcfgmgrdataprogram)
					{
						if (String.Equals(l_cfgmgrdataprogram.Key, AppKey))
						{
							l_blAppFound = true;
							break;
						}
					}
					break;

				default:
					Oslib.LogError("*** app type not implmented ***: " + AppConfigType.ToString());
					break;
			}

			//
			//  find the ip associated with the key
			//
			Boolean		l_blIpFound = false;
			switch(this.IpConfigType)
			{
				// With no driverext, the driverext side counts as found, so the result depends
				// only on the app lookup.
				case CfgmgrDataConfig.ConfigType.None:
					//  always found
					l_blIpFound = true;
					break;

				case CfgmgrDataConfig.ConfigType.Drvlet:
					foreach (CfgmgrDataDrvlet l_cfgmgrdatadrvlet in a_lcfgmgrdatadrvlet)
					{
						if (String.Equals(l_cfgmgrdatadrvlet.Key, IpKey))
						{
							l_blIpFound = true;
							break;
						}
					}
					break;

				case CfgmgrDataConfig.ConfigType.Program:
				case CfgmgrDataConfig.ConfigType.Default:
					Oslib.LogError("ip type not properly set: " + IpConfigType.ToString());
					break;

				// Undefined leaves the driverext side as not found without logging, so the method
				// returns false.
				case CfgmgrDataConfig.ConfigType.Undefined:
					break;

				default:
					Oslib.LogError("*** ip type not implmented ***: " + IpConfigType.ToString());
					break;
			}

			// Both the app and the driverext must be found; example: a Program app whose key is in
			// the program list, with a Drvlet driverext whose key is missing from the drvlet list,
			// gives false.
			return (l_blAppFound && l_blIpFound);
		}

		//
		//  private methods
		//
		private string Apptype
		{
			// Returns the same strings the XML constructor matches on, so a parsed apptype maps
			// back to its original text; Undefined and None give null, which Add and Update report
			// as Failure.
			get
			{
				switch (this.AppConfigType)
				{
					case CfgmgrDataConfig.ConfigType.Drvlet:
						return "drvlet";

					case CfgmgrDataConfig.ConfigType.Program:
						return "program";

					case CfgmgrDataConfig.ConfigType.Default:
						return "default";
				}
				Oslib.LogError("unsupported type: " + AppConfigType.ToString());
				return null;
			}
		}
	};
}

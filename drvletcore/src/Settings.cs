/*
 * Base collection of settings, filled by a subclass through Add. Load, XML output, revert and save
 * are applied to each registered ISettingType in the order it was added. Overrides of Validate
 * follow three steps: ValidateInit clears the invalid flags and collected errors, each failed
 * check calls ValidateAdd, and ValidateEnd returns the result and the joined error text. The base
 * Validate makes no checks, so it always reports valid.
 */
#nullable enable

namespace drvletcore
{
    public class Settings : ISettings
    {
        public virtual bool Validate( bool a_blStartingScan
                                    , bool a_blWantErrors
                                    , out string a_szErrorText
                                    )
        {
            ValidateInit(a_blWantErrors);

            return ValidateEnd(out a_szErrorText);
        }

        /// <summary>
        ///  Load all the settings from xml
        /// </summary>
        public bool InitializeFromXml(string a_szXml, bool a_blValidate = true)
        {
            // With validation on, an empty list means no setting was registered; this is logged as
            // an error except for the lexexe drvlet, and false is returned. With a_blValidate
            // false, an empty list returns true.
            if (a_blValidate && m_ainterfacesettingList.Count < 1)
            {
                if (Oslib.GetCurrentDrvletType() != Oslib.DrvletType.lexexe)
                {
                    string szLogMsg = "no settings configured yet";

                    Oslib.LogError(szLogMsg);
                }

                return false;
            }

            foreach (ISettingType iter in m_ainterfacesettingList)
            {
                // Each setting receives the whole XML string; for the two shown setting types, an
                // element that is absent gives the default.
                iter.InitializeFromXml(a_szXml);
            }

            return true;
        }

        /// <summary>
        /// Get all the values in current settings as xml
        /// </summary>
        public string GetXml()
        {
            string szXml = "";

            foreach (ISettingType iter in m_ainterfacesettingList)
            {
                // Fragments are joined with no root element or separator, as in
                // "<a>true</a><b>5</b>", and a skipped default adds nothing.
                szXml += iter.GetXml();
            }

            return szXml;
        }

        /// <summary>
        /// Find a setting by it's xml id
        /// </summary>
        public ISettingType? Find(string a_szXmlId)
        {
            foreach (ISettingType iter in m_ainterfacesettingList)
            {
                // Ids are compared ordinally and case-sensitively; with duplicate ids, the first
                // one added is returned.
                if (iter.XmlId == a_szXmlId)
                {
                    return iter;
                }
            }

            return null;
        }

        /// <summary>
        /// Revert all settings back to their opening state
        /// </summary>
        public void Revert()
        {
            foreach (ISettingType iter in m_ainterfacesettingList)
            {
                iter.Revert();
            }
        }

        /// <summary>
        ///  Save all the current settings as the original or new default settings
        /// </summary>
        public void Save()
        {
            foreach (ISettingType iter in m_ainterfacesettingList)
            {
                iter.Save();
            }
        }

        /// <summary>
        /// is the Show Settings enabled
        /// </summary>
        public bool IsShowSettings
        {
            get
            {
                ISettingType? setting = Find("showsettings");

                // False when there is no "showsettings" setting or when it is not a
                // SettingTypeBool.
                if (setting != null && setting is SettingTypeBool showsetting)
                {
                    if (showsetting.Value)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        protected void Add(ISettingType a_settingtype)
        {
            m_ainterfacesettingList.Add(a_settingtype);
        }

        protected void ValidateInit(bool a_blWantErrors)
        {
            m_blWantErrors = a_blWantErrors;
            m_blValid = true;
            m_aszErrors.Clear();

            // reset all valid types to false
            foreach (ISettingType settingtype in m_ainterfacesettingList)
            {
                settingtype.Invalid = false;
            }
        }

        protected void ValidateAdd(string a_szErrorText, string a_szLogMsg)
        {
            m_blValid = false;

            // Without error collection the failure is still recorded, but nothing is logged or
            // kept, so ValidateEnd returns false with empty text.
            if (m_blWantErrors)
            {
                Oslib.LogError(a_szLogMsg);

                m_aszErrors.Add(a_szErrorText);
            }
        }

        protected bool ValidateEnd(out string a_szErrorText)
        {
            if (m_blValid)
            {
                a_szErrorText = "";

                return true;
            }

            a_szErrorText = "";

            if (m_blWantErrors)
            {
                // Errors are joined with CRLF; when there are any, a blank line and the
                // "SettingsError" resource text follow, so a single error "Bad path" gives "Bad
                // path\r\n\r\n" followed by that text.
                foreach (string iter in m_aszErrors)
                {
                    if (!String.IsNullOrEmpty(a_szErrorText))
                    {
                        a_szErrorText = a_szErrorText + "\r\n";
                    }

                    a_szErrorText = a_szErrorText + iter;
                }

                if (!String.IsNullOrEmpty(a_szErrorText))
                {
                    a_szErrorText = a_szErrorText + "\r\n\r\n";

                    a_szErrorText = a_szErrorText + FormResources.String("SettingsError");
                }
            }

            return false;
        }

        private readonly List<ISettingType> m_ainterfacesettingList = new ();
        private bool m_blValid = true;
        private readonly List<string> m_aszErrors = new ();

        //temporary values that make GUI and validation easier
        private bool m_blWantErrors;
    }
}

/*
 * Holds one boolean setting with three values: the XML default, the original value from the last
 * load or save, and the current Value. InitializeFromXml and Save set the original value, Revert
 * copies it into Value, and Changed compares the two. GetXml writes Value as a lowercase element
 * unless skipping was requested and Value equals the default.
 */
#nullable enable

namespace drvletcore
{
    public class SettingTypeBool : ISettingType
    {
        public string XmlId { get; set; } = "";
        private bool m_blValueOriginal;
        private readonly bool m_blXmlDefault;
        private readonly bool m_blXmlSkipIfDefault;

        public SettingTypeBool( string a_szXmlId
                              , bool a_blXmlDefault = false
                              , bool a_blXmlSkipIfDefault = false
                              )
        {
            XmlId = a_szXmlId;
            m_blXmlSkipIfDefault = a_blXmlSkipIfDefault;
            m_blXmlDefault = a_blXmlDefault;

            // After construction, Value holds the default and Invalid is false until
            // InitializeFromXml runs.
            m_blValueOriginal = m_blXmlDefault;

            Revert();
        }

        public void InitializeFromXml(string a_szXml)
        {
            string szContent = Oslib.XmlGetContent( a_szXml
                                                  , XmlId
                                                  , ""
                                                  , true
                                                  , ""
                                                  );

            // Missing or empty content falls back to the default.
            if (String.IsNullOrEmpty(szContent))
            {
                m_blValueOriginal = m_blXmlDefault;
            }
            else
            {
                // The default decides how unexpected text is read: with default true, "yes" and
                // "0" stay true and only "false" in any case turns the setting off; with default
                // false, "1" and "yes" stay false.
                if (m_blXmlDefault)
                {
                    // default is true, so anything but FALSE counts as true
                    m_blValueOriginal = !szContent.Equals("FALSE", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    // default is false, so only TRUE counts as true
                    m_blValueOriginal = szContent.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                }
            }

            // Revert discards any unsaved change to Value.
            Revert();
        }

        public string GetXml()
        {
            // doesn't get written into the XML, does not affect original usage
            if (m_blXmlSkipIfDefault && (Value == m_blXmlDefault))
            {
                return "";
            }

            // do this to enforce lowercase true and false
            string xmlValue = Value ? "true" : "false";

            return String.Format("<{0}>{1}</{0}>", XmlId, xmlValue);
        }

        public void Revert()
        {
            Value = m_blValueOriginal;

            Invalid = false;
        }

        public void Save()
        {
            m_blValueOriginal = Value;

            Invalid = false;
        }

        public bool Changed
        {
            get
            {
                return Value != m_blValueOriginal;
            }
        }

        public bool Invalid
        {
            get;
            set;
        }

        public bool Value
        {
            get; set;
        }
    }
}

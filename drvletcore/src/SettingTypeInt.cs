/*
 * Holds one integer setting with an XML default, an original value from the last load or save, and
 * the current Value. Revert, Save and Changed work on these the same way as SettingTypeBool.
 * ValidateInRange moves Value into a given range and marks the setting invalid when it had to
 * change it.
 */
#nullable enable

namespace drvletcore
{
    public class SettingTypeInt : ISettingType
    {
        public string XmlId { get; set; } = "";
        private int m_iValueOriginal;
        private readonly int m_iXmlDefault;
        private readonly bool m_blXmlSkipIfDefault;

        public SettingTypeInt( string a_szXmlId
                             , int a_iXmlDefault = 0
                             , bool a_blXmlSkipIfDefault = false
                             )
        {
            XmlId = a_szXmlId;
            m_blXmlSkipIfDefault = a_blXmlSkipIfDefault;
            m_iXmlDefault = a_iXmlDefault;

            m_iValueOriginal = m_iXmlDefault;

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

            if (String.IsNullOrEmpty(szContent))
            {
                m_iValueOriginal = m_iXmlDefault;
            }
            else
            {
                // Int32.TryParse uses the current culture and accepts surrounding whitespace and a
                // leading sign; text such as "12x", or a number outside the Int32 range, falls
                // back to the default.
                if (Int32.TryParse(szContent, out int iValue))
                {
                    m_iValueOriginal = iValue;
                }
                else
                {
                    m_iValueOriginal = m_iXmlDefault;
                }
            }

            Revert();
        }

        public string GetXml()
        {
            // doesn't get written into the XML, does not affect original usage
            if (m_blXmlSkipIfDefault && Value == m_iXmlDefault)
            {
                // A skipped element reads back as the default on the next load.
                return "";
            }

            // XmlId "timeout" with Value 30 gives "<timeout>30</timeout>".
            return String.Format("<{0}>{1}</{0}>", XmlId.ToString(), Value);
        }

        public void Revert()
        {
            Value = m_iValueOriginal;

            Invalid = false;
        }

        public void Save()
        {
            m_iValueOriginal = Value;

            Invalid = false;
        }

        /// <summary>
        /// An out-of-range Value is corrected in place: with min 1, max 10 and Value 15, Value
        /// becomes 10 (or the default when a_blUseDefault is set), Invalid becomes true and false
        /// is returned. An in-range value leaves Invalid as it was, so Settings.ValidateInit clears
        /// it first, and the default itself is never checked against the range.
        /// </summary>
        public bool ValidateInRange(int a_iMin, int a_iMax, bool a_blUseDefault = false)
        {
            if (Value < a_iMin)
            {
                Invalid = true;

                Value = a_blUseDefault ? m_iXmlDefault : a_iMin;

                return false;
            }

            if (Value > a_iMax)
            {
                Invalid = true;

                Value = a_blUseDefault ? m_iXmlDefault : a_iMax;

                return false;
            }

            return true;
        }

        public bool Changed
        {
            get
            {
                return Value != m_iValueOriginal;
            }
        }

        public bool Invalid
        {
            get;
            set;
        }

        public int Value
        {
            get; set;
        }
    }
}

/*
 * Declares contracts for a settings collection and its individual settings, each keyed by an XML
 * id, loaded from and written back to XML, with pending changes either saved or reverted.
 */
namespace drvletcore
{
    public interface ISettingType
    {
        bool Changed { get; }
        bool Invalid { get; set; }
        string XmlId { get; set; }
        void InitializeFromXml(string a_szXml);
        string GetXml();
        void Revert();
        void Save();
    }

    public interface ISettings
    {
        /// <summary>
        /// Being an out parameter, a_szErrorText must be assigned by every implementation before
        /// Validate returns.
        /// </summary>
        bool Validate(bool               a_blStartingScan,
                      bool               a_blWantErrors,
                  out string             a_szErrorText);
        bool InitializeFromXml(string     a_szXml,
                               bool       a_blValidate = true);
        string GetXml();
        ISettingType Find(string a_szXmlId);
        void Revert();
        void Save();
    }
}

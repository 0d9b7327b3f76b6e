/*
 * Holds one string setting that round-trips through XML, keeping a current value alongside a saved
 * original so edits can be reverted, saved or detected. The constructor and InitializeFromXml set
 * the original, falling back to the default, and then call Revert to copy it into the current
 * value; Save copies the other way. Every read and write of Value passes through
 * OslibFile.ReplacePlaceholder, and Changed compares against the original after the same
 * substitution. Each Validate method checks a copy with OslibValidate, writes back the possibly
 * altered text on failure, and may flag Invalid.
 */
using System;

namespace drvletcore
{
public class SettingTypeString : ISettingType
{
  // ------------------------------------------
  // 
  // ------------------------------------------
  private string s_Value = "";
  //
  private readonly string m_szXmlDefault;
  /// <summary>
  /// When true, GetXml emits nothing if Value matches the default, ignoring case.
  /// </summary>
  private readonly bool m_blXmlSkipIfDefault;
  /// <summary>
  /// When true, which is the constructor default, GetXml wraps the value in a CDATA section instead
  /// of writing it raw.
  /// </summary>
  private readonly bool m_blXmlMakeSafe;
  /// <summary>
  /// Changed compares against this baseline; text loaded from XML is held here without placeholder
  /// substitution.
  /// </summary>
  private string m_szValueOriginal = "";
  public string XmlId { get; set; } = "";


  // ------------------------------------------
  // Constructor.
  // ------------------------------------------
  public SettingTypeString(
    string  a_szXmlId,
    string  a_szXmlDefault       = "",
    bool    a_blXmlSkipIfDefault = false,
    bool    a_blXmlMakeSafe      = true) 
  {
    this.XmlId = a_szXmlId;
    m_szXmlDefault = a_szXmlDefault; 
    m_blXmlSkipIfDefault = a_blXmlSkipIfDefault;
    m_blXmlMakeSafe = a_blXmlMakeSafe;

    // The null-coalescing fallback keeps the original non-null even if a null default is passed.
    m_szValueOriginal = (m_szXmlDefault ?? "");
    // Revert routes the original through the Value setter, which applies placeholder substitution
    // and clears Invalid.
    this.Revert();
  }


  // ------------------------------------------
  //
  // ------------------------------------------
  public void InitializeFromXml(string a_szXml)
  {
    // A null result from XmlGetContent still becomes an empty string.
    m_szValueOriginal = (Oslib.XmlGetContent(a_szXml, this.XmlId, m_szXmlDefault, true) ?? "");
    this.Revert();
  }


  // ------------------------------------------
  //
  // ------------------------------------------
  public string GetXml()
  {
    // For example, with a default of "Auto", a Value of "auto" and skipping enabled, this returns
    // an empty string and the element is omitted.
    if ((m_blXmlSkipIfDefault)  &&  (Value.Equals(m_szXmlDefault, StringComparison.InvariantCultureIgnoreCase)))
      return "";

    // CDATA lets characters such as < or & pass unescaped; otherwise Value is inserted verbatim.
    if (m_blXmlMakeSafe) 
      return $"<{XmlId}><![CDATA[{Value}]]></{XmlId}>";

    return $"<{XmlId}>{Value}</{XmlId}>";
  }


  // ------------------------------------------
  //
  // ------------------------------------------
  public string Value 
  {
    get
    {
      // The getter stores the substituted text back into s_Value, so reading the property also
      // updates the backing field.
      s_Value = OslibFile.ReplacePlaceholder(s_Value ?? "");
      return s_Value ?? "";
    }
    set
    {  
      s_Value = OslibFile.ReplacePlaceholder(value ?? "");
    }
  }


  // ------------------------------------------
  //
  // ------------------------------------------
  public bool Invalid { get; set; }


  // ------------------------------------------
  //
  // ------------------------------------------
  public void Revert()
  {
    // Invalid is cleared here because the value is back at its baseline.
    this.Value = m_szValueOriginal;
    this.Invalid = false;
  }


  // ------------------------------------------
  //
  // ------------------------------------------
  public void Save()
  {
    // The already substituted text is stored, so a later Changed check compares it directly.
    m_szValueOriginal = this.Value;
    this.Invalid = false;
  }


  // ------------------------------------------
  //
  // ------------------------------------------
  public bool Changed
  {
    get
    {
      // The original is substituted the same way before comparing, so a placeholder alone does not
      // count as a change; the comparison is case-sensitive, unlike the default check in GetXml.
      return !string.Equals(this.Value, OslibFile.ReplacePlaceholder(m_szValueOriginal ?? ""));
    }
  }


  // ------------------------------------------
  // Returns:
  //   False if the validation didn't pass.
  // ------------------------------------------
  public bool ValidateIsNotBlank(bool a_blTrimWhitespace=false)
  {
    string szVal = this.Value;
    // The check runs on a copy, so on success Value stays untouched even if the copy was trimmed.
    if (OslibValidate.IsNotBlank(ref szVal, a_blTrimWhitespace))
      return true;

    // On failure the possibly trimmed copy is written back and Invalid is always set.
    this.Value = szVal;
    this.Invalid = true;
    return false;
  }


  // ------------------------------------------
  // Returns:
  //   False if the validation didn't pass.
  // ------------------------------------------
  public bool ValidateIsFilename(int a_iMinChars, int a_iMaxChars)
  {
    string szTemp = this.Value;
    bool blModified;
    if (OslibValidate.IsFilename(ref szTemp, a_iMinChars, a_iMaxChars, 
                                 out blModified))
      return true;
    
    this.Value = szTemp;
    // Invalid is set only if the validator altered the text; an unaltered failure returns false
    // and leaves Invalid as it was.
    if (blModified)
      this.Invalid = true;
    return false;
  }


  // ------------------------------------------
  // Returns:
  //   False if the validation didn't pass.
  // ------------------------------------------
  public bool ValidateIsPath(bool a_blMustExist=false,
      int a_iMinChars=6, int a_iMaxChars=512)
  {
    // The defaults of 6 and 512 characters and no existence requirement are passed straight to
    // OslibValidate.IsPath.
    string szVal = this.Value;
    bool blModified;
    if (OslibValidate.IsPath(ref szVal, a_blMustExist,
                             a_iMinChars, a_iMaxChars,
                             out blModified))
      return true;
    
    this.Value = szVal;
    // This follows the same pattern as ValidateIsFilename: Invalid is flagged only if the text was
    // modified.
    if (blModified)
      this.Invalid = true;
    return false;
  }


  // ------------------------------------------
  // Returns:
  //   False if the validation didn't pass.
  // ------------------------------------------
  public bool ValidateIsNumberOnly(int a_iMinDigits, int a_iMaxDigits)
  {
    string szVal = this.Value;
    bool blModified;
    if (OslibValidate.IsNumberOnly(ref szVal, a_iMinDigits, a_iMaxDigits, 
                                   out blModified))
      return true;
    
    this.Value = szVal;
    // The same modified-only rule for Invalid applies to the digit check.
    if (blModified)
      this.Invalid = true;
    return false;
  }
}
}

/*
 * Chooses the language the program runs in and looks up localized strings for it. Languages have
 * two names: a core name such as "de_deu" and a UI culture name such as "de". LangCoreToUi and
 * LangUiToCore convert between them. Init settles the language once, weighing the
 * DefaultUiLanguage and ForceUiLanguage properties, a "ForceLanguage" constant, the core's
 * reported languages, the UI thread culture and the language folders beside the executable. It
 * caches the result in static fields and hands the chosen core name back through SyncCoreLanguage.
 * GetValue and SetUiLanguage both call Init first, so whichever runs first fixes the language for
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace drvletcore
{
  /// <summary>
  /// All state is static and shared process-wide, and no locking is done around it.
  /// </summary>
  public class CfgmgrDataLanguage
  {
    // get named strings -------------------------------------------------------

    public static string GetValue(string a_szXml, string a_szValue = "value", string a_szDefault = "", string a_szLanguage = "")
    {
      // make sure the language state is set up before looking anything up
      Init();

      // An empty request means the core-style name Init chose, for example "de_deu".
      if( string.IsNullOrEmpty( a_szLanguage ) )
      {
        Oslib.LogDebug( "use current language: " + m_szLanguageCurrent );
        a_szLanguage = m_szLanguageCurrent;
      }

      // Without a languages section nothing can match, so the caller's default is returned without
      // scanning.
      if( string.IsNullOrEmpty( Oslib.XmlGetContent( a_szXml, "languages" ) ) )
      {
        Oslib.LogError( "no languages section found" );
        return a_szDefault;
      }

      foreach( var l_szChild in Oslib.XmlGetListItems( a_szXml, "languages", "language" ) )
      {
        // The first language whose id matches exactly wins, and its a_szValue content is returned
        // even if empty; an empty value does not fall through to the later passes.
        if( Oslib.XmlGetContent( l_szChild, "id" ) == a_szLanguage )
        {
          return Oslib.XmlGetContent( l_szChild, a_szValue );
        }
      }

      // Second pass tries the default language, skipped when it equals the requested one, since
      // that scan was just done.
      if( a_szLanguage != m_szLanguageDefault )
      {
        Oslib.LogDebug( "language " + a_szLanguage + " not found, so looking for " + m_szLanguageDefault );

        foreach( var l_szChild in Oslib.XmlGetListItems( a_szXml, "languages", "language" ) )
        {
          if( Oslib.XmlGetContent( l_szChild, "id" ) == m_szLanguageDefault )
          {
            return Oslib.XmlGetContent( l_szChild, a_szValue );
          }
        }
      }

      // Last pass tries English. Example: requesting "fr_fra" with default "de_deu" against XML
      // holding only en_usa scans three times, and the third scan returns.
      if( ( a_szLanguage != "en_usa" ) && ( m_szLanguageDefault != "en_usa" ) )
      {
        Oslib.LogDebug( "language " + a_szLanguage + ", and default " + m_szLanguageDefault + " not found, so looking for en_usa" );

        foreach( var l_szChild in Oslib.XmlGetListItems( a_szXml, "languages", "language" ) )
        {
          if( Oslib.XmlGetContent( l_szChild, "id" ) == "en_usa" )
          {
            return Oslib.XmlGetContent( l_szChild, a_szValue );
          }
        }
      }

      Oslib.LogError( "no language found" );

      return a_szDefault;
    }

    // set language ------------------------------------------------------------

    public static void SetUiLanguage( bool a_blSkipCore = false )
    {
      // Init only does work on its first call, so a_blSkipCore matters only if this is the first
      // language call in the process.
      Init( a_blSkipCore );

      var l_szUiCur = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
      // Neutral part of the culture name, e.g. "en-GB" gives "en".
      var l_szUiCurNeutral = l_szUiCur.Split( '-' )[0];

      System.Globalization.CultureInfo l_iCulture;

      if( l_szUiCur == m_szLanguageUi )
      {
        // already good
        Oslib.LogDebug( "language - already at: " + m_szLanguageUi );
        l_iCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
      }
      else if( "en" == m_szLanguageUi && "en" == l_szUiCurNeutral )
      {
        Oslib.LogDebug( "language - want English and already is one: " + l_szUiCur );
        // Wanting plain "en" accepts any English region such as "en-GB", keeping that culture
        // instead of switching to neutral English.
        l_iCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
      }
      else l_iCulture = new System.Globalization.CultureInfo( m_szLanguageUi );

      // Set when applying the chosen culture throws, to trigger a second attempt with English.
      var l_blSetEn = false;

      try
      {
        if( System.Threading.Thread.CurrentThread.CurrentUICulture != l_iCulture)
        {
          System.Threading.Thread.CurrentThread.CurrentUICulture = l_iCulture;
        }

        // The default thread culture is set as well as the current thread's, so threads that have
        // not set their own UI culture also use the chosen language.
        if( System.Globalization.CultureInfo.DefaultThreadCurrentUICulture != l_iCulture )
        {
          System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = l_iCulture;
        }
        
        Oslib.LogDebug( "language is now: " + System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName );
      }
      catch
      {
        Oslib.LogError( "unable to force language: " + m_szLanguageUi );
        l_blSetEn = true;
      }
      
      // Only a failed first attempt continues to the English fallback below.
      if( ! l_blSetEn ) return;
      
      try
      {
        l_iCulture = new System.Globalization.CultureInfo( "en" );

        if( System.Threading.Thread.CurrentThread.CurrentUICulture != l_iCulture)
        {
          System.Threading.Thread.CurrentThread.CurrentUICulture = l_iCulture;
        }

        if( System.Globalization.CultureInfo.DefaultThreadCurrentUICulture != l_iCulture )
        {
          System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = l_iCulture;
        }

        Oslib.LogDebug( "language is now: " + System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName );
      }
      catch
      {
        // If English also fails, the thread keeps whatever culture it had; nothing further is
        // tried.
        Oslib.LogError( "unable to force language to English" );
      }
    }
    
    // query supported ---------------------------------------------------------

    public static string DefaultUiLanguage { get; set; }
    /// <summary>
    /// DefaultUiLanguage and ForceUiLanguage are read only inside Init's first run, so they must be
    /// set before the first GetValue or SetUiLanguage call to take effect.
    /// </summary>
    public static string ForceUiLanguage { get; set; }

    // English is built in; a program that ships more languages sets the list.
    public static List<string> SupportedUiLanguages { get; set; } = new List<string> { "en" };

    /// <summary>
    /// Each UI name is mapped without a neutral fallback, so {"en","de"} gives {"en_usa","de_deu"},
    /// while a regional entry like "en-GB" yields an empty string.
    /// </summary>
    public static List<string> SupportedCoreLanguages
    {
      get
      {
        var l_aLangs = new List<string>();

        // since the ui names are a subset for now, we can just take the
        // ui list and translate that

        foreach( var l_szLang in SupportedUiLanguages )
        {
          l_aLangs.Add( LangUiToCore( l_szLang ) );
        }

        return l_aLangs;
      }
    }

    public static bool IsCoreLanguageSupported( string a_szLang )
    {
      // Unknown core names convert to "", which is supported only if the list holds an empty
      // entry.
      var l_szLangUi = LangCoreToUi( a_szLang );

      return SupportedUiLanguages.Contains( l_szLangUi );
    }

    public static bool IsUiLanguageSupported( string a_szLang )
    {
      // Exact, case-sensitive match: a listed "de" does not cover "de-DE".
      return SupportedUiLanguages.Contains( a_szLang );
    }

    // lang strings ------------------------------------------------------------

    public static string LangCoreToUi( string a_szLangCore )
    {
      // Mirrors the table in LangUiToCore; unknown names return "" rather than throwing, and
      // callers treat "" as no mapping.
      switch( a_szLangCore )
      {
        case "en_usa": return "en";

        case "ar_arb": return "ar";
        case "cs_cze": return "cs";
        case "de_deu": return "de";
        case "el_grc": return "el";
        case "es_esp": return "es";
        case "fr_fra": return "fr";
        case "hu_hun": return "hu";
        case "it_ita": return "it";
        case "jp_jpn": return "ja";
        case "ko_kor": return "ko";
        case "nl_nld": return "nl";
        case "pl_pol": return "pl";
        case "pt_bra": return "pt";
        case "ro_rom": return "ro";
        case "ru_rus": return "ru";
        case "tr_tur": return "tr";
        case "ch_chn": return "zh-Hans";
        case "ch_twn": return "zh-Hant";

        default:
        {
          Oslib.LogDebug( "unsupported Core language: " + a_szLangCore );
          return "";
        }
      }
    }

    public static string LangUiToCore( string a_szLangUi, string a_szLangUiNeutral = null )
    {
      // Matching is case-insensitive, and "en-us" is the only regional name listed. Example:
      // LangUiToCore("de-AT", "de") misses the table and recurses with "de", giving "de_deu"; the
      // recursive call passes no neutral name, so it stops there.
      switch( a_szLangUi.ToLowerInvariant() )
      {
        case "en": case "en-us": return "en_usa";

        case "ar": return "ar_arb";
        case "cs": return "cs_cze";
        case "de": return "de_deu";
        case "el": return "el_grc";
        case "es": return "es_esp";
        case "fr": return "fr_fra";
        case "hu": return "hu_hun";
        case "it": return "it_ita";
        case "ja": return "jp_jpn";
        case "ko": return "ko_kor";
        case "nl": return "nl_nld";
        case "pl": return "pl_pol";
        case "pt": return "pt_bra";
        case "ro": return "ro_rom";
        case "ru": return "ru_rus";
        case "tr": return "tr_tur";
        case "zh-hans": return "ch_chn";
        case "zh-hant": return "ch_twn";
      }

      if( string.IsNullOrEmpty( a_szLangUiNeutral ) )
      {
        Oslib.LogDebug( "unsupported UI language: " + a_szLangUi );
        return "";
      }

      return LangUiToCore( a_szLangUiNeutral );
    }

    public static bool LangUiIsRtl( string a_szLangUiNeutral = null )
    {
      // Looks at the chosen UI culture and then its neutral part. With "ar-SA", the full name
      // misses the table and is logged, and "ar" then returns true. Before Init has run, both
      // entries are empty and the result is false.
      var l_szNeu = m_szLanguageUi.Split( '-' )[0];
      var l_aLang = new string[]{ m_szLanguageUi, l_szNeu };
      
      foreach( var l_szLang in l_aLang )
      {
        switch( l_szLang.ToLowerInvariant() )
        {
          // "ar" is the only right-to-left language in the table.
          case "ar":
          {
            Oslib.LogDebug( "language, is RTL: " + l_szLang );
            return true;
          }

          case "en": case "en-us":case "el":case "es":
          case "cs":
          case "de":
          case "fr":
          case "hu":
          case "it":
          case "ja":
          case "ko":
          case "nl":
          case "pl": case "pt":
          case "ro": case "ru":
          case "tr":
          case "zh-hans": case "zh-hant":
          {
            Oslib.LogDebug( "language, is not RTL: " + l_szLang );
            return false;
          }
        }

        Oslib.LogDebug( "unsupported UI language, so check next: " + l_szLang );
      }

      Oslib.LogError( "unsupported UI language: " + m_szLanguageUi + " (" + l_szNeu + ")" );
      return false;
    }
    
    // manage current language - state -----------------------------------------

    private static string m_szLanguageCurrent      = "";
    /// <summary>
    /// The core's current language as reported during Init; SyncCoreLanguage compares against it to
    /// avoid setting an unchanged value.
    /// </summary>
    private static string m_szLanguageCurrentOrig  = "";
    private static string m_szLanguageDefault      = "";

    /// <summary>
    /// UI culture name chosen by Init, used by SetUiLanguage and LangUiIsRtl; it may be regional,
    /// such as "de-AT".
    /// </summary>
    private static string m_szLanguageUi = "";

    /// <summary>
    /// Does not call Init, so it stays empty until GetValue or SetUiLanguage has run.
    /// </summary>
    public static string CurrentLanguageXml
    {
      get
      {
        return m_szLanguageCurrent;
      }
    }

    /// <summary>
    /// Steps run in order, and the first that succeeds sets the three fields, syncs the core and
    /// returns. Every exit leaves m_szLanguageCurrent non-empty, so the early-return guard makes
    /// the body run only once.
    /// </summary>
    private static void Init( bool a_blSkipCore = false )
    {
      string l_szResCur = "";
      string l_szResDef = "";

      // already initialized
      if( ! string.IsNullOrEmpty( m_szLanguageCurrent ) ) return;

      // a) make sure the default is a supported language

      var l_szDefUi  = DefaultUiLanguage;
      
      // A null or unlisted default falls back to the first supported entry, and to "en" only if
      // the list is empty.
      if( ! IsUiLanguageSupported( l_szDefUi ) )
      {
        Oslib.LogError( "language - default is not supported... " + l_szDefUi );

        if( SupportedUiLanguages.Count < 1 )
        {
          Oslib.LogError( "language - ...no supported langs, using English for default" );
          l_szDefUi = "en";
        }
        else
        {
          l_szDefUi = SupportedUiLanguages[0];
          Oslib.LogError( "language - ...using " + l_szDefUi );
        }
      }

      // A supported entry with no core mapping, such as "en-GB", makes this empty, so English is
      // used.
      var l_szDefCor = LangUiToCore( l_szDefUi );

      if( string.IsNullOrEmpty( l_szDefCor ) )
      {
        Oslib.LogError( "language - default core not found, using English" );
        l_szDefUi  = "en";
        l_szDefCor = "en_usa";
      }

      // b) ask the core for its current and default language

      m_szLanguageCurrentOrig = "";

      // When the core is skipped, the current and default stay empty and both become the resolved
      // default below.
      if( !a_blSkipCore )
      {
        var l_szResult = Oslib.LanguageGet();

        if( Oslib.XmlIsStatusSuccess( l_szResult ) )
        {
          l_szResult = Oslib.XmlGetContent( l_szResult, "reportlanguage" );

          l_szResCur = Oslib.XmlGetContent( l_szResult, "current" );
          l_szResDef = Oslib.XmlGetContent( l_szResult, "default" );

          // Recorded only on a successful core reply; otherwise it stays "" so any chosen language
          // counts as a change for SyncCoreLanguage.
          m_szLanguageCurrentOrig = (l_szResCur ?? "");
        }
      }

      if( string.IsNullOrEmpty( l_szResCur ) )
      {
        Oslib.LogError( "unable to get current core language, go with: " + l_szDefCor );
        l_szResCur = l_szDefCor;
      }

      if( string.IsNullOrEmpty( l_szResDef ) )
      {
        Oslib.LogError( "unable to get default core language, go with " + l_szDefCor );
        l_szResDef = l_szDefCor;
      }

      // check that core-as-ui values are supported, or replace them

      if( ! IsCoreLanguageSupported( l_szResCur ) )
      {
        Oslib.LogDebug( "language - current core " + l_szResCur + " not supported, use: " + l_szDefCor );
        l_szResCur = l_szDefCor;
      }

      if( ! IsCoreLanguageSupported( l_szResDef ) )
      {
        Oslib.LogDebug( "language - default core " + l_szResDef + " not supported, use: " + l_szDefCor );
        l_szResDef = l_szDefCor;
      }

      // UI forms of the core languages, compared below against the thread culture and the language
      // folders.
      var l_szResCurUi = LangCoreToUi( l_szResCur );
      var l_szResDefUi = LangCoreToUi( l_szResDef );

      Oslib.LogDebug( "language - core current is:        " + l_szResCur );
      Oslib.LogDebug( "language - core current as ui is:  " + l_szResCurUi );
      Oslib.LogDebug( "language - core default is:        " + l_szResDef );
      Oslib.LogDebug( "language - core default as ui is:  " + l_szResDefUi );

      // c) force is a simple override, done
      
      var l_szForceUi = ForceUiLanguage;

      // The constant below is read only when ForceUiLanguage is empty; an unsupported forced value
      // skips it and goes straight to step e.
      if( ! string.IsNullOrEmpty( l_szForceUi ) )
      {
        var l_szForceCor = LangUiToCore( l_szForceUi );

        // Needs both a core mapping and a supported-list entry. "de-AT" fails the mapping here
        // even if listed, because no neutral name is passed.
        if( ! string.IsNullOrEmpty( l_szForceCor ) && IsUiLanguageSupported( l_szForceUi ) )
        {
          Oslib.LogDebug( "language - force: " + l_szForceCor + "," + l_szForceUi );

          // A forced language becomes both the current and the default.
          m_szLanguageCurrent = l_szForceCor;
          m_szLanguageDefault = l_szForceCor;
          m_szLanguageUi      = l_szForceUi;

          SyncCoreLanguage( a_blSkipCore );
          return;
        }

        Oslib.LogInfo( "language - force " + l_szForceUi + " not supported" );
      }

      // d) const.ini override
      
      else
      {
        var l_szConstName = "ForceLanguage";
        var l_szConstUi = Oslib.CfgGetConst( l_szConstName );

        // A value of "-1" counts as not set.
        if( l_szConstUi == "-1" ) l_szConstUi = "";

        if( ! string.IsNullOrEmpty( l_szConstUi ) )
        {
          var l_szConstCor = LangUiToCore( l_szConstUi );

          if( ! string.IsNullOrEmpty( l_szConstCor ) && IsUiLanguageSupported( l_szConstUi ) )
          {
            Oslib.LogDebug( "language - const.ini: " + l_szConstCor + "," + l_szConstUi );

            m_szLanguageCurrent = l_szConstCor;
            m_szLanguageDefault = l_szConstCor;
            m_szLanguageUi      = l_szConstUi;

            SyncCoreLanguage( a_blSkipCore );
            return;
          }

          Oslib.LogInfo( "language - const.ini " + l_szConstUi + " not supported" );
        }
      }
      
      // e) compare the core languages with the ui thread

      var l_szCulCur = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
      var l_szCulNeu = l_szCulCur.Split( '-' )[0];

      Oslib.LogDebug( "language - ui thread is:           " + l_szCulCur );
      Oslib.LogDebug( "language - ui thread neutral is:   " + l_szCulNeu );

      // Core "de_deu" maps to "de", which matches a "de-AT" thread by its neutral part.
      // HaveLanguage then checks the "de-AT" and "de" folders, and the full "de-AT" is kept as the
      // UI name.
      if( l_szResCurUi == l_szCulCur || l_szResCurUi == l_szCulNeu )
      {
        if( HaveLanguage( l_szCulCur ) )
        {
          Oslib.LogDebug( "language - core and ui match and we have string for it, use as is" );

          m_szLanguageCurrent = l_szResCur;
          m_szLanguageDefault = l_szResDef;
          m_szLanguageUi      = l_szCulCur;
          
          SyncCoreLanguage( a_blSkipCore );
          return;
        }
        
        Oslib.LogDebug( "language - core and ui match, but no strings for it" );
      }

      if( HaveLanguage( l_szResCurUi ) )
      {
        Oslib.LogDebug( "language - have current core lang strings, using it" );

        m_szLanguageCurrent = l_szResCur;
        m_szLanguageDefault = l_szResDef;
        m_szLanguageUi      = l_szResCurUi;

        SyncCoreLanguage( a_blSkipCore );
        return;
      }
      
      Oslib.LogDebug( "language - no strings for core current" );

      if( HaveLanguage( l_szResDefUi ) )
      {
        Oslib.LogDebug( "language - have default core lang strings, using it" );

        // The core's current language has no strings, so the default replaces it as the current
        // language too.
        m_szLanguageCurrent = l_szResDef;
        m_szLanguageDefault = l_szResDef;
        m_szLanguageUi      = l_szResDefUi;

        SyncCoreLanguage( a_blSkipCore );
        return;
      }
      
      // f) continued...default for neither strings nor code, check ui as is
      
      if( HaveLanguage( l_szCulCur ) )
      {
        Oslib.LogDebug( "language - have ui strings, use as is" );
        
        // The neutral name lets "en-GB" resolve through "en" to "en_usa"; the default is fixed to
        // English in this step.
        m_szLanguageCurrent = LangUiToCore( l_szCulCur, l_szCulNeu );

        if( string.IsNullOrEmpty( m_szLanguageCurrent ) )
        {
          Oslib.LogDebug( "language - no core name found for ui, so using English: " + l_szCulCur );
          m_szLanguageCurrent = "en_usa";
        }
          
        m_szLanguageDefault = "en_usa";
        m_szLanguageUi      = l_szCulCur;

        SyncCoreLanguage( a_blSkipCore );
        return;
      }
      
      // g) continued, default for neither strings nor code based on core, check as before
      
      Oslib.LogDebug( "language - we don't have strings the core wants or the ui thread wants..." );

      // Skipped when the thread culture equals the default, because step f already tested that
      // name and failed.
      if( l_szCulCur != l_szDefUi )
      {
        Oslib.LogDebug( "language - ...check default: " + l_szDefUi );
        
        if( HaveLanguage( l_szDefUi ) )
        {
          Oslib.LogDebug( "language - ...using default: " + l_szDefUi );
          
          m_szLanguageCurrent = m_szLanguageDefault = l_szDefCor;
          m_szLanguageUi      = l_szDefUi;
          
          SyncCoreLanguage( a_blSkipCore );
          return;
        }
      }
      
      // h) final fall back
      
      Oslib.LogDebug( "language - ...using English" );
      
      // Reached when nothing else has strings, so core and UI both go to English.
      m_szLanguageCurrent = m_szLanguageDefault = "en_usa";
      m_szLanguageUi      = "en";
      
      SyncCoreLanguage( a_blSkipCore );
      return;
    }

    /// <summary>
    /// A language counts as present if its full or neutral name is supported and a same-named
    /// folder exists under the base directory. Example: "fr-CA" with list {"en","fr"} checks
    /// "fr-CA" and then "fr". English needs no folder, though "en-GB" still checks its own folder
    /// first.
    /// </summary>
    private static bool HaveLanguage( string a_szLangUi )
    {
      var l_szNeu = a_szLangUi.Split( '-' )[0];

      if( ! IsUiLanguageSupported( a_szLangUi ) && ! IsUiLanguageSupported( l_szNeu ) )
      {
        Oslib.LogDebug( "language - not supported: " + a_szLangUi + "," + l_szNeu );
        return false;
      }
      
      var l_szDir = System.AppDomain.CurrentDomain.BaseDirectory;

      if( a_szLangUi != "en" )
      {
        var l_szCheckExact = OslibFile.PathAppend( l_szDir, a_szLangUi );
        
        if( OslibDirectory.Exists( l_szCheckExact ) )
        {
          Oslib.LogDebug( "language - have exact: " + a_szLangUi );
          return true;
        }
      }

      if( ( l_szNeu != a_szLangUi ) && ( l_szNeu != "en" ) )
      {
        var l_szCheckExactNeutral = OslibFile.PathAppend( l_szDir, l_szNeu );
        
        if( OslibDirectory.Exists( l_szCheckExactNeutral ) )
        {
          Oslib.LogDebug( "language - have neutral: " + l_szNeu + " from: " + a_szLangUi );
          return true;
        }
      }
      
      if( l_szNeu == "en" )
      {
        Oslib.LogDebug( "language - have en: " + a_szLangUi );
        return true;
      }
      
      Oslib.LogDebug( "language - do not have: " + a_szLangUi );
      return false;
    }

    /// <summary>
    /// A failed set is only logged; the in-memory fields keep the chosen language, so the strings
    /// and the core may then differ.
    /// </summary>
    private static void SyncCoreLanguage( bool a_blSkipCore )
    {
      if( a_blSkipCore ) return;

      if( string.Equals( m_szLanguageCurrent, m_szLanguageCurrentOrig ) ) return;

      Oslib.LogDebug( "language - change core to: " + m_szLanguageCurrent );

      var l_szResult = Oslib.LanguageSet( m_szLanguageCurrent );

      if( ! Oslib.XmlIsStatusSuccess( l_szResult ) )
      {
        Oslib.LogError( "language - unable to set core to " + m_szLanguageCurrent );
      }
    }
  }
}

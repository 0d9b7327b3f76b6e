/*
 * Checks and repairs user-entered text: blank checks, file names, paths, digit-only strings and
 * XML-safe text. Each checker takes the text by reference. When it finds a problem it can correct,
 * it replaces the text with the corrected form, sets a_blInvalid and returns false, so the caller
 * can show the correction. Two private filters do the work: DoesNotHaveSpecificChars drops or
 * replaces forbidden characters, and HasSpecificChars keeps only allowed ones. Both cut the text
 * at a maximum length and test the minimum length only when nothing had to change.
 */
#nullable enable

namespace drvletcore
{
    public class OslibValidate
    {
        /// <summary>
        /// Null or empty text counts as blank. Without trimming, text made only of whitespace
        /// passes; with trimming, text that has outer whitespace is replaced by its trimmed form
        /// and false is returned, so " abc" becomes "abc" with false while "abc" returns true.
        /// </summary>
        public static bool IsNotBlank(ref string a_szText, bool a_blTrimWhitespace = false)
        {
            if (String.IsNullOrEmpty(a_szText))
            {
                return false;
            }

            if (a_blTrimWhitespace)
            {
                string szTrimmedText = a_szText.Trim();

                if (szTrimmedText != a_szText)
                {
                    a_szText = szTrimmedText;

                    return false;
                }
            }

            return true;
        }

        // doesn't allow path characters or other invalid filename characters
        public static bool IsFilename( ref string a_szText
                                     , int a_iMinChars
                                     , int a_iMaxChars
                                     , out bool a_blInvalid
                                     )
        {
            // Path.GetInvalidFileNameChars includes '/' (and on Windows also '\\' and ':'), so any
            // path part is removed: "dir/a.txt" becomes "dira.txt" with false and a_blInvalid set.
            return DoesNotHaveSpecificChars( ref a_szText
                                           , Path.GetInvalidFileNameChars()
                                           , a_iMinChars
                                           , a_iMaxChars
                                           , out a_blInvalid
                                           );
        }

        public static bool IsPath( ref string a_szText
                                 , bool a_blMustExist
                                 , int a_iMinChars
                                 , int a_iMaxChars
                                 , out bool a_blInvalid
                                 )
        {
            a_blInvalid = false;

            // Length of a recognised drive or device prefix that is set aside before the character
            // check, because on Windows its ':' and '?' are invalid file name characters and would
            // be stripped; "\\?\C:\dir" gives 6, "\\.\pipe" gives 4, "C:\dir" gives 2 and "dir"
            // gives 0.
            int iPos = 0;

            // validate path components are together    
            if (a_szText.Length >= 4)
            {
                if (a_szText.StartsWith(@"\\?\") || a_szText.StartsWith(@"\\.\"))
                {
                    iPos = 4;

                    if (a_szText.Length >= (iPos + 2))
                    {
                        if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(a_szText[iPos].ToString(), StringComparison.OrdinalIgnoreCase) && (a_szText[iPos + 1] == ':'))
                        {
                            iPos += 2;
                        }
                    }
                }
                else
                {
                    if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(a_szText[0].ToString(), StringComparison.OrdinalIgnoreCase) && (a_szText[1] == ':'))
                    {
                        iPos = 2;
                    }
                }
            }
            else if (a_szText.Length == 3)
            {
                // With exactly three characters, a device start without its final backslash
                // becomes the whole prefix; otherwise a drive such as "C:" leaves one character to
                // check.
                if (a_szText.StartsWith(@"\\?") || a_szText.StartsWith(@"\\."))
                {
                    iPos = 3;
                }
                else
                {
                    if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(a_szText[0].ToString(), StringComparison.OrdinalIgnoreCase) && (a_szText[1] == ':'))
                    {
                        iPos = 2;
                    }
                }
            }
            else if (a_szText.Length == 2)
            {
                if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(a_szText[0].ToString(), StringComparison.OrdinalIgnoreCase) && (a_szText[1] == ':'))
                {
                    iPos = 2;
                }
            }

            string szPathPrefix = "";

            if (iPos > 0)
            {
                // If the prefix alone is longer than the maximum, the text is cut to a_iMaxChars
                // and rejected without setting a_blInvalid.
                if (a_iMaxChars < iPos)
                {
                    a_szText = a_szText.Substring(0, a_iMaxChars);

                    return false;
                }

                // The limits apply to the whole path, so they are reduced by the prefix length:
                // with max 10 and prefix "C:", the rest may have at most 8 characters. A minimum
                // below the prefix length becomes zero or negative and is then always met.
                a_iMinChars -= iPos;

                a_iMaxChars -= iPos;

                szPathPrefix = a_szText.Substring(0, iPos);

                a_szText = a_szText[iPos..];
            }

            char[] acInvalidFilenameChars = Path.GetInvalidFileNameChars();

            // keep only the path characters like backslash
            acInvalidFilenameChars = acInvalidFilenameChars.Where(c => (c != '\\') && (c != '/')).ToArray();

            // validate any other characters
            bool blValid = DoesNotHaveSpecificChars
                (
                    ref a_szText
                  , acInvalidFilenameChars
                  , a_iMinChars
                  , a_iMaxChars
                  , out a_blInvalid
                );

            // The prefix is reattached before any later return, so "C:\a<b" comes back as "C:\ab"
            // with false.
            a_szText = szPathPrefix + a_szText;

            if (!blValid)
            {
                return false;
            }      

            if (a_blMustExist)
            {
                // Existence is checked only after the characters have passed; a missing directory
                // sets a_blInvalid but leaves the text unchanged.
                if (String.IsNullOrEmpty(a_szText) || !OslibDirectory.Exists(in a_szText))
                {
                    a_blInvalid = true;

                    return false;
                }
            }

            return true;
        }

        public static bool IsNumberOnly( ref string a_szText
                                       , int a_iMinDigits
                                       , int a_iMaxDigits
                                       , out bool a_blInvalid
                                       )
        {
            // Keeps only ASCII digits, so "12a3" becomes "123" with false, and signs, spaces and
            // separators are removed in the same way.
            return HasSpecificChars
            (
              ref a_szText
            , s_szDigits
            , a_iMinDigits
            , a_iMaxDigits
            , out a_blInvalid
            );
        }

        public static bool IsXml( ref string a_szText
                                , int a_iMinChars
                                , int a_iMaxChars
                                , out bool a_blInvalid
                                )
        {
            // Removes ampersands, square brackets, both quote marks and angle brackets, so
            // "a<b>&c" becomes "abc" and returns false.
            char[] invalidchars = { '&', '[', ']', '\'', '"', '<', '>' };

            return DoesNotHaveSpecificChars
            (
              ref a_szText
            , invalidchars
            , a_iMinChars
            , a_iMaxChars
            , out a_blInvalid
            );
        }

        public static string MakeValidFilename( string a_szText
                                               , char a_cReplace = '_'
                                               , int a_iMinChars = 1
                                               , int a_iMaxChars = int.MaxValue
                                               )
        {
            return MakeValidFilename(a_szText, out _, a_cReplace, a_iMinChars, a_iMaxChars);
        }

        public static string MakeValidFilename( string a_szText
                                              , out bool a_blChanged
                                              , char a_cReplace = '_'
                                              , int a_iMinChars = 1
                                              , int a_iMaxChars = int.MaxValue
                                              )
        {
            // Each invalid character is replaced by a_cReplace rather than dropped, so on Windows
            // "a:b" becomes "a_b". a_blChanged is the negation of the check's result, so it is
            // also true for unchanged text shorter than a_iMinChars, such as "" with the default
            // minimum of 1.
            a_blChanged = !DoesNotHaveSpecificChars
            (
                  ref a_szText
                , Path.GetInvalidFileNameChars()
                , a_iMinChars
                , a_iMaxChars
                , out _
                , a_cReplace
            );

            return a_szText;
        }

        private static bool DoesNotHaveSpecificChars( ref string a_szText
                                                    , char[] a_acInvalidChars
                                                    , int a_iMinChars
                                                    , int a_iMaxChars
                                                    , out bool a_blInvalid
                                                    , in char? a_cReplace = null
                                                    )
        {
            // The result is built up and compared with the input at the end; any difference,
            // whether from removal, replacement or truncation, marks the text invalid.
            string szNewText = "";

            a_blInvalid = false;

            // start the new string with the valid characters only
            for (int i = 0; i < a_szText.Length; i++)
            {
                // Replacement characters are appended only while the result is below the
                // maximum.
                if (a_acInvalidChars.Contains(a_szText[i]))
                {
                    // Replacements count toward the maximum, but an invalid character never ends
                    // the scan: with max 3 and '_', "ab/c/d" gives "ab_", and the scan stops at
                    // 'c'.
                    if ((a_cReplace != null) && (szNewText.Length < a_iMaxChars))
                    {
                        szNewText = szNewText + a_cReplace.ToString();
                    }

                    continue;
                }

                // Reaching the maximum on a valid character ends the scan, so "abcdef" with max 4
                // gives "abcd".
                if (szNewText.Length >= a_iMaxChars)
                {
                    break;
                }

                szNewText = szNewText + a_szText[i];
            }

            if (szNewText != a_szText)
            {
                a_blInvalid = true;

                a_szText = szNewText;

                return false;
            }

            // This is reached only when nothing changed, so the minimum is tested only for text
            // that was already clean.
            return szNewText.Length >= a_iMinChars;
        }

        private static bool HasSpecificChars( ref string a_szText
                                            , char[] a_acValidChars
                                            , int a_iMinChars
                                            , int a_iMaxChars
                                            , out bool a_blInvalid
                                            )
        {
            string szNewText = "";

            a_blInvalid = false;

            // start the new string with the valid characters only
            for (int i = 0; i < a_szText.Length; i++)
            {
                // The inverse filter: characters outside a_acValidChars are skipped, and allowed
                // ones are appended until the maximum is reached.
                if (a_acValidChars.Contains(a_szText[i]))
                {
                    if (szNewText.Length >= a_iMaxChars)
                    {
                        break;
                    }

#pragma warning disable CS8602 // Dereference of a possibly null reference.
                    szNewText = szNewText + a_szText[i];
#pragma warning restore CS8602 // Dereference of a possibly null reference.

                    continue;
                }
            }

            if (szNewText != a_szText)
            {
                a_blInvalid = true;

                a_szText = szNewText;

                return false;
            }

            return szNewText.Length >= a_iMinChars;
        }

        /// <summary>
        /// Only ASCII digits are allowed; other Unicode digits are removed like any other
        /// character.
        /// </summary>
        private static readonly char[] s_szDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
    }
}

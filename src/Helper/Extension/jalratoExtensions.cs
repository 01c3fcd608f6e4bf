/*
 * Supplies string, dictionary, XML, date, number and type helpers as extension methods on one
 * static class. Hierarchical codes such as "A.B.C" are taken apart by the regular-expression
 * constants at the top: Root, Leaf, Family, Parent and Child each run one of them on the trimmed
 * code, and GetValueByHierarchyKey climbs a key through Family. The SplitToParaDic methods split
 * parameter strings into case-insensitive dictionaries and park unnamed segments under the empty
 * key, which DefaultValue reads later. ToParametersString turns such dictionaries back into
 * "k=v&k=v" text, and DecorateWithDictionary fills bracketed placeholders from them using the date
 * formatters defined below it. Apart from a few public static settings, the methods keep no state,
 * and the Merge and InsertUpdate methods write into the dictionary or element they are given
 * rather than into a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Immutable;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.IO;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using JALRATO.Helper;
using JALRATO.Services;

namespace JALRATO.Helper.Extension
{
    public static class jalratoExtensions
    { 
        /// <summary>
        /// Inside each character class the commas are literal, so '.', ',', '/' and '\' all act as
        /// separators. Root takes the run before the first separator, so "A.B.C" gives "A". A code
        /// with no separator gives an empty string, because only the zero-length match at the start
        /// satisfies the "^" branch of the lookahead.
        /// </summary>
        public const String Regex_Root = @"^[^\.,\/,\\]*(?=[\.,\/,\\]|^)";
        /// <summary>
        /// Leaf takes the run after the last separator, or the whole code when there is none:
        /// "A.B.C" gives "C".
        /// </summary>
        public const String Regex_Leaf = @"(?<=[\.,\/,\\]|^)[^\.,\/,\\]*$";
        /// <summary>
        /// Family is greedy over letters, digits and the listed punctuation, then backs off until a
        /// separator follows, so it yields everything before the last separator: "A.B.C" gives
        /// "A.B" and "A" gives an empty string. A character outside the class cuts the run there,
        /// so "A-B.C" gives only "B".
        /// </summary>
        public const String Regex_Family = @"[A-Z,a-z,0-9,#,\,,_,\.,\/,\\]+(?=[\.,\/,\\])";
        /// <summary>
        /// Child starts right after the first separator and runs on through the allowed characters:
        /// "A.B.C" gives "B.C".
        /// </summary>
        public const String Regex_Child = @"(?<=[\.,\/,\\])[A-Z,a-z,0-9,#,\,_,\/,\\,\.]+";

        /// <summary>
        /// The tree patterns drop '.' from the separators, so file names keep their dots:
        /// "dir/a.pdf" gives root "dir" and leaf "a.pdf". Commas still split here.
        /// </summary>
        public const String Regex_TreeRoot = @"^[^\/,\\]*(?=[\/,\\]|^)";
        public const String Regex_TreeLeaf = @"(?<=[\/,\\]|^)[^\/,\\]*$";

        public static string Leaf(this string nodeCode)
        {
            // The node helpers below share this shape: empty input short-circuits to an empty
            // string, and a failed match also comes back empty, because Match.ToString returns the
            // matched text.
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            var result = Regex.Match(nodeCode.Trim(), Regex_Leaf).ToString();
            return result;
        }
        public static string TreeLeaf(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            var result = Regex.Match(nodeCode.Trim(), Regex_TreeLeaf).ToString();
            return result;
        }

        /// <summary>
        /// The last segment of a path or blob address, split on "/" and "\".
        /// </summary>
        public static string FileName(this string pPath)
        {
            // Delegates to TreeLeaf, so a comma also ends the file name: "a,b.pdf" gives "b.pdf".
            return pPath.TreeLeaf();
        }
        /// <summary>
        /// The extension of the file name, without its dot: "a/b.pdf" gives "pdf".
        /// </summary>
        public static string GetFileExtension(this string pPath)
        {
            // Path.GetExtension returns the text from the last dot, dot included, or an empty
            // string when there is none, and TrimStart then drops the dot, so "a/archive.tar.gz"
            // gives "gz". A null path reaches TreeLeaf, comes back empty and gives an empty
            // extension.
            return Path.GetExtension(pPath.FileName()).TrimStart('.');
        }

        public static string Root(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            var result = Regex.Match(nodeCode.Trim(), Regex_Root).ToString();
            return result;
        }
        public static string TreeRoot(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            var result = Regex.Match(nodeCode.Trim(), Regex_TreeRoot).ToString();
            return result;
        }

        public static string Child(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            var result = Regex.Match(nodeCode.Trim(), Regex_Child).ToString();
            return result;
        }
        /// <summary>
        /// format node code with * as [<parent>].[<child>]
        /// </summary>
        public static string FormatNode(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            if (nodeCode.EndsWith("*"))
                return nodeCode;
            // Parent is the segment just before the leaf, so "A.B.C" becomes "[B].[C]". A code
            // with no separator has no parent, BoxBracketWithDot returns an empty string for it,
            // and "C" becomes "[C]".
            return Parent(nodeCode).BoxBracketWithDot() + Leaf(nodeCode).BoxBracket();
        }
        public static string Family(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;
            var result = Regex.Match(nodeCode.Trim(), Regex_Family).ToString().Trim();
            return result;
        }
        public static Boolean HasFamily(this string action)
        {
            // True once an allowed run is followed by a separator, so "A.B" is true and "A" is
            // false.
            return !string.IsNullOrEmpty(action.Family());
        }
        public static string Parent(this string nodeCode)
        {
            if (String.IsNullOrEmpty(nodeCode)) return string.Empty;

            // Takes the family first and then its leaf: "A.B.C" goes to "A.B" and then to "B". A
            // single-segment code has an empty family, and the leaf of that is empty too.
            var firstRemove = Regex.Match(nodeCode.Trim(), Regex_Family).ToString().Trim();
            var result = Regex.Match(firstRemove, Regex_Leaf).ToString().Trim();
            return result;
        }

        public static Boolean InsideApostrophe(this string original)
        {
            if (String.IsNullOrEmpty(original)) return false;
            // A lone "'" counts as well, since it both starts and ends with the apostrophe.
            return original.StartsWith("'") && original.EndsWith("'");
        }
        public static string RemoveApostrophe(this string original)
        {
            // Strips at most one apostrophe from each end and leaves inner ones alone: "''a''"
            // gives "'a'".
            return Regex.Replace(original, "^\\'|\\'$", string.Empty);
        }
        public static string BoxBracket(this string original)
        {
            if (String.IsNullOrEmpty(original)) return string.Empty;
            // Trims before bracketing; empty input gives an empty string rather than "[]".
            return "[" + original.Trim() + "]";
        }
        public static string RemoveBoxBracket(this string original)
        {
            if (String.IsNullOrEmpty(original)) return original;
            // Removes one "[" at the start and one "]" at the end independently, so "[a" becomes
            // "a" and "[a].[b]" becomes "a].[b".
            return Regex.Replace(original, @"^\[|\]$", string.Empty);
        }
        public static Boolean InsideBoxBracket(this string original)
        {
            if (String.IsNullOrEmpty(original)) return false;
            return original.StartsWith("[") && original.EndsWith("]");
        }

        public static string RemoveRoundBracket(this string original)
        {
            // Same one-from-each-end rule as RemoveBoxBracket, applied to round brackets.
            return Regex.Replace(original, "^\\(|\\)$", string.Empty);
        }
        public static Boolean InsideRoundBracket(this string original)
        {
            if (String.IsNullOrEmpty(original)) return false;
            return original.StartsWith("(") && original.EndsWith(")");
        }
        public static string BoxBracketWithDot(this string original)
        {
            if (String.IsNullOrEmpty(original)) return string.Empty;
            // FormatNode uses this for the parent part; the trailing dot joins it to the bracketed
            // leaf.
            return "[" + original.Trim() + "].";
        }
        public static string TakeCodeFromID(this string IdString)
        {
            if (String.IsNullOrEmpty(IdString)) return string.Empty;
            // RightToLeft finds the last run of non-colon characters, so "a:b:c" gives "c" and
            // "a:b:" gives "b"; a string made only of colons gives an empty string.
            var m = Regex.Match(IdString, "[^:]+", RegexOptions.RightToLeft);

            return m.Value;

        }
        public static Boolean HavingRoundBracket(this string original)
        {
            if (String.IsNullOrEmpty(original)) return false;
            // True when a "(" is followed by at least two characters, none of them ")", "," or
            // whitespace, and then a ")".
            var m = Regex.Match(original, @"(?<=\()[^\),\s)]{2,}\)");
            // For example "f(ab)" is true, while "f(a)" and "f(a,b)" are false.
            return m.Success;
        }
        public static string GetTextByRegExp(this string the_string, string regular_expression,Boolean caseFree = true)
        {
            try
            {
                // The Regex is constructed anew on every call, and a second time when caseFree is
                // set. Any exception, such as one from an invalid pattern, is swallowed and gives
                // an empty string, which is the same result as no match.
                var regex = new Regex(regular_expression);
                if (caseFree)
                    regex = new Regex(regular_expression, RegexOptions.IgnoreCase);
                Match mc = regex.Match(the_string);
                return mc.Value;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public static string RegExpReplace(this string the_string, string regular_expression, string replaceBy,Boolean caseFree = true)
        {
            try
            {
                var regex = new Regex(regular_expression);
                if (caseFree)
                    regex = new Regex(regular_expression, RegexOptions.IgnoreCase);
                // Replaces every match, and replaceBy may use group references such as "$1". On
                // any exception the input string is returned as given.
                return regex.Replace(the_string, replaceBy);
            }
            catch (Exception)
            {
                return the_string;
            }

        }

        public static Boolean MatchesRegExp(this string the_string, string regular_expression, Boolean caseFree = true)
        {
            try
            {
                var regex = new Regex(regular_expression);
                if (caseFree)
                    regex = new Regex(regular_expression, RegexOptions.IgnoreCase);
                // The pattern is not anchored for the caller, so anchors such as "^f_" must be
                // written into it; any exception reads as no match.
                return regex.IsMatch(the_string);
            }
            catch (Exception)
            {
                return false;
            }
        }
       
        /// <summary>
        /// Tests a value against criteria separated by '|', ';' or ',', where the terms are OR-ed
        /// and the first term that holds returns true. A bare "!" holds for a null or empty value,
        /// "a..b" holds inside the range, "!a..b" outside it, "x" on equality and "!x" on
        /// inequality. Criteria equal to "&lt;ALL&gt;" hold for every value.
        /// </summary>
        public static Boolean FallsIn(this string TestingValue, string criteria, Boolean caseFree = true)
        {
            try
            {
                if (criteria.Equals("<ALL>", StringComparison.OrdinalIgnoreCase)) return true;
                // caseFree only affects the equality terms; the range terms always use
                // String.Compare, whose default comparison is culture-sensitive and
                // case-sensitive.
                StringComparison sc = StringComparison.OrdinalIgnoreCase;
                if (!caseFree)
                    sc = StringComparison.Ordinal;
                // Every "<<" is deleted before splitting, so "<<A" acts like "A".
                criteria = criteria.Replace("<<", string.Empty);
                foreach (string aCode in criteria.Split(new char[] { '|', ';', ',' }))
                {
                    // A bare "!" term holds only for a null or empty value and is skipped
                    // otherwise.
                    if (aCode.Trim() == "!")
                    {
                        if (String.IsNullOrEmpty(TestingValue)) return true;
                        continue;
                    }

                    if (aCode.Contains("..") && !aCode.StartsWith("!"))
                    {

                        // Only the text before the first ".." and the text after it are used.
                        // "A..F" gives min "A" and max "F", so "C" holds and "M" does not.
                        var terms = aCode.Split(new String[] { ".." }, StringSplitOptions.None);
                        var minVal = terms[0];
                        var maxVal = terms[1];
                        if ((String.Compare(TestingValue, maxVal) <= 0) && (String.Compare(TestingValue, minVal) >= 0)) return true;

                    }
                    else if (aCode.Contains("..") && aCode.StartsWith("!"))
                    {
                        // Remove(0, 1) drops the leading "!" before splitting, so "!A..F" holds
                        // for "M" but not for "C".
                        var terms = aCode.Remove(0, 1).Split(new String[] { ".." }, StringSplitOptions.None);
                        var minVal = terms[0];
                        var maxVal = terms[1];
                        if (!((String.Compare(TestingValue, minVal) >= 0) && (String.Compare(TestingValue, maxVal) <= 0))) return true;

                    }
                    else
                    {
                        if (!aCode.StartsWith("!"))
                        {
                            // An empty term, as made by "A,,B", equals only an empty value.
                            if (TestingValue.Equals(aCode, sc)) return true;
                        }
                        else if (aCode.StartsWith("!"))
                        {
                            // Negated terms combine loosely under OR: with "!A,!B" the value "A"
                            // still holds through "!B".
                            var terms = aCode.Remove(0, 1);
                            if (!TestingValue.Equals(terms, sc)) return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Any exception, such as one from a null criteria, gives false.
                return false;
            }

        }
        public static String RemoveDoubleSpaces(this String OriginalStr)
        {
            if (String.IsNullOrEmpty(OriginalStr)) return string.Empty;
            // Only runs of the space character collapse; tabs and newlines stay, and the ends are
            // trimmed first.
            return OriginalStr.Trim().RegExpReplace(@"[ ]{2,}", " ");
        }
        /// <summary>
        /// splits application para to a dictionary
        /// </summary>
        public static Dictionary<string, string> SplitToParaDic(this string para, Boolean LowerKey = false)
        {
            // The result ignores key case, so LowerKey only changes how keys are stored, not how
            // they are found.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Example: "x&a=1&b=p=q&a=2" gives {"": "x", "a": "1", "b": "p=q"}; the second "a" is
            // dropped because the first occurrence of a key wins.
            foreach (string dblPara in para.Split(new char[] { '&' }))
            {
                if (string.IsNullOrWhiteSpace(dblPara)) continue;
                // Segments that Compressor.IsCompressedString accepts are kept whole under the
                // empty key instead of being split on '='. As with segments that lack '=', only
                // the first such segment is kept.
                if (Compressor.IsCompressedString(dblPara))
                {
                    if (!result.ContainsKey(string.Empty))
                        result.Add(string.Empty, dblPara);
                    continue;
                }
                if (!dblPara.Contains("="))
                {
                    if (!result.ContainsKey(string.Empty))
                        result.Add(string.Empty, dblPara);
                }
                else
                {
                    // The key is the first run of non-'=' characters, so a segment beginning with
                    // '=', such as "=v", takes "v" as both key and value.
                    var key = Regex.Match(dblPara, @"[^\=]+").Value.Trim();
                    if (LowerKey) key = key.ToLower();
                    // Singleline lets '.' cross line breaks, so the value is all text after the
                    // first '='. "a=" yields an empty value because .+ needs at least one
                    // character.
                    var value = Regex.Match(dblPara, @"(?<=\=).+\r?$", RegexOptions.Singleline).Value.Trim();
                    if (!result.ContainsKey(key))
                        result.Add(key, value);
                }

            }
            return result;
        }
        public static Dictionary<String, String> SplitToParaDicBySemiColon(this string para, Boolean LowerKey = true)
        {
            // Unlike SplitToParaDic, blank segments are not skipped before the checks below, and
            // LowerKey defaults to true.
            var result = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            foreach (string aPara in para.Split(new char[] { ';' }))
            {
                if (Compressor.IsCompressedString(aPara))
                {
                    if (!result.ContainsKey(string.Empty))
                        result.Add(string.Empty, aPara);
                    continue;
                }
                if (!aPara.Contains("="))
                {
                    if (!result.ContainsKey(string.Empty))
                        result.Add(string.Empty, aPara);
                }
                else
                {
                    var key = Regex.Match(aPara, @"[^\=]+").Value.Trim();
                    if (LowerKey) key = key.ToLower();
                    // Without Singleline, '.' stops at a line break, so the value ends at the
                    // first newline after the '='.
                    var value = Regex.Match(aPara, @"(?<=\=).+").Value.Trim();
                    if (!result.ContainsKey(key))
                        result.Add(key, value);
                }

            }
            return result;
        }
        public static Dictionary<string, string> SplitToParaDicByByDelimiter(this string para, string Delimiter = " ")
        {
            // Each character of Delimiter separates segments, so "; " splits on both ';' and the
            // space. Unlike the methods above, a segment without '=' becomes a key with an empty
            // value: "a=1 b c=2" gives {"a": "1", "b": "", "c": "2"}. Null or empty para gives an
            // empty dictionary.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!String.IsNullOrEmpty(para))
            {
                foreach (string aPara in para.Split(Delimiter.ToCharArray()))
                {
                    if (Compressor.IsCompressedString(aPara))
                    {
                        if (!result.ContainsKey(string.Empty))
                            result.Add(string.Empty, aPara.Trim());
                        continue;
                    }
                    if (!aPara.Contains("="))
                    {
                        // Segments that trim to the same key keep the first one.
                        if (!result.ContainsKey(aPara.Trim()))
                            result.Add(aPara.Trim(), string.Empty);
                    }
                    else
                    {
                        // Keys are not lowered here, but the case-insensitive comparer still makes
                        // "A" and "a" the same key, and the first one seen wins.
                        var key = Regex.Match(aPara, @"[^\=]+").Value.Trim();
                        var value = Regex.Match(aPara, @"(?<=\=).+").Value.Trim();
                        if (!result.ContainsKey(key))
                            result.Add(key, value);
                    }

                }
            }
            return result;

        }
        public static Dictionary<string, string> SplitToParaDicByByDelimiter(this string para, char[] Delimiters)
        {
            // Same parsing as the string-delimiter overload, with the separators passed directly
            // as characters.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!String.IsNullOrEmpty(para))
            {
                foreach (string aPara in para.Split(Delimiters))
                {
                    if (Compressor.IsCompressedString(aPara))
                    {
                        if (!result.ContainsKey(string.Empty))
                            result.Add(string.Empty, aPara.Trim());
                        continue;
                    }
                    if (!aPara.Contains("="))
                    {
                        if (!result.ContainsKey(aPara.Trim()))
                            result.Add(aPara.Trim(), string.Empty);
                    }
                    else
                    {
                        var key = Regex.Match(aPara, @"[^\=]+").Value.Trim();
                        var value = Regex.Match(aPara, @"(?<=\=).+").Value.Trim();
                        if (!result.ContainsKey(key))
                            result.Add(key, value);
                    }

                }
            }
            return result;
        }
        /// <summary>
        /// Fills placeholders written as [key], or as {key} when CurlyBoxing is set, from
        /// DecorationDic. NotFoundVariable decides what happens to a placeholder with no entry: "-"
        /// removes it, an empty string leaves it as written, and any other text replaces it. With
        /// {name: "World"} and "?", the text "Hi [name] [x]" gives "Hi World ?".
        /// </summary>
        public static string DecorateWithDictionary(this string Original, Dictionary<string, object> DecorationDic, Boolean CurlyBoxing = false, string NotFoundVariable = "")
        {
            if (String.IsNullOrEmpty(Original)) return string.Empty;
            // [$CM] and [$T] are filled from today's date before the scan, so they never reach the
            // dictionary lookup. These checks are case-sensitive and use square brackets even when
            // CurlyBoxing is set.
            if (Original.Contains("[$CM]")) //current month
                Original = Original.Replace("[$CM]", DateTime.Today.ToSunPeriod());
            if (Original.Contains("[$T]"))
                Original = Original.Replace("[$T]", DateTime.Today.ToSunDate());
            // [^\[\]]+ excludes brackets, so in nested text such as "[a[b]]" only the innermost
            // "[b]" is treated as a placeholder.
            string sRegEx = @"\[[^\[\]]+\]";
            string sTagRegEx = @"\[|\]";
            if (CurlyBoxing)
            {
                sRegEx = @"\{[^\{\}]+\}";
                sTagRegEx = @"\{|\}";
            }
            Boolean NoDic = DecorationDic == null || DecorationDic.Count == 0;
            // The matches are taken from the string as it stood before the loop, so reassigning
            // Original does not change which placeholders are visited, and substituted values are
            // not scanned again. String.Replace swaps every copy of a placeholder at once, so a
            // repeated placeholder is handled on its first match and later matches find nothing
            // left to replace.
            foreach (Match m in Regex.Matches(Original, sRegEx))
            {
                // The key is the placeholder with its brackets removed, and it is looked up with
                // DecorationDic's own comparer.
                string aKey = Regex.Replace(m.Value, sTagRegEx, string.Empty);
                // Without a dictionary every placeholder is treated as not found.
                if (NoDic)
                {
                    if (NotFoundVariable == "-") Original = Original.Replace(m.Value, string.Empty);
                    else if (!String.IsNullOrEmpty(NotFoundVariable))
                        Original = Original.Replace(m.Value, NotFoundVariable);
                }
                else if (!NoDic && DecorationDic.ContainsKey(aKey))
                    Original = Original.Replace(m.Value, DecorationDic[aKey].DNz(string.Empty));
                else if (NotFoundVariable == "-") Original = Original.Replace(m.Value, string.Empty);
                else if (!String.IsNullOrEmpty(NotFoundVariable))
                    Original = Original.Replace(m.Value, NotFoundVariable);

            }
            return Original;
        }
        /// <summary>
        /// Same as the object-valued overload, plus [$TS] and [$Guid] tokens, which are matched
        /// without regard to case.
        /// </summary>
        public static string DecorateWithDictionary(this string Original, Dictionary<string, string> DecorationDic, Boolean CurlyBoxing = false, string NotFoundVariable = "", Boolean ReplaceEmptyAsExclamation = false)
        {
            if (String.IsNullOrEmpty(Original)) return string.Empty;
            if (Original.Contains("[$CM]")) //current month
                Original = Original.Replace("[$CM]", DateTime.Today.ToSunPeriod());
            if (Original.Contains("[$T]"))
                Original = Original.Replace("[$T]", DateTime.Today.ToSunDate());
            // DateTime.Today carries no time of day, so [$TS] always ends in 000000. The "[$T]"
            // step above leaves "[$TS]" alone because it needs the closing bracket right after the
            // T.
            if (Original.IndexOf("[$TS]", StringComparison.OrdinalIgnoreCase) >= 0)
                Original = Original.RegExpReplace(@"\[\$TS\]", DateTime.Today.ToDateTimeString(), true);
            // One Guid is made per call, and the single replace gives every [$Guid] in the string
            // that same value.
            if (Original.IndexOf("[$Guid]", StringComparison.OrdinalIgnoreCase) >= 0)
                Original = Original.RegExpReplace(@"\[\$Guid\]", Guid.NewGuid().ToString(), true);
            string sRegEx = @"\[[^\[\]]+\]";
            string sTagRegEx = @"\[|\]";
            if (CurlyBoxing)
            {
                sRegEx = @"\{[^\{\}]+\}";
                sTagRegEx = @"\{|\}";
            }
            Boolean NoDic = DecorationDic == null || DecorationDic.Count == 0;
            foreach (Match m in Regex.Matches(Original, sRegEx))
            {
                string aKey = Regex.Replace(m.Value, sTagRegEx, string.Empty);
                string aVal = string.Empty;
                if (NoDic)
                {
                    if (NotFoundVariable == "-") Original = Original.Replace(m.Value, string.Empty);
                    else if (!String.IsNullOrEmpty(NotFoundVariable))
                        Original = Original.Replace(m.Value, NotFoundVariable);
                }
                else if (DecorationDic.TryGetValue(aKey, out aVal))
                {
                    // ReplaceEmptyAsExclamation only chooses the default handed to Nz: "!" instead
                    // of an empty string.
                    aVal = aVal.Nz(ReplaceEmptyAsExclamation ? "!" : string.Empty);
                    Original = Original.Replace(m.Value, aVal);
                }
                else if (NotFoundVariable == "-") Original = Original.Replace(m.Value, string.Empty);
                else if (!String.IsNullOrEmpty(NotFoundVariable))
                    Original = Original.Replace(m.Value, NotFoundVariable);
            }
            return Original;
        }
        public static List<string> GetBoxedVariables(this string Original, Boolean CurlyBoxing = false)
        {
            // The lookbehind needs only an opening bracket, so each name runs up to the next
            // closing bracket or to the end. "[a][b]" gives ["a", "b"], an unclosed "[abc" gives
            // ["abc"], "[]" gives nothing, and "[a[b]" gives the single name "a[b".
            string sRegEx = CurlyBoxing ? @"(?<=\{)[^\}]+" : @"(?<=\[)[^\]]+";
            return Regex.Matches(Original, sRegEx).Cast<Match>().Select(_m => _m.Value).ToList();
        }
        public static string ToSunPeriod(this DateTime _Date)
        {
            // A four-digit year, a literal 0, then the two-digit month, seven digits in all; a
            // March date yields the year followed by "003".
            return string.Format("{0:0000}0{1:00}", _Date.Year, _Date.Month);
        }
        public static string ToSunDate(this DateTime _Date)
        {
            // Eight digits, year then month then day, with no separators.
            return string.Format("{0:0000}{1:00}{2:00}", _Date.Year, _Date.Month, _Date.Day);
        }
        public static string ToDateTimeString(this DateTime _Date)
        {
            // HH is the 24-hour clock, so afternoon hours print as 13 to 23.
            return string.Format("{0:yyyyMMddHHmmss}", _Date);
        }
        public static string ToTimeString(this DateTime _Date)
        {
            return string.Format("{0:HHmmss}", _Date);
        }

        
        /// <summary>
        /// There are three format sections. Positives get a "D" suffix, negatives drop their sign
        /// and get "C", and zero prints "-". So 1234.5 gives "1,234.50D", -1234.5 gives
        /// "1,234.50C", and 0.5 gives ".50D" because '#' prints no leading zero. Separators follow
        /// the current culture.
        /// </summary>
        public static String ToFinancialAmountWithDC(this Decimal dec)
        { return String.Format("{0:#,###.00D;#,###.00C;-}", dec); }

        /// <summary>
        /// Prints up to five decimals and drops trailing zeros. The empty third section makes zero
        /// print as an empty string; 1234.5 gives "1,234.5".
        /// </summary>
        public static String ToDec5Str(this Decimal dec)
        { return String.Format("{0:#,###.#####;-#,###.#####;}", dec); }

        /// <summary>
        /// Same as ToDec5Str with at most three decimals: 1.23456 gives "1.235".
        /// </summary>
        public static String ToDec3Str(this Decimal dec)
        { return String.Format("{0:#,###.###;-#,###.###;}", dec); }

        /// <summary>
        /// Math.Round on decimal rounds a midpoint to the even digit: 1.000005 becomes 1.00000 and
        /// 1.000015 becomes 1.00002.
        /// </summary>
        public static Decimal Round5(this Decimal dec)
        { return Math.Round(dec, 5); }
        /// <summary>
        /// DecimalPlace must lie between 0 and 28, as Math.Round on decimal requires, and midpoints
        /// again go to the even digit.
        /// </summary>
        public static Decimal RoundD(this Decimal dec,int DecimalPlace)
        { return Math.Round(dec, DecimalPlace); }
        public static string PascalConv(this string DBColumnName)
        {
            // Any lowercase letter means the name is already mixed case, and it is returned as it
            // stands.
            if (Regex.Matches(DBColumnName, @"[a-z]").Count > 0) return DBColumnName;
            string ReturnValue = DBColumnName.ToLower();
            // The pattern matches the first character, and each underscore together with the
            // character after it. Upper-casing a match in place keeps its length, so indices taken
            // from the original string stay valid in ReturnValue. "ORDER_LINE_ID" becomes
            // "Order_Line_Id" and then "OrderLineId".
            foreach (Match m in Regex.Matches(DBColumnName, @"^.{1}|_.{1}"))
            {
                ReturnValue = ReturnValue.Remove(m.Index, m.Length);
                ReturnValue = ReturnValue.Insert(m.Index, m.Value.ToUpper());
            }
            return ReturnValue.Replace("_", string.Empty);

        }
        public static String ToSentence(this String pPropertyName)
        {
            // Names made only of capitals, digits and underscores get the same capitalisation as
            // PascalConv, but underscores turn into spaces: "ORDER_ID" becomes "Order Id".
            if (Regex.IsMatch(pPropertyName, @"^[A-Z0-9_]+$"))
            {
                String ReturnValue = pPropertyName.ToLower();
                foreach (Match m in Regex.Matches(pPropertyName, @"^.{1}|_.{1}"))
                {
                    ReturnValue = ReturnValue.Remove(m.Index, m.Length);
                    ReturnValue = ReturnValue.Insert(m.Index, m.Value.ToUpper());
                }
                return ReturnValue.Replace("_", " ");
            }
            // The class [^\s|_|A-Z] treats '|' literally, so a capital starts a new word only
            // after a character that is not whitespace, '|', '_' or another capital. "OrderLineId"
            // becomes "Order Line Id", "Item2Name" becomes "Item2 Name", and "HTMLParser" stays as
            // it is.
            MatchCollection Matches = Regex.Matches(pPropertyName, @"(?<=[^\s|_|A-Z])[A-Z]");
            // Each insertion turns one character into two, so LostChars shifts the later match
            // indices, which were found in the unchanged string, by the number of spaces added so
            // far.
            int LostChars = 0;
            foreach (Match m in Matches)
            {
                pPropertyName = pPropertyName.Remove(m.Index + LostChars, m.Length);
                pPropertyName = pPropertyName.Insert(m.Index + LostChars, " " + m.Value.ToUpper());
                LostChars += m.Length;
            }
            return pPropertyName.Replace("_", " ");
        }
        public static String DBColumnName(this String PascalString)
        {
            // Names of three or more capitals, digits and underscores are taken as column names
            // already and are returned unchanged; the test is case-sensitive. "ID" is too short
            // for it and comes out as "I_D".
            if (MatchesRegExp(PascalString, @"^[A-Z0-9_]{3,}$", false)) return PascalString;
            string retVal = PascalString;
            var matches = Regex.Matches(PascalString, @"[A-Z]{1}");
            // Matches are walked from last to first, so each insertion only shifts text after the
            // indices still to be used. The capital at index 0 gets no underscore: "OrderLineId"
            // becomes "Order_Line_Id" and then "ORDER_LINE_ID".
            for (int i = 1; i <= matches.Count; i++)
            {
                var m = matches[matches.Count - i];
                if (m.Index != 0)
                {
                    retVal = retVal.Remove(m.Index, 1);
                    retVal = retVal.Insert(m.Index, "_" + m.Value);
                }
            }
            return retVal.ToUpper();
        }
        public static String GuessFieldName(this String PropertyName)
        {
            if (String.IsNullOrEmpty(PropertyName)) return string.Empty;
            // Lower-cases only the first character and puts an underscore in front: "OrderId"
            // gives "_orderId".
            return String.Format("_{0}{1}", PropertyName.Substring(0, 1).ToLower(), PropertyName.Substring(1, PropertyName.Length - 1));
        }
        public static bool ToBoolean(this string BooleanStr)
        {
            if (String.IsNullOrEmpty(BooleanStr)) return false;
            // The match ignores case, so "y", "TRUE", "1" and "t" are true, while anything else,
            // such as "yes" or "0", is false.
            return BooleanStr.Trim().MatchesRegExp(@"^Y$|^True$|^1$|^T$");
        }
        public static string ToClassSchemaName(this Type ClassType)
        {
            // Type.ToString gives the full name with its namespace. A trailing "Info" or
            // "InfoList" in any case is removed before upper-casing, so a type ending in
            // "OrderInfoList" becomes a name ending in "ORDER".
            return Regex.Replace(ClassType.ToString(), @"Info$|InfoList$", string.Empty, RegexOptions.IgnoreCase).ToUpper();
        }
        public static string ToEditableClassName(this Type ClassType)
        {
            // Same stripping as ToClassSchemaName, without the upper-casing.
            return Regex.Replace(ClassType.ToString(), @"Info$|InfoList$", string.Empty, RegexOptions.IgnoreCase);
        }
        public static string PreventSQLInjection(this string pText)
        {
            // Each run of two or more hyphens becomes one underscore, and each run of apostrophes
            // becomes one double-quote character: "it's -- x" gives "it"s _ x".
            pText = Regex.Replace(pText, @"[-]{2,}", "_");
            pText = Regex.Replace(pText, @"[\']{1,}", @"""");
            return pText;
        }
        public static string ConvertToParameter(this List<string> list, string prefix = "", string delimiter = ",", string EmptyValue = "")
        {

            // The prefix is added once in front of the joined list, not before each item. A null
            // or empty list gives EmptyValue without the prefix.
            if (list == null || list.Count == 0)
                return EmptyValue;

            return prefix + string.Join(delimiter, list.ToArray());

        }

        public static string ConvertToSQLParameter(this List<string> list)
        {
            if (list == null || list.Count == 0)
                return "''";

            // Each item is wrapped in apostrophes, with inner apostrophes doubled and null items
            // written as empty: ["a", "it's", null] gives 'a','it''s',''. An empty list gives a
            // single '' so the text is never blank.
            return string.Join(",", list.Select(str => "'" + (str ?? string.Empty).Replace("'", "''") + "'").ToArray());
        }
        public static XElement InsertUpdate(this XElement ParentNode, XElement ChildNode)
        {
            Boolean found = false;
            // Descendants covers every depth, so the first element with the same name anywhere
            // below ParentNode is updated, not only a direct child.
            IEnumerable<XElement> Descendants = ParentNode.Descendants();
            foreach (XElement aChild in Descendants)
            {
                if (aChild.Name == ChildNode.Name)
                {
                    // Only the text of ChildNode is copied; SetValue replaces the target's child
                    // nodes with that text, so child elements and attributes of ChildNode are not
                    // carried over.
                    aChild.SetValue(ChildNode.Value);
                    found = true;
                    break;
                }

            }
            if (!found)
                ParentNode.Add(ChildNode);
            return ParentNode;
        }
        public static void AddWithValue(this XElement ParentNode, string NodeName, Object value)
        {
            // Every '@' is removed from the name, so "@Amount" writes an element named "Amount".
            // SetElementValue adds or updates that direct child, and a null value removes the
            // child.
            ParentNode.SetElementValue(NodeName.Replace("@", string.Empty), value);
        }
        public static string GetString(this XElement Node, string ChildName)
        {
            // Element looks only at direct children and takes the first with that name, and its
            // Value joins the text of all its descendants. A missing child gives an empty string.
            var ReturnValue = Node.Element(ChildName);
            if (ReturnValue == null) return string.Empty;
            return ReturnValue.Value;
        }
        public static string GetStringAttribute(this XElement Node, string AttributeName)
        {
            // A missing attribute gives an empty string.
            var ReturnValue = Node.Attribute(AttributeName);
            if (ReturnValue == null) return string.Empty;
            return ReturnValue.Value;
        }

        public static void AddAttribute(this XElement Node, string AttributeName, String value)
        {
            // Adding an attribute whose name is already on the element throws, so this suits only
            // new attributes.
            var theAttr = new XAttribute(AttributeName, value);
            Node.Add(theAttr);
        }
        public static string GetString(this DataRow pRow, string ChildName)
        {
            // The indexer throws when the row's table has no column of that name; DBNull and null
            // both come back as an empty string.
            var ReturnValue = pRow[ChildName];
            if (ReturnValue == null) return string.Empty;
            if (ReturnValue == System.DBNull.Value) return string.Empty;
            return ReturnValue.ToString();
        }

        public static string SaveToXMLString(this object obj)
        {
            if (obj == null) return string.Empty;
            // The serializer is built from the runtime type, so a derived object is written with
            // its own members. Writing to a StringWriter makes the XML declaration state utf-16.
            var xsWriter = new XmlSerializer(obj.GetType());

            using (StringWriter theStrWtr = new StringWriter())
            {
                xsWriter.Serialize(theStrWtr, obj);
                return theStrWtr.ToString();
            }
        }

        public static Dictionary<string, string> TransformDictionary(this Dictionary<string, string> org, Dictionary<String, String> mapping, Boolean CaseInSensitive = true)
        {
            // A null org gives null, and an empty mapping returns org itself rather than a copy.
            if (org == null) return null;
            if (mapping == null || mapping.Count == 0) return org;
            Dictionary<string, string> output;
            if (CaseInSensitive)
                output = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            else output = new Dictionary<string, string>();
            // Keys are renamed through mapping, and a target of "-" drops the entry. When two keys
            // map to the same name, the first in org's order wins, and a key of "-" in org is
            // dropped too. {a:1, b:2, c:3} with {a:"x", b:"-"} gives {x:1, c:3}.
            foreach (var itm in org)
            {
                string aptKey = itm.Key;

                if (mapping.ContainsKey(itm.Key))
                {
                    aptKey = mapping[itm.Key];
                }
                if (!(aptKey == "-"))
                    if (!output.ContainsKey(aptKey))
                        output.Add(aptKey, itm.Value);
            }
            return output;

        }
        public static void InsertUpdate(this Dictionary<string, string> org, string key, string val)
        {
            if (org == null) org = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Adds the key or overwrites its value, using org's own comparer to decide whether the
            // key is already there.
            if (org.ContainsKey(key))
            {
                org[key] = val;
            }
            else
                org.Add(key, val);

        }
        public static void InsertUpdate(this Dictionary<string, Object> org, string key, Object val)
        {
            if (org == null) org = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
            // Same add-or-overwrite rule for object values.
            if (org.ContainsKey(key))
            {
                org[key] = val;
            }
            else
                org.Add(key, val);

        }
        public static Dictionary<string, string> RemoveSystemKey(this Dictionary<string, string> pOriginal)
        {
            if (pOriginal == null) return null;
            // The copy ignores key case, so keys in pOriginal that differ only in case make Add
            // throw.
            Dictionary<string, string> theResult = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var itm in pOriginal)
            {
                // Drops keys starting with "$", and "UIMode" and "CurrentObjectID" compared
                // without regard to case.
                if (itm.Key.StartsWith("$")) continue;
                if (itm.Key.Equals("UIMode", StringComparison.OrdinalIgnoreCase)) continue;
                if (itm.Key.Equals("CurrentObjectID", StringComparison.OrdinalIgnoreCase)) continue;
                theResult.Add(itm.Key, itm.Value);
            }
            return theResult;
        }

        public static Boolean ContainsSystemKey(this Dictionary<string, string> pDic, string pSysKey)
        {
            if (pDic == null) return false;
            if (pDic.ContainsKey(pSysKey)) return true;
            // A "$"-prefixed key also counts as present under its name without the "$", so "$id"
            // is found as "id". The reverse lookup is not tried.
            if (pSysKey.StartsWith("$"))
            {
                if (pDic.ContainsKey(Regex.Replace(pSysKey, @"^\$", string.Empty))) return true;
            }

            return false;
        }

        public static String GetSystemKey(this Dictionary<string, string> pDic, string pSysKey, String pNotFoundValue)
        {
            if (pDic == null) return pNotFoundValue;
            if (pDic.ContainsKey(pSysKey)) return pDic[pSysKey];
            // Tries the exact key first, then the name without its leading "$". A key without "$"
            // gets no second try.
            if (pSysKey.StartsWith("$"))
            {
                String alterKey = Regex.Replace(pSysKey, @"^\$", string.Empty);
                if (pDic.ContainsKey(alterKey)) return pDic[alterKey];

                return pNotFoundValue;
            }
            return pNotFoundValue;
        }

        public static Dictionary<string, string> Merge(this Dictionary<string, string> Original, Dictionary<string, string> Additional, Boolean OverrideOriginalValue = false)
        {
            // Original is changed in place and returned. A null Additional returns Original, and a
            // null Original returns the Additional instance itself.
            if (Additional == null) return Original;
            if (Original == null) return Additional;

            foreach (var itm in Additional)
            {
                // Key matching uses Original's comparer, and existing keys keep their value unless
                // OverrideOriginalValue is set.
                if (!Original.ContainsKey(itm.Key))
                    Original.Add(itm.Key, itm.Value);
                else
                {
                    if (OverrideOriginalValue)
                        Original[itm.Key] = itm.Value;
                }
            }
            return Original;
        }
        public static Dictionary<string, Object> MergeObjDic(this Dictionary<string, Object> Original, Dictionary<string, Object> Additional, Boolean OverrideOriginalValue = false)
        {
            // Same in-place rules as Merge, for object values.
            if (Additional == null) return Original;
            if (Original == null) return Additional;

            foreach (var itm in Additional)
            {
                if (!Original.ContainsKey(itm.Key))
                    Original.Add(itm.Key, itm.Value);
                else
                {
                    if (OverrideOriginalValue)
                        Original[itm.Key] = itm.Value;
                }
            }
            return Original;
        }
        public static Dictionary<string, string> Merge(this Dictionary<string, string> Original, Dictionary<string, Object> Additional, Boolean OverrideOriginalValue = false)
        {
            if (Additional == null) return Original;
            // Unlike the string Merge, a null Original is replaced by a new case-insensitive
            // dictionary, and each object value passes through DNz with an empty default.
            if (Original == null) Original = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var itm in Additional)
            {
                if (!Original.ContainsKey(itm.Key))
                    Original.Add(itm.Key, itm.Value.DNz(string.Empty));
                else
                {
                    if (OverrideOriginalValue)
                        Original[itm.Key] = itm.Value.DNz(string.Empty);
                }
            }
            return Original;
        }
        public static Dictionary<string, string> Merge(this Dictionary<string,string> Original,string key,string value,bool OverrideOriginal = true)
        {
            // A null Original gives a new case-insensitive dictionary holding just this pair;
            // otherwise a null or empty key is ignored. OverrideOriginal defaults to true here,
            // unlike the other Merge methods.
            if (Original == null) return new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase){{key,value}};
            if (!string.IsNullOrEmpty(key))
            {
                if (!Original.ContainsKey(key))
                    Original.Add(key,value);
                else
                {
                    if (OverrideOriginal)
                        Original[key] = value;
                }
            }
            return Original;
        }
        public static String ToParametersString(this Dictionary<string, object> theDic, Boolean RemoveEmptyValues = false)
        {
            if (theDic == null || theDic.Count == 0) return String.Empty;
            String retVal = string.Empty;
            string[] arrParameters;

            // With RemoveEmptyValues, entries are left out when their value, passed through DNz
            // with "0", comes out as "0".
            if (RemoveEmptyValues)
                arrParameters = theDic.Where(itm => itm.Value.DNz("0") != "0")
                .Select(itm => String.Format("{0}={1}", itm.Key, itm.Value.ToString())).ToArray();
            else
                arrParameters = theDic.Select(itm => String.Format("{0}={1}", itm.Key, itm.Value.DNz(string.Empty))).ToArray();
            retVal = string.Join("&", arrParameters);
            // A lone entry with an empty key and an empty value would give "=", which is turned
            // into an empty string.
            if (retVal == "=") return string.Empty;
            return retVal;
        }

        public static string DefaultValue(this Dictionary<string, string> theDic)
        {
            // The lookup order is "$id", "id", "$Id", "Id", "$ID", "ID", then the empty key that
            // the SplitToParaDic methods fill from a segment lacking '=', then the first key
            // without a leading "$". With a case-insensitive dictionary, the first test already
            // catches every casing of "$id". "x&a=1" parsed by SplitToParaDic gives "x".
            if (theDic == null) return String.Empty;
            if (theDic.ContainsKey("$id")) return theDic["$id"];
            if (theDic.ContainsKey("id")) return theDic["id"];
            if (theDic.ContainsKey("$Id")) return theDic["$Id"];
            if (theDic.ContainsKey("Id")) return theDic["Id"];
            if (theDic.ContainsKey("$ID")) return theDic["$ID"];
            if (theDic.ContainsKey("ID")) return theDic["ID"];
            if (theDic.ContainsKey("")) return theDic[""];//the 1st value
            if (theDic.Count > 0)
            {
                foreach (var itm in theDic)
                {
                    if (!itm.Key.StartsWith("$"))
                        return itm.Value;
                }
                return String.Empty;
            }
            return String.Empty;
        }

        public static String ToParametersString(this Dictionary<string, string> theDic, Boolean RemoveEmptyValues = false)
        {
            if (theDic == null || theDic.Count == 0) return String.Empty;
            String retVal = string.Empty;
            string[] arrParameters;

            // With RemoveEmptyValues, entries whose value after Str.Nz with an empty default is
            // empty or exactly "0" are left out; "00" is kept.
            if (RemoveEmptyValues)
                arrParameters = theDic.Where(itm => !Regex.Match(Str.Nz(itm.Value, string.Empty), "^[0]{0,1}$").Success)
                                      .Select(itm => itm.Key + "=" + itm.Value.ToString())
                                      .ToArray();
            else
                arrParameters = theDic.Select(itm => String.Format("{0}={1}", itm.Key, Str.DNz(itm.Value, string.Empty))).ToArray();
            retVal = string.Join("&", arrParameters);
            if (retVal == "=") return string.Empty;
            return retVal;
        }
        public static string GetValueByKey(this IDictionary<string, String> theDic, string key, string EmptyValue)
        {
            string ReturnValue = null;
            if (theDic != null)
                theDic.TryGetValue(key, out ReturnValue);
            // A null dictionary, a missing key and a stored empty value all give EmptyValue.
            if (String.IsNullOrEmpty(ReturnValue)) return EmptyValue;
            return ReturnValue;
        }
        public static object GetObjectByKey(this IDictionary<string, object> theDic, string key, object EmptyValue)
        {
            object ReturnValue = null;
            if (theDic != null)
                theDic.TryGetValue(key, out ReturnValue);
            // A stored null is treated like a missing key and gives EmptyValue.
            if (ReturnValue == null) return EmptyValue;
            return ReturnValue;
        }

        /// <summary>
        /// Looks up the full key and, on a miss, retries with its Family, dropping the last segment
        /// each time: "A.B.C" tries "A.B.C", then "A.B", then "A". The search stops with default(T)
        /// once Family is empty, and each retry uses a strictly shorter key.
        /// </summary>
        public static T GetValueByHierarchyKey<T>(this Dictionary<String, T> pDic, String pHierarchyKey)
        {
            if(pDic!=null) 
            {
                if(pDic.ContainsKey(pHierarchyKey))
                {
                    return pDic[pHierarchyKey];
                }
                else if(!String.IsNullOrEmpty(pHierarchyKey.Family()))
                {
                    return pDic.GetValueByHierarchyKey<T>(pHierarchyKey.Family());
                }
            }
            return default(T);

        }

        public static Dictionary<String, String> ExtractFiltersFromDictionary(this Dictionary<string, string> OriginalDic)
        {
            Dictionary<string, string> theFilterDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (OriginalDic != null)
            {
                foreach (var itm in OriginalDic)
                {
                    // MatchesRegExp ignores case by default, so "F_Status" counts too. The prefix
                    // is stripped under the same case rule, which gives "Status".
                    if (itm.Key.MatchesRegExp(@"^f_"))
                        theFilterDictionary.Add(Regex.Replace(itm.Key, @"^f_", string.Empty, RegexOptions.IgnoreCase), itm.Value);
                }
            }
            return theFilterDictionary;
        }

        public static Dictionary<String, String> ExtractNonSystemKeyFromDictionary(this Dictionary<string, string> OriginalDic)
        {
            Dictionary<string, string> theFilterDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (OriginalDic != null)
            {
                foreach (var itm in OriginalDic)
                {
                    // Keys starting with "$" are skipped, but unlike in RemoveSystemKey, "UIMode"
                    // and "CurrentObjectID" are kept.
                    if (!itm.Key.StartsWith("$"))
                        theFilterDictionary.Add(itm.Key, itm.Value);
                }
            }
            return theFilterDictionary;
        }
        public static Dictionary<String, String> ExtractTransformationRulesFromDictionary(this Dictionary<string, string> pOriginalDic, string TableName)
        {
            Dictionary<string, string> theFilterDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //source table.field_to_be_renamed  destination_table.dest_field 
            //[sheet].[column_name] destination_table.dest_field
            if (pOriginalDic != null)
            {
                // Only keys starting with TableName and a dot, in any case, are taken. With
                // TableName "[Sheet1]", the key "[Sheet1].[Amount]" becomes "[Amount]" and a value
                // "[Total]" becomes "Total". The first rule for a field wins.
                foreach (var itm in pOriginalDic)
                    if (itm.Key.StartsWith(TableName + ".", StringComparison.OrdinalIgnoreCase))
                    {
                        // TableName is escaped, so "[sheet]" is stripped as it is written.
                        string fieldName = Regex.Replace(itm.Key, String.Format("^{0}\\.", Regex.Escape(TableName)), string.Empty, RegexOptions.IgnoreCase);
                        string val = itm.Value.InsideBoxBracket() ? itm.Value.RemoveBoxBracket() : itm.Value;
                        if (!theFilterDictionary.ContainsKey(fieldName))
                            theFilterDictionary.Add(fieldName, val);
                    }
            }
            return theFilterDictionary;
        }
        public static Int32 MakeSureGreaterThan(this Int32 Value, Int32 minValue)
        {
            // Clamps from below; a value equal to minValue is returned as is.
            if (Value < minValue) return minValue;
            return Value;
        }
        public static Int32 MakeSureLessThan(this Int32 Value, Int32 maxValue)
        {
            if (Value > maxValue) return maxValue;
            return Value;
        }
        public static Int32 MakeSureBetween(this Int32 Value, Int32 minValue, Int32 maxValue)
        {
            // The minimum is applied first, so when minValue exceeds maxValue the result is
            // maxValue: (5, 10, 3) gives 3.
            return Value.MakeSureGreaterThan(minValue).MakeSureLessThan(maxValue);
        }
        public static decimal MakeSureGreaterThan(this decimal Value, decimal minValue)
        {
            if (Value < minValue) return minValue;
            return Value;
        }
        public static decimal MakeSureLessThan(this decimal Value, decimal maxValue)
        {
            if (Value > maxValue) return maxValue;
            return Value;
        }
        public static decimal MakeSureBetween(this decimal Value, decimal minValue, decimal maxValue)
        {
            // Same order of clamping as the Int32 version.
            return Value.MakeSureGreaterThan(minValue).MakeSureLessThan(maxValue);
        }
        /// <summary>
        /// returns type of the elements
        /// </summary>
        public static System.Type GetGenericType(this System.Type ListType)
        {
            // Arrays give their element type, and IEnumerable<T> itself gives T. Any other type is
            // searched through its interfaces for IEnumerable<T>, and a type with none is returned
            // unchanged, so int gives int. A null type gives null.
            if (ListType != null)
            {
                if (typeof(System.Array).IsAssignableFrom(ListType))
                    return ListType.GetElementType();
                else if (ListType.IsGenericType && (ListType.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
                    return ListType.GetGenericArguments()[0];
                else
                {
                    System.Type theType = null;

                    foreach (System.Type intType in ListType.GetInterfaces())
                    {
                        if (intType.IsGenericType)
                        {
                            // Strings match through IEnumerable<char> and give char, and
                            // Dictionary<K,V> gives KeyValuePair<K,V>. When several IEnumerable<>
                            // interfaces are found, the last one in GetInterfaces order is kept.
                            if (intType.GetGenericTypeDefinition() == typeof(IEnumerable<>) || intType.GetGenericTypeDefinition().FullName == "System.Collections.Generic.IEnumerable`1")
                                theType = intType.GetGenericArguments()[0];
                        }
                    }
                    if (theType != null) return theType;
                    else return ListType;
                }
            }
            return null;
        }
        /// <summary>
        /// a work around to IEnumerable doesn't have "count" property
        /// </summary>
        public static int Count(this IEnumerable pList)
        {
            // A null sequence counts as zero, and anything implementing IList returns its Count
            // without being enumerated.
            if (pList == null) return 0;
            IList ilist = pList as IList;
            if (ilist != null)
                return ilist.Count;

#warning this makes IQyerable to evaluate the whole tree!!!! don't use it
            int count = 0;
            foreach (var item in pList)
                count++;

            return count;
        }
        public static T ToEnum<T>(this string pStr, T DefaultValue) where T : struct, IConvertible
        {
            try
            {
                // Parsing ignores case, and an empty string or any parse failure gives
                // DefaultValue. A numeric string parses even when no member has that value, since
                // Enum.Parse accepts numbers.
                if (String.IsNullOrEmpty(pStr)) return DefaultValue;
                return (T)Enum.Parse(typeof(T), pStr, true);
            }
            catch (Exception)
            { return DefaultValue; }

        }

        public static String GetProperty(this System.Data.DataSet ds, String PropertyName)
        {
            if (ds == null) return string.Empty;
            // Reads ExtendedProperties and turns a present entry into text through Str.DNz with an
            // empty default. A null DataSet or an absent name gives an empty string.
            if (ds.ExtendedProperties.ContainsKey(PropertyName))
                return Str.DNz(ds.ExtendedProperties[PropertyName], string.Empty);
            return string.Empty;
        }
        
        /// <summary>
        /// Public static settings shared by the whole process; a write by any caller is seen by
        /// every other.
        /// </summary>
        public static bool UsingUnicode = false;
        public static Boolean LockRefRec = false;
        public static Boolean ValueSelectorFullMode = true;
        public static Int32 InfoListSize;
        public static Boolean CacheXLB = false;
        /// <summary>
        /// Indexed by the power of 1024 that SizeSuffix computes.
        /// </summary>
        static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
        public static String SizeSuffix(this Int64 value, int decimalPlaces = 1)
        {
            if (decimalPlaces < 0) { throw new ArgumentOutOfRangeException("decimalPlaces"); }
            // Negative values are formatted as their magnitude with a leading minus sign.
            if (value < 0) { return "-" + SizeSuffix(-value, decimalPlaces); }
            // Zero is handled on its own because the logarithm of zero is negative infinity; it
            // prints with the requested decimal places followed by "bytes".
            if (value == 0) { return string.Format("{0:n" + decimalPlaces + "} bytes", 0); }

            // mag is 0 for bytes, 1 for KB, 2, for MB, etc.
            int mag = (int)Math.Log(value, 1024);

            // 1L << (mag * 10) == 2 ^ (10 * mag) 
            // [i.e. the number of bytes in the unit corresponding to mag]
            decimal adjustedSize = (decimal)value / (1L << (mag * 10));

            // make adjustment when the value is large enough that
            // it would round up to 1000 or more
            if (Math.Round(adjustedSize, decimalPlaces) >= 1000)
            {
                // Example: 1000 bytes gives magnitude 0 and a size of 1000, which reaches 1000, so
                // it moves up to 1000/1024 and prints "1.0 KB". Likewise 1,048,000 bytes is 1023.4
                // KB and becomes "1.0 MB".
                mag += 1;
                adjustedSize /= 1024;
            }

            // 1536 bytes with one decimal place gives magnitude 1 and 1536/1024 = 1.5, so the text
            // is "1.5 KB"; the n format adds the culture's group separators.
            return string.Format("{0:n" + decimalPlaces + "} {1}",
                adjustedSize,
                SizeSuffixes[mag]);
        }
    }
}

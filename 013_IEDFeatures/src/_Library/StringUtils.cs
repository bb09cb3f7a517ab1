using System.Text.RegularExpressions;

namespace IEDFeatures._Library
{
    /// <summary>
    /// The text tests of the search and replace of attribute values.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// True when text holds searchText: with matchCase the letters' case must agree, and with
        /// matchWholeWord the found text may not be part of a longer word. A null text never matches.
        /// </summary>
        public static bool CompareStrings(string searchText, string text, bool matchCase, bool matchWholeWord)
        {
            if (text == null || string.IsNullOrEmpty(searchText))
            {
                return false;
            }
            return Regex.IsMatch(text, Pattern(searchText, matchWholeWord), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Replaces every occurrence of searchText in text (whatever the case of its letters, as the
        /// search finds it) by replacement.
        /// </summary>
        public static string Replace(string text, string searchText, string replacement)
        {
            if (text == null || string.IsNullOrEmpty(searchText))
            {
                return text;
            }
            return Regex.Replace(text, Pattern(searchText, false), (replacement ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        private static string Pattern(string searchText, bool wholeWord)
        {
            string pattern = Regex.Escape(searchText);
            return wholeWord ? @"(?<!\w)" + pattern + @"(?!\w)" : pattern;
        }
    }
}

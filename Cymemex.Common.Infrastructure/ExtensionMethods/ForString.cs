using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Cymemex.Common.Infrastructure.ExtensionMethods
{
    /// <summary>
    /// String helpers. Callers use them as extension methods, through "using static" of this class,
    /// or by name (ForString.X).
    /// </summary>
    public static class ForString
    {
        /// <summary>
        /// True when the text starts and ends with the value, as two separate occurrences: "#a#" and
        /// "%%" pass, a lone "#" or "%" does not. Null text gives false.
        /// </summary>
        public static bool StartsAndEndsWith(this string text, string value)
        {
            return text.StartsAndEndsWith(value, value);
        }

        /// <summary>
        /// True when the text starts with start and ends with end, without the two overlapping.
        /// </summary>
        public static bool StartsAndEndsWith(this string text, string start, string end)
        {
            if (text == null || start == null || end == null)
                return false;
            return text.Length >= start.Length + end.Length
                   && text.StartsWith(start, StringComparison.Ordinal)
                   && text.EndsWith(end, StringComparison.Ordinal);
        }

        /// <summary>
        /// Removes start from the beginning and end from the end, each only when present:
        /// "# ----Main----".Trim("# ----", "----") gives "Main".
        /// </summary>
        public static string Trim(this string text, string start, string end)
        {
            if (text == null)
                return null;
            if (text.StartsWith(start, StringComparison.Ordinal))
                text = text.Substring(start.Length);
            if (text.EndsWith(end, StringComparison.Ordinal))
                text = text.Substring(0, text.Length - end.Length);
            return text;
        }

        /// <summary>
        /// Splits on the separator where it stands outside quotes (' or ", when respectQuotes) and
        /// outside (), [] and {} (when respectBrackets). Nothing is trimmed or removed:
        /// "#./Group[@id='a/b']/@name#" split on '/' gives "#.", "Group[@id='a/b']", "@name#".
        /// </summary>
        public static string[] SpecialSplit(this string text, char separator, bool respectQuotes, bool respectBrackets)
        {
            List<string> parts = new List<string>();
            if (text == null)
                return parts.ToArray();

            StringBuilder current = new StringBuilder();
            char openQuote = '\0';
            int depth = 0;
            foreach (char c in text)
            {
                if (openQuote != '\0')
                {
                    if (c == openQuote)
                        openQuote = '\0';
                }
                else if (respectQuotes && (c == '\'' || c == '"'))
                {
                    openQuote = c;
                }
                else if (respectBrackets && (c == '(' || c == '[' || c == '{'))
                {
                    depth++;
                }
                else if (respectBrackets && (c == ')' || c == ']' || c == '}'))
                {
                    if (depth > 0)
                        depth--;
                }
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts.ToArray();
        }

        /// <summary>
        /// Splits a parameter list on its top-level commas, so a parameter can hold quoted text,
        /// function calls, predicates and {..} lists with commas of their own:
        /// "a, f(b,c), {d,e}, 'x,y'" gives a | f(b,c) | {d,e} | 'x,y'. Quotes and brackets stay in
        /// the parts. With trim (the default) each part is trimmed; with false parts keep their
        /// spaces, as written.
        /// </summary>
        public static string[] SpecialSplitCSVParam(this string text, bool trim = true)
        {
            string[] parts = text.SpecialSplit(',', true, true);
            if (trim)
            {
                for (int i = 0; i < parts.Length; i++)
                    parts[i] = parts[i].Trim();
            }
            return parts;
        }

        /// <summary>
        /// Replaces every line break (\r\n, \r or \n) with a space, so the text fits on one line.
        /// </summary>
        public static string RemoveLineJumps(this string text)
        {
            if (text == null)
                return null;
            return Regex.Replace(text, "\r\n|\r|\n", " ");
        }

        /// <summary>
        /// The text before the last occurrence of the character, or the whole text when it does not
        /// occur: "IED1/LD0/XCBR1.Pos.q".LeftOf('.') gives "IED1/LD0/XCBR1.Pos", "a\b\c.xml".LeftOf('\\')
        /// gives "a\b".
        /// </summary>
        public static string LeftOf(this string text, char c)
        {
            if (text == null)
                return null;
            int index = text.LastIndexOf(c);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// The text after the first occurrence of the character, or the whole text when it does not
        /// occur: "Func(GetPorts)".RightOf('(') gives "GetPorts)", "Pos.sub.stVal".RightOf('.') gives
        /// "sub.stVal".
        /// </summary>
        public static string RightOf(this string text, char c)
        {
            if (text == null)
                return null;
            int index = text.IndexOf(c);
            return index < 0 ? text : text.Substring(index + 1);
        }

        /// <summary>
        /// Removes one occurrence of the value from the start and one from the end, each only when
        /// present: "'abc'" gives "abc", "%$.Resources.DigCmds%" with "%" gives "$.Resources.DigCmds",
        /// and a lone "'" gives "".
        /// </summary>
        public static string RemoveTrailingChar(this string text, string value)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value))
                return text;
            if (text.StartsWith(value, StringComparison.Ordinal))
                text = text.Substring(value.Length);
            if (text.EndsWith(value, StringComparison.Ordinal))
                text = text.Substring(0, text.Length - value.Length);
            return text;
        }

        public static int CountOccurencesOfChar(this string text, char c)
        {
            return text == null ? 0 : text.Count(ch => ch == c);
        }

        /// <summary>
        /// The text without its trailing digits: "Ind12" gives "Ind", "XCBR1" gives "XCBR".
        /// </summary>
        public static string TrimEndDigits(this string text)
        {
            return text?.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        }

        /// <summary>
        /// True for a non-empty text made only of the digits 0 to 9.
        /// </summary>
        public static bool HasOnlyDigits(this string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// "name" gives "Name"; null and "" are returned as they are.
        /// </summary>
        public static string FirstCharToUpper(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// True when the whole text matches the pattern (the pattern need not be anchored) and its
        /// length is at least minLength and, when maxLength is above 0, at most maxLength. Null counts
        /// as "".
        /// </summary>
        public static bool CheckString(this string text, string pattern, int minLength, int maxLength = 0)
        {
            text = text ?? string.Empty;
            if (text.Length < minLength || (maxLength > 0 && text.Length > maxLength))
                return false;
            return Regex.IsMatch(text, "^(?:" + pattern + @")\z");
        }

        /// <summary>
        /// True when the pattern (this text) matches somewhere in the target.
        /// </summary>
        public static bool CheckRegexMatch(this string pattern, string target)
        {
            return Regex.IsMatch(target ?? string.Empty, pattern);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cymemex.Common.Infrastructure.IComparers
{
    /// <summary>
    /// Orders strings the way a person reads them: runs of digits compare by their numeric value
    /// ("Pos2" before "Pos10"), the text between them compares without case. Null sorts first.
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            int ix = 0, iy = 0;
            while (ix < x.Length && iy < y.Length)
            {
                bool digitX = IsDigit(x[ix]);
                bool digitY = IsDigit(y[iy]);
                string chunkX = NextChunk(x, ref ix, digitX);
                string chunkY = NextChunk(y, ref iy, digitY);

                int result;
                if (digitX && digitY)
                {
                    result = CompareNumbers(chunkX, chunkY);
                }
                else
                {
                    result = string.Compare(chunkX, chunkY, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                }
                if (result != 0)
                {
                    return result;
                }
            }

            // One string is a prefix of the other: the shorter comes first.
            int rest = (x.Length - ix).CompareTo(y.Length - iy);
            if (rest != 0)
            {
                return rest;
            }
            // Equal for a reader ("a01" and "a1", "A" and "a"): a fixed order keeps sorting stable.
            return string.CompareOrdinal(x, y);
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static string NextChunk(string s, ref int index, bool digits)
        {
            int start = index;
            while (index < s.Length && IsDigit(s[index]) == digits)
            {
                index++;
            }
            return s.Substring(start, index - start);
        }

        /// <summary>
        /// Compares two runs of digits by value, with no limit on their length.
        /// </summary>
        private static int CompareNumbers(string a, string b)
        {
            a = a.TrimStart('0');
            b = b.TrimStart('0');
            if (a.Length != b.Length)
            {
                return a.Length.CompareTo(b.Length);
            }
            return string.CompareOrdinal(a, b);
        }
    }
}

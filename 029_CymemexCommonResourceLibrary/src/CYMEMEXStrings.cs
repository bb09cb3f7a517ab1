using System.Text.RegularExpressions;

namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// Helpers strings extension methods
    /// </summary>
    public static class CYMEMEXStrings
    {
        /// <summary>
        /// Get the integer postfix string : VisStringXX where xx is a max length of the Ctrl Vis string
        /// </summary>
        /// <param name="str2conv"></param>
        /// <returns></returns>
        public static int GetMaxCharsFromString(string str2conv)
        {
            // Only text after the "VisString" length is parsed, counted from the start of the
            // string, so the marker is assumed to sit at the beginning. Example: "VisString32"
            // gives 32.
            string visStr = "VisString";
            if (str2conv.Contains(visStr))
            {
                int n = 0;
                // Anything after the marker that is not a number, such as "VisStringAB", gives 0.
                if (int.TryParse(str2conv.Substring(visStr.Length), out n))
                {
                    return n;
                }
            }
            return 0;
        }

        /// <summary>
        /// Get the initial nunber in a string of type : 8u , 6s or 2000Arr
        /// </summary>
        /// <param name="str2conv"></param>
        /// <returns></returns>
        public static int GetFixedLengthForArray(this string str2conv)
        {
            // str2conv example is : 8u
            var val = Regex.Match(str2conv, @"\d+").Value;
            // -1 means that no digits were found. Only the first run of digits is used, so
            // "2000Arr" gives 2000.
            if (string.IsNullOrEmpty(val))
            {
                return -1;  // not valid . Not found
            }
            // A run of digits too large for int makes int.Parse throw OverflowException.
            return int.Parse(val);
        }
    }
}

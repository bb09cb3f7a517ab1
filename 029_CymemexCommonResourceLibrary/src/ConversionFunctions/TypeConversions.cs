/*
 * Static helpers that convert between text, byte arrays, 16-bit value arrays and hexadecimal
 * strings. The encoding pairs wrap Encoding.GetBytes and GetString, either with an Encoding object
 * or with a name resolved through Encoding.GetEncoding. The hex helpers read two characters per
 * byte, or four per 16-bit value, and write lowercase two-digit pairs. They share no state, so
 * they can be called in any order.
 */
using System.Globalization;
using System.Text;

namespace Cymemex.Common.ResourceLibrary.ConversionFunctions
{
    
    public static class TypeConversions
    {
        /// <summary>
        /// Convert a string which contains mreaningFull charactes into a byte array
        /// </summary>
        /// <param name="encoding">Encoding type</param>
        /// <param name="xml">Text</param>
        /// <returns>byte Array</returns>
        public static byte[] StringToByteArray(Encoding encoding, string xml)
        {
            return encoding.GetBytes(xml);
        }

        /// <summary>
        /// Convert a string which contains mreaningFull charactes into a byte array
        /// </summary>
        /// <param name="encodingString">Encoding name</param>
        /// <param name="xml">Text</param>
        /// <returns>byte Array</returns>
        public static byte[] StringToByteArray(string encodingString, string xml)
        {
            // Encoding.GetEncoding throws for a name it does not know, so a bad name fails before
            // any conversion happens.
            Encoding encoding = Encoding.GetEncoding(encodingString);
            return encoding.GetBytes(xml);
        }

        /// <summary>
        /// Convert a byte array to a string conteining mreaningFull caracters.
        /// </summary>
        /// <param name="encoding">Encoding type</param>
        /// <param name="byteArray">Byte Array</param>
        /// <returns>Text</returns>
        public static string ByteArrayToString(Encoding encoding, byte[] byteArray)
        {
            return encoding.GetString(byteArray);
        }

        /// <summary>
        /// Convert a byte array to a string conteining mreaningFull caracters.
        /// </summary>
        /// <param name="encodingString">Encoding name</param>
        /// <param name="byteArray">Byte Array</param>
        /// <returns>Text</returns>
        public static string ByteArrayToString(string encodingString, byte[] byteArray)
        {
            Encoding encoding = Encoding.GetEncoding(encodingString);
            return encoding.GetString(byteArray);
        }

        public static ushort[] OctetStringToHexUInt16Array(string octectString)
        {
            // Both a null reference and the literal text "null" yield null rather than an array.
            if (octectString == "null" || octectString == null)
                return null;

            // Integer division drops a trailing odd character: "0aFF1" gives two values, 0x0A and
            // 0xFF, and the "1" is ignored. Each value comes from one pair, so results stay within
            // 0..255.
            int nBytes = octectString.Length / 2;
            string sByte;
            ushort[] hexArray = new ushort[nBytes];


            for (int i = 0; i < nBytes; i++)
            {
                sByte = octectString.Substring(i * 2, 2);

                hexArray[i] = ushort.Parse(sByte, NumberStyles.HexNumber);
            }

            return hexArray;
        }


        /// <summary>
        /// Appends each value's default decimal text with no padding or separator, so {10, 255}
        /// becomes "10255".
        /// </summary>
        public static string HexUIn16ArrayToOctectString(ushort[] hexUintArray)
        {
            StringBuilder result = new StringBuilder();

            foreach (var hex in hexUintArray)
            {
                result.Append(hex);
            }

            return result.ToString();
        }
        public static string ByteArrayToOctetString(byte[] hexArray)
        {
            // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff"; the
            // builder is sized to that final length.
            var result = new StringBuilder(hexArray.Length * 2);


            foreach (byte hex in hexArray)
            {
                result.AppendFormat("{0:x2}", hex);
            }

            return result.ToString();
        }

        public static byte[] OctetStringToByteArray(string octetString)
        {
            // A trailing odd character is dropped, and a non-hex pair makes Convert.ToByte throw;
            // nothing here catches it.
            byte[] buffer = new byte[octetString.Length / 2];
            for (int i = 0; i < octetString.Length / 2; i++)
            {
                var hexoctect = System.Convert.ToByte(octetString.Substring(i * 2, 2), 16);

                buffer[i] = hexoctect;
            }

            return buffer;
        }

        public static ushort[] OctetStringToUInt16Array(string octetString)
        {
            StringBuilder hexString = new StringBuilder();
            // Each value takes four characters, low byte pair first; characters past the last full
            // group of four are ignored.
            ushort[] hexArray = new ushort[octetString.Length / 4];

            for (int i = 0; i < octetString.Length / 4; i++)
            {
                hexString.Clear();

                // The two pairs are swapped before parsing: "3412" becomes "1234", which is 0x1234
                // = 4660.
                hexString.Append(octetString.Substring(i * 4 + 2, 2) + octetString.Substring(i * 4, 2));

                var hexValue = System.Convert.ToUInt16(hexString.ToString(), 16);

                hexArray[i] = hexValue;
            }

            return hexArray;
        }

        public static string ByteArrayToHexString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            // An odd-length string gets a leading zero, so "abc" becomes "0abc" and yields {0x0A,
            // 0xBC}.
            if (hex.Length % 2 > 0)
                hex = hex.PadLeft(hex.Length + 1, '0');

            int len = hex.Length;
            byte[] arr = new byte[len / 2];

            for (int i = 0; i < len; i += 2)
                arr[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);

            return arr;
        }
    }
}

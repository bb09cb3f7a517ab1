/*
 * Converts byte arrays to space-separated two-digit hex text and back.
 */
namespace PririDex
{
    class HexCon
    {

        public static string ByteToString(byte[] InBytes)
        {
            string StringOut = "";
            foreach (byte InByte in InBytes)
            {
                // Each byte gives two uppercase hex digits and a trailing space, so {0x0A, 0xFF}
                // gives "0A FF ".
                StringOut = StringOut + string.Format("{0:X2} ", InByte);
            }
            return StringOut;
        }

        /// <summary>
        /// Converts hexadecimal data in the form of string to byte[]
        /// </summary>
        /// <param name="InString"></param>
        /// <returns></returns>
        public static byte[] StringToByte(string InString)
        {
            string[] ByteStrings;
            ByteStrings = InString.Split(" ".ToCharArray());
            byte[] ByteOut;
            ByteOut = new byte[ByteStrings.Length - 1];
            // The last split item is skipped because it is expected to be the empty text after a
            // trailing space, so "0A FF " gives 2 bytes.
            for (int i = 0; i < ByteStrings.Length - 1; i++)
            {
                // Base-16 conversion accepts the 0x prefix. An item that is not hex throws
                // FormatException.
                ByteOut[i] = System.Convert.ToByte(("0x" + ByteStrings[i]), 16);
            }

            return ByteOut;
        }
    }
}

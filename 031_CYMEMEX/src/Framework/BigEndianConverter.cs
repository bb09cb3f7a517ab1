/*
 * Reads and writes integers and doubles in big-endian byte order at a given offset in a byte
 * array. The signed forms reuse the unsigned ones through casts, which keep the two's-complement
 * bits. Callers must leave 2, 4 or 8 bytes from index.
 */
using System;
using System.Text;
using System.Reflection;


namespace CYMEMEX.Framework
{
    public static class BigEndianConverter
    {
        /// <summary>
        /// Gives the version of the executing assembly as text.
        /// </summary>
        public static string CurrentVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }


        public static ushort ParseUInt16(byte[] array, int index)
        {

            // index++ reads the high byte first, then the low one, so bytes 0x12,0x34 give 0x1234
            // = 4660.
            return (UInt16)((UInt16)(array[index++] * 0x100) + array[index]);
        }

        public static Int16 ParseInt16(byte[] array, int index)
        {
            // The cast reinterprets the bits, so bytes 0xFF,0xFE give 65534, which becomes -2.
            return (Int16)ParseUInt16(array, index);
        }

        public static void EncodeUInt16(UInt16 value, byte[] array, int index)
        {
            array[index] = (byte)(value / 0x100);
            array[index + 1] = (byte)(value & 0xFF);
        }

        public static void EncodeInt16(Int16 value, byte[] array, int index)
        {
            EncodeUInt16((UInt16)value, array, index);
        }


        public static UInt32 ParseUInt32(byte[] array, int index)
        {
            // Operands are evaluated left to right, so bytes 0x01,0x02,0x03,0x04 give 0x01020304 =
            // 16909060.
            return (UInt32)(array[index++] * 0x1000000 + array[index++] * 0x10000) + (UInt32)array[index++] * 0x100 + array[index];
        }

        public static void EncodeUInt32(UInt32 value, byte[] array, int index)
        {
            // Division and remainder take the bytes from most to least significant, so 0x01020304
            // is written as 01,02,03,04.
            array[index++] = (byte)(value / 0x1000000);
            value %= 0x1000000;
            array[index++] = (byte)(value / 0x10000);
            value %= 0x10000;
            array[index++] = (byte)(value / 0x100);
            array[index] = (byte)(value & 0xFFu);
        }

        public static Int32 ParseInt32(byte[] array, int index)
        {
            return (Int32)ParseUInt32(array, index);
        }

        public static void EncodeDouble(double value, byte[] array, int index)
        {
            // GetBytes returns the machine's byte order, and the loop writes it reversed, which is
            // big-endian where that order is little-endian, as on x86.
            byte[] bytes = BitConverter.GetBytes(value); // un array de 8 bytes
            for (int i = 0; i < 8; ++i)
                array[index + i] = bytes[7 - i];
        }
    }
}

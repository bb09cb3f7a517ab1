/*
 * Serializes values into a growing List<byte>: each helper appends the bytes of one number, string
 * or array at the end, in the byte order BitConverter uses on the running machine, while the InPos
 * variants overwrite bytes already in the list. Fixed-length array writers pad with zeros or cut
 * off to the requested length. Text goes either through WriteText, which turns backslash escapes
 * into control bytes and keeps one byte per char, or through UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace LogicBuildSpace
{
    public static class WriteInListFunctions
    {
        /// <summary>
        /// Appends only the two low-order bytes of the int's four; on a little-endian machine
        /// 0x12345 becomes 0x45, 0x23 and the 0x1 above bit 15 is lost.
        /// </summary>
        public static void WriteUint16(List<byte> FlujoBytes, int Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            FlujoBytes.Add(bytes[0]);
            FlujoBytes.Add(bytes[1]);
            return;
        }
        /// <summary>
        /// Appends the two bytes of a signed 16-bit value; -2 gives 0xFE, 0xFF on a little-endian
        /// machine.
        /// </summary>
        public static void WriteInt16(List<byte> FlujoBytes, Int16 Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);

            FlujoBytes.Add(bytes[0]);
            FlujoBytes.Add(bytes[1]);
            return;
        }
        public static void WriteUchar(List<byte> FlujoBytes, byte Val)
        {
            FlujoBytes.Add(Val);
            return;
        }
        /// <summary>
        /// Keeps only the low 8 bits, so 300 is written as 44 (0x2C).
        /// </summary>
        public static void WriteUchar(List<byte> FlujoBytes, int Val)
        {
            FlujoBytes.Add((Byte)(Val & 0xFF));
            return;
        }
        /// <summary>
        /// A float adds four bytes.
        /// </summary>
        public static void WriteFloat(List<byte> FlujoBytes, float Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            foreach (byte b in bytes)
            {
                FlujoBytes.Add(b);
            }
            return;
        }
        /// <summary>
        /// A double adds eight bytes.
        /// </summary>
        public static void WriteFloat64(List<byte> FlujoBytes, double Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            foreach (byte b in bytes)
            {
                FlujoBytes.Add(b);
            }
            return;
        }
        /// <summary>
        /// An int adds four bytes.
        /// </summary>
        public static void WriteInt32(List<byte> FlujoBytes, int Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            foreach (byte b in bytes)
            {
                FlujoBytes.Add(b);
            }
            return;
        }
        /// <summary>
        /// A long adds eight bytes.
        /// </summary>
        public static void WriteInt64(List<byte> FlujoBytes, long Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            foreach (byte b in bytes)
            {
                FlujoBytes.Add(b);
            }
            return;
        }
        /// <summary>
        /// Writes exactly arrayLength bytes: the chars of MemBlock first, then zeros once the
        /// string runs out. A longer string is cut off, and an arrayLength of zero or less writes
        /// nothing. "AB" with arrayLength 4 gives 0x41, 0x42, 0, 0.
        /// </summary>
        public static void WriteUcharArray(List<byte> FlujoBytes, string MemBlock, bool SacarArrayEnCols, int arrayLength)
        {
            int maxlength, i;
            char[] byteArray = MemBlock.ToCharArray();

            maxlength = 0;
            for (i = 0; i < arrayLength; i++)
            {
                if (maxlength >= byteArray.Length)
                {
                    WriteUchar(FlujoBytes, 0);
                }
                else
                {
                    // A char converts implicitly to int, not byte, so the int overload is chosen
                    // and only the low 8 bits of each char survive.
                    WriteUchar(FlujoBytes, byteArray[i]);
                }
                maxlength++;
            }
            return;
        }
        /// <summary>
        /// Each element becomes two bytes via WriteUint16; values above 0xFFFF lose their upper
        /// bits whichever way SacarArrayEnCols is set.
        /// </summary>
        public static void WriteUint16Array(List<byte> FlujoBytes, UInt32[] IntMemBlock, bool SacarArrayEnCols)
        {
            int i;
            UInt32 ii;

            if (!SacarArrayEnCols)
            {
                for (i = 0; i < IntMemBlock.Length; i++)
                {
                    ii = IntMemBlock[i];
                    WriteUint16(FlujoBytes, (int)ii);
                }
            }
            else
            {
                foreach (UInt32 elem in IntMemBlock)
                {
                    int oo = (int)elem;
                    WriteUint16(FlujoBytes, oo);
                }
            }
            return;
        }
        /// <summary>
        /// Each element becomes four bytes via WriteUint32, in array order.
        /// </summary>
        public static void WriteUint32Array(List<byte> FlujoBytes, UInt32[] Uint32MemBlock, bool SacarArrayEnCols)
        {
            if (!SacarArrayEnCols)
            {
                foreach (UInt32 elem in Uint32MemBlock)
                {
                    WriteUint32(FlujoBytes, elem);
                }
            }
            else
            {
                foreach (UInt32 elem in Uint32MemBlock)
                {
                    WriteUint32(FlujoBytes, elem);
                }
            }
            return;
        }

        /// <summary>
        /// Decodes MemBlock from Base64, then writes arrayLength bytes, zero-padded or cut off; a
        /// negative arrayLength means the decoded length. "AQI=" decodes to 1, 2, so arrayLength 4
        /// gives 1, 2, 0, 0. Malformed Base64 throws FormatException before anything is appended.
        /// </summary>
        public static void WriteByteArray(List<byte> FlujoBytes, string MemBlock, bool SacarArrayEnCols, int arrayLength)
        {
            var maxlength = 0;

            var byteArray = Convert.FromBase64String(MemBlock);


            if (arrayLength < 0)
                arrayLength = byteArray.Length;

            for (var i = 0; i < arrayLength; i++)
            {
                if (maxlength >= byteArray.Length)
                {
                    WriteUchar(FlujoBytes, 0);
                }
                else
                {
                    WriteUchar(FlujoBytes, byteArray[i]);
                }
                maxlength++;
            }
            return;
        }

        /// <summary>
        /// Extension form that appends every byte of ucharArray unchanged.
        /// </summary>
        public static void WriteByteArray(this List<byte> FlujoBytes, byte[] ucharArray)
        {
            int arrayLength = ucharArray.Length;
            for (var i = 0; i < arrayLength; i++)
            {
                WriteUchar(FlujoBytes, ucharArray[i]);
            }
            return;
        }

        public static void WriteUint32(List<byte> FlujoBytes, UInt32 Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            foreach (byte b in bytes)
            {
                FlujoBytes.Add(b);
            }
            return;
        }

        public static void WriteUint64(List<byte> FlujoBytes, UInt64 Val)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            foreach (byte b in bytes)
            {
                FlujoBytes.Add(b);
            }
            return;
        }

        /// <summary>
        /// Overwrites four existing bytes starting at Position instead of appending, so a value can
        /// be patched in after later data was written. The list must already hold Position + 4
        /// bytes, or the indexer throws. A Position above int.MaxValue makes Convert.ToInt32 throw.
        /// </summary>
        public static void WriteUint32InPos(List<byte> FlujoBytes, UInt32 Val, UInt32 Position)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            var startpos = Convert.ToInt32(Position);

            foreach (byte b in bytes)
            {
                FlujoBytes[startpos] = b;
                startpos++;
            }

            return;
        }
        /// <summary>
        /// Works like WriteUint32InPos but writes two bytes, so Position + 2 bytes must already
        /// exist.
        /// </summary>
        public static void WriteUint16InPos(List<byte> FlujoBytes, UInt16 Val, UInt32 Position)
        {
            byte[] bytes = BitConverter.GetBytes(Val);
            var startpos = Convert.ToInt32(Position);

            foreach (byte b in bytes)
            {
                FlujoBytes[startpos] = b;
                startpos++;
            }
            return;
        }

        /// <summary>
        /// Copies the string one byte per char, turning the two-char sequences backslash-r, -n, -q
        /// and -t into CR, LF, a double quote and TAB. Any other backslash, including a trailing
        /// one, is copied as is. The four chars a, backslash, n, b yield 0x61, 0x0A, 0x62.
        /// </summary>
        public static void WriteText(List<byte> FlujoBytes, string Val)
        {
            char prevChar = ' ', nextChar = ' ';
            int i = 0;

            var length = Val.Length;
            while (i < length)
            {
                prevChar = Val[i];
                // The escape check needs a following char, so it is skipped at the last position.
                if (i < length - 1)
                {
                    nextChar = Val[i + 1];
                    if (prevChar == '\\')
                    {
                        if (nextChar == 'r')//CR
                        {
                            FlujoBytes.Add(0x0D);
                            i += 2;
                            continue;
                        }
                        if (nextChar == 'n')//LF
                        {
                            FlujoBytes.Add(0x0A);
                            i += 2;
                            continue;
                        }
                        if (nextChar == 'q')//comillas
                        {
                            FlujoBytes.Add(0x22);
                            i += 2;
                            continue;
                        }
                        if (nextChar == 't')//TAB
                        {
                            FlujoBytes.Add(0x09);
                            i += 2;
                            continue;
                        }
                    }
                }
                // The cast keeps only the low 8 bits, so chars above 0xFF are not preserved;
                // WriteStringAsByteArray writes UTF-8 instead.
                var auxChar = (byte)prevChar;
                FlujoBytes.Add(auxChar);
                i++;
            }
            return;
        }

        /// <summary>
        /// Appends the UTF-8 bytes of Data with no length prefix or terminator; "é" adds two bytes,
        /// 0xC3, 0xA9.
        /// </summary>
        public static void WriteStringAsByteArray(List<byte> FlujoBytes, string Data)
        {
            var bytes = StrToByteArray(Data);
            foreach (byte b in bytes)
            {
                WriteUchar(FlujoBytes, b);
            }
        }

        public static byte[] StrToByteArray(string str)
        {
            // UTF8Encoding's default constructor adds no byte-order mark to GetBytes output.
            var enc = new System.Text.UTF8Encoding();
            byte[] result = enc.GetBytes(str);
            return result;
        }
        public static string ByteArrayToStr(byte[] dBytes)
        {
            // With this default constructor, invalid byte sequences decode to U+FFFD instead of
            // throwing.
            var enc = new System.Text.UTF8Encoding();
            string result = enc.GetString(dBytes);
            return result;
        }
    }
}

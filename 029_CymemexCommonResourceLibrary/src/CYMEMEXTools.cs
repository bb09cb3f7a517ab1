using System;
using System.IO;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Services.Compression;

namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// CYMEMEX utilities for files , byte or string comparing
    /// </summary>
    public static class CYMEMEXTools
    {
        /// <summary>
        /// Compares bytes array . The interests of this method is the speed of compare . Use the Qword method . Sometimes 
        /// is used at time if arrays are of the same size that a1.Length is used .
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <returns></returns>
        public static unsafe bool UnsafeCompare(byte[] a1, byte[] a2)
        {
            // Null on either side, or lengths that differ, counts as unequal, so two null arrays
            // also compare as false. Once past this check both arrays share one length, which is
            // why only a1.Length is read below.
            if (a1 == null || a2 == null || a1.Length != a2.Length)
            {
                return false;
            }
            // Pinning keeps the garbage collector from moving either array while raw pointers are
            // used to read it.
            fixed (byte* p1 = a1, p2 = a2)
            {
                byte* x1 = p1, x2 = p2;
                int l = a1.Length;
                // Compares 8 bytes per step as one long. For a 13-byte array this takes 1 step,
                // then the 4-byte and 1-byte tails below pick up the remaining 5 bytes (13 = 8 + 4
                // + 1).
                for (int i = 0; i < l / 8; i++, x1 += 8, x2 += 8)
                {
                    if (*((long*)x1) != *((long*)x2))
                    {
                        return false;
                    }
                }
                // After the 8-byte blocks, at most 7 bytes remain, and the low three bits of the
                // length say which of the 4, 2 and 1 byte tails exist. They must run in this order
                // so that the pointers advance past each tail before the next one is read.
                if ((l & 4) != 0)
                {
                    if (*((int*)x1) != *((int*)x2))
                    {
                        return false;
                    }
                    x1 += 4;
                    x2 += 4;
                }
                if ((l & 2) != 0)
                {
                    if (*((short*)x1) != *((short*)x2))
                    {
                        return false;
                    }
                    x1 += 2;
                    x2 += 2;
                }
                // A zero-length array skips every step and is reported as equal.
                if ((l & 1) != 0 && *x1 != *x2)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compare both arrays to make sure are the same. Same objetive that function UnsafeCompare()
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        public static bool CompareByteArrayVsString(byte[] a1, string st)
        {
            // Requires an exact length match. Each char is compared against one byte, so any char
            // above 255 never matches.
            if (a1 == null || st == null || a1.Length != st.Length)
            {
                return false;
            }
            return CompareNByteArrayVsString(a1, a1.Length, st);
        }

        /// <summary>
        /// Comparte a byte array vs a string. Sometimes a variation is is required in the length of the source
        /// array.
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="length"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        public static bool CompareNByteArrayVsString(byte[] a1, int length, string st)
        {
            // The length given may be shorter than either input, which allows a prefix compare. A
            // negative length skips the loop and returns true.
            if (a1 == null || st == null || a1.Length < length || st.Length < length)
            {
                return false;
            }
            for (int k = 0; k < length; k++)
            {
                // The byte is widened to a char code and compared directly. No text encoding is
                // applied.
                if (a1[k] != st[k])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Save an array of bytes in a memory stream
        /// </summary>
        /// <param name="chunkOfBytes"></param>
        /// <param name="mm"></param>
        /// <param name="pos"></param>
        public static void SaveChunkOfBytesInMemoryStream(byte[] chunkOfBytes, MemoryStream mm, int pos)
        {
            // A negative position silently writes nothing. Writing past the current end of the
            // stream makes the stream longer, and any gap is filled with zeros.
            if (pos < 0)
            {
                return;
            }
            mm.Seek(pos, SeekOrigin.Begin);
            mm.Write(chunkOfBytes, 0, chunkOfBytes.Length);
        }

        /// <summary>
        /// Unzip a bunch of bytes . Take bytes as entry til converted them into .zip
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="size"></param>
        /// <param name="ucomp"></param>
        /// <returns></returns>
        public static bool UnzipBytes2Bytes(byte[] comp, int size, ref byte[] ucomp)
        {
            // The data is sent through fixed names in the temp folder, so two calls running at the
            // same time would overwrite each other's files.
            MemoryStream mm = new MemoryStream(size);
            string fileName = GlobalVariables.LocalAppDataTempFolder + "tmp.bin";
            string zipFile = fileName + ".zip";

            // The compressed bytes are written at offset 0, and the stream is then saved out as
            // the .zip that the unzip call reads.
            SaveChunkOfBytesInMemoryStream(comp, mm, 0);
            CYMEMEXFileMngr.SaveMemoryStream2File(mm, 0, zipFile);

            try
            {
                // Any leftover output from an earlier run is removed first, so the read below only
                // sees what this unzip produced.
                if (File.Exists(fileName)) File.Delete(fileName);
                ZipUtils.UnZipFile(zipFile, fileName, true); // compressedZip_file_name.zip, decompressed_file name.(gif/jpeg)
                FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read);
                ucomp = new byte[fileStream.Length];

                // A single Read call is trusted to fill the whole buffer. The cast to int limits
                // the output to under 2 GB.
                fileStream.Read(ucomp, 0, (int)(fileStream.Length));
                fileStream.Close();
            }
            catch (Exception ex)
            {
                // On failure the temp files are not deleted here. They are cleared at the start of
                // the next call or overwritten by it.
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("UnzipBytes2Bytes - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
            if (File.Exists(fileName)) File.Delete(fileName);
            if (File.Exists(zipFile)) File.Delete(zipFile);
            return true;
        }

        /// <summary>
        /// Get the LCM of a pair of ints
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int GetLCM(int a, int b)
        {
            // Least Common Multiple
            int val1, val2;
            // The larger value becomes val1 and the smaller becomes val2. Multiples of the larger
            // value are then tried until one divides by the smaller. Example: a=4, b=6 gives 6*1=6
            // (not divisible by 4), then 6*2=12, which returns 12.
            val1 = (a > b) ? a : b;
            val2 = (a > b) ? b : a;

            // If the smaller value is 0 or negative, the loop never runs and that value is
            // returned. The product val1 * i can overflow int for large inputs.
            for (int i = 1; i <= val2; i++)
            {
                if (((val1 * i) % val2) == 0)
                {
                    return i * val1;
                }
            }
            return val2;
        }

        /// <summary>
        /// Checks bit status in one byte
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static bool IsBitSet(this byte b, int bitPos)
        {
            if (bitPos < 0 || bitPos > 7)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..7");
            }
            // Bit 0 is the least significant bit.
            return ((b & (1 << bitPos)) != 0);
        }

        /// <summary>
        /// Checks bit status in one ushort
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static bool IsBitSet(this ushort b, ushort bitPos)
        {
            // A ushort can never be below 0, so only the upper bound does any real checking here.
            if (bitPos < 0 || bitPos > 15)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..15");
            }
            return ((b & (1 << bitPos)) != 0);
        }

        /// <summary>
        /// Checks bit status in on byte[]
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static bool IsBitSet(this byte[] b, ushort bitPos)
        {
            // The bound allows bitPos to equal b.Length*8, which gives an index one past the end.
            // That call throws IndexOutOfRangeException instead of the range exception. A null
            // array throws on b.Length.
            if (bitPos < 0 || bitPos > b.Length*8)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0.." + Convert.ToString(b.Length*8));
            }

            // Bits are counted upward starting at byte 0. For example, bit 11 is byte 1, bit 3.
            int index = bitPos / 8;
            int pos = bitPos % 8;
            return ((b[index] & (1 << pos)) != 0);
        }

        /// <summary>
        /// Checks bit status in one ushort[]
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static bool IsBitSet(this ushort[] b, ushort bitPos)
        {
            if (bitPos < 0 || bitPos > b.Length*16)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0.." + Convert.ToString(b.Length*16));
            }

            // Example: bit 20 is element 1, bit 4.
            int index = bitPos / 16;
            int pos = bitPos % 16;
            return ((b[index] & (1 << pos)) != 0);
        }

        // ---------- first let's set / turn on bits -----------------------

        /// <summary>
        /// Set bit status in one byte
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static byte SetBit(byte b, int bitPos)
        {
            if (bitPos < 0 || bitPos > 7)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..7");
            }
            // The value is passed by value and a new value is returned, so the caller has to
            // assign the result.
            byte bit = (byte)(1 << bitPos);
            b |= bit;
            return b;
        }

        /// <summary>
        /// Set bit status in one ushort
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static uint SetBit(ushort b, ushort bitPos)
        {
            if (bitPos < 0 || bitPos > 15)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..15");
            }
            ushort bit = (ushort)(1 << bitPos);
            b |= bit;
            return b;
        }

        /// <summary>
        /// Set bit status in one uint
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static uint SetBit(uint b, ushort bitPos)
        {
            if (bitPos < 0 || bitPos > 31)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..31");
            }
            // 1 is cast to uint before the shift so that shifting into bit 31 stays unsigned.
            uint bit = ((uint)1 << bitPos);
            b |= bit;
            return b;
        }

        /// <summary>
        /// Set bit status in one byte[]
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static byte[] SetBit(byte[] b, uint bitPos)
        {
            // Because bitPos is a uint, the < 0 test is always false. The upper bound lets
            // b.Length*8 through, the same as IsBitSet(byte[]).
            if (bitPos < 0 || bitPos > b.Length*8)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0.." + Convert.ToString(b.Length * 8));
            }

            ushort index = Convert.ToUInt16(bitPos / 8);
            ushort pos = Convert.ToUInt16(bitPos % 8);
            byte bit = (byte)(1 << pos);

            // The caller's array is changed in place. The returned reference is that same array,
            // not a copy.
            b[index] |= bit;
            return b;
        }

        /// <summary>
        /// Set bit status in one ushort[]
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static ushort[] SetBit(this ushort[] b, ushort bitPos)
        {
            if (bitPos < 0 || bitPos > b.Length*16)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0.." + Convert.ToString(b.Length * 16));
            }

            ushort index = Convert.ToUInt16(bitPos / 16);
            ushort pos = Convert.ToUInt16(bitPos % 16);
            ushort bit = (ushort)(1 << pos);

            b[index] |= bit;
            return b;
        }

        // Next let's unset bits ------------------------------

        /// <summary>
        /// UnSet a bit in a byte to 0
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static byte UnSetBit(byte b, int bitPos)
        {
            // There is no range check. C# masks an int shift count to 5 bits, so bitPos 8 to 31
            // shifts past the byte and the byte cast drops the result, leaving b unchanged.
            byte bit = (byte)(1<<bitPos);
            b &= (byte) ~bit;
            return b;
        }

        /// <summary>
        /// UnSet a bit in a ushort to 0
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static ushort UnSetBit(ushort b, int bitPos)
        {
            if (bitPos < 0 || bitPos > 15)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..15");
            }
            ushort bit = (ushort) (1<<bitPos);
            b &= (ushort) ~bit;
            return b;
        }

        /// <summary>
        /// UnSet a bit in a uint to 0
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static uint UnSetBit(uint b, int bitPos)
        {
            if (bitPos < 0 || bitPos > 31)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be 0..31");
            }
            uint bit = (uint)1 << bitPos;
            b &= ~bit;
            return b;
        }

        /// <summary>
        /// UnsetBit from a bit number in a byte[]
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static byte[] UnSetBit(byte[] b, int bitPos)
        {
            // There is no upper-bound check. The index is converted to ushort, so a bitPos of
            // 524288 or more throws OverflowException, and any bit beyond the array throws
            // IndexOutOfRangeException.
            if (bitPos < 0)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be a positive value");
            }
            ushort index = Convert.ToUInt16(bitPos / 8);
            byte pos = Convert.ToByte(bitPos%8);
            byte bit = (byte)(1 << pos);
            // The array is modified in place and the same reference is returned.
            b[index] &= (byte) ~bit;
            return b;
        }

        /// <summary>
        /// UnsetBit from a bit number in a ushortArray
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static ushort[] UnSetBit(this ushort[] b, int bitPos)
        {
            if (bitPos < 0)
            {
                throw new ArgumentOutOfRangeException("bitPos", bitPos, "bitPos must be a positive value");
            }
            ushort index = Convert.ToUInt16(bitPos / 16);
            byte pos = Convert.ToByte(bitPos % 16);
            ushort bit = (ushort)(1 << pos);
            // Example: bitPos 17 clears bit 1 of element 1.
            b[index] &= (ushort)~bit;
            return b;
        }

        //  Finally, to toggle a bit --------------------------------------------------------
        /// <summary>
        /// Toggle a bit in a byte
        /// </summary>
        /// <param name="b"></param>
        /// <param name="bitPos"></param>
        /// <returns></returns>
        public static byte ToggleBit(byte b, int bitPos)
        {
            // There is no range check. For bitPos 8 and up, Convert.ToByte throws
            // OverflowException, since 1<<8 is 256.
            int bit = (1<<bitPos);
            b ^= Convert.ToByte(bit);
            return b;
        }
    }
}

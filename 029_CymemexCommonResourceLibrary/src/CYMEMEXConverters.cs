/*
 * Converts between hex text, UTF-8 text, byte arrays, streams and integers for the rest of the
 * library. Every member is static and keeps no state, relying on Convert, UTF8Encoding and
 * BitConverter for the actual work.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;

namespace Cymemex.Common.ResourceLibrary
{
  public static class CYMEMEXConverters
  {
    #region Funciones Públicas
    /// <summary>
    /// Fills a buffer the caller has sized, using exactly two hex digits per byte, and reports the
    /// outcome as a bool. For example, "0aFF" with sizeBytes 2 needs a 2-byte Buf and yields {0x0A,
    /// 0xFF}.
    /// </summary>
    public static bool ConvertFromHexString2Bytes(string hexData, int sizeBytes, ref byte[] Buf)
    {
      int i = 0;
      int j = 0;

      if (hexData == null || Buf == null)
      {
        return false;
      }
      // Both lengths are checked before the loop, so the loop can never run past either array.
      if (hexData.Length != (2 * sizeBytes) || Buf.Length != sizeBytes)
      {
        return false;
      }

      try
      {
        while (i < hexData.Length)
        {
          Buf[j] = Convert.ToByte(hexData.Substring(i, 2), 16);
          i += 2;
          j++;
        }
      }
      catch (Exception e)
      {
        // A non-hex pair such as "zz" makes Convert.ToByte throw and arrives here for the central
        // error manager. Buf may already hold the bytes converted before that pair.
        CentralConsoleAndErrorManager.ThrowException("ConvertFromHexString2Bytes - Exception : " + e.Message);
        return false;
      }
      return true;


    }

    /// <summary>
    /// Every even index starts a pair, so "0a1b" gives {0x0A, 0x1B}. An odd length makes the last
    /// Substring throw, and null input throws as well.
    /// </summary>
    public static byte[] ConvertFromHexString2Bytes(string hexData)
    {
      return Enumerable.Range(0, hexData.Length)
          .Where(x => x % 2 == 0)
          .Select(x => Convert.ToByte(hexData.Substring(x, 2), 16))
          .ToArray();

    }
    public static byte[] ConvertFromString2Bytes(this string Data)
    {
      UTF8Encoding Utf8Encoder = new UTF8Encoding();
      return Utf8Encoder.GetBytes(Data);
    }

    public static string ConvertFromBytes2String(byte[] Data)
    {
      UTF8Encoding Utf8Encoder = new UTF8Encoding();
      return Utf8Encoder.GetString(Data);
    }

    public static string ConvertFromBytes2HexString(byte[] Data)
    {
      StringBuilder sb = new StringBuilder(Data.Length * 2);
      foreach (byte b in Data)
      {
        sb.AppendFormat("{0:x2}", b);
      }
      return sb.ToString();
    }

    public static byte[] StreamToByteArray(Stream input)
    {
      byte[] buffer = new byte[16 * 1024];
      // Rewinds first so the whole stream is copied whatever was read before, which means the
      // stream must support seeking. It is then copied in 16 KB chunks until Read returns 0.
      input.Position = 0;
      using (MemoryStream ms = new MemoryStream())
      {
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
        {
          ms.Write(buffer, 0, read);
        }
        return ms.ToArray();
      }
    }

    public static void ConvertFromInt2BytesAtBuffPos(int intVal, ref byte[] Buf, int orgPos)
    {
      // Writes four bytes in BitConverter's platform byte order, so Buf needs at least orgPos + 4
      // elements. For example, on little-endian hardware the value 1 at position 2 sets Buf[2..5]
      // to 01 00 00 00.
      byte[] qq = BitConverter.GetBytes(intVal);
      for (int i = 0; i < qq.Length; i++)
      {
        Buf[orgPos + i] = qq[i];
      }
    }
    #endregion
  }
}

/*
 * Computes an HMAC-SHA256 of a byte array, keyed with the ASCII bytes of KEY, and returns the
 * 32-byte tag as 64 lowercase hex characters after writing it to the console.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System;

namespace Cymemex.Common.ICFDataManager.Models;
public static class HMACSha256
{
    private const string KEY = "salt_HMACSha256";

    public static string CalculateHash(byte[] buffer)
    {
        var key = Encoding.ASCII.GetBytes(KEY);
        HMACSHA256 myhmacsha256 = new HMACSHA256(key);
        MemoryStream mstream = new MemoryStream(buffer);

        var result = myhmacsha256.ComputeHash(mstream).Aggregate("", (s, e) => s + String.Format("{0:x2}", e), s => s);
        
        Console.WriteLine(result);
        return result;
    }
}

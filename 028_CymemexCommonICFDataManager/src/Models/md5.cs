/*
 * Streams a file through MD5 and returns the 16-byte digest as 32 lowercase hex characters;
 * File.OpenRead throws if the path is missing or unreadable.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Cymemex.Common.ICFDataManager.Models;
public static class md5
{
    public static string CalculateHash(string filePath)
    {
        using (var md5 = MD5.Create())
        {
            if (md5 != null)
            {
                using (var stream = File.OpenRead(filePath))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
            return string.Empty;
        }
    }
}

/*
 * Hashes salt followed by plainText with SHA-256: both arrays are copied into one buffer, salt
 * first, and the 32-byte digest is returned; KEY is not used inside CalculateHash.
 */
using System.Security.Cryptography;

namespace Cymemex.Common.ICFDataManager.Models;
public static class Sha256
{
    public const string KEY = "salt_Sha256";

    public static byte[] CalculateHash(byte[] plainText, byte[] salt)
    {
        var sha = SHA256.Create();

        //Merge
        byte[] _HashPassword = new byte[salt.Length + plainText.Length];
        for (int i = 0; i < salt.Length; i++)
        {
            _HashPassword[i] = salt[i];
        }

        for (int j = 0; j < plainText.Length; j++)
        {
            _HashPassword[salt.Length + j] = plainText[j];
        }

        return sha.ComputeHash(_HashPassword);
    }
}

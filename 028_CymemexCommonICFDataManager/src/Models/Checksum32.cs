/*
 * Hashes the first size bytes of buffer into 32 bits by XOR-ing in each byte and then multiplying
 * by the prime.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Models;
public static class Checksum32
{
    public static uint CalculateHash(byte[] buffer, uint size)
    {
        UInt32 hash = 18652613;   // seed value 
        UInt32 prime = 16777619;  // a prime number multiplier

        // A null buffer returns the seed unchanged, and size must not exceed buffer.Length or the
        // indexing throws.
        if (buffer != null)
        {
            for (UInt32 i = 0; i < size; i++)
            {
                hash ^= buffer[i];
                hash *= prime;
            }
        }

        return hash;
    }
}

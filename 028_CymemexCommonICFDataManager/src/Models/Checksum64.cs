/*
 * Hashes a string to a nonzero 64-bit value: each UTF-16 char is XOR-ed in and multiplied by a
 * prime, then shift-add and shift-xor steps mix the bits.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Models;
public static class Checksum64
{
    public static Int64 ComputeHash(string content)
    {
        UInt64 hash = 14695981039346656037;
        for (int i = 0; i < content.Length; i++)
        {
            hash = (hash ^ content[i]) * 1099511628211;
        }
        hash = (~hash) + (hash << 21);
        hash = hash ^ (hash >> 24);
        hash = (hash + (hash << 3)) + (hash << 8);
        hash = hash ^ (hash >> 14);
        hash = (hash + (hash << 2)) + (hash << 4);
        hash = hash ^ (hash >> 28);
        hash = hash + (hash << 31);
        // The result is never 0, but the cast to Int64 can return negative values.
        if (hash == 0)
        {
            // Replace 0 with something more suitable.Not trivial to find better alternatives.
            hash = hash + 1;
        }
        return (Int64)hash;
    }
}

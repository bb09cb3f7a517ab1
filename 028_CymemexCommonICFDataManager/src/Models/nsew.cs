/*
 * Enum backed by Int32: N is 0, S 1, E 2 and W 3, by declaration order.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Models
{
    public enum nsew : Int32
    {
        N,
        S,
        E,
        W,
    };
}

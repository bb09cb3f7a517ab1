/*
 * Enum of seven change kinds; by declaration order, added is 0 and error is 6.
 */
namespace Cymemex.Common.ICFDataManager.Operators
{
    public enum changed { added, removed, valuechanged, order, sclpath, xmlattrib, error }
}

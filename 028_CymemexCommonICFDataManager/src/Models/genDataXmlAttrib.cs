/*
 * Mutable value type pairing a stereotype string with a description string.
 */
namespace Cymemex.Common.ICFDataManager.Models
{
    public struct genDataXmlAttrib
    {
        public string stereotype;
        public string desc;
    }
}

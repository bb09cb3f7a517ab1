/*
 * Name lookups on an Item's attribs. Strict versions throw unless exactly one attribute matches.
 * The SingleOrDefault versions return null when none matches.
 */
using System.Linq;

namespace Cymemex.Common.ICFDataManager.Models
{

	public static class ExtMethodsForItems
	{
		public static Attrib GetAttribByName(this Item item, string attribName)
		{
			return item.Attributes.Single(at => at.Name == attribName);
		}

		public static ComplexAttrib GetCompAttribByName(this Item item, string attribName)
		{
			return item.ComplexAttributes.SingleOrDefault(at => at.Name == attribName);
		}

		public static string GetAttribValue(this Item item, string attribName)
		{
			// Throws if the name is missing or duplicated, or if Value is null.
			return item.GetAttribByName(attribName).Value.ToString();
		}

		public static string GetNullableAttribValue(this Item item, string attribName)
		{
			// Still throws on duplicate names; only a missing name yields null.
			var p = item.Attributes.SingleOrDefault(at => at.Name == attribName);
			if (p != null)
				return p.Value.ToString();
			else
				return null;
		}
	}

}

/*
 * Finds a complex attrib's attribute by name; Single throws unless exactly one matches.
 */
using System.Linq;

namespace Cymemex.Common.ICFDataManager.Models
{

	public static class ExtMethodsForComplexAttribs
	{
		public static Attrib GetAttribByName(this ComplexAttrib complexAttrib, string attribName)
		{
			return complexAttrib.Attributes.Single(at => at.Name == attribName);
		}
	}

}

/*
 * Extension methods that resolve an Attrib's value into a reference to another element. SolveValue
 * acts only on attribs with a reftype, and hands them to SolveReference. SolveReference follows
 * chains of referencing attribs to a final element. It then uses refAttribToShow to choose either
 * an Attrib or a string to display. CheckIntId separately assigns integer IDs along the parent
 * chain.
 */
using System;
using System.Collections.Generic;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.Models
{
	public static class ExtMethodsForAttribs
	{
		public static Boolean ValueCanHoldAReference(this Attrib attrib)
		{
			return attrib.reftype != null;
		}

		public static void SolveValue(this Attrib attrib)
		{
			if (ValueCanHoldAReference(attrib))
				SolveReference(attrib);
		}

		public static void CheckIntId(this Attrib attrib)
		{
			// Runs only for ID attribs with no TopMostParent set, and calls SetIntID on every
			// ancestor up to the root.
			if (attrib.IdElement == "true" && attrib.TopMostParent == null)
			{
				DataUnit p = attrib.Parent;
				while (p != null)
				{
					p.SetIntID();
					p = p.Parent;
				}
			}
		}

		internal static void SolveReference(this Attrib attrib)
		{
			// Values not wrapped in '%' are plain values, so any earlier resolved reference is
			// cleared.
			if (!attrib._value.StartsAndEndsWith("%"))
			{
				attrib.ReferencedElement = null;
				attrib.ReferencedElementsAttrib = null;
				return;
			}

			try
			{
				DataUnit refElem;
				// A reference to the attrib's own IED is rewritten to a "%$" form; e.g. with Id
				// "IED1", "%IED1.x%" becomes "%$.x%".
				string myIdString = "%" + attrib.GetParent<IED>().Id;
				if (attrib._value.StartsWith(myIdString))
					attrib._value = attrib._value.Replace(myIdString, "%$");
				refElem = DataOperators.GetReferencedElement(attrib._value, attrib, false, true);
				if (refElem == null)
					return;

				// Follows reference chains: while the target is itself a referencing attrib, its
				// value is resolved in turn. An empty link clears the result.
				while (refElem is Attrib referAttr && ValueCanHoldAReference(referAttr))
				{
					if (string.IsNullOrEmpty(referAttr._value))
					{
						attrib.ReferencedElement = null;
						attrib.ReferencedElementsAttrib = null;
						return;
					}
					refElem = DataOperators.GetReferencedElement(referAttr._value, referAttr, false, true);
					// A target resolving to itself would loop forever, so the chain is abandoned.
					if (refElem.Equals(referAttr))
					{
						CentralConsoleAndErrorManager.ThrowErrorDeveloper("Missing 'refAttribToShow' in Attrib : Desc = " + attrib.Desc + ", Name = " + attrib.Name + ", parent.Path =" + attrib.Parent.GetReferenceToElement());
						return;
					}
				}

				attrib.ReferencedElement = refElem;
				// Without refAttribToShow, ReferencedElement stays set. An error is raised unless
				// editing is hidden (ShowEdit "false").
				if(attrib.refAttribToShow==null)
				{
					if (attrib.ShowEdit != "false")
						CentralConsoleAndErrorManager.ThrowErrorDeveloper("Missing 'refAttribToShow' in Attrib : Desc = " + attrib.Desc + ", Name = " + attrib.Name + ", parent.Path =" + attrib.Parent.GetReferenceToElement());
					return;
				}
				var x = DataOperators.EvaluateRefAttribToShow(attrib.refAttribToShow,attrib.ReferencedElement);

				if (x is Attrib refAt)
				{
					attrib.ReferencedElementsAttrib = refAt;
				}
				else
				{
					// When the evaluation yields neither an Attrib nor a string, this stores null.
					attrib.ReferencedElementsValue = x as String;
				}
			}
			catch (Exception)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error loading reference in Attrib : Desc = " + attrib.Desc + ", Name = " + attrib.Name+ ", reference:"+attrib._value+ ", parent.Path =" + attrib.Parent.GetReferenceToElement());
			}
		}

		public static IEnumerable<String> GetEnumValues(this Attrib attrib)
		{
			return DataSource.ICF.Stereotypes.Enumtypes[attrib.Type].Values;
		}
	}

}

using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System;

namespace Cymemex.Common.ICFDataManager.Models
{
	public static class ExtMethodsVarios
	{
		public static IEnumerable<String> FilterList(this GetListValues getList)
		{
			return getList.Filters.Select(en => en.Value);
		}

		/// <summary>
		/// The data sets of the IED: the reference groups below its References whose Features
		/// hold a "datsetName" attribute.
		/// </summary>
		public static IEnumerable<ReferenceGroup> GetDatasets(this IED ied)
		{
			if (ied.References == null)
				return Enumerable.Empty<ReferenceGroup>();
			return ied.References.GetAllChildrenDeep().OfType<ReferenceGroup>()
				.Where(refGroup => refGroup.Features != null && refGroup.Features.Attributes.Any(at => at.Name == "datsetName"));
		}

		/// <summary>
		/// The FCDA items of a data set, in tree order.
		/// </summary>
		public static IEnumerable<Item> GetFCDAs(this ReferenceGroup dataset)
		{
			return dataset.GetAllChildrenDeep().OfType<Item>().Where(item => item.StereotypeChain[0] == "tFCDA");
		}

		/// <summary>
		/// True when every HMI data object of the IED is fully configured (its required attribs set and its
		/// images found); an IED without data objects counts as configured.
		/// </summary>
		public static bool AreIEDDataObjectsFullyConfigured(this IED ied)
		{
			return ied.GetAllChildrenDeep().OfType<HMIDataObject>().All(hdo => hdo.isFullyConfig);
		}

		public static void UpdateComplexAttribList(this DynamicListComplexAttrib dynLC)
		{
			// Returns without changes while the list has no grandparent.
			if (dynLC.Parent.Parent == null)
				return;

			var dynLCmodelType = (DynamicListComplexAttribType)dynLC.ModelType();

			var attribName = dynLCmodelType.getListValues.ToAttrib;
			var complexAttribType = dynLCmodelType._complexAttribType;

			var toAttrib = ((ComplexAttrib)complexAttribType.ModelType())
				.Attributes.Single(at => at.Name == attribName);

			var listAllElements = dynLCmodelType.getListValues.GetElements(dynLC).Cast<DataUnit>();

			// Deferred query: it is enumerated again after removals and additions, so later uses
			// see the current children.
			var cmplAtFindAll = dynLC.ComplexAttributes.Select(cat => cat.Attributes.Single(at => at.Name == attribName));

			// Reference-holding target attribs store a path to each source element; others store
			// the source attrib's raw value.
			var valueList = toAttrib.ValueCanHoldAReference()
								? listAllElements.Select(elem => elem.GetReferenceToElement(dynLC)).ToList()
								: listAllElements.Select(elem => ((Attrib) elem)._value).ToList()
				;

			//deve rimuovere gli attributi it cat che non appartengono più alla lista
			var cmplAtToRemove = cmplAtFindAll.Where(at => !valueList.Any(refer => refer.Equals(at._value))).Select(at => at.Parent).ToList();
			cmplAtToRemove.ForEach(catt =>
				{
					DataOperators.RemoveDataUnit(catt, false, false);
				}
				);

			//dovrà aggiungere gli elementi mancanti
			var missingValues = valueList.Where(refer => !cmplAtFindAll.Any(at => at._value.Equals(refer))).ToList();

			// New complex attribs are created in one batch and then filled in the same order as
			// missingValues.
			List<ComplexAttrib> newList = DataOperators.AddDataUnit(dynLC, complexAttribType.Stereotype,
																			missingValues.Count()).Cast<ComplexAttrib>().ToList();

			int i = 0;

			foreach (var newValue in missingValues)
			{
				var what = newList[i++].Attributes.Single(at => at.Name == attribName);
				what.Value = newValue;
			};

			// Raises Value change notifications for every current entry, including the ones just
			// added.
			cmplAtFindAll.ForEach(
				at => at.OnPropertyChanged("Value")
				);

		}

    }
}

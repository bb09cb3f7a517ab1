using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using static Cymemex.Common.ICFDataManager.Models.Operation;

namespace Wizards
{
    public partial class ImportData
    {
        private const string ICFReference = "ICF";

        /// <summary>
        /// The ICF counterpart of ImportIECData: the references to elements of the ICF model
        /// ("ICF:...") in the control block's Remove and Add operations, under the same OnNew
        /// condition, and in its Import attributes, where a true value brings the template's element
        /// into the target device and a false value deletes the target's one. Elements the target
        /// already holds are not inserted again. The insert works as a partial insert from another
        /// configuration does, and its messages start with the template's name.
        /// </summary>
        public static void ImportICFData(IED iedSource, IED iedTarget, string templateName, DataUnit dataUnit, bool newIED = false)
        {
            List<DataUnit> toInsert = new List<DataUnit>();
            List<DataUnit> toRemove = new List<DataUnit>();
            Item item = dataUnit as Item;

            if (item?.Remove != null && ((!newIED && item.Remove.Condition != "OnNew") || (newIED && item.Remove.Condition == "OnNew")))
            {
                toRemove.AddRange(GetICFElements(item.Remove, iedTarget));
            }

            if (item?.Add != null && ((!newIED && item.Add.Condition != "OnNew") || (newIED && item.Add.Condition == "OnNew")))
            {
                toInsert.AddRange(GetICFElements(item.Add, iedSource, iedTarget));
            }

            // Same order as the IEC import: attributes with a condition first.
            foreach (Attrib elem in dataUnit.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Import != null).OrderBy(elem => string.IsNullOrEmpty(elem.Import.Condition) ? 1 : 0))
            {
                if (Convert.ToBoolean(elem.Value))
                {
                    toInsert.AddRange(GetICFElements(elem.Import, iedSource, iedTarget));
                }
                else
                {
                    toRemove.AddRange(GetICFElements(elem.Import, iedTarget));
                }
            }

            foreach (DataUnit element in toRemove.Distinct().ToList())
            {
                element.RemoveDataUnit(false);
            }

            toInsert = toInsert.Distinct().ToList();
            if (toInsert.Any())
            {
                DataInsert dataInsert = new DataInsert(iedTarget, true);
                dataInsert.AddMessage(templateName);
                dataInsert.PartialInsertSync(toInsert, new Dictionary<Pou, IED>());
            }
        }

        /// <summary>
        /// The ICF elements of ied that the operation's elements name; with a target, only those the
        /// target doesn't hold yet.
        /// </summary>
        private static IEnumerable<DataUnit> GetICFElements(Operation operation, IED ied, IED target = null)
        {
            foreach (Element element in operation.Elements.WhereNotNull().Where(at => at.ObjRef != null && DataOperators.GetTypeReferencedObject(ied, at.ObjRef) == ICFReference))
            {
                if (DataOperators.GetReferencedObject(ied, element.ObjRef) is DataUnit found &&
                    (target == null || FindICFElement(target, element.ObjRef) == null))
                {
                    yield return found;
                }
            }
        }

        /// <summary>
        /// The element an "ICF:" reference names in ied, or null, without reporting a missing one
        /// as an error (for the target, missing is the usual case).
        /// </summary>
        private static DataUnit FindICFElement(IED ied, string objRef)
        {
            string reference = DataOperators.ResolveReferenceObject(ied, objRef, null);
            string[] parts = reference.Split(new char[] { ':' });
            return parts.Length > 1 ? parts[1].GetReferencedElement(ied, false, false) : null;
        }
    }
}

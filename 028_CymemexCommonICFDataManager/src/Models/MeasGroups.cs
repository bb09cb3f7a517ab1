/*
 * Holds the list of measurement groups and validates it. It first checks the whole list for
 * duplicate ids, duplicate descriptions and more than XNamesSOE.MaxNumMeasGroup groups. Then it
 * validates each group through MeasGroup.ValidateMeasGroup. The constructor leaves the list
 * unassigned, so it is filled only through its setter, for example during XML deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class MeasGroups
    {
        public MeasGroups()
        {
        }

        public bool ValidateMeasGroups(bool throwError = true)
        {
            var valid = true;

            // The context opens with " (" and the translated section name. It is passed unchanged
            // to the list-wide check and to every group.
            var additionalInfo = " (" + UITextLookupConverter.Traduccion("SoEMEAGroups");

            valid &= ValidateMeasGroup(MeasGroup, throwError, additionalInfo);
            var groupCounter = 0;
            foreach (var group in MeasGroup)
            {
                valid &= group.ValidateMeasGroup(throwError, additionalInfo);
                groupCounter++;
            }
            return valid;
        }

        [XmlElement("MeasGroup")]
        public List<MeasGroup> MeasGroup { get; set; }
        [XmlIgnore]
        public bool IsMeasGroupValid { get { return ValidateMeasGroup(MeasGroup); } }
        public bool ValidateMeasGroup(List<MeasGroup> measgroup, bool throwError = true, string additionalInfo = null)
        {
            var repeatedGroDds = measgroup.Select(at => at.Id).GetDuplicates();

            if (throwError)
            {
                repeatedGroDds.ForEach(id => XNamesSOE.ThrowError("SoERepeatedIndexGroup", id.ToString(), "", additionalInfo));
            }

            var repeatedDescs = measgroup.Select(at => at.Desc).GetDuplicates();
            if (throwError)
            {
                repeatedDescs.ForEach(id => XNamesSOE.ThrowError("SoERepeatedDescGroup", id, "", additionalInfo));
            }

            if (measgroup.Count > XNamesSOE.MaxNumMeasGroup && throwError)
            {
                XNamesSOE.ThrowError("SoEInvalidNumMeasGroup", measgroup.Count.ToString(), "", additionalInfo);
            }

            // Duplicate ids, duplicate descriptions and the count are reported independently, and
            // any one of them makes the result false.
            return !(repeatedGroDds.Any() || repeatedDescs.Any() || measgroup.Count > XNamesSOE.MaxNumMeasGroup);
        }
    }
}

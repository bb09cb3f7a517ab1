/*
 * Models one SoE signal: a path to a data attribute, its labels, an optional set of acronyms for
 * the attribute's values, and an Event. SetAcronyms fills default acronyms from the attribute's
 * basic type. CheckAcronymOrds tests whether a given set fits that type.
 * ValidateEventsAdditionalInfo checks the event's measurement-group references against a supplied
 * group list. Path resolution and enum lookups read the SCL of DataSource.ICF.SelectedIED, so
 * results follow the currently selected IED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Signal
    {
        /// <summary>
        /// Acronyms stays null here; only the path constructor or a later SetAcronyms call fills
        /// it.
        /// </summary>
        public Signal()
        {
            Labels = new Labels();
            Event = new Event();
        }

        public Signal(String path)
            : this()
        {
            Path = path;
            SetAcronyms();
        }

        public bool ValidateSignal(bool throwError = true, string additionalInfo = null)
        {
            var valid = true;
            valid &= ValidatePath(throwError, additionalInfo);
            valid &= Labels.ValidateLabels(throwError, additionalInfo);
            valid &= ValidateAcronyms(Acronyms, throwError, additionalInfo);

            return valid;
        }

        public void SetAcronyms()
        {
            // Resetting first means a path whose attribute can't be resolved, or whose type isn't
            // one of the three cases below, ends up with no acronyms.
            Acronyms = null;

            var sda = GetDa();
            var bType = sda?.bType;
            switch (bType)
            {
                // BOOLEAN gets ords 0 and 1, and Dbpos gets ords 0 to 3. These match the counts
                // and ranges that CheckAcronymOrds accepts.
                case "BOOLEAN":
                    Acronyms = new Acronyms();
                    Acronyms.AcronymVals.Add(new AcronymVal(0, "OFF"));
                    Acronyms.AcronymVals.Add(new AcronymVal(1, "ON"));
                    break;

                case "Dbpos":
                    Acronyms = new Acronyms();
                    Acronyms.AcronymVals.Add(new AcronymVal(0, "INTERMEDIATE-STATE"));
                    Acronyms.AcronymVals.Add(new AcronymVal(1, "OFF"));
                    Acronyms.AcronymVals.Add(new AcronymVal(2, "ON"));
                    Acronyms.AcronymVals.Add(new AcronymVal(3, "BAD-STATE"));
                    break;

                case "Enum":
                    Acronyms = new Acronyms();
                    var enumType = DataSource.ICF.SelectedIED.RelatedSCL.DataTypeTemplates.GetEnumtype(sda.type);
                    // Each enum ord string goes through short.Parse, which throws if it isn't a
                    // number within the short range.
                    enumType.EnumVal.ForEach(en => Acronyms.AcronymVals.Add(new AcronymVal(short.Parse(en.ord), en.Value)));
                    break;
            }
        }

        [XmlAttribute("path")]
        public string Path { get; set; }
        [XmlIgnore]
        public bool IsPathValid { get { return ValidatePath(); } }
        public bool ValidatePath(bool throwError = true, string additionalInfo = null)
        {
            // A false result covers three cases: empty path, no leading '@', or a path that
            // doesn't resolve in the selected IED's SCL.
            if (string.IsNullOrEmpty(Path) || (!Path[0].Equals('@')) || GetDa() == null)
            {
                if (throwError)
                {
                    XNamesSOE.ThrowError("InvalidDataValue", Path, "SoESignalPath", additionalInfo);
                }
                return false;
            }

            return true;
        }
        private tAbstractDataAttribute GetDa()
        {
            var daStr = Path?.RightOf('@');
            if (daStr != null && XNamesSOE.CheckString(daStr, "^[!-~]*", "", false, 1, 129))
            {
                // Resolution uses the signal DA and FC lists of XNamesSOE, not the measurement
                // lists.
                return DataSource.ICF.SelectedIED.RelatedSCL.CheckDAPath(daStr, XNamesSOE.ValidSignalDAs, XNamesSOE.ValidSignalsFC);
            }

            return null;
        }

        [XmlElement("Labels")]
        public Labels Labels { get; set; }

        [XmlElement("Acronyms")]
        public Acronyms Acronyms { get; set; }
        [XmlIgnore]
        public bool IsAcronymsValid { get { return ValidateAcronyms(Acronyms); } }
        public bool ValidateAcronyms(Acronyms acronyms, bool throwError = true, string additionalInfo = null)
        {
            bool valid = true;

            // A null Acronyms or an empty list passes. Otherwise every value is checked, and all
            // failures are reported.
            if (acronyms != null && acronyms.AcronymVals.AnyAndNotNull())
            {
                foreach (var xElement in acronyms.AcronymVals)
                {
                    valid &= xElement.ValidateValue(xElement.Value, throwError, additionalInfo);
                }
            }
            return valid;
        }
        public bool CheckAcronymOrds(tAbstractDataAttribute da, Acronyms acronyms)
        {
            List<short> acronymOrds = null;

            if (acronyms != null && acronyms.AcronymVals.AnyAndNotNull())
            {
                acronymOrds = acronyms.AcronymVals.Select(ev => ev.Ord).ToList();
                // Any repeated ordinal rejects the set before the type is considered.
                if (acronymOrds.GetDuplicates().Any())
                    return false;
            }

            switch (da.bType)
            {
                case "BOOLEAN":
                    if (acronymOrds != null && acronymOrds.Count == 2)
                    {
                        // With duplicates already excluded, two ords that are each 0 or 1 must be
                        // exactly 0 and 1; a set such as [0, 2] fails.
                        return acronymOrds.All(val => val == 0 || val == 1);
                    }
                    else
                    {
                        return false;
                    }

                case "Dbpos":
                    if (acronymOrds != null && acronymOrds.Count == 4)
                    {
                        // Four distinct ords all within 0 to 3 can only be a permutation of 0, 1,
                        // 2 and 3.
                        return acronymOrds.All(val => val >= 0 && val <= 3);
                    }
                    else 
                    {
                        return false;
                    }

                case "Enum":
                    var daEnum = DataSource.ICF.SelectedIED.RelatedSCL.DataTypeTemplates.GetEnumtype(da.type);
                    if (acronymOrds != null && acronymOrds.Count == daEnum.EnumVal.Count())
                    {
                        // Ords are compared as strings, so ord 5 matches an enum value whose ord
                        // text is "5" but not one whose text is "05".
                        return acronymOrds.All(val => daEnum.EnumVal.Any(en => en.ord == val.ToString()));
                    }
                    else
                    {
                        return false;
                    }

                default:
                    // For any other type only a null Acronyms passes; an Acronyms object with an
                    // empty list still returns false.
                    if (acronyms== null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
            }

        }

        public bool ValidateEventsAdditionalInfo(List<MeasGroup> measGroupList, bool throwError = true, string additionalInfo = null)
        {
            bool valid = true;
            int measCount = 0;
            // Nothing is checked, and the result stays true, when the event has no additional info
            // or no measurement references.
            if (Event.AdditionalInfo != null && Event.AdditionalInfo.Meas != null)
            {
                var duplicateGroups = Event.AdditionalInfo.Meas.Select(at => at.Group).GetDuplicates();
                if (duplicateGroups.Any())
                {
                    if (throwError)
                    {
                        XNamesSOE.ThrowError("RepeatedValue", "(" + string.Join(",", duplicateGroups) + ")", "SoEEventAdditionalInfo", additionalInfo);
                    }
                    valid = false;
                }

                // grupos de medidas existentes
                var measgroupnames = new List<string>();
                var invalidGroups = new List<string>();
                foreach (var mea in Event.AdditionalInfo.Meas)
                {
                    if (measGroupList.AnyAndNotNull(at => at.Id == mea.Group))
                    {
                        // measCount adds up the measurements of every group a reference points to,
                        // and a group referenced twice is counted twice. For example, referencing
                        // group 1 with 10 measurements and group 2 with 25 gives 35, which exceeds
                        // the fixed limit of 32 below.
                        measCount += measGroupList.Where(at => at.Id == mea.Group).WhereNotNull().SelectMany(at1 => at1.Meas).Count();
                        measgroupnames.Add(mea.Group.ToString());
                    }
                    else
                    {
                        invalidGroups.Add(mea.Group.ToString());
                    }
                }
                if (invalidGroups.Any())
                {
                    if (throwError)
                    {
                        XNamesSOE.ThrowError("InvalidDataValue", "(" + string.Join(",", invalidGroups) + ")", "SoEEventAdditionalInfo", additionalInfo);
                    }
                    valid = false;
                }

                // número de medidas existentes
                if (measCount > 32)
                {
                    if (throwError)
                    {
                        // The message lists the ids of the groups that were found; missing groups
                        // were already reported above.
                        XNamesSOE.ThrowError("SoEInvalidNumMeasOfEvent", UITextLookupConverter.Traduccion("SoEEventAdditionalInfoValue") + string.Join(",", measgroupnames), "SoEEventAdditionalInfo", additionalInfo);
                    }
                    valid= false;
                }
            }

            return valid;
        }

        [XmlElement("Event")]
        public Event Event { get; set; }
    }
}

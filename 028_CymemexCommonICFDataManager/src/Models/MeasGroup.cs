/*
 * Models a numbered, described group of measurements and validates it at two levels. First it
 * checks the group's own id and description and its measurement list, looking for duplicate paths
 * and the count limit. Then it validates each measurement in list order. Error context is the
 * caller's text followed by a backslash and the group description, with an index prefix added for
 * each measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class MeasGroup
    {
        public MeasGroup()
        {
            Meas = new List<Mea>();
        }
        public MeasGroup(string id, string desc)
            : this()
        {
            // byte.Parse throws for text that is not a number from 0 to 255, such as "300" or "A".
            // The narrower 1 to 20 range is only checked later, in ValidateId.
            Id = byte.Parse(id);
            Desc = desc;
        }

        public bool ValidateMeasGroup(bool throwError = true, string additionalInfo = null)
        {
            var valid = true;
            valid &= ValidateId(Id, throwError, additionalInfo);
            valid &= ValidateDesc(Desc, throwError, additionalInfo);
            valid &= ValidateMeas(Meas, throwError, additionalInfo + @"\" + Desc);
            var measCounter = 0;
            var indexText = UITextLookupConverter.Traduccion("Index");
            foreach (var mea in Meas)
            {
                // For the third measurement (counter 2) in a group described "Main", the context
                // is " (Index=2)", then the caller's text, then "\Main", assuming "Index"
                // translates to "Index".
                var tempAdditionalInfo = " (" + indexText + "=" + measCounter + ")" + additionalInfo + @"\" + Desc;
                valid &= mea.ValidateMea(throwError, tempAdditionalInfo);
                measCounter++;
            }
            return valid;
        }


        [XmlAttribute("id")]
        public byte Id { get; set; }
        [XmlIgnore]
        public bool IsIdValid { get { return ValidateId(Id); } }
        public bool ValidateId(byte id, bool throwError = true, string additionalInfo = null)
        {
            // The range is inclusive: 1 and 20 pass, 0 and 21 fail.
            if (id >= 1 && id <= 20)
            {
                return true;
            }

            if (throwError)
            {
                XNamesSOE.ThrowError("SoEInvalidGroupId", id.ToString(), "", additionalInfo);
            }
            return false;
        }

        [XmlAttribute("desc")]
        public string Desc { get; set; }
        [XmlIgnore]
        public bool IsDescValid { get { return ValidateDesc(Desc); } }
        public bool ValidateDesc(string desc, bool throwError = true, string additionalInfo = null)
        {
            // The shared check runs without raising errors, so the group-specific
            // "SoEInvalidGroupDesc" error is raised in place of the generic one. It is passed
            // limits 1 and 128.
            if (!XNamesSOE.CheckString(desc, "^[\0-\u00FF]*", "", false, 1, 128))
            {
                if (throwError)
                {
                    XNamesSOE.ThrowError("SoEInvalidGroupDesc", desc, "", additionalInfo);
                }

                return false;
            }

            return true;
        }


        [XmlElement("Mea")]
        public List<Mea> Meas { get; set; }

        // Métodos de validación
        [XmlIgnore]
        public bool IsMeasValid { get { return ValidateMeas(Meas); } }
        public bool ValidateMeas(List<Mea> meas, bool throwError = true, string additionalInfo = null)
        {
            var repeatedValues = meas.Select(mea => mea.Path).GetDuplicates();
            if (throwError)
            {
                // One "RepeatedValue" error is raised for each entry that GetDuplicates returns.
                repeatedValues.ForEach(path => XNamesSOE.ThrowError("RepeatedValue", path, "SoEMeaPath", additionalInfo));
            }

            if (meas.Count > XNamesSOE.MaxNumMeas && throwError)
            {
                XNamesSOE.ThrowError("SoEInvalidNumMeasOfGroup", "", "", additionalInfo);
            }

            // The result is false if either problem is present, whether or not errors were raised.
            return !(repeatedValues.Any() || meas.Count > XNamesSOE.MaxNumMeas);
        }
    }
}

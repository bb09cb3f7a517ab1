/*
 * Holds a signal's client code, physical label and description as XML attributes and validates
 * each one through XNamesSOE.CheckString, each with its own pattern, label and limits.
 * ValidateLabels combines the three results.
 */
using System;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Labels
    {
        public Labels()
        {
            ClientCode = "";
            PhyLabel = "";
            Desc = "{61850Desc}";
        }

        public bool ValidateLabels(bool throwError = true, string additionalInfo = null)
        {
            var valid = true;
            // The non-short-circuit &= keeps every check running after a failure, so with
            // throwError set each bad field reports its own error.
            valid &= ValidateClientCode(ClientCode, throwError, additionalInfo);
            valid &= ValidatePhyLabel(PhyLabel, throwError, additionalInfo);
            valid &= ValidateDesc(Desc, throwError, additionalInfo);

            return valid;
        }

        [XmlAttribute("clientCode")]
        public string ClientCode { get; set; }
        [XmlIgnore]
        public bool IsClientCodeValid { get { return ValidateClientCode(ClientCode); } }
        public bool ValidateClientCode(string clientCode, bool throwError = true, string additionalInfo = null)
        {
            return XNamesSOE.CheckString(clientCode, "^[!-~]*", "SoESignalClientCode", throwError, 0, 32, additionalInfo);
        }

        [XmlAttribute("phyLabel")]
        public string PhyLabel { get; set; }
        [XmlIgnore]
        public bool IsPhyLabelValid { get { return ValidatePhyLabel(PhyLabel); } }
        public bool ValidatePhyLabel(string phyLabel, bool throwError = true, string additionalInfo = null)
        {
            return XNamesSOE.CheckString(phyLabel, "^[!-~]*", "SoESignalPhyCode", throwError, 0, 32, additionalInfo);
        }

        [XmlAttribute("desc")]
        public string Desc { get; set; }
        [XmlIgnore]
        public bool IsDescValid { get { return ValidateDesc(Desc); } }
        public bool ValidateDesc(string desc, bool throwError = true, string additionalInfo = null)
        {
            // The description accepts the wider "\0" to U+00FF class with limits 0 and 128, while
            // both codes use the printable "!" to "~" class with limits 0 and 32.
            return XNamesSOE.CheckString(desc, "^[\0-\u00FF]*", "Desc", throwError, 0, 128, additionalInfo);
        }
    }
}

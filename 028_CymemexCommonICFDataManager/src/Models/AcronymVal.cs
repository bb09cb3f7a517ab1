/*
 * Holds one ordinal and text pair that serializes as an XML element, with the ordinal in an "ord"
 * attribute and the text as content, and checks the text through XNamesSOE.CheckString.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class AcronymVal
    {
        public AcronymVal()
        {
            Value = string.Empty;

        }
        public AcronymVal(short ord, string value)
        {
            Ord = ord;
            Value = value;
        }

        [XmlAttribute("ord")]
        public short Ord { get; set; }
        [XmlText]
        public string Value { get; set; }
        [XmlIgnore]
        public bool IsValueValid { get { return ValidateValue(Value); } }
        public bool ValidateValue(string value, bool throwError = true, string additionalInfo = null)
        {
            // The error label is "A" followed by the ordinal, so ord 2 reports as "A2".
            // IsValueValid uses the default throwError of true, so reading it can raise an error.
            return XNamesSOE.CheckString(value, "^[\0-\u00FF]*", "A" + Ord.ToString(), throwError, 0, 48, additionalInfo);
        }
    }
}

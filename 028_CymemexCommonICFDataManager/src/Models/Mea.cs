/*
 * Describes one measurement, made of an '@'-prefixed path to a data attribute and a syslog
 * description, and validates both. The path is valid only when GetDa resolves it against the SCL
 * of DataSource.ICF.SelectedIED, limited to the measurement DA and FC lists of XNamesSOE. The
 * result therefore depends on which IED is currently selected.
 */
using System;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Mea
    {
        public Mea()
        {
            Path = "";
            DescSysLog = "{61850Desc}";
        }

        public bool ValidateMea(bool throwError = true, string additionalInfo = null)
        {
            var valid = true;
            valid &= ValidatePath(throwError, additionalInfo);
            valid &= ValidateDescSysLog(DescSysLog, throwError, additionalInfo);

            return valid;
        }


        // Ruta de la DA (en ICD)
        [XmlAttribute("path")]
        public string Path { get; set; }
        [XmlIgnore]
        public bool IsPathValid { get { return ValidatePath(); } }
        public bool ValidatePath(bool throwError = true, string additionalInfo = null)
        {
            // The order matters: the empty check guards Path[0], and GetDa runs only for text that
            // starts with '@'.
            if (string.IsNullOrEmpty(Path) || (!Path[0].Equals('@')) || GetDa() == null)
            {
                if (throwError)
                {
                    XNamesSOE.ThrowError("InvalidDataValue", Path, "SoEMeaPath", additionalInfo);
                }
                return false;
            }

            return true;
        }
        public tAbstractDataAttribute GetDa()
        {
            var daStr = Path?.RightOf('@');
            // The text from RightOf('@') is pre-checked without raising errors, using limits 1 and
            // 129. If that check fails, null is returned and the SCL is never queried.
            if (XNamesSOE.CheckString(daStr, "^[!-~]*", "", false, 1, 129))
            {
                return DataSource.ICF.SelectedIED.RelatedSCL.CheckDAPath(daStr, XNamesSOE.ValidMeasDAs, XNamesSOE.ValidMeasFC);
            }

            return null;
        }

        // Syslog text (DescSyslog)
        [XmlAttribute("descSyslog")]
        public string DescSysLog { get; set; }
        [XmlIgnore]
        public bool IsDescSysLogValid { get { return ValidateDescSysLog(DescSysLog); } }
        public bool ValidateDescSysLog(string descSysLog, bool throwError = true, string additionalInfo = null)
        {
            // The syslog description allows only the printable "!" to "~" class, with limits 0 and
            // 21.
            return XNamesSOE.CheckString(descSysLog, "^[!-~]*", "SoEMeaDescSyslog", throwError, 0, 21, additionalInfo);
        }
    }
}

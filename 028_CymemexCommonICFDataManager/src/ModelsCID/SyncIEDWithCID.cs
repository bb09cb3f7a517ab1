using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// Keeps a configuration IED (ICF) and its SCL (CID) in step. Attribs with an sclpath mirror an SCL value: the
    /// CID-to-ICF direction reads those values into the attribs, the ICF-to-CID direction writes the attribs into
    /// the SCL.
    /// </summary>
    public static class SyncIEDWithCID
    {
        /// <summary>Messages of the IEC 61850 validation run by the last SyncIEDWithCIDData.</summary>
        public static List<string> ErrorList = new List<string>();

        /// <summary>
        /// Updates the IED's data from its CID, then validates the IEC 61850 configuration. The messages are left in
        /// ErrorList. In edit mode the validation findings are warnings and don't fail the synchronization; only
        /// errors do.
        /// </summary>
        public static bool SyncIEDWithCIDData(this IED ied, Constants.fileType fileType, bool flagEditMode = true)
        {
            ErrorList = new List<string>();
            if (ied?.RelatedSCL == null)
                return false;
            try
            {
                SynchronizeAttribsFromCID(ied, ied, true);

                bool valid = IECValidation.ValidateIED(ied, flagEditMode, fileType);
                List<Tuple<string, Constants.ErrorType>> messages = IECValidation.GetLastValidationMessages();
                ErrorList.AddRange(messages.Select(msg => msg.Item1));
                return valid || !messages.Any(msg => msg.Item2 == Constants.ErrorType.Error);
            }
            catch (Exception e)
            {
                ErrorList.Add(e.Message);
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SyncIEDWithCID - SyncIEDWithCIDData - Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the IED's data into scl, which becomes the IED's related SCL: every attrib with an sclpath sets the
        /// SCL value (a DAI value, an attribute or a text value) its path leads to.
        /// </summary>
        public static bool SyncCIDwithICFData(IED ied, SCL scl)
        {
            if (ied == null || scl == null)
                return false;
            try
            {
                if (ied.RelatedSCL != scl)
                    ied.RelatedSCL = scl;
                foreach (Attrib attrib in SCLAttribs(ied))
                {
                    WriteAttribToSCL(attrib);
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SyncIEDWithCID - SyncCIDwithICFData - Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Prepares a newly related SCL: it takes the IED's name, loses the LN instances the IED doesn't configure,
        /// gives its values to the IED and gets its revision counters started.
        /// </summary>
        public static void InitializeCID(SCL scl, IED ied)
        {
            if (ied == null)
                return;
            if (scl != null && ied.RelatedSCL != scl)
                ied.RelatedSCL = scl;
            scl = ied.RelatedSCL;
            if (scl?.IED == null || !scl.IED.Any())
                return;

            string iedName = ied.GetIEDNameAttrib_FromIED()?.Value?.ToString();
            string sclName = scl.IED[0].name;
            if (!string.IsNullOrEmpty(iedName) && !string.IsNullOrEmpty(sclName) && iedName != sclName)
            {
                // Only this IED's SCL: the other IEDs of the configuration never referenced the new one.
                CIDOperators.UpdateIEDNameReferences(sclName, iedName, ied, new IED[0]);
            }

            scl.RemoveExtraNodesFromCIDAccording2MinInstancesAtIED(ied);
            SynchronizeAttribsFromCID(ied, ied, true);
            ied.UpdateRevisions(false, true);
        }

        /// <summary>InitializeCID for the SCL already related to the IED.</summary>
        public static void InitializeCID(this IED ied)
        {
            InitializeCID(null, ied);
        }

        /// <summary>
        /// An SCL template holds every LN instance the device could have; the IED configures some of them. For each
        /// kind of LN (prefix and class) the IED maps through sclpaths, the instances it doesn't map are removed with
        /// their references and, when no longer used, their LNodeType. Kinds the IED maps none of are kept whole.
        /// </summary>
        public static void RemoveExtraNodesFromCIDAccording2MinInstancesAtIED(this SCL scl, IED ied)
        {
            tIED sclIED = scl?.IED?.FirstOrDefault();
            if (sclIED == null || ied == null)
                return;
            if (ied.RelatedSCL != scl)
                ied.RelatedSCL = scl;

            var navigator = new SCLNavigator(scl);
            var mapped = new HashSet<tLN>();
            foreach (DataUnit dataUnit in ied.GetAllChildrenDeep().Where(du => !string.IsNullOrEmpty(du.Sclpath)))
            {
                string path = dataUnit.SolveSCLPath(true);
                if (string.IsNullOrEmpty(path))
                    continue;
                string lastStep = path.Split('/').Last();
                if ((lastStep == "LN" || lastStep.StartsWith("LN[")) && navigator.SelectedObject(path) is tLN ln)
                    mapped.Add(ln);
            }
            if (!mapped.Any())
                return;

            var mappedKinds = new HashSet<string>(mapped.Select(LNKind));
            bool removed = false;
            foreach (tLDevice ld in sclIED.GetAllLDevices().ToList())
            {
                if (ld.LN == null)
                    continue;
                foreach (tLN ln in ld.LN.Where(ln => mappedKinds.Contains(LNKind(ln)) && !mapped.Contains(ln)).ToList())
                {
                    ld.LN.Remove(ln);
                    if (scl.DataTypeTemplates?.LNodeType != null &&
                        !sclIED.GetAllLDevices().SelectMany(dev => dev.GetAllLNodes()).Any(other => other.lnType == ln.lnType))
                    {
                        scl.DataTypeTemplates.RemoveLNodeType(ln.lnType);
                    }
                    ln.RemoveLNode(ld, ied, false);
                    removed = true;
                }
            }
            if (removed)
                scl.RemoveInvalidFCDAs();
        }

        private static string LNKind(tAnyLN ln)
        {
            return (ln.prefix ?? string.Empty) + ln.GetlnClass();
        }

        /// <summary>
        /// After the file set has put the settings into the CID, the attribs under root that mirror SCL values take
        /// them from there. With disableTriggers their OnModify triggers don't run (they would write the same values
        /// back).
        /// </summary>
        public static void SynchronizeAttribsFromFileSET(IED ied, DataUnit root, bool disableTriggers)
        {
            if (ied?.RelatedSCL == null || root == null)
                return;
            SynchronizeAttribsFromCID(ied, root, disableTriggers);
        }

        private static void SynchronizeAttribsFromCID(IED ied, DataUnit root, bool disableTriggers)
        {
            bool triggersEnabled = DataOperators.TriggersEnabled;
            if (disableTriggers)
                DataOperators.TriggersEnabled = false;
            try
            {
                foreach (Attrib attrib in SCLAttribs(root))
                {
                    object value = attrib.SCLConvFromCID();
                    if (value == null)
                        continue;
                    if (!string.Equals(attrib.Value?.ToString(), value.ToString()))
                        attrib.Value = value;
                }
            }
            finally
            {
                DataOperators.TriggersEnabled = triggersEnabled;
            }
        }

        private static List<Attrib> SCLAttribs(DataUnit root)
        {
            var attribs = root.GetAllChildrenDeep().OfType<Attrib>().Where(at => !string.IsNullOrEmpty(at.Sclpath)).ToList();
            if (root is Attrib rootAttrib && !string.IsNullOrEmpty(rootAttrib.Sclpath))
                attribs.Insert(0, rootAttrib);
            return attribs;
        }

        /// <summary>
        /// Sets the SCL value the attrib's path leads to: ".../@name" an attribute of the element, a path through a
        /// DAI the DAI's value, any other path the element's text value.
        /// </summary>
        private static void WriteAttribToSCL(Attrib attrib)
        {
            string path = attrib.SolveSCLPath(true);
            if (string.IsNullOrEmpty(path))
                return;
            object value = attrib.SCLConvToCID();
            if (value == null)
                return;
            string text = value.ToString();

            int attribStep = path.LastIndexOf("/@", StringComparison.Ordinal);
            if (attribStep >= 0 && path.IndexOf('/', attribStep + 1) < 0)
            {
                object owner = attrib.FindEquivalentInSCL(path.Substring(0, attribStep), true);
                SetSCLProperty(owner, path.Substring(attribStep + 2), text);
            }
            else if (path.Contains("/DAI"))
            {
                var dai = new DAIHandler(attrib, path, true);
                if (dai.Valid)
                    dai.SetValue(text, 0, false);
            }
            else
            {
                SetSCLProperty(attrib.FindEquivalentInSCL(path, true), "Value", text);
            }
        }

        /// <summary>
        /// Sets the member of an SCL element that has the given XML attribute name (or member name), converting the
        /// text to the member's type; a matching "...Specified" flag is set too.
        /// </summary>
        private static void SetSCLProperty(object element, string name, string text)
        {
            if (element == null)
                return;
            PropertyInfo[] props = element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo prop = props.FirstOrDefault(p => p.GetCustomAttribute<XmlAttributeAttribute>()?.AttributeName == name)
                                ?? props.FirstOrDefault(p => p.Name == name);
            if (prop == null || !prop.CanWrite)
            {
                CentralConsoleAndErrorManager.ThrowWarningDeveloper("SyncIEDWithCID - " + element.GetType().Name + " has no " + name);
                return;
            }

            Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            object converted;
            if (type.IsEnum)
            {
                FieldInfo field = type.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => (f.GetCustomAttribute<XmlEnumAttribute>()?.Name ?? f.Name) == text);
                converted = field != null ? field.GetValue(null) : Enum.Parse(type, text, true);
            }
            else if (type == typeof(bool))
            {
                converted = text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                converted = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            prop.SetValue(element, converted, null);

            PropertyInfo specified = props.FirstOrDefault(p => p.Name == prop.Name + "Specified" && p.PropertyType == typeof(bool));
            if (specified != null && specified.CanWrite)
                specified.SetValue(element, true, null);
        }
    }
}

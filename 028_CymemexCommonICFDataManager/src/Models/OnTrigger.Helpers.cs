using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// The shared pieces of the trigger actions: the value type they pass around (AttribInfo), the
    /// undo record of the changes they make, the parameter and condition resolution, and the
    /// helpers that write values into units and paths.
    /// </summary>
    public static partial class OnTrigger
    {
        #region Types
        /// <summary>
        /// A name and a value: an attribute of a new element (the Attrib's name, a "#zpath#" to it,
        /// or an XML attribute name) and the value to give it.
        /// </summary>
        public class AttribInfo
        {
            public AttribInfo()
            {
            }

            public AttribInfo(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; set; }

            public string Value { get; set; }
        }

        /// <summary>
        /// One change made by a trigger action, held as the action that reverts it.
        /// </summary>
        public class SimpleActionCommand
        {
            private readonly Action undoAction;

            public SimpleActionCommand(Action undoAction)
            {
                this.undoAction = undoAction;
            }

            /// <summary>
            /// Reverts the change.
            /// </summary>
            public void Execute()
            {
                undoAction();
            }
        }
        #endregion

        #region Shared values
        /// <summary>
        /// The changes the running trigger actions made, latest on top. DataUnit.FireTrigger reverts
        /// the ones of a failed trigger and forgets them all when the outermost trigger ends.
        /// </summary>
        public static readonly Stack<SimpleActionCommand> UndoActionsCommands = new Stack<SimpleActionCommand>();

        /// <summary>
        /// The IEC 61850 flag of an IED: its value "false" switches off the triggers that keep the
        /// CID in step with the configuration.
        /// </summary>
        public const string REF_IS61850 = "%$.Features.is61850%";

        /// <summary>
        /// The group of the analog signals of the device, for CIDs of edition 1 and of edition 2.
        /// Both editions keep them in the device's analog resources.
        /// </summary>
        public const string AnalogSignalsPath = "%$.Resources.Analog.0%";

        public const string AnalogSignalsPathEd2 = "%$.Resources.Analog.0%";

        /// <summary>
        /// The digital signals (ISCs) and measures (MEAs) SNMP gives for each switch port, from
        /// IF-MIB (ifOperStatus, ifAdminStatus) and EtherLike-MIB (dot3StatsDuplexStatus). Columns:
        /// short description, description of the state, base OID (the port number is appended),
        /// value of the OID that sets the signal, index of the port's measure of that OID (only on
        /// the first row of each OID; "" for the others) and upper limit of that measure.
        /// </summary>
        public static readonly string[][] SNMPISCs =
        {
            new[] { "OPER STATUS", "UP", ".1.3.6.1.2.1.2.2.1.8.", "1", "0", "7" },
            new[] { "OPER STATUS", "DOWN", ".1.3.6.1.2.1.2.2.1.8.", "2", "", "" },
            new[] { "OPER STATUS", "TESTING", ".1.3.6.1.2.1.2.2.1.8.", "3", "", "" },
            new[] { "OPER STATUS", "UNKNOWN", ".1.3.6.1.2.1.2.2.1.8.", "4", "", "" },
            new[] { "OPER STATUS", "DORMANT", ".1.3.6.1.2.1.2.2.1.8.", "5", "", "" },
            new[] { "OPER STATUS", "NOT PRESENT", ".1.3.6.1.2.1.2.2.1.8.", "6", "", "" },
            new[] { "OPER STATUS", "LOWER LAYER DOWN", ".1.3.6.1.2.1.2.2.1.8.", "7", "", "" },
            new[] { "ADMIN STATUS", "UP", ".1.3.6.1.2.1.2.2.1.7.", "1", "1", "3" },
            new[] { "ADMIN STATUS", "DOWN", ".1.3.6.1.2.1.2.2.1.7.", "2", "", "" },
            new[] { "ADMIN STATUS", "TESTING", ".1.3.6.1.2.1.2.2.1.7.", "3", "", "" },
            new[] { "DUPLEX STATUS", "UNKNOWN", ".1.3.6.1.2.1.10.7.2.1.19.", "1", "", "" },
            new[] { "DUPLEX STATUS", "HALF DUPLEX", ".1.3.6.1.2.1.10.7.2.1.19.", "2", "", "" },
            new[] { "DUPLEX STATUS", "FULL DUPLEX", ".1.3.6.1.2.1.10.7.2.1.19.", "3", "", "" },
        };

        /// <summary>
        /// The last element a related-attribs trigger went through.
        /// </summary>
        public static DataUnit LastAddedElement;
        #endregion

        #region Parameters and conditions
        /// <summary>
        /// Resolves the "$par(n)" marks of the parameters: each is replaced by the n-th parameter
        /// (counted from 1), evaluated from rxUnit when it is a "#zpath#".
        /// </summary>
        public static void ResolveParametersDependency(ref string[] Params, DataUnit caller, DataUnit rxUnit)
        {
            if (Params == null)
                return;
            string[] resolved = (string[])Params.Clone();
            for (int i = 0; i < resolved.Length; i++)
            {
                int start = 0;
                // The search goes on after each inserted value, so a value is never parsed again.
                while (resolved[i] != null && (start = resolved[i].IndexOf("$par(", start, StringComparison.Ordinal)) > -1)
                {
                    int end = resolved[i].IndexOf(')', start);
                    int index;
                    if (end < 0 || !int.TryParse(resolved[i].Substring(start + 5, end - start - 5), out index)
                        || index < 1 || index > Params.Length || index - 1 == i)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - ResolveParametersDependency - wrong parameter reference in <" + resolved[i] + ">");
                        break;
                    }
                    string value = Params[index - 1] ?? string.Empty;
                    if (value.StartsAndEndsWith("#"))
                        value = ZpathOperators.ZpathObtResultado(value, rxUnit ?? caller);
                    resolved[i] = resolved[i].Substring(0, start) + value + resolved[i].Substring(end + 1);
                    start += value.Length;
                }
            }
            Params = resolved;
        }

        /// <summary>
        /// Evaluates a trigger or constraint condition from caller: a "#zpath#" (or a literal)
        /// that holds when its result is "true" or "1". An empty condition holds. The condition
        /// may be written "{condition,allowed}": with allowed "false" a condition that does not
        /// hold is a failure (allowed becomes false and errorMessage, when given, is reported with
        /// the caller's path); by default ("true") the action is just skipped and allowed keeps
        /// its value. A condition that cannot be evaluated is always a failure.
        /// </summary>
        public static bool EvaluateConditions(string conditions, DataUnit caller, ref bool allowed, string errorMessage = null)
        {
            if (string.IsNullOrWhiteSpace(conditions))
                return true;

            string condition = conditions.Trim();
            bool skipWhenNotMet = true;
            if (condition.StartsAndEndsWith("{", "}"))
            {
                string[] parts = condition.Substring(1, condition.Length - 2).SpecialSplitCSVParam();
                condition = parts[0];
                skipWhenNotMet = parts.Length < 2 || parts[1].ToLower() != "false";
                if (string.IsNullOrEmpty(condition))
                    return true;
            }

            string result = condition.StartsAndEndsWith("#") ? ZpathOperators.ZpathObtResultado(condition, caller) : condition;
            if (result != null && (result.Trim().ToLower() == "true" || result.Trim() == "1"))
                return true;

            if (result == null || !skipWhenNotMet)
            {
                allowed = false;
                if (!string.IsNullOrEmpty(errorMessage))
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(errorMessage + conditions + " - " + ZpathOperators.ObtRutaDescriptivaObjeto(caller));
            }
            return false;
        }

        /// <summary>
        /// The pairs of "{name,value},{name,value}..." (a single "{name,value}" too; parts without
        /// braces are taken two by two).
        /// </summary>
        public static IEnumerable<AttribInfo> GetAttribPairList(string pairs)
        {
            var result = new List<AttribInfo>();
            if (string.IsNullOrWhiteSpace(pairs))
                return result;

            string[] parts = pairs.SpecialSplitCSVParam();
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("{"))
                {
                    string[] pair = parts[i].Trim('{', '}').SpecialSplitCSVParam();
                    result.Add(new AttribInfo(pair[0], pair.Length > 1 ? pair[1] : string.Empty));
                }
                else
                {
                    result.Add(new AttribInfo(parts[i], i + 1 < parts.Length ? parts[i + 1] : string.Empty));
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// The element param designates: a "#zpath#" (its "#Rel#" marks first become the caller's
        /// absolute path) evaluated from rxUnit, or a "%reference%".
        /// </summary>
        public static IICFElement GetZpathOrigin(ref string param, DataUnit caller, DataUnit rxUnit)
        {
            if (string.IsNullOrEmpty(param))
                return null;
            param = param.Replace("#Rel#", ZpathOperators.ZpathObtRutaAbsoluta(caller));
            if (param.StartsAndEndsWith("%"))
                return DataOperators.GetReferencedElement(param, caller, false, true);
            return ZpathOperators.ZPathEvaluateGetFirst(param, rxUnit ?? caller);
        }
        #endregion

        #region Writing values
        /// <summary>
        /// Gives target the value value (a "#zpath#" or dictionary text is resolved from caller)
        /// through its Value, so its own checks and triggers run, and records the change for undo.
        /// False when the value is refused.
        /// </summary>
        public static bool ModifyValueInAttrib(string value, Attrib target, DataUnit caller)
        {
            if (target == null)
                return false;
            string newValue = (caller ?? target).ProcessZpathOrDictionary(value) ?? string.Empty;
            string oldValue = target._value;
            if (newValue == (oldValue ?? string.Empty))
                return true;

            target.Value = newValue;
            if ((target._value ?? string.Empty) != newValue)
                return false;
            UndoActionsCommands.Push(new SimpleActionCommand(() => target.Value = oldValue));
            return true;
        }

        /// <summary>
        /// Gives the XML attribute field ("_desc" or "desc") of target the value value (resolved
        /// from caller) and records the change for undo.
        /// </summary>
        public static bool ModifyValueInXmlAttrib(string value, DataUnit target, string fieldName, DataUnit caller)
        {
            if (target == null || string.IsNullOrEmpty(fieldName))
                return false;
            string field = fieldName.StartsWith("_") ? fieldName : "_" + fieldName;
            string newValue = (caller ?? target).ProcessZpathOrDictionary(value) ?? string.Empty;
            string oldValue = target.GetXmlFieldValue(field);
            if (newValue == oldValue)
                return true;

            target.ChangeAttributeValue(field, newValue);
            UndoActionsCommands.Push(new SimpleActionCommand(() => target.ChangeAttributeValue(field, oldValue)));
            return true;
        }

        /// <summary>
        /// Applies the assignments of assignments, "target=value" separated by commas: each target
        /// is a Zpath from rxUnit to Attribs, or to an XML attribute when it ends in "/@name"; each
        /// value a literal or a "#zpath#" from caller. False when a target is not found or a value
        /// is refused.
        /// </summary>
        public static bool ModifyDataInDataUnit(string assignments, DataUnit rxUnit, DataUnit caller)
        {
            if (string.IsNullOrWhiteSpace(assignments))
                return true;

            string absolutePath = ZpathOperators.ZpathObtRutaAbsoluta(caller);
            bool result = true;
            foreach (string assignment in assignments.Trim('{', '}').SpecialSplitCSVParam())
            {
                string[] parts = assignment.Split(new[] { '=' }, 2);
                if (parts.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - ModifyDataInDataUnit - wrong assignment <" + assignment + ">");
                    result = false;
                    continue;
                }
                string target = parts[0].Trim().Replace("#Rel#", absolutePath);
                string value = parts[1].Trim().Replace("#Rel#", absolutePath);

                string xmlAttribute = null;
                string targetPath = target;
                string lastStep = target.Trim('#').Split('/').Last();
                if (lastStep.StartsWith("@"))
                {
                    xmlAttribute = lastStep.Substring(1);
                    targetPath = "#" + target.Trim('#').Substring(0, target.Trim('#').LastIndexOf('/')) + "#";
                }

                List<IICFElement> elements = ZpathOperators.ZPathEvaluate(targetPath, rxUnit)?.ToList();
                if (elements == null || elements.Count == 0)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - ModifyDataInDataUnit - Zpath not found : " + targetPath);
                    result = false;
                    continue;
                }
                foreach (DataUnit element in elements.OfType<DataUnit>())
                {
                    if (!caller.LaunchingTriggerAllowed(element))
                        continue;
                    if (xmlAttribute != null)
                        result &= ModifyValueInXmlAttrib(value, element, xmlAttribute, caller);
                    else if (element is Attrib attrib)
                        result &= ModifyValueInAttrib(value, attrib, caller);
                }
            }
            return result;
        }
        #endregion

        #region Stereotypes
        /// <summary>
        /// The base type of the attrib's stereotype ("DynamicEnumType" for
        /// "DynamicEnumType::tPorts").
        /// </summary>
        public static string ObtBType(Attrib attrib)
        {
            return attrib.StereotypeChain.First() ?? string.Empty;
        }

        /// <summary>
        /// The specific type of the attrib's stereotype ("tPorts" for "DynamicEnumType::tPorts").
        /// </summary>
        public static string ObtBriefStereoType(Attrib attrib)
        {
            return attrib.StereotypeChain.Last() ?? string.Empty;
        }
        #endregion

        #region IEC 61850
        /// <summary>
        /// The DAI names (separated by ';') that show the ICF attribute attribName in a DOI: the
        /// description of a resource goes to the DOI's description, "d" (and its unicode twin
        /// "dU"). Null when the attribute has no DAI.
        /// </summary>
        public static string GetDAIEquivalent(string attribName)
        {
            switch (attribName)
            {
                case "Desc":
                case "Description":
                    return "d;dU";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Marks the paramRev of the LN holding sclPath for update when the value written there is
        /// a parameter: the functional constraint of the caller (or of its nearest ancestor that
        /// has one) is SP, SG or SE. The change is recorded for undo.
        /// </summary>
        public static void UpdateParamRevIfRequired(DataUnit caller, string sclPath)
        {
            string fc = null;
            for (DataUnit unit = caller; unit != null && string.IsNullOrEmpty(fc); unit = unit.Parent)
                fc = unit.fc;
            if (fc != "SP" && fc != "SG" && fc != "SE")
                return;

            IED ied = caller as IED ?? caller.GetParent<IED>();
            tAnyLN ln = ied?.RelatedSCL == null || string.IsNullOrEmpty(sclPath) ? null : FindOwningLN(ied, sclPath);
            if (ln == null || ln.ParamRevUpdate)
                return;
            ln.ParamRevUpdate = true;
            UndoActionsCommands.Push(new SimpleActionCommand(() => ln.ParamRevUpdate = false));
        }

        /// <summary>
        /// The logical node (LN0 or LN) on the way of sclPath.
        /// </summary>

        private static tAnyLN FindOwningLN(IED ied, string sclPath)
        {
            string[] steps = sclPath.SpecialSplit('/', true, true);
            for (int last = steps.Length; last > 0; last--)
            {
                if (steps[last - 1].StartsWith("LN0") || steps[last - 1].StartsWith("LN["))
                    return ied.SCLNav.SelectedObject(string.Join("/", steps.Take(last))) as tAnyLN;
            }
            return null;
        }

        /// <summary>
        /// The SCL path of the data an FCDA item designates (its ldInst, prefix, lnClass, lnInst
        /// and doName attribs), in the form of the sclpaths of the signals:
        /// LDevice[@inst='LD1']/LN[@prefix='' and @lnClass='MMXU' and @inst='1']/DOI[@name='TotW'],
        /// with one SDI step for each further part of doName.
        /// </summary>
        public static string GetSclPathFromFCDAItem(Item fcda)
        {
            string ldInst = fcda.GetNullableAttribValue("ldInst") ?? string.Empty;
            string prefix = fcda.GetNullableAttribValue("prefix") ?? string.Empty;
            string lnClass = fcda.GetNullableAttribValue("lnClass") ?? string.Empty;
            string lnInst = fcda.GetNullableAttribValue("lnInst") ?? string.Empty;
            string[] doNames = (fcda.GetNullableAttribValue("doName") ?? string.Empty).Split('.');

            string path = "LDevice[@inst='" + ldInst + "']/"
                          + (lnClass == "LLN0" ? "LN0" : "LN[@prefix='" + prefix + "' and @lnClass='" + lnClass + "' and @inst='" + lnInst + "']")
                          + "/DOI[@name='" + doNames[0] + "']";
            foreach (string sdi in doNames.Skip(1))
                path += "/SDI[@name='" + sdi + "']";
            return path;
        }

        /// <summary>
        /// The nearest ancestor of element that has an SCL path.
        /// </summary>
        public static DataUnit GetFirstAncestorWithSCLPath(DataUnit element)
        {
            DataUnit ancestor = element?.Parent;
            while (ancestor != null && string.IsNullOrEmpty(ancestor.Sclpath))
                ancestor = ancestor.Parent;
            return ancestor;
        }
        #endregion

        #region Measures
        /// <summary>
        /// The upper end of the range of the measure item for the measure type measureType: the
        /// value of its "Max" attrib (under its "VNRTSettings", or directly under the item), in
        /// the unit the 61850 multiplier gives (divided by 10^multiplier). 1 when found, 0 when
        /// the item gives no numeric range (maxValue is then left as it was).
        /// </summary>
        public static int CalculateMaxInMeasureItem(string measureType, DataUnit measureItem, ref double maxValue, NumberFormatInfo n, short multiplier)
        {
            double rawMax;
            if (!TryGetRangeValue(measureItem, XNames.MAX, n, out rawMax))
                return 0;
            maxValue = rawMax / Math.Pow(10, multiplier);
            return 1;
        }

        /// <summary>
        /// The lower end of the range of the measure item, in the scale maxValue was given: the
        /// value of its "Min" attrib scaled as its "Max" was; 0 when the item has no "Min". 1 when
        /// the range is known, 0 when the item gives no numeric "Max".
        /// </summary>
        public static int CalculateMinInMeasureItem(string measureType, DataUnit measureItem, double maxValue, ref double minLim, NumberFormatInfo n)
        {
            double rawMax;
            if (!TryGetRangeValue(measureItem, XNames.MAX, n, out rawMax))
                return 0;
            double rawMin;
            if (!TryGetRangeValue(measureItem, "Min", n, out rawMin))
            {
                minLim = 0;
                return 1;
            }
            minLim = rawMax == 0 ? rawMin : rawMin * (maxValue / rawMax);
            return 1;
        }

        private static bool TryGetRangeValue(DataUnit measureItem, string name, NumberFormatInfo n, out double value)
        {
            value = 0;
            DataUnit settings = measureItem?.getAllChildren.OfType<ComplexAttrib>().FirstOrDefault(ca => ca.Name == "VNRTSettings");
            Attrib attrib = settings?.getAllChildren.OfType<Attrib>().FirstOrDefault(at => at.Name == name)
                            ?? measureItem?.getAllChildren.OfType<Attrib>().FirstOrDefault(at => at.Name == name);
            return attrib != null && double.TryParse(attrib.Value?.ToString(), NumberStyles.Float, n, out value);
        }
        #endregion
    }
}

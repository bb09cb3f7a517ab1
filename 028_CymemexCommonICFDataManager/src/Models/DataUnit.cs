/*
 * Attrib is a leaf data unit whose value is kept as a string in _value and serialized to XML,
 * while most of its settings (Config, DefaultValue, sclconv, Translatable) fall back to the
 * stereotype model when they are not set locally. Reading Value resolves references first, then
 * the local string through ProcessZpathOrDictionary, then an empty value suited to the type.
 * Writing Value turns the input into a string and checks it against references, base-type limits
 * and constraints, then fires the OnModify trigger. If any step rejects it, a corrector puts the
 * old string back while re-entrant writes are suppressed. SCLConvToCID and SCLConvFromCID
 * translate between the attribute and its SCL counterpart using the two parts of sclconv, and
 * VirtualIEDs is a serializable container of VirtualIED objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.Models
{
    #region Clase Attrib

    /// <summary>
    /// Leaf node of the data tree: getAllChildren always returns a new empty collection, and the
    /// value lives in the serialized "Value" element.
    /// </summary>
    [Serializable]
    public class Attrib : DataUnit
    {
        /// <summary>
        /// Cache filled by SolveReference through the ReferencedElement getter; it is not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public DataUnit referencedElement;
        
        [XmlAttribute("defaultValue")]
        public string _defaultValue { get; set; }

        [XmlElement("Value")]
        public string _value { get; set; }

        [XmlElement("Import")]
        public Operation Import { get; set; }

        [XmlElement("Remove")]
        public Operation Remove { get; set; }

        /// <summary>
        /// When set, this attribute's Value takes precedence over referencedElementsValue and the
        /// local _value in the Value getter.
        /// </summary>
        private Attrib referencedElementsAttrib;

        private string referencedElementsValue;

        /// <summary>
        /// Observer on the referenced attribute's Value; it is swapped by the
        /// ReferencedElementsAttrib setter.
        /// </summary>
        internal Cymemex.Common.ResourceLibrary.Varios.PropertyObserver<Attrib> _ReferencedAtribValueChangeObserver;

        [XmlIgnore]
        public string Config
        {
            get
            {
                // An unset local config walks up the stereotype chain through each model's Config,
                // ending in "Auto" when there is no stereotype; for example, with _config null and
                // a stereotype whose _config is "Manual", the result is "Manual".
                string solveResult = this._config == null ? (StereotypeModel != null ? ((Attrib)StereotypeModel).Config : "Auto") : _config;
                return solveResult;
            }
            set
            {
                _config = value;
            }
        }

        [XmlIgnore]
        public string bType
        {
            get
            {
                // bType is the first entry of StereotypeChain and Type is the last; a null entry
                // yields "normalizedString".
                return StereotypeChain[0] ?? "normalizedString";
            }
        }

        [XmlIgnore]
        public string Type
        {
            get
            {
                return StereotypeChain.Last() ?? "normalizedString";
            }
        }

        [XmlIgnore]
        public string DefaultValue
        {
            get
            {
                // Has no setter; it is null when neither this attribute nor any stereotype in the
                // chain defines a default.
                string solveResult = this._defaultValue == null ? (StereotypeModel != null ? ((Attrib)StereotypeModel).DefaultValue : null) : _defaultValue;
                return solveResult;
            }
        }

        /// <summary>
        /// Serialized raw form; readers should use sclconv, which falls back to the stereotype.
        /// </summary>
        [XmlAttribute("sclconv")]
        public string _sclconv;

        [XmlIgnore]
        public string sclconv
        {
            get
            {
                string solveResult = this._sclconv == null ? (StereotypeModel != null ? ((Attrib)StereotypeModel).sclconv : null) : _sclconv;
                return solveResult;
            }
            set
            {
                _sclconv = value;
            }
        }

        /// <summary>
        /// Given an ICFAttrib, returns the equivalent SCL value.
        /// </summary>
        public object SCLConvToCID()
        {
            // Without a conversion rule, only a local _value is returned (processed through
            // Value); when _value is null the result is null even if a reference would give Value
            // a result.
            if (sclconv == null)
            {
                if (_value != null) return Value;
                else return null;
            }
            // The rule has the form "{toCID,fromCID}": the braces are stripped and the text is
            // split into parts, and only the first part is used in this direction.
            string[] parts = this.sclconv.Trim('{', '}').SpecialSplitCSVParam(false);
            string resultado = ZpathOperators.ZpathObtResultado(parts[0], this);
            // A result wrapped in % is a reference; the referenced Attrib's Value is returned, and
            // if it resolves to nothing or to a non-Attrib, the raw string is returned instead.
            if (resultado.StartsAndEndsWith("%"))
            {
                Attrib resultAttrib = DataOperators.GetReferencedElement(resultado, this, false, true) as Attrib;
                if (resultAttrib != null) return resultAttrib.Value;
            }
            return resultado;
        }

        /// <summary>
        /// Given an SCL Attrib value, returns the equivalent ICFAttrib value.
        /// </summary>
        public object SCLConvFromCID()
        {
            // Objects of these type names, and any tAnyLN, give a null string value instead of
            // their ToString text.
            string[] attribPropsAvoidingValue = new string[] { "tDOI", "tSDI", "tAnyLN" };

            // Find the referenced SCL element.
            object sclAtt = ModelsCID.CIDOperators.FindEquivalentInSCL(this, null, true);
            // With no SCL counterpart, a warning is raised and nothing is synchronized.
            if (sclAtt == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning(this.SolveSCLPath(true) + " Element not found. Unable to synchronize icf data");
                return null;
            }

            // validación de datos
            string strVal;
            // The DAI handler takes priority and gives its first value (index 0); otherwise the
            // value is read through a reflected Value property when one exists.
            ModelsCID.DAIHandler hndDai = new ModelsCID.DAIHandler(this, this.SolveSCLPath(true), true);
            if (hndDai.Valid)
            {
                strVal = hndDai.GetValue(0);
            }
            else
            {
                PropertyInfo pInfo = sclAtt.GetType().GetProperty("Value");
                if (pInfo != null)
                    strVal = pInfo.GetValue(sclAtt, null).ToString();
                else if (attribPropsAvoidingValue.Contains(sclAtt.GetType().ToString()) || sclAtt is tAnyLN)
                    strVal = null;
                else
                    strVal = sclAtt.ToString();
            }

            if (this.sclconv != null)
            {
                string[] parts = this.sclconv.Trim('{', '}').SpecialSplitCSVParam(false);
                // The second part is applied only when the rule has exactly two parts and the
                // second is not blank; otherwise the raw SCL string is returned.
                if (parts.Count() == 2 && !string.IsNullOrWhiteSpace(parts[1]))
                {
                    // A part wrapped in # is a zpath expression; each |scl_value| in it is
                    // replaced with the SCL string before evaluation, so with strVal "3" every
                    // placeholder becomes 3, and a null strVal removes the placeholders.
                    if (parts[1].StartsAndEndsWith("#"))
                        return ZpathOperators.ZpathObtResultado(parts[1].Replace("|scl_value|", strVal), this);

                    // A path that names @lnClass without @prefix is rewritten using the parent IED
                    // before navigation.
                    if (parts[1].Contains(@"@lnClass") && !parts[1].Contains(@"@prefix"))
                        parts[1] = parts[1].ReplaceLnClassWithLnTypeInSclPath(this.GetParent<IED>());

                    // The result is whatever object the navigator selects from the SCL element,
                    // not necessarily a string.
                    ModelsCID.SCLNavigator sclnav = new ModelsCID.SCLNavigator(sclAtt);
                    return sclnav.SelectedObject(parts[1]);
                }
            }
            return strVal;
        }

        [XmlIgnore]
        public string Translatable
        {
            get
            {
                // Returns the string "false" when no level of the stereotype chain defines it.
                string solveResult = this._translatable == null ? (StereotypeModel != null ? ((Attrib)StereotypeModel).Translatable : "false") : _translatable;
                return solveResult;
            }
        }

        [XmlAttribute("translatable")]
        public string _translatable;

        [XmlIgnore]
        public IEnumerable<DynamicEnum> GetDynamicEnumValues
        {
            // The Select is deferred, so each enumeration runs the dynamic enum type's list query
            // against this attribute again and builds new DynamicEnum objects.
            get { return DataSource.ICF.Stereotypes.DynamicEnumtypes[Type].getListValues.GetElements(this).Select(el => new DynamicEnum((dynamic)el, this)); }
        }
        public class DynamicEnum
        {
            /// <summary>
            /// RefToElement is the reference to the element as written from the caller's side;
            /// ElementDesc is the caller's refAttribToShow evaluated on the element, which is an
            /// Attrib's Value text or else the result as a string (null if it is neither).
            /// </summary>
            public DynamicEnum(DataUnit element, Attrib callerAttrib)
            {
                this.RefToElement = DataOperators.GetReferenceToElement(element, callerAttrib);
                object attribObj = DataOperators.EvaluateRefAttribToShow(callerAttrib.refAttribToShow, element);

                Attrib attrib = attribObj as Attrib;
                if (attrib == null)
                    this.ElementDesc = attribObj as string;
                else
                    this.ElementDesc = attrib.Value.ToString();
            }

            /// <summary>
            /// The plain-string form uses the same text as both the reference and the description.
            /// </summary>
            public DynamicEnum(string value, Attrib callerAttrib)
            {
                this.RefToElement = this.ElementDesc = value;
            }

            public string RefToElement { get; private set; }
            public string ElementDesc { get; private set; }
        }

        [XmlIgnore]
        public List<EnumVal> GetEnumVals
        {
            get
            {
                // The enum type is cached after the first successful lookup in this ICF or,
                // failing that, DataSource.ICF; a null result is looked up again on the next
                // access.
                if (EnumType == null)
                    EnumType = (ICF == null ? DataSource.ICF : ICF)?.Stereotypes.Enumtypes[Type];
                return EnumType?.EnumVals;
            }
        }
        [XmlIgnore]
        public List<EnumVal> GetEnumImageVals
        {
            get
            {
                // Unlike GetEnumVals, this lookup is not cached and runs on every access.
                return (ICF == null ? DataSource.ICF : ICF)?.Stereotypes.EnumImageTypes[Type].EnumVals;
            }
        }

        [XmlIgnore]
        public List<EnumVal> GetEnumFonts
        {
            get
            {
                // The list is rebuilt from the installed font families on every access: each Ord
                // is the family's index, and a default entry is appended with Ord equal to the
                // count, so three families give "0", "1", "2" and then "3".
                System.Drawing.Text.InstalledFontCollection IFC = new System.Drawing.Text.InstalledFontCollection();
                List<EnumVal> FontList = new List<EnumVal>();
                for (int i = 0; i < IFC.Families.Length; i++)
                {
                    EnumVal NewFont = new EnumVal();
                    NewFont.Ord = i.ToString() ?? "";
                    NewFont._value = IFC.Families[i].Name;
                    FontList.Add(NewFont);
                }
                EnumVal defaultFont = new EnumVal();
                defaultFont.Ord = IFC.Families.Length.ToString() ?? "";
                defaultFont._value = "--" + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("DefaultFont") + "--";
                FontList.Add(defaultFont);
                return FontList;
            }
        }

        [XmlIgnore]
        public EnumVal GetSelectedEnumVal
        {
            // Matches Value's text against Ord; the result is null when nothing matches, and
            // SingleOrDefault throws if two entries share that Ord.
            get { return this.GetEnumVals.SingleOrDefault(enumVal => enumVal.Ord == this.Value.ToString()); }
        }

        [XmlIgnore]
        public IEnumerable<EnumVal> GetSelectedMSEnumVals
        {
            // Value holds comma-separated Ords, and empty segments are skipped, so "1,,3" selects
            // Ords 1 and 3; Single throws for an Ord that is unknown or duplicated.
            get { return this.Value.ToString().Split(',').Where(val => !string.IsNullOrEmpty(val)).Select(val => this.GetEnumVals.Single(enumVal => enumVal.Ord == val)); }
        }

        [XmlIgnore]
        public string GetEnumValue
        {
            get
            {
                EnumVal enumType = GetSelectedEnumVal;
                // Empty string when no enum entry matches the current value.
                return GetSelectedEnumVal != null ? enumType.Value : string.Empty;
            }
        }
        [XmlIgnore]
        public IEnumerable<string> GetMSEnumValues { get { return this.GetSelectedMSEnumVals.Select(enumVal => enumVal.Value); } }

        /// <summary>
        /// When false, the setter accepts values that fail CheckConstraints, provided the reference
        /// and type checks pass.
        /// </summary>
        [XmlIgnore]
        public bool ValueCorrectionEnabled = true;

        [XmlIgnore]
        public object Value
        {
            get
            {
                // SolveValue refreshes the reference fields first. The precedence is then: the
                // referenced attribute, the referenced string, the non-blank local string, and
                // finally ProperEmptyVal.
                this.SolveValue();
                if (this.referencedElementsAttrib != null)
                    return this.referencedElementsAttrib.Value;
                if (!string.IsNullOrEmpty(this.referencedElementsValue))
                    return this.referencedElementsValue;
                if (!string.IsNullOrWhiteSpace(_value))
                    return this.ProcessZpathOrDictionary(_value);
                else
                    return ProperEmptyVal();
            }
            set
            {
                // Writes that arrive while ValueCorrector restores the old string are dropped, so
                // the restore cannot recurse through bindings.
                if (correctionIsRunning) return;
                string oldValue = _value;

                // A DataUnit is stored as a reference string relative to this attribute.
                if (value is DataUnit)
                    _value = DataOperators.GetReferenceToElement((DataUnit)value, this);
                else if (!(_value == null && (value == null || value.ToString() == string.Empty)))
                    _value = value == null ? string.Empty : parseToString(value);
                else
                    return;

                // An unchanged string causes no validation and no notification.
                if (_value == oldValue) return;
                // A %...% reference must resolve; a literal passes this step unless ValKind is
                // "Ref" and the literal is not empty.
                if (_value.StartsAndEndsWith("%") ? this.CheckValidReference(_value) : !(ValKind == "Ref" & _value != string.Empty))
                {
                    if (this.InternalConstraintForTypes(_value))
                    {
                        // CheckConstraints updates ConstraintsOK, which the next condition reads.
                        this.CheckConstraints();
                        if (!ValueCorrectionEnabled || ConstraintsOK)
                        {
                            // Old_value holds the previous string while the OnModify trigger runs;
                            // if the trigger rejects the change, Old_value is put back to what it
                            // was before this write.
                            string oldOldValue = this.Old_value;
                            this.Old_value = oldValue;
                            if (FireTrigger(nameof(OnModify)))
                            {

                                // On the success path the new string's references are resolved
                                // again before the ID check and the notification.
                                this.SolveValue();
                                this.CheckIntId();
                                OnPropertyChanged(nameof(this.Value));
                                return;
                            }
                            else
                            {
                                this.Old_value = oldOldValue;
                            }
                        }
                    }
                }
                // Reached when any check fails or the trigger rejects the change. For a dynamic
                // enum whose non-empty old value is no longer an option, the new string is kept
                // without reverting and ConstraintsOK is set to false.
                if (this.bType.StartsWith("DynamicEnumType"))
                {
                    if (!string.IsNullOrEmpty(oldValue) && !this.GetDynamicEnumValues.Any(enumVal => enumVal.RefToElement == oldValue))
                    {
                        ConstraintsOK = false;
                        return;
                    }
                    OnPropertyChanged(nameof(GetDynamicEnumValues));
                }

                // Otherwise the old string is restored directly and listeners are notified so they
                // read it again, and ConstraintsOK is then reported as true.
                corrector = ValueCorrector;
                corrector(oldValue);
                ConstraintsOK = true;
            }
        }

        #region Size Info

        /// <summary>
        /// Gets the string length constraints from the bType of this Attrib.
        /// </summary>
        [XmlIgnore]
        public int StringLength
        {
            get
            {
                // The length is the number after the prefix, so "VisString64" gives 64 and
                // "MaskedVisString32" gives 32; any other bType, or a prefix with no number such
                // as "VisString", gives 100.
                if (this.bType != null)
                {
                    string matchPrefix = null;
                    if (this.bType.StartsWith("VisString"))
                        matchPrefix = "VisString";
                    if (this.bType.StartsWith("MaskedVisString"))
                        matchPrefix = "MaskedVisString";
                    int length;
                    if (matchPrefix != null && int.TryParse(this.bType.Substring(matchPrefix.Length), out length))
                    {
                        return length;
                    }
                }
                return 100;
            }
        }

        [XmlIgnore]
        public string FloatFormat
        {
            get
            {
                // A stereotype with exactly one underscore gives a fixed-point format using the
                // text after it as digits, so "FLOAT32_3" gives "F3"; any other count of parts
                // gives "G".
                string[] IIs = this.Stereotype.Split('_');
                switch (IIs.Count())
                {
                    case 2:
                        return "F" + IIs[1];
                    default:
                        return "G";
                }
            }
        }

        #endregion

        /// <summary>
        /// While the corrector is running, the on propertyChanged events should return immediately.
        /// </summary>
        private bool correctionIsRunning;
        private delegate void CorrectorDelegate(string val);
        /// <summary>
        /// The delegate is static and shared by all instances; it is reassigned just before each
        /// use.
        /// </summary>
        private static CorrectorDelegate corrector = null;

        /// <summary>
        /// Writes _value directly, bypassing validation, with correctionIsRunning set so that
        /// setter calls triggered by the notification return at once.
        /// </summary>
        private void ValueCorrector(string oldValue)
        {
            correctionIsRunning = true;
            this._value = oldValue;
            OnPropertyChanged(nameof(this.Value));
            correctionIsRunning = false;
        }

        public object ProperEmptyVal()
        {
            // Returns a boxed integer 0 for INT and FLOAT base types and an empty string for all
            // others.
            return bType.StartsWith("INT") || bType.StartsWith("FLOAT") ? 0 : string.Empty;
        }

        [XmlIgnore]
        public string Old_value { get; set; }

        [XmlIgnore]
        public EnumType EnumType;

        [XmlIgnore]
        public DataUnit ReferencedElement
        {
            get
            {
                // Resolves lazily; while the result stays null, each get calls SolveReference
                // again.
                if (this.referencedElement == null)
                {
                    this.SolveReference();
                }
                return this.referencedElement;
            }
            set
            {
                referencedElement = value;
                OnPropertyChanged(nameof(this.ReferencedElement));
            }
        }

        /// <summary>
        /// Anchored with *, so the whole value must consist of characters from the class, and an
        /// empty string matches.
        /// </summary>
        static Regex specialStringRegX = new Regex(@"^[--¥&]*$", RegexOptions.Compiled);

        /// <summary>
        /// Any control character from U+0000 to U+001F makes a VisString value invalid.
        /// </summary>
        static Regex visStringRegX = new Regex(@"[\x00-\x1F]", RegexOptions.Compiled);

        [XmlIgnore]
        public Attrib ReferencedElementsAttrib
        {
            get { return this.referencedElementsAttrib; }

            set
            {
                // Assigning the same instance does nothing; otherwise the old observer is
                // unregistered and a new one re-raises this attribute's Value change whenever the
                // referenced Value changes.
                if (referencedElementsAttrib == value) return;
                if (this._ReferencedAtribValueChangeObserver != null)
                {
                    this._ReferencedAtribValueChangeObserver.UnregisterHandler(n => n.Value);
                }
                this.referencedElementsAttrib = value;
                if (this.referencedElementsAttrib != null)
                {
                    this._ReferencedAtribValueChangeObserver = (new Cymemex.Common.ResourceLibrary.Varios.PropertyObserver<Attrib>(
                    this.referencedElementsAttrib)).RegisterHandler(n => n.Value, n => { OnPropertyChanged(nameof(this.Value)); });
                }
                OnPropertyChanged(nameof(this.ReferencedElementsAttrib));
            }
        }

        [XmlIgnore]
        public string ReferencedElementsValue
        {
            get { return this.referencedElementsValue; }
            set
            {
                // Always notifies, even when the value is unchanged, unlike
                // ReferencedElementsAttrib.
                this.referencedElementsValue = value;
                OnPropertyChanged(nameof(this.ReferencedElementsValue));
            }
        }

        private bool InternalConstraintForTypes(string value)
        {
            // An empty value passes unless Use is "required", and a %...% reference passes here
            // because the setter checks references separately.
            if ((string.IsNullOrEmpty(value) && Use != "required") || value.StartsAndEndsWith("%"))
                return true;
            string bType = this.bType;
            bool isValid = true;

            // Base types that match none of these prefixes, and INT or FLOAT names missing from
            // the switches, stay valid.
            if (bType.StartsWith("VisString") || bType.StartsWith("MaskedVisString"))
                isValid = value.Trim().Length <= StringLength && !visStringRegX.IsMatch(value);
            else if (bType.StartsWith("SpecialString"))
                isValid = specialStringRegX.IsMatch(value);
            else if (bType.StartsWith("INT"))
            {
                switch (bType)
                {
                    case "INT8": isValid = value.BetweenLimits<sbyte>(sbyte.MinValue, sbyte.MaxValue); break;
                    case "INT16": isValid = value.BetweenLimits<short>(short.MinValue, short.MaxValue); break;
                    // A signed 24-bit range, so "8388608" fails while "-8388608" passes.
                    case "INT24": isValid = value.BetweenLimits<int>(-8388608, 8388607); break;
                    case "INT32": isValid = value.BetweenLimits<int>(int.MinValue, int.MaxValue); break;
                    case "INT128": isValid = value.BetweenLimits<float>(float.MinValue, float.MaxValue); break;
                    case "INT8U": isValid = value.BetweenLimits<byte>(byte.MinValue, byte.MaxValue); break;
                    case "INT16U": isValid = value.BetweenLimits<ushort>(ushort.MinValue, ushort.MaxValue); break;
                    // An unsigned 24-bit range from 0 to 16777215.
                    case "INT24U": isValid = value.BetweenLimits<int>(-0, 16777215); break;
                    case "INT32U": isValid = value.BetweenLimits<uint>(uint.MinValue, uint.MaxValue); break;
                }
            }
            else if (bType.StartsWith("FLOAT"))
            {
                switch (bType)
                {
                    case "FLOAT32": isValid = value.BetweenLimits<float>(float.MinValue, float.MaxValue); break;
                    case "FLOAT64": isValid = value.BetweenLimits<double>(double.MinValue, double.MaxValue); break;
                }
            }
            else if (bType.StartsWith("EnumType"))
            {
                // The value must equal the Ord of one entry of the enum.
                isValid = this.GetEnumVals.Any(enumVal => enumVal.Ord == value);
            }
            else if (bType.StartsWith("EnumImageType"))
                isValid = this.GetEnumImageVals.Any(enumVal => enumVal.Ord == value);
            else if (bType.StartsWith("DynamicEnumType"))
            {
                isValid = (value == string.Empty && Use != "required") || this.GetDynamicEnumValues.Any(enumVal => enumVal.RefToElement == value);
            }
            else if (bType.StartsWith("MSEnumType"))
            {
                string[] values = value.Split(',');

                // An empty value is accepted; otherwise each comma-separated Ord must exist, so
                // "1,2" passes when Ords 0 to 3 are defined.
                isValid = value == string.Empty || values.All(val => this.GetEnumVals.Any(enumVal => enumVal.Ord == val));
            }
            else if (bType.StartsWith("MSDynamicEnumType"))
            {
                string[] values = value.Split(',');

                isValid = value == string.Empty || values.All(val => this.GetDynamicEnumValues.Any(enumVal => enumVal.RefToElement == val));
            }
            else if (bType.StartsWith("tIPv4"))
            {
                if (value != null)
                    foreach (string subVal in value.Split('.'))
                    {
                        int intVal;
                        if (!int.TryParse(subVal, out intVal) || intVal < 0 || intVal > 255)
                        {
                            isValid = false;
                            break;
                        }
                    }
            }
            else if (bType.StartsWith("BOOLEAN"))
            {
                bool val;
                // Accepts "true" or "false" in any casing, and rejects "1".
                isValid = bool.TryParse(value, out val);
            }
            // The error is reported with the value and bType, and false is still returned to the
            // setter.
            if (!isValid) CentralConsoleAndErrorManager.ThrowError(Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("InvalidValue") + value + ", " + bType);
            return isValid;
        }

        private string parseToString(object value)
        {
            // A non-integral FLOAT value that is not a reference is formatted with FloatFormat in
            // the invariant culture, so 2.5 with "F3" becomes "2.500"; integral values keep the
            // Convert.ToString text.
            var rtVal = Convert.ToString(value);
            if (bType.StartsWith("FLOAT") && !string.IsNullOrEmpty(rtVal) && !rtVal.StartsAndEndsWith("%"))
            {
                double dblVal = value is double ? (double)value : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                if (!dblVal.IsInteger()) //if is double, then must be formated to show as it was introduced
                    rtVal = dblVal.ToString(FloatFormat, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            return rtVal;
        }

        /// <summary>
        /// Re-applies the default only when the effective DefaultValue is not empty and the
        /// structured stereotype model defines its own _defaultValue; otherwise _value is left
        /// unchanged.
        /// </summary>
        public void ResetAttrib()
        {
            this.Old_value = string.Empty;
            Attrib StereotypeAttrib = this.StructuredStereotypeModel() as Attrib;
            if (!string.IsNullOrEmpty(this.DefaultValue) && StereotypeAttrib._defaultValue != null)
                this._value = this.ProcessZpathOrDictionary(this.DefaultValue);
            this.constraintsOK = null; // Las constraints se pueden evaluar correctamente sin evaluar el value del atributo. Despues de la evaluación de una constraint, el objeto queda con value = al val del atributo. Si no ponemos la constraint a null, la z-path de la constraint jamas se vuelve a evaluar por control de nulidad en las propiedades
            OnPropertyChanged(nameof(this.Value));
        }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren { get { return new ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>()); } }
    }
    #endregion

    /// <summary>
    /// An IED subtype with no added members, used as the element type of VirtualIEDs.
    /// </summary>
    [Serializable]
    public class VirtualIED : IED
    {
    }

    /// <summary>
    /// A container with the fixed Id "VirtIEDs", whose IEDs are serialized as repeated "IED"
    /// elements.
    /// </summary>
    [Serializable]
    public class VirtualIEDs : DataUnit
    {
        public VirtualIEDs()
        {
            this.virtIEDs = new ObservableCollection<VirtualIED>();
            this.Id = "VirtIEDs";
        }

        [XmlElement("IED")]
        public ObservableCollection<VirtualIED> virtIEDs { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // The children collection is created lazily on first access and is separate from
                // virtIEDs, which it does not include.
                if (this.children == null)
                {
                    this.children = new ObservableCollection<DataUnit>();
                }
                return children;
            }
        }
    }

}

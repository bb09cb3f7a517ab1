using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// Operations between the configuration model (ICF) and its SCL: finding the SCL element of a data unit by its
    /// sclpath, adding and removing SCL elements, the CYMEMEX Private nodes of the CID (module data, settings,
    /// internal mapping) and the CDC and FC tables of IEC 61850-7-3 that the editors use.
    /// </summary>
    public static class CIDOperators
    {
        #region CDC and FC tables

        /// <summary>
        /// The CF (configuration) screens: commands, analog values, energy counters and measurements.
        /// AnalogData, CmdData and EnergyData are the names the IEC configuration tree gives to the same screens.
        /// </summary>
        public enum CFType
        {
            CFCommand,
            CFCommandAnalog,
            CFCalculate,
            CFMea,
            AnalogData = CFCommandAnalog,
            CmdData = CFCommand,
            EnergyData = CFCalculate
        }

        /// <summary>Controllable CDCs (IEC 61850-7-3, controls).</summary>
        public static readonly string[] CDCCommand = { "SPC", "DPC", "INC", "ENC", "BSC", "ISC", "APC", "BAC" };

        /// <summary>Setting CDCs (IEC 61850-7-3, status and analogue settings).</summary>
        public static readonly string[] CDCSetting = { "SPG", "ING", "ENG", "ORG", "TSG", "CUG", "VSG", "ASG", "CURVE", "CSG" };

        /// <summary>
        /// Settings whose value is a device setting, so their DOIs must be mapped to one (an internal id) to be
        /// configured.
        /// </summary>
        public static readonly string[] CDCSettingMustConfig = { "SPG", "ING", "ENG", "ASG", "CURVE" };

        /// <summary>Measured value CDCs (IEC 61850-7-3).</summary>
        public static readonly string[] CDCMea = { "MV", "CMV", "SAV", "WYE", "DEL", "SEQ", "HMV", "HWYE", "HDEL" };

        /// <summary>Counter CDC of the energy screen.</summary>
        private static readonly string[] CDCCalculate = { "BCR" };

        /// <summary>The CDCs shown on each CF screen.</summary>
        public static readonly Dictionary<CFType, string[]> CDCCF = new Dictionary<CFType, string[]>
        {
            { CFType.CFCommand, CDCCommand },
            { CFType.CFCommandAnalog, CDCMea },
            { CFType.CFCalculate, CDCCalculate },
            { CFType.CFMea, CDCMea }
        };

        /// <summary>CDCs of an Ed1 file that no Edition 2 device takes. None are known to be dropped by Ed2.</summary>
        public static readonly string[] CDCUnsupportedInAnyVersion2 = new string[0];

        /// <summary>CDCs of an Ed2.1 file that an Edition 2 device does not take. None are listed.</summary>
        public static readonly string[] CDCUnsupportedInVersion2 = new string[0];

        /// <summary>DA type ids of an Ed2.1 file that an Edition 2 device does not take. None are listed.</summary>
        public static readonly string[] TypesUnsupportedInVersion2 = new string[0];

        /// <summary>Basic types of a DA whose value is made of other attributes (a DAType).</summary>
        public static readonly string[] ComplexDAbTypes = { "Struct" };

        /// <summary>
        /// In Edition 2 files a setting that is declared with the editable FC (SE) is offered with the setting group
        /// FC (SG), the one data sets use.
        /// </summary>
        public static readonly Dictionary<tFCEnum, tFCEnum> ModifiedFCsEd2 = new Dictionary<tFCEnum, tFCEnum>
        {
            { tFCEnum.SE, tFCEnum.SG }
        };

        /// <summary>DAs always offered for a GOOSE input, so an input can at least be assigned to a status value.</summary>
        public static readonly string[] MandatoryDAsInputGoose = { "stVal" };

        /// <summary>
        /// FCs allowed in data sets when the device gives no list: every FC that holds data (not the control, editable
        /// setting or service response ones).
        /// </summary>
        public static readonly List<tFCEnum> AllowedFCsForDataSets = new List<tFCEnum>
        {
            tFCEnum.ST, tFCEnum.MX, tFCEnum.SP, tFCEnum.SG, tFCEnum.SV, tFCEnum.CF, tFCEnum.DC, tFCEnum.EX, tFCEnum.BL, tFCEnum.OR
        };

        /// <summary>Basic types a digital resource (internal id "00"/"04") can feed.</summary>
        private static readonly string[] DigitalBTypes = { "BOOLEAN", "Dbpos", "Tcmd" };

        /// <summary>Basic types an analog resource (internal id "08"/"0C") can feed.</summary>
        private static readonly string[] AnalogBTypes =
            { "INT8", "INT16", "INT24", "INT32", "INT64", "INT8U", "INT16U", "INT24U", "INT32U", "FLOAT32", "FLOAT64", "Enum" };

        private static readonly string[] DigitalResources = { "00", "04" };
        private static readonly string[] AnalogResources = { "08", "0C" };

        #endregion

        #region Private nodes

        /// <summary>Private holding the internal id (resource) a DOI or DA is mapped to.</summary>
        public const string attribTypeForInternalMapping = "cymemex_intMap";
        public const string attribIntID = "intId";
        /// <summary>Private holding free properties of an SCL element.</summary>
        public const string attribTypeForProperty = "cymemex_property";
        /// <summary>Private holding the name a type had before the tool renamed it.</summary>
        public const string attribTypeForOriginalName = "cymemex_originalName";
        public const string attribOriginalName = "name";

        /// <summary>Prefix of the module Privates (cymemex_Settings, cymemex_Logica, ...) of the access point.</summary>
        private const string ModulePrivatePrefix = "cymemex_";
        private const string SettingsModule = "Settings";
        private const string CMPModule = "CMP";
        private const string ZCFPModule = "zCFP";
        private const string LogMapModule = "LogMap";
        /// <summary>Attribute of the zCFP Private telling who wrote the configuration: "I" this tool.</summary>
        private const string StateAttrib = "State";
        private const string StateThisTool = "I";
        /// <summary>Origin given when the CID holds no stored configuration: the model's description is used.</summary>
        private const string NoStoredConfiguration = "0";
        private const string SettingsNamespace = "http://www.cymemex.es/settings";
        private const string PrivateAttribNamespace = "http://www.vendor.example";

        /// <summary>
        /// The module Private "cymemex_" + moduleName of the first IED: looked for in its first access point, then at
        /// IED level. Null when the SCL has none.
        /// </summary>
        public static tPrivate GetPrivateModule(SCL scl, string moduleName)
        {
            tIED ied = scl?.IED?.FirstOrDefault();
            if (ied == null)
                return null;
            string type = ModulePrivatePrefix + moduleName;
            tAccessPoint ap = ied.AccessPoint?.FirstOrDefault();
            return ap?.Private?.FirstOrDefault(priv => priv.type == type) ?? ied.Private?.FirstOrDefault(priv => priv.type == type);
        }

        /// <summary>
        /// Reads the logic description the device wrote in its "Logica" Private. Values that are missing or not
        /// numeric leave the arguments as they are.
        /// </summary>
        public static void GetInfoFromPrivateLogica(tPrivate priv, ref string internalAlias, ref int numInputConf, ref int numOutputConf,
            ref int numOptionalBits, ref string instanceLog, ref string numStepCode, ref int numReserved)
        {
            if (priv == null)
                return;
            internalAlias = priv.GetPrivateAttrib(nameof(internalAlias))?.Value ?? internalAlias;
            instanceLog = priv.GetPrivateAttrib(nameof(instanceLog))?.Value ?? instanceLog;
            numStepCode = priv.GetPrivateAttrib(nameof(numStepCode))?.Value ?? numStepCode;
            numInputConf = ReadInt(priv, nameof(numInputConf), numInputConf);
            numOutputConf = ReadInt(priv, nameof(numOutputConf), numOutputConf);
            numOptionalBits = ReadInt(priv, nameof(numOptionalBits), numOptionalBits);
            numReserved = ReadInt(priv, nameof(numReserved), numReserved);
        }

        private static int ReadInt(tPrivate priv, string attrName, int defaultValue)
        {
            string text = priv.GetPrivateAttrib(attrName)?.Value;
            return int.TryParse(text, out int value) ? value : defaultValue;
        }

        /// <summary>
        /// Removes the module Privates (type "cymemex_...") of every IED and access point, leaving the Privates of the
        /// data model elements (internal mapping, original names) in place.
        /// </summary>
        public static void RemoveCYMEMEXModulePrivateNodes(SCL scl)
        {
            if (scl?.IED == null)
                return;
            foreach (tIED ied in scl.IED)
            {
                ied.Private = RemoveModulePrivates(ied.Private);
                if (ied.AccessPoint == null)
                    continue;
                foreach (tAccessPoint ap in ied.AccessPoint)
                {
                    ap.Private = RemoveModulePrivates(ap.Private);
                }
            }
        }

        private static tPrivate[] RemoveModulePrivates(tPrivate[] privates)
        {
            if (privates == null)
                return null;
            var kept = privates.Where(priv => priv.type == null || !priv.type.StartsWith(ModulePrivatePrefix)).ToArray();
            return kept.Length == 0 ? null : kept;
        }

        /// <summary>
        /// Writes the configuration built for the device into the CID: the compiled configuration (CMP), the zipped
        /// configuration file (zCFP, marked as written by this tool) and the log map, each as base64 text of its
        /// module Private in the first access point. The streams are read from their current position.
        /// </summary>
        public static bool SetDataInCYMEMEXPrivateNodes(SCL scl, string encoding, byte[] cmpBytes, Stream zippedCFP, Stream logMap, IED ied)
        {
            try
            {
                tAccessPoint ap = scl?.IED?.FirstOrDefault()?.AccessPoint?.FirstOrDefault();
                if (ap == null || cmpBytes == null || zippedCFP == null || logMap == null)
                    return false;

                SetModulePrivateData(ap, CMPModule, cmpBytes);
                if (zippedCFP.CanSeek)
                    zippedCFP.Position = 0;
                tPrivate zcfp = SetModulePrivateData(ap, ZCFPModule, ReadAll(zippedCFP));
                SetPrivateAttrib(zcfp, StateAttrib, StateThisTool);
                SetModulePrivateData(ap, LogMapModule, ReadAll(logMap));
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("CIDOperators - SetDataInCYMEMEXPrivateNodes - Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the configuration file stored in the CID (the zCFP Private) to cfpFileName and sets origen to the
        /// State it was stored with ("I" this tool, "Z" the settings tool). A CID without it gives origen "0": no
        /// stored configuration, the model's description is used. False (origen empty) when the data can't be read.
        /// </summary>
        public static bool ExtractPrivateDataFromCID2File(SCL scl, bool overwrite, ref string cfpFileName, ref string origen, string cymemexNsPrefix)
        {
            origen = string.Empty;
            try
            {
                tPrivate zcfp = GetPrivateModule(scl, ZCFPModule);
                byte[] zipped = GetModulePrivateData(zcfp);
                if (zipped == null || zipped.Length == 0)
                {
                    origen = NoStoredConfiguration;
                    return true;
                }

                if (File.Exists(cfpFileName))
                {
                    if (!overwrite)
                        return false;
                    File.Delete(cfpFileName);
                }

                using (var zipStream = new MemoryStream(zipped))
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry entry = archive.Entries.FirstOrDefault();
                    if (entry == null)
                        return false;
                    using (Stream data = entry.Open())
                    using (FileStream file = File.Create(cfpFileName))
                    {
                        data.CopyTo(file);
                    }
                }

                origen = zcfp.GetPrivateAttrib(StateAttrib)?.Value ?? StateThisTool;
                return true;
            }
            catch (Exception e)
            {
                origen = string.Empty;
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("CIDOperators - ExtractPrivateDataFromCID2File - Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The settings kept in the cymemex_Settings Private of the IED's CID (those with no IEC 61850 data
        /// attribute). Null when the CID has no such Private.
        /// </summary>
        public static List<fileSet.setting> GetPrivateSetttings(IED ied)
        {
            tPrivate priv = GetPrivateModule(ied?.RelatedSCL, SettingsModule);
            if (priv == null)
                return null;

            var settings = new List<fileSet.setting>();
            if (priv.Any == null)
                return settings;
            foreach (XmlElement element in priv.Any.OfType<XmlElement>().Where(el => el.LocalName == "setting"))
            {
                var serializer = new XmlSerializer(typeof(fileSet.setting), new XmlRootAttribute("setting") { Namespace = element.NamespaceURI });
                using (var reader = new XmlNodeReader(element))
                {
                    settings.Add((fileSet.setting)serializer.Deserialize(reader));
                }
            }
            return settings;
        }

        /// <summary>
        /// Replaces the content of the cymemex_Settings Private of the IED's CID with the given settings, creating the
        /// Private in the first access point when missing.
        /// </summary>
        public static void ModifyPrivateCymemexSettings(IED ied, List<fileSet.setting> settings)
        {
            tAccessPoint ap = ied?.RelatedSCL?.IED?.FirstOrDefault()?.AccessPoint?.FirstOrDefault();
            if (ap == null || settings == null)
                return;

            tPrivate priv = GetOrAddModulePrivate(ap, SettingsModule);
            var serializer = new XmlSerializer(typeof(fileSet.setting), new XmlRootAttribute("setting") { Namespace = SettingsNamespace });
            var ns = new XmlSerializerNamespaces();
            ns.Add("", SettingsNamespace);
            var nodes = new List<XmlNode>();
            foreach (fileSet.setting setting in settings)
            {
                var doc = new XmlDocument();
                using (XmlWriter writer = doc.CreateNavigator().AppendChild())
                {
                    serializer.Serialize(writer, setting, ns);
                }
                nodes.Add(doc.DocumentElement);
            }
            priv.Any = nodes.ToArray();
        }

        private static tPrivate GetOrAddModulePrivate(tAccessPoint ap, string moduleName)
        {
            string type = ModulePrivatePrefix + moduleName;
            tPrivate priv = ap.Private?.FirstOrDefault(p => p.type == type);
            if (priv == null)
            {
                priv = new tPrivate { type = type };
                ap.Private = (ap.Private ?? new tPrivate[0]).AddToArray(priv);
            }
            return priv;
        }

        private static tPrivate SetModulePrivateData(tAccessPoint ap, string moduleName, byte[] data)
        {
            tPrivate priv = GetOrAddModulePrivate(ap, moduleName);
            priv.Any = new XmlNode[] { new XmlDocument().CreateTextNode(Convert.ToBase64String(data)) };
            return priv;
        }

        private static byte[] GetModulePrivateData(tPrivate priv)
        {
            if (priv?.Any == null)
                return null;
            string text = string.Concat(priv.Any.OfType<XmlCharacterData>().Select(node => node.Value)).Trim();
            return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
        }

        private static void SetPrivateAttrib(tPrivate priv, string attrName, string value)
        {
            XmlAttribute attrib = priv.GetPrivateAttrib(attrName);
            if (attrib == null)
            {
                attrib = new XmlDocument().CreateAttribute(attrName, PrivateAttribNamespace);
                priv.AnyAttr = (priv.AnyAttr ?? new XmlAttribute[0]).AddToArray(attrib);
            }
            attrib.Value = value;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        #endregion

        #region Model

        /// <summary>The device model of an SCL IED: its type.</summary>
        public static string GetModel(this tIED ied)
        {
            return ied?.type;
        }

        /// <summary>The device model of the first IED of the SCL.</summary>
        public static string GetModel(SCL scl)
        {
            return GetModel(scl?.IED?.FirstOrDefault());
        }

        /// <summary>
        /// SCL LN prefix (tPrefix): empty, or a letter followed by letters, digits or '_', at most 11 characters.
        /// </summary>
        public static bool IsValidLnPrefix(string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
                return true;
            return prefix.Length <= 11 && Regex.IsMatch(prefix, "^[A-Za-z][0-9A-Za-z_]*$");
        }

        /// <summary>
        /// Whether a resource can feed a data attribute of basic type bType: the first two characters of the internal
        /// id give the kind, "00"/"04" digital signals and "08"/"0C" analog signals.
        /// </summary>
        public static bool CheckTypeMatch(this string bType, string intId)
        {
            if (string.IsNullOrEmpty(bType) || string.IsNullOrEmpty(intId) || intId.Length < 2)
                return false;
            string kind = intId.Substring(0, 2).ToUpper();
            if (DigitalBTypes.Contains(bType))
                return DigitalResources.Contains(kind);
            if (AnalogBTypes.Contains(bType))
                return AnalogResources.Contains(kind);
            return false;
        }

        /// <summary>
        /// Removes from the data sets of the IED's CID the FCDAs that no longer point at data, and returns them as
        /// "path - data set" texts.
        /// </summary>
        public static List<string> RemoveInvalidFCDAs(IED ied)
        {
            if (ied?.RelatedSCL == null)
                return new List<string>();
            return ied.RelatedSCL.RemoveInvalidFCDAs();
        }

        #endregion

        #region SCL elements of the data units

        /// <summary>
        /// The SCL element (or attribute value) of a data unit: sclPath, or the data unit's own sclpath when null, is
        /// resolved in the SCL of the data unit's IED. Null when not found; the warning is shown on request.
        /// </summary>
        public static object FindEquivalentInSCL(this DataUnit dataUnit, string sclPath = null, bool showWarningIfNotExists = false)
        {
            if (dataUnit == null)
                return null;
            IED ied = dataUnit as IED ?? dataUnit.GetParent<IED>();
            string path = sclPath ?? dataUnit.SolveSCLPath(true);
            if (ied?.RelatedSCL == null || string.IsNullOrEmpty(path))
            {
                if (showWarningIfNotExists)
                    CentralConsoleAndErrorManager.ThrowWarningDeveloper("FindEquivalentInSCL - no SCL or sclpath for " + dataUnit.Name);
                return null;
            }

            object found = ied.SCLNav.SelectedObject(path);
            if (found == null && showWarningIfNotExists)
                CentralConsoleAndErrorManager.ThrowWarningDeveloper("FindEquivalentInSCL - element not found in SCL: " + path);
            return found;
        }

        /// <summary>
        /// Adds node to the SCL element parentNode: appended to the member that holds elements of its type (an array
        /// or list), or set in a single member of its type that is empty.
        /// </summary>
        public static bool AddSCLElement(object node, object parentNode)
        {
            if (node == null || parentNode == null)
                return false;
            Type nodeType = node.GetType();
            var members = ElementMembers(parentNode.GetType()).ToList();
            // Members declared for exactly this type come before the ones of a base type.
            foreach (PropertyInfo prop in members.OrderBy(p => ItemType(p.PropertyType) == nodeType ? 0 : 1))
            {
                Type itemType = ItemType(prop.PropertyType);
                if (itemType == null || !itemType.IsAssignableFrom(nodeType))
                    continue;

                if (prop.PropertyType.IsArray)
                {
                    var current = (Array)prop.GetValue(parentNode, null);
                    int length = current?.Length ?? 0;
                    Array grown = Array.CreateInstance(itemType, length + 1);
                    if (current != null)
                        Array.Copy(current, grown, length);
                    grown.SetValue(node, length);
                    prop.SetValue(parentNode, grown, null);
                    return true;
                }
                if (typeof(IList).IsAssignableFrom(prop.PropertyType))
                {
                    var list = (IList)prop.GetValue(parentNode, null);
                    if (list == null)
                    {
                        list = (IList)Activator.CreateInstance(prop.PropertyType);
                        prop.SetValue(parentNode, list, null);
                    }
                    list.Add(node);
                    return true;
                }
                if (prop.GetValue(parentNode, null) == null)
                {
                    prop.SetValue(parentNode, node, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes node from the SCL element parent: taken out of the array or list that holds it, or cleared from
        /// the member that references it.
        /// </summary>
        public static bool DeleteSCLElement(object node, object parent)
        {
            if (node == null || parent == null)
                return false;
            foreach (PropertyInfo prop in ElementMembers(parent.GetType()))
            {
                object value = prop.GetValue(parent, null);
                if (value == null)
                    continue;
                if (ReferenceEquals(value, node))
                {
                    prop.SetValue(parent, null, null);
                    return true;
                }
                if (value is Array array)
                {
                    int index = Array.IndexOf(array, node);
                    if (index < 0)
                        continue;
                    Type itemType = array.GetType().GetElementType();
                    Array shrunk = Array.CreateInstance(itemType, array.Length - 1);
                    Array.Copy(array, 0, shrunk, 0, index);
                    Array.Copy(array, index + 1, shrunk, index, array.Length - index - 1);
                    prop.SetValue(parent, shrunk.Length == 0 ? null : shrunk, null);
                    return true;
                }
                if (value is IList list && list.Contains(node))
                {
                    list.Remove(node);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Writable members of an SCL type that hold child elements.</summary>
        private static IEnumerable<PropertyInfo> ElementMembers(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(XmlIgnoreAttribute), true)
                            && p.PropertyType != typeof(string) && !p.PropertyType.IsValueType);
        }

        /// <summary>Element type of an array or generic list member, or the member's own type.</summary>
        private static Type ItemType(Type memberType)
        {
            if (memberType.IsArray)
                return memberType.GetElementType();
            if (memberType.IsGenericType && typeof(IList).IsAssignableFrom(memberType))
                return memberType.GetGenericArguments()[0];
            return memberType;
        }

        /// <summary>
        /// Marks for a paramRev update the LN that holds the SCL element at sclPath (a setting that changed).
        /// </summary>
        public static bool UpdateParamRev(IED ied, string sclPath)
        {
            tAnyLN ln = FindOwningLN(ied, sclPath);
            if (ln == null)
                return false;
            ln.ParamRevUpdate = true;
            return true;
        }

        /// <summary>
        /// Marks for a confRev update the control block at sclPath (or the LN holding it, when the path reaches no
        /// control block), whose published content changed.
        /// </summary>
        public static bool UpdateConfRev(DataUnit dataUnit, string sclPath)
        {
            object found = dataUnit.FindEquivalentInSCL(sclPath, true);
            if (found is tControl control)
            {
                control.ConfRevUpdate = true;
                return true;
            }
            IED ied = dataUnit as IED ?? dataUnit?.GetParent<IED>();
            tAnyLN ln = FindOwningLN(ied, sclPath);
            if (ln == null)
                return false;
            ln.ConfigRevUpdate = true;
            return true;
        }

        private static tAnyLN FindOwningLN(IED ied, string sclPath)
        {
            if (ied?.RelatedSCL == null || string.IsNullOrEmpty(sclPath))
                return null;
            // The nearest logical node among the path's element and its ancestors.
            return ied.SCLNav.SelectedObjects(sclPath.TrimEnd('/') + "/ancestor-or-self::*")
                .Select(nav => (nav as sdf.XPath.ObjectXPathNavigator)?.Object)
                .OfType<tAnyLN>()
                .LastOrDefault();
        }

        #endregion

        #region IED name

        /// <summary>
        /// Renames the IED oldName to newName in the SCL of ied: the IED itself, its type ids that carry the name, and
        /// every reference to it (connected access points, ExtRefs, report clients, LGOS/LSVS control block
        /// references). The SCLs of the other IEDs are updated too: those given, or else every IED of the open
        /// configuration, except while IEDs are being inserted from another file.
        /// </summary>
        public static void UpdateIEDNameReferences(string oldName, string newName, IED ied, IEnumerable<IED> ieds = null)
        {
            if (ied?.RelatedSCL == null || string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName) || oldName == newName)
                return;

            SCL scl = ied.RelatedSCL;
            tIED renamed = scl.IED?.FirstOrDefault(i => i.name == oldName) ?? scl.IED?.FirstOrDefault();
            if (renamed == null)
                return;
            List<string> ldInsts = renamed.GetAllLDevices().Select(ld => ld.inst).ToList();

            scl.DataTypeTemplates?.UpdateIedNameFromDataTypeTemplates(renamed, oldName, newName, ied);
            RenameIEDInSCL(scl, oldName, newName, ldInsts);

            IEnumerable<IED> others = ieds;
            if (others == null && !GlobalVariables.SCLUpdateIEDNameCalledFromInsertIED)
                others = DataSource.ICF?.IEDs;
            if (others == null)
                return;
            foreach (IED other in others.Where(o => o != null && o != ied && o.RelatedSCL != null && o.RelatedSCL != scl))
            {
                RenameIEDInSCL(other.RelatedSCL, oldName, newName, ldInsts);
            }
        }

        private static void RenameIEDInSCL(SCL scl, string oldName, string newName, List<string> ldInsts)
        {
            scl.IED?.Where(i => i.name == oldName).ForEach(i => i.name = newName);

            scl.Communication?.SubNetwork?.Where(sn => sn.ConnectedAP != null)
                .SelectMany(sn => sn.ConnectedAP)
                .Where(cap => cap.iedName == oldName)
                .ForEach(cap => cap.iedName = newName);

            if (scl.IED == null)
                return;
            foreach (tAnyLN ln in scl.IED.SelectMany(i => i.GetAllLDevices()).SelectMany(ld => ld.GetAllLNodes()))
            {
                ln.Inputs?.ExtRef?.Where(ext => ext.iedName == oldName).ForEach(ext => ext.iedName = newName);

                ln.ReportControl?.Where(rc => rc.RptEnabled?.ClientLN != null)
                    .SelectMany(rc => rc.RptEnabled.ClientLN)
                    .Where(client => client.iedName == oldName)
                    .ForEach(client => client.iedName = newName);

                string lnClass = ln.GetlnClass();
                if (ln.DOI == null || (lnClass != "LGOS" && lnClass != "LSVS"))
                    continue;
                // Control block references read "<IED name><LD inst>/LLN0.<control block>".
                foreach (tDAI setSrcRef in ln.DOI.Where(doi => doi.name == "GoCBRef" || doi.name == "SvCBRef")
                             .Select(doi => doi.GetDAI("setSrcRef")).Where(dai => dai != null))
                {
                    string value = setSrcRef.GetValue(0);
                    if (value != null && ldInsts.Any(inst => value.StartsWith(oldName + inst + "/")))
                        setSrcRef.SetValue(newName + value.Substring(oldName.Length), 0);
                }
            }
        }

        #endregion
    }
}

/*
 * Keeps an IED's protection settings, user settings and event-mask settings in a per-IED
 * dictionary (ied.fileSetSettingsDicco) and moves their values between an XML fileset file, that
 * dictionary and the data attributes of the IED's IEC 61850 CID model. Loading builds the
 * dictionary entries (AddSettingToDiccio), then fills values from private settings stored in the
 * CID or by reading and converting the mapped CID attributes. Importing a fileset deserializes it
 * and pushes changed values into the dictionary and the CID; exporting walks the dictionary in
 * hexadecimal key order and serializes it back to XML. Each setting's conversion between the two
 * text formats is driven by a conversion code and comma-separated parameters, with
 * print_float_value producing short decimal text. The static DOIDictionary is shared by all calls
 * and rebuilt for the current IED by AddSettingToDiccio, so that call must come before any mapping
 * to the CID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.Unity;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.Services.ExternalApplicationService;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.XMLLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;

namespace Cymemex.Common.ICFDataManager.Models
{
    public class fileSet
    {
        /// <summary>
        /// Prefix of signal intIds whose removal or rename touches setting values and event masks;
        /// ids starting with it get NullDigSignal when the signal is removed.
        /// </summary>
        public const string USERSIGNAL = "04";
        /// <summary>
        /// Mask prefixes: each is joined to the last characters of a referenced element's intId to
        /// form the intId of one event-mask setting.
        /// </summary>
        public const string IAJSMSUCESO = "24";
        public const string IAJSMSUCESOSOE = "2c";
        public const string IAJSMSUCESOSOEFACILITY = "34";
        public const string IAJSMSUCESOSOESEVERITY = "3c";
        /// <summary>
        /// All four mask prefixes, walked by UpdateEventMaskSetting so that every mask of a renamed
        /// event is re-keyed.
        /// </summary>
        private static string[] IAJSMSUCESOS = { IAJSMSUCESO, IAJSMSUCESOSOE, IAJSMSUCESOSOEFACILITY, IAJSMSUCESOSOESEVERITY };
        /// <summary>
        /// Values given to newly created mask entries of each kind; entries already in the
        /// dictionary keep their values.
        /// </summary>
        public const string DEFAULTVALUE_IAJSMSUCESO = "0";
        public const string DEFAULTVALUE_IAJSMSUCESOSOE = "0";
        public const string DEFAULTVALUE_IAJSMSUCESOSOEFACILITY = "1";
        public const string DEFAULTVALUE_IAJSMSUCESOSOESEVERITY = "2";
        /// <summary>
        /// Attribute id looked up on each event item; it must occur exactly once per item or Single
        /// throws.
        /// </summary>
        public const string PROCOMEEVENT_IDREF = "idref";
        /// <summary>
        /// Replacement values written into setting values that referenced a removed signal: the
        /// digital one for ids starting with USERSIGNAL, the analog one for ids starting with "0C".
        /// </summary>
        private const string NullDigSignal = "00007fff";
        private const string NullAnalogSignal = "080001ff";

        /// <summary>
        /// Root of a fileset loaded into an instance; GetSettings throws while it is still null.
        /// </summary>
        public fileSetCYMEMEX FileSet { get; set; }

        /// <summary>
        /// Returns a new list, so adding or removing items does not change FileSet, although the
        /// setting objects themselves are shared.
        /// </summary>
        public List<setting> GetSettings() => FileSet.CYMEMEXSettings.settings.ToList();

        /// <summary>
        /// Reads a whole fileset file into the object model and throws on a missing file or XML the
        /// serializer cannot read. FileShare.ReadWrite lets the file be read while another process
        /// keeps it open for writing.
        /// </summary>
        public static fileSetCYMEMEX DeserializeObject(string filename)
        {
            var ser = new XmlSerializer(typeof(fileSetCYMEMEX));
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fileStream))
            {
                return (fileSetCYMEMEX)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// XML root: the public fields xmlFileVersion and model are serialized as child elements;
        /// CreateFileSet writes "1.0" and the IED model type, and IsValidFileset and
        /// UpdateSettingsFromFileSet reject a file whose model differs from the expected one.
        /// </summary>
        public class fileSetCYMEMEX
        {
            /// <summary>
            /// definido para futuras revisiones del xml y que a veces viene como null y no saltaba al error de load  
            /// </summary>
            public string xmlFileVersion;
            public string model;
            /// <summary>
            /// Creating the container here gives a fresh root that is ready to receive a settings
            /// list, as CreateFileSet uses it.
            /// </summary>
            public fileSetCYMEMEX()
            {
                CYMEMEXSettings = new CYMEMEX_Settings();
            }

            /// <summary>
            /// Element name and namespace must match the file; an unmatched element is skipped by
            /// the serializer and the constructor's empty settings list stays.
            /// </summary>
            [XmlElement("cymemex_Settings", Type = typeof(CYMEMEX_Settings), Namespace = "http://www.cymemex.es/settings")]
            public CYMEMEX_Settings CYMEMEXSettings { get; set; }
        }
        public class CYMEMEX_Settings
        {
            public CYMEMEX_Settings()
            {
                settings = new List<setting>();
            }
            /// <summary>
            /// Settings are repeated "setting" elements directly inside the container, with no
            /// wrapping list element.
            /// </summary>
            [XmlElement("setting")]
            public List<setting> settings { get; set; }
        }
        /// <summary>
        /// One setting: intId is the dictionary key, and Values holds one entry per settings group,
        /// or a single entry for an ungrouped setting.
        /// </summary>
        public class setting
        {
            public setting()
            {
                Values = new List<Value>();
            }

            [XmlElement("value")]
            public List<Value> Values { get; set; }

            /// <summary>
            /// Hexadecimal text; UpdateSettingsInDiccio and CreateListSettingsFileSet sort by
            /// Convert.ToInt64(key, 16), which throws for any other text.
            /// </summary>
            [XmlAttribute]
            public string intId;

            /// <summary>
            /// Not written to XML; CreateListSettingsFileSet sets it when the entry is attached to
            /// a CID attribute.
            /// </summary>
            [XmlIgnore]
            public bool Is61850 { get; set; }

        }
        /// <summary>
        /// One value: the element text, plus sGrp, the 1-based group number that is filled only for
        /// grouped settings; a null sGrp is left out of the XML by the serializer.
        /// </summary>
        public class Value
        {
            public Value()
            {
                // Starts empty so a value element without text keeps an empty string instead of
                // null.
                value = string.Empty;
            }
            [XmlText]
            public string value { get; set; }
            [XmlAttribute]
            public string sGrp;
        }

        public delegate void UpdateDelegate(string s);

        /// <summary>
        /// Lookup keyed by DOI intId, filled by ExtMthds.GetDOIDictionary from the first IED
        /// element of ied.SCL and read by UpdateRefToSettingInCID; being static, it reflects only
        /// the IED last passed to AddSettingToDiccio.
        /// </summary>
        public static System.Linq.ILookup<string, tDOI> DOIDictionary { get; set; }

        /// <summary>
        /// True only when the IED's protection settings point to an external file with exactly this
        /// name; loading, pushing to the CID and value checking are all gated on it.
        /// </summary>
        public static bool IsFileSetProtectionSettings(IED ied)
        {
            if (ied.ProtectionSettings != null && ied.ProtectionSettings.externalFile != null && ied.ProtectionSettings.externalFile.name == "SettingsFromCIDToFileSET")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// User settings are recognised only by the "14" prefix of their intId;
        /// AddUserSettingsDefToDiccio prunes stale entries with this prefix and Range C handling
        /// skips them.
        /// </summary>
        private static bool IsUserSetting(string intId)
        {
            if (intId.StartsWith("14"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts one value from fileset text to CID text using the conversion code (nFunConv)
        /// and comma-separated parameters of the setting's mapped DOI. It returns false, leaving
        /// result unassigned, when the mapping is missing, the value is empty or non-numeric for a
        /// code that needs a number, the parameters are too few, the data type does not fit, or the
        /// code is unknown. SetValueToCID calls it per group and stops at the first false.
        /// </summary>
        public static bool ConvertValueFileSetFormatToCID(Setting.SettingInfoDM setting, string value_ZP, string data_type, ref string result)
        {
            float aux;
            string[] param = null;

            // The rule comes from the DOI the setting is mapped to (intIdMapped), so an unmapped
            // setting cannot be converted.
            Setting.Intdoi intDOI = setting.GetIntdoi(setting.intIdMapped);
            if (intDOI == null) { return false; }

            string functConversion = intDOI.nFunConv;
            string functParam = intDOI.paramFunconv;
            NumberFormatInfo nfi;

            // Code "0" copies the text unchanged and is the only one accepting an empty value;
            // every other code except "17", which takes "hh:mm" text, also needs text that
            // decimal.TryParse accepts.
            if (string.IsNullOrEmpty(value_ZP) && functConversion != "0")
            {
                return false;
            }
            else if (functConversion != "0" && functConversion != "17" && !decimal.TryParse(value_ZP, out _))
            {
                return false;
            }

            // Parameters and values are parsed with "." as decimal separator whatever the current
            // culture is.
            nfi = new NumberFormatInfo
            {
                NumberDecimalSeparator = ".",
            };

            if (functParam != null)
            {
                param = functParam.Split(',');
            }

            switch (functConversion)
            {
                // Code "0": no conversion at all.
                case "0":
                    result = value_ZP;
                    break;
                // Codes "1" and "20" multiply by the first parameter; "20" also demands a second
                // parameter, which this direction does not use. Example: parameter "0.5" and value
                // "25" give 12.5, written "12.5" for a float type and "12" for an integer type.
                case "1":
                case "20":
                    if (param == null || (functConversion == "1" && param.Length < 1) || (functConversion == "20" && param.Length < 2))
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Incorrect conversion parameters");
                        return false;
                    }
                    aux = (Convert.ToSingle(param[0], nfi) * Convert.ToSingle(value_ZP, nfi));
                    string[] value_split = aux.ToString().Split('.');

                  // A non-empty data type must be numeric, otherwise the conversion fails; an
                  // empty data type is handled like a float.
                  if (Setting.es_tipo_numerico(data_type) || string.IsNullOrEmpty(data_type))
                    {

                       // Integer types keep the text before the first '.' of the product, so the
                       // fraction is cut off, not rounded.
                       if (Setting.es_tipo_entero(data_type))
                       {
                           result = value_split[0];
                        }
                        else
                       {
                           // A product with a fraction goes through print_float_value; a whole
                           // number uses the default ToString.
                           int index = aux.ToString(nfi).IndexOf(".");
                          result = string.Empty;
                           if (index != -1)
                           {
                             print_float_value(ref result, aux);

                           }
                           else
                           {
                               result = aux.ToString();
                           }

                        }
                        
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // Code "16": enumeration mapping by Setting.ConversionEnumerada on a copy of the
                // parameters, with true as the direction flag (the reverse conversion passes
                // false); at least two parameters are required.
                case "16":
                  
                    if (param == null || param.Length < 2)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Incorrect conversion parameters");
                        return false;
                    }
                    string[] funcParamClone = new string[param.Length];
                    Array.Copy(param.ToArray(), 0, funcParamClone, 0, param.Length);
                    result = Setting.ConversionEnumerada(value_ZP, funcParamClone, true);
                   
                    break;
                // Code "17" turns "hh:mm" into total minutes: "01:30" gives "90". Hours 0 to 24
                // and minutes 0 to 59 are accepted, so "24:59" gives 1499; a missing colon or
                // out-of-range part fails.
                case "17": // hh:mm
                    uint hour = 0, minut = 0;

                    string[] ZPHour_split = value_ZP.Split(new char[] { ':' });
                    if(ZPHour_split.Count() == 2 && uint.TryParse(ZPHour_split[0], out hour) && uint.TryParse(ZPHour_split[1], out minut) && (0 <= hour && hour <= 24) && (0 <= minut && minut <= 59))
                    {
                        uint total_time_minutes = hour * 60 + minut;
                         result = total_time_minutes.ToString();
                         return true;
                    }
                    else
                    {
                        return false;
                    }
                   
                   

                // Code "18": only "1" and "0" are accepted, becoming "true" and "false".
                case "18": //IEC61850_boolean
                    if (value_ZP == "1")
                    {
                        result = "true";
                    }
                    else if (value_ZP == "0")
                    {
                        result = "false";
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // Code "19": the value is only reformatted as a float, without scaling; "2.50"
                // becomes "2.5".
                case "19":
                     aux =Convert.ToSingle(value_ZP, nfi);
                    int index1 = aux.ToString(nfi).IndexOf(".");
                    result = string.Empty;
                    if (index1 != -1)
                    {
                        print_float_value(ref result, aux);

                    }
                    else
                    {
                        result = aux.ToString();
                    }
                    break;
                // Any other code is reported as a developer error and the conversion fails.
                default:
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unknown Conversion Function");
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Writes value as plain decimal text without exponent or trailing zeros, appending to
        /// dest_buffer for a positive value; a negative value first replaces dest_buffer with "-".
        /// All callers pass an empty string.
        /// </summary>
        public static void print_float_value(ref string dest_buffer, float value)
        {
            long significand;
            int tmpexponent;
            NumberFormatInfo nfi = new NumberFormatInfo
            {
                NumberDecimalSeparator = "."
            };

            if (value < 0.0)
            {
                dest_buffer = "-";
                value = -value;
            }

            // The "e" format gives one digit, a dot, six digits and a signed exponent: 12.5
            // becomes "1.250000e+001". Splitting at the dot and then at the 'e' yields the leading
            // digit 1 (held in normal_exp), the six digits 250000 and the exponent 1.
            string str_exponenet_significand = string.Format(nfi, "{0:e}", value);
            string[] exponent_significand_split = str_exponenet_significand.Split(new char[] { '.' });
            string str_exp = exponent_significand_split[0].Trim();
            string str_signnif = exponent_significand_split[1].Trim();
            int normal_exp = int.Parse(str_exp);

            string[] tmpsignificand_exponent_split = str_signnif.Split(new char[] { 'e' });
            int significand_normal_exp= int.Parse(tmpsignificand_exponent_split[0]);
            tmpexponent = int.Parse(tmpsignificand_exponent_split[1]);

            // The seven digits as one integer (1250000); the exponent plus one is the count of
            // digits before the decimal point, 2 for 12.5.
            significand = normal_exp*1000000 + significand_normal_exp;
            tmpexponent = tmpexponent + 1;
            // With a leading digit of 4 or more the seventh digit is rounded away, adding 5; from
            // 8 on it adds 7, so a last digit of 3 already rounds up. Example: 8.123457 gives
            // (8123457 + 7) / 10 * 10 = 8123460. Leading digits below 4 keep all seven digits.
            if (normal_exp >= 8)
            {
                significand = (significand + 5+2) / 10 * 10;
            }
            else if (normal_exp >= 4)
            {
                significand = (significand + 5) / 10 * 10;
            }
            // A carry into an eighth digit, as 9999999 + 7 = 10000006 cut to 10000000, moves the
            // decimal point one place right.
            if (significand >= 10000000)
            {
                tmpexponent = tmpexponent + 1;
            }

            // Trailing zeros are dropped so only significant digits are written: 1250000 becomes
            // 125; a zero significand stays 0.
            while (significand != 0 && ((significand % 10) == 0))
            {
                significand /= 10;
            }

            // Values below 1 start with "0": 0.5 (count 0) gets just "0" and the point is added by
            // the digit loop; 0.05 (count -1) gets "0." plus one zero, giving "0.05" after the
            // digit 5.
            if (tmpexponent <= 0)
            {
                dest_buffer = dest_buffer+ "0";
                if (tmpexponent != 0)
                {
                    dest_buffer = dest_buffer + ".";
                    for (int i = -1; i >= tmpexponent; i--)
                    {
                        dest_buffer = dest_buffer + "0";
                    }
                }
            }

            // Digits are written one by one, inserting the decimal point when the count of digits
            // before it reaches zero: 125 with count 2 gives "12.5". A count left over afterwards
            // is padded with zeros, so 1.5e7 gives "15000000".
            char[] foobar = string.Format(nfi, "{0}", significand).ToCharArray();

            for (int i = 0; (i < foobar.Length); i++)
            {
                if (tmpexponent == 0)
                {
                    dest_buffer = dest_buffer + ".";
                }
                dest_buffer = dest_buffer+ foobar[i].ToString();
                tmpexponent--;
            }
            while (tmpexponent > 0)
            {
                dest_buffer = dest_buffer + "0";
                tmpexponent--;
            }
          
        }

        /// <summary>
        /// Reverse of ConvertValueFileSetFormatToCID, turning a CID attribute value into fileset
        /// text with the same conversion code and parameters; Update61850SettingInDiccio uses it
        /// when values are read from the CID. Codes "1" and "20" divide by the first parameter: "5"
        /// with "0.5" gives 10, written "10".
        /// </summary>
        private static bool ConvertValueCIDFormatToFileSet(Setting.SettingInfoDM setting, string value, ref string result)
        {
            string[] param = null;

            Setting.Intdoi intDOI = setting.GetIntdoi(setting.intIdMapped);
            if (intDOI == null) { return false; }

            string functConversion = intDOI.nFunConv;
            string functParam = intDOI.paramFunconv;

            // A null value fails for every code but "0"; an empty or non-numeric value is not
            // rejected here and reaches Convert.ToSingle or Convert.ToUInt32, which throw.
            if (value == null && functConversion != "0")
            {
                return false;
            }

            NumberFormatInfo nfi = new NumberFormatInfo
            {
                NumberDecimalSeparator = "."
            };

            if (functParam != null)
            {
                param = functParam.Split(',');
            }

            switch (functConversion)
            {
                case "0":
                    result = value;
                    return true;
                // Only the first parameter is needed in this direction.
                case "1":
                case "20":
                    if (param == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error ConvertValueCIDFormatToFileSet MULTIPLIER funParam null");
                        return false;
                    }
                    float aux1 = Convert.ToSingle(param[0], nfi);
                    float aux2 = (Convert.ToSingle(value, nfi) / aux1);
                    int index2 = aux2.ToString(nfi).IndexOf(".");
                    result = string.Empty;
                    if (index2 != -1)
                    {
                        print_float_value(ref result, aux2);

                    }
                    else
                    {
                        result = aux2.ToString();
                    }
                    return true;
                case "16":
                    if (param == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error ConvertValueCIDFormatToFileSet ENUMCONVERSION funParam null");
                        return false;
                    }
                    string[] funcParamClone = new string[param.Length];
                    Array.Copy(param.ToArray(), 0, funcParamClone, 0, param.Length);
                    result = Setting.ConversionEnumerada(value, funcParamClone, false);
                    return true;
                // Minutes back to zero-padded "hh:mm": "90" gives "01:30".
                case "17": // hh:mm
                    uint hour = Convert.ToUInt32(value) / 60;
                    uint minut = Convert.ToUInt32(value) % 60;
                    result = ($"{hour:00}:{minut:00}");
                    return true;
                // Any text other than "true", "TRUE" or "1" becomes "0", so this code never fails
                // in this direction.
                case "18": //IEC61850_boolean
                    if (value == "true" || value == "TRUE" || value == "1")
                    {
                        result = "1";
                    }
                    else
                    {
                        result = "0";
                    }
                    return true;
                case "19":
                     aux2 = Convert.ToSingle(value, nfi);
                    int index1 = aux2.ToString(nfi).IndexOf(".");
                    result = string.Empty;
                    if (index1 != -1)
                    {
                        print_float_value(ref result, aux2);

                    }
                    else
                    {
                        result = aux2.ToString();
                    }
                    return true;
                // Unknown codes fail here without the developer error raised by the other
                // direction.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the protection part of the dictionary from the lines of the external settings
        /// file, but only when the dictionary is null or empty; once filled, later calls leave the
        /// protection entries and their values untouched.
        /// </summary>
        private static void AddProtectionSettingsToDiccio(IED ied)
        {
            //cogemos dicco settings
            if (ied.fileSetSettingsDicco == null ||
                ied.fileSetSettingsDicco.Count == 0)
            {
                // Items of the protection-settings resource; they only decide hasResource, which
                // enables limit checking and user-DOI substitution in UpdateRefToSettingInCID.
                DataUnit protectionSettingFromDM = DataOperators.GetReferencedElement("%$.Resources.ProtSettings%", ied, false, true);
                List<Item> protectionSettings = protectionSettingFromDM?.GetAllChildrenDeep().OfType<Item>().ToList();

                ied.fileSetSettingsDicco = new Dictionary<string, Setting.SettingFormatDM>();

                // Each line is comma-separated: field 0 is the intId, fields 1 and 2 go to AddDoi
                // with an empty third argument, field 3 is the group count numTablas (0 for an
                // ungrouped setting), and fields from 4 on carry conversion information for
                // predefined settings. A line with fewer than four fields throws.
                foreach (var setting in ied.ProtectionSettings.externalFile.lines)
                {
                    string[] infoSetting = setting.Split(',');
                    Setting.SettingInfoDM settingInfo = new Setting.SettingInfoDM
                    {
                        ValuesInZplusFormat = new List<string>(),
                        settingIntId = infoSetting[0]
                    };
                    settingInfo.AddDoi(infoSetting[1], infoSetting[2], "");
                    settingInfo.numTablas = Convert.ToUInt16(infoSetting[3]);
                    // A setting is predefined when the IED's predefined DOIs give a non-empty
                    // reference for its intId; only then is its conversion information read from
                    // the line.
                    if (!string.IsNullOrEmpty(ied.IEC61850Config.PredefinedDOIs.GetIntIDWithReference(settingInfo.settingIntId)))
                    {
                        settingInfo.isPredefined = true;
                        Setting.FillConvFuncInfoFilesetFormat(infoSetting, ref settingInfo, 4);
                    }
                    if (protectionSettings != null && protectionSettings.AnyAndNotNull(at => at.IntId == settingInfo.settingIntId))
                    {
                        settingInfo.hasResource = true;
                    }

                    // For a repeated intId the first line wins; later ones are reported and
                    // skipped.
                    if (ied.fileSetSettingsDicco.ContainsKey(settingInfo.settingIntId))
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Duplicated setting:  line:  acronym: " + settingInfo.settingIntId);
                        continue;
                    }
                    ied.fileSetSettingsDicco.Add(settingInfo.settingIntId, new Setting.SettingFormatDM(settingInfo));
                }
            }
        }
        /// <summary>
        /// Loads settings for every IED of the current ICF that uses file-based protection
        /// settings; the errors collected here are discarded.
        /// </summary>
        public static void LoadSettingsIfNecessary()
        {
            if (DataSource.ICF != null)
            {
                List<string> errores = new List<string>();
                foreach (IED ied in DataSource.ICF.IEDs)
                {
                    LoadSettingsIfNecessary(ied, ref errores);
                }
            }
        }

        /// <summary>
        /// Returns the fileset-format values of one setting, one string per group, loading the
        /// dictionary when it is still null; null when the intId is unknown or nothing could be
        /// loaded. The list returned is the dictionary's own list, not a copy.
        /// </summary>
        public static object GetSettingValueFilesetFormat(IED ied, string intId)
        {
            List<string> errores = new List<string>();

            if (ied.fileSetSettingsDicco == null)
            {
                LoadSettingsIfNecessary(ied, ref errores);
            }

            if (ied.fileSetSettingsDicco != null && ied.fileSetSettingsDicco.ContainsKey(intId))
            {
                return ied.fileSetSettingsDicco[intId].setting.ValuesInZplusFormat;
            }
            return null;
        }

        /// <summary>
        /// Loads only when IsFileSetProtectionSettings holds and reports whether it did; l_errores
        /// receives the intIds that could not be resolved.
        /// </summary>
        public static bool LoadSettingsIfNecessary(IED ied, ref List<string> l_errores)
        {
            if (IsFileSetProtectionSettings(ied))
            {
                LoadSettings(ied, ref l_errores);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refreshes DOIDictionary for this IED, then ensures entries for protection settings, user
        /// settings and event masks in that order; the protection step creates the dictionary when
        /// it is missing, so it must run before the other two, which add to it.
        /// </summary>
        private static void AddSettingToDiccio(IED ied)
        {
            DOIDictionary = ExtMthds.GetDOIDictionary(ied.SCL.IED[0]);

            AddProtectionSettingsToDiccio(ied);
            AddUserSettingsDefToDiccio(ied);
            AddProcomeEventsMasksToDiccio(ied);
        }

        /// <summary>
        /// Full load: dictionary entries first, then values from the private settings stored in the
        /// CID, with mapped CID attributes as fallback.
        /// </summary>
        private static void LoadSettings(IED ied, ref List<string> l_errores)
        {
            AddSettingToDiccio(ied);
            List<setting> privSettings = CIDOperators.GetPrivateSetttings(ied);
            UpdateSettingsInDiccio(ied, privSettings, ref l_errores);
        }

        /// <summary>
        /// Adds to l_errores each private setting from the CID whose intId has no dictionary entry;
        /// such settings are not loaded.
        /// </summary>
        private static void CheckExistsPrivateSetting(IED ied, List<setting> privSettings, ref List<string> l_errores)
        {
            if (privSettings != null)
            {
                foreach (var privSetting in privSettings)
                {
                    if (!ied.fileSetSettingsDicco.ContainsKey(privSetting.intId))
                    {
                        l_errores.Add(privSetting.intId);
                    }
                }
            }
        }
        /// <summary>
        /// Fills the fileset-format values of every dictionary entry, walking keys in numeric
        /// hexadecimal order. A private setting with the same intId takes priority; otherwise the
        /// value is read from the CID through Update61850SettingInDiccio, and if both fail the
        /// intId goes to l_errores. A non-hexadecimal key, or an intId repeated in privSettings
        /// (SingleOrDefault), throws and ends the pass with one developer error.
        /// </summary>
        private static void UpdateSettingsInDiccio(IED ied, List<setting> privSettings, ref List<string> l_errores)
        {
            string settingId = string.Empty;
            try
            {
                CheckExistsPrivateSetting(ied, privSettings, ref l_errores);
                foreach (var setting in ied.fileSetSettingsDicco.OrderBy(sett => Convert.ToInt64(sett.Key, 16)))
                {
                    bool settingAlreadyUpdated = false;
                    settingId = setting.Value.setting.settingIntId;
                    // The reference is cleared first so attachment is decided afresh; settings
                    // filled from private settings stay unattached, which is what lets
                    // CreateListSettingsFileSet(ied, true) write them back as private settings.
                    setting.Value.setting.refToSettingInCID = null;

                    if (privSettings != null)
                    {
                        setting privateSetting = privSettings.SingleOrDefault(d => d.intId == settingId);
                        if (privateSetting != null)
                        {
                            List<string> settingValues = privateSetting.Values.Select(d => d.value).ToList();
                            ied.fileSetSettingsDicco[settingId].setting.ValuesInZplusFormat = settingValues;
                            settingAlreadyUpdated = true;
                        }
                    }

                    // The CID is read only for settings that no private setting supplied.
                    if (!settingAlreadyUpdated && !Update61850SettingInDiccio(setting, ied))
                    {
                        l_errores.Add(settingId);
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error UpdateSettingsInDiccio: " + settingId + " is not in CID");
                    }
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error UpdateSettingsInDiccio: " + settingId + e.Message);
            }
        }

        /// <summary>
        /// Attaches the setting to its CID attribute with force61850 set, so a DOI with several
        /// instances is still used, and reads values only when the CID group count equals
        /// numTablas, taking 0 as 1. Each group is converted back to fileset text. Returns true
        /// only when every group converted; a missing attribute, a count mismatch or a failed
        /// conversion returns false, and after a failed conversion the lists keep the groups that
        /// did convert.
        /// </summary>
        private static bool Update61850SettingInDiccio(KeyValuePair<string, Setting.SettingFormatDM> setting, IED ied)
        {
            bool isNeededUpdateFromDM = true;
            string settingId = setting.Value.setting.settingIntId;
            UpdateRefToSettingInCID(ied, settingId, true);

            if (ied.fileSetSettingsDicco.ContainsKey(settingId))
            {
                DAIHandler daiSettingInCID = ied.fileSetSettingsDicco[settingId].setting.refToSettingInCID as DAIHandler;
                if (daiSettingInCID != null)
                {
                    setting.Value.setting.ValuesInZplusFormat = new List<string>();
                    setting.Value.setting.ValuesInCIDFormat = new List<string>();
                    Setting.SettingInfoDM sett = ied.fileSetSettingsDicco[settingId].setting;
                    int numberOfSettingsCID = daiSettingInCID.GetNumberOfSettingsInSG();
                    int numberOfSettingInDM = setting.Value.setting.numTablas != 0 ? setting.Value.setting.numTablas : 1;
                    if (numberOfSettingsCID == numberOfSettingInDM)
                    {
                        isNeededUpdateFromDM = false;
                        for (int idTable = 0; idTable < numberOfSettingInDM; idTable++)
                        {
                            string valueCIDFormat = daiSettingInCID.GetValue(idTable);
                            string valueZPlusFormat = "";
                            if (ConvertValueCIDFormatToFileSet(sett, valueCIDFormat, ref valueZPlusFormat))
                            {
                                setting.Value.setting.ValuesInZplusFormat.Add(valueZPlusFormat);
                                setting.Value.setting.ValuesInCIDFormat.Add(valueCIDFormat);
                            }
                            else
                            {
                                isNeededUpdateFromDM = true; //trata el caso se esperaba un settingFromCID con mas de un item pero fue encontrado solo uno 
                            }
                        }
                    }
                }
            }
            return !isNeededUpdateFromDM;
        }

        ///<summary>
        /// Determines wether the 'fileset' is valid.
        /// </summary>
        /// <returns>True if it is valid fileset, false in other case.</returns>
        public static bool IsValidFileset(string fileset,string modelType, bool isNeedCheck = true)
        {
            // Exit code 10 covers a missing file, a schema failure and any exception, including
            // one from deserialization; 12 means the file is readable but written for another
            // model. Either is logged as critical and, outside CLI mode, shown in a message box
            // after the wait cursor is cleared.
            int exitCode = 10;
            bool isValidXMLFile = File.Exists(fileset);
            bool isXMLCorrectlyFormatted = false;

            try
            {
                if (isValidXMLFile)
                {
                    if (isNeedCheck)
                    {
                        XmlSchemaValidator checker = new XmlSchemaValidator();
                        // With isNeedCheck false the schema check is skipped, but the model is
                        // still compared.
                        isXMLCorrectlyFormatted = checker.ValidXmlDoc(fileset, Constants.FileSetSchemaPath);
                    }
                    else
                    {
                        isXMLCorrectlyFormatted = true;
                    }
                    if (isXMLCorrectlyFormatted)
                    {
                        // The whole file is deserialized only to compare its model with modelType.
                        fileSetCYMEMEX loadedFileSetCYMEMEX = DeserializeObject(fileset);
                        if (modelType == loadedFileSetCYMEMEX.model)
                        {
                            return true;
                        }
                        exitCode = 12;
                    }
                }
            }
            catch { }

            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + exitCode + "] " + Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[exitCode]), ErrorType.Critic);
            if (!GlobalVariables.CLIMode)
            {
                Mouse.OverrideCursor = null;
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "[" + exitCode + "] " + Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[exitCode]), "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return false;
        }

        /// <summary>
        /// Runs the external checker's checkFileSET command on the fileset, adding the temporary
        /// config file only when it exists, and reads the outcome from the results file. Returns
        /// true only for exit code 0; otherwise exitCode is set (29 when the tool could not be
        /// called) and the problems are shown in a dialog, or logged as critical in CLI mode. An
        /// empty fileset path returns false with exitCode unchanged and nothing reported.
        /// </summary>
        public static bool IsValidDataFileSet(string fileset, string cfpTempFileName, string modelType, ref int exitCode)
        {
            List<string> l_errores = new List<string>();
            int ExitCodeFilesetCheck = 0;
            string arguments = string.Empty;

            if (!string.IsNullOrEmpty(fileset))
            {
                // The language id and the results path are passed to the tool; CheckResultFile
                // later parses that results file.
                var langID = Setting.GetZplusLanguageID();
                var resultFilepath = GlobalVariables.SettingsResults;
                var isCfgExists = false;
                if (File.Exists(cfpTempFileName))
                {
                    isCfgExists = true;
                }
                if (isCfgExists)
                {
                    arguments = " -app cli -model " + modelType.Trim() + " -l " + langID + "  -cmd checkFileSET -filePath \"" + fileset + "\" -config \"" + cfpTempFileName + "\" -r \"" + resultFilepath + "\"";
                }
                else
                {
                    arguments = " -app cli -model " + modelType.Trim() + " -l " + langID + "  -cmd checkFileSET -filePath \"" + fileset + "\" -r \"" + resultFilepath + "\"";
                }

                // 29 remains the exit code only if the tool call itself fails.
                ExitCodeFilesetCheck = 29;
                if (Setting.CallIxnebexComPlusWithParams(arguments, ref l_errores))
                {
                    ExitCodeFilesetCheck = CheckResultFile(resultFilepath);
                    exitCode = ExitCodeFilesetCheck;
                    if (ExitCodeFilesetCheck == 0)
                    {
                        return true;
                    }
                    else
                    {
                        // For a non-zero code the results file is both forwarded to the error
                        // manager and added, as one text, to the list shown to the user.
                        CentralConsoleAndErrorManager.AddErrorsFromFile(resultFilepath, GlobalVariables.ResultsFile);
                        if (File.Exists(resultFilepath))
                        {
                            var data = File.ReadAllText(resultFilepath);
                            l_errores.Add(data);
                        }
                    }
                }
                else
                {
                    exitCode = ExitCodeFilesetCheck;
                }
                // The message for the exit code is always appended, so the list is never empty
                // here and a failure always ends in the dialog or the CLI listing.
                l_errores.Add(Translation.UITextLookupConverter.Traduccion(Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[ExitCodeFilesetCheck])));

                CentralConsoleAndErrorManager.AddErrorCLIMode("[" + ExitCodeFilesetCheck + "] " + Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[ExitCodeFilesetCheck]), ErrorType.Critic);
                if (l_errores.Count > 0)
                {
                    if (!GlobalVariables.CLIMode)
                    {
                        Mouse.OverrideCursor = null;
                        VentAvisoImport ventImport = new VentAvisoImport(Translation.UITextLookupConverter.Traduccion("Msg_DetectedProblems"), l_errores,false,"ZIVIMASD")
                        {
                            Owner = GlobalVariables.MainWindow,
                        };
                        ventImport.ShowDialog();

                    }
                    else
                    {
                        foreach (string error in l_errores)
                        {
                            CentralConsoleAndErrorManager.AddErrorCLIMode(error, ErrorType.Critic);
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Reads the exit code from the first line not starting with '#', taking the number between
        /// the last '[' and the first "] ": "Result [0] OK" gives 0. A missing file, no such line
        /// or no brackets give 1, as does a code not listed in Constants.ErrorCodes; non-numeric
        /// text between the brackets makes Convert.ToInt32 throw.
        /// </summary>
        public static int CheckResultFile(string path_resultado)
        {
            int exitCode = 1;
            if (File.Exists(path_resultado))
            {
                string[] lines = File.ReadAllLines(path_resultado);
                string line = lines.FirstOrDefault(e => e.StartsWith("#") == false);
                if (line != null)
                {
                    int indexIni = line.LastIndexOf("[") + 1;
                    int indexEnd = line.IndexOf("] ");
                    if (indexIni > 0 && indexEnd > indexIni)
                    {
                        int lenghtStr = indexEnd - indexIni;
                        exitCode = Convert.ToInt32(line.Substring(indexIni, lenghtStr));
                    }
                }
            }
            if (!Constants.ErrorCodes.ContainsKey(exitCode))
            {
                exitCode = 1;
            }
            return exitCode;
        }

        /// <summary>
        /// Imports a fileset file into the IED: optional schema validation (XDocument.Load throws
        /// on malformed XML), then dictionary entries are refreshed and UpdateSettingsFromFileSet
        /// applies the file's values and gives the result. A missing file is reported with code 5
        /// and a schema failure with code 10, returning false. In GUI mode the failure messages,
        /// plus the lines of the results file when the fileset is missing, are added to l_errores
        /// for the caller to show.
        /// </summary>
        public static bool ProcessFileSet(object ied, string fileset, ref List<string> l_errores, bool isNeedCheckSchema = true, bool checkRangeC = false)
        {
            bool isValidFilePath = File.Exists(fileset);
            bool isValidXMLFile = false;

            if (isValidFilePath)
            {
                if (isNeedCheckSchema)
                {
                    XmlSchemaValidator checker = new XmlSchemaValidator();
                    var xmlDoc = XDocument.Load(fileset);
                    isValidXMLFile = checker.ValidXmlDoc(xmlDoc, Constants.FileSetSchemaPath);
                }
                else
                {
                    isValidXMLFile = true;
                }

                if (isValidXMLFile)
                {
                    AddSettingToDiccio(ied as IED);
                    return UpdateSettingsFromFileSet(fileset, ied as IED, ref l_errores, checkRangeC);
                }
                else
                {
                    CentralConsoleAndErrorManager.AddErrorCLIMode("[" + 10 + "] " + Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[10]), ErrorType.Critic);
                }
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorCLIMode("[" + 5 + "] " + Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[5]), ErrorType.Critic);
            }

            if (!GlobalVariables.CLIMode)
            {
                if (!isValidFilePath || !isValidXMLFile)
                {
                    l_errores.Add(Translation.UITextLookupConverter.Traduccion("Msg_ErrorNewConfiguration"));
                    if (!isValidFilePath)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Setting files not received: " + fileset);
                        if (File.Exists(GlobalVariables.SettingsResults))
                        {
                            var lines = File.ReadAllLines(GlobalVariables.SettingsResults);
                            if (lines.Length > 0)
                            {
                                l_errores.AddRange(lines.ToList());
                            }
                        }
                    }
                    if (!isValidXMLFile)
                    {
                        l_errores.Add(Translation.UITextLookupConverter.Traduccion(Translation.UITextLookupConverter.Traduccion(Constants.ErrorCodes[10])));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies an already parsed settings list, without any file or schema check.
        /// </summary>
        public static bool ProcessFileSet(IED ied, List<setting> settings, ref List<string> l_errores, bool isNeedCheck = true)
        {
            AddSettingToDiccio(ied);
            return UpdateSettingsInCIDAndDicco(ied, settings, ref l_errores);
        }

        /// <summary>
        /// Checks the external tool, lets it produce a fileset for the IED's model and then imports
        /// that file with schema validation. Returns false with translated messages in l_errores
        /// when the tool check does not return 0 or the executable is not in the folder it
        /// returned.
        /// </summary>
        public static bool GetAndProcessFileSet(object ied, ref List<string> l_errores)
        {
            string portablePath = string.Empty;
            int result = Setting.CheckExistanceOfZIvercomplusAndVersion(out portablePath, ref l_errores, true);
            if (result  == 0)
            {
                if (File.Exists(portablePath + "\\IxnebexComPlus.exe"))
                {

                    string fileset = GlobalVariables.SettingsFromFileSetToCID;
                    var resultado = GlobalVariables.SettingsResults;

                    var arguments = " -app cli -model " + (ied as IED).ModelType.Trim() + "  -cmd getFileSET -filePath \"" + fileset + "\" -r \"" + resultado + "\"";
                    // The file is imported from the fixed path given to the tool with -filePath;
                    // if no file is there, ProcessFileSet reports it as missing.
                    ExternalApplicationService.LaunchExternalExe(portablePath + "\\IxnebexComPlus.exe", arguments);
                    return ProcessFileSet(ied, fileset, ref l_errores, true);
                }
                else
                {
                    l_errores.Add(Translation.UITextLookupConverter.Traduccion("ZIVercomplusNotInstalled"));
                    l_errores.Add(Translation.UITextLookupConverter.Traduccion("Msg_ErrorNewConfiguration"));
                }
            }
            else
            {
                l_errores.Add(Translation.UITextLookupConverter.Traduccion("Msg_ErrorNewConfiguration"));
            }

            return false;
        }
        /// <summary>
        /// Returns false without adding an error when the file's model differs from the IED's model
        /// type.
        /// </summary>
        private static bool UpdateSettingsFromFileSet(string fileSetPath, IED iedSCL, ref List<string> l_errores, bool checkRangeC = false)
        {
            fileSetCYMEMEX fileSetCYMEMEX = DeserializeObject(fileSetPath);
            List<setting> currentSettings = fileSetCYMEMEX.CYMEMEXSettings.settings.ToList();

            if (iedSCL.ModelType == fileSetCYMEMEX.model)
            {
                return UpdateSettingsInCIDAndDicco(iedSCL, currentSettings, ref l_errores, checkRangeC);
            }
            return false;
        }

        /// <summary>
        /// Imports a fileset on a BackgroundWorker while the main window shows a busy indicator,
        /// skipping the schema check and enabling the Range C check. The completion handler hides
        /// the indicator and shows the collected errors, including an exception thrown by the work,
        /// in a dialog as wide as the primary screen minus 200 pixels.
        /// </summary>
        public static void RefreshSettingsFromFileSet(string fileSetPath, IED iedSCL)
        {
            List<string> lista_errores = new List<string>();

            ContentControl mainWindow = UnitySingleton.Container.Resolve<IShell>() as ContentControl;
            StatusBar.SetHasStatusBar(mainWindow, true);
            Xceed.Wpf.Toolkit.BusyIndicator busyIndicator = StatusBar.GetStatusBar(mainWindow);

            StatusBar.SetBusyContent(busyIndicator, Translation.UITextLookupConverter.Traduccion("SynchronisingSettingsInCID"));

            // lista_errores is captured by both handlers: the work fills it and the completion
            // handler reads it only after the work has ended.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, ea) =>
            {
                ProcessFileSet(iedSCL, fileSetPath, ref lista_errores, false, true);
            };
            backgroundWorker.RunWorkerCompleted += (o, ea) =>
            {
                busyIndicator.IsBusy = false;
                if (ea.Error != null)
                {
                    lista_errores.Add(ea.Error.Message);
                }
                if (lista_errores.Count > 0)
                {
                    VentAvisoImport ventImport = new VentAvisoImport(Translation.UITextLookupConverter.Traduccion("ZP to CID errors"), lista_errores,false,"ZIVIMASD")
                    {
                        Topmost = false,
                        Owner = GlobalVariables.MainWindow
                    };
                    ventImport.Width = ventImport.MinWidth = SystemParameters.PrimaryScreenWidth - 200;

                    ventImport.ShowDialog();
                }
            };
            busyIndicator.IsBusy = true;
            backgroundWorker.RunWorkerAsync();
            backgroundWorker.Dispose();
        }

        /// <summary>
        /// Writes one setting's fileset values into its attached CID attribute group by group,
        /// converting each with ConvertValueFileSetFormatToCID and writing only groups whose CID
        /// text changed. Grouped settings (numTablas above 0) are written with a 1-based group
        /// index and the true flag, an ungrouped one with index 0 and false. The first conversion
        /// or write failure adds a message and returns false with settingDM.ValuesInCIDFormat left
        /// as before; on success it is replaced by the converted values.
        /// </summary>
        private static bool SetValueToCID(IED iedSCL, string intId, List<string> settingValues, ref List<string> l_errores)
        {
            string valueCIDFormat = string.Empty;

            Setting.SettingInfoDM settingDM = iedSCL.fileSetSettingsDicco[intId].setting;
            DAIHandler daiSettingInCID = settingDM.refToSettingInCID as DAIHandler;
            if (daiSettingInCID != null && !daiSettingInCID.Error && daiSettingInCID.Valid)
            {
                // The CID basic type decides how numbers are formatted by the conversion and is
                // also stored on the setting.
                settingDM.dataType = daiSettingInCID.Btype;
                string currentSettingDataType = daiSettingInCID.Btype;
                // The expected group count is given to the attribute before any group is read or
                // written.
                daiSettingInCID.CheckNumberOfSettingsInSG(settingDM.numTablas);
                int settingsToSetInCIDTableCount = settingValues.Count;
                List<string> ValuesInCIDFormat = new List<string>();
                for (ushort tablaToModify = 0; tablaToModify <= settingDM.numTablas; tablaToModify++)
                {
                    string previousValue = daiSettingInCID.GetValue(tablaToModify);
                    // Only groups that have an incoming value are converted and written; the
                    // others keep their CID value.
                    if (settingsToSetInCIDTableCount > tablaToModify)
                    {
                        string value_ZP = settingValues[tablaToModify];
                        bool result;
                        if (!ConvertValueFileSetFormatToCID(settingDM, value_ZP, currentSettingDataType, ref valueCIDFormat))
                        {
                            l_errores.Add("Error Setting: [" + intId + "]. " + "Incorrect conversion parameters or FileSet value does not match with CID data type. " + "FileSet value: " + value_ZP + " CID data type: " + currentSettingDataType);
                            return false;
                        }
                        else
                        {
                            if (previousValue != valueCIDFormat)
                            {
                                if (settingDM.numTablas > 0)
                                {
                                    int idTable = tablaToModify + 1;
                                    result = daiSettingInCID.SetValue(valueCIDFormat, idTable, true);
                                }
                                else
                                {
                                    result = daiSettingInCID.SetValue(valueCIDFormat,tablaToModify, false);
                                }

                                if (!result)
                                {
                                    valueCIDFormat = valueCIDFormat == null ? "" : valueCIDFormat;
                                    l_errores.Add("Error Setting: [" + intId + "]. " + "Converted fileSet value does not match with CID data type. " + "FileSet value: " + value_ZP + ". Converted value: " + valueCIDFormat + ". CID data type: " + currentSettingDataType);
                                    return false;
                                }
                                else if (!(String.IsNullOrEmpty(previousValue) && String.IsNullOrEmpty(valueCIDFormat)))
                                {
                                    // After a successful write the target logical node is marked
                                    // as revised, unless the change was only between null and
                                    // empty text.
                                    daiSettingInCID.TargetLNode.ParamRevUpdate = true;
                                }
                            }
                        }
                        ValuesInCIDFormat.Add(valueCIDFormat);
                    }
                }
                settingDM.ValuesInCIDFormat = ValuesInCIDFormat;
            }

            // An attached attribute flagged in error or invalid fails the setting; with no
            // attached attribute there is nothing to write and the result is true.
            if (daiSettingInCID != null)
            {
                if (daiSettingInCID.Error || !daiSettingInCID.Valid)
                {
                    l_errores.Add("Error Setting: [" + intId + "]");
                    return false;
                }
            }
            return true;
        }

        ///<summary>
        /// Adds the data in the 'setting' element(coming from SCL) to the dictionnary of the settings.
        /// If the old element is specified then the old element is removed
        /// </summary> 
        private static void AddUserSettingDefToDiccio(IED ied, DataUnit setting, List<string> NewValuesInZPlus = null, List<string> NewValuesInCID = null)
        {
            // The element must have exactly one defaultValue attribute, or Single throws. Its text
            // seeds both value lists with one entry, unless replacement lists are given, which are
            // copied so the new entry shares no list with the old one.
            string value = null;
            Setting.SettingInfoDM settingInfo = new Setting.SettingInfoDM
            {
                numTablas = 0,
                hasResource = true
            };
            Attrib defaultValue = setting.getAllChildren.OfType<Attrib>().Single(at => at.Id == "defaultValue");

            if (defaultValue.Value != null)
            {
                value = defaultValue.Value.ToString();
            }
            settingInfo.ValuesInZplusFormat = new List<string>();
            settingInfo.ValuesInCIDFormat = new List<string>();
            if (value != null)
            {
                settingInfo.ValuesInZplusFormat.Add(value);
                settingInfo.ValuesInCIDFormat.Add(value);
            }
            if (NewValuesInZPlus != null)
            {
                settingInfo.ValuesInZplusFormat = new List<string>(NewValuesInZPlus);
            }
            if (NewValuesInCID != null)
            {
                settingInfo.ValuesInCIDFormat = new List<string>(NewValuesInCID);
            }
            // A new user entry starts unattached, with the mapped DOI set to "Null", which
            // IsEmptyReference treats as no mapping; UpdateRefToSettingInCID may map and attach it
            // later.
            settingInfo.refToSettingInCID = null;

            settingInfo.settingIntId = setting.IntId;
            settingInfo.intIdMapped = "Null";

            // An existing key is never replaced: the call reports a developer error and returns,
            // keeping the old entry.
            if (ied.fileSetSettingsDicco.ContainsKey(setting.IntId))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("AddUserSettingDefToDiccio Duplicated intID: " + settingInfo.settingIntId);
                return;
            }
            ied.fileSetSettingsDicco.Add(setting.IntId, new Setting.SettingFormatDM(settingInfo));
        }

        /// <summary>
        /// Adds the user settings to the main dictionary with its default value.
        /// It also removes the settings that are in the dictionnary but not in the SCL
        /// </summary> 
        private static void AddUserSettingsDefToDiccio(IED ied)
        {
            // Collects every user-setting intId under the Settings resource, container by
            // container, and adds a default-valued entry for each one missing. If the resource is
            // missing or has no children the method returns before pruning, so stale user entries
            // stay.
            List<string> settingList = new List<string>();

            DataUnit userSettingsDataUnit = DataOperators.GetReferencedElement("%$.Resources.Settings%", ied, false, true);
            if (userSettingsDataUnit == null || userSettingsDataUnit.getAllChildren.Count() == 0) { return; }

            foreach (DataUnit container in userSettingsDataUnit.getAllChildren)
            {
                foreach (DataUnit setting in container.getAllChildren)
                {
                    settingList.Add(setting.IntId);
                    if (!ied.fileSetSettingsDicco.ContainsKey(setting.IntId))
                    {
                        AddUserSettingDefToDiccio(ied, setting);
                    }
                }
            }

            // Removes entries with the user prefix that the resource no longer has; ToList builds
            // the list of entries first so the dictionary can be changed while they are removed.
            ied.fileSetSettingsDicco.Where(setting => IsUserSetting(setting.Key) && !settingList.Contains(setting.Key)).ToList()
                .ForEach(setting => ied.fileSetSettingsDicco.Remove(setting.Key));
        }

        /// <summary>
        /// Writes to the CID only when the entry is mapped to a DOI; an unmapped entry counts as
        /// success, and an unknown intId is reported as a developer error but also returns true.
        /// </summary>
        private static bool UpdateSettingValueInCID(IED ied, string intId, List<string> listValues, ref List<string> l_errores)
        {

            if (ied.fileSetSettingsDicco.ContainsKey(intId))
            {
                if (!IsEmptyReference(ied.fileSetSettingsDicco[intId].setting.intIdMapped))
                {
                    return SetValueToCID(ied, intId, listValues, ref l_errores);
                }
            }
            else
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error UpdateProtectionSetting: setting with IntID not found in Dicco:" + intId);
            }
            return true;
        }

        ///<summary>
        /// Updates settings that comes from the ICF.
        /// If the old element is specified then the old element is removed from the dictionnary
        /// </summary> 
        private static void UpdateUserSetting(IED ied, string oldIntId, DataUnit element = null)
        {
            // On a rename the entry is recreated under element's intId with the old value lists,
            // and the old key is then removed; with no element the entry is simply removed.
            if (ied.fileSetSettingsDicco.ContainsKey(oldIntId))
            {
                if (element != null)
                {
                    AddUserSettingDefToDiccio(ied, element, ied.fileSetSettingsDicco[oldIntId].setting.ValuesInZplusFormat, ied.fileSetSettingsDicco[oldIntId].setting.ValuesInCIDFormat);
                }
                ied.fileSetSettingsDicco.Remove(oldIntId);
            }
        }

        ///<summary>
        /// Updates the dictionnary setting (ZPlus model) and the setting in CID (IED model).
        /// A List of errors is returned.
        /// iedSCL: The input IED.
        /// settings: The input fileSet settings.
        /// l_errores: The list of errors.
        /// </summary> 
        private static bool UpdateSettingsInCIDAndDicco(IED iedSCL, List<setting> settings, ref List<string> l_errores, bool CheckSettingforUpdateRangeC = false)
        {
            bool error = false;
            // Items under the AJS features module are the candidates for the Range C update.
            DataUnit features = DataOperators.GetReferencedElement("%$.Features.AJS%", iedSCL, false, true);

            bool UpdateSettingFeatures = false;

            // Incoming settings whose intId has no dictionary entry are ignored without an error.
            foreach (var settingNew in settings)
            {
                bool isNewvalueSetting = false;

                string intId = settingNew.intId;
                var listValuesNew = settingNew.Values.Select(d => d.value).ToList();

                if (iedSCL.fileSetSettingsDicco.ContainsKey(intId))
                {
                    // SequenceEqual compares values group by group, in order.
                    isNewvalueSetting = !listValuesNew.SequenceEqual(iedSCL.fileSetSettingsDicco[intId].setting.ValuesInZplusFormat);

                    // UpdateRefToSettingInCID returns true whenever the setting is or becomes
                    // attached to a CID attribute, so attached settings are always written again;
                    // SetValueToCID then skips groups whose CID text is unchanged.
                    bool isNewRefSettingInCIDor61850 = UpdateRefToSettingInCID(iedSCL, intId);


                    if (isNewvalueSetting || isNewRefSettingInCIDor61850)
                    {
                        // The incoming list itself becomes the entry's value list.
                        iedSCL.fileSetSettingsDicco[intId].setting.ValuesInZplusFormat = listValuesNew;

                        if (iedSCL.fileSetSettingsDicco[intId].setting.refToSettingInCID != null)
                        {
                            if (!UpdateSettingValueInCID(iedSCL, intId, listValuesNew, ref l_errores))
                            {
                                error = true;
                            }
                        }

                        //Manage Range C only if a new value was received . If a setting has disappeared from FileSet by Range C it has been considered as a new setting
                        if (!IsUserSetting(intId) && !IsProcomeEventMask(intId))
                        {
                            // One match is enough, so once the flag is set no more items are
                            // searched; the flag needs the check enabled, a real value change and
                            // an AJS feature item with this intId, and SingleOrDefault throws if
                            // there are several.
                            if (CheckSettingforUpdateRangeC && !UpdateSettingFeatures)
                            {
                                if (isNewvalueSetting)
                                {
                                    if (features.GetAllChildrenDeep().OfType<Item>().SingleOrDefault(a => a.IntId == intId) != null)
                                    {
                                        UpdateSettingFeatures = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Attributes are synchronised from the fileset whenever any settings were passed in,
            // even unchanged ones; the non-editable Range C limits are recalculated only when a
            // relevant value changed.
            if (settings.Count() > 0)
            {
                SyncIEDWithCID.SynchronizeAttribsFromFileSET(iedSCL, iedSCL.Features, true);

                if (UpdateSettingFeatures)
                {
                    UpdateNonEditableSettingsInICF(iedSCL);
                }
            }

            // False means at least one CID write failed, with the details in l_errores.
            if (error)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the IED's settings to a fileset at pathFileSet, or at
        /// GlobalVariables.SettingsFromCIDToFileSet when none is given, after refreshing the
        /// dictionary entries; nothing is written when the list could not be built.
        /// </summary>
        public static void CreateFileSet(IED ied, string pathFileSet = null)
        {
            string iSettingFilesetPath = string.Empty;

            AddSettingToDiccio(ied);
            List<setting> settingList = CreateListSettingsFileSet(ied);

            if (settingList != null)
            {
                // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
                // its default xsi and xsd namespace declarations to the root.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                fileSetCYMEMEX settingListFile = new fileSetCYMEMEX();
                settingListFile.xmlFileVersion = "1.0";
                settingListFile.model = ied.ModelType;
                settingListFile.CYMEMEXSettings.settings = settingList;

                // Writer settings come from fileXML.DefaultSettings; XmlWriter.Create overwrites
                // an existing file at that path.
                XmlWriterSettings settings = fileXML.DefaultSettings();
                if (!string.IsNullOrEmpty(pathFileSet))
                {
                    iSettingFilesetPath = pathFileSet;
                }
                else
                {
                    iSettingFilesetPath = GlobalVariables.SettingsFromCIDToFileSet;
                }


                using (XmlWriter writer = XmlWriter.Create(iSettingFilesetPath, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(settingListFile.GetType());
                    serializer.Serialize(writer, settingListFile, ns);
                }
            }
        }

        ///<summary>
        /// Creates the setting list that need to be converted in FileSet.
        /// </summary> 
        public static List<setting> CreateListSettingsFileSet(IED ied, bool onlyPrivateSettings = false)
        {
            // Entries are emitted in numeric hexadecimal key order; with onlyPrivateSettings only
            // entries not attached to the CID are included, which are the ones kept as private
            // settings. Entries without values are skipped with a developer error. Any exception,
            // such as a non-hexadecimal key, returns null instead of a partial list.
            string intId = string.Empty;
            try
            {
                List<setting> settingList = new List<setting>();
                foreach (var setting in ied.fileSetSettingsDicco.OrderBy(sett => Convert.ToInt64(sett.Key, 16)))
                {
                    intId = setting.Value.setting.settingIntId;
                    if (!onlyPrivateSettings || setting.Value.setting.refToSettingInCID == null)
                    {
                        int valuesCount = setting.Value.setting.ValuesInZplusFormat.Count();
                        if (valuesCount > 0)
                        {
                            fileSet.setting set = new fileSet.setting();
                            set.intId = intId;
                            uint numTablas = setting.Value.setting.numTablas;
                            set.Is61850 = setting.Value.setting.refToSettingInCID != null;

                            for (int tablaToModify = 0; tablaToModify < valuesCount; tablaToModify++)
                            {
                                Value val = new Value();
                                val.value = setting.Value.setting.ValuesInZplusFormat[tablaToModify];
                                // sGrp is filled only for grouped settings, numbering from 1:
                                // three values get "1", "2" and "3".
                                if (numTablas > 0)
                                {
                                    val.sGrp = (tablaToModify + 1).ToString();
                                }

                                set.Values.Add(val);
                            }
                            settingList.Add(set);
                        }
                        else
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error CreateListSettingsFileSet in IdSetting:  " + intId);
                        }
                    }
                }
                return settingList;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error CreateListSettingsFileSet in IdSetting " + intId + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Pushes dictionary values to the CID for every IED of the current ICF.
        /// </summary>
        public static void UpdateSettingsIfNecessary()
        {
            if (DataSource.ICF != null)
            {
                foreach (IED ied in DataSource.ICF.IEDs)
                {
                    UpdateSettingsIfNecessary(ied);
                }
            }
        }

        /// <summary>
        /// Runs only for IEDs with file-based protection settings, a loaded SCL and an existing
        /// dictionary: first writes the values of CID-attached entries, then stores all unattached
        /// entries as private settings in the CID. When lst_errores is given it receives the write
        /// errors as critical entries.
        /// </summary>
        public static void UpdateSettingsIfNecessary(IED ied, List<Tuple<string, Constants.ErrorType>> lst_errores = null, bool showErrors = false)
        {
            if (IsFileSetProtectionSettings(ied) && ied.SCL != null && ied.fileSetSettingsDicco != null)
            {
                UpdateSettingsInCIDIfNecessary(ied, lst_errores);
                List<setting> privateSettings = CreateListSettingsFileSet(ied, true);
                CIDOperators.ModifyPrivateCymemexSettings(ied, privateSettings);
            }
        }

        /// <summary> 
        /// Synchronizes the fileset settings with the settings in the SCL( Just settings are saved in CID)
        /// </summary>
        private static void UpdateSettingsInCIDIfNecessary(IED ied, List<Tuple<string, Constants.ErrorType>> lst_errors = null)
        {
            List<string> l_errores = new List<string>();

            AddSettingToDiccio(ied);
            UpdateSettingsInCID(ied, ref l_errores);

            if (lst_errors != null)
            {
                l_errores.ForEach(at => lst_errors.Add(new Tuple<string, Constants.ErrorType>(at, Constants.ErrorType.Critic)));
            }
        }

        /// <summary>
        /// Tries a CID write for each entry that is attached, or becomes attached, after
        /// re-mapping, walking a snapshot of the entries; write errors go to l_errores and the
        /// result is always true.
        /// </summary>
        private static bool UpdateSettingsInCID(IED ied, ref List<string> l_errores)
        {
            foreach (var setting in ied.fileSetSettingsDicco.ToList())
            {
                string intId = setting.Value.setting.settingIntId;
                var listValuesNew = setting.Value.setting.ValuesInZplusFormat;


                bool isNewRefSettingInCIDor61850 = UpdateRefToSettingInCID(ied, intId);

                if (isNewRefSettingInCIDor61850 && ied.fileSetSettingsDicco[intId].setting.refToSettingInCID != null)
                {
                    UpdateSettingValueInCID(ied, intId, listValuesNew, ref l_errores);
                }
            }
            return true;

        }

        /// <summary>
        /// Find the DOI(if there is a substitution DOI it is obtained) in which the setting is included and attach the DAI of the setting to the substitution DAI.
        /// </summary> 
        private static bool UpdateRefToSettingInCID(IED ied, string intIdSetting, bool force61850 = false)
        {
            // Decides the DOI and DAI the setting maps to and attaches a DAIHandler for it. A
            // predefined setting starts from its protection-setting DOI when DOIDictionary has it,
            // counting its instances; a setting with a resource can instead take the one user DOI
            // whose single DAI references exactly this intId, but only if the total instance count
            // is exactly 1. Example: a predefined DOI with one instance plus a matching user DOI
            // with one instance count 2, so neither is taken unless force61850 is set, and then
            // the predefined one is.
            bool isCorrectRefToSetting = false;
            bool doiHasHighRef = false;
            int numDOIs = 0;

            if (ied.fileSetSettingsDicco.ContainsKey(intIdSetting))
            {
                Setting.SettingInfoDM settingInfoDM = ied.fileSetSettingsDicco[intIdSetting].setting;
                string intIdIEDDOI = "Null";
                string targetSettingDAIName = "";
                if (settingInfoDM.isPredefined)
                {
                    var intDOI = settingInfoDM.GetProtSettingIntDoi();
                    if (!IsEmptyReference(intDOI?.IntIDDoi))
                    {
                        if (DOIDictionary.Contains(intDOI?.IntIDDoi))
                        {
                            intIdIEDDOI = intDOI?.IntIDDoi;
                            targetSettingDAIName = intDOI?.DAIName;
                            numDOIs = DOIDictionary[intIdIEDDOI].Count();
                        }
                    }
                }
                if (settingInfoDM.hasResource)
                {
                    // SingleOrDefault throws if more than one user DOI matches.
                    DOI doiwithSubsDOI = ied.IEC61850Config.UserDOIs?.DOI?.SingleOrDefault(doi => CIDOperators.CDCSetting.Contains(doi.CDC) &&
                        doi.DAI.AnyAndNotNull() && doi.DAI.Count() == 1 && doi.DAI.Any(dai =>
                            dai.References.AnyAndNotNull() && dai.References.Count() == 1 && dai.References.Contains(intIdSetting)));
                    if ((doiwithSubsDOI != null) && DOIDictionary.Contains(doiwithSubsDOI.IntId))
                    {
                        numDOIs = numDOIs + DOIDictionary[doiwithSubsDOI.IntId].Count();
                        if (numDOIs == 1)
                        {
                            targetSettingDAIName = doiwithSubsDOI.DAI.FirstOrDefault()?.Name;
                            intIdIEDDOI = doiwithSubsDOI.IntId;
                            ied.fileSetSettingsDicco[intIdSetting].setting.AddDoi(doiwithSubsDOI.IntId, doiwithSubsDOI.DAI.FirstOrDefault()?.Name, doiwithSubsDOI.CDC);
                        }
                    }
                }
                // The mapping is accepted when both the DOI id and the DAI name are set and there
                // is exactly one DOI instance, or force61850 lifts that limit; a rejected mapping
                // leaves the earlier intIdMapped in place.
                if (!IsEmptyReference(intIdIEDDOI) && !IsEmptyReference(targetSettingDAIName) && (numDOIs == 1 || force61850))
                {
                    isCorrectRefToSetting = true;
                    ied.fileSetSettingsDicco[intIdSetting].setting.intIdMapped = intIdIEDDOI;
                }

                // The result is true when the setting was attached before this call or gets a
                // valid mapping now. With a valid mapping a handler is built per DOI instance;
                // without one, an existing attachment is cleared.
                DAIHandler currentdaiSettingInCID = ied.fileSetSettingsDicco[intIdSetting].setting.refToSettingInCID as DAIHandler;
                if (currentdaiSettingInCID == null)
                {
                    if (isCorrectRefToSetting)
                    {
                        doiHasHighRef = true;
                    }
                }
                else
                {
                    doiHasHighRef = true;
                }
                if (doiHasHighRef)
                {
                    if (isCorrectRefToSetting)
                    {
                        // Each instance overwrites the reference, so with several instances
                        // (possible only with force61850) the last one decides, and an invalid
                        // last one leaves the setting unattached.
                        foreach (var doiWithSettingTarget in DOIDictionary[intIdIEDDOI])
                        {
                            currentdaiSettingInCID = new DAIHandler(ied, doiWithSettingTarget, targetSettingDAIName, true);
                            if (currentdaiSettingInCID.Valid)
                            {                              
                                ied.fileSetSettingsDicco[intIdSetting].setting.refToSettingInCID = currentdaiSettingInCID;
                            }
                            else
                            {
                                ied.fileSetSettingsDicco[intIdSetting].setting.refToSettingInCID = null;
                            }
                        }
                    }
                    else
                    {                       
                        ied.fileSetSettingsDicco[intIdSetting].setting.refToSettingInCID = null;
                    }
                }
            }

            return doiHasHighRef;
        }

        /// <summary>
        /// Synchronizes the limits(max,min and unit) of the settings in Range C. The limits must be obtained from the associated attrib according to the mode.
        /// </summary> 
        public static void UpdateNonEditableSettingsInICF(IED ied)
        {
            // Acts only when the AutoRangeSettingId attribute names a dictionary entry whose first
            // value is "1" or "true". Then every attribute under the AJS features module gets
            // OnModify limited to the two value-update triggers, and only after all of them the
            // module itself gets OnModify with UpdateRangeCValuesInSCL. Any exception is logged as
            // a developer error.
            string rootModule = "%$.Features.AJS%";
            try
            {
                //Obtiene current id del campo automatic
                DataUnit autoRangeSettingId = DataOperators.GetReferencedElement("%$.Features.61850Limits.AutoRangeSettingId%", ied, false, true);
                if (autoRangeSettingId != null)
                {
                    // The attribute's value is used as a dictionary key; a missing attribute ends
                    // the method quietly.
                    string idSettingAuto = ((Attrib)autoRangeSettingId).Value.ToString();
                    //read setting value
                    if (ied.fileSetSettingsDicco.ContainsKey(idSettingAuto))
                    {
                        Setting.SettingInfoDM settingInfo = ied.fileSetSettingsDicco[idSettingAuto].setting;

                        if (settingInfo.ValuesInZplusFormat.AnyAndNotNull() && settingInfo.ValuesInZplusFormat[0] is string auto)
                        {
                            if (auto.ToString() == "1" || auto.ToString() == "true")
                            {
                                DataUnit feature = DataOperators.GetReferencedElement(rootModule, ied, false, true);

                                List<string> triggers = new List<string>() { "UpdateValueWithOtherAttribValue", "UpdateValueWithRelatedSettings" };

                                foreach (var at in feature.GetAllChildrenDeep().OfType<Attrib>().ToList())
                                {
                                    at.FireTrigger("OnModify", null, triggers.ToArray());
                                }

                                string[] triggerNames = new string[] { "UpdateRangeCValuesInSCL" };
                                feature.FireTrigger("OnModify", null, triggerNames);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SynchronizeRangeCInICF: " + e.Message);
            }
        }

        /// <summary>
        /// True when the intId starts with any of the four mask prefixes; such entries are left out
        /// of Range C handling and pruned by AddProcomeEventsMasksToDiccio.
        /// </summary>
        private static bool IsProcomeEventMask(string intId)
        {
            if (intId.StartsWith(IAJSMSUCESO) ||
                    intId.StartsWith(IAJSMSUCESOSOE) || intId.StartsWith(IAJSMSUCESOSOEFACILITY) ||
                    intId.StartsWith(IAJSMSUCESOSOESEVERITY))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds one mask entry with a single value used for both formats, no resource and no CID
        /// attachment; an existing key is reported and left as it is.
        /// </summary>
        private static void AddProcomeEventMasksToDiccio(IED ied, string settingIntId, string settingDefValue)
        {
            Setting.SettingInfoDM settingInfo = new Setting.SettingInfoDM
            {
                numTablas = 0,
                hasResource = false
            };

            settingInfo.ValuesInZplusFormat = new List<string>();
            settingInfo.ValuesInCIDFormat = new List<string>();
            settingInfo.ValuesInZplusFormat.Add(settingDefValue);
            settingInfo.ValuesInCIDFormat.Add(settingDefValue);

            settingInfo.refToSettingInCID = null;

            settingInfo.settingIntId = settingIntId;

            if (ied.fileSetSettingsDicco.ContainsKey(settingIntId))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("AddProcomeEventMasksToDiccio Duplicated intID: " + settingInfo.settingIntId);
                return;
            }
            ied.fileSetSettingsDicco.Add(settingIntId, new Setting.SettingFormatDM(settingInfo));
        }

        /// <summary>
        /// Adds the Procome Event Mask to the main dictionary with its default value.
        /// It also removes the settings that are in the dictionnary but not in the SCL.
        /// </summary> 
        private static void AddProcomeEventsMasksToDiccio(IED ied)
        {
            // For each event item that references an element, a mask id is a prefix plus that
            // element's intId without its first two characters: a referenced intId "04ab" gives
            // "24ab". The three extra masks are built only when the SYSLOG protocol feature
            // exists. Without an events resource the method returns before pruning.
            DataUnit procomeEventsDataUnit = DataOperators.GetReferencedElement("%$.References.Procome.Events%", ied, false, true);
            if (procomeEventsDataUnit == null) { return; }

            List<string> settingList = new List<string>();

            foreach (Item eventElement in procomeEventsDataUnit.GetAllChildrenDeep().OfType<Item>())
            {
                // Single throws when an event item lacks the idref attribute or has it more than
                // once.
                Attrib exchangedEvent = eventElement.getAllChildren.OfType<Attrib>().Single(at => at.Id == PROCOMEEVENT_IDREF);
                if (exchangedEvent.ReferencedElement != null)
                {
                    string suffix = exchangedEvent.ReferencedElement.IntId.Substring(2);
                    string settingIaJsMsgUceso = IAJSMSUCESO + suffix;
                    settingList.Add(settingIaJsMsgUceso);
                    if (!ied.fileSetSettingsDicco.ContainsKey(settingIaJsMsgUceso))
                    {
                        AddProcomeEventMasksToDiccio(ied, settingIaJsMsgUceso, DEFAULTVALUE_IAJSMSUCESO);
                    }

                    if (DataOperators.GetReferencedElement("%$.Features.Protocols.SYSLOG%", ied, false, true) != null)
                    {
                        string settingIaJsMsgUcesoSoe = IAJSMSUCESOSOE + suffix;
                        settingList.Add(settingIaJsMsgUcesoSoe);
                        if (!ied.fileSetSettingsDicco.ContainsKey(settingIaJsMsgUcesoSoe))
                        {
                            AddProcomeEventMasksToDiccio(ied, settingIaJsMsgUcesoSoe, DEFAULTVALUE_IAJSMSUCESOSOE);
                        }

                        string settingIaJsMsgUcesoSoeFacility = IAJSMSUCESOSOEFACILITY + suffix;
                        settingList.Add(settingIaJsMsgUcesoSoeFacility);
                        if (!ied.fileSetSettingsDicco.ContainsKey(settingIaJsMsgUcesoSoeFacility))
                        {
                            AddProcomeEventMasksToDiccio(ied, settingIaJsMsgUcesoSoeFacility, DEFAULTVALUE_IAJSMSUCESOSOEFACILITY);
                        }

                        string settingIaJsMsgUcesoSoeSeverity = IAJSMSUCESOSOESEVERITY + suffix;
                        settingList.Add(settingIaJsMsgUcesoSoeSeverity);
                        if (!ied.fileSetSettingsDicco.ContainsKey(settingIaJsMsgUcesoSoeSeverity))
                        {
                            AddProcomeEventMasksToDiccio(ied, settingIaJsMsgUcesoSoeSeverity, DEFAULTVALUE_IAJSMSUCESOSOESEVERITY);
                        }

                    }
                }
            }

            // Mask entries not produced above are removed, which also drops the three extra masks
            // when SYSLOG is absent.
            ied.fileSetSettingsDicco.Where(setting => IsProcomeEventMask(setting.Key) && !settingList.Contains(setting.Key)).ToList()
                .ForEach(setting => ied.fileSetSettingsDicco.Remove(setting.Key));
        }

        /// <summary>
        /// Updates settings that comes from the ICF that are referenced and that has been renamed,removed or modified in the EIP .
        /// An update in the dictionary and/or in the CID (attach or reattach to DOI or nulldoi or update value) is done.
        /// </summary>
        public static void UpdateIntIDInSetting(IED ied, string oldIntId, DataUnit element = null)
        {
            // With no element the referenced signal was removed: values pointing at a USERSIGNAL
            // signal get NullDigSignal and values pointing at a "0C" signal get NullAnalogSignal.
            // With an element it was renamed: a user setting is re-keyed, the event masks of a
            // USERSIGNAL signal are re-keyed, and references inside values get the new intId.
            // Nothing happens when oldIntId is empty or the dictionary is not loaded.
            if (!string.IsNullOrEmpty(oldIntId) && ied.fileSetSettingsDicco != null)
            {
                if (element == null)
                {
                    if (oldIntId.StartsWith(USERSIGNAL) || oldIntId.StartsWith("0C"))
                    {
                        //Sets to Null values
                        string nullvalue = oldIntId.StartsWith(USERSIGNAL) ? NullDigSignal : NullAnalogSignal;
                        UpdateIntIDInSettingValue(ied, oldIntId, nullvalue);
                    }
                }
                else
                {
                    if (IsUserSetting(oldIntId))
                    {
                        UpdateUserSetting(ied, oldIntId, element);
                    }
                    if (oldIntId.StartsWith(USERSIGNAL))
                    {
                        UpdateEventMaskSetting(ied, oldIntId, element);
                    }
                    if (oldIntId.StartsWith(USERSIGNAL) || oldIntId.StartsWith("0C"))
                    {
                        UpdateIntIDInSettingValue(ied, oldIntId, element.IntId);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the event mask settings that comes from the ICF when the event in the EIP has been renamed or removed.
        /// </summary>
        private static void UpdateEventMaskSetting(IED ied, string oldIntId, DataUnit element = null)
        {
            // Re-keys each of the four masks built from oldIntId's suffix to element's suffix,
            // keeping the first value; without an element nothing changes.
            string suffix = oldIntId.Substring(2);

            foreach (string IAJSMSUCESO in IAJSMSUCESOS)
            {
                string oldSettingEventMask = IAJSMSUCESO + suffix;
                if (ied.fileSetSettingsDicco.ContainsKey(oldSettingEventMask) && element != null)
                {
                    string newSettingEventMask = IAJSMSUCESO + element.IntId.Substring(2);
                    AddProcomeEventMasksToDiccio(ied, newSettingEventMask, ied.fileSetSettingsDicco[oldSettingEventMask].setting.ValuesInZplusFormat[0]);
                    ied.fileSetSettingsDicco.Remove(oldSettingEventMask);
                }
            }
        }

        /// <summary>
        /// Updates settings IDRef that has been changed in the EIP for IDRef.
        /// An update in the dictionary and/or in the CID (attach or reattach to DOI or nulldoi or update value) is done.
        /// </summary>
        public static void UpdateIntIDInSettingValue(IED ied, string oldIntId, string newIntId)
        {
            // Only unattached entries are scanned, as fresh copies from CreateListSettingsFileSet;
            // every occurrence of oldIntId inside a value is replaced, so "04ab" becomes "04cd"
            // wherever it appears. Each changed setting is then applied on its own through
            // UpdateSettingsInCIDAndDicco, and its errors are discarded.
            var listSettingstoUpdate = CreateListSettingsFileSet(ied, true);
            foreach (setting setting in listSettingstoUpdate)
            {
                List<string> l_errores = new List<string>();

                List<string> listValues = setting.Values.Select(d => d.value).Where(v => v != null).ToList();
                List<setting> settingstoUpdate = new List<setting>();
                bool isSettingToChange = false;
                int posValue = 0;


                foreach (var valueSetting in listValues)
                {
                    // Contains already covers equality, so values that embed the id among other
                    // text are changed too.
                    if (valueSetting == oldIntId || valueSetting.Contains(oldIntId))
                    {
                        string newValueIdRef = string.Empty;

                        newValueIdRef = valueSetting.Replace(oldIntId, newIntId);
                        

                        setting.Values[posValue].value = newValueIdRef;
                        isSettingToChange = true;
                    }
                    posValue = posValue + 1;
                }
                if (isSettingToChange)
                {
                    settingstoUpdate.Add(setting);
                    UpdateSettingsInCIDAndDicco(ied, settingstoUpdate, ref l_errores);
                }
            }

            return;
        }


        /// <summary>
        /// Null, empty and the literal "Null" all mean no reference; the literal is what new user
        /// entries get as intIdMapped.
        /// </summary>
        private static bool IsEmptyReference(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference == "Null")
            {
                return true;
            }
            return false;
        }


        ///<summary>
        /// Checks the the Setting values is in correct type and format
        /// </summary> 
        private static bool CheckLimits(IED ied, string settingIntId, List<string> settingValues, List<Item> itemElements, List<Tuple<string, Constants.ErrorType>> l_errores)
        {
            // Finds the resource item for the setting and validates its values by the item's
            // dataType attribute: "3" allows only "0" or "1", while "0" and "1" are numeric and
            // checked against the max, min and stepsize attributes. Problems go to l_errores as
            // critical; a null list or value, an unparsable number or a zero step return false at
            // once, while an out-of-range value only adds an error and checking goes on. Any
            // exception, such as a missing limit attribute, adds a generic error and returns true,
            // as does a setting with no item.
            try
            {
                Item setting = itemElements?.SingleOrDefault(it => it.IntId == settingIntId);
                if (setting != null)
                {
                    if (settingValues == null)
                    {
                        l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Incorrect Value:") + " " + setting.Parent.Desc + " " + setting.Desc, Constants.ErrorType.Critic));
                        return false;
                    }


                    var automode = setting.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Id == "dataType").SingleOrDefault();
                    var strAutomode = automode.Value.ToString();
                    if (strAutomode == "3")
                    {
                        for (int i = 0; i < settingValues.Count(); i++)
                        {
                            if (settingValues[i] == null)
                            {
                                l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Incorrect Value:") + " " + setting.Parent.Desc + " " + setting.Desc, Constants.ErrorType.Critic));
                                return false;
                            }
                            string strVal = settingValues[i];
                            if (strVal != "0" && strVal != "1")
                            {
                                l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Incorrect Value:") + " " + setting.Parent.Desc + " " + setting.Desc + " Val: " + strVal, Constants.ErrorType.Critic));
                                continue;
                            }
                        }
                    }
                    if (strAutomode == "0" || strAutomode == "1")
                    {
                        var max = setting.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Id == "max").SingleOrDefault().Value.ToString();
                        var min = setting.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Id == "min").SingleOrDefault().Value.ToString();
                        var stepSize = setting.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Id == "stepsize").SingleOrDefault().Value.ToString();
                        decimal value_de = 0;
                        decimal max_de = 0;
                        decimal min_de = 0;
                        decimal step_de = 0;
                        string strValue = "";
                        // A limit that is present but unparsable stays 0.
                        if (max.Length > 0)
                        {
                            decimal.TryParse(max.Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out max_de);
                        }
                        if (min.Length > 0)
                        {
                            decimal.TryParse(min.Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out min_de);
                        }
                        if (stepSize.Length > 0)
                        {
                            decimal.TryParse(stepSize.Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out step_de);
                            // An unparsable step also ends here, because TryParse leaves it at 0.
                            if (step_de == 0)
                            {
                                l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Incorrect Step:") + " " + setting.Parent.Desc + " " + setting.Desc + " " + stepSize, Constants.ErrorType.Critic));
                                return false;
                            }
                        }
                        for (int i = 0; i < settingValues.Count(); i++)
                        {
                            if (settingValues[i] == null)
                            {
                                l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Incorrect Value:") + " " + setting.Parent.Desc + " " + setting.Desc, Constants.ErrorType.Critic));
                                return false;
                            }
                            strValue = settingValues[i];
                            if (strValue.Length > 0 && !decimal.TryParse(strValue.Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value_de))
                            {
                                l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Incorrect Value:") + " " + setting.Parent.Desc + " " + setting.Desc + "  " + strValue, Constants.ErrorType.Critic));
                                return false;
                            }
                            else
                            {
                                bool okValue = false;
                                // With all three limits the value must lie in range and be a whole
                                // number of steps above min, and the range itself must be a whole
                                // number of steps: min 0, max 10, step 0.5 accept 2.5 (5 steps)
                                // but reject 2.3 (4.6 steps).
                                if (max.Length > 0 && min.Length > 0 && stepSize.Length > 0)
                                {
                                    if ((value_de <= max_de) && (value_de >= min_de) && (max_de >= min_de))
                                    {
                                        decimal xnum = (value_de - min_de) / step_de;
                                        decimal maxnum = (max_de - min_de) / step_de;
                                        if (((xnum % 1) == 0) && ((maxnum % 1) == 0))
                                        {
                                            okValue = true;
                                        }
                                    }
                                }
                                else if (max.Length > 0 && stepSize.Length > 0)
                                {
                                    // With only one bound, steps are counted from zero rather than
                                    // from that bound: step 0.5 accepts 1.5 but not 1.2.
                                    if ((value_de <= max_de) && (((value_de / step_de) % 1) == 0))
                                    {
                                        okValue = true;
                                    }
                                }
                                else if (min.Length > 0 && stepSize.Length > 0)
                                {
                                    if ((value_de >= min_de) && (((value_de / step_de) % 1) == 0))
                                    {
                                        okValue = true;
                                    }
                                }
                                else if (stepSize.Length > 0)
                                {
                                    if ((((value_de / step_de) % 1) == 0))
                                    {
                                        okValue = true;
                                    }
                                }
                                else if (max.Length > 0 && min.Length > 0)
                                {
                                    if ((value_de <= max_de) && (value_de >= min_de))
                                    {
                                        okValue = true;
                                    }
                                }
                                else if (max.Length > 0)
                                {
                                    if (value_de <= max_de)
                                    {
                                        okValue = true;
                                    }
                                }
                                else if (min.Length > 0)
                                {
                                    if (value_de >= min_de)
                                    {
                                        okValue = true;
                                    }
                                }
                                else
                                {
                                    // With no limits at all the method returns true at the first
                                    // value, so later values are not checked.
                                    return true;
                                }

                                if (!okValue)
                                {
                                    l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting: Out of range") + " " + setting.Parent.Desc + " " + setting.Desc + " Val: " + strValue, Constants.ErrorType.Critic));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                l_errores.Add(new Tuple<string, Constants.ErrorType>(UITextLookupConverter.Traduccion("Error Setting:") + " " + settingIntId, Constants.ErrorType.Critic));
            }
            return true;
        }
        ///<summary>
        /// Checks the the Setting values is in correct type and format
        /// </summary> 
        public static bool CheckSettingsValue(IED ied, List<Tuple<string, Constants.ErrorType>> l_errores)
        {
            // Checks every dictionary entry that has a resource against the combined
            // protection-setting and user-setting items; entries without a resource, such as event
            // masks, are skipped. Results come only through l_errores, and the return value is
            // always true.
            if (IsFileSetProtectionSettings(ied) && ied.fileSetSettingsDicco != null)
            {
                DataUnit protectionSettingsDataUnit = DataOperators.GetReferencedElement("%$.Resources.ProtSettings%", ied, false, true);
                List<Item> protectionSettings = protectionSettingsDataUnit?.GetAllChildrenDeep().OfType<Item>().ToList();
                protectionSettings = protectionSettings == null ? new List<Item>() : protectionSettings;
                DataUnit userSettings = DataOperators.GetReferencedElement("%$.Resources.Settings%", ied, false, true);
                List<Item> userSettingsList = userSettings?.GetAllChildrenDeep().OfType<Item>().ToList();
                if (userSettingsList != null)
                {
                    protectionSettings.AddRange(userSettingsList);
                }

                foreach (var setting in ied.fileSetSettingsDicco.ToList())
                {
                    string intId = setting.Value.setting.settingIntId;
                    List<string> listValues = setting.Value.setting.ValuesInZplusFormat;

                    if (setting.Value.setting.hasResource)
                    {
                        CheckLimits(ied, intId, listValues, protectionSettings, l_errores);
                    }
                }
            }
            return true;
        }
    }
}

/*
 * Defines the SoE_FR settings document that XmlSerializer reads and writes, and validates its
 * fields. XNamesSOE holds the element and attribute names, the patterns, value lists and per-CDC
 * tables of accepted values, and static check helpers that report through ThrowError. ThrowError
 * either appends to the static ErrorList or passes the message to the central error manager,
 * depending on isSendToErrorList. ValidateSoE_FR turns collecting mode on, checks the root
 * attributes and then each child section in turn, and copies the collected messages to the
 * caller's list. CreateSoEFRFile serializes the root to a file.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Collections.ObjectModel;

using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary;


namespace Cymemex.Common.ICFDataManager.Models
{
    public struct XNamesSOE
    {
        public const string SoE_FR = "SoE_FR";
        public const string TVERSION = "tversion";
        public const string FILETYPE = "fileType";
        public const string CHKSUM = "chksum";
        public const string GENERAL = "General";
        public const string FILEFORMATSOE = "fileFormatSoE";
        public const string FILEFORMATFR = "fileFormatFR";
        public const string QCHGEVENT = "qchgEvent";
        public const string SYSLOG = "Syslog";
        public const string VERSION = "version";
        public const string HOSTNAME = "hostname";
        public const string APPNAME = "appName";
        public const string MSGID = "msgId";
        public const string SDID = "sdId";
        public const string SENDADDINFO = "sendAddInfo";
        public const string MEASGROUPS = "MeasGroups";
        public const string MEASGROUP = "MeasGroup";
        public const string ID = "id";
        public const string DESC = "desc";
        public const string MEA = "Mea";
        public const string PATH = "path";
        public const string DESCSYSLOG = "descSyslog";
        public const string SIGNALS = "Signals";
        public const string SIGNAL = "Signal";
        public const string CLIENTCODE = "clientCode";
        public const string PHYLABEL = "phyLabel";
        public const string LABELS = "Labels";
        public const string ACRONYMS = "Acronyms";
        public const string ACRONYMVAL = "AcronymVal";
        public const string ORD = "ord";
        public const string EVENT = "Event";
        public const string FACILITY = "facility";
        public const string SEVERITY = "severity";
        public const string SENDBYSYSLOG = "sendBySyslog";
        public const string STOREINFILE = "storeInFile";
        public const string IDSYSLOG = "idSyslog";
        public const string EVENTMASK = "EventMask";       
        public const string INCLUDEALL = "includeAll";
        public const string EVENTVAL = "EventVal";
        public const string TEXTS = "Texts";
        public const string TEXTSYSLOG = "textSyslog";
        public const string TEXTFILE = "textFile";
        public const string ADDITIONALINFO = "AdditionalInfo";
        public const string MEAS = "Meas";
        public const string GROUPMEAS = "group";
        public const string CYMEMEXSoE_FR = "cymemex_SoE_FR";
        



        // Expresiones regulares
        public const string tVersion = @"^[0-9]{1,2}(.[0-9]{1,2})$";

        // Unicode Transformation Format, printable USASCII (33 to 126) en SYSLOG    
        public const string tPRINTUSASCII = @"^[!-~]*"; 

        // Identificador SD-ID en SYSLOG[excluir los caracteres: corchete, comillas e igual]
        public const string tSDID = @"^[^\]""=]*";

        // Cadena UTF8 segun definición de capítulo 8 de Syslog (RFC 5424)
        // Se suele encontrar en la referencia al byte_order_mark (BOM), referenciado como <BOM>. 
        //  El contenido UTF-8 utilizará el valor Unicode U + FEFF en el código UTF-8 como prefijo 
        //  de cualquier octeteUTF-8. (en gual y con asterisco final) <BOM>*UTF-8-STRING
        public const string tUTF8 = @"^[\x00-\u00FF]*";         


        // Para lista de valores       
        public static readonly string[] SeverityList = new string[] { "Emergency: system is unusable",
                                                                      "Alert: action must be taken inmediately",
                                                                      "Critical: critical conditions",
                                                                      "Error: error conditions",
                                                                      "Warning: warning conditions",
                                                                      "Notice: normal bus significant condition",
                                                                      "Informational: informational messages",
                                                                      "Debug: debug-level messages" };

        /// <summary>
        /// Twenty-four entries, indices 0 to 23, listed in syslog facility code order.
        /// </summary>
        public static readonly string[] FacilityList = new string[] {"kernel messages", 
                                                                     "user-level messages", 
                                                                     "mail system", 
                                                                     "system daemons", 
                                                                     "security/authorization messages",
                                                                     "messages generated internally by syslogd",
                                                                     "line printer subsystem",
                                                                     "network news sybsystem",
                                                                     "UUCP sybsystem",
                                                                     "clock daemon",
                                                                     "security/authorization messages",
                                                                     "FTP daemon",
                                                                     "NTP subsystem",
                                                                     "log audit",
                                                                     "log alert",
                                                                     "clock daemon (note 2)",
                                                                     "local use 0 (local 0)",
                                                                     "local use 1 (local 1)",
                                                                     "local use 2 (local 2)",
                                                                     "local use 3 (local 3)",
                                                                     "local use 4 (local 4)",
                                                                     "local use 5 (local 5)",
                                                                     "local use 6 (local 6)",
                                                                     "local use 7 (local 7)"};

        /// <summary>
        /// These limits are stored as UInt16, the type of CheckRange's min and max parameters.
        /// </summary>
        public const UInt16 MaxNumMeasGroup = 20;
        public const UInt16 MaxNumMeas = 32;
        public const UInt16 MaxNumSignals = 2048;

        /// <summary>
        /// Measurements accept only the ST and MX functional constraints, plus the per-CDC
        /// attribute paths below. Dotted entries such as "instMag.f" name nested attributes.
        /// Dictionary lookups use the default case-sensitive comparer.
        /// </summary>
        public static readonly tFCEnum[] ValidMeasFC = new tFCEnum[] { tFCEnum.ST, tFCEnum.MX };
        public static readonly Dictionary<string, string[]> ValidMeasDAs = new Dictionary<string, string[]> {
            { "INS", new string[] {"stVal" } },
            { "MV", new string[] { "instMag.i", "mag.i", "instMag.f", "mag.f"} },
            { "SAV", new string[] { "instMag.i", "instMag.f"} },
            { "CMV", new string[] { "instCVal.mag.i", "instCVal.ang.i", "cVal.mag.i", "cVal.ang.i",
                                    "instCVal.mag.f", "instCVal.ang.f", "cVal.mag.f", "cVal.ang.f"} },
            { "APC", new string[] { "mxVal.i", "mxVal.f"} },
            { "BAC", new string[] { "mxVal.i", "mxVal.f"} },
            { "BSC", new string[] { "valWTr.posVal" } },
            { "ISC", new string[] { "valWTr.posVal" } }
        };

        /// <summary>
        /// Signals also accept OR and SR, and their CDC table below allows command-status
        /// attributes such as stSeld, opRcvd and opOk.
        /// </summary>
        public static readonly tFCEnum[] ValidSignalsFC = new tFCEnum[] { tFCEnum.ST, tFCEnum.MX,
                                                                          tFCEnum.OR, tFCEnum.SR};

        public static readonly Dictionary<string, string[]> ValidSignalDAs = new Dictionary<string, string[]> {
            { "SPS", new string[] { "stVal" } },
            { "ACT", new string[] { "general", "phsA", "phsB", "phsC", "neut" } },
            { "ACD", new string[] { "general", "phsA", "phsB", "phsC", "neut", "dirGeneral",
                                    "dirPhsA", "dirPhsB", "dirPhsC", "dirNeut" } },
            { "SPC", new string[] { "stVal", "stSeld", "opRcvd", "opOk" } },
            { "DPC", new string[] { "stVal", "stSeld", "opRcvd", "opOk" } },
            { "INC", new string[] { "stVal", "stSeld", "opRcvd", "opOk" } },
            { "ENC", new string[] { "stVal", "stSeld", "opRcvd", "opOk" } },
            { "BSC", new string[] { "stSeld", "opRcvd", "opOk", "valWTr.posVal" } },
            { "ISC", new string[] { "stSeld", "opRcvd", "opOk", "valWTr.posVal" } },
            { "APC", new string[] { "stSeld", "opRcvd", "opOk", "mxVal.i", "mxVal.f" } },
            { "BAC", new string[] { "stSeld", "opRcvd", "opOk", "mxVal.i", "mxVal.f" } },
            { "DPS", new string[] { "stVal" } },
            { "INS", new string[] { "stVal" } },
            { "ENS", new string[] { "stVal" } },
            { "MV", new string[] { "mag.i", "range", "mag.f" } },
            { "CMV", new string[] { "range", "rangeAng", "cVal.mag.i", "cVal.ang.i", "cVal.mag.f", "cVal.ang.f" } }
        };

        /// <summary>
        /// Stored as strings in attributes such as QChgEvent and checked by member name.
        /// </summary>
        public enum tBooleanText
        {
            Yes, No
        }

        #region Funciones generales de validacion
        /// <summary>
        /// The pattern and length test is handled by the string extension CheckString. ThrowError
        /// is called only when the value fails and throwError is set, and the result is returned
        /// either way, so passing false gives a silent check.
        /// </summary>
        public static bool CheckString(string stringToValidate, string pattern, string paramName,
                                       bool throwError = true, int minLenght = 1, int maxLenght = 0, string additionalInfo = null)
        {
            bool validString = stringToValidate.CheckString(pattern, minLenght, maxLenght);

            if (!validString & throwError)
            {
                ThrowError("InvalidDataValue", stringToValidate, paramName, additionalInfo);
            }

            return validString;
        }

        /// <summary>
        /// Enum.IsDefined with a string compares member names case-sensitively, so "Txt" is defined
        /// for tFileFormatSoE while "txt" is not. A null value makes IsDefined throw
        /// ArgumentNullException before any message is built.
        /// </summary>
        public static bool CheckEnumType(Type enumType, object value, string paramName, bool throwError = true, string additionalInfo = null)
        {
            bool validEnum = Enum.IsDefined(enumType, value);

            if (!validEnum & throwError)
            {
                ThrowError("InvalidDataValue", value.ToString(), paramName, additionalInfo);
            }

            return validEnum;
        }

        /// <summary>
        /// The bounds are inclusive: with min 1 and max 20, both 1 and 20 pass, while 0 and 21
        /// fail. A negative value fails any range, because min cannot be below zero.
        /// </summary>
        public static bool CheckRange(int numToValidate, UInt16 min, UInt16 max, string paramName, bool throwError = true, string additionalInfo = null)
        {
            bool validRange = (numToValidate >= min && numToValidate <= max);

            if (!validRange & throwError)
            {
                ThrowError("InvalidDataValue", Convert.ToString(numToValidate), paramName, additionalInfo);
            }

            return validRange;
        }

        /// <summary>
        /// Builds the message from translated keys. additionalInfo must bring its own opening
        /// parenthesis. With translations shown as their keys, ValidateGeneral's check of "Csv"
        /// gives "SoESettings (SoEGeneral.SoEFileFormatSoE): InvalidDataValue (Csv)", and a call
        /// without additionalInfo gives "SoESettings (param): message (source)".
        /// </summary>
        public static void ThrowError(string messageKey, string sourceElement, string paramName, string additionalInfo = null)
        {
            string strError = UITextLookupConverter.Traduccion("SoESettings");

            if (additionalInfo != null)
            {
                // When additionalInfo is given but paramName is empty, the parenthesis that
                // additionalInfo opened is closed right after it.
                if (String.IsNullOrEmpty(paramName))
                    strError = strError + additionalInfo + "): ";
                else
                    strError = strError + additionalInfo + "." + UITextLookupConverter.Traduccion(paramName) + "): ";
            }
            else
            {
                if (String.IsNullOrEmpty(paramName))
                    strError = strError + ": ";
                else
                    strError = strError + " (" + UITextLookupConverter.Traduccion(paramName) + "): ";
            }
            if (String.IsNullOrEmpty(sourceElement))
                strError += UITextLookupConverter.Traduccion(messageKey);
            else
                strError = strError + UITextLookupConverter.Traduccion(messageKey) + " (" + sourceElement + ")";

            // In collecting mode the message is added as ErrorType.Erreur, and nothing is recorded
            // if ErrorList is null. Otherwise the central error manager receives the message.
            if (isSendToErrorList)
            {
                ErrorList?.Add(new Tuple<string, Constants.ErrorType>(strError, Constants.ErrorType.Erreur));
            }
            else
            {
                CentralConsoleAndErrorManager.ThrowError(strError);
            }
        }
        #endregion

        /// <summary>
        /// Both fields are shared by every caller. ValidateSoE_FR replaces the list and sets the
        /// flag, and any ThrowError call made while the flag is set goes into this list instead of
        /// to the central manager.
        /// </summary>
        public static List<Tuple<string, Constants.ErrorType>> ErrorList;
        public static bool isSendToErrorList = false;
    }

    //Clase para guardar los campos privados de SoE_FR
    public class SoE_FR_Private
    {
        /// <summary>
        /// One string, serialized as an element in the namespace given here.
        /// </summary>
        [XmlElement(ElementName = XNamesSOE.CYMEMEXSoE_FR, Namespace = "http://www.cymemex.example")]
        public string value { get; set; }

        public SoE_FR_Private() { }

    }


    [Serializable()]
    public class SoE_FR : DataUnit
    {
        // Nuevo chksum si existe
        private ushort _chksum = 0;

        /// <summary>
        /// Valida que los campos del SoE_FR son correctos y añade errores a "errorList";
        /// [throwError] false, no lanza excepción, pero devuelve si el valor era correcto o no.
        /// </summary>
        /// <returns></returns>
        public bool ValidateSoE_FR(List<Tuple<string, Constants.ErrorType>> errorList, bool throwError = true)
        {
            bool isValid = true;
            // The list is reset and collection mode is switched on before any check runs. &= is
            // used, not &&, so later sections are still validated after an earlier failure. If a
            // check throws, isSendToErrorList is still reset.
            XNamesSOE.ErrorList = new List<Tuple<string, Constants.ErrorType>>();
            XNamesSOE.isSendToErrorList = true;
            try
            {
                // Each child section must be set, since a null one makes its call throw
                // NullReferenceException. The signal check also receives MeasGroups.
                isValid &= ValidateTVersion(this.TVersion, throwError);
                isValid &= ValidateFileType(this.FileType, throwError);
                isValid &= this.General.ValidateGeneral(throwError);
                isValid &= this.Syslog.ValidateSyslog(throwError);
                isValid &= this.MeasGroups.ValidateMeasGroups(throwError);
                isValid &= this.Signals.ValidateSignals(this.MeasGroups, throwError);

                // Messages reach the caller's list only when some section failed, and only the
                // ones recorded while the flag was set. CheckString, CheckEnumType and CheckRange
                // record nothing when throwError is false, so then only the return value reports
                // the failure.
                if (!isValid)
                {
                    errorList.AddRange(XNamesSOE.ErrorList);
                }
            }
            finally
            {
                XNamesSOE.isSendToErrorList = false;
            }
            return isValid;
        }

        #region Versionado SOE
        [XmlAttribute(XNamesSOE.TVERSION)]
        public string TVersion { get; set; }

        /// <summary>
        /// Reading this property validates with throwError true, so an invalid value is also
        /// reported through ThrowError, either into ErrorList or to the central manager, depending
        /// on isSendToErrorList.
        /// </summary>
        [XmlIgnore()]
        public bool IsTVersionValid
        {
            get { return ValidateTVersion(this.TVersion); }
        }

        public bool ValidateTVersion(string tversion, bool throwError = true)
        {
            return XNamesSOE.CheckString(tversion, XNamesSOE.tVersion, "TVersion", throwError, 3, 5);
        }
        #endregion

        #region Tipo de archivo
        [XmlAttribute(XNamesSOE.FILETYPE)]
        public string FileType { get; set; }

        [XmlIgnore()]
        public bool IsFileTypeValid
        {
            get
            {
                return ValidateFileType(this.FileType);
            }
        }

        public bool ValidateFileType(string fileType, bool throwError = true)
        {
            // This is an exact, case-sensitive match with "SoE_FR". No additionalInfo is passed,
            // so the message names only the parameter.
            bool validfileType = (fileType == XNamesSOE.SoE_FR);
            if (!validfileType & throwError)
            {
                XNamesSOE.ThrowError("InvalidDataValue", fileType, "SoEFileType");
            }
            return validfileType;
        }
        #endregion

        #region chksum
        // Nuevo chksum si existe
        [XmlAttribute(XNamesSOE.CHKSUM)]
        public ushort ChkSum
        {
            get
            {
                return _chksum;
            }
            set
            {
                _chksum = value;
            }
        }
        #endregion

        #region Hijos del soe
        /// <summary>
        /// No constructor creates these sections, so after deserialization any element absent from
        /// the file leaves its property null, and ValidateSoE_FR then throws on it.
        /// </summary>
        [XmlElement(XNamesSOE.GENERAL)]
        public General General { get; set; }
        [XmlElement(XNamesSOE.SYSLOG)]
        public Syslog Syslog { get; set; }
        [XmlElement(XNamesSOE.MEASGROUPS)]
        public MeasGroups MeasGroups { get; set; }
        [XmlElement(XNamesSOE.SIGNALS)]
        public Signals Signals { get; set; }
        #endregion




        #region Métodos
        /// <summary>
        /// Guarda el SoE global en el fichero 'SoE_FR_FileUncompressed'
        /// </summary>
        /// <returns></returns>
        public bool CreateSoEFRFile(string pathFileSOE = null)
        {
            string fileDef = string.Empty;
            if (this != null)
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // xsi and xsd declarations to the root element.
                ns.Add(string.Empty, string.Empty);
                // Escribimos el xml en el fichero SoE_FR.xml, sin propiedades
                XmlWriterSettings xmlWriterProperties = fileXML.DefaultSettings();

                if (!string.IsNullOrEmpty(pathFileSOE))
                {
                    fileDef = pathFileSOE;
                }
                else
                {
                    fileDef = GlobalVariables.SoE_FR_FileUncompressed;
                }

                // XmlWriter.Create replaces any existing file at that path. The using block
                // flushes and closes it before true is returned.
                using (XmlWriter xmlWriter = XmlWriter.Create(fileDef, xmlWriterProperties))
                {
                    // Serializing with GetType() uses the runtime type of the instance.
                    XmlSerializer xmlser = new XmlSerializer(GetType());
                    xmlser.Serialize(xmlWriter, this, ns);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion


        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // SoE_FR no tiene ningún hijo
                return new ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>());
            }
        }
    }

    [Serializable()]
    public class General
    {
        /// <summary>
        /// The defaults Txt, COMFEDE and Yes pass their own checks. XmlSerializer calls this
        /// constructor before reading attributes, so an attribute absent from the file keeps its
        /// default.
        /// </summary>
        public General()
        {
            this.FileFormatSoE = tFileFormatSoE.Txt.ToString();
            this.FileFormatFR = tFileFormatFR.COMFEDE.ToString();
            this.QChgEvent = XNamesSOE.tBooleanText.Yes.ToString();
        }

        public bool ValidateGeneral(bool throwError = true)
        {
            bool isValid = true;
            // The leading " (" is closed by the "): " that ThrowError appends, so every message
            // from this section carries the translated section name and the parameter in one
            // parenthesis.
            string additionalInfo = " (" + UITextLookupConverter.Traduccion("SoEGeneral");

            // &= does not short-circuit, so all three fields are checked even after a failure, and
            // each invalid one adds its own message.
            isValid &= ValidateFileFormatSoE(this.FileFormatSoE, throwError, additionalInfo);
            isValid &= ValidateFileFormatFR(this.FileFormatFR, throwError, additionalInfo);
            isValid &= ValidateQChgEvent(this.QChgEvent, throwError, additionalInfo);

            return isValid;
        }

        #region FileFormatSoE
        public enum tFileFormatSoE
        {
            Txt, XML
        }


        [XmlAttribute(XNamesSOE.FILEFORMATSOE)]
        public string FileFormatSoE { get; set; }

        [XmlIgnore()]
        public bool IsFileFormatSoEValid
        {
            get
            {
                return ValidateFileFormatSoE(this.FileFormatSoE);
            }
        }

        /// <summary>
        /// Accepts only the exact names "Txt" and "XML".
        /// </summary>
        public bool ValidateFileFormatSoE(string fileformatSOE, bool throwError = true, string additionalInfo = null)
        {
            return
                XNamesSOE.CheckEnumType(typeof(tFileFormatSoE), fileformatSOE, "SoEFileFormatSoE", throwError, additionalInfo);
        }
        #endregion

        #region FileFormatFR
        public enum tFileFormatFR
        {
            XML, COMFEDE
        }

        [XmlAttribute(XNamesSOE.FILEFORMATFR)]
        public string FileFormatFR { get; set; }

        [XmlIgnore()]
        public bool IsFileFormatFRValid
        {
            get
            {
                return ValidateFileFormatFR(this.FileFormatFR);
            }
        }

        /// <summary>
        /// Accepts only the exact names "XML" and "COMFEDE".
        /// </summary>
        public bool ValidateFileFormatFR(string fileformatFR, bool throwError = true, string additionalInfo = null)
        {
            return
                XNamesSOE.CheckEnumType(typeof(tFileFormatFR), fileformatFR, "SoEFileFormatFR", throwError, additionalInfo);
        }
        #endregion

        #region QChgEvent
        [XmlAttribute(XNamesSOE.QCHGEVENT)]
        public string QChgEvent { get; set; }

        [XmlIgnore()]
        public bool IsQChgEventValid
        {
            get
            {
                return ValidateQChgEvent(this.QChgEvent);
            }
        }

        /// <summary>
        /// Accepts only "Yes" or "No", the tBooleanText member names, in that exact case.
        /// </summary>
        public bool ValidateQChgEvent(string qchgEvent, bool throwError = true, string additionalInfo = null)
        {
            return
                XNamesSOE.CheckEnumType(typeof(XNamesSOE.tBooleanText), qchgEvent, "SoEQchgEvent", throwError, additionalInfo);
        }
        #endregion
    }
}

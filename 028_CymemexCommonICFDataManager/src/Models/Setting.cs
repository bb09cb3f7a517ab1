/*
 * Static helpers and data holders for relay settings. SettingInfo and SettingInfoDM carry one
 * setting's metadata and values; SettingInfoDM groups Intdoi entries keyed by IntIDDoi.
 * FillConvFuncInfo and FillConvFuncInfoFilesetFormat fill the conversion-function fields from an
 * already split text line, and ConversionEnumerada maps a value through a flat list of pairs.
 * Registry checks find an external tool and its database and compare the installed version with a
 * minimum; they report failures as short codes plus messages added to a caller's list, and the
 * launcher runs the tool only after that check. ObtenSclpathDeCsvpath turns a slash-and-dollar
 * path into an XPath string, and GetZplusLanguageID builds a hex language id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

using Microsoft.Win32;

using ApplicationOptionsManager;

using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Services.ExternalApplicationService;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static class Setting
    {
        /// <summary>
        /// Return codes of the install-and-version check: 0 when found and recent enough, -1 when
        /// the version is below the minimum, and -2 when a registry value is missing or the version
        /// text cannot be parsed.
        /// </summary>
        public const Int16 ZPlusInstalledAndVersion_OK = 0;
        public const Int16 ErrorZPlusVersion = -1;
        public const Int16 ErrorZPlusNotInstalled = -2;

        public enum SettingTypeEnum
        {
            Protection, Private, User
        }

        /// <summary>
        /// "Enum" counts as numeric here, and es_tipo_entero excludes only names containing
        /// "Float".
        /// </summary>
        private static List<string> tipos_numericos = new List<string>
        { "INT8", "INT16", "INT24", "INT32", "INT128", "INT8U", "INT16U", "INT24U", "INT32U", "FLOAT32", "FLOAT64", "Enum" };

        /// <summary>
        /// Examples: "INT16" and "Enum" give true, "FLOAT32" gives false, and an unlisted name such
        /// as "STRING" gives false because the list test fails first.
        /// </summary>
        public static bool es_tipo_entero(string data_type)
        {
            if (es_tipo_numerico(data_type))
            {
                if (data_type.IndexOf("Float", StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool es_tipo_numerico(string data_type)
        {
            // The comparison is ordinal and ignores case, so "int8u" matches "INT8U"; a null
            // data_type matches nothing and gives false.
            return tipos_numericos.Any(s => s.Equals(data_type, StringComparison.OrdinalIgnoreCase));
        }

        public class SettingInfo
        {
            public string mmsPath;
            public string acronym;
            public string fc;
            public string nFunConv;
            public string paramFunconv;
            public UInt16 nparamsFunConv;
            public UInt16 numTablas;
            public SettingTypeEnum type;
            public List<string> ValuesInZplusFormat;
            public List<string> ValuesInCIDFormat;
            public object refToSettingInCID;
            public string dataType;
            // DataType de fileset
            public string zpDataType;
        }

        public class SettingFormat
        {
            public SettingInfo setting;

            public SettingFormat(SettingInfo settingInfo)
            {
                setting = settingInfo;
            }
        }

        /// <summary>
        /// Solo para DM: todos los ajustes están mapeados en Intldois
        /// </summary>
        public class Intdoi
        {
            public string IntIDDoi;
            public string CDC;
            public string DAIName;
            // Entero del 0 al 20
            public string nFunConv;
            public string paramFunconv;
            public UInt16 nparamsFunConv;

            /// <summary>
            /// nFunConv comes from cdc alone: "SPG" gives "18", the same value as
            /// ConversionFuntion.BOOLEAN, "ASG" gives "19", the same as FLOATNDEC, and any other
            /// cdc, including the default empty one, gives "0".
            /// </summary>
            public Intdoi(string intIDDoi, string dAIName, string cdc = "", string nfunConv="0", string paramFunconv=null, ushort nparamsFunConv=0)
            {
                IntIDDoi = intIDDoi;
                CDC = cdc;
                DAIName = dAIName;
                nFunConv = "0";

                if (cdc == "SPG") nFunConv = "18";
                if (cdc == "ASG") nFunConv = "19";
            }

        }

        /// <summary>
        /// Solo para DM
        /// </summary>
        public class SettingInfoDM
        {
            public string settingIntId;
            public List<Intdoi> intdois; 
            public UInt16 numTablas;
            public List<string> ValuesInZplusFormat;
            public List<string> ValuesInCIDFormat;
            public object refToSettingInCID;
            public string dataType;
            public bool isPredefined; // solo para settings de relés sin zplus
            public bool hasResource; // Settings de relés sin Zplus SCL
            public string intIdMapped; // (IntlIdDois split por '-') 


            public SettingInfoDM()
            {
                intdois = new List<Intdoi>();
            }

            /// <summary>
            /// Entries are unique by IntIDDoi: an entry whose id is already present is dropped, and
            /// the first one is kept unchanged.
            /// </summary>
            public void AddDoi(Intdoi intdoi)
            {
                if (!ExistsIntDoi(intdoi.IntIDDoi))
                {
                    intdois.Add(intdoi);
                }
            }

            public void AddDoi(string intdoi, string daiName, string cdc="")
            {
                Intdoi newDoi = new Intdoi(intdoi, daiName, cdc);
                AddDoi(newDoi);
            }
            
            public Intdoi GetIntdoi(string intIddoi)
            {
                var list = this.intdois;
                if (list == null) return null;

                // SingleOrDefault returns null when nothing matches and throws
                // InvalidOperationException if two entries share the id. AddDoi keeps ids unique,
                // but intdois is a public field and can be filled directly.
                return list.SingleOrDefault(at => at.IntIDDoi == intIddoi);
            }

            public Intdoi GetProtSettingIntDoi()
            {
                var list = this.intdois;
                if (list == null) return null;

                // Returns the first entry, which FillConvFuncInfoFilesetFormat also writes to;
                // returns null on an empty list.
                return list.FirstOrDefault();
            }


            public bool ExistsIntDoi(string intIddoi)
            {
                return GetIntdoi(intIddoi)!=null ? true : false;
            }
        }

        /// <summary>
        /// MODELO BASE PARA FORMATOS QUE W7 y DM usan
        /// </summary>
        public class SettingFormatDM
        {
            public SettingInfoDM setting;

            public SettingFormatDM(SettingInfoDM settingInfo)
            {
                setting = settingInfo;
            }
        }

        /// <summary>
        /// The function number is read at initIndex, and every later field is joined into
        /// paramFunconv with commas. nparamsFunConv is incremented once per field, starting from
        /// whatever value it already holds. Example: {"A","1","2","3"} with initIndex 1 gives
        /// nFunConv "1", paramFunconv "2,3" and two increments. If initIndex is past the end, the
        /// three fields become ConversionFuntion.NULL, 0 and empty.
        /// </summary>
        public static void FillConvFuncInfo(string[] dataInLine, ref SettingInfo settingInfo, int initIndex)
        {
            if (dataInLine.Length > initIndex)
            {
                settingInfo.nFunConv = dataInLine[initIndex];
                if (dataInLine.Length > initIndex + 1)
                {
                    for (int j = initIndex + 1; j < dataInLine.Length; j++)
                    {
                        if (j == initIndex + 1)
                        {
                            settingInfo.paramFunconv = dataInLine[j];
                        }
                        else
                        {
                            settingInfo.paramFunconv = settingInfo.paramFunconv + "," + dataInLine[j];
                        }
                        settingInfo.nparamsFunConv++;
                    }
                }
            }
            else
            {
                settingInfo.nFunConv = ConversionFuntion.NULL;
                settingInfo.nparamsFunConv = 0;
                settingInfo.paramFunconv = string.Empty;
            }
        }

        /// <summary>
        /// This is the fileset layout, which has an extra count field after the function number:
        /// index+1 is parsed as the parameter count and the parameters start at index+2. For
        /// example, {"…","1","2","10","3"} gives a count of 2. intdois must hold at least one entry,
        /// otherwise indexing [0] throws.
        /// </summary>
        public static void FillConvFuncInfoFilesetFormat(string[] dataInLine, ref SettingInfoDM settingInfo, int initIndex)
        {
            if (dataInLine.Length > initIndex)
            {
                settingInfo.intdois[0].nFunConv = dataInLine[initIndex];
                if (dataInLine.Length > initIndex + 1)
                {
                    // Convert.ToUInt16 throws FormatException for a non-numeric count and
                    // OverflowException outside 0 to 65535. The count is stored as written and is
                    // not checked against the parameters that follow.
                    settingInfo.intdois[0].nparamsFunConv = Convert.ToUInt16(dataInLine[initIndex + 1]);
                    for (int j = initIndex + 2; j < dataInLine.Length; j++)
                    {
                        if (j == initIndex + 2)
                        {
                            settingInfo.intdois[0].paramFunconv = dataInLine[j];
                        }
                        else
                        {
                            settingInfo.intdois[0].paramFunconv = settingInfo.intdois[0].paramFunconv + "," + dataInLine[j];
                        }
                    }
                }
            }
            else
            {
                settingInfo.intdois[0].nFunConv = ConversionFuntion.NULL;
                settingInfo.intdois[0].nparamsFunConv = 0;
                settingInfo.intdois[0].paramFunconv = string.Empty;
            }
        }

        public struct ConversionFuntion
        {
            public const string NULL = "0";
            public const string MULTIPLIER = "1";
            public const string ENUMCONVERSION = "16";
            public const string TIMEFORMAT = "17";
            public const string BOOLEAN = "18";
            public const string FLOATNDEC = "19";
            public const string MULTIPLIERNDEC = "20";
        }

        /// <summary>
        /// Even positions of listsOfValues hold converted values and odd positions hold the
        /// originals. Example: {"A","1","B","2"} gives originals {"1","2"} and converted {"A","B"}.
        /// In the direct direction "2" returns "B", in reverse "A" returns "1", and a value not
        /// found returns "-1". IndexOf takes the first match.
        /// </summary>
        public static string ConversionEnumerada(string sourceValue, string[] listsOfValues, bool direct = true)
        {
            int idx = -1;
            List<string> ConversionEnumList_OriginalValues;
            List<string> ConversionEnumList_ConvertedValues;

            ConversionEnumList_OriginalValues = listsOfValues.Where((t, i) => i % 2 > 0).ToList();
            ConversionEnumList_ConvertedValues = listsOfValues.Where((t, i) => i % 2 == 0).ToList();

            if (direct)
            {
                idx = ConversionEnumList_OriginalValues.IndexOf(sourceValue);
                if (idx > -1)
                {
                    return ConversionEnumList_ConvertedValues[idx];
                }

            }
            else
            {
                idx = ConversionEnumList_ConvertedValues.IndexOf(sourceValue);
                if (idx > -1)
                {
                    return ConversionEnumList_OriginalValues[idx];
                }
            }

            return "-1";
        }

        /// <summary>
        /// Both checks write the same out variable, and &amp;&amp; runs the database check only
        /// after the version check returns OK, so a non-null result is the database path. The
        /// messages gathered in l_errors stay local, and callers see only null.
        /// </summary>
        public static string GetPathZIvercomplusDataBase()
        {
            string zivercomPlusPath = String.Empty;
            var l_errors = new List<string>();

            if (CheckExistanceOfZIvercomplusAndVersion(out zivercomPlusPath, ref l_errors, true) == ZPlusInstalledAndVersion_OK &&
                CheckExistanceOfZIvercomplusDataBase(out zivercomPlusPath, ref l_errors, true))
            {
                return zivercomPlusPath;
            }

            return null;
        }

        // Versiones de zplus de partida con las que integran fileset y explorador de intellitool
        private static Version minZplusVersion = new Version("2.03");
        private static Version minFilesetZplusVersion = new Version("2.14");        
                
        /// <summary>
        /// Reads the Path and Version values under HKEY_LOCAL_MACHINE. Example: a stored "2.10"
        /// parses as major 2, minor 10, so it is below "2.14" and gives ErrorZPlusVersion when
        /// needMinFilesetZplusVersion is true, but it passes "2.03" when that flag is false. path
        /// is assigned before any early return.
        /// </summary>
        public static short CheckExistanceOfZIvercomplusAndVersion(out string path, ref List<string> l_errores, bool needMinFilesetZplusVersion = true)
        {
            string keyZivercomPlusPath = "SOFTWARE\\CYMEMEX P&C\\ZIVERCOMIRV";
            string zivercomPlusVersion = string.Empty;

            // Comprova primer si s'ha de redirigir la clau de registre, i després si existeix
            if (Environment.OSVersion.Version.Major > 5 && Environment.Is64BitOperatingSystem)
            {
                keyZivercomPlusPath = "SOFTWARE\\Wow6432Node\\CYMEMEX P&C\\ZIVERCOMIRV";
            }

            path = ResourceLibrary.WindowsRegisterAccess.WinRegisterAccess.Read("Path", Registry.LocalMachine, keyZivercomPlusPath);
            zivercomPlusVersion = ResourceLibrary.WindowsRegisterAccess.WinRegisterAccess.Read("Version", Registry.LocalMachine, keyZivercomPlusPath);

            if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(zivercomPlusVersion))
            {
                l_errores.Add(UITextLookupConverter.Traduccion("ZIVercomplusNotInstalled"));
                return ErrorZPlusNotInstalled;
            }

            try
            {
                // Version.Parse throws on text such as "2" or "abc"; the catch below turns that
                // into ErrorZPlusNotInstalled and adds the exception message.
                Version versionZpl = Version.Parse(zivercomPlusVersion);
                Version zplTargetVersion = minZplusVersion;

                if (needMinFilesetZplusVersion)
                    zplTargetVersion = minFilesetZplusVersion;

                // Only the lower-than case is handled. Equal or higher versions leave the switch
                // and reach the OK return.
                switch (versionZpl.CompareTo(zplTargetVersion))
                {
                    case -1: //MENOR QUE...
                        l_errores.Add(UITextLookupConverter.Traduccion("ZIVercomplusVersionNotSupportsIntelliTool") + "\r\n(" +
                            versionZpl.ToString() + " < " + zplTargetVersion.ToString() + ")" + Constants.NewLineLineFeedString +
                            UITextLookupConverter.Traduccion("UpdateZIVercomplusToMajorVersion"));

                        return ErrorZPlusVersion;
                }
            }
            catch (Exception exc)
            {
                l_errores.Add(UITextLookupConverter.Traduccion("FailedToLaunchZIVercomplus") + " (" + zivercomPlusVersion + ")"
                        + " " + exc.Message);
                return ErrorZPlusNotInstalled;
            }

            return ZPlusInstalledAndVersion_OK;
        }

        public static bool CheckExistanceOfZIvercomplusDataBase(out string path, ref List<string> l_errores, bool needMinFilesetZplusVersion = true)
        {
            string keyZivercomPlusDataBasePath = "SOFTWARE\\CYMEMEX P&C\\Base de datos Zivercom";

            if (Environment.OSVersion.Version.Major > 5 && Environment.Is64BitOperatingSystem)
            {
                keyZivercomPlusDataBasePath = "SOFTWARE\\Wow6432Node\\CYMEMEX P&C\\Base de datos Zivercom";
            }

            path = ResourceLibrary.WindowsRegisterAccess.WinRegisterAccess.Read("Path", Registry.LocalMachine, keyZivercomPlusDataBasePath);

            if (String.IsNullOrEmpty(path))
            {
                l_errores.Add(UITextLookupConverter.Traduccion("ZIVercomplusDatabaseNotInstalled"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// para ms
        /// </summary>
        /// <param name="csvpath"></param>
        /// <returns></returns>
        public static string ObtenSclpathDeCsvpath(string csvpath, out ModelsCID.xpath_items items)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            items = default(ModelsCID.xpath_items);

            items.LDEVICE = "LDevice";
            csvpath = csvpath.Trim();
            string[] pathitem = csvpath.Split(new string[] { "/", "$" }, StringSplitOptions.None);

            int idx;
            //configuración
            if (csvpath.Count(x => x == '/') > 1)
            {
                sb.Append("IED[@name='" + pathitem[0] + "']/AccessPoint/Server/LDevice[@inst='" + pathitem[1] + "']");
                idx = 2;
            }
            else
            {
                //configuracion por defecto
                sb.Append("IED/AccessPoint/Server/LDevice");
                idx = 1;
            }
            int larg = pathitem.Length;
            //para ms
            var cadena = pathitem[idx];
            string doiInit = null;
            string instance = null;
            // The instance is split off only when the name is longer than four characters, so
            // "LLN0" keeps its digit as part of the class, while "XCBR12" becomes class XCBR with
            // instance 12.
            if (cadena.Length > 4)
            {
                instance = System.Text.RegularExpressions.Regex.Match(cadena, @"\d+$").Value;
                items.Instance = instance;
                cadena = cadena.TrimEnd("0123456789".ToCharArray());
            }
            //si no tiene instancia el lnclass ocupa los ultimos 4
            string lnclass = cadena.Substring(cadena.Length - 4);
            items.lnClass = lnclass;
            cadena = cadena.Remove(cadena.Length - 4);
            if (cadena.Length > 0) doiInit = cadena;

            items.prefix = doiInit;

            if (lnclass == "LLN0")
            {
                sb.Append(@"/LN0[");
            }
            else
            {
                sb.Append(@"/LN[");
            }
            if (doiInit != null)
            {
                sb.AppendFormat("@prefix='{0}' and ", doiInit);

            }

            if (instance != null)
            {
                sb.AppendFormat("@inst='{0}' and ", instance);
            }

            sb.AppendFormat("@lnClass='{0}']", lnclass);
            //añadimos el doi

            idx++;
            idx++;
            sb.AppendFormat("/DOI[@name='{0}']", pathitem[idx]);
            items.DOI = pathitem[idx];
            idx++;
            items.SDIs = new System.Collections.Generic.List<string>();

            // Every part between the DOI and the last one becomes an SDI level, and the last part
            // becomes the DAI. For example, "$PhV$phsA$cVal$mag$f" after the node yields DOI PhV,
            // SDIs phsA, cVal and mag, and DAI f.
            for (; idx < larg - 1; idx++)
            {
                sb.AppendFormat("/SDI[@name='{0}']", pathitem[idx]);
                items.SDIs.Add(pathitem[idx]);
            }

            sb.AppendFormat("/DAI[@name='{0}']", pathitem[idx]);
            items.DAI = pathitem[idx];
            idx++;

            return sb.ToString();
        }

        /// <summary>
        /// Uses the higher minimum version. The executable is launched from the registered folder
        /// only when the check passes and the file exists; otherwise false is returned, and the
        /// messages from the check or a not-installed message are added to l_errores.
        /// </summary>
        public static bool CallIxnebexComPlusWithParams(string zivercomPlusParams, ref List<string> l_errores)
        {
            string zivercomPlusPath = string.Empty;

            // comprova existencia i versió de zplus apartir de la 2.14 (ja que el booleà es true)
            if (CheckExistanceOfZIvercomplusAndVersion(out zivercomPlusPath, ref l_errores, true) == ZPlusInstalledAndVersion_OK)
            {
                if (File.Exists(zivercomPlusPath + "\\IxnebexComPlus.exe"))
                {
                    ExternalApplicationService.LaunchExternalExe(zivercomPlusPath + "\\IxnebexComPlus.exe", zivercomPlusParams);
                    return true;
                }
                else
                {
                    l_errores.Add(UITextLookupConverter.Traduccion("ZIVercomplusNotInstalled"));
                }
            }

            return false;
        }

        /// <summary>
        /// The language option defaults to "en". When the language table gives a code different
        /// from the app code, that code is parsed as an integer, with 9 as the fallback; otherwise
        /// the culture's LCID is used. The result is "0x" plus four uppercase hex digits: 1034
        /// becomes "0x040A" and the fallback becomes "0x0009".
        /// </summary>
        public static string GetZplusLanguageID()
        {
            int newLang = 9;
            string lang_code = ApplicationOptionsManager.AppOptionsManager.GetOption("AppLanguageCode");
            if (string.IsNullOrEmpty(lang_code))
                lang_code = "en";

            LanguageInfo appLanguageSettings = UILanguageDefn.GetLanguageInfo(lang_code);
            if (appLanguageSettings.zplusLanguageCode != appLanguageSettings.languageCode)
            {
                if (!Int32.TryParse(appLanguageSettings.zplusLanguageCode, out newLang))
                    newLang = 9;
            }
            else
            {
                //En este caso el codigo de la aplicacion y el de zplus es el mismo, es decir se trata de un idioma "viejo"
                newLang = System.Globalization.CultureInfo.GetCultureInfo(lang_code).LCID;
            }

            return "0x" + newLang.ToString("X4");
        }
    }
}

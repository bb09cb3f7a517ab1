using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;

namespace Cymemex.Common.ResourceLibrary.Translation
{
    /// <summary>
    /// An instance holds the texts of one language, read from a language file:
    /// LanguageSettings/StringResources/Acronym[@id]/Desc. The static part keeps the list of
    /// languages found in the language folder (code, name, icon and LanguageInfo).
    /// </summary>
    public class UILanguageDefn
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        private static readonly Dictionary<string, string> supportedLanguages = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> languageIcons = new Dictionary<string, string>();
        private static readonly Dictionary<string, LanguageInfo> languageInfos = new Dictionary<string, LanguageInfo>();
        private static readonly ObservableCollection<LanguageInfo> languages = new ObservableCollection<LanguageInfo>();

        /// <summary>
        /// Reads every entry of the first StringResources node. An id that comes again (the relay
        /// texts appended after the base texts) takes the later text.
        /// </summary>
        public void LoadLanguageData(XmlElement languageData)
        {
            texts.Clear();
            XmlNode resources = languageData == null ? null : languageData.SelectSingleNode(Constants.TextEntryXPath);
            if (resources == null)
            {
                return;
            }
            foreach (XmlNode entry in resources.SelectNodes(Constants.TextEntryKeyAttr))
            {
                XmlAttribute id = entry.Attributes[Constants.TextEntryIDAttribute];
                if (id == null)
                {
                    continue;
                }
                XmlNode desc = entry.SelectSingleNode(Constants.TextEntryDescElement);
                texts[id.Value] = desc == null ? string.Empty : desc.InnerText;
            }
        }

        internal bool TryGetText(string key, out string text)
        {
            return texts.TryGetValue(key, out text);
        }

        internal string GetKey(string text)
        {
            foreach (KeyValuePair<string, string> entry in texts)
            {
                if (entry.Value == text)
                {
                    return entry.Key;
                }
            }
            return null;
        }

        #region Languages found

        /// <summary>
        /// Code to language name; a code registered without a name maps to itself.
        /// </summary>
        public static IDictionary<string, string> AllSupportedLanguages
        {
            get { return supportedLanguages; }
        }

        public static ObservableCollection<LanguageInfo> Languages
        {
            get { return languages; }
        }

        public static void ClearLanguages()
        {
            supportedLanguages.Clear();
            languageIcons.Clear();
            languageInfos.Clear();
            languages.Clear();
        }

        public static void RegisterSupportedLanguage(string languageCode)
        {
            if (!string.IsNullOrEmpty(languageCode) && !supportedLanguages.ContainsKey(languageCode))
            {
                supportedLanguages.Add(languageCode, languageCode);
            }
        }

        public static void AddLanguageName(string languageName, string languageCode)
        {
            supportedLanguages[languageCode] = languageName;
        }

        public static void AddLanguageIcon(string languageIcon, string languageCode)
        {
            languageIcons[languageCode] = languageIcon;
        }

        public static void AddLanguage(string languageCode, LanguageInfo info)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return;
            }
            LanguageInfo old;
            if (languageInfos.TryGetValue(languageCode, out old))
            {
                languages.Remove(old);
            }
            languageInfos[languageCode] = info;
            languages.Add(info);
        }

        /// <summary>
        /// An unknown code gives an empty LanguageInfo.
        /// </summary>
        public static LanguageInfo GetLanguageInfo(string languageCode)
        {
            LanguageInfo info;
            if (languageCode != null && languageInfos.TryGetValue(languageCode, out info))
            {
                return info;
            }
            return new LanguageInfo();
        }

        /// <summary>
        /// Takes a language code or a language name and gives the registered code, or null when
        /// no language found has it.
        /// </summary>
        public static string GetLanguageCode(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }
            if (supportedLanguages.ContainsKey(language))
            {
                return language;
            }
            foreach (KeyValuePair<string, string> entry in supportedLanguages)
            {
                if (string.Equals(entry.Value, language, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// The base language of a variant: the BaseLanguageCode of its file, else the part before
        /// '-' or '_' ("es" for "es-ES").
        /// </summary>
        public static string GetBaseLanguageCode(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return languageCode;
            }
            LanguageInfo info;
            if (languageInfos.TryGetValue(languageCode, out info) && !string.IsNullOrEmpty(info.baseLanguageCode))
            {
                return info.baseLanguageCode;
            }
            int sep = languageCode.IndexOfAny(new char[] { '-', '_' });
            return sep > 0 ? languageCode.Substring(0, sep) : languageCode;
        }

        #endregion

        #region Translations table

        /// <summary>
        /// A text that the application translates, with the place where it was first found.
        /// </summary>
        public class EntradaDic
        {
            public string Texto;
            public string Modulo;
            public string Clase;
            public string Metodo;

            public EntradaDic(string texto, string modulo, string clase, string metodo)
            {
                Texto = texto;
                Modulo = modulo;
                Clase = clase;
                Metodo = metodo;
            }
        }

        /// <summary>
        /// Joins the texts used by the application with every key of the language files
        /// (Resources.*.xml under databaseFolder\LanguageData) and writes the table to
        /// resultsFilePath, tab separated: key, module, class, method, then the text in each
        /// language (empty where a language lacks it). Returns the joined set of keys.
        /// </summary>
        public static SortedDictionary<string, EntradaDic> LoadSuperSetTexts_and_Trace_it(string databaseFolder, SortedDictionary<string, EntradaDic> usedTexts, string resultsFilePath)
        {
            SortedDictionary<string, EntradaDic> superset = new SortedDictionary<string, EntradaDic>(usedTexts);
            SortedDictionary<string, UILanguageDefn> fileTexts = new SortedDictionary<string, UILanguageDefn>();

            string languageFolder = Path.Combine(databaseFolder, "LanguageData");
            if (Directory.Exists(languageFolder))
            {
                foreach (string file in Directory.GetFiles(languageFolder, string.Format(Constants.LanguageDefnNameTemplate, "*")))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    XmlNode code = doc.SelectSingleNode(Constants.TextCodeElementXPath);
                    string languageCode = code != null && code.InnerText.Length > 0 ? code.InnerText : Path.GetFileNameWithoutExtension(file);
                    UILanguageDefn defn = new UILanguageDefn();
                    defn.LoadLanguageData(doc.DocumentElement);
                    fileTexts[languageCode] = defn;
                    foreach (string key in defn.texts.Keys)
                    {
                        if (!superset.ContainsKey(key))
                        {
                            superset.Add(key, new EntradaDic(key, string.Empty, string.Empty, string.Empty));
                        }
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("Text\tModule\tClass\tMethod");
            foreach (string languageCode in fileTexts.Keys)
            {
                sb.Append("\t" + languageCode);
            }
            sb.Append("\r\n");
            foreach (EntradaDic entry in superset.Values)
            {
                sb.Append(entry.Texto + "\t" + entry.Modulo + "\t" + entry.Clase + "\t" + entry.Metodo);
                foreach (UILanguageDefn defn in fileTexts.Values)
                {
                    string text;
                    defn.TryGetText(entry.Texto, out text);
                    sb.Append("\t" + (text ?? string.Empty).Replace("\r\n", " ").Replace("\n", " "));
                }
                sb.Append("\r\n");
            }
            File.WriteAllText(resultsFilePath, sb.ToString(), Encoding.UTF8);
            return superset;
        }

        #endregion
    }
}

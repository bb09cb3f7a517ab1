/*
 * Keeps the shell's UI language. It scans the language directory for resource XML files, records
 * each file's codes, name and icon in UILanguageDefn's shared static lists, and loads the active
 * language's strings into a new UILanguageDefn. That object is handed to CommonViewModel and
 * announced with LanguageChangedEvent. Setting CurrentLanguageCode normalizes the code and reloads
 * the data, and only on success saves it as the AppLanguageCode option and raises change
 * notifications. Option changes feed back into that setter, and a DDBBChanged event rebuilds the
 * language list and profile paths before reloading the strings.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.XMLLibrary;

namespace ConfigTool.Models
{
    /// <summary>
    /// Model for business logic for all GUI events in the shell.
    /// </summary>
    public class ShellModel : INotifyPropertyChanged
    {
        #region Fields

        private UILanguageDefn _languageMapping = null;
        private string _currentLanguageCode = null;
        private IEventAggregator eventAggregator = null;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The code is still null here, so the load inside ReloadDDBB returns false at its first
        /// check, before eventAggregator (not yet assigned) would be used. No language data is
        /// active until CurrentLanguageCode is set.
        /// </summary>
        public ShellModel(int maxWidth, int maxHeight)
        {
            ReloadDDBB(null);
            this.eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // Each options change re-reads AppLanguageCode and runs it through the setter, which
            // does nothing when the code is unchanged.
            this.eventAggregator.GetEvent<AppOptionsChanged>().Subscribe(a => this.CurrentLanguageCode = ApplicationOptionsManager.AppOptionsManager.GetOptionValue("AppLanguageCode"));
            this.eventAggregator.GetEvent<DDBBChanged>().Subscribe(ReloadDDBB);
        }

        #endregion Constructors

        #region Public Methods

        public UILanguageDefn CurrentLanguage
        {
            get { return _languageMapping; }
        }

        public string CurrentLanguageCode
        {
            get { return _currentLanguageCode; }
            // Picks the code in one of three ways. An empty value takes the installed UI culture's
            // two-letter code if Constants.SupportedLanguageCodes lists it, otherwise "en". A
            // value that UILanguageDefn.GetLanguageCode maps to a non-empty string is kept as
            // given. Anything else becomes "en". For example, null on a system whose UI culture is
            // "fr" gives "fr" only if "fr" is supported.
            set
            {
                if (_currentLanguageCode != value)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        string systemLanguage = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

                        if (Constants.SupportedLanguageCodes.Contains(systemLanguage))
                        {
                            _currentLanguageCode = systemLanguage;
                        }
                        else
                        {
                            _currentLanguageCode = "en";
                        }
                    }
                    else if (!string.IsNullOrEmpty(UILanguageDefn.GetLanguageCode(value)))
                    {
                        _currentLanguageCode = value;
                    }
                    else
                    {
                        _currentLanguageCode = "en";
                    }

                    // When loading fails the field already holds the new code, but the option is
                    // not saved and no notification is raised.
                    bool languageIsLoaded = UpdateLanguageData();
                    if (!languageIsLoaded)
                    {
                        return;
                    }

                    ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AppLanguageCode", _currentLanguageCode);

                    // The help file path is derived from the code, so its binding is refreshed
                    // too.
                    OnPropertyChanged("CurrentLanguageCode");
                    OnPropertyChanged("CurrentLanguageHelpFile");
                }
            }
        }

        public string CurrentLanguageHelpFile
        {
            // Looks the code up in Constants.HelpFiles, then its base code, and returns that path
            // only if the file exists on disk. In every other case it returns the "en" entry.
            get
            {
                string helpFileName = string.Empty;

                if (!Constants.HelpFiles.TryGetValue(this.CurrentLanguageCode, out helpFileName))
                {
                    // Get the alternative language (probably es for es-ES or gb for gb-EN)
                    Constants.HelpFiles.TryGetValue(UILanguageDefn.GetBaseLanguageCode(this.CurrentLanguageCode), out helpFileName);
                }

                if (!string.IsNullOrEmpty(helpFileName) && File.Exists(helpFileName))
                {
                    return helpFileName;
                }
                return Constants.HelpFiles["en"];
            }
        }

        /// <summary>
        /// Both lists are static in UILanguageDefn, so they reflect whatever the last
        /// LoadLanguageList registered.
        /// </summary>
        public IDictionary<string, string> AllLanguages()
        {
            return UILanguageDefn.AllSupportedLanguages;
        }

        public ObservableCollection<LanguageInfo> Languages()
        {
            return UILanguageDefn.Languages;
        }

        #endregion Public Methods

        #region Non-public Utilities

        /// <summary>
        /// Rebuilds UILanguageDefn's registry from the Resources.*.xml files directly in the
        /// language directory, clearing it first so a reload does not add duplicates.
        /// </summary>
        private void LoadLanguageList()
        {
            FileInfo[] fileList = null;
            DirectoryInfo languageDirectory = new DirectoryInfo(Constants.LanguageDirectoryPath);
            if (languageDirectory != null)
            {
                if (languageDirectory.Exists)
                {
                    try
                    {
                        fileList = languageDirectory.GetFiles(string.Format("Resources.{0}.xml", "*"), SearchOption.TopDirectoryOnly);
                    }
                    catch (DirectoryNotFoundException dir)
                    {
                        TracerScreen.ConsoleWriteLine(dir.Message);
                    }

                    // Clearing happens even when the file search failed, which leaves the registry
                    // empty.
                    UILanguageDefn.ClearLanguages();

                    if (fileList != null)
                    {
                        foreach (var file in fileList)
                        {
                            XmlDocument doc = new XmlDocument();

                            // Start by loading language file.
                            try
                            {
                                doc.Load(file.FullName);
                            }
                            catch (Exception ex)
                            {
                                // A file that fails to parse is reported but not skipped. The
                                // empty document makes every getter below return an empty string,
                                // and that entry is still registered and added.
                                MessageBox.Show(Application.Current.MainWindow, string.Format("Invalid language file ") + file.Name + " " + ex.Message);
                            }

                            LanguageInfo lInfo = new LanguageInfo();
                            lInfo.languageCode = this.GetLanguageCode(doc);
                            lInfo.languageIcon = this.GetLanguageIcon(doc);
                            lInfo.zplusLanguageCode = this.GetZplusLanguageCode(doc);
                            lInfo.baseLanguageCode = this.GetBaseLanguageCode(doc);
                            lInfo.languageName = this.GetLanguageName(doc);

                            // Register the language code
                            UILanguageDefn.RegisterSupportedLanguage(lInfo.languageCode);

                            // Names and icons are mapped only when both the value and the code are
                            // present, while AddLanguage below takes the entry regardless.
                            if ((lInfo.languageName != string.Empty) && (lInfo.languageCode != string.Empty))
                            {
                                UILanguageDefn.AddLanguageName(lInfo.languageName, lInfo.languageCode);
                            }

                            if ((lInfo.languageIcon != string.Empty) && (lInfo.languageCode != string.Empty))
                            {
                                UILanguageDefn.AddLanguageIcon(lInfo.languageIcon, lInfo.languageCode);
                            }

                            UILanguageDefn.AddLanguage(lInfo.languageCode, lInfo);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, string.Format("Unable to retrieve LanguageData directory."));
                }
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, string.Format("Unable to retrieve base directory.") + " File cannot be found. ");
            }
        }

        /// <summary>
        /// Name and icon use InnerXml, so any markup inside the element is kept, while the code
        /// uses InnerText.
        /// </summary>
        private string GetLanguageName(XmlDocument langFile)
        {
            XmlNode nodo = langFile.SelectSingleNode("LanguageSettings/Properties/LanguageName");
            if (nodo != null)
            {
                return nodo.InnerXml.ToString();
            }
            return string.Empty;
        }

        private string GetLanguageCode(XmlDocument doc)
        {
            XmlNode nodo = doc.SelectSingleNode("LanguageSettings/Properties/LanguageCode");
            if (nodo != null)
            {
                return nodo.InnerText.ToString();
            }
            return string.Empty;
        }

        private string GetLanguageIcon(XmlDocument langFile)
        {
            XmlNode nodo = langFile.SelectSingleNode("LanguageSettings/Properties/LanguageIcon");
            if (nodo != null)
            {
                return nodo.InnerXml.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The Z-plus and base codes fall back to LanguageCode when their element is absent, so
        /// they are empty only if LanguageCode is.
        /// </summary>
        private string GetZplusLanguageCode(XmlDocument langFile)
        {
            XmlNode nodo = langFile.SelectSingleNode("LanguageSettings/Properties/LanguageCodeZplus");
            if (nodo != null)
            {
                return nodo.InnerXml.ToString();
            }

            // Use default code
            return this.GetLanguageCode(langFile);
        }

        private string GetBaseLanguageCode(XmlDocument langFile)
        {
            XmlNode nodo = langFile.SelectSingleNode("LanguageSettings/Properties/BaseLanguageCode");
            if (nodo != null)
            {
                return nodo.InnerXml.ToString();
            }

            // Use default code
            return this.GetLanguageCode(langFile);
        }

        private bool IsLanguageFile(FileInfo file)
        {
            var doc = XML_basics.LoadDocument(file.Name);
            if (doc.Element("LanguageName") != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when no code is set, when no resource file can be found, or when loading
        /// throws. On success it replaces CurrentLanguage, pushes it to CommonViewModel.Current and
        /// publishes LanguageChangedEvent with the code.
        /// </summary>
        public bool UpdateLanguageData()
        {
            string lCode = this.CurrentLanguageCode;

            if (string.IsNullOrEmpty(lCode))
            {
                return false;
            }
            // Load language data from Resources file
            string baseLanguageCode = UILanguageDefn.GetBaseLanguageCode(lCode);

            // The path is built from the upper-cased base code, e.g. base "es" gives the directory
            // path followed directly by "Resources.ES.xml". LanguageDirectoryPath must therefore
            // end with a separator.
            string fileLanguage = Constants.LanguageDirectoryPath + string.Format("Resources.{0}.xml", baseLanguageCode.ToUpper());
            try
            {
                if (!File.Exists(fileLanguage))
                {
                    // With no file for the base code, the first Resource*.xml the directory
                    // enumeration yields is used, so the fallback language does not depend on the
                    // code.
                    var selectedFile = Directory.EnumerateFiles(Constants.LanguageDirectoryPath, "Resource*.xml", SearchOption.TopDirectoryOnly).FirstOrDefault();
                    if (selectedFile != null)
                    {
                        fileLanguage = selectedFile;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("No language file available");
                        return false;
                    }
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(fileLanguage);

                XmlDocument doc2 = new XmlDocument();
                // Relay texts are keyed by the full code, not the base code. Their StringResources
                // children are deep-imported into the resource document, since a node from one
                // XmlDocument cannot be appended to another directly.
                string relayTextsFile = Constants.LanguageDirectoryPath + string.Format("RelayTexts.{0}.xml", lCode.ToUpper());
                if (File.Exists(relayTextsFile))
                {
                    try
                    {
                        doc2.Load(Constants.LanguageDirectoryPath + string.Format("RelayTexts.{0}.xml", lCode.ToUpper()));
                        foreach (XmlNode node in doc2.SelectSingleNode("//StringResources").ChildNodes)
                        {
                            XmlNode nodo = doc.ImportNode(node, true);
                            doc.SelectSingleNode("//StringResources").AppendChild(nodo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only shown, and loading goes on with whatever children
                        // were merged before it.
                        if (ex.Message != null)
                        {
                            System.Windows.MessageBox.Show(ex.Message.ToString());
                        }
                    }
                }

                _languageMapping = new UILanguageDefn();
                _languageMapping.LoadLanguageData(doc.DocumentElement);
                CommonViewModel.Current.LanguageDefn = _languageMapping;

                this.eventAggregator.GetEvent<LanguageChangedEvent>().Publish(this.CurrentLanguageCode);
            }
            catch
            {
                // Any other failure, including a missing or malformed resource file, becomes a
                // central warning rather than an exception.
                CentralConsoleAndErrorManager.ThrowWarning("Unable to open " + lCode + " language file.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The argument is ignored, which lets this serve both as the DDBBChanged handler and as
        /// the constructor's first load.
        /// </summary>
        public void ReloadDDBB(object obj)
        {
            this.LoadLanguageList();
            ProfilesFunctions.FillProfilesPathsDicco();
            this.UpdateLanguageData();
        }
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}

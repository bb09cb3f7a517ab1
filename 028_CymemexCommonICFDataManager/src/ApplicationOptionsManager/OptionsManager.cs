/*
 * Reconciles, caches and serves application options stored as XML trees of Attrib elements, each
 * with a name and a Value. CoordinateOptions loads the local and installable option files and
 * copies local values onto matching installable attributes. When the installable versFormat is
 * higher, it writes that merged tree over the local file and adopts it. CargaOpciones fills a
 * name-to-value dictionary from an option file. GetOptionValue and SetOptionValue read and write
 * whichever dictionary CurListaOpciones points at, and switch once to the installable set when a
 * key is missing. UpdateOptionsInMemory copies selected values into Options.DinOpts, and
 * CambioOpciones swaps in a dictionary published on MasterAppOptionsChanged. CurListaOpciones must
 * be assigned, as CoordinateOptions does, before any get or set, because those methods dereference
 * it directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.OptionsDataModel;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.XMLLibrary;


using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using System.Reflection;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;

namespace ApplicationOptionsManager
{
    /// <summary>
    /// One shared instance is built by the static constructor and exposed through
    /// AppOptionsManagerInstance. The two option dictionaries are dependency properties, so
    /// bindings are notified when a dictionary is replaced. Bindings are not notified when entries
    /// inside a dictionary change.
    /// </summary>
    public class AppOptionsManager : DependencyObject
    {
        #region Singlenton

        /// <summary>
        /// Assigned once in the static constructor and never replaced afterwards.
        /// </summary>
        private static AppOptionsManager instance = null;

        #endregion Singlenton

        #region DependencyProperties
        /// <summary>
        /// Option name to string value for the local option set. Starts empty in the static
        /// constructor and is filled by whoever passes it to CargaOpciones.
        /// </summary>
        public Dictionary<string, string> ListaOpcionesLocal
        {
            get { return (Dictionary<string, string>)GetValue(ListaOpcionesLocalProperty); }
            set { SetValue(ListaOpcionesLocalProperty, value); }
        }
        public static readonly DependencyProperty ListaOpcionesLocalProperty =
            DependencyProperty.Register("ListaOpcionesLocal", typeof(Dictionary<string, string>), typeof(AppOptionsManager));
        #endregion DependencyProperties

        #region DependencyProperties
        /// <summary>
        /// Installable counterpart of ListaOpcionesLocal. GetOptionValue and SetOptionValue switch
        /// CurListaOpciones to it when a key is missing from the current list.
        /// </summary>
        public Dictionary<string, string> ListaOpcionesInstallable
        {
            get { return (Dictionary<string, string>)GetValue(ListaOpcionesInstallableProperty); }
            set { SetValue(ListaOpcionesInstallableProperty, value); }
        }
        public static readonly DependencyProperty ListaOpcionesInstallableProperty =
            DependencyProperty.Register("ListaOpcionesInstallable", typeof(Dictionary<string, string>), typeof(AppOptionsManager));
        #endregion DependencyProperties

        /// <summary>
        /// Null until PathForImages is read or set. A null or empty value makes the getter
        /// substitute the default directory.
        /// </summary>
        private static string _pathForImages = null;

        /// <summary>
        /// True once the local file has been rewritten from the installable options, either by
        /// CoordinateOptions or by the missing-key fallback. While it is false, a missing key
        /// triggers that fallback; once it is true, a missing key only reports an error.
        /// </summary>
        public static bool LocalFormatUpdated = false;
        /// <summary>
        /// Static field initializers run before the static constructor body, so this aggregator is
        /// already resolved when the constructor subscribes to MasterAppOptionsChanged.
        /// </summary>
        static IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
        /// <summary>
        /// Deserialized option trees. CurOpciones refers to whichever of the two trees is currently
        /// in use.
        /// </summary>
        public static AppOptions OpcionesLocal = null;
        public static AppOptions OpcionesInstallable = null;
        public static AppOptions CurOpciones = null;
        /// <summary>
        /// Holds a reference to one of the dictionaries, not a copy of it. Writes through
        /// SetOptionValue therefore land in ListaOpcionesLocal, ListaOpcionesInstallable or a
        /// dictionary received by CambioOpciones, whichever is current.
        /// </summary>
        public Dictionary<string, string> CurListaOpciones;

        #region AppOptionsManagerInstance y CargaOpciones

        /// <summary>
        /// Runs once, before the first use of any static member. It creates the instance and empty
        /// dictionaries, resets Options.DinOpts and subscribes CambioOpciones to master option
        /// changes.
        /// </summary>
        static AppOptionsManager()
        {
            TracerScreen.WriteLine("+AppOptionsManager()");
            instance = new AppOptionsManager();
            instance.ListaOpcionesLocal = new Dictionary<string, string>();
            instance.ListaOpcionesInstallable = new Dictionary<string, string>();
            Options.DinOpts = new DynamicOptions();

            eventAggregator.GetEvent<MasterAppOptionsChanged>().Subscribe(CambioOpciones);

            TracerScreen.WriteLine("-AppOptionsManager()");
        }

        public static AppOptionsManager AppOptionsManagerInstance
        {
            get
            {
                return instance;
            }
        }
        #endregion AppOptionsManagerInstance y CargaOpciones

        /// <summary>
        /// Example: local has versFormat=2 and A=1; installable has versFormat=3, A=0 and B=5. The
        /// installable A becomes 1 and B stays 5. Because 3 &gt; 2, that merged tree is written to
        /// pathLocalOptions and becomes OpcionesLocal. A missing versFormat counts as 0. A
        /// non-numeric versFormat makes int.Parse throw. A name repeated in the local file makes
        /// d.Add throw.
        /// </summary>
        public static void CoordinateOptions(string pathInstalableOptions, string pathLocalOptions)
        {
            TracerScreen.WriteLine("+CoordinateOptions(), PathInstalableOptions={0}, PathLocalOptions={1}", pathInstalableOptions, pathLocalOptions);
            XmlSerializer xSer = new XmlSerializer(typeof(AppOptions));

            XDocument localOptions = XDocument.Load(pathLocalOptions);
            XElement xElem = new XElement(localOptions.Root);
            OpcionesLocal = xSer.Deserialize(xElem.CreateReader()) as AppOptions;
            List<IICFElement> a_listState = ZpathOperators.ZPathEvaluate("#.//Attrib#", OpcionesLocal) as List<IICFElement>;
            Dictionary<string, Attrib> d = new Dictionary<string, Attrib>();
            int localVersFormat = 0;
            TracerScreen.WriteLine("Local Options");
            foreach (IICFElement m in a_listState)
            {
                var a_aux = m as Attrib;
                TracerScreen.WriteLine("\ta_aux.Name={0}, a_aux.Value={1}",  a_aux.Name, a_aux.Value);
                // versFormat is kept out of the value map so the local format number is never
                // copied onto the installable tree.
                if (a_aux.Name == "versFormat")
                {
                    localVersFormat = int.Parse(a_aux.Value as string);
                }
                else
                {
                    d.Add(a_aux.Name, a_aux);
                }
            }
            TracerScreen.WriteLine("");
            TracerScreen.WriteLine("Instalable Options");
            XDocument installableOptions = XDocument.Load(pathInstalableOptions);
            xElem = new XElement(installableOptions.Root);
            OpcionesInstallable = xSer.Deserialize(xElem.CreateReader()) as AppOptions;
            List<IICFElement> b_listState = ZpathOperators.ZPathEvaluate("#.//Attrib#", OpcionesInstallable) as List<IICFElement>;
            int InstallableVersFormat = 0;
            foreach (IICFElement m in b_listState)
            {
                var a_aux = m as Attrib;
                TracerScreen.WriteLine("\ta_aux.Name={0}, a_aux.Value={1}",   a_aux.Name, a_aux.Value);
                if (a_aux.Name == "versFormat")
                {
                    InstallableVersFormat = int.Parse(a_aux.Value as string);
                }
                else if (d.ContainsKey(a_aux.Name) == true)
                {
                    TracerScreen.WriteLine("\t\ta_aux.Name={0} de a_aux.Value={1} a a_aux.Value={2}", a_aux.Name, a_aux.Value , d[a_aux.Name].Value);
                    // The local value wins, so user settings survive. The installable file
                    // contributes only attributes the local file lacks, along with the tree's
                    // structure.
                    a_aux.Value = d[a_aux.Name].Value;
                }
            }
            // Strictly greater: with equal format numbers, the local file is left untouched and
            // the merged installable tree stays in memory only.
            if(InstallableVersFormat > localVersFormat)
            {
                SerializeOptions(pathLocalOptions, OpcionesInstallable);
                OpcionesLocal = OpcionesInstallable;
                LocalFormatUpdated = true;
            }
            CurOpciones = OpcionesLocal;
            // The current dictionary points at ListaOpcionesLocal even after a format upgrade.
            // This method never fills that dictionary from the trees.
            instance.CurListaOpciones = instance.ListaOpcionesLocal;
            TracerScreen.WriteLine("-CoordinateOptions()");
        }

        /// <summary>
        /// Does nothing when the current dictionary is null or empty. Boolean.Parse accepts only
        /// "true" or "false" (case-insensitive). The empty string GetOptionValue returns for a
        /// missing key makes Boolean.Parse throw FormatException.
        /// </summary>
        public static void UpdateOptionsInMemory()
        {
            TracerScreen.WriteLine("+UpdateOptionsInMemory()");
            if (instance.CurListaOpciones != null && instance.CurListaOpciones.Count > 0)
            {
                // The event is published only when the value actually changes, so a refresh that
                // leaves it the same does not notify subscribers.
                if (Options.DinOpts.ShowAdvancedSettings != Boolean.Parse(GetOptionValue("SHOW_ADVANCED_SETTINGS")))
                {
                    Options.DinOpts.ShowAdvancedSettings = Boolean.Parse(GetOptionValue("SHOW_ADVANCED_SETTINGS"));
                    eventAggregator.GetEvent<AppOptionsShowEditChanged>().Publish(Options.DinOpts.ShowAdvancedSettings);
                }

                Options.DinOpts.ShowDeveloperOutput = Boolean.Parse(GetOptionValue("SHOW_DEVELOPER_OUTPUT"));

                // Recent Configs
                Int32 recentConfigsValue = 0;
                // Falls back to 15 when the option is missing or is not an integer.
                if (Int32.TryParse(GetOptionValue("MAX_RECENT_CONFIGS"), out recentConfigsValue))
                {
                    Options.DinOpts.MaxRecentConfigs = recentConfigsValue;
                }
                else
                {
                    Options.DinOpts.MaxRecentConfigs = 15;
                }

                // Recent Models
                Int32 recentModelsValue = 0;
                // Falls back to 5 when the option is missing or is not an integer.
                if (Int32.TryParse(GetOptionValue("MAX_RECENT_MODELS"), out recentModelsValue))
                {
                    Options.DinOpts.MaxRecentModels = recentModelsValue;
                }
                else
                {
                    Options.DinOpts.MaxRecentModels = 5;
                }

                // Autocompletar ELs
                string optionValue = GetOptionValue("AUTO_RELATEDELEMENTS");
                bool auxBool = false;
                // Unlike the flags above, an unparsable value here leaves the previous
                // AutoRelatedElements setting unchanged instead of throwing.
                if (Boolean.TryParse(optionValue, out auxBool))
                {
                    Options.DinOpts.AutoRelatedElements = auxBool;
                }


                // Each compare-then-assign reads the option twice, so every pass issues two
                // GetOptionValue calls and two trace lines per flag.
                if (Options.DinOpts.ForceFullClosingTagInCID != Boolean.Parse(GetOptionValue("ForceFullClosingTagInCID")))
                {
                    Options.DinOpts.ForceFullClosingTagInCID = Boolean.Parse(GetOptionValue("ForceFullClosingTagInCID"));
                }

                if (Options.DinOpts.AddCYMEMEXNamespacePerPrivate != Boolean.Parse(GetOptionValue("AddCYMEMEXNamespacePerPrivate")))
                {
                    Options.DinOpts.AddCYMEMEXNamespacePerPrivate = Boolean.Parse(GetOptionValue("AddCYMEMEXNamespacePerPrivate"));
                }
                
                if (Options.DinOpts.CustomGoooseIntAddr != Boolean.Parse(GetOptionValue("CustomGooseIntAddr")))
                {
                    Options.DinOpts.CustomGoooseIntAddr = Boolean.Parse(GetOptionValue("CustomGooseIntAddr"));
                }
            }
            TracerScreen.WriteLine("-UpdateOptionsInMemory()");
        }

        /// <summary>
        /// Works in two passes over fichOp. First, when LoadDocument returns a document, it
        /// deserializes the tree, forces SHOW_DEVELOPER_OUTPUT to "false" in it and reports
        /// duplicate names. Second, it streams the raw XML and adds each Attrib's name with its
        /// first following Value. For example, &lt;Attrib
        /// name="MAX_RECENT_MODELS"&gt;&lt;Value&gt;7&lt;/Value&gt;&lt;/Attrib&gt; adds
        /// MAX_RECENT_MODELS → "7". Exceptions inside the try are shown in a message box and not
        /// rethrown.
        /// </summary>
        public static void CargaOpciones(string fichOp, Dictionary<string, string> miDicc)
        {
            XDocument xDoc = XML_basics.LoadDocument(fichOp);
            String m_xDfamespace = XML_basics.xDefaultNamespace;
            String a;
            String b;
            XmlSerializer xSer = new XmlSerializer(typeof(AppOptions));
            XElement xElem = null;
            if (xDoc != null)
            {
                xElem = new XElement(xDoc.Root);
                var cfg = xSer.Deserialize(xElem.CreateReader()) as AppOptions;
                cfg.SetHierarchy();
                // SingleOrDefault throws if more than one Attrib carries this name. This code sits
                // outside the try block, so that exception propagates to the caller.
                var g = cfg.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>().SingleOrDefault(attrib => attrib.Name == "SHOW_DEVELOPER_OUTPUT");
                if (g != null)
                    g.Value = "false";
                ComprobarNombresUnicosDeOpciones(cfg);
            }
            TracerScreen.WriteLine("+++++++CargaOpciones({0})", fichOp);
            try
            {
                if (File.Exists(fichOp))
                {
                    using (StreamReader miLector = File.OpenText(fichOp))
                    {
                        XmlTextReader LectorXML = new XmlTextReader(miLector);
                        // With no resolver, DTDs and external entities referenced by the file are
                        // not fetched.
                        LectorXML.XmlResolver = null;

                        bool nodoFinaldeCapitulo;
                        while (!LectorXML.EOF)
                        {
                            // Read the node.
                            LectorXML.Read();
                            // IsStartElement calls MoveToContent, which can advance the reader
                            // past whitespace or comments. Name is therefore read from the node it
                            // lands on.
                            nodoFinaldeCapitulo = LectorXML.IsStartElement();

                            TracerScreen.WriteLine(LectorXML.Depth, "LectorXML.Name={0}",  LectorXML.Name);

                            if (LectorXML.Name.Equals("Attrib") == true && nodoFinaldeCapitulo == true)
                            {
                                bool PasoAtribs;
                                StringBuilder sb = new StringBuilder();
                                sb.AppendFormat("<{0} ", LectorXML.Name);
                                // Walks every attribute only to build the trace line. GetAttribute
                                // below works whether or not the reader is positioned on an
                                // attribute.
                                PasoAtribs = LectorXML.MoveToFirstAttribute();
                                while (PasoAtribs == true)
                                {
                                    sb.AppendFormat("{0}=\"{1}\" ",LectorXML.Name, LectorXML.Value);
                                    PasoAtribs = LectorXML.MoveToNextAttribute();
                                }
                                sb.Append(">");
                                TracerScreen.WriteLine(LectorXML.Depth, sb.ToString());

                                // An Attrib without a name attribute contributes nothing, and its
                                // Value is left for the outer loop to pass over.
                                a = LectorXML.GetAttribute("name");
                                if (a != null)
                                {
                                    bool primVal = false;
                                    // This scans forward to the first Value after the Attrib. A
                                    // key that is already present is reported and skipped, and the
                                    // scan stops at that Value.
                                    while (primVal == false && !LectorXML.EOF)
                                    {
                                        LectorXML.Read();
                                        TracerScreen.WriteLine(LectorXML.Depth, "LectorXML.Name={0}", LectorXML.Name);

                                        if (LectorXML.Name.Equals("Value") == true)
                                        {
                                            // Reads the element's text and moves past its end tag.
                                            // It throws if Value contains child elements, and the
                                            // catch below reports that.
                                            b = LectorXML.ReadElementString();
                                            if (!miDicc.ContainsKey(a))
                                            {
                                                TracerScreen.WriteLine(LectorXML.Depth, "Key={0}, Val={1}", a, b);
                                                TracerScreen.WriteLine(LectorXML.Depth+1, "<Value>{0}</Value>", b);
                                                miDicc.Add(a, b);
                                                primVal = true;
                                            }
                                            else
                                            {
                                                MessageBox.Show("Options - Duplicated key - " + a + "\r\n");
                                                primVal = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        LectorXML.Close();
                        miLector.Close();
                    }
                }
                // Acts on CurListaOpciones, not necessarily on miDicc. Because it runs after the
                // read, the forced "false" wins only when the two are the same dictionary.
                SetOptionValue("SHOW_DEVELOPER_OUTPUT", "false");
                TracerScreen.WriteLine("-------CargaOpciones()");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Options - Exception - " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Example: a key missing from the local list while LocalFormatUpdated is false writes the
        /// installable options over the local file. It then makes the installable dictionary
        /// current, refreshes DinOpts and retries the lookup once. Any other miss reports a
        /// developer error, shows a message box and returns an empty string.
        /// </summary>
        public static string GetOptionValue(string nameOpt)
        {
            TracerScreen.WriteLine("GetOptionValue(nameOpt={0})",nameOpt);
            if (instance.CurListaOpciones.ContainsKey(nameOpt))
            {
                return instance.CurListaOpciones[nameOpt];
            }
            else if(LocalFormatUpdated == false)
            {
                // SerializeOptions writes a sanitized Custom group, so the rewritten local file
                // has that group's edit flags and values set to "false".
                SerializeOptions(GlobalVariables.AppLocalOptionsFile, OpcionesInstallable);
                instance.CurListaOpciones = instance.ListaOpcionesInstallable;
                CurOpciones = OpcionesInstallable;
                // UpdateOptionsInMemory calls back into GetOptionValue. The flag is set first, so
                // misses there do not repeat this fallback.
                LocalFormatUpdated = true;
                UpdateOptionsInMemory();
                if (instance.CurListaOpciones.ContainsKey(nameOpt))
                {
                    return instance.CurListaOpciones[nameOpt];
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Imposible obtener valor para la variable nameOpt={0}. La aplicación continúa sin garantias(1)", nameOpt);
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(sb.ToString());
                    System.Windows.MessageBox.Show(sb.ToString());
                }
                return "";
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Imposible obtener valor para la variable nameOpt={0}. La aplicación continúa sin garantias(2)", nameOpt);
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(sb.ToString());
                System.Windows.MessageBox.Show(sb.ToString());
            }
            return "";
        }

        /// <summary>
        /// Reading with a null or empty backing value stores and returns
        /// Constants.UserImageTemplatesDir, so assigning "" restores the default on the next read.
        /// </summary>
        public static string PathForImages
        {
            get 
            {
                if (string.IsNullOrEmpty(_pathForImages))
                {
                    _pathForImages = Constants.UserImageTemplatesDir;
                }

                return _pathForImages;
            }
            set
            {
                _pathForImages = value;
            }
        }

        /// <summary>
        /// Routes GetOptionValue through InvokeInBackgroundIfRequired on the application
        /// dispatcher. It returns whatever the lambda stored in option, which starts as an empty
        /// string.
        /// </summary>
        public static string GetOption(string optionName)
        {
            TracerScreen.WriteLine("GetOption(optionName={0})", optionName);
            string option = "";
            DispatcherExtensions.InvokeInBackgroundIfRequired(GlobalVariables.GetAppDispatcher(),
                    () =>
                    {
                        option = GetOptionValue(optionName);
                    });
            return option;
        }

        /// <summary>
        /// Only updates keys that already exist and never adds a new one. Each successful write
        /// refreshes DinOpts and returns true; any failure path returns false.
        /// </summary>
        public static bool SetOptionValue(string nameOpt, string value)
        {
            TracerScreen.WriteLine("SetOptionValue(nameOpt={0},value={1})", nameOpt, value);
            if (instance.CurListaOpciones.ContainsKey(nameOpt))
            {
                instance.CurListaOpciones[nameOpt] = value;
                UpdateOptionsInMemory();
                return true;
            }
            else if (LocalFormatUpdated == false)
            {
                SerializeOptions(GlobalVariables.AppLocalOptionsFile, OpcionesInstallable);
                instance.CurListaOpciones = instance.ListaOpcionesInstallable;
                CurOpciones = OpcionesInstallable;
                // Unlike GetOptionValue, the flag is set after this refresh. A miss inside the
                // refresh can therefore still enter GetOptionValue's fallback and rewrite the
                // local file a second time.
                UpdateOptionsInMemory();
                LocalFormatUpdated = true;
                if (instance.CurListaOpciones.ContainsKey(nameOpt))
                {
                    instance.CurListaOpciones[nameOpt] = value;
                    UpdateOptionsInMemory();
                    return true;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Imposible obtener valor para la variable nameOpt={0}. La aplicación continúa sin garantias(1)", nameOpt);
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(sb.ToString());
                    System.Windows.MessageBox.Show(sb.ToString());

                }
                return false;
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Imposible obtener valor para la variable nameOpt={0}. La aplicación continúa sin garantias(2)", nameOpt);
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(sb.ToString());
                System.Windows.MessageBox.Show(sb.ToString());
            }
            return false;  
        }

        /// <summary>
        /// Dispatcher-routed wrapper around SetOptionValue; the success flag it returns is
        /// discarded.
        /// </summary>
        public static void SetOption(string optionName, string optionValue)
        {
            TracerScreen.WriteLine("SetOption(optionName={0},optionName={1})", optionName, optionName);
            DispatcherExtensions.InvokeInBackgroundIfRequired(GlobalVariables.GetAppDispatcher(),
                        () =>
                        {
                            SetOptionValue(optionName, optionValue);
                        });
        }
        
        /// <summary>
        /// Replaces the current dictionary with the received one; the local and installable
        /// dictionaries are not touched. DinOpts is refreshed before AppOptionsChanged is
        /// republished, so subscribers already see the updated values.
        /// </summary>
        private static void CambioOpciones(Dictionary<string, string> newDic)
        {
            TracerScreen.WriteLine("CambioOpciones()");
            instance.CurListaOpciones = newDic;
            UpdateOptionsInMemory();
            eventAggregator.GetEvent<AppOptionsChanged>().Publish(instance.CurListaOpciones);
        }

        /// <summary>
        /// Returns true only when SHOW_DEVELOPER_OUTPUT is "true" and Ctrl and Shift on the same
        /// side are both held. Left Ctrl with Right Shift does not count.
        /// </summary>
        public static bool IsByPassEnabled()
        {
            if (Boolean.Parse(GetOptionValue("SHOW_DEVELOPER_OUTPUT")) == true)
            {
                if ((System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) == true &&
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) == true) ||
                    (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) == true &&
                    System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift) == true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Esta funcion permite comprobar que todos los nombres de las opciones son diferentes
        /// </summary>
        private static bool ComprobarNombresUnicosDeOpciones(AppOptions mi_Opciones)
        {
            // The first occurrence of a name is accepted, and each later repeat is reported
            // separately. A name appearing three times yields two reports and a false result.
            TracerScreen.WriteLine("+ComprobarNombresUnicosDeOpciones()");
            var attribs = ZpathOperators.ZPathEvaluate("#.//Attrib#", mi_Opciones);
            List<String> borrame = new List<String>();
            bool succeed = true;
            foreach (DataUnit theAttrib in attribs)
            {
                if (borrame.Contains(theAttrib.Name) == true)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("AppOptionsChange - ComprobarNombresUnicosDeOpciones - Error : 'name' de opcion duplicado! : " + theAttrib.Name);
                    TracerScreen.WriteLine("AppOptionsChange - ComprobarNombresUnicosDeOpciones - Error : 'name' de opcion duplicado! : " + theAttrib.Name);
                    succeed = false;
                }
                else
                {
                    borrame.Add(theAttrib.Name);
                }
            }
            TracerScreen.WriteLine("-ComprobarNombresUnicosDeOpciones()");
            return succeed;
        }


        /// <summary>
        /// Writes nothing when options is null or its Features is null. It passes Features through
        /// CloneDataUnit(1), places the result in a new AppOptions and applies UpdateCustomOption
        /// to that object before writing it. Single throws unless the clone call yields exactly one
        /// element.
        /// </summary>
        public static void SerializeOptions(string file, object options)
        {
            if(options != null)
            {
                AppOptions optionsToSerialize = options as AppOptions;

                if(optionsToSerialize.Features != null)
                {
                    DataUnit clonedFeatures = optionsToSerialize.Features.CloneDataUnit(1)?.Single();
                    AppOptions cloneForSerialize = new AppOptions();
                    cloneForSerialize.Features = clonedFeatures as Features;
                    UpdateCustomOption(cloneForSerialize);
                    XML_basics.SerializeObjectToXmlFile(file, cloneForSerialize, typeof(AppOptions));
                }
                
            }
        }

        /// <summary>
        /// Looks for a group named "Custom". When saving, that group and each Attrib beneath it get
        /// ShowEdit "false", and each Attrib's Value is set to "false". When not saving, ShowEdit
        /// becomes "true" and values are kept. With no Custom group, nothing changes and
        /// ResetChildren is not called. More than one Custom group makes SingleOrDefault throw.
        /// </summary>
        public static void UpdateCustomOption(object options, bool isSaving = true)
        {
            AppOptions opciones = options as AppOptions;

            Group group = opciones?.Features?.Groups.SingleOrDefault(g => g.Name == "Custom");

            if (group  != null)
            {
                if (isSaving)
                    group.ShowEdit = "false";
                else
                    group.ShowEdit = "true";

                var attribs = group.GetAllChildrenDeep().OfType<Attrib>();

                if (attribs != null)
                {
                    foreach (Attrib attb in attribs)
                    {
                        if (isSaving)
                        {
                            attb.ShowEdit = "false";
                            attb.Value = "false";
                        }
                        else
                        {
                            attb.ShowEdit = "true";
                        }
                    }
                }

                opciones.ResetChildren();
           }
        }
    }

    /// <summary>
    /// The parameter is "KEY" or "KEY:N". For example, MAX_RECENT_MODELS="5" with parameter
    /// "MAX_RECENT_MODELS:1" returns "6". A non-integer N returns the raw value. A missing key
    /// throws KeyNotFoundException. A non-numeric stored value combined with a valid N throws
    /// FormatException. Conversion works in one direction only.
    /// </summary>
    public class OptionsDictionaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Dictionary<string, string> dic = value as Dictionary<string, string>;
            var parametros = parameter.ToString().Split(':');

            string returnVal = dic[parametros[0]];

            int addValue;
            if(parametros.Length > 1 && Int32.TryParse(parametros[1], out addValue))
            {
                returnVal = (Int32.Parse(returnVal) + addValue).ToString();
            }

            return returnVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

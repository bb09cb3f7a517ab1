/*
 * Builds, imports and exports IED configurations as a Prism module, driven by the
 * ImportConfigEvent and ExportConfigEvent that Initialize subscribes to. InitializeBuildProccess
 * wipes the shared build state: output byte streams, warning lists, dictionaries and meta
 * variables. It also saves the AUTO_RELATEDELEMENTS option and forces it to "false" for the
 * duration of a build. ImportConfig chooses an import template from the IED profile and hands off
 * to Try2LaunchExportImportProcess. ExportConfig runs a test build before choosing an export
 * template and calling ExportaAFich. ExportCFP sorts the command reference groups naturally,
 * builds the CFP bytes, writes them and then puts back the original group order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;

using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;

using Cymemex.Common.Infrastructure.Services.OleDB;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace LogicBuildSpace
{
    [Module(ModuleName = "LogicBuild")]
    public partial class LogicBuild : IModule
    {
        #region CaracteresReservados

        private const string IMPORTCFG = "ImportCFG";
        private const string EXPORTCFG = "ExportCFG";
        private const string EXPORTCFP = "ExportCFP";
        private const string IMPORTCFP = "ImportCFP";

        /// <summary>
        /// Names with the ExportToFich_ prefix followed by a file kind, next to the plain
        /// STANDARD_EXPORT_TO_FICH name.
        /// </summary>
        private const string EXPORTTOFICH_ = "ExportToFich_";
        private const string EXPORTTOFICH_CPT = "ExportToFich_CPT";
        private const string EXPORTTOFICH_CID = "ExportToFich_CID";
        private const string EXPORTTOFICH_IID = "ExportToFich_IID";
        private const string EXPORTTOFICH_CFG = "ExportToFich_CFG";
        private const string EXPORTTOFICH_ICD = "ExportToFich_ICD";
        private const string STANDARD_EXPORT_TO_FICH = "ExportToFich";

        /// <summary>
        /// Passed as the process name when ImportConfig hands a template to
        /// Try2LaunchExportImportProcess.
        /// </summary>
        private const string STANDARD_IMPORT = "ImportTextFile";

        private const string NOCHANGE = "NoChange";
        private const string DIGSIGDICCO = "DigSigDicco";
        private const string ANALOGSIGDICCO = "AnalogSigDicco";
        private const string SETTINGSDICCO = "SettingsDicco";
        private const string CTESDICCO = "CtesDicco";
        private const string CMDSDICCO = "CmdsDicco";

        private const string DIGSIGDICCOCHK = "DigSigDiccoChk";
        private const string ANALOGSIGDICCOCHK = "AnalogSigDiccoChk";
        private const string CTESDICCOCHK = "CtesDiccoChk";

        private const string TYPEARRAY = ":array";

        /// <summary>
        /// Severity codes: AVISO is a warning and ERROR an error.
        /// </summary>
        private const int AVISO = 1;
        private const int ERROR = 2;

        /// <summary>
        /// 65535 is the largest unsigned 16-bit value and 255 the largest byte value.
        /// </summary>
        private const int EnteroInvalidoProcome = 65535;
        private const int ByteInvalidoProcome = 255;
        private const int FloatInvalidoProcome = 0x17FFFE0;
        #endregion

        /// <summary>
        /// Static, so this value is shared by every LogicBuild instance rather than held per build.
        /// </summary>
        public static string Detail;
        DataImport dataImport;
        private BackgroundWorker worker;
        private List<List<byte>> Bloques = new List<List<byte>>();
        public IED IED_compilandose;
        private CYMEMEX_VFPOleDB MinolioOleDBCon;

        /// <summary>
        /// Static and shared across instances like Detail; nothing in this part of the class
        /// assigns it.
        /// </summary>
        public static Dictionary<string, string> ImportSettingsDicco;
        public formatosExport ModoExportacion;

        private StreamReader LecFlujo;
        private XmlTextReader LectorXML;
        private StreamWriter LogTxt;

        private int IndiceExtrac;
        private DataUnit UltDataUnit;
        private int cColumna;
        private bool Abortar;
        private bool AperturaXML;
        private bool ErrorXML;
        private bool SacarArrayEnCols;
        public bool FalloParentesis;
        public bool FalloLlaves;
        private bool FinCadena;
        private elemListaLlaves ParametrosFuncion;
        private bool ErrorSintacticoParamFunc;
        /// <summary>
        /// Win32 call that enables or disables mouse and keyboard input to the window with the
        /// given handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        /// <summary>
        /// ImportConfig uses Prism's default subscription, which keeps only a weak reference to
        /// this module. ExportConfig runs on the publisher's thread and keeps a strong reference,
        /// so the handler stays subscribed even if nothing else holds the module.
        /// </summary>
        public void Initialize()
        {
            GenericAppStatusInfo.Instance.ProgressBarVisibility = "Visible";
            eventAggregator.GetEvent<ImportConfigEvent>().Subscribe(ImportConfig);
            this.eventAggregator.GetEvent<ExportConfigEvent>().Subscribe(ExportConfig, ThreadOption.PublisherThread, true);
        }
        /// <summary>
        /// Call before each build so that nothing from a previous build leaks into the new output.
        /// The progress bar is shown and the status is set to "Processing..." before any clearing
        /// starts.
        /// </summary>
        public void InitializeBuildProccess()
        {
            dataImport = null;
            GenericAppStatusInfo.Instance.ProgressBarVisibility = "Visible";
            GenericAppStatusInfo.Instance.AppStatus = "Processing...";

            FlujoBytesSalida.Clear();
            BloqueInfosGlobal.Clear();
            ListaAvisosUsuario.Clear();
            ListaAvisosDeveloper.Clear();
            TextosBuild.Clear();
            ListaAction.Clear();
            PilaListaEnCurso.Clear();
            ClearLogFile();
            BuildMetaVar.ClearAll();
            BuildMetaRef.ClearAll();
            BuildRefList.ClearAll();

            // ArrayDict may be null here; when it exists, each non-null inner collection is
            // emptied before the dictionary itself is cleared.
            if (ArrayDict != null)
            {
                foreach (string key in ArrayDict.Keys)
                {
                    if (ArrayDict[key] != null)
                        ArrayDict[key].Clear();
                }
                ArrayDict.Clear();
            }

            LogMap.ClearLogMapDiccos();
            CFPData.ClearEventsLists();
            CFPConfigAdapter.ResetVariables();
            // Same pattern as ArrayDict: empty each non-null entry, then drop all keys.
            foreach (string key in diccos.Keys)
            {
                if (diccos[key] != null)
                    diccos[key].Clear();
            }
            diccos.Clear();
            // Default for every build; ExportCFP switches this back to false right after calling
            // this method.
            buildICFzipped = true;
            // The previous option value is kept in autorelatedelementsOld so it can be written
            // back later, as ImportConfig does when no IED is available; until then related
            // elements are not handled automatically.
            autorelatedelementsOld = ApplicationOptionsManager.AppOptionsManager.GetOption("AUTO_RELATEDELEMENTS");
            ApplicationOptionsManager.AppOptionsManager.SetOption("AUTO_RELATEDELEMENTS", "false");
        }

        #region Importación
        /// <summary>
        /// Método para importar la configuración
        /// </summary>
        public void ImportConfig(ImportInfo info)
        {
            string plantilla = string.Empty;
            try
            {
                DataImport dataImport;
                // A DataImport supplied by the caller is reused. Otherwise one is built from the
                // profile's IDF file and the CID source file, and hierarchy and stereotype models
                // are set on the IED's parent model.
                if (info.dataImport != null)
                {
                    dataImport = info.dataImport as DataImport;
                }
                else
                {
                    dataImport = new DataImport(ProfilesFunctions.GetIDFFile(info.IEDProfile), null, info.CIDsourceFile);
                    DataOperators.SetHierarchy(dataImport.IED.Parent as ICFModel);
                    DataOperators.SetStereotypeModels(dataImport.IED.Parent as ICFModel);
                }

                // With a data unit supplied, no synchronization is requested, and the caller's
                // related SCL is attached only if the IED has none yet. Without a data unit,
                // NeedSynchronize is set to true.
                dataImport.DataUnit = info.dataUnit;
                if (dataImport.DataUnit != null)
                {
                    dataImport.NeedSynchronize = false;
                    if (dataImport.IED.SCL == null && info.relatedSCL != null)
                    {
                        dataImport.IED.SCL = info.relatedSCL as SCL;
                    }
                }
                else
                {
                    dataImport.NeedSynchronize = true;
                }

                // With no IED, the saved AUTO_RELATEDELEMENTS value is restored before the error
                // is raised.
                if (dataImport.IED == null)
                {
                    ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", autorelatedelementsOld);
                    CentralConsoleAndErrorManager.ThrowError("Import Configuration - Invalid profile (null is not a valid profile)");
                    return;
                }

                // Si el perfil no dispone de secciï¿½n de Formatos de Importaciï¿½n o si no hay ningï¿½n formato, se aborta la operaciï¿½n y se notifica al usuario.
                if ((dataImport.IED.Header.SupportedImportFormats == null) || (dataImport.IED.Header.SupportedImportFormats.Formats.Count == 0))
                {
                    CentralConsoleAndErrorManager.ThrowError("Invalid profile. No 'import' information available");
                    FinalizeBuildProcess();
                    return;
                }

                // With several formats, the one whose Name equals info.ImportSubType is used; an
                // unknown name shows a message box and stops. SingleOrDefault throws if two
                // formats share the name, and that lands in the catch below. With exactly one
                // format, its template is taken whatever ImportSubType says.
                if (dataImport.IED.Header.SupportedImportFormats.Formats.Count > 1)
                {
                    Cymemex.Common.ICFDataManager.Models._Format formatoImport = dataImport.IED.Header.SupportedImportFormats.Formats.SingleOrDefault((Cymemex.Common.ICFDataManager.Models._Format format) => format.Name == info.ImportSubType);
                    if (formatoImport != null)
                    {
                        plantilla = formatoImport.Template;
                    }
                    else
                    {
                        MessageBox.Show(UITextLookupConverter.Traduccion("UnableToImportConfig") + Constants.NewLineLineFeedString + info.ImportSubType + ": " + UITextLookupConverter.Traduccion("UnSupportedFormat"), UITextLookupConverter.Traduccion("Error"));
                        return;
                    }
                }
                else
                {
                    plantilla = dataImport.IED.Header.SupportedImportFormats.Formats[0].Template;
                }
                
                // info.ShowResultWindow is passed through to decide whether a result window is
                // shown.
                Try2LaunchExportImportProcess(STANDARD_IMPORT, info.ConfigPath, info.IEDProfile, plantilla, dataImport, dataImport.IED, null, info.ShowResultWindow);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("UnSupportedFormat"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Import Configuration - Exception " + ex.Message);
                FinalizeBuildProcess();
            }
        }
        #endregion Importación
        #region Exportación
        public void ExportConfig(ExportInfo info)
        {
            string plantilla = string.Empty;

             // Filled in by TestResetBuild; on failure its value goes into the error text.
             Constants.TestIED2BeExported  respuestaBuild = Constants.TestIED2BeExported.NA;
            IED IEDParaCompilar = info.UnIED as IED;

                // Refreshes the checksum of the current ICF data without writing it to disk, so
                // the test build sees current data.
                ExtMethodsForICF.UpdateChecksumWithoutSaving(DataSource.ICF);

            //realizar primera prueba de compilación para detectar posibles errores en la plantilla y no mostrar el Diálogo de SaveFile si dará fallo 
            if (!TestResetBuild(IEDParaCompilar, info.FormatoExport, ref info.Template, null, true, null, ref respuestaBuild))
            {
                CentralConsoleAndErrorManager.ThrowError("TestResetBuil - Exepcion : " + respuestaBuild.ToString());
                // The destination file is deleted only when it sits under the local temporary
                // folder; user-chosen paths are left alone.
                if (info.RutaDest.Contains(GlobalVariables.LocalAppDataTempFolder))
                {
                    File.Delete(info.RutaDest);
                }
                NotifyTheResultOfExport(false, "", "");
                return;
            }


            /////////////////////////////////////// Configuración //////////////////////////////////////////////////
            if (info.UnIED is IED)
            {
                // A caller-supplied template takes precedence. Only when info.Template is empty is
                // the template looked up in the profile by matching a format Name against
                // info.FormatoExport.
                if (string.IsNullOrEmpty(info.Template))
                {
                    // Si el perfil no dispone de secciï¿½n de Formatos de Exportaciï¿½n o si no hay ningï¿½n formato, se aborta la operaciï¿½n y se notifica al usuario.
                    if ((IEDParaCompilar.Header.SupportedExportFormats == null) || (IEDParaCompilar.Header.SupportedExportFormats.Formats.Count == 0))
                    {
                        CentralConsoleAndErrorManager.ThrowError("Invalid profile. No 'export' information available");
                        FinalizeBuildProcess();
                        NotifyTheResultOfExport(false, "", "");
                        GlobalVariables.MainWindow.Activate();
                        return;
                    }

                    if (IEDParaCompilar.Header.SupportedExportFormats.Formats.Count >= 1)
                    {
                        Cymemex.Common.ICFDataManager.Models._Format formatoExport = IEDParaCompilar.Header.SupportedExportFormats.Formats.SingleOrDefault((Cymemex.Common.ICFDataManager.Models._Format format) => format.Name == info.FormatoExport);
                        if (formatoExport != null)
                        {
                            plantilla = formatoExport.Template;
                        }
                        else
                        {
                            // No format carries that name: the user is told, the build is
                            // finalized, the caller is notified of failure and the main window
                            // regains focus.
                            MessageBox.Show(UITextLookupConverter.Traduccion("UnableToExportConfig") + Constants.NewLineLineFeedString + info.FormatoExport + ": " + UITextLookupConverter.Traduccion("UnSupportedFormat"),
                                            UITextLookupConverter.Traduccion("Error"));
                            FinalizeBuildProcess();
                            NotifyTheResultOfExport(false, "", "");
                            GlobalVariables.MainWindow.Activate();
                            return;
                        }
                    }                    
                }
                else
                {
                    plantilla = info.Template;
                }

                ExportaAFich(info.RutaDest, IEDParaCompilar, info.FormatoExport, plantilla, info.ShowResultWindow, info.TypeInfo);
            }
            GlobalVariables.MainWindow.Activate();
        }

        /// <summary>
        /// Returns true only when CreateCFP succeeds and the bytes have been written to
        /// info.RutaDest.
        /// </summary>
        public bool ExportCFP(ExportInfo info)
        {
            bool res = false;
            byte[] cfp = new byte[0];

            InitializeBuildProccess();
            IED_compilandose = info.UnIED as IED;
            buildICFzipped = false;

            //No se genera el CFP si hay campos obligatorios pendientes de configurar
            if (!IED_compilandose.AreIEDDataObjectsFullyConfigured())
            {
                return res;
            }

            // Keyed by each command group's child ReferenceGroups collection, so the sort below
            // and the restore afterwards can both find the same group.
            var referenceGroupsByChildren = IED_compilandose.Resources.ReferenceGroups
                .Where(r => r.Id == "DigCmds" || r.Id == "AnalogCmds").ToDictionary(r => r.ReferenceGroups);

            // Copies the current order of child groups and of getAllChildren before anything
            // moves. The ObservableCollection constructor copies the elements, so later moves on
            // the live collections leave these snapshots unchanged.
            var refGroupsByRefGroupsAndDataunits =
                    referenceGroupsByChildren.ToDictionary<KeyValuePair<ObservableCollection<ReferenceGroup>, ReferenceGroup>,
                            ObservableCollection<ReferenceGroup>, SavedGroupOrder<ObservableCollection<ReferenceGroup>,
                                ObservableCollection<DataUnit>>>(entry => entry.Key,
                            entry => new SavedGroupOrder<ObservableCollection<ReferenceGroup>, ObservableCollection<DataUnit>>
                                 (
                                     new ObservableCollection<ReferenceGroup>(entry.Value.ReferenceGroups),
                                     new ObservableCollection<DataUnit>(entry.Value.getAllChildren)
                                 ));

            foreach (var entry in referenceGroupsByChildren)
            {
                if (entry.Key.Any())
                {
                    // Natural ordering by Desc, so "Cmd2" comes before "Cmd10" even though a plain
                    // string comparison would put "Cmd10" first.
                    var refGroupsSorted = new List<ReferenceGroup>(entry.Key.OrderBy(k => k.Desc, new NaturalStringComparer()));

                    // Moving the i-th sorted group to position i in both ReferenceGroups and
                    // getAllChildren. Earlier slots already hold the previously placed groups, so
                    // after the loop the first Count slots match refGroupsSorted.
                    for (var i = 0; i < refGroupsSorted.Count(); i++)
                    {

                        entry.Value.ReferenceGroups.Move(entry.Value.ReferenceGroups.IndexOf(refGroupsSorted[i]), i);
                        entry.Value.getAllChildren.Move(entry.Value.getAllChildren.IndexOf(refGroupsSorted[i]), i);
                    }
                }
            }
            res = CreateCFP(ref cfp, true, true);
            if (res)
            {
                // File.Create overwrites any existing file at the destination; the file is written
                // only when CreateCFP succeeded.
                FileStream fs = File.Create(info.RutaDest);
                fs.Write(cfp, 0, cfp.Length);
                fs.Close();
            }
            // Runs whether or not CreateCFP succeeded, so the model's groups and children go back
            // to the order saved before sorting.
            foreach (var entry in referenceGroupsByChildren)
            {
                if (entry.Key.Any() && refGroupsByRefGroupsAndDataunits.ContainsKey(entry.Key))
                {
                    var sortedStuffs = refGroupsByRefGroupsAndDataunits[entry.Key];
                    entry.Value.ReferenceGroups.SortUsingObservableCollection(sortedStuffs.ReferenceGroups);
                    entry.Value.getAllChildren.SortUsingObservableCollection(sortedStuffs.Children);
                }
            }
            return res;
        }

        /// <summary>
        /// Clears developer warnings and build texts only; ListaAvisosUsuario keeps its entries.
        /// </summary>
        public void ResetAvisos()
        {
            ListaAvisosDeveloper.Clear();
            TextosBuild.Clear();
        }

        /// <summary>
        /// Rewrites the root element of an SCL file in place. The attributes end up in this order:
        /// version, revision, release, default SCL namespace, xsi, vendor prefix, then the other
        /// namespace declarations. Child content and whitespace are kept.
        /// </summary>
        public void SCLAttribsOrder(string nomFich)
        {
            XDocument xDoc = XDocument.Load(nomFich, LoadOptions.PreserveWhitespace);
            XElement xRoot = xDoc.Root;
            string version = String.Empty;
            string revision = String.Empty;
            string release = String.Empty;
            string nsprefix = String.Empty;

            if (xRoot != null)
            {
                if (xRoot.Attribute("version") != null)
                    version = xRoot.Attribute("version").Value;
                if (xRoot.Attribute("revision") != null)
                    revision = xRoot.Attribute("revision").Value;
                if (xRoot.Attribute("release") != null)
                    release = xRoot.Attribute("release").Value;

                // The "eziv" prefix is checked before "cymemex". If neither is declared, no vendor
                // prefix is written back.
                XNamespace ezivNamespace = xRoot.GetNamespaceOfPrefix("eziv");
                if (ezivNamespace != null)
                    nsprefix = "eziv";
                else if (xRoot.GetNamespaceOfPrefix("cymemex") != null)
                    nsprefix = "cymemex";
                else
                    nsprefix = String.Empty;

                // Collects the namespace declarations to carry over, leaving out xsi, the default
                // namespace, the vendor prefix and xml, because those are written explicitly
                // below.
                IDictionary<string, string> namespaceList = xDoc.Root.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.All);
                IDictionary<string, string> othersNS = new Dictionary<string, string>();
                foreach (var ns in namespaceList)
                {
                    if (ns.Key != "xsi" && ns.Key != "" && ns.Key != nsprefix && ns.Key != "xml")
                        othersNS.Add(ns.Key, ns.Value);
                }

                // Removes every attribute on the root, including namespace declarations, so they
                // can be added again in a fixed order. Version, revision or release values that
                // were empty or missing are not added back.
                xRoot.RemoveAttributes();
                xRoot.Attributes("xmlns").Remove();

                if (!String.IsNullOrEmpty(version))
                {
                    XAttribute xVersion = new XAttribute("version", version);
                    xRoot.Add(xVersion);
                }

                if (!String.IsNullOrEmpty(revision))
                {
                    XAttribute xRevision = new XAttribute("revision", revision);
                    xRoot.Add(xRevision);
                }

                if (!String.IsNullOrEmpty(release))
                {
                    XAttribute xRelease = new XAttribute("release", release);
                    xRoot.Add(xRelease);
                }

                // The default namespace is set to the IEC 61850 SCL namespace whatever the file
                // declared before.
                XAttribute xNS = new XAttribute("xmlns", "http://www.iec.ch/61850/2003/SCL");
                xRoot.Add(xNS);
                xNS = new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance");
                xRoot.Add(xNS);
                // Which URI the vendor prefix gets depends on which prefix was found. "eziv" is
                // given one form of the URI and "cymemex" the other, whatever URI the file
                // declared before.
                if (!String.IsNullOrEmpty(nsprefix))
                {
                    if (ezivNamespace != null)
                        xNS = new XAttribute(XNamespace.Xmlns + nsprefix, "http://www.cymemex.es");
                    else
                        xNS = new XAttribute(XNamespace.Xmlns + nsprefix, "www.cymemex.es");
                    xRoot.Add(xNS);
                }

                foreach (var ns in othersNS)
                {
                    xNS = new XAttribute(XNamespace.Xmlns + ns.Key, ns.Value);
                    xRoot.Add(xNS);
                }
            }

            // Saves over the same file using the shared default writer settings. When the root is
            // null, the document is written back unchanged.
            var xWriterSettings = fileXML.DefaultSettings();

            using (XmlWriter xWriter = XmlWriter.Create(nomFich, xWriterSettings))
            {
                xDoc.Save(xWriter);
            }
        }

        /// <summary>
        /// Clears the state of a single build before running TestResetBuild for real. Unlike the
        /// test pass in ExportConfig, it passes ParesBlockCode and false, so block-code pairs are
        /// collected in this run.
        /// </summary>
        public bool ResetBuild(IED IEDParaCompilar, string FormatoExport, ref string Plantilla)
        {
            try
            {
                Constants.TestIED2BeExported respuestaBuild = Constants.TestIED2BeExported.NA;
                // Compressed IED bytes start empty, and ExportacionPerfecta starts true, so a
                // fresh run begins with no errors recorded.
                IEDSerializadoComprimido = new byte[0];
                ExportacionPerfecta = true;
                FlujoBytesTrabajo.Clear();
                IED_compilandose = IEDParaCompilar;
                ListaAction.Clear();
                PilaListaEnCurso.Clear();
                ParesBlockCode.Clear();
                CYMEMEX_HMI_ImgMngr.bBase = null;
                return TestResetBuild(IEDParaCompilar, FormatoExport, ref Plantilla, ParesBlockCode, false, null, ref respuestaBuild);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Internal, "Build - ResetBuild - Exception : " + ex.Message, null);
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InternalError") + " " + ex.Message, "ERROR");
                GenericAppStatusInfo.Instance.AppStatus = "";


                return false;
            }
        }
        #endregion Exportación
    }
}

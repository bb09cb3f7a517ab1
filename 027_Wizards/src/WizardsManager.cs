using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using System.Xml;
using System.IO;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Wizards.ViewModels;
using ApplicationOptionsManager;
using ConfigToolCommons;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.DependencyInjection;

namespace Wizards
{
    /// <summary>
    /// Clase que implementa las acciones de los Wizards
    /// </summary>
    public class WizardsManager
    {
        internal const string IEDRefInTemplate = "IEDRefInTemplate";
        internal const string OnNewEvent = "OnNewEv";
        internal const string OnFinalEvent = "OnFinalEv";
        internal const string OnlyCheck = "OnlyCheck";

        static readonly XmlSerializer WizardSerializer = new XmlSerializer(typeof(CWC));
        static CWC CWC;


        BusyIndicator busyIndicator;
        static Dictionary<IED, object> usedIEDs;

        ICFModel wizardICF;

        /// <summary>
        /// Método para arrancar el Wizard
        /// </summary>
        /// <param name="obj">Para uso futuro</param>
        public void Launch(object obj)
        {
            // The wizard definitions are read from file once and kept in a static field for the
            // rest of the session.
            if (CWC == null)
            {
                if (!GetConfigWizards())
                    return;
            }

            // A project that already holds a wizard IED reopens its own wizard; otherwise the user
            // picks one first.
            if (DataSource.ICF?.IEDWizard?.IED == null)
            {
                var mainView = new Wizards.Views.MainView(CWC);
                if (mainView.ShowDialog() == true)
                {
                    LaunchWizard(true);
                }
            }
            else
            {
                LaunchWizard(false);
            }

        }




        /// <summary>
        /// Método que obtiene la configuración de wizards desde fichero
        /// </summary>
        private bool GetConfigWizards()
        {
            try
            {
                if (!File.Exists(Constants.WizardsFilePath))
                {
                    ShowErrorWindow(UITextLookupConverter.Traduccion("ErrorMsgFileNotFound") + " - ConfigWizards.xml");
                    return false;
                }
                using (XmlReader reader = XmlReader.Create(Constants.WizardsFilePath))
                {
                    CWC = (CWC)WizardSerializer.Deserialize(reader);
                    CWC.Initialize();
                }
            }
            catch (Exception ex)
            {
                ShowErrorWindow(ex.Message);
                return false;
            }
            finally
            {
                // Clears any wait cursor on both the success and the failure path.
                Mouse.OverrideCursor = null;
            }
            return true;
        }

        /// <summary>
        /// Método para lanzar la segunda parte del wizard. Obtiene la estructura completa del fichero de wizard
        /// </summary>
        public bool LaunchWizard(bool needToSelectWizard = false)
        {
            try
            {
                if (needToSelectWizard)
                {
                    CWC.SelectedWizard = CWC.GetSelectedWizards().FirstOrDefault();
                }
                else
                {
                    //Se busca el wizard al que corresponda el ICF
                    CWC.SelectedWizard = CWC.Wizards.SingleOrDefault(at => at.id == DataSource.ICF?.IEDWizard?.id); 
                }

                if (CWC.SelectedWizard != null)
                {
                    if (!File.Exists(CWC.SelectedWizard.WzdFile))
                    {
                        throw new Exception(UITextLookupConverter.Traduccion("ErrorMsgFileNotFound") + " - " + CWC.SelectedWizard.WzdFile);
                    }

                    using (var dh = new ICFFileHandler(CWC.SelectedWizard.WzdFile, true))
                    {
                        if (!dh.Validate())
                        {
                            return false;
                        }
                        wizardICF = DataSource.GetExternalICFFromFile(dh);
                        // An existing wizard project must pass the consistency check; a project
                        // without one has its IEDs cleared so the wizard starts from nothing.
                        if (DataSource.ICF?.IEDWizard?.IED != null)
                        {
                            // Agregar ICF de relé a ICF del wizard
                            if (!CompleteWizardData())
                                return false;
                        }
                        else if (DataSource.ICF != null && DataSource.ICF.IEDs.Any())
                        {
                            DataSource.ICF.IEDs.Clear();
                            DataSource.ICF = null;
                        }
                    }

                }

                // Abrir la vista
                InfoSource info = new InfoSource()
                {
                    ModuleName = "IEDFeatures",
                    WindowType = "Dialog",
                    ShowMenuButtonsIfDialog = true,
                    CallerModuleName = "Wizards",
                    WindowTitle = CWC.SelectedWizard.Desc,
                    SelectedElement = wizardICF.IEDs[0].Resources.ReferenceGroups[0]
                };

                UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<ICFSectionViewChangeEvent>().Publish(info);

                return true;
            }
            catch (Exception ex)
            {
                ShowErrorWindow(ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Checks that the project still matches the wizard it was created with. The stored wizard
        /// IED is cloned into the wizard model, then every Item must have one project IED whose
        /// triggers pass in OnlyCheck mode. completeOK is inverted: true means a mismatch was
        /// found. The method returns true only when the item count equals the IED count and every
        /// item checks out.
        /// </summary>
        private bool CompleteWizardData()
        {
            bool completeOK = true;
            try
            {
                var iedOld = DataSource.ICF.IEDWizard.IED;
                var iedWizard = iedOld.CloneDataUnit(wizardICF, 1, false, false).Single();
                wizardICF.IEDs[0] = (IED)iedWizard;

                IEnumerable<Item> items = wizardICF.IEDs[0].GetAllChildrenDeep().OfType<Item>();
                //Deben ser iguales
                if (items.Count() == DataSource.ICF.IEDs.Count())
                {
                    foreach (Item item in items)
                    {
                        // Reset per item; it stays true, and the loop stops, as soon as one item
                        // has no matching IED or fails a check.
                        completeOK = true;
                        // Obtener los atributos triggers de cada item
                        List<Attrib> atribTriggers = item.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Import == null && at.ObjRef != null && at.Triggers != null).ToList();
                        // Single throws when an item has no IEDName trigger attribute or has
                        // several; the empty catch then leaves completeOK true, which is reported
                        // as a changed configuration.
                        Attrib IedName = atribTriggers.Single(at => at.Name == "IEDName");
                        IED iedConfig = DataSource.ICF.IEDs.SingleOrDefault(at => at.RelatedSCL.IED[0].name == IedName.Value.ToString());
                        if (iedConfig != null && atribTriggers.All(at => InvokeTrigger(at, iedConfig, OnFinalEvent, OnlyCheck)))
                        {
                            completeOK = false;
                        }
                        if (completeOK)
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (completeOK)
            {
                ShowErrorWindow(UITextLookupConverter.Traduccion("ErrorConfigModifiedOutWizard"));
            }
            return !completeOK;
        }

        /// <summary>
        /// Método para añadir un ied desde la plantilla
        /// </summary>
        /// <param name="iedWizard"></param>
        private IED AddNewIED(Attrib iedWizard, int indexNewIED = 0)
        {
            try
            {
                DataUnit iedsWizard = iedWizard.GetParent<DataUnit>();

                // Single throws unless exactly one template matches; the catch below then shows
                // the message and returns null.
                var iedTemplate = CWC.SelectedWizard.TemplateFiles?.Where(at => at.iedTemplate != null).Where(at => at.iedTemplate.Template == iedWizard.Value.ToString()).WhereNotNull().Single();

                if (iedTemplate?.iedTemplate != null)
                {
                    var iedNew = ImportData.AddIEDs(iedsWizard, iedTemplate.iedTemplate);

                    if (iedNew != null)
                    {
                        //Comprobar si existe alguno anterior
                        var existingIED = DataSource.ICF?.IEDs?.Select((x, i) => new { Index = i, IED = x }).FirstOrDefault(at => at.Index >= indexNewIED && at.IED.ModelType == iedNew.ModelType && at.IED.fileSetSettingsDicco != null)?.IED;

                        //Si es existente inicializar el DataSetFileSet
                        if (existingIED == null)
                        {
                            if (fileSet.IsFileSetProtectionSettings(iedNew))
                            {
                                List<string> errMsgs = new List<string>();
                                if (!fileSet.GetAndProcessFileSet(iedNew, ref errMsgs))
                                {
                                    ShowErrorWindow(UITextLookupConverter.Traduccion("Msg_ErrorInitSettings") + " (" + iedNew.ModelType + ")");
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            List<string> procErrors = new List<string>();

                            List<fileSet.setting> settings = fileSet.CreateListSettingsFileSet(existingIED);
                            fileSet.ProcessFileSet(iedNew, settings, ref procErrors);
                        }

                        // Kept on the template entry so later steps can reach the profile created
                        // from it.
                        iedTemplate.iedNewProfile = iedNew;
                        return iedNew;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                ShowErrorWindow(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Deletes project IEDs whose SCL name is not the value of any IEDNameWizard attribute in
        /// the wizard. The collection is copied with ToList first because deleting removes entries
        /// from it.
        /// </summary>
        private void DeleteIEDIfNecessary(ICFModel wizard)
        {
            //Obtener todos los ieds del wizard
            List<Attrib> iedsWizard = wizard.IEDs[0].GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == "IEDNameWizard").ToList();
            if (iedsWizard.AnyAndNotNull() && DataSource.ICF != null && DataSource.ICF.IEDs.AnyAndNotNull())
            {
                //Comparar los ieds existentes
                foreach (var ied in DataSource.ICF.IEDs.ToList())
                {
                    if (!iedsWizard.Any(at => at.Value.ToString() == ied.RelatedSCL.IED[0].name))
                    {
                        GlobalCommands.DeleteIED(ied);
                    }
                }
            }
        }

        private bool CheckModel(string model)
        {
            string error = UITextLookupConverter.Traduccion(Constants.ErrorCodes[1005]);
            if (string.IsNullOrEmpty(model))
            {
                ShowErrorWindow(error);
                return false;
            }
            string iedF = ProfilesFunctions.GetIDFFile(model);
            string icdF = ProfilesFunctions.GetICDFile(model);
            if (!File.Exists(iedF) || !File.Exists(icdF))
            {
                ShowErrorWindow(error + " (" + model + ")");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stops at the first Model attribute whose device and description files are not both
        /// present; an empty model also fails.
        /// </summary>
        private bool CheckModels(ICFModel wizard, bool isModelEmpty = false)
        {
            // Compobar que existen id e icd de todos los modelos
            string model = String.Empty;
            IEnumerable<Attrib> attribs = wizard.IEDs[0].GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == "Model");
            foreach (var attrib in attribs)
            {
                model = attrib.Value?.ToString();
                if (!CheckModel(model))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates or reuses the project IEDs for every control block in the wizard and imports
        /// template data into them. It returns true when the last control block handled produced an
        /// IED. Automatic related elements are switched off during the import and the previous
        /// option value is put back on every return path.
        /// </summary>
        private bool CompleteConfigurationData(ICFModel wizard)
        {
            bool completeOK = true;
            string autoRelatedElements = AppOptionsManager.GetOptionValue("AUTO_RELATEDELEMENTS");

            AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", "false");
            // Rebuilt on each run; it maps each configured IED to the control block that produced
            // it, and InvokeTriggers later walks this map.
            usedIEDs = new Dictionary<IED, object>();

            //Comprobar si hay algo seleccionado en el wizard
            if (!wizard.IEDs[0].GetAllChildrenDeep().OfType<Item>().AnyAndNotNull())
            {
                AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", autoRelatedElements);
                return true;
            }

            if (GetIEDsTemplate())
            {
                //Comprobar si hay ieds a eliminar
                DeleteIEDIfNecessary(wizard);

                List<Attrib> iedRefsInTemplate = wizard.IEDs[0].GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == IEDRefInTemplate).ToList();
                if (iedRefsInTemplate.Count > 0)
                {
                    ImportData.InitImportData(CWC.SelectedWizard.TemplateFiles.ToDictionary(at => at.template, at => at.iedTemplate));

                    // IEDs that exist before this run take indices below this count, so AddNewIED
                    // copies settings only from IEDs added during this run.
                    int indexNewIED = DataSource.ICF?.IEDs != null ? DataSource.ICF.IEDs.Count() : 0;
                    foreach (var iedWizard in iedRefsInTemplate)
                    {
                        Boolean recreateIED = false;
                        completeOK = true;
                        DataUnit controlBlock = iedWizard.GetParent<DataUnit>();

                        Attrib iedNameWizardAtrib = controlBlock.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "IEDNameWizard");// Buscar en el modelo wizard si existe el nombre del ied

                        if (iedNameWizardAtrib != null)
                        {
                            string iedNameWizard = iedNameWizardAtrib.Value.ToString();
                            var iedConfig = DataSource.ICF?.IEDs?.SingleOrDefault(at => at.RelatedSCL.IED[0].name == iedNameWizard);
                            // Eliminar el ied cuando no se corresponde con el del ICF
                            if (iedConfig != null)
                            {
                                // A project IED with the wizard name but built from another
                                // template is deleted and recreated, and recreateIED forces the
                                // creation below.
                                if (iedWizard.Value?.ToString() != iedConfig.Template)
                                {
                                    GlobalCommands.DeleteIED(iedConfig, false);
                                    DataSource.ICF.IEDs.Remove(iedConfig);
                                    recreateIED = true;
                                }

                            }
                            Attrib iedAtrib = controlBlock.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "IEDName"); // Buscar en el modelo wizard si existe el nombre del ied destino
                            if (iedAtrib != null)
                            {
                                string iedName = iedAtrib.Value.ToString();
                                if (!String.IsNullOrEmpty(iedName))
                                {
                                    StatusBar.SetBusyContent(busyIndicator, UITextLookupConverter.Traduccion("Configuring") + ": " + iedName);

                                    bool newIED = false;

                                    // Crear el ied cuando no existe o no se corresponde con el del ICF
                                    if (iedConfig == null || recreateIED)
                                    {
                                        iedConfig = AddNewIED(iedWizard, indexNewIED);
                                        // Tells the import that the IED was just created rather
                                        // than reused.
                                        newIED = true;
                                    }

                                    if (iedConfig != null)
                                    {
                                        //añade en la lista de ieds configuradas
                                        if (!usedIEDs.ContainsKey(iedConfig))
                                        {
                                            usedIEDs.Add(iedConfig, controlBlock);
                                        }
                                        Wizard.Template template = CWC.SelectedWizard.TemplateFiles?.Where(at => at.iedTemplate != null).Where(at => at.iedTemplate.Template == iedWizard.Value.ToString()).WhereNotNull().Single();
                                        IED iedTemplate = template?.iedTemplate;
                                        //Importar los elementos del ied del template al nuevo ied
                                        ImportData.ImportIECData(iedAtrib.ProcessZpathOrDictionary(iedAtrib.DefaultValue), iedTemplate, iedConfig, controlBlock, newIED);

                                        //Importar los elementos del icf del template al nuevo icf
                                        ImportData.ImportICFData(iedTemplate, iedConfig, template.name, controlBlock, newIED);

                                        // completeOK goes false only when this control block
                                        // produced an IED; otherwise the loop breaks after this
                                        // iteration.
                                        completeOK = false;
                                    }
                                }

                            }
                        }

                        if (completeOK)
                            break;
                    }
                }
            }
            AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", autoRelatedElements);

            return !completeOK;
        }

        /// <summary>
        /// Attribute triggers of every used control block run first, then the triggers on the
        /// control blocks themselves, so block-level actions see attribute values that are already
        /// updated.
        /// </summary>
        private void InvokeTriggers(string ev)
        {
            foreach (KeyValuePair<IED, object> pair in usedIEDs)
            {
                IED ied = pair.Key;
                foreach (Attrib child in (pair.Value as DataUnit).GetAllChildrenDeep().OfType<Attrib>())
                {

                    if (child.Triggers != null)
                    {
                        if (child.Triggers.Any(at => at.Event == ev))
                        {
                            InvokeTrigger(child, ied, ev);
                        }
                    }
                }
            }
            foreach (KeyValuePair<IED, object> pair in usedIEDs)
            {
                IED ied = pair.Key;
                DataUnit CB = pair.Value as DataUnit;

                if (CB.Triggers != null)
                {
                    if (CB.Triggers.Any(at => at.Event == ev))
                    {
                        InvokeTrigger(CB, ied, ev);
                    }
                }
            }
        }

        /// <summary>
        /// OnNew triggers run once per stereotype with no IED, and the first failure stops the
        /// rest.
        /// </summary>
        private bool InvokeInitialTriggers()
        {
            // Si la plantilla tiene elementos que contienen triggers, el evento 'OnNew es relevante
            foreach (DataUnit child in wizardICF.Stereotypes.StereotypesDictionary.Where(pair => (pair.Value as DataUnit).Triggers != null).Select(elem => elem.Value))
            {
                if (child.Triggers.Any(at => at.Event == OnNewEvent))
                {
                    if (!InvokeTrigger(child, null, OnNewEvent))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs every trigger of the element that matches the event and returns the result of the
        /// last one run; with no matching trigger it returns false. Each action name is looked up
        /// as a public method of this class and invoked with (caller, parameters, error message,
        /// element, IED, filter), so a trigger method must keep that parameter list and return
        /// bool.
        /// </summary>
        private bool InvokeTrigger(DataUnit child, IED ied, string Event, string filter = null)
        {
            // Esto se ejecutartahn sólo una vez por triggers OnNew si se invocan desde InvokeInitialTriggers ya que ied vendria a null
            // Pero los ControltBlocks debe ocurrir al final y se podrán invocar desde InvokeTrigger en distintos casos
            bool returnOK = false;
            if (child.Triggers != null)
            {
                foreach (var trigg in child.Triggers.Where(at => at.Event == Event))
                {
                    if (trigg != null)
                    {
                        List<DataUnit.Trigger.TAction> actions = trigg.Actions;
                        Type triggerType = Type.GetType("Wizards.WizardsManager");
                        ConstructorInfo constructor = triggerType.GetConstructor(Type.EmptyTypes);
                        // A fresh instance is created for every trigger, so trigger methods get
                        // none of this instance's state such as wizardICF, busyIndicator or the
                        // selected wizard; they may only use their arguments and static data.
                        object triggerObject = constructor.Invoke(new object[] { });
                        // All stops at the first action that returns false; an action whose name
                        // matches no method counts as a failure.
                        returnOK = actions.All(action =>
                        {
                            string methodName = action.Name;
                            MethodInfo methodInf = triggerType.GetMethod(methodName);
                            bool res = false;
                            if (methodInf != null)
                            {
                                res = (bool)methodInf.Invoke(triggerObject, new object[]
                                {
                                        child,
                                        action.parameters(),
                                        action.ErrorMessage,
                                        child,
                                        ied,
                                        filter
                                });
                            }
                            return res;
                        });
                    }
                }
            }
            return returnOK;
        }

        // Obtener en la collección templates los iedstemplates correspondientes
        private bool GetIEDsTemplate()
        {
            ICFModel tempIedIcf = null;
            if (CWC.SelectedWizard?.TemplateFiles != null)
            {
                foreach (var item in CWC.SelectedWizard.TemplateFiles)
                {
                    if (item.iedTemplate == null)
                    {
                        //Obtener el ied correspondiente
                        string tempName = Constants.WizardsTemplateFolderPath + item.name;
                        if (File.Exists(tempName))
                        {
                            using (var dh = new ICFFileHandler(tempName, true))
                            {
                                tempIedIcf = DataSource.GetExternalICFFromFile(dh);
                            }
                            if (tempIedIcf != null && tempIedIcf.IEDs != null && tempIedIcf.IEDs[0] != null)
                            {
                                tempIedIcf.IEDs[0].Template = item.template;
                                item.iedTemplate = tempIedIcf.IEDs[0];
                            }
                        }
                        else
                        {
                            ShowErrorWindow("File does not exist: " + item.name);
                            return false;
                        }
                    }
                }
            }
            else
            {
                ShowErrorWindow("Error in Wizard Configuration File");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the configuration on a BackgroundWorker. DoWork runs off the UI thread, which is
        /// why errors go through the dispatcher in ShowErrorWindow. RunWorkerCompleted runs back on
        /// the UI thread and reads isError, which starts as true and is cleared only after both the
        /// configuration and the OnFinal triggers have run.
        /// </summary>
        internal void ApplyChanges()
        {
            BackgroundWorker backWorker = new BackgroundWorker();
            busyIndicator = new BusyIndicator();

            StatusBar.SetHasStatusBar(GlobalVariables.MainWindow, true);
            busyIndicator = StatusBar.GetStatusBar(GlobalVariables.MainWindow);
            StatusBar.SetBusyContent(busyIndicator, UITextLookupConverter.Traduccion("Initializing"));


            var notificationList = new List<string> { UITextLookupConverter.Traduccion("UpdatedAllData") };

            bool isError = true;

            backWorker.DoWork += (o, ea) =>
            {

                if (CompleteConfigurationData(wizardICF))
                {
                    StatusBar.SetBusyContent(busyIndicator, notificationList);
                    // acciones initContext
                    InvokeTriggers(OnFinalEvent);

                    isError = false;
                }
            };

            backWorker.RunWorkerCompleted += (o, ea) =>
            {
                busyIndicator.IsBusy = false;

                if (ea.Error != null)
                {
                    ShowErrorWindow(ea.Error.Message);
                }

                if (DataSource.ICF != null)
                {
                    if (isError)
                    {
                        // On failure the partially built project is dropped as a whole rather than
                        // left half-configured.
                        if (DataSource.ICF != null && DataSource.ICF.IEDs.Any())
                        {
                            DataSource.ICF.IEDs.Clear();
                            DataSource.ICF = null;
                        }
                    }
                    else
                    {
                        // Storing the wizard IED and id is what makes the next Launch skip wizard
                        // selection and go through CompleteWizardData.
                        DataSource.ICF.IEDWizard = new IEDWizard() { IED = wizardICF.IEDs[0], id = CWC.SelectedWizard.id };
                    }
                }

                // Abrir primera página
                UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<OpenFileEvent>().Publish("");
            };

            busyIndicator.IsBusy = true;

            backWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Muestra una ventana con el mensaje de error inidcado
        /// </summary>
        /// <param name="message">A mostrar en la ventana de error</param>
        private static void ShowErrorWindow(string message) => GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() =>
        {
            Mouse.OverrideCursor = null;
            Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, message, UITextLookupConverter.Traduccion("OperationError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        });

        /// <summary>
        /// Trigger Actions
        /// </summary>
        /// <param name="child"></param>
        /// <param name="Params"></param>
        /// <param name="errorMessage"></param>
        /// <param name="rxUnit"></param>
        /// <param name="iedTarget"></param>
        /// <returns></returns>
        #region Triggers Methods
        public bool AddGooseSMVSubscriptions(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit, IED iedTarget, string filter = null)
        {
            // Los elementos que definen las suscripciones en el PSL para que se pueda establecer el trigger en los atributos pertinentes de los extRef
            // Se parte de el elemento fcda, dataSet o control y se obtienen referencias a los datos que no son los mismos en hermanos fcda, control o dataSet
            // Para contener las referencias a los datos se añaden los nodo privados del SCL ->  Desc: [datRefIED, dataRef, etherType, etc]
            // En el wizard se añaden a los nodos privados el elemento del modelo que señala el grupo Ref.
            //! se obtienen siempre 
            // El filtro que se pasa es lo que ha producido la iniciación del trigger: $O:OnFinalEv o si viene $O:OnlyCheck no se intenta actualizar sólo comprobar

            // No se puede vincular al evento OnNewEvent ya que se producen antes de estar completo el controlBlock 
            //Trigger Valores: 
            //addGooseSMVSubscriptions($UP:$Rs:$Rs:DataGrp, IEDName/Value;IEDFieldName/Value;IEDEtherType/Value;IEDDataRefName/Value, TriggerControl)

            //IEDName:tExtRef_REUP : Name for SCL element tExtRef and ref item where iedName="SCADA_RED670"
            //IEDFieldName :tExtRef_REDN : Name for SCL element tExtRef ref item where iedName="SCADA_RED670"
            //IEDEtherType=IEDName:tExtRef_REEH/Value Name for SCL element tExtRef where iedName="SCADA_RED670" and the private<P type="etherType">0x1000</P>
            //IEDDataRefName= = IEDName:tExtRef_REPR/Value Name for SCL element tExtRef Ref item where iedName="SCADA_RED670" and the private<P type="intAddr">dA/LLN0$GO$gcb01</P>
            //IEDDataRefName= = IEDName:LD0/LLN0.DataSet_L0_0 Name for SCL element DataSet Ref item where private<P type="intAddr">dA/LLN0$GO$gcb01</P>

            //TriggerControl: { LD0/LLN0.GOOSESubscription, SCADA_RED650/LLN0.GOOSESubscription2} : Name for SCL elements control(ControlBlock)
            string receiverID = null;
            // Expects four parameters: sender IED names, instances, optional references (evaluated
            // only when the value starts with '#'), and a receiver condition that is "false" or
            // "{id}{file}". The name, instance and reference lists are read at the same positions,
            // so they must be the same length. Nothing happens without a target IED, and true is
            // returned.
            string receiverFile = null;
            if (iedTarget != null)
            {
                if (Params.Length != 4) // Debe haber 4 parámetros
                    return false;

                var reqIedNames = ZpathOperators.ZPathEvaluate(Params[0], caller);
                var reqIedInsts = ZpathOperators.ZPathEvaluate(Params[1], caller);
                IEnumerable<IICFElement> reqIedRefs = null;
                if (Params[2].StartsWith("#"))
                {
                    reqIedRefs = ZpathOperators.ZPathEvaluate(Params[2], caller);
                }

                if (Params[3] != "false")
                {
                    // Outer braces are stripped before the split, so "{id},{file}" gives
                    // receiverID "id" and receiverFile as the evaluated "file".
                    if (Params[3].StartsWith("{") && Params[3].EndsWith("}"))
                        Params[3] = Params[3].Substring(1, Params[3].Length - 2);
                    var conditionValues = Params[3].Split(DataOperators.LlaveComaLlave, StringSplitOptions.RemoveEmptyEntries);
                    receiverID = conditionValues[0];
                    receiverFile = ZpathOperators.ZpathObtResultado(conditionValues[1], caller);
                }

                for (int i = 0; i < reqIedNames.Count(); i++)
                {
                    IICFElement itemName = reqIedNames.ElementAt(i);
                    IICFElement itemInst = reqIedInsts.ElementAt(i);
                    IICFElement itemRef = null;

                    if (reqIedRefs != null)
                    {
                        itemRef = reqIedRefs.ElementAt(i);
                    }

                    if (itemName.GetType() == typeof(Attrib))
                    {
                        Attrib atIedName = itemName as Attrib;
                        string iedName = atIedName._value;
                        string iedNameDpi = atIedName.ProcessZpathOrDictionary(atIedName.DefaultValue);

                        Attrib atItemInst = itemInst as Attrib;
                        string itemInstValue = atItemInst._value;
                        string itemInstDpi = atItemInst.ProcessZpathOrDictionary(atItemInst.DefaultValue);

                        string reqIedRefValue = null, reqIedRefDpi = null;
                        if (reqIedRefs != null)
                        {
                            var atIedRef = itemRef as Attrib;
                            reqIedRefValue = atIedRef._value;
                            reqIedRefDpi = atIedRef.ProcessZpathOrDictionary(atIedRef.DefaultValue);
                        }

                        // && binds before ||: this fails when the name is empty, or when both
                        // instance and reference are empty.
                        if (string.IsNullOrEmpty(iedName) || string.IsNullOrEmpty(itemInstValue) && string.IsNullOrEmpty(reqIedRefValue))
                        {
                            return false;
                        }

                        IED iedConfig = DataSource.ICF?.IEDs?.SingleOrDefault(at => at.RelatedSCL.IED[0].name == iedName);
                        if (iedConfig != null)
                        {
                            var senderIED = new Tuple<string, string, string, string>(iedNameDpi, itemInstDpi, reqIedRefDpi, receiverID);
                            var receiverIED = new Tuple<string, string, string, string>(iedName, itemInstValue, reqIedRefValue, receiverFile);

                            // Procesar suscripciones entre ieds (goose, smv) en el elemento caller
                            if (!ExtMthds.GetAllExtRefs(iedTarget.RelatedSCL).AnyAndNotNull(ext => ext.iedName == iedName))
                            {
                                ImportData.AddGooseSmvSubscriptions(senderIED, receiverIED, iedTarget, iedConfig, true);
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Copies the caller attribute's value to the element its ObjRef points to, either an ICF
        /// attribute or an SCL object property. With the OnlyCheck filter it only compares and
        /// returns whether they already match. Any exception returns false.
        /// </summary>
        public bool CheckOrUpdateObjRef(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit, IED iedConfig, string filter = null)
        {
            // Se asignen los atributos de tipo Ref al valor del atributo caller utilizando sus atributos Triggers 
            // El trigger se invoca cuando se produce el evento OnFinal y copia el valor del atributo original al del profile
            //CASO1:
            // $Params0:#@%attrib_Ref/Value/../../@name,$Params4:#../@file
            //CASO2:
            // Los scl en el objRef son Scl:IED[@name=$name]/AccessPoint[@name=$AP]/Server/LDevice[@$inst]/LN0@lnType
            // Hay que evaluar $par en el ObjRef, otrotambién se evalúan las funciones $Function
            // El evento act a null para invocar sólo en la actualización final del wizard 
            try
            {
                string objRef = caller.ObjRef;
                if (objRef == null)
                    return false;

                objRef = DataOperators.ResolveReferenceObject(iedConfig, objRef, caller);

                if (Params.Length > 0) // Debe haber paráemtros en el caso 2
                {
                    // $par(n) placeholders are numbered from 1 and count only '#'-wrapped
                    // parameters, so the second such parameter fills $par(2).
                    int par = 1;
                    Params.ForEach(at =>
                    {
                        if (at.StartsAndEndsWith("#"))
                        {
                            objRef = objRef.Replace("$par(" + par + ")", ZpathOperators.ZpathObtResultado(at, caller));
                            par++;
                        }
                    });
                }

                string[] iedPaths = objRef.Split(new char[] { '/' });
                string attributeName = "";

                // Existe un ICF en el ObjRef
                if (objRef.StartsWith("ICF:"))
                {
                    object objTarget = DataOperators.GetReferencedObject(iedConfig, objRef);
                    if (objTarget is Attrib)
                    {
                        bool checkOK = ((objTarget as Attrib)._value == (caller as Attrib)._value);
                        if (filter == OnlyCheck)
                            return checkOK;

                        if (!checkOK)
                        {
                            (objTarget as Attrib).Value = (caller as Attrib).Value;
                        }
                    }
                }

                // Existe un SCL en el ObjRef
                if (objRef.StartsWith("SCL:"))
                {
                    // Aunque el ObjRef sea del tipo SCL:IED[@name=âRS]/.../Private[@type]/Text
                    // De la cadena SCL se elimina la ultima parte si es un atributo o text para obtener el objeto que posee el atributo
                    // Como $Params4:#../@file creo que siempre hay que eliminarlo
                    // Si es del tipo Text incluyendo el propio text lo dejaría en /../text() caso del measGrpID que no está acotado por Private y TErms

                    string modRef = objRef.Substring(4);
                    // The last path step picks the property. For "SCL:.../GSEControl/@appID" the
                    // object path drops "/@appID" and the appID property is written; a trailing
                    // text() step writes the object's Value.
                    string property = "Value";
                    if (iedPaths.Last().StartsWith("@"))
                    {
                        attributeName = iedPaths.Last().TrimStart(new char[] { '@' });
                        modRef = modRef.Replace("/@" + attributeName, "");
                        property = attributeName;
                    }

                    if (iedPaths.Last().StartsWith("text()"))
                    {
                        modRef = modRef.Replace("/text()", "");
                    }

                    //El objeto que tiene Ref apunta al atributo del objeto
                    var objTarget = iedConfig.SCLNav.SelectedObject(modRef);
                    if (objTarget != null)
                    {
                        //El atributo del objeto
                        PropertyInfo pInfo = (objTarget.GetType().GetProperties()).Single(member => member.Name == property);

                        //El valor de atributo del objeto
                        var valueOrg = pInfo.GetValue(objTarget);

                        // An empty source value is never written and counts as a failure.
                        string valueDest = (caller as Attrib).Value.ToString();
                        if (string.IsNullOrEmpty(valueDest))
                        {
                            return false;
                        }

                        bool checkOK = (valueDest == valueOrg.ToString());

                        if (filter == OnlyCheck)
                            return checkOK;

                        if (!checkOK)
                        {
                            //Clonar el objeto a esto 
                            var objTargetOld = objTarget.CloneObject(false);

                            //La conversión del valor nuevo
                            var valueNew = Convert.ChangeType(valueDest, pInfo.PropertyType);

                            pInfo.SetValue(objTarget, valueNew);

                            // Se actualiza otros atributos en referencia a un cambio de valor de ciertos atributos
                            if (objTarget is tGSEControl)
                            {
                                // Two levels up from a control block under LN0 is its LDevice,
                                // whose inst is needed to update the references.
                                string ldPath = modRef + "/../..";
                                var ld = iedConfig.SCLNav.SelectedObject(ldPath);
                                // A rename of the GOOSE control block sets its ConfRevUpdate flag;
                                // for sampled values a change of smvID does too.
                                if ((objTargetOld as tGSEControl).name != (objTarget as tGSEControl).name)
                                {
                                    (objTarget as tGSEControl).ConfRevUpdate = true;
                                }
                                //Actualizar las referencias en ExtRef
                                ExtMthds.UpdateGSEControlReferences(objTargetOld as tGSEControl, objTarget as tGSEControl, iedConfig, (ld as tLDevice).inst);

                            }
                            if (objTarget is tSampledValueControl)
                            {
                                string ldPath = modRef + "/../..";
                                var ld = iedConfig.SCLNav.SelectedObject(ldPath);
                                if ((objTargetOld as tSampledValueControl).name != (objTarget as tSampledValueControl).name
                                    || (objTargetOld as tSampledValueControl).smvID != (objTarget as tSampledValueControl).smvID)
                                {
                                    (objTarget as tSampledValueControl).ConfRevUpdate = true;
                                }
                                ExtMthds.UpdateSampledValueControlReferences(objTargetOld as tSampledValueControl, objTarget as tSampledValueControl, iedConfig, (ld as tLDevice).inst);
                            }
                            if (objTarget is tDataSet)
                            {
                                // Control blocks in LN0 that named the old data set are pointed to
                                // the new name before other references are updated.
                                if ((objTargetOld as tDataSet).name != (objTarget as tDataSet).name)
                                {
                                    //Actualizar las referencias a la BD "LN0.cb.DataSet (datSet)"
                                    string ldPathDS = modRef + "/../..";
                                    var ldDS = iedConfig.SCLNav.SelectedObject(ldPathDS);

                                    ExtMthds.GetContainedCBs((ldDS as tLDevice).LN0, (objTargetOld as tDataSet).name).ForEach(cb => cb.DatSet = (objTarget as tDataSet).name);

                                    ExtMthds.UpdateDataSetReferences(objTargetOld as tDataSet, objTarget as tDataSet, (ldDS as tLDevice).inst, iedConfig);
                                }
                            }
                            if (objTarget is tP_MACAddress || objTarget is tP_APPID)
                            {
                                //Actualizar las BDs cuyas referencias a las direcciones de red a través de "SampledValueControl.Communication.Address"
                                //y "GSEControl.Communication.Address" apuntan a las direcciones del IED SCL cuyo nombre pertenece a la ruta de los privados.
                                //Privados del grupo Communication del CB que viene de en los siguientes ElRef Params :
                                //$Params0:ICF:Scl:…/tControlBlock[@Name="IED1SMVCB01"]/SmvOpts/Private[@type="mac-address"]/Text
                                //$Params1 :ICF:Scl:…/tControlBlock[@Name="IED1SMVCB01"]/SmvOpts/Private[@type="vlan-priority"]/../Private[@type="appid"]/Text
                                // Se obtiene este tControlBlock 
                                string cbPath = modRef + "/../..";
                                ExtMthds.UpdateControlBlockAddressesReferences(iedConfig.SCLNav.SelectedObject(cbPath) as tControlBlock, iedConfig.RelatedSCL.IED[0].name);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes to the first attribute the path in Params[1] finds under rxUnit; only a
        /// '#'-wrapped Params[0] is evaluated and written, and any other text leaves the attribute
        /// unchanged.
        /// </summary>
        public bool UpdateAttrib(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit, IED iedConfig, string filter = null)
        {
            // Se asignan a un atributo la cadena completa o parcial en los parámetros
            if (Params.Length < 2)
                return false;

            string txt = Params[0];
            Attrib att = (Attrib)ZpathOperators.ZPathEvaluate(Params[1], rxUnit).ElementAt(0);
            if (att == null)
                return false;

            if (txt.StartsAndEndsWith("#"))
            {
                txt = ZpathOperators.ZpathObtResultado(txt, caller);
                att.Value = txt;
            }

            return true;
        }

        /// <summary>
        /// Sets the ValKind of the first attribute found by the path in Params[1] to the literal
        /// Params[0].
        /// </summary>
        public bool UpdateValkind(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit, IED iedConfig, string filter = null)
        {
            // Se modifica el valkind de los atributos a los valores indicados en los parámetros
            if (Params.Length < 2)
                return false;

            string txt = Params[0];
            Attrib att = (Attrib)ZpathOperators.ZPathEvaluate(Params[1], rxUnit).ElementAt(0);
            if (att == null)
                return false;

            att.ValKind = txt;

            return true;
        }

        #endregion    
    }
}

/*
 * Main menu of the shell window. Most click handlers do one of three things: show a dialog or
 * window themselves, call a static helper such as SolutionFunctions or GlobalCommands, or publish
 * a Prism event through the aggregator resolved from the Unity container, often after loading the
 * module that handles it. The constructor subscribes to four events, so other parts of the program
 * drive this menu. Adding an IED or opening a file enables the Add and Export items, an options
 * change rebinds visibility and fonts, and a recent-configs event rebuilds that submenu. Opening a
 * configuration first goes through AvailableOpen, with OpenConf kept subscribed to
 * EndOperationEvent around the save prompt.
 */
using ConfigTool.ViewModels;
using ConfigToolCommons;
using ConfigToolCommons.Functions;
using ConfigToolCommons.ViewModels;
using ConfigToolCommons.Views;
using DiagImportarCFG;
using ImportExportBuildSpace;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using SacarListaErrores;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Varios;
using Cymemex.Common.TracerScreen;
using CYMEMEX.DrameNia.Editor;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ConfigTool.Gui.Controls
{
    /// <summary>
    /// Esta clase representa el menú principal dentro del shell. En él se disponen las opciones de usuario 
    /// principales de todo el programa.
    /// </summary>
    public partial class StandardMenu
    {
        /// <summary>
        /// Set only when a language is chosen from the language submenu, from the main menu's
        /// DataContext.
        /// </summary>
        private ShellViewModel shellViewModel;
        private readonly IModuleManager moduleManager;
        private readonly IEventAggregator eventAggregator;

        private string UltimoPathFichVisto = Constants.RutaConfigFiles;
        private string _PathForImages = Constants.ImageTemplatesDir;

        public string PathForImages
        {
            get { return _PathForImages; }
            set { _PathForImages = value; }
        }

        #region Constructor
        /// <summary>
        /// Add and Export start disabled, and only EnableExportOptions turns them on, once an
        /// AddIedEvent or OpenFileEvent arrives. Nothing in this class disables them again.
        /// </summary>
        public StandardMenu()
        {
            InitializeComponent();
            MenuItemAdd.IsEnabled = false;
            MenuExport.IsEnabled = false;
            // Routes the Save item's command from this control, so command bindings declared here
            // or above it in the tree can handle it.
            MenuItemSave.CommandTarget = this;
            this.moduleManager = UnitySingleton.Container.Resolve<IModuleManager>();
            this.eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            this.eventAggregator.GetEvent<AppOptionsChanged>().Subscribe(GeneralOptionsChange);
            this.eventAggregator.GetEvent<AddIedEvent>().Subscribe(EnableExportOptions);
            this.eventAggregator.GetEvent<OpenFileEvent>().Subscribe(EnableExportOptions);
            this.eventAggregator.GetEvent<ReleaseMenuRecentConfigsEvent>().Subscribe(ReleaseMenuRecentConfigs);
        }
        #endregion

        /// <summary>
        /// Rebuilds the recent-configurations submenu from LastOpeningConfigs each time the event
        /// is published. Old items are cleared first, so entries are never duplicated.
        /// </summary>
        private void ReleaseMenuRecentConfigs(object dummy)
        {
           
            TracerScreen.WriteLine("+ReleaseMenuRecentConfigs()");
            List<RegOpenedConfig> configs;

            configs = LastOpeningConfigs.list_LastOpeningConfigs;

            MenuItemRecentConfigs.Items.Clear();

            int iMax;

            // With tracing on, every stored entry is listed. Otherwise the list is capped by
            // MaxRecentConfigs: with 12 stored and a cap of 5, only the first 5 appear. A cap of
            // zero or less gives iMax of zero or less, so no items are added.
            if (TracerScreen.enable)
                iMax = configs.Count;
            else
                iMax = Math.Min(ApplicationOptionsManager.Options.DinOpts.MaxRecentConfigs, configs.Count);

            for (int i = 0; i < iMax; i++)
            {
                RegOpenedConfig regConfig = configs[i];
                MenuItem newMenuItem = new MenuItem();
                if (TracerScreen.enable)
                    newMenuItem.Header = regConfig.t_last_opening.ToString("dd/MM/yy HH:mm:ss") + " " + regConfig.Path;
                else
                    newMenuItem.Header = regConfig.Path;
                // The Tag keeps the whole record so MenuItemRecentConfigs_Click can read its Path
                // back without parsing the header, which may carry a timestamp prefix.
                newMenuItem.Tag = regConfig;
                newMenuItem.Click += MenuItemRecentConfigs_Click;
                MenuItemRecentConfigs.Items.Add(newMenuItem);
            }
            // The submenu is disabled whenever it ended up with no items.
            if (iMax > 0)
                MenuItemRecentConfigs.IsEnabled = true;
            else
                MenuItemRecentConfigs.IsEnabled = false;

        }

        /// <summary>
        /// Opens a listed recent configuration directly by its stored path, once AvailableOpen has
        /// allowed it.
        /// </summary>
        private void MenuItemRecentConfigs_Click(object sender, RoutedEventArgs e)
        {
            RegOpenedConfig regOpenedConfig = ((MenuItem)e.Source).Tag as RegOpenedConfig;

            // OpenConf stays subscribed to EndOperationEvent while the save prompt in
            // AvailableOpen runs, so an EndOperationEvent published during that time calls
            // OpenConf. The Contains check keeps it from being subscribed twice.
            if (!eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                eventAggregator.GetEvent<EndOperationEvent>().Subscribe(OpenConf);


            if (AvailableOpen() == false)
                return;

            // Once opening is allowed, the subscription is dropped before the direct open, so
            // finishing the open cannot call OpenConf again.
            if (eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);


            ConfigToolCommons.Functions.SolutionFunctions.OpenConf(regOpenedConfig.Path);


            // Checked once more after the open returns, so the handler is not left attached.
            if (eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);

        }

        /// <summary>
        /// Same subscribe, prompt and unsubscribe sequence as the recent-configs handler, but it
        /// ends by showing the file dialog through OpenConf.
        /// </summary>
        private void MenuItem_Open_Click(object sender, RoutedEventArgs e)
        {

            if (!eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                eventAggregator.GetEvent<EndOperationEvent>().Subscribe(OpenConf);


            if (AvailableOpen() == false)
                return;

            if (eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);

            // Called directly with a null argument. OpenConf does not read its parameter; it
            // exists only to match the EndOperationEvent handler signature.
            OpenConf(null);

            if (eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);
        }

        /// <summary>
        /// Maps the answer of GlobalCommands.SaveIfConfigModified to whether the caller may open
        /// another configuration now. Only the YES and default branches remove the OpenConf
        /// subscription here. CANCEL returns false without touching it, and NO, OK and NONE return
        /// true, leaving removal to the caller.
        /// </summary>
        private bool AvailableOpen()
        {
            switch (GlobalCommands.SaveIfConfigModified())
            {
                case Constants.UserOptions.YES://Guardar config
                    eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);
                    return false; //cortar el proceso de salida
                case Constants.UserOptions.NO: //No guardar config
                    return true;
                case Constants.UserOptions.CANCEL:/* Cancelar proceso salida */
                    return false;
                case Constants.UserOptions.OK: /* Guardar icd y otros*/
                    return true; /* facilitar el script. No se usa esta parcela */
                case Constants.UserOptions.NONE: /* No guardar icd y otros */
                    return true; /* facilitar el script. No se usa esta parcela */
                default:
                    eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);
                    return false;
            }
        }

        /// <summary>
        /// Shows a single-selection open dialog and hands the chosen path to
        /// SolutionFunctions.OpenConf. Afterwards it removes itself from EndOperationEvent, so a
        /// run triggered by that event happens only once.
        /// </summary>
        private void OpenConf(ResultOpInfo res)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Constants.OpenFileFormats;
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;
            if (openFileDialog.ShowDialog() == true)
            {
                if (openFileDialog.CheckFileExists)
                {
                    SolutionFunctions.OpenConf(openFileDialog.FileName);

                    if (eventAggregator.GetEvent<EndOperationEvent>().Contains(OpenConf))
                        eventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(OpenConf);
                }
            }
        }

        /// <summary>
        /// Appends IEDs from one or more chosen files to the current configuration. Each file is
        /// dispatched by the type CheckFile derives from its name, and types not listed in the
        /// switch are skipped silently.
        /// </summary>
        private void MenuItem_AddIED_Click(object sender, RoutedEventArgs e)
        {

            ((sender as MenuItem).Parent as MenuItem).UpdateLayout();
            // The wait cursor is set before the dialog opens and cleared at the end, whether or
            // not files were chosen.
            Mouse.OverrideCursor = Cursors.Wait;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Constants.OpenFileFormats;
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == true)
            {
                string[] fileNames = openFileDialog.FileNames;
                if (fileNames.Length > 0)
                {
                    foreach (string filename in fileNames)
                    {

                        // ICF and IDF files share one append routine, IID and IIL share another,
                        // and CID and TCF each have their own.
                        switch (CheckFile.GetTypeFromFileName(filename))
                        {
                            case Constants.fileType.Icf:
                            case Constants.fileType.Idf:
                                SolutionFunctions.AppendIEDsFromICFIDF(filename);
                                break;
                            case Constants.fileType.Iid:
                            case Constants.fileType.Iil:
                                SolutionFunctions.OpenIIDFile(filename, true);
                                break;
                            case Constants.fileType.Cid:
                                SolutionFunctions.OpenCIDFile(filename, true, false, true);
                                break;
                            case Constants.fileType.Tcf:
                                SolutionFunctions.OpenTCFFile(filename, true);
                                break;
                        }

                    }
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("NoIEDSelected"), "", MessageBoxButton.OK, MessageBoxImage.Question);
                }
            }
            // Resolves the aggregator from the container again into a local variable that shadows
            // the field.
            IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // Published even when the dialog was cancelled. That also runs EnableExportOptions
            // through the constructor's subscription.
            eventAggregator.GetEvent<AddIedEvent>().Publish("AddIEDs");
            Mouse.OverrideCursor = null;
        }

        private void MenuItem_AddNewIED_Click(object sender, RoutedEventArgs e)
        {
            GlobalCommands.NewProjectFile(true);
        }

        private void MenuExportLegacyMode_Click(object sender, RoutedEventArgs e)
        {
            TracerScreen.WriteFunction();
            // The export window is modeless, so the menu stays usable while it is open. Its model
            // is restricted to export-only IED types.
            ExportImportVM model = new ExportImportVM(true, Constants.allowedIedTypes.onlyExportation);
            ventImportExportBuild export = new ventImportExportBuild(model);

            export.Show();
        }

        /// <summary>
        /// Gestiona la creación de los ficheros TCF.
        /// </summary>
        private void MenuCreateTCF_Click(object sender, RoutedEventArgs e)
        {
            TCFVM VM = new TCFVM(TCFVM.CREATE);
            TCFView view = new TCFView(VM);
            view.ShowDialog();
        }
        private void MenuUpdateTCF_Click(object sender, RoutedEventArgs e)
        {
            // The same view and model type as TCF creation, built in UPDATE mode, shown modally.
            TCFVM VM = new TCFVM(TCFVM.UPDATE);
            TCFView view = new TCFView(VM);
            view.ShowDialog();
        }

        private void MenuHelpAbout_Click(object sender, RoutedEventArgs e)
        {
            iToolVersion aboutWindow = new iToolVersion();
            aboutWindow.ShowDialog();
        }

        private void MenuItemBack_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the Back item keeps its space in the menu layout while
        /// invisible.
        /// </summary>
        private void MenuItemBack_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Imports a cfg file only when the import dialog reports an installed profile. Default
        /// images are copied to the temp directory before the dialog is shown.
        /// </summary>
        private void MenuImportCFG_Click(object sender, RoutedEventArgs e)
        {
            ventImportarCFG view = new ventImportarCFG();
            if (view.ExistePerfilUCS == true)   //hay perfil SCUP, si no no hay nada que hacer.-.
            {
                CYMEMEX_HMI_ImgMngr.CopyDefaultSIPCOImages2TempDir();
                if (view.ShowDialog() == true)
                {
                    try
                    {
                        // A failure to load LogicBuild is shown to the user, but the import still
                        // goes on and the event is published.
                        IModuleManager moduleManager = UnitySingleton.Container.Resolve<IModuleManager>();
                        moduleManager.LoadModule("LogicBuild");

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Excepción al intentar cargar el módulo LogicBuild. " + ex.Message);
                        ex.GetBaseException();
                    }
                    // Both a profile and a path are required before the ImportConfigEvent is
                    // built. Otherwise the user is told to select a profile.
                    if (!string.IsNullOrEmpty(view.Perfil) && !string.IsNullOrEmpty(view.Path))
                    {   /* en el .cfg no consta el tipo de IED hay que incluirlo manualmente */
                        ImportInfo importacaoCFG = new ImportInfo();
                        importacaoCFG.ConfigPath = view.Path;
                        importacaoCFG.IEDProfile = view.Perfil;
                        importacaoCFG.ImportType = "ImportCFG";
                        importacaoCFG.ImportSubType = "cfg";
                        eventAggregator.GetEvent<ImportConfigEvent>().Publish(importacaoCFG);
                    }
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("AProfileMustBeSelected"), UITextLookupConverter.Traduccion("Information"), MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("NoSCUProfilesInstalled") + " \n\r" + UITextLookupConverter.Traduccion("UnableToProceed"), UITextLookupConverter.Traduccion("Information"), MessageBoxButton.OK);
            }
        }

        private void MenuImportCID_Click(object sender, RoutedEventArgs e)
        {
            // Published even when no ICF is loaded or no IED is selected, in which case the
            // payload is null.
            eventAggregator.GetEvent<CIDImportEvent>().Publish(DataSource.ICF?.SelectedIED);
        }

        private void MenuImportPROCOME_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the CID import, this event is published only when an IED is selected.
            IED ied = DataSource.ICF?.SelectedIED;
            if (ied != null)
                eventAggregator.GetEvent<PROCOME2CPTImportEvent>().Publish(ied);
        }

        private void MenuItem_SaveConfigFiles(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<SaveConfigFilesEvent>().Publish(null);
        }

        private void MenuItem_Options(object sender, RoutedEventArgs e)
        {
            string ModuleOptionsName = Constants.ModuleOptionsName;
            // The module is loaded only if its assembly is found at RutaModulos\Name.dll. When it
            // is missing, the click does nothing and shows no message.
            if (File.Exists(Constants.RutaModulos + "\\" + ModuleOptionsName + ".dll"))
            {
                moduleManager.LoadModule(ModuleOptionsName);
                //le indico lo que ha de mostrar: 
                eventAggregator.GetEvent<ShowAppOptionsEvent>().Publish(ModuleOptionsName);
            }
        }

        private void MenuItem_OptionsDefault(object sender, RoutedEventArgs e)
        {
            string ModuleOptionsName = Constants.ModuleOptionsName;
            if (File.Exists(Constants.RutaModulos + "\\" + ModuleOptionsName + ".dll"))
            {
                moduleManager.LoadModule(ModuleOptionsName);
                // Same module check as the options item, but it publishes the load-default request
                // instead of the show request.
                eventAggregator.GetEvent<AppOptionsLoadDefault>().Publish(ModuleOptionsName);
            }
        }

        private void MenuItem_ConfigReport(object sender, RoutedEventArgs e)
        {
            // The report module receives the whole loaded ICF as its selected element, and the
            // view type tells it which visual to build.
            InfoSource infosource = new InfoSource();

            infosource.ModuleName = "EldeRo";
            infosource.SelectedElement = DataSource.ICF;
            infosource.VisualType = "ConfigReport";

            if (File.Exists(Constants.RutaModulos + "\\" + infosource.ModuleName + ".dll"))
            {
                moduleManager.LoadModule(infosource.ModuleName);
                eventAggregator.GetEvent<ConfigReportEvent>().Publish(infosource);
            }
        }

        private void MenuItem_ProfileInstaller(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<ProfileInstallerEvent>().Publish(null);
        }

        private void MenuItem_ConfigComparison(object sender, RoutedEventArgs e)
        {
            // No selected element is set, unlike the report; the comparison module gets only its
            // module and view names.
            InfoSource infosource = new InfoSource();

            infosource.ModuleName = "ConfigComparison";
            infosource.VisualType = "ConfigComparison";

            if (File.Exists(Constants.RutaModulos + "\\" + infosource.ModuleName + ".dll"))
            {
                moduleManager.LoadModule(infosource.ModuleName);
                eventAggregator.GetEvent<ConfCompareEvent>().Publish(infosource);
            }
        }

        private void MenuItem_IECModelling(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<IECModellingEvent>().Publish(DataSource.ICF?.SelectedIED);
        }

        private void MenuItem_CopyIEDFromICF(object sender, RoutedEventArgs e)
        {
            IED ied = DataSource.ICF?.SelectedIED;
            if (ied != null)
                eventAggregator.GetEvent<CallIEDCopierFromICFToICFEvent>().Publish(ied);
        }

        private void MenuItem_CommsManager(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<CommsManagerEvent>().Publish(null);
        }

        private void MenuItem_Wizards(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<WizardsEvent>().Publish(null);
        }

        private void MenuItem_GenerateMICS(object sender, RoutedEventArgs e)
        {
            MICSGenerator.GenerateMICS();
        }

        #region Estandarización
        /// <summary>
        /// Collapses a menu item when the application is unlicensed. It runs once per Loaded event,
        /// so a licence change later does not show the item again.
        /// </summary>
        private void MenuItemLicensedItemLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem mItem = sender as MenuItem;
                if (GlobalVariables.Licensed == false)
                {
                    mItem.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        private void MenuItemLang_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            string languageCode;
            // Holding Left Shift while opening the language submenu exports the translatable texts
            // to a chosen txt file instead of syncing the selection. The default name is passed by
            // reference, so the dialog can replace it.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                string fileName = "ApplicationTexts";
                if (CYMEMEXFileMngr.SaveAsDialog(ref fileName, ".txt", Constants.DialgoFileFormats_TXT))
                    TextsUsedInApplication.EnumerateTranslatableStrings(Constants.RutaModulos, fileName);
            }
            else
            {
                languageCode = (MainMenu.DataContext as ShellViewModel).Model.CurrentLanguageCode;

                // Marks only the item whose code equals the shell model's current language and
                // clears the rest.
                for (int i = 0; i < MenuItemLang.Items.Count; i++)
                {
                    if (((LanguagesViewModel)MenuItemLang.Items[i]).languageCode == languageCode)
                        ((LanguagesViewModel)MenuItemLang.Items[i]).IsSelected = true;
                    else
                        ((LanguagesViewModel)MenuItemLang.Items[i]).IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Before switching language, the options module is loaded if its assembly exists.
        /// </summary>
        private void MenuItem_Language_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                string ModuleOptionsName = Constants.ModuleOptionsName;
                if (File.Exists(Constants.RutaModulos + "\\" + ModuleOptionsName + ".dll"))
                {
                    moduleManager.LoadModule(ModuleOptionsName);
                }
                string languageCode = "";
                // The language is matched by its displayed name. If no name matches, languageCode stays empty
                // and that is what gets assigned.
                string languageName = ((MenuItem)sender).Header.ToString();


                // Non-matching entries are deselected, while the matching one gets its code taken
                // rather than IsSelected set. If two entries share a name, the last one wins.
                for (int i = 0; i < MenuItemLang.Items.Count; i++)
                {
                    if (((LanguagesViewModel)MenuItemLang.Items[i]).languageName == languageName)
                        languageCode = ((LanguagesViewModel)MenuItemLang.Items[i]).languageCode;
                    else
                        ((LanguagesViewModel)MenuItemLang.Items[i]).IsSelected = false;
                }
                ((MenuItem)e.Source).IsChecked = true;

                // Setting the code on the shell model is what applies the new language. The
                // clicked item was checked just before.
                shellViewModel = (MainMenu.DataContext as ShellViewModel);
                shellViewModel.Model.CurrentLanguageCode = languageCode;
            }
        }
        private void ClickErrorList(object sender, RoutedEventArgs e)
        {
            // The error list window is modeless and kept on top. Whether developer output is shown
            // follows the current option.
            ventSacarErrores AW = new ventSacarErrores(ApplicationOptionsManager.Options.DinOpts.ShowDeveloperOutput);
            AW.Topmost = true;
            AW.Show();
        }

        private void ClickSaveConsole(object sender, RoutedEventArgs e)
        {
            string fileName = "";
            // Starts with an empty suggested name. The dialog fills fileName by reference when the
            // user confirms.
            if (CYMEMEXFileMngr.SaveAsDialog(ref fileName, ".txt", Constants.DialgoFileFormats_TXT))
            {
                try
                {
                    CentralConsoleAndErrorManager.CopiarConsola(fileName);
                }
                catch (Exception ex)
                {
                    // A failure is reported twice: the exception text goes to the developer
                    // channel, and a translated message goes to the user.
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("SacarListaErrores - ClickSave - Excepcion : " + ex.Message);
                    CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("FailedToSaveErrorList"));
                }
            }
        }

        private void MenuItem_LaunchZIVercomplus(object sender, RoutedEventArgs e)
        {
            InfoSource infosource = new InfoSource();

            // Unlike the option-based items, the module is loaded without checking that its
            // assembly exists. Any exception from loading or publishing is turned into a user
            // error.
            infosource.ModuleName = "PriraVia";
            infosource.SelectedElement = null;
            infosource.VisualType = string.Empty;
            infosource.SelectedElementDetail = string.Empty;
            try
            {
                moduleManager.LoadModule(infosource.ModuleName);
                eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Publish(infosource);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("FailedToLaunchZIVercomplus") + " : " + ex.Message);
            }
        }

        private void MenuItem_Translate(object sender, RoutedEventArgs e)
        {
            eventAggregator.GetEvent<TranslateEvent>().Publish(null);
        }

        /// <summary>
        /// The payload is ignored, so one handler can serve both AddIedEvent and OpenFileEvent.
        /// </summary>
        private void EnableExportOptions(object a)
        {
            MenuItemAdd.IsEnabled = true;
            MenuExport.IsEnabled = true;
        }

        /// <summary>
        /// Runs on each options change. Each SetBinding replaces the item's previous Visibility
        /// binding, so repeated calls do not stack bindings. The four items follow their flags on
        /// DinOpts through the bool-to-visibility converter.
        /// </summary>
        private void GeneralOptionsChange(object a)
        {
            Binding visibilityUncompressedItemSaveAsBinding = new Binding("ShowSaveUncompressed");
            visibilityUncompressedItemSaveAsBinding.Mode = BindingMode.OneWay;
            visibilityUncompressedItemSaveAsBinding.Converter = new bool2VisibilityConverter();
            visibilityUncompressedItemSaveAsBinding.Source = ApplicationOptionsManager.Options.DinOpts;
            MenuUnCompItemSaveAs.SetBinding(MenuItem.VisibilityProperty, visibilityUncompressedItemSaveAsBinding);

            Binding visibilityTextEditor = new Binding("ShowGestionTextos");
            visibilityTextEditor.Mode = BindingMode.OneWay;
            visibilityTextEditor.Converter = new bool2VisibilityConverter();
            visibilityTextEditor.Source = ApplicationOptionsManager.Options.DinOpts;
            MenuGestionTextos.SetBinding(MenuItem.VisibilityProperty, visibilityTextEditor);

            Binding visibilityTranslate = new Binding("ShowGestionTranslate");
            visibilityTranslate.Mode = BindingMode.OneWay;
            visibilityTranslate.Converter = new bool2VisibilityConverter();
            visibilityTranslate.Source = ApplicationOptionsManager.Options.DinOpts;
            MenuItemTranslate.SetBinding(MenuItem.VisibilityProperty, visibilityTranslate);

            Binding visibilitySaveCIDWithoutPrivates = new Binding("ShowSaveCIDWithoutPrivateNodes");
            visibilitySaveCIDWithoutPrivates.Mode = BindingMode.OneWay;
            visibilitySaveCIDWithoutPrivates.Converter = new bool2VisibilityConverter();
            visibilitySaveCIDWithoutPrivates.Source = ApplicationOptionsManager.Options.DinOpts;
            MenuItemSaveCIDWithoutPrivates.SetBinding(MenuItem.VisibilityProperty, visibilitySaveCIDWithoutPrivates);

            var fuente = ApplicationOptionsManager.AppOptionsManager.GetOptionValue("INTERFACE_FONT");
            // A font value wrapped in "--" at both ends is treated as no font and replaced by an
            // empty string; for example "--x--" becomes "".
            if ((fuente.StartsWith("--") && fuente.EndsWith("--")))
                fuente = "";
            FontFamily myfont = new FontFamily(fuente);
            MainMenu.FontFamily = myfont;
            fuente = ApplicationOptionsManager.AppOptionsManager.GetOptionValue("INTERFACE_FONT_SIZE");
            // An empty size leaves the menu font size unchanged. Otherwise the parsed number is
            // cast to int, which drops any fraction.
            if (fuente.Length > 0)
                MainMenu.FontSize = (int)TextOperators.ParseaNumero(fuente);
        }

        public static void DumpFile2CanvasAsText(Canvas canvDest, string FileName)
        {
            StreamReader file;
            int iLinea = 0;
            bool bHasVersionInfo = false;
            string linea;
            TextBlock text;
            try
            {
                file = new StreamReader(File.OpenRead(FileName));

                do
                {
                    iLinea++;
                    linea = file.ReadLine();

                    // For any other line, continue jumps to the do-while condition, so reaching
                    // end of file (linea null) still ends the loop.
                    switch (iLinea)
                    {
                        case 4:
                        case 10:
                        case 12:
                            break;
                        default:
                            continue;
                    }
                    text = new TextBlock();
                    text.Foreground = Brushes.DarkBlue;
                    text.FontFamily = new FontFamily("Courier New");
                    text.FontSize = 11;
                    canvDest.Children.Add(text);
                    Canvas.SetLeft(text, 20);
                    switch (iLinea)
                    {
                        case 4:
                            text.Text = "SVN Version  : " + linea;
                            Canvas.SetTop(text, 20);
                            break;
                        case 10:
                            // Replaces every Z and T with a space and then cuts at the first dot.
                            // For example, "aTb.cZ" becomes "a b.c " and then "a b".
                            string aux = linea.Replace('Z', ' ');
                            linea = aux.Replace('T', ' ');
                            int i = linea.IndexOf('.');
                            aux = linea.Substring(0, i);
                            text.Text = "Revision Date: " + aux + " (GMT)";
                            Canvas.SetTop(text, 50);
                            break;
                        case 12:
                            text.Text = "Author       : " + linea;
                            Canvas.SetTop(text, 80);
                            bHasVersionInfo = true;
                            break;
                    }

                } while ((linea != null) && (bHasVersionInfo == false));
                file.Close();
            }
            catch (Exception ex)
            {
                // Any exception from opening or reading the file is shown in a message box and the
                // method returns. Labels already added to the canvas stay there.
                MessageBox.Show(Application.Current.MainWindow, ex.Message, "linea = null");
                return;
            }
        }
    }
}

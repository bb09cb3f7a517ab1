/*
 * A Prism module that shows IEC configuration editors in the "DocumentRegion" and switches them as
 * the user selects elements. The constructor takes its services from the shared UnitySingleton
 * container and subscribes to two selection events and a language event. Initialize must run
 * before any of those events are published, because the handlers use the region, view and view
 * model it creates. Both selection events reach CheckIfIECDataSelected. That method reads the
 * InfoSource and either sets MainViewModel.FloatingWindowDataContext for a floating editor or sets
 * SelectedVM and activates the main view. It also stores the selected device in the static
 * MainViewModel.IED.
 */
using System;
using System.Collections.Generic;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators;
using IECConfig.ViewModels;
using IECConfig.Views;
using IECDynamicModel.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using Cymemex.Common.Infrastructure.UIHelpers;
using System.Windows;

namespace IECConfig
{
    [Module(ModuleName = "IECConfig")]
    public class IECConfigModule : IModule, IModulePresentation
    {
        /// <summary>
        /// Used as the key for the IModulePresentation and IView registrations and as the view's
        /// name in the region. An InfoSource carrying this name takes the second branch of
        /// CheckIfIECDataSelected.
        /// </summary>
        private const string ModuleName = "IECConfig";

        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private IRegion mainRegion;
        private MainView mainView;
        private ViewModels.MainViewModel mainViewModel;

        public IECConfigModule()
        {
            container = UnitySingleton.Container;
            eventAggregator = container.Resolve<IEventAggregator>();
            regionManager = container.Resolve<IRegionManager>();

            // Subscribe to events
            eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(CheckIfIECDataSelected);
            // Both selection events share one handler, which branches on InfoSource.ModuleName, so
            // one event type can carry selections from either module.
            eventAggregator.GetEvent<IECObjectConfigEvent>().Subscribe(CheckIfIECDataSelected);
            eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(LanguageChanged);
        }

        #region IModule Members

        public void Initialize()
        {
            try
            {
                // The Regions indexer throws KeyNotFoundException when no region has this name. It
                // is rethrown as a UserMessageException so the cause reaches the user.
                mainRegion = regionManager.Regions["DocumentRegion"];
            }
            catch (KeyNotFoundException ex)
            {
                throw new UserMessageException("DocumentRegion region was not found.", ex);
            }

            // Register view
            container.RegisterInstance<IModulePresentation>(ModuleName, this);
            // ContainerControlledLifetimeManager gives one instance per container for this named
            // IView registration.
            container.RegisterType<IView, MainView>(ModuleName, new ContainerControlledLifetimeManager());

            // One view model and view live for the module's lifetime. Later selections only
            // replace their SelectedVM or FloatingWindowDataContext.
            mainViewModel = new ViewModels.MainViewModel();
            mainView = new MainView(mainViewModel);

            // Add the view with the region manager.
            mainRegion.Add(mainView, ModuleName);
        }

        /// <summary>
        /// The handler ignores InfoSource values whose ModuleName matches neither branch.
        /// </summary>
        public void CheckIfIECDataSelected(InfoSource infoSource)
        {
            object selectedElement = infoSource.SelectedElement;

            if (infoSource.ModuleName == "IECDynamicModelModule")
            {
                // This is a static field shared by every MainViewModel user. It is overwritten on
                // each event from this source, and it becomes null when SelectedElementDetail is
                // not an IED.
                ViewModels.MainViewModel.IED = infoSource.SelectedElementDetail as IED;

                // These checks are separate ifs, not an else chain. If an element matched more
                // than one type, the last matching branch would set the floating window content.
                if (selectedElement is tAccessPoint)
                    mainViewModel.FloatingWindowDataContext = new ViewModels.AccessPointVM(selectedElement as tAccessPoint);

                if (selectedElement is IECDynamicModel.ViewModels.LDeviceVM)
                    mainViewModel.FloatingWindowDataContext = new ViewModels.LDeviceVM(selectedElement as IECDynamicModel.ViewModels.LDeviceVM);

                if (selectedElement is IECDynamicModel.ViewModels.DOVM)
                {
                    // A DO whose user CDC id is "Beh_CDC" gets the BehDOVM editor. Every other DO
                    // gets DOIVM.
                    if ((selectedElement as IECDynamicModel.ViewModels.DOVM).UserCDC.id == "Beh_CDC")
                        mainViewModel.FloatingWindowDataContext = new BehDOVM(selectedElement as IECDynamicModel.ViewModels.DOVM);
                    else
                        mainViewModel.FloatingWindowDataContext = new DOIVM(selectedElement as IECDynamicModel.ViewModels.DOVM);
                }

                // Data sets open in the main view rather than the floating window, so the region
                // is activated here.
                if (selectedElement is IECDynamicModel.ViewModels.DataSetVM)
                {
                    var dataSet = selectedElement as IECDynamicModel.ViewModels.DataSetVM;
                    // This assumes the data set's LN has an LDeviceVM as its parent, because
                    // ld.Model is read without a null check.
                    var ld = dataSet.parentLN.Parent as IECDynamicModel.ViewModels.LDeviceVM;

                    mainViewModel.SelectedVM = new ViewModels.DataSetVM(dataSet.Model, ld.Model, dataSet.parentLN.Model);
                    mainRegion.Activate(mainView);
                }
            }

            if (infoSource.ModuleName == "IECConfig")
            {
                // Three selection kinds are tried in turn: IECElementVM, then GenericElementVM,
                // then GenericElementGroupVM.
                IECElementVM selectedElementVM = infoSource.SelectedElement as IECElementVM;

                if (selectedElementVM != null)
                {
                    ViewModels.MainViewModel.IED = selectedElementVM.Group.ParentIED;

                    object element = selectedElementVM.Element;

                    // The element's runtime type picks the editor. For a type not listed here,
                    // SelectedVM stays unchanged while IED is still updated. For GSE controls, an
                    // LN that is not a tLN0 is passed as null.
                    if (element is tDataSet)
                        mainViewModel.SelectedVM = new ViewModels.DataSetVM(selectedElementVM);

                    else if (element is tReportControl)
                        mainViewModel.SelectedVM = new ReportControlVM(element as tReportControl,
                            selectedElementVM.LN);

                    else if (element is tGSEControl)
                        mainViewModel.SelectedVM = new ViewModels.GSEControlVM(element as tGSEControl,
                            selectedElementVM.LD, selectedElementVM.LN as tLN0);

                    else if (element is tSampledValueControl)
                        mainViewModel.SelectedVM = new SampledValueControlVM(element as tSampledValueControl,
                            selectedElementVM.LD);

                    else if (element is tLogControl)
                        mainViewModel.SelectedVM = new LogControlVM(element as tLogControl,
                            selectedElementVM.LD, selectedElementVM.LN);

                    else if (element is tSettingControl)
                        mainViewModel.SelectedVM = new SettingControlVM(element as tSettingControl,
                            selectedElementVM.LN);
                }

                else if (infoSource.SelectedElement is GenericElementVM)
                {
                    var selectedGenericVM = infoSource.SelectedElement as GenericElementVM;
                    ViewModels.MainViewModel.IED = selectedGenericVM.Group.ParentIED;

                    // Only MeasGroup elements get an editor. Other generic elements leave
                    // SelectedVM as it was.
                    if (selectedGenericVM.Element is MeasGroup)
                        mainViewModel.SelectedVM = new MeasGroupVM(selectedGenericVM);
                }

                else if (infoSource.SelectedElement is GenericElementGroupVM)
                {
                    var selectedGroupVM = infoSource.SelectedElement as GenericElementGroupVM;
                    IED ied = selectedGroupVM.ParentIED;
                    // The CF editors below receive the first tIED of the related SCL, so the SCL
                    // must contain at least one IED.
                    tIED scl = ied.RelatedSCL.IED[0];
                    ViewModels.MainViewModel.IED = ied;

                    // The group Id chooses the editor. For example, "GOOSEsIN" and "SMVIN" both
                    // use InputGoosesMainVM and differ only by LNodeUsages. An unknown Id shows
                    // the group view model itself.
                    switch (selectedGroupVM.Id)
                    {
                        case "SubNetworks": mainViewModel.SelectedVM = new SubNetWorksVM(ied); break;
                        case "AccessPoints": mainViewModel.SelectedVM = new CommunicationSettingsVM(ied); break;
                        case "PublisherInfo": mainViewModel.SelectedVM = new PublisherConnectedAPsVM(ied); break;
                        case "AnalogData": mainViewModel.SelectedVM = new CFVM(scl, CFType.AnalogData, selectedGroupVM.Desc); break;
                        case "CmdData": mainViewModel.SelectedVM = new CFVM(scl, CFType.CmdData, selectedGroupVM.Desc); break;
                        case "Energy": mainViewModel.SelectedVM = new CFVM(scl, CFType.EnergyData, selectedGroupVM.Desc); break;
                        case "GOOSEsIN": mainViewModel.SelectedVM = new InputGoosesMainVM(ied, LNodeUsages.Goose); break;
                        case "MapInternal": mainViewModel.SelectedVM = new MapInternalMainVM(ied); break;
                        case "SMVIN": mainViewModel.SelectedVM = new InputGoosesMainVM(ied, LNodeUsages.SampledVal); break;
                        case "SoEGeneral": mainViewModel.SelectedVM = new GeneralVM(ied.SoE_FR.General); break;
                        case "SoESyslog": mainViewModel.SelectedVM = new SyslogVM(ied.SoE_FR.Syslog); break;
                        case "SoESignals": mainViewModel.SelectedVM = new SignalsVM(ied.SoE_FR); break;
                        default: mainViewModel.SelectedVM = selectedGroupVM; break;
                    }
                }

                // The view is activated for every event from this module, even when no branch
                // changed SelectedVM.
                mainRegion.Activate(mainView);
            }
        }

        /// <summary>
        /// The event payload is ignored. The bindings are refreshed through InvokeIfRequired on the
        /// application dispatcher at Normal priority.
        /// </summary>
        private void LanguageChanged(object ko)
        {
            Dispatcher dispatcher = GlobalVariables.GetAppDispatcher();
            dispatcher.InvokeIfRequired(() => { mainView.RefreshBindings(); }, DispatcherPriority.Normal);
        }
        #endregion

        #region IModulePresentation implementation
        public object View
        {
            // Returns the mainView placed in the region, which selections update.
            get { return mainView; }
        }
        #endregion
    }
}

/*
 * View model behind the navigation pane. It resolves the event aggregator, module controller and
 * region manager from the Unity singleton. SelectModule takes an InfoSource built by the view and
 * first asks the module controller to display the named module. It then publishes the same
 * InfoSource on ICFSectionViewChangeEvent. A null or empty module name is reported to the central
 * error manager as a non-critical error, and then nothing is displayed or published.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.ICFDataManager.Models;

namespace Cymemex.ConfigTool.NavigationPane.ViewModels
{
    class NavigationPaneViewModel : ViewModelBase
    {
        #region Private Members

        private readonly IEventAggregator eventAggregator;
        private readonly IModuleController moduleController;
        private readonly IRegionManager regionManager;
        public string CurrentModuleName { get; private set; }
        public ProjectElementsTreeViewModel _treeViewModel;
        public IEDListViewModel _IEDListViewModel;
        IRegion navigationRegion;
        #endregion Private Members
        public NavigationPaneViewModel()
        {
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            moduleController = UnitySingleton.Container.Resolve<IModuleController>();
            regionManager = UnitySingleton.Container.Resolve<IRegionManager>();
            // The Regions indexer throws when NavigationRegion is not registered, so the shell
            // must define that region before this view model is created.
            navigationRegion = regionManager.Regions["NavigationRegion"];
        }
        public ProjectElementsTreeViewModel TreeViewModel
        {
            get
            {
                return this._treeViewModel;
            }
            set
            {
                this._treeViewModel = value;
            }
        }
        public IEDListViewModel IEDListViewModel
        {
            get
            {
                return this._IEDListViewModel;
            }
            set
            {
                this._IEDListViewModel = value;
            }
        }
        public void OnOpenFileSelected(string FileToOpen)
        {
        }

        public void SelectModule(InfoSource infoModule)
        {
            if (CanSelectModule(infoModule.ModuleName))
            {
                
                // The name is set after DisplayModule has run and before publishing, so anything
                // that reads it during the event already sees the new module.
                this.CurrentModuleName = infoModule.ModuleName;
                this.eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Publish(infoModule);
            }
        }
        /// <summary>
        /// Besides checking, this performs the display: a non-empty name is passed to DisplayModule
        /// before true is returned.
        /// </summary>
        private bool CanSelectModule(string moduleName)
        {
            if (string.IsNullOrEmpty(moduleName))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR,
                            CentralConsoleAndErrorManager.ErrorDetails.NOT_CRITICAL,
                            "Nombre del módulo a cargar vacío", null);
                return false;
            }
            moduleController.DisplayModule(moduleName);
            return true;
        }

    }
}

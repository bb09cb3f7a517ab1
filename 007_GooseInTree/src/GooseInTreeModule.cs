/*
 * Runs a Prism module that shows an IED's goose/sampled-value input controls and its logical nodes
 * in the "CIDDataRegion" region. The constructor takes its services from a singleton container and
 * subscribes to navigation and data events. Initialize must run before any of those events arrive,
 * because the handlers use the view model and region that Initialize creates. Initialize builds
 * one MainViewModel, hands it to both views and adds both views to the region. Navigation events
 * go through ActivateView, which picks the IED, sets the goose/SMV flag and activates one view. A
 * new SCD loads the data and selects the first IED, and a data-change event clears the IED list.
 */
using GooseInTree.ViewModels;
using GooseInTree.Views;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace GooseInTree
{
    /// <summary>
    /// A module for displaying Goose-In Elements
    /// In addition: Loads ICF data
    /// </summary>
    [Module(ModuleName = "GooseInTree")]
    public class GooseInTreeModule : IModule, IModulePresentation
    {
        /// <summary>
        /// The container service
        /// </summary>
        private readonly IUnityContainer container;

        /// <summary>
        /// The region manager service.
        /// </summary>
        private readonly IRegionManager regionManager;

        /// <summary>
        /// The region that holds CID data representations.
        /// </summary>
        private IRegion documentRegion;

        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Created in Initialize and shared by both views, so a selection set here is seen by
        /// whichever view is active.
        /// </summary>
        private MainViewModel mainViewModel;

        private GooseInView gooseInView;
        private LNodesView lnView;
        #region IModulePresentation

        /// <summary>
        /// Gets the main view of this module
        /// </summary>
        public object View
        {
            // Returns null until Initialize has created the view.
            get { return gooseInView; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GooseInTreeModule()
        {
            // The module takes a parameterless constructor, so its services come from the
            // singleton container instead of constructor injection.
            this.container = UnitySingleton.Container;
            this.eventAggregator = container.Resolve<IEventAggregator>();
            this.regionManager = container.Resolve<IRegionManager>();
            this.eventAggregator.GetEvent<CallGooseInTreeEvent>().Subscribe(ActivateModule);
            // Section-view changes and IEC object configuration events take the same path through
            // ActivateView.
            this.eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(ICFSectionViewChanged);
            this.eventAggregator.GetEvent<IECObjectConfigEvent>().Subscribe(ICFSectionViewChanged);
            this.eventAggregator.GetEvent<NewSCDEvent>().Subscribe(ActivateGoosein);
            this.eventAggregator.GetEvent<ICFDataChanged>().Subscribe(ResetTree);
        }

        /// <summary>
        /// Initialize the module
        /// </summary>
        public void Initialize()
        {
            // Get a reference to the regions.
            try
            {
                // The indexer throws KeyNotFoundException for an unknown region name, which is
                // rethrown as a message for the user.
                documentRegion = regionManager.Regions["CIDDataRegion"];
            }
            catch (KeyNotFoundException e)
            {
                throw new UserMessageException("CIDDataRegion region was not found.", e);
            }
            // Register this module in the container
            container.RegisterInstance<IModulePresentation>("GooseInTree", this);
            // The logical-nodes tree's name maps to a presentation whose View is the logical-nodes
            // view.
            container.RegisterInstance<IModulePresentation>("LNodesTree", new LNodesPresentation(this));
            // Register the view
            mainViewModel = new MainViewModel();
            this.gooseInView = new GooseInView(mainViewModel);
            this.lnView = new LNodesView(mainViewModel);
            // These register the view types under the same names with a single-instance lifetime;
            // they are separate from the two instances built above.
            container.RegisterType<IView, GooseInView>("GooseInTree", new ContainerControlledLifetimeManager());
            container.RegisterType<IView, LNodesView>("LNodesTree", new ContainerControlledLifetimeManager());
            // Create the view and add it to the document region
            this.documentRegion.Add(gooseInView, "GooseInTree");
            // Both views sit in one region, and Activate chooses which of them is shown.
            this.documentRegion.Add(lnView, "LNodesTree");
        }

        /// <summary>
        /// The SCL is reloaded even when the parameter is neither a DataUnit nor an INavTreeChild
        /// and no view changes.
        /// </summary>
        public void ActivateModule(object param)
        {
            mainViewModel.LoadSCL();
            ActivateView(param);
        }

        private void ICFSectionViewChanged(InfoSource infoSource)
        {
            // A selection that is not an INavTreeChild becomes null here and takes ActivateView's
            // early return.
            ActivateView(infoSource.SelectedElement as INavTreeChild);
        }

        private void ActivateView(object element)
        {
            // Cleared first so that a selection matching no case, the report group included,
            // leaves the flag unset instead of stale.
            mainViewModel.IsGooseSelected = null;
            if(element is DataUnit du)
            {
                // Uses the unit's IED ancestor, or the unit itself when it is an IED and has no
                // IED parent.
                mainViewModel.SelectedIED = du.GetParent<IED>() ?? du as IED;
                if(du != null && mainViewModel.SelectedIED != null)
                {
                    if(du.Id == "GOOSEsIN" || du.Name == "GOOSEsINRefGrp" || du.Name == "GOOSEINRefGrp")
                    {
                        documentRegion.Activate(gooseInView);
                        mainViewModel.IsGooseSelected = true;
                    }

                    // The logical-nodes view opens for the report group or a direct child of it,
                    // and only for an edition 2 IED.
                    if((du.Id == "ReportCtrlBlockRefGrp" || du.Parent.Id == "ReportCtrlBlockRefGrp") && MainViewModel.SelectedIEDIsEd2)
                    {
                        documentRegion.Activate(lnView);
                    }
                }
            }
            else if(element is INavTreeChild nav)
            {
                mainViewModel.SelectedIED = nav.ParentIED;
                
                // For example, "GOOSEsIN" shows the input view with the flag true, "SMVIN" shows
                // the same view with it false, and "ReportCtrlBlockRefGrp" shows the logical-nodes
                // view with the flag left null.
                if (nav.Id == "GOOSEsIN")
                {
                    // GooseIn
                    mainViewModel.IsGooseSelected = true;
                    documentRegion.Activate(gooseInView);
                }
                else if (nav.Id == "SMVIN")
                {
                    // SMVIn
                    mainViewModel.IsGooseSelected = false;
                    documentRegion.Activate(gooseInView);
                }
                else if (nav.Id == "ReportCtrlBlockRefGrp")
                {
                    documentRegion.Activate(lnView);
                }
            }
            else
            {
                // Returns before SetLDevices, so the selected IED and its devices keep their old
                // values.
                return;
            }
            // Runs after SelectedIED is set, so the devices belong to the newly chosen IED.
            mainViewModel.SetLDevices();
        }

        private void ActivateGoosein(object param)
        {
            var scl = param as SCL;
            mainViewModel.LoadSCL(scl);
            // The first IED is taken from DataSource.ICF, not from the SCL object passed in.
            documentRegion.Activate(gooseInView);
            // The first IED is selected after loading. An ICF with no IEDs selects none.
            mainViewModel.SelectedIED = DataSource.ICF.IEDs.FirstOrDefault();
        }

        private void ResetTree(object obj)
        {
            // The event's argument is ignored.
            mainViewModel.IEDs = null;
        }

        /// <summary>
        /// The presentation registered under "LNodesTree".
        /// </summary>
        private class LNodesPresentation : IModulePresentation
        {
            private readonly GooseInTreeModule module;

            public LNodesPresentation(GooseInTreeModule module)
            {
                this.module = module;
            }

            public object View
            {
                // Reads the field on each access, so it stays null until Initialize has run.
                get { return module.lnView; }
            }
        }
    }
}

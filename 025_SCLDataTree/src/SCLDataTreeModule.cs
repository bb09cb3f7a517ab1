using IECConfig.ViewModels;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;
using SCLDataTree.ViewModels;
using MainViewModel = SCLDataTree.ViewModels.MainViewModel;

namespace SCLDataTree
{
    /// <summary>
    /// Module which shows the SCL data tree of the selected IED.
    /// </summary>
    [Module(ModuleName = "SCLDataTree")]
    public class SCLDataTreeModule : IModule, IModulePresentation
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private IRegion documentRegion;
        private MainViewModel mainViewModel;
        private Views.MainView mainView;

        /// <summary>
        /// Resolves the required services and subscribes to the selection and refresh events.
        /// </summary>
        public SCLDataTreeModule()
        {
            // The container is taken from the static singleton and not injected, because the
            // constructor has no parameters.
            container = UnitySingleton.Container;
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            regionManager = UnitySingleton.Container.Resolve<IRegionManager>();

            // Both events share one handler. Any change of section or object selection
            // re-evaluates what the tree shows.
            eventAggregator.GetEvent<ICFSectionViewChangeEvent>().Subscribe(CheckIfDataSetOrGLOGSelected);
            eventAggregator.GetEvent<IECObjectConfigEvent>().Subscribe(CheckIfDataSetOrGLOGSelected);
            eventAggregator.GetEvent<IECDataRefreshEvent>().Subscribe(RefreshIECData);
        }
        /// <summary>
        /// Initialize presenter and view.
        /// </summary>
        public void Initialize()
        {
            try
            {
                documentRegion = regionManager.Regions["CIDDataRegion"];
            }
            catch (KeyNotFoundException e)
            {
                // A missing region is turned into a message for the user instead of a bare lookup
                // failure.
                throw new UserMessageException("CIDDataRegion region was not found.", e);
            }

            // Other parts look this module up by the name "SCLDataTree". The name must match the
            // one used for the view registration and the region entry.
            container.RegisterInstance<IModulePresentation>("SCLDataTree", this);

            mainViewModel = new MainViewModel();
            mainView = new Views.MainView(mainViewModel);
            
            // The registration is container-controlled, so View resolves one shared instance of
            // the view. That instance is the mainView added to the region below.
            container.RegisterInstance<IView>("SCLDataTree", mainView, new ContainerControlledLifetimeManager());

            documentRegion.Add(mainView, "SCLDataTree");
        }
        /// <summary>
        /// Checks What kind of data unit is currently selected.
        /// Dependent on this data this methods calcs the necessary parameters to LoadSCL and calls this method.
        /// If no element is selected or the current selection leads to lack of the parameters, the displayed tree is cleared.
        /// </summary>
        /// <param name="infoSource">Object containing the currently selected item</param>
        public void CheckIfDataSetOrGLOGSelected(InfoSource infoSource)
        {
            // All three stay null unless a branch fills them. A null allowedFCs at the end clears
            // the tree, and a null allowedDAs means no filtering at data-attribute level.
            IED sourceIED = default;
            IEnumerable<tFCEnum> allowedFCs = default;
            Dictionary<string, string[]> allowedDAs = default;
            if (infoSource.SelectedElement is DataUnit selectedDataUnit)
            {
                // The selection may be the reference group itself or any element below it, so the
                // nearest ReferenceGroup ancestor is used.
                ReferenceGroup referenceGroup = selectedDataUnit as ReferenceGroup ?? selectedDataUnit.GetParent<ReferenceGroup>();
                // Only groups whose stereotype starts with "tDataSets" or contains "tGLOG_IRV"
                // qualify. A group whose parent has a "tGLOG_IRV" stereotype also qualifies.
                if (referenceGroup is not null && ((!string.IsNullOrEmpty(referenceGroup.Stereotype)
                    && (referenceGroup.Stereotype.StartsWith("tDataSets") || referenceGroup.Stereotype.Contains("tGLOG_IRV")))
                    || (referenceGroup.Parent is not null && !string.IsNullOrEmpty(referenceGroup.Parent.Stereotype) 
                        && referenceGroup.Parent.Stereotype.Contains("tGLOG_IRV"))))
                {
                    sourceIED = selectedDataUnit.GetParent<IED>();
                    allowedFCs = sourceIED.GetAllowedFCsForDataSets();
                }
            }
            else if (infoSource.SelectedElement is GenericElementVM)
            {
                var genericElement = infoSource.SelectedElement as GenericElementVM;
                if (genericElement is not null)
                {
                    sourceIED = genericElement.Group.iecInfo.ParentIED;

                    if (genericElement.Element is tDataSet)
                    {
                        allowedFCs = sourceIED.GetAllowedFCsForDataSets();
                    }
                    else if (genericElement.Element is MeasGroup)
                    {
                        // Measurement groups use the fixed measurement FC list and data-attribute
                        // filter, not the IED's data-set FCs.
                        allowedFCs = XNamesSOE.ValidMeasFC;
                        allowedDAs = XNamesSOE.ValidMeasDAs;
                    }
                }
            }
            else if (infoSource.SelectedElement is GenericElementGroupVM)
            {
                var genericElementGroup = infoSource.SelectedElement as GenericElementGroupVM;
                // Only the group with the Id "SoESignals" fills the tree. Every other element
                // group clears it.
                if (genericElementGroup.Id == "SoESignals")
                {
                    sourceIED = genericElementGroup.ParentIED;
                    allowedFCs = XNamesSOE.ValidSignalsFC;
                    allowedDAs = XNamesSOE.ValidSignalDAs;
                }
            }

            if (sourceIED is not null && allowedFCs is not null)
            {
                mainViewModel.LoadSCL(sourceIED, allowedFCs, allowedDAs);
                // The region is activated only after the tree is loaded, so the view comes to the
                // front with its new content.
                documentRegion.Activate(mainView);
            }
            else
            {
                mainViewModel.ClearData();
            }
        }

        private void RefreshIECData(object obj)
        {
            if (MainViewModel.SCL is not null)
            {
                // The tree is rebuilt from the first IED in the loaded SCL, whatever IED was
                // selected before. Nothing happens while no SCL is loaded.
                mainViewModel.IED = new IEDVM(MainViewModel.SCL.IED[0]);
            }
        }

        /// <summary>
        /// Gets MainView.
        /// </summary>
        public object View
        {
            get { return container.Resolve<IView>("SCLDataTree"); }
        }
    }
}

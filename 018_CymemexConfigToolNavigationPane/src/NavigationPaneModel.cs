/*
 * Prism module named NavigationPane that puts the navigation pane view into the shell's
 * NavigationRegion and activates it there. The constructor takes the container, event aggregator
 * and region manager from the shared Unity singleton and looks up DocumentRegion. Initialize then
 * looks up NavigationRegion and turns a missing region into a UserMessageException. It builds a
 * NavigationPaneView, registers that type under the IView name "NavigationPaneView", and adds and
 * activates the view in the region.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using Cymemex.ConfigTool.NavigationPane.ViewModels;
using Cymemex.ConfigTool.NavigationPane.Views;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Microsoft.Practices.Prism.Events;
using Cymemex.Common.Infrastructure.Interfaces;
using System.Reflection;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;


namespace Cymemex.ConfigTool.NavigationPane
{
    [Module(ModuleName = "NavigationPane")]
    public class NavigationPaneModel : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        IRegion documentRegion;
        public NavigationPaneModel()
        {
            container = UnitySingleton.Container;
            eventAggregator = container.Resolve<IEventAggregator>();
            regionManager = container.Resolve<IRegionManager>();
            documentRegion = regionManager.Regions["DocumentRegion"];
        }
        public void Initialize()
        {
            IRegionManager regionManager = UnitySingleton.Container.Resolve<IRegionManager>();
            IRegion navigationRegion;

            try
            {
                navigationRegion = regionManager.Regions["NavigationRegion"];
            }
            catch (KeyNotFoundException e)
            {
                throw new UserMessageException("NavigationRegion region was not found.", e);
            }

            NavigationPaneView navigationPaneView = new NavigationPaneView();
            NavigationPaneViewModel vm = new NavigationPaneViewModel();
            
            // ContainerControlledLifetimeManager makes every later resolution of the named IView
            // return one shared instance held by the container.
            container.RegisterType<IView, NavigationPaneView>("NavigationPaneView", new ContainerControlledLifetimeManager());
            navigationRegion.Add(navigationPaneView, "NavigationPaneView");

            navigationRegion.Activate(navigationPaneView);
        }
    }
}

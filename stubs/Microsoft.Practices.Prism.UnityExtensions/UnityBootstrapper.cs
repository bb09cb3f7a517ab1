// Stand-in for Prism 4 (Microsoft.Practices.Prism.UnityExtensions): UnityBootstrapper, the start-up sequence of a Prism application on a Unity container.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Run: CreateModuleCatalog, CreateContainer, ConfigureContainer, ConfigureServiceLocator,
    /// ConfigureRegionAdapterMappings, CreateShell (the shell gets the region manager and its regions are
    /// created), InitializeShell, InitializeModules.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        private IModuleCatalog moduleCatalog;

        protected IUnityContainer Container { get; private set; }

        protected DependencyObject Shell { get; private set; }

        public void Run()
        {
            moduleCatalog = CreateModuleCatalog();
            Container = CreateContainer();
            ConfigureContainer();
            ConfigureServiceLocator();
            ConfigureRegionAdapterMappings();
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                InitializeShell();
            }
            InitializeModules();
        }

        protected abstract IModuleCatalog CreateModuleCatalog();

        protected abstract DependencyObject CreateShell();

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>
        /// Registers the container itself, the module catalog, and as singletons (unless registered
        /// already) the service locator, module manager, region adapter mappings, region manager and
        /// event aggregator; the region adapters are registered too.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IUnityContainer>(Container);
            Container.RegisterInstance<IModuleCatalog>(moduleCatalog);
            RegisterTypeIfMissing(typeof(IServiceLocator), typeof(UnityServiceLocator), true);
            RegisterTypeIfMissing(typeof(IModuleManager), typeof(ModuleManager), true);
            RegisterTypeIfMissing(typeof(RegionAdapterMappings), typeof(RegionAdapterMappings), true);
            RegisterTypeIfMissing(typeof(IRegionManager), typeof(RegionManager), true);
            RegisterTypeIfMissing(typeof(IEventAggregator), typeof(EventAggregator), true);
            RegisterTypeIfMissing(typeof(SelectorRegionAdapter), typeof(SelectorRegionAdapter), false);
            RegisterTypeIfMissing(typeof(ItemsControlRegionAdapter), typeof(ItemsControlRegionAdapter), false);
            RegisterTypeIfMissing(typeof(ContentControlRegionAdapter), typeof(ContentControlRegionAdapter), false);
        }

        protected virtual void ConfigureServiceLocator()
        {
            ServiceLocator.SetLocatorProvider(() => Container.Resolve<IServiceLocator>());
        }

        /// <summary>Maps Selector, ItemsControl and ContentControl to their adapters in the container's mappings.</summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = Container.Resolve<RegionAdapterMappings>();
            mappings.RegisterMapping(typeof(Selector), Container.Resolve<SelectorRegionAdapter>());
            mappings.RegisterMapping(typeof(ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
            mappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            return mappings;
        }

        /// <summary>Runs after the shell's regions exist; nothing to do here.</summary>
        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }

        /// <summary>Registers the mapping only when the type has no unnamed registration yet.</summary>
        protected void RegisterTypeIfMissing(Type fromType, Type toType, bool registerAsSingleton)
        {
            if (Container.IsRegistered(fromType)) return;
            Container.RegisterType(fromType, toType, null, registerAsSingleton ? new ContainerControlledLifetimeManager() : null);
        }
    }
}

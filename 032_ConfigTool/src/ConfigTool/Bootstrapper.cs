/*
 * Starts the WPF application through Prism's Unity bootstrapper, which calls these overrides in
 * its own fixed order: module catalog, container configuration, region adapter mappings, then
 * shell creation. ConfigureContainer registers the dispatcher, dialog service, module controller
 * and a set of named IGeneralController singletons. CreateShell later resolves those named
 * controllers and runs each one, so every registration must already be in place when the shell is
 * built.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using AvalonDock;
using ConfigTool.CommanControllers;
using ConfigTool.RegionAdapters;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.TracerScreen;
using Cymemex.ConfigTool.Controllers;

namespace ConfigTool
{
    internal class Bootstrapper : UnityBootstrapper
    {

        public Views.Shell shell { get; set; }

        #region Protected Methods

        /// <summary>
        /// Create Shell instance.
        /// </summary>
        /// <returns>New Shell Object.</returns>
        protected override DependencyObject CreateShell()
        {
            shell = new Views.Shell();
            // Both interface registrations point at the same window, and they must come before the
            // resolve below so controllers that depend on IShell or IMainWindow receive this
            // instance.
            Container.RegisterInstance(typeof(IShell), shell);
            Container.RegisterInstance(typeof(IMainWindow), shell);
            // Run all generate controllers (It run when open the application)
            var controllersToRun = Container.ResolveAll<IGeneralController>();
            {
                if (controllersToRun != null)
                {
                    // Unity's ResolveAll returns only named registrations, which here means
                    // MenuController plus the nine command controllers; each is a
                    // container-controlled singleton, so later resolutions by the same name get
                    // the instance that was run here.
                    foreach (IGeneralController controller in controllersToRun)
                    {
                        controller.Run();
                    }
                }
            }
            return shell;
        }

        /// <summary>
        /// Creates an instance of a specified module catalog.
        /// </summary>
        /// <returns> new Module Catalog Object.</returns>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Module assemblies are found by scanning the Modules folder, a relative path resolved
            // against the current working directory.
            return new DirectoryModuleCatalog() { ModulePath = @".\\Modules" };
        }

        /// <summary>
        /// Registers the types and instances used by the application in the container.
        /// </summary>
        protected override void ConfigureContainer()
        {
            TracerScreen.WriteFunction();
            base.ConfigureContainer();
            // Captures the dispatcher of the thread running the bootstrapper, so components can
            // marshal work back to the UI thread.
            Container.RegisterInstance(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            Container.RegisterType<IModuleController, ModuleController>("ModuleController", new ContainerControlledLifetimeManager());
            // Adds an unnamed default mapping only if none exists, so IModuleController also
            // resolves without a name; as it is not an IGeneralController, CreateShell never runs
            // it.
            RegisterTypeIfMissing(typeof(IModuleController), typeof(ModuleController), true);
            Container.RegisterType<IGeneralController, MenuController>("MenuController", new ContainerControlledLifetimeManager());
            Container.RegisterType<IUIWindowDialogService, WpfUIWindowDialogService>();
            // Hands the configured container to UnitySingleton.
            UnitySingleton.Initialize(Container);
            RegisterCommandControllers();
        }
        /// <summary>
        /// This method Register all Command Controller that are use in the Application
        /// </summary>
        private void RegisterCommandControllers()
        {
            TracerScreen.WriteFunction();

            // Register New Command Controller (IGeneralController)
            Container.RegisterType<IGeneralController, NewCommandController>("NewCommandController", new ContainerControlledLifetimeManager());

            // Register Open Command Controller (IGeneralController)
            Container.RegisterType<IGeneralController, OpenCommandController>("OpenCommandController", new ContainerControlledLifetimeManager());

            // Register Save Command Controller (IGeneralController)
            Container.RegisterType<IGeneralController, SaveCommandController>("SaveCommandController", new ContainerControlledLifetimeManager());

            // Register Save As Command Controller (IGeneralController)
            Container.RegisterType<IGeneralController, SaveAsCommandController>("SaveAsCommandController", new ContainerControlledLifetimeManager());

            // Each name must be unique: Unity replaces a named registration that reuses a name,
            // and the replaced controller would then not be run by CreateShell.
            Container.RegisterType<IGeneralController, GestionTextosCommandController>("GestioTextosCommandController", new ContainerControlledLifetimeManager());
            // Register SaveUncompressedAs Command Controller (IGeneralController)
            Container.RegisterType<IGeneralController, SaveUncompressedAsCommandController>("SaveUncompressedAsCommandController", new ContainerControlledLifetimeManager());

            // Register DeleteIED Command Controller (IGeneralController)
            Container.RegisterType<IGeneralController, DeleteIEDCommandController>("DeleteIEDCommandController", new ContainerControlledLifetimeManager());

            Container.RegisterType<IGeneralController, ExportIEDCommandController>("ExportIEDCommandController", new ContainerControlledLifetimeManager());
            Container.RegisterType<IGeneralController, ImportCFPCommandController>("ImportCFPCommandController", new ContainerControlledLifetimeManager());
        }
        /// <summary>
        /// Configures the <see cref="IRegionAdapterMappings"/>.
        /// </summary>
        /// <returns>The <see cref="IRegionAdapterMappings"/> instance containing all the mappings.</returns>
        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            TracerScreen.WriteFunction();
            // Falls back to resolving the mappings from the container if the base class returns
            // none; adapters are chosen by the region host's control type.
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings() ?? Container.Resolve<RegionAdapterMappings>();
            // ToolBarTray is not an ItemsControl, so it needs its own adapter.
            mappings.RegisterMapping(typeof(ToolBarTray), Container.Resolve<ToolBarTrayRegionAdapter>());
            // Menus, menu items and tab controls get the items adapter, so a region can hold
            // several views at once.
            mappings.RegisterMapping(typeof(Menu), Container.Resolve<ItemsControlRegionAdapter>());
            mappings.RegisterMapping(typeof(MenuItem), Container.Resolve<ItemsControlRegionAdapter>());
            mappings.RegisterMapping(typeof(TabControl), Container.Resolve<ItemsControlRegionAdapter>());
            // Both AvalonDock pane types use the content adapter, which shows one active view at a
            // time.
            mappings.RegisterMapping(typeof(DockablePane), Container.Resolve<ContentControlRegionAdapter>());
            mappings.RegisterMapping(typeof(DocumentPane), Container.Resolve<ContentControlRegionAdapter>());
            return mappings;
        }


        #endregion
    }
}

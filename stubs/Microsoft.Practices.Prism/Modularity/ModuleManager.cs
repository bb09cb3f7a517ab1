// Stand-in for Prism 4 (Microsoft.Practices.Prism.Modularity): ModuleManager, which builds modules through the service locator and initializes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Run initializes the modules that are not on demand; LoadModule the others. Each module is built
    /// once through the locator (so its constructor gets its dependencies), after the modules it depends on.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog moduleCatalog;
        private readonly IServiceLocator serviceLocator;
        private readonly HashSet<string> initialized = new HashSet<string>();

        public ModuleManager(IModuleCatalog moduleCatalog, IServiceLocator serviceLocator)
        {
            this.moduleCatalog = moduleCatalog ?? throw new ArgumentNullException(nameof(moduleCatalog));
            this.serviceLocator = serviceLocator ?? throw new ArgumentNullException(nameof(serviceLocator));
        }

        public void Run()
        {
            moduleCatalog.Initialize();
            foreach (ModuleInfo module in moduleCatalog.Modules.Where(m => !m.OnDemand).ToList())
                Initialize(module, new HashSet<string>());
        }

        public void LoadModule(string moduleName)
        {
            moduleCatalog.Initialize();
            Initialize(Find(moduleName), new HashSet<string>());
        }

        private ModuleInfo Find(string moduleName)
        {
            ModuleInfo module = moduleCatalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName);
            if (module == null) throw new InvalidOperationException("Module not found in the catalog: " + moduleName);
            return module;
        }

        private void Initialize(ModuleInfo module, HashSet<string> inProgress)
        {
            if (initialized.Contains(module.ModuleName)) return;
            if (!inProgress.Add(module.ModuleName))
                throw new InvalidOperationException("Circular module dependency at " + module.ModuleName + ".");
            foreach (string dependency in module.DependsOn)
                Initialize(Find(dependency), inProgress);
            IModule instance = (IModule)serviceLocator.GetInstance(module.ModuleType);
            instance.Initialize();
            initialized.Add(module.ModuleName);
        }
    }
}

// Stand-in for Prism 4 (Microsoft.Practices.Prism.Modularity): the module contract, its attributes and the catalog and manager interfaces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module: a class that the module manager builds through the container and initializes.</summary>
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>Names a module (default: its type name) and says whether it waits for LoadModule.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }

        public bool OnDemand { get; set; }
    }

    /// <summary>Names a module that has to be initialized before the marked one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }

    /// <summary>What a catalog knows of one module.</summary>
    public class ModuleInfo
    {
        public ModuleInfo(string moduleName, Type moduleType)
        {
            ModuleName = moduleName;
            ModuleType = moduleType;
            DependsOn = new Collection<string>();
        }

        public string ModuleName { get; private set; }

        public Type ModuleType { get; private set; }

        public bool OnDemand { get; set; }

        public Collection<string> DependsOn { get; private set; }
    }

    public interface IModuleCatalog
    {
        /// <summary>Finds the modules; calling it again does nothing.</summary>
        void Initialize();

        IEnumerable<ModuleInfo> Modules { get; }
    }

    public interface IModuleManager
    {
        /// <summary>Initializes every module that is not on demand.</summary>
        void Run();

        /// <summary>Initializes the named module (and what it depends on) unless that was done already.</summary>
        void LoadModule(string moduleName);
    }
}

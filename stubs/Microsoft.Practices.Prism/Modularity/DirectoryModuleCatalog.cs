// Stand-in for Prism 4 (Microsoft.Practices.Prism.Modularity): DirectoryModuleCatalog, the modules found in the assemblies of a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// Lists the IModule classes of the *.dll files in ModulePath. A relative path resolves against the
    /// current directory; backslashes and forward slashes are both accepted.
    /// </summary>
    public class DirectoryModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> modules = new List<ModuleInfo>();
        private bool initialized;

        public string ModulePath { get; set; }

        public IEnumerable<ModuleInfo> Modules => modules;

        public void Initialize()
        {
            if (initialized) return;
            string directory = NormalizePath(ModulePath);
            if (!Directory.Exists(directory))
                throw new InvalidOperationException("Module directory not found: " + directory);

            foreach (string file in Directory.GetFiles(directory, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Assembly assembly = LoadAssembly(file);
                if (assembly == null) continue;
                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (!IsModuleClass(type)) continue;
                    ModuleAttribute attribute = (ModuleAttribute)type.GetCustomAttributes(typeof(ModuleAttribute), false).FirstOrDefault();
                    ModuleInfo info = new ModuleInfo(attribute?.ModuleName ?? type.Name, type) { OnDemand = attribute != null && attribute.OnDemand };
                    foreach (ModuleDependencyAttribute dependency in type.GetCustomAttributes(typeof(ModuleDependencyAttribute), false))
                        info.DependsOn.Add(dependency.ModuleName);
                    if (modules.Any(m => m.ModuleName == info.ModuleName))
                        throw new InvalidOperationException("Two modules are named " + info.ModuleName + ".");
                    modules.Add(info);
                }
            }
            initialized = true;
        }

        private static string NormalizePath(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("ModulePath is not set.");
            string slashed = path.Replace('\\', '/');
            bool unc = slashed.StartsWith("//", StringComparison.Ordinal);
            while (slashed.Contains("//")) slashed = slashed.Replace("//", "/");
            if (unc) slashed = "/" + slashed;
            return Path.GetFullPath(slashed.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// An assembly that the application folder also holds is loaded from there, so that it is not
        /// loaded twice; the others are loaded from the module folder. Files that are no .NET assembly
        /// are skipped.
        /// </summary>
        private static Assembly LoadAssembly(string file)
        {
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(file);
                Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName);
                if (loaded != null) return loaded;
                string inBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(file));
                return File.Exists(inBase) ? Assembly.Load(name) : Assembly.LoadFrom(file);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
            catch (FileLoadException)
            {
                return null;
            }
        }

        /// <summary>A type whose own dependencies can't be loaded here (say WPF under Mono) is no module here either.</summary>
        private static bool IsModuleClass(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && typeof(IModule).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}

using Microsoft.Practices.Unity;

namespace Cymemex.Common.Infrastructure.DependencyInjection
{
    /// <summary>
    /// The application's one Unity container, reachable from code that is not built by the container
    /// (modules, static helpers, view models). The bootstrapper hands its container in with
    /// Initialize; until then the first reader gets a new, empty container.
    /// </summary>
    public static class UnitySingleton
    {
        private static readonly object sync = new object();
        private static IUnityContainer container;

        public static IUnityContainer Container
        {
            get
            {
                lock (sync)
                {
                    if (container == null)
                    {
                        container = new UnityContainer();
                    }
                    return container;
                }
            }
        }

        /// <summary>
        /// Makes <paramref name="unityContainer"/> the shared container.
        /// </summary>
        public static void Initialize(IUnityContainer unityContainer)
        {
            lock (sync)
            {
                container = unityContainer;
            }
        }
    }
}

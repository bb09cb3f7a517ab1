// Stand-in for Prism 4 (Microsoft.Practices.Prism.Regions): the region manager, its named regions and the RegionName/RegionManager attached properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Prism's IRegionManager also declares CreateRegionManager, which this stub leaves out; here
    /// the interface offers only Regions.
    /// </summary>
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    /// <summary>
    /// Prism's region collection is also enumerable and has Remove and ContainsRegionWithName,
    /// while this stub's collection can only look up and add regions.
    /// </summary>
    public interface IRegionCollection
    {
        /// <summary>The region of that name; throws KeyNotFoundException when there is none.</summary>
        IRegion this[string regionName] { get; }

        void Add(IRegion region);
    }

    /// <summary>
    /// Keeps the named regions. A control gets a region by the RegionName attached property; the region is
    /// created (through the adapter that RegionAdapterMappings gives for the control's type) by UpdateRegions,
    /// when the control is loaded, or when a region is looked up, once an ancestor of the control (or the
    /// control itself) carries the RegionManager attached property.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        private static readonly List<DependencyObject> pendingTargets = new List<DependencyObject>();

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; private set; }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        /// <summary>Creates the regions of the named controls that can find their region manager.</summary>
        public static void UpdateRegions()
        {
            foreach (DependencyObject target in pendingTargets.ToList())
                TryCreateRegion(target);
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null || pendingTargets.Contains(target)) return;
            pendingTargets.Add(target);
            if (target is FrameworkElement element)
                element.Loaded += OnTargetLoaded;
        }

        private static void OnTargetLoaded(object sender, RoutedEventArgs e)
        {
            TryCreateRegion((DependencyObject)sender);
        }

        private static void TryCreateRegion(DependencyObject target)
        {
            IRegionManager manager = FindRegionManager(target);
            if (manager == null) return;
            pendingTargets.Remove(target);
            if (target is FrameworkElement element)
                element.Loaded -= OnTargetLoaded;
            string regionName = GetRegionName(target);
            try
            {
                RegionAdapterMappings mappings = ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
                manager.Regions.Add(mappings.GetMapping(target.GetType()).Initialize(target, regionName));
            }
            catch (Exception ex)
            {
                // Prism reports a failed region creation with a RegionCreationException; this stub
                // throws an InvalidOperationException instead, with the cause as its inner
                // exception.
                throw new InvalidOperationException("Region " + regionName + " could not be created on " + target.GetType().Name + ": " + ex.Message, ex);
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (DependencyObject current = target; current != null; current = GetParent(current))
            {
                IRegionManager manager = GetRegionManager(current);
                if (manager != null) return manager;
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(child);
            if (parent == null && (child is Visual || child is Visual3D))
                parent = VisualTreeHelper.GetParent(child);
            return parent;
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly RegionManager owner;
            private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

            public RegionCollection(RegionManager owner)
            {
                this.owner = owner;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    UpdateRegions();
                    IRegion region;
                    if (!regions.TryGetValue(regionName, out region))
                        throw new KeyNotFoundException("The region manager holds no region named " + regionName + ".");
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (region.Name == null) throw new InvalidOperationException("A region needs a name.");
                if (regions.ContainsKey(region.Name))
                    throw new InvalidOperationException("The region manager already holds a region named " + region.Name + ".");
                regions.Add(region.Name, region);
                region.RegionManager = owner;
            }
        }
    }
}

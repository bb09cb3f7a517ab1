// Stand-in for Prism 4 (Microsoft.Practices.Prism.Regions): region adapters, which tie a region to a control, and the mappings from control type to adapter.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionAdapter
    {
        /// <summary>Creates a region of that name and ties it to the control.</summary>
        IRegion Initialize(object regionTarget, string regionName);
    }

    /// <summary>Which adapter serves a control type.</summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        /// <summary>Maps a control type; a type that is mapped already throws.</summary>
        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null) throw new ArgumentNullException(nameof(controlType));
            if (adapter == null) throw new ArgumentNullException(nameof(adapter));
            if (mappings.ContainsKey(controlType))
                throw new InvalidOperationException("A region adapter is already mapped to " + controlType.Name + ".");
            mappings.Add(controlType, adapter);
        }

        /// <summary>The adapter of the control type, else of its nearest base type that has one.</summary>
        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type type = controlType; type != null; type = type.BaseType)
            {
                IRegionAdapter adapter;
                if (mappings.TryGetValue(type, out adapter)) return adapter;
            }
            throw new KeyNotFoundException("No region adapter is mapped to " + controlType.Name + " or its base types.");
        }
    }

    /// <summary>Base of the adapters for controls of type T.</summary>
    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionTarget == null) throw new ArgumentNullException(nameof(regionTarget));
            IRegion region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
        {
            T target = regionTarget as T;
            if (target == null)
                throw new InvalidOperationException(GetType().Name + " adapts " + typeof(T).Name + " controls, not " + regionTarget?.GetType().Name + ".");
            return Initialize(target, regionName);
        }

        /// <summary>Ties the region's views to the control.</summary>
        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>The control shows the region's active view as its Content; the first view added becomes active when none is.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget.Content != null)
                throw new InvalidOperationException("The Content of region " + region.Name + "'s control is already set.");
            region.ActiveViews.CollectionChanged += (sender, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }

    /// <summary>The control's items are the region's views (all active); items declared in XAML become views.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            BindItems(region, regionTarget);
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }

        internal static void BindItems(IRegion region, ItemsControl regionTarget)
        {
            if (regionTarget.ItemsSource != null)
                throw new InvalidOperationException("The ItemsSource of region " + region.Name + "'s control is already set.");
            List<object> declared = regionTarget.Items.Cast<object>().ToList();
            regionTarget.Items.Clear();
            foreach (object item in declared)
                region.Add(item);
            regionTarget.ItemsSource = region.Views;
        }
    }

    /// <summary>The control's items are the region's views; its selected item is the active view, both ways.</summary>
    public class SelectorRegionAdapter : RegionAdapterBase<Selector>
    {
        protected override void Adapt(IRegion region, Selector regionTarget)
        {
            ItemsControlRegionAdapter.BindItems(region, regionTarget);
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                object active = region.ActiveViews.FirstOrDefault();
                if (regionTarget.SelectedItem != active) regionTarget.SelectedItem = active;
            };
            regionTarget.SelectionChanged += (sender, e) =>
            {
                object selected = regionTarget.SelectedItem;
                if (e.OriginalSource == regionTarget && selected != null && region.Views.Contains(selected) && !region.ActiveViews.Contains(selected))
                    region.Activate(selected);
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }
}

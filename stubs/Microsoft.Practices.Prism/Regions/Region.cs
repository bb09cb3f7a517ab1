// Stand-in for Prism 4 (Microsoft.Practices.Prism.Regions): a region, a named place of the shell that holds views and shows the active ones.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>A read-only, observable list of views.</summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }

        IRegionManager RegionManager { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionManager Add(object view);

        /// <summary>Adds a view that GetView finds by its name; a name that is taken throws.</summary>
        IRegionManager Add(object view, string viewName);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);

        /// <summary>The view added under this name, or null.</summary>
        object GetView(string viewName);
    }

    internal sealed class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    /// <summary>A region in which any number of views can be active.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();
        private readonly Dictionary<string, object> namedViews = new Dictionary<string, object>();

        public string Name { get; set; }

        public IRegionManager RegionManager { get; set; }

        public IViewsCollection Views => views;

        public IViewsCollection ActiveViews => activeViews;

        public IRegionManager Add(object view)
        {
            return Add(view, null);
        }

        public virtual IRegionManager Add(object view, string viewName)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (views.Contains(view)) throw new InvalidOperationException("The view is already in region " + Name + ".");
            if (viewName != null)
            {
                if (namedViews.ContainsKey(viewName))
                    throw new InvalidOperationException("Region " + Name + " already holds a view named " + viewName + ".");
                namedViews.Add(viewName, view);
            }
            views.Add(view);
            return RegionManager;
        }

        public virtual void Remove(object view)
        {
            CheckContains(view);
            activeViews.Remove(view);
            views.Remove(view);
            foreach (string name in namedViews.Where(p => p.Value == view).Select(p => p.Key).ToList())
                namedViews.Remove(name);
        }

        public virtual void Activate(object view)
        {
            CheckContains(view);
            if (!activeViews.Contains(view)) activeViews.Add(view);
        }

        public virtual void Deactivate(object view)
        {
            CheckContains(view);
            activeViews.Remove(view);
        }

        public object GetView(string viewName)
        {
            object view;
            return viewName != null && namedViews.TryGetValue(viewName, out view) ? view : null;
        }

        protected void CheckContains(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (!views.Contains(view)) throw new ArgumentException("The view is not in region " + Name + ".", nameof(view));
        }
    }

    /// <summary>A region that shows one view at a time: activating a view deactivates the others.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            CheckContains(view);
            foreach (object other in ActiveViews.Where(v => v != view).ToList())
                Deactivate(other);
            base.Activate(view);
        }
    }

    /// <summary>A region whose views are all active from the moment they are added.</summary>
    public class AllActiveRegion : Region
    {
        public override IRegionManager Add(object view, string viewName)
        {
            IRegionManager manager = base.Add(view, viewName);
            Activate(view);
            return manager;
        }

        public override void Deactivate(object view)
        {
            throw new InvalidOperationException("Views of region " + Name + " cannot be deactivated.");
        }
    }
}

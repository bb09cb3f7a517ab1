/*
 * Keeps a ToolBarTray's toolbars in step with a region's views. Adapt subscribes to the region's
 * view collection and adds or removes each ToolBar as views come and go. CreateRegion makes a
 * region whose views are all active.
 */
using System.Collections.Specialized;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;

namespace ConfigTool.RegionAdapters
{
    /// <summary>
    /// A ToolBarTray as a region: every view of the region (a ToolBar) stands in the tray, in the order added.
    /// </summary>
    public class ToolBarTrayRegionAdapter : RegionAdapterBase<ToolBarTray>
    {
        protected override void Adapt(IRegion region, ToolBarTray regionTarget)
        {
            region.Views.CollectionChanged += (sender, e) =>
            {
                // Only Add and Remove changes are handled; any other kind of change leaves the
                // tray as it is.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (object view in e.NewItems)
                    {
                        // A view that is not a ToolBar is skipped and never reaches the tray.
                        if (view is ToolBar toolBar)
                        {
                            regionTarget.ToolBars.Add(toolBar);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (object view in e.OldItems)
                    {
                        if (view is ToolBar toolBar)
                        {
                            regionTarget.ToolBars.Remove(toolBar);
                        }
                    }
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}

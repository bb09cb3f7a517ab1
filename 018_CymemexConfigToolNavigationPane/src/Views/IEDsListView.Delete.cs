using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.ConfigTool.NavigationPane.ViewModels;

namespace Cymemex.ConfigTool.NavigationPane.Views
{
    public partial class IEDsListView
    {
        /// <summary>
        /// The list's Delete item: the IEDs selected in the list go out in DeleteIEDEvent, which the navigation pane
        /// (NavigationPaneView.OnIEDDelete) confirms and carries out.
        /// </summary>
        private void MenuItemDeleteIED_Click(object sender, RoutedEventArgs e)
        {
            List<IED> ieds = IEDListView.SelectedItems.OfType<IEDVM>().Select(vm => vm.ied).ToList();
            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<DeleteIEDEvent>().Publish(ieds);
        }
    }
}

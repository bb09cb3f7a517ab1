using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.ResourceLibrary;
using Cymemex.ConfigTool.NavigationPane.ViewModels;

namespace Cymemex.ConfigTool.NavigationPane.Views
{
    /// <summary>
    /// The project tree of the navigation pane (its own ProjectElementsTreeViewModel, rebuilt on OpenFileEvent).
    /// Selecting a node loads its module (ProjectElementViewModel.IsSelected) and leaves it in TreeActiveElementStack,
    /// where the pane finds it again when its tree tab comes back. The context menus hand the node's element to the
    /// module that works on it.
    /// </summary>
    public partial class BtwTreeControler : ViewControl
    {
        private readonly IEventAggregator eventAggregator;

        public BtwTreeControler()
        {
            InitializeComponent();
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            DataContext = new ProjectElementsTreeViewModel();
        }

        private void ProjectTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ProjectElementViewModel node = e.NewValue as ProjectElementViewModel;
            if (node == null) return;
            TreeActiveElementStack.Push(node);
            (DataContext as ProjectElementsTreeViewModel).SelectedObject = node.ElementObject;
        }

        /// <summary>The node whose header opened the context menu of this menu item.</summary>
        private static ProjectElementViewModel NodeOf(object menuItem)
        {
            ContextMenu menu = (menuItem as MenuItem)?.Parent as ContextMenu;
            return (menu?.PlacementTarget as FrameworkElement)?.DataContext as ProjectElementViewModel;
        }

        /// <summary>IED node: inserts parts of another ICF into this IED (PartialDataInsert).</summary>
        private void PartialInsertIED_Click(object sender, RoutedEventArgs e)
        {
            IED ied = NodeOf(sender)?.ElementObject as IED;
            if (ied != null) eventAggregator.GetEvent<PartialInsIEDEvent>().Publish(ied);
        }

        /// <summary>IED group node (the controller's IED positions): duplicates positions (IEDPositionCopier).</summary>
        private void CopyIEDPositions_Click(object sender, RoutedEventArgs e)
        {
            object group = NodeOf(sender)?.ElementObject;
            if (group != null) eventAggregator.GetEvent<CallIEDCopierEvent>().Publish(group);
        }

        /// <summary>GOOSE inputs or report control block node: shows its tree (GooseInTree).</summary>
        private void GooseInTree_Click(object sender, RoutedEventArgs e)
        {
            object element = NodeOf(sender)?.ElementObject;
            if (element != null) eventAggregator.GetEvent<CallGooseInTreeEvent>().Publish(element);
        }
    }
}

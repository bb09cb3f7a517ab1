/*
 * Code-behind for a tree view selection handler that hands the chosen node's child view model to
 * whichever main view model is the tree's DataContext.
 */
using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    public partial class GooseInView : UserControl
    {
        public GooseInView()
        {
            InitializeComponent();
        }

        private void MultiSelectTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The node type picks the path: a GOOSE-input node is only applied when the
            // DataContext is an InputGoosesMainVM, and any other mismatch changes nothing.
            if (e.NewValue is LNodeVMGooseIn withFunctionalNameVMGooseOut)
            {
                if ((sender as TreeView).DataContext is InputGoosesMainVM dataContext)
                {
                    dataContext.SelectedSubscriptionContainerVM = withFunctionalNameVMGooseOut.InputGoosesVM;
                }
            }
            else if (e.NewValue is LNodeInternalVM withFunctionalNameVMInternal
                     && (sender as TreeView).DataContext is MapInternalMainVM data)
            {
                data.SelectedSubscriptionContainerVM = withFunctionalNameVMInternal.InternalMappingsVM;
            }

            // Marks the routed event handled so ancestor elements don't react to this selection
            // change.
            e.Handled = true;
        }
    }
}

/*
 * Code-behind for the IED list. It uses a new IEDListViewModel as its data context, and when the
 * list's selection changes it stores the IED under the selected IEDVM in the view model's
 * SelectedObject.
 */
using System.Windows;
using System.Windows.Controls;
using Cymemex.ConfigTool.NavigationPane.ViewModels;
using System.Windows.Controls.Primitives;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using System.Windows.Markup;
using Cymemex.Common.ICFDataManager.Utils;

namespace Cymemex.ConfigTool.NavigationPane.Views
{
    /// <summary>
    /// Interaction logic for IEDsListView.xaml
    /// </summary>
    public partial class IEDsListView : ViewControl,
        IView
    {
        public IEDsListView()
        {
            InitializeComponent();
            this.DataContext = new IEDListViewModel();
        }

        /// <summary>
        /// Events whose source is not a ListView, and changes that leave nothing selected, are
        /// ignored, so SelectedObject keeps its last IED when the selection is cleared. When
        /// several items are selected, WPF's SelectedItem is the first of them.
        /// </summary>
        private void ListView_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            object selectedElement = null;
            ListView tree = e.Source as ListView;

            if (tree != null)
            {
                if (tree.SelectedItem != null)
                {
                    selectedElement = tree.SelectedItem;
                }
            }
            else
            {
                return;
            }
            if (selectedElement == null) { return; }
            (this.DataContext as IEDListViewModel).SelectedObject = (selectedElement as IEDVM).ied;

        }
    }

}

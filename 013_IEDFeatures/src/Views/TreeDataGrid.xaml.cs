using IEDFeatures._Library;
using IEDFeatures.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IEDFeatures.Views
{
    // Interaction logic for TreeDataGrid.xaml
    public partial class TreeDataGrid : UserControl
    {
        /// <summary>
        /// Stays null until the control loads, and also when the data context is not a
        /// MainViewModel.
        /// </summary>
        private MainViewModel mainVM; // Reference to the ViewModel
        public TreeDataGrid()
        {
            InitializeComponent();
        }
        // Event handler for the Loaded event of the control
        private void TreeGridControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Check if the data context is an instance of MainViewModel
            mainVM = this.DataContext as MainViewModel;

            // Creates grid columns from the dummy item of the current grid group
            if (mainVM != null && mainVM.SuperG.GridGroupVM != null)
            {
                // Columns come from the group's sample row, so they match the group that is
                // current at load time. With no group, the grid gets no columns.
                Helper.CreateDataGridColumns(TreeGridControl, mainVM.SuperG.GridGroupVM.DummyItem);
            }

            // Columns are built once. Loading again, such as after re-entering the visual tree,
            // would otherwise add a second set.
            this.Loaded -= TreeGridControl_Loaded;
        }


    }
}

/*
 * Hosts the copy dialog, a modal window bound to the given MainViewModel. Single clicks on grid
 * cells are handled so that one click both focuses a cell and selects it, or selects its row when
 * the grid selects full rows.
 */
using IEDCopyFromICFToICF.ViewModels;
using IEDCopyFromICFToICF.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.UIHelpers;

namespace IEDCopyFromICFToICF.Views
{
    /// <summary>
    /// Lógica de interacción para MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel mainViewModel)
        {
            // The DataContext is set before InitializeComponent, so the bindings in the XAML
            // resolve against the view model as soon as they are created.
            DataContext = mainViewModel;
            InitializeComponent();
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;

            // Cells already in edit mode or read-only are left alone, so clicks inside an active
            // editor pass through unchanged.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = UIHelpers.TryFindParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    // Outside full-row mode the cell itself is selected; in full-row mode
                    // selecting a cell would not apply, so the enclosing row is selected.
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        DataGridRow row = UIHelpers.TryFindParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window; the button's StartCopyCommand then runs the copy
            // and keeps the button disabled while a selected row has a validation error.
            DialogResult = true;
        }
    }
}

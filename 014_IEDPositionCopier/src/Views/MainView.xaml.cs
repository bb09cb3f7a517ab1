/*
 * Code-behind for the copier window. It sets the MainViewModel as data context before
 * InitializeComponent, makes a single click on an editable grid cell focus and select it, and
 * closes the dialog with a true result from its button. ToIntConverter turns bound values into int
 * or null in both directions.
 */
using IEDPositionCopier.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.UIHelpers;

namespace IEDPositionCopier.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel mainViewModel)
        {
            DataContext = mainViewModel;
            InitializeComponent();
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;

            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }

                var parent = UIHelpers.TryFindParent<DataGrid>(cell);
                
                if (parent != null)
                {
                    // With cell-level selection the cell itself is selected; in full-row mode the
                    // containing row is selected instead.
                    if (parent.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                        {
                            cell.IsSelected = true;
                        }
                    }
                    else
                    {
                        var row = UIHelpers.TryFindParent<DataGridRow>(cell);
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
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
    }

    public class ToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int parsed;

            // Convert and ConvertBack work the same way: both parse the value's text.
            if (value != null && int.TryParse(value.ToString(), out parsed))
            {
                return parsed;
            }

            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int parsed;

            // Text that does not parse as an int, for example "12a" or an empty box, yields null,
            // which IEDVM's NewID check reports as an error.
            if (value != null && int.TryParse(value.ToString(), out parsed))
            {
                return parsed;
            }

            return null;

        }
    }
}

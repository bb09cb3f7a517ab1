/*
 * Builds the DataGrid's columns at run time from the view model's Dummy row, one template column
 * per attribute, each bound by its Desc through a ChildrenDictionary path. A complex attribute
 * becomes one column per child plus a header spanning them in complexHeaderGrid. That grid gets
 * one ColumnDefinition per data grid column, with its width bound to the column's ActualWidth.
 * Columns are built when a data context first arrives and again when Dummy gains children. Pasting
 * adds rows through the view model, then writes clipboard cells into the attributes found by
 * parsing each column's SortMemberPath.
 */
using IECConfig.ViewModels;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Wpf.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IECConfig.Views
{
    /// <summary>
    /// Interaction logic for DataGridView.xaml
    /// </summary>
    public partial class DatagridView : UserControl
    {
        private IECDataGridVM dataGridVM;
        private readonly ControlTemplate complexHeaderTemplate;
        private readonly DataTemplate attributeDT;
        private readonly DataTemplate attributeEditDT;
        private readonly DataTemplate showInWindowButtonDT;

        public DatagridView()
        {
            this.InitializeComponent();

            // The grid calls the parameterless PasteClipboard overload after filling its
            // clipboardData and row and column indexes.
            dataGrid.PasteDelegate = PasteClipboard;

            // Retrieve from resources
            complexHeaderTemplate = Resources["complexHeaderTemplate"] as ControlTemplate;
            attributeDT = Resources["attributeDT"] as DataTemplate;
            attributeEditDT = Resources["attributeEditDT"] as DataTemplate;
            showInWindowButtonDT = Resources["showInWindowButtonDT"] as DataTemplate;
        }

        private void DataGridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old view model stops its Dummy changes and row refreshes from acting
            // on this view.
            if (e.OldValue != null)
            {
                IECDataGridVM oldVM = e.OldValue as IECDataGridVM;
                if (oldVM != null && oldVM.Dummy != null)
                {
                    oldVM.Dummy.Children.CollectionChanged -= DummyChildrenCollectionChanged;
                    oldVM.RefreshRow -= DataGridVM_RefreshRow;
                }
            }

            dataGridVM = DataContext as IECDataGridVM;
            // Columns are built only while the grid has none. A later view model reuses the
            // existing columns, and one with a null Dummy gets no subscriptions.
            if (dataGridVM != null && !dataGrid.Columns.Any())
            {
                if (dataGridVM.Dummy == null)
                    return;

                foreach (var child in dataGridVM.Dummy.Children)
                {
                    CreateDataGridColumn(child);
                }
                dataGridVM.Dummy.Children.CollectionChanged += DummyChildrenCollectionChanged;
                dataGridVM.RefreshRow += DataGridVM_RefreshRow;
            }
        }

        private void DataGridVM_RefreshRow(object sender, System.EventArgs e)
        {
            // The sender is the row's item. ContainerFromItem returns null for rows with no
            // generated container, such as virtualized rows, and then nothing is refreshed.
            var dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromItem(sender) as DataGridRow;
            if (dataGridRow != null)
            {
                dataGrid.RefreshRow(dataGridRow);
            }
        }

        private void DummyChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only additions create columns. Removals, replacements and resets leave the existing
            // columns as they are.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems)
                {
                    // NewStartingIndex, the new child's position in Dummy.Children, is used as the
                    // data grid column index for the insert.
                    CreateDataGridColumn((IECDataViewModel)newItem, e.NewStartingIndex);
                }
            }
        }

        private void CreateDataGridColumn(IECDataViewModel child, int? index = null)
        {
            IECComplexAttribVM complexAttribVM = child as IECComplexAttribVM;
            if (complexAttribVM != null)
            {
                // The complex header is placed one grid column after the position of this group's
                // first child column. It spans one grid column per child.
                int numDGColumnsBefore = index ?? dataGrid.Columns.Count;
                // The children bind through the group's own entry, for example
                // "ChildrenDictionary[Group].ChildrenDictionary[X]".
                string propertyPath = "ChildrenDictionary[" + complexAttribVM.Desc + "].";

                foreach (var item in complexAttribVM.Children)
                {
                    // With a null index, index++ stays null and every child column is appended.
                    // With index 3 and three children, the columns go to 3, 4 and 5.
                    CreateColumn(item, propertyPath, index++);
                }

                ContentControl headerContent = new ContentControl
                {
                    DataContext = complexAttribVM,
                    Template = complexHeaderTemplate
                };

                // For example, with three columns already present and three children, the header
                // sits in grid column 4 and spans three columns.
                Grid.SetColumn(headerContent, numDGColumnsBefore + 1);
                Grid.SetColumnSpan(headerContent, complexAttribVM.Children.Count);
                complexHeaderGrid.Children.Add(headerContent);
                return;
            }

            CreateColumn(child, null, index);
        }

        private void CreateColumn(IECDataViewModel child, string propertyPath = null, int? index = null)
        {
            string path = propertyPath + "ChildrenDictionary[" + child.Desc + "]";

            // The cell receives the attribute view model once, not a live value. FallbackValue is
            // null when the Desc key is missing.
            var binding = new Binding(path) { FallbackValue = null, Mode = BindingMode.OneTime };

            var customColumn = new CustomDataGridTemplateColumn
            {
                Header = child.Desc,
                SortMemberPath = path + ".Value"
            };
            customColumn.Binding = binding;

            // Columns shown in a window get only the button template, with no editing template.
            if (child.ShowInWindow)
            {
                customColumn.CellTemplate = showInWindowButtonDT;
            }
            else
            {
                customColumn.CellTemplate = attributeDT;
                customColumn.CellEditingTemplate = attributeEditDT;
            }

            // Copying to the clipboard uses the attribute's Value, not the bound view model.
            Binding clipboardBinding = new Binding(path + ".Value");
            customColumn.ClipboardContentBinding = clipboardBinding;

            if (index == null)
            {
                dataGrid.Columns.Add(customColumn);
            }
            else
            {
                dataGrid.Columns.Insert(index.Value, customColumn);
            }

            // The new ColumnDefinition's width follows the data grid column's ActualWidth, so
            // header spans line up with the columns under them.
            ColumnDefinition columnSpaceDefinition = new ColumnDefinition();
            Binding widthBinding = new Binding
            {
                Source = customColumn,
                Path = new PropertyPath("ActualWidth")
            };

            columnSpaceDefinition.SetBinding(ColumnDefinition.WidthProperty, widthBinding);
            complexHeaderGrid.ColumnDefinitions.Add(columnSpaceDefinition);
        }

        private void DatagridSelected(object sender, RoutedEventArgs e)
        {
            // Selecting a single loaded cell starts editing at once, so one click is enough to
            // edit.
            if (e.OriginalSource is DataGridCell cell)
            {
                var datagrid = (DataGrid)sender;
                if (datagrid.SelectedCells.Count == 1 && cell.IsLoaded)
                {
                    datagrid.BeginEdit(e);
                }
            }
        }

        private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGridVM != null)
            {
                // The grid's SelectedItems collection itself is handed to the view model, not a
                // copy.
                dataGridVM.SelectedGridRows = dataGrid.SelectedItems;
            }
        }

        /// <summary>
        /// Right-clicking opens the element's own context menu, anchored at the element.
        /// </summary>
        private void AttribContentControlBorder_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var border = sender as FrameworkElement;

            if (border.ContextMenu != null)
            {
                border.ContextMenu.PlacementTarget = border;
                border.ContextMenu.IsOpen = true;
            }
        }

        private void PasteClipboard()
        {
            // Missing rows are added first. For example, 5 clipboard rows pasted at row 7 of 10
            // items gives 5 - (10 - 7) = 2 new rows. A zero or negative result adds none.
            int rowsToAdd = dataGrid.clipboardData.Count - (dataGridVM.ItemsList.Count - dataGrid.minRowIndex);
            for (int i = 0; i < rowsToAdd; i++)
            {
                dataGridVM.AddElements();
            }

            // For SignalsVM, a first pass writes only the first clipboard column before the full
            // pass.
            if (dataGridVM is SignalsVM) PasteClipboard(1);

            PasteClipboard(null);
        }

        private void PasteClipboard(int? numColumns)
        {
            // i walks grid rows from minRowIndex and j walks clipboard rows. Both loops stop at
            // maxRowIndex or at the end of the clipboard data.
            for (int i = dataGrid.minRowIndex, j = 0; i <= dataGrid.maxRowIndex && j < dataGrid.clipboardData.Count; i++, j++)
            {
                if (i < dataGridVM.ItemsList.Count)
                {
                    var item = dataGridVM.ItemsList[i] as IECItemVM;
                    // l walks display positions from startIndexOfDisplayCol. numColumns, when set,
                    // caps how many clipboard cells per row are written.
                    for (int k = 0, l = dataGrid.startIndexOfDisplayCol; k < (numColumns ?? dataGrid.clipboardData[j].Length); k++, l++)
                    {
                        // Columns are matched by DisplayIndex, so values land in the columns as
                        // the user currently sees them ordered.
                        var column = dataGrid.Columns.SingleOrDefault(c => c.DisplayIndex.Equals(l));
                        if (column != null)
                        {
                            // Looks up the row's attribute along the column's path of Desc keys, e.g.
                            // "ChildrenDictionary[A].ChildrenDictionary[B].Value" for a complex child.
                            var keys = column.SortMemberPath.Split(new[] { "ChildrenDictionary[", "]." }, StringSplitOptions.RemoveEmptyEntries);
                            // The last key ("Value") is dropped, and the rest are walked from the
                            // row item. For example, keys A, B, Value resolve to item[A][B]. The
                            // walk stops at null, and non-IECAttributeVM results are skipped.
                            var attrib = keys.Take(keys.Length - 1).Aggregate((IECDataViewModel)item, (vm, key) => vm?.ChildrenDictionary[key]) as IECAttributeVM;
                            if (attrib != null)
                            {
                                attrib.Value = dataGrid.clipboardData[j][k];
                            }
                        }
                    }

                    // Reaching maxRowIndex widens the paste range by one row and sets
                    // hasAddedNewRow, so the loop continues while clipboard rows remain.
                    if (i == dataGrid.maxRowIndex)
                    {
                        dataGrid.maxRowIndex++;
                        dataGrid.hasAddedNewRow = true;
                    }
                }
            }
        }
    }
}

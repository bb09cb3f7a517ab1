/*
 * DataGrid that replaces the built-in copy and paste. Copy clones the selected rows' data units
 * into a static list shared by every grid and clears the system clipboard. Paste reads the system
 * clipboard through ClipboardHelper and falls back to that static list when it yields nothing.
 * When the data runs past the last row, paste adds rows like the current one, then writes values
 * into cells by column tag name, with the changes bracketed by undo marks on
 * MainViewModel.UndoRedo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using IEDFeatures.ViewModels;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;

namespace IEDFeatures._Library
{
    public class CustomDataGrid : DataGrid
    {
        /// <summary>
        /// Both lists are static, so data copied in one grid instance can be pasted into another.
        /// </summary>
        private static List<DataGridCellInfo> _copiedCells;
        private static List<object[]> clipboardData;

        static CustomDataGrid()
        {
            // Class-level bindings apply to every CustomDataGrid; each static handler casts the
            // target and forwards to an instance method.
            CommandManager.RegisterClassCommandBinding(
                typeof(CustomDataGrid),
                new CommandBinding(ApplicationCommands.Copy, OnExecutedCopy, OnCanExecuteCopy));

            CommandManager.RegisterClassCommandBinding(
                typeof(CustomDataGrid),
                new CommandBinding(ApplicationCommands.Paste, OnExecutedPaste, OnCanExecutePaste));
        }

        private static void OnCanExecuteCopy(object target, CanExecuteRoutedEventArgs args)
        {
            ((CustomDataGrid)target).OnCanExecutePaste(args);
        }

        protected override void OnCanExecuteCopy(CanExecuteRoutedEventArgs args)
        {
            // Copy is allowed whenever the grid has a valid current cell.
            args.CanExecute = CurrentCell.IsValid;
            args.Handled = true;
        }

        private static void OnExecutedCopy(object target, ExecutedRoutedEventArgs args)
        {
            ((CustomDataGrid)target).OnExecutedCopy(args);
        }

        protected override void OnExecutedCopy(ExecutedRoutedEventArgs args)
        {
            // Selected cells are grouped by row item, so each group becomes one row of copied
            // values.
            _copiedCells = SelectedCells.ToList();
            var cells = _copiedCells.GroupBy(it => it.Item).ToList();
            ParseCellsData(cells);
            // With the system clipboard cleared, the next paste finds no CSV or text and uses the
            // cloned data units in clipboardData instead.
            Clipboard.Clear();
        }

        private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
        {
            ((CustomDataGrid)target).OnCanExecutePaste(args);
        }

        protected virtual void OnCanExecutePaste(CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = CurrentCell.IsValid;
            args.Handled = true;
        }

        private static void OnExecutedPaste(object target, ExecutedRoutedEventArgs args)
        {
            ((CustomDataGrid)target).OnExecutedPaste(args);
        }

        protected virtual void OnExecutedPaste(ExecutedRoutedEventArgs args)
        {
            // Paste starts at the current row, and at the first column when whole rows are
            // selected, otherwise at the current column.
            int irow = Items.IndexOf(CurrentItem);
            int icol = SelectionUnit == DataGridSelectionUnit.FullRow ? 0 : Columns.IndexOf(CurrentColumn);
            int maxCol = Columns.Count;
            int i = 0;

            // Marks placed before and after the writes bracket this paste's undo entries.
            MainViewModel.UndoRedo.InsertMarkInUnDoRedo();

            List<object[]> clipboardData = ClipboardHelper.ParseClipboardData();

            if (clipboardData == null)
            {
                if (CustomDataGrid.clipboardData == null || CustomDataGrid.clipboardData.Count == 0)
                {
                    return;
                }
                else
                {
                    clipboardData = CustomDataGrid.clipboardData;
                }
            }

            // Counts rows needed beyond the grid's end: pasting 5 rows at row index 7 of 10 items
            // gives 5 - 3 = 2 new rows cloned from the current item.
            int freeCells = clipboardData.Count - (Items.Count - irow);
            if (freeCells > 0)
            {
                AddNewLike(CurrentItem, freeCells);
            }

            int row = irow;
            while (i < clipboardData.Count)
            {
                // Stops once the grid's rows run out, as when AddNewLike added nothing.
                if (row >= Items.Count)
                {
                    break;
                }

                // Cells fill left to right until the row's values or the grid's columns end; extra
                // values are dropped.
                for (int valueIndex = 0, col = icol; col < maxCol && valueIndex < clipboardData[i].Length; col++, valueIndex++)
                {
                    // A column receives a value only if its Tag is a CustomViewModelBase, whose
                    // Name selects the row's child element.
                    CustomViewModelBase colTag = ColumnFromDisplayIndex(col).GetValue(FrameworkElement.TagProperty) as CustomViewModelBase;
                    if (colTag != null)
                    {
                        CopyToCell(Items[row], colTag.Name, clipboardData[i][valueIndex]);
                    }
                }

                row++;
                i++;
            }

            MainViewModel.UndoRedo.InsertMarkInUnDoRedo();
        }

        public static List<object[]> ParseCellsData(IEnumerable<IGrouping<object, DataGridCellInfo>> cellList)
        {
            clipboardData = new List<object[]>();

            foreach (var cells in cellList)
            {
                // Each row's model is cloned once, and the copied cells take their data units from
                // that clone rather than the live item.
                DataUnit selectedItem = ((ItemVM)cells.Key).Model;
                DataUnit clonSelectedItem = DataOperators.CloneDataUnit(selectedItem, selectedItem.Parent, 1, false, false, false).Single();

                // values keeps the order of the selected cells; a cell whose column has no
                // CustomViewModelBase tag, or no child of that name, leaves null at its position.
                object[] values = new object[cells.Count()];
                int i = 0;
                foreach (var cell in cells)
                {
                    CustomViewModelBase colTag = cell.Column.GetValue(FrameworkElement.TagProperty) as CustomViewModelBase;
                    if (colTag != null)
                    {
                        DataUnit copiedAttrib = clonSelectedItem.getAllChildren.SingleOrDefault(child => child.Name == colTag.Name);
                        values[i] = copiedAttrib;
                    }
                    i++;
                }

                clipboardData.Add(values);
            }

            return clipboardData;
        }

        public static void CopyToCell(object targetItem, string nameOfElementToModify, object newValue)
        {
            // Rows that are not ItemVM, and rows with no child named like the column, are skipped.
            if (!(targetItem is ItemVM))
                return;

            CustomViewModelBase elementToModify = ((ItemVM)targetItem).Children.SingleOrDefault(tat => tat.Name == nameOfElementToModify);

            if (elementToModify == null)
                return;

            // A copied DataUnit is applied only to an element of the same name, by copying its
            // attributes; a plain value such as a clipboard string is set on an AttributeVM;
            // anything else is ignored.
            if (newValue is DataUnit)
            {
                DataUnit copiedAttrib = (DataUnit)newValue;
                if (copiedAttrib.Name == elementToModify.Name)
                {
                    CustomViewModelBase.AtribCopier.CopyAttribs(copiedAttrib, elementToModify.Model, new string[0]);
                }
                else
                {
                    return;
                }
            }
            else if (elementToModify is AttributeVM)
            {
                ((AttributeVM)elementToModify).Value = newValue;
            }
            else
            {
                return;
            }

            // Reached only after something was written, so each changed cell gets one undo entry.
            MainViewModel.UndoRedo.InsertInUnDoRedoForReplaceAttribsValue(elementToModify.Model);
        }


        /// <summary>
        /// Adds amount new data units of the item's stereotype to its parent's model and records
        /// them for undo; does nothing unless the item is an ItemVM whose parent is editable.
        /// </summary>
        public static void AddNewLike(object cloneThis, int amount)
        {
            ItemVM cloneThisAsItemVM = cloneThis as ItemVM;
            if (cloneThisAsItemVM != null && cloneThisAsItemVM.Parent.Editable)
            {
                var newDataUnits = DataOperators.AddDataUnit(cloneThisAsItemVM.Parent.Model, cloneThisAsItemVM.Stereotype, amount, null, null);
                MainViewModel.UndoRedo.InsertInUnDoRedoForAddElements(newDataUnits);
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IECConfig.Views
{
    /// <summary>
    /// The data grid of DatagridView. Ctrl+V outside a cell editor reads the clipboard text as a
    /// spreadsheet copies it (a line per row, cells split by tabs) into clipboardData, takes the
    /// first and last selected rows and the first selected column in display order, and hands the
    /// writing to PasteDelegate. SelectedCellsContent holds what the selected cells show (the
    /// attribute view models), for the view model's SelectedGridCells; RefreshRow binds a row's cells
    /// again.
    /// </summary>
    public class PasteDataGrid : DataGrid
    {
        public static readonly DependencyProperty SelectedCellsContentProperty =
            DependencyProperty.Register("SelectedCellsContent", typeof(IList), typeof(PasteDataGrid));

        public Action PasteDelegate;
        public List<string[]> clipboardData = new List<string[]>();
        public int minRowIndex;
        public int maxRowIndex;
        public int startIndexOfDisplayCol;
        public bool hasAddedNewRow;

        public PasteDataGrid()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, OnExecutedPaste, OnCanExecutePaste));
        }

        public IList SelectedCellsContent
        {
            get { return (IList)GetValue(SelectedCellsContentProperty); }
            set { SetValue(SelectedCellsContentProperty, value); }
        }

        protected override void OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
        {
            base.OnSelectedCellsChanged(e);
            // A new list each time, so a OneWayToSource binding passes every change on. Cells of
            // rows that are not generated give null.
            SelectedCellsContent = SelectedCells
                .Select(cell => (cell.Column?.GetCellContent(cell.Item) as ContentPresenter)?.Content)
                .ToList();
        }

        /// <summary>
        /// Binds the cells of the row again: they bind their attribute once, so a row whose item now
        /// has other attributes (a signal whose path gives other acronyms) shows them after this.
        /// </summary>
        public void RefreshRow(DataGridRow row)
        {
            object item = row.DataContext;
            row.DataContext = null;
            row.DataContext = item;
        }

        private void OnCanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PasteDelegate != null && SelectedCells.Count > 0 && Clipboard.ContainsText();
        }

        private void OnExecutedPaste(object sender, ExecutedRoutedEventArgs e)
        {
            // A spreadsheet ends its copy with a line break, which gives no row.
            clipboardData = Clipboard.GetText()
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Select(line => line.Split('\t'))
                .ToList();
            if (clipboardData.Count > 0 && clipboardData.Last().All(string.IsNullOrEmpty))
            {
                clipboardData.RemoveAt(clipboardData.Count - 1);
            }

            List<int> rows = SelectedCells.Select(cell => Items.IndexOf(cell.Item)).Where(i => i >= 0).ToList();
            if (clipboardData.Count == 0 || rows.Count == 0)
            {
                return;
            }
            minRowIndex = rows.Min();
            maxRowIndex = rows.Max();
            startIndexOfDisplayCol = SelectedCells.Min(cell => cell.Column.DisplayIndex);
            hasAddedNewRow = false;

            PasteDelegate();
            e.Handled = true;
        }
    }
}

// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program): Range, a block of cells of an in-memory worksheet.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// How Count and a single index see a range: as cells, as rows (Rows, EntireRow) or as columns (Columns).
    /// </summary>
    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns
    }

    /// <summary>
    /// A rectangular block of a worksheet. Members reached through dynamic are found without regard to case, as COM dispatch
    /// finds them (callers write both .Value and .VALUE).
    /// </summary>
    public class Range : DynamicObject
    {
        private readonly Worksheet sheet;
        private readonly RangeKind kind;

        internal Range(Worksheet sheet, int row, int column, int rowCount, int columnCount, RangeKind kind = RangeKind.Cells)
        {
            this.sheet = sheet;
            this.kind = kind;
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int Row { get; }

        public int Column { get; }

        internal int RowCount { get; }

        internal int ColumnCount { get; }

        public int Count => kind == RangeKind.Rows ? RowCount : kind == RangeKind.Columns ? ColumnCount : RowCount * ColumnCount;

        public Range Rows => new Range(sheet, Row, Column, RowCount, ColumnCount, RangeKind.Rows);

        public Range Columns => new Range(sheet, Row, Column, RowCount, ColumnCount, RangeKind.Columns);

        public Range EntireRow => new Range(sheet, Row, 1, RowCount, Worksheet.MaxColumns, RangeKind.Rows);

        /// <summary>
        /// Two indexes: the cell at that row and column counted from this range's top-left cell. One index: the nth row,
        /// column or cell (left to right, then down), as the range is seen. Setting writes the value of that cell or block.
        /// </summary>
        public dynamic this[object RowIndex, [Optional] object ColumnIndex]
        {
            get
            {
                int first = Convert.ToInt32(RowIndex);
                if (ColumnIndex != null && ColumnIndex != Type.Missing)
                    return new Range(sheet, Row + first - 1, Column + Convert.ToInt32(ColumnIndex) - 1, 1, 1);
                if (kind == RangeKind.Rows)
                    return new Range(sheet, Row + first - 1, Column, 1, ColumnCount);
                if (kind == RangeKind.Columns)
                    return new Range(sheet, Row, Column + first - 1, RowCount, 1);
                return new Range(sheet, Row + (first - 1) / ColumnCount, Column + (first - 1) % ColumnCount, 1, 1);
            }
            set
            {
                ((Range)this[RowIndex, ColumnIndex]).Value = value;
            }
        }

        /// <summary>
        /// One cell: its value (null when empty). More cells: an object[,] indexed from 1.
        /// </summary>
        public dynamic Value
        {
            get { return Read(false); }
            set { Write(value); }
        }

        /// <summary>
        /// As Value, but dates come back as OLE automation numbers.
        /// </summary>
        public dynamic Value2
        {
            get { return Read(true); }
            set { Write(value); }
        }

        /// <summary>
        /// The shown text: "" for an empty cell; null when the cells of the range show different texts.
        /// </summary>
        public dynamic Text
        {
            get
            {
                List<string> texts = Positions().Select(p => TextOf(sheet.GetValue(p.Row, p.Column))).Distinct().Take(2).ToList();
                return texts.Count == 1 ? texts[0] : null;
            }
        }

        /// <summary>
        /// Height in points of the rows; null when they differ.
        /// </summary>
        public dynamic RowHeight
        {
            get
            {
                List<double> heights = Enumerable.Range(Row, RowCount).Select(sheet.GetRowHeight).Distinct().Take(2).ToList();
                return heights.Count == 1 ? heights[0] : null;
            }
            set
            {
                for (int row = Row; row < Row + RowCount; row++)
                    sheet.RowHeights[row] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// xlCellTypeLastCell: the cell at the last row and last column that hold a value (A1 on an empty sheet).
        /// </summary>
        public Range SpecialCells(XlCellType Type, [Optional] object Value)
        {
            int lastRow = sheet.Values.Count == 0 ? 1 : sheet.Values.Keys.Max(k => k.Row);
            int lastColumn = sheet.Values.Count == 0 ? 1 : sheet.Values.Keys.Max(k => k.Column);
            return new Range(sheet, lastRow, lastColumn, 1, 1);
        }

        /// <summary>
        /// The first cell of this range, going on from After (by default the top-left cell, which is thus searched last) and
        /// wrapping round, whose shown text is What (xlWhole) or contains it; null when none. Searches row by row, forward
        /// unless another direction is given, ignoring case unless MatchCase is true.
        /// </summary>
        public Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt,
            [Optional] object SearchOrder, [Optional] XlSearchDirection SearchDirection, [Optional] object MatchCase,
            [Optional] object MatchByte, [Optional] object SearchFormat)
        {
            string what = TextOf(What);
            bool whole = LookAt is XlLookAt lookAt && lookAt == XlLookAt.xlWhole;
            StringComparison comparison = MatchCase is bool matchCase && matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            Range start = After as Range ?? this;
            long size = (long)RowCount * ColumnCount;
            long from = IndexOf(start.Row, start.Column);
            bool forward = SearchDirection == XlSearchDirection.xlNext;

            (int Row, int Column)? found = sheet.Values
                .Where(cell => Contains(cell.Key.Row, cell.Key.Column))
                .Where(cell => whole ? string.Equals(TextOf(cell.Value), what, comparison) : TextOf(cell.Value).IndexOf(what, comparison) >= 0)
                .Select(cell => ((int Row, int Column)?)cell.Key)
                .OrderBy(key => ((forward ? IndexOf(key.Value.Row, key.Value.Column) - from : from - IndexOf(key.Value.Row, key.Value.Column)) - 1 + size) % size)
                .FirstOrDefault();
            return found == null ? null : new Range(sheet, found.Value.Row, found.Value.Column, 1, 1);
        }

        /// <summary>
        /// Without a destination the range is kept for PasteSpecial; with one, its values are copied there.
        /// </summary>
        public object Copy([Optional] object Destination)
        {
            if (Destination is Range destination)
                new Range(destination.sheet, destination.Row, destination.Column, RowCount, ColumnCount).Write(Read(true));
            else
                sheet.Workbook.Application.CopiedRange = this;
            return true;
        }

        /// <summary>
        /// Pastes what Copy kept. This model holds no cell formats, so xlPasteFormats leaves the cells as they are; with
        /// nothing copied it fails as Excel does.
        /// </summary>
        public object PasteSpecial(XlPasteType Paste, XlPasteSpecialOperation Operation, [Optional] object SkipBlanks, [Optional] object Transpose)
        {
            if (sheet.Workbook.Application.CopiedRange == null)
                throw new COMException("PasteSpecial method of Range class failed", SpreadsheetFile.ExcelError);
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            PropertyInfo property = GetType().GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            result = property?.GetValue(this);
            return property != null;
        }

        internal Range Resize(int rowCount, int columnCount) => new Range(sheet, Row, Column, rowCount, columnCount);

        private bool Contains(int row, int column) => row >= Row && row < Row + RowCount && column >= Column && column < Column + ColumnCount;

        private long IndexOf(int row, int column) => (long)(row - Row) * ColumnCount + (column - Column);

        private IEnumerable<(int Row, int Column)> Positions()
        {
            for (int row = Row; row < Row + RowCount; row++)
                for (int column = Column; column < Column + ColumnCount; column++)
                    yield return (row, column);
        }

        private object Read(bool datesAsNumbers)
        {
            Func<object, object> convert = value => datesAsNumbers && value is DateTime date ? date.ToOADate() : value;
            if (RowCount == 1 && ColumnCount == 1)
                return convert(sheet.GetValue(Row, Column));
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
            for (int row = 0; row < RowCount; row++)
                for (int column = 0; column < ColumnCount; column++)
                    values[row + 1, column + 1] = convert(sheet.GetValue(Row + row, Column + column));
            return values;
        }

        /// <summary>
        /// A two-dimensional array fills the cells it overlaps, a one-dimensional one the first row; any other value goes
        /// into every cell.
        /// </summary>
        private void Write(object value)
        {
            if (value is Array array && array.Rank == 2)
            {
                for (int row = 0; row < Math.Min(RowCount, array.GetLength(0)); row++)
                    for (int column = 0; column < Math.Min(ColumnCount, array.GetLength(1)); column++)
                        sheet.SetValue(Row + row, Column + column, array.GetValue(array.GetLowerBound(0) + row, array.GetLowerBound(1) + column));
            }
            else if (value is Array line && line.Rank == 1)
            {
                for (int column = 0; column < Math.Min(ColumnCount, line.Length); column++)
                    sheet.SetValue(Row, Column + column, line.GetValue(line.GetLowerBound(0) + column));
            }
            else
            {
                foreach ((int row, int column) in Positions())
                    sheet.SetValue(row, column, value);
            }
        }

        internal static string TextOf(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is bool flag)
                return flag ? "TRUE" : "FALSE";
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}

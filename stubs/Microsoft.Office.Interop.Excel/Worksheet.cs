// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program): _Worksheet and Worksheet, a sheet of cell values and row heights in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Cells hold only values, in a dictionary keyed by row and column, with no formats or formulas
    /// as Excel keeps.
    /// </summary>
    public interface _Worksheet
    {
        Range Cells { get; }
        Range Columns { get; }
        Range UsedRange { get; }
        SheetRanges Range { get; }
    }

    public class Worksheet : _Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
        /// <summary>
        /// Height in points of a row whose height was never set.
        /// </summary>
        internal const double StandardHeight = 15;

        internal readonly Dictionary<(int Row, int Column), object> Values = new Dictionary<(int Row, int Column), object>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
        }

        internal Workbook Workbook { get; }

        public string Name { get; set; }

        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns);

        public Range Columns => new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Columns);

        /// <summary>
        /// The smallest block holding every cell with a value; A1 on an empty sheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                // Only cells holding a value count here; Excel's used range also takes in cells
                // that are only formatted.
                if (Values.Count == 0)
                    return new Range(this, 1, 1, 1, 1);
                int top = Values.Keys.Min(k => k.Row), left = Values.Keys.Min(k => k.Column);
                return new Range(this, top, left, Values.Keys.Max(k => k.Row) - top + 1, Values.Keys.Max(k => k.Column) - left + 1);
            }
        }

        /// <summary>
        /// Range[Cell1, Cell2]: the block spanning both corners (addresses such as "A1" or "A1:C4", or ranges).
        /// </summary>
        public SheetRanges Range => new SheetRanges(this);

        public Range get_Range(object Cell1, [Optional] object Cell2) => Range[Cell1, Cell2];

        internal object GetValue(int row, int column) => Values.TryGetValue((row, column), out object value) ? value : null;

        /// <summary>
        /// Stores what the code wrote; null empties the cell.
        /// </summary>
        internal void SetValue(int row, int column, object value)
        {
            if (value == null)
                Values.Remove((row, column));
            else
                Values[(row, column)] = value;
        }

        /// <summary>
        /// Unset rows give a fixed 15 points, while Excel takes the standard height from the
        /// workbook's default font.
        /// </summary>
        internal double GetRowHeight(int row) => RowHeights.TryGetValue(row, out double height) ? height : StandardHeight;
    }

    /// <summary>
    /// What Worksheet.Range hands out so that callers can write Range[Cell1, Cell2].
    /// </summary>
    public sealed class SheetRanges
    {
        private static readonly Regex CellAddress = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");
        private readonly Worksheet sheet;

        internal SheetRanges(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Range this[object Cell1, [Optional] object Cell2]
        {
            get
            {
                (int top, int left, int bottom, int right) = Corners(Cell1);
                if (Cell2 != null && Cell2 != Type.Missing)
                {
                    (int top2, int left2, int bottom2, int right2) = Corners(Cell2);
                    top = Math.Min(top, top2);
                    left = Math.Min(left, left2);
                    bottom = Math.Max(bottom, bottom2);
                    right = Math.Max(right, right2);
                }
                return new Range(sheet, top, left, bottom - top + 1, right - left + 1);
            }
        }

        private static (int, int, int, int) Corners(object cell)
        {
            if (cell is Range range)
                return (range.Row, range.Column, range.Row + range.RowCount - 1, range.Column + range.ColumnCount - 1);
            string[] parts = Convert.ToString(cell).Split(':');
            (int top, int left) = Parse(parts[0]);
            (int bottom, int right) = parts.Length == 2 ? Parse(parts[1]) : (top, left);
            return (Math.Min(top, bottom), Math.Min(left, right), Math.Max(top, bottom), Math.Max(left, right));
        }

        private static (int Row, int Column) Parse(string address)
        {
            // Only A1-style addresses parse, so a defined name or a comma list of areas, which
            // Excel accepts, throws here.
            Match match = CellAddress.Match(address.Trim());
            if (!match.Success)
                throw new COMException("Method 'Range' of object '_Worksheet' failed: bad address " + address, SpreadsheetFile.ExcelError);
            int column = 0;
            foreach (char letter in match.Groups[1].Value.ToUpperInvariant())
                column = column * 26 + (letter - 'A' + 1);
            // Row 0 and rows or columns past the sheet's limits are not rejected as in Excel.
            return (int.Parse(match.Groups[2].Value), column);
        }
    }
}

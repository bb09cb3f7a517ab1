// Stand-in for Xceed DocX (Xceed.Words.NET): a table with its rows and cells, kept as WordprocessingML w:tbl, w:tr and w:tc elements.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class Table
    {
        private readonly int columnCount;
        private readonly List<Row> rows = new List<Row>();
        private float[] widthsPercentage;
        private Alignment alignment;
        private TableDesign design;
        private AutoFit autoFit;

        internal Table(int rowCount, int columnCount)
        {
            this.columnCount = columnCount;
            Element = new W.Table(new W.TableProperties(), new W.TableGrid());
            for (int i = 0; i < rowCount; i++)
                InsertRow();
        }

        internal W.Table Element { get; }

        private W.TableProperties Properties => Element.GetFirstChild<W.TableProperties>();

        public Alignment Alignment
        {
            get { return alignment; }
            set
            {
                alignment = value;
                // Any value other than center becomes left here. DocX aligns a table set to right
                // against the right margin.
                Properties.TableJustification = new W.TableJustification { Val = value == Alignment.center ? W.TableRowAlignmentValues.Center : W.TableRowAlignmentValues.Left };
            }
        }

        public TableDesign Design
        {
            get { return design; }
            set
            {
                design = value;
                Properties.TableStyle = new W.TableStyle { Val = value.ToString() };
            }
        }

        public AutoFit AutoFit
        {
            get { return autoFit; }
            set
            {
                autoFit = value;
                // The whole width between the margins (percent in fiftieths), with columns fitted to it.
                Properties.TableWidth = new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" };
                Properties.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Autofit };
            }
        }

        /// <summary>Appends a row with one empty cell per column.</summary>
        public Row InsertRow()
        {
            var row = new Row(columnCount);
            rows.Add(row);
            Element.AppendChild(row.Element);
            return row;
        }

        public void RemoveRow(int index)
        {
            rows[index].Element.Remove();
            rows.RemoveAt(index);
        }

        /// <summary>Column widths as percentages of the table width, one per column.</summary>
        public void SetWidthsPercentage(float[] widthsPercentage)
        {
            this.widthsPercentage = widthsPercentage;
        }

        /// <summary>Writes the grid and cell widths: the percentages given, else equal columns.</summary>
        internal void WriteWidths(int textWidthTwips)
        {
            float[] widths = widthsPercentage ?? Enumerable.Repeat(100f / columnCount, columnCount).ToArray();
            var grid = Element.GetFirstChild<W.TableGrid>();
            grid.RemoveAllChildren();
            foreach (float width in widths)
                grid.AppendChild(new W.GridColumn { Width = ((int)(textWidthTwips * width / 100)).ToString(CultureInfo.InvariantCulture) });
            foreach (Row row in rows)
            {
                int column = 0;
                foreach (Cell cell in row.Cells)
                {
                    float width = widths.Skip(column).Take(cell.Span).Sum();
                    cell.Properties.TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Pct, Width = ((int)(width * 50)).ToString(CultureInfo.InvariantCulture) };
                    column += cell.Span;
                }
            }
        }
    }

    public class Row
    {
        internal Row(int columnCount)
        {
            Element = new W.TableRow();
            Cells = new List<Cell>();
            for (int i = 0; i < columnCount; i++)
            {
                var cell = new Cell();
                Cells.Add(cell);
                Element.AppendChild(cell.Element);
            }
        }

        internal W.TableRow Element { get; }

        public List<Cell> Cells { get; }

        /// <summary>The paragraphs of the row's cells, cell after cell.</summary>
        public List<Paragraph> Paragraphs => Cells.SelectMany(cell => cell.Paragraphs).ToList();

        /// <summary>Joins cells startIndex..endIndex into the first of them, which keeps the paragraphs that hold text.</summary>
        public void MergeCells(int startIndex, int endIndex)
        {
            Cell first = Cells[startIndex];
            foreach (Cell cell in Cells.GetRange(startIndex + 1, endIndex - startIndex))
            {
                foreach (Paragraph paragraph in cell.Paragraphs.Where(p => p.Element.InnerText.Length > 0))
                {
                    paragraph.Element.Remove();
                    first.Element.AppendChild(paragraph.Element);
                    first.Paragraphs.Add(paragraph);
                }
                first.Span += cell.Span;
                cell.Element.Remove();
                Cells.Remove(cell);
            }
            first.Properties.GridSpan = new W.GridSpan { Val = first.Span };
        }
    }

    public class Cell
    {
        private Color fillColor;

        internal Cell()
        {
            var paragraph = new Paragraph(new W.Paragraph());
            Element = new W.TableCell(new W.TableCellProperties(), paragraph.Element);
            Paragraphs = new List<Paragraph> { paragraph };
        }

        internal W.TableCell Element { get; }

        internal W.TableCellProperties Properties => Element.TableCellProperties;

        /// <summary>Grid columns this cell covers.</summary>
        internal int Span { get; set; } = 1;

        public List<Paragraph> Paragraphs { get; }

        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                Properties.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = string.Format("{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B) };
            }
        }
    }
}

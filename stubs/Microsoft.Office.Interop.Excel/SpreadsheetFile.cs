// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program): SaveAs writes and Open reads XML Spreadsheet 2003 files (one XML file, whatever the extension).
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Workbook element, one Worksheet (ss:Name) per sheet, Table, Row (ss:Index, ss:Height), Cell (ss:Index) and
    /// Data (ss:Type String, Number, Boolean or DateTime).
    /// </summary>
    internal static class SpreadsheetFile
    {
        /// <summary>
        /// The HRESULT Excel gives when a method fails.
        /// </summary>
        internal const int ExcelError = unchecked((int)0x800A03EC);

        private static readonly XNamespace Ss = "urn:schemas-microsoft-com:office:spreadsheet";

        internal static void Write(Workbook workbook, string path)
        {
            // Writes only sheet names, row heights and cell values, with no Styles element, column
            // widths or formulas, whereas Excel's SaveAs keeps a workbook's formatting and
            // formulas in the file.
            XElement book = new XElement(Ss + "Workbook", new XAttribute("xmlns", Ss), new XAttribute(XNamespace.Xmlns + "ss", Ss),
                workbook.Sheets.Items.Select(sheet => new XElement(Ss + "Worksheet", new XAttribute(Ss + "Name", sheet.Name),
                    new XElement(Ss + "Table",
                        sheet.Values.Keys.Select(k => k.Row).Concat(sheet.RowHeights.Keys).Distinct().OrderBy(r => r).Select(row =>
                            new XElement(Ss + "Row", new XAttribute(Ss + "Index", row),
                                sheet.RowHeights.TryGetValue(row, out double height) ? new XAttribute(Ss + "Height", height.ToString(CultureInfo.InvariantCulture)) : null,
                                sheet.Values.Where(cell => cell.Key.Row == row).OrderBy(cell => cell.Key.Column).Select(cell =>
                                    new XElement(Ss + "Cell", new XAttribute(Ss + "Index", cell.Key.Column), DataOf(cell.Value)))))))));
            try
            {
                new XDocument(new XDeclaration("1.0", "utf-8", null), new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""), book).Save(path);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException)
            {
                throw new COMException("Cannot access '" + path + "'. " + ex.Message, ExcelError);
            }
        }

        internal static void Read(Workbook workbook, string path)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(path);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                throw new COMException("'" + path + "' could not be opened as an XML Spreadsheet 2003 workbook. " + ex.Message, ExcelError);
            }
            if (document.Root.Name != Ss + "Workbook")
                throw new COMException("'" + path + "' is not an XML Spreadsheet 2003 workbook.", ExcelError);
            foreach (XElement worksheet in document.Root.Elements(Ss + "Worksheet"))
            {
                Worksheet sheet = new Worksheet(workbook, (string)worksheet.Attribute(Ss + "Name"));
                workbook.Sheets.Items.Add(sheet);
                int row = 0;
                foreach (XElement rowElement in worksheet.Elements(Ss + "Table").Elements(Ss + "Row"))
                {
                    row = (int?)rowElement.Attribute(Ss + "Index") ?? row + 1;
                    if (rowElement.Attribute(Ss + "Height") != null)
                        sheet.RowHeights[row] = double.Parse((string)rowElement.Attribute(Ss + "Height"), CultureInfo.InvariantCulture);
                    int column = 0;
                    foreach (XElement cell in rowElement.Elements(Ss + "Cell"))
                    {
                        column = (int?)cell.Attribute(Ss + "Index") ?? column + 1;
                        XElement data = cell.Element(Ss + "Data");
                        if (data != null)
                            sheet.SetValue(row, column, ValueOf(data));
                    }
                }
            }
        }

        private static XElement DataOf(object value)
        {
            string type = "String", text;
            if (value is bool flag)
            {
                type = "Boolean";
                text = flag ? "1" : "0";
            }
            else if (value is DateTime date)
            {
                type = "DateTime";
                text = date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            else if (value is IConvertible number && number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal)
            {
                type = "Number";
                text = number.ToString(CultureInfo.InvariantCulture);
            }
            else
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return new XElement(Ss + "Data", new XAttribute(Ss + "Type", type), text);
        }

        private static object ValueOf(XElement data)
        {
            switch ((string)data.Attribute(Ss + "Type"))
            {
                case "Number":
                    return double.Parse(data.Value, CultureInfo.InvariantCulture);
                case "Boolean":
                    return data.Value == "1";
                case "DateTime":
                    return DateTime.Parse(data.Value, CultureInfo.InvariantCulture);
                // A Data element of type Error, or of any other type, comes back as its text in
                // this stub, whereas Excel gives an error cell's Value as an Int32 error code.
                default:
                    return data.Value;
            }
        }
    }
}

// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program): the enumerations the callers name, with the members they use.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate
    {
        xlWBATWorksheet
    }

    /// <summary>
    /// Accepted by SaveAs; the stand-in writes XML Spreadsheet 2003 whatever format is asked for.
    /// </summary>
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook
    }

    public enum XlLookAt
    {
        xlWhole
    }

    public enum XlSearchDirection
    {
        xlNext
    }

    public enum XlCellType
    {
        xlCellTypeLastCell
    }

    public enum XlPasteType
    {
        xlPasteFormats
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone
    }
}

// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program): Application and Workbooks over an in-memory workbook model.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// An Excel session held in this process: its open workbooks and the range last copied.
    /// </summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        /// <summary>
        /// Kept only; there is no window to show.
        /// </summary>
        public bool Visible { get; set; }

        public Workbooks Workbooks { get; }

        /// <summary>
        /// The range given to Range.Copy without a destination, read by Range.PasteSpecial.
        /// </summary>
        internal Range CopiedRange { get; set; }

        /// <summary>
        /// Closes every open workbook without saving it.
        /// </summary>
        public void Quit()
        {
            Workbooks.OpenBooks.Clear();
            CopiedRange = null;
        }
    }

    public class Workbooks
    {
        private readonly Application application;
        internal readonly List<Workbook> OpenBooks = new List<Workbook>();

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// A new unsaved workbook with one empty worksheet.
        /// </summary>
        public Workbook Add([Optional] object Template)
        {
            Workbook workbook = new Workbook(application, null);
            workbook.Sheets.Items.Add(new Worksheet(workbook, "Sheet1"));
            OpenBooks.Add(workbook);
            return workbook;
        }

        /// <summary>
        /// Loads a workbook that SaveAs wrote (XML Spreadsheet 2003). Only the file name is used; a missing or unreadable
        /// file throws COMException as Excel does.
        /// </summary>
        public Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format,
            [Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended,
            [Optional] object Origin, [Optional] object Delimiter, [Optional] object Editable, [Optional] object Notify,
            [Optional] object Converter, [Optional] object AddToMru)
        {
            Workbook workbook = new Workbook(application, System.IO.Path.GetFullPath(Filename));
            SpreadsheetFile.Read(workbook, workbook.FullName);
            OpenBooks.Add(workbook);
            return workbook;
        }
    }
}

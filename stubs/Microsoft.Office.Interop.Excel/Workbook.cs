// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program): _Workbook, Workbook and Sheets of the in-memory workbook model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Workbook
    {
        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
    }

    public class Workbook : _Workbook
    {
        private readonly Application application;

        internal Workbook(Application application, string fullName)
        {
            this.application = application;
            FullName = fullName;
            Sheets = new Sheets(this);
        }

        internal Application Application => application;

        /// <summary>
        /// The file the workbook was opened from or last saved to; null while it was never saved.
        /// </summary>
        internal string FullName { get; private set; }

        public Sheets Sheets { get; }

        public Sheets Worksheets => Sheets;

        /// <summary>
        /// Writes the workbook as XML Spreadsheet 2003 whatever FileFormat asks for, overwriting the file.
        /// </summary>
        public void SaveAs(object Filename, [Optional] object FileFormat)
        {
            string path = System.IO.Path.GetFullPath((string)Filename);
            SpreadsheetFile.Write(this, path);
            FullName = path;
        }

        /// <summary>
        /// Saves first only when SaveChanges is true (to Filename when given); otherwise changes are dropped.
        /// </summary>
        public void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook)
        {
            if (SaveChanges is bool save && save)
            {
                object target = Filename is string ? Filename : FullName;
                if (target == null)
                    throw new COMException("The workbook has never been saved and no file name was given.", SpreadsheetFile.ExcelError);
                SaveAs(target);
            }
            application.Workbooks.OpenBooks.Remove(this);
        }
    }

    /// <summary>
    /// The worksheets of a workbook, indexed from 1 or by name.
    /// </summary>
    public class Sheets : IEnumerable
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// A new empty worksheet named SheetN (the first N not taken), placed before Before or after After; by default
        /// before the first sheet, as Excel does. Count and Type are not used.
        /// </summary>
        public dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type)
        {
            int n = 1;
            while (Items.Exists(s => string.Equals(s.Name, "Sheet" + n, StringComparison.OrdinalIgnoreCase)))
                n++;
            Worksheet sheet = new Worksheet(workbook, "Sheet" + n);
            int index = After is Worksheet after ? Items.IndexOf(after) + 1 : Before is Worksheet before ? Items.IndexOf(before) : 0;
            Items.Insert(Math.Max(0, index), sheet);
            return sheet;
        }

        public int Count => Items.Count;

        public dynamic this[object Index]
        {
            get
            {
                Worksheet sheet = Index is string name
                    ? Items.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                    : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= Items.Count ? Items[Convert.ToInt32(Index) - 1] : null;
                if (sheet == null)
                    throw new COMException("Invalid index.", unchecked((int)0x8002000B));
                return sheet;
            }
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}

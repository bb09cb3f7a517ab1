/*
 * Reads the system clipboard and turns it into rows of cells for pasting into a grid.
 * ParseClipboardData prefers CSV data over plain text and picks the matching row parser. It splits
 * the content into rows on CRLF and returns null when neither format is present or no rows remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using IEDFeatures.ViewModels;

using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;

namespace IEDFeatures._Library
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// Row parser chosen by ParseClipboardData for the clipboard format it found.
        /// </summary>
        public delegate string[] ParseFormat(string value);

        public static List<object[]> ParseClipboardData()
        {
            List<object[]> clipboardData = null;
            object text;
            ParseFormat format = null;
            var dataObject = Clipboard.GetDataObject();
            // CSV is tried first, so data offered in both formats is read as CSV.
            if ((text = dataObject.GetData(DataFormats.CommaSeparatedValue)) != null)
            {
                format = ParseCsvFormat;
            }
            else if ((text = dataObject.GetData(DataFormats.Text)) != null)
            {
                format = ParseTextFormat;
            }
            
            if (format != null)
            {
                var str = text as string;
                // A MemoryStream payload is read to its end as text.
                if (str == null && text is MemoryStream)
                {
                    str = new StreamReader(text as MemoryStream).ReadToEnd();
                }

                // Rows are split on CRLF only, with empty rows dropped; "a\tb\r\nc\td\r\n" gives
                // two rows.
                string[] table = str.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (table.Length != 0)
                {
                    clipboardData = new List<object[]>();
                    // A row consisting only of a NUL character is skipped.
                    foreach (string row in table.Where(it => it != "\0"))
                    {
                        clipboardData.Add(format(row));
                    }
                }
            }
            return clipboardData;
        }

        public static string[] ParseCsvFormat(string value)
        {
            return ParseCsvOrTextFormat(value, true);
        }

        public static string[] ParseTextFormat(string value)
        {
            return ParseCsvOrTextFormat(value, false);
        }

        private static string[] ParseCsvOrTextFormat(string value, bool isCSV)
        {
            char[] tsvSeparator = new char[] { '\t' };
            char[] csvSeparators = new char[] { ',', ';' };
            // CSV cells split on both commas and semicolons, text cells on tabs only; "1;2,3" read
            // as CSV gives three cells.
            char[] separators = isCSV ? csvSeparators : tsvSeparator;
            return value.Split(separators);
        }
    }
}

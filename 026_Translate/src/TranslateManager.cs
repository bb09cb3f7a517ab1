/*
 * Ensures the translation workbook exists before the translation dialog opens. Launch first calls
 * GetConfigTranslate, which builds a seed workbook through Excel automation when the file is
 * missing. Only if that check succeeds does Launch create ventTranslate; it shows the dialog, or
 * reports a file error naming the workbook. Failures in the check are reported through message
 * boxes, and the wait cursor is cleared on every exit.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;
using System.Windows.Input;
using Translate.Views;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Translate
{
    public class TranslateManager
    {
        internal const string TranslateFileName = "ConfTransDict.xlsx";
        internal static readonly string TranslateFolderPath = Constants.DatabaseFolder + @"ConfigTranslation\";

        internal const string IEDRefInTemplate = "IEDRefInTemplate";
        /// <summary>
        /// The folder path ends in a backslash, so plain concatenation yields a valid file path.
        /// </summary>
        private string TranslateFilePath = TranslateFolderPath + TranslateFileName;

        private BusyIndicator busyIndicator = new BusyIndicator();

        public void Launch(object obj)
        {
            // A false result means a message has already been shown, so Launch just stops.
            if (!GetConfigTranslate()) return;
            ventTranslate vtranslate = new ventTranslate();
            // ErrorFile is read right after construction, and when true the dialog is never shown.
            if(vtranslate.ErrorFile == false)
                vtranslate.ShowDialog();
            else
            {
                ShowErrorWindow(UITextLookupConverter.Traduccion(Constants.ErrorCodes[19]) + ": " + TranslateFileName);
            }
        }

        private bool GetConfigTranslate()
        {
            Cursor prevCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Only a missing file triggers creation, so an existing workbook is never
                // overwritten.
                if (System.IO.File.Exists(TranslateFilePath) == false)
                {
                    if (System.IO.Directory.Exists(TranslateFolderPath) == false)
                        System.IO.Directory.CreateDirectory(TranslateFolderPath);

                    Microsoft.Office.Interop.Excel.Application excelApp = null;
                    try
                    {
                        excelApp = new Microsoft.Office.Interop.Excel.Application();
                    }
                    catch (Exception)
                    {
                        // Excel is needed only to create the file, so failing to start it aborts
                        // the launch.
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion(Constants.ErrorCodes[2023]), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    if (excelApp == null)
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, UITextLookupConverter.Traduccion(Constants.ErrorCodes[2023]), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    excelApp.Visible = false;
                    // xlWBATWorksheet gives a workbook with a single sheet, and Excel collections
                    // are 1-based, so index 1 is that sheet.
                    Microsoft.Office.Interop.Excel.Workbook excelBook = excelApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                    Microsoft.Office.Interop.Excel.Worksheet excelSheet = excelBook.Worksheets[1];

                    // Row 1 holds the header: a tag column, then four language columns.
                    excelSheet.Cells[1, 1] = "TAG";
                    excelSheet.Cells[1, 2] = "SP";
                    excelSheet.Cells[1, 3] = "EN";
                    excelSheet.Cells[1, 4] = "FR";
                    excelSheet.Cells[1, 5] = "PT";

                    // Row 2 is one sample entry with the same tag in each language.
                    excelSheet.Cells[2, 1] = "A000";
                    excelSheet.Cells[2, 2] = "Ejemplo";
                    excelSheet.Cells[2, 3] = "Example";
                    excelSheet.Cells[2, 4] = "Exemple";
                    excelSheet.Cells[2, 5] = "Exemplo";

                    // xlOpenXMLWorkbook matches the .xlsx extension of TranslateFileName.
                    excelBook.SaveAs(TranslateFilePath, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook);
                    ((Microsoft.Office.Interop.Excel._Workbook)excelBook).Close();
                    excelApp.Quit();

                }

                return true;
            }
            catch (Exception ex)
            {
                // Any other failure, such as folder creation or SaveAs, is shown with its message
                // and blocks the launch.
                ShowErrorWindow(ex.Message);
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private static void ShowErrorWindow(string message)
        {
            // The cursor is reset here so the message box does not appear under a wait cursor.
            Mouse.OverrideCursor = null;
            MessageBox.Show(System.Windows.Application.Current.MainWindow, message, UITextLookupConverter.Traduccion("OperationError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}

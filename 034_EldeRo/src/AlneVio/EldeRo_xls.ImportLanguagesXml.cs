/*
 * Turns one Excel sheet of translations into one XML language file per language column. The user
 * picks a workbook and an output folder. Excel is then started through COM only long enough to
 * copy the first sheet's used range into an array, and all later steps read that array. Rows 1 to
 * 3 hold each column's language code, icon and name, column 1 holds the acronym ids, and every
 * later row becomes one Acronym entry in each file. The ResRel argument chooses the file filter,
 * the output name pattern and whether an icon is written.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;

namespace AlneVio
{
    /// <summary>
    /// Carga el xml de recursos de idiomas 
    /// </summary>
    public static partial class EldeRo_xls
    {
        /// <summary>
        /// Importar Languages XML From Excel
        /// </summary>
        public static void ImportLanguagesXMLFromExcel(ResRel res_rel)
        {
            // The temp folder is the starting location for both the file dialog and the folder
            // dialog.
            string temp_path = Path.GetTempPath();

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.InitialDirectory = temp_path;

            // A ResRel other than these two leaves the dialog without a title or filter.
            if (res_rel == ResRel.Resources)
            {
                openFileDialog.Title = "Select " + resources_todos_xls;
                openFileDialog.Filter = resources_todos_xls + "|" + resources_todos_xls;
            }
            else if (res_rel == ResRel.RelayTexts)
            {
                openFileDialog.Title = "Select " + textosrelay_todos_xls;
                openFileDialog.Filter = textosrelay_todos_xls + "|" + textosrelay_todos_xls;
            }
            // Cancelling either dialog ends the import with nothing written.
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string[] file_names = openFileDialog.FileNames;
            // Multiselect is off, so only file_names[0] is ever used.
            if (file_names.Count() == 0)
            {
                return;
            }
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Selección destino para el fichero \"" + textosrelay_todos_xls + "\"";
            folderBrowserDialog.SelectedPath = temp_path;

            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string output_folder = folderBrowserDialog.SelectedPath;

            // --------------
            // Apertura de excel dinamica
            // --------------            
            Excel.Application oDynamic;
            // If Excel cannot be started, its error message is shown and nothing is written.
            try
            {
                // Excel.Application is the COM class 00024500-0000-0000-C000-000000000046.
                oDynamic = new Excel.Application();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // variables
            List<string> v_output_path_names = new List<string>();
            
            // ------------------------
            // Abrimos el excel inicial            
            // ------------------------                        
            oDynamic.Visible = false;
            // Opened read-only (third argument true); the workbook is closed and the Excel
            // instance quit once the sheet values have been read.
            Excel.Workbook workBook = oDynamic.Workbooks.Open(file_names[0],
                Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // ------------------------
            // creamos una matriz de objetos con los valores del excel
            // ------------------------
            System.Array value = ((Excel.Worksheet)workBook.Sheets[1]).UsedRange.Value2 as System.Array;
            // Value2 has already copied the cells into the array, so Excel can be shut down before
            // any processing, and all later reads use value alone.
            workBook.Close(false, Type.Missing, Type.Missing);
            oDynamic.Quit();
            // The array from Value2 is 1-based in both dimensions, so GetValue(1, 1) is the
            // top-left cell of the used range.
            int rows = value.GetLength(0);
            int columns = value.GetLength(1);
            string lang_code = value.GetValue(1, 1) as String;            
            string lang_icon = value.GetValue(2, 1) as String; ;            
            string string_lang_name = value.GetValue(3, 1) as String;

            List<System.IO.FileStream> v_streams = new List<System.IO.FileStream>();
            List<System.IO.StreamWriter> v_streamwriters = new List<StreamWriter>();
            string name_file;
            // The {0} placeholder takes the language code from row 1, so the code "es" gives
            // Resources_new.es.xml.
            if (res_rel == ResRel.Resources)
                name_file = @"Resources_new.{0}.xml";
            else name_file = @"RelayTexts_new.{0}.xml";

            // -----------------------
            // bucle para crear todos los streamwriters y objetos FileStream, de cada idioma
            // ------------------------
            // num_languages = 1, no hacer caso a esta columna, ya que en el idex no se utiliza
            int num_languages = 1;

            // convierte las "columnas" de 1-based to 0-based
            for (int i = 1; i < columns; i++)
            {
                string valor = value.GetValue(1, 1 + i) as String;
                if (valor != null && !string.IsNullOrEmpty(valor) && !string.IsNullOrWhiteSpace(valor))
                {
                    // num_languages starts at 1 for the acronym column, so after this loop it is
                    // one more than the number of non-blank codes in row 1. Later loops run i from
                    // 1 to num_languages - 1 and read column 1 + i, so the count of filled
                    // headers, not their positions, decides which columns are written: with two
                    // codes, columns 2 and 3 are used.
                    num_languages++;
                }                                    
            }

            // The separator is added once so each file name can be appended directly.
            output_folder += @"\";
            for (int i = 1; i < num_languages; i++)
            {
                string output_path_name = output_folder + string.Format(name_file, value.GetValue(1, 1 + i) as string);
                v_output_path_names.Add(output_path_name);
                // FileMode.Create overwrites an existing file of the same name. Stream i - 1 and
                // writer i - 1 belong to column 1 + i.
                var stream                  = new FileStream(output_path_name, FileMode.Create, FileAccess.Write); v_streams.Add(stream);
                // AutoFlush pushes each line to the stream as soon as it is written.
                var streamwriter            = new StreamWriter(stream, System.Text.Encoding.UTF8) { AutoFlush = true }; v_streamwriters.Add(streamwriter);
                streamwriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                streamwriter.WriteLine(@"<LanguageSettings xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">");
                streamwriter.WriteLine(@"	<Properties>");
                int i_campo = 3;
                // Within each column, row 3 is the language name, row 1 the code and row 2 the
                // icon. The icon row is read only for Resources files.
                string_lang_name = value.GetValue(i_campo, 1 + i) as String;
                streamwriter.WriteLine(@"		<LanguageName>{0}</LanguageName>", string_lang_name);                
                i_campo = 1;
                lang_code = value.GetValue(i_campo, 1 + i) as String;
                streamwriter.WriteLine(@"		<LanguageCode>{0}</LanguageCode>", lang_code);    
                if (res_rel == ResRel.Resources)
                {
                    i_campo = 2;
                    lang_icon = value.GetValue(i_campo, 1 + i) as String;
                    streamwriter.WriteLine(@"		<LanguageIcon>{0}</LanguageIcon>", lang_icon);
                }
                
                // These three properties are fixed values, the same for every language.
                streamwriter.WriteLine(@"		<IsRightToLeft>0</IsRightToLeft>");
                streamwriter.WriteLine(@"		<MinFontSize>10</MinFontSize>");
                streamwriter.WriteLine(@"		<HeadingFontSize>16</HeadingFontSize>");

                streamwriter.WriteLine(@"	</Properties>");
            }

            // -----------
            // escritura en cada stream writer de idioma
            // -----------
            for (int i = 0; i < v_streamwriters.Count; i++)            
                v_streamwriters[i].WriteLine(@"	<StringResources>");

            string acronym = null;
            for (int row = 4; row <= rows; row++)
            {
                // maxlong is shared by all languages in the row. It is the longest text length
                // times 1.2, floored at 127, then raised to the next multiple of 128 strictly
                // above it. A 200-character text gives 240 and then 256. Short or empty rows give
                // 127 and then 128. A result of exactly 256 becomes 384.
                int maxlong_rel = 127;
                for (int t = 1; t < num_languages; t++)
                {
                    // Cells that are empty or not text, such as numbers, come back as null through
                    // the as cast and do not count toward the length.
                    string val = value.GetValue(row, 1 + t) as String;
                    if (val != null)
                        maxlong_rel = Math.Max(maxlong_rel, (int)(val.Length * 1.2));
                }

                maxlong_rel = (maxlong_rel / 128) * 128 + 128;                

                // The acronym from column 1 is escaped once per row and reused in every language
                // file.
                acronym = ExpandeCaracteresXMLEscapeMarkup(value.GetValue(row, 1) as string);
                for (int i = 1; i < num_languages; i++)
                {
                    // Index i - 1 maps the 1-based language column loop onto the 0-based writer
                    // list.
                    string desc = value.GetValue(row, 1 + i) as string;
                    v_streamwriters[i-1].WriteLine(@"		<Acronym id=""{0}"" maxlong=""{1}"" ttype=""General"">", acronym, maxlong_rel);
                    if (desc != null)
                    {
                        desc = ExpandeCaracteresXMLEscapeValues(desc);
                        v_streamwriters[i-1].WriteLine(@"			<Desc>{0}</Desc>", desc);                    
                    }
                    else
                    {
                        // A missing translation still produces the Acronym entry with an empty
                        // Desc, so every file has the same ids in the same order.
                        v_streamwriters[i-1].WriteLine(@"			<Desc></Desc>");    
                    }
                    // The mask is a fixed constant for every entry.
                    v_streamwriters[i-1].WriteLine(@"			<Mask>0x0000</Mask>");
                    v_streamwriters[i-1].WriteLine(@"		</Acronym>");                    
                }                
            }

            // escritura del pié del fichero xml y cierre de fichero y stream
            
            for (int i = 0; i < v_streamwriters.Count; i++)
            {
                // Each file's footer closes the sections opened above. The writer is closed before
                // its underlying stream is disposed.
                v_streamwriters[i].WriteLine("	</StringResources>");
                v_streamwriters[i].WriteLine("</LanguageSettings>");
                v_streamwriters[i].Close();
                v_streams[i].Dispose();
            }
            // -------
            // mensaje informativo
            // -------            
            StringBuilder sb = new StringBuilder();
            sb.Clear();
            // The summary lists the source workbook and every generated path in the order the
            // files were created.
            sb.AppendFormat("Con el fichero\n\t{0}\n", file_names[0]);
            sb.AppendFormat("se han generado los ficheros\n");
            for (int i = 0; i < v_output_path_names.Count; i++)
            {
                sb.AppendFormat("\t{0}\n", v_output_path_names[i]);
            }
            MessageBox.Show(sb.ToString(),"Importar de excel");    
        }
    }
}

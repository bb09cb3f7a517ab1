/*
 * Converts one Excel workbook of translated texts into one text file per language in a folder the
 * user chooses, plus a report of texts longer than their allowed size. The method asks for the
 * workbook and the folder, then reads the first sheet through Excel interop. It walks five
 * sections in fixed order (textos_generales, magnitudes, sucesos, seniales, textos_mmi), each a
 * count row followed by that many data rows, and fills one Midioma_d per language column. Excel is
 * closed and its COM objects released before any language file is written, so the files are built
 * only from the in-memory lists. Each written file is then reread and rewritten in
 * Encoding.Default, and a final message lists every generated path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;

namespace AlneVio
{
    public static partial class EldeRo_xls
    {

		/// <summary>
		/// m_form is used only to show progress in its title bar while rows are read. If a dialog
		/// is cancelled, the chosen file is missing or Excel fails to start, the method ends before
		/// anything is written.
		/// </summary>
		public static void ImportLanguages_D_IDM_FromExcel( Form m_form)
		{
			string m_DirSalvarTemp = System.IO.Path.GetTempPath();  // "C:\Users\<Your User Name>\AppData\Local\Temp\";
			OpenFileDialog dialog_0 = new OpenFileDialog();
			dialog_0.Multiselect = false;
			dialog_0.InitialDirectory = m_DirSalvarTemp;
			// The same name serves as both the filter description and the pattern, so only files
			// matching it are listed.
			dialog_0.Title = "Select " + todos_00nn_d_idm_xls;
			dialog_0.Filter = todos_00nn_d_idm_xls + "|" + todos_00nn_d_idm_xls;
			if (dialog_0.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// Multiselect is off, so at most the first name is used; the count check only guards
			// against an empty array.
			string[] files_df = dialog_0.FileNames;
			if (files_df.Count() == 0)
			{
				return;
			}
			string fichero_xls = files_df[0];
			if (!File.Exists(fichero_xls))
			{
				System.Windows.Forms.MessageBox.Show(fichero_xls, "No existe el fichero para importar??!!");
				return;
			}
			// The destination folder also starts at the temp folder; it receives the size report
			// and all language files.
			FolderBrowserDialog dialog_d = new FolderBrowserDialog();
			dialog_d.Description = "Selección destino para los ficheros \"00*.d.idm\"";
			dialog_d.SelectedPath = m_DirSalvarTemp;
			DialogResult drs = dialog_d.ShowDialog();
			if (drs != DialogResult.OK)
			{
				return;
			}
			string dir_destino = dialog_d.SelectedPath;
			// Starting Excel is the only step with its own exception handling; if it fails the
			// user sees the message and nothing is created.
			Excel.Application ExcelAplicacion = null;
			try
			{
				ExcelAplicacion = new Excel.Application();
			}
			catch (Exception e_05)
			{
				System.Windows.Forms.MessageBox.Show(e_05.Message);
				return;
			}
			List<string> a_all_files_destino = new List<string>();
			ExcelAplicacion.Visible = false;
			// The third argument opens the workbook read-only, so this import never changes the
			// source sheet.
			Excel.Workbook wb = ExcelAplicacion.Workbooks.Open(fichero_xls
			 , Type.Missing, true, Type.Missing
			 , Type.Missing, Type.Missing, Type.Missing
			 , Type.Missing, Type.Missing, Type.Missing
			 , Type.Missing, Type.Missing, Type.Missing
			 );
			// Only the first sheet is read; sheet indexes in interop are one-based.
			Excel.Worksheet sheet1 = (Excel.Worksheet)wb.Sheets[1];
			Excel.Range rango_usado = sheet1.UsedRange;
			// contains all of the excel spreadsheet as an array
			object[,] arrCeldasExcel = rango_usado.Value2 as object[,];
			// Value2 of a multi-cell range is a one-based object array, so arrCeldasExcel[1, 2] is
			// row 1, column 2; r is used only as the total shown in the progress text.
			int r = arrCeldasExcel.GetLength(0);
			// find number of languages
			// row 3 is the header of the multi columns
			int c = 0;
			while ((string)rango_usado[3, c + 1].Text == "TEXTOS") c++; // celdas con "TEXTOS"
			// Row 3 is scanned from column 1 while the cell text is "TEXTOS", and the three
			// non-language columns are subtracted. Example: if columns 1 to 6 read "TEXTOS", c is
			// 6 and there are 3 languages, in columns 2 to 4.
			int numeroIdiomas = c - 3;
			int col_inicio_activos = 2;
			List<Midioma_d> a_idiomas = new List<Midioma_d>(numeroIdiomas);
			// Row 1 holds each language's name, which is later used to build its file name.
			int header_counter = 1; // so set it to one row based
			for (int j = 0; j < numeroIdiomas; j++)
			{
				a_idiomas.Add(new Midioma_d(arrCeldasExcel[header_counter,col_inicio_activos + j] as string));
			}
			// Row 2 holds the line written near the end of each language's file.
			header_counter = header_counter + 1;
			for (int j = 0; j < numeroIdiomas; j++)
			{
				a_idiomas[j].linea_final = arrCeldasExcel[header_counter, col_inicio_activos + j] as string;
			}

			// The size report is created in the destination folder and overwritten on every run;
			// AutoFlush writes it line by line.
			string fichero_errores = "errores_tamanio_datos.txt";
			string path_fichero_errores = dir_destino + @"\" + fichero_errores;
			FileStream ficheroErrores
				= new FileStream(path_fichero_errores, FileMode.Create, FileAccess.Write);
			StreamWriter writterErrores
				= new StreamWriter(ficheroErrores, System.Text.Encoding.UTF8);
			writterErrores.AutoFlush = true;

			// Skips the "TEXTOS" header row, so row 4 holds the number of textos_generales rows
			// that follow. If the count does not parse it becomes 0 and the section is read as
			// empty; the next count is then read two rows below.
			header_counter = header_counter + 2;
			int len_textos_generales;
			int.TryParse((string)(rango_usado[header_counter, 1]).Text, out len_textos_generales);
			header_counter++;
			for (int j = 0; j < len_textos_generales; j++)
			{
				string dm ;
				string cadena ;
				int len_m_idm;
				// Each data row holds the key in column 1, one text per language in columns 2 to
				// N+1 and the maximum size in column N+2. With 3 languages the size is in column
				// 5.
				dm = (rango_usado[header_counter, 1]).Text;
				// Surrounding double quotes are stripped from the key only in this section and in
				// textos_mmi; the other three sections keep the key exactly as displayed.
				dm = dm.Trim(new Char[] { '"' });
				// If the size does not parse, len_m_idm stays at 0, so every non-empty text in
				// that row is reported as too long.
				int.TryParse((string)(rango_usado[header_counter, 1 + a_idiomas.Count() + 1]).Text, out len_m_idm);
				for (int i = 0; i < a_idiomas.Count(); i++)
				{
					cadena = (rango_usado[header_counter, 2 + i]).Text;
					// A cell of "!!" means that language has no entry for this key and nothing is
					// added, so languages can end up with different counts for the same section.
					if (cadena == "!!")
					{

					}
					else
					{
						// "_"Se ha producido el error de diciembre del 2016_"\n__CHECKSUM ANT:_%04x_MODIFICADO:_%04x___"
						if (cadena.Length==0)
						{
							// Empty cells and a lone quote both become an empty quoted string. A
							// lone quote would otherwise pass both quote checks below unchanged,
							// since it both starts and ends with a quote.
							cadena = "\"\"";
						}
						if (cadena=="\"")
						{
							cadena = "\"\"";
						}
						// Every stored text is wrapped in double quotes, adding only the missing
						// side: abc becomes "abc", and "abc becomes "abc" as well.
						if (!cadena.StartsWith("\""))
						{
							cadena = "\"" + cadena;
						}
						if (!cadena.EndsWith("\""))
						{
							cadena += "\"";
						}
						{
							// ok ok ok  // Hay diferencias de tamaño
							if (cadena.Length - 2 > len_m_idm)
							{
								// Subtracting 2 discounts the surrounding quotes: "abcd" has
								// length 6, so a text of length 4 is reported when the allowed
								// size is 3. The text is stored either way.
								writterErrores.WriteLine("idioma={0}, textos_generales, cadena:{1}={2}, len_m_idm={3}"
									, nuevo_nombre_idioma(a_idiomas[i].nombre_idioma), cadena, cadena.Length - 2, len_m_idm);
							}
							a_idiomas[i].textos_generales.Add(new Terna(dm, cadena, len_m_idm));
						}
					}
				}
				header_counter++;
				// Every hundredth row the form title shows the current row and the total rows, for
				// example 400\1200.
				if (header_counter%100==0)
				{
					m_form.Text = header_counter.ToString() + "\\" + r.ToString();
				}
			}
			// Skips one row between the last data row of a section and the next count row; the
			// following sections repeat the same layout and text handling.
			header_counter++;
			int len_magnitudes;
			int.TryParse((string)(rango_usado[header_counter, 1]).Text, out len_magnitudes);
			header_counter++;
			for (int j = 0; j < len_magnitudes; j++)
			{
				string dm ;
				string cadena ;
				int len_m_idm;
				dm = (rango_usado[header_counter, 1]).Text;
				// Unlike textos_generales, magnitudes keys are stored as displayed, quotes
				// included.
				int.TryParse((string)(rango_usado[header_counter, 1 + a_idiomas.Count() + 1]).Text, out len_m_idm);
				for (int i = 0; i < a_idiomas.Count(); i++)
				{
					cadena = (rango_usado[header_counter, 2 + i]).Text;
					if (cadena == "!!")
					{

					}
					else
					{
						// "_"Se ha producido el error de diciembre del 2016_"\n__CHECKSUM ANT:_%04x_MODIFICADO:_%04x___"
						if (cadena.Length == 0)
						{
							cadena = "\"\"";
						}
						if (cadena == "\"")
						{
							cadena = "\"\"";
						}
						if (!cadena.StartsWith("\""))
						{
							cadena = "\"" + cadena;
						}
						if (!cadena.EndsWith("\""))
						{
							cadena += "\"";
						}
						{
							// ok ok ok  // Hay diferencias de tamaño
							if (cadena.Length - 2 > len_m_idm)
							{
								writterErrores.WriteLine("idioma={0}, magnitudes, cadena:{1}={2}, len_m_idm={3}"
									, nuevo_nombre_idioma(a_idiomas[i].nombre_idioma), cadena, cadena.Length - 2, len_m_idm);
							}
							a_idiomas[i].magnitudes.Add(new Terna(dm, cadena, len_m_idm));
						}
					}
				}
				header_counter++;
				if (header_counter%100==0)
				{
					m_form.Text = header_counter.ToString() + "\\" + r.ToString();
				}
			}

			// sucesos follow the same row layout and rules as magnitudes.
			header_counter++;
			int len_sucesos;
			int.TryParse((string)(rango_usado[header_counter, 1]).Text, out len_sucesos);
			header_counter++;
			for (int j = 0; j < len_sucesos; j++)
			{
				string dm ;
				string cadena ;
				int len_m_idm;
				dm = (rango_usado[header_counter, 1]).Text;
				int.TryParse((string)(rango_usado[header_counter, 1 + a_idiomas.Count() + 1]).Text, out len_m_idm);
				for (int i = 0; i < a_idiomas.Count(); i++)
				{
					cadena = (rango_usado[header_counter, 2 + i]).Text;
					if (cadena == "!!")
					{

					}
					else
					{
						// "_"Se ha producido el error de diciembre del 2016_"\n__CHECKSUM ANT:_%04x_MODIFICADO:_%04x___"
						if (cadena.Length == 0)
						{
							cadena = "\"\"";
						}
						if (cadena == "\"")
						{
							cadena = "\"\"";
						}
						if (!cadena.StartsWith("\""))
						{
							cadena = "\"" + cadena;
						}
						if (!cadena.EndsWith("\""))
						{
							cadena += "\"";
						}
						{
							// ok ok ok  // Hay diferencias de tamaño
							if (cadena.Length - 2 > len_m_idm)
							{
								writterErrores.WriteLine("idioma={0}, sucesos, cadena:{1}={2}, len_m_idm={3}"
									, nuevo_nombre_idioma(a_idiomas[i].nombre_idioma), cadena, cadena.Length - 2, len_m_idm);
							}
							a_idiomas[i].sucesos.Add(new Terna(dm, cadena, len_m_idm));
						}
					}
				}
				header_counter++;
				if (header_counter%100==0)
				{
					m_form.Text = header_counter.ToString() + "\\" + r.ToString();
				}
			}

			// seniales follow the same row layout and rules as magnitudes.
			header_counter++;
			int len_seniales;
			int.TryParse((string)(rango_usado[header_counter, 1]).Text, out len_seniales);
			header_counter++;
			for (int j = 0; j < len_seniales; j++)
			{
				string dm ;
				string cadena ;
				int len_m_idm;
				dm = (rango_usado[header_counter, 1]).Text;
				int.TryParse((string)(rango_usado[header_counter, 1 + a_idiomas.Count() + 1]).Text, out len_m_idm);
				for (int i = 0; i < a_idiomas.Count(); i++)
				{
					cadena = (rango_usado[header_counter, 2 + i]).Text;
					if (cadena == "!!")
					{

					}
					else
					{
						// "_"Se ha producido el error de diciembre del 2016_"\n__CHECKSUM ANT:_%04x_MODIFICADO:_%04x___"
						if (cadena.Length == 0)
						{
							cadena = "\"\"";
						}
						if (cadena == "\"")
						{
							cadena = "\"\"";
						}
						if (!cadena.StartsWith("\""))
						{
							cadena = "\"" + cadena;
						}
						if (!cadena.EndsWith("\""))
						{
							cadena += "\"";
						}
						{
							// ok ok ok  // Hay diferencias de tamaño
							if (cadena.Length - 2 > len_m_idm)
							{
								writterErrores.WriteLine("idioma={0}, seniales, cadena:{1}={2}, len_m_idm={3}"
									, nuevo_nombre_idioma(a_idiomas[i].nombre_idioma), cadena, cadena.Length - 2, len_m_idm);
							}
							a_idiomas[i].seniales.Add(new Terna(dm, cadena, len_m_idm));
						}
					}
				}
				header_counter++;
				if (header_counter%100==0)
				{
					m_form.Text = header_counter.ToString() + "\\" + r.ToString();
				}
			}

			// textos_mmi follow the same rules as textos_generales, with key quotes stripped.
			header_counter++;
			int len_textos_mmi;
			int.TryParse((string)(rango_usado[header_counter, 1]).Text, out len_textos_mmi);
			header_counter++;
			for (int j = 0; j < len_textos_mmi; j++)
			{
				string dm ;
				string cadena ;
				int len_m_idm;
				dm = (rango_usado[header_counter, 1]).Text;
				dm = dm.Trim(new Char[] { '"' });
				int.TryParse((string)(rango_usado[header_counter, 1 + a_idiomas.Count() + 1]).Text, out len_m_idm);
				for (int i = 0; i < a_idiomas.Count(); i++)
				{
					cadena = (rango_usado[header_counter, 2 + i]).Text;
					if (cadena == "!!")
					{

					}
					else
					{
						// "_"Se ha producido el error de diciembre del 2016_"\n__CHECKSUM ANT:_%04x_MODIFICADO:_%04x___"
						if (cadena.Length == 0)
						{
							cadena = "\"\"";
						}
						if (cadena == "\"")
						{
							cadena = "\"\"";
						}
						if (!cadena.StartsWith("\""))
						{
							cadena = "\"" + cadena;
						}
						if (!cadena.EndsWith("\""))
						{
							cadena += "\"";
						}
						// textos_mmi // fichero solo para mmi
						{
							// ok ok ok  // Hay diferencias de tamaño
							if (cadena.Length - 2 > len_m_idm)
							{
								writterErrores.WriteLine("idioma={0}, mmi, cadena:{1}={2}, len_m_idm={3}"
									, nuevo_nombre_idioma(a_idiomas[i].nombre_idioma), cadena, cadena.Length - 2, len_m_idm);
							}
							a_idiomas[i].textos_mmi.Add(new Terna(dm, cadena, len_m_idm));
						}
					}
				}
				header_counter++;
				if (header_counter%100==0)
				{
					m_form.Text = header_counter.ToString() + "\\" + r.ToString();
				}
			}
			// The report is closed before it is reread below, because the rewrite opens the same
			// path.
			writterErrores.Close();
			ficheroErrores.Dispose();
			// en teoria una limpieza
			{
				// Rereads the UTF-8 report and writes it back in Encoding.Default. The reader
				// consumes the byte-order mark rather than copying it, and WriteLine adds one more
				// line break at the end.
				StreamReader sr = new StreamReader(path_fichero_errores);
				string s = sr.ReadToEnd();
				sr.Close();
				StreamWriter so = new StreamWriter(path_fichero_errores, false, System.Text.Encoding.Default);
				so.WriteLine(s);
				so.Close();
			}

			// https://stackoverflow.com/questions/158706/how-to-properly-clean-up-excel-interop-objects-in-c-sharp

			try
			{
				// Closes the workbook without saving and quits Excel. A failure here is only
				// shown, and processing continues with the data already read.
				wb.Close(false, Type.Missing, Type.Missing);
				ExcelAplicacion.Quit();
				LiberaCOM(ExcelAplicacion);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Excepcion");
			}


			// Repeated collections let pending runtime wrappers for Excel objects be finalized;
			// the sheet and workbook are then released explicitly and collected once more.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			LiberaCOM(sheet1);  // hoja
			LiberaCOM(wb);  // Libro
			GC.Collect();
			GC.WaitForPendingFinalizers();

			// Writes one output file per language column, in sheet order.
			for (int kk = 0; kk < a_idiomas.Count(); kk++)
			{
				Midioma_d idioma = a_idiomas[kk];

				// "_new" is inserted after the first dot-separated part of the language name:
				// es.d.idm becomes es_new.d.idm, and a name without dots simply gets "_new"
				// appended.
				string[] bb = idioma.nombre_idioma.Split('.');
				string nuevo_nombre = "";
				string path;
				for (int i = 0; i < bb.Length; i++)
				{
					nuevo_nombre += bb[i];
					if (i == 0)
					{
						nuevo_nombre += "_new";
					}
					nuevo_nombre += ".";
				}
				// Drops the trailing dot that the loop adds after the last part.
				nuevo_nombre = nuevo_nombre.Remove(nuevo_nombre.Length - 1);
				path = dir_destino + @"\" + nuevo_nombre;
				a_all_files_destino.Add(path);

				FileStream ficheroEnviarDatos
				 = new FileStream(path, FileMode.Create, FileAccess.Write);
				StreamWriter writter
				 = new StreamWriter(ficheroEnviarDatos, System.Text.Encoding.UTF8);
				writter.AutoFlush = true;

				// Each section is written as its count line followed by one line per entry.
				writter.WriteLine("{0}", idioma.textos_generales.Count.ToString());
				// textos_generales and textos_mmi are sorted by key with ordinal comparison and
				// written as size, key, text; the other three sections keep sheet order and are
				// written as key, size, text.
				idioma.textos_generales = idioma.textos_generales.OrderBy(o => o.clave, StringComparer.Ordinal).ToList();
				for (int i = 0; i < idioma.textos_generales.Count; i++)
				{
					writter.WriteLine("{0},{1},{2}"
						, idioma.textos_generales[i].tamanio
						, idioma.textos_generales[i].clave
						, idioma.textos_generales[i].valor
						);

				}
				writter.WriteLine("{0}", idioma.magnitudes.Count.ToString());
				for (int i = 0; i < idioma.magnitudes.Count; i++)
				{
					writter.WriteLine("{0},{1},{2}"
						, idioma.magnitudes[i].clave
						, idioma.magnitudes[i].tamanio
						, idioma.magnitudes[i].valor
						);

				}
				writter.WriteLine("{0}", idioma.sucesos.Count.ToString());
				for (int i = 0; i < idioma.sucesos.Count; i++)
				{
					writter.WriteLine("{0},{1},{2}"
						, idioma.sucesos[i].clave
						, idioma.sucesos[i].tamanio
						, idioma.sucesos[i].valor
						);

				}
				writter.WriteLine("{0}", idioma.seniales.Count.ToString());
				for (int i = 0; i < idioma.seniales.Count; i++)
				{
					writter.WriteLine("{0},{1},{2}"
						, idioma.seniales[i].clave
						, idioma.seniales[i].tamanio
						, idioma.seniales[i].valor
						);

				}
				writter.WriteLine("{0}", idioma.textos_mmi.Count.ToString());
				idioma.textos_mmi = idioma.textos_mmi.OrderBy(o => o.clave, StringComparer.Ordinal).ToList();
				for (int i = 0; i < idioma.textos_mmi.Count; i++)
				{
					writter.WriteLine("{0},{1},{2}"
						, idioma.textos_mmi[i].tamanio
						, idioma.textos_mmi[i].clave
						, idioma.textos_mmi[i].valor
						);
				}
				// the relative sizes
				writter.WriteLine("{0}", idioma.textos_generales.Count.ToString());
				// A second block repeats each section's count, in the same section order, with one
				// placeholder line per entry.
				for (int i = 0; i < idioma.textos_generales.Count; i++)
				{
					writter.WriteLine("0x0000,\"\"");
				}
				writter.WriteLine("{0}", idioma.magnitudes.Count.ToString());
				for (int i = 0; i < idioma.magnitudes.Count; i++)
				{
					writter.WriteLine("0x0000,\"\"");
				}
				writter.WriteLine("{0}", idioma.sucesos.Count.ToString());
				for (int i = 0; i < idioma.sucesos.Count; i++)
				{
					writter.WriteLine("0x0000,\"\"");
				}
				writter.WriteLine("{0}", idioma.seniales.Count.ToString());
				for (int i = 0; i < idioma.seniales.Count; i++)
				{
					writter.WriteLine("0x0000,\"\"");
				}
				writter.WriteLine("{0}", idioma.textos_mmi.Count.ToString());
				for (int i = 0; i < idioma.textos_mmi.Count; i++)
				{
					writter.WriteLine("0x0000,\"\"");
				}

				// idioma.linea_final
				writter.WriteLine("1");
				// Together with the "1" line above, this closes the file: a count of 1, this
				// language's row-2 line, two empty lines and "f".
				writter.WriteLine(idioma.linea_final);
				writter.WriteLine("");
				writter.WriteLine("");
				writter.WriteLine("f");

				writter.Close();
				ficheroEnviarDatos.Dispose();
				// en teoria una limpieza
				{
					// Applies the same re-encoding as for the report, rewriting the finished UTF-8
					// file in Encoding.Default.
					StreamReader sr = new StreamReader(path);
					string s = sr.ReadToEnd();
					sr.Close();
					StreamWriter so = new StreamWriter(path, false, System.Text.Encoding.Default);
					so.WriteLine(s);
					so.Close();
				}
			}

			// The closing message names the source workbook, every generated file and the size
			// report.
			StringBuilder sb_07 = new StringBuilder();

			sb_07.AppendFormat("Con el fichero\n\t{0}\n\n", fichero_xls);
			sb_07.AppendFormat("se han generado los ficheros\n");
			for (int i = 0; i < a_all_files_destino.Count; i++)
			{
				sb_07.AppendFormat("\t{0}\n", a_all_files_destino[i]);
			}
			sb_07.AppendFormat("\n");
			sb_07.AppendFormat("Y un informe de errores de tamaño en\n\t{0}\n\n", path_fichero_errores);

			System.Windows.Forms.MessageBox.Show(sb_07.ToString(), "Importar de excel");
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Cymemex.Common.ResourceLibrary;
using Excel = Microsoft.Office.Interop.Excel;

namespace AlneVio
{
    /// <summary>
    /// Text export to Excel (the other way of the imports): the language files of the program
    /// (Resources/RelayTexts XML) and of the devices (.d.idm, .e.idm) are put side by side in one
    /// sheet, one column per language, in the layout the imports read back.
    /// </summary>
    public static partial class EldeRo_xls
    {
        /// <summary>
        /// Escapes a text for an XML attribute value.
        /// </summary>
        static string ExpandeCaracteresXMLEscapeMarkup(string texto)
        {
            if (texto == null)
                return string.Empty;
            return texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// Escapes a text for XML element content.
        /// </summary>
        static string ExpandeCaracteresXMLEscapeValues(string texto)
        {
            if (texto == null)
                return string.Empty;
            return texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Name of the file an import writes for a language: "_new" after the first dot-separated
        /// part, so "0001.d.idm" gives "0001_new.d.idm".
        /// </summary>
        static string nuevo_nombre_idioma(string nombre_idioma)
        {
            int punto = nombre_idioma.IndexOf('.');
            return punto < 0 ? nombre_idioma + "_new" : nombre_idioma.Substring(0, punto) + "_new" + nombre_idioma.Substring(punto);
        }

        #region Resources / RelayTexts
        /// <summary>
        /// Asks for the language files (Resources.xx.xml or RelayTexts.xx.xml) and a destination
        /// folder, and writes there the workbook ImportLanguagesXMLFromExcel reads.
        /// </summary>
        public static void ExportLanguagesXMLToExcel(ResRel res_rel)
        {
            string patron = res_rel == ResRel.Resources ? string.Format(Constants.LanguageDefnNameTemplate, "*") : string.Format(Constants.IEDLanguageDefnPathTemplate, "*");
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.InitialDirectory = Directory.Exists(Constants.LanguageDirectoryPath) ? Constants.LanguageDirectoryPath : Path.GetTempPath();
            openFileDialog.Title = "Select " + patron;
            openFileDialog.Filter = patron + "|" + patron;
            if (openFileDialog.ShowDialog() != DialogResult.OK || openFileDialog.FileNames.Length == 0)
                return;
            string destino = EligeCarpetaDestino(res_rel == ResRel.Resources ? resources_todos_xls : textosrelay_todos_xls);
            if (destino == null)
                return;
            string fichero_xls = ExportaIdiomasXML(openFileDialog.FileNames, destino + @"\" + (res_rel == ResRel.Resources ? resources_todos_xls : textosrelay_todos_xls));
            if (fichero_xls != null)
                MessageBox.Show(InformeExportacion(openFileDialog.FileNames, fichero_xls), "Exportar a excel");
        }

        /// <summary>
        /// Row 1 the language codes, row 2 the icons, row 3 the names, then one row per text id
        /// (column 1) with its text in each language; an id missing from a language leaves its
        /// cell empty. Returns the file written, or null after telling why.
        /// </summary>
        static string ExportaIdiomasXML(string[] ficheros, string fichero_xls)
        {
            List<string> ids = new List<string>();
            List<Dictionary<string, string>> textos = new List<Dictionary<string, string>>();
            object[,] cabecera = new object[3, ficheros.Length + 1];
            cabecera[0, 0] = "LanguageCode";
            cabecera[1, 0] = "LanguageIcon";
            cabecera[2, 0] = "LanguageName";
            for (int i = 0; i < ficheros.Length; i++)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ficheros[i]);
                cabecera[0, i + 1] = doc.SelectSingleNode("//Properties/LanguageCode")?.InnerText ?? Path.GetFileNameWithoutExtension(ficheros[i]);
                cabecera[1, i + 1] = doc.SelectSingleNode("//Properties/LanguageIcon")?.InnerText;
                cabecera[2, i + 1] = doc.SelectSingleNode("//Properties/LanguageName")?.InnerText;
                Dictionary<string, string> textos_idioma = new Dictionary<string, string>();
                foreach (XmlElement acronym in doc.SelectNodes("//StringResources/Acronym"))
                {
                    string id = acronym.GetAttribute("id");
                    if (textos_idioma.ContainsKey(id))
                        continue;
                    textos_idioma.Add(id, acronym["Desc"]?.InnerText ?? string.Empty);
                    if (!ids.Contains(id))
                        ids.Add(id);
                }
                textos.Add(textos_idioma);
            }

            object[,] celdas = new object[3 + ids.Count, ficheros.Length + 1];
            for (int f = 0; f < 3; f++)
                for (int c = 0; c <= ficheros.Length; c++)
                    celdas[f, c] = cabecera[f, c];
            for (int f = 0; f < ids.Count; f++)
            {
                celdas[3 + f, 0] = ids[f];
                for (int i = 0; i < ficheros.Length; i++)
                    celdas[3 + f, i + 1] = textos[i].TryGetValue(ids[f], out string texto) ? texto : null;
            }
            return GuardaLibro(celdas, fichero_xls);
        }
        #endregion

        #region nnnn.d.idm
        /// <summary>
        /// Asks for the device language files (00nn.d.idm) and a destination folder, and writes
        /// there the workbook ImportLanguages_D_IDM_FromExcel reads. The form's title shows the
        /// progress.
        /// </summary>
        public static void ExportLanguages_D_IDM_ToExcel(Form m_form)
        {
            string[] ficheros = EligeFicherosIdm("*.d.idm", todos_00nn_d_idm_xls);
            if (ficheros == null)
                return;
            string destino = EligeCarpetaDestino(todos_00nn_d_idm_xls);
            if (destino == null)
                return;
            List<Midioma_d> idiomas = new List<Midioma_d>();
            foreach (string fichero in ficheros)
            {
                m_form.Text = Path.GetFileName(fichero);
                idiomas.Add(LeeIdiomaD(fichero));
            }
            List<List<List<Terna>>> secciones = idiomas.Select(i => new List<List<Terna>> { i.textos_generales, i.magnitudes, i.sucesos, i.seniales, i.textos_mmi }).ToList();
            string fichero_xls = GuardaLibro(CeldasIdm(idiomas.Select(i => i.nombre_idioma).ToList(), idiomas.Select(i => i.linea_final).ToList(), secciones),
                destino + @"\" + todos_00nn_d_idm_xls);
            if (fichero_xls != null)
                MessageBox.Show(InformeExportacion(ficheros, fichero_xls), "Exportar a excel");
        }

        /// <summary>
        /// Reads a .d.idm file as ImportLanguages_D_IDM_FromExcel writes it: five sections (general
        /// texts and display texts as "size,key,text", quantities, events and signals as
        /// "key,size,text"), each after its count; then the relative sizes, and the closing line
        /// after the "1" that follows them.
        /// </summary>
        static Midioma_d LeeIdiomaD(string fichero)
        {
            Midioma_d idioma = new Midioma_d(Path.GetFileName(fichero));
            string[] lineas = File.ReadAllLines(fichero, Encoding.Default);
            int pos = 0;
            idioma.textos_generales = LeeSeccionIdm(lineas, ref pos, true);
            idioma.magnitudes = LeeSeccionIdm(lineas, ref pos, false);
            idioma.sucesos = LeeSeccionIdm(lineas, ref pos, false);
            idioma.seniales = LeeSeccionIdm(lineas, ref pos, false);
            idioma.textos_mmi = LeeSeccionIdm(lineas, ref pos, true);
            idioma.linea_final = LeeLineaFinal(lineas, pos, 5);
            return idioma;
        }
        #endregion

        #region nnnn.e.idm
        /// <summary>
        /// Asks for the device language files (00nn.e.idm) and a destination folder, and writes
        /// there the workbook ImportLanguages_E_IDM_FromExcel reads.
        /// </summary>
        public static void ExportLanguages_E_IDM_ToExcel(Form m_form)
        {
            string[] ficheros = EligeFicherosIdm("*.e.idm", todos_00nn_e_idm_xls);
            if (ficheros == null)
                return;
            string destino = EligeCarpetaDestino(todos_00nn_e_idm_xls);
            if (destino == null)
                return;
            List<Midioma_e> idiomas = new List<Midioma_e>();
            foreach (string fichero in ficheros)
            {
                m_form.Text = Path.GetFileName(fichero);
                string[] lineas = File.ReadAllLines(fichero, Encoding.Default);
                int pos = 0;
                Midioma_e idioma = new Midioma_e(Path.GetFileName(fichero));
                idioma.textos_e_zivercom_plus = LeeSeccionIdm(lineas, ref pos, true);
                idioma.textos_e_minolio = LeeSeccionIdm(lineas, ref pos, true);
                idioma.textos_e_lm = LeeSeccionIdm(lineas, ref pos, true);
                idioma.linea_final = LeeLineaFinal(lineas, pos, 3);
                idiomas.Add(idioma);
            }
            List<List<List<Terna>>> secciones = idiomas.Select(i => new List<List<Terna>> { i.textos_e_zivercom_plus, i.textos_e_minolio, i.textos_e_lm }).ToList();
            string fichero_xls = GuardaLibro(CeldasIdm(idiomas.Select(i => i.nombre_idioma).ToList(), idiomas.Select(i => i.linea_final).ToList(), secciones),
                destino + @"\" + todos_00nn_e_idm_xls);
            if (fichero_xls != null)
                MessageBox.Show(InformeExportacion(ficheros, fichero_xls), "Exportar a excel");
        }

        /// <summary>
        /// Reads the workbook ExportLanguages_E_IDM_ToExcel writes (row 1 the file names, row 2
        /// the closing lines, row 3 "TEXTOS" over the languages plus three, then three sections,
        /// each a count row and its entries, one empty row between) and writes one nnnn_new.e.idm
        /// per language: each section as "size,key,text" after its count, the relative sizes, and
        /// the closing line. Texts longer than their size are listed in errores_tamanio_datos.txt;
        /// a "!!" cell leaves that language out of that row. The form's title shows the progress.
        /// </summary>
        public static void ImportLanguages_E_IDM_FromExcel(Form m_form)
        {
            string[] ficheros = EligeFicherosIdm(todos_00nn_e_idm_xls, todos_00nn_e_idm_xls, false);
            if (ficheros == null)
                return;
            string fichero_xls = ficheros[0];
            if (!File.Exists(fichero_xls))
            {
                MessageBox.Show(fichero_xls, "No existe el fichero para importar??!!");
                return;
            }
            string dir_destino = EligeCarpetaDestino("00*.e.idm");
            if (dir_destino == null)
                return;

            Excel.Application excel;
            try
            {
                excel = new Excel.Application();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
            excel.Visible = false;
            Excel.Workbook wb = excel.Workbooks.Open(fichero_xls, Type.Missing, true);
            Excel.Worksheet hoja = (Excel.Worksheet)wb.Sheets[1];
            Excel.Range rango_usado = hoja.UsedRange;
            int columnas = 0;
            while ((string)rango_usado[3, columnas + 1].Text == "TEXTOS")
                columnas++;
            List<Midioma_e> idiomas = new List<Midioma_e>();
            for (int j = 0; j < columnas - 3; j++)
            {
                Midioma_e idioma = new Midioma_e((string)rango_usado[1, 2 + j].Text);
                idioma.linea_final = (string)rango_usado[2, 2 + j].Text;
                idiomas.Add(idioma);
            }

            string path_fichero_errores = dir_destino + @"\" + "errores_tamanio_datos.txt";
            List<string> errores = new List<string>();
            int fila = 4;
            string[] nombres_secciones = { "zivercom_plus", "minolio", "lm" };
            for (int s = 0; s < nombres_secciones.Length; s++)
            {
                int.TryParse((string)rango_usado[fila, 1].Text, out int num_textos);
                fila++;
                for (int t = 0; t < num_textos; t++, fila++)
                {
                    string clave = ((string)rango_usado[fila, 1].Text).Trim('"');
                    int.TryParse((string)rango_usado[fila, idiomas.Count + 2].Text, out int tamanio);
                    for (int i = 0; i < idiomas.Count; i++)
                    {
                        string cadena = (string)rango_usado[fila, 2 + i].Text;
                        if (cadena == "!!")
                            continue;
                        cadena = EntreComillas(cadena);
                        if (cadena.Length - 2 > tamanio)
                            errores.Add(string.Format("idioma={0}, {1}, cadena:{2}={3}, len_m_idm={4}", nuevo_nombre_idioma(idiomas[i].nombre_idioma), nombres_secciones[s], cadena, cadena.Length - 2, tamanio));
                        (s == 0 ? idiomas[i].textos_e_zivercom_plus : s == 1 ? idiomas[i].textos_e_minolio : idiomas[i].textos_e_lm).Add(new Terna(clave, cadena, tamanio));
                    }
                    if (fila % 100 == 0)
                        m_form.Text = fila.ToString() + "\\" + rango_usado.Rows.Count.ToString();
                }
                fila++;
            }
            wb.Close(false);
            excel.Quit();
            LiberaCOM(hoja);
            LiberaCOM(wb);
            LiberaCOM(excel);

            File.WriteAllLines(path_fichero_errores, errores, Encoding.Default);
            List<string> generados = new List<string>();
            foreach (Midioma_e idioma in idiomas)
            {
                string path = dir_destino + @"\" + nuevo_nombre_idioma(idioma.nombre_idioma);
                List<string> lineas = new List<string>();
                List<List<Terna>> secciones = new List<List<Terna>> { idioma.textos_e_zivercom_plus, idioma.textos_e_minolio, idioma.textos_e_lm };
                foreach (List<Terna> seccion in secciones)
                {
                    lineas.Add(seccion.Count.ToString());
                    lineas.AddRange(seccion.OrderBy(o => o.clave, StringComparer.Ordinal).Select(o => o.tamanio + "," + o.clave + "," + o.valor));
                }
                foreach (List<Terna> seccion in secciones)
                {
                    lineas.Add(seccion.Count.ToString());
                    lineas.AddRange(seccion.Select(o => "0x0000,\"\""));
                }
                lineas.AddRange(new[] { "1", idioma.linea_final, "", "", "f" });
                File.WriteAllLines(path, lineas, Encoding.Default);
                generados.Add(path);
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Con el fichero\n\t{0}\n\n", fichero_xls);
            sb.AppendFormat("se han generado los ficheros\n");
            foreach (string generado in generados)
                sb.AppendFormat("\t{0}\n", generado);
            sb.AppendFormat("\nY un informe de errores de tamaño en\n\t{0}\n\n", path_fichero_errores);
            MessageBox.Show(sb.ToString(), "Importar de excel");
        }
        #endregion

        #region Comunes
        /// <summary>
        /// The quoting the imports give a text: an empty text or a lone quote becomes "", and
        /// missing quotes at either end are added.
        /// </summary>
        static string EntreComillas(string cadena)
        {
            if (cadena.Length == 0 || cadena == "\"")
                return "\"\"";
            if (!cadena.StartsWith("\""))
                cadena = "\"" + cadena;
            if (!cadena.EndsWith("\""))
                cadena += "\"";
            return cadena;
        }

        /// <summary>
        /// Files to read (several unless multiple is false); null when cancelled.
        /// </summary>
        static string[] EligeFicherosIdm(string patron, string titulo, bool multiple = true)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = multiple;
            dialog.InitialDirectory = Path.GetTempPath();
            dialog.Title = "Select " + titulo;
            dialog.Filter = patron + "|" + patron;
            if (dialog.ShowDialog() != DialogResult.OK || dialog.FileNames.Length == 0)
                return null;
            return dialog.FileNames;
        }

        /// <summary>
        /// Folder to write to; null when cancelled.
        /// </summary>
        static string EligeCarpetaDestino(string fichero)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Selección destino para \"" + fichero + "\"";
            folderBrowserDialog.SelectedPath = Path.GetTempPath();
            if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
                return null;
            return folderBrowserDialog.SelectedPath;
        }

        static string InformeExportacion(string[] ficheros, string fichero_xls)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Con los ficheros\n");
            foreach (string fichero in ficheros)
                sb.AppendFormat("\t{0}\n", fichero);
            sb.AppendFormat("se ha generado el fichero\n\t{0}\n", fichero_xls);
            return sb.ToString();
        }

        /// <summary>
        /// One section of a .idm file: its count, then that many lines, "size,key,text" when
        /// tamanio_primero, else "key,size,text". A quoted key may hold commas; the text is the
        /// rest of the line.
        /// </summary>
        static List<Terna> LeeSeccionIdm(string[] lineas, ref int pos, bool tamanio_primero)
        {
            List<Terna> seccion = new List<Terna>();
            int.TryParse(pos < lineas.Length ? lineas[pos].Trim() : "", out int num);
            pos++;
            for (int i = 0; i < num && pos < lineas.Length; i++, pos++)
            {
                string linea = lineas[pos];
                int p = 0;
                string primero = CampoIdm(linea, ref p);
                string segundo = CampoIdm(linea, ref p);
                string valor = p <= linea.Length ? linea.Substring(Math.Min(p, linea.Length)) : "";
                int.TryParse(tamanio_primero ? primero : segundo, out int tamanio);
                seccion.Add(new Terna(tamanio_primero ? segundo : primero, valor, tamanio));
            }
            return seccion;
        }

        static string CampoIdm(string linea, ref int p)
        {
            int inicio = p;
            int fin = linea.Length > p && linea[p] == '"' ? linea.IndexOf('"', p + 1) : p - 1;
            int coma = linea.IndexOf(',', Math.Max(fin, p));
            if (coma < 0)
                coma = linea.Length;
            p = coma + 1;
            return linea.Substring(inicio, coma - inicio);
        }

        /// <summary>
        /// After the sections come as many relative-size blocks (count and lines), then "1" and the
        /// closing line.
        /// </summary>
        static string LeeLineaFinal(string[] lineas, int pos, int bloques)
        {
            for (int b = 0; b < bloques && pos < lineas.Length; b++)
            {
                int.TryParse(lineas[pos].Trim(), out int num);
                pos += num + 1;
            }
            return pos + 1 < lineas.Length ? lineas[pos + 1] : string.Empty;
        }

        /// <summary>
        /// The sheet the .idm imports read: row 1 the file names, row 2 the closing lines, row 3
        /// "TEXTOS" over the languages plus three columns, then per section a count row and one row
        /// per key of the first language (key, the text in each language, "!!" where a language
        /// lacks the key, the size), one empty row after each section.
        /// </summary>
        static object[,] CeldasIdm(List<string> nombres, List<string> lineas_finales, List<List<List<Terna>>> secciones_por_idioma)
        {
            int n = nombres.Count;
            int num_secciones = secciones_por_idioma[0].Count;
            int filas = 3 + Enumerable.Range(0, num_secciones).Sum(s => secciones_por_idioma[0][s].Count + 2);
            object[,] celdas = new object[filas, n + 3];
            for (int i = 0; i < n; i++)
            {
                celdas[0, 1 + i] = nombres[i];
                celdas[1, 1 + i] = lineas_finales[i];
            }
            for (int c = 0; c < n + 3; c++)
                celdas[2, c] = "TEXTOS";
            int fila = 3;
            for (int s = 0; s < num_secciones; s++)
            {
                List<Terna> modelo = secciones_por_idioma[0][s];
                List<Dictionary<string, Terna>> por_clave = secciones_por_idioma.Select(secciones =>
                {
                    Dictionary<string, Terna> d = new Dictionary<string, Terna>();
                    foreach (Terna t in secciones[s])
                        if (!d.ContainsKey(t.clave))
                            d.Add(t.clave, t);
                    return d;
                }).ToList();
                celdas[fila++, 0] = modelo.Count;
                foreach (Terna t in modelo)
                {
                    celdas[fila, 0] = t.clave;
                    int tamanio = 0;
                    for (int i = 0; i < n; i++)
                    {
                        bool esta = por_clave[i].TryGetValue(t.clave, out Terna ti);
                        celdas[fila, 1 + i] = esta ? ti.valor : "!!";
                        if (esta)
                            tamanio = Math.Max(tamanio, ti.tamanio);
                    }
                    celdas[fila, n + 1] = tamanio;
                    fila++;
                }
                fila++;
            }
            return celdas;
        }

        /// <summary>
        /// Writes the cells from A1 into a new workbook saved as fichero_xls. Returns the file, or
        /// null after telling why.
        /// </summary>
        static string GuardaLibro(object[,] celdas, string fichero_xls)
        {
            Excel.Application excel;
            try
            {
                excel = new Excel.Application();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
            excel.Visible = false;
            Excel.Workbook wb = excel.Workbooks.Add();
            Excel.Worksheet hoja = (Excel.Worksheet)wb.Sheets[1];
            try
            {
                Excel.Range inicio = hoja.Cells[1, 1];
                Excel.Range fin = hoja.Cells[celdas.GetLength(0), celdas.GetLength(1)];
                hoja.Range[inicio, fin].Value2 = celdas;
                wb.SaveAs(fichero_xls);
                return fichero_xls;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Exportar a excel");
                return null;
            }
            finally
            {
                wb.Close(false);
                excel.Quit();
                LiberaCOM(hoja);
                LiberaCOM(wb);
                LiberaCOM(excel);
            }
        }
        #endregion
    }
}

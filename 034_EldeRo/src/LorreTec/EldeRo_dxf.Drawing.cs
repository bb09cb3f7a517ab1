/*
 * Fills DXF templates with label values and writes each result to disk: a cover page, index pages
 * laid out inside the area framed by a red line in the template, and a loop over SVG panel pages.
 * Label replacement matches a text's whole value against dictionary keys, first in top-level MText
 * and Text, then in each Insert's attributes, then recursively through block entities and nested
 * inserts. The index builder loads the template again for each page, removes the red line,
 * replaces labels, draws a title band and inserts a table block, then saves. The panel loop
 * changes the caller's "a21" label and accumulates a page counter and index rows across pages. The
 * drawing helpers place lines, rectangles and text with the top-left corner as origin and y
 * decreasing downward.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml.XPath;
using EldeRo;

namespace LorreTec
{
    //Requisitos:System.Drawing assemblies
    public static partial class EldeRo_dxf
    {
        #region ========== Programacion DxF ==========

        /// <summary>
        /// Builds the cover from the template. The label set is the caller's labels plus fixed
        /// cover values, and the file is saved as nom_front_page inside path_dir_FrontPage_dxf.
        /// </summary>
        public static void DXF_FrontPage(string path_dir_FrontPage_dxf, Dictionary<string, string> etiqueta_texto, string nom_front_page, string Template_path_abs_par)
        {
            DxfDocument dxf_front_page = DxfDocument.Load(Template_path_abs_par);
            // The red line is found before any change so that it can be removed after the labels
            // are replaced; on the cover it is only reported and removed.
            Line line_diag = LocalizaDiagonalRoja(dxf_front_page);
            if (line_diag != null) TracerScreen.WriteLine("Diagonal roja en COVER!!??");
            Dictionary<string, string> etiqueta_front_page = new Dictionary<string, string>();
            etiqueta_front_page.Add("a19", "");
            etiqueta_front_page.Add("a20", "");
            etiqueta_front_page.Add("a22", "00");
            etiqueta_front_page.Add("a23", "01");
            // Keeps the part before the first dot, e.g. "COVER.dxf" gives "COVER" and "A.B.dxf"
            // gives "A".
            etiqueta_front_page.Add("a26", nom_front_page.Split('.').First()); //Sin extension
            // Union compares whole key/value pairs, so identical pairs collapse. If etiqueta_texto
            // already holds one of a19..a26 with a different value, ToDictionary throws on the
            // duplicate key. The 0 leaves a19 and a20 without a DOC suffix.
            ReemplazaTextosDXF(dxf_front_page, etiqueta_texto.Union(etiqueta_front_page).ToDictionary(k => k.Key, v => v.Value), 0);
            if (line_diag != null) dxf_front_page.RemoveEntity(line_diag);
            // CreateDirectory does nothing if the folder already exists, so saving into an
            // existing folder works.
            Directory.CreateDirectory(path_dir_FrontPage_dxf);
            dxf_front_page.Save(path_dir_FrontPage_dxf + "\\" + nom_front_page);
        }

        /// <summary>
        /// Splits the index rows into pages of n_lineas_index rows. Each page is a fresh template
        /// copy with page labels, a title band and a table block, saved as
        /// nom_index+"001"+letter+".dxf". Each saved path is appended to ficheros_generados.
        /// </summary>
        public static void IndexDxf(List<List<string>> index, IED ied, 
                                    string dir_current_listados_time_IEDName_path_listado_destino, 
                                    Dictionary<string, string> etiqueta_texto, 
                                    string nom_index, string Template_path_abs_par, List<string> ficheros_generados)
        {
            //Ojo index sin cabezera
            //Para cada pagina del Index se genera un un dxf

            //path_index solo es el path de los ficheros en IEDName. Tengo que quitar esa parte
            List<string> cabezera_index = new List<string>(new string[] { "Nº HOJA", "REVISIÓN", "FECHA", "DESCRIPCIÓN" , "PATH" });
            // Removes the last three path segments for the PATH column heading. Each pass passes
            // TrimEnd the set made of a backslash and the characters of the last segment, so it
            // strips trailing characters in that set. For example, "C:\out\T1\IED1\dest" loses
            // "\dest" and stops at the '1' of "IED1".
            string path_index = dir_current_listados_time_IEDName_path_listado_destino;
            for (int i = 0; i < 3; i++)
            {
                string ultima_dir = path_index.Split("\\".ToCharArray()).Last();
                path_index = path_index.TrimEnd((@"\" + ultima_dir).ToCharArray());
            }
            // The trimmed path is appended to the fifth heading, giving "PATH C:\out..." on every
            // page.
            cabezera_index[4] += " " + path_index;

            DxfDocument dxf_empty = DxfDocument.Load(Template_path_abs_par);

            // The template must contain a red line. Otherwise line_diag is null and reading its
            // points throws.
            Line line_diag = LocalizaDiagonalRoja(dxf_empty);
            // The red line's bounding box is taken as the drawable frame, whichever direction the
            // line was drawn in.
            double x_min = Math.Min(line_diag.StartPoint.X, line_diag.EndPoint.X);
            double x_max = Math.Max(line_diag.StartPoint.X, line_diag.EndPoint.X);
            double y_min = Math.Min(line_diag.StartPoint.Y, line_diag.EndPoint.Y);
            double y_max = Math.Max(line_diag.StartPoint.Y, line_diag.EndPoint.Y);
            double ancho = x_max - x_min;
            double alto = y_max - y_min;

            string font_family = "ROMANS";
            float height_font = 1.5f;
            Font font = new Font(font_family, height_font);
            // Half the measured width of "0" in the table font is passed to ObtenCajaGenerica with
            // the rows.
            double ancho_guion = TracerScreen.MeasureString("0", font, 0).Width / 2;
            double alto_celda = height_font * 2;
            // The header band is first set to an eighth of the frame height, then adjusted below
            // so the rows fill the rest exactly.
            double alto_cabezera = alto / 8;
            int n_lineas_index = (int)Math.Truncate((alto - alto_cabezera) / alto_celda); //Numero de lienas por index
            alto_cabezera = alto - (1 + n_lineas_index) * alto_celda;
            int n_index = index.Count / n_lineas_index;
            if (index.Count % n_lineas_index != 0) n_index++;   //Hay index de 1 o restantes, por tema decimales

            Dictionary<string, string> etiqueta_index = new Dictionary<string, string>();
            etiqueta_index.Add("a19", "");
            etiqueta_index.Add("a20", "");
            etiqueta_index.Add("a22", "");
            etiqueta_index.Add("a23", "");
            etiqueta_index.Add("a26", "");

            // One character per index page: page 0 uses '0', page 1 uses 'A', and so on. The
            // string has 26 characters, so a 27th page throws IndexOutOfRangeException.
            string LetJustificativoIndices = "0ABCDEFGHIJKLMNOPQRSTUVXYZ";
            // ind advances one page of rows at a time, so ind / n_lineas_index is the 0-based page
            // number.
            for (int ind = 0; ind < index.Count; ind += n_lineas_index)
            {
                // The template is reloaded for each page so that labels and drawing from the
                // previous page do not carry over.
                DxfDocument dxf_modificable = DxfDocument.Load(Template_path_abs_par);
                Line line_diag2 = LocalizaDiagonalRoja(dxf_modificable);
                dxf_modificable.RemoveEntity(line_diag2);

                // The leading 0 is literal, not padding: page 0 gives a22 "01" and a23 "02", while
                // page 9 gives "010" and "011".
                etiqueta_index["a22"] = String.Format("0{0}", 1 + ind / n_lineas_index);
                etiqueta_index["a23"] = String.Format("0{0}", 2 + ind / n_lineas_index);
                // The a26 label matches the file name written below, e.g. nom_index+"0010" for the
                // first page and nom_index+"001A" for the second.
                etiqueta_index["a26"] = nom_index + String.Format("001{0}", LetJustificativoIndices[ind / n_lineas_index]);
                ReemplazaTextosDXF(dxf_modificable, etiqueta_texto.Union(etiqueta_index).ToDictionary(k => k.Key, v => v.Value), 0);

                //Solo los que queremos para el index actual
                List<List<string>> index_current = index.GetRange(ind, Math.Min(n_lineas_index, index.Count - ind));
                // GetRange returns a new list, so inserting the heading row here leaves the
                // caller's index untouched.
                index_current.Insert(0, cabezera_index);
                //Pongo Textos del Index
                //LLamo Funcion que. Me pone el index en pagina
                CajaDxfGenerica caja_index_dxf = ObtenCajaGenerica(font, ancho_guion, alto_celda, ancho/2, index_current);
                // Centred at the middle of the header band with text height 6.
                PonTextoCentradoEnDxf(dxf_modificable, "ÍNDICE", new System.Windows.Point(x_min + ancho / 2, y_max - alto_cabezera / 2), null, 6.0, "ROMANS");
                PonLineaRecta(dxf_modificable, new System.Windows.Point(x_min, y_max - alto_cabezera),
                              new System.Windows.Point(x_min + ancho, y_max - alto_cabezera), null, 0, 0);
                // The table block is anchored at the left edge, just under the line drawn above.
                InsertaDxfEnDxf(dxf_modificable, caja_index_dxf.dxf_caja, new System.Windows.Point(x_min, y_max - alto_cabezera));

                string path_fichero_index = dir_current_listados_time_IEDName_path_listado_destino + "\\" +
                                            nom_index + String.Format("001{0}.dxf", LetJustificativoIndices[ind / n_lineas_index]);
                Directory.CreateDirectory(dir_current_listados_time_IEDName_path_listado_destino);
                dxf_modificable.Save(path_fichero_index);
                // ficheros_generados belongs to the caller and only grows here, one entry per
                // page.
                ficheros_generados.Add("Generado " + path_fichero_index);
            }
        }

        /// <summary>
        /// Returns the first top-level Line whose colour equals ACI red. Lines inside blocks are
        /// not searched. It returns null after writing a trace line when no red line exists.
        /// </summary>
        public static Line LocalizaDiagonalRoja(DxfDocument dxf_completo)
        {
            for (int k = 0; k < dxf_completo.Lines.Count; k++)
            {
                Line linea = dxf_completo.Lines[k];
                if (linea.Color.Equals(AciColor.Red))
                    return linea;
            }
            TracerScreen.WriteLine("LocalizaDiagonalRoja no encuantra!");
            return null;
        }

        #region ========== Helper Funcions ==========


        private static void InsertaDxfEnDxf(DxfDocument dxf_anfitrion, DxfDocument dxf_huesped, System.Windows.Point p_insercion)
        {
            // The default scale is 1 in X, Y and Z.
            InsertaDxfEnDxf(dxf_anfitrion, dxf_huesped, p_insercion, new Vector3(1, 1, 1));
        }
        /// <summary>
        /// Wraps the whole guest document as a block under a generated unique name and adds one
        /// reference to it in the host. The guest document itself is not added to the host.
        /// </summary>
        private static void InsertaDxfEnDxf(DxfDocument dxf_anfitrion, DxfDocument dxf_huesped, System.Windows.Point p_insercion, Vector3 scale)
        {
            Insert insert = new Insert(Block.Create(dxf_huesped, BlockName.UniqueBlockName()));
            insert.Position = new Vector3(p_insercion.X, p_insercion.Y, 0);
            insert.Scale = scale;
            dxf_anfitrion.AddEntity(insert);
        }

        /// <summary>
        /// Solo reemplaza aquellos textos que este en etiqueta_texto
        /// </summary>
        /// <param name="dxf"></param>
        /// <param name="etiqueta_texto"></param>
        /// <param name="ind_dxf"></param>
        public static void ReemplazaTextosDXF(DxfDocument dxf, Dictionary<string, string> etiqueta_texto, int ind_dxf = 0)
        {
            // nivel only sets the indentation of trace output; top-level entities log at 0 and
            // inserts start at 1.
            int nivel = 0;
            #region ========== Nivel 0 ==========
            TracerScreen.WriteLine(nivel, "-->ReemplazaTextosDXF()");
            foreach (MText m_txt in dxf.MTexts)
            {
                #region ========== MText ==========
                TracerScreen.WriteLine(nivel, "MText.Value={0}", m_txt.Value);
                // Only a text whose entire value equals a key is replaced, e.g. "a26". A text such
                // as "a26 " with a trailing space stays as it is.
                if (etiqueta_texto.ContainsKey(m_txt.Value))
                {
                    //Para A19 y A20 puede haber hasta XXXX DOCs generados
                    if (m_txt.Value == "a19" || m_txt.Value == "a20")
                    {
                        // With a non-zero ind_dxf, a19 and a20 get a numbered suffix. For example,
                        // ind_dxf 3 and label "SCU" give "SCU DOC3"; continue skips the plain
                        // assignment below.
                        if (ind_dxf != 0)
                        {
                            m_txt.Value = etiqueta_texto[m_txt.Value] + " DOC" + ind_dxf.ToString("");
                            continue;
                        }
                    }
                    m_txt.Value = etiqueta_texto[m_txt.Value];
                }
                #endregion 
            }
            #endregion
            #region ========== Nivel 0 ==========
            foreach (Text txt in dxf.Texts)
            {
                #region ========== Text ==========
                TracerScreen.WriteLine(nivel, "Text.Value={0}", txt.Value);
                if (etiqueta_texto.ContainsKey(txt.Value))
                {
                    //Para A19 y A20 puede haber hasta XXXX DOCs generados
                    if (txt.Value == "a19" || txt.Value == "a20")
                    {
                        if (ind_dxf != 0)
                        {
                            txt.Value = etiqueta_texto[txt.Value] + " DOC" + ind_dxf.ToString("");
                            continue;
                        }
                    }
                    txt.Value = etiqueta_texto[txt.Value];
                }
                #endregion

            }

            #endregion

            // Attributes and block contents are handled through each Insert, so labels placed in
            // title-block blocks are reached too.
            foreach (Insert m_ins in dxf.Inserts)
            {
                ReemplazaTextosInsert(nivel + 1, m_ins, etiqueta_texto, ind_dxf);
            }
            TracerScreen.WriteLine(nivel, "<--ReemplazaTextosDXF()");
        }

        /// <summary>
        /// Replaces string-valued attributes of one insert with the same rules as top-level texts,
        /// then walks the referenced block. Non-string attribute values are skipped.
        /// </summary>
        private static void ReemplazaTextosInsert(int nivel, Insert m_ins,
                                                    Dictionary<string, string> etiqueta_texto, int ind_dxf = 0)
        {
            #region ========== Insert ==========
            TracerScreen.WriteLine(nivel, "-->ReemplazaTextosInsert()");
            foreach (netDxf.Entities.Attribute attr in m_ins.Attributes)
            {
                if (attr.Value is string)
                {
                    #region ========== Attribute.Value is string ==========
                    string txt_attrib = (string)attr.Value;
                    TracerScreen.WriteLine(nivel, "Attribute.Value={0}", txt_attrib);
                    if (etiqueta_texto.ContainsKey(txt_attrib))
                    {
                        //Para A19 y A20 puede haber hasta XXXX DOCs generados
                        if (txt_attrib == "a19" || txt_attrib == "a20")
                        {
                            if (ind_dxf != 0)
                            {
                                attr.Value = etiqueta_texto[txt_attrib] + " DOC" + ind_dxf.ToString("");
                                continue;
                            }
                        }
                        attr.Value = etiqueta_texto[txt_attrib];
                    }
                    #endregion
                }
            }
            #endregion

            #region ========== Procesando Block ==========
            // The block is visited one trace level deeper than the insert.
            ReemplazaTextosBlock(nivel+1, m_ins.Block, etiqueta_texto, ind_dxf);
            #endregion
            TracerScreen.WriteLine(nivel, "<--ReemplazaTextosInsert()");

        }
        /// <summary>
        /// Walks the entities of a block. For MText and Text inside a block, a matching value
        /// changes only when it is a19 or a20 and ind_dxf is not 0; other matching keys keep their
        /// placeholder text. Nested inserts recurse through ReemplazaTextosInsert.
        /// </summary>
        private static void ReemplazaTextosBlock(int nivel, Block m_block, 
                                                    Dictionary<string, string> etiqueta_texto, int ind_dxf = 0)
        {
            #region ========== Procesando Block ==========
            TracerScreen.WriteLine(nivel, "-->ReemplazaTextosBlock()");
            foreach (EntityObject entity in m_block.Entities)
            {
                if (entity is MText)
                {
                    #region ========== MText ==========
                    MText m_txt = (entity as MText);
                    TracerScreen.WriteLine(nivel, "MText.Value={0}", m_txt.Value);
                    if (etiqueta_texto.ContainsKey(m_txt.Value))
                    {
                        //Para A19 y A20 puede haber hasta XXXX DOCs generados
                        if (m_txt.Value == "a19" || m_txt.Value == "a20")
                        {
                            if (ind_dxf != 0)
                            {
                                m_txt.Value = etiqueta_texto[m_txt.Value] + " DOC" + ind_dxf.ToString("");
                            }
                        }
                    }
                    #endregion
                }
                if (entity is Text)
                {
                    #region ========== Text ==========
                    Text m_txt = (entity as Text);
                    // Text entities with a null value are skipped, because the ContainsKey call
                    // below would throw on a null key.
                    if (m_txt.Value == null) continue;
                    TracerScreen.WriteLine(nivel, "Text.Value={0}", m_txt.Value);
                    if (etiqueta_texto.ContainsKey(m_txt.Value))
                    {
                        //Para A19 y A20 puede haber hasta XXXX DOCs generados
                        if (m_txt.Value == "a19" || m_txt.Value == "a20")
                        {
                            if (ind_dxf != 0)
                            {
                                m_txt.Value = etiqueta_texto[m_txt.Value] + " DOC" + ind_dxf.ToString("");
                            }
                        }
                    }
                    #endregion
                }
                if (entity is Insert)
                {
                    //entra pequeña o logos
                    Insert m_block_Insert = (entity as Insert);
                    // nivel is raised only for the nested call and restored afterwards, so later
                    // siblings log at the block's own level.
                    nivel += 1;
                    ReemplazaTextosInsert(nivel, m_block_Insert, etiqueta_texto, ind_dxf);
                    nivel -= 1;
                }
            }
            #endregion
            TracerScreen.WriteLine(nivel, "<--ReemplazaTextosBlock()");

        }
        #endregion
        #region ========== Dibujo dxf ==========
        /// <summary>
        /// Returns stringLength characters, each taken from allowedChars at the index returned by
        /// rd.Next(0, allowedChars.Length); 0 gives an empty string.
        /// </summary>
        private static string CreateString(int stringLength)
        {
            const string allowedChars = "ABCabcfghij0123!@$?_-ÜÇ}";
            var chars = new char[stringLength];
            for (int i = 0; i < stringLength; i++)
            {
                chars[i] = allowedChars[rd.Next(0, allowedChars.Length)];
            }
            return new string(chars);
        }
        
        /// <summary>
        /// Dibujar un rectangulo
        /// </summary>
        /// <param name="dxf"></param>
        /// <param name="x_sup_izq"></param>
        /// <param name="y_sup_izq"></param>
        /// <param name="ancho"></param>
        /// <param name="alto"></param>
        private static void PonRectangle(DxfDocument dxf, double x_sup_izq, double y_sup_izq, double ancho, double alto)
        {
            PonRectangle(dxf, x_sup_izq, y_sup_izq, ancho, alto, System.Drawing.Color.Black, 0);
        }

        private static void PonRectangle(DxfDocument dxf, double x_sup_izq, double y_sup_izq, double ancho, double alto, double width)
        {
            PonRectangle(dxf, x_sup_izq, y_sup_izq, ancho, alto, System.Drawing.Color.Black, width);
        }
        private static void PonRectangle(DxfDocument dxf, double x_sup_izq, double y_sup_izq, double ancho, double alto, System.Drawing.Color color)
        {
            PonRectangle(dxf, x_sup_izq, y_sup_izq, ancho, alto, color, 0);
        }
        /// <summary>
        /// Draws a closed four-vertex polyline clockwise from the top-left corner, with height
        /// going downward: (x,y), (x+ancho,y), (x+ancho,y-alto), (x,y-alto).
        /// </summary>
        private static void PonRectangle (DxfDocument dxf, double x_sup_izq, double y_sup_izq, double ancho, double alto, System.Drawing.Color color, double width = 0)
        {
            List<netDxf.Entities.LwPolylineVertex> vertices = new List<netDxf.Entities.LwPolylineVertex>()
                                 {
                                     new netDxf.Entities.LwPolylineVertex(x_sup_izq, y_sup_izq ),
                                     new netDxf.Entities.LwPolylineVertex(x_sup_izq + ancho, y_sup_izq),
                                     new netDxf.Entities.LwPolylineVertex(x_sup_izq + ancho, y_sup_izq - alto),
                                     new netDxf.Entities.LwPolylineVertex(x_sup_izq, y_sup_izq - alto)
                                 };
            LwPolyline polyline = new LwPolyline(vertices, false);
            // Pure black (0,0,0) leaves the polyline's default colour, whatever its alpha; any
            // other colour is converted to an AciColor.
            if (color.R!=0 || color.G!=0 || color.B!=0)
                polyline.Color = new AciColor(color);

            // width 0 gives a thin outline; a positive width gives a polyline with that constant
            // thickness on every segment.
            polyline.SetConstantWidth(width);
            polyline.IsClosed = true;
            dxf.AddEntity(polyline);
        }
        /// <summary>
        /// Aniade un sufijo numerico al current_dxf_file_dir para evitar sobreecrituras
        /// </summary>
        /// <param name="current_dxf_file_dir"></param>
        /// <returns></returns>
        private static string Obten_current_dxf_file_dir_unico(string current_dxf_file_dir)
        {
            // Returns the path unchanged if no such folder exists. Otherwise the suffix is
            // appended to the original name and not chained: if "out" and "out_1" exist, the
            // result is "out_2".
            string current_dxf_file_dir_unico = current_dxf_file_dir;
            int ext = 1;
            while (Directory.Exists(current_dxf_file_dir_unico))
            {
                current_dxf_file_dir_unico = current_dxf_file_dir + "_" + ext.ToString();
                ext += 1;
            }
            return current_dxf_file_dir_unico;
        }
        /// <summary>
        /// Replica la cadena n_rep veces separada por espacios
        /// </summary>
        /// <param name="m_s"></param>
        /// <param name="n_rep"></param>
        /// <returns></returns>
        private static string ReplicaCadena (string m_s, int n_rep)
        {
            // ("ab", 3) gives "ab ab ab"; n_rep of 0 or less gives an empty string.
            StringBuilder m_sb = new StringBuilder();
            for (int i = 0; i < n_rep; i++)
            {
                if (i != 0) m_sb.Append(" ");
                m_sb.Append(m_s);
            }
            return m_sb.ToString();
            
        }
        /// <summary>
        /// Trocea la cadena en partes que quedan cortadas por los espacios (palabras). Se hace para poder hacer text wrapping en aquellos textos q sean mas anchos de ancho
        /// </summary>
        /// <param name="m_s"></param>
        /// <param name="ancho"></param>
        /// <param name="porcentage"></param>
        /// <returns></returns>
        private static List<string> TroceaCadena(string m_s, double ancho, double porcentage=0)
        {
            // Null or empty input returns one empty piece, so callers always get at least one
            // line.
            List<string> lista_trozos_bien = new List<string>();
            if (string.IsNullOrEmpty(m_s))
            {
                lista_trozos_bien.Add("");
                return lista_trozos_bien;
            }

            //La troceo por los espacios
            List<string> list_partes = m_s.Split(' ').ToList<string>();
            // Measuring uses a System.Drawing font named ROMANS at size 1.5, independent of the
            // height used when the text is drawn.
            System.Drawing.Font font = new System.Drawing.Font("ROMANS", 1.5f);
            GeneradorDeLineas generador = new GeneradorDeLineas(ancho, font, porcentage);
            string trozo_temp = null;
            for (int i = 0; i < list_partes.Count; i++)
            {
                trozo_temp = generador.AniadePalabra(list_partes[i]);
                if ( !string.IsNullOrEmpty(trozo_temp))
                {
                    lista_trozos_bien.Add(trozo_temp);
                }
            }
            // The generator's remaining text is always added, even when it is empty.
            trozo_temp = generador.ObtenResiduo();
            lista_trozos_bien.Add(trozo_temp);

            // Second pass: a piece still wider than ancho, such as a single long word, is split by
            // characters.
            List<string> lista_trozos_sin_espacios = new List<string>();
            System.Drawing.Font font2 = new System.Drawing.Font("ROMANS", 1.5f);
            for (int q = 0; q < lista_trozos_bien.Count; q++)
            {
                //Si el trozo es muy ancho
                string target = lista_trozos_bien[q];
                // This check passes 0 for the third MeasureString argument, while the character
                // loop below passes porcentage.
                double len = TracerScreen.MeasureString(target, font2, 0).Width;
                if (len <= ancho)
                    lista_trozos_sin_espacios.Add(target);
                else
                {
                    StringBuilder m_sb = new StringBuilder();
                    foreach (char c in target)
                    {
                        m_sb.Append(c);
                        // When adding c makes the chunk too wide, the chunk without c is stored
                        // and c starts the next chunk. The last partial chunk is added after the
                        // loop.
                        if (TracerScreen.MeasureString(m_sb.ToString(), font2, porcentage).Width > ancho)
                        {
                            m_sb.Remove(m_sb.Length-1, 1);
                            lista_trozos_sin_espacios.Add(m_sb.ToString());
                            m_sb.Clear();
                            m_sb.Append(c);
                        }
                    }
                    lista_trozos_sin_espacios.Add(m_sb.ToString());
                }
            }
            return lista_trozos_sin_espacios;
        }
        /// <summary>
        /// Obtiene el color de una cadena xHHHHHHHH
        /// </summary>
        /// <param name="xHHHHHHHH"></param>
        /// <returns></returns>
        private static AciColor ColorFrom_xHHHHHHHH(string xHHHHHHHH)
        {
            // The first character, the leading "x", is dropped. If TryParse fails, decValue stays
            // 0.
            xHHHHHHHH = xHHHHHHHH.Substring(1);
            uint decValue;
            uint.TryParse(xHHHHHHHH, System.Globalization.NumberStyles.HexNumber, null, out decValue);
            // Six hex digits are used directly as an RGB true colour.
            if (xHHHHHHHH.Length == 6)
            {
                return AciColor.FromTrueColor((int)decValue);
            }
            // With eight digits, byte [3] of the little-endian integer is the most significant
            // byte, i.e. the first two hex digits. "x00FF0000" gives null, and "xFF00FF00" gives a
            // true colour built from the whole value.
            bool last_byte_cero = BitConverter.GetBytes((int)decValue)[3] == 0x00;
            if (last_byte_cero)
            {
                return null; //Esto es la TransparentByLayer
            }
            else
            {
                return AciColor.FromTrueColor((int)decValue);
            }
        }
        /// <summary>
        /// Para becer ColorName en colores que no son los de la AciColor. Ej Fuchsia
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private static string GetColorName(System.Drawing.Color color)
        {
            // Scans every public static Color property, such as Red or Fuchsia, and compares ARGB
            // values. Colours shared by two names, like Aqua and Cyan, return whichever property
            // reflection lists first.
            var matching = typeof (System.Drawing.Color).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Where(p => ((System.Drawing.Color)p.GetValue(null, null)).ToArgb() == color.ToArgb()).Select(p => (System.Drawing.Color)p.GetValue(null, null));
            if (matching.Any())
                return matching.First().Name;//Predefined name found.
            else
                return string.Empty;//None found.
        }
        /// <summary>
        /// Dibuja una linea recta. Con grosor se dibuja como polilinea
        /// </summary>
        private static void PonLineaRecta(DxfDocument dxf, System.Windows.Point pos_ini, System.Windows.Point pos_fin, netDxf.AciColor color = null, int grosor = 0, short transparency = 0)
        {
            // With grosor 0 a plain Line is added, and the transparency argument is ignored in
            // that case.
            if (grosor == 0)
            {
                netDxf.Entities.Line line = new netDxf.Entities.Line(new Vector2(pos_ini.X, pos_ini.Y), new Vector2(pos_fin.X, pos_fin.Y));
                if (color != null) line.Color = color;
                dxf.AddEntity(line);
                return;
            }
            // With a thickness, a two-vertex open polyline carries the constant width, the
            // optional colour and the transparency.
            LwPolyline polyline = new LwPolyline(new List<LwPolylineVertex>()
                                 {
                                     new netDxf.Entities.LwPolylineVertex(pos_ini.X, pos_ini.Y),
                                     new netDxf.Entities.LwPolylineVertex(pos_fin.X, pos_fin.Y)
                                 }, false);
            polyline.SetConstantWidth(grosor);
            if (color != null) polyline.Color = color;
            polyline.Transparency.Value = transparency;
            dxf.AddEntity(polyline);
        }
        
        /// <summary>
        /// Pone el texto en varias lineas que no superan el ancho
        /// </summary>
        /// <param name="dxf"></param>
        /// <param name="text"></param>
        /// <param name="posTxt"></param>
        /// <param name="height_font"></param>
        /// <param name="alto_celda"></param>
        /// <param name="ac"></param>
        /// <param name="FontFamily"></param>
        /// <param name="ancho"></param>
        /// <returns></returns>
        private static int PonLineaMultipleTextoEnDxf(DxfDocument dxf, string text, System.Windows.Point posTxt, double height_font, 
                                                        double alto_celda, netDxf.AciColor ac, string FontFamily, double ancho)
        {
            // The text is wrapped with porcentage 0. Each piece is written one alto_celda lower
            // than the previous, and the returned count lets the caller advance its own position
            // by the same number of rows.
            List<string> textos_nueva_linea = TroceaCadena(text, ancho);
            for (int i = 0; i < textos_nueva_linea.Count; i++)
            {
                PonLineaTextoEnDxf(dxf, textos_nueva_linea[i], posTxt, ac, height_font, FontFamily, 1, 0);
                posTxt = new System.Windows.Point(posTxt.X, posTxt.Y - alto_celda);
            }
            return textos_nueva_linea.Count;
        }

        /// <summary>
        /// Same as the document overload below, but the Text is collected in list_entidades instead
        /// of being added to a drawing.
        /// </summary>
        private static System.Drawing.SizeF PonLineaTextoEnDxf(List<EntityObject> list_entidades, string text, System.Windows.Point posTxt,
                                                     netDxf.AciColor ac=null, double height_font = 1.5, string FontFamily = "ROMANS", double WidthFactor = 1, short transparency = 0)
        {
            Text txt = new Text(text, new Vector2(posTxt.X, posTxt.Y), height_font, new TextStyle(FontFamily));
            txt.WidthFactor = WidthFactor;
            if (ac != null) txt.Color = ac;
            txt.Transparency.Value = transparency;
            list_entidades.Add(txt);
            // The returned size comes from a System.Drawing measurement of the font at
            // height_font, not from the DXF entity; WidthFactor is not taken into account.
            return TracerScreen.MeasureString(text, new System.Drawing.Font(FontFamily, (float)height_font), 0);
        }
        private static System.Drawing.SizeF PonLineaTextoEnDxf(DxfDocument dxf, string text, System.Windows.Point posTxt,
                                                     netDxf.AciColor ac = null, double height_font = 1.5, string FontFamily = "ROMANS", double WidthFactor = 1, short transparency = 0)
        {
            // The position is the text's insertion point, so the text extends right and upward
            // from posTxt.
            Text txt = new Text(text, new Vector2(posTxt.X, posTxt.Y), height_font, new TextStyle(FontFamily));
            txt.WidthFactor = WidthFactor;
            if (ac != null) txt.Color = ac;
            txt.Transparency.Value = transparency;
            dxf.AddEntity(txt);
            return TracerScreen.MeasureString(text, new System.Drawing.Font(FontFamily, (float)height_font), 0);
        }
        private static void PonTextoCentradoEnDxf(DxfDocument dxf, string text, System.Windows.Point posTxt,
                                                     netDxf.AciColor ac=null, double height_font = 1.5, string FontFamily = "ROMANS")
        {
            Vector2 m_pos = new Vector2(posTxt.X, posTxt.Y);
            Text txt = new Text(text, m_pos, height_font, new TextStyle(FontFamily));
            if (ac != null) txt.Color = ac;
            // MiddleCenter makes posTxt the centre of the text, which is how IndexDxf centres the
            // title in its header band.
            txt.Alignment = netDxf.Entities.TextAlignment.MiddleCenter;
            dxf.AddEntity(txt);
        }
        
        /// <summary>
        /// Crea los numero para la raya pequeña. Es una caja que solo tiene el numeor en el rectangulo correspondiente
        /// </summary>
        /// <param name="num_xx"></param>
        /// <param name="alto_fuente_leds"></param>
        /// <param name="m_color"></param>
        /// <param name="FontFamily"></param>
        /// <returns></returns>
        private static CajaDxfGenerica ObtenEtiquetaNumerica(int num_xx, double alto_fuente_leds, System.Drawing.Color m_color,
                                         string FontFamily = "ROMANS")
        {
            //Para los numeros, la unica opcion posible es texto lineal. L texto MLine no tiene greoseabailidad y no esta centrado
            CajaDxfGenerica caja_index = new CajaDxfGenerica();
            // The number's baseline is set 1.25 font heights below the box's top edge. For
            // example, alto_fuente_leds 4 gives y = -5, and the measured size drives the box.
            System.Drawing.SizeF len = PonLineaTextoEnDxf(caja_index.dxf_caja, num_xx.ToString(), new System.Windows.Point(0, -alto_fuente_leds - alto_fuente_leds / 4),
                                new AciColor(System.Drawing.Color.Fuchsia),
                                alto_fuente_leds, "ROMANS", 1, 0);
            // The frame is 80% of the measured text height and starts at (0,0), extending
            // downward. ancho and alto report that framed size.
            len.Height = len.Height * 0.8f;
            PonRectangle(caja_index.dxf_caja, 0, 0, len.Width, len.Height,
                         System.Drawing.Color.Fuchsia);
            caja_index.ancho = len.Width;
            caja_index.alto = len.Height;
            return caja_index;
        }
        #endregion
        #region ========== Funciones de COVER del documento ==========
        /// <summary>
        /// En Micro deja al fondo blanco. En Acrobat se ve mejor si tiene fondo negro
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static Bitmap ConvertTo24bpp(System.Drawing.Image img)
        {
            // Draws the image onto a new 24-bit bitmap of the same size. The format has no alpha
            // channel, so transparent areas are drawn over the new bitmap's initial pixels. The
            // caller owns the returned bitmap; the source image is not disposed.
            var bmp = new Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (var gr = Graphics.FromImage(bmp))
                gr.DrawImage(img, new System.Drawing.Rectangle(0, 0, img.Width, img.Height));
            return bmp;
        }

        public static List<List<string>> DXF_SCUSignalPanels(IED ied, Panels panels,
            string Template_path_abs, string dir_current_listados_time,
            string IEDName, string path_listado_destino, Dictionary<string, string> etiqueta_texto_glo,
            EldeRo.EldeRo.UpdateDelegate update_dxf, TextoBusy text_busy_dxf, List<string> ficheros_generados)
        {
            // Pages are processed in ascending Order. Output goes under the IED folder plus the
            // destination path, with its last backslash segment removed.
            string path_IED = dir_current_listados_time + "\\" + IEDName;
            List<SVG> list_svg_publicados = panels.SVGs.OrderBy(svg => svg.Order).ToList();

            path_listado_destino = path_listado_destino.Substring(0, path_listado_destino.LastIndexOf('\\'));
            string current_icd_dxf_file_dir = path_IED + path_listado_destino;

            // etiqueta_texto_glo must contain "a21". It is changed in the caller's dictionary, so
            // a second call would prefix "3XP" again.
            var f_c_not_addr = etiqueta_texto_glo["a21"];
            etiqueta_texto_glo["a21"] = "3XP" + f_c_not_addr;
            StringBuilder sb_f_c_not_addr_tmp = new StringBuilder();
            // Splitting on '/' needs at least one slash, or index [1] throws. Either part shorter
            // than 4 characters becomes "0000". For example, "1234/ABCD" gives "XP1234A", and
            // "12/AB" gives "XP00000".
            string ied_ref_femto = f_c_not_addr.Split("//".ToCharArray())[0];
            if (ied_ref_femto.Length < 4)
                ied_ref_femto = "0000";
            string ied_ref_fiemto_letra = f_c_not_addr.Split("//".ToCharArray())[1];
            if (ied_ref_fiemto_letra.Length < 4)
                ied_ref_fiemto_letra = "0000";

            sb_f_c_not_addr_tmp.AppendFormat("XP{0}{1}", ied_ref_femto, ied_ref_fiemto_letra.Substring(0, 1));
            string f_c_not_addr_1st3chr = sb_f_c_not_addr_tmp.ToString();

            List<List<string>> index = new List<List<string>>();
            // Page numbering starts at 2, and each page adds the count returned by SVGPanelDxf, so
            // the next page continues where the previous one ended.
            int next_pagina = 2;
            StringBuilder sb_ficheros_generados = new StringBuilder();
            // The last page not marked ShowEdit "false"; only that page receives true as the final
            // argument.
            int ind_ultima_pag = list_svg_publicados.FindLastIndex(svg => svg.ShowEdit != "false");
            for (int i = 0; i < list_svg_publicados.Count; i++)
            {
                // DoEvents lets the Windows Forms message loop run between pages during a long
                // export.
                System.Windows.Forms.Application.DoEvents();
                var svg = list_svg_publicados[i];
                TracerScreen.WriteLine(2, "svg_pag.PageName={0}, svg_pag.PageId={1}, svg_pag.PageDesc={2}, [W={3},H={4}]",
                                        svg.PageName, svg.PageId, svg.PageDesc, svg.Width, svg.Height);
                TracerScreen.WriteLine(3, "svg_pag.HMIDataObjectList.Count={0}", svg.HMIDataObjectList.Count);
                if (svg.ShowEdit == "false") continue;
                // The first SVG in Order is skipped even when it is visible.
                if (i == 0) continue; // skip "_head_" 
                sb_ficheros_generados.Clear();
                // The progress line shows the position in the full list, including skipped pages,
                // e.g. "\t3/10 PageName".
                sb_ficheros_generados.AppendFormat("\t{0}/{1} {2}", i, list_svg_publicados.Count, EldeRo.DN.ValidDirFileName(svg.PageName));
                text_busy_dxf.PonLinea(2, sb_ficheros_generados.ToString());
                next_pagina += SVGPanelDxf(index, ied, Template_path_abs, current_icd_dxf_file_dir, svg, list_svg_publicados.Count,
                                           ficheros_generados, etiqueta_texto_glo, f_c_not_addr_1st3chr, next_pagina, update_dxf, text_busy_dxf, i == ind_ultima_pag);
                
            }
            // The rows that SVGPanelDxf appended to index are returned to the caller, without a
            // heading row.
            return index;
        }

        #endregion
        
        #endregion
    }
}

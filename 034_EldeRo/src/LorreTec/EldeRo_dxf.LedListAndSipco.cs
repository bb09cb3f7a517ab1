/*
 * Generates two kinds of DXF drawings from HMI data. ObtenCajetinListaLeds reads LED objects
 * grouped per HMI container into LinLed rows and sizes six columns from measured text. It writes
 * those column widths and offsets into static LinLed fields, then draws a ruled table whose size
 * it returns in a CajaDxfGenerica. DXF_Sipco lays out SIPCO devices eight per bar across pages
 * whose capacities come from n_equs_pag, draws one block per device and adds page furniture
 * through CompletaDoc. It then scales each page canvas into its template frame, saves it and
 * returns one index row per page. ObtenIndPagDeIndEqu is used for the page count, page creation
 * and block positioning, so all three agree on where a device lands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using netDxf;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using SVG = Cymemex.Common.ICFDataManager.Models.SVG;

namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Fills lineas_led as a side effect, one inner list per HMI container even when it is
        /// empty, and returns a table whose origin is its top-left corner and which grows toward
        /// negative Y. Column widths are stored in static LinLed fields, so they hold the values of
        /// the most recent call.
        /// </summary>
        static CajaDxfGenerica ObtenCajetinListaLeds(SVG svg, System.Drawing.Font font, double margen_textos, double alto_celda, List<List<LinLed>> lineas_led)
        {
            TracerScreen.WriteLine("+++ObtenCajetinListaLeds()");

            
            CajaDxfGenerica cajDxf = new CajaDxfGenerica();
            TracerScreen.WriteLine("svg_pag.Name= {0}", svg.Name);

            // Passed by ref into ObtenLinLed so numbering continues across containers: with 3 LEDs
            // in the first container and 2 in the second, the second container's rows are numbered
            // 4 and 5.
            int ind_tot = 0;//Es el identificador de cada led en el svg con el que se construye cajetin
            for (int i = 0; i < svg.HMIDataObjectList.Count; i++)
            {
                HMIDataObject leds = svg.HMIDataObjectList[i];
                // The inner list is added before its children are read, so lineas_led[i] stays
                // aligned with container index i.
                lineas_led.Add(new List<LinLed>());
                foreach (HMIDataObject hmio in leds.HMIDataObjects)
                {
                    ObtenLinLed(hmio, lineas_led[i], ref ind_tot);
                }
            }
            TracerScreen.WriteLine("---ObtenCajetinListaLeds()");
            TracerScreen.WriteLine("\n\n\n\n");

            double x = 0;
            // The number column is sized for two digits, not for the actual highest number.
            LinLed.ancho_numero = margen_textos + TracerScreen.MeasureString("00", font).Width + margen_textos;
            LinLed.offset_numero = x;
            x += LinLed.ancho_numero;

            // Label, IED name and signal columns fit their widest value across all containers.
            LinLed.ancho_etiqueta = CalculaAnchoEtiqueta(lineas_led, font, margen_textos);
            LinLed.offset_etiqueta = x;
            x += LinLed.ancho_etiqueta;

            LinLed.ancho_nombre_id = CalculaAnchoNombre_ID(lineas_led, font, margen_textos);
            LinLed.offset_nombre_id = x;
            x += LinLed.ancho_nombre_id;

            LinLed.ancho_senial = CalculaAnchoSenial(lineas_led, font, margen_textos);
            LinLed.offset_senial = x;
            x += LinLed.ancho_senial;

            // Alarm and inverted columns fit only their header text, not their values.
            LinLed.ancho_alarma= margen_textos + TracerScreen.MeasureString(LinLed.cab_alarma, font).Width + margen_textos;
            LinLed.offset_alarma = x;
            x += LinLed.ancho_alarma;

            LinLed.ancho_negada = margen_textos + TracerScreen.MeasureString(LinLed.cab_negada, font).Width + margen_textos;
            LinLed.offset_negada = x;
            x += LinLed.ancho_negada;


            // Every rule is drawn desf_baseline below the y of the text it underlines; e.g.
            // alto_celda 4 gives 1, so header text at y=-4 sits between rules at -1 and -5.
            double desf_baseline = alto_celda / 4; //un 25% del caracter para simular baseline que no existe en los DXF

            //Cabecera
            double x0 = 0;
            double y0 = 0;

            double y = y0;
            // x now holds the sum of all six widths, so x1 is the table's right edge.
            double x1 = x0 + x;
            double y1 = y;

            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0, y1 - desf_baseline), new System.Windows.Point(x1, y1 - desf_baseline));
            
            y -= alto_celda;
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0, y - desf_baseline), new System.Windows.Point(x1, y - desf_baseline));
            
            x = x0 + LinLed.offset_numero;
            System.Windows.Point pt = new System.Windows.Point(x + margen_textos, y);
            PonLineaTextoEnDxf(cajDxf.dxf_caja, LinLed.cab_numero, pt, null, 1.5, "ROMANS");

            x = x0 + LinLed.offset_etiqueta;
            pt = new System.Windows.Point(x + margen_textos, y);
            PonLineaTextoEnDxf(cajDxf.dxf_caja, LinLed.cab_etiqueta, pt, null, 1.5, "ROMANS");

            x = x0 + LinLed.offset_nombre_id;
            pt = new System.Windows.Point(x + margen_textos, y);
            PonLineaTextoEnDxf(cajDxf.dxf_caja, LinLed.cab_nombre_id, pt, null, 1.5, "ROMANS");

            x = x0 + LinLed.offset_senial;
            pt = new System.Windows.Point(x + margen_textos, y);
            PonLineaTextoEnDxf(cajDxf.dxf_caja, LinLed.cab_senial, pt, null, 1.5, "ROMANS");

            x = x0 + LinLed.offset_alarma;
            pt = new System.Windows.Point(x + margen_textos, y);
            PonLineaTextoEnDxf(cajDxf.dxf_caja, LinLed.cab_alarma, pt, null, 1.5, "ROMANS");

            x = x0 + LinLed.offset_negada;
            pt = new System.Windows.Point(x + margen_textos, y);
            PonLineaTextoEnDxf(cajDxf.dxf_caja, LinLed.cab_negada, pt, null, 1.5, "ROMANS");
            
            y -= alto_celda;

            // Only the first three containers are drawn, so lineas_led must hold at least three
            // lists; any further containers still take part in the column widths.
            for (int i = 0; i < 3; i++)
            {
                List<LinLed> l_led = lineas_led[i];
                for (int j = 0; j < l_led.Count; j++)
                {
                    LinLed led = l_led[j];
                    x = x0 + LinLed.offset_numero;
                    pt = new System.Windows.Point(x + margen_textos, y);
                    // The row number is the only cell drawn in fuchsia.
                    PonLineaTextoEnDxf(cajDxf.dxf_caja, led.numero, pt, new AciColor(System.Drawing.Color.Fuchsia), 1.5, "ROMANS");

                    x = x0 + LinLed.offset_etiqueta;
                    pt = new System.Windows.Point(x + margen_textos, y);
                    PonLineaTextoEnDxf(cajDxf.dxf_caja, led.etiqueta, pt, null, 1.5, "ROMANS");

                    x = x0 + LinLed.offset_nombre_id;
                    pt = new System.Windows.Point(x + margen_textos, y);
                    PonLineaTextoEnDxf(cajDxf.dxf_caja, led.nombre_id, pt, null, 1.5, "ROMANS");

                    x = x0 + LinLed.offset_senial;
                    pt = new System.Windows.Point(x + margen_textos, y);
                    PonLineaTextoEnDxf(cajDxf.dxf_caja, led.senial, pt, null, 1.5, "ROMANS");

                    x = x0 + LinLed.offset_alarma;
                    pt = new System.Windows.Point(x + margen_textos, y);
                    PonLineaTextoEnDxf(cajDxf.dxf_caja, led.alarma, pt, null, 1.5, "ROMANS");

                    x = x0 + LinLed.offset_negada;
                    pt = new System.Windows.Point(x + margen_textos, y);
                    PonLineaTextoEnDxf(cajDxf.dxf_caja, led.negada, pt, null, 1.5, "ROMANS");

                    // Each row gets its rule under it before y moves one cell down.
                    PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0, y-desf_baseline), new System.Windows.Point(x1, y-desf_baseline));

                    y -= alto_celda;
                }
            }

            // Steps back so y is the baseline of the last drawn row, or of the header when no rows
            // are drawn, and the vertical rules stop at that row's lower rule. With alto_celda 4
            // and two rows: texts at -8 and -12, y ends at -16, returns to -12, and the verticals
            // end at -13.
            y += alto_celda;
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0 + LinLed.offset_numero, y0- desf_baseline), new System.Windows.Point(x0 + LinLed.offset_numero, y - desf_baseline));
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0 + LinLed.offset_etiqueta, y0 - desf_baseline), new System.Windows.Point(x0 + LinLed.offset_etiqueta, y - desf_baseline));
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0 + LinLed.offset_nombre_id, y0 - desf_baseline), new System.Windows.Point(x0 + LinLed.offset_nombre_id, y - desf_baseline));
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0 + LinLed.offset_senial, y0 - desf_baseline), new System.Windows.Point(x0 + LinLed.offset_senial, y - desf_baseline));
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0 + LinLed.offset_alarma, y0 - desf_baseline), new System.Windows.Point(x0 + LinLed.offset_alarma, y - desf_baseline));
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x0 + LinLed.offset_negada, y0 - desf_baseline), new System.Windows.Point(x0 + LinLed.offset_negada, y - desf_baseline));
             
            // Right border at the total width; the left border is the number column's line at
            // offset 0.
            PonLineaRecta(cajDxf.dxf_caja, new System.Windows.Point(x1, y0 - desf_baseline), new System.Windows.Point(x1, y - desf_baseline));


            cajDxf.ancho = x1 - x0;
            // alto is the bottom coordinate, a negative value (-13 in the example above), not a
            // positive height.
            cajDxf.alto = y - desf_baseline;


            return cajDxf;
        }

        /// <summary>
        /// Widest of the header and every label across all containers, measured with the given
        /// font, plus a margin on each side.
        /// </summary>
        private static double CalculaAnchoEtiqueta(List<List<LinLed>> lineas_led, System.Drawing.Font m_font, double margen_textos)
        {
            double ancho_etiqueta = TracerScreen.MeasureString(LinLed.cab_etiqueta, m_font).Width;
            foreach (List<LinLed> l in lineas_led)
            {
                foreach (LinLed led in l)
                {
                    ancho_etiqueta = Math.Max(ancho_etiqueta, TracerScreen.MeasureString(led.etiqueta, m_font).Width);
                }
            }
            ancho_etiqueta = margen_textos + ancho_etiqueta + margen_textos;
            return ancho_etiqueta;
        }
        /// <summary>
        /// Same scheme as the label width, applied to the IED name column.
        /// </summary>
        private static double CalculaAnchoNombre_ID(List<List<LinLed>> lineas_led, System.Drawing.Font m_font, double margen_textos)
        {
            double ancho_nombre_id = TracerScreen.MeasureString(LinLed.cab_nombre_id, m_font).Width;
            foreach (List<LinLed> l in lineas_led)
            {
                foreach (LinLed led in l)
                {
                    ancho_nombre_id = Math.Max(ancho_nombre_id, TracerScreen.MeasureString(led.nombre_id, m_font).Width);
                }
            }
            ancho_nombre_id = margen_textos + ancho_nombre_id + margen_textos;
            return ancho_nombre_id;
        }
        /// <summary>
        /// Same scheme as the label width, applied to the signal column.
        /// </summary>
        private static double CalculaAnchoSenial(List<List<LinLed>> lineas_led, System.Drawing.Font m_font, double margen_textos)
        {
            double ancho_senial = TracerScreen.MeasureString(LinLed.cab_senial, m_font).Width;
            foreach (List<LinLed> l in lineas_led)
            {
                foreach (LinLed led in l)
                {
                    ancho_senial = Math.Max(ancho_senial, TracerScreen.MeasureString(led.senial, m_font).Width);
                }
            }
            ancho_senial = margen_textos + ancho_senial + margen_textos;
            return ancho_senial;
        }
        /// <summary>
        /// Builds one table row from a LED object and appends it to the container's list, numbered
        /// 1-based from the shared counter. Each attribute lookup is dereferenced directly, so the
        /// object is expected to carry Label, Name_IED, AssociatedSignal, Alarm and Inverted; a
        /// value that is not a string becomes null through the as cast.
        /// </summary>
        private static void ObtenLinLed(HMIDataObject hmio, List<LinLed> lineas_led, ref int ind_tot)
        {
            LinLed led = new LinLed();
            led.numero = (ind_tot + 1).ToString();
            ind_tot++;

            Attrib attrib = HMIDataObjMngr.GetAttribByName(hmio, "Label") as Attrib;
            TracerScreen.WriteLine(2, "ETIQUETA={0}", attrib.Value);
            led.etiqueta = attrib.Value as string;

            attrib = HMIDataObjMngr.GetAttribByName(hmio, "Name_IED") as Attrib;
            TracerScreen.WriteLine(2, "NOMBRE_IED={0}", attrib.Value);
            led.nombre_id = attrib.Value as string;


            attrib = HMIDataObjMngr.GetAttribByName(hmio, "AssociatedSignal") as Attrib;
            TracerScreen.WriteLine(2, "SEÑAL={0}", attrib.Value);
            led.senial = attrib.Value as string;
            
            attrib = HMIDataObjMngr.GetAttribByName(hmio, "Alarm") as Attrib;
            TracerScreen.WriteLine(2, "ALARMA={0}", attrib.Value);
            led.alarma = attrib.Value as string;

            attrib = HMIDataObjMngr.GetAttribByName(hmio, "Inverted") as Attrib;
            TracerScreen.WriteLine(2, "NEGADA={0}", attrib.Value);
            led.negada = attrib.Value as string;

            TracerScreen.WriteLine(2, "----------------------------");
            lineas_led.Add(led);
        }

        /// <summary>
        /// Returns one row of index text per generated page and appends one line per file to
        /// ficheros_generados. It also rewrites etiqueta_texto_glo["a21"] in the caller's
        /// dictionary, so later users of that dictionary see the prefixed value.
        /// </summary>
        public static List<List<string>> DXF_Sipco(IED ied, SIPCO sipco, string Template_path_abs, string dir_current_listados_time, string IEDName, string path_listado_destino, Dictionary<string, string> etiqueta_texto_glo, EldeRo.EldeRo.UpdateDelegate update_dxf, EldeRo.TextoBusy text_busy_dxf, List<string> ficheros_generados)
        {
            //Los dxf se almacenan en la raiz del listado, minimiza posibles problemas con rutas largas
            string ruta_dxf = dir_current_listados_time + "\\" + IEDName; 
            //Eliminamos este ultimo campo
            path_listado_destino = path_listado_destino.Substring(0, path_listado_destino.LastIndexOf("\\"));
            // path_destino is ruta_dxf followed by the destination path without its last segment,
            // e.g. "\A\B\list" becomes "\A\B"; the destination path must contain a backslash or
            // Substring receives a length of -1 and throws.
            string path_destino = ruta_dxf + path_listado_destino;

            // The original value is read here, before it is overwritten with the prefixed form,
            // and it is what the code below is built from.
            string filename = etiqueta_texto_glo["a21"];
            //Este etiqueta es al aparecer en el compilado del listado en J1
            etiqueta_texto_glo["a21"] = "3XS" + filename;

            StringBuilder sb1 = new StringBuilder();
            // Splitting on the characters of "//" splits on every '/': "1234/5678" gives "1234"
            // and "5678", and the code becomes XS12345. A part under four characters becomes
            // "0000", a longer part is kept whole, and a value with no '/' has no second part to
            // index.
            string slv_bid_v = filename.Split("//".ToCharArray())[0];
            if (slv_bid_v.Length < 4)
                slv_bid_v = "0000";
            string slv_bid_b = filename.Split("//".ToCharArray())[1];
            if (slv_bid_b.Length < 4)
                slv_bid_b = "0000";
            // Only the first character of the second part is used.
            sb1.AppendFormat("XS{0}{1}", slv_bid_v, slv_bid_b.Substring(0,1));


            List<List<string>> lls = new List<List<string>>();

            //Total objetos del sipco, cabecera incluida
            int tot_ieds = sipco.HMIDataObjectList.Count();
            int n_pags_sipco = 1; //Siempre habra al menos 1 Sipco
            List<DxfDocPath> l_ddp = new List<DxfDocPath>();
            DxfDocPath ddp = null;

            HMIDataObject hmi_cabecera_sipco = null;
            // Total pages for the progress text and page labels: the page index that
            // ObtenIndPagDeIndEqu gives for position tot_ieds, plus one. The count includes the
            // header object.
            int tot_pags = ObtenIndPagDeIndEqu(tot_ieds * n_pags_sipco);
            tot_pags++;
            
            // ind_ied counts only device objects and decides page and slot; ind_ied_global walks
            // the whole list including the header.
            int ind_ied = 0;
            int ind_ied_global = 0;
            int ind_pg;
            // With n_pags_sipco at 1 the bound is the list count, and the modulo on the list index
            // leaves it unchanged.
            for (; ind_ied_global < tot_ieds * n_pags_sipco; ind_ied_global++)
            {
                // Keeps the window responsive during a long run.
                Application.DoEvents();

                // A header object, with its stereotype compared ignoring case, is kept for the
                // first page's panels and takes no slot; if several appear, the last one is used.
                if (string.Compare(sipco.HMIDataObjectList[ind_ied_global % tot_ieds].Stereotype, "tSIPCOHEADER", true) == 0)
                {
                    hmi_cabecera_sipco = sipco.HMIDataObjectList[ind_ied_global % tot_ieds];
                    continue;
                }
                ind_pg = ObtenIndPagDeIndEqu(ind_ied);
                // Pages are created lazily: a new page is made when the device's page index
                // reaches the number of pages made so far.
                if (ind_pg == l_ddp.Count)
                {
                    ddp = new DxfDocPath(Template_path_abs, path_destino, ind_pg, tot_pags, sb1.ToString(), etiqueta_texto_glo);
                    text_busy_dxf.PonLinea(2, "\t" + (ind_pg + 1).ToString() + "\\" + tot_pags.ToString() + " " + ddp.desc);
                    text_busy_dxf.PonLinea(3, "\t " + ddp.path_dxf);
                    update_dxf(text_busy_dxf.ToString());
                    l_ddp.Add(ddp);
                    ficheros_generados.Add("Generado " + ddp.path_dxf);
                }
                bool rabo_corto = false;
                // Positions are in top-down page units; Y is flipped against the canvas height on
                // insertion because DXF Y grows upward.
                Point pt_insert = CalculaPosicionBloque(ind_ied, ref rabo_corto);
                // rabo_corto, set by the position calculation, chooses the block's tail length and
                // whether it gets a top bus line.
                DxfDocument dxf = ObtenDxfDocument_de_IEDEnSipco(sipco.HMIDataObjectList[ind_ied_global % tot_ieds], rabo_corto);
                InsertaDxfEnDxf(l_ddp[ind_pg].dxf_canvas, dxf, new System.Windows.Point(pt_insert.X, l_ddp[ind_pg].size_canvas.Height - pt_insert.Y));
                TracerScreen.WriteLine("\t\t indEq={0}, ind_pg={1}, posic={2}", ind_ied, ind_pg, pt_insert.ToString());

                ind_ied++;
            }


            // One timestamp is shared by every page's index row.
            DateTime fecha = DateTime.Now;
            for (int ind_doc = 0; ind_doc < l_ddp.Count; ind_doc++)
            {
                List<string> ls = new List<string>();

                StringBuilder sb = new StringBuilder();
                // lls.Count equals ind_doc here, giving SN_00, SN_01 and so on.
                sb.AppendFormat("SN_{0}", lls.Count.ToString().PadLeft(2, '0'));

                ls.Add(sb.ToString());
                ls.Add("REV_00");
                ls.Add(fecha.ToString());
                ls.Add(l_ddp[ind_doc].desc);
                // Keeps the last four path segments: "C:\a\b\c\d\e.dxf" gives "\b\c\d\e.dxf". The
                // path needs at least four segments. Take(rutl.Count) keeps the whole list before
                // reversing.
                List<string> rutl = l_ddp[ind_doc].path_dxf.Split(new char[] { '\\' }).ToList();
                rutl = rutl.Take(rutl.Count).Reverse().Take(4).Reverse().ToList();
                ls.Add("\\" + rutl[0] + "\\" + rutl[1] + "\\" + rutl[2] + "\\" + rutl[3]);
                lls.Add(ls);

                // Page furniture is added to the canvas here, before the canvas is turned into a
                // block, so it is scaled together with the devices.
                CompletaDoc(l_ddp.Count, tot_ieds * n_pags_sipco, l_ddp, ind_doc, hmi_cabecera_sipco);
            }

            // Creates a directory named by a class field; each page is saved to its own path_dxf.
            System.IO.Directory.CreateDirectory(current_dxf_file_dir);
            for (int ind_ct = 0; ind_ct < l_ddp.Count; ind_ct++)
            {
                // Canvas outline: five vertices with the last repeating the first, so the polyline
                // draws a closed rectangle even though its closed flag is false.
                netDxf.Entities.LwPolyline lw = new netDxf.Entities.LwPolyline(new List<netDxf.Entities.LwPolylineVertex>()
                                        {
                                            new netDxf.Entities.LwPolylineVertex(0, 0, 0),
                                            new netDxf.Entities.LwPolylineVertex(0, l_ddp[ind_ct].size_canvas.Height, 0),
                                            new netDxf.Entities.LwPolylineVertex(l_ddp[ind_ct].size_canvas.Width, l_ddp[ind_ct].size_canvas.Height, 0),
                                            new netDxf.Entities.LwPolylineVertex(l_ddp[ind_ct].size_canvas.Width, 0, 0),
                                            new netDxf.Entities.LwPolylineVertex(0, 0, 0),  
                                        }, false);
                l_ddp[ind_ct].dxf_canvas.AddEntity(lw);

                // The finished canvas becomes a uniquely named block inserted once into the page
                // template document.
                netDxf.Entities.Insert ins = new netDxf.Entities.Insert(netDxf.Blocks.Block.Create(l_ddp[ind_ct].dxf_canvas, BlockName.UniqueBlockName()));

                // Margin of 1/200 of the frame height on each side. Example: a frame 200 high
                // gives margin 1 and usable height 198, so a canvas 99 high gets scale 2.
                double rabit_size = l_ddp[ind_ct].rect_diag_roja.Height / 200.00;
                double scale = ((-rabit_size + l_ddp[ind_ct].rect_diag_roja.Height - rabit_size) / l_ddp[ind_ct].size_canvas.Height);
                ins.Scale = new netDxf.Vector3(scale, scale, 1);
                // The canvas is fitted by height only and centred horizontally: a frame 300 wide
                // leaves 298, a 120-wide canvas scaled to 240 leaves 58, so it starts 29 past the
                // left margin.
                double dif_width = ((-rabit_size + l_ddp[ind_ct].rect_diag_roja.Width - rabit_size) - l_ddp[ind_ct].size_canvas.Width * scale);
                ins.Position = new netDxf.Vector3(l_ddp[ind_ct].rect_diag_roja.Left + rabit_size + (dif_width / 2), l_ddp[ind_ct].rect_diag_roja.Top + rabit_size, 0);
                l_ddp[ind_ct].dxf_completo.AddEntity(ins);
                // Writes each page as an ASCII DXF, since isBinary is false.
                l_ddp[ind_ct].dxf_completo.Save(l_ddp[ind_ct].path_dxf, false);
            }


            return lls;
        }

        /// <summary>
        /// Maps a device index to its page by subtracting page capacities from n_equs_pag in order
        /// until the remainder would go negative. For example, with capacities 16 then 24, index 20
        /// leaves 4 after the first page, and 4 is less than 24, so the result is page 1.
        /// n_equs_pag needs an entry for every page reached.
        /// </summary>
        static int ObtenIndPagDeIndEqu(int ind_equ)
        {
            int ind_pag = 0;
            while(true)
            {
                if ((ind_equ - n_equs_pag[ind_pag]) < 0) 
                    break;
                ind_equ = (ind_equ - n_equs_pag[ind_pag]);
                ind_pag++;
            }
            return ind_pag;
        }
        /// <summary>
        /// Page 0 has its own bar rows; later pages share one layout.
        /// </summary>
        static System.Drawing.Point CalculaPosicionBloque(int ind_equ, ref bool rabo_corto)
        {
            if (ObtenIndPagDeIndEqu(ind_equ) == 0)
                return CalculaPosicionBloquePrimero(ind_equ, ref rabo_corto);

            return CalculaPosicionBloqueResto(ind_equ, ref rabo_corto);
        }
        /// <summary>
        /// Eight blocks per bar: the bar is index/8 with Y from barras_prim_pag, and the column is
        /// index%8. Bars 0 and 1 get a short tail; the others get a long tail and move half a block
        /// right. Example: index 10 is bar 1, column 2, x = margen_x + 2 * ancho_bloque_equipo,
        /// short tail.
        /// </summary>
        static System.Drawing.Point CalculaPosicionBloquePrimero(int ind_equ, ref bool rabo_corto)
        {
            int x = 0;
            int y = 0;

            int n_barra = ind_equ / 8;

            y = barras_prim_pag[n_barra];

            int iedpagina = ind_equ % 8;
            x = margen_x + iedpagina * ancho_bloque_equipo;
            TracerScreen.WriteLine("X={0}, margen_x={1}, resto={2}, ancho_bloque_equipo={3}", x, margen_x, iedpagina, ancho_bloque_equipo);
            if (n_barra == 0 || n_barra == 1)
                rabo_corto = true;
            else
                rabo_corto = false;

            if (!rabo_corto)
                x += ancho_bloque_equipo / 2;

            return new Point(x, y);
        }
        static System.Drawing.Point CalculaPosicionBloqueResto(int ind_equ, ref bool rabo_corto)
        {
            int x = 0;
            int y = 0;
            // Every page after the first is laid out with capacity n_equs_pag[1]: the first page's
            // count is removed and the rest is taken modulo that capacity.
            ind_equ = (ind_equ - n_equs_pag[0])%n_equs_pag[1];

            int n_barra = ind_equ / 8;

            y = barras_resto_pag[n_barra];

            int iedpagina = ind_equ % 8;
            x = margen_x + iedpagina * ancho_bloque_equipo;
            TracerScreen.WriteLine("X={0}, margen_x={1}, resto={2}, ancho_bloque_equipo={3}", x, margen_x, iedpagina, ancho_bloque_equipo);
            // On later pages bars 0 to 2 get the short tail.
            if (n_barra == 0 || n_barra == 1 || n_barra == 2)
                rabo_corto = true;
            else
                rabo_corto = false;

            if (!rabo_corto)
                x += ancho_bloque_equipo / 2;

            return new Point(x, y);
        }
        /// <summary>
        /// Draws one device block with its origin at the top-left, growing toward negative Y: stem,
        /// IED label, image, model and location text. A short-tail block also gets a line across
        /// its full width at the top.
        /// </summary>
        static DxfDocument ObtenDxfDocument_de_IEDEnSipco(HMIDataObject hmiDO, bool rabo_corto)
        {
            DxfDocument doc = new DxfDocument();

            int ancho_bloq = ancho_bloque_equipo;
            int alto_bloq = rabito_equipo;

            // A long-tail stem is rabito_equipo plus alto_bloque_equipo_corto.
            if (!rabo_corto)
            {
                alto_bloq += alto_bloque_equipo_corto;
            }
            else
            {
                PonLineaRecta(doc, new System.Windows.Point(0, 0), new System.Windows.Point(ancho_bloq, 0), null, 3, 0);
            }
            // Stem at the block's centre; ancho_bloq / 2 is integer division, so an odd width
            // rounds down.
            PonLineaRecta(doc, new System.Windows.Point(ancho_bloq / 2, 0), new System.Windows.Point(ancho_bloq / 2, -alto_bloq), null, 3, 0);

            string texto = hmiDO.GetAttribValueByName("IEDID");
            // The attribute text may be replaced by its referenced value before it is drawn.
            SIPCOMngr.GetReferencedAttrib(ref texto, hmiDO);
            // IED label to the right of the stem's bottom end, at height 12.
            PonLineaTextoEnDxf(doc, texto, new System.Windows.Point(ancho_bloq / 2 + 3, -alto_bloq + 1), null, 12, "ROMANS");
            int yt = alto_bloq;


            string rutaImg = hmiDO.GetAttribValueByName("IEDImage");
            const int ANC_IMG = 50;//Es igual al alto porque no deforma la imagen
            // An object without an image uses empty.gif; the name is appended to the temporary
            // images folder path as it is, with no separator added.
            if (string.IsNullOrEmpty(rutaImg))
            {
                rutaImg = "empty.gif";
            }
            string path_img_comp = GlobalVariables.IToolTempImagesFolderPath + rutaImg;

            System.Windows.Size tam_img = default(System.Windows.Size);
            // Figure entities are gathered into their own document so they can be inserted as one
            // unit; tam_img receives the figure size used to centre it.
            List<netDxf.Entities.EntityObject> l_ent = ObtenEntidadesFigure(0, path_img_comp, ref tam_img, false);
            DxfDocument xml_img = new DxfDocument();
            foreach (netDxf.Entities.EntityObject o in l_ent)
            {
                xml_img.AddEntity(o);
            }
            double x_pos = ancho_bloq / 2 - tam_img.Width / 2;
            var pt_ins = new System.Windows.Point(x_pos, -yt);
            InsertaDxfEnDxf(doc, xml_img, pt_ins);
            // The text below moves down by the fixed ANC_IMG plus 3, not by the measured image
            // height.
            yt += ANC_IMG + 3;
            texto = hmiDO.GetAttribValueByName("ModelID");
            SIPCOMngr.GetReferencedAttrib(ref texto, hmiDO);
            PonLineaTextoEnDxf(doc, texto, new System.Windows.Point(x_pos, -yt), null, 6, "ROMANS");
            // Model and location lines are 13 units apart at text height 6, left-aligned with the
            // image.
            yt += 13;
            texto = hmiDO.GetAttribValueByName("LocationID");
            SIPCOMngr.GetReferencedAttrib(ref texto, hmiDO);
            PonLineaTextoEnDxf(doc, texto, new System.Windows.Point(x_pos, -yt), null, 6, "ROMANS");

            return doc;
        }
        /// <summary>
        /// Page 0 also gets the SIPCO header panels; other pages are completed by
        /// CompletaRestoPaginas.
        /// </summary>
        static void CompletaDoc(int tot_doc, int tot_ieds, List<DxfDocPath> d_p, int ind_doc, HMIDataObject cab_sipco)
        {
            if (ind_doc == 0)
                CompletaPrimeraPagina(tot_doc, tot_ieds, d_p, cab_sipco);
            else
                CompletaRestoPaginas(tot_doc, tot_ieds, d_p, ind_doc);
        }
        /// <summary>
        /// tot_ieds here is the full list count, header included.
        /// </summary>
        static void CompletaPrimeraPagina(int tot_doc, int tot_ieds, List<DxfDocPath> d_p, HMIDataObject cab_sipco)
        {
            DxfDocPath d_p_org = d_p[0];
            //Linea central de arriba a abajo
            if (tot_ieds > 8)
            {
                // With more than eight objects, a vertical line at x=11 joins bar 0 to bar 1,
                // reaching one unit past each, with Y flipped against the canvas height.
                PonLineaRecta(d_p_org.dxf_canvas, new System.Windows.Point(11, d_p_org.size_canvas.Height - (barras_prim_pag[0] - 1)), new System.Windows.Point(11, d_p_org.size_canvas.Height - (barras_prim_pag[1] + 1)), null, 3, 0);
            }
            //Lineas horizontales separacion bloques
            {
                //Linea central de izq a dcha sipco
                bool r_corto = false;
                // Slots 1 and 3 both fall on bar 0 of page 0, so both are short-tail; the returned
                // flag is not used.
                Point ptn1 = CalculaPosicionBloque(1, ref r_corto);
                Point ptn2 = CalculaPosicionBloque(3, ref r_corto);
                if (tot_ieds > 0 && tot_ieds <= 5)
                {
                    // Runs from the left edge of slot 1 to the stem of slot 3 (its X plus half a
                    // block), drawn only for one to five objects.
                    PonLineaRecta(d_p_org.dxf_canvas, new System.Windows.Point(ptn1.X, d_p_org.size_canvas.Height - ptn1.Y), new System.Windows.Point(ptn2.X + ancho_bloque_equipo / 2, d_p_org.size_canvas.Height - ptn2.Y), null, 3, 0);
                }
            }
            //Ficha
            System.Windows.Size size_ficha_ucs = PonUCS(d_p_org, cab_sipco);

            //Ficha sipco
            PonTELEMANDO(d_p_org, cab_sipco);
            // PonUCS has to run first, because the size it returns places the GPS and remote
            // console panels.
            PonGPS(d_p_org, cab_sipco, size_ficha_ucs);
            PonCONSOLAREMOTA(d_p_org, cab_sipco, size_ficha_ucs);

            System.Windows.Size size_ficha_cons = PonCONSOLA(d_p_org, cab_sipco);
            // The size returned by PonCONSOLA places the printer panel, so the console is drawn
            // first.
            PonImpresora(d_p_org, cab_sipco, size_ficha_cons);
        }
    }
}

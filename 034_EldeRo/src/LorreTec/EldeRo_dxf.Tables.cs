/*
 * Builds the DXF drawings of configuration tables: a general-information header box and, for each
 * HMI data object, fixed-width boxes listing its attributes, complex attributes and attribute
 * lists, including rows with embedded images. Each Caja pairs a drawing (dxf_caja) with
 * offset_vert, the height used so far. Content is drawn at negative Y equal to that offset, and
 * every writer advances it, so calls must run in top-to-bottom order. The list-based writers
 * always draw into cajas.Last(), so nested calls share the same box. ObtenTablaDXFGrafico then
 * packs the boxes into pages no taller than a given height, inserting each box as a block, and
 * frames the pages.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Tables;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using Point = System.Windows.Point;


namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Builds the header box: a title row, then name, version and checksum rows that may wrap.
        /// It returns the box framed on all four sides, with offset_vert equal to its total height.
        /// </summary>
        static Caja ObtenCajetinInicialComunDXFGrafico(DatosGen dg, double alto_celda, double ancho_por_caja)
        {
            Caja caja = new Caja();

            netDxf.Entities.Line li = null;

            // The top border is at Y 0, since the box is new and its offset is still 0.
            li = new netDxf.Entities.Line(new Vector2(0, -caja.offset_vert), new Vector2(ancho_por_caja, -caja.offset_vert));
            caja.dxf_caja.AddEntity(li);

            li = new netDxf.Entities.Line(new Vector2(0, -caja.offset_vert - alto_celda), new Vector2(ancho_por_caja, -caja.offset_vert - alto_celda));
            caja.dxf_caja.AddEntity(li);

            string txt = "INFORMACIÓN GENERAL CONFIGURACIÓN";
            // The text baseline sits three quarters of a cell below the row top; every row in this
            // file uses the same rule.
            Point p = new Point(0, -caja.offset_vert - alto_celda * 3 / 4);

            PonLineaTextoEnDxf(caja.dxf_caja, txt, p);
            caja.offset_vert += alto_celda;

            txt = "CONFIGURACIÓN: " + dg.ConfigName;
            p = new Point(0, -caja.offset_vert - alto_celda * 3 / 4);
            // The return value is treated as a count of cell heights, so a value of 2 with
            // alto_celda 3 advances the offset by 6.
            double alto_necesario = PonLineaMultipleTextoEnDxf(caja.dxf_caja, txt, p, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            caja.offset_vert += alto_celda * alto_necesario;

            txt = "VERSIÓN: " + dg.ConfigVersion;
            p = new Point(0, -caja.offset_vert - alto_celda * 3 / 4);
            alto_necesario = PonLineaMultipleTextoEnDxf(caja.dxf_caja, txt, p, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            caja.offset_vert += alto_celda * alto_necesario;

            txt = "CHECKSUM: " + dg.ConfigChecksum;
            p = new Point(0, -caja.offset_vert - alto_celda * 3 / 4);
            alto_necesario = PonLineaMultipleTextoEnDxf(caja.dxf_caja, txt, p, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            caja.offset_vert += alto_celda * alto_necesario;

            li = new netDxf.Entities.Line(new Vector2(0, -caja.offset_vert), new Vector2(ancho_por_caja, -caja.offset_vert));
            caja.dxf_caja.AddEntity(li);

            // The side borders are drawn last because their length is the final offset.
            li = new netDxf.Entities.Line(new Vector2(0, 0), new Vector2(0, -caja.offset_vert));
            caja.dxf_caja.AddEntity(li);
            li = new netDxf.Entities.Line(new Vector2(ancho_por_caja, 0), new Vector2(ancho_por_caja, -caja.offset_vert));
            caja.dxf_caja.AddEntity(li);

            return caja;
        }

        /// <summary>
        /// Builds the table for one object and returns it split into pages, none taller than
        /// alto_total_para_cajas unless a single box is taller on its own.
        /// </summary>
        static List<Caja> ObtenTablaDXFGrafico(HMIDataObject hmido, int ind, double alto_celda, double ancho_por_caja, double alto_total_para_cajas)
        {
            List<Caja> cajas = new List<Caja>();

            cajas.Add(new Caja());

            netDxf.Entities.Line li = null;

            li = new netDxf.Entities.Line(new Vector2(0, -cajas.Last().offset_vert), new Vector2(ancho_por_caja, -cajas.Last().offset_vert));
            cajas.Last().dxf_caja.AddEntity(li);

            li = new netDxf.Entities.Line(new Vector2(0, -cajas.Last().offset_vert - alto_celda), new Vector2(ancho_por_caja, -cajas.Last().offset_vert - alto_celda));
            cajas.Last().dxf_caja.AddEntity(li);

            // The label is 1-based: ind 0 gives "OBJETO 1".
            string txt = "OBJETO " + (ind + 1).ToString();
            Point p = new Point(0, -cajas.Last().offset_vert - alto_celda * 3 / 4);

            PonLineaTextoEnDxf(cajas.Last().dxf_caja, txt, p);
            cajas.Last().offset_vert += alto_celda;

            AtributosIniDXFGrafico(hmido.Attributes.ToList(), cajas, alto_celda, ancho_por_caja);
            // This gap separates the plain attributes from the nested groups below them.
            cajas.Last().offset_vert += margen_por_cada_nivel;
            List<Cymemex.Common.ICFDataManager.Models.ComplexAttrib> lca = hmido.ComplexAttributes.ToList();

            for (int ind_ca = 0; ind_ca < lca.Count; ind_ca++)
            {
                // ShowEdit is a string compared exactly and case-sensitively, so only the literal
                // "false" hides a group; any other value is drawn.
                if (lca[ind_ca].ShowEdit == "false")
                {
                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("lca[ind_ca].ShowEdit=false!!");
                    continue;
                }
                // Nested groups start one level in and lose one level on each side: the margin is
                // margen_por_cada_nivel and the width is ancho_por_caja minus twice that.
                ComplexAttribDXFGrafico(lca[ind_ca], cajas, alto_celda, margen_por_cada_nivel, -margen_por_cada_nivel + ancho_por_caja - margen_por_cada_nivel);
            }


            List<Cymemex.Common.ICFDataManager.Models.ListComplexAttrib> l_lca = hmido.ListComplexAttributes.ToList();
            for (int ind_l_lca = 0; ind_l_lca < l_lca.Count; ind_l_lca++)
            {
                if (l_lca[ind_l_lca].ShowEdit == "false")
                {
                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("l_lca[ind_l_lca].ShowEdit=false!!");
                    continue;
                }
                ListComplexAttribDXFGrafico(l_lca[ind_l_lca], cajas, alto_celda, margen_por_cada_nivel, -margen_por_cada_nivel + ancho_por_caja - margen_por_cada_nivel);
            }

            List<Cymemex.Common.ICFDataManager.Models.DynamicListComplexAttrib> dlca = hmido.DynamicListComplexAttribs.ToList();
            for (int ind_ca = 0; ind_ca < dlca.Count; ind_ca++)
            {
                if (dlca[ind_ca].ShowEdit == "false")
                {
                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("dlca[ind_ca].ShowEdit=false!!");
                    continue;
                }
                // A dynamic list is passed as its list of elements and drawn as a two-column
                // table.
                DynamicListComplexAttribDXFGrafico(dlca[ind_ca].ComplexAttributes.ToList(), cajas, alto_celda, margen_por_cada_nivel, -margen_por_cada_nivel + ancho_por_caja - margen_por_cada_nivel);
            }

            //eliminamos la caja actual si está vacia
            if (cajas.Last().offset_vert < 0.1)
            {
                // Only the last box is checked. If it is empty, the list may end up with no boxes,
                // and the packing below then yields one empty page.
                cajas.RemoveAt(cajas.Count - 1);
            }

            // Greedy packing. With a limit of 100 and boxes of 40, 50 and 30, the first two go on
            // one page (offsets 0 and 40, total 90), and 90+30 > 100 starts a second page holding
            // the 30.
            List<Caja> cajas_definitivas = new List<Caja>();
            var cur_caja_def = new Caja();

            for (int ind_caja = 0; ind_caja < cajas.Count; ind_caja++)
            {
                if (cur_caja_def.offset_vert + cajas[ind_caja].offset_vert > alto_total_para_cajas)
                {
                    cajas_definitivas.Add(cur_caja_def);
                    cur_caja_def = new Caja();
                }

                // Each box becomes a uniquely named block inserted at the page's current offset.
                // Its content, drawn from Y 0 downward, therefore lands below what is already on
                // the page.
                Insert tb0 = new Insert(Block.Create(cajas[ind_caja].dxf_caja, BlockName.UniqueBlockName()));
                tb0.Position = new Vector3(0, -cur_caja_def.offset_vert, 0);
                cur_caja_def.dxf_caja.AddEntity(tb0);
                cur_caja_def.offset_vert += cajas[ind_caja].offset_vert;
            }
            cajas_definitivas.Add(cur_caja_def);


            // Every page gets side borders matching its own height. The closing bottom line goes
            // only on the last page.
            for (int ind_caja = 0; ind_caja < cajas_definitivas.Count; ind_caja++)
            {
                li = new netDxf.Entities.Line(new Vector2(0, 0), new Vector2(0, -cajas_definitivas[ind_caja].offset_vert));
                cajas_definitivas[ind_caja].dxf_caja.AddEntity(li);

                li = new netDxf.Entities.Line(new Vector2(ancho_por_caja, 0), new Vector2(ancho_por_caja, -cajas_definitivas[ind_caja].offset_vert));
                cajas_definitivas[ind_caja].dxf_caja.AddEntity(li);
                if (ind_caja == cajas_definitivas.Count - 1)
                {
                    li = new netDxf.Entities.Line(new Vector2(0, -cajas_definitivas[ind_caja].offset_vert), new Vector2(ancho_por_caja, -cajas_definitivas[ind_caja].offset_vert));
                    cajas_definitivas[ind_caja].dxf_caja.AddEntity(li);
                }
            }

            return cajas_definitivas;
        }

        /// <summary>
        /// Homogeneous lists are laid out exactly like dynamic lists.
        /// </summary>
        static void ListComplexAttribDXFGraficoHomogeneo(List<Cymemex.Common.ICFDataManager.Models.ComplexAttrib> lca, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            DynamicListComplexAttribDXFGrafico(lca, cajas, alto_celda, margen_actual, ancho_actual);

        }

        /// <summary>
        /// Draws a two-column table. The header comes from the first element's two attribute
        /// descriptions, each underlined. Then each element gives one row: its first attribute's
        /// value on the left and its second attribute in the right half.
        /// </summary>
        static void DynamicListComplexAttribDXFGrafico(List<Cymemex.Common.ICFDataManager.Models.ComplexAttrib> lca, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            double offset_vert_total = 0;

            if (lca == null) return;
            if (lca.Count == 0) return;

            List<Cymemex.Common.ICFDataManager.Models.Attrib> ats_modelo = lca[0].Attributes.ToList();
            // The layout needs exactly two attributes in the first element. With any other count,
            // nothing is drawn and only a trace line is written.
            if (ats_modelo.Count != 2)
            {
                Cymemex.Common.TracerScreen.TracerScreen.WriteLine("DynamicListComplexAttribDXFGrafico,ats_modelo.Count = {0}!!??", ats_modelo.Count);
                return;
            }

            Point p = new Point(margen_actual, -cajas.Last().offset_vert - offset_vert_total - alto_celda * 3 / 4);
            PonLineaTextoEnDxf(cajas.Last().dxf_caja, ats_modelo[0].Desc, p);
            // Each underline is as long as the description measured in ROMANS at size 1.5, and
            // sits 0.15 below the baseline.
            var size = Cymemex.Common.TracerScreen.TracerScreen.MeasureString(ats_modelo[0].Desc, new System.Drawing.Font("ROMANS", (float)1.5));

            netDxf.Entities.Line li = null;

            li = new netDxf.Entities.Line(new Vector2(margen_actual, p.Y - 0.15), new Vector2(margen_actual + size.Width, p.Y - 0.15));
            cajas.Last().dxf_caja.AddEntity(li);
            p = new Point(margen_actual + ancho_actual / 2, -cajas.Last().offset_vert - offset_vert_total - alto_celda * 3 / 4);
            PonLineaTextoEnDxf(cajas.Last().dxf_caja, ats_modelo[1].Desc, p);
            cajas.Last().offset_vert += alto_celda;

            size = Cymemex.Common.TracerScreen.TracerScreen.MeasureString(ats_modelo[1].Desc, new System.Drawing.Font("ROMANS", (float)1.5));
            li = new netDxf.Entities.Line(new Vector2(margen_actual + ancho_actual / 2, p.Y - 0.15), new Vector2(margen_actual + ancho_actual / 2 + size.Width, p.Y - 0.15));
            cajas.Last().dxf_caja.AddEntity(li);


            // Data rows use three quarters of the header cell height, e.g. 4 becomes 3. Only the
            // local copy changes; the caller's value does not.
            alto_celda = alto_celda * 3 / 4;
            offset_vert_total += alto_celda;

            offset_vert_total += margen_por_cada_nivel / 2;
            for (int cur_ca = 0; cur_ca < lca.Count; cur_ca++)
            {
                List<Cymemex.Common.ICFDataManager.Models.Attrib> ats_ca = lca[cur_ca].Attributes.ToList();
                LineaTextoOImagen(ats_ca[0].Value.ToString(), ats_ca[1], cajas, alto_celda, margen_actual, ancho_actual);
            }

            // A half-level gap closes the table before AniadeCaja is called.
            cajas.Last().offset_vert += margen_por_cada_nivel / 2;
            AniadeCaja(cajas, margen_actual, ancho_actual);
        }

        /// <summary>
        /// Writes one two-column row into the last box. Attributes whose stereotype is neither
        /// tImage nor starts with EnumImageType become single text lines. Image attributes become
        /// an embedded drawing in the right half, with the label wrapped beside it.
        /// </summary>
        private static void LineaTextoOImagen(string txt_first_col, Attrib m_attrib, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            Point p;

            if ((m_attrib.Stereotype != "tImage") && (!m_attrib.Stereotype.StartsWith("EnumImageType")))
            {
                p = new Point(margen_actual + ancho_actual / 2, -cajas.Last().offset_vert - alto_celda * 3 / 4);
                PonLineaTextoEnDxf(cajas.Last().dxf_caja, m_attrib.Value.ToString(), p);
                p = new Point(margen_actual, p.Y);
                PonLineaTextoEnDxf(cajas.Last().dxf_caja, txt_first_col, p);
                cajas.Last().offset_vert += alto_celda;

                return;
            }

            bool fich_found = true;
            netDxf.DxfDocument dxf_imagen = null;
            System.Windows.Size tam_imagen = new System.Windows.Size();
            bool ajustar_imagen = true;
            // ajustar_imagen is passed to Procesa_href as false when the current svg is IsSLD or
            // IsPosition.
            if (cur_svg.IsSLD || cur_svg.IsPosition)
                ajustar_imagen = false;
            dxf_imagen = Procesa_href(m_attrib, current_dxf_file_dir, ref fich_found, ref tam_imagen, ajustar_imagen);
            // When the file is reported as not found, the row is skipped entirely and the offset
            // does not move.
            if (!fich_found)
                return;

            if (dxf_imagen!=null)
            {
                double margen_texto = margen_por_cada_nivel / 5;
                // A grey frame is drawn around the image drawing, a fifth of a level away from it
                // on each side.
                PonRectangle(dxf_imagen, -margen_texto, margen_texto, tam_imagen.Width + 2 * margen_texto, tam_imagen.Height + 2 * margen_texto, System.Drawing.Color.Gray);
                // Example: with ancho_actual 100 and an image of 20×10, escala = 50/(20+30) = 1,
                // and alto_imagen = 10 plus half a level.
                double escala = ancho_actual / 2 / (tam_imagen.Width + 3 * tam_imagen.Height);
                double alto_imagen = escala * tam_imagen.Height + margen_por_cada_nivel / 2;
                double x_imagen = margen_actual + ancho_actual / 2;
                double ancho_texto = ancho_actual / 2 - margen_actual;
                // The label is wrapped to the left column's width, ancho_actual/2 minus
                // margen_actual.
                string[] lineas_texto = TroceaCadena(txt_first_col, ancho_texto, -10).ToArray();
                double alto_texto = lineas_texto.Length * alto_celda;
                // The row takes the taller of the image and the wrapped label.
                double alto_fila = Math.Max(alto_imagen, alto_texto);

                // The image is pushed down by (alto_fila − alto_imagen), so it is bottom-aligned
                // in the row.
                p = new Point(x_imagen, -(cajas.Last().offset_vert + (alto_fila - alto_imagen)));
                try
                {
                    // A failed insert is only traced. The label is still written and the row
                    // height still added.
                    InsertaDxfEnDxf(cajas.Last().dxf_caja, dxf_imagen, new Point(p.X, p.Y - margen_por_cada_nivel / 2), new Vector3(escala, escala, 0));
                }
                catch (Exception ex)
                {
                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine(ex.Message);
                }

                // The text is bottom-aligned too. With offset 0, alto_fila 20, two lines and
                // alto_celda 3: the first line is at −20+6−3 = −17 and the second at −20.
                double y_texto = -cajas.Last().offset_vert - alto_fila + alto_texto - alto_celda;
                for (int ind_linea = 0; ind_linea < lineas_texto.Length; ind_linea++)
                {
                    p = new Point(margen_actual, y_texto);
                    PonLineaTextoEnDxf(cajas.Last().dxf_caja, lineas_texto[ind_linea], p);
                    y_texto -= alto_celda;
                }
                cajas.Last().offset_vert += alto_fila;
            }
            else
            {
                p = new Point(margen_actual + ancho_actual / 2, -cajas.Last().offset_vert - alto_celda * 3 / 4);
                // The file was found but gave no drawing. The right column then shows, in red, the
                // part after the last colon plus "??", e.g. "a:b.png" gives "b.png??".
                PonLineaTextoEnDxf(cajas.Last().dxf_caja, ((m_attrib.Value.ToString()).Split(':').Last() + "??"), p, new netDxf.AciColor(255, 0, 0));
                p = new Point(margen_actual, p.Y);
                PonLineaTextoEnDxf(cajas.Last().dxf_caja, txt_first_col, p);
                cajas.Last().offset_vert += alto_celda;
            }

        }

        /// <summary>
        /// Reads the pixel size and resolution of an image file, releases the image, and returns an
        /// ImageDefinition. The definition holds only the file name, not its folder, with the
        /// resolution given in inches.
        /// </summary>
        static netDxf.Objects.ImageDefinition m_ImageDef(string path_bmp_24)
        {
            System.Drawing.Image img = System.Drawing.Image.FromFile(path_bmp_24);
            int Width_12 = img.Width;
            int Height_12 = img.Height;
            float DXF_HorizontalResolution_12 = img.HorizontalResolution;
            float DXF_VerticalResolution_12 = img.VerticalResolution;
            netDxf.Units.ImageResolutionUnits Resolution_Units_12 = netDxf.Units.ImageResolutionUnits.Inches;

            img.Dispose();

            netDxf.Objects.ImageDefinition img_def_1 = new netDxf.Objects.ImageDefinition(System.IO.Path.GetFileName(path_bmp_24), Width_12, DXF_HorizontalResolution_12, Height_12, DXF_VerticalResolution_12, Resolution_Units_12);
            return img_def_1;
        }

        /// <summary>
        /// Draws a list attribute: a centred title, then one of three layouts. Image lists and
        /// homogeneous lists return right after their own writer. Otherwise the attributes, complex
        /// attributes and nested lists follow, in that order.
        /// </summary>
        static void ListComplexAttribDXFGrafico(Cymemex.Common.ICFDataManager.Models.ListComplexAttrib lca, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            PonLineasTextoEnDXF(ICD.centro, ReplicaCadena(lca.Desc, 1), cajas.Last(), alto_celda, margen_actual, ancho_actual);

            // The image test runs before the homogeneous test, so a list matching both is drawn as
            // images.
            if (CYMEMEX_Test.Es_LCA_DeTipoImagen(lca))
            {
                AtributosImagenDXFGrafico(lca.Attributes.ToList(), cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                return;
            }

            if (CYMEMEX_Test.Es_LCA_DeTipoHomogeneo(lca))
            {
                // Homogeneous lists keep the caller's margin and width instead of being indented.
                ListComplexAttribDXFGraficoHomogeneo(lca.ComplexAttributes.ToList(), cajas, alto_celda, margen_actual, ancho_actual);
                return;
            }

            // An attribute collection that is null or empty draws nothing here; the complex and
            // nested lists are still processed.
            if (!((lca.Attributes == null) || (lca.Attributes.Count == 0)))
            {
                AtributosDXFGrafico(lca.Attributes.ToList(), cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
            }
            if (lca.ComplexAttributes != null)
            {
                List<ComplexAttrib> cas = lca.ComplexAttributes.ToList();
                for (int cur_ca = 0; cur_ca < cas.Count; cur_ca++)
                {
                    ComplexAttribDXFGrafico(cas[cur_ca], cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                }
            }
            if (lca.ListComplexAttributes != null)
            {
                List<ListComplexAttrib> lcas = lca.ListComplexAttributes.ToList();
                for (int cur_lca = 0; cur_lca < lcas.Count; cur_lca++)
                {
                    // Recursion indents each level: the margin grows by margen_por_cada_nivel and
                    // the width shrinks by twice that. For example, margin 2 and width 96 become 4
                    // and 92 with a level of 2.
                    ListComplexAttribDXFGrafico(lcas[cur_lca], cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                }
            }
        }

        /// <summary>
        /// Writes a string, wrapped to ancho_actual, into a single box, one cell per piece. Each
        /// piece is aligned left, centre or right within margen_actual to
        /// margen_actual+ancho_actual.
        /// </summary>
        static void PonLineasTextoEnDXF(ICD tipo_centrado, string cadena, Caja caja, double alto_celda, double margen_actual, double ancho_actual)
        {
            double offset_vert_total = 0;
            System.Drawing.Font fuente = new System.Drawing.Font("ROMANS", (float)1.5);

            List<string> ls = TroceaCadena(cadena, ancho_actual, 0);
            Point p;
            double offset_izq = 0;
            netDxf.Entities.Line li = null;
            for (int ind_cad = 0; ind_cad < ls.Count; ind_cad++)
            {
                string txt = ls[ind_cad];
                var size = Cymemex.Common.TracerScreen.TracerScreen.MeasureString(txt, fuente);
                // A centred example: with margin 5, width 90 and text width 30, x = 5 + 30 = 35.
                // An ICD value other than izq, centro or der keeps the previous line's x, which
                // starts at 0.
                if (tipo_centrado == ICD.izq)
                {
                    offset_izq = margen_actual;
                }
                if (tipo_centrado == ICD.centro)
                    offset_izq = margen_actual + (ancho_actual - size.Width) / 2;
                if (tipo_centrado == ICD.der)
                    offset_izq = margen_actual + (ancho_actual - size.Width);

                p = new Point(offset_izq, -caja.offset_vert - offset_vert_total - alto_celda * 3 / 4);
                PonLineaTextoEnDxf(caja.dxf_caja, txt, p);
                caja.offset_vert += alto_celda;

                // Each row gets a line in the acicolor_depurar colour at its bottom edge;
                // offset_vert_total stays 0 throughout this method.
                li = new netDxf.Entities.Line(new Vector2(0 + offset_izq, -caja.offset_vert - offset_vert_total), new Vector2(size.Width + margen_por_cada_nivel, -caja.offset_vert));
                li.Color = acicolor_depurar;
                caja.dxf_caja.AddEntity(li);
            }

            // Only centred blocks, such as list titles, are closed with a rule across the full
            // width.
            if (tipo_centrado == ICD.centro)
            {
                li = new netDxf.Entities.Line(new Vector2(margen_actual, -caja.offset_vert - offset_vert_total), new Vector2(margen_actual + ancho_actual, -caja.offset_vert - offset_vert_total));
                caja.dxf_caja.AddEntity(li);
            }
        }
    }
}

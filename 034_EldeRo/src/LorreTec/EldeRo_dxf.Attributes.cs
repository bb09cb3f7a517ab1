/*
 * Turns attribute trees into DXF drawing entities, laid out as stacked text rows inside a list of
 * Caja boxes. ComplexAttribDXFGrafico walks a complex attribute recursively and indents each level
 * by margen_por_cada_nivel. It hands flat attribute lists to AtributosDXFGrafico or
 * AtributosImagenDXFGrafico. Those write into the last Caja of the shared list, advance its
 * offset_vert and close it with AniadeCaja, which starts a fresh Caja for whatever is drawn next.
 * AtributosIniDXFGrafico lays out a list at x 0 and can pair half-width entries on one row. Y
 * coordinates are always -offset_vert, so rows grow downward; GeneradorDeLineas wraps words to a
 * measured width.
 */
using Microsoft.Practices.Prism.Regions;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        static Random rd = new Random();
        static int offset_texto = 15;

        /** La primera posición es para cuando no se deban poner idientificadores de línea */
        static int[] n_equs_pag = new int[] { 32, 40, 40, 40, 40 };
        static int[] barras_prim_pag = new int[] { 159, 457, 159, 457 };
        static int[] barras_resto_pag = new int[] { 10, 308, 457, 10, 457 };
        static string current_dxf_file_dir = null;
        static SVG cur_svg = null;

        /**Variables para depuración*/
        static System.Drawing.Color color_depurar = System.Drawing.Color.Transparent;
        /// <summary>
        /// Static initializers run once per type, so this AciColor is built from color_depurar's
        /// initial Transparent value; reassigning color_depurar later leaves the colour of
        /// underlines and box separators unchanged.
        /// </summary>
        static netDxf.AciColor acicolor_depurar = new netDxf.AciColor(color_depurar);

        /// <summary>
        /// Paired the same way as the debug colour above: the AciColor copy is fixed at type
        /// initialization from the Transparent value.
        /// </summary>
        static System.Drawing.Color color_recuadros_depurar = System.Drawing.Color.Transparent;
        static netDxf.AciColor acicolor_recuadros_depurar = new netDxf.AciColor(color_recuadros_depurar);

        /// <summary>
        /// Also built once at type initialization from its Transparent System.Drawing colour.
        /// </summary>
        static System.Drawing.Color color_recuadros_destacar = System.Drawing.Color.Transparent;
        static netDxf.AciColor acicolor_recuadros_destacar = new netDxf.AciColor(color_recuadros_destacar);


        /// <summary>
        /// Draws a complex attribute's description centred in the current box, then recurses into
        /// its children. Each child level is passed a margin grown by margen_por_cada_nivel and a
        /// width shrunk by twice that amount. For example, with margin 0, width 100 and a per-level
        /// margin of 5, children get margin 5 and width 90.
        /// </summary>
        private static void ComplexAttribDXFGrafico(ComplexAttrib ca, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            // The description goes into cajas.Last(), so the caller must have left at least one
            // Caja in the list.
            PonLineasTextoEnDXF(ICD.centro, ReplicaCadena(ca.Desc, 1), cajas.Last(), alto_celda, margen_actual, ancho_actual);
            // Image-type complex attributes take the image path only; their nested complex and
            // list attributes are not visited.
            if (CYMEMEX_Test.Es_CA_DeTipoImagen(ca))
                AtributosImagenDXFGrafico(ca.Attributes.ToList(), cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
            else
            {
                // Each child collection is optional, and a null one is skipped.
                if (ca.Attributes != null)
                    AtributosDXFGrafico(ca.Attributes.ToList(), cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                if (ca.ComplexAttributes != null)
                {
                    List<ComplexAttrib> cas = ca.ComplexAttributes.ToList();
                    for (int ind_ca = 0; ind_ca < cas.Count; ind_ca++)
                    {
                        // Only children whose ShowEdit string is exactly "true" are drawn; any
                        // other value, including a different casing, hides them.
                        if (cas[ind_ca].ShowEdit == "true")
                            ComplexAttribDXFGrafico(cas[ind_ca], cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                    }
                }
                if (ca.ListComplexAttributes != null)
                {
                    List<ListComplexAttrib> lca = ca.ListComplexAttributes.ToList();
                    for (int ind_ca = 0; ind_ca < lca.Count; ind_ca++)
                    {
                        if (lca[ind_ca].ShowEdit == "true")
                            ListComplexAttribDXFGrafico(lca[ind_ca], cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                    }
                }
                if (ca.DynamicListComplexAttribs != null)
                {
                    List<DynamicListComplexAttrib> dlca = ca.DynamicListComplexAttribs.ToList();
                    for (int ind_ca = 0; ind_ca < dlca.Count; ind_ca++)
                    {
                        // "false" is only traced to the screen, "true" draws the dynamic list's
                        // complex attributes, and any other value is silently skipped.
                        if (dlca[ind_ca].ShowEdit == "false")
                        {
                            TracerScreen.WriteLine("dlca[ind_ca].ShowEdit=false!!");
                        }
                        else if (dlca[ind_ca].ShowEdit == "true")
                            DynamicListComplexAttribDXFGrafico(dlca[ind_ca].ComplexAttributes.ToList(), cajas, alto_celda, margen_actual + margen_por_cada_nivel, -margen_por_cada_nivel + ancho_actual - margen_por_cada_nivel);
                    }
                }
            }
        }

        /// <summary>
        /// Renders an image-type attribute list into the current box with a shorter row height,
        /// then closes the box.
        /// </summary>
        private static void AtributosImagenDXFGrafico(List<Attrib> ats, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            // Undoes the caller's inset so the rows use the parent level's margin and width. With
            // the example above, margin 5 and width 90 become 0 and 100 again.
            margen_actual -= (margen_por_cada_nivel);
            ancho_actual = margen_por_cada_nivel + ancho_actual + (margen_por_cada_nivel);
            // Rows here are three quarters of the caller's height, e.g. 8 becomes 6.
            alto_celda *= 3d / 4d;

            // Half a level margin of padding is added above the first row.
            cajas.Last().offset_vert += margen_por_cada_nivel / 2;
            for (int ind_ats = 0; ind_ats < ats.Count; ind_ats++)
            {
                LineaTextoOImagen(ats[ind_ats].Desc, ats[ind_ats], cajas, alto_celda, margen_actual, ancho_actual);
            }
            // Half a row of padding is added below, before the separator line is drawn at the new
            // offset.
            cajas.Last().offset_vert += (alto_celda / 2);
            AniadeCaja(cajas, margen_actual, ancho_actual);
        }

        /// <summary>
        /// Closes the current box with a horizontal rule at its current offset_vert, then appends a
        /// new Caja. From then on, every cajas.Last() call writes into the new box, so callers must
        /// finish drawing in the old box first.
        /// </summary>
        private static void AniadeCaja(List<Caja> cajas, double margen_actual, double ancho_actual)
        {
            // The rule spans from the margin to margin plus width at y = -offset_vert, the bottom
            // of what has been drawn.
            Line l1 = new Line(new netDxf.Vector2(margen_actual, -cajas.Last().offset_vert),
                new netDxf.Vector2(margen_actual + ancho_actual, -cajas.Last().offset_vert));
            l1.Color = acicolor_depurar;
            cajas.Last().dxf_caja.AddEntity(l1);

            // The new Caja starts with its own offset_vert, which is not carried over from the
            // closed box.
            cajas.Add(new Caja());
        }

        /// <summary>
        /// Lays out a flat attribute list one row at a time under a complex attribute, using the
        /// same inset undo and three-quarter row height as the image path. Each row gets its text
        /// and a debug-coloured underline sized to the measured text, and the box is closed at the
        /// end.
        /// </summary>
        private static void AtributosDXFGrafico(List<Attrib> ats, List<Caja> cajas, double alto_celda, double margen_actual, double ancho_actual)
        {
            margen_actual -= (margen_por_cada_nivel);
            ancho_actual = margen_por_cada_nivel + ancho_actual + (margen_por_cada_nivel);
            alto_celda *= 3d / 4d;

            cajas.Last().offset_vert += margen_por_cada_nivel / 2;

            // This font is used only for measuring the text, so underline and swatch lengths
            // follow this 1.5 size.
            System.Drawing.Font font = new System.Drawing.Font("ROMANS", 1.5f);

            // AttribInfo classifies each visible attribute against the available width and
            // supplies the description and value strings used below.
            List<AttribInfo> l_a_i = new List<AttribInfo>();
            for (int ind_ats = 0; ind_ats < ats.Count; ind_ats++)
            {
                if (ats[ind_ats].ShowEdit == "true")
                    l_a_i.Add(new AttribInfo(ats[ind_ats], ancho_actual));
            }

            System.Windows.Point p;
            Line l1;

            System.Drawing.SizeF sizef;

            // Every branch places the text baseline three quarters of the way down the row and the
            // underline at the row's bottom. With a row height of 6 and offset_vert of 0, the text
            // sits at y -4.5 and the underline at y -6, and offset_vert then becomes 6.
            for (int ind_l_a_i = 0; ind_l_a_i < l_a_i.Count; ind_l_a_i++)
            {
                AttribInfo ai = l_a_i[ind_l_a_i];
                switch (ai.t_a_i)
                {
                    case TipoAttribInfo.MultiplesLineas:
                        {
                            // All description lines are drawn first, one row each, then all value
                            // lines below them.
                            for (int ind_cads_desc = 0; ind_cads_desc < ai.cads_desc.Count; ind_cads_desc++)
                            {
                                String cad = ai.cads_desc[ind_cads_desc];

                                p = new System.Windows.Point(
                                    margen_actual, -cajas.Last().offset_vert - alto_celda * 3 / 4);
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad, p, null, 1.5, "ROMANS", 1, 0);
                                sizef = TracerScreen.MeasureString(cad, font, 0);
                                // The underline length is the measured width of that single line,
                                // starting at the margin.
                                l1 = new Line(new netDxf.Vector2(margen_actual, -cajas.Last().offset_vert - alto_celda),
                                    new netDxf.Vector2(margen_actual + sizef.Width, -cajas.Last().offset_vert - alto_celda));
                                l1.Color = acicolor_depurar;
                                cajas.Last().dxf_caja.AddEntity(l1);
                                cajas.Last().offset_vert += alto_celda;
                            }

                            for (int ind_cads_val = 0; ind_cads_val < ai.cads_val.Count; ind_cads_val++)
                            {
                                String cad = ai.cads_val[ind_cads_val];
                                p = new System.Windows.Point(
                                    margen_actual, -cajas.Last().offset_vert - alto_celda * 3 / 4);
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad, p,null, 1.5, "ROMANS", 1, 0);
                                sizef = TracerScreen.MeasureString(cad, font, 0);
                                l1 = new Line(new netDxf.Vector2(0, -cajas.Last().offset_vert - alto_celda),
                                                new netDxf.Vector2(margen_actual + sizef.Width, -cajas.Last().offset_vert - alto_celda));
                                l1.Color = acicolor_depurar;
                                cajas.Last().dxf_caja.AddEntity(l1);
                                cajas.Last().offset_vert += alto_celda;
                            }
                        }
                        break;
                    case TipoAttribInfo.UnaLinea:
                    case TipoAttribInfo.MediaLinea:
                    case TipoAttribInfo.UnaLineaConImagen:
                    case TipoAttribInfo.UnaLineaConColor:
                        {
                            // All single-row kinds share this baseline position.
                            p = new System.Windows.Point(
                                margen_actual, -cajas.Last().offset_vert - alto_celda * 3 / 4);

                            String palabra = null;
                            // Plain and half rows show the description and value together; image
                            // and colour rows show only the description here, with the rest drawn
                            // afterwards.
                            if (ai.t_a_i == TipoAttribInfo.UnaLinea || ai.t_a_i == TipoAttribInfo.MediaLinea)
                                palabra = ai.cads_desc[0] + " " + ai.cads_val[0];
                            else
                                palabra = ai.cads_desc[0];

                            if (palabra == "Texto para fuera de rango:")
                            {
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, palabra, p, null, 1.5, "ROMANS", 1, 0);
                            }
                            else
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, palabra, p, null, 1.5, "ROMANS", 1, 0);



                            // The measured width of the row text is reused below as the lower
                            // bound for where a colour swatch may start.
                            sizef = TracerScreen.MeasureString(palabra, font, 0);
                            l1 = new Line(new netDxf.Vector2(margen_actual, -cajas.Last().offset_vert - alto_celda),
                                            new netDxf.Vector2(margen_actual + sizef.Width, -cajas.Last().offset_vert - alto_celda));
                            l1.Color = acicolor_depurar;
                            cajas.Last().dxf_caja.AddEntity(l1);

                            // LineaTextoOImagen receives the list and may move to another box;
                            // cajas.Last() is read again afterwards, so later drawing follows that
                            // state.
                            if (ai.t_a_i == TipoAttribInfo.UnaLineaConImagen)
                            {
                                LineaTextoOImagen(ai.attrib_local.Desc, ai.attrib_local, cajas, alto_celda, margen_actual, ancho_actual);
                            }
                            if (ai.t_a_i == TipoAttribInfo.UnaLineaConColor)
                            {//MARCAR_COLORES
                                // The colour swatch starts at the middle of the available width,
                                // or after the description if that is longer. For example, with
                                // margin 10 and width 100 the start is 60, but a description
                                // measuring 70 moves it to 70.
                                double ini_desc = margen_actual + ancho_actual / 2;
                                ini_desc = Math.Max(ini_desc, sizef.Width);
                                // A null result from parsing the stored value is treated as no
                                // colour: the label becomes "Transparent" and the swatch is
                                // painted white.
                                AciColor desc_aci_color = ColorFrom_xHHHHHHHH(ai.cads_val[0]);
                                String nombre_color = "";
                                if (desc_aci_color == null)
                                    nombre_color = "Transparent";
                                else nombre_color = GetColorName(desc_aci_color.ToColor());

                                String cad_val = "";
                                // When no colour name is found, the raw stored value is shown
                                // instead.
                                if (!string.IsNullOrEmpty(nombre_color))
                                    cad_val = nombre_color;
                                else
                                    cad_val = ai.cads_val[0];

                                sizef = TracerScreen.MeasureString(cad_val, new System.Drawing.Font("ROMANS", 1.5f), 0);

                                // The swatch is a two-vertex polyline across the middle of the
                                // row, as long as the label's measured width, so with its constant
                                // width set below it appears as a filled bar behind the label.
                                LwPolyline ejemplo_color_cell = new LwPolyline(new List<LwPolylineVertex>()
                                {
                                new LwPolylineVertex(ini_desc , -cajas.Last().offset_vert - alto_celda/2 , 0),
                                new LwPolylineVertex(ini_desc + sizef.Width , -cajas.Last().offset_vert - alto_celda/2  , 0)

                                }
                                    , false);

                                if (desc_aci_color != null)
                                    ejemplo_color_cell.Color = desc_aci_color;
                                else
                                    ejemplo_color_cell.Color = new netDxf.AciColor(System.Drawing.Color.White);
                                ejemplo_color_cell.SetConstantWidth(2); /**2 encaja bien*/
                                cajas.Last().dxf_caja.AddEntity(ejemplo_color_cell);
                                p = new System.Windows.Point(ini_desc, -cajas.Last().offset_vert - alto_celda * 3 / 4);
                                // White or transparent names would vanish on a white swatch, so
                                // their label is drawn in black; other labels use the default
                                // colour.
                                if (cad_val == System.Drawing.Color.White.Name || cad_val == System.Drawing.Color.Transparent.Name)
                                {/**Si el texto es blanco que use el negro*/
                                    PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad_val, p,new netDxf.AciColor(System.Drawing.Color.Black), 1.5, "ROMANS", 1, 0);
                                }
                                else
                                    PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad_val, p,null, 1.5, "ROMANS", 1, 0);
                            }
                            /**El +=alto_celda se pone justo aquí, si no, no se pone el color en la misma linea****/
                            cajas.Last().offset_vert += alto_celda;

                        }
                        break;

                }
            }
            // Half a row of padding is added after the last attribute, then the box is closed with
            // its separator rule.
            cajas.Last().offset_vert += alto_celda/2;
            AniadeCaja(cajas, margen_actual, ancho_actual);
        }

        /// <summary>
        /// Lays out a flat attribute list from x 0 across ancho_por_caja with full-height rows and
        /// no level inset. Each row gets a separator rule beneath it, and two consecutive
        /// half-width entries can share one row split by a vertical line. Unlike the level
        /// renderers, it does not close the box or append a new Caja.
        /// </summary>
        private static void AtributosIniDXFGrafico(List<Attrib> ats
            , List<Caja> cajas, double alto_celda, double ancho_por_caja)
        {
            // Only attributes with ShowEdit exactly "true" are laid out, classified against the
            // full box width.
            List<AttribInfo> l_a_i = new List<AttribInfo>();
            for (int ind_ats = 0; ind_ats < ats.Count; ind_ats++)
            {
                if (ats[ind_ats].ShowEdit == "true")
                    l_a_i.Add(new AttribInfo(ats[ind_ats], ancho_por_caja));
            }

            // Set while a half-width entry sits in the left half of the current row, with
            // offset_vert not yet advanced past that row.
            bool dejar_media_linea = false;
            System.Windows.Point p;
            Line l1;

            for (int ind_l_a_i = 0; ind_l_a_i < l_a_i.Count; ind_l_a_i++)
            {
                AttribInfo ai = l_a_i[ind_l_a_i];
                switch (ai.t_a_i)
                {
                    // The first half entry goes on the left and leaves the row open; the second
                    // goes on the right, closes the row and resets the flag. Example: with row
                    // height 10, box width 200 and offset 0, A is drawn at (0, -7.5), B at (100,
                    // -7.5), a divider runs at x 100 from y 0 to -10, a rule spans y -10, and
                    // offset_vert becomes 10.
                    case TipoAttribInfo.MediaLinea:
                        {
                            string cad = ai.cads_desc[0] + " " + ai.cads_val[0];

                            if (dejar_media_linea)
                            {
                                p = new System.Windows.Point(0 + (ancho_por_caja / 2), -cajas.Last().offset_vert - alto_celda * 3 / 4);
                            }
                            else p = new System.Windows.Point(0, -cajas.Last().offset_vert - alto_celda * 3 / 4);

                            PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad, p, null, 1.5, "ROMANS", 1, 0);
                            if (dejar_media_linea)
                            {
                                l1 = new Line(new netDxf.Vector2(ancho_por_caja / 2, -cajas.Last().offset_vert),
                                    new netDxf.Vector2(ancho_por_caja / 2, -cajas.Last().offset_vert - alto_celda));
                                cajas.Last().dxf_caja.AddEntity(l1);
                                l1 = new Line(new netDxf.Vector2(0, -cajas.Last().offset_vert - alto_celda),
                                    new netDxf.Vector2(0 + ancho_por_caja, -cajas.Last().offset_vert - alto_celda));
                                cajas.Last().dxf_caja.AddEntity(l1);
                                cajas.Last().offset_vert += alto_celda;
                                dejar_media_linea = false;
                            }
                            else dejar_media_linea = true;
                        }
                        break;
                    case TipoAttribInfo.UnaLinea:
                    case TipoAttribInfo.UnaLineaConImagen:
                        {
                            // A pending left half is skipped past by one row so the full-width
                            // entry never overlaps it.
                            if (dejar_media_linea)
                                cajas.Last().offset_vert += alto_celda;

                            String palabra = null;
                            if (ai.t_a_i == TipoAttribInfo.UnaLinea)
                                palabra = ai.cads_desc[0] + " " + ai.cads_val[0];
                            else
                                palabra = ai.cads_desc[0];

                            p = new System.Windows.Point(0,
                                -cajas.Last().offset_vert - alto_celda * 3 / 4);

                            // Plain rows advance offset_vert here, while image rows leave
                            // positioning to LineaTextoOImagen, so the rule below sits wherever
                            // that call left offset_vert.
                            if (ai.t_a_i == TipoAttribInfo.UnaLinea)
                            {
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, palabra, p, null, 1.5, "ROMANS", 1, 0);
                                cajas.Last().offset_vert += alto_celda;
                            }
                            else
                            {
                                LineaTextoOImagen(ai.attrib_local.Desc, ai.attrib_local, cajas, alto_celda, 0, ancho_por_caja);
                            }

                            l1 = new Line(new netDxf.Vector2(0, -cajas.Last().offset_vert),
                                new netDxf.Vector2(0 + ancho_por_caja, -cajas.Last().offset_vert));
                            cajas.Last().dxf_caja.AddEntity(l1);
                            dejar_media_linea = false;
                        }
                        break;
                    case TipoAttribInfo.MultiplesLineas:
                        {
                            // Multi-line entries also move past a pending half row before stacking
                            // their description lines and then their value lines.
                            if (dejar_media_linea)
                                cajas.Last().offset_vert += alto_celda;
                            dejar_media_linea = false;
                            for (int ind_cads_desc = 0; ind_cads_desc < ai.cads_desc.Count; ind_cads_desc++)
                            {
                                String cad = ai.cads_desc[ind_cads_desc];

                                p = new System.Windows.Point(
                                    0,
                                    -cajas.Last().offset_vert - alto_celda * 3 / 4);
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad, p, null, 1.5, "ROMANS", 1, 0);
                                cajas.Last().offset_vert += alto_celda;
                            }

                            for (int ind_cads_val = 0; ind_cads_val < ai.cads_val.Count; ind_cads_val++)
                            {
                                String cad = ai.cads_val[ind_cads_val];
                                p = new System.Windows.Point(
                                    0,
                                    -cajas.Last().offset_vert - alto_celda * 3 / 4);
                                PonLineaTextoEnDxf(cajas.Last().dxf_caja, cad, p, null, 1.5, "ROMANS", 1, 0);
                                cajas.Last().offset_vert += alto_celda;
                            }

                            // A single rule marks the bottom of the whole multi-line block rather
                            // than each line.
                            l1 = new Line(new netDxf.Vector2(0, -cajas.Last().offset_vert),
                                new netDxf.Vector2(0 + ancho_por_caja, -cajas.Last().offset_vert));
                            cajas.Last().dxf_caja.AddEntity(l1);

                        }
                        break;
                }
            }
            // A half entry left alone at the end gets its bottom rule here, and offset_vert
            // advances past its row.
            if (dejar_media_linea)
            {
                Line l11 = new Line(new netDxf.Vector2(0, -cajas.Last().offset_vert - alto_celda),
                                                                    new netDxf.Vector2(0 + ancho_por_caja, -cajas.Last().offset_vert - alto_celda));
                cajas.Last().dxf_caja.AddEntity(l11);
                cajas.Last().offset_vert += alto_celda;
            }
        }

        public partial struct LinLed
        {
            /// <summary>
            /// Each field pairs a per-instance string with static offset and width values, so every
            /// LinLed shares one column layout while carrying its own text.
            /// </summary>
            public string numero; public static double offset_numero; public static double ancho_numero;
            public string etiqueta; public static double offset_etiqueta; public static double ancho_etiqueta;
            public string nombre_id; public static double offset_nombre_id; public static double ancho_nombre_id;
            public string senial; public static double offset_senial; public static double ancho_senial;
            public string alarma; public static double offset_alarma; public static double ancho_alarma;
            public string negada; public static double offset_negada; public static double ancho_negada;
        }

        #region GeneradorDeLineas
        /// <summary>
        /// Greedy word wrapper. Words are fed in order through AniadePalabra, each non-null return
        /// is a finished line, and ObtenResiduo must be called at the end to get the unfinished
        /// last line.
        /// </summary>
        class GeneradorDeLineas {
            double ancho;
            System.Drawing.Font font;
            double porcentage;
            string linea = "";
            
            public GeneradorDeLineas(double ancho,System.Drawing.Font font,double porcentage){
                this.ancho = ancho; this.font = font; this.porcentage = porcentage;
            }

            /// <summary>
            /// Appends the word with a single space and measures the result. If it is wider than
            /// ancho, the line restarts with just the word and the previous line is returned;
            /// otherwise null is returned. Example: with ancho 50, where "aa bb" measures 45 and
            /// "aa bb cc" measures 70, adding "cc" returns "aa bb" and keeps "cc".
            /// </summary>
            public string AniadePalabra(string palabra) {
                string res = linea;
                if (linea == "") {
                    linea = palabra;
                }
                else {
                    linea = linea + " " + palabra;
                }
                // If the very first word is already too wide, the returned previous line is "",
                // not null, and the word still becomes the current line, so an overlong word is
                // never split.
                if (TracerScreen.MeasureString(linea, font,porcentage).Width > ancho) {
                    linea = palabra;
                    return res;
                }
                else return null;
            }
            /// <summary>
            /// Returns the pending text without clearing it, so calling it twice gives the same
            /// line.
            /// </summary>
            public string ObtenResiduo() {
                return linea;
            }
        }
        #endregion GeneradorDeLineas
    }
}

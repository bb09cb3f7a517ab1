/*
 * Turns parsed SVG shapes (paths, lines, rectangles, ellipses) and element labels into netDxf
 * entities for DXF single-line diagrams. Each shape method parses string attributes into numbers
 * and WPF brushes and converts colours to AciColor. It also negates Y, because SVG Y grows
 * downward and DXF Y grows upward. It appends the resulting entities to a list the caller owns and
 * returns a bounding Rect. A shared colour rule swaps pure white and pure black in ordinary
 * drawings, while relay drawings force most colours to black. Labels are written straight into the
 * DxfDocument, with their text taken from the referenced HMI data object.
 */
using netDxf;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using netDxf.Tables;
using Point = System.Windows.Point;

namespace LorreTec
{
    /// <summary>
    /// Clase que incluye los métodos y funciones genéricos usados en la generación de los diagramas unifilares de subestaciones
    /// </summary>
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Método para poner los labels en el documento DXF
        /// </summary>
        private static void PonLabelEnDXF(DxfDocument dxf_unifilar, SVG svg, Point pos_ini, ElementoBaseDibujo ebd)
        {
            Brush b_bgcolor = null;
            Brush b_fgcolor = null;
            double pos_x = 0;
            double pos_y = 0;
            _ = CYMEMEX_HMI_Parse.GetDouble(ebd.label_x, ref pos_x);
            // An element with no label_x has no label, so nothing is written to the DXF.
            if (ebd.label_x == null) return;
            _ = CYMEMEX_HMI_Parse.GetDouble(ebd.label_y, ref pos_y);
            double scale_x = 1;
            double scale_y = 1;
            // The element's transform scales only the label offset, which is then shifted by
            // pos_ini; for example label_x 10 with an X scale of 2 and a pos_ini.X of 100 gives
            // 120.
            scale_x = CYMEMEX_HMI.GetScaleFromTransform(ebd._transform, Constants.Coordenates.X);
            scale_y = CYMEMEX_HMI.GetScaleFromTransform(ebd._transform, Constants.Coordenates.Y);
            SolidColorBrush scb = null;
            CYMEMEX_HMI_Parse.GetBrush(ebd.label_bgcolor, ref b_bgcolor);
            // The foreground colour is kept only when it is a solid brush other than pure black or
            // pure white; otherwise scb stays null and the text is written with a null colour.
            if (CYMEMEX_HMI_Parse.GetBrush(ebd.label_fgcolor, ref b_fgcolor))
            {
                scb = b_fgcolor as SolidColorBrush;
                if (scb != null && (scb.Color == Colors.Black || scb.Color == Colors.White))
                {
                    scb = null;
                }
            }
            pos_x *= scale_x;
            pos_y *= scale_y;
            pos_x += pos_ini.X;
            pos_y += pos_ini.Y;
            // Y is flipped against the SVG height because DXF Y grows upward: a pos_y of 60 after
            // scaling and offset, with a height of 400, places the label at 340.
            pos_y = svg.Height - pos_y;
            Point posLabel = new Point(pos_x, pos_y);
            TracerScreen.WriteLine("posLabel={0}", posLabel);
            SVG svg_aux = null;
            string svg_id = null;
            string hmi_do_id = null;
            // objId may name another SVG as well as the data object; when it does, the label is
            // looked up in that SVG through the HMI, otherwise in the current one.
            CYMEMEX_HMI_Misc.SplitHMIDOReference(ebd.objId, ref svg_id, ref hmi_do_id);
            if (svg_id != null)
            {
                svg_aux = svg.getHMI().GetSVGByID(svg_id);
            }
            else
            {
                svg_aux = svg;
            }
            string label_str = null;
            Attrib attr_name = null;
            // A failing lookup is logged and the label is skipped, so the rest of the export goes
            // on.
            try
            {
                HMIDataObject hmiDO = Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.GetHMIDataObjectByID(svg_aux, hmi_do_id);
                if (hmiDO == null) return;
                attr_name = hmiDO.GetAttribByName("Label");
            }
            catch (Exception ex)
            {
                TracerScreen.WriteLine("ex.Message={0}", ex.Message);
                return;
            }
            // The Label attribute must hold a non-empty string; any other value leaves the element
            // without text.
            if (attr_name == null) return;
            if (attr_name.Value == null) return;
            if (attr_name.Value is string == false) return;
            label_str = attr_name.Value as string;
            if (string.IsNullOrEmpty(label_str)) return;
            AciColor ttfColor = null;
            if (scb != null)
            {
                ttfColor = new AciColor(scb.Color.R, scb.Color.G, scb.Color.B);
            }
            // Text height depends on the kind of drawing: 6.105 for SLD and 12.21 for position
            // drawings, both with 0.8 as the next argument. Relay IEDs get 12.5356 with 1 as the
            // next argument. Every other IED type gets no label at all.
            if (svg.IsSLD)
            {
                PonLineaTextoEnDxf(dxf_unifilar, label_str, posLabel, ttfColor, 6.105, "ROMANS", 0.8, 0);
            }

            else if (svg.IsPosition)
            {
                PonLineaTextoEnDxf(dxf_unifilar, label_str, posLabel, ttfColor, 12.21, "ROMANS", 0.8, 0);
            }
            else
            {
                if (svg.getIED().IEDType == "Relay")
                {
                    PonLineaTextoEnDxf(dxf_unifilar, label_str, posLabel, ttfColor, 12.5356, "ROMANS", 1, 0);
                }
            }
        }
         

        /// <summary>
        /// Método para pintar los pathElements en el documento
        /// </summary>
        private static Rect SacaDXF_pathElement(List<EntityObject> list_entidades, int nivel_svg, pathElement p_element, bool EsSVGDeRele = false)
        {
            // Converts an SVG path into one polyline per figure plus, when filled, one solid hatch
            // bounded by all of them. The outline counts only when several tests pass: the width
            // parses to at least 0.1, the stroke string is not empty, and the brush converts and
            // is not a transparent solid colour. In every other case the width is forced to 0.
            bool draw_stroke_brush = true;
            double strokewidth = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(p_element._StrokeWidth, ref strokewidth))
            {
                strokewidth = 0;
                draw_stroke_brush = false;
            }
            else
            {
                if (strokewidth < 0.1) draw_stroke_brush = false;
            }
            Brush stroke = null;
            if (draw_stroke_brush == true)
            {
                if (string.IsNullOrEmpty(p_element._stroke))
                {
                    draw_stroke_brush = false;
                }
                else
                {
                    stroke = CYMEMEX_HMI_Converters.GetBrushFromString(p_element._stroke);
                    if (stroke == null)
                    { draw_stroke_brush = false; }
                    else
                    {
                        if (stroke is SolidColorBrush)
                        {
                            SolidColorBrush sBrush = stroke as SolidColorBrush;
                            if (sBrush.Color == Colors.Transparent)
                                draw_stroke_brush = false; ;
                        }
                    }
                }
            }
            if (draw_stroke_brush == false)
            {
                strokewidth = 0;
            }
            bool drawfill = true;
            Brush fill = null;
            if (string.IsNullOrEmpty(p_element._fill) == false)
            {

                fill = CYMEMEX_HMI_Converters.GetBrushFromString(p_element._fill);

            }
            // A fill counts only when its string is non-empty, converts to a brush and is not a
            // transparent solid colour.
            if (fill == null)
            {
                drawfill = false;
            }
            else
            {
                if (fill is SolidColorBrush)
                {
                    SolidColorBrush sBrush = fill as SolidColorBrush;
                    if (sBrush.Color == Colors.Transparent) drawfill = false;
                }
            }
            // With neither outline nor fill, nothing is added to the list.
            if (draw_stroke_brush == false && drawfill == false) return new Rect();
            // An unstroked path still needs a colour for its boundary polylines, so it borrows the
            // fill brush while its width stays 0.
            if (draw_stroke_brush == false)
            {
                stroke = fill;
            }
            if (drawfill == false)
            {
                fill = Brushes.Transparent;
            }

            Hatch hatch = null;

            if (drawfill == true)
            {
                hatch = new Hatch(HatchPattern.Solid, true);
                SolidColorBrush sBrush = fill as SolidColorBrush;
                if (fill == Brushes.Transparent)
                {
                    hatch.Color = new AciColor(System.Drawing.Color.Transparent);
                }
                else
                {
                    hatch.Color = new AciColor(sBrush.Color.R, sBrush.Color.G, sBrush.Color.B);
                }

                // Relay drawings make every fill black except pure white; other drawings turn pure
                // white into black and pure black into white, leaving all other colours untouched.
                if (EsSVGDeRele == true)
                {
                    if (hatch.Color.R != 255 || hatch.Color.G != 255 || hatch.Color.B != 255)
                    { hatch.Color = new AciColor(System.Drawing.Color.Black); }
                }
                else
                {
                    if (hatch.Color.R == 255 && hatch.Color.G == 255 && hatch.Color.B == 255)
                    { hatch.Color = new AciColor(System.Drawing.Color.Black); }
                    else if (hatch.Color.R == 0 && hatch.Color.G == 0 && hatch.Color.B == 0)
                    { hatch.Color = new AciColor(System.Drawing.Color.White); }
                }

            }

            // Each figure is flattened so that curves and arcs become straight segments; IsClosed
            // is read from the figure before flattening.
            PathGeometry pg = CYMEMEX_HMI_Parse.DecodePathFromString(p_element._data);
            for (int ind_fig = 0; ind_fig < pg.Figures.Count; ind_fig++)
            {
                Point pos_ini = new Point(0, 0);
                PathFigure pf = pg.Figures[ind_fig];
                bool shape_close = pf.IsClosed;
                pf = pf.GetFlattenedPathFigure();
                if (pf != null)
                {
                    if (pf.Segments != null)
                    {
                        if (pf.Segments.Count > 0)
                        {
                            // After the start point, only the first segment is read: all points of
                            // a polyline segment, or the single end point of a line segment.
                            List<Point> puntos = new List<Point>();
                            puntos.Add(pf.StartPoint);
                            if (pf.Segments[0] is PolyLineSegment)
                            {
                                PolyLineSegment pLS = pf.Segments[0] as PolyLineSegment;
                                puntos.AddRange(pLS.Points);
                            }
                            else if (pf.Segments[0] is LineSegment)
                            {
                                LineSegment lS = pf.Segments[0] as LineSegment;
                                puntos.Add(lS.Point);
                            }

                            List<LwPolylineVertex> lwpvxs = new List<LwPolylineVertex>();
                            for (int indp = 0; indp < puntos.Count; indp++)
                            {
                                // pos_ini is zero, so X passes through unchanged and Y is only
                                // negated; for example (5, 8) becomes (5, -8).
                                lwpvxs.Add(new LwPolylineVertex(new Vector2(pos_ini.X + puntos[indp].X, -(pos_ini.Y + puntos[indp].Y)), 0));

                            }
                            // A closed figure gets its first point repeated at the end as well as
                            // the closed flag.
                            if (shape_close)
                            {
                                lwpvxs.Add(new LwPolylineVertex(new Vector2(pos_ini.X + puntos[0].X, -(pos_ini.Y + puntos[0].Y)), 0));
                            }

                            LwPolyline lwpl = new LwPolyline(lwpvxs, shape_close);
                            if (draw_stroke_brush == false)
                            {
                                strokewidth = 0;
                            }
                            // The outline colour comes from the stroke brush, or from the borrowed
                            // fill brush, and relay drawings then override it with black.
                            SolidColorBrush col = stroke as SolidColorBrush;
                            lwpl.Color = new AciColor(col.Color.R, col.Color.G, col.Color.B);

                            lwpl.SetConstantWidth(strokewidth);
                            if (EsSVGDeRele == true)
                            {
                                lwpl.Color = new AciColor(System.Drawing.Color.Black);
                            }
                                list_entidades.Add(lwpl);

                                // Every figure's polyline becomes another boundary of the same
                                // hatch, and that single hatch is appended after the loop, behind
                                // all the polylines.
                                if (drawfill == true)
                                {
                                    HatchBoundaryPath hatchBP = new HatchBoundaryPath(new List<EntityObject>() { lwpl });
                                    hatch.BoundaryPaths.Add(hatchBP);
                                }
                            
                        }
                    }
                }
            }

            if (drawfill == true)
            {
                list_entidades.Add(hatch);
            }
            // Bounds are not computed for paths, so callers get an empty Rect.
            return new Rect();
        }

        private static Rect SacaDXF_lineElement_nue(List<EntityObject> list_entidades, int nivel_svg, lineElement l_element, bool EsSVGDeRele = false, int ind_fig = -1)
        {
            // Builds a two-vertex polyline from X1,Y1 to X2,Y2; a coordinate that fails to parse
            // becomes 0, and a missing width becomes 1.
            Brush stroke = null;
            double x = 0;
            double y = 0;
            double strokew = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(l_element._X1, ref x)) x = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(l_element._Y1, ref y)) y = 0;
            Point posIni = new Point(x, y);
            if (!CYMEMEX_HMI_Parse.GetDouble(l_element._X2, ref x)) x = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(l_element._Y2, ref y)) y = 0;
            Point posFin = new Point(x, y);
            TracerScreen.WriteLine("positionIni={0}, positionFin={1}", posIni, posFin);
            if (!CYMEMEX_HMI_Parse.GetDouble(l_element._StrokeWidth, ref strokew)) strokew = 1;
            // An empty stroke falls back to grey #C0C0C0 with width 1, overriding any width that
            // was parsed.
            if (string.IsNullOrEmpty(l_element._stroke))
            {
                stroke = CYMEMEX_HMI_Converters.GetBrushFromString(("#C0C0C0"));
                strokew = 1;
            }
            else
            {
                stroke = CYMEMEX_HMI_Converters.GetBrushFromString(l_element._stroke);
            }

            // The polyline is created with the closed flag even though it has only two vertices.
            LwPolyline lwpl = new LwPolyline(
            new List<LwPolylineVertex>() {
                        new LwPolylineVertex(new Vector2(posIni.X, -posIni.Y), 0),
                        new LwPolylineVertex(new Vector2(posFin.X, -posFin.Y), 0)}
            , true);
            // Non-solid brushes, such as gradients, are drawn green.
            if (stroke is SolidColorBrush)
            {
                SolidColorBrush col = stroke as SolidColorBrush;
                lwpl.Color = new AciColor(col.Color.R, col.Color.G, col.Color.B);
            }
            else
            {
                lwpl.Color = new AciColor(0, 255, 0);

            }
            lwpl.SetConstantWidth(strokew);
            // Relay drawings force the line to black; in other drawings pure black becomes white
            // and pure white becomes black.
            if (EsSVGDeRele == true)
            {
                lwpl.Color = new AciColor(System.Drawing.Color.Black);
            }
            else if (lwpl.Color.R == 0 && lwpl.Color.G == 0 && lwpl.Color.B == 0)
            {
                lwpl.Color = new AciColor(System.Drawing.Color.White);
            }
            else if (lwpl.Color.R == 255 && lwpl.Color.G == 255 && lwpl.Color.B == 255)
            {
                lwpl.Color = new AciColor(System.Drawing.Color.Black);
            }
                list_entidades.Add(lwpl);


            // The returned bounds are in SVG coordinates, with Y not negated. A horizontal line
            // gets a box as thick as its stroke, centred on the line: (10,20) to (50,20) with
            // width 2 gives Rect(10, 19, 40, 2). Vertical lines are handled the same way on X,
            // while slanted lines get their plain extent without the width.
            if (posIni.Y == posFin.Y)
            {
                return new Rect(posIni.X, posIni.Y - strokew / 2, Math.Abs(posFin.X - posIni.X), strokew);
            }
            else if (posIni.X == posFin.X)
            {
                return new Rect(posIni.X - strokew / 2, posIni.Y, strokew, Math.Abs(posFin.Y - posIni.Y));
            }
            else
            {
                return new Rect(Math.Min(posIni.X, posFin.X), Math.Min(posIni.Y, posFin.Y), Math.Abs(posFin.X - posIni.X), Math.Abs(posFin.Y - posIni.Y));
            }
        }
        private static Rect SacaDXF_rectElement_nue(List<EntityObject> list_entidades, int nivel_svg, rectElement r_element, bool EsSVGDeRele, bool es_boton)
        {
            // Draws a rectangle from x, y, width and height as a closed polyline outline and, when
            // filled, a DXF Solid; values that fail to parse become 0.
            TracerScreen.WriteLine("rectElement");
            double x = 0;
            double y = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(r_element._posX, ref x)) x = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(r_element._posY, ref y)) y = 0;

            Point posIni = new Point(0, 0);
            posIni.X += x;
            posIni.Y += y;
            double h = 0;
            double w = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(r_element._width, ref w)) w = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(r_element._height, ref h)) h = 0;

            AciColor lwpl_color = null;
            AciColor hatch_color = null;
            double strokew = 0;
            // A button gets a blue outline of width 1 and no fill, whatever the element's own
            // stroke and fill say.
            if(es_boton == true)
            {
                strokew = 1;
                lwpl_color = new AciColor(System.Drawing.Color.Blue);
                hatch_color = null;
            }
            else
            {
                // The outline needs a width that parses and a stroke that is neither empty nor
                // "none". A brush equal to Brushes.Transparent is skipped, and non-solid brushes
                // become green.
                if (CYMEMEX_HMI_Parse.GetDouble(r_element._StrokeWidth, ref strokew) && !string.IsNullOrEmpty(r_element._stroke) && r_element._stroke != "none")
                {
                    Brush stroke = CYMEMEX_HMI_Converters.GetBrushFromString(r_element._stroke);
                    if (stroke != Brushes.Transparent)
                    {
                        if (stroke is SolidColorBrush)
                        {
                            SolidColorBrush col = stroke as SolidColorBrush;
                            lwpl_color = new AciColor(col.Color.R, col.Color.G, col.Color.B);

                        }
                        else
                        {
                            lwpl_color = new AciColor(0, 255, 0);

                        }
                    }
                }
                // The same rule applies to the fill; lwpl_color and hatch_color stay null when the
                // matching part is not drawn.
                if (string.IsNullOrEmpty(r_element._fill) == false && r_element._fill != "none")
                {
                    Brush fill = CYMEMEX_HMI_Converters.GetBrushFromString(r_element._fill);
                    if (fill != Brushes.Transparent)
                    {
                        if (fill is SolidColorBrush)
                        {
                            SolidColorBrush col = fill as SolidColorBrush;
                            hatch_color = new AciColor(col.Color.R, col.Color.G, col.Color.B);
                        }
                        else
                        {
                            hatch_color = new AciColor(0, 255, 0);
                        }
                    }
                }
            }


            double offset = 0;
            // Corners run top-left, top-right, bottom-right, bottom-left, with Y negated; offset
            // is 0, so lpv1 is simply the top-left corner.
            LwPolylineVertex lpv1 = new LwPolylineVertex(posIni.X - offset, -posIni.Y, 0);
            LwPolylineVertex lpv2 = new LwPolylineVertex(posIni.X + w, -posIni.Y, 0);
            LwPolylineVertex lpv3 = new LwPolylineVertex(posIni.X + w, -(posIni.Y + h), 0);
            LwPolylineVertex lpv4 = new LwPolylineVertex(posIni.X, -(posIni.Y + h), 0);
            // With no outline and no fill nothing is added, yet the bounds are still returned.
            if (lwpl_color == null && hatch_color == null)
            {
                return new Rect(lpv1.Position.X, lpv1.Position.Y, lpv2.Position.X - lpv1.Position.X, -(lpv4.Position.Y - lpv1.Position.Y));
            }

            LwPolyline lwpl = new LwPolyline(
                new List<LwPolylineVertex>() {
                       lpv1, lpv2,lpv3,lpv4
                }
                , false);
            lwpl.IsClosed = true;
            lwpl.SetConstantWidth(strokew);

            if (lwpl_color != null)
            {
                lwpl.Color = lwpl_color;
            }
            if (hatch_color != null)
            {
                // A DXF Solid takes its third and fourth corners in crossed order, so passing
                // corners 1, 2, 4, 3 fills the rectangle instead of drawing a bow tie.
                Solid shape = new Solid(
                    new Vector2(lpv1.Position.X, lpv1.Position.Y),
                    new Vector2(lpv2.Position.X, lpv2.Position.Y),
                    new Vector2(lpv4.Position.X, lpv4.Position.Y),
                    new Vector2(lpv3.Position.X, lpv3.Position.Y));
                // The Solid's colour is recomputed from the fill string, so a non-solid fill ends
                // up blue here although hatch_color held green; hatch_color only signals that a
                // fill exists.
                Brush fill = CYMEMEX_HMI_Converters.GetBrushFromString((r_element._fill));
                if (fill is SolidColorBrush)
                {
                    SolidColorBrush col = fill as SolidColorBrush;
                    shape.Color = new AciColor(col.Color.R, col.Color.G, col.Color.B);
                }
                else
                {
                    shape.Color = new AciColor(0, 0, 255);

                }

                // Relay drawings keep pure white fills and blacken all others; other drawings swap
                // pure white and pure black.
                if (EsSVGDeRele == true)
                {
                    if (shape.Color.R != 255 || shape.Color.G != 255 || shape.Color.B != 255)
                    {
                        shape.Color = new AciColor(System.Drawing.Color.Black);
                    }
                }
                else
                {
                    if (shape.Color.R == 255 && shape.Color.G == 255 && shape.Color.B == 255)
                    { shape.Color = new AciColor(System.Drawing.Color.Black); }
                    else if (shape.Color.R == 0 && shape.Color.G == 0 && shape.Color.B == 0)
                    { shape.Color = new AciColor(System.Drawing.Color.White); }
                }
                // The fill is appended to the list before the outline.
                list_entidades.Add(shape);
            }
            // The outline gets the same black and white swap, but in relay drawings it is always
            // black; outside relay drawings a button's blue passes through unchanged.
            if (lwpl_color != null)
            {
                if (EsSVGDeRele == true)
                {
                    lwpl.Color = new AciColor(System.Drawing.Color.Black);
                }
                else if (lwpl_color.R == 255 && lwpl_color.G == 255 && lwpl_color.B == 255)
                {
                    lwpl.Color = new AciColor(System.Drawing.Color.Black);
                }
                else if (lwpl_color.R == 0 && lwpl_color.G == 0 && lwpl_color.B == 0)
                {
                    lwpl.Color = new AciColor(System.Drawing.Color.White);
                }
                else
                {
                    lwpl.Color = lwpl_color;
                }
                list_entidades.Add(lwpl);
            }

            // The Rect keeps the negated Y of the top edge: x 10, y 20, width 30 and height 40
            // give Rect(10, -20, 30, 40), unlike the line and ellipse methods, which return SVG Y.
            return new Rect(lpv1.Position.X, lpv1.Position.Y, lpv2.Position.X - lpv1.Position.X, -(lpv4.Position.Y - lpv1.Position.Y));

        }

        private static Rect SacaDXF_eliElement_nue(List<EntityObject> list_entidades, int nivel_svg, eliElement e_element, bool EsSVGDeRele = false)
        {
            // Draws an SVG ellipse centred at cx, cy with radii rx, ry as a wide polyline outline
            // plus an optional solid hatch; values that fail to parse become 0.
            TracerScreen.WriteLine("eliElement");
            double x = 0;
            double y = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(e_element._cx, ref x)) x = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(e_element._cy, ref y)) y = 0;

            Point posIni = new Point(0, 0);
            posIni.X += x;
            posIni.Y += y;
            double rx = 0;
            double ry = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(e_element._rx, ref rx)) rx = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(e_element._ry, ref ry)) ry = 0;

            double strokew = 0;
            if (!CYMEMEX_HMI_Parse.GetDouble(e_element._StrokeWidth, ref strokew)) strokew = 0;
            Brush stroke = null;
            // An empty stroke falls back to grey #C0C0C0; in relay drawings any given stroke
            // becomes black, and non-solid brushes become green.
            if (string.IsNullOrEmpty(e_element._stroke))
            {
                stroke = CYMEMEX_HMI_Converters.GetBrushFromString(("#C0C0C0"));
            }
            else
            {
                if (EsSVGDeRele == true)
                {
                    stroke = Brushes.Black;
                }
                else
                {
                    stroke = CYMEMEX_HMI_Converters.GetBrushFromString(e_element._stroke);
                }
            }
            AciColor ecol = null;
            if (stroke is SolidColorBrush)
            {
                SolidColorBrush col = stroke as SolidColorBrush;
                ecol = new AciColor(col.Color.R, col.Color.G, col.Color.B);
            }
            else
            {
                ecol = new AciColor(0, 255, 0);
            }
            // The axes are diameters, with the larger one as the major axis. When ry exceeds rx,
            // the ellipse is rotated 90 degrees so the major axis is vertical; for rx 10 and ry 20
            // this gives major 40, minor 20 and rotation 90.
            double major = Math.Max( 2*ry , 2* rx);
            double minor = Math.Min(2 * ry, 2 * rx);
            double rot = 0;
            if (major > 2 * rx)
            {
                rot = 90;
            }
            // Both diameters shrink by the stroke width, and the polyline width is doubled: with a
            // stroke of 2, the example becomes 38 by 18 with a width of 4.
            major -= strokew;
            minor -= strokew;
            strokew *= 2;
            Ellipse ell = new Ellipse(new Vector2(posIni.X,-posIni.Y),major,minor);
            ell.Rotation = rot;
            ell.Color = ecol;

            // The outline exists only for a positive stroke width. It approximates the ellipse
            // with a polyline of precision 128 and then applies the relay and black-and-white
            // colour rules.
            if (strokew > 0)
            {
                LwPolyline lwpl = ell.ToPolyline(128);
                lwpl.SetConstantWidth(strokew);
                lwpl.Color = ecol;
                if (EsSVGDeRele == true)
                {
                    lwpl.Color = new AciColor(System.Drawing.Color.Black);
                }
                else if (lwpl.Color.R == 255 && lwpl.Color.G == 255 && lwpl.Color.B == 255)
                {
                    lwpl.Color = new AciColor(System.Drawing.Color.Black);
                }
                else if (lwpl.Color.R == 0 && lwpl.Color.G == 0 && lwpl.Color.B == 0)
                {
                    lwpl.Color = new AciColor(System.Drawing.Color.White);
                }

                list_entidades.Add(lwpl);
            }
            // Any non-empty fill string creates a hatch bounded by the ellipse entity itself; that
            // ellipse is never added to the list on its own.
            if (string.IsNullOrEmpty(e_element._fill) == false)
            {
                List<HatchBoundaryPath> boundaries = new List<HatchBoundaryPath>();
                boundaries.Add(new HatchBoundaryPath(new List<EntityObject>() { ell }));
                Hatch hatch = new Hatch(HatchPattern.Solid, boundaries, true);

                Brush fill = CYMEMEX_HMI_Converters.GetBrushFromString((e_element._fill));
                if (fill is SolidColorBrush)
                {
                    SolidColorBrush col = fill as SolidColorBrush;
                    hatch.Color = new AciColor(col.Color.R, col.Color.G, col.Color.B);
                }
                else
                {
                    // Non-solid fill brushes give blue, after which the usual relay and
                    // black-and-white rules apply.
                    hatch.Color = new AciColor(0, 0, 255);

                }
                if (EsSVGDeRele == true)
                {
                    if (hatch.Color.R != 255 || hatch.Color.G != 255 || hatch.Color.B != 255)
                    { 
                        hatch.Color = new AciColor(System.Drawing.Color.Black); 
                    }
                }
                else
                {
                    if (hatch.Color.R == 255 && hatch.Color.G == 255 && hatch.Color.B == 255)
                    { hatch.Color = new AciColor(System.Drawing.Color.Black); }
                    else if (hatch.Color.R == 0 && hatch.Color.G == 0 && hatch.Color.B == 0)
                    { hatch.Color = new AciColor(System.Drawing.Color.White); }
                }

                list_entidades.Add(hatch);
            }

            // The bounds use the original radii in SVG coordinates and ignore the stroke: cx 50,
            // cy 30, rx 10 and ry 20 give Rect(40, 10, 20, 40).
            return new Rect(posIni.X - rx, posIni.Y - ry, 2 * rx, 2 * ry);

        }
    }
}

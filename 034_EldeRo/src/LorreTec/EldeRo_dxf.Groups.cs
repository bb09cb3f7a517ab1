using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using netDxf;
using netDxf.Entities;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using EldeRo;
using Point = System.Windows.Point;

namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Draws the elements of a screen page (or of a group of it) into dxf_unifilar, in page
        /// units with Y growing upwards: groups are walked with their translation added to
        /// pos_ini, images go through SacaDXF_imgElement, and lines, rectangles, ellipses, paths
        /// and texts are converted and inserted at their own translation and scale. Labels of the
        /// elements are written, and each element (or group) tied to a data object adds its
        /// rectangle to l_r for the numbered labels. Elements that EsElementoADibujar excludes or
        /// that are hidden are left out; the children of a button group are drawn as a button.
        /// The page orientation is decided by the caller once the page is drawn. Returns the
        /// rectangle (mirrored top-left corner, as in l_r) covering what was drawn.
        /// </summary>
        private static Rect SacaDXF_groupNode(int nivel_svg, DxfDocument dxf_unifilar, SVG svg_pag, Point pos_ini, short transparency,
            ArrayList elementos, EldeRo.EldeRo.UpdateDelegate update_dxf, TextoBusy text_busy_dxf, string current_dxf_file_name,
            List<RectHMIDO> l_r, bool orientacion_en_fase_si_es_posible, bool es_boton)
        {
            Rect total = Rect.Empty;
            if (elementos == null)
                return total;

            bool es_svg_de_rele = !svg_pag.IsSLD && !svg_pag.IsPosition && svg_pag.getIED() != null && svg_pag.getIED().IEDType == "Relay";

            foreach (object elemento in elementos)
            {
                ElementoBaseDibujo ebd = elemento as ElementoBaseDibujo;
                if (ebd == null)
                    continue;
                if (string.Equals(ebd._visibility, "hidden", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!EsElementoADibujar(svg_pag, ebd))
                    continue;

                Point traslacion = CYMEMEX_HMI.GetTranslateTransform(ebd._transform ?? string.Empty);
                Rect r_elemento = Rect.Empty;

                if (ebd is groupNode)
                {
                    groupNode g = ebd as groupNode;
                    r_elemento = SacaDXF_groupNode(nivel_svg + 1, dxf_unifilar, svg_pag, new Point(pos_ini.X + traslacion.X, pos_ini.Y + traslacion.Y),
                        transparency, g.nodeDesc, update_dxf, text_busy_dxf, current_dxf_file_name, l_r, orientacion_en_fase_si_es_posible,
                        es_boton || EsBoton(svg_pag, g));
                    // The image rectangles of the group's own elements are already in l_r.
                    AniadeRectEtiqueta(svg_pag, ebd, r_elemento, l_r);
                }
                else if (ebd is imgElement)
                {
                    int antes = l_r.Count;
                    SacaDXF_imgElement(nivel_svg, dxf_unifilar, svg_pag, pos_ini, transparency, ebd as imgElement, null, text_busy_dxf, current_dxf_file_name, l_r);
                    if (l_r.Count > antes)
                        r_elemento = l_r[l_r.Count - 1].m_r;
                }
                else
                {
                    List<EntityObject> entidades = new List<EntityObject>();
                    Rect r_local = new Rect();
                    if (ebd is pathElement)
                        r_local = SacaDXF_pathElement(entidades, nivel_svg, ebd as pathElement, es_svg_de_rele);
                    else if (ebd is lineElement)
                        r_local = SacaDXF_lineElement_nue(entidades, nivel_svg, ebd as lineElement, es_svg_de_rele);
                    else if (ebd is rectElement)
                        r_local = SacaDXF_rectElement_nue(entidades, nivel_svg, ebd as rectElement, es_svg_de_rele, es_boton);
                    else if (ebd is eliElement)
                        r_local = SacaDXF_eliElement_nue(entidades, nivel_svg, ebd as eliElement, es_svg_de_rele);
                    else if (ebd is textElement)
                        r_local = SacaDXF_textElement_nue(entidades, nivel_svg, ebd as textElement, 0, 0, es_svg_de_rele, es_boton);
                    else
                        TracerScreen.WriteLine(nivel_svg, "{0} no se pasa a DXF", ebd.GetType().Name);

                    if (entidades.Count > 0)
                    {
                        double escala_x = SVGOperators.GetScaleX(ebd);
                        double escala_y = SVGOperators.GetScaleY(ebd);
                        DxfDocument dxf_elemento = new DxfDocument();
                        foreach (EntityObject entidad in entidades)
                            dxf_elemento.AddEntity(entidad);
                        // The converters give X right and Y up from the element's origin; the
                        // origin goes to its place on the page, mirrored against the page height.
                        double x0 = pos_ini.X + traslacion.X;
                        double y0 = pos_ini.Y + traslacion.Y;
                        InsertaDxfEnDxf(dxf_unifilar, dxf_elemento, new Point(x0, svg_pag.Height - y0), new Vector3(escala_x, escala_y, 1));
                        if (r_local.Width > 0 || r_local.Height > 0)
                            r_elemento = new Rect(x0 + escala_x * r_local.X, svg_pag.Height - (y0 + escala_y * r_local.Y),
                                Math.Abs(escala_x * r_local.Width), Math.Abs(escala_y * r_local.Height));
                    }
                    AniadeRectEtiqueta(svg_pag, ebd, r_elemento, l_r);
                }

                PonLabelEnDXF(dxf_unifilar, svg_pag, pos_ini, ebd);
                if (!r_elemento.IsEmpty)
                    total.Union(r_elemento);
            }
            return total;
        }

        /// <summary>
        /// Adds the element's rectangle to l_r when the element is tied to a data object that gets
        /// a numbered label.
        /// </summary>
        private static void AniadeRectEtiqueta(SVG svg_pag, ElementoBaseDibujo ebd, Rect r_elemento, List<RectHMIDO> l_r)
        {
            if (r_elemento.IsEmpty)
                return;
            HMIDataObject dato = EsElementoAEtiquetar(svg_pag, ebd);
            if (dato != null)
                l_r.Add(new RectHMIDO(r_elemento, dato));
        }
    }
}

/*
 * Draws the station devices (console, printer, UCS, telecontrol, modem, GPS, remote console) onto
 * a DXF page and turns ordered SVG pages into DXF single-line diagram pages. Each device method
 * reads a visibility flag and an image name from the cab_sipco attributes, gets the figure's
 * entities, and inserts them at an offset from a block position given by CalculaPosicionBloque.
 * Layout positions are kept with Y growing downward and flipped to DXF as size_canvas.Height minus
 * Y. PonUCS and PonCONSOLA return their image sizes, which the GPS, remote console and printer
 * methods take to align their connectors. The label helpers place numeric boxes next to elements
 * without overlapping other elements or labels.
 */
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;

namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Draws the link from the right edge of the UCS image to the remote modem, the modem
        /// image, a second link to block 6, and the remote console image centred on that link's
        /// end. All entities get the transparency chosen from CONSOLAREMOTA_visible.
        /// </summary>
        private static void PonCONSOLAREMOTA(DxfDocPath dxf_docpath, HMIDataObject cab_sipco, System.Windows.Size sz_ucs)
        {
            // A missing or unparsable flag leaves the device visible, so only a literal "false"
            // hides it.
            string consola_remota_visible_txt = cab_sipco.GetAttribValueByName("CONSOLAREMOTA_visible");
            bool consola_remota_visible = true;
            if (consola_remota_visible_txt != null)
                if (!bool.TryParse(consola_remota_visible_txt, out consola_remota_visible))
                    consola_remota_visible = true;
                else ;
            else
                consola_remota_visible = true;

            // The value goes into Transparency rather than line weight: 0 when visible,
            // gap_alto_a_cabecera when hidden.
            short grosor_con_transp;
            if (consola_remota_visible == true)
                grosor_con_transp = 0;
            else
                grosor_con_transp = gap_alto_a_cabecera;

            bool Puerto_E_S_en_pagina = false;
            System.Drawing.Point p_consolaremota = CalculaPosicionBloque(3, ref Puerto_E_S_en_pagina);
            double p_x = p_consolaremota.X;
            double p_y = p_consolaremota.Y;
            p_y -= 60;
            // 88 plus half the UCS width is the right edge of the UCS image, which PonUCS centres
            // at block 3 X + 59 + 29 = 88.
            p_x += 88 + sz_ucs.Width / 2;
            System.Windows.Point P1, P2;

            System.Drawing.Point p_modem = CalculaPosicionBloque(5, ref Puerto_E_S_en_pagina);
            double p_x2 = p_modem.X;
            // Canvas Y grows downward, so each layout Y is flipped against the canvas height
            // before drawing.
            P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            P2 = new System.Windows.Point(p_x2, dxf_docpath.size_canvas.Height - p_y);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);
            // The modem image starts where the first link ends, at the X of block 5.
            p_x = p_x2;

            string MODEMImage = cab_sipco.GetAttribValueByName("MODEMREMOTOImage");
            string FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + MODEMImage;
            System.Windows.Size sz_MODEM;
            sz_MODEM = new System.Windows.Size();
            List<EntityObject> l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_MODEM);

            DxfDocument dxf_modem = new DxfDocument();
            foreach (var e in l_e)
            {
                e.Transparency.Value = grosor_con_transp;
                dxf_modem.AddEntity(e);
            }
            // Moves the layout Y down by the modem height less 3, so the image sits 3 units above
            // the link's level before the flip.
            p_y -= (sz_MODEM.Height - 3);
            System.Windows.Point p_ref_inferior_izda = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_modem, p_ref_inferior_izda);

            p_x += sz_MODEM.Width;
            // The second link leaves the modem 27 units below the modem's reference Y.
            p_y += 27;

            p_consolaremota = CalculaPosicionBloque(6, ref Puerto_E_S_en_pagina);
            // The link ends 59 units (6 * 10 - 1) right of block 6, which is the centre the
            // console image is placed around below.
            p_x2 = p_consolaremota.X + (6 * 10 - 1);
            P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            P2 = new System.Windows.Point(p_x2, dxf_docpath.size_canvas.Height - p_y);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);

            string CONSOLAREMOTAImage = cab_sipco.GetAttribValueByName("CONSOLAREMOTAImage");
            FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + CONSOLAREMOTAImage;

            sz_MODEM = new System.Windows.Size();
            p_x = p_x2;
            l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_MODEM);
            
            // With no entities the console image is skipped, but both links and the modem are
            // already drawn.
            if (l_e.Count != 0)
            {
                DxfDocument dxf_consola_remota = new DxfDocument();
                foreach (var e in l_e)
                {
                    e.Transparency.Value = grosor_con_transp;
                    dxf_consola_remota.AddEntity(e);
                }

                // Moves the insertion point back by half the image width and half its height so
                // the console is centred on the end of the second link.
                p_x -= sz_MODEM.Width / 2;
                p_y -= sz_MODEM.Height / 2;
                p_ref_inferior_izda = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
                InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_consola_remota, p_ref_inferior_izda);
            }
        }

        /// <summary>
        /// Draws a link from block 3 to the left edge of the UCS image, the GPS image to the left
        /// of block 3, and its caption. Visibility comes from TELEMANDO_visible, not from a
        /// GPS-specific attribute.
        /// </summary>
        private static void PonGPS(DxfDocPath dxf_docpath, HMIDataObject cab_sipco, System.Windows.Size sz_ucs)
        {
            string telemando_visible_txt = cab_sipco.GetAttribValueByName("TELEMANDO_visible");
            bool telemando_visible = true;
            if (telemando_visible_txt != null)
                if (!bool.TryParse(telemando_visible_txt, out telemando_visible))
                    telemando_visible = true;
                else ;
            else
                telemando_visible = true;

            short grosor_con_transp;
            if (telemando_visible == true)
                grosor_con_transp = 0;
            else
                grosor_con_transp = 70;

            bool Puerto_E_S_en_pagina = false;
            System.Drawing.Point p_ucs = CalculaPosicionBloque(3, ref Puerto_E_S_en_pagina);
            double p_x = p_ucs.X;
            double p_y = p_ucs.Y;
            p_y -= 6 * 10;
            System.Windows.Point P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            // 88 minus half the UCS width is the left edge of the UCS image, so the link stops
            // where that image begins.
            System.Windows.Point P2 = new System.Windows.Point(p_x + 88 - sz_ucs.Width / 2, dxf_docpath.size_canvas.Height - p_y);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);

            string GPSImage = cab_sipco.GetAttribValueByName("GPSImage");
            string FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + GPSImage;
            System.Windows.Size sz_GPS;
            sz_GPS = new System.Windows.Size();
            List<EntityObject> l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_GPS);

            DxfDocument dxf_gps = new DxfDocument();
            foreach (var e in l_e)
            {
                e.Transparency.Value = grosor_con_transp;
                dxf_gps.AddEntity(e);
            }
            // Half the GPS height and its full width are taken off, so the image sits left of
            // block 3, roughly centred on the link level.
            p_y -= sz_GPS.Height / 2;
            p_x -= sz_GPS.Width;
            System.Windows.Point p_ref_inferior_izda = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_gps, p_ref_inferior_izda);

            // The caption is placed 20 units further down the layout, starting offset_texto from
            // the GPS image's X.
            p_y -= 2 * 10;
            string TextoGPS = cab_sipco.GetAttribValueByName("TextoGPS");
            SIPCOMngr.GetReferencedAttrib(ref TextoGPS, cab_sipco);
            PonLineaTextoEnDxf(dxf_docpath.dxf_canvas, TextoGPS, new System.Windows.Point(p_x + offset_texto, dxf_docpath.size_canvas.Height - p_y), null, 6.0, "ROMANS", 1.0, grosor_con_transp);
            return;
        }

        /// <summary>
        /// Draws a short link out of the console's left edge and the printer image at its far end.
        /// The console size must be the one PonCONSOLA returned, because the link starts half that
        /// width left of block 1.
        /// </summary>
        private static void PonImpresora(DxfDocPath dxf_docpath, HMIDataObject cab_sipco, System.Windows.Size sz_consola)
        {
            string impresora_visible_txt = cab_sipco.GetAttribValueByName("IMPRESORA_visible");
            bool impresora_visible = true;
            if (impresora_visible_txt != null)
                if (!bool.TryParse(impresora_visible_txt, out impresora_visible))
                    impresora_visible = true;
                else ;
            else
                impresora_visible = true;

            short grosor_con_transp;
            if (impresora_visible == true)
                grosor_con_transp = 0;
            else
                grosor_con_transp = 70;

            bool Puerto_E_S_en_pagina = false;
            System.Drawing.Point p_consola = CalculaPosicionBloque(1, ref Puerto_E_S_en_pagina);
            double p_x = p_consola.X;
            double p_y = p_consola.Y;
            // The link runs 59 units (6 * 10 - 1) above block 1's Y.
            p_y -= 6 * 10 - 1;
            p_x -= sz_consola.Width / 2;
            System.Windows.Point P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            // Goes 29 units (3 * 10 - 1) to the left, in canvas coordinates, since P1 is already
            // flipped.
            System.Windows.Point P2 = new System.Windows.Point(P1.X - (3 * 10 - 1), P1.Y);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);

            string ImpresoraImage = cab_sipco.GetAttribValueByName("IMPRESORAImage");
            string FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + ImpresoraImage;
            System.Windows.Size sz_impresora;
            sz_impresora = new System.Windows.Size();
            List<EntityObject> l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_impresora);

            DxfDocument dxf_impresora = new DxfDocument();
            foreach (var e in l_e)
            {
                e.Transparency.Value = grosor_con_transp;
                dxf_impresora.AddEntity(e);
            }
            // Works in canvas coordinates: the image is shifted left by its full width so it ends
            // at P2, and shifted by half its height in Y.
            System.Windows.Point p_ref_inferior_izda = new System.Windows.Point(P2.X - sz_impresora.Width, P2.Y + sz_impresora.Height / 2);
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_impresora, p_ref_inferior_izda);
            return;
        }
        /// <summary>
        /// Draws the one or two vertical bars at X = 12 on page ind_doc, depending on how many IEDs
        /// reach that page. Pages before the page of the last IED get both bars; later pages get
        /// none.
        /// </summary>
        private static void CompletaRestoPaginas(int tot_doc, int tot_ieds, List<DxfDocPath> d_p, int ind_doc)
        {
            // Page index that holds the last IED (index tot_ieds - 1).
            int ind_pag = ObtenIndPagDeIndEqu(tot_ieds - 1);

            bool barra1 = false, barra2 = false;
            if (ind_doc < ind_pag)
                barra1 = barra2 = true;
            else if (ind_doc == ind_pag)
            {
                // Counts the full pages of n_equs_pag[1] IEDs that follow the first page's
                // n_equs_pag[0] IEDs.
                int n_equs = (tot_ieds - n_equs_pag[0]) / n_equs_pag[1];
                // With exactly one full page after the first, both bars are drawn regardless of
                // the remainder.
                if (n_equs == 1)
                    barra1 = barra2 = true;
                else
                {
                    // Otherwise the leftover IEDs decide. A remainder of 12 gives only barra1, 17
                    // or more gives both, and 8 or fewer gives none.
                    int resto = (tot_ieds - n_equs_pag[0]) % n_equs_pag[1];
                    if (resto > 8)
                        barra1 = true;
                    if (resto > 16)
                        barra2 = true;
                }
            }

            if (barra1)
            {
                // Each bar spans from one barras_resto_pag entry to the next, pulled in by 1 unit
                // at each end, and is flipped against the canvas height.
                System.Windows.Point P1 = new System.Windows.Point(12, (d_p[ind_doc].size_canvas.Height - (barras_resto_pag[0] - 1)));
                System.Windows.Point P2 = new System.Windows.Point(12, (d_p[ind_doc].size_canvas.Height - (barras_resto_pag[1] + 1)));
                PonLineaRecta(d_p[ind_doc].dxf_canvas, P1, P2, null, 3, transparency: 0);
            }

            if (barra2)
            {
                System.Windows.Point P1 = new System.Windows.Point(12, (d_p[ind_doc].size_canvas.Height - (barras_resto_pag[1] - 1)));
                System.Windows.Point P2 = new System.Windows.Point(12, (d_p[ind_doc].size_canvas.Height - (barras_resto_pag[2] + 1)));
                PonLineaRecta(d_p[ind_doc].dxf_canvas, P1, P2, null, 3, transparency: 0);
            }
        }

        /// <summary>
        /// Draws the console image centred on block 1, its caption, and a three-segment connector
        /// that goes down, across to block 3 + 44, and back up. Returns the console image size for
        /// PonImpresora.
        /// </summary>
        private static System.Windows.Size PonCONSOLA(DxfDocPath dxf_docpath, HMIDataObject cab_sipco)
        {
            string consola_visible_txt = cab_sipco.GetAttribValueByName("CONSOLA_visible");
            bool consola_visible = true;
            if (consola_visible_txt != null)
                if (!bool.TryParse(consola_visible_txt, out consola_visible))
                    consola_visible = true;
                else ;
            else
                consola_visible = true;

            short grosor_con_transp;
            if (consola_visible == true)
                grosor_con_transp = 0;
            else
                grosor_con_transp = 70;

            bool Puerto_E_S_en_pagina = false;
            System.Drawing.Point p_consola = CalculaPosicionBloque(1, ref Puerto_E_S_en_pagina);
            double p_x = p_consola.X;
            double p_y = p_consola.Y;
            p_y -= 40;

            string ConsolaImage = cab_sipco.GetAttribValueByName("CONSOLAImage");
            string FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + ConsolaImage;
            System.Windows.Size sz_consola;
            sz_consola = new System.Windows.Size();
            List<EntityObject> l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_consola);

            DxfDocument dxf_consola = new DxfDocument();
            foreach (var e in l_e)
            {
                e.Transparency.Value = grosor_con_transp;
                dxf_consola.AddEntity(e);
            }
            // Centres the image on block 1's X. The reference Y is the image height below the
            // connector start.
            System.Windows.Point p_ref_inferior_izda = new System.Windows.Point(p_x - sz_consola.Width / 2 , dxf_docpath.size_canvas.Height - (p_y - sz_consola.Height));
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_consola, p_ref_inferior_izda);


            // Texto1
            string TextoCONSOLA = cab_sipco.GetAttribValueByName("TextoCONSOLA");
            SIPCOMngr.GetReferencedAttrib(ref TextoCONSOLA, cab_sipco);
            // The caption uses the image's left edge plus offset_texto, 10 units below the image's
            // reference.
            PonLineaTextoEnDxf(dxf_docpath.dxf_canvas, TextoCONSOLA, new System.Windows.Point(p_x - sz_consola.Width / 2 + offset_texto, dxf_docpath.size_canvas.Height - (p_y - sz_consola.Height - 10)), null, 6.0, "ROMANS", 1.0, grosor_con_transp);

            
            System.Windows.Point P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            // The connector drops 13 units from block 1's level minus 40, runs across, then rises
            // 13 units at block 3 X + 44.
            double alto = p_y + 13;
            System.Windows.Point P2 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - alto);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);
            P1 = P2;
            // P2 keeps P1's Y, so this segment is horizontal. The next segment only adds to Y, so
            // it is vertical.
            P2.X = CalculaPosicionBloque(3, ref Puerto_E_S_en_pagina).X + 44;
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);
            P1 = P2;
            P2.Y += 13;
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);
            return sz_consola;
        }

        /// <summary>
        /// Draws a connector rising from the UCS centre and running right, the modem image on it,
        /// the telecontrol image anchored to block 7, and its caption. Only the telecontrol
        /// entities and the text get the transparency from TELEMANDO_visible.
        /// </summary>
        private static void PonTELEMANDO(DxfDocPath dxf_docpath, HMIDataObject cab_sipco)
        {
            string telemando_visible_txt = cab_sipco.GetAttribValueByName("TELEMANDO_visible");
            bool telemando_visible = true;
            if (telemando_visible_txt != null)
                if (!bool.TryParse(telemando_visible_txt, out telemando_visible))
                    telemando_visible = true;
                else ;
            else
                telemando_visible = true;

            short grosor_con_transp;
            if (telemando_visible == true)
                grosor_con_transp = 0;
            else
                grosor_con_transp = 70;

            bool Puerto_E_S_en_pagina = false;
            System.Drawing.Point p_ucs = CalculaPosicionBloque(3, ref Puerto_E_S_en_pagina);
            double p_x = p_ucs.X;
            double p_y = p_ucs.Y;
            // X = block 3 + 88 is the horizontal centre of the UCS image drawn by PonUCS.
            p_x += 88;
            p_y -= 40;
            System.Windows.Point P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            p_y += 13;
            System.Windows.Point P2 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);
            P1 = P2;
            // The horizontal run is 59 * 8 = 472 units long. It is drawn in canvas coordinates
            // from the end of the vertical segment.
            P2.X += 59 * 8;
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, grosor_con_transp);

            // Pintamos modem
            string MODEMImage = cab_sipco.GetAttribValueByName("MODEMImage");
            string FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + MODEMImage;
            System.Windows.Size sz_MODEM;
            sz_MODEM = new System.Windows.Size();
            List<EntityObject> l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_MODEM);

            DxfDocument dxf_modem = new DxfDocument();
            foreach (var e in l_e)
                dxf_modem.AddEntity(e);

            // The modem sits 118 units (59 * 2) right of the UCS centre and is centred vertically
            // on the connector level.
            double p_x2 = p_x + 59 * 2;
            p_y -= sz_MODEM.Height / 2;
            System.Windows.Point p_ref_inferior_izda = new System.Windows.Point(p_x2, dxf_docpath.size_canvas.Height - p_y);
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_modem, p_ref_inferior_izda);

            // Pintamos TELEMANDO
            string TELEMANDOImage = cab_sipco.GetAttribValueByName("TELEMANDOImage");
            FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + TELEMANDOImage;
            // sz_MODEM is passed again, so after this call it holds the telecontrol image size
            // used for the placement below.
            l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_MODEM);

            DxfDocument dxf_telemando = new DxfDocument();
            foreach (var e in l_e)
            {
                e.Transparency.Value = grosor_con_transp;
                dxf_telemando.AddEntity(e);
            }

            System.Drawing.Point P_inferior_izda = CalculaPosicionBloque(7, ref Puerto_E_S_en_pagina);
            p_x = P_inferior_izda.X + 59;
            // The image is placed 3 units above block 7's Y, offset by its own height, and 59
            // units right of block 7.
            p_y = P_inferior_izda.Y - 3 - sz_MODEM.Height;
            p_ref_inferior_izda = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_telemando, p_ref_inferior_izda);

            // Texto1
            p_y -= 20;
            string TextoTELEMANDO = cab_sipco.GetAttribValueByName("TextoTELEMANDO");
            SIPCOMngr.GetReferencedAttrib(ref TextoTELEMANDO, cab_sipco);
            PonLineaTextoEnDxf(dxf_docpath.dxf_canvas, TextoTELEMANDO, new System.Windows.Point(p_x + offset_texto, dxf_docpath.size_canvas.Height - p_y), null, 6.0, "ROMANS", 1.0, grosor_con_transp);
        }

        /// <summary>
        /// Draws a 40-unit vertical link from block 3 + 59, the UCS image centred under it, and two
        /// caption lines, always fully opaque. Returns the image size that PonGPS and
        /// PonCONSOLAREMOTA use to find the image's edges.
        /// </summary>
        private static System.Windows.Size PonUCS(DxfDocPath dxf_docpath, HMIDataObject cab_sipco)
        {
            bool Puerto_E_S_en_pagina = false;
            System.Drawing.Point p_ucs = CalculaPosicionBloque(3, ref Puerto_E_S_en_pagina);
            double p_x = p_ucs.X;
            double p_y = p_ucs.Y;
            p_x += 59;
            System.Windows.Point P1 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            p_y -= 40;
            System.Windows.Point P2 = new System.Windows.Point(p_x, dxf_docpath.size_canvas.Height - p_y);
            PonLineaRecta(dxf_docpath.dxf_canvas, P1, P2, null, 3, transparency: 0);

            string UCSImage = cab_sipco.GetAttribValueByName("UCSImage");
            string FicheroSVG = GlobalVariables.IToolTempImagesFolderPath + UCSImage;
            System.Windows.Size sz_ucs;
            sz_ucs = new System.Windows.Size();
            List<EntityObject> l_e = ObtenEntidadesFigure(0, FicheroSVG, ref sz_ucs);

            DxfDocument dxf_ucs = new DxfDocument();
            foreach (var e in l_e)
                dxf_ucs.AddEntity(e);

            // Centres the image on X = block 3 + 59 + 29 = 88. The other device methods measure
            // from this same 88 offset.
            double p_x2 = p_x + 29 - sz_ucs.Width / 2;
            p_y -= sz_ucs.Height;
            System.Windows.Point p_ref_inferior_izda = new System.Windows.Point(p_x2, dxf_docpath.size_canvas.Height - p_y);
            InsertaDxfEnDxf(dxf_docpath.dxf_canvas, dxf_ucs, p_ref_inferior_izda);

            //Texto2
            p_x = p_ucs.X;
            p_x += 59;
            // Each caption line steps 20 units further down, so TextoUCS_2 is drawn above
            // TextoUCS_1.
            p_y -= 20;
            string TextoUCS_2 = cab_sipco.GetAttribValueByName("TextoUCS_2");
            SIPCOMngr.GetReferencedAttrib(ref TextoUCS_2, cab_sipco);
            PonLineaTextoEnDxf(dxf_docpath.dxf_canvas, TextoUCS_2, new System.Windows.Point(p_x + offset_texto, dxf_docpath.size_canvas.Height - p_y), null, 6.0, "ROMANS", 1.0, transparency: 0);

            //Texto1
            p_y -= 20;
            string TextoUCS_1 = cab_sipco.GetAttribValueByName("TextoUCS_1");
            SIPCOMngr.GetReferencedAttrib(ref TextoUCS_1, cab_sipco);
            PonLineaTextoEnDxf(dxf_docpath.dxf_canvas, TextoUCS_1, new System.Windows.Point(p_x + offset_texto, dxf_docpath.size_canvas.Height - p_y), null, 6.0, "ROMANS", 1.0, transparency: 0);
            return sz_ucs;
        }

        #region Diagrama
        /// <summary>
        /// Builds the DXF pages of an IED diagram from the graphicalDiagrams SVGs in Order
        /// sequence. Pages whose ShowEdit is "false" are skipped. Returns the list that SVGDxf
        /// fills for each page.
        /// </summary>
        private static List<List<string>> DXF_IEDSingleLineDiagram(IED ied, GraphicalDiagrams graphicalDiagrams, string dir_current_listados_time, string IEDName, EldeRo.tp_ied tp_ied_dxf, Dictionary<string, string> etiqueta_texto_glo, EldeRo.EldeRo.UpdateDelegate update_dxf, EldeRo.TextoBusy text_busy_dxf, List<string> ficheros_generados)
        {
            string subdir_equ_destino = tp_ied_dxf.path_listado_destino;
            string path_destino = dir_current_listados_time + "\\" + IEDName;
            List<SVG> svgUnifilar_pags;

            svgUnifilar_pags = graphicalDiagrams.SVGs.OrderBy(svg => svg.Order).ToList();

            text_busy_dxf.PonLinea(3, "\t********************");

            StringBuilder texto = new StringBuilder();

            string razon_social = etiqueta_texto_glo["a21"];
            // Writes back into the caller's dictionary: entry a21 becomes "3XF" followed by its
            // previous value for every later use of that dictionary.
            etiqueta_texto_glo["a21"] = "3X" + "F" + razon_social;

            StringBuilder sb_cod = new StringBuilder();
            // Splitting on the '/' characters needs at least one '/' in the value, or index [1]
            // throws. Each piece shorter than 4 characters is replaced by "0000".
            string num_inst = razon_social.Split("//".ToCharArray())[0];
            if (num_inst.Length < 4)
                num_inst = "0000";
            string vcentral = razon_social.Split("//".ToCharArray())[1];
            if (vcentral.Length < 4)
                vcentral = "0000";
            // For example, "1234/5678" gives num_inst "1234" and vcentral "5678", so the code is
            // "XF12345" (only the first character of vcentral is kept).
            sb_cod.AppendFormat("XF{0}{1}", num_inst, vcentral.Substring(0, 1));

            List<List<string>> l_l_i = new List<List<string>>();

            // Running name counter: it starts at 2, each SVGDxf call receives the current value,
            // and what it returns is added.
            int cont_c__str_names = 2;
            // Drops the last backslash segment of the template's destination path. Throws if the
            // path has no backslash.
            subdir_equ_destino = subdir_equ_destino.Substring(0, subdir_equ_destino.LastIndexOf("\\"));
            var path__dxfpaginas_en_listado = path_destino + subdir_equ_destino;
            // The last visible page is found up front, so the final flag passed to SVGDxf is true
            // for it even when hidden pages follow.
            int ind_ultima_pag = svgUnifilar_pags.FindLastIndex(svg => svg.ShowEdit != "false");
            for (int i = 0; i < svgUnifilar_pags.Count; i++)
            {
                // Lets the Windows Forms message loop run between pages so the progress lines
                // refresh during long exports.
                System.Windows.Forms.Application.DoEvents();
                SVG svg_pag = svgUnifilar_pags[i];
                TracerScreen.WriteLine(2, "svg_pag.PageName={0}, svg_pag.PageId={1}, svg_pag.PageDesc={2}, [W={3},H={4}]", svg_pag.PageName, svg_pag.PageId, svg_pag.PageDesc, svg_pag.Width, svg_pag.Height);
                TracerScreen.WriteLine(3, "svg_pag.HMIDataObjectList.Count={0}", svg_pag.HMIDataObjectList.Count);
                text_busy_dxf.PonLinea(2, "\t************************");

                if (svg_pag.ShowEdit == "false") continue;

                cont_c__str_names += SVGDxf(l_l_i, ied, tp_ied_dxf.Template_path_abs, path__dxfpaginas_en_listado, svg_pag, svgUnifilar_pags.Count, ficheros_generados,
                                            etiqueta_texto_glo, sb_cod.ToString(), cont_c__str_names, update_dxf, text_busy_dxf, 2, (i == ind_ultima_pag));
            }

            return l_l_i;
        }

        /// <summary>
        /// Builds the DXF pages for each single-line diagram of an SCU in list order. The progress
        /// lines show "i/n" with the group description. Uses the same a21 code derivation and name
        /// counter as the IED variant.
        /// </summary>
        private static List<List<string>> DXF_SCUSingleLineDiagram(IED ied, List<SLDiagram> slds, string Template_path_abs, string dir_current_listados_time, string IEDName, string path_listado_destino, Dictionary<string, string> etiqueta_texto_glo, EldeRo.EldeRo.UpdateDelegate update_dxf, EldeRo.TextoBusy text_busy_dxf, List<string> ficheros_generados)
        {
            string path_destino = dir_current_listados_time + "\\" + IEDName;
            StringBuilder texto = new StringBuilder();
            string razon_social = etiqueta_texto_glo["a21"];
            etiqueta_texto_glo["a21"] = "3X" + "F" + razon_social;

            StringBuilder sb_cod = new StringBuilder();
            string num_inst = razon_social.Split("//".ToCharArray())[0];
            if (num_inst.Length < 4)
                num_inst = "0000";
            string vcentral = razon_social.Split("//".ToCharArray())[1];
            if (vcentral.Length < 4)
                vcentral = "0000";
            sb_cod.AppendFormat("XF{0}{1}", num_inst, vcentral.Substring(0, 1));

            List<List<string>> l_l_i = new List<List<string>>();
            int cont_c__str_names = 2;
            // Cuts the destination path at its last directory separator. The result is both the
            // subfolder for the DXF pages and the base that MergeSLDandPath splits.
            path_listado_destino = path_listado_destino.Substring(0, path_listado_destino.LastIndexOf(Path.DirectorySeparatorChar));
            var path__dxfpaginas_en_listado = path_destino + path_listado_destino;
            for (int i = 0; i < slds.Count; i++)
            {
                SLDiagram sldiagram = slds[i];
                // The group description is made a valid file name before being joined to the
                // path's first two segments for display.
                string SLDiagramGrpDesc = MergeSLDandPath(Path.DirectorySeparatorChar + EldeRo.DN.ValidDirFileName(sldiagram.GrpDesc), path_listado_destino);
                texto.Clear();
                texto.AppendFormat("{0}/{1} {2}", (i + 1).ToString(), slds.Count.ToString(), SLDiagramGrpDesc);
                text_busy_dxf.PonLinea(2, "\t" + texto.ToString());
                text_busy_dxf.PonLinea(3, "");
                text_busy_dxf.PonLinea(4, "");
                text_busy_dxf.PonLinea(5, "");
                text_busy_dxf.PonLinea(6, "");
                text_busy_dxf.PonLinea(7, "");
                text_busy_dxf.PonLinea(8, "");

                //generamos c_str en todas las paginas que tiene el diag
                TracerScreen.WriteLine(1, "sldiagram.Name={0}, sldiagram.GrpName={1}, sldiagram.GrpDesc={2} ",
                                            sldiagram.Name, sldiagram.GrpName, sldiagram.GrpDesc);

                for (int j = 0; j < sldiagram.SVGs.Count; j++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    SVG svg_pag = sldiagram.SVGs[j];
                    TracerScreen.WriteLine(2, "svg_pag.PageName={0}, svg_pag.PageId={1}, svg_pag.PageDesc={2}, [W={3},H={4}]",
                                                svg_pag.PageName, svg_pag.PageId, svg_pag.PageDesc, svg_pag.Width, svg_pag.Height);
                    TracerScreen.WriteLine(3, "svg_pag.HMIDataObjectList.Count={0}", svg_pag.HMIDataObjectList.Count);

                    // The page count passed is the pages of this diagram. The final flag is true
                    // only for the last page of the last diagram.
                    cont_c__str_names += SVGDxf(l_l_i, ied, Template_path_abs, path__dxfpaginas_en_listado, svg_pag, sldiagram.SVGs.Count, ficheros_generados,
                                                etiqueta_texto_glo, sb_cod.ToString(), cont_c__str_names, update_dxf, text_busy_dxf, 3, (i == slds.Count - 1 && j == sldiagram.SVGs.Count - 1));
                }
            }

            return l_l_i;
        }

        /// <summary>
        /// Builds a path from the second and third pieces of path_listado_destino split on the
        /// separator, then appends SLDiagramGrpDesc. For example, "\A\B\C" splits to "", "A", "B",
        /// "C" and gives "\A\B" plus the description. The path needs at least three pieces.
        /// </summary>
        private static string MergeSLDandPath(string SLDiagramGrpDesc, string path_listado_destino)
        {
            var split = path_listado_destino.Split(Path.DirectorySeparatorChar);
            return Path.DirectorySeparatorChar + split[1] + Path.DirectorySeparatorChar + split[2] + SLDiagramGrpDesc;
        }

        /// <summary>
        /// Tries up to four positions around an element for the numeric label box: left, right,
        /// shifted +Y, shifted -Y. The first position that lies inside the frame and clears all
        /// elements and earlier labels is used. If none fit, the label is forced in, and it is
        /// always recorded in l_r_etiquetas_dxf.
        /// </summary>
        private static void ColocaEtiquetaNumerica(DxfDocument dxf_unifilar, CajaDxfGenerica etiqueta_numerica, System.Windows.Rect r_marco, System.Windows.Rect r_elemento_dxf, List<RectHMIDO> l_r_elementos_dxf, List<System.Windows.Rect> l_r_etiquetas_dxf)
        {
            System.Windows.Rect r_dxf;

            double ancho_caja_num = etiqueta_numerica.ancho;
            double alto_caja_num = etiqueta_numerica.alto;
            // The gap is a tenth of the box height. A 20-unit-high box at an element with X = 100
            // tries X = 100 - width - 2 first.
            double hueco = alto_caja_num / 10;

            r_dxf = new System.Windows.Rect(r_elemento_dxf.X - ancho_caja_num - hueco, r_elemento_dxf.Y,
                                       ancho_caja_num, alto_caja_num);
            if (PosicionEtiquetaValida(r_dxf, r_marco, l_r_elementos_dxf, l_r_etiquetas_dxf))
            {
                InsertaDxfEnDxf(dxf_unifilar, etiqueta_numerica.dxf_caja, r_dxf.TopLeft);
                l_r_etiquetas_dxf.Add(r_dxf);
                return;
            }

            r_dxf = new System.Windows.Rect(r_elemento_dxf.X + r_elemento_dxf.Width + hueco, r_elemento_dxf.Y,
                                         ancho_caja_num, alto_caja_num);
            if (PosicionEtiquetaValida(r_dxf, r_marco, l_r_elementos_dxf, l_r_etiquetas_dxf))
            {
                InsertaDxfEnDxf(dxf_unifilar, etiqueta_numerica.dxf_caja, r_dxf.TopLeft);
                l_r_etiquetas_dxf.Add(r_dxf);
                return;
            }

            r_dxf = new System.Windows.Rect(r_elemento_dxf.X, r_elemento_dxf.Y + alto_caja_num + hueco,
                                        ancho_caja_num, alto_caja_num);
            if (PosicionEtiquetaValida(r_dxf, r_marco, l_r_elementos_dxf, l_r_etiquetas_dxf))
            {
                InsertaDxfEnDxf(dxf_unifilar, etiqueta_numerica.dxf_caja, r_dxf.TopLeft);
                l_r_etiquetas_dxf.Add(r_dxf);
                return;
            }

            // This candidate shifts by the element's height, not the label's, plus the gap.
            r_dxf = new System.Windows.Rect(r_elemento_dxf.X, r_elemento_dxf.Y - r_elemento_dxf.Height - hueco,
                                        ancho_caja_num, alto_caja_num);
            if (PosicionEtiquetaValida(r_dxf, r_marco, l_r_elementos_dxf, l_r_etiquetas_dxf))
            {
                InsertaDxfEnDxf(dxf_unifilar, etiqueta_numerica.dxf_caja, r_dxf.TopLeft);
                l_r_etiquetas_dxf.Add(r_dxf);
                return;
            }

            // Fallback: the left position is kept if it is at least inside the frame, even if it
            // overlaps something.
            r_dxf = new System.Windows.Rect(r_elemento_dxf.X - ancho_caja_num - hueco, r_elemento_dxf.Y,
                                        ancho_caja_num, alto_caja_num);
            if (PosicionEtiquetaDentroDelMarco(r_dxf, r_marco))
                InsertaDxfEnDxf(dxf_unifilar, etiqueta_numerica.dxf_caja, r_dxf.TopLeft);
            else
            {
                // Otherwise the label is put over the element, moved one gap along X and back one
                // gap along Y.
                r_dxf = new System.Windows.Rect(r_elemento_dxf.X + hueco, r_elemento_dxf.Y - hueco, ancho_caja_num, alto_caja_num);
                InsertaDxfEnDxf(dxf_unifilar, etiqueta_numerica.dxf_caja, r_dxf.TopLeft);
            }
            l_r_etiquetas_dxf.Add(r_dxf);
        }

        /// <summary>
        /// Flips a DXF rectangle's Y against the frame height and keeps X, width and height. With a
        /// frame height of 400, Y = 50 becomes 350.
        /// </summary>
        private static System.Windows.Rect PasaRecDxfaMarco(System.Windows.Rect r_dxf, System.Windows.Rect marco)
        {
            return new System.Windows.Rect(r_dxf.X, marco.Height - r_dxf.Y, r_dxf.Width, r_dxf.Height);
        }

        private static bool PosicionEtiquetaDentroDelMarco(System.Windows.Rect r_a_probar_en_DXF, System.Windows.Rect r_marco)
        {
            System.Windows.Rect R_Convert_to_marco;

            R_Convert_to_marco = PasaRecDxfaMarco(r_a_probar_en_DXF, r_marco);
            // Rect.Contains with a rectangle is true only when the whole converted box lies inside
            // the frame.
            if (!r_marco.Contains(R_Convert_to_marco))
                return false;

            return true;
        }

        /// <summary>
        /// A candidate is valid when it is inside the frame and overlaps no element and no label
        /// already placed. Every rectangle is flipped into frame coordinates before comparing.
        /// </summary>
        private static bool PosicionEtiquetaValida(System.Windows.Rect r_a_probar_en_DXF, System.Windows.Rect r_marco, List<RectHMIDO> l_r_elementos_dxf, List<System.Windows.Rect> l_r_etiquetas_dxf)
        {
            System.Windows.Rect R_Convert_to_marco;
            R_Convert_to_marco = PasaRecDxfaMarco(r_a_probar_en_DXF, r_marco);

            if (!PosicionEtiquetaDentroDelMarco(r_a_probar_en_DXF, r_marco))
                return false;

            foreach (RectHMIDO r_elemento_dxf in l_r_elementos_dxf)
            {
                // Rect.Intersect returns Rect.Empty only when the rectangles are disjoint. A
                // shared edge yields a zero-size rectangle, so touching boxes also count as an
                // overlap.
                if (System.Windows.Rect.Intersect(R_Convert_to_marco, PasaRecDxfaMarco(r_elemento_dxf.m_r, r_marco)) != System.Windows.Rect.Empty)
                    return false;
            }

            foreach (System.Windows.Rect r_etiqueta_dxf in l_r_etiquetas_dxf)
            {
                if (System.Windows.Rect.Intersect(R_Convert_to_marco, PasaRecDxfaMarco(r_etiqueta_dxf, r_marco)) != System.Windows.Rect.Empty)
                    return false;
            }

            return true;
        }
        #endregion
    }
}

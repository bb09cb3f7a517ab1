/*
 * Writes the block of a text configuration that describes one single-line diagram page: the title,
 * then buttons, automatisms, ordinary objects, page busbars and position buttons, in that fixed
 * order. Each section is preceded by a count line, and each entry by a "#" marker line. The
 * automatism variant (Y2, H2 or plain H) is chosen from the reference groups of IED_compilandose,
 * and it decides which objects count as automatisms and which signal list they read. Errors are
 * reported through AñadeAvisoUsuario and by setting Abortar, and sometimes UltimaOperFuncOK; the
 * caller is left to check these flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.IComparers;

namespace LogicBuildSpace
{
    #region MODULO
    public partial class LogicBuild : IModule
    {
        #region Funciones Privadas de consultas

        /// <summary>
        /// Writes the page block to dataCFG, delegating buttons, objects, busbars and positions to
        /// the other Write* helpers. Each count line must agree with the number of blocks that
        /// follow it.
        /// </summary>
        private void WriteSLDPageData(StringWriter dataCFG, SVG page)
        {
            // These defaults are passed by ref to GetColorsFromButtonDef, so any change made for
            // one button carries over to the next.
            string color_Rep_dec = "#FFFFFF";//blanco
            string color_Mando_dec = "000000";//negro
            // Coordinates are shared by the button and automatism loops. If no drawing element is
            // found, the previous entry's values are written, or 0,0 if there is none.
            string BtnPas_coorX = "0";
            string BtnPas_coorY = "0";
            // Filled by WriteHMIObjectSignals. It is not cleared between automatisms, so once set,
            // every later automatism also gets the error line.
            string strMsgErrorBP = "";
            bool bY2 = false;
            bool bH2 = false;

            List<ReferenceGroup> autRGs = IED_compilandose.References.ReferenceGroups.ToList();

            // SingleOrDefault throws if more than one group has the stereotype. When both a Y2 and
            // an H2 group exist, Y2 wins because it is tested first.
            ReferenceGroup autRG = autRGs.SingleOrDefault(rf => rf.Stereotype == "tAutoY2RefGrp");
            ReferenceGroup autHRG = autRGs.SingleOrDefault(rf => rf.Stereotype == "tAutoH2RefGrp");
            IEnumerable<HMIDataObject> automatismosPagina;

            if (autRG != null)
            {
                automatismosPagina = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tAUTOMATISMOY2"); //Debería solo haber uno (el correspondiente a la Y2)
                bY2 = true;
            }
            else if (autHRG != null)
            {
                automatismosPagina = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tAUTOMATISMOH2"); //Debería solo haber uno (el correspondiente a la H2)
                bH2 = true;
            }
            else
                automatismosPagina = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tAUTOMATISMOH"); //Debería solo haber uno (el correspondiente a la H)

            dataCFG.WriteLine("#        PAGINA");
            dataCFG.WriteLine(page.Name + ",//Título de página");

            // All HMI objects on the page, ordered by the text of Order through
            // NaturalStringComparer. The object count and the object loop are both derived from
            // this sequence.
            IEnumerable<HMIDataObject> objetos = (page.getAllChildren).OfType<HMIDataObject>().OrderBy(hmidata => hmidata.Order.ToString(), new NaturalStringComparer());
            IEnumerable<HMIDataObject> botones_paso = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUTTONFromSldToSld");
            IEnumerable<HMIDataObject> botones_signal = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUTTONLed");
            IEnumerable<HMIDataObject> barras_pag = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUSBAR");
            IEnumerable<HMIDataObject> posiciones = (page.getAllChildren).OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUTTONPos").OrderBy(hmidata => hmidata.Order.ToString(), new NaturalStringComparer());
            // Positions come from the parent diagram's SVG children flagged IsPosition, not from
            // this page. Each one must match a tBUTTONPos on the page, or the position loop stops.
            IEnumerable<SVG> FIXED_positions = ((page.Parent).getAllChildren).OfType<SVG>().Where(svg => svg.IsPosition).OrderBy(svg => svg.Order.ToString(), new NaturalStringComparer());

            // The button count covers navigation buttons and LED buttons, and both get a block
            // written in the loops below.
            int totalbotones = botones_paso.Count() + botones_signal.Count();

            // Only the navigation and LED buttons are counted here; tBUTTONSld buttons get no
            // block on this page.
            dataCFG.WriteLine(totalbotones.ToString() + ",//Nº de botones de paso a unifilar y a leds");

            foreach (HMIDataObject boton in botones_paso)
            {
                dataCFG.WriteLine("#\t\t\tBOTON");

                // For navigation buttons, the coordinates come from the group's transform
                // translate values; for automatisms, they come from the use element's _x/_y.
                ElementoBaseDibujo elemento1 = SVGManager.GetElementoBaseDibujoFromSVGByRef(page, boton.Id);
                if (elemento1 != null)
                {
                    BtnPas_coorX = SVGOperators.SVGGet_g_Attrib(elemento1, "transform:translate:x");
                    BtnPas_coorY = SVGOperators.SVGGet_g_Attrib(elemento1, "transform:translate:y");
                }

                dataCFG.WriteLine(BtnPas_coorX + "," + BtnPas_coorY + ",//Coordenadas del botón");

                SVGOperators.GetColorsFromButtonDef(elemento1 as groupNode, ref color_Rep_dec, ref color_Mando_dec);
                // Control colour is written before representation colour, each converted by
                // GetDecRGB.
                dataCFG.WriteLine(GetDecRGB(color_Mando_dec) + "," + GetDecRGB(color_Rep_dec) + ",//Colores de representación");

                string FMando = boton.GetAttribValueByName("FMando");
                string FRep = boton.GetAttribValueByName("FRep");

                dataCFG.WriteLine(FMando + "," + FRep + ",//Funciones de mando y rep.");

                // If the linkedID cannot be resolved, the index line is not written, so that
                // button block is one line shorter.
                IICFElement ElementoUnifilarAsociado = DataOperators.GetReferencedElement(boton.GetAttribValueByName("linkedID"), IED_compilandose, false, true);
                if (ElementoUnifilarAsociado != null)
                {
                    dataCFG.WriteLine(ElementoUnifilarAsociado.Order.ToString() + ",//Indice de unifilar asociado");
                }
            }

            // LED buttons end with the index of their LED panel, as in a position.
            foreach (HMIDataObject boton in botones_signal)
            {
                dataCFG.WriteLine("#\t\t\tBOTON");
                WriteButtonData(dataCFG, boton, page, true, "LED");
            }

            // The object count is whatever remains after removing automatisms, both kinds of
            // button, single-line buttons, busbars and positions from all page objects; lines are
            // written as objects. For example, 20 objects with 1 automatism, 3 buttons, 2 busbars,
            // 4 positions and 1 single-line button give 9. This has to stay consistent with the
            // stereotypes skipped in the object loop further down.
            int numBotonesLed = objetos.Count() - automatismosPagina.Count() - totalbotones - barras_pag.Count() - posiciones.Count() - objetos.Count(o => o.Stereotype == "tBUTTONSld");

            // Order matters to the reader of the file: automatisms, ordinary objects, page
            // busbars, then position buttons on this page.
            dataCFG.WriteLine(automatismosPagina.Count() + "," + numBotonesLed + "," + barras_pag.Count() + "," + posiciones.Count() + ",//Nº de auts, objs, barras(pag) y posiciones");

            foreach (HMIDataObject automatismo in automatismosPagina)
            {
                dataCFG.WriteLine("#\t\t\tAUTOMATISMO");//Comentario informativo del CFG

                ElementoBaseDibujo elemento1 = SVGManager.GetElementoBaseDibujoFromSVGByRef(page, automatismo.Id);

                if (elemento1 != null)
                {
                    useElement useElement = elemento1 as useElement;
                    BtnPas_coorX = useElement._x;
                    BtnPas_coorY = useElement._y;
                }

                // Y2 and H2 automatisms add a third field "V2" after the coordinates; plain H
                // writes only X,Y.
                if (bY2 | bH2)
                {
                    dataCFG.WriteLine(BtnPas_coorX + "," + BtnPas_coorY + ",V2" + ",//Coor.X,Coor.Y,Version de autoh");
                }
                else
                    dataCFG.WriteLine(BtnPas_coorX + "," + BtnPas_coorY + ",//Coordenadas del automatismo");

                // The automatism's diagram index is the page's own Order.
                dataCFG.WriteLine(page.Order.ToString() + ",//Índice del unifilar en el que está el automatismo");

                // The command list holds one nested ListComplexAttrib per ISE, and also holds the
                // window title attribute read just below.
                ListComplexAttrib LCA_CmdListRepresentation_BarrPag = (automatismo.getAllChildren).OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "CmdListRepresentation");//dentro de este ListCompAttrib están los ISEs

                string DynamicWindowCommandNumber = string.Empty;
                if (LCA_CmdListRepresentation_BarrPag != null)
                {
                    // Without a command list, the title line is written empty.
                    DynamicWindowCommandNumber = (LCA_CmdListRepresentation_BarrPag.getAllChildren).OfType<Attrib>().SingleOrDefault(at => at.Name == "WindowCommandName").Value.ToString();
                }

                dataCFG.WriteLine(DynamicWindowCommandNumber + ",//Tít. ventana de mando");

                string strActMedia = automatismo.GetAttribValueByName("ActMedia");
                // An empty ActMedia is treated as "false" before conversion.
                if (string.IsNullOrEmpty(strActMedia))
                    strActMedia = "false";

                dataCFG.WriteLine(ConvertFromBoolStringToNum(strActMedia, "false") + ",//No tiene parte de media (sólo válido en el de la H)");

                string FMando = automatismo.GetAttribValueByName("FMando");
                string FRep = automatismo.GetAttribValueByName("FRep");

                dataCFG.WriteLine(FMando + "," + FRep + ",//Funciones de mando y rep.");

                ListComplexAttrib LCA_DigSignalRefListAuto = null;

                // The signal list name follows the same variant flags as the automatism stereotype
                // chosen above.
                if (bY2)
                {
                    LCA_DigSignalRefListAuto = (automatismo.getAllChildren).OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "DigSignalRefListAutoY2");
                }
                else if (bH2)
                {
                    LCA_DigSignalRefListAuto = (automatismo.getAllChildren).OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "DigSignalRefListAutoH2");
                }
                else
                    LCA_DigSignalRefListAuto = (automatismo.getAllChildren).OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "DigSignalRefListAutoH");

                // The signal list is dereferenced without a null check. If an automatism lacks
                // the signal list matching its variant, a
                // NullReferenceException is thrown here.
                int numISEs = LCA_CmdListRepresentation_BarrPag == null ? 0 : LCA_CmdListRepresentation_BarrPag.getAllChildren.OfType<ListComplexAttrib>().Count();
                int numsignals = LCA_DigSignalRefListAuto.getAllChildren.OfType<ComplexAttrib>().Count();

                // The ISS count is always written as 0, so the ISS/ISM header below is followed by
                // no entries.
                dataCFG.WriteLine(numISEs.ToString() + ",0," + numsignals + ",//Nº de ISE, ISS e ISC");

                dataCFG.WriteLine("#\t\t\t\t\tMandos ISE");
                if (LCA_CmdListRepresentation_BarrPag != null)
                    WriteHMIObjectISEs(dataCFG, LCA_CmdListRepresentation_BarrPag);

                dataCFG.WriteLine("#\t\t\t\t\tMandos ISS/ISM");

                dataCFG.WriteLine("#\t\t\t\t\tSeñales ISC");
                // AssociatedSignal is the attribute read for each signal entry. Any error text is
                // returned through strMsgErrorBP.
                WriteHMIObjectSignals(dataCFG, LCA_DigSignalRefListAuto, "AssociatedSignal", true, true, ref strMsgErrorBP);

                if (strMsgErrorBP != "")
                {
                    // The error line "??, -1" is written into the file in place of a valid entry,
                    // and both failure flags are set.
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". AUTOMATISM", "ERROR");
                    dataCFG.WriteLine("??, -1,//Nº de ISC o MEA o CON asociada");
                    UltimaOperFuncOK = false;
                    Abortar = true;
                }

                // Since && binds tighter than ||, this reads numsignals < 6 || (numsignals < 7 &&
                // (Y2 or H2)). So plain H needs at least 6 signals, while Y2 and H2 need 7. For
                // example, 6 signals passes for H but fails for Y2.
                if (numsignals < 6 || numsignals < 7 && (bY2 | bH2))//Poner impedancia en H2 y otro en Y2
                {
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". AUTOMATISM", "ERROR");
                    dataCFG.WriteLine("??, -1,//Nº de ISC o MEA o CON asociada");
                    UltimaOperFuncOK = false;
                    Abortar = true;
                }
            }

            foreach (HMIDataObject objeto in (objetos).OrderBy(hmidata => hmidata.Order.ToString(), new NaturalStringComparer()))
            {
                // These stereotypes were written in earlier sections or are not objects; the list
                // must match the subtractions in numBotonesLed, or the object count line will not
                // equal the number of OBJETO blocks.
                if (objeto.Stereotype == "tAUTOMATISMOH" ||
                    objeto.Stereotype == "tAUTOMATISMOH2" ||
                    objeto.Stereotype == "tAUTOMATISMOY2" ||
                    objeto.Stereotype == "tAUTOMATISMOY2" ||
                    objeto.Stereotype == "tBUSBAR" ||
                    objeto.Stereotype == "tBUTTONPos" ||
                    objeto.Stereotype == "tBUTTONLed" ||
                    objeto.Stereotype == "tBUTTONSld" ||
                    objeto.Stereotype == "tBUTTONFromSldToSld")
                {//Estos objetos ya se trataron previamente
                    continue;
                }

                dataCFG.WriteLine("#\t\t\t\tOBJETO");
                // The final argument true is passed on here as in the other Write* helpers.
                WriteHMIObjectData(dataCFG, objeto, page, true);
            }

            foreach (HMIDataObject barraPag in barras_pag.OrderBy(bb=>bb.Order.ToString(),new NaturalStringComparer()))
            {//Barras de página
                dataCFG.WriteLine("#\t\t\tBARRA DE PAGINA");
                // Busbars are written in Order sequence. The parent diagram is passed as
                // SLDiagram, so it is null if the parent is another type.
                WriteHMIBusBarData(dataCFG, barraPag, page, page.Parent as SLDiagram, true);
            }

            foreach (SVG positionLib in FIXED_positions)
            {//Botones de posición
                // The position's reference id is compared to each page button's linkedID.
                // SingleOrDefault throws if two page buttons link to the same position.
                string idPosition = DataOperators.GetReferenceToElement(positionLib, IED_compilandose);//Se busca el botón asociado a la posición
                HMIDataObject position = (page.getAllChildren).OfType<HMIDataObject>().SingleOrDefault(hmidata => hmidata.Stereotype == "tBUTTONPos" && hmidata.GetAttribValueByName("linkedID") == idPosition);

                dataCFG.WriteLine("#\t\t\tPOSICION");
                if (position == null)
                {
                    Abortar = true;
                    AñadeAvisoUsuario(page.Parent.Desc + " " + UITextLookupConverter.Traduccion("MsgNoPassButton"), "ERROR");
                    // Returning here skips all remaining positions, so the file ends up with fewer
                    // POSICION blocks than the count written earlier, and Abortar tells the caller
                    // to stop.
                    return;
                }

                // Each matched button is written in the parent's position order, not the page's
                // button order.
                WritePositionData(dataCFG, position, page, true);
            }
        }

        #endregion
    }
    #endregion
}

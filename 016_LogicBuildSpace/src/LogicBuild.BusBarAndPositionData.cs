/*
 * Writes the bus bar and position (bay) sections of an HMI configuration text, one value line at a
 * time, each line ending in a "//" note. WritePositionData reads a position button's drawing
 * location and its linked subsection. It writes the header lines and the per-kind counts, then
 * hands each child object to WriteButtonData, WriteHMIBusBarData, WriteHMILineData or
 * WriteHMIObjectData. WriteHMIBusBarData writes a bar's geometry and label position. In
 * single-line-diagram mode it also writes colours and signal references; otherwise it writes the
 * index of the page bar it refers to. On a lookup failure both methods set Abortar and return, so
 * lines already written stay in the writer.
 */
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.IComparers;

using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// In SLD mode the lines are: coordinates, length, label, label coordinates, label colours,
        /// state colours, representation function and presence/absence signals. Position bars get
        /// coordinates, length and label coordinates, then the index of the linked page bar.
        /// </summary>
        private void WriteHMIBusBarData(System.IO.StringWriter dataCFG, HMIDataObject busBar, SVG page, SLDiagram sldiagram, bool inSLD)
        {
            string strY = "0";
            double x = 0.0;
            double y = 0.0;
            double bbLenght = 0.0;
            double proportion = 1.0;

            // Finds the drawn element whose reference matches the data object's Id and reads it as
            // a line; its endpoints and stroke width feed the converter below.
            lineElement bb = SVGManager.GetGraphElementFromSVGByRef(page, busBar.Id) as lineElement;

            //Parseo Origen
            CYMEMEX_HMI_Converters.ConvertLineFromSVG2CFG(bb._X1.ParseaNumero(), bb._Y1.ParseaNumero(), bb._X2.ParseaNumero(), bb._Y2.ParseaNumero(), bb._StrokeWidth.ParseaNumero(),
                                                      ref x, ref y, ref bbLenght);

            // x, y and bbLenght come back through the ref parameters, replacing the initial zeros
            // before they are written.
            dataCFG.WriteLine(x.ToString(Constants.cultureNeutral) + "," + y.ToString(Constants.cultureNeutral) + ",//Coordenadas de la barra");

            dataCFG.WriteLine(bbLenght.ToString(Constants.cultureNeutral) + ",//Longitud de la barra");

            // Only single-line-diagram bars carry label text; position bars write no label line.
            if (inSLD)
            {
                dataCFG.WriteLine(busBar.GetAttribValueByName("Label") + ",//Etiqueta");
            }

            // The label font size is 11 in the diagram and 17 in a position; it is passed to the
            // text converter that computes the label's console position.
            double fontSizeBB = 11;
            if (inSLD == false)
                fontSizeBB = 17;

            string strLbXCoord = bb.label_x;
            strY = bb.label_y;
            string strLbBGColor = bb.label_bgcolor;
            string strLbFRColor = bb.label_fgcolor;

            double lbY = 0;

            // proportion starts at 1.0, so this check keeps it at 1 and lbX, lbY pass through
            // unscaled; a value of 4 would scale a label x of 10 to 40.
            if ((proportion <= 0) || (proportion == 1) || (proportion >= 10))
            {
                proportion = 1;
            }
            double lbX = Convert.ToDouble(strLbXCoord, Constants.cultureNeutral) * proportion; ;
            lbY = Convert.ToDouble(strY, Constants.cultureNeutral) * proportion;
            // The converter overwrites x and y, already written as bar coordinates, with the
            // label's console position.
            CYMEMEX_HMI_Converters.ConvertTextFromSVG2Console(lbX, lbY, "TEST", Constants.DefPageFontFamily, fontSizeBB, null, ref x, ref y);

            dataCFG.WriteLine(CYMEMEX_HMI_Parse.GetDoubleAsString(x, 2) + "," + CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2) + ",//Coordenadas de la etiq.");

            if (inSLD)
            {
                dataCFG.WriteLine(GetDecRGB(strLbBGColor) + "," + GetDecRGB(strLbFRColor) + ",//Color de la etiqueta");

            }

            // This block ends with a return, so the linkedID lookup further down runs only for
            // position bars.
            if (inSLD)
            {
                //Get ListAttrib: ColorsBarra
                ListComplexAttrib _listAttrColorsBarra = busBar.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "ColorsBarra");

                // Without the ColorsBarra list no colours can be written; the developer error is
                // raised, Abortar is set and the method returns mid-section.
                if (_listAttrColorsBarra == null)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("BusBar has no 'ColorsBarra' ListComplexAtttrib. Wrong stereotype");
                    Abortar = true;
                    return;
                }
                //Get colors
                string Color_PresTension = GetDecRGB(_listAttrColorsBarra.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_PresTension").Value.ToString());
                // SingleOrDefault throws InvalidOperationException if two children share the same
                // name.
                string Color_AusTension = GetDecRGB(_listAttrColorsBarra.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_AusTension").Value.ToString());
                string Color_Unknown = GetDecRGB(_listAttrColorsBarra.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_Unknown").Value.ToString());

                dataCFG.WriteLine(Color_PresTension + "," + Color_AusTension + "," + Color_Unknown + ",//Colores de representación");

                dataCFG.WriteLine(busBar.GetAttribValueByName("FRep") + ",//Función de representación");

                ListComplexAttrib _listAttrDigitalStatus;
                _listAttrDigitalStatus = busBar.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "DigStatus");

                //Get complAttrib: DigSignalPres
                ComplexAttrib _cpxDigSignalPre = _listAttrDigitalStatus.getAllChildren.OfType<ComplexAttrib>().SingleOrDefault(cpx => cpx.Name == "DigSignalRefPres");

                //Get complAttrib: DigSignalAus
                ComplexAttrib _cpxDigSignalAus = _listAttrDigitalStatus.getAllChildren.OfType<ComplexAttrib>().SingleOrDefault(cpx => cpx.Name == "DigSignalRefAus");

                //Get ISC asociada a señal de presencia
                string ISCPres = GetDirSignalInCPTs(_cpxDigSignalPre.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "AssociatedSignal")._value, "256");
                // SignalNeg must hold a boxed bool; true is written as "1", false as "0".
                string ISCPresNeg = ((bool)_cpxDigSignalPre.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "SignalNeg").Value) == true ? "1" : "0";

                string ISCAus = GetDirSignalInCPTs(_cpxDigSignalAus.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "AssociatedSignal")._value, "256");
                string ISCAusNeg = ((bool)_cpxDigSignalAus.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "SignalNeg").Value) == true ? "1" : "0";


                // A signal lookup result containing ",-1" counts as unresolved. A placeholder line
                // is still written so the section keeps its line count, and both failure flags are
                // set.
                if (ISCPres.Contains(",-1") || ISCAus.Contains(",-1"))
                {
                    AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". " +
                                      Translation.UITextLookupConverter.Traduccion("BusBar: STATUS"), "ERROR");


                    dataCFG.WriteLine("??, -1,//ISCs asociada para pres/aus. Tensión");

                    UltimaOperFuncOK = false;
                    Abortar = true;
                }
                else
                {
                    dataCFG.WriteLine(ISCPres + "," + ISCPresNeg + "," + ISCAus + "," + ISCAusNeg + ",//ISCs asociada para pres/aus. Tensión");

                }

                return;
            }

            //Buscar la barra a la que hace referencia ...
            DataUnit barraRef = DataOperators.GetReferencedElement(busBar.GetAttribValueByName("linkedID"), IED_compilandose, false, true);
            if (barraRef == null)
            {
                AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". " +
                              Translation.UITextLookupConverter.Traduccion("BusBar") + ": " + busBar.Attributes.SingleOrDefault(at => at.Id == "Label")?.Value , "ERROR");

                dataCFG.WriteLine("-1,//Indice de la barra de pág. asociada");

                UltimaOperFuncOK = false;
                Abortar = true;
                return;
            }

            // The written value is the referenced bar's position among its sibling tBUSBAR
            // elements.
            string indBarraRef = GetPositionInBrothersSameKind("tBUSBAR", barraRef);

            dataCFG.WriteLine(indBarraRef + ",//Indice de la barra de pág. asociada");
        }

        /// <summary>
        /// Writes one position block: title, subsection label, label coordinates, colours and
        /// functions, then counts, then one block per button, bar, line and other object in the
        /// subsection.
        /// </summary>
        private void WritePositionData(StringWriter dataCFG, HMIDataObject posButton, SVG page, bool inSLD)
        {

            string x = "0";
            string y = "0";
            string lbTextColor = "0";
            string lbBkgColor = "0";

            // The page's parent diagram, or null if it is not an SLDiagram, is passed on to the
            // bar and line writers.
            SLDiagram SLD_pagina = page.Parent as SLDiagram;

            object posButtonInSVG = SVGManager.GetGraphElementFromSVGByRef(page, posButton.Id);
            // A position button with no drawn element is removed from the data model and
            // generation is aborted.
            if (posButtonInSVG == null)
            {
                DataOperators.RemoveDataUnit(posButton);
                Abortar = true;
                return;
            }

            //Get Positions from button definition
            ElementoBaseDibujo _elementoBaseDibujo = posButtonInSVG as ElementoBaseDibujo;

            // If the element is not an ElementoBaseDibujo, the coordinates stay "0".
            if (_elementoBaseDibujo != null)
            {
                x = SVGOperators.SVGGet_g_Attrib(_elementoBaseDibujo, "transform:translate:x");
                y = SVGOperators.SVGGet_g_Attrib(_elementoBaseDibujo, "transform:translate:y");
            }
            //Get associated subsection
            SVG subSection = DataOperators.GetReferencedElement(posButton.GetAttribValueByName("linkedID"), IED_compilandose, false, true) as SVG;
            // linkedID must resolve to an SVG subsection; otherwise nothing of this position is
            // written.
            if (subSection == null)
            {
                Abortar = true;
                return;
            }

            //Position data
            dataCFG.WriteLine(subSection.Desc + ",//Título de la posición");
            dataCFG.WriteLine(subSection.Name + ",//Etiqueta de subtajo");
            dataCFG.WriteLine(x + "," + y + ",//Coordenadas de la etiq. de subtajo");


            UpdateStatusBar("HMI: " + page.Parent._desc + " " + subSection.Desc, "Writing HMI Data");

            // The label colours stay "0" unless the button definition supplies them.
            SVGOperators.GetColorsFromButtonDef(_elementoBaseDibujo as groupNode, ref lbTextColor, ref lbBkgColor);

            dataCFG.WriteLine(GetDecRGB(lbBkgColor) + "," + GetDecRGB(lbTextColor) + ",//Colores de la etiq. de subtajo");
            dataCFG.WriteLine(posButton.GetAttribValueByName("FMando") + "," + posButton.GetAttribValueByName("FRep") + ",//Funciones de mando y rep.");

            // NaturalStringComparer orders Order values numerically within text, so "2" comes
            // before "10".
            IEnumerable<HMIDataObject> buttons =
                                       subSection.getAllChildren
                                     .OfType<HMIDataObject>().OrderBy(hmidata => hmidata.Order.ToString(), new NaturalStringComparer());

            // These filtered lists keep the subsection's child order; only bars and lines are
            // sorted again when written.
            IEnumerable<HMIDataObject> buttons2Bus =
                           subSection.getAllChildren
                         .OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUTTONSld");

            IEnumerable<HMIDataObject> buttons2Led =
                           subSection.getAllChildren
                         .OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUTTONLed");


            IEnumerable<HMIDataObject> busBarsIncluded =
                            subSection.getAllChildren
                          .OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tBUSBARREF");

            IEnumerable<HMIDataObject> linesIncluded =
                            subSection.getAllChildren
                          .OfType<HMIDataObject>().Where(hmidata => hmidata.Stereotype == "tLINE");


            // buttons holds every HMIDataObject in the subsection. This count covers only the
            // items that the final loop writes as objects.
            int numOtherItems = buttons.Count(item => item.Stereotype != "tAUTOMATISMOH" &&
                                                      item.Stereotype != "tAUTOMATISMOH2" &&
                                                      item.Stereotype != "tBUSBAR" &&
                                                      item.Stereotype != "tLINE" &&
                                                      item.Stereotype != "tBUSBARREF" &&
                                                      item.Stereotype != "tBUTTONLed" &&
                                                      item.Stereotype != "tBUTTONPos" &&
                                                      item.Stereotype != "tBUTTONSld");
            // These counts announce how many bar, line and object blocks follow, so they must
            // match the loops below.
            dataCFG.WriteLine(busBarsIncluded.Count() + "," + linesIncluded.Count() + "," + numOtherItems + ",//Nº de barras(pos), líneas y objetos");
            dataCFG.WriteLine(buttons2Bus.Count() + "," + buttons2Led.Count() + ",//Nº de botones de paso a unifilar y a leds");

            // Diagram-switch buttons are written first; the LED ones pass "LED" as the extra
            // argument.
            foreach (HMIDataObject button in buttons2Bus)
            {
                dataCFG.WriteLine("#" + "\t\t\t" + "BOTON");
                WriteButtonData(dataCFG, button, subSection, false);
            }

            foreach (HMIDataObject button in buttons2Led)
            {
                dataCFG.WriteLine("#" + "\t\t\t" + "BOTON");
                WriteButtonData(dataCFG, button, subSection, false, "LED");
            }

            // Called with inSLD false, so each bar writes its linked page-bar index instead of
            // label, colours and signals.
            foreach (HMIDataObject busBar in busBarsIncluded.OrderBy(bb => bb.Order.ToString(), new NaturalStringComparer()))
            {
                dataCFG.WriteLine("#" + "\t\t\t\t" + "BARRA DE POSICION");
                WriteHMIBusBarData(dataCFG, busBar, subSection, SLD_pagina, false);
            }

            foreach (HMIDataObject line in linesIncluded.OrderBy(bb => bb.Order.ToString(), new NaturalStringComparer()))
            {
                dataCFG.WriteLine("#" + "\t\t\t\t" + "LINEA");
                WriteHMILineData(dataCFG, line, subSection, SLD_pagina);
            }


            // This exclusion list must stay identical to the one counted in numOtherItems, or the
            // announced object count will not match the OBJETO blocks written.
            foreach (HMIDataObject item in buttons)
            {
                if (item.Stereotype != "tAUTOMATISMOH" &&
                    item.Stereotype != "tAUTOMATISMOH2" &&
                    item.Stereotype != "tBUSBAR" &&
                    item.Stereotype != "tLINE" &&
                    item.Stereotype != "tBUSBARREF" &&
                    item.Stereotype != "tBUTTONLed" &&
                    item.Stereotype != "tBUTTONPos" &&
                    item.Stereotype != "tBUTTONSld")
                {
                    dataCFG.WriteLine("#" + "\t\t\t\t" + "OBJETO");
                    WriteHMIObjectData(dataCFG, item, subSection, false);
                }
            }

        }
    }
}

/*
 * Writes the button and line records of an HMI page into a text configuration buffer, one
 * comma-separated line per value group, each followed by an inline "//" note. For each element it
 * reads the drawing geometry from the page SVG and the logical attributes from the matching
 * HMIDataObject, then converts colours and coordinates into the configuration's numeric forms.
 * When a reference can't be resolved, the writers add user warnings, clear UltimaOperFuncOK and
 * set Abortar. These flags are shared with the rest of the partial class. Small helpers round
 * values up to a multiple, format page sizes and turn colour strings into 24-bit decimal RGB.
 */
namespace LogicBuildSpace
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Collections.Generic;
    using Microsoft.Practices.Prism.Modularity;
    using ICSharpCode.SharpZipLib.GZip;
    using ICSharpCode.SharpZipLib.Zip;

    using Cymemex.Common.ICFDataManager;

    using Cymemex.Common.ICFDataManager.Models;
    using Cymemex.Common.ICFDataManager.Interfaces;
    using Cymemex.Common.ICFDataManager.Operators;
    using Cymemex.Common.Infrastructure.Services;
    using Xceed.Wpf.Toolkit;
    using Cymemex.Common.CentralError;
    using Cymemex.Common.ResourceLibrary;
    using Cymemex.Common.ResourceLibrary.Translation;

    public partial class LogicBuild : IModule
    {
        #region Metodos de Escritura en binario
        /// <summary>
        /// Appends, in order: the position line, the outline and fill colour line, the command and
        /// representation function line, and normally one index line. No index line is written when
        /// the button's drawing is missing and its data object is removed. AccessTo "LED" makes the
        /// index point into the LED panel list rather than a single-line diagram.
        /// </summary>
        private void WriteButtonData(StringWriter dataCFG, HMIDataObject button, SVG page, bool inSLD, string AccessTo = "")
        {
            // These defaults are written when no drawing element matches the button id. With them
            // the first two lines read "0,0" and "255,16777215".
            string ButtonPosition_X = "0";
            string ButtonPosition_Y = "0";
            string ButtonFillColor = "#FFFFFF";
            string ButtonOutlineColor = "#0000FF";

            ElementoBaseDibujo elementoBase = SVGManager.GetElementoBaseDibujoFromSVGByRef(page, button.Id);

            // Datos de posición del elo
            if (elementoBase != null)
            {
                // The translate offsets are copied as strings, so they keep whatever format the
                // SVG attribute holds.
                ButtonPosition_X = SVGOperators.SVGGet_g_Attrib(elementoBase, "transform:translate:x");
                ButtonPosition_Y = SVGOperators.SVGGet_g_Attrib(elementoBase, "transform:translate:y");
                // Overwrites the default colours only with what the group's button definition
                // supplies.
                SVGOperators.GetColorsFromButtonDef(elementoBase as groupNode, ref ButtonFillColor, ref ButtonOutlineColor);
            }
            dataCFG.WriteLine(ButtonPosition_X + ',' + ButtonPosition_Y + ",//Coordenadas del botón");

            dataCFG.WriteLine(GetDecRGB(ButtonOutlineColor) + "," + GetDecRGB(ButtonFillColor) + ",//Colores de representación");

            var FMando = button.GetAttribValueByName("FMando");
            var FRep = button.GetAttribValueByName("FRep");
            dataCFG.WriteLine(FMando + "," + FRep + ",//Funciones de mando y rep.");

            var linkValue = button.GetAttribValueByName("linkedID");
            // The linkedID is resolved inside the IED being compiled; a result that isn't an
            // IICFElement becomes null and takes the failure branch.
            var relatedSLD = DataOperators.GetReferencedElement(linkValue, IED_compilandose, false, true) as IICFElement;
            if (relatedSLD != null)
            {
                if (AccessTo == "LED") // Indice del panel de LEDs
                {
                    int index;
                    List<HMIDataObject> hmiDataObjsList;
                    var LEDPanels = (Panels)relatedSLD.Parent; 
                    // Only panel data objects whose "link" attribute is non-empty are kept, sorted
                    // by Order. The written index is a position in that filtered list. Example:
                    // with Orders 1, 2 and 3 where 2 is unlinked, the panel with Order 3 gets
                    // index 1.
                    hmiDataObjsList = LEDPanels.getAllChildren.OfType<SVG>().SingleOrDefault(svg => svg._screenType == "Panel").getAllChildren.OfType<HMIDataObject>()
                                                 .Where(hmd => (hmd.Attributes.SingleOrDefault(at => at.Id == "link")).Value.ToString() != string.Empty)  // seleccionamos solo las que estan vinculadas a alguna pagina
                                                 .OrderBy(hmd => hmd.Order).ToList();
                    // FindIndex gives -1 when no linked panel points at the referenced element,
                    // and that -1 is written as the index.
                    index = hmiDataObjsList.FindIndex(0, (hmd) => (hmd.Attributes.SingleOrDefault(at => at.Id == "link")).Value.ToString() == relatedSLD.Id); 
                    dataCFG.WriteLine(index.ToString() + ",//Indice del panel de led asociado"); 
                }
                else
                    dataCFG.WriteLine(relatedSLD.Order.ToString() + ",//Indice de unifilar asociado");
            }
            else // La referencia en el botón no se corresponde con nada válido
            {
                // If the button also has no drawing object, the orphan data object is removed from
                // the page. In that case no index line is written and the user is told to
                // regenerate the files.
                if (HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(page, button.Id) == null) // comprobar si ambos son nulos
                {
                    HMIDataObjMngr.RemoveHDOFromSvg(button, page); // queda un hmidataobject sin referencia a un dibujo de un botonbase, lo corregimos
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("HMIDataInconsistent") + ". " +
                                      UITextLookupConverter.Traduccion("Button") + ": " + button._desc + ' ' +
                                      UITextLookupConverter.Traduccion("Page") + ": " + page.Desc +
                                      ". " + UITextLookupConverter.Traduccion("ButtonRemovedFromConfiguration"), "ERROR");
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("CFGFilesOughtToBeGeneratedAgain") + ".", "ERROR");
                }
                else
                {
                    // la referencia en el botón no se corresponde con nada válido, configuramos el valor 0  para el indice de unifilar asociado
                    dataCFG.WriteLine(0.ToString() + ",//Indice de unifilar asociado- no encontrado - se pone valor por defecto");         
                    // The drawing exists but the link is broken, so a placeholder index 0 keeps
                    // the line count. The warning names the LED panel or the single-line diagram,
                    // depending on AccessTo.
                    if (AccessTo == "LED") // Indice del panel de LEDs
                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("referencedLEDPanelInButtonNotFound") + "." +
                                      UITextLookupConverter.Traduccion("Button") + ": " + button._desc + ' ' +
                                      UITextLookupConverter.Traduccion("Page") + ": " + page.Desc, "ERROR");
                    else 
                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("referencedSLDInButtonNotFound") + "." +
                                      UITextLookupConverter.Traduccion("Button") + ": " + button._desc + ' ' +
                                      UITextLookupConverter.Traduccion("Page") + ": " + page.Desc, "ERROR");
                }

                // Every unresolved reference marks the operation as failed and asks the build to
                // abort.
                UltimaOperFuncOK = false;
                Abortar = true;
                
            }            
            return;
        }

        /// <summary>
        /// Writes eight lines for a line element. In order: its coordinates on the position page,
        /// its coordinates on the single-line diagram, both lengths, the three state colours,
        /// orientation, representation function, and the voltage presence and absence signals.
        /// </summary>
        private void WriteHMILineData(StringWriter dataCFG, HMIDataObject line, SVG page, SLDiagram sldiagram)
        {
            // Variables para representar la línea en CFG
            double Coord_CFG_X1 = 0;
            double Coord_CFG_Y1 = 0;
            double LineSLDLength = 0; // Representada en el unifilar
            double LinePosLength = 0; // Representada en la posición

            // Datos de posición de la línea
            lineElement lne = SVGManager.GetGraphElementFromSVGByRef(page, line.Id) as lineElement;
            // Converts the SVG endpoints and stroke width into the configuration origin and
            // length, returned through the ref arguments.
            CYMEMEX_HMI_Converters.ConvertLineFromSVG2CFG(
                                              TextOperators.ParseaNumero(lne._X1),
                                              TextOperators.ParseaNumero(lne._Y1),
                                              TextOperators.ParseaNumero(lne._X2),
                                              TextOperators.ParseaNumero(lne._Y2),
                                              TextOperators.ParseaNumero(lne._StrokeWidth),
                                              ref Coord_CFG_X1,
                                              ref Coord_CFG_Y1,
                                              ref LinePosLength
                                             );
            // Written now because the same coordinate variables are reused for the diagram
            // conversion below.
            dataCFG.WriteLine(Coord_CFG_X1.ToString(Constants.cultureNeutral) + "," + Coord_CFG_Y1.ToString(Constants.cultureNeutral) + ",//Coord. de la línea en la posición");

            // Acceder a la línea del diagrama unifilar vinculado y calcular su tamaño
            var relatedSLD = page.Parent.getAllChildren.OfType<SVG>().SingleOrDefault(svg => svg.IsSLD);
            // The diagram copy of a line is looked up by the composite id "pageId.lineId" in the
            // sibling SVG flagged IsSLD.
            lineElement sldLne = SVGManager.GetGraphElementFromSVGByRef(relatedSLD, page.Id + '.' + line.Id) as lineElement;

            if (sldLne == null)
            {
                Abortar = true;
                // Without the diagram copy, the remaining lines of this record are not written,
                // and Abortar stops the build.
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("UnifilarError") + " " + page.Parent.Name + " " + UITextLookupConverter.Traduccion("Position") + " " + page.Name + " " + UITextLookupConverter.Traduccion("ContactCYMEMEX"), "ERROR");
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unable to obtain the graphical object related to the line Id: "
                                                                  + line.Id + " Name: " + line.Name + " in SVG: " + page.Id);
                return;
            }

            // Overwrites Coord_CFG_X1/Y1 with the diagram values, while the length goes to
            // LineSLDLength, so both lengths survive for the next two lines.
            CYMEMEX_HMI_Converters.ConvertLineFromSVG2CFG(
                                              TextOperators.ParseaNumero(sldLne._X1),
                                              TextOperators.ParseaNumero(sldLne._Y1),
                                              TextOperators.ParseaNumero(sldLne._X2),
                                              TextOperators.ParseaNumero(sldLne._Y2),
                                              TextOperators.ParseaNumero(sldLne._StrokeWidth),
                                              ref Coord_CFG_X1,
                                              ref Coord_CFG_Y1,
                                              ref LineSLDLength
                                             );
            dataCFG.WriteLine(Coord_CFG_X1.ToString(Constants.cultureNeutral) + "," + Coord_CFG_Y1.ToString(Constants.cultureNeutral) + ",//Coord. de la línea en el unifilar");
            dataCFG.WriteLine(LinePosLength.ToString(Constants.cultureNeutral) + ",//Longitud de la línea en la posición");
            dataCFG.WriteLine(LineSLDLength.ToString(Constants.cultureNeutral) + ",//Longitud de la línea en el unifilar");
            // ------------------------------------------------------------------------------------


            // Escritura de los colores
            var LineData = line.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "ColorsLinea");
            // A missing colour list is reported to the developer and Abortar is set; execution
            // continues to the colour reads below.
            if (LineData == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("BusBar has no 'ColorsBarra' ListComplexAtttrib. Wrong stereotype");
                Abortar = true;
            }
            // The colours are written as presence, absence and unknown-state, each converted by
            // GetDecRGB.
            String colorPresCFG = GetDecRGB(LineData.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_PresTension").Value.ToString());
            String colorAusCFG = GetDecRGB(LineData.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_AusTension").Value.ToString());
            String colorIndCFG = GetDecRGB(LineData.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_Unknown").Value.ToString());
            dataCFG.WriteLine(colorPresCFG + ',' + colorAusCFG + ',' + colorIndCFG + ",//Colores de representación");

            dataCFG.WriteLine(line.GetAttribValueByName("orientation") + ",//Giro (Hor/Ver)");
            dataCFG.WriteLine(line.GetAttribValueByName("FRep") + ",//Función de representación");

            var DigsignalsData = line.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "DigStatus");
            var SignalRefDataPres = DigsignalsData.getAllChildren.OfType<ComplexAttrib>().SingleOrDefault(cpx => cpx.Name == "DigSignalRefPres");
            var SignalRefDataAus = DigsignalsData.getAllChildren.OfType<ComplexAttrib>().SingleOrDefault(cpx => cpx.Name == "DigSignalRefAus");
            // Each signal reference is resolved by GetDirSignalInCPTs; a result containing ",-1"
            // marks a failed conversion.
            string AssocSignalPresCFG = GetDirSignalInCPTs(SignalRefDataPres.getAllChildren.OfType<Attrib>().
                                                             SingleOrDefault(at => at.Name == "AssociatedSignal")._value, "256");

            // SignalNeg becomes "1" only when its value text is exactly "true"; anything else
            // gives "0".
            string SignalNegPres = (SignalRefDataPres.getAllChildren.OfType<Attrib>().
                                     SingleOrDefault(at => at.Name == "SignalNeg").Value.ToString() == "true")
                                     ? "1" : "0";
            string AssocSignalAusCFG = GetDirSignalInCPTs(SignalRefDataAus.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "AssociatedSignal")._value, "256")

                                        ; string SignalNegAus = (SignalRefDataAus.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "SignalNeg").Value.ToString() == "true")
                                     ? "1" : "0";
            // If either signal failed, a "??, -1" placeholder keeps the line in place and the
            // build is flagged to abort.
            if (AssocSignalPresCFG.Contains(",-1") || AssocSignalAusCFG.Contains(",-1")) // Si la transformacion no es OK
            {
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". " + UITextLookupConverter.Traduccion("Line: STATUS"), "ERROR");
                dataCFG.WriteLine("??, -1" + ",//ISCs asociada para pres/aus. Tensión");
                UltimaOperFuncOK = false;
                Abortar = true;
            }
            else
            {
                // The line order is presence signal, its negation flag, absence signal, its
                // negation flag.
                dataCFG.WriteLine(AssocSignalPresCFG + ',' + SignalNegPres + ',' + AssocSignalAusCFG + ',' + SignalNegAus + ",//ISCs asociada para pres/aus. Tensión");
            }   
        }

        #endregion

        #region metodos de propósito general
        //-------------------------------------------------------------
        // GetMultiple
        //-------------------------------------------------------------
        // Devuelve el primer múltiplo de un número dado
        private int GetMultiple(int currentNumber, int multipleOf)
        {
            // Rounds currentNumber up to the next multiple of multipleOf. Example: 13 and 8 give
            // quotient 1 and remainder 5, so the result is 2 × 8 = 16, while 16 stays 16. A zero
            // multipleOf throws DivideByZeroException. Results above 32767 throw OverflowException
            // in Convert.ToInt16.
            long resto = 0;
            long cociente = Math.DivRem(currentNumber, multipleOf, out resto);

            // A negative remainder, from a negative currentNumber, is not bumped, so -13 and 8
            // give -8.
            if (resto > 0) cociente += 1;
            return Convert.ToInt16(cociente * multipleOf);
        }

        #endregion Metodos de propósito general

        #region metodos de longitud fija

        // funciones de escritura de cadenas de longitud fija
        public string GetPageSize(double width, double height)
        {
            // Returns the converted width and height as "x,y" in integer configuration units.
            int CFG_x = 0;
            int CFG_y = 0;
            CYMEMEX_HMI_Converters.FromSVGSize2CFGSize(width, height, ref CFG_x, ref CFG_y);
            return CFG_x.ToString() + "," + CFG_y.ToString();
        }


        /// <summary>
        /// Returns a colour as the decimal text of its 24-bit RGB value. Null gives an empty
        /// string. "none", and long "#00…" values of nine or more characters, map to 16777216. "#",
        /// "0x" and plain decimal inputs are accepted.
        /// </summary>
        private string GetDecRGB(String color)
        {
            uint ColorRes = 0;

            try
            {
                if (color == null)
                    return string.Empty;

                // Transparente, es el color 24+1 de la paleta de color Free Palette
                if (color.Equals("none")) return "16777216";

                // Casos blancos del tipo "#00FFFFFF"
                if (color.StartsWith("#00") && color.Length > 8) return "16777216";

                // soporte para colores en formato #00FF0000
                if (color.StartsWith("#")) color = "0x" + color.Substring(1);

                // Example: "#0000FF" has only seven characters, so it passes the "#00" check,
                // becomes "0x0000FF" and parses to 255. "#FFFF0000" parses to 4294901760, and
                // masking with 16777215 drops the top byte, leaving 16711680.
                if (color.StartsWith("0x")) ColorRes = Convert.ToUInt32(color, 16);
                else ColorRes = System.UInt32.Parse(color);

                // nos quitamos los datos de transparencia
                ColorRes = ColorRes & 16777215;
                // After the mask, the result always fits in 24 bits, so it stays below the
                // 16777216 used for transparent.
                return ColorRes.ToString();
            }
            catch (Exception ex)
            {
                // Any parse failure is logged with the input text. The operation is marked failed
                // and an empty string is returned, so the caller writes an empty field rather than
                // stopping.
                AñadeAListaAvisosDeveloper("GetDecRGB - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + color, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return string.Empty;
            }
        }

        #endregion metodos de longitud fija

    }
}

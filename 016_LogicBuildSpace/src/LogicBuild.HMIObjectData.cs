/*
 * Writes the configuration block for one HMI object of an SVG page as a fixed sequence of text
 * lines, each a comma-separated record ending in a "//" note. The lines cover object and label
 * coordinates, label text and reference value, label and alarm colours, the command window title,
 * the representation factor, images, visibility, command and representation functions, and signal
 * counts. Coordinates come from GetObjectAndLabelPos. Images are copied into the main output image
 * folder, and into the secondary one too when the compiled IED has a redundancy reference group.
 * Command and signal entries are written by WriteHMIObjectISEs and WriteHMIObjectSignals, and
 * problems are reported through AñadeAvisoUsuario, UltimaOperFuncOK and Abortar.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Data.OleDb;
using System.Data.SqlClient;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Comon.XMLLibrary;
using System.Windows;
using System.IO.Packaging;
using System.Windows.Media;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Linq;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;
using System.Windows.Threading;
using System.Runtime.CompilerServices;


namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// With inSLD true, one coordinate lookup runs and visibility is forced to 1; otherwise two
        /// lookups run and visibility comes from the element's _onPos/_onSLD flags. Nothing is
        /// returned: failure shows only through UltimaOperFuncOK and Abortar.
        /// </summary>
        private void WriteHMIObjectData(StringWriter dataCFG, HMIDataObject hmiObject, SVG page, bool inSLD)
        {
            #region VarDeclaration

            // Numeric fields start as text "0" (representFactor as "1"), so any value no later
            // step sets is still written as a number; with inSLD true the four Sld variables are
            // never filled and are written as 0,0.
            string graphElementPosX = "0", graphElementPosY = "0", graphElementSldX = "0", graphElementSldY = "0",
                   labelPosX = "0", labelPosY = "0", labelSldX = "0", labelSldY = "0",                      
                   bgLabelColor = "0",
                   fgLabelColor = "0",           
                   representFactor = "1";
            // labelText1 is a scratch copy, so the non-SLD lookup can change its label without
            // touching the text that is written.
            string labelText = string.Empty, labelText1 = string.Empty;
            int limgebTPRSLD = 0;
            string titleCaptionWindow = string.Empty;
            #endregion VarDeclaration

            // Redundancy means one reference group with stereotype tRedundanciaRefGrp; when it is
            // set, every image is copied a second time into the secondary output tree.
            bool isRedundant = IED_compilandose.References.ReferenceGroups.ToList().SingleOrDefault(rf => rf.Stereotype == "tRedundanciaRefGrp") != null;

            string referenceValue = hmiObject.GetAttribValueByName("ReferenceValue");
            // tTEXT objects keep their shown string in Text and all other stereotypes use Label; a
            // missing attribute becomes an empty label, and a missing or empty ReferenceValue
            // becomes 0.000000.
            if (hmiObject.Stereotype != "tTEXT")
            {
                labelText = hmiObject.GetAttribValueByName("Label");
            }
            else
            {
                labelText = hmiObject.GetAttribValueByName("Text");
            }
            if (labelText == null) labelText = string.Empty;
            if (String.IsNullOrEmpty(referenceValue)) referenceValue = "0.000000";

            // The drawing element matching the object's Id on this page supplies colours, sizes
            // and the _onPos/_onSLD flags further down.
            ElementoBaseDibujo graphElement = SVGManager.GetGraphElementFromSVGByRef(page, hmiObject.Id) as ElementoBaseDibujo;
            #region GetPosXY
            if (inSLD)
            {
                // One lookup with the flag true; its results land in the Pos variables, which are
                // written on the second and fifth lines, while the first and fourth lines stay
                // 0,0.
                this.GetObjectAndLabelPos(hmiObject, ref graphElementPosX, ref graphElementPosY,
                                          ref labelPosX, ref labelPosY, page,
                                          true, ref representFactor, ref labelText, ref limgebTPRSLD);
            }
            else
            {
                labelText1 = labelText;
                // The false-flag lookup fills the Pos variables and the true-flag lookup fills the
                // Sld variables and may rewrite labelText. Both receive representFactor and
                // limgebTPRSLD by ref, so the values written are those left by the second call.
                this.GetObjectAndLabelPos(hmiObject, ref graphElementPosX, ref graphElementPosY,
                                          ref labelPosX, ref labelPosY, page,
                                          false, ref representFactor, ref labelText1, ref limgebTPRSLD);
                this.GetObjectAndLabelPos(hmiObject, ref graphElementSldX, ref graphElementSldY,
                                          ref labelSldX, ref labelSldY, page,
                                          true, ref representFactor, ref labelText, ref limgebTPRSLD);
            }
            #endregion GetPosXY
            // Five fixed lines: object coordinates from the true-flag lookup, object coordinates
            // from the other lookup, label text with limgebTPRSLD and the reference value, then
            // label coordinates in the same order as the object ones.
            dataCFG.WriteLine(graphElementSldX + "," + graphElementSldY + "," + "//Coord. del objeto en la posición");
            dataCFG.WriteLine(graphElementPosX + "," + graphElementPosY + "," + "//Coord. del objeto en el unifilar");
            dataCFG.WriteLine(labelText + "," + limgebTPRSLD.ToString() + "," + referenceValue + "," + "//Etiqueta");
            dataCFG.WriteLine(labelSldX + "," + labelSldY + "," + "//Coord. de etiq. en la posición");
            dataCFG.WriteLine(labelPosX + "," + labelPosY + "," + "//Coord. de etiq. en el unifilar");
            // Alarm label colours default to 0 and are set only for analog stereotypes; they are
            // converted by GetDecRGB when assigned, so the WriteLine calls emit them unchanged.
            string bg_alm_label_Color = "0",
                fg_alm_label_Color = "0",
                bg_alt_alm_label_Color = "0",
                fg_alt_alm_label_Color = "0";
            // Each branch writes exactly one colour line in the order label background, label
            // foreground, alarm background, alarm foreground; only the source of the label colours
            // differs: tLINE reads object attributes, and tTEXT reads the text element's
            // background and fill.
            if (hmiObject.Stereotype == "tLINE")
            {
                
                string BackGroundColor = hmiObject.GetAttribValueByName("BackGroundColor");
                string ForeGroundColor = hmiObject.GetAttribValueByName("ForeGroundColor");
                dataCFG.WriteLine(this.GetDecRGB(BackGroundColor) + "," + this.GetDecRGB(ForeGroundColor) + "," + bg_alm_label_Color + "," + fg_alm_label_Color + "," + "//Color de etiq.");
            }
            else if (hmiObject.Stereotype == "tTEXT")
            {
                // The element found for a tTEXT object is expected to be a textElement.
                textElement refTextElem = graphElement as textElement;
                dataCFG.WriteLine(this.GetDecRGB(refTextElem._Background) + "," + this.GetDecRGB(refTextElem._Fill) + "," + bg_alm_label_Color + "," + fg_alm_label_Color + "," + "//Color de etiq.");
            }
            else
            {
                if (hmiObject.Stereotype == "tMEASURE" || hmiObject.Stereotype == "tTOMA" || hmiObject.Stereotype == "tSETTING")
                {
                    // For tMEASURE, tTOMA and tSETTING, the alarm colours come from the
                    // Color_FondoFR and Color_TextoFR entries of the object's ColorsAnalog list,
                    // so the object must carry that list with both entries.
                    bg_alm_label_Color = (hmiObject.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "ColorsAnalog").getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_FondoFR").Value).ToString();
                    bg_alm_label_Color = GetDecRGB(bg_alm_label_Color);
                    fg_alm_label_Color = (hmiObject.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "ColorsAnalog").getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Color_TextoFR").Value).ToString();
                    fg_alm_label_Color = GetDecRGB(fg_alm_label_Color);
                }
                // A label colour missing on the element falls back to #000000 before conversion.
                bgLabelColor = graphElement.label_bgcolor ?? "#000000";
                fgLabelColor = graphElement.label_fgcolor ?? "#000000";
                dataCFG.WriteLine(this.GetDecRGB(bgLabelColor) + "," + this.GetDecRGB(fgLabelColor) + "," + bg_alm_label_Color + "," + fg_alm_label_Color + "," + "//Color de etiq.");
            }
            // The command configuration list is looked up once and reused here for the window
            // title and later for the ISE count and entries; without it, the title line is written
            // empty.
            ListComplexAttrib lstCommandConf = hmiObject.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "CommandConfListGeneric");
            if (lstCommandConf != null)
            {
                titleCaptionWindow = (lstCommandConf.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "WindowCommandName").Value).ToString();
            }
            dataCFG.WriteLine(titleCaptionWindow + "," + "//Tít. ventana de mando");

            // These five stereotypes always write 0.000000 as the representation factor,
            // overriding whatever the coordinate lookups left in it.
            if (hmiObject.Stereotype == "tHMICBR_2I" || hmiObject.Stereotype == "tFRAME" ||
                hmiObject.Stereotype == "tCIRCLE" || hmiObject.Stereotype == "tEXTRAIDO" ||
                hmiObject.Stereotype == "tLINE")
            {
                representFactor = "0.000000";
            }
            dataCFG.WriteLine(representFactor + "," + "//Factores de representación");

            #region WriteImageAndDigSig
            // Holds the per-stereotype image and signal settings. A failed TryGetValue overwrites
            // it with the type's default, which the null checks in the signal section guard
            // against.
            HMIInfo hmiImageAndSignalsInfo = new HMIInfo();
            string imageFromHMI = string.Empty;
            int numImageList;

            // There are three outcomes. A configured stereotype writes its image count and
            // entries. An unconfigured tFRAME or tCIRCLE writes five entries built from colour and
            // size. Any other unconfigured stereotype writes no image lines at all.
            if (this.hmiImageInfo.TryGetValue(hmiObject.Stereotype, out hmiImageAndSignalsInfo))
            {
                if (!hmiImageAndSignalsInfo.withImage)
                {
                    dataCFG.WriteLine("0," + "//Nº de imágenes del objeto");
                }
                else
                {
                    if (hmiImageAndSignalsInfo.numImages == 1)
                    {
                        dataCFG.WriteLine("1" + "," + "//Nº de imágenes del objeto");
                        imageFromHMI = hmiObject.GetAttribValueByName("Image");
                        string result;
                        // tGROUND images are copied with the third argument false and all other
                        // single images with true.
                        if (hmiObject.Stereotype == "tGROUND")
                        {
                            result = this.CopyImageOnImageFolder(this.RutaSalidaCFG + @"\main\webcon\Images",
                                                                 imageFromHMI, false);
                            // When redundant, result is overwritten by the secondary copy, so only
                            // that outcome drives the warnings and the written file name.
                            if (isRedundant)
                            {
                                result = this.CopyImageOnImageFolder(this.RutaSalidaCFG + @"\secondary\webcon\Images",
                                                                 imageFromHMI, false);
                            }
                        }
                        else
                        {
                            result = this.CopyImageOnImageFolder(this.RutaSalidaCFG + @"\main\webcon\Images",
                                                                 imageFromHMI, true);
                            if (isRedundant)
                            {
                                result = this.CopyImageOnImageFolder(this.RutaSalidaCFG + @"\secondary\webcon\Images",
                                                                 imageFromHMI, true);
                            }
                        }
                        // An empty result is reported as image not found and RESULT_FAIL as a
                        // wrong image reference; either one clears UltimaOperFuncOK, but the
                        // result is still written, so the block keeps its line count.
                        if (String.IsNullOrEmpty(result))
                        {
                            AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ImagenotFound") + ": " + imageFromHMI + ". SLD: " + (page.Parent == null ? string.Empty : page.Parent.Desc) + " - " + page.Desc, "ERROR");
                            UltimaOperFuncOK = false;
                        }
                        if (result == RESULT_FAIL)
                        {
                            AñadeAvisoUsuario(UITextLookupConverter.Traduccion("WrongFormatAtImageReference") + ": " + imageFromHMI + ". SLD: " + (page.Parent == null ? string.Empty : page.Parent.Desc) + " - " + page.Desc, "ERROR");
                            UltimaOperFuncOK = false;
                        }
                        dataCFG.WriteLine(result + "," + "//Fichero con imagen");
                    }
                    else
                    {
                        DataUnit imageList = null;

                        // Multi-state objects list their images under the list named by
                        // ImgListName, and only Attrib children are counted; a missing list writes
                        // a count of 0 and no entries. Example: three Attrib children write 3
                        // followed by three entry lines.
                        imageList = hmiObject.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(compl => compl.Name == hmiImageAndSignalsInfo.ImgListName);
                        numImageList = 0;
                        if (imageList != null)
                        {
                            numImageList = imageList.getAllChildren.OfType<Attrib>().Count();
                        }
                        dataCFG.WriteLine(numImageList.ToString() + "," + "//Nº de imágenes del objeto");

                        if (numImageList > 0)
                        {
                            // With colorAsImage, each entry is a colour converted to decimal RGB
                            // instead of a copied file name; both forms use the same "Fichero con
                            // imagen" note.
                            if (hmiImageAndSignalsInfo.colorAsImage)
                            {
                                foreach (Attrib valueColorFromHMI in imageList.getAllChildren.OfType<Attrib>())
                                {
                                    string colorRGB = this.GetDecRGB(valueColorFromHMI.Value.ToString());                                    

                                    dataCFG.WriteLine(colorRGB + "," + "//Fichero con imagen");
                                }
                            }
                            else
                            {
                                // Each entry is copied and checked as in the single-image case,
                                // and a warning names the failing entry's value.
                                foreach (Attrib valueImageFromHMI in imageList.getAllChildren.OfType<Attrib>())
                                {
                                    string result;
                                    result = this.CopyImageOnImageFolder(this.RutaSalidaCFG + @"\main\webcon\Images",
                                                                 valueImageFromHMI.Value.ToString(), true);
                                    if (isRedundant)
                                    {
                                        result = this.CopyImageOnImageFolder(this.RutaSalidaCFG + @"\secondary\webcon\Images",
                                                                     valueImageFromHMI.Value.ToString(), true);
                                    }
                                    if (String.IsNullOrEmpty(result))
                                    {
                                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ImagenotFound") + ": " + valueImageFromHMI.Value.ToString() + 
                                            ". SLD: " + (page.Parent == null ? string.Empty : page.Parent.Desc) + " - " + page.Desc, "ERROR");
                                        UltimaOperFuncOK = false;
                                    }
                                    if (result == RESULT_FAIL)
                                    {
                                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("WrongFormatAtImageReference") + ": " + valueImageFromHMI.Value.ToString() + ". SLD: " + (page.Parent == null ? string.Empty : page.Parent.Desc) + " - " + page.Desc, "ERROR");
                                        UltimaOperFuncOK = false;
                                    }
                                    dataCFG.WriteLine(result + "," + "//Fichero con imagen");
                                }
                            }
                        }
                    }
                }
            }
            else if (hmiObject.Stereotype == "tFRAME" || hmiObject.Stereotype == "tCIRCLE")
            {
                string elliPosHeight = "0", elliPosWidth = "0", elliSldHeight = "0", elliSldWidth = "0";

                // The count of 5 covers the colour line followed by SLD height, SLD width,
                // position height and position width.
                dataCFG.WriteLine("5" + "," + "//Nº de imágenes del objeto");
                // Single requires the object to carry exactly one Color attribute.
                string colorRGB = (hmiObject.getAllChildren.OfType<Attrib>().Single(at => at.Name == "Color").Value).ToString();
                dataCFG.WriteLine(this.GetDecRGB(colorRGB) + "," + "//Fichero con imagen");

                object gElementFromPosSVG = null;

                // On a position page, the object may also appear on the parent's SLD SVG under the
                // id page.Id + "." + hmiObject.Id; for example, page P3 and object 12 look up
                // "P3.12".
                if (page.IsPosition)
                {
                    gElementFromPosSVG = SVGManager.GetGraphElementFromSVGByRef(page.Parent.getAllChildren.OfType<SVG>().SingleOrDefault(svg => svg.IsSLD == true), page.Id + "." + hmiObject.Id);
                }
                if (hmiObject.Stereotype == "tFRAME")
                {
                    // When the SLD copy is found, its size is written as the SLD size and this
                    // page's element gives the position size.
                    if (gElementFromPosSVG != null)
                    {
                        elliSldHeight = SVGOperators.SVGGet_Rect_Attrib(gElementFromPosSVG as rectElement, "height");
                        elliSldWidth = SVGOperators.SVGGet_Rect_Attrib(gElementFromPosSVG as rectElement, "width");
                        elliPosHeight = SVGOperators.SVGGet_Rect_Attrib(graphElement as rectElement, "height");
                        elliPosWidth = SVGOperators.SVGGet_Rect_Attrib(graphElement as rectElement, "width");
                    }
                    else
                    {
                        // When no SLD copy is found, this page's element supplies the SLD size and
                        // the position size stays 0.
                        elliSldHeight = SVGOperators.SVGGet_Rect_Attrib(graphElement as rectElement, "height");
                        elliSldWidth = SVGOperators.SVGGet_Rect_Attrib(graphElement as rectElement, "width");                        
                    }
                }
                else
                {
                    // Circles follow the same rule as frames, reading height and width through the
                    // ellipse getter instead of the rect one.
                    if (gElementFromPosSVG != null)
                    {
                        elliSldHeight = SVGOperators.SVGGet_Ellipse_Attrib(gElementFromPosSVG as eliElement, "height");
                        elliSldWidth = SVGOperators.SVGGet_Ellipse_Attrib(gElementFromPosSVG as eliElement, "width");
                        elliPosHeight = SVGOperators.SVGGet_Ellipse_Attrib(graphElement as eliElement, "height");
                        elliPosWidth = SVGOperators.SVGGet_Ellipse_Attrib(graphElement as eliElement, "width");
                    }
                    else
                    {
                        elliSldHeight = SVGOperators.SVGGet_Ellipse_Attrib(graphElement as eliElement, "height");
                        elliSldWidth = SVGOperators.SVGGet_Ellipse_Attrib(graphElement as eliElement, "width");                        
                    }
                }
                dataCFG.WriteLine(elliSldHeight + "," + "//Fichero con imagen");
                dataCFG.WriteLine(elliSldWidth + "," + "//Fichero con imagen");
                dataCFG.WriteLine(elliPosHeight + "," + "//Fichero con imagen");
                dataCFG.WriteLine(elliPosWidth + "," + "//Fichero con imagen");
            }
            #endregion WriteImageAndDigSig
            // This line is written for every object, whatever number of image lines came before
            // it.
            dataCFG.WriteLine("#Incluir MAX_NUM_EST ficheros de imagen (aunque no existan tantos estados)");
            // Visibility code: 0 for both views, 1 for single-line only, 2 for position only.
            // inSLD forces 1. Otherwise _onPos and _onSLD both true give 0, SLD alone gives 1, and
            // any other combination, including both false, gives 2.
            if (inSLD)
                dataCFG.WriteLine("1" + "," + "//Visible: 0->unf+pos; 1->unf; 2->pos.");
            else if (Convert.ToBoolean(graphElement._onPos) && Convert.ToBoolean(graphElement._onSLD))
                dataCFG.WriteLine("0" + "," + "//Visible: 0->unf+pos; 1->unf; 2->pos.");
            else if (Convert.ToBoolean(graphElement._onSLD) && !Convert.ToBoolean(graphElement._onPos))
                dataCFG.WriteLine("1" + "," + "//Visible: 0->unf+pos; 1->unf; 2->pos.");
            else
                dataCFG.WriteLine("2" + "," + "//Visible: 0->unf+pos; 1->unf; 2->pos.");

            string numberFMando = hmiObject.GetAttribValueByName("FMando");
            string numberFRep = hmiObject.GetAttribValueByName("FRep");
            // numISE counts the nested lists in the command configuration. With none, FMando is
            // written as 0, while FRep is written as read, which may be empty.
            int numISE = 0;
            if (lstCommandConf != null)
            {
                numISE = lstCommandConf.getAllChildren.OfType<ListComplexAttrib>().Count();
            }
            if (numISE == 0) numberFMando = "0"; //No hacemos control de ISE
            dataCFG.WriteLine(numberFMando + "," + numberFRep + "," + "//Funciones de mando y rep.");

            // numUserISS_ISM stays 0, so the ISS/ISM header below is followed by no entries.
            int numUserISS_ISM = 0;
            int numSignals = 0;
            DataUnit objectComplexSignals = null;

            // Complex objects count every child of the list named DigSignalRefList, simple ones
            // have one signal, and objects without digital signals or without settings have none;
            // the same tests pick the signal writer below.
            if (hmiImageAndSignalsInfo != null && hmiImageAndSignalsInfo.hasDigSig)
            {
                if (hmiImageAndSignalsInfo.isComplexDigSig)
                {
                    objectComplexSignals = hmiObject.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == hmiImageAndSignalsInfo.DigSignalRefList);
                    // The DigSignalRefList list must be present on a complex-signal object.
                    numSignals = objectComplexSignals.getAllChildren.Count();
                }
                else
                {
                    numSignals = 1;
                }
            }
            dataCFG.WriteLine(numISE + "," + numUserISS_ISM + "," + numSignals + "," + "//Nº de ISE, ISS y Sen BD");
            dataCFG.WriteLine("#\t\t\t\t\tMandos ISE");
            // ISE entries are written only when nested lists exist, which also guarantees
            // lstCommandConf is non-null here.
            if (numISE > 0)
            {
                WriteHMIObjectISEs(dataCFG, lstCommandConf);
            }
            dataCFG.WriteLine("#\t\t\t\t\tMandos ISS/ISM");
            dataCFG.WriteLine("#\t\t\t\t\tSeñales ISC, CON, MEAS");
            string domain = "";

            if (hmiImageAndSignalsInfo != null && hmiImageAndSignalsInfo.hasDigSig)
            {
                if (hmiImageAndSignalsInfo.isComplexDigSig)
                {
                    // The fourth argument marks the complex form and the fifth is the inverse of
                    // hasSingleSignal. A non-empty domain returned by ref is an error: a
                    // placeholder "??, -1" line is written, the operation is marked failed and
                    // Abortar is set.
                    this.WriteHMIObjectSignals(dataCFG, objectComplexSignals, hmiImageAndSignalsInfo.DigSignalAttribName, true, !hmiImageAndSignalsInfo.hasSingleSignal, ref domain);
                    if (domain != "")
                    {
                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". " + objectComplexSignals.Parent.Desc, "ERROR");
                        dataCFG.WriteLine("??" + ", " + "-1" + "," + "//Nº de ISC o MEA o CON asociada");
                        UltimaOperFuncOK = false;
                        this.Abortar = true;
                        return; // esto es para no entrar en cascada de avisos
                    }
                }
                else
                {
                    // The simple form passes the object itself with both flags false. On error it
                    // reports the object's Label, writes the same placeholder and sets the same
                    // flags, and the method then ends because this is its last step.
                    this.WriteHMIObjectSignals(dataCFG, hmiObject, hmiImageAndSignalsInfo.DigSignalAttribName, false, false, ref domain);
                    if (domain != "")
                    {
                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Page") + ": " + page.Desc + ". " + hmiObject.Desc + ": " + hmiObject.GetAttribValueByName("Label"), "ERROR");
                        dataCFG.WriteLine("??" + ", " + "-1" + "," + "//Nº de ISC o MEA o CON asociada");
                        UltimaOperFuncOK = false;
                        this.Abortar = true;
                    }
                }
            }
        }
    }
}

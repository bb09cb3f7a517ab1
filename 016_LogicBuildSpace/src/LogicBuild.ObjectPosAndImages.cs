/*
 * Converts the SVG placement of an HMI data object into console coordinates for the object and its
 * label, copies or converts images into an output folder, and finds an element's index among its
 * siblings. GetObjectAndLabelPos looks up the graphic element, then picks a conversion path by
 * stereotype and element type and returns its results through ref strings. CopyImageOnImageFolder
 * and GetPositionInBrothersSameKind report failures through the developer warning list and clear
 * UltimaOperFuncOK. GetObjectAndLabelPos instead sets Abortar and warns the user when the graphic
 * is missing.
 */
using HMIEditor;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        //!------------------------------- Utilities -------------------------------

        //!-------------------------------------------------------------------
        //!@brief Method to obtain the X and Y coordinates of an HMIDataObject from a SVG
        //!@param[in]  hmiObject     Referenced HMIDataObject
        //!@param[out] posX          X coordinate of the object in the console
        //!@param[out] posY          Y coordinate of the object in the console
        //!@param[out] posLabelX     X coordinate of the label in the text into the console
        //!@param[out] posLabelY     Y coordinate of the label in the text into the console
        //!@param[in]  parent        Parent with container of SVG group
        //!@param[in]  inCurrentPage indicates whether the group is at the current page
        //!@param[out] scale         scale factor
        //!@param[out] labelTxt      Associated text label
        //!@param[out] numDec        Number of decimals (only for analog values)
        //!@return posX, posY, posLabelX, posLabelY, scale, labelTxt, numDec
        //!-------------------------------------------------------------------
        private void GetObjectAndLabelPos(HMIDataObject hmiObject, ref string posX, ref string posY, ref string posLabelX, ref string posLabelY, SVG parent, bool inCurrentPage, ref string scale, ref string labelTxt, ref int numDec)
        {
            object oGraph;
            if (inCurrentPage)
            {
                oGraph = SVGManager.GetGraphElementFromSVGByRef(parent, hmiObject.Id);
            }
            else
            {
                // Off the current page, the graphic is looked up in the one sibling SVG flagged
                // IsSLD, by the composite reference parent.Id + "." + hmiObject.Id. For example, a
                // parent "P1" and object "Q0" give "P1.Q0". SingleOrDefault throws if more than
                // one sibling is flagged IsSLD.
                oGraph = SVGManager.GetGraphElementFromSVGByRef(parent.Parent.getAllChildren.OfType<SVG>().SingleOrDefault((SVG svg) => svg.IsSLD), string.Concat(parent.Id, ".", hmiObject.Id));
            }

            // With no graphic found, the build is flagged to abort and both a user and a developer
            // error are raised. The ref outputs are left exactly as the caller passed them.
            if (oGraph == null)
            {
                Abortar = true;
                AñadeAvisoUsuario(string.Concat(UITextLookupConverter.Traduccion("UnifilarError"), " ", parent.Parent.Name, " ", UITextLookupConverter.Traduccion("Position"), " ", parent.Name, " ", UITextLookupConverter.Traduccion("ContactCYMEMEX")), "ERROR");
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unable to obtain the graphical object related to the HMIDataObject Id: " + hmiObject.Id + " Name: " + hmiObject.Name + " in SVG: " + parent.Id);
                return;
            }

            // The scale is computed once as a neutral-culture string before any branching. The
            // image conversions further down parse it back to a double.
            scale = SVGManager.GetScaleFromGraphElement(oGraph as ElementoBaseDibujo).ToString(Constants.cultureNeutral);
            // coefficientAdjust is passed as the font size when label Y values are converted. It
            // is 11 by default and 17 only for a position page on the current page, which is also
            // the only case where the X adjustment is told the object is not a single-line bay.
            double coefficientAdjust = 11.0;
            bool bEsSingleLineBay = true;
            if (parent.IsPosition && inCurrentPage)
            {
                coefficientAdjust = 17.0;
                bEsSingleLineBay = false;
            }

            // y is a shared scratch result. Each converter call overwrites it through ref, so it
            // is read straight after every call before the next conversion reuses it.
            double y = 0;
            // Measurement-like stereotypes use a text element. Their X is adjusted for stereotype,
            // decimals and label text, and both Y values are rebased using the element's own text,
            // font family and font size.
            if (HMIDataObjMngr.TestStereotype("tMEASURE", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tCOUNTER", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tTOMA", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tSETTING", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tAnalogSetPoint", hmiObject.Stereotype))
            {
                textElement tData = oGraph as textElement;
                posX = tData._x;
                posY = tData._y;
                // tTOMA has zero decimals and puts its label at the object position. The other
                // stereotypes in this branch read AnalogDecimals and the label coordinates stored
                // on the element.
                if (HMIDataObjMngr.TestStereotype("tTOMA", hmiObject.Stereotype))
                {
                    numDec = 0;
                    posLabelX = posX;
                    posLabelY = posY;
                }
                else
                {
                    numDec = Convert.ToInt16(hmiObject.GetAttribValueByName("AnalogDecimals"));
                    posLabelX = tData.label_x;
                    posLabelY = tData.label_y;
                }

                y = Convert.ToDouble(posX, Constants.cultureNeutral);
                CYMEMEX_HMI_Converters.AdjustXTextAndLabelElementsConsolaAnd2SVG(hmiObject.Stereotype, bEsSingleLineBay, numDec, labelTxt, OrgConsole: false, ref y);
                // Text-based results are rounded to two decimals, unlike the image branch below,
                // which keeps full precision.
                posX = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(posLabelY, Constants.cultureNeutral), tData.TextData, tData._FontFamily, tData._FontSize.ParseaNumero(), Brushes.White, ref y);
                posLabelY = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(posY, Constants.cultureNeutral), tData.TextData, tData._FontFamily, tData._FontSize.ParseaNumero(), Brushes.White, ref y);
                posY = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
            }
            else if (HMIDataObjMngr.TestStereotype("tTEXT", hmiObject.Stereotype))
            {
                textElement tData = oGraph as textElement;
                posX = tData._x;
                posY = tData._y;
                CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(posY, Constants.cultureNeutral), tData.TextData, tData._FontFamily, tData._FontSize.ParseaNumero(), Brushes.White, ref y);
                posY = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                if (!inCurrentPage && !parent.IsSLD)
                {
                    posLabelX = (string.IsNullOrEmpty(tData.label_x) ? posX : tData.label_x);
                    // Without a stored label Y, the label takes the already converted object Y and
                    // the method ends, skipping the label conversion below.
                    if (string.IsNullOrEmpty(tData.label_y))
                    {
                        posLabelY = posY;
                        return;
                    }

                    CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(tData.label_y, Constants.cultureNeutral), tData.TextData, tData._FontFamily, tData._FontSize.ParseaNumero(), Brushes.White, ref y);
                    posLabelY = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                }
            }
            else
            {
                // The remaining objects dispatch on the runtime type name of the graphic. A
                // lineElement leaves posX and posY unchanged and defaults its label to "0". The
                // other shown types fall back to the object position when no label coordinate is
                // stored. An unlisted type sets nothing, so the conversions below work on the
                // caller's values.
                switch (oGraph.GetType().Name)
                {
                    case "lineElement":
                        {
                            lineElement lData = oGraph as lineElement;
                            numDec = 0;
                            posLabelX = lData.label_x ?? "0";
                            posLabelY = lData.label_y ?? "0";
                            break;
                        }

                    case "rectElement":
                        {
                            rectElement odata = oGraph as rectElement;
                            posX = SVGOperators.SVGGet_Rect_Attrib(odata, "x");
                            posY = SVGOperators.SVGGet_Rect_Attrib(odata, "y");
                            numDec = 0;
                            posLabelX = odata.label_x ?? posX;
                            posLabelY = odata.label_y ?? posY;
                            break;
                        }

                    case "eliElement":
                        {
                            eliElement eData = oGraph as eliElement;
                            posX = SVGOperators.SVGGet_Ellipse_Attrib(eData, "x");
                            posY = SVGOperators.SVGGet_Ellipse_Attrib(eData, "y");
                            numDec = 0;
                            posLabelX = eData.label_x ?? posX;
                            posLabelY = eData.label_y ?? posY;
                            break;
                        }

                    case "useElement":
                        {
                            useElement uData = oGraph as useElement;
                            posX = uData._x;
                            posY = uData._y;
                            posLabelX = uData.label_x ?? posX;
                            posLabelY = uData.label_y ?? posY;
                            break;
                        }

                    case "imgElement":
                        {
                            imgElement iData = oGraph as imgElement;
                            posX = iData._x;
                            posY = iData._y;
                            posLabelX = iData.label_x ?? posX;
                            posLabelY = iData.label_y ?? posY;
                            break;
                        }
                }

                double cli_x = 0.0;
                double cli_y = 0.0;
                double labelX = 0.0;
                double labelY = 0.0;
                // Frames, tHMICBR_2I and circles only rebase the label Y, using "TEST" as sample
                // text when there is no label text. The early return means posX and posY keep
                // their raw SVG values and are never passed through the image conversion.
                if (HMIDataObjMngr.TestStereotype("tFRAME", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tHMICBR_2I", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tCIRCLE", hmiObject.Stereotype))
                {
                    if (string.IsNullOrEmpty(labelTxt))
                    {
                        CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(posLabelY, Constants.cultureNeutral), "TEST", Constants.DefPageFontFamily, coefficientAdjust, Brushes.White, ref y);
                    }
                    else
                    {
                        CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(posLabelY, Constants.cultureNeutral), labelTxt, Constants.DefPageFontFamily, coefficientAdjust, Brushes.White, ref y);
                    }

                    posLabelY = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                    return;
                }
                else if (HMIDataObjMngr.TestStereotype("tINTERNALCLOCK", hmiObject.Stereotype) || HMIDataObjMngr.TestStereotype("tGPSCLOCK", hmiObject.Stereotype))
                {
                    CYMEMEX_HMI_Converters.ConvertUseImageFromSVG2CFG(Convert.ToDouble(posX, Constants.cultureNeutral), Convert.ToDouble(posY, Constants.cultureNeutral), Convert.ToDouble(scale, Constants.cultureNeutral), ref cli_x, ref cli_y);
                    CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(Convert.ToDouble(posLabelY, Constants.cultureNeutral), labelTxt, Constants.DefPageFontFamily, coefficientAdjust, Brushes.White, ref y);
                    posLabelY = CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                }
                else
                {
                    // All other objects convert both position and label through the image and text
                    // conversions with the scale. The label uses the fixed sample text "TEST"
                    // rather than labelTxt.
                    CYMEMEX_HMI_Converters.ConvertImageFromSVG2CFG(Convert.ToDouble(posX, Constants.cultureNeutral), Convert.ToDouble(posY, Constants.cultureNeutral), Convert.ToDouble(scale, Constants.cultureNeutral), ref cli_x, ref cli_y);
                    CYMEMEX_HMI_Converters.ConvertTextFromSVG2Console(Convert.ToDouble(posLabelX, Constants.cultureNeutral), Convert.ToDouble(posLabelY, Constants.cultureNeutral), "TEST", Constants.DefPageFontFamily, coefficientAdjust, null, ref labelX, ref labelY, Convert.ToDouble(scale, Constants.cultureNeutral));
                    posLabelX = labelX.ToString(Constants.cultureNeutral);
                    posLabelY = labelY.ToString(Constants.cultureNeutral);
                }

                // The final object position is written at full precision in the neutral culture.
                // The frame, circle and tHMICBR_2I branch returned before this point.
                posX = cli_x.ToString(Constants.cultureNeutral);
                posY = cli_y.ToString(Constants.cultureNeutral);
            }
        }
        //!-------------------------------------------------------------------

        //!-------------------------------------------------------------------
        //!@brief Copies an image to the image folder
        //!@param[in] pathFolder Destination folder for copying
        //!@param[in] ImageName  Path of the image file to be copied
        //!@param[in] upperFlg   Flag indicating whether the file name should be uppercase
        //!@return Name of the saved image / RESULT_FAIL if failed
        //!-------------------------------------------------------------------
        private string CopyImageOnImageFolder(string pathFolder, string ImageName, bool upperFlg = false)
        {
            // "??" marks that nothing has been produced yet. Every successful step replaces it,
            // and the end of the method maps a remaining "??" to RESULT_FAIL.
            string ret = "??";
            try
            {
                if (!Directory.Exists(pathFolder))
                {
                    Directory.CreateDirectory(pathFolder);
                }

                CYMEMEX_HMI_ImgMngr.imgType filetype;
                CYMEMEX_HMI_ImgMngr.imgOrigen fileOrigen;
                // iniName is the file name derived from the image reference. It is used to test
                // whether the destination already holds the converted file.
                CYMEMEX_HMI_ImgMngr.GetInfoFromRef(ImageName, out filetype, out fileOrigen, out var iniName);
                // An image already present in the folder is reused by name and not converted
                // again.
                if (!File.Exists($"{pathFolder}\\{iniName}"))
                {
                    bool newconsole = true;
                    // For the CPT model family, the newconsole flag passed to the converter comes
                    // from the NewFormatProtecFich attribute of the ExternalPrograms group. If
                    // that group or attribute is absent, the resulting exception is caught below
                    // and the method returns RESULT_FAIL.
                    if (IED_compilandose.ModelFamily == "CPT" && IED_compilandose.HMI.ReferenceGroups.SingleOrDefault((ReferenceGroup rf) => rf.Name == "ExternalPrograms").Features != null)
                    {
                        newconsole = Convert.ToBoolean(IED_compilandose.HMI.ReferenceGroups.SingleOrDefault((ReferenceGroup rf) => rf.Name == "ExternalPrograms").Features.Attributes.SingleOrDefault((Attrib at) => at.Name == "NewFormatProtecFich").Value.ToString());
                    }

                    // The conversion runs through the application dispatcher, and the delegate
                    // writes its result into the captured ret.
                    GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                    {
                        ret = CYMEMEX_HMI_ImgMngr.ToBMPFile(ImageName, pathFolder, upperFlg, newconsole);
                    });
                }
                else
                {
                    ret = iniName;
                }

                if (ret != "??")
                {
                    // Raster sources also get an SVG companion, named by replacing the last three
                    // characters of iniName. For example, "LOGO.BMP" gives "LOGO.svg". The
                    // returned name then becomes that SVG name, whether it already existed or was
                    // just generated.
                    if (ImageName.ToUpper().EndsWith(".BMP") || ImageName.ToUpper().EndsWith(".JPG") || ImageName.ToUpper().EndsWith(".PNG") || ImageName.ToUpper().EndsWith(".GIF"))
                    {
                        string sname = iniName.Substring(0, iniName.Length - 3) + "svg";
                        if (!File.Exists(pathFolder + "\\" + sname))
                        {
                            GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                            {
                                ret = CYMEMEX_HMI_ImgMngr.SaveBMPFile2SVGFile(ImageName, pathFolder + "\\");
                            });
                        }
                        else
                        {
                            ret = sname;
                        }
                    }

                    // Catalog SVG references have no existence check, so they are regenerated on
                    // every call and their result overrides any earlier name.
                    if (ImageName.Contains("SVG:Catalog"))
                    {
                        GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                        {
                            ret = SVGManager.ToSVGFile(ImageName, pathFolder + "\\", upperFlg);
                        });
                    }
                }

                return (!(ret != "??")) ? RESULT_FAIL : ret;
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the image reference and the upper-case flag, and the
                // method reports failure through RESULT_FAIL and UltimaOperFuncOK.
                AñadeAListaAvisosDeveloper("CopyImageOnImageFolder - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nImage <" + ImageName + "> flag:" + upperFlg, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }
        //!-------------------------------------------------------------------

        //!-------------------------------------------------------------------
        //!@brief Method that identifies the position of a container among others of the same type
        //!@param[in] stereotype Stereotype of the container (if it is an empty string, container identification is not considered)
        //!@param[in] Element    Container object (derived from DataUnit)
        //!@return Integer indicating its position or an empty string if it cannot be determined
        //!-------------------------------------------------------------------
        private string GetPositionInBrothersSameKind(string stereotype, IICFElement Element)
        {
            try
            {
                IEnumerable<DataUnit> lElems = null;
                // A non-empty stereotype narrows the siblings to that stereotype; an empty one
                // keeps all children of the parent. If Element is not a DataUnit, the cast yields
                // null and the catch returns "".
                lElems = ((!string.IsNullOrEmpty(stereotype)) ? (Element as DataUnit).Parent.getAllChildren.Where((DataUnit att) => att.Stereotype == stereotype) : (Element as DataUnit).Parent.getAllChildren);
                int elemCount = lElems.Count();
                int num = 0;
                // Only siblings with the exact same runtime type as Element are counted, and only
                // those that come before it. For example, with siblings A(X), B(Y), C(X), D(X) and
                // Element D, A and C are counted, giving "2". If Element is not among them, the
                // result is the number of same-type siblings.
                for (int i = 0; i < elemCount; i++)
                {
                    if (lElems.ElementAt(i).GetType() == Element.GetType())
                    {
                        if (lElems.ElementAt(i).Equals(Element))
                        {
                            break;
                        }

                        num++;
                    }
                }

                return num.ToString();
            }
            catch (Exception ex)
            {
                // On an exception the result is an empty string and UltimaOperFuncOK is cleared,
                // so callers must handle "" as well as a number.
                AñadeAListaAvisosDeveloper("GetPositionBetweenBrothersSameKind - Exception : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }
        //!-------------------------------------------------------------------
    }
}

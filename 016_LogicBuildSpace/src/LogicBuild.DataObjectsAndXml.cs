/*
 * Runs the build-script operations that place HMI data objects on SVG pages, drive
 * programmable-logic build and import, and read or write the XML document held in fileXML. Each
 * Haz method first passes its raw argument text through EntreParent and splits it into fields. It
 * then resolves element references against IED_compilandose with GetIICFElementFromString and
 * hands the work to HMIDataObjMngr, fileXML or a logic generator. Failures are logged with
 * AñadeAListaAvisosDeveloper and often also clear the shared UltimaOperFuncOK flag. Callers get
 * RESULT_OK, RESULT_FAIL, an error message, or a value string such as "true" or a count.
 */
using Microsoft.Practices.Prism.Modularity;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.Infrastructure.ExtensionMethods;



using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.Services;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Fields d[0] and d[1] name the data object and its parent SVG, and d[2] to d[10] give the
        /// first box's x, y, width, height, font size, text x, text y, fill and stroke. With more
        /// than 11 fields, d[11] to d[21] add a payload SVG, a second box in the same layout and
        /// the page, and d[22] may supply a link suffix. Any exception from indexing, casting or
        /// parsing is caught below and turns into RESULT_FAIL with UltimaOperFuncOK cleared.
        /// </summary>
        private string HazInsertDataObjectIntoPage(string s)
        {
            string result = RESULT_OK;
            IICFElement parentSVG;
            IICFElement payLoadObjSVG = null;

            graphPos gPosCB = null;
            graphPos gPosHMIData = null;

            // Stays 1 when the optional second block of fields is absent.
            int Page = 1;

            // The stripped text replaces s, so the catch block logs the argument without its
            // enclosing parentheses.
            s = EntreParent(s);
            try
            {
                string[] d = TextOperators.SplitCSV(s);
                IICFElement dataObj = GetIICFElementFromString(d[0].Trim(), IED_compilandose);
                parentSVG = GetIICFElementFromString(d[1].Trim(), IED_compilandose);
                // Each numeric field goes through ObtValor with index 0 before ParseaNumero
                // converts it to a double.
                double cbx = TextOperators.ParseaNumero(ObtValor(d[2], 0));
                double cby = TextOperators.ParseaNumero(ObtValor(d[3], 0));
                double cbw = TextOperators.ParseaNumero(ObtValor(d[4], 0));
                double cbh = TextOperators.ParseaNumero(ObtValor(d[5], 0));
                double cbfs = TextOperators.ParseaNumero(ObtValor(d[6], 0));
                double cbTextX = TextOperators.ParseaNumero(ObtValor(d[7], 0));
                double cbTextY = TextOperators.ParseaNumero(ObtValor(d[8], 0));
                string cbFillColor = ObtValor(d[9], 0);
                string cbStrokeColor = ObtValor(d[10], 0);
                // Both colours are passed through HazDecToRGB after ObtValor, so the second
                // graphPos below is built from converted colours as well.
                cbFillColor = HazDecToRGB(cbFillColor);
                cbStrokeColor = HazDecToRGB(cbStrokeColor);
                gPosCB = new graphPos(cbx, cby, cbw, cbh, cbfs, cbTextX, cbTextY, cbFillColor, cbStrokeColor);

                // Once this block is entered, d[21] is always read, so the list needs at least 22
                // fields. With fewer, the IndexOutOfRangeException lands in the catch and the
                // method returns RESULT_FAIL.
                if (d.Length > 11)
                {
                    string linkedId = "";
                    // If dataObj is not a DataUnit, the as-cast yields null and reading Stereotype
                    // throws, which the catch turns into RESULT_FAIL.
                    var sourcesubtype = (dataObj as Cymemex.Common.ICFDataManager.Models.DataUnit).Stereotype.Trim();
                    // Only the exact stereotype tBUSBARREF or any stereotype containing tBUTTON
                    // gets a linkedID; every other object skips straight to the payload fields.
                    if (sourcesubtype.Equals("tBUSBARREF")
                        
                        || sourcesubtype.Contains("tBUTTON"))
                    {
                        // The switch picks the path prefix, and the suffix from d[22] plus a
                        // closing % is appended afterwards. For example, tBUTTONLed with
                        // ObtValor(d[22],0) giving 7 yields "%$.HMI.Panels.HMI_SCR_7%".
                        switch(sourcesubtype)
                        {
                            case "tBUTTONSld":
                            case "tBUTTONFromSldToSld":
                                linkedId = "%$.HMI.SLDsList.HMI_BLK_";
                                break;
                            case "tBUSBARREF":
                                // The bus-bar path embeds the id of the parent SVG's own parent
                                // and the parent SVG's id, and ends with a dot before the suffix.
                                linkedId = "%$.HMI.SLDsList." + parentSVG.Parent.Id + "." + parentSVG.Id + ".";
                                break;
                            case "tBUTTONLed":
                                linkedId = "%$.HMI.Panels.HMI_SCR_";
                                break;
                            // Covers tBUTTON stereotypes not listed above; they use the parent
                            // SVG's parent id with an HMI_SCR_ prefix.
                            default:
                                linkedId = "%$.HMI.SLDsList." + parentSVG.Parent.Id + ".HMI_SCR_";
                                break;
                        }
                        linkedId += ObtValor(d[22], 0) + "%";
                        // The assembled linkedId is written into the object's linkedID attribute
                        // through SetAttribValueByName on the HMIDataObject cast.
                        if ((dataObj.getAllChildren.OfType<Cymemex.Common.ICFDataManager.Models.Attrib>()
                            .Where(att => att.Name == Constants.TagAttrib_linkedID)) !=null)
                        {
                            (dataObj as Cymemex.Common.ICFDataManager.Models.HMIDataObject).SetAttribValueByName(Cymemex.Common.ResourceLibrary.Constants.TagAttrib_linkedID, linkedId);
                        }
                    }


                    // The payload SVG and its box come from d[11] to d[20], using the same field
                    // order as the first box.
                    payLoadObjSVG = GetIICFElementFromString(d[11].Trim(), IED_compilandose);
                    double hdx = TextOperators.ParseaNumero(ObtValor(d[12], 0));
                    double hdy = TextOperators.ParseaNumero(ObtValor(d[13], 0));
                    double hdw = TextOperators.ParseaNumero(ObtValor(d[14], 0));
                    double hdh = TextOperators.ParseaNumero(ObtValor(d[15], 0));
                    double hdfs = TextOperators.ParseaNumero(ObtValor(d[16], 0));
                    double hdTextX = TextOperators.ParseaNumero(ObtValor(d[17], 0));
                    double hdTextY = TextOperators.ParseaNumero(ObtValor(d[18], 0));
                    string hdFillColor = ObtValor(d[19], 0);
                    string hdStrokeColor = ObtValor(d[20], 0);
                    hdFillColor = HazDecToRGB(hdFillColor);
                    hdStrokeColor = HazDecToRGB(hdStrokeColor);
                    gPosHMIData = new graphPos(hdx, hdy, hdw, hdh, hdfs, hdTextX, hdTextY, hdFillColor, hdStrokeColor);

                    // The parsed page number is truncated by the int cast, so 2.9 becomes page 2.
                    Page = (int)TextOperators.ParseaNumero(ObtValor(d[21], 0));
                }
                string warning = string.Empty;
                // When there is no second block, payLoadObjSVG and gPosHMIData are passed as null
                // and Page as 1. The manager reports non-fatal problems through the ref warning.
                HMIDataObjMngr.InsertDataObjectIntoPage((HMIDataObject)dataObj, (SVG)parentSVG, (SVG)payLoadObjSVG,
                    gPosCB, gPosHMIData, Page, ref warning);
                // A warning is shown to the user as AVISO, but the method still returns RESULT_OK.
                if (!string.IsNullOrEmpty(warning))
                {
                    AñadeAvisoUsuario(warning, "AVISO");
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazInsertDataObjectIntoPage - No se ha podido insertar el objeto en la página. Expresion : " + s + "." + e.Message, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return result;
        }

        /// <summary>
        /// Fields are d[0] source HMIDataObject, d[1] destination SVG, d[2] and d[3] position, and
        /// d[4] stereotype. This method has no try block, so a short field list or a non-numeric
        /// position throws out to the caller.
        /// </summary>
        private string HazAddDataObjectToSVG(string s)
        {
            IICFElement dataObj = null;
            IICFElement svg = null;
            string result = RESULT_OK;

            s = EntreParent(s);
            string[] d = TextOperators.SplitCSV(s);

            string s_sourceId = d[0].Trim();
            string d_destId = d[1].Trim();
            string xPos = d[2].Trim();
            string yPos = d[3].Trim();
            string stereotype = d[4].Trim();

            // The SVG is resolved before the data object. A reference to an element of another
            // type yields null through the as-cast and is reported as a missing parent.
            svg = GetIICFElementFromString(d_destId, IED_compilandose) as Cymemex.Common.ICFDataManager.Models.SVG;
            if (svg == null)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazAddDataObjectToSVG - No se encuentra el padre (SVG) donde añadir el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            dataObj = GetIICFElementFromString(s_sourceId, IED_compilandose) as Cymemex.Common.ICFDataManager.Models.HMIDataObject;
            if (dataObj == null)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazAddDataObjectToSVG - No se encuentra el objeto HMIDataObject. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }

            // "Text" inserts on any page. "Image" and every other stereotype insert only on
            // ScadaPage, ScadaPage_L or ScadaPage_P, and on other page types nothing is inserted
            // but RESULT_OK is still returned.
            switch (stereotype)
            {
                case "Text":
                    if (!HMIDataObjMngr.InsertTextDataObjectIntoSVG((Cymemex.Common.ICFDataManager.Models.HMIDataObject)dataObj, (Cymemex.Common.ICFDataManager.Models.SVG)svg, Convert.ToDouble(xPos), Convert.ToDouble(yPos)))
                    {
                        // A failed insert is only logged, UltimaOperFuncOK is left as it was, and
                        // the method still returns RESULT_OK.
                        AñadeAListaAvisosDeveloper("LogicBuild - HazAddDataObjectToSVG - Error processing text <" + s + ">", ERROR, CurrentBuildElement.Linea);
                    }
                    break;

                case "Image":
                    Constants.PageSubType elementPageType;
                    // GetPageSubtype maps the SVG's _screenType to a page subtype, and that
                    // subtype decides whether an image may be placed.
                    elementPageType = CYMEMEX_HMI.GetPageSubtype(((SVG)svg)._screenType);

                    if ((elementPageType == Constants.PageSubType.ScadaPage) || (elementPageType == Constants.PageSubType.ScadaPage_L) || (elementPageType == Constants.PageSubType.ScadaPage_P))
                    {
                        if (!HMIDataObjMngr.InsertImageDataObjectIntoSVG((Cymemex.Common.ICFDataManager.Models.HMIDataObject)dataObj, (Cymemex.Common.ICFDataManager.Models.SVG)svg, Convert.ToDouble(xPos), Convert.ToDouble(yPos)))
                        {
                            AñadeAListaAvisosDeveloper("LogicBuild - HazAddDataObjectToSVG - Error processing image <" + s + ">", ERROR, CurrentBuildElement.Linea);
                        }
                    }
                    break;

                // Other stereotypes follow the same rule as the Image branch and differ only in
                // the logged text.
                default:
                    elementPageType = CYMEMEX_HMI.GetPageSubtype(((SVG)svg)._screenType);

                    if ((elementPageType == Constants.PageSubType.ScadaPage) || (elementPageType == Constants.PageSubType.ScadaPage_L) || (elementPageType == Constants.PageSubType.ScadaPage_P))
                    {
                        if (!HMIDataObjMngr.InsertImageDataObjectIntoSVG((Cymemex.Common.ICFDataManager.Models.HMIDataObject)dataObj, (Cymemex.Common.ICFDataManager.Models.SVG)svg, Convert.ToDouble(xPos), Convert.ToDouble(yPos)))
                        {
                            AñadeAListaAvisosDeveloper("LogicBuild - HazAddDataObjectToSVG - Error processing default <" + s + ">", ERROR, CurrentBuildElement.Linea);
                        }
                    }
                    break;
            }

            return result;
        }

        // esta es la operación para añadir imageDataObjectos en el fondo de la pagina #AddImageDataObjectToSVG(parent*{0}*image*{1}*posx*100*posy*100)#
        private string HazAddImageDataObjectToSVG(string s)
        {
            // Unlike HazAddDataObjectToSVG, the data object is resolved before the SVG, and all
            // work sits in a try block, so bad positions or missing fields return RESULT_FAIL
            // instead of throwing.
            IICFElement dataObj = null;
            IICFElement svg = null;
            string result = RESULT_OK;

            s = EntreParent(s);
            string[] d = TextOperators.SplitCSV(s);

            string s_sourceId = d[0].Trim();
            string d_destId = d[1].Trim();
            string xPos = d[2].Trim();
            string yPos = d[3].Trim();
            bool base64 = false;
            // The optional fifth field is trimmed and lower-cased, so " Base " sets the flag,
            // while any other value or an absent field leaves it false.
            if (d.Length > 4 && d[4].Trim().ToLower().Equals("base")) base64 = true;
            try
            {
                dataObj = GetIICFElementFromString(s_sourceId, IED_compilandose) as Cymemex.Common.ICFDataManager.Models.HMIDataObject;
                if (dataObj == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddImageDataObjectToSVG - No se encuentra el objeto HMIDataObject. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                // Añadir el dataobject a un elemento SVG
                svg = GetIICFElementFromString(d_destId, IED_compilandose) as Cymemex.Common.ICFDataManager.Models.SVG;
                if (svg == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddImageDataObjectToSVG - No se encuentra el padre (SVG) donde añadir el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                // Admite todo tipo de base y se podrá marcar la imagen como base
                if (!HMIDataObjMngr.InsertImageDataObjectIntoSVG((Cymemex.Common.ICFDataManager.Models.HMIDataObject)dataObj, (Cymemex.Common.ICFDataManager.Models.SVG)svg, Convert.ToDouble(xPos), Convert.ToDouble(yPos), base64))
                {
                    // An insert that reports false is only logged, and the method still returns
                    // RESULT_OK.
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddImageDataObjectToSVG - Error processing <" + s + ">", ERROR, CurrentBuildElement.Linea);
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazAddImageDataObjectToSVG -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return result;
        }


        /// <summary>
        /// BuildLogic returns an error text, and an empty string means success. That text is
        /// returned as it is rather than RESULT_FAIL, and it also sets UltimaOperFuncOK.
        /// </summary>
        private string HazBuildStratonLogic()
        {
            string errorMessage = ProgrammableLogicModule.ProgrammableLogicModule.BuildLogic(IED_compilandose.ProgrammableLogic);
            UltimaOperFuncOK = (errorMessage == string.Empty);
            return errorMessage;
        }

        /// <summary>
        /// ModoLog 1 passes BloqueInfosGlobal to the generator, while any other mode passes null.
        /// The generated bytes are written into FlujoBytesTrabajo by ref.
        /// </summary>
        private string HazBuildRelayProgLogic()
        {
            bool LBresult = false;
            if (this.ModoLog == 1)
                LBresult = LogicMinolio.GenerateLogicBinFile(this.IED_compilandose.ProgrammableLogic, ref this.FlujoBytesTrabajo, diccos, BloqueInfosGlobal);
            else
                LBresult = LogicMinolio.GenerateLogicBinFile(this.IED_compilandose.ProgrammableLogic, ref this.FlujoBytesTrabajo, diccos, null);
            // The same boolean sets both ExportacionPerfecta and UltimaOperFuncOK. Success returns
            // an empty string rather than RESULT_OK.
            this.ExportacionPerfecta = this.UltimaOperFuncOK = LBresult;
            if (LBresult)
                return "";
            else
                return RESULT_FAIL;
        }

        /// <summary>
        /// UltimaOperFuncOK is passed by ref, so the generator itself sets the shared flag, and its
        /// message is returned unchanged.
        /// </summary>
        private string HazGeneraLogicaCod()
        {
            string errorMessage = LogicCOD.GenerateFileLogicaCod(IED_compilandose.ProgrammableLogic, ref UltimaOperFuncOK);
            return errorMessage;
        }

        /// <summary>
        /// Imports from fileCOD into the programmable logic. Every returned error line is joined
        /// with newlines, starting on a new line, into one user message of type ERROR.
        /// </summary>
        private string HazImportaLogicaCod()
        {
            List<string> errorLog = LogicCOD.ImportFileLogicaCod(IED_compilandose.ProgrammableLogic, fileCOD);
            if (errorLog.Any())
            {
                AñadeAvisoUsuario(Environment.NewLine + string.Join(Environment.NewLine, errorLog), "ERROR");
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return "";
        }

        /// <summary>
        /// ImportFromCFP reads importDataSet under the label "Importado", and a null or empty
        /// result means success.
        /// </summary>
        private string HazImportaLogicaMinolio()
        {
            string LBresult = "";
            LBresult = LogicMinolio.ImportFromCFP(IED_compilandose.ProgrammableLogic, this.importDataSet, "Importado");
            if (string.IsNullOrEmpty(LBresult))
                return "";
            else
            {
                UltimaOperFuncOK = false;
                AñadeAListaAvisosDeveloper("LogicBuild - HazImportaLogicaMinolio " + LBresult, ERROR);
                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// Saves to the path inside the parentheses and returns that path whether or not the save
        /// worked. A failure is only logged and does not touch UltimaOperFuncOK.
        /// </summary>
        private string HazSaveXmlDocumentToFile(string s)
        {
            string res = EntreParent(s);

            try
            {
                fileXML.SaveToFile(res);
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("Build XML - SaveXmlDocumentToFile Unable to save data to " + res + " " + e.Message, ERROR);
            }

            return res;
        }
        /// <summary>
        /// Calls SaveToBuffer with no arguments, and the stripped argument text is returned
        /// unchanged. An exception is logged without affecting UltimaOperFuncOK.
        /// </summary>
        private string HazSaveXmlDocumentToFileWithSettings(string s)
        {
            string res = EntreParent(s);

            try
            {
                fileXML.SaveToBuffer();
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("Build XML - HazSaveXmlDocumentToFileWithSettings Unable to save data to buffer " + e.Message, ERROR);
            }

            return res;
        }
        /// <summary>
        /// Exactly three fields are required, and each goes through ObtValor before reaching
        /// SetXMLAttributeValue. The result is always an empty string, and a wrong count is only
        /// logged.
        /// </summary>
        private string HazSetValueInXmlAttribute(string s)
        {
            s = EntreParent(s);
            string result = string.Empty;

            // These XML operations split with SpecialSplitCSVParam, not with the
            // TextOperators.SplitCSV used by the data-object operations.
            string[] d = s.SpecialSplitCSVParam();
            // El numero de parámetros debe ser 3
            if (d.Count() == 3)
            {
                fileXML.SetXMLAttributeValue(ObtValor(d[0], 0), ObtValor(d[1], 0), ObtValor(d[2], 0));
            }
            else
            {
                AñadeAListaAvisosDeveloper("Build XML - HazSetValueInXmlAttribute Incorrect number of parameters, 3 parameters expected", ERROR);
            }
            return result;
        }

        /// <summary>
        /// Needs exactly two fields, both resolved through ObtValor. It always returns an empty
        /// string, and a wrong count is only logged.
        /// </summary>
        private string HazSetXMLElementValue(string s)
        {
            s = EntreParent(s);
            string result = string.Empty;

            string[] d = s.SpecialSplitCSVParam();
            if (d.Count() == 2)
            {
                fileXML.SetXMLElementValue(ObtValor(d[0], 0), ObtValor(d[1], 0));
            }
            else
            {
                AñadeAListaAvisosDeveloper("Build XML - HazSetXMLElementValue Incorrect number of parameters, 2 parameters expected", ERROR);
            }
            return result;
        }

        /// <summary>
        /// The single field is passed raw, without ObtValor. A null result or a wrong count yields
        /// an empty string.
        /// </summary>
        private string HazGetXMLElementValue(string s)
        {
            s = EntreParent(s);

            string resultElement = string.Empty;

            string[] d = s.SpecialSplitCSVParam();
            if (d.Count() == 1)
            {
                fileXML.GetXMLElementValue(d[0], out resultElement);
            }
            else
            {
                AñadeAListaAvisosDeveloper("Build XML - HazGetXMLElementValue Incorrect number of parameters, 1 parameters expected", ERROR);
            }

            if (resultElement == null) resultElement = "";
            return resultElement;
        }

        /// <summary>
        /// Both fields are passed raw, without ObtValor, and the value produced by
        /// GetXMLAttributeValue is returned.
        /// </summary>
        private string HazGetXMLAttributeValue(string s)
        {
            s = EntreParent(s);

            string attributeValue = string.Empty;

            string[] d = s.SpecialSplitCSVParam();
            if (d.Count() == 2)
            {
                fileXML.GetXMLAttributeValue(d[0], d[1], out attributeValue);
            }
            else
            {
                AñadeAListaAvisosDeveloper("Build XML - HazGetXMLAttributeValue Incorrect number of parameters, 3 parameters expected", ERROR);
            }
            return attributeValue;
        }

        /// <summary>
        /// Returns the text "true" only when exactly one field is given and GetXMLElement finds a
        /// node. Otherwise it returns "false".
        /// </summary>
        private string HazExistsXMLElement(string s)
        {
            s = EntreParent(s);
            XElement node;
            string[] d = s.SpecialSplitCSVParam();
            if (d.Count() == 1)
            {
                node = fileXML.GetXMLElement(d[0]);
                if (node != null)
                    return "true";
            }
            else
            {
                AñadeAListaAvisosDeveloper("Build XML - HazExistsXMLElement Incorrect number of parameters, 1 parameter expected", ERROR);
            }
            return "false";
        }

        /// <summary>
        /// The whole stripped text is passed as one selector without splitting. The method returns
        /// "true" for a non-empty result and an empty string otherwise.
        /// </summary>
        private string HazSelectXElement(string s)
        {
            s = EntreParent(s);
            if (string.IsNullOrEmpty(fileXML.SelectXElement(s)))
                return string.Empty;
            else
                return "true";
        }

        /// <summary>
        /// Passes the trimmed text unsplit and returns whatever SelectXElements produces.
        /// </summary>
        private string HazSelectXElements(string s)
        {
            s = EntreParent(s);
            return fileXML.SelectXElements(s.Trim());
        }

        /// <summary>
        /// d[0] is converted to UInt16, so it must be a whole number from 0 to 65535 or Convert
        /// throws. d[1] is passed trimmed.
        /// </summary>
        private string HazSelectXElementId(string s)
        {
            s = EntreParent(s);
            string[] d = s.SpecialSplitCSVParam();
            return fileXML.SelectXElementId(Convert.ToUInt16(d[0]), d[1].Trim());
        }

        /// <summary>
        /// d[0] and d[1] are passed trimmed to CreateXElement, and any later fields form the
        /// attribute text. The method returns "true" or "false" as text, and any exception also
        /// yields "false" with UltimaOperFuncOK cleared.
        /// </summary>
        private string HazCreateXElement(string s)
        {
            try
            {
                string attribs = string.Empty;
                s = EntreParent(s);
                string response = string.Empty;
                string[] d = s.SpecialSplitCSVParam();
                // The splitter cut the attribute text at commas, so fields from d[2] on are
                // rejoined with commas. For example, [p, n, "a='1'", "b"] gives attribs "a='1',b".
                if (d.Count() > 3)
                {
                    attribs = d[2].Trim();
                    for (int i = 3; i < d.Count(); i++)
                    {
                        attribs = attribs + "," + d[i].Trim();
                    }
                }
                if (d.Count() == 3)
                {
                    attribs = d[2].Trim();
                }
                if (d.Count() >= 3)
                {
                    // Attributes are separated by ';' and each one is name=value. For example,
                    // "id='5';name='A'" becomes the pairs (id, 5) and (name, A).
                    string[] cadenatemp = attribs.Split(';');
                    int numerodeatributos = cadenatemp.Count();
                    int index = 0;

                    string[,] attribsxmlResolved = new string[numerodeatributos, 2];
                    cadenatemp.ForEach(at =>
                    {
                        // An entry with no '=' gives -1 here, so Substring throws. The catch then
                        // returns "false".
                        int posIgual = at.IndexOf("=");
                        string campo = at.Substring(0, posIgual);
                        // Every single quote in the value is removed, not only the surrounding
                        // ones.
                        string valor = at.Substring(posIgual + 1).Replace("'", "");
                        if (valor.Contains(BuildMetaVar.strStartMetavar))
                        {
                            // Values containing the metavariable start marker are resolved before
                            // the element is created.
                            valor = BuildMetaVar.ResolveMetaVars(valor, true);
                        }
                        attribsxmlResolved[index, 0] = campo;
                        attribsxmlResolved[index, 1] = valor;
                        index++;
                    }
                    );

                    response = fileXML.CreateXElement(d[0].Trim(), d[1].Trim(), attribsxmlResolved);
                }
                else
                {
                    // With fewer than three fields, the element is created without attributes.
                    response = fileXML.CreateXElement(d[0].Trim(), d[1].Trim());
                }
                if (string.IsNullOrEmpty(response))
                {
                    return "false";
                }
                return "true";
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazCreateXElement -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "false";
            }
        }

        /// <summary>
        /// Fields are d[0] class name, d[1] stereotype filter, d[2] parent, and an optional d[3]
        /// value. There is no try block, so an unresolved parent throws a NullReferenceException to
        /// the caller.
        /// </summary>
        private string HazGetNumberOfElements(string s)
        {
            s = EntreParent(s);
            string[] d = s.SpecialSplitCSVParam();

            // d[0] => clase (ej. SignalRef)
            // d[1] => filtro => por la propiedad Stereotype
            // d[2] => padre
            // d[3] => valor a filtrar. === ES OPCIONAL
            string ClaseNamespace = "Cymemex.Common.ICFDataManager.Models." + d[0].Trim(); // clase (ej. SignalRef)
            // filtro => por la propiedad Stereotype
            string elem_stereo = d[1].Trim(); // filtro => por la propiedad

            // The class name is qualified with the Models namespace and assembly, and a name that
            // does not resolve leaves elem_type null.
            Type elem_type = null;
            List<DataUnit> elem_list = null;
            int numberOfElements = 0;

            // A parent that is not a DataUnit yields null through the as-cast.
            DataUnit padreElemento = GetIICFElementFromString(d[2], IED_compilandose) as Cymemex.Common.ICFDataManager.Models.DataUnit;  // padre

            elem_type = Type.GetType(ClaseNamespace + ",Cymemex.Common.ICFDataManager");
            if (d.Length > 3)
            {
                string elem_value = d[3];
                elem_value = ObtValor(elem_value, 0);
                // A value wrapped in '#' at both ends is first evaluated as a Zpath expression.
                if (elem_value.StartsAndEndsWith("#"))
                    elem_value = ZpathOperators.ZpathObtResultado(elem_value);
                // With a value given, only Attrib descendants are counted. They must have a
                // stereotype containing d[1] and a Value whose string form equals the resolved
                // value.
                var list_sas2 = padreElemento.GetAllChildrenDeep().OfType<Attrib>()
                                    .Where(el => el.Stereotype != null &&
                                        el.Stereotype.Contains(elem_stereo) &&
                                        el.Value.ToString() == elem_value);

                if (list_sas2 != null) elem_list = list_sas2.Cast<DataUnit>().ToList();
            }
            else
            {
                // Without a value, a descendant counts when its stereotype contains d[1] and its
                // runtime type equals elem_type exactly, so subclasses are not counted. The Cast
                // throws if any descendant is not a DataUnit.
                var list_sas3 = padreElemento.GetAllChildrenDeep().Cast<DataUnit>()
                                .Where(el => el.Stereotype != null && el.Stereotype.Contains(elem_stereo) &&
                                (el.GetType() == elem_type));

                if (list_sas3.Count() > 0) elem_list = list_sas3.ToList();
            }

            if (elem_list != null) numberOfElements = elem_list.Count();

            // The count is returned as text, and no matches gives "0".
            return numberOfElements.ToString();
        }

        // Devuelve el número de valores distintos que contiene el atributo para un grupo de elementos:
        // Example: [2]<#SVGOBJ OID= 39#><#ATTRIB I=0><#ATTDEF OID= 43#><#ATTVALUE 'PolarityAbove'#></#ATTRIB></#SVGOBJ><#SVGOBJ OID= 40#><#ATTRIB I=0><#ATTDEF OID= 43#><#ATTVALUE 'ic_alarm'#></#ATTRIB></#SVGOBJ>#GetNumberOfElementsWithDifValue(LLista,valorAtributo)#
        // [LLista] -> $ChildrenOf(Stereotype=cHMILIGHTS,$ExtRef(oid=9::LID=DATUFG51S Panel de datos::NAM=DATUFG51S_CT_Panel_de_datos::STY=SCADAPANEL::TYP="SCR"::PS=15::NCO=1::REF=SCRCLG31_SCRCLG32_DATUFG51S::I="T":::))[1]
        // [valorAtributo] -> Name=AC_Color
        private string HazGetNumberOfElementsWithDifValue(string s)
        {
            // d[1] goes through ObtValor to give the attribute name matched against Attrib.Name,
            // and d[0] is either a $RefList expression or a single element reference. If A holds
            // Red and Blue and B holds Blue, the result is 2. Any exception returns RESULT_FAIL
            // with UltimaOperFuncOK cleared.
            s = EntreParent(s);
            int count = 0;
            List<string> list_of_values = null;
            // d[0] => Listado de Handles
            // d[1] => Filtro por Attrib XXX (Name)
            try
            {
                string[] d = s.SpecialSplitCSVParam();
                string AttribName = ObtValor(d[1], 0);
                if (d[0].StartsWith("$RefList"))
                {
                    HashSet<string> aux_values = new HashSet<string>();
                    List<IICFElement> handlelist = GetIICFElementListFromString(d[0], IED_compilandose).ToList();
                    // An empty reference list leaves count at 0.
                    if (handlelist.Any())
                    {
                        // Only the exact type of the first element decides the branch. An Attrib
                        // there makes the whole list be treated as attributes, whose distinct
                        // _value entries are counted.
                        if (handlelist.ElementAt(0).GetType() == typeof(Attrib))    //"$RefList(*Lista)"
                        {
                            list_of_values = handlelist.Where(el => (el as DataUnit).Name == AttribName).Select(val => (val as Attrib)._value).Distinct().ToList();
                            count = list_of_values.Count();
                        }
                        else    //"$RefList(SCRCLG31_SCRCLG32_DATUFG51S::I=T)"
                        {
                            // Each element's deep Attrib descendants with the requested name are
                            // gathered into one HashSet, so a value found under several elements
                            // counts once.
                            foreach (IICFElement elementInColumn in handlelist)
                            {
                                var aux = (elementInColumn as DataUnit).GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == AttribName).Select(val => val._value).Distinct().ToList();
                                if (aux != null)
                                    foreach (string value in aux)
                                    {
                                        aux_values.Add(value);
                                    }
                            }
                            count = aux_values.Count();
                        }
                    }
                }
                else
                {
                    // For a single element, the distinct values among all its deep descendant
                    // attributes with the requested name are counted.
                    list_of_values = (GetIICFElementFromString(d[0], IED_compilandose) as DataUnit).GetAllChildrenDeep().OfType<Attrib>()
                                        .Where(at => at.Name == AttribName).Select(val => val._value).Distinct().ToList();
                    if (list_of_values != null) count = list_of_values.Count();
                }

            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazGetListOfElementsWithAttribValue -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return count.ToString();
        }

    }





}

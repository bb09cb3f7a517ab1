/*
 * Implements built-in functions of the LogicBuild script interpreter. Most take the raw argument
 * text, strip the outer parentheses with EntreParent, resolve each argument with ObtValor or a
 * ZPath query against IED_compilandose, and return the result as a string. The CFG-reading
 * functions share the single fileCFG reader, so their results depend on where earlier calls left
 * it, and HazModifyCFGFileToRead replaces the file underneath them. The SLD functions create HMI
 * objects under SVG pages through SVGManager and HMIDataObjMngr, and return the new object's
 * absolute ZPath. On failure they log a developer or user warning, set UltimaOperFuncOK to false
 * and return RESULT_FAIL or a sentinel string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.CentralError;
using static Cymemex.Common.ResourceLibrary.Constants;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

namespace LogicBuildSpace
{
    public partial class LogicBuild: IModule
    {
        #region HMI
        /// <summary>
        /// Returns, as a string, the index of the last element whose Link attribute is non-empty,
        /// after sorting the ZPath results by Order, or "-1" when nothing matches or nothing is
        /// linked. The index is a position in the sorted sequence, not the Order value: with Orders
        /// 3, 1, 2 and links on Orders 1 and 2, the sorted positions are 0, 1, 2 and the result is
        /// "1".
        /// </summary>
        private string HazHMIGetLastDefinedPanel(string s)
        {
            s = EntreParent(s);

            // The argument is a ZPath expression evaluated over the element tree being compiled.
            IEnumerable<IICFElement> hmis = ZpathOperators.ZPathEvaluate(s, IED_compilandose);

            if (hmis == null || hmis.Count() == 0)
            {
                return "-1";
            }

            // Every index below refers to this Order-sorted sequence, not to the order in which
            // the ZPath results came back.
            var lhmis = hmis.OrderBy(hmi => hmi.Order);

            int iReturn = -1;

            for (int i = 0; i < lhmis.Count(); i++)
            {
                HMIDataObject hmi = (HMIDataObject)lhmis.ElementAt(i);
                // Reads the Link attribute relative to the current HMI object; both null and ""
                // count as an undefined panel.
                string link = ZpathOperators.ZpathObtResultado("#./Attrib[@name='Link']#", hmi);
                if (link !=null && link.Length >0)
                {
                  // Keeps overwriting the index, so the value that survives the loop belongs to
                  // the highest linked position.
                  iReturn = i;
                }
             
            }

            return iReturn.ToString()??"";


        }

        /// <summary>
        /// Same ZPath and sort as HazHMIGetLastDefinedPanel, but returns at the first linked
        /// position. In the example above (Orders 3, 1, 2 with links on 1 and 2) it returns "0".
        /// </summary>
        private string HazHMIGetFirstDefinedPanel(string s)
        {
            s = EntreParent(s);

            IEnumerable<IICFElement> hmis = ZpathOperators.ZPathEvaluate(s, IED_compilandose);

            if (hmis == null || hmis.Count() == 0)
            {
                return "-1";
            }

            var lhmis = hmis.OrderBy(hmi => hmi.Order);

            int iReturn = -1;

            for (int i = 0; i < lhmis.Count(); i++)
            {
                HMIDataObject hmi = (HMIDataObject)lhmis.ElementAt(i);
                string link = ZpathOperators.ZpathObtResultado("#./Attrib[@name='Link']#", hmi);
                if (link != null && link.Length > 0)
                {
                    // The early return makes this the lowest linked index in Order sort.
                    return i.ToString()??"";
                }

            }

            // Reached only when no element has a Link, so the result is "-1".
            return iReturn.ToString()??"";


        }
        #endregion

        #region Basic Internal Functions

        //Usual
        public string HazRemoveChildrenInObject(string s)
        {
            // Unbalanced parentheses or braces mark a syntax error in the function parameters and
            // return an empty string instead of RESULT_FAIL.
            if (CheckParentesisLlaves(s) == false)
            {
                ErrorSintacticoParamFunc = true;
                UltimaOperFuncOK = false;
                return "";
            }


            try
            {
                // Expects two arguments: an element reference and the stereotype whose
                // direct-or-nested children (per getAllChildren) are removed.
                string[] fnparams = EntreParent(s).SpecialSplitCSVParam(false);

                // With fewer than two arguments, the indexing below throws, and the catch block
                // reports RESULT_FAIL.
                IICFElement icf = GetIICFElementFromString(fnparams[0], IED_compilandose);
                string stereo = ObtValor(fnparams[1], 0);
                IEnumerable<DataUnit> Children = icf.getAllChildren.Where(ch => ch.Stereotype == stereo);

                // ToList takes a snapshot of the matching children, so the lazy Where is fully
                // evaluated before any removal runs.
                Children.ToList().ForEach(ch => { DataOperators.RemoveDataUnit(ch); });
                // Logs the time elapsed on the shared stopwatch under this function's name.
                CYMEMEXRegisterTime.StopAndLog(stopwatch, "RemoveChildrenInObject");
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - RemoveChildrenInObject - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;

            }

            return RESULT_OK;

        }

        //Usual
        private string HazAbortar()
        {
            // Only sets the shared Abortar flag; the literal "true" is the function's return value
            // for the script.
            Abortar = true;
            return "true";
        }

        //Usual
        private string HazGetCFGFileLineNumber()
        {
            // Reports the current line number of the shared CFG reader, so the value depends on
            // the preceding read or jump calls.
            return fileCFG.ObtNumLinea().ToString()??"";
        }

        //Usual
        private string HazGetNumDataInCFGLine()
        {
            // Count of data elements the reader parsed on its current line.
            return fileCFG.numElementsInLine.ToString();

        }

        //Usual
        private string HazReadCFGCommentInLine()
        {
            return fileCFG.GetCommentInLine();
        }

        //Usual
        private string HazReadCFGCommentLineBeforeCurrentData()
        {
            return fileCFG.GetCommentLineBeforeCurrentData();
        }

        /// <summary>
        /// Moves the shared reader to the named section and returns its position, or "-1" when
        /// JumpToSection reports that the section does not exist.
        /// </summary>
        private string HazGoToSection(string s)
        {
            string section = EntreParent(s);
            long position = 0;

            if (!fileCFG.JumpToSection(section, out position))
            {
                position = -1;
            }

            return position.ToString();
        }

        private string HazReadLine()
        {
            // Returns the reader's ReadNextLine text directly, unlike HazReadCFGLine, which goes
            // through ReadLine and string_line.
            return fileCFG.ReadNextLine();
        }

        //Usual
        private string HazReadCFGLine()
        {
            // ReadLine signals success with a bool and leaves the text in string_line. An empty
            // result can mean either an empty line or a failed read, so scripts check
            // HazIsEndOfCFGFile to tell them apart.
            if (fileCFG.ReadLine())
            {
                return fileCFG.string_line;
            }
            else
            {
                return "";
            }
            
        }

        //Usual
        private string HazJumpCFGLine()
        {
            // Same contract as HazReadCFGLine, but advances with ReadAndJumpLine.
            if (fileCFG.ReadAndJumpLine())
            {
                return fileCFG.string_line;
            }
            else
            {
                return "";
            }
            
        }

        //Usual
        private string HazIsEndOfCFGFile()
        {
            // bool.ToString gives "True"/"False"; lowering it yields the "true"/"false" literals
            // used by the other boolean functions here.
            return fileCFG.TerminoFichero().ToString().ToLower()??"";
        }

        //Usual
        private string HazIsNotEndOfCFGFile()
        {
            // Negation of the end-of-file test, in the same lower-case form.
            return (!fileCFG.TerminoFichero()).ToString().ToLower();
        }

        //Usual
        public string HazGetNumberOfLinesInFile(string s)
        {

            string path = EntreParent(s);

            // An empty argument falls back to RutaSalidaCFG as the path to count.
            if (string.IsNullOrEmpty(path))
            {

                path = RutaSalidaCFG;

            }



            try

            {

                // A missing file only warns the user, then falls through to the failure return.
                if (!File.Exists(path))

                {

                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("File") + " " + path + " " + UITextLookupConverter.Traduccion("ErrorMsgNotFound"), null);
                }

                else
                {

                    // File.ReadLines streams the file, so lines are counted without loading the
                    // whole file into memory.
                    int count = File.ReadLines(path).Count();
                    return count.ToString();

                }
          
            }

            catch (Exception ex)

            {

                AñadeAListaAvisosDeveloper("ERROR - GetNumberOfLinesInFile - Exception : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, CurrentBuildElement.Linea);

            }


            // Reached only for a missing file or an exception; it returns "0" and flags the
            // operation as failed.
            UltimaOperFuncOK = false;
            return "0";
        }

        //Usual
        private string HazModifyCFGFileToRead(string s)
        {

            // The argument resolves to a file name relative to RutaSalidaCFG; surrounding
            // whitespace is removed.
            string name = ObtValor(EntreParent(s), 0).Trim();

            //Cerrar el ARCHIVO
            fileCFG.Cierra();

            // The current file was closed just above, so if this open fails no CFG file is open
            // for later reads. Example: name "b.cfg" opens RutaSalidaCFG + "\b.cfg" and returns
            // "b.cfg".
            if (!fileCFG.Abre(RutaSalidaCFG + "\\" + name))
            {
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("UnableToOpenFile") + name, "ERROR");
                UltimaOperFuncOK = false;
                return RESULT_FAIL;

            }

            return name;

        }

        //Usual
        private string HazGetStringMaxLen(string s)
        {
            s = EntreParent(s);
            // Expects two arguments: the text and the maximum length.
            string[] sparams = TextOperators.SplitCSV(s);
            sparams[0] = sparams[0].Trim();
            sparams[1] = sparams[1].Trim();

            string str = ObtValor(sparams[0],0);
            // The cast truncates a fractional length: "3.9" becomes 3.
            int maxlen = (int)TextOperators.ParseaNumero(ObtValor(sparams[1],0));

            // Example: "ABCDEF" with maxlen 3 gives "ABC"; a string already no longer than maxlen
            // is returned unchanged.
            if (str.Length > maxlen)
            {
                return str.Substring(0, maxlen);
            }
            else
            {
                return str;
            }
        }

        //Usual
        private string HazGetStringLen(string s)
        {
            s = EntreParent(s);
            // Returns the length of the resolved value, not of the raw argument text.
            return ObtValor(s,0).Length.ToString();
        }
        
        //Usual
        private string HazIsPercentReference(string s)
        {
            s = EntreParent(s);

            string str = ObtValor(s,0);
            // A single "%" also returns "true", because that one character both starts and ends
            // the string.
            if (str.StartsWith("%") && str.EndsWith("%"))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }
        #endregion
        private string HazToLower(string s)
        {
            s = EntreParent(s);
            s = ObtValor(s,0);
            // string.ToLower with no argument uses the current culture's casing rules, as does
            // ToUpper below.
            return s.ToLower() ;
        }

        private string HazToUpper(string s)
        {
            s = EntreParent(s);
            s = ObtValor(s,0);
            return s.ToUpper();
        }

        #region ADP
        /// <summary>
        /// Adds an SLD diagram to the first element the ZPath argument selects. It returns that
        /// element's absolute path, not a path to the diagram.
        /// </summary>
        private string HazAddNewSLDiagram(string s)
        {
            s = EntreParent(s);

            try
            {
                // Any exception raised here or in AddSLDDiagram, including one from an element
                // that is not a DataUnit, is logged by the catch block and returns RESULT_FAIL.
                IICFElement icf = ZpathOperators.ZPathEvaluateGetFirst(s, IED_compilandose);

                if (SVGManager.AddSLDDiagram((DataUnit)icf, "none", "node") == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewSLDiagram - No se puede crear SLDiagram", ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }
                return ZpathOperators.ZpathObtRutaAbsoluta(icf);
            }

            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewSLDiagram - Excepcion :"+ex.Message +"\r\n"+ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
           

        }

        /// <summary>
        /// Expects 13 arguments: 0 parent SVG reference, 1 object type, 2-5 x, y, width and height,
        /// 6 border thickness, 7 border radius, 8 font size, 9 border color, 10 fill color, 11
        /// optional id, 12 optional meta reference.
        /// </summary>
        private string HazAddNewSLDObjectAndSetInSLD(string s) 
        {
            try 
            {
                s = EntreParent(s);

                string[] sparams = TextOperators.SplitCSV(s);

                //Comprobar que los parámetros son correctos
                if (sparams.Length != 13)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLD - La función no tiene 12 parámetros. Expresión : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                // Only the first two arguments are trimmed here; index 12 is trimmed where it is
                // read, and the others go through ObtValor.
                sparams[0] = sparams[0].Trim();
                sparams[1] = sparams[1].Trim();
                string PosPadre = sparams[0];
                string TipoObjeto = ObtValor(sparams[1],0);

                //Obtener SLD Padre
                IICFElement padresld = GetIICFElementFromString(PosPadre, IED_compilandose);
                if (padresld == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLD - No se encuentra el padre indicado para añadir el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                //Comprobar que el padre es un SLD
                if (padresld.GetType() != typeof(SVG))
                {
                    // The GetType comparison is exact, so an instance of a class derived from SVG
                    // is also rejected here.
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLD - El padre indicado no es un SVG. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }


                HMIDataObject hmiobj = null;
                // A trailing quote is stripped from the id. An empty id creates the object with
                // default attributes; otherwise the id is passed as an "id" AttribInfo.
                sparams[11] = sparams[11].RemoveTrailingChar("'");
                if (string.IsNullOrEmpty(sparams[11]))
                {
                    hmiobj = SVGManager.AddHMIDataObject((DataUnit)padresld, TipoObjeto);
                }
                else
                {
                    AttribInfo aiid = new AttribInfo("id", sparams[11]);
                    List<AttribInfo> attribParams = new List<AttribInfo>();
                    attribParams.Add(aiid); 
                    hmiobj = SVGManager.AddHMIDataObject((DataUnit)padresld, TipoObjeto, attribParams, null);
                }

                if (hmiobj == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLD - No se ha podido crear el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }


                //Meta Reference
                string metaref = sparams[12].Trim();
                // An empty meta reference skips registration in BuildMetaRef.
                if (metaref!="")
                {
                    BuildMetaRef.Set(metaref, hmiobj);
                }

                //>Obtenemos los valores a setear
                double x = TextOperators.ParseaNumero(ObtValor(sparams[2], 0));
                // Each numeric argument is resolved with ObtValor and parsed with ParseaNumero
                // into a double.
                double y = TextOperators.ParseaNumero(ObtValor(sparams[3],0));
                double width = TextOperators.ParseaNumero(ObtValor(sparams[4],0));
                double height = TextOperators.ParseaNumero(ObtValor(sparams[5],0));

                double borderthickness = TextOperators.ParseaNumero(ObtValor(sparams[6],0));
                double borderradius = TextOperators.ParseaNumero(ObtValor(sparams[7],0));
                double fontsize = TextOperators.ParseaNumero(ObtValor(sparams[8],0));

                string bordercolor = ObtValor(sparams[9],0); 
                string fillcolor = ObtValor(sparams[10],0);
                // Colors arrive as decimal values and are converted with HazDecToRGB before they
                // go into graphPos.
                bordercolor = HazDecToRGB(bordercolor);
                fillcolor = HazDecToRGB(fillcolor);
                //<Obtenemos los valores a setear

                graphPos gr = new graphPos(x, y, width, height, borderthickness, borderradius, fontsize, bordercolor, fillcolor);
                // Collects any message produced by InsertDataObjectIntoPage; it is reported below
                // as a warning.
                string strmessage = string.Empty;


                // Inserts into a single page: no position page, no separate object position and
                // one row. A failed insert only warns the user, and the method still returns the
                // new object's path.
                if (!HMIDataObjMngr.InsertDataObjectIntoPage(hmiobj, (SVG)padresld, null, gr, null, 1, ref strmessage))
                {

                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("IncorrectReference") + " " + UITextLookupConverter.Traduccion("Button") + " " + UITextLookupConverter.Traduccion("Page") + ": " + (padresld as DataUnit).Desc, "ERROR");
                    

                }

                if (!string.IsNullOrEmpty(strmessage))
                {
                    AñadeAvisoUsuario(strmessage , UITextLookupConverter.Traduccion("WARNING"));
                }

                // The script receives the absolute ZPath of the newly created object.
                return ZpathOperators.ZpathObtRutaAbsoluta(hmiobj);
                

            }

            catch (Exception ex)
            {
                // Exceptions are reported through the central error manager rather than the build
                // warning list.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazAddNewSLDObjectAndSetInSLD - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;

            }





        }

        /// <summary>
        /// Expects 24 arguments: 0 page reference or "null", 1 object type, 2-10 the grid position
        /// set (x, y, width, height, thickness, radius, font size, border color, fill color), 11
        /// position parent, 12-20 the object's own position set in the same order, 21 rows, 22 id
        /// suffix, 23 meta reference.
        /// </summary>
        private string HazAddNewSLDObjectAndSetInSLDAndPosition(string s)
        {
            try
            {
                s = EntreParent(s);

                string[] sparams = TextOperators.SplitCSV(s);

                //Comprobar que los parámetros son correctos
                if (sparams.Length != 24)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLDAndPosition - La función no tiene 24 parámetros. Expresión : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                // Every argument is trimmed once here, so later reads use the trimmed text.
                for (int i = 0; i < sparams.Length; i++)
                {
                    sparams[i] = sparams[i].Trim();
                }

                string PosPadre = sparams[0].Trim();


                string TipoObjeto = ObtValor(sparams[1],0);

                //Obtener SLD Padre
                IICFElement padresld = null;

                // The literal "null" leaves the page unset. The id cases that read padresld.Parent
                // (tBUSBARREF and the default) then need a real page; tBUTTONSld,
                // tBUTTONFromSldToSld and tBUTTONLed do not.
                if (PosPadre != "null")
                {
                    padresld = GetIICFElementFromString(PosPadre, IED_compilandose);
                }

                // The same variable is reused for argument 11, the SVG that receives the new
                // object.
                PosPadre = sparams[11];

                IICFElement posicionpadresld = GetIICFElementFromString(PosPadre, IED_compilandose);
                if (posicionpadresld == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLDAndPosition - No se encuentra el padre para posicion indicado para añadir el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }


                HMIDataObject newobj;
                // The object is created under the position parent, not under the page from
                // argument 0.
                newobj = SVGManager.AddHMIDataObject((DataUnit)posicionpadresld, TipoObjeto);
                if (newobj == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLD - No se ha podido crear el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }


                //Meta Reference e ID
                string metaref = sparams[23].Trim();
                // Set is called even when the meta reference is empty, unlike in the other
                // creators.
                BuildMetaRef.Set(metaref, newobj);

                string id = "";
                // A linked id is built only for tBUSBARREF and types containing "tBUTTON".
                // Example: tBUTTONLed with argument 22 resolving to "7" gives
                // "%$.HMI.Panels.HMI_SCR_7%".
                if (TipoObjeto.Equals("tBUSBARREF") || TipoObjeto.Contains("tBUTTON"))
                    {
                        switch (TipoObjeto)
                        {
                            case "tBUTTONSld":
                            case "tBUTTONFromSldToSld":
                                id = "%$.HMI.SLDsList.HMI_BLK_";
                                break;
                            case "tBUSBARREF":
                                // For a busbar reference the id joins the page's parent Id and the
                                // page Id, and argument 22 is appended after the final dot.
                                id = "%$.HMI.SLDsList." + padresld.Parent.Id + "." + padresld.Id + ".";
                                break;
                            case "tBUTTONLed":
                                id = "%$.HMI.Panels.HMI_SCR_";
                                break;
                            default:
                                // Covers any other tBUTTON type: with page parent Id "S1" and
                                // suffix "7" this gives "%$.HMI.SLDsList.S1.HMI_SCR_7%".
                                id = "%$.HMI.SLDsList." + padresld.Parent.Id + ".HMI_SCR_";
                                break;
                        }

                    

                        id += ObtValor(sparams[22], 0) + "%";

                        if (newobj.getAllChildren.OfType<Attrib>().Where(att => att.Name == TagAttrib_linkedID)!=null)
                        {
                            newobj.SetAttribValueByName(TagAttrib_linkedID, id);
                        }
               
                    }

                //>Obtenemos los valores a setear
                
                //Position inserted Object
                double xgridpos = TextOperators.ParseaNumero(ObtValor(sparams[2],0));
                // Arguments 2-10 describe the grid position passed as posIns.
                double ygridpos = TextOperators.ParseaNumero(ObtValor(sparams[3],0));
                double widthgridpos = TextOperators.ParseaNumero(ObtValor(sparams[4],0));
                double heightgridpos = TextOperators.ParseaNumero(ObtValor(sparams[5],0));
                double borderthicknessgridpos = TextOperators.ParseaNumero(ObtValor(sparams[6], 0));
                double borderradiusgridpos = TextOperators.ParseaNumero(ObtValor(sparams[7], 0));
                double fontsizegridpos = TextOperators.ParseaNumero(ObtValor(sparams[8], 0));

                string bordercolorgridpos = ObtValor(sparams[9],0);
                string fillcolorgridpos = ObtValor(sparams[10],0);
                bordercolorgridpos = HazDecToRGB(bordercolorgridpos);
                fillcolorgridpos = HazDecToRGB(fillcolorgridpos);

                //Position Inserted Object
                double xobj = TextOperators.ParseaNumero(ObtValor(sparams[12],0));
                // Arguments 12-20 describe the object's own position passed as posobj.
                double yobj = TextOperators.ParseaNumero(ObtValor(sparams[13],0));
                double widthobj = TextOperators.ParseaNumero(ObtValor(sparams[14],0));
                double heightobj = TextOperators.ParseaNumero(ObtValor(sparams[15],0));
                double borderthicknessobj = TextOperators.ParseaNumero(ObtValor(sparams[16],0));
                double borderradiusobj = TextOperators.ParseaNumero(ObtValor(sparams[17],0));
                double fontsizeobj = TextOperators.ParseaNumero(ObtValor(sparams[18],0));

                string bordercolorobj = ObtValor(sparams[19],0);
                string fillcolorobj = ObtValor(sparams[20],0);
                bordercolorobj = HazDecToRGB(bordercolorobj);
                fillcolorobj = HazDecToRGB(fillcolorobj);

                // The row count is truncated to an integer before insertion.
                int rows = (int)TextOperators.ParseaNumero(ObtValor(sparams[21],0));
                //<Obtenemos los valores a setear

                graphPos posIns = new graphPos(xgridpos, ygridpos, widthgridpos, heightgridpos, borderthicknessgridpos, borderradiusgridpos, fontsizegridpos, bordercolorgridpos, fillcolorgridpos);
                graphPos posobj = new graphPos(xobj, yobj, widthobj, heightobj, borderthicknessobj, borderradiusobj, fontsizeobj, bordercolorobj, fillcolorobj);
                string strmessage = string.Empty;

                // The boolean result is not checked here; only text left in strmessage reaches the
                // user.
                HMIDataObjMngr.InsertDataObjectIntoPage(newobj, (SVG)padresld, (SVG)posicionpadresld, posIns, posobj, rows, ref strmessage);

              

                if (!string.IsNullOrEmpty(strmessage))
                {
                    // Reported with the literal label "AVISO" rather than a translated one.
                    AñadeAvisoUsuario(strmessage , "AVISO");
                }


                return ZpathOperators.ZpathObtRutaAbsoluta(newobj);

            }

            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazAddNewSLDObjectAndSetInSLDAndPosition - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;

            }
        }



        /// <summary>
        /// Para SLD normalmente
        /// </summary>
        private string HazAddNewSLDObject(string s)
        {
            // Fills the class name, parent, meta reference and both attribute lists through ref
            // parameters of GetParametersAddElemFn.
            string metaref = "";
            string className = "";
            IICFElement icfobj = null;
            List<AttribInfo> AttribParams = null;
            List<AttribInfo> assocattribParams = null;

            s = EntreParent(s);
           
            //Comprobar los parámetros
            if (GetParametersAddElemFn(s, ref className, ref icfobj, ref metaref, ref AttribParams, ref assocattribParams) == false)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewSLDObject - Problemas en la obtención de los parámetros", ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }

           

            //Comprobar que el padre es un SLD
            if (icfobj.GetType() != typeof(SVG))
            {
                // Runs before the try block, so only objects whose exact type is SVG go on to
                // creation.
                AñadeAListaAvisosDeveloper("LogicBuild - HazNewSLDObject - El padre indicado no es un SVG. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }


            try
            {
                HMIDataObject hmiobj=null;

                // Both the object attributes and the associated attributes parsed above are passed
                // to the new HMI object.
                hmiobj = SVGManager.AddHMIDataObject((DataUnit)icfobj, className, AttribParams, assocattribParams);

                if (hmiobj == null)
                {
                    AñadeAListaAvisosDeveloper("LogicBuild - HazAddNewSLDObjectAndSetInSLD - No se ha podido crear el objeto. Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                
                //Meta Reference
                if (!string.IsNullOrEmpty(metaref))
                {
                    // The meta reference is trimmed only here, at registration.
                    BuildMetaRef.Set(metaref.Trim(), hmiobj);
                }

                // Returns RESULT_OK rather than the object's path, unlike the two positioned
                // creators above.
                return RESULT_OK;


            }
            catch (Exception ex)
            {
                // Creation exceptions go to the central error manager and report RESULT_FAIL.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazAddNewSLDObject - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;

            }



           
        }

      

       

        #endregion




        

      

      


        
    }
}

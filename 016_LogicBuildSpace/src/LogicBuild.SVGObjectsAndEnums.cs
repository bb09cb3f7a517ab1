/*
 * Answers build-script requests about HMI screen elements while the device configuration is
 * compiled. Each Haz… method takes a parenthesised, comma-separated argument string and resolves
 * references against IED_compilandose. It returns its answer as a string, or on failure sets
 * UltimaOperFuncOK to false and usually returns an empty string. HazSVGDefineStereotype stores
 * stereotype names and HazSVGScrInitBackgroundBMP stores the background reference and display
 * orientation, so both affect only later requests. HazGetFromSVGElement_fixShowRef finds an HMI
 * object, records it in listHDO and dispatches by stereotype to the Manage… methods, which return
 * positions, increments, flags, sizes or Base64 bitmap data. Other methods read enumeration values
 * and ordinals, or return the compressed serialized configuration's length or hex dump, building
 * it lazily.
 */
using Cymemex.Common.ICFDataManager.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using System.Xml.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure;
using System.Windows.Threading;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Unity;
    using System.Windows.Controls;

    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Resolves Zpath against the HMI object and takes the first resulting attribute's value as
        /// the image path. It converts that image through the image manager into a byte buffer with
        /// its position and increments. If the path yields nothing, every numeric output is -1 and
        /// Buf is empty, so callers get "-1" or a zero length rather than an exception.
        /// </summary>
        void ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(HMIDataObject UnHMIObj, string Zpath,
            out int xx, out int yy, out int ix, out int iy, out byte[] Buf)
        {
            int incxDefecto = -1;
            int incyDefecto = -1;

            // Only the first element of the result is used below; further matches are ignored
            // here, unlike the BMPData branch of ManageCommand, which walks them all.
            IEnumerable<IICFElement> iterationResult = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZPathEvaluate(Zpath, UnHMIObj);
            if ((iterationResult == null) || (iterationResult.Any() == false))
            {
                ix = incxDefecto;
                iy = incyDefecto;
                xx = -1;
                yy = -1;
                Buf = new byte[0];
                return;
            }

            string ObjPath = (iterationResult.ElementAt(0) as Cymemex.Common.ICFDataManager.Models.Attrib)._value;

            ObtSVG_x_y((Cymemex.Common.ICFDataManager.Models.SVG)UnHMIObj.Parent, UnHMIObj.Id, out String xx_2, out String yy_2, 0);

            // Marks the image as the background when its path equals the reference stored by
            // HazSVGScrInitBackgroundBMP; the flag is passed on to the image manager.
            bool Klinea =  ObjPath.Equals(RefAlFondo);
            double Ypantalla = Convert.ToDouble(IED_compilandose.HMI.screenProp.pagSize.Height);
            double Xpantalla = Convert.ToDouble(IED_compilandose.HMI.screenProp.pagSize.Width);

            // The program-drawing flag stays true for every model family except "CPT". For "CPT"
            // it is read from the NewFormatProtecFich attribute of the ExternalPrograms reference
            // group, but only when that group has features.
            bool DibujarProgramas = true;   // al final del método evaluamos si debemos añadir que quiere que pongan los devices en la HMI los programas/telefono
            if (IED_compilandose.ModelFamily == "CPT")  // en 170 siempre, así el CPT120 hace que se busque un fichero que no existe
            {
                
                if (IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features != null)
                    DibujarProgramas = Convert.ToBoolean(IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features.Attributes.SingleOrDefault(at => at.Name == "NewFormatProtecFich").Value.ToString());
            }
            // CurrentSVG_x and CurrentSVG_y are the origin that ManageBackGround resets to 0, and
            // Es_Display_vertical comes from HazSVGScrInitBackgroundBMP, so the result depends on
            // those calls having run first.
            Buf = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_ImgMngr.PasarBmpALst(ObjPath, Es_Display_vertical, CurrentSVG_x, CurrentSVG_y, out xx, out yy, out ix, out iy, Klinea, Ypantalla, Xpantalla, DibujarProgramas);
        }

        /// <summary>
        /// Stores the local name used for one stereotype, e.g. "(Text, T1)" sets tHMIText_IRV to
        /// "T1". HazGetFromSVGElement_fixShowRef later compares each object's stereotype against
        /// these fields.
        /// </summary>
        string HazSVGDefineStereotype(string s)     // Identificación de los estereotipos que tiene el SVG
        {
            // The split is on a plain comma with no quoting, so a value that itself contains a
            // comma gives more than two parts and is rejected.
            string[] Parametros_arr = EntreParent(s).Split(',');
            if (Parametros_arr.Length != 2)
            {
                // On a wrong argument count the warning carries the current line of LectorXML, and
                // "0" is returned as the failure marker instead of an empty string.
                AñadeAListaAvisosDeveloper(UITextLookupConverter.Traduccion("HMIStereoDefineError") + " : " + s, 0, LectorXML.LineNumber);
                UltimaOperFuncOK = false;
                return "0";
            }

            String Kestereotipo = Parametros_arr[0].Trim();
            String Kvalor = Parametros_arr[1].Trim();
            switch (Kestereotipo)
            {
                case "Text":
                    tHMIText_IRV = Kvalor;
                    break;
                case "Measure":
                    tHMIMeasure_IRV = Kvalor;
                    break;
                case "TwoStates":
                    tHMI2States_IRV = Kvalor;
                    break;
                case "Background":
                    tHMIBackGround_IRV = Kvalor;
                    break;
                case "Command":
                    tHMICommand_IRV = Kvalor;
                    break;
                case "DeviceStatus":
                    tHMIDeviceStatus = Kvalor;
                    break;
                // An unknown stereotype name is ignored silently and still reports success with
                // "1".
                default:
                    break;
            }
            return "1";
        }

        /// <summary>
        /// Resolves the argument as a Zpath against the configuration into RefAlFondo, which later
        /// image requests compare paths against. It then derives the display orientation and resets
        /// the image manager base with -1, -1, which the trailing comment calls automatic sizing.
        /// </summary>
        string HazSVGScrInitBackgroundBMP(string s)     // Inicializa el troceo del BMP de fondo, hay que entrar los parámetros X e Y del tamaño del SVG, o -1 si se quiere hacer automático
        {

            try
            {
                s = EntreParent(s);
                RefAlFondo = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathObtResultado(s, IED_compilandose);

                SacaLogTxt("\r\n== Bg =========================================");

                ArrayList pageDefs = IED_compilandose.HMI.screenProp.pageDefs;

                // Only the first resolutionDef in pageDefs counts; if none exists, DisplayAncho
                // and DisplayAlto keep whatever values they already had.
                for (int i = 0; i < pageDefs.Count; i++)
                {
                    if (pageDefs[i] is resolutionDef)
                    {
                        DisplayAncho = (pageDefs[i] as resolutionDef)._x;
                        DisplayAlto = (pageDefs[i] as resolutionDef)._y;
                        break;
                    }
                }

                // A square display (height equal to width) counts as horizontal; e.g. 240 by 320
                // (width by height) gives vertical, 320 by 240 gives horizontal.
                if (DisplayAlto > DisplayAncho)
                    Es_Display_vertical = true;
                else
                    Es_Display_vertical = false;

                Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_ImgMngr.InitBase(-1, -1);
                return RESULT_OK;
            }
            catch (Exception e)
            {
                // Unlike the enum methods, this failure is logged through AddErrorDeveloper rather
                // than ThrowErrorDeveloper.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.ExceptionMessage, "Build - HazSVGScrInitBackgroundBMP - Exception : " + e.Message, null);
                UltimaOperFuncOK = false;
                return "";
            }
        }
    
        /// <summary>
        /// Resolves the first CSV field to an element and returns the attribute's stored value as
        /// text, without translating it through the enumeration; any further fields are ignored.
        /// </summary>
        string HazGetEnumValue(string s)                // Enumeradores
        {
            try
            {
                s = EntreParent(s);

                string[] Nomobj_atrib_enumord = TextOperators.SplitCSV(s);
                Nomobj_atrib_enumord[0] = Nomobj_atrib_enumord[0].Trim();

                IICFElement IICFBuscado = GetIICFElementFromString(Nomobj_atrib_enumord[0], IED_compilandose);
                // Any resolved element that is not an Attrib is reported to the user as not found
                // or invalid, the same as a null result.
                if ((IICFBuscado != null) && ((IICFBuscado) is Attrib))
                {
                    return ((IICFBuscado as Attrib).Value).ToString();
                }
                else
                {
                    AñadeAvisoUsuario(Nomobj_atrib_enumord[0] + " " + UITextLookupConverter.Traduccion("NotFound") +
                    " " + UITextLookupConverter.Traduccion("Or") + " " + UITextLookupConverter.Traduccion("InvalidRef"), "ERROR");
                    UltimaOperFuncOK = false;
                    return "";
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetEnumValue - Exception : " + e.Message + "\r\n" + e.StackTrace);
                UltimaOperFuncOK = false;
                return "";
            }
        }

        /// <summary>
        /// Like HazGetEnumValue, but it translates the stored ordinal into its enumeration text.
        /// For example, an attribute holding "2" returns the Value of the enum entry whose Ord is
        /// "2".
        /// </summary>
        string HazGetEnumVal(string s)                // Enumeradores
        {
            try
            {
                s = EntreParent(s);

                string[] Nomobj_atrib_enumord = TextOperators.SplitCSV(s);
                Nomobj_atrib_enumord[0] = Nomobj_atrib_enumord[0].Trim();

                IICFElement IICFBuscado = GetIICFElementFromString(Nomobj_atrib_enumord[0], IED_compilandose);
                if ((IICFBuscado != null) && ((IICFBuscado) is Attrib))
                {
                    Attrib att = (IICFBuscado as Attrib);
                    // If no entry or more than one entry has that Ord, this line throws; the catch
                    // below then returns an empty string and clears UltimaOperFuncOK.
                    return att.GetEnumVals.SingleOrDefault(enumval => enumval.Ord == att.Value.ToString()).Value;
                }
                else
                {
                    AñadeAvisoUsuario(Nomobj_atrib_enumord[0] + " " + UITextLookupConverter.Traduccion("NotFound") +
                    " " + UITextLookupConverter.Traduccion("Or") + " " + UITextLookupConverter.Traduccion("InvalidRef"), "ERROR");
                    UltimaOperFuncOK = false;
                    return "";
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetEnumValue - Exception : " + e.Message + "\r\n" + e.StackTrace);
                UltimaOperFuncOK = false;
                return "";
            }
        }

        /// <summary>
        /// Takes two CSV fields, an attribute reference and an enumeration text. It evaluates each
        /// through ObtValor, asks GetEnumOrd for the matching ordinal, and returns "" when there is
        /// none.
        /// </summary>
        string HazGetEnumOrd(string s)                // Enumeradores
        {
            try
            {
                s = EntreParent(s);

                string[] Nomobj_atrib_enumord = TextOperators.SplitCSV(s);
                Nomobj_atrib_enumord[0] = Nomobj_atrib_enumord[0].Trim();
                // A single-field argument fails here with an index error, which the catch turns
                // into an empty result and a failed flag.
                Nomobj_atrib_enumord[1] = Nomobj_atrib_enumord[1].Trim();

                String Atr = ObtValor(Nomobj_atrib_enumord[0], 0, false);
                String Enu = ObtValor(Nomobj_atrib_enumord[1], 0, false);
                string Ord = GetEnumOrd(Atr, Enu);
                if (Ord == null)
                {
                    return "";
                }
                else
                {
                    return Ord;
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetEnumOrd - Exception : " + e.Message + "\r\n" + e.StackTrace);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        // **************************************************
        // * Pooling devolver tamaño del fichero .icf comprimido
        // **************************************************
        string HazGetIntelliToolCFGLength(string s)
        {
            // When the configuration is not built compressed, the length is reported as "0" rather
            // than as a failure.
            if (!buildICFzipped)
            {        // solo devuelve el tamaño del fichero comprimido
                return "0";
            }

            try
            {
                // The compressed bytes are produced once, on first request, and then reused. An
                // empty array is the marker for "not built yet", so the hex request below reuses
                // the same buffer.
                if (IEDSerializadoComprimido.Length == 0)
                {
                    // Serialization is run through the current thread's dispatcher with a
                    // synchronous Invoke before the length is read.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        ObtIEDSerializadoComprimido(IED_compilandose);
                    }));
                }

                int i = IEDSerializadoComprimido.Length;
                return i.ToString();
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuil - HazGetIntelliToolCFGLength - Exception : " + e.Message + "\r\n" + e.StackTrace);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        // **************************************************
        // * Pooling devolver el fichero .icf comprimido, en código Hex
        // **************************************************
        string HazGetIntelliToolCFGInHex(string s)
        {
            // Without compressed building the dump is an empty string, matching the "0" length
            // from HazGetIntelliToolCFGLength.
            if (!buildICFzipped)
            {
                return "";
            }

            try
            {
                if (IEDSerializadoComprimido.Length == 0)
                {
                    // This uses the application dispatcher helper rather than the current
                    // dispatcher used by the length request; the loop below reads
                    // IEDSerializadoComprimido right after it.
                    GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(new Action(() =>
                    {
                        ObtIEDSerializadoComprimido(IED_compilandose);
                    }));
                }

                int Izq = 0;
                int Der = 0;
                // Capacity of three characters per byte covers two hex digits plus an average
                // share of the line breaks.
                StringBuilder sb = new StringBuilder(IEDSerializadoComprimido.Length * 3);

                int IndByte;
                int ContBytesEnLinea = 0;
                int TamCad = 0;

                // Each byte becomes two uppercase hex digits, high nibble first; e.g. 0xA7 gives
                // "A7" and 0x05 gives "05", since each nibble is printed separately.
                for (IndByte = 0; IndByte < IEDSerializadoComprimido.Length; IndByte++)
                {
                    Der = (IEDSerializadoComprimido[IndByte] & 0x0f);
                    Izq = (IEDSerializadoComprimido[IndByte] & 0xf0) >> 4;
                    sb.Append(Convert.ToString(Izq, 16).ToUpper());        
                    sb.Append(Convert.ToString(Der, 16).ToUpper());        
                    ContBytesEnLinea++;
                    TamCad += 2;

                    // A CRLF follows every 32nd byte. For 64 bytes the output is 128 digits plus
                    // two CRLFs, 132 characters, and a length that is a multiple of 32 ends with a
                    // line break.
                    if (ContBytesEnLinea > 31)
                    {
                        sb.Append("\r\n");
                        ContBytesEnLinea = 0;
                        TamCad += 2;
                    }
                }
                // TamCad counts every character appended, digits and breaks, so this returns the
                // whole builder content.
                return sb.ToString(0, TamCad);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuil - HazGetIntelliToolCFGInHex - Exception : " + e.Message + "\r\n" + e.StackTrace);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        // Ajusta el tamaño del buffer a número par como pide la lógica programable para guardar los bytes
        static byte[] ObtBufferTamPar(int Tam)
        {
            // Rounds an odd size up by one, e.g. 5 gives a 6-byte buffer while 4 stays 4; the
            // extra byte is zero.
            if (Tam % 2 != 0)        // el buffer de resultado debe ser par
            {
                Tam++;
            }
            return new byte[Tam];
        }

        /// <summary>
        /// Arguments are: element reference, request name, an optional first Zpath, an optional
        /// second Zpath, and an optional size offset for "y". The request is answered by the
        /// Manage… method chosen by the object's stereotype.
        /// </summary>
        string HazGetFromSVGElement_fixShowRef(string s)
        {
            try
            {
                string ShowRef = "";
                string ShowRef_2 = "";
                HMIDataObject ObjHDOBuscado = null;
                int applySizeOffset = 0;
                s = EntreParent(s);
                string[] Nomelemento_peticion_ShowRef_x_y_incx_incy = TextOperators.SplitCSV(s);
                if (Nomelemento_peticion_ShowRef_x_y_incx_incy.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - HazGetFromSVGElement_fixShowRef - format error <" + s + ">");
                    return "";
                }
                Nomelemento_peticion_ShowRef_x_y_incx_incy[0] = Nomelemento_peticion_ShowRef_x_y_incx_incy[0].Trim();
                Nomelemento_peticion_ShowRef_x_y_incx_incy[1] = Nomelemento_peticion_ShowRef_x_y_incx_incy[1].Trim();
                if (Nomelemento_peticion_ShowRef_x_y_incx_incy.Length > 2)
                {
                    ShowRef = Nomelemento_peticion_ShowRef_x_y_incx_incy[2].Trim();
                }
                if (Nomelemento_peticion_ShowRef_x_y_incx_incy.Length > 3)
                {
                    ShowRef_2 = Nomelemento_peticion_ShowRef_x_y_incx_incy[3].Trim();
                }
                if (Nomelemento_peticion_ShowRef_x_y_incx_incy.Length > 4)
                    applySizeOffset = Convert.ToInt16(Nomelemento_peticion_ShowRef_x_y_incx_incy[4]);

                IICFElement IICFBuscado = GetIICFElementFromString(Nomelemento_peticion_ShowRef_x_y_incx_incy[0], IED_compilandose);

                // The type test is exact, so a class derived from HMIDataObject is rejected as not
                // found.
                if ((IICFBuscado != null) && ((IICFBuscado).GetType().Equals(typeof(HMIDataObject))))
                {
                    ObjHDOBuscado = (IICFBuscado) as HMIDataObject;
                }
                if (ObjHDOBuscado == null)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - HazGetFromSVGElement - No se encuentra el objeto HMI");
                    return "";
                }

                string Pedido = Nomelemento_peticion_ShowRef_x_y_incx_incy[1];
                string HMIDOIdbuscado = ObjHDOBuscado.Id;
                SVG UnSVG = (Cymemex.Common.ICFDataManager.Models.SVG)ObjHDOBuscado.Parent;
                ObservableCollection<HMIDataObject> HMIDataObjectList = UnSVG.HMIDataObjectList;
                System.Collections.ArrayList svgListElements = UnSVG.svgListElements;

                // Buscamos el objeto HMI por Id 
                // Esto es para garantizar que el objeto buscado está en la misma hoja svg donde se referencia y no en otra con el mismo Id,
                // por si se repitieran los Id entre svgs.
                bool Encontrado = false;
                HMIDataObject UnHMIObj = null;
                for (int i = 0; i < HMIDataObjectList.Count; i++)
                {
                    if ((HMIDataObjectList[i].Id != null) &&
                        (HMIDataObjectList[i].Id.Equals(HMIDOIdbuscado)))
                    {
                        UnHMIObj = HMIDataObjectList[i];
                        Encontrado = true;
                        break;
                    }
                }

                // A missing Id returns null rather than the empty string used by the other failure
                // paths, and does not clear UltimaOperFuncOK.
                if (!Encontrado)
                {
                    return null;
                }
                else
                {       // Añadimos a la lista de hmidataobject referenciados (si ObjHDOBuscado y UnHDO son el mismo, solo añadimos 1, para no ponerlos 2 veces)
                    // listHDO gathers every HMI object referenced during the build, with Contains
                    // checks keeping each object in it only once.
                    if (UnHMIObj == ObjHDOBuscado)
                    {
                        if (!listHDO.Contains(UnHMIObj))
                            listHDO.Add(UnHMIObj);
                    }
                    else
                    {
                        if (!listHDO.Contains(UnHMIObj))
                            listHDO.Add(UnHMIObj);
                        if (!listHDO.Contains(ObjHDOBuscado))
                            listHDO.Add(ObjHDOBuscado);
                    }
                }

                // chequeo de estereotipos para ver qué exportar, en función de las opciones recibidas
                if (UnHMIObj.Stereotype.Equals(tHMIMeasure_IRV))
                {
                    // Argument order differs from the parameter names: the parameter ObjHMIBuscado
                    // receives the object found in the sheet's list, and UnHMIObj receives the
                    // object resolved from the reference.
                    return ManageTextOrMeassure(UnSVG, UnHMIObj, ObjHDOBuscado, Pedido, HMIDOIdbuscado, ShowRef, applySizeOffset);
                }
        
                else if (UnHMIObj.Stereotype.Equals(tHMIText_IRV))
                {
                    return ManageTextOrMeassure(UnSVG, UnHMIObj, ObjHDOBuscado, Pedido, HMIDOIdbuscado, ShowRef, applySizeOffset);
                }
                else if (UnHMIObj.Stereotype.Equals(tHMI2States_IRV))
                {
                    // Two-state objects take both Zpaths, the first for the passive image and the
                    // second for the active one.
                    return ManageObj2states(ObjHDOBuscado, Pedido, ShowRef, ShowRef_2);
                }
                else if (UnHMIObj.Stereotype.Equals(tHMIBackGround_IRV))
                {
                    return ManageBackGround(ObjHDOBuscado, Pedido, ShowRef);
                }
                else if (UnHMIObj.Stereotype.Equals(tHMICommand_IRV))
                {
                    return ManageCommand(ObjHDOBuscado, UnHMIObj, Pedido, ShowRef);
                }
                else if (UnHMIObj.Stereotype.Contains(tHMIDeviceStatus))
                {
                   return ManageDeviceStatus(ObjHDOBuscado, UnHMIObj, Pedido, ShowRef);
                }

                return RESULT_OK;
            }
            catch (Exception e)
            {
                // The failure is recorded against the line of the build element being processed,
                // together with the raw argument string.
                AñadeAListaAvisosDeveloper("Build - HazGetFromSVGElement_fixShowRef - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }

        /// <summary>
        /// Manage the Text and Measure Stereotypes
        /// </summary>
        string ManageTextOrMeassure(SVG UnSVG, HMIDataObject ObjHMIBuscado, HMIDataObject UnHMIObj, string Pedido, string IdBuscado, string ShowRef, int applySizeOffset)
        {
            // Answers the Text and Measure requests from the text that ShowRef resolves to, the
            // Zpath attribute type, or the SVG position; an unknown request returns RESULT_OK.
            byte[] Buf;
            string xx = "";
            string yy = "";

            if (Pedido.Equals("TextData"))
            {
                string kks = "";
                kks = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathObtResultado(ShowRef, ObjHMIBuscado);
                if (kks == null)
                {
                    return "";
                }
                IntermediateValue = kks;
                // Each character is cast to one byte, keeping only the low 8 bits of each UTF-16
                // unit, and a zero terminator is appended. For example "AB" becomes 65, 66, 0
                // before conversion, and the plain text is kept in IntermediateValue.
                Buf = new byte[kks.Length + 1];
                for (int i = 0; i < kks.Length; i++)
                    Buf[i] = (byte)kks[i];
                Buf[kks.Length] = 0;
                return WriteInListFunctions.ByteArrayToStr(Buf);
            }
            else if (Pedido.Equals("attrib"))
            {
                return ObtHMIObjFlags(UnHMIObj).ToString();
            }
            else if (Pedido.Equals("flags"))
            {
                return ObtHMIObjFlags(UnHMIObj).ToString();
            }
            else if (Pedido.Equals("MeasureType"))
            {
                if (ShowRef.Length > 0)
                {
                    IEnumerable<IICFElement> iterationResult = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZPathEvaluate(ShowRef, ObjHMIBuscado);
                    if ((iterationResult != null) && (iterationResult.Count() > 0))
                    {
                        Attrib AtIters = iterationResult.ElementAt(0) as Cymemex.Common.ICFDataManager.Models.Attrib;
                        if (AtIters._value != null)
                        {
                            String AtValor = AtIters._value.Trim();
                            // For a visible attribute, a stored "1" maps to "2" (floating) and "0"
                            // maps to "1" (logical). Any other visible value falls through to "0",
                            // while a hidden attribute returns its own trimmed value unchanged.
                            if (AtIters.Show)      // Si es attrib visible hay que devolver su tipo (logico/Flotante) ojo: los comandos visibles siempre logico
                            {
                                if (AtValor.Equals("1"))
                                    return "2";       // flotante
                                else if (AtValor.Equals("0"))
                                    return "1";       // lógico
                            }
                            else
                            {
                                return AtValor;
                            }
                        }
                        else
                        {
                            return "0";
                        }
                    }
                }
                return "0";
            }
            else if (Pedido.Equals("x"))
            {
                // Only "y" applies the size offset from the argument; "x" always uses 0.
                ObtSVG_x_y(UnSVG, IdBuscado, out xx, out yy, 0);
                return xx;
            }
            else if (Pedido.Equals("y"))
            {
                ObtSVG_x_y(UnSVG, IdBuscado, out xx, out yy, applySizeOffset);
                return yy;
            }
            else if (Pedido.Equals("incr_x"))
            {
                string kks = "";
                kks = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathObtResultado(ShowRef, ObjHMIBuscado);
                if (kks == null)
                {
                    return "";
                }
                // The increment is the text length plus its terminator, matching the TextData
                // buffer; "AB" gives "3". "Size" below computes the same figure.
                return (kks.Length + 1).ToString();
            }
            else if (Pedido.Equals("incr_y"))
            {
                return "1";

            }
            else if (Pedido.Equals("Size"))
            {
                string kks = "";
                kks = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathObtResultado(ShowRef, ObjHMIBuscado);
                if (kks == null)
                {
                    return "";
                }
                return (kks.Length + 1).ToString();
            }
            return RESULT_OK;
        }

        /// <summary>
        /// Answers two-state object requests from the images named by ShowRef (passive) and
        /// ShowRef_2 (active). "attrib" is answered before ShowRef is checked, and an empty ShowRef
        /// makes every other request return "" without flagging failure.
        /// </summary>
        string ManageObj2states(HMIDataObject UnHMIObj, string Pedido, string ShowRef, string ShowRef_2)
        {
            byte[] Buf;
            try
            {
                if (Pedido.Equals("attrib"))
                {
                    return ObtHMIObjFlags(UnHMIObj).ToString();
                }

                if (string.IsNullOrEmpty(ShowRef))
                {
                    return "";
                }
                int incr_x, incr_y, x, y;
                if (Pedido.Equals("x"))
                {
                    // A false result from the image call only clears UltimaOperFuncOK; the out
                    // value is still returned as the answer.
                    if (!ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf))
                    {
                        UltimaOperFuncOK = false;
                    }
                    return x.ToString();
                }
                else if (Pedido.Equals("y"))
                {
                    if (!ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf))
                    {
                        UltimaOperFuncOK = false;
                    }
                    return y.ToString();
                }
                else if (Pedido.Equals("incr_x"))
                {
                    if (!ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf))
                    {
                        UltimaOperFuncOK = false;
                    }
                    return incr_x.ToString();
                }
                else if (Pedido.Equals("incr_y"))
                {
                    if (!ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf))
                    {
                        UltimaOperFuncOK = false;
                    }
                    return incr_y.ToString();
                }
                else if (Pedido.Equals("BMPData"))
                {
                    // Bitmap data needs both references; a missing one fails the request instead
                    // of producing only one image.
                    if (string.IsNullOrEmpty(ShowRef) || string.IsNullOrEmpty(ShowRef_2))
                    {
                        UltimaOperFuncOK = false;
                        return "";
                    }

                    byte[] Buf_Activo;
                    ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef_2, out x, out y, out incr_x, out incr_y, out Buf_Activo);

                    byte[] Buf_Pasivo;
                    ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf_Pasivo);
                    // The result holds the passive image first and the active one after it. With
                    // two 4-byte images the bytes are p0 to p3 followed by a0 to a3, eight in all,
                    // sent as Base64.
                    Buf = new byte[Buf_Activo.Length + Buf_Pasivo.Length];

                    for (int i = 0; i < Buf_Pasivo.Length; i++)
                    {
                        Buf[i] = Buf_Pasivo[i];     // pasivo
                        Buf[i + Buf_Pasivo.Length] = Buf_Activo[i];     // activo  
                    }

                    IntermediateValue = "Byte BMP length:" + Buf.Length.ToString();
                    return Convert.ToBase64String(Buf);
                }
                else if (Pedido.Equals("Size"))
                {
                    // The size reported is that of the passive image alone, not the combined
                    // BMPData buffer.
                    if (!ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf))
                    {
                        UltimaOperFuncOK = false;
                    }
                    return Buf.Length.ToString();
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("Build - ManageObj2states - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nParameters: " + Pedido + " " + ShowRef + " " + ShowRef_2, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
            return RESULT_OK;
        }

        /// <summary>
        /// Answers background requests. The background always sits at 0, 0 with flag value "0", and
        /// increments, data and size come from the image named by ShowRef. Failures of the image
        /// call are not flagged here.
        /// </summary>
        string ManageBackGround(HMIDataObject UnHMIObj, string Pedido, string ShowRef)
        {
            int incr_x, incr_y, x, y;
            byte[] Buf;

            if (Pedido.Equals("attrib"))
            {
                return "0";
            }
            else if (Pedido.Equals("x"))
            {
                // Resetting the shared origin here sets the CurrentSVG_x and CurrentSVG_y values
                // that later image conversions pass to the image manager.
                CurrentSVG_x = 0;          // guarda la posición absoluta en pixels (problema del CPT120
                return "0";
            }
            else if (Pedido.Equals("y"))
            {
                CurrentSVG_y = 0;          // guarda la posición absoluta en pixels (problema del CPT120
                return "0";
            }
            else if (Pedido.Equals("incr_x"))
            {
                ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return incr_x.ToString();
            }
            else if (Pedido.Equals("incr_y"))
            {
                ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return incr_y.ToString();
            }
            else if (Pedido.Equals("BMPData"))
            {
                ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                // The buffer is copied element by element into a new array of the same length
                // before being encoded as Base64.
                byte[] Buf_Anyadir = new byte[Buf.Length];

                for (int i = 0; i < Buf.Length; i++)
                    Buf_Anyadir[i] = Buf[i];     // pasivo

                IntermediateValue = "Byte BMP length:" + Buf_Anyadir.Length.ToString();
                return Convert.ToBase64String(Buf_Anyadir);
            }
            else if (Pedido.Equals("Size"))
            {
                ObtSVGBMP_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return Buf.Length.ToString();
            }
            return RESULT_OK;
        }

        /// <summary>
        /// Answers command requests. The parameter UnHMIObj is the object resolved from the
        /// reference, used for flags and images, and ObjHMIBuscado is the object found in the
        /// sheet's list, used to evaluate ShowRef for the image list.
        /// </summary>
        string ManageCommand(HMIDataObject UnHMIObj, HMIDataObject ObjHMIBuscado, string Pedido, string ShowRef)
        {
            int incr_x, incr_y, x, y;
            byte[] Buf;

            if (Pedido.Equals("attrib"))
            {
                var Atri_sal = ObtHMIObjFlags(UnHMIObj);
                return Atri_sal.ToString();
            }
            else if (Pedido.Equals("x"))
            {
                // Position and increments come from the first image that ShowRef yields, through
                // ObtSVGBMPDeListaObj_x_y_incx_incy_Buf.
                ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return x.ToString();
            }
            else if (Pedido.Equals("y"))
            {
                ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return y.ToString();
            }
            else if (Pedido.Equals("incr_x"))
            {
                ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return incr_x.ToString();
            }
            else if (Pedido.Equals("incr_y"))
            {
                ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return incr_y.ToString();
            }
            else if (Pedido.Equals("BMPData"))
            {
                IEnumerable<IICFElement> iterationResult = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZPathEvaluate(ShowRef, ObjHMIBuscado);
                if (iterationResult == null)
                {
                    return "";
                }
                ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                // The output is sized as the first image's length times the number of images, so
                // each image is expected to convert to that same length. For example, three
                // 200-byte images give 600 bytes.
                byte[] Buf_Anyadir = new byte[Buf.Length * iterationResult.Count()];
                int j = 0;
                // Each image path is converted with the same background, screen-size and CPT
                // program-drawing rules as ObtSVGBMPDeListaObj_x_y_incx_incy_Buf, and the bytes
                // are appended in Zpath result order.
                for (int i = 0; i < iterationResult.Count(); i++)
                {
                    string Filepath = (iterationResult.ElementAt(i) as Cymemex.Common.ICFDataManager.Models.Attrib)._value;


                    bool Klinea = Filepath.Equals(RefAlFondo);
                    double Ypantalla = Convert.ToDouble(IED_compilandose.HMI.screenProp.pagSize.Height);
                    double Xpantalla = Convert.ToDouble(IED_compilandose.HMI.screenProp.pagSize.Width);

                    bool DibujarProgramas = true;   // al final del método evaluamos si debemos añadir que quiere que pongan los devices en la HMI los programas/telefono
                    if (IED_compilandose.ModelFamily == "CPT")  // en 170 siempre, así el CPT120 hace que se busque un fichero que no existe
                    {
                        if (IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features != null)
                            DibujarProgramas = Convert.ToBoolean(IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features.Attributes.SingleOrDefault(at => at.Name == "NewFormatProtecFich").Value.ToString());
                    }
                    Buf = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_ImgMngr.PasarBmpALst(Filepath, Es_Display_vertical, CurrentSVG_x, CurrentSVG_y, out x, out y, out incr_x, out incr_y, Klinea, Ypantalla, Xpantalla, DibujarProgramas);


                    for (int k = 0; k < Buf.Length; k++)
                    {
                        Buf_Anyadir[j++] = Buf[k];
                    }
                }

                IntermediateValue = "Byte BMP length:" + Buf_Anyadir.Length.ToString();
                return Convert.ToBase64String(Buf_Anyadir);
            }
            else if (Pedido.Equals("Size"))
            {
                // Size reports the length of the first image only, not the multi-image BMPData
                // total.
                IEnumerable<IICFElement> iterationResult = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZPathEvaluate(ShowRef, ObjHMIBuscado);
                if (iterationResult == null)
                {
                    return "";
                }
                ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out x, out y, out incr_x, out incr_y, out Buf);
                return Buf.Length.ToString();
            }
            return RESULT_OK;
        }
    }
}

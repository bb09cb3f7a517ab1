/*
 * Turns the parameter text of build functions into SVG-to-console coordinates, sizes and file
 * operations, and returns each result as a string. Most position methods follow the same path:
 * EntreParent narrows the input, TextOperators.SplitCSV splits it, the parameter count is checked,
 * each part goes through ObtValor, and the parts are parsed as numbers and handed to the HMI
 * converters. The file methods build paths from RutaSalidaCFG, the temp images folder or template
 * folders. Failures are reported through ThrowErrorDeveloper, AñadeAListaAvisosDeveloper or
 * AñadeAvisoUsuario, and several of them also clear UltimaOperFuncOK.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using Microsoft.Practices.Prism.Modularity;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.Infrastructure.ExtensionMethods;

using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Services.Compression;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;


namespace LogicBuildSpace
{
	public partial class LogicBuild: IModule
    {

        #region Functions



        #region SVG_specific_functions


        /// <summary>
        /// Needs exactly two comma-separated parameters and returns the second one trimmed, for
        /// example "10, 25" gives "25". Unlike the other methods here, it does not pass the parts
        /// through ObtValor, so the text comes back as written.
        /// </summary>
        string HazSVGGetYTranslate(string s)
        {
            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);

            if (ANResult.Length != 2)
            {
                String errorString = "LogicBuild - HazSVGGetYTranslate - La funcion no tiene 2 parametros ! :";
                foreach (string item in ANResult)
                {
                    errorString += "\r\n" + item;
                }
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(errorString);
            }

            // Both parts are trimmed even though only the second is returned; the first is checked
            // only for the parameter count.
            ANResult[0] = ANResult[0].Trim();
            ANResult[1] = ANResult[1].Trim();

            return ANResult[1];
        }

        /// <summary>
        /// Takes the four line coordinates, resolves each through ObtValor and converts the line
        /// with 0 as the fifth argument. Only the width that comes back is used. It is truncated to
        /// an int, so a width of 12.9 returns "12".
        /// </summary>
        string HazGetLineLength(string s)
        {
            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);
            if (ANResult.Length != 4)
            {
                String errorString = "LogicBuild - HazGetLineLength - La funcion no tiene 4 parametros ! :";
                foreach (string item in ANResult)
                {
                    errorString += "\r\n" + item;
                }
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(errorString);
            }

            // Each part is trimmed before ObtValor so that spaces after the commas do not reach
            // the resolver or the number parser.
            for (Int32 i = 0; i < ANResult.Length; i++)
            {
                ANResult[i] = ANResult[i].Trim();

                ANResult[i] = ObtValor(ANResult[i]);
            }

            Double[] Values = new double[4];

            for (Int32 i = 0; i < 4; i++)
                Values[i] = TextOperators.ParseaNumero(ANResult[i]);

            Double XX = 0, YY = 0, Width = 0;

            CYMEMEX_HMI_Converters.ConvertLineFromSVG2CFG(Values[0], Values[1], Values[2], Values[3], 0, ref XX, ref YY, ref Width);
            return ((int)Width).ToString();

        }

        /// <summary>
        /// Same conversion as HazGetLineLength, but it takes a fifth value from the caller instead
        /// of the fixed 0. It returns the converted origin as "X,Y", each with two decimals through
        /// GetDoubleAsString, rather than the width.
        /// </summary>
        string HazGetLinePos(string s)
        {
            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);
            if (ANResult.Length != 5)  
            {
                // If ThrowErrorDeveloper returns, the caller receives the literal "ERROR" in place
                // of a position.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetLinePos - La funcion no tiene 5 parametros ! : <" + ANResult?.ToString() + ">");

                return "ERROR";
            }

            for (Int32 i = 0; i < ANResult.Length; i++)
            {
                ANResult[i] = ObtValor(ANResult[i]);
            }

            Double[] Values = new double[5];

            for (Int32 i = 0; i < 5; i++)
                Values[i] = TextOperators.ParseaNumero(ANResult[i]);

            Double XX = 0, YY = 0, Width = 0;

            CYMEMEX_HMI_Converters.ConvertLineFromSVG2CFG(Values[0], Values[1], Values[2], Values[3], Values[4], ref XX, ref YY, ref Width);

            return (CYMEMEX_HMI_Parse.GetDoubleAsString(XX, 2) + "," + CYMEMEX_HMI_Parse.GetDoubleAsString(YY, 2));

        }

        /// <summary>
        /// Works out where a label's text lands on the console from four values: X, Y, a strike
        /// flag and a text scale.
        /// </summary>
        string HazGetLabelPos(string s)
        {
            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);
            if (ANResult.Length != 4)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetLabelPos - La funcion no tiene 4 parametros ! : <" + ANResult?.ToString() + ">");

                return "ERROR";
            }

            for (Int32 i = 0; i < ANResult.Length; i++)
            {
                ANResult[i] = ObtValor(ANResult[i]);
            }

            Double[] Values = new double[4];

            for (Int32 i = 0; i < 4; i++)
                Values[i] = TextOperators.ParseaNumero(ANResult[i]);

            // Size starts at 11 and becomes 17 only when the third value is exactly 0, following
            // the strike rule in the comment below.
            Double XX = 0, YY = 0, Size = 11;

            // el tercer parametro es bstrikee : 0 -> Strike 1:sin Srike
            if (Values[2] == 0)
                Size = 17;

            // adaptamos en funcion del cuarto elemento: text scale
            if (Values[3] > 0.0 && Values[3] != 1 && Values[3] < 10)
            {
                // Only a scale strictly between 0 and 10 that is not 1 changes the coordinates,
                // for example scale 1.5 turns X 40 into 60. A scale of 0, a negative scale, 1 or
                // 10 and above leaves X and Y as given.
                Values[0] = Values[0] * Values[3];
                Values[1] = Values[1] * Values[3];
            }


            // The text is measured as the fixed sample "TEST" in the default page font at the
            // chosen size. The converter writes the console position into XX and YY, which are
            // returned with two decimals.
            CYMEMEX_HMI_Converters.ConvertTextFromSVG2Console(Values[0], Values[1], "TEST", Cymemex.Common.ResourceLibrary.Constants.DefPageFontFamily, Size, null, ref XX, ref YY);

            return (CYMEMEX_HMI_Parse.GetDoubleAsString(XX, 2) + "," + CYMEMEX_HMI_Parse.GetDoubleAsString(YY, 2));
        }

        // Devocolve un array de 2 elementos con el centro del WIDGET , X e Y
        string HazGetObjectPos(string s)
        {
            // Accepts either the four-part form (class, X origin, Y origin, tag) or the seven-part
            // form described below. Only the seven-part form of measure-like classes is routed to
            // HazGetObjectMeasureTypePos.
            const int NElements = 4;
            const int NElementsMeasures = 7;

            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);

            // se le ha pasado dentro de la parentesis :
            // clase;XOrgen;Yorigen;tag_x_rempag[;tag_y_rempag;tag_grado_rempag]
            // para los tags que son un Measure aparte del nombre habrá que pasar el tipo de medida para conseguir la posición correcta del medidor
            // si no se pasa esa tag se asume que es una ZV o GX normales en donde no es necesaria esa información
            if (HMIDataObjMngr.TestStereotype("tMEASURE", ANResult[0]) || HMIDataObjMngr.TestStereotype("tCOUNTER", ANResult[0]) || HMIDataObjMngr.TestStereotype("tTOMA", ANResult[0]) || HMIDataObjMngr.TestStereotype("tSETTING", ANResult[0]) || HMIDataObjMngr.TestStereotype("tAnalogSetPoint", ANResult[0]))
            {
                // The array is passed on before ObtValor runs; HazGetObjectMeasureTypePos resolves
                // the parts itself. A seven-part input whose class is not one of these five falls
                // through and is handled from its first four parts like any other object.
                if (ANResult.Length == NElementsMeasures)   // hay que adaptar el valor de la tag en función del tipo de medida
                    return HazGetObjectMeasureTypePos(ANResult);
            }

            // Soportamos que vengan 7 parámetros (3 grupos) cuando el último son dos booleanos y tenemos que adaptar la tag en función de la posición del decimal
            if (ANResult.Length != NElements && ANResult.Length != NElementsMeasures)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetObjectPos - wrong number of parameters < " + NElements + "|" + NElementsMeasures + " > != <" + ANResult.Length + ">");
                return "ERROR";
            }

            // The class name in ANResult[0] also goes through ObtValor, so the TestStereotype
            // checks below test the resolved value, not the raw text.
            for (Int32 i = 0; i < ANResult.Length; i++)
            {
                ANResult[i] = ObtValor(ANResult[i]);
            }

            // Values holds only the three numbers at indexes 1 to 3: X origin, Y origin and the
            // tag value. Any extra parts of a seven-part input are ignored from here on.
            Double[] Values = new double[NElements - 1];

            for (Int32 i = 1; i < NElements; i++)
                Values[i - 1] = TextOperators.ParseaNumero(ANResult[i]);

            // Text objects skip conversion, and X and Y come back with a forced "." decimal
            // separator whatever the current culture is, for example 12.5 and 30 give "12.5,30".
            if (HMIDataObjMngr.TestStereotype("tTEXT", ANResult[0]))
            {
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";
                string sCentroX = Convert.ToString(Values[0], provider);
                string sCentroY = Convert.ToString(Values[1], provider);

                return sCentroX + "," + sCentroY;
            }

            Double centroX = 0, centroY = 0;

            // Frames, circuit breakers of this stereotype and circles use the origin as they are.
            // Clocks use the use-image conversion, and every other class uses the plain image
            // conversion with the third value.
            if (HMIDataObjMngr.TestStereotype("tFRAME", ANResult[0]) ||
                HMIDataObjMngr.TestStereotype("tHMICBR_2I", ANResult[0]) ||
                HMIDataObjMngr.TestStereotype("tCIRCLE", ANResult[0]))
            {
                centroX = Values[0];
                centroY = Values[1];
            }
            else
            {
                if (HMIDataObjMngr.TestStereotype("tINTERNALCLOCK", ANResult[0]) || 
                    HMIDataObjMngr.TestStereotype("tGPSCLOCK", ANResult[0])) // la señal es un reloj
                    CYMEMEX_HMI_Converters.ConvertUseImageFromSVG2CFG(Values[0], Values[1], Values[2], ref centroX, ref centroY);
                else 
                    CYMEMEX_HMI_Converters.ConvertImageFromSVG2CFG(Values[0], Values[1], Values[2], ref centroX, ref centroY);
            }
            // Truncated toward zero by the int cast, so 12.7 becomes 12 and -3.9 becomes -3. No
            // decimal separator therefore appears in the result.
            return ((int)centroX).ToString() + "," + ((int)centroY).ToString();
        }

        /// <summary>
        /// Follows the same steps as HazGetObjectPos. It also accepts a ten-part input, and that
        /// input is handled from its first four parts in the same way.
        /// </summary>
        string HazGetObjectPosAndLabelPos(string s)
        {
            const int NElements = 4;
            const int NElementsMeasures = 7;
            const int NElementsBitStrips = 10;

            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);

            // se le ha pasado dentro de la parentesis :
            // clase;XOrgen;Yorigen;tag_x_rempag[;tag_y_rempag;tag_grado_rempag]
            // para los tags que son un Measure aparte del nombre habrá que pasar el tipo de medida para conseguir la posición correcta del medidor
            // si no se pasa esa tag se asume que es una ZV o GX normales en donde no es necesaria esa información
            if (HMIDataObjMngr.TestStereotype("tMEASURE", ANResult[0]) || HMIDataObjMngr.TestStereotype("tCOUNTER", ANResult[0]) || HMIDataObjMngr.TestStereotype("tTOMA", ANResult[0]) || HMIDataObjMngr.TestStereotype("tSETTING", ANResult[0]) || HMIDataObjMngr.TestStereotype("tAnalogSetPoint", ANResult[0]))
            {
                if (ANResult.Length == NElementsMeasures)   // hay que adaptar el valor de la tag en función del tipo de medida
                    return HazGetObjectMeasureTypePos(ANResult);
            }

            // Soportamos que vengan 10 parámetros (4 grupos) cuando el último son dos booleanos y tenemos que adaptar la tag en función de la posición del decimal
            if (ANResult.Length != NElements && ANResult.Length != NElementsMeasures && ANResult.Length != NElementsBitStrips)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetObjectPosAndLabelPos - wrong number of parameters < " + NElements + "|" + NElementsMeasures + " > != <" + ANResult.Length + ">");
                return "ERROR";
            }

            for (Int32 i = 0; i < ANResult.Length; i++)
            {
                ANResult[i] = ObtValor(ANResult[i]);
            }

            // As in HazGetObjectPos, the tag value is kept in Values[2] and used only by the image
            // conversions.
            Double[] Values = new double[NElements - 1];

            for (Int32 i = 1; i < NElements; i++)
                Values[i - 1] = TextOperators.ParseaNumero(ANResult[i]);

            if (HMIDataObjMngr.TestStereotype("tTEXT", ANResult[0])) 
            {
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";
                string sCentroX = Convert.ToString(Values[0], provider);
                string sCentroY = Convert.ToString(Values[1], provider);

                return sCentroX + "," + sCentroY;
            }

            Double centroX = 0, centroY = 0;

            if (HMIDataObjMngr.TestStereotype("tFRAME", ANResult[0]) || 
                HMIDataObjMngr.TestStereotype("tHMICBR_2I", ANResult[0]) ||
                HMIDataObjMngr.TestStereotype("tCIRCLE", ANResult[0]) )
            {
                centroX = Values[0];
                centroY = Values[1];
            }
            else
            {
                if (HMIDataObjMngr.TestStereotype("tINTERNALCLOCK", ANResult[0]) || 
                    HMIDataObjMngr.TestStereotype("tGPSCLOCK", ANResult[0])) // la señal es un reloj
                    CYMEMEX_HMI_Converters.ConvertUseImageFromSVG2CFG(Values[0], Values[1], Values[2], ref centroX, ref centroY);
                else
                    CYMEMEX_HMI_Converters.ConvertImageFromSVG2CFG(Values[0], Values[1], Values[2], ref centroX, ref centroY);
            }
            return ((int)centroX).ToString() + "," + ((int)centroY).ToString();
        }

        /// <summary>
        /// Handles the seven-part measure form: tag or class, X origin, Y origin, tag value,
        /// show-units flag, value type and decimal position. ObtValor runs on every part here,
        /// because the callers pass the array unresolved.
        /// </summary>
        string HazGetObjectMeasureTypePos(string[] Cad) 
        {
            const int NElementsMeasures = 7;

            if (Cad.Length != NElementsMeasures)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetObjectMeasureTypePos - wrong number of parameters <" + NElementsMeasures + "> != <" + (Cad.Length) + ">");
                return "ERROR";
            }

            for (Int32 i = 0; i < Cad.Length; i++)
            {
                Cad[i] = ObtValor(Cad[i]);
            }

            string tag         = Cad[0];
            double XOrigen     = TextOperators.ParseaNumero(Cad[1]);
            double YOrigen     = TextOperators.ParseaNumero(Cad[2]);
            TextOperators.ParseaNumero(Cad[3]);
            // The units flag is true only when the resolved fifth part is exactly "1"; "true",
            // "01" or " 1" all count as false.
            bool bMostrarUnits = false; if (string.Compare(Cad[4], "1") == 0) bMostrarUnits = true;
            string ValueType   = Cad[5];
            double PosDecimal  = TextOperators.ParseaNumero(Cad[6]);

            // Only X is adjusted, using the tag, units flag, value type and the decimal position
            // truncated to an int. Y is returned as parsed, and both are truncated toward zero in
            // the result.
            CYMEMEX_HMI_Converters.AdjustXTextAndLabelElementsFromSVG2Consola(tag, bMostrarUnits, (int)PosDecimal, ValueType, ref XOrigen);

            return (((int)XOrigen).ToString() + "," + ((int)YOrigen).ToString());
        }

        /// <summary>
        /// Resolves and parses a width and a height, then hands them to GetPageSize; the string it
        /// returns is passed back as it is.
        /// </summary>
        string HazGetPageSize(string s)
        {
            s = EntreParent(s);

            string[] ANResult = TextOperators.SplitCSV(s);
            if (ANResult.Length != 2)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazGetPageSize - La funcion no tiene 2 parametros ! : <" + ANResult?.ToString() + ">");

                return "ERROR";
            }

            for (Int32 i = 0; i < ANResult.Length; i++)
            {
                ANResult[i] = ObtValor(ANResult[i]);
            }

            Double width  = TextOperators.ParseaNumero(ANResult[0]);
            Double height = TextOperators.ParseaNumero(ANResult[1]);

            return GetPageSize(width, height);
        }

        /// <summary>
        /// Cad[0] is a subfolder appended straight to RutaSalidaCFG with no separator added, and
        /// Cad[1] is the image source. The image is written as BMP there. Raster sources are also
        /// saved as SVG, and "SVG:Catalog" sources are also written in SVG form. upperFlg is passed
        /// to the BMP and catalog writers.
        /// </summary>
        string HazGenerateOnBMPFolder(string s, bool upperFlg = false)   // añade a la carpeta de imagenes (en la carpeta) general
        {
            string ret;
            s = EntreParent(s);
            try
            {
                string[] Cad = TextOperators.SplitCSV(s);
                if (Cad.Length != 2)
                {
                    String errorString = "LogicBuild - HazGenerateOnBMPFolder - Function must have 2 parameters ! :";
                    foreach (string item in Cad)
                    {
                        errorString += "\r\n" + item;
                    }
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(errorString);
                    return RESULT_FAIL;
                }

                for (Int32 i = 0; i < Cad.Length; i++)
                {
                    Cad[i] = Cad[i].Trim();

                    Cad[i] = ObtValor(Cad[i]);
                }
                // The folder is created before any writer runs. CreateDirectory does nothing when
                // the folder already exists.
                Directory.CreateDirectory(RutaSalidaCFG + Cad[0]);


                ret = "";
                // newconsole stays true unless the model family is "CPT" and the
                // "ExternalPrograms" reference group has Features. In that case it comes from the
                // "NewFormatProtecFich" attribute, and Convert.ToBoolean parses its text, so
                // "True" or "false" are accepted in any case.
                bool newconsole = true;

                if (IED_compilandose.ModelFamily == "CPT")
                    if (IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms")
                            .Features != null)
                        newconsole = System.Convert.ToBoolean(IED_compilandose.HMI.ReferenceGroups
                            .SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features.Attributes
                            .SingleOrDefault(at => at.Name == "NewFormatProtecFich").Value.ToString());

                // ret is assigned inside each dispatcher delegate and read at the end. The value
                // returned is whatever the last delegate assigned, so a later SVG step's result
                // replaces the BMP writer's result.
                GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                    {
                        ret = CYMEMEX_HMI_ImgMngr.ToBMPFile(Cad[1], RutaSalidaCFG + Cad[0], upperFlg, newconsole);
                    }
                );

                // grabar la imagen en formato SVG
                if (Cad[1].ToUpper().EndsWith(".BMP") ||
                    Cad[1].ToUpper().EndsWith(".JPG") || 
                    Cad[1].ToUpper().EndsWith(".PNG") ||
                    Cad[1].ToUpper().EndsWith(".GIF"))
                {
                    GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                        {
                            ret = CYMEMEX_HMI_ImgMngr.SaveBMPFile2SVGFile(Cad[1], (RutaSalidaCFG + Cad[0] + @"\"));
                        }
                    );
                }

                // grabar SVG en Catalog::Name en nuestro formato para los graficos en los SVG_i
                if (Cad[1].Contains("SVG:Catalog"))
                {
                    GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                        {
                            ret = SVGManager.ToSVGFile(Cad[1], (RutaSalidaCFG + Cad[0] + @"\"), upperFlg);
                        }
                    );
                }

                return ret;
            }
            catch (Exception ex)
            {

                // Any exception in splitting, folder creation, the attribute lookup or the writers
                // ends up here. The input and the flag are logged, UltimaOperFuncOK is cleared and
                // RESULT_FAIL is returned.
                AñadeAListaAvisosDeveloper("Build - HazGenerateOnBMPFolder - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada <" + s + "> flag:" + upperFlg.ToString(), LogicBuild.ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;

                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// The parameter order is the reverse of HazGenerateOnBMPFolder: Cad[0] is the source image
        /// name and Cad[1] the target folder, joined to RutaSalidaCFG with a backslash.
        /// </summary>
        string HazGenerateGifOnImageFolder(string s)   // añade a la carpeta de imagenes (en la carpeta) general
        {
            string ret;
            s = EntreParent(s);

            string[] Cad = TextOperators.SplitCSV(s);

            try
            {
                if (Cad.Length != 2)
                {
                    String errorString = "LogicBuild - HazGenerateGifOnImageFolder - La funcion no tiene 2 parametros ! :";
                    foreach (string item in Cad)
                    {
                        errorString += "\r\n" + item;
                    }
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(errorString);
                }

                for (Int32 i = 0; i < Cad.Length; i++)
                {
                    Cad[i] = Cad[i].Trim();

                    Cad[i] = ObtValor(Cad[i]);
                }

                Directory.CreateDirectory(RutaSalidaCFG + @"\" + Cad[1]);

                ret = "";

                GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(delegate
                    {
                        // The source name is prefixed with "image:file:" before it reaches
                        // ToGIFFile. The upper-case flag is fixed to false, and ToGIFFile's result
                        // is returned.
                        ret = CYMEMEX_HMI_ImgMngr.ToGIFFile("image:file:" + Cad[0], RutaSalidaCFG + @"\" + Cad[1], false);
                    }
                );

                return ret;
            }
            catch (Exception ex)
            {

                // The log entry carries the raw input. UltimaOperFuncOK is cleared and RESULT_FAIL
                // is returned.
                AñadeAListaAvisosDeveloper("Build - HazGenerateGifOnImageFolder - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;

                return RESULT_FAIL;
            }
        }


        /// <summary>
        /// Makes sure an image is ready in the temp images folder and returns "true" when an SVG or
        /// a GIF copy of it is available there. Otherwise it logs an error and returns "false";
        /// exceptions are logged and also give "false".
        /// </summary>
        string HazGetImageFile(string s)
        {
            s = EntreParent(s);

            string origenBMP = "";
            string origenSVG = null;
            string origenGif = null;

            try
            {
                string VarFile = ObtValor(s, 0);
                string altfile = string.Empty;

                // For a name ending in the BMP extension, for example a name X followed by that
                // extension, altfile becomes X with the GIF extension and VarFile becomes X with
                // the SVG extension. So a BMP request is looked up as its SVG and GIF versions.
                // Other names keep VarFile as given and altfile empty.
                if (VarFile.ToLower().EndsWith(Constants.lowerBMPFileDotExtension))
                {
                    int ipos = VarFile.ToLower().LastIndexOf(Constants.lowerBMPFileDotExtension);
                    altfile = VarFile.Substring(0, ipos) + Constants.lowerGIFFileDotExtension;
                    origenBMP = (RutaSalidaCFG + @"\" + altfile);
                    VarFile = VarFile.Substring(0, ipos) + Constants.lowerSVGFileDotExtension;
                }


                string SVGFullFileName = (RutaSalidaCFG + @"\" + VarFile);
                // The SVG is copied to temp, together with the files it references, only when it
                // exists in the output folder and is not yet in temp. If it is already in temp,
                // that copy is used as it is.
                if (System.IO.File.Exists(SVGFullFileName) && !System.IO.File.Exists(GlobalVariables.IToolTempImagesFolderPath + VarFile))
                {

                    origenSVG = CYMEMEX_Path.CopyImageFile2TempDir(SVGFullFileName);
                    SVG_Mngr.CopyFilesReferencedInSVGToDestiny(SVGFullFileName, GlobalVariables.IToolTempImagesFolderPath);

                }
                else 
                {
                    if (System.IO.File.Exists(GlobalVariables.IToolTempImagesFolderPath + VarFile))
                        origenSVG = GlobalVariables.IToolTempImagesFolderPath + VarFile;
                }

                // The GIF is copied to temp only if it exists in the output folder and is not yet
                // in temp. When altfile is empty or the GIF is nowhere, origenGif stays null.
                if (System.IO.File.Exists(origenBMP) && !System.IO.File.Exists(GlobalVariables.IToolTempImagesFolderPath + altfile))
                {
                    origenGif = CYMEMEX_Path.CopyImageFile2TempDir(origenBMP);
                }
                else if (!string.IsNullOrEmpty(altfile) && System.IO.File.Exists(GlobalVariables.IToolTempImagesFolderPath + altfile))
                {
                    origenGif = GlobalVariables.IToolTempImagesFolderPath + altfile;
                }






                // Both being empty means neither version was found in either place, so the build
                // gets an error entry naming VarFile.
                if (string.IsNullOrEmpty(origenSVG) && string.IsNullOrEmpty(origenGif))
                {
                    AñadeAListaAvisosDeveloper("Build - HazGetImageFile - No se encuentra la imagen : " + VarFile, LogicBuild.ERROR, CurrentBuildElement.Linea);
                    return "false";
                }
                return "true";

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetImageFile - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
                return "false";
            }
        }


		/// <summary>
		/// Copies a file inside the output folder, from the path in Cad[0] to the path in Cad[1],
		/// both relative to RutaSalidaCFG. It returns the unresolved Cad[1] text on success. When
		/// the source does not exist, or an exception is logged, it returns an empty string.
		/// </summary>
		string HazCopyFileToDestination(string s)	// copiar un fichero desde el temporal al destino
		{
            s = EntreParent(s);

            try
            {
				string[] Cad = s.SpecialSplitCSVParam(false);

				if (File.Exists(RutaSalidaCFG + ObtValor(Cad[0], 0)))
				{
					string Origen = CYMEMEX_Path.ExtractPathFromFullPath(Cad[1]);
					// The destination folder is created under RutaSalidaCFG before the copy so
					// that Try2FileCopy has somewhere to write.
					CYMEMEXFileMngr.CreateDirectoryIfNotExist(RutaSalidaCFG, Cad[1].Trim());
					CYMEMEXFileMngr.Try2FileCopy(RutaSalidaCFG + ObtValor(Cad[0], 0), RutaSalidaCFG + ObtValor(Cad[1], 0), true, true); 
					return Cad[1];
				}
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazCopyFileToDestination - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
			}
			return string.Empty;
		}

        /// <summary>
        /// Copies a template from the Templates folder under the common app data folder to an
        /// absolute destination, creating its folder and replacing any existing file. The split and
        /// ObtValor run before the try, so errors there are not caught here.
        /// </summary>
        string HazCopyFileInAppDataFolderTemplateToDestination(string s)	// copiar un fichero desde el temporal al destino
        {
            s = EntreParent(s);
            string[] Cad = s.SpecialSplitCSVParam(false);

            string fileFullNameOrg = Constants.CommonAppDataFolder + @"Templates\" + ObtValor(Cad[0], 0);
            string fileFullNameDst = ObtValor(Cad[1], 0);

            try
            {
                if (File.Exists(fileFullNameOrg))
                {
                    string path = CYMEMEX_Path.ExtractPathFromFullPath(fileFullNameDst);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // The old destination is deleted first, so a failed copy leaves no stale file
                    // behind under that name.
                    if (File.Exists(fileFullNameDst))
                    {
                        File.Delete(fileFullNameDst);
                    }
                    CYMEMEXFileMngr.Try2FileCopy(fileFullNameOrg, fileFullNameDst, false, true);
                    // When the template does not exist, the method falls through to return an
                    // empty string without any warning and without clearing UltimaOperFuncOK.
                    return fileFullNameDst;
                }
            }
            catch (Exception ex)
            {
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ErrorCopyingFile") + " " + fileFullNameOrg);
                AñadeAListaAvisosDeveloper("Build - HazCopyFileInAppDataFolderTemplateToDestination - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same copy as the app data version, but the template path comes from the IDF name and the
        /// compiling model's type. A GZip-compressed template is unpacked first.
        /// </summary>
        string HazCopyFileInModelsDataFolderTemplateToDestination(string s)	// copiar un fichero desde el temporal al destino
        {
            s = EntreParent(s);
            string[] Cad = s.SpecialSplitCSVParam(false);

            string fileFullNameOrg = ProfilesFunctions.GetTemplateFullPathFromIDFName(ObtValor(Cad[0], 0), IED_compilandose.ModelType);
            var strPath = "";
            var strExt = "";
            CYMEMEX_Path.SplitExtensionFromFilename(fileFullNameOrg, ref strPath, ref strExt);
            // The upper-cased extension must be in the compressed list and GZip.IsCompress must
            // confirm the file. A plain file with such an extension is then copied as it is.
            if (Constants.CompressBBDDFileExtensions.Contains(strExt.ToUpper()) && GZip.IsCompress(@fileFullNameOrg))
            {
                // The unpacked copy is named after the template file inside the local profiles
                // folder, and it becomes the copy source from here on.
                var decompress2Dir = GlobalVariables.LocalAppDataProfilesFolder + Path.GetFileName(fileFullNameOrg);
                if (!ProfilesFunctions.CopyAndDecompressProfileToTemp(fileFullNameOrg, decompress2Dir))
                {
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ErrorCopyingFile") + " " + fileFullNameOrg);
                    AñadeAListaAvisosDeveloper("Build - HazCopyFileInModelsDataFolderTemplateToDestination", LogicBuild.ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return String.Empty;
                }
                else
                {
                    fileFullNameOrg = decompress2Dir;
                }
            }

            string fileFullNameDst = ObtValor(Cad[1], 0);

            try
            {
                // If the resolved source, original or unpacked, does not exist, an empty string is
                // returned with no warning.
                if (File.Exists(fileFullNameOrg))
                {
                    string path = CYMEMEX_Path.ExtractPathFromFullPath(fileFullNameDst);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    if (File.Exists(fileFullNameDst))
                    {
                        File.Delete(fileFullNameDst);
                    }
                    CYMEMEXFileMngr.Try2FileCopy(fileFullNameOrg, fileFullNameDst, false, true);
                    return fileFullNameDst;
                }
            }
            catch (Exception ex)
            {
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ErrorCopyingFile") + " " + fileFullNameOrg);
                AñadeAListaAvisosDeveloper("Build - HazCopyFileInModelsDataFolderTemplateToDestination - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
            }
            return string.Empty;
        }

        /// <summary>
        /// Starts a new XML document in fileXML and returns the argument unchanged, without
        /// EntreParent.
        /// </summary>
        string HazNewXMLFileToXDocument(string s)
        {
            fileXML.NewxDoc();
            return s;
        }

        /// <summary>
        /// Opens an XML file in fileXML and returns its path. A blank name, a missing file or a
        /// false from Abre produces a user warning, clears UltimaOperFuncOK and returns an empty
        /// string. An exception is only logged for the developer and leaves the flag as it was.
        /// </summary>
        string HazReadXMLFileToXDocument(string s)	// carga un fichero simple
		{
            s = EntreParent(s);
            try
            {
                string VarFile = ObtValor(s, 0);
                if (!string.IsNullOrEmpty(VarFile) && System.IO.File.Exists(VarFile) && Cymemex.Common.ResourceLibrary.FileParsers.fileXML.Abre(VarFile))
                    return VarFile;

                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("File") + " " + VarFile + " " + UITextLookupConverter.Traduccion("ErrorMsgNotFound"));
                UltimaOperFuncOK = false;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazReadXMLFileToXDocument - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
            }
            return string.Empty;
        }


        /// <summary>
        /// The argument is ignored; the current output folder is returned.
        /// </summary>
        string HazGetDestinationFolder(string s)
        {
            return RutaSalidaCFG;
        }
        /// <summary>
        /// The argument is ignored; the current output file name is returned.
        /// </summary>
        string HazGetDestinationFile(string s)
        {
            return FileSalidaCFG;
        }

        /// <summary>
        /// A null TypeFile is returned as an empty string, so callers always get a string they can
        /// concatenate.
        /// </summary>
        string HazGetTypeFile(string s)
        {
            if (TypeFile == null)
                return string.Empty;
            return TypeFile;
        }




        /// <summary>
        /// Returns whatever EntreParent yields from the input, without resolving it through
        /// ObtValor.
        /// </summary>
        string HazLiteralString(string s)	// devuelve una literal
		{
            s = EntreParent(s);
            return s;
        }

        /* transforma un número en decimal o hexadecimal de 16 bits */
        //siempre devolverá un decimal con el valor del hexadecimal
        //si ese valor no tiene 0x al principio se devuelve tal cual
        string HazDecOrHexToUint16(string s)
        {
            // Turns "0x1F" into "31" and "0X10" into "16", because the value is lower-cased first.
            // A value without the prefix, such as "42", is returned lower-cased and not validated.
            // Bad hex digits or more than eight of them throw inside Convert.ToInt32; that is
            // logged, UltimaOperFuncOK is cleared and "" is returned.
            try
            {
				s = EntreParent(s);
				string VarValue = ObtValor(s.Trim());
                VarValue = VarValue.ToLower();
				if (VarValue.StartsWith("0x"))
				{
					VarValue = VarValue.Substring(2);
					// Convert.ToInt32 with base 16 reads up to eight hex digits as a 32-bit
					// two's-complement value, so "0xFFFFFFFF" gives "-1".
					Int32 Valor = Convert.ToInt32(VarValue, 16);
					return Valor.ToString();
				}

				return VarValue;
			}
			catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazDecOrHexToUint16 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, LogicBuild.ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
            }
            return "";
        }
        #endregion SVG_specific_functions
        #endregion Functions
	}
}

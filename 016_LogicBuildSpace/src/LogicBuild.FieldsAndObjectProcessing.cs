/*
 * Evaluates build elements one at a time. It turns each element's value expression into bytes on
 * the working output streams, stores meta-variables, raises user warnings and errors, and prints a
 * build log. ProcessObject evaluates and writes a value, ProcessNoWrite only evaluates and stores
 * meta-variables, and ProcessBreak dumps the current references and variables as a developer
 * warning. All three share instance state: CurrentBuildElement, the BuildMetaVar store, the byte
 * lists FlujoBytesTrabajo and FlujoBytesToChk, the log mode ModoLog and the flags
 * UltimaOperFuncOK, ExportacionPerfecta and ChkSyntax. The processing methods can set
 * UltimaOperFuncOK to false but never set it back to true, so without a reset between calls, one
 * failed element makes every later call return false. The rest of the file declares the module's
 * state, a lookup table of HMI image types and the buildAction record.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Documents;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {



        /// <summary>
        /// Public, static and not readonly, so these result and message strings are shared by every
        /// LogicBuild instance and any code can reassign them; OpMsg and ProcStatMsg start empty.
        /// </summary>
        public static String RESULT_FAIL = "FAIL";
        public static String RESULT_OK = "OK";
        public static String ExportMsg = "Export";
        public static String ExportProcStatMsg = "ExportProcessStatus";
        public static String ValidateMsg = "Validate";
        public static String ValidateProcStatgMsg = "ValidateProcessStatus";
        public static String OpMsg = "";
        public static String ProcStatMsg = "";


        // El diccionario tiene una clave de cuál es el dispositivo y otra de cuál es el fichero añadido .bin. En este caso los ficheros no son binarios, sino que son archivos generados en las actividades de build+export
        public static Dictionary<string, Dictionary<string, String>> diccos = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Uses the same two-level keys as diccos, but each entry holds a StringWriter instead of a
        /// string; as static fields, both dictionaries are shared by all LogicBuild instances.
        /// </summary>
        public static Dictionary<string, Dictionary<string, StringWriter>> StringWriterdiccos = new Dictionary<string, Dictionary<string, StringWriter>>();

        /// <summary>
        /// Resolved from the Unity container while each LogicBuild is constructed, so an
        /// IEventAggregator must already be registered at that point or construction fails.
        /// </summary>
        IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

        private List<BackGroundProcessConf> listPendingWorks = new List<BackGroundProcessConf>();
        private object lockObj = new object();

        // Atributo que identifica cuál es la objeto padre de un controlador. 
        // Desde la version  de FW 20.04.15.005 se incluyen en todos las clases de los controladores.
        private string autorelatedelementsOld = "";

        /// <summary>
        /// Starts at the root of drive C; FileSalidaCFG and TypeFile start empty until assigned.
        /// </summary>
        public string RutaSalidaCFG = "C:\\";
        public string FileSalidaCFG = string.Empty;
        public string TypeFile = string.Empty;
        /// <summary>
        /// Listado de Objetos con los aviosos salidos de la generacion 
        /// OPER.YEAR.MONTH.DAY
        /// </summary>
        private static List<avisoBuild> ListaAvisosDeveloper = new List<avisoBuild>();
        /// <summary>
        /// Static like ListaAvisosDeveloper, so messages gathered here stay visible to later builds
        /// and to other instances unless the list is cleared.
        /// </summary>
        private static List<string> ListaAvisosUsuario = new List<string>();

        /// <summary>
        /// Static floats shared by all instances; both start at zero.
        /// </summary>
        static private float PasosTotalesBarra = 0;
        static private float PasoActualBarra = 0;

        // Flujo de bytes a buildear, y de bytes ya building
        private List<byte> FlujoBytesTrabajo = new List<byte>(65536);
        /// <summary>
        /// In ProcessObject, bytes are appended here only for elements whose valueToChk evaluates
        /// to a non-empty string, right after the same value is appended to FlujoBytesTrabajo;
        /// 65536 is only the starting capacity, and the list grows past it.
        /// </summary>
        private List<byte> FlujoBytesToChk = new List<byte>(65536);   // Flujo con los bytes a generar y chk

        // Estructura en la que se guarda la informaciono de los bloques creados 
        public List<string> BloqueInfosGlobal = new List<string>();


        private List<byte> FlujoBytesSalida = new List<byte>(65536);   // Flujo de los bytes una vez en serie


        private FileCOD fileCOD = new FileCOD();
        private List<buildAction> ListaAction = new List<buildAction>();             // La lista de las acciones de compilar
        private List<buildElement> ListaElemActiva = new List<buildElement>();
        private Stack<List<buildElement>> PilaListaEnCurso = new Stack<List<buildElement>>();

        private string BuildXMLFile = "";
        /// <summary>
        /// ProcessObject and ProcessNoWrite both write to BuildMetaVar, including its reserved
        /// "value" entry, while ProcessBreak lists BuildMetaVar together with every entry of
        /// BuildMetaRef.
        /// </summary>
        metaRef BuildMetaRef = new metaRef();
        metaVar BuildMetaVar = new metaVar();
        RefList BuildRefList = new RefList();

        /// <summary>
        /// Plain pair of integers with public fields; the parameterless constructor leaves both at
        /// zero.
        /// </summary>
        public class parCode_SubCode
        {
            public int Code;
            public int SubCode;
            public parCode_SubCode() { }
            public parCode_SubCode(int nCode, int nSubCode) { Code = nCode; SubCode = nSubCode; }
        }

        public List<parCode_SubCode> ParesBlockCode = new List<parCode_SubCode>();

        /// <summary>
        /// Each processing method below assigns its element here as its first step; the field
        /// starts as an empty element rather than null.
        /// </summary>
        buildElement CurrentBuildElement = new buildElement();
        buildAction CurrentBuildAction = new buildAction();

        Dictionary<string, List<Task>> ArrayDict = new Dictionary<string, List<Task>>();

        private DataSet importDataSet = new DataSet();

        /// <summary>
        /// In mode 1 ProcessObject prints one line per element, the evaluated description and
        /// value; in mode 2 both processing methods print the XML line, the raw value expression,
        /// meta-variable assignments and the written format instead; any other value prints
        /// neither.
        /// </summary>
        public int ModoLog = 1;       // 1 : Normal  - 2 : Pesado

        List<string> TextosBuild = new List<string>();
        /// <summary>
        /// When non-empty it is appended to the element's log output, in parentheses in mode 1 and
        /// in quotes in mode 2.
        /// </summary>
        private string IntermediateValue = "";

        private byte[] IEDSerializadoComprimido = new byte[0];
        private bool buildICFzipped = true;

        /// <summary>
        /// Holds a message with its numeric code and line; the parameterless constructor leaves the
        /// message empty and both numbers at zero.
        /// </summary>
        public class avisoBuild
        {
            private int Codigo;
            private int Linea;
            private String Mensaje = "";

            public avisoBuild() { }
            public avisoBuild(String nMen, int nCodigo, int nLine)
            {
                Mensaje = nMen;
                Codigo = nCodigo;
                Linea = nLine;
            }

        }
        #region DECLARACION FUNCIONES PARA INTERFAZ CON BuiFCFG

        char EncontradoExtrac = ' ';
        string UltimaMarcaVista = "";
        string UltimoAtributoVisto = "";
        string UltimoValorAttrib = "";
        string UltDescDeObjeto = "";
        string RutaDesc = "";
        /// <summary>
        /// Default column count; ProcessObject overwrites it from an InColumns(n) log format, and
        /// sets it to 0 when n fails to parse.
        /// </summary>
        int NumColsLog = 2;
        string CadLineaActual = "";

        char[] BufXML = new char[8192];
        string RutaXML = "";

        /// <summary>
        /// Record of unit strings that all default to empty; neither constructor assigns noUnit, so
        /// every instance keeps its initializer value.
        /// </summary>
        class unidMinolio
        {
            public String id = "";
            public string idpublic = "";
            public string acronym = "";
            public string text = "";
            public string text_id = "";
            public string SIUnit = "";
            public string multiplier = "";
            public string unid_ord = "";
            public string noUnit = "MsgTextoNulo";

            public unidMinolio()
            {

            }
            public unidMinolio(string nid, string nidpublic, string nacronym, string ntext, string ntext_id, string nSIUnit, string nMultiplier, string nunid_ord)
            {

                this.id = nid;
                this.idpublic = nidpublic;
                this.acronym = nacronym;
                this.text = ntext;
                this.text_id = ntext_id;
                this.SIUnit = nSIUnit;
                this.multiplier = nMultiplier;
                this.unid_ord = nunid_ord;
            }

        }

        List<unidMinolio> ListaUnidCymemexLog = new List<unidMinolio>();

        // Variables para la inteface con MINOLIO
        string FormatoExportandose = "";
        string TypeExportandose = "";

        public bool SacarLogs = true;


        /// <summary>
        /// ProcessObject sets this to false when a value could not be written and never sets it
        /// back, so it reports whether any write in the run failed.
        /// </summary>
        public bool ExportacionPerfecta = true;

        /// <summary>
        /// When false, ProcessObject still evaluates the element's value but then returns false
        /// before logging, raising alerts or writing bytes.
        /// </summary>
        private bool ChkSyntax = true;

        /// <summary>
        /// Shared failure flag: an element's throwError or an exception sets it to false, and while
        /// it stays false both processing methods return false.
        /// </summary>
        bool UltimaOperFuncOK = true;

        /// <summary>
        /// Tree node that is either a leaf carrying DatoUnico (SoyDatoUnico true) or a branch whose
        /// data lives in Hijos; for example, the string-array constructor given A and B builds a
        /// branch with two leaves, A and B.
        /// </summary>
        private class elemListaLlaves
        {
            public bool SoyDatoUnico = false;
            public string DatoUnico = "";
            public List<elemListaLlaves> Hijos = new List<elemListaLlaves>();

            public elemListaLlaves() { }
            public elemListaLlaves(string Dato)
            {
                SoyDatoUnico = true;
                DatoUnico = Dato;
            }

            /// <summary>
            /// Deep copy: child nodes are copied recursively, so changing the copy's tree leaves
            /// Llave2 untouched; a leaf copies only its flag and string.
            /// </summary>
            public elemListaLlaves(elemListaLlaves Llave2)
            {

                SoyDatoUnico = Llave2.SoyDatoUnico;
                DatoUnico = Llave2.DatoUnico;
                if (!SoyDatoUnico)
                {
                    foreach (elemListaLlaves Ll in Llave2.Hijos)
                    {
                        Hijos.Add(new elemListaLlaves(Ll));
                    }
                }
            }

            public elemListaLlaves(string[] Unid)
            {
                SoyDatoUnico = false;
                foreach (string str in Unid)
                {
                    Hijos.Add(new elemListaLlaves(str));
                }
            }

            /// <summary>
            /// Turns a leaf into a branch; the old DatoUnico string is kept but no longer counts,
            /// because SoyDatoUnico becomes false.
            /// </summary>
            public void AñadeDato(string Dato)
            {
                SoyDatoUnico = false;
                Hijos.Add(new elemListaLlaves(Dato));
            }
            public void AnadeListaDatos(string[] Unid)
            {
                SoyDatoUnico = false;
                foreach (string str in Unid)
                {
                    Hijos.Add(new elemListaLlaves(str));
                }
            }
            /// <summary>
            /// Adds the given node itself rather than a copy, so later changes to ListaLlave also
            /// show up inside this tree.
            /// </summary>
            public void AnadeListaDatos(elemListaLlaves ListaLlave)
            {
                SoyDatoUnico = false;
                Hijos.Add(ListaLlave);
            }
        }

        Stack<elemListaLlaves> PilaLlaves = new Stack<elemListaLlaves>();

        private int LogIndent = 2;

        private List<originInfoStruct> FCDAorigins_ISC_InfoList = new List<originInfoStruct>();
        private List<HMIDataObject> listHDO = new List<HMIDataObject>();
        private Stopwatch stopwatch = CYMEMEXRegisterTime.Create();

        /// <summary>
        /// Handles a writing element. It skips the element when writeIf evaluates to "false",
        /// evaluates the value, applies column log settings, raises warnings or errors, logs the
        /// element, stores any requested meta-variable and appends the value's bytes to the working
        /// stream. Returns false on a raised error, an exception, disabled syntax checking or an
        /// earlier failure still recorded in UltimaOperFuncOK; a skipped element returns true.
        /// </summary>
        private bool ProcessObject(buildElement Elem, int nivel = 0)
        {


            // A level of 0 turns tracing off; otherwise the level is traced and raised by one for
            // the nested evaluations.
            if (nivel != 0)
            {
                TracerScreen.WriteLine(nivel, "ProcessObject()");
                nivel++;
            }

            try
            {

                CurrentBuildElement = Elem;

                // Miramos validez 
                String SiValido = "";
                if (Elem.writeIf != null)
                {
                    SiValido = ObtValor(Elem.writeIf, nivel);
                }

                // The value is lower-cased before the test, so "False" or "FALSE" also skips the
                // element; skipping counts as success and writes nothing.
                if ((SiValido.Length > 0) && (SiValido.ToLower().Equals("false")))
                {
                    return true;
                }

                String Valor = "";

                // Text-format values go through the ObtValor overload with extra false flags;
                // every other format uses the plain overload.
                if (Elem.format.Equals("text"))
                {
                    Valor = ObtValor(Elem.value, false, false, nivel, false);
                }
                else
                {
                    Valor = ObtValor(Elem.value, nivel);
                }

                // No se genera nada, pero si le quitamos estas líneas el log sale desalineado
                if (!ChkSyntax)
                {
                    return false;
                }

                String ValorVV = "";

                // Only the emptiness of ValorVV matters below: it decides whether the check stream
                // gets a copy of Valor.
                if (Elem.valueToChk != null)
                {
                    ValorVV = ObtValor(Elem.valueToChk, nivel);
                }

                SacarArrayEnCols = false;
                PrintLogLastBlock("\r\n");
                if (ModoLog == 2)
                    PrintIndentLogLastBlock("<object> ");

                if (Elem.logDescFormat != null)
                {
                    if (Elem.logDescFormat.Length > 0)
                    {
                        int NumCols = 0;

                        // For example, with "InColumns(4)" and EntreParent returning "4",
                        // NumColsLog becomes 4 and cColumna restarts at 0.
                        if (Elem.logDescFormat.Contains("InColumns("))
                        {
                            string Parentizado = EntreParent(Elem.logDescFormat);
                            try
                            {
                                NumCols = int.Parse(Parentizado);
                            }
                            catch (Exception)
                            {
                                // If the parse throws, NumCols stays 0, so column mode still
                                // switches on below but with NumColsLog set to 0.
                                PrintLogLastBlock(" " + Translation.UITextLookupConverter.Traduccion("COLUMNS LOG NUMBER WRONG!")
                                           + " " + Elem.logDescFormat);
                            }
                            SacarArrayEnCols = true;
                            NumColsLog = NumCols;
                            cColumna = 0;
                        }

                    }
                }

                string sIntermediateValue = "";
                if (IntermediateValue.Length > 0)
                    sIntermediateValue = "   (" + IntermediateValue + ")";


                // Stored before throwWarning and throwError are evaluated, and again afterwards if
                // refMetaVar is "value".
                BuildMetaVar.Set("value", Valor);



                // Miramos si añadimos unas de las alertas
                if ((Elem.throwWarning.Length > 0) && ObtValor(Elem.throwWarning, nivel).Equals("true"))
                {
                    string NuevoMensaje = "";
                    // For example, "Low level $ref" has its $ at index 10, so fff is 9: the text
                    // "Low level" is translated and the tail "$ref" is evaluated, giving
                    // "translated text : result". Without a $, or with it at index 0 or 1, the
                    // whole message is translated.
                    int fff = Elem.warningMessage.IndexOf("$") - 1;
                    if (fff > 0)
                    {
                        string cca2 = Elem.warningMessage.Substring(Elem.warningMessage.IndexOf("$"));
                        string Dato = ObtValor(cca2);
                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.warningMessage.Substring(0, fff));
                        NuevoMensaje = NuevoMensaje + " : " + Dato;
                    }
                    else
                    {
                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.warningMessage);
                    }

                    // A warning is only recorded; processing continues and the value is still
                    // written.
                    AñadeAvisoUsuario(NuevoMensaje, "WARNING");
                }

                // Miramos si añadimos unas de las alertas
                if ((Elem.throwError.Length > 0) && ObtValor(Elem.throwError, nivel).Equals("true"))
                {
                    string NuevoMensaje = "";
                    int fff = Elem.ErrorMessage.IndexOf("$") - 1;
                    if (fff > 0)
                    {
                        string cca2 = Elem.ErrorMessage.Substring(Elem.ErrorMessage.IndexOf("$"));
                        string Dato = ObtValor(cca2, nivel);
                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.ErrorMessage.Substring(0, fff));
                        NuevoMensaje = NuevoMensaje + " : " + Dato;
                    }
                    else
                    {
                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.ErrorMessage);
                    }


                    // An error stops the element before any of its bytes are written and marks the
                    // whole operation as failed.
                    AñadeAvisoUsuario(NuevoMensaje, "ERROR");
                    UltimaOperFuncOK = false;
                    return false;
                }



                if ((SiValido.Length > 0) && ModoLog == 2)
                    PrintLogLastBlock(" writeIf=\"" + Elem.writeIf + "\"  -> " + SiValido);



                if (!SiValido.Equals("false"))
                {


                    // In mode 1 the evaluated logDesc is preferred; the evaluated name is used
                    // only when logDesc is null or empty, and nothing is printed if both are
                    // missing.
                    if (ModoLog == 1)
                    {
                        if ((Elem.logDesc != null) && (Elem.logDesc.Length > 0))
                        {
                            PrintIndentLogLastBlock(" " + ObtValor(Elem.logDesc, 0, true) + ": " + Valor + sIntermediateValue);
                        }
                        else if (Elem.name != null)
                        {
                            PrintIndentLogLastBlock(" " + ObtValor(Elem.name, 0, true) + ": " + Valor + sIntermediateValue);
                        }
                    }

                    if (ModoLog == 2)
                    {
                        PrintLogLastBlock("\r\n -- Linea " + Elem.Linea.ToString() + "    value=\"" + Elem.value + "\"  --> " + Valor);

                    }

                    // Miramos si hemos recibido una solicitud de almacenar alguna meta-variable
                    if ((Elem.refMetaVar != null) && (Elem.refMetaVar.Length > 0))
                    {
                        if (ModoLog == 2)
                            PrintLogLastBlock("  metaVar:" + Elem.refMetaVar + " = " + Valor);

                        BuildMetaVar.Set(Elem.refMetaVar, Valor);
                    }


                    if ((ModoLog == 2) && (IntermediateValue.Length > 0))
                        PrintLogLastBlock("  \"" + IntermediateValue + "\"");



                    if (ModoLog == 2)
                        PrintLogLastBlock("  Write:" + Elem.format + " -> " + Valor);

                    bool Genereado = false;


                    // A null value is written as an empty string only for formats containing
                    // "uchar"; for any other format nothing is written and the element is reported
                    // as invalid.
                    if ((Valor != null)|| ((Valor == null) && Elem.format.Contains("uchar")))
                    {
                        if (Valor == null)
                            Valor = String.Empty;
                        // Añadimos valor a la salida
                        Genereado = WriteValueToByteList(ref FlujoBytesTrabajo, Elem.format, Valor);


                        // Añadimos valor a la CHK si hay valor a verificar
                        if (!String.IsNullOrEmpty(ValorVV))
                        {
                            // The same Valor is written in the same format, so the check stream
                            // receives a copy of this element's output bytes.
                            WriteValueToByteList(ref FlujoBytesToChk, Elem.format, Valor);
                        }
                    }


                    // Comprobamos que todo ha sido bien
                    if (!Genereado)
                    {
                        // An invalid value is reported to the user and clears ExportacionPerfecta,
                        // but on its own does not make the method return false.
                        ErrorUsuario_ValorInvalido(Elem);
                        ExportacionPerfecta = false;
                    }
                }

                // May be false from an earlier element, not just this one.
                if (!UltimaOperFuncOK)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported to the developer with its stack trace and the
                // element's XML line, then to the user as an internal error, and the operation is
                // marked failed.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ProcessObject - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n Linea XML : " + Elem.Linea.ToString());


                UltimaOperFuncOK = false;
                AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("InternalError") + " " + ex.Message, "ERROR");
                return false;

            }
        }


        /// <summary>
        /// Handles an element that writes no bytes: it evaluates the value under an optional
        /// setMetaVarIf condition, stores it in the requested meta-variable and in "value", and
        /// raises warnings or errors. The return value follows the same failure rules as
        /// ProcessObject.
        /// </summary>
        private bool ProcessNoWrite(buildElement Elem, int nivel = 0)
        {


            if (nivel != 0)
            {
                TracerScreen.WriteLine(nivel, "ProcessNoWrite()");
                nivel++;
            }

            try
            {

                CurrentBuildElement = Elem;

                // Si nos hemos visto que no hay setMetaVarIf, o que el IF es verdadero, hacemo chicha


                bool FinalCumpleIf = true;

                // Only an explicit "false", after trimming and lower-casing, disables the element;
                // an empty or unrecognised result leaves FinalCumpleIf true.
                if ((Elem.setMetaVarIf != null) && (Elem.setMetaVarIf.Length > 0))
                {
                    string SiQueCumple = ObtValor(Elem.setMetaVarIf, nivel);

                    SiQueCumple = SiQueCumple.Trim();
                    SiQueCumple = SiQueCumple.ToLower();

                    if (SiQueCumple.Equals("true"))
                    {
                        FinalCumpleIf = true;
                    }
                    else if (SiQueCumple.Equals("false"))
                    {
                        FinalCumpleIf = false;
                    }
                }
                // When the condition fails, Valor stays empty, and that empty string is what gets
                // stored in "value" below.
                String Valor = "";
                if (FinalCumpleIf)
                {
                    Valor = ObtValor(Elem.value, nivel);



                    if (ModoLog == 2)
                        PrintIndentLogLastBlock("<noWrite> ");

                    if (ModoLog == 2)
                        PrintLogLastBlock("\r\n -- Linea " + Elem.Linea.ToString() + "     value=\"" + Elem.value + "\"  --> " + Valor);
                }


                // Miramos si hemos recibido una solicitud de almacenar alguna meta-variable
                if ((Elem.refMetaVar != null) && (Elem.refMetaVar.Length > 0))
                {
                    if (FinalCumpleIf)
                    {
                        if (ModoLog == 2)
                            PrintLogLastBlock("  metaVar:" + Elem.refMetaVar + " = " + Valor);



                        // The comparison is exact and case-sensitive; with "No", Set also receives
                        // a token made by wrapping the variable name in the meta-variable start
                        // and end markers.
                        if (Elem.resolveMetaVar == "No")
                        {
                            BuildMetaVar.Set(Elem.refMetaVar, BuildMetaVar.strStartMetavar + Elem.refMetaVar + BuildMetaVar.strEndMetavar, Valor);
                        }
                        else
                        {
                            BuildMetaVar.Set(Elem.refMetaVar, Valor);
                        }
                    }
                }


                if ((IntermediateValue.Length > 0) && (ModoLog == 2))
                    PrintLogLastBlock("  \"" + IntermediateValue + "\"");

                // "value" is updated even when the condition failed, unlike refMetaVar, which
                // keeps its old content in that case.
                if (Elem.resolveMetaVar == "No")
                {
                    BuildMetaVar.Set("value", BuildMetaVar.strStartMetavar + "value" + BuildMetaVar.strEndMetavar, Valor);
                }
                else
                {
                    BuildMetaVar.Set("value", Valor);
                }



                // Miramos si añadimos unas de las alertas
                if ((Elem.throwWarning.Length > 0) && ObtValor(Elem.throwWarning, nivel).Equals("true"))
                {
                    string NuevoMensaje = "";
                    int fff = Elem.warningMessage.IndexOf("$") - 1;
                    // Unlike in ProcessObject, a $ at index 1 also splits the message here,
                    // leaving an empty prefix; the tail is resolved through
                    // BuildMetaVar.ResolveMetaVars instead of ObtValor.
                    if (fff >= 0)
                    {
                        string cca2 = Elem.warningMessage.Substring(Elem.warningMessage.IndexOf("$"));

                        string Dato = "";
                        if (cca2 != null)
                        {
                            Dato = BuildMetaVar.ResolveMetaVars(cca2,true);
                        }

                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.warningMessage.Substring(0, fff));
                        NuevoMensaje = NuevoMensaje + " : " + Dato;
                    }
                    else
                    {
                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.warningMessage);
                    }

                    AñadeAvisoUsuario(NuevoMensaje, "WARNING");
                }

                // Miramos si añadimos unas de las alertas
                if ((Elem.throwError.Length > 0) && ObtValor(Elem.throwError, nivel).Equals("true"))
                {
                    string NuevoMensaje = "";
                    int fff = Elem.ErrorMessage.IndexOf("$") - 1;
                    if (fff >= 0)
                    {
                        string cca2 = Elem.ErrorMessage.Substring(Elem.ErrorMessage.IndexOf("$"));

                        string Dato = "";
                        if (cca2 != null)
                        {
                            Dato = BuildMetaVar.ResolveMetaVars(cca2,true);
                        }

                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.ErrorMessage.Substring(0, fff));
                        NuevoMensaje = NuevoMensaje + " : " + Dato;
                    }
                    else
                    {
                        NuevoMensaje = Translation.UITextLookupConverter.Traduccion(Elem.ErrorMessage);
                    }


                    // As in ProcessObject, an error returns false at once and leaves
                    // UltimaOperFuncOK false for the calls that follow.
                    AñadeAvisoUsuario(NuevoMensaje, "ERROR");
                    UltimaOperFuncOK = false;
                    return false;
                }


                if (!UltimaOperFuncOK)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ProcessNoWrite - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n Linea XML : " + Elem.Linea.ToString());

                AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("InternalError") + " " + ex.Message, "ERROR");
                UltimaOperFuncOK = false;
                return false;
            }
        }

        /// <summary>
        /// Debug stop that changes no output: it builds a text listing the element's name and XML
        /// line, every meta-reference with its absolute zpath and every meta-variable, sends it as
        /// a developer warning and always returns true.
        /// </summary>
        private bool ProcessBreak(buildElement Elem, int nivel = 0)
        {

            if (nivel != 0)
            {
                TracerScreen.WriteLine(nivel, "ProcessBreak()");
                nivel++;
            }

            CurrentBuildElement = Elem;

            string Cadena = "< DEBUG ";

            if ((Elem.name != null) && (Elem.name.Length > 0))
            {
                Cadena = Cadena + "name='" + Elem.name + "'";
            }

            Cadena = Cadena + "> - Linea : " + Elem.Linea.ToString() + " - \r\n\r\n";

            // Sacamos las referencias
            Cadena = Cadena + "Referencias : ";
            // Each reference is printed as its key and the absolute path ZpathOperators derives
            // from its stored value.
            for (int cc = 0; cc < BuildMetaRef.Refs.Count(); cc++)
            {
                Cadena = Cadena + "\r\n     \"" + BuildMetaRef.Refs.ElementAt(cc).Key + "\"  -->  \"" + ZpathOperators.ZpathObtRutaAbsoluta(BuildMetaRef.Refs.ElementAt(cc).Value) + "\"";
            }

            // Sacamos las variables
            Cadena = Cadena + "\r\nVariables: ";
            for (int cc = 0; cc < BuildMetaVar.Variables.Count(); cc++)
            {
                // Only the first entry of each variable's value is shown.
                Cadena = Cadena + "\r\n     \"" + BuildMetaVar.Variables.ElementAt(cc).Key + "\"  -->  \"" + BuildMetaVar.Variables.ElementAt(cc).Value[0] + "\"";
            }


            CentralConsoleAndErrorManager.ThrowWarningDeveloper(Cadena);

            return true;
        }


        #endregion

        #region MEMBLOCK_createDDRBlock

        uint[] IntMemBlock = new uint[0];
        uint[] Uint32MemBlock = new uint[0];

        // Bloque en el que guardamos datos para ORU8800 SVG de módulo WEB
        private string tHMIText_IRV = "";
        private string tHMIMeasure_IRV = "";
        private string tHMI2States_IRV = "";
        private string tHMIBackGround_IRV = "";
        private string tHMICommand_IRV = "";
        private string tHMIDeviceStatus = "";

        Dictionary<string, string> AliasStereotipos = new Dictionary<string, string>();
        List<Tuple<string, string>> doiMapping = new List<Tuple<string, string>>();
        /// <summary>
        /// Settings keyed by HMI type name, with constructor arguments in this order: image flag,
        /// image count, image list name, colour-as-image, digital-signal flag, signal reference
        /// list, signal attribute, complex-signal flag and single-signal flag. For example,
        /// tHMICBR_2I gets 4 images from "ColorsCBR2Inputs" with colorAsImage true. The initializer
        /// calls Add, so a repeated key makes every LogicBuild construction throw.
        /// </summary>
        Dictionary<string, HMIInfo> hmiImageInfo = new Dictionary<string, HMIInfo>()
        {
            { "tHMICBR_1I", new HMIInfo(true, 0, "StatusRepresentationList", false, true, "DigSignalRefList", "AssociatedSignal", true, false) },
            { "tHMICBR_3I", new HMIInfo(true, 0, "StatusRepresentationListCBR3I", false, true, "DigSignalRefListCBR3I", "AssociatedSignal", true, false) },
            { "tHMICBR_4I", new HMIInfo(true, 0, "StatusRepresentationListCBR4I", false, true, "DigSignalRefListCBR4I", "AssociatedSignal", true, false) },
            { "tHMICBR_5I", new HMIInfo(true, 0, "StatusRepresentationListCBR5I", false, true, "DigSignalRefListCBR5I", "AssociatedSignal", true, false) },
            { "tHMICBR_6I", new HMIInfo(true, 0, "StatusRepresentationListCBR6I", false, true, "DigSignalRefListCBR6I", "AssociatedSignal", true, false) },
            { "tHMIDIS_2P", new HMIInfo(true, 0, "StatusRepresentationList2st", false, true, "DigSignalRefListDIS2ST", "AssociatedSignal", true, false) },
            { "tHMIDIS_3P", new HMIInfo(true, 0, "StatusRepresentationList3st", false, true, "DigSignalRefListDIS3ST", "AssociatedSignal", true, false) },
            { "tRECLOSER", new HMIInfo(true, 0, "StatusRepresentationListReenganchador", false, true, "DigSignalRefListReenganchador", "AssociatedSignal", true, false) },
            { "tREENGANCHADORBLINK", new HMIInfo(true, 0, "StatusRepresentationListReenganchador", false, true, "DigSignalRefListReenganchadorBlink", "AssociatedSignal", true, false) },
            { "tREGULADORTENSION", new HMIInfo(true, 0, "StatusRepresentationListReg", false, true, "DigSignalRefListReg", "AssociatedSignal", true, false) },
            { "tRELE86", new HMIInfo(true, 0, "StatusRepresentationListRele86", false, true, "DigSignalRefListRele86", "AssociatedSignal", true, false) },
            { "tTELEMANDO", new HMIInfo(true, 0, "StatusRepresentationListTelem", false, true, "DigSignalRefListTelem", "AssociatedSignal", true, false) },
            { "tAUTOMATICO", new HMIInfo(true, 0, "StatusRepresentationListAuto", false, true, "DigSignalRefListAuto", "AssociatedSignal", true, false) },
            { "tDESLASTRE", new HMIInfo(true, 0, "StatusRepresentationListDesl", false, true, "DigSignalRefListRele86", "AssociatedSignal", true, false) },
            { "tCUADRO", new HMIInfo(true, 0, "StatusRepresentationListCuadro", false, true, "DigSignalRefCuadro", "AssociatedSignal", true, false) },
            { "tDEFECTO", new HMIInfo(true, 0, "StatusRepresentationListDefect", false, true, "DigSignalRefDefect", "AssociatedSignal", true, false) },
            { "tDEFECTOURGENTE", new HMIInfo(true, 0, "StatusRepresentationListDefect", false, true, "DigSignalRefDefectUrg", "AssociatedSignal", true, false) },
            { "tTENSIONENBARRAS", new HMIInfo(true, 0, "StatusRepresentationListTensBar", false, true, "DigSignalRefTensBar", "AssociatedSignal", true, false) },
            { "tOFFONBLINK", new HMIInfo(true, 0, "StatusRepresentationListOffOnPp", false, true, "DigSignalRefOffOnPp", "AssociatedSignal", true, false) },
            { "tMEASURE", new HMIInfo(true, 0, "SideImage", false, true, "", "AnalogAssociatedSignal", false, false) },
            { "tCOUNTER", new HMIInfo(true, 0, "SideImage", false, true, "", "SubstDigCounter", false, false) },
            { "tALARM", new HMIInfo(true, 0, "StatusRepresentationListAlarm", false, true, "DigSignalRefDefect", "AssociatedSignal", true, false) },
            { "tALARMWITHBLINK", new HMIInfo(true, 0, "StatusRepresentationListAlarm", false, true, "DigSignalRefDefect", "AssociatedSignal", true, false) },
            { "tALARMWITHOUTBLINK", new HMIInfo(true, 0, "StatusRepresentationListAlarm", false, true, "DigSignalRefDefect", "AssociatedSignal", true, false) },
            { "tHMICBR_2I", new HMIInfo(true, 4, "ColorsCBR2Inputs", true, true, "DigSignalRefListCBR2I", "AssociatedSignal", true, false) },
            { "tEXTRAIDO", new HMIInfo(true, 2, "ColorsExtraido", true, true, "DigSignalRefExtraido", "AssociatedSignal", true, false) },
            { "tINTERNALCLOCK", new HMIInfo(true, 3, "ColorsInternalClock", true, true, "DigSignalRefInternalClock", "AssociatedSignal", true, false) },
            { "tGPSCLOCK", new HMIInfo(true, 4, "ColorsGPSClock", true, true, "DigSignalRefGPSClock", "AssociatedSignal", true, false) },
            { "tTEXT", new HMIInfo(false, 0, "", false, false, "", "AssociatedSignal", true, false) },
            { "tSETTING", new HMIInfo(false, 0, "", false, true, "", "AnalogAssociatedSignal", false, false) },
            { "tTOMA", new HMIInfo(false, 0, "", false, true, "", "AnalogAssociatedSignal", false, false) },
            { "tAnalogSetPoint", new HMIInfo(false, 0, "", false, true, "", "AnalogSetPointMeasure", false, false) },
            { "tFUSE", new HMIInfo(true, 1, "Image", false, false, "", "AnalogAssociatedSignal", true, false) },
            { "tTRAFO", new HMIInfo(true, 1, "Image", false, false, "", "SubstDigCounter", true, false) },
            { "tBATCOND", new HMIInfo(true, 1, "Image", false, false, "DigSignalRefList", "AssociatedSignal", true, false) },
            { "tFINLINEA", new HMIInfo(true, 1, "Image", false, false, "DigSignalRefList", "AssociatedSignal", true, false) },
            { "tGROUND", new HMIInfo(true, 1, "Image", false, false, "DigSignalRefList", "AssociatedSignal", true, false) }
        };

        /// <summary>
        /// Describes how one HMI type is drawn and which signal it reads.
        /// </summary>
        private class HMIInfo
        {
            public bool withImage;
            public int numImages;
            public string ImgListName;
            public bool colorAsImage;
            public bool hasSingleSignal;
            public string DigSignalRefList = "DigSignalRefList";
            public string DigSignalAttribName = "AssociatedSignal";
            public bool isComplexDigSig = true;
            public bool hasDigSig = true;

            /// <summary>
            /// Resets only the image fields; the signal fields keep their initializer values, so
            /// hasDigSig and isComplexDigSig stay true.
            /// </summary>
            public HMIInfo()
            {
                withImage = false;
                numImages = 0;
                ImgListName = string.Empty;
                colorAsImage = false;
            }

            /// <summary>
            /// The optional parameter defaults match the field initializers, so leaving out the
            /// trailing arguments gives the same signal settings as the initializers.
            /// </summary>
            public HMIInfo(bool hasImage, int number, string imagesListName, bool isColor = false, bool DigSig = true, string DigSigRef = "DigSignalRefList", string digSigAttribName = "AssociatedSignal", bool complexDig = true, bool singleSig = false)
            {
                withImage = hasImage;
                numImages = number;
                ImgListName = imagesListName;
                colorAsImage = isColor;
                hasDigSig = DigSig;
                DigSignalRefList = DigSigRef;
                DigSignalAttribName = digSigAttribName;
                isComplexDigSig = complexDig;
                hasSingleSignal = singleSig;
            }
        }


        #endregion
      
        /// <summary>
        /// Static, so the background reference, display orientation, display size (240 by 128 at
        /// start) and current SVG position are shared by every LogicBuild instance.
        /// </summary>
        static string RefAlFondo = "";
        static bool Es_Display_vertical = true;
        static int DisplayAncho = 240;
        static int DisplayAlto = 128;
        static int CurrentSVG_x = -1;
        static int CurrentSVG_y = -1;

        private partial class buildAction
        {
            /// <summary>
            /// Attributes of one build action: the string fields start empty, times starts at 1,
            /// and Elements starts as an empty list ready to receive buildElement entries.
            /// </summary>
            public string BlockCode = "";
            public string BlockSubCode = "";
            public string logDesc = "";
            public string executeIf = "";
            public string fileName = "";
            public int times = 1;
            public string mandatory = "";
            public string tableName = "";
            public string fileType = "";
            public string fileParams = string.Empty;
            public List<buildElement> Elements = new List<buildElement>();

            public buildAction()
            { }
        }
    }

}

/*
 * Collects user-facing errors, developer errors and free console text for a WPF application, shows
 * them in bound collections and mirrors them into log files, plus separate results and log files
 * when running in CLI mode. Inicializa should run first: it reads ICF_structure.xml into a
 * catalogue that maps an element's runtime type name to a module, subscribes to option changes,
 * and creates both log files. AddError builds a privateErrorSet, drops duplicates, numbers it,
 * writes it to the error log and appends it through the application dispatcher. AddErrorDeveloper
 * does the same for devErrorList and also rolls the developer log over. The RemoveError variants
 * rebuild the same key and delete entries that CasiIgual matches. All state is static and shared
 * by every caller, and the XML reader fields are only used while Inicializa runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Varios;
using System.Linq;
using System.Windows.Media;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System.Windows.Threading;

namespace Cymemex.Common.CentralError {



    /// <summary>
    /// Static facade with no instances: every list, flag, stream and counter below is process-wide.
    /// </summary>
    public static class CentralConsoleAndErrorManager {

        /// <summary>
        /// When false, AddError returns at once, developer entries are kept out of devErrorList and
        /// developer console text is dropped. GeneralOptionsChange updates it from application
        /// options.
        /// </summary>
        public static bool DeveloperOutputEnable = true;
        /// <summary>
        /// Checked both when the log files are opened and in each ErrorToFile call. If it is false,
        /// the open methods report success without creating any stream.
        /// </summary>
        public static bool FileLogsEnable = true;      // Enables file logging
        /// <summary>
        /// When false, AddError still numbers each error and writes it to the log but does not add
        /// it to ContErrores. Because duplicate detection only scans ContErrores, repeated errors
        /// are then all logged.
        /// </summary>
        public static bool showInOutputView = true;    // Boolean for show-hide in GUI



        /// <summary>
        /// Bound list of developer entries. Adds, removals and clears go through the application
        /// dispatcher.
        /// </summary>
        public static ObservableCollection<DevError> devErrorList = new ObservableCollection<DevError>();
        /// <summary>
        /// Trim threshold for both lists. AddError removes the oldest entry once Count exceeds it
        /// and then adds one, so with 1000 the list settles at 1001 entries: 1001 &gt; 1000, remove
        /// to 1000, add to 1001.
        /// </summary>
        public static int MaxErrorCount = 1000;

        /// <summary>
        /// Running sequence number for AddError. It only grows across trims and removals and is
        /// reset to 0 by LimpiarErrores; an entry's displayed number is this value plus one.
        /// </summary>
        public static int ErrorCount = 0;

        /// <summary>
        /// Compared with MaxErrorCount in AddErrorDeveloper to decide on a rollover, and reset to 0
        /// there and in LimpiarErrores.
        /// </summary>
        public static int ErrorDevCount = 0;
        /// <summary>
        /// Widest message estimate, in units of 6 per character. It starts at 10 and only grows,
        /// for example a 50-character message raises it to 300, and it is published through
        /// CambAnchoMensEvent.
        /// </summary>
        static int AnchoMax = 10;

        /// <summary>
        /// When an appended-to file reaches this many lines, CheckFileSizeAndModifyIfNecessary cuts
        /// NumErrorLineToDelete lines from its start before the append.
        /// </summary>
        public static int MaxErrorLineCount = 100000;
        public static int NumErrorLineToDelete = 1000;

        /// <summary>
        /// Routed commands exposed for views to bind. Nothing in this class raises or handles them.
        /// </summary>
        public static RoutedCommand OrdenRutadaErrores = new RoutedCommand();
        public static RoutedCommand OrdenRutadaDeveloper = new RoutedCommand();
        public static RoutedCommand OrdenRutadaConsola = new RoutedCommand();

        public static ErrorDetails LastErrorDetail = ErrorDetails.NONE;
        public static string LastErrorText = "";

        /// <summary>
        /// Serialises only AddErrorsFromFile's read-then-append. Other file writes in this class do
        /// not take this lock.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Separator that BuildMsg writes under the timestamp line when a header is requested.
        /// </summary>
        const string UNDERLINE = "********************";

        public const string ERROR_PARAMETERS = "Error en los parámetros CLI Commands";


        #region Catalogo de Estructuras

        /// <summary>
        /// One Element entry of ICF_structure.xml: its key, attrib, module and visualtype
        /// attributes, plus the keys of the childkey elements that follow it.
        /// </summary>
        private class resumedStructParent {
            public string Key = "";
            public string Att = "";
            public string Module = "";
            public string VisualType = "";
            public List<string> StructChilds = new List<string>();

            public resumedStructParent() {
            }
        }

        /// <summary>
        /// Lookup result handed to error builders. Only Module is used, as the error's module
        /// column, and callers substitute an instance with empty strings when the lookup finds
        /// nothing.
        /// </summary>
        public class pseudoInfoSource {
            public string Module = "";
            public string VisualType = "";

            public pseudoInfoSource() {
            }
        }

        /// <summary>
        /// Stays null until Inicializa runs. ObtPseudoInfoSource uses the null as a signal to
        /// initialise, which also opens the log files and subscribes to options.
        /// </summary>
        private static List<resumedStructParent> StructParents = null;

        /// <summary>
        /// Scans the catalogue linearly and returns a copy of Module and VisualType from the first
        /// entry whose Key exactly equals TypeName (case-sensitive). It returns null when nothing
        /// matches. For example, an element whose type is named Foo finds the Element written with
        /// key="Foo".
        /// </summary>
        public static pseudoInfoSource ObtPseudoInfoSource(string TypeName) {
            if (StructParents == null) CentralConsoleAndErrorManager.Inicializa();
            pseudoInfoSource ret = new pseudoInfoSource();
            foreach (resumedStructParent elem in StructParents) {
                if (elem.Key.Equals(TypeName)) {
                    ret.Module = elem.Module;
                    ret.VisualType = elem.VisualType;
                    return ret;
                }
            } return null;
        }


        /// <summary>
        /// Walks the XML one node at a time through BuscaMarca. A start tag named Element opens a
        /// new catalogue entry, a childkey start tag adds its key to the most recent Element, and
        /// the end tag of ICF_struct stops the walk. Each call replaces the catalogue and recreates
        /// both logs with FileMode.Create, which empties them.
        /// </summary>
        public static void Inicializa() {
            StructParents = new List<resumedStructParent>();
            // File.OpenText throws when the file is missing, and that exception leaves Inicializa
            // before the subscription and the log files are set up.
            AbreFichXML(Constants.RutaBase + "\\ICF_structure.xml");
            resumedStructParent miStructParentActual = null;
            bool Fin = false;
            // ErrorXML is only ever set to true, never back, so once a read has failed a later
            // call skips this loop and leaves the catalogue empty.
            while (!Fin && !ErrorXML) {
                BuscaMarca();
                switch (UltimaMarcaVista) {
                    // End tags of Element are ignored. Only start tags create entries, so an entry
                    // is built from the attributes of its opening tag.
                    case "Element": if (AperturaXML) {
                            miStructParentActual = new resumedStructParent();
                            miStructParentActual.Key = ObtValorAtributo("key");
                            miStructParentActual.Att = ObtValorAtributo("attrib");
                            miStructParentActual.Module = ObtValorAtributo("module");
                            miStructParentActual.VisualType = ObtValorAtributo("visualtype");
                            StructParents.Add(miStructParentActual);
                        } break;
                    // Parentage comes purely from document order: a childkey belongs to whichever
                    // Element start tag was read last, whether or not it is nested inside it.
                    case "childkey": if (AperturaXML) {
                            miStructParentActual.StructChilds.Add(ObtValorAtributo("key"));
                        } break;
                    // Only the closing tag of ICF_struct ends the loop normally. Its opening tag
                    // falls through the switch.
                    case "ICF_struct": if (!AperturaXML) {
                            Fin = true;
                        } break;
                }

            }
            // Closes the underlying StreamReader. LectorXML keeps its reference but cannot read
            // any further.
            CierraFichTxt();

            // Makes DeveloperOutputEnable follow the SHOW_DEVELOPER_OUTPUT application option from
            // now on.
            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<AppOptionsChanged>().Subscribe(GeneralOptionsChange);

            // The logs are opened only after the catalogue loads. Until then SwErr and SwErrDev
            // are null, and ErrorToFile skips null writers.
            AbrirFicheroErrores();
            AbrirFicheroErroresDev();

        }

        /// <summary>Suscription to application general options</summary>
        /// <param name="Obj"></param>
        private static void GeneralOptionsChange(object Obj) {
            // Reacts only to payloads whose exact runtime type is Dictionary<string, string>.
            // After lowering the case, any value other than "true" or "false" leaves the flag
            // unchanged, so "TRUE" enables it and "yes" does nothing.
            if (Obj.GetType() == typeof(Dictionary<string, string>)) {
                string current = ((Dictionary<string, string>)Obj)["SHOW_DEVELOPER_OUTPUT"].ToLower();
                if (current.Equals("true")) DeveloperOutputEnable = true;
                if (current.Equals("false")) DeveloperOutputEnable = false;

            }

        }




        #endregion


        /// <summary>
        /// i is a position in ContErrores, not the entry's sequence number; the two differ once
        /// entries have been trimmed or removed. An index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ObtNombreModuloEnLista(int i) {
            return ContErrores[i].Module;
        }

        public static object ObtRefIICFElementEnLista(int i) {
            return ContErrores[i].Ref_IICFElement;
        }






        #region Borrado de errores en lst y consola

        /// <summary>
        /// Goes through the property setter, so bound views are notified that the console is empty.
        /// </summary>
        public static void LimpiaConsola() {
            MiConsola.ConsoleOutput = "";
        }


        /// <summary>
        /// The clears are queued through the dispatcher while the counters reset immediately.
        /// Numbering therefore restarts at 1 for the next error.
        /// </summary>
        public static void LimpiarErrores() {
            GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { ContErrores.Clear(); }, DispatcherPriority.Normal);
            GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { devErrorList.Clear(); }, DispatcherPriority.Normal);
            ErrorDevCount = 0;
            ErrorCount = 0;
        }

        /// <summary>
        /// Pads to two digits for timestamps: 7 gives "07" and 12 stays "12".
        /// </summary>
        static string xx(int value) {
            if (value < 10) return "0" + value.ToString();
            else return value.ToString();
        }
        /// <summary>
        /// Pads to three digits for milliseconds: 5 gives "005", 42 gives "042" and 123 stays
        /// "123".
        /// </summary>
        static string xxx(int value) {
            if (value < 10) return "00" + value.ToString();
            if (value < 100) return "0" + value.ToString();
            return value.ToString();
        }

        #endregion



        #region Consola
        /// <summary>
        /// Unlike ToConsole, first publishes ToConsoleEvent with the payload "go" and then appends.
        /// Neither method adds a line break, so callers supply their own.
        /// </summary>
        public static void Add(string s) {
            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<ToConsoleEvent>().Publish("go");
            MiConsola.Add(s);
        }

        public static void ToConsole(string s) {
            MiConsola.Add(s);
        }


        /// <summary>
        /// Starts a new line and prefixes a year-month-day hour:minute:second.millisecond stamp and
        /// two spaces. A month of 7 becomes "07" and a millisecond of 4 becomes "004".
        /// </summary>
        public static void ToConsoleTimeStamp(string s) {
            ToConsole("\r\n" + DateTime.Now.Year + "-" + xx(DateTime.Now.Month) + "-" + xx(DateTime.Now.Day) + " " + xx(DateTime.Now.Hour) + ":" + xx(DateTime.Now.Minute) + ":" + xx(DateTime.Now.Second) + "." + xxx(DateTime.Now.Millisecond) + "  " + s);
        }
        #endregion




        #region  Errores

        /// <summary>
        /// Carrier for RemoveError(errorSet). Only TipoError, Mensaje and RefIICFElem are read from
        /// it.
        /// </summary>
        public class errorSet {
            public ErrorType TipoError;
            public string Mensaje;
            public object RefIICFElem;

            public errorSet() {
            }

            public errorSet(ErrorType nTipoError, string nMensaje, object nObj) {
                TipoError = nTipoError;
                Mensaje = nMensaje;
                RefIICFElem = nObj;
            }
        }


        #region Error Set
        /// <summary>
        /// One row of ContErrores. ModelBase's OnPropertyChanged notifies the bound view when a
        /// setter runs.
        /// </summary>
        public class privateErrorSet : ModelBase {
            public ErrorDetails Error;
            int _time;
            string _message;
            string _module;
            string _function;
            string _tipo;
            string _timeStamp;
            public int _i;
            object _ref_IICFElement;
            System.Windows.Media.Brush ColorBorder = System.Windows.Media.Brushes.Gray;
            int _ancho = 1;

            /// <summary>
            /// Reads back the 1-based sequence number from _i, so an entry with i 0 shows 1.
            /// </summary>
            public int Time {
                get { return _i + 1; }
                set { _time = value; OnPropertyChanged("Time"); }
            }
            /// <summary>
            /// Set once in the constructor from the local clock.
            /// </summary>
            public string TimeStamp {
                get { return _timeStamp; }
                set { _timeStamp = value; OnPropertyChanged("TimeStamp"); }
            }

            // Error message
            public string Message {
                get { return _message; }
                set { _message = value; OnPropertyChanged("Message"); }
            }

            // Calling function 
            public string Function {
                get { return _function; }
                set { _function = value; OnPropertyChanged("Function"); }
            }

            // Module where is generated the error (Ej: Training/Optimizing Panel)
            public string Module {
                get { return _module; }
                set { _module = value; OnPropertyChanged("Module"); }
            }

            // Type of error
            public string Tipo {
                get { return _tipo; }
                set { _tipo = value; OnPropertyChanged("Tipo"); }
            }

            //Order in list
            public int i {
                get { return _i; }
                set { _i = value; OnPropertyChanged("i"); }
            }

            // Refers the conflicting ICFElement
            public object Ref_IICFElement {
                // Raises no change notification. The value is used for equality in Igual and
                // CasiIgual.
                get { return _ref_IICFElement; }
                set { _ref_IICFElement = value; }
            }

            // Speial formatting for error in ListView
            public Brush Borde {
                // AddError gives the newest entry an orange border of width 2 and resets the
                // previous last entry to gray and width 1, so after a series of additions only the
                // latest one is highlighted.
                get { return ColorBorder; }
                set { ColorBorder = value; OnPropertyChanged("Borde"); }
            }

            public int Ancho {
                get { return _ancho; }
                set { _ancho = value; OnPropertyChanged("Ancho"); }
            }

            public privateErrorSet() { }

            /// <summary>
            /// Only NONE, WARNING and ERROR, and their aliases Warning and Error, get a label; NONE
            /// gets an empty one and every other type a single space. Callers pass the detail text
            /// as nFuncion and 0 as ii, then set the real sequence number afterwards.
            /// </summary>
            public privateErrorSet(ErrorType nTipo, string nModulo, string nFuncion, string nMensaje, ErrorDetails nEstadoError, object nRefIICFElem, int ii) {
                switch (nTipo) { 
                            case ErrorType.NONE: Tipo = ""; break;
                            case ErrorType.WARNING: Tipo = UITextLookupConverter.Traduccion("WARNING"); break;
                            case ErrorType.ERROR: Tipo = UITextLookupConverter.Traduccion("ERROR"); break;
                            default: Tipo = " "; break;
                }
                i = ii;

                DateTime time = DateTime.Now;
                // Builds year/MM/dd HH:mm:ss.fff followed by a trailing space, using xx and xxx
                // for padding.
                TimeStamp = time.Year + "/" + xx(time.Month) + "/" + xx(time.Day) + " " + xx(time.Hour) + ":" + xx(time.Minute) + ":" + xx(time.Second) + "." + xxx(time.Millisecond) + " ";

                Module = nModulo;
                Function = nFuncion;
                Message = nMensaje;
                Error = nEstadoError;
                Ref_IICFElement = nRefIICFElem;
            }
            /// <summary>
            /// Duplicate test used by AddError. Type label, module, function, message and detail
            /// must all match, and both element references must be non-null and equal. An error
            /// without an element therefore never counts as a duplicate.
            /// </summary>
            public bool Igual(privateErrorSet b) {
                if (Tipo.Equals(b.Tipo) &&
                    Module.Equals(b.Module) &&
                    Function.Equals(b.Function) &&
                    Message.Equals(b.Message) &&
                    Error.Equals(b.Error))
                    if (Ref_IICFElement != null && b.Ref_IICFElement != null && Ref_IICFElement.Equals(b.Ref_IICFElement)) return true;
                return false;
            }

            /// <summary>
            /// Like Igual, except this entry's message only has to start with b's message. A stored
            /// "Value out of range: 12" matches a probe "Value out of range". Null element
            /// references never match.
            /// </summary>
            public bool CasiIgual(privateErrorSet b) {
                if (Tipo.Equals(b.Tipo) &&
                    Module.Equals(b.Module) &&
                    Function.Equals(b.Function) &&
                    Message.StartsWith(b.Message) &&
                    Error.Equals(b.Error))
                    if (Ref_IICFElement != null && b.Ref_IICFElement != null && Ref_IICFElement.Equals(b.Ref_IICFElement)) return true;
                return false;
            }
        }

        #endregion

        #endregion





        #region Errores Developer

        /// <summary>
        /// One row of devErrorList. Only Mensaje is a property, so it is the only member available
        /// to bindings.
        /// </summary>
        public class DevError : ModelBase {
            public string Mensaje { get; set; }
            public ErrorType TipoError;
            public object RefIICFElem;

            public DevError() {
            }

            public DevError(ErrorType nTipoError, string nMensaje, object nObj) {
                TipoError = nTipoError;
                Mensaje = nMensaje;
                RefIICFElem = nObj;
            }
        }

        #endregion


        /// <summary>
        /// Only a few values get special handling here: CONSOLE routes text to the console, NONE,
        /// WARNING and ERROR get labels in privateErrorSet, and BuildMsg also labels INFO and
        /// TRACE. The aliases share their target's value, so Error behaves exactly like ERROR.
        /// </summary>
        public enum ErrorType {
            NONE, WARNING, ERROR, FATAL, CONSOLE, INFO, TRACE,
            Alarm,
            ClassicError,
            CONSOLEERROR,
            ConstraintsError,
            CORE_EXCEPTION,
            Critic,
            Critical,
            DataManager,
            Debug,
            Developer,
            ErrorCritical,
            ErrorMayorCod,
            ERRORRRR,
            EXPLICACION,
            FatalError,
            InformativeMsg,
            NonCriticalError,
            Ok,
            PROGRAMATION,
            PROGRAMMING_ERROR,
            RESOURCE_ERROR,
            ResultadoOperacion,
            Resumen,
            RunTimeError,
            Severe,
            Success,
            TechnicalError,
            Unknown,
            ValidationError,
            Error = ERROR,
            Fatal = FATAL,
            Warning = WARNING,
        };

        // Param ErrorDetails

        /// <summary>
        /// Informa el estado del error. Se debera incluir en la estructura field Error
        /// </summary>
        public enum ErrorDetails {
            /// <summary>
            /// AddError and the RemoveError methods turn only ERROR_ARGUMENT,
            /// ERROR_STEREOTYPE_NOT_FOUND, ZPATH_TO_ELEMENT_NOT_FOUND and EXCEPTION into function
            /// text. Every value is still stored in privateErrorSet.Error and compared by Igual and
            /// CasiIgual.
            /// </summary>
            NONE,
            ZPATH_TO_ELEMENT_NOT_FOUND,
            ERROR_STEREOTYPE_NOT_FOUND,
            ERROR_ARGUMENT,
            EXCEPTION,
            XML_VALIDATION_FAIL,
            ERROR_FILE_OPS,
            ERROR_CONF,
            ERROR_GENERIC,
            AddToReport,
            ALL,
            BadFormattedString,
            BasicGrafics,
            BgWorker_Reading_ICF_file,
            CODING,
            Common,
            CompuOut,
            ConversionError,
            DATA,
            DATA_LOGIC_ERROR,
            DataAccess,
            DataInconsistence,
            DebugInformation,
            Descriptive,
            Detailed,
            DEVELOPER,
            DevelopmentError,
            Display,
            EmptyParameter,
            ErrOperacNoPermitida,
            Error_Misconfiguration,
            ERRORDEVELOPER,
            ErrProgrammerOut,
            ExceptionMessage,
            EXPLICACIONDETALLADA,
            Fatal,
            FatalError,
            FILE_ERROR,
            FILE_NOT_FOUND,
            FileFormatError,
            FINAL_USER,
            ForErrorWindow,
            General1,
            General8,
            GUI,
            Hard,
            HMIHerlpMessage,
            IED_and_Connections,
            Import,
            Inconsistent,
            Info,
            infoMsg,
            informativeMsg,
            Internal,
            InternalError,
            InternalInconsistency,
            INVALID_RESOURCE,
            IO_ERROR,
            IrresoluteOperation,
            LOG_ERROR,
            Low,
            Medium,
            MENSAJE_ERROR_OTRO,
            MENSAJE_ERROR_UIM,
            Minimal,
            Model,
            More,
            NoDetails,
            NoLocalCheck,
            NonSpecificError,
            Normal,
            NormalErrorInformation,
            NOT_CONTROLED,
            NOT_CRITICAL,
            NotForErrorWindow,
            NotFound,
            NullReference,
            OpeningFile,
            OrderPagesOpFailed,
            OtherDetail,
            Parameter,
            ParameterNotAllowed,
            ProcessingError,
            PROGRAM,
            ProgramingError,
            SearchError,
            ShowErrorDialog,
            SystemException,
            Trigger,
            UnExpected,
            USER,
            WARNINGDETAIL,
            WarningFull,
            WarningMax,
            WarningMin,
            WarningNone,
            Zpath_analysis,
            /// <summary>
            /// The aliases share numeric values with the uppercase members, so for example All and
            /// ALL compare equal.
            /// </summary>
            All = ALL,
            Developer = DEVELOPER,
            None = NONE,
            normal = Normal,
            User = USER,

        };




        /// <summary>
        /// User-facing error list. Most changes go through the application dispatcher, and the
        /// accessor methods above index into it by position.
        /// </summary>
        public static ObservableCollection<privateErrorSet> ContErrores = new ObservableCollection<privateErrorSet>();



        /// <summary>
        /// The single console buffer shared by every caller. Console text is only ever appended or
        /// cleared.
        /// </summary>
        public static bindConsola MiConsola = new bindConsola();

        /// <summary>
        /// The user and developer log handles. They are opened by the AbrirFichero methods, stay
        /// null while logging is disabled or before opening, and ErrorToFile skips a null writer.
        /// </summary>
        private static FileStream FichErrores = null;
        private static FileStream FichErroresDev = null;
        private static StreamWriter SwErr = null;
        private static StreamWriter SwErrDev = null;

        /// <summary>
        /// Counters for the indeterminate progress indicator. SuperPaso counts calls, and while the
        /// indicator is shown, every LimiteSuperPaso calls add one to PasoProgreso.
        /// </summary>
        private static int PasoProgreso = 0;
        private static int SuperPaso = 0;
        private static int LimiteSuperPaso = 1111;
        private static bool MostrarPasoIndef = false;


        public static void MuestraProgresoIndef() {
            MostrarPasoIndef = true;
        }
        public static void OcultaProgresoIndef() {
            MostrarPasoIndef = false;
        }
        /// <summary>
        /// Sets the step size, then counts one call. With N 3, the first two calls do nothing and
        /// the third increments PasoProgreso and resets the count; with N 0 or less, every shown
        /// call advances.
        /// </summary>
        public static void AvanceProgresoIndef(int N) {
            LimiteSuperPaso = N;
            AvanceProgresoIndef();
            return;
        }
        /// <summary>
        /// Avance en el progreso en la proporción pedida
        /// </summary>
        private static void AvanceProgresoIndef() {
            // The counter grows even while the indicator is hidden, so calls made while hidden
            // carry over to the first advance after it is shown.
            SuperPaso++;
            if (!MostrarPasoIndef) return;
            if (SuperPaso >= LimiteSuperPaso) {
                PasoProgreso++;
                SuperPaso = 0;
                return;
            }

        }


        /// <summary>
        /// Interfaz simple para añadir mensaje de error
        /// </summary>
        public static void ThrowError(string Mensaje) {
            // Records the message rather than throwing. With no element attached, Igual never
            // treats it as a duplicate, so repeated calls add repeated rows.
            AddError(ErrorType.ERROR, ErrorDetails.NONE, Mensaje, null);
        }


        /// <summary>
        /// Interfaz simple para añadir mensaje de warning
        /// </summary>
        public static void ThrowWarning(string Mensaje) {
            AddError(ErrorType.WARNING, ErrorDetails.NONE, Mensaje, null);
        }


        /// <summary>
        /// Interfaz simple para añadir mensaje de excepción
        /// </summary>
        public static void ThrowException(string Mensaje) {
            // The EXCEPTION detail fills the function column with AddError's exception text.
            AddError(ErrorType.ERROR, ErrorDetails.EXCEPTION, Mensaje, null);
        }

        /// <summary>
        /// Interfaz simple para añadir mensaje de error en ventana de Errores Developer
        /// </summary>
        public static void ThrowErrorDeveloper(string Mensaje) {
            // Goes to the developer list and developer log instead of ContErrores.
            AddErrorDeveloper(ErrorType.ERROR, ErrorDetails.NONE, Mensaje, null);
        }

        /// <summary>
        /// Interfaz simple para añadir mensaje de warning en ventana de Errores Developer
        /// </summary>
        public static void ThrowWarningDeveloper(string Mensaje) {
            AddErrorDeveloper(ErrorType.WARNING, ErrorDetails.NONE, Mensaje, null);
        }


        /// <summary>
        /// Interfaz simple para añadir mensaje de excepción en ventana de Errores Developer
        /// </summary>
        public static void ThrowExceptionDeveloper(string Mensaje) {
            AddErrorDeveloper(ErrorType.ERROR, ErrorDetails.EXCEPTION, Mensaje, null);
        }

        /// <summary>
        /// XML reader state shared through static fields, so only one document can be parsed at a
        /// time; Inicializa is the caller.
        /// </summary>
        static int LongFlujo = 0;
        static string RutaXML = "";
        /// <summary>
        /// Name of the node last read by BuscaMarca. It holds end tags as well as start tags, and
        /// AperturaXML tells them apart.
        /// </summary>
        static string UltimaMarcaVista = "";
        static bool AperturaXML = false;
        static bool ErrorXML = false;
        static string UltimoAtributoVisto = "";
        static string UltimoValorAttrib = "";
        static StreamReader LecFlujo;
        static XmlTextReader LectorXML;


        /// <summary>
        /// Opens the file and wraps it in an XmlTextReader. A missing or unreadable file throws out
        /// of this method, and the returned false is ignored by Inicializa.
        /// </summary>
        private static bool AbreFichXML(string Nom) {
            LecFlujo = File.OpenText(Nom);
            FileInfo info = new FileInfo(Nom);
            LongFlujo = (int)info.Length;
            // The reader stays open until CierraFichTxt. Read failures set ErrorXML, which ends
            // the loop in Inicializa.
            LectorXML = new XmlTextReader(LecFlujo);
            RutaXML = "";
            // Tells the reader to normalise whitespace and attribute values as the XML
            // specification defines, so attribute values come back normalised.
            LectorXML.Normalization = true;
            return false;
        }

        private static void CierraFichTxt() {
            LecFlujo.Close();
            return;
        }

        private static string CargaValorXML() {
            LectorXML.ReadStartElement();
            return LectorXML.ReadElementString();
        }


        private static string CargaValorXML_2() {
            LectorXML.ReadStartElement();
            return LectorXML.Value;
        }

        /// <summary>
        /// Advances one node and records whether it is a start tag. RutaXML keeps a slash path of
        /// open non-empty elements: reading &lt;a&gt; then &lt;b&gt; gives "/a/b", &lt;/b&gt; trims
        /// it back to "/a", and an empty &lt;c/&gt; is never pushed. On a read failure it sets
        /// ErrorXML and returns "???", leaving UltimaMarcaVista as it was.
        /// </summary>
        private static string BuscaMarca() {
            try {
                LectorXML.Read();
                // IsStartElement first moves to the next content node, skipping whitespace and
                // comments, so Name reflects the next real element or end tag.
                AperturaXML = LectorXML.IsStartElement();
            } catch (Exception) {
                ErrorXML = true;
                return "???";
            }
            UltimaMarcaVista = LectorXML.Name;
            if (AperturaXML) {
                if (!LectorXML.IsEmptyElement) RutaXML = RutaXML + "/" + UltimaMarcaVista;
            }
            else {
                // Pops the last segment only when it names the element being closed. A mismatched
                // end tag leaves the path unchanged.
                int pos = RutaXML.LastIndexOf('/');
                if (pos != -1) {
                    if (RutaXML.Substring(pos + 1).Equals(UltimaMarcaVista)) {
                        RutaXML = RutaXML.Substring(0, pos);
                    }
                }
            } return LectorXML.Name;
        }

        /// <summary>
        /// GetAttribute returns null for an absent attribute, so a catalogue field can hold null
        /// rather than an empty string.
        /// </summary>
        private static string ObtValorAtributo(string Atrib) {
            UltimoAtributoVisto = Atrib;
            UltimoValorAttrib = LectorXML.GetAttribute(Atrib);
            return UltimoValorAttrib;
        }

        #region INIT CLI


        /// <summary>
        /// Inicia los ficheros de log en CLI con los mensajes generados en la Library. 
        /// </summary>

        private static bool AbrirFicheroErrores() {
            // Disabled logging counts as success, and the writer stays null.
            if (!FileLogsEnable) return true;
            try {
                // FileMode.Create truncates, so each opening starts an empty log. If opening
                // fails, the exception is swallowed, false is returned and the fields keep their
                // previous values.
                FichErrores = File.Open(GlobalVariables.LogError, System.IO.FileMode.Create);
                SwErr = new StreamWriter(FichErrores);
                // Each entry reaches the disk as it is written, so the log is complete up to the
                // last call even if the process ends abruptly.
                SwErr.AutoFlush = true;
                return true;
            } catch (Exception) {
                return false;
            }
        }
        private static bool AbrirFicheroErroresDev() {
            if (!FileLogsEnable) return true;
            try {
                FichErroresDev = File.Open(GlobalVariables.LogErrDeveloper, System.IO.FileMode.Create);
                SwErrDev = new StreamWriter(FichErroresDev);
                SwErrDev.AutoFlush = true;
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Añade una cadena formateadamente a un mensaje determinado.
        /// </summary>
        private static string ErrMsgFichFormateado(string ErrMsg) {
            // A single-line message becomes " - message". A multi-line one puts each line on its
            // own row indented ten spaces, for example "A\r\nB\r\n" becomes "\r\n          A\r\n
            // B\r\n          ". A null message hits the catch and yields an empty string.
            int pos = 0;
            string DevolverMsg = "\r\n          ";
            try {
                /* Para formatear mejor los mensaje de error de fichero, ponemos el tabulador..*/
                pos = ErrMsg.IndexOf("\r\n");
                if (pos == -1) return " - " + ErrMsg;
                while (pos != -1) {
                    DevolverMsg += ErrMsg.Substring(0, pos) + "\r\n          ";
                    ErrMsg = ErrMsg.Substring(pos + 2);
                    pos = ErrMsg.IndexOf("\r\n");
                }
                return DevolverMsg;
            } catch {
                return "";
            }
        }

        /// <summary>
        /// Escribe la última linea de error en el fichero log.
        /// PRIVADO
        /// </summary>
        private static void ErrorToFile(StreamWriter Sw, privateErrorSet Err) {
            if (!FileLogsEnable) return;
            if (Sw != null) {
                // Produces a new line with the 1-based number, the timestamp, the type label and
                // the formatted message. An entry with i 4 shows as "5 - " followed by its
                // timestamp, the label and " - " plus the text.
                Sw.Write("\r\n" + (Err.i + 1) + " - " + Err.TimeStamp + " - " + Err.Tipo + ErrMsgFichFormateado(Err.Message));
                Sw.Flush();
            }

        }

        /// <summary>
        /// Escribe la manera normal el error (tipo y mensaje)
        /// </summary>
        private static void ErrorToFile(StreamWriter Sw, DevError Err) {
            if (!FileLogsEnable) return;
            if (Sw != null) {
                // Developer lines use the enum name untranslated and have no number or timestamp.
                Sw.Write("\r\n" + Err.TipoError.ToString() + ErrMsgFichFormateado(Err.Mensaje));
                Sw.Flush();
            }
        }


        #endregion

        /// <summary>
        /// Cierra fichero Log
        /// </summary>
        public static void CloseFicheroErrores() {
            // Closes only the file streams. The writer fields keep their references.
            if(FichErrores != null) FichErrores.Close();
            if(FichErroresDev != null) FichErroresDev.Close();
        }

        /// <summary>
        /// Copia fichero de errores a otro. Toma Logs de GlobalVariables
        /// </summary>
        /// <param name="FichDest"></param>
        /// <returns></returns>
        public static bool CopiarErrorFile(string FichDest) {
            // Closes the log so File.Copy sees everything written, and overwrites FichDest. The
            // final AbrirFicheroErrores opens with FileMode.Create, so the live log starts empty
            // after a copy and earlier entries survive only in FichDest.
            try {
                if (SwErr != null) SwErr.Close();
                if (FichErrores != null) FichErrores.Close();
                File.Copy(GlobalVariables.LogError, FichDest, true);
                FichErrores = File.Open(GlobalVariables.LogError, System.IO.FileMode.Append);
                SwErr = new StreamWriter(FichErrores);
                SwErr.AutoFlush = true;
                SwErr.Close();
                FichErrores.Close();
                AbrirFicheroErrores();
                return true;
            } catch (Exception e) {
                // Failures go to the developer list and return false instead of propagating.
                ThrowErrorDeveloper("CentralErrorAndConsoleManager - CopiarErrorFile - Excepcion :" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies a 1-based inclusive range of ContErrores positions into a new FichDest, clamping
        /// it to the list. "3" to "5" over ten entries writes positions 2 to 4; "3" to "9" over
        /// four entries writes positions 2 to 3. Non-numeric input throws FormatException, which is
        /// caught and reported.
        /// </summary>
        public static bool CopiarErrorFileRango(string FichDest, string Desde, string Hasta) {
            try {
                int d = int.Parse(Desde.Trim());
                int h = int.Parse(Hasta.Trim());
                // The inverted-range check runs before FichDest is created, so "5" to "3" leaves
                // the destination untouched and returns false.
                if (d > h) throw new IOException();
                FileStream Fich = File.Open(FichDest, System.IO.FileMode.Create);
                StreamWriter Sw = new StreamWriter(Fich);
                Sw.AutoFlush = true;
                d -= 1;
                h -= 1;
                if (d < 0) d = 0; if (h < 0) h = 0;
                if (d > ContErrores.Count - 1) d = ContErrores.Count - 1;
                if (h > ContErrores.Count - 1) h = ContErrores.Count - 1;

                // Positions are list indexes, so after trimming the numbers printed by
                // ErrorToFile, i plus one, can differ from Desde and Hasta.
                for (int i = d; i < h + 1; i++) {
                    ErrorToFile(Sw, ContErrores[i]);
                }
                Sw.Close(); Fich.Close();
                return true;
            } catch (Exception e) {
                ThrowErrorDeveloper("CentralErrorAndConsoleManager - CopiarErrorFileRango - Excepcion :" + e.Message);
                return false;

            }
        }

        /// <summary>
        /// Same close, copy and reopen sequence as CopiarErrorFile, applied to the developer log.
        /// It ends in AbrirFicheroErroresDev with FileMode.Create, which empties the live developer
        /// log.
        /// </summary>
        public static bool CopiarErrorDevFile(string FichDest) {
            try {
                SwErrDev.Close();
                FichErroresDev.Close();
                File.Copy(GlobalVariables.LogErrDeveloper, FichDest, true);
                FichErroresDev = File.Open(GlobalVariables.LogErrDeveloper, System.IO.FileMode.Append);
                SwErrDev = new StreamWriter(FichErroresDev);
                SwErr.AutoFlush = true;
                SwErrDev.Close();
                FichErroresDev.Close();
                AbrirFicheroErroresDev();
                return true;
            } catch (Exception e) {
                ThrowErrorDeveloper("CentralErrorAndConsoleManager - CopiarErrorDevFile - Excepcion :" + e.Message);
                return false;

            }
        }

        /// <summary>
        /// Here the inputs are shifted to 0-based before the inverted-range check. As in
        /// CopiarErrorFileRango, that check still happens before the file is created.
        /// </summary>
        public static bool CopiarErrorDevFileRango(string FichDest, string Desde, string Hasta) {
            try {
                int d = int.Parse(Desde.Trim());
                int h = int.Parse(Hasta.Trim());
                d -= 1;
                h -= 1;
                if (d > h) throw new IOException();
                if (d < 0) d = 0; if (h < 0) h = 0;
                if (d > devErrorList.Count - 1) d = devErrorList.Count - 1;
                if (h > devErrorList.Count - 1) h = devErrorList.Count - 1;

                FileStream Fich = File.Open(FichDest, System.IO.FileMode.Create);
                StreamWriter Sw = new StreamWriter(Fich);
                Sw.AutoFlush = true;
                for (int i = d; i < h + 1; i++) {
                    ErrorToFile(Sw, devErrorList[i]);
                }
                Sw.Close(); Fich.Close();
                return true;
            } catch (Exception e) {
                ThrowErrorDeveloper("CentralErrorAndConsoleManager - CopiarErrorDevFileRango - Excepcion :" + e.Message);
                return false;

            }

        }

        /// <summary>
        /// Overwrites FichDest with a dashed separator, a translated "Console" header stamped with
        /// the current time, and then the whole console text.
        /// </summary>
        public static bool CopiarConsola(string FichDest) {
            try {
                FileStream Fich = File.Open(FichDest, System.IO.FileMode.Create);
                StreamWriter Sw = new StreamWriter(Fich);
                Sw.AutoFlush = true;

                DateTime time = DateTime.Now;
                string timestamp = time.Year + "/" + xx(time.Month) + "/" + xx(time.Day) + " " + xx(time.Hour) + ":" + xx(time.Minute) + ":" + xx(time.Second) + "." + xxx(time.Millisecond) + " ";
                Sw.Write("\r\n------------------------------------------------------------------------------------------");
                Sw.Write("\r\n" + UITextLookupConverter.Traduccion("Console") + " - " + timestamp + "\r\n\r\n");

                Sw.Write(MiConsola.ConsoleOutput);
                Sw.Close(); Fich.Close();
                return true;
            } catch (Exception e) {
                ThrowErrorDeveloper("CentralErrorAndConsoleManager - CopiarConsola - Excepcion :" + e.Message);
                return false;
            }
        }




        /// <summary>
        /// Añade un error de Developer a la lista de errores y a la consola
        /// </summary>
        /// <param name="TipoError">Tipo de Error segun enum ErrorType</param>
        /// <param name="DetalleError">Detalle de Error segun enum ErrorDetails</param>
        /// <param name="Mensaje">Mensaje del error</param>
        /// <param name="RefIICFElem">Elemento ICFElement referenciado al error</param>
        public static void AddErrorDeveloper(ErrorType level, ErrorDetails detail, string message) {
            AddErrorDeveloper(level, detail, message, null);
        }

        /// <summary>
        /// CONSOLE entries go only to the console, and only while developer output is enabled.
        /// Other entries join devErrorList only while that flag is on, but are written to the
        /// developer log whenever file logging is enabled.
        /// </summary>
        public static void AddErrorDeveloper(ErrorType TipoError, ErrorDetails DetalleError, string Mensaje, object RefIICFElem) {
            try {
                if (TipoError == ErrorType.CONSOLE) {
                    if (DeveloperOutputEnable) MiConsola.Add(Mensaje);
                    return;
                }

                DevError MiErr = new DevError(TipoError,  Mensaje, RefIICFElem);


                // The oldest developer row is removed before the new one is added, under the same
                // threshold that triggers the log rollover below.
                if (ErrorDevCount > MaxErrorCount) {
                    GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { devErrorList.RemoveAt(0); }, DispatcherPriority.Normal);
                }

                if (DeveloperOutputEnable) {
                    GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { devErrorList.Add(MiErr); }, DispatcherPriority.Normal);
                }

                // Para que no reviente la memoria cada 1000 mensajes de error de developer, se autodepuran.
                if (ErrorDevCount > MaxErrorCount) {
                    SwErrDev.Dispose();
                    SwErrDev.Close();
                    FichErroresDev.Close();
                    // Rolls over to a new file named after LogErrDeveloper with its last four
                    // characters replaced by "_", the current UTC ticks and ".txt". For example,
                    // "dev.txt" becomes "dev_" plus the ticks plus ".txt". The entry that triggers
                    // the rollover is not written to any log.
                    FichErroresDev = File.Open((GlobalVariables.LogErrDeveloper.Substring(0, GlobalVariables.LogErrDeveloper.Length - 4).Trim() + "_" + DateTime.UtcNow.Ticks + ".txt"), System.IO.FileMode.Create);
                    SwErrDev = new StreamWriter(FichErroresDev);
                    SwErrDev.AutoFlush = true;
                    SwErrDev.Close();
                    FichErroresDev.Close();
                    ErrorDevCount = 0;
                }
                else {
                    ErrorToFile(SwErrDev, MiErr);
                }
            } catch (Exception exception) {
                // Any failure shows a modal box with the stack trace in GUI mode. In CLI mode it
                // is swallowed without output.
                if (!GlobalVariables.CLIMode) Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "\r\n FATAL EXCEPTION - CentralErrorManager - AddErrorDeveloper : " + exception.Message + "\r\n" + exception.StackTrace, "FATAL!", MessageBoxButton.OK, MessageBoxImage.None);
            }


        }
        /// <summary>
        /// Añade un error a la lista de errores y a la consola
        /// </summary>
        /// <param name="TipoError">Tipo de Error segun enum ErrorType</param>
        /// <param name="DetalleError">Detalle de Error segun enum ErrorDetails</param>
        /// <param name="Mensaje">Mensaje del error</param>
        /// <param name="RefIICFElem">Elemento ICFElement referenciado al error</param>
        public static void AddError(ErrorType TipoError, ErrorDetails DetalleError, string Mensaje, object RefIICFElem = null) {
            if (!DeveloperOutputEnable) return;
            if (TipoError == ErrorType.CONSOLE) {
                MiConsola.Add(Mensaje);
                return;
            }

            pseudoInfoSource nom = null;
            // GetType().Name is the short type name without its namespace, so catalogue keys must
            // be short names. The first lookup can trigger Inicializa.
            if (RefIICFElem != null) nom = ObtPseudoInfoSource(RefIICFElem.GetType().Name);
            if (nom == null) nom = new pseudoInfoSource();

            string Mnsm = "";
            // The switch has no default, so any other detail leaves the function column empty.
            switch (DetalleError) {
                case ErrorDetails.ERROR_ARGUMENT: Mnsm = "Fallo en argumentos"; break;
                case ErrorDetails.ERROR_STEREOTYPE_NOT_FOUND: Mnsm = "Estereotipo no encontrado"; break;
                case ErrorDetails.ZPATH_TO_ELEMENT_NOT_FOUND: Mnsm = "Zpath no resuelto"; break;
                case ErrorDetails.EXCEPTION: Mnsm = "Excepcion en proceso"; break;
                case ErrorDetails.NONE: Mnsm = ""; break;
            }


            privateErrorSet MiErr = new privateErrorSet(TipoError, nom.Module, Mnsm, Mensaje, DetalleError, RefIICFElem, 0);

            // A duplicate is dropped completely: it gets no number, no log line and no highlight.
            foreach (privateErrorSet MiErr2 in ContErrores) {
                if (MiErr2.Igual(MiErr)) {
                    return;
                }
            }

            if (ContErrores.Count > MaxErrorCount) {
                GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { ContErrores.RemoveAt(0); }, DispatcherPriority.Normal);
            }

            // Post-increment, so the first error gets i 0 and is shown as 1. The number is used
            // even when showInOutputView hides the entry.
            MiErr.i = ErrorCount++;
            ErrorToFile(SwErr, MiErr);
            // The previous last entry loses its highlight before the new one is appended.
            if (showInOutputView) {
                if (ContErrores.Count > 0) {
                    ContErrores[ContErrores.Count - 1].Borde = Brushes.Gray;
                    ContErrores[ContErrores.Count - 1].Ancho = 1;
                }
                // The lock only serialises threads entering this block; the Add itself runs
                // wherever InvokeIfRequired schedules it.
                lock (ContErrores) {
                    GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { ContErrores.Add(MiErr); }, DispatcherPriority.Normal);
                }

                // Assumes the Add above has already run, so that the last entry is MiErr when it
                // is highlighted.
                ContErrores[ContErrores.Count - 1].Borde = Brushes.Orange;
                ContErrores[ContErrores.Count - 1].Ancho = 2;

                // Estimates 6 units per character, so a 120-character message needs 720. The
                // maximum only grows and is republished on every added error.
                AnchoMax = Math.Max(AnchoMax, Mensaje.Length * 6);
                UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<CambAnchoMensEvent>().Publish(AnchoMax);

            }
        }

        #region CLI Outfiles

        /// <summary>
        /// Creates two error files if the application runs in CLI mode. Results: file to show the error in command line, Log: file to capture the error message.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="errorType">The error type</param>
        public static void CreateErrorCLIFiles(string message, ErrorType errorType = ErrorType.TRACE) {
            if (!GlobalVariables.CLIMode)
                return;

            CreateErrorFile(GlobalVariables.ResultsFile, message);
            CreateErrorFile(GlobalVariables.LogErrorCLIMode, errorType, message);
        }



        /// <summary>
        /// Adds error messages to two different files (Results file to be shown in the command line, Log file)
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="errorType">The error type</param>
        public static void AddErrorCLIMode(string message, ErrorType errorType = ErrorType.ERROR) {
            if (!GlobalVariables.CLIMode)
                return;

            AddErrorToFile(GlobalVariables.ResultsFile, message);
            AddErrorToFile(GlobalVariables.LogErrorCLIMode, errorType, message);


            Console.WriteLine(message);
        }



        /// <summary>
        /// A null path returns false before any message is built. Unlike AddErrorToFile, the
        /// timestamp header is on by default here.
        /// </summary>
        public static bool CreateErrorFile(string path, ErrorType errorType, string message, bool flagTimeStamp = true) {
            if (path == null) {
                return false;
            }

            string fullMessage = BuildMsg(errorType, message, flagTimeStamp);
            return CreateErrorFile(path, fullMessage);
        }

        /// <summary>
        /// Overwrites the whole file, creating a missing parent directory first. A path ending in a
        /// separator has no file name and returns false; a bare file name has no directory and is
        /// written relative to the current directory.
        /// </summary>
        public static bool CreateErrorFile(string fullPath, string message = "") {
            try {
                if (fullPath != null) {
                    //exists file name
                    if (string.IsNullOrEmpty(Path.GetFileName(fullPath)))
                        return false;

                    //create the directory when it does not exist
                    string directory = Path.GetDirectoryName(fullPath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) {
                        Directory.CreateDirectory(directory);
                    }

                    File.WriteAllText(fullPath, message);

                    return true;
                }

                return false;
            } catch (Exception ex) {
                // The failure is reported through AddError, which records nothing while developer
                // output is disabled.
                AddError(ErrorType.ERROR, ErrorDetails.NONE, ex.Message, null);
                return false;
            }
        }



        /// <summary>
        /// The timestamp header defaults to off, so appended log lines carry only the label and the
        /// message.
        /// </summary>
        public static void AddErrorToFile(string path, ErrorType errorType, string message, bool flagTimeStamp = false) {
            if (path == null) {
                return;
            }

            string fullMessage = BuildMsg(errorType, message, flagTimeStamp);
            AddErrorToFile(path, fullMessage);
        }

        /// <summary>
        /// An existing file is trimmed first and then the text is appended after a line break; a
        /// missing file is created holding just the text. So a first call with "A" and a second
        /// with "B" leave "A\r\nB".
        /// </summary>
        public static void AddErrorToFile(string fileName, string msg) {
            try {
                bool IsCreated = false;

                if (fileName == null) {
                    return;
                }
                if (File.Exists(fileName)) //if already exists
                {
                    CheckFileSizeAndModifyIfNecessary(fileName);
                    IsCreated = true;

                }

                if (IsCreated) {
                    File.AppendAllText(fileName, $"\r\n{msg}");
                }
                else {
                    CreateErrorFile(fileName, msg);
                }
            } catch (Exception ex) {
                AddError(ErrorType.ERROR, ErrorDetails.NONE, ex.Message, null);
            }
        }

        /// <summary>
        /// Does nothing when the source is missing or either path is null. The extra leading line
        /// break plus AddErrorToFile's own leaves a blank line, so a destination holding "X" merged
        /// with a source holding "Y" becomes "X\r\n\r\nY".
        /// </summary>
        public static void AddErrorsFromFile(string fileNameSource, string fileNameDest) {
            if (fileNameSource == null || !File.Exists(fileNameSource) || fileNameDest == null) {
                return;
            }

            string rtn = string.Empty;

            lock (FileLock) {
                rtn = File.ReadAllText(fileNameSource);
                AddErrorToFile(fileNameDest, $"\r\n{rtn}");
            }
        }

        /// <summary>
        ///This method is used to delete lines at top of file (FIFO mechanism)
        ///Maximum set 100000 lines 
        /// </summary>
        /// <param name="path"></param>
        private static void CheckFileSizeAndModifyIfNecessary(string path) {
            // Reads the whole file on every append it guards. Once the count reaches
            // MaxErrorLineCount, it passes 0 and NumErrorLineToDelete to DeleteRangeFromArray and
            // rewrites the file with the array that comes back.
            if (File.Exists(path)) {
                var allLines = File.ReadAllLines(path);
                if (allLines.Count() >= MaxErrorLineCount) {
                    allLines = allLines.DeleteRangeFromArray(0, NumErrorLineToDelete);
                    File.WriteAllLines(path, allLines);
                }

            }


        }



        /// <summary>
        /// Builds a message for the error output.
        /// </summary>
        /// <param name="errorType"></param>
        /// <param name="message"></param>
        /// <param name="flagTimeStamp">Showing the timestamp and underline if true</param>
        /// <returns></returns>
        public static string BuildMsg(ErrorType errorType, string message, bool flagTimeStamp = false) {
            string strErrorType;
            string rtn = string.Empty;
            string strHead = string.Empty;

            if (flagTimeStamp) {
                strHead = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\r\n" + UNDERLINE + "\r\n";
            }

            rtn = strHead;

            switch (errorType) {
                case ErrorType.NONE: strErrorType = string.Empty; break;
                case ErrorType.WARNING: strErrorType = UITextLookupConverter.Traduccion("WARNING"); break;
                case ErrorType.ERROR: strErrorType = UITextLookupConverter.Traduccion("ERROR"); break;
                case ErrorType.INFO: strErrorType = UITextLookupConverter.Traduccion("INFO"); break;
                case ErrorType.TRACE: strErrorType = UITextLookupConverter.Traduccion("TRACE"); break;
                default: strErrorType = " "; break;
            }

            rtn += strErrorType;
            rtn = rtn + ": " + message;
            return rtn;



        }


        #endregion



        #region GUI ErrorMessages

        /// <summary>
        /// Displays error message in CLI file and GUI window
        /// </summary>
        /// <param name="Mensaje"></param>
        public static void ThrowErrorGuiCLI(string Mensaje) {
            AddErrorCLIMode(Mensaje, ErrorType.ERROR);
            if (!GlobalVariables.CLIMode)
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Mensaje, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion




        /// <summary>
        /// this function is used to merge one text file to another text file
        /// </summary>
        /// <param name="nombreFich1">The full path of the destination file</param>
        /// <param name="nombreFich2">The full path of the source file</param>


        public static void FileUnion(string nombreFich1, string nombreFich2) {
            try {
                using (StreamWriter writer = File.AppendText(nombreFich1)) {
                    using (StreamReader sr = new StreamReader(nombreFich2)) {
                        string line;
                        while ((line = sr.ReadLine()) != null) {
                            writer.Write("\r\n");
                            writer.Write(line);
                        }
                    }
                }


            } catch (System.Exception ex) {
                ThrowError(ex.Message);
            }
        }

        /// <summary>
        /// Removes the first ContErrores entry matching the set under CasiIgual, with the detail
        /// fixed to NONE. HideOutputEvent is published only when nothing was removed, because a
        /// match returns before reaching it.
        /// </summary>
        public static void RemoveError(errorSet UnSetError) {
            if (UnSetError.TipoError == ErrorType.CONSOLE) {
                return;
            }
            pseudoInfoSource nom = null;
            if (UnSetError.RefIICFElem != null) nom = ObtPseudoInfoSource(UnSetError.RefIICFElem.GetType().Name);
            if (nom == null) nom = new pseudoInfoSource();


            // With the detail fixed to NONE, the switch below always leaves the function text
            // empty. Only entries added with NONE and empty function text can therefore match.
            ErrorDetails DetalleError = ErrorDetails.NONE;
            string Mnsm = "";
            switch (DetalleError) {
                case ErrorDetails.ERROR_ARGUMENT: Mnsm = "Fallo en argumentos"; break;
                case ErrorDetails.ERROR_STEREOTYPE_NOT_FOUND: Mnsm = "Estereotipo no encontrado"; break;
                case ErrorDetails.ZPATH_TO_ELEMENT_NOT_FOUND: Mnsm = "Zpath no resuelto"; break;
                case ErrorDetails.EXCEPTION: Mnsm = "Excepcion en proceso"; break;
                case ErrorDetails.NONE: Mnsm = ""; break;
            }


            privateErrorSet MiErr = new privateErrorSet(UnSetError.TipoError, nom.Module, Mnsm, UnSetError.Mensaje, DetalleError, UnSetError.RefIICFElem, 0);


            for (int i = 0; i < ContErrores.Count(); i++) {

                if (ContErrores[i].CasiIgual(MiErr)) {
                    GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { ContErrores.RemoveAt(i); }, DispatcherPriority.Normal);
                    return;
                }
            }

            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<HideOutputEvent>().Publish("go");


        }

        /// <summary>
        /// Matching needs the same type label, module, function text and detail, equal non-null
        /// elements, and a stored message that starts with Mensaje. A null element never matches,
        /// so such a call only publishes HideOutputEvent.
        /// </summary>
        public static void RemoveError(ErrorType TipoError, ErrorDetails DetalleError, string Mensaje, object RefIICFElem) {
            if (TipoError == ErrorType.CONSOLE) return;
            pseudoInfoSource nom = null;
            if (RefIICFElem != null) nom = ObtPseudoInfoSource(RefIICFElem.GetType().Name);
            if (nom == null) nom = new pseudoInfoSource();


            string Mnsm = "";
            switch (DetalleError) {
                case ErrorDetails.ERROR_ARGUMENT: Mnsm = "Fallo en argumentos"; break;
                case ErrorDetails.ERROR_STEREOTYPE_NOT_FOUND: Mnsm = "Estereotipo no encontrado"; break;
                case ErrorDetails.ZPATH_TO_ELEMENT_NOT_FOUND: Mnsm = "Zpath no resuelto"; break;
                case ErrorDetails.EXCEPTION: Mnsm = "Excepcion en proceso"; break;
                case ErrorDetails.NONE: Mnsm = ""; break;
            }


            privateErrorSet MiErr = new privateErrorSet(TipoError, nom.Module, Mnsm, Mensaje, DetalleError, RefIICFElem, 0);


            for (int i = 0; i < ContErrores.Count(); i++) {

                // Only the first match is removed, through the dispatcher, and the method then
                // returns without publishing the event.
                if (ContErrores[i].CasiIgual(MiErr)) {
                    GlobalVariables.GetAppDispatcher().InvokeIfRequired(() => { ContErrores.RemoveAt(i); }, DispatcherPriority.Normal);
                    return;
                }
            }


            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<HideOutputEvent>().Publish("go");

        }









        /// <summary>
        /// Like RemoveError, but removes every match and always publishes HideOutputEvent. Removals
        /// here call ContErrores directly instead of going through the dispatcher, and any
        /// exception is reported to the developer list.
        /// </summary>
        public static void RemoveAllErrorsWithMessageStartsWith(ErrorType TipoError, ErrorDetails DetalleError, string Mensaje, object RefIICFElem) {
            try {
                if (TipoError == ErrorType.CONSOLE) return;
                pseudoInfoSource nom = null;
                if (RefIICFElem != null) nom = ObtPseudoInfoSource(RefIICFElem.GetType().Name);
                if (nom == null) nom = new pseudoInfoSource();


                string Mnsm = "";
                switch (DetalleError) {
                    case ErrorDetails.ERROR_ARGUMENT: Mnsm = "Fallo en argumentos"; break;
                    case ErrorDetails.ERROR_STEREOTYPE_NOT_FOUND: Mnsm = "Estereotipo no encontrado"; break;
                    case ErrorDetails.ZPATH_TO_ELEMENT_NOT_FOUND: Mnsm = "Zpath no resuelto"; break;
                    case ErrorDetails.EXCEPTION: Mnsm = "Excepcion en proceso"; break;
                    case ErrorDetails.NONE: Mnsm = ""; break;
                }


                privateErrorSet MiErr = new privateErrorSet(TipoError, nom.Module, Mnsm, Mensaje, DetalleError, RefIICFElem, 0);

                for (int i = 0; i < ContErrores.Count(); i++) {

                    if (ContErrores[i].CasiIgual(MiErr)) {
                        ContErrores.RemoveAt(i);
                        // Steps back after a removal so the entry shifted into slot i is checked
                        // too. With matches at 2 and 3, removing 2 moves the former 3 into slot 2,
                        // which the next pass examines.
                        i--;
                    }
                }

                UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<HideOutputEvent>().Publish("go");

            } catch (Exception ex) {
                ThrowErrorDeveloper("CentralErrorManager - RemoveAllErrorsWithMessageStartsWith - Exception : " + ex.Message);
            }

        }




        /// <summary>
        /// Console text with change notification. Each Add rebuilds the whole string, so its cost
        /// grows with the console's length, and ClearConsole has the same effect as LimpiaConsola.
        /// </summary>
        public class bindConsola : ModelBase {
            public string _consoleOutput = "";
            public string ConsoleOutput {
                get { return _consoleOutput; }
                set { _consoleOutput = value; OnPropertyChanged("ConsoleOutput"); }
            }

            public void Add(string s) {
                ConsoleOutput += s;
            }

            public void ClearConsole() {
                ConsoleOutput = "";
            }
        }
    }
}

/*
 * Central table of shared values for the resource library and the tools that reference it. It
 * holds enums for file kinds, results, and page, button and IED categories, plus string, number,
 * brush and folder-path settings, and a dictionary that turns numeric command and device result
 * codes into text names. There are no methods: all data comes from field initializers, which the
 * runtime runs once, in textual order, before the first static field is read. Paths are built from
 * earlier fields and from Windows special folders at that moment, so a later edit to a source
 * field does not reach paths already built from it. Values marked const are copied into
 * referencing assemblies at compile time, while static fields are read at run time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// The class is not static but has no instance members: everything is a nested type, a const or
    /// a static field, read as Constants.Name. An instance would carry no data.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Several names share one value; for instance, cid, CID, Cid and CIDFile are all 3.
        /// Enum.Parse is case-sensitive by default and accepts each listed spelling. For a shared
        /// value, ToString returns one of its names with no guaranteed choice, so compare values
        /// rather than their text. Numbers are explicit, so member order means nothing: cpt is 7
        /// and tcf is 6. Enum.GetValues returns one entry per name, so aliases show up as repeated
        /// values.
        /// </summary>
        public enum fileType : int            // Tipo de Fichero
        {
            /// <summary>
            /// idf is 0, so a default or never-assigned fileType reads as idf, not other.
            /// </summary>
            idf = 0,
            icf = 1,
            icd = 2,
            cid = 3,
            iid = 4,
            scd = 5,
            cpt = 7,
            tcf = 6,
            other = 8,
            BFz = 9,
            Binary = 10,
            CFP_intelliTool = 11,
            CID = cid,
            Cid = cid,
            CIDFile = cid,
            /// <summary>
            /// CIDz (12), ICID (13) and ZICF (15) have numbers of their own and do not alias cid or
            /// icf, so a switch case on cid does not catch them.
            /// </summary>
            CIDz = 12,
            CPTFile = cpt,
            ICF = icf,
            Icf = icf,
            ICID = 13,
            Idf = idf,
            IID = iid,
            Iid = iid,
            Iil = 14,
            SCD = scd,
            TCF = tcf,
            Tcf = tcf,
            ZICF = 15,
            ICD = icd,
        }

        /// <summary>
        /// minolio aliases Minolio (0), which is therefore also the default value. Error (2) and
        /// Other (3) are separate values.
        /// </summary>
        public enum CPTFileSource : int
        {
            Minolio = 0,
            IntelliTool = 1,
            Error = 2,
            minolio = Minolio,
            Other = 3,
        }

        /// <summary>
        /// X and Y alias x and y, but there is no uppercase Z, so a case-sensitive Enum.Parse of
        /// "Z" fails. any is 3, one past the three axis values, so using it as an index into a
        /// three-element array would be out of range.
        /// </summary>
        public enum Coordenates : int
        {
            x = 0,
            y = 1,
            z = 2,
            any = 3,
            X = x,
            Y = y,
        }

        /// <summary>
        /// Horz (3) is a value of its own, not an alias of Horizontal (0), so a test against
        /// Horizontal is false for Horz. Only HORIZONTAL and VERTICAL are aliases. From outside,
        /// the member named Flip is written Flip.Flip.
        /// </summary>
        public enum Flip : int
        {
            Horizontal = 0,
            Vertical = 1,
            Flip = 2,
            HORIZONTAL = Horizontal,
            Horz = 3,
            NoFlip = 4,
            VERTICAL = Vertical,
        }

        /// <summary>
        /// No numbers are written, so values count from 0 in declaration order: None 0, All 1,
        /// OnlyColor 2, OnlyXY 3, Label4Ellipse 4, Label4Line 5, Label4Rect 6, NoLabel 7,
        /// txtConRepresentacion 8, txtPuro 9. Inserting or reordering a member renumbers every
        /// member after it, which changes the meaning of any value already stored as a number.
        /// </summary>
        public enum labelData : int
        {
             None, All, OnlyColor, OnlyXY,
             Label4Ellipse,
             Label4Line,
             Label4Rect,
             NoLabel,
             txtConRepresentacion,
             txtPuro,
        }

        /// <summary>
        /// On is 0, so default(Compression) and a newly allocated field mean On, not Off.
        /// </summary>
        public enum Compression : int
        {
            On = 0,
            Off = 1
        }

        /// <summary>
        /// Mixed-case spellings are not always aliases. BACKGROUND and FOREGROUND equal Background
        /// (0) and Foreground (1), but backGroundColor (4) and foreGroundColor (9) are separate
        /// values, so a test against one does not match the other.
        /// </summary>
        public enum ColorOpts : int
        {
            Background = 0,
            Foreground = 1,
            Both = 2,
            None = 3,
            BACKGROUND = Background,
            backGroundColor = 4,
            colFillSelection = 5,
            colFillSelectionBack = 6,
            colLineSelection = 7,
            Fill = 8,
            FOREGROUND = Foreground,
            foreGroundColor = 9,
            LineStroke = 10,
            Stroke = 11,
        }

        /// <summary>
        /// Success has three names, None, Ok and NoErrors, all 0, so a check against any one of
        /// them covers all three. The distinct outcomes run without gaps from 0 to 14.
        /// </summary>
        public enum ConnectionErrors : int
        {
            None = 0,
            IEDsAlreadyConnected = 1,
            IEDSCannotBeConnected = 2,
            IncompatiblePorts = 3,
            PortAlreadyInUse = 4,
            IEDNotInDB = 5,
            Generic = 6,
            SamePort = 7,
            Allow2ConnectIEDsWithoutTheyAreAtDB = 8,
            AlreadyExist = 9,
            BothExtremesAreEquals = 10,
            ConnectionRejectedByUser = 11,
            IEDdoesNotExistAtDBandUserSuspendedProcess = 12,
            Ok = None,
            SecondComsConnHasAnExtreme = 13,
            // The names the HMI editor (008) uses for the same results.
            NoErrors = None,
            LinkConnectionAlreadyExists = AlreadyExist,
            IncompatibleWithEditorType = IncompatiblePorts,
            SignalIsAlredyConnected = IEDsAlreadyConnected,
            DeleteIedIsAtAnotherDB = IEDNotInDB,
            CannotConnectWithItself = SamePort,
            /// <summary>
            /// SeveralumberOfElements (14) is the only new number in this group. Every other name
            /// in it aliases an earlier member; for example, CannotConnectWithItself is SamePort,
            /// 7.
            /// </summary>
            SeveralumberOfElements = 14,
        }

        /// <summary>
        /// OK, Imported_ok and Success are all 4, and Skip equals Omit (2), so testing one name
        /// covers its aliases. Go is 0 and is therefore the default value.
        /// </summary>
        public enum IEDLoadOptions : int               // Tipo de Fichero
        {
            Go = 0,
            Cancel = 1,
            Omit = 2,
            Error = 3,
            OK = 4,
            AnotherWith_Identifier_IdIED = 5,
            AnotherWith_Name_IdIED = 6,
            DataImportCancelled = 7,
            DataImportFailed = 8,
            IdExistsInCPT = 9,
            IdNameMismatchInCPT = 10,
            Imported_ok = OK,
            Info_InformativeOnlyFileUsed = 11,
            NameExistsInCPT = 12,
            NotOpenDataImport = 13,
            Other = 14,
            Skip = Omit,
            Success = OK,
            UpdateAll = 15,
            UpdateIED = 16,
        }

        /// <summary>
        /// otro (2), Other (3) and OtherIED (4) are three different values. ICF is 8 here but 1 in
        /// fileType, so converting between the two enums through their numbers does not keep the
        /// meaning.
        /// </summary>
        public enum TipoIED : int
        {
            UnidadCentral = 0,
            Proteccion = 1,
            otro = 2,
            Other = 3,
            OtherIED = 4,
            Relay = 5,
            SCU = 6,
            GAT = 7,
            ICF = 8,
            ZBIO = 9,
        }

        /// <summary>
        /// Every member has its own explicit number from 0 to 28 and none is an alias, so ToString
        /// on any of these values returns the single name given here.
        /// </summary>
        public enum BotonPasoA : int
        {
            Unifilar = 0,
            Posicion = 1,
            Led = 2,
            PanelLed = 3,
            None = 4,
            botonBloq = 5,
            BotonPasoALed = 6,
            BotonPasoALocalizacion = 7,
            BotonPasoARepresentado = 8,
            botonPos = 9,
            botonSld = 10,
            ButLECNumberReserved = 11,
            CONPAGINA = 12,
            LedPanel = 13,
            Panel = 14,
            PanelButton = 15,
            PassSVG = 16,
            POS = 17,
            PositionButton = 18,
            SINMENSAJE = 19,
            SLD = 20,
            SLDButton = 21,
            A_panel = 22,
            Panel2Pos = 23,
            Panel2Sld = 24,
            PASOA = 25,
            PasoAPagina1 = 26,
            Pos2Alarms = 27,
            Pos2Sld = 28,
        }

        /// <summary>
        /// OK is 0, so default(TestIED2BeExported) reads as OK. NA (3) is an outcome separate from
        /// Error (1).
        /// </summary>
        public enum TestIED2BeExported
        {
            OK = 0,
            Error = 1,
            NotFullyConfigured = 2,
            NA = 3,
        }

        /// <summary>
        /// Two outcomes only, and OK (0) is also the default value.
        /// </summary>
        public enum ICFSaved
        {
            OK = 0,
            Error = 1,
        }

        /// <summary>
        /// The member CompressedMasked (1) has the same name as its enum, so outside code writes
        /// CompressedMasked.CompressedMasked. NoCompressed (0) is the default.
        /// </summary>
        public enum CompressedMasked
        {
            NoCompressed = 0,
            CompressedMasked = 1,
            CompressedUnMasked = 2,
            Demasked = 3,
            Masked = 4,
        }

        /// <summary>
        /// CANCEL aliases Cancel (2). NO, NONE, OK and YES take new numbers 6 to 9, after Unknown
        /// (5). default(UserOptions) is NoActiveConfig.
        /// </summary>
        public enum UserOptions
        {
            NoActiveConfig = 0,
            NoChanges = 1,
            Cancel = 2,
            Saving = 3,
            Omit = 4,
            Unknown = 5,
            CANCEL = Cancel,
            NO = 6,
            NONE = 7,
            OK = 8,
            YES = 9,
        }

        /// <summary>
        /// Numbers run from 0 to 22 with no gaps and no aliases. tipo_SLD (1) and SLD (9) are
        /// different values, and so are tipo_Unknown and GENERAL.
        /// </summary>
        public enum PageSubType
        {
            tipo_Position = 0,
            tipo_SLD = 1,
            tipo_Panel = 2,
            tipo_Leds = 3,
            tipo_Sipco = 4,
            tipo_Comms = 5,
            tipo_Generic = 6,
            tipo_Unknown = 7,
            SoftOperation = 8,
            SLD = 9,
            CYMEMEX_HMI_Accessories = 10,
            CYMEMEX_HMI_DrawingDiagram = 11,
            CYMEMEX_HMI_Frontpanel = 12,
            CYMEMEX_HMI_Overview = 13,
            CYMEMEX_HMI_PosGraph = 14,
            CYMEMEX_HMI_SLD = 15,
            CYMEMEX_HMI_StandAlone = 16,
            ScadaPage = 17,
            ScadaPage_L = 18,
            ScadaPage_P = 19,
            GENERAL = 20,
            INPUTS = 21,
            LOCAL = 22,
        }

        /// <summary>
        /// The lower-case names alias the capitalized ones: ok and noError are OK (0), canceled is
        /// Cancel, error is Error and warning is Warning. fatalError (4), noAction (5) and
        /// partialError (6) are outcomes of their own.
        /// </summary>
        public enum extendedResult
        {
            OK = 0,
            Cancel = 1,
            Error = 2,
            Warning = 3,
            canceled = Cancel,
            error = Error,
            fatalError = 4,
            noAction = 5,
            noError = OK,
            ok = OK,
            partialError = 6,
            warning = Warning,
        }

        /// <summary>
        /// unknown is 0 and is therefore the value of a default or unset field.
        /// </summary>
        public enum elemAtSelectGrid
        {
            unknown = 0,
            ied = 1,
            file = 2,
            directory = 3
        }

        /// <summary>
        /// Only the first and last numbers are written. The others count on from 0: onlySCUS 1,
        /// onlyRelaysAndSCUs 2, allButRelays 3, allButSCUs 4, all 5. onlyExportation is then set to
        /// 6, the next number anyway. Adding a member before all would move all to 6, making it
        /// equal to onlyExportation.
        /// </summary>
        public enum allowedIedTypes
        {
            onlyRelays = 0,
            onlySCUS,
            onlyRelaysAndSCUs,
            allButRelays,
            allButSCUs,
            all,
            onlyExportation = 6,
        }

        /// <summary>
        /// Erreur (4) and LaterBinding (5) are values separate from Error (0) and
        /// WarningLaterBinding (2), so a check for Error does not match Erreur.
        /// </summary>
        public enum ErrorType
        {
            Error = 0,
            Warning = 1,
            WarningLaterBinding = 2,
            Critic = 3,
            Erreur = 4,
            LaterBinding = 5,
        }

        /// <summary>
        /// "en" is one of SupportedLanguageCodes and one of the HelpFiles keys.
        /// </summary>
        public const string DefaultLanguageCode = "en";
        /// <summary>
        /// This is LanguageDefnNameTemplate filled in with the default code:
        /// string.Format("Resources.{0}.xml", "en") gives "Resources.en.xml".
        /// </summary>
        public const string DefaultFileLanguageCode = "Resources.en.xml";

        /// <summary>
        /// CompanyName, CorporateGroupName and ApplicationName feed the folder paths below when the
        /// type is initialized; assigning a new value later changes no path already built. They
        /// must stay above those paths, because static initializers run in textual order. A field
        /// read before its initializer runs is still null, and string concatenation turns null into
        /// an empty piece.
        /// </summary>
        public static string CompanyName = "CYMEMEX";
        public static string CorporateGroupName = "CYMEMEX";
        /// <summary>
        /// A mutable static, so any code can switch this mode at run time for every reader in the
        /// process.
        /// </summary>
        public static bool UseInstallableModelsMode = true;

        /// <summary>
        /// The array instance is shared: replacing an element changes it for every reader. The same
        /// four codes are the keys of HelpFiles.
        /// </summary>
        public static string[] SupportedLanguageCodes = { "en", "es", "pt", "fr" };

        public const string AppName = "Cymemex.Common.ResourceLibrary";
        /// <summary>
        /// Unlike AppName, which holds the assembly name, ApplicationName is the value used in the
        /// per-application folder paths below.
        /// </summary>
        public static string ApplicationName = "ZIVeNetTool";

        /// <summary>
        /// A plain line feed; NewLineLineFeedString holds the Windows carriage return plus line
        /// feed pair.
        /// </summary>
        public static string NewLineString = "\n";
        public static string TabString = "\t";
        public static char NewLineChar = '\n';
        public static char TabChar = '\t';
        public static string SpaceString = " ";
        /// <summary>
        /// Computed once as two line feeds from NewLineString at type initialization, so
        /// reassigning NewLineString later leaves this value unchanged.
        /// </summary>
        public static string DoubleNewLineString = NewLineString + NewLineString;
        public static string NewLineLineFeedString = "\r\n";

        /// <summary>
        /// Two separate en-US culture objects, one typed as CultureInfo and one as IFormatProvider.
        /// Both give a dot decimal separator whatever the machine culture is.
        /// </summary>
        public static System.Globalization.CultureInfo cultureNeutral = new System.Globalization.CultureInfo("en-US");
        public static IFormatProvider formatNeutral = new CultureInfo("en-US");
        /// <summary>
        /// With this style and formatNeutral, double.Parse turns "-12.5" into -12.5. It rejects
        /// "1,000.5" (no thousands flag), "1e3" (no exponent flag) and " 3" (no leading-whitespace
        /// flag).
        /// </summary>
        public static NumberStyles defDoubleStyle = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign;

        /// <summary>
        /// WPF measures in device-independent units of 1/96 inch, so at 96 DPI one unit is one
        /// pixel.
        /// </summary>
        public const double defaultDPI = 96.0;

        /// <summary>
        /// As consts, these values are compiled into every assembly that reads them, so changing
        /// one means rebuilding those assemblies too.
        /// </summary>
        public const bool enableEjeZbyDefault = false;
        public const bool enableGroupContextMenu = false;

        /// <summary>
        /// The WPF Brushes properties return shared frozen brushes. Changing the brush object
        /// itself throws InvalidOperationException, while assigning another brush to this field
        /// changes it for every later reader.
        /// </summary>
        public static Brush MultiConnectorBrush = Brushes.BlueViolet;

        public static string TagColorFondo = "BackGround";
        public static string TagNoColor = "none";
        /// <summary>
        /// Evaluates to "#none".
        /// </summary>
        public static string TagNoColorWithPrefix = "#" + TagNoColor;

        public static int baseOrderElementsAtSVG = -1;
        public static int baseOrderElementsAtSVGNoBackGround = 1;

        /// <summary>
        /// Both values start with bckGrndStereotype, "tHMIBackGround_", followed by IRV or NPCP, so
        /// a StartsWith test on that prefix matches all three.
        /// </summary>
        public static string bckGrndStereotypeIRV = "tHMIBackGround_IRV";
        public static string bckGrndStereotypeNPCP = "tHMIBackGround_NPCP";
        //Two of them for old compatibilit
        public static string bckGrndStereotype = "tHMIBackGround_";

        /// <summary>
        /// #AARRGGBB form: alpha FF means the mask colour is fully opaque.
        /// </summary>
        public static string colorMask = "#FFEEEEEE";

        /// <summary>
        /// In the same #AARRGGBB form, normal pages default to opaque black and communications
        /// pages to opaque white.
        /// </summary>
        public static string DefBackground = "#FF000000";
        public static string DefComsPageBackground = "#FFFFFFFF";
        public static Brush FrameDefColor = Brushes.Blue;
        public static Brush EllipseDefColor = Brushes.Black;

        public static string DefPageFontFamily = "Microsoft Sans Serif";

        public static string LedLineStereotype = "tLEDsLine";
        public static string LedPanelButtonStereotype = "tLEDsPanelButton";
        public static string LedBlockStereotype = "tLEDsBlock";

        // Tamaños normales Constants.DefPageWidth, Constants.DefPageHeight
        public const int DefPageWidth = 1024, DefPageHeight = 768;
        // Tamaño pag comunicaciones
        public const int DefPageComsWidth = 1400, DefPageComsHeight = 800;
        // espaciado entre rcuadritos de grid (25 pixels)
        public const int DefGridSpace = 25;
        // un cuadradito de grid cada 5 de espacio (un cuadradito cada 125 pixels)
        public const int DefGridStep = 5;
        // Tamaño por defecto de la pantalla de posición cuando la página no lo indica
        public const double defaultPositionalScreenWidth = DefPageWidth, defaultPositionalScreenHeight = DefPageHeight;

        /// <summary>
        /// Each position size is double the SLD size for bus bars (8 vs 4) and lines (6 vs 3). Text
        /// and side-image offsets are 7 on position views and 5 on SLD.
        /// </summary>
        public const double BusBarSizeSLD = 4, BusBarSizePos = 8, LineBarSizeSLD = 3, LineBarSizePos = 6,
            FrameBorderSize = 3, FrameSize = 100, EllipseBorderSize = 1, EllipseSize = 100,
            OffsetTextLabelOnSLD = 5, OffsetTextLabelOnPosition = 7, OffsetSideImageOnSLD = 5,
            OffsetSideImageOnPosition = 7, ColorRepSize = 24;
        /// <summary>
        /// For a figure 100 units high, scaling by ScaleYIRV gives 70, while ScaleXIRV leaves a
        /// 100-unit width at 100.
        /// </summary>
        public const double ScaleXIRV = 1.0, ScaleYIRV = 0.7, maxScale = 10.0;
        /// <summary>
        /// This is the Windows backslash. The path fields below write the backslash directly and do
        /// not read this field.
        /// </summary>
        public static string FolderSeparatorStr = @"\";
        public static string DocumentsFolderNameStr = "Documents";
        public static string DrawingsFolderNameStr = "Drawings";
        public static string TemplatesFolderNameStr = "Templates";
        public static string CommonFolderNameStr = "Common";
        public static string ListsFolderNameStr = "Lists";
        public static string DXFsFolderNameStr = "DXFs";
        public static string HwFolderNameStr = "Hardware";
        public static string IdfFolderNameStr = "IDF";
        public static string IecFolderNameStr = "IEC";

        public static string DefaultCatalogSubDir = "Catalogues";
        public static string DefaultCatalogName = "catalog.xml";
        /// <summary>
        /// Gives the relative path Catalogues\catalog.xml. RutaCatalogo builds the same text with
        /// the program folder in front.
        /// </summary>
        public static string DefaultCatalogFullName = DefaultCatalogSubDir + "\\" + DefaultCatalogName;
        public static string TagAttrib_linkedID = "linkedID";


        /// <summary>
        /// Variables relacionadas con Carpetas de Datos y ficheros de CONFIGURACIÓN de programa y Datos de Usuario, i.e.Local
        /// </summary>
        public static string LocalAppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData).Trim() + @"\" + Constants.CompanyName + @"\" + Constants.ApplicationName + @"\";

        /// <summary>
        /// With the current values, LocalAppDataFolder is the local application data folder
        /// followed by CYMEMEX\ZIVeNetTool\, and this field adds temp\. These folder paths end in a
        /// backslash so that a file name can be appended directly, as the next fields do.
        /// </summary>
        public static string LocalAppDataTempFolder = LocalAppDataFolder + @"temp\";

        public static string SettingsFromCIDToZivercomPlus = LocalAppDataTempFolder + "SettingsFromCIDToZivercomPlus.csv";

        public static string SettingsFromZivercomPlusToCID = LocalAppDataTempFolder + "SettingsFromZivercomPlusToCID.csv";

        // Ruta de la Configuración Intelligent Tool en curso en el disco.
        public static string IToolConfigTempFolderPath = LocalAppDataTempFolder + "Config" + @"\";
        /// <summary>
        /// The images folder sits inside the config temp folder, so deleting that folder deletes
        /// the images with it.
        /// </summary>
        public static string IToolTempImagesFolderPath = IToolConfigTempFolderPath + @"Images\";

        public static string MissingKeyLanguageErrorFilePath = LocalAppDataTempFolder + "missing_texts.log";
        public static string OpenConfigWarningInfoFilePath = LocalAppDataTempFolder + "warningsOnOpeningConfig.log"; // do not change, used before the first app init stage

        // Ruta de la Configuración Intelligent Tool Export en curso en el disco (fuera de TEMP).
        public static string IToolExternalConfigTempFolderPath = LocalAppDataFolder + "ExternalConfig" + @"\";

        /// <summary>
        /// Same layout as the temp config pair, but rooted directly in LocalAppDataFolder, not in
        /// its temp subfolder.
        /// </summary>
        public static string IToolExternalTempImagesFolderPath = IToolExternalConfigTempFolderPath + @"Images\";



        /// <summary>
        /// Variables relacionadas con Carpetas de Datos y ficheros de CONFIGURACIÓN de programa y Datos de Usuario, i.e. TYPE1
        /// </summary>
        public static string LocalAppDataFolderDefault = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData).Trim() + @"\" + Constants.CompanyName + @"\" + Constants.ApplicationName;

        /// <summary>
        /// The field just above names the same folder as LocalAppDataFolder but without the final
        /// backslash, so appending a name to it needs a separator. SpecialFolder.Personal is the
        /// user's documents folder, and unlike the local data paths this result is not trimmed.
        /// </summary>
        public static string MyDocumentsDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\" + Constants.CompanyName + @"\" + Constants.ApplicationName + @"\";

        /// <summary>
        /// The machine-wide data folder shared by all users, trimmed once here and reused by the
        /// paths below.
        /// </summary>
        public static string CommonApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData).Trim();

        public static string CommonAppDataFolder = CommonApplicationData + @"\" + Constants.CompanyName + @"\" + Constants.ApplicationName + @"\";

        /// <summary>
        /// The current and older machine-wide folders differ only in their last part:
        /// ApplicationName versus IntelliTool. The IDF, IHF and ICD folders further down still hang
        /// off the older one.
        /// </summary>
        public static string OldCommonAppDataFolder = CommonApplicationData + @"\" + Constants.CompanyName + @"\IntelliTool\";

        /// <summary>
        /// Uses CorporateGroupName, not CompanyName. With both set to CYMEMEX, this is the parent
        /// of CommonAppDataFolder: the common data folder plus CYMEMEX\, against the same plus
        /// CYMEMEX\ZIVeNetTool\.
        /// </summary>
        public static string DatabaseFolder = CommonApplicationData + @"\" + Constants.CorporateGroupName + @"\";

        public static string OldDatabaseFolder = CommonApplicationData + @"\CG\";

        /// <summary>
        /// The models database and the language data are subfolders of DatabaseFolder, so changing
        /// CorporateGroupName's initial value moves both.
        /// </summary>
        public static string ModelsDatabaseFolder = DatabaseFolder + "Database" + @"\";

        public static string LanguageDirectoryPath = DatabaseFolder + "LanguageData" + @"\";

        public static string ZIVercomplusCommonAppDataFolder = Constants.CommonApplicationData + @"\" + Constants.CompanyName + @"\ZIVercomplus\";

        /// <summary>
        /// Environment.GetEnvironmentVariable returns null when "public" is not defined.
        /// Concatenation treats null as empty, so the result would then start with \CYMEMEX\ and
        /// have no drive part.
        /// </summary>
        public static string PublicFolder = System.Environment.GetEnvironmentVariable("public") + @"\" + Constants.CompanyName + @"\" + Constants.ApplicationName + @"\";


        /// <summary>
        /// Variables relacionadas con Rutas de Ficheros de Programa Relevantes
        /// </summary>
        public static string RutaBase = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// RutaBase is AppDomain.CurrentDomain.BaseDirectory, which normally ends with a separator,
        /// so these paths append directly to it. Note that RutaModulos ends without a backslash
        /// while RutaLibs ends with one.
        /// </summary>
        public static string RutaCatalogo = RutaBase + DefaultCatalogSubDir + @"\" + DefaultCatalogName;
        public static string RutaModulos = RutaBase + "Modules";
        public static string RutaLibs = RutaBase + "libs\\";

        public static string PathToAppLangFilesInApp = RutaBase + "LanguageData\\";

        public static string ImageAppDir = RutaBase + @"Images\";
        public static string ImageTemplatesDir = RutaBase + @"Imgs\Images\Templates";
        /// <summary>
        /// Templates shipped with the program live under RutaBase, and user templates under the
        /// documents folder. ImageTemplatesDir has no trailing backslash, so
        /// SIPCOImagesTemplatesDir supplies one at its start.
        /// </summary>
        public static string UserImageTemplatesDir = MyDocumentsDataFolder + @"Images\Templates";

        public static string SIPCOImagesTemplatesDir = ImageTemplatesDir + @"\GIF\SCU\SIPCO\";
        /// <summary>
        /// A WPF pack URI that points at the Resources/Images folder compiled into the
        /// Cymemex.Common.ResourceLibrary assembly. Appending a file name such as x.png gives that
        /// embedded image's URI. internalImageSubTag holds the final component part of the same
        /// text.
        /// </summary>
        public static string internalImageTag = @"pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/";
        public static string internalImageSubTag = @"component/Resources/Images/";

        /// <summary>
        /// Rutas de objetos en Explorador de Soluciones
        /// </summary> 
        public static string RutaConfigFiles = MyDocumentsDataFolder + @"Configuration files\";
        /// <summary>
        /// The configuration, device-preference and MISC folders all sit under
        /// MyDocumentsDataFolder, so each Windows user has their own.
        /// </summary>
        public static string RutaDevicePreferencesFiles = MyDocumentsDataFolder + @"DevicePreferences\";
        public static string RutaMiscFiles = MyDocumentsDataFolder + @"MISC\";

        /// <summary>
        /// The wizard folder lies under DatabaseFolder, and the XML file and TEMPLATE folder are
        /// built on it.
        /// </summary>
        public static string WizardsFolderPath = DatabaseFolder + @"WizardFiles\";
        public static string WizardsFilePath = Constants.WizardsFolderPath + @"ConfigWizards.xml";
        public static string WizardsTemplateFolderPath = Constants.WizardsFolderPath + @"TEMPLATE\";      

        /// <summary>
        /// Variables relacionadas con Ficheros IDF
        /// </summary>
        public static string[] CompressBBDDFileExtensions = { "IDF", "ICD" };

        /// <summary>
        /// Extension forms differ from field to field. Here and in CompressBBDDFileExtensions they
        /// are uppercase without a dot; IDFFileDotExtension is lowercase with a dot; the search
        /// pattern adds a wildcard. Windows file names ignore case, so IDF and .idf name the same
        /// kind of file.
        /// </summary>
        public static string IDFFileExtension = "IDF";
        public static string IDFFileDotExtension = ".idf";
        public static string IDFFileSearchPattern = "*.idf";
        public static string IDFFolderPath = OldCommonAppDataFolder + @"IDF\";
        public static string IDFFolderName = "IDF";

        public static string IHFFolderPath = OldCommonAppDataFolder + @"IHF\";
        public static string IHFFileName = "HwLibrary.ihf";

        /// <summary>
        /// Variables relacionadas con Ficheros ICD
        /// </summary>
        public static string ICDFileExtension = "ICD";
        public static string ICDFileDotExtension = ".icd";
        public static string PRPFileDotExtension = ".prp";
        public static string ICDFolderPath = OldCommonAppDataFolder + @"ICD\";
        public static string ICDFolderName = "ICD";

        /// <summary>
        /// Variables relacionadas con todos los formatos de Ficheros
        /// </summary>
        public static string IECFolderName = "IEC";

        /// <summary>
        /// Windows file dialog filters alternate a description and a pattern, separated by |. This
        /// string has two pairs, ICF and XML.
        /// </summary>
        public static string DialgoFileFormats_All = @"(.ICF)|*.icf|(.XML)|*.xml";

        public static string DialgoFileFormats_ICF = @"(.ICF)|*.icf";

        public static string DialgoFileFormats_TXT = @"(.TXT)|*.txt";

        public static string DialgoFileFormats_DOC = @"(.DOC)|*.docx";

        public static string DialgoFileFormats_CPT = @"(.CPT)|*.cpt";

        public static string DialgoFileFormats_DXF = @"(.DXF)|*.dxf";

        public static string CPTFileDotExtension = ".CPT";

        public static string UncompressedTCFExtension = ".stcf";

        public static string DevicePreferencesExtension = ".XML";

        public static string DialogFileFormats_DevicePreferences = @"(.XML)|*.xml";


        /// <summary>
        /// These five strings list the same ICF, CID, IID and ICD filters, three of them also TCF,
        /// in different orders. File dialogs start on filter index 1, the first pair, so the order
        /// decides which type is shown first.
        /// </summary>
        public static string DialgoFileFormats_ICF_CID_IID_ICD = @"(.ICF)|*.icf|(.CID)|*.cid|(.IID)|*.iid|(.ICD)|*.icd";

        public static string DialgoFileFormats_CID_IID_ICF_ICD = @"(.CID)|*.cid|(.IID)|*.iid|(.ICF)|*.icf|(.ICD)|*.icd";

        public static string DialgoFileFormats_ICF_CID_IID_TCF_ICD = @"(.ICF)|*.icf|(.CID)|*.cid|(.IID)|*.iid|(.TCF)|*.tcf|(.ICD)|*.icd";

        public static string DialgoFileFormats_CID_IID_ICF_TCF_ICD = @"(.CID)|*.cid|(.IID)|*.iid|(.ICF)|*.icf|(.TCF)|*.tcf|(.ICD)|*.icd";

        public static string DialgoFileFormats_TCF_ICF_CID_IID_ICD = @"(.TCF)|*.tcf|(.ICF)|*.icf|(.CID)|*.cid|(.IID)|*.iid|(.ICD)|*.icd";

        /// <summary>
        /// Seven pairs. The first, All, joins six patterns with semicolons so every listed type
        /// shows at once; the other six show one type each.
        /// </summary>
        public static string OpenFileFormats = @"All|*.icf;*.cid;*.scd;*.iid;*.icd;*.tcf|ICF Files (.icf)|*.icf|CID Files (*.cid)|*.cid|IID Files (*.iid)|*.iid|SCD Files (*.scd)|*.scd|TCF Files (*.tcf)|*.tcf|ICD Files(.ICD)|*.icd";

        /// <summary>
        /// Three typed pairs for CID, IID and SCD, with a combined All entry first.
        /// </summary>
        public static string DialogFileFormats_CID_IID_SCD = @"All|*.cid;*.iid;*.scd|Configured IED Description (.cid)|*.cid|IED Instance Description (.iid)|*.iid|Substation Configuration Description (.scd)|*.scd";

        public static string DialogFileExt_CID = @".cid";

        public static string DialogFileFormats_CID = @"Configured IED Description (.cid)|*.cid";

        public static string DialogFileExt_IID = @".iid";

        public static string DialogFileFormats_IID = @"Instantiated IED Description (.iid)|*.iid";

        public static string DialogFileExt_TCF = @".tcf";

        public static string DialogFileFormats_TCF = @"Total configuration file (.tcf)|*.tcf";

        /// <summary>
        /// Unlike the .cid, .iid and .tcf values above, this one starts with an asterisk, as does
        /// SIPCO_DefaultDialogFileExt.
        /// </summary>
        public static string DialogFileExt_CFP = @"*.cfp";
        public static string DialogFileFormats_CFP = @"CYMEMEX - ZIVercomplus Configuration Files (*.cfp)|*.cfp";

        public static string DialogFileFormats_CPT = @"CYMEMEX Binary Configuration Files (*.cpt)|*.cpt";

        public static string SIPCO_DefaultDialogFileExt = @"*.gif";
        /// <summary>
        /// Three image filter pairs, GIF first, so GIF is the type the dialog shows at first.
        /// </summary>
        public static string SIPCO_DialogFileExt = @"(*.gif)|*.gif|(*.png)|*.png|(*.bmp)|*.bmp";

        public static string AsteriskStr = "*";

        /// <summary>
        /// Lowercase with the dot, the same form Path.GetExtension returns.
        /// </summary>
        public static string lowerBMPFileDotExtension = ".bmp";
        public static string lowerSVGFileDotExtension = ".svg";
        public static string lowerGIFFileDotExtension = ".gif";
        public static string lowerJPGFileDotExtension = ".jpg";
        public static string lowerPNGFileDotExtension = ".png";
        /// <summary>
        /// utf-8 is the standard encoding name that Encoding.GetEncoding accepts.
        /// </summary>
        public static string DefaultEncodingTxt = @"utf-8";

        public static string prefixEmbebedImgTempFile = @"F_TMP_";
        /// <summary>
        /// These two are pieces of a data URI such as data:image/png;base64,&lt;payload&gt;. The
        /// image subtype and the ; and , separators are not stored here.
        /// </summary>
        public static string prefixEmbebedImgData = @"data:image/";
        public static string baseEmbebedImgData = @"base64";

        /// <summary>
        /// Run-time switches: opening IDF files starts off and opening CID files starts on. Both
        /// are non-readonly statics, so any code can change them.
        /// </summary>
        public static bool AllowOpenIDFFiles = false;
        public static bool AllowOpenCIDFiles = true;

        /// <summary>
        /// Variables relacionadas con AppConfig
        /// </summary>
        public static string AppInstallableOptionsFile = RutaBase + @"Options\IntelliToolCfg.xml";
        public static string XZipUnzipDllPath = RutaBase + @"Modules\XZipUnzip";

        /// <summary>
        /// Variables relacionadas con K5Window
        /// </summary>
        public static string K5InterfacesTypeDef = RutaBase + @"Templates\Comms\InterfacesTypeDef.xml";

        /// <summary>
        /// The Straton executables, hardware definitions and empty project template are all found
        /// under Modules\Straton in the program folder.
        /// </summary>
        public static string StratonExe_File = RutaBase + @"Modules\Straton\W5Main.exe";
        public static string StratonLanguageSelectorExe_File = RutaBase + @"Modules\Straton\K5Select.exe";
        public static string StratonHWDEFFolder = RutaBase + @"Modules\Straton\HWDEF";

        public static string K5template_file = RutaBase + @"Templates\Straton\K5ProjectTemplate.xml";
        public static string StratonTemplate = RutaBase + @"Modules\Straton\Template\EmptyProject";

        /// <summary>
        /// The K5 exchange files are in the user's temp folder, so each user works on their own
        /// copy.
        /// </summary>
        public static string K5TempFile = LocalAppDataTempFolder + @"ZIVK5Project.xml";
        public static string K5TempResultFile = LocalAppDataTempFolder + @"ZIVK5Project_result.xml";

        public static string K5VarEditNewCols = LocalAppDataTempFolder + "K5VarEditNewCols.xml";

        /// <summary>
        /// The same folder in two spellings: StratonDir_tempProject ends with a backslash and
        /// BasicK5Project does not.
        /// </summary>
        public static string StratonDir_tempProject = LocalAppDataFolder + @"CYMEMEXProject\";
        public static string BasicK5Project = LocalAppDataFolder + @"CYMEMEXProject";

        //Config zlog
        public static string PathConfigZlogData = RutaBase + "\\External\\Zn_MinoLio\\";
        /// <summary>
        /// The shipped FreeTables and Index folders sit directly under PathConfigZlogData, and
        /// PathDbfsConfigZlog is that same folder.
        /// </summary>
        public static string PathConfigZlogFreetables = PathConfigZlogData + "FreeTables\\";
        public static string PathConfigZlogIndex = PathConfigZlogData + "Index\\";
        public static string PathDbfsConfigZlog = PathConfigZlogData;

        public static string PathTempConfigZlogData = Constants.LocalAppDataTempFolder + "\\External\\Zn_MinoLio\\";
        /// <summary>
        /// The temp layout puts FreeTables and Index under an extra dbfs\ level, unlike the shipped
        /// layout, while PathTempDbfsConfigZlog is the temp base itself.
        /// </summary>
        public static string PathTempConfigZlogFreetables = PathTempConfigZlogData + "dbfs\\FreeTables\\";
        public static string PathTempConfigZlogIndex = PathTempConfigZlogData + "dbfs\\Index\\";
        public static string PathTempDbfsConfigZlog = PathTempConfigZlogData;

        public static string ModuleOptionsName = "Module_Options";

        public static string StratonVarAttribName = "name";

        /// <summary>
        /// Every XSD schema path here points into Schema\Others under the program folder.
        /// </summary>
        public static string DPFSchemaPath = RutaBase + @"Schema\Others\DPF.xsd";
        public static string DPFSubgroupSchemaPath = RutaBase + @"Schema\Others\DPFSubgroup.xsd";
        public static string FileSetSchemaPath = RutaBase + @"Schema\Others\FileSet.xsd";
        public static string LRBACSchemaPath = RutaBase + @"Schema\Others\LRBAC.xsd";
        public static string ManifestFWSchemaPath = RutaBase + @"Schema\Others\manifest.xsd";

        public static string SoE_FRSchemaPath = RutaBase + @"Schema\Others\SoE_FR.xsd";

        /// <summary>
        /// One .chm manual per supported code, with the same keys as SupportedLanguageCodes.
        /// HelpFiles["es"] gives RutaBase plus UserManual\UserManual_ES.chm. The indexer throws
        /// KeyNotFoundException for any code outside these four, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, string> HelpFiles = new Dictionary<string, string>
        {
            { "es", Constants.RutaBase + "UserManual" + @"\UserManual_ES.chm" },
            { "en", Constants.RutaBase + "UserManual" + @"\UserManual_EN.chm" },
            { "pt", Constants.RutaBase + "UserManual" + @"\UserManual_PT.chm" },
            { "fr", Constants.RutaBase + "UserManual" + @"\UserManual_FR.chm" }
        };

        public static bool addImages2CPTFileWithNoConversion = true;

        /// <summary>
        /// Maps the numeric codes declared as int constants further down to text keys. For example,
        /// ErrorCodes[MISSING_INPUTPARAM] looks up 31 and returns "MissingInputParam". Lookup
        /// ignores the order of entries, so keys need not be listed in ascending order. Codes 24
        /// and 38 share the text OperationRejected, so the text alone cannot give back the code. A
        /// number with no entry, such as 30 or NOANSWERAPPLY (999), makes the indexer throw. A
        /// repeated key in this initializer would throw ArgumentException and make the whole type
        /// fail to initialize.
        /// </summary>
        public static Dictionary<int, string> ErrorCodes = new Dictionary<int, string>
        {
            { 0, "OK" },
            { 1, "UnknownError" },
            { 2, "UnableConnectRelay" },
            { 3, "InvalidCredentials" },
            { 4, "ParameterNotRelay" },
            { 5, "InvalidInputParameters" },
            { 6, "UnableUpdateFirmware" },
            { 7, "InvalidFirmware" },
            { 8, "InvalidConfigurationBinFile" },
            { 9, "ConfigurationRejected" },
            { 10, "InvalidSettingFile" },
            { 11, "SettingFileRejected" },
            { 12, "SettingFileNotCompatible" },
            { 13, "SettingsOutRange" },
            { 14, "UserSettingNotDefined" },
            { 15, "InvalidSCD" },
            { 16, "UnknownCommand" },
            { 17, "FileNotSupportedRelay" },
            { 18, "FileNotAvailableDevice" },
            { 19, "InvalidFileFormat" },
            { 20, "InvalidFile" },
            { 21, "InvalidLRBAC" },
            { 22, "InvalidDPF" },
            { 23, "IncompatibleSettings" },
            { 24, "OperationRejected" },
            { 25, "OperationBusy" },
            { 26, "NoFilesToApply" },
            { 27, "MultipleCommandNotAllowed" },
            { 28, "NoPermissionToExecuteCommand" },
            { 31, "MissingInputParam" },
            { 29, "InternalError" },
            { 32, "InternalErrorCreating" },
            { 33, "InternalErrorReading" },
            { 34, "CommunicationAborted" },
            { 35, "HashInternalError" },
            { 36, "VersionFileInternalError" },
            { 37, "ConfigurationNotApplied" },
            { 38, "OperationRejected" },
            { 39, "Restarting" },
            { 101, "Error retrieval of files" },
            { 102, "Error sending files" },
            { 105, "Error retrieval parameter data" },
            { 1002, "IEDNotInSCD" },
            { 1000, "ControlConfNotMatch" },
            { 1001, "DataModelNotMatch" },
            { 1003, "InvalidTCFFiles" },
            { 1004, "DeviceModelNotMatch" },
            { 1005, "ModelNotAvaialbleDatabase" },
            { 1006, "FileUnreachableOrNotFound" },
            { 1007, "DirUnreachableOrInvalid" },
            { 1008, "UnableWriteDestFile" },
            { 1009, "InvalidDestFile" },
            { 1010, "CanNotCreateTCF" },
            { 1015, "CouldnotUpdateTCF" },
            { 1016, "CouldnotCreateTCF" },
            { 1014, "UnableRetrieveParam" },
            { 1017, "TransferError" },
            { 1018, "FWLoadedUnableVerifyIEDReady" },
            { 1019, "FWLoadedIedWithAlarms" },
            { 1020, "SmvFixValuedModified" },
            { 2000, "InvalidPrivateKey" },
            { 2001, "InvalidCertificateFile" },
            { 2002, "InvalidKeyFile" },
            { 2003, "InvalidMasterPass" },
            { 2004, "InvalidCAFile" },
            { 2005, "InvalidCRLFile" },
            { 2006, "InvalidAutorizationPolicyFile" },
            { 2007, "InvalidCAOperationCRL" },
            { 2008, "InvalidCARevoked" },
            { 2009, "InvalidCAExpired" },
            { 2010, "InvalidCAExists" },
            { 2011, "InvalidCANotPresent" },
            { 2012, "InvalidCAOneMustPresent" },
            { 2013, "InvalidCRLExists" },
            { 2014, "InvalidCRLCAWithoutCRL" },
            { 2015, "InvalidCRLCanNotDeleted" },
            { 2016, "InvalidCRLOneMustPresent" },
            { 2017, "InvalidFirmwareSignError" },
            { 2018, "InvalidFirmwareInfoError" },
            { 2019, "InvalidFirmwareUpgradeNotAllowed" },
            { 2020, "InvalidFirmwareDowngradeNotAllowed" },
            { 2021, "InvalidFirmwareUnsupportedModel" },
            { 2022, "InvalidFirmwareDecrypError" },
            { 2023, "ExcelNotInstalled" }
        };

        /// <summary>
        /// Holds only const strings used as option names, read as Constants.Options.LANGUAGE and so
        /// on. Their styles differ (AppLanguageCode, SHOW_ADVANCED_SETTINGS,
        /// IntitalImageFilesPath), and each is an exact string, so a name spelled or cased
        /// differently is a different key.
        /// </summary>
        public struct Options
        {
            public const string LANGUAGE = "AppLanguageCode";
            public const string AUTORELATEDELEMENTS = "AUTO_RELATEDELEMENTS";
            public const string SHOWADVANCEDSETTINGS = "SHOW_ADVANCED_SETTINGS";
            public const string INTERFACEFONT = "INTERFACE_FONT";
            public const string INTERFACEFONTSIZE = "INTERFACE_FONT_SIZE";
            public const string TREEFONT = "TREE_FONT";
            public const string TREEFONTSIZE = "TREE_FONT_SIZE";
            public const string SHOWDEVELOPEROUTPUT = "SHOW_DEVELOPER_OUTPUT";
            public const string VALIDATEICF = "ValidateICF";
            public const string MAXRECENTCONFIGS = "MAX_RECENT_CONFIGS";
            public const string MAXRECENTMODELS = "MAX_RECENT_MODELS";
            public const string SHOWSAVEUNCOMPRESSEDFILES = "SHOW_SAVE_UNCOMPRESSED";
            public const string IMAGEPATHFOROBJECTS = "IntitalImageFilesPath";
            public const string FORCEFULLCLOSINGTAGINCID = "ForceFullClosingTagInCID";
            public const string ADDZIVNAMESPACEPERPRIVATE = "AddCYMEMEXNamespacePerPrivate";
            public const string CUSTOMGOOSEINTADDR = "CustomGooseIntAddr";
        }

        /// <summary>
        /// Several of these fields hold the same shared brush: colorPosition, colorEditable and
        /// colorPanelLeds are all GreenYellow, and colorSLD and colorPanelLedButtons are both
        /// DarkRed.
        /// </summary>
        public static Brush colorSLD = Brushes.DarkRed;
        public static Brush colorPosition = Brushes.GreenYellow;

        public static Brush colorNotEditable = Brushes.DarkOrange;
        public static Brush colorEditable = Brushes.GreenYellow;

        public static Brush colorComs = Brushes.Blue;

        public static Brush colorSIPCO = Brushes.Black;

        public static Brush colorPanelLedButtons = Brushes.DarkRed;
        public static Brush colorPanelLeds = Brushes.GreenYellow;

        public static bool AllowBordersOnPage = false;
        public const double BorderSizeIEDComsPageAndDB = 1.0;
        public const double BorderSizeIEDComsPageAndNotDB = 3.0;

        /// <summary>
        /// Three run-time switches, all true at start. Being static, they are shared by the whole
        /// process.
        /// </summary>
        public static bool PermitirConectarIEDSsinEstarEnBD = true;
        public static bool PreguntarAlUsuarioConectarIEDSsinEstarEnBD = true;
        public static bool InsertarIEDSsinEstarEnBDaBD = true;

        /// <summary>
        /// In the C# string the doubled backslashes become single ones, giving
        /// ^[^#\s]+[A-Za-z0-9#*?\s/\!.]+$. The first part needs at least one character that is
        /// neither # nor whitespace, and the second at least one from its class. So one-character
        /// input never matches: "A" fails, "A1" and "Bay 1" pass, and "#A" fails at its first
        /// character. The last character must be an ASCII letter, a digit, #, *, ?, whitespace, /,
        /// ! or a dot.
        /// </summary>
        public const string ValidationStrForNameAndDesc = "^[^#\\s]+[A-Za-z0-9#*?\\s/\\!.]+$";

        public const string IEDIdentifier = "IEDidentifier";
        public const string IEDInfoID = "IEDInfo";
        /// <summary>
        /// The const concatenation gives "%$.Header.Info.IEDInfo.IEDidentifier%", a $. path wrapped
        /// in percent signs like the other references here. Changing IEDInfoID or IEDIdentifier
        /// changes this text at compile time.
        /// </summary>
        public const string IEDIdentifierReference = "%$.Header.Info." + Constants.IEDInfoID + "." + Constants.IEDIdentifier + "%";
        public const string ManufacturerIdPath = "%$.Header.Info.IEDInfo.TechnicalData.Identification.Manufacturer%";
        public const string NotInstantiateFCsRef = "%$.Features.61850Limits.NotInstantiateFCs%";
        public const string DynamicModelRef = "%$.Features.61850Limits.dynamicModel%";
        public const string USERSETTINGSREFERENCE = "%$.Resources.Settings%";
        public const string AJSAUTORANSETTING = "%$.Features.61850Limits.AutoRangeSettingId%";
        public const string PROCOMEEVENTSREFERENCE = "%$.References.Procome.Events%";
        public const string SYSLOGREFERENCE = "%$.Features.Protocols.SYSLOG%";
        public const string IEDnameReference = "%$.Header.Info.IEDInfo.IEDname%";
        public const string PROTSETTINGSREFERENCE = "%$.Resources.ProtSettings%";
        public const string IEDname = "IEDname";
        public const string TerminusFont = "Terminus (TTF) for Windows";

        public const double DefPageFontSize = 15.0, DefSLDFontSize = 11.0, DefPositionFontSize = 17.0;

        public const string strVisible = "visible"; // visibilidad entrada XML de la imágenes
        public const string strHidden = "hidden";
        public const string strCollapse = "collapse";

        public const string READ_ONLY_ATTRIB = "RO"; // _valKind de un atributo de sólo lectura

        /// <summary>
        /// Page identifiers. Because they are consts, they can serve as switch case labels.
        /// </summary>
        public const string PositionPageID = "Position";
        public const string SLDPageID = "SLD";
        public const string GenericPageID = "Generic";
        public const string LEDSPageID = "Leds";
        public const string PanelPageID = "Panel";
        public const string SipcoPageID = "Sipco";//Sipco
        public const string CommsPageID = "Comms";

        public const string NameConexionObject = "CONEXION";

        /// <summary>
        /// These three are digit strings, not numbers, so they equal only the text "28", "29" or
        /// "30", never an int.
        /// </summary>
        public const string Active = "28";
        public const string NoPassButton = "29";
        public const string Reserved = "30";

        /// <summary>
        /// Opacity values in WPF's 0 to 1 range: 1.0 shows an element fully, and the lower values
        /// fade it to 20, 40 or 70 percent.
        /// </summary>
        public const double OpacityForInvisible = 0.2;
        public const double OpacityForDisabled = 0.4;
        public const double OpacityForEnabled = 1.0;
        public const double OpacityForGrid = 0.7;
        public const double OpacityForLogo = 0.2;

        public const bool OptionsForDebug = false;

        public const string LEDSStatusID = "STLED"; // API PSL
        public const string LEDSProtecID = "PTLED";
        public const string LEDSAlarmID = "ALLED"; // API PSL
        /// <summary>
        /// Each short identifier above has a long value here in the same order: STLED with STATUS,
        /// PTLED with PROTECTIONS, ALLED with ALARMS.
        /// </summary>
        public const string LEDSStatusIDVal = "STATUS"; // XML
        public const string LEDSProtecIDVal = "PROTECTIONS";
        public const string LEDSAlarmIDVal = "ALARMS";

        public const int LEDSBorderDefSize = 3;

        // Nombre Variables internas Parciales LEDS
        public const string BackgroundID = "Background";
        public const string ForegroundID = "Foreground";
        public const string BordeID = "Border";
        public const string IDID = "ID";
        public const string LabelID = "Label";

        /// <summary>
        /// Opaque #AARRGGBB colours: light green for status, pure blue for protections and pure red
        /// for alarms.
        /// </summary>
        public const string DefLEDSStatusForeground = "#FF90EE90";
        public const string DefLEDSProtectionsForeground = "#FF0000FF";
        public const string DefLEDSAlarmsForeground = "#FFFF0000";

        // Tipo (Quién usa el módulo desde fuera - Global de app)
        public const string BUTTON = "BUTTON";     // Este no va a parecer nunca en TX, pero en el tooltip

        // Tipo (Quién usa el módulo)
        public const string SLDBUTTON = "SLDButton";
        /// <summary>
        /// The user-type strings differ in form: PANELBUTTON holds PANEL, while the other three
        /// hold names that end in Button.
        /// </summary>
        public const string LEDBUTTON = "LEDPanelButton";
        public const string POSBUTTON = "POSButton";
        public const string PANELBUTTON = "PANEL";

        // Querido red el nombre de los fonts tal cual, sino no va y no es legible el posible error...
        public const string FontGenericButton = "Courier";
        public const string FontPos2SLDButton = "Verdana";

        // Tamaños Habituales para los Botones
        public const double FontSizeGenericButton = 12.0;
        public const double FontSizePos2SLDButton = 10.0;

        // Tags especiales en TX
        public const string TAG_TRANSX = "$TX#", TAG_TRANSY = @"$TY#";
        /// <summary>
        /// Built once as "translate($TX#,$TY#)", an SVG translate transform whose x and y arguments
        /// are the two tag texts. TAG_TRANSY's @ verbatim form contains no escapes, so it equals
        /// the plain literal.
        /// </summary>
        public static string TransformTranslateWT = "translate(" + TAG_TRANSX + "," + TAG_TRANSY + ")";

        // Imagenes
        public const string NameAnyFigure = "ANYFIGURE";
        public const string SIPCOLink2IED = "IEDID";
        public const string SIPCOImageID = "IEDImage";
        public const string SIPCOModelID = "ModelID";
        public const string SIPCOModelMaxCharsID = "ModelIDMaxChars";
        public const string SIPCOLocationID = "LocationID";
        public const string SIPCOLocationMaxCharsID = "LocationIDMaxChars";
        public const string SIPCOIEDStereotype = "tSIPCOIED";
        public const string SIPCOSHeaderStereotype = "tSIPCOHEADER";

        public const string RelayID = "Relay";
        public const string UCSID = "SCU";
        public const string GIDID = "GID"; //Data
        public const string GenericIED = "IED";
        public const string SCUTagIEDIdentfier = "IED_id";
        public const string SCUTagIEDName = "IED_name";
        public const string SCUTagIEDModel = "IED_model";
        public const string SCUTagIEDControl = "IED_control";

        // prots identifiers
        //protocols

        public const string id61850ProtocolIdentifier = "6";

        // useful strings
        public const string OUT_DIRECTION = "OUT";
        public const string IN_DIRECTION = "IN";

        public const string NameCatalogElement = "catalogElementFormat";

        /// <summary>
        /// Both use the form #ancestor::NAME#, an XPath ancestor-axis step set between # marks.
        /// </summary>
        public const string ZPath2HMI = "#ancestor::HMI#";
        public const string ZPath2IED = "#ancestor::IED#";

        /// <summary>
        // a special string used to tag a substitutable string with the reference to its translated version
        /// </summary>
        public const string LanguageFileRootName = "Resources.";
        /// <summary>
        /// LanguageDefnNameTemplate and LanguageDefnPathTemplate evaluate to the same text,
        /// Resources.{0}.xml. With "fr", string.Format gives Resources.fr.xml, the icon template
        /// gives Resources.fr.gif, and IEDLanguageDefnPathTemplate gives RelayTexts.fr.xml.
        /// </summary>
        public const string LanguageFileExtension = ".xml";
        public const string LanguageDefnNameTemplate = LanguageFileRootName + "{0}" + LanguageFileExtension;
        public const string LanguageDefnIconNameTemplate = LanguageFileRootName + "{0}.gif";
        public const string UserSettingsConfigFileName = "UserConfig.xml";
        public const string LanguageNamesPath = "LanguageNames.xml";
        public const string LanguageDefnPathTemplate = LanguageFileRootName + "{0}" + LanguageFileExtension;
        public const string IEDLanguageDefnPathTemplate = "RelayTexts.{0}" + LanguageFileExtension;
        public const string TranslationID = "trl:";

        public const string LanguageCodeAttr = "code";
        /// <summary>
        /// internal: visible only inside this assembly, unlike the public constants around them.
        /// </summary>
        internal const string TextEntryDescElement = "Desc";
        internal const string TextEntryIDAttribute = "id";
        internal const string TextEntryKeyAttr = "Acronym";        //PRECAUCIÓN SI SE CAMBIA EL NOMBRE DE ESTE ATRIBUTO

        /// <summary>
        /// The // prefix selects StringResources elements at any depth in the document, not only at
        /// the root.
        /// </summary>
        public const string TextEntryXPath = "//StringResources";        //PRECAUCIÓN SI SE CAMBIA EL NOMBRE DE ESTE ATRIBUTO

        public const string substDataBaseFilterAttribs = "$.Resources.SubstDataBase";

        /// <summary>
        /// These paths are relative and start at LanguageSettings, so they match only when
        /// evaluated from its parent. IsRtlXPath and the font-size paths start with // and search
        /// the whole document.
        /// </summary>
        public const string TextCodeElementXPath = "LanguageSettings/Properties/LanguageCode";
        public const string TextNameElementXPath = "LanguageSettings/Properties/LanguageName";
        public const string TextIconElementXPath = "LanguageSettings/Properties/LanguageIcon";
        public const string TextBaseCodeElementXPath = "LanguageSettings/Properties/BaseLanguageCode";
        public const string CodeZplusElementXPath = "LanguageSettings/Properties/LanguageCodeZplus";
        internal const string IsRtlXPath = "//IsRightToLeft";
        /// <summary>
        /// "0" is a string, so a value read from XML is compared with it as text.
        /// </summary>
        internal const string IsNotRtlValue = "0";
        internal const string MinFontSizeXPath = "//MinFontSize";
        internal const string HeadingFontSizeXPath = "//HeadingFontSize";

        // Xml Tags
        internal const string UserSettingsRootNodeName = "UserSettings";
        internal const string LangSettingsNodeName = "LanguageSettings";
        internal const string CurrentLanguageNodeName = "UILanguage";

        /// <summary>
        /// Extensions without a dot, in uppercase. ICFFileDotExtension is the only dotted value in
        /// this group.
        /// </summary>
        public const string SCUCFGFileExtension = "CFG"; // for data gathering on LIDS
        public const string CIDFileExtension = "CID";
        public const string IIDFileExtension = "IID";
        public const string CPTFileExtension = "CPT"; // for data gathering on LIDS
        public const string DPFFileExtension = "XML"; // for data gathering on LIDS
        public const string TCFFileExtension = "TCF"; // for data gathering on LIDS
        public const string CMPFile = "CMP";
        public const string CPTFile = "CPT";
        public const string ICFFileExtension = "ICF";
        public const string ICFFileDotExtension = ".icf";//Hay varios sitios en los que uso el formato con punto y otros sin
        public const string LRBAC = "LRBAC";
        public const string DPF = "DPF";
        public const string ST = "ST";

        // Caracteres que indican la direccion en un path
        public const Char XPathSeparator = '/';
        //Se necesita el caracter delimitador para que el xpath no se salga del código  
        //en los casos en los que se le pasa un string o una consulta con parámetros
        public const Char XPathAttribDelimiter = '\'';

        // Control de funcionamiento
        public const byte IED_UNIQUE_DATA = 2;
        /// <summary>
        /// The values do not follow declaration order: IED_UNIQUE_DATA is 2, HEADER_AND_IED_DATA is
        /// 1 and IED_DATA is 3.
        /// </summary>
        public const byte HEADER_AND_IED_DATA = 1;
        public const byte IED_DATA = 3;

        /// <summary>
        /// ASCII control codes: 13 is carriage return and 27 is escape.
        /// </summary>
        public const byte CR = 13;
        public const byte ESC = 27;

        //Strings comunes a varias librerías de ZivercomPlus
        public const string nms = @"xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""";

        // Tamaño entero 32 bits
        public const int BytesInInt32 = 4;

        // variable for controling the behaviour of LogicProgram class
        public const char dataAppend = 'A';      // logic and hmi can be appended
        /// <summary>
        /// Six single-letter char codes, all different, so a switch over them has no overlapping
        /// cases.
        /// </summary>
        public const char dataRemoved = 'R';     // logic and hmi will be deleted
        public const char valueChanged = 'V';    // the value of any logic or hmi object changed
        public const char SCLPathUpdated = 'S';  // the ied id changed
        public const char orderChanged = 'O';    // exchange of some logic or hmi elements
        public const char xmlAttrUpdated = 'X';  // xml changed

        /// <summary>
        /// References wrap a $. path in % signs. IdsTo61850 is the same path as RefTo61850 without
        /// them, and ReftoRelayIDFUserSettingsResGrp holds the same text as USERSETTINGSREFERENCE.
        /// </summary>
        public const string ProgramLogicRef = "%$.0.Programs%";
        public const string IdsTo61850 = "$.References.61850";
        public const string RefTo61850 = "%$.References.61850%";
        public const string ReftoRelayIDFUserSettingsResGrp = "%$.Resources.Settings%";
        public const string ReftoDevicePreferences = "%$.devicePreferences%";
        public const string ReftoSecurity = "%$.devicePreferences.Security%";
        public const string RefToUsers = "%$.devicePreferences.Security.LRBAC.Users%";
        public const string RefToRoles = "%$.devicePreferences.Security.Roles.RolesData.RolesGrp%";

        public const string cymemexNameSpaceURI = @"http://www.cymemex.es";
        public const string cymemexNameSpaceURIfor_V_X_relays = "www.cymemex.es";
        public const string cymemexDefaultNamespacePrefixSCL = "cymemex";
        public const string cymemexNamespacePrefixSCLnormative = "eziv";

        // Espacios de nombres de los atributos isl: y xlink: de las páginas SVG
        public const string islNameSpace = @"http://www.cymemex.es/isl";
        /// <summary>
        /// The standard W3C XLink namespace, which SVG uses for xlink:href.
        /// </summary>
        public const string xlinkNameSpace = @"http://www.w3.org/1999/xlink";

        // Parámetros modo "Command line interface"
        public const string AppCLIMode = "-APP";
        public const string userNameCLIMode = "-U";
        public const string passWordCLIMode = "-PSW";
        public const string ipAddressCLIMode = "-IP";
        public const string nPortCLIMode = "-NPORT";
        public const string iedNameCLIMode = "-IED";
        public const string modelCLIMode = "-MODEL";
        public const string commandCLIMode = "-CMD";

        public const string SCDCLIMode = "-SD";
        public const string BinFileCLIMode = "-BN";
        public const string FileSetCLIMode = "-SE";
        public const string DPCLIMode = "-DP";
        public const string TFFileCLIMode = "-TF";
        public const string RTCLIMode = "-RT";

        /// <summary>
        /// -R is also the start of -RT, so only a whole-token comparison tells these switches
        /// apart.
        /// </summary>
        public const string RCLIMode = "-R";

        public const string FileNameCLIMode = "-FILENAME";
        public const string FileTypeCLIMode = "-FILETYPE";
        public const string DestFolderCLIMode = "-DESTFOLDER";
        public const string VarCLIMode = "-VAR";
        public const string Config = "-CONFIG";

        // Datos Devueltos por el servidor:
        public const string getParamSCLIMode = "GETS";  // commit
        public const string getFileSCLIMode = "GETFILES";
        public const string setFileSCLIMode = "SETFILES";

        // Comandos Soportados por Serv
        public const string CMD_CID2ICF = "CID2ICF";
        public const string CMD_CREATETCF = "CREATETCF";
        public const string CMD_UPDATETCF = "UPDATETCF"; //Not supported by LIDS3
        public const string CMD_CHECKSET = "CHECKSET";
        public const string CMD_GETICTLOGFILE = "GETICTLOGFILE";

        // Sin Realizar ThreadExecute
        public const int NOANSWERAPPLY = 999;

        // comandos en ejecución
        public const int NOERROR = 0;
        /// <summary>
        /// These use the same numbers as the ErrorCodes keys, so ErrorCodes[INVALIDCREDENTIAL]
        /// gives "InvalidCredentials". INVALIDFILESET is 10, whose text is InvalidSettingFile, and
        /// no constant here or entry there uses 30.
        /// </summary>
        public const int UNKNOWNERROR = 1;
        public const int ERRORCONNECT = 2;
        public const int INVALIDCREDENTIAL = 3;
        public const int INVALIDPARAM = 4;
        public const int INVALIDPARAMETERS = 5;
        public const int UNABLEUPDATEFW = 6;
        public const int INVALIDFW = 7;
        public const int INVALIDBINFILE = 8;
        public const int CONF_REJECTED = 9;
        public const int INVALIDFILESET = 10;
        public const int FILESET_REJECTED = 11;
        public const int FILESET_NOTCOMPATIBLE = 12;
        public const int SETTINGS_OUTRANGE = 13;
        public const int USER_SETTING_NOTDEFINED = 14;
        public const int INVALIDSCD = 15;
        public const int UNKNOWNCOMMAND = 16;
        public const int FILE_NOTSUPPORTED_RELAY = 17;
        public const int FILE_NOTAVAILABLE_DEVICE = 18;
        public const int INVALIDFILEFORMAT = 19;
        public const int INVALIDFILE = 20;
        public const int INVALIDLRBAC = 21;
        public const int INVALIDDPF = 22;
        public const int INCOMPATIBLE_SETTINGS = 23;
        public const int OPERATIONREJECTED = 24;
        public const int OPERATIONBUSY = 25;
        public const int NOFILESTOAPPLY = 26;
        public const int COMMANDNOTALLOWED = 27;
        public const int NOPERMISSION = 28;
        public const int INTERNALERROR = 29;
        public const int MISSING_INPUTPARAM = 31;
        public const int INTERNALERRORCREATING = 32;
        public const int INTERNALERRORREADING = 33;
        public const int COMMUNICATION_ABORTED = 34;
        public const int HASH_INTERNALERROR = 35;
        public const int VERSIONFILE_INTERNALERROR = 36;
        public const int CONFIGURATION_NOTAPPLIED = 37;
        /// <summary>
        /// OPERATION_REJECTED (38) and OPERATIONREJECTED (24) differ only by the underscore, but
        /// both look up the text OperationRejected.
        /// </summary>
        public const int OPERATION_REJECTED = 38;
        public const int NEED_RESTART = 39;
        public const int ERRORGETDATA = 101;
        public const int ERRORSETDATA = 102;
        public const int INITGETPARAMDATA = 105;

        // ERRORES DE LAS TAREAS QUE REALIZA MINOLIO
        public const int CONTROLCONF_NOTMATCH = 1000;
        public const int CIDSCD_NOTMATCH = 1001;
        public const int IEDNOTSCD = 1002;
        public const int INVALIDTCF = 1003;
        public const int MODEL_NOTMATCH = 1004;
        public const int MODEL_NOTDATABASE = 1005;
        public const int FILE_UNREACHABLE_NOTFOUND = 1006;
        public const int DIR_UNREACHABLE_INVALID = 1007;
        public const int UNABLEWRITE_DESTFILE = 1008;
        public const int INVALID_DESTFILE = 1009;
        public const int CANNOTCREATETCF = 1010;
        public const int SENDFILE_UNABLETOVERIFY = 1011;
        public const int SENDFILE_DIFFERENT = 1012;
        public const int SENDFILE_UNABLETOVERIFY_DIFFERENT = 1013;
        public const int UNABLED_RETRIEVE_PARAMETER = 1014;
        public const int UNABLEDTOUPDATETCF = 1015;
        public const int UNABLEDTOCREATETCF = 1016;
        public const int TRANSFER_ERROR = 1017;
        public const int FWLOADED_UNABLETOVERIFY_IEDREADY = 1018;
        public const int FWLOADED_IEDWITHALARMS = 1019;
        public const int SMVFIXVALUEDMODIFIED = 1020;

        // WPC64SVR related
        public const int INVALID_PRIVATEKEY = 2000;
        /// <summary>
        /// Certificate, CA, CRL and firmware codes run from 2000 to 2023, and ErrorCodes has a
        /// separate text for each.
        /// </summary>
        public const int INVALID_CERTIFICATEFILE = 2001;
        public const int INVALID_KEYFILE = 2002;
        public const int INVALID_MASTERPASS = 2003;
        public const int INVALID_CAFILE = 2004;
        public const int INVALID_CRLFILE = 2005;
        public const int INVALID_AUTORIZATIONPOLICYFILE = 2006;
        public const int INVALIDCA_OPERATIONCRL = 2007;
        public const int INVALIDCA_REVOKED = 2008;
        public const int INVALIDCA_EXPIRED = 2009;
        public const int INVALIDCA_EXISTS = 2010;
        public const int INVALIDCA_NOTPRESENT = 2011;
        public const int INVALIDCA_ONEMUSTPRESENT = 2012;
        public const int INVALIDCRL_EXISTS = 2013;
        public const int INVALIDCRL_CAWITHOUTCRL = 2014;
        public const int INVALIDCRL_CANNOTDELETED = 2015;
        public const int INVALIDCRL_ONEMUSTPRESENT = 2016;
        public const int INVALIDFIRMWARE_SIGNERROR = 2017;
        public const int INVALIDFIRMWARE_INFOERROR = 2018;
        public const int INVALIDFIRMWARE_UPGRADENOTALLOWED = 2019;
        public const int INVALIDFIRMWARE_DOWNGRADENOTALLOWED = 2020;
        public const int INVALIDFIRMWARE_UNSUPPORTEDMODEL = 2021;
        public const int INVALIDFIRMWARE_DECRYPERROR = 2022;
        public const int EXCEL_NOT_INSTALLED = 2023;

        // Códigos de error con que TCF y CLI buscan su texto en ErrorCodes
        public const int FileNotFoundError = FILE_UNREACHABLE_NOTFOUND;
        /// <summary>
        /// These aliases reuse the numbers above, so several names lead to the same text.
        /// FileSETConfigNotValidError and NotFoundValidFileSETtError are both 10.
        /// DifferentConfigurationVersionsError and BFandSCDIncompatibleError are both 1001, which
        /// ErrorCodes maps to DataModelNotMatch.
        /// </summary>
        public const int ParameterNotFoundErrorCode = MISSING_INPUTPARAM;
        public const int DPFValidationError = INVALIDDPF;
        public const int FileSETConfigNotValidError = INVALIDFILESET;
        public const int NotFoundValidFileSETtError = INVALIDFILESET;
        public const int FileTCFOriginNotValidError = INVALIDTCF;
        public const int ExportTCFNotNotSupportedError = CANNOTCREATETCF;
        public const int DifferentConfigurationVersionsError = CIDSCD_NOTMATCH;
        public const int IllegalMSamplingFrequencyModificationError = SMVFIXVALUEDMODIFIED;
        public const int ModelsNotMatchError = MODEL_NOTMATCH;
        public const int NewTCFNameError = INVALID_DESTFILE;
        public const int BinConfigIncompatibleError = CONTROLCONF_NOTMATCH;
        public const int BFandSCDIncompatibleError = CIDSCD_NOTMATCH;
        public const int CreateTCFFileError = UNABLEDTOCREATETCF;
        /// <summary>
        /// UpdateTCFFileError is 1015 (CouldnotUpdateTCF) and CreateTCFFileError is 1016
        /// (CouldnotCreateTCF), unlike ExportTCFNotNotSupportedError, which is 1010
        /// (CanNotCreateTCF).
        /// </summary>
        public const int UpdateTCFFileError = UNABLEDTOUPDATETCF;
    }
}

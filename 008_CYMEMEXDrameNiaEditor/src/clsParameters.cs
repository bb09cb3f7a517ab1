/*
 * Gathers the editor's fixed settings: object and button names, command ids, default sizes and
 * brushes, font and color choices, file dialog filters, and many enums. DebugLevel adds per-area
 * switches that decide whether PrintDebug writes to the tracer console, and PrgConfig holds
 * build-time switches and default zoom values. Most values are public static fields rather than
 * constants, so any code can change them and every later reader sees the change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Cymemex.Common.TracerScreen;



namespace CYMEMEX.DrameNia.Editor
{
    public static class PrgDef
    {

        public enum moduleStat
        {
            NotInit, Init, Running
        }
        
        public const string ModuleName = "HMIEditor";
        /// <summary>
        /// Being const, these names are compiled into each caller. Changing a value means
        /// rebuilding every assembly that reads it, whereas the static fields further down are read
        /// at runtime.
        /// </summary>
        public const string CanvasName = "CYMEMEXCanvas";
        public const string SelectorName = "CYMEMEXSelector";
        public const string HorizontalGridName = "HGRID";
        public const string VerticalGridName = "VGRID";
        public const string RulerName = "Ruler";

        public const string NameElipseObject = "ELIPSE";
        public const string NameRectangleObject = "RECTANGLE";
        public const string NameLineObject = "LINE";
        public const string NameText = "TEXTBOX";

        public const string NameElemLabel = "LABEL";
        public const string NameSideElem = "SIDEELEM";
        public const string NameTextElem = "TEXTELEM";
        public const string DefText = "TEXT";

        public const string NameMultipleSelectorRect = "MULTIITEMSELECTOR";

        public const string NameTrafo2 = "TRAFO2";

        public const string NameImage = "IMAGE";

        public const string NamePathObject = "PATH";
        public const string NamePolygonObject = "POLYGON";
        public const string NamePolylineObject = "POLYLINE";

        public const string NameOrtolineObject = "ORTOLINE";
        public const string NamePencilObject = "PENCIL";

        public const string NameButtonGroup = "BUT_GROUP";
        public const string NameButtonUnGroup = "BUT_UNGROUP";

        public const string NameButtonUnderscore = "BUT_TEXT_UNDERSCORE";
        public const string NameButtonItalic = "BUT_TEXT_ITALIC";
        public const string NameButtonBold = "BUT_TEXT_BOLD";

        public const string NameButtonAlignmentRight = "BUT_ALIGNMENT_RIGHT";
        public const string NameButtonAlignmentCenterHor = "BUT_ALIGNMENT_CENTERED_HOR";
        public const string NameButtonAlignmentLeft = "BUT_ALIGNMENT_LEFT";
        public const string NameButtonAlignmentBottom = "BUT_ALIGNMENT_BOTTOM";
        public const string NameButtonAlignmentCenterVert = "BUT_ALIGNMENT_CENTER_VERT";
        public const string NameButtonAlignmentTop = "BUT_ALIGNMENT_TOP";

        public const string NameButtonZoomPlus = "BUT_ZOOMPLUS";
        public const string NameButtonZoomMinus = "BUT_ZOOMMINUS";


        /// <summary>
        /// Command identifiers are plain strings, so matching against them is exact and
        /// case-sensitive.
        /// </summary>
        public const string IdBringToFront = "BringToFront";
        public const string IdClean = "Clean";
        public const string IdClosePage = "ClosePage";
        public const string IdCopy = "Copy";
        public const string IdCut = "Cut";
        public const string IdDelete = "Delete";
        public const string IdDeletePage = "DeletePage";
        public const string IdDeleteSLD = "DeleteSLD";
        public const string IdDeletePosition = "DeletePosition";
        public const string IdEditPosition = "EditPosition";
        public const string IdClonePosition = "ClonePosition";
        public const string IdPositionVisibility = "PositionVisibility";
        public const string IdGroup = "Group";
        public const string IdMarkPosition = "MarkPosition";
        public const string IdNewDoc = "NewDocumentHS";
        public const string IdNewSLD = "NewSLD";
        public const string IdOrderElements = "OrderElements";
        public const string IdOrderPages = "OrderPages";
        public const string IdPaste = "Paste";
        public const string IdRemapSignals = "RemapSignals";
        public const string IdProperties = "Properties";
        public const string IdSelectAll = "SelectAll";
        public const string IdSendToBack = "SendToBack";
        public const string IdUngroup = "Ungroup";
        public const string IdUpdate = "Update";
        public const string IdUpdatePosition = "UpdatePosition";
        public const string IdTest = "Test";

        /// <summary>
        /// Grid spacing is bounded to the range 5.0 through 100.0.
        /// </summary>
        public const double MinGridSpacing = 5.0;
        public const double MaxGridSpacing = 100.0;

        public const int CanvasIncSize = 20;

        public const double RectangleVSize = 25.0;
        public const double RectangleHSize = 25.0;
        public const double RectangleStrokeSize = 2.0;

        public const double ElipseVSize = 25.0;
        public const double ElipseHSize = 25.0;
        public const double ElipseStrokeSize = 2.0;

        /// <summary>
        /// A const bool: code that tests it is fixed at compile time rather than switchable at
        /// runtime.
        /// </summary>
        public const bool estadoDefectoElementoEnGrupo = true;

        public const double LineStrokeSize = 2.0;

        public const double TabHeight = 20;
        public const double TabWidth = 100;
        public const double TabCanvasHeight = 14;
        public const double TabCanvasWidth = 80;
        public const double TabColorFlagWidth = 6;
        public const double TabColorFlagHeight = 20;
        public const int MaxCharTabLabel = 10;

        /// <summary>
        /// These brush fields are static and assignable, so replacing one changes the default for
        /// all later reads. The Brushes instances they point to are frozen and can't be modified in
        /// place.
        /// </summary>
        public static Brush colorFondo = Brushes.Black;
        public static Brush RectangleFillColor = Brushes.Transparent;
        public static Brush RectangleStrokeColor = Brushes.Lime;

        public static Brush ElipseFillColor = Brushes.Transparent;
        public static Brush ElipseStrokeColor = Brushes.Red;

        public static Brush LineColor = Brushes.Yellow;

        public static Brush PathColor = Brushes.Red;

        public static Brush TextBackgroundColorBrush = Brushes.Transparent;

        /// <summary>
        /// Held as a color string rather than a Brush, so readers have to convert it before use.
        /// </summary>
        public static string TextColor = "#00FFFF";

        public static string FontFamily = "Arial";
        public static double FontSize = 12;

        /// <summary>
        /// Character count limits run from 1 to 50; columns are capped at 3 and lines at 24.
        /// </summary>
        public static int MaxChars = 50;
        public static int MinChars = 1;

        public static int MaxColumns = 3;
        public static int MaxLines = 24; 


        /// <summary>
        /// The default FontFamily "Arial" and FontSize 12 above both appear in these lists. The
        /// twelve sizes are in ascending order, from 10 to 32.
        /// </summary>
        public static System.Collections.Generic.List<string> listFontFam = new System.Collections.Generic.List<string>
        { "Arial","Arial Narrow","Consolas","Courier","Microsoft Sans Serif","Tahoma","Times New Roman","Verdana" };
        public static System.Collections.Generic.List<int> listFontSiz = new System.Collections.Generic.List<int>
        { 10, 11, 12, 14, 15, 16, 18, 20, 22, 24, 28, 32 };

        /// <summary>
        /// Backed by int, so Close = 0, Delete = 1 and DeletePosition = 2.
        /// </summary>
        public enum CloseOpts : int
        {
            Close, Delete, DeletePosition
        }

        //Holds a list of background and border colors to be used
        public static List<string> listColorsFondo = new List<string>{
            "#FF000000","#FFFFFFFF","#FF808080","#FFC0C0C0",
            "#FF800000","#FFFF0000","#FF808000","#FFFFFF00",
            "#FF008000","#FF00FF00","#FF008080","#FF00FFFF",
            "#FF000080","#FF0000FF","#FF800080","#FFFF00FF",
            "#FF808040","#FFFFFF80","#FF004040","#FF00FF80",
            "#FF0080FF","#FF004080","#FF8000FF","#FFFF0080",
            "#FF804000","#FF90EE90","#FFC0C0C0","#FF000000","#00FFFFFF", "#FFD0D0D0","#FFFF8040"
        };
        //Holds a list of border colors to be used
        public static List<string> listColorsBorde = new List<string>{
            "#FF000000","#FFFFFFFF","#FF808080","#FFC0C0C0",
            "#FF800000","#FFFF0000","#FF808000","#FFFFFF00",
            "#FF008000","#FF00FF00","#FF008080","#FF00FFFF",
            "#FF000080","#FF0000FF","#FF800080","#FFFF00FF",
            "#FF808040","#FFFFFF80","#FF004040","#FF00FF80",
            "#FF0080FF","#FF004080","#FF8000FF","#FFFF0080",
            "#FF804000","#FF90EE90","#FFC0C0C0","#FF000000","#00FFFFFF", "#FFD0D0D0","#FFFF8040"
        };
        //Holds a list of background and background colors to be used
        public static List<string> listColorsBackGround = new List<string>{
            "#FF000000","#FFFFFFFF","#FF808080","#FFC0C0C0",
            "#FF800000","#FFFF0000","#FF808000","#FFFFFF00",
            "#FF008000","#FF00FF00","#FF008080","#FF00FFFF",
            "#FF000080","#FF0000FF","#FF800080","#FFFF00FF",
            "#FF808040","#FFFFFF80","#FF004040","#FF00FF80",
            "#FF0080FF","#FF004080","#FF8000FF","#FFFF0080",
            "#FF804000","#FF90EE90","#FFC0C0C0","#FF000000","#00FFFFFF", "#FFD0D0D0","#FFFF8040"
        };

        /// <summary>
        /// Each filter is a sequence of description|pattern pairs joined by '|', in the format used
        /// by the WPF and WinForms file dialogs' Filter property.
        /// </summary>
        public static string fileDlgFilterAllGraphs = "PNG Files (*.PNG)|*.png|JPG Files (*.JPG)|*.jpg|BMP Files (*.BMP)|*.bmp";
        public static string fileDlgFilterPNGsJPGs = "PNG Files (*.PNG)|*.png|JPG Files (*.JPG)|*.jpg";
        public static string fileDlgFilterBMPs = "BMP Files (*.BMP)|*.bmp";
        /// <summary>
        /// These match what bool.ToString() produces, so a comparison with them is case-sensitive.
        /// </summary>
        public static string True = "True";
        public static string False = "False";

        public enum GraphFileFormat : int 
        { All, PNGsJGPs, BMPs };

        public static Brush menuItemBrushFont = Brushes.Black;
        public static int menuItemFontSize = 11;
        public static string menuFontItemFamily = "Arial";

        public const string LEDTXT = "LED";
        public const string NONE = "NONE";

        public static System.Collections.Generic.List<string> pageSubtypeList = new System.Collections.Generic.List<string> { "Generic", "IED", "Position", "SLD", "Leds", "Panel" };
        /// <summary>
        /// Computed once during static initialization, which runs field initializers in textual
        /// order, so pageSubtypeList is filled first and this evaluates to 0. If "Generic" were
        /// removed from the list, it would become -1.
        /// </summary>
        public static int DefIdxPageSubtypeList = pageSubtypeList.IndexOf("Generic");

        public static string TagAttrib_posOptions = "FRep";

        public enum TipoDePagina
        {
            tipo_Comms, tipo_HMI, tipo_PANEL, tipo_SIPCO, tipo_Unknown, tipo_SLD, tipo_SVG, tipo_RBG, tipo_Trend, tipo_Alarma
        };

        public enum select
        {
            All, Marked, Position, PositionButButton
        };

        public enum posType
        {
            /// <summary>
            /// Values continue from 28, so MsgNoPassButton = 29 and MsgReserved = 30.
            /// </summary>
            MsgActive = 28, MsgNoPassButton, MsgReserved
        };

        public enum pos
        {
            x, y
        };

        public enum relMovement
        {
            Top, Bottom, Left, Right
        }

        public enum PosError
        {
            /// <summary>
            /// NoError is 0, the default value of the enum, so an uninitialized PosError reads as
            /// NoError.
            /// </summary>
            NoError, NoMove, ErrorMinX, ErrorMinY, ErrorMaxX, ErrorMaxY
        }

        public enum UserAns
        {
            Yes, No, Cancel
        };

        public enum HideOpts
        {
            All, Data, NoData
        };

        public enum Align
        {
            None, Top, Bottom, CenteredY, Left, Right, CenteredX
        };
    }

    public static class DebugLevel
    {
        /// <summary>
        /// Static bools default to false, so each trace area stays silent until it is switched on.
        /// </summary>
        public static bool Catalog;
        public static bool Toolbox;
        public static bool UndoRedo;
        public static bool LoadFiles;

        /// <summary>
        /// The message string is built by the caller even when the flag is off; only the console
        /// write is skipped.
        /// </summary>
        public static void PrintDebug(bool trzActiva, string msg)
        {
            if(trzActiva) TracerScreen.ConsoleWriteLine(msg);
        }


    }

    public class PrgConfig
    {
        public PrgConfig()
        {

        }

        public const bool flgUseMainMenu = false; //If true, the menu bar will take place in the SVG Editor;
        //If false, the menu will be set on HMI Configurator;
        public const bool flgUseStatusBar = false;

        /// <summary>
        /// The default zoom index and the default percentage are separate constants; changing one
        /// doesn't update the other.
        /// </summary>
        public const int ZoomLevelIdxDefault = 3; //Default zoom level of the tool;
        public const int ZoomValDefault = 100; //Default zoom level (percentage) of the tool;
    }
}

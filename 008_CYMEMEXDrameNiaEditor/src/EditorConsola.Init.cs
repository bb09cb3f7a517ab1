/*
 * Builds and drives a WPF drawing editor control. The constructor checks the licence flag and runs
 * Init only when it is set. Init loads cursors, creates the main DockPanel, background logo and
 * clipboard manager, clears shared property, SVG and tree state, builds the toolbars, docks the
 * logo and links the editor to the shared view. The class also holds editor-wide drawing state:
 * dragged and drawn elements, selection lists, toolbars, key gestures and lookup tables. Page-type
 * switches on TipoDePagina choose element tooltips, mouse handlers, context menus, callback sets,
 * default backgrounds and default page names, and unknown types are reported to the central error
 * manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Shapes;
using Microsoft.Win32;

using System.Xml.Serialization;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;

using Cymemex.Common.CentralError;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.SVG;
using static Cymemex.Common.ResourceLibrary.Constants;
using Microsoft.Practices.Prism;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using static CYMEMEX.DrameNia.Editor.PrgDef;
using static CYMEMEX.DrameNia.Editor.Comm2PropertiesView;
using static CYMEMEX.DrameNia.Editor.GestionDibujos;
using static CYMEMEX.DrameNia.Editor.PassButton2Page;
using static CYMEMEX.DrameNia.Editor.CYMEMEX_Misc;


using Image = System.Windows.Controls.Image;
using Color = System.Windows.Media.Color;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Cymemex.Common.TracerScreen;



namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {

        // ToolBox y Catálogo que se usan


        public static Cymemex.Common.ResourceLibrary.SVG.Catalog ComponentCatalog { get; set; } // ToolBox and Search de componentes

        /// <summary>
        /// Static and shared by every editor instance; Init calls SetEditor on it only when it is
        /// non-null, so it must be assigned before an editor is built for that link to happen.
        /// </summary>
        public static EditorConsolaView mainView { get; set; } // Para los eventos de gestión visuales del editor
        // El listado de páginas de la consola se encuentra referenciado desde "superBlockPagesList ". 

        public DrawingPage dp_prim = null;

        conjunto_sipco ucs = null;
        conjunto_sipco telemando = null;
        conjunto_sipco gps = null;
        conjunto_sipco consola_remota = null;
        conjunto_sipco consola = null;
        conjunto_sipco impresora = null;

        /// <summary>
        /// These views are static, so all EditorConsola instances share one tool box, one catalogue
        /// and one status view.
        /// </summary>
        public static ToolBoxView toolBoxView { get; set; }   // Herramientas de dibujo
        public static CatalogueView catalogView { get; set; } // Elementos
        public static StatusView statView { get; set; } // Propiedades svg
        bool EnableIEDEdition = false;


        // Estado de las varibles generales para el dibujo:
        ElemDibujo elemArrastrando = new ElemDibujo(null, Tool.Null, null);
        /// <summary>
        /// The drag and draw states start as ElemDibujo objects set to Tool.Null rather than as
        /// null, while the connector origin and dragged glyph below start as null.
        /// </summary>
        ElemDibujo elemDibujando = new ElemDibujo(null, Tool.Null, null);
        ElemDibujo conector_origen = null;
        Glifo glifoArrastrando = null;
        FrameworkElement fmElUsing = null; // Este objeto indica qué FrameworkElement está siendo usado por el usuario actualmente.
        /// <summary>
        /// Built by plain string concatenation with no separator, so Constants.RutaBase must
        /// already end with a path separator for this to name a subfolder.
        /// </summary>
        private string dir_cursores = Constants.RutaBase + @"Cursors";

        // Niveles de zoom
        public double[] ZoomLevels = new double[] { 25, 50, 75, 100, 200, 300, 400, 500 };

        #region Area Operación

        /// <summary>
        /// Plain wrapper over editorEnabled, which defaults to true; the constructor sets it false
        /// when there is no licence.
        /// </summary>
        public bool EditorEnabled { get { return editorEnabled; } set { editorEnabled = value; }}
        // El setter indica el modo de trabajo del editor:
        // - true:  Habilita el editor para consulta y modificación de páginas.
        // - false: Deshabilita el editor y se visualizan los diagramas en modo copia.
        bool editorEnabled = true;
        #endregion

        #region --- Definición superior del editor y zona de trabajo del area central ---
        // El area superior de edición se compone de varias ToolBar, la definición de cada una de ellas, así como
        // sus elementos de control se realiza dentro del método "CreateToolBar()".
        ToolBar EditToolbar = null;
        /// <summary>
        /// Each toolbar field starts null and is meant to be filled by CreateToolBar during Init;
        /// without a licence Init is skipped, so the constructor leaves them null.
        /// </summary>
        ToolBar ClipBoardToolbar = null;
        ToolBar GridAndRulerToolbar = null;
        ToolBar ScaleSelectorToolbar = null;
        ToolBar GroupingToolbar = null;
        ToolBar AlignmentToolbar = null;
        ToolBar LineToolbar = null;
        ToolBar ZoomToolbar = null;
        ToolBar RotateToolbar = null;
        ToolBar DummyToolbar = null;
        ToolBar TextToolbar = null;
        ToolBar ColorToolbar = null;

        /// <summary>
        /// Like the toolbars, these toggle buttons stay null until the toolbar setup in Init
        /// creates them.
        /// </summary>
        ToggleButton SelectRulerButton = null;
        ToggleButton SelectGridButton = null;
        ToggleButton ButtonSnap2Grid = null;
        ToggleButton SelectBackgroundButton = null;
        ToggleButton ActiveWarningButton = null;

        /// <summary>
        /// These buttons also start null and are only filled when the toolbars are built.
        /// </summary>
        Button EditNewButton = null;
        Button EditOrderPagesButton = null;
        Button EditOpenButton = null;
        Button EditSaveButton = null;
        Button InfoButton = null;
        Button SnapShotButton = null;
        Button PrintButton = null;
        Button btnGridRulerInc = null;
        Button btnGridRulerDec = null;

        #region --- Definición de variables locales ---
        /// <summary>
        /// Thicknesses run from 0 to 15 in steps of 1; the final -1 lies outside that range and
        /// marks the end of the real values.
        /// </summary>
        double[] lineThicknessList = new double[] {
                    0.0, 1.0, 2.0, 3.0, 4.0, 5.0, 6.0, 7.0,
                    8.0, 9.0, 10.0, 11.0, 12.0, 13.0, 14.0, 15.0, -1 };
        /// <summary>
        /// Parallel to scalesFigVal by index, with 10 entries each: "x0.33" at index 0 pairs with
        /// 0.3333, "x1" at index 4 pairs with 1.0, and the last label "##" pairs with -1. Keep both
        /// arrays the same length and order when editing.
        /// </summary>
        string[] scalesFig = new string[] {
                    "x0.33", "x0.4", "x0.5", "x0.66", "x1", "x1.5", "x2", "x2.5", "x3", "##"};
        double[] scalesFigVal = new double[] {
                    0.3333, 0.4, 0.5, 0.6667, 1.0, 1.5, 2.0, 2.5, 3.0, -1};

        #region --- Llaves para barra de Clipboard ---
        /// <summary>
        /// Ctrl+X, Ctrl+C and Ctrl+V for cut, copy and paste; a KeyGesture only describes a key
        /// combination and does nothing until input is matched against it.
        /// </summary>
        KeyGesture gestCut = new KeyGesture(Key.X, ModifierKeys.Control);
        KeyGesture gestCopy = new KeyGesture(Key.C, ModifierKeys.Control);
        KeyGesture gestPaste = new KeyGesture(Key.V, ModifierKeys.Control);
        #endregion
        #region --- Llaves para barra de Edición ---
        KeyGesture gestSelectAll = new KeyGesture(Key.A, ModifierKeys.Control);
        KeyGesture gestUndo = new KeyGesture(Key.Z, ModifierKeys.Control);
        KeyGesture gestRedo = new KeyGesture(Key.Y, ModifierKeys.Control);
        KeyGesture gestDelete = new KeyGesture(Key.Delete);
        #endregion
        #region --- Llaves para Cursores ---
        /// <summary>
        /// Ctrl+arrow and Shift+arrow gestures come in two sets of four, one per direction; their
        /// names pair them with the Control and Shift step sizes defined below.
        /// </summary>
        KeyGesture gestMoveControlTabRight = new KeyGesture(Key.Right, ModifierKeys.Control);
        KeyGesture gestMoveControlTabLeft = new KeyGesture(Key.Left, ModifierKeys.Control);
        KeyGesture gestMoveControlTabUp = new KeyGesture(Key.Up, ModifierKeys.Control);
        KeyGesture gestMoveControlTabDown = new KeyGesture(Key.Down, ModifierKeys.Control);
        KeyGesture gestMoveShiftTabRight = new KeyGesture(Key.Right, ModifierKeys.Shift);
        KeyGesture gestMoveShiftTabLeft = new KeyGesture(Key.Left, ModifierKeys.Shift);
        KeyGesture gestMoveShiftTabUp = new KeyGesture(Key.Up, ModifierKeys.Shift);
        KeyGesture gestMoveShiftTabDown = new KeyGesture(Key.Down, ModifierKeys.Shift);
        #endregion
        #region --- Llaves para Agrupación ---
        /// <summary>
        /// Ctrl+Insert is the single grouping gesture.
        /// </summary>
        KeyGesture gestCtrlInsert = new KeyGesture(Key.Insert, ModifierKeys.Control);
        #endregion

        /// <summary>
        /// The Shift step is 10 and the Control step is 50, so a Control move covers five times the
        /// distance of a Shift move.
        /// </summary>
        double StepForMovementShiftCursors = 10;
        double StepForMovementControlCursors = 50;

        /// <summary>
        /// The elements currently selected on the canvas.
        /// </summary>
        List<FrameworkElement> selectedElementsList = new List<FrameworkElement>();
        // Las posiciones relativas de los marcadores no son siempre los mismos, por lo que queda gestionado individualmente en cbSelMarker_MouseDown().
        List<Point> listaPosicElementosSel = new List<Point>();

        // Creación de los Marcadores para mover la selección.
        List<Rectangle> ListaMarcadores = new List<Rectangle>();

        // Lista de elementos seleccionados en el marco (selectionSquare)
        List<int> listaIndexAtCanvas = new List<int>();
        /// <summary>
        /// Kept apart from selectedElementsList; its name marks it as the order in which elements
        /// were selected.
        /// </summary>
        List<FrameworkElement> listOrderSelecton = new List<FrameworkElement>();

        /// <summary>
        /// Stays null until a selection frame is drawn; when it is drawn it uses the LightCoral
        /// brush below.
        /// </summary>
        Rectangle selectionSquare = null;
        Brush selectionSquareBrush = Brushes.LightCoral; // Yellow, LightGreen
        #endregion
        #endregion

        #region --- Inicialización del editor ---
        /// <summary>
        /// The licence is checked only once, here. When GlobalVariables.Licensed is false,
        /// EditorEnabled becomes false and Init is not run, so the dock panel, toolbars, logo and
        /// clipboard manager are not created. Init is public, so a caller could still run it later.
        /// </summary>
        public EditorConsola()
        {
            // Sin licencia, el editor queda deshabilitado.
            if (!GlobalVariables.Licensed)
                EditorEnabled = false;
            else
                Init();
        }

        /// <summary>
        /// Returns the panel that Init creates; it is not assigned in this class before Init has
        /// run.
        /// </summary>
        public DockPanel MainDockPanel { get { return mainDockPanel; } }

        /// <summary>
        /// The order of steps matters. The DockPanel and logo must exist before
        /// AddBitmapInDockPanel adds the logo image. Shared property, SVG and tree state is cleared
        /// before the toolbars are built. mainView is linked last, so it receives a fully built
        /// editor.
        /// </summary>
        public void Init()
        {
            // Cursors are loaded before any panel or toolbar is created.
            CargaCursores();

            // A new panel replaces any earlier one, so the MainDockPanel property returns a fresh
            // instance after each Init.
            mainDockPanel = new DockPanel();
            // The gradient runs diagonally from white at the top-left corner (0,0) to light grey
            // at the bottom-right corner (1,1).
            mainDockPanel.Background = new LinearGradientBrush(Colors.White, Colors.LightGray, new Point(0, 0), new Point(1, 1));

            imgFondoLogo = new BitmapDeFondo();
            // The clipboard manager receives this editor, so it is created once the editor exists
            // and before any page can be edited.
            copyPasteManager = new CutCopyPaste(this);

            // Clears the shared properties view, the SVG registry and the tree's active leaf, so
            // nothing from a previous session stays selected.
            Comm2PropertiesView.ClearPropertiesView();
            Cymemex.Common.ICFDataManager.Operators.SVGManager.ClearSVGs();
            Comm2TreeView.SendActivedLeafMsg(null);

            CreateToolBar();
            AddBitmapInDockPanel();
            // With LastChildFill true, WPF makes the last child fill the remaining space whatever
            // its Dock value; right after AddBitmapInDockPanel, that last child is the logo image.
            mainDockPanel.LastChildFill = true;

            if (mainView != null)
                mainView.SetEditor(this);
        }

        /// <summary>
        /// Returns null when there is no page list or no active block; even with both present, the
        /// active block's ActivePage may itself be null.
        /// </summary>
        public DrawingPage GetActivePage()
        {
            DrawingPage activePage = null;
            if (superBlockPagesList != null && superBlockPagesList.ActiveBlockPage != null)
                activePage = superBlockPagesList.ActiveBlockPage.ActivePage;
            return activePage;
        }

        /// <summary>
        /// Returns the active block, or null when superBlockPagesList is not set.
        /// </summary>
        public PagesContainer GetActiveBlockPage()
        {
            return superBlockPagesList != null ? superBlockPagesList.ActiveBlockPage : null;
        }

        /// <summary>
        /// Stores the close delegate for later use and always returns 0.
        /// </summary>
        public int SetCloseFunc(Func<int> CloseApp)
        {
            _CloseApp = CloseApp;
            return 0;
        }
        #endregion

        #region --- Manejo de la apariencia visual de los elementos en el canvas ---
        // Incluye tooltips, eventos de ratón, etc.
        public void CustomizeFrameworkElementAccesories(TipoDePagina pType, FrameworkElement fmElem, bool creaMenuContextual = false)
        {
            TracerScreen.WriteLineTime("1+CustomizeAllItems()");
            // Rulers get no tooltip, handler or menu at all.
            if (IsRuler(fmElem)) return;

            Binding myNBinding;

            // Labels get only a translated tooltip and no mouse handler, and they skip the
            // page-type menus below.
            if (fmElem is ElementLabel)
            {
                myNBinding = UITextLookupConverter.CreateBinding("label");
                fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                return;
            }

            if (fmElem is WarningIndicator)
                return;

            // Pass buttons are handled by ButType. Panel2Sld, Panel2Pos and Pos2Sld get a tooltip
            // plus the link-edit MouseDown handler. Pos2Alarms gets only a context menu. Any other
            // type gets nothing. Every case returns before the page-type switch.
            if (fmElem is PassButton2Page)
            {
                switch ((fmElem as PassButton2Page).ButType)
                {
                    // Handlers are attached with +=, so customizing the same element twice
                    // subscribes the handler twice.
                    case BotonPasoA.Panel2Sld: myNBinding = UITextLookupConverter.CreateBinding("DrawingPassButton2SLD"); fmElem.MouseDown += this.cbPassButtonEditLink_MouseDown; break;
                    case BotonPasoA.Panel2Pos: myNBinding = UITextLookupConverter.CreateBinding("DrawingPassButton2Pos"); fmElem.MouseDown += this.cbPassButtonEditLink_MouseDown; break;                
                    case BotonPasoA.Pos2Alarms: AddMenuContextual2PanelButton(fmElem); return;
                    case BotonPasoA.Pos2Sld: myNBinding = UITextLookupConverter.CreateBinding("DrawingPassButton2Pos"); fmElem.MouseDown += this.cbPassButtonEditLink_MouseDown; break;
                    default: return;
                }
                fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                return;
            }

            TracerScreen.WriteLineTime("2+CustomizeAllItems()");

            // LED blocks get only their own context menu and skip the page-type switch and
            // tooltips.
            if (fmElem is LedBlock)
            {
                AddMenuContextual2LedsBlock(fmElem);
                return;
            }

            TracerScreen.WriteLineTime("3+CustomizeAllItems()");

            // Only HMI and Comms pages add a per-element context menu, and only HMI receives the
            // creaMenuContextual flag. An unknown type is logged as a warning, and the method
            // still goes on to set tooltips.
            switch (pType)
            {
                case  TipoDePagina.tipo_HMI:    AddMenuContextual2ItemAtHMIPage(fmElem, creaMenuContextual);    break;
                case  TipoDePagina.tipo_Comms:  AddMenuContextual2ItemAtCommsPage(fmElem);  break;
                case  TipoDePagina.tipo_PANEL: break;                
                case  TipoDePagina.tipo_SIPCO: break;
                
                case TipoDePagina.tipo_Unknown:
                default:
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.ErrProgrammerOut,
                    "CustomizeFrameworkElementAccesories: unknown page type: " + pType.ToString());
                break;
            }

            TracerScreen.WriteLineTime("4+CustomizeAllItems()");

            // Data objects are checked first, so a text block or image that is also a data object
            // gets data-object handling. WPF raises ToolTipOpening only while ToolTip is non-null,
            // so "@" is set as a placeholder, and DataObject_ToolTipOpening replaces it when the
            // tooltip opens.
            if (CYMEMEX_Misc.IsDataObject(fmElem))
            {
                fmElem.MouseDown += DataObject_ShowProp;
                fmElem.ToolTip = "@";
                fmElem.ToolTipOpening += DataObject_ToolTipOpening;
            }
            else if (fmElem is ExtendedTextBlock)
            {
                myNBinding = UITextLookupConverter.CreateBinding("DrawingText");
                fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                fmElem.MouseDown += this.cbFmTextBlock_MouseDown;
            }
            else if (fmElem is Image)
            {
                myNBinding = UITextLookupConverter.CreateBinding("DrawingImage");
                fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                fmElem.MouseDown += this.cbFmImage_MouseDown;
            }
            else
            {
                TracerScreen.WriteLineTime("5+CustomizeAllItems()");

                // Groups are matched by their drawing tool type before the shape type checks, so a
                // grouped shape gets the group tooltip.
                if (GestionDibujos.EsDeTipo(fmElem, Tool.Group))
                {
                    myNBinding = UITextLookupConverter.CreateBinding("DrawingGroup");
                    fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                }
                else if (fmElem is System.Windows.Shapes.Rectangle)
                {
                    myNBinding = UITextLookupConverter.CreateBinding("DrawingRectangle");
                    fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                }
                else if (fmElem is System.Windows.Shapes.Line)
                {
                    myNBinding = UITextLookupConverter.CreateBinding("DrawingLine");
                    fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                }
                else if (fmElem is System.Windows.Shapes.Ellipse)
                {
                    myNBinding = UITextLookupConverter.CreateBinding("DrawingEllipse");
                    fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                }
                else if (fmElem is System.Windows.Shapes.Path)
                {
                    // Path elements must carry an ElemDibujo in Tag, or the cast throws. The tool
                    // type picks both the tooltip key and the element Name, and any other tool
                    // falls back to "PATH".
                    switch (((ElemDibujo)fmElem.Tag).tipo_elem)
                    {
                        case Tool.Ortoline: myNBinding = UITextLookupConverter.CreateBinding("DrawingOrtoline"); fmElem.Name = "ORTOLINE"; break;
                        case Tool.Pencil: myNBinding = UITextLookupConverter.CreateBinding("DrawingPencil"); fmElem.Name = "PENCIL"; break;
                        case Tool.PolyLine: myNBinding = UITextLookupConverter.CreateBinding("DrawingPolyline"); fmElem.Name = "POLYLINE"; break;
                        case Tool.Conection: myNBinding = UITextLookupConverter.CreateBinding("DrawingConexion"); fmElem.Name = "CONEXION"; break;
                        default: myNBinding = UITextLookupConverter.CreateBinding("DrawingPath"); fmElem.Name = "PATH"; break;
                    }
                    fmElem.SetBinding(FrameworkElement.ToolTipProperty, myNBinding);
                }
            }
        }
        /// <summary>
        /// Rebuilds the tooltip text each time it opens. The text is cleared first, then the parent
        /// SVG name and a newline are added when the object belongs to a page other than the active
        /// one, then the description. For example, an object on page P2 while P1 is active shows
        /// "P2", a newline, then its description. The SVG branch assumes an active page exists.
        /// </summary>
        public void DataObject_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            HMIDataObject hmiDO = GetDataObject(sender as FrameworkElement);
            if (hmiDO == null) return;

            (sender as FrameworkElement).ToolTip = "";

            if (hmiDO.Parent is SVG && ((SVG)hmiDO.Parent) != GetActivePage().Svg)
                (sender as FrameworkElement).ToolTip += ((SVG)hmiDO.Parent).Name + Constants.NewLineString;

            (sender as FrameworkElement).ToolTip += HMIDataObjMngr.GetDesc(hmiDO);
        }
        /// <summary>
        /// HMI and SIPCO pages get the same five delegates: add, close, delete, order and info.
        /// PANEL pages get only close. Comms pages get none. Any delegate not assigned here stays
        /// as the new CallBackFunctions object has it.
        /// </summary>
        public CallBackFunctions GetCallbackFunctions(PageDefinition npDef)
        {
            CallBackFunctions cbf = new CallBackFunctions(this);

            switch(npDef.PageType)
            {
                case TipoDePagina.tipo_Comms:
                    break;
                case TipoDePagina.tipo_HMI:
                    cbf.AddNewPageFunc  = new Func<HMI, TipoDePagina, DrawingPage>(AddNewPageFromScratch);
                    cbf.ClosePageFunc   = new Func<bool>(CloseActivePage);
                    cbf.DelPageFunc     = new Func<bool>(DeleteActivePage);
                    cbf.OrderPagesFunc  = new Func<bool>(OrderPagesAtHMI);
                    cbf.PageInfoFunc    = new Func<bool>(ShowPageInfo);
                    break;
                case TipoDePagina.tipo_PANEL:
                    cbf.ClosePageFunc   = new Func<bool>(CloseActivePage);
                    break;
                case TipoDePagina.tipo_SIPCO:
                    cbf.AddNewPageFunc  = new Func<HMI, TipoDePagina, DrawingPage>(AddNewPageFromScratch);
                    cbf.ClosePageFunc   = new Func<bool>(CloseActivePage);
                    cbf.DelPageFunc     = new Func<bool>(DeleteActivePage);
                    cbf.OrderPagesFunc  = new Func<bool>(OrderPagesAtHMI);
                    cbf.PageInfoFunc    = new Func<bool>(ShowPageInfo);
                    break;
                default:
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.ErrProgrammerOut, "GetCallbackFunctions: Unknown page type: " + npDef.PageType.ToString());
                    break; 
            }
            return cbf;
        }
        /// <summary>
        /// HMI pages take their colour from the active block's settings, so superBlockPagesList and
        /// its ActiveBlockPage must be set for them. An unknown type is logged and returns a pink
        /// brush.
        /// </summary>
        public Brush GetDefaultBackGroundColor(PageDefinition npDef)
        {
            switch (npDef.PageType)
            {
                case TipoDePagina.tipo_Comms:
                    return Brushes.White;

                case TipoDePagina.tipo_HMI:
                    return superBlockPagesList.ActiveBlockPage.SettingRanges.colorFondoPag;

                case TipoDePagina.tipo_PANEL:
                case TipoDePagina.tipo_SIPCO:
                    return Brushes.Black;

                default:
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.ErrProgrammerOut, 
                        "GetBackGroundColor: Unknown page type: " + npDef.PageType.ToString());
                    return Brushes.Pink;
            }
        }
        /// <summary>
        /// Name and description are filled only when passed in as null, except in the HMI case with
        /// an hmi, where a clashing value is replaced.
        /// </summary>
        public void SetDefaultPageNameByType(HMI hmi, TipoDePagina tPage, string stPage, ref string newPageName, ref string newPageDesc)
        {
            switch (tPage)
            {
                case TipoDePagina.tipo_HMI:
                    if (hmi == null)
                    {
                        // With no hmi, the name is numbered from the open-page counter: with
                        // _contOpenPages at 2 it becomes the translated "Page" followed by "#3".
                        if (newPageName == null) newPageName = UITextLookupConverter.Traduccion("Page") + "#" + (_contOpenPages + 1).ToString();
                        if (newPageDesc == null) newPageDesc = UITextLookupConverter.Traduccion("Description") + ": " + newPageName;
                    }
                    else
                    {
                        List<string> usedNames = hmi.GetUsedNamesAtSVGs(true);
                        List<string> usedDescs = hmi.GetUsedDescsAtSVGs(true);

                        int contName = 1;
                        int contDesc = 1;

                        if (newPageName == null) newPageName = UITextLookupConverter.Traduccion("Page") + "#" + contName.ToString();
                        if (newPageDesc == null) newPageDesc = UITextLookupConverter.Traduccion("Description") + ": " + newPageName;

                        // The candidate is lowercased before the lookup, so the used-name list is
                        // compared in lower case. contName is read before it is incremented, so
                        // the first pass rebuilds "#1". With "#1" and "#2" both taken, the loop
                        // tries "#1", then "#2", and ends at "#3", rebuilding the description each
                        // time.
                        while (usedNames.Contains(newPageName.ToLower()))
                        {
                            newPageName = UITextLookupConverter.Traduccion("Page") + "#" + contName++;
                            newPageDesc = UITextLookupConverter.Traduccion("Description") + ": " + newPageName;
                        }
                        // A clashing description gets a numeric suffix after the name, giving
                        // ".1", then ".2", and so on until it is unused.
                        while (usedDescs.Contains(newPageDesc.ToLower()))
                            newPageDesc = UITextLookupConverter.Traduccion("Description") + ": " + newPageName + "." + contDesc++;
                    }
                    break;
                
                case TipoDePagina.tipo_Comms:
                    if (newPageName == null) newPageName = UITextLookupConverter.Traduccion("MsgConnections");
                    if (newPageDesc == null) newPageDesc = UITextLookupConverter.Traduccion("MsgConnectionDiagram");
                    break;
                
                case TipoDePagina.tipo_PANEL:
                    // An empty subtype leaves both values untouched, and a "Leds" panel sets only
                    // the name, so the description may stay null.
                    if (string.IsNullOrEmpty(stPage))
                        return;
                    if (stPage == "Leds")
                    {
                        if (newPageName == null) newPageName = UITextLookupConverter.Traduccion("MsgLEDPanel");
                    }
                    else
                    {
                        if (newPageName == null) newPageName = UITextLookupConverter.Traduccion("MsgPanelsAccess");
                        if (newPageDesc == null) newPageDesc = UITextLookupConverter.Traduccion("MsgPanelsAccessDesc");
                    }
                    break;
                
                case TipoDePagina.tipo_SIPCO:
                    if (newPageName == null) newPageName = UITextLookupConverter.Traduccion("MsgSIPCO");
                    if (newPageDesc == null) newPageDesc = UITextLookupConverter.Traduccion("MsgSIPCODiagram");
                    break;
                
                default:
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.ErrProgrammerOut,
                        "SetDefaultPageNameByType: Unknown page type: " + tPage.ToString());
                    break;
            }
        }
        #endregion

        private bool flgContextMenu = false;
        private bool flgColorComboBox = false;
        private bool flgScaleFigComboBox = false;
        private SVG _FilteredSVG = null;
        UITextLookupConverter textconverter = new UITextLookupConverter();
        /// <summary>
        /// Shared field that CreateNewMenuItem overwrites on each call; each menu item keeps the
        /// binding created for it at that moment.
        /// </summary>
        private Binding mybinding = UITextLookupConverter.CreateBinding("");


        #region --- Manejo de menús e inserción de bitmaps ---

        #region --- Barra de icono de inserción de bitmaps ---

        /// <summary>
        /// Guard flag so that adding or removing the logo twice in a row has no further effect.
        /// </summary>
        public bool isBitmapFondo = false; 

        public void AddBitmapInDockPanel()
        {
            if (!isBitmapFondo)
            {
                isBitmapFondo = true;
                mainDockPanel.Children.Add(imgFondoLogo.GetImage);
                // The Dock attached property can be set after the child is added; the panel reads
                // it on its next layout pass.
                DockPanel.SetDock(imgFondoLogo.GetImage, Dock.Bottom);
            }
        }

        public void RemoveBitmapFromDockPanel()
        {
            if (isBitmapFondo)
            {
                isBitmapFondo = false;
                mainDockPanel.Children.Remove(imgFondoLogo.GetImage);
                // Forces a layout pass right away, so the space freed by the logo is reclaimed at
                // once.
                mainDockPanel.UpdateLayout();
            }
        }

        #endregion
        #endregion//Manejo de menús de insercion de bitmaps

        #region --- Manejo de menús de cambio de fuentes para textos ---
        /// <summary>
        /// Starts null, so any caller must check it before invoking it.
        /// </summary>
        public Func<object, object, object, bool> FuncActivatePageinBlock = null;

        #endregion//Manejo de menús de cambio de fuentes para textos

        #region --- UTILIDADES PARA PÁGINAS FORMATO HMI Y PANEL ---

        /// <summary>
        /// A new context menu is always created, but it is attached only for panel pages whose
        /// subtype is "Panel", where its single item runs CompactButtons, and it is handed to the
        /// HMI helper for HMI pages. Comms and SIPCO canvases get no menu. An unknown type is
        /// logged as an Error rather than a Warning.
        /// </summary>
        public void AddMenuContextual2Canvas(DrawingPage dp)
        {
            ContextMenu newContextMenuCanvas = new ContextMenu();
            DrawingSurface Canvas = dp.drSurface;

            switch (dp.pageType)
            {
                case TipoDePagina.tipo_Comms:
                case TipoDePagina.tipo_SIPCO:
                    break;

                case TipoDePagina.tipo_PANEL:
                    if (dp.pageSubType == "Panel")
                    {
                        Canvas.ContextMenu = newContextMenuCanvas;
                        Canvas.ContextMenuOpening += cbCanvasContextMenuOpening;
                        Canvas.ContextMenuClosing += cbCanvasContextMenuClosing;

                        MenuItem miCompactButtons = CreateNewMenuItem("Cut", "MenuItemCompactButtons", "CompactButtons.png", Canvas);
                        miCompactButtons.Click += CompactButtons;
                        newContextMenuCanvas.Items.Add(miCompactButtons);

                    }
                    break;

                case TipoDePagina.tipo_HMI:
                    this.AddMenuContextual2MenuOnHMIPages(dp.drSurface, dp.pageSubType, newContextMenuCanvas);
                    break;

                case TipoDePagina.tipo_Unknown:
                default:
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.ErrProgrammerOut,
                        "Unhandled page type <" + dp.pageType.ToString() + ">");
                    break;
            }
        }

        /// <summary>
        /// ID becomes the WPF Name, so it must be a valid identifier. Every "trl:" in Desc is
        /// removed before it is used as the translation key, so "trl:MenuItemCut" becomes
        /// "MenuItemCut", and an empty Desc leaves the header unset. ImageID is appended to the
        /// resource library's Resources/Images pack URI, for example "CompactButtons.png".
        /// </summary>
        public MenuItem CreateNewMenuItem(string ID, string Desc, string ImageID, object CommandParam)
        {
            MenuItem newMenuItem = new MenuItem();
            newMenuItem.Name = ID;
            newMenuItem.Foreground = PrgDef.menuItemBrushFont;
            newMenuItem.FontFamily = new FontFamily(PrgDef.menuFontItemFamily);
            newMenuItem.FontSize = PrgDef.menuItemFontSize;
            newMenuItem.VerticalAlignment = VerticalAlignment.Center;
            // The command parameter carries the caller's object; the panel menu passes its canvas
            // here.
            newMenuItem.CommandParameter = CommandParam;

            if (!String.IsNullOrEmpty(Desc))
            {
                // Se emplea un control especial de administración para el manejo de traducciones.
                mybinding = UITextLookupConverter.CreateBinding(Desc.Replace("trl:", ""));
                newMenuItem.SetBinding(MenuItem.HeaderProperty, mybinding);
            }
            
            if (!String.IsNullOrEmpty(ImageID))
            {
                Image newImage = new Image();
                newImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/" + ImageID));
                newImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                newMenuItem.Icon = newImage;
            }

            return newMenuItem;
        }

        /// <summary>
        /// Plain separator with no styling, for placing between items built by CreateNewMenuItem.
        /// </summary>
        public Separator CreateMenuSeparator()
        {
            Separator newSeparator = new Separator();
            return newSeparator;
        }
        #endregion
    }
}

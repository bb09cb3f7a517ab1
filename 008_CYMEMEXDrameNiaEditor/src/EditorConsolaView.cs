using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using CYMEMEX.DrameNia.Editor.Interfaces;
using SVG = Cymemex.Common.ICFDataManager.Models.SVG;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The page area of the HMI editor in the shell's document region. It shows the editor's
    /// panel (toolbars, page tabs, diagram selector), opens the pages the project tree selects,
    /// hands the keyboard and the mouse wheel to the editor, and answers the other modules: save
    /// every modified page of a device before a build, reload the communications and SIPCO pages
    /// when the project changes.
    /// </summary>
    public class EditorConsolaView : ViewControl, IEditorConsolaView
    {
        private EditorConsola editor;

        /// <summary>
        /// Set by the module once the first page has been opened.
        /// </summary>
        public bool SystemReady { get; set; }

        /// <summary>
        /// Raised when the communications changed while their page was not shown: the page is
        /// drawn again the next time it is opened.
        /// </summary>
        public bool recargar_comms;

        /// <summary>
        /// Raised when the SIPCO diagram must be drawn again the next time it is opened.
        /// </summary>
        private bool recargar_sipco;

        public EditorConsolaView()
        {
            Focusable = true;
            PreviewKeyDown += EditorConsolaView_PreviewKeyDown;
            PreviewMouseWheel += (s, e) => { if (editor != null && editor.superBlockPagesList != null && editor.GetActivePage() != null) editor.OnMouseWheelAppManager(e); };
        }

        public EditorConsola ViewModel { get { return editor ?? EditorConsolaModule.Editor; } }

        /// <summary>
        /// The editor whose panel this view shows; a new file makes a new editor, and the view
        /// then shows that one.
        /// </summary>
        public void SetEditor(EditorConsola ed)
        {
            editor = ed;
            DataContext = ed;
            if (ed != null)
                ed.FuncActivatePageinBlock = ActivatePageInBlock;
            DockPanel panel = ed == null ? null : ed.MainDockPanel;
            if (panel != null)
            {
                ContentControl oldHost = panel.Parent as ContentControl;
                if (oldHost != null && oldHost != this)
                    oldHost.Content = null;
            }
            Content = panel;
        }

        #region Opening pages

        /// <summary>
        /// Opens in the editor what the project tree selected: a page (SVG), a diagram group (its
        /// first page), the HMI (its first page) or the communications layout. A SIPCO diagram is
        /// drawn from its devices. True when a page is shown.
        /// </summary>
        public bool ActivateReceivedObject(object selectedElement, object selectedDetail, bool showIt)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || !ed.EditorEnabled || selectedElement == null)
                return false;
            if (editor != ed)
                SetEditor(ed);
            if (ed.superBlockPagesList == null)
                ed.superBlockPagesList = new BlockPagesContainer();

            SVG svg = selectedElement as SVG;
            object ancestor = svg != null ? svg.Parent : selectedElement;
            if (selectedElement is HMIDataObject)
            {
                svg = (selectedElement as HMIDataObject).Parent as SVG;
                ancestor = svg == null ? null : svg.Parent;
            }

            if (ancestor is SIPCO)
            {
                if (recargar_sipco || !ed.superBlockPagesList.blockTabPagesList.Any(b => b._Ancestor == ancestor))
                {
                    ManageSipco(selectedElement, selectedDetail, CYMEMEX_Utils.GetHMIReference(ancestor), ancestor as SIPCO, svg);
                    return ed.superBlockPagesList.IsAnyActivePage;
                }
            }

            if (svg == null)
                svg = FirstPageOf(ancestor);

            PagesContainer block = ActivateBlock(ancestor);
            if (block == null)
                return false;

            DrawingPage page = null;
            if (svg != null)
            {
                if (ancestor is ICFModel && recargar_comms)
                {
                    DrawingPage loaded = ed.superBlockPagesList.GetPage(svg.Id);
                    if (loaded != null)
                        ed.CloseAnyPage(loaded, PrgDef.CloseOpts.Close, false, false);
                    recargar_comms = false;
                }
                page = OpenPage(block, svg);
            }
            ed.ShowActiveBlock(block.tabctrl, block.sldSelector);
            if (showIt)
                Focus();
            return page != null || block.NumActivePages > 0;
        }

        /// <summary>
        /// The block of pages of that holder, made and configured from its HMI the first time,
        /// shown instead of the block shown before.
        /// </summary>
        private PagesContainer ActivateBlock(object ancestor)
        {
            EditorConsola ed = ViewModel;
            string blockId = BlockPagesContainer.GetBlockID(ancestor);
            if (blockId == null)
                return null;

            BlockPagesContainer blocks = ed.superBlockPagesList;
            PagesContainer block = blocks.GetBlockPage(blockId);
            if (block == null)
            {
                block = new PagesContainer(ancestor, blocks, blockId);
                HMI hmi = block._hmi;
                if (ancestor is ICFModel)
                    hmi = (ancestor as ICFModel).Comm_Node.Connections;
                if (hmi != null)
                {
                    block.IED_ID = hmi.Parent is IED ? (hmi.Parent as IED).Id : null;
                    block.pageDefinitions = hmi.screenProp;
                    if (hmi.panelProp != null)
                        block.SetPanelDef(hmi.panelProp);
                    if (hmi.HMIDataObjectsDesc != null)
                        block.SetPageSupHMIObjects(hmi.HMIDataObjectsDesc);
                    block.Load2CatalogAccesories(hmi.Accessories);
                    ScreenDef screen = hmi.screenProp;
                    block.SetListAvailableColors(PrgConst.ListColor.background, screen != null && screen.Colors != null && screen.Colors.BackGround != null ? screen.Colors.BackGround._ColorList : null);
                    block.SetListAvailableColors(PrgConst.ListColor.fill, screen != null && screen.Colors != null && screen.Colors.FillColors != null ? screen.Colors.FillColors._ColorList : null);
                    block.SetListAvailableColors(PrgConst.ListColor.stroke, screen != null && screen.Colors != null && screen.Colors.StrokeColors != null ? screen.Colors.StrokeColors._ColorList : null);
                }
                else
                {
                    block.SetListAvailableColors(PrgConst.ListColor.background, null);
                    block.SetListAvailableColors(PrgConst.ListColor.fill, null);
                    block.SetListAvailableColors(PrgConst.ListColor.stroke, null);
                }
                if (ancestor is SLDiagram)
                    block.CreateSLDiagramSelector(ed, ancestor as SLDiagram, (ancestor as SLDiagram).getHMI().GetSLDInfo());
                else if (ancestor is HMI && (ancestor as HMI).SLDList != null)
                    block.CreateSLDiagramSelector(ed, ancestor as HMI, (ancestor as HMI).GetSLDInfo());
                blocks.blockTabPagesList.Add(block);
            }

            if (blocks.ActiveBlockPage != block)
            {
                if (blocks.ActiveBlockPage != null)
                {
                    blocks.SaveAllModifiedPagesActiveBlock2GlobalData();
                    ed.HideActiveBlock(blocks.ActiveBlockPage.tabctrl, blocks.ActiveBlockPage.sldSelector);
                }
                blocks.ActiveBlockPage = block;
                ed.AdaptToolBarAccording2PageBlock(block);
            }
            return block;
        }

        /// <summary>
        /// The page of that SVG in the block: the open tab, or a new tab linked to the SVG.
        /// </summary>
        private DrawingPage OpenPage(PagesContainer block, SVG svg)
        {
            EditorConsola ed = ViewModel;
            TabPage open = block.GetTabPageByID(svg.Id);
            if (open != null)
            {
                block.SetActivePageById(svg.Id);
                return open.drawingPage;
            }

            PageDefinition pDef = new PageDefinition(block.TipoDeBloque, svg.PageName, svg.PageDesc, new Size(svg.Width, svg.Height));
            if (!string.IsNullOrEmpty(svg._screenType))
                pDef.PageSubType = svg._screenType;
            pDef.Enabled = svg.IsEnabled;
            pDef.Editable = ed.EditorEnabled && !svg.IsStatic;
            pDef.Header = !string.IsNullOrEmpty(svg._border);

            string backColor = "";
            Brush back = null;
            if (CYMEMEX_Utils.GetBackGroundColorFromFirstSVG(svg.getHMI(), ref backColor) && !string.IsNullOrEmpty(backColor))
                back = CYMEMEX_HMI_Converters.GetBrushFromString(backColor);

            DrawingPage page = ed.AddNewPageCanvas(pDef, back, svg);
            if (page == null)
                return null;
            page.Svg = svg;
            if (block._hmi != null)
                page.Hmi = block._hmi;
            if (block._Ancestor is SVGGroup)
                page.SVGsGroup = block._Ancestor as SVGGroup;
            LoadSVGOnPage(page, svg);
            page.isModified = false;
            return page;
        }

        /// <summary>
        /// Draws what the SVG holds onto its new page: the figures of its definitions go to the
        /// page's catalogue, each data object gets its avatar (the editor's own builder: figure,
        /// label, warning, side flag, bindings), the other elements their shape. Every drawn
        /// element keeps its link to the SVG element it came from, which is where saving writes
        /// its position back.
        /// </summary>
        private void LoadSVGOnPage(DrawingPage page, SVG svg)
        {
            EditorConsola ed = ViewModel;
            if (svg.svgListElements == null)
                return;
            if (page.catalog == null)
                page.catalog = new Catalog();
            string backColor;
            SVGLoad.LoadDefSection2PageCatalog(svg, page.catalog, out backColor);
            if (!string.IsNullOrEmpty(backColor))
                page.SetBackGroundColor(CYMEMEX_HMI_Converters.GetBrushFromString(backColor));

            foreach (object item in svg.svgListElements.ToArray())
            {
                ElementoBaseDibujo ebd = item as ElementoBaseDibujo;
                if (ebd == null || SVGManager.isBackGround(ebd))
                    continue;
                try
                {
                    double scale = SVGManager.GetScaleFromGraphElement(ebd);
                    if (scale <= 0) scale = 1;
                    HMIDataObject hdo = svg.HMIDataObjectList.FirstOrDefault(h => h.Id == ebd.objId);
                    ElemDibujo elemDib;
                    if (hdo != null)
                    {
                        Point pos = ElementPosition(ebd, scale);
                        elemDib = ed.BuildHMIDataObjectAvatar(page, hdo, null, pos);
                        Canvas.SetLeft(elemDib.elem, pos.X);
                        Canvas.SetTop(elemDib.elem, pos.Y);
                        Canvas.SetZIndex(elemDib.elem, HMIDataObjMngr.GetZIndex(hdo));
                    }
                    else
                    {
                        elemDib = ShapeFromSVG(page, ebd, scale);
                        if (elemDib == null)
                            continue;
                        GestionDibujos.PutElementOnCanvas(page, elemDib);
                    }
                    GestionDibujos.SetLinkElemDibujoElemSVG(elemDib, ebd, svg);
                    if (scale != 1)
                        GestionDibujos.UpdateScale(elemDib, scale, true);
                    if (ebd._visibility != null && string.Compare(ebd._visibility, "hidden", true) == 0)
                        GestionDibujos.ChangeVisibility(elemDib, Visibility.Hidden);
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.NonSpecificError,
                        "LoadSVGOnPage: element <" + ebd.objId + "> of <" + svg.PageName + ">: " + ex.Message, null);
                }
            }
        }

        /// <summary>
        /// Where the element stands on the page, in the editor's coordinates.
        /// </summary>
        private static Point ElementPosition(ElementoBaseDibujo ebd, double scale)
        {
            double x = 0, y = 0;
            if (ebd is useElement)
            {
                double xs = Str2Num((ebd as useElement)._x), ys = Str2Num((ebd as useElement)._y);
                CYMEMEX_HMI_Converters.ConvertUseImageFromSVG2CFG(xs, ys, scale, ref x, ref y);
            }
            else if (ebd is rectElement) { x = Str2Num((ebd as rectElement)._posX); y = Str2Num((ebd as rectElement)._posY); }
            else if (ebd is imgElement) { x = Str2Num((ebd as imgElement)._x); y = Str2Num((ebd as imgElement)._y); }
            else if (ebd is textElement) { x = Str2Num((ebd as textElement)._x); y = Str2Num((ebd as textElement)._y); }
            else if (ebd is eliElement) { x = Str2Num((ebd as eliElement)._cx) - Str2Num((ebd as eliElement)._rx); y = Str2Num((ebd as eliElement)._cy) - Str2Num((ebd as eliElement)._ry); }
            return new Point(x, y);
        }

        /// <summary>
        /// The plain drawing of an SVG element that carries no data object: line, rectangle,
        /// ellipse, text, path, image, or a catalogue figure ("use").
        /// </summary>
        private ElemDibujo ShapeFromSVG(DrawingPage page, ElementoBaseDibujo ebd, double scale)
        {
            EditorConsola ed = ViewModel;
            FrameworkElement fe = null;
            Tool tool = Tool.None;
            Point pos = ElementPosition(ebd, scale);
            if (ebd is lineElement)
            {
                lineElement l = ebd as lineElement;
                System.Windows.Shapes.Line line = new System.Windows.Shapes.Line();
                line.X1 = Str2Num(l._X1); line.Y1 = Str2Num(l._Y1); line.X2 = Str2Num(l._X2); line.Y2 = Str2Num(l._Y2);
                line.Stroke = Str2Brush(l._stroke);
                line.StrokeThickness = Str2Num(l._StrokeWidth, 1);
                fe = line; tool = Tool.Linea;
            }
            else if (ebd is rectElement)
            {
                rectElement r = ebd as rectElement;
                System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
                rect.Width = Str2Num(r._width); rect.Height = Str2Num(r._height);
                rect.RadiusX = Str2Num(r._rx); rect.RadiusY = Str2Num(r._ry);
                rect.Fill = Str2Brush(r._fill); rect.Stroke = Str2Brush(r._stroke);
                rect.StrokeThickness = Str2Num(r._StrokeWidth, 1);
                fe = rect; tool = Tool.Rectangulo;
            }
            else if (ebd is eliElement)
            {
                eliElement e = ebd as eliElement;
                System.Windows.Shapes.Ellipse eli = new System.Windows.Shapes.Ellipse();
                eli.Width = 2 * Str2Num(e._rx); eli.Height = 2 * Str2Num(e._ry);
                eli.Fill = Str2Brush(e._fill); eli.Stroke = Str2Brush(e._stroke);
                eli.StrokeThickness = Str2Num(e._StrokeWidth, 1);
                fe = eli; tool = Tool.Elipse;
            }
            else if (ebd is textElement)
            {
                textElement tx = ebd as textElement;
                ExtendedTextBlock tb = new ExtendedTextBlock();
                tb.Text = tx.TextData ?? "";
                if (!string.IsNullOrEmpty(tx._Fill)) tb.Foreground = Str2Brush(tx._Fill);
                if (!string.IsNullOrEmpty(tx._Background)) tb.Background = Str2Brush(tx._Background);
                if (!string.IsNullOrEmpty(tx._FontFamily)) tb.FontFamily = new FontFamily(tx._FontFamily);
                tb.FontSize = Str2Num(tx._FontSize, tb.FontSize);
                fe = tb; tool = Tool.Text;
            }
            else if (ebd is pathElement)
            {
                pathElement p = ebd as pathElement;
                System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
                path.Data = Geometry.Parse(p._data);
                path.Fill = Str2Brush(p._fill); path.Stroke = Str2Brush(p._stroke);
                path.StrokeThickness = Str2Num(p._StrokeWidth, 1);
                fe = path;
                tool = CYMEMEX_Parse.GetPathSubtype(p._subtype);
                if (tool == Tool.Any) tool = Tool.Path;
            }
            else if (ebd is imgElement)
            {
                imgElement im = ebd as imgElement;
                fe = CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(im._href);
                if (fe != null) { fe.Width = Str2Num(im._width, fe.Width); fe.Height = Str2Num(im._height, fe.Height); }
                tool = Tool.Image;
            }
            else if (ebd is useElement)
            {
                string id = ((ebd as useElement).href ?? "").TrimStart('#');
                AnyFigure fig = Catalog_Mngr.SearchElementAtCatalog(page.catalog, id);
                if (fig != null)
                    fe = page.drSurface.DrawNewAnyGraphFigure(fig, scale);
                tool = Tool.Figura;
            }
            if (fe == null)
                return null;
            Canvas.SetLeft(fe, pos.X);
            Canvas.SetTop(fe, pos.Y);
            return new ElemDibujo(ed, tool, fe);
        }

        private static double Str2Num(string s, double byDefault = 0)
        {
            double d;
            if (!string.IsNullOrEmpty(s) && double.TryParse(s.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                return d;
            return byDefault;
        }

        private static Brush Str2Brush(string s)
        {
            if (string.IsNullOrEmpty(s) || string.Compare(s, "none", true) == 0)
                return null;
            return CYMEMEX_HMI_Converters.GetBrushFromString(s);
        }

        /// <summary>
        /// The editor's FuncActivatePageinBlock: shows the page of that SVG in the block (loading
        /// it when it is not open yet). An SVG of another block is opened in its own block. True
        /// when the page is shown.
        /// </summary>
        private bool ActivatePageInBlock(object block, object svgObj, object detail)
        {
            SVG svg = svgObj as SVG;
            PagesContainer pc = block as PagesContainer;
            if (svg == null)
                return false;
            if (pc == null || svg.Parent == null || string.Compare(BlockPagesContainer.GetBlockID(svg.Parent), pc.ID, true) != 0)
                return ActivateReceivedObject(svg, detail, false);
            DrawingPage page = OpenPage(pc, svg);
            if (page != null)
                ViewModel.ShowActiveBlock(pc.tabctrl, pc.sldSelector);
            return page != null;
        }

        private static SVG FirstPageOf(object ancestor)
        {
            if (ancestor is HMI)
                return SVGManager.GetFirstSVGFromHMI(ancestor as HMI);
            if (ancestor is SVGGroup)
                return SVGManager.GetFirstSVGFromList((ancestor as SVGGroup).SVGs);
            if (ancestor is ICFModel)
                return (ancestor as ICFModel).Comm_Node.Connections.GraphicLayout.SVGs.FirstOrDefault();
            return null;
        }

        #endregion

        #region Calls from the other modules

        /// <summary>
        /// Before a build of the device: each open block of its HMI is activated in turn and its
        /// modified pages are written into the project, so the build reads what the user drew.
        /// The block shown before is shown again.
        /// </summary>
        public void ActivateAndSaveAll(IED ied)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || ied == null || ed.superBlockPagesList == null)
                return;
            BlockPagesContainer blocks = ed.superBlockPagesList;
            PagesContainer shown = blocks.ActiveBlockPage;
            foreach (PagesContainer block in blocks.GetIEDIdBlockPageList(ied.Id))
            {
                blocks.ActiveBlockPage = block;
                blocks.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
            blocks.ActiveBlockPage = shown;
        }

        /// <summary>
        /// The undo and redo lists of every open page are emptied (the data under them changed
        /// elsewhere). Always true.
        /// </summary>
        public bool EmptyUndoRedoQueues(object info)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || ed.superBlockPagesList == null)
                return true;
            foreach (PagesContainer block in ed.superBlockPagesList.blockTabPagesList)
                foreach (TabPage tp in block.tabPages)
                    if (tp.drawingPage != null && tp.drawingPage.undoObject != null)
                        tp.drawingPage.undoObject.EmptyUndoRedoQueues();
            return true;
        }

        /// <summary>
        /// Draws an accessory of the HMI (a "%id%" figure of its definitions) for the resource
        /// library's image manager: from the catalogue of the shown block, or of the HMI of the
        /// shown page. Null when no block knows it.
        /// </summary>
        public FrameworkElement GetImagesFromHMI(string reference, Brush fondo, Brush borde, bool monocromo)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || ed.superBlockPagesList == null || string.IsNullOrEmpty(reference))
                return null;
            string id = reference.Trim('%');
            List<PagesContainer> blocks = new List<PagesContainer>();
            if (ed.superBlockPagesList.ActiveBlockPage != null)
                blocks.Add(ed.superBlockPagesList.ActiveBlockPage);
            blocks.AddRange(ed.superBlockPagesList.blockTabPagesList);
            foreach (PagesContainer block in blocks)
            {
                AnyFigure fig = Catalog_Mngr.SearchElementAtCatalog(block.catAccesories, id);
                if (fig != null)
                    return new AnyGraphFigure(fig, fondo, borde, monocromo);
            }
            return null;
        }

        /// <summary>
        /// Draws the communications page again from the project (devices were added, deleted or
        /// connected elsewhere).
        /// </summary>
        public void ReloadCommsPage(DrawingPage commsPage)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || commsPage == null || commsPage.Svg == null)
                return;
            SVG svg = commsPage.Svg;
            PagesContainer block = ed.superBlockPagesList.ActiveBlockPage;
            ed.CloseAnyPage(commsPage, PrgDef.CloseOpts.Close, false, false);
            recargar_comms = false;
            if (block != null && ed.superBlockPagesList.blockTabPagesList.Contains(block))
            {
                OpenPage(block, svg);
                ed.ShowActiveBlock(block.tabctrl, block.sldSelector);
            }
            else
                ActivateReceivedObject(svg, null, true);
        }

        /// <summary>
        /// Draws the SIPCO diagram of the HMI from its devices: the pages of the group are made
        /// again (one block per eight devices, as the editor lays them out) and the wanted page,
        /// or the first, is shown.
        /// </summary>
        public void ManageSipco(object selectedElement, object selectedDetail, HMI hmi, SVGGroup sipcoGroup, SVG pageToShow)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || !ed.EditorEnabled)
                return;
            if (sipcoGroup == null && hmi != null)
                sipcoGroup = hmi.sipco;
            if (sipcoGroup == null)
                return;
            if (ed.superBlockPagesList == null)
                ed.superBlockPagesList = new BlockPagesContainer();

            string blockId = BlockPagesContainer.GetBlockID(sipcoGroup);
            PagesContainer old = ed.superBlockPagesList.GetBlockPage(blockId);
            if (old != null)
            {
                ed.RemoveActiveBlock(old.tabctrl, old.sldSelector);
                ed.superBlockPagesList.RemoveBlockPage(old);
            }
            sipcoGroup.SVGs.Clear();

            PagesContainer block = ActivateBlock(sipcoGroup);
            if (block == null)
                return;
            ed.PonIEDsEnSipco(sipcoGroup);
            ed.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            recargar_sipco = false;
            if (pageToShow != null && block.GetTabPageByID(pageToShow.Id) != null)
                block.SetActivePageById(pageToShow.Id);
            ed.ShowActiveBlock(block.tabctrl, block.sldSelector);
        }

        /// <summary>
        /// The devices under the SIPCO changed: a SIPCO page on screen is drawn again now, any
        /// other is drawn again when next opened.
        /// </summary>
        public void UpdateSipco()
        {
            EditorConsola ed = ViewModel;
            SetReloadSipcoFlagOn();
            if (ed == null || ed.superBlockPagesList == null || !ed.superBlockPagesList.IsAnyActivePage)
                return;
            DrawingPage page = ed.GetActivePage();
            if (page.pageType == PrgDef.TipoDePagina.tipo_SIPCO && page.drSurface.IsVisible && page.Svg != null)
                ManageSipco(null, null, page.Hmi, page.Svg.Parent as SVGGroup, null);
        }

        public void SetReloadSipcoFlagOn()
        {
            recargar_sipco = true;
        }

        /// <summary>
        /// The project data under open pages changed elsewhere (a visual refresh naming them):
        /// the pages whose SVG or block ID contains the text are closed without saving, and the
        /// page on screen among them is opened again from the data.
        /// </summary>
        public void ResetLoadedPages(string info)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || ed.superBlockPagesList == null || string.IsNullOrEmpty(info))
                return;
            DrawingPage shown = ed.GetActivePage();
            SVG reopen = null;
            foreach (PagesContainer block in ed.superBlockPagesList.blockTabPagesList.ToList())
            {
                bool blockNamed = block.ID != null && block.ID.IndexOf(info, StringComparison.OrdinalIgnoreCase) >= 0;
                foreach (TabPage tp in block.tabPages.ToList())
                {
                    DrawingPage page = tp.drawingPage;
                    if (page == null || page.Svg == null) continue;
                    if (blockNamed || (page.pageID ?? "").IndexOf(info, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (page == shown) reopen = page.Svg;
                        ed.superBlockPagesList.ActiveBlockPage = block;
                        ed.CloseAnyPage(page, PrgDef.CloseOpts.Close, false, false);
                    }
                }
            }
            if (reopen != null)
                ActivateReceivedObject(reopen, null, false);
        }

        /// <summary>
        /// Writes a catalogue figure as SVG definition elements (lines, rectangles, ellipses,
        /// texts, paths, images) into a group's definition list, as the HMI stores its components.
        /// </summary>
        public static void SaveComponentizedElement(AnyFigure figure, ArrayList defDesc)
        {
            if (figure == null || defDesc == null)
                return;
            string tmpFile = Path.GetTempFileName();
            try
            {
                if (!HMIFileManager.OpenSVGFileForWritting(figure.ViewBoxSize, figure.Siz, Path.GetDirectoryName(tmpFile) + Path.DirectorySeparatorChar, Path.GetFileName(tmpFile)))
                    return;
                HMIFileManager.SaveComponentizedElement(figure);
                HMIFileManager.CloseFilePage();

                // The elements are read back with the ICF's own SVG classes, which carry no
                // namespace.
                string text = File.ReadAllText(tmpFile).Replace(" xmlns=\"http://www.w3.org/2000/svg\"", "");
                XmlSerializer serializer = new XmlSerializer(typeof(svg), new XmlRootAttribute("svg"));
                using (StringReader sr = new StringReader(text))
                {
                    svg read = serializer.Deserialize(sr) as svg;
                    if (read != null)
                        foreach (object el in read.defDesc)
                            defDesc.Add(el);
                }
            }
            catch (Exception ex)
            {
                TracerScreen.WriteLine("SaveComponentizedElement: {0}", ex.Message);
            }
            finally
            {
                try { File.Delete(tmpFile); } catch { }
            }
        }

        #endregion

        private void EditorConsolaView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EditorConsola ed = ViewModel;
            if (ed == null || ed.superBlockPagesList == null || ed.GetActivePage() == null)
                return;
            // Text being typed in a box of the page keeps its keys.
            if (e.OriginalSource is TextBox)
                return;
            switch (ed.GetActivePage().pageType)
            {
                case PrgDef.TipoDePagina.tipo_Comms:
                    ed.OnKeyDownAppManager_Comms(e);
                    break;
                case PrgDef.TipoDePagina.tipo_PANEL:
                    ed.OnKeyDownAppManager_LEDS(e);
                    break;
                default:
                    ed.OnKeyDownAppManager(e);
                    break;
            }
        }
    }
}

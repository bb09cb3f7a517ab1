/*
 * Manages a set of drawing pages shown as tabs in an inner ExtendedTabControl, and keeps the
 * tabPages list in step with that control's tab items. Each tab item's Tag points to its TabPage
 * and the TabPage's hostTabItem points back, so lookups work from either side. An optional
 * ScreenDef supplies page size, step, grid and resize rules, and fixed defaults apply while it is
 * null. All selection changes go through one handler, which restyles the tab headers, records the
 * previous page, runs the active-page callback and notifies the tree view. ClearPagesContainer
 * nulls the inner control and the page list, so the container cannot be used after it runs.
 */
using System;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;
using System.Windows.Shapes;
using Cymemex.Common.ResourceLibrary.SVG;
using Microsoft.Practices.Unity;
using CYMEMEX.DrameNia.Editor;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The tab work is done by the separate mainTabControl built in the constructor, not by this
    /// instance, and every Active* property reads that inner control.
    /// </summary>
    public class PagesContainer : ExtendedTabControl
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only through ID.
        /// </summary>
        private string _ID;
        private string _parentIED_ID;
        /// <summary>
        /// These three public fields are resolved or passed in at construction and nulled by
        /// ClearPagesContainer.
        /// </summary>
        public HMI _hmi;
        public object _Ancestor;
        public BlockPagesContainer _Parent;
        private ExtendedTabControl mainTabControl;
        private SLDSelector mainSLDSelector;
        /// <summary>
        /// Holds one entry per page tab, added in AddNewTabPage and removed by the delete methods
        /// together with the matching tab item.
        /// </summary>
        public List<TabPage> tabPages;
        /// <summary>
        /// Invoked by the selection handler when a different page becomes selected; its int result
        /// is ignored.
        /// </summary>
        public Func<int> _cbOnActivePage;
        /// <summary>
        /// Taken from the ancestor in the constructor; it chooses which tree-view message the
        /// selection handler sends and the IsExpandable fallback.
        /// </summary>
        private PrgDef.TipoDePagina _tipo_de_bloque;

        /// <summary>
        /// Filled by Load2CatalogAccesories, with figures keyed by class and id.
        /// </summary>
        private Catalog _catAccesories;
        private SettingRange _SettingsRange;

        /// <summary>
        /// The three palettes stay null until SetListAvailableColors runs, and the getters below
        /// fall back to the PrgDef lists while they are null.
        /// </summary>
        private List<string> palAvailableBackGroundColors;
        private List<string> palAvailableFillColors;
        private List<string> palAvailableStrokeColors;

        private FontsStat fontOptStat;
        /// <summary>
        /// Null until a screen definition is assigned; every property that reads it returns a fixed
        /// fallback in that case.
        /// </summary>
        private ScreenDef _pageDefinitions;
        private PanelDef _panelDefinitions;
        private SupportedHMIObjects supHmiObjects;

        public String ID
        {
            get { return _ID; }
        }

        public string IED_ID
        {
            get { return _parentIED_ID; }
            set { _parentIED_ID = value; }
        }

        public ExtendedTabControl tabctrl
        {
            get { return mainTabControl; }
        }

        public SLDSelector sldSelector
        {
            get { return mainSLDSelector; }
        }

        public PrgDef.TipoDePagina TipoDeBloque
        {
            get { return _tipo_de_bloque; }
            set { _tipo_de_bloque = value; }
        }

        /// <summary>
        /// Returns null when no page is selected.
        /// </summary>
        public ScrollViewer ActiveContainer
        {
            get
            {
                if (mainTabControl.SelectedPage == null)
                    return null;
                return mainTabControl.SelectedPage.drawingViewer;
            }
        }

        public DrawingPage ActivePage
        {
            get
            {
                if (mainTabControl.SelectedPage == null)
                    return null;
                return mainTabControl.SelectedPage.drawingPage;
            }
        }

        public DrawingPage PreviousPage
        {
            get
            {
                if (PrevSelectedTabPage != null)
                    return PrevSelectedTabPage.drawingPage;
                return null;
            }
        }

        /// <summary>
        /// The getter falls back to 1.0 with no selection, but the setter writes straight to the
        /// selected page, so a page must be selected before assigning.
        /// </summary>
        public double ActivePageZoom
        {
            get
            {
                if (mainTabControl.SelectedPage == null)
                    return 1.0;
                return mainTabControl.SelectedPage.zoomLevelVal;
            }
            set
            {
                mainTabControl.SelectedPage.zoomLevelVal = value;
            }
        }

        public ReglasPantalla ActivePageRuler
        {
            get
            {
                if (mainTabControl.SelectedPage == null)
                    return null;
                return mainTabControl.SelectedPage.reglaPagina;
            }
        }

        /// <summary>
        /// Set-only: shows at most 8 characters plus "..." on the selected tab and puts the full
        /// text in its tooltip, e.g. "Substation" becomes "Substati...".
        /// </summary>
        public string ActiveName
        {
            set
            {
                UpdateTabText(mainTabControl, value);
            }
        }

        public GridDeFondo ActivePageGrid
        {
            get
            {
                if (mainTabControl.SelectedPage == null)
                    return null;
                return mainTabControl.SelectedPage.grid;
            }
        }

        public ButtonsStat ActivePageButStat
        {
            get
            {
                if (mainTabControl.SelectedPage == null)
                    return null;
                return mainTabControl.SelectedPage.butStat;
            }
        }

        public Catalog catAccesories
        {
            get { return _catAccesories; }
        }

        public PanelDef panelDefinitions
        {
            get { return _panelDefinitions; }
        }

        public ScreenDef pageDefinitions
        {
            get { return _pageDefinitions; }
            set { _pageDefinitions = value; }
        }

        /// <summary>
        /// Both step properties fall back to 1.0 while no screen definition is set.
        /// </summary>
        public double DefaultStep
        {
            get {
                if (_pageDefinitions == null)
                    return 1.0;
                return _pageDefinitions.GetStep();
            }
        }

        public double DefaultGridStep
        {
            get
            {
                if (_pageDefinitions == null)
                    return 1.0;
                return _pageDefinitions.GetGridStep();
            }
        }

        public SettingRange SettingRanges
        {
            get { return _SettingsRange; }
        }

        public bool IsResizable
        {
            get
            {
                if (_pageDefinitions == null)
                    return true;
                return _pageDefinitions.IsResizable();
            }
        }

        /// <summary>
        /// With a definition, both resizable and expandable must be true; without one, only Comms
        /// blocks count as expandable.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                if (_pageDefinitions == null)
                {
                    if (_tipo_de_bloque == PrgDef.TipoDePagina.tipo_Comms)
                        return true;
                    return false;
                }
                return (_pageDefinitions.IsResizable() && _pageDefinitions.IsExpandable());
            }
        }

        public bool IsMonoChrome
        {
            get
            {
                if (_pageDefinitions == null)
                    return false;
                return _pageDefinitions.MonoChrome;
            }
        }

        public bool IsPageSizeConfigurable
        {
            get
            {
                if (_pageDefinitions == null)
                    return false;
                return _pageDefinitions.IsPageSizeConfigurable();
            }
        }

        public bool IsFreeDrawingAllowed
        {
            get
            {
                if (_pageDefinitions == null)
                    return true;
                return _pageDefinitions.IsFreeDrawingAllowed;
            }
        }

        /// <summary>
        /// Counts pages in the list, so it can be true even while no tab is selected.
        /// </summary>
        public Boolean IsAnyActivePage
        {
            get
            {
                if (tabPages.Count == 0)
                    return false;
                return true;
            }
        }

        public int NumActivePages
        {
            get { return tabPages.Count; }
        }

        /// <summary>
        /// Falls back to 1024 by 768 while no screen definition is set.
        /// </summary>
        public Size defSize
        {
            get { 
                if (_pageDefinitions == null)
                    return new Size(1024, 768);
                return _pageDefinitions.pagSize;
            }
        }

        /// <summary>
        /// Null while no screen definition is set; callers must check.
        /// </summary>
        public List<pageTypeDetail> pagTypes
        {
            get
            {
                if (_pageDefinitions == null)
                    return null;
                return _pageDefinitions.pagTypes;
            }
        }

        public string defPagType
        {
            get
            {
                if (_pageDefinitions == null)
                    return null;
                return _pageDefinitions.pagDefType;
            }
        }

        /// <summary>
        /// Last page seen as selected. It is set by UpdatePrevSelectedItem and SetActivePageById,
        /// and cleared by DeleteTabPage when that page is removed. The selection handler uses it to
        /// detect a real change and to restore a selection when none is left.
        /// </summary>
        public TabPage PrevSelectedTabPage = null;
        public Boolean BlockPageIsActive = false;

        // *****************************************************
        // *****************************************************
        // Start/End: Constructors/Destructors Methods
        // *****************************************************
        // *****************************************************

        public PagesContainer(object Ancestor, BlockPagesContainer superBlock, String id)
        {
            _Ancestor = Ancestor;
            _Parent = superBlock;
            _ID = id;
            // The HMI and the block type are both derived from the ancestor object, so the
            // ancestor must be able to supply them.
            _hmi = CYMEMEX_Utils.GetHMIReference(Ancestor);

            // The inner control gets this container as its owner, and its scroll tab is created
            // before any page is added.
            mainTabControl = new ExtendedTabControl(this);
            mainTabControl.CreateScrollTab();
            mainTabControl.SizeChanged += new SizeChangedEventHandler(mainTabControl_SizeChanged);
            mainSLDSelector = null;

            // Subscribed once here; AddNewTabPage detaches and re-attaches it around its own
            // selection change, and ClearPagesContainer removes it.
            mainTabControl.SelectionChanged += new SelectionChangedEventHandler(mainTabControl_SelectionChanged);

            tabPages = new List<TabPage>();
            _SettingsRange = new SettingRange();
            _pageDefinitions = null;
            fontOptStat = new FontsStat();
            _catAccesories = new Catalog();
            _tipo_de_bloque = CYMEMEX_Utils.GetPageTypeFromThis(_Ancestor);
        }

        private void mainTabControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (sender as ExtendedTabControl).CheckSize();
        }

        /// <summary>
        /// Tears the container down: the selection handler is detached first so that clearing the
        /// items cannot trigger page reselection. Afterwards most members would dereference null
        /// fields.
        /// </summary>
        public void ClearPagesContainer()
        {
            if (mainTabControl != null)
            {
                mainTabControl.SelectionChanged -= new SelectionChangedEventHandler(mainTabControl_SelectionChanged);
                mainTabControl.Clear();
                mainTabControl = null;
            }

            if (mainSLDSelector != null)
            {
                mainSLDSelector = null;
            }

            _Ancestor = null;
            _hmi = null;
            _Parent = null;
            // Each TabPage is cleared individually before the list itself is emptied and dropped.
            if (tabPages != null)
            {
                for (int t = 0; t < tabPages.Count; t++)
                    tabPages[t].Clear();
                tabPages.Clear();
                tabPages = null;
            }
            if (_catAccesories != null)
            {
                _catAccesories.Clear();
                _catAccesories = null;
            }

            _cbOnActivePage = null;
            // The palettes are emptied rather than nulled; a list handed in through
            // SetListAvailableColors is the caller's own object, so this also empties the caller's
            // list.
            if (palAvailableBackGroundColors != null)
                palAvailableBackGroundColors.Clear();
            if (palAvailableFillColors != null)
                palAvailableFillColors.Clear();
            if (palAvailableStrokeColors != null)
                palAvailableStrokeColors.Clear();

        }

        // *****************************************************
        // *****************************************************
        // End: Constructors/Destructors Methods
        // *****************************************************
        // *****************************************************

        public void Load2CatalogAccesories(Defs defAccesCat)
        {
            // A null definition set leaves the catalog unchanged.
            if (defAccesCat == null)
                return;

            // Each element is read as a GraphDef, converted to a figure and registered under the
            // element's class and id.
            for (int e = 0; e < defAccesCat.elemComp.Count; e++)
            {
                GraphDef def = defAccesCat.elemComp[e] as GraphDef;
                AnyFigure fig = CYMEMEX_Converters.GetAnyFigureFromElementDef(def);
                _catAccesories.AddElement2Catalog(def._Class, def._Id, fig);
            }
        }

        /// <summary>
        /// Builds a TabPage and its TabItem, links them both ways, selects the new tab and returns
        /// the page's DrawingPage.
        /// </summary>
        public DrawingPage AddNewTabPage(SVG linkedSVG, PageDefinition pDef, CallBackFunctions cbFuncsDef)
        {
            DrawingPage drPage = null;

            // The selection handler is detached while the new tab is selected, so the active-page
            // callback and the tree-view notification do not run for a newly added page; only the
            // header restyle and the previous-page record are repeated by hand below.
            mainTabControl.SelectionChanged -= new SelectionChangedEventHandler(mainTabControl_SelectionChanged);
            RenderOptions.SetBitmapScalingMode(mainTabControl, BitmapScalingMode.NearestNeighbor);

            TabPage tPage = new TabPage(pDef, _Parent, this, linkedSVG);
            tabPages.Add(tPage);
            drPage = tabPages[tabPages.Count - 1].drawingPage;
            tabPages[tabPages.Count - 1].drawingPage.pageName = pDef.Name;

            TabItem newTabItem = new TabItem();
            // The header's canvas becomes the tab header, and UpdateTabControl and the text
            // updaters rely on Header being that Canvas.
            TabItemHeader header = new TabItemHeader(pDef, cbFuncsDef, mainTabControl);
            newTabItem.Header = header.headerCanvas;
            // Tabs have a fixed 100 by 20 size, so long names are shortened by the text updaters
            // rather than widening the tab.
            newTabItem.MaxWidth = 100;
            newTabItem.Width = 100;
            newTabItem.Height = 20;
            newTabItem.Content = tabPages[tabPages.Count - 1].drawingViewer;
            // The two-way link lets GetTabPageByID and the handler go from tab item to page, and
            // the delete methods go from page to tab item.
            newTabItem.Tag = tPage;
            tPage.hostTabItem = newTabItem;

            mainTabControl.Items.Add(newTabItem);
            mainTabControl.SelectedItem = newTabItem;

            UpdateTabControl(mainTabControl);
            // Records the new page as previous, so the handler later sees no change for it until
            // another page is selected.
            UpdatePrevSelectedItem(mainTabControl);
            mainTabControl.CheckSize();
            mainTabControl.SelectionChanged += new SelectionChangedEventHandler(mainTabControl_SelectionChanged);
            return drPage;
        }

        /// <summary>
        /// Removes the selected page only while the item count is above minVal, then selects the
        /// left neighbour: removing index 3 selects 2, and removing index 0 selects 0.
        /// </summary>
        public int DeleteActiveTabPage()
        {
            // The selection handler stays attached here, so the removal and the new SelectedIndex
            // both reach it.
            if (mainTabControl.Items.Count > mainTabControl.minVal)
            {
                int idxAct = mainTabControl.SelectedIndex;
                tabPages.Remove(mainTabControl.SelectedPage);
                mainTabControl.Items.Remove(mainTabControl.SelectedItem);
                if (mainTabControl.Items.Count > mainTabControl.minVal)
                {
                    if (idxAct > 0)
                        mainTabControl.SelectedIndex = idxAct - 1;
                    else
                        mainTabControl.SelectedIndex = 0;
                }
            }

            // Returns how many items remain above minVal.
            return mainTabControl.Items.Count - mainTabControl.minVal;
        }

        /// <summary>
        /// Removes any page, selected or not, and moves the selection only if the removed tab was
        /// the selected one.
        /// </summary>
        public int DeleteTabPage(DrawingPage drPage)
        {
            if (mainTabControl.Items.Count > mainTabControl.minVal)
            {
                // Captured before removal because the selected item and index change once the tab
                // is removed.
                bool wasSelected = mainTabControl.SelectedItem == drPage.parentTabPage.hostTabItem;
                int idxAct = mainTabControl.SelectedIndex;
                // Cleared first so the selection handler cannot try to reselect the page being
                // removed.
                if (PrevSelectedTabPage == drPage.parentTabPage)
                    PrevSelectedTabPage = null;
                mainTabControl.Items.Remove(drPage.parentTabPage.hostTabItem);
                tabPages.Remove(drPage.parentTabPage);
                if (wasSelected && mainTabControl.Items.Count > mainTabControl.minVal)
                {
                    if (idxAct > 0)
                        mainTabControl.SelectedIndex = idxAct - 1;
                    else
                        mainTabControl.SelectedIndex = 0;
                }
            }

            return mainTabControl.Items.Count - mainTabControl.minVal;
        }

        /// <summary>
        /// The bounds check uses the item count, but the page is taken from tabPages at the same
        /// index.
        /// </summary>
        public TabPage GetTabPage(int idxPage)
        {
            if (mainTabControl.Items.Count > idxPage)
            {
                return tabPages[idxPage];
            }

            return null;
        }

        /// <summary>
        /// Walks the tab items rather than tabPages and skips items without a Tag. It compares page
        /// IDs without regard to case and returns the first match, or null.
        /// </summary>
        public TabPage GetTabPageByID(string id)
        {
            for (int idx = 0; idx < mainTabControl.Items.Count; idx++)
            {
                if ((mainTabControl.Items[idx] as TabItem).Tag == null)
                    continue;
                TabPage tabString = ((mainTabControl.Items[idx] as TabItem).Tag) as TabPage;
                if (String.Compare(id, tabString.drawingPage.pageID, true) == 0)
                {
                    return tabString;
                }
            }
            return null;
        }

        public void SetPanelDef(PanelDef pDef)
        {
            _panelDefinitions = pDef;
        }

        public PanelDef GetPanelDef()
        {
            return panelDefinitions;
        }

        /// <summary>
        /// Restyles every page header so that only the selected tab looks active, and always
        /// returns true.
        /// </summary>
        public Boolean UpdateTabControl(ExtendedTabControl tb)
        {
            int ctrl, j;

            ctrl = 0;
            // When the control has a scroll tab, item 0 is skipped and restyling starts at 1.
            if (tb.HasScroll)
                ctrl = 1;

            for (int i = ctrl; i < tb.Items.Count; i++)
            {
                TabItem tn = tb.Items[i] as TabItem;
                Canvas canv = tn.Header as Canvas;

                // Context menus are closed on every tab, and they are enabled and visible only on
                // the selected tab.
                if (canv.ContextMenu != null)
                {
                    canv.ContextMenu.IsOpen = false;
                    if (i != tb.SelectedIndex)
                    {
                        canv.ContextMenu.IsEnabled = false;
                        canv.ContextMenu.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        canv.ContextMenu.IsEnabled = true;
                        canv.ContextMenu.Visibility = Visibility.Visible;
                    }
                }

                for (j = 0; j < canv.Children.Count; j++)
                {
                    if (canv.Children[j] is ExtendedTextBlock)
                    {
                        ExtendedTextBlock exTxBl = (((canv.Children[j])) as ExtendedTextBlock);
                        // Selected tab text is dark red and all other tab text is light gray.
                        if (i != tb.SelectedIndex)
                            exTxBl.Foreground = Brushes.LightGray;
                        else
                            exTxBl.Foreground = Brushes.DarkRed;
                    }
                    else
                        if (canv.Children[j] is Canvas)
                        {
                            Canvas canvas = ((canv.Children[j]) as Canvas);
                            // Nested canvases on unselected tabs are disabled and drawn at 40%
                            // opacity.
                            if (i != tb.SelectedIndex)
                            {
                                canvas.IsEnabled = false;
                                canvas.Opacity = 0.4;
                            }
                            else
                            {
                                canvas.IsEnabled = true;
                                canvas.Opacity = 1;
                            }
                        }
                        else
                            if (canv.Children[j] is Rectangle)
                            {
                                Rectangle elipse = ((canv.Children[j]) as Rectangle);
                                // On unselected tabs the rectangle drops to 40% opacity at (-13,
                                // -2); on the selected tab it is opaque at (-12, -3), one pixel
                                // right and one pixel up.
                                if (i != tb.SelectedIndex)
                                {
                                    elipse.Opacity = 0.4;
                                    Canvas.SetTop(elipse, -2);
                                    Canvas.SetLeft(elipse, -13);
                                }
                                else
                                {
                                    elipse.Opacity = 1;
                                    Canvas.SetTop(elipse, -3);
                                    Canvas.SetLeft(elipse, -12);
                                }
                            }
                }
            }

            return true;
        }
        /// <summary>
        /// Reads the page from the selected item's Tag, or stores null when nothing is selected.
        /// </summary>
        public void UpdatePrevSelectedItem(ExtendedTabControl tb)
        {
            if (tb.SelectedItem == null)
            {
                PrevSelectedTabPage = null;
            }
            else
            {
                PrevSelectedTabPage = (tb.SelectedItem as TabItem).Tag as TabPage;
            }
        }
        /// <summary>
        /// Needs a selected tab; only the first text block in its header is changed, and its
        /// tooltip always gets the full text.
        /// </summary>
        private void UpdateTabText(ExtendedTabControl tb, string newText)
        {
            int j;

            TabItem tn = tb.SelectedItem as TabItem;
            Canvas canv = tn.Header as Canvas;

            for (j = 0; j < canv.Children.Count; j++)
            {
                if (canv.Children[j] is ExtendedTextBlock)
                {
                    ExtendedTextBlock exTxBl = (((canv.Children[j])) as ExtendedTextBlock);
                    exTxBl.ToolTip = newText;
                    if (newText.Length > 8)
                        exTxBl.Text = newText.Substring(0, 8) + "...";
                    else
                        exTxBl.Text = newText;
                    break;
                }
            }
        }
        public void UpdateTabInfo(string newLabel, string newToolTip)
        {
            UpdateTabInfo(mainTabControl.SelectedItem as TabItem, newLabel, newToolTip);
        }

        /// <summary>
        /// Same 8-character cut as UpdateTabText, but the tooltip is replaced only when newToolTip
        /// is non-null, and newLabel must not be null.
        /// </summary>
        public void UpdateTabInfo(TabItem tbItem, string newLabel, string newToolTip)
        {
            Canvas canv = tbItem.Header as Canvas;

            for (int j = 0; j < canv.Children.Count; j++)
            {
                if (canv.Children[j] is ExtendedTextBlock)
                {
                    ExtendedTextBlock exTxBl = (((canv.Children[j])) as ExtendedTextBlock);
                    if(newToolTip != null)
                        exTxBl.ToolTip = newToolTip;
                    if (newLabel.Length > 8)
                        exTxBl.Text = newLabel.Substring(0, 8) + "...";
                    else
                        exTxBl.Text = newLabel;
                    break;
                }
            }
        }

        /// <summary>
        /// Requires an active page; the ruler is redrawn at the page's drawing size only if shown,
        /// and the grid only if enabled.
        /// </summary>
        public void UpdateGridAndRuler()
        {
            if(ActivePageRuler.IsShown())
                ActivePageRuler.Show(ActivePage.drawingSize);

            if(ActivePageGrid.IsGrid())
                ActivePageGrid.ReDrawGrid();
        }

        /// <summary>
        /// Finds the page by ID without regard to case and selects it; returns false when no page
        /// matches.
        /// </summary>
        public bool SetActivePageById(string pageID)
        {
            for( int p = 0; p < tabPages.Count; p++)
                if (String.Compare(tabPages[p].drawingPage.pageID, pageID, true) == 0)
                {
                    // A hidden tab is brought into view by setting its control's VisibleCursor to
                    // one past the page's list index, e.g. the third page (p = 2) gives 3.
                    if (tabPages[p].hostTabItem.Visibility != Visibility.Visible)
                    {
                        if (tabPages[p].hostTabItem.Parent != null)
                            (tabPages[p].hostTabItem.Parent as ExtendedTabControl).VisibleCursor = p + 1;
                    }
                    // The current page is stored before the switch, so the handler sees the new
                    // page as different from it and runs its full update.
                    PrevSelectedTabPage = mainTabControl.SelectedPage;
                    mainTabControl.SelectedItem = tabPages[p].hostTabItem;
                    return true;
                }

            return false;
        }

        public void SetActivatePageCallBackFunc(Func<int> Func)
        {
            _cbOnActivePage = Func;
        }

        /// <summary>
        /// A null list installs a fresh copy of the matching PrgDef default; a non-null list is
        /// kept by reference. Unknown ids change nothing.
        /// </summary>
        public void SetListAvailableColors(PrgConst.ListColor listaId, List<string> listColors)
        {
            switch (listaId)
            {
                case PrgConst.ListColor.background:
                    if(listColors == null)
                        palAvailableBackGroundColors = new List<string>(PrgDef.listColorsBackGround);
                    else
                        palAvailableBackGroundColors = listColors;
                    break;
                case PrgConst.ListColor.fill:
                    if (listColors == null)
                        palAvailableFillColors = new List<string>(PrgDef.listColorsFondo);
                    else
                        palAvailableFillColors = listColors;
                    break;
                case PrgConst.ListColor.stroke:
                    if (listColors == null)
                        palAvailableStrokeColors = new List<string>(PrgDef.listColorsBorde);
                    else
                        palAvailableStrokeColors = listColors;
                    break;
            }
        }

        public void SetPageSupHMIObjects(SupportedHMIObjects hmiObjectsList)
        {
            supHmiObjects = hmiObjectsList;
        }

        public SupportedHMIObjects GetPageSupHMIObjects()
        {
            return supHmiObjects;
        }

        /// <summary>
        /// While a palette is unset, this returns the shared PrgDef list itself rather than a copy;
        /// unknown ids return null.
        /// </summary>
        public List<string> GetListAvailableColors(PrgConst.ListColor listaId)
        {
            switch (listaId)
            {
                case PrgConst.ListColor.background:
                    if (palAvailableBackGroundColors == null)
                        return PrgDef.listColorsBackGround;
                    else
                        return palAvailableBackGroundColors;
                case PrgConst.ListColor.fill:
                    if (palAvailableFillColors == null)
                        return PrgDef.listColorsFondo;
                    else
                        return palAvailableFillColors;
                case PrgConst.ListColor.stroke:
                    if (palAvailableStrokeColors == null)
                        return PrgDef.listColorsBorde;
                    else
                        return palAvailableStrokeColors;
            }
            return null;
        }

        /// <summary>
        /// Returns "" when the palette is unset or the index is past its end; unlike the list
        /// overload, it does not fall back to PrgDef defaults.
        /// </summary>
        public string GetListAvailableColors(PrgConst.ListColor listaId, int idxColor)
        {
            string selColor = "";

            switch (listaId)
            {
                case PrgConst.ListColor.background:
                    if (palAvailableBackGroundColors != null)
                        if (idxColor < palAvailableBackGroundColors.Count)
                            selColor = palAvailableBackGroundColors[idxColor];
                    break;
                case PrgConst.ListColor.fill:
                    if (palAvailableFillColors != null)
                        if (idxColor < palAvailableFillColors.Count)
                            selColor = palAvailableFillColors[idxColor];
                    break;
                case PrgConst.ListColor.stroke:
                    if (palAvailableStrokeColors != null)
                        if (idxColor < palAvailableStrokeColors.Count)
                            selColor = palAvailableStrokeColors[idxColor];
                    break;
            }
            return selColor;
        }

        /// <summary>
        /// Matches the sub type exactly, case included, and returns an empty list when no page
        /// matches.
        /// </summary>
        public List<GeneralDef> GetPageListBySubType(string pageTypeId)
        {
            List<GeneralDef> selGenDef = new List<GeneralDef>();
            for (int p = 0; p < tabPages.Count; p++)
            {
                if (tabPages[p].drawingPage.pageSubType == pageTypeId)
                    selGenDef.Add(new GeneralDef(tabPages[p].drawingPage, tabPages[p].drawingPage.pageID, tabPages[p].drawingPage.pageName, tabPages[p].drawingPage.desc));
            }

            return selGenDef;
        }

        /// <summary>
        /// Returns the name of the page matching both sub type and ID, comparing case-sensitively
        /// unlike SetActivePageById, or "" when none matches.
        /// </summary>
        public string GetPageListBySubType(string pageTypeId, String pageId)
        {
            for (int p = 0; p < tabPages.Count; p++)
            {
                if (tabPages[p].drawingPage.pageSubType == pageTypeId)
                    if (tabPages[p].drawingPage.pageID == pageId)
                        return tabPages[p].drawingPage.pageName;
            }

            return "";
        }

        /// <summary>
        /// Replaces any earlier selector; the HMI's autolink mode switches the new selector to
        /// simple working mode.
        /// </summary>
        public void CreateSLDiagramSelector(EditorConsola genEdCons, SLDiagram selSLD, List<GeneralDef> genInfo)
        {
            mainSLDSelector = new SLDSelector(genEdCons, selSLD, genInfo);
            if(selSLD.getHMI().screenProp.IsAutolinkMode())
                mainSLDSelector.SetSimpleWorkingMode();
        }

        /// <summary>
        /// Same as the SLDiagram overload, but it reads the autolink mode from the given HMI
        /// directly.
        /// </summary>
        public void CreateSLDiagramSelector(EditorConsola genEdCons, HMI pHMI, List<GeneralDef> genInfo)
        {
            mainSLDSelector = new SLDSelector(genEdCons, pHMI, genInfo);
            if (pHMI.screenProp.IsAutolinkMode())
                mainSLDSelector.SetSimpleWorkingMode();
        }

        /// <summary>
        /// Does nothing until a selector has been created.
        /// </summary>
        public void SLDiagramSetSelectedID(string selId)
        {
            if(mainSLDSelector != null)
                mainSLDSelector.SetSelectedIndex(selId);
        }

        /// <summary>
        /// Handles every selection change of the inner control, apart from the one made inside
        /// AddNewTabPage.
        /// </summary>
        private void mainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the control ends with no page selected, such as after a removal, the previous
            // page is reselected by ID.
            if (mainTabControl.SelectedPage == null)
            {
                if (PrevSelectedTabPage != null)
                    SetActivePageById(PrevSelectedTabPage.drawingPage.pageID);
            }
            else
            {
                // Reselecting the page already recorded as previous does nothing.
                if (mainTabControl.SelectedPage != PrevSelectedTabPage)
                {
                    if (_cbOnActivePage != null)
                        _cbOnActivePage();

                    UpdateTabControl(sender as ExtendedTabControl);
                    UpdatePrevSelectedItem(sender as ExtendedTabControl);

                    // The properties view is cleared before the tree view is told which leaf is
                    // now active.
                    Comm2PropertiesView.ClearPropertiesView();
                    switch (TipoDeBloque)
                    {
                        // For HMI pages, an SLD drawing reports its SVG's parent and any other
                        // drawing reports the SVG itself; Trend and Alarm pages report the SVG,
                        // and other block types send nothing.
                        case PrgDef.TipoDePagina.tipo_HMI:
                            if (mainTabControl.SelectedPage.drawingPage.Svg.IsSLD)
                                Comm2TreeView.SendActivedLeafMsg(mainTabControl.SelectedPage.drawingPage.Svg.Parent);
                            else
                                Comm2TreeView.SendActivedLeafMsg(mainTabControl.SelectedPage.drawingPage.Svg);
                            break;
                        case PrgDef.TipoDePagina.tipo_Trend:
                        case PrgDef.TipoDePagina.tipo_Alarma:
                            Comm2TreeView.SendActivedLeafMsg(mainTabControl.SelectedPage.drawingPage.Svg);
                            break;
                    }
                }
            }
        }
    }
}

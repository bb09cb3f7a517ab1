/*
 * Holds one editable page: a DrawingSurface canvas sized to the page minus its border, an
 * undo/redo object bound to that canvas, and links to the SVG page model and its owning HMI or
 * diagram. Most SVG-backed properties return an empty string or false while no SVG is assigned,
 * but pageFullID, hasLinkedPositions and isLinked2OtherPage read it without a check. Size changes
 * flow from SetSize into SetDrawingPageSize, which also resizes the parent tab page's border and
 * redraws its ruler and grid. Printing and bitmap export hide elements, render, then restore them
 * with ShowAllElements. After Clear, most members dereference nulls, so the page must not be used
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.IO;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.Infrastructure.DependencyInjection;
using BitmapEnc = System.Windows.Media.Imaging.BitmapEncoder;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Path = System.Windows.Shapes.Path;

namespace CYMEMEX.DrameNia.Editor
{
    public class DrawingPage
    {
        /// <summary>
        /// Canvas that holds every drawn element; it is created in the constructor with this page
        /// as its parent and set to null by Clear.
        /// </summary>
        private DrawingSurface _DrSurface;
        private DrawingSurface _Layer;
        private UnDoRedo _UnDoObject;
        /// <summary>
        /// Scratch value reused by the pageSize and drawingSize getters; each call overwrites it,
        /// and Size is a struct, so callers get a copy.
        /// </summary>
        private Size _PageSize;
        private pageBorder _DrBorder;

        /// <summary>
        /// Both lists are created empty in the constructor and emptied and nulled by Clear; nothing
        /// in this class adds entries to them.
        /// </summary>
        public List<FrameworkElement> hiddenElems;
        public List<string> hiddenPositions;
        private Brush _BackGroundColor;
        /// <summary>
        /// Alternate background shown by ToggleBackGroundColor; SetBackGroundColor keeps it White
        /// unless the main background is the shared White brush.
        /// </summary>
        private Brush _AltBackGroundColor;
        /// <summary>
        /// Grid step used by SetTop and SetLeft to snap coordinates; it starts from the container's
        /// DefaultStep.
        /// </summary>
        private double _xyStep;
        private bool _flgColorPage;
        private bool _Snap2Grid;
        private PrgDef.TipoDePagina _tipo_de_pagina;
        private string _PageSubType;
        private ICFModel _icfmodel = null;
        private HMI _hmi = null;
        private SVGGroup _diagram = null;
        private SVG _svg = null;
        private object _Tag;
        private Catalog _catalog;
        private ElemDibujo _cur_conector = null;
        private TabPage _parentTabPage;

        public Func<MouseEventArgs, bool> mouseMove = null;
        public Func<MouseWheelEventArgs, bool> mouseWheel = null;

        private bool _IsModified;

        #region Propiedaes

        public DrawingSurface drSurface
        {
            get
            {
                return _DrSurface;
            }
        }

        public object Tag
        {
            get
            {
                return _Tag;
            }

            set
            {
                _Tag = value;
            }
        }

        public TabPage parentTabPage
        {
            get
            {
                return _parentTabPage;
            }
        }

        public UnDoRedo undoObject
        {
            get
            {
                return _UnDoObject;
            }
        }

        public Size pageSize
        {
            get
            {
                // Adds the border thickness on each side to the surface; for example, an 800x600
                // surface with a 10-unit border all round gives 820x620. _DrBorder must be set,
                // which is no longer true after Clear.
                _PageSize.Width = _DrSurface.Width + _DrBorder.borderThickness.Left + _DrBorder.borderThickness.Right;
                _PageSize.Height = _DrSurface.Height + _DrBorder.borderThickness.Top + _DrBorder.borderThickness.Bottom;
                return _PageSize;
            }
        }

        public Size drawingSize
        {
            get
            {
                // Surface size only, border excluded; it shares the scratch _PageSize with
                // pageSize.
                _PageSize.Width = _DrSurface.Width;
                _PageSize.Height = _DrSurface.Height;
                return _PageSize;
            }
        }

        public double Step
        {
            get
            {
                return _xyStep;
            }
            set
            {
                _xyStep = value;
            }
        }

        public bool snap2Grid
        {
            get
            {
                return _Snap2Grid;
            }
            set
            {
                _Snap2Grid = value;
            }
        }

        public bool flgColor
        {
            get
            {
                return _flgColorPage;
            }
            set
            {
                _flgColorPage = value;
            }
        }

        public PrgDef.TipoDePagina pageType
        {
            get
            {
                return _tipo_de_pagina;
            }

            set
            {
                _tipo_de_pagina = value;
            }
        }

        public string pageSubType
        {
            get
            {
                return _PageSubType;
            }

            set
            {
                _PageSubType = value;
            }
        }

        /// <summary>
        /// While no SVG is assigned, the getter returns an empty string and the setter discards the
        /// value.
        /// </summary>
        public string pageName
        {
            get
            {
                if (_svg == null)
                    return "";
                return _svg.PageName;

            }
            set
            {
                if (_svg != null)
                    _svg.PageName = value;

            }
        }

        /// <summary>
        /// Reads the SVG's Id but writes its PageId, so a value set here is not necessarily what
        /// the getter returns.
        /// </summary>
        public string pageID
        {
            get
            {
                if (_svg == null)
                    return "";
                return Svg.Id;
            }
            set
            {
                if (_svg != null)
                    Svg.PageId = value;

            }
        }

        public string pageFullID
        {
            get
            {
                // Builds a dot-joined path from the owners down to the SVG: for an HMI "H1" whose
                // parent is IED "I1" and no diagram, with SVG Id "P3", the result is "I1.H1.P3".
                // _svg must be set, because the last step reads it without a check.
                string sPFullid = "";
                if (_hmi != null)
                {
                    if (_hmi.Parent is IED)
                        sPFullid += (_hmi.Parent as IED).Id + ".";
                    sPFullid += _hmi.Id + ".";

                }
                if (_diagram != null)
                {
                    if (_diagram.Parent is SLDsList)
                        sPFullid += (_diagram.Parent as SLDsList).Id + ".";
                    sPFullid += _diagram.ID + ".";

                }
                sPFullid += _svg.Id;

                return sPFullid;
            }

        }

        public string desc
        {
            set
            {
                if (_svg != null)
                    _svg.PageDesc = value;
            }
            get
            {
                if (_svg == null)
                    return "";
                return _svg.PageDesc;
            }
        }

        /// <summary>
        /// Write-only; there is no getter.
        /// </summary>
        public string vers
        {
            set
            {
                if (_svg != null)
                    Svg._Version = value;
            }
        }

        public bool isEnabled
        {
            get
            {
                if (_svg == null)
                    return false;
                return _svg.IsEnabled;
            }
            set
            {
                if (_svg != null)
                    Svg.IsEnabled = value;
            }
        }


        public bool isEditable
        {
            get
            {
                if (_svg == null)
                    return false;
                return CYMEMEX_Misc.IsEditable(_svg._userdata);
            }
        }

        public bool isResizable
        {
            get
            {
                if (_svg == null)
                    return false;
                return _svg.IsResizable;
            }
        }

        public bool isPosition
        {
            get
            {
                if (_svg == null)
                    return false;
                return _svg.IsPosition;
            }
        }

        public bool isSLD
        {
            get
            {
                if (_svg == null)
                    return false;
                return _svg.IsSLD;
            }
        }

        public bool isModified
        {
            get
            {
                return _IsModified;
            }
            set
            {
                // Setting the flag also forces a layout pass on the surface when one exists.
                _IsModified = value;
                if (drSurface != null)
                    drSurface.UpdateLayout();
            }
        }

        public bool hasBorder
        {
            get
            {
                // Reports false once Clear has nulled the border.
                if (_DrBorder == null)
                    return false;
                return _DrBorder.borderStat;
            }
        }

        public pageBorder border
        {
            get
            {
                return _DrBorder;
            }

            set
            {
                _DrBorder = value;
            }
        }

        public bool hasLinkedPositions
        {
            get
            {
                // Unlike the other SVG-backed properties, this one and isLinked2OtherPage require
                // Svg to be set.
                if (_svg.linkedPosList!=null && _svg.linkedPosList.Count > 0)
                    return true;
                return false;
            }
        }

        public bool isLinked2OtherPage
        {
            get
            {
                if (_svg.linkingPagesList != null && _svg.linkingPagesList.Count > 0)
                    return true;
                return false;
            }
        }

        public ICFModel IcfModel
        {
            get
            {
                return _icfmodel;
            }

            set
            {
                _icfmodel = value;
            }
        }

        public HMI Hmi
        {
            get
            {
                return _hmi;
            }
            set
            {
                _hmi = value;
            }
        }

        public SVGGroup SVGsGroup
        {
            get
            {
                return _diagram;
            }
            set
            {
                _diagram = value;
            }
        }

        public SVG Svg
        {
            get
            {
                return _svg;
            }
            // The value must be non-null: it is back-linked to this page through linkedDrPage.
            set
            {
                _svg = value;
                _svg.linkedDrPage = this;


            }
        }

        public int numberOfItems
        {
            get
            {
                int iCount = 0;
                // Counts only the children that GestionDibujos.IsItemSelectable accepts; other
                // children of the canvas are not counted.
                for (int i = 0; i < drSurface.Children.Count; i++)
                {
                    if (GestionDibujos.IsItemSelectable(drSurface.Children[i] as FrameworkElement))
                        iCount++;
                }
                return iCount;
            }
        }

        public Catalog catalog
        {
            get
            {
                return _catalog;
            }
            set
            {
                _catalog = value;
            }
        }

        public ElemDibujo cur_conector
        {
            get
            {
                return _cur_conector;
            }
            set
            {
                _cur_conector = value;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// The border must be non-null: its thickness is subtracted from PageSize, so a 1024x768
        /// page with a 2-unit border all round gives a 1020x764 surface. The page starts with a
        /// black background, a white alternate, the colour flag on and snapping off.
        /// </summary>
        public DrawingPage(TabPage parentTP, PrgDef.TipoDePagina tipo_de_pagina, string pageSubType, string PageName, Size PageSize, pageBorder border)
        {
            _parentTabPage = parentTP;
            _DrSurface = new DrawingSurface(this);
            _tipo_de_pagina = tipo_de_pagina;
            _PageSubType = pageSubType;

            #region inicializacion de dimensiones
            _DrSurface.Background = Brushes.Black;
            _DrSurface.Width = PageSize.Width - border.borderThickness.Left - border.borderThickness.Right;
            _DrSurface.Height = PageSize.Height - border.borderThickness.Top - border.borderThickness.Bottom;
            _DrSurface.AllowDrop = false;
            _DrSurface.ClipToBounds = true;
            _DrSurface.Name = "CYMEMEXCanvas";

            _PageSize = new Size();
            _DrBorder = border;
            _UnDoObject = new UnDoRedo();
            // The undo/redo object operates on this surface.
            _UnDoObject.Container = _DrSurface;
            #endregion

            #region Inicializacion de otros campos 
            pageName = PageName;

            _BackGroundColor = Brushes.Black;
            _AltBackGroundColor = Brushes.White;
            _flgColorPage = true;

            // omision Xstep y ystep, se inicializan igual       
            _xyStep = parentTP.homePagesContainer.DefaultStep;
            _Snap2Grid = false;
            #endregion
            mouseMove = null;
            mouseWheel = null;

            hiddenElems = new List<FrameworkElement>();
            hiddenPositions = new List<string>();
            
        }

        /// <summary>
        /// Clears and nulls each owned part in turn; each one is null-checked, so calling this
        /// twice does no harm.
        /// </summary>
        public void Clear()
        {
            if (_DrSurface != null)
            {
                _DrSurface.Clear();
                _DrSurface = null;
            }
            if (_Layer != null)
            {
                _Layer.Clear();
                _Layer = null;
            }
            if (_UnDoObject != null)
            {
                _UnDoObject.Clear();
                _UnDoObject = null;
            }

            _DrBorder = null;
            if (hiddenElems != null)
            {
                hiddenElems.Clear();
                hiddenElems = null;
            }
            if (hiddenPositions != null)
            {
                hiddenPositions.Clear();
                hiddenPositions = null;
            }
            _icfmodel = null;
            _hmi = null;
            _diagram = null;
            if (_svg != null)
            {
                _svg.Clear();
                _svg = null;
            }
            _Tag = null;
            if (_catalog != null)
            {
                _catalog.Clear();
                _catalog = null;
            }
        }

        public void RemoveLinkedPositions()
        {
            if (_svg != null && _svg.linkedPosList != null)
                _svg.linkedPosList.Clear();
        }
        /// <summary>
        /// Chooses what the properties view shows from the number of selected elements: none shows
        /// the current connector's node or clears the view, one shows the IED or data object behind
        /// it, and two or more clear the view.
        /// </summary>
        public void RefrescaProperties()
        {
            List<ElemDibujo> selElements = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(drSurface, selElements, true, GestionDibujos.IsItemSelected);
            int iSelectedCount = selElements.Count;
            TracerScreen.WriteLineTime("==========RefrescaProperties, selected={0}", iSelectedCount);
            switch (iSelectedCount)
            {
                case 0:
                    // With nothing selected, a current connector still keeps its connection node
                    // in the view.
                    if (cur_conector != null)
                        Comm2PropertiesView.OpenPropertiesView(cur_conector.comsConn.con_node);
                    else
                    {
                        TracerScreen.WriteLine("4-ClearPropertiesView");
                        Comm2PropertiesView.ClearPropertiesView();
                    }
                    break;
                case 1:
                    if (selElements[0].tipo_elem == Tool.IED)
                    {
                        // A selected IED with no IED data leaves the view unchanged: it is neither
                        // opened nor cleared.
                        if (selElements[0].comsConn.ied != null)
                            Comm2PropertiesView.OpenPropertiesView(selElements[0].comsConn.ied);
                    }
                    else if (selElements[0].isDataObject)
                    {
                        HMIDataObject dataObj = GetDataObject(selElements[0].elem);
                        Comm2PropertiesView.OpenPropertiesView(dataObj);
                    }
                    else
                    {
                        TracerScreen.WriteLine("5-ClearPropertiesView");
                        Comm2PropertiesView.ClearPropertiesView();
                    }
                    break;
                default:
                    TracerScreen.WriteLine("6-ClearPropertiesView");
                    Comm2PropertiesView.ClearPropertiesView();
                    break;
            }
       }

        /// <summary>
        /// Applies only to communications pages; the selected IEDs are handed to ConnectionMngr.
        /// </summary>
        public void UpdateIEDList()
        {
            if (pageType == PrgDef.TipoDePagina.tipo_Comms)
            {
                List<ElemDibujo> IEDsSel = GestionDibujos.GetIEDsSel(this);
                ConnectionMngr.SetSelectedIEDEvent(IEDsSel);
            }
        }

        public HMIDataObject GetDataObject(FrameworkElement fmElem )
        {
            return GestionDibujos.GetDataObject(fmElem);
        }

        /// <summary>
        /// Walks the children in order and returns the positionConf of the first selectable one
        /// that has it, or null when none does.
        /// </summary>
        public PositionElementInfo GetPositionElementInfo(string id)
        {
            for (int i = 0; i < _DrSurface.Children.Count; i++)
            {
                if (GestionDibujos.IsItemSelectable(_DrSurface.Children[i] as FrameworkElement))
                    if (((_DrSurface.Children[i] as FrameworkElement).Tag as ElemDibujo).positionConf!=null)
                    {
                        return ((_DrSurface.Children[i] as FrameworkElement).Tag as ElemDibujo).positionConf;
                    }
            }
            return null;
        }

        /// <summary>
        /// Moves selectable children whose top-left corner is more than 10 units past the right or
        /// bottom edge into slots that start at (10,30), are 40 apart across and have rows 30
        /// apart. On a 400x300 surface, an element at (500,40) goes to (10,30) and its attachments
        /// move by (-490,-10).
        /// </summary>
        public void ReallocateOutOfCanvasObjects()
        {
            int posX = 10;
            int posY = 30;
            int stepX = 40;
            int stepY = 30;

            for (int i = 0; i < _DrSurface.Children.Count; i++)
            {
                // The wrap test runs for every child, selectable or not: once x reaches the width
                // a new row starts, and past the height rows restart at 30, so slots can overlap.
                if (posX >= _DrSurface.Width)
                {
                    posX = 10;
                    posY += stepY;
                    if (posY >= _DrSurface.Height)
                        posY =30;
                }
                if (GestionDibujos.IsItemSelectable(_DrSurface.Children[i] as FrameworkElement))
                {
                    double x = Canvas.GetLeft(_DrSurface.Children[i]);
                    double y = Canvas.GetTop(_DrSurface.Children[i]);
                    if (x > _DrSurface.Width - 10 || y > _DrSurface.Height - 10)
                    {
                        Canvas.SetLeft(_DrSurface.Children[i], posX);
                        Canvas.SetTop(_DrSurface.Children[i], posY);
                        // The label, side image, indicator and selector move by the same offset so
                        // they keep their position relative to the element.
                        GestionDibujos.MoveLabelOffset((_DrSurface.Children[i] as FrameworkElement).Tag as ElemDibujo, posX - x, posY - y);
                        GestionDibujos.MoveSideImageOffset((_DrSurface.Children[i] as FrameworkElement).Tag as ElemDibujo, posX - x, posY - y);
                        GestionDibujos.MoveIndicatorOffset((_DrSurface.Children[i] as FrameworkElement).Tag as ElemDibujo, posX - x, posY - y);
                        SelectorMngr.MoveSelectorOffset((_DrSurface.Children[i] as FrameworkElement).Tag as ElemDibujo, posX - x, posY - y);
                        posX += stepX;
                    }
                }
            }
            _DrSurface.UpdateLayout();
        }

        /// <summary>
        /// The border is stored first because SetDrawingPageSize reads _DrBorder; a total of
        /// 820x620 with a 10-unit border all round leaves an 800x600 surface.
        /// </summary>
        public void SetSize(Size totalSize, pageBorder newBorder)
        {
            _DrBorder = newBorder;
            totalSize.Width -=  newBorder.borderThickness.Left + newBorder.borderThickness.Right;
            totalSize.Height -= newBorder.borderThickness.Top + newBorder.borderThickness.Bottom;
            SetDrawingPageSize(totalSize);
        }

        /// <summary>
        /// Sizes the surface, then makes the tab page's canvasBorder the surface plus the border,
        /// and offsets the surface inside it by the left and top thickness.
        /// </summary>
        public void SetDrawingPageSize(Size newSize)
        {
            _DrSurface.Height = newSize.Height;
            _DrSurface.Width = newSize.Width;

            this.parentTabPage.canvasBorder.Width= _DrSurface.Width+_DrBorder.borderThickness.Left+ _DrBorder.borderThickness.Right;
            this.parentTabPage.canvasBorder.Height = _DrSurface.Height + _DrBorder.borderThickness.Top + _DrBorder.borderThickness.Bottom;


            Canvas.SetLeft(_DrSurface, _DrBorder.borderThickness.Left);
            Canvas.SetTop(_DrSurface, _DrBorder.borderThickness.Top);

            // tenemos que reposicionar tanto la regla de la página como la cuadrícula
            if (parentTabPage.reglaPagina.IsShown())
            {
                // The ruler is hidden and shown again so that it is redrawn for the new width and
                // height.
                parentTabPage.reglaPagina.Hide();
                parentTabPage.reglaPagina.Show(_DrSurface.Width, _DrSurface.Height );
            }

            if (parentTabPage.grid.IsGrid())
                parentTabPage.grid.ReDrawGrid();
        }

        /// <summary>
        /// The White test compares references, so only the shared Brushes.White instance makes the
        /// alternate Black; any other brush, even another white one, leaves it White.
        /// </summary>
        public void SetBackGroundColor(Brush newColor)
        {
            _BackGroundColor = newColor;

            // En la siguiente operacion comprobaremos si el color de fondo de la pagina es el mismo que el de fondo de alternancia de color, si es asi cambiaremos el de
            // alternancia de color ( fondo que se utiliza cuando queremos ver parte de un SLD i changing backgorund)
            _AltBackGroundColor = Brushes.White;
            if (_BackGroundColor == Brushes.White)
                _AltBackGroundColor = Brushes.Black;

            drSurface.Background = _BackGroundColor;
            parentTabPage.AdjustBorderColor();
        }

        /// <summary>
        /// Swaps the surface between the main and alternate backgrounds. If both have the same
        /// colour text, the alternate is first flipped between White and Black so the toggle still
        /// shows a change. With main Black and alternate White, one call shows White and the next
        /// shows Black again.
        /// </summary>
        public void ToggleBackGroundColor()
        {
            // el color de fondo actual pasa a ser el de toggle y el de toggle pasa a ser el de fondo
            if (_AltBackGroundColor.ToString() == _BackGroundColor.ToString())
            {
                // si el color de fondo de la pagina es el mismo que el de alternancia, cambiamos el de
                // alternancia de color ( fondo que se utiliza cuando queremos ver parte de un SLD i changing backgorund)
                if (_AltBackGroundColor == Brushes.White)
                    _AltBackGroundColor = Brushes.Black;
                else
                    _AltBackGroundColor = Brushes.White;
            }

            // ahora cambiamos el color de fondo al actual de toggle
            if (_DrSurface.Background != _AltBackGroundColor)
                _DrSurface.Background = _AltBackGroundColor;
            else
                _DrSurface.Background = _BackGroundColor;

            // The tab page border colour is updated after each change of background.
            parentTabPage.AdjustBorderColor();

        }

        /// <summary>
        /// Paints the stroke of lines, rectangles, ellipses, paths, polygons and polylines silver,
        /// and extended text silver; AnyGraphFigure and every other element keep their colours.
        /// </summary>
        public void SetMonochrome()
        {
            int i = 0;

            while (i < drSurface.Children.Count)
            {
                FrameworkElement auxElem = drSurface.Children[i] as FrameworkElement;

                if (auxElem is Line)
                {
                    Line myLine = auxElem as Line;
                    myLine.Stroke = Brushes.Silver;

                }
                else if (auxElem is Rectangle)
                {
                    Rectangle myRectangle = auxElem as Rectangle;
                    myRectangle.Stroke = Brushes.Silver;
                }
                else if (auxElem is Ellipse)
                {
                    Ellipse myEllipse = auxElem as Ellipse;
                    myEllipse.Stroke = Brushes.Silver;
                }
                else if (auxElem is Path)
                {
                    Path myPath = auxElem as Path;
                    myPath.Stroke = Brushes.Silver;
                }
                else if (auxElem is Polygon)
                {
                    Polygon myPolygon = auxElem as Polygon;
                    myPolygon.Stroke = Brushes.Silver;
                }
                else if (auxElem is Polyline)
                {
                    Polyline myPolyLine = auxElem as Polyline;
                    myPolyLine.Stroke = Brushes.Silver;
                }
                else if (auxElem is ExtendedTextBlock)
                {
                    ExtendedTextBlock myExtText = auxElem as ExtendedTextBlock;
                    myExtText.Foreground = Brushes.Silver;
                }
                else if (auxElem is AnyGraphFigure)
                {
                    AnyGraphFigure myAnyFigure = auxElem as AnyGraphFigure;
                }
                else
                {

                }
                i++;
            }
        }

        /// <summary>
        /// Always snaps to the Step grid through Adjust2Step, whatever snap2Grid is set to; SetLeft
        /// does the same.
        /// </summary>
        public void SetTop(UIElement element, double posY)
        {
            posY = CYMEMEX_Utils.Adjust2Step(posY, Step);
            Canvas.SetTop(element, posY);

        }

        public void SetLeft(UIElement element, double posX)
        {
            posX = CYMEMEX_Utils.Adjust2Step(posX, Step);
            Canvas.SetLeft(element, posX);                 
        }

        /// <summary>
        /// Only HMI pages with an HMI assigned yield a screen definition; every other case returns
        /// null.
        /// </summary>
        public ScreenDef ObtenPageDef()
        {
            switch (pageType)
            {
                case PrgDef.TipoDePagina.tipo_HMI:
                    if (_hmi != null)
                        return _hmi.screenProp;
                    break;

                default:
                    break;
            }
            return null;
        }

        public void ResetCursor()
        {
            _DrSurface.Cursor = Cursors.Arrow;

        }
        /// <summary>
        /// A null cursor is ignored and the current one is kept.
        /// </summary>
        public void SetCursor2Drawing(Cursor cursor)
        {
            if (cursor != null)
                _DrSurface.Cursor = cursor;
        }
        public void SetCursor2Drawing()
        {
            _DrSurface.Cursor = Cursors.Cross;
        }
        public void SetCursor2Dragging()
        {
            _DrSurface.Cursor = Cursors.Hand;
        }
        public void SetCursor2Moving()
        {
            _DrSurface.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Accessory elements are hidden whatever the option. Data objects, and any warning
        /// indicator of theirs that is in use, are hidden for All or Data; other elements are
        /// hidden for All or NoData.
        /// </summary>
        public void HideElements(PrgDef.HideOpts flgHideElems, bool flgMono = false)
        {

            int i = 0;
            List<Line> hLines = new List<Line>();

            while (i < drSurface.Children.Count)
            {
                FrameworkElement auxElem = drSurface.Children[i] as FrameworkElement;
                

                if (CYMEMEX_Misc.IsAccesory(auxElem))
                {
                    auxElem.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (GestionDibujos.IsDataObject(auxElem))
                    {
                        if ((flgHideElems == PrgDef.HideOpts.All) || (flgHideElems == PrgDef.HideOpts.Data))
                        {
                            ElemDibujo elemData = GestionDibujos.GetElemDibujo(auxElem);
                            auxElem.Visibility = Visibility.Hidden;

                            if (elemData.warningIndic != null && elemData.warningIndic.inUse)
                                elemData.warningIndic.Visibility = Visibility.Hidden;
                        }
                    }
                    else if ((flgHideElems == PrgDef.HideOpts.All) || (flgHideElems == PrgDef.HideOpts.NoData))
                        auxElem.Visibility = Visibility.Hidden;

                    // In mono mode, line and path strokes are recoloured with the mask colour on
                    // every non-accessory element, whether it was hidden or not.
                    if (flgMono)
                    {
                        // con el siguiente if convierto líneas, path, etc... de la regla a color solo válido impresion a color i/o b/n
                        if (auxElem is Line)
                        {
                            (auxElem as Line).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString(Constants.colorMask);
                            (auxElem as Line).UpdateLayout();

                        }
                        else if (auxElem is Path)
                        {
                            (auxElem as Path).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString(Constants.colorMask);
                            (auxElem as Path).UpdateLayout();
                        }
                        else
                        {
                            // si el elemento es una imagen svg, no es necesario cambiar el color
                        }
                    }
                    else
                    {
                        // si se trata de un dibujo pero no tenemos seleccionado modo b/n, no editaremos colores
                    }

                }

                i++;

            }

        }

        public void HideDataElements()
        {
            HideElements(PrgDef.HideOpts.Data);

        }
        public void HideDataElements(bool flgMono)
        {
            HideElements(PrgDef.HideOpts.Data, flgMono);

        }
        public void HideNoDataElements()
        {
            HideElements(PrgDef.HideOpts.NoData);

        }

        /// <summary>
        /// Makes every hidden child visible again, whatever hid it, except rulers when rulerOn is
        /// false and warning indicators when WarningOn is false. In mono mode, line and path
        /// strokes on every child are set to opaque black.
        /// </summary>
        public void ShowAllElements(bool rulerOn, bool WarningOn, bool flgMono = false)
        {
            // todos los objetos del tipo elemento de datos, wattimetro, voltimetro, ... que tienen la propiedad
            // visible a false vuelven a visible, excepto la regla,...
            for (int i = 0; i < drSurface.Children.Count; i++)
            {
                if (drSurface.Children[i].Visibility == Visibility.Hidden)
                {
                    // comprobamos que el elemento no es una regla de la página que estaba oculta, ya que no es de interés
                    // para mostrar en la impresión
                    if ((CYMEMEX_Misc.IsRuler(drSurface.Children[i] as FrameworkElement) && (!rulerOn)))
                        continue;

                    if ((drSurface.Children[i] is WarningIndicator && (!WarningOn)))
                        continue;

                    drSurface.Children[i].Visibility = Visibility.Visible;
                }
                // con el siguiente if convierto líneas, path, etc... de la regla a color solo válido impresion a color i/o b/n
                if (flgMono)
                {
                    if (drSurface.Children[i] is Line)
                    {
                        (drSurface.Children[i] as Line).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString("#FF000000");
                    }
                    else if (drSurface.Children[i] is Path)
                    {
                        (drSurface.Children[i] as Path).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString("#FF000000");
                    }
                    else
                    {
                        // no relacionado
                    }
                }
                else
                {
                    // no es uan imagen  que se espera sea monocromatica por que cumple logica CYMEMEX, no se cambian colores
                }
            }

        }

        /// <summary>
        /// Writes the page's static content to a BMP named after pageFullID in the temporary images
        /// folder, after hiding data elements. It returns an empty string when nothing visible is
        /// left except an AnyGraphFigure named "BackGround". Visibility is restored in every case
        /// before returning.
        /// </summary>
        public string SaveStaticData2BMP(bool rulerIsOn, bool warningIsOn, bool flgMono)
        {
            string path = GlobalVariables.IToolTempImagesFolderPath + pageFullID + Constants.lowerBMPFileDotExtension;

            HideDataElements(flgMono);

            int i = 0;
            int y = 0;
            foreach (FrameworkElement auxElem in drSurface.Children)
            {
                if (auxElem.Visibility == Visibility.Visible)
                {
                    if (!((auxElem is AnyGraphFigure) && (auxElem.Name == "BackGround")))
                        i++;
                    
                    if (auxElem is ExtendedTextBlock)
                    {
                        // Text in the Terminus font is switched to WPF's Display formatting mode
                        // for the bitmap, and it keeps that mode after the export.
                        if ((auxElem as ExtendedTextBlock).FontFamily.Source.Contains("Terminus"))
                        {
                            TextOptions.SetTextFormattingMode((auxElem as ExtendedTextBlock), TextFormattingMode.Display);
                        }
                    }
                }
                else
                    y++;
            }
            // mirarmos si hay algo que no sea un dato y por tanto ocultable, por si la hoja esta vacia
            // si en una hoja tenemos solo un grupo de datos que se ocultan, la imagen se queda vacia
            // y eso no nos interesa para un amano multipage
            if (i > 0)
                CYMEMEX_ImgMngr.CanvasToBitmapFile(drSurface, path, flgMono);
            else
                path = string.Empty;

            // The restore runs after rendering, so the bitmap excludes data elements while the
            // canvas on screen shows them again.
            ShowAllElements(rulerIsOn, warningIsOn, flgMono);

            return path;
        }


        #endregion
    }
}

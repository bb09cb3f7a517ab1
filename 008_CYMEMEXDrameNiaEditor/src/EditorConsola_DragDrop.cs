/*
 * Lets the user drag catalog figures onto the active page's drawing surface, and creates HMI data
 * objects together with the figures that represent them on the canvas. DragEnter builds a preview
 * AnyGraphFigure wrapped in an ElemDibujo, keeps it in elemArrastrando, adds it to the surface and
 * sets Canvas_State to Dragging. DragOver moves the preview and clamps or grows the page;
 * DragLeave removes it when the pointer is outside the surface or viewport; Drop records it, plus
 * any linked copies on position pages, in the page's undo object and returns to Idle. These
 * handlers share Canvas_State, elemArrastrando and posMouse, so they rely on WPF raising Enter,
 * Over, then Leave or Drop in that order. Menu-driven creation runs cbCreateDataObjElement, then
 * CreateAndRepresentDataObjectByStereotype, then BuildHMIDataObjectAvatar, while GetDefinedRep,
 * TestLinkDataObject2Element and CreateFirstRep choose and check the kind of figure that
 * represents a data object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using static Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
        #region Drag & Drop Events. Commands 



        #region Functions


        #region Events
        /// <summary>
        /// Inicia el Dragging de la Imagen / elemento, que es soltado en el GridCanvas principal (drSurface) y creado programaticamente con los datos del drag & Drop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void drSurface_DragEnter(object sender, DragEventArgs e)
        {
            TracerScreen.WriteLine("drSurface_DragEnter");
            // Only drags carrying "catalogElementFormat" data are handled; any other payload falls
            // through unhandled and no preview is created.
            if (e.Data.GetDataPresent("catalogElementFormat"))
            {

                // In Dragging a preview already exists, so a repeated DragEnter (for example after
                // crossing a child element) must not add a second one; Configuring blocks catalog
                // drops entirely.
                if (Canvas_State == CanvasState.Dragging || Canvas_State == CanvasState.Configuring) return;
                // The source must be the DrawingSurface itself or a direct child of one; any other
                // source resets the state to Idle and marks the event handled, so no preview is
                // built.
                if (!(e.Source is DrawingSurface) && !((e.Source is FrameworkElement) && (((e.Source as FrameworkElement).Parent is DrawingSurface))))
                {
                    Canvas_State = CanvasState.Idle;
                    e.Handled = true;
                    return;
                }
                // posMouse is a shared field that the status bar reads, so it is refreshed here
                // and again on every DragOver.
                System.Windows.Point posRelativeMouse = e.GetPosition(superBlockPagesList.ActiveBlockPage.ActivePage.drSurface);
                posMouse.X = posRelativeMouse.X; posMouse.Y = posRelativeMouse.Y;
                statView.UpdatePosAtStatus(posMouse);
                AnyFigure anyFig = e.Data.GetData("catalogElementFormat") as AnyFigure;
                // The figure is built from the dragged AnyFigure with the surface background, the
                // block page's first stroke colour from its available-colour list, and the page's
                // monochrome flag.
                FrameworkElement draggedControl = new AnyGraphFigure(anyFig, superBlockPagesList.ActiveBlockPage.ActivePage.drSurface.Background, CYMEMEX_HMI_Converters.GetBrushFromString(superBlockPagesList.ActiveBlockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0)), superBlockPagesList.ActiveBlockPage.IsMonoChrome);
                // elemArrastrando keeps the preview alive for DragOver, DragLeave and Drop; the
                // Tag set below points the WPF element back to this wrapper.
                elemArrastrando = new ElemDibujo(this, Tool.grafico, draggedControl);
                elemArrastrando.elem.ToolTip = anyFig.ID;
                elemArrastrando.elem.Name = anyFig.ID;
                elemArrastrando.elem.Tag = elemArrastrando;
                // The preview is added to the live surface at the pointer position and raised to a
                // high Z index, so it is visible above existing figures while dragging.
                GetActivePage().drSurface.Children.Add(elemArrastrando.elem);
                GetActivePage().SetLeft(elemArrastrando.elem, posRelativeMouse.X);
                GetActivePage().SetTop(elemArrastrando.elem, posRelativeMouse.Y);
                GetActivePage().drSurface.SetAtHighZIndex(elemArrastrando.elem);
                AnyGraphFigure anyGraphSVG = elemArrastrando.elem as AnyGraphFigure;
                // Scale comes from the page definition for this page subtype; with no definition
                // it stays 1.0. It is copied into escala so the wrapper and the figure agree.
                ScreenDef screenDef = GetActivePage().ObtenPageDef();
                if (screenDef == null) anyGraphSVG.Scale = 1.0;
                else anyGraphSVG.Scale = screenDef.GetPageDefImageScale(GetActivePage().pageSubType);
                elemArrastrando.escala = anyGraphSVG.Scale;
                anyGraphSVG.InvalidateVisual();
                CustomizeFrameworkElementAccesories(GetActivePage().pageType, anyGraphSVG);
                // The page is flagged as modified already on enter, before any drop takes place.
                GetActivePage().isModified = true;
                // Switching to Dragging is what enables DragOver and Drop, and it makes later
                // DragEnter calls return early.
                Canvas_State = CanvasState.Dragging;
                e.Handled = true;
            }
        }//Func: drSurface_DragEnter    

        /// <summary>
        /// esta funcion sropr¡una especie de Pintado del elemento durante el Dragging sobre el GridCanvas principal (drSurface). 
        /// Movera el elemento, que se creó en el Drag&Drop de la drSurface_DragEnter, a la zona de Dragging que el usuario vaya moviendo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void drSurface_DragOver(object sender, DragEventArgs e)
        {
            TracerScreen.WriteLine("drSurface_DragOver");
            if (e.Data.GetDataPresent("catalogElementFormat"))
            {
                // Movement happens only while a preview exists; in every other state DragOver does
                // nothing.
                if (Canvas_State == CanvasState.Dragging)
                {
                    System.Windows.Point posMoveMouse = new System.Windows.Point(0, 0);
                    // Pointer position is resolved three ways. Over the surface or one of its
                    // direct children it is relative to the active surface. Over an AnyGraphFigure
                    // whose parent is a DrawingSurface it is relative to that parent. Anywhere
                    // else the event is left unhandled and the preview stays where it was.
                    if (e.Source is DrawingSurface || ((e.Source is FrameworkElement) && ((e.Source as FrameworkElement).Parent is DrawingSurface)))
                    {
                        posMoveMouse = e.GetPosition(superBlockPagesList.ActiveBlockPage.ActivePage.drSurface);
                    }
                    else
                        if (e.Source is AnyGraphFigure)
                        {
                            if ((e.Source as AnyGraphFigure).Parent is DrawingSurface)
                                posMoveMouse = e.GetPosition((e.Source as AnyGraphFigure).Parent as DrawingSurface);
                            else
                                return;
                        }
                        else
                        {
                            return;
                        }
                    // Negative coordinates are clamped to 0, so the preview never moves past the
                    // top or left edge.
                    if (posMoveMouse.X < 0) posMoveMouse.X = 0; if (posMoveMouse.Y < 0) posMoveMouse.Y = 0;
                    // Right edge: if the element would extend past the drawing width, expandable
                    // pages grow by the element's width and refresh grid and ruler. Other pages
                    // clamp X instead. Example: width 800, element 100 wide, pointer X 750 gives X
                    // 700 when not expandable, or a new width of 900 with X 750.
                    if (posMoveMouse.X > GetActivePage().drawingSize.Width - elemArrastrando.elem.ActualWidth)
                    {
                        if (superBlockPagesList.ActiveBlockPage.IsExpandable)
                        {
                            System.Windows.Size sz1 = GetActivePage().drawingSize; sz1.Width += elemArrastrando.elem.ActualWidth;
                            GetActivePage().SetDrawingPageSize(sz1);
                            superBlockPagesList.ActiveBlockPage.UpdateGridAndRuler();
                        }
                        else
                            posMoveMouse.X = GetActivePage().drawingSize.Width - elemArrastrando.elem.ActualWidth;
                    }
                    // Bottom edge follows the same rule with height. Each DragOver that lands past
                    // the edge grows an expandable page again by the element's height.
                    if (posMoveMouse.Y > GetActivePage().drawingSize.Height - elemArrastrando.elem.ActualHeight)
                    {
                        if (superBlockPagesList.ActiveBlockPage.IsExpandable)
                        {
                            System.Windows.Size sz2 = GetActivePage().drawingSize; sz2.Height += elemArrastrando.elem.ActualHeight;
                            GetActivePage().SetDrawingPageSize(sz2);
                            superBlockPagesList.ActiveBlockPage.UpdateGridAndRuler();
                        }
                        else
                            posMoveMouse.Y = GetActivePage().drawingSize.Height - elemArrastrando.elem.ActualHeight;
                    }
                    // The status bar shows the clamped position, not the raw pointer position.
                    posMouse.X = posMoveMouse.X; posMouse.Y = posMoveMouse.Y;
                    statView.UpdatePosAtStatus(posMouse);
                    GetActivePage().SetLeft(elemArrastrando.elem, posMoveMouse.X);
                    GetActivePage().SetTop(elemArrastrando.elem, posMoveMouse.Y);
                    e.Handled = true;
                }
            }
        }//Func: drSurface_DragOver


        /// <summary>
        /// resets the mouse position shown at the status bar when a catalog element leaves the drawing surface
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void drSurface_DragLeave(object sender, DragEventArgs e)
        {
            TracerScreen.WriteLine("drSurface_DragLeave");
            if (e.Data.GetDataPresent("catalogElementFormat"))
            {
                // The event is marked handled whether or not the preview is removed.
                e.Handled = true;
                // When the pointer really leaves the surface, or the visible part of it in the
                // page's scroll viewer, the dragged preview is removed and the canvas returns to
                // Idle; a later DragEnter creates a new preview.
                System.Windows.Point posLeaveMouse = e.GetPosition(GetActivePage().drSurface);
                ScrollViewer leaveViewer = GetActivePage().parentTabPage.drawingViewer;
                System.Windows.Point posLeaveViewer = e.GetPosition(leaveViewer);
                // The bounds use >= on the far edges, so a point exactly on the edge counts as
                // outside. Example: ViewportWidth 600 and posLeaveViewer.X 600 removes the
                // preview.
                if (Canvas_State == CanvasState.Dragging && elemArrastrando != null &&
                    (posLeaveMouse.X < 0 || posLeaveMouse.Y < 0 || posLeaveMouse.X >= GetActivePage().drSurface.ActualWidth || posLeaveMouse.Y >= GetActivePage().drSurface.ActualHeight ||
                     posLeaveViewer.X < 0 || posLeaveViewer.Y < 0 || posLeaveViewer.X >= leaveViewer.ViewportWidth || posLeaveViewer.Y >= leaveViewer.ViewportHeight))
                {
                    // elemArrastrando is not cleared here. Idle makes DragOver and Drop ignore it,
                    // and the next DragEnter replaces it.
                    GetActivePage().drSurface.Children.Remove(elemArrastrando.elem);
                    Canvas_State = CanvasState.Idle;
                }
                // -1,-1 marks "pointer not over the surface" for the status bar.
                posMouse.X = -1; posMouse.Y = -1;
                // The -1,-1 position is published even when the preview is kept because the
                // pointer only moved onto a child.
                statView.UpdatePosAtStatus(posMouse);
            }
        }



        /// <summary>
        /// este funcion se ejecutará cuandi el usuario haya soltado el elemento arrastrado sobre el GridCanvas principal (drSurface).
        /// El elemento inicialmente creado en el Drag&Drop se registra en el Undo/Redo de la pagina
        /// </summary>
        /// 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void drSurface_Drop(object sender, DragEventArgs e)
        {
            // Drop complete, set state to idle
            TracerScreen.WriteLine("drSurface_Drop");
            List<ElemDibujo> listElemsLinked2SLD = null;
            // A drop while Configuring is ignored without touching the state.
            if (Canvas_State == CanvasState.Configuring) return;
            // If DragLeave already reset the state to Idle, the drop records nothing, because the
            // preview was removed from the surface.
            if (Canvas_State == CanvasState.Dragging && e.Data.GetDataPresent("catalogElementFormat"))
            {
                System.Windows.Point posRelativeMouse = e.GetPosition(superBlockPagesList.ActiveBlockPage.ActivePage.drSurface);
                // On position pages the dropped figure gets PositionElementInfo, and PosMngr
                // inserts linked copies on related pages at the drop point. The returned list may
                // be null.
                if (GetActivePage().isPosition)
                {
                    elemArrastrando.positionConf = new PositionElementInfo(GetActivePage().Svg, elemArrastrando);
                    listElemsLinked2SLD = PosMngr.InsertElementAtLinkedSLDs(this, GetActivePage(), elemArrastrando, null, posRelativeMouse);
                }
                // i lives outside the loop, so after the loop it equals the number of linked
                // copies and the dropped element gets the next index. Example: two copies get 1
                // and 2 and the element gets 3; with no copies the element gets 1.
                int i = 0;
                if (listElemsLinked2SLD != null)
                {
                    for (i = 0; i < listElemsLinked2SLD.Count; i++)
                        GetActivePage().undoObject.InsertInUnDoRedoForInsert(listElemsLinked2SLD[i].elem, i + 1, false, false);
                }
                GetActivePage().undoObject.InsertInUnDoRedoForInsert(elemArrastrando.elem, i + 1, false, false);
                // The element itself is not moved at drop; it stays where the last DragOver placed
                // it, and posRelativeMouse is used only for the linked copies.
                Canvas_State = CanvasState.Idle;

            }
        }//Func: drSurface_Drop 
        #endregion end Drag Drop Events

        #region Operations and Handlers

        private BasicRep GetDefinedRep(Attrib attr)
        {
            // Forwards the attribute's bType and Name to the string overload.
            return GetDefinedRep(attr.bType, attr.Name);
        }

        /// <summary>
        /// Name is checked first and type second, both case-insensitively, and image is the
        /// fallback. The results are therefore always text, color, svg or image. Example: name
        /// "colorrep" gives color whatever the type; type "tImage" or an unknown type gives image.
        /// </summary>
        private BasicRep GetDefinedRep(string type, string name)
        {
            // search the most appropiate kind of representation for a HMI Data Object
            if (!string.IsNullOrEmpty(name))
            {
                // Priority 1: by name
                if (string.Compare(name, "AnalogDecimals", true) == 0)     // Format ######.######
                    return BasicRep.text;    // user will populate the box with a name of exisging attribute not readonly
                if (string.Compare(name, "ColorRep", true) == 0)      // Format r.g.b
                    return BasicRep.color;
                if (string.Compare(name, "SVG", true) == 0)
                    return BasicRep.svg;
            }
            if (!string.IsNullOrEmpty(type))
            {
                // Priority 2: by type
                if (string.Compare(type, "tImage", true) == 0)
                    return BasicRep.image;
                // Compares only the first "VisString".Length characters, so "VisString" and any
                // longer type starting with it map to text, while a shorter string does not match.
                if (string.Compare(type, 0, "VisString", 0, "VisString".Length, true) == 0) // Starts with
                    return BasicRep.text;
            }
            return BasicRep.image; // The default is the image
        }

        /// <summary>
        /// This handler is shared by all HMIDataObjects create procedures except by dragging from catalog
        /// Use #Stereotype by context. Besides for buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCreateDataObjElement(object sender, RoutedEventArgs e)
        {
            // Tag has the selected Stereotype
            MenuItem mItem = sender as MenuItem;
            // The menu item's Tag must carry the HMIDataObjectDef. CommandParameter carries an
            // optional pattern figure; when it is not a FrameworkElement, defRep stays null and no
            // compatibility test is made.
            HMIDataObjectDef dataObjDef = mItem.Tag as HMIDataObjectDef;
            DrawingPage drPage = GetActivePage();
            FrameworkElement defRep = null;
            // CommandParamter has a pattern representation if exist
            if (mItem.CommandParameter is FrameworkElement)
                defRep = mItem.CommandParameter as FrameworkElement;
            // The tDummy comparison ignores case, while the tBUTTON prefix check below is
            // case-sensitive.
            if (string.Compare(dataObjDef.Stereotype, "tDummy", true) == 0)
                return;
            // Button stereotypes ask for confirmation first.
            // CreateAndRepresentDataObjectByStereotype registers no undo step for them, which is
            // what the warning text refers to.
            if (dataObjDef.Stereotype.StartsWith("tBUTTON"))
            {
                MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show(Traduccion("CannotUndoMsg") + " " + Constants.NewLineLineFeedString + Traduccion("WantToContinue"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (messageBoxResult != MessageBoxResult.Yes)
                    return;
            }
            // The insertion point is the shared ptRightClickMouse field. A null result covers both
            // a failed creation and a failed link test, and both are logged with the stereotype
            // and the pattern's figure type.
            object objAmount = CreateAndRepresentDataObjectByStereotype(dataObjDef, drPage, ptRightClickMouse, defRep);
            if (objAmount == null)
            {
                // NOTE: Este error es capturado previamente
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.UnExpected,
                   "Object cannot be created (stereotype= <" + dataObjDef.Stereotype + "> vs <" + GestionDibujos.GetTipo(defRep).ToString() + ">");
            }
        }


        private ElemDibujo CreateAndRepresentDataObjectByStereotype(HMIDataObjectDef dataObjDef, DrawingPage drpage, System.Windows.Point insertionPoint, FrameworkElement defRep)
        {
            // The data object is created inside the page's Svg model first; if creation returns
            // null, no figure is built.
            HMIDataObject dataObject = HMIDataObjMngr.CreateDataObject(dataObjDef.Stereotype, drpage.Svg, null, null);
            if (dataObject == null) return null;
            // When a pattern figure is given it must suit the object's representation attribute.
            // Otherwise the object just added is removed from the Svg again, so no orphan is left
            // behind, and null is returned.
            if (defRep != null) // for dragging from catalog
                if (!TestLinkDataObject2Element(defRep, HMIDataObjMngr.GetRepresentationAttrib(dataObject)))
                {
                    HMIDataObjMngr.RemoveHDOFromSvg(dataObject, drpage.Svg);// el menu opcion no se borra automaticamente
                    return null;
                }
            // Clearing the selection first means the new figure becomes the only selected item
            // when AddItem2SelectionGroup runs below.
            RemoveAllSelections(drpage);
            // A default coordinate above -1 replaces the click position on that axis. Example:
            // defaultX 40 puts the object at X 40 wherever the user clicked, while -1 keeps the
            // click X.
            if (dataObjDef.defaultX > -1)
                insertionPoint.X = dataObjDef.defaultX;
            if (dataObjDef.defaultY > -1)
                insertionPoint.Y = dataObjDef.defaultY;
            ElemDibujo elemDrawn = BuildHMIDataObjectAvatar(drpage, dataObject, defRep, insertionPoint);
            ColorMngr.ModifyBackColorIfNecesary(elemDrawn);
            // Each axis is snapped separately, using a step taken from the figure and the block
            // page's SettingRanges together with the page's own Step.
            double step = CYMEMEX_Utils.GetFrameworkStepX(elemDrawn.elem, superBlockPagesList.ActiveBlockPage.SettingRanges);
            insertionPoint.X = CYMEMEX_Utils.Adjust2Step(insertionPoint.X, step, drpage.Step);
            step = CYMEMEX_Utils.GetFrameworkStepY(elemDrawn.elem, superBlockPagesList.ActiveBlockPage.SettingRanges);
            insertionPoint.Y = CYMEMEX_Utils.Adjust2Step(insertionPoint.Y, step, drpage.Step);
            Canvas.SetLeft(elemDrawn.elem, insertionPoint.X);
            Canvas.SetTop(elemDrawn.elem, insertionPoint.Y);
            // The Z index comes from the data object, not from the figure's position in the
            // surface's child list.
            Canvas.SetZIndex(elemDrawn.elem, HMIDataObjMngr.GetZIndex(elemDrawn.dataObject));
            // for position it is necesary to duplicate elem in sinopticos
            List<ElemDibujo> listElemsLinked2SLD = null;
            // On position pages the element is duplicated into the linked pages at the same
            // snapped insertion point.
            if (drpage.Svg.IsPosition)
            {
                listElemsLinked2SLD = PosMngr.InsertElementAtLinkedSLDs(this, drpage, elemDrawn, dataObjDef, insertionPoint);
            }
            AddItem2SelectionGroup(drpage.drSurface, elemDrawn.elem, Canvas.GetLeft(elemDrawn.elem), Canvas.GetTop(elemDrawn.elem));
            // previous insert to call MassAccesoriesManagement
            drpage.isModified = true;
            // Both z-order calls pass toUndoRedo: false, so they add no undo steps; the only undo
            // records are the insert entries made below.
            SendElement2Back(drpage, elemDrawn.elem, 0, toUndoRedo: false);
            BringElement2Front(drpage, elemDrawn.elem, 0, toUndoRedo: false);
            // Button data objects get no undo entry at all. Others use the same numbering as Drop:
            // linked copies first, then the element at count+1.
            if (!elemDrawn.isDataObject || !elemDrawn.dataObject.Stereotype.StartsWith("tBUTTON"))
            {
                int k = 0;
                if (listElemsLinked2SLD != null)
                {
                    for (k = 0; k < listElemsLinked2SLD.Count; k++)
                        drpage.undoObject.InsertInUnDoRedoForInsert(listElemsLinked2SLD[k].elem, k + 1, false, false);
                }
                drpage.undoObject.InsertInUnDoRedoForInsert(elemDrawn.elem, k + 1, false, false);
            }
            // The properties view opens on the new data object so the user can edit it at once.
            Comm2PropertiesView.OpenPropertiesView(dataObject);
            return elemDrawn;
        }

        /// <summary>
        /// The order of steps matters. The figure is created and linked both ways (dataObject and
        /// linkedElemDib), then added to the canvas, then laid out so ActualWidth and ActualHeight
        /// are valid. Only then are bindings and accessories built; passing createBindings false
        /// skips the bindings.
        /// </summary>
        public ElemDibujo BuildHMIDataObjectAvatar(DrawingPage drPage, HMIDataObject dataObj, FrameworkElement defRep,
                                                                System.Windows.Point posPoint, bool createBindings = true)
        {
            ElemDibujo elemDib = CreateElementAvatar(drPage, dataObj, defRep, posPoint);
            elemDib.dataObject = dataObj;
            elemDib.homeSVG = drPage.Svg;
            dataObj.linkedElemDib = elemDib;
            AddFirstRep2Canvas(drPage, elemDib, drPage.drSurface, posPoint);
            drPage.drSurface.UpdateLayout(); // 'DoEvents':actualiza tamaño actual, para el siguiente AddElementRep2Canvas
            if (createBindings)
                CreateElementAvatarBindings(dataObj, elemDib, false);
            BuildHMIObjectAccesories(drPage, dataObj, elemDib);
            return elemDib;
        }

        public void BuildHMIObjectAccesories(DrawingPage drPage, HMIDataObject dataObj, ElemDibujo elemDib)
        {
            // With a null data object no label, warning indicator or side flag is built; only the
            // position info and page-type customisation apply.
            if (dataObj != null)
            {
                // The links are set again here so this method also works when called on its own,
                // outside BuildHMIDataObjectAvatar.
                elemDib.dataObject = dataObj;
                elemDib.homeSVG = drPage.Svg;
                CreateElementLabel(drPage, elemDib, dataObj);
                CreateElementWarningIndicator(drPage, elemDib, dataObj);
                CreateElementSideImageFlag(drPage, elemDib, dataObj);
            }
            // On position pages the PositionElementInfo is built from homeSVG. When dataObj is
            // null, that is whatever homeSVG already held.
            if (drPage.isPosition)
                elemDib.positionConf = new PositionElementInfo(elemDib.homeSVG, elemDib);
            CustomizeFrameworkElementAccesories(drPage.pageType, elemDib.elem);
        }

        /// <summary>
        /// This function could be called by PropertyChanged events or by itself when needed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataObj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only HMIDataObject senders with PropertyName "updateView" trigger a rebind; every
            // other notification is ignored.
            if (sender is HMIDataObject)
                if (e.PropertyName == "updateView")
                {
                    string bType = null;
                    string attribName = null;
                    // The representation attribute may be null or not an Attrib; in those cases
                    // bType and attribName stay null and CreateBinding2 receives nulls.
                    var attribObj = HMIDataObjMngr.GetRepresentationAttrib(sender as HMIDataObject);
                    if (attribObj != null)
                        if (attribObj is Attrib)
                        {
                            bType = (attribObj as Attrib).bType;
                            attribName = (attribObj as Attrib).Name;
                        }
                    CreateBinding2(sender as HMIDataObject, attribObj, (sender as HMIDataObject).linkedElemDib as ElemDibujo, bType, attribName);
                    // All bound controls are updated
                }

        }
        /// <summary>
        /// Intenta dar de alta la asociacion. Si falla notifica y acaba la operacion
        /// (Ej: alta de un punto con un rect)
        /// Este metodo se presenta por simetria con el de 3.x CmovTag
        /// </summary>
        /// <param name="elemDib"></param>
        /// <param name="attrbRep"></param>
        /// <returns></returns>
        public bool LinkDataObject2Element(FrameworkElement elemDib, Attrib attrbRep)
        {
            // The attribute value is read as a string so the image manager can rewrite the
            // reference in place through ref.
            string value = attrbRep.Value.ToString();
            // SVG or graphic figures accept the svg or image representation, and the reference is
            // rewritten with the figure's ID. When a switch finds no matching case, control falls
            // through to the next type check and finally to the invalid-link message.
            if (GestionDibujos.EsDeTipo(elemDib, Tool.unSVG) || GestionDibujos.EsDeTipo(elemDib, Tool.grafico))
                switch (GetDefinedRep(attrbRep))
                {
                    case BasicRep.svg:
                    case BasicRep.image: // svg can be linked to image
                        CYMEMEX_ImgMngr.UpdateSVGReference(ref value, (elemDib as AnyGraphFigure).ID);
                        // The new value is written back only when ValKind is not "RO". With "RO" a
                        // warning is shown, yet the link still counts as successful and true is
                        // returned.
                        if (attrbRep.ValKind != "RO")
                        {
                            attrbRep.Value = value;
                            return true;
                        }
                        else
                        {
                            MessageBoxResult msgResult = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Traduccion("MsgHMIDataObjectHasPredefinedImage"), "",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            return true;
                        }
                }
            // Image elements accept only the image representation; the reference is rewritten from
            // the image's Source string.
            if (GestionDibujos.EsDeTipo(elemDib, Tool.unaImagen))
                switch (GetDefinedRep(attrbRep))
                {
                    case BasicRep.image:
                        CYMEMEX_ImgMngr.UpdateImageReference(ref value, (elemDib as System.Windows.Controls.Image).Source.ToString());
                        if (attrbRep.ValKind != "RO")
                        {
                            attrbRep.Value = value;
                            return true;
                        }
                        else
                        {
                            MessageBoxResult msgResult = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Traduccion("MsgHMIDataObjectHasPredefinedImage"), "",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            return true;
                        }
                }
            // Text elements accept the text representation and copy the text into the attribute.
            // With "RO" they return false and show no message.
            if (GestionDibujos.EsDeTipo(elemDib, Tool.unTexto))
                switch (GetDefinedRep(attrbRep))
                {
                    case BasicRep.text:
                        if (attrbRep.ValKind != "RO")
                        {
                            attrbRep.Value = (elemDib as ExtendedTextBlock).Text;
                            return true;
                        }
                        else
                            return false;
                }
            // Any other pairing of element type and representation warns the user and returns
            // false.
            MessageBoxResult msgResult2 = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Traduccion("MsgLinkNotValid"), "",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Checks the same element-to-representation pairs as LinkDataObject2Element but changes
        /// nothing. It also accepts rectangle and ellipse figures when the representation matches.
        /// </summary>
        public bool TestLinkDataObject2Element(FrameworkElement elemDib, object objAttrRep)
        {
            // if the check is null there is no problem to link a neutral antity
            if (elemDib == null) return true;
            // A null representation, or one that is not an Attrib, goes straight to the warning
            // and false.
            if (objAttrRep != null)
                if (objAttrRep is Attrib)
                {
                    if (GestionDibujos.EsDeTipo(elemDib, Tool.unSVG) || GestionDibujos.EsDeTipo(elemDib, Tool.grafico))
                        switch (GetDefinedRep(objAttrRep as Attrib))
                        {
                            case BasicRep.svg:
                                return true;
                            case BasicRep.image:
                                return true;
                        }
                    if (GestionDibujos.EsDeTipo(elemDib, Tool.unaImagen))
                        switch (GetDefinedRep(objAttrRep as Attrib))
                        {
                            case BasicRep.image:
                                return true;
                        }
                    if (GestionDibujos.EsDeTipo(elemDib, Tool.unTexto))
                        switch (GetDefinedRep(objAttrRep as Attrib))
                        {
                            case BasicRep.text:
                                return true;
                        }
                    if (GestionDibujos.EsDeTipo(elemDib, Tool.unRectangulo))
                        switch (GetDefinedRep(objAttrRep as Attrib))
                        {
                            case BasicRep.rectangle:
                                return true;
                        }
                    if (GestionDibujos.EsDeTipo(elemDib, Tool.unaElipse))
                        switch (GetDefinedRep(objAttrRep as Attrib))
                        {
                            case BasicRep.ellipse:
                                return true;
                        }
                }
            MessageBoxResult msgResult = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Traduccion("MsgLinkNotValid"), "",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }


        private ElemDibujo CreateFirstRep(DrawingPage drPage, BasicRep repType)
        {
            // Passes a null data object, so the colour size stays at its default and the text
            // formatting branch that requires a null data object can apply.
            return CreateFirstRep(drPage, repType, null);
        }

        /// <summary>
        /// A Rep is a Figure/Symbol that represents a HMIDataObject
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="repType"></param>
        /// <returns></returns>
        private ElemDibujo CreateFirstRep(DrawingPage drPage, BasicRep repType, HMIDataObject hmido)
        {
            ElemDibujo elemDib;
            // svg and image break out of the switch and get the default image at the end; each
            // other case returns its own figure.
            switch (repType)
            {
                case BasicRep.text:
                    // Text starts with the placeholder "DATAOBJ". The font defaults set below (15,
                    // Normal, scale 1) are overwritten through ref by the page's SVG font
                    // settings.
                    ExtendedTextBlock textBlock = new ExtendedTextBlock();
                    textBlock.Text = "DATAOBJ";
                    elemDib = new ElemDibujo(this, Tool.unTexto, textBlock);
                    elemDib.mainEditor.UpdateExtendedTextBlockWithSelections(textBlock);
                    double fontSize = 15;
                    FontFamily fontFamily = null;
                    double scaleX = 1, scaleY = 1;
                    FontWeight fontWeight = FontWeights.Normal;
                    SVGManager.GetFontFamilyAndSizeForSVGPage(drPage.Svg, ref fontFamily, ref fontSize, ref scaleX, ref scaleY, ref fontWeight);
                    if(drPage.Svg.IsGeneral)
                    {
                        // On general pages the font scale is applied to the element's scale.
                        GestionDibujos.UpdateScale(elemDib, scaleX, scaleY, false); // for general pages other DO's are affected as well
                    }
                    textBlock.FontFamily = fontFamily;
                    textBlock.FontSize = fontSize;
                    textBlock.FontWeight = fontWeight;
                    textBlock.TextDecorations = null;
                    // Special case for Terminus font : white will be thick                 
                    IED iedrel = drPage.Svg.getIED();
                    // The font check requires a relay IED whose ModelFamily is longer than 2
                    // characters and whose text from index 2 equals "F", so exactly three
                    // characters with an F third. Example: "ABF" matches, "ABFX" does not.
                    if (fontFamily.Source.Contains("Terminus (TTF) for Windows") &&
                        DataOperators.IsRelay(iedrel) && iedrel.ModelFamily.Length > 2 && iedrel.ModelFamily.Substring(2) == "F")
                    {
                        textBlock.FontWeight = FontWeights.Normal;
                        // Display text formatting is applied only when no data object is passed,
                        // which is the case for the overload that passes null.
                        if (hmido == null) // allow express changes in Properties View with boldness difference
                        { // Terminus fi atm only after first implant in Terminus files
                            TextOptions.SetTextFormattingMode(textBlock, TextFormattingMode.Display);
                        }
                    }
                    return elemDib;
                case BasicRep.rectangle:
                    // Rectangle representation: a 100 by 100 unfilled frame with a 3-unit stroke
                    // in the library's frame colour.
                    Rectangle rectangle = new Rectangle();
                    double size = 100;
                    rectangle.Height = rectangle.Width = size;
                    rectangle.Stroke = Cymemex.Common.ResourceLibrary.Constants.FrameDefColor;
                    rectangle.Fill = null;
                    rectangle.StrokeThickness = 3;
                    elemDib = new ElemDibujo(this, Tool.unRectangulo, rectangle);
                    return elemDib;
                case BasicRep.ellipse:
                    // Ellipse representation: a 100 by 100 circle filled with its own stroke
                    // colour.
                    Ellipse ellipse = new Ellipse();
                    ellipse.Height = ellipse.Width = size = 100;
                    ellipse.Stroke = Cymemex.Common.ResourceLibrary.Constants.EllipseDefColor;
                    ellipse.Fill = ellipse.Stroke;
                    ellipse.StrokeThickness = 1;
                    elemDib = new ElemDibujo(this, Tool.unaElipse, ellipse);
                    return elemDib;
                case BasicRep.color:
                    rectangle = new Rectangle();
                    // The colour square defaults to 24. With a data object, it is parsed from the
                    // "Position" attribute on position pages or from the "SLD" attribute on other
                    // pages.
                    int sizew = 24;
                    if (hmido != null)
                    {
                        if (drPage.isPosition)
                        {
                            var x = HMIDataObjMngr.GetAttribValueByName(hmido, "Position");
                            if (x != null)
                                CYMEMEX_HMI_Parse.GetInt(x, ref sizew);
                        }
                        else
                        {
                            var x = HMIDataObjMngr.GetAttribValueByName(hmido, "SLD");
                            if (x != null)
                                CYMEMEX_HMI_Parse.GetInt(x, ref sizew);
                        }
                    }
                    rectangle.Height = rectangle.Width = size = sizew;
                    // transparent does not work, we need a real color
                    rectangle.Stroke = System.Windows.Media.Brushes.Blue;
                    rectangle.Fill = System.Windows.Media.Brushes.Blue;
                    rectangle.StrokeThickness = 0;
                    elemDib = new ElemDibujo(this, Tool.unRectangulo, rectangle);
                    return elemDib;
                case BasicRep.barra:
                    // The barra figure runs from (0,0) to (200,0) in yellow, 8 thick on position
                    // pages and 4 thick elsewhere.
                    Line vertLine = new Line();
                    vertLine.Y2 = vertLine.Y1 = vertLine.X1 = size = 0;
                    vertLine.X2 = 200;
                    vertLine.Fill = System.Windows.Media.Brushes.Yellow;
                    vertLine.Stroke = System.Windows.Media.Brushes.Yellow;
                    if (drPage.isPosition)
                        vertLine.StrokeThickness = 8;
                    else
                        vertLine.StrokeThickness = 4;
                    elemDib = new ElemDibujo(this, Tool.unaLinea, vertLine);
                    return elemDib;
                case BasicRep.line:
                    // The line figure runs from (0,0) to (0,200) in yellow, 6 thick on position
                    // pages and 3 thick elsewhere.
                    Line horizLine = new Line();
                    horizLine.X2 = horizLine.Y1 = horizLine.X1 = size = 0;
                    horizLine.Y2 = 200;
                    horizLine.Fill = System.Windows.Media.Brushes.Yellow;
                    horizLine.Stroke = System.Windows.Media.Brushes.Yellow;
                    if (drPage.isPosition)
                        horizLine.StrokeThickness = 6;
                    else
                        horizLine.StrokeThickness = 3;
                    elemDib = new ElemDibujo(this, Tool.unaLinea, horizLine);
                    return elemDib;
                case BasicRep.svg:
                    break;
                case BasicRep.buttonSLD:
                    // PassButton2Page builds its own figure; the ElemDibujo is read back from its
                    // Tag with an as cast.
                    PassButton2Page pbn02 = new PassButton2Page(this, drPage, Constants.BotonPasoA.botonSld);
                    return pbn02.Tag as ElemDibujo;
                case BasicRep.buttonLED:
                    PassButton2Page pbn03 = new PassButton2Page(this, drPage, Constants.BotonPasoA.botonBloq);
                    return pbn03.Tag as ElemDibujo;
                case BasicRep.buttonPOS:
                    PassButton2Page pbn04 = new PassButton2Page(this, drPage, Constants.BotonPasoA.botonPos);
                    return pbn04.Tag as ElemDibujo;
                case BasicRep.image:
                    break;
            }
            // Default Representation
            Image img = CreateImageFromFile(new Uri(@"pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/DataObj.png"));
            img.Stretch = Stretch.Uniform;
            elemDib = new ElemDibujo(this, Tool.unaImagen, img);
            return elemDib;
        }
        #endregion
        #endregion Operations
        #endregion Drag & Drop Events. Commands 
    }
}

/*
 * Handles mouse release, movement, wheel and double-click events on the editor's drawing canvas by
 * driving a state machine held in Canvas_State. Mouse moves reach OnMouseMoveAppManager, which
 * forwards them through the page's mouseMove delegate (chosen by page type in
 * SetMouseMovementsFunctions) to cbCYMEMEX_MouseMoveAppManager. That handler clamps the position
 * to the page and updates the ruler and status bar. While the left button is held, it draws,
 * rubber-bands, drags glyphs, moves selections or relocates labels. The left-button-up handler
 * finishes the operation in progress, records undo entries where needed and releases mouse
 * capture, and fields such as ptStartMouseElMoving, offsetReal, prevMouseMovement,
 * glifoArrastrando and fmElUsing carry the drag state between these calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using System.Windows.Markup;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using Cymemex.Comon.XMLLibrary;
using ConfigToolCommons;

namespace CYMEMEX.DrameNia.Editor
{
    /******************************************************************************************
    *  class	EditorConsola
    *******************************************************************************************/
  public partial class EditorConsola : UserControl
    {
        /// <summary>
        /// ¡OJO! SI SE TOCA AQUI, ACTUALIZAR EN EDITORCONSOLA.DRAW
        /// </summary>
        /// <param name="args"></param>
        private void cbCYMEMEX_MouseLeftButtonUpAtCanvas(object sender, RoutedEventArgs args)
        {
            TracerScreen.WriteLineTime("cbCYMEMEX_MouseLeftButtonUpAtCanvas");
            // In the Configuring state the release is ignored entirely: no state change, no
            // capture release and no focus recovery.
            if (Canvas_State == CanvasState.Configuring)
                return;
            // The container is fetched before the switch so that it can receive keyboard focus
            // once the release has been handled.
            ScrollViewer frameworkElement = superBlockPagesList.ActiveBlockPage.ActiveContainer;
            ElemDibujo elvuelta;
            ElementLabel elemLabel;
            Point sPoint;
            // sPoint is the filtered mouse position relative to the active page, and every branch
            // below uses it: as the end of a drawing, for comparison with the rubber-band start,
            // or to look for a connector.
            CYMEMEX_Mouse.GetMouseFilteredPosition(superBlockPagesList.ActiveBlockPage.ActivePage, out sPoint);
            switch (Canvas_State)
            {
                case CanvasState.Drawing:
                    // The element being drawn is completed at the release point, and the page is
                    // flagged as modified so the change counts as unsaved.
                    StopDrawingElement(sPoint);
                    Canvas_State = CanvasState.Idle;
                    GetActivePage().isModified = true;
                    break;
                case CanvasState.MultiSelecting:
                    // punto el mismo? Entonces que sólo su ha clicada el ratón: no queremos nada seleccionado
                    if (sPoint.X == ptMultipleSelectionInitPoint.X || sPoint.Y == ptMultipleSelectionInitPoint.Y)
                    {
                        // A release counted as a plain click removes the rubber-band square and
                        // clears every selection instead of selecting anything.
                        RemoveSelectionSquare(GetActivePage());
                        RemoveAllSelections(GetActivePage(), false);
                    }
                    else
                    {
                        // Holding either Ctrl key keeps the existing selection and adds the marked
                        // items to it; without Ctrl the old selection is replaced.
                        bool flgRemOldSel = !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl);
                        AddMultipleItems2SelectionGroup(GetActivePage(), PrgDef.select.Marked, "", false, flgRemOldSel);
                    }

                    // Both rubber-band outcomes return the canvas to Idle.
                    Canvas_State = CanvasState.Idle;
                    break;
                // Este caso es porque mientras estaba "Idle" se pulso el botón: indica que se ha seleccionado un elemento
                case CanvasState.Idle:
                // A press and release without a drag ends here; if a connector lies under the
                // release point, it is passed to GestionaCursorConector.
                case CanvasState.Selecting:
                    Canvas_State = CanvasState.Idle;
                    bool flgBelowCursor = false;
                    ElemDibujo conector = ObtenConectorDebajo(GetActivePage().drSurface, sPoint, ref flgBelowCursor);
                    if (conector != null)
                    {
                        TracerScreen.WriteLine("2-GestionaCursorConector");
                        GestionaCursorConector(conector);
                    }
                    break;
                case CanvasState.Moving:
                    // During the drag, cbCYMEMEX_MouseMoveAppManager moved the selections step by
                    // step with MoveAllSelections; UpdateAllSelectionsPosition is called once,
                    // when the button is released.
                    UpdateAllSelectionsPosition(GetActivePage());
                    Canvas_State = CanvasState.Idle;
                    GetActivePage().isModified = true;
                    break;
                case CanvasState.MovingGlifo:
                    Canvas_State = CanvasState.Idle;
                    //
                    // hay líneas que se simplifican al moverlas
                    //
                    elvuelta = glifoArrastrando.e_d;
                    // Only LINEB and POLYLINE elements are checked for simplification. When a path
                    // is simplified, its glyphs are removed, recreated and repositioned so that
                    // they match the new path.
                    if (elvuelta.tipo_elem == Tool.LINEB || elvuelta.tipo_elem == Tool.POLYLINE)
                    {
                        Path pth = elvuelta.elem as Path;
                        if (CYMEMEX_Misc.EsPathSimplificable(pth))
                        {
                            CYMEMEX_Misc.SimplificaPath(pth);
                            GlifosMisc.QuitaGlifos(elvuelta.elem);
                            GlifosMisc.CreaGlifosElemento(elvuelta.elem);
                            GlifosMisc.PosicionaGlifos(elvuelta);
                        }
                    }
                    // FinMovingGlifo runs for every glyph drag, whether or not the path was
                    // simplified.
                    glifoArrastrando.FinMovingGlifo(GetActivePage());
                    GetActivePage().isModified = true;
                    break;
                case CanvasState.RelocatingLabel:
                    elemLabel = fmElUsing as ElementLabel;
                    // The undo entry pairs the label's position from before the drag,
                    // ptInitLabelPosition, with its current Canvas position, so undo can put it
                    // back.
                    GetActivePage().undoObject.InsertInUnDoRedoForMoveLabel(ptInitLabelPosition,
                                        new Point(Canvas.GetLeft(elemLabel), Canvas.GetTop(elemLabel)), elemLabel.eDib, 1);
                    elemArrastrando = null;
                    Canvas_State = CanvasState.Idle;
                    GetActivePage().isModified = true;
                    break;
            }
            // Capture may have been taken when the drag started; it is released whatever the state
            // was, after the switch.
            if (superBlockPagesList.ActiveBlockPage.ActivePage.drSurface.IsMouseCaptured)
            {
                // The flag is raised while capture is released so that any mouse-move raised
                // during the release is ignored by cbCYMEMEX_MouseMoveAppManager.
                ignora_mouse_move = true;
                superBlockPagesList.ActiveBlockPage.ActivePage.drSurface.ReleaseMouseCapture();
                ignora_mouse_move = false;
            }
            /*************************************************************************
             * Para que recupere el foco y poder hacer CTRL+Z
             * 
             *************************************************************************/
            TracerScreen.WriteLineTime("cbCYMEMEX_MouseLeftButtonUpAtCanvas recupera foco!");
            // Only HMI pages get focus returned to the container fetched before the switch.
            if (superBlockPagesList.ActiveBlockPage.ActivePage.pageType == PrgDef.TipoDePagina.tipo_HMI)
            {
                TracerScreen.WriteLineTime("cbCYMEMEX_MouseLeftButtonUpAtCanvas recupera foco!");
                bool res = frameworkElement.Focus();
                if (!res)
                    System.Windows.MessageBox.Show("res==false??!!");
            }
        }

        public void SetMouseMovementsFunctions(DrawingPage dPage)
        {
            // HMI and SLD pages get the app-manager move and wheel handlers. SVG and RBG pages get
            // null delegates, so OnMouseMoveAppManager and OnMouseWheelAppManager forward nothing
            // for them. Any other page type is reported as a developer error, and its delegates
            // are left as they were.
            switch (dPage.pageType)
            {
                case PrgDef.TipoDePagina.tipo_HMI:
                case PrgDef.TipoDePagina.tipo_SLD:
                    dPage.mouseMove = cbCYMEMEX_MouseMoveAppManager;
                    dPage.mouseWheel = cbCYMEMEX_MouseWheelAppManager;
                    break;
                case PrgDef.TipoDePagina.tipo_SVG:
                case PrgDef.TipoDePagina.tipo_RBG:
                    dPage.mouseMove = null;
                    dPage.mouseWheel = null;
                    break;
                default:
                    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR,
                        CentralConsoleAndErrorManager.ErrorDetails.DEVELOPER,
                            "Page type " + dPage.pageType.ToString() + " not found", null);
                    break;
            }
        }

        public void OnMouseWheelAppManager(MouseWheelEventArgs args)
        {
            // The wheel event is forwarded only when the page has a wheel delegate; the delegate's
            // bool result is discarded.
            if (GetActivePage().mouseWheel != null)
                GetActivePage().mouseWheel(args);
        }

        public void OnMouseMoveAppManager(MouseEventArgs args)
        {
            // Mouse moves are dropped until there is a block list, an active block page and an
            // active page within it.
            if (superBlockPagesList == null)
                return;
            if (superBlockPagesList.ActiveBlockPage == null)
                return;
            if (!superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
                return;

            // Si se despliega el combo de colores no pasamos los eventos de ratón
            if (ColorBordeCBox.IsDropDownOpen || ColorFondoCBox.IsDropDownOpen || ColorPageBackGroundCBox.IsDropDownOpen)
                return;

            // para quitar los combos de colores si se hace clic fuera de su zona de influencia
            if ((flgContextMenu || flgColorComboBox) || flgScaleFigComboBox)
            {
                // The first mouse move after a context menu or one of the combo boxes was used
                // clears all three flags and is not forwarded to the page handler.
                flgScaleFigComboBox = flgColorComboBox = flgContextMenu = false;
            }
            else
            {
                // While configuring, mouse moves are not forwarded to the page.
                if (Canvas_State == CanvasState.Configuring)
                    return;
                // Any exception from the page handler is reported as a developer error, with its
                // message and stack trace, instead of propagating into the WPF event loop.
                try
                {
                    if (GetActivePage().mouseMove != null)
                        GetActivePage().mouseMove(args);
                }
                catch (Exception e)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnMouseMoveAppManager - Exception : " +
                                    e.Message + "\r\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// The wheel handler only writes a trace line and reports the event as handled.
        /// </summary>
        public bool cbCYMEMEX_MouseWheelAppManager(MouseWheelEventArgs args)
        {
            TracerScreen.WriteLine("cbCYMEMEX_MouseWheelAppManager()");
            return true;
        }

        public bool cbCYMEMEX_MouseMoveAppManager(MouseEventArgs args)
        {
            // ignora_mouse_move is true only while the button-up handler is calling
            // ReleaseMouseCapture.
            if (ignora_mouse_move)
                return false;   // para que no le de más vueltas, aunque todavía en el drSurface, fuera de la página

            // flgInSide becomes false as soon as any coordinate has to be clamped to the page
            // bounds.
            bool flgInSide = true;    // el ratón estará dentro del canvas

            try
            {
                // para mostrar la posición del cursor en la Status bar
                Point rel2CanvasPoint = args.GetPosition(superBlockPagesList.ActiveBlockPage.ActivePage.drSurface);

                // acotar a página / Canvas, porque el IsMouseCapture en Move no parece hacerlo
                if (rel2CanvasPoint.X < 0)
                { rel2CanvasPoint.X = 0; flgInSide = false; }
                // Each coordinate is clamped to the range from 0 to the page's drawingSize. For
                // example, with a width of 800 an X of 830 becomes 800, and the point is marked as
                // outside.
                if (rel2CanvasPoint.X > GetActivePage().drawingSize.Width)
                {
                    rel2CanvasPoint.X = GetActivePage().drawingSize.Width;
                    flgInSide = false;
                }

                if (rel2CanvasPoint.Y < 0)
                { rel2CanvasPoint.Y = 0; flgInSide = false; }
                if (rel2CanvasPoint.Y > GetActivePage().drawingSize.Height)
                { rel2CanvasPoint.Y = GetActivePage().drawingSize.Height; flgInSide = false; }

                // The ruler marker and status bar are updated only while the pointer is inside the
                // page or the surface holds capture. The status bar receives posMouse, which here
                // still holds the position from the previous event.
                if (flgInSide || superBlockPagesList.ActiveBlockPage.ActivePage.drSurface.IsMouseCaptured)
                {
                    superBlockPagesList.ActiveBlockPage.ActivePageRuler.SetMarker(rel2CanvasPoint);
                    statView.UpdatePosAtStatus(posMouse);
                }

                // The pointer shape is chosen from the clamped position and from whether the left
                // button is down; posMouse is updated afterwards for the next event.
                SetMousePointer(rel2CanvasPoint, (args.LeftButton == MouseButtonState.Pressed));
                posMouse.X = rel2CanvasPoint.X;
                posMouse.Y = rel2CanvasPoint.Y;

                // Every state action below requires the left button to be held; a plain hover only
                // updates the pointer, ruler and status bar.
                if (args.LeftButton == MouseButtonState.Pressed)
                {
                    switch (Canvas_State)
                    {
                        case CanvasState.Drawing:
                            // The point passed to the drawing routine is snapped to the page's
                            // grid Step on both axes.
                            Point cpoint = new Point(CYMEMEX_Utils.Adjust2Step(rel2CanvasPoint.X, GetActivePage().Step),
                                                     CYMEMEX_Utils.Adjust2Step(rel2CanvasPoint.Y, GetActivePage().Step));
                            DrawElementAtPosition(cpoint);
                            break;
                        case CanvasState.MultiSelecting:
                            // The rubber-band square spans from the press point to the clamped
                            // current point.
                            DrawSelectionSquare(ptMultipleSelectionInitPoint, rel2CanvasPoint);
                            break;
                        case CanvasState.SelectingGlifo:
                            // está pulsado el botón y hemos seleccionado un glifo
                            // cuidado, no vamos por potenciales decimales, forzamos la salida si no hay cambio
                            Point offsetGlifo = new Point(rel2CanvasPoint.X - ptStartMouseElMoving.X,
                                                          rel2CanvasPoint.Y - ptStartMouseElMoving.Y);
                            // The offset is compared before snapping. A zero offset returns false
                            // and leaves the state as SelectingGlifo, so the glyph drag starts
                            // only on a real movement.
                            if (offsetGlifo.X == 0 && offsetGlifo.Y == 0)
                                return false;
                            offsetGlifo.X = CYMEMEX_Utils.Adjust2Step(offsetGlifo.X, GetActivePage().Step);
                            offsetGlifo.Y = CYMEMEX_Utils.Adjust2Step(offsetGlifo.Y, GetActivePage().Step);
                            TracerScreen.WriteLine("A");
                            // InicMovingGlifo gets the snapped offset. When it returns true, the
                            // element's glyphs are rebuilt and glifoArrastrando is pointed at an
                            // entry of the new glyph list: a corner index of 0 becomes 2 and then
                            // 2*2+1 = 5.
                            bool flgstate = glifoArrastrando.InicMovingGlifo(offsetGlifo);
                            if (flgstate)
                            {
                                TracerScreen.WriteLine("B");
                                int ind_esquina = GlifosMisc.DameIndiceEsquinaGlifo(glifoArrastrando);
                                TracerScreen.WriteLine("ind_esquina={0}", ind_esquina);
                                ElemDibujo el_d = glifoArrastrando.e_d;
                                GlifosMisc.QuitaGlifos(el_d.elem);      // provoca que glifos = null!!!
                                GlifosMisc.CreaGlifosElemento(el_d.elem);
                                GlifosMisc.PosicionaGlifos(el_d);
                                ind_esquina += 2;   // arriba al medio, +1 a la derecha, q se sobreentiende al haberle añadido, +1 abajo
                                int ind2 = ind_esquina * 2 + 1;
                                TracerScreen.WriteLine("indice_absoluto={0}", ind2);
                                TracerScreen.WriteLine("glifos.Count={0}", el_d.glifos.Count);
                                glifoArrastrando = el_d.glifos[ind2];
                                // cuidado como pone los índices de los glifos una vez creados!! (tiene que ver con el track_id)
                            }
                            // The state becomes MovingGlifo whether or not the glyphs were
                            // rebuilt.
                            Canvas_State = CanvasState.MovingGlifo;
                            break;
                        case CanvasState.MovingGlifo:
                            // The current point is snapped before the offset is taken, and
                            // ptStartMouseElMoving is then moved to the snapped point, so each
                            // call passes only the change since the previous event. For example,
                            // start (100,100) and snapped point (110,100) give offset (10,0), and
                            // the start becomes (110,100).
                            rel2CanvasPoint.X = CYMEMEX_Utils.Adjust2Step(rel2CanvasPoint.X, GetActivePage().Step);
                            rel2CanvasPoint.Y = CYMEMEX_Utils.Adjust2Step(rel2CanvasPoint.Y, GetActivePage().Step);
                            Point offset = new Point(rel2CanvasPoint.X - ptStartMouseElMoving.X,
                                                     rel2CanvasPoint.Y - ptStartMouseElMoving.Y);
                            Point offsetDelta = glifoArrastrando.GestionaDesplazamiento(offset);
                            ptStartMouseElMoving.X = rel2CanvasPoint.X;
                            ptStartMouseElMoving.Y = rel2CanvasPoint.Y;
                            ElemDibujo elvuelta = glifoArrastrando.e_d;
                            // actualizar el posicion cursor status
                            double w, h;
                            // Width is NaN when the element has no explicit size, so the rendered
                            // ActualWidth and ActualHeight are used. During a glyph drag the
                            // status bar shows the element's size, not the cursor position.
                            if (double.IsNaN(elvuelta.elem.Width))
                            {
                                w = elvuelta.elem.ActualWidth;
                                h = elvuelta.elem.ActualHeight;
                            }
                            else
                            {
                                w = elvuelta.elem.Width;
                                h = elvuelta.elem.Height;
                            }
                            Point mspos = new Point(w, h);
                            statView.UpdatePosAtStatus(mspos);
                            break;
                        case CanvasState.Selecting:
                            // The first move with the button held turns a selection into a move.
                            // offsetReal and prevMouseMovement are reset and nothing is moved in
                            // this event.
                            Canvas_State = CanvasState.Moving;
                            offsetReal = new Point(0.0, 0.0);
                            prevMouseMovement = new Point(rel2CanvasPoint.X, rel2CanvasPoint.Y);
                            break;
                        case CanvasState.Moving:
                            Point offset2 = new Point(rel2CanvasPoint.X - ptStartMouseElMoving.X, rel2CanvasPoint.Y - ptStartMouseElMoving.Y);
                            int i;
                            const int max_attempts = 2;
                            // On each axis the requested offset is dropped when the
                            // integer-truncated mouse travel since the last successful move is no
                            // larger than the last applied offset. For example,
                            // prevMouseMovement.X 100, current X 103 and offsetReal.X 5 give 3 ≤
                            // 5, so offset2.X becomes 0; if both axes are zero, the method returns
                            // without moving.
                            if (Math.Abs((int)rel2CanvasPoint.X - (int)prevMouseMovement.X) <= Math.Abs((int)offsetReal.X))
                                offset2.X = 0.0;
                            if (Math.Abs((int)rel2CanvasPoint.Y - (int)prevMouseMovement.Y) <= Math.Abs((int)offsetReal.Y))
                                offset2.Y = 0.0;
                            if (offset2.X == 0 && offset2.Y == 0)
                                return true;
                            /**********************************************************
                             * 
                             * Si al mover el ratón podemos mover todas las selecciones,
                             * o no hay errores o son errores de expansión,
                             * así que actualizo en esos casos la última posición.
                             * Reintento hasta max_attempts si sólo error de expanción
                             * y se consigue expandir-
                             * 
                             * Este bucle se podría aprovechar también cuando el mov.
                             * se hace con cursores, pero como la filosofía del
                             * handling de los errores es diferente, no lo haré.
                             * Por ejemplo, si se está acotado en un límite y se pasa cursor,
                             * no quiero que se redimensione, e tenía que forzar a tener
                             * que llegar al límite para permitir la expansión.
                             * 
                             *********************************************************/
                            DrawingPage activePage = GetActivePage();
                            for (i = 0; i < max_attempts; i++)
                            {
                                // MoveAllSelections returns a list of position errors and writes
                                // the offset it actually applied into offsetReal. On NoError, the
                                // reference points advance by that applied offset, not by the
                                // requested one.
                                List<PrgDef.PosError> errs = MoveAllSelections(activePage, offset2, ref offsetReal);
                                if (errs.Contains(PrgDef.PosError.NoError))
                                {
                                    prevMouseMovement.X = rel2CanvasPoint.X;
                                    prevMouseMovement.Y = rel2CanvasPoint.Y;
                                    ptStartMouseElMoving.X += offsetReal.X;
                                    ptStartMouseElMoving.Y += offsetReal.Y;
                                    break;
                                }
                                else if (superBlockPagesList.ActiveBlockPage.IsExpandable)
                                {
                                    if (errs.Contains(PrgDef.PosError.ErrorMaxX))
                                    {
                                        Size curSize = activePage.drawingSize;
                                        curSize.Width += 20;
                                        activePage.SetDrawingPageSize(curSize);

                                        superBlockPagesList.ActiveBlockPage.UpdateGridAndRuler();
                                    }
                                    if (errs.Contains(PrgDef.PosError.ErrorMaxY))
                                    {
                                        Size curSize = activePage.drawingSize;
                                        curSize.Height += 20;
                                        activePage.SetDrawingPageSize(curSize);

                                        superBlockPagesList.ActiveBlockPage.UpdateGridAndRuler();
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            break;
                        case CanvasState.RelocatingLabel:
                            // The label offset is added to its current Canvas position and
                            // snapped. ptStartMouseElMoving advances only by the change actually
                            // applied, so movement smaller than a grid step builds up until it
                            // crosses the next step.
                            Point offLab = new Point(rel2CanvasPoint.X - ptStartMouseElMoving.X, rel2CanvasPoint.Y - ptStartMouseElMoving.Y);
                            Point cur = new Point(Canvas.GetLeft(fmElUsing), Canvas.GetTop(fmElUsing));
                            Point newP = new Point(CYMEMEX_Utils.Adjust2Step(cur.X + offLab.X, GetActivePage().Step),
                                                   CYMEMEX_Utils.Adjust2Step(cur.Y + offLab.Y, GetActivePage().Step));

                            // Set position with no other check, although this is done by drawing page
                            GetActivePage().SetLeft(fmElUsing, newP.X);
                            GetActivePage().SetTop(fmElUsing, newP.Y);

                            if (newP.X != cur.X || newP.Y != cur.Y)
                            {
                                ptStartMouseElMoving.X += (newP.X - cur.X);
                                ptStartMouseElMoving.Y += (newP.Y - cur.Y);
                            }
                            // During a label relocation the status bar shows the label's new
                            // snapped position.
                            statView.UpdatePosAtStatus(newP);
                            break;
                    }
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// A double-click on an image lets the user pick a new image file. The image source can be
        /// a FormatConvertedBitmap wrapping a BitmapImage, so the old URI is taken from the
        /// underlying BitmapImage for the undo entry.
        /// </summary>
        public void cbFmImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TracerScreen.WriteLine("cbFmImage_MouseDown");
            Image imgObj = sender as Image;
            if (e.ClickCount == 2)
            {
                Uri filenameOld = null;
                BitmapImage bimg = null;
                if (imgObj.Source is FormatConvertedBitmap)
                {
                    FormatConvertedBitmap fcb = imgObj.Source as FormatConvertedBitmap;
                    bimg = fcb.Source as BitmapImage;
                }
                else
                    bimg = imgObj.Source as BitmapImage;
                filenameOld = bimg.UriSource;

                Uri filenameNew;
                // If the selection returns false, the image, the selector, the undo history and
                // the modified flag are all left untouched.
                if (!CYMEMEX_ImgMngr.SelectImageSourceFromFile2(ref imgObj, out filenameNew,superBlockPagesList.ActiveBlockPage.SettingRanges.GetGraphFiles(), superBlockPagesList.ActiveBlockPage.IsMonoChrome))
                    return;

                // UpdateLayout refreshes ActualWidth and ActualHeight for the new image before the
                // selector corners are resized.
                this.UpdateLayout();
                // Without stretching, the selector takes the source's own size and the image's
                // maximum size is capped to it; otherwise the rendered size is used.
                if (imgObj.Stretch == Stretch.None)
                {
                    UpdateSelector(0, new Point(Canvas.GetLeft(imgObj), Canvas.GetTop(imgObj)), new Size(imgObj.Source.Width, imgObj.Source.Height));
                    imgObj.MaxHeight = imgObj.Source.Height;
                    imgObj.MaxWidth = imgObj.Source.Width;
                }
                else
                    // Redibujamos las esquinas del elemento seleccionado
                    UpdateSelector(0, new Point(Canvas.GetLeft(imgObj), Canvas.GetTop(imgObj)), new Size(imgObj.ActualWidth, imgObj.ActualHeight));

                // The undo entry keeps the old and new image URIs so the change can be reverted.
                GetActivePage().undoObject.InsertInUnDoRedoForImgChange(imgObj, filenameOld, filenameNew);
                GetActivePage().isModified = true;
            }
        }

        /// <summary>
        /// A double-click on a text block opens the text editor. The original text is kept for the
        /// undo entry, and on success the layout is refreshed and the selector resized to the new
        /// text size.
        /// </summary>
        public void cbFmTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TracerScreen.WriteLine("cbFmTextBlock_MouseDown");
            if (e.ClickCount == 2)
            {
                ExtendedTextBlock etb = sender as ExtendedTextBlock;
                string txt = etb.Text;
                // "engañarndo" a ReadTextFromWindow porque en estos casos la posición actual es la de entrada
                Point p = new Point(Canvas.GetLeft(etb), Canvas.GetTop(etb));
                if (ReadTextFromWindow(GetActivePage(), etb.Tag as ElemDibujo, p))
                {
                    GetActivePage().undoObject.InsertInUnDoRedoForTextEdition(txt, etb.Text, etb);
                    this.UpdateLayout();
                    UpdateSelectorSize(0, new Size(etb.ActualWidth, etb.ActualHeight));
                    GetActivePage().isModified = true;
                }
            }
        }

        /// <summary>
        /// A double-click on a page button resolves its linkedID attribute. An SVG target page is
        /// activated and the tree view is notified. For a single-line diagram, each of its SVGs
        /// flagged IsSLD is activated and the diagram is reported to the tree. The event is marked
        /// handled on every double-click, even when no target resolves.
        /// </summary>
        public void cbPassButtonEditLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                PassButton2Page pb = sender as PassButton2Page;
                HMIDataObject dobj = GestionDibujos.GetDataObject(pb);
                if (dobj != null)
                {
                    string linked = HMIDataObjMngr.GetAttribValueByName(dobj, Constants.TagAttrib_linkedID);
                    if (!string.IsNullOrEmpty(linked))
                    {
                        object obj = DataOperators.GetReferencedElement(linked, GetActivePage().Hmi, false, true);
                        if (obj is SVG)
                        {
                            SVG svg = obj as SVG;
                            FuncActivatePageinBlock(GetActiveBlockPage(), svg, null);
                            Comm2TreeView.SendActivedLeafMsg(svg);
                        }
                        if (obj is SLDiagram)
                        {
                            SLDiagram sld = obj as SLDiagram;
                            if (sld.SVGs != null)
                            {
                                for (int i = 0; i < sld.SVGs.Count; i++)
                                {
                                    if (sld.SVGs[i].IsSLD)
                                    {
                                        SVG svg = sld.SVGs[i];
                                        FuncActivatePageinBlock(GetActiveBlockPage(), svg, null);
                                        Comm2TreeView.SendActivedLeafMsg(sld);
                                    }
                                }
                            }
                        }
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// When the button's text has changed, the page is marked modified and the button is set to
        /// MsgActive. A linked page is renamed in the model (its description cleared), its tab is
        /// retitled and marked modified, and other buttons referring to it are renamed. Otherwise
        /// the button returns to initialSt, and the method returns true in every case.
        /// </summary>
        public bool cbLeaveButtonPanel2Leds(PassButton2Page pb, PrgDef.posType initialSt)
        {
            try
            {
                if (pb.IsTxtChanged() == true)
                {
                    GetActivePage().isModified = true;
                    pb.SetPassButtonOption(PrgDef.posType.MsgActive);
                    //
                    // synchronize with General Hmi tree & tabs
                    //
                    if (pb.linkedPageId != null)
                    {
                        TracerScreen.WriteLine("pb.linkedPageId={0}", pb.linkedPageId);
                        if (GetActivePage().Hmi != null)
                        {
                            SVG svg = GetActivePage().Hmi.GetSVGByID(pb.linkedPageId);
                            if (svg != null)
                            {
                                svg.PageName = pb.Text;
                                svg.PageDesc = null;
                            }
                            TabPage tp =  superBlockPagesList.ActiveBlockPage.GetTabPageByID(pb.linkedPageId);
                            if (tp != null)
                            {
                                tp.drawingPage.isModified = true;
                                superBlockPagesList.ActiveBlockPage.UpdateTabInfo(tp.hostTabItem, pb.Text, null);
                            }
                            if (svg != null)
                                DrawingPageMngr.UpdateReferencedButtonsName(svg.getHMI(), svg.Id, pb.Text);
                        }
                    }
                    // On a panel page, when FixColumns2UsedButtons reports a change, all
                    // selections are cleared.
                    if (superBlockPagesList.ActiveBlockPage.ActivePage.Tag is PanelPage)
                        if ((superBlockPagesList.ActiveBlockPage.ActivePage.Tag as PanelPage).FixColumns2UsedButtons())
                            RemoveAllSelections(GetActivePage(), false);
                }
                else
                    pb.SetPassButtonOption(initialSt);
            }
            catch
            {
            }
            return true;
        }

    }

}

/*
 * Manages the editor's selection on a drawing page: it builds a selection from the canvas children
 * (select all, a dragged marquee rectangle, or a position page id), draws a light grey selector
 * rectangle and glyphs for each selected element, moves the selection, and removes items from it.
 * The selected elements, their canvas child indexes (listaIndexAtCanvas), their starting positions
 * (listaPosicElementosSel) and their selector rectangles (ListaMarcadores) are separate lists that
 * stay aligned by index, so every insert and removal touches all of them at the same slot. A move
 * is validated for every element before any element moves, and only then are undo entries recorded
 * against the stored starting positions. After each change to the selection, the toolbar, status
 * bar, properties and IED list are brought in line with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
	{
        #region Public & Internal Methods

        /// <summary>
        /// Sets the toolbar and status bar from the number of selected items. With none, both
        /// colour combo boxes are enabled, the status text is cleared and scaling is disabled. With
        /// one, the status shows its canvas position, scaling follows the element's kind, and the
        /// colour and format controls follow its drawing type. With two or more, scaling and both
        /// colour boxes are turned off.
        /// </summary>
        public void AdjustToolBarAndStatusBar2SelectedElements(List<FrameworkElement> listSelectedItems)
        {
            TracerScreen.WriteLineTime("+AdjustToolBarAndStatusBar2SelectedElements(), listSelectedItems.Count={0}", listSelectedItems.Count);
            switch (listSelectedItems.Count)
            {
                case 0:
                    SetColorCBoxState(true, true);
                    statView.UpdateMsgAtStatus("");
                   DisableScaleFigComboBox();
                    break;
                // The status text reads the stored selection at index 0, while everything else
                // reads the argument, so the caller's list is expected to start with the same
                // element.
                case 1:
                    //Posicionamos la barra de estado
                    statView.UpdateMsgAtStatus(
                        "x:" + Canvas.GetLeft(GetElementFromSelectionAtIndex(0)).ToString() +
                        " y:" + Canvas.GetTop(GetElementFromSelectionAtIndex(0)).ToString());
                    //Escalado
                    if (GestionDibujos.CanObjectBeScaled(GetActivePage().Svg, listSelectedItems[0]))
                        SetScaleOfElement(listSelectedItems[0]);
                    else
                        DisableScaleFigComboBox();

                    // Elements whose Tag is not an ElemDibujo stop here, with only the status and
                    // scale already updated.
                    if (listSelectedItems[0].Tag is ElemDibujo)
                    {
                        ElemDibujo ed = listSelectedItems[0].Tag as ElemDibujo;
                        // Data objects are handled by their data-object kind; plain shapes are
                        // handled below by ed.tipo_elem.
                        if (GestionDibujos.IsDataObject(ed.elem))
                        {
                            if(GestionDibujos.EsDeTipo(ed.elem, Tool.t3DNOTE))
                            {
                                // On a monochrome screen a 3D note shows its colours but locks the
                                // combo boxes through the three-argument overload. The break
                                // leaves the outer switch, so the label-colour step below is
                                // skipped.
                                if (ed.homeSVG.getHMI().screenProp.MonoChrome)
                                {
                                    SetColorBordeAtCBox(listSelectedItems[0]);
                                    SetColorFondoAtCBox(listSelectedItems[0]);
                                    SetColorCBoxState(false, false,false);
                                    break; //No procesamos el color en estos elementos si la pantalla es monocromo       
                                }
                            }

                            // Notes and labelled data objects take their colours from ed.elemLabel
                            // rather than from the selected element itself.
                            if (GestionDibujos.EsDeTipo(ed.elem, Tool.t3DNOTE) || GestionDibujos.IsDataObjectWithLabel(ed.elem))
                            {
                                SetColorBordeAtCBox(ed.elemLabel);
                                SetColorFondoAtCBox(ed.elemLabel);
                            }
                            else
                            {
                                // Any other data object that is a pass button gets the button
                                // controls; every other data object gets both colour boxes locked.
                                if (GestionDibujos.EsDeTipo(listSelectedItems[0], Tool.tPASSBUTTON))
                                    SetButtonButtonsProperties(listSelectedItems[0]);
                                else
                                    SetColorCBoxState(false, false);
                            }
                        }
                        else
                        {
                            switch (ed.tipo_elem)
                            {
                                case Tool.t3DNOTE:
                                    // An EditableTextBlock note shows its colours with locked
                                    // boxes; any other note gets the text formatting controls.
                                    if (listSelectedItems[0] is EditableTextBlock)
                                    {
                                        SetColorBordeAtCBox(listSelectedItems[0]);
                                        SetColorFondoAtCBox(listSelectedItems[0]);
                                        SetColorCBoxState(false, false,false);
                                    }
                                    else
                                        SetTextButtonsProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tLINE:
                                    SetLineButtonsProperties(listSelectedItems[0]);
                                    // Bus-bar reference lines lock both colour boxes. Other
                                    // data-object lines that are not bus bars keep only the first
                                    // box enabled. Plain lines leave the state that
                                    // SetLineButtonsProperties set.
                                    if (GestionDibujos.IsBusBarRefDataObject(listSelectedItems[0]))
                                        SetColorCBoxState(false, false);
                                    else
                                        if (GestionDibujos.IsDataObject(listSelectedItems[0]) && !GestionDibujos.IsBusBarDataObject(listSelectedItems[0]))
                                        SetColorCBoxState(true, false);
                                    break;

                                case Tool.tELIPSE:
                                    SetElipseButtonsProperties(listSelectedItems[0]);
                                    if (GestionDibujos.IsDataObject(listSelectedItems[0]))
                                        SetColorCBoxState(false, false);
                                    break;

                                case Tool.tRECTANGLE:
                                    SetRectangleButtonsProperties(listSelectedItems[0]);
                                    // Alarm data-object rectangles keep their colour boxes; every
                                    // other data-object rectangle has both locked.
                                    if (GestionDibujos.IsDataObject(listSelectedItems[0]) && !GestionDibujos.IsAlarmDataObject(listSelectedItems[0]))
                                        SetColorCBoxState(false, false);
                                    break;

                                // All four path kinds (fill, plain, empty, fill with stroke) share
                                // the same property handler.
                                case Tool.tPATHFILL:
                                    SetPathButtonsProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tPATH:
                                    SetPathButtonsProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tPATHEMPTY:
                                    SetPathButtonsProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tPATHFILLSTROKE:
                                    SetPathButtonsProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tPASSBUTTON:
                                    SetButtonButtonsProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tADD2LED_OUTPUTS:
                                    SetLedBlockProperties(listSelectedItems[0]);
                                    break;

                                case Tool.tADD2EQ_LINE://Lineas rabitos manuales
                                    SetLedLineProperties(listSelectedItems[0]);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }

                    break;
                // Counts of two or more land here, because a list count is never negative.
                default:

                    DisableScaleFigComboBox();
                    SetColorCBoxState(false, false);
                    statView.UpdateMsgAtStatus("");
                    break;
            }
        }

        /// <summary>
        /// Clears the current selection, then adds every selectable, visible element that fits
        /// inside the select-all rectangle.
        /// </summary>
        public  void SelectAllItems(DrawingPage drPage, bool selectHiddenElements)
        {
            AddMultipleItems2SelectionGroup(drPage, PrgDef.select.All, "", false, true);
        }

        /// <summary>
        /// Selecciona en el canvas indicado todos los elementos cuyo atributo positionPageID
        /// es igual positionID
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="selectOpt"></param>
        /// <param name="positionID"></param>
        public void SelectItemsBelongsToPosition(DrawingPage drPage, PrgDef.select selectOpt, string positionID, bool selectHiddenElements = true)
        {
            // removeSelected is true, so the elements matched by position replace the previous
            // selection instead of joining it.
            AddMultipleItems2SelectionGroup(drPage, selectOpt, positionID, selectHiddenElements, true);
        }

		/// <summary>
		/// Método al que se llama con el flag de selectOpt adecuado para que en función de él incluya o no en la selección múltiple los elementos indicados (que se
		/// identifican a través de optId)
		/// </summary>
		/// <param name="drPage">Drawing page actual</param>
		/// <param name="selectOpt">Condición de selección</param>
		/// <param name="optId">Identificador que sirve para saber si se seleccionan o no algunos elementos en función de la condición seleccionada</param>
		/// <param name="selectHiddenElements">Si es true hace que se seleccionen también los elementos que están ocultos</param>
		/// <param name="removeSelected">Indica si previamente a la selección se deben deshacer las selecciones anteriores</param>

		private void AddMultipleItems2SelectionGroup(DrawingPage drPage, PrgDef.select selectOpt, string optId, bool selectHiddenElements, bool removeSelected)
        {
			int i = 0;
			TracerScreen.WriteLine("AddMultipleItems2SelectionGroup");
			// deleteElements is false, so this only drops the existing selection and its
			// selectors; the elements stay on the page.
			if (removeSelected == true) RemoveAllSelections(drPage, false);
			int idxAtCanvas;
			Point squareSElectionPos;
			// Stays Rect.Empty for the position options, which match by id and never test
			// geometry.
			Rect rCanvasSquareSel = Rect.Empty;

			//Precalculamos por si tenemos que mirar el area cubierta por el canvas de selección

			switch(selectOpt)
			{
				case PrgDef.select.All:
					squareSElectionPos = new Point(0, 0);
					// Spans from the origin to twice the surface size. For an 800×600 surface, any
					// element whose transformed bounds lie within 0..1600 × 0..1200 qualifies; an
					// element that reaches into negative coordinates fails the Contains test.
					rCanvasSquareSel = new Rect(squareSElectionPos, new Point(drPage.drSurface.Width * 2, drPage.drSurface.Height * 2));
					break;
				case PrgDef.select.Marked:
					squareSElectionPos = new Point(Canvas.GetLeft(selectionSquare), Canvas.GetTop(selectionSquare));
					// Built from the marquee's canvas left/top and its size, as
					// DrawSelectionSquare left them after the drag.
					rCanvasSquareSel = new Rect(squareSElectionPos, new Point(squareSElectionPos.X + selectionSquare.Width, squareSElectionPos.Y + selectionSquare.Height));
					break;
			}

			foreach (UIElement fElem in drPage.drSurface.Children)
			{
				FrameworkElement fmEle = fElem as FrameworkElement;
				// Elements already selected are skipped, so a call that does not clear the
				// selection first never adds them twice.
				if (GestionDibujos.IsItemSelectable(fmEle) && !GestionDibujos.IsItemSelected(fmEle))
				{
					// Both Hidden and Collapsed count as not visible here.
					if (selectHiddenElements == false && fmEle.Visibility != Visibility.Visible)
					{
						continue;
					}

					//En este punto ya se cumple que no está oculto y que la selección es de elementos ocultos o visbles

					bool selectedElem = false;
					Rect r;
					Rect rParent= Rect.Empty;

					//Calculamos el punto geometrico que contiene los límites del objeto
					switch (selectOpt)
					{
						case PrgDef.select.All:
						case PrgDef.select.Marked:
							// Descendant bounds are in the element's own coordinates. Transforming
							// them to the surface takes its position and render transforms into
							// account, and the element must lie wholly inside the rectangle:
							// partial overlap does not select it.
							r = VisualTreeHelper.GetDescendantBounds(fmEle);
							rParent = fmEle.TransformToAncestor(drPage.drSurface).TransformBounds(r);
							if (rCanvasSquareSel.Contains(rParent)) selectedElem = true;
							break;
						case PrgDef.select.Position:
						case PrgDef.select.PositionButButton:
							// Position matching needs an ElemDibujo tag, a non-empty id and a
							// non-null positionConf; anything else stays unselected.
							if ((fmEle.Tag is ElemDibujo) && (string.IsNullOrEmpty(optId) == false))
								if ((fmEle.Tag as ElemDibujo).positionConf != null)
								{
									// A pass button is matched by the page it links to,
									// case-insensitively, and only under select.Position; under
									// PositionButButton this branch selects no pass button.
									if((fmEle as PassButton2Page) != null)
									{
										if (selectOpt == PrgDef.select.Position)
											if (string.Compare((fmEle as PassButton2Page).linkedPageId, optId, true) == 0) selectedElem = true;
									}
									else
									{
										// Every other element is matched case-insensitively by the
										// positionPageID of its position configuration.
										if (string.Compare((fmEle.Tag as ElemDibujo).positionConf.positionPageID, optId, true) == 0)
											if ((((fmEle as PassButton2Page) == null) || (selectOpt == PrgDef.select.PositionButButton))) selectedElem = true;
									}
								 }
								break;
					}
					if (selectedElem == true)
					{
						{
							// Finds the first slot whose stored canvas index is larger, so the
							// selection stays ordered by canvas child order. Example: stored
							// indexes [2, 7, 9] and a new element at canvas index 5 give idx 1 and
							// [2, 5, 7, 9].
							idxAtCanvas = drPage.drSurface.Children.IndexOf(fElem);
							int idx;
							for (idx = 0; idx < GetNumberOfSelectedItems(); idx++)
							{
								if (idxAtCanvas < listaIndexAtCanvas[idx])
									break;
							}

							// The same idx goes into the element list, the canvas-index list and
							// the position list, keeping all three aligned.
							InsertElementIntoList(idx, fmEle);
							listaIndexAtCanvas.Insert(idx, idxAtCanvas);
							// The position stored here is the baseline that
							// UpdateAllSelectionsPosition compares against when it records undo
							// entries.
							Insert2PosicionAndSizeList(fmEle, Canvas.GetLeft(fmEle), Canvas.GetTop(fmEle), idx);
							i++;
						}
					}
				}
			}
			i = 0;
			// Selectors are created only after every insert, in ascending order. Each index passed
			// to MarkSelectedItem is then the element's final slot, and the markers of earlier
			// slots are already in ListaMarcadores when it inserts there.
			for (; i < GetNumberOfSelectedItems(); i++)
			{
				if (GestionDibujos.IsItemSelected(GetElementFromSelectionAtIndex(i)) == false)
					MarkSelectedItem(drPage.drSurface, GetElementFromSelectionAtIndex(i), i);
			}
			TracerScreen.WriteLine("RemoveSelectionSquare");
			// The marquee is taken off the surface before the toolbar, properties, IED list and
			// surface are refreshed for the new selection.
			RemoveSelectionSquare(drPage);
			AdjustToolBarAndStatusBar2SelectedElements(GetListOfSelectedElements());
			drPage.RefrescaProperties();
			drPage.UpdateIEDList(); 
			drPage.drSurface.Refresh();
        }

        /// <summary>
        /// Añade un nuevo item en posicionSize, que como SelectedItem no es practico,
        /// se prefiere Canvas.GetLeft(SelectedItem), Canvas.GetTop(SelectedItem)
        /// </summary>
        /// <param name="SelectedItem"></param>
        /// <param name="initXpos"></param>
        /// <param name="initYpos"></param>
        public void Add2PosicionAndSizeList(FrameworkElement SelectedItem, double initXpos, double initYpos)
        {
            // Appends at the end, so the position list stays aligned only when the element was
            // also appended last to the selection; SelectedItem is not read.
            listaPosicElementosSel.Add(new Point(initXpos, initYpos));
        }

        public void Insert2PosicionAndSizeList(FrameworkElement SelectedItem, double initXpos, double initYpos, int idx)
        {
            // Inserts at idx so that the position shares its slot with the element and its canvas
            // index.
            listaPosicElementosSel.Insert(idx, new Point(initXpos, initYpos));
        }

        /// <summary>
        /// Creates the selector rectangle for one selected element: 4 px larger than the element
        /// and shifted 2 px up and left, so it leaves a 2 px margin on every side. It is linked
        /// both ways with the element's ElemDibujo, inserted into ListaMarcadores at idx, and
        /// followed by the element's glyphs.
        /// </summary>
        public void MarkSelectedItem(DrawingSurface drSface, FrameworkElement SelectedItem, int idx)
        {
            TracerScreen.WriteLineTime("+MarkSelectedItem(), ActualWidth={0}, ActualHeight={1}", SelectedItem.ActualWidth, SelectedItem.ActualHeight);
            Point offsetTransformRotate = new Point(0, 0);

            ElemDibujo elem = SelectedItem.Tag as ElemDibujo;
            Size size;
            Point newTransf;
            Rectangle Selector = new Rectangle();
            //El translate no hace falta que está incluido en el tamaño total
            // Es decir si el rectangulo translado con suposición solo por el translate
            // pasa de 127 a 147, no hace falta que aumente en 20 (147-127) el tamaño del cuadrado delimitador 

            bool b_ExText = false;
            // Rotated extended text gets its size and position from
            // Graph.CalculateTextSizeAndOffset. Other extended text is scaled by escalaX/escalaY
            // after the 4 px margin: ActualWidth 100 with escalaX 1.5 gives (100 + 4) × 1.5 = 156.
            if (SelectedItem is ExtendedTextBlock)
            {
                ExtendedTextBlock extText = SelectedItem as ExtendedTextBlock;
                if(extText.RenderTransform != null)
                {
                    if(extText.RenderTransform is RotateTransform)
                    {
                        RotateTransform rotT =  extText.RenderTransform as RotateTransform;
                        offsetTransformRotate = new Point(0, 0);
                        Graph.CalculateTextSizeAndOffset(extText, rotT.Angle, out size, out offsetTransformRotate);
                        Selector.Height = size.Height + 4;
                        Selector.Width = size.Width + 4;
                        b_ExText = true;
                    }
                    else
                    {
                        ExtendedTextBlock extText2 = SelectedItem as ExtendedTextBlock;
                        Selector.Height = (SelectedItem.ActualHeight+4) * elem.escalaY;
                        Selector.Width = (SelectedItem.ActualWidth + 4) * elem.escalaX;
                    }
                }
                else
                {
                    Selector.Height = (SelectedItem.ActualHeight + 4) * elem.escalaY;
                    Selector.Width = (SelectedItem.ActualWidth + 4) * elem.escalaX;
                }
            }
            else
            {
                // Every other element uses its unscaled actual size: a 50×20 element gets a 54×24
                // selector.
                Selector.Height = SelectedItem.ActualHeight + 4;
                Selector.Width = SelectedItem.ActualWidth + 4;
            }
            Selector.StrokeThickness = 1;
            Selector.Name = "CYMEMEXSelector";
            Selector.Fill = Brushes.LightGray;
            Selector.Stroke = Brushes.LightGray;
            // Editable text still gets a selector for bookkeeping, but at opacity 0 it cannot be
            // seen.
            if (SelectedItem is EditableTextBlock)
                Selector.Opacity = 0;
            else
                Selector.Opacity = 0.7;
            // ElemDibujo.Selector doubles as the "has a selector" mark that other methods test
            // against null, and Selector.Tag lets them go from a marker back to its element.
            elem.Selector = Selector;
            Selector.Tag = elem;

            // For rotated text, the offset returned with the size replaces the canvas left/top as
            // the selector's position.
            if(b_ExText==true)
            {
                newTransf = offsetTransformRotate;
            }
            else
                newTransf = new Point(Canvas.GetLeft(SelectedItem), Canvas.GetTop(SelectedItem));
            drSface.Children.Add(Selector);
            Canvas.SetLeft(Selector, newTransf.X - 2);
            Canvas.SetTop(Selector, newTransf.Y - 2);
            // A very low Z index draws the selector behind elements that keep higher Z values.
            Panel.SetZIndex(Selector, -32748);
            // RemoveItemFromSelectionGroup and the UpdateSelector methods rely on the marker
            // sitting at the same index as its element.
            ListaMarcadores.Insert(idx, Selector);
            GlifosMisc.CreaGlifosElemento(SelectedItem);
            TracerScreen.WriteLineTime("-MarkSelectedItem(), ActualWidth={0}", SelectedItem.ActualWidth);
        }

        /// <summary>
        /// Sorts the page's selectable ElemDibujo elements into two caller-owned lists, clearing
        /// both first, and does not change any visibility itself. If any list is null or pagesIDs
        /// is empty, it returns before clearing, so the lists keep their old contents.
        /// </summary>
        public void HideElementsFromDrPageBelongingToPositionList(DrawingPage drPage, List<string> pagesIDs, bool showSLDObjects,
            List<FrameworkElement> selElements, List<FrameworkElement> elements2Hide)
        {
            List<FrameworkElement> listaElementosNofmEle = new List<FrameworkElement>();
            if (selElements == null || pagesIDs == null || elements2Hide == null)
                return;
            if (pagesIDs.Count == 0)
                return;

            selElements.Clear();
            elements2Hide.Clear();
            foreach (UIElement fElem in drPage.drSurface.Children)
            {
                FrameworkElement fmEle = fElem as FrameworkElement;
                if (GestionDibujos.IsItemSelectable(fmEle))
                {
                    if (fmEle.Tag is ElemDibujo)
                    {
                        ElemDibujo ed = fmEle.Tag as ElemDibujo;
                        if (ed.positionConf != null)
                        {
                            // List.Contains compares exactly, so here the position page id must
                            // match in case as well.
                            if (pagesIDs.Contains(ed.positionConf.positionPageID))
                            {
                                selElements.Add(fmEle);
                                continue;
                            }
                        }
                        else if (showSLDObjects)
                        {//El then es insertar natural         
                            selElements.Add(fmEle);
                            continue;
                        }
                        // Only parts that are visible now are collected: the element, its label,
                        // its warning indicator and its side image. These parts are read without
                        // null checks, so every ElemDibujo reaching this point must have all of
                        // them.
                        if (fmEle.Visibility == Visibility.Visible)
                            elements2Hide.Add(fmEle);
                        if (ed.elemLabel.Visibility == Visibility.Visible)
                            elements2Hide.Add(ed.elemLabel);
                        if (ed.warningIndic.Visibility == Visibility.Visible)
                            elements2Hide.Add(ed.warningIndic);
                        if (ed.sideImg._img.Visibility == Visibility.Visible)
                            elements2Hide.Add(ed.sideImg._img);
                    }
                }
                else
                    listaElementosNofmEle.Add(fmEle);
            }
        }

        /// <summary>
        /// Keeps connector lines in step with the selection before a move. A connector whose origin
        /// and destination elements are both in the selected group is added to the selection; one
        /// with fewer selected ends loses its selector.
        /// </summary>
        public void CompletarConexionesAMover(DrawingPage drPage)
        {
            //Los puntos intermedios de las conexiones se moverán aunque las lineas no están seleccioandas
            // si tienen los dos extremos seleccionados; en cambio si solo se ha seleccionado uno de los
            // dos extremos la linea se desplazará de forma recta hacia el extremo seleccionado
            List<ElemDibujo> lElements = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(drPage.drSurface, lElements, true,
                new GestionDibujos.condicion_fe(GestionDibujos.EsDegrupoSeleccionado));
            List<ElemDibujo> lConnecLines = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(drPage.drSurface, lConnecLines, true,
                new GestionDibujos.condicion_fe_tool(GestionDibujos.EsDeTipo), Tool.tCONECTOR);
            foreach (ElemDibujo ed in lConnecLines)
            {
                // Connectors without endpoint data are left as they are.
                if (ed.comsConn.conectores == null)
                    continue;
                int conns = 0;
                if (lElements.Contains(ed.comsConn.conectores.e_conector_origen))
                    conns++;
                if (lElements.Contains(ed.comsConn.conectores.e_conector_destino))
                    conns++;
                // Example: origin selected and destination not gives conns 1, so a connector that
                // has a selector is removed from the selection. Both selected with no selector
                // adds it at its current canvas position.
                if (conns == 2 && ed.Selector == null)
                    AddItem2SelectionGroup(drPage.drSurface, ed.elem,
                        Canvas.GetLeft(ed.elem),
                        Canvas.GetTop(ed.elem));
                if (conns < 2 && ed.Selector != null)
                    RemoveItemFromSelectionGroup(drPage, ed.elem);
            }
        }

        /// <summary>
        /// Moves the selection in two passes. The first checks each element's target position and
        /// returns at the first error without moving anything; the second moves every element by
        /// the final offset. NoError is added only when the second pass has run, and that is what
        /// callers test for success.
        /// </summary>
        public List<PrgDef.PosError> MoveAllSelections(DrawingPage drPage, Point offsetForMovement, ref Point offsetActualMovement)
        {
            int i;
            List<PrgDef.PosError> errList = new List<PrgDef.PosError>();

            Point posOrg;
            posOrg = new Point();
            Point posDes;
            posDes = new Point();
            Point offset = new Point(offsetForMovement.X, offsetForMovement.Y);

            // Connectors are added or removed first, so both passes below already see the final
            // selection.
            CompletarConexionesAMover(drPage);

            //Confrontamos posiciones finales
            for (i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                FrameworkElement fmEle = GetElementFromSelectionAtIndex(i);
                HMIDataObjectDef hmiDataObjectDef = GestionDibujos.GetDataObjectDef(fmEle);
                // Elements fixed on both axes take no part in the check; the move pass warns about
                // them and skips them.
                if (hmiDataObjectDef != null && hmiDataObjectDef.fixedX && hmiDataObjectDef.fixedY)
                {
                    continue; 
                }
                posOrg.X = Canvas.GetLeft(fmEle);
                posOrg.Y = Canvas.GetTop(fmEle);

				//Desabilitamos el movimiento pixel a pixel.
				if (offsetForMovement.X < 1 && offsetForMovement.X > -1) offsetForMovement.X = 0;
                // Offsets strictly between -1 and 1 were zeroed just above, so 0.6 becomes 0. A
                // fixed axis keeps its current coordinate, and the target is never allowed to go
                // below 0.
                if (hmiDataObjectDef!=null && hmiDataObjectDef.fixedX)
                    posDes.X = posOrg.X;
                else
                    posDes.X = posOrg.X + offsetForMovement.X;
                if (posDes.X < 0)
                    posDes.X = 0;

				// The Y offset goes through the same sub-pixel zeroing and clamping as X.
				if (offsetForMovement.Y < 1 && offsetForMovement.Y > -1) offsetForMovement.Y = 0;
                if (hmiDataObjectDef != null && hmiDataObjectDef.fixedY)
                    posDes.Y = posOrg.Y;
                else
                    posDes.Y = posOrg.Y + offsetForMovement.Y;
                if (posDes.Y < 0)
                    posDes.Y = 0;

                Point newPosision;
                // CalculateNewPosition takes the active block page's setting ranges into account,
                // and the offset actually used is the difference from the original position: from
                // (100, 50) to a result of (110, 50) gives offset (10, 0).
                bool posFixed = CYMEMEX_Utils.CalculateNewPosition(drPage, fmEle, superBlockPagesList.ActiveBlockPage.SettingRanges,
                    posOrg, posDes, out newPosision);
                //Hay que actualizar si hay un cambio
                offset.X = newPosision.X - posOrg.X;
                offset.Y = newPosision.Y - posOrg.Y;

                // When the position cannot be resolved, the whole move is cancelled: the actual
                // movement becomes zero and the list holds only NoMove.
                if(posFixed == false)
                {
                    offsetActualMovement.X = offsetActualMovement.Y = 0;
                    errList.Add(PrgDef.PosError.NoMove);
                    return errList;
                }

                if (posDes.X < 0)
                    errList.Add(PrgDef.PosError.ErrorMinX);
                if (posDes.Y < 0)
                    errList.Add(PrgDef.PosError.ErrorMinY);
                // Only a positive offset is checked against the right edge. Example: left 700,
                // width 80, offset 30 and page width 800 give 10 > 0, so the element reports
                // ErrorMaxX.
                if (offset.X > 0)
                    if (GetOverX(drPage, fmEle, (int)offset.X) > 0)
                        errList.Add(PrgDef.PosError.ErrorMaxX);
                if (offset.Y > 0)
                    if (GetOverY(drPage, fmEle, (int)offset.Y) > 0)
                        errList.Add(PrgDef.PosError.ErrorMaxY);
                // The first element that reports an error stops the check, and nothing has moved
                // yet.
                if (errList.Count > 0)
                    return errList;
            }
            // The offset reported back and applied to every element is the one computed for the
            // last element checked.
            offsetActualMovement.X = offset.X;
            offsetActualMovement.Y = offset.Y;
            //Hacemos el movimiento
            for (i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                FrameworkElement fmEle = GetElementFromSelectionAtIndex(i);
                HMIDataObjectDef objDataDef = GestionDibujos.GetDataObjectDef(fmEle);              
                if (objDataDef != null)
                {
                    // An element fixed on both axes produces NoMove and a translated warning with
                    // its description, and it stays where it is.
                    if (objDataDef.fixedX && objDataDef.fixedY)
                    {
                        errList.Add(PrgDef.PosError.NoMove);
                        CentralConsoleAndErrorManager.ThrowWarning(GestionDibujos.GetDataObject(fmEle).Desc + ": " + Translation.UITextLookupConverter.Traduccion("MsgObjectCannotBeMoved"));
                        continue; //No movemos este objeto
                    }
                }

                double paramPosX = offset.X;
                double paramPosY = offset.Y;
                GestionDibujos.MoveElementOffsetAtCanvas(fmEle.Tag as ElemDibujo, paramPosX, paramPosY);
            }
            // NoMove entries from skipped elements can come before NoError in the list.
            errList.Add(PrgDef.PosError.NoError);
            // Mostramos la posición actual en la barra de estado.
            //En la modificación múltiple de selección no es fácil poner este cartel al interferir en el resultado,
            //y no se pondría nada, y ya hace esta operación por si sola en cláusulas inferiores.
            if (GetNumberOfSelectedItems() == 1)
                statView.UpdateMsgAtStatus("x:" + Canvas.GetLeft(GetElementFromSelectionAtIndex(0)).ToString()
                    + " y:" + Canvas.GetTop(GetElementFromSelectionAtIndex(0)).ToString());
            return errList;
        }

		/// <summary>
		/// Reports true if the element's unscaled box crosses any page edge. Example: left 780 with
		/// width 40 on an 800-wide page gives 820 &gt; 800.
		/// </summary>
		public bool IsElementPartiallyOut(DrawingPage drPage, FrameworkElement elem2test)
		{
			//Debemos verificar el area original, sin la consideración de las escalas, ya que el problema lo tenemos con
			//el g de SVG
			if (Canvas.GetLeft(elem2test) < 0)
				return true;
			if (Canvas.GetTop(elem2test) < 0)
				return true;
			if (Canvas.GetLeft(elem2test) + elem2test.ActualWidth > drPage.pageSize.Width)
				return true;
			if (Canvas.GetTop(elem2test) + elem2test.ActualHeight > drPage.pageSize.Height)
				return true;
			return false;
		}

		/// <summary>
		/// A positive result is the number of pixels by which the moved element would pass the
		/// right edge of the page; zero or less means it stays inside.
		/// </summary>
		public double GetOverX(DrawingPage drPage, FrameworkElement elem2test, int offsetX)
        {
            return Canvas.GetLeft(elem2test) + elem2test.ActualWidth  + offsetX - drPage.pageSize.Width;
        }

        /// <summary>
        /// Only the element's top plus the offset is compared with the page height. Inside, the
        /// result is 0; otherwise it is the overflow plus 1. Example: top 590, offset 20 and height
        /// 600 give 590 + 20 - 600 + 1 = 11.
        /// </summary>
        public double GetOverY(DrawingPage drPage, FrameworkElement elem2test, int offsetY)
        {
            //Debemos verificar el area original, sin la consideración de las escalas, ya que el problema lo tenemos con
            //el g de SVG
            double posTopDibujo = Canvas.GetTop(elem2test);
            double actualHeigth = 0 ;
            //Hay ocasiones en que la reescalación del svg lo deja un par de pixeles por encima, por lo que no dejaríamos mover
            //el elementosituado en la parte inferior de la pantalla
            if (posTopDibujo + actualHeigth + offsetY < drPage.pageSize.Height)
                return 0;
            else
                return posTopDibujo + actualHeigth + offsetY - drPage.pageSize.Height+1;
        }

		/// <summary>
		/// Llama al método que mueve en los diferentes componentes en multiples elementos del canvas indicado
		/// y una vez hecho el movimiento en si refresca las listas de IED y propiedades si es necesario
		/// </summary>
		/// <param name="drPage">Parte del canvas en que realizar el movimiento los elementos selccionados</param>
		/// <param name="Xoffset">Movimiento en X</param>
		/// <param name="Yoffset">Movimiento en Y</param>
		/// <returns></returns>
		public List<PrgDef.PosError> MoveSelectedItemsAtCanvas(DrawingPage drPage, double Xoffset, double Yoffset)
        {
            Point offsetActualMovement;
			offsetActualMovement = new Point();
			// Undo entries are recorded only when the move succeeded, but the page is marked as
			// modified in every case.
			List<PrgDef.PosError> errlist = MoveAllSelections(drPage, new Point(Xoffset, Yoffset), ref offsetActualMovement);

            if (errlist.Contains(PrgDef.PosError.NoError))
                UpdateAllSelectionsPosition(drPage);

            drPage.isModified = true;

			return errlist;
        }

        /// <summary>
        /// Compares each element's current canvas position with its stored baseline. For each one
        /// that moved, it records an undo entry (old position, new position, element, 1-based
        /// index) and makes the new position the baseline, so a later move records only its own
        /// change.
        /// </summary>
        public void UpdateAllSelectionsPosition(DrawingPage drPage)
        {
            TracerScreen.WriteLine("UpdateAllSelectionsPosition");
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                Point pos = new Point(Canvas.GetLeft(GetElementFromSelectionAtIndex(i)),
                                    Canvas.GetTop(GetElementFromSelectionAtIndex(i)));
                if (listaPosicElementosSel[i] != pos)
                {
                    FrameworkElement SelectedItem = GetElementFromSelectionAtIndex(i);
                    ElemDibujo edSelected = SelectedItem.Tag as ElemDibujo;
                    drPage.undoObject.InsertInUnDoRedoForMoveDibujo(listaPosicElementosSel[i], pos, edSelected, i + 1, true);
                    listaPosicElementosSel[i] = pos;
                }
            }
        }

        public void UpdateItemPositionAtList(FrameworkElement fmElement, Point newPosition)
        {

            // An element that is not in the selection gives a negative index and is ignored.
            int idx = GetIndexOfElement(fmElement);
            if (idx >= 0)
                listaPosicElementosSel[idx] = new Point(newPosition.X, newPosition.Y);
        }

        /// <summary>
        /// Applies the same 4 px margin and 2 px shift as MarkSelectedItem, then moves the glyphs
        /// through the marker's Tag. idxElem must be a valid marker index.
        /// </summary>
        public void UpdateSelector(int idxElem, Point newPos, Size newSiz)
        {
            TracerScreen.WriteLine("newSiz={0}", newSiz);
            if (ListaMarcadores != null && ListaMarcadores.Count > 0)
            {
                Rectangle selector = ListaMarcadores[idxElem];
                selector.Height = newSiz.Height + 4;
                selector.Width = newSiz.Width + 4;
                Canvas.SetLeft(selector, newPos.X - 2);
                Canvas.SetTop(selector, newPos.Y - 2);
                Panel.SetZIndex(selector, -32748);

                //Reposicionar Glifos de la figura al modificar sus puntos
                ElemDibujo ed = ListaMarcadores[idxElem].Tag as ElemDibujo;
                GlifosMisc.PosicionaGlifos(ed);
            }
        }

        /// <summary>
        /// Changes the size only: the selector keeps its position, and the glyphs are repositioned.
        /// </summary>
        public void UpdateSelectorSize(int idxElem, Size newSiz)
        {
            TracerScreen.WriteLine("newSiz={0}", newSiz);
            if (ListaMarcadores.Count > 0)
            {
                ListaMarcadores[idxElem].Height = newSiz.Height + 4;
                ListaMarcadores[idxElem].Width = newSiz.Width + 4;

                //Reposicionar Glifos de la figura al modificar sus puntos
                ElemDibujo ed = ListaMarcadores[idxElem].Tag as ElemDibujo;
                GlifosMisc.PosicionaGlifos(ed);
            }
        }

        /// <summary>
        /// Finds the marker by identity with the element's Selector; an unselected element or a
        /// non-ElemDibujo tag leaves everything unchanged.
        /// </summary>
        public void UpdateSelectorSize(FrameworkElement obj, Size newSiz)
        {
            TracerScreen.WriteLine("newSiz={0}", newSiz);
            if (obj.Tag is ElemDibujo)
            {
                ElemDibujo ed = obj.Tag as ElemDibujo;
                for (int i = 0; i < ListaMarcadores.Count; i++)
                {
                    if (ListaMarcadores[i] == ed.Selector)
                    {
                        UpdateSelectorSize(i, newSiz);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The marker is found at the element's index in the selection, which works only while
        /// ListaMarcadores stays aligned with the selection lists.
        /// </summary>
        public void UpdateSelectorPosition(FrameworkElement element, double x, double y)
        {
            for (int i = 0; i < GetNumberOfSelectedItems(); i++)
            {
                if (GetElementFromSelectionAtIndex(i) == element)
                {

                    Canvas.SetLeft(ListaMarcadores[i], x - 2);
                    Canvas.SetTop(ListaMarcadores[i], y - 2);

                    //Reposicionar Glifos de la figura al modificar sus puntos
                    ElemDibujo ed = ListaMarcadores[i].Tag as ElemDibujo;
                    GlifosMisc.PosicionaGlifos(ed);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows the element's current scale in the scale combo box. Figures use their Scale,
        /// images use escalaX only, and paths use the ScaleX of a ScaleTransform render transform,
        /// or 1 when the render transform is not a ScaleTransform.
        /// </summary>
        public void SetScaleOfElement(FrameworkElement fmElem)
        {
            if (fmElem is AnyGraphFigure)
            {
                AnyGraphFigure figAux = fmElem as AnyGraphFigure;
                EnableScaleFigComboBox(figAux.Scale);
            }
            else if (fmElem is Image)
            {
                ElemDibujo ed = fmElem.Tag as ElemDibujo;
                EnableScaleFigComboBox(ed.escalaX);
            }
            else if (fmElem is Path)
            {
                ScaleTransform st = (fmElem as Path).RenderTransform as ScaleTransform;
                if (st == null)
                    EnableScaleFigComboBox(1);
                else
                    EnableScaleFigComboBox(st.ScaleX);
            }
            else
                DisableScaleFigComboBox();
        }
        #endregion Public & Internal Methods

        #region Marcos para seleccionar elementos

        public Rectangle InitSelectionSquare()
        {
            // The default marquee is dashed 2-on, 1-off, with a stroke thickness of 2, using the
            // control's selection brush.
            return InitSelectionSquare(new double[] { 2, 1 }, selectionSquareBrush, 2);
        }

        public Rectangle InitSelectionSquare(double[] dashArray, Brush brush, double strokeThickness)
        {
            // Each call replaces the selectionSquare field with a new rectangle of zero size; it
            // stays invisible until DrawSelectionSquare gives it a size.
            selectionSquare = new Rectangle();

            selectionSquare.Height = 0;
            selectionSquare.Width = 0;
            selectionSquare.Stroke = brush;
            selectionSquare.StrokeThickness = strokeThickness;
            selectionSquare.StrokeDashArray = new System.Windows.Media.DoubleCollection(dashArray);
            selectionSquare.Name = "MULTIITEMSELECTOR";

            return selectionSquare;
        }

        public void DrawSelectionSquare(Point point1, Point point2)
        {
            if (selectionSquare != null)
            {
                // Works for a drag in any direction: (100, 80) to (40, 120) gives left 40, top 80,
                // width 60 and height 40.
                selectionSquare.Width = Math.Abs(point1.X - point2.X);
                selectionSquare.Height = Math.Abs(point1.Y - point2.Y);
                Canvas.SetLeft(selectionSquare, Math.Min(point1.X, point2.X));
                Canvas.SetTop(selectionSquare, Math.Min(point1.Y, point2.Y));
            }
        }

        public void RemoveSelectionSquare(DrawingPage drPage)
        {
            // Only the marquee rectangle currently held in the field is removed from the page's
            // surface.
            drPage.drSurface.Children.Remove(selectionSquare);
        }
        #endregion Marcos para seleccionar elementos

        #region Borrado de la selección de items

        /// <summary>
        /// Drops one element from the selection, removing it at the same index from every aligned
        /// list along with its selector and glyphs. The element must be selected, because its index
        /// is used directly on the lists.
        /// </summary>
        public void RemoveItemFromSelectionGroup(DrawingPage drPage, FrameworkElement SelectedItem)
        {
            int idx;
            EditorConsola editConsole = (SelectedItem.Tag as ElemDibujo).mainEditor;
            FrameworkElement firstAnt = null;
            // The first selected object is noted before removal, because removing an item can make
            // another element first.
            if (editConsole != null)
                firstAnt = editConsole.FirstSelectedObject();
            idx = GetIndexOfElement(SelectedItem);
            //Quitamos los glifos de los elementos con glifos y el marco de selecccion
            ElemDibujo ed = ListaMarcadores[idx].Tag as ElemDibujo;
            ed.Selector = null;
            GlifosMisc.QuitaGlifos(ed.elem);
            RemovetElementFromListByIndex(idx);
            listaPosicElementosSel.RemoveAt(idx);
            // The marker is taken off the surface while it can still be reached by idx, and only
            // then removed from ListaMarcadores.
            drPage.drSurface.Children.Remove(ListaMarcadores[idx]);
            ListaMarcadores.RemoveAt(idx);
            listaIndexAtCanvas.RemoveAt(idx);
            FrameworkElement firstNew = null;
            if (editConsole != null)
                firstNew = editConsole.FirstSelectedObject();
            // When another element becomes first, its glyphs are removed and created again.
            if (firstNew != firstAnt && firstNew!=null)
            {
                GlifosMisc.QuitaGlifos(firstNew);
                GlifosMisc.CreaGlifosElemento(firstNew);
            }
            AdjustToolBarAndStatusBar2SelectedElements(GetListOfSelectedElements());
            ElemDibujo selectedElement = SelectedItem.Tag as ElemDibujo;
            TracerScreen.WriteLine("RemoveItemFromSelectionGroup, {0}", selectedElement.elem.ToString());
            drPage.RefrescaProperties();
            drPage.UpdateIEDList();
        }

        public void RemoveAllSelectionsFromPreviousPage()
        {
            // Clears the selection on the active block page's previous page without deleting any
            // elements.
            RemoveAllSelections(superBlockPagesList.ActiveBlockPage.PreviousPage, false);
        }

        public void RemoveAllSelections(DrawingPage drPage, bool deleteElements)
        {
            // By default linked elements are included and the last flag is true.
            RemoveAllSelections(drPage, deleteElements, true, true);
        }

        public void RemoveAllSelections(DrawingPage drPage, bool deleteElements, bool deleteLinkedElements)
        {
            // Same as above, but the caller chooses whether linked elements are included, with the
            // last flag still true.
            RemoveAllSelections(drPage, deleteElements, deleteLinkedElements, true);
        }
        #endregion Borrado de la selección de items
    }
}

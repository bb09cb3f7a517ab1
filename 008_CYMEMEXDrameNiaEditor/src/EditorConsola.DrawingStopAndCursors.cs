using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

using Xceed.Wpf.Toolkit;

using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.TracerScreen;

using Cymemex.Common.ResourceLibrary.SVG;
using static CYMEMEX.DrameNia.Editor.CYMEMEX_Misc;
using static CYMEMEX.DrameNia.Editor.GestionDibujos;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Lógica de interacción para EditorConsola.xaml
    /// </summary>
    public partial class EditorConsola : UserControl
	{
		public void StopDrawingElement(Point stopPoint)
		{
            TracerScreen.WriteLine("stopPoint={0}", stopPoint);
            statView.ResetMsgAtStatus();

			bool reset_elem_dibujando = false;
			if (elemDibujando == null) return;
			string tooltext = null;

			//  Eliminamos formas accidentales
			if (elemDibujando.tipo_elem == Tool.ELLIPSE || elemDibujando.tipo_elem == Tool.RECTANGLE)
				if (double.IsNaN (elemDibujando.elem.Height) || double.IsNaN (elemDibujando.elem.Width)) {
                    GetActivePage().drSurface.Children.Remove (elemDibujando.elem);
					return;
				}

			//  Eliminamos trazos accidentales
			if (!(elemDibujando.elem.Height <= 2 || elemDibujando.elem.Width <= 2) ||
				//  Y las imágenes que se pueden colocar directamente
				elemDibujando.elem is System.Windows.Controls.Image) {

				// StopDrawingPath returns false when it has already removed or abandoned the
				// element. Only a true result goes on to undo and the tooltip.
				if (StopDrawingPath (GetActivePage(), elemDibujando, stopPoint, ref reset_elem_dibujando, tooltext)) {

					//  Línea estándar
					//  Deshacemos la normalización sólamente para la línea estándar
					//  La deshacemos realmente al traducir a SVG y volverla a normalizar a partir de sus puntos de inicio y final para grabarlo en disco
					//   es decir, a posteriori, ya que en el momento de seleccionar el icono para dibujar una línea, no sabemos como la va a editar el usuario (desde izquierda a derecha o viceversa)
					if (elemDibujando.tipo_elem == Tool.LINE) {
                        if (flgUseStandardLine) {
                            var drawingLine = elemDibujando.elem as Line;
                            // A line whose two ends coincide has zero length and is dropped before
                            // normalisation.
                            if (drawingLine.X1 == drawingLine.X2 && drawingLine.Y1 == drawingLine.Y2) {
                                GetActivePage().drSurface.Children.Remove(elemDibujando.elem);
                                return;
                            }
                            // La normalización de línea puede modificar la posicion del elemento
                            //  La normalización implica que debe tener x1 <= x2 ; x1 >= x2  y  y1 <= y2 ;   y1 >= y2
                            //  así pues la normalización no siempre es < 0 existe la posibilidad de x1 igual x2 and/or y1 igual y2 
                            //  Conservamos este incremento de posición y lo acumulamos a la posición del elemento, ya que muchas operaciones realizan cálculos para determinar puntos de conexión de las líneas que contemplan la posic. del elemento
                            //      sin obtener esta posición ORIGINAL, los cálculos de posición dependerán de su dx y dy
                            Point ptNormOffset = NormalizeLine(drawingLine);
                            // NormalizeLine changes the end points and returns how far the origin
                            // moved. Adding that offset to Canvas.Left/Top keeps the line where
                            // the user drew it. For example, Left 100 with offset -30 gives Left
                            // 70, with the points shifted by +30.
                            System.Windows.Controls.Canvas.SetLeft(drawingLine, (double)drawingLine.GetValue(System.Windows.Controls.Canvas.LeftProperty) + ptNormOffset.X);
                            System.Windows.Controls.Canvas.SetTop(drawingLine, (double)drawingLine.GetValue(System.Windows.Controls.Canvas.TopProperty) + ptNormOffset.Y);
                            drawingLine.UpdateLayout();
                        }
                        else {
                            var drawingLine = elemDibujando.elem as ExtendedLine;
                            if (drawingLine.X1 == drawingLine.X2 && drawingLine.Y1 == drawingLine.Y2) {
                                GetActivePage().drSurface.Children.Remove(elemDibujando.elem);
                                return;
                            }
                            // The Canvas position is read before NormalizeLine runs, so the offset
                            // is applied to the original position.
                            Point ptElemDibOffset = new Point((double)drawingLine.GetValue(System.Windows.Controls.Canvas.LeftProperty), (double)drawingLine.GetValue(System.Windows.Controls.Canvas.TopProperty));
                            // La normalización de línea puede modificar la posicion del elemento
                            //  La normalización implica que debe tener x1 <= x2 ; x1 >= x2  y  y1 <= y2 ;   y1 >= y2
                            //  así pues la normalización no siempre es < 0 existe la posibilidad de x1 igual x2 and/or y1 igual y2 
                            //  Conservamos este incremento de posición y lo acumulamos a la posición del elemento, ya que muchas operaciones realizan cálculos para determinar puntos de conexión de las líneas que contemplan la posic. del elemento
                            //      sin obtener esta posición ORIGINAL, los cálculos de posición dependerán de su dx y dy
                            Point ptNormOffset = NormalizeLine (drawingLine);
                            System.Windows.Controls.Canvas.SetLeft(drawingLine, ptElemDibOffset.X + ptNormOffset.X);
                            System.Windows.Controls.Canvas.SetTop(drawingLine, ptElemDibOffset.Y + ptNormOffset.Y);
                            drawingLine.UpdateLayout();
                        }
                    }

					if (elemDibujando.tipo_elem == Tool.HIGHLIGHTERTEXT) {
						ReadTextFromWindow(GetActivePage(), elemDibujando, stopPoint);
					}

					if (elemDibujando.tipo_elem == Tool.IMAGE) {
						// The drag rectangle runs from the point where drawing started to the
						// release point, in either direction. For example, a start of (200,100)
						// and a stop of (150,160) give a size of 50 x 60.
						Size imgcutSize = new Size(Math.Abs(stopPoint.X - ptStartMouseElDrawing.X), Math.Abs(stopPoint.Y - ptStartMouseElDrawing.Y));
						RemoveSelectionSquare(GetActivePage());
						System.Windows.Controls.Image img = elemDibujando.elem as System.Windows.Controls.Image;

						//Pintamos en pantalla para una mayor agilidad
						Uri uriFuenteImagen;

						// If no image file is chosen, the placeholder image is removed and nothing
						// reaches undo.
						if (!CYMEMEX_ImgMngr.SelectImageSourceFromFile (ref img, out uriFuenteImagen, superBlockPagesList.ActiveBlockPage.SettingRanges.GetGraphFiles(), superBlockPagesList.ActiveBlockPage.IsMonoChrome))
						{
							GetActivePage().drSurface.Children.Remove(elemDibujando.elem);
							return;
						}
						Cymemex.Common.ICFDataManager.Models.ScreenDef scrdef = GetActivePage().ObtenPageDef();
						// The image scale comes from the page definition, or 1 when the page has
						// none.
						if (scrdef != null)
							elemDibujando.escala = scrdef.GetPageDefImageScale(GetActivePage().pageSubType);
						else
							elemDibujando.escala = 1;

                        // A drag bigger than twice the scale on both axes stretches the image to
                        // the dragged box. Otherwise it is a click, and the image keeps its source
                        // size times the scale with its proportions.
                        if (imgcutSize.Height > 2 * elemDibujando.escalaY && imgcutSize.Width > 2 * elemDibujando.escalaX)
                        {
                            img.Height = imgcutSize.Height;
                            img.Width = imgcutSize.Width;
                            img.Stretch = Stretch.Fill;
                        }
                        else
                        {
                            img.Width = img.Source.Width * elemDibujando.escalaX;
                            img.Height = img.Source.Height * elemDibujando.escalaY;
                            img.Stretch = Stretch.Uniform;
                        }
                        // Layout is updated now so later size and position reads see the new image
                        // size.
                        img.UpdateLayout();
                        this.UpdateLayout();
					}

					// Accessories are added after all position and size changes, so they fit the
					// final geometry.
					CustomizeFrameworkElementAccesories(GetActivePage().pageType, elemDibujando.elem, false);

					if (reset_elem_dibujando && elemDibujando.tipo_elem == Tool.CONNECTION)
						tooltext = ConnectionMngr.ConexionToolTip(elemDibujando);

					if (tooltext != null)
						elemDibujando.elem.ToolTip = tooltext;

					List<ElemDibujo> addedElements = null;
                    // On position pages the same element is also inserted into the linked
                    // diagrams. Each copy returned gets its own undo entry.
                    if (GetActivePage().isPosition)
                    {
                        // la posicion esta ya normalizada
                        elemDibujando.positionConf = new PositionElementInfo(GetActivePage().Svg, elemDibujando);
                        addedElements = PosMngr.InsertElementAtLinkedSLDs(this, GetActivePage(), elemDibujando, null, new Point(ptStartMouseElDrawing.X, ptStartMouseElDrawing.Y));
                    }

					int i = 0;

					if (addedElements != null)
                    {
                        // Undo indices run from 1 to n for the linked copies. The drawn element
                        // then gets n+1, because i equals Count after the loop, or 1 when there
                        // are no copies.
                        for (i = 0; i < addedElements.Count; i++)
                            GetActivePage().undoObject.InsertInUnDoRedoForInsert(addedElements[i].elem, i + 1, false, false);
                    }

				    GetActivePage().undoObject.InsertInUnDoRedoForInsert(elemDibujando.elem, i + 1, false, false);

					// The drawing element is reset only when a connection has just been completed.
					if (reset_elem_dibujando)
						elemDibujando = new ElemDibujo (this, Tool.NONE, null);
				}
			}
			else
				GetActivePage().drSurface.Children.Remove(elemDibujando.elem);
		}

		/// <summary>
		/// Only ortho-lines, pencil strokes, polylines and connections are handled here. Any other
		/// tool returns true straight away. False means the path was removed or the connection
		/// failed.
		/// </summary>
		public bool StopDrawingPath(DrawingPage drPage, ElemDibujo pathDibujando, Point stopPoint, ref bool reset_elem_dibujando, string tt)
		{
			if (pathDibujando.tipo_elem == Tool.ORTOLINE ||
				pathDibujando.tipo_elem == Tool.PENCIL ||
				pathDibujando.tipo_elem == Tool.POLYLINE ||
				pathDibujando.tipo_elem == Tool.CONNECTION) {

				Path path = pathDibujando.elem as Path;

				//	Mientras dibujamos, normalmente se pincha desde una posicion
				//	en la que iremos creando segmentos pasos, y puntos finales.
				//	Estos segmentos pueden estar en valores negativos. Lo que implica salirnos
				//	fuera del margen de nuestra canvas, y que nuestro path, ya no recoge las x,y
				//	correctas. Hay que NORMALIZAR, cuando el path se consolide llevándolo a
				//	sus valores reales. Es decir que sea compatible con este formato:
				/*
				<Path Stroke="#00826600" StrokeThickness="3" Fill="#00646400">
				<Path.Data>
				<PathGeometry>
				<PathGeometry.Figures>
				<PathFigureCollection>
				<PathFigure StartPoint="491,407" IsClosed="false">
				<PathSegmentCollection>
				<LineSegment Point="477,405.5" />
				<LineSegment Point="488.5,418" />
				<LineSegment Point="515,438.5" />
				<LineSegment Point="653,493.5" />
				*/
				//  La traducción de path no incluye la tranformación de EditorToSVG, así pues normalizamos el path respecto del espacio del editor, debemos incluir los cálculos para la tranformación
				//  Si la transformación solamente es un offset, la normalización se producirá después de su aplicación:  dx = 5, dy = 10
				//  Si la transformación fuese un flip horizontal, el offset ya no sería un offset, sino un absoluto de ancho o alto menos la posición: dx = ancho - X
				Point normalizeOffset = NormalizePath (path);
				// The path is shifted only when normalisation moved its origin into negative
				// values, so the shape stays on screen where it was drawn.
				if (normalizeOffset.X < 0 || normalizeOffset.Y < 0) {
					//  Recuperamos el punto inicial del path (para nada de utilidad el StartPosition del path)
					Point pathPos = 
					                new Point (System.Windows.Controls.Canvas.GetLeft (path), System.Windows.Controls.Canvas.GetTop (path));

					//  Normalizamos						
					drPage.SetLeft (path, pathPos.X + normalizeOffset.X);
					drPage.SetTop (path, pathPos.Y + normalizeOffset.Y);
				}

				//	Si el path no tiene segmentos, estamos hablando de una doble pulsacion
				//	Por lo tanto tenemos que eliminar el path.
				if (pathDibujando.tipo_elem == Tool.ORTOLINE || pathDibujando.tipo_elem == Tool.CONNECTION) {
					PathGeometry pathGeometry = path.Data as PathGeometry;
					PathFigure myPathFigure = pathGeometry.Figures[0];

					// A path with no segments comes from a double click. It is removed and the
					// tool goes back to none with an arrow cursor.
					if (myPathFigure.Segments.Count == 0) { 
						drPage.drSurface.Children.Remove (pathDibujando.elem);
                        toolBoxView.SelectedTool = Tool.NONE;
						drPage.SetCursor2Drawing (System.Windows.Input.Cursors.Arrow); 

						if (pathDibujando.tipo_elem == Tool.CONNECTION) {
							bool bFound = false;
							// For a connection, the cursor is updated for any connector left under
							// the release point.
							ElemDibujo elem_debajo = ObtenConectorDebajo (drPage.drSurface, stopPoint, ref bFound);
							if (elem_debajo != null)
								GestionaCursorConector (elem_debajo);
						}

						// The type is cleared so the caller cannot treat this element as a live
						// path.
						pathDibujando.tipo_elem = Tool.NONE;
						return false;
					}

					//	Si el Path tiene 1 segmento, comprobamos si se ha pintado en horizontal o verticalmente
					//	Para comprobar el metodo de agarrarse del mouse.

					if (myPathFigure.Segments.Count == 1) {
						// With a single segment, equal X means the segment is vertical and equal Y
						// means it is horizontal. This sets how the mouse snaps while the line is
						// drawn. A diagonal segment leaves the state unchanged.
						Point minipoint = myPathFigure.StartPoint;
						LineSegment milinesegment = myPathFigure.Segments[0] as LineSegment;
						if (minipoint.X == milinesegment.Point.X)
							Stat_polilinea_dibujando = StatPolilinea.Vertical;
						else if (minipoint.Y == milinesegment.Point.Y)
							Stat_polilinea_dibujando = StatPolilinea.Horizontal;
					}

					//	Si nos han pintado una conexion
					if (pathDibujando.tipo_elem == Tool.CONNECTION)
						if (!StopDrawingConnection (drPage, pathDibujando, myPathFigure, path, tt, ref reset_elem_dibujando))
							return false;
				}
			}

			return true;
		}

		/// <summary>
		/// This is called once the final point is in place. It succeeds only when a connector lies
		/// under the path end and Try2MakeConection reports no errors.
		/// </summary>
		public bool StopDrawingConnection (DrawingPage drPage, ElemDibujo pathDibujando, PathFigure myPathFigure, Path tmpPath, string tt, ref bool reset_elem_dibujando)
		{
			//  A esta altura ya ha sido posicionado el conector en el ultimo punto del path, incluyendo desplazamiento o escalados y comprobada su validez respecto del espacio de edición
			bool bFound = true;
			reset_elem_dibujando = false;
			// Segment points are relative to the path, so the path's Canvas position is added to
			// get surface coordinates. For example, a path at (100,50) whose last point is (30,20)
			// ends at (130,70).
			LineSegment lseg = (LineSegment)myPathFigure.Segments[myPathFigure.Segments.Count - 1];

			//  Validación del punto final del path respecto de la posición del tmpPath que es el que recoje la posición definitiva para la línea en cuestión.
			Point pto = new Point(System.Windows.Controls.Canvas.GetLeft(tmpPath) + lseg.Point.X, System.Windows.Controls.Canvas.GetTop(tmpPath) + lseg.Point.Y);
			ElemDibujo elem_debajo = ObtenConectorDebajo(drPage.drSurface, pto, ref bFound);

            // With no connector under the end, the connection is not made and the caller skips
            // undo.
            if(elem_debajo == null) return false;

            // The result is always shown to the user, whether the link succeeded or failed.
            ConnectionErrors iPortError = Try2MakeConection(drPage, pto, pathDibujando, conector_origen, elem_debajo, new Func<object, bool>(cbUpdateIEDGroupBorder));
            ShowConnectionResult(iPortError);
            if (iPortError != ConnectionErrors.NoErrors)
            {
                // A rejected link removes the drawn path so no dangling connection stays on the
                // page.
                drPage.drSurface.Children.Remove(pathDibujando.elem);
                return false;
            }
            else
            {
                tt = ConnectionMngr.ConexionToolTip(pathDibujando);
                // After a successful link the drawing element is reset and the tool returns to
                // none.
                reset_elem_dibujando = true;
                toolBoxView.SelectedTool = Tool.NONE;
                drPage.SetCursor2Drawing (System.Windows.Input.Cursors.Arrow);

                // Modified pages of the active block are written back to global data once the link
                // exists.
                superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();

                return true;
            }
        }

        /// <summary>
        /// This callback is passed to Try2MakeConection. It returns true only when the object is an
        /// IED and its group border has been updated.
        /// </summary>
        public bool cbUpdateIEDGroupBorder(object obj)
        {
            if (obj != null && obj is Cymemex.Common.ICFDataManager.Models.IED)
            {
                ElemDibujo elemIED = GetIEDasElemDibujo(GetActivePage(), obj as Cymemex.Common.ICFDataManager.Models.IED);
                UpdateIEDGroupBorder(elemIED);
                return true;
            }
            return false;
        }

        public void UpdateIEDGroupBorder(ConectionAtElemDibujo cnDib)
        {
            if(cnDib.hostIEDElemDib != null)
                UpdateIEDGroupBorder(cnDib.hostIEDElemDib);
        }

        /// <summary>
        /// Inside an IED surface, the first rectangle with stroke 3 is set back to stroke 1. Later
        /// rectangles with stroke 3 are not touched.
        /// </summary>
        public void UpdateIEDGroupBorder(ElemDibujo cnDib)
        {
            if(cnDib != null)
                if(cnDib.elem != null && cnDib.elem is DrawingSurface)
                {
                    DrawingSurface drawSurf = cnDib.elem as DrawingSurface;
                    for(int i =0; i < drawSurf.Children.Count; i++)
                        if(drawSurf.Children[i] is Rectangle)
                        {
                            if((drawSurf.Children[i] as Rectangle).StrokeThickness == 3)
                            {
                                (drawSurf.Children[i] as Rectangle).StrokeThickness = 1;
                                this.UpdateLayout();
                                break;
                            }
                        }
                }
        }

        /// <summary>
        /// Each error shows its translated message with the main window as owner. Success shows a
        /// message only when showConnectionEstablished is set. Self-connection and element-count
        /// errors show nothing.
        /// </summary>
        public void ShowConnectionResult(ConnectionErrors result)
        {
            switch (result)
            {
                case ConnectionErrors.NoErrors:
                    if(showConnectionEstablished)
                        Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgConnectionEstablished"), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case ConnectionErrors.LinkConnectionAlreadyExists:
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgConnectorAlreadyInUse"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ConnectionErrors.IncompatibleWithEditorType:
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgIncompatiblePorts"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ConnectionErrors.SignalIsAlredyConnected:
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgIEDSAlreadyConnected"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ConnectionErrors.DeleteIedIsAtAnotherDB:
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgIEDisNotAtDB"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case ConnectionErrors.CannotConnectWithItself:
                    break;
                case ConnectionErrors.SeveralumberOfElements:
                    break;
            }
        }

        /// <summary>
        /// Opens the text dialog near the click point. Returns true only when the text changed,
        /// ignoring case. Cancel or any exception returns false.
        /// </summary>
        public bool ReadTextFromWindow (DrawingPage drPage, ElemDibujo elemDib, Point editionPoint)
		{
			try {
                ExtendedTextBlock textBlock = elemDib.elem as ExtendedTextBlock;
				string oldText = textBlock.Text;

				// The 310 x 110 dialog is kept inside the drawing. X is clamped, for example a
				// width of 800 with X at 600 gives 490. Near the bottom the dialog moves 120 up,
				// otherwise 15 down.
				if (editionPoint.X + 310 > drPage.drawingSize.Width)
					editionPoint.X = drPage.drawingSize.Width - 310;
				if (editionPoint.Y + 110 > drPage.drawingSize.Height)
					editionPoint.Y = editionPoint.Y - 120;
				else
					editionPoint.Y += 15;

				// ShowDialog positions the window in screen coordinates, so the surface point is
				// converted first.
				editionPoint = drPage.drSurface.PointToScreen (editionPoint);

				TextEditor ventana = new TextEditor (textBlock.Text, editionPoint, superBlockPagesList.ActiveBlockPage.SettingRanges.maxChars);
				bool? showResult = ventana.ShowDialog ();

				if (showResult != null && showResult == true) {
					textBlock.Text = ventana.GetText ();
					// A NaN width lets the text block size itself to the new text.
					textBlock.Width = Double.NaN;

					// Empty text becomes "[]" so the block stays visible and can be selected. The
					// comparison below uses this substituted value.
					if (textBlock.Text.Length == 0)
						textBlock.Text = "[]";

					ventana.Close ();

					if (String.Compare (oldText, textBlock.Text, true) == 0)
						return false;

					return true;
				}

				ventana.Close ();
			} catch {
				return false;
			}

			return false;
		}

		private void CargaCursores()
		{
			cur_line = CargaCursor("Line.cur");
			cur_polyline = CargaCursor ("Polyline.cur");
			cur_ortoline = CargaCursor ("Ortoline.cur");
			cur_conexion = CargaCursor ("Conexion.cur");
			cur_conexion_ok = CargaCursor ("Conexion_ok.cur");
			cur_conexion_prohibida = CargaCursor ("Conexion_prohibida.cur");
			cur_rectangle = CargaCursor ("Rectangle.cur");
			cur_ellipse = CargaCursor ("Ellipse.cur");
			cur_pencil = CargaCursor ("Pencil.cur");
			cur_text = CargaCursor ("Text.cur");
			cur_image = CargaCursor("Image.cur");
		}

		/// <summary>
		/// Loads a cursor from dir_cursores. On any failure it logs an IO error and returns the
		/// cross cursor, so the result is never null.
		/// </summary>
		private Cursor CargaCursor (string fichero_cursor)
		{				
			string fullfileName = null;
			Cursor tmpcursor = null;

			try {
				fullfileName = dir_cursores + "\\" + fichero_cursor;
				tmpcursor = new Cursor (fullfileName);
			} catch (Exception excp) {
				Cymemex.Common.CentralError.CentralConsoleAndErrorManager.AddError(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR,
					Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorDetails.IO_ERROR, "Exception message: " + excp.Message, null);
				return Cursors.Cross;
			}

			return tmpcursor;
		}

        /// <summary>
        /// Freeform uses the line cursor. Tools not listed leave the current cursor as it is.
        /// </summary>
        private void SetCursor2SelectedTool(Tool selectedTool)
        {
            switch (selectedTool)
            {
                case Tool.NONE:
                    GetActivePage().SetCursor2Drawing(Cursors.Arrow);
                    break;
                case Tool.LINE:
                    GetActivePage().SetCursor2Drawing(cur_line);
                    break;
                case Tool.FREEFORM:
                    GetActivePage().SetCursor2Drawing(cur_line);
                    break;
                case Tool.POLYLINE:
                    GetActivePage().SetCursor2Drawing(cur_polyline);
                    break;
                case Tool.ORTOLINE:
                    GetActivePage().SetCursor2Drawing(cur_ortoline);
                    break;
                case Tool.CONNECTION:
                    GetActivePage().SetCursor2Drawing(cur_conexion);
                    break;
                case Tool.PENCIL:
                    GetActivePage().SetCursor2Drawing(cur_pencil);
                    break;
                case Tool.RECTANGLE:
                    GetActivePage().SetCursor2Drawing(cur_rectangle);
                    break;
                case Tool.ELLIPSE:
                    GetActivePage().SetCursor2Drawing(cur_ellipse);
                    break;
                case Tool.HIGHLIGHTERTEXT:
                    GetActivePage().SetCursor2Drawing(cur_text);
                    break;
                case Tool.IMAGE:
                    GetActivePage().SetCursor2Drawing(cur_image);
                    break;
            }
        }

		/// <summary>
		/// This runs on mouse moves while no button is pressed. It does nothing while a drawing
		/// tool chosen by the user is active, unless that tool was set by hovering
		/// (tool_contagiada) or is the connection tool.
		/// </summary>
		public void SetMousePointer(Point mousePP, bool LeftButtonPressed)
		{
			if (LeftButtonPressed) return;

			if (toolBoxView.SelectedTool != Tool.NONE && toolBoxView.SelectedTool != Tool.CONNECTION && !toolBoxView.tool_contagiada) return;

			bool bFound = true;
			ElemDibujo elem_debajo = ObtenConectorDebajo(GetActivePage().drSurface, mousePP , ref bFound);

			//	Si estamos encima de un conector y no esta ya unido a algo, el cursor se convierte
			//	en una cruz, y seleccionamos la herramienta de conexión. Igual que si estamos
			//	dibujando una cadena de un extremo a otro.
			if (elem_debajo != null) {

				// A free connector under the pointer arms the connection tool and records it as
				// the origin for StopDrawingConnection.
				if (elem_debajo.comsConn.extremo == null) {
                    GetActivePage().SetCursor2Drawing(cur_conexion);
					toolBoxView.SelectedTool = Tool.CONNECTION;
					conector_origen = elem_debajo;
					TracerScreen.WriteLine("Conector origen inicializado");
					return;
				}

			} else {

				// Leaving every connector while not drawing cancels the connection tool and
				// removes a connection element that has no connectors.
				if (Canvas_State != CanvasState.Drawing &&
					toolBoxView.SelectedTool == Tool.CONNECTION) {
					//  Eliminamos los CONNECTORES NO CONECTADOS
					if (elemDibujando != null)
					if (elemDibujando.tipo_elem == Tool.CONNECTION && elemDibujando.elem != null)
						if (elemDibujando.comsConn.conectores == null) {
							GetActivePage().drSurface.Children.Remove (elemDibujando.elem); 
							elemDibujando = new ElemDibujo (this, Tool.NONE, null);
						}
                    GetActivePage().SetCursor2Drawing(Cursors.Arrow);
					toolBoxView.SelectedTool = Tool.NONE;
					Canvas_State = CanvasState.Idle;
				}
			}

			if (elem_debajo != null) {

				// Hovering over a connector that has no selector picks that element up again.
				// Polylines and ortho-lines get their own tool so they can be extended.
				// tool_contagiada marks the tool as set by hovering.
				if (elem_debajo.Selector == null && toolBoxView.SelectedTool == Tool.NONE) {
					elemDibujando = elem_debajo;

					if (elem_debajo.tipo_elem == Tool.POLYLINE) {
                        GetActivePage().SetCursor2Drawing(cur_polyline);
                        toolBoxView.SelectedTool = Tool.POLYLINE;
					} else if (elem_debajo.tipo_elem == Tool.ORTOLINE) {
                        GetActivePage().SetCursor2Drawing(cur_ortoline);
                        toolBoxView.SelectedTool = Tool.ORTOLINE;
                    }

					toolBoxView.tool_contagiada = true;
					return;
				} 
			} 
			else
			{
				// A tool set by hovering is dropped once the pointer leaves the connector, unless
				// drawing has started.
				if (toolBoxView.tool_contagiada && Canvas_State != CanvasState.Drawing) {
                    GetActivePage().SetCursor2Drawing(Cursors.Arrow);
                    toolBoxView.SelectedTool = Tool.NONE;
					Canvas_State = CanvasState.Idle;
					toolBoxView.tool_contagiada = false;
				}
			}

			// From here on only the plain selection cursor is decided.
			if (toolBoxView.SelectedTool != Tool.NONE) return;

			//  Si es un selector, vemos el cursor no seleccionado
			FrameworkElement elem = superBlockPagesList.ActiveBlockPage.ActivePage.drSurface.InputHitTest(mousePP) as FrameworkElement;
			if (elem == null) {
				GetActivePage().SetCursor2Drawing(Cursors.Arrow);
				return;
			}
			// Selector handles get the move cursor. Other elements get it only when they are
			// selectable.
			if (CYMEMEX_Misc.IsSelector (elem)) {
                GetActivePage().SetCursor2Drawing(Cursors.SizeAll);
				return;
			}

			//	Si no es un elemento seleccionable, cambiamos el cursor.
			if (!GestionDibujos.IsItemSelectable(elem)) 
				GetActivePage().SetCursor2Drawing(Cursors.Arrow);
			else 
				GetActivePage().SetCursor2Drawing(Cursors.SizeAll);
		}

		/// <summary>
		/// Returns the first connector whose rectangle contains the point, or null. seleccionado
		/// tells whether the connector's outermost container has a selector, and it stays true when
		/// nothing is hit.
		/// </summary>
		public static ElemDibujo ObtenConectorDebajo(DrawingSurface drSurface, Point mousePP, ref bool seleccionado)
		{
			mousePP = new Point (mousePP.X + 0.0, mousePP.Y + 0.0);
			seleccionado = true;

			List<ElemDibujo> lista_elementos = new List<ElemDibujo>();
			GestionDibujos.ObtenElementosEnCanvas(drSurface, lista_elementos, true, new GestionDibujos.condicion_fe (GestionDibujos.EsConector));

			// https://docs.microsoft.com/en-us/dotnet/csharp/programming-guide/generics/using-foreach-with-interfaces
			foreach (ElemDibujo tmp_elem in lista_elementos) {
				Rectangle tmprectangle = tmp_elem.elem as Rectangle;
				FrameworkElement contenedor =  SelectorMngr.ObtenContenedorMaximo (tmp_elem.elem);
				ElemDibujo ed_tmpelem = contenedor.Tag as ElemDibujo;

					// The connector's Canvas position is relative to its outermost container, so
					// the two are added. For example, a container at (200,100) and a rectangle at
					// (40,10) give (240,110). The edges count as inside.
					double x = System.Windows.Controls.Canvas.GetLeft(ed_tmpelem.elem) + (double)tmprectangle.GetValue(System.Windows.Controls.Canvas.LeftProperty);
					double y = System.Windows.Controls.Canvas.GetTop(ed_tmpelem.elem) + (double)tmprectangle.GetValue(System.Windows.Controls.Canvas.TopProperty);
					if ( x <= mousePP.X && mousePP.X <= x + (double)tmprectangle.Width) 
						if ( y <= mousePP.Y && mousePP.Y <= y + (double)tmprectangle.Height) {

							if (ed_tmpelem.Selector != null)
								seleccionado = true;
							else
								seleccionado = false;

							return tmp_elem;
						}
			}

			return null;
		} 



		/// <summary>
		/// Writes the position, size and type of every element on the surface to the trace,
		/// formatted to two decimals.
		/// </summary>
		public static void VuelcaElementosSurface(DrawingSurface drSurface, Point mousePP)
		{
			List<ElemDibujo> lista_elementos = new List<ElemDibujo>();
			GestionDibujos.ObtenElementosEnCanvas(drSurface, lista_elementos, true);


			TracerScreen.WriteLine("mousePP={0}", mousePP);
			TracerScreen.WriteLine("n_elementos={0}", lista_elementos.Count);


			foreach (ElemDibujo tmp_elem in lista_elementos) {
				double x1 = (double)tmp_elem.elem.GetValue(System.Windows.Controls.Canvas.LeftProperty);
				var s = x1.ToString("F{2}");
				TracerScreen.WriteLine("\tLeft={0},\tTop={1},\tWidth={2},\tHeight={3},\ttipo={4}",
					((double)tmp_elem.elem.GetValue(System.Windows.Controls.Canvas.LeftProperty)).ToString("F2"),
					((double)tmp_elem.elem.GetValue(System.Windows.Controls.Canvas.TopProperty)).ToString("F2"),
					tmp_elem.elem.Width.ToString("F2"),
					tmp_elem.elem.Height.ToString("F2"),
					tmp_elem.tipo_elem.ToString()
				);
			}
		} 


		//  Esta funcion sirve para obtener una polilínea próxima
		private ElemDibujo ObtenOrtolinea_o_PolilineaProxima (Point mousePP)
		{
			//  Filtrara solamente elementos FrameworkElement
			DrawingSurface drSurface = GetActivePage().drSurface;
			foreach (var obj in drSurface.Children) {
				if (!(obj is FrameworkElement))
					continue;

				FrameworkElement myFrameworkElement = obj as FrameworkElement;
				if (myFrameworkElement.Tag == null)
					continue;

				// Glyph tags are skipped, as are child parts whose tag points to a different
				// element, so only whole paths are tested.
				if (myFrameworkElement.Tag is Glifo) 
					continue;

				ElemDibujo myElemDibujo = myFrameworkElement.Tag as ElemDibujo;
				if (myElemDibujo.elem != myFrameworkElement) 
					continue;

				if (myElemDibujo.tipo_elem != Tool.ORTOLINE && myElemDibujo.tipo_elem != Tool.POLYLINE)
					continue;

				LinkedList<Point> pathPoints = CYMEMEX_Misc.DamePuntosPath (myElemDibujo.elem as Path);

				//  Recuperamos los puntos inicio y final
				Point pathStartPoint             = new Point (System.Windows.Controls.Canvas.GetLeft (myFrameworkElement) + pathPoints.First.Value.X, System.Windows.Controls.Canvas.GetTop (myFrameworkElement) + pathPoints.First.Value.Y);
				if (PuntosProximos (mousePP, pathStartPoint, 10))
					return myElemDibujo;

				Point pathFinishPoint = 		     new Point (System.Windows.Controls.Canvas.GetLeft (myFrameworkElement) + pathPoints.Last.Value.X, System.Windows.Controls.Canvas.GetTop (myFrameworkElement) + pathPoints.Last.Value.Y);
				if (PuntosProximos (mousePP, pathFinishPoint, 10))
					return myElemDibujo;
			}

			//  Si llegamos aquí es que no hemos encontrado elementos
			return null;
		}

		/// <summary>
		/// Builds three icon-and-combo pairs in this order: border colour, fill colour and page
		/// background. All three share the same drop-down-opened handler.
		/// </summary>
		public void AddColorSelector2ToolBar(ToolBarTray homeTray)
		{
			ColorToolbar = new ToolBar();
			homeTray.ToolBars.Add(ColorToolbar);

			//  BORDER COLOR

			Image img = new Image();
			img.Stretch = Stretch.None;
			img.Width = 25;
			img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/BorderColor.png"));
			ColorToolbar.Items.Add(img);

			ColorBordeCBox = new ComboBoxColorSelector("DrawingColorSelection");
            ColorBordeCBox.FillColorSelectionComboWithList(PrgDef.listColorsBorde);
            ColorBordeCBox.CallBackSelectionChanged = new Func<object, SelectionChangedEventArgs, bool>(CboxColorBorde_SelectionChanged);
			ColorBordeCBox.DropDownOpened += new EventHandler (CboxColor_DropDownOpened);
			ColorBordeCBox.IsEnabled = true;
			ColorToolbar.Items.Add(ColorBordeCBox);

			//  FILL COLOR

			img = new Image();
			img.Stretch = Stretch.None;
			img.Width = 25;
			img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/FillColor.png"));
			ColorToolbar.Items.Add(img);

			ColorFondoCBox = new ComboBoxColorSelector("DrawingBackgroundColorSelection");
			ColorFondoCBox.FillColorSelectionComboWithList (PrgDef.listColorsFondo);
            ColorFondoCBox.CallBackSelectionChanged = new Func<object, SelectionChangedEventArgs, bool>(CboxColorFondo_SelectionChanged);
			ColorFondoCBox.DropDownOpened += new EventHandler (CboxColor_DropDownOpened);
			ColorFondoCBox.IsEnabled = true;
			ColorToolbar.Items.Add(ColorFondoCBox);


			//  BACKGROUND PAGE COLOR

			img = new Image();
			img.Stretch = Stretch.None;
			img.Width = 25;
			img.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/BackgroundColor.png"));
			ColorToolbar.Items.Add(img);

			ColorPageBackGroundCBox = new ComboBoxColorSelector("DrawingPageColorSelection");
			ColorPageBackGroundCBox.FillColorSelectionComboWithList (PrgDef.listColorsBackGround);
            ColorPageBackGroundCBox.CallBackSelectionChanged = new Func<object, SelectionChangedEventArgs, bool>(CboxColorBackGround_SelectionChanged);
			ColorPageBackGroundCBox.DropDownOpened += new EventHandler (CboxColor_DropDownOpened);
			ColorPageBackGroundCBox.IsEnabled = true;
			ColorToolbar.Items.Add(ColorPageBackGroundCBox);
		}
	} // Fin de la clase
}

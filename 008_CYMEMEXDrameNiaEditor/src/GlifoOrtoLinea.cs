using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using System.Windows.Input;

namespace CYMEMEX.DrameNia.Editor
{
	/// <summary>
	/// Drag handle for a right-angle connector line. Ind points into the first figure's segment
	/// list; it is not used by the start and end handles.
	/// </summary>
	internal class GlifoOrtolinea : Glifo
	{
		private int ind;
		public GlifoOrtoli tipo_glifo_ortoli;
		private System.Windows.Shapes.Path path;
		private PathFigure myPathFigure;

		public int Ind
		{
			get { return ind; }
			set { ind = value; }
		}

		/// <summary>
		/// The path's Tag must be an ElemDibujo, and Data must be a PathGeometry with at least one
		/// figure. Only the first figure is edited.
		/// </summary>
		public GlifoOrtolinea(System.Windows.Shapes.Path path, int ind, GlifoOrtoli go) : base(path.Tag as ElemDibujo, GlifosMisc.CursorParaGlifoOrtoli(go), go)
		{
			Ind = ind;
			this.path = path;
			tipo_glifo_ortoli = go;

			PathGeometry geometry = path.Data as PathGeometry;
			myPathFigure = geometry.Figures[0];

			ElemDibujo ed = path.Tag as ElemDibujo;

			//	En dibujo MxM no aparecen los glifos de los extremos
			if (ed.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.DrawLineFlechaMxM)
			{
				// On MxM arrows the start, end and outermost segment-midpoint handles stay hidden.
				// They still exist and are still positioned.
				if ((go == GlifoOrtoli.Inicial) || (go == GlifoOrtoli.Final))
					this.Local_canvas.Visibility = Visibility.Hidden;

				if ((go == GlifoOrtoli.Vertical) || (go == GlifoOrtoli.Horizontal))
				{
					if ((ind == 0) || (ind == myPathFigure.Segments.Count - 1))
						this.Local_canvas.Visibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// Static, so only one drag can be recorded at a time. InicMovingGlifo fills these and
		/// FinMovingGlifo clears them for any handle of this type.
		/// </summary>
		private static Path path_viejo = null;
		private static Point point_viejo = new Point(0, 0);


		public override Canvas ObtenCanvasParaGlifo()
		{
			return GlifosMisc.ObtenCanvasGlifoNormal(this, 45);
		}

		public static Color color_de_glifo(GlifoOrtoli go)
		{
			switch (go)
			{
				case GlifoOrtoli.Inicial:
				case GlifoOrtoli.Final:
					{
						return Colors.Chocolate;
					}

				case GlifoOrtoli.Esquina:
				case GlifoOrtoli.Vertical:
				case GlifoOrtoli.Horizontal:
					{
						return Colors.White;
					}

				default:
					{
						return Colors.White;
					}
			}
		}

		/// <summary>
		/// Midpoint handles are rotated 45 degrees so they look different from end and corner
		/// handles.
		/// </summary>
		public static double angulo_de_glifo(GlifoOrtoli go)
		{
			switch (go)
			{
				case GlifoOrtoli.Inicial:
				case GlifoOrtoli.Final:
				case GlifoOrtoli.Esquina:
					{
						return 0;
					}

				case GlifoOrtoli.Vertical:
				case GlifoOrtoli.Horizontal:
					{
						return 45;
					}

				default:
					{
						return 0;
					}
			}
		}

		/// <summary>
		/// Figure points are stored unscaled and are multiplied by escalaX before placing the
		/// handle, so only the X scale is used here.
		/// </summary>
		public override void PosicionaGlifo()
		{
			//	El proceso es centrar en el centro del glifo
			if (tipo_glifo_ortoli == GlifoOrtoli.Inicial)
			{
				CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, e_d.elem, CYMEMEX_Misc.EscalaPunto(myPathFigure.StartPoint, e_d.escalaX));
			}
			else
				if (tipo_glifo_ortoli == GlifoOrtoli.Final)
			{
				int n = myPathFigure.Segments.Count;

				LineSegment seg = (LineSegment)myPathFigure.Segments[n - 1];
				CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, e_d.elem, CYMEMEX_Misc.EscalaPunto(seg.Point, e_d.escalaX));
			}
			else
			{
				LineSegment seg = null;

				seg = myPathFigure.Segments[ind] as LineSegment;

				if (tipo_glifo_ortoli == GlifoOrtoli.Esquina)
				{
					CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, e_d.elem, CYMEMEX_Misc.EscalaPunto(seg.Point, e_d.escalaX));
				}
				else
				{
					Point pf = seg.Point;
					Point p_anterior;

					if (ind == 0)
						p_anterior = myPathFigure.StartPoint;
					else
					{
						seg = myPathFigure.Segments[ind - 1] as LineSegment;
						p_anterior = seg.Point;
					}

					// A midpoint handle sits halfway along segment ind. For example, (10,0) to
					// (10,40) places it at (10,20) before scaling.
					CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, e_d.elem, CYMEMEX_Misc.EscalaPunto(new Point(p_anterior.X + ((pf.X - p_anterior.X) / 2.0), p_anterior.Y + ((pf.Y - p_anterior.Y) / 2.0)), e_d.escalaX));
				}
			}
		}

		/// <summary>
		/// Moves the end point by the full offset and moves the previous point along only one axis.
		/// This keeps the last segment vertical or horizontal. Returns true when a segment was
		/// added, because the handles must then be rebuilt.
		/// </summary>
		public static bool GestionaDesplazamientoFin(Point offsetMove, PathFigure myPathFigure)
		{
			LineSegment seg;
			LineSegment seg_p = null;

			bool new_segment = false;

			Point p_anterior;
			PathFigure p_f = myPathFigure;
			int n = p_f.Segments.Count;

			//	Si es el unico segmento hay que dividir el unico segmento que hay en dos
			if (n == 1)
			{
				seg = (LineSegment)p_f.Segments[0];
				Point p_f_p = seg.Point;

				// A single segment is split at half its end coordinates and turned into three
				// segments. For example, an end at (40,20) becomes (20,10),(20,10),(40,20).
				// Splitting at half the end's coordinates only gives the midpoint when StartPoint
				// is (0,0).
				seg.Point = new Point(p_f_p.X / 2, p_f_p.Y / 2);

				LineSegment s = new LineSegment(seg.Point, true);
				myPathFigure.Segments.Add(s);

				s = new LineSegment(p_f_p, true);
				myPathFigure.Segments.Add(s);

				// After the split, n never stays 1, so the StartPoint branches below are not taken
				// for a line that started with one segment.
				n = 3;
				new_segment = true;
			}

			//	Este es el final del todo
			if (n == 1)
				p_anterior = p_f.StartPoint;
			else
			{
				seg_p = (LineSegment)p_f.Segments[n - 2];
				p_anterior = seg_p.Point;
			}
			seg = (LineSegment)p_f.Segments[n - 1];

			Point so = new Point(offsetMove.X, offsetMove.Y);

			//	Desplazo el offset vertical u horizontal en funcion del que toque
			if (seg.Point.X == p_anterior.X)
				so.Y = 0;
			else
				so.X = 0;

			//	Desplazo el anterior con la componente del offset que toque
			if (n == 1)
				p_f.StartPoint = new Point(p_f.StartPoint.X + so.X, p_f.StartPoint.Y + so.Y);
			else
				seg_p.Point = new Point(seg_p.Point.X + so.X, seg_p.Point.Y + so.Y);

			//	Desplazo el punto por donde voy la cantidad del offset
			seg.Point = new Point(seg.Point.X + offsetMove.X, seg.Point.Y + offsetMove.Y);

			return new_segment;
		}

		/// <summary>
		/// The mirror of GestionaDesplazamientoFin for the start: StartPoint takes the full offset
		/// and the first segment's end takes one component. Returns true if a single segment had to
		/// be split.
		/// </summary>
		public static bool GestionaDesplazamientoInic(Point offsetMove, PathFigure myPathFigure)
		{
			bool new_segment = false;

			TracerScreen.WriteLine("GestionaDesplazamientoInic");
			PathFigure p_i = myPathFigure;
			LineSegment seg = myPathFigure.Segments[0] as LineSegment;

			//	Si hay solo un segmento hay que dividirlo en dos
			if (myPathFigure.Segments.Count == 1)
			{
				Point p_i_p = seg.Point;
				seg.Point = new Point(seg.Point.X / 2, seg.Point.Y / 2);

				LineSegment s = new LineSegment(seg.Point, true);
				myPathFigure.Segments.Add(s);

				s = new LineSegment(p_i_p, true);
				myPathFigure.Segments.Add(s);

				new_segment = true;
			}

			//	Movimiento inicial, el punto inicial se mueve la cantida con el offset
			Point so = new Point(offsetMove.X, offsetMove.Y);

			//	Desplazo el offset vertical u horizontal en funcion del que toque
			if (myPathFigure.StartPoint.X == seg.Point.X)
				so.Y = 0;
			else
				so.X = 0;

			p_i.StartPoint = new Point(myPathFigure.StartPoint.X + offsetMove.X, myPathFigure.StartPoint.Y + offsetMove.Y);

			TracerScreen.WriteLine("p_f.StartPoint={0}", p_i.StartPoint);

			//	E incrementa la primera longitud con la componente del offset que toque
			seg.Point = new Point(seg.Point.X + so.X, seg.Point.Y + so.Y);

			return new_segment;
		}

		/// <summary>
		/// A corner handle does not move itself. It forwards the offset to the midpoint handles
		/// before and after it. This relies on the glifos list alternating midpoint and corner
		/// handles, so index ind*2 and (ind+1)*2 are the neighbouring midpoints.
		/// </summary>
		private void GestionaDesplazamientoEsquina(Point offsetMove)
		{
			//	Hay que saber cual de los glifos del mismo elemento es el que se corresponde con el inicial
			int ind_inicial = this.ind * 2;
			int ind_final = (ind + 1) * 2;

			Glifo g_i = this.e_d.glifos[ind_inicial];
			Glifo g_f = this.e_d.glifos[ind_final];

			g_i.GestionaDesplazamiento(offsetMove);
			g_f.GestionaDesplazamiento(offsetMove);
		}
		

		/// <summary>
		/// Moves a whole segment sideways. Both of its ends shift by the same offset, so the
		/// segment keeps its direction. Its neighbours stretch to follow.
		/// </summary>
		private void GestionaDesplazamientoHV(Point offsetMove)
		{
			LineSegment seg_p = null;
			PathFigure p_f = null;

			if (ind == 0)
				p_f = myPathFigure;
			else
				seg_p = myPathFigure.Segments[ind - 1] as LineSegment;

			LineSegment seg = myPathFigure.Segments[ind] as LineSegment;

			switch (tipo_glifo_ortoli)
			{
				// A Vertical handle keeps only the X movement and a Horizontal handle keeps only
				// the Y movement, so the segment slides across its own direction.
				case GlifoOrtoli.Vertical:
				{
					offsetMove.Y = 0;
					break;
				}

				case GlifoOrtoli.Horizontal:
				{
					offsetMove.X = 0;
					break;
				}
			}


			//	Desplazo el anterior la cantidad del offset
			if (ind == 0)
				p_f.StartPoint = new Point(myPathFigure.StartPoint.X + offsetMove.X, myPathFigure.StartPoint.Y + offsetMove.Y);
			else
				seg_p.Point = new Point(seg_p.Point.X + offsetMove.X, seg_p.Point.Y + offsetMove.Y);

			//	Desplazo el punto por donde voy la cantidad del offset
			seg.Point = new Point(seg.Point.X + offsetMove.X, seg.Point.Y + offsetMove.Y);
		}

		public override Point GestionaDesplazamiento(Point offsetMove)
		{
			//	La longitud punteada depende del zoom
			offsetMove = CYMEMEX_Misc.EscalaPunto(offsetMove, 1 / e_d.escalaX);

			Point p = new Point(0, 0);
			bool new_segment = false;

			switch (tipo_glifo_ortoli)
			{
				case GlifoOrtoli.Inicial:
				{
					new_segment = GestionaDesplazamientoInic(offsetMove, myPathFigure);
					break;
				}

				case GlifoOrtoli.Final:
				{
					new_segment = GestionaDesplazamientoFin(offsetMove, myPathFigure);
					break;
				}

				case GlifoOrtoli.Esquina:
				{
					GestionaDesplazamientoEsquina(offsetMove);
					break;
				}

				case GlifoOrtoli.Vertical:
				case GlifoOrtoli.Horizontal:
				{
					GestionaDesplazamientoHV(offsetMove);
					break;
				}
			}

			// Normalizing can shift the path on the canvas. The shift it returns is passed on to
			// the caller.
			p = CYMEMEX_Misc.NormalizaPathYReposiciona(path, e_d.escalaX);

			// Handles hold segment indexes, so once segments are added all handles must be
			// recreated. Otherwise they would point at the wrong segments.
			if (new_segment == true)
			{
				//	Hay que quitar los glifos de la imagen y recalcularlos de nuevo si se ha añadido un segmento en el transcurso del movimiento
				GlifosMisc.QuitaGlifos(this.e_d.elem);
				GlifosMisc.CreaGlifosElemento(this.e_d.elem);
				GlifosMisc.PosicionaGlifos(this.e_d);
			}

			//	Recoloco el rectangulo que rodea al conjunto, arrastra el resto de glifos y llama a la funcion externa que los situa en su lugar
			Rectangle selector = this.e_d.Selector;

			// The selector rectangle frames the path with a 2-unit margin on every side.
			selector.Width = path.ActualWidth + 4;
			selector.Height = path.ActualHeight + 4;

			Canvas.SetLeft(selector, Canvas.GetLeft(path) - 2);
			Canvas.SetTop(selector, Canvas.GetTop(path) - 2);

			GlifosMisc.PosicionaGlifos(this.e_d);

			return p;
		}

		/// <summary>
		/// Runs at drag start. For corners at the end of an arrow, or at an MxM arrow's first
		/// corner, or any arrow corner with LeftShift held, it replaces the corner with a detour of
		/// new segments so the ends keep their direction. It always snapshots the path for undo.
		/// Returns true when segments were added.
		/// </summary>
		public override bool InicMovingGlifo(Point offsetMove)
		{
			bool new_segment = false;

			//	Guardo el punto inicial y el path del elemento para que cuando se produzca el MouseUp realize las operaciones necesarias de undo-redo
			point_viejo = new Point(Canvas.GetLeft(this.e_d.elem), Canvas.GetTop(this.e_d.elem));
			path_viejo = new Path();
			CYMEMEX_Misc.ClonePath(this.e_d.elem as Path, path_viejo, false);
			path_viejo.Tag = null;

			//	Solo se puede mover las esquinas, los glifos que son de posición se ignora
			if (tipo_glifo_ortoli != GlifoOrtoli.Esquina)
			{
				new_segment = false;
			}
			else
			{
				bool segment_normal_en_flecha;

				//	Las flechas hay que detectarlas y tener un tratamiento especial
				if ((e_d.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.DrawLineFlecha) && Keyboard.IsKeyDown(Key.LeftShift))
				{
					//	Se va a cambiar el ángulo de la flecha al producirse el desplazamiento
					segment_normal_en_flecha = true;
				}
				else
				{
					//	Modificacion del inicial en MxM o del final
					segment_normal_en_flecha = ((e_d.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.DrawLineFlechaMxM) && (ind == 0))
						|| (ind == (myPathFigure.Segments.Count - 2));
				}

				//	Si es una flecha y como es normal desplazo en solitario el segmento que se pide
				if (segment_normal_en_flecha)
				{
					new_segment = true;

					//	Se está modificando el inicial o el final de la flecha y he de mover solo dicho elemento
					//	Detecto cual dirección tiene la esquina a mover para moverla en la misma dirección y mantener la condicion ortogonal

					TracerScreen.WriteLine("A-myPathFigure={0}", myPathFigure.ToString());

					//	Para crear un segmento evito que el desplazamiento total sea nulo
					if (offsetMove.X == 0) offsetMove = new Point(offsetMove.X+1, offsetMove.Y);
					// A zero component would create zero-length segments, so each zero component
					// is nudged by 1.
					if (offsetMove.Y == 0) offsetMove = new Point(offsetMove.X, offsetMove.Y+1);

					PathFigure p_m = new PathFigure();

					p_m.StartPoint = myPathFigure.StartPoint;
					LineSegment seg = new LineSegment();

					Point p = myPathFigure.StartPoint;
					Point pf = new Point(0, 0);
					Point pff = new Point(0, 0);

					int n = 0;

					// Copies the segments before the corner unchanged. The same LineSegment
					// objects are shared with the old figure, not copied. p ends as the point
					// before the corner.
					for (n = 0; n < ind; n++)
					{
						p_m.Segments.Add(myPathFigure.Segments[n]);

						seg = myPathFigure.Segments[n] as LineSegment;
						p = seg.Point;
					}

					//	p_m
					seg = myPathFigure.Segments[n] as LineSegment;
					pf = seg.Point;
					n++;

					//	p_m_1
					seg = myPathFigure.Segments[n] as LineSegment;
					pff = seg.Point;
					n++;

					TracerScreen.WriteLine("p_A={0}", p);
					TracerScreen.WriteLine("p_B={0}", pf);
					TracerScreen.WriteLine("p_C={0}", pff);


					//	Calculo los puntos intermedios
					Point pp;
					LineSegment linea = null;


					//	El tramo esta en vertical, debe ir en vertical primero y horizontal despues
					if (p.X == pf.X)
					{
						//	El validez de los puntos intermedios es relativo puesto que el punto intermedio va desplazado la magnitud del movimiento

						//	Parto del anterior y en vertical me muevo la mitad del segmento.
						pp = new Point(p.X, p.Y + (pf.Y - p.Y) / 2);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);


						//	Me muevo en horizontal la magnitud del offset.
						pp = new Point(pp.X + offsetMove.X, pp.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

						//	Me muevo a la posicion final de la esquina del movimiento.
						pp = new Point(pf.X + offsetMove.X, pf.Y + offsetMove.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);


						//	Me muevo en horizontal la mitad de la dist.horizontal.
						pp = new Point(pf.X + (pff.X - pf.X) / 2, pf.Y + offsetMove.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

						//	Me muevo hasta el penultimo punto.
						pp = new Point(pf.X + (pff.X - pf.X) / 2, pff.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);
					}
					else
						if (p.Y == pf.Y)
					{
						pp = new Point(p.X + ((pf.X - p.X) / 2), p.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

						pp = new Point(pp.X, pp.Y + offsetMove.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

						pp = new Point(pf.X + offsetMove.X, pf.Y + offsetMove.Y);
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

						pp = new Point(pf.X + offsetMove.X, pf.Y + ((pff.Y - pf.Y) / 2.0));
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

						pp = new Point(pf.X, pff.Y - ((pff.Y - pf.Y) / 2.0));
						linea = new LineSegment(pp, true);
						p_m.Segments.Add(linea);

					}

					//	Añado los puntos restantes de la ruta antigua
					for (n = ind + 1; n < myPathFigure.Segments.Count; n++)
						p_m.Segments.Add(myPathFigure.Segments[n]);

					TracerScreen.WriteLine("B-myPathFigure={0}", myPathFigure.ToString());
					TracerScreen.WriteLine("myPathFigure_nueva={0}", p_m.ToString());

					//	Coloco en el path la nueva figura. El resto ser recolocaran en el sitio correcto en el evento de MouseMove
					PathGeometry geometry = path.Data as PathGeometry;
					// The figure is replaced rather than edited. myPathFigure must be updated too,
					// or later drags would change a figure that is no longer drawn.
					geometry.Figures[0] = p_m;

					myPathFigure = p_m;
				}
			}//		FIN		Esquinas

			TracerScreen.WriteLine("offsetMove={0}", offsetMove);


			TracerScreen.WriteLine("InicMovingGlifo, e_d.tipo_elem={0}", this.e_d.tipo_elem.ToString());

			return new_segment;
		}

		public override void FinMovingGlifo(DrawingPage drPage)
		{
			Point p_nuevo = new Point(Canvas.GetLeft(this.e_d.elem), Canvas.GetTop(this.e_d.elem));

			Path p_nueva = this.e_d.elem as Path;

			//	Añado la operacion en la lista de undo, si es que existe algo que descartar en la zona del redo
			drPage.undoObject.InsertInUnDoRedoForMoveGlifoPath(point_viejo, path_viejo, p_nuevo, p_nueva);

			path_viejo = null;
			point_viejo = new Point(0, 0);
		}
	}
}

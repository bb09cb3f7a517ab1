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
	/// Handle for one point of a freehand path. Ind -1 means the figure's StartPoint, and any other
	/// value is an index into its segments.
	/// </summary>
	internal class GlifoPencil : Glifo
	{
		private int ind;
		private System.Windows.Shapes.Path path;
		private PathFigure myPathFigure;

		public GlifoPencil(System.Windows.Shapes.Path path, int ind, Cursor cursor) : base(path.Tag as ElemDibujo, cursor)
		{
			this.ind = ind;
			this.path = path;

			PathGeometry geometry = path.Data as PathGeometry;
			myPathFigure = geometry.Figures[0];
		}

		private static Path path_viejo = null;
		private static Point point_viejo = new Point(0, 0);

		public override Canvas ObtenCanvasParaGlifo()
		{
			return GlifosMisc.ObtenCanvasGlifoNormal(this, 0);
		}

		public override void PosicionaGlifo()
		{
			// The start point has no segment, so -1 selects StartPoint.
			if (ind == -1)
			{
				CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, this.e_d.elem, new Point(myPathFigure.StartPoint.X * this.e_d.escalaX, myPathFigure.StartPoint.Y * this.e_d.escalaY));
			}
			else
			{
				TracerScreen.WriteLine("myPathFigure.Segments.Count={0}", myPathFigure.Segments.Count);

				LineSegment seg = myPathFigure.Segments[ind] as LineSegment;
				CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, this.e_d.elem, new Point(seg.Point.X * this.e_d.escalaX, seg.Point.Y * this.e_d.escalaY));
			}
		}
		

		public override Point GestionaDesplazamiento(Point offsetMove)
		{
		//	Lineas.: Primero coloco el conjunto completo en su sitio. Calculo la dif y lo recoloco en la posicion correcta
		//	Pencil.: Calculo la dif y la sumo al que corresponda

			TracerScreen.WriteLine("offsetMove={0}", offsetMove.ToString());

			//	La longitud punteada depende del zoom
			offsetMove = new Point(offsetMove.X / e_d.escalaX, offsetMove.Y / e_d.escalaY);

			// Only the dragged point moves. Freehand paths have no right-angle rule, so
			// neighbouring points stay where they are.
			if (ind == -1)
				myPathFigure.StartPoint = new Point(myPathFigure.StartPoint.X + offsetMove.X, myPathFigure.StartPoint.Y + offsetMove.Y);
			else
			{
				LineSegment seg = myPathFigure.Segments[ind] as LineSegment;
				seg.Point = new Point(seg.Point.X + offsetMove.X, seg.Point.Y + offsetMove.Y);
			}

			//	Normalizo el path
			Point p = CYMEMEX_Misc.NormalizePath(path);

			// Unlike connector lines, width and height are scaled separately by escalaX and
			// escalaY.
			path.Width = CYMEMEX_Misc.DameAncho(path)*e_d.escalaX;
			path.Height = CYMEMEX_Misc.DameAlto(path) * e_d.escalaY;

			// The normalizing shift is in figure units, so it is scaled back to canvas units
			// before moving the path. This keeps the other points fixed on screen.
			double dx = p.X * e_d.escalaX;
			double dy = p.Y * e_d.escalaY;

			Canvas.SetLeft(path, Canvas.GetLeft(path) + dx);
			Canvas.SetTop(path, Canvas.GetTop(path) + dy);

			Rectangle selector = this.e_d.Selector;

			selector.Width = this.path.ActualWidth + 4;
			selector.Height = this.path.ActualHeight + 4;

			Canvas.SetLeft(selector, Canvas.GetLeft(path) - 2);
			Canvas.SetTop(selector, Canvas.GetTop(path) - 2);


			//	Ahora ya está recolocado el path dentro del canvas

			//	Normalmente no recoloco, está en el padre
			PosicionaGlifo();

			return p;
		}


		public override bool InicMovingGlifo(Point offsetMove)
		{
			TracerScreen.WriteLine("offsetMove={0}", offsetMove);

			TracerScreen.WriteLine("InicMovingGlifo, e_d.tipo_elem={0}", this.e_d.tipo_elem.ToString());

			//	Guardo el punto inicial y el path del elemento para que cuando se produzca el MouseUp realize las operaciones necesarias de undo-redo
			point_viejo = new Point(Canvas.GetLeft(this.e_d.elem), Canvas.GetTop(this.e_d.elem));
			path_viejo = new Path();
			CYMEMEX_Misc.ClonePath(this.e_d.elem as Path, path_viejo, false);
			path_viejo.Tag = null;
	
			//	Nunca se crea otro segmento para modificar el lapiz, devuelvo false siempre
			return false;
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

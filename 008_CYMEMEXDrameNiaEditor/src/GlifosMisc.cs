/*
 * Creates, places and removes the small square handles (glifos) over a drawing element, and moves
 * connection paths when the element they attach to moves. GlifosMisc.CreaGlifosElemento reads the
 * ElemDibujo stored in the element's Tag, builds the handle set for its tool type into e_d.glifos,
 * and positions it. QuitaGlifos takes the handles off the canvas and sets the list back to null so
 * they can be built again. Each Glifo builds its own small canvas when constructed and adds it to
 * the element's parent when that parent is the kind its constructor expects. GlifoLinea handles
 * the two endpoints of a Line and records its geometry between InicMovingGlifo and FinMovingGlifo
 * for undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Creation and control of glifos on drawing elements
    /// </summary>
    public class GlifosMisc
    {
        public static Cursor CursorParaGlifoOrtoli(GlifoOrtoli go)
        {
            switch (go)
            {
                // A horizontal segment handle gets the vertical resize cursor, and a vertical one
                // gets the horizontal cursor. End and corner handles share the poly handle cursor;
                // an unknown value shows Help.
                case GlifoOrtoli.Horizontal:
                    return Cursors.SizeNS;
                case GlifoOrtoli.Vertical:
                    return Cursors.SizeWE;

                case GlifoOrtoli.Inicial:
                case GlifoOrtoli.Final:
                case GlifoOrtoli.Esquina:
                    return Glifo.Cur_polyhandle;
                default:
                    return Cursors.Help;
            }

        }
        /// <summary>
        /// The handle must be a GlifoOrtolinea. Any other Glifo makes the as-cast null, and reading
        /// Ind then throws.
        /// </summary>
        public static int DameIndiceEsquinaGlifo(Glifo glifoArrastrando)
        {
            GlifoOrtolinea glifoOrtoVertical = (glifoArrastrando as GlifoOrtolinea);

            int iEsquina = glifoOrtoVertical.Ind;
            return iEsquina;
        }
        /// <summary>
        /// Opposite corners share a diagonal cursor and opposite sides share a straight one.
        /// </summary>
        public static Cursor CursorParaGlifoRect(GlifoRect gr)
        {
            switch (gr)
            {
                case GlifoRect.NorOeste: return Cursors.SizeNWSE;
                case GlifoRect.Norte: return Cursors.SizeNS;
                case GlifoRect.NorEste: return Cursors.SizeNESW;
                case GlifoRect.Este: return Cursors.SizeWE;
                case GlifoRect.SurEste: return Cursors.SizeNWSE;
                case GlifoRect.Sur: return Cursors.SizeNS;
                case GlifoRect.SurOeste: return Cursors.SizeNESW;
                case GlifoRect.Oeste: return Cursors.SizeWE;
                default: return Cursors.Help;
            }
        }

        /// <summary>
        /// Pointer returns before positioning. Tool types not listed create nothing, and
        /// PosicionaGlifos then returns at once because glifos is still null. Each Crea* routine
        /// returns early if glifos already exists, so a second call does not duplicate handles.
        /// </summary>
        public static void CreaGlifosElemento (FrameworkElement SelectedItem)
        {
            ElemDibujo e_d = SelectedItem.Tag as ElemDibujo;
            switch (e_d.tipo_elem)
            {
                case Tool.Pointer:
                    return;
                case Tool.Line:
                    CreaGlifosLinea(e_d);
                    break;
                case Tool.Pencil:
                case Tool.BorderedPencil:
                    CreaGlifosPencil(e_d);
                    break;
                case Tool.OrtogonalLine:
                case Tool.OrtogonalConn:
                    CreaGlifosOrtolinea(e_d);
                    break;
                case Tool.Ellipse:
                case Tool.Rectangle:
                case Tool.Cuadriculado:
                case Tool.OpaqueRectangle:
                case Tool.XYZLine:
                case Tool.Canvas:
                case Tool.Display:
                case Tool.Group:
                case Tool.Legend:
                    CreaGlifosRectangulares(e_d);
                    break;
                case Tool.Text:
                case Tool.Image:
                    CreaGlifosRectangulares(e_d);
                    break;
            }
            PosicionaGlifos(e_d);
        }
        /// <summary>
        /// Uses the parent of the first handle's canvas for every handle, so all handles are
        /// expected to sit on one surface. Setting glifos to null afterwards lets the Crea*
        /// routines build a new set.
        /// </summary>
        public static void QuitaGlifos(FrameworkElement SelectedItem)
        {
            ElemDibujo e_d = SelectedItem.Tag as ElemDibujo;
            if (e_d.glifos == null) return;
            if (e_d.glifos.Count == 0)
            {
                e_d.glifos = null;
                return;
            }
            Canvas local_canvas = e_d.glifos[0].Local_canvas.Parent as Canvas;
            if (local_canvas != null)
            {
                foreach (Glifo g in e_d.glifos)
                    if(local_canvas.Children.Contains(g.Local_canvas))
                         local_canvas.Children.Remove(g.Local_canvas);
            }

            e_d.glifos = null;
        }
        /// <summary>
        /// Asks each handle to recompute its own position; does nothing when there are no handles.
        /// </summary>
        public static void PosicionaGlifos (ElemDibujo e_d)
        {
            if (e_d.glifos == null) return;
            foreach (Glifo g in e_d.glifos)
                g.PosicionaGlifo();
        }

        public static Canvas ObtenCanvasGlifoNormal(Glifo glifo, double angulo)
        {
            return ObtenCanvasGlifoNormal(glifo, angulo, Colors.White);
        }
        /// <summary>
        /// The handle is a 7x7 square placed at (-3.5, -3.5) inside an empty Canvas, so the square
        /// is centred wherever that Canvas is positioned. The rotation turns the square about its
        /// own centre. The border is dark green only for handles of the first selected object, and
        /// silver otherwise, including when no editor is attached.
        /// </summary>
        public static Canvas ObtenCanvasGlifoNormal(Glifo glifo, double angulo, Color fondo)
        {
            double tam = 7;
            Rectangle rectGlifo = new Rectangle();
            if (glifo.e_d.mainEditor == null)
                rectGlifo.Stroke = Brushes.Silver;
            else if (glifo.e_d.mainEditor.FirstSelectedObject() == null)
                rectGlifo.Stroke = Brushes.Silver;
            else if (glifo.e_d.mainEditor.FirstSelectedObject() == glifo.e_d.elem)
                rectGlifo.Stroke = Brushes.DarkGreen;
            else
                rectGlifo.Stroke = Brushes.Silver;
            rectGlifo.Fill = new SolidColorBrush(fondo);
            rectGlifo.Width = rectGlifo.Height = tam;
            rectGlifo.Tag = glifo;

            TransformGroup tg = new TransformGroup();

            RotateTransform rt = new RotateTransform(angulo, rectGlifo.Width / 2, rectGlifo.Height / 2);
            tg.Children.Add(rt);

            rectGlifo.RenderTransform = tg;

            Canvas glifoNormal = new Canvas();
            glifoNormal.Children.Add(rectGlifo);

            Canvas.SetLeft(rectGlifo, -tam / 2);
            Canvas.SetTop(rectGlifo, -tam / 2);

            return glifoNormal;
        }

        /// <summary>
        /// Index 0 handles the X1,Y1 end and index 1 the X2,Y2 end.
        /// </summary>
        public static void CreaGlifosLinea( ElemDibujo e_d )
        {
            if( e_d.glifos != null )
                return;

            e_d.glifos = new List<Glifo>();

            Glifo glifo = null;
        
            Line linea = e_d.elem as Line;
        
            glifo = new GlifoLinea(linea, 0, Glifo.Cur_polyhandle);
            e_d.glifos.Add(glifo);

            glifo = new GlifoLinea(linea, 1, Glifo.Cur_polyhandle);
            e_d.glifos.Add(glifo);
        }

        /// <summary>
        /// Builds one handle with index -1, then one per segment of the first figure, so a path
        /// with 3 segments gets 4 handles. When Segments is null the list stays empty but not null,
        /// so later calls do not try again.
        /// </summary>
        public static void CreaGlifosPencil(ElemDibujo e_d)
        {
            if (e_d.glifos != null)
                return;

            e_d.glifos = new List<Glifo>();

            Glifo glifo = null;

            Path levitas = e_d.elem as Path;
            PathGeometry geom = levitas.Data as PathGeometry;
            PathFigure pf = geom.Figures[0];
            if (pf.Segments == null)
                return;
            glifo = new GlifoPencil(levitas, -1, Glifo.Cur_polyhandle);
            e_d.glifos.Add(glifo);
            for (int i = 0; i < pf.Segments.Count; i++)
            {
                glifo = new GlifoPencil(levitas, i, Glifo.Cur_polyhandle);
                e_d.glifos.Add(glifo);
            }
        }

        /// <summary>
        /// Walks the segments of the first figure, treating each as a LineSegment. Each segment of
        /// non-zero length gets a handle typed by its direction, plus a corner handle with the same
        /// index unless it is the last segment. Start and end handles with index -1 are added last.
        /// For example, three segments of non-zero length give 3 segment, 2 corner and 2 end
        /// handles, 7 in all.
        /// </summary>
        public static void CreaGlifosOrtolinea(ElemDibujo e_d)
        {
            if (e_d.glifos != null)
                return;

                e_d.glifos = new List<Glifo>();

            Glifo glifo = null;

            Path levitas = e_d.elem as Path;
            PathGeometry geom = levitas.Data as PathGeometry;
            PathFigure pf = geom.Figures[0];
            if (pf.Segments == null)
                return;

            Point pant, pact;
            LineSegment lineSeg = null;

            pant = pf.StartPoint;
            GlifoOrtoli go;

            for (int i = 0; i < pf.Segments.Count; i++)
            {
                lineSeg = pf.Segments[i] as LineSegment;
                pact = lineSeg.Point;
                // Coordinates are compared through the Equal extension with the value 3, not
                // exactly. A segment whose end equals its start adds neither a segment handle nor
                // a corner handle.
                if (pact.X.Equal(pant.X, 3) && pact.Y.Equal(pant.Y, 3))
                {
                    continue;
                }
                if (pact.X.Equal(pant.X, 3))
                    go = GlifoOrtoli.Vertical;
                else if (pact.Y.Equal(pant.Y, 3))
                    go = GlifoOrtoli.Horizontal; 
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("V/H!!!:p_ant={0},p_sig={1}", pant, pact);
                    TracerScreen.WriteLine(sb.ToString());

                    go = GlifoOrtoli.Horizontal;
                }
                pant = pact;

                glifo = new GlifoOrtolinea(levitas, i, go);
                e_d.glifos.Add(glifo);
                if (i < pf.Segments.Count - 1)
                {
                    go = GlifoOrtoli.Esquina;
                    glifo = new GlifoOrtolinea(levitas, i, go);
                    e_d.glifos.Add(glifo);
                }

            }
            
            // +++++++++ Glifo en posición 0
            glifo = new GlifoOrtolinea(levitas, -1, GlifoOrtoli.Inicial);
            e_d.glifos.Add(glifo);
            
            // +++++++++ Glifo en posición final
            glifo = new GlifoOrtolinea(levitas, -1, GlifoOrtoli.Final);
            e_d.glifos.Add(glifo);

        }

        /// <summary>
        /// Adds one handle per value of GlifoRect, in the enum's order.
        /// </summary>
        public static void CreaGlifosRectangulares( ElemDibujo e_d )
        {
            if( e_d.glifos != null )
                return;

            e_d.glifos = new List<Glifo>();

            Glifo glifo = null;

            FrameworkElement elem = e_d.elem;

            foreach (GlifoRect gr in Enum.GetValues(typeof(GlifoRect)))
            {
                glifo = new GlifoRectangular(ref elem, gr);
                e_d.glifos.Add(glifo);
            }
        }
        /// <summary>
        /// Collects the element when GestionDibujos.EsDegrupoSeleccionado accepts it, plus, for a
        /// group or legend, the elements nested in its canvas. For each one attached to a
        /// connection, it shifts that connection's end by offsetMovement.
        /// </summary>
        public static void MueveConexiones(FrameworkElement fe, Point offsetMovement)
        {
            ElemDibujo e_d = fe.Tag as ElemDibujo;
            List<ElemDibujo> allElements = new List<ElemDibujo>();
            if ( GestionDibujos.EsDegrupoSeleccionado (e_d.elem))
                allElements.Add(e_d);
            if (e_d.tipo_elem == Tool.Group || e_d.tipo_elem == Tool.Legend)
            {
                GestionDibujos.ObtenElementosEnCanvas(e_d.elem as Canvas, allElements, true);
            }
            foreach (ElemDibujo elD in allElements)
            {
                if (elD.comsConn.extremo != null)
                { // Hay una conexión al elemento movido. Hay que rehacer el camino de la conexión
                    ElemDibujo e_eC = elD.comsConn.extremo.e_conexion;
                    if (e_eC.Selector != null)
                        continue;   // Si el elemento-destino está seleccionado, él se encarga de hacer el rehacimiento de su conexión
                    TransmiteMovimiento(elD.comsConn.extremo, offsetMovement);
                }
            }
        }
        /// <summary>
        /// An Origen end moves the start of the connection path and a Destino end moves its finish;
        /// any other connector type is ignored.
        /// </summary>
        public static void TransmiteMovimiento(Extremo extremo, Point offsetMovement)
        {
            if (extremo.t_c == TipoConector.Origen)
                GestionaDesplazamientoInic(extremo.e_conexion, offsetMovement);
            else if (extremo.t_c == TipoConector.Destino)
                GestionaDesplazamientoFin(extremo.e_conexion, offsetMovement);
        }
        /// <summary>
        /// Adjusts the start of the path's first figure through GlifoOrtolinea.
        /// NormalizaPathYReposiciona then renormalises the path using the connection's X scale and
        /// repositions it.
        /// </summary>
        public static void GestionaDesplazamientoInic(ElemDibujo conexion, Point offsetMovement)
        {
            Path pathConn = conexion.elem as Path;
            PathGeometry pg = pathConn.Data as PathGeometry;
            PathFigure pf = pg.Figures[0];

            GlifoOrtolinea.GestionaDesplazamientoInic(
                       offsetMovement
                     , pf);
            Point offsetMovementNormalized = CYMEMEX_Misc.NormalizaPathYReposiciona(pathConn, conexion.escalaX);
        }

        /// <summary>
        /// Same steps as GestionaDesplazamientoInic, applied to the finishing end of the path.
        /// </summary>
        public static void GestionaDesplazamientoFin(ElemDibujo conexion, Point offsetMovement)
        {
            Path pathConn = conexion.elem as Path;
            PathGeometry pg = pathConn.Data as PathGeometry;
            PathFigure pf = pg.Figures[0];

            GlifoOrtolinea.GestionaDesplazamientoFin(
                       offsetMovement
                     , pf);
            Point offsetMovementNormalized = CYMEMEX_Misc.NormalizaPathYReposiciona(pathConn, conexion.escalaX);
        }


    }
    // ===============================================


    /// <summary>
    /// Definition of one glifo object
    /// </summary>
    public abstract class Glifo
    {
        /// <summary>
        /// Folder for cursor files, under the resource library base path.
        /// </summary>
        private static string dir_cursores = Cymemex.Common.ResourceLibrary.Constants.RutaBase + "Cursors";
        private static Cursor cur_polyhandle = null;

        public ElemDibujo e_d;  // Elemento [dibujo+datos] al que está asociado el glifo 
        private Canvas local_canvas;
        /// <summary>
        /// Called from the two-argument constructor before the derived constructor body runs, so
        /// overrides must not rely on fields the subclass sets in its own constructor.
        /// </summary>
        public abstract Canvas ObtenCanvasParaGlifo();
        public abstract void PosicionaGlifo();
        public abstract Point GestionaDesplazamiento(Point offsetMove);
        public abstract bool InicMovingGlifo(Point offsetMove);
        public abstract void FinMovingGlifo(DrawingPage drPage);

        public Canvas Local_canvas
        {
            get { return local_canvas; }
            set { local_canvas = value; }
        }
        
        /// <summary>
        /// Loads PolyHandle.cur from the cursor folder on first use and returns the same Cursor
        /// object to every later caller.
        /// </summary>
        public static Cursor Cur_polyhandle
        {
            get
            {
                if (cur_polyhandle == null)
                {
                    cur_polyhandle = new Cursor(dir_cursores + @"\PolyHandle.cur");
                }

                return Glifo.cur_polyhandle;
            }
        }

        // ==========================================
        // ==========================================
        public Glifo(ElemDibujo e_d, Cursor cursor, GlifoRect gr)
        {
            this.e_d = e_d;

            local_canvas = GlifosMisc.ObtenCanvasGlifoNormal(
                                this
                              , GlifoRectangular.angulo_de_glifo(gr)
                              , GlifoRectangular.color_de_glifo(e_d));

            local_canvas.Tag = this;

            local_canvas.Cursor = cursor;

            FrameworkElement fe = e_d.elem;
            local_canvas.ContextMenu = fe.ContextMenu;
            if (fe.ContextMenu != null)
            {
                local_canvas.ContextMenuOpening += e_d.mainEditor.cbElemContextMenuOpeningAtHMIPage;
                local_canvas.ContextMenuClosing += e_d.mainEditor.cbElemContextMenuClosingAtHMIPage;
            }

            if (e_d.elem.Parent is Canvas)
            {
                Canvas caPar = e_d.elem.Parent as Canvas;
                caPar.Children.Add(local_canvas);
            }
        }

        // ==========================================
        // ==========================================
        public Glifo(ElemDibujo e_d, Cursor cursor, GlifoOrtoli go)
        {
            this.e_d = e_d;
            local_canvas = GlifosMisc.ObtenCanvasGlifoNormal(
                                        this
                                      , GlifoOrtolinea.angulo_de_glifo(go)
                                      , GlifoOrtolinea.color_de_glifo(go));

            local_canvas.Tag = this;

            local_canvas.Cursor = cursor;

            FrameworkElement fe = e_d.elem;
            local_canvas.ContextMenu = fe.ContextMenu;

            local_canvas.ContextMenuOpening += e_d.mainEditor.cbElemContextMenuOpeningAtHMIPage;
            local_canvas.ContextMenuClosing += e_d.mainEditor.cbElemContextMenuClosingAtHMIPage;

            ToolTip localCanvasToolTip = new ToolTip();
            local_canvas.ToolTip = localCanvasToolTip;
            local_canvas.ToolTipOpening += new ToolTipEventHandler(local_canvas_ToolTipOpening);

            if (e_d.elem.Parent != null && e_d.elem.Parent is DrawingSurface)
            {
                DrawingSurface caPar = e_d.elem.Parent as DrawingSurface;
                caPar.Children.Add(local_canvas);
                caPar.SetAtTopZIndex(local_canvas);
            }
        }

        /// <summary>
        /// Replaces the placeholder tooltip with the position text each time it opens, so it shows
        /// where the handle is now.
        /// </summary>
        void local_canvas_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            local_canvas.ToolTip = Glifo_tip;
        }

        // ==========================================
        // ==========================================
        public Glifo(ElemDibujo e_d, Cursor cursor)
        {
            this.e_d = e_d;
            local_canvas = ObtenCanvasParaGlifo();
            local_canvas.Tag = this;

            local_canvas.Cursor = cursor;

            FrameworkElement fe = e_d.elem;
            local_canvas.ContextMenu = fe.ContextMenu;

            local_canvas.ContextMenuOpening += e_d.mainEditor.cbElemContextMenuOpeningAtHMIPage;
            local_canvas.ContextMenuClosing += e_d.mainEditor.cbElemContextMenuClosingAtHMIPage;

            DrawingSurface caPar = e_d.elem.Parent as DrawingSurface;


            caPar.Children.Add(local_canvas);
            caPar.SetAtTopZIndex(local_canvas);
        }

        /// <summary>
        /// Left and top of the handle canvas joined by four dashes, for example "10----20".
        /// Canvas.GetLeft returns NaN when no position has been set.
        /// </summary>
        public String Glifo_tip
        {
            get
            {
                return Canvas.GetLeft(local_canvas) + "----" + Canvas.GetTop(local_canvas);
            }
        }




    }

    // ===============================================
    internal class GlifoLinea : Glifo
    {
        /// <summary>
        /// 0 selects the first endpoint and 1 the second; any other value leaves the handle
        /// unplaced and unmoved.
        /// </summary>
        private int ind;
        Line linea;
        /// <summary>
        /// Static values shared by every GlifoLinea: InicMovingGlifo sets them and FinMovingGlifo
        /// reads them, so one endpoint drag must finish before another starts.
        /// </summary>
        static private Point CanvaPosIni = new Point(0, 0);
        static private Point PosIniAntes = new Point(0, 0);
        static private Point PosFinAntes = new Point(0, 0);

        public GlifoLinea(Line ln, int ind, Cursor cursor)
            : base(ln.Tag as ElemDibujo, cursor)
        {
            this.ind = ind;
            linea = ln;
        }

        /// <summary>
        /// Runs inside the base constructor, before ind and linea are assigned, which is why it
        /// uses neither.
        /// </summary>
        public override Canvas ObtenCanvasParaGlifo()
        {
            return GlifosMisc.ObtenCanvasGlifoNormal(this, 0);
        } 
     
        /// <summary>
        /// Centres the handle canvas on the chosen endpoint through CentraElementoVisualEnPunto,
        /// relative to the line element.
        /// </summary>
        public override void PosicionaGlifo()
        {
            if (ind == 0)
                CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, e_d.elem, new Point(linea.X1, linea.Y1));
            else if (ind == 1)
                CYMEMEX_Misc.CentraElementoVisualEnPunto(Local_canvas, e_d.elem, new Point(linea.X2, linea.Y2));
        }
        /// <summary>
        /// Gestiona el desplazamiento de la linea y la normaliza
        /// </summary>
        /// <param name="offsetMove"></param>
        /// <returns></returns>
        public override Point GestionaDesplazamiento(Point offsetMove)
        {
            TracerScreen.WriteLine("offsetMove=" + offsetMove.ToString());
            // A line tied to a data object moves each endpoint along one axis only: along X when
            // the line is horizontal (Y1 equals Y2), along Y otherwise. For example, ind 0 on
            // (0,5)-(40,5) with offset (3,2) gives X1 = 3, and Y1 stays 5. A line with no data
            // object moves the endpoint by both offset components.
            if ((linea.Tag as ElemDibujo).dataObject  != null)  // Tiene objeto asociado-> Graph
            { // Hay que hacer un cálculo especial
            if (ind == 0)
            {
                    if (linea.Y1 == linea.Y2)
                        linea.X1 += offsetMove.X;
                    else
                        linea.Y1 += offsetMove.Y;
            }
            else if (ind == 1)
            {
                    if (linea.Y1 == linea.Y2)
                        linea.X2 += offsetMove.X; 
                    else
                          linea.Y2 += offsetMove.Y;
                }   
            }
            else
            { 
                if (ind == 0)
                {
                    linea.X1 += offsetMove.X;
                    linea.Y1 += offsetMove.Y;
                }
                else if (ind == 1)
                {
                    linea.X2 += offsetMove.X;
                    linea.Y2 += offsetMove.Y;
                }
            }
            // NormalizeLine returns the shift the line's canvas position needs. The shift is
            // applied to Left and Top only when non-zero, and is also the return value.
            Point normPos = CYMEMEX_Misc.NormalizeLine(linea);
            TracerScreen.WriteLine("normPos=" + normPos.ToString());
            if (normPos.X != 0)
                Canvas.SetLeft(linea, Canvas.GetLeft(linea) + normPos.X);
            if (normPos.Y != 0)
                Canvas.SetTop(linea, Canvas.GetTop(linea) + normPos.Y);
            // The selector rectangle must exist. It is sized to the line plus 4 and placed 2 up
            // and 2 left, leaving a 2-unit margin on every side. Only this handle is repositioned
            // here, not the line's other handles.
            Rectangle rectSelector = e_d.Selector;
            rectSelector.Width = linea.ActualWidth + 4;
            rectSelector.Height = linea.ActualHeight + 4;
            TracerScreen.WriteLine("selector:W={0}, H={1}", rectSelector.Width, rectSelector.Height);
            Canvas.SetLeft(rectSelector, Canvas.GetLeft(linea) - 2);
            Canvas.SetTop(rectSelector, Canvas.GetTop(linea) - 2);
            rectSelector.UpdateLayout();
            PosicionaGlifo();

            return normPos;
        }

        /// <summary>
        /// Records the line's canvas position and both endpoints before a drag, and always returns
        /// false.
        /// </summary>
        public override bool InicMovingGlifo(Point offsetMove)
        {
            TracerScreen.WriteLine("offsetMove={0}", offsetMove);
            TracerScreen.WriteLine("InicMovingGlifo, e_d.tipo_elem={0}", e_d.tipo_elem.ToString());

            GlifoLinea.CanvaPosIni = new Point(Canvas.GetLeft(e_d.elem), Canvas.GetTop(e_d.elem));
            Line linea = e_d.elem as Line;
            GlifoLinea.PosIniAntes = new Point(linea.X1, linea.Y1);
            GlifoLinea.PosFinAntes = new Point(linea.X2, linea.Y2);



            return false;
        }

        /// <summary>
        /// Reads the same values after the drag and pushes the before and after pairs to the page's
        /// undo object. It relies on InicMovingGlifo having run at the start of this same drag.
        /// </summary>
        public override void FinMovingGlifo(DrawingPage drPage)
        {
            Point CanvaPosFin = new Point(Canvas.GetLeft(e_d.elem), Canvas.GetTop(e_d.elem));
            Line linea = e_d.elem as Line;
            Point PosIniDespues = new Point(linea.X1, linea.Y1);
            Point PosFinDespues = new Point(linea.X2, linea.Y2);



            drPage.undoObject.InsertInUnDoRedoForLineExtremes(e_d, GlifoLinea.CanvaPosIni, CanvaPosFin, GlifoLinea.PosIniAntes, GlifoLinea.PosFinAntes, PosIniDespues, PosFinDespues);


        }


    }

}

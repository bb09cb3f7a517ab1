using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using Cymemex.Comon.XMLLibrary;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Ellipse = System.Windows.Shapes.Ellipse;
using Line = System.Windows.Shapes.Line;
using Path = System.Windows.Shapes.Path;
using Brush = System.Windows.Media.Brush;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Image = System.Windows.Controls.Image;
using System.Windows.Threading;
using System.IO;
using System.Windows.Shapes;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
#if false // repeat of the declarations in EditorConsola.cs, EditorConsola.StatesAndAddButtons.cs, EditorConsola.ConnectionsAndMouseDown.cs and EditorConsola.Init.cs (those copies compile)
        private const int gap_empalmar_conex = 32;
        #region DATOS PRIVADOS
        private Point ptStartMouseElDrawing;
        private static Cursor cur_conexion;
        private static Cursor cur_conexion_ok;
        private static Cursor cur_conexion_prohibida;
        private enum StatPolilinea { Indefinido, Horizontal, Vertical };
        private StatPolilinea Stat_polilinea_dibujando { get; set; }

        #endregion
        #region DATOS PUBLICOS
        public BlockPagesContainer superBlockPagesList;
        #endregion
        #region PROPIEDADES
        private ElemDibujo elemDibujando;
        private ElemDibujo conector_origen;
        #endregion
        #region INFO DE STATUS
        private static bool flgUseStandardLine;
        public static ToolBoxView toolBoxView { get; set; }
        public static StatusView statView { get; set; }
        #endregion
#endif
        #region FUNCIONES PRIVADAS
        private ElemDibujo StartDrawingElement()
        {
            Brush clrBorderBrush = GetSelectedColorBordeFromCBox();
            Brush clrFillBrush = GetSelectedColorFondoFromCBox();
            double LineSize = GetSelectedLineSizeFromCBox();
            ElemDibujo ned = new ElemDibujo(this, toolBoxView.SelectedTool, null);

            TracerScreen.WriteLine("StartDrawingElement(), toolBoxView.SelectedTool={0}", toolBoxView.SelectedTool.ToString());
            switch (toolBoxView.SelectedTool)
            {
                case Tool.ZV_RECTANGLE:
                    Rectangle myRectangle = new Rectangle();
                    if (clrBorderBrush != null) myRectangle.Stroke = clrBorderBrush;
                    else
                        myRectangle.Stroke = superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleStrokeColor;
                    // -1 from the line-size box means nothing was selected, and the page default
                    // is used. The line and path tools instead treat any value of 0 or less as
                    // unselected.
                    if (LineSize != -1) myRectangle.StrokeThickness = LineSize;
                    else
                        myRectangle.StrokeThickness = superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleStrokeSize;
                    if (clrFillBrush != null) myRectangle.Fill = clrFillBrush;
                    else
                        myRectangle.Fill = superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleFillColor;
                    myRectangle.Name = "RECTANGLE";
                    SetRectangleButtonsProperties(myRectangle);
                    ned.elem = myRectangle;
                    myRectangle.Tag = ned;
                    return ned;
                case Tool.ZV_ELIPSE:
                    Ellipse myEllipse = new Ellipse();
                    if (clrBorderBrush != null) myEllipse.Stroke = clrBorderBrush;
                    else myEllipse.Stroke = superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseStrokeColor;
                    if (LineSize != -1) myEllipse.StrokeThickness = LineSize;
                    else myEllipse.StrokeThickness = superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseStrokeSize;
                    if (clrFillBrush != null) myEllipse.Fill = clrFillBrush;
                    else myEllipse.Fill = superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseFillColor;
                    myEllipse.Name = "ELIPSE";
                    SetElipseButtonsProperties(myEllipse);
                    ned.elem = myEllipse;
                    myEllipse.Tag = ned;
                    return ned;
                case Tool.ZV_LINE:
                    // flgUseStandardLine picks between a plain WPF Line and ExtendedLine. Both
                    // start at 0,0 relative to their Canvas position, and X2/Y2 are later set as
                    // offsets from the start point.
                    if (flgUseStandardLine)
                    {
                        Line myLine = new Line();
                        myLine.SnapsToDevicePixels = true;
                        if (clrBorderBrush != null) myLine.Stroke = clrBorderBrush;
                        else
                            myLine.Stroke = superBlockPagesList.ActiveBlockPage.SettingRanges.LineColor;
                        if (LineSize > 0) myLine.StrokeThickness = LineSize;
                        else
                            myLine.StrokeThickness = superBlockPagesList.ActiveBlockPage.SettingRanges.LineStrokeSize;
                        myLine.Name = "LINE";
                        myLine.X1 = 0;
                        myLine.Y1 = 0;
                        SetLineButtonsProperties(myLine);
                        ned.elem = myLine;
                        myLine.Tag = ned;
                        myLine.SnapsToDevicePixels = true;
                        myLine.UpdateLayout();
                        return ned;
                    }
                    else
                    {
                        ExtendedLine myLine = new ExtendedLine();
                        if (clrBorderBrush != null) myLine.Stroke = clrBorderBrush;
                        else
                            myLine.Stroke = superBlockPagesList.ActiveBlockPage.SettingRanges.LineColor;
                        if (LineSize > 0) myLine.StrokeThickness = LineSize;
                        else
                            myLine.StrokeThickness = superBlockPagesList.ActiveBlockPage.SettingRanges.LineStrokeSize;
                        myLine.Name = "LINE";
                        myLine.X1 = 0;
                        myLine.Y1 = 0;
                        SetLineButtonsProperties(myLine);
                        ned.elem = myLine;
                        myLine.Tag = ned;
                        myLine.SnapsToDevicePixels = true;
                        myLine.UpdateLayout();
                        return ned;
                    }
                case Tool.ZV_FREEHAND:
                    Path myPath = new Path();
                    if (clrBorderBrush != null) myPath.Stroke = clrBorderBrush;
                    else
                        myPath.Stroke = superBlockPagesList.ActiveBlockPage.SettingRanges.PathColor;
                    if (LineSize > 0) myPath.StrokeThickness = LineSize;
                    else
                        myPath.StrokeThickness = superBlockPagesList.ActiveBlockPage.SettingRanges.LineStrokeSize;
                    myPath.Name = "POLYLINE";
                    // The freehand path holds a single figure starting at 0,0.
                    // DrawElementAtPosition adds one segment per mouse move and always reads
                    // Figures[0].
                    PathFigure myPathFigure = new PathFigure();
                    PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
                    myPathFigure.Segments = myPathSegmentCollection;
                    // Create a PathFigureCollection to contain the figure.
                    PathFigureCollection myPathFigureCollection = new PathFigureCollection();

                    // Create a PathGeometry to contain the figure.
                    PathGeometry myPathGeometry = new PathGeometry();

                    myPathGeometry.Figures = myPathFigureCollection;

                    myPathFigureCollection.Add(myPathFigure);
                    myPath.Data = myPathGeometry;
                    SetPathButtonsProperties(myPath);
                    ned.elem = myPath;
                    myPath.Tag = ned;
                    return ned;
                case Tool.ZV_VERTICAL_LINE:
                case Tool.ZV_HORIZONTAL_LINE:
                case Tool.ZV_CONNECTOR:
                    int gap_emp;
                    if (Tool.ZV_CONNECTOR == toolBoxView.SelectedTool) gap_emp = gap_empalmar_conex;
                    else gap_emp = 10;
                    if (elemDibujando.tipo_elem == toolBoxView.SelectedTool)
                    {
                        Path myCurPath = elemDibujando.elem as Path;
                        if (null == myCurPath) break;
                        Point myStartPoint = new Point(Canvas.GetLeft(myCurPath), Canvas.GetTop(myCurPath));
                        Point myCurPoint = new Point(ptStartMouseElDrawing.X - myStartPoint.X, ptStartMouseElDrawing.Y - myStartPoint.Y);
                        PathGeometry myPGeom = myCurPath.Data as PathGeometry;
                        if (null == myPGeom) break;
                        // Continuation only works on a single-figure path. Any other shape aborts
                        // drawing with null.
                        if (null == myPGeom.Figures || myPGeom.Figures.Count != 1) return null;
                        PathFigure myCurPathFigure = myPGeom.Figures[0];
                        if (myCurPathFigure.Segments.Count > 0)
                        {
                            LineSegment myLastSegment = myCurPathFigure.Segments[myCurPathFigure.Segments.Count - 1] as LineSegment;
                            if (null != myLastSegment)
                            {
                                // A click close to the current end of an existing polyline or
                                // connector continues it instead of starting a new shape. gap_emp
                                // is the tolerance: 32 for connectors and 10 for the fixed-axis
                                // lines. The mouse point is first made relative to the path's
                                // Canvas position, because segment points are stored relative to
                                // it.
                                if (CYMEMEX_Misc.PuntosProximos(myLastSegment.Point, myCurPoint, gap_emp))
                                {
                                    // The start point is reset to the path's own Canvas origin so
                                    // that later mouse offsets (mouse minus start) stay in the
                                    // same relative frame as the existing segments. The new
                                    // segment begins as a copy of the last point and is then
                                    // stretched by mouse moves.
                                    ptStartMouseElDrawing.X = Canvas.GetLeft(myCurPath);
                                    ptStartMouseElDrawing.Y = Canvas.GetTop(myCurPath);
                                    AddLineSegment2PathFigure(myLastSegment.Point.X, myLastSegment.Point.Y, ref myCurPathFigure);
                                    Stat_polilinea_dibujando = SetSegmentOrientation(myCurPathFigure);
                                    return elemDibujando;
                                }
                            }
                        }
                        // A connector clicked away from its own end is abandoned. The unfinished
                        // path is removed from the surface, the tool goes back to the default and
                        // the cursor to the arrow, and null is returned so that nothing new is
                        // drawn.
                        if (toolBoxView.SelectedTool == Tool.ZV_CONNECTOR)
                        {
                            GetActivePage().drSurface.Children.Remove(elemDibujando.elem);
                            toolBoxView.SelectedTool = Tool.ZV_TOOLBOX_DEFAULT;
                            toolBoxView.tool_contagiada = false;
                            GetActivePage().SetCursor2Drawing(Cursors.Arrow);
                            return null;
                        }
                    }
                    // A new connector always starts at the centre of the source connector
                    // rectangle, not at the mouse. The rectangle's Canvas position is relative to
                    // its outermost container, so the container's offset is added. For example, a
                    // container at 100,50 holding a 10x10 connector at 20,30 gives a start of
                    // 125,85.
                    if (toolBoxView.SelectedTool == Tool.ZV_CONNECTOR)//conexión elementos
                    {
                        FrameworkElement myContainer = SelectorMngr.ObtenContenedorMaximo(conector_origen.elem);
                        Rectangle conector_hijo = conector_origen.elem as Rectangle;
                        double left = Canvas.GetLeft(myContainer) + Canvas.GetLeft(conector_hijo);
                        double top = Canvas.GetTop(myContainer) + Canvas.GetTop(conector_hijo);
                        TracerScreen.WriteLine("left={0},top={1},rec=", left, top, conector_hijo.ToString());
                        double bottom = top;
                        double height = Canvas.GetTop(myContainer) + myContainer.ActualHeight - (Canvas.GetTop(conector_hijo) + conector_hijo.ActualHeight);

                        this.ptStartMouseElDrawing.X = left + conector_hijo.Width / 2;
                        this.ptStartMouseElDrawing.Y = top + conector_hijo.Height / 2;
                    }
                    // Clears the axis state so that the direction of the first leg comes from the
                    // mouse movement.
                    Stat_polilinea_dibujando = StatPolilinea.Indefinido;
                    Path myVPath = CreatePathBaseComponents();
                    if (clrBorderBrush != null)
                        myVPath.Stroke = clrBorderBrush;
                    else
                        myVPath.Stroke = superBlockPagesList.ActiveBlockPage.SettingRanges.PathColor;
                    if (LineSize > 0) myVPath.StrokeThickness = LineSize;
                    else
                        myVPath.StrokeThickness = superBlockPagesList.ActiveBlockPage.SettingRanges.LineStrokeSize;
                    SetPathButtonsProperties(myVPath);
                    ned.elem = myVPath;
                    myVPath.Tag = ned;
                    myVPath.SnapsToDevicePixels = true;
                    // The connector being drawn is hidden from hit testing so that
                    // ObtenConectorDebajo finds the target under the mouse rather than this path.
                    if (ned.tipo_elem == Tool.ZV_CONNECTOR)
                        ned.elem.IsHitTestVisible = false;
                    return ned;
                case Tool.ZV_LABEL:
                    ExtendedTextBlock myTextBlock = new ExtendedTextBlock();
                    UpdateExtendedTextBlockWithSelections(myTextBlock);
                    // The label's anchor is snapped to the page grid using the text step setting
                    // and the page step.
                    ptStartMouseElDrawing.X = CYMEMEX_Utils.Adjust2Step(ptStartMouseElDrawing.X, superBlockPagesList.ActiveBlockPage.SettingRanges.textStep, GetActivePage().Step);
                    ptStartMouseElDrawing.Y = CYMEMEX_Utils.Adjust2Step(ptStartMouseElDrawing.Y, superBlockPagesList.ActiveBlockPage.SettingRanges.textStep, GetActivePage().Step);

                    ned.elem = myTextBlock;
                    myTextBlock.Tag = ned;
                    double defFontSize = 15.0;
                    FontFamily myFontFamily = null;
                    double scaleX = 1, scaleY = 1;
                    FontWeight myWeight = FontWeights.Normal;
                    SVGManager.GetFontFamilyAndSizeForSVGPage(GetActivePage().Svg, ref myFontFamily, ref defFontSize, ref scaleX, ref scaleY, ref myWeight);
                    // On a general SVG page the label is scaled to match the page's font scale.
                    if (GetActivePage().Svg.IsGeneral) { GestionDibujos.UpdateScale(ned, scaleX, scaleY, false); }
                    return ned;
                case Tool.ZV_IMAGE:
                    Image myI = new Image();
                    myI.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(@"pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/DefImage.png"));
                    myI.Stretch = Stretch.None;
                    myI.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    myI.VerticalAlignment = VerticalAlignment.Top;
                    myI.Name = "IMAGE";
                    ned.elem = myI;
                    myI.Tag = ned;
                    return ned;
            }
            return null;
        }
        private Path CreatePathBaseComponents()
        {
            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
            PathFigure myPathFigure = new PathFigure();
            myPathFigure.Segments = myPathSegmentCollection;
            // Create a PathFigureCollection to contain the figure.
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            myPathFigureCollection.Add(myPathFigure);

            // Create a PathGeometry to contain the figure.
            PathGeometry myPathGeometry = new PathGeometry();

            myPathGeometry.Figures = myPathFigureCollection;

            Path myPath = new Path();
            myPath.Data = myPathGeometry;
            myPath.Name = "POLYLINE";
            return myPath;
        }
        /// <summary>
        /// Works out which axis the next segment of an axis-aligned polyline must follow, from the
        /// last two completed points. With exactly two segments the figure's StartPoint and the
        /// first segment's point are compared. Otherwise the segments at Count-3 and Count-2 are
        /// used, because the last segment is the one still following the mouse.
        /// </summary>
        private StatPolilinea SetSegmentOrientation(PathFigure myPathFigure_pl)
        {
            int iLen = myPathFigure_pl.Segments.Count;
            TracerScreen.WriteLine("n_segs={0}", iLen);
            if (iLen == 2)
            {
                Point start = myPathFigure_pl.StartPoint;
                LineSegment ln = (LineSegment)myPathFigure_pl.Segments[0];
                // Equal X means the finished leg was vertical, so the next leg is reported as
                // Horizontal. Equal Y gives Vertical. If neither X nor Y matches, or the points
                // coincide on X first, the result is Indefinido, which lets DrawElementAtPosition
                // choose the axis from the mouse again.
                if (start.X == ln.Point.X)
                    return StatPolilinea.Horizontal;
                else if (start.Y == ln.Point.Y)
                    return StatPolilinea.Vertical;
            }
            else
            {
                // Reached whenever Count is not 2, including 0 and 1. The only caller runs right
                // after a segment is added to a figure that already had at least one, so Count is
                // at least 2 there.
                LineSegment ln_1 = myPathFigure_pl.Segments[iLen - 3] as LineSegment;
                LineSegment ln_2 = myPathFigure_pl.Segments[iLen - 2] as LineSegment;
                if (ln_1.Point.X == ln_2.Point.X)
                {
                    return StatPolilinea.Horizontal;
                }
                else if (ln_1.Point.Y == ln_2.Point.Y)
                {
                    return StatPolilinea.Vertical;
                }
            }
            return StatPolilinea.Indefinido;
        }
        private LineSegment AddLineSegment2PathFigure(double pointX, double pointY, ref PathFigure myPathFigure)
        {
            LineSegment myLineSegment = new LineSegment();
            myLineSegment.Point = new Point(pointX, pointY);
            myPathFigure.Segments.Add(myLineSegment);
            return myLineSegment;
        }
        private void DrawElementAtPosition(Point newMousePos)
        {
            //Draw the current element as per the parameters
            TracerScreen.WriteLine("TOOL={0}", toolBoxView.SelectedTool.ToString());
            switch (toolBoxView.SelectedTool)
            {
                case Tool.ZV_RECTANGLE:
                    Rectangle myRect = elemDibujando.elem as Rectangle;
                    // Width and height come from the absolute drag distance, and the top-left is
                    // the smaller coordinate, so dragging in any direction gives a positive size.
                    // With Shift held the shape becomes square or circular with side equal to the
                    // horizontal drag. It then grows up or down from the start point, depending on
                    // where the mouse is.
                    myRect.Width = Math.Abs(ptStartMouseElDrawing.X - newMousePos.X);
                    GetActivePage().SetLeft(myRect, Math.Min(ptStartMouseElDrawing.X, newMousePos.X));
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        myRect.Height = myRect.Width;
                        if (newMousePos.Y > ptStartMouseElDrawing.Y)
                            GetActivePage().SetTop(myRect, ptStartMouseElDrawing.Y);
                        else
                            GetActivePage().SetTop(myRect, ptStartMouseElDrawing.Y - myRect.Height);
                    }
                    else
                    {
                        myRect.Height = Math.Abs(ptStartMouseElDrawing.Y - newMousePos.Y);
                        GetActivePage().SetTop(myRect, Math.Min(ptStartMouseElDrawing.Y, newMousePos.Y));
                    }
                    statView.UpdateMsgAtStatus(ptStartMouseElDrawing.X.ToString() + "," + ptStartMouseElDrawing.Y.ToString() + "|" + newMousePos.X.ToString() + "," + newMousePos.Y.ToString() + " [" + myRect.Width.ToString() + "x" + myRect.Height.ToString() + "]");
                    break;
                case Tool.ZV_ELIPSE:
                    Ellipse myEllipse = elemDibujando.elem as Ellipse;
                    myEllipse.Width = Math.Abs(ptStartMouseElDrawing.X - newMousePos.X);
                    GetActivePage().SetLeft(myEllipse, Math.Min(ptStartMouseElDrawing.X, newMousePos.X));
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        myEllipse.Height = myEllipse.Width;
                        if (newMousePos.Y > ptStartMouseElDrawing.Y)
                            GetActivePage().SetTop(myEllipse, ptStartMouseElDrawing.Y);
                        else
                            GetActivePage().SetTop(myEllipse, ptStartMouseElDrawing.Y - myEllipse.Height);
                    }
                    else
                    {
                        myEllipse.Height = Math.Abs(ptStartMouseElDrawing.Y - newMousePos.Y);
                        GetActivePage().SetTop(myEllipse, Math.Min(ptStartMouseElDrawing.Y, newMousePos.Y));
                    }
                    statView.UpdateMsgAtStatus(ptStartMouseElDrawing.X.ToString() + "," + ptStartMouseElDrawing.Y.ToString() + "|" + newMousePos.X.ToString() + "," + newMousePos.Y.ToString() + " [" + myEllipse.Width.ToString() + "x" + myEllipse.Height.ToString() + "]");
                    break;
                case Tool.ZV_FREEHAND:
                    Path myPath = elemDibujando.elem as Path;
                    PathGeometry myPG = myPath.Data as PathGeometry;
                    PathFigure myPathFigure = myPG.Figures[0];
                    // Freehand points are stored relative to the start point, which is the path's
                    // Canvas origin.
                    AddLineSegment2PathFigure(newMousePos.X - ptStartMouseElDrawing.X, newMousePos.Y - ptStartMouseElDrawing.Y,
                                                              ref myPathFigure);
                    break;
                case Tool.ZV_LINE:
                    if (flgUseStandardLine)
                    {
                        Line myLine = elemDibujando.elem as Line;
                        myLine.X2 = newMousePos.X - ptStartMouseElDrawing.X;
                        myLine.Y2 = newMousePos.Y - ptStartMouseElDrawing.Y;
                        // With Shift held the line is forced horizontal or vertical along
                        // whichever axis has the larger extent. For example, an offset of 40,15
                        // becomes 40,0.
                        if (System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                        {
                            if (Math.Abs(myLine.X2 - myLine.X1) > Math.Abs(myLine.Y2 - myLine.Y1))
                                myLine.Y2 = myLine.Y1;
                            else
                                myLine.X2 = myLine.X1;
                        }
                        statView.UpdateMsgAtStatus(ptStartMouseElDrawing.X.ToString() + "," + ptStartMouseElDrawing.Y.ToString() + "|" + newMousePos.X.ToString() + "," + newMousePos.Y.ToString() + " [" + myLine.X2.ToString() + "x" + myLine.Y2.ToString() + "]");
                        myLine.UpdateLayout();
                    }
                    else
                    {
                        ExtendedLine myLine = elemDibujando.elem as ExtendedLine;
                        myLine.X2 = newMousePos.X - ptStartMouseElDrawing.X;
                        myLine.Y2 = newMousePos.Y - ptStartMouseElDrawing.Y;
                        if (System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift))
                        {
                            if (Math.Abs(myLine.X2 - myLine.X1) > Math.Abs(myLine.Y2 - myLine.Y1))
                                myLine.Y2 = myLine.Y1;
                            else
                                myLine.X2 = myLine.X1;
                        }
                        statView.UpdateMsgAtStatus(ptStartMouseElDrawing.X.ToString() + "," + ptStartMouseElDrawing.Y.ToString() + "|" + newMousePos.X.ToString() + "," + newMousePos.Y.ToString() + " [" + myLine.X2.ToString() + "x" + myLine.Y2.ToString() + "]");
                        myLine.UpdateLayout();
                    }
                    break;

                case Tool.ZV_VERTICAL_LINE:
                case Tool.ZV_HORIZONTAL_LINE:
                case Tool.ZV_CONNECTOR:
                    Path myPathInCanvas = elemDibujando.elem as Path;
                    PathGeometry myPathG = myPathInCanvas.Data as PathGeometry;
                    PathFigure myPF = myPathG.Figures[0];
                    double new_loc_x = newMousePos.X - ptStartMouseElDrawing.X;
                    double new_loc_y = newMousePos.Y - ptStartMouseElDrawing.Y;
                    double old_loc_x, old_loc_y;
                    LineSegment lastSegment = null;
                    // The first move after creation adds the live segment. After that only the
                    // last segment's point is moved, and a new segment is added only by a click in
                    // StartDrawingElement.
                    if (myPF.Segments.Count == 0)
                    {
                        old_loc_x = myPF.StartPoint.X;
                        old_loc_y = myPF.StartPoint.Y;
                        lastSegment = AddLineSegment2PathFigure(new_loc_x, new_loc_y, ref myPF);
                    }
                    else
                    {
                        lastSegment = myPF.Segments[myPF.Segments.Count - 1] as LineSegment;
                        if (1 == myPF.Segments.Count)
                        {
                            old_loc_x = myPF.StartPoint.X;
                            old_loc_y = myPF.StartPoint.Y;
                        }
                        else
                        {
                            // The fixed end of the live leg is the previous segment's point, or
                            // the figure's StartPoint when there is only one segment.
                            LineSegment prevSegment = myPF.Segments[myPF.Segments.Count - 2] as LineSegment;
                            old_loc_x = prevSegment.Point.X;
                            old_loc_y = prevSegment.Point.Y;
                        }
                        double izq_extra = 0;
                        double derecha_extra = 0;
                        // Horizontal-line and connector tools always keep legs axis-aligned.
                        // izq_extra and derecha_extra record the offset that was removed, so the
                        // target search below uses the real mouse position and not the snapped
                        // end.
                        if (toolBoxView.SelectedTool == Tool.ZV_HORIZONTAL_LINE ||
                            toolBoxView.SelectedTool == Tool.ZV_CONNECTOR)
                        {
                            if (Stat_polilinea_dibujando == StatPolilinea.Indefinido)
                            {
                                if (Math.Abs(new_loc_x - old_loc_x) > Math.Abs(new_loc_y - old_loc_y))
                                {
                                    derecha_extra = new_loc_y - old_loc_y;
                                    new_loc_y = old_loc_y;
                                }
                                else
                                {
                                    izq_extra = new_loc_x - old_loc_x;
                                    new_loc_x = old_loc_x;
                                }
                            }
                            else if (Stat_polilinea_dibujando == StatPolilinea.Vertical)
                            {
                                izq_extra = new_loc_x - old_loc_x;
                                new_loc_x = old_loc_x;
                            }
                            // This is a separate if, not else-if. Horizontal is checked even after
                            // the Indefinido branch, but Indefinido never changes
                            // Stat_polilinea_dibujando here, so only one branch applies.
                            if (Stat_polilinea_dibujando == StatPolilinea.Horizontal)
                            {
                                derecha_extra = new_loc_y - old_loc_y;
                                new_loc_y = old_loc_y;
                            }
                        }
                        else if (System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift))
                        {
                            if (Math.Abs(new_loc_x - old_loc_x) > Math.Abs(new_loc_y - old_loc_y))
                            {
                                new_loc_y = old_loc_y;
                                TracerScreen.WriteLine("V");
                            }
                            else
                            {
                                new_loc_x = old_loc_x;
                                TracerScreen.WriteLine("H");
                            }
                        }
                        lastSegment.Point = new Point(new_loc_x, new_loc_y);
                        Point myCanvasLoc = new Point(Canvas.GetLeft(myPathInCanvas), Canvas.GetTop(myPathInCanvas));
                        Point myCurPoint = new Point(myCanvasLoc.X + myPF.StartPoint.X + lastSegment.Point.X, myCanvasLoc.Y + myPF.StartPoint.Y + lastSegment.Point.Y);
                        if (toolBoxView.SelectedTool == Tool.ZV_CONNECTOR)
                        {
                            ElemDibujo elemento_para_conectar;
                            bool skip_cur_elem = true;
                            Point pos_new_mouse = new Point(newMousePos.X - izq_extra, newMousePos.Y - derecha_extra);

                            // The cursor shows whether the connector under the mouse is compatible
                            // with the source: the ok cursor if it is, the prohibited cursor if
                            // not, and the plain connection cursor when there is nothing under the
                            // mouse.
                            elemento_para_conectar = ObtenConectorDebajo(GetActivePage().drSurface, pos_new_mouse, ref skip_cur_elem);
                            if (null != elemento_para_conectar)
                            {
                                if (ConnectionMngr.ConectoresCompatibles(conector_origen, elemento_para_conectar))
                                    GetActivePage().SetCursor2Drawing(cur_conexion_ok);
                                else
                                    GetActivePage().SetCursor2Drawing(cur_conexion_prohibida);
                            }
                            else
                                GetActivePage().SetCursor2Drawing(cur_conexion);
                        }
                    }
                    break;
                case Tool.ZV_LABEL:
                    ExtendedTextBlock myTBlk = elemDibujando.elem as ExtendedTextBlock;
                    // Labels follow the mouse directly and are not snapped while they move.
                    GetActivePage().SetLeft(myTBlk, newMousePos.X);
                    GetActivePage().SetTop(myTBlk, newMousePos.Y);
                    break;
                case Tool.ZV_IMAGE:
                    Image myIm = elemDibujando.elem as Image;
                    // Images are only moved to the top-left of the drag. Their size is not
                    // changed, because Stretch is None.
                    GetActivePage().SetLeft(myIm, Math.Min(ptStartMouseElDrawing.X, newMousePos.X));
                    GetActivePage().SetTop(myIm, Math.Min(ptStartMouseElDrawing.Y, newMousePos.Y));
                    statView.UpdateMsgAtStatus("x0=" + ptStartMouseElDrawing.X.ToString() + " y0=" + ptStartMouseElDrawing.Y.ToString() + " x1=" + newMousePos.X.ToString() + " y1=" + newMousePos.Y.ToString() + "  [" + myIm.MaxWidth.ToString() + "x" + myIm.MaxHeight.ToString() + "]");
                    break;
                case Tool.ZV_ALTER_SEL:
                case Tool.ZV_MOVE_SEL:
                    break;
                default:
                    TracerScreen.WriteLine("toolBoxView.SelectedTool={0}", toolBoxView.SelectedTool.ToString());
                    break;
            }
        }
        #endregion
    }
}

/*
 * Turns drawing elements on a page by a quarter turn: groups or IEDs held in a DrawingSurface,
 * composite figures (AnyGraphFigure) and paths. A group's new top-left is found by turning its
 * page position about its page centre. The group's local centre and the shift of its top-left are
 * then passed to its children, and nested groups recurse with their own centre and shift.
 * Composite figures are rebuilt component by component into a new AnyFigure, which replaces the
 * old figure on the surface. GirarPathAtCenter rebuilds path geometry and is used by GirarPath and
 * by both composite-figure methods. New figures take their colours from
 * superBlockPagesList.ActiveBlockPage, and only the page overload of GirarAnyGraphFigure touches
 * selection and undo.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using System.Windows.Ink;

using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;
using Cymemex.Comon.XMLLibrary;
using System.Windows.Controls.Primitives;

using System.Windows.Threading;
using System.Windows.Documents.Serialization;
namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
       
        /// <summary>
        /// Turns one composite figure inside a group's surface by rebuilding its component list
        /// about the figure's own centre. The new figure replaces the old one through
        /// GestionDibujos.ReplaceElem and is then added to drSurf, which drops the old one. This
        /// overload does not touch the selection, the undo history or the item list.
        /// </summary>
        private void GirarAnyGraphFigure(AnyGraphFigure anyGraphFig, double angRad, DrawingSurface drSurf,
                         Point rotCenter, Point offset)
        {
            if (anyGraphFig == null) return;
            try
            {
                AnyFigure orgAnyFig = anyGraphFig.DefFigure;
                // The new AnyFigure keeps the ClassID and ID of the source and starts empty; the
                // loop below adds each handled component to it.
                AnyFigure newAnyFig = new AnyFigure(orgAnyFig.ClassID, orgAnyFig.ID);

                // This is the figure's centre in its own unscaled units: on-page Width and Height
                // divided by Scale, then halved. Example: Width 200, Height 100, Scale 2 gives
                // (50, 25).
                Point rotCenterAGF = new Point(anyGraphFig.Width / (2 * anyGraphFig.Scale), anyGraphFig.Height / (2 * anyGraphFig.Scale));
                // Turning the figure's origin about that centre gives where the old top-left
                // lands; after the side correction below, this becomes the shift that every
                // component point is moved back by.
                Point offsetAGF = CYMEMEX_Converters.RotatePoint(rotCenterAGF, new Point(0, 0), angRad);

                // Sizes are swapped below, as for a turn of ±90 degrees, so one unscaled side is
                // subtracted, chosen by the sign of angRad. Continuing the example, angRad > 0
                // takes 200 / 2 = 100 from offsetAGF.Y, while angRad < 0 takes 100 / 2 = 50 from
                // offsetAGF.X.
                if (angRad > 0) offsetAGF.Y -= anyGraphFig.Width / anyGraphFig.Scale;
                else offsetAGF.X -= anyGraphFig.Height / anyGraphFig.Scale;

                // Components are rebuilt in their original order. ftUnknown, or any type not
                // listed in the switch, adds nothing, so such components are absent from the
                // turned figure.
                for (int c = 0; c < orgAnyFig.ListaComponentes.Count; c++)
                {
                    switch (orgAnyFig.ListaComponentes[c].GraphType)
                    {
                        case Tool.ftRectangle:
                            Comp_Rectangulo rect = orgAnyFig.ListaComponentes[c] as Comp_Rectangulo;
                            // The rectangle's Location is turned about the figure centre and then
                            // shifted by offsetAGF into the new figure's coordinates.
                            Point position = CYMEMEX_Converters.RotatePoint(rotCenterAGF, rect.Location, angRad);
                            position.X -= offsetAGF.X;
                            position.Y -= offsetAGF.Y;
                            // After the turn, the old Location sits at another corner of the box.
                            // Subtracting one side (old Width when angRad > 0, old Height
                            // otherwise) moves it to the corner the swapped Size is laid out from.
                            // Example: a turned, shifted point (30, 80) with Width 40 and angRad >
                            // 0 becomes (30, 40).
                            if (angRad > 0)
                                position.Y -= rect.Width;
                            else
                                position.X -= rect.Height;

                            // Height and Width trade places in the new Size, while brush, stroke
                            // width, rounded border and fill are carried over unchanged.
                            newAnyFig.AddConstructorRect(rect.GraphStrokeBrush, rect.GraphStrokeWidth, position, new Size(rect.Height, rect.Width),
                                                           rect.RoundedBorder, rect.FillColor);                            
                            break;
                        case Tool.ftEllipse:
                            Comp_Elipse elipse = orgAnyFig.ListaComponentes[c] as Comp_Elipse;
                            // Only the centre is turned and shifted, so no corner correction
                            // applies to an ellipse.
                            Point center = CYMEMEX_Converters.RotatePoint(rotCenterAGF, elipse.Center, angRad);
                            center.X -= offsetAGF.X; center.Y -= offsetAGF.Y;
                            // The radii are passed as Ry then Rx, the reverse of the names, so the
                            // ellipse's extents trade axes like the rectangle sizes.
                            newAnyFig.AddConstructorElipse(elipse.GraphStrokeBrush, elipse.GraphStrokeWidth, elipse.FillColor, center,
                                                                                    elipse.Ry, elipse.Rx);
                            break;
                        case Tool.ftLine:  //linea
                            Comp_Linea linea = orgAnyFig.ListaComponentes[c] as Comp_Linea;
                            // Both end points get the same turn and shift; a line has no box, so
                            // no side correction is needed.
                            Point pini = CYMEMEX_Converters.RotatePoint(rotCenterAGF, linea.PosIni, angRad);
                            Point pfin = CYMEMEX_Converters.RotatePoint(rotCenterAGF, linea.PosFin, angRad);
                            pini.X -= offsetAGF.X; pini.Y -= offsetAGF.Y;
                            pfin.X -= offsetAGF.X; pfin.Y -= offsetAGF.Y;
                            newAnyFig.AddConstructorLine(linea.GraphStrokeBrush, linea.GraphStrokeWidth, pini, pfin);
                            break;
                        case Tool.ftGeometry:  //Geometry
                            Comp_Path path = orgAnyFig.ListaComponentes[c] as Comp_Path;
                            // The path geometry is turned point by point with the same centre and
                            // shift as the other components, so it stays aligned with them.
                            PathGeometry nPathGeometry = GirarPathAtCenter(path.Geom, rotCenterAGF, offsetAGF, angRad);
                            // PathGeometry.ToString formats numbers with the given culture. The
                            // invariant culture gives '.' decimals and ',' separators before the
                            // string is parsed again.
                            newAnyFig.AddConstructorPath(path.GraphStrokeBrush, path.GraphStrokeWidth, nPathGeometry.ToString(System.Globalization.CultureInfo.InvariantCulture), path.FillColor);
                            break;
                        case Tool.ftImage:
                            Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("    Rotar Imagen", null);

                            Comp_Image img = orgAnyFig.ListaComponentes[c] as Comp_Image;
                            // The image follows the rectangle rule: its position is turned and
                            // shifted, then the old width (angRad > 0) or old height is subtracted
                            // to reach the new corner, and the size is swapped.
                            Point pos = CYMEMEX_Converters.RotatePoint(rotCenterAGF, img.Position, angRad);
                            pos.X -= offsetAGF.X;
                            pos.Y -= offsetAGF.Y;
                            if (angRad > 0)
                                pos.Y = pos.Y - img.ImgSize.Width;
                            else
                                pos.X = pos.X - img.ImgSize.Height;
                            Size newImgSize = new Size(img.ImgSize.Height, img.ImgSize.Width);

                            // nimgSrc is a local copy because AddConstructorImage takes the source
                            // by ref; any value assigned there lands in the local, not in
                            // img.Source.
                            string nimgSrc = img.Source;

                            newAnyFig.AddConstructorImage(pos, newImgSize, ref nimgSrc);                            
                            break;

                        case Tool.ftText:  //Text
                            Comp_Texto text = orgAnyFig.ListaComponentes[c] as Comp_Texto;
                            // The text anchor is turned and shifted like the other components,
                            // with no side correction.
                            Point posText = CYMEMEX_Converters.RotatePoint(rotCenterAGF, text.TextPos, angRad);
                            posText.X -= offsetAGF.X;
                            posText.Y -= offsetAGF.Y;                            
                            // The new text angle is the turn in degrees plus the text's own angle,
                            // reduced with %. Example: angRad = π/2 and AngDeg 300 give (90 + 300)
                            // % 360 = 30. The C# % keeps the sign, so angRad = -π/2 with AngDeg 0
                            // stays at -90, not 270.
                            double angText = (180 * angRad / Math.PI + text.AngDeg) %360;

                            newAnyFig.AddConstructorText(text.GraphStrokeBrush, text.FillColor, text.FormText.Text, text.TextFontFamily,
                                                         text.TextFontSize, text.TextBold, text.TextItalic, text.TextUnderscore, posText, angText);
                            break;

                        case Tool.ftUnknown:

                            break;
                    }
                }

                // The figure's canvas position moves by the same offset as its content, scaled to
                // page units, so the turned figure stays centred where it was.
                Point posImg = new Point(Canvas.GetLeft(anyGraphFig) + offsetAGF.X * anyGraphFig.Scale, Canvas.GetTop(anyGraphFig) + offsetAGF.Y * anyGraphFig.Scale);
                // Scale and the accumulated rotation are read from the old figure here and copied
                // to the new one below.
                double scale = anyGraphFig.Scale;
                double agfAngDeg = anyGraphFig.GetRotDeg();
                // The new figure is built with the active block page's background, foreground and
                // monochrome setting, not with colours taken from the old figure.
                AnyGraphFigure newGraphFigure = new AnyGraphFigure(newAnyFig, superBlockPagesList.ActiveBlockPage.Background,
                    superBlockPagesList.ActiveBlockPage.Foreground, superBlockPagesList.ActiveBlockPage.IsMonoChrome);
                // The drawing-element record held in the old figure's Tag is handed to ReplaceElem
                // with the new figure, before the new figure is scaled or placed.
                GestionDibujos.ReplaceElem((anyGraphFig.Tag as ElemDibujo), newGraphFigure);
                newGraphFigure.Scale = scale;
                // The rotation total grows by the turn in degrees and is reduced with % 360.
                // Example: a stored 270 and angRad = π/2 give 360 % 360 = 0.
                agfAngDeg = agfAngDeg + (180 * angRad / Math.PI);
                newGraphFigure.AddRotDeg(agfAngDeg % 360);
                // The new figure is added before the old one is removed, then placed at posImg,
                // which was derived from the old figure's canvas position.
                drSurf.Children.Add(newGraphFigure);
                drSurf.Children.Remove(anyGraphFig);
                Canvas.SetLeft(newGraphFigure, posImg.X);
                Canvas.SetTop(newGraphFigure, posImg.Y);

            }
            catch (Exception exc)
            {
                // Any exception is reported through ThrowErrorDeveloper with its message; steps
                // already done, such as ReplaceElem or adding the new figure, are not undone here.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate anyGraphFigure. " + exc.Message);
            }
        }

        /// <summary>
        /// Top-level turn of a group or IED held in a DrawingSurface. Children are turned in the
        /// group's own coordinates, then Width and Height are swapped and the group, its selector
        /// and its item-list entry move to the new top-left.
        /// </summary>
        private void GirarGrupo_o_Ied(FrameworkElement group, double angRad)
        {
            DrawingSurface dr = group as DrawingSurface;
            try
            {
                Point posImage = new Point(Canvas.GetLeft(group), Canvas.GetTop(group));
                // rotCenterInt is the centre in the group's own coordinates, which children turn
                // about; rotCenter is the same point on the page, which the group's corner turns
                // about.
                Point rotCenterInt = new Point(dr.ActualWidth/2, dr.ActualHeight/2);
                Point rotCenter = new Point(posImage.X + dr.ActualWidth / 2, posImage.Y + dr.ActualHeight / 2);
                // As with composite figures, the turned top-left is corrected by one side, using
                // the old Width or Height because the swap comes later.
                Point offset = CYMEMEX_Converters.RotatePoint(rotCenter, posImage, angRad);
                if (angRad > 0) offset.Y -= group.Width; else offset.X -= group.Height;
                // offsetGiro is how far the top-left moved, and it is the amount every child point
                // is pulled back by. Example: posImage (100, 50) and offset (120, -30) give
                // offsetGiro (20, -80).
                Point offsetGiro = new Point(offset.X - posImage.X, offset.Y - posImage.Y);

                // Lines, rectangles and ellipses are turned here. Text blocks, composite figures
                // and images are skipped at this level and keep their place, and any other child
                // goes to the four-argument overload as a nested group.
                foreach (UIElement child in dr.Children)
                {
                    if (child is Line)
                        GirarLinea(child as Line, angRad, dr, rotCenterInt, offsetGiro);                    
                    else if (child is Rectangle)
                        GirarElipseOrRectangle(child as Rectangle, angRad, dr, rotCenterInt, offsetGiro);                    
                    else if (child is Ellipse)
                        GirarElipseOrRectangle(child as Ellipse, angRad, dr, rotCenterInt, offsetGiro);

                    else if(child is ExtendedTextBlock )
                    {
                        continue;
                    }
                    else if (child is AnyGraphFigure)
                    {
                        continue;
                    }                        
                    else if (child is Image)
                    {
                        continue;
                    }
                    else
                        GirarGrupo_o_Ied(child as FrameworkElement, angRad, rotCenterInt, offsetGiro);
                }

                //Size
                double auxW = group.Width;
                // Width and Height are swapped after the children are turned and before the
                // selector is updated, so UpdateSelector receives the turned size.
                group.Width = group.Height;
                group.Height = auxW;              

                //Position
                Canvas.SetLeft(group, offset.X);
                Canvas.SetTop(group, offset.Y);                
                // The selector is redrawn at the new top-left and size, and the item list is given
                // the new position, so both follow the turned group.
                UpdateSelector(0, new Point(offset.X, offset.Y), new Size(group.Width, group.Height));                
                UpdateItemPositionAtList(group, offset);
            }
            catch (Exception exc)
            {
                // Failures are reported with the message; children already turned stay turned.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate Group or IED. " + exc.Message);
            }
        }

        /// <summary>
        /// Recursive form used for nested groups. Here, text and composite-figure children are
        /// turned as well. The children turn about this group's own centre with the offset
        /// computed for this group; the group itself is placed like the enclosing group's other
        /// children, about the rotCenterInt and offset passed in.
        /// </summary>
        private void GirarGrupo_o_Ied(FrameworkElement group, double angRad, Point rotCenterInt, Point offset)
        {
            DrawingSurface dr = group as DrawingSurface;
            try
            {
                Point posImage = new Point(Canvas.GetLeft(group), Canvas.GetTop(group));
                Point rotCenterOwn = new Point(dr.ActualWidth / 2, dr.ActualHeight / 2);
                Point rotCenterG = new Point(posImage.X + dr.ActualWidth / 2, posImage.Y + dr.ActualHeight / 2);
                // As at the top level, offsetG is the group's turned top-left about its own page
                // centre, corrected by its old Width or Height, and offsetGiro is the shift its
                // children receive.
                Point offsetG = CYMEMEX_Converters.RotatePoint(rotCenterG, posImage, angRad);
                if (angRad > 0) offsetG.Y -= group.Width; else offsetG.X -= group.Height;
                Point offsetGiro = new Point(offsetG.X - posImage.X, offsetG.Y - posImage.Y);

                // A copy is walked, because a composite figure is replaced in dr.Children.
                foreach (UIElement child in dr.Children.Cast<UIElement>().ToList())
                {
                    // Text goes to GirarTexto with the angle only, while composite figures are
                    // rebuilt in place through the surface overload of GirarAnyGraphFigure.
                    if (child is Line)
                        GirarLinea(child as Line, angRad, dr, rotCenterOwn, offsetGiro);
                    else if (child is Rectangle)
                        GirarElipseOrRectangle(child as Rectangle, angRad, dr, rotCenterOwn, offsetGiro);
                    else if (child is Ellipse)
                        GirarElipseOrRectangle(child as Ellipse, angRad, dr, rotCenterOwn, offsetGiro);
                    else if (child is ExtendedTextBlock)
                        GirarTexto(child as ExtendedTextBlock, angRad);
                    else if (child is AnyGraphFigure)
                        GirarAnyGraphFigure(child as AnyGraphFigure, angRad, dr, rotCenterOwn, offsetGiro);
                    else
                        GirarGrupo_o_Ied(child as FrameworkElement, angRad, rotCenterOwn, offsetGiro);
                }
                //Size
                double auxW = group.Width;
                // The swap comes before the position step below, which relies on the new values.
                group.Width = group.Height;
                group.Height = auxW;

                //Position
                Point posG = CYMEMEX_Converters.RotatePoint(rotCenterInt, posImage, angRad);
                // posG is the old top-left turned about the enclosing group's centre. Width and
                // Height are already swapped, so group.Height here is the old width, the same side
                // the top-level form subtracts before its own swap.
                if (angRad > 0) posG.Y -= group.Height; else posG.X -= group.Width;
                // The enclosing group's shift is then taken off, the same shift that group passes
                // to every one of its children.
                Canvas.SetLeft(group, posG.X - offset.X);
                Canvas.SetTop(group, posG.Y - offset.Y);
            }
            catch (Exception exc)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate group or IED. " + exc.Message);
            }
        }

        /// <summary>
        /// Gira un path sobre su centro, de forma que no se produzcan desplazamientos
        /// </summary>
        public Point GirarPath(Path orgpath, double angRad)
        {
            // A null path returns Point(0, 0) with nothing changed and nothing logged.
            if (orgpath == null)
                return new Point();

            try
            {
                // salvar punto central del path y girar la geometry sobre ese centro
                Point rotCenterInt = new Point(orgpath.Data.Bounds.TopLeft.X + orgpath.Data.Bounds.Size.Width / 2,
                                               orgpath.Data.Bounds.TopLeft.Y + orgpath.Data.Bounds.Size.Height / 2);
                // A zero shift turns the geometry in place about the centre of its bounds; the
                // canvas position is corrected afterwards instead.
                Point offsetGiro = new Point(0, 0);
                PathGeometry nPathGeometry = GirarPathAtCenter(orgpath.Data as PathGeometry, rotCenterInt, offsetGiro, angRad);
                // The Point returned for the turned geometry is added to the canvas position
                // below.
                Point ptEstimacion = CYMEMEX_HMI_Misc.DenormalizePathGeometry(nPathGeometry);

                // Data is replaced before the canvas position is moved.
                orgpath.Data = nPathGeometry;

                // The new position is the old Canvas left and top plus ptEstimacion. It is written
                // through the active page's SetLeft and SetTop and also returned to the caller.
                Point nPosPath = new Point(Canvas.GetLeft(orgpath) + ptEstimacion.X, Canvas.GetTop(orgpath) + ptEstimacion.Y);
                GetActivePage().SetLeft(orgpath, nPosPath.X);
                GetActivePage().SetTop(orgpath, nPosPath.Y);
                orgpath.InvalidateVisual();
                return nPosPath;
            }
            catch (Exception exc)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate path. " + exc.Message);
                // On failure, the path's canvas position as read at that moment is returned, so
                // the caller always receives a point.
                return new Point(Canvas.GetLeft(orgpath), Canvas.GetTop(orgpath));
            }
        }

        /// <summary>
        /// Builds a new PathGeometry in which every point is turned about center and then has
        /// offsetGiro subtracted, the same two steps used for figure components. The source
        /// geometry is not modified; on failure it is returned as it is.
        /// </summary>
        public PathGeometry GirarPathAtCenter(PathGeometry pathGeom, Point center, Point offsetGiro, double angRad)
        {
            PathGeometry nPathGeom = new PathGeometry();
            try
            {
                for (int irr = 0; irr < pathGeom.Figures.Count; irr++)
                {
                    PathFigure nPathFigure = new PathFigure();
                    // Each new figure is added to the result as soon as it is created, so a figure
                    // whose segments fail to convert can already be in nPathGeom.
                    nPathGeom.Figures.Add(nPathFigure);
                    foreach (PathSegment np in pathGeom.Figures[irr].Segments)
                    {
                        // The start point is turned and assigned once per segment, giving the same
                        // value each time; a figure with no segments keeps PathFigure's default
                        // start point (0, 0).
                        Point nstartPt = CYMEMEX_Converters.RotatePoint(center, pathGeom.Figures[irr].StartPoint, angRad);
                        nstartPt.X -= offsetGiro.X;
                        nstartPt.Y -= offsetGiro.Y;
                        nPathFigure.StartPoint = nstartPt;
                        if (np is LineSegment)
                        {
                            LineSegment line = np as LineSegment;
                            Point nline = CYMEMEX_Converters.RotatePoint(center, line.Point, angRad);
                            nline.X -= offsetGiro.X;
                            nline.Y -= offsetGiro.Y;
                            // A turned LineSegment is created stroked (true), whatever the
                            // source's IsStroked.
                            LineSegment nline2Draw = new LineSegment(nline, true);
                            nPathFigure.Segments.Add(nline2Draw);
                        }
                        else if (np is PolyLineSegment)
                        {
                            PolyLineSegment polyline = np as PolyLineSegment;
                            PointCollection nPoints = new PointCollection();
                            for (int i = 0; i < polyline.Points.Count; i++)
                            {
                                Point p = CYMEMEX_Converters.RotatePoint(center, polyline.Points[i], angRad);
                                p.X -= offsetGiro.X;
                                p.Y -= offsetGiro.Y;
                                nPoints.Add(p);
                            }
                            // The new polyline keeps the IsStroked setting of the source.
                            nPathFigure.Segments.Add(new PolyLineSegment(nPoints, polyline.IsStroked));
                        }
                        else if (np is ArcSegment)
                        {
                            ArcSegment arc = np as ArcSegment;                            
                            // The arc's values are written to the trace before conversion.
                            TracerScreen.ConsoleWriteLine("ArcSegment X:" + arc.Point.X.ToString() + " Y:" + arc.Point.Y.ToString() +
                                                          " RotationAngle: " + arc.RotationAngle.ToString() + " Size W:" + arc.Size.Width.ToString() +
                                                           " H:" + arc.Size.Height.ToString() + " SweepDirection: " + arc.SweepDirection.ToString(), null);

                            Point nArcpoint = CYMEMEX_Converters.RotatePoint(center, arc.Point, angRad);
                            nArcpoint.X -= offsetGiro.X;
                            nArcpoint.Y -= offsetGiro.Y;
                            // The arc end point is turned and offsetGiro is subtracted from it.
                            // The arc's ellipse rotation is reduced by the turn angle in
                            // degrees.
                            ArcSegment nArc = new ArcSegment(nArcpoint, arc.Size, 
                                                              arc.RotationAngle - angRad * 180 / Math.PI,
                                                              arc.IsLargeArc, arc.SweepDirection, arc.IsStroked);
                            // Example: RotationAngle 30 with angRad = π/2 gives 30 - 90 = -60.
                            // Size, IsLargeArc, SweepDirection and IsStroked are copied unchanged.
                            nPathFigure.Segments.Add(nArc);
                        }
                        else if (np is BezierSegment)
                        {
                            BezierSegment bezierSeg = np as BezierSegment;
                            Point p1 = CYMEMEX_Converters.RotatePoint(center, bezierSeg.Point1, angRad);
                            p1.X -= offsetGiro.X;
                            p1.Y -= offsetGiro.Y;

                            Point p2 = CYMEMEX_Converters.RotatePoint(center, bezierSeg.Point2, angRad);
                            p2.X -= offsetGiro.X;
                            p2.Y -= offsetGiro.Y;

                            Point p3 = CYMEMEX_Converters.RotatePoint(center, bezierSeg.Point3, angRad);
                            p3.X -= offsetGiro.X;
                            p3.Y -= offsetGiro.Y;

                            // All three control points get the same turn and shift, and IsStroked
                            // is copied.
                            BezierSegment nBezierSeg = new BezierSegment(p1, p2, p3, bezierSeg.IsStroked);
                            nPathFigure.Segments.Add(nBezierSeg);
                        }
                        else if (np is PolyBezierSegment)
                        {
                            // PolyBezier, QuadraticBezier and PolyQuadraticBezier segments, like
                            // any other unlisted type, are only written to the trace; nothing is
                            // added, so the turned figure has no counterpart for them.
                            TracerScreen.ConsoleWriteLine("PolyBezierSegment", null);
                        }
                        else if (np is QuadraticBezierSegment)
                        {
                            TracerScreen.ConsoleWriteLine("QuadraticBezierSegment", null);
                        }
                        else if (np is PolyQuadraticBezierSegment)
                        {
                            TracerScreen.ConsoleWriteLine("PolyQuadraticBezierSegment", null);
                        }
                        else
                            TracerScreen.ConsoleWriteLine(np.ToString(), null);
                    }
                }
                return nPathGeom;
            }
            catch (Exception exc)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate Path at Center. " + exc.Message);
                // On failure the source geometry is returned unturned, so callers receive a
                // geometry either way.
                return pathGeom;
            }
        }

        /// <summary>
        /// Page-level form: rebuilds a turned composite figure case for case like the surface
        /// overload, then clears selections, adds the new figure to the page surface with page-type
        /// accessories, selects it and records an insert for undo. It does not remove anyGraphFig
        /// from the surface. The new figure is returned, or the input on null arguments or failure.
        /// </summary>
        private FrameworkElement GirarAnyGraphFigure(DrawingPage drPage, AnyGraphFigure anyGraphFig, double angRad)
        {
            if (anyGraphFig == null || drPage==null) return anyGraphFig;

            AnyFigure orgAnyFig = anyGraphFig.DefFigure;
            AnyFigure newAnyFig = new AnyFigure(orgAnyFig.ClassID, orgAnyFig.ID);

            TracerScreen.WriteLine("GirarAnyGraphFigure()", null);

            try
            {
                // Same centre as the surface overload. Example: Width 200, Height 100, Scale 2
                // gives (50, 25), and with angRad > 0 offsetAGF.Y loses 100 below.
                Point rotCenterAGF = new Point(anyGraphFig.Width / (2 * anyGraphFig.Scale), anyGraphFig.Height / (2 * anyGraphFig.Scale));
                Point offsetAGF = CYMEMEX_Converters.RotatePoint(rotCenterAGF, new Point(0, 0), angRad); 

                if (angRad > 0) offsetAGF.Y -= anyGraphFig.Width / anyGraphFig.Scale;
                else offsetAGF.X -= anyGraphFig.Height / anyGraphFig.Scale;

                // The component count and each component's type are traced before the switch.
                TracerScreen.WriteLine("\tanyFig.ListaComponentes.Count={0}", orgAnyFig.ListaComponentes.Count);
                for (int c = 0; c < orgAnyFig.ListaComponentes.Count; c++)
                {
                    TracerScreen.WriteLine("\tanyFig.ListaComponentes[{0}].GraphType={1}", c, orgAnyFig.ListaComponentes[c].GraphType.ToString());
                    // Each case below matches the surface overload's case for the same type, so
                    // both forms give the same components for the same input.
                    switch (orgAnyFig.ListaComponentes[c].GraphType)
                    {
                        case Tool.ftRectangle:
                            Comp_Rectangulo rect = orgAnyFig.ListaComponentes[c] as Comp_Rectangulo;
                            Point position = CYMEMEX_Converters.RotatePoint(rotCenterAGF, rect.Location, angRad);
                            position.X -= offsetAGF.X;
                            position.Y -= offsetAGF.Y;
                            if (angRad > 0)
                                position.Y -= rect.Width;
                            else
                                position.X -= rect.Height;                          
                            newAnyFig.AddConstructorRect(rect.GraphStrokeBrush, rect.GraphStrokeWidth, position, new Size(rect.Height, rect.Width),
                                                           rect.RoundedBorder, rect.FillColor);
                            break;

                        case Tool.ftEllipse:
                            Comp_Elipse elipse = orgAnyFig.ListaComponentes[c] as Comp_Elipse;
                            Point center = CYMEMEX_Converters.RotatePoint(rotCenterAGF, elipse.Center, angRad);
                            center.X -= offsetAGF.X; center.Y -= offsetAGF.Y;
                            newAnyFig.AddConstructorElipse(elipse.GraphStrokeBrush, elipse.GraphStrokeWidth, elipse.FillColor, center,
                                                                                    elipse.Ry, elipse.Rx);
                            break;

                        case Tool.ftLine:  //linea
                            Comp_Linea linea = orgAnyFig.ListaComponentes[c] as Comp_Linea;
                            Point pini = CYMEMEX_Converters.RotatePoint(rotCenterAGF, linea.PosIni, angRad);
                            Point pfin = CYMEMEX_Converters.RotatePoint(rotCenterAGF, linea.PosFin, angRad);
                            pini.X -= offsetAGF.X; pini.Y -= offsetAGF.Y;
                            pfin.X -= offsetAGF.X; pfin.Y -= offsetAGF.Y;
                            newAnyFig.AddConstructorLine(linea.GraphStrokeBrush, linea.GraphStrokeWidth, pini, pfin);
                            break;

                        case Tool.ftGeometry:  //Geometry
                            Comp_Path path = orgAnyFig.ListaComponentes[c] as Comp_Path;
                            PathGeometry nPathGeometry = GirarPathAtCenter(path.Geom, rotCenterAGF, offsetAGF, angRad);                            
                            newAnyFig.AddConstructorPath(path.GraphStrokeBrush, path.GraphStrokeWidth, nPathGeometry.ToString(System.Globalization.CultureInfo.InvariantCulture), path.FillColor);
                            break;

                        case Tool.ftImage:
                            Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("    Rotar Imagen", null);

                            Comp_Image img = orgAnyFig.ListaComponentes[c] as Comp_Image;
                            Point pos = CYMEMEX_Converters.RotatePoint(rotCenterAGF, img.Position, angRad);
                            pos.X -= offsetAGF.X;
                            pos.Y -= offsetAGF.Y;
                            if (angRad > 0)
                                pos.Y = pos.Y - img.ImgSize.Width;
                            else
                                pos.X = pos.X - img.ImgSize.Height;
                            Size newImgSize = new Size(img.ImgSize.Height, img.ImgSize.Width);

                            string nimgSrc = img.Source;

                            newAnyFig.AddConstructorImage(pos, newImgSize, ref nimgSrc);
                            break;

                        case Tool.ftText:  //Text
                            Comp_Texto text = orgAnyFig.ListaComponentes[c] as Comp_Texto;
                            Point posText = CYMEMEX_Converters.RotatePoint(rotCenterAGF, text.TextPos, angRad);
                            posText.X -= offsetAGF.X;
                            posText.Y -= offsetAGF.Y;
                            double angText = (180 * angRad / Math.PI + text.AngDeg) % 360;
                            newAnyFig.AddConstructorText(text.GraphStrokeBrush, text.FillColor, text.FormText.Text, text.TextFontFamily,
                                                         text.TextFontSize, text.TextBold, text.TextItalic, text.TextUnderscore, posText, angText);
                            break;

                        case Tool.ftUnknown:

                            break;
                    }
                }

                //unselect al grahp being modified
                Point posImg = new Point(Canvas.GetLeft(anyGraphFig) + offsetAGF.X * anyGraphFig.Scale, Canvas.GetTop(anyGraphFig) + offsetAGF.Y * anyGraphFig.Scale);
                double scale = anyGraphFig.Scale;
                double agfAngDeg = anyGraphFig.GetRotDeg();
                // The page's selections are cleared before the new figure is inserted; the new
                // figure is added to the selection group further down.
                RemoveAllSelections(drPage, true);
                AnyGraphFigure newGraphFigure = new AnyGraphFigure(newAnyFig, superBlockPagesList.ActiveBlockPage.Background,
                    superBlockPagesList.ActiveBlockPage.Foreground, superBlockPagesList.ActiveBlockPage.IsMonoChrome);
                                                   
                newGraphFigure.Scale = scale;
                agfAngDeg = agfAngDeg + (180 * angRad / Math.PI);
                // The stored rotation plus the turn in degrees, reduced with % 360 (sign kept), is
                // added to the new figure.
                newGraphFigure.AddRotDeg(agfAngDeg%360);
                drPage.drSurface.Children.Add(newGraphFigure);
                // Page-type accessories are applied once the figure is on the surface; placement
                // goes through drPage.SetLeft and SetTop rather than Canvas.
                CustomizeFrameworkElementAccesories(drPage.pageType, newGraphFigure);
                drPage.SetLeft(newGraphFigure, posImg.X);
                drPage.SetTop(newGraphFigure, posImg.Y);                

                // A new ElemDibujo is built for the new figure, with the element type taken from
                // the old figure's Tag record.
                ElemDibujo elem = new ElemDibujo(this, (anyGraphFig.Tag as ElemDibujo).tipo_elem, newGraphFigure);
                // UpdateLayout runs a layout pass, so the new figure is measured and arranged
                // before it joins the selection group.
                UpdateLayout();                

                AddItem2SelectionGroup(drPage.drSurface, newGraphFigure, posImg.X, posImg.Y);
                // The new figure is recorded as an insert in the page's undo history.
                drPage.undoObject.InsertInUnDoRedoForInsert(newGraphFigure, 2);

                return newGraphFigure;
            }
            catch (Exception exc)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to rotate AnyGraphFigure. " + exc.Message);
                // On failure the original figure is returned; any selection change or surface
                // addition already made stays.
                return anyGraphFig;
            }
        }
    }
}

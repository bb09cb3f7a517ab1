/*
 * Static WPF helpers for a drawing editor, working on shapes placed on a Canvas-based
 * DrawingSurface. The geometry helpers read, measure and shift Path and Line coordinates so that a
 * shape's geometry starts at (0,0) and its offset moves into the Canvas position. The cloning
 * helpers copy properties shape by shape. CloneDrawingSurface walks a group's children
 * recursively, clones each supported child and its HMIDataObject, and places the copy at the same
 * Canvas position. The ordering helpers treat only children whose Z index lies in a fixed range as
 * "real" and renumber data-object Order after every move. The class also holds a static counter
 * for dummy names and one shared Random for the Simula* value generators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using Path = System.Windows.Shapes.Path;

namespace CYMEMEX.DrameNia.Editor
{
    internal static class CYMEMEX_Misc
    {
        public static void GetZIndex(DrawingSurface drs)
        {
            int zIndex = 0;
            for (int i = 0; i < drs.Children.Count; i++)
            {
                zIndex = Canvas.GetZIndex(drs.Children[i]);
            }
        }
        /// <summary>
        /// Places huesped at referencia's Canvas Left/Top plus the p_centro offset; it sets
        /// huesped's top-left corner and does not subtract half of huesped's size. Example:
        /// referencia at (100,50) and p_centro (10,20) put huesped at (110,70). If referencia has
        /// no Left or Top set, Canvas returns NaN and huesped's position becomes NaN too.
        /// </summary>
        public static void CentraElementoVisualEnPunto(FrameworkElement huesped, FrameworkElement referencia, Point p_centro)
        {
            double left = Canvas.GetLeft(referencia);
            double top = Canvas.GetTop(referencia);
            Canvas.SetLeft(huesped, left + p_centro.X);
            Canvas.SetTop(huesped, top + p_centro.Y);
        }

        /// <summary>
        /// Width is max X minus min X over the start point and all LineSegment end points of the
        /// first figure. Example: points (5,0),(20,3),(12,9) give 20-5 = 15.
        /// </summary>
        public static double DameAncho(Path path)
        {
            LinkedList<Point> puntos = DamePuntosPath(path);
            double izq = DameIzquierda(puntos);
            double der = DameDerecha(puntos);
            return der - izq;
        }

        /// <summary>
        /// Seeds the minimum with the first point, so the list must hold at least one point; an
        /// empty list makes First null. DamePuntosPath always adds the start point, so its result
        /// is never empty.
        /// </summary>
        public static double DameIzquierda(LinkedList<Point> puntos)
        {
            double izq = puntos.First.Value.X;

            foreach (Point p in puntos)
                izq = Math.Min(izq, p.X);
            return izq;
        }

        /// <summary>
        /// Same scan as DameIzquierda but keeps the largest X.
        /// </summary>
        public static double DameDerecha(LinkedList<Point> puntos)
        {
            double der = puntos.First.Value.X;

            foreach (Point p in puntos)
                der = Math.Max(der, p.X);
            return der;
        }

        /// <summary>
        /// In WPF, Y grows downwards, so "arriba" is the smallest Y and height is max Y minus min
        /// Y.
        /// </summary>
        public static double DameAlto(Path path)
        {
            LinkedList<Point> puntos = DamePuntosPath(path);
            double arr = DameArriba(puntos);
            double aba = DameAbajo(puntos);
            return aba - arr;
        }

        /// <summary>
        /// Smallest Y of the list, seeded from the first point; the list must not be empty.
        /// </summary>
        public static double DameArriba(LinkedList<Point> puntos)
        {
            double arr = puntos.First.Value.Y;

            foreach (Point p in puntos)
                arr = Math.Min(arr, p.Y);
            return arr;
        }

        /// <summary>
        /// Largest Y of the list, seeded from the first point; the list must not be empty.
        /// </summary>
        public static double DameAbajo(LinkedList<Point> puntos)
        {
            double aba = puntos.First.Value.Y;

            foreach (Point p in puntos)
                aba = Math.Max(aba, p.Y);
            return aba;
        }

        /// <summary>
        /// Collects the start point and then each segment's end point, in order, from the first
        /// figure only. Precondition: Data is a PathGeometry and every segment of figure 0 is a
        /// LineSegment; otherwise an "as" cast yields null and the next member access throws
        /// NullReferenceException.
        /// </summary>
        public static LinkedList<Point> DamePuntosPath(Path path)
        {
            LinkedList<Point> puntos = new LinkedList<Point>();
            PathGeometry pathG = path.Data as PathGeometry;
            PathFigure pathF = pathG.Figures[0];
            puntos.AddLast(pathF.StartPoint);
            for (int i = 0; i < pathF.Segments.Count; i++)
            {
                LineSegment segmento = pathF.Segments[i] as LineSegment;
                puntos.AddLast(segmento.Point);
            }
            return puntos;
        }

        /// <summary>
        /// Scales about the origin, not about a shape's own corner. Example: (3,4) at scale 2 gives
        /// (6,8).
        /// </summary>
        public static Point EscalaPunto(Point p, double escala)
        {
            return new Point(p.X * escala, p.Y * escala);
        }

        /// <summary>
        /// Tests each axis separately with a strict "&lt;", so the tolerance is a square box, not a
        /// circle. With gap 5, (0,0) and (4,4) are close, but (0,0) and (5,0) are not.
        /// </summary>
        public static bool PuntosProximos(Point p1, Point p2, double gap)
        {
            if (Math.Abs(p1.X - p2.X) < gap &&
                Math.Abs(p1.Y - p2.Y) < gap) return true;
            return false;
        }

        public static void DumpFile2CanvasAsText(string FileName, Canvas canvDest)
        {
            try
            {
                StreamReader myStream = new StreamReader(File.OpenRead(FileName));
                int linea = 0;
                string texto;
                ExtendedTextBlock textBlock;
                do
                {
                    linea++;
                    texto = myStream.ReadLine();
                    textBlock = new ExtendedTextBlock();
                    textBlock.Foreground = Brushes.YellowGreen;
                    textBlock.Text = texto;
                    textBlock.FontFamily = new FontFamily("Courier");
                    textBlock.FontSize = 11;
                    canvDest.Children.Add(textBlock);
                    Canvas.SetTop(textBlock, 5 + linea * 16);
                    Canvas.SetLeft(textBlock, 120);
                }
                while (texto != null);

                myStream.Close();
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "linea = null");
            }
        }

        /// <summary>
        /// Copies size, alignment, name, brushes and tooltip. Brushes are reference types, so both
        /// ellipses share the same Brush objects. ElemDibujo info is copied only when both Tags are
        /// ElemDibujo; unlike the Rectangle, Path and Line versions, there is no flag to turn this
        /// off. Canvas position is not copied here; CloneDrawingSurface sets it afterwards.
        /// </summary>
        public static void CloneEllipse(Ellipse elOrg, Ellipse elDest)
        {
            elDest.Fill = elOrg.Fill;
            elDest.Height = elOrg.Height;
            elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
            elDest.Name = elOrg.Name;
            elDest.Stroke = elOrg.Stroke;
            elDest.StrokeThickness = elOrg.StrokeThickness;
            elDest.Width = elOrg.Width;
            elDest.ToolTip = elOrg.ToolTip;
            if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo))
                GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);
        }
        /// <summary>
        /// A null elOrg leaves elDest unchanged. ElemDibujo info is copied only when
        /// con_elem_dibujo is true and both Tags hold an ElemDibujo.
        /// </summary>
        public static void CloneRectangle(Rectangle elOrg, Rectangle elDest, bool con_elem_dibujo)
        {
            if (elOrg != null)
            {
                elDest.Fill = elOrg.Fill;
                elDest.Height = elOrg.Height;
                elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
                elDest.Name = elOrg.Name;
                elDest.Stroke = elOrg.Stroke;
                elDest.StrokeThickness = elOrg.StrokeThickness;
                elDest.Width = elOrg.Width;
                elDest.ToolTip = elOrg.ToolTip;
                if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo) && con_elem_dibujo)
                    GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);
            }
        }
        /// <summary>
        /// Unlike the other Clone* helpers, this one Clone()s RenderTransform and Data. The copy
        /// gets its own geometry, so in-place edits such as NormalizePath on one path do not change
        /// the other. Fill and Stroke are still shared by reference.
        /// </summary>
        public static void ClonePath(Path elOrg, Path elDest, bool con_elem_dibujo)
        {
            elDest.Fill = elOrg.Fill;
            elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
            elDest.Name = elOrg.Name;
            elDest.Stroke = elOrg.Stroke;
            elDest.StrokeThickness = elOrg.StrokeThickness;
            elDest.ToolTip = elOrg.ToolTip;
            if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo) && con_elem_dibujo)
                GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);

            elDest.RenderTransform = elOrg.RenderTransform.Clone();
            elDest.Width = elOrg.Width;
            elDest.Height = elOrg.Height;

            elDest.Data = elOrg.Data.Clone();
        }

        /// <summary>
        /// Copies the endpoints X1..Y2 as well as the FrameworkElement properties, so the copy
        /// draws the same segment relative to its own Canvas position.
        /// </summary>
        public static void CloneLine(Line elOrg, Line elDest, bool con_elem_dibujo)
        {
            elDest.Fill = elOrg.Fill;
            elDest.Height = elOrg.Height;
            elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
            elDest.Name = elOrg.Name;
            elDest.Stroke = elOrg.Stroke;
            elDest.StrokeThickness = elOrg.StrokeThickness;
            elDest.Width = elOrg.Width;

            elDest.X1 = elOrg.X1;
            elDest.X2 = elOrg.X2;
            elDest.Y1 = elOrg.Y1;
            elDest.Y2 = elOrg.Y2;

            elDest.ToolTip = elOrg.ToolTip;
            if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo) && con_elem_dibujo)
                GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);
        }
        /// <summary>
        /// Destination Width/Height are the source size divided by the source's scale factors.
        /// Example: Width 200 with scale X 2 gives 100. CloneDrawingSurface then passes the same
        /// factors to GestionDibujos.UpdateScale for the new image.
        /// </summary>
        public static void CloneImage(Image elOrg, Image elDest)
        {
            elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
            elDest.VerticalAlignment = elOrg.VerticalAlignment;

            elDest.Name = elOrg.Name;
            elDest.Source = elOrg.Source;
            elDest.Stretch = elOrg.Stretch;
            elDest.ToolTip = elOrg.ToolTip;
            elDest.Width = elOrg.Width / GestionDibujos.GetScaleX(elOrg);
            elDest.Height = elOrg.Height / GestionDibujos.GetScaleY(elOrg);
            if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo))
                GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);
        }

        /// <summary>
        /// Measures the source text first. If the source Width or Height is NaN (auto-sized), the
        /// measured value is written into the source itself, so this call also changes elOrg. After
        /// that both blocks have explicit sizes. RenderTransform is assigned by reference, not
        /// cloned as in ClonePath. With includeText false, elDest keeps its current Text.
        /// </summary>
        public static void CloneTextBlock(ExtendedTextBlock elOrg, ExtendedTextBlock elDest, bool includeText)
        {
            // calculo el tamaño real del texto
            Size tamano = MiscText.GetTextSize(elOrg);
            if (Double.IsNaN(elOrg.Width)) elOrg.Width = tamano.Width;
            if (Double.IsNaN(elOrg.Height)) elOrg.Height = tamano.Height;

            elDest.Width = elOrg.Width;
            elDest.Height = elOrg.Height;

            elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
            elDest.BaselineOffset = elOrg.BaselineOffset;
            elDest.Name = elOrg.Name;
            if (includeText)
                elDest.Text = elOrg.Text;
            elDest.ToolTip = elOrg.ToolTip;
            elDest.Foreground = elOrg.Foreground;
            elDest.Background = elOrg.Background;
            elDest.FontFamily = elOrg.FontFamily;
            elDest.FontSize = elOrg.FontSize;
            elDest.FontStretch = elOrg.FontStretch;
            elDest.FontStyle = elOrg.FontStyle;
            elDest.FontWeight = elOrg.FontWeight;
            if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo)) GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);
            elDest.TextDecorations = elOrg.TextDecorations;
            elDest.RenderTransform = elOrg.RenderTransform;
            elDest.RenderTransformOrigin = elOrg.RenderTransformOrigin;
        }

        /// <summary>
        /// Always overwrites Width and Height with the measured text size, even if explicit sizes
        /// were already set.
        /// </summary>
        public static void UpdateTextBlockSize(ExtendedTextBlock elOrg)
        {
            // calculo el tamaño real del texto
            Size tamano = MiscText.GetTextSize(elOrg);
            elOrg.Width = tamano.Width;
            elOrg.Height = tamano.Height;
        }
        /// <summary>
        /// Convenience overload that always copies the Text.
        /// </summary>
        public static void CloneTextBlock(ExtendedTextBlock elOrg, ExtendedTextBlock elDest)
        {
            CloneTextBlock(elOrg, elDest, true);
        }
        /// <summary>
        /// Deep-copies a group. Surface properties are copied first, then each child is rebuilt by
        /// type: AnyGraphFigure, Rectangle, Ellipse, Line, Image, ExtendedTextBlock, or a nested
        /// DrawingSurface, which recurses. Each copy is wrapped in a new ElemDibujo, added to
        /// elDest at the child's Canvas Left/Top, linked to a cloned HMIDataObject, and refreshed
        /// with GestionDibujos.UpdateView. A child of any other type gets no ElemDibujo and is not
        /// added.
        /// </summary>
        public static void CloneDrawingSurface(EditorConsola editorHMI, PagesContainer blockPage,
                                                DrawingSurface elOrg, DrawingSurface elDest, Brush BackgroundColor)
        {
            // Either surface being null makes the whole call a no-op.
            if (elDest == null || elOrg == null) return;
            elDest.Background = elOrg.Background;
            elDest.Clip = elOrg.Clip;
            elDest.ClipToBounds = elOrg.ClipToBounds;
            elDest.Height = elOrg.Height;
            elDest.HorizontalAlignment = elOrg.HorizontalAlignment;
            elDest.IsEnabled = elOrg.IsEnabled;
            elDest.Name = elOrg.Name;
            elDest.Opacity = elOrg.Opacity;
            if ((elDest.Tag is ElemDibujo) && (elOrg.Tag is ElemDibujo))
                GestionDibujos.CloneInfoFrom(elDest.Tag as ElemDibujo, elOrg.Tag as ElemDibujo);
            elDest.ToolTip = elOrg.ToolTip;
            elDest.Visibility = elOrg.Visibility;
            elDest.VerticalAlignment = elOrg.VerticalAlignment;
            elDest.Width = elOrg.Width;

            foreach (UIElement item in elOrg.Children)
            {
                ElemDibujo newElem = null;

                // A child's data object is cloned before its shape. The clone is added to the Svg
                // of editorHMI's active page and then gets UpdateID. It is linked to the new
                // ElemDibujo only once that ElemDibujo exists.
                HMIDataObject dataObject = null, orig_hdo = GestionDibujos.GetDataObject(item as FrameworkElement);
                if (orig_hdo != null)
                {
                    dataObject = orig_hdo.Clone();
                    Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.AddHDO2Svg(dataObject, editorHMI.GetActivePage().Svg);
                    dataObject.UpdateID();
                }

                // The tool type comes from the figure's ElemDibujo Tag when there is one, and
                // defaults to ToolGeneralObject otherwise. The new figure is drawn from the same
                // DefFigure with the given background and with a stroke brush converted from
                // blockPage's available stroke colors. The figure's Scale is then copied both into
                // the figure and into the ElemDibujo's escala.
                if (item is Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure)
                {
                    Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure figura = item as Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure;
                    Cymemex.Common.ResourceLibrary.SVG.Tool tool = Cymemex.Common.ResourceLibrary.SVG.Tool.ToolGeneralObject;
                    if (figura.Tag != null && figura.Tag is ElemDibujo)
                        tool = (figura.Tag as ElemDibujo).tipo_elem;
                    newElem = new ElemDibujo(editorHMI, tool,
                                                elDest.DrawNewAnyGraphFigure(figura.DefFigure, BackgroundColor,
                                                    CYMEMEX_HMI_Converters.GetBrushFromString(blockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0)),
                                                    blockPage.IsMonoChrome));
                    newElem.escala = (newElem.elem as Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure).Scale = figura.Scale;
                    newElem.elem.ToolTip = figura.ToolTip;
                }
                else if (item is Rectangle)
                {
                    newElem = new ElemDibujo(editorHMI, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolRectangle, new Rectangle());
                    Rectangle r4cp = item as Rectangle;
                    CloneRectangle(r4cp, newElem.elem as Rectangle, true);
                }
                else if (item is Ellipse)
                {
                    newElem = new ElemDibujo(editorHMI, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolEllipse, new Ellipse());
                    Ellipse er4cp = item as Ellipse;
                    CloneEllipse(er4cp, newElem.elem as Ellipse);
                }
                else if (item is Line)
                {
                    newElem = new ElemDibujo(editorHMI, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolLine, new Line());
                    Line lr4cp = item as Line;
                    CloneLine(lr4cp, newElem.elem as Line, true);
                }
                else if (item is Image)
                {
                    newElem = new ElemDibujo(editorHMI, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolImage, new Image());
                    Image imOrg = item as Image;
                    CloneImage(imOrg, newElem.elem as Image);
                    // CloneImage stored the unscaled size, and the source's X/Y scale factors are
                    // now given to UpdateScale for the new element.
                    GestionDibujos.UpdateScale(newElem, GestionDibujos.GetScaleX(imOrg), GestionDibujos.GetScaleY(imOrg), false);
                }
                else if (item is ExtendedTextBlock)
                {
                    newElem = new ElemDibujo(editorHMI, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolText, new ExtendedTextBlock());
                    ExtendedTextBlock etb4cp = item as ExtendedTextBlock;
                    CloneTextBlock(etb4cp, newElem.elem as ExtendedTextBlock);
                }
                else if (item is DrawingSurface)
                {
                    newElem = new ElemDibujo(editorHMI, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolGroup, new DrawingSurface());
                    DrawingSurface dr4cp = item as DrawingSurface;
                    // Nested groups recurse with the active block page of
                    // editorHMI.superBlockPagesList, not with the blockPage passed into this call.
                    CloneDrawingSurface(editorHMI, editorHMI.superBlockPagesList.ActiveBlockPage, dr4cp, newElem.elem as DrawingSurface, BackgroundColor);
                }

                // The copy is added to elDest before its Canvas Left/Top are set. It is always
                // enabled, whatever the source child's IsEnabled was. The data object link is
                // two-way: the ElemDibujo points to the data object, and the data object's
                // linkedElemDib points back. The warning indicator's inUse flag is taken from the
                // source child's ElemDibujo.
                if (newElem != null)
                {
                    Point pos = new Point(Canvas.GetLeft(item), Canvas.GetTop(item));
                    newElem.elem.IsEnabled = true;
                    elDest.Children.Add(newElem.elem);
                    Canvas.SetLeft(newElem.elem, pos.X);
                    Canvas.SetTop(newElem.elem, pos.Y);
                    newElem.dataObject = dataObject;
                    if (dataObject != null)
                        dataObject.linkedElemDib = newElem;
                    newElem.warningIndic.inUse = GestionDibujos.GetElemDibujo(item as FrameworkElement).warningIndic.inUse;

                    GestionDibujos.UpdateView(newElem);
                }
            }
        }
        /// <summary>
        /// Makes an independent copy by serializing orig to XAML text with XamlWriter and parsing
        /// it back with XamlReader. Only what XamlWriter can serialize is carried over. A null
        /// input returns null.
        /// </summary>
        public static UIElement CloneElement(UIElement orig)
        {
            if (orig == null)
                return null;
            string s = XamlWriter.Save(orig);
            StringReader stringReader = new StringReader(s);
            XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings());
            return (UIElement)XamlReader.Load(xmlReader);
        }

        /// <summary>
        /// Only runs when the surface reports that Z positions are in use. Each child is paired
        /// with its current index and Z index, the list is sorted, and the Children collection is
        /// cleared and refilled in sorted order. Example: A(z2), B(z0), C(z2) become B, A, C. Ties
        /// keep their original order because CompareByIndexZ falls back to the child index.
        /// </summary>
        public static void SortChildrenByZIndex(DrawingSurface drSurface)
        {
            if (drSurface.IsZPosInUse())
            {
                // reordeno ......
                List<UIElement2Order> lstElUpd = new List<UIElement2Order>();

                for (int i = 0; i < drSurface.Children.Count; i++)
                {
                    UIElement2Order uio = new UIElement2Order(drSurface.Children[i], i, Canvas.GetZIndex(drSurface.Children[i]));
                    lstElUpd.Add(uio);
                }
                //  Sort the list using the comparison method delegate
                lstElUpd.Sort(CompareByIndexZ);
                // ReOrder the collection again
                drSurface.Children.Clear();
                for (int i = 0; i < lstElUpd.Count; i++)
                    drSurface.Children.Add(lstElUpd[i].Elemento);
            }
        }

        /// <summary>
        /// Finds the child at real position newPos, counting only children accepted by
        /// IsRealObject. If there are fewer real children, it uses the last real one. All
        /// RealGraphicElements of fm's ElemDibujo are then removed and reinserted, in order, just
        /// before that child. The index is read after the removal, so it reflects the shortened
        /// collection. Order numbers are renumbered afterwards. fm.Tag must be an ElemDibujo, or
        /// the cast throws InvalidCastException.
        /// </summary>
        public static void SetChildAtRealIndex(DrawingSurface drSurface, FrameworkElement fm, int newPos)
        {
            int counter = -1;
            FrameworkElement curElement = null;
            for (int i = 0; i < drSurface.Children.Count; i++)
            {
                if (IsRealObject(drSurface.Children[i]))
                {
                    curElement = drSurface.Children[i] as FrameworkElement;
                    counter++;
                }
                if (counter >= newPos)
                    break;
            }
            ElemDibujo edtorg = (ElemDibujo)fm.Tag;
            if (!edtorg.RealGraphicElements().Contains(curElement))
            {
                edtorg.RealGraphicElements().ForEach(gc => drSurface.Children.Remove(gc));
                int newIndex = drSurface.Children.IndexOf(curElement);
                edtorg.RealGraphicElements().ForEach(gc => drSurface.Children.Insert(newIndex++, gc));
                drSurface.UpdateLayout();
                ReorderByzAxis(drSurface);
            }
        }

        /// <summary>
        /// Extension method that moves every element drawn for fm's ElemDibujo on drSurface.drPage
        /// next to fmTarget, keeping their relative order. Nothing happens if fmTarget is one of
        /// those elements. Example: children [A,B,T,C], moving {A} after T: removing A gives
        /// [B,T,C], IndexOf(T) is 1, plus 1 gives 2, and the result is [B,T,A,C].
        /// </summary>
        public static void SetChildAtPosition(this DrawingSurface drSurface, FrameworkElement fm, FrameworkElement fmTarget, bool afterTarget)
        {
            ElemDibujo edtorg = (ElemDibujo)fm.Tag;
            if (!edtorg.GetDrawnElements(drSurface.drPage).Contains(fmTarget))
            {
                List<FrameworkElement> lstElem2Move = new List<FrameworkElement>();
                foreach (FrameworkElement gc in edtorg.GetDrawnElements(drSurface.drPage))
                {
                    lstElem2Move.Add(gc);
                    drSurface.Children.Remove(gc);
                }
                int newIndex = drSurface.Children.IndexOf(fmTarget);
                if (afterTarget) newIndex++;
                lstElem2Move.ForEach(gc => drSurface.Children.Insert(newIndex++, gc));
                drSurface.UpdateLayout();
                ReorderByzAxis(drSurface);

            }
        }

        /// <summary>
        /// Returns fm's position among real children only. Example: [rulerOutsideRange, X, Y] with
        /// fm = Y gives 1. If fm is not found, or is not real, the result is the index of the last
        /// real child, or -1 when there are none.
        /// </summary>
        public static int GetChildRealIndex(DrawingSurface drSurface, FrameworkElement fm)
        {
            int counter = -1;
            for (int i = 0; i < drSurface.Children.Count; i++)
            {
                if (IsRealObject(drSurface.Children[i]))
                    counter++;
                else
                    continue;
                if (drSurface.Children[i] == fm)
                    return counter;
            }
            return counter;
        }

        /// <summary>
        /// Inverse of GetChildRealIndex: returns the index-th real child, or null when index is
        /// negative or past the last real child.
        /// </summary>
        public static FrameworkElement GetChildAtIndex(DrawingSurface drSurface, int index)
        {
            int counter = -1;
            for (int i = 0; i < drSurface.Children.Count; i++)
            {
                if (IsRealObject(drSurface.Children[i]))
                    counter++;
                else
                    continue;
                if (counter == index)
                    return drSurface.Children[i] as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// A child counts as "real" when its Canvas Z index lies in the inclusive range tested
        /// here. The default Z of 0 qualifies. Children outside the range are ignored by the
        /// real-index helpers above.
        /// </summary>
        public static bool IsRealObject(UIElement fm)
        {
            int zpos = Canvas.GetZIndex(fm);
            if (zpos >= -32747 && zpos <= 32746)
                return true;
            return false;
        }

        /// <summary>
        /// Gives Order numbers 1, 2, 3, ... to the ElemDibujo objects that have a data object,
        /// following the children's current order. Distinct is applied because one ElemDibujo can
        /// be the Tag of several children, and each should get a single number. The query is lazy
        /// and is run once, by the foreach.
        /// </summary>
        private static void ReorderByzAxis(DrawingSurface drSurface)
        {
            IEnumerable<ElemDibujo> elemLst = drSurface.Children.OfType<FrameworkElement>()
                                                .Where(ch => ch.Tag is ElemDibujo).Select(ch => (ElemDibujo)ch.Tag)
                                                .Where(dobj => dobj.dataObject != null).Distinct();
            int step = 1;
            foreach (ElemDibujo item in elemLst)
            {
                item.dataObject.Order = step++;
            }
        }

        /// <summary>
        /// Sorts first by Z index, then by original child index. Equal Z values keep their previous
        /// relative order, which List.Sort alone does not guarantee. Zero is returned only when
        /// both keys are equal.
        /// </summary>
        public static int CompareByIndexZ(UIElement2Order p1, UIElement2Order p2)
        {
            if (p1.idxZ > p2.idxZ) return 1; else
            if (p1.idxZ < p2.idxZ) return -1; else
            if (p1.idxChild > p2.idxChild) return 1; else
            if (p1.idxChild < p2.idxChild) return -1;
            return 0;
        }

        /// <summary>
        /// Writes the surface's children to the tracer, with Z, Canvas X/Y and Name. Children of
        /// type group are expanded recursively between GRUPO start and end markers.
        /// </summary>
        public static void DumpDrSurfaceChildren(DrawingSurface drSurface)
        {
            for (int i = 0; i < drSurface.Children.Count; i++)
            {
                FrameworkElement fm = drSurface.Children[i] as FrameworkElement;
                if (GestionDibujos.EsDeTipo(fm, Cymemex.Common.ResourceLibrary.SVG.Tool.ToolGroup))
                {
                    TracerScreen.ConsoleWriteLine("GRUPO >>>>>>>>>>>>>>>>>>>>");
                    DumpDrSurfaceChildren(drSurface.Children[i] as DrawingSurface);
                    TracerScreen.ConsoleWriteLine("GRUPO <<<<<<<<<<<<<<<<<<<<");
                }
                else
                    TracerScreen.ConsoleWriteLine("Child #" + i + " Z:" + Canvas.GetZIndex(drSurface.Children[i]) + " X:" + Canvas.GetLeft(drSurface.Children[i]) + " Y:" + Canvas.GetTop(drSurface.Children[i]) + " Name:" + fm.Name);
            }

        }

        /// <summary>
        /// Shifts the line so its smaller X and smaller Y become 0, and returns the removed offset
        /// so the caller can add it to the Canvas position. Example: X1=30, X2=10, Y1=5, Y2=25
        /// return (10,5) and leave the line at (20,0)-(0,20). The variable MinX is reused for the Y
        /// minimum.
        /// </summary>
        public static Point NormalizeLine(Line tmpLine)
        {
            Point orig_coord = new Point(0, 0);
            double MinX = Math.Min(tmpLine.X1, tmpLine.X2);
            orig_coord.X = MinX;
            tmpLine.X1 -= orig_coord.X;
            tmpLine.X2 -= orig_coord.X;
            MinX = Math.Min(tmpLine.Y1, tmpLine.Y2);
            orig_coord.Y = MinX;
            tmpLine.Y1 -= orig_coord.Y;
            tmpLine.Y2 -= orig_coord.Y;
            return orig_coord;
        }
        /// <summary>
        /// Same normalization as the Line overload, applied to an ExtendedLine.
        /// </summary>
        public static Point NormalizeLine(ExtendedLine tmpLine)
        {
            Point orig_coord = new Point(0, 0);
            double MinX = Math.Min(tmpLine.X1, tmpLine.X2);
            orig_coord.X = MinX;
            tmpLine.X1 -= orig_coord.X;
            tmpLine.X2 -= orig_coord.X;
            MinX = Math.Min(tmpLine.Y1, tmpLine.Y2);
            orig_coord.Y = MinX;
            tmpLine.Y1 -= orig_coord.Y;
            tmpLine.Y2 -= orig_coord.Y;
            return orig_coord;
        }

        /// <summary>
        /// Normalizes the path geometry, then adds the removed offset, multiplied by escala, to its
        /// Canvas Left/Top. Example: an offset of (10,4) at escala 2 moves Left by 20 and Top by 8.
        /// The unscaled offset is returned.
        /// </summary>
        public static Point NormalizaPathYReposiciona(Path path, double escala)
        {
            Point orig_coord = CYMEMEX_Misc.NormalizePath(path);
            double offsetX = orig_coord.X * escala;
            double offsetY = orig_coord.Y * escala;
            // reposiciona path
            Canvas.SetLeft(path, Canvas.GetLeft(path) + offsetX);
            Canvas.SetTop(path, Canvas.GetTop(path) + offsetY);
            path.UpdateLayout();
            path.SnapsToDevicePixels = true;
            return orig_coord;
        }
        /// <summary>
        /// Paths with fewer than three segments are returned untouched. Otherwise a new figure is
        /// built from the same start point, and the old figures are replaced by it. Points are
        /// compared exactly. Example: end points P,P,Q. The first P is dropped because the next one
        /// equals it. The second P is kept because nothing has been kept yet. Q differs from P, so
        /// the result is P,Q.
        /// </summary>
        public static void SimplificaPath(Path path)
        {
            TracerScreen.WriteLine("NormalizePath");
            PathGeometry pathG = path.Data as PathGeometry;
            PathFigure pathF = pathG.Figures[0];
            if (pathF.Segments.Count < 3) return;
            PathFigure newPf = new PathFigure();
            newPf.StartPoint = new Point(pathF.StartPoint.X, pathF.StartPoint.Y);
            for (int i = 0; i < pathF.Segments.Count; i++)
            {
                LineSegment curSeg = pathF.Segments[i] as LineSegment;
                if (i > 0 && newPf.Segments.Count > 0)
                {
                    LineSegment prevSeg = newPf.Segments[newPf.Segments.Count - 1] as LineSegment;
                    // A segment is dropped when its end point equals the last kept or the next
                    // segment's end point, so only one copy of a repeated point is kept.
                    if (prevSeg.Point == curSeg.Point) continue;
                }
                if (i < pathF.Segments.Count - 1)
                {
                    LineSegment nextSeg = pathF.Segments[i + 1] as LineSegment;
                    if (nextSeg.Point == curSeg.Point) continue;
                }
                newPf.Segments.Add(curSeg);
            }
            pathG.Figures.Clear();
            pathG.Figures.Add(newPf);
        }
        /// <summary>
        /// Returns true as soon as two consecutive segments end at the same point. prevPoint starts
        /// as NaN, and NaN never compares equal, so the first segment can never match. The start
        /// point is not compared with the first segment.
        /// </summary>
        public static bool EsPathSimplificable(Path path)
        {
            TracerScreen.WriteLine("NormalizePath");
            PathGeometry pathG = path.Data as PathGeometry;
            PathFigure pathF = pathG.Figures[0];
            // con el nuevo modo, path no puede tener valores NaN
            Point prevPoint = new Point(Double.NaN, Double.NaN);
            for (int i = 0; i < pathF.Segments.Count; i++)
            {
                LineSegment curSeg = pathF.Segments[i] as LineSegment;
                if (curSeg.Point == prevPoint) return true;
                prevPoint = curSeg.Point;
            }
            return false;
        }

        /// <summary>
        /// Shifts the first figure's start point and LineSegment end points by the geometry's
        /// bounds top-left, so the figure's top-left corner becomes (0,0), and returns that offset.
        /// Example: with bounds Left 15 and Top 7, (20,10) becomes (5,3). The geometry is changed
        /// in place, so callers that share Data should clone it first, as ClonePath does.
        /// </summary>
        public static Point NormalizePath(Path path)
        {
            TracerScreen.WriteLine("NormalizePath");
            PathGeometry pathG = path.Data as PathGeometry;
            PathFigure pathF = pathG.Figures[0];
            double MinX = pathG.Bounds.Left;
            double MinY = pathG.Bounds.Top;
            Point orig_coord = new Point(MinX, MinY);
            pathF.StartPoint = new Point(pathF.StartPoint.X - MinX, pathF.StartPoint.Y - MinY);
            for (int i = 0; i < pathF.Segments.Count; i++)
            {
                LineSegment segmento = pathF.Segments[i] as LineSegment;
                segmento.Point = new Point(segmento.Point.X - MinX, segmento.Point.Y - MinY);
            }
            return orig_coord;
        }
        /// <summary>
        /// Works on a clone, leaving path.Data unchanged, and returns the translated copy. Every
        /// figure's start point is moved, together with the points of its LineSegment and
        /// PolyLineSegment entries; other segment types are left as they are. Example: offset
        /// (5,-2) maps (10,10) to (15,8). Data must be a PathGeometry, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static PathGeometry ChangeCoordenates2Path(Path path, Point pOffset)
        {
            TracerScreen.WriteLine("ChangeCoordenates2Path");
            PathGeometry pathG = (PathGeometry)path.Data.Clone();
            for (int iFigures = 0; iFigures < pathG.Figures.Count; iFigures++)
            {
                pathG.Figures[iFigures].StartPoint = new Point(pathG.Figures[iFigures].StartPoint.X + pOffset.X, pathG.Figures[iFigures].StartPoint.Y + pOffset.Y);
                foreach (var pathsegment in pathG.Figures[iFigures].Segments)
                {
                    if (pathsegment is LineSegment)
                    {
                        LineSegment segmento = pathsegment as LineSegment;
                        segmento.Point = new Point(segmento.Point.X + pOffset.X, segmento.Point.Y + pOffset.Y);
                    }
                    else if (pathsegment is PolyLineSegment)
                    {
                        PolyLineSegment segmento = pathsegment as PolyLineSegment;
                        for (int iPoint = 0; iPoint < segmento.Points.Count; iPoint++)
                            segmento.Points[iPoint] = new Point(segmento.Points[iPoint].X + pOffset.X, segmento.Points[iPoint].Y + pOffset.Y);
                    }
                }
            }

            return pathG;
        }

        /// <summary>
        /// Produces "DUMMY#" followed by the shared counter rot, then advances it. When rot reaches
        /// 999999 it resets to 0. So after 999998 the next name is DUMMY#0, and DUMMY#999999 is
        /// never produced.
        /// </summary>
        public static void GetDummyString(out string cad)
        {
            // Dummy#"Id"
            cad = "DUMMY#" + String.Format("{0}", rot.ToString());
            rot++;
            if (rot >= 999999) rot = 0;
        }

        /// <summary>
        /// Returns null for an empty or non-numeric id, for an id missing from the dictionary, or
        /// when the stored value is not an HMIDataObject. Example: "42" finds key 42, while "abc"
        /// returns null.
        /// </summary>
        public static HMIDataObject GetDataObjectFromDictByID(Dictionary<int, object> orgDataObjDict, string orgStrId)
        {
            if (!String.IsNullOrEmpty(orgStrId))
            {
                int orgId;
                if (int.TryParse(orgStrId, out orgId))
                {
                    object dobj;
                    if (orgDataObjDict.TryGetValue(orgId, out dobj))
                        return dobj as HMIDataObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Id of the element's HMIDataObject, or null if the element has none.
        /// </summary>
        public static string GetDataObjID(FrameworkElement elStoring)
        {
            HMIDataObject hDataObject = GestionDibujos.GetDataObject(elStoring);
            if (hDataObject != null)
                return hDataObject.Id;
            return null;
        }

        /// <summary>
        /// Plain lookup that turns a missing key into null instead of throwing.
        /// </summary>
        public static object GetDataObjectFromDict(Dictionary<int, object> dataObjDict, int objId)
        {
            object dobj;
            if (dataObjDict.TryGetValue(objId, out dobj))
                return dobj;
            else
                return null;
        }

        /// <summary>
        /// Case-insensitive match against a fixed list of affirmative words and "1". A null or
        /// empty value is false, and surrounding spaces are not trimmed, so " yes" is false.
        /// </summary>
        public static bool IsTrue(String val)
        {
            if (String.IsNullOrEmpty(val)) return false;
            if (String.Compare("yes", val.ToLower(), true) == 0) return true;
            if (String.Compare("si", val.ToLower(), true) == 0) return true;
            if (String.Compare("sí", val.ToLower(), true) == 0) return true;
            if (String.Compare("true", val.ToLower(), true) == 0) return true;
            if (String.Compare("verdad", val.ToLower(), true) == 0) return true;
            if (String.Compare("on", val.ToLower(), true) == 0) return true;
            if (String.Compare("1", val.ToLower(), true) == 0) return true;
            return false;
        }
        /// <summary>
        /// An empty or null value means editable. "RO" in any case means not editable. Any other
        /// value is editable only if IsTrue accepts it, so "no" or "abc" give false and "Yes" gives
        /// true.
        /// </summary>
        public static bool IsEditable(String val)
        {
            if (String.IsNullOrEmpty(val)) return true;
            if (String.Compare("RO", val, true) == 0) return false;
            if (!IsTrue(val)) return false;
            return true;
        }

        /// <summary>
        /// True for selectors, grids, rulers, the main canvas and glyphs. el2test must not be null:
        /// IsSelector reads Name before IsCanvas's null check is ever reached.
        /// </summary>
        public static bool IsAccesory(FrameworkElement el2test)
        {
            if (IsSelector(el2test) || IsGrid(el2test) || IsRuler(el2test) ||
                IsCanvas(el2test) || IsGlifo(el2test))
                return true;
            return false;
        }

        public static bool IsSelector(FrameworkElement el2test)
        {
            if (el2test.Name == "CYMEMEXSelector" || el2test.Name == "MULTIITEMSELECTOR") return true;
            return false;
        }
        /// <summary>
        /// An ElemDibujo Tag is checked before Glifo, so an element is a glyph only when its Tag is
        /// a Glifo and not an ElemDibujo.
        /// </summary>
        public static bool IsGlifo(FrameworkElement el2test)
        {
            if (el2test.Tag == null) return false;
            if (el2test.Tag is ElemDibujo) return false;
            if (el2test.Tag is Glifo) return true;
            return false;
        }
        public static bool IsGrid(FrameworkElement el2test)
        {
            if (el2test.Name == "VGRID" || el2test.Name == "HGRID") return true;
            return false;
        }
        public static bool IsRuler(FrameworkElement el2test)
        {
            if (el2test.Name == "Ruler") return true;
            return false;
        }
        public static bool IsCanvas(FrameworkElement el2test)
        {
            if (el2test == null) return false;
            if (el2test.Name == "CYMEMEXCanvas") return true;
            return false;
        }
        /// <summary>
        /// True only when the Tag is an ElemDibujo whose isDataObject flag is set.
        /// </summary>
        public static bool IsDataObject(FrameworkElement el2test)
        {
            if (el2test.Tag is ElemDibujo)
                if ((el2test.Tag as ElemDibujo).isDataObject)
                    return true;
            return false;
        }

        /// <summary>
        /// Shared counter for GetDummyString. It starts at 1 and is advanced on every call.
        /// </summary>
        static int rot = 1;

        /// <summary>
        /// One Random instance is shared by all Simula* methods.
        /// </summary>
        static Random rand = new Random();
        /// <summary>
        /// Picks one of Enum.GetValues(T) with equal chance. Next's upper bound is exclusive, so
        /// every index from 0 to Length-1 is possible. T must be an enum type, or Enum.GetValues
        /// throws.
        /// </summary>
        public static T SimulaEnum<T>()
        {
            var values = (T[])Enum.GetValues(typeof(T));
            return values[CYMEMEX_Misc.rand.Next(0, values.Length)];
        }

        /// <summary>
        /// min is inclusive and max exclusive: SimulaEntero(1,6) returns 1 to 5. Random.Next throws
        /// if min is greater than max.
        /// </summary>
        public static int SimulaEntero(int min, int max)
        {
            return CYMEMEX_Misc.rand.Next(min, max);
        }

        /// <summary>
        /// Next(0,2) yields 0 or 1, so true and false are equally likely.
        /// </summary>
        public static bool SimulaBooleano()
        {
            return CYMEMEX_Misc.rand.Next(0, 2) != 0;
        }
        /// <summary>
        /// Returns color unchanged when no background list is defined, when the list is empty, or
        /// when color appears in it (case-insensitive). Otherwise it returns the first listed
        /// background color. Example: with list ["Black","White"], "white" is returned as is and
        /// "Red" becomes "Black". Any exception also returns color.
        /// </summary>
        public static string TextBackGroundColor(ScreenDef scrProp,string color)
        {
            if (scrProp == null || scrProp.Colors == null || scrProp.Colors.BackGround == null)
                return color;
            try
            {
                if (scrProp.Colors.BackGround._ColorList.Count == 0) return color;
                foreach (string backcol in scrProp.Colors.BackGround._ColorList)
                    if (String.Compare(backcol, color, true) == 0)
                        return color;
                return scrProp.Colors.BackGround._ColorList[0];
            }
            catch
            {
                return color;
            }
        }

    }
}

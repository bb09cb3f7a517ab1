/*
 * Static helpers for the drawing editor. They read label position and colours from element text
 * fields, map path subtype text to a tool, test "%...%" references and clone objects by XML
 * round-trip. They also find a host object's HMI, snap dragged positions to grid and element
 * steps, toggle buttons and menus, measure text and its rotated offset, and mirror path
 * geometries. No class holds state. The chains are CalculateNewPosition calling Adjust2DoubleStep
 * or Adjust2Step, which call GetSyncStep and Sync2Step, and VerticalFlipPath or HorizontalFlipPath
 * building a mirrored geometry first and then moving and resizing the shape on the page.
 */
using System;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using System.Windows.Media;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Operators;
using SVG = Cymemex.Common.ICFDataManager.Models.SVG;

namespace CYMEMEX.DrameNia.Editor
{
    #pragma warning disable CS8603 // Possible null reference return.
    #pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.

    /// <summary>
    /// Converts values stored as text on drawing elements into the WPF values the editor draws
    /// with.
    /// </summary>
    internal static class CYMEMEX_Parse
    {
        /// <summary>
        /// Passes the caller's variables by reference so CYMEMEX_HMI_Parse can write into them from
        /// label_x, label_y, label_bgcolor and label_fgcolor. ebd is dereferenced directly, so the
        /// caller must pass a non-null element.
        /// </summary>
        public static void ParseLabelInfo(SVG svg, ElementoBaseDibujo? ebd, ref Brush brushBkColor, ref Brush brushFgColor, ref double wpfX, ref double wpfY)
        {
            CYMEMEX_HMI_Parse.GetDouble(ebd.label_x, ref wpfX);
            CYMEMEX_HMI_Parse.GetDouble(ebd.label_y, ref wpfY);

            CYMEMEX_HMI_Parse.GetBrush(ebd.label_bgcolor, ref brushBkColor);
            CYMEMEX_HMI_Parse.GetBrush(ebd.label_fgcolor, ref brushFgColor);
        }
        /// <summary>
        /// Since paths are stored as text, this function parses the strig into a path subtype
        /// </summary>
        public static Cymemex.Common.ResourceLibrary.SVG.Tool GetPathSubtype(string subtypeTxt)
        {
            // Each test ignores case, so "polyline" and "PolyLine" both give Polyline. A null
            // string compares unequal to every literal and falls through to Any.
            if (string.Compare(subtypeTxt, "POLYLINE", true) == 0) return Cymemex.Common.ResourceLibrary.SVG.Tool.Polyline;
            else if (string.Compare(subtypeTxt, "ORTOLINE", true) == 0) return Cymemex.Common.ResourceLibrary.SVG.Tool.Ortoline;
            else if (string.Compare(subtypeTxt, "PENCIL", true) == 0) return Cymemex.Common.ResourceLibrary.SVG.Tool.Pencil;
            else if (string.Compare(subtypeTxt, "POLYGON", true) == 0) return Cymemex.Common.ResourceLibrary.SVG.Tool.Polygon;
            else if (string.Compare(subtypeTxt, "CONEXION", true) == 0) return Cymemex.Common.ResourceLibrary.SVG.Tool.Conexion;
            // Any unrecognised text, including an empty string, maps to Any rather than raising an
            // error.
            return Cymemex.Common.ResourceLibrary.SVG.Tool.Any;
        }

    }

    /// <summary>
    /// Editor-wide helpers for references, cloning, page counting, host lookups, step snapping and
    /// enable state.
    /// </summary>
    public static class CYMEMEX_Utils
    {
        /// <summary>
        /// Checks if the string passed as parameter is a reference to a hmi resource.
        /// The string has to start and end with %.
        /// </summary>
        public static bool IsReference(string? str2test)
        {
            if (string.IsNullOrEmpty(str2test)) return false;
            // A lone "%" passes too, because its single character is both the first and the last.
            // "%TAG%" gives true and "TAG%" gives false.
            if (str2test.StartsWith("%") && str2test.EndsWith("%")) return true;
            return false;
        }


        /// <summary>
        /// Clone an object
        /// </summary>
        public static object Clone(object obj2bcloned)
        {
            object objRetorno = null;
            try
            {
                // Serialises the object to an XML node and deserialises it back, so the result is
                // a separate object graph built by the XML library.
                var vv = Cymemex.Common.XMLLibrary.XML_basics.SerializeObjectToXmlNode(obj2bcloned);
                // The type passed to the deserialiser is object, so the caller gets an object back
                // and must cast it.
                objRetorno = Cymemex.Common.XMLLibrary.XML_basics.DeSerializeXmlNodeToObject(vv, typeof(object));
            }
            catch { }
            // Any serialisation or deserialisation exception is swallowed and the method returns
            // null, so callers must check for null.
            return objRetorno;
        }

        public static int GetNumberOfChildrenPagesOfType(object parent, string type)
        {
            int count = 0;
            // A null parent or an empty type logs a fatal developer error and yields 0. Callers
            // cannot tell that case from "no matching pages".
            if (parent == null || string.IsNullOrEmpty(type))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Unknown, CentralConsoleAndErrorManager.ErrorDetails.Fatal, "GetNumberOfChildrenPagesOfType: parameter errors.", null);
                return 0;
            }

            if (parent is HMI)
            {
                HMI hmi = parent as HMI;
                for (int i = 0; i < hmi.SVGs.Count; i++)
                {
                    // The comparison ignores case. For example, with pages typed "Alarm", "ALARM"
                    // and "Trend" and type "alarm", the count is 2.
                    if (string.Compare(hmi.SVGs[i]._screenType, type, true) == 0) count++;
                }
                return count;
            }

            if (parent is SVGGroup)
            {
                SVGGroup group = parent as SVGGroup;
                for (int i = 0; i < group.SVGs.Count; i++)
                {
                    if (string.Compare(group.SVGs[i]._screenType, type, true) == 0) count++;
                }
                return count;
            }

            // Only HMI and SVGGroup parents are counted. Any other type is logged with its runtime
            // type name and counts as 0.
            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Unknown, CentralConsoleAndErrorManager.ErrorDetails.Fatal, "GetNumberOfChildrenPagesOfType: unhandled parent type: "+parent.GetType().ToString(), null);
            return 0;
        }

        public static bool GetBackGroundColorFromFirstSVG(HMI? refHMI, ref string txtBackgroundColor)
        {
            if (refHMI != null)
            {
                // Only the first SVG of the HMI is consulted, so the colour reflects that page
                // alone.
                SVG? svg = SVGManager.GetFirstSVGFromHMI(refHMI);
                if (svg != null)
                {
                    // txtBackgroundColor is overwritten only on this path. When the method returns
                    // false, the caller's string is left as it was.
                    SVGLoad.LoadDefSection2PageCatalog(svg, null, out txtBackgroundColor);
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Retrieves the HMIPageType from the parent object.
        /// </summary>
        /// <param name="refHostData">Object who is asking for this data</param>
        /// <returns>PrgDef.TipoDePagina</returns>
        public static PrgDef.TipoDePagina GetPageTypeFromThis(object refHostData)
        {
            // SLDiagram and GraphicalDiagrams hosts share tipo_HMI with HMI itself. Unknown hosts,
            // including null, give tipo_Unknown.
            if (refHostData is HMI) return PrgDef.TipoDePagina.tipo_HMI;
            if (refHostData is SLDiagram) return PrgDef.TipoDePagina.tipo_HMI;
            if (refHostData is ICFModel) return PrgDef.TipoDePagina.tipo_Comms;
            if (refHostData is Panels) return PrgDef.TipoDePagina.tipo_PANEL;
            if (refHostData is GraphicalDiagrams) return PrgDef.TipoDePagina.tipo_HMI;
            if (refHostData is SIPCO) return PrgDef.TipoDePagina.tipo_SIPCO;
            return PrgDef.TipoDePagina.tipo_Unknown;
        }

        public static HMI? GetHMIReference(object refHostData)
        {
            // A single-line diagram hangs either directly under an HMI or under an SLDsList whose
            // parent is the HMI, so both levels are tried.
            if (refHostData is SLDiagram) 
            {
                if ((refHostData as SLDiagram)!.Parent is HMI) return (refHostData as SLDiagram)!.Parent as HMI;
                return ((refHostData as SLDiagram)!.Parent as SLDsList)!.Parent as HMI;
            }
            if (refHostData is Panels) return (refHostData as Panels)!.Parent as HMI;
            if (refHostData is GraphicalDiagrams) return (refHostData as GraphicalDiagrams)!.Parent as HMI;
            if (refHostData is SIPCO) return (refHostData as SIPCO)!.Parent as HMI;
            if (refHostData is HMI) return refHostData as HMI;
            // Communication models have no HMI, so they return null like unknown hosts. Callers
            // must handle null.
            if (refHostData is ICFModel) return null;
            return null;
        }

        public static bool ValidatePositionsWithLimitsAndStep(double elemPos, double elemSiz, double pageSiz, double realStep)
        {
            // Every value is truncated toward zero before testing. For example, position 20.7 with
            // step 10 becomes 20, which is a multiple of 10, and then passes if 20 plus the
            // truncated size is at most the page size.
            int elemPosInt = (int)elemPos;
            int elemSizInt = (int)elemSiz;
            int pageSizInt = (int)pageSiz;
            int realStepInt = (int)realStep;

            if (elemPosInt >= 0)
            {
                if (realStepInt != 0) // step = 0 -> it's rotation move. This is not processed here.
                {
                    if ((elemPosInt % realStepInt) == 0)
                    {
                        // The element's far edge may touch the page edge. Position 20 with size 30
                        // on page 50 is accepted.
                        if ((elemPosInt + elemSizInt) <= pageSizInt)
                        {
                            return (true);
                        }
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Chooses the step both values divide into. Grid 10 with element 5 gives 10, and grid 5
        /// with element 10 also gives 10. When they are equal, the grid value is used. A fractional
        /// result is truncated by the int cast.
        /// </summary>
        public static int GetSyncStep(double gridStep, double elementStep)
        {
            if (gridStep % elementStep == 0) return (int)gridStep;
            if(elementStep % gridStep == 0) return (int)elementStep;

            // Neither step divides the other, for example grid 4 and element 6. A translated
            // "ConflictSteps" error is raised, and 0 is returned if control comes back.
            CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ConflictSteps"));
            return 0;
        }

        public static void Sync2Step(ref double elemPos, double realStep)
        {
            // Drops the remainder, so the position moves toward zero to a multiple of the step. 47
            // with step 10 gives 40, and -13 gives -10 because the C# remainder keeps the sign of
            // the dividend.
            elemPos = elemPos - (elemPos % realStep);
        }

        public static double Adjust2Step(double pos, double step)
        {
            // Rounds to the nearest multiple, with halves going up. With step 10, 17 gives
            // floor(2.2)*10 = 20, 14 gives 10, and -15 gives floor(-1)*10 = -10.
            double r = step * Math.Floor((0.5d) + (pos / step));
            return (r);
        }

        public static double Adjust2Step(double pos, double elemStep, double GridSpacing)
        {
            double realStep = GetSyncStep(GridSpacing, elemStep);
            double r = realStep * Math.Floor((0.5d) + (pos / realStep));
            // A zero step from GetSyncStep makes pos/step infinite or NaN, and 0 times infinity is
            // NaN. That NaN is replaced by 0 so callers never receive NaN.
            if(double.IsNaN(r)) r = 0;
            return (r);
        }

        /// <summary>
        /// Snaps a dragged position to the shared step, but always moves at least one whole step
        /// when the drag was shorter than a step. An unchanged position is returned as is.
        /// </summary>
        public static double Adjust2DoubleStep(double orgPos, double newPos, double stepElem, double GridSpacing)
        {
            double realStep = double.NaN;
            double res = newPos;
            if (orgPos != newPos)
            {
                realStep = GetSyncStep(GridSpacing, stepElem);
                // With grid 10 and element step 5 the shared step is 10. Dragging from 20 to 23
                // becomes 30, and dragging from 20 to 17 becomes 10.
                if (Math.Abs(newPos - orgPos) < realStep)
                {
                    if (orgPos > newPos)
                    {
                        // A backward nudge is taken only when it stays above zero. From 5 to 3
                        // with step 10, res stays 3, and the snap below turns it into 0.
                        if (orgPos > realStep) res = orgPos - realStep;
                    }
                    else res = orgPos + realStep;
                }

                // Longer drags are truncated to a multiple, so 20 to 47 gives 40. If the step is
                // 0, the remainder is NaN, and the result becomes NaN, which CalculateNewPosition
                // handles.
                if (res % realStep != 0) Sync2Step(ref res, realStep);
            }
            return res;
        }

#pragma warning disable CS8618
        /// <summary>
        /// Returning false indicates that there is no change in the new filtered position...
        /// </summary>
        public static bool CalculateNewPosition(DrawingPage drPage, System.Windows.FrameworkElement elem2test, SettingRange settingsRange, System.Windows.Point orgPos, System.Windows.Point newPos, out System.Windows.Point newPosFiltered)
        {
            // Text blocks snap with the combined text and page step and always move at least one
            // step. Every other element rounds to the nearest page step.
            if (elem2test is ExtendedTextBlock)
            {
                double x = Adjust2DoubleStep(orgPos.X, newPos.X, settingsRange.textStep, drPage.Step);
                double y = Adjust2DoubleStep(orgPos.Y, newPos.Y, settingsRange.textStep, drPage.Step);

                // A NaN coordinate, which comes from a zero shared step, keeps the element at its
                // original point, so the method then returns false.
                if (double.IsNaN(x) || double.IsNaN(y)) newPosFiltered = new System.Windows.Point(orgPos.X, orgPos.Y);
                else newPosFiltered = new System.Windows.Point(x, y);
            }
            else
            {
                newPosFiltered = new System.Windows.Point(Adjust2Step(newPos.X, drPage.Step), Adjust2Step(newPos.Y, drPage.Step));
            }

            // The comparison uses exact equality on the snapped values, so a move that rounds back
            // onto the start point counts as no change.
            if (newPosFiltered.X == orgPos.X && newPosFiltered.Y == orgPos.Y) return false;
            return true;
        }

        public static int GetFrameworkStepX(System.Windows.FrameworkElement elem2test, SettingRange settingsRange)
        {
            // Only text blocks use the configured text step on this axis. Every other element
            // moves by 1.
            if (elem2test is ExtendedTextBlock) return settingsRange.textStep;
            return 1;
        }

        public static int GetFrameworkStepY(System.Windows.FrameworkElement elem2test, SettingRange settingsRange)
        {
            if (elem2test is ExtendedTextBlock) return settingsRange.textStep;
            return 1;
        }

        /// <summary>
        /// Sets the visibility Enabled or Disabled
        /// </summary>
        public static void SetMenuItemVisibilyToState(System.Windows.Controls.MenuItem item, bool enabled)
        {
            // The same convention as Ext: disabled items stay visible but are dimmed to 40%
            // opacity.
            if (enabled)
            {
                item.IsEnabled = true;
                item.Opacity = 1.0;
            }
            else
            {
                item.IsEnabled = false;
                item.Opacity = 0.40;
            }
        }
    }

    /// <summary>
    /// Pairs an element with its child index and Z index so a list of elements can be reordered and
    /// written back.
    /// </summary>
    public class UIElement2Order : System.Windows.UIElement
    {
        public System.Windows.UIElement? Elemento;
        public int idxChild;
        public int idxZ;
        public UIElement2Order(System.Windows.UIElement? idElemento, int iChild, int ejeZ)
        {
            Elemento = idElemento;
            idxChild = iChild;
            idxZ = ejeZ;
        }
    }

    public static class LabelText
    {
        /// <summary>
        /// Builds a new FontFamily from the page default on each call. Label text always uses size
        /// 12.
        /// </summary>
        public static System.Windows.Media.FontFamily FontFamily() { return new System.Windows.Media.FontFamily(Constants.DefPageFontFamily); }
        public static int FontSize() { return (12); }
    }

    public static class MiscText
    {
        /// <summary>
        /// Measures the unrotated text with the block's font family name, size and brush, in the
        /// current culture and left to right. The Typeface uses the default style and weight.
        /// </summary>
        public static System.Windows.Size GetTextSize(EditableTextBlock txtBlock)
        {
            var formattedText = new System.Windows.Media.FormattedText(txtBlock.Text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(txtBlock.FontFamily.ToString()), txtBlock.FontSize, txtBlock.Foreground);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }
        public static System.Windows.Size GetTextSize(System.Windows.Controls.TextBlock txtBlock)
        {
            var formattedText = new System.Windows.Media.FormattedText(txtBlock.Text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(txtBlock.FontFamily.ToString()), txtBlock.FontSize, txtBlock.Foreground);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }
    }
    /// <summary>
    /// Enable and disable helpers that pair IsEnabled with full or 40% opacity, so disabled
    /// controls look dimmed.
    /// </summary>
    public static class Ext
    {
        #region Control estado de vistas

        public static void EnableButton(System.Windows.Controls.Button button)
        {
            button.IsEnabled = true;
            button.Opacity = 1.0;
        }

        public static void DisableButton(System.Windows.Controls.Button button)
        {
            button.IsEnabled = false;
            button.Opacity = 0.40;
        }

        public static void EnableMenu(System.Windows.Controls.MenuItem mi)
        {
            mi.IsEnabled = true;
            mi.Opacity = 1.0;
        }

        public static void DisableMenu(System.Windows.Controls.MenuItem mi)
        {
            mi.IsEnabled = false;
            mi.Opacity = 0.40;
        }
        #endregion
    }

    public static class Graph
    {
        /// <summary>
        /// Returns the bounding size of text rotated by newAngDeg and the top-left corner of that
        /// box, measured from the block's Canvas.Left and Canvas.Top.
        /// </summary>
        public static void CalculateTextSizeAndOffset(ExtendedTextBlock txtBlk, double newAngDeg, out System.Windows.Size textSize, out System.Windows.Point newPosition)
        {
            System.Windows.Size size = default(System.Windows.Size);
            var formattedText = new FormattedText(txtBlk.Text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(txtBlk.FontFamily.ToString()), txtBlk.FontSize, txtBlk.Foreground);
            size.Height = formattedText.Height;
            size.Width = formattedText.Width;
            textSize = new System.Windows.Size(0, 0);
            newPosition = new System.Windows.Point(0, 0);

            // The angle is truncated to an int and must be an exact multiple of 90 from -270 to
            // 270. Any other angle leaves textSize at 0x0 and newPosition at (0,0).
            switch ((int)newAngDeg)
            {
                case -90:
                    textSize.Height = size.Width;
                    textSize.Width = size.Height;
                    newPosition = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(txtBlk), System.Windows.Controls.Canvas.GetTop(txtBlk) - textSize.Height);
                    break;

                // For text 80 wide and 20 high at left 100 and top 50, the box becomes 20x80 at
                // (80, 50).
                case 90:
                    textSize.Height = size.Width;
                    textSize.Width = size.Height;
                    newPosition = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(txtBlk) - textSize.Width, System.Windows.Controls.Canvas.GetTop(txtBlk));
                    break;

                // A half turn keeps the size but moves the corner up and left by the full size.
                // The text above would be placed at (20, 30).
                case -180:
                case 180:
                    textSize.Height = size.Height;
                    textSize.Width = size.Width;
                    newPosition = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(txtBlk) - textSize.Width, System.Windows.Controls.Canvas.GetTop(txtBlk) - textSize.Height);
                    break;

                case -270:
                    textSize.Height = size.Width;
                    textSize.Width = size.Height;
                    newPosition = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(txtBlk) - textSize.Width, System.Windows.Controls.Canvas.GetTop(txtBlk));
                    break;

                case 270:
                    textSize.Height = size.Width;
                    textSize.Width = size.Height;
                    newPosition = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(txtBlk), System.Windows.Controls.Canvas.GetTop(txtBlk) - textSize.Height);
                    break;

                case 0:
                    textSize.Height = size.Height;
                    textSize.Width = size.Width;
                    newPosition = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(txtBlk), System.Windows.Controls.Canvas.GetTop(txtBlk));
                    break;
            }
        }

        /// <summary>
        /// Builds a new geometry mirrored about the horizontal centre of a box sizeY high. Each y
        /// becomes sizeY - y, and x is kept. The source is not modified. Example: sizeY 100, y 30
        /// gives 70. Arc segments have their sweep direction reversed. Poly-bezier and quadratic segment
        /// types are logged and dropped from the result.
        /// </summary>
        public static System.Windows.Media.PathGeometry VerticalFlip2Path(System.Windows.Media.PathGeometry pathGeom, double sizeY)
        {
            System.Windows.Media.PathGeometry newGeom = new System.Windows.Media.PathGeometry();
            for (int i = 0; i < pathGeom.Figures.Count; i++)
            {
                System.Windows.Media.PathFigure pfigure = new() { IsClosed = pathGeom.Figures[i].IsClosed, IsFilled = pathGeom.Figures[i].IsFilled };
                newGeom.Figures.Add(pfigure);
                foreach (System.Windows.Media.PathSegment ps in pathGeom.Figures[i].Segments)
                {
                    // This is written on every segment pass with the same mirrored copy of the
                    // source figure's start point.
                    pfigure.StartPoint = new System.Windows.Point(pathGeom.Figures[i].StartPoint.X, sizeY - pathGeom.Figures[i].StartPoint.Y);
                    if (ps is System.Windows.Media.LineSegment ls)
                    {
                        System.Windows.Point endPoint = new System.Windows.Point(ls.Point.X, sizeY - ls.Point.Y);
                        System.Windows.Media.LineSegment segLine = new System.Windows.Media.LineSegment(endPoint, true);
                        pfigure.Segments.Add(segLine);
                        continue;
                    }
                    if (ps is System.Windows.Media.PolyLineSegment pls)
                    {
                        System.Windows.Point pt;
                        System.Windows.Media.PointCollection pc = new System.Windows.Media.PointCollection();
                        for (int n = 0; n < pls.Points.Count; n++)
                        {
                            pt = new System.Windows.Point(pls.Points[n].X, sizeY - pls.Points[n].Y);
                            pc.Add(pt);
                        }
                        System.Windows.Media.PolyLineSegment npls = new System.Windows.Media.PolyLineSegment(pc, pls.IsStroked);
                        pfigure.Segments.Add(npls);
                        continue;
                    }
                    if (ps is System.Windows.Media.ArcSegment arcs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("ArcSegment X:" + arcs.Point.X.ToString() + " Y:" + arcs.Point.Y.ToString() + " RotationAngle: " + arcs.RotationAngle.ToString() + " Size W:" + arcs.Size.Width.ToString() + " H:" + arcs.Size.Height.ToString() + " SweepDirection: " + arcs.SweepDirection.ToString());
                        System.Windows.Point endPoint = new System.Windows.Point(arcs.Point.X, sizeY - arcs.Point.Y);
                        // Mirroring reverses the direction of travel around a curve, so the sweep
                        // is flipped to draw the same arc mirrored. Size, rotation and large-arc
                        // flag are copied as they are.
                        System.Windows.Media.ArcSegment ArcSeg = new System.Windows.Media.ArcSegment(endPoint, arcs.Size, arcs.RotationAngle, arcs.IsLargeArc, arcs.SweepDirection == System.Windows.Media.SweepDirection.Clockwise ? System.Windows.Media.SweepDirection.Counterclockwise : System.Windows.Media.SweepDirection.Clockwise, arcs.IsStroked);
                        pfigure.Segments.Add(ArcSeg);
                        continue;
                    }
                    if (ps is System.Windows.Media.BezierSegment ss)
                    {
                        System.Windows.Point pt1Point = new System.Windows.Point(ss.Point1.X, sizeY - ss.Point1.Y);
                        System.Windows.Point pt2Point = new System.Windows.Point(ss.Point2.X, sizeY - ss.Point2.Y);
                        System.Windows.Point pt3Point = new System.Windows.Point(ss.Point3.X, sizeY - ss.Point3.Y);
                        System.Windows.Media.BezierSegment bezStroked = new System.Windows.Media.BezierSegment(pt1Point, pt2Point, pt3Point, ss.IsStroked);
                        pfigure.Segments.Add(bezStroked);
                        continue;
                    }
                    if (ps is System.Windows.Media.PolyBezierSegment pbs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("PolyBezierSegment");
                        continue;
                    }
                    if (ps is System.Windows.Media.QuadraticBezierSegment qbs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("QuadraticBezierSegment");
                        continue;
                    }
                    if (ps is System.Windows.Media.PolyQuadraticBezierSegment pqbs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("PolyQuadraticBezierSegment");
                        continue;
                    }

                    // Any other segment type is written to the trace by its ToString and is not
                    // copied into the new figure.
                    Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine(ps.ToString());
                }
            }
            return newGeom;
        }

        /// <summary>
        /// Mirrors the geometry about the vertical centre of a box sizeX wide. Each x becomes sizeX
        /// - x and y is kept, so with sizeX 100, x 30 gives 70. The source is not modified, arc
        /// sweeps are reversed, and poly-bezier, quadratic and unknown segments are logged and left
        /// out.
        /// </summary>
        public static System.Windows.Media.PathGeometry HorizontalFlip2Path(System.Windows.Media.PathGeometry pathGeom, double sizeX)
        {
            System.Windows.Media.PathGeometry newGeom = new System.Windows.Media.PathGeometry();
            for (int i = 0; i < pathGeom.Figures.Count; i++)
            {
                System.Windows.Media.PathFigure pfigure = new() { IsClosed = pathGeom.Figures[i].IsClosed, IsFilled = pathGeom.Figures[i].IsFilled };
                newGeom.Figures.Add(pfigure);
                foreach (System.Windows.Media.PathSegment ps in pathGeom.Figures[i].Segments)
                {
                    pfigure.StartPoint = new System.Windows.Point(sizeX - pathGeom.Figures[i].StartPoint.X, pathGeom.Figures[i].StartPoint.Y);
                    if (ps is System.Windows.Media.LineSegment ls)
                    {
                        System.Windows.Point endPoint = new System.Windows.Point(sizeX - ls.Point.X, ls.Point.Y);
                        System.Windows.Media.LineSegment segLine = new System.Windows.Media.LineSegment(endPoint, true);
                        pfigure.Segments.Add(segLine);
                        continue;
                    }
                    if (ps is System.Windows.Media.PolyLineSegment pls)
                    {
                        System.Windows.Point pt;
                        System.Windows.Media.PointCollection pc = new System.Windows.Media.PointCollection();
                        for (int n = 0; n < pls.Points.Count; n++)
                        {
                            pt = new System.Windows.Point(sizeX - pls.Points[n].X, pls.Points[n].Y);
                            pc.Add(pt);
                        }
                        System.Windows.Media.PolyLineSegment npls = new System.Windows.Media.PolyLineSegment(pc, pls.IsStroked);
                        pfigure.Segments.Add(npls);
                        continue;
                    }
                    if (ps is System.Windows.Media.ArcSegment arcs)
                    {
                        // Arc parameters are traced before the mirrored arc is built, and the
                        // sweep is reversed for the same reason as in VerticalFlip2Path.
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("ArcSegment X:" + arcs.Point.X.ToString() + " Y:" + arcs.Point.Y.ToString() + " RotationAngle: " + arcs.RotationAngle.ToString() + " Size W:" + arcs.Size.Width.ToString() + " H:" + arcs.Size.Height.ToString() + " SweepDirection: " + arcs.SweepDirection.ToString());
                        System.Windows.Point endPoint = new System.Windows.Point(sizeX - arcs.Point.X, arcs.Point.Y);
                        System.Windows.Media.ArcSegment ArcSeg = new System.Windows.Media.ArcSegment(endPoint, arcs.Size, arcs.RotationAngle, arcs.IsLargeArc, arcs.SweepDirection == System.Windows.Media.SweepDirection.Clockwise ? System.Windows.Media.SweepDirection.Counterclockwise : System.Windows.Media.SweepDirection.Clockwise, arcs.IsStroked);
                        pfigure.Segments.Add(ArcSeg);
                        continue;
                    }
                    if (ps is System.Windows.Media.BezierSegment ss)
                    {
                        System.Windows.Point pt1Point = new System.Windows.Point(sizeX - ss.Point1.X, ss.Point1.Y);
                        System.Windows.Point pt2Point = new System.Windows.Point(sizeX - ss.Point2.X, ss.Point2.Y);
                        System.Windows.Point pt3Point = new System.Windows.Point(sizeX - ss.Point3.X, ss.Point3.Y);
                        System.Windows.Media.BezierSegment bezStroked = new System.Windows.Media.BezierSegment(pt1Point, pt2Point, pt3Point, ss.IsStroked);
                        pfigure.Segments.Add(bezStroked);
                        continue;
                    }
                    if (ps is System.Windows.Media.PolyBezierSegment pbs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("PolyBezierSegment");
                        continue;
                    }
                    if (ps is System.Windows.Media.QuadraticBezierSegment qbs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("QuadraticBezierSegment");
                        continue;
                    }
                    if (ps is System.Windows.Media.PolyQuadraticBezierSegment pqbs)
                    {
                        Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine("PolyQuadraticBezierSegment");
                        continue;
                    }

                    // Segment types not handled above are traced and dropped from the result.
                    Cymemex.Common.TracerScreen.TracerScreen.ConsoleWriteLine(ps.ToString());
                }
            }
            return newGeom;
        }

        /// <summary>
        /// Flips the shape in place and returns its new Canvas position. orgpath.Data must be a
        /// PathGeometry, or the cast throws InvalidCastException. The mirror height is the
        /// geometry's bounds height.
        /// </summary>
        public static System.Windows.Point VerticalFlipPath(DrawingPage drPage, System.Windows.Shapes.Path orgpath)
        {
            System.Windows.Media.PathGeometry ttt = VerticalFlip2Path((System.Windows.Media.PathGeometry)orgpath.Data, orgpath.Data.Bounds.Size.Height);
            // DenormalizePathGeometry works on the new geometry, and the point it returns is added
            // to the current Canvas position so the shape is placed through the page's SetLeft and
            // SetTop.
            System.Windows.Point delta = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Misc.DenormalizePathGeometry(ttt);
            orgpath.Data = ttt;
            System.Windows.Point dst = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(orgpath) + delta.X, System.Windows.Controls.Canvas.GetTop(orgpath) + delta.Y);
            drPage.SetLeft(orgpath, dst.X);
            drPage.SetTop(orgpath, dst.Y);
            orgpath.InvalidateVisual();
            // Width and Height are reset from the new bounds, multiplied by the scale when the
            // render transform is a ScaleTransform, so the layout box matches the scaled drawing.
            if (orgpath.RenderTransform is System.Windows.Media.ScaleTransform sc)
            {
                orgpath.Width = orgpath.Data.Bounds.Width * sc.ScaleX;
                orgpath.Height = orgpath.Data.Bounds.Height * sc.ScaleY;
            }
            else
            {
                orgpath.Width = orgpath.Data.Bounds.Width;
                orgpath.Height = orgpath.Data.Bounds.Height;
            }
            return dst;
        }

        /// <summary>
        /// The horizontal counterpart of VerticalFlipPath. It mirrors across the bounds width,
        /// shifts by the returned delta, resizes the same way and returns the new Canvas position.
        /// </summary>
        public static System.Windows.Point HorizontalFlipPath(DrawingPage drPage, System.Windows.Shapes.Path orgpath)
        {
            System.Windows.Media.PathGeometry ttt = HorizontalFlip2Path((System.Windows.Media.PathGeometry)orgpath.Data, orgpath.Data.Bounds.Size.Width);
            System.Windows.Point delta = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Misc.DenormalizePathGeometry(ttt);
            orgpath.Data = ttt;
            System.Windows.Point dst = new System.Windows.Point(System.Windows.Controls.Canvas.GetLeft(orgpath) + delta.X, System.Windows.Controls.Canvas.GetTop(orgpath) + delta.Y);
            drPage.SetLeft(orgpath, dst.X);
            drPage.SetTop(orgpath, dst.Y);
            orgpath.InvalidateVisual();

            if (orgpath.RenderTransform is System.Windows.Media.ScaleTransform scn)
            {
                orgpath.Width = orgpath.Data.Bounds.Width * scn.ScaleX;
                orgpath.Height = orgpath.Data.Bounds.Height * scn.ScaleY;
            }
            else
            {
                orgpath.Width = orgpath.Data.Bounds.Width;
                orgpath.Height = orgpath.Data.Bounds.Height;
            }
            return dst;
        }
    }
}

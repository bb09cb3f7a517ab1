/*
 * Draws one AnyFigure definition as a WPF element: OnRender walks the figure's component list and
 * issues a rectangle, ellipse, line, geometry, image or text call on the drawing context for each
 * entry. Scale, monochrome mode and the back and stroke brushes are set on the element and read at
 * render time. Rotation, the flip flags and the element index only feed the extended ID built by
 * GetID and the IsVertical check; drawing never applies them. Rendering writes default brushes
 * into the component objects it is given, so it changes the AnyFigure itself, and it resizes the
 * element to the figure size times Scale.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Media;

namespace Cymemex.Common.ResourceLibrary.SVG
{
	public class AnyGraphFigure : FrameworkElement
	{
        /// <summary>
        /// May be null. OnRender then draws nothing and keeps the current size, but ClassID, ID,
        /// GetID and ChangeColor read from it directly and need a figure set.
        /// </summary>
        AnyFigure _DefFigure;
        double _Scale;
        /// <summary>
        /// Held inside (-360, 360) by AddRotDeg. It only affects GetID and IsVertical.
        /// </summary>
        double _RotDeg;
        /// <summary>
        /// Zero means no index suffix in GetID.
        /// </summary>
        int _ElIndex;
        bool _FlipV;
        bool _FlipH;
        bool _Monochrome;
        /// <summary>
        /// Used outside monochrome mode as the default stroke and fill for components that have
        /// none.
        /// </summary>
        System.Windows.Media.Brush _backColor;
        /// <summary>
        /// In monochrome mode this replaces every component's pen and every fill that is not
        /// transparent.
        /// </summary>
        System.Windows.Media.Brush _strokeColor;

        public string ClassID
        {
            get
            {
                return _DefFigure.ClassID;
            }
        }
        public string ID
        {
            get
            {
                return _DefFigure.ID;
            }
        }
        public string ExtendedID
        {
            get
            {
                return GetID();
            }
        }
        public AnyFigure DefFigure
        {
            get
            {
                return _DefFigure;
            }
        }
        /// <summary>
        /// The setter does not invalidate the visual, so a new scale shows at the next render.
        /// </summary>
        public double Scale
        {
            get
            {
                return _Scale;
            }
            set
            {
                _Scale = value;
            }
        }
        /// <summary>
        /// Read-only; only SetFlip changes it.
        /// </summary>
        public bool vFlipSt
        {
            get
            {
                return _FlipV;
            }
        }
        public bool hFlipSt
        {
            get
            {
                return _FlipH;
            }
        }
        public bool Monochrome
        {
            get
            {
                return _Monochrome;
            }
            set
            {
                _Monochrome = value;
            }
        }
        public System.Windows.Media.Brush BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
            }
        }
        public System.Windows.Media.Brush StrokeColor
        {
            get
            {
                return _strokeColor;
            }
            set
            {
                _strokeColor = value;
            }
        }

        /// <summary>
        /// With a scale of 1.0, OnRender pushes no scale transform.
        /// </summary>
        public AnyGraphFigure()
		{
			_DefFigure = null;
			_Scale = 1.0;
            this.Name = "ANYFIGURE";
            _RotDeg=0.0;
            _FlipV = false;
            _FlipH = false;
            _ElIndex = 0;
            _Monochrome = false;
            _backColor = null;
            _strokeColor = null;
		}

        /// <summary>
        /// Chaining to this() sets all defaults first; only the figure is then replaced.
        /// </summary>
        public AnyGraphFigure(AnyFigure DefFigure) : this()
        {
            _DefFigure = DefFigure;
        }

        /// <summary>
        /// The first brush becomes the back colour and the second becomes the stroke colour used in
        /// monochrome mode.
        /// </summary>
        public AnyGraphFigure(AnyFigure DefFigure, System.Windows.Media.Brush bckGndColor, System.Windows.Media.Brush foreGndColor, bool flgMonochrome):this(DefFigure)
        {
            _Monochrome = flgMonochrome;
            _backColor = bckGndColor;
            _strokeColor = foreGndColor;
        }
  
        /// <summary>
        /// Suffixes are appended in a fixed order: rotation, horizontal flip, vertical flip, index.
        /// Example: ID "SW" with rotation -90, horizontal flip and index 2 gives "SW#R270#HF#2".
        /// </summary>
        public string GetID()
        {
            string newID;

            newID = string.Copy(_DefFigure.ID);
            if (_RotDeg != 0)
            {
                // Adding 360 before the modulo turns a negative angle into its positive
                // equivalent, so -90 and 270 give the same suffix.
                newID += "#R" + (((_RotDeg+360) % 360).ToString());
            }
            if (_FlipH == true)
            {
                newID += "#HF";
            }
            if (_FlipV == true)
            {
                newID += "#VF";
            }
            if (_ElIndex != 0)
            {
                newID += "#" + _ElIndex.ToString();
            }

            return newID;
        }
        /// <summary>
        /// C# % keeps the sign of the dividend. So 270 + 180 gives 90, and 90 + (-180) stays -90.
        /// </summary>
        public void AddRotDeg(double newRotDeg)
        {
            _RotDeg = (_RotDeg + newRotDeg) % 360.0;
        }
        public double GetRotDeg()
        {
            return _RotDeg;
        }
        /// <summary>
        /// Replaces the stored index rather than adding to it.
        /// </summary>
        public void AddElIndex(int elindex)
        {
            _ElIndex = elindex;
        }
        public double GetElIndex()
        {
            return _ElIndex;
        }
        /// <summary>
        /// Compares the exact stored values 90 and 270.
        /// </summary>
        public bool IsVertical()
        {
            if ((_RotDeg == 90) || (_RotDeg == 270))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Each call toggles one flag, so two calls with the same value restore it. Any value other
        /// than Horizontal toggles the vertical flag.
        /// </summary>
        public void SetFlip(Constants.Flip newFlip)
        {
            if (newFlip==Constants.Flip.Horizontal)
            {
                if (_FlipH == true)
                {
                    _FlipH = false;
                }
                else
                {
                    _FlipH = true;
                }
            }
            else
            {
                if ( _FlipV == true)
                {
                    _FlipV = false;
                }
                else
                {
                    _FlipV = true;
                }
            }
        }
        /// <summary>
        /// The order is: push the scale, draw every component, pop the scale, then resize the
        /// element.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            int i;
            Pen pen;
            Brush fillcolorBrush;
            
            // The scale transform is pushed only when the scale is not 1. The matching Pop below
            // tests the same condition, which keeps push and pop paired.
            if ( _Scale != 1.0 )
            {
                TransformGroup myTransformGroup = new TransformGroup();
            
                myTransformGroup.Children.Add(new ScaleTransform(_Scale, _Scale));
                drawingContext.PushTransform(myTransformGroup);
            }
            if (_DefFigure != null)
            {
                for (i = 0; i < _DefFigure.ListaComponentes.Count; i++)
                {
                    // Reset for each component so a fill from the previous component cannot carry
                    // over.
                    fillcolorBrush = Brushes.Transparent;

                    // A missing stroke brush is filled in permanently on the shared component: the
                    // stroke colour in monochrome mode, the back colour otherwise. A later change
                    // of mode does not replace a brush set this way.
                    if (_DefFigure.ListaComponentes[i].GraphStrokeBrush == null)
                    {
                        if (_Monochrome == true)
                        {
                            _DefFigure.ListaComponentes[i].GraphStrokeBrush = _strokeColor;
                        }
                        else
                        {
                            _DefFigure.ListaComponentes[i].GraphStrokeBrush = _backColor; 
                        }
                    }

                    // Same defaulting for the fill. Text components reuse this fill to restore
                    // their foreground after a monochrome draw.
                    if (_DefFigure.ListaComponentes[i].FillColor == null)
                    {
                        if (_Monochrome == true)
                        {
                            _DefFigure.ListaComponentes[i].FillColor = _strokeColor;
                        }
                        else
                        {
                            _DefFigure.ListaComponentes[i].FillColor = _backColor; 
                        }
                    }

                    switch (_DefFigure.ListaComponentes[i].GraphType)
                    {
                        // Polygon components produce no drawing.
                        case Tool.Polygon:
                            {
                                break;
                            }
                        case Tool.Rectangulo:
                            {
                                Comp_Rectangulo rectComp = _DefFigure.ListaComponentes[i] as Comp_Rectangulo;

                                // Monochrome mode ignores the component's own brushes and uses
                                // only its stroke width.
                                if (_Monochrome == true)
                                {
                                    pen = new Pen(_strokeColor, rectComp.GraphStrokeWidth);

                                    // Fills are compared by their string form, case-insensitively,
                                    // so only a brush that prints the same as Transparent is left
                                    // unfilled. A FillColor that is still null counts as not Transparent here.
                                    if (string.Compare(rectComp.FillColor?.ToString(), Brushes.Transparent.ToString(), true) != 0)
                                    {
                                        fillcolorBrush = _strokeColor;
                                    }
                                }
                                else
                                {
                                    // The component's stroke brush here may be the back colour
                                    // written in by the defaulting step above.
                                    pen = new Pen(rectComp.GraphStrokeBrush, rectComp.GraphStrokeWidth);

                                    if (string.Compare(rectComp.FillColor?.ToString(), Brushes.Transparent.ToString(), true) != 0)
                                    {
                                        fillcolorBrush = rectComp.FillColor;
                                    }
                                }

                                Rect rectStructFrm;

                                // The rectangle is built from the component's Width, Height and
                                // top-left Location.
                                rectStructFrm= new Rect();
                                rectStructFrm.Width=rectComp.Width;
                                rectStructFrm.Height=rectComp.Height;
                                rectStructFrm.Location = rectComp.Location;
                                drawingContext.DrawRectangle(fillcolorBrush, pen, rectStructFrm);
                                break;
                            }
                        case Tool.Elipse:
                            {
                                // Drawn around Center with horizontal radius Rx and vertical
                                // radius Ry.
                                Comp_Elipse el = _DefFigure.ListaComponentes[i] as Comp_Elipse;

                                if (_Monochrome == true)
                                {
                                    pen = new Pen(_strokeColor, el.GraphStrokeWidth);

                                    if (string.Compare(el.FillColor?.ToString(), Brushes.Transparent.ToString(), true) != 0)
                                    {
                                        fillcolorBrush = _strokeColor;
                                    }
                                }
                                else
                                {

                                    pen = new Pen(el.GraphStrokeBrush, el.GraphStrokeWidth);

                                    if (string.Compare(el.FillColor?.ToString(), Brushes.Transparent.ToString(), true) != 0)
                                    {
                                        fillcolorBrush = el.FillColor;
                                    }
                                }

                                drawingContext.DrawEllipse(fillcolorBrush, pen, el.Center, el.Rx, el.Ry);
                                break;
                            }
                        case Tool.Linea:
                            {
                                // Lines take no fill; only the pen depends on the mode.
                                Comp_Linea lin = _DefFigure.ListaComponentes[i] as Comp_Linea;

                                if (_Monochrome == true)
                                {
                                    pen = new Pen(_strokeColor, lin.GraphStrokeWidth);
                                }
                                else
                                {
                                    pen = new Pen(lin.GraphStrokeBrush, lin.GraphStrokeWidth);
                                }


                                drawingContext.DrawLine(pen, lin.PosIni, lin.PosFin);
                                break;
                            }
                        case Tool.Path:
                            {
                                Comp_Path p = _DefFigure.ListaComponentes[i] as Comp_Path;

                                fillcolorBrush = Brushes.Transparent;

                                if (_Monochrome == true)
                                {
                                    pen = new Pen(_strokeColor, p.GraphStrokeWidth);

                                    if (string.Compare(p.FillColor?.ToString(), Brushes.Transparent.ToString(), true) != 0)
                                    {
                                        fillcolorBrush = _strokeColor;
                                    }
                                }
                                else
                                {
                                    pen = new Pen(p.GraphStrokeBrush, p.GraphStrokeWidth);

                                    if (string.Compare(p.FillColor?.ToString(), Brushes.Transparent.ToString(), true) != 0)
                                    {
                                        fillcolorBrush = p.FillColor;
                                    }
                                }

                                drawingContext.DrawGeometry(fillcolorBrush, pen, p.Geom);
                                break;
                            }
                        case Tool.Image:
                            {
                                // Images ignore monochrome mode and all brushes. The source is
                                // stretched into the rectangle at Position with size ImgSize.
                                Comp_Image img = _DefFigure.ListaComponentes[i] as Comp_Image;

                                drawingContext.DrawImage(img.Img.Source, new Rect(img.Position, img.ImgSize));
                                break;
                            }
                        case Tool.Texto:
                            {
                                Comp_Texto text = _DefFigure.ListaComponentes[i] as Comp_Texto;

                                // The foreground of the formatted text is changed only for this
                                // draw and is set back after it.
                                if (_Monochrome == true)
                                {
                                    text.FormText.SetForegroundBrush(_strokeColor);
                                }
                                System.Windows.Point CenterPoint = new System.Windows.Point(0, 0);
                                // The assignment reduces AngDeg into (-360, 360) and stores it
                                // back on the component. The int cast drops any fraction, so 450
                                // becomes case 90 and 90.5 also takes case 90.
                                switch ((int)(text.AngDeg = text.AngDeg % 360))
                                {
                                    // Each case equals the default formula evaluated at that
                                    // angle. For example, 90 gives (X·0 − Y·1, X·1 + Y·0 −
                                    // Baseline) = (−Y, X − Baseline). Rotating by −AngDeg brings
                                    // the point back to TextPos, shifted by the baseline in the
                                    // text's own frame, so the baseline rather than the top of the
                                    // text lands on TextPos.
                                    case 0:
                                        CenterPoint = new System.Windows.Point(text.TextPos.X, text.TextPos.Y - text.FormText.Baseline);
                                        break;
                                    case -270:
                                    case 90:
                                        CenterPoint = new System.Windows.Point(-text.TextPos.Y, text.TextPos.X - text.FormText.Baseline);
                                        break;
                                    case 180:
                                    case -180:
                                        CenterPoint = new System.Windows.Point(-text.TextPos.X, -(text.TextPos.Y + text.FormText.Baseline));
                                        break;
                                    case 270:
                                    case -90:
                                        CenterPoint = new System.Windows.Point(text.TextPos.Y, -(text.TextPos.X + text.FormText.Baseline));
                                        break;
                                    // Any angle that is not a multiple of 90 gets its start point
                                    // from the general rotation of TextPos.
                                    default:
                                        {
                                            // Rotates TextPos by +AngDeg so that the −AngDeg
                                            // transform pushed below cancels the rotation.
                                            double rad = text.AngDeg * System.Math.PI / 180.0;
                                            CenterPoint = new System.Windows.Point(text.TextPos.X * System.Math.Cos(rad) - text.TextPos.Y * System.Math.Sin(rad), text.TextPos.X * System.Math.Sin(rad) + text.TextPos.Y * System.Math.Cos(rad) - text.FormText.Baseline);
                                            break;
                                        }
                                }

                                // The rotation is pushed inside any scale transform and popped
                                // right after DrawText, so it never reaches later components.
                                if (text.AngDeg!=0)
                                {
                                    TransformGroup myTransformGroup = new TransformGroup();

                                    myTransformGroup.Children.Add(new RotateTransform(-text.AngDeg));
                                    drawingContext.PushTransform(myTransformGroup);
                                    drawingContext.DrawText(text.FormText, CenterPoint);
                                    drawingContext.Pop();
                                }
                                else
                                {
                                    drawingContext.DrawText(text.FormText, CenterPoint);
                                }

                                // The foreground is restored to the component's FillColor, which
                                // the defaulting step may have set.
                                if (_Monochrome == true)
                                {
                                    text.FormText.SetForegroundBrush(text.FillColor);
                                }

                                break;
                            }
                    }
                }
            }
            // Pairs with the push made under the same condition at the start.
            if (_Scale != 1.0)
            {
                drawingContext.Pop();
            }

            // The element is sized to the scaled figure, e.g. a 40×20 figure at Scale 1.5 becomes
            // 60×30. The size only updates when a render happens.
            if (_DefFigure != null)
            {
                this.Width = _DefFigure.Siz.Width * _Scale;
                this.Height = _DefFigure.Siz.Height * _Scale;
            }

            base.OnRender(drawingContext);
        }

        public void DumpComponents()
        {
        }

        /// <summary>
        /// Overwrites the stroke brush of every component with HotPink and requests a redraw. In
        /// monochrome mode the pens come from the stroke colour, so shapes show no change.
        /// </summary>
        public void ChangeColor()
        {
            for (int i = 0; i < _DefFigure.ListaComponentes.Count; i++)
            {
                _DefFigure.ListaComponentes[i].GraphStrokeBrush = System.Windows.Media.Brushes.HotPink;
            }

            InvalidateVisual();
        }

    }

}

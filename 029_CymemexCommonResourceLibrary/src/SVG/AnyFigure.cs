/*
 * Collects the drawable parts of one figure and keeps track of how much room they take. Each
 * AddConstructor method builds one AnyFigureComponent subclass and appends it to ListaComponentes
 * in call order. It then passes the part's extent to UpdateSize, which widens a running bounding
 * box and rewrites Siz and CalcSiz from the box's far corner. SetSize, SetReadSize and
 * SetViewBoxParam overwrite Siz directly, but any later Add call overwrites it again, so they must
 * be called after all components are added. The Get...AsString methods turn the stored read size
 * and view box into text and return null when there is nothing to output.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class AnyFigure
    {
        #region Members
        /// <summary>
        /// Read-only, and no shown code assigns the field after its initializer, so it stays
        /// BlueViolet.
        /// </summary>
        public Brush StrokeColorAlarm
        {
            get { return _StrokeColorAlarm; }
        }
        public string ClassID
        {
           get
           {
               return _ClassID;
            }
           set
           {
               _ClassID = value;
           }
        }
        public string ID 
        {
            get{
                return _ID;
            }
            set{
                _ID = value;
            }
        }
        public string Description 
        {
            get{
                return _Description;
            }
            set{
                _Description = value;
            }
        }
        public List<AnyFigureComponent> ListaComponentes 
        {
            get{
                return _ListaComponentes;
            }
            set{
                _ListaComponentes = value;
            }
        }
        /// <summary>
        /// Written by both UpdateSize and the Set methods, so whichever of them ran last decides
        /// the value.
        /// </summary>
        public Size Siz 
        {
            get { return _Size; }
        }
        public Size ViewBoxSize
        {
            get { return _ViewBoxSize; }
        }
        public Point ViewBoxPos
        {
            get { return _PosSupIzda; }
        }
        /// <summary>
        /// Only UpdateSize changes this, so it keeps the extent computed from the components even
        /// after SetSize or SetViewBoxParam replace Siz.
        /// </summary>
        public Size CalcSiz
        {
            get { return _CalcSize; }
        }
        /// <summary>
        /// Only SetReadSize changes this; otherwise it stays 0 x 0, which the GetRead...AsString
        /// methods treat as not set.
        /// </summary>
        public Size ReadSiz
        {
            get { return _ReadSize; }
        }
        /// <summary>
        /// Stored as text. A null or empty value means visible; any other value is parsed by
        /// Convert.ToBoolean, which accepts only "True" or "False" in any letter case and throws
        /// FormatException on other text. The setter writes "True" or "False".
        /// </summary>
        public Boolean Visibility 
        {
            get
            {
                if (String.IsNullOrEmpty(_Visibility)) return true;
                return Convert.ToBoolean(_Visibility);
            }
            set { _Visibility = Convert.ToString(value); }
        }
        #endregion

        private string _ClassID;
        private string _ID;
        private string _Description;
        /// <summary>
        /// Smallest X and Y seen by UpdateSize. It starts at Double.MaxValue so that the first
        /// component's minimum always replaces it.
        /// </summary>
        private Point _PosSupIzda;
        /// <summary>
        /// Largest X and Y seen by UpdateSize. Because it starts at (0,0) it never goes negative,
        /// so a figure lying wholly at negative coordinates leaves Siz at 0 x 0.
        /// </summary>
        private Point _PosInfDcha;
        private Size _Size;
        private Size _CalcSize;
        private Size _ReadSize;
        private Point _ViewBoxPos;
        private Size _ViewBoxSize;
        private string _Visibility;
        private List<AnyFigureComponent> _ListaComponentes;
        // Color por defecto para pintar el alarmado en vez del descargado
        private Brush _StrokeColorAlarm = Brushes.BlueViolet;

        /// <summary>
        /// Starts with no components and all sizes at 0 x 0. _Visibility stays null, so the figure
        /// is visible by default.
        /// </summary>
        public AnyFigure(string ClaseID, string NameID)
        {
            _ID = NameID;
            _ClassID = ClaseID;
            _ListaComponentes = new List<AnyFigureComponent>();
            _Size = new Size(0, 0);
            _CalcSize = new Size(0, 0);
            _ReadSize = new Size(0, 0);
            _PosSupIzda = new Point(Double.MaxValue,Double.MaxValue);
            _PosInfDcha = new Point(0, 0);
            _ViewBoxPos = new Point(0,0);
            _ViewBoxSize = new Size(0,0);
        }
        public Boolean AddConstructorRect(
            Brush strokeBrushRect, 
            double strokeWidthRect, 
            Point posRect, 
            Size sizRect,
            Size roundBorder,
            Brush fillRect)
        {
            Comp_Rectangulo compRectan = new Comp_Rectangulo(strokeWidthRect, strokeBrushRect, fillRect);
            compRectan.Location = new Point(posRect.X, posRect.Y);
            compRectan.Width = 0.0;
            compRectan.Width = sizRect.Width;
            compRectan.Height = 0.0;
            compRectan.Height = sizRect.Height;
            compRectan.RoundedBorder = roundBorder;

            _ListaComponentes.Add(compRectan);
            // Example: posRect (10,20) with size 30 x 40 sends X 10..40 and Y 20..60. On an empty
            // figure Siz becomes 40 x 60, measured from the origin rather than from (10,20).
            UpdateSize(posRect.X, posRect.X+sizRect.Width, posRect.Y, posRect.Y+sizRect.Height);
            return true;
        }
        public Boolean AddConstructorElipse(
            Brush parStrokeBrush, 
            double parStrokeWidth, 
            Brush parFill,
            Point position,
            double rx,
            double ry)
        {
            Comp_Elipse compEli = new Comp_Elipse(parStrokeWidth, parStrokeBrush, parFill);
            compEli.Rx = rx;
            compEli.Ry = ry;
            compEli.Center = position;

            _ListaComponentes.Add(compEli);
            // The ellipse extent is the centre plus or minus each radius. Centre (50,50) with rx
            // 20 and ry 10 gives X 30..70 and Y 40..60.
            UpdateSize(position.X-rx, position.X + rx, position.Y-ry, position.Y + ry);
            return true;
        }
        public Boolean AddConstructorLine(
            Brush parStrokeBrush, 
            double parStrokeWidth,
            Point posIni,
            Point posFin)
        {
            Comp_Linea compLinea = new Comp_Linea(parStrokeWidth, parStrokeBrush, Brushes.Transparent);
            compLinea.PosIni = posIni;
            compLinea.PosFin = posFin;

            _ListaComponentes.Add(compLinea);
            // Min and Max order the two end points before Math.Abs, so a line drawn right-to-left
            // gives the same extent as one drawn left-to-right.
            UpdateSize(Math.Abs(Math.Min(posIni.X, posFin.X)), Math.Abs(Math.Max(posIni.X, posFin.X)),
                Math.Abs(Math.Min(posIni.Y, posFin.Y)), Math.Abs(Math.Max(posIni.Y, posFin.Y)));
            return true;
        }
        public Boolean AddConstructorPath(
            Brush parStrokeBrush, 
            double parStrokeWidth,
            string dataPath,
            Brush parFill)
        {
            // The extent comes from the parsed geometry's Bounds. The component keeps this same
            // PathGeometry object.
            PathGeometry compGeometry = CYMEMEX_HMI_Parse.DecodePathFromString(dataPath);

            Comp_Path compPath = new Comp_Path(parStrokeBrush, parStrokeWidth, parFill);
            compPath.Geom = compGeometry;
            _ListaComponentes.Add(compPath);
            UpdateSize(compGeometry.Bounds.Left, compGeometry.Bounds.Left + compGeometry.Bounds.Width,
                compGeometry.Bounds.Top, compGeometry.Bounds.Top + compGeometry.Bounds.Height);
            return true;
        }
        public Boolean AddConstructorImage(Point ImgPos, Size ImgSiz, ref String ImgSource)
        {
            // Comp_Image may rewrite ImgSource through the ref parameter to a name in the temp
            // images folder, so the caller gets back the name actually used.
            Comp_Image compImg = new Comp_Image(ImgPos, ImgSiz, ref ImgSource);
            _ListaComponentes.Add(compImg);
            UpdateSize(compImg.Position.X, compImg.Position.X + compImg.ImgSize.Width, compImg.Position.Y, compImg.Position.Y + compImg.ImgSize.Height);
            return true;
        }
        public Boolean AddConstructorText(
            Brush parStrokeBrush, 
            Brush parFillBrush, 
            String text,
            String FontFam,
            double FontSize,
            Boolean flgBold,
            Boolean flgItalic,
            Boolean flgUnderline, 
            Point textPos,
            Double textAng)
        {
            Comp_Texto compText = new Comp_Texto(parFillBrush, FontFam, FontSize, flgBold, flgItalic, flgUnderline, textAng);

            compText.FormText = new FormattedText(text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(compText.TextFontFamily),
                    compText.TextFontSize,
                    parFillBrush);
            compText.TextPos = textPos;

            _ListaComponentes.Add(compText);
            Size auxSize = new Size();
            // The angle is cast to int, so 90.7 truncates to 90 and still selects the rotated
            // case. Only the listed whole values get special handling.
            switch ((int)textAng)
            {
                // At 90 or -270 the text runs vertically, so width and height swap. X grows by the
                // line height minus the baseline, and the Y range is just the single point
                // textPos.Y.
                case -270:
                case 90:
                    auxSize.Width = compText.FormText.Height;
                    auxSize.Height = compText.FormText.Width;
                    UpdateSize(textPos.X, textPos.X + auxSize.Width - compText.FormText.Baseline, textPos.Y, textPos.Y);
                    break;
                // Upside-down text: only Y is widened, by the full line height.
                case -180:
                case 180:
                    auxSize.Width = compText.FormText.Width;
                    auxSize.Height = compText.FormText.Height;
                    UpdateSize(textPos.X, textPos.X, textPos.Y, textPos.Y + auxSize.Height);
                    break;
                // Horizontal text. Example: text 60 wide and 16 high with baseline 12 at (5,5)
                // sends X 5..65 and Y 5..9.
                case 0:
                    // Solo actualizar el tamaño 
                    auxSize.Width = compText.FormText.Width;
                    auxSize.Height = compText.FormText.Height;
                    UpdateSize(textPos.X, textPos.X + auxSize.Width, textPos.Y, textPos.Y + auxSize.Height - compText.FormText.Baseline);
                    break;
                // Any other angle uses the vertical swap: X grows by the full line height and Y is
                // left unchanged.
                default:
                    auxSize.Width = compText.FormText.Height;
                    auxSize.Height = compText.FormText.Width;
                    UpdateSize(textPos.X, textPos.X + auxSize.Width, textPos.Y, textPos.Y);
                    break;
            }
            return true;
        }
        /// <summary>
        /// Grows the running box, then sets Siz and CalcSiz to the absolute far corner, not to the
        /// far corner minus the near one. This also discards any value SetSize or SetViewBoxParam
        /// had put in Siz.
        /// </summary>
        void UpdateSize(double minX, double maxX, double minY, double maxY)
        {
            if (_PosInfDcha.X < maxX) _PosInfDcha.X = maxX;
            if (_PosInfDcha.Y < maxY) _PosInfDcha.Y = maxY;
            if (minX < _PosSupIzda.X) _PosSupIzda.X = minX;
            if (minY < _PosSupIzda.Y) _PosSupIzda.Y = minY;
            _CalcSize.Width = _Size.Width = Math.Abs(_PosInfDcha.X);
            _CalcSize.Height = _Size.Height = Math.Abs(_PosInfDcha.Y);
        }
        public void SetSize(double sizX, double sizY)
        {
            _Size.Width  = Math.Abs(sizX);
            _Size.Height = Math.Abs(sizY);
        }
        /// <summary>
        /// Stores the size read from the source and also makes it the current Siz. Negative inputs
        /// are stored as positive.
        /// </summary>
        public void SetReadSize(double sizX, double sizY)
        {
            _ReadSize.Width = _Size.Width = Math.Abs(sizX);
            _ReadSize.Height = _Size.Height = Math.Abs(sizY);
        }
        /// <summary>
        /// Unlike the single-argument overload, this also records the view box origin. Both
        /// overloads keep the signed size for the view box string but store its absolute value in
        /// Siz.
        /// </summary>
        public void SetViewBoxParam(Point pos, Size siz)
        {
            _ViewBoxPos.X = pos.X;
            _ViewBoxPos.Y = pos.Y;
            _ViewBoxSize.Width = siz.Width;
            _ViewBoxSize.Height = siz.Height;
            _Size.Width = Math.Abs(siz.Width);
            _Size.Height = Math.Abs(siz.Height);
        }
        public void SetViewBoxParam(Size siz)
        {
            _ViewBoxSize.Width = siz.Width;
            _ViewBoxSize.Height = siz.Height;
            _Size.Width = Math.Abs(siz.Width);
            _Size.Height = Math.Abs(siz.Height);
        }

        /// <summary>
        /// Returns null when no read width was set; otherwise returns the number formatted with the
        /// current culture.
        /// </summary>
        public String GetReadWidthAsString()
        {
            String readWid = null;
            if (_ReadSize.Width != 0) readWid = _ReadSize.Width.ToString();
            return readWid;
        }
        public String GetReadHeightAsString()
        {
            String readHei = null;
            if (_ReadSize.Height != 0) readHei = _ReadSize.Height.ToString();
            return readHei;
        }
        /// <summary>
        /// Returns "x y width height" only when both view box dimensions are positive. A zero or
        /// negative dimension yields null.
        /// </summary>
        public String GetViewBoxAsString()
        {
            String viewBox = null;
            if (_ViewBoxSize.Width > 0 && _ViewBoxSize.Height > 0)
            {
                viewBox = _ViewBoxPos.X.ToString() + " " +
                    _ViewBoxPos.Y.ToString() + " " +
                    _ViewBoxSize.Width.ToString() + " " +
                    _ViewBoxSize.Height.ToString();
            }
            return viewBox;
        }
    }
}

/*
 * Text part of a figure that stores font settings, position, angle and the FormattedText that
 * AnyFigure measured. Its setters call an empty RecalculaContorno, so nothing is cached and
 * DameGeometry computes the outline on every call.
 */
using System.Windows;
using System.Windows.Media;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class Comp_Texto : AnyFigureComponent
    {
        public FormattedText FormText
        {
            get { return _FormText; }
            set
            {
                _FormText = value;
                RecalculaContorno();
            }
        }
        public Point TextPos
        {
            get { return _TextPos; }
            set
            {
                _TextPos = value;
                RecalculaContorno();
            }
        }
        public string TextFontFamily
        {
            get { return _FontFam; }
            set
            {
                _FontFam = value;
                RecalculaContorno();
            }
        }
        public double TextFontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                RecalculaContorno();
            }
        }
        public bool TextBold
        {
            get { return _Bold; }
            set
            {
                _Bold = value;
                RecalculaContorno();
            }
        }
        public bool TextUnderscore
        {
            get { return _Underscore; }
            set
            {
                _Underscore = value;
                RecalculaContorno();
            }
        }
        public bool TextItalic
        {
            get { return _Italic; }
            set
            {
                _Italic = value;
                RecalculaContorno();
            }
        }
        public double AngDeg
        {
            get { return _AngDeg; }
            set
            {
                _AngDeg = value;
                RecalculaContorno();
            }
        }

        private FormattedText _FormText;
        private Point _TextPos;
        private string _FontFam;
        private double _FontSize;
        private bool _Bold;
        private bool _Underscore;
        private bool _Italic;
        private double _AngDeg;

        /// <summary>
        /// Takes no stroke brush. The stroke width is fixed at 1, and a null fill keeps the base
        /// class value.
        /// </summary>
        public Comp_Texto(Brush fill, string FontFam, double FontSize, bool flgBold, bool flgItalic, bool flgUnderline, double AngText)
        {
            GraphType = Tool.Texto;
            if (fill != null) FillColor = fill;
            _FontFam = FontFam;
            _Bold = flgBold;
            _Underscore = flgUnderline;
            _Italic = flgItalic;
            _FontSize = FontSize;
            _AngDeg = AngText;
            GraphStrokeWidth = 1;
        }

        void RecalculaContorno()
        {
        }
        /// <summary>
        /// Builds the glyph geometry at TextPos and returns its axis-aligned bounding rectangle.
        /// AngDeg is not applied here, and if FormText was never set this throws
        /// NullReferenceException.
        /// </summary>
        public override Geometry DameGeometry()
        {
            return new RectangleGeometry(FormText.BuildGeometry(_TextPos).Bounds);
        }
    }
}

/*
 * Straight-line part of a figure. Setting either end point rebuilds the LineGeometry that
 * DameGeometry returns.
 */
using System.Windows;
using System.Windows.Media;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class Comp_Linea : AnyFigureComponent
    {
        public Point PosIni
        {
            get { return _posIni;}
            set
            {
                _posIni = value;
                RecalculaContorno();
            }
        }
        public Point PosFin
        {
            get { return _posFin; }
            set
            {
                _posFin = value;
                RecalculaContorno();
            }
        }

        private Point _posIni;
        private Point _posFin;

        /// <summary>
        /// Null until an end point is set. If only PosIni has been set, the line runs from PosIni
        /// to the default (0,0) end.
        /// </summary>
        private Geometry m_contorno;

        /// <summary>
        /// Passing a null brush keeps the base class value.
        /// </summary>
        public Comp_Linea(double parStrokeWidth, Brush parStrokeBrush, Brush fill)
        {
            GraphType = Tool.Linea;
            if (parStrokeBrush != null) GraphStrokeBrush = parStrokeBrush;
            if (fill != null) FillColor = fill;
            GraphStrokeWidth = parStrokeWidth;
        }
        void RecalculaContorno()
        {
            m_contorno = new LineGeometry(PosIni, PosFin);
        }
        public override Geometry DameGeometry() { return m_contorno; }
    }
}

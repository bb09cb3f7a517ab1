/*
 * Ellipse part of a figure. Setting its centre or either radius rebuilds an EllipseGeometry, and
 * DameGeometry hands that geometry out.
 */
using System.Windows;
using System.Windows.Media;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class Comp_Elipse : AnyFigureComponent
    {
        public double Rx
        {
            get { return _elipRX;}
            set
            {
                _elipRX = value;
                RecalculaContorno();
            }
        }
        public double Ry
        {
            get { return _elipRY; }
            set
            {
                _elipRY = value;
                RecalculaContorno();
            }
        }
        public Point Center
        {
            get { return _elipCenter; }
            set
            {
                _elipCenter = value;
                RecalculaContorno();
            }
        }

        private double _elipRX;
        private double _elipRY;
        private Point _elipCenter;

        /// <summary>
        /// Null until Rx, Ry or Center is first set. Each later set replaces it with a new geometry
        /// built from the current three values.
        /// </summary>
        private Geometry m_contorno;

        /// <summary>
        /// Passing a null brush leaves whatever value the base class holds.
        /// </summary>
        public Comp_Elipse(double parStrokeWidth, Brush parStrokeBrush, Brush fill)
        {
            GraphType = Tool.Elipse;
            if (parStrokeBrush != null) GraphStrokeBrush = parStrokeBrush;
            if (fill != null) FillColor = fill;
            GraphStrokeWidth = parStrokeWidth;
        }
        void RecalculaContorno()
        {
            m_contorno = new EllipseGeometry(_elipCenter, _elipRX, _elipRY);
        }
        public override Geometry DameGeometry() { return m_contorno; }
    }
}

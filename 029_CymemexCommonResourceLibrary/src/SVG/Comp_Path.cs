/*
 * Path part of a figure that stores a parsed PathGeometry and returns that same object as its
 * outline, so any later change to it shows in DameGeometry.
 */
using System.Windows.Media;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    public class Comp_Path : AnyFigureComponent
    {
        public PathGeometry Geom
        {
            get {return _Geom;}
            set
            {
                _Geom = value;
                RecalculaContorno();
            }
        }

        private PathGeometry _Geom;

        /// <summary>
        /// Null until Geom is set.
        /// </summary>
        private Geometry m_contorno;

        public Comp_Path(Brush parStrokeBrush, double parStrokeWidth, Brush fill)
        {
            GraphType = Tool.Path;
            if (parStrokeBrush != null) GraphStrokeBrush = parStrokeBrush;
            if (fill != null) FillColor = fill;
            GraphStrokeWidth = parStrokeWidth;
        }
        void RecalculaContorno()
        {
            m_contorno = _Geom;
        }
        public override Geometry DameGeometry() { return m_contorno; }
    }
}

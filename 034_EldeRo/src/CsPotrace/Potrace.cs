using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace CsPotrace
{
    /// <summary>
    /// Traces the dark pixels of a bitmap into closed outlines (one per shape and one per hole),
    /// made of straight segments along the pixel borders, and writes them as SVG paths. The
    /// outlines traced since the last Clear are kept for getSVG.
    /// </summary>
    public static class Potrace
    {
        private static readonly List<Curve[]> trazados = new List<Curve[]>();

        /// <summary>
        /// Forgets the outlines traced so far.
        /// </summary>
        public static void Clear()
        {
            trazados.Clear();
        }

        /// <summary>
        /// Traces the pixels darker than mid grey. The outlines are kept for getSVG and, when
        /// curvas is given, also added to it.
        /// </summary>
        public static void Potrace_Trace(Bitmap bm, List<Curve[]> curvas)
        {
            bool[,] negro = LeeNegros(bm);
            List<Curve[]> nuevos = Contornos(negro, bm.Width, bm.Height);
            trazados.AddRange(nuevos);
            if (curvas != null)
                curvas.AddRange(nuevos);
        }

        /// <summary>
        /// One SVG path element holding every outline traced since Clear, its coordinates
        /// multiplied by escala, filled with color (even-odd, so holes stay open). Empty when
        /// nothing was traced.
        /// </summary>
        public static string getSVG(double escala, string color)
        {
            if (trazados.Count == 0)
                return string.Empty;
            StringBuilder d = new StringBuilder();
            foreach (Curve[] contorno in trazados)
            {
                d.Append('M').Append(Num(contorno[0].A.x * escala)).Append(' ').Append(Num(contorno[0].A.y * escala));
                foreach (Curve c in contorno)
                {
                    if (c.Kind == CurveKind.BezierSegment)
                        d.Append(" C").Append(Num(c.ControlPointA.x * escala)).Append(' ').Append(Num(c.ControlPointA.y * escala))
                         .Append(' ').Append(Num(c.ControlPointB.x * escala)).Append(' ').Append(Num(c.ControlPointB.y * escala))
                         .Append(' ').Append(Num(c.B.x * escala)).Append(' ').Append(Num(c.B.y * escala));
                    else
                        d.Append(" L").Append(Num(c.B.x * escala)).Append(' ').Append(Num(c.B.y * escala));
                }
                d.Append(" Z ");
            }
            return "<path d=\"" + d.ToString().TrimEnd() + "\" fill=\"" + color + "\" fill-rule=\"evenodd\" stroke=\"none\"/>";
        }

        private static string Num(double v)
        {
            return v.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// true for each pixel darker than mid grey. 1 bit per pixel bitmaps are read straight
        /// from their bits and palette.
        /// </summary>
        private static bool[,] LeeNegros(Bitmap bm)
        {
            int w = bm.Width, h = bm.Height;
            bool[,] negro = new bool[w, h];
            if (bm.PixelFormat == PixelFormat.Format1bppIndexed)
            {
                Color[] paleta = bm.Palette.Entries;
                bool[] indice_negro = new bool[2];
                for (int i = 0; i < 2; i++)
                    indice_negro[i] = i < paleta.Length ? paleta[i].GetBrightness() < 0.5f : i == 0;
                BitmapData data = bm.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);
                try
                {
                    byte[] bits = new byte[data.Stride * h];
                    Marshal.Copy(data.Scan0, bits, 0, bits.Length);
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                            negro[x, y] = indice_negro[(bits[y * data.Stride + (x >> 3)] >> (7 - (x & 7))) & 1];
                }
                finally
                {
                    bm.UnlockBits(data);
                }
                return negro;
            }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color c = bm.GetPixel(x, y);
                    negro[x, y] = c.A >= 128 && c.GetBrightness() < 0.5f;
                }
            return negro;
        }

        /// <summary>
        /// Every border between a dark pixel and a light one (or the edge of the image) is an edge
        /// walked with the dark side on its right; the edges are linked into closed loops, turning
        /// right where two dark pixels touch only at a corner, and straight runs are merged.
        /// </summary>
        private static List<Curve[]> Contornos(bool[,] negro, int w, int h)
        {
            int ancho = w + 1;
            int n = ancho * (h + 1);
            int[] sal1 = new int[n];
            int[] sal2 = new int[n];
            for (int i = 0; i < n; i++)
                sal1[i] = sal2[i] = -1;

            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    if (!negro[x, y])
                        continue;
                    if (y == 0 || !negro[x, y - 1])
                        Anade(sal1, sal2, y * ancho + x, y * ancho + x + 1);
                    if (x == w - 1 || !negro[x + 1, y])
                        Anade(sal1, sal2, y * ancho + x + 1, (y + 1) * ancho + x + 1);
                    if (y == h - 1 || !negro[x, y + 1])
                        Anade(sal1, sal2, (y + 1) * ancho + x + 1, (y + 1) * ancho + x);
                    if (x == 0 || !negro[x - 1, y])
                        Anade(sal1, sal2, (y + 1) * ancho + x, y * ancho + x);
                }

            List<Curve[]> contornos = new List<Curve[]>();
            for (int inicio = 0; inicio < n; inicio++)
            {
                while (sal1[inicio] >= 0)
                {
                    List<int> vertices = new List<int> { inicio };
                    int actual = inicio;
                    int dx = 0, dy = 0;
                    while (true)
                    {
                        int siguiente = Toma(sal1, sal2, actual, dx, dy, ancho);
                        if (siguiente < 0)
                            break;
                        dx = siguiente % ancho - actual % ancho;
                        dy = siguiente / ancho - actual / ancho;
                        actual = siguiente;
                        if (actual == inicio)
                            break;
                        vertices.Add(actual);
                    }
                    contornos.Add(Segmentos(vertices, ancho));
                }
            }
            return contornos;
        }

        private static void Anade(int[] sal1, int[] sal2, int desde, int hasta)
        {
            if (sal1[desde] < 0)
                sal1[desde] = hasta;
            else
                sal2[desde] = hasta;
        }

        /// <summary>
        /// Takes (and removes) an edge leaving the vertex; of two, the one turning right from the
        /// direction of arrival.
        /// </summary>
        private static int Toma(int[] sal1, int[] sal2, int v, int dx, int dy, int ancho)
        {
            int a = sal1[v], b = sal2[v];
            if (a < 0)
                return -1;
            int elegido = a;
            if (b >= 0)
            {
                int derecha_x = -dy, derecha_y = dx;
                if (b % ancho - v % ancho == derecha_x && b / ancho - v / ancho == derecha_y)
                    elegido = b;
            }
            if (elegido == a)
            {
                sal1[v] = b;
                sal2[v] = -1;
            }
            else
                sal2[v] = -1;
            return elegido;
        }

        /// <summary>
        /// The loop's corners (vertices where the direction changes) joined by straight segments,
        /// the last one closing back on the first corner.
        /// </summary>
        private static Curve[] Segmentos(List<int> vertices, int ancho)
        {
            List<dPoint> esquinas = new List<dPoint>();
            int m = vertices.Count;
            for (int i = 0; i < m; i++)
            {
                int prev = vertices[(i + m - 1) % m], act = vertices[i], sig = vertices[(i + 1) % m];
                int dx1 = act % ancho - prev % ancho, dy1 = act / ancho - prev / ancho;
                int dx2 = sig % ancho - act % ancho, dy2 = sig / ancho - act / ancho;
                if (dx1 != dx2 || dy1 != dy2)
                    esquinas.Add(new dPoint(act % ancho, act / ancho));
            }
            Curve[] curvas = new Curve[esquinas.Count];
            for (int i = 0; i < esquinas.Count; i++)
            {
                dPoint a = esquinas[i], b = esquinas[(i + 1) % esquinas.Count];
                curvas[i] = new Curve(CurveKind.LineSegment, a, a, b, b);
            }
            return curvas;
        }
    }
}

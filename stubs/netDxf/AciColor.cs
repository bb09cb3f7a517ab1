// Stand-in for netDxf: a drawing colour, an AutoCAD Color Index (ACI, DXF group 62) with an optional true colour (group 420).
using System;

namespace netDxf
{
    /// <summary>
    /// Holds a drawing colour as an ACI index plus RGB. The index constructor copies RGB from a
    /// palette that is built once when the type loads; indexes 0 and 256 keep RGB at zero. The RGB
    /// constructors mark the colour as true colour and store the nearest palette index, found by
    /// least squared RGB distance, with pure black and pure white both mapped to 7. Equality
    /// compares indexes when either side is by layer or by block, and compares RGB otherwise.
    /// </summary>
    public class AciColor
    {
        private const short ByLayerIndex = 256, ByBlockIndex = 0;

        // RGB of ACI 0..255 (0 is "by block" and has none).
        private static readonly byte[,] Palette = BuildPalette();

        internal AciColor(short index)
        {
            Index = index;
            if (index > 0 && index < 256)
            {
                R = Palette[index, 0];
                G = Palette[index, 1];
                B = Palette[index, 2];
            }
        }

        /// <summary>A true colour; the ACI index written beside it is the nearest palette entry.</summary>
        public AciColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            UseTrueColor = true;
            Index = NearestIndex(r, g, b);
        }

        public AciColor(System.Drawing.Color color) : this(color.R, color.G, color.B)
        {
        }

        public static AciColor ByLayer => new AciColor(ByLayerIndex);

        public static AciColor Red => new AciColor(1);

        public static AciColor DarkGray => new AciColor(8);

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        internal short Index { get; }

        internal bool UseTrueColor { get; }

        internal bool IsByLayer => Index == ByLayerIndex;

        /// <summary>A true colour from 0xRRGGBB.</summary>
        public static AciColor FromTrueColor(int value)
        {
            return new AciColor((byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>The colour's RGB (for by-layer and by-block, black).</summary>
        public System.Drawing.Color ToColor()
        {
            return System.Drawing.Color.FromArgb(R, G, B);
        }

        internal int ToTrueColor()
        {
            return (R << 16) | (G << 8) | B;
        }

        /// <summary>Same colour: both by layer, both by block, or the same RGB.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as AciColor;
            if (other == null) return false;
            if (Index == ByLayerIndex || Index == ByBlockIndex || other.Index == ByLayerIndex || other.Index == ByBlockIndex)
                return Index == other.Index;
            return R == other.R && G == other.G && B == other.B;
        }

        public override int GetHashCode()
        {
            return Index == ByLayerIndex || Index == ByBlockIndex ? Index : ToTrueColor();
        }

        private static short NearestIndex(byte r, byte g, byte b)
        {
            // ACI 7 is the foreground colour (black or white by background): it stands for both.
            if ((r == 0 && g == 0 && b == 0) || (r == 255 && g == 255 && b == 255)) return 7;
            short best = 1;
            int bestDistance = int.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                int dr = Palette[i, 0] - r, dg = Palette[i, 1] - g, db = Palette[i, 2] - b;
                int distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        private static byte[,] BuildPalette()
        {
            var palette = new byte[256, 3];
            int[][] basic =
            {
                new[] { 0, 0, 0 }, new[] { 255, 0, 0 }, new[] { 255, 255, 0 }, new[] { 0, 255, 0 }, new[] { 0, 255, 255 },
                new[] { 0, 0, 255 }, new[] { 255, 0, 255 }, new[] { 255, 255, 255 }, new[] { 128, 128, 128 }, new[] { 192, 192, 192 }
            };
            for (int i = 0; i < 10; i++)
                for (int c = 0; c < 3; c++)
                    palette[i, c] = (byte)basic[i][c];
            // 10..249: 24 hues 15 degrees apart; per hue five brightness levels, each full and half saturated.
            int[] levels = { 255, 204, 153, 127, 76 };
            for (int i = 10; i < 250; i++)
            {
                double hue = (i / 10 - 1) * 15.0;
                double value = levels[(i % 10) / 2];
                double low = i % 2 == 0 ? 0 : value / 2;
                double middle = low + (value - low) * (1 - Math.Abs(hue / 60 % 2 - 1));
                double[] rgb;
                switch ((int)(hue / 60))
                {
                    case 0: rgb = new[] { value, middle, low }; break;
                    case 1: rgb = new[] { middle, value, low }; break;
                    case 2: rgb = new[] { low, value, middle }; break;
                    case 3: rgb = new[] { low, middle, value }; break;
                    case 4: rgb = new[] { middle, low, value }; break;
                    default: rgb = new[] { value, low, middle }; break;
                }
                for (int c = 0; c < 3; c++)
                    palette[i, c] = (byte)Math.Floor(rgb[c]);
            }
            int[] grays = { 51, 91, 132, 173, 214, 255 };
            for (int i = 250; i < 256; i++)
                palette[i, 0] = palette[i, 1] = palette[i, 2] = (byte)grays[i - 250];
            return palette;
        }
    }
}

// Stand-in for netDxf: an entity's transparency (DXF group 440).
namespace netDxf
{
    public class Transparency
    {
        /// <summary>Percent transparent, 0 (opaque) to 90; -1, the default, takes the layer's.</summary>
        public short Value { get; set; } = -1;

        internal Transparency Clone()
        {
            return new Transparency { Value = Value };
        }

        /// <summary>The group 440 value: flag 0x02000000 (set by value) plus the alpha byte (255 = opaque).</summary>
        internal int ToDxf()
        {
            int alpha = (int)System.Math.Round(255 * (100 - System.Math.Min((int)Value, 100)) / 100.0);
            return 0x02000000 | alpha;
        }

        internal static Transparency FromDxf(int value)
        {
            if ((value & 0x02000000) == 0) return new Transparency();
            return new Transparency { Value = (short)System.Math.Round((255 - (value & 0xFF)) * 100 / 255.0) };
        }
    }
}

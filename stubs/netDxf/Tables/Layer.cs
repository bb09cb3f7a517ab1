// Stand-in for netDxf: a layer (LAYER table entry).
namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal AciColor Color { get; set; } = new AciColor(7);

        internal bool IsVisible { get; set; } = true;

        internal string LinetypeName { get; set; } = "Continuous";

        /// <summary>Group 70 flags (1 frozen, 4 locked...).</summary>
        internal short Flags { get; set; }

        /// <summary>Group 370, hundredths of a millimetre; -3 is the default weight.</summary>
        internal short Lineweight { get; set; } = -3;

        internal bool Plot { get; set; } = true;
    }
}

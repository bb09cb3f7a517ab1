// Stand-in for netDxf: a text style (STYLE table entry) and the font it draws with.
using System;
using System.Collections.Generic;
using System.Linq;

namespace netDxf.Tables
{
    public class TextStyle
    {
        // AutoCAD's own shape fonts; any other name is taken as a TrueType font.
        private static readonly string[] ShapeFonts =
        {
            "txt", "simplex", "romans", "romand", "romanc", "romant", "complex", "italic", "italicc", "italict", "scripts", "scriptc",
            "greeks", "greekc", "gothice", "gothicg", "gothici", "monotxt", "isocp", "isocp2", "isocp3", "isoct", "isoct2", "isoct3"
        };

        /// <summary>A style named after its font: "ROMANS" draws with romans.shx, "Arial" with arial.ttf.</summary>
        public TextStyle(string name)
        {
            Name = name;
            string font = name.ToLowerInvariant();
            FontFile = ShapeFonts.Contains(font) ? font + ".shx" : font + ".ttf";
        }

        internal string Name { get; }

        internal string FontFile { get; set; }

        internal string BigFontFile { get; set; } = string.Empty;

        /// <summary>Fixed text height; 0 lets each text give its own.</summary>
        internal double Height { get; set; }

        internal double WidthFactor { get; set; } = 1;

        internal double ObliqueAngle { get; set; }

        internal short Flags { get; set; }

        internal short GenerationFlags { get; set; }

        internal double LastHeight { get; set; } = 2.5;

        /// <summary>Extended data read with the style (e.g. the TrueType family), written back as it came.</summary>
        internal List<KeyValuePair<int, string>> ExtendedData { get; set; } = new List<KeyValuePair<int, string>>();
    }
}

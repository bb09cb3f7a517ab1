// Stand-in for netDxf: a multiline text (MTEXT), written with MTEXT inline formatting codes.
using System.Text;
using netDxf.Tables;

namespace netDxf.Entities
{
    public class MText : EntityObject
    {
        /// <summary>position: top-left corner; rectangleWidth: the width the text wraps at.</summary>
        public MText(Vector2 position, double height, double rectangleWidth, TextStyle style)
        {
            Position = new Vector3(position.X, position.Y, 0);
            Height = height;
            RectangleWidth = rectangleWidth;
            Style = style;
            Value = string.Empty;
        }

        internal MText()
        {
        }

        /// <summary>The text with its formatting codes (\P paragraph end, {\C1;...} colour...).</summary>
        public string Value { get; set; }

        public TextStyle Style { get; internal set; }

        internal Vector3 Position { get; set; }

        internal double Height { get; set; }

        internal double RectangleWidth { get; set; }

        /// <summary>Group 71: 1..9 top-left to bottom-right.</summary>
        internal short AttachmentPoint { get; set; } = 1;

        /// <summary>Radians.</summary>
        internal double Rotation { get; set; }

        internal double LineSpacingFactor { get; set; } = 1;

        internal override string DxfName => "MTEXT";

        /// <summary>Appends text in the options' colour and font; line breaks in text become paragraph ends.</summary>
        public void Write(string text, MTextFormattingOptions options)
        {
            var formatted = new StringBuilder();
            bool group = options != null && (options.Color != null || options.Style != Style);
            if (group) formatted.Append('{');
            if (options != null && options.Style != Style && options.Style != null)
            {
                // Shape fonts go by file (\F), TrueType fonts by family (\f).
                if (options.Style.FontFile.EndsWith(".shx"))
                    formatted.Append("\\F").Append(options.Style.FontFile).Append(';');
                else
                    formatted.Append("\\f").Append(options.Style.Name).Append("|b0|i0;");
            }
            if (options?.Color != null)
                formatted.Append("\\C").Append(options.Color.Index).Append(';');
            foreach (char c in (text ?? string.Empty).Replace("\r\n", "\n"))
            {
                switch (c)
                {
                    case '\\': formatted.Append("\\\\"); break;
                    case '{': formatted.Append("\\{"); break;
                    case '}': formatted.Append("\\}"); break;
                    case '\n': formatted.Append("\\P"); break;
                    default: formatted.Append(c); break;
                }
            }
            if (group) formatted.Append('}');
            Value += formatted.ToString();
        }

        public void EndParagraph()
        {
            Value += "\\P";
        }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbMText");
            writer.Write(10, Position);
            writer.Write(40, Height);
            writer.Write(41, RectangleWidth);
            writer.Write(71, AttachmentPoint);
            writer.Write(72, 1);
            // Line breaks set straight into Value become paragraph ends; long texts go in 250-character pieces.
            string value = (Value ?? string.Empty).Replace("\r\n", "\\P").Replace("\n", "\\P").Replace("\r", "\\P");
            int start = 0;
            for (; value.Length - start > 250; start += 250)
                writer.Write(3, value.Substring(start, 250));
            writer.Write(1, value.Substring(start));
            writer.Write(7, writer.StyleName(Style));
            if (Rotation != 0) writer.Write(50, Rotation);
            if (LineSpacingFactor != 1) writer.Write(44, LineSpacingFactor);
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }

    public class MTextFormattingOptions
    {
        public MTextFormattingOptions(TextStyle style)
        {
            Style = style;
        }

        internal TextStyle Style { get; }

        /// <summary>Null: the entity's colour.</summary>
        public AciColor Color { get; set; }
    }
}

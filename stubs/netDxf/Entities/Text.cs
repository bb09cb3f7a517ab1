// Stand-in for netDxf: a single-line text (TEXT) and the text justifications.
using netDxf.Tables;

namespace netDxf.Entities
{
    /// <summary>Where the text's position point sits on the text.</summary>
    public enum TextAlignment
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        BaselineLeft,
        BaselineCenter,
        BaselineRight,
        Aligned,
        Middle,
        Fit
    }

    public class Text : EntityObject
    {
        /// <summary>position: the point the alignment refers to (for the default BaselineLeft, the start of the baseline).</summary>
        public Text(string text, Vector2 position, double height, TextStyle style)
        {
            Value = text;
            Position = new Vector3(position.X, position.Y, 0);
            SecondPoint = Position;
            Height = height;
            Style = style;
        }

        internal Text()
        {
        }

        public string Value { get; set; }

        /// <summary>
        /// This stub accepts any width factor; netDxf's Text throws on one outside its allowed
        /// range.
        /// </summary>
        public double WidthFactor { get; set; } = 1;

        public TextAlignment Alignment { get; set; } = TextAlignment.BaselineLeft;

        /// <summary>Group 10 (the alignment point of a new text).</summary>
        internal Vector3 Position { get; set; }

        /// <summary>Group 11: the alignment point of justified text, the end point of Aligned and Fit text.</summary>
        internal Vector3 SecondPoint { get; set; }

        /// <summary>
        /// Height, Style, Rotation, ObliqueAngle and Position are internal here; netDxf's Text has
        /// them public.
        /// </summary>
        internal double Height { get; set; }

        internal TextStyle Style { get; set; }

        /// <summary>Degrees.</summary>
        internal double Rotation { get; set; }

        internal double ObliqueAngle { get; set; }

        internal override string DxfName => "TEXT";

        internal override void WriteData(DxfWriter writer)
        {
            WriteText(writer, this);
            writer.Write(100, "AcDbText");
            writer.Write(73, VerticalCode(Alignment));
        }

        /// <summary>The AcDbText groups that TEXT and ATTRIB share.</summary>
        internal static void WriteText(DxfWriter writer, Text text)
        {
            writer.Write(100, "AcDbText");
            writer.Write(10, text.Position);
            writer.Write(40, text.Height);
            writer.Write(1, writer.SingleLine(text.Value));
            if (text.Rotation != 0) writer.Write(50, text.Rotation);
            if (text.WidthFactor != 1) writer.Write(41, text.WidthFactor);
            if (text.ObliqueAngle != 0) writer.Write(51, text.ObliqueAngle);
            writer.Write(7, writer.StyleName(text.Style));
            writer.Write(72, HorizontalCode(text.Alignment));
            if (text.Alignment != TextAlignment.BaselineLeft) writer.Write(11, text.SecondPoint);
        }

        internal static int HorizontalCode(TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Aligned: return 3;
                case TextAlignment.Middle: return 4;
                case TextAlignment.Fit: return 5;
                default: return (int)alignment % 3;
            }
        }

        internal static int VerticalCode(TextAlignment alignment)
        {
            return alignment >= TextAlignment.BaselineLeft ? 0 : 3 - (int)alignment / 3;
        }

        internal static TextAlignment FromCodes(int horizontal, int vertical)
        {
            if (horizontal == 3) return TextAlignment.Aligned;
            if (horizontal == 4) return TextAlignment.Middle;
            if (horizontal == 5) return TextAlignment.Fit;
            int row = vertical >= 1 && vertical <= 3 ? 3 - vertical : 3;
            return (TextAlignment)(row * 3 + System.Math.Max(0, System.Math.Min(horizontal, 2)));
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}

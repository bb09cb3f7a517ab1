// Stand-in for Xceed DocX (Xceed.Words.NET): a paragraph, kept as a WordprocessingML w:p element.
using System.Collections.Generic;
using System.Globalization;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class Paragraph
    {
        // Twentieths of a point in one line of 12 pt text: the unit SetLineSpacing counts in.
        private const int TwipsPerLine = 240;

        private Alignment alignment;
        private List<W.Run> lastRuns = new List<W.Run>();

        internal Paragraph(W.Paragraph element)
        {
            Element = element;
        }

        internal W.Paragraph Element { get; }

        private W.ParagraphProperties Properties => Element.ParagraphProperties ?? (Element.ParagraphProperties = new W.ParagraphProperties());

        public Alignment Alignment
        {
            get { return alignment; }
            set
            {
                alignment = value;
                // Any value other than center is written as left here, so right and both are lost.
                // DocX writes them as right and justified.
                Properties.Justification = new W.Justification { Val = value == Alignment.center ? W.JustificationValues.Center : W.JustificationValues.Left };
            }
        }

        /// <summary>Appends text in the given formatting (none: the style's). Line breaks in text become w:br, tabs w:tab.</summary>
        public Paragraph Append(string text, Formatting formatting)
        {
            lastRuns = NewRuns(text, formatting);
            foreach (W.Run run in lastRuns)
                Element.AppendChild(run);
            return this;
        }

        /// <summary>Makes the text of the last Append bold.</summary>
        public Paragraph Bold()
        {
            foreach (W.Run run in lastRuns)
                (run.RunProperties ?? (run.RunProperties = new W.RunProperties())).Bold = new W.Bold();
            return this;
        }

        public Paragraph Heading(HeadingType headingType)
        {
            Properties.ParagraphStyleId = new W.ParagraphStyleId { Val = headingType.ToString() };
            return this;
        }

        /// <summary>Line: line height in lines (1.3 = 130 %); Before/After: space above/below in lines of 12 pt.</summary>
        public void SetLineSpacing(LineSpacingType spacingType, float spacingFloat)
        {
            W.SpacingBetweenLines spacing = Properties.SpacingBetweenLines ?? (Properties.SpacingBetweenLines = new W.SpacingBetweenLines());
            string twips = ((int)System.Math.Round(spacingFloat * TwipsPerLine)).ToString(CultureInfo.InvariantCulture);
            switch (spacingType)
            {
                case LineSpacingType.Line:
                    spacing.Line = twips;
                    spacing.LineRule = W.LineSpacingRuleValues.Auto;
                    break;
                case LineSpacingType.Before:
                    spacing.Before = twips;
                    break;
                case LineSpacingType.After:
                    spacing.After = twips;
                    break;
            }
        }

        internal static List<W.Run> NewRuns(string text, Formatting formatting)
        {
            var run = new W.Run();
            if (formatting != null)
                run.RunProperties = NewRunProperties(formatting.FontFamily, formatting.Size);
            string[] lines = (text ?? string.Empty).Replace("\r", string.Empty).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.AppendChild(new W.Break());
                string[] pieces = lines[i].Split('\t');
                for (int j = 0; j < pieces.Length; j++)
                {
                    if (j > 0) run.AppendChild(new W.TabChar());
                    if (pieces[j].Length > 0)
                        run.AppendChild(new W.Text(pieces[j]) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
                }
            }
            return new List<W.Run> { run };
        }

        internal static W.RunProperties NewRunProperties(Font font, double? size)
        {
            var properties = new W.RunProperties();
            if (font != null)
                properties.RunFonts = new W.RunFonts { Ascii = font.Name, HighAnsi = font.Name, ComplexScript = font.Name };
            if (size.HasValue)
            {
                // Word counts font sizes in half points.
                string halfPoints = ((int)System.Math.Round(size.Value * 2)).ToString(CultureInfo.InvariantCulture);
                properties.FontSize = new W.FontSize { Val = halfPoints };
                properties.FontSizeComplexScript = new W.FontSizeComplexScript { Val = halfPoints };
            }
            return properties;
        }
    }
}

// Stand-in for Xceed DocX (Xceed.Words.NET): run formatting, the font name and the enums that the document model takes.
namespace Xceed.Words.NET
{
    /// <summary>Font family and size (in points) applied to the text a paragraph gets.</summary>
    public class Formatting
    {
        public Font FontFamily { get; set; }

        public double? Size { get; set; }
    }

    public class Font
    {
        public Font(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum Alignment
    {
        left,
        center
    }

    public enum HeadingType
    {
        Heading1,
        Heading2,
        Heading3
    }

    /// <summary>Which spacing SetLineSpacing sets; the value is counted in lines in every case.</summary>
    public enum LineSpacingType
    {
        Line,
        Before,
        After
    }

    public enum TableDesign
    {
        TableGrid
    }

    public enum AutoFit
    {
        /// <summary>The table spans the page width between the margins.</summary>
        Window
    }

    public enum ListItemType
    {
        Bulleted
    }
}

// Stand-in for Xceed DocX (Xceed.Words.NET): the document. It keeps the body in memory and writes a .docx
// (WordprocessingML package with styles and bullet numbering) through DocumentFormat.OpenXml on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class DocX : IDisposable
    {
        // A4 portrait with 1 inch margins, in twentieths of a point.
        private const int PageWidth = 11906, PageHeight = 16838, Margin = 1440;
        private const int TextWidth = PageWidth - 2 * Margin;

        private readonly string fileName;
        private readonly W.Body body = new W.Body();
        private readonly List<Table> tables = new List<Table>();
        private int listCount;

        private DocX(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>A new empty document that Save writes to fileName.</summary>
        public static DocX Create(string fileName)
        {
            return new DocX(fileName);
        }

        public Paragraph InsertParagraph(string text)
        {
            return InsertParagraph(text, false, null);
        }

        public Paragraph InsertParagraph(string text, bool trackChanges)
        {
            // The trackChanges argument is ignored here. Xceed DocX, when it is true, wraps the
            // new paragraph in an insertion revision.
            return InsertParagraph(text, trackChanges, null);
        }

        /// <summary>Appends a paragraph with text in formatting (none: the Normal style). trackChanges: no revision marks are written.</summary>
        public Paragraph InsertParagraph(string text, bool trackChanges, Formatting formatting)
        {
            var paragraph = new Paragraph(new W.Paragraph());
            paragraph.Append(text, formatting);
            body.AppendChild(paragraph.Element);
            return paragraph;
        }

        /// <summary>Ends the current section here; the next content starts on a new page.</summary>
        public void InsertSectionPageBreak()
        {
            body.AppendChild(new W.Paragraph(new W.ParagraphProperties { SectionProperties = NewSectionProperties(W.SectionMarkValues.NextPage) }));
        }

        /// <summary>A table of rows x columns empty cells, not yet in the document (see InsertTable).</summary>
        public Table AddTable(int rows, int columns)
        {
            return new Table(rows, columns);
        }

        public Table InsertTable(Table table)
        {
            tables.Add(table);
            body.AppendChild(table.Element);
            return table;
        }

        /// <summary>A new list, holding listText as its first item unless listText is null.</summary>
        public List AddList(string listText, int level, ListItemType listType)
        {
            var list = new List { ListType = listType };
            if (listText != null)
                AddListItem(list, listText, level, listType);
            return list;
        }

        public List AddListItem(List list, string listText, int level, ListItemType listType)
        {
            list.Items.Add(new KeyValuePair<string, int>(listText, level));
            return list;
        }

        /// <summary>Appends the list's items as bulleted paragraphs in the given font and size (points).</summary>
        public List InsertList(List list, Font fontFamily, double fontSize)
        {
            int numberingId = ++listCount;
            foreach (KeyValuePair<string, int> item in list.Items)
            {
                var paragraph = new W.Paragraph(new W.ParagraphProperties
                {
                    ParagraphStyleId = new W.ParagraphStyleId { Val = "ListParagraph" },
                    NumberingProperties = new W.NumberingProperties(
                        new W.NumberingLevelReference { Val = item.Value },
                        new W.NumberingId { Val = numberingId })
                });
                foreach (W.Run run in Paragraph.NewRuns(item.Key, new Formatting { FontFamily = fontFamily, Size = fontSize }))
                    paragraph.AppendChild(run);
                body.AppendChild(paragraph);
            }
            return list;
        }

        /// <summary>Writes the document to the file given to Create, replacing it.</summary>
        public void Save()
        {
            foreach (Table table in tables)
                table.WriteWidths(TextWidth);
            var content = (W.Body)body.CloneNode(true);
            content.AppendChild(NewSectionProperties(null));
            using (WordprocessingDocument package = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                main.Document = new W.Document(content);
                main.AddNewPart<StyleDefinitionsPart>().Styles = NewStyles();
                if (listCount > 0)
                    main.AddNewPart<NumberingDefinitionsPart>().Numbering = NewNumbering(listCount);
                main.Document.Save();
            }
        }

        /// <summary>Nothing to release: the document lives in memory until Save.</summary>
        public void Dispose()
        {
        }

        private static W.SectionProperties NewSectionProperties(W.SectionMarkValues? mark)
        {
            var section = new W.SectionProperties();
            if (mark.HasValue)
                section.AppendChild(new W.SectionType { Val = mark.Value });
            section.AppendChild(new W.PageSize { Width = PageWidth, Height = PageHeight });
            section.AppendChild(new W.PageMargin { Top = Margin, Bottom = Margin, Left = Margin, Right = Margin, Header = 708, Footer = 708, Gutter = 0 });
            return section;
        }

        private static W.Styles NewStyles()
        {
            var styles = new W.Styles(
                new W.DocDefaults(
                    new W.RunPropertiesDefault(new W.RunPropertiesBaseStyle(
                        new W.RunFonts { Ascii = "Calibri", HighAnsi = "Calibri", ComplexScript = "Calibri" },
                        new W.FontSize { Val = "22" })),
                    new W.ParagraphPropertiesDefault(new W.ParagraphPropertiesBaseStyle(
                        new W.SpacingBetweenLines { After = "160", Line = "259", LineRule = W.LineSpacingRuleValues.Auto }))),
                new W.Style(new W.StyleName { Val = "Normal" }, new W.PrimaryStyle()) { Type = W.StyleValues.Paragraph, StyleId = "Normal", Default = true },
                NewHeadingStyle(1, 32),
                NewHeadingStyle(2, 26),
                NewHeadingStyle(3, 24),
                new W.Style(
                    new W.StyleName { Val = "List Paragraph" },
                    new W.BasedOn { Val = "Normal" },
                    new W.StyleParagraphProperties(new W.Indentation { Left = "720" }, new W.ContextualSpacing()))
                { Type = W.StyleValues.Paragraph, StyleId = "ListParagraph" },
                new W.Style(
                    new W.StyleName { Val = "Normal Table" },
                    new W.StyleTableProperties(new W.TableCellMarginDefault(
                        new W.TopMargin { Width = "0", Type = W.TableWidthUnitValues.Dxa },
                        new W.TableCellLeftMargin { Width = 108, Type = W.TableWidthValues.Dxa },
                        new W.BottomMargin { Width = "0", Type = W.TableWidthUnitValues.Dxa },
                        new W.TableCellRightMargin { Width = 108, Type = W.TableWidthValues.Dxa })))
                { Type = W.StyleValues.Table, StyleId = "TableNormal", Default = true },
                new W.Style(
                    new W.StyleName { Val = "Table Grid" },
                    new W.BasedOn { Val = "TableNormal" },
                    new W.StyleParagraphProperties(new W.SpacingBetweenLines { After = "0", Line = "240", LineRule = W.LineSpacingRuleValues.Auto }),
                    new W.StyleTableProperties(new W.TableBorders(
                        new W.TopBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
                        new W.LeftBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
                        new W.BottomBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
                        new W.RightBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
                        new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" },
                        new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4, Space = 0, Color = "auto" })))
                { Type = W.StyleValues.Table, StyleId = "TableGrid" });
            return styles;
        }

        private static W.Style NewHeadingStyle(int level, int halfPoints)
        {
            return new W.Style(
                new W.StyleName { Val = "heading " + level },
                new W.BasedOn { Val = "Normal" },
                new W.NextParagraphStyle { Val = "Normal" },
                new W.PrimaryStyle(),
                new W.StyleParagraphProperties(
                    new W.KeepNext(),
                    new W.SpacingBetweenLines { Before = "240", After = "120" },
                    new W.OutlineLevel { Val = level - 1 }),
                new W.StyleRunProperties(new W.Bold(), new W.FontSize { Val = halfPoints.ToString(CultureInfo.InvariantCulture) }))
            { Type = W.StyleValues.Paragraph, StyleId = "Heading" + level };
        }

        /// <summary>One bullet definition (nine indent levels) and one numbering instance per inserted list.</summary>
        private static W.Numbering NewNumbering(int lists)
        {
            var abstractNum = new W.AbstractNum { AbstractNumberId = 0 };
            abstractNum.AppendChild(new W.MultiLevelType { Val = W.MultiLevelValues.HybridMultilevel });
            for (int level = 0; level < 9; level++)
            {
                abstractNum.AppendChild(new W.Level(
                    new W.StartNumberingValue { Val = 1 },
                    new W.NumberingFormat { Val = W.NumberFormatValues.Bullet },
                    new W.LevelText { Val = level % 2 == 0 ? "\u2022" : "\u25E6" },
                    new W.LevelJustification { Val = W.LevelJustificationValues.Left },
                    new W.PreviousParagraphProperties(new W.Indentation { Left = (720 * (level + 1)).ToString(CultureInfo.InvariantCulture), Hanging = "360" }))
                { LevelIndex = level });
            }
            var numbering = new W.Numbering(abstractNum);
            for (int id = 1; id <= lists; id++)
                numbering.AppendChild(new W.NumberingInstance(new W.AbstractNumId { Val = 0 }) { NumberID = id });
            return numbering;
        }
    }
}

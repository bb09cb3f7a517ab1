/*
 * Extension helpers over the Xceed DocX API. They insert paragraphs and bulleted lists with given
 * formatting, create centred grid tables that fit the window width, and left-align a paragraph
 * with small spacing before and after it.
 */
using System.Collections.Generic;
using Xceed.Words.NET;

namespace ConfigToolCommons
{
    public static class MICSGeneratorEXtMethods
    {
        public static Paragraph InsertParagraph(this DocX docx, string text, Formatting format)
        {
            // The false argument is the track-changes flag.
            return docx.InsertParagraph(text, false, format);
        }

        public static void InsertBulletedList(this DocX docx, IEnumerable<string> textList, Formatting format)
        {
            var list = docx.AddList(null, 0, ListItemType.Bulleted);
            foreach (var text in textList)
            {
                docx.AddListItem(list, text, 0, ListItemType.Bulleted);
            }
            // Only the font family and size of the Formatting are applied; Size.Value throws if no
            // size is set.
            docx.InsertList(list, format.FontFamily, format.Size.Value);
        }

        public static Table AddMyTable(this DocX docx, int rows, int cols)
        {
            var table = docx.AddTable(rows, cols);
            table.Alignment = Alignment.center;
            table.Design = TableDesign.TableGrid;
            table.AutoFit = AutoFit.Window;
            return table;
        }

        public static void SetTableFormat(this Paragraph paragraph)
        {
            paragraph.Alignment = Alignment.left;
            paragraph.SetLineSpacing( LineSpacingType.Before,0.4f);
            paragraph.SetLineSpacing( LineSpacingType.After, 0.4f);
        }
    }
}

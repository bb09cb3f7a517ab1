/*
 * Holds one font family together with its allowed sizes and three flags for whether bold, italic
 * and underscore are available.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYMEMEX.DrameNia.Editor
{
    public class FontOptions
    {
        public string FontFamily;
        public List<int> FontSize;
        public Boolean flgBoldAvailable, flgItalicAvailable, flgUnderscAvailable;

        //---------------------------------------------------------------------------------------//

        public FontOptions(string fontFam, List<int> fontSiz, Boolean flgBold, Boolean flgItalic, Boolean flgUnderscore)
        {
            FontFamily = fontFam;
            // The sizes are copied into a new list, so later changes to the caller's list don't
            // reach FontSize; a null fontSiz throws here.
            FontSize = new List<int>(fontSiz.ToArray());
            flgBoldAvailable = flgBold;
            flgItalicAvailable = flgItalic;
            flgUnderscAvailable = flgUnderscore;
        }
    }
}

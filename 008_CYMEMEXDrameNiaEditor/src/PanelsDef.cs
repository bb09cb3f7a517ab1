/*
 * Shared static settings for panel drawing, covering the font, brushes and opacities, a 5 by 9
 * column and row count, and _minButtons 4 and _maxButtons 150. It also provides a lookup that
 * reads one attribute value from an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;
using System.Windows.Media;

namespace CYMEMEX.DrameNia.Editor
    {
    static public class PanelsDef
        {
        public static Brush _DefForeground = Brushes.White;
        public static Brush _DefEditionForeground = Brushes.Red;
        public static string _FontFam = "Courier";
        public static int _FontSize = 12;

        public static double _opacityEnabled = 1;
        public static double _opacityDisabled = 0.3;
        public static Brush _brushForegroundDisabled = Brushes.White;
        public static Brush _brushBackGroundDrop = Brushes.DarkGray;

        public static int _numColumnsAtPanel = 5;
        public static int _numRowsAtPanel = 9;

        public static int _maxButtons = 150;
        public static int _minButtons = 4;

        public static string GetXmlAttribFromItem(string xmlAttrib, Item relItem)
            {
            // For xmlAttrib "Label" the path is #./Attrib[@id='Label']#; the name is spliced in as
            // given.
            string zPathFormat_Attrib = "#./Attrib[@id='" + xmlAttrib + "']#";
            string str = null;


            if (relItem != null)
                {
                IEnumerable<Cymemex.Common.ICFDataManager.Interfaces.IICFElement> attribs = ZpathOperators.ZPathEvaluate(zPathFormat_Attrib, relItem);
                // A value is returned only when exactly one attribute matches; a null item, no
                // match or several matches all give null.
                if (attribs != null)
                    if (attribs.Count() == 1)
                        str = (((attribs.ElementAt(0) as Attrib).Value).ToString());
                }
            return str;

            }
        }
    }

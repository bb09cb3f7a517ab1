using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using System.IO;
using System.Xml;
using Cymemex.Common.CentralError;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Drawing.Imaging;

/// <summary>
/// This class is used to encapsulate some of Cymemex Methods to convert data to SVG format
/// This is the common for HMI Applications
/// </summary>
namespace Cymemex.Common.ResourceLibrary
{
    // Class used to parse Strings reagarding HMI to/from other formats
    // e.g.convert from/to string
    public static class CYMEMEX_HMI_Parse
    {
        public static bool GetViewBox(string strVal, ref Point dPos, ref Size dSiz)
        {   // str with x y w h
            if (string.IsNullOrEmpty(strVal))
                return false;
            // Commas become spaces. Repeated separators are treated as one, so empty items are
            // dropped before the count check.
            strVal = strVal.Replace(',', ' ');
            char[] arrC = { ' ' };
            string[] items = strVal.Split(arrC, StringSplitOptions.RemoveEmptyEntries);
            double[] values = { 0, 0, 0, 0 };
            if (items.Length != 4)
                return false;
            for (int v = 0; v < 4; v++)
            {
                if (!CYMEMEX_HMI_Parse.GetDouble(items[v], ref values[v]))
                    return false;
            }
            dPos.X = values[0];
            dPos.Y = values[1];
            dSiz.Width = values[2];
            dSiz.Height = values[3];
            return true;
        }
        //-------------------------------------
        public static bool GetDouble(string strVal, ref double dVal)
        {   // Get Double value from string
            if (string.IsNullOrEmpty(strVal))
            {
                return false;
            }
            // Plain numbers and "px" values parse first. A comma is taken as the decimal point, so
            // "1,5" becomes 1.5.
            bool ret = double.TryParse(strVal.Replace("px", "").Replace(",", "."), Constants.defDoubleStyle, Constants.cultureNeutral, out dVal);
            if (!ret)
            {
                // Units are tried in this order, and the first match wins. For example, "2cm"
                // gives 2 / 2.54 × 96 ≈ 75.59 px.
                if (strVal.Contains("pc"))
                {
                    ret = double.TryParse(strVal.Replace("pc", "").Replace(",", "."), Constants.defDoubleStyle, Constants.cultureNeutral, out dVal);
                    dVal = CYMEMEX_HMI_Parse.GetPxFromPc(dVal);
                    return ret;
                }
                if (strVal.Contains("pt"))
                {
                    ret = double.TryParse(strVal.Replace("pt", "").Replace(",", "."), Constants.defDoubleStyle, Constants.cultureNeutral, out dVal);
                    dVal = CYMEMEX_HMI_Parse.GetPxFromPt(dVal);
                    return ret;
                }
                if (strVal.Contains("in"))
                {
                    ret = double.TryParse(strVal.Replace("in", "").Replace(",", "."), Constants.defDoubleStyle, Constants.cultureNeutral, out dVal);
                    dVal = CYMEMEX_HMI_Parse.GetPxFromInch(dVal);
                    return ret;
                }
                if (strVal.Contains("cm"))
                {
                    ret = double.TryParse(strVal.Replace("cm", "").Replace(",", "."), Constants.defDoubleStyle, Constants.cultureNeutral, out dVal);
                    dVal = CYMEMEX_HMI_Parse.GetPxFromCm(dVal);
                    return ret;
                }
                if (strVal.Contains("mm"))
                {
                    ret = double.TryParse(strVal.Replace("mm", "").Replace(",", "."), Constants.defDoubleStyle, Constants.cultureNeutral, out dVal);
                    dVal = CYMEMEX_HMI_Parse.GetPxFromMm(dVal);
                    return ret;
                }
                // Unknown units are logged and return false, and dVal holds the failed parse
                // result.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                    "GetDouble - error parsing value <" + strVal + "> to double");

            }
            return ret;
        }
        //------------------------------------------------------------
        // Convert to Pixel (PX) Pica (pc) to use in SVG format
        public static double GetPxFromPc(double pc)
        {   // Pica= 12 Points || Point =1/72 inch || So 1 pica=1/6 inch h=12*(1/72)=1/6 Inch 
            // And SVG Resolution for Screen is 96 pixels/Inch
            double px = 12 * pc * Constants.defaultDPI / 72;
            // For example, 1 pc = 12 × 96 / 72 = 16 px.
            return (px);
        }
        //------------------------------------------------------------
        // Convert To Pixel (PX) Point (pt) to use in SVG format
        public static double GetPxFromPt(double pt)
        {   // Point h=1/72 inch;; And SVG Resolution for Screen is 96 pixels/Inch
            pt = pt * Constants.defaultDPI / 72;
            return (pt);
        }
        //------------------------------------------------------------
        // Convert from INCH (in) to use in SVG format
        public static double GetPxFromInch(double inch)
        {   // As SVG default DPI is 96 simple multiply
            return (inch * Constants.defaultDPI);
        }
        //------------------------------------------------------------
        // Convert from Centimeters (cm) to use in SVG format
        public static double GetPxFromCm(double cm)
        {   // Inch=2.54 cm and DPI is 96 to calculate pixels
            return ((cm / 2.54) * Constants.defaultDPI);
        }
        //------------------------------------------------------------
        // Convert from Millimeters (mm) to use in SVG format
        public static double GetPxFromMm(double mm)
        {   // Inch=25.4 mm and DPI is 96 to calculate pixels
            return ((mm / 25.4) * Constants.defaultDPI);
        }
        //--------------

        // Convert SVG value to string to write it on ID/ICD documents
        //-----------------------
        // Get Double @ as String with NumDec decimals if param not set no Cut
        //-----------------------
        public static string GetDoubleAsString(double dVal, int NumDec = -1)
        {
            string strVal = null;
            try
            {
                if (NumDec >= 0)
                {
                    string strFmt = "0.";
                    for (int i = 0; i < NumDec; i++)
                    {
                        strFmt += "#";
                    }
                    // The "0.#" format drops trailing zeros, so the output has at most NumDec
                    // decimals.
                    strVal = ((dVal).ToString(strFmt, Constants.cultureNeutral));
                }
                else
                {
                    strVal = (dVal).ToString(Constants.cultureNeutral);
                }
            }
            catch { }
            // Returns null if formatting throws.
            return strVal;
        }
        //-----------------------
        public static bool GetInt(string strVal, ref int intVal)
        {   // Get int value from string
            if (string.IsNullOrEmpty(strVal))
                return false;
            // Uses the current culture.
            return int.TryParse(strVal, out intVal);
        }
        //------------------Path-------------------------------------

        // Parse PathGeometry from file
        public static PathGeometry DecodePathFromString(string dataPath)
        {   // Parsers  <Canvas.Data> path string and return a PathGeometry
            PathGeometry PG = new PathGeometry();
            PathFigureCollection pfc = new PathFigureCollection();
            PathFigureCollectionConverter pathFigureCollectionConverter = new PathFigureCollectionConverter();
            // Throws on malformed path data, because there is no catch here.
            foreach (PathFigure figure in ((PathFigureCollection)pathFigureCollectionConverter.ConvertFromString(dataPath)))
            {
                PG.Figures.Add(figure);
            }
            return PG;
        }

        //---------------------------------------------------------
        // Extract value from XMLText
        public static string GetVal(XmlReader tr, string attrName)
        {
            string strVal = tr.GetAttribute(attrName);
            // A missing attribute comes back as "" and never as null.
            if (string.IsNullOrEmpty(strVal))
                return "";
            return strVal;
        }
        //---------------
        public static bool GetBrush(string strColor, ref Brush brushColor)
        {   // Parse Brush, if error return false
            if (string.IsNullOrEmpty(strColor))
            {
                return false;
            }
            try
            {
                // Any conversion exception is turned into false, and brushColor is left unchanged.
                brushColor = CYMEMEX_HMI_Converters.GetBrushFromString(strColor);

            }
            catch
            {
                return false;
            }
            return (true);

        }

    }
}

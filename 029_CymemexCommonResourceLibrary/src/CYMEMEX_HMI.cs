/*
 * Parses and builds SVG transform attribute text and helps place and measure text for HMI drawing.
 * GetScaleFromTransform reads one axis from a "scale(...)" entry, and its ref overload calls it
 * once per axis. SetScale2Transform builds a new "scale(...)" entry and appends it through
 * UpdateTransformAtt. Translate and matrix entries are parsed by hand, and each number goes
 * through CYMEMEX_HMI_Parse.GetDouble. No state is kept between calls. Parse problems are logged
 * to CentralConsoleAndErrorManager or swallowed, and the methods fall back to neutral values (1
 * for scale, 0 for offsets, false for matrix).
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using Cymemex.Common.Infrastructure.Services;

/// <summary>
/// This class is used to encapsulate some of Cymemex Methods to convert data to SVG format
/// This is the common for HMI Applications
/// </summary>
namespace Cymemex.Common.ResourceLibrary 
{
    /// <summary>
    /// Stateless helpers only; every member is static and works solely on its arguments.
    /// </summary>
    public static class CYMEMEX_HMI
    {
        //------------------------------------------------------------
        //--------- ROUTINES TO GET / UPDATE SCALE
        //------------------------------------------------------------
        public static double GetScaleFromTransform(string str2conv, Constants.Coordenates pet)
        {
            #region GetScaleFromTransform - Process RectTrans
            const string strToSearch = "scale";
            // A missing transform means no scaling, so the neutral factor 1 is returned rather
            // than 0.
            if (string.IsNullOrEmpty(str2conv))
                return 1;
            try
            {
                // Without "scale" anywhere, control falls through to the final return of 1.
                if (str2conv.Contains(strToSearch))
                {
                    string[] parts;
                    double dim = 0;
                    char[] array = new char[] { ' ', ',', '(', ')' };
                    // Only the first occurrence of "scale" is read, so a second scale entry later
                    // in the same string is ignored.
                    int idI = str2conv.IndexOf(strToSearch);
                    // Points just past the first "(" after "scale". For example, in "scale(2, 3)"
                    // parts becomes ["2","3"]: only the text up to ")" is split, and repeated
                    // separators count as one.
                    int idxChar = 1 + idI + strToSearch.Length + str2conv.Substring(idI + strToSearch.Length).IndexOf('(');

                    // Split(')')[0] keeps only the text before the first closing bracket, so later
                    // transform entries cannot leak into parts.
                    parts = str2conv.Substring(idxChar).Split(')')[0].Split(array, StringSplitOptions.RemoveEmptyEntries);
                    switch (pet)
                    {
                        case Constants.Coordenates.x:
                        // The first number serves both x and any, since "scale(2, 3)" gives 2 for
                        // both.
                        case Constants.Coordenates.any:
                            {
                                // If the first item is not a number, the break leads to the return
                                // of 1 with nothing logged.
                                if (double.TryParse(parts[0], Constants.defDoubleStyle, Constants.formatNeutral, out dim))
                                    return dim;
                            }
                            break;
                        case Constants.Coordenates.y:
                            {
                                // SVG "scale(s)" means the same factor on both axes, so y falls
                                // back to the first value: "scale(2)" gives parts ["2"] and y = 2.
                                if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[1]))
                                {
                                    if (double.TryParse(parts[1], Constants.defDoubleStyle, Constants.formatNeutral, out dim))
                                        return dim;
                                }
                                else if (double.TryParse(parts[0], Constants.defDoubleStyle, Constants.formatNeutral, out dim))
                                    return dim;

                                // Reached only when neither candidate value parsed.
                                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                                    "GetScaleFromTransform error converting format <" + str2conv + "> " + pet.ToString());
                            }
                            break;
                        default:
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT,
                                "GetScaleFromTransform unhandled option <" + pet.ToString() + "> ");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                        CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION,
                        "GetScaleFromTransform Exception <" + ex.Message + "> ");
                // For example, "scale()" leaves parts empty, so parts[0] throws and the caller
                // still gets 1.
                return 1; // In case of exception return 1 to avoid problems
            }
            return (1);
            #endregion
        }

        public static void GetScaleFromTransform(string str2conv, ref double scaleX, ref double scaleY)
        {
#region GetScaleFromTransform - Process RectTrans
            // Both axes are reset first, so a string without scale always yields the identity 1,
            // 1.
            scaleX = scaleY = 1;
            if (string.IsNullOrEmpty(str2conv))
                return;
            if (!str2conv.Contains("scale"))
                return;
            double tmp;
            tmp = CYMEMEX_HMI.GetScaleFromTransform(str2conv, Constants.Coordenates.x);
            // A parsed 0 would collapse the shape, so it is ignored and the axis keeps 1.
            if (tmp != 0)
                scaleX = tmp;
            tmp=CYMEMEX_HMI.GetScaleFromTransform(str2conv, Constants.Coordenates.y);
            if (tmp != 0)
                scaleY = tmp;
            return;
#endregion
        }

        //-------------------------------------------------------
        public static void SetScale2Transform(ref string str2conv, double scaleX, double scaleY)
        {
            // A zero factor is not written, which mirrors how the reader above drops zeros.
            if (scaleX == 0 || scaleY == 0)
                return;
            // The identity scale adds nothing, so the transform text stays unchanged.
            if (scaleX == 1 && scaleY ==1 )
                return;

            string newTxt = "scale(";
            newTxt += CYMEMEX_HMI_Parse.GetDoubleAsString(scaleX);
            // Equal factors are written in the short form: 2, 2 gives "scale(2)", while 2, 3 gives
            // "scale(2,3)". GetDoubleAsString uses the neutral culture, so the decimal mark is
            // always ".".
            if (scaleX != scaleY)
                newTxt += "," + CYMEMEX_HMI_Parse.GetDoubleAsString(scaleY);
            newTxt += ")";
            // The entry is appended, not substituted, so any scale already in the string stays in
            // front of it.
            CYMEMEX_HMI.UpdateTransformAtt(ref str2conv, newTxt);
        }
        //-------------------------------------------------------
        public static void UpdateTransformAtt(ref string transform, string newTxt)
        {
            // An empty new entry leaves the transform untouched.
            if (string.IsNullOrEmpty(newTxt))
                return;
            if (string.IsNullOrEmpty(transform))
            {
                transform = newTxt;
                return;
            }
            // Entries are space separated: "translate(5,5)" plus "scale(2)" gives "translate(5,5)
            // scale(2)".
            transform += " " + newTxt;
        }

        //## TRANSLATE
        public static void GetTranslateTransform(string str2conv, ref double offsetX, ref double offsetY)
        {
            #region GetTranslateTransform - Process RectTrans
            // str2conv must not be null here, because Contains would throw.
            if (str2conv.Contains("translate"))
            {
                System.Windows.Point point = GetTranslateTransform(str2conv);
                // The offsets are only overwritten when nonzero, so a parsed 0 (or a failed parse)
                // keeps the caller's values.
                if (point.X != 0)
                    offsetX = point.X;
                if (point.Y != 0)
                    offsetY = point.Y;
            }
            #endregion
        }
        public static System.Windows.Point GetTranslateTransform(string str2conv)
        {
            // (0,0) is the result whenever the text cannot be parsed.
            System.Windows.Point point = new System.Windows.Point(0, 0);
            try
            {   // Get Offset from ""
                double val=0;
                string strDsc = str2conv;
                // Index
                int index = strDsc.IndexOf("translate") + "translate".Length;
                string StrRemove = strDsc.Substring(index);
                int startBrackets = 1 + StrRemove.IndexOf("(");
                int endBrackets = StrRemove.IndexOf(")");
                // Example: for "translate(10,20)", StrRemove is "(10,20)", startBrackets is 1,
                // endBrackets is 6 and subpath is "10,20".
                string subpath = StrRemove.Substring(startBrackets, endBrackets - startBrackets);
                // Only comma-separated pairs are read. "translate(10 20)" or "translate(10)" make
                // commaIndex -1, so Substring throws and the catch returns (0,0).
                int commaIndex = subpath.IndexOf(",");
                CYMEMEX_HMI_Parse.GetDouble(subpath.Substring(0, commaIndex), ref val);
                point.X = val;
                CYMEMEX_HMI_Parse.GetDouble(subpath.Substring(commaIndex + 1), ref val);
                point.Y = val;
            }
            catch
            {
                point.X = point.Y = 0;
            }
            return point;

        }
        // Returns True if matrix is Returned (means that is not a matrix with free rotation ( cos sin
        public static bool GetMatrixTransform(string str2conv, 
            ref double offsetX, ref double offsetY, 
            ref double scaleX, ref double scaleY, ref double rot,
            ref MatrixTransform mt)
        {
#region GetMatrixTransform - Process RectTrans
            // Null or empty text returns false and leaves every ref argument untouched.
            if (string.IsNullOrEmpty(str2conv))
                return(false);
            if (str2conv.Contains("matrix"))
            {
                try
                {   // Get Offset from ""
                    string strDsc = str2conv;
                    // Index
                    int index = strDsc.IndexOf("matrix") + "matrix".Length;
                    string StrRemove = strDsc.Substring(index);
                    int startBrackets = 1 + StrRemove.IndexOf("(");
                    int endBrackets = StrRemove.IndexOf(")");
                    // Splits on both spaces and commas. A mix such as "1, 0" counts as one separator.
                    string[] items = StrRemove.Substring(startBrackets, endBrackets - startBrackets).ToString().Split(" ,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    // Anything other than exactly six numbers is rejected before any ref argument
                    // changes.
                    if (items.Length != 6)
                        return (false);
                    double[] val = new double[6];
                    for (int i = 0; i < 6; i++)
                    {
                        if (!CYMEMEX_HMI_Parse.GetDouble(items[i], ref val[i]))
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(
                                CentralConsoleAndErrorManager.ErrorType.ERROR, 
                                CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, 
                                "GetMatrixTransform - error parsing value <"+items[i]+"> to double");
                            return(false); // error
                        }
                        // Remove double value rounding excesive 
                        if (System.Math.Abs(val[i])<0.01)
                            val[i]=0;
                    }
 
                    
                    // Special cases matrix all transaltion Rotation = 1 0 0 1
                    if (val[0] == 1 && val[1] == 0 && val[2] == 0 && val[3] == 1)
                    {
                        // Only the offsets are set here; the scale refs are left as the caller
                        // passed them.
                        offsetX = val[4];
                        offsetY = val[5];
                        return(true);// matrix(1 0 0 1 tx ty) means (translation with tx and ty).
                    }
                    // Scale
                    if (val[1] == 0 && val[2] == 0 && val[4] == 0 && val[5] == 0)
                    {
                        scaleX = val[0];
                        scaleY = val[3];
                        return(true);
                    }
                    // Handle case for X / Y Scaling with driven values in X/Y 
                    if (val[1] == 0 && val[2] == 0)
                    {
                        scaleX = val[0];
                        scaleY = val[3];
                        offsetX = val[4];
                        offsetY = val[5];
                        return (true);
                    }
                    // Handle Rotation with sin/cos
                    if (System.Math.Abs(val[0]) <= 1 && System.Math.Abs(val[1]) <= 1 && System.Math.Abs(val[2]) <= 1 && System.Math.Abs(val[3]) <= 1 &&
                        val[0] == val[3] && val[1] == -val[2] &&
                        val[4] == 0 && val[5] == 0)
                    {
                        // Rotation
                        rot = System.Math.Acos(val[0]);
                        if (System.Math.Asin(val[1]) < 0)
                            rot = -rot;
                        // rot is filled although the result is false, so callers must read rot
                        // even on false.
                        return(false);
                    }
                    // Handle not processed cases
                    if (mt != null)
                        mt = new System.Windows.Media.MatrixTransform(val[0], val[1], val[2], val[3], val[4], val[5]);
                }
                catch
                {
                }
            }
            // General matrices, parse exceptions and missing "matrix" all end here with false.
            return(false);
            #endregion
        }
        //------------------------------------------------------------
        // As Matrix Transform is difficult to manage use TranslateTransform for this case
        public static void SetTranslateTransform(ref string transformStr, double posX, double posY)
        {
            // The whole transform is replaced by the template, not appended, with its $TX# and
            // $TY# markers filled in.
            string auxTransform = Constants.TransformTranslateWT;
            // ToString uses the current culture, so a decimal comma is turned into the "." SVG
            // expects: 1,5 becomes "1.5".
            auxTransform = auxTransform.Replace("$TX#", posX.ToString().Replace(",", "."));
            auxTransform = auxTransform.Replace("$TY#", posY.ToString().Replace(",", "."));
            transformStr = auxTransform;
        }
        //------------------------------------------------------------
        // Useful for offset and scale to update strings in transform or x/y elements
        public static void UpdateOffsetAtStrings(ref string x, ref string y, System.Windows.Point offset)
        {
#region UpdateOffsetAtStrings
            double dx = 0, dy = 0;
            // Both strings must parse or neither is changed. Units are dropped and results keep at
            // most two decimals: x = "10px" with offset.X = 2.5 becomes "12.5".
            if (CYMEMEX_HMI_Parse.GetDouble(x, ref dx) && CYMEMEX_HMI_Parse.GetDouble(y, ref dy))
            {
                x = CYMEMEX_HMI_Parse.GetDoubleAsString(dx + offset.X, 2);
                y = CYMEMEX_HMI_Parse.GetDoubleAsString(dy + offset.Y, 2);
            }
#endregion
        }
        //---------------------------------------------------------------------------
        public static void UpdateTextWithValue(ref string orgText, string newText)
        {   // Update string adding new text, Empty or space in between
            // Same joining rule as UpdateTransformAtt: empty new text is ignored, and otherwise
            // entries are separated by one space.
            if (string.IsNullOrEmpty(newText))
                return;
            if (string.IsNullOrEmpty(orgText))
            {
                orgText = newText;
                return;
            }
            orgText += " " + newText;
        }
        //---------------------------------------------------------------------------

        public static Constants.PageSubType GetPageSubtype(string PageSubtype)
        {
            #region GetPageSubtype

            // Matching ignores case, so "panel" also works. Null or any other text falls through
            // to tipo_Unknown.
            if (string.Compare(PageSubtype, "Panel", true) == 0)
                return Constants.PageSubType.tipo_Panel;
            if (string.Compare(PageSubtype, "Leds", true) == 0)
                return Constants.PageSubType.tipo_Leds;
            if (string.Compare(PageSubtype, "SLD", true) == 0)
                return Constants.PageSubType.tipo_SLD;
            if (string.Compare(PageSubtype, "Position", true) == 0)
                return Constants.PageSubType.tipo_Position;
            if (string.Compare(PageSubtype, "Sipco", true) == 0)
                return Constants.PageSubType.tipo_Sipco;
            if (string.Compare(PageSubtype, "Comms", true) == 0)
                return Constants.PageSubType.tipo_Comms;
            if (string.Compare(PageSubtype, "Generic", true) == 0)
                return Constants.PageSubType.tipo_Generic;
            return Constants.PageSubType.tipo_Unknown;
            #endregion
        }
        //---------------------------------------------------------------------------

        #region falta
        public static double GetYSVGFromText(FontFamily fontFamily, double FontSize, double text_y)
        {
            // GetYTextFromSVG reverses this: text_y 10, FontSize 12 and Baseline 0.9 give 21.1,
            // and 21.1 maps back to 10.
            return (text_y + FontSize - fontFamily.Baseline);
        }
        //--------------------------------------------
        public static double GetYTextFromSVG(FontFamily fontFamily, double FontSize, double  svg_y)
        {
            // Rounded to two decimals, so a round trip through GetYSVGFromText may differ in the
            // third decimal.
            return (Math.Round(svg_y - FontSize + fontFamily.Baseline, 2));
        }

        //--------------------------------------------
        // Reads displayed Size as string with SVG
        public static Size GetTextSize(string Text, string FontFamily, double FontSize, Brush Foreground)
        {
            // A null text is measured as an empty string rather than passed to FormattedText.
            if (Text == null)
                Text = string.Empty;

            // The typeface is built from the family name only; the current culture and
            // left-to-right flow are fixed for every measurement.
            FormattedText formattedText = new FormattedText(Text,
                                                            System.Globalization.CultureInfo.CurrentCulture,
                                                            System.Windows.FlowDirection.LeftToRight,
                                                            new Typeface(FontFamily.ToString()),
                                                            FontSize, Foreground);
            return new Size(formattedText.Width, formattedText.Height);
        }
        #endregion
    }
}

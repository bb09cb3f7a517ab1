using System;
using System.Windows;
using System.Windows.Media;

using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.ResourceLibrary
{
    public static class CYMEMEX_HMI_Converters
    {
        private const float UNIFDEF_LINESWIDTH = 3f;
        private const float UNIFDEF_BARSWIDTH = 4f;
        private const float UNIFDEF_OFFSETMARCOLINES = 1f;
        private const float UNIFDEF_OFFSETMARCOOBJECTSX = 3f;
        private const float UNIFDEF_OFFSETMARCOOBJECTSY = 3f;
        private const float UNIFDEF_OFFSETETIQUETAUNIFX = 3f;
        private const float UNIFDEF_OFFSETETIQUETAUNIFY = 11.5f;
        private const float UNIFDEF_OFFSETETIQUETAPOSIX = 3f;
        private const float UNIFDEF_OFFSETETIQUETAPOSIY = 16f;
        private const float UNIFDEF_FONTSIZEETIQUETA = 11f;

        public static string StringColor2StringSVG(string str2Conv)
        {
            string returnValue = null;

            if (String.IsNullOrEmpty(str2Conv))
                return null;

            try
            {
                // Surrounding quotes and whitespace are stripped before the length check, so
                // "'FF0000'" is treated as the 6-character RGB case.
                str2Conv = str2Conv.Trim(new Char[] { '\n', ' ', '\t', '\r', '\'' });
                int len = str2Conv.Length;

                switch (len)
                {
                    // Only "none" is accepted at length 4, case-insensitively. Any other
                    // 4-character value returns null without logging.
                    case 4:
                        if (String.Compare("none", str2Conv, true) == 0)
                        {
                            returnValue = str2Conv;
                        }
                        break;

                    case 6: // RGB
                        returnValue = "#" + str2Conv;
                        break;

                    case 7:
                        // Any 7-character value is passed through as-is. Its first character is
                        // not checked to be '#'.
                        returnValue = str2Conv;    // Already with '#'
                        break;


                    case 9: // ARGB
                        // For "#AARRGGBB", a zero alpha maps to the no-colour tag. Otherwise the
                        // alpha digits are dropped: "#80FF0000" becomes "#FF0000", so partial
                        // transparency is lost.
                        if (str2Conv.Substring(1, 2) == "00")
                        {
                            returnValue = Constants.TagNoColor;
                        }
                        else
                        {
                            returnValue = "#" + str2Conv.ToString().Substring(3);  // remove alpha
                        }
                        break;

                    default:
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                            CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "StringColor2StringSVG: unhandled length <" + str2Conv.Length.ToString() + "> for <" + str2Conv + ">");
                        break;

                }
            }
            catch
            {
                return null;
            }

            return returnValue;
        }

        public static bool IsTransparent(string str2Test)
        {
            if (String.IsNullOrEmpty(str2Test))
                return true;

            str2Test = str2Test.Trim(new Char[] { '\n', ' ', '\t', '\r' });

            // All comparisons are case-insensitive. Besides the tags, only fully transparent white
            // is recognised. "#00000000" is not treated as transparent here.
            if (String.Compare(str2Test, Constants.TagNoColor, true) == 0 ||
                String.Compare(str2Test, Constants.TagNoColorWithPrefix, true) == 0 ||
                String.Compare(str2Test, "transparent", true) == 0 ||
                String.Compare(str2Test, "00FFFFFF", true) == 0 ||
                String.Compare(str2Test, "#00FFFFFF", true) == 0)
            {
                return true;
            }

            return false;
        }

        public static bool IsNone(string str2Test)
        {
            // Unlike IsTransparent, an empty input is not "none".
            if (String.IsNullOrEmpty(str2Test))
                return false;

            str2Test = str2Test.Trim(new Char[] { '\n', ' ', '\t', '\r' });

            if (String.Compare(str2Test, Constants.TagNoColor, true) == 0 ||
                String.Compare(str2Test, Constants.TagNoColorWithPrefix, true) == 0)
            {
                return true;
            }

            return false;
        }

        public static SolidColorBrush GetBrushFromString(string str2Conv)
        {
            if (String.IsNullOrEmpty(str2Conv))
                return null;

            // Eliminar basuras
            str2Conv = str2Conv.Trim(new Char[] { '\n', ' ', '\t', '\r' });

            SolidColorBrush br = new SolidColorBrush();


            // Caso particular Transparent
            if ((String.Compare(str2Conv, Constants.TagNoColor, true) == 0) || (String.Compare(str2Conv, Constants.TagNoColorWithPrefix, true) == 0))
            {
                br.Color = Colors.Transparent;  // Asignar explícitamente un objeto con el "color negro transparente"
                return br;    // Devolver el objeto correspondiente a Colors.Transparent, que internamente es un SolidColorBrush con .Color = "#00000000"
            }

            try
            {
                BrushConverter bc = new BrushConverter();
                SolidColorBrush brush = null;

                 // Named colours and "#..." forms are tried first. Only when that fails is a bare
                 // hex string retried with '#' prepended.
                 if (bc.IsValid(str2Conv))
                {
                    brush = (bc.ConvertFromString(str2Conv)) as SolidColorBrush;
                    return brush;
                }
                else
                {
                    // Si no tiene la "#" delante, añadir la "#" delante
                    if (!str2Conv.StartsWith("#"))
                    {
                        string str2ConvConPrefijo = "#" + str2Conv;
                        if (bc.IsValid(str2ConvConPrefijo))
                        {
                            brush = (bc.ConvertFromString(str2ConvConPrefijo)) as SolidColorBrush;
                            return brush;
                        }
                    }
                }

                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetBrushFromString: invalid value <" + str2Conv + "> in conversion");
                // brush is still null at this point, so invalid input returns null. The
                // transparent br is returned only after an exception.
                return brush;
            }
            catch
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetBrushFromString: invalid value <" + str2Conv + "> in conversion (exception)");
            }

            return br;
        }

        public static string GetStringFromBrush(System.Windows.Media.Brush brushColor, bool flgSVGVers)
        {

            // This is a reference comparison. Only the shared Brushes.Transparent instance
            // matches, not a new brush with a transparent colour.
            if (brushColor == Brushes.Transparent)
                return Constants.TagNoColor;

            BrushConverter bc = new BrushConverter();
            string str = bc.ConvertToString(brushColor);

            if (flgSVGVers && !String.IsNullOrEmpty(str))
                return (str.Substring(0, 1) + str.Substring(3));   // Remove alpha

            return (str);
        }

        public static string GetColorStringFromString(string color, bool flgSVGVers)
        {
            // A value already starting with '#' is returned without normalising or removing alpha,
            // even when flgSVGVers is set. A null color throws NullReferenceException.
            if (color.IndexOf('#') == 0)
            {
                return color;
            }

            return GetStringFromBrush(GetBrushFromString(color), flgSVGVers);
        }

        #region Funciones de estilo parámetrico (en Ellipse)

        public static void ConvertEllipseFromSVG2WPF(
            double cxSVG, double cySVG, double rxSVG, double rySVG, double strokeSVG, // Entrada en coordenadas SVG
            ref double xWPF, ref double yWPF, ref double widthWPF, ref double heightWPF, ref double strokeWPF)  // Salida en coordenadas WPF
        {
            widthWPF = 2 * rxSVG + strokeSVG;
            heightWPF = 2 * rySVG + strokeSVG;
            strokeWPF = strokeSVG;
            // SVG strokes straddle the outline, so the WPF box grows by half a stroke on each
            // side. Example: cx 50, rx 20, stroke 4 gives x = 28 and width = 44.
            xWPF = cxSVG - rxSVG - strokeSVG / 2;
            yWPF = cySVG - rySVG - strokeSVG / 2;
        }

        public static void ConvertEllipseFromWPF2SVG(
            double xWPF, double yWPF, double widthWPF, double heightWPF, double strokeWPF,  // Entrada en coordenadas WPF
            ref double cxSVG, ref double cySVG, ref double rxSVG, ref double rySVG, ref double strokeSVG)  // Salida en coordenadas SVG
        {
            // This is the inverse of ConvertEllipseFromSVG2WPF. The stroke is removed from the
            // size, but the centre is just the middle of the box. Example: x 28, width 44, stroke
            // 4 gives rx 20 and cx 50.
            rxSVG = (widthWPF - strokeWPF) / 2;
            rySVG = (heightWPF - strokeWPF) / 2;
            strokeSVG = strokeWPF;
            cxSVG = xWPF + widthWPF / 2;
            cySVG = yWPF + heightWPF / 2;
        }

        /// <summary>
        /// Obtener las coordenadas (x,y) de los márgenes izquierdo y superior del elemento
        /// a partir de su posición SVG. Solo lo usamos internamente desde el tracer
        /// para indicar una posición en píxeles respecto a la cual situar un cartel.
        /// </summary>
        /// <param name="cxSVG">Coordenada central en eje x (SVG)</param>
        /// <param name="cySVG">Coordenada central en eje y (SVG)</param>
        /// <param name="rxSVG">Semieje x (SVG)</param>
        /// <param name="rySVG">Semieje y (SVG)</param>
        /// <param name="posX">Coordenada que indica el margen izquierdo del elemento en el visor</param>
        /// <param name="posY">Coordenada que indica el margen superior del elemento en el visor</param>
        public static void GetEllipsePositionFromSVG(
            string cxSVG, string cySVG, string rxSVG, string rySVG,  // Entrada en SVG
            ref double posX, ref double posY)  // Salida en coordenadas WPF
        {
            // Convertir datos de entrada a double
            double dCxSVG = 1, dCySVG = 1, dRxSVG = 1, dRySVG = 1;

            if (!CYMEMEX_HMI_Parse.GetDouble(cxSVG, ref dCxSVG)) dCxSVG = 100;
            if (!CYMEMEX_HMI_Parse.GetDouble(cySVG, ref dCySVG)) dCySVG = 100;
            if (!CYMEMEX_HMI_Parse.GetDouble(rxSVG, ref dRxSVG)) dRxSVG = 100;
            if (!CYMEMEX_HMI_Parse.GetDouble(rySVG, ref dRySVG)) dRySVG = 100;

            // This subtracts twice the semi-axis rather than one, so the result lands one radius
            // left of and above the bounding box. Any of the four inputs that fails to parse falls
            // back to 100.
            posX = dCxSVG - 2 * dRxSVG;
            posY = dCySVG - 2 * dRySVG;
        }


        public static void ConvertEllipseFromConsole2SVG(
            double x, double y, double width, double height, double strokeWidth,  // Entrada en coordenadas WPF
            ref string cxSVG, ref string cySVG, ref string rxSVG, ref string rySVG, ref string strokeSVG)  // Salida en coordenadas SVG
        {
            // On a zero stroke the method returns without assigning, so the ref outputs keep
            // whatever the caller passed in.
            if (strokeWidth == 0)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "ConvertEllipseFromConsole2SVG: strokeWidth cannot be 0");
                return;
            }

            double halfStroke = strokeWidth / 2;

            cxSVG = CYMEMEX_HMI_Parse.GetDoubleAsString(x + width / 2, 2);
            cySVG = CYMEMEX_HMI_Parse.GetDoubleAsString(y + height / 2, 2);
            // The expression 2 * halfStroke equals strokeWidth. The radius excludes the full
            // stroke, matching ConvertEllipseFromWPF2SVG.
            rxSVG = CYMEMEX_HMI_Parse.GetDoubleAsString((width - 2 * halfStroke) / 2, 2);
            rySVG = CYMEMEX_HMI_Parse.GetDoubleAsString((height - 2 * halfStroke) / 2, 2);
            strokeSVG = CYMEMEX_HMI_Parse.GetDoubleAsString(strokeWidth, 2);
        }

        public static void ConvertEllipseFromSVG2Console(
            string stCxSVG, string stCySVG, string stRxSVG, string stRySVG, string stStrokeSVG,  // Entrada en coordenadas SVG
            ref double x, ref double y, ref double width, ref double height, ref double strokeWidth)  // Salida en coordenadas WPF
        {
            double strokeSVG = 0, cxSVG = 0, cySVG = 0, rxSVG = 0, rySVG = 0;

            // Evaluation short-circuits on the first failed parse. Values parsed before it have
            // only been written to locals, so the ref outputs stay untouched on every error
            // return.
            if (!CYMEMEX_HMI_Parse.GetDouble(stStrokeSVG, ref strokeSVG) ||
                !CYMEMEX_HMI_Parse.GetDouble(stCxSVG, ref cxSVG) ||
                !CYMEMEX_HMI_Parse.GetDouble(stCySVG, ref cySVG) ||
                !CYMEMEX_HMI_Parse.GetDouble(stRxSVG, ref rxSVG) ||
                !CYMEMEX_HMI_Parse.GetDouble(stRySVG, ref rySVG)
                )
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "ConvertEllipseFromConsole2SVG: error parsing data");
                return;
            }

            if (strokeSVG == 0)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "ConvertEllipseFromConsole2SVG: strokeWidth cannot be 0");
                return;
            }

            double halfStroke = strokeSVG / 2;

            x = cxSVG - rxSVG - halfStroke;
            y = cySVG - rySVG - halfStroke;
            width = 2 * rxSVG + 2 * halfStroke;
            height = 2 * rySVG + 2 * halfStroke;
            strokeWidth = strokeSVG;
        }

        #endregion

        #region Funciones de estilo parámetrico (en Rectangle)

        public static void ConvertRectangleFromSVG2WPF(
            double xSVG, double ySVG, double widthSVG, double heightSVG, double strokeSVG,  // Entrada en coordenadas SVG
            ref double xWPF, ref double yWPF, ref double widthWPF, ref double heightWPF, ref double strokeWPF)  // Salida en coordenadas WPF
        {
            // This uses the same half-stroke expansion as ellipses. Example: x 10, width 100,
            // stroke 2 gives a WPF x of 9 and a width of 102.
            xWPF = xSVG - strokeSVG / 2;
            yWPF = ySVG - strokeSVG / 2;
            widthWPF = widthSVG + strokeSVG; 
            heightWPF = heightSVG + strokeSVG;
            strokeWPF = strokeSVG;
        }

        public static void ConvertRectangleFromWPF2SVG(
            double xWPF, double yWPF, double widthWPF, double heightWPF, double strokeWPF,  // Entrada en coordenadas WPF
            ref double xSVG, ref double ySVG, ref double widthSVG, ref double heightSVG, ref double strokeSVG)  // Salida en coordenadas SVG
        {
            xSVG = xWPF + strokeWPF / 2;
            ySVG = yWPF + strokeWPF / 2;
            widthSVG = widthWPF - strokeWPF;
            heightSVG = heightWPF - strokeWPF;
            strokeSVG = strokeWPF;
        }

        public static void ConvertRectangleFromConsole2SVG(
            double x, double y, double width, double height, double strokeWidth,  // Entrada en coordenadas WPF
            ref string xSVG, ref string ySVG, ref string widthSVG, ref string heightSVG, ref string strokeSVG)  // Salida en coordenadas SVG
        {
            double halfStroke = strokeWidth / 2;

            // The "0.##" format keeps at most two decimals. Replacing "," with "." makes a
            // comma-decimal culture still emit an SVG-style decimal point, but thousands
            // separators are not produced by this format.
            xSVG = (x + halfStroke).ToString("0.##").Replace(",", ".");
            ySVG = (y + halfStroke).ToString("0.##").Replace(",", ".");

            ConvertRectangleSizeFromConsole2SVG(width, height, strokeWidth, ref widthSVG, ref heightSVG);
            
            strokeSVG = strokeWidth.ToString("0.##").Replace(",", ".");
        }

        /// <summary>
        /// Calcular valores de salida en SVG a partir de información de dibujar en la Consola.
        /// </summary>
        /// <param name="width">Ancho del rectángulo</param>
        /// <param name="height">Alto del rectángulo</param>
        /// <param name="strokeWidth">Ancho del borde</param>
        /// <param name="widthSVG">Ancho salida como cadena</param>
        /// <param name="heightSVG">Alto salida como cadena</param>
        public static void ConvertRectangleSizeFromConsole2SVG(
            double width, double height, double strokeWidth,  // Entrada en coordenadas WPF
            ref string widthSVG, ref string heightSVG)  // Salida en coordenadas SVG
        {
            widthSVG = (width - strokeWidth).ToString("0.##").Replace(",", "."); // No pueden existir puntos tras las comas flotantes en SVG Visor
            heightSVG = (height - strokeWidth).ToString("0.##").Replace(",", "."); // No pueden existir puntos tras las comas flotantes en SVG Visor
        }

        public static void ConvertRectangleFromSVG2Console(
            string xSVG, string ySVG, string widthSVG, string heightSVG, string strokeSVG,  // Entrada en coordenadas SVG
            ref double x, ref double y, ref double width, ref double height, ref double strokeWidth, double maxWidth, double maxHeight)  // Salida en coordenadas WPF
        {
            // Position and stroke are parsed independently, so a malformed stroke affects the
            // position offset and the size in the same way.
            double halfStroke = TextOperators.ParseaNumero(strokeSVG) / 2;

            x = TextOperators.ParseaNumero(xSVG) - halfStroke;
            y = TextOperators.ParseaNumero(ySVG) - halfStroke;

            ConvertRectangleSizeFromSVG2Console(widthSVG, heightSVG, strokeSVG, ref width, ref height, maxWidth, maxHeight);

            strokeWidth = TextOperators.ParseaNumero(strokeSVG);
        }

        /// <summary>
        /// Convierte los tamaños de un rectángulo SVG en tamaños de la Consola.
        /// NOTA: Esta función es capaz de leer tamaños relativos (en porcentaje) y reescalarlos
        /// </summary>
        /// <param name="widthSVG">Ancho del rectángulo en SVG</param>
        /// <param name="heightSVG">Alto del rectángulo en SVG</param>
        /// <param name="strokeWidthSVG">Ancho del borde</param>
        /// <param name="width">Ancho salida</param>
        /// <param name="height">Alto de salida</param>
        /// <param name="maxWidth">Ancho máximo disponible (-1 si no se puede especificar)</param>
        /// <param name="maxHeight">Alto máximo disponible (-1 si no se puede especificar)</param>
        public static void ConvertRectangleSizeFromSVG2Console(
            string widthSVG, string heightSVG, string strokeWidthSVG, // Entrada en coordenadas SVG
            ref double width, ref double height, double maxWidth, double maxHeight)  // Salida en coordenadas WPF
        {
            // Percent sizes are resolved against maxWidth. Example: "50%" with maxWidth 400 and
            // stroke 2 gives 202. A value of -1 means the maximum is unknown. In that case the
            // bare number is used as pixels and ThrowError is called after width has been
            // assigned.
            if (widthSVG.EndsWith("%"))
            {
                if (maxWidth > -1)
                {
                    // The stroke is added after scaling, so it is never scaled by the percentage.
                    width = TextOperators.ParseaNumero(widthSVG.TrimEnd(new char[] { '%' })) * (maxWidth / 100) + TextOperators.ParseaNumero(strokeWidthSVG);
                }
                else
                {
                    width = TextOperators.ParseaNumero(widthSVG.TrimEnd(new char[] { '%' })) + TextOperators.ParseaNumero(strokeWidthSVG);
                    // ThrowError runs after width is set. If it throws, height is never computed.
                    CentralConsoleAndErrorManager.ThrowError("Invalid value for 'width' ; value = " + widthSVG.ToString());
                }
            }
            else
            {
                width = TextOperators.ParseaNumero(widthSVG) + TextOperators.ParseaNumero(strokeWidthSVG);
            }

            if (heightSVG.EndsWith("%"))
            {
                if (maxHeight > -1)
                {
                    height = TextOperators.ParseaNumero(heightSVG.TrimEnd(new char[] { '%' })) * (maxHeight / 100) + TextOperators.ParseaNumero(strokeWidthSVG);
                }
                else
                {
                    height = TextOperators.ParseaNumero(heightSVG.TrimEnd(new char[] { '%' })) + TextOperators.ParseaNumero(strokeWidthSVG);
                    CentralConsoleAndErrorManager.ThrowError("Invalid value for 'height' ; value = " + heightSVG.ToString());
                }
            }
            else
            {
                height = TextOperators.ParseaNumero(heightSVG) + TextOperators.ParseaNumero(strokeWidthSVG);
            }
        }

        #endregion

        #region Funciones de estilo parámetrico (en Text)

        public static void ConvertTextPositionFromSVG2WPF(
            double xSVG, double ySVG, FontFamily ff, double fontSize, double scaleX, double scaleY,  // Entrada en coordenadas SVG
            ref double xWPF, ref double yWPF)  // Salida en coordenadas WPF
        {
            // Scaling is applied before the font adjustment. The reverse method divides after its
            // adjustment, so the two directions stay inverse.
            if (scaleX != 1)
                xSVG *= scaleX;
            if (scaleY != 1)
                ySVG *= scaleY;

            // Dibujo de texto en SVG considera la altura de las letras minúsculas ('x-height'), como las vocales.
            // WPF las dibuja con la fuente seccionada por la altura de las letras mayúsculas ('Cap height')
            // Por eso calculamos el desplazamiento en base a lo que necesitamos en función de la fuente utilizada
            xWPF = xSVG;
            yWPF = CYMEMEX_HMI.GetYTextFromSVG(ff, fontSize, ySVG);
        }

        public static void ConvertTextPositiontFromWPF2SVG(
            double xWPF, double yWPF, FontFamily ff, double fontSize, double scaleX, double scaleY,  // Entrada en coordenadas WPF
            ref double xSVG, ref double ySVG)  // Salida en coordenadas SVG
        {
            xSVG = xWPF;
            ySVG = CYMEMEX_HMI.GetYSVGFromText(ff, fontSize, yWPF);

            // A scale of 0 is not equal to 1, so it reaches the division and yields infinity or
            // NaN.
            if (scaleX != 1)
                xSVG = xSVG / scaleX;
            if (scaleY != 1)
                ySVG = ySVG / scaleY;
        }

        public static void ConvertTextFromConsole2SVG(
            double xConsole, double yConsole,  // Entrada en coordenadas WPF
            string Text, string FontFamily, double FontSize, Brush Foreground,
            ref double xSVG, ref double ySVG)  // Salida en coordenadas SVG
        {
            // FormattedText needs a brush. Black is used only for measuring, and the brush does
            // not affect the result.
            if (Foreground == null)
                Foreground = Brushes.Black;
            // An empty text is replaced by a sample string so that a baseline can still be
            // measured. The baseline depends on the font, not on the characters.
            if (String.IsNullOrEmpty(Text))
                Text = "TEST";

            FormattedText formattedText = new FormattedText(
                Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily.ToString()),
                FontSize,
                Foreground);

            xSVG = xConsole;
            // The SVG y is the baseline. The baseline is rounded to whole pixels and given 2 more
            // pixels. Example: baseline 12.4 gives yConsole + 14.
            ySVG = yConsole + (int)(formattedText.Baseline + 0.5) + 2;
        }

        public static void ConvertTextFromSVG2Console(
            double xSVG, double ySVG, // Entrada en coordenadas WPF
            string Text, string FontFamily, double FontSize, Brush Foreground,
            ref double xConsole, ref double yConsole)  // Salida en coordenadas SVG
        {
            if (Foreground == null)
                Foreground = Brushes.Black;
            if (String.IsNullOrEmpty(Text))
                Text = "TEST";

            FormattedText formattedText = new FormattedText(
                Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily.ToString()),
                FontSize,
                Foreground);

            xConsole = xSVG;
            // A y of 0 or less pins the top to 0 instead of subtracting the baseline.
            if (ySVG > 0)
            {

                yConsole = ySVG - (int)(formattedText.Baseline + 0.5) - 2;

            }
            else { yConsole = 0; }
        }

        public static void ConvertTextFromSVG2Console(
           double xSVG, double ySVG, // Entrada en coordenadas WPF
           string Text, string FontFamily, double FontSize, Brush Foreground,
           ref double xConsole, ref double yConsole,
           double scale)  // Salida en coordenadas SVG
        {
            if (Foreground == null)
                Foreground = Brushes.Black;
            if (String.IsNullOrEmpty(Text))
                Text = "TEST";

            FormattedText formattedText = new FormattedText(
                Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily.ToString()),
                FontSize,
                Foreground);

            // Only scales in the range (0, 10) other than 1 are applied. Any other value leaves
            // the coordinates unscaled. Unlike the overload without a scale, a non-positive y is
            // not clamped to 0 here.
            if (scale > 0 && scale != 1 && scale < 10)
            {
                xSVG *= scale;
                ySVG *= scale;
            }

            xConsole = xSVG;
            yConsole = ySVG - (int)(formattedText.Baseline + 0.5) - 2;
        }

        public static void ConvertTextYFromSVG2Console(
            double ySVG, // Entrada en coordenadas WPF
            string Text, string FontFamily, double FontSize, Brush Foreground,
            ref double yConsole)  // Salida en coordenadas SVG
        {
            double x = 0;
            double y = 0;
            // This method reuses the overload without a scale. The x result is discarded.
            ConvertTextFromSVG2Console(x, ySVG, Text, FontFamily, FontSize, Foreground, ref y, ref yConsole);
        }

        public static void AdjustXTextAndLabelElementsFromConsola2SVG(string stereotype, bool flgSLD, int numDec, string labelTxt, ref double posX)
        {
            AdjustXTextAndLabelElementsConsolaAnd2SVG(stereotype, flgSLD, numDec, labelTxt, true, ref posX);
        }

        public static void AdjustXTextAndLabelElementsFromSVG2Consola(string stereotype, bool flgSLD, int numDec, string labelTxt, ref double posX)
        {
            AdjustXTextAndLabelElementsConsolaAnd2SVG(stereotype, flgSLD, numDec, labelTxt, false, ref posX);
        }

        /// <summary>
        /// OrgConsole selects the direction: true adds the offset when going from Console to SVG,
        /// and false subtracts the same amount. The two directions therefore undo each other for
        /// the same inputs.
        /// </summary>
        public static void AdjustXTextAndLabelElementsConsolaAnd2SVG(string stereotype, bool flgSLD, int numDec, string labelTxt, bool OrgConsole, ref double posX)
        {
            int offsetCounterSLD = 5;
            int offsetCounterSOP = 9;
            int offsetMeasureSLD = 2;
            int offsetMeasureSOP = 2;
            int offsetTomaSLD = 128;
            int offsetTomaSOP = 175;
            int offsetMeasureSOPHorCursor = 35;
            int offsetMeasureSLDHorCursor = 29;
            int limitDecFormat = 3;
            int limitlabelCharts = 5;
            if (labelTxt == null)
                labelTxt = "";
            int lenlabelTxt = labelTxt.Length;
            // numDec is clamped to 0..3 and the label length to 0..5. This keeps both within the
            // bounds of the lookup tables below: 4 decimal columns and 6 label-length rows.
            if (numDec < 0) numDec = 0;
            if (numDec > limitDecFormat) numDec = limitDecFormat;
            if (lenlabelTxt < 0) lenlabelTxt = 0;
            if (lenlabelTxt > limitlabelCharts) lenlabelTxt = limitlabelCharts;
            double fontSize = 10;
            if (flgSLD)
            {
                fontSize = 11;
            }
            else
            {
                fontSize = 17;
            }
            // The width is measured on a zero formatted with numDec decimals plus the label.
            // Example: numDec 2 with "kV" measures "0.00kV" in the current culture, so the group
            // and decimal separators follow the system locale.
            string labelFormat = 0.ToString("N" + numDec) + labelTxt;
            FormattedText formattedText = new FormattedText(
                labelFormat,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(Constants.DefPageFontFamily),
                fontSize,
                Brushes.Black);
            double widthPixelFormat = formattedText.Width;
            //International - position
            if (String.Compare("tTOMA", stereotype) == 0)
            {
                if (flgSLD)
                {
                    if (OrgConsole) { posX = posX + (offsetMeasureSLDHorCursor - offsetMeasureSLD - widthPixelFormat); }
                    else { posX = posX - (offsetMeasureSLDHorCursor - offsetMeasureSLD - widthPixelFormat); }
                }
                else
                {
                    if (OrgConsole) { posX = posX + (offsetMeasureSOPHorCursor - offsetMeasureSOP - widthPixelFormat - 5); }
                    else { posX = posX - (offsetMeasureSOPHorCursor - offsetMeasureSOP - widthPixelFormat - 5); }
                }
            }
            else if (string.Compare("tCOUNTER", stereotype) == 0)
            {
                if (flgSLD)
                {
                    if (OrgConsole) { posX = posX + (offsetTomaSLD - (offsetCounterSLD + offsetMeasureSLD + widthPixelFormat)); }
                    else { posX = posX - (offsetTomaSLD - (offsetCounterSLD + offsetMeasureSLD + widthPixelFormat)); }
                }
                else
                {
                    if (OrgConsole) { posX = posX + (offsetTomaSOP - (offsetCounterSOP + offsetMeasureSOP + widthPixelFormat) + 1); }
                    else { posX = posX - (offsetTomaSOP - (offsetCounterSOP + offsetMeasureSOP + widthPixelFormat) + 1); }
                }
            }
            else if (string.Compare("tMEASURE", stereotype) == 0 || string.Compare("tSETTING", stereotype) == 0 || string.Compare("tAnalogSetPoint", stereotype) == 0)
            {
                // Rows are indexed by the clamped label length and columns by the clamped numDec.
                // Example: SLD with a 2-character label and 1 decimal reads 71.
                int[,] subtrahendMeasureSLD = new int[,] { { 45, 55, 60, 65 }, { 53, 63, 68, 73 }, { 61, 71, 76, 81 }, { 69, 79, 84, 89 }, { 77, 87, 92, 97 }, { 85, 95, 100, 105 } };
                int[,] subtrahendMeasureSOP = new int[,] { { 65, 75, 85, 95 }, { 77, 87, 97, 107 }, { 89, 99, 109, 119 }, { 101, 111, 121, 131 }, { 113, 123, 133, 143 }, { 125, 135, 145, 155 } };
                if (flgSLD)
                {
                    if (OrgConsole) { posX = posX + (subtrahendMeasureSLD[lenlabelTxt, numDec] - (offsetCounterSLD + offsetMeasureSLD + widthPixelFormat)); }
                    else { posX = posX - (subtrahendMeasureSLD[lenlabelTxt, numDec] - (offsetCounterSLD + offsetMeasureSLD + widthPixelFormat)); }
                }
                else
                {
                    if (OrgConsole) { posX = posX + (subtrahendMeasureSOP[lenlabelTxt, numDec] - (offsetCounterSOP + offsetMeasureSOP + widthPixelFormat)); }
                    else { posX = posX - (subtrahendMeasureSOP[lenlabelTxt, numDec] - (offsetCounterSOP + offsetMeasureSOP + widthPixelFormat)); }
                }
                // Settings get one extra pixel on top of the measure shift, in the same direction
                // rule.
                if (string.Compare("tSETTING", stereotype) == 0)
                {
                    if (OrgConsole) { posX = posX - 1; }
                    else { posX = posX + 1; }
                }
            }
        }

        public static void AdjustTextAndLabelXConsoleAndSVGInMeasure(string stereotype, bool flgSLD, int numDec, string labelTxt, bool OrgConsole, ref string posX, string posEX)
        {
            try
            {

                // The position string is parsed with the neutral culture and written back in the
                // same culture, so the decimal point round-trips. Stereotypes that are not listed
                // are written back unchanged.
                double posLeft = Convert.ToDouble(posX, Constants.cultureNeutral);
                switch (stereotype)
                {
                    case "tMEASURE":
                    case "tSETTING":
                    case "tAnalogSetPoint":
                        if (flgSLD)
                        {
                            if (numDec == 0)
                            {
                                // labelTxt is dereferenced without a null check. A null label
                                // throws NullReferenceException, which is caught and reported
                                // below.
                                posLeft -= labelTxt.Length * 8;
                            }
                            else
                            {
                                posLeft -= (numDec * 5 + labelTxt.Length * 8);
                            }
                        }
                        else
                        {
                            posLeft -= (numDec * 10 + labelTxt.Length * 12);
                        }
                        break;
                    case "tCOUNTER":
                        if (flgSLD)
                        {
                            posLeft -= 124;
                        }
                        else
                        {
                            posLeft -= 163;
                        }
                        break;
                    case "tTOMA":
                        if (flgSLD)
                        {
                            posLeft -= 27;
                        }
                        else
                        {
                            posLeft -= 26;
                        }
                        break;
                };
                posX = posLeft.ToString(Constants.cultureNeutral);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unabled to adjust label and objects coordinates " + e.Message + " " + e.StackTrace);
            }
        }

        public static int ConvertTextXFromSVG2IRVLine(string _x, double scaleX, int step = 8)
        {
            float coord = 0.0f;
            // Parsing uses the neutral culture, so "12.5" is read the same way under any system
            // locale.
            if (float.TryParse(_x, Constants.defDoubleStyle, Constants.cultureNeutral, out coord))
            {
                coord *= (float)scaleX;
                // The float is truncated to int before the integer division. Example: coord 17.9
                // with step 8 gives 17 / 8 = 2. A step of 0 would throw DivideByZeroException, and
                // this path has no catch.
                return ((int)coord / step);
            }
            // On a parse failure the error is raised and 0 is returned. Callers cannot tell this
            // apart from a real column 0.
            CentralConsoleAndErrorManager.ThrowError("ConvertTextYFromSVG2IRVLine: error converting <" + _x + ">");
            return (0);
        }

        public static int ConvertTextYFromSVG2IRVLine(string _y, double scaleY, int step = 8, int offset = 0)
        {
            float coord = 0.0f;
            if (float.TryParse(_y, Constants.defDoubleStyle, Constants.cultureNeutral, out coord))
            {
                int rCoord;
                coord *= (float)scaleY;
                if (step > 1)
                {
                    // When step > 1, one whole step is subtracted before dividing, so the first
                    // line is 0. Example: coord 24, step 8, offset 0 gives (24 - 8) / 8 = 2. The
                    // cast truncates toward zero, so a value such as (-7) / 8 becomes 0 instead of
                    // -1.
                    rCoord = (int)((coord - step) / step + offset);
                }
                else
                {
                    // When step is 1, the value is only truncated. The following check bumps any
                    // fractional remainder up to the next line, but only when the result is
                    // already positive.
                    rCoord = (int)(coord + offset);
                    if (((coord + offset) % step) > 0 && (rCoord > 0))
                        rCoord++;
                }
                // Negative line indexes are clamped to 0, including those produced by a negative
                // offset.
                if (rCoord < 0)
                    rCoord = 0;
                return (rCoord);
            }
            CentralConsoleAndErrorManager.ThrowError("ConvertTextYFromSVG2IRVLine: error converting <" + _y + ">");
            return (0);
        }
        #endregion

        #region Diseño para Líneas

        /// <summary>
        /// Convertir ELEMENTOS SVG de línea recta en valores relativos a su parte visible (padres WPF: viewbox y canvas).
        /// Concretamente, habría que ubicar el canvas en la posición 'posXWPF', 'ePosYWPF' 
        /// y con ancho y alto de 'sizXWPF' y 'sizYWPF' respectivamente para mostrar la línea enterita.
        /// </summary>
        /// <param name="x1SVG">Coordenada SVG X para el punto de inicio de la línea</param>
        /// <param name="x2SVG">Coordenada SVG X para el punto final de la línea</param>
        /// <param name="y1SVG">Coordenada SVG Y para el punto de inicio de la línea</param>
        /// <param name="y2SVG">Coordenada SVG Y para el punto final de la línea</param>
        /// <param name="strokeWidthSVG">Grosor de la línea</param>
        /// <param name="x1WPF">Coordenada WPF X para el punto de inicio de la línea</param>
        /// <param name="x2WPF">Coordenada WPF X para el punto final de la línea</param>
        /// <param name="y1WPF">Coordenada WPF Y para el punto de inicio de la línea</param>
        /// <param name="y2WPF">Coordenada WPF Y para el punto final de la línea</param>
        /// <param name="posXWPF">Coordenada WPF izquierda en la que colocar el canvas que contiene la línea</param>
        /// <param name="posYWPF">Coordenada WPF superior en la que colocar el canvas que contiene la línea</param>
        /// <param name="sizXWPF">Ancho del canvas que contiene la línea</param>
        /// <param name="sizYWPF">Alto del canvas que contiene la línea</param>
        /// <param name="strokeWidthWPF">Grosor del borde de la línea para el canvas</param>
        public static void ConvertLineFromSVG2WPF(
            double x1SVG, double x2SVG, double y1SVG, double y2SVG, double strokeWidthSVG, // Entrada en coordenadas SVG
            ref double x1WPF, ref double x2WPF, ref double y1WPF, ref double y2WPF, ref double posXWPF, ref double posYWPF, // Salida en coordenadas WPF
            ref double sizXWPF, ref double sizYWPF, ref double strokeWidthWPF)  // Salida en coordenadas WPF
        {
            posXWPF = Math.Min(x1SVG, x2SVG);
            posYWPF = Math.Min(y1SVG, y2SVG);
            x1WPF = x1SVG - posXWPF;
            x2WPF = x2SVG - posXWPF;
            // The line is made relative to the top-left of its bounding box. Example:
            // (30,10)-(10,50) gives an origin of (10,10) and points (20,0)-(0,40). The canvas size
            // is then the span, 20x40. The stroke is not included in that size.
            y1WPF = y1SVG - posYWPF;
            y2WPF = y2SVG - posYWPF;
            strokeWidthWPF = strokeWidthSVG;
            sizXWPF = Math.Max(x1WPF, x2WPF);
            sizYWPF = Math.Max(y1WPF, y2WPF);
        }

        /// <summary>
        /// Convertir ELEMENTOS WPF de línea recta en valores relativos a su parte visible (padres SVG: viewbox y canvas).
        /// Concretamente, habría que ubicar el canvas en la posición 'posXWPF', 'ePosYWPF' 
        /// y con ancho y alto de 'sizXWPF' y 'sizYWPF' respectivamente para mostrar la línea enterita.
        /// </summary>
        /// <param name="posXWPF">Coordenada WPF izquierda en la que colocar el canvas que contiene la línea</param>
        /// <param name="posYWPF">Coordenada WPF superior en la que colocar el canvas que contiene la línea</param>
        /// <param name="x1WPF">Coordenada WPF X para el punto de inicio de la línea</param>
        /// <param name="x2WPF">Coordenada WPF X para el punto final de la línea</param>
        /// <param name="y1WPF">Coordenada WPF Y para el punto de inicio de la línea</param>
        /// <param name="y2WPF">Coordenada WPF Y para el punto final de la línea</param>
        /// <param name="strokeWidthWPF">Grosor del borde de la línea para el canvas</param>
        /// <param name="x1SVG">Coordenada SVG X para el punto de inicio de la línea</param>
        /// <param name="x2SVG">Coordenada SVG X para el punto final de la línea</param>
        /// <param name="y1SVG">Coordenada SVG Y para el punto de inicio de la línea</param>
        /// <param name="y2SVG">Coordenada SVG Y para el punto final de la línea</param>
        /// <param name="strokeWidthSVG">Grosor de la línea</param>
        public static void ConvertLineFromWPF2SVG(
            double posXWPF, double posYWPF, double x1WPF, double y1WPF, double x2WPF, double y2WPF, double strokeWidthWPF, // Entrada en coordenadas WPF
            ref double x1SVG, ref double y1SVG, ref double x2SVG, ref double y2SVG, ref double strokeWidthSVG)  // Salida en coordenadas SVG
        {
            // This is the inverse of ConvertLineFromSVG2WPF. Note the parameter order: the inputs
            // take x1, y1, x2, y2, while the SVG2WPF method takes x1, x2, y1, y2.
            x1SVG = posXWPF + x1WPF;
            x2SVG = posXWPF + x2WPF;
            y1SVG = posYWPF + y1WPF;
            y2SVG = posYWPF + y2WPF;
            strokeWidthSVG = strokeWidthWPF;
        }

        public static void ConvertLineFromCFG2SVG(
                bool horizontal,    // Es una linea horizontal (true -> horizontal, false -> vertical)
                double x, double y, // Coordenadas en el fichero CFG
                double length, double strokeWidth,  // Dimensiones en el fichero CFG
                ref string x1SVG, ref string y1SVG, ref string x2SVG, ref string y2SVG)  // Entrada y salida en coordenadas SVG
        {
            int offset = 1;
            if (horizontal)
            {
                // The CFG length includes 2 more pixels than the SVG segment. Example: CFG length
                // 50 gives SVG 48. The stroke centres the line across its thickness.
                ConvertLineLengthFromCFG2SVG(length, ref length);
                x1SVG = CYMEMEX_HMI_Parse.GetDoubleAsString((x + offset), 2);   // Coord. X inicial línea
                x2SVG = CYMEMEX_HMI_Parse.GetDoubleAsString(x + offset + length, 2);  // Coord. x final línea
                y1SVG = CYMEMEX_HMI_Parse.GetDoubleAsString(y + offset + strokeWidth / 2, 2);  // Coord. Y inicial línea
                y2SVG = CYMEMEX_HMI_Parse.GetDoubleAsString(y + offset + strokeWidth / 2, 2);   // Coord. Y final línea
            }
            else
            {
                ConvertLineLengthFromCFG2SVG(length, ref length);
                x1SVG = CYMEMEX_HMI_Parse.GetDoubleAsString((x + offset + strokeWidth / 2), 2); // Coord. X inicial línea
                x2SVG = CYMEMEX_HMI_Parse.GetDoubleAsString(x + offset + strokeWidth / 2, 2);   // Coord. X final línea
                y1SVG = CYMEMEX_HMI_Parse.GetDoubleAsString(y + offset, 2);    // Coord. Y inicial línea
                y2SVG = CYMEMEX_HMI_Parse.GetDoubleAsString((y + offset + length), 2);  // Coord. Y final línea
            }
        }

        public static bool ConvertLineFromSVG2CFG(
              double x1SVG, double y1SVG, double x2SVG, double y2SVG, double strokeWidth, // Entrada en coordenadas SVG
              ref double x, ref double y, ref double length)  // Salida en coordenadas del fichero CFG
        {
            int offset = 1;
            // A stroke outside -10..10 is treated as 0 for the centring correction.
            if (strokeWidth > 10 || strokeWidth < -10)
                strokeWidth = 0;

            // Only exactly horizontal or exactly vertical lines convert. A diagonal line returns
            // false and leaves the outputs untouched. A zero-length point matches the horizontal
            // branch.
            if (y1SVG == y2SVG)
            {
                // Línea horizontal.
                x = Math.Min(x1SVG, x2SVG);
                // The offset of 1 is removed only when the value is at least 1, so coordinates
                // never drop below their input because of it. Example: x 0.5 stays 0.5.
                if (x >= offset)
                    x = x - offset;
                y = y1SVG - strokeWidth / 2;
                if (y >= offset)
                    y = y - offset;
                length = Math.Abs(x2SVG - x1SVG);
                ConvertLineLengthFromSVG2CFG(length, ref length);
                return true;
            }
            else if (x1SVG == x2SVG)
            {
                // Línea Vertical.
                x = x1SVG - strokeWidth / 2;
                if (x >= offset)
                    x = x - offset;
                y = Math.Min(y1SVG, y2SVG);
                if (y >= offset)
                    y = y - offset;
                length = Math.Abs(y2SVG - y1SVG);
                ConvertLineLengthFromSVG2CFG(length, ref length);
                return true;
            }
            return false;
        }

        public static bool ConvertLineLengthFromSVG2CFG(
              double svgLength, // Entrada en coordenadas SVG                                                
              ref double cfgLength) // Salida en coordenadas del fichero CFG
        {
            cfgLength = svgLength + 2;
            return true;
        }

        public static bool ConvertLineLengthFromCFG2SVG(
              double cfgLength, // Entrada en coordenadas del fichero CFG
              ref double svgLength) // Salida en coordenadas SVG
        {
            svgLength = cfgLength - 2;
            return true;
        }

        #endregion

        #region Diseño imágenes


        /// <summary>
        /// Ajusta las coordenadas del CFG para una imagen según el tipo de página
        /// </summary>
        /// <param name="pagetype">Tipo de página en el que se incluye la imagen</param>
        /// <param name="x">Coordenada x del CFG</param>
        /// <param name="y">Coordenada y del CFG</param>
        /// <param name="width">Ancho del CFG</param>
        /// <param name="height">Altura del CFG</param>
        /// <param name="Scl">Escala de referencia</param>
        /// <param name="xSVG">Coordenada x en coordenadas del SVG</param>
        /// <param name="ySVG">Coordenada y en coordenadas del SVG</param>
        /// <param name="widthSVG">Ancho en coordenadas del SVG</param>
        /// <param name="heightSVG">Altura en coordenadas del SVG</param>
        public static void ConvertImageFromCFG2SVG(
            Constants.PageSubType pagetype,
            double x, double y, double width, double height, // Entrada en coordenadas del fichero CFG
            double Scl, // Escala
            ref string xSVG, ref string ySVG, ref string widthSVG, ref string heightSVG) // Salida en coordenadas SVG (con el offset)
        {
            int offset = 0;
            // Only SOP and SLD pages get a 3-pixel offset. Position is divided by Scl while size
            // is multiplied by it. A Scl of 0 gives infinity here, unlike in
            // ConvertImageFromSVG2CFG.
            if ((pagetype == Constants.PageSubType.SoftOperation) || (pagetype == Constants.PageSubType.SLD))
            {
                offset = 3;   // Considerar offset para interfaz SOP y SLD
            }
            xSVG = CYMEMEX_HMI_Parse.GetDoubleAsString(((x + offset) / Scl), 2);   // Coord. X inicial
            ySVG = CYMEMEX_HMI_Parse.GetDoubleAsString(((y + offset) / Scl), 2);   // Coord. Y inicial
            widthSVG = CYMEMEX_HMI_Parse.GetDoubleAsString((width * Scl), 2);  // Ancho
            heightSVG = CYMEMEX_HMI_Parse.GetDoubleAsString((height * Scl), 2);   // Alto
        }


        /// <summary>
        /// Tranforma las coordenadas del SVG a coordenadas del CFG
        /// </summary>
        /// <param name="xSVG">Coordenada x en SVG</param>
        /// <param name="ySVG">Coordenada y en SVG</param>
        /// <param name="Scl">Escala</param>
        /// <param name="x">Coordenada x en CFG</param>
        /// <param name="y">Coordenada y en CFG</param>
        public static void ConvertImageFromSVG2CFG(
              double xSVG, double ySVG, // Entrada en SVG
              double Scl, // Escala
              ref double x, ref double y) // Salida en coordenadas del fichero CFG
        {
            if (Scl == 0)
                Scl = 1;

            // This rounds half up after scaling and always removes 3, whatever the page type.
            // Example: Scl 1 and xSVG 10.6 gives 8.
            x = (int)(Scl * xSVG + 0.5) - 3;
            y = (int)(Scl * ySVG + 0.5) - 3;
        }

        /// <summary>
        /// Tranforma las coordenadas del SVG a coordenadas del CFG
        /// </summary>
        /// <param name="xSVG">Coordenada x en SVG</param>
        /// <param name="ySVG">Coordenada y en SVG</param>
        /// <param name="widthSVG">Ancho en SVG</param>
        /// <param name="heightSVG">Altura en SVG</param>
        /// <param name="Scl">Escala</param>
        /// <param name="x">Coordenada x en CFG</param>
        /// <param name="y">Coordenada y en CFG</param>
        /// <param name="width">Ancho en CFG</param>
        /// <param name="height">Alto en CFG</param>
        public static void ConvertImageFromSVG2CFG(
              double xSVG, double ySVG, double widthSVG, double heightSVG, // Entrada en SVG
              double Scl, // Escala
              ref double x, ref double y, ref double width, ref double height) // Salida en coordenadas del fichero CFG
        {
            ConvertImageFromSVG2CFG(xSVG, ySVG, Scl, ref x, ref y);
            // The size is divided by Scl without the zero guard that the coordinate overload
            // applies, so a Scl of 0 yields infinity.
            width = widthSVG / Scl;
            height = heightSVG / Scl;
        }
        #endregion

        #region Diseño para imágenes
        // Estilo paramétrico para <use Image>: posición

        /// <summary>
        /// Ajusta las coordenadas del SVG de una imagen según la escala de referencia
        /// </summary>
        /// <param name="xSVG">Coordenada x en SVG</param>
        /// <param name="ySVG">Coordenada y en SVG</param>
        /// <param name="Scl">Escala</param>
        /// <param name="x">Coordenada x en CFG</param>
        /// <param name="y">Coordenada y en CFG</param>
        public static void ConvertUseImageFromCFG2SVG(
            double x, double y, // Coordenadas del fichero CFG
            double Scl, // Escala
            ref string xSVG, ref string ySVG) // Salida en coordenadas SVG
        {
            // A precision of -1 is passed through to GetDoubleAsString unchanged.
            xSVG = CYMEMEX_HMI_Parse.GetDoubleAsString((x / Scl), -1);   // Coord. x
            ySVG = CYMEMEX_HMI_Parse.GetDoubleAsString((y / Scl), -1);   // Coord. y
        }


        /// <summary>
        /// Tranforma las coordenadas del SVG a coordenadas del CFG
        /// </summary>
        /// <param name="xSVG">Coordenada x en SVG</param>
        /// <param name="ySVG">Coordenada y en SVG</param>
        /// <param name="Scl">Escala</param>
        /// <param name="x">Coordenada x en CFG</param>
        /// <param name="y">Coordenada y en CFG</param>
        public static void ConvertUseImageFromSVG2CFG(
              double xSVG, double ySVG, // Entrada en SVG
              double Scl, // Escala
              ref double x, ref double y) // Salida en coordenadas del fichero CFG
        {
            x = (xSVG * Scl);
            y = (ySVG * Scl);
        }

        public static void Size2SizeWithHeader(double width, double height, bool hasHeader, ref Thickness borderSize, ref Size filtSize, ref Point filtOffset)
        {
            // With a header, the legacy border proportions are used. Without one, every border is
            // zeroed so the filtered area equals the full size.
            if (hasHeader)
                CalcBordersForLegacyConsole(width, height, ref borderSize);
            else
            {
                borderSize.Left = 0;
                borderSize.Right = 0;
                borderSize.Top = 0;
                borderSize.Bottom = 0;
            }

            filtSize.Width = width - borderSize.Left - borderSize.Right;
            filtSize.Height = height - borderSize.Top - borderSize.Bottom;
            filtOffset.X = borderSize.Left;
            filtOffset.Y = borderSize.Top;
        }

        public static string StringFromBorder(bool useBorder, Thickness borderSize)
        {
            string value = null;
            if (useBorder)
            {
                // This returns null when borders are disabled. The values are truncated to int and
                // written in "Left,Top,Right,Bottom" order, which String2Border reads back.
                value = ((int)borderSize.Left).ToString() + "," +
                        ((int)borderSize.Top).ToString() + "," +
                        ((int)borderSize.Right).ToString() + "," +
                        ((int)borderSize.Bottom).ToString();
            }

            return (value);
        }

        public static bool String2Border(string value, ref Thickness borderSize)
        {
            if (string.IsNullOrEmpty(value))
                return (false);

            string[] b = value.Split(',');
            if (b.Length != 4)
                return (false);

            short[] c = new short[4];
            for (int i = 0; i < 4; i++)
            {
                // Each part must fit in a short. short.TryParse uses the current culture.
                if (short.TryParse(b[i], out c[i]) == false)
                    return (false);
            }

            // An all-zero border counts as "no border": it returns false and leaves borderSize
            // unchanged.
            if (c[0] == 0 && c[1] == 0 && c[2] == 0 && c[3] == 0)
                return (false);

            borderSize.Left = c[0];
            borderSize.Top = c[1];
            borderSize.Right = c[2];
            borderSize.Bottom = c[3];

            return (true);
        }

        public static void Border2String(
            Thickness borderSize,
            ref string value)
        {
            value = ((int)borderSize.Left).ToString() + "," +
                    ((int)borderSize.Top).ToString() + "," +
                    ((int)borderSize.Right).ToString() + "," +
                    ((int)borderSize.Bottom).ToString();
        }

        #endregion
        #region Diseño para Borders por cabeceras SVG

        /// <summary>
        /// These reference values are shared by CalcBordersForLegacyConsole and
        /// FromSVGSize2CFGSize. Changing one changes both directions of the conversion.
        /// </summary>
        private static double refWidth = 800;
        private static double refHeight = 600;
        private static double refBorderX = 6;
        private static double refBorderY = 123;

        public static void CalcBordersForLegacyConsole(
            double width, double height, ref Thickness borderSize)
        {
            // The border scales with the reference 800x600 page, which has 6 px of horizontal
            // border and 123 px of vertical border. Example: width 1600 gives strokeX = 12, split
            // as Left 6 and Right 6. The cast truncates, so width 900 gives 6.75, which becomes 6.
            int strokeX = (int)(width * refBorderX / refWidth);
            int strokeY = (int)(height * refBorderY / refHeight);

            borderSize.Left = strokeX / 2;
            // Right is taken as the remainder rather than as strokeX / 2. This keeps an odd
            // strokeX from losing a pixel: 7 splits as 3 and 4.
            borderSize.Right = strokeX - borderSize.Left;
            // The extra 5 pixels go to the top. Example with strokeY = 123: Top = 61 + 5 = 66 and
            // Bottom = 57. Bottom is the remainder, so Top + Bottom always equals strokeY, and
            // Bottom shrinks by 5.
            borderSize.Top = strokeY / 2 + 5;
            borderSize.Bottom = strokeY - borderSize.Top;
        }

        public static void FromSVGSize2CFGSize(
            double svgWidth, double svgHeight,
            ref int cfgWidth, ref int cfgHeight)
        {
            // This is the inverse of the border scaling. The usable SVG area is the reference size
            // minus the border, so 794 SVG px maps to 800 CFG px. Example: svgHeight 477 gives 600
            // * 477 / 477 = 600. The result is truncated toward zero.
            cfgWidth = (int)(refWidth * svgWidth / (refWidth - refBorderX));
            cfgHeight = (int)(refHeight * svgHeight / (refHeight - refBorderY));
        }

        #endregion
    }
}

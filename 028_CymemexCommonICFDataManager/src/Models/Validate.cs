/*
 * Implements constraint checks on elements. Most checks take the element, a string array of
 * parameters and a ref message, fill an empty message with a default, and return whether the
 * element passes. Parameters are literal text or '#'-wrapped zpaths, resolved against the element
 * through ZpathOperators. Many checks take a condition that OnTrigger.EvaluateConditions can use
 * to end the check early. Range and image checks record failures in a static pending list; on a
 * later pass they remove the entry and clear matching errors in CentralConsoleAndErrorManager, so
 * failure and success must use the same text and element. Most exceptions become developer errors
 * and a false result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Xceed.Wpf.Toolkit;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static class Validate
    {
        #region public vars
        /// <summary>
        /// Written only by ForceAttribValue. After that call it holds the expected value on a pass,
        /// or the attribute's current value on a mismatch. Being static, the next call overwrites
        /// it.
        /// </summary>
        public static string ReturnValue = "";
        #endregion

        #region private vars
        /// <summary>
        /// Fixed en-us culture for number parsing, so '.' is the decimal separator whatever the
        /// machine's regional settings: "1.5" reads as one and a half everywhere.
        /// </summary>
        private static CultureInfo FormatoAmericano = new CultureInfo("en-us");
        /// <summary>
        /// One pending failure: the message text that was recorded and the element it was recorded
        /// for.
        /// </summary>
        private class parStringObj
        {
            public IICFElement Elem;
            public String Validacion = "";

            public parStringObj()
            {
            }

            public parStringObj(String na, IICFElement nb)
            {
                Validacion = na; Elem = nb;
            }
            
            /// <summary>
            /// Matches when the message text is equal character for character and the element
            /// equals nb. Elem must not be null, because Equals is called on it.
            /// </summary>
            public bool Compara(String na, IICFElement nb)
            {
                return Validacion.Equals(na) && Elem.Equals(nb);
            }
         }
        
        /// <summary>
        /// Snapshot of an attribute and its raw text before IndexShift raised it, kept so the
        /// change can be rolled back.
        /// </summary>
        private struct AttribOldValue
        {
            public Attrib Att;
            public String oldValue;
        }
        
        /// <summary>
        /// Failures added by AnadeAPendientes and cleared by QuitaDePendientes. Being static, it is
        /// shared by every check and every element. Adding the same message and element twice
        /// stores two entries, and each later success removes only one of them.
        /// </summary>
        private static List<parStringObj> ListaValidateFallidosPendientes = new List<parStringObj>();
        #endregion

        #region controlar errores pendientes

        /// <summary>
        /// Appends without looking for an equal entry already in the list.
        /// </summary>
        private static void AnadeAPendientes(String validacion, IICFElement Obj)
        {
            ListaValidateFallidosPendientes.Add(new parStringObj(validacion, Obj));
        }

        /// <summary>
        /// Removes the first entry whose message and element match, and asks the central error
        /// manager to drop every error of the given type and detail whose text starts with that
        /// message for that element. If nothing matches, neither the list nor the error manager is
        /// touched, so the text passed here must be exactly the text that was added.
        /// </summary>
        private static void QuitaDePendientes(String validacion, IICFElement Obj, CentralConsoleAndErrorManager.ErrorType tipoError, CentralConsoleAndErrorManager.ErrorDetails detalleError)
        {
            for (int a = 0; a < ListaValidateFallidosPendientes.Count(); a++)
            {
                if (ListaValidateFallidosPendientes[a].Compara(validacion, Obj))
                {
                    CentralConsoleAndErrorManager.RemoveAllErrorsWithMessageStartsWith
                        (tipoError, detalleError, ListaValidateFallidosPendientes[a].Validacion, ListaValidateFallidosPendientes[a].Elem);
                    ListaValidateFallidosPendientes.RemoveAt(a);
                    // Stops after the first match, leaving any duplicate entries for later
                    // successful checks.
                    return;
                }
            }
        }

        /// <summary>
        /// Resolves a parameter that may be a zpath. Text that starts and ends with '#' is
        /// evaluated with ZpathObtResultado against Ref; anything else, including null and empty,
        /// comes back unchanged. A lone "#" also counts as wrapped, because it both starts and ends
        /// with that character.
        /// </summary>
        public static String ObtValorDirecto_o_de_Zpath(String Zpath_o_valor, IICFElement Ref)
        {
            if (!String.IsNullOrEmpty(Zpath_o_valor) && Zpath_o_valor.StartsWith("#") && Zpath_o_valor.EndsWith("#")) //ZpathObtResultado
            {
                return ZpathOperators.ZpathObtResultado(Zpath_o_valor, Ref);
            }

            return Zpath_o_valor; //Retorna directamente el valor pasado como parámetro
        }


        #endregion

        #region generic check methods
        /// <summary>
        /// Conditional equality. Params[0] is a zpath to another attribute, Params[1] the value
        /// that triggers the rule and Params[2] the value this attribute must then hold; the last
        /// two are literal or '#'-wrapped. With the other attribute at "1", Params[1] "1" and
        /// Params[2] "5", this attribute passes only when its trimmed value is "5". If the other
        /// attribute holds anything else, the check passes.
        /// </summary>
        public static bool checkValueAccordingToOtherAttribValue(Attrib elem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value checking failed (constraint) ";

                // Fewer than three parameters throws here, and the catch below turns that into a
                // developer error and a failure.
                var e1 = Params[0];
                var e2 = Params[1];
                var e3 = Params[2];

                var atributo = elem;

                // Params[0] is evaluated as given, without the '#' test used for the other two
                // parameters.
                var ev = ZpathOperators.ZPathEvaluate(e1, atributo);

                // When the reference attribute is absent the rule does not apply, so the check
                // passes.
                if (!ev.Any()) //Si no existe el elemento
                {
                    return true;
                }

                #region resolvemos parámetros dependientes (_ZPATH_)
                e2 = ObtValorDirecto_o_de_Zpath(e2, atributo);
                e3 = ObtValorDirecto_o_de_Zpath(e3, atributo);
                #endregion

                // Null resolution results compare as empty strings, so a trigger of "" matches an
                // empty reference value.
                if (e2 == null) { e2 = string.Empty; }
                if (e3 == null) { e3 = string.Empty; }

                // Only the first zpath result is read. It must be an Attrib holding a string;
                // otherwise the dereference throws, and the catch below fails the check.
                String Resultado = (ev.ElementAt(0) as Attrib).Value as String;
                if (Resultado.Trim().Equals(e2.Trim()))
                {
                    String Elemento = atributo.Value as String;
                    return Elemento.Trim().Equals(e3.Trim());
                }
                else return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged against the element as constraints errors, and the check
                // returns false instead of throwing.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkValueAccordingToOtherAttribValue - Exception : "
                    + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Step check: the value resolved from Params[0] must leave the remainder Params[2] when
        /// divided by Params[1]. Math.IEEERemainder rounds the quotient to the nearest integer, so
        /// 7.5 by 2.5 gives 0 but 7 by 2 gives -1, not 1. The remainder is rounded to the
        /// attribute's FloatFormat decimals before comparing, and a match clears the pending entry
        /// keyed by the message.
        /// </summary>
        public static bool checkDivRemainder(DataUnit elem, string[] Params, ref String errorMessage)
        {
            // Fewer than three parameters is a configuration error, reported through
            // ThrowErrorDeveloper before anything is read.
            if (Params.Length < 3)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("checkDivRemainder- wrong number of parameters");
                return false;
            }

            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "trl:InvalidStepSize";

            // Stays "0" unless Params[0] is wrapped in '#', so only a zpath first parameter
            // supplies the dividend.
            String valor = "0";

            try
            {
                var e1 = Params[0];
                var e2 = Params[1];
                var e3 = Params[2];

                Double divisor2, divisor3;

                if (e1.StartsAndEndsWith("#")) valor = ZpathOperators.ZpathObtResultado(e1, elem);

                #region resolvemos parámetros dependientes (_ZPATH_)
                e2 = ObtValorDirecto_o_de_Zpath(e2, elem);
                e3 = ObtValorDirecto_o_de_Zpath(e3, elem);
                #endregion

                // Dividend and divisor must both parse with the en-us culture. Otherwise the
                // message is replaced with "InvalidFormat" and the check fails without touching
                // the pending list.
                if (!Double.TryParse(valor.Trim(), NumberStyles.Any, FormatoAmericano, out divisor2) ||
                    !Double.TryParse(e2.Trim(), NumberStyles.Any, FormatoAmericano, out divisor3))
                {
                    errorMessage = "InvalidFormat";
                    return false;
                }
                Double resto = Math.IEEERemainder(divisor2, divisor3);
                int decimales = 0;

                // Only attributes carry a FloatFormat, and its text after the first character is
                // read as the decimal count: "F2" rounds the remainder to 2 places. Other data
                // units round to whole numbers.
                if (elem is Attrib)
                {
                    decimales = Convert.ToInt16((elem as Attrib).FloatFormat.Substring(1));
                }

                // With FloatFormat "F2", a tiny remainder such as 0.0000001 left by floating-point
                // division rounds to 0 and matches a Params[2] of "0".
                if (Math.Round(resto, decimales) == Convert.ToDouble(e3))
                {
                    QuitaDePendientes(errorMessage, elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else return false;
            }
            catch (Exception e)
            {

                // Exceptions are reported through ThrowErrorDeveloper with the stack trace and the
                // element's parent chain. An example is a FloatFormat whose tail is not a number.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Validate - CheckDivRemainder " + e.Message + " " + e.StackTrace + "\t\t -" + DataOperators.GetChainedParentsDesc(elem));
                return false;
            }
        }

        /// <summary>
        /// Checks the character count of the raw value. Params[0] is the maximum and Params[1] the
        /// minimum, both inclusive, each literal or '#'-wrapped. A bound that is empty or
        /// unparsable is ignored, and with neither bound the check passes. "abcd" (length 4) passes
        /// with {"5", "2"} and clears the pending entry; with {"3", ""} it fails.
        /// </summary>
        public static bool checkLength(Attrib elem, string[] Params, ref String errorMessage)
        {
            // Both bounds must be present in the array even when empty. This method has no catch,
            // so a shorter array throws to the caller.
            var e1 = Params[0];
            var e2 = Params[1];

            var atributo = elem;

            double longitud_atributo = 0;
            double limite_inferior = 0;
            double limite_superior = 0;

            // The length is taken from the raw _value, which must not be null.
            longitud_atributo = atributo._value.Length;

            if (e1 == null) { e1 = ""; }
            if (e2 == null) { e2 = ""; }
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value is empty (validate)";

            e1 = ObtValorDirecto_o_de_Zpath(e1, atributo);
            e2 = ObtValorDirecto_o_de_Zpath(e2, atributo);

            // An unparsable maximum is dropped by clearing e1, so the branches below treat it as
            // absent rather than failing.
            if (e1.Length > 0)
            {
                try
                {
                    limite_superior = Double.Parse(e1.Trim(), FormatoAmericano);
                }
                catch (Exception)
                {
                    e1 = "";
                }
            }
            if (e2.Length > 0)
            {
                try
                {
                    limite_inferior = Double.Parse(e2.Trim(), FormatoAmericano);
                }
                catch (Exception)
                {
                    e2 = "";
                }
            }
            // Success in any branch clears the pending entry keyed by the message. Failure returns
            // false without recording one.
            if (e1.Length > 0 && e2.Length > 0)
            {
                if (longitud_atributo <= limite_superior && longitud_atributo >= limite_inferior)
                {
                    QuitaDePendientes(errorMessage, elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                return false;
            }
            if (e1.Length > 0)
            {
                if (longitud_atributo <= limite_superior)
                {
                    QuitaDePendientes(errorMessage, elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                return false;
            }
            if (e2.Length > 0)
            {
                if (longitud_atributo >= limite_inferior)
                {
                    QuitaDePendientes(errorMessage, elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                return false;

            }
            return true;
        }

        /// <summary>
        /// Passes when the raw value is one or more hexadecimal digits, with no prefix, sign or
        /// spaces. "1aF" passes; "0x1A" and the empty string fail. Params is not read.
        /// </summary>
        public static bool checkHex(Attrib elem, string[] Params, ref String errorMessage)
        {
            var atributo = elem;
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value is incorrect (validate)";
            return Regex.IsMatch(atributo._value, @"^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// Numeric range and step check on the attribute value. Params[0] is parsed into
        /// limite_superior and Params[1] into limite_inferior, so the first parameter is the
        /// maximum and the second the minimum. Params[2] is the step and Params[3] an optional
        /// condition. Each of the first three may be empty, literal or '#'-wrapped, and which ones
        /// are present picks the branch below. Failures add the translated message plus an element
        /// description to the pending list, and success removes that same text.
        /// </summary>
        public static bool checkLimits(Attrib elem, string[] Params, ref String errorMessage)
        {
            // At least three parameters are needed, and these reads happen outside any try block.
            var val_inf = Params[0];
            var val_sup = Params[1];
            var paso_minimo = Params[2];

            var atributo = elem;

            decimal valor = 0;
            decimal limite_inferior = 0;
            decimal limite_superior = 0;
            decimal paso = 0;

            String mensaje_completo = "";

            #region validar si existe condición
            var bCond = true;
            // When a condition is given and EvaluateConditions returns false, the check ends with
            // whatever EvaluateConditions left in bCond, which starts as true.
            if (Params.Length > 3 && !OnTrigger.EvaluateConditions(Params[3], elem, ref bCond))
                return bCond;
            #endregion


            // A value still wrapped in '#' is an unresolved zpath rather than a number, and it
            // passes without further checks.
            if (atributo.Value.ToString().StartsAndEndsWith("#"))
            {
                return true;
            }

            if (val_inf == null) { val_inf = ""; }
            if (val_sup == null) { val_sup = ""; }
            if (paso_minimo == null) { paso_minimo = ""; }
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value is out of limits";

            #region resolvemos parámetros dependientes (_ZPATH_)
            // Bounds and step are resolved against this attribute before parsing, so they can come
            // from other elements.
            val_inf = ObtValorDirecto_o_de_Zpath(val_inf, atributo);
            val_sup = ObtValorDirecto_o_de_Zpath(val_sup, atributo);
            paso_minimo = ObtValorDirecto_o_de_Zpath(paso_minimo, atributo);
            #endregion

            try
            {
                mensaje_completo = atributo.Value.ToString();

                // A value that is not a number is logged as a developer error, and the check fails
                // without adding a pending entry.
                if (!Decimal.TryParse(mensaje_completo.Trim(), NumberStyles.Any, FormatoAmericano, out valor))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        mensaje_completo + " is not a number. Validate - CheckLimits", elem);
                    return false;
                }

                // Unlike checkLength, an unparsable bound here fails the check instead of being
                // ignored.
                if (val_inf.Length > 0 && !Decimal.TryParse(val_inf.Trim(), NumberStyles.Any, FormatoAmericano, out limite_superior))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        val_inf + " is not a number. Validate - CheckLimits", elem);
                    return false;
                }
                if (val_sup.Length > 0 && !Decimal.TryParse(val_sup.Trim(), NumberStyles.Any, FormatoAmericano, out limite_inferior))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        val_sup + " is not a number. Validate - CheckLimits", elem);
                    return false;
                }
                if (paso_minimo.Length > 0)
                {
                    if (!Decimal.TryParse(paso_minimo.Trim(), NumberStyles.Any, FormatoAmericano, out paso))
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                            paso_minimo + " is not a number. Validate - CheckLimits", elem);
                        return false;
                    }

                    // A zero step would make the decimal divisions below throw, so it fails early.
                    // It records the bare translated message, without the element description used
                    // by the range failures.
                    if (paso == 0)
                    {
                        AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during parsing records the bare translated message as pending and
                // fails.
                AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                return false;
            }



            // Suffix that names the element in the shown error: its Desc, plus its parent's Desc
            // when the parent is an Item. With no element or no parent it stays " - ".
            String mas_info = " - ";
            bool bValor = false;

            if (elem != null && elem.Parent != null)
            {
                if (elem.Parent is Item)
                {
                    mas_info = " - " + elem.Desc + ", " + elem.Parent.Desc + " - ";
                }
                else mas_info = " - " + elem.Desc;
            }


            // Full case: the value must lie in the range, the range must not be inverted, and both
            // the value and the whole range must be whole multiples of the step counted from the
            // minimum. With Params {"10", "2", "0.5"}, 3.5 gives (3.5 - 2) / 0.5 = 3 steps and the
            // range gives 16, so it passes. 3.3 gives 2.6 steps and fails.
            if (val_inf.Length > 0 && val_sup.Length > 0 && paso_minimo.Length > 0)
            {
                if (valor <= limite_superior && valor >= limite_inferior && limite_superior >= limite_inferior)
                {
                    decimal pasos_valor = (valor - limite_inferior) / paso;
                    decimal pasos_rango = (limite_superior - limite_inferior) / paso;
                    if (pasos_valor % 1 == 0 && pasos_rango % 1 == 0)
                    {
                        bValor = true;
                    }
                }
            }
            else if (val_inf.Length > 0 && paso_minimo.Length > 0)
            {
                // With one bound plus a step, the step is counted from zero rather than from the
                // bound. With maximum 10 and step 4, 8 passes, while 6 (1.5 steps) and 12 (above
                // the maximum) fail. The minimum-plus-step branch below works the same way.
                if (valor <= limite_superior && valor / paso % 1 == 0)
                {
                    bValor = true;
                }
            }
            else if (val_sup.Length > 0 && paso_minimo.Length > 0)
            {
                if (valor >= limite_inferior && valor / paso % 1 == 0)
                {
                    bValor = true;
                }
            }
            else if (paso_minimo.Length > 0)
            {
                // Step only: any whole multiple of the step passes, including zero and negative
                // multiples such as -6 with step 3.
                if (valor / paso % 1 == 0)
                {
                    bValor = true;
                }
            }
            else if (val_inf.Length > 0 && val_sup.Length > 0)
            {
                // Range without a step: both bounds are inclusive.
                if (valor <= limite_superior && valor >= limite_inferior)
                {
                    bValor = true;
                }
            }
            else if (val_inf.Length > 0)
            {
                // Only Params[0] given, so it acts as a maximum.
                if (valor <= limite_superior)
                {
                    bValor = true;
                }
            }
            else if (val_sup.Length > 0)
            {
                // Only Params[1] given, so it acts as a minimum.
                if (valor >= limite_inferior)
                {
                    bValor = true;
                }
            }
            else return true;

            // Success clears the entry whose text is the translated message plus the description,
            // which is exactly the text the failure branch below adds.
            if (bValor)
            {
                QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage) + " " + mas_info, elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                return true;
            }
            else
            {
                // The message handed back to the caller also carries the element description.
                errorMessage = UITextLookupConverter.Traduccion(errorMessage) + " " + mas_info;
                AnadeFalloCheckLimits(errorMessage, elem);
                return false;
            }

        }

        /// <summary>
        /// Hexadecimal form of checkLimits, working on Int32 values parsed with
        /// NumberStyles.HexNumber. As there, Params[0] is the maximum and Params[1] the minimum.
        /// Parameters are not resolved as zpaths, an unparsable bound or step is ignored instead of
        /// failing, and the step is tested as value % step == 0, counted from zero. Params {"0xFF",
        /// "0x10", "0x10"} accept 0x20 (32) and reject 0x18 (24, remainder 8).
        /// </summary>
        public static bool checkLimitsHex(Attrib elem, string[] Params, ref String errorMessage)
        {
            var val_inf = Params[0];
            var val_sup = Params[1];
            var paso_minimo = Params[2];

            var atributo = elem;

            int valor = 0;
            int limite_inferior = 0;
            int limite_superior = 0;
            int paso = 0;
            String mensaje_completo = "";

            if (atributo.Value.ToString().StartsAndEndsWith("#"))
            {
                return true;
            }

            if (val_inf == null) { val_inf = ""; }
            if (val_sup == null) { val_sup = ""; }
            if (paso_minimo == null) { paso_minimo = ""; }
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value is out limits (validate)";

            // Only a lower-case "0x" prefix is stripped. "0X1F" then fails to parse, and that
            // bound is ignored.
            if (val_inf.StartsWith("0x")) { val_inf = val_inf.Substring(2); }
            if (val_sup.StartsWith("0x")) { val_sup = val_sup.Substring(2); }
            if (paso_minimo.StartsWith("0x")) { paso_minimo = paso_minimo.Substring(2); }

            try
            {
                // The value must be a string. Anything else makes this null, the next line throws,
                // and the catch fails the check and records the pending message.
                mensaje_completo = atributo.Value as string;

                if (mensaje_completo.StartsWith("0x")) { mensaje_completo = mensaje_completo.Substring(2); }

                // Eight hex digits with the top bit set parse as negative numbers, so "FFFFFFFF"
                // gives -1. More than eight significant digits overflow and fail through the
                // catch.
                valor = Int32.Parse(mensaje_completo.Trim(), NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                return false;

            }


            if (val_inf.Length > 0)
            {
                try
                {
                    limite_superior = Int32.Parse(val_inf.Trim(), NumberStyles.HexNumber);
                }
                catch (Exception)
                {
                    val_inf = "";
                }
            }
            if (val_sup.Length > 0)
            {
                try
                {
                    limite_inferior = Int32.Parse(val_sup.Trim(), NumberStyles.HexNumber);
                }
                catch (Exception)
                {
                    val_sup = "";
                }
            }
            if (paso_minimo.Length > 0)
            {
                try
                {
                    paso = Int32.Parse(paso_minimo.Trim(), NumberStyles.HexNumber);
                    // A zero step fails at once, since the modulo tests below would divide by
                    // zero.
                    if (paso == 0)
                    {
                        AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                        return false;
                    }
                }
                catch (Exception)
                {
                    paso_minimo = "";
                }
            }
            // Every branch from here clears or records the same bare translated message, so the
            // success and failure keys match.
            if (val_inf.Length > 0 && val_sup.Length > 0 && paso_minimo.Length > 0)
            {
                if (valor <= limite_superior && valor >= limite_inferior &&
                    valor % paso == 0)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    var mas_info = " - ";
                    if (elem.GetType().Equals(typeof(Attrib)) && elem.Parent.GetType().Equals(typeof(Item)))
                    {
                        mas_info = " - " + elem.Parent.Desc + " - ";
                    }

                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            if (val_inf.Length > 0 && paso_minimo.Length > 0)
            {
                if (valor <= limite_superior && valor % paso == 0)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            if (val_sup.Length > 0 && paso_minimo.Length > 0)
            {
                if (valor >= limite_inferior && valor % paso == 0)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            if (paso_minimo.Length > 0)
            {
                if (valor % paso == 0)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            if (val_inf.Length > 0 && val_sup.Length > 0)
            {
                if (valor <= limite_superior && valor >= limite_inferior)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            if (val_inf.Length > 0)
            {
                if (valor <= limite_superior)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            if (val_sup.Length > 0)
            {
                if (valor >= limite_inferior)
                {
                    QuitaDePendientes(UITextLookupConverter.Traduccion(errorMessage), elem, CentralConsoleAndErrorManager.ErrorType.ValidationError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
                    return true;
                }
                else
                {
                    AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), elem);
                    return false;
                }

            }
            // No usable bound or step leaves nothing to check.
            return true;
        }

        /// <summary>
        /// Passes when the attribute's trimmed raw value equals Params[0]. Params[0] is resolved as
        /// a zpath when it starts with '#' and used verbatim otherwise; Params[1] is an optional
        /// condition. A resolved value is trimmed but a literal is not, so a literal with spaces
        /// around it never matches.
        /// </summary>
        public static bool checkEqual(Attrib elem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value is not equal to expected value (validate)";
                var atributo = elem;

                var e1 = Params[0];

                String par1 = "";

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 1 && !OnTrigger.EvaluateConditions(Params[1], elem, ref bCond))
                    return bCond;
                #endregion


                // Only the leading '#' is tested here, unlike the start-and-end test in
                // ObtValorDirecto_o_de_Zpath.
                if (e1.StartsWith("#"))
                {
                    par1 = ZpathOperators.ZpathObtResultado(e1, atributo).Trim();
                }
                else
                {
                    par1 = e1;
                }

                String param2 = atributo._value.Trim();

                return par1.Equals(param2);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkEqual - Exception : "
                    + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Passes when the resolved Params[0] differs from the resolved Params[1], compared exactly
        /// with case and spaces included. Params[2] is an optional condition. Params[3] and
        /// Params[4] are substituted into Params[0] as "$par(4)" and "$par(5)" before it is
        /// resolved, so Params[0] can be a zpath template built from other values.
        /// </summary>
        public static bool checkNotEqual(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Invalid value";
                var e1 = Params[0];
                // A null second parameter compares as the empty string.
                var e2 = Params[1] ?? String.Empty;

                String par4 = String.Empty, par5 = String.Empty;

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 2)
                {
                    var cnd = Params[2] ?? String.Empty;
                    if (!String.IsNullOrEmpty(cnd) && !OnTrigger.EvaluateConditions(cnd, caller, ref bCond))
                        return bCond;
                }
                #endregion

                if (Params.Length > 3)
                {
                    par4 = Params[3];
                    if (par4.StartsAndEndsWith("#"))
                    {
                        // Params[3] is resolved against the caller, while Params[4] below is
                        // resolved against the caller's parent.
                        par4 = ZpathOperators.ZpathObtResultado(par4, caller);
                    }
                }

                if (Params.Length > 4)
                {
                    par5 = Params[4];
                    if (par5.StartsAndEndsWith("#"))
                    {
                        par5 = ZpathOperators.ZpathObtResultado(par5, caller.Parent);
                    }
                }

                #region resolvemos parámetros dependientes ($par(x))
                // Substitution comes before resolution: with par4 resolved to "7", "A$par(4)"
                // becomes "A7" before the '#' test in ObtValorDirecto_o_de_Zpath.
                if (e1.Contains("$par(4)")) e1 = e1.Replace("$par(4)", par4);
                if (e1.Contains("$par(5)")) e1 = e1.Replace("$par(5)", par5);

                e1 = ObtValorDirecto_o_de_Zpath(e1, caller);

                #endregion

                #region resolvemos parámetros dependientes (_ZPATH_)
                e2 = ObtValorDirecto_o_de_Zpath(e2, caller);
                #endregion

                // The comparison is ordinal and case-sensitive, so "abc" against "ABC" counts as
                // different and passes.
                return !e1.Equals(e2);

            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkNotEqual - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Compares two values with each other, not with the attribute. Params[0] and Params[1] are
        /// each resolved as a zpath when they start with '#', and they must be equal for the check
        /// to pass; Params[2] is an optional condition. The attribute only serves as the context
        /// for the zpaths.
        /// </summary>
        public static bool checkAttribXML(Attrib elem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value is not equal to expected value (validate)";
                var atributo = elem;

                var e1 = Params[0];
                var e2 = Params[1];

                String par1 = "";
                String par2 = "";

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 2 && !OnTrigger.EvaluateConditions(Params[2], elem, ref bCond))
                    return bCond;
                #endregion


                if (e1.StartsWith("#"))
                {
                    par1 = ZpathOperators.ZpathObtResultado(e1, atributo).Trim();
                }
                else
                {
                    par1 = e1;
                }

                // A null Params[1] leaves par2 empty, so the check then passes only when Params[0]
                // resolves to the empty string.
                if (e2 != null)
                {
                    if (e2.StartsWith("#"))
                    {
                        par2 = ZpathOperators.ZpathObtResultado(e2, atributo).Trim();
                    }
                    else
                    {
                        par2 = e2;
                    }
                }
                String param2 = par2.Trim();

                return par1.Equals(param2);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull, "Validate - checkAttribXML - Exception : "
                                + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Counts the elements whose Stereotype starts with Params[0] and passes while that count
        /// is below the number from Params[1], which is literal or '#'-wrapped. Params[2], when
        /// non-empty, is a zpath choosing the elements to count; otherwise the caller's direct
        /// children are used. With a limit of 3, two matches pass and three fail.
        /// </summary>
        public static bool checkCount(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (string.IsNullOrEmpty(errorMessage)) errorMessage = "MaxElementsReached";

                String par3 = "";
                var e1 = Params[0];
                var e2 = Params[1];
                String e3 = "";

                if (e2.StartsAndEndsWith("#"))
                {
                    e3 = ZpathOperators.ZpathObtResultado(e2, caller);
                }
                else
                {
                    e3 = e2;
                }
                // int.Parse throws on a non-integer limit, and the catch turns that into a
                // developer error and a failure.
                var numElems = int.Parse(e3);

                if (Params.Length > 2)
                {
                    par3 = Params[2];
                }

                IList<DataUnit> elems;
                if (par3.Length > 0)
                {
                    // Every zpath result must be a DataUnit, or Cast throws and the check fails.
                    elems = ZpathOperators.ZPathEvaluate(par3, caller).Cast<DataUnit>().ToList();
                }
                else
                {
                    elems = caller.getAllChildren;
                }

                // The prefix match is case-sensitive, and elements without a stereotype are never
                // counted.
                int count = elems.Count(child => child.Stereotype != null && child.Stereotype.StartsWith(e1));

                return count < numElems;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull, "Validate - checkCount - Exception : "
                                + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes only when exactly one result of zpath Params[0] has the same trimmed value as
        /// this attribute, compared case-sensitively. The attribute is not excluded, so if it is
        /// among the results it is the first match. Results "A", "B", "A" for an attribute holding
        /// "A" fail. A result set with no matching value also fails.
        /// </summary>
        public static bool checkUnicity(Attrib elem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The element is not unique (validate)";
                var atributo = elem;

                var e1 = Params[0];

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 1 && !OnTrigger.EvaluateConditions(Params[1], elem, ref bCond))
                    return bCond;
                #endregion


                var ev = ZpathOperators.ZPathEvaluate(e1, atributo);

                int cont = 0;
                foreach (var at in ev)
                {
                    String cad1 = ((at as Attrib).Value as String).Trim();
                    if (cad1.Equals((atributo.Value as String).Trim()))
                    {
                        cont++;
                    }
                    // Stops as soon as a second match is seen.
                    if (cont > 1) return false;
                }

                return cont != 0;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkUnicity - Exception : "
                    + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Passes when no element from zpath Params[1], other than the caller, holds the value of
        /// Params[0] (literal, or resolved when wrapped in '#'); the comparison trims and ignores
        /// case. On a clash, with more than two parameters and a parent that has an Id, a dialog
        /// asks the user. On OK, the validation method named Params[3] in
        /// DataOperators.ValidationMethods runs with the same arguments, and its result is
        /// returned.
        /// </summary>
        public static bool checkUniqueness(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The element is not unique (validate)";
                var e1 = Params[0];

                String elem1 = "";
                var e2 = Params[1];

                // Always false here, so the case-insensitive branch below is the one that runs.
                var caseSensitive = false;

                var atributo1 = caller;

                var ev = ZpathOperators.ZPathEvaluate(e2, caller);

                int cont = 0;

                // A value wrapped in '#' on one side only matches neither branch and leaves elem1
                // empty.
                if ((!e1.StartsWith("#") && !e1.EndsWith("#")))//no es Zpath
                {
                    elem1 = e1;
                }
                else if (e1.StartsWith("#") && e1.EndsWith("#"))
                {
                    elem1 = ZpathOperators.ZpathObtResultado(e1, caller);
                }
                foreach (var at in ev)
                {
                    if (at as Attrib != atributo1 as Attrib)
                    {
                        if (caseSensitive)
                        {
                            // Each result must be an attribute holding a string. Otherwise the
                            // dereference throws and the catch fails the check.
                            if ((((at as Attrib).Value as String).Trim()).Equals(elem1.Trim()))
                            {
                                cont++;
                            }
                        }
                        else
                        {
                            String cad1 = ((at as Attrib).Value as String).ToUpper().Trim();
                            String cad2 = elem1.ToUpper().Trim();
                            if (cad1.Equals(cad2))
                            {
                                cont++;
                            }
                        }
                    }
                    // The decision is made at the first clash; later results are not looked at.
                    if (cont > 0)
                    {
                        if (Params.Length > 2)
                        {
                            //Si el nodo de agrupación tiene ID..
                            if (!String.IsNullOrEmpty((caller as Attrib).Parent.Id))
                            {
                                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                                                        UITextLookupConverter.Traduccion("IndexUsed") + Constants.NewLineString + UITextLookupConverter.Traduccion("Doyouwanttomovetherest?"),
                                                        String.Empty,
                                                        MessageBoxButton.OKCancel,
                                                        MessageBoxImage.Question);

                                if (result == MessageBoxResult.OK)
                                {
                                    // The action is found by method name. An unknown name is
                                    // reported and fails, and SingleOrDefault throws if two
                                    // methods share the name.
                                    MethodInfo meth = DataOperators.ValidationMethods.SingleOrDefault(meth_ => meth_.Name == Params[3]);
                                    if (meth == null)
                                    {
                                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error launching constraints on Element " + caller + "Unknown action : " + Params[3]);
                                        return false;
                                    }
                                    // Invoked as a static method with the caller, the full Params
                                    // array and the current message, so the action sees the same
                                    // parameters as this check.
                                    return (bool)meth.Invoke(null, new object[] { caller, Params, errorMessage });
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkUniqueness - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Makes room for an index. Every other attribute from zpath Params[1] whose integer value
        /// is at least the new index Params[0] (literal or '#'-wrapped) is raised by one. Params[4]
        /// is the highest allowed index. If any raise does not take, the attributes already raised
        /// are restored and the shift fails. New index 3 with others at 3, 4 and 7 raises 7 to 8,
        /// then 4 to 5, then 3 to 4.
        /// </summary>
        public static bool IndexShift(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Cannot increase index";
                String par1 = Params[0];
                var e1 = Params[1];
                // Params needs at least five entries, and Params[4] must parse as an integer or
                // the catch fails the shift.
                var el_max = int.Parse(Params[4]);

                var elem1 = "";

                var valorInt = 0;
                List<AttribOldValue> anteriorValores = new List<AttribOldValue>();

                if ((!par1.StartsWith("#") && !par1.EndsWith("#")))//no es Zpath
                {
                    elem1 = par1;
                }
                else if (par1.StartsWith("#") && par1.EndsWith("#"))
                {
                    elem1 = ZpathOperators.ZpathObtResultado(par1, caller);
                }

                valorInt = int.Parse(elem1);

                // Deferred query: Count, Max and the loop each rerun the filter and sort. The
                // descending natural-order sort buffers every match before the loop starts, so
                // raising values inside the loop does not change which attributes are visited.
                // Raising the highest first keeps a raised value from landing on one not yet
                // moved.
                var ev = ZpathOperators.ZPathEvaluate(e1, caller).OfType<Attrib>()
                    .Where(id => Convert.ToInt32(id.Value) >= valorInt && id != caller as Attrib)
                    .OrderByDescending(at => at.Value.ToString(), new NaturalStringComparer());

                int num_elem = ev.Count();

                int max_val = (from val in ev select int.Parse(val.Value.ToString())).Max();

                // Refused only when the shifted block would pass the current maximum and that
                // maximum plus one exceeds the limit. Others at 3, 4, 5 with new index 3 give 3 +
                // 3 = 6 > 5; with el_max 5, 6 > 5 too, so the shift fails. With el_max 8 it goes
                // ahead.
                if (valorInt + num_elem > max_val && max_val + 1 > el_max)
                {
                    errorMessage = "upper limit exceeded";
                    return false;
                }

                String oldValue = String.Empty;
                foreach (Attrib att in ev)
                {
                    oldValue = att._value;
                    int valorAnt = int.Parse(att.Value.ToString());
                    // The assignment goes through the Value property. The raw _value is then
                    // compared with its old text to see whether the change took.
                    att.Value = valorAnt + 1;

                    //Esperamos 50 mSeg como máximo para dar tiempo a la actualización del control de UI al cambiar el valor, sinó detectaremos falso válido
                    System.Threading.Thread.Sleep(50);

                    // Rollback: constraints are switched off around each restore so the restored
                    // values are not validated again, and Old_value is reset too. Only attributes
                    // already raised are in anteriorValores; the one that did not change was never
                    // added.
                    if (att._value == oldValue)
                    {
                        //TRATAMIENTO ERROR..
                        //Back Data hasta la posición error
                        foreach (AttribOldValue att2 in anteriorValores)
                        {
                            DataOperators.ConstraintsEnabled = false;
                            att2.Att.Value = att2.oldValue;
                            att2.Att.Old_value = att2.oldValue;
                            DataOperators.ConstraintsEnabled = true;
                        }

                        return false;
                    }

                    AttribOldValue item; //Guardamos el valor para backData en caso de considerar el movimiento inválido
                    item.Att = att;
                    item.oldValue = oldValue;
                    // Recorded only after the change is confirmed, so a rollback never touches an
                    // attribute that was not raised.
                    anteriorValores.Add(item);
                }

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - IndexShift - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when no other element in zpath Params[1] holds the resolved Params[0]. Attribute
        /// results are compared with the resolved Params[0] value. Other results are searched deep
        /// for an attribute named Params[2]. The optional Params[3] must parse as a boolean and
        /// turns on case sensitivity; other text throws and fails.
        /// </summary>
        public static bool checkUniqueInElement(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The element is not unique (validate)";
                var e1 = Params[0];

                var e2 = Params[1];
                var e3 = Params[2];

                var par1 = "";
                var cont = 0;

                bool caseSensitive = false;

                if (Params.Count() > 3) //Específico para check unicidad "KeyAs" (3er parámetro)
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any case, with
                    // surrounding spaces allowed. A null entry reads as false.
                    caseSensitive = Convert.ToBoolean(Params[3]);
                }


                if (e1.StartsAndEndsWith("#"))
                {
                    par1 = ZpathOperators.ZpathObtResultado(e1, caller);
                }
                else
                {
                    par1 = e1.Trim();
                }

                // An empty value is never compared, so empty fields cannot clash with each other.
                if (par1 == null || par1.Length < 1) return true; //Validamos que el elemento a comprobar esté informado

                // The result is used only when it is a List<IICFElement>. Any other collection
                // type, like a null result, makes the check fail below.
                var ev = ZpathOperators.ZPathEvaluate(e2, caller) as List<IICFElement>;

                if (ev != null)
                {
                    foreach (DataUnit elem in ev) //para child o children
                    {
                        if (elem is Attrib)
                        {
                            Attrib atributo = elem as Attrib;

                            if (atributo != caller as Attrib)
                            {
                                // Case-sensitive mode compares the trimmed text exactly. Otherwise
                                // both sides are upper-cased first, so "ab" and "AB" clash.
                                if (caseSensitive)
                                {
                                    if ((atributo.Value.ToString()).Trim() == par1.Trim())
                                    {
                                        cont++;
                                    }
                                }
                                else if ((atributo.Value.ToString()).ToUpper().Trim() == par1.ToUpper().Trim())
                                {
                                    cont++;
                                }
                            }
                        }
                        else
                        {
                            List<Attrib> atributosAd;
                            if (caseSensitive)
                            {
                                // A non-attribute result is searched through its whole subtree for
                                // attributes named Params[2] that hold the value. It counts once
                                // however many such attributes it contains.
                                atributosAd = elem.GetAllChildrenDeep(null).OfType<Attrib>().Where(at => (at._value != null) && ((at.Name == e3) && ((at._value.Trim())) == par1)).ToList();
                            }
                            else
                            {
                                atributosAd = elem.GetAllChildrenDeep(null).OfType<Attrib>().Where(at => (at._value != null) && ((at.Name == e3) && ((at._value.ToUpper().Trim())) == par1.ToUpper().Trim())).ToList();
                            }

                            //Siempre se chequeará la unicidad en los atributos hijos de un elemento que no sea un atributo. Se buscará en 
                            //el elemento en cuestión. Por este motivo, en el caso excepcional de un elemento que puede contener el atributo en cuestión, hay que 
                            //excluir el elemento de atributos si este atributo se corresponde al buscado

                            atributosAd.Remove(caller as Attrib);

                            if (atributosAd.Any())
                            {
                                cont++;
                            }
                        }
                    }
                    // Passes only when no clash was counted.
                    return (cont <= 0);
                }

                return false;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkUniqueness - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Opposite of checkUniqueInElement: passes when at least one element from zpath Params[1],
        /// other than the caller, holds the value from Params[0]. The value may sit directly on an
        /// attribute result or on a descendant attribute named Params[2]. The comparison trims both
        /// sides and is case-sensitive. Params[3] is an optional condition, and an empty value
        /// passes without a search.
        /// </summary>
        public static bool checkIfExist(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The element does not exist";
                var e1 = Params[0];

                var e2 = Params[1];
                var e3 = Params[2];

                var par1 = "";
                var cont = 0;

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 3)
                {
                    var cnd = Params[3] ?? String.Empty;
                    if (!String.IsNullOrEmpty(cnd) && !OnTrigger.EvaluateConditions(cnd, caller, ref bCond))
                        return bCond;
                }
                #endregion

                // A value wrapped in '#' on one side only matches neither branch and stays empty,
                // so the check passes.
                if ((!e1.StartsWith("#") && !e1.EndsWith("#")))//no es Zpath
                {
                    par1 = e1.Trim();
                }
                else if (e1.StartsWith("#") && e1.EndsWith("#"))
                {
                    par1 = ZpathOperators.ZpathObtResultado(e1, caller);
                }

                if (par1.Length < 1) return true; //Validamos que el elemento a comprobar esté informado

                // A result that is not a List<IICFElement> fails the check, so a missing target
                // counts as not existing.
                var ev = ZpathOperators.ZPathEvaluate(e2, caller) as List<IICFElement>;

                if (ev != null)
                {
                    foreach (DataUnit elem in ev) //para child o children
                    {
                        if (elem is Attrib)
                        {
                            if (elem as Attrib != caller as Attrib && (elem as Attrib).Value.ToString().Trim() == par1.Trim())
                            {
                                cont++;
                            }
                        }
                        else
                        {
                            // Attribute names are trimmed before comparing with Params[2];
                            // Params[2] itself is not trimmed.
                            var atributosAd = elem.GetAllChildrenDeep(null).OfType<Attrib>().Where(at => (at.Name.Trim() == e3) && (at._value != null) && (at._value.Trim() == par1.Trim())).ToList();

                            //Siempre se chequeará la unicidad en los atributos hijos de un elemento que no sea un atributo. Se buscará en 
                            //el elemento en cuestión. Por este motivo, en el caso excepcional de un elemento que puede contener el atributo en cuestión, hay que 
                            //excluir el elemento de atributos si este atributo se corresponde al buscado

                            atributosAd.Remove(caller as Attrib);

                            if (atributosAd.Any())
                            {
                                cont++;
                            }
                        }
                    }
                    return (cont != 0);
                }

                return false;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkIfExist - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Limits how many results of zpath Params[0] hold the same raw value as this attribute,
        /// compared ignoring case. Params[1] is the maximum, literal or '#'-wrapped. Params[2] is
        /// read only when exactly three parameters are given, Params[3] is an optional condition,
        /// and a Params[4] of "true" counts all results whatever their value. With maximum 1 and
        /// results "A", "a", "B", an attribute holding "A" counts 2 and fails.
        /// </summary>
        public static bool CheckMaxAttribsWithSameValue(Attrib elem, string[] Params, ref String errorMessage)
        {
            bool bIgnoreCase = false;
            var elem_check = elem;

            bool bUseXMLDef = true;

            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value checking failed (constraint) ";
                int MaxEl = 1;

                // Two to five parameters are accepted.
                if (Params.Count() < 2 || Params.Count() > 5)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Wrong number of parameters. Recived <" + Params.Count().ToString() + "> required 2 or 3", null);
                    return false;
                }

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 3 && !OnTrigger.EvaluateConditions(Params[3], elem, ref bCond))
                {
                    // Unlike most checks here, a condition that ends the check with bCond false
                    // also reports the translated message to the user.
                    if (!bCond) CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage));
                    return bCond;
                }
                #endregion

                // Params[0] must be wrapped in '#'; a literal is refused rather than read as a
                // value.
                if (!Params[0].StartsWith("#") || !Params[0].EndsWith("#"))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #1 must be a valid zpath <" + Params[0] + ">", null);
                    return false;
                }

                if (!int.TryParse(ObtValorDirecto_o_de_Zpath(Params[1],elem), out MaxEl))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #2 must be a valid integer <" + Params[1] + ">", null);
                    return false;
                }

                if (Params.Count() == 3)
                {
                    if (String.Compare(Params[2], "true", true) != 0 && String.Compare(Params[2], "false", true) != 0)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                            "Parameter #3 must be true or false <" + Params[1] + ">", null);
                        return false;
                    }

                    // bIgnoreCase only decides below whether an empty value is still checked. The
                    // count compares ignoring case either way.
                    if (String.Compare(Params[2], "true", true) == 0)
                    {
                        bIgnoreCase = true;
                    }
                }

                if (Params.Length > 4)
                {
                    if (String.Compare(Params[4], "true", true) != 0 && String.Compare(Params[4], "false", true) != 0)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                            "Parameter #5 must be true or false <" + Params[4] + ">", null);
                        return false;
                    }

                    if (String.Compare(Params[4], "true", true) == 0)
                    {
                        // With bUseXMLDef false, the count is the number of results, whatever
                        // their values.
                        bUseXMLDef = false;
                    }
                }

                var ev = ZpathOperators.ZPathEvaluate(Params[0], elem_check);

                if (ev == null)
                    return true;

                var evaluation = ev.ToList();

                if (!evaluation.Any())
                    return true;

                String elem_valor = elem._value;

                // An empty value passes unless the third parameter was "true".
                if (String.IsNullOrEmpty(elem_valor) && !bIgnoreCase)
                    return true;

                int cont = 0;

                if (bUseXMLDef)
                {
                    for (int a = 0; a < evaluation.Count(); a++)
                    {
                        // Non-attribute results are skipped. If this attribute is among the
                        // results it counts itself, so a maximum of 1 then allows no other equal
                        // value.
                        if (evaluation.ElementAt(a) is Attrib && (String.Compare((evaluation.ElementAt(a) as Attrib)._value, elem_valor, true) == 0))
                        {
                            cont++;
                        }
                    }
                }
                else
                {
                    cont = evaluation.Count();
                }

                return (cont <= MaxEl);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkValueAccordingToOtherAttribValue - Exception : "
                    + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Validates an attribute whose value is a reference that CommsMngr maps to a connection
        /// node. It needs an Attrib under an Item with exactly one IED ancestor; otherwise it
        /// reports the message and fails. The value passes in legacy mode, when empty, or when the
        /// node is not in use. A node used by a relay or SCU is refused with a dialog. Otherwise it
        /// passes if CommsMngr connects through hubs, or if a hub reachable from the connected IED
        /// has an empty OUT port compatible with the item's IED.
        /// </summary>
        public static bool CheckDirectConnections(DataUnit caller, string[] Params, ref String errorMessage)
        {
            IED elemIED = null;

            if (String.IsNullOrEmpty(errorMessage))
                errorMessage = "Value checking failed (constraint CheckDirectConnections)";

            if (caller == null || !(caller is Attrib))
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage));
                return false;
            }

            if (!(caller.Parent is Item)) //No estamos trabajando con un item de conexiones directas
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage));
                return false;
            }

            // The IED that contains the caller. Anything other than exactly one IED result is
            // treated as a wrong context.
            var ev = ZpathOperators.ZPathEvaluate("#ancestor::IED#", caller);

            if (ev == null || ev.Count() != 1 || !(ev.ElementAt(0) is IED))
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage));
                return false;
            }

            elemIED = ev.ElementAt(0) as IED;


            if (CommsMngr.IsLegacyMode(elemIED))//Configurador en uso versiones antiguas
            {
                return true; //En la opción DOnly no validamos, cualquier valor corresponde a un óptico
            }

            if (String.IsNullOrEmpty((caller as Attrib)._value))
            {
                return true;
            }

            String connNode = CommsMngr.GetConnNodeForAbsReference((caller as Attrib)._value);

            if (!CommsMngr.IsNodeInUse(connNode))//El nodo seleccionado no está asociado a ningún puerto. Estaríamos seleccionando un puerto Optil
            {
                return true;
            }
            else//El puerto seleccionado estará asociado a un IED, lo tomamos como conexión directa
            {
                IED ied = CommsMngr.GetIEDConnected2ThisNode(connNode);

                if (DataOperators.IsRelay(ied) || DataOperators.IsSCU(ied)) //Conexiones RelayHub y IEDSCU no se pueden seleccionar para conexión directa
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
                        UITextLookupConverter.Traduccion("DirectConnNotAvailable") + Constants.NewLineString + UITextLookupConverter.Traduccion("PortAlreadyInUse"), UITextLookupConverter.Traduccion(""), MessageBoxButton.OK, MessageBoxImage.Warning);

                    CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage) + "\t\t -" + DataOperators.GetChainedParentsDesc(caller));
                    return false;
                }

                // The item's IED is looked up in the ICF first. If it is absent there, it is
                // looked up as a virtual IED of the containing IED, using the identifier read from
                // the item.
                IED caller_ICF = CommsMngr.GetIED_ReferencedByItem_FromICF(caller.Parent as Item);

                if (caller_ICF == null)
                {
                    caller_ICF = (VirtualIED)CommsMngr.GetVirtualIEDRefByIdentfier_FromSCU(DataOperators.GetIEDIdentifier_FromItem(caller.Parent as Item), elemIED);
                }

                // A successful hub connection ends the check. Only a false result leads on to the
                // port search below.
                if (CommsMngr.Try2ConnectSCUandRelayViaHubs(elemIED, ied, connNode, caller_ICF, "", true))
                {
                    return true;
                }

                //Probaremos con los Hubs a los que está conectado directamente el IED al nodo seleccionado
                List<IED> ListHubsDirectlyConn = new List<IED>();

                // The candidate list starts with the connected IED and is passed to
                // GetListHubsConnectedIndirectly2Port, together with the node on the other side of
                // connNode and the exclusion list.
                ListHubsDirectlyConn.Add(ied);

                List<IED> ListToExcludeIEDs = new List<IED>();

                ListToExcludeIEDs.Add(elemIED); //Evitaremos que se pueda conectar este IED a los puertos de los hubs conectados directamente a él
                ListToExcludeIEDs.Add(ied); //Evitaremos que se pueda conectar este IED a los puertos de los hubs conectados directamente a él

                //No probamos con el nodo origen, es un puerto que no puede usar el tipo de protocolo que esté trabajando
                CommsMngr.GetListHubsConnectedIndirectly2Port(ied, CommsMngr.GetNodeConnected2ThisNode(connNode), ListHubsDirectlyConn, ListToExcludeIEDs);

                // Count is read on every pass, so any entries added to the list are scanned too.
                // One empty OUT port on any candidate with a compatible port on the item's IED is
                // enough to pass.
                for (int a = 0; a < ListHubsDirectlyConn.Count; a++)
                {
                    var ListPortsEmpty = CommsMngr.GetListEmptyPortsFromIED(ListHubsDirectlyConn[a], null, "OUT");

                    for (int b = 0; b < ListPortsEmpty.Count(); b++)
                    {
                        if (CommsMngr.GetFirstCompatiblePortFromIED(caller_ICF, ListPortsEmpty.ElementAt(b)) != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Checks that the attribute's value, used as an IED identifier, differs (ignoring case)
        /// from the identifier of every other IED in DataSource.ICF and from the id of every
        /// virtual IED held by any SCU. An empty value, or an attribute without exactly one IED
        /// ancestor, fails.
        /// </summary>
        public static bool testUniqueID(Attrib elem, string[] Params, ref String errorMessage)
        {
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Identifier not unique.";

            // Logs the call with a timestamp; Params must have at least one entry for this line.
            CentralConsoleAndErrorManager.ToConsoleTimeStamp("testUniqueID " + Params[0]);

     
            if (Params.Count() == 1 && String.Compare(Params.ElementAt(0), "item", true) == 0)
            {
                errorMessage = "ddd";
            }

            if (elem == null || String.IsNullOrEmpty(elem._value))
            {
                return false;
            }

            String id = elem._value;

            IED ied = GetIED(elem);

            if (ied == null)
            {
                return false;
            }

            for (int a = 0; a < DataSource.ICF.IEDs.Count; a++)
            {
                if (ied != DataSource.ICF.IEDs[a])
                {
                    String idRead = DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[a]);

                    if (String.Compare(id, idRead, true) == 0)
                    {
                        return false;
                    }
                }

                // This scan sits outside the test that skips the own IED, so the caller's own SCU
                // virtual IEDs are compared as well.
                if (DataOperators.IsSCU(DataSource.ICF.IEDs[a]) && DataSource.ICF.IEDs[a].VirtualIEDs != null && DataSource.ICF.IEDs[a].VirtualIEDs.virtIEDs != null) //If this IED is an scu, we check if there is a virtualIED with this identifier
                {
                    for (int b = 0; b < DataSource.ICF.IEDs[a].VirtualIEDs.virtIEDs.Count(); b++)
                    {
                        if (String.Compare(id, DataSource.ICF.IEDs[a].VirtualIEDs.virtIEDs.ElementAt(b)._id, true) == 0)
                        {
                            CentralConsoleAndErrorManager.ToConsoleTimeStamp("testUniqueID >> FOUND!");

                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rule between items. Params[0] is a zpath to items, Params[1] a count N, the next N
        /// parameters are key attribute names and the rest are dependent attribute names. Every
        /// other item whose key values equal this item's must also have equal dependent values,
        /// ignoring case. With N = 1 and names "Key" then "Dep", another item with the same Key but
        /// a different Dep makes the check fail.
        /// </summary>
        public static bool CheckItemsWithSameValueAtAttribs(Attrib attribElem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value checking failed (constraint) ";
                int a;
                int nombre_atributo_num = 1;

                if (Params.Count() < 4) //4 Parámetros mínimos
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Wrong number of parameters. Recived <" + Params.Count().ToString() + "> required <4 or more>", null);
                    return false;
                }

                if (!Params[0].StartsWith("#") || !Params[0].EndsWith("#")) //Zpath de búsqueda del padre existente de forma error si no es correcto
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #1 must be a valid zpath <" + Params[0] + ">", null);
                    return false;
                }

                if (!int.TryParse(Params[1], out nombre_atributo_num)) //Número de atributos a comparar. Si no se puede convertir es error
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #2 must be a valid integer <" + Params[1] + ">", null);
                    return false;
                }

                // At least one dependent name must follow the N key names, so with N = 2 the
                // minimum is 5 parameters.
                if (Params.Count() < 2 + nombre_atributo_num + 1) //El recuento debe dar para que haya atributos y valores de los mismos
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Wrong number of parameters <" + Params.Count().ToString() + ">", null);
                    return false;
                }

                var e1 = Params[0];

                var atributo1 = attribElem; //caller

                // Attributes whose parent is not an Item are not checked.
                if (attribElem.Parent is Item == false) //No estamos trabajando con un item
                {
                    return true;
                }

                var ev = ZpathOperators.ZPathEvaluate(e1, atributo1);
                if (ev == null)
                    return true;
                var evaluation = ev.ToList();

                if (!evaluation.Any())
                    return true;

                Item pItem = atributo1.Parent as Item;

                List<String> ListAtribNames = new List<String>(); //Atributos en el item a comparar
                List<String> ListAtribValues = new List<String>(); //Valores de los atributos en el item a comparar

                a = 2;
                while (a < 2 + nombre_atributo_num)
                {
                    ListAtribNames.Add(Params.ElementAt(a));
                    ListAtribValues.Add("");
                    a++;
                }

                a = 0;
                // The caller's values come from its item's direct attributes, by the first
                // case-insensitive name match, while other items are searched through their
                // subtree by DoesItemMatchAttribsValues. A name the caller lacks stays "", which
                // only matches an item whose attribute is empty.
                while (a < ListAtribNames.Count())
                {
                    int b = 0;
                    while (b < pItem.Attributes.Count())
                    {
                        if (String.Compare(ListAtribNames[a], pItem.Attributes[b].Name, true) == 0)
                        {
                            ListAtribValues[a] = pItem.Attributes[b]._value;
                            break;
                        }
                        b++;
                    }
                    a++;
                }


                List<String> ListAtribNamesFilter = new List<String>(); //Atributos en los items de lista filtrada
                List<String> ListAtribValuesFilter = new List<String>(); //Valores de los atributos en los items de lista filtrada

                a = 2 + nombre_atributo_num;
                while (a < Params.Count())
                {
                    ListAtribNamesFilter.Add(Params.ElementAt(a));
                    ListAtribValuesFilter.Add("");
                    a++;
                }

                a = 0;
                while (a < ListAtribNamesFilter.Count())
                {
                    int b = 0;
                    while (b < pItem.Attributes.Count())
                    {
                        if (String.Compare(ListAtribNamesFilter[a], pItem.Attributes[b].Name, true) == 0)
                        {
                            ListAtribValuesFilter[a] = pItem.Attributes[b]._value;
                            break;
                        }
                        b++;
                    }
                    a++;
                }


                a = 0;
                while (a < evaluation.Count())
                {
                    if (evaluation.ElementAt(a) is Item)
                    {
                        Item pIt = evaluation.ElementAt(a) as Item;
                        // The caller's own item is skipped. An item lacking any key attribute does
                        // not match and is ignored.
                        if (pIt != pItem)
                        {
                            if (DoesItemMatchAttribsValues(pIt, ListAtribNames, ListAtribValues))
                            {
                                if (!DoesItemMatchAttribsValues(pIt, ListAtribNamesFilter, ListAtribValuesFilter))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    a++;
                }

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkValueAccordingToOtherAttribValue - Exception : "
                    + e.Message, attribElem);
                return false;
            }

        }

        /// <summary>
        /// Counts the other items from zpath Params[0] whose attributes, named in Params[3] onward
        /// (Params[2] of them), hold the same values as the caller's item, ignoring case. It passes
        /// while that count is at most Params[1]. With a maximum of 0, any other item sharing all
        /// those values fails the check; with 1, one such item is allowed.
        /// </summary>
        public static bool CheckMaxItemsWithSameValueAtAttribs(DataUnit caller, string[] Params, ref String errorMessage)
        {
            int a;

            int numero_items = 0;

            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Value checking failed (constraint) ";

                int nombre_atributo_num = 1; //Número de nombres de atributo a revisar
                int maxItems = 0;

                if (Params.Count() < 4)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Wrong number of parameters. Recived <" + Params.Count().ToString() + "> required <4 or more>", null);
                    return false;
                }

                if (!Params[0].StartsWith("#") || !Params[0].EndsWith("#"))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #1 must be a valid zpath <" + Params[0] + ">", null);
                    return false;
                }

                if (!int.TryParse(Params[1], out maxItems))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #2 must be a valid integer <" + Params[1] + ">", null);
                    return false;
                }

                if (!int.TryParse(Params[2], out nombre_atributo_num))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Parameter #3 must be a valid integer <" + Params[1] + ">", null);
                    return false;
                }

                if (Params.Count() < 3 + nombre_atributo_num)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Wrong number of parameters <" + Params.Count().ToString() + ">", null);
                    return false;
                }

                // The caller may be an Item, or an attribute that is mapped to its Item ancestor
                // through DataOperators.GetParent.
                if (!(caller is Attrib) && !(caller is Item))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Error at caller type. Only items and attribs are allowed", null);
                    return false;
                }

                DataUnit pItem = null;

                if (caller is Attrib)
                {
                    pItem = DataOperators.GetParent(caller, typeof(Item));
                    if (pItem == null)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                            "Error at caller: attrib's ancestor must be an item", null);
                        return false;
                    }
                    pItem = pItem as Item;
                }
                else
                {
                    pItem = caller as Item;
                }

                var ev = ZpathOperators.ZPathEvaluate(Params[0], caller);
                if (ev == null)
                    return true;
                var evaluation = ev.ToList();

                if (!evaluation.Any())
                    return true;

                List<String> ListAtribNames = new List<String>(); //Atributos en el item a comparar
                List<String> ListAtribValues = new List<String>(); //Valores de los atributos en el item a comparar

                a = 3;
                while (a < 3 + nombre_atributo_num)
                {
                    ListAtribNames.Add(Params.ElementAt(a));
                    ListAtribValues.Add("");
                    a++;
                }

                a = 0;
                while (a < ListAtribNames.Count())
                {
                    // Values come from the first attribute in the item's subtree with a matching
                    // name, ignoring case. Missing names stay "".
                    foreach (Attrib att in pItem.GetAllChildrenDeep(null).OfType<Attrib>())
                    {
                        if (String.Compare(ListAtribNames[a], att.Name, true) == 0)
                        {
                            ListAtribValues[a] = att._value;
                            break;
                        }
                    }
                    a++;
                }

                a = 0;
                while (a < evaluation.Count())
                {
                    // Non-item results and the caller's own item are skipped, so the maximum
                    // counts other items only.
                    if ((evaluation.ElementAt(a) is Item) && (((evaluation.ElementAt(a)) as Item) != (pItem as Item)))
                    {
                        if (DoesItemMatchAttribsValues(evaluation.ElementAt(a) as Item, ListAtribNames, ListAtribValues))
                        {
                            numero_items++;
                        }
                    }
                    a++;
                }

                return (numero_items <= maxItems);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - CheckMaxItemsWithSameValueAtAttribs - Exception : " + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when the value resolved from zpath Params[0] equals Params[1] (literal or
        /// '#'-wrapped) after trimming. Params[2] is an optional condition. The caller must be an
        /// Attrib, since the cast throws otherwise and the catch fails the check. An empty zpath
        /// result also fails.
        /// </summary>
        public static bool checkFilter(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "InvalidValueOrElement";
                var atributo = (Attrib)caller;

                var e1 = Params[0];
                var e2 = Params[1];

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 2 && !OnTrigger.EvaluateConditions(Params[2], caller, ref bCond))
                    return bCond;
                #endregion

                String elementoResult = ZpathOperators.ZpathObtResultado(e1, atributo);

                if (String.IsNullOrEmpty(elementoResult))
                {
                    return false;
                }

                #region resolvemos parámetros dependientes (_ZPATH_)
                e2 = ObtValorDirecto_o_de_Zpath(e2, atributo);
                #endregion

                return elementoResult.Trim().Equals(e2.Trim());
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkFilter - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when the number from Params[1] is at most the limit from Params[0]. Params[2] is
        /// an optional condition, and Params[3] is a value substituted for "$par(4)" in Params[0].
        /// A limit of 0 fails and records the pending message, and an empty limit fails; if either
        /// side does not parse, the check passes. With a limit of 10, 9.5 passes and 12.5 fails.
        /// </summary>
        public static bool checkLesser(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                double limitValue = 0, checkedValue = 0;

                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "InvalidValueOrElement";

                var e1 = Params[0];
                var e2 = Params[1];

                String par4 = String.Empty;

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 2)
                {
                    var cnd = Params[2] ?? String.Empty;
                    if (!String.IsNullOrEmpty(cnd) && !OnTrigger.EvaluateConditions(cnd, caller, ref bCond))
                        return bCond;
                }
                #endregion

                if (Params.Length > 3)
                {
                    par4 = Params[3];
                    if (par4.StartsAndEndsWith("#"))
                    {
                        par4 = ZpathOperators.ZpathObtResultado(par4, caller);
                    }
                }

                string elementoResult;
                #region resolvemos parámetros dependientes ($par(x))
                // After substitution, Params[0] may be literal or a zpath. Without the placeholder
                // it is always sent to ZpathObtResultado.
                if (e1.Contains("$par(4)"))
                {
                    e1 = e1.Replace("$par(4)", par4);
                    elementoResult = ObtValorDirecto_o_de_Zpath(e1, caller);
                }
                else
                {
                    elementoResult = ZpathOperators.ZpathObtResultado(e1, caller);
                }
                #endregion

                if (String.IsNullOrEmpty(elementoResult))
                {
                    return false;
                }

                #region resolvemos parámetros dependientes (_ZPATH_)
                e2 = ObtValorDirecto_o_de_Zpath(e2, caller);
                #endregion

                if (e2.Length > 0)
                {
                    try
                    {
                        checkedValue = Double.Parse(e2.Trim(), FormatoAmericano);
                    }
                    catch (Exception)
                    {
                        e2 = "";
                    }
                }

                if (elementoResult.Length > 0)
                {
                    try
                    {
                        limitValue = Double.Parse(elementoResult.Trim(), FormatoAmericano);

                        // Zero as the limit is refused outright, even for a checked value of 0 or
                        // below.
                        if (limitValue == 0)
                        {
                            AnadeFalloCheckLimits(UITextLookupConverter.Traduccion(errorMessage), caller);
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        elementoResult = "";
                    }
                }

                // Both numbers must have parsed; a cleared string marks a side that did not.
                if (e2.Length > 0 && elementoResult.Length > 0)
                {
                    return checkedValue <= limitValue;
                }

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkLesser - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when every attribute from zpath Params[1] has a trimmed value listed in
        /// Params[0]. Params[0] is literal or '#'-wrapped text holding comma-separated values
        /// between '{' and '}'. Params[2] is an optional condition. Params is first passed by
        /// reference to OnTrigger.ResolveParametersDependency, so the array may be replaced before
        /// any entry is read. With "{A,B,C}", values "A" and "C" pass and "D" fails.
        /// </summary>
        public static bool checkValidValuesInList(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                string sListValues = string.Empty;

                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Data is not allowed as part of a DataSet (validate)";

                var atributo = caller;

                OnTrigger.ResolveParametersDependency(ref Params, caller, caller); //Resolvemos si existen dependencias de otros elementos

                #region validar si existe condición
                var bCond = true;
                if (Params.Length > 2 && !OnTrigger.EvaluateConditions(Params[2], caller, ref bCond))
                    return bCond;
                #endregion

                if (Params[0].StartsAndEndsWith("#"))
                {
                    sListValues = ZpathOperators.ZpathObtResultado(Params[0], caller);
                }
                else
                {
                    sListValues = Params[0];
                }

                #region obtener los valores válidos del String sListValues
                // Only the first '{' and the first '}' are used. Entries are not trimmed, so "{A,
                // B}" holds " B", and an attribute holding "B" fails. Text with no '}' makes
                // Substring throw, and the catch fails the check.
                int i = sListValues.IndexOf("{");
                int f = sListValues.IndexOf("}");

                String sListNoBraces = sListValues.Substring(i + 1, f - i - 1);

                String[] SeparadorComas = sListNoBraces.Split(',');
                #endregion

                var elementosBuscados = ZpathOperators.ZPathEvaluate(Params[1], atributo);
                // A null result passes. Results must all be attributes, or the cast in the loop
                // throws and the check fails.
                if (elementosBuscados != null)
                {
                    foreach (Attrib att in elementosBuscados)
                    {
                        if (!SeparadorComas.Contains(att.Value.ToString().Trim()))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkforRef61850InDataSet - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Compares the first results of two zpaths, Params[0] and Params[1], evaluated without the
        /// caller as context. It passes when their trimmed string values are equal, and a zpath
        /// with no result fails the check.
        /// </summary>
        public static bool CheckInterfaceTypes(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Ports are not compatible for connecting (validate)";

                String par1 = Params[0];
                var e2 = Params[1];

                var ev = ZpathOperators.ZPathEvaluate(par1);

                if (!ev.Any())//Si no existe el elemento
                {
                    return false;
                }

                String par2 = (ev.ElementAt(0) as Attrib).Value as String;

                ev = ZpathOperators.ZPathEvaluate(e2);

                if (!ev.Any())//Si no existe el elemento
                {
                    return false;
                }

                String par3 = (ev.ElementAt(0) as Attrib).Value as String;

                return par2.Trim().Equals(par3.Trim());
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - CheckInterfaceTypes - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when the attribute's trimmed value equals Params[0] trimmed, or when zpath
        /// Params[1] finds nothing. ReturnValue ends as Params[0] after a pass and as the
        /// attribute's current value after a mismatch. The attribute itself is not changed by this
        /// method.
        /// </summary>
        public static bool ForceAttribValue(Attrib elem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The value to be forced has not been found (validate)";
                var atributo = elem;

                var e1 = Params[0];
                var e2 = Params[1];

                var par1 = e1;

                // Set before the lookup, so both passing paths leave Params[0] in ReturnValue.
                Validate.ReturnValue = par1;

                var ev = ZpathOperators.ZPathEvaluate(e2, atributo);

                if (!ev.Any()) //Si no existe el elemento no retornamos error y no modificamos el valor
                {
                    return true;
                }

                String elementoEvaluado = (atributo.Value as String);

                if (elementoEvaluado.Trim().Equals(par1.Trim()))
                {
                    return true;
                }
                else
                {
                    par1 = (atributo.Value as String);
                    Validate.ReturnValue = par1;
                    return false;
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - ForceAttribValue - Exception : "
                    + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Passes unless another attribute among the results of zpath Params[0] holds the same
        /// trimmed value, compared case-sensitively. The rule only applies when zpath Params[1]
        /// finds at least one element; with no results from either zpath, the check passes.
        /// </summary>
        public static bool CheckRefUniquenessUnderCondition(Attrib elem, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "In the list of elements there isn't a unique element that meets condition (validate)";

                var atributo = elem;

                var par2 = Params[1];

                var evElems = ZpathOperators.ZPathEvaluate(Params[0], atributo); //Lista de elementos a evaluar su unicidad en la condición
                if (evElems == null)
                    return true;
                List<IICFElement> evaluationElems = evElems.ToList();

                if (!evaluationElems.Any())
                    return true;

                var evUnique = ZpathOperators.ZPathEvaluate(par2, atributo); //Elemento único

                var evaluationUnique = evUnique;

                if (!evaluationUnique.Any())
                    return true;

                String elem1 = (atributo.Value as String).Trim();

                // Every result must be an Attrib holding a string. Otherwise the cast or
                // dereference throws and the catch fails the check.
                foreach (Attrib att in evaluationElems)
                {
                    if ((!att.Equals(atributo)) && (att.Value as String).Trim().Equals(elem1))
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - CheckRefUniquenessUnderCondition - Exception : " + e.Message, elem);
                return false;
            }
        }

        /// <summary>
        /// Checks a group of image references: the results of zpath Params[0] plus the caller, each
        /// a text of three ':'-separated parts read as type, source and id. Every non-empty
        /// reference must have an extension allowed by the comma list Params[1], per
        /// CheckImageFormats. It must also share the first reference's type and source, ignoring
        /// case. A Params[2] of "size:same" also requires each image to match the first one's size.
        /// </summary>
        public static bool CheckAllowedImageFormatsCtr(DataUnit caller, string[] Params, ref String errorMessage)
        {
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "trl:The image format is not allowed (validate)";
            String zpathSerch;
            char[] separator = { ':' };
            String[] imageReference = new String[3];
            bool isFirstReference = false;
            bool checkImageSizes = false;

            if (Params == null || Params.Count() < 2 || Params.Count() > 3)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "CheckAllowedImageFormatsCtr: parameters error", caller);
                return false;
            }

            if ((caller is Attrib) && (caller as Attrib).Value == null) //Empty imageCondition by default so break.
                return true;

            if ((caller is Attrib) && string.IsNullOrEmpty((caller as Attrib).Value.ToString())) //Empty imageCondition on preferences so break;
                return true;

            if (Params.Count() == 3 && String.Compare(Params[2], "size:same", true) == 0)
            {
                checkImageSizes = true;
            }
            zpathSerch = Params[0];

            var evElems = ZpathOperators.ZPathEvaluate(zpathSerch, caller); //Elemento validar
            if (evElems == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningNone,
                    zpathSerch, caller);
                return false;
            }
            List<IICFElement> evaluationElems = evElems.ToList();

            // The caller is appended when the zpath does not return it, so its own reference is
            // always checked.
            if (!evaluationElems.Contains(caller)) //Si no está inluído el elemento hijo que estamos chequeando lo añadimos
                evaluationElems.Add(caller);

            var evHMI = ZpathOperators.ZPathEvaluate("#ancestor::HMI#", caller); //HMI1
            if (evHMI == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningNone,
                    "#ancestor::HMI#", caller);
                return false;
            }
            // The HMI ancestor is used only for the SVG catalog size comparison.
            HMI HMI1 = evHMI.ElementAt(0) as HMI;


            if (evaluationElems.Any())
            {
                foreach (Attrib att in evaluationElems)
                {
                    if (att.Value != null && !string.IsNullOrEmpty(att.Value as String))
                    {
                        // Empty parts are dropped before counting, so "png::a.png" has two parts
                        // and is reported as a format error. For "png:file:logo.png",
                        // CheckImageFormats gets type "png" and id "logo.png".
                        String[] refArray = (att.Value as String).Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (refArray.Length != 3)
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                                "Reference format error: <" + att.Value + ">", caller);
                            return false;
                        }
                        if (!CheckImageFormats(Params[1], refArray[0], refArray[2], ref errorMessage))
                        {
                            CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("WrongFormatAtImageReference") + "\t\t -" + DataOperators.GetChainedParentsDesc(caller));
                            return false;
                        }
                        // The first non-empty reference becomes the one every later reference is
                        // compared with.
                        if (isFirstReference == false)
                        {
                            imageReference[0] = refArray[0];
                            imageReference[1] = refArray[1];
                            imageReference[2] = refArray[2];
                            isFirstReference = true;
                        }
                        else
                        {
                            if (String.Compare(imageReference[0], refArray[0], true) != 0)
                            {
                                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ImageFormatsAreDifferent"));
                                // A type or source mismatch records a pending failure under this
                                // fixed text, which the full pass at the end removes.
                                AnadeAPendientes("Different image formats not allowed: ", caller);
                                return false;
                            }

                            if (String.Compare(imageReference[1], refArray[1], true) != 0)
                            {
                                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage));
                                AnadeAPendientes("Different image formats not allowed: ", caller);
                                return false;
                            }

                            if (checkImageSizes)
                            {

                                // IsSVGFile is asked about the first reference's id. Otherwise the
                                // first reference's type and source pick the comparison: an "svg"
                                // type needs the "catalog" source, a "file" source compares image
                                // files, and any other non-svg reference is not size-checked.
                                if (CYMEMEX_HMI_ImgMngr.IsSVGFile(imageReference[2]))
                                {//referencia a id de SVG
                                    if (!ImageSizeAtSVGCatalogAreEqual(HMI1, imageReference[0] + ":" + imageReference[1] + ":" + imageReference[2], refArray[0] + ":" + refArray[1] + ":" + refArray[2]))
                                    {
                                        return false;
                                    }
                                }
                                else if (String.Compare(imageReference[0], "svg", true) == 0)
                                {//A referencia a fichero svg
                                    if (String.Compare(imageReference[1], "catalog", true) == 0)
                                    {//Referencia a catalogo
                                        if (!ImageSizeAtSVGCatalogAreEqual(HMI1, imageReference[0] + ":" + imageReference[1] + ":" + imageReference[2], refArray[0] + ":" + refArray[1] + ":" + refArray[2]))
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMax,
                                            "Unhandled SVG from <" + imageReference[1] + ">", caller);
                                        return false;
                                    }
                                }
                                else if (String.Compare(imageReference[1], "file", true) == 0)
                                {//A nombre de archivo
                                    // The ids are joined to
                                    // GlobalVariables.IToolTempImagesFolderPath by plain
                                    // concatenation.
                                    if (!ImageSizeAtFilesAreEqual(GlobalVariables.IToolTempImagesFolderPath + imageReference[2], GlobalVariables.IToolTempImagesFolderPath + refArray[2], ref errorMessage))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when every reference agrees, so a pending entry left by an earlier
            // mismatch is cleared here.
            QuitaDePendientes("Different image formats not allowed: ", caller, CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin);
            return true;
        }
        /// <summary>
        /// checks using regular expressions. If no a valid match, return false
        /// </summary>
        /// <param name="caller">Object calling the validation</param>
        /// <param name="Params">Parameter array
        /// 1.-regular expression to find in the string
        /// 2.-optional, zpath of the object to validate. If it is not defined the value of the caller is
        /// validated
        /// 3.-optional condition. If it is not satisfied the validation is passed.
        /// 4.-optional error message to show in red, in the error list.
        /// </param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CheckValidString(DataUnit caller, string[] Params, ref string errorMessage)
        {
            String strTest = string.Empty;
            bool check = true;
            if (string.IsNullOrEmpty(errorMessage)) errorMessage = UITextLookupConverter.Traduccion("StringHasInvalidCharacters");

            if (Params == null || Params.Length == 0)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "CheckValidString: parameters error", caller);
                return false;
            }

            try
            {
                #region validate condition
                // A condition that ends the check returns the value EvaluateConditions left in
                // check, which starts as true.
                if (Params.Length > 2 && !OnTrigger.EvaluateConditions(Params[2], caller, ref check))
                    return check;
                #endregion


                if (Params.Length > 1)
                    strTest = Params[1];

                // With no second parameter, the caller attribute's value is tested. A second
                // parameter wrapped in '#' is resolved as a zpath, and any other second parameter
                // is tested as literal text.
                if (string.IsNullOrEmpty(strTest))
                {
                    // A caller that is not an Attrib leaves the tested text empty.
                    if (caller is Attrib)
                        strTest = (caller as Attrib).Value.ToString();
                }

                else
                {
                    if (Params[1].StartsAndEndsWith("#"))
                        strTest = ZpathOperators.ZpathObtResultado(Params[1], caller);
                }

                // The pattern is not anchored, so the whole text must come back as a single match.
                // "[a-z]+" passes "abc", fails "ab1" (match "ab") and fails "ab-cd" (two matches).
                // A pattern that can match empty text, such as "[a-z]*", also yields an empty
                // match at the end, so "abc" gives two matches and fails.
                var matches = Regex.Matches(strTest, Params[0], RegexOptions.None);
                if (matches.Count == 1 && matches[0].Value == strTest)
                    check = true;
                else
                    check = false;

                return check;
            }
            catch (Exception e)
            {
                // Errors such as an invalid pattern go to ThrowErrorDeveloper with the translated
                // message, the exception text and the parent chain.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion(errorMessage) + "\t\t -" + e.Message + "\t\t -" + DataOperators.GetChainedParentsDesc(caller));
                return false;
            }
        }


        /// <summary>
        /// Limits how many other items share set bits in two masks. Params[0] is a zpath to the
        /// items, with "$par(3)" replaced by the value resolved from Params[2]. Params[1] is the
        /// maximum, and Params[3] and Params[4] are zpaths to the first and second mask elements.
        /// For each first-mask attribute, the items that hold it as "true" are gathered; the check
        /// fails if more than the maximum of them match a second-mask attribute set to "true".
        /// </summary>
        public static bool CheckValidMaskcombinationInDNP3Cmds(DataUnit caller, string[] Params, ref string errorMessage)
        {
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = UITextLookupConverter.Traduccion("InvalidMaskCombination") + " " + UITextLookupConverter.Traduccion("AlreadyInUse");

            if (Params.Count() < 5)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "Wrong number of parameters. Recived <" + Params.Count().ToString() + "> required <5 or more>", null);
                return false;
            }

            if (!Params[0].StartsWith("#") || !Params[0].EndsWith("#"))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "Parameter #1 must be a valid zpath <" + Params[0] + ">", null);
                return false;
            }

            int maximo = 0;

            if (!int.TryParse(Params[1], out maximo))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "Parameter #2 must be a valid integer <" + Params[1] + ">", null);
                return false;
            }

            // The caller's Item ancestor, which is left out of the comparison.
            var caller_aux = DataOperators.GetParent(caller, typeof(Item));

            // Params[2] is passed straight to ZpathObtResultado, without the '#' test applied to
            // Params[3] and Params[4].
            String par3 = ZpathOperators.ZpathObtResultado(Params[2], caller);

            var evElems = ZpathOperators.ZPathEvaluate(Params[0].Replace("$par(3)", par3), caller);
            if (evElems == null)
                return true;

            List<IICFElement> evaluationElems = evElems.ToList();

            if (!evaluationElems.Any())
                return true;

            DataUnit firstMask = null;
            DataUnit secondMask = null;


            // A mask parameter not wrapped in '#' leaves that mask null.
            if (Params[3].StartsAndEndsWith("#"))
                firstMask = ZpathOperators.ZPathEvaluateGetFirst(Params[3], caller) as DataUnit;

            if (Params[4].StartsAndEndsWith("#"))
                secondMask = ZpathOperators.ZPathEvaluateGetFirst(Params[4], caller) as DataUnit;

            List<Item> items = new List<Item>();

            foreach (Attrib childInMask1 in firstMask.getAllChildren.OfType<Attrib>())
            {
                foreach (Item item in evaluationElems)
                {
                    if (item != (caller_aux as Item))
                    {
                        // An item is gathered when its subtree has an attribute named like the
                        // mask attribute, under a parent named like the first mask, whose text
                        // reads "true" in any case and equals the mask attribute's text exactly.
                        // So only first-mask attributes whose text reads true gather items.
                        if (item.GetAllChildrenDeep(null).OfType<Attrib>().SingleOrDefault(at => at.Name.Trim() == childInMask1.Name.Trim() && at.Value.ToString().ToLower() == "true" && at.Value.ToString() == childInMask1.Value.ToString() && at.Parent.Name.Trim() == firstMask.Name.Trim()) != null)
                            items.Add(item);
                    }
                }

                foreach (Attrib childInMask2 in secondMask.getAllChildren.OfType<Attrib>())
                {
                    // With maximum 0, the caller has first-mask bit A and second-mask bit B set.
                    // One other item with both A and B "true" makes the count 1 > 0, and the check
                    // fails.
                    if (childInMask2.Value.ToString().ToLower() == "true" && items.Where(it => it.GetAllChildrenDeep(null).OfType<Attrib>().SingleOrDefault(at => at.Name == childInMask2.Name && at.Parent.Name == secondMask.Name).Value.ToString() == childInMask2.Value.ToString()).Count() > maximo)
                    {
                        return false;
                    }
                }

                // The gathered items belong to one first-mask attribute only, so the list is
                // emptied before the next one.
                items.Clear();
            }

            return true;
        }

        /// <summary>
        /// <para>Check if the source is not empty</para>
        /// </summary>
        /// <param name="caller">Object which evaluates the function</param>
        /// <param name="Params">Optional path to get things</param>
        /// <param name="errorMessage">Message to be shown</param>
        /// <returns>true when caller has children</returns>
        public static bool CheckNotEmpty(DataUnit caller, string[] Params, ref string errorMessage)
        {
            IICFElement element = null;

            if (String.IsNullOrEmpty(errorMessage)) errorMessage = UITextLookupConverter.Traduccion("GroupCannotBeEmpty");

            try
            {
                // The zpath's first result is checked when there is one. An empty parameter list,
                // or a zpath with no result, falls back to the caller.
                if (Params.Length != 0)
                    element = ZpathOperators.ZPathEvaluateGetFirst(Params[0], caller);

                if (element == null)
                    element = caller;

                // An attribute fails only on an empty value text and otherwise reaches the final
                // pass. Other elements pass when they have at least one direct child.
                if (element is Attrib)
                {
                    if (string.IsNullOrEmpty((element as Attrib).Value.ToString()))
                        return false;
                }
                else
                    return element.getAllChildren.Count > 0;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError,
                    CentralConsoleAndErrorManager.ErrorDetails.WarningMin, ex.Message, null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes unless another child of the first element found by zpath Params[0] has the same
        /// XML property value as the caller, for the property named by Params[1]. If the zpath
        /// finds nothing, the check passes.
        /// </summary>
        public static bool CheckUniqueAccordingToXmlAttribValue(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "In the list of elements there isn't a unique element that meets condition (validate)";

                string SearchZpath = Params[0];
                string XmlAttribName = Params[1];

                IICFElement uniqueRestrictionDataUnit = ZpathOperators.ZPathEvaluateGetFirst(SearchZpath, caller);

                if (uniqueRestrictionDataUnit == null)
                    return true;//El elemento de búsqueda no existe

                // The first letter is upper-cased to form the property name, so "name" and "Name"
                // read the same property. An empty Params[1] throws, and the catch fails the
                // check.
                string XmlAttribNameResultado = Char.ToUpper(XmlAttribName[0]) + XmlAttribName.Substring(1);

                var expectedXmlAttribValue = caller.GetXmlPropertyValue(XmlAttribNameResultado);

                foreach (DataUnit at in uniqueRestrictionDataUnit.getAllChildren)
                {
                    // Only direct children are compared, and the caller is skipped through Equals.
                    if ((!at.Equals(caller)) && at.GetXmlPropertyValue(XmlAttribNameResultado) == expectedXmlAttribValue)
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - CheckRefUniquenessUnderCondition - Exception : " + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when the element named by Params[0] exists. A '#'-wrapped zpath must return at
        /// least one result, and a '%'-wrapped reference must be found by
        /// DataOperators.GetReferencedElement. Params[1] is an optional condition, and Params[2] is
        /// a value substituted for "$par(3)" in Params[0]. Any other form of Params[0] fails.
        /// </summary>
        public static bool checkExistance(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The element does not exist";
                var e1 = Params[0];

                DataUnit eResult = null; //Elemento en el Caso de %Iedcbk%
                bool bCond = true;

                String par3 = String.Empty;

                if (Params.Length > 1)
                {
                    var cnd = Params[1] ?? String.Empty;
                    if (!String.IsNullOrEmpty(cnd) && !OnTrigger.EvaluateConditions(cnd, caller, ref bCond))
                        return bCond;
                }

                if (Params.Length > 2)
                {
                    par3 = Params[2];
                    if (par3.StartsAndEndsWith("#"))
                    {
                        par3 = ZpathOperators.ZpathObtResultado(par3, caller);
                    }
                }

                #region resolvemos parámetros dependientes ($par(x))
                if (e1.Contains("$par(3)"))
                {
                    e1 = e1.Replace("$par(3)", par3);
                }
                #endregion

                #region Tipo Zpath
                if (e1.StartsAndEndsWith("#"))
                {
                    // A zpath with no results falls through to the final test, where eResult is
                    // still null, so the check fails.
                    if (ZpathOperators.ZPathEvaluate(e1.Trim(), caller).Any())
                        return true;
                }
                #endregion

                #region Tipo Referencia a un elemento mediante el campo Desc (%Iedcbk%)
                else if (e1.StartsAndEndsWith("%")) //Elemento de búsqueda por Desc
                {
                    eResult = DataOperators.GetReferencedElement(e1, null, false, true);
                }
                #endregion

                return eResult != null;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - checkExistance - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Counts the distinct values, ignoring case, among the results of zpath Params[0]. It
        /// passes when that count is at most the number from Params[1], which is literal or
        /// '#'-wrapped. Params[3] filters the results first: "Equals" keeps attributes whose raw
        /// value equals Params[2], "NotEquals" keeps those that differ, and any other text keeps
        /// all. Params[4] is an optional condition.
        /// </summary>
        public static bool CheckLessNumberElements(DataUnit caller, string[] Params, ref String errorMessage)
        {
            try
            {
                if (String.IsNullOrEmpty(errorMessage)) errorMessage = "The max number is reached";

                var e1 = Params[0];
                String par2 = Params[1];
                String par3 = "";
                String condicion = Params[2];
                String comparador = Params[3];

                bool bCond = true;

                #region validar si existe condición
                if (Params.Length > 4)
                {
                    var cnd = Params[4] ?? String.Empty;
                    if (!String.IsNullOrEmpty(cnd) && !OnTrigger.EvaluateConditions(cnd, caller, ref bCond))
                        return bCond;
                }
                #endregion

                // A result that is not a List<IICFElement> counts as no elements.
                var ev = ZpathOperators.ZPathEvaluate(e1, caller) as List<IICFElement>;
                var evaluationFiltered = new List<IICFElement>();
                var evaluationDistinct = new List<IICFElement>();
                int num_elementos = 0;
                if (ev != null)
                {
                    List<IICFElement> evaluation = ev.ToList();


                    for (int a = 0; a < evaluation.Count(); a++)
                    {
                        // Both filters compare exactly, case included, and drop non-attribute
                        // results.
                        switch (comparador)
                        {
                            case "NotEquals":
                                if (evaluation.ElementAt(a) is Attrib && (((evaluation.ElementAt(a)) as Attrib)._value != condicion))
                                {
                                    evaluationFiltered.Add(evaluation.ElementAt(a));
                                }
                                break;
                            case "Equals":
                                if (evaluation.ElementAt(a) is Attrib && (((evaluation.ElementAt(a)) as Attrib)._value == condicion))
                                {
                                    evaluationFiltered.Add(evaluation.ElementAt(a));
                                }
                                break;
                            case "Ignore":
                            default:
                                evaluationFiltered.Add(evaluation.ElementAt(a));
                                break;
                        }
                    }

                    // Values "a", "A" and "b" give two distinct entries, since the comparison
                    // ignores case, so a limit of 2 passes. The first element is added up front
                    // and then found again, so it is not added twice.
                    for (int a = 0; a < evaluationFiltered.Count(); a++)
                    {
                        if (a == 0)
                        {
                            evaluationDistinct.Add(evaluationFiltered.ElementAt(0));
                        }

                        bool esta = false;
                        for (int b = 0; b < evaluationDistinct.Count(); b++)
                        {
                            if (String.Compare((evaluationFiltered.ElementAt(a) as Attrib)._value, (evaluationDistinct.ElementAt(b) as Attrib)._value, true) == 0)
                            {
                                esta = true;
                            }
                        }

                        if (!esta)
                        {
                            evaluationDistinct.Add(evaluationFiltered.ElementAt(a));
                        }
                    }

                    //Cuenta los elementos que cumplen la propiedad
                    num_elementos = evaluationDistinct.Count();
                }

                //Ahora comparamos los elementos que cumplen la propiedad con el parámetro pasado
                decimal resultado;

                if (!par2.StartsAndEndsWith("#"))
                {
                    par3 = par2;
                }
                else if (par2.StartsAndEndsWith("#"))
                {
                    par3 = ZpathOperators.ZpathObtResultado(par2, caller);
                }
                // An empty limit fails. A limit that does not parse is a developer error and fails
                // as well.
                if (par3.Length > 0)
                {
                    if (!Decimal.TryParse(par3.Trim(), NumberStyles.Any, FormatoAmericano, out resultado))
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                            par3 + " is not a number. CheckLessNumberElements", caller);
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return (num_elementos <= resultado);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningFull,
                    "Validate - CheckLessNumberElements - Exception : "
                    + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Passes when the image's extension is in the comma-separated list allowedImageTypes,
        /// compared ignoring case. For type "svg" the type itself is the extension. Otherwise the
        /// id is split on '.' with empty parts dropped and the last part taken. "logo.PNG" passes
        /// "png,jpg", and "logo" fails for having no extension.
        /// </summary>
        public static bool CheckImageFormats(string allowedImageTypes, string imageType, string imageID, ref String errorMessage)
        {
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Image format problem (validate)";
            String[] fileParts;
            String[] imageFormatConditions;

            if (String.IsNullOrEmpty(allowedImageTypes) || String.IsNullOrEmpty(imageType) || String.IsNullOrEmpty(imageID))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "CheckImageFormats: parameters cannot be null or empty", null);
                return false;
            }

            if (String.Compare(imageType, "svg", true) == 0)//el fichero SVG es literal
            {
                fileParts = new String[1];
                fileParts[0] = imageType;
            }
            else
            {
                char[] separator2 = { '.' };
                fileParts = imageID.Split(separator2, StringSplitOptions.RemoveEmptyEntries);
                if (fileParts.Length <= 1)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                        "Image format error: <" + imageID + ">", null);
                    return false;
                }
            }

            char[] imageSeparator = { ',' };
            // Entries are not trimmed, so in "png, jpg" the second entry is " jpg" and does not
            // match "jpg".
            imageFormatConditions = allowedImageTypes.Split(imageSeparator, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < imageFormatConditions.Count(); i++)
            {
                if (String.Compare(imageFormatConditions[i], fileParts[fileParts.Count() - 1], true) == 0)
                {
                    return true;
                }
            }

            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                "File format <" + fileParts[fileParts.Count() - 1] + "> not supported: <" + allowedImageTypes + ">", null);


            return false;
        }

        /// <summary>
        /// Compares the sizes of two image files after rounding each dimension to a whole number,
        /// so widths of 100.4 and 99.6 count as equal (both 100). A mismatch replaces errorMessage
        /// with both sizes and reports it. Empty paths, or any error reading the files, fail with a
        /// developer error.
        /// </summary>
        public static bool ImageSizeAtFilesAreEqual(String f1, String f2, ref String errorMessage)
        {
            if (String.IsNullOrEmpty(errorMessage)) errorMessage = "Image size are not equal (validate)";

            if (String.IsNullOrEmpty(f1) || String.IsNullOrEmpty(f2))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMin,
                    "FilesAreEqual", null);
                return false;
            }
            try
            {
                Size sz1 = CYMEMEX_HMI_ImgMngr.GetImageSizeFromImageFile(f1);
                Size sz2 = CYMEMEX_HMI_ImgMngr.GetImageSizeFromImageFile(f2);

                int iw1 = (int)Math.Round(sz1.Width);
                int iw2 = (int)Math.Round(sz2.Width);
                int ih1 = (int)Math.Round(sz1.Height);
                int ih2 = (int)Math.Round(sz2.Height);

                if ((iw1 == iw2) && (ih1 == ih2))
                {
                    return true;
                }
                errorMessage = "Different image sizes: " + sz1.Width.ToString() + "x" + sz1.Height.ToString() + "  " + sz2.Width.ToString() + "x" + sz2.Height.ToString();
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(errorMessage));
                return false;
            }
            catch
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.WarningMax,
                    "Error working with files: <" + f1 + "> and <" + f2 + ">", null);
                return false;
            }
        }

        /// <summary>
        /// Hands the SVG catalog size comparison to the HMI. In this class the ids passed are full
        /// three-part references.
        /// </summary>
        public static bool ImageSizeAtSVGCatalogAreEqual(HMI pHMI, String id1, String id2)
        {
            return pHMI.ImageSizeAtSVGCatalogAreEqual(id1, id2);
        }

        /// <summary>
        /// Passes when, for each index, the item's subtree has an attribute named namesComp[a]
        /// whose value equals valComp[a], ignoring case. A missing name or a null value fails, and
        /// an empty name list matches every item. Both lists are read by the same index, so valComp
        /// needs at least as many entries as namesComp.
        /// </summary>
        public static bool DoesItemMatchAttribsValues(Item itemTest, List<String> namesComp, List<String> valComp)
        {
            for (int a = 0; a < namesComp.Count(); a++)
            {
                String valAtt = GetAttrValueItemFromName(itemTest, namesComp[a]);
                if (valAtt == null)
                {
                    return false;
                }

                if (String.Compare(valAtt, valComp[a], true) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the raw value of the first attribute in the item's subtree whose name matches
        /// ignoring case, in the order GetAllChildrenDeep yields them. Returns null when the name
        /// is empty or not found.
        /// </summary>
        public static String GetAttrValueItemFromName(Item item, String nameAtr)
        {
            if (String.IsNullOrEmpty(nameAtr))
            {
                return null;
            }

            foreach (Attrib att in item.GetAllChildrenDeep(null).OfType<Attrib>())
            {
                if (String.Compare(att.Name, nameAtr, true) == 0)
                {
                    return att._value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the attribute's IED ancestor when the zpath finds exactly one result and it is
        /// an IED, and null otherwise.
        /// </summary>
        public static IED GetIED(Attrib attribElem)
        {
            var ev = ZpathOperators.ZPathEvaluate("#ancestor::IED#", attribElem);

            if (ev == null || ev.Count() != 1 || !(ev.ElementAt(0) is IED))
            {
                return null;
            }

            return (IED)ev.ElementAt(0);
        }
        #endregion
        #region private helpers

        /// <summary>
        /// Records a failure in the pending list. The same text must later be passed unchanged to
        /// QuitaDePendientes to clear it.
        /// </summary>
        private static void AnadeFalloCheckLimits(String mensajeCompleto, IICFElement elem)
        {
            Validate.AnadeAPendientes(mensajeCompleto, elem);
        }
        #endregion
    }
}

/*
 * Implements build-time string functions for bit masks, hex and decimal conversion, indexes into
 * the shared TextosBuild list, and SVG operations. Each Haz method receives the full call text and
 * cuts it to the part between the first "(" and the last ")" with EntreParent. It then splits or
 * parses the arguments, resolves paths through GetIICFElementFromString,
 * GetIICFElementListFromString or ZpathOperators, and returns the result as a string. Most
 * failures are logged with AñadeAListaAvisosDeveloper, clear UltimaOperFuncOK and return "". The
 * brace-table functions reset ErrorSintacticoParamFunc, check brackets with CheckParentesisLlaves,
 * and let ParseaLlaves fill ParametrosFuncion, which they read straight after, so the parse must
 * come first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace;

public partial class LogicBuild : IModule
{
    /// <summary>
    /// Returns the position of s in TextosBuild and appends s first if it is absent, so each
    /// distinct text is stored once and repeated texts share one index. On an empty list, "a" gives
    /// 0, "b" then gives 1, and "a" again gives 0. No trimming or case folding is done here;
    /// callers trim first.
    /// </summary>
    private int AñadeATextoBuild(string s)
    {
        if (!TextosBuild.Contains(s))
        {
            TextosBuild.Add(s);
            return TextosBuild.Count - 1;
        }

        return TextosBuild.IndexOf(s);
    }

    /// <summary>
    /// Takes the text between the first "(" and the last ")", so nested calls stay whole: "F(a(b),
    /// c)" gives "a(b), c". If either bracket is missing, a translated warning with the input is
    /// logged at the current build element's line and the input comes back unchanged, so callers
    /// keep parsing the full text.
    /// </summary>
    private string EntreParent(string s)
    {
        int open = s.IndexOf("(");
        int close = s.LastIndexOf(")");
        if (open != -1 && close != -1)
        {
            return s.Substring(open + 1, close - open - 1);
        }

        AñadeAListaAvisosDeveloper(UITextLookupConverter.Traduccion("Export - Brackets ( ) syntax error") + s, ERROR, CurrentBuildElement.Linea);
        return s;
    }

    /// <summary>
    /// Evaluates the bracket contents through ObtValor with the flags shown. There is no try block,
    /// so exceptions from ObtValor reach the caller.
    /// </summary>
    private string HazFastZpath(string s)
    {
        s = EntreParent(s);
        return ObtValor(s, false, true, 0, false);
    }

    /// <summary>
    /// Resolves the argument to a text and returns its TextosBuild index as a string, for example
    /// "0" for the first distinct text. An argument wrapped in "#" or starting with "$ObjmetaRef"
    /// is first replaced by what GetValueFromObjmetaRefElement returns. The trimmed text is also
    /// left in IntermediateValue. Any exception is logged, clears UltimaOperFuncOK and gives "".
    /// </summary>
    private string HazGetSetIdText(string s)
    {
        try
        {
            s = EntreParent(s);
            if (s.StartsAndEndsWith("#") || s.StartsWith("$ObjmetaRef"))
            {
                s = GetValueFromObjmetaRefElement(s);
            }

            s = s.Trim();
            IntermediateValue = s;
            return AñadeATextoBuild(s).ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - GetSetIdIndirectHex_1000 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Builds a mask from a path and a value list, in the form (path, {v1, v2, ...}). After the
    /// bracket check, ParseaLlaves must yield exactly two children: a single datum holding the
    /// path, then a list. A failed bracket check clears UltimaOperFuncOK. A wrong shape only sets
    /// ErrorSintacticoParamFunc and returns "".
    /// </summary>
    private string HazGetSignalMask(string s)
    {
        try
        {
            ErrorSintacticoParamFunc = false;
            if (!CheckParentesisLlaves(s))
            {
                ErrorSintacticoParamFunc = true;
                UltimaOperFuncOK = false;
                return "";
            }

            s = EntreParent(s);
            ParseaLlaves(s);
            if (ParametrosFuncion.SoyDatoUnico)
            {
                ErrorSintacticoParamFunc = true;
            }

            if (ParametrosFuncion.Hijos.Count != 2 || !ParametrosFuncion.Hijos[0].SoyDatoUnico || ParametrosFuncion.Hijos[1].SoyDatoUnico)
            {
                ErrorSintacticoParamFunc = true;
            }

            if (ErrorSintacticoParamFunc)
            {
                return "";
            }

            // Each element is read as an Attrib with a string Value. Its trimmed value is compared
            // exactly and case-sensitively with each trimmed list entry.
            IEnumerable<IICFElement> iICFElementListFromString = GetIICFElementListFromString(ParametrosFuncion.Hijos[0].DatoUnico, IED_compilandose);
            int mask = 0;
            int bit = 1;
            foreach (IICFElement item in iICFElementListFromString)
            {
                string value = ((item as Attrib).Value as string).Trim();
                foreach (elemListaLlaves hijo in ParametrosFuncion.Hijos[1].Hijos)
                {
                    if (value.Equals(hijo.DatoUnico.Trim()))
                    {
                        // Bits are set by list position. The first element is bit 0 (value 1), the
                        // second is bit 1 (value 2), and so on. If signals two and three match,
                        // the result is 2|4 = 6. More than 31 elements overflow bit.
                        mask |= bit;
                        break;
                    }
                }

                // The bit advances for every element, matched or not, so each position keeps its
                // own bit. With elements "a","b","c" and list {b}, only bit 1 is set and the
                // result is "2".
                bit *= 2;
            }

            return mask.ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetSignalMask - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Sets bits chosen by element Ids, in the form (path, operation, {{value, flag}, ...}). Path
    /// and operation are cut at the first two commas, so neither may contain a comma itself. The
    /// text after the second comma must parse to one child whose rows each have exactly two parts.
    /// Shape errors set ErrorSintacticoParamFunc and return "".
    /// </summary>
    private string HazConvertIntoValueMask(string s)
    {
        ErrorSintacticoParamFunc = false;
        if (!CheckParentesisLlaves(s))
        {
            ErrorSintacticoParamFunc = true;
            UltimaOperFuncOK = false;
            return "";
        }

        s = EntreParent(s);
        int firstComma = s.IndexOf(',');
        int secondComma = s.IndexOf(',', firstComma + 1);
        string s2 = s.Substring(secondComma + 1);
        ParseaLlaves(s2);
        if (ParametrosFuncion.SoyDatoUnico)
        {
            ErrorSintacticoParamFunc = true;
        }

        if (ParametrosFuncion.Hijos.Count != 1)
        {
            ErrorSintacticoParamFunc = true;
        }

        for (int i = 0; i < ParametrosFuncion.Hijos[0].Hijos.Count; i++)
        {
            if (ParametrosFuncion.Hijos[0].Hijos[i].Hijos.Count != 2)
            {
                ErrorSintacticoParamFunc = true;
                UltimaOperFuncOK = false;
                break;
            }
        }

        if (ErrorSintacticoParamFunc)
        {
            return "";
        }

        string zpath = s.Substring(0, firstComma).Trim();
        string operacion = s.Substring(firstComma + 1, secondComma - firstComma - 1).Trim();
        IEnumerable<IICFElement> source = GetIICFElementListFromString(zpath, IED_compilandose);
        int mask = 0;
        int bit = 1;
        // For each ComplexAttrib, the operation is evaluated against it and the string value of
        // the first result is looked up in the table. Rows {{on,1},{off,0}} with elements Id 0
        // "on", Id 2 "off" and Id 3 "on" give 1 | 8 = 9.
        foreach (IICFElement item in source)
        {
            ComplexAttrib lehijo = item as ComplexAttrib;
            Attrib obj = ZpathOperators.ZPathEvaluate(operacion, lehijo).ElementAt(0) as Attrib;
            string bitPos = lehijo.Id.Trim();
            // The bit position comes from the element's own Id and not its list order, so Id "3"
            // gives 2^3 = 8 and elements may come in any order.
            bit = (int)Math.Pow(2.0, int.Parse(bitPos));
            string value = (obj.Value as string).Trim();
            foreach (elemListaLlaves hijo in ParametrosFuncion.Hijos[0].Hijos)
            {
                // Both parts of each row must be single data. A nested row stops the whole call
                // with "" and clears UltimaOperFuncOK, even if bits were already set.
                if (!hijo.Hijos[0].SoyDatoUnico || !hijo.Hijos[1].SoyDatoUnico)
                {
                    ErrorSintacticoParamFunc = true;
                    UltimaOperFuncOK = false;
                    return "";
                }

                string datoUnico = hijo.Hijos[0].DatoUnico.Trim();
                string datoUnico2 = hijo.Hijos[1].DatoUnico.Trim();
                // Only a row whose key matches and whose flag is "1" sets the bit and ends the
                // search. A matching row with another flag is passed over and the search goes on.
                if (value.Equals(datoUnico) && datoUnico2.Equals("1"))
                {
                    mask |= bit;
                    break;
                }
            }
        }

        return mask.ToString();
    }

    /// <summary>
    /// Maps one evaluated value through a table, in the form (operation, {{key, result}, ...}). The
    /// table is everything from the first "{" and the operation is the text before the first comma.
    /// Shape checks follow the same pattern as HazConvertIntoValueMask.
    /// </summary>
    private string HazGetByteValue(string s)
    {
        ErrorSintacticoParamFunc = false;
        if (!CheckParentesisLlaves(s))
        {
            ErrorSintacticoParamFunc = true;
            UltimaOperFuncOK = false;
            return "";
        }

        s = EntreParent(s);
        int tableStart = s.IndexOf('{');
        string table = s.Substring(tableStart);
        ParseaLlaves(table);
        if (ParametrosFuncion.SoyDatoUnico)
        {
            ErrorSintacticoParamFunc = true;
        }

        if (ParametrosFuncion.Hijos.Count != 1)
        {
            ErrorSintacticoParamFunc = true;
        }

        for (int i = 0; i < ParametrosFuncion.Hijos[0].Hijos.Count; i++)
        {
            if (ParametrosFuncion.Hijos[0].Hijos[i].Hijos.Count != 2)
            {
                ErrorSintacticoParamFunc = true;
                UltimaOperFuncOK = false;
                break;
            }
        }

        if (ErrorSintacticoParamFunc)
        {
            return "";
        }

        string operacion = s.Substring(0, s.IndexOf(',')).Trim();
        // The operation is evaluated with no context element, unlike the indirect functions that
        // pass a resolved element.
        string result = ZpathOperators.ZpathObtResultado(operacion);
        string matched = "";
        // Every row is scanned with no break, so when keys repeat the last matching row wins, and
        // no match gives "". Result "2" with {{1,A},{2,B},{2,C}} gives "C".
        foreach (elemListaLlaves hijo in ParametrosFuncion.Hijos[0].Hijos)
        {
            if (!hijo.Hijos[0].SoyDatoUnico || !hijo.Hijos[1].SoyDatoUnico)
            {
                ErrorSintacticoParamFunc = true;
                UltimaOperFuncOK = false;
                return "";
            }

            string datoUnico = hijo.Hijos[0].DatoUnico.Trim();
            string datoUnico2 = hijo.Hijos[1].DatoUnico.Trim();
            if (result.Equals(datoUnico))
            {
                matched = datoUnico2;
            }
        }

        return matched;
    }

    /// <summary>
    /// Form (path, operation). The path is resolved to one element, and a null element gives ""
    /// with no warning. The operation's trimmed result is kept in IntermediateValue and registered
    /// in TextosBuild, and its index is returned. With fewer than two comma-separated parts,
    /// reading array[1] throws, and the catch logs it, clears UltimaOperFuncOK and returns "".
    /// </summary>
    private string HazGetSetIdIndirect(string s)
    {
        try
        {
            s = EntreParent(s);
            string[] array = TextOperators.SplitCSV(s);
            array[0] = array[0].Trim();
            array[1] = array[1].Trim();
            IICFElement iICFElementFromString = GetIICFElementFromString(array[0], IED_compilandose);
            if (iICFElementFromString == null)
            {
                return "";
            }

            string text = ZpathOperators.ZpathObtResultado(array[1], iICFElementFromString).Trim();
            text = text.Trim();
            IntermediateValue = text;
            return AñadeATextoBuild(text).ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - GetSetIdIndirect - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Form (path, operation[, default]). Like HazGetSetIdIndirect, but the result is read as
    /// hexadecimal and returned in decimal: "1A" gives "26", and Convert.ToInt32 with base 16 also
    /// accepts a "0x" prefix. A missing element or an empty result gives the third parameter when
    /// there is one, otherwise "".
    /// </summary>
    private string HazGetSetIdIndirectHex(string s)
    {
        string text = "";
        DataUnit dataUnit = null;
        try
        {
            s = EntreParent(s);
            string[] array = TextOperators.SplitCSV(s);
            array[0] = array[0].Trim();
            array[1] = array[1].Trim();
            IICFElement iICFElementFromString = GetIICFElementFromString(array[0], IED_compilandose);
            dataUnit = iICFElementFromString as DataUnit;
            if (iICFElementFromString == null)
            {
                if (array.Length == 2)
                {
                    return "";
                }

                if (array.Length > 2)
                {
                    return array[2];
                }
            }

            text = ZpathOperators.ZpathObtResultado(array[1], iICFElementFromString).Trim();
            text = text.Trim();
            IntermediateValue = text;
            if (text.Length == 0)
            {
                if (array.Length > 2)
                {
                    return array[2];
                }

                return "";
            }

            // The text "-1" is passed through as is and is not parsed as hex.
            if (text.Equals("-1"))
            {
                return "-1";
            }

            return Convert.ToInt32(text, 16).ToString();
        }
        catch (Exception ex)
        {
            // A parse failure also posts a user-facing message naming the value and the element's
            // Desc. The element is read with ?. because it may be null or not a DataUnit.
            AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidDataValue") + ": " + text + " " + UITextLookupConverter.Traduccion("InElement") + ": " + dataUnit?.Desc, "ERROR");
            AñadeAListaAvisosDeveloper("Build - GetSetIdIndirectHex - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Uses the same arguments and fallbacks as HazGetSetIdIndirectHex, but parses the hex text as
    /// a 16-bit value and then sets bit 0x1000. For example, "23" gives 0x23 = 35, and 35 | 4096 =
    /// 4131.
    /// </summary>
    private string HazGetSetIdIndirectHex_1000(string s)
    {
        try
        {
            s = EntreParent(s);
            string[] array = TextOperators.SplitCSV(s);
            array[0] = array[0].Trim();
            array[1] = array[1].Trim();
            IICFElement iICFElementFromString = GetIICFElementFromString(array[0], IED_compilandose);
            if (iICFElementFromString == null)
            {
                if (array.Length == 2)
                {
                    return "";
                }

                if (array.Length > 2)
                {
                    return array[2];
                }
            }

            string text = ZpathOperators.ZpathObtResultado(array[1], iICFElementFromString).Trim();
            text = text.Trim();
            IntermediateValue = text;
            if (text.Length == 0)
            {
                if (array.Length > 2)
                {
                    return array[2];
                }

                return "";
            }

            // Convert.ToInt16 with base 16 reads four-digit values above 7FFF as negative, so
            // "8000" gives -32768 | 4096 = -28672. Five or more digits throw and end in the catch.
            int num = Convert.ToInt16(text, 16);
            num |= 0x1000;
            return num.ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - GetSetIdIndirectHex_1000 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Turns a list of Attrib values into a 16-bit mask, with the first element as bit 0. Only a
    /// value that is exactly "true" after trimming sets its bit: "true","false","true" give 1 | 4 =
    /// 5. A null or empty list gives "0". A 17th element logs MensajeError as a notice at the XML
    /// reader's line and gives "", so at most 16 elements are accepted.
    /// </summary>
    private string ObtMascaraDeZpath(string s, string MensajeError)
    {
        IEnumerable<IICFElement> iICFElementListFromString = GetIICFElementListFromString(s, IED_compilandose);
        if (iICFElementListFromString == null || iICFElementListFromString.Count() == 0)
        {
            return "0";
        }

        int bit = 1;
        int mask = 0;
        int count = 0;
        foreach (IICFElement item in iICFElementListFromString)
        {
            if (((string)(item as Attrib).Value).Trim().Equals("true"))
            {
                mask |= bit;
            }

            bit *= 2;
            count++;
            if (count > 16)
            {
                AñadeAListaAvisosDeveloper(MensajeError, AVISO, LectorXML.LineNumber);
                return "";
            }
        }

        return mask.ToString();
    }

    /// <summary>
    /// Same as ObtMascaraDeZpath, but every position past the last element, up to bit 15, is set to
    /// 1, and a null or empty list gives "65535". For "true","false","true" the result is 5 plus
    /// bits 3 to 15 (65528), so 65533.
    /// </summary>
    private string ObtMascaraDeZpath_bitDefecto1(string s, string MensajeError)
    {
        IEnumerable<IICFElement> iICFElementListFromString = GetIICFElementListFromString(s, IED_compilandose);
        if (iICFElementListFromString == null || iICFElementListFromString.Count() == 0)
        {
            return "65535";
        }

        int bit = 1;
        int mask = 0;
        int i = 0;
        foreach (IICFElement item in iICFElementListFromString)
        {
            if (((string)(item as Attrib).Value).Trim().Equals("true"))
            {
                mask |= bit;
            }

            bit *= 2;
            i++;
            if (i > 16)
            {
                AñadeAListaAvisosDeveloper(MensajeError, AVISO, LectorXML.LineNumber);
                return "";
            }
        }

        // i counts the elements read and bit already points at the next free position, so this
        // loop fills the rest of the 16 bits. With exactly 16 elements it does nothing.
        for (; i < 16; i++)
        {
            mask |= bit;
            bit *= 2;
        }

        return mask.ToString();
    }

    /// <summary>
    /// 32-bit form of ObtMascaraDeZpath that accepts up to 32 elements. Unlike the 16-bit forms, it
    /// catches exceptions, such as an element that is not an Attrib or a Value that is not a
    /// string, and logs them with the input and clears UltimaOperFuncOK.
    /// </summary>
    private string ObtMascaraDeZpath32(string s, string MensajeError)
    {
        int bit = 1;
        int mask = 0;
        int count = 0;
        try
        {
            IEnumerable<IICFElement> iICFElementListFromString = GetIICFElementListFromString(s, IED_compilandose);
            if (iICFElementListFromString == null || iICFElementListFromString.Count() == 0)
            {
                // Unlike the 16-bit variant, an empty list gives an empty string here and not "0".
                // Bit 31 makes mask negative, so 32 "true" values return "-1".
                return "";
            }

            foreach (IICFElement item in iICFElementListFromString)
            {
                if (((string)(item as Attrib).Value).Trim().Equals("true"))
                {
                    mask |= bit;
                }

                bit *= 2;
                count++;
                if (count > 32)
                {
                    AñadeAListaAvisosDeveloper(MensajeError, AVISO, LectorXML.LineNumber);
                    return "";
                }
            }
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - ObtMascaraDeZpath32 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }

        return mask.ToString();
    }

    private string HazGetCanOperMask(string s)
    {
        s = EntreParent(s);
        return ObtMascaraDeZpath(s, "Build - GetCanOperMask - Mascara con mas de 16 elementos");
    }

    /// <summary>
    /// Unlike HazGetCanOperMask, positions with no element default to 1 here.
    /// </summary>
    private string HazGetInPosMask(string s)
    {
        s = EntreParent(s);
        return ObtMascaraDeZpath_bitDefecto1(s, "Build - GetInPosMask - Mascara con mas de 16 elementos");
    }

    /// <summary>
    /// Returns true when bit ipos of varInt is set: BitIntTest(5, 2) tests 4 and gives true, and
    /// BitIntTest(5, 1) gives false. C# keeps only the low five bits of a uint shift count, so ipos
    /// 32 tests bit 0.
    /// </summary>
    private bool BitIntTest(uint varInt, int ipos)
    {
        uint bit = 1u;
        bit <<= ipos;
        if ((varInt & bit) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same test as BitIntTest, but the answer is 1 or 0 as a number, for use in arithmetic.
    /// </summary>
    private uint BitIntTest_ToNum(uint varInt, int ipos)
    {
        uint bit = 1u;
        bit <<= ipos;
        if ((varInt & bit) != 0)
        {
            return 1u;
        }

        return 0u;
    }

    /// <summary>
    /// Sets bit pos when valor is 1 and clears it for any other valor. BitInt(5, 1, 1) gives 7,
    /// BitInt(5, 0, 0) gives 4, and BitInt(5, 0, 7) also gives 4.
    /// </summary>
    private uint BitInt(uint varInt, int pos, uint valor)
    {
        uint bit = 1u;
        bit <<= pos;
        if (valor == 1u)
        {
            varInt |= bit;
        }
        else
        {
            varInt &= ~bit;
        }

        return varInt;
    }

    /// <summary>
    /// Form (value, position). Both are evaluated with ObtValor before conversion, and the bool is
    /// lowered to "true" or "false". This is a plain comma split, so a comma inside an argument
    /// shifts the parts. Exceptions are logged and give "" while UltimaOperFuncOK is left as it
    /// was.
    /// </summary>
    private string HazBitIntTest(string s)
    {
        s = EntreParent(s);
        try
        {
            string[] array = s.Split(",".ToCharArray());
            return BitIntTest(Convert.ToUInt32(ObtValor(array[0].Trim(), 0, false)), Convert.ToUInt16(ObtValor(array[1].Trim(), 0, false))).ToString().ToLower();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazBitIntTest - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    /// <summary>
    /// Form (value, position, bitValue), each evaluated with ObtValor, and the new number is
    /// returned in decimal. There is no try block, so conversion errors reach the caller.
    /// </summary>
    private string HazBitInt(string s)
    {
        s = EntreParent(s);
        string[] array = s.Split(",".ToCharArray());
        return BitInt(Convert.ToUInt32(ObtValor(array[0].Trim(), 0, false)), Convert.ToUInt16(ObtValor(array[1].Trim(), 0, false)), Convert.ToUInt32(ObtValor(array[2].Trim(), 0, false))).ToString().ToLower();
    }

    /// <summary>
    /// Form (value, position) and returns "1" or "0". The value is converted to 16 bits before the
    /// test, so anything above 65535 throws an OverflowException to the caller.
    /// </summary>
    private string HazBitIntTest_ToNum(string s)
    {
        s = EntreParent(s);
        string[] array = s.Split(",".ToCharArray());
        return BitIntTest_ToNum(Convert.ToUInt16(ObtValor(array[0].Trim(), 0, false)), Convert.ToUInt16(ObtValor(array[1].Trim(), 0, false))).ToString().ToLower();
    }

    /// <summary>
    /// Complements within 16 bits: "0" gives "65535" and "255" gives "65280". The ushort cast drops
    /// the high bits that ~ sets after promotion to int. The argument is converted as literal text
    /// and not through ObtValor.
    /// </summary>
    private string HazBitWiseComplement(string s)
    {
        s = EntreParent(s);
        return ((ushort)~Convert.ToUInt16(s.Trim())).ToString().ToLower();
    }

    private string HazGetBlockMask(string s)
    {
        s = EntreParent(s);
        return ObtMascaraDeZpath32(s, "Build - GetBlockMask - Mascara con mas de 32 elementos");
    }

    /// <summary>
    /// Form (value, allowNegative), both evaluated with ObtValor and lowered. Returns "true" when
    /// every character is a decimal digit, skipping one leading "-" only when allowNegative is
    /// "true": "-12" gives "true" with "true" and "false" with "false". An empty value gives "". A
    /// parameter count other than two is logged, clears UltimaOperFuncOK and gives "".
    /// </summary>
    private string HazIsNumeric(string s)
    {
        string original = s;
        int start = 0;
        s = EntreParent(s);
        s = s.Trim();
        try
        {
            string[] array = TextOperators.SplitCSV(s);
            if (array.Length != 2)
            {
                AñadeAListaAvisosDeveloper("Build - HazIsNumeric - La función debe tener 2 parametros : " + original, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }

            array[0] = array[0].Trim();
            array[1] = array[1].Trim();
            string value = ObtValor(array[0], 0, false);
            string allowNegative = ObtValor(array[1], 0, false);
            allowNegative = allowNegative.ToLower();
            value = value.ToLower();
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            if (allowNegative.Equals("true") && value.StartsWith("-"))
            {
                start = 1;
            }
            else
            {
                start = 0;
            }

            for (int i = start; i < value.Length; i++)
            {
                if (!char.IsDigit(value, i))
                {
                    return "false";
                }
            }
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazHexToUint16 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }

        return "true";
    }

    /// <summary>
    /// Evaluates a path and requires the result to begin with "0x"; "0x1F" gives "31". Text without
    /// the prefix is logged and gives "" while UltimaOperFuncOK stays set. Only a parse failure in
    /// the catch clears it.
    /// </summary>
    private string HazHexToUint16(string s)
    {
        string text = "";
        try
        {
            s = EntreParent(s);
            text = ZpathOperators.ZpathObtResultado(s).Trim();
            text = text.ToLower();
            if (!text.StartsWith("0x"))
            {
                AñadeAListaAvisosDeveloper("Build - HazHexToUint16 - No hex number found. Found: " + text + "  Path:" + s, ERROR, CurrentBuildElement.Linea);
                return "";
            }

            return Convert.ToInt32(text, 16).ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazHexToUint16 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Evaluates the path and parses the result as hex, with or without "0x": "ff" and "0xff" both
    /// give "255". Parsing is into a signed int, so eight digits above 7FFFFFFF come back negative;
    /// "FFFFFFFF" gives "-1".
    /// </summary>
    private string HazHexToUint(string s)
    {
        try
        {
            s = EntreParent(s);
            int num = Convert.ToInt32(ZpathOperators.ZpathObtResultado(s).Trim(), 16);
            return num.ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazHexToUint - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    private string HazGetHex32(string s)
    {
        string text = "";
        try
        {
            s = EntreParent(s);
            text = ObtValor(s, 0, false);
            text = text.ToLower();
            string hex = text.StartsWith("0x") ? text.Substring(2) : text;
            if (!text.StartsWith("0x"))
            {
                // Decimal input goes through int.Parse, and Convert.ToString with base 16 writes
                // negatives in two's complement, so "-1" gives "ffffffff" and then "0xFFFFFFFF".
                hex = Convert.ToString(int.Parse(text), 16);
            }

            string zeros = "";
            // The value is padded to 8 digits, or cut down to its last 8. For example, 255 gives
            // "0x000000FF". A "0x" input has its prefix removed from hex before padding, so
            // "0x1f" becomes "0x0000001F".
            if (hex.Length < 8)
            {
                int missing = 8 - hex.Length;
                for (int i = 0; i < missing; i++)
                {
                    zeros += "0";
                }

                hex = zeros + hex;
            }
            else if (hex.Length > 8)
            {
                hex = hex.Substring(hex.Length - 8);
            }

            return "0x" + hex.ToUpper();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetHex32 - Exception : " + ex.Message, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Same padding and cutting as HazGetHex32, but to four digits. Decimal input is parsed as a
    /// float in the current culture and truncated, so "12.7" gives 12 and then "0x000C". Longer hex
    /// keeps its last four digits: 70000 is "11170", which becomes "0x1170".
    /// </summary>
    private string HazGetHex16(string s)
    {
        string text = "";
        try
        {
            s = EntreParent(s);
            text = ObtValor(s, 0, false);
            text = text.ToLower();
            string hex = text.StartsWith("0x") ? text.Substring(2) : text;
            if (!text.StartsWith("0x"))
            {
                hex = Convert.ToString((int)float.Parse(text), 16);
            }

            string zeros = "";
            if (hex.Length < 4)
            {
                int missing = 4 - hex.Length;
                for (int i = 0; i < missing; i++)
                {
                    zeros += "0";
                }

                hex = zeros + hex;
            }
            else if (hex.Length > 4)
            {
                hex = hex.Substring(hex.Length - 4);
            }

            return "0x" + hex.ToUpper();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetHex16 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Returns the low 16 bits in decimal. "70000" gives 70000 &amp; 0xFFFF = 4464, "0x1ffff" gives
    /// 65535, and "-1" gives 65535.
    /// </summary>
    private string HazGetDec16(string s)
    {
        string s2 = "";
        try
        {
            s = EntreParent(s);
            s2 = ObtValor(s, 0, false);
            s2 = s2.ToLower();
            int value = 0;
            value = ((!s2.StartsWith("0x")) ? int.Parse(s2) : Convert.ToInt32(s2, 16));
            int low16 = value & 0xFFFF;
            return low16.ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetDec16 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Accepts decimal, or hex with a "0x" or "#" prefix, where "#" is first rewritten to "0x":
    /// "#ff" gives "255". The result is unsigned, so a negative decimal fails in uint.Parse and is
    /// logged by the catch.
    /// </summary>
    private string HazGetDec32(string s)
    {
        string s2 = "";
        try
        {
            s = EntreParent(s);
            s2 = ObtValor(s, 0, false);
            s2 = s2.ToLower();
            uint value = 0u;
            if (s2.StartsWith("#"))
            {
                s2 = "0x" + s2.Substring(1);
            }

            value = ((!s2.StartsWith("0x")) ? uint.Parse(s2) : Convert.ToUInt32(s2, 16));
            return value.ToString();
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetDec32 - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// The lowered value goes to GetDecRGB, and this try block catches and logs whatever that call
    /// throws.
    /// </summary>
    private string HazGetDecRGB(string s)
    {
        string value = "";
        try
        {
            s = EntreParent(s);
            value = ObtValor(s, 0, false);
            value = value.ToLower();
            return GetDecRGB(value);
        }
        catch (Exception ex)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetDecRGB - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }

    /// <summary>
    /// Form (element path, SVG query). A parameter count other than two is reported through
    /// ThrowErrorDeveloper, with each part on its own line. The element is taken as a DataUnit,
    /// which is null for other types, and SVGOperators.SVGGet's result is cast to string, with "??"
    /// standing for a null result.
    /// </summary>
    private string HazSVGGet(string s)
    {
        s = EntreParent(s);
        string[] array = TextOperators.SplitCSV(s);
        if (array.Length != 2)
        {
            string text = "LogicBuild - HazSVGGet - La funcion no tiene 2 parametros ! :";
            foreach (string text2 in array)
            {
                text = text + "\r\n" + text2;
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper(text);
        }

        array[0] = array[0].Trim();
        array[1] = array[1].Trim();
        DataUnit lodejo = GetIICFElementFromString(array[0], IED_compilandose) as DataUnit;
        object result = SVGOperators.SVGGet(array[1], lodejo);
        if (result == null)
        {
            return "??";
        }

        return (string)result;
    }

    /// <summary>
    /// Form (element path, color). The resolved element is cast to SVG, and its svgListElements are
    /// passed with the second parameter to SVGManager.SetBackGroundColorAtDef. "true" is returned
    /// once that call returns.
    /// </summary>
    private string HazUpdateBackGround(string s)
    {
        s = EntreParent(s);
        string[] array = TextOperators.SplitCSV(s);
        if (array.Length != 2)
        {
            string text = "LogicBuild - HazUpdateBackGround - La funcion no tiene 2 parametros ! :";
            foreach (string text2 in array)
            {
                text = text + "\r\n" + text2;
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper(text);
        }

        array[0] = array[0].Trim();
        array[1] = array[1].Trim();
        DataUnit dataUnit = GetIICFElementFromString(array[0], IED_compilandose) as DataUnit;
        SVGManager.SetBackGroundColorAtDef((dataUnit as SVG).svgListElements, array[1]);
        return "true";
    }

    /// <summary>
    /// Adds an SVG under a parent and returns its absolute path. Part 0 is the parent path. Parts
    /// 2, 3 and 1 go to AddSVG in that order, then the numbers in parts 4 and 5, then part 6. Part
    /// 7 is passed only when it is not empty. Part 8 is a meta-reference name and part 9 an
    /// optional order. Fewer than 9 parts, or a null from AddSVG, is reported through
    /// ThrowErrorDeveloper and gives RESULT_FAIL.
    /// </summary>
    private string HazAddNewSVG(string s)
    {
        s = EntreParent(s);
        string[] array = TextOperators.SplitCSV(s);
        SVG sVG = null;
        // A part 6 that starts with "#" but does not end with one is split again by SplitCSV with
        // its "#" removed. The array grows by the number of extra parts, the parts are written
        // from index 6 on, and "#" is put back on the first of them.
        if (array[6].Trim().StartsWith("#") && !array[6].Trim().EndsWith("#"))
        {
            string[] array2 = TextOperators.SplitCSV(array[6].Remove(0, 1));
            Array.Resize(ref array, array.Length + array2.Length - 1);
            array[6] = "#" + array2[0].Trim();
            for (int i = 1; i < array2.Length; i++)
            {
                array[6 + i] = array2[i].Trim();
            }
        }

        if (array.Length < 9)
        {
            string text = "LogicBuild - HazAddSVG - La funcion no tiene 9 parametros ! :";
            foreach (string text2 in array)
            {
                text = text + "\r\n" + text2;
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper(text);
            return RESULT_FAIL;
        }

        for (int j = 0; j < array.Length; j++)
        {
            if (j == 2 || j == 3)
            {
                // Only parts 2 and 3 lose one surrounding pair of single quotes, and that check
                // runs before the Trim on the same pass.
                if (array[j].StartsAndEndsWith("'"))
                {
                    array[j] = array[j].Substring(1, array[j].Length - 2);
                }
            }

            array[j] = array[j].Trim();
        }

        DataUnit parent = GetIICFElementFromString(array[0], IED_compilandose) as DataUnit;
        int largo = (int)TextOperators.ParseaNumero(array[4]);
        int ancho = (int)TextOperators.ParseaNumero(array[5]);
        if (string.IsNullOrEmpty(array[7].Trim()))
        {
            sVG = SVGManager.AddSVG(parent, array[2], array[3], array[1], largo, ancho, array[6]);
        }
        else
        {
            sVG = SVGManager.AddSVG(parent, array[2], array[3], array[1], largo, ancho, array[6], array[7]);
        }

        if (sVG == null)
        {
            CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - HazAddSNewSVG - Fallo al añadir nuevo SVG : " + s);
            return RESULT_FAIL;
        }

        // Part 9 is read only when there are exactly ten parts. With nine parts, _order is left as
        // AddSVG set it.
        if (array.Length == 10)
        {
            sVG._order = array[9];
        }

        // A non-empty name in part 8 records the new SVG in BuildMetaRef under that name.
        string text3 = array[8].Trim();
        if (!string.IsNullOrEmpty(text3))
        {
            BuildMetaRef.Set(text3, sVG);
        }

        return ZpathOperators.ZpathObtRutaAbsoluta(sVG);
    }

    /// <summary>
    /// Same two-parameter form and lookup as HazSVGGet, but returns "true" or "false" depending on
    /// whether SVGGet gives a non-null result.
    /// </summary>
    private string HazSVGExists(string s)
    {
        s = EntreParent(s);
        string[] array = TextOperators.SplitCSV(s);
        if (array.Length != 2)
        {
            string text = "LogicBuild - HazSVGExists - La funcion no tiene 2 parametros ! :";
            foreach (string text2 in array)
            {
                text = text + "\r\n" + text2;
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper(text);
        }

        array[0] = array[0].Trim();
        array[1] = array[1].Trim();
        DataUnit lodejo = GetIICFElementFromString(array[0], IED_compilandose) as DataUnit;
        if (SVGOperators.SVGGet(array[1], lodejo) == null)
        {
            return "false";
        }

        return "true";
    }

    /// <summary>
    /// Resolves the bracket contents to a DataUnit and returns DataOperators.GetReferenceToElement
    /// for it, with IED_compilandose as the second argument. The direct cast throws
    /// InvalidCastException for an element of any other type.
    /// </summary>
    private string HazGetIdReference(string s)
    {
        s = EntreParent(s);
        return DataOperators.GetReferenceToElement((DataUnit)GetIICFElementFromString(s, IED_compilandose), IED_compilandose);
    }

    /// <summary>
    /// Same as HazGetIdReference, but passes null in place of IED_compilandose as the second
    /// argument.
    /// </summary>
    private string HazGetIdAbsoluteReference(string s)
    {
        s = EntreParent(s);
        return DataOperators.GetReferenceToElement((DataUnit)GetIICFElementFromString(s, IED_compilandose), null);
    }

    private string HazSVGGetXTranslate(string s)
    {
        s = EntreParent(s);
        string[] array = TextOperators.SplitCSV(s);
        if (array.Length != 2)
        {
            string text = "LogicBuild - HazSVGGetXTranslate - La funcion no tiene 2 parametros ! :";
            foreach (string text2 in array)
            {
                text = text + "\r\n" + text2;
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper(text);
        }

        array[0] = array[0].Trim();
        array[1] = array[1].Trim();
        return array[0];
    }
}

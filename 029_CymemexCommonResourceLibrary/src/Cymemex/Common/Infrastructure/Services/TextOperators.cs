/*
 * Static string helpers for splitting comma lists while honouring quote characters, cutting a
 * token into prefix, four-character and trailing-digit parts, parsing numbers in en-US format,
 * reading brace-nested pair lists, filling "%s" placeholders and routing "trl:"/"TRL:" text to
 * UITextLookupConverter. ParseaNumero and ResolveParameters catch their own exceptions, report
 * them through CentralConsoleAndErrorManager and return a fallback value. ObtListasParamLlaves
 * clears the static ListaListas, lets ResuelveListaLlaves fill it and then copies out its inner
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Globalization;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.Infrastructure.Services
{
    public static class TextOperators
    {
        /// <summary>
        /// Splits on commas outside double quotes; quote characters are dropped and pieces trimmed,
        /// so a,"b,c", d gives ["a","b,c","d"]; an empty field after a final comma is not added and
        /// empty input yields an empty array.
        /// </summary>
        public static string[] ObtArrayStringAPartirDeCSVComillas(string s)
        {

            List<string> sl = new List<string>();
            int icomillas = 0;
            string auxstr = "";
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '"')
                {
                    icomillas++;
                    // Keeps the counter at 0 or 1 so that the second quote closes the quoted span.
                    if (icomillas > 1) icomillas = 0;
                    
                }
                else if (s[i] == ',' && icomillas == 0)
                {
                    sl.Add(auxstr.Trim());
                    auxstr = "";
                }
                else
                {
                    auxstr += s[i].ToString();
                }
            }
            if (auxstr.Length > 0) sl.Add(auxstr.Trim());
            return sl.ToArray();
        }



        /// <summary>
        /// Unlike the method above, quote characters stay in the pieces: x,'y,z',#p,q# gives
        /// ["x","'y,z'","#p,q#"].
        /// </summary>
        public static string[] SplitCSV(this string s )
        {
            int isimple = 0; // lo que gaurda si entre comillas simples
            int idoble = 0; // lo que guarda si entre comillas dobles
            List<string> offsets = new List<string>();
            int l;
            int lb=0;
            for (l = 0; l < s.Length; l++)
            {
                // A single quote toggles even inside '#' spans, while '#' only toggles outside
                // single quotes.
                if (s[l] == '\'' && isimple == 0) { isimple = 1; continue; }
                if (s[l] == '\'' && isimple == 1) { isimple = 0; continue; }
                if (s[l] == '#' && idoble == 0 && isimple == 0) { idoble = 1; continue; }
                if (s[l] == '#' && idoble == 1 && isimple == 0) { idoble = 0; continue; }
                if (s[l] == ',' && idoble == 0 && isimple == 0)
                {
                    
                    offsets.Add(s.Substring(lb,l-lb).Trim());
                    lb = l +1;
                    if(lb >s.Length)break;
                }
            }
            // The loop ends with l equal to s.Length, so the last field is added even when empty:
            // "a,b," gives ["a","b",""] and "" gives [""].
            if (l > 0) offsets.Add(s.Substring(lb, l - lb).Trim()); else offsets.Add("");
            return offsets.ToArray();


        }


        /// <summary>
        /// Finds the last non-digit at index 1 or later, takes the digits after it as the third
        /// part, the four characters ending at it as the second and everything before as the first:
        /// "ABCDXCBR12" gives ["ABCD","XCBR","12"].
        /// </summary>
        public static string[] SplitLNode(this string s)
        {
            List<string> offsets = new List<string>();
            int l;
            string ipffijos = string.Empty; // la parte letra de fijos
            string iipo = string.Empty; // la parte de numeros del tipo
            string liota = string.Empty; // la parte letra de la iota

            int lenx = s.Length-1;
            // Only a one-character input returns an empty array; an empty string yields three
            // empty parts.
            if (lenx == 0) return offsets.ToArray(); // nada !
            l = lenx; // pasamos al inicio del final
            int numf = lenx; // lo que guarda la longitud de la parte final
            // If no non-digit is found, numf stays at the last index and the digit part comes out
            // empty.
            for (; l > 0; l--)
            {
                if (!char.IsNumber(s[l]))
                {
                    numf = l;
                    break;
                }
            }

            if (numf + 1 >= 0)          liota = s.Substring(numf + 1);
            // When fewer than four characters precede the digits, the first two parts stay empty.
            if (numf + 1 - 4 >= 0)   iipo = s.Substring(numf + 1 - 4,4); // cojo lo de antes
            if (numf + 1 - 4 >= 0) ipffijos = s.Substring(0, numf + 1 - 4);
            offsets.Add(ipffijos);
            offsets.Add(iipo);
            offsets.Add(liota);
            return offsets.ToArray();


        }


        /// <summary>
        /// Used by ParseaNumero, which parses with '.' as decimal separator and ',' as group
        /// separator.
        /// </summary>
        public static IFormatProvider FormatoAmericano = new CultureInfo("en-US");

        /// <summary>
        /// Null, empty or exactly "none" (case-sensitive, checked before trimming) give 0; "0xFF"
        /// becomes "0xff" and parses as hex to 255.
        /// </summary>
        public static double ParseaNumero(this string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            if (s.Equals("none")) return 0; // lo del m_ParameterQueueSize=none

            string numeroOriginal = s;

            try
            {
                s = s.ToLower();
                s = s.Trim();

                if (s.StartsWith("0x")) return Convert.ToInt32(s.Substring(2), 16);



                double retorno;
                // When TryParse fails, double.Parse is called to fail in turn, and its catch picks
                // the result: "abc" gives double.MaxValue and "-abc" gives double.MinValue.
                if (!double.TryParse(s, NumberStyles.Any, TextOperators.FormatoAmericano, out retorno))
                    try
                    {
                        double.Parse(s, NumberStyles.Any, TextOperators.FormatoAmericano);
                    }
                    catch
                    {
                        if (s.StartsWith("-")) retorno = double.MinValue;
                        else retorno = double.MaxValue;
                    }
                return retorno;
            }
            catch (Exception e)
            {
                // Reached for invalid hex digits; the untouched input is included in the report
                // and NaN is returned.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("TextOperators - ParseaNumero_DeCadADouble - Excepcion : " + e.Message + " - Expresion : " + numeroOriginal);
                return double.NaN;
            }
        }
        /// <summary>
        /// One parsed pair: a is the text before the comma inside braces, b the text after it.
        /// </summary>
        public class parString
        {
            public string a;
            public string b;
        }
        class listaLlaves
        {
            public List<parString> ListaPares = new List<parString>();
        }

        /// <summary>
        /// Shared by every call; ObtListasParamLlaves clears it before each parse.
        /// </summary>
        static List<listaLlaves> ListaListas = new List<listaLlaves>();

        /// <summary>
        /// Returns the same pair lists held in ListaListas, not copies.
        /// </summary>
        public static List<List<parString>> ObtListasParamLlaves(this string s)
        {
            ListaListas.Clear();
            ResuelveListaLlaves(s);
            List<List<parString>> retorno = new List<List<parString>>();
            for (int li = 0; li < ListaListas.Count; li++)
            {
                retorno.Add(ListaListas[li].ListaPares);
            }
            return retorno;
        }

        /// <summary>
        /// estado is 0 outside a pair, 1 while reading its first part and 2 while reading its
        /// second; nivelllaves is the brace depth. "{{a,b},{c,d}},{}" gives [[(a,b),(c,d)],[]].
        /// </summary>
        static void ResuelveListaLlaves(string s)
        {
            int i;
            int estado = 0;
            char c;
            string p1 = "", p2 = "";
            int nivelllaves=0;
            bool mete=false;
            bool demete=false;
            listaLlaves ll=new listaLlaves();
            for (i = 0; i < s.Length; i++)
            {
                c = s[i];
                // demete is cleared so that a comma after a later single-level pair can close the
                // list again.
                if (c == '{' && nivelllaves == 0) // primera llave... a saco
                {
                    nivelllaves = 1;
                    estado = 1;
                    demete = false;
                    continue; // salte sin hacer nada
                }
                // mete is true only after a single-level pair like "{a,b}", so "{a,b}{{c,d}}" puts
                // each in its own list.
                if (c == '{' && nivelllaves == 1) // esta segunda es tentativa
                {
                    nivelllaves++;
                    estado = 1;
                    if (mete)
                    {
                        ListaListas.Add(ll);
                        ll = new listaLlaves();
                        mete = false;
                    }
                    demete = false;
                    p1 = "";
                    continue; // salte sin hacer nada
                }

                // Characters read while estado is 0 are dropped.
                if (c != ',' && c != '}')
                {
                    if (nivelllaves > 0)
                    {
                        if (estado == 1)
                            p1 += c.ToString();
                        else if (estado == 2)
                            p2 += c.ToString();
                    }
                    continue;
                }

                if (c == ',' && estado ==1 && nivelllaves >0)
                {
                    estado = 2;
                    
                } else if (c == '}' && estado == 2 )
                {
                    // Each closing brace reached in state 2 completes one pair; a pair at depth 0
                    // sets mete so it is stored later.
                    parString x = new parString();
                    x.a = p1.Trim();
                    x.b = p2.Trim();
                    ll.ListaPares.Add(x);
                    p1 = "";p2 = "";
                    nivelllaves--;
                    if (nivelllaves == 0) mete = true;
                    estado = 0;
                }
                else if (c == '}' && nivelllaves==1)
                {
                    // Closing an outer brace outside a pair stores the current list, so "{}"
                    // yields one empty list.
                    ListaListas.Add(ll);
                    ll = new listaLlaves();
                    mete = false;
                    nivelllaves--;
                    demete = true; 
                }
                else if (c == ',' && estado == 0 && nivelllaves ==0 && demete == false)
                {   // meter una lista vacia  (un set de 0)
                    // A comma at depth 0, not straight after an outer close, stores the current
                    // list: a leading comma gives an empty list and "{a,b},{c,d}" gives two lists.
                    ListaListas.Add(ll);
                    ll = new listaLlaves();
                    continue;
                }
            }
            // Stores pairs still pending from single-level braces at the end of the input.
            if(mete) 
                 ListaListas.Add(ll);

        }


        // esto lo que hace es sustituir por parametros solo, pero funciona aun si hay "{" "}" en el medio
        public static string ResolveParameters(string s)
        {
            try
            {
                // The text before the marker is the template; each comma-separated value after it
                // fills the next "%s": "x=%s y=%s$$Substitute:1,2" gives "x=1 y=2".
                if (s.Contains("$$Substitute:"))
                {
                    int pos = s.IndexOf("$$Substitute:");

                    // Values are not trimmed, so "1, 2" puts a leading space before 2; extra
                    // values are ignored and unfilled "%s" remain.
                    string[] substitute = s.Substring(pos + "$$Substitute:".Length).Split(',');


                    string cadenaExpresion = s.Substring(0, pos);
                    string retorno = "";
                    int inicio = 0;

                    foreach (string pSubst in substitute)
                    {
                        pos = cadenaExpresion.IndexOf("%s", inicio);
                        if (pos != -1)
                        {
                            cadenaExpresion = cadenaExpresion.Substring(0, pos) + pSubst + cadenaExpresion.Substring(pos + 2);
                            // The next search starts after the inserted value, so a "%s" inside a
                            // value is not filled.
                            inicio = pos + pSubst.Length;
                            retorno = cadenaExpresion;
                        }
                    }
                    // If no "%s" was filled, the whole input, marker included, is returned after a
                    // warning.
                    if (retorno.Length == 0)
                    {
                        CentralConsoleAndErrorManager.ThrowWarningDeveloper("TextOperators - ResolverParameters - No se ha cambiado ningun parametro ! - Expresion : " + s);
                        return s;
                    }
                    return retorno;
                }
                else
                    return s;
            }
            catch (Exception e)
            {
                // Any exception is reported with its stack trace, and an empty string is returned.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("TextOperators - ResolverParameters - Excepcion : " + e.Message + "\r\n" + e.StackTrace + "\r\nExpresion : " + s);
                return "";
            }
        }

        /// <summary>
        /// Only the exact prefixes "trl:" and "TRL:" are recognised; any other text is returned
        /// unchanged.
        /// </summary>
        public static string TranslateTRL(string s)
        {
            if (s.StartsWith("trl:"))
            {
                s = UITextLookupConverter.Traduccion(s);
                return s;
            }
            else if (s.StartsWith("TRL:"))
            {
                s = s.Substring("TRL:".Length);
                s = "trl:" + s;
                s = UITextLookupConverter.Traduccion(s);
                // The uppercase prefix is looked up as lowercase, and the looked-up text is then
                // uppercased.
                s = s.ToUpper();
                return s;
            }
            return s;
        }
    }
}

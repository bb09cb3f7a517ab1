/*
 * Helpers for comparing two configuration XML trees. Node captions have the form `Elem attr="v"
 * ...`: SeparaAttrs splits a caption into element name and attributes, SeparaNameValueAttr splits
 * one attribute, and ComparaAttr uses that split to classify a pair of attributes. Other helpers
 * strip or build the "[nnn]" repetition suffix and join attribute lists into comparable strings.
 * GetIdentifyAttributesForTag builds an identity key for an XmlNode from the attributes its
 * element name calls for. Comparacion and OrdenadaOK order listaLNnode lists by their dotted
 * grupo, and GeneraFicheroDeTrabajo copies a file to the first free numbered working name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.Win32;


namespace ConfigComparison
{
    /// <summary>
    /// Holds no state of its own; the only shared data read here is
    /// ConfigComparisonMainWindow.CtrlConfigComparableAttr, used by ConcatenaAttrsCtrlConfig.
    /// </summary>
    internal static class ConfigComparisonUtils
    {
        #region Utilidades

        // Busca y extrae el valor del atributo buscado
        public static string BuscaYExtraeAttr(string Txt, string AttrBuscado)
        {
            // Stays empty when either argument is null or the text `AttrBuscado=` does not occur.
            string Res = "";
            int i;

            if (Txt != null && AttrBuscado != null)
            {
                if ((i = Txt.IndexOf(AttrBuscado + "=")) != -1)
                {
                    // Skips the attribute name plus two characters, the '=' and the opening quote,
                    // and then cuts at the next quote. Example: Txt `IED name="IED1" type="P"`,
                    // AttrBuscado "name": i=4, Substring(10) gives `IED1" type="P"`, which is cut
                    // to `IED1`.
                    Res = Txt.Substring(i + AttrBuscado.Length + 2);
                    Res = Res.Substring(0, Res.IndexOf('"'));
                }
            }
            return Res;
        }

        //Retorna true cuando el contenido de dos nodos simples (sin anidamiento) es el mismo sin considerar su índice de repetición
        // ej: t1="AnalogueValue[001]", t2="AnalogueValue[002]" retorna la comparación de (t1="AnalogueValue" y t2="AnalogueValue") = true
        // ej: t1="MSTA[001] (yin=34),  t2="MSTA[001] (yin=35)" retorna la comparación de (t1="MSTA" y t2="MSTA") = true
        public static bool TextosIgualesEnNodo(string t1, string t2)
        {
            int pos1, pos2;

            // Elimina ruido de comparación
            // ********************
            if ((pos1 = t1.IndexOf('[')) != -1)
            {
                // Text without '[' is compared whole, so "MSTA" and "MSTA[001]" also count as
                // equal; anything after the bracket, attributes included, is ignored.
                t1 = t1.Substring(0, pos1);
            }
            if ((pos2 = t2.IndexOf('[')) != -1)
            {
                t2 = t2.Substring(0, pos2);
            }
            return t1 == t2;
        }

        /// <summary>
        /// True when both captions have the same element name, the text before the first space,
        /// whatever their attributes. For example `IED name="A"` and `IED name="B"` both give
        /// "IED". Unlike TextosIgualesEnNodo, a "[nnn]" suffix glued to the name is kept and
        /// compared.
        /// </summary>
        public static bool MismoNodo(string t1, string t2)
        {
            int pos1, pos2;
            // Elimina ruido de comparación
            // ********************

            if ((pos1 = t1.IndexOf(' ')) != -1)
            {
                t1 = t1.Substring(0, pos1);
            }

            if ((pos2 = t2.IndexOf(' ')) != -1)
            {
                t2 = t2.Substring(0, pos2);
            }
            return t1 == t2;
        }

        public static string FormatoNumeroNodos(int n)
        {
            // The "000" format pads to at least three digits: 1 gives "[001]", 1234 gives
            // "[1234]". This is the suffix that TextosIgualesEnNodo cuts off.
            return "[" + n.ToString("000") + "]";
        }

        public static string FormatoAttrs(string name, string value)
        {
            // Builds the `name="value"` shape that SeparaAttrs, SeparaNameValueAttr and
            // BuscaYExtraeAttr read back; the value is inserted as given.
            return name + "=\"" + value + "\"";
        }

        public static string ConcatenaAttrs(List<string> attrs)
        {
            string Res = "";

            for (int i = 0; i < attrs.Count; i++)
            {
                // Each attribute is preceded by a space, so a non-empty result starts with one.
                // ["a=\"1\"", "b=\"2\""] gives ` a="1" b="2"`, and an empty list gives "".
                Res = Res + " " + attrs[i];
            }
            return Res;
        }

        public static string ConcatenaAttrsCtrlConfig(List<string> attrs)
        {
            String strRes = "";

            for (int i = 0; i < attrs.Count; i++)
            {
                // Keeps only attributes that start with one of the comparable prefixes. The test
                // is a prefix match, so a key "name" also accepts `nameX="..."`. An attribute
                // matching several keys is appended once per matching key.
                foreach (string _Keys in ConfigComparisonMainWindow.CtrlConfigComparableAttr)
                {
                    if (attrs[i].StartsWith(_Keys))
                    {
                        strRes = strRes + " " + attrs[i];
                    }
                }
            }
            return strRes;
        }

        public static string ConcatAttrsDPF(List<string> attrs)
        {
            String _result = "";

            for (int i = 0; i < attrs.Count; i++)
            {
                // The lookbehind captures the text between `name="` and the next quote.
                MatchCollection strSegmentosDelNodo = Regex.Matches(attrs[i], "(?<=name=\\\")(.*?)(?=\\\")");

                if (strSegmentosDelNodo.Count > 0)
                {
                    // Llamo a esta función para que busque el contenido de los atributos name=, si no existe
                    // se concatenan los atributos darle de diferenciador
                    _result += strSegmentosDelNodo[0]?.ToString();
                }
                else
                {
                    _result = _result + " " + attrs[i];
                }
            }

            return _result;
        }

        //
        // Realiza la comparación atendiendo a los distintos tipos de comparaciones posibles de dos atributos
        // 
        public static resAttr ComparaAttr(string t1, string t2, ref string name1, ref string name2,
            ref string val1, ref string val2)
        {
            // Starts as valigual, which is also the result when either attribute has no '=',
            // because both names must be non-empty before anything is compared.
            resAttr Res = resAttr.valigual;
            int Resultado = 0;

            SeparaNameValueAttr(t1, ref name1, ref val1);
            SeparaNameValueAttr(t2, ref name2, ref val2);

            if (name1 != "" && name2 != "")
            {
                // Names are compared with string.CompareTo, so the order follows the current
                // culture. The result tells which side's name sorts first.
                Resultado = name1.CompareTo(name2);
                if (Resultado == 0)
                {
                    // Values still carry their quotes, e.g. `"1"` against `"2"`, so any textual
                    // difference, including whitespace, yields valdistinto.
                    if (val1.CompareTo(val2) != 0)
                    {
                        Res = resAttr.valdistinto;
                    }
                }
                else if (Resultado < 0)
                {
                    Res = resAttr.name1menor;
                }
                else
                {
                    Res = resAttr.name2menor;
                }

            }
            return Res;
        }

        //
        //	Separa los atributos del nombre principal, eg: "IED name="IED1". Al llegar
        //  la llamada a esta función _txt contiene el contenido del nodo completo 
        //  incluido los atributos.
        //
        public static bool SeparaAttrs(string _txt, ref string _elem, ref string[] _attrs)
        {
            // j stays -1 when _txt is null, so the return value is true only when a space
            // separated an element name from the rest.
            int j = -1;

            if (_txt != null)
            {
                // Coge el nombre del nodo
                if ((j = _txt.IndexOf(" ")) >= 0)
                {
                    // Coge el principal
                    _elem = _txt.Remove(j);

                    // Quita esta parte del nodo
                    _txt = _txt.Substring(j + 1);

                    // Si no es un atributo de texto, separa los atributos
                    if (_elem != "#text:")
                    {
                        // Separa los atributos
                        _attrs = _txt.Split(new string[] { "\" " }, StringSplitOptions.RemoveEmptyEntries);

                        // Quita a algunos atributos el último \" para que lo pueda comparar correctamente
                        for (int k = 0; k < _attrs.Length; k++)
                        {
                            // Splitting on quote-plus-space strips the closing quote from every
                            // attribute except the last. Example: `IED name="IED1" type="P"`
                            // splits into `name="IED1` and `type="P"`, and only the first gets its
                            // quote back here.
                            if (_attrs[k][_attrs[k].Length - 1] != '\"')
                            {
                                _attrs[k] += "\"";
                            }
                        }
                    }
                    else
                    {
                        // Sólo es un atributo de texto, no hay que separar los atributos
                        _attrs = new string[1];
                        // For a "#text:" caption, the whole remainder after the first space is
                        // kept as one entry, even if it contains quotes or spaces.
                        _attrs[0] = _txt;
                    }
                }
                else
                {
                    // Si no hay que separar, los atributos se mantienen igual
                    _elem = _txt;
                    // A caption with no space is taken as a bare element name, and _attrs becomes
                    // null rather than an empty array.
                    _attrs = null;
                }
            }
            else
            {
                _elem = "";
                _attrs = null;
            }
            // El proceso no ha tenido problemas
            return (j >= 0);
        }

        public static bool SeparaNameValueAttr(string attr, ref string name, ref string value)
        {
            int j;

            // Separa el nombre del valor de los atributos
            if ((j = attr.IndexOf("=")) >= 0)
            {
                // Splits at the first '=' only, so `type="a=b"` gives name "type" and value
                // `"a=b"`, with the quotes kept.
                name = attr.Remove(j);
                value = attr.Substring(j + 1);
                return true;
            }
            // With no '=', both outputs are reset to "", which ComparaAttr reads as "nothing to
            // compare".
            name = "";
            value = "";
            return false;
        }

        /// <summary>
        /// Orders by the last dot-separated part of grupo, breaking ties on the first part when
        /// both have two parts. Example: "Z.A" against "B.C" compares "A" with "C" and returns a
        /// negative number. A one-part value is compared only with the other side's last part, so
        /// "X" and "A.X" compare as equal. Whenever lstB is null the result is 1, whatever lstA
        /// holds.
        /// </summary>
        public static int Comparacion(listaLNnode lstA, listaLNnode lstB)
        {
            // Si el segundo objeto es nulo retornará 1
            // para posicionar al final del ordenamiento
            if (lstB == null)
                return 1;

            string[] arrUno, arrDos;

            arrUno = lstA.grupo.Split(new char[] { '.' });
            arrDos = lstB.grupo.Split(new char[] { '.' });

            if (arrUno.Length > 2 || arrDos.Length > 2)
            {
                // A grupo with more than one dot, such as "a.b.c", is rejected with an exception
                // instead of being ordered.
                throw new ArgumentOutOfRangeException();
            }

            if (arrUno.Length == 2 && arrDos.Length == 2)
            {
                if (arrUno[1] == arrDos[1])
                {
                    return (arrUno[0].CompareTo(arrDos[0]));
                }
                else
                {
                    return (arrUno[1].CompareTo(arrDos[1]));
                }
            }

            if (arrUno.Length == 1 && arrDos.Length == 2)
            {
                return (arrUno[0].CompareTo(arrDos[1]));
            }

            if (arrUno.Length == 2 && arrDos.Length == 1)
            {
                return (arrUno[1].CompareTo(arrDos[0]));
            }

            return (arrUno[0].CompareTo(arrDos[0]));
        }

        public static bool OrdenadaOK(List<listaLNnode> lista)
        {
            bool _result = true;

            // Checks each adjacent pair with Comparacion. Equal neighbours are accepted, and an
            // empty or single-element list counts as ordered.
            for (int i = 1; i < lista.Count; i++)
            {
                if (Comparacion(lista[i - 1], lista[i]) > 0)
                {
                    _result = false;
                    break;
                }
            }

            return _result;
        }

        // Número máximo de iteraciones contando el 0, si hay más de 99 lanza excepction
        private static string HazNombreProcesado(string _nombre, string _tipo = "", int _i = 0)
        {
            string strResult = "", _extension = "";
            int _punto = 0;

            // Only indexes 0..99 are accepted, since the "00" format is meant for two digits;
            // anything else throws.
            if (_i >= 100 || _i < 0)
            {
                strResult = _nombre;
                throw new Exception("Número de fichero erróneo (>99 ó <0).");
            }

            if (_nombre != null && _nombre != "")
            {
                if ((_punto = _nombre.LastIndexOf('.')) != -1)
                {
                    strResult = _nombre.Remove(_punto);
                    _extension = _nombre.Substring(_punto);
                }
                else
                {
                    strResult = _nombre;
                }

                if (_tipo != null && _tipo != "")
                {
                    strResult = strResult + "-" + _tipo + _i.ToString("00") + _extension;
                }
                else
                {
                    strResult = strResult + "-" + _i.ToString("00") + _extension;
                }
            }
            return strResult;
        }

        public static bool GeneraFicheroDeTrabajo(string _origen, string _tipo, ref string _trabajo, bool _time = false)
        {
            bool _result = true;

            if (_origen != "")
            {
                try
                {
                    // Tries index 0, 1, 2… until a name does not exist. If all 100 names are
                    // taken, the call with index 100 throws, the catch turns that into false, and
                    // _trabajo keeps the last name tried.
                    int i = 0;

                    do
                    {
                        _trabajo = HazNombreProcesado(_origen, _tipo, i++);
                    } while (File.Exists(_trabajo));

                    // Si se ha generado el nombre del fichero trabajado, hago la copia
                    File.Copy(_origen, _trabajo);
                }
                catch (Exception)
                {
                    _result = false;
                }
            }
            else
            {
                // An empty source returns false without touching _trabajo.
                _result = false;
            }
            return _result;
        }

        public static bool SearchValueinArray(string[] _arrayorigen, string _value)
        {
            foreach (string _item in _arrayorigen)
            {
                // Uses exact, case-sensitive string equality; the first match ends the scan.
                if (_item == _value)
                {
                    return true;
                }
            }
            return false;
        }

        public static string GetFirstLevelParentNode(TreeNode _t1)
        {
            if (_t1.Parent != null)
            {
                // Climbs recursively to the root of the tree and returns the root's Text. A
                // top-level node returns its own text.
                return GetFirstLevelParentNode(_t1.Parent);
            }
            return _t1.Text;
        }

        public static string GetIdentifyAttributesForTag(ConfigComparisonNode node, bool cymemexIdentifiers)
        {
            // Values are joined with no separator. A tag not listed below returns an empty key.
            // For a listed tag, each attribute it reads, except an optional prefix, must be
            // present, or the indexer returns null and reading Value throws.
            string _comparisonkey = string.Empty;

            switch (node.scln.Name)
            {
                case "SubNetwork":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "ConnectedAP":
                    // The key is the IED name followed by the access point name, e.g. "IED1"+"S1"
                    // gives "IED1S1".
                    _comparisonkey = node.scln.Attributes["iedName"].Value + node.scln.Attributes["apName"].Value;
                    break;

                case "P":
                    _comparisonkey = node.scln.Attributes["type"].Value;
                    break;

                case "GSE":
                    _comparisonkey = node.scln.Attributes["ldInst"].Value + node.scln.Attributes["cbName"].Value;
                    break;

                case "IED":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "AccessPoint":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "LDevice":
                    // Both branches read the same attribute, so the flag does not change the key
                    // here. The same holds for LN, ReportControl, LogControl and GSEControl.
                    if (cymemexIdentifiers == true)
                    {
                        _comparisonkey = node.scln.Attributes["inst"].Value;
                    }
                    else
                    {
                        _comparisonkey = node.scln.Attributes["inst"].Value;
                    }

                    break;

                case "LN0":
                    _comparisonkey = node.scln.Attributes["lnClass"].Value + node.scln.Attributes["inst"].Value;
                    break;

                case "LN":
                    string prefix = string.Empty;

                    // The prefix attribute is optional; without it the key is just lnClass
                    // followed by inst.
                    if (node.scln.Attributes["prefix"] != null)
                    {
                        prefix = node.scln.Attributes["prefix"].Value;
                    }

                    if (cymemexIdentifiers == true)
                    {
                        _comparisonkey = prefix + node.scln.Attributes["lnClass"].Value + node.scln.Attributes["inst"].Value;
                    }
                    else
                    {
                        _comparisonkey = prefix + node.scln.Attributes["lnClass"].Value + node.scln.Attributes["inst"].Value;
                    }
                    break;

                case "DataSet":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "FCDA":

                    // Reorders the node's own attributes, changing the loaded XmlNode itself, so
                    // that the concatenated values follow name order and the key does not depend
                    // on the original attribute order. Example: ldInst="L1" lnClass="MMXU"
                    // doName="A" sorts to doName, ldInst, lnClass and gives "AL1MMXU".
                    SortAttributes(node.scln.Attributes);

                    foreach (XmlNode _item in node.scln.Attributes)
                    {
                        _comparisonkey += _item.Value;
                    }

                    break;

                case "ReportControl":
                    if (cymemexIdentifiers == true)
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }
                    else
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }

                    break;

                case "LogControl":
                    if (cymemexIdentifiers == true)
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }
                    else
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }

                    break;

                case "Log":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "GSEControl":
                    if (cymemexIdentifiers == true)
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }
                    else
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }

                    break;

                case "DOI":
                    if (cymemexIdentifiers == true)
                    {
                        // The DOI branches are the only ones where the flag matters. The attribute
                        // is looked up by its literal qualified name "p9:intId" on the first
                        // child, so the DOI must have a child node.
                        if (node.scln.FirstChild.Attributes["p9:intId"] != null)
                        {
                            _comparisonkey = node.scln.Attributes["name"].Value + node.scln.FirstChild.Attributes["p9:intId"].Value;
                        }

                        // Without that child attribute, the key falls back to the DOI name alone.
                        if (string.IsNullOrEmpty(_comparisonkey))
                        {
                            _comparisonkey = node.scln.Attributes["name"].Value;
                        }
                    }
                    else
                    {
                        _comparisonkey = node.scln.Attributes["name"].Value;
                    }

                    break;

                case "DAI":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "ExtRef":

                    // ExtRef keys are built like FCDA keys: attributes sorted in place, then all
                    // values joined.
                    SortAttributes(node.scln.Attributes);

                    foreach (XmlNode _item in node.scln.Attributes)
                    {
                        _comparisonkey += _item.Value;
                    }

                    break;

                case "LNodeType":
                    _comparisonkey = node.scln.Attributes["id"].Value;
                    break;

                case "DO":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "DOType":
                    _comparisonkey = node.scln.Attributes["id"].Value;
                    break;

                case "DA":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "DAType":
                    _comparisonkey = node.scln.Attributes["id"].Value;
                    break;

                case "BDA":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "EnumType":
                    _comparisonkey = node.scln.Attributes["id"].Value;
                    break;

                case "EnumVal":
                    // Enumeration values are identified by their ord number rather than by their
                    // text.
                    _comparisonkey = node.scln.Attributes["ord"].Value;
                    break;

                case "ComplexAttrib":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "Attrib":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "ListComplexAttrib":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "Role":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "Setting":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "Substation":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "LNode":
                    string prefixlnode = string.Empty;

                    if (node.scln.Attributes["prefix"] != null)
                    {
                        prefixlnode = node.scln.Attributes["prefix"].Value;
                    }

                    // The key joins iedName, the optional prefix, lnClass and lnInst in that
                    // order.
                    _comparisonkey = node.scln.Attributes["iedName"].Value + prefixlnode +
                        node.scln.Attributes["lnClass"].Value +
                        node.scln.Attributes["lnInst"].Value;
                    break;

                case "PowerTransformer":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "TransformerWinding":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "Terminal":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "VoltageLevel":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "Bay":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "ConductingEquipment":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "SubEquipment":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                case "ConnectivityNode":
                    _comparisonkey = node.scln.Attributes["name"].Value;
                    break;

                default:
                    break;
            }

            return _comparisonkey;
        }

        /// <summary>Sorts the attributes alphabetically.</summary>
        /// <param name="attribCol">The attributes to be sorted.</param>
        public static void SortAttributes(XmlAttributeCollection attribCol)
        {
            // Nothing to sort if nothing has been passed
            if (attribCol == null)
            {
                return;
            }

            // Bubble sort on the live collection, comparing names case-insensitively. Passes
            // repeat until one makes no move. The comparison is strict, so names that are equal
            // ignoring case stay where they are and the loop still ends.
            bool swapped = true;

            do
            {
                swapped = false;

                // Iterate around each of the attributes
                for (int i = 1; i < attribCol.Count; i++)
                {
                    if (string.Compare(attribCol[i].Name, attribCol[i - 1].Name, true) < 0)
                    {
                        // Swap the postion of the two attributes
                        attribCol.InsertBefore(attribCol[i], attribCol[i - 1]);

                        swapped = true;
                    }
                }
            }
            while (swapped == true);
        }

        /// <summary>
        /// Outcome of ComparaAttr: name1menor or name2menor tells whose attribute name sorts first.
        /// valdistinto means the names are equal but the values differ. valigual covers equal pairs
        /// and pairs where either side lacks '='.
        /// </summary>
        public enum resAttr
        {
            name1menor,
            name2menor,
            valdistinto,
            valigual
        };

        #endregion
    }
}

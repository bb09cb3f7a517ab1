/*
 * Turns label strings that begin with "@" into text for spreadsheet output, and holds a few
 * helpers used in that output. The key before the first '|' is looked up in dicc_etiquetas_xls. Of
 * the entries under that key, the one chosen is the one whose dictionary folder best matches
 * path_dir_Dictionaries plus ims. The type of the chosen entry decides how CadenaEnrutecida walks
 * the DataUnit tree, which attributes it reads and how many strings it returns. Failures come back
 * as short marker strings rather than exceptions; the tp_ied overload also appends a line to
 * tp_ied.Informe and sets generado_documento to partial. The remaining helpers pick the worksheet
 * that matches the IED's SCL edition, reset two remembered values, and resolve an ExtRef quality
 * from XPath-selected nodes.
 */
using sdf.XPath;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;
using Excel = Microsoft.Office.Interop.Excel;
using Color = System.Drawing.Color;
using System.Timers;
using System.Windows;
using Cymemex.Common.CentralError;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Data_Loader;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Windows.Interop;
using System.Runtime.ConstrainedExecution;
using EldeRo;
using static EldeRo.EldeRo;

namespace AlneVio
{
    static public partial class EldeRo_xls
    {
        #region USO DICCIONARIO
        //------
        static private ElemXls DameRaizDeListaDeBloque(string cartel, string ims)
        {
            // Returns the dictionary entry for a "@key|..." label only when that entry is a
            // BLOCK_LIST_IED_TEXT. A label without the leading "@", an unknown key or an entry of
            // any other type all give null. The segments after the first '|' are split off but not
            // used here.
            if (!EsCadenaParaRuta(cartel))
                return null;

            // Drops the "@" and keeps the text before the first '|' as the key, so "@key|yyyy"
            // gives "key". With no '|' the split yields one item and the whole remainder is the
            // key.
            cartel = cartel.Substring(1);
            List<string> list = cartel.Split('|').ToList();
            cartel = list[0];
            list.RemoveAt(0);
            StringBuilder sb = null;
            ElemXls elem;
            // sb goes in as null and is not read again in this method.
            elem = ObtenElementoMaximal(cartel, ims, sb);
            if (elem == null)
                return null;
            if (elem.tipo_xls != TipoElemXls.BLOCK_LIST_IED_TEXT)
                return null;
            else return elem;
        }

        //------
        static private ElemXls DameRaizDeBloque(string cartel, string ims)
        {
            // Uses the same key parsing and lookup as DameRaizDeListaDeBloque, but accepts only a
            // BLOCK_IED_TEXT entry and returns null for anything else.
            if (!EsCadenaParaRuta(cartel))
                return null;

            cartel = cartel.Substring(1);
            List<string> list = cartel.Split('|').ToList();
            cartel = list[0];
            list.RemoveAt(0);
            StringBuilder sb = null;
            ElemXls elem;
            elem = ObtenElementoMaximal(cartel, ims, sb);
            if (elem == null)
                return null;
            if (    elem.tipo_xls != TipoElemXls.BLOCK_IED_TEXT)
                return null;
            else return elem;
        }

        /// <summary>
        /// A label is treated as a dictionary route only when it starts with "@". A null label
        /// throws NullReferenceException here instead of returning false.
        /// </summary>
        static private bool EsCadenaParaRuta(string cartel)
        {
            if (cartel.StartsWith("@"))
                return true;
            return false;
        }

        /// <summary>
        /// Picks, among the entries stored under the key, the most specific one whose path_dir lies
        /// on the path path_dir_Dictionaries + ims. It returns null when the key is absent or no
        /// entry's folder matches.
        /// </summary>
        static public ElemXls ObtenElementoMaximal(string cartel, string ims, StringBuilder sb)
        {
            string cola = "";
            // A trailing ':' is not part of the key: "key:" and "key" find the same entry.
            if (cartel.EndsWith(":"))
                cola = ":";

            string clave = cartel.Substring(0, cartel.Length - cola.Length);

            // The message built for an unknown key is assigned to the local parameter only.
            if (!dicc_etiquetas_xls.ContainsKey(clave))
            {
                sb = new StringBuilder("clave:¿¿" + clave + "??");
                return null;
            }


            List<ElemXls> listaElementos = dicc_etiquetas_xls[clave];
            // Matching is by substring, so an entry applies to its own folder and to every folder
            // whose path contains it.
            string path = path_dir_Dictionaries + ims;
            ElemXls mejor_elemen = null;
            foreach (var item in listaElementos)
            {
                if (path.Contains(item.path_dir))
                {
                    if (mejor_elemen == null)
                        mejor_elemen = item;
                    else
                    {
                        // Keeps the longer path: with candidates in order "dicts/" then
                        // "dicts/a/", the second contains the first and replaces it. In the
                        // reverse order, "dicts/" does not contain "dicts/a/", so the best match
                        // stays. When neither path contains the other, the earlier candidate is
                        // kept.
                        if (item.path_dir.Contains(mejor_elemen.path_dir))
                            mejor_elemen = item;
                    }

                }
            }
            // Stays null when no entry's path_dir occurs in the built path.
            return mejor_elemen;
        }
        #endregion

        /// <summary>
        /// Declared without a body in this part of the class; if no part of the class implements
        /// it, calls to it are dropped at build time.
        /// </summary>
        static partial void process_GestionNodes();


        /// <summary>
        /// Strings that are null or shorter than two characters give false, so a lone "#" with
        /// value "#" is false while "#x#" is true. A null value throws from StartsWith.
        /// </summary>
        public static bool StartsAndEndsWith(string thisstring, string value)
        {
            //PRECONDICION
            if (thisstring == null || thisstring.Length < 2)
                return false;

            if (thisstring.StartsWith(value) && thisstring.EndsWith(value))
                return true;
            return false;
        }

        /// <summary>
        /// Desde el elemento dado descendemos hasta un descendientes via los stereotipos o ids indicados en idss.
        /// </summary>
        static public DataUnit FromElementToElement_Via_Idss_or_stereotypes(DataUnit ancestor, string idss)
        {
            // An empty or whitespace-only route means "stay where you are", so the ancestor itself
            // is returned.
            if (string.IsNullOrEmpty(idss) || string.IsNullOrWhiteSpace(idss))
                return ancestor;

            // Each '.'-separated segment is one step down: "LN0.SDI" first finds the id or
            // stereotype "LN0" under ancestor, then "SDI" under that result.
            List<string> ids = idss.Split('.').ToList();

            DataUnit du_target = ancestor;

            for (int i = 0; i < ids.Count; i++)
            {
                du_target = GetElementWithIdOrStereotype(ids[i], du_target);
                // The first step that finds nothing stops the walk; the whole route is traced and
                // null returned, so callers can't tell which segment failed.
                if (du_target == null)
                {
                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("FromElementToElementVia_idss fails, idss={0}", idss);
                    return null;
                }

            }

            return du_target;
        }



        #region CADENA ENRUTECIDA
        /// <summary>
        /// Resolves a block label against a given element and returns a one-element array holding
        /// either the attribute text or a marker. The marker says where resolution stopped: "&gt;
        /// &lt;" when the route finds nothing, "-" when the target is not an Attrib, "--" when its
        /// Value is null, "---" when its Value is not a string, and "\"\"" when it is empty.
        /// </summary>
        static private string[] CadenaEnrutecida(DataUnit id_element, string cartel, IED ied, string ims, string ied_id)
        {
            string filename = path_dir_Dictionaries + ims;
            // The first character is removed without checking it, so callers must pass a label
            // that starts with "@".
            cartel = cartel.Substring(1);
            List<string> list = cartel.Split('|').ToList();
            cartel = list[0];
            list.RemoveAt(0);
            StringBuilder sb = null;
            ElemXls elem;
            elem = ObtenElementoMaximal(cartel, ims, sb);
            // The "<***>" marker is used only when sb is non-null after the lookup; otherwise
            // ">***<" is returned.
            if (elem == null)
            {
                if (sb != null)
                    return new List<string> { "<***>" }.ToArray();//ERROR NO EXISTE CLAVE en la que mira
                return new List<string> { ">***<" }.ToArray();//ERROR NO EXISTE CLAVE en diccionario
            }
            Attrib attrib = null;
            string path = null;
            List<string> list_strings = new List<string>();




            switch (elem.tipo_xls)
            {
                case TipoElemXls.BLOCK_IED_TEXT:
                case TipoElemXls.BLOCK_LIST_IED_TEXT:
                    if (elem.tipo_xls == TipoElemXls.BLOCK_IED_TEXT)
                    {
                        // BLOCK_IED_TEXT reads its route from inf_adic[2], and an empty route
                        // there yields the "\"\"" marker. BLOCK_LIST_IED_TEXT reads it from
                        // inf_adic[0] with no empty check.
                        path = elem.inf_adic[2];
                        if (string.IsNullOrEmpty(path))
                        {
                            list_strings.Add("\"\"");
                            return list_strings.ToArray();
                        }
                    }
                    else
                    {
                        path = elem.inf_adic[0];

                    }

                    // A route wrapped as "#...#" is a simple XPath on id_element itself:
                    // "#./@name#" loses its first and last characters and "./@name" is evaluated
                    // directly, bypassing the id walk below.
                    if (path.StartsWith("#"))
                    {
                        string cadena = path.Substring(1, path.Length - 2);
                        string value = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(id_element, cadena);
                        list_strings.Add(value);
                        return list_strings.ToArray();
                    }

                    DataUnit du_target = FromElementToElement_Via_Idss_or_stereotypes(id_element, path);
                    if (du_target == null)
                    {
                        list_strings.Add("> <");
                        return list_strings.ToArray();
                    }

                    if (!(du_target is Attrib))
                    {
                        list_strings.Add("-");
                        return list_strings.ToArray();
                    }
                    attrib = du_target as Attrib;
                    if (attrib.Value == null)
                    {
                        list_strings.Add("--");
                        return list_strings.ToArray();
                    }

                    object value1 = attrib.Value;
                    if (!(value1 is string))
                    {
                        list_strings.Add("---");
                        return list_strings.ToArray();
                    }

                    string thevalue = value1 as string;
                    if (string.IsNullOrEmpty(thevalue))
                    {
                        list_strings.Add("\"\"");
                        return list_strings.ToArray();
                    }

                    // Only a non-empty string value reaches ProcessZpathOrDictionary. Empty
                    // strings stop at the marker above.
                    thevalue = ExtMethodsForDataunit.ProcessZpathOrDictionary(du_target, thevalue);

                    list_strings.Add(thevalue);
                    return list_strings.ToArray();

                // Entry types other than the two block types give "======".
                default:
                    list_strings.Add("======");
                    return list_strings.ToArray();
            }



        }//FI de CadenaEnrutecida


        /// <summary>
        /// Resolves a label for one IED into one or more strings, depending on the dictionary entry
        /// type. Every failure path sets tp_ied.generado_documento to partial and appends a
        /// tab-indented explanation plus the returned marker to tp_ied.Informe. Exceptions are
        /// handled by the outer catch instead of reaching the caller.
        /// </summary>
        static private string[] CadenaEnrutecida(string cartel, tp_ied tp_ied, string ims, string ied_id)
        {
            IED ied = tp_ied.ied;
            string path = null;
            DataUnit du_target = null;
            Attrib attrib = null;
            string form = null;
            List<string> list_strings = new List<string>();

            // Any exception in the body, for instance from a missing inf_adic index, goes to the
            // catch at the end.
            try
            {
                string ruta_diccionarios = path_dir_Dictionaries + ims;
                string rseparator = "";

                #region filtro_forzado y inicio
                // The colon test runs on the full label before it is split, and the ':' is
                // appended to the ITEM_TEXT, VALUE and FILENAME results. For "@key:" the key is
                // "key:", and ObtenElementoMaximal strips the colon again.
                if (cartel.EndsWith(":"))
                    rseparator = ":";

                cartel = cartel.Substring(1);
                List<string> list = cartel.Split('|').ToList();
                cartel = list[0];
                list.RemoveAt(0);
                StringBuilder sb = null;
                ElemXls elem;
                elem = ObtenElementoMaximal(cartel, ims, sb);
                if (elem == null)
                {
                    // A missing key marks the document partial before either marker is returned.
                    tp_ied.generado_documento = xbool.partial;
                    if (sb != null)
                    {
                        tp_ied.Informe += "\t" + $"Key {cartel}: Not present in any dictionary along the path {ruta_diccionarios}" + "\n";
                        List<string> list_sb = new List<string>();
                        list_sb.Add("<***>");
                        tp_ied.Informe += "\t<***>\n";
                        return list_sb.ToArray();
                    }
                    tp_ied.Informe += "\t" + $"Key {cartel}: Not present in any dictionary" + "\n";
                    tp_ied.Informe += "\t>***<\n";
                    return new List<string> { ">***<" }.ToArray();//ERROR NO EXISTE CLAVE en ningun Diccionario
                }
                #endregion


                string value;
                switch (elem.tipo_xls)
                {
                    // Reads one named XML attribute from the element found at inf_adic[0], then
                    // runs the result through ProcessZpathOrDictionary.
                    case TipoElemXls.ITEM_TEXT:
                        path = elem.inf_adic[0];
                        // The IED is handed to the route lookup only for routes beginning with
                        // "%$"; every other route is looked up with null in its place.
                        if (!path.StartsWith("%$"))
                            ied = null;

                        du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                            tp_ied.Informe += "\t|***|\n";
                            list_strings.Add("|***|");
                            return list_strings.ToArray();
                        }

                        form = elem.inf_adic[1];
                        // inf_adic[1] is an attribute name turned into a relative XPath: "desc"
                        // becomes "./@desc".
                        string val = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(du_target, "./@" + form);

                        val = ExtMethodsForDataunit.ProcessZpathOrDictionary(du_target, val);

                        list_strings.Add(val + rseparator);

                        return list_strings.ToArray();
                    // There is no null check here: a route that finds nothing still reaches
                    // TextFromAttrib, and that method produces the text for the missing element.
                    case TipoElemXls.VALUE:
                        path = elem.inf_adic[0];
                        if (!path.StartsWith("%$"))
                            ied = null;

                        du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                        value = TextFromAttrib(du_target, tp_ied);
                        list_strings.Add(value + rseparator);

                        return list_strings.ToArray();


                    // Produces one string per grandchild of the target, counting only
                    // ReferenceGroup children of ReferenceGroup children. For each grandchild, the
                    // text comes from the first of several alternative routes that yields a string
                    // Attrib.
                    case TipoElemXls.LIST_LN_TEXT:
                        Cymemex.Common.TracerScreen.TracerScreen.WriteLineTime("+List LN()");
                        path = elem.inf_adic[0];
                        if (!path.StartsWith("%$"))
                            ied = null;

                        du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                            tp_ied.Informe += "\tvoid\n";
                            list_strings.Add("void");
                            return list_strings.ToArray();
                        }


                        //varies items
                        DataUnit[] hijos_array_LN = (from cl in du_target.getAllChildren where cl is ReferenceGroup select cl).ToArray();

                        DataUnit[] hijos_array_rgroup = hijos_array_LN;

                        List<DataUnit> hijos_de_LN = new List<DataUnit>();

                        // Grandchildren are collected in child order and then in each child's own
                        // order, which fixes the order of the output rows.
                        foreach (var hijo_LN in hijos_array_rgroup)
                        {
                            DataUnit[] hijo_array_LN = (from cl in hijo_LN.getAllChildren where cl is ReferenceGroup select cl).ToArray();
                            hijos_de_LN.AddRange(hijo_array_LN.ToList());
                        }

                        // inf_adic[1] is the number of alternative routes. If it does not parse,
                        // lon stays 0, no route is tried and every grandchild yields "-".
                        Int32.TryParse(elem.inf_adic[1], out int lon);

                        foreach (var hijo in hijos_de_LN)
                        {
                            bool found = false;
                            // The alternatives start at inf_adic[2]: with inf_adic = [route, "2",
                            // "p1", "p2"], p1 is tried first and p2 only if p1 gives no string
                            // Attrib.
                            for (int i = 0; i < lon; i++)
                            {
                                string path_hijo = elem.inf_adic[2 + i];
                                DataUnit du_target_hijo = FromElementToElement_Via_Idss_or_stereotypes(hijo, path_hijo);

                                if (du_target_hijo != null && du_target_hijo is Attrib)
                                {
                                    attrib = du_target_hijo as Attrib;
                                    if (attrib.Value != null)
                                    {
                                        object tt = attrib.Value;
                                        if (tt is string)
                                        {
                                            string thevalue = tt as string;

                                            found = true;

                                            if (string.IsNullOrEmpty(thevalue))
                                            {
                                                list_strings.Add("\"\"");
                                                break;
                                            }
                                            // The processing context passed here is the list root
                                            // du_target, not the grandchild being read.
                                            thevalue = ExtMethodsForDataunit.ProcessZpathOrDictionary(du_target, thevalue);


                                            list_strings.Add(thevalue);
                                            break; //rompe PATHs
                                        }

                                    }




                                }

                            }//for, para cada path de LIST_LN
                            // A grandchild for which no route produced a string still gets a "-"
                            // row, so the output keeps one row per grandchild.
                            if (!found)
                                list_strings.Add("-");

                        }

                        // With no grandchildren at all, the single row "0 elms" is returned
                        // instead of an empty array.
                        if (list_strings.Count == 0)
                            list_strings.Add("0 elms");
                        Cymemex.Common.TracerScreen.TracerScreen.WriteLineTime("-List LN()");
                        return list_strings.ToArray();

                    // Finds the element with id ied_id under the route target. It then
                    // concatenates, with no separator, the texts found at a counted number of
                    // sub-routes into one string.
                    case TipoElemXls.LIST_IED_TEXT_ITEM_N:
                        path = elem.inf_adic[0];
                        if (!path.StartsWith("%$"))
                            ied = null;
                        du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                            tp_ied.Informe += "\tvoid\n";
                            list_strings.Add("void");
                            return list_strings.ToArray();
                        }
                        // The IED id narrows the lookup, so the same dictionary entry gives
                        // per-IED values.
                        du_target = DataOperators.GetElementWithId(ied_id, du_target, true);
                        //@@_text_list~CSXCBR_LN0::=,2,1,./SDI[@name="TmpCld"]/link/@name,./SDI[@name="TmpOpn"]/link/@name
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{ied_id}\" is not valid" + "\n";
                            tp_ied.Informe += "\tvoid\n";
                            list_strings.Add("void");
                            return list_strings.ToArray();
                        }


                        // inf_adic[2] is the sub-route count and the sub-routes start at
                        // inf_adic[3]: with "2", inf_adic[3] and inf_adic[4] are read. A count
                        // that fails to parse gives 0 and an empty string.
                        Int32.TryParse(elem.inf_adic[2], out int sum_paths);
                        string textn = "";
                        for (int i = 0; i < sum_paths; i++)
                        {
                            path = elem.inf_adic[3 + i];
                            DataUnit du_target_hijo = FromElementToElement_Via_Idss_or_stereotypes(du_target, path);
                            textn += TextFromAttrib(du_target_hijo, tp_ied);

                        }

                        list_strings.Add(textn);
                        return list_strings.ToArray();

                    // Like LIST_IED_TEXT_ITEM_N but with a single sub-route in inf_adic[1], which
                    // may contain a '*' meaning "first child at this point".
                    case TipoElemXls.LIST_IED_TEXT_ITEM:
                        path = elem.inf_adic[0];
                        form = elem.inf_adic[1];
                        if (!path.StartsWith("%$"))
                            ied = null;
                        du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                            tp_ied.Informe += "\tvoid\n";
                            list_strings.Add("void");
                            return list_strings.ToArray();
                        }
                        du_target = DataOperators.GetElementWithId(ied_id, du_target, true);
                        //@@_text_list~CSXCBR_LN0::=,1,./SDI[@name="TmpPrt"]
                        //@@_text_list~CSXCBR_LN0::=,1,*.*.SDI[@name="TmpPrt"]
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{ied_id}\" is not valid" + "\n";
                            tp_ied.Informe += "\tvoid\n";
                            list_strings.Add("void");
                            return list_strings.ToArray();
                        }

                        // Two wildcard shapes are handled. A form that contains '*' but neither
                        // starts with "*." nor contains ".*." has no entries[1], so it ends in the
                        // outer catch and "======".
                        if (form.Contains('*'))
                        {
                            DataUnit[] hijos = null;
                            // "*.SDI" takes the first child of the IED element and continues with
                            // "SDI" from there. An element without children gives "void(.)".
                            if (form.StartsWith("*."))
                            {
                                hijos = du_target.getAllChildren.ToArray();
                                if (hijos.Count() == 0)
                                {
                                    tp_ied.generado_documento = xbool.partial;
                                    tp_ied.Informe += "\t" + $"Key {elem.clave}: No children avilable" + "\n";
                                    tp_ied.Informe += "\tvoid(.)\n";
                                    list_strings.Add("void(.)");
                                    return list_strings.ToArray();
                                }
                                du_target = hijos.FirstOrDefault();
                                form = form.Substring(2);//se lo quitamos
                            }
                            else
                            {
                                // "LN0.*.SDI" walks "LN0", takes that element's first child and
                                // then walks "SDI". The text after the first ".*." is the
                                // remaining route.
                                string sub = ".*.";
                                string[] entries = form.Split(new string[] { sub }, StringSplitOptions.None);
                                du_target = FromElementToElement_Via_Idss_or_stereotypes(du_target, entries[0]);

                                if (du_target == null)
                                {
                                    tp_ied.generado_documento = xbool.partial;
                                    tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                                    tp_ied.Informe += "\tvoid(..)\n";
                                    list_strings.Add("void(..)");
                                    return list_strings.ToArray();
                                }
                                hijos = du_target.getAllChildren.ToArray();
                                if (hijos.Count() == 0)
                                {
                                    tp_ied.generado_documento = xbool.partial;
                                    tp_ied.Informe += "\t" + $"Key {elem.clave}: No children avilable" + "\n";
                                    tp_ied.Informe += "\tvoid(...)\n";
                                    list_strings.Add("void(...)");
                                    return list_strings.ToArray();
                                }
                                du_target = hijos.FirstOrDefault();
                                form = entries[1];
                            }


                        }

                        // A null result here is not reported; it goes straight to TextFromAttrib.
                        du_target = FromElementToElement_Via_Idss_or_stereotypes(du_target, form);


                        value = TextFromAttrib(du_target, tp_ied);
                        list_strings.Add(value);

                        return list_strings.ToArray();






                    // Produces rows for every child of the target. Each '#' route adds its own
                    // row, and the other routes are concatenated into one extra row per child.
                    case TipoElemXls.LIST_TEXT_N:
                        Cymemex.Common.TracerScreen.TracerScreen.WriteLineTime("+List()");

                        path = elem.inf_adic[0];
                        // Unlike the other cases, the IED is always passed to the route lookup,
                        // whatever the route's prefix.
                        du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                        if (du_target == null)
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                            tp_ied.Informe += "\tvoid\n";
                            list_strings.Add("void");
                            return list_strings.ToArray();
                        }

                        DataUnit[] hijos_4 = du_target.getAllChildren.ToArray();
                        // A target with no children returns this marker without marking the
                        // document partial.
                        if (hijos_4.Length == 0)
                        {
                            list_strings.Add("hijos_4.Count==0");
                            return list_strings.ToArray();
                        }
                        // inf_adic[2] must parse as the route count, and the routes start at
                        // inf_adic[3].
                        if (!Int32.TryParse(elem.inf_adic[2], out int n_paths))
                        {
                            tp_ied.generado_documento = xbool.partial;
                            tp_ied.Informe += "\t" + $"Key {elem.clave}: \"{elem.inf_adic[2]}\" is not a valid integer" + "\n";
                            tp_ied.Informe += "elems_concat?";
                            list_strings.Add("elems_concat?");
                            return list_strings.ToArray();

                        }
                        //tenemos ya el numero de itemsmultiples
                        //ahora procedemos a recorter los n paths y conseguir sus actuals valors
                        foreach (var du_iter in hijos_4)
                        {
                            string concatenacion_de_atributs = "";

                            // The child's reference relative to the target, with '%' removed, is
                            // used as the prefix for each route.
                            string path_a_id = DataOperators.GetReferenceToElement(du_iter, du_target);
                            path_a_id = path_a_id.Replace("%", "");

                            //Ahora concatenamos entre sí los distintos paths
                            for (int i = 0; i < n_paths; i++)
                            {
                                form = elem.inf_adic[3 + i];
                                // A '#' route is evaluated on the child as a Zpath, and its result
                                // becomes a separate row; an empty result becomes "\" \"". Such
                                // routes contribute nothing to the concatenated row.
                                if (form.StartsWith("#"))
                                {
                                    string the_value = ZpathOperators.ZpathObtResultado(form, du_iter);
                                    if (string.IsNullOrEmpty(the_value))
                                    {

                                        list_strings.Add("\" \"");
                                        continue;
                                    }
                                    list_strings.Add(the_value);
                                    continue;
                                }
                                // With a child reference "%C1%" and form "desc", the lookup is
                                // "%C1.desc%" from the target.
                                DataUnit du_target_hijo = DataOperators.GetReferencedElement("%" + path_a_id + "." + form + "%", du_target, false, true);

                                concatenacion_de_atributs += TextFromAttrib(du_target_hijo, tp_ied);
                            }
                            // The concatenated row is added for every child, even when it is empty
                            // because every route was a '#' route.
                            list_strings.Add(concatenacion_de_atributs);
                        }

                        return list_strings.ToArray();

                    // Entries whose inf_adic[0] starts with "CID_" are built by FindCartelesCID.
                    // All others produce one row per child of the resolved element, using the
                    // route in form.
                    case TipoElemXls.LIST_TEXT:
                    case TipoElemXls.LIST_IED_TEXT:
                        if (!elem.inf_adic[0].StartsWith("CID_"))
                        {
                            Cymemex.Common.TracerScreen.TracerScreen.WriteLineTime("+List()");
                            path = elem.inf_adic[0];
                            du_target = GetReferencedElement_Via_Idss_or_stereotypes(path, ied);
                            // LIST_TEXT keeps its per-child route in inf_adic[1] and LIST_IED_TEXT
                            // keeps it in inf_adic[4], because LIST_IED_TEXT uses inf_adic[1] and
                            // inf_adic[3] for other purposes.
                            if (elem.tipo_xls == TipoElemXls.LIST_TEXT)
                                form = elem.inf_adic[1];
                            else form = elem.inf_adic[4];
                            if (!path.StartsWith("%$"))
                                ied = null;
                            // This failure returns two "void" rows, while the other failures here
                            // return one.
                            if (du_target == null)
                            {
                                tp_ied.generado_documento = xbool.partial;
                                tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{path}\" is not valid" + "\n";
                                tp_ied.Informe += "\tvoid\n";
                                list_strings.Add("void");
                                list_strings.Add("void");
                                return list_strings.ToArray();
                            }
                            if (elem.tipo_xls == TipoElemXls.LIST_IED_TEXT)
                            {
                                du_target = DataOperators.GetElementWithId(ied_id, du_target, true);
                                if (du_target == null)
                                {
                                    tp_ied.generado_documento = xbool.partial;
                                    tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{ied_id}\" is not valid" + "\n";
                                    tp_ied.Informe += "\t_void_\n";
                                    list_strings.Add("_void_");
                                    return list_strings.ToArray();
                                }
                                // An inf_adic[1] containing exactly one '=' splits into two parts.
                                // That case is delegated entirely to
                                // ObtenCarteles_LIST_IED_TEXT_especial, and its array is returned
                                // unchanged.
                                if (elem.inf_adic[1].Split('=').Length == 2)
                                {
                                    return ObtenCarteles_LIST_IED_TEXT_especial(du_target, elem);
                                }
                                // inf_adic[3] moves from the IED element down to the element whose
                                // children become the rows.
                                du_target = FromElementToElement_Via_Idss_or_stereotypes(du_target, elem.inf_adic[3]);
                                if (du_target == null)
                                {
                                    tp_ied.generado_documento = xbool.partial;
                                    tp_ied.Informe += "\t" + $"Key {elem.clave}: Path \"{elem.inf_adic[3]}\" is not valid" + "\n";
                                    tp_ied.Informe += "\t_void_()\n";
                                    list_strings.Add("_void_()");
                                    return list_strings.ToArray();
                                }

                            }
                            DataUnit[] hijos_array = (from cl in du_target.getAllChildren select cl).ToArray();


                            foreach (var du_iter in hijos_array)
                            {
                                string path_a_id = DataOperators.GetReferenceToElement(du_iter, du_target);
                                path_a_id = path_a_id.Replace("%", "");

                                // As in the block case, "#./@name#" loses both '#' characters and
                                // is read as a simple XPath on each child; an empty value becomes
                                // "\" \"".
                                if (form.StartsWith("#"))
                                {
                                    string path_zpath = form.Substring(1, form.Length - 2);
                                    string value1 = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(du_iter, path_zpath);
                                    if (string.IsNullOrEmpty(value1))
                                    {
                                        list_strings.Add("\" \"");
                                        continue;
                                    }
                                    list_strings.Add(value1);
                                    continue;
                                }

                                // Same reference scheme as LIST_TEXT_N, but only one route, so
                                // each child gives exactly one row.
                                DataUnit du_target_hijo = DataOperators.GetReferencedElement("%" + path_a_id + "." + form + "%", du_target, false, true);

                                string text_hijo = TextFromAttrib(du_target_hijo, tp_ied);
                                list_strings.Add(text_hijo);
                            }

                            if (list_strings.Count == 0)
                                list_strings.Add("0 elms");
                            Cymemex.Common.TracerScreen.TracerScreen.WriteLineTime("-List()");
                        }
                        else
                        {
                            //#CREACION DEL CARTEL DE LAS IEDS
                            bool isinvalid = false;
                            // Here cartel holds only the key, because the "@" and the '|' segments
                            // were removed above.
                            list_strings = FindCartelesCID(cartel, tp_ied, elem, ied_id, ref isinvalid);
                            if (isinvalid)
                            {
                                tp_ied.Informe += "\t" + $"Key {elem.clave}: is not valid" + "\n";
                                tp_ied.generado_documento = xbool.partial;
                            }

                            // A CID result with no rows is returned as one empty string.
                            if (list_strings.Count == 0)
                                list_strings.Add("");

                        }



                        return list_strings.ToArray();

                    // Keeps the file name up to its first dot: "dir\\Plant.v2.ext" gives "Plant".
                    case TipoElemXls.FILENAME:
                        list_strings.Add(Cymemex.Common.ICFDataManager.Data_Loader.ICF_Data.props.ProjectFileName.Split('\\').Last().Split('.').First() + rseparator);
                        return list_strings.ToArray();

                    // Returns a fixed token, chosen by whether the entry carries any extra data.
                    case TipoElemXls.INDEX:
                        if (elem.inf_adic.Count > 0)
                            list_strings.Add("index_index0");
                        else
                            list_strings.Add("index_index");
                        return list_strings.ToArray();


                    // Returns a fixed token for every INSTANCE entry.
                    case TipoElemXls.INSTANCE:
                        list_strings.Add("instance_instance");
                        return list_strings.ToArray();

                    case TipoElemXls.DATE:

                        // The format is taken from the first '|' segment of the label, then from
                        // the entry's first extra item, and finally the standard "d" short-date
                        // format. So "@key|yyyy" gives the four-digit year. This is the only case
                        // that reads the label's '|' segments.
                        string datepart = null;
                        if (list.Count > 0)
                            datepart = list.First();
                        else if (elem.inf_adic.Count > 0)
                            datepart = elem.inf_adic.First();
                        else
                            datepart = "d";

                        try
                        {
                            // An invalid custom format makes DateTime.ToString throw
                            // FormatException, which is handled just below.
                            list_strings.Add(DateTime.Now.ToString(datepart));
                        }
                        catch (Exception ex)
                        {
                            tp_ied.Informe += "\t" + $"Invalid date format: {datepart}" + " Key:" + elem.clave + " Path:" + path + "\n";


                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("CadenaEnrutecida Invalid date format" + ex.Message);
                            // After reporting a bad format, the current time in the default format
                            // is still returned, so the cell is not left empty.
                            list_strings.Add(DateTime.Now.ToString());
                        }

                        return list_strings.ToArray();
                    // Entry types not handled above give "default???".
                    default:
                        list_strings.Add("default???");
                        return list_strings.ToArray();
                }
            }
            catch (Exception ex)
            {
                // The message goes to ThrowErrorDeveloper, and the catch block then returns the
                // single marker "======".
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("CadenaEnrutecida " + ex.Message);
                list_strings.Add("======");
                return list_strings.ToArray();
            }
        }//FI de CadenaEnrutecida
        #endregion

        #region ACTIVATE_SHEETS
        /// <summary>
        /// Chooses the worksheet that matches the IED's SCL edition. A workbook with one sheet
        /// always yields that sheet.
        /// </summary>
        static private Excel.Worksheet ActivateSheet(Excel.Workbook excelWorkbook_origen, IED ied)
        {

            // Excel interop sheet indexes start at 1, so this is the first sheet and the fallback
            // when no name matches.
            Excel.Worksheet xlWorksheet_salida = excelWorkbook_origen.Sheets[1];

            bool replaceName = true;
            if (excelWorkbook_origen.Sheets.Count > 1)
            {
                string strEd = "";
                // Edition 2 IEDs with a dynamic model look for "_TABDynamicModel" and keep the
                // sheet name. Other edition 2 IEDs look for "_TABEd2", and all others look for
                // "_TABEd1".
                if (Cymemex.Common.ICFDataManager.ModelsCID.ExtMthds.IsVersion2(ied.RelatedSCL))
                {
                    if (ied.DynamicModel())
                    {
                        strEd = "_TABDynamicModel";
                        replaceName = false;
                    }
                    else
                        strEd = "_TABEd2";
                }
                else strEd = "_TABEd1";

                // Every sheet whose name contains the tag is visited. The last match is returned,
                // and when replaceName is set each matching sheet has the tag removed from its
                // name in the workbook.
                foreach (Excel.Worksheet xlWorkSheet_iter in excelWorkbook_origen.Sheets)
                {
                    if (xlWorkSheet_iter.Name.Contains(strEd))
                    {
                        xlWorksheet_salida = xlWorkSheet_iter;
                        if (replaceName)
                            xlWorksheet_salida.Name = xlWorksheet_salida.Name.Replace(strEd, "");
                    }
                }

            }



            return xlWorksheet_salida;
        }
        #endregion
        /// <summary>
        /// Resets ied_id_Old and PathDiccionaryOld to empty strings.
        /// </summary>
        static private void InitOldPaths()
        {
            ied_id_Old = "";
            PathDiccionaryOld = "";
        }



        /// <summary>
        /// Collects the tExtRef objects found by the XPath ruta in the IED's SCL navigator. It
        /// returns what extRef.FindQuality gives for that list.
        /// </summary>
        static object ExtRefQ(IED ied, tExtRef extRef, string ruta)
        {
            // Each selected node is unwrapped to its underlying object, and nodes whose object is
            // not a tExtRef are dropped.
            List<tExtRef> ls = ied.SCLNav.SelectedObjects(ruta).Select(at => ((ObjectXPathNavigator)at).Object).OfType<tExtRef>().ToList();
            return extRef.FindQuality(ls);
        }
    }
}

/*
 * Builds DXF drawing reports for one IED and checks that the required DXF templates can be opened
 * with netDxf. TesteaPlantillas is a pre-check: it stops at the first template that is missing or
 * fails to load, and reports it in a message box. Reporte_dxf gathers header texts from the IED
 * into a placeholder dictionary, then reads the report kind and page type from the destination
 * path. Regular pages produce drawings and store their index rows in the caller's dicc_indices.
 * Index pages read those rows back to build an index sheet, and Cover pages build a front page.
 * Regular must therefore run before Index for the same IED and kind, otherwise the index is built
 * from an empty list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.IO;
using netDxf;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

using Xceed.Wpf.Toolkit;
using Cymemex.Common.TracerScreen;
using EldeRo;

namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Page layout sizes kept as compile-time constants, so a different sheet size means
        /// editing these values; none of them can be changed at run time.
        /// </summary>
        private const int margen_x = 10;
        private const int ancho_util_x = 1004; //(A3 usados 1084) 1004 A4 (origen A3 9 bordes)
        private const int alto_util_x = 748; //alto hoja menos 2 bordes

        /// <summary>
        /// Block sizes that are related by their numbers: the long height is exactly twice the
        /// short one (2 × 149 = 298), and 8 widths of 118 add up to 944, which stays under the 1004
        /// of ancho_util_x. Keep these relations in mind when changing any of them.
        /// </summary>
        private const int n_equipos_ancho = 8;
        private const int ancho_bloque_equipo = 118;
        private const int alto_bloque_equipo_corto = 149;
        private const int alto_bloque_equipo_largo = 298;
        private const int alto_texto = 10;
        private const int gap_alto_a_cabecera = 30;

        private const int rabito_equipo = 20;
        private const int alto_bitmap_equipo = 67;
        /// <summary>
        /// Unlike the constants above, this is a mutable static field: one value is shared by every
        /// caller of the class and persists between calls until it is reassigned.
        /// </summary>
        private static double margen_por_cada_nivel;


        /// <summary>
        /// Returns true only if every template in the fixed list exists in the templates directory
        /// and netDxf loads it without error. On the first failure it shows a translated message
        /// naming the file and returns false, so any later templates are not checked.
        /// </summary>
        public static bool TesteaPlantillas()
        {
            // Both names are required; adding a name here makes that file mandatory for the check
            // to pass.
            var rutaTest = new[] { "A3_Cover_SP.dxf", "A3_Template_SP_2_2013_rojo.dxf" };
            DxfDocument doc = null;

            foreach (var rt in rutaTest)
            {
                // The path is joined with a literal backslash, so path_dir_Templates_DXFs is
                // expected without a trailing separator; with one, the path would contain a
                // doubled backslash.
                var pathT = EldeRo.EldeRo.path_dir_Templates_DXFs + "\\" + rt;

                // A missing file is reported with the "RefObjDoesnExist" text plus the full path,
                // on the application's main window.
                if (!File.Exists(pathT))
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("RefObjDoesnExist") + Constants.NewLineString + pathT);
                    return false;
                }

                // Loading the file is the format check itself. The loaded document is not kept,
                // and each iteration overwrites doc.
                try
                {
                    doc = DxfDocument.Load(pathT);
                }
                catch (Exception exc)
                {
                    // A parse failure shows the same format error as a null result, and the
                    // exception text goes only to the tracer.
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorDeFormato") + Constants.NewLineString + pathT);
                    TracerScreen.WriteLine("{0}, excepción:{1}", new object[] { "TesteaPlantillas()", exc.Message });
                    return false;
                }
                // Guards the case where Load returns without throwing but yields no document; that
                // case is also treated as a format error.
                if (doc == null)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorDeFormato") + Constants.NewLineString + pathT);
                    return false;
                }
            }
            // Reached only after every name in rutaTest has been found and loaded.
            return true;
        }

        /// <summary>
        /// Generates one page type of one report kind for the IED in tp_ied_dxf. The kind and page
        /// type are the third and fourth backslash-separated segments of path_listado_destino, for
        /// example "X\Y\SIPCO\Cover". Results and problems are both appended as text to
        /// ficheros_generados. dicc_indices carries index rows between calls: Regular pages add
        /// them and Index pages read them. update_dxf and text_busy_dxf are only passed through to
        /// the Regular-page generators.
        /// </summary>
        public static void Reporte_dxf(Dictionary<string, List<List<string>>> dicc_indices,
            tp_ied tp_ied_dxf, string dir_current_listados_time, EldeRo.EldeRo.UpdateDelegate update_dxf, TextoBusy text_busy_dxf, System.Collections.Generic.List<string> ficheros_generados, System.Collections.Generic.Dictionary<int, string> m_dic_plano)
        {
            IED IED_act = tp_ied_dxf.ied;
            // The IED name read here is used for output folder names and for messages. The header
            // texts below are looked up separately.
            string str_name = SIPCOMngr.GetAttribValueFromIED(IED_act, "IEDname");
            TracerScreen.WriteLine("Antes: {0}", str_name);
            // The name is passed through DN.ValidDirFileName before being used in paths; the
            // traces on either side log the value before and after that call.
            str_name = DN.ValidDirFileName(str_name);
            TracerScreen.WriteLine("Despues: {0}", str_name);
            TracerScreen.WriteLine("tp_ied_dxf.path_listado_destino={0}", tp_ied_dxf.path_listado_destino);
            // Splitting on the backslash gives the segments read by the switches below. The path
            // must have at least four segments, or reading vst[2] or vst[3] throws an
            // IndexOutOfRangeException.
            string[] vst = tp_ied_dxf.path_listado_destino.Split("\\".ToArray());

            //m_dic_plano es empleada para llenar el Diccionario DxfData con cada fila de la tabla.
            DataUnit dulocal = null;
            string strcustom = null;
            // A new dictionary is built on every call, mapping template placeholder keys to their
            // text. Changes made below, such as the prefix added to "a21", therefore apply only to
            // this call.
            Dictionary<string, string> DxfData = new Dictionary<string, string>();
            // "%%U" is the DXF text code for underline. The value is the project file name without
            // folder and without everything from the first dot on: "C:\p\Plant.v2.icf" gives
            // "%%UPlant".
            DxfData.Add("%%UPROJECT", "%%U" + ICF_Data.props.ProjectFileName.Split(@"\".ToArray()).Last().Split('.').First());
            // Each header value is looked up by a path expression on the IED and then turned into
            // text with TextFromAttrib; the same two steps repeat for every key below.
            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.IEDInfo.IEDname%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            DxfData.Add("%%UIEDNAME", "%%U" + strcustom);
            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.IEDInfo.TechnicalData.Identification.Manufacturer%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            DxfData.Add("MAKER", strcustom);
            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.IEDInfo.TechnicalData.Identification.Model.0x000000%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            DxfData.Add("MODEL", strcustom);
            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.0.configName%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            DxfData.Add("CONFIGNAME", strcustom);
            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.0.Checksum%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            DxfData.Add("CHECKSUM", strcustom);

            // Copies every row of m_dic_plano into DxfData under the key "a" plus the row number,
            // so row 5 becomes "a5".
            foreach (KeyValuePair<int, string> item in m_dic_plano)
            {
                //cmt. .values": contiene unicamente text (no fuentes, no formato ni nada de nada).
                //si sólo esta rellena la linea de break - puntos -, la entrada se crea vacía
                bool ignorar_linea = true;
                // A row counts as empty when every character is whitespace or a dot. For example,
                // " ..... " is stored as "", while "12 A." is kept as it is. An empty string never
                // enters the loop and is also stored as "".
                foreach (var c in item.Value)
                {
                    if (!(Char.IsWhiteSpace(c) || c == '.'))
                    {
                        ignorar_linea = false;
                        break;
                    }
                }
                if (ignorar_linea)
                {
                    DxfData.Add("a" + item.Key, "");
                    continue;
                }
                DxfData.Add("a" + item.Key, item.Value);
            }

            // Unlike "%%UPROJECT", this keeps the extension: "C:\p\Plant.v2.icf" gives
            // "Plant.v2.icf". Because Add is used, m_dic_plano must not contain 17, 18 or 24;
            // otherwise Add throws an ArgumentException when the same key is added a second time.
            DxfData.Add("a17", ICF_Data.props.ProjectFileName.Split(@"\".ToArray()).Last());

            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.IEDInfo.IEDname%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            // The IED name is looked up again here and stored with an "IED: " prefix, separately
            // from the underlined "%%UIEDNAME" entry.
            DxfData.Add("a18", "IED: " + strcustom);

            dulocal = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.0.configVersion%", IED_act);
            strcustom = EldeRo.EldeRo.TextFromAttrib(dulocal, null);
            DxfData.Add("a24", strcustom);

            // The outer switch picks the report kind from the third path segment. Each inner
            // switch picks Regular, Index or Cover from the fourth segment, and any other value is
            // only traced.
            switch (vst[2])
            {
                case "SignalPanels":
                    // Regular pages resolve the data source and draw. Index pages reuse the index
                    // rows stored by an earlier Regular call. Cover pages only fill the front-page
                    // template.
                    switch (vst[3]) //caso <normal> de SP!!
                    {
                        case "Regular":
                            {
                                // A missing data source ends the whole call, not just this case.
                                // The reason is recorded in ficheros_generados instead of a
                                // generated file name.
                                if (tp_ied_dxf.dataSource == null)
                                {
                                    TracerScreen.WriteLine(str_name + " dataSource es null para SignalPanels?");
                                    ficheros_generados.Add(str_name + " SignalPanels tp_ied_dxf.dataSource is null, no generate dxf documents");
                                    return;
                                }

                                // The data source name is wrapped in percent signs to form a
                                // reference expression, which is resolved against the current IED.
                                dulocal = DataOperators.GetReferencedElement("%" + tp_ied_dxf.dataSource + "%", IED_act, false, true);
                                if (dulocal == null)
                                {
                                    TracerScreen.WriteLine("du=null para dataSource={0} en DXF?", tp_ied_dxf.dataSource);
                                    ficheros_generados.Add(str_name + " SignalPanels %" + tp_ied_dxf.dataSource + "% empty, no generate dxf documents");
                                    return;
                                }
                                // If the element is not a Panels, nothing is drawn, nothing is
                                // reported and no index entry is stored. A later Index page for
                                // this IED then falls back to an empty list.
                                Panels po = dulocal as Panels;
                                if (po != null)
                                    {
                                        List<List<string>> INDICES_SP = DXF_SCUSignalPanels(IED_act, po, tp_ied_dxf.Template_path_abs, dir_current_listados_time, str_name, tp_ied_dxf.path_listado_destino, DxfData, update_dxf, text_busy_dxf, ficheros_generados);
                                        // The key is the IED Id plus the kind name. Dictionary.Add
                                        // throws if this IED's Regular SignalPanels page is
                                        // generated twice into the same dicc_indices.
                                        dicc_indices.Add(IED_act.Id + "SignalPanels", INDICES_SP);
                                    }
                                break;
                            }
                        case "Index":
                            {
                                //1.- RECUPERO/PREPARO INDICES, donde se van a añadir...
                                string kval = IED_act.Id + "SignalPanels";
                                // If no Regular page stored rows under this key, the index sheet
                                // is still produced, from an empty list.
                                List<List<string>> INDICES_SP = null;
                                //caso1 el IED SI tiene la key SP
                                if (dicc_indices.ContainsKey(kval)) INDICES_SP = dicc_indices[kval];
                                //caso2 el IED NO tiene la key SP, por que sólo tiene índices (caso atipico)
                                else INDICES_SP = new List<List<string>>();

                                //2.- CREO LOS 4 CAMPOS DEL FO que se podrán en la plantilla de INDEX
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                // Drops the last path segment. LastIndexOf cannot return -1 here,
                                // because the path already has at least four segments.
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                // The IED folder is placed between the output root and the trimmed
                                // path: root "D:\out", name "IED1" and path
                                // "\SignalPanels\Index\p" give "D:\out\IED1\SignalPanels\Index".
                                // With no leading backslash in the path, the name and the first
                                // segment would run together.
                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                //Cuatro campos del Footer (fo)
                                string footer_name = DxfData["a21"];
                                // Row 21 of m_dic_plano must exist, or this lookup throws a
                                // KeyNotFoundException. The footer label gets the kind prefix
                                // "3XP", and the original text is kept in footer_name for building
                                // the file name.
                                DxfData["a21"] = "3XP" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                // Splitting on "/" characters needs at least one "/", or reading
                                // element [1] throws. "1234/5678" gives "1234" and "5678", while
                                // "1234//5678" gives an empty second part.
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                // A part shorter than four characters is replaced outright by
                                // "0000"; a longer part is kept whole, not cut down to four.
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";

                                // The base name is "XP", then the whole first part, then the first
                                // character of the second part. "1234/5678" gives "XP12345",
                                // "12/5678" gives "XP00005", and "1234//5678" gives "XP12340".
                                sOut.AppendFormat("XP{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                //3.- SIN PLANCHAS, SIN PLANOS
                                IndexDxf(INDICES_SP, IED_act, temporal_path_final, DxfData, sOut.ToString(), tp_ied_dxf.Template_path_abs, ficheros_generados);

                                break;
                            }
                        // The cover uses the same footer rules as the index page, and its file is
                        // the base name plus "0000.dxf", for example "XP123450000.dxf".
                        case "Cover":
                            {
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                string footer_name = DxfData["a21"];
                                DxfData["a21"] = "3XP" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";

                                sOut.AppendFormat("XP{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                // DXF_FrontPage receives the folder and the file name separately;
                                // the placeholder values come from DxfData, including the prefixed
                                // "a21".
                                DXF_FrontPage(temporal_path_final, DxfData, sOut.ToString() + "0000.dxf", tp_ied_dxf.Template_path_abs);

                                // The entry is recorded as generated right after the call returns;
                                // nothing here checks that the file exists.
                                ficheros_generados.Add("Generado " + temporal_path_final + "\\" + sOut.ToString() + "0000.dxf");


                                break;
                            }
                        // An unknown page type is only traced; nothing is added to
                        // ficheros_generados.
                        default:
                            //vst[3] es el tipo de pagina: normal, de cover o de indices
                            TracerScreen.WriteLine("{0} en DXF?", tp_ied_dxf.path_listado_destino);
                            break;
                    }
                    break;

                // SIPCO follows the same three page types as SignalPanels. Its footer and file
                // prefix uses the letter S, and index rows are stored under the Id plus "SIPCO".
                case "SIPCO":
                    switch (vst[3])
                    {
                        case "Regular":
                            {
                                // As in every Regular case, a null data source stops the whole
                                // report with a message in ficheros_generados.
                                if (tp_ied_dxf.dataSource == null)
                                {
                                    TracerScreen.WriteLine(str_name + " dataSource es null para SIPCO?");
                                    ficheros_generados.Add(str_name + " SIPCO tp_ied_dxf.dataSource is null, no generate dxf documents");
                                    return;
                                }
                                dulocal = DataOperators.GetReferencedElement("%" + tp_ied_dxf.dataSource + "%", IED_act, false, true);
                                if (dulocal == null)
                                {
                                    TracerScreen.WriteLine("du=null para dataSource={0} en DXF?", tp_ied_dxf.dataSource);
                                    ficheros_generados.Add(str_name + " SIPCO %" + tp_ied_dxf.dataSource + "% empty, no generate dxf documents");
                                    return;
                                }
                                // Only a SIPCO element is drawn; any other type is skipped
                                // silently and stores no index entry.
                                var po = dulocal as SIPCO;
                                if (po != null)
                                    {
                                        List<List<string>> INDICES_SIPCO = DXF_Sipco(IED_act, po, tp_ied_dxf.Template_path_abs, dir_current_listados_time, str_name, tp_ied_dxf.path_listado_destino, DxfData, update_dxf, text_busy_dxf, ficheros_generados);
                                        // This entry is what the SIPCO Index case below looks up.
                                        dicc_indices.Add(IED_act.Id + "SIPCO", INDICES_SIPCO);
                                    }
                                break;
                            }
                        //CASO INDICE A PARTIR DE LO QUE HAY EN AUX (DICCIONARIO O LISTA)
                        case "Index":
                            {
                                // The Index case reads the rows stored by the Regular case, so for
                                // a full index the Regular page must run first with the same
                                // dicc_indices.
                                string kval = IED_act.Id + "SIPCO";
                                List<List<string>> INDICES_SIPCO = null;
                                if (dicc_indices.ContainsKey(kval)) INDICES_SIPCO = dicc_indices[kval];
                                else INDICES_SIPCO = new List<List<string>>();

                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                //Cuatro campos del Footer (fo)
                                string footer_name = DxfData["a21"];
                                // With footer "1234/5678", the label becomes "3XS1234/5678" and
                                // the base name built below becomes "XS12345".
                                DxfData["a21"] = "3XS" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";
                                // Same base-name rule as the SignalPanels case, with "XS" as the
                                // prefix.
                                sOut.AppendFormat("XS{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                //3.- SIN PLANCHAS, SIN PLANOS
                                IndexDxf(INDICES_SIPCO, IED_act, temporal_path_final, DxfData, sOut.ToString(), tp_ied_dxf.Template_path_abs, ficheros_generados);

                                break;
                            }
                        case "Cover":
                            {
                                // The cover folder and footer are built exactly as in the SIPCO
                                // Index case.
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                string footer_name = DxfData["a21"];
                                DxfData["a21"] = "3XS" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";

                                sOut.AppendFormat("XS{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                // The cover file name ends in "0000.dxf", for example
                                // "XS123450000.dxf".
                                DXF_FrontPage(temporal_path_final, DxfData, sOut.ToString() + "0000.dxf", tp_ied_dxf.Template_path_abs);

                                ficheros_generados.Add("Generado " + temporal_path_final + "\\" + sOut.ToString() + "0000.dxf");

                                break;
                            }
                        default:
                            //vst[3] es el tipo de pagina: normal, de cover o de indices
                            TracerScreen.WriteLine("{0} en DXF?", tp_ied_dxf.path_listado_destino);
                            break;
                    }
                    break;

                // This kind also uses the F prefix. Its Regular case passes only the SLDs
                // collection of the resolved list to the generator.
                case "SCUSingleLineDiagram":
                    switch (vst[3])
                    {
                        case "Regular":
                            {
                                if (tp_ied_dxf.dataSource == null)
                                {
                                    TracerScreen.WriteLine(str_name + " dataSource es null para SCUSingleLineDiagram?");
                                    ficheros_generados.Add(str_name + " SCUSingleLineDiagram tp_ied_dxf.dataSource is null, no generate dxf documents");
                                    return;
                                }
                                // The resolved element must be an SLDsList for anything to be
                                // drawn.
                                dulocal = DataOperators.GetReferencedElement("%" + tp_ied_dxf.dataSource + "%", IED_act, false, true);
                                if (dulocal == null)
                                {
                                    TracerScreen.WriteLine("du=null para dataSource={0} en DXF?", tp_ied_dxf.dataSource);
                                    ficheros_generados.Add(str_name + " SCUSingleLineDiagram %" + tp_ied_dxf.dataSource + "% empty, no generate dxf documents");
                                    return;
                                }
                                var po = dulocal as SLDsList;
                                if (po != null)
                                    {
                                        // po.SLDs is passed as it is; whatever the generator
                                        // returns is stored under the Id plus
                                        // "SCUSingleLineDiagram".
                                        List<List<string>> INDICES_SCUSCSD = DXF_SCUSingleLineDiagram(IED_act, po.SLDs, tp_ied_dxf.Template_path_abs, dir_current_listados_time, str_name, tp_ied_dxf.path_listado_destino, DxfData, update_dxf, text_busy_dxf, ficheros_generados);
                                        dicc_indices.Add(IED_act.Id + "SCUSingleLineDiagram", INDICES_SCUSCSD);
                                    }
                                break;
                            }
                        case "Index":
                            {
                                //1.- RECUPERO/PREPARO INDICES, donde se van a añadir...
                                string kval = IED_act.Id + "SCUSingleLineDiagram";
                                // An IED with only an Index page for this kind gets an index built
                                // from an empty list.
                                List<List<string>> INDICES_SCUSCSD = null;
                                //caso1 el IED SI tiene la key
                                if (dicc_indices.ContainsKey(kval)) INDICES_SCUSCSD = dicc_indices[kval];
                                //caso2 el IED NO tiene la key, por que sólo tiene índices (caso atipico)
                                else INDICES_SCUSCSD = new List<List<string>>();

                                //2.- CREO LOS 4 CAMPOS DEL FO que se podrán en la plantilla de INDEX
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                //Cuatro campos del Footer (fo)
                                string footer_name = DxfData["a21"];
                                // "3XF" is shared with IEDSingleLineDiagram, so both kinds produce
                                // index and cover files with the same base name for the same
                                // footer text.
                                DxfData["a21"] = "3XF" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";
                                // With "1234/5678", this gives "XF12345", the same as the
                                // IEDSingleLineDiagram index.
                                sOut.AppendFormat("XF{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                //3.- SIN PLANCHAS, SIN PLANOS
                                IndexDxf(INDICES_SCUSCSD, IED_act, temporal_path_final, DxfData, sOut.ToString(), tp_ied_dxf.Template_path_abs, ficheros_generados);

                                break;
                            }
                        case "Cover":
                            {
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                // Folder layout is the output root, then the IED name, then the
                                // trimmed destination path.
                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                string footer_name = DxfData["a21"];
                                DxfData["a21"] = "3XF" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";

                                sOut.AppendFormat("XF{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                // Writes the front page as base name plus "0000.dxf" in the folder
                                // above.
                                DXF_FrontPage(temporal_path_final, DxfData, sOut.ToString() + "0000.dxf", tp_ied_dxf.Template_path_abs);

                                ficheros_generados.Add("Generado " + temporal_path_final + "\\" + sOut.ToString() + "0000.dxf");

                                break;
                            }
                        default:
                            TracerScreen.WriteLine("{0} en DXF?", tp_ied_dxf.path_listado_destino);
                            break;
                    }
                    break;


                // Unlike the other kinds, the Regular generator here receives the whole tp_ied_dxf
                // instead of just its template path and destination.
                case "IEDSingleLineDiagram":
                    switch (vst[3])
                    {
                        case "Regular":
                            {
                                if (tp_ied_dxf.dataSource == null)
                                {
                                    TracerScreen.WriteLine(str_name + " dataSource es null para IEDSingleLineDiagram?");
                                    ficheros_generados.Add(str_name + " IEDSingleLineDiagram tp_ied_dxf.dataSource is null, no generate dxf documents");
                                    return;
                                }
                                // The data source must resolve to a GraphicalDiagrams element for
                                // any drawing to be produced.
                                dulocal = DataOperators.GetReferencedElement("%" + tp_ied_dxf.dataSource + "%", IED_act, false, true);
                                if (dulocal == null)
                                {
                                    TracerScreen.WriteLine("du=null para dataSource={0} en DXF?", tp_ied_dxf.dataSource);
                                    ficheros_generados.Add(str_name + " IEDSingleLineDiagram %" + tp_ied_dxf.dataSource + "% empty, no generate dxf documents");
                                    return;
                                }
                                GraphicalDiagrams po = dulocal as GraphicalDiagrams;
                                if (po != null)
                                {
                                    // The generator's result becomes the index rows stored below
                                    // under the Id plus "IEDSingleLineDiagram".
                                    List<List<string>> INDICES_IED_SLD = DXF_IEDSingleLineDiagram(IED_act, po,
                                        dir_current_listados_time, str_name, tp_ied_dxf, DxfData, update_dxf, text_busy_dxf, ficheros_generados);
                                    dicc_indices.Add(IED_act.Id + "IEDSingleLineDiagram", INDICES_IED_SLD);
                                }
                                break;
                            }
                        case "Index":
                            {
                                //1.- RECUPERO/PREPARO INDICES, donde se van a añadir...
                                string kval = IED_act.Id + "IEDSingleLineDiagram";
                                // If this key is missing, because no Regular page ran for this
                                // IED, the index sheet is built from an empty list.
                                List<List<string>> INDICES_IED_SLD = null;
                                //caso1 el IED SI tiene la key
                                if (dicc_indices.ContainsKey(kval)) INDICES_IED_SLD = dicc_indices[kval];
                                //caso2 el IED NO tiene la key, por que sólo tiene índices (caso atipico)
                                else INDICES_IED_SLD = new List<List<string>>();

                                //2.- CREO LOS 4 CAMPOS DEL FO que se podrán en la plantilla de INDEX
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                //Cuatro campos del Footer (fo)
                                string footer_name = DxfData["a21"];
                                // Uses the same "3XF" label and "XF" base name as
                                // SCUSingleLineDiagram; if both kinds write to the same folder,
                                // their files share the same names.
                                DxfData["a21"] = "3XF" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";
                                sOut.AppendFormat("XF{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                //3.- SIN PLANCHAS, SIN PLANOS
                                IndexDxf(INDICES_IED_SLD, IED_act, temporal_path_final, DxfData, sOut.ToString(), tp_ied_dxf.Template_path_abs, ficheros_generados);

                                break;
                            }
                        case "Cover":
                            {
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                // The cover folder is built the same way as the index folder: the
                                // destination path minus its last segment, placed under the IED's
                                // folder.
                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                string footer_name = DxfData["a21"];
                                DxfData["a21"] = "3XF" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";

                                sOut.AppendFormat("XF{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                // The front-page file name is the "XF" base name followed by
                                // "0000.dxf".
                                DXF_FrontPage(temporal_path_final, DxfData, sOut.ToString() + "0000.dxf", tp_ied_dxf.Template_path_abs);

                                ficheros_generados.Add("Generado " + temporal_path_final + "\\" + sOut.ToString() + "0000.dxf");

                                break;
                            }
                        default:
                            //vst[3] es el tipo de pagina: normal, de cover o de indices
                            TracerScreen.WriteLine("{0} en DXF?", tp_ied_dxf.path_listado_destino);
                            break;
                    }
                    break;

                // Logic uses the letter K for its footer label and file names, and stores index
                // rows under the Id plus "Logic".
                case "Logic":
                    switch (vst[3])
                    {
                        case "Regular":
                            {
                                // The same null guard as the other kinds: a missing data source
                                // ends the report call.
                                if (tp_ied_dxf.dataSource == null)
                                {
                                    TracerScreen.WriteLine(str_name + " dataSource es null para Logic?");
                                    ficheros_generados.Add(str_name + " Logic tp_ied_dxf.dataSource is null, no generate dxf documents");
                                    return;
                                }
                                dulocal = DataOperators.GetReferencedElement("%" + tp_ied_dxf.dataSource + "%", IED_act, false, true);
                                if (dulocal == null)
                                {
                                    TracerScreen.WriteLine("du=null para dataSource={0} en DXF?", tp_ied_dxf.dataSource);
                                    ficheros_generados.Add(str_name + " Logic %" + tp_ied_dxf.dataSource + "% empty, no generate dxf documents");
                                    return;
                                }
                                // Unlike the other kinds, the result of the cast is not checked.
                                // LogicReport.DXFLogic receives null if the element is not a
                                // ProgrammableLogic, and its result is stored whatever it is.
                                var po = dulocal as ProgrammableLogic;
                                // Drawing for this kind is done by LogicReport, not by this class,
                                // and it receives the whole tp_ied_dxf.
                                List<List<string>> INDICES_LOGICD = LogicReport.DXFLogic(IED_act, po, dir_current_listados_time, str_name, tp_ied_dxf, DxfData, update_dxf, text_busy_dxf, ficheros_generados);
                                // Dictionary.Add throws if the Logic Regular page for this IED has
                                // already stored rows in this dicc_indices.
                                dicc_indices.Add(IED_act.Id + "Logic", INDICES_LOGICD);
                                break;
                            }
                        case "Index":
                            {
                                //1.- RECUPERO/PREPARO INDICES, donde se van a añadir...
                                string kval = IED_act.Id + "Logic";
                                // Falls back to an empty list when no Logic Regular page stored
                                // rows for this IED.
                                List<List<string>> INDICES_LOGIC = null;
                                //caso1 el IED SI tiene la key
                                if (dicc_indices.ContainsKey(kval)) INDICES_LOGIC = dicc_indices[kval];
                                //caso2 el IED NO tiene la key, por que sólo tiene índices (caso atipico)
                                else INDICES_LOGIC = new List<List<string>>();

                                //2.- CREO LOS 4 CAMPOS DEL FO que se podrán en la plantilla de INDEX
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                //Cuatro campos del Footer (fo)
                                string footer_name = DxfData["a21"];
                                // With "1234/5678", the label becomes "3XK1234/5678", and the name
                                // passed to IndexDxf becomes "XK12345".
                                DxfData["a21"] = "3XK" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";
                                sOut.AppendFormat("XK{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                //3.- SIN PLANCHAS, SIN PLANOS
                                IndexDxf(INDICES_LOGIC, IED_act, temporal_path_final, DxfData, sOut.ToString(), tp_ied_dxf.Template_path_abs, ficheros_generados);


                                break;
                            }
                        case "Cover":
                            {
                                string str_path_copy = tp_ied_dxf.path_listado_destino;
                                str_path_copy = str_path_copy.Substring(0, str_path_copy.LastIndexOf("\\"));

                                // The folder is the output root, then the IED name, then the
                                // destination path without its last segment.
                                var temporal_path_final = dir_current_listados_time + "\\" + str_name + str_path_copy;

                                string footer_name = DxfData["a21"];
                                DxfData["a21"] = "3XK" + footer_name; //label fo1
                                var sOut = new System.Text.StringBuilder();
                                string footer_partA = footer_name.Split("//".ToCharArray())[0];
                                if (footer_partA.Length < 4) footer_partA = "0000";
                                string footer_partB = footer_name.Split("//".ToCharArray())[1];
                                if (footer_partB.Length < 4) footer_partB = "0000";

                                sOut.AppendFormat("XK{0}{1}", footer_partA, footer_partB.Substring(0, 1));

                                // The Logic cover is written as the "XK" base name plus
                                // "0000.dxf".
                                DXF_FrontPage(temporal_path_final, DxfData, sOut.ToString() + "0000.dxf", tp_ied_dxf.Template_path_abs);

                                ficheros_generados.Add("Generado " + temporal_path_final + "\\" + sOut.ToString() + "0000.dxf");
                                break;
                            }
                        default:
                            //vst[3] es el tipo de pagina: normal, de cover o de indices
                            TracerScreen.WriteLine("{0} en DXF?", tp_ied_dxf.path_listado_destino);
                            break;
                    }
                    break;

                // An unknown report kind is only traced; nothing is generated and nothing is added
                // to ficheros_generados or dicc_indices.
                default:
                    TracerScreen.WriteLine("{0} en DXF?", tp_ied_dxf.path_listado_destino);
                    break;
            }
        }
    }
}

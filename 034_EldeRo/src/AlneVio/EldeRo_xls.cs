/*
 * Builds an Excel report for one IED from a template workbook, using keys looked up in a
 * dictionary loaded from CSV files. InicDiccEtiquetasXLS fills dicc_etiquetas_xls with the
 * elements defined for each key, so it has to run before any report is built. Reporte_xls checks
 * the device and builds the destination path. It then calls CalculaSerializaciones, which scans
 * the template once to pick the single list or block element that the sheet is built around.
 * SacaListado then hands over to ProcesaLibro to write the output. CalculaSerializaciones also
 * fills the static cellValues, n_rows and n_columns, and most rejected cases are reported through
 * tp_ied.Informe and tp_ied.generado_documento.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.XPath;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;
using System.Text;


using Cymemex.Common.ResourceLibrary;
using System.Net.NetworkInformation;
using System.Linq;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Security.Cryptography;
using System.Windows.Ink;
using System.Runtime.InteropServices.ComTypes;

namespace AlneVio
{
    public static partial class EldeRo_xls
    {
        const string ALL_ITEMS = "-1";

        const string CID_TAB_DATA = "CID_TAB_DATA";

        // Coordenadas programación recurso  "Resolve" :
        const string CID_RESOLVE_DATA = "CID_RESOLVE_DATA";
        const string CID_RESOLVE_INTADDR = "CID_RESOLVE_INTADDR";

        //Coordenadas programación recurso  "Quality" :    
        const string CID_Quality_DATA = "CID_Quality_DATA";
        const string LN_Prefix = "prefix";
        const string LN_Inst = "lnInst";
        const string LN_Class = "lnClass";
        const string LLN0 = "LLN0";
        const string AND = "and";
        const char TABNAME_SEPARATOR = '/';

        public static XPathNodeIterator nodeIteratorClone;


        /// <summary>
        /// Entry point for one IED; tp_ied is both input and output. On every early return that
        /// sets generado_documento to no, the caller has to rely on that flag and on Informe,
        /// because nothing is returned or thrown.
        /// </summary>
        public static void Reporte_xls(
            Excel.Application app,
            EldeRo.tp_ied tp_ied,
            string dir_current_listados_time,
            EldeRo.EldeRo.UpdateDelegate update_xls,
            EldeRo.TextoBusy text_busy_xls)
        {
            String ieddescr = SIPCOMngr.GetAttribValueFromIED(tp_ied.ied, "IEDname");
            TracerScreen.WriteLine("Antes: {0}", ieddescr);
            // The IED name becomes a directory component, so it is made valid for a file name
            // before the path is joined.
            ieddescr = EldeRo.DN.ValidDirFileName(ieddescr);
            TracerScreen.WriteLine("Despues: {0}", ieddescr);
            String dir_current_listados_time_ied = dir_current_listados_time + "\\" + ieddescr;
            TracerScreen.WriteLine("Creado {0}", dir_current_listados_time_ied);

            //chequeo nuevo, que cumple el IED
            bool ret_ims = true;
            // The IMS constructor reports whether the device passes its checks through ret_ims.
            // When it fails, no reason is written to Informe.
            IMS ims = new IMS(tp_ied, ref ret_ims);
            if (ret_ims == false)
            {
                tp_ied.generado_documento = EldeRo.xbool.no;
                return;
            }

            // The output keeps the template's file name with "x" appended, placed under the IED
            // folder plus the template's relative destination folder. For example, a template
            // "Rep.xls" with path_listado_destino "\Lists" gives "...\IEDname\Lists\Rep.xlsx".
            tp_ied.path_listado_destino = dir_current_listados_time_ied + tp_ied.path_listado_destino + "\\" + System.IO.Path.GetFileName(tp_ied.Template_path_abs) + "x";
            // A doubled backslash means one of the joined parts was empty or ended in a separator
            // (for example, an IED name that is empty after cleaning), so the path is rejected.
            if (tp_ied.path_listado_destino.Contains(@"\\"))
            {
                tp_ied.generado_documento = EldeRo.xbool.no;
                tp_ied.Informe = tp_ied.path_listado_destino + " no es un nombre válido";
                return;
            }


            // Opens the template only to choose the serializing element. A null result means
            // either a conflict, already written to Informe, or no serializable key at all.
            var elem_ruta = CalculaSerializaciones(app, tp_ied, ims.ToString());
            if (elem_ruta == null)
            {
                // Informe is still empty only when no key was found, so this generic message never
                // overwrites the specific conflict text from CalculaSerializaciones.
                if (tp_ied.Informe == "")
                {
                    tp_ied.Informe = "\t" + String.Format("Template {0} cannot be used for devices of type {1}", tp_ied.Template_path_abs, ims.ToString()) + "\n";
                    TracerScreen.WriteLine("1-tp_ied.Informe={0}, no se genera documento", tp_ied.Informe);
                    tp_ied.generado_documento = EldeRo.xbool.no;
                }
                return;
            }

            TracerScreen.WriteLineTime("elem_ruta.tipo_xls={0}", elem_ruta.tipo_xls);
            TracerScreen.WriteLineTime("elem_ruta.path_dir={0}", elem_ruta.path_dir);

            // LN-level lists are refused for devices whose IEDType is "SCU", even when the
            // template is otherwise valid.
            if (elem_ruta.tipo_xls == TipoElemXls.LIST_LN_TEXT && tp_ied.ied.IEDType == "SCU")
            {
                tp_ied.Informe = "\t" + String.Format("LIST_LN_TEXT/SCU not compatible") + "\n";
                TracerScreen.WriteLine("2-tp_ied.Informe={0}, no se genera documento", tp_ied.Informe);
                tp_ied.generado_documento = EldeRo.xbool.no;
                return;
            }

            SacaListado(app, tp_ied, ims.ToString(), elem_ruta, update_xls, text_busy_xls);
        }


        /// <summary>
        /// Loads every dictionary CSV into dicc_etiquetas_xls, adding to what is already there, and
        /// traces the result. Bad rows are shown in a message box and skipped, so one bad line does
        /// not stop the loading.
        /// </summary>
        public static void InicDiccEtiquetasXLS()
        {
            var dicts = Directory.GetDirectories(EldeRo.EldeRo.path_dir_Dictionaries, "*", SearchOption.AllDirectories).ToList();
            // The root folder is put first, so its file is read before any subfolder's.
            dicts.Insert(0, EldeRo.EldeRo.path_dir_Dictionaries);

            char separador = '\\';

            int num_tam_dicts_origen = EldeRo.EldeRo.path_dir_Dictionaries.Split(separador).Length;

            foreach (var dir_dicc in dicts)
            {
                // Depth is counted in path segments relative to the root, and only up to three
                // levels below it are read. With root "C:\D" (2 segments), "C:\D\a\b\c" gives
                // 5-2=3 and is read, while "C:\D\a\b\c\d" gives 4 and is skipped.
                if ((dir_dicc.Split(separador).Length - num_tam_dicts_origen) > 3) continue;

                string fichero_dicc = dir_dicc + "\\" + dicc_csv;
                if (File.Exists(fichero_dicc))
                {
                    TracerScreen.WriteLine("\tDictionnary: {0}", fichero_dicc);


                    // Fields are split on commas, with blanks and quotes cleaned as set by the
                    // limpiar option.
                    var fh = new CSVHelper(limpiar.blancos_comillas_y_blancos, fichero_dicc, ",");

                    foreach (string[] ss in fh)
                    {
                        // A row needs at least a key and a type name; anything shorter is reported
                        // and dropped.
                        if (ss.Length < 2)
                        {
                            var text = "Number of fields must be greater than one";
                            MessageBox.Show(string.Format("Line:\n" + "\t" + "{0}" + "\n\n" +
                                "Error text:\n" + 
                                "\t" + 
                                "{1}", 
                                String.Join(",\n\t",ss),
                                text), 
                                String.Format("Error in dictionary {0}", fichero_dicc));

                            continue;
                        }


                        string clave = ss[0];

                        string nombre_tipo = ss[1];

                        // The type name is matched against TipoElemXls without regard to case, so
                        // "list_text" and "LIST_TEXT" both parse.
                        var ret_ok = EnumTryParse<TipoElemXls>(nombre_tipo, out TipoElemXls tipo_elemento_xls);
                        if (!ret_ok)
                        {
                            string text = String.Format("'{0}', Unknown type of element", nombre_tipo);
                            MessageBox.Show(String.Format("Line:\n" +
                                "\t" +
                                "{0}" +
                                "\n\n" +
                                "Error text:\n" + 
                                "\t" +
                                "{1}",
                                String.Join(",\n\t", ss),
                                text), 
                                String.Format("Error in dictionary {0}", fichero_dicc));

                            continue;
                        }

                        // The same key may appear in several rows or folders; each valid row adds
                        // another element to that key's list.
                        List<ElemXls> lista_xls;
                        if (dicc_etiquetas_xls.ContainsKey(clave))
                        {
                            lista_xls = dicc_etiquetas_xls[clave];
                        }
                        else
                        {
                            lista_xls = new List<ElemXls>();
                        }

                        List<String> inf_adic = new List<String>();
                        // Fields after the second become inf_adic in their original order. For
                        // example, the row K,LIST_IED_TEXT,P1,P2 gives inf_adic {"P1","P2"}.
                        if (ss.Length > 2)
                        {
                            string[] ss3 = new string[ss.Length - 2];
                            int num = ss.Length - 2;
                            Array.Copy(ss, 2, ss3, 0, num);
                            inf_adic = inf_adic.Concat(ss3.ToList()).ToList();
                        }

                        // ElemXls checks whether inf_adic has as many parameters as its type needs
                        // and returns the required count when it does not.
                        var elemento_xls = new ElemXls(clave, dir_dicc, tipo_elemento_xls, inf_adic, out Boolean ok, out Int32 num_params_esperados);
                        if (!ok)
                        {
                            String text = String.Format($"Insuficient number of parameters, expected {num_params_esperados} parameters");
                            MessageBox.Show(String.Format("Line:\n" +
                                "\t" +
                                "{0}" +
                                "\n\n" +
                                "Error text:\n" + 
                                "\t" +
                                "{1}",
                                String.Join(",\n\t", ss),
                                text),
                                String.Format("Error in dictionary {0}", fichero_dicc));
                            continue;
                        }


                        // The element is stored only after every check has passed, so a key whose
                        // rows were all rejected gets no dictionary entry.
                        lista_xls.Add(elemento_xls);
                        if (dicc_etiquetas_xls.ContainsKey(clave))
                        {
                            dicc_etiquetas_xls[clave] = lista_xls;
                        }
                        else
                        {
                            dicc_etiquetas_xls.Add(clave, lista_xls);
                        }

                    }

                }
            }


            // Trace only: each key's elements are listed when their folder path contains "Relay"
            // or "SCU", with the first extra parameter if there is one.
            foreach (var key in dicc_etiquetas_xls.Keys)
            {
                List<ElemXls> lista = dicc_etiquetas_xls[key];
                for (int i = 0; i < lista.Count; i++)
                {
                    ElemXls elem_ruta = lista[i];

                    if (elem_ruta.path_dir.Contains("Relay"))
                    {
                        if (elem_ruta.inf_adic.Count > 0)
                        {
                            TracerScreen.WriteLine("\t\t{0,-35}\t\t{1}\t\t{2}", key, "Relay", elem_ruta.inf_adic[0]);
                        }
                        else
                        {
                            TracerScreen.WriteLine("\t\t{0,-35}\t\t{1}", key, "Relay");
                        }

                    }

                    // Paths containing "SCU" are labelled "UCS" in the trace. A path containing
                    // both words is printed twice.
                    if (elem_ruta.path_dir.Contains("SCU"))
                    {
                        if (elem_ruta.inf_adic.Count > 0)
                        {
                            TracerScreen.WriteLine("\t\t{0,-35}\t\t{1}\t\t{2}", key, "UCS", elem_ruta.inf_adic[0]);
                        }
                        else
                        {
                            TracerScreen.WriteLine("\t\t{0,-35}\t\t{1}", key, "UCS");
                        }
                    }
                }
                TracerScreen.WriteLine("");
            }

        }

        /// <summary>
        /// Case-insensitive name lookup for any enum, returning false and default(T) when no name
        /// matches.
        /// </summary>
        static public Boolean EnumTryParse<T>(string strType, out T result)
        {
            // Passing a string to IsDefined compares against the member names exactly, so numeric
            // text such as "2" never matches here or in the loop below.
            if (Enum.IsDefined(typeof(T), strType))
            {
                result = (T)Enum.Parse(typeof(T), strType, true);
                return true;
            }
            else
            {
                // Fallback scan for a name that differs only in case.
                foreach (string value in Enum.GetNames(typeof(T)))
                {
                    if (value.Equals(strType, StringComparison.OrdinalIgnoreCase))
                    {
                        result = (T)Enum.Parse(typeof(T), value);
                        return true;
                    }
                }
            }
            result = default(T);
            return false;
        }

        /// <summary>
        /// Opens the template, reads its used range into cellValues, and returns the one element
        /// the whole sheet is built around. It returns null when two keys conflict (adding a
        /// message to Informe) or when no list or block key is found. The workbook is always closed
        /// without saving before it returns, except when the template is missing.
        /// </summary>
        static ElemXls CalculaSerializaciones(
            Excel.Application app,
            EldeRo.tp_ied tp_ied,
            String ims)
        {
            TracerScreen.WriteLineTime("\t\t+CalculaSerializaciones()");

            //1. Abro template orogen
            String path_template_origen = tp_ied.Template_path_abs;
			TracerScreen.WriteLine("IMS={0}, path={1}", ims, path_template_origen);

            if (!File.Exists(path_template_origen))
            {
                tp_ied.Informe += "\t" + String.Format("Template origin {0} does not exist.", path_template_origen) + "\n";
                tp_ied.generado_documento = EldeRo.xbool.no;
                return null;
            }

            TracerScreen.WriteLineTime("path_template_origen={0}", path_template_origen);
            Excel.Workbook workbook_template_origen = null;
            Excel.Worksheet worksheet_template_origen = null;
            workbook_template_origen = app.Workbooks.Open(path_template_origen);
            // ActivateSheet chooses the sheet from the IED; only that sheet is scanned.
            worksheet_template_origen = ActivateSheet(workbook_template_origen, tp_ied.ied);


            Excel.Range firstCell = worksheet_template_origen.get_Range("A1");
            Excel.Range lastCell = worksheet_template_origen.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell);
            // Value2 over the range A1 to the last used cell gives a 1-based object[rows, cols].
            // These static fields stay set after the workbook is closed.
            cellValues = (object[,])worksheet_template_origen.Range[firstCell, lastCell].Value2;

            n_rows = cellValues.GetLength(0);
            n_columns = cellValues.GetLength(1);


            ElemXls elem_maximal_serializable = null;
            bool salir = false;

			TracerScreen.WriteLine("\tn_rows={0}, n_cols={1}", n_rows, n_columns);
            // Cells are scanned row by row and left to right, so the first serializable key in
            // that order becomes the reference that later keys are checked against.
            for (int row = 1; row <= n_rows; row++)
            {
                // Keeps the window responsive while a large sheet is scanned.
                Application.DoEvents();
                for (int col = 1; col <= n_columns; col++)
                {
                    var valorCelda = cellValues[row, col];

                    if (valorCelda == null) continue;
                    if (!(valorCelda is String)) continue;

                    string cartel = valorCelda as string;

					TracerScreen.WriteLine("\t1-cartel={0}", cartel);
                    // Only text cells that EsCadenaParaRuta accepts are keys. Non-string values
                    // such as numbers are skipped.
                    if (!EsCadenaParaRuta(cartel)) continue;

                    // The first character is dropped, and so is everything from the first '|'. For
                    // example, a cell with the marker followed by "KEY|opt" gives "KEY".
                    cartel = cartel.Substring(1);
                    cartel = cartel.Split('|').ToList()[0];

					TracerScreen.WriteLine("\t2-cartel={0}", cartel);

                    StringBuilder sb_item_alias = null;
                    ElemXls elem_maximal = ObtenElementoMaximal(cartel, ims, sb_item_alias);
                    if (elem_maximal == null)
                    {
                        TracerScreen.WriteLine("\t1-elem_maximal es null");
                        continue;
                    }
					TracerScreen.WriteLine("\t1-elem_maximal={0}", elem_maximal.ToString());

                    // These element types are never candidates for the serializing element, so
                    // they cannot cause a conflict.
                    if (elem_maximal.tipo_xls == TipoElemXls.DATE) continue;
                    if (elem_maximal.tipo_xls == TipoElemXls.INSTANCE) continue;
                    if (elem_maximal.tipo_xls == TipoElemXls.LITERAL) continue;
                    if (elem_maximal.tipo_xls == TipoElemXls.FILENAME) continue;
                    if (elem_maximal.tipo_xls == TipoElemXls.ITEM_TEXT) continue;
                    if (elem_maximal.tipo_xls == TipoElemXls.VALUE) continue;

					TracerScreen.WriteLine("\t2-elem_maximal={0}", elem_maximal.ToString());
                    // Any number of LIST_TEXT keys may coexist, but one that follows any other
                    // serializable type is a conflict.
                    if (elem_maximal.tipo_xls == TipoElemXls.LIST_TEXT)
                    {

                        if (elem_maximal_serializable == null)
                        {
                            elem_maximal_serializable = elem_maximal;
                            continue;
                        }

                        //elem_maximal_serializable != null

                        if (elem_maximal_serializable.tipo_xls == TipoElemXls.LIST_TEXT)
                        {
                            //elem_maximal_serializable es LIST_TEXT
                            continue;
                        }

                        //elem_maximal_serializable no es LIST_TEXT
                        tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                        // Every conflict follows the same pattern: report both keys, flag the
                        // document, clear the result so that null is returned, and set salir to
                        // leave the outer loop too.
                        tp_ied.generado_documento = EldeRo.xbool.no;
                        elem_maximal_serializable = null;
                        salir = true;
                        break;

                    }

                    // LIST_IED_TEXT keys can share a sheet only when their first extra parameter
                    // is equal. For example, two keys with inf_adic[0] "X" are accepted, while "X"
                    // and "Y" conflict.
                    if (elem_maximal.tipo_xls == TipoElemXls.LIST_IED_TEXT)
                    {

                        if (elem_maximal_serializable == null)
                        {
                            elem_maximal_serializable = elem_maximal;
                            continue;
                        }

                        //elem_maximal_serializable != null
                        if (elem_maximal_serializable.tipo_xls == TipoElemXls.LIST_IED_TEXT)
                        {
                            //elem_maximal_serializable es LIST_IED_TEXT
                            if (elem_maximal.inf_adic[0] == elem_maximal_serializable.inf_adic[0])
                            {
                                // A matching first parameter means both keys repeat over the same
                                // list, so the first element is kept.
                                continue;
                            }
                            tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                            tp_ied.generado_documento = EldeRo.xbool.no;
                            elem_maximal_serializable = null;
                            salir = true;
                            break;

                        }

                        //elem_maximal_serializable no es LIST_IED_TEXT
                        tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                        tp_ied.generado_documento = EldeRo.xbool.no;
                        elem_maximal_serializable = null;
                        salir = true;
                        break;
                    }

                    // Same rule as for LIST_IED_TEXT: LN lists must agree on their first extra
                    // parameter.
                    if (elem_maximal.tipo_xls == TipoElemXls.LIST_LN_TEXT)
                    {

                        if (elem_maximal_serializable == null)
                        {
                            elem_maximal_serializable = elem_maximal;
                            continue;
                        }

                        //elem_maximal_serializable != null

                        if (elem_maximal_serializable.tipo_xls == TipoElemXls.LIST_LN_TEXT)
                        {
                            //elem_maximal_serializable es LIST_LN_TEXT
                            if (elem_maximal.inf_adic[0] == elem_maximal_serializable.inf_adic[0])
                            {
                                continue;
                            }
                            tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                            tp_ied.generado_documento = EldeRo.xbool.no;
                            elem_maximal_serializable = null;
                            salir = true;
                            break;

                        }

                        //elem_maximal_serializable no es LIST_LN_TEXT
                        tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                        tp_ied.generado_documento = EldeRo.xbool.no;
                        elem_maximal_serializable = null;
                        salir = true;
                        break;


                    }

                    // A BLOCK_IED_TEXT key must be the only serializable key on the sheet, so any
                    // second one, of whatever type, is rejected.
                    if (elem_maximal.tipo_xls == TipoElemXls.BLOCK_IED_TEXT)
                    {

                        if (elem_maximal_serializable == null)
                        {
                            elem_maximal_serializable = elem_maximal;
                            continue;
                        }

                        //elem_maximal_serializable != null

                        if (elem_maximal_serializable.tipo_xls == TipoElemXls.BLOCK_IED_TEXT)
                        {
                            //elem_maximal_serializable  es BLOCK_IED_TEXT
                            tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                            // Even a second BLOCK_IED_TEXT is rejected, unlike the list types,
                            // where a repeat of the same type can be accepted.
                            tp_ied.generado_documento = EldeRo.xbool.no;
                            elem_maximal_serializable = null;
                            salir = true;
                            break;

                        }

                        //elem_maximal_serializable no es BLOCK_IED_TEXT
                        tp_ied.Informe += "\t" + String.Format("Key {0}: Not compatible with Key {1}", elem_maximal.clave, elem_maximal_serializable.clave) + "\n";
                        tp_ied.generado_documento = EldeRo.xbool.no;
                        elem_maximal_serializable = null;
                        salir = true;
                        break;

                    }
                }
                // The inner break only leaves the column loop; this stops the row loop as well
                // after a conflict.
                if (salir) break;
            }

            // Collecting twice runs the finalizers of COM wrappers left from the range reads, so
            // Excel can let go of the file. The sheet is released before its workbook is closed,
            // and the workbook is closed without saving the template.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            LiberaCOM(worksheet_template_origen);
            workbook_template_origen.Close(false);
            LiberaCOM(workbook_template_origen);
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            TracerScreen.WriteLineTime("\t\t-CalculaSerializaciones()");

            // Null here means either a conflict, already reported, or a template with no list or
            // block key.
            return elem_maximal_serializable;
        }

        /// <summary>
        /// Second pass over the template: updates the busy display and hands over to ProcesaLibro,
        /// which uses the element chosen by CalculaSerializaciones. The high-precision trace timer
        /// is started here and stopped on both exit paths.
        /// </summary>
        static void SacaListado(
            Excel.Application app,
            EldeRo.tp_ied tp_ied,
            String ims,
            ElemXls elem_ruta,
            EldeRo.EldeRo.UpdateDelegate update_xls,
            EldeRo.TextoBusy text_busy_xls)
        {
            TracerScreen.InicTimerAltaPrecision();
            TracerScreen.WriteLineTime("\t\t\t+SacaListado()");
            TracerScreen.WriteLineTime("\t\t\t\telem_ruta.tipo_xls={0}", elem_ruta.tipo_xls);
            TracerScreen.WriteLineTime("\t\t\t\telem_ruta.path_dir={0}", elem_ruta.path_dir);

            //1. Abro template orogen
            String path_template_origen = tp_ied.Template_path_abs;
            // The template is checked again because it is opened anew here, after the earlier pass
            // has closed it.
            if (!File.Exists(path_template_origen))
            {
                tp_ied.Informe += "\t" + String.Format("Template origin {0} does not exist.", path_template_origen) + "\n";

                TracerScreen.WriteLineTime("\t\t\t-SacaListado()");
                TracerScreen.EndTimerAltaPrecision();

                tp_ied.generado_documento = EldeRo.xbool.no;
                return;
            }

            text_busy_xls.PonLinea(3, tp_ied.path_listado_destino);
            text_busy_xls.PonLinea(4, "");
            text_busy_xls.PonLinea(5, "");
            text_busy_xls.PonLinea(6, "");
            text_busy_xls.PonLinea(7, "");
            update_xls(text_busy_xls.ToString());


            // From here on, output and status depend on ProcesaLibro; SacaListado only stops the
            // timer after it returns.
            ProcesaLibro(app, tp_ied, ims, elem_ruta, update_xls, text_busy_xls);
            TracerScreen.WriteLineTime("\t\t\t-SacaListado()");
            TracerScreen.EndTimerAltaPrecision();

        }

    }
}

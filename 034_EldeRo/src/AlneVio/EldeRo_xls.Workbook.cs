using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using sdf.XPath;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;
using EldeRo;
using Excel = Microsoft.Office.Interop.Excel;

namespace AlneVio
{
    public static partial class EldeRo_xls
    {
        /// <summary>
        /// Builds the listing of one device from its template: the template's sheet is read row by
        /// row and expanded into a new workbook, saved at tp_ied.path_listado_destino. When the
        /// rows repeat over a LIST_IED_TEXT, the workbook gets one sheet per element of that list
        /// (named after it, its Id being the ied_id of the rows); otherwise one sheet named as the
        /// template's. A document written with no fault is marked yes; one with faults stays
        /// partial; one that fails is marked no with the reason in Informe.
        /// </summary>
        static void ProcesaLibro(
            Excel.Application app,
            tp_ied tp_ied,
            string ims,
            ElemXls elem_ruta,
            EldeRo.EldeRo.UpdateDelegate update_xls,
            TextoBusy text_busy_xls)
        {
            TracerScreen.WriteLineTime("\t\t\t\t+ProcesaLibro()");
            Excel.Workbook workbook_origen = null;
            Excel.Workbook workbook_destino = null;
            Excel.Worksheet worksheet_origen = null;
            try
            {
                workbook_origen = app.Workbooks.Open(tp_ied.Template_path_abs);
                worksheet_origen = ActivateSheet(workbook_origen, tp_ied.ied);
                Excel.Range firstCell = worksheet_origen.get_Range("A1");
                Excel.Range lastCell = worksheet_origen.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell);
                cellValues = (object[,])worksheet_origen.Range[firstCell, lastCell].Value2;
                n_rows = cellValues.GetLength(0);
                n_columns = cellValues.GetLength(1);

                List<ied_id_name> instancias = ObtenInstancias(tp_ied, elem_ruta, worksheet_origen.Name);
                if (instancias == null)
                {
                    tp_ied.generado_documento = xbool.no;
                    return;
                }

                workbook_destino = app.Workbooks.Add();
                for (int k = 0; k < instancias.Count; k++)
                {
                    Excel.Worksheet worksheet_destino = k == 0
                        ? workbook_destino.Sheets[1]
                        : workbook_destino.Sheets.Add(After: workbook_destino.Sheets[workbook_destino.Sheets.Count]);
                    worksheet_destino.Name = instancias[k].ied_name;

                    int fila_origen = 0;
                    int fila_destino = 0;
                    while (fila_origen < n_rows)
                    {
                        text_busy_xls.PonLinea(4, String.Format("\t{0} ({1}/{2})", instancias[k].ied_name, k + 1, instancias.Count));
                        text_busy_xls.PonLinea(5, String.Format("\t{0}/{1}", fila_origen + 1, n_rows));
                        update_xls(text_busy_xls.ToString());
                        incrs incr = ProcesaFila(fila_origen, worksheet_origen, fila_destino, worksheet_destino, tp_ied, ims, instancias[k].ied_id, update_xls, text_busy_xls);
                        fila_origen += Math.Max(1, incr.incr_filas_origen);
                        fila_destino += incr.incr_filas_destino;
                    }
                }

                Directory.CreateDirectory(Path.GetDirectoryName(tp_ied.path_listado_destino));
                workbook_destino.SaveAs(tp_ied.path_listado_destino);
                if (tp_ied.generado_documento == xbool.no)
                    tp_ied.generado_documento = xbool.yes;
            }
            catch (Exception ex)
            {
                tp_ied.generado_documento = xbool.no;
                tp_ied.Informe += "\t" + ex.Message + "\n";
                TracerScreen.WriteLine("ProcesaLibro {0}: {1}", tp_ied.path_listado_destino, ex.Message);
            }
            finally
            {
                if (workbook_destino != null)
                    workbook_destino.Close(false);
                if (workbook_origen != null)
                    workbook_origen.Close(false);
                LiberaCOM(worksheet_origen);
                LiberaCOM(workbook_origen);
                LiberaCOM(workbook_destino);
                TracerScreen.WriteLineTime("\t\t\t\t-ProcesaLibro()");
            }
        }

        /// <summary>
        /// Releases an Excel object when it is a COM object; the objects of an Excel held in this
        /// process need no release.
        /// </summary>
        static void LiberaCOM(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.FinalReleaseComObject(o);
        }

        /// <summary>
        /// The sheets to write: for a LIST_IED_TEXT, the Id and sheet name of each element of the
        /// list it names; otherwise the device itself, under the template's sheet name. Null, with
        /// the reason in Informe, when the list can't be found or is empty.
        /// </summary>
        static List<ied_id_name> ObtenInstancias(tp_ied tp_ied, ElemXls elem_ruta, string nombre_hoja)
        {
            List<ied_id_name> instancias = new List<ied_id_name>();
            if (elem_ruta.tipo_xls != TipoElemXls.LIST_IED_TEXT)
            {
                instancias.Add(new ied_id_name(tp_ied.ied.Id, NombreHojaValido(nombre_hoja, instancias)));
                return instancias;
            }
            string path = elem_ruta.inf_adic[0];
            DataUnit raiz = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes(path, path.StartsWith("%$") ? tp_ied.ied : null);
            if (raiz == null)
            {
                tp_ied.Informe += "\t" + $"Key {elem_ruta.clave}: Path \"{path}\" is not valid" + "\n";
                return null;
            }
            foreach (DataUnit hijo in raiz.getAllChildren)
                instancias.Add(new ied_id_name(hijo.Id, NombreHojaValido(string.IsNullOrEmpty(hijo.Name) ? hijo.Id : hijo.Name, instancias)));
            if (instancias.Count == 0)
            {
                tp_ied.Informe += "\t" + $"Key {elem_ruta.clave}: Path \"{path}\" has no elements" + "\n";
                return null;
            }
            return instancias;
        }

        /// <summary>
        /// Excel sheet names hold at most 31 characters, none of \ / ? * [ ] :, and are unique in
        /// the workbook: a repeated name gets " (2)", " (3)"...
        /// </summary>
        static string NombreHojaValido(string nombre, List<ied_id_name> usadas)
        {
            string limpio = new string((nombre ?? "").Select(c => "\\/?*[]:".IndexOf(c) >= 0 ? '_' : c).ToArray());
            if (limpio.Length == 0)
                limpio = "_";
            string candidato = limpio.Length > 31 ? limpio.Substring(0, 31) : limpio;
            for (int n = 2; usadas.Any(u => string.Equals(u.ied_name, candidato, StringComparison.OrdinalIgnoreCase)); n++)
            {
                string sufijo = " (" + n + ")";
                candidato = (limpio.Length + sufijo.Length > 31 ? limpio.Substring(0, 31 - sufijo.Length) : limpio) + sufijo;
            }
            return candidato;
        }

        /// <summary>
        /// Expands a block: the rows from the root down, as many as the root's second extra field
        /// says (one when it is not a number), are written once for each element of the list its
        /// first extra field names in the device, each row through ProcesaFilaDeBloque against
        /// that element. The source advances past the block; the destination by what was written.
        /// </summary>
        private static incrs ProcesaBloque(ElemXls raiz, int ind_fila_origen, Excel.Worksheet excelWorksheet_origen, int ind_fila_destino,
            Excel.Worksheet excelWorksheet_destino, tp_ied tp_ied, string ims, string ied_id, EldeRo.EldeRo.UpdateDelegate update_xls, TextoBusy text_busy_xls)
        {
            TracerScreen.WriteLineTime("\t\t\t\t\t\t+ProcesaBloque()");
            if (!Int32.TryParse(raiz.inf_adic[1], out int filas_bloque) || filas_bloque < 1)
                filas_bloque = 1;
            filas_bloque = Math.Min(filas_bloque, n_rows - ind_fila_origen);

            string path = raiz.inf_adic[0];
            DataUnit lista = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes(path, tp_ied.ied);
            if (lista == null)
            {
                tp_ied.generado_documento = xbool.partial;
                tp_ied.Informe += "\t" + $"Key {raiz.clave}: Path \"{path}\" is not valid" + "\n";
                return new incrs(filas_bloque, 0);
            }

            List<DataUnit> elementos = lista.getAllChildren.ToList();
            int escritas = 0;
            for (int i = 0; i < elementos.Count; i++)
            {
                text_busy_xls.PonLinea(6, String.Format("\t\t{0}/{1} {2}", i + 1, elementos.Count, elementos[i].Name));
                update_xls(text_busy_xls.ToString());
                for (int k = 0; k < filas_bloque; k++)
                {
                    escritas += ProcesaFilaDeBloque(elementos[i], ind_fila_origen + k, excelWorksheet_origen, ind_fila_destino + escritas,
                        excelWorksheet_destino, tp_ied, ims, ied_id);
                }
            }
            TracerScreen.WriteLineTime("\t\t\t\t\t\t-ProcesaBloque()");
            return new incrs(filas_bloque, escritas);
        }

        /// <summary>
        /// A LIST_IED_TEXT whose second extra field is "attribute=value": one entry per child of
        /// the device's element whose attribute has that value, read with the fifth extra field
        /// ("#...#" a simple XPath on the child, else a path of ids or stereotypes from it).
        /// </summary>
        private static string[] ObtenCarteles_LIST_IED_TEXT_especial(DataUnit du_target, ElemXls elem)
        {
            string[] filtro = elem.inf_adic[1].Split('=');
            string atributo = filtro[0].Trim();
            string valor = filtro[1].Trim();
            string form = elem.inf_adic[4];
            List<string> list_strings = new List<string>();
            foreach (DataUnit hijo in du_target.getAllChildren)
            {
                string valor_hijo = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(hijo, "./@" + atributo);
                if (valor_hijo != valor)
                    continue;
                if (form.StartsWith("#"))
                {
                    string value = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(hijo, form.Substring(1, form.Length - 2));
                    list_strings.Add(string.IsNullOrEmpty(value) ? "\" \"" : value);
                    continue;
                }
                DataUnit du = FromElementToElement_Via_Idss_or_stereotypes(hijo, form);
                list_strings.Add(EldeRo.EldeRo.TextFromAttrib(du as Attrib));
            }
            if (list_strings.Count == 0)
                list_strings.Add("0 elms");
            return list_strings.ToArray();
        }

        /// <summary>
        /// Lists read from the device's CID: the second extra field is an XPath over it. CID_TAB_DATA
        /// gives the value of each node selected; for the inputs (ExtRef) selected, CID_RESOLVE_DATA
        /// gives the data each one refers to (IEDLD/prefix LN class inst.DO.DA), CID_RESOLVE_INTADDR
        /// its internal address and CID_Quality_DATA the quality input that goes with it. A path
        /// that fails, or a node of the wrong kind, sets isinvalid.
        /// </summary>
        private static List<string> FindCartelesCID(string cartel, tp_ied tp_ied, ElemXls elem, string ied_id, ref bool isinvalid)
        {
            List<string> list_strings = new List<string>();
            IED ied = tp_ied.ied;
            string tipo = elem.inf_adic[0];
            string ruta = elem.inf_adic[1];
            List<XPathNavigatorAndObject> nodos;
            try
            {
                nodos = ied.SCLNav.SelectedObjects(ruta).Select(n => new XPathNavigatorAndObject(n.Value, ((ObjectXPathNavigator)n).Object)).ToList();
            }
            catch (Exception ex)
            {
                TracerScreen.WriteLine("FindCartelesCID {0}: {1}", ruta, ex.Message);
                isinvalid = true;
                return list_strings;
            }

            foreach (XPathNavigatorAndObject nodo in nodos)
            {
                if (tipo == CID_TAB_DATA)
                {
                    list_strings.Add(nodo.Valor);
                    continue;
                }
                tExtRef extRef = nodo.Objeto as tExtRef;
                if (extRef == null)
                {
                    isinvalid = true;
                    list_strings.Add("");
                    continue;
                }
                switch (tipo)
                {
                    case CID_RESOLVE_DATA:
                        list_strings.Add(ReferenciaExtRef(extRef));
                        break;
                    case CID_RESOLVE_INTADDR:
                        list_strings.Add(extRef.intAddr ?? "");
                        break;
                    case CID_Quality_DATA:
                        tExtRef calidad = ExtRefQ(ied, extRef, ruta) as tExtRef;
                        list_strings.Add(calidad == null ? "" : ReferenciaExtRef(calidad));
                        break;
                    default:
                        isinvalid = true;
                        list_strings.Add("");
                        break;
                }
            }
            return list_strings;
        }

        /// <summary>
        /// Node value and selected object of one XPath result.
        /// </summary>
        private class XPathNavigatorAndObject
        {
            public readonly string Valor;
            public readonly object Objeto;

            public XPathNavigatorAndObject(string valor, object objeto)
            {
                Valor = valor;
                Objeto = objeto;
            }
        }

        /// <summary>
        /// IEC 61850 reference of the data an input points to, e.g. "IED1LD0/XCBR1.Pos.stVal".
        /// </summary>
        private static string ReferenciaExtRef(tExtRef extRef)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(extRef.iedName).Append(extRef.ldInst).Append('/')
              .Append(extRef.prefix).Append(extRef.lnClass).Append(extRef.lnInst);
            if (!string.IsNullOrEmpty(extRef.doName))
                sb.Append('.').Append(extRef.doName);
            if (!string.IsNullOrEmpty(extRef.daName))
                sb.Append('.').Append(extRef.daName);
            return sb.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Services;
using System.Reflection;
using Cymemex.Common.ICFDataManager;
using System.Linq;
using Cymemex.Common.ICFDataManager.Operators;
using Excel = Microsoft.Office.Interop.Excel;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Resources;
using Cymemex.Common.TracerScreen;
using EldeRo;

namespace AlneVio {
    /// <summary>
    /// Gestiona la salida XLS
    /// </summary>
    public static partial class EldeRo_xls {

        /// <summary>
        /// Procesa la fila de lista de bloque.
        /// </summary>
        /// <returns>El número de filas que habrán sido procesadas.</returns>
        /// <param name="raiz_de_lista_de_bloque">Raiz de lista de bloque.</param>
        /// <param name="ied_element">Ied element.</param>
        /// <param name="ind_fila_origen">Ind fila origen.</param>
        /// <param name="excelWorksheet_origen">Excel worksheet origen.</param>
        /// <param name="ind_fila_destino">Ind fila destino.</param>
        /// <param name="excelWorksheet_destino">Excel worksheet destino.</param>
        /// <param name="tp_ied">Tp ied.</param>
        /// <param name="ims">Ims, huella</param>
        /// <param name="ied_id">Id</param>
        private static int ProcesaFilaConListaDeBloque(ElemXls raiz_de_lista_de_bloque,
        DataUnit ied_element, int ind_fila_origen, Excel.Worksheet excelWorksheet_origen, int ind_fila_destino,
            Excel.Worksheet excelWorksheet_destino, tp_ied tp_ied, string ims, string ied_id) {
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t+ProcesaBloque()");
            string ruta = raiz_de_lista_de_bloque.inf_adic[0];

            // Single throws unless exactly one complex attribute list has the id named in
            // inf_adic[0].
            var obj = (ied_element as Item).ListComplexAttributes.Single(ls => ls.Id == ruta);
            var m_cas = obj.ComplexAttributes.ToList();
            // An empty list writes nothing, yet it still returns 1, so the caller advances one row
            // as if something had been written.
            if (m_cas.Count > 0) {
                TracerScreen.WriteLine("m_cas.Count={0}", m_cas.Count);
            } else return 1;

            // Obtenemos el intervalo
            Excel.Range excelRange = excelWorksheet_origen.UsedRange;
            var range = String.Concat("A", (ind_fila_origen + 1).ToString());
            Excel.Range row = ((Excel._Worksheet)excelWorksheet_origen).Range[range, range].EntireRow;
            //Copiamos la fila para luego pegar en filas sucesivas
            row.Copy(System.Type.Missing);
            Excel.Range dest_row = null;
            //Copiamos la fila tantas veces como elementos haya en lista de bloque
            for (int i = 0; i < m_cas.Count; i++) {
                range = String.Concat("A", (ind_fila_destino + 1 + i).ToString());
                dest_row = ((Excel._Worksheet)excelWorksheet_destino).Range[range, range].EntireRow;
                try {
                    dest_row.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                }
                catch (Exception ex) {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcesaFilaConListaDeBloque " + ex.Message);
                }
                dest_row.RowHeight = row.RowHeight;
            }
            // Procesamos cada una de las celdas dentro del intervalo
            var excelColumns = excelRange.Columns;
            var excelColumn_ini_Index = excelRange.Column;
            var excelCells = excelWorksheet_origen.Cells;
            int n_columns = excelColumns.Count;

            //Construimos una matriz con cada propiedad
            object[,] dest_matrix = new object[m_cas.Count, n_columns];
            // empezamos columna a columna
            List<List<string>> carteles_por_fila = new List<List<string>>();
            for (int col = 0; col < n_columns; col++) {
                {
                    carteles_por_fila.Add(new List<string>());
                }
                //Leomos celda a celda
                Excel.Range cell_org = excelCells[ind_fila_origen + 1, excelColumn_ini_Index + col];
                //    Leemos el contenido de la celda
                ElemXls r = null;
                if (cell_org != null) {
                    if (cell_org.Value != null && (cell_org.Value is string)) {
                        //Vamos a ver si es raiz de algún bloque
                        string s_cell = cell_org.Value as string;
                        if (EsCadenaParaRuta(s_cell)) {
                            // The first character of the marker is dropped before it is resolved.
                            // The same resolved element is then reused for every list entry in
                            // this column.
                            r = ObtenElementoMaximal(s_cell.Substring(1), ims, new StringBuilder(s_cell.Substring(1)));
                        }
                    }
                }
                for (int i_ied = 0; i_ied < m_cas.Count; i_ied++) {
                    string cartel = "";
                    if (r != null) {
                        //Llamada al maximal
                        string cs;

                        // BLOCK_LIST_IED_TEXT elements keep the attribute path in inf_adic[1]. All
                        // other elements keep it in inf_adic[0].
                        if (r.tipo_xls == TipoElemXls.BLOCK_LIST_IED_TEXT) {
                            cs = r.inf_adic[1];
                        }
                        else {
                            cs = r.inf_adic[0];
                        }
                        if (!string.IsNullOrEmpty(cs)) {
                            ComplexAttrib m_ca = m_cas[i_ied];
                            DataUnit du = DataOperators.GetElementWithId(cs, m_ca, true);
                            if (du is Attrib) {
                                Attrib attrib = du as Attrib;
                                if (attrib.Value != null) {
                                    var val = attrib.Value;
                                    if (val is string) {
                                        string s_val = val as string;
                                        // An empty string value is written as two double-quote
                                        // characters, so it can be told apart from a cell with no
                                        // value. A missing attribute or a non-string value gives
                                        // "".
                                        if (string.IsNullOrEmpty(s_val)) {
                                            cartel = "\"\"";
                                        }
                                        else {
                                            cartel = s_val;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    carteles_por_fila[col].Add(cartel);
                    string element = carteles_por_fila[col][i_ied];
                    dest_matrix[i_ied, col] = element;
                }
            }
            Excel.Range begin = excelWorksheet_destino.Cells[ind_fila_destino + 1, excelColumn_ini_Index];
            Excel.Range end = excelWorksheet_destino.Cells[ind_fila_destino + m_cas.Count, excelColumn_ini_Index + n_columns - 1];
            // The block fills rows ind_fila_destino+1 to ind_fila_destino+Count from the first used column. For
            // example, 5 elements at destination index 9 fill rows 10 to 14.
            excelWorksheet_destino.Range[begin, end].Value2 = dest_matrix;
            return m_cas.Count;
        }

        /// <summary>
        /// Procesa una fila dentro de un bloque, expandiendo sus carteles en las filas destino
        /// </summary>
        /// <returns>El número de filas escritas en destino.</returns>
        /// <param name="ied_element">Ied element.</param>
        /// <param name="ind_fila_origen">Ind fila origen.</param>
        /// <param name="excelWorksheet_origen">Excel worksheet origen.</param>
        /// <param name="ind_fila_destino">Ind fila destino.</param>
        /// <param name="excelWorksheet_destino">Excel worksheet destino.</param>
        /// <param name="tp_ied">Tp ied.</param>
        /// <param name="ims">Ims, huella</param>
        /// <param name="ied_id">Id</param>
        private static int ProcesaFilaDeBloque(DataUnit ied_element, int ind_fila_origen, Excel.Worksheet excelWorksheet_origen, int ind_fila_destino,
            Excel.Worksheet excelWorksheet_destino, tp_ied tp_ied, string ims, string ied_id) {
            Excel.Range excelRange = excelWorksheet_origen.UsedRange;
            int excelColumn_ini_Index = excelRange.Column;
            //Miramos si la primera celda es raiz de una lista de bloque
            Excel.Range cell = excelWorksheet_origen.Cells[ind_fila_origen + 1, excelColumn_ini_Index];
            if (cell != null) {
                if (cell.Value != null && (cell.Value is string)) {
                    ElemXls raiz = DameRaizDeListaDeBloque(cell.Value as string, ims);
                    if (raiz != null) {
                        // When the first cell opens a block list, the row is expanded once per
                        // list element instead of once per marker value.
                        return ProcesaFilaConListaDeBloque(raiz, ied_element, ind_fila_origen, excelWorksheet_origen, ind_fila_destino,
                            excelWorksheet_destino, tp_ied, ims, ied_id);
                    }
                }
            }
            int n_cols = excelRange.Columns.Count;
            //Necesitamos una lista de columnas. cada columna con una lista de strings
            List<List<string>> carteles_por_fila = new List<List<string>>();
            for (int col = 0; col < n_cols; col++) {
                carteles_por_fila.Add(new List<string>());
            }
            int max_carteles = 0;
            var range = String.Concat("A", (ind_fila_origen + 1).ToString());
            Excel.Range row = ((Excel._Worksheet)excelWorksheet_origen).Range[range, range].EntireRow;
            //Copiamos la fila para luego pegar en filas sucesivas
            row.Copy(System.Type.Missing);
            // Windows messages are pumped after the clipboard copy, which keeps the form
            // responsive between rows.
            Application.DoEvents();
            for (int col = 0; col < n_cols; col++) {
                //Leemos celda a celda
                cell = excelWorksheet_origen.Cells[ind_fila_origen + 1, excelColumn_ini_Index + col];
                List<string> l_carteles = new List<string>();
                if (cell == null) {
                    l_carteles.Add("");
                }
                else if (cell.Value == null) {
                    l_carteles.Add("");
                }
                else if (!(cell.Value is string)) {
                    l_carteles.Add("");
                }
                else {
                    string cell_value = cell.Value as string;
                    l_carteles = ObtenCarteles(ied_element, cell_value, tp_ied.ied, ims, ied_id);
                }
                // The row count is the longest list produced by any column. For example, lists of
                // lengths 1, 4 and 2 produce 4 destination rows.
                max_carteles = Math.Max(max_carteles, l_carteles.Count);
                carteles_por_fila[col] = new List<string>(l_carteles.ToList());
            }
            //igualamos la longitud a max_carteles añadiendo las filas
            for (int col = 0; col < carteles_por_fila.Count; col++) {
                // Short columns are padded with "" until all columns have the same length, so the
                // index [col][fila] below always exists.
                while (carteles_por_fila[col].Count < max_carteles) {
                    carteles_por_fila[col].Add("");
                }
            }
            Excel.Range dest_row = null;
            object[,] tabla_carteles_destino = new object[max_carteles, n_cols];
            //For para cada fila
            for (int fila = 0; fila < max_carteles; fila++) {
                range = String.Concat("A", (ind_fila_destino + 1 + fila).ToString());
                dest_row = ((Excel._Worksheet)excelWorksheet_destino).Range[range, range].EntireRow;
                try {
                    dest_row.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                }
                catch (Exception ex) {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcesaFilaDeBloque " + ex.Message);
                }
                dest_row.RowHeight = row.RowHeight;
                //y para cada columna
                for (int col = 0; col < n_cols; col++) {
                    string valor = carteles_por_fila[col][fila];
                    tabla_carteles_destino[fila, col] = valor;
                }
            }
            Excel.Range begin = excelWorksheet_destino.Cells[ind_fila_destino + 1, excelColumn_ini_Index];
            Excel.Range end = excelWorksheet_destino.Cells[ind_fila_destino + max_carteles, excelColumn_ini_Index + n_cols - 1];
            excelWorksheet_destino.Range[begin, end].Value2 = tabla_carteles_destino;
            return max_carteles;
        }

        /// <summary>
        /// Copia y escribe en la línea destino la información relativa la columna origen dentro del rango normal, devolviendo el número máximo de cartelitos generados
        /// </summary>
        /// <returns>Las celdas que han sido alteradas en expansión (filas*columnas).</returns>
        /// <param name="ind_fila_origen">Ind fila origen.</param>
        /// <param name="excelWorksheet_origen">Excel worksheet origen.</param>
        /// <param name="ind_fila_destino">Ind fila destino.</param>
        /// <param name="excelWorksheet_destino">Excel worksheet destino.</param>
        /// <param name="tp_ied">Tp ied.</param>
        /// <param name="update_xls">Update xls.</param>
        private static incrs ProcesaFila(int ind_fila_origen, Excel.Worksheet excelWorksheet_origen, int ind_fila_destino,
            Excel.Worksheet excelWorksheet_destino, tp_ied tp_ied, string ims, string ied_id, EldeRo.EldeRo.UpdateDelegate update_xls, TextoBusy text_busy_xls) {
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t+ProcesaFila()");
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\ta0-ProcesaFila()");
            Application.DoEvents();
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\ta1-ProcesaFila()");
            //Primero analizamos la columna origen 0
            object val = cellValues[ind_fila_origen + 1, 1];
            {
                //Vamos a ver si es raiz de algún bloque
                if (val is string) {
                    string s = val as string;
                    TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\ta3-ProcesaFila()");
                    // If the first cell of the row is the root of a block, the whole row is
                    // handled by ProcesaBloque and its result is returned as is.
                    ElemXls r = DameRaizDeBloque(s, ims);
                    if (r != null) {
                        return ProcesaBloque(r, ind_fila_origen, excelWorksheet_origen, ind_fila_destino, excelWorksheet_destino, tp_ied, ims, ied_id,
                            update_xls, text_busy_xls);
                    }
                }
            }
            var n_cols = n_columns;
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\ta4-ProcesaFila()");
            //Necesitamos una lista de columnas. cada columna con una lista de strings
            //así ponemos columas o modificamos strings en esa posición
            List<List<string>> carteles_por_fila = new List<List<string>>();
            for (int col = 0; col < n_cols; col++) {
                carteles_por_fila.Add(new List<string>());
            }

            int max_carteles = 0;
            var range_origen = String.Concat("A", (ind_fila_origen + 1).ToString());
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\ta5-ProcesaFila()");
            Excel.Range row = ((Excel._Worksheet)excelWorksheet_origen).Range[range_origen, range_origen].EntireRow;
            //Copiamos la fila para luego pegar en filas sucesivas
            row.Copy(System.Type.Missing);
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\ta6-ProcesaFila()");
            for (int col = 0; col < n_cols; col++) {
                List<string> l_carteles = new List<string>();
                {
                    //valores cacheados
                    val = cellValues[ind_fila_origen + 1, col + 1];
                    //    Leemos el contenido de la celda
                    if (val == null) {
                        //Always must return the list, even if it only contains a void field
                        l_carteles.Add("");
                    }
                    else if (!(val is string)) {
                        l_carteles.Add("");
                    }
                    else {
                        string cell_value = val as string;
                        l_carteles = ObtenCarteles(cell_value, tp_ied, ims, ied_id);
                    }
                }

                max_carteles = Math.Max(max_carteles, l_carteles.Count);

                carteles_por_fila[col] = new List<string>(l_carteles.ToList());
            }

            //Hasta aqui la intepretación de la fila leida
            //Ahora pasamos a crear las filas neceesarias en destino

            for (int col = 0; col < carteles_por_fila.Count; col++) {
                //El cartel "instance_instance" se cambia por el nombre de la hoja destino
                if (carteles_por_fila[col].Count == 1) {
                    // The substitution only applies when the column produced exactly one value. A
                    // column that expanded into several values keeps its literal text.
                    if (carteles_por_fila[col][0] == "instance_instance") {
                        carteles_por_fila[col][0] = excelWorksheet_destino.Name;
                    }
                    else if ((carteles_por_fila[col][0] == "index_index") || (carteles_por_fila[col][0] == "index_index0")) {
                        var basedOn0=false;
                        if (carteles_por_fila[col][0] == "index_index0") {
                            basedOn0=true;
                        }
                        carteles_por_fila[col].Clear();
                        // "index_index" gives 1..n and "index_index0" gives 0..n-1. For example,
                        // three rows give 1,2,3 or 0,1,2.
                        for (int i = 0; i < max_carteles; i++) {
                            if (basedOn0) {
                                carteles_por_fila[col].Add(Convert.ToString(i));
                            }
                            else {
                                carteles_por_fila[col].Add(Convert.ToString(i + 1));
                            }
                        }
                    }
                }

            }
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\tb-ProcesaFila(), max_carteles={0}", max_carteles);
            //Nos aseguramos de que todas las columnas tienen el mismo numero de carteles
            //igualamos la longitud a max_carteles añadiendo las filas
            for (int col = 0; col < carteles_por_fila.Count; col++) {
                // Every column is padded with empty strings to max_carteles so the [row, col]
                // matrix below can be indexed without going out of range. Shorter columns leave
                // blank cells under their last value.
                while (carteles_por_fila[col].Count < max_carteles) {
                    carteles_por_fila[col].Add("");
                }
            }
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\t\tb1-ProcesaFila()");

            //Ponemos los valores
            Excel.Range dest_row = null;
            //22-MAYO creemos primero la filas de la cantidad y codificacion deseada
            {
                //copiamos la fila origen
                var range1 = String.Concat("A", (ind_fila_destino + 1).ToString());
                // The target spans max_carteles rows starting at the destination row; with
                // max_carteles = 3 and ind_fila_destino = 9 this is A10:A12. If max_carteles were
                // 0 the end row would fall above the start row.
                var range2 = String.Concat("A", (ind_fila_destino + 1 + (max_carteles - 1)).ToString());
                dest_row = ((Excel._Worksheet)excelWorksheet_destino).Range[range1, range2].EntireRow;
                try {
                    // Only formats are pasted, so the marker text from the template never reaches
                    // the destination. A paste failure is reported, and execution then continues
                    // to the height and value steps.
                    dest_row.PasteSpecial(Excel.XlPasteType.xlPasteFormats, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                }
                catch (Exception ex) {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcesaFila " + ex.Message);
                }
                TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\t\tb2-ProcesaFila()");
                dest_row.RowHeight = row.RowHeight;
            }

            int num_filas_nueva = max_carteles;
            int num_columnas_nueva = n_cols;
            // All values go into one object[,] and are written with a single Value2 assignment
            // rather than cell by cell. The matrix is indexed [row, column] to match the Excel
            // range shape.
            object[,] tabla_carteles_destino = new object[num_filas_nueva, num_columnas_nueva];
            //For para cada fila
            for (int i = 0; i < num_filas_nueva; i++) {
                //y para cada columna
                for (int j = 0; j < num_columnas_nueva; j++) {
                    string valor = carteles_por_fila[j][i];
                    tabla_carteles_destino[i, j] = valor;
                }
            }

            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\tc-ProcesaFila()");

            Excel.Range begin;
            Excel.Range end;
            begin = excelWorksheet_destino.Cells[ind_fila_destino + 1, 1];
            // Writing starts at column 1 (column A), not at the first column of the source
            // UsedRange. When the template's used range starts to the right of A, the values shift
            // left by that offset.
            end = excelWorksheet_destino.Cells[ind_fila_destino + num_filas_nueva, num_columnas_nueva];
            Excel.Range all = excelWorksheet_destino.Range[begin, end];
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t\td-ProcesaFila()");
            all.Value2 = tabla_carteles_destino;
            TracerScreen.WriteLineTime("\t\t\t\t\t\t\t-ProcesaFila()");
            // Only one template row is consumed, so the caller advances the source index by 1
            // while the destination advances by max_carteles.
            return new incrs(1, max_carteles);
        }

        /// <summary>
        /// Obtens los carteles.
        /// </summary>
        /// <returns>The carteles.</returns>
        /// <param name="ied_element">Ied element.</param>
        /// <param name="cartel">Cartel.</param>
        /// <param name="ied">Ied.</param>
        /// <param name="ims">Ims</param>
        /// <param name="ied_id">IED Id</param>
        private static List<string> ObtenCarteles(DataUnit ied_element, string cartel, IED ied, string ims, string ied_id) {
            List<string> l_carteles;
            if (EsCadenaParaTraducir(cartel)) {
                l_carteles = CadenaTraducida(cartel).ToList();
            }
            else if (EsCadenaParaRuta(cartel)) {
                l_carteles = CadenaEnrutecida(ied_element, cartel, ied, ims, ied_id).ToList();
            } else
            l_carteles = new List<string>() { cartel };
            return l_carteles;
        }

        /// <summary>
        /// Obtens los carteles.
        /// </summary>
        /// <returns>The carteles.</returns>
        /// <param name="cartel">Cartel.</param>
        /// <param name="tp_ied">Tp ied.</param>
        /// <param name="ims">Ims</param>
        /// <param name="ied_id">IED Id</param>
        private static List<string> ObtenCarteles(string cartel, tp_ied tp_ied, string ims, string ied_id) {
            List<string> l_carteles;
            if (EsCadenaParaTraducir(cartel)) {
                l_carteles = CadenaTraducida(cartel).ToList();
            }
            else if (EsCadenaParaRuta(cartel)) {
                l_carteles = CadenaEnrutecida(cartel, tp_ied, ims, ied_id).ToList();
            } else
            l_carteles = new List<string>() { cartel };
            return l_carteles;
        }

        /// <summary>
        /// Determines whether the specified cartel is a string to translate.
        /// </summary>
        /// <returns><c>true</c> if the cartel starts with trl: or TRL:; otherwise, <c>false</c>.</returns>
        /// <param name="cartel">Cartel.</param>
        private static bool EsCadenaParaTraducir(string cartel) {
            var m_texto = cartel;
            // The check is case sensitive: only the exact prefixes "trl:" and "TRL:" qualify.
            // Translation is tested before path resolution, so a translation prefix wins.
            if (m_texto.StartsWith("trl:") || m_texto.StartsWith("TRL:")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This always returns exactly one value, so a translated cell never adds extra rows.
        /// </summary>
        private static string[] CadenaTraducida(string cartel) {
            var m_texto = cartel;
            string texto_tras;
            //y el carcter separador, es el último
            if (cartel.EndsWith(":")) {
                texto_tras = ":";
                
            } else {
                texto_tras = "";
            }
            // A single trailing ':' is removed before translation and appended again afterwards.
            // For example, "trl:X:" is translated as "trl:X" and then gets ':' back.
            m_texto = m_texto.Substring(0, m_texto.Length - texto_tras.Length);

            var ns_cartel = TextOperators.TranslateTRL(m_texto) + texto_tras;
            return new List<string>() { ns_cartel }.ToArray();
        }
    }


}

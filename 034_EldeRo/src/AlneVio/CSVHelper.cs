using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AlneVio
{
    /// <summary>
    /// Reads a delimited text file line by line as arrays of fields. Blank lines are skipped. A
    /// field in double quotes may hold the separator; how each field is cleaned of blanks and
    /// surrounding quotes is set by the limpiar mode.
    /// </summary>
    public class CSVHelper : IEnumerable<string[]>
    {
        private readonly limpiar modo;
        private readonly string path;
        private readonly string separador;

        public CSVHelper(limpiar modo, string path, string separador)
        {
            this.modo = modo;
            this.path = path;
            this.separador = separador;
        }

        public IEnumerator<string[]> GetEnumerator()
        {
            // The dictionaries are edited with spreadsheet tools on Windows, so files without a
            // byte order mark are read in the system code page.
            using (StreamReader sr = new StreamReader(path, Encoding.Default, true))
            {
                string linea;
                while ((linea = sr.ReadLine()) != null)
                {
                    if (linea.Trim().Length == 0)
                        continue;
                    yield return Trocea(linea);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Splits one line at the separators that are outside double quotes.
        /// </summary>
        private string[] Trocea(string linea)
        {
            List<string> campos = new List<string>();
            StringBuilder campo = new StringBuilder();
            bool entre_comillas = false;
            for (int i = 0; i < linea.Length; i++)
            {
                if (linea[i] == '"')
                    entre_comillas = !entre_comillas;
                if (!entre_comillas && string.CompareOrdinal(linea, i, separador, 0, separador.Length) == 0)
                {
                    campos.Add(Limpia(campo.ToString()));
                    campo.Clear();
                    i += separador.Length - 1;
                    continue;
                }
                campo.Append(linea[i]);
            }
            campos.Add(Limpia(campo.ToString()));
            return campos.ToArray();
        }

        /// <summary>
        /// blancos trims; blancos_y_comillas trims and drops one pair of surrounding quotes;
        /// blancos_comillas_y_blancos also trims what was inside the quotes.
        /// </summary>
        private string Limpia(string campo)
        {
            if (modo == limpiar.nada)
                return campo;
            campo = campo.Trim();
            if (modo == limpiar.blancos)
                return campo;
            if (campo.Length >= 2 && campo[0] == '"' && campo[campo.Length - 1] == '"')
                campo = campo.Substring(1, campo.Length - 2);
            if (modo == limpiar.blancos_comillas_y_blancos)
                campo = campo.Trim();
            return campo;
        }
    }
}

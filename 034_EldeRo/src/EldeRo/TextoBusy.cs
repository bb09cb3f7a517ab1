/*
 * Keeps its own copy of a list of lines, lets callers replace one line by index, and joins them
 * back into text ending each line with a newline.
 */
using System.Collections.Generic;

namespace EldeRo {
    public class TextoBusy {
        private List<string> lineas;

        public TextoBusy(List<string> lineas) { this.lineas = new List<string>(lineas); }

        public override string ToString() {
            string s = "";
            for (int i = 0; i < lineas.Count; i++) {
                s += lineas[i] + "\n";
            }

            return s;
        }


        public void PonLinea(int ind_lin, string lin) { lineas[ind_lin] = lin; }
    } // de TextoBusy

} // namespace

using System.IO;
using System.Text.RegularExpressions;

namespace EldeRo {
    internal static class DN {
        private static char[] invalid_chars = Path.GetInvalidPathChars();

        // convierte un nombre de fichero en un nombre válido para usar como fichero para salvarlo en disco
        public static string ValidDirFileName(string dir_name) {
            // Every character outside ASCII letters and digits becomes "_", including dots, spaces
            // and accented letters, so "Línea 1.dxf" becomes "L_nea_1_dxf".
            var s = Regex.Replace(dir_name, "[^a-zA-Z0-9]", "_");
            return s;
        }
    }
}

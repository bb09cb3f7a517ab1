// LogicBuild helpers that the other LogicBuild files call: expression evaluation, bracket checks, byte writing, the build log and the template test.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Compression;
using Cymemex.Common.ResourceLibrary.Translation;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

namespace LogicBuildSpace
{
    public partial class LogicBuild : Microsoft.Practices.Prism.Modularity.IModule
    {
        #region Evaluación de expresiones

        /// <summary>
        /// ObtValor with the ordinary (not the fast) zpath lookup. forlog marks an evaluation made only
        /// to write the log, which keeps the state left by the operation being logged.
        /// </summary>
        private string ObtValor(string Valor, int nivel = 0, bool forlog = false)
        {
            return ObtValor(Valor, false, false, nivel, forlog);
        }

        /// <summary>
        /// Resolves metavariables, metareferences and functions as ObtValor does, but leaves a "#...#"
        /// path as text, for callers that look the element up themselves.
        /// </summary>
        private string ObtValorSinResolverZpaths(string Valor)
        {
            if (string.IsNullOrEmpty(Valor))
                return string.Empty;

            Valor = BuildMetaVar.ResolveMetaVars(Valor, false);
            if (BuildMetaVar.IsMetaVarAndNoExists)
            {
                AñadeAListaAvisosDeveloper("Build - ObtValorSinResolverZpaths - MetaVariable no existente : " + Valor, ERROR, CurrentBuildElement.Linea);
            }
            Valor = BuildMetaRef.ResolveMetaRefsInText(Valor);
            return ResuelveFunciones(Valor).Trim();
        }

        /// <summary>
        /// Description of a build element for the progress path (RutaDesc): its logDesc resolved, else
        /// its name.
        /// </summary>
        private string ObtDesc(buildElement Elem)
        {
            if (!string.IsNullOrEmpty(Elem.logDesc))
                return ObtValor(Elem.logDesc, 0, true);
            return Elem.name ?? string.Empty;
        }

        /// <summary>
        /// Description of a model element for the progress path: its Desc, else its Name.
        /// </summary>
        private string ObtDescDeDataUnit(DataUnit du)
        {
            if (du == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(du.Desc))
                return du.Desc;
            return du.Name ?? string.Empty;
        }

        #endregion

        #region Comprobación y análisis de paréntesis, corchetes y llaves

        /// <summary>
        /// Checks the parentheses and the braces of a function call; FalloParentesis and FalloLlaves
        /// tell which of them failed.
        /// </summary>
        private bool CheckParentesisLlaves(string s)
        {
            FalloParentesis = !CompruebaParentesis(s);
            FalloLlaves = !CompruebaLlaves(s);
            return !FalloParentesis && !FalloLlaves;
        }

        private bool CompruebaParentesis(string s)
        {
            return EstanEquilibrados(s, "(", ")");
        }

        private bool CompruebaLlaves(string s)
        {
            return EstanEquilibrados(s, "{", "}");
        }

        /// <summary>
        /// Parentheses and brackets of a zpath, each closed by its own kind in the reverse order of
        /// opening.
        /// </summary>
        private bool CompruebaParentCorchetes(string s)
        {
            return EstanEquilibrados(s, "([", ")]");
        }

        /// <summary>
        /// True when every opening character is closed by its pair, nested properly. Text between single
        /// quotes is a literal and is not looked at.
        /// </summary>
        private static bool EstanEquilibrados(string s, string aperturas, string cierres)
        {
            if (string.IsNullOrEmpty(s))
                return true;

            Stack<char> abiertos = new Stack<char>();
            bool enLiteral = false;
            foreach (char c in s)
            {
                if (c == '\'')
                {
                    enLiteral = !enLiteral;
                    continue;
                }
                if (enLiteral)
                    continue;

                if (aperturas.IndexOf(c) >= 0)
                {
                    abiertos.Push(c);
                }
                else
                {
                    int tipo = cierres.IndexOf(c);
                    if (tipo >= 0)
                    {
                        if (abiertos.Count == 0 || abiertos.Pop() != aperturas[tipo])
                            return false;
                    }
                }
            }
            return abiertos.Count == 0;
        }

        /// <summary>
        /// Parses a parameter text into ParametrosFuncion. Items are separated by commas and a brace
        /// pair makes a list of its own items, so "path,{A,B}" gives a list of two children: the datum
        /// "path" and the list "A","B". A text with no comma and no brace gives a single datum.
        /// Commas and braces inside parentheses, brackets or single quotes belong to the item.
        /// FalloLlaves is set when the braces do not pair.
        /// </summary>
        private void ParseaLlaves(string s)
        {
            FalloLlaves = false;
            FinCadena = false;
            IndiceExtrac = 0;
            PilaLlaves.Clear();
            ParametrosFuncion = new elemListaLlaves();
            elemListaLlaves actual = ParametrosFuncion;
            bool hayEstructura = false;
            bool trasCierre = false;
            bool trasComa = false;

            if (s == null)
                s = string.Empty;

            while (!FinCadena)
            {
                string dato = ExtraeHastaSeparador(s).Trim();
                switch (EncontradoExtrac)
                {
                    case '{':
                        hayEstructura = true;
                        if (dato.Length > 0)
                            actual.AñadeDato(dato);
                        elemListaLlaves lista = new elemListaLlaves();
                        actual.AnadeListaDatos(lista);
                        PilaLlaves.Push(actual);
                        actual = lista;
                        trasCierre = false;
                        trasComa = false;
                        break;
                    case ',':
                        hayEstructura = true;
                        if (!trasCierre)
                            actual.AñadeDato(dato);
                        trasCierre = false;
                        trasComa = true;
                        break;
                    case '}':
                        hayEstructura = true;
                        if (!trasCierre && (dato.Length > 0 || trasComa))
                            actual.AñadeDato(dato);
                        if (PilaLlaves.Count == 0)
                        {
                            FalloLlaves = true;
                            FinCadena = true;
                            break;
                        }
                        actual = PilaLlaves.Pop();
                        trasCierre = true;
                        trasComa = false;
                        break;
                    default:
                        if (!hayEstructura)
                        {
                            ParametrosFuncion = new elemListaLlaves(dato);
                        }
                        else if (!trasCierre && (dato.Length > 0 || trasComa))
                        {
                            actual.AñadeDato(dato);
                        }
                        break;
                }
            }

            if (PilaLlaves.Count > 0)
                FalloLlaves = true;
        }

        /// <summary>
        /// Returns the text from IndiceExtrac to the next comma or brace outside parentheses, brackets
        /// and quotes; EncontradoExtrac holds the separator found ('\0' at the end of the text, which
        /// also sets FinCadena).
        /// </summary>
        private string ExtraeHastaSeparador(string s)
        {
            int profundidad = 0;
            bool enLiteral = false;
            int inicio = IndiceExtrac;
            for (int i = inicio; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'')
                    enLiteral = !enLiteral;
                else if (enLiteral)
                    continue;
                else if (c == '(' || c == '[')
                    profundidad++;
                else if ((c == ')' || c == ']') && profundidad > 0)
                    profundidad--;
                else if (profundidad == 0 && (c == ',' || c == '{' || c == '}'))
                {
                    EncontradoExtrac = c;
                    IndiceExtrac = i + 1;
                    return s.Substring(inicio, i - inicio);
                }
            }
            EncontradoExtrac = '\0';
            IndiceExtrac = s.Length;
            FinCadena = true;
            return s.Substring(inicio);
        }

        /// <summary>
        /// Reads attribute pairs written as "{name,value},{name,value}" into AttribInfo items. A value
        /// that holds commas keeps them.
        /// </summary>
        private IEnumerable<AttribInfo> GetAttribPairList(string s)
        {
            ParseaLlaves(s);
            List<AttribInfo> pares = new List<AttribInfo>();
            if (FalloLlaves || ParametrosFuncion.SoyDatoUnico)
            {
                AñadeAListaAvisosDeveloper("Build - GetAttribPairList - Fallo en las llaves: " + s, ERROR, CurrentBuildElement.Linea);
                return pares;
            }

            foreach (elemListaLlaves par in ParametrosFuncion.Hijos)
            {
                if (par.SoyDatoUnico || par.Hijos.Count < 2 || !par.Hijos.All(h => h.SoyDatoUnico))
                {
                    AñadeAListaAvisosDeveloper("Build - GetAttribPairList - Par {nombre,valor} no válido en: " + s, ERROR, CurrentBuildElement.Linea);
                    continue;
                }
                string valor = string.Join(",", par.Hijos.Skip(1).Select(h => h.DatoUnico));
                pares.Add(new AttribInfo(par.Hijos[0].DatoUnico, valor));
            }
            return pares;
        }

        #endregion

        #region Escritura de bytes

        /// <summary>
        /// Encodes a value with the format of a build element and appends it to flujo. Returns false,
        /// writing nothing, when the value does not fit the format or the format is unknown.
        /// Formats (any case): uchar (the text, one byte a char), ucharArrayN / ucharN (N chars, zero
        /// padded or cut), byte/uint8, char, bool, int16, uint16, int32, uint32, int64, uint64,
        /// float/float32, float64/double, text (with \r \n \q \t escapes), string (UTF-8),
        /// byteArrayN (Base64, N bytes; all of them without N), and uint16:array / uint32:array,
        /// which write the memory block filled by the last array function (IntMemBlock or
        /// Uint32MemBlock).
        /// </summary>
        private bool WriteValueToByteList(ref List<byte> flujo, string format, string Valor)
        {
            if (string.IsNullOrEmpty(format) || Valor == null)
                return false;

            string formato = format.Trim().ToLower();
            string valor = Valor.Trim();
            try
            {
                if (formato.EndsWith(TYPEARRAY))
                {
                    if (valor.Length == 0 || (valor.StartsWith("array:") && valor != "array:OK"))
                        return false;
                    switch (formato.Substring(0, formato.Length - TYPEARRAY.Length))
                    {
                        case "uint16":
                            WriteInListFunctions.WriteUint16Array(flujo, IntMemBlock, SacarArrayEnCols);
                            return true;
                        case "uint32":
                            WriteInListFunctions.WriteUint32Array(flujo, Uint32MemBlock, SacarArrayEnCols);
                            return true;
                        default:
                            return false;
                    }
                }

                if (formato.Contains("uchar"))
                {
                    int longitud = formato.GetFixedLengthForArray();
                    WriteInListFunctions.WriteUcharArray(flujo, Valor, SacarArrayEnCols, longitud < 0 ? Valor.Length : longitud);
                    return true;
                }

                if (formato.Contains("bytearray"))
                {
                    WriteInListFunctions.WriteByteArray(flujo, valor, SacarArrayEnCols, formato.GetFixedLengthForArray());
                    return true;
                }

                long entero;
                double real;
                switch (formato)
                {
                    case "text":
                        WriteInListFunctions.WriteText(flujo, Valor);
                        return true;
                    case "string":
                        WriteInListFunctions.WriteStringAsByteArray(flujo, Valor);
                        return true;
                    case "char":
                        if (valor.Length == 1 && !char.IsDigit(valor[0]))
                        {
                            WriteInListFunctions.WriteUchar(flujo, valor[0]);
                            return true;
                        }
                        if (!LeeEntero(valor, sbyte.MinValue, byte.MaxValue, out entero))
                            return false;
                        WriteInListFunctions.WriteUchar(flujo, (int)entero);
                        return true;
                    case "byte":
                    case "uint8":
                        if (!LeeEntero(valor, sbyte.MinValue, byte.MaxValue, out entero))
                            return false;
                        WriteInListFunctions.WriteUchar(flujo, (int)entero);
                        return true;
                    case "bool":
                        if (!LeeEntero(valor, 0, 1, out entero))
                            return false;
                        WriteInListFunctions.WriteUchar(flujo, (int)entero);
                        return true;
                    case "int16":
                        if (!LeeEntero(valor, short.MinValue, short.MaxValue, out entero))
                            return false;
                        WriteInListFunctions.WriteInt16(flujo, (short)entero);
                        return true;
                    case "uint16":
                        if (!LeeEntero(valor, short.MinValue, ushort.MaxValue, out entero))
                            return false;
                        WriteInListFunctions.WriteUint16(flujo, (int)entero);
                        return true;
                    case "int32":
                        if (!LeeEntero(valor, int.MinValue, int.MaxValue, out entero))
                            return false;
                        WriteInListFunctions.WriteInt32(flujo, (int)entero);
                        return true;
                    case "uint32":
                        if (!LeeEntero(valor, int.MinValue, uint.MaxValue, out entero))
                            return false;
                        WriteInListFunctions.WriteUint32(flujo, unchecked((uint)entero));
                        return true;
                    case "int64":
                    case "uint64":
                        if (!LeeEntero(valor, long.MinValue, long.MaxValue, out entero))
                            return false;
                        if (formato == "int64")
                            WriteInListFunctions.WriteInt64(flujo, entero);
                        else
                            WriteInListFunctions.WriteUint64(flujo, unchecked((ulong)entero));
                        return true;
                    case "float":
                    case "float32":
                        if (!LeeReal(valor, out real) || Math.Abs(real) > float.MaxValue)
                            return false;
                        WriteInListFunctions.WriteFloat(flujo, (float)real);
                        return true;
                    case "float64":
                    case "double":
                        if (!LeeReal(valor, out real))
                            return false;
                        WriteInListFunctions.WriteFloat64(flujo, real);
                        return true;
                    default:
                        return false;
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// An integer written in decimal, as 0x hex, as "true"/"false" (1/0), or as a decimal number
        /// with no fraction, between min and max.
        /// </summary>
        private static bool LeeEntero(string valor, long min, decimal max, out long entero)
        {
            entero = 0;
            string v = valor.Trim().ToLower();
            if (v == "true") { entero = 1; return true; }
            if (v == "false") { entero = 0; return true; }

            decimal numero;
            if (v.StartsWith("0x") || v.StartsWith("-0x"))
            {
                bool negativo = v.StartsWith("-");
                ulong hex;
                if (!ulong.TryParse(v.Substring(negativo ? 3 : 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out hex))
                    return false;
                numero = negativo ? -(decimal)hex : hex;
            }
            else if (!decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out numero))
            {
                return false;
            }

            if (numero != decimal.Truncate(numero) || numero < min || numero > max)
                return false;
            entero = numero > long.MaxValue ? unchecked((long)(ulong)numero) : (long)numero;
            return true;
        }

        private static bool LeeReal(string valor, out double real)
        {
            long entero;
            if (valor.Trim().ToLower().StartsWith("0x") && LeeEntero(valor, long.MinValue, long.MaxValue, out entero))
            {
                real = entero;
                return true;
            }
            return double.TryParse(valor, NumberStyles.Float, CultureInfo.InvariantCulture, out real) && !double.IsNaN(real) && !double.IsInfinity(real);
        }

        /// <summary>
        /// Tells the user that the value of a build element does not fit its format, with the
        /// element's own format message when the template gives one.
        /// </summary>
        private void ErrorUsuario_ValorInvalido(buildElement Elem)
        {
            string mensaje = !string.IsNullOrEmpty(Elem.ErrorFormatMessage)
                ? UITextLookupConverter.Traduccion(Elem.ErrorFormatMessage)
                : UITextLookupConverter.Traduccion("InvalidValue");
            string dato = !string.IsNullOrEmpty(Elem.logDesc) ? ObtValor(Elem.logDesc, 0, true) : Elem.name;

            AñadeAvisoUsuario(mensaje + " : " + RutaDesc + " " + dato + " (" + Elem.format + ")", "ERROR");
            AñadeAListaAvisosDeveloper("Build - Valor no valido para el formato \"" + Elem.format + "\" - value=\"" + Elem.value + "\"", ERROR, Elem.Linea);
        }

        /// <summary>
        /// Adds a copy of the bytes of one block to Bloques (the caller clears and reuses its list).
        /// </summary>
        private void AddFlujoABloques(List<byte> flujo)
        {
            Bloques.Add(new List<byte>(flujo));
        }

        private static void DeFlujoAFlujo(List<byte> origen, List<byte> destino)
        {
            destino.AddRange(origen);
        }

        /// <summary>
        /// Saves the bytes as the file fichero of the folder ruta, replacing it; missing folders are
        /// created.
        /// </summary>
        private static void GuardaListBytes(List<byte> flujo, string ruta, string fichero)
        {
            string destino = string.IsNullOrEmpty(ruta) ? fichero : Path.Combine(ruta, fichero);
            CreaCarpetaDe(destino);
            File.WriteAllBytes(destino, flujo.ToArray());
        }

        /// <summary>
        /// Appends the bytes to the end of the file, creating it (and its folder) when missing.
        /// </summary>
        private static void AddByteListToFile(List<byte> flujo, string fichero)
        {
            CreaCarpetaDe(fichero);
            using (FileStream fs = new FileStream(fichero, FileMode.Append, FileAccess.Write))
            {
                fs.Write(flujo.ToArray(), 0, flujo.Count);
            }
        }

        private static void CreaCarpetaDe(string fichero)
        {
            string carpeta = Path.GetDirectoryName(fichero);
            if (!string.IsNullOrEmpty(carpeta))
                Directory.CreateDirectory(carpeta);
        }

        #endregion

        #region Log del build

        /// <summary>
        /// Set by ClearLogFile: the next text written starts the log file anew.
        /// </summary>
        private bool VaciarLogAlAbrir = true;

        /// <summary>
        /// Appends text to the log block of the action being built (the last of BloqueInfosGlobal).
        /// </summary>
        private void PrintLogLastBlock(string s)
        {
            if (BloqueInfosGlobal.Count == 0)
                BloqueInfosGlobal.Add(string.Empty);
            BloqueInfosGlobal[BloqueInfosGlobal.Count - 1] += s;
        }

        /// <summary>
        /// As PrintLogLastBlock, indented by LogIndent. When the element's log is in columns
        /// (InColumns(n)), a new line starts after every n entries.
        /// </summary>
        private void PrintIndentLogLastBlock(string s)
        {
            if (SacarArrayEnCols && NumColsLog > 0)
            {
                if (cColumna >= NumColsLog)
                {
                    PrintLogLastBlock("\r\n");
                    cColumna = 0;
                }
                cColumna++;
            }
            PrintLogLastBlock(new string(' ', LogIndent) + s);
        }

        /// <summary>
        /// Writes text to the build log file (GlobalVariables.RutaSalidaLog) when SacarLogs is set. The
        /// file stays open until CierraLogs.
        /// </summary>
        private void SacaLogTxt(string s)
        {
            if (!SacarLogs || s == null)
                return;
            try
            {
                if (LogTxt == null)
                {
                    string ruta = GlobalVariables.RutaSalidaLog;
                    CreaCarpetaDe(ruta);
                    LogTxt = new StreamWriter(ruta, !VaciarLogAlAbrir, Encoding.UTF8);
                    VaciarLogAlAbrir = false;
                }
                LogTxt.Write(s);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - SacaLogTxt - Exception : " + ex.Message);
                CierraLogs();
            }
        }

        /// <summary>
        /// Closes the build log file; later texts are appended to it.
        /// </summary>
        private void CierraLogs()
        {
            if (LogTxt == null)
                return;
            try
            {
                LogTxt.Close();
            }
            catch (IOException ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - CierraLogs - Exception : " + ex.Message);
            }
            LogTxt = null;
        }

        /// <summary>
        /// Closes the log, and makes the next build's first text start the file anew. The log of the
        /// last build stays on disk until then.
        /// </summary>
        private void ClearLogFile()
        {
            CierraLogs();
            VaciarLogAlAbrir = true;
        }

        /// <summary>
        /// A developer warning for the element being built.
        /// </summary>
        private void AñadeAListaAvisosDeveloper(string Mensaj, int Valor)
        {
            AñadeAListaAvisosDeveloper(Mensaj, Valor, CurrentBuildElement.Linea);
        }

        #endregion

        #region Prueba de la plantilla

        /// <summary>
        /// Checks that IEDParaCompilar can be built with the format FormatoExport: the template
        /// (Plantilla, or when it is empty the one that the IED's profile gives for the format) must be
        /// found and read as a build template (root OnBuild). The block code/subcode pairs of its
        /// actions that make a block of the CMP (code 0 and up) are added to paresBloque when a list
        /// is given, once each and in block order, so that block 0 comes first as the CMP export
        /// expects; the export counts these pairs in its header and adds the side-effect pairs (code
        /// -2) itself. A test run (soloTest) leaves
        /// Plantilla as it was; a real run hands back the template found. modelo names the device model
        /// whose templates are searched (the IED's model when null). A format the profile does not list
        /// is not this check's failure: the answer is NA and the caller reports it.
        /// </summary>
        private bool TestResetBuild(IED IEDParaCompilar, string FormatoExport, ref string Plantilla, List<parCode_SubCode> paresBloque,
            bool soloTest, string modelo, ref Constants.TestIED2BeExported respuesta)
        {
            respuesta = Constants.TestIED2BeExported.NA;
            if (IEDParaCompilar == null)
            {
                respuesta = Constants.TestIED2BeExported.Error;
                AñadeAListaAvisosDeveloper("Build - TestResetBuild - No hay equipo que compilar", ERROR, CurrentBuildElement.Linea);
                return false;
            }

            string plantilla = Plantilla;
            if (string.IsNullOrEmpty(plantilla))
            {
                _Format formato = BuscaFormato(IEDParaCompilar.Header?.SupportedExportFormats, FormatoExport)
                                  ?? BuscaFormato(IEDParaCompilar.Header?.SupportedImportFormats, FormatoExport);
                if (formato == null)
                    return true;
                plantilla = formato.Template;
            }

            // No template means nothing to build, which the build takes as success.
            if (string.IsNullOrEmpty(plantilla))
            {
                respuesta = Constants.TestIED2BeExported.OK;
                return true;
            }

            string fichero = ProfilesFunctions.GetTemplateFullPathFromIDFName(plantilla, modelo ?? IEDParaCompilar.ModelType);
            if (string.IsNullOrEmpty(fichero) || !File.Exists(fichero))
            {
                respuesta = Constants.TestIED2BeExported.Error;
                AñadeAListaAvisosDeveloper("Build - TestResetBuild - " + plantilla + " " + UITextLookupConverter.Traduccion("TemplateNotFound"), ERROR, CurrentBuildElement.Linea);
                return false;
            }

            List<parCode_SubCode> pares = new List<parCode_SubCode>();
            try
            {
                bool hayOnBuild = false;
                using (StreamReader lector = Compressor.GetStreamReaderFromNormalOrCompressedFile(fichero))
                using (XmlReader xml = XmlReader.Create(lector))
                {
                    while (xml.Read())
                    {
                        if (xml.NodeType != XmlNodeType.Element)
                            continue;
                        if (xml.Name == "OnBuild")
                        {
                            hayOnBuild = true;
                        }
                        else if (xml.Name == "Build_action")
                        {
                            int code, subCode;
                            if (int.TryParse(xml.GetAttribute("BlockCode"), out code) && int.TryParse(xml.GetAttribute("BlockSubCode"), out subCode)
                                && code >= 0 && !pares.Any(p => p.Code == code && p.SubCode == subCode))
                            {
                                pares.Add(new parCode_SubCode(code, subCode));
                            }
                        }
                    }
                }
                if (!hayOnBuild)
                    throw new XmlException("<OnBuild> not found");
            }
            catch (Exception ex)
            {
                respuesta = Constants.TestIED2BeExported.Error;
                AñadeAListaAvisosDeveloper("Build - TestResetBuild - Plantilla " + fichero + " - Excepcion : " + ex.Message, ERROR, CurrentBuildElement.Linea);
                return false;
            }

            if (paresBloque != null)
                paresBloque.AddRange(pares.OrderBy(p => p.Code).ThenBy(p => p.SubCode));
            if (!soloTest)
                Plantilla = plantilla;
            respuesta = Constants.TestIED2BeExported.OK;
            return true;
        }

        private static _Format BuscaFormato(_SupportedExportFormats formatos, string nombre)
        {
            if (formatos == null || formatos.Formats == null)
                return null;
            return formatos.Formats.FirstOrDefault(f => f.Name == nombre);
        }

        #endregion
    }
}

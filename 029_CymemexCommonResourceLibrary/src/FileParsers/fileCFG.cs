/*
 * Reads comma-separated configuration text one data line at a time through a single static
 * StreamReader, splitting each line into elements that callers take in order. Abre resets the line
 * state and opens the file. ReadLine uses GetFirstDataLine to skip blank and line-comment lines,
 * strips a trailing comment and tabs, makes sure a separator ends the line and splits it.
 * LeeElemento and GetNextElementInCurrentLine then hand out elements, reading a new line once the
 * current one is used up. cfgReadingParams can be changed between calls and is put back to its
 * defaults by Cierra.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Cymemex.Common.CentralError;
using static Cymemex.Common.Infrastructure.ExtensionMethods.ForString;


namespace Cymemex.Common.ResourceLibrary.FileParsers
{
    public static class fileCFG
    {
        #region Variable y Propiedades

        /// <summary>
        /// Trimmed text of the latest line, later cut down to its data part by ReadLine.
        /// </summary>
        private static string currentLine = "";
        private static string currentCommentInLine = "";
        /// <summary>
        /// Text of the last line-comment line skipped before the current data line, without its
        /// first character.
        /// </summary>
        private static string lastReadCommentLine = "";

        public static string NombreFich = "";
        public static string FileFullName = "";

        /// <summary>
        /// Counts every physical line read since Abre, including blank and comment lines.
        /// </summary>
        private static int ContLin = 0;
        /// <summary>
        /// Running character offset: each line's untrimmed length plus LineEndingCharacterLength,
        /// summed; JumpToSection reports it.
        /// </summary>
        private static long myStreamPosition = 0;
        private static int myLineEndingCharacterLength = Environment.NewLine.Length;
        private static StreamReader cfgFile;
        /// <summary>
        /// Separator count after a trailing separator is ensured, which equals the element count:
        /// "a,b" becomes "a,b," and gives 2.
        /// </summary>
        public static int numElementsInLine = 0;
        /// <summary>
        /// Index of the next element GetNextElementInCurrentLine returns.
        /// </summary>
        private static int num_element = 0;
        private static string[] elementsInLine;
        /// <summary>
        /// Copy of the line as GetFirstDataLine returned it, before the comment and tabs are
        /// removed.
        /// </summary>
        public static string string_line = "";

        /// <summary>
        /// Values that ResetReadingParams copies back into cfgReadingParams.
        /// </summary>
        private static Dictionary<string, string> cfgDefaultParams = new Dictionary<string, string> { {"SEPARATOR",","}, {"LINECOMMENT","#"}, {"COMMENT","//"}, {"TAB","\t"}, {"TRIMDATA","true"} };
        /// <summary>
        /// TRIMDATA is parsed with Convert.ToBoolean, so it must hold "true" or "false" text;
        /// SEPARATOR is used whole by Split but only by its first character when counting.
        /// </summary>
        public static Dictionary<string, string> cfgReadingParams  = new Dictionary<string, string> { {"SEPARATOR",","}, {"LINECOMMENT","#"}, {"COMMENT","//"}, {"TAB","\t"}, {"TRIMDATA","true"} };
        
        /// <summary>
        /// Cached from SEPARATOR and refreshed in Abre, so a new separator affects counting and the
        /// last-separator cut only after the next open.
        /// </summary>
        private static char[] CharSeparator = cfgReadingParams["SEPARATOR"].ToCharArray();
        private static string CFGFilePath;

        #endregion
        #region Métodos
        public static bool Abre(string cfgFilePath)
        {

            try
            {
                // cfgReadingParams is not touched here, so settings changed before Abre apply to
                // this file.
                currentLine = "";
                ContLin = 0;
                myStreamPosition = 0;
                numElementsInLine = 0;
                elementsInLine = null;
                num_element = 0;

                CFGFilePath = cfgFilePath;
                CharSeparator = cfgReadingParams["SEPARATOR"].ToCharArray();

                // Keeps the text after the last backslash, extension included: "C:\cfg\app.cfg"
                // gives "app.cfg"; with no backslash LastIndexOf gives -1, so the whole path is
                // kept.
                NombreFich = cfgFilePath.Substring(cfgFilePath.LastIndexOf('\\') + 1);
                FileFullName = cfgFilePath;

                if (!File.Exists(cfgFilePath))
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "fileCFG - file <" + cfgFilePath + "> not found.", null);
                    return false;
                }

                cfgFile = new StreamReader(cfgFilePath, Encoding.GetEncoding(1252));
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileCFG - Open - Exception : " + e.Message + " File: " + cfgFilePath + "\r\n" + e.StackTrace);
                return false;
            }

            return true;
        }

        public static void Cierra()
        {
            if (cfgFile != null)
            {
                cfgFile.Close();
                cfgFile.Dispose();
            }
            // Restoring defaults keeps parameters set for one file from carrying over to the next.
            ResetReadingParams();
        }

        private static void ResetReadingParams()
        {
            cfgReadingParams.Clear();
            foreach(var param in cfgDefaultParams)
            {
                cfgReadingParams.Add(param.Key, param.Value);
            }
        }

        public static int ObtNumLinea()
        {
            return ContLin;
        }

        public static string GetCommentInLine()
        {
            return currentCommentInLine;
        }

        public static string GetCommentLineBeforeCurrentData()
        {
            return lastReadCommentLine;
        }

        /// <summary>
        /// Defaults to Environment.NewLine.Length, which is 2 on Windows and 1 elsewhere; it should
        /// match the file's real line endings for myStreamPosition to line up with SetPosition.
        /// </summary>
        public static int LineEndingCharacterLength
        {
            get
            {
                return myLineEndingCharacterLength;
            }
            set
            {
                myLineEndingCharacterLength = value;
            }
        }

        /// <summary>
        /// At end of stream the previous currentLine is returned and no counter moves; the position
        /// adds the untrimmed length, so "  a,b " with a 1-char ending adds 7.
        /// </summary>
        public static string ReadNextLine()
        {
            if (!cfgFile.EndOfStream)
            {
                string linea = cfgFile.ReadLine();
                currentLine = linea.Trim();
                if (currentLine != null)
                {
                    // Assumes every line ends with the set ending length; the running count drifts
                    // if the file mixes endings.
                    myStreamPosition += linea.Length + myLineEndingCharacterLength;
                }
                ContLin++;
            }
            return currentLine;
        }

        public static bool ReadLine()
        {
            // Cleared first so a false return leaves no elements from the previous line.
            numElementsInLine = 0;
            num_element = 0;
            currentLine = "";
            elementsInLine = null;
            if (!cfgFile.EndOfStream)
            {
                // Trace: "speed, 10 // km" gives comment "km" and data "speed, 10", becomes
                // "speed, 10," with count 2, and splits into "speed" and " 10", trimmed to "10" on
                // retrieval.
                currentLine = GetFirstDataLine();
                string_line = currentLine;
                // Empty means only blank or comment lines were left; true is returned with no
                // elements, so the next LeeElemento reads again and gets false at end of file.
                if (string.IsNullOrEmpty(currentLine))
                {
                    return true;
                }

                // Quitamos los comentarios del final de la linea y los guardamos en su variable
                currentCommentInLine = string.Empty;
                // Everything after the first COMMENT marker counts as comment, so a value holding
                // "//" is cut at that point.
                if (currentLine.Contains(cfgReadingParams["COMMENT"]))
                {
                    currentCommentInLine = (currentLine.Substring(currentLine.IndexOf(cfgReadingParams["COMMENT"]) + cfgReadingParams["COMMENT"].Length)).Replace(cfgReadingParams["TAB"], string.Empty).Trim();
                    currentLine = currentLine.Substring(0, currentLine.IndexOf(cfgReadingParams["COMMENT"])).Trim();
                }

                // Borramos los tabuladores
                if (currentLine.Contains(cfgReadingParams["TAB"]))
                {
                    // Tabs are removed anywhere in the line, not only at its edges: "a\tb" becomes
                    // "ab".
                    currentLine = currentLine.Replace(cfgReadingParams["TAB"], string.Empty).Trim();
                }

                // Si la línea no acaba en "," le añadimos la coma al final
                if (!currentLine.EndsWith(cfgReadingParams["SEPARATOR"]))
                {
                    currentLine += cfgReadingParams["SEPARATOR"];
                }

                // Only the first character of the separator is counted.
                numElementsInLine = currentLine.CountOccurencesOfChar(CharSeparator[0]);

                SplitElementsFromLine();
                return true;
            }
            return false;
        }

        private static string GetFirstDataLine()
        {
            string line = string.Empty;
            bool leerLinea = true;
            lastReadCommentLine = string.Empty;
            while (leerLinea && !cfgFile.EndOfStream)
            {
                line = ReadNextLine();
                // A line comment is detected only at the start of the already trimmed line.
                if (line.StartsWith(cfgReadingParams["LINECOMMENT"]) || string.IsNullOrEmpty(line)) // Empieza por # es una etiqueta o comentario
                {
                    if (line.StartsWith(cfgReadingParams["LINECOMMENT"]))
                    {
                        // Only the last comment line before the data survives, and Substring(1)
                        // drops one character whatever the marker's length.
                        lastReadCommentLine = line.Substring(1).Trim();
                    }
                }
                else
                {
                    leerLinea = false;
                }
            }

            // When the file ends on a comment line, "" is returned so the comment is not treated
            // as data.
            if (line.StartsWith(cfgReadingParams["LINECOMMENT"]))
            {
                return "";
            }
            return line;
        }

        private static void SplitElementsFromLine()
        {
            try
            {
                string current_line_noEOL = "";
                // A line holding only the separator yields one empty element.
                if (currentLine.Trim().Length > 1)
                {
                    // Cutting at the last separator drops the trailing one added by ReadLine:
                    // "a,b," becomes "a,b".
                    int IndexUltimaComa = currentLine.LastIndexOf(CharSeparator[0]);
                    if (IndexUltimaComa > -1)
                    {
                        current_line_noEOL = currentLine.Substring(0, IndexUltimaComa);
                    }
                }
                else
                {
                    current_line_noEOL = "";
                }

                // Split treats every character of SEPARATOR as a separator.
                elementsInLine = current_line_noEOL.Split(cfgReadingParams["SEPARATOR"].ToCharArray());
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileCFG - SplitElementsFromLine - Exception : " + e.Message + " Line: " + currentLine + "\r\n" + e.StackTrace);
            }
        }

        public static string GetNextElementInCurrentLine()
        {
            string val_element = "";
            if (elementsInLine != null)
            {
                try
                {
                    // TRIMDATA is parsed on every call; bad text or an index past the end goes to
                    // the catch, and "" is returned if the error manager call returns.
                    if (Convert.ToBoolean(cfgReadingParams["TRIMDATA"]))
                    {
                        val_element = elementsInLine[num_element].Trim();
                    }
                    else
                    {
                        val_element = elementsInLine[num_element];
                    }
                }
                catch (Exception e)
                {
                    CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileCFG - GetNextElementInCurrentLine - Exception : " + e.Message + " Line: " + currentLine + "\r\n" + e.StackTrace);
                }
                // Advances even after a failure, so the next call moves to the following element.
                num_element++;
            }
            return val_element;
        }

        /// <summary>
        /// With lines "a,b" and "c", successive calls return "a", "b", "c", then "" once the file
        /// ends.
        /// </summary>
        public static string LeeElemento()
        {
            bool resultado = true;
            if ((num_element >= numElementsInLine) || (numElementsInLine == 0))
            {
                resultado = ReadLine();
            }
            if (resultado)
            {
                return GetNextElementInCurrentLine();
            }
            else
                return "";
        }

        /// <summary>
        /// The line is read but its count is zeroed, so the next LeeElemento moves to the following
        /// line; its elements stay reachable through GetElementInLine.
        /// </summary>
        public static bool ReadAndJumpLine()
        {
            if (ReadLine())
            {
                numElementsInLine = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True once the reader has consumed the file, even if elements of the last line are still
        /// unread.
        /// </summary>
        public static bool TerminoFichero()
        {
            return cfgFile.EndOfStream;
        }

        /// <summary>
        /// Reopening through Abre restarts the search at the top and resets ContLin and
        /// myStreamPosition; a section matches when the line merely contains the given text.
        /// </summary>
        public static bool JumpToSection(string section, out long sectionPosition)
        {
            currentLine = string.Empty;
            sectionPosition = 0;
            cfgFile.Close();
            Abre(CFGFilePath);

            if (cfgFile.EndOfStream)
                return false;

            currentLine = GetFirstDataLine();

            while (!currentLine.Contains(section))
            {
                if (!ReadLine())
                    return false;
            }

            // This extra read makes the current elements those of the first line after the section
            // header, and the reported offset is counted to the end of that line.
            ReadLine();

            // The position is counted from the lines read, since the base stream position runs
            // ahead of the logical line because of buffering.
            sectionPosition = myStreamPosition;

            return true;
        }

        /// <summary>
        /// DiscardBufferedData stops the reader returning text buffered from the old place; the
        /// position is in bytes and line counters are not changed.
        /// </summary>
        public static bool SetPosition(long newPosition)
        {            
            cfgFile.BaseStream.Position = newPosition;
            cfgFile.DiscardBufferedData();
            return true;            
        }

        /// <summary>
        /// Reflects how far the reader has buffered, which is usually past the line just returned.
        /// </summary>
        public static long GetPosition()
        {
            return cfgFile.BaseStream.Position;
        }

        /// <summary>
        /// Devuelve el valor del elemento en la columna solicitada de la línea actual
        /// </summary>
        public static string GetElementInLine(int numElement)
        {
            // numElement is zero-based and num_element is not moved; an index out of range goes to
            // the error manager and "" is returned.
            string val_element = "";
            if (elementsInLine != null)
            {
                try
                {
                    if (Convert.ToBoolean(cfgReadingParams["TRIMDATA"]))
                    {
                        val_element = elementsInLine[numElement].Trim();
                    }
                    else
                    {
                        val_element = elementsInLine[numElement];
                    }
                }
                catch (Exception e)
                {
                    CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileCFG - GetNextElementInCurrentLine - Exception : " + e.Message + " Line: " + currentLine + "\r\n" + e.StackTrace);
                }
            }
            return val_element;
        }
        #endregion

    }
}

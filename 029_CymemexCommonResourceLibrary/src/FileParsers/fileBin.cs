/*
 * Reads primitive values from one binary file at a time through a single static BinaryReader,
 * returning each value as a string. OpenRead must run first: it records the path and name, checks
 * that the file exists, opens the stream and caches its length. The read and position methods then
 * all act on that same reader until Close. Because all state is static, opening another file
 * points every caller at the new reader.
 */
using System;
using System.IO;
using System.Text;

using Cymemex.Common.CentralError;
using static Cymemex.Common.Infrastructure.ExtensionMethods.ForString;


namespace Cymemex.Common.ResourceLibrary.FileParsers
{
    public static class fileBin
    {

        #region Variables y Propiedades
        public static string NombreFich = "";
        public static string FileFullName = "";
        private static BinaryReader binFile;
        private static long fileSize = 0;
        private static string binFullFilePath = string.Empty;

        #endregion
        #region Métodos

        #region Métodos Básicos

        public static bool OpenRead(string filePath)
        {
            try
            {
                // Reset first so that a failed open leaves GetSize returning 0.
                fileSize = 0;

                binFullFilePath = filePath;
                // Keeps the name without its extension, e.g. "C:\data\map.bin" gives "map".
                NombreFich = Path.GetFileNameWithoutExtension(filePath);
                FileFullName = filePath;

                if (!File.Exists(filePath))
                {
                    // A missing file is reported to the error manager and false is returned
                    // without throwing; binFile is left as it was.
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "fileBin - file <" + filePath + "> not found.", null);
                    return false;
                }

                // Characters for ReadChar and ReadText are decoded with code page 1252, a
                // single-byte encoding, so each char consumes one byte.
                binFile = new BinaryReader(new FileStream(filePath, FileMode.Open, FileAccess.Read), Encoding.GetEncoding(1252));

                fileSize = binFile.BaseStream.Length;
            }
            catch (Exception e)
            {
                // If the developer exception call returns, the method reports failure with false.
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileBin - Open - Exception : " + e.Message + " File: " + filePath + "\r\n" + e.StackTrace);
                return false;
            }
            return true;
        }

        public static void Close()
        {
            // The null check lets Close run before any successful OpenRead.
            if (binFile != null)
            {
                binFile.Close();
                binFile.Dispose();
            }
            NombreFich = string.Empty;
        }

        /// <summary>
        /// Returns the length cached at open time, not a live value.
        /// </summary>
        public static long GetSize()
        {
            return fileSize;
        }

        /// <summary>
        /// The value goes straight to the stream, and true is returned in every case.
        /// </summary>
        public static bool SetPosition(long newPosition)
        {
            binFile.BaseStream.Position = newPosition;
            return true;
        }

        public static long GetPosition()
        {
            return binFile.BaseStream.Position;
        }

        #endregion

        #region Métodos de Lectura de Datos

        /// <summary>
        /// Each Read method advances the stream by the size of its type and formats the value with
        /// Convert.ToString, which uses the current culture, so for example a float may print with
        /// a comma decimal separator.
        /// </summary>
        public static string ReadBool()
        {
            return Convert.ToString(binFile.ReadBoolean());
        }

        public static string ReadByte()
        {
            return Convert.ToString(binFile.ReadByte());
        }

        public static string ReadChar()
        {
            return Convert.ToString(binFile.ReadChar());
        }

        public static string ReadInt16()
        {
            return Convert.ToString(binFile.ReadInt16());
        }

        public static string ReadInt32()
        {
            return Convert.ToString(binFile.ReadInt32());
        }

        public static string ReadInt64()
        {
            return Convert.ToString(binFile.ReadInt64());
        }

        public static string ReadUInt16()
        {
            return Convert.ToString(binFile.ReadUInt16());
        }

        public static string ReadUInt32()
        {
            return Convert.ToString(binFile.ReadUInt32());
        }

        public static string ReadUInt64()
        {
            return Convert.ToString(binFile.ReadUInt64());
        }

        public static string ReadFloat32()
        {
            return Convert.ToString(binFile.ReadSingle());
        }

        public static string ReadFloat64()
        {
            return Convert.ToString(binFile.ReadDouble());
        }

        /// <summary>
        /// Under code page 1252, numchars characters means numchars bytes; near the end of the
        /// stream fewer characters come back.
        /// </summary>
        public static string ReadText(int numchars)
        {
            return new String(binFile.ReadChars(numchars));
        }
        #endregion

        #endregion
    }
}

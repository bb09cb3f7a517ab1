using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using SevenZip;
using Cymemex.Common.CentralError;
using Constants = Cymemex.Common.ResourceLibrary.Constants;

namespace Cymemex.Common.ResourceLibrary.Compression
{
    public static class Compressor
    {
        /// <summary>
        /// Cambiar método y formato de compresión cuando el fichero es muy grande por la opción LZMA2 requiere mucho espacio en disco.
        /// </summary>
        private const int siz2ChangeCompMode = 5000000;

        /// <summary>
        /// Shared compressor that every InitializeSevenZipCompressor call replaces. TryToCompress
        /// and the file overload of ToICFCompressedFormat use whichever instance was set last, so
        /// an initialize call with the right length has to come first.
        /// </summary>
        private static SevenZipCompressor sevenZipComp;

        /// <summary>
        /// Set by GetStreamReaderFromNormalOrCompressedFile: false when it returned a plain text
        /// reader, true when the reader is over decompressed data. A failed open leaves the
        /// previous value in place.
        /// </summary>
        public static bool IsStreamReaderOnCompressed = false;
        /// <summary>
        /// XOR value applied to every archive byte after the header and length fields when a buffer
        /// is marked as masked. XOR with the same value a second time restores the original byte.
        /// </summary>
        private const int ByteClave = 117;
        /// <summary>
        /// Header of masked containers, which IsCompressedAndMasked maps to CompressedMasked. Its
        /// length of 8 is also used as the header size for both kinds, which works because both
        /// headers have the same length.
        /// </summary>
        private const string Cabecera = "ZIVICF10";
        /// <summary>
        /// Header that ToICFCompressedFormat writes on every container it builds; it marks the
        /// archive bytes as not XOR-masked.
        /// </summary>
        private const string CabeceraNoMask = "ZIVICF20";

        /// <summary>
        /// Compresses an in-memory buffer. The compressor is configured from the buffer length, and
        /// the archive goes into a MemoryStream. That stream is saved to
        /// GlobalVariables.CompressFile, then read back from the file and wrapped with the ICF
        /// header. Returns null when compression fails or anything throws.
        /// </summary>
        public static byte[] ToICFCompressedFormat(byte[] bufIn)
        {
            try
            {
                InitializeSevenZipCompressor(bufIn.Length);
                var outStream = new MemoryStream();
                
                using (var inStream = new MemoryStream(bufIn))
                {
                    // TryToCompress logs its own failure, so this method only has to return null.
                    if (!TryToCompress(inStream, ref outStream))
                        return null;
                }
                
                // Rewinds so the save starts at offset 0, whatever position CompressStream left in
                // the stream.
                outStream.Seek(0, SeekOrigin.Begin);
                CYMEMEXFileMngr.SaveMemoryStream2File(outStream, 0, GlobalVariables.CompressFile);

                // The uncompressed length stored in the header is the input buffer length; the
                // archive length comes from the saved file.
                return ToICFCompressedFormat(GlobalVariables.CompressFile, bufIn.Length);
            }
            catch(Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - ToICFCompressedFormat - Exception : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Compresses a file on disk straight into the temp archive GlobalVariables.CompressFile
        /// with CompressFiles, then wraps it. The file's size picks the compression method and is
        /// stored as the uncompressed length.
        /// </summary>
        public static byte[] ToICFCompressedFormat(string fileName)
        {
            try
            {
                var fi = new FileInfo(fileName);

                InitializeSevenZipCompressor(fi.Length);
                
                sevenZipComp.CompressFiles(GlobalVariables.CompressFile, fileName);

                return ToICFCompressedFormat(GlobalVariables.CompressFile, fi.Length);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - ToICFCompressedFormat - Exception : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a new compressor. More than 5,000,000 bytes uses BZip2 at Normal; anything up to
        /// and including 5,000,000 uses LZMA2 at Ultra. For example, 5,000,000 gives LZMA2 while
        /// 5,000,001 gives BZip2. The archive format is always 7z.
        /// </summary>
        public static void InitializeSevenZipCompressor(long length)
        {
            sevenZipComp = new SevenZipCompressor();

            //Cambiar método y formato de compresión cuando el fichero es muy grande por la opción LZMA2 requiere mucho espacio en disco.
            if (length > siz2ChangeCompMode)
            {
                sevenZipComp.CompressionMethod = CompressionMethod.BZip2;
                sevenZipComp.CompressionLevel = CompressionLevel.Normal;

            }
            else
            {
                sevenZipComp.CompressionMethod = CompressionMethod.Lzma2;
                sevenZipComp.CompressionLevel = CompressionLevel.Ultra;
            }

            // With the 7-Zip switches tm, tc and ta turned off, modification, creation and access
            // times are left out of the archive headers.
            sevenZipComp.CustomParameters.Add("tm", "off");
            sevenZipComp.CustomParameters.Add("tc", "off");
            sevenZipComp.CustomParameters.Add("ta", "off");
            sevenZipComp.ArchiveFormat = OutArchiveFormat.SevenZip;
            // The SevenZip wrappers load the native library from Constants.RutaBase + "7z.dll".
            // DecompressICFToStream sets the same path itself before extracting.
            SevenZipCompressor.SetLibraryPath(Constants.RutaBase + "7z.dll");
        }

        /// <summary>
        /// Wraps an existing archive file as an ICF block: 8 header bytes, 4 bytes of uncompressed
        /// length, 4 bytes of archive length, then the archive. For a 1,000-byte archive of a
        /// 3,000-byte input, the result is 1,016 bytes, with 3,000 at offset 8 and 1,000 at offset
        /// 12. Exceptions such as a missing file reach the caller.
        /// </summary>
        public static byte[] ToICFCompressedFormat(string filecompress, long lengthNoCompress)
        {
            string strCab = CabeceraNoMask;
            byte[] arrCompComp = null;

            using (FileStream fs = new FileStream(filecompress, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Total size is the archive, plus the header, plus the two 4-byte length fields.
                arrCompComp = new byte[fs.Length + strCab.Length + 8];

                // Each header character is stored as one byte.
                for (int i = 0; i < strCab.Length; i++)
                    arrCompComp[i] = (byte)strCab[i];

                //Cabecera de compresión con longitudes normal y comprimida.
                System.Buffer.BlockCopy(BitConverter.GetBytes(lengthNoCompress), 0, arrCompComp, strCab.Length, 4);
                // GetBytes of a long yields 8 bytes, and only the first 4 are copied. On a
                // little-endian machine these are the low 32 bits, which the decoders read back
                // with BitConverter.ToInt32, so lengths must fit in an int.
                System.Buffer.BlockCopy(BitConverter.GetBytes(fs.Length), 0, arrCompComp, strCab.Length + 4, 4);

                fs.Position = 0;
                // Archive bytes start at offset 16, right after the two length fields.
                fs.Read(arrCompComp, strCab.Length + 8, (int)fs.Length);
                fs.Close();
            }

            return arrCompComp;
        }

        /// <summary>
        /// Compresses the whole input stream into flujoMem using the current sevenZipComp, which
        /// must already exist. Inputs over 5,000,000 bytes are switched to BZip2 at Normal here
        /// too, matching InitializeSevenZipCompressor. Returns false, with a log entry, if the
        /// library throws.
        /// </summary>
        public static bool TryToCompress(Stream inStream, ref MemoryStream flujoMem)
        {
            //Cambiar método y formato de compresión cuando el fichero es muy grande por la opción LZMA2 requiere mucho espacio en disco.
            if (inStream.Length > siz2ChangeCompMode)
            {
                sevenZipComp.CompressionMethod = CompressionMethod.BZip2;
                sevenZipComp.CompressionLevel = CompressionLevel.Normal;
            }

            // Rewinds the input so compression always reads it from the start, whatever position
            // the caller left.
            inStream.Seek(0, SeekOrigin.Begin);
            
            try
            {
                sevenZipComp.CompressStream(inStream, flujoMem);
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - TryToCompress - Exception : " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Decodes one ICF block. The bytes after the 16-byte header are unmasked if asked, copied
        /// into a stream and opened as a 7z archive; every entry is then extracted into outStream,
        /// which is rewound at the end. Everything from offset 16 to the end is treated as the
        /// archive, so callers must pass a buffer cut to exactly 16 plus the archive length. With
        /// flgDataMasked the XOR is done in place and bufIn is changed.
        /// </summary>
        public static bool DecompressICFToStream(byte[] bufIn, bool flgDataMasked, ref MemoryStream outStream)
        {
            int sizeCab = Cabecera.Length;

            try
            {
                // Throws, and so returns false through the catch, when the buffer ends before the
                // first length field.
                BitConverter.ToInt32(bufIn, sizeCab);

                //Enmascarar el fichero.
                if (flgDataMasked)
                {
                    // Starts at offset 16 so the header and both length fields stay readable.
                    for (int x = (sizeCab + 8); x < bufIn.Length; x++)
                    {
                        bufIn[x] = (byte)(bufIn[x] ^ ByteClave);
                    }
                }

                using (var inputStream = new MemoryStream(bufIn.Length - sizeCab - 8))
                {
                    inputStream.Write(bufIn, sizeCab + 8, bufIn.Length - sizeCab - 8);
                    inputStream.Position = 0;

                    SevenZipCompressor.SetLibraryPath(Constants.RutaBase + "7z.dll");
                    using (var extractor = new SevenZipExtractor(inputStream))
                    {
                        // More than one entry is logged but not refused; all entries are still
                        // extracted, one after another, into the same outStream.
                        if (extractor.ArchiveFileNames.Count > 1)
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "DecompressICFToStream: only one compressed file is handled !!!");
                        }

                        try
                        {
                            // An extraction failure returns false at once, and outStream may
                            // already hold partial data.
                            foreach (string fileName in extractor.ArchiveFileNames)
                                extractor.ExtractFile(fileName, outStream);

                        }
                        catch (Exception e)
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - DecompressToStream - Exception : " + e.Message);
                            return false;
                        }
                        extractor.Dispose();
                    }

                    inputStream.Close();
                }

                // Rewound so callers such as StreamReader and DecompExtrasFolder read the result
                // from its first byte.
                outStream.Position = 0;
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - DecompressToStream - Exception : " + e.Message + " - Fichero en curso : " + ficheroEnCurso);
                return false;
            }
        }

        /// <summary>
        /// XORs bytes 0 through Length-2 and leaves out the final byte, which is where
        /// GetCompressed stores the checksum. For example, {0x01, 0x02, 0x04, x} gives 0x07
        /// whatever x is. An empty buffer throws.
        /// </summary>
        private static byte SimpleXORChecksum(byte[] bufIn)
        {
            byte acc = bufIn[0];
            for (int i = 1; i < bufIn.Length - 1; i++)
                acc ^= bufIn[i];

            return acc;
        }

        /// <summary>
        /// Reports whether a file starts with either header. A file shorter than 8 bytes leaves
        /// zeros in arrIni and fails the match, and any I/O exception gives false.
        /// </summary>
        public static bool IsCompressed(string f)
        {
            int sizeCab = Cabecera.Length;

            try
            {
                // Only the first 8 bytes are read, and masked or unmasked makes no difference
                // here.
                var fs = File.Open(f, FileMode.Open, FileAccess.Read);
                var arrIni = new byte[sizeCab];
                fs.Read(arrIni, 0, sizeCab);

                bool iguales = true;
                for(int i = 0; i < arrIni.Length; i++)
                {
                    if (arrIni[i] != Cabecera[i])
                    {
                        iguales = false;
                        break;
                    }
                }

                // The second header is tried only if the first did not match.
                if (!iguales)
                {
                    iguales = true;
                    for(int i = 0; i < arrIni.Length; i++)
                    {
                        if (arrIni[i] != CabeceraNoMask[i])
                        {
                            iguales = false;
                            break;
                        }
                    }
                }

                fs.Close();

                return iguales;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Classifies the first bytes of a file by header. The unmasked header is checked first,
        /// and anything matching neither header is reported as NoCompressed.
        /// </summary>
        public static Constants.CompressedMasked IsCompressedAndMasked(byte[] inicio)
        {
            if (CYMEMEXTools.CompareNByteArrayVsString(inicio, CabeceraNoMask.Length, CabeceraNoMask))
            {
                return Constants.CompressedMasked.CompressedUnMasked;
            }
            else if (CYMEMEXTools.CompareNByteArrayVsString(inicio, Cabecera.Length, Cabecera))
            {
                return Constants.CompressedMasked.CompressedMasked;
            }
            else
                return Constants.CompressedMasked.NoCompressed;
        }

        /// <summary>
        /// Name of the file most recently opened by GetStreamReaderFromNormalOrCompressedFile,
        /// which several methods append to their error messages. When those methods are called
        /// directly, it may name an earlier file.
        /// </summary>
        private static string ficheroEnCurso = "";

        /// <summary>
        /// Opens a file as text. A file without either header is opened with File.OpenText. A
        /// container is read whole, and its main ICF block is decompressed into memory and wrapped
        /// in a StreamReader. With withExtras, the extras section after that block is also written
        /// to extrasFolder. Returns null on any failure.
        /// </summary>
        public static StreamReader GetStreamReaderFromNormalOrCompressedFile(string f, bool withExtras = false, string extrasFolder = null)
        {
            bool flgDataMasked = true;
            int sizeCab = Cabecera.Length;
            byte[] buf, buf_in;

            //Si no especifica un folder donde descomprimir los extras (los ficheros externos necesarios para nuestra TS.
            extrasFolder = extrasFolder ?? GlobalVariables.IToolConfigTempFolderPath;

            try
            {
                // Set first so every later error message, including those from
                // DecompressICFToStream and DecompExtrasFolder, can name this file.
                ficheroEnCurso = f;

                using (var fs = File.OpenRead(f))
                {
                    var arrIni = new byte[sizeCab];
                    fs.Read(arrIni, 0, sizeCab);

                    // Only the first 8 bytes decide the path; a plain file is closed and reopened
                    // as text.
                    switch (IsCompressedAndMasked(arrIni))
                    {
                        case Constants.CompressedMasked.NoCompressed:
                            fs.Close();
                            IsStreamReaderOnCompressed = false;
                            return File.OpenText(f);
                        case Constants.CompressedMasked.CompressedMasked:
                            flgDataMasked = true;
                            break;
                        case Constants.CompressedMasked.CompressedUnMasked:
                            flgDataMasked = false;
                            break;
                        default:
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "GetStreamReaderFromNormalOrCompressedFile - unhandled option");
                            break;
                    }

                    // Rewinds over the header just read, so buf_in holds the whole file with its
                    // header, as the decoders expect.
                    fs.Seek(0, SeekOrigin.Begin);
                    buf_in = new byte[fs.Length];
                    fs.Read(buf_in, 0, (int)fs.Length);
                    fs.Close();
                }

                //Esto controla el error que puede aparecen de manera adicional en el método SaveMemoryStream2File cuando se guarda un fichero
                //Cuando el fichero acaba con un número justo de 512 bytes, coge ceros adicionales.
                int siz = BitConverter.ToInt32(buf_in, sizeCab + 4);
                // The main block spans the header, the two length fields and siz archive bytes.
                // For example, siz 1,000 copies bytes 0 to 1,015 and leaves the extras section and
                // checksum only in buf_in.
                buf = new byte[siz + sizeCab + 8];
                Buffer.BlockCopy(buf_in, 0, buf, 0, siz + sizeCab + 8);

                var ms = new MemoryStream();
                // Passing the copy matters because unmasking works in place: buf_in stays masked,
                // so DecompExtrasFolder can unmask each extras block itself.
                if (!DecompressICFToStream(buf, flgDataMasked, ref ms))
                    return null;

                var stream = new StreamReader(ms);
                IsStreamReaderOnCompressed = true;
                
                // Extras are read from buf_in, the full file, because buf ends where the main
                // block ends.
                if (withExtras)
                {
                    DecompExtrasFolder(buf_in, extrasFolder, flgDataMasked);
                }

                return stream;
                
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - GetStreamReaderFromNormalOrCompressedFile - Exception : " + e.Message + " - Fichero en curso : " + ficheroEnCurso);
                return null;
            }
        }

        /// <summary>
        /// Recursive walk that ScanExtrasFolder runs below its top-level folders. Each folder name
        /// is cut by the length of GlobalVariables.LocalAppDataTempFolder, and each file name by
        /// the length of GlobalVariables.IToolConfigTempFolderPath. Every kept name adds its length
        /// plus one terminator byte to byteCount. Each folder is listed before its subfolders.
        /// Files under an Images\ prefix are kept only when their lowercased name is in
        /// allUsedImagefiles; all other files are kept.
        /// </summary>
        private static void RecorreSubCarp(string carpPadre, List<string> listaCarp, List<string> listaFich, List<int> listaTam, ref int byteCount, List<string> allUsedImagefiles)
        {
            foreach (var carpeta in Directory.GetDirectories(carpPadre))
            {
                listaCarp.Add(carpeta.Substring(GlobalVariables.LocalAppDataTempFolder.Length));
                byteCount += (listaCarp.Last().Length + 1);
                RecorreSubCarp(carpeta, listaCarp, listaFich, listaTam, ref byteCount, allUsedImagefiles);
            }
            foreach (var fichero in Directory.GetFiles(carpPadre))
            {
                // ScanExtrasFolder later opens ruta plus this name, so the length of this prefix
                // must equal the length of ruta for the path to resolve.
                var nomFich = fichero.Substring(GlobalVariables.IToolConfigTempFolderPath.Length);

                if (nomFich.StartsWith(@"Images\"))
                {
                    // Matching uses the lowercased file name only, so allUsedImagefiles must hold
                    // lowercase names to match.
                    string imageName = nomFich.Substring(@"Images\".Length).ToLower();
                    if (!allUsedImagefiles.Contains(imageName))
                        continue;
                }
                listaFich.Add(nomFich);
                byteCount += (listaFich.Last().Length + 1);
                FileInfo fi = new FileInfo(fichero);
                // The size is kept so ScanExtrasFolder can read the whole file into one buffer.
                listaTam.Add((int)fi.Length);
            }

        }

        /// <summary>
        /// Recorre recursivamente el contenido de la ruta que le llega en busca de ficheros, cuyo nombre se encuentra en
        /// la lista allUsedImagefiles
        /// </summary>
        /// <param name="ruta"></param>
        /// <param name="allUsedImagefiles"></param>
        /// <returns></returns>
        public static byte[] ScanExtrasFolder(string ruta, List<string> allUsedImagefiles)
        {
            try
            {
                // Builds the extras section in this order: a 2-byte folder count, then a 2-byte
                // file count. Next come every folder name and then every file name, one byte per
                // character with a 0 terminator. Last comes one ICF block per file, in file-list
                // order. Top-level folders are always kept and walked; top-level files are kept
                // only if their lowercased name is listed.
                List<string> listaCarp = new List<string>();
                List<string> listaFich = new List<string>();
                List<int> listaTam = new List<int>();

                int byteCount = 0;

                foreach (var carpeta in Directory.GetDirectories(ruta))
                {
                    listaCarp.Add(carpeta.Substring(ruta.Length));
                    byteCount += (listaCarp.Last().Length + 1);
                    RecorreSubCarp(carpeta, listaCarp, listaFich, listaTam, ref byteCount, allUsedImagefiles);
                }

                foreach (var fichero in Directory.GetFiles(ruta))
                {
                    FileInfo fi = new FileInfo(fichero);
                    if (allUsedImagefiles.Contains(fi.Name.ToLower()))
                    {
                        listaFich.Add(fichero.Substring(ruta.Length));
                        byteCount += (listaFich.Last().Length + 1);
                        listaTam.Add((int)fi.Length);
                    }
                }

                // The 4 extra bytes hold the two counts. For example, folder "\A" and file
                // "\A\b.png" give byteCount 3 + 8 = 11, so the table is 15 bytes.
                byte[] mApoyo = new byte[byteCount + 4];
                // Counts are written as 16-bit values in machine byte order, which
                // DecompExtrasFolder reads back with ToInt16.
                byte[] n2Byte = System.BitConverter.GetBytes((short)listaCarp.Count);
                mApoyo[0] = n2Byte[0];
                mApoyo[1] = n2Byte[1];
                n2Byte = System.BitConverter.GetBytes((short)listaFich.Count);
                mApoyo[2] = n2Byte[0];
                mApoyo[3] = n2Byte[1];

                int idx = 4;

                foreach (var s in listaCarp)
                {
                    // Each character is cast to a byte, so only characters below 256 come back
                    // unchanged when DecompExtrasFolder casts the bytes to char.
                    char[] c = s.ToCharArray();
                    for (var i = 0; i < c.Length; i++)
                    {
                        mApoyo[idx++] = (byte)c[i];
                    }

                    mApoyo[idx++] = 0;
                }

                foreach (var s in listaFich)
                {
                    char[] c = s.ToCharArray();
                    for (var i = 0; i < c.Length; i++)
                    {
                        mApoyo[idx++] = (byte)c[i];
                    }

                    mApoyo[idx++] = 0;
                }

                List<byte[]> lBA = new List<byte[]>();

                int tamComprimido = 0;

                // Files are read and compressed in list order so the blocks line up with the names
                // written above. Each block records its own archive length, which is how the
                // reader finds where the next block starts.
                for (var i = 0; i < listaFich.Count; i++)
                {
                    var fs = File.OpenRead(ruta + listaFich[i]);
                    byte[] buf = new byte[listaTam[i]];
                    fs.Read(buf, 0, buf.Length);
                    fs.Close();

                    // Each file reuses the shared compressor and temp file. A null result makes
                    // the Length access throw, and the whole scan then returns null.
                    byte[] bytImgComp = ToICFCompressedFormat(buf);

                    lBA.Add(bytImgComp);
                    tamComprimido += bytImgComp.Length;
                }

                // Copies the name table, then every block back to back, with no separators between
                // blocks.
                byte[] mApoyo2 = new byte[mApoyo.Length + tamComprimido];

                int i2 = 0;
                for (var i = 0; i < mApoyo.Length; i++)
                {
                    mApoyo2[i2++] = mApoyo[i];
                }

                for (var i = 0; i < lBA.Count; i++)
                {
                    byte[] ba = lBA[i];
                    for (var j = 0; j < ba.Length; j++)
                    {
                        mApoyo2[i2++] = ba[j];
                    }
                }
                return mApoyo2;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - ScanExtrasFolder - Exception : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Unpacks the extras section of a full container buffer into carpDest. It skips the main
        /// block using its archive length, reads the name table and creates the folders. It then
        /// decompresses each file block and saves it through GuardaFich. Folder or file paths that
        /// resolve outside carpDest are logged and skipped. Returns false when a block fails to
        /// decompress or anything throws; files already written stay on disk.
        /// </summary>
        public static bool DecompExtrasFolder(byte[] buf, string carpDest, bool flgDataMasked)
        {
            int sizeCab = Cabecera.Length;

            try
            {
                List<string> lCarpetas = new List<string>();
                List<string> lficheros = new List<string>();

                int length2Decompress = BitConverter.ToInt32(buf, sizeCab + 4);

                // The extras section runs from just after the main block to just before the
                // trailing checksum byte. For example, a 2,000-byte buffer with a 1,000-byte main
                // archive gives 2,000 - 1,000 - 16 - 1 = 983 bytes, starting at offset 1,016.
                byte[] outBuf = new byte[buf.Length - length2Decompress - sizeCab - 8 - 1];

                int start2DecompressExtras = sizeCab + 8 + length2Decompress;

                for (int i = 0; i < outBuf.Length; i++)
                {
                    outBuf[i] = buf[i + start2DecompressExtras];
                }

                // The rename map is reset for each extraction, so it only describes files handled
                // by this call.
                ParesRenombrado.Clear();

                // Offsets 0 and 2 hold the counts written by ScanExtrasFolder; the names start at
                // offset 4.
                short cantCarp = BitConverter.ToInt16(outBuf, 0);
                short cantFich = BitConverter.ToInt16(outBuf, 2);

                if (!Directory.Exists(carpDest))
                    Directory.CreateDirectory(carpDest);

                int iG = 4;
                string chActual = "";
                for (int i = 0; i < cantCarp; i++)
                {
                    chActual = "";
                    // Names end at a 0 byte. Without a terminator, the index runs past the end,
                    // the access throws and the method returns false.
                    while (outBuf[iG] != 0)
                    {
                        chActual += ((char)(outBuf[iG++])).ToString();
                    }
                    // The terminator is skipped whether or not the folder is kept, so the next
                    // name is read from the right place.
                    iG++;
                    if (!chActual.StartsWith("Config")) // Solo se extraen carpetas de dispositivos TLine
                        lCarpetas.Add(chActual);
                }

                for (int i = 0; i < cantFich; i++)
                {
                    chActual = "";

                    while (outBuf[iG] != 0)
                    {
                        chActual += ((char)(outBuf[iG++])).ToString();
                    }
                    iG++;
                    lficheros.Add(chActual);
                }

                foreach (var s in lCarpetas)
                {
                    string doCar = carpDest + s;
                    if (!EstaDentroDeCarpeta(carpDest, doCar))
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                            CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "Compressor - DecompExtrasFolder - Carpeta fuera del destino : " + s);
                        continue;
                    }
                    if (!Directory.Exists(doCar))
                        Directory.CreateDirectory(doCar);
                }

                for (int i = 0; i < cantFich; i++)
                {
                    // Each block stores its archive length 12 bytes in, at iG + 8 + 4, so the
                    // block size is that length plus 16. For example, a 300-byte archive spans 316
                    // bytes, and iG moves ahead by 316.
                    int lenDataImg = BitConverter.ToInt32(outBuf, iG + sizeCab + 4);
                    byte[] inBuf = new byte[lenDataImg + sizeCab + 8];

                    for (int j = 0; j < inBuf.Length; j++)
                        inBuf[j] = outBuf[iG + j];

                    iG += inBuf.Length;

                    MemoryStream ms = new MemoryStream();
                    // The copy is unmasked in place and the caller's buffer is left untouched. One
                    // bad block stops the whole extraction.
                    if (!DecompressICFToStream(inBuf, flgDataMasked, ref ms))
                        return false;

                    // DecompressICFToStream rewound ms, so this read starts at the first
                    // decompressed byte.
                    byte[] regres = new byte[ms.Length];
                    ms.Read(regres, 0, regres.Length);
                    // Names that resolve outside carpDest once joined to it, for example through
                    // .. segments, are logged and not written.
                    if (EstaDentroDeCarpeta(carpDest, carpDest + lficheros[i]))
                    {
                        GuardaFich(carpDest + lficheros[i], regres);
                    }
                    else
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                            CentralConsoleAndErrorManager.ErrorDetails.ERROR_FILE_OPS, "Compressor - DecompExtrasFolder - Fichero fuera del destino : " + lficheros[i]);
                    }
                    ms.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - DecompExtrasFolder - Exception : " + e.Message + " - Fichero en curso : " + ficheroEnCurso);
                return false;
            }
        }

        /// <summary>
        /// Returns true when ruta resolves to a path under carpBase. Both paths are made absolute,
        /// and the base gets a trailing separator, so C:\dest2\x is not taken as inside C:\dest.
        /// The comparison ignores case, and an empty base means the current directory. For example,
        /// C:\dest\..\x resolves to C:\x and is rejected.
        /// </summary>
        private static bool EstaDentroDeCarpeta(string carpBase, string ruta)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(carpBase) ? "." : carpBase);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(ruta);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes buf under a name chosen by ObtNombreUnicoFich, and skips the write when a file
        /// with identical content already exists. It reads the static yaExisteFichero straight
        /// after that call, so the two steps must stay in this order. Returns true even when
        /// nothing was written. Returns false, with a log entry, on an exception, including a
        /// duplicate key in ParesRenombrado.
        /// </summary>
        private static bool GuardaFich(string nomFich, byte[] buf)
        {
            try
            {
                string fPath = ObtNombreUnicoFich(nomFich, buf);
                if (!yaExisteFichero)
                {
                    FileStream fs = File.Create(fPath);
                    fs.Write(buf, 0, buf.Length);
                    fs.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - GuardaFich - Fichero : " + nomFich + " - Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Maps a stored file name to the name it was saved or matched under. Keys and values are
        /// file names only, the text after the last backslash. ObtNombreUnicoFich fills it, and
        /// each DecompExtrasFolder call clears it.
        /// </summary>
        public static Dictionary<string, string> ParesRenombrado = new Dictionary<string, string>();
        /// <summary>
        /// Result flag of the last ObtNombreUnicoFich call: true when an existing file with the
        /// same bytes was found, so nothing needs writing.
        /// </summary>
        static bool yaExisteFichero = false;
        /// <summary>
        /// Chooses where to save contenido. The given path is used if it is free or already holds
        /// the same bytes. Otherwise the first free or identical path with _2, _3 and so on before
        /// the extension is used. For example, if C:\d\logo.png holds other bytes, C:\d\logo_2.png
        /// is tried next; if it holds the same bytes, it is returned with the flag set. Every
        /// change of name adds logo.png -&gt; logo_2.png to ParesRenombrado, and Dictionary.Add
        /// throws if logo.png is already a key.
        /// </summary>
        private static string ObtNombreUnicoFich(string ruta, byte[] contenido)
        {
            int iR = 2;
            string ruta0 = ruta;
            string ext = "";
            string pathNot = ruta;

            yaExisteFichero = false;

            // The same file is already in place, so there is no write and no rename entry.
            if (File.Exists(ruta) && EsContFichIgual(ruta, contenido))
            {
                yaExisteFichero = true;
                return ruta;
            }

            // The name is split at the last dot so the counter goes before the extension; with no
            // dot, the counter is added at the end.
            int iPosExt = ruta.LastIndexOf('.');

            if (iPosExt != -1)
            {
                ext = ruta.Substring(iPosExt + 1);
                pathNot = ruta.Substring(0, iPosExt);
            }

            // The first pass re-tests the original path, which exists with different content, so
            // it always moves on to the _2 name.
            while (File.Exists(ruta))
            {
                //Si el fichero es igual existente, quitamos el nuevo.
                if (EsContFichIgual(ruta, contenido))
                {
                    yaExisteFichero = true;
                    string file_origen = ruta0.Substring(ruta0.LastIndexOf('\\') + 1);
                    string file_destino = ruta.Substring(ruta.LastIndexOf('\\') + 1);
                    ParesRenombrado.Add(file_origen, file_destino);
                    return ruta;
                }
                else
                {
                    if (iPosExt != -1)
                        ruta = pathNot + "_" + iR.ToString() + "." + ext;
                    else
                        ruta = pathNot + "_" + iR.ToString();

                    iR++;
                }
            }

            // Reached once a free path is found; a rename entry is added only when the name
            // changed.
            if (!ruta.Equals(ruta0))
            {
                string file_origen = ruta0.Substring(ruta0.LastIndexOf('\\') + 1);
                string file_destino = ruta.Substring(ruta.LastIndexOf('\\') + 1);
                ParesRenombrado.Add(file_origen, file_destino);
            }

            return ruta;
        }

        /// <summary>
        /// Compares a file's bytes with cont. Different lengths return false without reading the
        /// file; otherwise every byte is compared. Exceptions from opening the file reach the
        /// caller.
        /// </summary>
        private static bool EsContFichIgual(string ruta, byte[] cont)
        {
            FileStream fs = File.OpenRead(ruta);
            if ((int)fs.Length != cont.Length)
            {
                fs.Close();
                return false;
            }

            byte[] b = new byte[fs.Length];

            fs.Read(b, 0, b.Length);
            fs.Close();

            for (int i = 0; i < b.Length; i++)
                if (b[i] != cont[i])
                    return false;

            return true;
        }

        /// <summary>
        /// Builds a full package from an in-memory buffer. The buffer is compressed into an ICF
        /// block, and GetCompressed appends the extras from rutaCarpetaExtras and the checksum.
        /// Returns null if either step fails.
        /// </summary>
        public static byte[] GetCompressedBufferAndImageList(byte[] bufIn, string rutaCarpetaExtras, List<string> allUsedImagefiles)
        {
            try
            {
                byte[] bytRegCompJuntos = ToICFCompressedFormat(bufIn);

                if (bytRegCompJuntos == null)
                    return null;

                return GetCompressed(bytRegCompJuntos, rutaCarpetaExtras, allUsedImagefiles);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - GetCompressedAndExtrasFolder - Exception : " + e.Message + " - Fichero en curso : " + ficheroEnCurso);
                return null;
            }
        }


        /// <summary>
        /// Works like the buffer overload but compresses a file from disk, so the stored
        /// uncompressed length is the file size.
        /// </summary>
        public static byte[] GetCompressedBufferAndImageList(string fileName, string rutaCarpetaExtras, List<string> allUsedImagefiles)
        {
            try
            {
                byte[] bytRegCompJuntos = ToICFCompressedFormat(fileName);

                if (bytRegCompJuntos == null)
                    return null;

                return GetCompressed(bytRegCompJuntos, rutaCarpetaExtras,allUsedImagefiles);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - GetCompressedAndExtrasFolder - Exception : " + e.Message + " - Fichero en curso : " + ficheroEnCurso);
                return null;
            }
        }

        /// <summary>
        /// Joins b1, the extras section and one trailing checksum byte. For example, a 1,016-byte
        /// b1 and 983 bytes of extras give 2,000 bytes, the last being the XOR of the first 1,999.
        /// GetStreamReaderFromNormalOrCompressedFile and DecompExtrasFolder take this layout apart.
        /// </summary>
        public static byte[] GetCompressed(byte[] b1, string rutaCarpetaExtras, List<string> allUsedImagefiles)
        {
            try
            {
                byte[] imagenes = ScanExtrasFolder(rutaCarpetaExtras, allUsedImagefiles);

                if (imagenes == null)
                    return null;

                byte[] mDest = new byte[b1.Length + imagenes.Length + 1];

                int df = 0;
                for (int i = 0; i < b1.Length; i++)
                    mDest[df++] = b1[i];

                for (int i = 0; i < imagenes.Length; i++)
                    mDest[df++] = imagenes[i];

                // The last slot is still 0 when the checksum is computed, and SimpleXORChecksum
                // leaves that slot out anyway.
                mDest[mDest.Length - 1] = SimpleXORChecksum(mDest);

                return mDest;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION, "Compressor - GetCompressedAndExtrasFolder - Exception : " + e.Message + " - Fichero en curso : " + ficheroEnCurso);
                return null;
            }
        }

        /// <summary>
        /// Recomputes the XOR over every byte except the last and compares it with the stored last
        /// byte. An empty buffer throws.
        /// </summary>
        public static bool IsChecksumOk(byte[] bufIn)
        {
            return bufIn[bufIn.Length - 1] == SimpleXORChecksum(bufIn);
        }
    }
}

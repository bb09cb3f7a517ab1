/*
 * Imports a CPT or CFP configuration into a profile's IED model. InsertaCPT reads the CPT binary
 * header and decompresses its payload, then passes it to ProcessUncompressedCFPData. That method
 * builds a DataImport, loads the SCL from the profile's ICD file when one exists, and asks
 * ReadDataFromSectionCFP whether the data holds a CFG_MINOLIO or a CFG_INTELLITOOL section.
 * Minolio data is written to a temporary .cfp file for the separate CFP importer. IntelliTool data
 * goes through ProcessCFPDataIntelliToolFormat, which extracts images and decompresses the
 * configuration stream for CargaConfigIntelliTool; that reads XML elements through
 * ProcessConfigChanges and a line-based change list through ProcessUpdates, after which image
 * names are substituted and the IED is imported. Static state shared across calls is the
 * ConjChksCompat array, the fileCFP parser (opened and closed around each search) and fixed
 * temporary folders and files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using System.Linq;
using System.Windows;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ResourceLibrary.GenericAppStatusInfo;

using Cymemex.Common.ICFDataManager.Interfaces;
using static Xceed.Wpf.Toolkit.MessageBox;

namespace CYMEMEX.ConfigTool.CFPImporter
{
    public class FileCPT
    {
        /// <summary>
        /// Static and shared by all imports: it starts empty and each InsertaCPT call replaces it
        /// with the integer list read from that file's header.
        /// </summary>
        static int[] ConjChksCompat = new int[] { };

        /// <summary>
        /// Imports a CPT file into its IDF profile.
        /// </summary>
        /// <param name="rutaCPT"></param>
        /// <returns></returns>
        public static bool InsertaCPT(string rutaCPT)
        {
            // Every failure below, including the bare exceptions thrown on a bad section marker,
            // ends in the catch block, which reports a generic import failure and returns false.
            try
            {
                FileStream f = File.Open(rutaCPT, FileMode.Open, FileAccess.Read);

                // leemos identificador
                string idfFilename = LeeStringDeFich(f, LeeEnteroDeFich(f));
                // The IDF name was read as a 4-byte length followed by that many single-byte
                // characters. When no IDF profile exists for it, the user sees a warning naming
                // the file with ".idf" appended, and the import stops before any data is read.
                if (!ProfilesFunctions.IsIDFFileForModel(idfFilename))
                {
                    f.Close();
                    // Show comes from the Xceed MessageBox through the static using, and is owned
                    // by the application's main window.
                    Show(Application.Current.MainWindow,
                        UITextLookupConverter.Traduccion("WarningIDFFileDoesntExists") + Constants.DoubleNewLineString + idfFilename + ".idf", "",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // A count followed by that many 4-byte integers; with n = 2 this consumes 12 bytes
                // after the count.
                int n = LeeEnteroDeFich(f);
                ConjChksCompat = new int[n];
                for (int i = 0; i < n; i++)
                    ConjChksCompat[i] = LeeEnteroDeFich(f);

                byte b;
                // seccion CMP	
                b = (byte)f.ReadByte();
                // The CMP section must start with 'C'. At end of stream ReadByte returns -1, which
                // becomes 255 when cast to byte and fails this check too.
                if (b != 'C')
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("CPT format incorrect - no CMP zone found"));
                    // An empty exception is used only to jump to the catch block, so the user sees
                    // the generic import failure after the developer message.
                    throw new Exception();
                }

                // leemos tamaño seccion cmp y la saltamos
                int size = LeeEnteroDeFich(f);
                // The CMP section is skipped by its stored size, relative to the current position,
                // so the next byte is the marker of the following section.
                f.Seek(size, SeekOrigin.Current);
                // This section must be marked 'Z' or 'I'; either marker leads to the same header
                // layout below.
                b = (byte)f.ReadByte();
                // b = 'Z' --> intelliTool
                // b = 'I' --> nuevo format
                if (b != 'Z' && b != 'I')
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("CPT format incorrect - no IntelliTool / ZivercomPlus zone found") +
                        " Val=" + b.ToString());
                    throw new Exception();
                }

                // cabecera
                int i1 = LeeEnteroDeFich(f);
                // The second integer is the total length of the block, including a 26-byte header.
                // For example, 1026 leaves 1000 bytes of compressed payload. A value below 26
                // gives a negative array size, and the resulting exception is caught below.
                int lCarsTruncTot = LeeEnteroDeFich(f); // longitud real
                byte[] CompTmpBuffer2 = new byte[lCarsTruncTot - 26];
                byte[] CabCompBuffer2 = new byte[26];
                // The 26 header bytes are read first so that the next read starts at the
                // compressed payload.
                f.Read(CabCompBuffer2, 0, CabCompBuffer2.Length);
                f.Read(CompTmpBuffer2, 0, lCarsTruncTot - 26);
                // The file is closed before decompression; from here on everything works on
                // in-memory buffers.
                f.Close();

                byte[] decompData = null;
                // UnzipBytes2Bytes fills decompData through the ref argument and reports failure
                // through its return value, which stops the import with a translated error.
                if (!CYMEMEXTools.UnzipBytes2Bytes(CompTmpBuffer2, lCarsTruncTot - 26, ref decompData))
                {
                    CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ErrorUncompressingData"));
                    return false;
                }

                // ProcessUncompressedCFPData replaces this through the ref argument with a
                // DataImport bound to the profile's IDF file.
                DataImport dataImported = null; // null because has to be created in the process
                // Process data in memory
                return ProcessUncompressedCFPData(decompData, idfFilename, ref dataImported, null);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ExceptionImportFailed"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - InsertaCPT - Exception : " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
        }


        /// <summary>
        /// Used for inserting into a profile 
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <param name="profile"></param>
        /// <param name="dataImport"></param>
        /// <param name="relSCL"></param>
        /// <returns></returns>
        public static bool InsertaCFP(string fileFullPath, string profile, ref DataImport dataImport, SCL relSCL)
        {
            // Unlike InsertaCPT, this path takes an already-chosen profile and an SCL from the
            // caller, and does not check the IDF name.
            try
            {
                FileStream f = File.Open(fileFullPath, FileMode.Open, FileAccess.Read);
                byte[] Zbuffer = null;
                // leemos buffer
                byte[] Buffer = new byte[f.Length];
                // The whole file is loaded into one buffer, which ReadDataFromSectionCFP searches
                // for a known section.
                f.Read(Buffer, 0, (int)f.Length);
                f.Close();

                // The caller's DataImport is replaced through the ref argument with a new one
                // bound to the profile's IDF file.
                dataImport = new DataImport(ProfilesFunctions.GetIDFFile(profile));
                // The source kind returned here is not examined. Whatever ReadDataFromSectionCFP
                // placed in Zbuffer goes to the IntelliTool processor, and no SyncCIDwithICFData
                // step follows, unlike the CPT path.
                ReadDataFromSectionCFP(Buffer, ref Zbuffer);
                return ProcessCFPDataIntelliToolFormat(Zbuffer, ref dataImport, relSCL);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - InsertaCFP - Exception : " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Process HMI images of model.
        /// </summary>
        /// <returns></returns>
        static bool ProcessImages(byte[] tmpBuffer, Dictionary<string, string> dictImageFilenamesUpdated, bool flgDataMasked)
        {
            string srcImgNamePng = "";
            // Extraction writes into the first folder and PNG conversion writes into the second.
            // Both are prepared through ReCreateDirectory and deleted on the successful path.
            CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.tmpDirSingleImages, true, true);
            CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.tmpDirSingleImages2, true, true);
            // recuperamos imagenes
            Cymemex.Common.ResourceLibrary.Compression.Compressor.DecompExtrasFolder(tmpBuffer, GlobalVariables.tmpDirSingleImages, flgDataMasked);

            // Each extracted image is converted or taken as is, then copied to the temporary image
            // directory, and the name it ends up with is compared to its original name.
            foreach (string UnFich in Directory.GetFiles(GlobalVariables.tmpDirSingleImages))
            {
                string xImgOriginalName = CYMEMEX_Path.ExtractFilenameFromFullPath(UnFich);
                // Unless the constant disables conversion, each image is converted to PNG. A null
                // result aborts the whole import with false, returning before the two folders are
                // deleted.
                if (!Constants.addImages2CPTFileWithNoConversion)
                {
                    srcImgNamePng = CYMEMEX_HMI_ImgMngr.ImagefileToPngfile(UnFich, GlobalVariables.tmpDirSingleImages2, false);
                    if (srcImgNamePng == null)
                    {
                        CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("Import - FATAL ERROR - Problem with image") + " " + UnFich);
                        return false;
                    }
                }
                else
                    srcImgNamePng = UnFich;

                // The copy may give the file a different name from the one stored in the model
                // data, so the name is taken from the copied file's path.
                string xImgRealName = CYMEMEX_Path.ExtractFilenameFromFullPath(CYMEMEX_Path.CopyImageFile2TempDir(srcImgNamePng));
                // Only changed names are recorded, and the first occurrence of an original name
                // wins. If logo.bmp is stored as logo.png, the pair logo.bmp→logo.png is recorded,
                // and that name is replaced in the HMI texts afterwards.
                if (!dictImageFilenamesUpdated.ContainsKey(xImgOriginalName) && xImgOriginalName != xImgRealName)
                    dictImageFilenamesUpdated.Add(xImgOriginalName, xImgRealName);
            }
            Directory.Delete(GlobalVariables.tmpDirSingleImages, true);
            Directory.Delete(GlobalVariables.tmpDirSingleImages2, true);
            return true;
        }

        /// <summary>
        /// Language independent.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        static bool ProcessUncompressedCFPData(byte[] data, string profile, ref DataImport dataImported, SCL linkedSCL)
        {
            // Filled by ReadDataFromSectionCFP with the data of the section it finds.
            byte[] tmpBuffer = null;
            SCL localSCL = null;

            try
            {
                string localSCLPath = "";
                string localCymemexNamespacePrefixSCL = null;

                // The ICD file, when present, supplies the SCL to sync with; the IDF file is the
                // profile that the data is imported into.
                string srcIDFFile = ProfilesFunctions.GetICDFile(profile);
                string destProfileIDFFile = ProfilesFunctions.GetIDFFile(profile);
                // InsertaCPT always passes null here, so the SCL is loaded from the profile. A
                // non-null SCL is only reported to developers and is then used as given.
                if (linkedSCL == null)
                {
                    // Without the profile's IDF file there is nothing to import into, so the
                    // import stops before any data is parsed.
                    if (!File.Exists(destProfileIDFFile))
                    {
                        CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("WarningIDFFileDoesntExists") + " <" + destProfileIDFFile + ">");
                        return false;
                    }
                    // we try to load the SCL attached to IDF if there's any
                    if (File.Exists(srcIDFFile))
                        localSCL = CIDLoader.LoadCID(srcIDFFile, ref localSCLPath, ref localCymemexNamespacePrefixSCL, true);
                    // Becomes null when the profile has no ICD file, so later steps run with no
                    // SCL to sync.
                    linkedSCL = localSCL;
                }
                else
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessUncompressedCFPData - linkedSCL should be allways null");

                // Built from the profile's IDF file; the ref argument hands it back to the caller
                // even if a later step fails.
                dataImported = new DataImport(ProfilesFunctions.GetIDFFile(profile));
                if (dataImported != null)
                {
                    // The namespace prefix comes from the CID load and stays null when no ICD file
                    // was loaded or an SCL was supplied by the caller.
                    dataImported.IED.CymemexNamespacePrefixSCL = localCymemexNamespacePrefixSCL;
                    // The IED is initialised from the locally loaded SCL, before any imported data
                    // is applied.
                    SyncIEDWithCID.InitializeCID(localSCL, dataImported.IED);
                }

                // IntelliTool data is loaded in memory and then synced with the SCL. Minolio data
                // is written to a temp .cfp file and goes through the separate CFP importer.
                switch (ReadDataFromSectionCFP(data, ref tmpBuffer))
                {
                    // The IED is synced back into the SCL even when processing returned false, and
                    // that result is what the caller receives.
                    case Constants.CPTFileSource.IntelliTool:
                        bool res = ProcessCFPDataIntelliToolFormat(tmpBuffer, ref dataImported, linkedSCL);
                        SyncIEDWithCID.SyncCIDwithICFData(dataImported.IED, linkedSCL);
                        return res;
                    case Constants.CPTFileSource.minolio:
                        {
                            // The whole uncompressed buffer, not just the section, is saved as
                            // <temp folder><profile>.cfp and handed to the CFP importer. This path
                            // returns true without examining that importer's outcome.
                            string pathTofile = GlobalVariables.LocalAppDataTempFolder + profile + ".cfp";
                            CYMEMEXFileMngr.SaveArrayOfBytes2File(data, 0, pathTofile);
                            ImportCFPclass.CFPImporter.ImportCFP(pathTofile, profile, localSCL, null, Constants.fileType.CFP_intelliTool, "Z", localCymemexNamespacePrefixSCL);
                            return true;
                        }
                    // A source of Other, meaning neither section was found or the read failed,
                    // ends the import with false.
                    default:
                        break;
                }
                return false;
            }
            catch (Exception e)
            {
                // Exceptions are reported to both the user and developers, then execution falls
                // through to return false.
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ExceptionImportFailed"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessUncompressedCFPData - Exception : " + e.Message + "\r\n" + e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Process CPT (model) data from INTELLITOOL FORMAT (OLD) ... using TMPBUFFER, not MEMORYSTREAM as the new format 
        /// </summary>
        /// <param name="tmpBuffer"></param>        
        /// <returns></returns>
        static bool ProcessCFPDataIntelliToolFormat(byte[] tmpBuffer, ref DataImport dataImported, SCL linkedSCL)
        {
            // This initial value is always overwritten by the switch, or the method returns before
            // it is used.
            bool flgDataMasked = true;
            try
            {
                // Only the Masked and Demasked classifications are handled; any other result stops
                // processing before images or data are touched.
                switch (Cymemex.Common.ResourceLibrary.Compression.Compressor.IsCompressedAndMasked(tmpBuffer))
                {
                    case Constants.CompressedMasked.Masked:
                        flgDataMasked = true; break;
                    case Constants.CompressedMasked.Demasked:
                        flgDataMasked = false; break;
                    default:
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessCFPDataIntelliToolFormat -unhandled option !!!");
                        return false;
                }

                // Maps each image's original name to the name it was stored under. ProcessImages
                // fills it, and the loop after loading reads it.
                Dictionary<string, string> dictImageFilenamesUpdated = new Dictionary<string, string>();

                //
                // Process images.
                //
                if (!ProcessImages(tmpBuffer, dictImageFilenamesUpdated, flgDataMasked)) // texto sustituido dependiente de imagenes
                    return false;

                //
                // Process data.
                //
                MemoryStream data = new MemoryStream();
                // The configuration is decompressed into the stream through the ref argument,
                // using the same masking flag as the images.
                if (!Cymemex.Common.ResourceLibrary.Compression.Compressor.DecompressICFToStream(tmpBuffer, flgDataMasked, ref data))
                    return false;

                // The stream is rewound so that reading starts at the mode byte written at its
                // beginning.
                data.Position = 0;
                // A false result is turned into an exception so that the catch block reports the
                // failure to the user as well.
                if (!CargaConfigIntelliTool(data, dataImported.IED))
                    throw new Exception("Failed to Load Intellitool config.");
                data.Close();

                //
                // Replace names of images
                //
                for (int i = 0; i < dictImageFilenamesUpdated.Count; i++)
                {
                    // The key is the name the loaded HMI data refers to; the value is the name of
                    // the image as stored in the temporary directory.
                    string xImgOriginalName = dictImageFilenamesUpdated.ElementAt(i).Key;
                    string xImgRealName = dictImageFilenamesUpdated.ElementAt(i).Value;
                    // Every matching text in the HMI attribute lists is rewritten, so the HMI
                    // points at the images as they were actually stored.
                    DataSource.BuscaListaAttribsYSubstTexto(dataImported.IED.HMI, xImgOriginalName, xImgRealName);
                }

                // The final import merges the loaded IED using the linked SCL, which may be null.
                // Only the Success option counts as success.
                if (dataImported.ImportIED(linkedSCL, false) == Constants.IEDLoadOptions.Success) return true;

                return false;

            }
            catch (Exception e)
            {

                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ExceptionImportFailed"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessCFPDataIntelliToolFormat - Exception : " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Reads the data section of a CFP buffer and tells which tool it comes from.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static Constants.CPTFileSource ReadDataFromSectionCFP(byte[] data, ref byte[] tmpBuffer)
        {
            // Stays Other unless one of the two sections is found.
            Constants.CPTFileSource cptFileSource = Constants.CPTFileSource.Other;
            try
            {
                // Minolio is checked first. When its section is not found, the parser is closed
                // and reopened on the same data so the IntelliTool search starts from the
                // beginning.
                fileCFP.Abre(data);  // We load the data... minolio files are maked with similar files to IntelliTool
                if (fileCFP.BuscaSeccion("CFG_MINOLIO"))
                {
                    // Minolio takes precedence: a buffer holding both sections is treated as
                    // Minolio.
                    cptFileSource = Constants.CPTFileSource.minolio;
                }
                else
                {
                    fileCFP.Cierra();
                    fileCFP.Abre(data);  // We load the data...  
                    if (fileCFP.BuscaSeccion("CFG_INTELLITOOL"))
                    {
                        cptFileSource = Constants.CPTFileSource.IntelliTool;
                    }
                    else
                    {
                        fileCFP.Cierra();
                        // The parser is closed and tmpBuffer is left as the caller passed it.
                        return Constants.CPTFileSource.Other;
                    }
                }

                // Reads the data of the section just found; the parser must still be open and
                // positioned by BuscaSeccion.
                tmpBuffer = fileCFP.LeeDatosEnHex();
                // Closing here leaves the shared parser ready for the next Abre call.
                fileCFP.Cierra();
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("ReadDataFromSectionCFP"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ReadDataFromSectionCFP - Excepction : " + e.Message + "\r\n" + e.StackTrace);
                // Any exception is reported and treated as an unknown source, so callers return
                // false.
                return Constants.CPTFileSource.Other;
            }
            return cptFileSource;
        }

        /// <summary>
        /// Drops the last '/'-separated level and appends '#'. "#LD0/LLN0/Mod#" becomes
        /// "#LD0/LLN0#", then "#LD0#", then "" because no '/' remains, which ends the caller's
        /// search.
        /// </summary>
        private static String ObtRutaQuitandoUltNivel(String Zp)
        {
            int pos = -1;
            pos = Zp.LastIndexOf('/');
            String lstResult = "";
            if (pos != -1)
                lstResult = Zp.Substring(0, pos) + "#";
            return lstResult;
        }

        /// <summary>
        /// Climbs from Zp one level at a time until the path resolves by id name in both trees,
        /// returning the first such path. It returns "" when the path is stripped to nothing
        /// without a match in both.
        /// </summary>
        private static String BuscaRutaAncestroExistenteDeRutaRelatEn2Sitios(String Zp, IICFElement Ref_a, IICFElement Ref_b)
        {
            IICFElement DataEnRef_a = null;
            IICFElement DataEnRef_b = null;
            String actualtestPath = Zp;
            while ((DataEnRef_a == null || DataEnRef_b == null) && actualtestPath.Length > 0)
            {
                DataEnRef_a = ZpathOperators.ZpathSingleFastFindByIdName(actualtestPath, Ref_a);
                DataEnRef_b = ZpathOperators.ZpathSingleFastFindByIdName(actualtestPath, Ref_b);
                if (DataEnRef_a == null || DataEnRef_b == null)
                    actualtestPath = ObtRutaQuitandoUltNivel(actualtestPath);

                // When the path resolves in both trees, it is returned without being shortened.
                if (DataEnRef_a != null && DataEnRef_b != null)
                {
                    return actualtestPath;
                }
            }
            return "";
        }

        private static bool CargaConfigIntelliTool(MemoryStream Ms, IED UnIED)
        {
            // One-byte buffer used only to step over the separator between the two blocks.
            byte[] arrayByteAux = new byte[1];
            try
            {
                // The stream is read from its start regardless of where the caller left it.
                Ms.Position = 0;
                Ms.Position = 0;
                // The first byte selects the layout; only mode 3 carries data that is applied.
                byte xvalueModeRead = (byte)Ms.ReadByte();
                switch (xvalueModeRead)
                {
                    // Mode 1 is only reported; the method still returns true, so callers carry on
                    // with an IED that has no changes applied.
                    case 1:
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - CargaConfigIntelliTool - unhandled option <" + xvalueModeRead.ToString() + ">");
                        break;
                    // Mode 3 layout: a 4-byte length, that many bytes of configuration elements,
                    // one separator byte, then the update block.
                    case 3:
                        int lTexto = LeeEnteroStream(Ms);
                        byte[] bTexto = new byte[lTexto];
                        Ms.Read(bTexto, 0, bTexto.Length);

                        // The element block is wrapped in its own stream, so the record loop in
                        // ProcessConfigChanges ends exactly at the block's end.
                        ProcessConfigChanges(new MemoryStream(bTexto), ref UnIED);

                        // Skips the single separator byte, so ProcessUpdates starts at the update
                        // block's length.
                        Ms.Read(arrayByteAux, 0, 1);
                        // The update result is not checked; a failed update block still lets the
                        // load report success.
                        ProcessUpdates(Ms, UnIED);
                        break;

                    default:
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - CargaConfigIntelliTool - unhandled option:  <" + xvalueModeRead.ToString() + ">");
                        break;
                }
                // True for any mode byte unless an exception was thrown; unknown modes are only
                // reported.
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - CargaConfigIntelliTool - Exception: <" + e.Message + ">");
                return false;
            }
        }

        private static bool CargaConfigEnIED(MemoryStream Ms, IED IED_idf)
        {
            // Zp holds the path being processed so that error messages can name it.
            String Zp = "";
            String ZpParent = "";
            // Progress is counted across both loops against one total, so the bar runs from 0 to
            // 100 once.
            float progreso = 0, total = 0;
            String notDataRefsList = "";
            List<IICFElement> lstCidIoPLCPreloaded = new List<IICFElement>();
            try
            {
                // The stream must hold a serialized IED. Its elements are merged into IED_idf by
                // matching relative paths.
                XmlSerializer serializer = new XmlSerializer(typeof(IED));
                IED IED_BaseCIDSource = (IED)serializer.Deserialize(Ms);
                IED_BaseCIDSource.Parent = IED_idf.Parent;  // evita problemas ICD file not found 
                // The deserialized tree gets hierarchy and stereotype models set before the ZPath
                // queries below run on it.
                DataOperators.SetHierarchy(IED_BaseCIDSource);
                DataOperators.SetStereotypeModels(IED_BaseCIDSource);
                // Elements are split by their userdata flag. The two groups are merged
                // differently: non-user data only updates values and order, while user data is
                // copied whole.
                IEnumerable<IICFElement> lstFecDataUnit_UserData = ZpathOperators.ZPathEvaluate("#./descendant::[@userdata='true']#", IED_BaseCIDSource);
                IEnumerable<IICFElement> lstFecDataUnit_Data = ZpathOperators.ZPathEvaluate("#./descendant::[@userdata='false']#", IED_BaseCIDSource);

                int i = 0;

                // For example, 30 user elements and 70 other elements give a total of 100, and
                // each processed element adds 1% to the progress bar.
                total = lstFecDataUnit_UserData.Count() + lstFecDataUnit_Data.Count();
                while (i < lstFecDataUnit_Data.Count())
                {
                    try
                    {
                        // The element's path relative to the IED node is used to find its
                        // counterpart in both trees.
                        Zp = ZpathOperators.ZpathObtRutaRelativaDespuesNodo(lstFecDataUnit_Data.ElementAt(i), "IED");
                        IICFElement xDataUnit2Update = ZpathOperators.ZpathSingleFastFindByIdName(Zp, IED_idf);
                        IICFElement xFaceElementMemory = ZpathOperators.ZpathSingleFastFindByIdName(Zp, IED_BaseCIDSource);
                        // An element missing from the profile is added under its parent when that
                        // parent exists there; otherwise it is passed over here.
                        if (xDataUnit2Update == null && xFaceElementMemory != null)
                        {
                            ZpParent = ZpathOperators.ZpathObtRutaRelativaDespuesNodo(xFaceElementMemory.Parent, "IED");
                            IICFElement xDataUnitParentLevelUP = ZpathOperators.ZpathSingleFastFindByIdName(ZpParent, IED_idf);
                            var xItemCIDDataOrig = lstFecDataUnit_Data.ElementAt(i);
                            var strType = ((DataUnit)xItemCIDDataOrig).Stereotype;
                            if (xDataUnitParentLevelUP != null)
                            {
                                try // If there´s missing DOI in the ICD (DataTypeTemplates) olria file to allow virgin LN0~LLN0 CommInit
                                {
                                    // AddExternalChild attaches the source element under the
                                    // profile's parent; a failure is written to the console and
                                    // the loop continues.
                                    DataOperators.AddExternalChild(xDataUnitParentLevelUP, xItemCIDDataOrig);
                                }
                                catch (Exception e)
                                {
                                    CentralConsoleAndErrorManager.ToConsole("\r\nCPT - CargaConfigEnIED - FAILED TO ADD to parent (false)" + Zp);
                                }
                            }
                        }

                        // For elements present in both trees, only an Attrib's value and any
                        // element's order are taken from the imported data.
                        if (xDataUnit2Update != null && xFaceElementMemory != null)
                        {
                            // Modifica el atributo para los elementos no preloaded en cid         
                            if (xDataUnit2Update.GetType() == typeof(Attrib))
                            {
                                Attrib updatableElem = (Attrib)xDataUnit2Update;
                                Attrib updatingElem = (Attrib)xFaceElementMemory;
                                if (updatableElem._value != updatingElem._value)
                                {
                                    updatableElem._value = updatingElem._value;
                                }
                            }
                            if (((DataUnit)xDataUnit2Update)._order != ((DataUnit)xFaceElementMemory)._order)
                            {
                                ((DataUnit)xDataUnit2Update)._order = ((DataUnit)xFaceElementMemory)._order;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception affects only this element; it is reported with its path and
                        // the loop moves on.
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nCPT - CargaConfigEnIED - Excep userdata=false" + ex.Message + " Path:" + Zp);
                    }
                    i++;
                    // progreso is incremented before the division, so the last element gives
                    // exactly 100%. If total is 0, neither loop runs.
                    GenericAppStatusInfo.Instance.ProgressBarPercentage = (int)((progreso = progreso + 1) / total * 100);
                }

                // The second pass handles user data, after all non-user data has been merged.
                i = 0;
                while (i < lstFecDataUnit_UserData.Count())
                {
                    Zp = ZpathOperators.ZpathObtRutaRelativaDespuesNodo(lstFecDataUnit_UserData.ElementAt(i), "IED");
                    IICFElement xDataUnit2Update = ZpathOperators.ZpathSingleFastFindByIdName(Zp, IED_idf);
                    // An existing element gets all fields for its type copied from the imported
                    // element, keeping its own Parent in the profile tree.
                    if (xDataUnit2Update != null)
                    {
                        DataUnit xFaceElementMemory = (DataUnit)lstFecDataUnit_UserData.ElementAt(i);
                        try
                        {
                            DataOperators.CopyFieldsForTypePreserveTargetParent(xDataUnit2Update.GetType(), xFaceElementMemory, xDataUnit2Update);
                        }
                        catch (Exception e)
                        {
                            CentralConsoleAndErrorManager.ToConsole("\r\nCPT - CargaConfigEnIED - FAILED Updating" + Zp);
                        }
                    }
                    else
                    {
                        // For a missing element, its parent's path is looked up in the profile
                        // tree.
                        ZpParent = ZpathOperators.ZpathObtRutaRelativaDespuesNodo(lstFecDataUnit_UserData.ElementAt(i).Parent, "IED");
                        IICFElement xDataUnitParentLevelUP = ZpathOperators.ZpathSingleFastFindByIdName(ZpParent, IED_idf);
                        IICFElement xFaceElementMemory = lstFecDataUnit_UserData.ElementAt(i);
                        var strType = ((DataUnit)xFaceElementMemory).Stereotype;
                        if (xDataUnitParentLevelUP != null)
                        {
                            try
                            {
                                // The imported element is attached under the profile's parent; a
                                // failure is written to the console only.
                                DataOperators.AddExternalChild(xDataUnitParentLevelUP, xFaceElementMemory);
                            }
                            catch (Exception e)
                            {
                                CentralConsoleAndErrorManager.ToConsole("\r\nCPT - CargaConfigEnIED - FAILED TO ADD to parent (TRUE)" + Zp);
                            }
                        }
                        else
                        {
                            //Hay que implementar que anida en la raiz no importa cual es el contexto
                            String Ref_fallida = BuscaRutaAncestroExistenteDeRutaRelatEn2Sitios(ZpParent, IED_idf, IED_BaseCIDSource);
                            // A common ancestor was found. Its fields are copied from the imported
                            // tree, and i is stepped back so that the same element is tried again.
                            // For example, if "#LD0/GGIO1/Ind1#" is missing and "#LD0/GGIO1#"
                            // exists in both trees, GGIO1 is updated and the element is retried.
                            if (Ref_fallida.Length > 0)
                            {
                                IICFElement xDataUnitLvlUp = ZpathOperators.ZPathEvaluateGetFirst(Ref_fallida, IED_idf);
                                IICFElement xFaceElementMemoryLvlUp = ZpathOperators.ZPathEvaluateGetFirst(Ref_fallida, IED_BaseCIDSource);
                                DataOperators.CopyFieldsForTypePreserveTargetParent(xDataUnitLvlUp.GetType(), xFaceElementMemoryLvlUp, xDataUnitLvlUp);
                                i = i - 1;  // Try again once updated parent
                            }
                            else
                                notDataRefsList += "\r\n(Add userdata=true) " + Zp;
                        }
                    }
                    i++;
                    GenericAppStatusInfo.Instance.ProgressBarPercentage = (int)((progreso = progreso + 1) / total * 100);
                }
                // The warning is raised once, listing every unplaced path, and does not make the
                // load fail.
                if (notDataRefsList.Length > 0)
                {
                    CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("Importing nodes not found in IDF profile") + " : " + notDataRefsList);
                }

                // Logic programs are replaced wholesale by the imported ones rather than merged.
                IED_idf.ProgrammableLogic.Programs = IED_BaseCIDSource.ProgrammableLogic.Programs;

                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - CargaConfigEnIED - Exception : " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Applies the configuration elements stored in the stream to the IED.
        /// </summary>
        private static bool ProcessConfigChanges(MemoryStream Ms, ref IED UnIED)
        {
            // Counts the records read; it does not affect processing.
            int cont = 0;
            //---------------------------------------------------------
            string tmpstrZpath = null;
            // Each record is a length-prefixed ZPath string followed by a length-prefixed XML
            // fragment, and records run to the end of the stream.
            while (Ms.Position < Ms.Length)
            {
                cont++;
                GetStringBySizeFromMS(Ms, ref tmpstrZpath);
                // The ZPath names the element that the fragment attaches to; null means it was not
                // found in this IED.
                DataUnit tmpReferencedUnit = DataOperators.GetReferencedElement(tmpstrZpath, UnIED, false, true);

                DataUnit UnitAReferencia = null;
                try
                {
                    string tmpstrDataUnit = null;
                    // Read inside the try block, so a bad fragment leaves UnitAReferencia null and
                    // the record is skipped.
                    GetStringBySizeFromMS(Ms, ref tmpstrDataUnit);
                    //---------------------------------------------------------                    
                    // Once decompressed, no more needed to use Nodule DataSource!!! as we dealing with xml in string			                  
                    string completeXmlInfo = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + tmpstrDataUnit;
                    // The XML declaration is prepended before UTF-8 encoding, so the serializer
                    // gets a complete document.
                    using (MemoryStream xMemStream = new MemoryStream(Encoding.UTF8.GetBytes(completeXmlInfo)))
                    {
                        // The raw fragment, without the declaration, is what GetDataUnit inspects
                        // to choose the type.
                        UnitAReferencia = GetDataUnit(xMemStream, tmpstrDataUnit);
                    }
                    //---------------------------------------------------------
                }
                catch (Exception e)
                {
                    // Only developers are told; the loop goes on with the next record.
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - ProcessConfigChanges - Exception : " + e.Message + "\r\n" + e.StackTrace);
                }
                // When both are found, three kinds replace sections of the IED that owns the
                // referenced element. Any other kind is appended as a child of the referenced
                // element.
                if (tmpReferencedUnit != null && UnitAReferencia != null)
                {
                    if (tmpReferencedUnit != null)
                    {
                        // This cast assumes the referenced element's Parent is the IED.
                        if (UnitAReferencia is ProgrammableLogic)
                            ((IED)tmpReferencedUnit.Parent).ProgrammableLogic = UnitAReferencia as ProgrammableLogic;
                        else if (UnitAReferencia is UserDOIS)
                            ((IED)tmpReferencedUnit.Parent).IEC61850Config.UserDOIs = UnitAReferencia as UserDOIS;
                        else if (UnitAReferencia is MappingSettings)
                            ((IED)tmpReferencedUnit.Parent).IEC61850Config.MappingSettings = UnitAReferencia as MappingSettings;
                        else
                        {


                            // Parent is set before the add, so the new child is linked to the
                            // element it is added to.
                            UnitAReferencia.Parent = tmpReferencedUnit;

                            // Use invoke add method to update the ObservableCollection
                            new ObservableCollectionMethodHandler(tmpReferencedUnit, UnitAReferencia.GetType()).InvokeAdd(UnitAReferencia);

                        }
                    }
                    else
                        CentralConsoleAndErrorManager.ToConsole("ProcessConfig: parent is not DataUnit <" + tmpReferencedUnit.GetType().ToString() + ">");
                }

                // With no referenced element, the three special kinds are applied to UnIED
                // directly. For ProgrammableLogic only its Programs are taken, whereas above the
                // whole object is replaced.
                if (tmpReferencedUnit == null && UnitAReferencia != null)
                {
                    if (UnitAReferencia is ProgrammableLogic)
                        UnIED.ProgrammableLogic.Programs = (UnitAReferencia as ProgrammableLogic).Programs;
                    else if (UnitAReferencia is UserDOIS)
                        UnIED.IEC61850Config.UserDOIs = UnitAReferencia as UserDOIS;
                    else if (UnitAReferencia is MappingSettings)
                        UnIED.IEC61850Config.MappingSettings = UnitAReferencia as MappingSettings;
                    else
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - ProcessConfigChanges - element not found for <" + tmpstrZpath + ">");
                }

            }

            // Hierarchy and stereotype models are refreshed once after all records, covering every
            // element added or replaced above.
            DataOperators.SetHierarchy(UnIED);
            DataOperators.SetStereotypeModels(UnIED);
            return true;
        }

        /// <summary>
        /// Reads a 4-byte length and then that many bytes as a string, returning the length. A
        /// length of 5 consumes 9 bytes in total.
        /// </summary>
        private static int GetStringBySizeFromMS(MemoryStream memoryStream, ref string strVal)
        {
            int tmpstritestructlength = LeeEnteroStream(memoryStream);
            byte[] tmpStrByteArray = new byte[tmpstritestructlength];
            memoryStream.Read(tmpStrByteArray, 0, tmpstritestructlength);
            strVal = CYMEMEXConverters.ConvertFromBytes2String(tmpStrByteArray);
            return tmpstritestructlength;
        }

        /// <summary>
        /// Function to retrieve model defined information depending on the string value
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="valueDataUnit"></param>
        /// <returns></returns>
        private static DataUnit GetDataUnit(MemoryStream memoryStream, string valueDataUnit)
        {
            // The type is chosen by a prefix match on the fragment's leading tag, so any tag that
            // begins with one of these names takes that branch.
            if (valueDataUnit.StartsWith("<RsGroup"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RsGroup));
                return (RsGroup)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<ReferenceGroup"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ReferenceGroup));
                return (ReferenceGroup)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<SVG"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SVG));
                return (SVG)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<Item"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Item));
                return (Item)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<ProgrammableLogic"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ProgrammableLogic));
                return (ProgrammableLogic)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<Programs"))
            {
                // A bare Programs element is wrapped in a new ProgrammableLogic, so callers handle
                // it through their ProgrammableLogic branches.
                XmlSerializer serializer = new XmlSerializer(typeof(Programs));
                ProgrammableLogic prLog = new ProgrammableLogic();
                prLog.Programs = (Programs)serializer.Deserialize(memoryStream);
                return prLog;
            }
            else if (valueDataUnit.StartsWith("<ComplexAttrib"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ComplexAttrib));
                return (ComplexAttrib)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<UserDOIS"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserDOIS));
                return (UserDOIS)serializer.Deserialize(memoryStream);
            }
            else if (valueDataUnit.StartsWith("<MappingSettings"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MappingSettings));
                return (MappingSettings)serializer.Deserialize(memoryStream);
            }

            // An unknown tag gives null, which makes ProcessConfigChanges skip the record.
            CentralConsoleAndErrorManager.ToConsole("ProcessConfig: unhandled type <" + valueDataUnit + ">");
            return null;
        }

        /// <summary>
        /// Drops the last '.'-separated segment and appends '%' before resolving. "LD0.GGIO1.Ind1"
        /// becomes "LD0.GGIO1%", and a reference with no dot becomes "%".
        /// </summary>
        private static DataUnit GetParentFromReference(string duRef, IED UnIED)
        {
            String sRef = "";
            String[] arrayTmp = duRef.Split('.').ToArray();
            for (int i = 0; i < arrayTmp.Count() - 1; i++)
            {
                sRef += arrayTmp[i];
                if (i < arrayTmp.Count() - 2) sRef += ".";
            }
            sRef += "%";
            return DataOperators.GetReferencedElement(sRef, UnIED, false, true);

        }

        private static bool ProcessUpdates(MemoryStream Ms, IED UnIED)
        {
            try
            {
                // A fixed temporary file name, deleted before writing and again after reading.
                String filename = GlobalVariables.LocalAppDataTempFolder + "importData.txt";
                // Block layout: a 4-byte length, one skipped byte, then that many bytes of text
                // lines.
                int iNumLineas = LeeEnteroStream(Ms);
                Ms.ReadByte();
                byte[] lineasComprimidas = new byte[iNumLineas];
                Ms.Read(lineasComprimidas, 0, iNumLineas);
                    // nuevo updateformat
                    if (File.Exists(filename)) File.Delete(filename);
                    // The bytes go through a file so that File.ReadLines can split them into
                    // lines.
                    CYMEMEXFileMngr.SaveArrayOfBytes2File(lineasComprimidas, 0, filename);
                    List<elemUpdated> updtElm = new List<elemUpdated>();
                    List<string> lstStrData = new List<string>();
                    foreach (string line in File.ReadLines(filename))
                        lstStrData.Add(line);
                    File.Delete(filename);
                    // Lines are read in groups of three: a change code in the first character
                    // (with an optional attribute name from the third character on), a ZPath and a
                    // value. With 7 lines, ind takes the values 2 and 5, giving two updates, and
                    // the seventh line is ignored.
                    for (int ind = 2; ind < lstStrData.Count; ind = ind + 3)
                    {
                        elemUpdated elem = new elemUpdated(lstStrData[ind - 2][0], lstStrData[ind - 1], lstStrData[ind]);
                        if (lstStrData[ind - 2].Length > 2)
                            elem.xmlAttribName = lstStrData[ind - 2].Substring(2);// start of string == catched order
                        updtElm.Add(elem);
                    }
                    for (int ind = 0; ind < updtElm.Count; ind++)
                    {
                        switch (updtElm[ind].change)
                        {
                            // A value change applies only to Attrib elements. NUL characters are
                            // stripped from the value.
                            case changed.valuechanged:
                                {
                                    DataUnit actual = DataOperators.GetReferencedElement(updtElm[ind].localZPath, UnIED, false, true);
                                    if (actual != null && actual is Attrib)
                                    {
                                        if (actual is Attrib)
                                            ((Attrib)actual)._value = updtElm[ind].value.Replace("\0", "");
                                    }
                                    break;
                                }
                            // A value that does not parse as an integer leaves the element's order
                            // unchanged.
                            case changed.order:
                                {
                                    DataUnit actual = DataOperators.GetReferencedElement(updtElm[ind].localZPath, UnIED, false, true);
                                    if (actual != null)
                                    {
                                        int tmpOrder = -1;
                                        if (int.TryParse(updtElm[ind].value, out tmpOrder))
                                            actual.Order = tmpOrder;
                                    }
                                    break;
                                }
                            // NUL characters are stripped before storing the SCL path.
                            case changed.sclpath:
                                {
                                    DataUnit actual = DataOperators.GetReferencedElement(updtElm[ind].localZPath, UnIED, false, true);
                                    if (actual != null)
                                    {
                                        actual._sclpath = updtElm[ind].value.Replace("\0", "");
                                    }
                                    break;
                                }
                            // This case looks the element up by id name rather than by reference,
                            // and does nothing when it is missing or no attribute name was given.
                            case changed.xmlattrib:
                                {
                                    DataUnit du = (DataUnit)ZpathOperators.ZpathSingleFastFindByIdName(updtElm[ind].localZPath, UnIED);
                                    if (du != null)
                                    {
                                        string ats = updtElm[ind].xmlAttribName;
                                        if (string.IsNullOrEmpty(ats)) break;
                                        if (updtElm[ind].value != null)
                                            ExtMethodsForDataunit.ChangeAttributeValue(du, ats, updtElm[ind].value.ToString().Replace("\0", ""));
                                        else
                                            ExtMethodsForDataunit.ChangeAttributeValue(du, ats, "");
                                    }
                                    break;
                                }
                            // Unknown change codes are reported to developers, and the remaining
                            // updates still run.
                            default:
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - LoadChanges - unhandled value: <" + updtElm[ind].change.ToString() + ">");
                                break;
                        }
                    }
                // True once every update has been attempted; only an exception makes this method
                // return false.
                return true;
            }
            catch (Exception e)
            {

                CentralConsoleAndErrorManager.ThrowErrorDeveloper("fileCPT - LoadChanges - Exception: <" + e.Message + ">");
                return false;
            }
        }


        #region ASCII CYMEMEX convertion and math operations

        /// <summary>
        /// Reads 4 bytes as an Int32 in BitConverter's machine byte order, returning 0 if the read
        /// throws.
        /// </summary>
        private static int LeeEnteroDeFich(FileStream f)
        {
            try
            {
                byte[] b = new byte[4];
                f.Read(b, 0, 4);
                return System.BitConverter.ToInt32(b, 0);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ModelsDataSource - LeeEnteroDeFich - Exception : " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Each byte becomes the char with the same numeric code, with no text decoding. A negative
        /// length throws and gives "".
        /// </summary>
        private static String LeeStringDeFich(FileStream f, int NumCars)
        {
            try
            {
                String s = "";
                byte[] b = new byte[NumCars];
                f.Read(b, 0, NumCars);
                foreach (byte chr in b) s += ((char)chr).ToString();
                return s;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ModelsDataSource - LeeStringDeFich - Exception : " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Same 4-byte integer read as LeeEnteroDeFich, applied to a MemoryStream.
        /// </summary>
        private static int LeeEnteroStream(MemoryStream Ms)
        {
            try
            {
                byte[] b = new byte[4];
                Ms.Read(b, 0, 4);
                return System.BitConverter.ToInt32(b, 0);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ModelsDataSource - LeeEnteroStream - Exception : " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Skips carriage-return bytes (13), then expects ESC (27) followed by '%'. It returns the
        /// text from that '%' through the closing '%' inclusive. For example, bytes 13, 27, '%',
        /// 'A', 'B', '%' give "%AB%"; any other start gives "".
        /// </summary>
        private static String ReadReferenceFromMs(MemoryStream Ms)
        {
            String strSourceOfReferences = "";
            try
            {
                char c;
                do
                {
                    c = (char)Ms.ReadByte();
                }
                while (c == (char)13);

                if (c == (char)27)
                {
                    char c2 = (char)Ms.ReadByte();
                    if (c2 == '%')
                    {
                        strSourceOfReferences += c2.ToString();
                        c2 = (char)Ms.ReadByte();
                        while (c2 != '%' && Ms.Position < Ms.Length)
                        {
                            strSourceOfReferences += c2.ToString();
                            c2 = (char)Ms.ReadByte();
                        }
                        strSourceOfReferences += c2.ToString();
                    }
                }
            }
            catch { }
            return strSourceOfReferences;
        }
        /// <summary>
        /// Collects characters up to the next ESC byte, then steps back one position, so that ESC
        /// is the next byte for ReadReferenceFromMs. For example, "12" followed by ESC returns "12"
        /// and leaves ESC unread.
        /// </summary>
        private static String ReadValueToNextSepFromMs(MemoryStream Ms)
        {
            String strSourceOfReferences = "";
            try
            {
                char c = (char)Ms.ReadByte();
                while (c != (char)27 && Ms.Position < Ms.Length)
                {
                    strSourceOfReferences += c.ToString();
                    c = (char)Ms.ReadByte();
                }
            }
            catch
            {
                return strSourceOfReferences;
            }
            Ms.Position = Ms.Position - 1;
            return strSourceOfReferences;
        }

        /// <summary>
        /// Accepts a fixed set of attribute names. Two of them, _referable and _showEdit, are
        /// accepted only with a non-empty value.
        /// </summary>
        private static bool TestProcessOfXMLAttribute(string name, string val)
        {
            // CID 
            if (name == "ValueCorrectionEnabled") return true;
            else if (name == "_canBeUSedInLogic") return true;

            else if (name == "_desc") return true;
            else if (name == "_enabled") return true; 
            else if (name == "_fc") return true;

            else if (name == "_name") return true;


            else if (name == "_order") return true;
            else if (name == "_refAttribToShow") return true;
            else if (name == "_reftype") return true;
            else if (name == "_relatedElement") return true;
            else if (name == "_sclconv") return true;
            else if (name == "_sclordenum") return true;
            else if (name == "_sclpath") return true;

            else if (name == "_showinwindow") return true;
            else if (name == "_stereotype") return true;
            else if (name == "_tooltip") return true;
            else if (name == "_use") return true;
            else if (name == "_userdata") return true;
            else if (name == "_valKind") return true;
            else if (name == "referencedElement") return true;   // added to avoid the rebinding at all costs

            else if (name == "_scope") return true; // DATAATTRIB


            // new behaviour
            else if (name == "_referable")
            {
                // An empty _referable value is rejected, while the names listed above are accepted
                // whatever their value.
                if (val.Length > 0) return true;
                else return false;
            }
            else if (name == "_showEdit")
            {// esta variable siempre viene con valor nulo al guardar un CPT 
                if (val.Length > 0) return true;
                else return false;
            }
            // Any name not listed is rejected.
            return false;
        }

        #endregion
    }
}

using System;
using System.IO;
using System.Xml.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Compression;

namespace Cymemex.Common.ICFDataManager.Data_Loader
{
    /// <summary>
    /// Loads configuration files (ICF, plain XML or in the compressed ICF container) into the open configuration,
    /// and keeps the name of the configuration's file and the ICF structure catalogue.
    /// </summary>
    public static class ICF_Data
    {
        /// <summary>Name of the ICF structure catalogue, in the program folder.</summary>
        public const string StructureFileName = "ICF_structure.xml";

        private static XDocument structureFileXDoc;

        /// <summary>Properties of the open configuration.</summary>
        public static ICFProperties props = new ICFProperties();

        public class ICFProperties
        {
            /// <summary>Full name of the file the open configuration was read from ("" when none).</summary>
            public string ProjectFileName { get; set; } = string.Empty;
        }

        /// <summary>
        /// The ICF structure catalogue (ICF_struct root, one Element per model type with its key, module and visual
        /// type), read from the program folder the first time it is asked for. Null when the file is missing.
        /// </summary>
        public static XDocument StructureFileXDoc
        {
            get
            {
                if (structureFileXDoc == null)
                {
                    string path = Constants.RutaBase + StructureFileName;
                    if (File.Exists(path))
                    {
                        structureFileXDoc = XDocument.Load(path);
                    }
                }
                return structureFileXDoc;
            }
        }

        /// <summary>
        /// Reads a configuration file, plain or compressed, as XML. With withExtras, the images of a compressed file are
        /// extracted to the configuration's temporary folder (renamed ones are listed in Compressor.ParesRenombrado),
        /// as an import into the open configuration needs. Null when the file can't be read.
        /// </summary>
        public static XDocument LoadICFXDocument(string fileName, bool withExtras = false)
        {
            using (StreamReader reader = Compressor.GetStreamReaderFromNormalOrCompressedFile(fileName, withExtras, GlobalVariables.IToolConfigTempFolderPath))
            {
                if (reader == null)
                {
                    return null;
                }
                return XDocument.Load(reader);
            }
        }

        /// <summary>Loads the file fileName of the folder filePath as the open configuration.</summary>
        public static bool LoadFileFromPath(string filePath, string fileName)
        {
            if (!string.IsNullOrEmpty(filePath) && !filePath.EndsWith(@"\") && !filePath.EndsWith("/"))
            {
                filePath += @"\";
            }
            return LoadFileFromPath(filePath + fileName);
        }

        /// <summary>
        /// Loads a configuration file as the open configuration (DataSource.ICF), replacing the one open. Its images
        /// go to the configuration's temporary images folder: extracted from a compressed file, copied from the
        /// "images" folder beside a plain one. A file that needs a newer version of the tool is refused.
        /// </summary>
        public static bool LoadFileFromPath(string fullFileName)
        {
            try
            {
                if (!File.Exists(fullFileName))
                {
                    CentralConsoleAndErrorManager.ThrowError("File not found: " + fullFileName);
                    return false;
                }

                DataSource.ResetICFModel();

                XDocument document;
                using (StreamReader reader = Compressor.GetStreamReaderFromNormalOrCompressedFile(fullFileName, true, GlobalVariables.IToolConfigTempFolderPath))
                {
                    if (reader == null)
                    {
                        return false;
                    }
                    document = XDocument.Load(reader);
                }

                if (!Compressor.IsStreamReaderOnCompressed)
                {
                    CYMEMEXFileMngr.CopyDirectoryContent2Directory(CYMEMEX_Path.ExtractPathFromFullPath(fullFileName) + "\\images", GlobalVariables.IToolTempImagesFolderPath);
                }

                if (document.Root == null || !DataSource.CompareVersions(document))
                {
                    return false;
                }

                XElement icfNode = document.Root;
                DataSource.InitializeICF(ref icfNode);
                if (DataSource.ICF == null)
                {
                    return false;
                }

                props.ProjectFileName = fullFileName;
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ICF_Data - LoadFileFromPath - Exception : " + e.Message);
                return false;
            }
        }
    }
}

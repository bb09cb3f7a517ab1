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
    /// An open configuration file (ICF, plain or compressed) read for its content, as DataSource.GetExternalICFFromFile
    /// does. An external file (one whose data is inserted from outside the open configuration) gets its images in the
    /// external temporary folder, emptied first; otherwise they go to the open configuration's temporary folder.
    /// </summary>
    public class ICFFileHandler : IDisposable
    {
        public ICFFileHandler(string filePath, bool external = true)
        {
            FilePath = filePath;
            string extrasFolder;
            if (external)
            {
                extrasFolder = GlobalVariables.IToolExternalConfigTempFolderPath;
                ConfigImagesTempPath = GlobalVariables.IToolExternalTempImagesFolderPath;
                CYMEMEXFileMngr.ReCreateDirectory(extrasFolder, false);
                CYMEMEXFileMngr.ReCreateDirectory(ConfigImagesTempPath, false);
            }
            else
            {
                extrasFolder = GlobalVariables.IToolConfigTempFolderPath;
                ConfigImagesTempPath = GlobalVariables.IToolTempImagesFolderPath;
            }
            StreamReader = Compressor.GetStreamReaderFromNormalOrCompressedFile(filePath, true, extrasFolder);
        }

        public string FilePath { get; }

        /// <summary>Folder the file's images are put in.</summary>
        public string ConfigImagesTempPath { get; }

        /// <summary>The file's XML text; null when the file couldn't be read.</summary>
        public StreamReader StreamReader { get; private set; }

        /// <summary>
        /// Whether the file is a configuration this tool can open: readable XML with an ICF root, made by a version of
        /// the tool not newer than this one. The reader is put back at the start.
        /// </summary>
        public bool Validate()
        {
            if (StreamReader == null)
            {
                return false;
            }
            try
            {
                XDocument document = XDocument.Load(StreamReader);
                return document.Root != null && document.Root.Name.LocalName == "ICF" && DataSource.CompareVersions(document);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ICFFileHandler - Validate - " + FilePath + " : " + e.Message);
                return false;
            }
            finally
            {
                Rewind();
            }
        }

        private void Rewind()
        {
            if (StreamReader != null && StreamReader.BaseStream.CanSeek)
            {
                StreamReader.DiscardBufferedData();
                StreamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            }
        }

        public void Dispose()
        {
            StreamReader?.Dispose();
            StreamReader = null;
        }
    }
}

/*
 * Produces the local configuration file that an IED transfer needs and records in the file view
 * model where that file lands. Generate picks the one export format matching the file's build
 * format and protocol, then branches on the format name. For CID and TCF it writes the file
 * directly and returns the save result. For CPT, CFG, LRBAC and DPF it publishes an
 * ExportConfigEvent through CallExportEvent, and the waitEvent output tells the caller whether
 * that export is pending. CopyFileToConfigPath handles user-selected files instead: it hashes them
 * when required and builds their full remote paths.
 */
using System;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using CommsManager.ViewModels;
using Cymemex.Common.ICFDataManager.Operators;
using System.IO;
using ConfigToolCommons;
using Cymemex.Common.ResourceLibrary;
using Microsoft.Practices.Prism.Events;

namespace CommsManager
{
    static class ConfigGenerator
    {
        /// <summary>
        /// Read once when the class is first used; every per-format output folder below is built as
        /// a subfolder of this path.
        /// </summary>
        public static readonly string PathToConfig = GlobalVariables.IToolCommsConfigTempFolderPath;


        /// <summary>
        /// Returns false for an unrecognised format name or for any exception, including a failed
        /// format lookup. Otherwise it returns the save result for CID/TCF, or true once the export
        /// has been handed off.
        /// </summary>
        public static bool Generate(IED ied, string protocolID, TXFileVM file, out bool waitEvent, string suffixID)
        {
            bool buildFromRestriction = false;

            waitEvent = true;
            string localPath = String.Empty;
            try
            {
                // Single throws when no format, or more than one, has this name and lists
                // protocolID among its config modes; the catch below turns either case into false.
                _Format format1 = ied.Header.SupportedExportFormats.Formats.Single(f => f.Name == file.BuildFormat && f.IedConfigMode.Any(confM => confM == protocolID) 
       ); // Buscar el formato a generar
                _Format format = format1;
                if (format.Formats != null)
                {
                    // A nested format carrying a template also counts as something to build, even
                    // when the parent format has no template of its own.
                    buildFromRestriction = format.Formats.Any(it => !string.IsNullOrEmpty(it.Template));
                }
                // waitEvent stays true only if there is a template somewhere. For example, a
                // format with an empty Template and no templated sub-formats sets waitEvent to
                // false, so the caller does not wait for an export.
                if (string.IsNullOrEmpty(format.Template) && !buildFromRestriction)
                {
                    waitEvent = false;
                }

                switch (format.Name)
                {
                    case "CID":
                        file.CIDName = file.CIDName ?? DataOperators.GetIEDName_FromIED(ied);
                        localPath = PathToConfig + "\\CID\\";
                        localPath.ReCreateDirectory();
                        // Example: CIDName "IED1", IsSuffix true and suffixID "_2" give
                        // PathToConfig\CID\IED1_2.CID. A CIDName that is already set is kept
                        // rather than replaced by the IED name.
                        file.LocalFilePath = !file.IsSuffix ? localPath + file.CIDName + ".CID" : localPath + file.CIDName + suffixID + ".CID";
                        // CID skips the final return true and reports the outcome of the
                        // synchronous save instead.
                        return GlobalCommands.SaveIED2CIDFile(ied, file.LocalFilePath, false);
                    case "CPT":
                        localPath = PathToConfig + "\\CPT\\";
                        localPath.ReCreateDirectory();
                        file.LocalFilePath = localPath + DataOperators.GetIEDName_FromIED(ied) + ".CPT";
                        CallExportEvent(ied, file.LocalFilePath, format);
                        break;
                    case "CFG":
                        localPath = PathToConfig + "\\CFG\\";
                        localPath.ReCreateDirectory();
                        // For CFG the stored path is only the folder, with no file name; the
                        // export subscriber receives that folder as its destination.
                        file.LocalFilePath = localPath;
                        CallExportEvent(ied, file.LocalFilePath, format);
                        break;
                    case "LRBAC":
                    case "DPF":
                        // The global flag is set before publishing, and ParamsBuild names both the
                        // folder and the TypeInfo. Example: ParamsBuild "DPF" for an IED named
                        // "IED1" gives PathToConfig\DPF\IED1_DPF.xml.
                        GlobalVariables.SendBufferXMLData = true;
                        localPath = PathToConfig + "\\" + file.ParamsBuild + "\\";
                        localPath.ReCreateDirectory();
                        file.LocalFilePath = !file.IsSuffix ? localPath + DataOperators.GetIEDName_FromIED(ied) + "_" + format.Name + ".xml" : localPath + DataOperators.GetIEDName_FromIED(ied) + "_" + format.Name + suffixID + ".xml";
                        CallExportEvent(ied, file.LocalFilePath, format, file.ParamsBuild);
                        break;
                    case "ST":
                        localPath = PathToConfig + "\\ST\\";
                        localPath.ReCreateDirectory();
                        file.LocalFilePath = !file.IsSuffix ? localPath + DataOperators.GetIEDName_FromIED(ied) + "_ST.xml" : localPath + DataOperators.GetIEDName_FromIED(ied) + "_ST" + suffixID + ".xml";
                        fileSet.CreateFileSet(ied, file.LocalFilePath);
                        break;
                    case "TCF":
                        localPath = PathToConfig + "\\TCF\\";
                        localPath.ReCreateDirectory();
                        file.LocalFilePath = !file.IsSuffix ? localPath + DataOperators.GetIEDName_FromIED(ied) + ".tcf" : localPath + DataOperators.GetIEDName_FromIED(ied) + suffixID + ".tcf";
                        return GlobalCommands.SaveIED2TCFFile(ied, file.LocalFilePath, false);
                    default:
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }




        /// <summary>
        /// Writes no file despite its name. It only checks that the selected file exists,
        /// optionally computes its 32-bit checksum, and derives RemotePath. It returns false when
        /// the file is missing or anything throws.
        /// </summary>
        public static bool CopyFileToConfigPath(TXFileVM file, out string localPath)
        {
            localPath = String.Empty;
            try
            {
                // The out value is the selected path even when the method then returns false.
                localPath = file.FileNameSelected;
                if (File.Exists(file.FileNameSelected))
                {
                    string fileName = Path.GetFileName(file.FileNameSelected);
                    byte[] bufferFile = Cymemex.Common.Infrastructure.Services.FileUtils.File2ByteArray(file.FileNameSelected);

                    if (file.IsMustbeCheck)
                    {
                        file.fileHash32 = Checksum32.CalculateHash(bufferFile, (UInt32)bufferFile.Length);
                    }
                    // Each backup folder gets the file name appended. For example,
                    // RemotePathBackup ["/cfg", "/bak"] with selected file C:\a\x.bin yields
                    // ["/cfg/x.bin", "/bak/x.bin"].
                    file.RemotePath = file.RemotePathBackup.Select(s => s = s + "/" + fileName).ToArray();

                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Packs the format name, destination, IED and template into an ExportInfo with the result
        /// window turned off. It then publishes the ExportInfo on the module's event aggregator, so
        /// the export happens in whichever subscriber handles ExportConfigEvent.
        /// </summary>
        static private void CallExportEvent(IED ied, string localPath, _Format format, string buildParams = null)
        {
            ExportInfo exportInfo = new ExportInfo();
            exportInfo.FormatoExport = format.Name;
            exportInfo.RutaDest = localPath;
            exportInfo.UnIED = ied;
            exportInfo.Template = format.Template;
            exportInfo.ShowResultWindow = false;
            if (buildParams != null)
            {
                // TypeInfo is left at its default unless build parameters are passed, which only
                // the LRBAC/DPF branch does.
                exportInfo.TypeInfo = buildParams;
            }

            CommsManagerModule.EventAggregator.GetEvent<ExportConfigEvent>().Publish(exportInfo);
        }
    }



}

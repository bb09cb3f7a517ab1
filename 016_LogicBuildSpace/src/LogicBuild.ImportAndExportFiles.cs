/*
 * Runs the build-action list (ListaAction) in several modes. It imports data from cfg, csv, cod,
 * ini, xml or bin files into the model, runs a template over the model and writes one file per
 * action, exports CFG-format bytes, and exports to CID or CFP. Each build loop visits the actions
 * in order and skips any whose executeIf does not evaluate to "true". For each action it clears
 * FlujoBytesTrabajo and calls ProcessElements, passing 0 for import and template runs and 1 for
 * CFG export. Per-action log text is gathered in BloqueInfosGlobal and written out through
 * SacaLogTxt and CierraLogs when the loop ends. CID export loads a template CID, checks its model
 * against IED_compilandose, embeds zipped configuration buffers and a log map in private nodes,
 * and saves it back to the same path. Two static helpers store CRCs of serialized SCL parts as
 * children of the chkCIDAtt attribute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;

using ICSharpCode.SharpZipLib.Zip;

using ProgrammableLogicModule;

using Microsoft.Practices.Prism.Modularity;

using Cymemex.Common.Infrastructure.Services.Compression;
using static Cymemex.Common.Infrastructure.Services.TextOperators;
using parString = Cymemex.Common.Infrastructure.Services.TextOperators.parString;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.XMLLibrary;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        #region Métodos
        // Métodos

        private bool ImportaDatosDe_Fichero(string NomFich, string NombrePerfil, DataImport dataToImport)
        {
            // Imports data for every build action into dataImport. Returns true only when all
            // actions finish, and false when Abortar is set after an action or when an exception
            // is caught. Abortar is reset first so that an abort from an earlier run cannot stop
            // this one.
            Abortar = false;
            bool res = false;
            string rutafich = string.Empty;
            string typeFile = string.Empty;

            try
            {
                // With no DataImport given, one is built from the IDF file of profile NombrePerfil
                // and IED_compilandose is taken from it. A caller-supplied instance is used as it
                // is, and IED_compilandose is left unchanged.
                if (dataToImport == null)
                {
                    string IDFFile = ProfilesFunctions.GetIDFFile(NombrePerfil);
                    dataImport = new DataImport(IDFFile, null, null);

                    IED_compilandose = dataImport.IED;
                }
                else
                {
                    dataImport = dataToImport;
                }

                // TypeFile becomes the Id of the import's DataUnit, or stays empty when there is
                // none.
                if (dataImport.DataUnit != null)
                    typeFile = (dataImport.DataUnit as DataUnit).Id;

                this.TypeFile = typeFile;

                ClearLogFile();

                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper(" ------- Inicio importación configuración ... ");
                SacaLogTxt("\r\n   IntelliTool - Build - Log )");
                SacaLogTxt("\r\n=============================================");

                // Per-build buffers and warning lists are reset so that nothing from a previous
                // build leaks into this log or output. Bloques is pre-sized to
                // ParesBlockCode.Count.
                FlujoBytesSalida.Clear();
                Bloques = new List<List<byte>>(ParesBlockCode.Count);
                BloqueInfosGlobal.Clear();
                ListaAvisosUsuario.Clear();

                // A NomFich with no extension is treated as the output folder. For example,
                // "C:\out" gives RutaSalidaCFG "C:\out" and an empty FileSalidaCFG, while
                // "C:\out\a.cfg" gives "C:\out" and "a.cfg".
                if (string.IsNullOrEmpty(Path.GetExtension(NomFich)))
                {
                    RutaSalidaCFG = NomFich;
                    FileSalidaCFG = string.Empty;
                }
                else
                {
                    RutaSalidaCFG = Path.GetDirectoryName(NomFich);
                    FileSalidaCFG = System.IO.Path.GetFileName(NomFich);
                }

                // Output-view messages are suppressed during the import and switched back on in
                // finally.
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.showInOutputView = false;
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.FileLogsEnable = true;

                // The bar has five more steps than there are actions. With three actions
                // PasosTotalesBarra is 8, and this loop moves PasoActualBarra to 3.
                PasosTotalesBarra = ListaAction.Count + 5;
                float PasoBarra = 0;

                for (int i = 0; i < ListaAction.Count; i++)
                {
                    buildAction action = ListaAction[i];

                    // An action runs action.times times. A value of 0 or less skips the body
                    // entirely, but the progress step below is still taken.
                    for (int times = 1; times <= action.times; times++)
                    {

                        // Each repetition opens a new entry in BloqueInfosGlobal, and all entries
                        // are written to the log in finally.
                        BloqueInfosGlobal.Add(String.Empty);

                        PrintLogLastBlock("\r\n###################################################################");

                        if (action.logDesc.Length > 0)
                        {
                            PrintLogLastBlock("\r\nDescription: " + action.logDesc);
                        }

                        PrintLogLastBlock("\r\nFileName: \"" + action.fileName + "\"");

                        Detail = action.fileName;
                        UpdateStatusBar(action.fileName, NOCHANGE);
                        RutaDesc = action.logDesc;

                        // An empty executeIf means the action runs. Otherwise it runs only when
                        // ObtValor returns exactly "true", so a result of "True" or "1" skips it.
                        string executable = "true";
                        if (action.executeIf.Length > 0)
                        {
                            executable =ObtValor(action.executeIf, 0, false);
                        }

                        if (executable.Equals("true"))
                        {
                            FlujoBytesTrabajo.Clear();
                            // A named file is read from the output folder joined with a backslash.
                            // An empty fileName reads NomFich itself.
                            if (action.fileName.Length > 0)
                            {
                                rutafich = RutaSalidaCFG + "\\" + action.fileName;
                            }
                            else
                            {
                                rutafich = NomFich;
                            }

                            // The fileType picks the reader. A fileType that matches no case opens
                            // nothing and processes no elements, and only the block length is
                            // logged.
                            if (!string.IsNullOrEmpty(action.fileType))
                            {
                                // Miramos si el fichero tiene q abrirse, y en caso de q no coincidan los parámetros miramos el load mandatory.
                                switch (action.fileType)
                                {
                                    case "cfg":
                                    case "csv":
                                        // cfg and csv share the fileCFG reader, and reading
                                        // parameters can be adjusted after the file is opened.
                                        res = fileCFG.Abre(rutafich);
                                        if (!string.IsNullOrEmpty(action.fileParams))
                                        {
                                            // Miramos los parámetros y actualizamos los valores en cfgReadingParams.
                                            List<List<parString>> ListaListasVars = action.fileParams.ObtListasParamLlaves();
                                            // Only the first parameter list is used. Only keys
                                            // already present in cfgReadingParams are overwritten,
                                            // and unknown keys are ignored.
                                            if ((ListaListasVars.Count > 0) && (ListaListasVars[0].Count > 0))
                                                foreach (parString param in ListaListasVars[0])
                                                    if (fileCFG.cfgReadingParams.ContainsKey (param.a))
                                                        fileCFG.cfgReadingParams[param.a] = param.b;
                                        }

                                        // DoProcessElement receives the open result so that it can
                                        // handle a missing file itself, and it throws if the
                                        // elements fail to process.
                                        DoProcessElement(action, res);

                                        fileCFG.Cierra();
                                        break;
                                    case "cod":
                                        res = fileCOD.Abre(rutafich);

                                        DoProcessElement(action, res);

                                        fileCOD.Cierra();
                                        break;
                                    case "ini":
                                        res = fileINI.Abre(rutafich);

                                        DoProcessElement(action, res);

                                        fileINI.Cierra();
                                        break;
                                    case "xml":
                                        res=fileXML.Abre(rutafich);

                                        DoProcessElement(action, res);
                                        break;
                                    case "bin":
                                        // Binary files use OpenRead and Close instead of Abre and
                                        // Cierra.
                                        res=fileBin.OpenRead(rutafich);

                                        DoProcessElement(action, res);

                                        fileBin.Close();
                                        break;
                                }
                            }
                            else
                            {
                                // Without a fileType, the elements are processed with no file
                                // open. A failure throws an exception without a message, which the
                                // catch below reports.
                                if (!ProcessElements(action.Elements, 0))
                                {
                                    throw new System.Exception();
                                }
                            }
                            // The logged length is only that of this repetition's bytes, because
                            // FlujoBytesTrabajo is cleared before each run.
                            PrintLogLastBlock("\r\nBlock length: " + FlujoBytesTrabajo.Count);
                        }
                        else
                        {
                            PrintLogLastBlock("\r\nNot executed");
                        }

                    }
                    // Progress advances once per action, not once per repetition.
                    PasoBarra++;
                    PasoActualBarra = PasoBarra;

                    // Abortar is set by DoProcessElement when a mandatory file cannot be opened.
                    // It is checked only after all repetitions of the action, and finally still
                    // runs on this return.
                    if (Abortar)
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception message and stack trace are logged against the current build
                // element's line. The generic InternalError warning is added only if no more
                // specific user warning, such as the ValidateFail one from DoProcessElement, is
                // already listed.
                AñadeAListaAvisosDeveloper("ERROR - Build - Excepcion : " + ex.Message + Constants.NewLineLineFeedString + ex.StackTrace, ERROR, CurrentBuildElement.Linea);

                if (!string.IsNullOrEmpty(fileCFG.NombreFich))
                    fileCFG.Cierra();

                if (!string.IsNullOrEmpty(fileINI.NombreFich))
                    fileINI.Cierra();

                if (ListaAvisosUsuario.Count == 0)
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InternalError"), "ERROR");

                return false;
            }
            finally
            {
                // Runs on every exit path and closes each reader that still holds a file name.
                if (!string.IsNullOrEmpty(fileCFG.NombreFich))
                    fileCFG.Cierra();

                if (!string.IsNullOrEmpty(fileINI.NombreFich))
                    fileINI.Cierra();

                if (!string.IsNullOrEmpty(fileBin.NombreFich))
                    fileBin.Close();

                // The output view is restored, and DataOperators constraints, triggers and
                // reference checks are switched on no matter what they were before the call.
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.showInOutputView = true;
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.FileLogsEnable = true;

                /////////////// Activamos el chequeo ///////////////
                DataOperators.ConstraintsEnabled = true;
                DataOperators.TriggersEnabled = true;
                DataOperators.CheckValidReferenceEnabled = true;

                // The collected log blocks are flushed in order, then the logs are closed.
                for (int i = 0; i < BloqueInfosGlobal.Count; i++)
                {
                    SacaLogTxt(BloqueInfosGlobal[i]);
                }
                CierraLogs();
            }
        }

        private void DoProcessElement(buildAction action, bool openFileResult)
        {
            // When the file did not open and the action's mandatory flag is exactly "true", the
            // user is warned and the whole import is aborted. A non-mandatory missing file is
            // skipped silently, and either way no elements are processed.
            int line = -1;
            
            if (!openFileResult)
            {
                if ((action.mandatory != null) && (action.mandatory.Equals("true")))
                {
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ErrorMsgFileNotFound")+" "+action.fileName, "ERROR");
                    Abortar = true;
                }
                return;
            }

            if (!ProcessElements(action.Elements, 0))
            {
                // Only cfg and csv readers can report a line number, so other types fall back to
                // -1 and get a message without a line.
                switch (action.fileType)
                {
                    case "csv":
                    case "cfg":
                        line = fileCFG.ObtNumLinea();
                        break;
                    default:
                        line = -1;
                        break;
                }
                if (line > -1)
                {
                    // The user warning is added before throwing, so the caller's catch sees a
                    // non-empty ListaAvisosUsuario and does not add InternalError.
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ValidateFail") + " : " + action.fileName + ". " + UITextLookupConverter.Traduccion("Line") + ": " + fileCFG.ObtNumLinea (), "ERROR");
                    throw new System.Exception ("Error in file " + action.fileName + ". Line: " + fileCFG.ObtNumLinea() );
                }
                else
                {
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ValidateFail") + " : " + action.fileName + ". ", "ERROR");
                    throw new System.Exception("Error in file " + action.fileName + ". ");
                }
            }
        }

        /// <summary>
        /// Runs each action once against pdataImport, ignoring action.times. Each action's working
        /// bytes are saved under RutaSalidaCFG when it has a fileName. RutaSalidaCFG is not set
        /// here, so it keeps whatever value this instance already holds.
        /// </summary>
        private bool ProcesaPlantillaCFP(DataImport pdataImport)
        {
            try
            {
                this.dataImport = pdataImport;

                ///////////////// Desactivamos el chequeo /////////////
                DataOperators.ConstraintsEnabled = false;

                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper(" ------- Inicio acceso SQL ... ");
                SacaLogTxt("\r\n   IntelliTool - Build - Log - (SQL)");
                SacaLogTxt("\r\n=============================================");

                Bloques = new List<List<byte>>(ParesBlockCode.Count);

                PasosTotalesBarra = ListaAction.Count + 5;
                float PasoBarra = 0;

                for (int i = 0; i < ListaAction.Count; i++)
                {
                    buildAction action = ListaAction[i];

                    BloqueInfosGlobal.Add(String.Empty);

                    PrintLogLastBlock("\r\n###################################################################");

                    if (action.logDesc.Length > 0)
                    {
                        PrintLogLastBlock("\r\nDescription: " + action.logDesc);
                    }

                    PrintLogLastBlock("\r\nFileName: \"" + action.fileName + "\"");

                    RutaDesc = action.logDesc;
                    // Detail shows the description here, whereas the file import shows the file
                    // name.
                    Detail = RutaDesc;

                    string executable = "true";
                    if (action.executeIf.Length > 0)
                    {
                        // Elements and executeIf are evaluated with mode 0, the same as in the
                        // file import.
                        executable = ObtValor(action.executeIf, 0, false);
                    }

                    if (executable.Equals("true"))
                    {
                        FlujoBytesTrabajo.Clear();
                        // A processing failure throws, so the catch re-enables constraints,
                        // flushes the log and returns false.
                        if (!ProcessElements(action.Elements, 0))
                        {
                            throw new System.Exception();
                        }

                        // An action with an empty fileName is processed and its length logged, but
                        // nothing is saved.
                        if (action.fileName.Length > 0)
                        {
                            GuardaListBytes(FlujoBytesTrabajo, RutaSalidaCFG, action.fileName);
                        }
                        PrintLogLastBlock("\r\nBlock length: " + FlujoBytesTrabajo.Count);
                    }
                    else
                    {
                        PrintLogLastBlock("\r\nNot executed");
                    }

                    PasoBarra++;
                    PasoActualBarra = PasoBarra;
                }


                // The log is flushed and closed here on success, and the catch repeats this on
                // failure.
                for (int i = 0; i < BloqueInfosGlobal.Count; i++)
                {
                    SacaLogTxt(BloqueInfosGlobal[i]);
                }
                CierraLogs();

                ///////////////// Activamos el chequeo /////////////
                DataOperators.ConstraintsEnabled = true;

                return true;
            }
            catch (Exception ex)
            {
                ///////////////// Activamos el chequeo /////////////
                DataOperators.ConstraintsEnabled = true;

                AñadeAListaAvisosDeveloper("ERROR - Build - Excepcion : " + ex.Message + Constants.NewLineLineFeedString + ex.StackTrace, ERROR, CurrentBuildElement.Linea);

                for (int i = 0; i < BloqueInfosGlobal.Count; i++)
                {
                    SacaLogTxt(BloqueInfosGlobal[i]);
                }
                CierraLogs();

                return false;
            }
        }


        private static string CalculateAndSaveChkCommunication(SCL refSCL, IED IED_Actual)
        {
            // Serializes the ConnectedAP whose iedName matches the first IED of IED_Actual's
            // related SCL. If several match, the last one wins, and if none match the CRC is taken
            // over an empty string.
            string strChecksumCID = string.Empty;

            foreach (tConnectedAP cAP in refSCL.Communication.SubNetwork.SelectMany(sub=>sub.ConnectedAP).Where (cAP=>cAP.iedName == IED_Actual.RelatedSCL.IED[0].name))
            {
                strChecksumCID = Xml_CYMEMEX_Extensions.SerializeObjectToString<tConnectedAP>(cAP);
            }
            

            ushort crc = 0;
            crc = Checksum.OperacionCRC (strChecksumCID);

            IICFElement itemChkCIDAtt = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCIDAtt']#", IED_Actual);
            IICFElement itemInfo0 = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']#", IED_Actual);

            DataUnit comparticionModelo = null;

            // A non-zero CRC is written into the CommParams child of chkCIDAtt under Info group 0,
            // and a tchkCIDAtt unit is created there if it is missing. A zero CRC only resets an
            // existing attribute and creates nothing. For example, CRC 0x1A2B is stored and
            // returned as "6699".
            if (crc != 0)
            {
                if (itemChkCIDAtt == null)
                {
                    DataUnit addedElemData = DataOperators.AddDataUnit(itemInfo0 as DataUnit, "tchkCIDAtt", null, null);
                    if (addedElemData == null)
                    {
                        return "";
                    }
                    // SingleOrDefault throws if more than one child is named CommParams after
                    // trimming.
                    comparticionModelo = addedElemData.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "CommParams");
                }
                else
                {
                    comparticionModelo = itemChkCIDAtt.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "CommParams");
                }
                // The check requires exactly Attrib, so a subclass also returns "" without storing
                // anything.
                if (comparticionModelo.GetType() != typeof(Attrib))
                {
                    return "";
                }
                (comparticionModelo as Attrib).Value = crc;
            }
            else if (itemInfo0 != null && itemChkCIDAtt != null)
            {
                comparticionModelo = itemChkCIDAtt.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "CommParams");
                if (comparticionModelo != null)
                {
                    (comparticionModelo as Attrib).Value = 0;
                }
            }

            return crc.ToString();
        }

        /// <summary>
        /// Uses the same scheme as CalculateAndSaveChkCommunication, but the CRC is taken over the
        /// whole serialized tIED and stored in the CIDWithoutPrivate child of the same chkCIDAtt
        /// attribute. Returns the CRC as a decimal string, or "" when the unit cannot be added or
        /// the child is not an Attrib.
        /// </summary>
        private static string CalculateIEDChecksumCIDWithoutPrivate(tIED SCL_IED, IED IED_Actual)
        {
            DataUnit comparticionModelo = null;

            // Calculamos el checksum del SCL_IED completo (osea, sin eliminación del Private...)
            string nodo_a_comprobar = Xml_CYMEMEX_Extensions.SerializeObjectToString<tIED>(SCL_IED);
 
            ushort crc = 0;
            crc = Checksum.OperacionCRC (nodo_a_comprobar);

            IICFElement itemChkCIDWithoutPrivateAtt = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCIDAtt']#", IED_Actual);
            IICFElement itemInfo0 = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']#", IED_Actual);

            if (crc != 0)
            {
                if (itemChkCIDWithoutPrivateAtt==null)
                {

                    DataUnit addedElemData = DataOperators.AddDataUnit(itemInfo0 as DataUnit, "tchkCIDAtt", null, null);
                    if (addedElemData == null)
                    {
                        return "";
                    }
                    comparticionModelo = addedElemData.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "CIDWithoutPrivate");
                }
                else
                {
                    comparticionModelo = itemChkCIDWithoutPrivateAtt.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "CIDWithoutPrivate");
                }
                // The check requires exactly Attrib, so a subclass also returns "" and leaves the
                // value untouched.
                if (comparticionModelo.GetType() != typeof(Attrib))
                {
                    return "";
                }
                (comparticionModelo as Attrib).Value = crc;
            }
            else if (itemInfo0 != null && itemChkCIDWithoutPrivateAtt != null)
            {
                comparticionModelo = itemChkCIDWithoutPrivateAtt.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "CIDWithoutPrivate");
                if (comparticionModelo != null)
                {
                    (comparticionModelo as Attrib).Value = 0;
                }
            }


            return crc.ToString();
        }

        private bool ExportToCID(string nomFich, string format)
        {
            // nomFich is both the template that is read and the file written at the end. plantilla
            // and IED_Prefix are filled by LoadCID through ref.
            byte[] BytesCMP = new byte[0];
            byte[] BytesCPT = new byte[0];
            string plantilla = string.Empty;
            string IED_Prefix = IED_compilandose.CymemexNamespacePrefixSCL;

            SCL Template_SCL_Model;
            try
            {
                // Cargamos el CID de plantilla y cambiamos el checksum CID completo:
                Template_SCL_Model = CIDLoader.LoadCID(nomFich, ref plantilla, ref IED_Prefix, true);

                // We save a new CID, so create the SCL elements...
                if (format == EXPORTTOFICH_IID || format == EXPORTTOFICH_ICD)
                {
                    // IID and ICD exports first run IIDMaker on the loaded model, and a failure
                    // there stops the export.
                    if (!IIDMaker.MakeIID(Template_SCL_Model, null))
                        return false;
                }

                // Comprobación de que el modelo coincide con el CID.
                string valorModelo = CIDOperators.GetModel(Template_SCL_Model);
                // The model check ignores case and surrounding spaces, so " ABC " matches "abc". A
                // mismatch is reported and returns false without saving.
                if (string.Compare(this.IED_compilandose.ModelType.ToLower().Trim(), valorModelo.ToLower().Trim()) != 0)
                {
                    Cymemex.Common.CentralError.CentralConsoleAndErrorManager.AddError(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Error, Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorDetails.Model, "ExportToCID: wrong types <"+this.IED_compilandose.ModelType+"> and <"+valorModelo+">", null);

                    return false;
                }

            }
            catch (Exception)
            {
                // Any exception while loading, building the IID or reading the model returns
                // false, and nothing is written.
                return false;
            }


            string ChecksumCID = "";
            // The namespace prefix returned by the loader is stored on the IED so that the save
            // below uses it.
            this.IED_compilandose.CymemexNamespacePrefixSCL = IED_Prefix;

            // Comprobamos si el equipo está certificado:
            if (this.IED_compilandose.Header.SupportedExportFormats.Formats.Any(fr => fr.Name == "CPT" || fr.Name == "CMP"))
            {
                // Exportamos CFP y CMP, y actualizamos el mapa de Log con el CID relacionado leído...
                if (ExportToCmpAndCFPBuffers(ref BytesCMP, ref BytesCPT, ref ChecksumCID))
                {
                    // The CPT buffer is zipped with maximum compression as a single entry named
                    // temp_1.dat, and the zipped length is what the size check tests.
                    Stream scheduleXmlStream = new MemoryStream();
                    MemoryStream Compressed = new MemoryStream(BytesCPT);

                    Compressed.Position = 0; scheduleXmlStream.SetLength(0);

                    // Path.GetFileName leaves "temp_1.dat" as it is, so any stale file of that
                    // name in the working directory is deleted before zipping.
                    string fileToZip = @".\" + Path.GetFileName("temp_1.dat");
                    if (File.Exists(fileToZip))
                    {
                        File.Delete(fileToZip);
                    }

                    ZipFunctions.ZipStream(Compressed, scheduleXmlStream, "temp_1.dat", CompressionOption.Maximum);
                    ZipFunctions.ClearTimeAndDate(scheduleXmlStream);

                    // An oversize result warns the user and stops the export before anything is
                    // saved.
                    if (!CheckConfigurationSize(BytesCMP, scheduleXmlStream,  this.IED_compilandose))
                        return false;

                    using (MemoryStream LogTXTMap = new MemoryStream())
                    {
                        LogTXTMap.SetLength(0);
                        using (BinaryWriter BW_LogBinMap = new BinaryWriter(LogTXTMap, System.Text.Encoding.ASCII))
                        {
                            // The log map is written into memory, and the stream position is then
                            // reset so that SetDataInCYMEMEXPrivateNodes reads it from the start.
                            BW_LogBinMap.Seek(0, SeekOrigin.Begin);
                            if (LogMap.CreateLogMap(BW_LogBinMap, IED_compilandose, diccos))
                            {
                                // Actualizamos los valores...
                                BW_LogBinMap.BaseStream.Position = 0;
                                if (CIDOperators.SetDataInCYMEMEXPrivateNodes(Template_SCL_Model, plantilla, BytesCMP, scheduleXmlStream, BW_LogBinMap.BaseStream, IED_compilandose))
                                {
                                    BW_LogBinMap.Dispose();
                                    return CIDLoader.SaveCID2File(Template_SCL_Model, nomFich, plantilla, this.IED_compilandose.CymemexNamespacePrefixSCL, false);
                                }

                            }
                        }
                    }

                }
                // In the CPT/CMP branch, any failed step ends here with false and the file is not
                // saved.
                return false;
            }

            return CIDLoader.SaveCID2File(Template_SCL_Model, nomFich, plantilla, this.IED_compilandose.CymemexNamespacePrefixSCL, false);
        }

        private static bool CheckConfigurationSize(byte[] DatosCMP, Stream zippedCFP, IED IED_compilandose)
        {
            // A limit that cannot be found in the device features stays at 0 and is not checked.
            int maxSize = 0, maxCFPSize = 0;
            string maximunConfigSize = "%$.Features.ConfigLimits.ConfigZipMaxSize%";
            string maximunCFPSize = "%$.Features.ConfigLimits.LogicLimits.MaxSize%";

            DataUnit referencedUnit = DataOperators.GetReferencedElement(maximunConfigSize, IED_compilandose, false, true);
            if (referencedUnit != null)
            {
                // The attribute value is converted with Convert.ToInt32, so a non-numeric value
                // throws.
                maxSize = Convert.ToInt32((referencedUnit as Attrib).Value);
            }

            referencedUnit = DataOperators.GetReferencedElement(maximunCFPSize, IED_compilandose, false, true);
            if (referencedUnit != null)
            {
                maxCFPSize = Convert.ToInt32((referencedUnit as Attrib).Value);

            }
            if (maxCFPSize > 0 && DatosCMP.Length > maxCFPSize)
            {
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ConfigTooBig") + ". " + UITextLookupConverter.Traduccion("MaximumBinarySize") + ": " + maxCFPSize + ". " + UITextLookupConverter.Traduccion("ConfigBinarySize") + ": " + DatosCMP.Length, "WARNING");
                return false;
            }
            if (maxSize > 0 && zippedCFP.Length > maxSize)
            {
                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ConfigTooBig") + ". " + UITextLookupConverter.Traduccion("MaximumConfigSize") + ": " + maxSize + ". " + UITextLookupConverter.Traduccion("ConfigSize") + ": " + zippedCFP.Length, "WARNING");
                return false;
            }

            return true;
        }

        private bool ExportCFP(string nomFich)
        {
            string plantilla = "";
            byte[] BytesCMP = new byte[0];
            byte[] BytesCPT = new byte[0];

            // Builds the CMP and CPT buffers and writes them to nomFich through GeneraYGuardaCPT.
            // The third ref result is not used afterwards.
            if (ExportToCmpAndCFPBuffers (ref BytesCMP, ref BytesCPT, ref plantilla))
            {
                if (!GeneraYGuardaCPT(IED_compilandose, BytesCMP, BytesCPT, nomFich))
                {
                    return false;
                }

                return true;
            }

            return false;
        }


        private bool SacaBytesPara_CFG(string NomFich, bool singleFile, string typeFile)
        {
            try
            {
                // Exports each action with mode 1. An action with a file name gets its own file
                // under RutaSalidaCFG, while one without has its bytes appended to
                // FlujoBytesSalida, which is written to NomFich at the end when singleFile is set.
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper(" ------- Inicio exportación formato CFG ... ");
                SacaLogTxt("\r\n   IntelliTool - Build - Log - (CFG)");
                SacaLogTxt("\r\n=============================================");

                FlujoBytesSalida.Clear();

                // In single-file mode the target is deleted first, so the file only exists
                // afterwards if some action contributed bytes.
                if (singleFile && File.Exists(NomFich))
                    File.Delete(NomFich);

                Bloques = new List<List<byte>>(ParesBlockCode.Count);
                BloqueInfosGlobal.Clear();
                ListaAvisosUsuario.Clear();

                
                if (string.IsNullOrEmpty(Path.GetExtension (NomFich)))
                {
                    RutaSalidaCFG = NomFich;
                    FileSalidaCFG = string.Empty;
                }
                else
                {
                    RutaSalidaCFG = Path.GetDirectoryName (NomFich);
                    FileSalidaCFG = Path.GetFileName(NomFich);
                }

                this.TypeFile = typeFile;

                PasosTotalesBarra = ListaAction.Count + 5;
                float PasoBarra = 0;

                for (int i = 0; i < ListaAction.Count; i++)
                {
                    buildAction action = ListaAction[i];

                    // FlujoBytesToChk is cleared once per action.
                    FlujoBytesToChk.Clear();
                    BloqueInfosGlobal.Add(String.Empty);

                    PrintLogLastBlock("\r\n###################################################################");

                    if (action.logDesc.Length > 0)
                    {
                        PrintLogLastBlock("\r\nDescription: " + action.logDesc);
                    }

                    Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper(" ------------ Exportando fichero : " + action.fileName );
                    UpdateStatusBar(action.fileName, NOCHANGE);
                    // Detail and executeIf use ObtValor mode 1, while the file name is resolved
                    // with mode 0 and only when it contains "$metaVar".
                    Detail = ObtValor(action.fileName, 1, false);

                    string FileName = action.fileName;
                    if (action.fileName.Contains("$metaVar")) FileName = ObtValor(action.fileName, 0, false);

                    PrintLogLastBlock("\r\nFileName: \"" + FileName + "\"");

                    RutaDesc = action.logDesc;

                    string executable = "true";
                    if (action.executeIf.Length > 0)
                    {
                        executable = ObtValor (action.executeIf, 1, false);
                    }

                    if (executable.Equals("true"))
                    {
                        FlujoBytesTrabajo.Clear();

                        bool processResult;
                        // The result is kept and checked only after the bytes have been saved or
                        // appended, so a failing action still writes its partial output before the
                        // exception is thrown.
                        processResult = ProcessElements(action.Elements, 1);

                        if (FileName.Length > 0)
                        {
                            GuardaListBytes(FlujoBytesTrabajo, RutaSalidaCFG, FileName);

                        }
                        else
                        {
                            FlujoBytesSalida.AddRange(FlujoBytesTrabajo);
                        }


                        if (!processResult)
                        {
                            throw new System.Exception();
                        }

                        PrintLogLastBlock("\r\nBlock length: " + FlujoBytesTrabajo.Count);
                    }
                    else
                    {
                        PrintLogLastBlock("\r\nNot executed");
                    }

                    PasoBarra++;
                    PasoActualBarra = PasoBarra;
                }

                // Nothing is written when no action appended bytes.
                if (singleFile && FlujoBytesSalida.Count > 0)
                {
                    AddByteListToFile(FlujoBytesSalida, NomFich);
                }
                return true;
            }
            catch (Exception ex)
            {
                // After the failure is logged, ProcessBreak is called for the current build
                // element, and false is returned.
                AñadeAListaAvisosDeveloper("ERROR - Build - Excepcion : " + ex.Message + Constants.NewLineLineFeedString + ex.StackTrace, ERROR, CurrentBuildElement.Linea);

                ProcessBreak(CurrentBuildElement, 0);

                return false;
            }
            finally
            {
                // The collected log blocks are flushed and the logs closed on every exit.
                for (int i = 0; i < BloqueInfosGlobal.Count; i++)
                {
                    SacaLogTxt(BloqueInfosGlobal[i]);
                }
                CierraLogs();
            }
        }

        #endregion
    }
}

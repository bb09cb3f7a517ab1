/*
 * Turns the loaded build actions into the binary CMP and CFP outputs and starts the import and
 * export processes that use them. SacaBytesPara_CMP runs each action whose block code and subcode
 * match a pair in ParesBlockCode through ProcessElements and collects each working byte stream in
 * Bloques. It then writes a header with the block count, block 0, a block 1 built from
 * TextosBuild, and the remaining blocks, pads each to an even length and records where each
 * block's data starts in LogMap. SacaBytesPara_CFP instead appends the bytes of every executed
 * action. ExportToCmpAndCFPBuffers sorts the command reference groups by description before both
 * builds and puts the original order back afterwards, and the parsing helpers resolve path strings
 * into IICFElement objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.SqlServer.Server;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Cymemex.Comon.XMLLibrary;
using CYMEMEX.DrameNia.Editor;
using System.Windows.Controls;
using ICSharpCode.SharpZipLib.Zip;
using static Cymemex.Common.Infrastructure.ExtensionMethods.ForString;
using Debug = System.Diagnostics.Debug;
using System.Xml.Linq;
using System.Data;
using System.Security.Principal;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Returns true with the finished stream in DatosCMP, or false after logging the exception
        /// and flushing the per-block logs. DatosCMP is emptied first, so a failure leaves it as an
        /// empty array.
        /// </summary>
        public bool SacaBytesPara_CMP(ref byte[] DatosCMP)
        {
            try
            {
                DatosCMP = new byte[0];
                CentralConsoleAndErrorManager.ThrowWarningDeveloper(" ------- Inicio exportación formato CMP ... ");
                SacaLogTxt("\r\n   IntelliTool - Build - Log - CMP");
                SacaLogTxt("\r\n=============================================");
                FlujoBytesSalida.Clear();
                // The block count is written before the "-2" pairs are added below, so it does not
                // include them.
                WriteInListFunctions.WriteUint16(FlujoBytesSalida, (UInt16)ParesBlockCode.Count);
                SacaLogTxt("\r\n\r\nNum Blocks: " + ParesBlockCode.Count);
                Bloques = new List<List<byte>>(ParesBlockCode.Count);
                BloqueInfosGlobal.Clear();
                ListaAvisosUsuario.Clear();   //Vaciar lista avisos
                LogMap.offsetsToApplyToDataInBlockCode.Clear();
                int count = 0;
                // Each action with BlockCode "-2" adds a pair. Subcode "-1" goes to the front so
                // it runs first, and any other subcode goes to the end. Their negative code means
                // they never add a block.
                for (int i = 0; i < ListaAction.Count; i++)
                {
                    if (ListaAction[i].BlockCode == "-2")
                    {
                        if (ListaAction[i].BlockSubCode == "-1")
                            ParesBlockCode.Insert(0, new parCode_SubCode(-2, -1));
                        else
                            ParesBlockCode.Add(new parCode_SubCode(-2, Convert.ToInt16(ListaAction[i].BlockSubCode)));
                    }
                }
                // For each pair, actions are scanned in list order. The first matching action
                // whose condition evaluates to "true" is built and the scan stops. Matching
                // actions that are not executed are logged and skipped, so a later action with the
                // same pair can still supply the block.
                foreach (parCode_SubCode pares in ParesBlockCode)
                {
                    // The progress total is reset for every pair, and pasoActual counts the
                    // actions scanned for the current pair only.
                    PasosTotalesBarra = ListaAction.Count + 5;
                    float pasoActual = 0;
                    foreach (buildAction action in ListaAction)
                    {
                        // Codes are compared as text, so pair code 3 becomes "3" and matches only
                        // a BlockCode of exactly "3".
                        if (action.BlockCode.Equals(pares.Code + ""))
                            if (action.BlockSubCode.Equals(pares.SubCode + ""))
                            {
                                CurrentBuildAction = action;
                                BloqueInfosGlobal.Add("");
                                PrintLogLastBlock("\r\n###################################################################");
                                if (action.BlockCode.Length > 0 && action.BlockSubCode.Length > 0)
                                {
                                    PrintLogLastBlock("\r\nBlock code: " + pares.Code);
                                    PrintLogLastBlock("\r\nBlock sbcode: " + pares.SubCode);
                                }
                                if (action.logDesc.Length > 0)
                                    PrintLogLastBlock("\r\nDescription: " + action.logDesc);
                                RutaDesc = action.logDesc;
                                // An empty condition counts as true. Otherwise ObtValor evaluates
                                // it, and only the exact string "true" runs the action.
                                string executeIf = "true";
                                if (action.executeIf.Length > 0)
                                    executeIf = ObtValor(action.executeIf);
                                if (executeIf.Equals("true"))
                                {
                                    // FlujoBytesTrabajo is the shared working buffer that
                                    // ProcessElements fills, so it is cleared before each block is
                                    // built.
                                    FlujoBytesTrabajo.Clear();
                                    if (!ProcessElements(action.Elements))
                                    {
                                        // A failed element aborts the whole build through the
                                        // catch below, which returns false.
                                        throw new Exception();
                                    }
                                    // Pairs with negative codes still run their elements for side
                                    // effects but add nothing to Bloques.
                                    if (Convert.ToInt16(action.BlockCode) <= -1)
                                        break;
                                    // Adds this block's bytes as the next entry of Bloques, in
                                    // pair order.
                                    AddFlujoABloques(FlujoBytesTrabajo);
                                    PrintLogLastBlock("\r\nBlock length: " + FlujoBytesTrabajo.Count);
                                    break;
                                }
                                else
                                {
                                    PrintLogLastBlock("\r\nNot executed");
                                }
                            }
                        pasoActual++;
                        PasoActualBarra = pasoActual;
                    }
                    count++;
                }
                // Pos_Aux tracks the byte offset in the output. It starts at 8 because the block
                // count takes 2 bytes and block 0's code, subcode and length take 1, 1 and 4, so
                // block 0's data begins at byte 8.
                UInt32 Pos_Aux = 8;

                // Block 0 is always written first with code 0 and subcode 0 from Bloques[0]. If no
                // block was produced, Bloques[0] throws and the method returns false.
                WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);          //Code
                WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);          //Subcode
                int resto = 0;
                // Lengths are rounded up to even. For example, 13 data bytes give remainder 1, so
                // 14 is written as the length and one zero pad byte follows the data.
                UInt32 longitud = Convert.ToUInt32(Bloques[0].Count);
                Math.DivRem(Convert.ToInt32(longitud), 2, out resto);
                if (resto > 0)
                    longitud = Convert.ToUInt32(longitud + 1);
                WriteInListFunctions.WriteUint32(FlujoBytesSalida, longitud);  //Length data block
                DeFlujoAFlujo(Bloques[0], FlujoBytesSalida);
                // Block 0's data offset is stored under key "0-0" with value 8.
                LogMap.offsetsToApplyToDataInBlockCode.Add("0" + "-" + "0", Pos_Aux);
                if (resto > 0)
                    WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);
                // Pos_Aux now points just past block 0 and its padding.
                Pos_Aux += longitud;
                SacaLogTxt(BloqueInfosGlobal[0]);
                SacaLogTxt("\r\nLongitud bloque:" + (longitud).ToString());
                SacaLogTxt("\r\n###################################################################");
                SacaLogTxt("\r\nBlock code: 1");
                SacaLogTxt("\r\nBlock subcode: 0");
                // Block 1 is never taken from Bloques. It is generated here from TextosBuild with
                // code 1 and subcode 0.
                WriteInListFunctions.WriteUchar(FlujoBytesSalida, 1);          //Bloque número 1 siempre
                WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);
                // The 2 bytes are the code and subcode just written.
                Pos_Aux += 2; //UCHARxUCHAR      	LONG

                int LengthBlock = 0;          //Tamaño bloque
                // Each text counts its characters plus one terminating zero. Texts "AB" and "C"
                // give 3 + 2 = 5.
                int LengthTexts = 0;
                foreach (string s in TextosBuild)
                {
                    LengthTexts += s.Length + 1;
                }
                LengthBlock = LengthTexts;
                // The block holds the two UInt16 counts (4 bytes), a 2-byte offset per text and
                // the text bytes. For "AB" and "C" this is 5 + 4 + 4 = 13, which is odd, so it
                // becomes 14 and isEven is false.
                LengthBlock = LengthBlock + 2 * TextosBuild.Count + 4;
                bool isEven = true;
                if ((LengthBlock % 2) != 0)
                {
                    LengthBlock++;
                    isEven = false;
                }
                // The length word comes before the text count and the total text length.
                WriteInListFunctions.WriteUint32(FlujoBytesSalida, (UInt32)LengthBlock);
                Pos_Aux += 4;
                WriteInListFunctions.WriteUint16(FlujoBytesSalida, TextosBuild.Count);          //Numero de textos
                Pos_Aux += 2;
                SacaLogTxt("\r\nNum. texts: " + TextosBuild.Count);
                WriteInListFunctions.WriteUint16(FlujoBytesSalida, LengthTexts);          //Longitud de todos los textos
                Pos_Aux += 2;
                SacaLogTxt("\r\nNum. ch: " + LengthTexts);
                // With no texts the block holds only the two zero counts, a length of 4, which
                // needs no padding.
                if (TextosBuild.Count > 0)
                {
                    // The offset table starts with 0 for the first text. Each later entry is where
                    // that text begins in the character area.
                    WriteInListFunctions.WriteUint16(FlujoBytesSalida, 0);          //Primer texto es nulo 00
                    Pos_Aux += 2;
                    int posTexto = 1;
                    for (int i = 0; i < TextosBuild.Count - 1; i++)
                    {
                        // posTexto starts at 1, so the first entry written is len(text0) + 1. For
                        // "AB" and "C" the table is 0, 3, which points just past "AB" and its
                        // zero.
                        WriteInListFunctions.WriteUint16(FlujoBytesSalida, TextosBuild[i].Length + posTexto);
                        Pos_Aux += 2;
                        posTexto += TextosBuild[i].Length + 1;
                    }
                    foreach (string s in TextosBuild)
                    {
                        for (int i = 0; i < s.Length; i++)
                        {
                            char c = s[i];
                            // Each character is written as one byte with WriteUchar, matching
                            // LengthTexts, which counts characters.
                            WriteInListFunctions.WriteUchar(FlujoBytesSalida, c);
                            Pos_Aux++;
                        }
                        // This zero terminator is the "+ 1" counted per text in LengthTexts.
                        WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);
                        Pos_Aux++;
                    }
                    // This pad byte matches the increment made to LengthBlock when it was odd.
                    if (isEven == false)
                    {
                        WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);
                        Pos_Aux++;
                    }
                }
                SacaLogTxt("\r\nBlock length: " + (LengthBlock));
                //Copiar el resto de los bloques al flujo salida y registrar los offsetsToApplyToDataInBlockCode
                List<parCode_SubCode> paresConBloque = ParesBlockCode.Where(p => p.Code >= 0).ToList();
                for (int i = 0; i < Bloques.Count; i++)
                {
                    // Blocks 0 and 1 were emitted above, so they are skipped here. Bloques is
                    // indexed in parallel with the pairs that have a non-negative code, which
                    // assumes one entry was added to Bloques for each such pair, in the same order.
                    if (paresConBloque[i].Code != 0 && paresConBloque[i].Code != 1)
                    {
                        // Each remaining block gets a 6-byte header: code, subcode and the padded
                        // UInt32 length.
                        WriteInListFunctions.WriteUchar(FlujoBytesSalida, paresConBloque[i].Code);          //Code
                        WriteInListFunctions.WriteUchar(FlujoBytesSalida, paresConBloque[i].SubCode);          //Subcode
                        Pos_Aux += 2;
                        longitud = Convert.ToUInt32(Bloques[i].Count);
                        Math.DivRem(Convert.ToInt32(longitud), 2, out resto);
                        if (resto > 0)
                            longitud = Convert.ToUInt32(longitud + 1);
                        WriteInListFunctions.WriteUint32(FlujoBytesSalida, longitud);  //Length data block
                        Pos_Aux += 4;
                        // The recorded offset is the start of the block's data, after its 6-byte
                        // header, stored under a "code-subcode" key such as "5-2".
                        LogMap.offsetsToApplyToDataInBlockCode.Add(paresConBloque[i].Code.ToString() + "-" + paresConBloque[i].SubCode.ToString(), Pos_Aux);
                        // The offset advances by the padded length, so the pad byte written below
                        // is included.
                        Pos_Aux += longitud;
                        foreach (byte b in Bloques[i])
                        {
                            WriteInListFunctions.WriteUchar(FlujoBytesSalida, (int)b);
                        }
                        if (resto > 0)
                            WriteInListFunctions.WriteUchar(FlujoBytesSalida, 0);
                        // Writes the log text gathered for this index while the block was built.
                        SacaLogTxt(BloqueInfosGlobal[i]);
                        SacaLogTxt("\r\nBlock length: " + longitud);
                    }
                }
                CierraLogs();
                // Only on this path does DatosCMP receive the built bytes.
                DatosCMP = FlujoBytesSalida.ToArray();
                return true;
            }

            catch (Exception Ex)
            {
                // Reports the exception against the line of the element being processed, then
                // writes out all block logs gathered so far.
                AñadeAListaAvisosDeveloper("ERROR - Build - Excepcion : " + Ex.Message + Constants.NewLineLineFeedString + Ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                foreach (string s in BloqueInfosGlobal)
                    SacaLogTxt(s);
                CierraLogs();
                return false;
            }
        }

        /// <summary>
        /// Runs every action in ListaAction in order, with no block pairing. It appends each
        /// executed action's bytes after the bytes already in DatosCFP, so the incoming array
        /// becomes the prefix of the result. Returns false after logging if any action fails.
        /// </summary>
        private bool SacaBytesPara_CFP(ref byte[] DatosCFP)
        {
            try
            {
                CentralConsoleAndErrorManager.ThrowWarningDeveloper(" ------- Inicio exportación formato CFP ... ");
                SacaLogTxt("\r\n#   IntelliTool - Build - Log - (CFP)");
                FlujoBytesSalida.Clear();
                WriteInListFunctions.WriteUint16(FlujoBytesSalida, (UInt16)(ParesBlockCode.Count + 1));
                Bloques = new List<List<byte>>(ParesBlockCode.Count);
                BloqueInfosGlobal.Clear();
                // fc starts as a deferred sequence over the incoming DatosCFP contents.
                IEnumerable<byte> fc = Enumerable.AsEnumerable(DatosCFP);
                PasosTotalesBarra = ListaAction.Count + 5;
                float pasoActual = 0;
                foreach (buildAction action in ListaAction)
                {
                    // This buffer is cleared before each action, so each action starts with it
                    // empty.
                    FlujoBytesToChk.Clear();
                    BloqueInfosGlobal.Add("");
                    PrintLogLastBlock("\r\nFileName: \"" + action.fileName + "\"");
                    RutaDesc = action.logDesc;
                    string executeIf = "true";
                    // Conditions use the same rule as the CMP build: empty means run, otherwise
                    // ObtValor must return "true".
                    if (action.executeIf.Length > 0)
                        executeIf = ObtValor(action.executeIf);
                    if (executeIf.Equals("true"))
                    {
                        FlujoBytesTrabajo.Clear();
                        if (!ProcessElements(action.Elements))
                        {
                            // Any element failure abandons the whole CFP and returns false through
                            // the catch.
                            throw new Exception();
                        }
                        // When ModoLog is positive, each action's working bytes are also saved to
                        // Build_CFP.txt in the local temp folder.
                        if (ModoLog > 0)
                            GuardaListBytes(FlujoBytesTrabajo, GlobalVariables.LocalAppDataTempFolder, "Build_CFP.txt");
                        PrintLogLastBlock("\r\nBlock length: " + FlujoBytesTrabajo.Count);
                        // Concat is deferred, and FlujoBytesTrabajo is cleared and refilled on
                        // each pass, so a copy of its current bytes is concatenated each time.
                        fc = fc.Concat(FlujoBytesTrabajo.ToArray());
                    }
                    else
                        PrintLogLastBlock("\r\nNot executed");
                    pasoActual++;
                    PasoActualBarra = pasoActual;
                }

                // Enumerating the chain here builds the final array from the prefix plus every
                // executed action's bytes, in action order.
                DatosCFP = fc.ToArray();
                CierraLogs();
                return true;
            }
            catch (Exception Ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - Build - Excepcion : " + Ex.Message + Constants.NewLineLineFeedString + Ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                foreach (string s in BloqueInfosGlobal)
                    SacaLogTxt(s);
                CierraLogs();
                return false;
            }
        }

        /// <summary>
        /// Starts the standard import for the plant, passing the plant name both as the source and
        /// as the template. Returns ExportacionPerfecta as left by that process.
        /// </summary>
        public bool ImportaCFP_SQL(string Plant, DataImport dataImport)
        {
            try
            {
                Try2LaunchExportImportProcess(STANDARD_IMPORT, Plant, "", Plant, dataImport);
                return ExportacionPerfecta;
            }
            catch (Exception ex)
            {
                // When an exception escapes, the output view, file logs and data constraints are
                // switched on before the build process is finalized with failure flags and the
                // error is logged.
                CentralConsoleAndErrorManager.showInOutputView = true;
                CentralConsoleAndErrorManager.FileLogsEnable = true;
                DataOperators.ConstraintsEnabled = true;
                FinalizeBuildProcess(false, true);
                AñadeAListaAvisosDeveloper("Importar CFP - ImportaSQL - Fallo al procesar - Excepcion : " + ex.Message + Constants.NewLineLineFeedString + ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                return false;
            }
        }

        /// <summary>
        /// Initializes the build process, shows an indeterminate progress indicator and starts the
        /// configuration import from the given file with the profile and plant.
        /// </summary>
        public bool ImportaDesdeFich(string nomFich, string plant, string nombrePerfil)
        {
            bool result = false;
            try
            {
                InitializeBuildProccess();
                CentralConsoleAndErrorManager.MuestraProgresoIndef();
                Try2LaunchExportImportProcess(IMPORTCFG, nomFich, nombrePerfil, plant, null);
                return result;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - ImportaDesdeFich - Fallo al Guardar - Excepcion : " + ex.Message + Constants.NewLineLineFeedString + ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                // On failure the translated "ValidateFail" text is shown in a message box owned by
                // the main window.
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ValidateFail"));
                return false;
            }
        }

        /// <summary>
        /// Picks the process format from formatoExport and the IED kind, starts that export, and
        /// returns true once it has been launched. It returns false only if an exception is thrown.
        /// </summary>
        public bool ExportaAFich(string nomFich, IED IEDParaCompilar, string formatoExport, string plantilla, bool showResultWindow, string typeInfo)
        {
            Abortar = false;
            string ss = "";
            // Defaults to the standard export. "CID" switches to the CID export, and "CFG"
            // switches to the CFG export only for SCU or GID IEDs.
            string formato = STANDARD_EXPORT_TO_FICH;
            string name = "";
            try
            {
                string nombreFicheroSinDirectorio = CYMEMEX_Path.ExtractFilenameFromFullPath(nomFich);
                if (formatoExport == "CID") formato = EXPORTTOFICH_CID;
                if (DataOperators.IsSCU(IEDParaCompilar) || DataOperators.IsGID(IEDParaCompilar))
                {
                    if (formatoExport == "CFG") formato = EXPORTTOFICH_CFG;
                }
                if (DataOperators.IsRelay(IEDParaCompilar))
                {
                    // For relays the file's own extension decides the format. For example,
                    // formatoExport "CID" with file "a.cpt" gives EXPORTTOFICH_ + "CPT", and a
                    // file with no extension falls back to "CPT".
                    if (formatoExport == "CPT" || formatoExport == "CID" || formatoExport == "CMP")
                    {
                        CYMEMEX_Path.SplitExtensionFromFilename(nombreFicheroSinDirectorio, ref name, ref ss);
                        if (ss.Equals(string.Empty))
                            ss = "CPT";
                        formato = EXPORTTOFICH_ + ss.ToUpper().Trim();
                    }
                }
                Try2LaunchExportImportProcess(formato, nomFich, "", plantilla, null, IEDParaCompilar, formatoExport, showResultWindow, typeInfo);
                return true;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - ExportaAFich - Fallo al Guardar - Excepcion : " + ex.Message, ERROR, CurrentBuildElement.Linea);
                return false;
            }
        }

        /// <summary>
        /// Sorts the command reference groups, builds the CMP bytes and then the CFP bytes with the
        /// template set to "BuildCFP". The groups' original order is put back whether the builds
        /// succeed or fail. Returns true only when both builds succeed.
        /// </summary>
        private bool ExportToCmpAndCFPBuffers(ref byte[] DatosCMP, ref byte[] DatosCFP, ref string Plantilla)
        {
            FillResourcesDicco(diccos);
            // Saves all open editors of the IED being compiled so the build reads their current
            // contents.
            EditorConsola.mainView.ActivateAndSaveAll(IED_compilandose);
            #region Sort Ref Blocks Functions
            // Collects the "DigCmds" and "AnalogCmds" groups, keyed by their child collection so
            // each backup can be found again later.
            Dictionary<ObservableCollection<ReferenceGroup>, ReferenceGroup> cmdRefsBase = IED_compilandose.Resources.ReferenceGroups.Where(editor =>
                                                                                                  editor.Id == "DigCmds" ||
                                                                                                  editor.Id == "AnalogCmds")
                                                                                    .ToDictionary(editor => editor.ReferenceGroups, editor => editor);
            // The backups are new collections, so the Move calls below change the live order but
            // not the saved one.
            var _baseCmdRef_BackupInitsOrders = cmdRefsBase.ToDictionary(entry => entry.Key,
                                               entry => new { Children = new ObservableCollection<ReferenceGroup>(entry.Value.ReferenceGroups), subChildren = new ObservableCollection<DataUnit>(entry.Value.getAllChildren) });
            foreach (KeyValuePair<ObservableCollection<ReferenceGroup>, ReferenceGroup> ent in cmdRefsBase)
            {
                if (ent.Key.Any())
                {
                    // The naturally ordered copy (so "Cmd2" comes before "Cmd10") is fixed before
                    // any Move. Moving each of its items to position i leaves both live
                    // collections in that order.
                    var evalsByDesc = new List<ReferenceGroup>(ent.Key.OrderBy(k => k.Desc, new NaturalStringComparer()));
                    for (int i = 0; i < evalsByDesc.Count(); i++)
                    {
                        ent.Value.ReferenceGroups.Move(ent.Value.ReferenceGroups.IndexOf(evalsByDesc[i]), i);
                        ent.Value.getAllChildren.Move(ent.Value.getAllChildren.IndexOf(evalsByDesc[i]), i);
                    }
                }
            }
            #endregion
            if (SacaBytesPara_CMP(ref DatosCMP))
            {
                Plantilla = "BuildCFP";
                // Logs are switched off while the CFP is built and the previous setting is
                // restored whether or not it succeeds.
                bool sacarLogsBackup = SacarLogs;
                SacarLogs = false;
                if (CreateCFP(ref DatosCFP))
                {
                    if (ModoLog == 2 || ModoLog == 1)
                    {
                        // With ModoLog 1 or 2 the CMP bytes are also written to Build.bin in the
                        // local temp folder, replacing any earlier file.
                        FileStream fs = File.Create(GlobalVariables.LocalAppDataTempFolder + "\\Build.bin");
                        fs.Write(DatosCMP, 0, DatosCMP.Length);
                        fs.Close();
                    }
                    SacarLogs = sacarLogsBackup;
                    //Reestablecer los ids
                    foreach (KeyValuePair<ObservableCollection<ReferenceGroup>, ReferenceGroup> ent in cmdRefsBase)
                    {
                        if (ent.Key.Any() && _baseCmdRef_BackupInitsOrders.ContainsKey(ent.Key))
                        {
                            var backedUpValues = _baseCmdRef_BackupInitsOrders[ent.Key];
                            // Puts the children back in the order saved before sorting, so the
                            // sort only affects the build.
                            ent.Value.ReferenceGroups.SortUsingObservableCollection(backedUpValues.Children);
                            ent.Value.getAllChildren.SortUsingObservableCollection(backedUpValues.subChildren);
                        }
                    }
                    return true;
                }
                SacarLogs = sacarLogsBackup;
            }
            // The failure path restores the saved order in the same way as the success path.
            foreach (KeyValuePair<ObservableCollection<ReferenceGroup>, ReferenceGroup> ent in cmdRefsBase)
            {
                if (ent.Key.Any() && _baseCmdRef_BackupInitsOrders.ContainsKey(ent.Key))
                {
                    var backedUpValues = _baseCmdRef_BackupInitsOrders[ent.Key];
                    ent.Value.ReferenceGroups.SortUsingObservableCollection(backedUpValues.Children);
                    ent.Value.getAllChildren.SortUsingObservableCollection(backedUpValues.subChildren);
                }
            }
            return false;
        }

        /// <summary>
        /// Optionally refills the resource dictionaries and rebuilds the event lists before loading
        /// the "BuildCFP" build file and producing the CFP bytes. Because of &amp;&amp;, the bytes
        /// are built only if the build file loads.
        /// </summary>
        private bool CreateCFP(ref byte[] DatosCFP, bool fillDicco = false, bool fillEvents = false)
        {
            Dictionary<string, string> digsigs = new Dictionary<string, string>();
            if (fillDicco)
            {
                FillResourcesDicco(diccos);
            }
            if (fillEvents)
            {
                CFPData.ClearEventsLists();
                // If DIGSIGDICCO is absent, TryGetValue sets digsigs to null and that null is
                // passed to FillEventsList.
                diccos.TryGetValue(DIGSIGDICCO, out digsigs);
                CFPData.FillEventsList(IED_compilandose, digsigs);
            }
            return CargaBuildFile("BuildCFP") && SacaBytesPara_CFP(ref DatosCFP);
        }

        /// <summary>
        ///     Build comes with an element and its first args. This function splits first element to get an IICFElement and filters the params to be sent to the next function class.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="Stereo"></param>
        /// <param name="Parent"></param>
        /// <param name="metaRefName"></param>
        /// <param name="ListaX"></param>
        /// <param name="ListaY"></param>
        /// <returns></returns>
        private bool GetParametersAddElemFn(string s, ref string Stereo, ref IICFElement Parent, ref string metaRefName, ref List<AttribInfo> ListaX, ref List<AttribInfo> ListaY)
        {
            // Make object xpath -> object
            int parIdx = s.IndexOfAny("{".ToCharArray());
            // The text before the first "{" holds the comma-separated parent path, stereo and
            // optional meta-reference name. s must contain "{", otherwise the Substring below
            // receives -1 and throws.
            string attrNotSep = "";
            if (parIdx > -1)
            {
                attrNotSep = s.Substring(0, parIdx).Trim();
                if (attrNotSep.EndsWith(","))
                {
                    // A trailing comma before the braces is dropped so the split does not produce
                    // an empty last entry.
                    attrNotSep = attrNotSep.Remove(attrNotSep.Length - 1);
                }
            }
            string ss;
            var attrSep = attrNotSep.SpecialSplitCSVParam();
            string elementToConvert = s.Substring(parIdx).Trim();
            ss = attrSep[0];
            // The first entry is resolved to an element, and the second entry is evaluated through
            // ObtValor to give Stereo. There must be at least two entries.
            Parent = GetIICFElementFromString(ss, IED_compilandose);
            Stereo = attrSep[1];
            Stereo = ObtValor(Stereo);
            if (attrSep.Count() > 2)
                metaRefName = attrSep[2];
            // Getting X Y attributes

            string[] Att = { "", "" };
            int idx = -1;

            // For "{{X}},{{Y}}", "}}," is found at 3, so Att[0] is "{{X}" and Att[1] is "{{Y}}".
            // After the trimming below they become "{X}" and "{Y}", each keeping one pair of
            // braces.
            if ((idx = elementToConvert.IndexOf("}},")) > -1)
            {
                Att[0] = elementToConvert.Substring(0, idx + 1);
                Att[1] = elementToConvert.Substring(idx + 3);
            }
            else if ((idx = elementToConvert.IndexOf(",{{")) > -1)
            {
                Att[0] = elementToConvert.Substring(0, idx);
                Att[1] = elementToConvert.Substring(idx + 2);
            }
            else
            {
                // Otherwise the text is split at every '}' and every ',' character, not at the
                // two-character sequence.
                Att = elementToConvert.Split("},".ToCharArray());
            }
            if (Att.Count() > 0)
            {
                if (Att[0].Count() > 0)
                {
                    if (Att[0].StartsWith("{{"))
                        Att[0] = Att[0].Substring(1, Att[0].Length - 1);
                    if (Att[0].EndsWith("}}"))
                        Att[0] = Att[0].Substring(0, Att[0].Length - 1);
                    // Collapses a comma followed by spaces, or by a carriage return, line feed or
                    // tab, into a bare comma. For example, "A,  B" becomes "A,B".
                    Att[0] = Regex.Replace(Att[0], @",{1}\s{1,}|,\r|,\n|,\t", ",");
                    // ListaX and ListaY are replaced only when their group is non-empty, so
                    // otherwise they keep the caller's values.
                    ListaX = GetAttribPairList(Att[0]).ToList();
                }
                if (Att[1].Count() > 0)
                {
                    if (Att[1].StartsWith("{{"))
                        Att[1] = Att[1].Substring(1, Att[1].Length - 1);
                    if (Att[1].EndsWith("}}"))
                        Att[1] = Att[1].Substring(0, Att[1].Length - 1);
                    Att[1] = Regex.Replace(Att[1], @",{1}\s{1,}|,\r|,\n|,\t", ",");
                    ListaY = GetAttribPairList(Att[1]).ToList();
                }

            }
            return true;
        }

        /// <summary>
        ///     Given a string containing an element and an attribue this function calls depending on element path type.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="current_IED"></param>
        /// <returns></returns>
        private IICFElement GetIICFElementFromString(string element, IED current_IED)
        {
            // Meta variables are expanded first. A "$ObjmetaRef(name)/path" string starts from the
            // named meta-reference and walks down the path with any leading "/" removed. A string
            // that starts and ends with "#" is evaluated as a path from the root and gives the
            // first match. Any other form returns null.
            IICFElement Parent = null;
            element = BuildMetaVar.ResolveMetaVars(element, false);
            if (element.StartsWith("$ObjmetaRef("))  // Path from metaRef
            {
                string MetaRef = GetMetaRefName(ref element);     // Retrieves metaRef name and path is left in the reference.
                Parent = BuildMetaRef.Get(MetaRef);          //Gets Element

                if (!String.IsNullOrEmpty(element))
                {
                    if (element.StartsWith("/"))
                        element = element.Substring(1);
                    Parent = DataOperators.FindChildGivenXPathString(Parent as DataUnit, element);
                }
            }
            else if (element.StartsAndEndsWith("#"))  // Xpath from root of file.
            {
                Parent = ZpathOperators.ZPathEvaluateGetFirst(element, IED_compilandose);
            }
            return Parent;
        }
        private IEnumerable<IICFElement> GetIICFElementListFromString(string element, IED current_IED)
        {
            // Unlike the single-element lookup, this one does not expand meta variables. It checks
            // "#...#" paths first, then "$ObjmetaRef(", then "$RefList(", and returns null for any
            // other form.
            IICFElement Parent = null;
            IEnumerable<IICFElement> ListParent = null;

            try
            {
                if (element.StartsAndEndsWith("#")) // Xpath from root of file.
                {
                    return ListParent = ZpathOperators.ZPathEvaluate(element, IED_compilandose);
                }
                if (element.StartsWith("$ObjmetaRef("))        // Path from metaRef
                {
                    string MetaRef = GetMetaRefName(ref element); // Retrieves metaRef name and path is left in the reference.
                    Parent = BuildMetaRef.Get(MetaRef);           //Gets Element

                    if (!String.IsNullOrEmpty(element))
                    {
                        if (element.StartsWith("/"))
                            element = element.Substring(1);
                        Parent = DataOperators.FindChildGivenXPathString(Parent as DataUnit, element);
                    }
                    if (Parent != null)
                    {
                        // For a meta-reference the result is the children of the resolved element,
                        // not the element itself. It stays null when the element is not found.
                        ListParent = Parent.getAllChildren.Cast<IICFElement>();
                    }
                    return ListParent;
                }
                if (element.StartsWith("$RefList("))
                {
                    // The whole "$RefList(...)" string is passed to BuildRefList.Get.
                    List<IICFElement> refList = BuildRefList.Get(element);
                    ListParent = refList;
                    return refList;
                }
            }
            catch (Exception e)
            {
                // Lookup exceptions are reported as developer errors and the method then returns
                // whatever list was assigned, which may be null.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Element not found:" + element + ". " + e.Message);
            }
            return ListParent;
        }

        /// <summary>
        ///     Parameter must look like: $ObjmetaRef(nametofind) and the 'cadena_metaref' parameter will retain the remaining string after the name of the metaref.
        /// </summary>
        /// <param name="cadena_metaref"></param>
        /// <returns></returns>
        private string GetMetaRefName(ref string cadena_metaref)
        {
            // The name is read from just after the "$ObjmetaRef(" prefix up to the next ')'. For
            // "$ObjmetaRef(Alpha)/B/C" the ')' is at 17, so the name is "Alpha" and the reference
            // becomes "/B/C".
            string nombreBuscado = "";
            int idxFinCad;
            int idxIniCad = "$ObjmetaRef(".Length;
            // If no ')' follows that point, the search is repeated starting at the length of
            // "$metaRef(".
            if ((idxFinCad = cadena_metaref.IndexOf(')', idxIniCad)) < 0)
            {
                idxIniCad = "$metaRef(".Length;
                idxFinCad = cadena_metaref.IndexOf(')', idxIniCad);
            }
            // When no ')' is found at all, an empty name is returned and the reference is left
            // unchanged.
            if (idxFinCad > -1)
            {
                nombreBuscado = cadena_metaref.Substring(idxIniCad, idxFinCad - idxIniCad);
                cadena_metaref = cadena_metaref.Substring(idxFinCad + 1);
            }
            return nombreBuscado;
        }
    }
}

/*
 * Turns the connections of a function-block diagram program into operand bytes that are appended
 * to a shared binary stream, with a matching trace in a text log. Each Process method starts from
 * one line at an opcode pin. It follows corners to the real endpoint, which is a variable box or
 * another block's pin, and encodes that endpoint. Variable boxes become signal, setting, constant
 * or local-variable operands, and block pins become internal registers shared by source pin.
 * Failures come back as small numeric codes, which DisplayError turns into translated user
 * warnings. The corner walk rewrites the passed line in place, and symbol remapping rewrites the
 * shared variable box, so later lookups see the changed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// CENTRAL & COMMON
using ICSharpCode.SharpZipLib.Zip;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace LogicBuildSpace
{
    partial class LogicMinolio
    {
        /// <summary>
        /// Maps a result code from the Process methods to one translated "ERROR" warning; any code
        /// outside 1 to 6 adds nothing. Every case except 4 looks up the opcode name with Single,
        /// which throws unless exactly one supported opcode has that id.
        /// </summary>
        private static void DisplayError(short result, string ProgramName, string OpcodeId, string VarDesc = null)
        {
            switch (result)
            {
                // Code 1 is reported as missing connections and is raised when the variable box
                // has an empty symbol.
                case 1: LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("MissingConnections") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    break;
                case 2:
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("VariableTypeInconsistentWithInput") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    break;
                case 3:
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("NumericValuesCannotBeAssignedDirectlyToInputs") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    break;
                case 4:
                    // Code 4 comes from AddSignalIdentifier when a setting is negated; this
                    // message names only the program, not the opcode.
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " + UITextLookupConverter.Traduccion("SettingCanNotBeNegated") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName, "ERROR");
                    break;
                case 5:
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InputOnlyDigitalOrAnalogResources") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    break;
                case 6:
                    // Code 6 is the only case that uses VarDesc, which ProcessOutput fills from
                    // CheckIfSignalCanBeUsedAsOutput.
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("Variable") + " '" + VarDesc + " '" + UITextLookupConverter.Traduccion("CannotBeAssignedToFBoutput") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    break;
            }
        }

        // Procesa el elemento que está al otro lado de una línea en la entrada del opcode.
        private static short ProcessInput(FBDline line, List<byte> BinaryStream, List<string> BloqueInfos, bool? isAnalogInput, IED IED_Actual, Pou program, string OpcodeId)
        {
            // Stays 0 on paths that write nothing, such as a corner with no incoming line, so 0
            // means "no error" and not "something was written".
            short result = 0;
            FBDvarbox FBDv;

            string ProgramName = program.Name;
            // The line is read backwards: IdFrom is what feeds this opcode input, either a
            // variable box, a corner, or another block's output pin.
            FBDv = vars.SingleOrDefault(v => v.Id == line.IdFrom);
            if (FBDv == null)
            {
                FBDcorner corner = null;
                try
                {
                    // SingleOrDefault throws when more than one corner carries this id; that case
                    // is reported here and not passed to DisplayError.
                    corner = corners.SingleOrDefault(v => v.Id == line.IdFrom);
                }
                catch (InvalidOperationException)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("ConersWithMultipleOutputsNotSupported") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    // Returns 3, which callers cannot tell apart from the "numeric value on input"
                    // code 3 set further down.
                    return 3;
                }
                if (corner == null)
                {
                    // The caller may fix the type; only when it passes null is the type taken from
                    // the driving block's output.
                    if (isAnalogInput == null)
                    {
                        // Neither a variable box nor a corner, so the line starts at another
                        // block's output pin and is encoded as an internal register keyed by that
                        // pin.
                        isAnalogInput = GetTypeIdFromOutput(line, program);
                    }
                    if (isAnalogInput != null)
                    {
                        if (isAnalogInput == false)
                        {
                            AddInternalRegister(line, false, BinaryStream, BloqueInfos);
                        }
                        else
                        {
                            AddInternalAnalogRegister(line, true, BinaryStream, BloqueInfos);
                        }
                    }
                    else
                    {
                        // The type is still unknown, so no operand is written, and the result
                        // stays 0.
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ProcessInput: GetTypeIdFromOutput \r\n");
                    }
                }
                else
                {
                    // Finds the single line entering the corner so the walk can continue toward
                    // the real source.
                    var newLine = lines.SingleOrDefault(ln => ln.IdTo == corner.Id);
                    if (newLine != null)
                    {
                        // Rewrites the caller's line in place: the source becomes the corner's
                        // feeder, and negation is XORed, so two negations along the path cancel
                        // (true ^ true = false).
                        line.IdFrom = newLine.IdFrom;
                        line.Negated = line.Negated ^ newLine.Negated;
                        result = ProcessInput(line, BinaryStream, BloqueInfos, isAnalogInput, IED_Actual, program, OpcodeId);
                    }
                }
                // On the corner path DisplayError is not called at this level; the recursive call
                // reports its own result.
                return result;
            }
            else
            {
                //Comprobación de codigo identificativo de qué señal es de la master
                if (!FBDv.Symbol.StartsAndEndsWith("%"))
                {
                    // A symbol not wrapped in "%" may be an alias. When the lookup misses,
                    // TryGetValue sets the out value to null, so the symbol is kept. When it hits,
                    // the shared variable box is rewritten for every later use.
                    string SignalUsedInLogic = "";
                    SignalsUsedInLogicList.TryGetValue(FBDv.Symbol, out SignalUsedInLogic);
                    if (SignalUsedInLogic != null)
                        FBDv.Symbol = SignalUsedInLogic;
                }

                if (String.IsNullOrEmpty(FBDv.Symbol))
                {
                    //errores. FBDv.IRef está vacío
                    result = 1;
                }
                else if (FBDv.Symbol.StartsAndEndsWith("%"))
                {
                    //Sólo identificadores de señal
                    if (!AddSignalIdentifier(FBDv.Symbol, line.Negated, BinaryStream, BloqueInfos, false, IED_Actual, isAnalogInput, ref result))
                    {
                        // AddSignalIdentifier returns false with code 0 on a digital/analog type
                        // mismatch or a dictionary miss; both become code 2 here.
                        if (result == 0)
                            result = 2;
                    }
                }
                else if (FBDv.Symbol.HasOnlyDigits())
                {
                    // Puede ser temporizador o numérico
                    UInt16 tmpUint16 = Convert.ToUInt16(FBDv.Symbol);
                    // Any all-digit symbol is rejected as a literal on an input; a digit string
                    // above 65535 makes Convert.ToUInt16 throw before this line runs.
                    result = 3;
                }
                else
                {
                    if (isAnalogInput == null)
                    {
                        // A plain name is treated as a program-local variable, and its type comes
                        // from the program's declarations when the caller did not fix it.
                        isAnalogInput = GetTypeLocalVariable(FBDv.Symbol, program);
                    }
                    if (isAnalogInput != null)
                    {
                        // The last argument is true for a digital variable and false for an analog
                        // one.
                        AddLocalVariable(FBDv.Symbol, line.Negated, BinaryStream, BloqueInfos, !isAnalogInput);
                    }
                    else
                    {
                        // The local variable was not found or has no known type.
                        result = 2;
                    }
                }

                if (result > 0)
                {
                    DisplayError(result, ProgramName, OpcodeId);
                }
                return result;
            }
        }

        /// <summary>
        /// Accepts only a variable box that names a digital or analog resource in "%...%" form;
        /// everything else, including corners and block pins, ends with code 5. There is no alias
        /// remapping or corner walk here.
        /// </summary>
        private static short ProcessAnyInputWritable(FBDline line, List<byte> BinaryStream, List<string> BloqueInfos, IED IED_Actual, string OpcodeId, Pou program)
        {
            short result = 5;

            // Passing null as the type turns off AddSignalIdentifier's digital/analog consistency
            // check, so either kind is accepted.
            bool? isAnalogInput = null;

            string ProgramName = program.Name;
            FBDvarbox FBDv = vars.SingleOrDefault(v => v.Id == line.IdFrom);
            if (FBDv != null)
            {
                if (String.IsNullOrEmpty(FBDv.Symbol))
                {
                    //errores. FBDv.IRef está vacío
                    result = 1;
                }
                else if (FBDv.Symbol.StartsAndEndsWith("%"))
                {
                    //Sólo identificadores de sistema
                    if (FBDv.Symbol.StartsWith("%$.Resources.Dig.") || FBDv.Symbol.StartsWith("%$.Resources.Analog."))
                    {
                        AddSignalIdentifier(FBDv.Symbol, line.Negated, BinaryStream, BloqueInfos, false, IED_Actual, isAnalogInput, ref result);
                        // The result is forced to 0 whatever AddSignalIdentifier reported, so a
                        // negated or unknown resource is warned about only by AddSignalIdentifier
                        // itself.
                        result = 0;
                    }
                }
            }

            if (result > 0)
            {
                DisplayError(result, ProgramName, OpcodeId);
            }
            return result;
        }

        // Es igual que la anterior pero además guarda el tipo de salida que es.
        private static short ProcessOutput(FBDline line, List<byte> BinaryStream, string opcType, List<string> BloqueInfos, bool isAnalogOutput, IED IED_Actual, string ProgramName, string OpcodeId)
        {
            // Mirrors ProcessInput but follows the line forward to IdTo, and may write an
            // output-type marker before the operand.
            short result = 0;
            FBDvarbox FBDv = vars.SingleOrDefault(v => v.Id == line.IdTo);
            string VarDesc = string.Empty;
            if (FBDv == null)
            {
                // No try here, unlike ProcessInput, so a duplicated corner id throws to the
                // caller.
                FBDcorner corner = corners.SingleOrDefault(v => v.Id == line.IdTo);
                if (corner == null)
                {
                    if (isAnalogOutput)
                    {
                        if (!String.IsNullOrEmpty(opcType))
                        {
                            // When the output is analog, the type marker goes into the stream
                            // ahead of the register operand.
                            WriteTypeOfOutputIfNecessary(opcType, BinaryStream, BloqueInfos, IED_Actual);
                        }
                        
                        // La lista analogRegistersUsedInOutput almacena los registros que ya se han usado como salida (no es posible que una misma salida se use como entrada en otro bloque)
                        if (analogRegistersUsedInOutput.Contains( line.IdFrom + "-" + line.PInFrom)) {
                            // The key is the producing pin, for example block "12" pin "1" gives
                            // "12-1". When that pin feeds several blocks, its register is written
                            // as an output only once.
                            return 0;
                        }
                        analogRegistersUsedInOutput.Add( line.IdFrom + "-" + line.PInFrom);
                        
                        // AddInternalAnalogRegister uses the same "IdFrom-PInFrom" key, so the
                        // consuming block's ProcessInput later resolves to this same register.
                        AddInternalAnalogRegister(line, true, BinaryStream, BloqueInfos);
                    }
                    else
                    {
						// La lista registersUsedInOutput almacena los registros que ya se han usado como salida (no es posible que una misma salida se use como entrada en otro bloque)
						if (registersUsedInOutput.Contains( line.IdFrom + "-" + line.PInFrom)) {
							return 0;
						}
						registersUsedInOutput.Add( line.IdFrom + "-" + line.PInFrom);
						// A digital output is always written unnegated; any negation on the line
						// is applied where the register is read.
						AddInternalRegister(line, true, BinaryStream, BloqueInfos);
                    }
                }
                else
                {
                    // Here SingleOrDefault throws on a corner with several outgoing lines, and
                    // that case returns 4. If no line leaves the corner, the output is written
                    // as an output with no line.
                    try
                    {
                        var newLine = lines.SingleOrDefault(ln => ln.IdFrom == corner.Id);
                        if (newLine == null)
                        {
                            // OpcodeId must be a decimal string in 0 to 255 for Convert.ToByte;
                            // the result is still 0.
                            ProcessOutputCanBeUnassigned(Convert.ToByte(OpcodeId), ref BloqueInfos, ref BinaryStream);
                            return result;
                        }
                        // Redirects the caller's line past the corner and XORs the negation, like
                        // the input-side walk.
                        line.IdTo = newLine.IdTo;
                        line.Negated = line.Negated ^ newLine.Negated;
                    }
                    catch (InvalidOperationException)
                    {
                        LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("ConersWithMultipleOutputsNotSupported") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                        return 4;
                    }
                    result = ProcessOutput(line, BinaryStream, opcType, BloqueInfos, isAnalogOutput, IED_Actual, ProgramName, OpcodeId);

                }
                return result;
            }
            else
            {
                //Comprobación de codigo identificativo de qué señal es de la master
                if (!FBDv.Symbol.StartsAndEndsWith("%"))
                {
                    string SignalUsedInLogic = "";
                    // Same alias remapping as in ProcessInput, and it also rewrites the shared
                    // variable box.
                    SignalsUsedInLogicList.TryGetValue(FBDv.Symbol, out SignalUsedInLogic);
                    if (SignalUsedInLogic != null)
                        FBDv.Symbol = SignalUsedInLogic;
                }

                if (String.IsNullOrEmpty(FBDv.Symbol))
                {
                    //errores. FBDv.IRef está vacío
                    result = 1;
                }
                else if (FBDv.Symbol.StartsAndEndsWith("%"))
                {
                    // Checks first whether the signal may be written at all; on failure VarDesc
                    // carries its description into error 6.
                    if (!CheckIfSignalCanBeUsedAsOutput(FBDv.Symbol, IED_Actual, out VarDesc))
                    {
                        result = 6;
                    }
                    else
                    {
                    //Sólo identificadores de sistema
                        if (isAnalogOutput)
                        {
                            if (!String.IsNullOrEmpty(opcType))
                            {
                                // Unlike the corner-less path, the symbol is passed here, so the
                                // type marker can depend on the target signal.
                                WriteTypeOfOutputIfNecessary(opcType, BinaryStream, BloqueInfos, IED_Actual, FBDv.Symbol);
                            }
                        }

                        // asOutput is true, so the recorded variable info marks this operand as
                        // written.
                        if (!AddSignalIdentifier(FBDv.Symbol, line.Negated, BinaryStream, BloqueInfos, true, IED_Actual, isAnalogOutput, ref result))
                        {
                            if (result == 0)
                                result = 2;
                        }
                    }
                }
                else
                {
                    if (isAnalogOutput)
                    {
                        if (!String.IsNullOrEmpty(opcType))
                        {
                            WriteTypeOfOutputIfNecessary(opcType, BinaryStream, BloqueInfos, IED_Actual);
                        }
                    }
                    // A plain name is taken as a local variable with the opcode's declared type;
                    // no lookup checks that the variable's own type matches.
                    AddLocalVariable(FBDv.Symbol, line.Negated, BinaryStream, BloqueInfos, !isAnalogOutput);
                }
                if (result > 0)
                {
                    if (result > 0)
                    {
                        // The nested check repeats the outer one, so DisplayError runs once for
                        // any positive code.
                        DisplayError(result, ProgramName, OpcodeId, VarDesc);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Encodes the target of a command output: after alias remapping, only a "%...%" identifier
        /// is accepted and passed to AddCmd_AND_GrpActionIdentifier. Anything else gives code 2
        /// with its own warning.
        /// </summary>
        private static short ProcessCommandOutput(FBDline line, List<byte> BinaryStream, List<string> BloqueInfos, IED IED_Actual, string ProgramName, string OpcodeId)
        {
            short result = 0;
            // This assumes the line ends at a variable box. A corner or a missing id gives null,
            // which is reported as an invalid variable.
            FBDvarbox FBDv = vars.SingleOrDefault(v => v.Id == line.IdTo);
            if (FBDv == null)
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("VariableTypeInconsistentWithOutput") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                return 2;
            }
            
            //Comprobación de codigo identificativo de qué señal es de la master
            if (!FBDv.Symbol.StartsAndEndsWith("%"))
            {
                // Same remapping as the other Process methods; it rewrites the shared variable
                // box.
                string SignalUsedInLogic = "";
                SignalsUsedInLogicList.TryGetValue(FBDv.Symbol, out SignalUsedInLogic);
                if (SignalUsedInLogic != null)
                    FBDv.Symbol = SignalUsedInLogic;
            }
            
            if (FBDv.Symbol.StartsAndEndsWith("%"))
            {
                // If the call fails and leaves the code at 0, the result becomes 2; no warning is
                // added here for that case.
                if (!AddCmd_AND_GrpActionIdentifier(FBDv.Symbol, BinaryStream, BloqueInfos, IED_Actual, ref result))
                {
                    if (result == 0)
                        result = 2;
                }
                // Closes the log entry for this command with ">" and a line break, even when
                // encoding failed.
                CYMEMEX_Log.AddToLogList(BloqueInfos, ">" + Constants.NewLineLineFeedString);
            }
            else
            {
                result = 2;
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("VariableTypeInconsistentWithOutput") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
            }
            return result;
        }

        /// <summary>
        /// Writes one "%...%" or hex-coded operand to BinaryStream and mirrors it into
        /// FlujoBytesToChkLogic. Returns true only when it was written and its kind matches
        /// isAnalog; a null isAnalog skips that check. codError is set only for a negated setting
        /// (4).
        /// </summary>
        private static bool AddSignalIdentifier(string symbol, bool negated, List<byte> BinaryStream, List<string> BloqueInfos, bool asOutput, IED IED_Actual, bool? isAnalog, ref short codError)
        {
            // Set to false on a digital/analog mismatch; the operand bytes are still written, and
            // only the return value reports it.
            bool iRefConDesfases = true;
            // The code is reset on entry, so a caller's earlier value never leaks through.
            codError = 0;
            try
            {
                if (String.IsNullOrEmpty(symbol))
                {
                    //Es un error raro. Aqui no debería llegar
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " + UITextLookupConverter.Traduccion("MissingConnections"), "ERROR");
                    return false;
                }
                // Records the stream offset where this operand starts, before any byte of it is
                // written.
                CMPVarInfo varInfo = new CMPVarInfo(Convert.ToUInt16(BinaryStream.Count()) , asOutput, 0, 0);
                if (symbol.StartsAndEndsWith("%"))
                {
                    //Puede ser digital, analógico o settings.
                    //Digital ->  % $Resources.Dig.
                    if (symbol.StartsWith("%$.Resources.Dig."))
                    {
                        // A digital resource on a pin that expects analog is flagged as a
                        // mismatch.
                        if (isAnalog == true)
                        {
                            iRefConDesfases = false;
                        }
                        // BinaryStream gets a 16-bit index, while the check stream gets a 32-bit
                        // value from a separate dictionary.
                        WriteInListFunctions.WriteUint16(BinaryStream, Convert.ToUInt16((DigSig[symbol])));
                        WriteInListFunctions.WriteInt32(FlujoBytesToChkLogic, Convert.ToInt32(DigSigChk[symbol]));

                        if (negated)
                        {
                            // Negation is carried by the type byte, not by a separate flag.
                            // Symbols containing "0xf17fff" get the opposite type byte of every
                            // other digital signal.
                            if (symbol.Contains("0xf17fff"))
                            {
                                BinaryStream.Add(DigSigTypeId);
                                FlujoBytesToChkLogic.Add(DigSigTypeId);
                            }
                            else
                            {
                                BinaryStream.Add(DigSigNegTypeId);
                                FlujoBytesToChkLogic.Add(DigSigNegTypeId);
                            }

                            WriteIDSignalToLog(BloqueInfos, symbol, DigSig[symbol], Convert.ToString(DigSigNegTypeId), negated, IED_Actual);
                        }
                        else
                        {
                            if (symbol.Contains("0xf17fff"))
                            {
                                BinaryStream.Add(DigSigNegTypeId);
                                FlujoBytesToChkLogic.Add(DigSigNegTypeId);

                                WriteIDSignalToLog(BloqueInfos, symbol, DigSig[symbol], Convert.ToString(DigSigNegTypeId), negated, IED_Actual);
                            }
                            else
                            {
                                BinaryStream.Add(DigSigTypeId);
                                FlujoBytesToChkLogic.Add(DigSigTypeId);

                                WriteIDSignalToLog(BloqueInfos, symbol, DigSig[symbol], Convert.ToString(DigSigTypeId), negated, IED_Actual);
                            }
                        }
                        // Registers the variable info under the signal index with a per-kind code,
                        // which differs for digital, analog, setting and constant.
                        LogMap.AddToCMPVarInfoDicco(DigSig[symbol], varInfo, 0);
                    }
                    //Analógico ->  % $Resources.Analog.
                    else if (symbol.StartsWith("%$.Resources.Analog"))
                    {
                        // Analog resources mismatch only when digital is expected; a null type
                        // passes.
                        if (isAnalog == false)
                        {
                            iRefConDesfases = false;
                        }
                        WriteInListFunctions.WriteUint16(BinaryStream, Convert.ToUInt16((AnalogSig[symbol])));
                        WriteInListFunctions.WriteInt32(FlujoBytesToChkLogic, Convert.ToInt32(AnalogSigChk[symbol]));
                        
                        // The type byte does not depend on negation, which analog signals ignore
                        // apart from the log text.
                        BinaryStream.Add(AnalogSigTypeId);
                        FlujoBytesToChkLogic.Add(AnalogSigTypeId);

                        WriteIDSignalToLog(BloqueInfos, symbol, AnalogSig[symbol], Convert.ToString(AnalogSigTypeId), negated, IED_Actual);
                        LogMap.AddToCMPVarInfoDicco(AnalogSig[symbol], varInfo, 2);
                    }
                    //Settings ->  % $Resources.Settings.
                    else if (symbol.StartsWith("%$.Resources.Settings"))
                    {
                        // Settings have no type check, and the check stream gets 16 bits here
                        // instead of the 32 used by the other resource kinds.
                        WriteInListFunctions.WriteUint16(BinaryStream, Convert.ToUInt16(Settings[symbol]));
                        WriteInListFunctions.WriteUint16(FlujoBytesToChkLogic, Convert.ToUInt16(Settings[symbol]));

                        // This type byte goes only into BinaryStream; the check stream gets none
                        // for settings.
                        BinaryStream.Add(SettingTypeId);
                        if(negated)
                        {
                            // The value and type byte are already in BinaryStream when a negated
                            // setting is rejected.
                            codError = 4;
                            return false;
                        }

                        WriteIDSignalToLog(BloqueInfos, symbol, Settings[symbol], Convert.ToString(SettingTypeId),negated, IED_Actual);
                        LogMap.AddToCMPVarInfoDicco(Settings[symbol], varInfo, 3);
                    }
                    //Constantes ->  % K
                    else
                    {
                        // Any other "%...%" symbol is looked up as a constant and treated as
                        // analog, so a digital pin reports a mismatch.
                        if (isAnalog == false)
                        {
                            iRefConDesfases = false;
                        }
                        WriteInListFunctions.WriteUint16(BinaryStream, Convert.ToUInt16((CtesDicco[symbol])));
                        WriteInListFunctions.WriteInt32(FlujoBytesToChkLogic, Convert.ToInt32(CtesDiccoChk[symbol]));
                        
                        BinaryStream.Add(CteTypeId);
                        FlujoBytesToChkLogic.Add(CteTypeId);

                        WriteIDSignalToLog(BloqueInfos, symbol, CtesDicco[symbol], Convert.ToString(CteTypeId), negated, IED_Actual);
                        LogMap.AddToCMPVarInfoDicco(CtesDicco[symbol], varInfo, 4);
                    }
                }
                else
                {
                    // A non-"%" symbol is raw hex: the first two characters give the type byte and
                    // the rest the 16-bit id. For example, "0A1234" writes id 0x1234 and then type
                    // byte 0x0A.
                    WriteInListFunctions.WriteUint16(BinaryStream, Convert.ToUInt16(symbol.Substring(2), 16));
                    WriteInListFunctions.WriteUint16(FlujoBytesToChkLogic, Convert.ToUInt16(symbol.Substring(2), 16));
                    
                    BinaryStream.Add(Convert.ToByte(symbol.Substring(0, 2), 16));
                    FlujoBytesToChkLogic.Add(Convert.ToByte(symbol.Substring(0, 2), 16));

                    WriteIDSignalToLog(BloqueInfos, symbol, symbol, "", negated, IED_Actual);
                }
            }
            catch (Exception ex)
            {
                // Catches dictionary misses (KeyNotFoundException), hex parse errors and overflow
                // alike, and reports them as an unknown or uninitialised identifier.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Signal Reference not found in Dictionary " + symbol + " " + ex.Message);
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " . " + UITextLookupConverter.Traduccion("InvalidVariableIdentifier") + " " + UITextLookupConverter.Traduccion("or") + UITextLookupConverter.Traduccion("VariableNotInitialized") + ": " + symbol, "ERROR");
                return false;
            }

            // Reached only when the operand was fully written; a type mismatch returns false with
            // codError 0.
            return iRefConDesfases;
        }

        /// <summary>
        /// Appends a readable trace of one operand to the block log, "[NOT-]Desc=" followed by
        /// "type+index,". It does nothing when the log is not accepting entries.
        /// </summary>
        private static void WriteIDSignalToLog(List<string> BloqueInfos, string symbol, string idVar, string type, bool neg,IED IED_Actual)
        {
            string refz = "";
            string aux = "";

            if (CYMEMEX_Log.CanAddInfoToLogList(BloqueInfos))
            {
                
                // The description prefix is written only when the symbol resolves to a
                // configuration element.
                IICFElement variab = DataOperators.GetReferencedElement(symbol, IED_Actual);
                if (variab != null)
                {
                    aux = ZpathOperators.ZpathObtResultadoRapido("#./Attrib[@name='Desc']#", variab);
                    if(neg)
                    CYMEMEX_Log.AddToLogList(BloqueInfos, "NOT-" + aux + "=");
                    else
                        CYMEMEX_Log.AddToLogList(BloqueInfos, "" + aux + "=");
                }

                UInt16 ret;
                // A decimal index is shown in hex, and type must then be a decimal 16-bit string.
                // For example, idVar "300" with type "5" logs "0x512c,", which is "0x5" followed
                // by "12c".
                if (UInt16.TryParse(idVar, out ret))
                {
                    refz = Convert.ToString(Convert.ToUInt16(idVar), 16);
                    type = "0x" + Convert.ToString(Convert.ToUInt16(type), 16);
                }
                else
                    refz = "0x" + idVar;
                
                // A non-numeric idVar keeps type as given and is prefixed with "0x".
                CYMEMEX_Log.AddToLogList(BloqueInfos, "" + type + refz + ",");
            }
        }

        //GetInternalSignalRegister
        private static string AddInternalAnalogRegister(FBDline line, bool isOutput, List<byte> BinaryStream, List<string> BloqueInfos)
        {
            // Internal analog registers are kept in a map separate from digital ones, so one pin
            // key can hold one register of each kind.
            string internalSignalRegister;
            // The key is the producing block and pin, so every line leaving that pin shares one
            // register.
            string lineId = line.IdFrom + "-" + line.PInFrom;
            // The first use of a pin, on the input or the output side, allocates the register, and
            // later uses reuse it.
            if (!InternalAnalogRegister.TryGetValue(lineId, out internalSignalRegister))
            {
                internalSignalRegister = NewAnalogueRegisterIndex();
                InternalAnalogRegister.Add(lineId, internalSignalRegister);
            }
            // Negation is passed through whether the register is written as an output or read as
            // an input.
            WriteInternalAnalogueRegisterInfo(internalSignalRegister, line.Negated, BinaryStream, BloqueInfos);
            return internalSignalRegister;
        }

        /// <summary>
        /// Digital counterpart of AddInternalAnalogRegister, keyed the same way but stored in
        /// InternalRegister.
        /// </summary>
        private static string AddInternalRegister(FBDline line, bool isOutput, List<byte> BinaryStream, List<string> BloqueInfos)
        {
            string internalRegister;
            string lineId = line.IdFrom + "-" + line.PInFrom;
            if (!InternalRegister.TryGetValue(lineId, out internalRegister))
            {
                internalRegister = NewDigitalRegisterIndex();
                InternalRegister.Add(lineId, internalRegister);
            }
            // The producer stores the plain value; only readers apply the line's negation. One
            // register can then feed negated and unnegated inputs.
            if (isOutput)
            {
                WriteInternalDigitalRegisterInfo(internalRegister, false, BinaryStream, BloqueInfos);
            }
            else
            {
                WriteInternalDigitalRegisterInfo(internalRegister, line.Negated, BinaryStream, BloqueInfos);
            }
            return internalRegister;
        }
    }
}

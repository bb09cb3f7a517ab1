using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    internal partial class LogicMinolio
    {
        /// <summary>
        /// Pin of a command block (Cmd, A_Cmd) that takes the command origin.
        /// </summary>
        private const int CMD_ORIGIN_PIN = 1;

        /// <summary>
        /// MUX blocks whose type is being worked out, so that MUXes feeding each other in a loop do
        /// not recurse for ever.
        /// </summary>
        private static readonly HashSet<string> muxesBeingTyped = new HashSet<string>();

        /// <summary>
        /// A variable wired to an output: whether it is a command variable, and its reference.
        /// </summary>
        private class varboxInfo
        {
            public bool cmd;
            public string reference;
        }

        /// <summary>
        /// Writes a command block after its opcode: its inputs in pin order (pin 0 the order, pin 1
        /// the command origin, pin 2 the value of an analogue command) and then the group actions
        /// it commands. Returns 0 when written, otherwise the error code (already reported).
        /// </summary>
        private static short ProcessCmdOpcode(string opID, List<FBDline> lines, ref List<byte> BinaryStream, ref List<string> BloqueInfos,
                                              IED IED_Actual, string ProgramName, string OpcodeId, bool analogCmd,
                                              ref List<string> errorsList, Pou program)
        {
            short result = 0;
            byte opcodeId = byte.Parse(OpcodeId);

            if (!CheckConnectionsCompletedInOpcode(opcodeId, opID, ProgramName, IED_Actual))
            {
                return 1;
            }

            int nInputs = supportedOpcodes.Single(op => op.Id == OpcodeId).MaxIn ?? (analogCmd ? 3 : 2);

            CYMEMEX_Log.AddToLogList(BloqueInfos, "[");
            for (int pin = 0; pin < nInputs; pin++)
            {
                FBDline line = lines.SingleOrDefault(ln => ln.IdTo == opID && ln.PInto == pin.ToString());
                if (line == null)
                {
                    if (!ProcessInputCanBeUnassigned(opcodeId, pin, ref BloqueInfos, ref BinaryStream, program))
                    {
                        result = 1;
                    }
                    continue;
                }

                if (pin == CMD_ORIGIN_PIN)
                {
                    if (!AddCmdOrigin(line, BinaryStream, BloqueInfos, IED_Actual, ProgramName, ref errorsList))
                    {
                        result = 2;
                    }
                    continue;
                }

                byte[] analogPins;
                bool analogInput = OpcodesWithAnalogInput.TryGetValue(opcodeId, out analogPins) && analogPins.Contains((byte)pin);
                short inputResult = ProcessInput(line, BinaryStream, BloqueInfos, analogInput, IED_Actual, program, OpcodeId);
                if (inputResult > 0)
                {
                    result = inputResult;
                }
            }
            CYMEMEX_Log.AddToLogList(BloqueInfos, "]<");

            // The commanded group actions: each output must end, through corners, at a command
            // variable.
            foreach (FBDline line in lines.Where(ln => ln.IdFrom == opID).OrderBy(ln => ln.PInFrom, new NaturalStringComparer()).Select(CopyLine).ToList())
            {
                if (!FollowCornersToTarget(line) || !vars.Any(v => v.Id == line.IdTo))
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + ProgramName + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("VariableTypeInconsistentWithOutput") + ": " + supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId)).Name, "ERROR");
                    result = 2;
                    continue;
                }

                short outputResult = ProcessCommandOutput(line, BinaryStream, BloqueInfos, IED_Actual, ProgramName, OpcodeId);
                if (outputResult > 0)
                {
                    result = outputResult;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the command origin wired to a command block: a constant operand whose value is the
        /// position of the origin among the IED's command origins (%$.Features.CmdOrigins%). An
        /// unknown origin is added to errorsList, reported, and gives false.
        /// </summary>
        private static bool AddCmdOrigin(FBDline line, List<byte> BinaryStream, List<string> BloqueInfos, IED IED_Actual, string ProgramName, ref List<string> errorsList)
        {
            FBDvarbox originVar = vars.SingleOrDefault(v => v.Id == line.IdFrom);
            DataUnit originsGroup = ProgLogicOperators.originsRef.GetReferencedElement(IED_Actual, false, true);
            List<Attrib> origins = originsGroup == null ? new List<Attrib>() : originsGroup.getAllChildren.OfType<Attrib>().ToList();
            int index = originVar == null ? -1 : origins.FindIndex(at => at.Id == originVar.Symbol);

            if (index < 0)
            {
                string message = ProgramName + ": " + (originVar == null ? string.Empty : originVar.Symbol) + " " + UITextLookupConverter.Traduccion("InvalidCmdOrigin");
                errorsList.Add(message);
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + message, "ERROR");
                return false;
            }

            WriteInListFunctions.WriteUint16(BinaryStream, index);
            WriteInListFunctions.WriteUint16(FlujoBytesToChkLogic, index);
            BinaryStream.Add(CteTypeId);
            FlujoBytesToChkLogic.Add(CteTypeId);
            CYMEMEX_Log.AddToLogList(BloqueInfos, originVar.Symbol + "=0x" + Convert.ToString(CteTypeId, 16) + Convert.ToString(index, 16) + ",");
            return true;
        }

        /// <summary>
        /// Follows a line through the corners it enters, changing the line to end at what the last
        /// corner feeds (negations combine by XOR). False when a corner leads nowhere or leads to
        /// several places.
        /// </summary>
        private static bool FollowCornersToTarget(FBDline line)
        {
            var visited = new HashSet<string>();
            while (corners.Any(c => c.Id == line.IdTo))
            {
                if (!visited.Add(line.IdTo))
                {
                    return false;
                }
                List<FBDline> next = lines.Where(ln => ln.IdFrom == line.IdTo).ToList();
                if (next.Count != 1)
                {
                    return false;
                }
                line.IdTo = next[0].IdTo;
                line.PInto = next[0].PInto;
                line.Negated = line.Negated ^ next[0].Negated;
            }
            return true;
        }

        /// <summary>
        /// A copy of a line, so that following it through corners leaves the diagram unchanged.
        /// </summary>
        private static FBDline CopyLine(FBDline line)
        {
            return new FBDline { Id = line.Id, IdFrom = line.IdFrom, IdTo = line.IdTo, PInFrom = line.PInFrom, PInto = line.PInto, Negate = line.Negate };
        }

        /// <summary>
        /// A variable box that feeds other variables directly (or through corners) is written as
        /// one cable per variable fed. Its links to blocks are written by those blocks. False when
        /// a cable could not be written.
        /// </summary>
        private static bool TreatDirectConnectionsBtwVariables(object FBDobject, ref List<byte> BinaryStream, List<string> BloqueInfos, IED IED_Actual)
        {
            FBDvarbox varbox = FBDobject as FBDvarbox;
            bool result = true;

            foreach (FBDline line in lines.Where(ln => ln.IdFrom == varbox.Id).OrderBy(ln => ln.PInFrom, new NaturalStringComparer()).ToList())
            {
                FBDline path = CopyLine(line);
                // A corner that leads nowhere has been reported by CheckUnconnectedCorners.
                if (!FollowCornersToTarget(path))
                {
                    continue;
                }

                FBDvarbox target = vars.SingleOrDefault(v => v.Id == path.IdTo);
                if (target == null)
                {
                    continue;
                }

                if (!ConnectThroughCable(varbox, new varboxInfo { cmd = target.Clas.Equals("CMD"), reference = target.RefId }, ref BinaryStream, BloqueInfos, IED_Actual, path.Negated))
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a cable opcode that copies the value of a variable (or of the register an output
        /// was given) into another variable: CABLEA when the variable fed is analogue, CABLE
        /// otherwise, with the opcode header that ProcessProgram writes for a drawn cable. Command
        /// variables can only be written by command blocks, so feeding one is reported and gives
        /// false.
        /// </summary>
        private static bool ConnectThroughCable(FBDvarbox source, varboxInfo target, ref List<byte> BinaryStream, List<string> BloqueInfos, IED IED_Actual, bool negated = false)
        {
            string realSymbol = string.Empty;
            bool isAnalogue = false;
            GetRealSymbolAndType(source, ref realSymbol, ref isAnalogue);

            string sourceSymbol = MapSignalUsedInLogic(realSymbol);
            string targetSymbol = MapSignalUsedInLogic(target.reference);

            if (target.cmd)
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " + targetSymbol + " " + UITextLookupConverter.Traduccion("CmdVarsCanOnlyBeUsedInCmdOpcodes"), "ERROR");
                return false;
            }

            bool sourceIsSignal = sourceSymbol.StartsAndEndsWith("%");
            bool sourceIsRegister = !sourceIsSignal && IsRegisterSymbol(sourceSymbol);
            bool sourceAnalogue = sourceIsSignal ? isAnalogue
                                 : sourceIsRegister ? sourceSymbol.StartsWith("f5", StringComparison.OrdinalIgnoreCase)
                                 : IsAnalogueLocalVariable(sourceSymbol, false);
            bool analogue = targetSymbol.StartsAndEndsWith("%") ? !targetSymbol.StartsWith("%$.Resources.Dig.")
                            : IsAnalogueLocalVariable(targetSymbol, sourceAnalogue);

            byte cableId = analogue ? OPCODE_CABLEA : OPCODE_CABLE;
            string cableType = OpcodesDictionary.Where(kv => kv.Value == cableId.ToString()).Select(kv => kv.Key).FirstOrDefault(key => !key.Contains("mem"));
            if (cableType == null)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ConnectThroughCable: opcode " + cableId + " not supported \r\n");
                return false;
            }

            string varDesc;
            if (targetSymbol.StartsAndEndsWith("%") && !CheckIfSignalCanBeUsedAsOutput(targetSymbol, IED_Actual, out varDesc))
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("Variable") + " '" + varDesc + " '" + UITextLookupConverter.Traduccion("CannotBeAssignedToFBoutput") + ": " + cableType, "ERROR");
                return false;
            }

            // Header as ProcessProgram writes it for a drawn cable: opcode, memory flag (0, with 1
            // in the checksum stream), pin counts.
            BinaryStream.Add(cableId);
            FlujoBytesToChkLogic.Add(cableId);
            CYMEMEX_Log.AddToLogList(BloqueInfos, Constants.NewLineLineFeedString + "Opcode:" + cableType + " (" + cableId + "),");
            if (MemOpcodesDictionary.ContainsKey(cableType))
            {
                BinaryStream.Add(0);
                FlujoBytesToChkLogic.Add(1);
            }
            if (DefOpcodesWithNumInputIndication.Contains(cableId))
            {
                BinaryStream.Add(1);
            }
            if (DefOpcodesWithNumOutputIndication.Contains(cableId))
            {
                BinaryStream.Add(1);
            }

            bool result = true;
            short codError = 0;
            CYMEMEX_Log.AddToLogList(BloqueInfos, "[");
            if (sourceIsSignal || sourceIsRegister)
            {
                if (!AddSignalIdentifier(sourceSymbol, negated, BinaryStream, BloqueInfos, false, IED_Actual, sourceIsRegister ? null : analogue, ref codError))
                {
                    result = false;
                }
            }
            else
            {
                AddLocalVariable(sourceSymbol, negated, BinaryStream, BloqueInfos, !sourceAnalogue);
            }
            CYMEMEX_Log.AddToLogList(BloqueInfos, "]<");

            if (targetSymbol.StartsAndEndsWith("%"))
            {
                if (analogue)
                {
                    WriteTypeOfOutputIfNecessary(cableType, BinaryStream, BloqueInfos, IED_Actual, targetSymbol);
                }
                if (!AddSignalIdentifier(targetSymbol, false, BinaryStream, BloqueInfos, true, IED_Actual, analogue, ref codError))
                {
                    result = false;
                }
            }
            else
            {
                AddLocalVariable(targetSymbol, false, BinaryStream, BloqueInfos, !analogue);
            }
            CYMEMEX_Log.AddToLogList(BloqueInfos, ">" + Constants.NewLineLineFeedString);

            if (!result)
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " + UITextLookupConverter.Traduccion("InvalidVariable") + ". " + UITextLookupConverter.Traduccion("VariableTypeInconsistentWithInput") + ": " + cableType, "ERROR");
            }
            return result;
        }

        /// <summary>
        /// A name that is not a reference may be the description of a signal used in the logic:
        /// it then stands for that signal's reference, as ProcessInput reads it.
        /// </summary>
        private static string MapSignalUsedInLogic(string symbol)
        {
            string reference;
            if (!symbol.StartsAndEndsWith("%") && SignalsUsedInLogicList.TryGetValue(symbol, out reference) && reference != null)
            {
                return reference;
            }
            return symbol;
        }

        /// <summary>
        /// A register written as its hex operand: "f0" (digital) or "f5" (analogue) and its number.
        /// </summary>
        private static bool IsRegisterSymbol(string symbol)
        {
            return symbol.Length > 2 &&
                   (symbol.StartsWith("f0", StringComparison.OrdinalIgnoreCase) || symbol.StartsWith("f5", StringComparison.OrdinalIgnoreCase)) &&
                   symbol.Substring(2).All(Uri.IsHexDigit);
        }

        /// <summary>
        /// Whether a local variable already given a register in this program holds an analogue
        /// value (analogue registers are numbered below the digital ones); otherwise the default.
        /// </summary>
        private static bool IsAnalogueLocalVariable(string symbol, bool defaultValue)
        {
            string register;
            if (LocalVariables.TryGetValue(symbol, out register) && !string.IsNullOrEmpty(register) && register.HasOnlyDigits())
            {
                return Convert.ToInt32(register) < RegId2InicOffset;
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes the outputs of a block with several output lines. Each output pin is written to an
        /// internal register, which the blocks wired to the pin read; every variable wired to the
        /// pin is then fed from that register by a cable written after the block.
        /// </summary>
        private static void SingleOutputOpcodeWithMultipleOutputs(byte OpId, string opID, string OpType, ref List<byte> BinaryStream, ref List<string> BloqueInfos, IED IED_Actual)
        {
            bool analogue = DefOpcodesWithAnalogOutput.Contains(OpId);
            List<FBDline> outputLines = lines.Where(ln => ln.IdFrom == opID).ToList();

            int nPins = outputLines.Select(ln => int.Parse(ln.PInFrom) + 1).DefaultIfEmpty(0).Max();
            if (DefOpcodesWithOutputCanbeUnassigned.Contains(Convert.ToUInt16(OpId)))
            {
                nPins = Math.Max(nPins, supportedOpcodes.Single(x => x.Id == OpId.ToString()).MaxOut ?? 0);
            }

            var cables = new List<KeyValuePair<FBDvarbox, FBDline>>();
            for (int pin = 0; pin < nPins; pin++)
            {
                List<FBDline> pinLines = outputLines.Where(ln => ln.PInFrom == pin.ToString()).ToList();
                if (!pinLines.Any())
                {
                    ProcessOutputCanBeUnassigned(OpId, ref BloqueInfos, ref BinaryStream);
                    continue;
                }

                FBDline registerLine = new FBDline { IdFrom = opID, PInFrom = pin.ToString() };
                string register;
                string registerSymbol;
                if (analogue)
                {
                    WriteTypeOfOutputIfNecessary(OpType, BinaryStream, BloqueInfos, IED_Actual);
                    register = AddInternalAnalogRegister(registerLine, true, BinaryStream, BloqueInfos);
                    analogRegistersUsedInOutput.Add(opID + "-" + pin);
                    registerSymbol = "f5" + Convert.ToString(Convert.ToUInt16(register), 16);
                }
                else
                {
                    register = AddInternalRegister(registerLine, true, BinaryStream, BloqueInfos);
                    registersUsedInOutput.Add(opID + "-" + pin);
                    registerSymbol = "f0" + Convert.ToString(Convert.ToUInt16(register), 16);
                }

                FBDvarbox registerBox = new FBDvarbox { Id = opID + "-" + pin, Symbol = registerSymbol };
                foreach (FBDline line in pinLines)
                {
                    FBDline path = CopyLine(line);
                    if (FollowCornersToTarget(path) && vars.Any(v => v.Id == path.IdTo))
                    {
                        cables.Add(new KeyValuePair<FBDvarbox, FBDline>(registerBox, path));
                    }
                }
            }

            if (cables.Any())
            {
                CYMEMEX_Log.AddToLogList(BloqueInfos, ">");
                foreach (var cable in cables)
                {
                    FBDvarbox target = vars.Single(v => v.Id == cable.Value.IdTo);
                    ConnectThroughCable(cable.Key, new varboxInfo { cmd = target.Clas.Equals("CMD"), reference = target.RefId }, ref BinaryStream, BloqueInfos, IED_Actual, cable.Value.Negated);
                }
            }
        }

        /// <summary>
        /// A MUX box serves both MUX opcodes: it is the analogue one ("MUX_A") when any of its data
        /// inputs (every pin but the selector, pin 0) or of the variables it feeds is analogue.
        /// </summary>
        private static void ExtractInfoTypeForMUX(ref string OpType, string opID, Pou program)
        {
            if (!OpcodesDictionary.ContainsKey("MUX_A") || !muxesBeingTyped.Add(opID))
            {
                return;
            }

            try
            {
                bool analogue = lines.Where(ln => ln.IdTo == opID && ln.PInto != "0").Any(ln => IsAnalogueInput(ln, program) == true) ||
                                lines.Where(ln => ln.IdFrom == opID).Any(ln => IsAnalogueTarget(ln, program) == true);
                if (analogue)
                {
                    OpType = "MUX_A";
                }
            }
            finally
            {
                muxesBeingTyped.Remove(opID);
            }
        }

        /// <summary>
        /// Whether what feeds a line is analogue: a variable, a block output, or either of them
        /// through corners. Null when it cannot be told.
        /// </summary>
        private static bool? IsAnalogueInput(FBDline line, Pou program)
        {
            FBDvarbox source = vars.SingleOrDefault(v => v.Id == line.IdFrom);
            if (source != null)
            {
                string symbol = MapSignalUsedInLogic(source.Symbol ?? string.Empty);
                return symbol.StartsAndEndsWith("%") ? !symbol.StartsWith("%$.Resources.Dig.") : GetTypeLocalVariable(symbol, program);
            }

            FBDcorner corner = corners.FirstOrDefault(c => c.Id == line.IdFrom);
            if (corner != null)
            {
                FBDline previous = lines.FirstOrDefault(ln => ln.IdTo == corner.Id);
                return previous == null ? null : IsAnalogueInput(previous, program);
            }

            return GetTypeIdFromOutput(line, program);
        }

        /// <summary>
        /// Whether the variable a line feeds (through corners) is analogue; null for a block input
        /// or when it cannot be told.
        /// </summary>
        private static bool? IsAnalogueTarget(FBDline line, Pou program)
        {
            FBDline path = CopyLine(line);
            FBDvarbox target = FollowCornersToTarget(path) ? vars.SingleOrDefault(v => v.Id == path.IdTo) : null;
            if (target == null)
            {
                return null;
            }
            string symbol = MapSignalUsedInLogic(target.Symbol ?? string.Empty);
            return symbol.StartsAndEndsWith("%") ? !symbol.StartsWith("%$.Resources.Dig.") : GetTypeLocalVariable(symbol, program);
        }

        /// <summary>
        /// Whether the block output a line starts from is analogue: true for the opcodes with an
        /// analogue output and for counters (their value goes to an analogue register), false for
        /// the other opcodes. Null when the line does not start at a block, or at a block whose
        /// output is not a value (an unknown type or a command).
        /// </summary>
        private static bool? GetTypeIdFromOutput(FBDline line, Pou program)
        {
            FBDbox box = program.SourceFBD.FBDList.OfType<FBDbox>().SingleOrDefault(b => b.Id == line.IdFrom);
            if (box == null)
            {
                return null;
            }

            string type = box.Type;
            if (type == "MUX")
            {
                ExtractInfoTypeForMUX(ref type, box.Id, program);
            }

            string id;
            if (!OpcodesDictionary.TryGetValue(type, out id))
            {
                return null;
            }

            ushort opcodeId = Convert.ToUInt16(id);
            if (DefOpcodesWithDigCmdOutput.Contains(opcodeId) || DefOpcodesWithAnalogCmdOutput.Contains(opcodeId))
            {
                return null;
            }
            return id == OPCODE_COUNTER || DefOpcodesWithAnalogOutput.Contains(opcodeId);
        }

        /// <summary>
        /// Whether a variable of the program is analogue: false for BOOL, true for the other types.
        /// Null when the program does not declare it.
        /// </summary>
        private static bool? GetTypeLocalVariable(string symbol, Pou program)
        {
            StratonVar variable = program.vargroup?.Vars?.FirstOrDefault(v => v.VarName == symbol);
            if (variable == null)
            {
                return null;
            }
            return !string.Equals(variable.Type, "BOOL", StringComparison.OrdinalIgnoreCase);
        }
    }
}

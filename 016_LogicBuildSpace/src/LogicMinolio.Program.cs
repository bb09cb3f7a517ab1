/*
 * Compiles one function-block-diagram program of an IED into a byte stream of opcodes, and writes
 * a readable trace of each step into BloqueInfos. ProcessProgram first maps signal descriptions to
 * element references and clears the static collections the partial class shares. It then runs the
 * structural checks and stops with user errors if any fail. After that it walks FBDList in stored
 * order: variable boxes go through direct-connection handling, and each function box writes its
 * opcode header, then its inputs, then its outputs. Counters and the two command-group opcodes
 * leave the common path early. The two helpers at the end decide what to write when an input or
 * output pin has no line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.CentralError;
using static Cymemex.Common.ResourceLibrary.Constants;
using static Cymemex.Common.ICFDataManager.Operators.DataOperators;
using static Cymemex.Common.ICFDataManager.Models.ProgLogicOperators;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.IComparers;
using System.Diagnostics;

namespace LogicBuildSpace
{
    internal partial class LogicMinolio
    {
        /// <summary>
        /// Processes the program saved in LogicBuild.
        /// </summary>
        /// <param name="program"> Program to process. </param>
        /// <param name="BinaryStream"> Binary stream returned after the process. </param>
        /// <param name="BloqueInfos"> Blocks of information necessary to save log. </param>
        /// <param name="IED_Actual"> Current IED. </param>
        /// <returns> True or false if the process is ok. </returns>
        static private bool ProcessProgram(Pou program, List<byte> BinaryStream, List<string> BloqueInfos, IED IED_Actual)
        {
            // Three-state input kind passed to ProcessInput: false for a digital input, true for
            // an analog one, null for an opcode whose inputs accept any type.
            bool? signalType = false;
            // True when the opcode writes no output-count byte; together with more than one output
            // line it sends the outputs to SingleOutputOpcodeWithMultipleOutputs.
            bool OpOutputUsed = false;
            // Collects failures without stopping the loop, so one run can report every faulty
            // element before the result is returned.
            bool isLogicOK = true;
            bool isQualityOutput;

            // Every descendant of the IED that is a substation signal; the Select(x => x) leaves
            // the elements unchanged.
            List<DataUnit> signalsUsed = (IED_Actual.GetAllChildrenDeep().Where(x => x.IsSignalSubstationType())).Select(x => x).ToList();
            // Shared across programs, so it is rebuilt here from the current IED's signals only.
            SignalsUsedInLogicList.Clear();
            // List used to check correct use of cmdVars (writen/read in a command opcode) by reference (%VXX,%CXX,%OSRXX)
            int index = 0;
            DataUnit duPadre;
            // Each signal is added once, keyed by its trimmed description. A clash is detected
            // against the exact key and against its all-lowercase and all-uppercase forms.
            foreach (var du in signalsUsed)
            {
                string desc = du.Desc.Trim();
                string reference = du.GetReferenceToElement(IED_Actual);
                // avoid duplicated signal desc when added in lists
                if ((SignalsUsedInLogicList.ContainsKey(desc)) ||
                    SignalsUsedInLogicList.ContainsKey(desc.ToLower()) ||
                    SignalsUsedInLogicList.ContainsKey(desc.ToUpper()))
                {
                    // On a clash the key gets a suffix, e.g. "Trip" under parent "Bay1" and
                    // grandparent "Line A" becomes "Trip **Line A Bay1**". Without a usable parent
                    // or grandparent description the position is used instead, e.g. "Trip **5**".
                    if (!((duPadre = du.Parent) is null) && (!(string.IsNullOrEmpty(duPadre.Desc))))
                    {
                        if (!string.IsNullOrEmpty(duPadre.Parent?.Desc))
                        {
                            desc += " **" + duPadre.Parent.Desc + " " + duPadre.Desc + "**";
                        }
                        else
                        {
                            desc += " **" + index.ToString() + "**";
                        }
                    }
                    else
                    {
                        desc += " **" + index.ToString() + "**";
                    }
                }
                SignalsUsedInLogicList.Add(desc, reference);
                // Incremented for every signal, not only for duplicates, so the numeric suffix is
                // the signal's position in signalsUsed.
                index++;
            }

            // Cached in a static field because the helpers below look opcodes up by Id through
            // Single, which throws when an Id is absent or repeated.
            supportedOpcodes = IED_Actual.ProgrammableLogic.ProgrammableLogicDef.SupportedOpcodes.Opcodes;

            // Register and output bookkeeping from an earlier program must not leak into this one.
            InternalRegister.Clear();
            LocalVariables.Clear();
            registersUsedInOutput.Clear();
            analogRegistersUsedInOutput.Clear();
            NewRefOutputs.Clear();

            List<string> errorsList = new List<string>();
            opcodes = program.SourceFBD.FBDList.OfType<FBDbox>().ToList();
            CheckUseOfUDFB(opcodes, ref errorsList, IED_Actual, OpcodesDictionary, program.Name);
            // Lines are ordered by Id so the lookups below meet them in a stable order.
            lines = program.SourceFBD.FBDList.OfType<FBDline>().OrderBy(x => x.Id).ToList();
            vars = program.SourceFBD.FBDList.OfType<FBDvarbox>().ToList();
            corners = program.SourceFBD.FBDList.OfType<FBDcorner>().ToList();
            // Two or more input pins connected directly to the same variable.
            CheckDuplicateInputsToPin(program, ref errorsList, IED_Actual);
            // unconnected corners in logic
            CheckUnconnectedCorners(corners, lines, ref errorsList, IED_Actual, program.Name);

            CheckCorrectUseOfCmdVars(vars, opcodes, lines, program.Name, ref errorsList, null, IED_Actual);

            // A failing check writes no bytes: each message goes to the user prefixed by the
            // translated "InvalidLogic" and "Program" texts, and the method returns false.
            if (errorsList.Count > 0)
            {
                foreach (string message in errorsList)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + message, "ERROR");
                }
                return false;
            }

            // Elements are emitted in the order they are stored in FBDList, not in the order of
            // the signal flow through the lines.
            for (int i = 0; i < program.SourceFBD.FBDList.Count; i++)
            {
                try
                {
                    string opID;
                    // Lines emit nothing by themselves; they are reached through the lines list
                    // while their endpoints are processed.
                    if (program.SourceFBD.FBDList[i].GetType() == typeof(FBDline))
                        continue;


                    // A variable box only produces bytes for a direct wire to another variable; a
                    // failure marks the logic bad, and the loop moves on.
                    if (program.SourceFBD.FBDList[i].GetType() == typeof(FBDvarbox))
                    {
                        //  - TreatDirectConnectionsBtwVariables -

                        if (!TreatDirectConnectionsBtwVariables(program.SourceFBD.FBDList[i], ref BinaryStream, BloqueInfos, IED_Actual))
                        {
                            isLogicOK = false;
                        }

                        continue;
                    }

                    FBDbox op = program.SourceFBD.FBDList[i] as FBDbox;

                    // Elements that are neither lines, variable boxes nor function boxes, such as
                    // corners, are skipped.
                    if (op == null)
                        continue;
                  
                    // Cleared per box so the output registers recorded for one opcode never carry
                    // over to the next.
                    registersUsedInOutput.Clear();
                    analogRegistersUsedInOutput.Clear();
                    NewRefOutputs.Clear();

                    opID = op.Id;

                    string MemNo = string.Empty;
                    string OpType = op.Type;
                    // All MUX sizes share one opcode; ExtractInfoTypeForMUX rewrites OpType
                    // through ref, and the input count is written later.
                    if (op.Type.Equals("MUX"))  // MUX (MUX8 to MUX32) fix to MUX to same id, explicit number of inputs will be specified in  <nbi> field
                        ExtractInfoTypeForMUX(ref OpType, opID, program);

                    // A type missing from OpcodesDictionary or a value outside 0-255 throws. The
                    // catch below turns that into a developer error and fails the whole program.
                    byte OpId = byte.Parse(OpcodesDictionary[OpType]);

                    // The opcode byte, memory flag, comparator setting and counter mode are
                    // mirrored into FlujoBytesToChkLogic; the count bytes written later go to
                    // BinaryStream only.
                    BinaryStream.Add(OpId);
                    FlujoBytesToChkLogic.Add(OpId);

                    CYMEMEX_Log.AddToLogList(BloqueInfos, "Opcode:" + op.Type + " (" + OpId + "),");

                    MemOpcodesDictionary.TryGetValue(OpType, out MemNo);

                    // Opcodes listed in MemOpcodesDictionary carry one memory-flag byte: 1 when
                    // the box type contains "mem" (case-sensitive), otherwise 0.
                    if (!String.IsNullOrEmpty(MemNo))
                    {
                        if (op.Type.Contains("mem"))
                        {
                            BinaryStream.Add(1);
                            FlujoBytesToChkLogic.Add(1);
                        }
                        else
                        {
                            BinaryStream.Add(0);
                            FlujoBytesToChkLogic.Add(0);
                        }
                    }

                    // Get the number of outputs used depending of number of lines used in output pins
                    int nLines = Convert.ToByte(lines.Where(x => x.IdFrom == opID).Count());
                    
                    // For opcodes whose outputs may stay unconnected, the output count becomes
                    // MaxOut, so the output loop visits every slot and not just the connected
                    // ones.
                    if (DefOpcodesWithOutputCanbeUnassigned.Contains(Convert.ToUInt16(OpId))) 
                    {
                        int? maxOuts = new Nullable<int>(0);
                        maxOuts = supportedOpcodes.Single(x => x.Id == OpId.ToString()).MaxOut;
                        if (maxOuts != null)
                        {
                            nLines = (int)maxOuts;
                        }
                    }

                    // Get the number of inputs used searching inputs pinss_id in lines
                    int nLinesTo = lines.Where(x => x.IdTo == opID).Count();

                    // Opcode with input canbeunassigned search only number of Inputs in DefOpcodesWithInputCanbeUnassigned
                    if (DefOpcodesWithInputCanbeUnassigned.ContainsKey(OpId))
                    {
                        int? maxIns = new Nullable<int>(0);
                        maxIns = supportedOpcodes.Single(x => x.Id == OpId.ToString()).MaxIn;
                        if (maxIns != null)
                        {
                            nLinesTo = (int)maxIns;
                        }
                    }

                    // For Comparator opcodes
                    if (OpId.ToString() == OPCODE_COMP)
                    {
                        string opCode = op.Type;
                        BinaryStream.Add(ComparatorSettings[opCode.Normalize()]);
                        FlujoBytesToChkLogic.Add(ComparatorSettings[opCode.Normalize()]);
                    }

                    // For Counter opcodes
                    if (OpId.ToString() == OPCODE_COUNTER)
                    {
                        // Counter mode byte: 0 for type names containing "_R", 1 otherwise.
                        if (op.Type.Contains("_R"))
                        {
                            BinaryStream.Add(0);
                            FlujoBytesToChkLogic.Add(0);
                        }
                        else
                        {
                            BinaryStream.Add(1);
                            FlujoBytesToChkLogic.Add(1);
                        }

                        // With output lines, the counter writes to a newly allocated internal
                        // analog register. That register is recorded for this box, the inputs are
                        // processed, and every variable at the end of an output line is then wired
                        // from a synthetic variable box that holds the register reference.
                        if (nLines > 0)
                        {
                            FBDline newLine = new FBDline();
                            newLine.IdFrom = opID;
                            newLine.PInFrom = "0";
                            // The synthetic line starts at output pin 0 of the counter; its IdTo
                            // is filled with the returned register reference.
                            string newRef = AddInternalAnalogRegister(newLine, true, BinaryStream, BloqueInfos);
                            analogRegistersUsedInOutput.Add(newRef);
                            newLine.IdTo = newRef;
                            NewRefOutputs.Add(opID, newRef);

                            // foreach line connected to the counter
                            foreach (FBDline newLineSub in lines.Where(lin => lin.IdTo == opID).OrderBy(elem => elem.PInto, new NaturalStringComparer()))
                            {
                                if ((ProcessInput(newLineSub, BinaryStream, BloqueInfos, false, IED_Actual, program, OpId.ToString())) > 0)
                                {
                                    isLogicOK = false;
                                }
                            }

                            CYMEMEX_Log.AddToLogList(BloqueInfos, ">" + NewLineLineFeedString);

                            // Convert.ToInt32 requires the box Id to be numeric; only the
                            // reference newRef matters to ConnectThroughCable.
                            FBDvarbox _varout = new FBDvarbox(Convert.ToInt32(opID), 0, 0, 0, 0, newRef);
                            foreach (FBDline linOpOut in lines.Where(lin => lin.IdFrom == opID).OrderBy(elem => elem.PInFrom, new NaturalStringComparer()))
                            {
                                // A connected variable counts as a command variable when its Clas
                                // is exactly "CMD".
                                List<varboxInfo> varsConnected = vars.Where(v => v.Id == linOpOut.IdTo).Select(x => new varboxInfo
                                {
                                    cmd = x.Clas.Equals("CMD"),
                                    reference = x.RefId
                                }).ToList();

                                if (varsConnected.Count() > 0)
                                {
                                    foreach (varboxInfo vconn in varsConnected)
                                    {
                                        ConnectThroughCable(_varout, vconn, ref BinaryStream, BloqueInfos, IED_Actual); // internal way of using the writen register.
                                    }
                                }
                            }
                            _varout.Id = _varout.Id;
                        }
                        else
                        {
                            // A counter with no output line: lines into the block are processed as
                            // inputs and lines out of it as outputs. The continue below skips the
                            // common input and output path for every counter.
                            foreach (FBDline lin in lines.Where(lin => lin.IdTo == opID).OrderBy(elem => elem.PInto, new NaturalStringComparer()))
                            {
                                if ((ProcessInput(lin, BinaryStream, BloqueInfos, false, IED_Actual, program, OpId.ToString())) > 0)
                                {
                                    isLogicOK = false;
                                }
                            }

                            foreach (FBDline lin in lines.Where(lin => lin.IdFrom == opID).OrderBy(elem => elem.PInFrom, new NaturalStringComparer()))
                            {
                                // Output lines here pass no opcode type and set the flag that
                                // ProcessOutput also gets for analog-output opcodes.
                                if (ProcessOutput(lin, BinaryStream, null, BloqueInfos, true, IED_Actual, program.Name, OpId.ToString()) > 0)
                                {
                                    isLogicOK = false;
                                }
                            }
                        }

                        // Counters skip the count bytes, the connection check and the generic
                        // input and output loops below.
                        continue;
                    }

                    // The opcode byte and any memory flag are already written; ProcessCmdOpcode
                    // writes the rest of the command opcode and may add to errorsList.
                    if (OpId == (byte)OpcodeEnum.opcCmdGroup1 ||
                        OpId == (byte)OpcodeEnum.opcCmdGroup2)
                    {
                        //
                        // WARNING!!!!!!!!!
                        // opcCmdGroup1 and opcCmdGroup2 analyzed in a separed method in order
                        // to minimize the modifications in the old code already analyzed
                        //
                        if (ProcessCmdOpcode(opID, lines, ref BinaryStream, ref BloqueInfos, IED_Actual, program.Name, OpId.ToString(), OpId == (byte)OpcodeEnum.opcCmdGroup2, ref errorsList, program) > 0)
                        {
                            isLogicOK = false;
                        }

                        continue;
                    }

                    // The count byte uses nLinesTo, which may already have been raised to MaxIn
                    // above, while the trace records the box's declared Nbi.
                    if (DefOpcodesWithNumInputIndication.Contains(Convert.ToUInt16(OpId)))
                    {
                        BinaryStream.Add(Convert.ToByte(nLinesTo));
                        CYMEMEX_Log.AddToLogList(BloqueInfos, op.Nbi + ",");
                    }

                    // Opcode with input canbeunassigned it write zero number of inputs, only have to writte nummber of write num input on list
                    if (DefOpcodesWithInputCanbeUnassignedAndNoWrite.Contains(Convert.ToUInt16(OpId)))
                    {
                        int? maxIns = new Nullable<int>(0);
                        maxIns = supportedOpcodes.Single(x => x.Id == OpId.ToString()).MaxIn;
                        if (maxIns != null)
                        {
                            nLinesTo = (int)maxIns;
                        }
                    }


                    // The opcode can have a number of variable outputs
                    if (DefOpcodesWithNumOutputIndication.Contains(Convert.ToUInt16(OpId)))
                    {
                        BinaryStream.Add(Convert.ToByte(nLines));
                        CYMEMEX_Log.AddToLogList(BloqueInfos, op.Nbo + ",");

                        OpOutputUsed = false;
                    }
                    else
                    {
                        OpOutputUsed = true;
                    }

                    CYMEMEX_Log.AddToLogList(BloqueInfos, "[");

                    // Done here instead of in each opcode writer because different inputs can be used in the same opcode!
                    if (!CheckConnectionsCompletedInOpcode(OpId, opID, program.Name, IED_Actual))
                    {
                        isLogicOK = false;
                    }

                    // Process opcode inputs
                    for (int numInput = 0; numInput < nLinesTo; numInput++)
                    {
                        FBDline d = lines.SingleOrDefault(x => x.IdTo == op.Id && x.PInto == numInput.ToString());
                        if (d == null)
                        {
                            // An unconnected pin either writes the unassigned marker or reports
                            // missing connections, depending on the opcode tables.
                            if (!ProcessInputCanBeUnassigned(OpId, numInput, ref BloqueInfos, ref BinaryStream, program))
                            {
                                isLogicOK = false;
                            }
                            continue;
                        }

                        signalType = false;
                        bool anyInputWritableExecuted = false;
                        // The analog table lists, for each opcode, the pin numbers that take
                        // analog signals; a listed pin switches signalType to true.
                        if (OpcodesWithAnalogInput.TryGetValue(OpId, out _))   //   (Dictionary<byte, byte[]> OpcodesWithAnalogInput -> (opCode, inputsWithAnalog)  TryGetValue(byte, out byte[])
                        {
                            if (OpcodesWithAnalogInput[OpId].Contains(Convert.ToByte(d.PInto)))      //    key, byte[]
                            {
                                signalType = true;
                            }
                        }
                        else if (OpcodesWithAnyInput.TryGetValue(OpId, out _))
                        {
                            // For any-type opcodes a listed pin that is writable goes to
                            // ProcessAnyInputWritable; otherwise it stays with ProcessInput and a
                            // null signal type.
                            signalType = null;
                            if (OpcodesWithAnyInput[OpId].Contains(Convert.ToByte(d.PInto)))
                            {
                                if (!IsOpcodeInputWritable(d, new List<FBDbox>() { op }))
                                {
                                    //When Logic is loaded, variables fixed connected to input of reads opcodes wrong descarted, like OSR0 to input 0 of AProcess
                                    // it is avoided in ProcessAnyInput, now a fixed variable signal connected is checked as input
                                    signalType = null;
                                }
                                else
                                {
                                    anyInputWritableExecuted = true;
                                    if (ProcessAnyInputWritable(d, BinaryStream, BloqueInfos, IED_Actual, OpId.ToString(), program) > 0)
                                    {
                                        isLogicOK = false;
                                    }
                                }

                            }
                        }

                        // ProcessInput handles every connected pin that the any-input writable
                        // path did not take.
                        if (!anyInputWritableExecuted)
                        {
                            if ((ProcessInput(d, BinaryStream, BloqueInfos, signalType, IED_Actual, program, OpId.ToString())) > 0)
                            {
                                isLogicOK = false;
                            }
                        }
                    }

                    CYMEMEX_Log.AddToLogList(BloqueInfos, "]<");


                    // avg, mux, lineMag y NeutralMag
                    //
                    // Process opcode outputs
                    if (nLines > 1 & OpOutputUsed)
                    {
                        SingleOutputOpcodeWithMultipleOutputs(OpId, opID, OpType, ref BinaryStream, ref BloqueInfos, IED_Actual);
                    }
                    else
                    {
                        for (int numOutput = 0; numOutput < nLines; numOutput++)
                        {
                            FBDline d = lines.SingleOrDefault(x => x.IdFrom == op.Id && x.PInFrom == numOutput.ToString());
                            // An unconnected output writes the unassigned marker only for opcodes
                            // in DefOpcodesWithOutputCanbeUnassigned; otherwise nothing is written
                            // and no error is raised.
                            if (d == null)
                            {
                                ProcessOutputCanBeUnassigned(OpId, ref BloqueInfos, ref BinaryStream);

                                continue;
                            }

                            isQualityOutput = false;
                            // Analog-output opcodes pass true as the quality flag to
                            // ProcessOutput.
                            if (DefOpcodesWithAnalogOutput.Contains(OpId))
                            {
                                isQualityOutput = true;
                            }

                            if ((ProcessOutput(d, BinaryStream, OpType, BloqueInfos, isQualityOutput, IED_Actual, program.Name, OpId.ToString())) > 0)
                            {
                                isLogicOK = false;
                            }
                        }
                    }
                    CYMEMEX_Log.AddToLogList(BloqueInfos, ">" + NewLineLineFeedString);
                }
                catch (Exception e)
                {
                    // Any exception ends the whole program with false, and the elements after it
                    // are not processed; bytes already added to BinaryStream remain.
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error desconocido " + e.Message + " " + e.Source + " " + e.StackTrace);
                    return false;
                }
            }

            return isLogicOK;
        }

 

        /// <summary>
        /// Returns true when a missing input pin is acceptable. If the opcode has a pin list in
        /// DefOpcodesWithInputCanbeUnassigned, a listed pin writes the three-byte unassigned
        /// marker, and an unlisted pin is an error. Otherwise, membership in the no-write set
        /// accepts the pin with nothing written. For example, with list [1, 2], a missing pin 1
        /// writes 0xff 0xff 0xff, and a missing pin 0 reports an error.
        /// </summary>
        private static bool ProcessInputCanBeUnassigned(byte OpcodeId, int numInput, ref List<string> BloqueInfos, ref List<byte> BinaryStream, Pou program)
        {
            byte[] inputsCanBeUnassigned;
            bool retValue = true;

            if (DefOpcodesWithInputCanbeUnassigned.TryGetValue(OpcodeId, out inputsCanBeUnassigned))
            {
                if (DefOpcodesWithInputCanbeUnassigned[OpcodeId].Contains(Convert.ToByte(numInput)))
                {
                    byte[] without = { 0xff, 0xff, 0xff };
                    BinaryStream.WriteByteArray(without);
                    CYMEMEX_Log.AddToLogList(BloqueInfos, "0xffffff (unassigned input),");
                    retValue = false;
                }
            }
            else if (DefOpcodesWithInputCanbeUnassignedAndNoWrite.Contains(Convert.ToUInt16(OpcodeId)))
            {
                retValue = false;
            }

            if (retValue)
            {
                // The message names the opcode through supportedOpcodes, which ProcessProgram sets
                // before calling this.
                LogicBuild.AñadeAvisoUsuario(
                    UITextLookupConverter.Traduccion("InvalidLogic") + ". " +
                         UITextLookupConverter.Traduccion("MissingConnections") + " " + supportedOpcodes.Single((x) => (x.Id.Equals(OpcodeId.ToString()))).Name + " " +
                         UITextLookupConverter.Traduccion("Program") + ": " + program.Name, "ERROR");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Writes the three-byte unassigned marker for opcodes whose outputs may be unconnected.
        /// For any other opcode it writes nothing and reports nothing.
        /// </summary>
        private static void ProcessOutputCanBeUnassigned(byte OpcodeId, ref List<string> BloqueInfos, ref List<byte> BinaryStream)
        {
            if (DefOpcodesWithOutputCanbeUnassigned.Contains(Convert.ToUInt16(OpcodeId)))
            {
                byte[] without = { 0xff, 0xff, 0xff };
                BinaryStream.WriteByteArray(without);
                CYMEMEX_Log.AddToLogList(BloqueInfos, "0xffffff (unassigned output),");
            }
        }
    }
}

/*
 * Builds the binary encoding of programmable logic and imports programs from a CFP data set into
 * Pou objects. AddLocalVariable gives each local symbol one internal register, either digital or
 * analogue, and the Write... methods then append that register to BinaryStream. Every byte written
 * to BinaryStream is also appended to the shared FlujoBytesToChkLogic, a text trace goes to
 * BloqueInfos, and each register used is recorded in LogMap. ImportFromCFP reads the Ficha, Dirfis
 * and Pulsos_sal tables and builds one FBD Pou per program card, laying out the blocks as it goes.
 * After each task group it connects the programs of that group to each other. All of this works
 * through static state shared with the other parts of the class, such as register counters, lines,
 * UnConnectedDicco, ConnectLater, Id and logic.
 */
namespace LogicBuildSpace
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using  Cymemex.Common.ICFDataManager.Models;
    using Cymemex.Common.ICFDataManager.Operators;
    using Cymemex.Common.CentralError;
    using Cymemex.Common.Infrastructure.ExtensionMethods;
    using Cymemex.Common.ResourceLibrary;
    using Cymemex.Common.ResourceLibrary.Translation;

    #endregion

    partial class LogicMinolio
    {

        #region Methods
        /// <summary>
        /// Returns the register index, as text, that serves as the local variable varSymbol, and
        /// writes that register's encoding to BinaryStream. The register is allocated only the
        /// first time a symbol is seen and is looked up after that, so every later use of the same
        /// symbol encodes the same register. The optional isDigital chooses the kind: only true
        /// means digital, and both false and null mean analogue.
        /// </summary>
        public static string AddLocalVariable(string varSymbol,
                                              bool Negated,
                                              List<byte> BinaryStream,
                                              List<string> BloqueInfos,
                                              bool? isDigital)
        {
            string register;
            // A symbol that already has a register is reused here, and no new index is allocated
            // for it.
            if (!LocalVariables.TryGetValue(varSymbol, out register))
            {
                if (isDigital == true)
                    register = NewDigitalRegisterIndex();
                else
                    register = NewAnalogueRegisterIndex();

                // The symbol is stored before anything is written, so a later call with the same
                // symbol finds this register even if the kind it asks for is different.
                LocalVariables.Add(varSymbol, register);
            }

            // The write runs on every call, cached or not, because each use of the variable in a
            // block needs its own operand bytes in the stream.
            if (isDigital == true)
                WriteInternalDigitalRegisterInfo(register, Negated, BinaryStream, BloqueInfos);
            else
                WriteInternalAnalogueRegisterInfo(register, Negated, BinaryStream, BloqueInfos);

            return register;
        }


        /// <summary>
        /// Encodes a reference to a command action identifier as three bytes: the index of its
        /// ReferenceGroup within the parent group, the element's Order, and the command type id. It
        /// returns true only when the symbol is wrapped in '%', resolves in IED_Actual and has a
        /// ReferenceGroup parent. An empty symbol gives a "missing connections" warning and false.
        /// Any exception gives an "invalid identifier" warning and false. codError is always set to
        /// 0.
        /// </summary>
        public static bool AddCmd_AND_GrpActionIdentifier(string symbol,
                                                                 List<byte> BinaryStream,
                                                                 List<string> BloqueInfos,
                                                                 IED IED_Actual,
                                                                 ref short codError)
        {
            bool result = false;
            codError    = 0;
            string aux1 = string.Empty;
            string aux2 = string.Empty;
            byte grpActionRef = 0;

            try
            {
                // An empty symbol means that an input pin of the block has nothing connected to
                // it.
                if (string.IsNullOrEmpty(symbol))
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " +
                         UITextLookupConverter.Traduccion("MissingConnections"), "ERROR");
                    return false;
                }

                CMPVarInfo item = new CMPVarInfo(Convert.ToUInt16(BinaryStream.Count()), true, 0, 0);
                
                // A symbol that is not wrapped in '%' returns false without writing any bytes or
                // warning.
                if (symbol.StartsAndEndsWith("%"))
                {
                    // The symbol is matched against the parent reference with its last two
                    // characters cut off, so it matches any child of that parent. If the symbol
                    // matches neither prefix, grpActionRef stays 0 and aux1 stays empty. The
                    // analog check runs second, so if both prefixes match, the analog values win.
                    if (symbol.StartsWith(RefToDigCmdsParent.Remove(
                                         RefToDigCmdsParent.Length - 2)))
                    {
                        grpActionRef = DigCmdTypeId;
                        aux1 = "0x" + Convert.ToString(Convert.ToUInt16(DigCmdTypeId), 16);
                    }

                    if (symbol.StartsWith(RefToAnalogCmdsParent.Remove(
                                          RefToAnalogCmdsParent.Length - 2)))
                    {
                        grpActionRef = AnalogCmdTypeId;
                        aux1 = "0x" + Convert.ToString(Convert.ToUInt16(AnalogCmdTypeId), 16);
                    }

                    // Buscamos la referencia al elemento ActionIdentifier
                    DataUnit aux =
                        DataOperators.GetReferencedElement(symbol,
                                                           IED_Actual, false, true);
                    if (aux != null)
                    {
                        ReferenceGroup refGrp = aux.GetParent<ReferenceGroup>();
                        if (refGrp != null)
                        {
                            // The index is the position of this group among its siblings. A parent
                            // that is not a ReferenceGroup fails the cast, and an index above 255
                            // fails Convert.ToByte. Both throw and end in the catch block.
                            int refGroupIndex = (((ReferenceGroup)refGrp.Parent).ReferenceGroups.IndexOf(refGrp));
                            BinaryStream.Add(Convert.ToByte(refGroupIndex));
                            BinaryStream.Add(Convert.ToByte(aux.Order));
                            BinaryStream.Add(grpActionRef);

                            // The same three bytes are mirrored into the check stream, so that it
                            // stays byte for byte in step with BinaryStream.
                            FlujoBytesToChkLogic.Add(Convert.ToByte(refGroupIndex));
                            FlujoBytesToChkLogic.Add(Convert.ToByte(aux.Order));
                            FlujoBytesToChkLogic.Add(grpActionRef);

                            // For the log line, group index 3 and Order 10 give "030A", which
                            // follows the type prefix held in aux1.
                            aux2 = Convert.ToUInt16(refGroupIndex).ToString("X2") + Convert.ToUInt16(aux.Order).ToString("X2");
                            CYMEMEX_Log.AddToLogList(BloqueInfos, aux1 + aux2 + " Desc = " + refGrp.Desc + "-" + aux.Desc);
                            result = true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // A developer error and a user warning are both raised, and the method returns
                // false instead of letting the exception escape.
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.
                   ThrowErrorDeveloper("Command Reference not found " + symbol + " " + e.Message);
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " . " +
                                             UITextLookupConverter.Traduccion("InvalidVariableIdentifier") + " " +
                                             UITextLookupConverter.Traduccion("or") +
                                             UITextLookupConverter.Traduccion("VariableNotInitialized")+ ": " +
                                             symbol, "ERROR");
                return false;
            }

            return result;
        }





        /// <summary>
        /// Advances the shared registerIndex by one and returns the new value as text, so the first
        /// index handed out is one above the field's current value. When the field equals 61567 it
        /// jumps back to 16384 instead of incrementing. Any value above 61567 raises a warning and
        /// returns an empty string.
        /// </summary>
        public static string NewDigitalRegisterIndex()
        {

            // Special case
            if (registerIndex == 61567)
            {
                // For example, a call made while the field is 61567 returns "16384". The next call
                // returns "16385".
                registerIndex = 16384;
                return registerIndex.ToString();
            }
            else if (registerIndex < 61567 ||
                    (registerIndex >= 16384 &&
                    registerIndex < 32767))
            {
                registerIndex++;
                return registerIndex.ToString();
            }
            else
            {
                CentralConsoleAndErrorManager.ThrowWarning("InvalidLogic" +
                        Constants.NewLineLineFeedString + "No more digital registers available");

                return "";
            }
        }



        /// <summary>
        /// Returns the current AnalogregisterIndex as text and then increments it (post-increment).
        /// For example, when the field is 5 the call returns "5" and leaves 6 in the field. Once
        /// the field reaches 1023, an error is raised and "KO" is returned without incrementing.
        /// </summary>
        public static string NewAnalogueRegisterIndex()
        {
            // Special case
            if (AnalogregisterIndex < 1023)
            {
                return (AnalogregisterIndex++).ToString();
            }
            else
            {
                CentralConsoleAndErrorManager.ThrowError("InvalidLogic" +
                        Constants.NewLineLineFeedString + "No more analog registers available");

                return "KO";
            }
        }





        /// <summary>
        /// Appends a digital register operand: the index as a 16-bit value written by WriteUint16,
        /// then one type byte that marks it as negated or plain. The same bytes go to both streams.
        /// index must be decimal text that fits a ushort, or Convert.ToUInt16 throws.
        /// </summary>
        public static void
          WriteInternalDigitalRegisterInfo(string index,
          bool negated, List<byte> BinaryStream, List<string> BloqueInfos)
        {
            ushort uno = Convert.ToUInt16(index);
            WriteInListFunctions.WriteUint16(BinaryStream, uno);
            WriteInListFunctions.WriteUint16(FlujoBytesToChkLogic, uno);
            // Each register is recorded once in LogMap. Indices below 61440 go to CMPDigReg2List
            // and the rest go to CMPDigRegList.
            if (uno < 61440)
            {
                if (!LogMap.CMPDigReg2List.Contains(uno))
                    LogMap.CMPDigReg2List.Add(uno);
            }
            else if (!LogMap.CMPDigRegList.Contains(uno))
                LogMap.CMPDigRegList.Add(uno);


            // Negation is encoded only in the type byte and not in the index. The log prefix
            // reflects this: "0xf1" for negated, "0xf0" for plain.
            if (negated == true)
            {
                BinaryStream.Add(DigRegNegTypeId);
                FlujoBytesToChkLogic.Add(DigRegNegTypeId);
                // The index is logged in lowercase hex without padding. For example, "16385" is
                // logged as "0xf14001,".
                CYMEMEX_Log.AddToLogList(BloqueInfos, "0xf1" + Convert.ToString(Convert.ToInt64(index), 16) + ",");
            }
            else
            {
                BinaryStream.Add(DigRegTypeId);
                FlujoBytesToChkLogic.Add(DigRegTypeId);
                CYMEMEX_Log.AddToLogList(BloqueInfos, "0xf0" + Convert.ToString(Convert.ToInt64(index), 16) + ",");
            }
        }





        /// <summary>
        /// Appends an analogue register operand: the 16-bit index followed by AnalogRegTypeId,
        /// mirrored into the check stream and recorded once in CMPAnalogRegList. There is only one
        /// type byte for analogue registers, so nothing negated is encoded. For example, index "12"
        /// is logged as "0xf5c,".
        /// </summary>
        public static void
          WriteInternalAnalogueRegisterInfo(string index,
          bool negated, List<byte> BinaryStream, List<string> BloqueInfos)
        {

            ushort uno = Convert.ToUInt16(index);
            WriteInListFunctions.WriteUint16(BinaryStream, uno);
            WriteInListFunctions.WriteUint16(FlujoBytesToChkLogic, uno);
            if (!LogMap.CMPAnalogRegList.Contains(uno))
                LogMap.CMPAnalogRegList.Add(uno);

            BinaryStream.Add(AnalogRegTypeId);
            FlujoBytesToChkLogic.Add(AnalogRegTypeId);
            CYMEMEX_Log.AddToLogList(BloqueInfos, "0xf5" + Convert.ToString(Convert.ToInt64(index), 16) + ",");
            
        }




        /// <summary>
        /// Checks one block's pin counts against its opcode definition. Inputs are the shared lines
        /// whose IdTo is opID, and outputs are those whose IdFrom is opID. The definition is found
        /// by comparing Id with the opcode's decimal text, and Single throws unless exactly one
        /// definition matches. The first limit that fails adds a warning naming the opcode and the
        /// program, and returns false. A null limit is not checked.
        /// </summary>
        private static bool CheckConnectionsCompletedInOpcode(byte OpcodeId, string opID,
                                                              string programName, IED IED_Actual)
        {
            // Comprobamos que el número de entradas activas no supere el máximo admitido
            byte countInPins = Convert.ToByte(lines.Where(line => line.IdTo == opID).Count());
            // Comprobamos que el número de salidas activas no supere el máximo admitido
            byte countOutPins = Convert.ToByte(lines.Where(line => line.IdFrom == opID).Count());
            int? maxIn = supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId.ToString())).MaxIn;
            int? minIn = supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId.ToString())).MinIn;
            int? minOut = supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId.ToString())).MinOut;

            // For example, when MaxIn is 2 and three lines end at this block, the check fails with
            // TooManyInputsOpcode.
            if (maxIn != null && countInPins > maxIn)
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " +
                    UITextLookupConverter.Traduccion("TooManyInputsOpcode") + " " +
                    supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId.ToString())).Name + " " +
                    UITextLookupConverter.Traduccion("Program") + ": " + programName, "ERROR");

                return false;
            }

            // Opcodes listed in DefOpcodesWithInputCanbeUnassigned may have fewer inputs than
            // MinIn.
            if (minIn != null && countInPins < minIn &&
                !DefOpcodesWithInputCanbeUnassigned.ContainsKey(OpcodeId))
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " +
                    UITextLookupConverter.Traduccion("MissingConnections") + " " +
                    supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId.ToString())).Name + " " +
                    UITextLookupConverter.Traduccion("Program") + ": " + programName, "ERROR");
                return false;
            }

            // Opcodes listed in DefOpcodesWithOutputCanbeUnassigned may have fewer outputs than
            // MinOut.
            if (minOut != null && countOutPins < minOut &&
                !DefOpcodesWithOutputCanbeUnassigned.Contains(Convert.ToUInt16(OpcodeId)))
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". " +
                    UITextLookupConverter.Traduccion("MissingOutput") + " " +
                    supportedOpcodes.Single(Op => Op.Id.Equals(OpcodeId.ToString())).Name + " " +
                    UITextLookupConverter.Traduccion("Program") + ": " + programName, "ERROR");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether a referenced signal may be written by the logic. An unresolved
        /// reference, or one with no CanSetValue, is accepted. A CanSetValue of "true", of the
        /// programs marker, or one containing the digital-commands parent reference is also
        /// accepted. In every other case varDesc is set to the element's Desc attribute so the
        /// caller can name it, and the method returns false.
        /// </summary>
        private static bool CheckIfSignalCanBeUsedAsOutput(string Symbol, IED IED_Actual, out string varDesc)
        {
            varDesc = "";
            DataUnit refer = DataOperators.GetReferencedElement(Symbol, IED_Actual, false, true);
            if (refer != null && refer.CanSetValue != null)
            {
                if (refer.CanSetValue == "true" ||
                    refer.CanSetValue == "%$.0.Programs%" ||
                    refer.CanSetValue.Contains(RefToDigCmdsParent.RemoveTrailingChar("%")))
                    return true;
                else
                {
                    varDesc = refer.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Desc").Value.ToString();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends one type byte after an output, but only for opcodes whose code, looked up by
        /// name in OpcodesDictionary and parsed as a byte, is in DefOpcodesWithAnalogOutput. Other
        /// opcodes write nothing.
        /// </summary>
        private static void WriteTypeOfOutputIfNecessary(string opcType, List<byte> BinaryStream,
                                                         List<string> BloqueInfos, IED currentIED, string varRef = "")
        {
            // Add a new element with the type of the output
            byte typeIndicator = FLOAT_BYTE_INDICATOR;
            if (DefOpcodesWithAnalogOutput.Contains(byte.Parse(OpcodesDictionary[opcType])))
            {
                // Opcodes whose output is always integer use the integer indicator without
                // checking varRef.
                if (DefOpcodesWithIntegerOutput.Contains(opcType))
                {
                    typeIndicator = INTEGER_BYTE_INDICATOR;
                }
                else
                {
                    // Otherwise the type follows the dataType attribute of the referenced
                    // variable. With no varRef the type stays float, and an unresolved varRef
                    // raises a warning but still writes the float indicator.
                    if (!string.IsNullOrEmpty(varRef))
                    {
                        DataUnit varRefStruct = DataOperators.GetReferencedElement(varRef, currentIED, false, true);
                        if (varRefStruct != null)
                        {
                            // Single throws if the element has no dataType attribute or has more
                            // than one. "1" selects integer, and any other value selects float.
                            switch (varRefStruct.getAllChildren.OfType<Attrib>().Single(at => at.Name == "dataType")._value)
                            {
                                case "0":
                                    typeIndicator = FLOAT_BYTE_INDICATOR;
                                    break;
                                case "1":
                                    typeIndicator = INTEGER_BYTE_INDICATOR;
                                    break;
                                default:
                                    typeIndicator = FLOAT_BYTE_INDICATOR;
                                    break;
                            }
                        }
                        else
                        {
                            LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + ". "
                                            + UITextLookupConverter.Traduccion("InvalidReference") + " " + varRef,
                                                                                      "ERROR");
                        }
                    }
                }
                BinaryStream.Add(typeIndicator);
                FlujoBytesToChkLogic.Add(typeIndicator);
                CYMEMEX_Log.AddToLogList(BloqueInfos, " ,TYPE INDICATOR:" + typeIndicator + ",");
            }
        }

        /// <summary>
        /// Works out the symbol to encode for a variable box and whether it is analogue. A symbol
        /// wrapped in '%' counts as analogue unless it starts with the digital resources prefix.
        /// Plain symbols and digital resources count as digital.
        /// </summary>
        private static void GetRealSymbolAndType(FBDvarbox varbox, ref string realSymbol, ref bool isAnalogue)
        {
            isAnalogue = false;
            if (varbox.Symbol.StartsAndEndsWith("%") &&
                !varbox.Symbol.StartsWith("%$.Resources.Dig."))
                isAnalogue = true;

            // Boxes whose outputs were remapped to a new register get a synthetic symbol: "f0"
            // followed by the register number in unpadded lowercase hex. For example, register
            // 16385 gives "f04001".
            if (NewRefOutputs.ContainsKey(varbox.Id))
            {
                realSymbol = Convert.ToString((byte)0xF0, 16) +
                                 Convert.ToString(Convert.ToUInt16(NewRefOutputs[varbox.Id]), 16);
            }
            else
            {
                realSymbol = varbox.Symbol;
            }
        }
        #endregion

        #region Importar Logica UNICUM


        /// <summary>
        /// Replaces the programs of currentlogic with the ones read from MinolioDS. Program cards
        /// are processed in the order of the Tipolog codes in TypeOfProgram, and each card is
        /// placed in the task given next to its code. Returns "" on success. If a task group
        /// throws, it returns "Error", skips the remaining groups, and still stores the Pous built
        /// before the failure.
        /// </summary>
        public static string ImportFromCFP(ProgrammableLogic currentlogic, DataSet MinolioDS,
                                                                            string XmlProjectName)
        {
            int coordX = 2;
            int coordY = 2;
            Pou pou_object = null;
            logic = currentlogic;

            List<Pou> lpous = new List<Pou>();
            bool error = false;

            // Create opcode dictionary
            FBDBlockOperation.OpcodesbyName = logic.ProgrammableLogicDef.
                                               SupportedOpcodes.Opcodes.ToDictionary(op => op.Name);

            #region Select data euro

            DataTable ficha_table = MinolioDS.Tables["Ficha"];
            DataTable Dirfis = MinolioDS.Tables["Dirfis"];
            DataTable Pulsos_sal = MinolioDS.Tables["Pulsos_sal"];
            Dictionary<string, string[]> InternalRegs = new Dictionary<string, string[]>();
            List<string> FB_Vars = new List<string>();
            List<string> CurrentLevelIRs = new List<string>();

            // Each row holds a Tipolog code and the task it belongs to. Codes 6 and 1 both go to
            // task 1, so Tipolog 6 programs are listed before Tipolog 1 programs.
            ushort[,] TypeOfProgram = new ushort[,]{{6,  1},
                                                { 1,  1},
                                                { 2,  2},
                                                { 7,  3},
                                                { 3,  3},
                                                { 4,  4},
                                                { 8,  5},
                                                { 5,  5}};

            // Task numbers map to colours, which are stored as decimal text. For example, task 1
            // becomes "255" and task 5 becomes "16711680".
            Dictionary<ushort, uint> dicoProg_Color = new Dictionary<ushort, uint>()
                                                                        {{1,  0x000000ff},
                                                                         {2,  0x00008000},
                                                                         {3,  0x00004080},
                                                                         {4,  0x00000000},
                                                                         {5,  0x00ff0000}};

            #endregion

            for (ushort index = 0; index < TypeOfProgram.GetLength(0); index++)
            {
                // The query is deferred, so GetFichaInfo runs when the foreach inside the try
                // enumerates it. Distinct relies on FichaInfo's equality to merge the rows of one
                // card.
                var programfichas = (from row in ficha_table.AsEnumerable()
                                     where row.Field<int>("Tipolog").Equals(TypeOfProgram[index,0])
                                     select GetFichaInfo(row.Field<string>("Ficha_id"), row.Field<int>("cod_fic"))).Distinct();

                try
                {
                    // These values are reset for each task group. Block ids therefore restart at 0
                    // for every group and keep counting across the programs inside it.
                    UnConnectedDicco.Clear();
                    Id = -1;
                    program_order = 0;

                    foreach (FichaInfo Program in programfichas)
                    {
                        #region Create and fill opcode list

                        // The block dictionaries are cleared before each program so that no blocks
                        // from the previous program leak into it.
                        FBDBlockOperation.ClearDiccos();
                        pou_object = new Pou();
                        pou_object.Name = Program.name.Trim();
                        
                        pou_object.Kind = "program";
                        pou_object.Period = "1";
                        pou_object.Phase = "0";
                        pou_object.Lge = "FBD";
                        pou_object.Ztask = TypeOfProgram[index, 1].ToString();
                        // The colour is chosen from the task number that was just stored in Ztask.
                        pou_object.Color = dicoProg_Color[Convert.ToUInt16(pou_object.Ztask)].ToString();

                        coordX = 2;                     
                        coordY = 2;
                        // next_index is passed by ref to each block constructor, which may advance
                        // it. Id then records the value in use, and the post-increment moves past
                        // it.
                        int next_index = Id + 1;

                        List<FBDBlockOperation> bloques = new List<FBDBlockOperation>();
                        currentImportProgram = pou_object.Name;

                        // This query is also deferred: OperationWithInputsOutputs runs row by row
                        // as the foreach pulls it. InternalRegs, FB_Vars and CurrentLevelIRs are
                        // declared outside both loops, so they carry over across programs and task
                        // groups.
                        var query = (from operat in ficha_table.AsEnumerable()
                                    where operat.Field<int>("cod_fic") ==
                                                         Program.code
                                    select
                                    OperationWithInputsOutputs(operat,
                                                               ref InternalRegs,
                                                               ref FB_Vars,
                                                               ref CurrentLevelIRs,
                                                               operat.Field<string>("Opc_id").Trim(),
                                                               Dirfis,
                                                               Pulsos_sal));

                        // List all the opcodes
                        if (query != null)
                        {
                            foreach (var currentOp in query)
                            {
                                FBDBlockOperation new_block;
                                FBDBlockOperation blockWithSameInputOutput = null;

                                // We can only add an opcode based on the Input of another when there are actually previous opcodes to be used as input
                                if (bloques.Count() > 0) // Acedemos a la lista y pasamos a la siguiente opcode.
                                {
                                    // Layout step: the new block is placed to the right of the
                                    // latest earlier block whose output registers feed one of its
                                    // inputs, at that block's Y. Without such a block, it goes at
                                    // the running coordX and coordY.
                                    blockWithSameInputOutput =
                                        bloques.LastOrDefault(block =>
                                            block.Operation.OutRegs.Any(reg =>
                                                    currentOp.InRegs.Select(inreg => inreg.Value).Contains(reg.Value)));
                                    if (blockWithSameInputOutput != null)
                                    {
                                        new_block = new FBDBlockOperation(currentOp,
                                                                     blockWithSameInputOutput.CoordXLimit,
                                                                     blockWithSameInputOutput.CoordY,
                                                                     ref next_index, pou_object);
                                        Id = next_index++;
                                    }
                                    else
                                    {
                                        new_block = new FBDBlockOperation(currentOp,
                                                                     coordX, coordY,
                                                                     ref next_index, pou_object);
                                        Id = next_index++;
                                    }
                                }
                                else
                                {
                                    new_block = new FBDBlockOperation(currentOp,
                                                                 coordX, coordY,
                                                                 ref next_index, pou_object);
                                    Id = next_index++;
                                }

                                // This is added for special case where CoordYLimit is increased by 2 in a row
                                coordY = new_block.CoordYLimit > coordY ? (new_block.CoordYLimit + 1) : coordY;
                                // coordY has just been moved one row below the block when the
                                // block reaches past it. For example, with coordY 2 and
                                // CoordYLimit 7, coordY becomes 8.
                                bloques.Add(new_block);
                                // The FBD source and its list are created lazily, on the first
                                // block of the Pou.
                                if (pou_object.SourceFBD == null)
                                    pou_object.SourceFBD = new sourceFBD();
                                if (pou_object.SourceFBD.FBDList == null)
                                    pou_object.SourceFBD.FBDList = new System.Collections.ArrayList();
                                pou_object.SourceFBD.FBDList.AddRange(new_block.sourceFBD);
                            }
                        }

                        #endregion

                        // Once all blocks exist, variables for function-block opcodes are added
                        // and the dictionaries are cleared. Var boxes for unconnected pins are
                        // then placed at coordX and coordY, which is below the last block.
                        pou_object.AddVarsForFBOpcodes();
                        FBDBlockOperation.ClearDiccos();
                        CreateLocalVariablesForUnConnectedInputsOrOutputs(pou_object, ref next_index, coordX, coordY);
                        lpous.Add(pou_object);

                        List<string> errores = new List<string>();
                        // Duplicate inputs to a pin are reported to the user but do not stop the
                        // import.
                        ProgLogicOperators.CheckDuplicateInputsToPin(pou_object, ref errores, currentlogic);
                        if (errores.Count > 0)
                        {
                            foreach (var error_content in errores)
                            {
                                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " +
                                            UITextLookupConverter.Traduccion("Program") + ": " +
                                           error_content, "Error");
                            }
                        }



                        program_order++;

                    } //foreach

                    #region Check if there's needed to create connections between programs

                    // Cross-program connections are resolved once per task group, after all of its
                    // programs exist. ConnectLater is then emptied for the next group.
                    CheckAndAddConnectionsBetweenPrograms(lpous, TypeOfProgram[index, 1].ToString(), currentlogic);
                    ConnectLater.Clear();

                    #endregion
                }
                catch (Exception ex)
                {
                    // The failure is only recorded. break skips the remaining task groups.
                    error = true;
                    break; ;
                }
            } // forj end

            // The Pous are assigned even after an error, so a partial import replaces the existing
            // programs.
            logic.Programs.Pous = lpous;

            if (error == true)
            {
                return "Error";
            }

            return "";
        }






        /// <summary>
        /// Creates a local variable box for each unconnected pin that belongs to pou_object. Each
        /// key in UnConnectedDicco must contain '-': the text before it, trimmed, is the program
        /// name that is compared with the Pou name. Each box gets the id next_index++ and is placed
        /// at coordX, offset down by its pin number. Entries are not removed here, because
        /// ImportFromCFP clears the dictionary for each task group.
        /// </summary>
        private static void CreateLocalVariablesForUnConnectedInputsOrOutputs(Pou pou_object, ref int next_index, int coordX, int coordY)
        {
            string variableType = "BOOL";

            // In case there are unconnected inputs or outputs, we have to create free local variables
            if (UnConnectedDicco.Count() > 0)
            {
                for (int index = 0; index < UnConnectedDicco.Count(); index++)
                {
                    var program       = UnConnectedDicco.ElementAt(index).Key;
                    var conns         = UnConnectedDicco.ElementAt(index).Value;
                    string programName = program.Substring(0, program.IndexOf('-')).Trim();

                    if (programName.Equals(pou_object.Name.Trim()))
                    {
                        foreach (var pin in conns)
                        {
                            // The pin number is both the Y offset and the pin index. For example,
                            // pin 3 with coordY 20 places the box at Y 23.
                            CreateNewVarBoxAndAssignToFBD(next_index++,
                                                            coordX,
                                                            coordY + pin.Pin.Pin,
                                                            pin.Pin.Pin,
                                                            pin.Pin.Value,
                                                            pin.Fbdbox,
                                                            pin.Pin.Negated,
                                                            pin.isOutput,
                                                            pou_object);

                            // The local variable group is created on the first unconnected pin and
                            // named after the program.
                            if (pou_object.vargroup == null)
                            {
                                pou_object.vargroup = new VarGroup(programName, "LOCAL");
                            }

                            // A pin value starting with "RA" is declared REAL, and any other value
                            // is declared BOOL.
                            if (pin.Pin.Value.StartsWith("RA"))
                                variableType = "REAL";
                            else
                                variableType = "BOOL";

                            pou_object.vargroup.Vars.Add(new StratonVar(pin.Pin.Value, variableType));
                        }
                    }
                }
            }
        }

        #endregion
    }
}

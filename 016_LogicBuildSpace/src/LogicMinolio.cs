/*
 * Turns the program units of a programmable logic into a binary block appended to a byte list,
 * then stores a CRC of that block on the owning device. GenerateLogicBinFile resets the static
 * registries, fills the opcode lookup tables through AddToDictionary, and rejects encrypted units
 * or programs whose task is not defined. It then writes the task count, and for each task that has
 * programs it writes a header whose length field is back-patched once its programs have been
 * emitted. FlujoBytesToChkLogic is filled during generation and then read and emptied by
 * ChecksumLogicaSave, so ChecksumLogicaSave has to run after generation. All of this state lives
 * in static fields shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Interfaces;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

namespace LogicBuildSpace
{
    /// <summary>
    /// Esta clase trata de generar los bloques de bits de cada una de las lógicas del FLAG11(AREA_LOGICS_GENERICAS)
    /// segun el algoritmo de Minolio descrito en el comentario del archivo logic.c
    /// </summary>
    internal partial class LogicMinolio
    {
        private static string[] DefInputColumns;

        private static string[] DefNegInputColumns;

        private static string[] DefOutputColumns;

        private static string[] DefNegOutputColumns;
        private const string OPCODE_COMP = "20";
        private const string OPCODE_COUNTER = "13";
        private const byte OPCODE_CABLE = 6;
        private const byte OPCODE_CABLEM = 7;
        private const byte OPCODE_CABLEA = 14;
        private const byte OPCODE_CMD = 32;
        private const byte OPCODE_ACMD = 33;
        private const byte INTEGER_BYTE_INDICATOR = 1;
        private const byte FLOAT_BYTE_INDICATOR = 0;
        private const Byte DigSigTypeId = 240;                      //Señal digital positiva
        private const Byte DigSigNegTypeId = 241;                   //Señal digital negativa
        private const Byte AnalogSigTypeId = 242;                   //Señal analógica
        private const Byte SettingTypeId = 243;                     //Numero de setting
        private const Byte CteTypeId = 244;
        private const Byte DigRegTypeId = 240;                      //Registro digital positivo
        private const Byte DigRegNegTypeId = 241;                   //Registro digital negativo
        private const Byte AnalogRegTypeId = 245;                   //Registro analógico
        private const Byte DigCmdTypeId = 246;                      //Mando digital
        private const Byte AnalogCmdTypeId = 247;                   //Mando analógico

        public const string RefToUsersDigSigParent = "%$.Resources.Dig.0%";
        public const string RefToUsersAnalogueSigParent = "%$.Resources.Analog.1%";
        public const string RefToDigCmdsParent = "%$.Resources.DigCmds%";
        public const string RefToAnalogCmdsParent = "%$.Resources.AnalogCmds%";


        public const string DIGSIG_STEREOTYPE = "tSingleDigSig::tDigSig_IRV";
        public const string ANALOGSIG_STEREOTYPE = "tAnalogSig::tAnalogSig_IRV";
        public const string DIGCMDACTIONGRP_STEREOTYPE = "tCmdActionsGrp_NPCP";
        public const string ANSLOGCMDACTIONGRP_STEREOTYPE = "tAnalogCmdActionsGrp_NPCP";

        /// <summary>
        /// Together with RegIdLimOffset this spans 0xF07F - 0xF000 + 1 = 0x80 ids, the same value
        /// as MaxDigReg. RegId2InicOffset and RegId2LimOffset span 0x4000 ids, equal to MaxDigReg2.
        /// </summary>
        public const UInt16 RegIdInicOffset = 0xF000;
        public const UInt16 RegIdLimOffset = 0xF07F;
        public const UInt16 RegId2InicOffset = 0x4000;
        public const UInt16 RegId2LimOffset = 0x7FFF;
        /// <summary>
        /// The analog range runs from 0x0000 to 0x03FF, and its upper limit equals MaxAnalogReg.
        /// </summary>
        public const UInt16 AnalogRegIdInicOffset = 0x0000;
        public const UInt16 AnalogRegIdLimOffset = 0x03FF;
        public const UInt16 MaxDigReg = 0x0080;
        public const UInt16 MaxDigReg2 = 0x4000;
        public const UInt16 MaxAnalogReg = 0x03FF;
        public static int Id;
        public static int program_order;
        static private ProgrammableLogic logic;
        public static Dictionary<string, List<reg_info>> InternalRegsDicco;
        public static Dictionary<string, string> NewRefOutputs;

        private static Dictionary<string, byte> ComparatorSettings;

        private static Dictionary<byte, byte[]> OpcodesWithAnalogInput;

        private static Dictionary<byte, byte[]> OpcodesWithAnyInput;

        private static Dictionary<byte, byte[]> DefOpcodesWithInputCanbeUnassigned;

        private static UInt16[] DefOpcodesWithInputCanbeUnassignedAndNoWrite;

        /// <summary>
        /// Opcode ids, read as UInt16, whose names AddToDictionary also copies into
        /// AnalogOutputOpcode.
        /// </summary>
        private static UInt16[] DefOpcodesWithAnalogOutput;

        private static string[] DefOpcodesWithIntegerOutput;

        private static UInt16[] DefOpcodesWithAnalogCmdOutput;

        private static UInt16[] DefOpcodesWithDigCmdOutput;

        private static UInt16[] DefOpcodesWithNumInputIndication;

        private static UInt16[] DefOpcodesWithNumOutputIndication;

        private static UInt16[] DefOpcodesWithOutputCanbeUnassigned;

        /// <summary>
        /// Reset to RegIdInicOffset at the start of each generation.
        /// </summary>
        private static int registerIndex;

        /// <summary>
        /// Reset to AnalogRegIdInicOffset at the start of each generation.
        /// </summary>
        private static int AnalogregisterIndex;

        /// <summary>
        /// Maps each cleaned opcode name to its opcode id. It is cleared and rebuilt on every call
        /// to GenerateLogicBinFile.
        /// </summary>
        private static Dictionary<string, string> OpcodesDictionary;

        private static Dictionary<string, string> MemOpcodesDictionary;

        private static Dictionary<string, string> AnalogOutputOpcode;
        /// <summary>
        /// This field, InternalAnalogRegister and LocalVariables are cleared before each task is
        /// emitted, so their entries only last for one task.
        /// </summary>
        private static Dictionary<string, string> InternalRegister;
        private static Dictionary<string, string> InternalAnalogRegister;
        private static Dictionary<string, string> LocalVariables;
        public static Dictionary<string, List<PinInfo>> UnConnectedDicco;
        public static Dictionary<string, List<InfoLine>> RegCableConnectionsDico;
        public static Dictionary<string, List<FBDline>> ConnectLater;
        private static List<string> registersUsedInOutput;
        private static List<string> analogRegistersUsedInOutput;
        private static List<FBDbox> opcodes;
        private static List<FBDline> lines;
        private static List<FBDvarbox> vars;
        private static List<FBDcorner> corners;

        private static Dictionary<string, string> DigSig;
        private static Dictionary<string, string> AnalogSig;
        private static Dictionary<string, string> Settings;
        private static Dictionary<string, string> CtesDicco;
        private static Dictionary<string, string> DigSigChk;
        private static Dictionary<string, string> AnalogSigChk;
        private static Dictionary<string, string> CtesDiccoChk;
        private static List<Opcode> supportedOpcodes;
        private static string currentImportProgram;
        /// <summary>
        /// Bytes covered by the logic CRC. It is seeded from the incoming stream, extended with
        /// each emitted task id, and emptied by ChecksumLogicaSave.
        /// </summary>
        private static List<byte> FlujoBytesToChkLogic;

        private static Dictionary<string, string> SignalsUsedInLogicList;


        /// <summary>
        /// Registers every comma-separated name of an opcode, braces stripped, against its id. A
        /// repeated "MUX" is stored as "MUX_A" so the second MUX variant still gets its own entry.
        /// Other repeated names keep the first id, and AnalogOutputOpcode only takes keys that
        /// were newly added to OpcodesDictionary.
        /// </summary>
        private static Opcode AddToDictionary(Opcode op)
        {
            string key;
            string val;

            foreach (string id in op.StratonName.Split(','))
            {
                // A name list such as "{AND}, OR" yields the keys "AND" and "OR".
                key = id.Trim().Replace("{", string.Empty).Replace("}", string.Empty);
                bool added = OpcodesDictionary.TryGetValue(key, out val);
                // If "MUX_A" is also taken, added stays true and this name is skipped.
                if (added && key.Equals("MUX"))
                {
                    key = "MUX_A";
                    added = OpcodesDictionary.TryGetValue(key, out val);
                }

                if (!added)
                {
                    OpcodesDictionary.Add(key, op.Id);
                    // The check looks at the whole StratonName, not the key, so every name of an
                    // opcode containing "mem" goes into MemOpcodesDictionary.
                    if (op.StratonName.Contains("mem"))
                    {
                        MemOpcodesDictionary.Add(key, op.Id);
                    }
                }

                // Convert.ToUInt16 throws if op.Id is not a number in the UInt16 range.
                if (!added && DefOpcodesWithAnalogOutput.Contains(Convert.ToUInt16(op.Id)))
                {
                    AnalogOutputOpcode.Add(key, op.Id);
                }
            }

            return op;
        }


        /// <summary>
        /// Genera el bloque de programación de la lógica y lo almacena en BinaryStream
        /// </summary>
        public static bool GenerateLogicBinFile(ProgrammableLogic logic, ref List<byte> BinaryStream, Dictionary<string, Dictionary<string, string>> diccos, List<string> BloqueInfos)
        {
            // Failures of single programs only clear this flag, so every remaining task and
            // program is still processed.
            bool resultado = true;
            registerIndex = RegIdInicOffset;
            AnalogregisterIndex = AnalogRegIdInicOffset;

            UInt16 num_lines = 0;
            int length;

            uint num_programming_bytes = Convert.ToUInt32(BinaryStream.Count());


            // diccos must hold all seven keys, otherwise the indexer throws KeyNotFoundException.
            DigSig = diccos["DigSigDicco"];
            AnalogSig = diccos["AnalogSigDicco"];
            Settings = diccos["SettingsDicco"];
            CtesDicco = diccos["CtesDicco"];
            DigSigChk = diccos["DigSigDiccoChk"];
            AnalogSigChk = diccos["AnalogSigDiccoChk"];
            CtesDiccoChk = diccos["CtesDiccoChk"];
            // Without these clears, names from an earlier logic would count as already present and
            // keep their old ids.
            OpcodesDictionary.Clear();
            MemOpcodesDictionary.Clear();
            AnalogOutputOpcode.Clear();
            NewRefOutputs.Clear();
            InternalRegsDicco.Clear();
            FlujoBytesToChkLogic.Clear();

            // Copies every byte of the existing stream except the first two. For 6 bytes, i runs
            // from 0 to 3 and copies indices 2 to 5. Streams of 4 bytes or fewer add nothing.
            if (BinaryStream.Count > 4)
            {
                for (int i = 0; i < BinaryStream.Count - 2; i++)
                {
                    FlujoBytesToChkLogic.Add(BinaryStream[i + 2]);
                }
            }

            // Checked before anything is written to BinaryStream, so on this failure the stream is
            // left unchanged.
            if (logic.Programs.Pous.AnyAndNotNull(at => !string.IsNullOrEmpty(at.Cryptcode)))
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ProgrammableLogicEncriptedProgram"), "ERROR");
                return false;
            }

            // Opcodes without a StratonName are never registered.
            logic.ProgrammableLogicDef.SupportedOpcodes.Opcodes.Where(op => !string.IsNullOrEmpty(op.StratonName)).ForEach(op => AddToDictionary(op));

            // Counts distinct task ids among the program units, not the units themselves: programs
            // on tasks 1, 1 and 2 give 2. That matches the number of task blocks written below,
            // because the next check rejects programs on undefined tasks.
            UInt16.TryParse((logic.Programs.Pous.Where(pou => pou.Kind == "program").Select(pou => pou.Ztask).Distinct()).Count().ToString(), out UInt16 num_prog);
            WriteInListFunctions.WriteUint16(BinaryStream, num_prog);

            CYMEMEX_Log.AddToLogList(BloqueInfos, "Num lógicas: " + num_prog + Constants.NewLineLineFeedString);
            // The count has already been written by this point, so a false return here leaves it
            // in the stream.
            var notFoundProg = logic.Programs.Pous.Where(pou => pou.Kind == "program" && logic.ProgrammableLogicDef.Tasks.Tareas.All(tarea => tarea.Id != pou.Ztask)).ToList();

            if (notFoundProg.Any())
            {
                foreach (var prog in notFoundProg)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("ProgrammableLogicWrongTask") + " : " + prog.Name, "ERROR");

                }
                return false;
            }
            // Blocks follow the order of the defined tasks, not the order of the programs.
            foreach (Task task in logic.ProgrammableLogicDef.Tasks.Tareas)
            {
                // True when at least one program unit uses this task.
                if (!logic.Programs.Pous.Where(pou => pou.Kind == "program").All(pou => pou.Ztask != task.Id))
                {
                    InternalRegister.Clear();
                    InternalAnalogRegister.Clear();
                    LocalVariables.Clear();
                    WriteInListFunctions.WriteUint16(BinaryStream, Convert.ToUInt16(task.Id));
                    // Only the task id goes into the checksum buffer; the line count and length
                    // written next stay out of it.
                    WriteInListFunctions.WriteUint16(FlujoBytesToChkLogic, Convert.ToUInt16(task.Id));

                    CYMEMEX_Log.AddToLogList(BloqueInfos, "Tipo lógica: " + task.Id + Constants.NewLineLineFeedString);

                    num_lines = 0;
                    WriteInListFunctions.WriteUint16(BinaryStream, num_lines); // Para las lógicas se usa la misma función de escritura de la CTT a pesar de que serán más de 255 lineas
                    // Remembers where the two-byte length placeholder begins so it can be
                    // overwritten after the programs are emitted.
                    num_programming_bytes = Convert.ToUInt32(BinaryStream.Count());
                    WriteInListFunctions.WriteUint16(BinaryStream, 0);
                    // An exception stops the remaining programs of this task only. The length is
                    // still patched and the next tasks still run.
                    try
                    {
                        foreach (Pou pou in logic.Programs.Pous.Where(pou => pou.Kind == "program").Where(pou => pou.Ztask == task.Id))
                        {
                            CYMEMEX_Log.AddToLogList(BloqueInfos, pou.Name + Constants.NewLineLineFeedString);
                            if (!ProcessProgram(pou, BinaryStream, BloqueInfos, logic.Parent as IED))
                            {
                                resultado = false;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        resultado = false;
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper(exc.Message);
                    }
                    // Counts the bytes after the placeholder. If the placeholder starts at
                    // position 10 and the stream ends at 50, the length is 50 - 10 - 2 = 38. Above
                    // 65535, Convert.ToUInt16 throws OverflowException outside the try block.
                    length = Convert.ToUInt16(BinaryStream.Count() - num_programming_bytes - 2 - (0));
                    WriteInListFunctions.WriteUint16InPos(BinaryStream, Convert.ToUInt16(length), num_programming_bytes);

                    CYMEMEX_Log.AddToLogList(BloqueInfos, "Long:   " + length + Constants.NewLineLineFeedString);
                }

            }
            // The checksum covers all tasks at once, and an empty return marks the whole
            // generation as failed.
            string chks = ChecksumLogicaSave(logic.Parent);
            if (string.IsNullOrEmpty(chks))
            {
                resultado = false;
            }

            return resultado;
        }

        /// <summary>
        /// Calcula el checksum de las lógicas generadas y lo almacena como atributo de checksum del IED que se le pasa como parámetro.
        /// </summary>
        public static string ChecksumLogicaSave(DataUnit IED_Actual)
        {
            DataUnit chksum = null;
            IICFElement ItemContenedorSalvarChk = null;
            IICFElement ChksElement = null;
            UInt16 chk = 0;

            // The buffer is emptied right after the CRC is taken, so a second call without a new
            // generation hashes an empty list.
            chk = Checksum.OperacionCRC(FlujoBytesToChkLogic);
            FlujoBytesToChkLogic.Clear();

            // Handles two layouts: checksums either in a "Checksums" subgroup of group 0 or
            // directly under group 0.
            var GrupoPosiblePadre = ZpathOperators.ZPathEvaluateGetFirst($"#./Header/Info/Group[@id='{"0"}']/Group[@id='Checksums']#", IED_Actual);
            if (GrupoPosiblePadre != null)
            {
                ChksElement = ZpathOperators.ZPathEvaluateGetFirst($"#./Header/Info/Group[@id='{"0"}']/Group[@id='Checksums']/ComplexAttrib[@name='chkCmpAtt']/ListComplexAttrib[@name='chkListCmpAtt']#", IED_Actual);
            }
            else
            {
                ChksElement = ZpathOperators.ZPathEvaluateGetFirst("#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCmpAtt']/ListComplexAttrib[@name='chkListCmpAtt']#", IED_Actual);
            }
            // A nonzero CRC creates or updates the "Build_Logic_0_0" attribute, while a zero CRC
            // removes any existing one.
            if (chk != 0)
            {
                // Builds the chain tchkCmpAtt, then tchkListCmpAtt, then tchkAtt. A null from
                // either container step aborts with an empty string.
                if (ChksElement == null)
                {
                    if (GrupoPosiblePadre != null)
                    {
                        ItemContenedorSalvarChk = ZpathOperators.ZPathEvaluateGetFirst($"#./Header/Info/Group[@id='{"0"}']/Group[@id='Checksums']#", IED_Actual);
                    }
                    else
                    {
                        ItemContenedorSalvarChk = ZpathOperators.ZPathEvaluateGetFirst($"#./Header/Info/Group[@id='{"0"}']#", IED_Actual);
                    }
                    var chkCmpAtt = ((DataUnit)ItemContenedorSalvarChk).AddDataUnit("tchkCmpAtt", null, null);
                    if (chkCmpAtt == null)
                    {
                        return "";
                    }
                    var chkListCmpAtt = chkCmpAtt.AddDataUnit("tchkListCmpAtt", null, null);
                    if (chkListCmpAtt == null)
                    {
                        return "";
                    }
                    var desc = new AttribInfo("desc", "Build_Logic_0_0");
                    var name = new AttribInfo("name", "Build_Logic_0_0");

                    chksum = chkListCmpAtt.AddDataUnit("tchkAtt", new AttribInfo[] { desc, name }, null);
                    chksum.Desc = "trl:Build_Logic_0_0";
                }
                else
                {
                    // SingleOrDefault throws if more than one child carries this name.
                    chksum = ChksElement.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "Build_Logic_0_0");
                }

                // Reached when the list exists but has no "Build_Logic_0_0" entry yet.
                if (chksum == null)
                {

                    var desc = new AttribInfo("desc", "Build_Logic_0_0");
                    var name = new AttribInfo("name", "Build_Logic_0_0");
                    chksum = ((DataUnit)ChksElement).AddDataUnit("tchkAtt", new AttribInfo[] { desc, name }, null);
                    chksum.Desc = "trl:Build_Logic_0_0";

                }
                // Exact type comparison, so a type derived from Attrib also returns an empty
                // string, which GenerateLogicBinFile treats as failure.
                if (chksum.GetType() != typeof(Attrib))
                {
                    return "";
                }
                ((Attrib)chksum).Value = chk;
            }
            else if (ChksElement != null)
            {
                // With a zero CRC the stale attribute is removed instead of storing 0.
                chksum = ChksElement.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "Build_Logic_0_0");
                if (chksum != null)
                {
                    DataOperators.RemoveDataUnit(chksum, true, false);
                }
            }

            // Returns the CRC in decimal. A zero CRC gives "0", which is not empty, so the caller
            // does not treat it as a failure.
            return chk.ToString();

        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;

namespace LogicBuildSpace
{
    internal partial class LogicMinolio
    {
        /// <summary>
        /// The opcode tables of the relay's logic and the working collections that every build or
        /// import empties and fills again.
        /// </summary>
        static LogicMinolio()
        {
            // Columns of a Ficha row (one operation of a Minolio logic): the operand of each input
            // and output pin, and its negation flag. Pin n is the n-th column of each list.
            DefInputColumns = Enumerable.Range(1, 8).Select(n => "E" + n).ToArray();
            DefNegInputColumns = Enumerable.Range(1, 8).Select(n => "NE" + n).ToArray();
            DefOutputColumns = Enumerable.Range(1, 4).Select(n => "S" + n).ToArray();
            DefNegOutputColumns = Enumerable.Range(1, 4).Select(n => "NS" + n).ToArray();

            // Comparator operation, written after the comparator opcode, by block type.
            ComparatorSettings = new Dictionary<string, byte>
            {
                { "EQ", 0 }, { "NE", 1 }, { "GT", 2 }, { "GE", 3 }, { "LT", 4 }, { "LE", 5 }
            };

            byte[] allPins = Enumerable.Range(0, 33).Select(n => (byte)n).ToArray();

            // Input pins that take analogue values; the other pins of these opcodes are digital.
            OpcodesWithAnalogInput = new Dictionary<byte, byte[]>
            {
                { (byte)OpcodeEnum.opcTimerOn, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcTimerOff, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcPulse, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcCableA, new byte[] { 0 } },
                { (byte)OpcodeEnum.opcAvg, allPins },
                { (byte)OpcodeEnum.opcLineMag, new byte[] { 0, 1, 2 } },
                { (byte)OpcodeEnum.opcNeutralMag, new byte[] { 0, 1, 2 } },
                { (byte)OpcodeEnum.opcMux, new byte[] { 0 } },
                { (byte)OpcodeEnum.opcMuxA, allPins },
                { (byte)OpcodeEnum.opcComparator, new byte[] { 0, 1 } },
                { (byte)OpcodeEnum.opcCmdGroup2, new byte[] { 2 } }
            };

            // Input pins that take a digital or an analogue resource; a resource there is written
            // by the opcode (ProcessAnyInputWritable).
            OpcodesWithAnyInput = new Dictionary<byte, byte[]>
            {
                { (byte)OpcodeEnum.opcAProcess, new byte[] { 0 } },
                { (byte)OpcodeEnum.opcSetValid, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcSetInvalid, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcSetQuestionable, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcPackQuality, new byte[] { 0 } }
            };

            // Input pins that may stay empty; an empty one is written as 0xFFFFFF. The command
            // origin is optional.
            DefOpcodesWithInputCanbeUnassigned = new Dictionary<byte, byte[]>
            {
                { (byte)OpcodeEnum.opcCmdGroup1, new byte[] { 1 } },
                { (byte)OpcodeEnum.opcCmdGroup2, new byte[] { 1 } }
            };

            // Opcodes of variable input count: only the connected inputs are written, after their
            // count.
            DefOpcodesWithInputCanbeUnassignedAndNoWrite = new UInt16[] { (ushort)OpcodeEnum.opcAnd, (ushort)OpcodeEnum.opcOr, (ushort)OpcodeEnum.opcAvg };
            DefOpcodesWithNumInputIndication = new UInt16[] { (ushort)OpcodeEnum.opcAnd, (ushort)OpcodeEnum.opcOr, (ushort)OpcodeEnum.opcAvg, (ushort)OpcodeEnum.opcMux, (ushort)OpcodeEnum.opcMuxA };
            DefOpcodesWithNumOutputIndication = new UInt16[0];
            DefOpcodesWithOutputCanbeUnassigned = new UInt16[0];

            DefOpcodesWithAnalogOutput = new UInt16[]
            {
                (ushort)OpcodeEnum.opcCableA, (ushort)OpcodeEnum.opcAvg, (ushort)OpcodeEnum.opcLineMag, (ushort)OpcodeEnum.opcNeutralMag,
                (ushort)OpcodeEnum.opcMuxA, (ushort)OpcodeEnum.opcAProcess, (ushort)OpcodeEnum.opcPackQuality
            };
            // Block types whose analogue output is an integer (type indicator 1).
            DefOpcodesWithIntegerOutput = new string[] { "PACK_QUALITY" };
            DefOpcodesWithDigCmdOutput = new UInt16[] { (ushort)OpcodeEnum.opcCmdGroup1 };
            DefOpcodesWithAnalogCmdOutput = new UInt16[] { (ushort)OpcodeEnum.opcCmdGroup2 };

            OpcodesDictionary = new Dictionary<string, string>();
            MemOpcodesDictionary = new Dictionary<string, string>();
            AnalogOutputOpcode = new Dictionary<string, string>();
            InternalRegister = new Dictionary<string, string>();
            InternalAnalogRegister = new Dictionary<string, string>();
            LocalVariables = new Dictionary<string, string>();
            SignalsUsedInLogicList = new Dictionary<string, string>();
            NewRefOutputs = new Dictionary<string, string>();
            InternalRegsDicco = new Dictionary<string, List<reg_info>>();
            UnConnectedDicco = new Dictionary<string, List<PinInfo>>();
            RegCableConnectionsDico = new Dictionary<string, List<InfoLine>>();
            ConnectLater = new Dictionary<string, List<FBDline>>();
            registersUsedInOutput = new List<string>();
            analogRegistersUsedInOutput = new List<string>();
            FlujoBytesToChkLogic = new List<byte>();
        }
    }
}

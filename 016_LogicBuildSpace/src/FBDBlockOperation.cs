using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;

namespace LogicBuildSpace
{
    /// <summary>
    /// Builds the diagram elements of one operation into sourceFBD. It also records, in static
    /// dictionaries shared by every instance, which block ids and registers are connected, so that
    /// later operations can wire back to it.
    /// </summary>
    internal class FBDBlockOperation
    {
        private int coordX;
        private int coordY;
        private int coordXForFBDBox;
        private int coordXForOutputs;
        private FBDbox fbdBox;
        private Operation operation;
        public ArrayList sourceFBD;
        public static Dictionary<string, Opcode> OpcodesbyName;
        /// <summary>
        /// Maps an operation's unique_id to the box id it was given. An id present here means that
        /// block has already been built.
        /// </summary>
        public static Dictionary<int, int> OperationFBDboxDicco = new Dictionary<int, int>();   // Operation Id (unique_id) , FBD Box number of the operation.
        public static Dictionary<string, string> CableConnectionsDicco = new Dictionary<string, string>();
        public static Dictionary<int, string> CablesInputDicco = new Dictionary<int, string>();
        public static Dictionary<int, string> CablesOutputDicco = new Dictionary<int, string>();

        private bool isCable;
        private Pou currentPou;

        public FBDBlockOperation(Operation op, int X, int Y, ref int FBDboxID, Pou pou)
        {
            this.coordX = X;
            this.coordY = Y;
            this.operation = op;
            this.sourceFBD = new ArrayList();
            Opcode opcode = OpcodesbyName[op.OpcodeName];

            currentPou = pou;
            isCable = (opcode.Name.Trim() == "CABLE" || opcode.Name.Trim() == "CABLEA" || opcode.Name.Trim() == "CABLEM");

            // When some inputs are not internal registers, their variable boxes (8 wide) sit at
            // coordX with a one-column gap, so the block moves right. With X = 10 the block goes
            // to column 19; with only register inputs it stays at 10.
            coordXForFBDBox = op.Inputs.Count == op.InRegs.Count() ? coordX : coordX + 8 + 1;
            op.FBDboxID = FBDboxID;
            // Dictionary.Add throws on a repeated unique_id, so each operation may be built only
            // once between calls to ClearDiccos.
            OperationFBDboxDicco.Add(op.unique_id, FBDboxID);
            fbdBox = new FBDbox(FBDboxID, coordXForFBDBox, coordY, op.Inputs.Count, op.Outputs.Count, opcode.Kind, op.StratonOpcodeName);
            // Outputs start one column after the block. A cable has no drawn box, so its width is
            // not added. With the block at 19 and Sx "4", output boxes start at 24. Sx must parse
            // as an integer or the constructor throws.
            coordXForOutputs = coordXForFBDBox + 1 + (isCable ? 0 : Int32.Parse(fbdBox.Sx));
            // A CABLE should not have BOXES in a SFB (they have only lines between the regs)
            if (!isCable)
                sourceFBD.Add(this.fbdBox);
            else
            {
                foreach (IOData inpt in op.Inputs)
                {
                    // Each cable's input register is stored under the cable's box id. GetOutOperId
                    // later uses this to step through the cable to the operation that really
                    // drives it.
                    CablesInputDicco.Add(FBDboxID, inpt.Value);
                }
            }

            // Inputs must be processed before outputs. For a cable, ProcessInputs replaces
            // fbdBox.Id with the upstream id, and ProcessOutputs then draws its lines from that
            // id. Both methods advance the shared id counter used for the next operation.
            ProcessInputs(op.Inputs, ref FBDboxID);
            ProcessOutputs(op.Outputs, ref FBDboxID);
        }

        private string ProcessInputs(List<IOData> InPuts, ref int Id)
        {
            FBDline newLine;
            int fromId;
            // The current id already belongs to this block, so the counter advances first and
            // variable boxes get the following ids.
            Id++;
            List<reg_info> outOperIds = null;
            bool Connected = false;
            try
            {
                foreach (IOData inPut in InPuts)
                {
                    if (string.IsNullOrEmpty(inPut.symbol.Trim()))        // Register
                    {
                        if (!string.IsNullOrEmpty(inPut.Value))         // It's connected
                        {
                            Connected = false;
                            LogicMinolio.InternalRegsDicco.TryGetValue(inPut.Value, out outOperIds);

                            // List with operations where the input reg is an output
                            if (outOperIds != null)
                            {
                                foreach (reg_info outOperId in outOperIds)
                                {
                                    if (outOperId.pin_type.Equals("OUT") && FBDBlockOperation.OperationFBDboxDicco.TryGetValue(outOperId.oper_id, out fromId))
                                    {
                                        Connected = true;

                                        // Inputs for a Cable are internal regs that are not used anywhere else. So they shouldn't have a FBDline (Connection) since they are only a representation of the regs used for the connection between the two other boxes.
                                        if(isCable)
                                        {
                                            // The cable takes the id of the box that drives it.
                                            // Lines leaving the cable's outputs then start
                                            // directly at that upstream box.
                                            fbdBox.Id = fromId.ToString();
                                        }
                                        else
                                        {
                                            // A source reached through a cable is resolved to the
                                            // real driving operation before the line is drawn.
                                            if (outOperId.isInCable)
                                                GetOutOperId(ref fromId, ref Connected);
                                            if (Connected)
                                            {
                                                newLine = new FBDline(inPut.Negated, fromId.ToString(), this.fbdBox.Id, outOperId.pin.ToString(), inPut.Pin.ToString());
                                                // A line is added only if no existing line matches
                                                // it on every field, so repeated register links do
                                                // not draw duplicate wires.
                                                if (!sourceFBD.OfType<FBDline>().Any(line => line.Negated == newLine.Negated && line.IdFrom == newLine.IdFrom && line.IdTo == newLine.IdTo && line.PInFrom == newLine.PInFrom && line.PInto == newLine.PInto && line.Cutx == newLine.Cutx && line.Cuty == newLine.Cuty))
                                                    sourceFBD.Add(newLine);

                                                // Adding connection to the diccionary for posterior use. (For Cables and Linkages)
                                                LogicMinolio.InfoLine thisLine = new LogicMinolio.InfoLine(currentPou, newLine);
                                                // Each register keeps the list of all lines made
                                                // through it in this run, together with its POU.
                                                // These lists are used later for cables and
                                                // linkages.
                                                if (LogicMinolio.RegCableConnectionsDico.TryGetValue(inPut.Value, out List<LogicMinolio.InfoLine> InfosLine))
                                                {
                                                    InfosLine.Add(thisLine);
                                                }
                                                else
                                                {
                                                    LogicMinolio.RegCableConnectionsDico.Add(inPut.Value, new System.Collections.Generic.List<LogicMinolio.InfoLine> { thisLine });
                                                }
                                            }
                                        }

                                        // We Remove from the UnConnectedDicco, since it now has an input
                                        if (LogicMinolio.UnConnectedDicco.TryGetValue(currentPou.Name.Trim() + '-' + inPut.Value, out List<PinInfo> to_change))
                                        {
                                            LogicMinolio.UnConnectedDicco.Remove(currentPou.Name.Trim() + '-' + inPut.Value);
                                        }
                                    }
                                }
                            }

                            // If the connection wasn't done (there is no Box that has defined as an output this reg), then we add to the ListDicco the current pin and box, so that we can connect in the future when we get to the operation that has this reg marked as output.
                            if (!Connected)     
                            {
                                PinInfo info = new PinInfo(inPut, this.fbdBox, false);
                                if (LogicMinolio.UnConnectedDicco.TryGetValue(currentPou.Name.Trim() + '-' + inPut.Value, out List<PinInfo> list))
                                {
                                    list.Add(info);
                                }
                                else
                                {
                                    LogicMinolio.UnConnectedDicco.Add(currentPou.Name.Trim() + '-' + inPut.Value, new System.Collections.Generic.List<PinInfo> { info });
                                }
                            }
                        }
                    }
                    else    // Const or Input
                    {
                        // A constant or external input gets an 8×1 variable box in the left
                        // column, on the row of its pin (Y + pin).
                        FBDvarbox inputBox = new FBDvarbox(Id++, this.coordX, this.coordY + inPut.Pin, 8, 1, inPut.symbol);
                        sourceFBD.Add(inputBox);

                        // Inputs for a Cable are internal regs that are not used anywhere else. So they shouldn't have a FBDline (Connection) since they are only a representation of the regs used for the connection between the two other boxes.
                        if (isCable)
                        {
                            // A cable fed straight from a variable box becomes an alias of that
                            // box, and no line is drawn into it.
                            fbdBox.Id = inputBox.Id;
                        }
                        else
                        {
                            // A variable box has a single pin, addressed as "0".
                            newLine = new FBDline(inPut.Negated, inputBox.Id, this.fbdBox.Id, "0", inPut.Pin.ToString());
                            if (!sourceFBD.OfType<FBDline>().Any(line => line.Negated == newLine.Negated && line.IdFrom == newLine.IdFrom && line.IdTo == newLine.IdTo && line.PInFrom == newLine.PInFrom && line.PInto == newLine.PInto && line.Cutx == newLine.Cutx && line.Cuty == newLine.Cuty))
                                sourceFBD.Add(newLine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the message is returned instead of thrown. Elements added
                // before the failure stay in sourceFBD.
                return ex.Message;
            }
            return "";
        }

        private string ProcessOutputs(List<IOData> OutPuts, ref int Id)
        {
            FBDline newLine;
            int toId;
            List<reg_info> intOperIds = null;
            const string tempConnectionId = "0";
            bool connected = false;
            try
            {
                foreach (IOData outPut in OutPuts)
                {
                    bool negated = false;

                    // A cable's output negation is the XOR of its first input and its output. For
                    // example, negated in and negated out gives a plain line, because the cable
                    // itself is not drawn and cannot show either inversion.
                    if (operation.Inputs.Count > 0)
                        negated = !isCable ? outPut.Negated : operation.Inputs[0].Negated ^ outPut.Negated;
                    else
                        negated = outPut.Negated;

                    // An empty symbol means the output is an internal register rather than a named
                    // variable.
                    if (string.IsNullOrEmpty(outPut.symbol.Trim()))        // Register
                    {
                        if (!string.IsNullOrEmpty(outPut.Value))    // It's connected; 
                        {
                            connected = false;
                            
                            LogicMinolio.InternalRegsDicco.TryGetValue(outPut.Value, out intOperIds);

                            // List with operations where the register is an input
                            if (intOperIds != null)
                            {
                                foreach (reg_info outOperId in intOperIds)
                                {
                                    // Only pins that read this register ("IN") and whose operation
                                    // is already built get a line now. Readers built later connect
                                    // from their own ProcessInputs.
                                    if (outOperId.pin_type.Equals("IN") && FBDBlockOperation.OperationFBDboxDicco.TryGetValue(outOperId.oper_id, out toId))
                                    {
                                        newLine = new FBDline(negated, this.fbdBox.Id, toId.ToString(), outPut.Pin.ToString(), outOperId.pin.ToString());
                                        if (!sourceFBD.OfType<FBDline>().Any(line => line.Negated == newLine.Negated && line.IdFrom == newLine.IdFrom && line.IdTo == newLine.IdTo && line.PInFrom == newLine.PInFrom && line.PInto == newLine.PInto && line.Cutx == newLine.Cutx && line.Cuty == newLine.Cuty))
                                            sourceFBD.Add(newLine);
                                        connected = true;

                                        // We Remove from the UnConnectedDicco, since it now has an output
                                        if (LogicMinolio.UnConnectedDicco.TryGetValue(currentPou.Name.Trim() + '-' + outPut.Value, out List<PinInfo> to_change))
                                        {
                                            LogicMinolio.UnConnectedDicco.Remove(currentPou.Name.Trim() + '-' + outPut.Value);
                                        }

                                        // Adding connection to the diccionary for posterior use. (For Cables and Linkages)
                                        LogicMinolio.InfoLine thisLine = new LogicMinolio.InfoLine(currentPou, newLine);
                                        if (LogicMinolio.RegCableConnectionsDico.TryGetValue(outPut.Value, out List<LogicMinolio.InfoLine> InfosLine))
                                        {
                                            InfosLine.Add(thisLine);
                                        }
                                        else
                                        {
                                            LogicMinolio.RegCableConnectionsDico.Add(outPut.Value, new System.Collections.Generic.List<LogicMinolio.InfoLine> { thisLine });
                                        }
                                    }
                                }
                            }

                            // If the connection wasn't done (there is no Box that has defined as an input this reg), then we add to the dicco the current pin and box, so that we can connect in the future when we get to the operation that has this reg marked as input.
                            if (!connected)     
                            {
                                PinInfo info = new PinInfo(outPut, this.fbdBox, true);
                                if (LogicMinolio.UnConnectedDicco.TryGetValue(currentPou.Name.Trim() + '-' + outPut.Value, out List<PinInfo> list))
                                {
                                    list.Add(info);
                                }
                                else
                                {
                                    LogicMinolio.UnConnectedDicco.Add(currentPou.Name.Trim() + '-' + outPut.Value, new System.Collections.Generic.List<PinInfo> { info });
                                }
                            }
                        }
                    }
                    else    // const or OutPut
                    {
                        // A cable's fbdBox.Id is borrowed from another element, so its output line
                        // leaves pin "0" instead of the output's own pin number.
                        string connectionPinId = !isCable ? outPut.Pin.ToString() : tempConnectionId;
                        FBDvarbox outputBox = new FBDvarbox(Id++, this.coordXForOutputs, this.coordY + outPut.Pin, 8, 1, outPut.symbol);
                        sourceFBD.Add(outputBox);
                        newLine = new FBDline(negated, this.fbdBox.Id, outputBox.Id, connectionPinId, tempConnectionId);
                        sourceFBD.Add(newLine);

                        // The box is absent from sourceFBD only for a cable. If a cable's first
                        // input register starts with "RD_" or "RA_", its output lines are kept in
                        // ConnectLater under "<POU>-<register>" so they can be rewired once that
                        // register's source is known.
                        if (operation.Inputs.Count() > 0 && isCable && !sourceFBD.Contains(fbdBox))
                        {
                            if (operation.Inputs[0].Value.StartsWith("RD_") || operation.Inputs[0].Value.StartsWith("RA_"))
                            {
                                List<FBDline> thisFBDBoxList = null;
                                if (LogicMinolio.ConnectLater.TryGetValue(currentPou.Name.Trim() + "-" + operation.Inputs[0].Value, out thisFBDBoxList))
                                {
                                    thisFBDBoxList.Add(newLine);
                                }
                                else
                                {
                                    LogicMinolio.ConnectLater.Add(currentPou.Name.Trim() + "-" + operation.Inputs[0].Value, new List<FBDline>() { newLine });
                                }
                            }                    
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }
        /// <summary>
        /// Moves outOperId from a box reached through a cable to the operation that actually drives
        /// the cable. It recurses while the driver is itself inside a cable.
        /// </summary>
        private void GetOutOperId(ref int outOperId, ref bool connected)
        {
            // Since we are in a Cable, we should look at the out operation of the cable.
            outOperId++;
            string operId = outOperId.ToString();
            // The search is for an element in the POU's existing diagram with id outOperId + 1.
            // Only when none is found is the id restored and looked up through CablesInputDicco.
            if (!currentPou.SourceFBD.FBDList.OfType<FBDbox>().Any(box => box.Id == operId) && !currentPou.SourceFBD.FBDList.OfType<FBDvarbox>().Any(box => box.Id == operId))
            {
                // Means it hasn't been created yet; we have to find the out oper.
                outOperId--;
                connected = false;
                string CablesOperId = String.Empty;
                if ((CablesInputDicco.TryGetValue(outOperId, out CablesOperId)) && (LogicMinolio.InternalRegsDicco.TryGetValue(CablesOperId, out List<reg_info> CablesOperInfo)))
                {
                    foreach (reg_info cable_reg in CablesOperInfo)
                    {
                        // It needs to be an Out or In type pin, so that we connect to the out operation, and not the in operation (which is the one actually looking at this operation we are trying to find)
                        if (cable_reg.pin_type.Equals("OUT") && FBDBlockOperation.OperationFBDboxDicco.TryGetValue(cable_reg.oper_id, out int cableOutId))
                        {
                            outOperId = cableOutId;
                            connected = true;
                            // Inputs for a Cable are internal regs that are not used anywhere else. So they shouldn't have a FBDline (Connection) since they are only a representation of the regs used for the connection between the two other boxes.
                            if (isCable)
                            {
                                fbdBox.Id = outOperId.ToString();
                            } 
                            else if (cable_reg.isInCable)
                            {
                                GetOutOperId(ref outOperId, ref connected);
                            }
                        }
                    }
                }
            }
            else
                // connected is true when an element with that id already exists in the diagram.
                connected = true;
        }

        public Operation Operation
        {
            get { return this.operation; }
        }

        public int CoordX
        {
            get { return this.coordX; }
        }

        public int CoordY
        {
            get { return this.coordY; }
        }

        public int CoordXLimit
        {
            // Output variable boxes only exist when some output is not an internal register
            get { return this.coordXForOutputs + (operation.Outputs.Count == operation.OutRegs.Count() ? 0 : 8) + 2 ; }
        }

        public int CoordYLimit
        {
            // The bottom edge is the block height Sy plus one row. Sy must parse as an integer.
            get { return this.coordY + Int32.Parse(fbdBox.Sy) + 1; }
        }

        /// <summary>
        /// Only this class's static maps are reset. The LogicMinolio dictionaries written above
        /// are not cleared here.
        /// </summary>
        public static void ClearDiccos()
        {
            OperationFBDboxDicco.Clear();
            CableConnectionsDicco.Clear();
            CablesInputDicco.Clear();
            CablesOutputDicco.Clear();
        }
    }

    /// <summary>
    /// Marks where an internal register is used: which operation, which pin, whether the pin is
    /// read ("IN") or written ("OUT"), and whether it sits inside a cable.
    /// </summary>
    public struct reg_info
    {
        public int oper_id { get; set; }
        public int pin { get; set; }
        public string pin_type { get; set; }
        public bool isInCable { get; set; }
        public string programName { get; set; }
    }

    public struct IOData
    {
        public Operation Operation;
        public Program Program { get { return Operation.Program; } }

        /// <summary>
        /// Name of register or SFB variable
        /// </summary>
        public string symbol { get; set; }
        /// <summary>
        /// Register Type
        /// </summary>
        public IODataTypes Type { get; set; }
        /// <summary>
        /// Connected register
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// Negated or not
        /// </summary>
        public bool Negated { get; set; }
        /// <summary>
        /// Pin in SFB
        /// </summary>
        public int Pin { get; set; }
    }

    public struct Operation
    {
        public Program Program;
        /// <summary>
        /// Unique id equals to CMP stream order 
        /// </summary>
        public int unique_id { get; set; }

        /// <summary>
        /// FBD-Box id 
        /// </summary>
        public int FBDboxID { get; set; }
        /// <summary>
        /// Straton opcode name
        /// </summary>
        public string OpcodeName { get; set; }

        /// <summary>
        /// Straton Name in case it is different from the opcode name
        /// </summary>
        public string StratonOpcodeName { get; set; }

        /// <summary>
        /// Input Registers
        /// </summary>
        public List<IOData> Inputs { get; set; }

        /// <summary>
        /// These are inputs that are internal registers. The constructor compares this count with
        /// Inputs.Count to decide whether input variable boxes exist.
        /// </summary>
        public IEnumerable<IOData> InRegs { get { return Inputs.Where(inpt => inpt.Type == IODataTypes.INTERNALREG); } }

        /// <summary>
        /// Output Registers
        /// </summary>
        public List<IOData> Outputs { get; set; }

        /// <summary>
        /// These are outputs that are internal registers. CoordXLimit compares this count with
        /// Outputs.Count to decide whether output variable boxes need width.
        /// </summary>
        public IEnumerable<IOData> OutRegs { get { return Outputs.Where(outp => outp.Type == IODataTypes.INTERNALREG); } }
    }

    public struct Program
    {
        public string Name;
        public List<Operation> Operations;
        public Program(string name)
        {
            this.Name = name;
            this.Operations = new List<Operation>();
        }
    }


    /// <summary>
    /// Pin data with fbdbox info
    /// </summary>
    public class PinInfo
    {
        public IOData Pin;
        public FBDbox Fbdbox;
        public bool isOutput;
        public PinInfo(IOData pin, FBDbox fbdbox, bool output)
        {
            Pin = pin;
            Fbdbox = fbdbox;
            isOutput = output;
        }
    }

    public class CMPVarInfo
    {
        public uint pos { get; set; }
        public bool usedAsOutput { get; set; }
        public byte BloqueId { get; set; }
        public byte SubBloqueId { get; set; }
        public bool varUsedIn61850 { get; set; }

        public string LNode { get; set; }
        public ushort idNode { get; set; } // divide LNodeVers por 100: obtém-se a versão. O resto da divisão é o idNode
        public ushort LNodeInst { get; set; }

        public ushort NodeOffset { get; set; }
        public ushort versNode { get; set; }

        public string doi { get; set; } // Data Object Instance
        public ushort doiLength { get; set; }

        public string ExtraData { get; set; }
        public ushort ExtraDataLength { get; set; }

        public CMPVarInfo()
        {
            this.usedAsOutput = false;
            this.varUsedIn61850 = false;
        }

        public CMPVarInfo(uint posInStream, bool AsOutput, ushort BlockId, ushort SubBlockId)
        {
            this.pos = posInStream;
            this.usedAsOutput = AsOutput;
            // Convert.ToByte throws OverflowException for block or sub-block ids above 255.
            this.BloqueId = Convert.ToByte(BlockId);
            this.SubBloqueId = Convert.ToByte(SubBlockId);
            // Block id 13 is the one that marks a variable as used in 61850.
            if (BlockId == 13)
            {
                this.varUsedIn61850 = true;
            }
            else
            {
                this.varUsedIn61850 = false;
            }
        }

        // Serve para querys 61850
        public CMPVarInfo(uint posInStream, bool AsOutput, ushort BlockId, ushort SubBlockId, string LNodeName, ushort Inst,
            ushort LNodeOffset, ushort LNodeVers,
            string Doi, ushort DoiLength,
            string DoiExtraInfo, ushort DoiExtraInfoLength)
        {
            if (BlockId == 13)
            {
                this.varUsedIn61850 = true;
            }
            else
            {
                this.varUsedIn61850 = false;
            }

            this.pos = posInStream;
            this.usedAsOutput = AsOutput;
            this.BloqueId = Convert.ToByte(BlockId);
            this.SubBloqueId = Convert.ToByte(SubBlockId);

            this.LNode = LNodeName;
            this.LNodeInst = Inst;

            this.NodeOffset = LNodeOffset;
            this.versNode = LNodeVers;

            // Math.DivRem splits versNode by 100. For 1203 the quotient is 12 and the remainder is
            // 3.
            UInt16 idNode = Convert.ToUInt16(Math.DivRem(versNode, 100, out int restDiv));

            // Only the remainder is kept, as idNode. With 1203 this gives idNode = 3, and versNode
            // keeps the full 1203.
            this.idNode = Convert.ToUInt16(restDiv); // resto da divisão de versNode por 100

            this.doi = Doi;
            this.doiLength = DoiLength;

            this.ExtraData = DoiExtraInfo;
            this.ExtraDataLength = DoiExtraInfoLength;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    internal partial class LogicMinolio
    {
        /// <summary>
        /// Unique id of each imported operation, in the order the operations are read. It never
        /// repeats, so the register uses recorded by an earlier import never match a new block.
        /// </summary>
        private static int importedOperations;

        /// <summary>
        /// A line drawn through an internal register while importing, with the program it belongs
        /// to.
        /// </summary>
        public class InfoLine
        {
            public Pou Pou;
            public FBDline Line;

            public InfoLine(Pou pou, FBDline line)
            {
                Pou = pou;
                Line = line;
            }
        }

        /// <summary>
        /// The program a ficha becomes: named after its Ficha_id ("Ficha" and its code when the id
        /// is empty) and numbered by its cod_fic.
        /// </summary>
        private static FichaInfo GetFichaInfo(string fichaId, int codFic)
        {
            return new FichaInfo(string.IsNullOrWhiteSpace(fichaId) ? "Ficha" + codFic : fichaId.Trim(), codFic);
        }

        /// <summary>
        /// Reads one operation of a ficha: the opcode (the supported opcode whose id is opcId) and
        /// the operand of each input and output pin, from the columns DefInputColumns /
        /// DefOutputColumns and their negation flags. An operand is written as in the logic block,
        /// the type byte and the 16-bit number in hex ("F0F003"). Digital registers (0xF000-0xF07F,
        /// 0x4000-0x7FFF) and analogue registers become the internal registers "RD_xxxx" /
        /// "RA_xxxx", and every use of one is recorded in InternalRegsDicco so that the blocks
        /// can be wired; any other operand is looked up in Dirfis (inputs) or Pulsos_sal (outputs),
        /// whose "Dir" column holds the operand and "Ref" the reference of the IED element it
        /// stands for, and otherwise in the IED, whose element of id "0x" + operand it is.
        /// </summary>
        private static Operation OperationWithInputsOutputs(DataRow operat,
                                                            ref Dictionary<string, string[]> InternalRegs,
                                                            ref List<string> FB_Vars,
                                                            ref List<string> CurrentLevelIRs,
                                                            string opcId,
                                                            DataTable Dirfis,
                                                            DataTable Pulsos_sal)
        {
            Opcode opcode = logic.ProgrammableLogicDef.SupportedOpcodes.Opcodes.FirstOrDefault(op => op.Id == opcId);
            if (opcode == null)
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + currentImportProgram + ". opcode " + opcId, "ERROR");
                throw new InvalidOperationException("Opcode " + opcId + " not supported");
            }

            string stratonName = opcode.StratonName.Split(',')
                                       .Select(name => name.Trim().Replace("{", string.Empty).Replace("}", string.Empty))
                                       .FirstOrDefault(name => name.Length > 0) ?? opcode.Name;
            bool isCable = opcode.Id == OPCODE_CABLE.ToString() || opcode.Id == OPCODE_CABLEM.ToString() || opcode.Id == OPCODE_CABLEA.ToString();

            Operation operation = new Operation
            {
                Program = new Program(currentImportProgram),
                unique_id = ++importedOperations,
                OpcodeName = opcode.Name,
                StratonOpcodeName = stratonName,
                Inputs = new List<IOData>(),
                Outputs = new List<IOData>()
            };

            ReadOperands(operat, DefInputColumns, DefNegInputColumns, "IN", Dirfis, isCable, operation, operation.Inputs);
            ReadOperands(operat, DefOutputColumns, DefNegOutputColumns, "OUT", Pulsos_sal, isCable, operation, operation.Outputs);
            return operation;
        }

        /// <summary>
        /// Adds to pins the operand of each column of the row that holds one, pin n being the n-th
        /// column.
        /// </summary>
        private static void ReadOperands(DataRow row, string[] columns, string[] negColumns, string pinType, DataTable references, bool isCable, Operation operation, List<IOData> pins)
        {
            for (int pin = 0; pin < columns.Length; pin++)
            {
                string code = CellText(row, columns[pin]);
                if (code.Length == 0)
                {
                    continue;
                }

                string negation = CellText(row, negColumns[pin]).ToUpperInvariant();
                bool negated = negation == "1" || negation == "TRUE" || negation == "T" || negation == "S";

                IOData operand = ReadOperand(code, negated, references);
                operand.Operation = operation;
                operand.Pin = pin;

                if (operand.Type == IODataTypes.INTERNALREG)
                {
                    AddRegisterUse(operand.Value, new reg_info
                    {
                        oper_id = operation.unique_id,
                        pin = pin,
                        pin_type = pinType,
                        isInCable = isCable,
                        programName = currentImportProgram
                    });
                }
                pins.Add(operand);
            }
        }

        /// <summary>
        /// The text of a cell, trimmed; empty for a missing column or a null value.
        /// </summary>
        private static string CellText(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
            {
                return string.Empty;
            }
            return Convert.ToString(row[column], CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// Reads an operand "TTNNNN" (type byte, 16-bit number, hex) into a register or a reference.
        /// </summary>
        private static IOData ReadOperand(string code, bool negated, DataTable references)
        {
            byte type = Convert.ToByte(code.Substring(0, 2), 16);
            ushort number = Convert.ToUInt16(code.Substring(2), 16);
            IOData operand = new IOData { symbol = string.Empty, Negated = negated };

            bool digitalRegister = (type == DigRegTypeId || type == DigRegNegTypeId) &&
                                   ((number >= RegIdInicOffset && number <= RegIdLimOffset) || (number >= RegId2InicOffset && number <= RegId2LimOffset));
            if (digitalRegister)
            {
                operand.Type = IODataTypes.INTERNALREG;
                operand.Value = "RD_" + number.ToString("X4");
                operand.Negated = negated ^ (type == DigRegNegTypeId);
                return operand;
            }
            if (type == AnalogRegTypeId && number <= MaxAnalogReg)
            {
                operand.Type = IODataTypes.INTERNALREG;
                operand.Value = "RA_" + number.ToString("X4");
                return operand;
            }

            operand.Type = type == SettingTypeId ? IODataTypes.SETTING : type == CteTypeId ? IODataTypes.CONSTANT : IODataTypes.IO;
            operand.Value = code;
            operand.symbol = FindOperandReference(code, type, number, references, ref negated);
            operand.Negated = negated;
            return operand;
        }

        /// <summary>
        /// The reference of the element an operand stands for: the "Ref" of its row in the table
        /// (a negated digital signal, type 0xF1, is then its signal negated), else the IED element
        /// of id "0x" + operand. A negated digital signal may be held by the element of the
        /// positive one, and the other way round; the negation is then turned. An operand that is
        /// found nowhere is reported and kept as "0x" + operand.
        /// </summary>
        private static string FindOperandReference(string code, byte type, ushort number, DataTable references, ref bool negated)
        {
            if (references != null && references.Columns.Contains("Dir") && references.Columns.Contains("Ref"))
            {
                DataRow row = references.AsEnumerable().FirstOrDefault(r => string.Equals(CellText(r, "Dir"), code, StringComparison.OrdinalIgnoreCase));
                if (row != null && CellText(row, "Ref").Length > 0)
                {
                    negated = negated ^ (type == DigSigNegTypeId);
                    return CellText(row, "Ref");
                }
            }

            IED ied = logic.GetParent<IED>();
            if (ied != null)
            {
                string id = "0x" + code.ToLowerInvariant();
                List<DataUnit> elements = ied.GetAllChildrenDeep();
                DataUnit element = elements.FirstOrDefault(du => string.Equals(du.Id, id, StringComparison.OrdinalIgnoreCase));
                if (element == null && (type == DigSigTypeId || type == DigSigNegTypeId))
                {
                    string otherId = "0x" + (type == DigSigTypeId ? DigSigNegTypeId : DigSigTypeId).ToString("x2") + number.ToString("x4");
                    element = elements.FirstOrDefault(du => string.Equals(du.Id, otherId, StringComparison.OrdinalIgnoreCase));
                    if (element != null)
                    {
                        negated = !negated;
                    }
                }
                if (element != null)
                {
                    return element.GetReferenceToElement(ied);
                }
            }

            LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidVariableIdentifier") + " " + code + " " + UITextLookupConverter.Traduccion("Program") + ": " + currentImportProgram, "ERROR");
            return "0x" + code;
        }

        /// <summary>
        /// Records a use of an internal register. A new writer of a register drops the uses
        /// recorded so far, so the readers that follow are wired to it only.
        /// </summary>
        private static void AddRegisterUse(string register, reg_info use)
        {
            List<reg_info> uses;
            if (!InternalRegsDicco.TryGetValue(register, out uses))
            {
                InternalRegsDicco.Add(register, new List<reg_info> { use });
                return;
            }
            if (use.pin_type == "OUT" && uses.Any(u => u.pin_type == "OUT"))
            {
                uses.Clear();
            }
            uses.Add(use);
        }

        /// <summary>
        /// Adds a variable box wired to a pin of a block (the same as the logic.cod import does).
        /// </summary>
        private static string CreateNewVarBoxAndAssignToFBD(int Id, int coordX, int coordY, int Pin, string VarValue, FBDbox fbdBox, bool negated, bool output, Pou pou)
        {
            return LogicCOD.CreateNewVarBoxAndAssignToFBD(Id, coordX, coordY, Pin, VarValue, fbdBox, negated, output, pou);
        }

        /// <summary>
        /// Wires the cables left pending (ConnectLater) in the programs of a task. A cable copies an
        /// internal register into variables; when the register is written in the same program, its
        /// lines start at the writer. Otherwise the register is passed through a variable of its
        /// name: the reading program reads that variable and every other program of the task that
        /// writes the register writes it.
        /// </summary>
        private static void CheckAndAddConnectionsBetweenPrograms(List<Pou> lpous, string task, ProgrammableLogic currentlogic)
        {
            List<Pou> taskPous = lpous.Where(pou => pou.Ztask == task).ToList();
            var changedPous = new HashSet<Pou>();

            foreach (var pending in ConnectLater)
            {
                int separator = pending.Key.IndexOf('-');
                string pouName = pending.Key.Substring(0, separator).Trim();
                string register = pending.Key.Substring(separator + 1);
                Pou reader = taskPous.FirstOrDefault(pou => pou.Name.Trim() == pouName);
                // Lines of a cable whose writer was drawn before it already start at the writer.
                List<FBDline> unwired = reader == null ? new List<FBDline>() : pending.Value.Where(line => !HasElement(reader, line.IdFrom)).ToList();
                if (!unwired.Any())
                {
                    continue;
                }

                List<InfoLine> uses;
                if (!RegCableConnectionsDico.TryGetValue(register, out uses))
                {
                    uses = new List<InfoLine>();
                }

                List<string> cableIds = unwired.Select(line => line.IdFrom).Distinct().ToList();
                InfoLine writer = uses.FirstOrDefault(use => use.Pou == reader && HasElement(reader, use.Line.IdFrom));
                string fromId;
                string fromPin;
                if (writer != null)
                {
                    fromId = writer.Line.IdFrom;
                    fromPin = writer.Line.PInFrom;
                }
                else
                {
                    FBDvarbox registerVar = reader.SourceFBD.FBDList.OfType<FBDvarbox>().FirstOrDefault(v => v.Symbol == register)
                                            ?? AddRegisterVarBox(reader, register);
                    DeclareRegisterVariable(reader, register);
                    fromId = registerVar.Id;
                    fromPin = "0";

                    foreach (var writerUse in uses.Where(use => use.Pou != reader && taskPous.Contains(use.Pou) && HasElement(use.Pou, use.Line.IdFrom))
                                                  .GroupBy(use => use.Pou).Select(group => group.First()))
                    {
                        if (!writerUse.Pou.SourceFBD.FBDList.OfType<FBDvarbox>().Any(v => v.Symbol == register))
                        {
                            FBDvarbox published = AddRegisterVarBox(writerUse.Pou, register);
                            writerUse.Pou.SourceFBD.FBDList.Add(new FBDline(false, writerUse.Line.IdFrom, published.Id, writerUse.Line.PInFrom, "0"));
                            changedPous.Add(writerUse.Pou);
                        }
                        DeclareRegisterVariable(writerUse.Pou, register);
                    }
                }

                foreach (FBDline line in unwired)
                {
                    line.IdFrom = fromId;
                    line.PInFrom = fromPin;
                }

                // The cable itself is not drawn: lines left ending at it go nowhere.
                foreach (FBDline dangling in reader.SourceFBD.FBDList.OfType<FBDline>().Where(line => cableIds.Contains(line.IdTo)).ToList())
                {
                    reader.SourceFBD.FBDList.Remove(dangling);
                }
                changedPous.Add(reader);
            }

            foreach (Pou pou in changedPous)
            {
                List<string> errores = new List<string>();
                ProgLogicOperators.CheckDuplicateInputsToPin(pou, ref errores, currentlogic);
                foreach (var error_content in errores)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + error_content, "Error");
                }
            }
        }

        /// <summary>
        /// Whether the program's diagram holds a block, variable or corner of that id.
        /// </summary>
        private static bool HasElement(Pou pou, string id)
        {
            return pou.SourceFBD.FBDList.OfType<FBDbox>().Any(b => b.Id == id) ||
                   pou.SourceFBD.FBDList.OfType<FBDvarbox>().Any(v => v.Id == id) ||
                   pou.SourceFBD.FBDList.OfType<FBDcorner>().Any(c => c.Id == id);
        }

        /// <summary>
        /// Adds a variable box named after a register, on the row below the program's lowest
        /// element, with an id after the program's highest one.
        /// </summary>
        private static FBDvarbox AddRegisterVarBox(Pou pou, string register)
        {
            var ids = pou.SourceFBD.FBDList.OfType<FBDbox>().Select(b => b.Id)
                         .Concat(pou.SourceFBD.FBDList.OfType<FBDvarbox>().Select(v => v.Id))
                         .Concat(pou.SourceFBD.FBDList.OfType<FBDcorner>().Select(c => c.Id));
            int nextId = ids.Select(id => { int n; return int.TryParse(id, out n) ? n : -1; }).DefaultIfEmpty(-1).Max() + 1;
            int row = pou.SourceFBD.FBDList.OfType<FBDbox>().Select(b => ToInt(b.Dy) + ToInt(b.Sy))
                         .Concat(pou.SourceFBD.FBDList.OfType<FBDvarbox>().Select(v => ToInt(v.Dy) + ToInt(v.Sy)))
                         .DefaultIfEmpty(Logic_Constants.INIT_Y).Max() + Logic_Constants.BORDER_Y;

            FBDvarbox varbox = new FBDvarbox(nextId, Logic_Constants.INIT_X, row, Logic_Constants.VAR_WIDTH, Logic_Constants.VAR_HEIGHT, register);
            pou.SourceFBD.FBDList.Add(varbox);
            return varbox;
        }

        private static int ToInt(string value)
        {
            int number;
            return int.TryParse(value, out number) ? number : 0;
        }

        /// <summary>
        /// Declares the variable of a register in the program's LOCAL group, REAL for an analogue
        /// register ("RA...") and BOOL for a digital one.
        /// </summary>
        private static void DeclareRegisterVariable(Pou pou, string register)
        {
            if (pou.vargroup == null)
            {
                pou.vargroup = new VarGroup(pou.Name.Trim(), "LOCAL");
            }
            if (!pou.vargroup.Vars.Any(v => v.VarName == register))
            {
                pou.vargroup.Vars.Add(new StratonVar(register, register.StartsWith("RA") ? "REAL" : "BOOL"));
            }
        }
    }
}

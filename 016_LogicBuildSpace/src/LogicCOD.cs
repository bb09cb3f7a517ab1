/*
 * Converts programmable logic between FBD diagrams and the text of a logic.cod file, in both
 * directions. GenerateFileLogicaCod walks each program's FBD elements in list order and writes one
 * text line per function box, plus a CABLE line for each variable box wired straight to other
 * variable boxes. The wires between boxes, and the local variables, become internal registers
 * numbered from one counter shared by all programs; per-opcode limits, line length and the
 * register ceiling are checked at the end. ImportFileLogicaCod goes the other way: it parses the
 * file and turns each operation into a box with input and output variable boxes on a grid.
 * Operations that share an internal register are joined by lines, and registers left unconnected
 * become local variables. Both directions keep their working data in static fields set up at the
 * start of each run, so two runs must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using static Cymemex.Common.ResourceLibrary.FileParsers.FileCOD;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    class LogicCOD
    {
        /// <summary>
        /// Highest internal register number allowed. GetLocalVariable refuses to allocate past it,
        /// and GenerateFileLogicaCod fails the whole run if the shared counter ends above it.
        /// </summary>
        private const int MAX_INTERNAL_REG = 1023;
        /// <summary>
        /// A generated line longer than this many characters sets maxLengthWarningFlag, which
        /// becomes a warning and a false result at the end of generation.
        /// </summary>
        private const int MAX_LINE_CHARS = 80;

        private const string TAG = "Tag_IED";
        /// <summary>
        /// Attribute holding a signal's index within its group. It is written as the signal part of
        /// an address and matched against IOData.Signal on import.
        /// </summary>
        private const string INDEX = "Index";
        /// <summary>
        /// Attribute holding a constant's value. It is used both to emit constants and, on import,
        /// to find a constant item by its value.
        /// </summary>
        private const string VALOR = "Valor";
        /// <summary>
        /// These stereotypes make a referenced item a logical setting or constant rather than an
        /// IED signal, so ProcessInput emits it with FormatSetting or FormatConstant instead of an
        /// address.
        /// </summary>
        private const string SETTING = "tLogicalSetting";
        private const string CONSTANT = "tLogicalConstant";
        /// <summary>
        /// Opcode name written for a direct variable-to-variable connection; on import, boxes of
        /// this opcode are not drawn.
        /// </summary>
        private const string CABLE = "CABLE";
        /// <summary>
        /// Maps "sourceBoxId - pin", or "localSymbol - 0", to an allocated register number, so both
        /// ends of a wire resolve to the same register. It is cleared at the start of each program.
        /// </summary>
        private static readonly Dictionary<string, string> InternalRegister = new Dictionary<string, string>();
        /// <summary>
        /// Maps each local variable symbol to its register number for the current program; a symbol
        /// used on several variable boxes shares one register.
        /// </summary>
        private static readonly Dictionary<string, string> LocalVariables = new Dictionary<string, string>();
        /// <summary>
        /// Output pins already written for the box being processed, so a pin that feeds several
        /// boxes emits its register only once. It is cleared before each box.
        /// </summary>
        private static readonly List<PinDef> registersUsedInOutput = new List<PinDef>();

        /// <summary>
        /// Accumulates the whole generated file across all programs of one run.
        /// </summary>
        private static System.Text.StringBuilder logicCod;
        /// <summary>
        /// Maps each opcode's Straton name, which is the FBDbox Type, to the name written in the
        /// file. Opcodes without a Straton name have no entry, so a box whose Type has no entry
        /// makes the lookup throw.
        /// </summary>
        private static Dictionary<string, string> OpcodesDictionary = null;
        /// <summary>
        /// Element lists of the program being generated. ProcessProgram refills them and the input
        /// and output helpers read them.
        /// </summary>
        private static List<FBDbox> opcodes;
        private static List<FBDline> lines;
        private static List<FBDcorner> corners;
        private static List<FBDvarbox> vars;
        /// <summary>
        /// Assigned from the length of each generated line and checked once, after all programs.
        /// </summary>
        private static bool maxLengthWarningFlag;

        /// <summary>
        /// Opcodes whose inputs must carry the single digital stereotype ISC_STEREOTYPE whenever
        /// the input resolves to a stereotyped item.
        /// </summary>
        private static readonly string[] opcodesWithExclusivelyISCInputs = { "AND", "OR", "NOT", "XOR", "CABLE", "FFRS", "DEACT", "CONT" };
        /// <summary>
        /// Opcodes whose outputs must carry ISC_STEREOTYPE whenever the output resolves to a
        /// stereotyped item.
        /// </summary>
        private static readonly string[] opcodesWithExclusivelyISCOutputs = { "AND", "OR", "NOT", "CABLE", "XOR", "FFRS", "MANDO", "ESC", "TEMPOR", "DNIVEL", "DEACT", "CMPCONT" };

        /// <summary>
        /// Last register number handed out. It is reset per generation run, not per program, so
        /// register numbers stay unique across the whole file. Example: if program one uses
        /// registers 1 to 7, program two starts at 8.
        /// </summary>
        private static int registerIndex;

        /// <summary>
        /// The logic and program being generated; used to resolve references and in error messages.
        /// </summary>
        private static ProgrammableLogic currentLogic;
        private static string currentProgram;

        /// <summary>
        /// Running success flag for generation. It starts from the caller's value and is cleared by
        /// any validation failure.
        /// </summary>
        private static bool resultGenLogicCod = true;

        /// <summary>
        /// Layout units for imported diagrams. The first block starts at (INIT_X, INIT_Y). A box
        /// sits INIT_X to the right of its column when it needs no input varboxes, and VAR_WIDTH +
        /// CONNECTION_GAP to the right otherwise.
        /// </summary>
        private const int INIT_X = 2;
        private const int INIT_Y = 2;
        private const int CONNECTION_GAP = 1;
        /// <summary>
        /// NOINPUTS_GAP is added after a block's right edge before a chained block; BORDER_Y is
        /// added under a box's height.
        /// </summary>
        private const int NOINPUTS_GAP = 2;

        /// <summary>
        /// Size of every variable box created on import.
        /// </summary>
        private const int VAR_WIDTH = 8;
        private const int VAR_HEIGHT = 1;
        private const int BORDER_X = 2;
        private const int BORDER_Y = 1;

        /// <summary>
        /// Stereotype prefixes that classify IED items by signal kind. Generation tests them with
        /// Contains; import groups items with StartsWith.
        /// </summary>
        private const string ISC_STEREOTYPE = "tUCSComsSingleDig";
        private const string MEA_STEREOTYPE = "tUCSComsAnalog";
        private const string ISE_STEREOTYPE = "tUCSComsMandos";
        private const string ISS_STEREOTYPE = "tUCSComsEscSalDig";
        private const string CON_STEREOTYPE = "tUCSComsCounter";
        /// <summary>
        /// Reference prefix for settings on import. The setting number from the file is appended,
        /// followed by a closing %.
        /// </summary>
        private const string SETTINGS_REF = "%$.Resources.Logica.LogicalSettingResGrp.0.";
        private const string CONSTANTS_REF = "%$.Resources.Logica.LogicalConstantsResGrp.0%";
        private const string ZPATH_TO_IEDNAME = "#ancestor::IED/Header/Info/Group[@id='IEDInfo']/Attrib[@id='IEDname']#";

        /// <summary>
        /// Next element id for imported diagrams. Each new box and varbox takes Id++, and
        /// ProcessProgram restarts it at 0 for every program.
        /// </summary>
        private static int Id;

        /// <summary>
        /// Import lookup lists, built once per import from the IED's stereotyped items: constants
        /// matched by value, and ISC, MEA, ISE, ISS and counter items for resolving IO addresses.
        /// </summary>
        private static IEnumerable<Item> Constants;
        private static List<Item> ISCs;
        private static List<Item> MEAs;
        private static List<Item> ISEs;
        private static List<Item> ISSs;
        private static List<Item> CONs;
        private static IED processIED;

        // Definition of opcodes with sereval output pin
        private static readonly string[] DefOpcodesWithSeveralOutputPin = new string[] { "FMANDO", "DNIVEL" };

        /// <summary>
        /// Pairs the line leaving a variable box with the symbol of the variable box it reaches, so
        /// ProcessOutput can use both the target symbol and the line's negation.
        /// </summary>
        public class varboxInfo
        {
            public FBDline Line;
            public string Symbol;

            public varboxInfo(){}

            public varboxInfo(FBDline line, string value)
            {
                this.Line = line;
                this.Symbol = value;
            }
        }

        /// <summary>
        /// Builds the logic.cod text for all programs in order, each after its header line. The
        /// caller's flag is the starting value. It comes back false if any program failed, any
        /// opcode exceeds its Max, a line was too long or more than MAX_INTERNAL_REG registers were
        /// allocated. Whatever text was produced is returned even when there are errors.
        /// </summary>
        public static string GenerateFileLogicaCod(ProgrammableLogic logic, ref bool resultGenLogic)
        {
            // Register numbering restarts only here, once per run.
            registerIndex = 0;

            logicCod = new System.Text.StringBuilder();
            currentLogic = logic;

            resultGenLogicCod = resultGenLogic;

            // Rebuilt for each run from the logic definition; ToDictionary throws if two opcodes
            // share a Straton name.
            OpcodesDictionary = logic.ProgrammableLogicDef.SupportedOpcodes.Opcodes.Where(op => op.StratonName != null).ToDictionary(op => op.StratonName, op => op.Name);

            foreach (Pou program in logic.Programs.Pous)
            {
                logicCod.AppendLine(FileCOD.FormatProgramHeader(program.Name));
                logicCod.Append(ProcessProgram(program));
            }

            // Boxes are counted across every program together, not per program. This local hides
            // the static opcodes list.
            var opcodes = logic.Programs.Pous.SelectMany(pou => pou.SourceFBD.FBDList.OfType<FBDbox>()).ToArray();

            // Only opcodes with a Max take part. Example: Max 10 with 11 boxes of that type across
            // all programs gives an error and a false result.
            Dictionary<string, int?> opcodesToCheck = logic.ProgrammableLogicDef.SupportedOpcodes.Opcodes.Where(op => op.Max != null).ToDictionary(op => op.StratonName, op => op.Max);

            foreach (var opType in opcodesToCheck.Keys)
            {
                var count = opcodes.Count(op => op.Type == opType);
                var max = opcodesToCheck[opType];
                if (count > max)
                {
                    CentralConsoleAndErrorManager.ThrowError("logic.cod : Too many operators of type " + opType + ".Max = " + opcodesToCheck[opType]);
                    resultGenLogic = false;
                }
            }

            if (maxLengthWarningFlag)
            {
                CentralConsoleAndErrorManager.ThrowWarning("logic.cod : Max string length exceeded");
                resultGenLogic = false;
            }

            if (registerIndex > MAX_INTERNAL_REG)
            {
                CentralConsoleAndErrorManager.ThrowError("logic.cod : Max internal registers used exceeded");
                resultGenLogic = false;
            }

            // A false from any program, held in resultGenLogicCod, also makes the caller's result
            // false.
            resultGenLogic = resultGenLogic && resultGenLogicCod;

            return logicCod.ToString();
        }

        /// <summary>
        /// Produces the text lines of one program. Checks on user-defined blocks and corners run
        /// first, and any error there drops the whole program's text. Elements are then handled in
        /// FBDList order. That order fixes both the order of the output lines and the order in
        /// which register numbers are handed out.
        /// </summary>
        private static string ProcessProgram(Pou program)
        {
            // Register keys and local variables are per program, but registerIndex is not, so
            // numbers continue from the previous program.
            InternalRegister.Clear();
            LocalVariables.Clear();

            string operation;
            System.Text.StringBuilder logicCodProgram = new System.Text.StringBuilder();
            string inputStereotype = string.Empty;
            string outputStereotype = string.Empty;

            var listCellsError = new List<string>();

            currentProgram = program.Name;
            // These static lists serve the helper methods for the rest of this program.
            opcodes = program.SourceFBD.FBDList.OfType<FBDbox>().ToList();
            corners = program.SourceFBD.FBDList.OfType<FBDcorner>().ToList();
            lines = program.SourceFBD.FBDList.OfType<FBDline>().ToList();
            vars = program.SourceFBD.FBDList.OfType<FBDvarbox>().ToList();
            
            ProgLogicOperators.CheckUseOfUDFB(opcodes, ref listCellsError, currentLogic, OpcodesDictionary, currentProgram);
            ProgLogicOperators.CheckUnconnectedCorners(corners, lines, ref listCellsError, currentLogic, currentProgram);
            if (listCellsError.Count > 0)
            {
                foreach (var error in listCellsError)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("Program") + ": " + error, "ERROR");
                }
                resultGenLogicCod = false;
                return string.Empty;
            }
            else
            {
                for (int i = 0; i < program.SourceFBD.FBDList.Count; i++)
                {
                    try
                    {
                        // A line is handled only through the boxes and varboxes it connects, never
                        // on its own.
                        if (program.SourceFBD.FBDList[i].GetType() == typeof(FBDline))
                        {
                            continue;
                        }

                        // A variable box emits a line only when it is wired directly to other
                        // variable boxes.
                        if (program.SourceFBD.FBDList[i].GetType() == typeof(FBDvarbox))
                        {
                            operation = string.Empty;
                            TreatDirectConnectionsBtwVariables(program.SourceFBD.FBDList[i], ref operation);

                            if (operation.Length > 0)
                            {
                                logicCodProgram.AppendLine(operation);
                            }
                            continue;
                        }

                        var opcode = program.SourceFBD.FBDList[i] as FBDbox;

                        if (opcode == null)
                        {
                            continue;
                        }
                        // Reset so that output pins are deduplicated within this box only.
                        registersUsedInOutput.Clear();

                        operation = string.Empty;

                        string opID = opcode.Id;
                        // Type is the Straton name. The switch and the ISC lists compare against
                        // it, and OpcodesDictionary turns it into the written name.
                        string type = opcode.Type.Trim();

                        switch (type)
                        {
                            // ESC reads its four fixed pins through ProcessESCInputs, then writes
                            // one output per line leaving it, ordered by source pin.
                            case "ESC":
                                operation += ProcessESCInputs(opID);
                                // The collected input text is wrapped by FormatInputs and prefixed
                                // with the opcode name; outputs are then appended after it.
                                operation = OpcodesDictionary[opcode.Type] + FileCOD.FormatInputs(operation);

                                // NaturalStringComparer orders pin names numerically, so pin "10"
                                // comes after "2".
                                var outputLines = lines.Where(line => line.IdFrom == opID).OrderBy(line => line.PInFrom, new NaturalStringComparer());
                                foreach (var line in outputLines)
                                {
                                    outputStereotype = string.Empty;
                                    operation += ProcessOutput(line, ref outputStereotype);
                                    if (opcodesWithExclusivelyISCOutputs.Contains(opcode.Type))
                                    {
                                        CheckValidVariableStereotype(outputStereotype, ISC_STEREOTYPE, opcode.Type);
                                    }
                                }

                                break;

                            // DNIVEL takes both its inputs and its outputs from the fixed pin
                            // lists in FileCOD, so unconnected pins still take their slots.
                            case "DNIVEL":
                                operation += ProcessDNivelInputs(opID);
                                operation = OpcodesDictionary[opcode.Type] + FileCOD.FormatInputs(operation);

                                operation += ProcessDNivelOutputs(opID);

                                break;

                            // CMPCONT reads its inputs through ProcessCMPCONTInputs and writes its
                            // outputs like the default case.
                            case "CMPCONT":
                                operation += ProcessCMPCONTInputs(opID);
                                operation = OpcodesDictionary[opcode.Type] + FileCOD.FormatInputs(operation);

                                outputLines = lines.Where(line => line.IdFrom == opID).OrderBy(line => line.PInFrom, new NaturalStringComparer());
                                foreach (var line in outputLines)
                                {
                                    outputStereotype = string.Empty;
                                    operation += ProcessOutput(line, ref outputStereotype);
                                    if (opcodesWithExclusivelyISCOutputs.Contains(opcode.Type))
                                    {
                                        CheckValidVariableStereotype(outputStereotype, ISC_STEREOTYPE, opcode.Type);
                                    }
                                }

                                break;

                            // COUNT_I reads its inputs from the highest pin down, the reverse of
                            // the default case.
                            case "COUNT_I":
                                outputLines = lines.Where(line => line.IdTo == opID).OrderByDescending(line => line.PInto, new NaturalStringComparer());
                                foreach (var line in outputLines)
                                {
                                    inputStereotype = string.Empty;
                                    operation += ProcessInput(line, ref inputStereotype);
                                    if (opcodesWithExclusivelyISCInputs.Contains(opcode.Type))
                                    {
                                        CheckValidVariableStereotype(inputStereotype, ISC_STEREOTYPE, opcode.Type);
                                    }
                                }

                                operation = OpcodesDictionary[opcode.Type] + FileCOD.FormatInputs(operation);


                                outputLines = lines.Where(line => line.IdFrom == opID).OrderBy(line => line.PInFrom, new NaturalStringComparer());
                                foreach (var line in outputLines)
                                {
                                    outputStereotype = string.Empty;
                                    operation += ProcessOutput(line, ref outputStereotype);
                                    if (opcodesWithExclusivelyISCOutputs.Contains(opcode.Type))
                                    {
                                        CheckValidVariableStereotype(outputStereotype, ISC_STEREOTYPE, opcode.Type);
                                    }
                                }

                                break;

                            // Every other opcode reads its inputs in ascending pin order, then
                            // writes its outputs in ascending source-pin order.
                            default:
                                outputLines = lines.Where(line => line.IdTo == opID).OrderBy(line => line.PInto, new NaturalStringComparer());
                                foreach (var line in outputLines)
                                {
                                    inputStereotype = string.Empty;
                                    operation += ProcessInput(line, ref inputStereotype);
                                    if (opcodesWithExclusivelyISCInputs.Contains(opcode.Type))
                                    {
                                        CheckValidVariableStereotype(inputStereotype, ISC_STEREOTYPE, opcode.Type);
                                    }
                                }

                                operation = OpcodesDictionary[opcode.Type] + FileCOD.FormatInputs(operation);

                                outputLines = lines.Where(line => line.IdFrom == opID).OrderBy(line => line.PInFrom, new NaturalStringComparer());
                                foreach (var line in outputLines)
                                {
                                    outputStereotype = string.Empty;
                                    operation += ProcessOutput(line, ref outputStereotype);
                                    if (opcodesWithExclusivelyISCOutputs.Contains(opcode.Type))
                                    {
                                        CheckValidVariableStereotype(outputStereotype, ISC_STEREOTYPE, opcode.Type);
                                    }
                                }

                                break;
                        }

                        // A failed input check only empties that part of the line. The line is
                        // still written, and the failure travels through resultGenLogicCod.
                        logicCodProgram.AppendLine(operation);

                        maxLengthWarningFlag = (operation.Length > MAX_LINE_CHARS);
                    }
                    catch (Exception e)
                    {
                        // Any exception drops this program's text and fails the run; one example
                        // is a box type with no entry in OpcodesDictionary. Text already added for
                        // earlier programs is kept.
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error desconocido " + e.Message + " " + e.Source + " " + e.StackTrace);
                        LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("LogicError") + " : " + currentProgram, "ERROR");
                        resultGenLogicCod = false;
                        return string.Empty;
                    }
                }

                return logicCodProgram.ToString();
            }
        }

        /// <summary>
        /// Turns the variable box at the source of an input into input text. A %...% symbol is
        /// resolved to a model item. A setting becomes its position in the parent group, a constant
        /// its Valor attribute, and anything else an IED address with a signal index. A symbol that
        /// parses as a number is written as a constant, and any other symbol becomes a local
        /// variable register. Only references set inputType, so numbers and locals pass the
        /// stereotype checks.
        /// </summary>
        private static string ProcessInput(FBDvarbox inputVar, bool Negated, ref string inputType)
        {
            double aux;

            if (inputVar.Symbol.StartsAndEndsWith("%"))
            {
                Item logicalSetting = (Item) DataOperators.GetReferencedElement(inputVar.Symbol, currentLogic);

                if (logicalSetting == null)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("MissingInputVariable") + " " + UITextLookupConverter.Traduccion("VariableNoLongerExistsInProgram") + ": " + currentProgram, "ERROR");
                    resultGenLogicCod = false;
                    return string.Empty;
                }

                inputType = logicalSetting.Stereotype;
                switch (logicalSetting.Stereotype)
                {
                    case SETTING:
                        // Example: the third item of the settings group gives index 2.
                        return FileCOD.FormatSetting(((RsGroup) logicalSetting.Parent).Items.IndexOf(logicalSetting).ToString(), Negated);

                    case CONSTANT:
                        string constantValue = logicalSetting.Attributes.Single(at => at.Name == VALOR)._value;
                        return FileCOD.FormatConstant(constantValue, Negated);
                }

                return FileCOD.FormatInput(GetAddressAndSignal(logicalSetting, Negated));
            }

            // Float style with the neutral culture accepts text such as "1.5" or "-3e2" whatever
            // the machine's locale.
            if (double.TryParse(inputVar.Symbol, System.Globalization.NumberStyles.Float, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral, out aux))
            {
                return FileCOD.FormatConstant(inputVar.Symbol, Negated);
            }

            if (inputVar.Symbol != null)
            {
                return FileCOD.FormatInput(GetLocalVariable(inputVar.Symbol, Negated, false, -1));
            }

            return string.Empty;
        }

        /// <summary>
        /// Finds what drives an input line: a variable box, a corner, or otherwise a box whose
        /// output register is read. A corner is followed back by rewriting this line to start where
        /// the corner's incoming line starts, with the two negations XORed, and then retrying. The
        /// rewrite changes the line object in the program model.
        /// </summary>
        private static string ProcessInput(FBDline line, ref string inputStereotype)
        {
            FBDvarbox inputVar = vars.SingleOrDefault(v => v.Id == line.IdFrom);

            if (inputVar == null)
            {
                FBDcorner corner = null;

                try
                {
                    // SingleOrDefault throws when two corners share this id, and that is reported
                    // as a corner with several outputs.
                    corner = corners.SingleOrDefault(v => v.Id == line.IdFrom);
                }
                catch (InvalidOperationException e)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("ConersWithMultipleOutputsNotSupported"), "ERROR");
                    return string.Empty;
                }
                if (corner == null)
                {
                    // With no varbox and no corner, the source is a box, so the input reads that
                    // box's output register.
                    return FileCOD.FormatInput(GetInternalRegister(line, false));
                }

                try
                {
                    FBDline lineBT4 = lines.SingleOrDefault(ln => ln.IdTo == corner.Id);
                    if (lineBT4 != null)
                    {
                        line.IdFrom = lineBT4.IdFrom;
                        // Example: a negated line into a corner that is fed by a negated line
                        // gives true XOR true = false, a plain input.
                        line.Negated = line.Negated ^ lineBT4.Negated;
                        return ProcessInput(line, ref inputStereotype);
                    }

                    
                }
                catch (InvalidOperationException e)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("ConersWithMultipleOutputsNotSupported"), "ERROR");
                    return string.Empty;
                }
                
            }

            return ProcessInput(inputVar, line.Negated, ref inputStereotype);
        }

        /// <summary>
        /// Reads ESC pins "0" to "3" in order. Pins 0 and 1 are signals. Pin 1 must resolve to an
        /// item whose stereotype contains ISS_STEREOTYPE, so a local or a number there fails,
        /// because its stereotype stays empty. Pins 2 and 3 give the minimum and maximum as
        /// constant values, with 2 and 1 when unconnected, and a negated line prefixes "/".
        /// Example: with both unconnected, the inputs are followed by "{2,1}".
        /// </summary>
        private static string ProcessESCInputs(string opID)
        {
            string inputs = string.Empty;
            string tMin = string.Empty;
            string tMax = string.Empty;
            string constValue = string.Empty;
            string inputStereotype = string.Empty;

            for (int input = 0; input < 4; input++)
            {
                inputStereotype = string.Empty;

                // At most one line may end on each pin. Otherwise SingleOrDefault throws, and the
                // caller's catch drops the program.
                var inputFBDLine = lines.SingleOrDefault(ln => ln.IdTo == opID && ln.PInto == input.ToString().Trim());

                switch (input)
                {
                    case 2:
                        if (inputFBDLine != null)
                        {
                            constValue = GetConstantValue(inputFBDLine);
                        }
                        else
                        {
                            constValue = "2";
                        }
                        tMin = "{" + (inputFBDLine != null && inputFBDLine.Negated ? "/" : string.Empty) + constValue + ",";
                        break;
                    case 3:
                        if (inputFBDLine != null)
                        {
                            constValue = GetConstantValue(inputFBDLine);
                        }
                        else
                        {
                            constValue = "1";
                        }
                        tMax = (inputFBDLine != null && inputFBDLine.Negated ? "/" : string.Empty) + constValue + "}";
                        break;
                    default:
                        inputs += ProcessInput(inputFBDLine, ref inputStereotype);
                        if (input == 1)
                        {
                            if (!inputStereotype.Contains(ISS_STEREOTYPE))
                            {
                                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidVariableType") + " ESC " + UITextLookupConverter.Traduccion("InputMustBeAISS") + ": " + currentProgram, "ERROR");
                                resultGenLogicCod = false;
                                return string.Empty;
                            }
                        }
                        else
                        {
                            CheckValidVariableStereotype(inputStereotype, ISC_STEREOTYPE, "ESC");
                        }
                        break;
                }
            }

            return inputs + tMin + tMax;
        }

        /// <summary>
        /// Reads DNIVEL inputs in the order of FileCOD.DNivelPin. When the first is a referenced
        /// item, it must be an analog measurement. The rest must be settings or constants whenever
        /// they have a stereotype; a wrong one stops with empty text and fails the run.
        /// </summary>
        private static string ProcessDNivelInputs(string opID)
        {
            string inputs = string.Empty;
            string inputStereotype = string.Empty;

            for (int input = 0; input < FileCOD.DNivelPin.Count; input++)
            {
                inputStereotype = string.Empty;

                var inputFBDLine = lines.SingleOrDefault(ln => ln.IdTo == opID && ln.PInto == FileCOD.DNivelPin[input].ToString());

                inputs += ProcessInput(inputFBDLine, ref inputStereotype);

                if (input == 0)
                {
                    CheckValidVariableStereotype(inputStereotype, MEA_STEREOTYPE, "DNivel");
                }
                else if (!string.IsNullOrEmpty(inputStereotype) && !inputStereotype.Contains(SETTING) && !inputStereotype.Contains(CONSTANT))
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidVariableType") + " DNIVEL " + UITextLookupConverter.Traduccion("InputMustBeAConstantOrSetting") + ": " + currentProgram, "ERROR");
                    resultGenLogicCod = false;
                    return string.Empty;
                }
            }

            return inputs;
        }

        /// <summary>
        /// Reads CMPCONT inputs in the order of FileCOD.CMPCONTPin, and only list positions 0 and 1
        /// produce text. Position 0 must be a counter item, and an empty stereotype fails there.
        /// Position 1 may be a setting, a constant, a number or a local.
        /// </summary>
        private static string ProcessCMPCONTInputs(string opID)
        {
            string inputs = string.Empty;
            string inputStereotype = string.Empty;

            for (int input = 0; input < FileCOD.CMPCONTPin.Count; input++)
            {
                var inputFBDLine = lines.SingleOrDefault(ln => ln.IdTo == opID && ln.PInto == FileCOD.CMPCONTPin[input].ToString());
                inputStereotype = string.Empty;
                switch (input)
                {
                    case 0:
                        inputs += ProcessInput(inputFBDLine, ref inputStereotype);

                        if (!inputStereotype.Contains(CON_STEREOTYPE))
                        {
                            LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidVariableType") + " CMPCONT " + UITextLookupConverter.Traduccion("InputMustBeACounter") + ": " + currentProgram, "ERROR");
                            resultGenLogicCod = false;
                            return string.Empty;
                        }
                        break;
                    case 1:
                        inputs += ProcessInput(inputFBDLine, ref inputStereotype);

                        if (!string.IsNullOrEmpty(inputStereotype) && !inputStereotype.Contains(SETTING) && !inputStereotype.Contains(CONSTANT))
                        {
                            LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidVariableType") + " CMPCONT " + UITextLookupConverter.Traduccion("InputMustBeAConstantOrSetting") + ": " + currentProgram, "ERROR");
                            resultGenLogicCod = false;
                            return string.Empty;
                        }
                        break;
                }
            }
            return inputs;
        }

        /// <summary>
        /// Output overload for direct variable wiring; it always uses pin 0.
        /// </summary>
        private static string ProcessOutput(varboxInfo outputVar, ref string outputStereotype)
        {
            return ProcessOutput(outputVar, 0,ref outputStereotype);
        }

        /// <summary>
        /// Writes the target of a direct variable connection. A reference becomes an address and
        /// signal carrying the line's negation. Anything else becomes a local register taken as an
        /// output, so the register itself is not negated.
        /// </summary>
        private static string ProcessOutput(varboxInfo outputVar, int pOut, ref string outputType)
        {
            if (outputVar == null)
            {
                return string.Empty;
            }

            if (outputVar.Symbol.StartsAndEndsWith("%"))
            {
                Item logicalSetting = (Item) DataOperators.GetReferencedElement(outputVar.Symbol, currentLogic);

                if (logicalSetting == null)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("MissingOutputVariable") + " " + UITextLookupConverter.Traduccion("VariableNoLongerExistsInProgram") + ": " + currentProgram, "ERROR");
                    resultGenLogicCod = false;
                    return string.Empty;
                }

                outputType = logicalSetting.Stereotype;
                return FileCOD.FormatOutput(GetAddressAndSignal(logicalSetting, outputVar.Line.Negated));
            }

            return FileCOD.FormatOutput(GetLocalVariable(outputVar.Symbol, outputVar.Line.Negated, true, pOut));
        }

        /// <summary>
        /// Box output with the default pin 0, which every opcode except DNIVEL uses.
        /// </summary>
        private static string ProcessOutput(FBDline line, ref string outputStereotype)
        {
            return ProcessOutput(line, 0, ref outputStereotype);
        }

        /// <summary>
        /// Resolves where a box output goes. A box target uses the register keyed by the source box
        /// id and pOut, not the line's own pin, and only once per pin for the current box. A corner
        /// is followed forward, the way inputs are followed back. A variable box becomes an address
        /// or a local register. Example: box "5" feeding box "7" gives key "5 - 0" here, and box
        /// 7's input forms the same key from PInFrom "0", so whichever box comes first, both share
        /// one register.
        /// </summary>
        private static string ProcessOutput (FBDline line, int pOut, ref string outputStereotype)
        {
            var outputVar = vars.SingleOrDefault(v => v.Id == line.IdTo);
            PinDef outReg = new PinDef(line.IdFrom, pOut);

            if (outputVar == null)
            {
                FBDcorner corner = corners.SingleOrDefault(v => v.Id == line.IdTo);

                if (corner == null)
                {
                    // A pin already written for this box, as in a fan-out to several boxes, adds
                    // nothing more.
                    if (registersUsedInOutput.Exists(reg => reg.idFrom == line.IdFrom && reg.pin == pOut))
                    {
                        return string.Empty;
                    }
                    registersUsedInOutput.Add(outReg);
                    return FileCOD.FormatOutput(GetInternalRegister(line, true,pOut));
                }

                try
                {
                    // SingleOrDefault throws when the corner has more than one line out; that is
                    // reported below.
                    FBDline lineBT4 = lines.SingleOrDefault(ln => ln.IdFrom == corner.Id);
                    // A corner with no line out leaves the output unused, as a pin with no line.
                    if (lineBT4 == null)
                    {
                        return string.Empty;
                    }

                    line.IdTo = lineBT4.IdTo;
                    line.Negated = line.Negated ^ lineBT4.Negated;

                }
                catch (InvalidOperationException e)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidLogic") + " " + UITextLookupConverter.Traduccion("ConersWithMultipleOutputsNotSupported"), "ERROR");
                    resultGenLogicCod = false;
                    return string.Empty;
                }
                return ProcessOutput(line, pOut, ref outputStereotype);
            }

            else if (outputVar.Symbol.StartsAndEndsWith("%"))
            {
                Item logicalSetting = (Item) DataOperators.GetReferencedElement(outputVar.Symbol, currentLogic);

                if (logicalSetting == null)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("MissingOutputVariable") + " " + UITextLookupConverter.Traduccion("VariableNoLongerExistsInProgram") + ": " + currentProgram, "ERROR");
                    resultGenLogicCod = false;
                    return string.Empty;
                }

                outputStereotype = logicalSetting.Stereotype;
                return FileCOD.FormatOutput(GetAddressAndSignal(logicalSetting, line.Negated));
            }

            return FileCOD.FormatOutput(GetLocalVariable(outputVar.Symbol, line.Negated, true, pOut));
        }

        /// <summary>
        /// Writes one output per pin in FileCOD.DNivelPout and passes the pin along, so each output
        /// gets its own register key. Only the first line leaving a pin is used.
        /// </summary>
        private static string ProcessDNivelOutputs(string opID)
        {
            string outputs = string.Empty;
            string outputStereotype = string.Empty;


            for (int output = 0; output < FileCOD.DNivelPout.Count; output++)
            {
                var outputFBDLines = lines.Where(ln => ln.IdFrom == opID && ln.PInFrom == FileCOD.DNivelPout[output].ToString());

                if ((outputFBDLines.FirstOrDefault() != null))
                {
                    outputs += ProcessOutput(outputFBDLines.FirstOrDefault(), FileCOD.DNivelPout[output], ref outputStereotype);
                }
                else
                {
                    // An unwired pin still needs its slot, so it gets a fresh register that
                    // nothing reads.
                    registerIndex++;
                    outputs += FileCOD.FormatOutput(FileCOD.FormatRegister(registerIndex.ToString(), false));
                }
            }

            return outputs;
        }
        
        /// <summary>
        /// Returns the text of a constant wired to an ESC limit: a referenced item's Valor
        /// attribute, or else the varbox symbol itself. Only variable boxes are looked up at the
        /// line's source.
        /// </summary>
        private static string GetConstantValue(FBDline line)
        {
            FBDvarbox inputVar = vars.SingleOrDefault(v => v.Id == line.IdFrom);

            if (inputVar.Symbol.StartsAndEndsWith("%"))
            {
                Item logicalSetting = (Item) DataOperators.GetReferencedElement(inputVar.Symbol, currentLogic);

                if (logicalSetting == null)
                {
                    LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("MissingInputVariable") + " " + UITextLookupConverter.Traduccion("VariableNoLongerExistsInProgram") + ": " + currentProgram, "ERROR");
                    resultGenLogicCod = false;
                    return string.Empty;
                }

                return logicalSetting.Attributes.Single(at => at.Name == VALOR)._value;
            }

            return inputVar.Symbol;
        }

        /// <summary>
        /// Gives a local variable symbol its register number, allocating the next one the first
        /// time the symbol appears in this program. The symbol is also entered in InternalRegister
        /// under "symbol - 0". When pout is not -1, the register is recorded as a written output
        /// pin. Negation is applied only when the variable is read.
        /// </summary>
        public static string GetLocalVariable(string varSymbol, bool Negated, bool isOutput, int pout)
        {
            string registerNumber;

            if (!LocalVariables.TryGetValue(varSymbol, out registerNumber))
            {
                registerNumber = (++registerIndex).ToString();

                // Past the ceiling the symbol is not stored, so its next use allocates again and
                // reports again.
                if (registerIndex > MAX_INTERNAL_REG)
                {
                    CentralConsoleAndErrorManager.ThrowError("logic.cod : Max internal registers used exceeded. Unable to connect local variable" + varSymbol);
                    return "";
                }

                InternalRegister.Add(varSymbol + " - 0", registerNumber);

                LocalVariables.Add(varSymbol, registerNumber);

                if (pout != -1)
                {
                    PinDef outReg = new PinDef(registerNumber, pout);
                    registersUsedInOutput.Add(outReg);
                }
            }
            if (registerNumber != null)
            {
                // Example: Negated set to true gives a negated register for an input, but the same
                // call for an output gives a plain one.
                return FileCOD.FormatRegister(registerNumber, !isOutput & Negated);
            }
            else
            {
                return String.Empty;
            }

        }

        /// <summary>
        /// Emits a CABLE line for a variable box that has lines going straight to other variable
        /// boxes. This box is the single input and each target is an output, in source-pin order.
        /// Lines to boxes or corners are not followed here. With no such targets it returns false
        /// and leaves operation untouched.
        /// </summary>
        private static bool TreatDirectConnectionsBtwVariables(Object FBDobject, ref string operation)
        {
            FBDvarbox varbox = FBDobject as FBDvarbox;
            string id = varbox.Id;
            List<varboxInfo> OutPuts = new List<varboxInfo>();

            bool resultActions = false;

            string outputStereotype = string.Empty;
            string inputStereotype = string.Empty;

            var vLines = lines.Where(l => l.IdFrom == id).OrderBy(l => l.PInFrom, new NaturalStringComparer());
            foreach (var vLine in vLines)
            {
                FBDline line = vLine;

                var varboxOutputs = vars.Where(varInfo => varInfo.Id == line.IdTo).Select(varInfo => new varboxInfo(line, varInfo.Symbol));

                if (varboxOutputs.Count() >0)
                {
                    OutPuts.AddRange(varboxOutputs);
                }
            }

            // Capacity stays 0 only while nothing has been added, so this is the case with no
            // targets.
            if (OutPuts.Capacity == 0)
            {
                return resultActions;
            }

            if (OutPuts.Count() > 0)
            {
                if (OutPuts.Count() > 0)
                {
                    operation += ProcessInput(varbox, false, ref inputStereotype);

                    // The opcode name is written literally, not looked up in OpcodesDictionary.
                    operation = CABLE + FileCOD.FormatInputs(operation);

                    foreach (var varboxInfo in OutPuts)
                    {
                        outputStereotype = string.Empty;
                        if (varboxInfo !=null)
                        {
                            operation += ProcessOutput(varboxInfo, ref outputStereotype);
                        }
                    }
                }

                OutPuts.Clear();

                resultActions = true;

                maxLengthWarningFlag = (operation.Length > MAX_LINE_CHARS);
            }

            return resultActions;
        }

        /// <summary>
        /// Combines the IED address of the item's group with the item's Index attribute.
        /// </summary>
        private static string GetAddressAndSignal(Item logicalSetting, bool Negated)
        {
            var addr = GetAddress(logicalSetting);
            var signal = logicalSetting.Attributes.Single(at => at.Name == INDEX)._value;
            return FileCOD.FormatAddresAndSignal(addr, signal, Negated);
        }

        /// <summary>
        /// Finds the IED number for an item's parent group from the group's Tag. A tag wrapped in #
        /// is a ZPath expression, and the parent of its first result supplies IEDidentifier. A
        /// plain tag is matched against IED_name in the IED reference group, and that IED's IED_id
        /// is returned. Otherwise the parent's Id is used, which ProcessIOGetSymbol matches for
        /// addresses of 256 or more.
        /// </summary>
        private static string GetAddress(Item logicalSetting)
        {
            var tagIEDName = logicalSetting.Parent.Tag;

            if (tagIEDName.StartsAndEndsWith("#"))
            {
                DataUnit result = ZpathOperators.ZPathEvaluateGetFirst(tagIEDName) as DataUnit;
                if (result != null)
                {
                    var att = result.Parent.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Id == "IEDidentifier");

                    if (att != null)
                    {
                        return att.Value.ToString();
                    }
                }
            }
            else
            {
                var opIEDs = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", logicalSetting);

                if (opIEDs != null)
                {
                    // SingleOrDefault throws if two IEDs carry the same name.
                    Item currentIed = opIEDs.getAllChildren.OfType<Item>().SingleOrDefault(it => it.Attributes.SingleOrDefault(at => at.Id == "IED_name")._value == tagIEDName);

                    if (currentIed != null)
                    {
                        return currentIed.Attributes.SingleOrDefault(at => at.Id == "IED_id").Value.ToString();
                    }
                    else
                    {
                        return logicalSetting.Parent.Id;
                    }
                }
            }

            return logicalSetting.Parent.Id;
        }

        /// <summary>
        /// Returns the register that carries a box output, keyed by source box id and pin. Inputs
        /// take the pin from the line, outputs from PinConnection. A new key takes the next number
        /// with no ceiling check here; the total is checked after generation. Negation is applied
        /// only to inputs.
        /// </summary>
        private static string GetInternalRegister(FBDline line, bool isOutput, int PinConnection = 0)
        {
            string registerNumber;

            var idFrom = line.IdFrom;
            string dictKey;

            if (!isOutput)
            {
                dictKey = line.IdFrom + " - " + line.PInFrom.Trim();
            }
            else
            {
                dictKey = line.IdFrom + " - " + PinConnection.ToString().Trim();
            }

            if (!InternalRegister.TryGetValue(dictKey, out registerNumber))
            {
                registerNumber = (++registerIndex).ToString();
                InternalRegister.Add(dictKey, registerNumber);
            }

            if (idFrom != null)
            {
                return FileCOD.FormatRegister(registerNumber, !isOutput & line.Negated);
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// An empty stereotype, as for numbers, locals and internal registers, is accepted. A
        /// non-empty one must contain the required stereotype; otherwise the program is reported
        /// and the run fails. Callers here ignore the returned bool and rely on resultGenLogicCod.
        /// </summary>
        private static bool CheckValidVariableStereotype(string varStereotype, string validStereotype, string opcode)
        {
            if (string.IsNullOrEmpty(varStereotype))
            {
                return true;
            }

            if (!varStereotype.Contains(validStereotype))
            {
                LogicBuild.AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InvalidVariableType") + " " + opcode + ": " + currentProgram, "ERROR");
                resultGenLogicCod = false;
                return false;
            }

            return true;
        }




        /// <summary>
        /// Rebuilds the programs of logic from a parsed logic.cod file. Lookup lists of the IED's
        /// signals and constants are prepared first, then each file program becomes a Pou. The new
        /// programs replace the old ones only when no input pin was left without a writer. The
        /// returned list holds one message per such pin and is empty on success. An exception stops
        /// the import, leaves the programs unchanged and returns the messages gathered so far.
        /// </summary>
        public static List<string> ImportFileLogicaCod(ProgrammableLogic logic, FileCOD fileCOD)
        {
            InternalRegsDictionary = new Dictionary<string, List<reg_info>>();
            InputsToReprocess = new Dictionary<FileCOD.IOData, string>();
            // Operation ids are mapped to box ids for the whole import, so a unique_id repeated
            // anywhere in the file makes Add throw, which stops the import.
            OperationFBDboxDicco = new Dictionary<int, int>();
            // Pins still waiting for a partner, keyed by "program-register". The map is kept
            // across programs, and each program's entries are picked out by name when that program
            // ends.
            UnConnectedDicco = new Dictionary<string, List<PinInfo>>();
            InvalidInternalRegs = new List<string>();

            processIED = logic.GetParent<IED>();
            var stereotypedItems = processIED.GetAllChildrenDeep(null).OfType<Item>().Where(it => it.Stereotype != null).ToList();
            Constants = ((RsGroup)DataOperators.GetReferencedElement(CONSTANTS_REF, logic, false, true)).Items;
            ISCs = stereotypedItems.Where(it => it.Stereotype.StartsWith(ISC_STEREOTYPE)).ToList();
            MEAs = stereotypedItems.Where(it => it.Stereotype.StartsWith(MEA_STEREOTYPE)).ToList();
            ISEs = stereotypedItems.Where(it => it.Stereotype.StartsWith(ISE_STEREOTYPE)).ToList();
            ISSs = stereotypedItems.Where(it => it.Stereotype.StartsWith(ISS_STEREOTYPE)).ToList();
            CONs = stereotypedItems.Where(it => it.Stereotype.StartsWith(CON_STEREOTYPE)).ToList();

            // Import looks opcodes up by Name, while generation looks them up by Straton name.
            OpcodesbyName = logic.ProgrammableLogicDef.SupportedOpcodes.Opcodes
                .ToDictionary(op => op.Name);
            List<Pou> progList = new List<Pou>();
            fileCOD.ProcessFile();
            try
            {
                foreach (FileCOD.Program program in fileCOD.Programs)
                {
                    Id = 1;
                    // Registers written by every other program, used when queued inputs are
                    // reconnected.
                    registersUsedInOtherPrograms = fileCOD.Programs.Except(program.AsEnumerable())
                                                .SelectMany(prg => prg.Operations)
                                                .SelectMany(op => op.OutRegs).ToList();
                    progList.Add(ProcessProgram(program));
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowError("Importing logica.cod failed " + ex.Message);
                return InvalidInternalRegs;
            }

            if(!InvalidInternalRegs.Any())
            {
                logic.Programs.Pous = progList;
            }

            return InvalidInternalRegs;
        }
        /// <summary>
        /// Lays out one file program as an FBD diagram, placing operations in file order. An
        /// operation that reads a register written by an earlier block goes to the right of the
        /// latest such block, on its row; any other operation starts a new row at the left. Block
        /// constructors wire registers to blocks already seen and park the rest in
        /// UnConnectedDicco, which becomes local variables at the end.
        /// </summary>
        private static Pou ProcessProgram(FileCOD.Program program)
        {
            int coordX = INIT_X;
            int coordY = INIT_Y;
            // Element ids restart for each program.
            Id = 0;

            InternalRegsDictionary.Clear();
            InputsToReprocess.Clear();
            List<FBDBlockOperation> FBDoperations = new List<FBDBlockOperation>();
            
            var pouObject = new Pou(program.Name);
                
            foreach (var currentOp in program.Operations)
            {
                // LastOrDefault picks the most recent writer, so a chain A to B to C runs left to
                // right on one row.
                var prevBlock = FBDoperations.LastOrDefault(block => block.Operation.OutRegs.Any(reg =>
                    currentOp.InRegs.Select(inreg => inreg.Value).Contains(reg.Value)));

                // Recorded before the block is built, so the box created next takes this same Id.
                OperationFBDboxDicco.Add(currentOp.unique_id, Id);

                FBDBlockOperation ope;
                if (prevBlock != null)
                {
                    ope = new FBDBlockOperation(currentOp, prevBlock.CoordXLimit, prevBlock.CoordY);
                }
                else
                {
                    ope = new FBDBlockOperation(currentOp, coordX, coordY);
                }

                // Example: a block at y 2 whose box height Sy is "3" ends at 2 + 3 + 1 = 6, so the
                // next new row starts at 7. A chained block that does not reach below the current
                // row leaves it unchanged.
                coordY = (ope.CoordYLimit > coordY) ? ope.CoordYLimit + 1 : coordY;

                FBDoperations.Add(ope);
                pouObject.SourceFBD.FBDList.AddRange(ope.sourceFBD);
            }
                
            pouObject.AddVarsForFBOpcodes();

            foreach (var conn in InputsToReprocess)
            {
                FileCOD.IOData inputReg = conn.Key;

                string fbdBoxId = conn.Value;

                if (InternalRegsDictionary.ContainsKey(inputReg.Value)
                    && !registersUsedInOtherPrograms.Any(reg => reg.Value == inputReg.Value))
                {
                    foreach (var entry in InternalRegsDictionary[inputReg.Value])
                    {
                        pouObject.SourceFBD.FBDList.Add(new FBDline(inputReg.Negated, entry.oper_id.ToString(), fbdBoxId, entry.pin.ToString(), conn.Key.Pin.ToString()));
                        List < PinInfo > UnConnectedCablePin;
                        if (UnConnectedDicco.TryGetValue(($"{ pouObject.Name.Trim()}-{inputReg.ToString()}"), out UnConnectedCablePin))
                        {
                            UnConnectedDicco.Remove(($"{pouObject.Name.Trim()}-{inputReg.ToString()}"));
                        }
                    }
                }
            }

            // coordX is still INIT_X and coordY is below the last row, so the created locals sit
            // under the diagram.
            CreateLocalVariablesForUnConnectedInputsOrOutputs(pouObject, program.Name, coordX, coordY);
                
            return pouObject;
        }

        /// <summary>
        /// Turns an IO address and signal from the file into a reference to a model item. The
        /// candidate list depends on opcode and pin. Pin 1 inputs of MANDO-type opcodes are
        /// commands, ESC pin 1 is an ISS item and DNIVEL pin 0 a measurement. CMPCONT input pin 1
        /// and CONT output pin 0 are counters, and everything else is a single digital item.
        /// Returns "???" when no item matches.
        /// </summary>
        private static string ProcessIOGetSymbol(string opcodeName, FileCOD.IOData iodata, int index, bool isInput)
        {
            IList<Item> supportItems;
            if (isInput)
            {
                if (opcodeName.Contains("MANDO") && index == 1)
                {
                    supportItems = ISEs;
                }
                else if (opcodeName == "ESC" && index == 1)
                {
                    supportItems = ISSs;
                }
                else if (opcodeName == "DNIVEL" && index == 0)
                {
                    supportItems = MEAs;
                }
                else if (opcodeName == "CMPCONT" && index == 1)
                {
                    supportItems = CONs;
                }
                else
                {
                    supportItems = ISCs;
                }
            }
            else if (opcodeName == "CONT" && index == 0)
            {
                supportItems = CONs;
            }
            else
            {
                supportItems = ISCs;
            }

            Item varInfo;
            // Below 256 the address is an IED id, translated to the IED name that groups carry in
            // Tag; otherwise it is compared with the group Id, mirroring the two results of
            // GetAddress. Convert.ToInt16 throws on non-numeric text, which stops the import.
            if (Convert.ToInt16(iodata.Address) < 256)
            {
                // Example: address "3" with signal "12" finds the IED whose IED_id is "3", then
                // the item whose group is tagged with that IED's name and whose Index is 12.
                var tagIEDName = GetRsGroupTag(iodata.Address, processIED);
                varInfo = supportItems.SingleOrDefault(it =>
                        it.Parent.Tag == tagIEDName &&
                        it.Attributes.Single(at => at.Name == INDEX).Value.ToString() == iodata.Signal);
            }
            else
            {
                varInfo = supportItems.SingleOrDefault(it => it.Parent.Id == iodata.Address && it.Attributes.Single(at => at.Name == INDEX).Value.ToString() == iodata.Signal);
            }

            return varInfo == null ? "???" : DataOperators.GetReferenceToElement(varInfo, processIED);
        }

        /// <summary>
        /// Maps an IED id to its IED_name, and returns the address itself when there is no IED
        /// group or no matching IED. Single throws if an IED item lacks IED_id.
        /// </summary>
        private static string GetRsGroupTag(string address, DataUnit refDataUnit)
        {
            DataUnit opIEDs = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", refDataUnit);
            if (opIEDs != null)
            {
                Item currentIed = opIEDs.getAllChildren
                                    .OfType<Item>()
                                    .SingleOrDefault(it => it.Attributes
                                    .Single(at => at.Id == "IED_id").Value.ToString().Trim()== address);
                if (currentIed != null)
                {
                    return currentIed.Attributes.Single(at => at.Id == "IED_name").Value.ToString();
                }
                else
                {
                    return address;
                }
            }
            else
            {
                return address;
            }
        }

        /// <summary>
        /// Opcode definitions keyed by Name, filled at the start of each import.
        /// </summary>
        private static Dictionary<string, Opcode> OpcodesbyName;
        /// <summary>
        /// Output registers of all programs other than the one being laid out.
        /// </summary>
        private static List<FileCOD.IOData> registersUsedInOtherPrograms;

        /// <summary>
        /// Per program, maps each register value to the readers ("IN") and writers ("OUT") seen so
        /// far, with their operation id and pin.
        /// </summary>
        private static Dictionary<string, List<reg_info>> InternalRegsDictionary;
        private static Dictionary<FileCOD.IOData, string> InputsToReprocess;
        /// <summary>
        /// Maps each operation's unique_id to the Id of the box built for it, over the whole
        /// import; lines to earlier operations use it.
        /// </summary>
        public static Dictionary<int, int> OperationFBDboxDicco;
        private static Dictionary<string, List<PinInfo>> UnConnectedDicco;

        /// <summary>
        /// Messages for input registers that nothing in their program writes.
        /// </summary>
        private static List<string> InvalidInternalRegs;

        /// <summary>
        /// Records a reader or a writer of a register. A second writer removes every earlier entry,
        /// readers included. Later readers then connect only to the newest writer, while earlier
        /// ones keep the lines already drawn.
        /// </summary>
        private static void AddInternalRegToDicco(string varLabel, reg_info currentRegInfo)
        {
            if (InternalRegsDictionary.ContainsKey(varLabel))
            {
                if (!InternalRegsDictionary[varLabel].Contains(currentRegInfo))
                {
                    if (currentRegInfo.pin_type.Trim() == "OUT")
                    {
                        if (InternalRegsDictionary[varLabel].Any(regInfo => regInfo.pin_type.Trim() == "OUT"))
                        {
                            InternalRegsDictionary[varLabel].RemoveAll(regInfo => regInfo.pin_type.Trim() != null);
                        }
                    }

                    InternalRegsDictionary[varLabel].Add(currentRegInfo);
                }
            }
            else
            {
                InternalRegsDictionary.Add(varLabel, new List<reg_info>() { currentRegInfo });
            }
        }

        /// <summary>
        /// Turns the pins left in UnConnectedDicco for this program into local variables named "R"
        /// plus the register. Each is wired to its box through a new varbox and declared in the
        /// program's LOCAL group. An output pin gives a variable that is only written. An input pin
        /// also records an invalid register message, which stops ImportFileLogicaCod from replacing
        /// the programs.
        /// </summary>
        private static void CreateLocalVariablesForUnConnectedInputsOrOutputs(Pou pouObject, string programName, int coordX, int coordY)
        {
            string regType = "BOOL";

            foreach (var UnConnection in UnConnectedDicco)
            {
                string pouName_and_varValue = UnConnection.Key;
                List<PinInfo> PinInformation = UnConnection.Value;
                // The key format is "program-register", so the text before the last '-' is the
                // program name.
                string pouName = pouName_and_varValue.Substring(0, pouName_and_varValue.LastIndexOf('-')).Trim();

                if (pouName.Equals(programName.Trim()))
                {
                    foreach (var pinInfo in PinInformation)
                    {
                        if (!pinInfo.isOutput)
                        {
                            InvalidInternalRegs.Add(pouName + " : Invalid internal register - " + pinInfo.Pin.Value);
                        }

                        if (pouObject.vargroup == null)
                        {
                            pouObject.vargroup = new VarGroup(pouObject.Name.Trim(), "LOCAL");
                        }

                        // Registers starting with "RA" become REAL, and all others BOOL.
                        if (pinInfo.Pin.Value.StartsWith("RA"))
                        {
                            regType = "REAL";
                        }
                        else
                        {
                            regType = "BOOL";
                        }

                        // Each pin gets its own varbox, even when several pins share the register,
                        // placed at the pin's row offset below the diagram.
                        var varRValue = CreateNewVarBoxAndAssignToFBD(Id++,
                                                                                    coordX,
                                                                                    coordY + pinInfo.Pin.Pin,
                                                                                    pinInfo.Pin.Pin,
                                                                                    "R" + pinInfo.Pin.Value,
                                                                                    pinInfo.Fbdbox,
                                                                                    pinInfo.Pin.Negated,
                                                                                    pinInfo.isOutput,
                                                                                    pouObject);
                        pouObject.vargroup.Vars.Add(new StratonVar("R" + pinInfo.Pin.Value, regType));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a varbox and the line joining it to fbdBox. An output line runs from the box pin to
        /// the varbox; an input line runs from the varbox to the box pin and is added only if an
        /// identical line is not already there. The Id parameter hides the static field, so the
        /// caller advances the counter. Always returns an empty string.
        /// </summary>
        public static string CreateNewVarBoxAndAssignToFBD(int Id, int coordX, int coordY, int Pin, string VarValue, FBDbox fbdBox, bool negated, bool output, Pou pou)
        {
            var varbox = new FBDvarbox(Id, coordX, coordY, VAR_WIDTH, VAR_HEIGHT, VarValue);
            pou.SourceFBD.FBDList.Add(varbox);
            FBDline newLine;
            if (output)
            {
                newLine = new FBDline(negated, fbdBox.Id, varbox.Id, Pin.ToString(), "0");
                pou.SourceFBD.FBDList.Add(newLine);
            }
            else
            {
                newLine = new FBDline(negated, varbox.Id, fbdBox.Id, "0", Pin.ToString());
                if (!pou.SourceFBD.FBDList.OfType<FBDline>().Any(line => (line.Negated == newLine.Negated) && (line.IdFrom == newLine.IdFrom) && (line.IdTo == newLine.IdTo) && (line.PInFrom == newLine.PInFrom) && (line.PInto == newLine.PInto) && (line.Cutx == newLine.Cutx) && (line.Cuty == newLine.Cuty)))
                {
                    pou.SourceFBD.FBDList.Add(newLine);
                }
            }

            return "";
        }

        /// <summary>
        /// Builds the FBD elements for one file operation. These are its box, which is left out for
        /// CABLE, a varbox for each IO, setting or constant input and each IO output, and lines to
        /// blocks already built that share an internal register. CoordXLimit and CoordYLimit tell
        /// ProcessProgram where the next block may go.
        /// </summary>
        private class FBDBlockOperation
        {
            private readonly int coordX, coordY;
            private readonly int coordXForFBDBox;
            private readonly int coordXForOutputs;
            private readonly FBDbox fbdBox;
            private FileCOD.Operation operation;
            /// <summary>
            /// Elements to add to the program, in the order they were created.
            /// </summary>
            public readonly ArrayList sourceFBD;
            private readonly bool isCable;

            public FBDBlockOperation(FileCOD.Operation op, int x, int y)
            {
                this.coordX = x;
                coordY = y;
                operation = op;
                sourceFBD = new ArrayList();

                // An opcode name that is not defined throws here, which stops the import.
                Opcode opcodeInfo = OpcodesbyName[op.OpcodeName];
                isCable = (opcodeInfo.Name == CABLE);

                // When every input is a register, no input varboxes are drawn and the box moves
                // left to coordX + INIT_X; otherwise it leaves VAR_WIDTH + CONNECTION_GAP for
                // them. Example: at coordX 2 that gives 4 or 11.
                coordXForFBDBox = (op.Inputs.Count == op.InRegs.Count()) ? coordX + INIT_X : coordX + VAR_WIDTH + CONNECTION_GAP;

                // The box takes the Id recorded for this operation in OperationFBDboxDicco.
                fbdBox = new FBDbox(Id++, coordXForFBDBox, coordY, op.Inputs.Count, op.Outputs.Count, opcodeInfo.Kind, opcodeInfo.StratonName);
                // Example: a box at 11 with Sx "4" puts output varboxes at 16; a cable has no
                // width, so its outputs go at 12.
                coordXForOutputs = coordXForFBDBox + CONNECTION_GAP + (isCable ? 0 : int.Parse(fbdBox.Sx));

                // A cable is not drawn; its id is later swapped for the id of its source, so its
                // output lines start there.
                if (!isCable)
                {
                    sourceFBD.Add(fbdBox);
                }
                ProcessInputs();
                ProcesOutputs();
            }

            /// <summary>
            /// Adds the source of each input. IO, setting and constant inputs get a varbox at row
            /// coordY + pin. A register input gets a line from every writer already known;
            /// otherwise it is parked as unconnected until a later writer claims it.
            /// </summary>
            private void ProcessInputs()
            {
                foreach (var input in operation.Inputs)
                {
                    bool isLineConnection = false;
                    string inputSymbol = null;
                    switch (input.Type)
                    {
                        case FileCOD.IODataTypes.IO:
                            inputSymbol = ProcessIOGetSymbol(operation.OpcodeName, input, input.Pin, true);
                            break;
                        case FileCOD.IODataTypes.SETTING:
                            inputSymbol = SETTINGS_REF + input.Value + "%";
                            break;
                        case FileCOD.IODataTypes.CONSTANT:
                            // A constant item with a matching value is referenced; otherwise the
                            // literal value becomes the varbox symbol.
                            var settingInfo = Constants.SingleOrDefault(it => it.Attributes.Single(at => at.Name == VALOR)._value == input.Value);
                            inputSymbol = settingInfo != null ? DataOperators.GetReferenceToElement(settingInfo, processIED) : input.Value;
                            break;
                        case FileCOD.IODataTypes.INTERNALREG:
                            reg_info currentRegInfo = new reg_info();
                            currentRegInfo.oper_id = operation.unique_id;
                            currentRegInfo.pin = input.Pin;
                            currentRegInfo.pin_type = "IN";
                            currentRegInfo.isInCable = false;
                            AddInternalRegToDicco(input.Value, currentRegInfo);

                            if (InternalRegsDictionary.ContainsKey(input.Value))
                            {
                                var regInfo = (InternalRegsDictionary[input.Value]);
                                if (regInfo != null)
                                {
                                    // Each known writer gives a line from its box and pin to this
                                    // input, and an identical line is not added twice.
                                    foreach (var regs in regInfo.Where(reginfo => reginfo.pin_type.Equals("OUT")))
                                    {
                                        int outOperId;
                                        if (OperationFBDboxDicco.TryGetValue(regs.oper_id, out outOperId))
                                        {
                                            isLineConnection = true;

                                            // For a cable, its outputs will be drawn from the
                                            // writer's box instead.
                                            if (isCable)
                                            {
                                                fbdBox.Id = outOperId.ToString();
                                            }
                                            else
                                            {
                                                if (regs.isInCable)
                                                {
                                                    outOperId = outOperId + 1;
                                                }

                                                var newLine = new FBDline(input.Negated, outOperId.ToString(), fbdBox.Id, regs.pin.ToString(), input.Pin.ToString());
                                                if (!sourceFBD.OfType<FBDline>().Any(line => (line.Negated == newLine.Negated) && (line.IdFrom == newLine.IdFrom) && (line.IdTo == newLine.IdTo) && (line.PInFrom == newLine.PInFrom) && (line.PInto == newLine.PInto) && (line.Cutx == newLine.Cutx) && (line.Cuty == newLine.Cuty)))
                                                {
                                                    sourceFBD.Add(newLine);
                                                }
                                            }

                                            List<PinInfo> UnConnectedCablePin;
                                            // Writers connected here are no longer waiting for a
                                            // reader.
                                            if (UnConnectedDicco.TryGetValue(($"{operation.Program.Name.Trim()}-{input.Value}"), out UnConnectedCablePin))
                                            {
                                                PinInfo itemToRemove = UnConnectedCablePin.SingleOrDefault(p => p.Fbdbox.Id == outOperId.ToString());
                                                if (itemToRemove != null)
                                                    UnConnectedCablePin.Remove(itemToRemove);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                InputsToReprocess.Add(input, fbdBox.Id);
                            }

                            // With no writer yet, the pin is parked under "program-register" so
                            // that a later writer, or the final local-variable step, picks it up.
                            if (!isLineConnection)
                            {
                                var pinInfo = new PinInfo(input, fbdBox, false);
                                if (UnConnectedDicco.TryGetValue(($"{operation.Program.Name.Trim()}-{input.Value}"), out List<PinInfo> UnConnectedInputPins))
                                {
                                    UnConnectedInputPins.Add(pinInfo);
                                }
                                else
                                {
                                    UnConnectedDicco.Add(($"{operation.Program.Name.Trim()}-{input.Value}"), new List<PinInfo>() { pinInfo });
                                }
                            }
                            break;
                    }

                    if (inputSymbol != null)
                    {
                        var varbox = new FBDvarbox(Id++, coordX, coordY + input.Pin, VAR_WIDTH, VAR_HEIGHT, inputSymbol);
                        sourceFBD.Add(varbox);

                        // For a cable, the input varbox itself becomes the source of the output
                        // lines, giving a direct variable-to-variable wire.
                        if (isCable)
                        {
                            fbdBox.Id = varbox.Id;
                        }
                        else
                        {
                            var line = new FBDline(input.Negated, varbox.Id, fbdBox.Id, "0", input.Pin.ToString());
                            sourceFBD.Add(line);
                        }
                    }
                }
            }

            /// <summary>
            /// Adds the target of each output. An IO output gets a varbox in the output column and
            /// its signal is passed to ModifySignalsWriteableAttrib. A register output gets lines
            /// to the readers already known, with negations combined; otherwise it is parked as
            /// unconnected.
            /// </summary>
            private void ProcesOutputs()
            {
                foreach (FileCOD.IOData output in operation.Outputs)
                {
                    bool isLineConnection = false;
                    string outputSymbol = null;
                    string dictPinDefOpcodeWSeveralPin;
                    int indexPinToConnect;

                    // DNIVEL and FMANDO keep each output's own pin, and all other opcodes use pin
                    // 0. Example: DNIVEL output pin 2 draws from box pin "2", and its varbox sits
                    // two rows down.
                    if (DefOpcodesWithSeveralOutputPin.Contains(operation.OpcodeName))
                    {
                        dictPinDefOpcodeWSeveralPin = output.Pin.ToString();
                        indexPinToConnect = output.Pin;
                    }
                    else
                    {
                        dictPinDefOpcodeWSeveralPin = "0";
                        indexPinToConnect = 0;
                    }

                    // A cable has no box, so its input negation is folded into each output line.
                    // Example: a negated input with a plain output gives a negated line.
                    var outputStateChange = isCable ? (operation.Inputs[0].Negated) ^ output.Negated : output.Negated;
                   
                    switch (output.Type)
                    {
                        case FileCOD.IODataTypes.IO:
                            outputSymbol = ProcessIOGetSymbol(operation.OpcodeName, output, output.Pin, false);
                            break;
                        case FileCOD.IODataTypes.INTERNALREG:
                            reg_info currentRegInfo = new reg_info();
                            currentRegInfo.oper_id = operation.unique_id;
                            currentRegInfo.pin = indexPinToConnect;
                            currentRegInfo.pin_type = "OUT";
                            currentRegInfo.isInCable = false;

                            AddInternalRegToDicco(output.Value, currentRegInfo);

                            if (InternalRegsDictionary.ContainsKey(output.Value))
                            {
                                foreach (var regInfo in InternalRegsDictionary[output.Value].Where(reginfo => reginfo.pin_type.Equals("IN")))
                                {
                                    int inOperId;
                                    if (OperationFBDboxDicco.TryGetValue(regInfo.oper_id, out inOperId))
                                    {
                                        var BT5StateChange = outputStateChange;
                                        if (UnConnectedDicco.TryGetValue(($"{operation.Program.Name.Trim()}-{output.Value}"), out List<PinInfo> UnConnectedCablePin))
                                        {
                                            PinInfo itemToRemove = UnConnectedCablePin.SingleOrDefault(p => p.Fbdbox.Id == inOperId.ToString());
                                            if (itemToRemove != null)
                                            {
                                                // The parked reader's own negation is combined as
                                                // well, so both inversions survive on the one line.
                                                BT5StateChange = outputStateChange ^ itemToRemove.Pin.Negated;
                                                UnConnectedCablePin.Remove(itemToRemove);
                                            }
                                        }

                                        var newLine = new FBDline(BT5StateChange, fbdBox.Id, inOperId.ToString(), dictPinDefOpcodeWSeveralPin, regInfo.pin.ToString());
                                        if (!sourceFBD.OfType<FBDline>().Any(line => (line.Negated == newLine.Negated) && (line.IdFrom == newLine.IdFrom) && (line.IdTo == newLine.IdTo) && (line.PInFrom == newLine.PInFrom) && (line.PInto == newLine.PInto) && (line.Cutx == newLine.Cutx) && (line.Cuty == newLine.Cuty)))
                                        {
                                            sourceFBD.Add(newLine);
                                        }
                                        isLineConnection = true;
                                    }
                                }
                            }

                            if (!isLineConnection)
                            {
                                //Making a copy of IOData without creating a reference
                                FileCOD.IOData outputRegToProcessLater = new FileCOD.IOData();
                                outputRegToProcessLater.CopyFromIO(output);
                                outputRegToProcessLater.Pin = indexPinToConnect;

                                var pinInfo = new PinInfo(outputRegToProcessLater, fbdBox, true);
                                List<PinInfo> UnConnectedCablePin;
                                if (UnConnectedDicco.TryGetValue(($"{operation.Program.Name.Trim() }-{outputRegToProcessLater.Value}"), out UnConnectedCablePin))
                                {
                                    UnConnectedCablePin.Add(pinInfo);
                                }
                                else
                                {
                                    UnConnectedDicco.Add(($"{operation.Program.Name.Trim()}-{outputRegToProcessLater.Value}"), new List<PinInfo>() { pinInfo });
                                }
                            }
                            break;
                    }

                    if (outputSymbol != null)
                    {
                        // Output varboxes are placed in the output column, one row per connected
                        // pin.
                        var varbox = new FBDvarbox(Id++, coordXForOutputs, coordY + indexPinToConnect, VAR_WIDTH, VAR_HEIGHT, outputSymbol);
                        var cableLine = new FBDline(outputStateChange, fbdBox.Id, varbox.Id, dictPinDefOpcodeWSeveralPin, "0");

                        sourceFBD.Add(varbox);
                        sourceFBD.Add(cableLine);

                        DataOperators.ModifySignalsWriteableAttrib(outputSymbol, "%$.0.Programs%", processIED);
                    }
                }
            }

            public FileCOD.Operation Operation
            {
                get { return operation; }
            }

            public int CoordX
            {
                get { return coordX; }
            }

            public int CoordY
            {
                get { return coordY; }
            }

            /// <summary>
            /// Left edge for a block chained after this one: the output column, plus a varbox width
            /// when some output is not a register, plus NOINPUTS_GAP. Example: outputs at 16 with
            /// an IO output give 16 + 8 + 2 = 26.
            /// </summary>
            public int CoordXLimit
            {
                get
                {
                    return coordXForOutputs + ((operation.Outputs.Count == operation.OutRegs.Count()) ? 0 : VAR_WIDTH) + NOINPUTS_GAP;
                }
            }

            /// <summary>
            /// Bottom of this block: its row plus the box height Sy plus BORDER_Y.
            /// </summary>
            public int CoordYLimit
            {
                get
                {
                    return coordY + int.Parse(fbdBox.Sy) + BORDER_Y;
                }
            }
        }

        /// <summary>
        /// An internal register pin still waiting for its partner. It holds the IOData (register
        /// value, pin and negation), the box the pin belongs to, and whether the pin is an output.
        /// </summary>
        private class PinInfo
        {
            public FileCOD.IOData Pin;
            public FBDbox Fbdbox;
            public bool isOutput;
            public PinInfo(FileCOD.IOData pin, FBDbox fbdbox, bool output)
            {
                this.Pin = pin;
                this.Fbdbox = fbdbox;
                this.isOutput = output;
            }
        }

        /// <summary>
        /// A box id and output pin already written during generation; ProcessOutput compares both
        /// fields to skip repeats.
        /// </summary>
        public class PinDef
        {
            public string idFrom;
            public int pin;

            public PinDef()
            {

            }

            public PinDef(string opcodeID, int pinOut)
            {
                idFrom = opcodeID;
                pin = pinOut;
            }
        }
    }
}

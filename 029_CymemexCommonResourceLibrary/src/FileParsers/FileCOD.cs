/*
 * Reads a COD text file of logic programs into Program, Operation and IOData values. Abre opens
 * the stream, ProcessFile reads it line by line and splits it into programs at header lines, and
 * Cierra closes it. Each remaining line goes to Program.AddOperation, where Operation.ParseOp
 * breaks it into opcode, inputs and outputs. Each IOData holds a struct copy of its Operation, and
 * each Operation a copy of its Program. The static Format methods build the same text pieces the
 * parser reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ResourceLibrary.FileParsers
{
	public class FileCOD
	{
		#region Properties


		// file reader
		private StreamReader codFile;
		string currentLine;

		/// <summary>
		/// Shared by every FileCOD instance: each parsed operation takes the next value as its
		/// unique_id, and nothing here resets it, so ids keep rising across files read in the same
		/// process.
		/// </summary>
		public static int globalId = 0;
		#endregion
		#region Public Methods
		/// <summary>
		/// A value type whose Operations list is a reference, so the Program copies held by its
		/// operations still see the same list.
		/// </summary>
		public struct Program
		{
			public string Name;
			public List<Operation> Operations;

			public Program(string name)
			{
				Name = name;
				Operations = new List<Operation>();
			}

			/// <summary>
			/// A malformed line throws from ParseOp before the Add, so nothing is appended and no
			/// id is used.
			/// </summary>
			public void AddOperation(string codFileLine)
			{
				var op = new Operation() { Program = this, };
				op.ParseOp(codFileLine);
				op.unique_id = globalId++;
				Operations.Add(op);
			}

		}
		public struct Operation
		{
			public Program Program;
			public int unique_id;
			public string OpcodeName { get; set; }
			public List<IOData> Inputs { get; set; }
			public List<IOData> Outputs { get; set; }
			public IEnumerable<IOData> InRegs => Inputs.Where(inpt => inpt.Type == IODataTypes.INTERNALREG);
			public IEnumerable<IOData> OutRegs => Outputs.Where(outp => outp.Type == IODataTypes.INTERNALREG);

			/// <summary>
			/// Example: "AND&lt;[A1,S1][$,/R2]{5}&gt;(B2,/S3)" gives OpcodeName "AND", IO A1/S1 on
			/// pin 0, negated register R2 on pin 1, constant 5 on pin 2, and one output B2 with
			/// negated S3 on pin 0. A line without '&lt;' or '&gt;' throws
			/// IndexOutOfRangeException.
			/// </summary>
			public void ParseOp(string op)
			{
				Inputs = new List<IOData>();
				Outputs = new List<IOData>();
				string[] completeOperation = op.Trim().Split('<');
				// separate en opcode and inputs
				OpcodeName = completeOperation[0];
				// split input and outputs
				string[] inputAndOuput = completeOperation[1].Split('>');
				// SPLIT INPUT
				string[] inputs = inputAndOuput[0].Split(inputsDelimiters, StringSplitOptions.RemoveEmptyEntries);
				// Splitting on the opening '[' and '{' (or '(' for outputs) leaves each piece
				// ending in its own closing bracket, which the switch below uses to tell signals
				// and registers from constants.
				string[] outputs = inputAndOuput[1].Split(outputDelimiters, StringSplitOptions.RemoveEmptyEntries);
				// SPLIT INPUT DATA
				int i = 0;
				// i counts pins across both kinds of input, so signals and constants share one
				// sequence. A piece ending in neither ']' nor '}' matches no case and is dropped
				// without taking a pin.
				foreach (string input in inputs)
				{
					IOData data = new IOData() { Operation = this };
					string[] addrsAndSignal;
					switch (input)
					{
						case var str when str.EndsWith("]"):
							addrsAndSignal = input.TrimEnd(CharInClose).Split(CharSeparator);
							data.ParseIO(addrsAndSignal);
							// pin asignment
							switch (OpcodeName.ToUpper().Trim())
							{
								// The switch compares a trimmed, upper-cased opcode, so "cont "
								// also matches. The input index goes through CMPCONTPin: index 0
								// gets pin 1 and index 1 gets pin 0, and a third input throws
								// KeyNotFoundException.
								case "CMPCONT":
								case "CONT":
									data.Pin = CMPCONTPin[i];
									i++;
									break;
								default:
									data.Pin = i++;
									break;
							}
							Inputs.Add(data);
							break;
						case var str when str.EndsWith("}"):
							// Several comma-separated values in one brace become one input each,
							// on consecutive plain pins. Only the last piece still carries the
							// '}', which ParseConstant trims, so "{1,2}" yields constants 1 and 2.
							// IOData is a struct, so each Add stores a separate copy.
							if (str.Contains(","))
							{
								foreach (var cte in str.Split(FileCOD.CharSeparator))
								{
									data.ParseConstant(cte);
									data.Pin = i++;
									Inputs.Add(data);
								}
							}
							else
							{
								data.ParseConstant(input);
								// pin asignment
								switch (OpcodeName.ToUpper().Trim())
								{
									// DNIVEL remaps only constant inputs, through DNivelPin (index
									// 1 goes to pin 2, index 3 to pin 1). The index i also counts
									// any bracket inputs before the constant.
									case "DNIVEL":
										data.Pin = DNivelPin[i];
										i++;
										break;
									case "CMPCONT":
									case "CONT":
										data.Pin = CMPCONTPin[i];
										i++;
										break;
									default:
										data.Pin = i++;
										break;
								}
								Inputs.Add(data);
							}
							break;
					}
				}
				i = 0;
				// SPLIT OUTPUT DATA
				foreach (string output in outputs)
				{
					string[] addrsAndSignal = output.TrimEnd(CharOutClose).Split(CharSeparator);
					IOData data = new IOData() { Operation = this };
					data.ParseIO(addrsAndSignal);
					switch (OpcodeName.ToUpper().Trim())
					{
						case "DNIVEL":
							// DNivelPout maps output 0 to pin 2 and output 2 to pin 0. A fourth
							// output throws KeyNotFoundException.
							data.Pin = DNivelPout[i];
							break;
						default:
							data.Pin = i;
							break;
					}
					i++;
					Outputs.Add(data);
				}
			}
		}
		public struct IOData
		{
			public Operation Operation;
			/// <summary>
			/// The setter discards its value, so Program is always read through the stored
			/// Operation copy.
			/// </summary>
			public Program Program { get => this.Operation.Program; set { } }

			public string Address { get; set; }
			public string Signal { get; set; }
			public IODataTypes Type { get; set; }
			public string Value { get; set; }
			public bool Negated { get; set; }
			public int Pin { get; set; }

			/// <summary>
			/// Needs at least an address and a signal part. Example: ["$", "R7"] gives INTERNALREG,
			/// not negated, with Value "R7".
			/// </summary>
			public void ParseIO(string[] addrsAndSignal)
			{
				if (addrsAndSignal[0] == INTERNAL_REG)
				{
					Type = IODataTypes.INTERNALREG;
					Negated = addrsAndSignal[1].StartsWith(NEGATED);
					Value = addrsAndSignal[1].TrimStart(CharNegated);
				}
				else
				{
					Type = IODataTypes.IO;
					Address = addrsAndSignal[0];
					Negated = addrsAndSignal[1].StartsWith(NEGATED);
					Signal = addrsAndSignal[1].TrimStart(CharNegated);
				}
			}

			/// <summary>
			/// Receives the text after '{' with the '}' still attached. "AJ/3}" gives a negated
			/// SETTING with Value "3", and "/7}" gives a negated CONSTANT with Value "7". Replace
			/// removes every "AJ" in the text.
			/// </summary>
			public void ParseConstant(string input)
			{
				if (input.StartsWith(SETTING_HEADER))
				{
					Type = IODataTypes.SETTING;
					Value = input.TrimEnd(CharConstClose).Replace(SETTING_HEADER, "");
					Negated = Value.StartsWith(NEGATED);
					Value = Value.TrimStart(CharNegated);
				}
				else
				{
					Type = IODataTypes.CONSTANT;
					Negated = input.StartsWith(NEGATED);
					Value = input.TrimEnd(CharConstClose).TrimStart(CharNegated);
				}
			}
			public void CopyFromIO(IOData io)
			{
				Operation = io.Operation;
				Program = io.Program;
				Address = io.Address;
				Signal = io.Signal;
				Type = io.Type;
				Value = io.Value;
				Negated = io.Negated;
				Pin = io.Pin;
			}
		}

		public List<Program> Programs;

		public enum IODataTypes
		{
			IO,
			SETTING,
			CONSTANT,
			INTERNALREG
		}




		#endregion
		#region Constants
		// Chars and strings
		public const string COMMENT = "#";
		public const string INLINECOMMENT = "//";
		public const string PROGRAM_HEADER = "# ----";
		public const string PROGRAM_FOOTER = "----";
		// COD FORMAT : Opearation    < [SIGNALS...]   [/SETTING, CONSTANTS...]  [$, /INTERNAL_REGISTERS...] > (OUTPUT ...)
		public const string INPUTS_OPEN = "<";
		public const string INPUTS_CLOSE = ">";
		public const string IN_OPEN = "[";
		public const string IN_CLOSE = "]";
		public const string OUT_OPEN = "(";
		public const string OUT_CLOSE = ")";
		public const string CONST_OPEN = "{";
		public const string CONST_CLOSE = "}";
		public const string SEPARATOR = ",";
		public const string INTERNAL_REG = "$";
		public const string NEGATED = "/";
		public const string SETTING_HEADER = "AJ";
		public const int ESC_NUM_INPUT = 4;

		// Char arrays
		private static char[] inputsDelimiters = (IN_OPEN + CONST_OPEN).ToCharArray();
		private static char[] outputDelimiters = (OUT_OPEN).ToCharArray();
		private static char[] CharInClose = IN_CLOSE.ToCharArray();
		private static char[] CharOutClose = OUT_CLOSE.ToCharArray();
		private static char[] CharConstClose = CONST_CLOSE.ToCharArray();
		private static char[] CharSeparator = SEPARATOR.ToCharArray();
		private static char[] CharNegated = NEGATED.ToCharArray();

		#endregion
		#region Public Methods
		/// <summary>
		/// Must succeed before ProcessFile or Cierra, which use codFile without a check. On failure
		/// the error is passed to CentralConsoleAndErrorManager and false is returned.
		/// </summary>
		public bool Abre(string CodFilePath)
		{
			try
			{
				// open file
				codFile = new System.IO.StreamReader(CodFilePath, System.Text.Encoding.Default);
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileCOD - Open - Exception : " + exc.Message + "\r\n" + exc.StackTrace);
				return false;
			}
			return true;
		}
		public void Cierra()
		{
			codFile.Close();
		}

		/// <summary>
		/// Main method of reading cod file
		/// </summary>
		public void ProcessFile()
		{
			// Lines before the first header go to a program named "Prog". Each header ends the
			// current program and names the next one, so a file that starts with a header leaves
			// an empty "Prog".
			Programs = new List<Program>();
			string programName = "Prog";
			while (!codFile.EndOfStream)
			{
				var currentProgram = new Program(programName);
				while (!codFile.EndOfStream)
				{
					currentLine = codFile.ReadLine();
					if (string.IsNullOrEmpty(currentLine))
					{
						continue;
					}
					else if (currentLine.StartsAndEndsWith(PROGRAM_HEADER, PROGRAM_FOOTER))
					{
						// This test comes before the comment test because PROGRAM_HEADER itself
						// starts with "#".
						programName = currentLine.Trim(PROGRAM_HEADER, PROGRAM_FOOTER);
						break;
					}
					else if (currentLine.StartsWith(COMMENT))
					{
						continue;
					}
					else
					{
						if (currentLine.Contains(INLINECOMMENT))
						{
							// Text after "//" is dropped; a line that only had a comment becomes
							// empty and is skipped.
							currentLine = currentLine.Substring(0, currentLine.IndexOf(INLINECOMMENT)).Trim();
							if (string.IsNullOrEmpty(currentLine))
							{
								continue;
							}
						}
						currentProgram.AddOperation(currentLine);
					}
				}
				Programs.Add(currentProgram);
			}
			// Drops empty programs, such as the one between two adjacent headers.
			Programs.RemoveAll(prog => prog.Operations.Count == 0);
		}
		#endregion

		#region Format Methods
		public static string FormatProgramHeader(string programName)
		{
			return PROGRAM_HEADER + programName + PROGRAM_FOOTER;
		}
		public static string FormatInputs(string inputs)
		{
			return INPUTS_OPEN + inputs + INPUTS_CLOSE;
		}
		public static string FormatInput(string input)
		{
			return IN_OPEN + input + IN_CLOSE;
		}
		public static string FormatOutput(string input)
		{
			return OUT_OPEN + input + OUT_CLOSE;
		}
		public static string FormatConstant(string constant, bool negated)
		{
			return CONST_OPEN + (negated ? NEGATED : string.Empty) + constant + CONST_CLOSE;
		}
		public static string FormatSetting(string setting, bool negated)
		{
			return CONST_OPEN + SETTING_HEADER + (negated ? NEGATED : string.Empty) + setting + CONST_CLOSE;
		}
		/// <summary>
		/// FormatInput(FormatRegister("R2", true)) gives "[$,/R2]", which ParseOp reads back as a
		/// negated register on the next input pin.
		/// </summary>
		public static string FormatRegister(string reg, bool negated)
		{
			return INTERNAL_REG + SEPARATOR + (negated ? NEGATED : string.Empty) + reg;
		}
		public static string FormatAddresAndSignal(string address, string signal, bool negated)
		{
			return address + SEPARATOR + (negated ? NEGATED : string.Empty) + signal;
		}

		#endregion
		public static Dictionary<int, int> DNivelPin = new Dictionary<int, int>{
			{0,0},
			{1,2},
			{2,3},
			{3,1}
		};
		public static Dictionary<int, int> DNivelPout = new Dictionary<int, int>{
			{0,2},
			{1,1},
			{2,0}
		};
		public static Dictionary<int, int> CMPCONTPin = new Dictionary<int, int>{
			{0,1},
			{1,0}
		};
	}
}

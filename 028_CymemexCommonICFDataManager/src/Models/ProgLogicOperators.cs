/*
 * Static checks over a function block diagram program (boxes, variable boxes, corners and lines)
 * that append translated warnings to a message list owned by the caller. Lines are tied to
 * elements only by their IdFrom and IdTo ids, and to input pins by PInto. The checks cover several
 * inputs wired to one pin, function blocks missing from the supported opcode dictionary, corners
 * lacking an incoming or outgoing line, and command variables used outside matching Cmd/A_Cmd
 * boxes or with unknown origins. GetProgLogicVarDescription builds a readable label for a variable
 * reference, and IsOpcodeInputWritable reports which opcode pins accept writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Translation = Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
  public static class ProgLogicOperators
  {
    /// <summary>
    /// Symbol prefixes that mark digital and analog command variables; they are matched with
    /// StartsWith, so any resource below them counts.
    /// </summary>
    public const string digCmdVars = "%$.Resources.DigCmds";
    public const string analogCmdVars = "%$.Resources.AnalogCmds";
    /// <summary>
    /// Resolved against refObject to obtain the Attrib children that list valid command origins; an
    /// origin variable's Symbol must equal one of their Ids.
    /// </summary>
    public const string originsRef = "%$.Features.CmdOrigins%";

    #region Checking duplicated variables to input
    /// <summary>
    /// Takes every FBDline of the program and forwards to the overload below.
    /// </summary>
    public static void CheckDuplicateInputsToPin(Pou K5pou, ref List<string> ErrorMessageList, DataUnit refObject)
    {
      var lines = K5pou.SourceFBD.FBDList.OfType<FBDline>().ToList();

      CheckDuplicateInputsToPin(K5pou, lines, ref ErrorMessageList, refObject);

    }


    public static void CheckDuplicateInputsToPin(Pou K5pou, List<FBDline> lines, ref List<string> ErrorMessageList, DataUnit refObject)
    {
      try
      {
        // Any exception raised while collecting elements or checking is routed to
        // ThrowErrorDeveloper with its message.
        var varboxes = K5pou.SourceFBD.FBDList.OfType<FBDbox>().ToList();
        var inputVars = K5pou.SourceFBD.FBDList.OfType<FBDvarbox>().ToList();

        CheckDuplicateInputsToPin(varboxes, inputVars, lines, K5pou.Name, ref ErrorMessageList, refObject);
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper((ex.Message == null ? "Unknown Error" : ex.Message));
      }
    }

    public static void CheckDuplicateInputsToPin(List<FBDbox> varboxes, List<FBDvarbox> inputVars, List<FBDline> lines, string progName, ref List<string> ErrorMessageList, DataUnit refObject)
    {
      try
      {
        // The key joins the target id and the pin, e.g. "12-3" for IdTo 12 and PInto 3, so two
        // lines into pin 3 of box 12 share a key; one message is added for each line GetDuplicates
        // yields.
        var duplicateLines = lines.GetDuplicates(line => line.IdTo + "-" + line.PInto);
        if (duplicateLines.Any())
        {
          foreach (var duplicate in duplicateLines)
          {
            var opCode = string.Empty;
            string Var2HighlightW = string.Empty;

            var varBox = varboxes.Where(ln => ln.Id == duplicate.IdTo);
            // SingleOrDefault throws if two variable boxes share the source id, which lands in the
            // catch below.
            var inputVar = inputVars.SingleOrDefault(ln => ln.Id == duplicate.IdFrom);
            if (varBox.Any())
            {
              var fbdBox = varBox.First();
              opCode = fbdBox.Type;
            }

            if (inputVar != null)
            {
              // A symbol wrapped in % is a data reference, so the resolved element's Desc is
              // shown, and an unresolved reference leaves the name empty; any other symbol is
              // shown as written.
              if (inputVar.Symbol.StartsAndEndsWith("%"))
              {
                var dunit = DataOperators.GetReferencedElement(inputVar.Symbol, refObject, false, true);
                if (dunit != null)
                  Var2HighlightW = dunit.Desc;
              }
              else
              {
                Var2HighlightW = inputVar.Symbol;
              }
            }
            // opCode stays empty when the target is not a function box, e.g. a duplicate into a
            // corner.
            ErrorMessageList.Add(progName + ":  " + Var2HighlightW + " " + Translation.UITextLookupConverter.Traduccion("VarAssignedToTheSameInput") + " " + Translation.UITextLookupConverter.Traduccion("opcode") + ": " + opCode + ". " + Translation.UITextLookupConverter.Traduccion("UnexpectedBehaviourCanOccur"));
          }
        }
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper((ex.Message == null ? "Unknown Error" : ex.Message));
      }
    }

    #endregion Checking duplicated variables to input

    /// <summary>
    /// Each box of Kind "FB" must have its Type in OpcodesDictionary. The first missing one adds a
    /// single message and returns false, so later unsupported blocks go unreported.
    /// </summary>
    public static bool CheckUseOfUDFB(List<FBDbox> opcodes, ref List<string> ErrorMessageList, DataUnit refObject, Dictionary<string,string> OpcodesDictionary, string progName)
    {
      var udFBs = opcodes.Where(opc => opc.Kind=="FB").ToList();

      if (udFBs != null)
      {
        string OpcodName = string.Empty;
        foreach (var udFB in udFBs)
        {
          if (OpcodesDictionary.TryGetValue(udFB.Type,out OpcodName) == false)
          {
            ErrorMessageList.Add(progName+": " + Translation.UITextLookupConverter.Traduccion("UDFBsNotSupported"));
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Each corner needs exactly one line leaving it and one entering it. A missing side adds
    /// MissingConnections. More than one line on a side makes SingleOrDefault throw
    /// InvalidOperationException, which is reported as unsupported. All corners are checked, and a
    /// null list counts as valid.
    /// </summary>
    public static bool CheckUnconnectedCorners(List<FBDcorner> corners, List<FBDline> lines, ref List<string> ErrorMessageList, DataUnit refObject, string progName)
    {
      //Check unconnected Corners
      bool result = true;
      if (corners != null)
      {
        foreach (var corner in corners)
        {
          try
          {
            var conOut = lines.SingleOrDefault(line => line.IdFrom == corner.Id);
            var conIn = lines.SingleOrDefault(line => line.IdTo == corner.Id);

            if ((conOut == null) || (conIn == null))
            {
              ErrorMessageList.Add(progName+": " + Translation.UITextLookupConverter.Traduccion("MissingConnections"));
              result = false;
            }
          }
          catch (InvalidOperationException)
          {
            ErrorMessageList.Add(Translation.UITextLookupConverter.Traduccion("InvalidLogic") + " "+Translation.UITextLookupConverter.Traduccion("Program")+": " + progName + ". " + Translation.UITextLookupConverter.Traduccion("ConersWithMultipleOutputsNotSupported"));
            result = false;
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Resolves each comma-separated part in one of three ways: #...# parts go through
    /// ZpathOperators, parts containing @ or / are read as a simple XPath, and bare names are
    /// looked up as a direct Attrib child. Non-empty values, translated when they start with trl:,
    /// are joined with " - ". With singleRef, the first non-empty value is returned at once. The
    /// result stays null when nothing resolves.
    /// </summary>
    public static string GetProgLogicVarDescription(this DataUnit iedVar, string varRef, ref Attrib varData, bool singleRef = false)
    {
      // varRef examples: "#Stubbix#trl:SCADA{/C_ShortText@value}#", "#Stubbix#", "LN0.RadioConnectors.RadioConnector[2]/"
      string Separador = String.Empty;
      string result = null;

      // Drops one character from each end, so varRef needs at least two characters; "[A,B]"
      // becomes "A,B" and then splits into two parts.
      varRef = varRef.Substring(1, varRef.Length - 2);

      string[] valoresRef = varRef.Split(',');

      for (int idx = 0; idx < valoresRef.Length; idx++)
      {
        string valorRef = valoresRef[idx];
        string valor = string.Empty;
        if (valorRef.StartsAndEndsWith("#"))
        {
          valor = ZpathOperators.ZpathObtResultado(valorRef, iedVar);
        }
        else
        {
          if (valorRef.Contains('@') || valorRef.Contains('/'))
          {
            valor = iedVar.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(valorRef);
          }
          else
          {
            // SingleOrDefault throws if two Attrib children share the name; varData ends up
            // holding the lookup for the last bare-name part, or null if it was not found.
            varData = iedVar.getAllChildren.OfType<Attrib>().SingleOrDefault(n => n.Name == valorRef);
            if (varData != null)
              valor = varData.Value.ToString().Trim();
          }
        }

        if (!string.IsNullOrEmpty(valor))
        {
          if (valor.StartsWith("trl:"))
            valor = Translation.UITextLookupConverter.Traduccion(valor);
          if (singleRef)
          {
            if (!string.IsNullOrEmpty(valor))
                return valor;
          }

          if (string.IsNullOrEmpty(valor) && valorRef.Trim() == "dataType")//Si no existe el tipo de dato, lo definimos como binario (para mostrar algo al usuario).
            return "Bool";

          // result starts null and concatenation treats null as empty, so values "Out" and "Bool"
          // give "Out - Bool" with no leading separator.
          result = result + Separador + valor;
          Separador = " - ";
        }
      }
      return result;
    }

    /// <summary>
    /// Command variables may be written only by Cmd boxes (digital) or A_Cmd boxes (analog) and
    /// must not be the source of any line.
    /// </summary>
    public static void CheckCorrectUseOfCmdVars(List<FBDvarbox> vars, List<FBDbox> opcodes, List<FBDline> lines, string progName, ref List<string> ErrorMessageList, Dictionary<string, string> IO_Variables_DescIsKey, DataUnit refObject)
    {
      string cmdVarName = string.Empty;
      IEnumerable<FBDline> located = null;
      var cmdsVars = vars.Where(vr => vr.Symbol.StartsWith(digCmdVars) || vr.Symbol.StartsWith(analogCmdVars)).ToList();

      if (cmdsVars.Any())
      {
        //We get the name from the Resources IO Variables in case digitals
        foreach (var cmdVar in cmdsVars)
        {
          // A command variable used as a line source is an error; if it also has no incoming line,
          // its Symbol is cleared in the caller's diagram.
          located = lines.Where(ln => ln.IdFrom == cmdVar.Id);
          try
          {
            // The display name is the dictionary key whose value equals the symbol; when none
            // matches, SingleOrDefault gives a default pair with a null key.
            if (IO_Variables_DescIsKey!=null)
            {
              var pair = IO_Variables_DescIsKey.SingleOrDefault(v => v.Value == cmdVar.Symbol);
              cmdVarName = pair.Key;
            }
          }
          catch(Exception)
          {           
          }
          if (located.Any())
          {
            ErrorMessageList.Add(progName + ": " + cmdVarName + " " + Translation.UITextLookupConverter.Traduccion("CmdVarsCannotBeAssignedToAnInput"));

            if (!lines.Any(ln => ln.IdTo == cmdVar.Id))
            {
              cmdVar.Symbol = String.Empty;
            }
          }
          located = lines.Where(ln => ln.IdTo == cmdVar.Id);
          if (located.Any())
          {
            foreach (var cmdline in located)
            {
              foreach (var opcode in opcodes.Where(vb => vb.Id == cmdline.IdFrom))
              {
                if (opcode.Type != "Cmd" &&  opcode.Type != "A_Cmd")
                {
                  ErrorMessageList.Add(progName + ": " + cmdVarName + " " + Translation.UITextLookupConverter.Traduccion("CmdVarsCanOnlyBeUsedInCmdOpcodes"));
                }
                else
                {
                  if (opcode.Type == "Cmd" && cmdVar.Symbol.StartsWith(analogCmdVars))
                  {
                    ErrorMessageList.Add(progName + ": " + cmdVarName + " " + Translation.UITextLookupConverter.Traduccion("AnalogCmdVarsCanOnlyBeUsedInAnalogCmdOpcodes"));
                  }
                  else
                  {
                    if (opcode.Type == "A_Cmd" && cmdVar.Symbol.StartsWith(digCmdVars))
                    {
                      ErrorMessageList.Add(progName + ": " + cmdVarName + " " + Translation.UITextLookupConverter.Traduccion("DigCmdVarsCanOnlyBeUsedInDigCmdOpcodes"));
                    }
                  }
                }
              }
            }
          }
        }
        // When at least one command variable exists, every Cmd and A_Cmd box is checked: each
        // variable wired to its pin "1" must have a Symbol equal to an Id among the command-origin
        // attributes.
        var cmdOrigins = (DataOperators.GetReferencedElement(originsRef, refObject, false, true).getAllChildren).OfType<Attrib>();
        foreach (var opcode in opcodes.Where(op => op.Type == "Cmd" || op.Type == "A_Cmd"))
        {
          located = lines.Where(ln => ln.IdTo == opcode.Id && ln.PInto == "1");
          if (located.Any())
          {
            foreach (var line in located)
            {
              foreach (var originVar in vars.Where(vr => vr.Id == line.IdFrom))
              {
                if (cmdOrigins.SingleOrDefault(at => at.Id == originVar.Symbol) == null)
                {
                  ErrorMessageList.Add(progName + ": " + originVar.Symbol + " " + Translation.UITextLookupConverter.Traduccion("InvalidCmdOrigin"));
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps opcode types to the input pin numbers that count as writable; PACK_QUALITY's new
    /// byte[1] holds a single 0, so only pin "0" matches it.
    /// </summary>
    static Dictionary<string, byte[]> OpcodesWithInputWritable = new Dictionary<string, byte[]>()
    {
      {"SET_VALID",new byte[]{1}},
      {"SET_INVALID",new byte[]{1}},
      {"SET_QUESTIONABLE",new byte[]{1}},
      {"PACK_QUALITY",new byte[1]}
    };
    /// <summary>
    /// Returns true only when the line's target box has a listed Type and PInto, converted to a
    /// byte, is among that type's pins; a line into pin "1" of SET_VALID returns true.
    /// Convert.ToByte throws on non-numeric or out-of-range text, and SingleOrDefault throws if
    /// several listed boxes share the id.
    /// </summary>
    public static bool IsOpcodeInputWritable(FBDline ln, List<FBDbox> fdbBox)
    {
      byte[] refArray;
      var fbdWritab = fdbBox.SingleOrDefault(at => at.Id == ln.IdTo && OpcodesWithInputWritable.ContainsKey(at.Type));
      if (fbdWritab != null)
      {
        if (OpcodesWithInputWritable.TryGetValue(fbdWritab.Type,out refArray))
        {
          if (OpcodesWithInputWritable[fbdWritab.Type].Contains(Convert.ToByte(ln.PInto)))
            return true;
        }
      }
      return false;
    }
  }
}

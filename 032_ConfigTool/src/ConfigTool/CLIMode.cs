/*
 * Parses the command-line arguments for the tool's non-interactive mode, checks them for the
 * chosen command and starts the matching operation. ProcessCLIMode runs the steps in order:
 * GetParameters turns the raw tokens into a CLIModeInfo and gathers syntax errors, CreateCLIFiles
 * creates the result and log files and reports those errors, CheckParameters runs the checks for
 * each command, and ProcessParameters runs the command. One CLIModeInfo instance carries the
 * parsed values and the current return code through every step, and each failing check overwrites
 * info.returnCode with its own code. The run ends in App.FinalizeCLIMode, called either directly
 * or later through FinCLIModeEvent when a command hands its work off through an event.
 */
using ConfigToolCommons.Functions;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.XMLLibrary;

namespace ConfigTool
{
  /// <summary>
  /// Holds state for a single parse-and-run pass. The fields are never reset, so a second
  /// ProcessCLIMode call on the same instance would append to the argument text and the error list
  /// left by the first call.
  /// </summary>
  public class CLIMode
  {
    /// <summary>
    /// Set only by CheckParameters. It stays false when file creation fails or when parsing
    /// reported errors, which blocks ProcessParameters.
    /// </summary>
    private bool isArgumentOK;
    /// <summary>
    /// Syntax errors collected by GetParameters. They are written out by CreateCLIFiles only after
    /// the log files exist.
    /// </summary>
    private List<string> listErrors = new List<string>();
    /// <summary>
    /// Echo of the parsed tokens, each one followed by a space, written at the top of the result
    /// and log files.
    /// </summary>
    private string printArgsCommandLine = String.Empty;
    /// <summary>
    /// Starts as true and is recomputed only when CreateCLIFiles succeeds, so a failure to create
    /// the result file still counts as an error.
    /// </summary>
    private bool isError = true;
    /// <summary>
    /// Exit code for the caller, set only on the failure path. When processing starts, the code
    /// travels to App.FinalizeCLIMode instead.
    /// </summary>
    public int cliReturnErrorCode;

    /// <summary>
    /// Returns true only when every check passed and the command was started. A true result does
    /// not mean the command succeeded, because its outcome is reported later through
    /// info.returnCode.
    /// </summary>
    public bool ProcessCLIMode(string[] argsComandLine)
    {
      // Parsing always runs to the end and fills the error list rather than stopping at the first
      // bad token, so every syntax problem is reported together.
      CLIModeInfo info = GetParameters(argsComandLine, ref printArgsCommandLine, ref listErrors);

      // Checks for each command run only when the result file is usable and parsing found no
      // errors. Otherwise their messages would add to errors that are already fatal.
      if (CreateCLIFiles(info, printArgsCommandLine, listErrors))
      {
        isError = listErrors.Count > 0;
        if (!isError) { isArgumentOK = CheckParameters(info); }
      }

      if (isArgumentOK && !isError)
      {
        ProcessParameters(info);
        return true;
      }

      // Holds the code of the last failure recorded: from parsing, from the result-file check, or
      // from a Check* method.
      cliReturnErrorCode = info.returnCode;

      return false;
    }

    // ---------------------------- CREATE FILE CLI MODE ---------------------------------------- //
    private bool CreateCLIFiles(CLIModeInfo info, string printArgsCommandLine, List<string> listErrors)
    {
      // Stays 0 when no -r file was given, so the failure branch below is skipped and the run goes
      // on with only the fixed log file.
      int returnCode = 0;
      GlobalVariables.ResultsFile = info.resultFile;

      // Cambiamos la password por *****
      if (!String.IsNullOrEmpty(info.password))
      {
        // Every occurrence of the password text in the echoed arguments is masked before the echo
        // is written to any file. For example, "-psw abc" becomes "-psw ***********". This also
        // masks any other token that contains the same text.
        printArgsCommandLine = printArgsCommandLine.Replace(info.password, "***********");
      }

      Console.WriteLine("\r\n");

      // -r/--resultfile
      if (!String.IsNullOrEmpty(GlobalVariables.ResultsFile))
      {
        // A return of 0 means the result file can be written. Any other value is an error code
        // that is also used as an index into Constants.ErrorCodes below.
        returnCode = CYMEMEX_Path.HasWritePermissionFileOnDirectory(GlobalVariables.ResultsFile);
        if (returnCode == 0)
        {
          CentralConsoleAndErrorManager.CreateErrorFile(GlobalVariables.ResultsFile, printArgsCommandLine);
        }
      }

      // The fixed log file at GlobalVariables.LogErrorCLIMode is created on every run, whether or
      // not -r was given.
      CentralConsoleAndErrorManager.CreateErrorFile(GlobalVariables.LogErrorCLIMode, CentralConsoleAndErrorManager.ErrorType.ResultadoOperacion, printArgsCommandLine, true);

      // Parse errors are added only after both files have been created.
      if (listErrors.Count > 0)
      {
        foreach (string item in listErrors)
        {
          CentralConsoleAndErrorManager.AddErrorCLIMode(item, CentralConsoleAndErrorManager.ErrorType.Error);
        }
      }

      if (returnCode != 0)
      {
        // Clearing ResultsFile stops later code from using the unwritable path. The original path
        // stays in info.resultFile so it can appear in the message.
        GlobalVariables.ResultsFile = null;
        CentralConsoleAndErrorManager.AddErrorCLIMode("[" + returnCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[returnCode]) + " (-r " + info.resultFile + ") ", CentralConsoleAndErrorManager.ErrorType.Error);
        info.returnCode = returnCode;
        // False makes ProcessCLIMode skip CheckParameters and return the permission error code.
        return false;
      }

      return true;

    }

    // ---------------------------- GET FILE CLI MODE ---------------------------------------- //
    private CLIModeInfo GetParameters(string[] args, ref string printArgsCommandLine, ref List<string> ListError)
    {
      string argumento = "";
      bool isArgument = true;
      // Starts false, so the first token must be an option. A leading value such as "GETS" with no
      // option before it is reported as INVALIDPARAMETERS.
      bool isPreviusArgument = false;
      string previusArgument = string.Empty;
      string commandOption = string.Empty;
      bool isArgOK = true;
      // Despite its name, this turns false when the -cmd value is found in Consts.CliCommands. A
      // false value enables the check at 190 that each option is allowed for that command.
      bool isCommandValid = true;
      var dataInfo = new CLIModeInfo();

      //tratamiento de los commands con posibles espacios
      string[] argsParsed = ParseArgumentsWithQuot(args);

      // Finds -cmd without regard to case. Its value is taken only if a following token exists and
      // does not start with "-". So "-cmd -u" leaves commandOption empty and the command missing.
      int index = Array.FindIndex(argsParsed, s => s.ToUpper() == "-CMD");
      if (index >= 0 && argsParsed.Length > index + 1 && !argsParsed[index + 1].StartsWith("-"))
      {
        commandOption = argsParsed[index + 1];

        if (Consts.CliCommands.ContainsKey(commandOption.ToUpper()))
        {
          isCommandValid = false;
        }

      }

      // Here the command was either missing or not registered. A value that is not registered
      // gives INVALIDPARAMETERS, and a missing value gives MISSING_INPUTPARAM with "(-cmd )".
      if (isCommandValid)
      {
        // comprobacion de command válido
        //
        if (!String.IsNullOrEmpty(commandOption))
        {
          dataInfo.returnCode = Constants.INVALIDPARAMETERS;
          ListError.Add("[" + Constants.INVALIDPARAMETERS.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDPARAMETERS]) + " (-cmd " + commandOption + ")");
        }
        else
        {
          dataInfo.returnCode = Constants.MISSING_INPUTPARAM;
          ListError.Add("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-cmd )");
        }

      }

      // tratamiento de los parámetros
      //
      Consts.typeCLIModeArg typeCLIModeArgument;
      // Until an option is seen, values go to the default branch of the value switch and are
      // dropped.
      typeCLIModeArgument = Consts.typeCLIModeArg.other;

      foreach (string item in argsParsed)
      {
        // The echo keeps each token's original case and spacing. Matching below uses a trimmed,
        // upper-cased copy.
        printArgsCommandLine = printArgsCommandLine + item + " ";
        argumento = item.Trim();
        argumento = argumento.ToUpper();
        if (argumento.StartsWith("-"))
        {
          isArgument = true;
        }
        else
        {
          isArgument = false;
        }
        // -u pepe -psw pepe
        // true false true false
        // false true false true
        if (isPreviusArgument == isArgument)
        {
          int CicloAnterior = (int)Consts.typeCLIModeArg.other;
          typeCLIModeArgument = (Consts.typeCLIModeArg)CicloAnterior;
          typeCLIModeArgument = (Consts.typeCLIModeArg)CicloAnterior;
          if (isArgument && isArgOK)
          {
            dataInfo.returnCode = Constants.MISSING_INPUTPARAM;
            ListError.Add("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (" + previusArgument + ")");
          }
          else
          {
            dataInfo.returnCode = Constants.INVALIDPARAMETERS;
            ListError.Add("[" + Constants.INVALIDPARAMETERS.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDPARAMETERS]) + " (" + item + ")");
          }
        }

        isPreviusArgument = isArgument;
        previusArgument = item;
        // cambiar el modo a los Argumentos
        if (isArgument == true)
        {
          // Reset for each new option. isArgOK records whether this option passed the check for
          // the command, which the pairing check and the final check after the loop both use.
          isArgOK = true;
          typeCLIModeArgument = Consts.typeCLIModeArg.other;
          if (isCommandValid == false)
          {
            // The option must be in the set that Consts.CliCommands holds for this command. The
            // lookup cannot fail on a missing key because isCommandValid is false only when that
            // key was found.
            if (Consts.CliCommands[commandOption.ToUpper()].AnyAndNotNull(s => s == argumento) == false)
            {
              dataInfo.returnCode = Constants.INVALIDPARAMETERS;
              ListError.Add("[" + Constants.INVALIDPARAMETERS.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDPARAMETERS]) + " (" + item + ")");
              isArgOK = false;
            }
          }
          // An option not listed here leaves the mode at other, so its value is dropped silently.
          // When the command is known, such an option was already reported at 190.
          switch (argumento)
          {
            case "-APP":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeApp;
              break;
            case "-U":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeUserName;
              break;
            case "-PSW":
              typeCLIModeArgument = Consts.typeCLIModeArg.typePassWord;
              break;
            case "-IP":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeIpAddress;
              break;
            case "-NPORT":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeNPort;
              break;
            case "-IED":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeIEDName;
              break;
            case "-MODEL":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeModel;
              break;
            case "-CMD":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeCommand;
              break;
            case "-FILETYPE":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeFile;
              break;
            case "-DESTFOLDER":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeDestFolder;
              break;
            case "-FILENAME":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeFileName;
              break;
            case "-R":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeResultFile;
              break;
            case "-VAR":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeVar;
              break;
            case "-DP":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeDP;
              break;
            case "-RT":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeRT;
              break;
            case "-BN":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeBINFile;
              break;
            case "-SD":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeSCD;
              break;
            case "-SE":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeSEFile;
              break;
            case "-TF":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeTCFFile;
              break;
            case "-CONFIG":
              typeCLIModeArgument = Consts.typeCLIModeArg.typeCONFIG;
              break;
          }
        }
        else
        {
          // Most fields get the value with its original case. Model, command and file type get the
          // trimmed upper-case form, which is why later checks compare them against upper-case
          // literals.
          switch (typeCLIModeArgument)
          {
            case Consts.typeCLIModeArg.typeApp:
              // The -app value is accepted but not stored.
              break;
            case Consts.typeCLIModeArg.typeUserName:
              dataInfo.username = item;
              break;
            case Consts.typeCLIModeArg.typePassWord:
              dataInfo.password = item;
              break;
            case Consts.typeCLIModeArg.typeIpAddress:
              dataInfo.ipAddress = item;
              break;
            case Consts.typeCLIModeArg.typeNPort:
              dataInfo.nPort = item;
              break;
            case Consts.typeCLIModeArg.typeIEDName:
              dataInfo.TCF.IEDName = item;
              break;
            case Consts.typeCLIModeArg.typeModel:
              dataInfo.model = argumento;
              break;
            case Consts.typeCLIModeArg.typeCommand:
              dataInfo.commandType = argumento;
              break;
            case Consts.typeCLIModeArg.typeFile:
              dataInfo.fileType = argumento;
              break;
            case Consts.typeCLIModeArg.typeFileName:
              dataInfo.fileFullName = item;
              break;
            case Consts.typeCLIModeArg.typeDestFolder:
              dataInfo.destinationFolder = item;
              break;
            case Consts.typeCLIModeArg.typeResultFile:
              dataInfo.resultFile = item;
              break;
            case Consts.typeCLIModeArg.typeVar:
              dataInfo.varName = item;
              break;
            case Consts.typeCLIModeArg.typeSCD:
              dataInfo.TCF.SCDFile = item;
              break;
            case Consts.typeCLIModeArg.typeDP:
              dataInfo.TCF.DPFile = item;
              break;
            case Consts.typeCLIModeArg.typeRT:
              // -rt fills two fields. TCFDestFile is used by CREATETCF and UPDATETCF, and
              // fileFullName by GETFILES.
              dataInfo.TCF.TCFDestFile = item;
              dataInfo.fileFullName = item;
              break;
            case Consts.typeCLIModeArg.typeBINFile:
              // -bn fills inputFullName, the source for CID2ICF, and BinFile, used when creating a
              // TCF.
              dataInfo.inputFullName = item;
              dataInfo.TCF.BinFile = item;
              break;
            case Consts.typeCLIModeArg.typeSEFile:
              dataInfo.TCF.SEFile = item;
              break;
            case Consts.typeCLIModeArg.typeTCFFile:
              dataInfo.TCF.TCFFile = item;
              break;
            case Consts.typeCLIModeArg.typeCONFIG:
              dataInfo.config = item;
              break;
            default:
              break;
          }
        }
      }
      // The last token was an option with no value after it, so it is reported as missing. With no
      // tokens at all this also fires, because isArgument starts as true, and it reports an empty
      // option name.
      if (isArgument && isArgOK)
      {
        dataInfo.returnCode = Constants.MISSING_INPUTPARAM;
        ListError.Add("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (" + previusArgument + ")");
      }

      return dataInfo;
    }

    /// <summary>
    /// Sends each command type to its checks. The command type is already upper-case from parsing.
    /// Any command type not named here returns false, so ProcessParameters never runs for it.
    /// </summary>
    private bool CheckParameters(CLIModeInfo info)
    {
      if (info.commandType == "GETS" || info.commandType == "GETFILES" || info.commandType == "SETFILES")
      {
        // SETFILES also needs its input file to pass a content check. GETS and GETFILES need only
        // the connection and path checks.
        if (CheckCommunicCLICommands(info))
        {
          if (info.commandType == "SETFILES")
          {
            if (CheckValidFormat(info))
            {
              return true;
            }
          }
          else { return true; }
        }
      }
      else
      {
        // CREATETCF, UPDATETCF, GETICTLOGFILE and CID2ICF pass with no further checks here. Their
        // inputs are checked only by the operations that ProcessParameters calls.
        if (info.commandType == "CREATETCF" || info.commandType == "UPDATETCF")
        {
          return true;
        }

        if (info.commandType == "CHECKSET")
        {
          if (CheckFileSet(info))
          {
            return true;
          }
        }

        if(info.commandType == "GETICTLOGFILE")
        {
          return true;
        }

        if (info.commandType == "CID2ICF")
        {
          return true;
        }
      }

      

      return false;
    }


    /// <summary>
    /// Runs every check for a communication command, so all problems are reported, not just the
    /// first. The return code is the last common error found. If the common part found nothing, it
    /// is the error from the file or folder part.
    /// </summary>
    private bool CheckCommunicCLICommands(CLIModeInfo info)
    {
      int errorCode = 0;
      int errorCodeFixed = 0;
      string nombreParametro = string.Empty;

      string path = string.Empty;

      // This repeats the condition in CheckParameters. For any other command type the method
      // returns true with a return code of 0.
      if (info.commandType == "GETS" || info.commandType == "GETFILES" || info.commandType == "SETFILES")
      {

        if (String.IsNullOrEmpty(info.username))
        {
          errorCode = Constants.MISSING_INPUTPARAM;
          CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-u)", CentralConsoleAndErrorManager.ErrorType.Error);
        }

        if (String.IsNullOrEmpty(info.password))
        {
          errorCode = Constants.MISSING_INPUTPARAM;
          CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-psw)", CentralConsoleAndErrorManager.ErrorType.Error);
        }

        IPAddress ip;
        if (String.IsNullOrEmpty(info.ipAddress))
        {
          errorCode = Constants.MISSING_INPUTPARAM;
          CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-ip)", CentralConsoleAndErrorManager.ErrorType.Error);
        }
        else
        {
          // Requires four dot-separated parts as well as a successful IPAddress.TryParse. This
          // rejects IPv6 text and shortened dotted forms that TryParse alone would accept.
          if (info.ipAddress.Split('.').Length != 4 || !IPAddress.TryParse(info.ipAddress, out ip))
          {
            errorCode = Constants.INVALIDPARAMETERS;
            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.INVALIDPARAMETERS.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDPARAMETERS]) + " (-ip " + info.ipAddress + ")", CentralConsoleAndErrorManager.ErrorType.Error);
          }
        }

        if (String.IsNullOrEmpty(info.model))
        {
          errorCode = Constants.MISSING_INPUTPARAM;
          CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-model)", CentralConsoleAndErrorManager.ErrorType.Error);
        }

        ushort nPort;
        // -nport is optional. When it is given it must parse as a 16-bit unsigned value, so
        // "70000" and "-1" are rejected.
        if (!String.IsNullOrEmpty(info.nPort))
        {
          if (!UInt16.TryParse(info.nPort, out nPort))
          {
            errorCode = Constants.INVALIDPARAMETERS;
            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.INVALIDPARAMETERS.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDPARAMETERS]) + " (-nport " + info.nPort + ")", CentralConsoleAndErrorManager.ErrorType.Error);
          }
        }

        if (info.commandType == "GETS")
        {
          if (String.IsNullOrEmpty(info.varName))
          {
            errorCode = Constants.MISSING_INPUTPARAM;
            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-var)", CentralConsoleAndErrorManager.ErrorType.Error);
          }
        }
        else
        {
          if (String.IsNullOrEmpty(info.fileType))
          {
            errorCode = Constants.MISSING_INPUTPARAM;
            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-fileType)", CentralConsoleAndErrorManager.ErrorType.Error);
          }

          if (info.commandType == "GETFILES")
          {

            // The common error is held aside so the path checks can start from 0. At 550 the held
            // error takes priority over a path error.
            errorCodeFixed = errorCode;
            errorCode = 0;

            // GETFILES needs exactly one destination. -rt names a target file and -destfolder
            // names a folder. Neither or both gives an error.
            if (String.IsNullOrEmpty(info.destinationFolder) && String.IsNullOrEmpty(info.fileFullName))
            {
              errorCode = Constants.MISSING_INPUTPARAM;
              nombreParametro = "-rt, -destfolder";
            }
            else
            {
              if (!String.IsNullOrEmpty(info.destinationFolder) && !String.IsNullOrEmpty(info.fileFullName))
              {
                errorCode = Constants.INVALIDPARAMETERS;
                nombreParametro = "-rt, -destfolder";
              }
              else
              {
                if (!String.IsNullOrEmpty(info.fileFullName))
                {
                  // Splits the -rt path into folder and name. For example, C:\out\log.txt gives
                  // C:\out and log.txt. A bare name with no folder, or a path that is an existing
                  // directory, is rejected.
                  path = CYMEMEX_Path.ExtractPathFromFullPath(info.fileFullName);
                  string filename = CYMEMEX_Path.ExtractFilenameFromFullPath(info.fileFullName);
                  if (Directory.Exists(info.fileFullName) || String.IsNullOrEmpty(path) || String.IsNullOrEmpty(filename))
                  {
                    errorCode = Constants.INVALIDPARAMETERS;
                  }
                  else
                  {
                    if (File.Exists(info.fileFullName))
                    {
                      // For an existing file, the code returned by the write-permission check is
                      // used as the error code.
                      errorCode = CYMEMEX_Path.HasWritePermissionFileOnDirectory(info.fileFullName);
                    }
                    else
                    {
                      // For a file that does not exist yet, the folder that will hold it must be
                      // writable.
                      if (!CYMEMEX_Path.HasWritePermissionOnDirectory(path))
                      {
                        errorCode = Constants.DIR_UNREACHABLE_INVALID;
                      }
                    }
                  }
                  nombreParametro = "-rt";
                }
                else
                {
                  nombreParametro = "-destfolder";
                  path = info.destinationFolder;
                  if (!String.IsNullOrEmpty(path))
                  {
                    if (!CYMEMEX_Path.HasWritePermissionOnDirectory(path))
                    {
                      errorCode = Constants.DIR_UNREACHABLE_INVALID;
                    }
                  }
                }
              }

            }

            if (errorCode != 0)
            {
              // The message ends with the offending option and path. In the neither and both cases
              // the path is still empty, so only the option names appear.
              CentralConsoleAndErrorManager.AddErrorCLIMode("[" + errorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]) + " (" + nombreParametro + " " + path + ")", CentralConsoleAndErrorManager.ErrorType.Error);
            }


          }
          else
          {

            errorCodeFixed = errorCode;
            errorCode = 0;

            // SETFILES reads its upload file from fileFullName, which either -filename or -rt
            // fills. That file must already exist.
            if (String.IsNullOrEmpty(info.fileFullName))
            {
              errorCode = Constants.MISSING_INPUTPARAM;
            }
            else
            {
              if (!File.Exists(info.fileFullName))
              {
                errorCode = Constants.FILE_UNREACHABLE_NOTFOUND;
              }
            }
            if (errorCode != 0)
            {
              CentralConsoleAndErrorManager.AddErrorCLIMode("[" + errorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]) + " (-FileName " + info.fileFullName + ")", CentralConsoleAndErrorManager.ErrorType.Error);
            }
          }
        }
      }

      // An error from the common checks takes priority over an error from the file-specific
      // checks.
      if (errorCodeFixed != 0)
      {
        errorCode = errorCodeFixed;
      }

      info.returnCode = errorCode;

      return errorCode == 0;
    }

    /// <summary>
    /// Checks the SETFILES input file's content against its declared -filetype. A failure maps to
    /// an error code for that type. A file type with no rule here passes as long as the file
    /// exists.
    /// </summary>
    private bool CheckValidFormat(CLIModeInfo info)
    {
      string pathTCFFile = string.Empty;
      string pathDPFFile = string.Empty;
      string pathDTACFile = string.Empty;
      // Remains the error code when the file is missing or its type has no code of its own below.
      int errorCode = Constants.INVALIDPARAMETERS;
      bool error = false;
      // For fileset (ST) input, the generic message is not added when validation fails.
      bool showError = true;
      string schemaPath = string.Empty;
      // Only DPF and LRBAC get an XML schema here. For other types, schemaPath stays empty and is
      // not used.
      if (info.fileType == "DPF")
      {
        schemaPath = Constants.DPFSchemaPath;
      }
      if (info.fileType == "LRBAC")
      {
        schemaPath = Constants.LRBACSchemaPath;
      }
      try
      {
        if (File.Exists(info.fileFullName))
        {
          XmlSchemaValidator XMLFileValidator = new XmlSchemaValidator();
          if (File.Exists(info.fileFullName))
          {
            if (info.fileType == "DPF" || info.fileType == "LRBAC")
            {
              if (XMLFileValidator.ValidXmlDoc(info.fileFullName, schemaPath) == false)
              {
                error = true;
              }
            }
            else if (info.fileType == "ST")
            {
              showError = false;
              if (fileSet.IsValidFileset(info.fileFullName, info.model, true) == false)
              {
                error = true;
              }
            }
            else if (info.fileType == "TCF" || info.fileType == "CID")
            {
              if (info.fileType == "TCF")
              {
                // A TCF is unpacked into its parts through the ref paths. Its DPF part is checked
                // against the DPF schema, and its TCF part is then loaded as a CID below.
                if (TCFFunctions.CreateFilesIncludedInTCF(info.fileFullName, ref pathTCFFile, ref pathDPFFile, ref pathDTACFile) == true)
                {
                  if (XMLFileValidator.ValidXmlDoc(pathDPFFile, Constants.DPFSchemaPath) == false)
                  {
                    error = true;
                  }
                }
              }
              if (info.fileType == "CID")
              {
                // A CID file is loaded directly, with no unpacking.
                pathTCFFile = info.fileFullName;
              }
              if (error == false)
              {
                string model = null;
                string versionIEDType = string.Empty;
                SCL CID = CIDLoader.LoadCID(pathTCFFile, ref versionIEDType, ref model, true);
                if (CID == null || CID.IED == null || !CID.IED.Any())
                {
                  error = true;
                }
                else
                {
                  // The first IED's model must equal info.model exactly. Because info.model was
                  // upper-cased during parsing, this match is case-sensitive against that
                  // upper-case text.
                  if (CID.IED[0].GetModel() != info.model)
                  {
                    CentralConsoleAndErrorManager.AddErrorCLIMode(UITextLookupConverter.Traduccion("ModelValidationError"), CentralConsoleAndErrorManager.ErrorType.Error);
                    error = true;
                  }
                }
              }
            }
          }
          else
          {
            error = true;
          }
        }
        else
        {
          error = true;
        }
      }
      catch (Exception ex)
      {
        // Exceptions from unpacking, validation or loading are reported by their message and then
        // treated as a format error, so the generic code is also added.
        CentralConsoleAndErrorManager.AddErrorCLIMode(ex.Message, CentralConsoleAndErrorManager.ErrorType.Error);
        error = true;
      }

      if (error == true)
      {
        // Maps the file type to its own error code. A CID maps to the binary-file code, not to a
        // CID code.
        if (info.fileType == "DPF")
        {
          errorCode = Constants.INVALIDDPF;
        }
        if (info.fileType == "LRBAC")
        {
          errorCode = Constants.INVALIDLRBAC;
        }
        if (info.fileType == "ST")
        {
          errorCode = Constants.INVALIDFILESET;
        }
        if (info.fileType == "CID")
        {
          errorCode = Constants.INVALIDBINFILE;
        }
        if(info.fileType == "TCF")
        {
          errorCode = Constants.INVALIDTCF;
        }
        if (showError == true)
        {
          CentralConsoleAndErrorManager.AddErrorCLIMode("[" + errorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]), CentralConsoleAndErrorManager.ErrorType.Error);
        }
        info.returnCode = errorCode;
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Checks the CHECKSET inputs in order: file name given, file exists, model given. The first
    /// failure sets the return code, adds a message and stops.
    /// </summary>
    private bool CheckFileSet(CLIModeInfo info)
    {
      if (String.IsNullOrEmpty(info.fileFullName))
      {
        CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-FileName)", CentralConsoleAndErrorManager.ErrorType.Error);
        info.returnCode = Constants.MISSING_INPUTPARAM;
        return false;
      }
      if (!File.Exists(info.fileFullName))
      {
        info.returnCode = Constants.FILE_UNREACHABLE_NOTFOUND;
        CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FILE_UNREACHABLE_NOTFOUND.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FILE_UNREACHABLE_NOTFOUND]) + " (-FileName)", CentralConsoleAndErrorManager.ErrorType.Error);
        return false;
      }
      if (String.IsNullOrEmpty(info.model))
      {
        info.returnCode = Constants.MISSING_INPUTPARAM;
        CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MISSING_INPUTPARAM.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MISSING_INPUTPARAM]) + " (-model)", CentralConsoleAndErrorManager.ErrorType.Error);
        return false;
      }
      return true;        
    }

    /// <summary>
    /// Copies the final CLI log to the -rt destination. A message is added in every case, with code
    /// 0 on success, and the code is left in info.returnCode for finalization.
    /// </summary>
    private void GetICTLogFile(CLIModeInfo info)
    {
      int errorCode = 0;
      CentralConsoleAndErrorManager.ErrorType errorType = CentralConsoleAndErrorManager.ErrorType.Error;

      try
      {
        // A destination that is an existing directory is rejected before any permission check.
        if (Directory.Exists(info.fileFullName))
        {
          errorCode = Constants.INVALID_DESTFILE;
        }
        else
        {
          errorCode = CYMEMEX_Path.HasWritePermissionFileOnDirectory(info.fileFullName);

          if (errorCode == 0)
          {
            if (File.Exists(GlobalVariables.LogErrorCLIModeFinal))
            {
              // Overwrites an existing destination file. On success the message is logged as a
              // summary, not as an error.
              File.Copy(GlobalVariables.LogErrorCLIModeFinal, info.fileFullName, true);
              errorType = CentralConsoleAndErrorManager.ErrorType.Resumen;
            }
            else
            {
              errorCode = Constants.FILE_UNREACHABLE_NOTFOUND;
            }
          }

        }

      }
      catch (Exception ex)
      {
        // Any exception during the check or the copy is reported as a failure to write the
        // destination. Its message is logged first.
        errorCode = Constants.UNABLEWRITE_DESTFILE;
        CentralConsoleAndErrorManager.AddErrorCLIMode(ex.Message, CentralConsoleAndErrorManager.ErrorType.Resumen);
      }


      // This always runs, so Constants.ErrorCodes must have an entry for 0 as well as for each
      // failure code.
      CentralConsoleAndErrorManager.AddErrorCLIMode("[" + errorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]), errorType);

      info.returnCode = errorCode;

    }

    /// <summary>
    /// Runs the checked command. Local commands finish here through App.FinalizeCLIMode.
    /// Communication commands, and TCF operations that return true, instead leave finalization to
    /// whatever later raises FinCLIModeEvent.
    /// </summary>
    private void ProcessParameters(CLIModeInfo info)
    {
      bool finishCLI = true;
      string model = string.Empty;
      bool error = false;
      if (info.commandType == "GETS" || info.commandType == "GETFILES" || info.commandType == "SETFILES")
      {
        if (!String.IsNullOrEmpty(info.model))
        {
          // Maps the model name to a configuration file. An empty result means the model is
          // unknown, reported as MODEL_NOTDATABASE.
          model = ProfilesFunctions.GetIDFFile(info.model);
          if (!String.IsNullOrEmpty(model))
          {
            IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // The subscription is made before the configuration is opened and the work is
            // published, so a FinCLIModeEvent raised while the command runs already reaches
            // App.FinalizeCLIMode.
            eventAggregator.GetEvent<FinCLIModeEvent>().Subscribe(App.FinalizeCLIMode);

            SolutionFunctions.OpenConf(model);

            // Only the first IED of the loaded configuration is checked, and it must be present
            // for the command to continue.
            if (DataSource.ICF != null && DataSource.ICF.IEDs != null && DataSource.ICF.IEDs[0] != null)
            {
              if (ExtMthdsICF.DynamicModel(DataSource.ICF.IEDs[0]))
              {
                // Only models that pass ExtMthdsICF.DynamicModel are handed to the communication
                // side. The full CLIModeInfo goes with the event, and local finalization is
                // skipped.
                finishCLI = false;
                eventAggregator.GetEvent<CommsManagerCLIModeEvent>().Publish(info);
              }
              else
              {
                info.returnCode = Constants.INVALIDPARAMETERS;
                CentralConsoleAndErrorManager.AddErrorCLIMode(UITextLookupConverter.Traduccion("trl:UnHandledIEDType") + ":" + info.model, CentralConsoleAndErrorManager.ErrorType.Error);
                CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.INVALIDPARAMETERS.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDPARAMETERS]), CentralConsoleAndErrorManager.ErrorType.Error);
              }
            }
            else
            {
              info.returnCode = Constants.MODEL_NOTDATABASE;
              CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MODEL_NOTDATABASE.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MODEL_NOTDATABASE]), CentralConsoleAndErrorManager.ErrorType.Error);
            }
          }
          else
          {
            info.returnCode = Constants.MODEL_NOTDATABASE;
            CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.MODEL_NOTDATABASE.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.MODEL_NOTDATABASE]), CentralConsoleAndErrorManager.ErrorType.Error);
          }
        }
      }
      else
      {
        if (info.commandType == "CID2ICF")
        {
          // The conversion's outcome is not checked here, so finalization runs with whatever
          // return code info already holds.
          SolutionFunctions.ExtractCIDAndSave2ICF(info.inputFullName, info.fileFullName);
        }

        if (info.commandType == "CREATETCF" || info.commandType == "UPDATETCF")
        {
          IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
          eventAggregator.GetEvent<FinCLIModeEvent>().Subscribe(App.FinalizeCLIMode);
          
          if (info.commandType == "CREATETCF")
          {
            // The boolean result goes into error. A false result sets the return code and leaves
            // finishCLI true, so finalization runs at once. A true result leaves finalization to
            // the FinCLIModeEvent subscription.
            error = TCFFunctions.CreateTCF(info.TCF.TCFDestFile, info.TCF.SCDFile, info.TCF.IEDName, info.TCF.BinFile, info.TCF.SEFile, info.TCF.DPFile,false);

            if (!error)
            {
              info.returnCode = Constants.UNABLEDTOCREATETCF;
            }

          }
          
          if (info.commandType == "UPDATETCF")
          {
            // Follows the same rule as CREATETCF. It takes the existing TCF from -tf and writes to
            // the -rt destination.
            error = TCFFunctions.UpdateTCF(info.TCF.TCFFile, info.TCF.SCDFile, info.TCF.IEDName, info.TCF.SEFile, info.TCF.DPFile, info.TCF.TCFDestFile, false);

            if (!error)
            {
              info.returnCode = Constants.UNABLEDTOUPDATETCF;
            }
          }
          
          finishCLI = !error;
        }

        if(info.commandType == "CHECKSET")
        {
          // The fileset is first checked against its schema. Data checks, which need the -config
          // value and the model, run only when that schema check passes.
          bool isValidSetaXsd = TCFFunctions.checkValid(info.fileFullName, Constants.FileSetSchemaPath, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.INVALIDFILESET]));
          int errorCode = 0;
          if(isValidSetaXsd)
          {
            // IsValidDataFileSet sets errorCode through its ref parameter. The success summary is
            // added only when it returns true, but the code is copied to returnCode either way.
            if (fileSet.IsValidDataFileSet(info.fileFullName, info.config, info.model, ref errorCode) == true)
            {
              CentralConsoleAndErrorManager.AddErrorCLIMode("[" + (0).ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[0]), CentralConsoleAndErrorManager.ErrorType.Resumen);
            }
             
            info.returnCode = errorCode;
            
          }
          else
          {
            info.returnCode = Constants.INVALIDFILESET;
          }
        }
        if(info.commandType == "GETICTLOGFILE")
        {
          GetICTLogFile(info);
        }

      }

      // Runs for every local command and for communication failures. Only communication hand-off
      // and successful TCF operations skip it.
      if (finishCLI == true)
      {
        App.FinalizeCLIMode(info.returnCode);
      }
    }

    /// <summary>
    /// Rebuilds the tokens from the raw process command line when a token contains a double quote.
    /// Index 0, the executable path, is skipped. Empty tokens from repeated spaces are dropped.
    /// Quote characters are removed from what remains. For example, prog -u "a b" gives the tokens
    /// -u and a b.
    /// </summary>
    private string[] ParseArgumentsWithQuot(string[] argsComandLine)
    {
      int index = Array.FindIndex(argsComandLine, s => s.Contains("\""));

      if (index >= 0)
      {
        List<string> args = new List<string>();
        string commandLine = System.Environment.CommandLine;
        var argsParsed = ParseArguments(commandLine);
        for (int i = 1; i < argsParsed.Length; i++)
        {
          if (!String.IsNullOrEmpty(argsParsed[i]))
          {
            args.Add(argsParsed[i].Replace("\"", string.Empty));
          }
        }

        return args.ToArray<string>();
      }
      else
      {
        return argsComandLine;
      }
    }

    /// <summary>
    /// Splits on spaces that are outside double quotes by turning those spaces into newlines and
    /// then splitting on newlines. Only the space character separates tokens, and the quotes stay
    /// in the result for the caller to strip. For example, -u "a b" gives -u and "a b".
    /// </summary>
    private string[] ParseArguments(string commandLine)
    {
      char[] parmChars = commandLine.ToCharArray();
      bool inQuote = false;
      for (int index = 0; index < parmChars.Length; index++)
      {
        if (parmChars[index] == '"')
          inQuote = !inQuote;
        if (!inQuote && parmChars[index] == ' ')
          parmChars[index] = '\n';
      }
      return (new string(parmChars)).Split('\n');
    }
  }
}

/*
 * Holds the fixed tables for command-line mode: an enum naming the kinds of argument, and a map
 * from each command name to the flags it accepts.
 */
using System.Collections.Generic;

namespace ConfigTool
{
    public struct Consts
    {
        public enum typeCLIModeArg
        {
            /// <summary>
            /// Only typeApp is set explicitly; the rest count up from it, so typeCommand is 7 and
            /// other, the last, is 20.
            /// </summary>
            typeApp = 0, typeUserName, typePassWord, typeIpAddress, typeNPort, typeIEDName, typeModel, typeCommand, typeFile, typeDestFolder, typeFileName, typeResultFile, typeVar, typeSCD, typeDP, typeRT, typeBINFile, typeSEFile, typeTCFFile, typeCONFIG, other
        }
        /// <summary>
        /// Keys use the default case-sensitive comparer, so commands must be looked up in upper
        /// case; CID2ICF is the only entry without -R.
        /// </summary>
        public static Dictionary<string, string[]> CliCommands = new Dictionary<string, string[]>()
        {
            {"CREATETCF", new string[]{"-APP","-CMD","-IED","-SD","-BN","-SE","-DP","-RT","-R"}},
            {"UPDATETCF", new string[]{"-APP","-CMD","-IED","-SD","-SE","-DP","-TF","-RT","-R"}},
            {"SETFILES", new string[]{"-APP","-CMD","-U","-PSW","-IP","-NPORT","-MODEL","-FILETYPE","-FILENAME","-R"}},
            {"GETFILES", new string[]{"-APP","-CMD","-U","-PSW","-IP","-NPORT","-MODEL","-FILETYPE","-DESTFOLDER","-RT","-R"}},
            {"GETS",     new string[]{"-APP","-CMD","-U","-PSW","-IP","-NPORT","-MODEL","-VAR","-R"}},
            {"CID2ICF", new string[]{"-APP","-CMD","-BN","-FILENAME"}},
            {"CHECKSET", new string[]{"-APP","-MODEL","-CMD","-FILENAME","-CONFIG","-R"}},
            {"GETICTLOGFILE", new string[] {"-APP", "-CMD", "-FILENAME", "-R" } }
        };
    }
}

/*
 * Wraps one client connection and one open project in the K5DB library. The constructor opens
 * them, and Dispose or the finalizer closes them. Each instance call passes both handles, and most
 * operations count a zero status from the library as success. A private helper collects every
 * group's variable handles into a map, and the locking, read-only listing and property-setting
 * methods walk that map. GetVarTypes fills type handles that are shared by all instances and that
 * callers pass to AddVariable.
 */
using K5;
using K5DB;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using CYMEMEXHookHandler;

namespace HookHandlerAssembly
{
    public class K5DBClient : IDisposable
    {
        /// <summary>
        /// Client handle from Connection.Connect; every library call in the class passes it
        /// together with hProject.
        /// </summary>
        private uint hClient;
        private uint hProject;
        /// <summary>
        /// Status of the last export or import call, compared with 0 to decide success.
        /// </summary>
        private uint result;
        /// <summary>
        /// These are static, so GetVarTypes on any instance overwrites them for all instances; they
        /// stay 0 until it runs.
        /// </summary>
        public static uint VarTypeBool;
        public static uint VarTypeInt;
        public static uint VarTypeReal;
        /// <summary>
        /// Kept because ImportGroupVariables works from the project path rather than the open
        /// handles.
        /// </summary>
        private string projectPath;
        public K5DBClient(string ProjectPath)
        {
            projectPath = ProjectPath;
            hClient = Connection.Connect(IntPtr.Zero, 0U, 0U, 0U, "CYMEMEXHook");
            hProject = Projects.OpenProject(hClient, ProjectPath);
        }
        public void GetVarTypes()
        {
            VarTypeBool = DataTypes.FindType(hClient, hProject, "BOOL");
            VarTypeInt = DataTypes.FindType(hClient, hProject, "DINT");
            VarTypeReal = DataTypes.FindType(hClient, hProject, "REAL");
        }

        public bool ExportProgram(string ProgramName, string ExportedFilePath)
        {
            uint handleProgram = Programs.K5DB_FindProgram(hClient, hProject, ProgramName);
            result = Programs.K5DB_ExportProgram(hClient, hProject, handleProgram, ExportedFilePath);
            return result == 0U;
        }

        public bool ImportProgram(string ImportedFilePath, string NewProgramName)
        {
            result = Programs.K5DB_ImportProgram(hClient, hProject, ImportedFilePath, NewProgramName);
            return result == 0U;
        }
        public bool ImportGroupVariables(string ImportFilePath, string GroupName)
        {
            // Passes the project path, group name, source file and a fixed log file name, with the
            // two trailing arguments fixed at 1 and 0.
            result = K5Cmp.K5CmpImportVariables(projectPath, GroupName, ImportFilePath, "ziverror.log", 1U, 0U);
            return result == 0U;
        }

        public uint AddVariable(string VarGroup, string VarName, uint VarType, string VarTag, string VarUserGroup, uint dwFlags, bool Lock)
        {
            uint handleGroup = Groups.FindGroup(hClient, hProject, VarGroup);
            // The comment takes VarTag and property 256 takes VarUserGroup; both are set on the
            // new handle before the optional lock.
            uint newVarHandle = Variables.CreateVar(hClient, hProject, handleGroup, -1, VarType, 0U, 0U, dwFlags, VarName);
            Comments.SetComment(hClient, hProject, newVarHandle, 1U, VarTag);
            Properties.SetProperty(hClient, hProject, newVarHandle, 256U, VarUserGroup);
            if (Lock)
            {
                Variables.LockVar(hClient, hProject, handleGroup, newVarHandle);
            }
            return newVarHandle;
        }

        /// <summary>
        /// Same steps as the other overload, plus property 4096 set from EMBEBED.
        /// </summary>
        public uint AddVariable(string VarGroup, string VarName, uint VarType, string VarTag, string VarUserGroup, uint dwFlags, bool Lock, string EMBEBED)
        {
            uint handleGroup = Groups.FindGroup(hClient, hProject, VarGroup);
            uint newVarHandle = Variables.CreateVar(hClient, hProject, handleGroup, -1, VarType, 0U, 0U, dwFlags, VarName);
            Comments.SetComment(hClient, hProject, newVarHandle, 1U, VarTag);
            Properties.SetProperty(hClient, hProject, newVarHandle, 256U, VarUserGroup);
            Properties.SetProperty(hClient, hProject, newVarHandle, 4096U, EMBEBED);
            if (Lock)
            {
                Variables.LockVar(hClient, hProject, handleGroup, newVarHandle);
            }
            return newVarHandle;
        }
        public void LockAllVariablesAndGroups()
        {
            // Each group is locked before the variables it holds.
            Dictionary<uint, uint[]> varListByGroup = GetGroupsAndVariables();
            foreach (uint groupHandle in varListByGroup.Keys)
            {
                Groups.LockGroup(hClient, hProject, groupHandle);
                uint[] vars = varListByGroup[groupHandle];
                foreach (uint varHandle in vars)
                {
                    Variables.LockVar(hClient, hProject, groupHandle, varHandle);
                }
            }
        }
        public void LockGlobalVariablesAndGroup()
        {
            // Only the group named (Global) is handled, and it goes through LockGroupEx instead of
            // LockGroup.
            uint handleGroup = Groups.FindGroup(hClient, hProject, "(Global)");
            Groups.LockGroupEx(hClient, hProject, handleGroup);
        }
        /// <summary>
        /// This is an iterator, so the map is built when enumeration starts, not at the call; a
        /// variable counts as read-only only when its writeable property equals the exact string
        /// false.
        /// </summary>
        public IEnumerable<string> GetReadOnlyVarDescList()
        {
            Dictionary<uint, uint[]> dict = GetGroupsAndVariables();

            foreach (uint groupHandle in dict.Keys)
            {
                foreach (uint varHandle in dict[groupHandle])
                {
                    if (Properties.GetProperty(hClient, hProject, varHandle, MainProgram.WriteableProperty) == "false")
                    {
                        yield return Variables.GetVarDesc(hClient, hProject, groupHandle, varHandle);
                    }
                }
            }
        }
        /// <summary>
        /// Groups are searched in map order and the first nonzero handle wins, so the SetProperty
        /// status for that variable decides the result; false also means that no group has the
        /// name.
        /// </summary>
        public bool SetVarProperty(string varName, uint property, string newValue)
        {
            foreach (uint groupHandle in GetGroupsAndVariables().Keys)
            {
                uint varHandle = Variables.FindVarInGroup(hClient, hProject, groupHandle, varName);
                if (varHandle != 0)
                {
                    return Properties.SetProperty(this.hClient, this.hProject, varHandle, property, newValue) == 0;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns an empty map when the project has no groups; otherwise GetGroups fills the
        /// pre-sized array, and a repeated group handle would make Add throw.
        /// </summary>
        private Dictionary<uint, uint[]> GetGroupsAndVariables()
        {
            // Get All Variable groups
            Dictionary<uint, uint[]> VarsByGroups = new Dictionary<uint, uint[]>();
            uint groupNb = Groups.GetNbGroup(hClient, hProject);
            uint[] groupHandles = new uint[(int)groupNb];
            if (groupNb > 0)
            {
                Groups.GetGroups(hClient, hProject, groupHandles);

                for (int i = 0; i < groupNb; i++)
                {
                    VarsByGroups.Add(groupHandles[i], GetVarsOfGroup(groupHandles[i]));
                }
            }
            return VarsByGroups;
        }

        /// <summary>
        /// GetVars fills an array sized from GetNbVar, so a group with zero variables yields an
        /// empty array.
        /// </summary>
        private uint[] GetVarsOfGroup(uint groupHandle)
        {
            uint varNb = Variables.GetNbVar(hClient, hProject, groupHandle);
            uint[] varHandles = new uint[(int)varNb];
            Variables.GetVars(hClient, hProject, groupHandle, varHandles);
            return varHandles;
        }
        /// <summary>
        /// Closes the project before disconnecting the client that opened it, then suppresses the
        /// finalizer so the finalizer does not close them again.
        /// </summary>
        public void Dispose()
        {
            Projects.CloseProject(hClient, hProject);
            Connection.Disconnect(hClient);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs Dispose only for objects that were never disposed explicitly.
        /// </summary>
        ~K5DBClient()
        {
            Dispose();
        }
    }
}

// Stand-in for the logic workbench's project-database API (K5DB; the workbench is a host program): types, programs, variable groups, variables, comments and properties of the in-memory project.
using System;
using System.IO;
using System.Linq;

namespace K5DB
{
    public static class DataTypes
    {
        /// <summary>
        /// Handle of a data type by name (any case); 0 when the project has no such type.
        /// </summary>
        public static uint FindType(uint hClient, uint hProject, string typeName)
        {
            ProjectDatabase database = ProjectDatabase.Get(hClient, hProject);
            return database != null && typeName != null && database.Types.TryGetValue(typeName, out uint hType) ? hType : 0;
        }
    }

    /// <summary>
    /// Programs are kept as the exchange files they were imported from, and exported as the same bytes.
    /// </summary>
    public static class Programs
    {
        public static uint K5DB_FindProgram(uint hClient, uint hProject, string programName) =>
            ProjectDatabase.Get(hClient, hProject)?.Programs.Find(p => string.Equals(p.Name, programName, StringComparison.OrdinalIgnoreCase))?.Handle ?? 0;

        public static uint K5DB_ExportProgram(uint hClient, uint hProject, uint hProgram, string exportedFilePath)
        {
            ProjectDatabase.Program program = ProjectDatabase.Get(hClient, hProject)?.Programs.Find(p => p.Handle == hProgram);
            if (program == null)
                return ProjectDatabase.Error;
            try
            {
                File.WriteAllBytes(exportedFilePath, program.Source);
                return ProjectDatabase.Ok;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return ProjectDatabase.Error;
            }
        }

        /// <summary>
        /// Adds a program named newProgramName from an exchange file; fails when the file can't be read or the name is taken.
        /// </summary>
        public static uint K5DB_ImportProgram(uint hClient, uint hProject, string importedFilePath, string newProgramName)
        {
            ProjectDatabase database = ProjectDatabase.Get(hClient, hProject);
            if (database == null || string.IsNullOrEmpty(newProgramName) || K5DB_FindProgram(hClient, hProject, newProgramName) != 0)
                return ProjectDatabase.Error;
            try
            {
                database.Programs.Add(new ProjectDatabase.Program { Handle = ProjectDatabase.NewHandle(), Name = newProgramName, Source = File.ReadAllBytes(importedFilePath) });
                return ProjectDatabase.Ok;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return ProjectDatabase.Error;
            }
        }
    }

    public static class Groups
    {
        public static uint FindGroup(uint hClient, uint hProject, string groupName) =>
            ProjectDatabase.Get(hClient, hProject)?.Groups.Find(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase))?.Handle ?? 0;

        public static uint GetNbGroup(uint hClient, uint hProject) => (uint)(ProjectDatabase.Get(hClient, hProject)?.Groups.Count ?? 0);

        /// <summary>
        /// Fills groupHandles with the group handles in order, as many as it holds.
        /// </summary>
        public static uint GetGroups(uint hClient, uint hProject, uint[] groupHandles)
        {
            ProjectDatabase database = ProjectDatabase.Get(hClient, hProject);
            if (database == null || groupHandles == null)
                return ProjectDatabase.Error;
            for (int i = 0; i < Math.Min(groupHandles.Length, database.Groups.Count); i++)
                groupHandles[i] = database.Groups[i].Handle;
            return ProjectDatabase.Ok;
        }

        public static uint LockGroup(uint hClient, uint hProject, uint hGroup)
        {
            ProjectDatabase.Group group = ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup);
            if (group == null)
                return ProjectDatabase.Error;
            group.Locked = true;
            return ProjectDatabase.Ok;
        }

        /// <summary>
        /// Locks the group and every variable in it.
        /// </summary>
        public static uint LockGroupEx(uint hClient, uint hProject, uint hGroup)
        {
            ProjectDatabase.Group group = ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup);
            if (group == null)
                return ProjectDatabase.Error;
            group.Locked = true;
            group.Variables.ForEach(v => v.Locked = true);
            return ProjectDatabase.Ok;
        }
    }

    public static class Variables
    {
        /// <summary>
        /// Adds a variable to a group at position (-1: at the end). Returns its handle; 0 when the group or type is unknown,
        /// or the name is empty or already in the group.
        /// </summary>
        public static uint CreateVar(uint hClient, uint hProject, uint hGroup, int position, uint hType, uint dimension, uint stringLength, uint flags, string varName)
        {
            ProjectDatabase database = ProjectDatabase.Get(hClient, hProject);
            ProjectDatabase.Group group = database?.FindGroup(hGroup);
            if (group == null || !database.Types.ContainsValue(hType) || string.IsNullOrEmpty(varName) || FindVarInGroup(hClient, hProject, hGroup, varName) != 0)
                return 0;
            ProjectDatabase.Variable variable = new ProjectDatabase.Variable
            {
                Handle = ProjectDatabase.NewHandle(), Name = varName, Type = hType, Dimension = dimension, StringLength = stringLength, Flags = flags
            };
            group.Variables.Insert(position < 0 || position > group.Variables.Count ? group.Variables.Count : position, variable);
            return variable.Handle;
        }

        public static uint LockVar(uint hClient, uint hProject, uint hGroup, uint hVar)
        {
            ProjectDatabase.Variable variable = ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup)?.Variables.Find(v => v.Handle == hVar);
            if (variable == null)
                return ProjectDatabase.Error;
            variable.Locked = true;
            return ProjectDatabase.Ok;
        }

        public static uint GetNbVar(uint hClient, uint hProject, uint hGroup) =>
            (uint)(ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup)?.Variables.Count ?? 0);

        /// <summary>
        /// Fills varHandles with the group's variable handles in order, as many as it holds.
        /// </summary>
        public static uint GetVars(uint hClient, uint hProject, uint hGroup, uint[] varHandles)
        {
            ProjectDatabase.Group group = ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup);
            if (group == null || varHandles == null)
                return ProjectDatabase.Error;
            for (int i = 0; i < Math.Min(varHandles.Length, group.Variables.Count); i++)
                varHandles[i] = group.Variables[i].Handle;
            return ProjectDatabase.Ok;
        }

        /// <summary>
        /// The variable's name, which identifies it in the project; "" when the handles name no variable.
        /// </summary>
        public static string GetVarDesc(uint hClient, uint hProject, uint hGroup, uint hVar) =>
            ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup)?.Variables.Find(v => v.Handle == hVar)?.Name ?? string.Empty;

        public static uint FindVarInGroup(uint hClient, uint hProject, uint hGroup, string varName) =>
            ProjectDatabase.Get(hClient, hProject)?.FindGroup(hGroup)?.Variables.Find(v => string.Equals(v.Name, varName, StringComparison.OrdinalIgnoreCase))?.Handle ?? 0;
    }

    public static class Comments
    {
        /// <summary>
        /// Stores a text of the given kind on a group, variable or program.
        /// </summary>
        public static uint SetComment(uint hClient, uint hProject, uint hObject, uint commentKind, string text)
        {
            ProjectDatabase database = ProjectDatabase.Get(hClient, hProject);
            if (database == null || !database.HasObject(hObject))
                return ProjectDatabase.Error;
            database.Comments[(hObject, commentKind)] = text ?? string.Empty;
            return ProjectDatabase.Ok;
        }
    }

    public static class Properties
    {
        public static uint SetProperty(uint hClient, uint hProject, uint hObject, uint propertyId, string value)
        {
            ProjectDatabase database = ProjectDatabase.Get(hClient, hProject);
            if (database == null || !database.HasObject(hObject))
                return ProjectDatabase.Error;
            database.Properties[(hObject, propertyId)] = value ?? string.Empty;
            return ProjectDatabase.Ok;
        }

        /// <summary>
        /// The stored value; "" when it was never set.
        /// </summary>
        public static string GetProperty(uint hClient, uint hProject, uint hObject, uint propertyId) =>
            ProjectDatabase.Get(hClient, hProject)?.Properties.TryGetValue((hObject, propertyId), out string value) == true ? value : string.Empty;
    }
}

// Stand-in for the logic workbench's compiler API (K5; the workbench is a host program): the variable import needs the workbench compiler, which is not here.
using System;
using System.IO;

namespace K5
{
    public static class K5Cmp
    {
        /// <summary>
        /// Importing a variable exchange file into a group is the workbench compiler's work; without it the import fails
        /// with a non-zero code and the reason is written to the log file, as a failed import is reported.
        /// </summary>
        public static uint K5CmpImportVariables(string projectPath, string groupName, string importFilePath, string logFilePath, uint options, uint reserved)
        {
            try
            {
                File.AppendAllText(logFilePath, string.Format("Variables of '{0}' not imported into group '{1}' of '{2}': the workbench compiler is not installed.{3}",
                    importFilePath, groupName, projectPath, Environment.NewLine));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
            }
            return K5DB.ProjectDatabase.Error;
        }
    }
}

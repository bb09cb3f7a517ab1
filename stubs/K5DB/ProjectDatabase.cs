// Stand-in for the logic workbench's project-database API (K5DB; the workbench is a host program): the in-memory project databases, Connection and Projects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace K5DB
{
    /// <summary>
    /// One project's database, kept in memory for the life of the process: reopening the same folder gives back what
    /// was written. A new one holds the "(Global)" variable group and the IEC 61131-3 elementary types.
    /// </summary>
    internal sealed class ProjectDatabase
    {
        internal sealed class Group
        {
            internal uint Handle;
            internal string Name;
            internal bool Locked;
            internal readonly List<Variable> Variables = new List<Variable>();
        }

        internal sealed class Variable
        {
            internal uint Handle;
            internal string Name;
            internal uint Type;
            internal uint Dimension;
            internal uint StringLength;
            internal uint Flags;
            internal bool Locked;
        }

        internal sealed class Program
        {
            internal uint Handle;
            internal string Name;
            internal byte[] Source;
        }

        /// <summary>
        /// What the calls return for success; any other code is a failure.
        /// </summary>
        internal const uint Ok = 0;
        internal const uint Error = 1;

        private static readonly string[] ElementaryTypes =
            { "BOOL", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT", "BYTE", "WORD", "DWORD", "LWORD", "REAL", "LREAL", "TIME", "STRING" };

        // Concurrent, because a client's finalizer may close its project and disconnect on another thread.
        private static readonly ConcurrentDictionary<string, ProjectDatabase> ByPath = new ConcurrentDictionary<string, ProjectDatabase>(StringComparer.OrdinalIgnoreCase);
        internal static readonly ConcurrentDictionary<uint, string> Clients = new ConcurrentDictionary<uint, string>();
        /// <summary>
        /// Open project handle -> (client that opened it, database).
        /// </summary>
        internal static readonly ConcurrentDictionary<uint, (uint Client, ProjectDatabase Database)> OpenProjects = new ConcurrentDictionary<uint, (uint, ProjectDatabase)>();
        private static int lastHandle;

        internal readonly List<Group> Groups = new List<Group>();
        internal readonly List<Program> Programs = new List<Program>();
        internal readonly Dictionary<string, uint> Types = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<(uint Object, uint Kind), string> Comments = new Dictionary<(uint Object, uint Kind), string>();
        internal readonly Dictionary<(uint Object, uint Id), string> Properties = new Dictionary<(uint Object, uint Id), string>();

        private ProjectDatabase()
        {
            foreach (string type in ElementaryTypes)
                Types.Add(type, NewHandle());
            Groups.Add(new Group { Handle = NewHandle(), Name = "(Global)" });
        }

        internal static uint NewHandle() => (uint)Interlocked.Increment(ref lastHandle);

        /// <summary>
        /// The database of a project folder; null when the folder does not exist.
        /// </summary>
        internal static ProjectDatabase ForFolder(string projectPath)
        {
            if (string.IsNullOrEmpty(projectPath) || !Directory.Exists(projectPath))
                return null;
            string key = Path.GetFullPath(projectPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return ByPath.GetOrAdd(key, _ => new ProjectDatabase());
        }

        /// <summary>
        /// The database behind an open project handle, if the client is connected and opened it.
        /// </summary>
        internal static ProjectDatabase Get(uint hClient, uint hProject) =>
            Clients.ContainsKey(hClient) && OpenProjects.TryGetValue(hProject, out var open) && open.Client == hClient ? open.Database : null;

        internal Group FindGroup(uint hGroup) => Groups.Find(g => g.Handle == hGroup);

        internal bool HasObject(uint hObject) =>
            hObject != 0 && (Groups.Exists(g => g.Handle == hObject || g.Variables.Exists(v => v.Handle == hObject)) || Programs.Exists(p => p.Handle == hObject));
    }

    public static class Connection
    {
        /// <summary>
        /// Registers a client of the database; the callback window and message are kept by nobody, since nothing here
        /// notifies. Returns the client handle.
        /// </summary>
        public static uint Connect(IntPtr hwndCallback, uint callbackMessage, uint callbackData, uint flags, string clientName)
        {
            uint hClient = ProjectDatabase.NewHandle();
            ProjectDatabase.Clients[hClient] = clientName;
            return hClient;
        }

        public static uint Disconnect(uint hClient)
        {
            if (!ProjectDatabase.Clients.TryRemove(hClient, out _))
                return ProjectDatabase.Error;
            foreach (uint hProject in ProjectDatabase.OpenProjects.Where(open => open.Value.Client == hClient).Select(open => open.Key).ToList())
                ProjectDatabase.OpenProjects.TryRemove(hProject, out _);
            return ProjectDatabase.Ok;
        }
    }

    public static class Projects
    {
        /// <summary>
        /// Opens the project in a folder; 0 when the client is unknown or the folder does not exist.
        /// </summary>
        public static uint OpenProject(uint hClient, string projectPath)
        {
            ProjectDatabase database = ProjectDatabase.Clients.ContainsKey(hClient) ? ProjectDatabase.ForFolder(projectPath) : null;
            if (database == null)
                return 0;
            uint hProject = ProjectDatabase.NewHandle();
            ProjectDatabase.OpenProjects[hProject] = (hClient, database);
            return hProject;
        }

        public static uint CloseProject(uint hClient, uint hProject) =>
            ProjectDatabase.Get(hClient, hProject) != null && ProjectDatabase.OpenProjects.TryRemove(hProject, out _) ? ProjectDatabase.Ok : ProjectDatabase.Error;
    }
}

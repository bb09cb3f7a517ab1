/*
 * Declares nested helper types for the LogicBuild Prism module: a parameterless delegate, an
 * export format enum, and small structs grouping related values.
 */
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.ICFDataManager.Models;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        private delegate void DelegateVoid();

        public enum formatosExport { CPT, CID }

        /// <summary>
        /// As a struct, assigning or passing an IndexData copies both fields.
        /// </summary>
        struct IndexData
        {
            public int index;
            public string data;
        }

        struct Task
        {
            public string name;
            public int dir;
            public string fileName;
        }

        private struct originInfoStruct
        {
            public DataUnit iscParent;
            public string[] originInfo;
        }
    }
}

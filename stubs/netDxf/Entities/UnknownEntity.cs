// Stand-in for netDxf: an entity of a type this reader doesn't model, read from a file and written back group by group.
using System.Collections.Generic;
using System.Linq;

namespace netDxf.Entities
{
    internal class UnknownEntity : EntityObject
    {
        private readonly string dxfName;

        /// <param name="data">The groups after the common AcDbEntity part.</param>
        /// <param name="followers">Entities that belong to it (VERTEX and SEQEND of a POLYLINE), each its type and groups.</param>
        internal UnknownEntity(string dxfName, List<KeyValuePair<int, string>> data, List<KeyValuePair<string, List<KeyValuePair<int, string>>>> followers)
        {
            this.dxfName = dxfName;
            Data = data;
            Followers = followers;
        }

        internal List<KeyValuePair<int, string>> Data { get; }

        internal List<KeyValuePair<string, List<KeyValuePair<int, string>>>> Followers { get; }

        /// <summary>In paper space (group 67).</summary>
        internal bool InPaperSpace { get; set; }

        internal override string DxfName => dxfName;

        internal override void WriteData(DxfWriter writer)
        {
            foreach (KeyValuePair<int, string> group in Data)
                writer.Write(group.Key, group.Value);
        }

        internal override void WriteFollowers(DxfWriter writer, string handle)
        {
            foreach (KeyValuePair<string, List<KeyValuePair<int, string>>> follower in Followers)
            {
                writer.Write(0, follower.Key);
                writer.Write(5, writer.NewHandle());
                writer.Write(330, handle);
                foreach (KeyValuePair<int, string> group in follower.Value)
                    writer.Write(group.Key, group.Value);
            }
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}

// Stand-in for netDxf: a linetype (LTYPE table entry) read from a drawing, kept as its description and pattern groups.
using System.Collections.Generic;

namespace netDxf.Tables
{
    internal class Linetype
    {
        internal Linetype(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        /// <summary>Groups after the name (70 flags, 3 description, 72, 73 and the dash lengths); empty: a solid line.</summary>
        internal List<KeyValuePair<int, string>> Pattern { get; } = new List<KeyValuePair<int, string>>();
    }
}

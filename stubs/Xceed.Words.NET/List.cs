// Stand-in for Xceed DocX (Xceed.Words.NET): a bulleted list, built item by item before DocX.InsertList puts it in the body.
using System.Collections.Generic;

namespace Xceed.Words.NET
{
    public class List
    {
        internal List()
        {
        }

        /// <summary>Item texts with their indent levels, in order.</summary>
        internal List<KeyValuePair<string, int>> Items { get; } = new List<KeyValuePair<string, int>>();

        public ListItemType ListType { get; internal set; }
    }
}

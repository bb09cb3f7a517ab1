namespace LogicBuildSpace
{
    /// <summary>
    /// A pair of collections kept together: a group's reference groups and its children, saved
    /// so that their order can be put back after a sort.
    /// </summary>
    public class SavedGroupOrder<A, B>
    {
        public SavedGroupOrder(A referenceGroups, B children)
        {
            ReferenceGroups = referenceGroups;
            Children = children;
        }

        public A ReferenceGroups { get; }

        public B Children { get; }
    }
}

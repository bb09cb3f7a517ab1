namespace ConfigComparison
{
    /// <summary>
    /// Result of comparing two tree nodes in CompareTreeView: Iguales when nothing differs, DiffTexto
    /// when the texts of the node pair differ.
    /// </summary>
    public enum DiffNodos
    {
        Iguales,
        DiffTexto
    }
}

namespace LogicBuildSpace
{
    /// <summary>
    /// Trace modes of the build log, compared with LogicBuild.ModoLog (1 normal, 2 heavy).
    /// </summary>
    public enum EM_ModoTraza
    {
        /// <summary>
        /// Heavy log: every template element is traced.
        /// </summary>
        TRACE = 2
    }
}

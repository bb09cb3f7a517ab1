namespace LogicBuildSpace
{
    /// <summary>
    /// Results of a build operation, passed on as the int kind of a developer warning
    /// (LogicBuild.AñadeAListaAvisosDeveloper).
    /// </summary>
    public static class RES_OPERACION
    {
        /// <summary>
        /// The operation failed: the same value as LogicBuild's ERROR, so the export is no longer
        /// counted as clean.
        /// </summary>
        public const int OPERATION_FAIL = 2;
    }
}

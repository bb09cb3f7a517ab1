namespace Cymemex.Comon.XMLLibrary
{
    /// <summary>
    /// Kinds of the messages a build logs.
    /// </summary>
    public static class BuildLogger
    {
        /// <summary>
        /// Kind of a build message, passed on as an int. err is 2, the value LogicBuild's
        /// AñadeAListaAvisosDeveloper takes for an error (it marks the export as not clean).
        /// </summary>
        public enum TipoAccion
        {
            err = 2
        }
    }
}

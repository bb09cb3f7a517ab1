/*
 * Declares three enumerations: GlifoRect lists eight compass directions clockwise from NorOeste,
 * GlifoOrtoli lists five glyph kinds, and TipoConector distinguishes Origen from Destino.
 */
namespace CYMEMEX.DrameNia.Editor
{
    public enum GlifoRect
    {
        NorOeste,
        Norte,
        NorEste,
        Este,
        SurEste,
        Sur,
        SurOeste,
        Oeste
    }
    public enum GlifoOrtoli
    {
        Inicial,
        Final,
        Esquina,
        /// <summary>
        /// Cursor ns/ew (Vertical)
        /// </summary>
        Vertical,
        /// <summary>
        /// Cursor we-resize (Horizontal)
        /// </summary>
        Horizontal
    }

    public enum TipoConector 
    {
        Origen,
        Destino
    }
}

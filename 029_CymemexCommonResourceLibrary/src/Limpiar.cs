/// <summary>
/// Defines how a text value is cleaned of spaces and quotes.
/// </summary>
public enum limpiar
{
    /// <summary>
    /// Each member widens what is removed; reordering shifts their numeric values.
    /// </summary>
    nada,
    blancos,
    blancos_y_comillas,
    blancos_comillas_y_blancos
}

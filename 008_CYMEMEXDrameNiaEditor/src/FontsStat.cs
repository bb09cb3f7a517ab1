namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The font state of a block of pages; the block keeps one from its creation.
    /// </summary>
    public class FontsStat
    {
    }
}

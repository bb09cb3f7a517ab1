namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// Both properties start null, and nothing here requires either to be set.
    /// </summary>
    public class DataModified
    {
        public object ICFElement { get; set; }
        public object selectElement { get; set; } //Se recibió en el método ICFDataChanged
    }
}

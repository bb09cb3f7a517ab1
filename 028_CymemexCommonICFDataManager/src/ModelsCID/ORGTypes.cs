namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// The two ORG (object reference setting) data objects whose setSrcRef value points at a logical device:
    /// GoCBRef holds a GOOSE control block reference ("LD/LLN0.gcb"), GrRef a logical device reference.
    /// </summary>
    public enum ORGTypes
    {
        GoCBRef,
        GrRef
    }
}

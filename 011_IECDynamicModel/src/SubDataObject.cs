using System;

namespace IECDynamicModel
{
    /// <summary>
    /// A data object nested in a CDC (NSD SubDataObject element), typed by the name of another CDC
    /// in its type attribute.
    /// </summary>
    [Serializable]
    public class SubDataObject : DataBaseExtended
    {
    }
}

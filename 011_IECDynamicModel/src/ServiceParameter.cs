using System;

namespace IECDynamicModel
{
    /// <summary>
    /// A service parameter of a CDC (NSD ServiceParameter element), such as the type of the
    /// control value of a controllable CDC.
    /// </summary>
    [Serializable]
    public class ServiceParameter : DataBase
    {
    }
}

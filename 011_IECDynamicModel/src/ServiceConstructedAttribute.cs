using System;

namespace IECDynamicModel
{
    /// <summary>
    /// A constructed attribute declared by a service namespace (SNSD ServiceConstructedAttribute
    /// element); DA types built from it carry the service's protocol namespace.
    /// </summary>
    [Serializable]
    public class ServiceConstructedAttribute : ConstructedAttribute
    {
    }
}

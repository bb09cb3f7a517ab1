using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Models;

namespace Cymemex.Common.ICFDataManager.Interfaces
{
    public interface IDataType
    {
        IEnumerable<IDataType> AllowedTypes { get; }
        DataUnit StereotypeModel { get; }

        /// <summary>
        /// Stereotype names the type this unit is modelled on, the same name the "stereotype" XML
        /// attribute carries.
        /// </summary>
        string Stereotype { get; }

        /// <summary>
        /// The stereotype names from the base type down to this one, as the "::" separated
        /// stereotype text gives them.
        /// </summary>
        string[] StereotypeChain { get; }

        string Userdata { get; }

        string RelatedElement { get; }
        string GenDesc { get; }
    }
}

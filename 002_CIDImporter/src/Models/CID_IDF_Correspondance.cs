using System.Collections.Generic;

namespace CIDImporter.Models
{
    /// <summary>
    /// Names that one setting carries in the CID and in the ICF.
    /// </summary>
    public static class CID_IDF_Correspondance
    {
        /// <summary>
        /// ICF attribute name -> type of the P element in the ConnectedAP's Address of the CID. "DirIP" lives in the
        /// IED list item, the others in the Communications group of the IED's 61850 reference group.
        /// </summary>
        public static readonly Dictionary<string, string> CommsAttribs = new Dictionary<string, string>
        {
            { "DirIP", "IP" },
            { "Subnet", "IP-SUBNET" },
            { "Gateway", "IP-GATEWAY" },
            { "osi_tsel", "OSI-TSEL" },
            { "osi_ssel", "OSI-SSEL" },
            { "osi_psel", "OSI-PSEL" }
        };
    }
}

/*
 * Wraps a list of AcronymVal entries, each serialized as a repeated AcronymVal element; the
 * constructor starts the list empty, not null.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Acronyms
    {
        public Acronyms()
        {
            AcronymVals = new List<AcronymVal>();
        }

        [XmlElement("AcronymVal")]
        public List<AcronymVal> AcronymVals { get; set; }
    }
}

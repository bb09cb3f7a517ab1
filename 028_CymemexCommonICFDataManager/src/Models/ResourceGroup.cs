/*
 * One resource group holding Attrib entries and nested RsGroup entries, both started empty and
 * bound to XML elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using Cymemex.Common.Infrastructure.ExtensionMethods;


namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class ResourceGroup: DataUnit
        {
        public ResourceGroup()
            {
            this.Attributes = new List<Attrib>();
            this.Groups = new ObservableCollection<RsGroup>();
            }
        #region Properties
        [XmlElement("Attrib")]
            public List<Attrib> Attributes { get; set; }

        [XmlElement("RsGroup")]
            public ObservableCollection<RsGroup> Groups { get; set; }

        #region Children
        // is the list of all the property elements
        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                // Cached on first read, with RsGroup entries first and then attributes, joined
                // with ConcatWNulls. Later edits to either list are not reflected.
                if (this.children == null)
                    {
                    this.children = new ObservableCollection<DataUnit>(
                        this.Groups.Cast<DataUnit>()
                            .ConcatWNulls(this.Attributes));
                    }
                return children;
                }
            }
        #endregion
        #endregion

        }
    }

/*
 * Recursive grid-feature tree in which each node holds Item entries and nested
 * HierarchyGridFeatures nodes, both bound to XML elements.
 */
using System;
using System.Linq;


using System.Collections.ObjectModel;

using System.Xml;


using System.Xml.Serialization;

using Cymemex.Common.Infrastructure.ExtensionMethods;




namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class HierarchyGridFeatures : DataUnit
        {
        #region Properties
        [XmlElement("Item")]
        public ObservableCollection<Item> Items { get; set; }

        [XmlElement("HierarchyGridFeatures")]
        public ObservableCollection<HierarchyGridFeatures> GridGroups { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                // Cached on first read, with nested groups first and then items, joined with
                // ConcatWNulls. No constructor initializes either collection, so they come from
                // deserialization or the caller.
                if (children == null)
                    {
                    children = new ObservableCollection<DataUnit>(
                        this.GridGroups.Cast<DataUnit>().ConcatWNulls(this.Items)
                        );
                    }
                return children;
                }
            }
      
        #endregion
         }
    }

/*
 * Reference-tree models. References holds top-level ReferenceGroup entries, and each
 * ReferenceGroup nests further reference groups, a Features block, resource groups, data groups
 * and Attrib entries, so the tree can reach any depth. Constructors start every collection empty.
 * Each getAllChildren builds its list once and caches it in the inherited children field, so later
 * changes to the collections are not reflected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class References : DataUnit
        {

        /// <summary>
        /// Starting empty means an element with no ReferenceGroup children still yields an empty
        /// child list.
        /// </summary>
        public References()
            {
            this.ReferenceGroups = new System.Collections.ObjectModel.ObservableCollection<ReferenceGroup>();
            }
        #region Properties
        [XmlElement("ReferenceGroup")]
        public ObservableCollection<ReferenceGroup> ReferenceGroups { get; set; }

        // is the list of all the property elements
        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                if (children == null)
                    {
                    children = new ObservableCollection<DataUnit>(this.ReferenceGroups.Cast<DataUnit>());
                    }
                return children;
                }
            }
      
        #endregion
      }


    [Serializable]
    public class ReferenceGroup : DataUnit
        {
        /// <summary>
        /// All four collections start empty; Features has no default and stays null unless the XML
        /// or a caller supplies it.
        /// </summary>
        public ReferenceGroup()
            {
            this.Attributes = new System.Collections.ObjectModel.ObservableCollection<Attrib>();
            this.DataGroups = new System.Collections.ObjectModel.ObservableCollection<DataGroup>();
            this.ReferenceGroups = new System.Collections.ObjectModel.ObservableCollection<ReferenceGroup>();
            this.ResourceGroups = new System.Collections.ObjectModel.ObservableCollection<ResourceGroup>();
            }

        [XmlElement("Attrib")]
        public ObservableCollection<Attrib> Attributes { get; set; }

        [XmlElement("Features")]
        public Features Features { get; set; }

        [XmlElement("DataGroup")]
        public ObservableCollection<DataGroup> DataGroups { get; set; }

        [XmlElement("ReferenceGroup")]
        public ObservableCollection<ReferenceGroup> ReferenceGroups { get; set; }

        [XmlElement("ResourceGroup")]
        public ObservableCollection<ResourceGroup> ResourceGroups { get; set; }

        #region Children
        // is the list of all the property elements
        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                if(children == null)
                    {
                    // Child order is nested reference groups, then Features as a single entry,
                    // then resource groups, data groups and attributes, joined by ConcatSingle and
                    // ConcatWNulls.
                    children = new ObservableCollection<DataUnit>(
                        ReferenceGroups.Cast<DataUnit>()
                        .ConcatSingle<DataUnit>(this.Features)
                        .ConcatWNulls(this.ResourceGroups)
                        .ConcatWNulls(this.DataGroups)
                        .ConcatWNulls(this.Attributes)
                        );
                    }
                return children;
                }
            }
        #endregion
        }

    /// <summary>
    /// A Features subtype, and so also a Group, used for DataGroup elements; it adds no members.
    /// </summary>
    [Serializable]
    public class DataGroup : Features
        {
        public DataGroup()
            {
          }

        
        }
    }

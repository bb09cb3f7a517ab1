/*
 * Defines stereotype model classes that each extend a data-model class and implement IDataType,
 * adding a genericDesc XML attribute and nested lists of the types allowed inside them.
 * AllowedTypes gathers those nested definitions into one sequence, which Stereotypes walks to
 * assign StereotypeModel references to matching children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Allows only RsGroupType entries, and AllowedTypes returns the deserialized list itself
    /// rather than a copy.
    /// </summary>
    [Serializable]
    public class ResourceGroupType : ResourceGroup, IDataType  
    { 
        /// <summary>
        /// Serialized as the genericDesc attribute; GenDesc exposes it read-only and is itself left
        /// out of the XML.
        /// </summary>
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        [XmlElement("RsGroupType")]
        public List<RsGroupType> _rsGroupTypes { get; set; }
        public IEnumerable<IDataType> AllowedTypes { get { return _rsGroupTypes; } }
        [XmlIgnore]
        public string GenDesc
        {
            get { return _genDesc; }
        }
    }

    [Serializable]
    public class ReferenceGroupType : ReferenceGroup, IDataType  
    { 
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        [XmlElement("ResourceGroupType")]
        public List<ResourceGroupType> _resourceGroupTypes { get; set; }
        [XmlElement("ReferenceGroupType")]
        public List<ReferenceGroupType> _refGroupTypes { get; set; }
        /// <summary>
        /// Resource group types come first and reference group types second, joined with
        /// ConcatWNulls; Cast throws ArgumentNullException if _resourceGroupTypes is null.
        /// </summary>
        public IEnumerable<IDataType> AllowedTypes { get { return _resourceGroupTypes.Cast<IDataType>().ConcatWNulls(_refGroupTypes); } }
        [XmlIgnore]
        public string GenDesc
        {
            get { return _genDesc; }
        }
    }

    [Serializable]
    public class HierarchyGridFeaturesType : HierarchyGridFeatures, IDataType  
    { 
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        [XmlElement("ItemType")]
        public ItemType _itemType { get; set; }
        [XmlElement("HierarchyGridFeaturesType")]
        public HierarchyGridFeaturesType _hierarchyGridFeaturesType { get; set; }
        /// <summary>
        /// An iterator that yields exactly two entries, the item type and then the nested features
        /// type, each null when it has not been assigned; it runs again on every enumeration.
        /// </summary>
        public IEnumerable<IDataType> AllowedTypes { get { yield return _itemType; yield return _hierarchyGridFeaturesType; } }
        [XmlIgnore]
        public string GenDesc
        {
            get { return _genDesc; }
        }
    }

    [Serializable]
    public class GroupType : Group, IDataType  
    { 
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        [XmlElement("AttribType")]
        public List<AttribType> _attribTypes { get; set; }
        [XmlElement("ComplexAttribType")]
        public List<ComplexAttribType> _complexAttribTypes { get; set; }
        [XmlElement("ListComplexAttribType")]
        public List<ListComplexAttribType> _listComplexAttribTypes { get; set; }
        [XmlElement("DynamicListComplexAttribType")]
        public List<DynamicListComplexAttribType> _dynamicListComplexAttribTypes { get; set; }
        [XmlElement("ItemType")]
        public List<ItemType> _itemTypes { get; set; }
        [XmlElement("ComplexItemType")]
        public List<ComplexItemType> _complexItemTypes { get; set; }
        [XmlElement("GroupType")]
        public List<GroupType> _groupTypes { get; set; }
        /// <summary>
        /// Order is attributes, complex attributes, list and dynamic-list complex attributes,
        /// items, complex items, then nested groups, and this is the order in which Stereotypes
        /// resolves them.
        /// </summary>
        public IEnumerable<IDataType> AllowedTypes { get { return _attribTypes.Cast<IDataType>().ConcatWNulls(_complexAttribTypes).ConcatWNulls(_listComplexAttribTypes).ConcatWNulls(_dynamicListComplexAttribTypes).ConcatWNulls(_itemTypes).ConcatWNulls( _complexItemTypes).ConcatWNulls(_groupTypes); } }
        [XmlIgnore]
        public string GenDesc
        {
            get { return _genDesc; }
        }
    }

    [Serializable]
    public class RsGroupType : RsGroup, IDataType  
    { 
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        [XmlElement("ItemType")]
        public List<ItemType> _itemTypes { get; set; }
        /// <summary>
        /// Allows only ItemType entries.
        /// </summary>
        public IEnumerable<IDataType> AllowedTypes { get { return _itemTypes; } }
        [XmlIgnore]
        public string GenDesc
        {
            get { return _genDesc; }
        }
    }

    [Serializable]
    public class ComplexItemType : ComplexItem, IDataType  
    { 
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        [XmlElement("ComplexItemType")]
        public List<ComplexItemType> _complexItemTypes { get; set; }
        /// <summary>
        /// Allows only nested ComplexItemType entries, so complex item types can contain each
        /// other.
        /// </summary>
        public IEnumerable<IDataType> AllowedTypes { get { return _complexItemTypes; } }
        [XmlIgnore]
        public string GenDesc
        {
            get { return _genDesc; }
        }
    }

}

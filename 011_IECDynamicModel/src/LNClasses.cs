/*
 * Maps LNClasses into abstract and concrete logical node classes. The classes chain to parents
 * through the base attribute. DataObjectsList flattens that chain: it follows Base names through
 * NSDInfo.AbstractLNClasses and builds one ordered list in which inherited data objects come
 * before the class's own. The list is cached in the public dataObjects field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECDynamicModel
{
    [Serializable]
    public class LNClasses
    {
        [XmlElement("AbstractLNClass")]
        public List<AbstractLNClass> AbstractLNClass { get; set; }
        [XmlElement("LNClass")]
        public List<LNClass> LNClass { get; set; }
    }

    [Serializable]
    public class AbstractLNClass
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("titleID")]
        public string _titleId { get; set; }
        [XmlIgnore]
        public string TitleId
        {
            get { 
                // Resolves the title id as the other title ids do: "" when empty, otherwise the
                // lookup text when that is non-empty.
                if (string.IsNullOrEmpty(_titleId)) { _titleId = ""; }
                else
                {
                    string desc = NSDInfo.GetNSDocText(_titleId);
                    if (!string.IsNullOrEmpty(desc))
                       return desc;                  
                }
                return _titleId; }
        }
        [XmlAttribute("base")]
        public string _base { get; set; }
        [XmlIgnore]
        public string Base
        {
            get { if (string.IsNullOrEmpty(_base)) { _base = ""; } return _base; }
            set { _base = value; }
        }
        [XmlElement("DataObject")]
        public List<DataObject> DataObject { get; set; }
    }

    [Serializable]
    public class LNClass : AbstractLNClass
    {
        [XmlAttribute("canHaveLOG")]
        public string _canHaveLOG { get; set; }
        [XmlIgnore]
        public bool CanHaveLOG  
        {
            get { bool result; if (!bool.TryParse(_canHaveLOG, out result)) { return false; } return result; } 
        }
        /// <summary>
        /// Cache for DataObjectsList. The string constructor creates it, and DataObjectsList
        /// requires it to be non-null.
        /// </summary>
        public List<DataObject> dataObjects;
        [XmlIgnore]
        public List<DataObject> DataObjectsList
        {
            get
            {
                // Builds only while the cache is empty. An inheritance chain that yields no
                // objects is rebuilt on every read.
                if (!dataObjects.Any())
                {
                    string baseLNName = Base;
                    while (!string.IsNullOrEmpty(baseLNName))
                    {
                        // SingleOrDefault expects at most one abstract class with this name and
                        // throws if two match.
                        AbstractLNClass baseAbstractLnClass = NSDInfo.AbstractLNClasses.SingleOrDefault(ln => ln.Name == baseLNName);
                        // Inserting at index 0 puts farther ancestors first. For the chain own → B
                        // → A, B's objects go in first, then A's go ahead of them, then the
                        // class's own objects are appended, giving [A, B, own].
                        dataObjects.InsertRange(0, baseAbstractLnClass.DataObject);
                        baseLNName = baseAbstractLnClass.Base;
                    }
                    if (DataObject.AnyAndNotNull())
                        dataObjects.AddRange(this.DataObject);
                }
                return dataObjects;
            }
        }
        public LNClass()
        {

        }
        /// <summary>
        /// Creates a class with no XML source. It starts with Base set to "CommonLN" and an empty
        /// cache, so DataObjectsList begins from that base chain.
        /// </summary>
        public LNClass(string lnCLass)
        {
            Name = lnCLass;
            Base = "CommonLN";
            dataObjects = new List<DataObject>();
        }
    }

}

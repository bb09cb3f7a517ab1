/*
 * Physical-interface section of a device: data groups, a binding block listing connectivity nodes,
 * and a graphic-design block, each a DataUnit so it joins the navigation tree. Constructors fix
 * the Id values "Hardware" and "PhysCommsPorts" and the Name "PhyInterfaces" before any XML is
 * read. Child lists are built once on first read and cached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;



namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class PhyInterfaces : DataUnit
        {
        [Serializable]
        public class PhysDataBindingC : DataUnit
            {
            public PhysDataBindingC()
                {
                this.Id = "PhysCommsPorts";
                }
            #region Properties
            [XmlElement("ConnectivityNode")]
            public List<ConnectivityNode> ConnectivityNodes { get; set; }

            [XmlIgnore]
            public override ObservableCollection<DataUnit> getAllChildren
                {
                get
                    {
                    // Cached on first read from ConnectivityNodes, which no constructor
                    // initializes.
                    if (this.children == null)
                        {
                        this.children = new ObservableCollection<DataUnit>(ConnectivityNodes.Cast<DataUnit>());
                        }
                    return children;
                    }
                }
            #endregion

            }
        public PhyInterfaces()
            {
            this.Id = "Hardware";
            this.Name = "PhyInterfaces";
            }
        #region Properties
        [XmlElement("DataGroup")]
        public List<DataGroup> DataGroups { get; set; }

        [XmlElement("PhysDataBinding")]
        public PhysDataBindingC PhysDataBinding { get; set; }

        [XmlElement("GraphicDesign")]
        public GraphicDesignC GraphicDesign { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                if (children == null)
                    {
                    // Data groups come first, then PhysDataBinding and GraphicDesign are appended
                    // as single entries, even when null.
                    this.children = new ObservableCollection<DataUnit>(DataGroups.Cast<DataUnit>());
                    this.children.Add(this.PhysDataBinding);
                    this.children.Add(this.GraphicDesign);
                    }
                return children;
                }
        }
        #endregion

        }
    /// <summary>
    /// Leaf node with no XML content of its own; each read of getAllChildren returns a new empty
    /// collection.
    /// </summary>
    [Serializable]
    public class GraphicDesignC : DataUnit
        {
        public GraphicDesignC()
            {
            }

        #region Properties

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                return new ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>());
                }
            }
        #endregion
        }
    }

/*
 * Maps the ICF root element and its communication section onto classes for XmlSerializer, most of
 * them DataUnit subclasses. Several of these classes override getAllChildren to expose one of
 * their element lists as an ObservableCollection of DataUnit that is built on first read and then
 * cached in the inherited children field. Communication splits into connection layouts, which hold
 * logic items and SVG graphics, and interface type definitions. Each interface records its type,
 * subtype, connections and wire shape settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;
using System.Collections.ObjectModel;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
{
    [XmlRoot(ElementName = "ICF")]
    public partial class ICFModel : DataUnit
    {
        public ICFModel() : base() { }

        #region Xml Attributes
        /// <summary>
        /// Header, Comm_Node, IEDs, IEDWizard and Stereotypes map child elements of the ICF root;
        /// only IEDs and Header appear in getAllChildren.
        /// </summary>
        [XmlElement("Header")]
        public ICFHeader Header { get; set; }

        [XmlElement("Communication")]
        public Communication Comm_Node { get; set; }

        [XmlElement("IED")]
        public ObservableCollection<IED> IEDs { get; set; }

        [XmlElement("WizardTemplate")]
        public IEDWizard IEDWizard { get; set; }

        [XmlElement("Stereotypes")]
        public Stereotypes Stereotypes { get; set; }

        #endregion

        #region C# Properties

        /// <summary>
        /// The root has no identifier of its own, so this override always yields null.
        /// </summary>
        [XmlIgnore]
        public override string Id { get { return null; } }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // The collection is built on first read and then cached, so changes to IEDs or
                // Header made afterwards are not reflected unless children is reset. IEDs must be
                // non-null at that moment because Cast is called on it.
                if (children == null)
                {
                    // IEDs come first, in document order, and Header is appended last as one extra
                    // item.
                    children = new ObservableCollection<DataUnit>(IEDs.Cast<DataUnit>().ConcatSingle(Header));
                }
                return children;
            }
        }
        #endregion


        [Serializable]
        public partial class ICFHeader : Header
        {
            /// <summary>
            /// Language and eNETtool extend the shared Header with plain text child elements.
            /// </summary>
            [XmlElement(ElementName = "Language")]
            public string Language { get; set; }

            [XmlElement(ElementName = "eNETtool")]
            public string eNETtool { get; set; }
        }
    }

    [Serializable]
    public partial class Communication
    {
        public Communication()
        {
        }

        #region Xml Attributes
        /// <summary>
        /// Connections holds the logic and graphic layouts, while InterfacesTypeDef holds the
        /// interface definitions.
        /// </summary>
        [XmlElement("Connections")]
        public Comms_Connections Connections { get; set; }

        [XmlElement("InterfacesTypesDef")]
        public Comms_InterfacesTypesDef InterfacesTypeDef { get; set; }
        #endregion

        #region Connections
        [Serializable]
        public partial class Comms_Connections : HMI
        {
            public Comms_Connections()
            {
            }

            [XmlElement("LogicLayout")]
            public Comms_LogicLayout LogicLayout { get; set; }

            [XmlElement("GraphicLayout")]
            public Comms_GraphicLayout GraphicLayout { get; set; }

            [Serializable]
            public partial class Comms_LogicLayout : DataUnit
            {
                public Comms_LogicLayout()
                {
                }

                #region Xml Attributes
                [XmlElement("Item")]
                public List<Cymemex.Common.ICFDataManager.Models.Item> Items { get; set; }

                #endregion

                #region C# Properties

                [XmlIgnore]
                public override ObservableCollection<DataUnit> getAllChildren
                {
                    get
                    {
                        // Same caching as ICFModel.getAllChildren: Items is read once, on first
                        // access, and must be non-null then.
                        if (children == null)
                        {
                            children = new ObservableCollection<DataUnit>(Items.Cast<DataUnit>());
                        }
                        return children;
                    }
                }
                #endregion
            }

            #region GraphicLayout
            [Serializable]
            public partial class Comms_GraphicLayout
            {
                public Comms_GraphicLayout()
                {
                    // SVGs starts as an empty list, so a GraphicLayout with no SVG elements still
                    // has a usable collection.
                    SVGs = new List<Cymemex.Common.ICFDataManager.Models.SVG>();
                }

                #region Xml Attributes
                [XmlElement("SVG")]
                public List<Cymemex.Common.ICFDataManager.Models.SVG> SVGs { get; set; }

                #endregion
            }
            #endregion
        }
        #endregion

        #region InterfacesTypesDef
        [Serializable]
        public partial class Comms_InterfacesTypesDef : DataUnit
        {
            public Comms_InterfacesTypesDef()
            {
            }

            #region Xml Attributes
            [XmlElement("Interface")]
            public List<Comms_Interface> Interfaces { get; set; }

            #endregion

            #region C# Properties
            [XmlIgnore]
            public override ObservableCollection<DataUnit> getAllChildren
            {
                get
                {
                    if (children == null)
                    {
                        // Built from Interfaces once and cached, so later changes to Interfaces
                        // are not picked up.
                        children = new ObservableCollection<DataUnit>(this.Interfaces.Cast<DataUnit>());
                    }
                    return children;
                }
            }
            #endregion

            [Serializable]
            public partial class Comms_Interface : DataUnit
            {
                public Comms_Interface()
                {
                }

                #region Xml Attributes
                /// <summary>
                /// IFType and IFSubType identify the interface; each ConnTo entry holds its own
                /// IFType and IFSubType pair.
                /// </summary>
                [XmlElement("IFType")]
                public string ifType { get; set; }

                [XmlElement("IFSubType")]
                public string IFSubType { get; set; }

                [XmlElement("ConnTo")]
                public List<ConnToC> ConnTo { get; set; }


                [XmlElement("WireShape")]
                public WireShapeC WireShape { get; set; }
                #endregion

                #region C# Properties
                [XmlIgnore]
                public override ObservableCollection<DataUnit> getAllChildren
                {
                    get
                    {
                        if (children == null)
                        {
                            // ConnToC does not derive from DataUnit in the shown code, so only
                            // entries that are DataUnits are taken as children.
                            children = new ObservableCollection<DataUnit>(ConnTo.OfType<DataUnit>());
                        }
                        return children;
                    }
                }
                #endregion

                /// <summary>
                /// ConnToC holds only text elements and has no base type.
                /// </summary>
                [Serializable]
                public class ConnToC
                {
                    [XmlElement("IFType")]
                    public string IfType { get; set; }
                    [XmlElement("IFSubType")]
                    public string IFSubType { get; set; }
                }
                /// <summary>
                /// WireShapeC keeps width, colour and shape as raw strings, with no parsing or
                /// validation here.
                /// </summary>
                [Serializable]
                public class WireShapeC
                {
                    [XmlElement("Width")]
                    public string Width { get; set; }
                    [XmlElement("Colour")]
                    public string Colour { get; set; }
                    [XmlElement("Shape")]
                    public string Shape { get; set; }
                }
            }
        }
        #endregion
    }
}

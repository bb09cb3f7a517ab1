/*
 * Models one connectivity node of a device's physical interfaces for XML serialization. It holds
 * terminal and logic-interface paths, an alias, a direction, and typed interface type and subtype
 * elements. Each type element's stereotype attribute is reduced on demand to its last
 * colon-separated part. Fields marked XmlIgnore hold runtime-only state that is neither written to
 * nor read from the XML. The node is a leaf in the DataUnit tree, so it reports no children.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Media;

namespace Cymemex.Common.ICFDataManager.Models
    {
    public class ConnectivityNode : DataUnit
        {
        #region Public fields
        [XmlIgnore]
        public string ConnectivityNodePath;
        [XmlIgnore]
        public nsew n_s_e_w;
        [XmlIgnore]
        public int ind_n_s_e_w;
        [XmlIgnore]
        public System.Windows.Media.Brush fondo;
        #endregion

        /// <summary>
        /// New nodes start with Id "0" until deserialization or a caller sets another value.
        /// </summary>
        public ConnectivityNode()
            {
            this.Id = "0";
            }
        /// <summary>
        /// Holds the text of an IFType element together with its stereotype attribute; it is not a
        /// DataUnit, so it sits outside the child tree.
        /// </summary>
        [Serializable]
        public class IfTypeCompleto
            {
            private string _Mstereotype;
            [XmlAttribute("stereotype")]
            public string stereotype {get; set;}
            public string Mstereotype
                {
                get
                    {
                    // Computed once and cached. For stereotype "ab:cd" the split gives ["ab","cd"]
                    // and "cd" is kept, and with no colon the whole string is kept. A later change
                    // to stereotype does not refresh the cached value.
                    if (_Mstereotype == null)
                        {
                        // A null stereotype returns null without caching, so a value set later is
                        // still picked up.
                        if (stereotype == null) { return (null); }
                        String[] stereotypeParts = this.stereotype.Split(':');
                        this._Mstereotype = stereotypeParts[stereotypeParts.Length - 1];
                        }
                    return (_Mstereotype);
                    }
                }
            [XmlText]
            public String Valor {get; set;}
            }
        /// <summary>
        /// Same stereotype handling as IfTypeCompleto, applied to the IFSubType element.
        /// </summary>
        [Serializable]
        public class IfSubTypeCompleto
            {
            private string _Mstereotype;
            [XmlAttribute("stereotype")]
            public string stereotype { get; set; }
            public string Mstereotype
                {
                get
                    {
                    if (_Mstereotype == null)
                        {
                        if (stereotype == null) { return (null); }
                        String[] stereotypeParts = this.stereotype.Split(':');
                        this._Mstereotype = stereotypeParts[stereotypeParts.Length - 1];
                        }
                    return (_Mstereotype);
                    }
                }
            [XmlText]
            public String Valor { get; set; }
            }

        #region Properties

        [XmlElement("TerminalPath")]
        public String TerminalPath { get; set; }
        [XmlElement("LogicIFPath")]
        public String LogicIFPath { get; set; }
        [XmlElement("Alias")]
        public String Alias { get; set; }
        [XmlElement("IFType")]
            public IfTypeCompleto IFType { get; set; }
        [XmlElement("IFSubType")]
            public IfSubTypeCompleto IFSubType { get; set; }
        [XmlElement("Direction")]
        public String PortDirection { get; set; }
        /// <summary>
        /// Returns a new empty collection on every read, so anything added to it is not kept.
        /// </summary>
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

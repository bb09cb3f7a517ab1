/*
 * Serializable device-preferences section holding resource groups and reference groups, exposed to
 * the DataUnit tree as one cached child list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class DevicePreferences : DataUnit
        {
        /// <summary>
        /// Both collections start empty, so the child list has sources even before any XML is read.
        /// </summary>
        public DevicePreferences()
            {
            this.ResourceGroups = new System.Collections.ObjectModel.ObservableCollection<ResourceGroup>();
            this.ReferenceGroups = new System.Collections.Generic.List<ReferenceGroup>();
            }
        #region Properties
        [XmlElement("ResourceGroup")]
        public ObservableCollection<ResourceGroup> ResourceGroups { get; set; }

        [XmlElement("ReferenceGroup")]
        public List<ReferenceGroup> ReferenceGroups { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                // Built once and cached in the inherited children field, with resource groups
                // first and then reference groups. Later changes to either collection are not
                // reflected.
                if (children == null)
                    {
                    children = new ObservableCollection<DataUnit>(
                        ResourceGroups.Cast<DataUnit>().ConcatWNulls(ReferenceGroups));

                    }
                return children;
                }
            }

        #endregion

        }
    }

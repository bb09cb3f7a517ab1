/*
 * Keeps a data object's DAI entries against a CDC template and derives a content-based id from
 * them. Each DAI holds either a literal value or a comma-separated list of resource IntIds. A DOI
 * is either built from a template or deserialized and then passed to Initialize, which resolves
 * the template and each DAI's resources from the IED. SetResource keeps each DAI's references
 * string in step with its Resources list. CalculateIntId reads the template, so it must run after
 * construction or Initialize; it hashes the entries and writes the id to the given naming element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class DOI : DataUnit
    {
        /// <summary>
        /// Not serialized, so it is null after deserialization until Initialize sets it;
        /// CalculateIntId dereferences it without a check.
        /// </summary>
        private UserCDC cdcTemplate;

        [XmlAttribute("cdc")]
        public string CDC { get; set; }

        [XmlElement("DAI")]
        public List<DAI> DAI { get; set; }

        public DOI() { }

        public DOI(UserCDC cdcTemplate)
        {
            this.cdcTemplate = cdcTemplate;
            this.CDC = cdcTemplate.id;
            this.DAI = new List<DAI>();
        }

        /// <summary>
        /// SingleOrDefault throws if two DAIs share the attribute's name; a missing one is created
        /// from the AT with default references and appended.
        /// </summary>
        public DAI GetDAI(AT at)
        {
            DAI dai = DAI.SingleOrDefault(d => d.Name == at.Name);
            if (dai == null)
            {
                dai = new DAI(at);
                DAI.Add(dai);
            }

            return dai;
        }

        public void Initialize(IED ied, UserCDC cdcTemplate = null)
        {
            // An explicit template wins; otherwise it is looked up by the CDC id, and stays null
            // if no template matches.
            this.cdcTemplate = cdcTemplate ?? ied.IEC61850Config.CDCS.CDC.SingleOrDefault(cdc => cdc.id == this.CDC);

            foreach (DAI dai in DAI)
            {
                dai.InitializeResources(ied);
            }
        }

        /// <summary>
        /// This function shali be called after cid update from xml (so any iec change can be
        /// saved after id calc
        /// </summary>
        public void CalculateIntId(tUnNaming tDOIorSDI)
        {
            // DAIs named as conditions of other attributes are left out of the id string; they
            // only affect it by switching another DAI to its alternate name and references.
            IEnumerable<string> conditions = cdcTemplate.At.Where(a => a.Condition != null).Select(a => a.ConditionName).Distinct();

            var daisNotConditions = this.DAI.Where(dai => !conditions.Contains(dai.Name));
            // All is true for an empty sequence, so a DOI with no non-condition DAIs also gets its
            // id removed.
            if (daisNotConditions.All(dai => dai.IsEmpty()))
            {
                IntId = null;
                tDOIorSDI.RemoveIntId();
            }
            else
            {
                // Example: CDC "X" with DAI "a" whose references are "FFFFFFFF" yields
                // "X;a:FFFFFFFF"; a DAI with no references and value "5" adds ";a:[5]" instead.
                string strValue = this.CDC;
                foreach (var dai in daisNotConditions)
                {
                    string name = dai.Name;
                    string references = dai._references;

                    AT daiAt = cdcTemplate.At.FirstOrDefault(at => at.Name == dai.Name);
                    if (daiAt == null)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(
                            CentralConsoleAndErrorManager.ErrorType.DataManager,
                            CentralConsoleAndErrorManager.ErrorDetails.Inconsistent,
                            dai.Name + " DAI not found in CDC " + this.CDC, dai);
                    }
                    else
                    {
                        AT daiCondition;
                        if (daiAt.DAName != null)
                        {
                            // The condition is expected as "name:expectedValue"; First on the next
                            // lines throws if that name is not in the template.
                            string[] condition = daiAt.DAName.Condition.Split(':');
                            DAI referenceDai = DAI.SingleOrDefault(d => d.Name == condition[0]);
                            daiCondition = cdcTemplate.At.First(at => at.Name == condition[0]);
                            string value = referenceDai == null ? null : referenceDai.value;
                            // Stored booleans may be "1" or "0", so they are mapped to "true" or
                            // "false" before the case-insensitive comparison.
                            if (daiCondition.Btype == "BOOLEAN")
                            {
                                if (value == "1")
                                    value = "true";
                                else if (value == "0")
                                    value = "false";
                            }
                            // A missing condition DAI, or one without a value, does not match.
                            if (value != null && condition[1].ToLower() == value.ToLower())
                            {
                                // On a match the DAI is keyed by its alternate name, and its
                                // references may be rebuilt from the resolved resources.
                                name = daiAt.DAName.AlternateName;

                                foreach (DataUnit resource in dai.Resources)
                                {
                                    if (resource != null)
                                    {
                                        IEnumerable<DataUnit> childReferences = null;
                                        // Children whose stereotype matches are preferred, using
                                        // every Attrib beneath them; otherwise descendants whose
                                        // reftype matches are used.
                                        var stereotypedChildren = resource
                                                                              .GetAllChildrenDeep()
                                                                              .Where(child => child.Stereotype == daiAt.DAName.References);
                                        if (stereotypedChildren.Any())
                                        {
                                            childReferences = stereotypedChildren
                                                .SelectMany(item => item.GetAllChildrenDeep().OfType<Attrib>());
                                        }
                                        else
                                        {
                                            childReferences = resource
                                                                        .GetAllChildrenDeep()
                                                                        .Where(child => child.reftype == daiAt.DAName.References);
                                        }

                                        if (childReferences.AnyAndNotNull())
                                        {
                                            List<string> refs = new List<string>();
                                            foreach (Attrib childReference in childReferences)
                                            {
                                                if (childReference.ReferencedElement != null)
                                                {
                                                    refs.Add(childReference.ReferencedElement.IntId);
                                                }
                                            }
                                            // Elements without a referenced element are skipped;
                                            // when several resources produce matches, the last
                                            // one's list is kept.
                                            references = string.Join(",", refs);
                                        }
                                    }
                                }
                            }
                        }

                        // References take precedence; the bracketed value is used only when the
                        // references string is null.
                        strValue += ";" + name + ":" + (references ?? ("[" + dai.value + "]"));
                    }
                }
                // The 64-bit checksum is formatted as 16 hex digits and copied onto the naming
                // element.
                IntId = string.IsNullOrEmpty(strValue) ? null : Checksum64.ComputeHash(strValue).ToString("x16");
                tDOIorSDI.SetIntId(this.IntId);
            }
        }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // Built once and cached, so DAIs added to the list afterwards do not appear in the
                // children.
                if (this.children == null)
                    this.children = new ObservableCollection<DataUnit>(this.DAI.Cast<DataUnit>());

                return this.children;
            }
        }

    }

    [Serializable]
    public class DAI : DataUnit
    {
        /// <summary>
        /// Marks an unassigned resource slot in the references string.
        /// </summary>
        public const string defaultValue = "FFFFFFFF";
        const char separator = ',';

        private string _value;

        [XmlAttribute("references")]
        public string _references { get; set; }

        [XmlAttribute("value")]
        public string value
        {
            get { return _value; }
            set
            {
                // Setting a value clears the references, and UpdateReferences clears the value, so
                // code setting one through these members discards the other.
                _value = value;
                _references = null;
            }
        }

        // not serialized
        [XmlIgnore]
        public List<DataUnit> Resources = new List<DataUnit> { null };

        public DAI() { }

        /// <summary>
        /// The Resources field starts with one null slot, and one more slot is added per extra Ref;
        /// three Refs give "FFFFFFFF,FFFFFFFF,FFFFFFFF" and three null resources, and zero Refs
        /// still give one slot.
        /// </summary>
        public DAI(AT at)
        {
            Name = at.Name;
            _references = DAI.defaultValue;
            for (int i = 1; i < at.Ref.Count; i++)
            {
                _references += ",FFFFFFFF";
                Resources.Add(null);
            }

        }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                return new ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>());
            }
        }

        /// <returns>return list of 8 character hex string or empty string if not referenced. 
        /// list is composed of result of split "references" attribute value by ','</returns>
        [XmlIgnore]
        public List<string> References
        {
            get
            {
                // An empty references string yields one empty entry, so InitializeResources still
                // creates one null slot.
                if (string.IsNullOrEmpty(_references))
                    return new List<string> { string.Empty };
                return new List<string>(_references.Split(separator));
            }
        }

        public string GetResourceDesc(int index)
        {
            DataUnit resource = Resources[index];
            return resource == null ? "" : resource.Desc;
        }

        public void UpdateReferences()
        {
            // Produces one entry per slot in Resources order: the default marker for null,
            // otherwise the resource's IntId.
            _references = String.Join(separator.ToString(),
                Resources
                    .Select(res => res == null ? DAI.defaultValue : res.IntId)
                    .ToArray());

            // set value parameter to null (to ease id calc)
            _value = null;
        }

        public void InitializeResources(IED ied)
        {
            // Rebuilds the slots from the references string; ids that match no resource, such as
            // the default marker, become null slots, and SingleOrDefault throws if two resources
            // share an id.
            Resources = new List<DataUnit>();
            foreach (string reference in References)
            {
                DataUnit resource = null;
                if (!string.IsNullOrEmpty(reference))
                    resource = ied.Resources.GetAllChildrenDeep().SingleOrDefault(res => res.IntId == reference);
                Resources.Add(resource);
            }
        }

        public void SetResource(int index, DataUnit resource)
        {
            // The index must already exist, since the list is not grown; the references string is
            // then regenerated and the value cleared.
            Resources[index] = resource;
            UpdateReferences();
        }

        /// <returns> return true if value and references coding is empty</returns>
        public bool IsEmpty()
        {
            if (string.IsNullOrEmpty(this.value))
            {
                // A DAI counts as empty only when it has no value and every reference is blank or
                // the default marker.
                return this.References.All(r => string.IsNullOrEmpty(r) || r == defaultValue);
            }
            return false;
        }

    }
}

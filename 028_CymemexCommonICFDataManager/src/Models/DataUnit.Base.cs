using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Base of every node of the ICF tree (IED, Group, Item, Attrib...). The XML attributes shared
    /// by all nodes are kept as public string fields (_name, _desc, _valKind...), which is what the
    /// ICF file holds; the properties read them and, where the unit leaves one unset, take the
    /// value of the stereotype model the unit was built from (StereotypeModel), so a type
    /// definition gives its instances their defaults. Parent, StereotypeModel and the children
    /// cache are runtime links: they are neither written to XML nor copied by a binary clone.
    /// </summary>
    [Serializable]
    public partial class DataUnit : INotifyPropertyChanged, IICFElement, IDataType, INavTreeChild
    {
        #region XML attributes
        [XmlAttribute(XNames.NAME)]
        public string _name;

        [XmlAttribute(XNames.ID)]
        public string _id;

        [XmlAttribute(XNames.INTID)]
        public string _intId;

        [XmlAttribute(XNames.DESC)]
        public string _desc;

        [XmlAttribute(XNames.STEREOTYPE)]
        public string _stereotype;

        [XmlAttribute(DataUnitXmlProps.ORDER)]
        public string _order;

        [XmlAttribute(DataUnitXmlProps.SCLPATH)]
        public string _sclpath;

        [XmlAttribute(DataUnitXmlProps.SCLORDENUM)]
        public string _sclOrdEnum;

        [XmlAttribute(DataUnitXmlProps.SHOWINWINDOW)]
        public string _showinwindow;

        [XmlAttribute(DataUnitXmlProps.TAG)]
        public string _tag;

        [XmlAttribute(DataUnitXmlProps.FC)]
        public string _fc;

        [XmlAttribute(DataUnitXmlProps.USE)]
        public string _use;

        [XmlAttribute(DataUnitXmlProps.SHOWEDIT)]
        public string _showEdit;

        [XmlAttribute(DataUnitXmlProps.VALKIND)]
        public string _valKind;

        [XmlAttribute(DataUnitXmlProps.REFERABLE)]
        public string _referable;

        [XmlAttribute(DataUnitXmlProps.REFTYPE)]
        public string _reftype;

        [XmlAttribute(DataUnitXmlProps.REFATTRIBTOSHOW)]
        public string _refAttribToShow;

        [XmlAttribute(DataUnitXmlProps.TOOLTIP)]
        public string _tooltip;

        [XmlAttribute(DataUnitXmlProps.CANBEUSEDINLOGIC)]
        public string _canBeUsedInLogic;

        [XmlAttribute(DataUnitXmlProps.USERDATA)]
        public string _userdata;

        [XmlAttribute(DataUnitXmlProps.ENABLED)]
        public string _enabled;

        [XmlAttribute(DataUnitXmlProps.RELATEDELEMENT)]
        public string _relatedElement;

        [XmlAttribute(DataUnitXmlProps.SCOPE)]
        public string _scope;

        [XmlAttribute(DataUnitXmlProps.IDELEMENT)]
        public string _idElement;

        [XmlAttribute(DataUnitXmlProps.INDIVISIBLE)]
        public string _indivisible;

        [XmlAttribute(DataUnitXmlProps.CANSETVALUE)]
        public string _canSetValue;

        [XmlAttribute(DataUnitXmlProps.CANSETBYSV)]
        public string _canSetbySV;

        [XmlAttribute(XNames.CONFIG)]
        public string _config;

        [XmlAttribute(XNames.OBJREF)]
        public string _objRef;

        /// <summary>
        /// Triggers declared on this unit ("Trigger" elements); Triggers falls back to the model's.
        /// </summary>
        [XmlElement(XNames.TRIGGER)]
        public List<Trigger> _triggers;

        /// <summary>
        /// Constraints declared on this unit ("constraint" elements); Constraints falls back to the
        /// model's.
        /// </summary>
        [XmlElement(XNames.CONSTRAINT)]
        public List<Constraint> _constraints;
        #endregion

        #region Runtime state
        [NonSerialized]
        private DataUnit parent;

        [NonSerialized]
        private DataUnit stereotypeModel;

        [NonSerialized]
        private DataUnit topMostParent;

        [NonSerialized]
        private object navTreeObject;

        /// <summary>
        /// The roots of the detached templates (dummy items) whose units were given a
        /// TopMostParent; SetChildrenAttribsValueToDefaultValue reaches them through their Parent.
        /// </summary>
        private static readonly List<WeakReference<DataUnit>> dummies = new List<WeakReference<DataUnit>>();

        /// <summary>
        /// Cache of getAllChildren, built by each subclass from its own XML collections. Setting it
        /// to null (ResetChildren) makes the next read rebuild it.
        /// </summary>
        [NonSerialized]
        protected ObservableCollection<DataUnit> children;

        /// <summary>
        /// Result of the last constraint check; null means not checked yet, and ConstraintsOK then
        /// runs the check.
        /// </summary>
        [NonSerialized]
        protected bool? constraintsOK;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// XML attribute name (lower case) and field of every XML attribute a DataUnit holds.
        /// </summary>
        public static readonly List<KeyValuePair<string, FieldInfo>> DataUnitFieldInfos =
            typeof(DataUnit).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Select(fi => new { Field = fi, Xml = fi.GetCustomAttribute<XmlAttributeAttribute>() })
                .Where(fx => fx.Xml != null)
                .Select(fx => new KeyValuePair<string, FieldInfo>(fx.Xml.AttributeName.ToLower(), fx.Field))
                .ToList();
        #endregion

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Identity
        [XmlIgnore]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        [XmlIgnore]
        public virtual string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Internal identifier that the IEC 61850 mapping (DOI references), the settings and the
        /// ExtRefs use for this unit.
        /// </summary>
        [XmlIgnore]
        public string IntId
        {
            get { return _intId; }
            set
            {
                _intId = value;
                OnPropertyChanged(nameof(IntId));
            }
        }

        [XmlIgnore]
        public string Desc
        {
            get { return _desc ?? StereotypeModel?.Desc; }
            set
            {
                _desc = value;
                OnPropertyChanged(nameof(Desc));
            }
        }

        [XmlIgnore]
        public string Tag
        {
            get { return _tag; }
            set
            {
                _tag = value;
                OnPropertyChanged(nameof(Tag));
            }
        }

        /// <summary>
        /// Position among the siblings; -1 when the unit has no order.
        /// </summary>
        [XmlIgnore]
        public int Order
        {
            get
            {
                int order;
                return int.TryParse(_order, out order) ? order : -1;
            }
            set
            {
                _order = value.ToString();
                OnPropertyChanged(nameof(Order));
            }
        }

        /// <summary>
        /// True when the unit, or the model it was built from, carries an order.
        /// </summary>
        [XmlIgnore]
        public bool HasOrder
        {
            get { return _order != null || (StereotypeModel != null && StereotypeModel.HasOrder); }
        }
        #endregion

        #region Stereotypes
        /// <summary>
        /// Name of the type this unit is modelled on. A unit created from a model without a
        /// stereotype attribute of its own has its model's.
        /// </summary>
        [XmlIgnore]
        public string Stereotype
        {
            get { return _stereotype ?? StereotypeModel?.Stereotype; }
        }

        [XmlIgnore]
        public DataUnit StereotypeModel
        {
            get { return stereotypeModel; }
            set
            {
                stereotypeModel = value;
                OnPropertyChanged(nameof(StereotypeModel));
            }
        }

        /// <summary>
        /// The stereotype split at "::", from the base type to the most specific one:
        /// "EnumType::tOnOff" gives { "EnumType", "tOnOff" }, "INT16U" gives { "INT16U" }. A unit
        /// without stereotype gives a single null entry.
        /// </summary>
        [XmlIgnore]
        public string[] StereotypeChain
        {
            get
            {
                string stereotype = Stereotype;
                if (stereotype == null)
                    return new string[] { null };
                return stereotype.Split(new[] { "::" }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// The specific type name, the last entry of the stereotype chain.
        /// </summary>
        [XmlIgnore]
        public string type
        {
            get { return StereotypeChain.Last(); }
        }

        /// <summary>
        /// The model that gives this unit its place in the structure of its parent's type: the
        /// definition element the unit was built from.
        /// </summary>
        public DataUnit StructuredStereotypeModel()
        {
            return StereotypeModel;
        }

        /// <summary>
        /// True for a type definition (ItemType, AttribType...): a class that gives IDataType its
        /// own AllowedTypes.
        /// </summary>
        private bool IsTypeDefinition
        {
            get
            {
                InterfaceMapping map = GetType().GetInterfaceMap(typeof(IDataType));
                int index = Array.FindIndex(map.InterfaceMethods, mi => mi.Name == "get_" + nameof(AllowedTypes));
                return map.TargetMethods[index].DeclaringType != typeof(DataUnit);
            }
        }

        /// <summary>
        /// The type definition at the end of the model chain: following StereotypeModel from this
        /// unit, the last unit that is a type definition. Null when the unit has no model.
        /// </summary>
        public IDataType ModelType()
        {
            IDataType modelType = null;
            var visited = new HashSet<DataUnit>();
            for (DataUnit model = IsTypeDefinition ? this : StereotypeModel; model != null && visited.Add(model); model = model.StereotypeModel)
            {
                if (model.IsTypeDefinition)
                    modelType = model;
            }
            return modelType;
        }

        /// <summary>
        /// The types that may be added under this unit: those of its type definition.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<IDataType> AllowedTypes
        {
            get
            {
                IDataType modelType = ModelType();
                return modelType?.AllowedTypes ?? Enumerable.Empty<IDataType>();
            }
        }

        /// <summary>
        /// Generic description of this unit's type definition.
        /// </summary>
        [XmlIgnore]
        public string GenDesc
        {
            get { return ModelType()?.GenDesc; }
        }

        [XmlIgnore]
        public string GenericDesc
        {
            get { return GenDesc; }
        }

        /// <summary>
        /// Gives every child the element of the model that it was built from. The model of a child
        /// is searched among the children of the model that holds this unit's structure (same name
        /// and Id first, then same name), then among the allowed types of this unit's type, and
        /// last in the stereotype dictionary of the ICF by the child's own stereotype. With
        /// keepAssigned, a child that already has a model keeps it. Runs down the whole subtree.
        /// </summary>
        public void SetChildrenStereotypeModel(bool keepAssigned = true)
        {
            DataUnit model = StereotypeModel;
            // The structure is held by the first model of the chain that has children: a type
            // referred to by a bare allowed type, or the type definition itself.
            DataUnit structure = model;
            while (structure != null && !(structure.getAllChildren?.Any() ?? false))
                structure = structure.StereotypeModel;
            List<DataUnit> modelChildren = structure?.getAllChildren?.ToList() ?? new List<DataUnit>();
            IDataType modelType = ModelType();
            ICFModel icf = ICF;

            foreach (DataUnit child in getAllChildren ?? new ObservableCollection<DataUnit>())
            {
                if (child == null)
                    continue;
                if (!keepAssigned || child.StereotypeModel == null)
                {
                    DataUnit childModel = modelChildren.FirstOrDefault(ch => ch.Name == child.Name && ch.Id == child.Id)
                                          ?? modelChildren.FirstOrDefault(ch => ch.Name == child.Name);
                    if (childModel == null && modelType != null && modelType.AllowedTypes != null)
                        childModel = modelType.AllowedTypes.OfType<DataUnit>().FirstOrDefault(all => all != null && all.Name == child.Name);
                    if (childModel == null && child._stereotype != null && icf?.Stereotypes?.StereotypesDictionary != null)
                    {
                        IDataType stereotype;
                        if (icf.Stereotypes.StereotypesDictionary.TryGetValue(child._stereotype, out stereotype))
                            childModel = stereotype as DataUnit;
                    }
                    if (childModel != null && childModel != child)
                        child.StereotypeModel = childModel;
                }
                child.SetChildrenStereotypeModel(keepAssigned);
            }
        }
        #endregion

        #region Tree
        [XmlIgnore]
        public DataUnit Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Set on the units of a detached template (a dummy item being edited before it is added)
        /// to the template root; null for units of the real tree.
        /// </summary>
        [XmlIgnore]
        public DataUnit TopMostParent
        {
            get { return topMostParent; }
            set
            {
                topMostParent = value;
                if (value != null && !dummies.Any(dummy => dummy.TryGetTarget(out DataUnit root) && root == value))
                {
                    dummies.RemoveAll(dummy => !dummy.TryGetTarget(out _));
                    dummies.Add(new WeakReference<DataUnit>(value));
                }
            }
        }

        /// <summary>
        /// The ICF this unit belongs to: the unit itself or its nearest ICFModel ancestor.
        /// </summary>
        [XmlIgnore]
        public ICFModel ICF
        {
            get
            {
                DataUnit unit = this;
                while (unit != null && !(unit is ICFModel))
                    unit = unit.Parent;
                return unit as ICFModel;
            }
        }

        /// <summary>
        /// The child units, in the order each subclass lists its XML collections.
        /// </summary>
        [XmlIgnore]
        public virtual ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                if (children == null)
                    children = new ObservableCollection<DataUnit>();
                return children;
            }
        }

        /// <summary>
        /// Every descendant, depth first: each child is followed by its own descendants. The units
        /// are added to descendants when one is given, which is also returned.
        /// </summary>
        public List<DataUnit> GetAllChildrenDeep(List<DataUnit> descendants = null)
        {
            descendants = descendants ?? new List<DataUnit>();
            foreach (DataUnit child in (getAllChildren ?? Enumerable.Empty<DataUnit>()).WhereNotNull())
            {
                descendants.Add(child);
                child.GetAllChildrenDeep(descendants);
            }
            return descendants;
        }

        /// <summary>
        /// Every descendant, depth first, with the siblings of each level taken by Order.
        /// </summary>
        public List<DataUnit> GetAllChildrenDeepOrdered(List<DataUnit> descendants = null)
        {
            descendants = descendants ?? new List<DataUnit>();
            foreach (DataUnit child in (getAllChildren ?? Enumerable.Empty<DataUnit>()).WhereNotNull().OrderBy(ch => ch.Order))
            {
                descendants.Add(child);
                child.GetAllChildrenDeepOrdered(descendants);
            }
            return descendants;
        }

        /// <summary>
        /// Drops the children cache, so the next getAllChildren lists the collections again.
        /// </summary>
        public void ResetChildren()
        {
            children = null;
            OnPropertyChanged(nameof(getAllChildren));
        }

        /// <summary>
        /// Gives the unit the lowest free numeric Id among its siblings.
        /// </summary>
        public void UpdateID()
        {
            if (Parent == null)
                return;
            Id = null;
            Id = DataOperators.GetNextID(Parent);
        }

        /// <summary>
        /// The equivalent of this unit among the children of targetParent (see DataInsert).
        /// </summary>
        public DataUnit GetEquivalentChild(DataUnit targetParent)
        {
            return DataInsert.GetEquivalentChild(this, targetParent);
        }

        /// <summary>
        /// True when the unit can be inserted as a new element into another structure (see
        /// DataInsert).
        /// </summary>
        public bool IsInsertable()
        {
            return DataInsert.IsInsertable(this);
        }
        #endregion

        #region Navigation tree and selection
        /// <summary>
        /// The node of the navigation tree that shows this unit, when the tree has one.
        /// </summary>
        [XmlIgnore]
        public object NavTreeObject
        {
            get { return navTreeObject; }
            set { navTreeObject = value; }
        }

        /// <summary>
        /// Asks the navigation tree to select this unit (or its nearest shown ancestor).
        /// </summary>
        public void SelectMe()
        {
            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<SelectElementInTree>().Publish(this);
        }

        /// <summary>
        /// Asks the navigation tree to clear the selection of this unit.
        /// </summary>
        public void DeselectMe()
        {
            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<DeselectElementInTree>().Publish(this);
        }

        IED INavTreeChild.ParentIED
        {
            get
            {
                DataUnit unit = this;
                while (unit != null && !(unit is IED))
                    unit = unit.Parent;
                return unit as IED;
            }
        }

        ObservableCollection<INavTreeChild> INavTreeChild.Children
        {
            get { return new ObservableCollection<INavTreeChild>((getAllChildren ?? Enumerable.Empty<DataUnit>()).Cast<INavTreeChild>()); }
        }
        #endregion

        #region Inherited XML properties
        [XmlIgnore]
        public string Sclpath
        {
            get { return _sclpath ?? StereotypeModel?.Sclpath; }
        }

        [XmlIgnore]
        public string ShowInWindow
        {
            get { return _showinwindow ?? StereotypeModel?.ShowInWindow; }
            set
            {
                _showinwindow = value;
                OnPropertyChanged(nameof(ShowInWindow));
            }
        }

        [XmlIgnore]
        public string fc
        {
            get { return _fc ?? StereotypeModel?.fc; }
        }

        [XmlIgnore]
        public string Use
        {
            get { return _use ?? StereotypeModel?.Use; }
            set
            {
                _use = value;
                OnPropertyChanged(nameof(Use));
            }
        }

        /// <summary>
        /// "true" or "false": whether the unit is shown for edition.
        /// </summary>
        [XmlIgnore]
        public string ShowEdit
        {
            get { return _showEdit ?? StereotypeModel?.ShowEdit; }
            set
            {
                _showEdit = value;
                OnPropertyChanged(nameof(ShowEdit));
                OnPropertyChanged(nameof(Show));
            }
        }

        /// <summary>
        /// Shown unless ShowEdit is "false".
        /// </summary>
        [XmlIgnore]
        public bool Show
        {
            get { return ShowEdit != "false"; }
        }

        /// <summary>
        /// "Set" (editable), "RO" (read only) or "Ref" (holds a reference).
        /// </summary>
        [XmlIgnore]
        public string ValKind
        {
            get { return _valKind ?? StereotypeModel?.ValKind; }
            set
            {
                _valKind = value;
                OnPropertyChanged(nameof(ValKind));
            }
        }

        [XmlIgnore]
        public string Referable
        {
            get { return _referable ?? StereotypeModel?.Referable; }
        }

        /// <summary>
        /// Comma separated stereotypes the value of this unit may refer to ("*" for any).
        /// </summary>
        [XmlIgnore]
        public string reftype
        {
            get { return _reftype ?? StereotypeModel?.reftype; }
            set
            {
                _reftype = value;
                OnPropertyChanged(nameof(reftype));
            }
        }

        [XmlIgnore]
        public string refAttribToShow
        {
            get { return _refAttribToShow ?? StereotypeModel?.refAttribToShow; }
        }

        [XmlIgnore]
        public string Tooltip
        {
            get { return _tooltip ?? StereotypeModel?.Tooltip; }
        }

        [XmlIgnore]
        public string Userdata
        {
            get { return _userdata ?? StereotypeModel?.Userdata; }
        }

        [XmlIgnore]
        public string Enabled
        {
            get { return _enabled ?? StereotypeModel?.Enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        [XmlIgnore]
        public string RelatedElement
        {
            get { return _relatedElement ?? StereotypeModel?.RelatedElement; }
        }

        [XmlIgnore]
        public string Scope
        {
            get { return _scope ?? StereotypeModel?.Scope; }
        }

        /// <summary>
        /// "true" when the value of this unit identifies its parent, "false" when it does not, or
        /// a comma separated list of the XML attributes that identify the unit. "false" when unset.
        /// </summary>
        [XmlIgnore]
        public string IdElement
        {
            get { return _idElement ?? StereotypeModel?.IdElement ?? "false"; }
        }

        /// <summary>
        /// "true" when the unit is inserted or copied only as a whole. "false" when unset.
        /// </summary>
        [XmlIgnore]
        public string Indivisible
        {
            get { return _indivisible ?? StereotypeModel?.Indivisible ?? "false"; }
        }

        /// <summary>
        /// Who may write the value of this resource: "true" anyone (free), "false" nobody, or the
        /// user that holds it ("ExtRef", a reference to a logic program...).
        /// </summary>
        [XmlIgnore]
        public string CanSetValue
        {
            get { return _canSetValue ?? StereotypeModel?.CanSetValue; }
            set
            {
                _canSetValue = value;
                OnPropertyChanged(nameof(CanSetValue));
            }
        }

        [XmlIgnore]
        public string CanSetbySV
        {
            get { return _canSetbySV ?? StereotypeModel?.CanSetbySV; }
        }

        [XmlIgnore]
        public string Config
        {
            get { return _config ?? StereotypeModel?.Config; }
            set
            {
                _config = value;
                OnPropertyChanged(nameof(Config));
            }
        }

        /// <summary>
        /// Path ("ICF:..." or "SCL:...") of the object a wizard attribute is copied to.
        /// </summary>
        [XmlIgnore]
        public string ObjRef
        {
            get { return _objRef ?? StereotypeModel?.ObjRef; }
        }
        #endregion

        #region Resources (CanSetValue)
        /// <summary>
        /// True for a signal of the substation database: an ISC, MEA, counter, command (ISE),
        /// analog (ISM) or digital (ISS) output item.
        /// </summary>
        public bool IsSignalSubstationType()
        {
            string stereotype = Stereotype;
            return stereotype == IDF_Constants.ISC_STEREOTYPE || stereotype == IDF_Constants.MEA_STEREOTYPE
                   || stereotype == IDF_Constants.CON_STEREOTYPE || stereotype == IDF_Constants.ISE_STEREOTYPE
                   || stereotype == IDF_Constants.ISM_STEREOTYPE || stereotype == IDF_Constants.ISS_STEREOTYPE;
        }


        /// <summary>
        /// True when the resource is free to be written and, for a sampled value subscription,
        /// accepts to be set by SV.
        /// </summary>
        public bool CanSetValueCheck(bool bySV)
        {
            return CanSetValue == "true" && (!bySV || CanSetbySV == "true");
        }

        /// <summary>
        /// Marks the resource as written by user (e.g. "ExtRef").
        /// </summary>
        public void CanSetValueOccupy(string user)
        {
            CanSetValue = user;
        }

        /// <summary>
        /// Marks the resource as free again.
        /// </summary>
        public void CanSetValueFree()
        {
            CanSetValue = "true";
        }

        public bool CanSetValueUsedBy(string user)
        {
            return CanSetValue == user;
        }
        #endregion

        #region IntId
        /// <summary>
        /// Recomputes the IntId of a resource whose IntId has the form of 8 hexadecimal digits:
        /// the first two (the kind of resource) are kept from the unit or its model, the other six
        /// are the number of the unit, taken from the first child Attrib marked as identifying
        /// (idElement="true") that holds a number, or else from the Id. When the IntId changes, the
        /// references to the old one (DOIs, settings) move to the new one.
        /// </summary>
        public void SetIntID()
        {
            string template = !string.IsNullOrEmpty(_intId) ? _intId : StereotypeModel?.IntId;
            if (template == null || template.Length != 8 || !template.All(Uri.IsHexDigit))
                return;

            int number;
            Attrib idAttrib = (getAllChildren ?? Enumerable.Empty<DataUnit>()).OfType<Attrib>()
                .FirstOrDefault(at => at.IdElement == "true" && int.TryParse(at._value, out number));
            string numberText = idAttrib != null ? idAttrib._value : Id;
            if (!int.TryParse(numberText, out number) || number < 0 || number > 0xFFFFFF)
                return;

            string oldIntId = _intId;
            string newIntId = template.Substring(0, 2) + number.ToString("x6");
            if (newIntId == oldIntId)
                return;
            IntId = newIntId;
            SetIntID(oldIntId, newIntId);
        }

        /// <summary>
        /// Moves the references to oldIntId in the IED of this unit to newIntId: the DAI references
        /// of its user DOIs and the settings that hold it.
        /// </summary>
        public void SetIntID(string oldIntId, string newIntId)
        {
            if (string.IsNullOrEmpty(oldIntId) || string.IsNullOrEmpty(newIntId) || oldIntId == newIntId)
                return;
            IED ied = this as IED ?? this.GetParent<IED>();
            if (ied == null)
                return;

            ReplaceDAIReferences(ied, oldIntId, newIntId);
            if (newIntId == IntId)
                fileSet.UpdateIntIDInSetting(ied, oldIntId, this);
        }

        /// <summary>
        /// Takes the IntId of this unit out of the IEC 61850 mapping of ied (its own IED when
        /// null): the DAI references to it become unassigned. With processSetting, the settings
        /// that hold it are set to the null signal.
        /// </summary>
        public void RemoveIntID(IED ied, bool processSetting)
        {
            if (string.IsNullOrEmpty(IntId))
                return;
            ied = ied ?? this as IED ?? this.GetParent<IED>();
            if (ied == null)
                return;

            ReplaceDAIReferences(ied, IntId, DAI.defaultValue);
            if (processSetting)
                fileSet.UpdateIntIDInSetting(ied, IntId);
        }

        private static void ReplaceDAIReferences(IED ied, string oldIntId, string newIntId)
        {
            if (ied.IEC61850Config?.UserDOIs?.DOI == null)
                return;
            foreach (DAI dai in ied.IEC61850Config.UserDOIs.DOI.Where(doi => doi.DAI != null).SelectMany(doi => doi.DAI))
            {
                List<string> references = dai.References;
                if (references.Contains(oldIntId))
                    dai._references = string.Join(",", references.Select(reference => reference == oldIntId ? newIntId : reference));
            }
        }
        #endregion

        #region XML attribute access
        /// <summary>
        /// Text of the public field fieldName ("_name", "_desc"...), "" when the field is unknown
        /// or empty.
        /// </summary>
        public string GetXmlFieldValue(string fieldName)
        {
            FieldInfo field = GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public);
            return field?.GetValue(this)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Text of the property propertyName ("Name", "Desc"...; the case is not significant), null
        /// when the property is unknown or empty.
        /// </summary>
        public string GetXmlPropertyValue(string propertyName)
        {
            PropertyInfo property = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return property?.GetValue(this, null)?.ToString();
        }

        /// <summary>
        /// The XML attributes that identify this unit when IdElement lists them, else null.
        /// </summary>
        public string[] IdElementXmlAttribs()
        {
            string idElement = IdElement;
            if (string.IsNullOrEmpty(idElement) || idElement == "true" || idElement == "false")
                return null;
            return idElement.Split(',').Select(name => name.Trim()).Where(name => name.Length > 0).ToArray();
        }

        /// <summary>
        /// Value of the child Attrib named attribName, or else of the XML attribute of that name.
        /// </summary>
        public string GetAttributeValue(string attribName)
        {
            Attrib attrib = (getAllChildren ?? Enumerable.Empty<DataUnit>()).OfType<Attrib>().FirstOrDefault(at => at.Name == attribName);
            if (attrib != null)
                return attrib.Value?.ToString() ?? string.Empty;
            KeyValuePair<string, FieldInfo> field = DataUnitFieldInfos.FirstOrDefault(fi => fi.Key == attribName.ToLower());
            return field.Value?.GetValue(this) as string ?? string.Empty;
        }

        /// <summary>
        /// Clears the XML attributes that the unit takes from its model, so that it shows the
        /// model's values again. Name, Id, IntId, stereotype, order and tag stay; the root of a
        /// reset (isChild false) keeps its description too.
        /// </summary>
        public void ResetAllXmlProperies(bool isChild)
        {
            if (StereotypeModel == null)
                return;
            string[] kept = isChild
                ? new[] { XNames.NAME, XNames.ID, XNames.INTID, XNames.STEREOTYPE, DataUnitXmlProps.ORDER, DataUnitXmlProps.TAG }
                : new[] { XNames.NAME, XNames.ID, XNames.INTID, XNames.STEREOTYPE, DataUnitXmlProps.ORDER, DataUnitXmlProps.TAG, XNames.DESC };
            foreach (KeyValuePair<string, FieldInfo> field in DataUnitFieldInfos.Where(fi => !kept.Any(k => k.ToLower() == fi.Key)))
                field.Value.SetValue(this, null);
            constraintsOK = null;
        }

        /// <summary>
        /// Leaves a unit cloned from a model ready to take its own values: an Attrib loses the
        /// value and the reference of the model, and every unit its last constraint result.
        /// </summary>
        public void CleanAtributes()
        {
            constraintsOK = null;
            Attrib attrib = this as Attrib;
            if (attrib == null)
                return;
            attrib._value = string.Empty;
            attrib.Old_value = null;
            attrib.referencedElement = null;
            attrib.ReferencedElementsAttrib = null;
            attrib.ReferencedElementsValue = null;
        }

        /// <summary>
        /// Gives every Attrib below this unit its default value (its model's defaultValue, resolved
        /// as a Zpath or dictionary text), or an empty value when it has none. With setDummies, the
        /// Attribs of the templates (dummy items) that hang below this unit get theirs too: a
        /// template's Parent is this unit or one below it, but it is none of their children.
        /// </summary>
        public void SetChildrenAttribsValueToDefaultValue(bool setDummies = false)
        {
            IEnumerable<DataUnit> units = GetAllChildrenDeep();
            if (setDummies)
                units = units.Concat(dummies.Select(dummy => dummy.TryGetTarget(out DataUnit root) ? root : null).Where(root =>
                {
                    for (DataUnit ancestor = root?.Parent; ancestor != null; ancestor = ancestor.Parent)
                        if (ancestor == this)
                            return true;
                    return false;
                }).SelectMany(root => root.GetAllChildrenDeep()).ToList());
            foreach (Attrib attrib in units.OfType<Attrib>())
            {
                attrib._value = string.IsNullOrEmpty(attrib.DefaultValue) ? string.Empty : attrib.ProcessZpathOrDictionary(attrib.DefaultValue);
                attrib.OnPropertyChanged(nameof(Attrib.Value));
            }
        }
        #endregion

        #region SCL path
        /// <summary>
        /// The SCL path of this unit (see SolveSCLPath(string, bool)).
        /// </summary>
        public string SolveSCLPath(bool fcdaParse = true)
        {
            return SolveSCLPath(Sclpath, fcdaParse);
        }

        /// <summary>
        /// Turns sclPath, given for this unit, into a full SCL path: a path starting with '/'
        /// continues the path of the nearest ancestor that has one, and an empty path stays
        /// empty; the Zpaths written between "_#" and "#_" are evaluated from this unit (fcdaParse
        /// as in ZpathOperators.EvaluateContainedZpath), and each "{name}" is replaced by the value
        /// of the Attrib of that name nearest to this unit (among its children, then its
        /// ancestors' children).
        /// </summary>
        public string SolveSCLPath(string sclPath, bool fcdaParse = true)
        {
            string result = ZpathOperators.EvaluateContainedZpath(sclPath ?? string.Empty, this, fcdaParse);
            result = ReplaceSCLPathParameters(result);

            if (result.StartsWith("/"))
            {
                DataUnit ancestor = Parent;
                while (ancestor != null && string.IsNullOrEmpty(ancestor.Sclpath))
                    ancestor = ancestor.Parent;
                if (ancestor != null)
                    result = ancestor.SolveSCLPath(fcdaParse) + result;
            }
            return result;
        }

        private string ReplaceSCLPathParameters(string sclPath)
        {
            int start;
            while ((start = sclPath.IndexOf('{')) > -1)
            {
                int end = sclPath.IndexOf('}', start);
                if (end < 0)
                    break;
                string parameter = sclPath.Substring(start + 1, end - start - 1);
                Attrib found = null;
                for (DataUnit unit = this; unit != null && found == null; unit = unit.Parent)
                    found = (unit.getAllChildren ?? Enumerable.Empty<DataUnit>()).OfType<Attrib>().FirstOrDefault(at => at.Name == parameter);
                if (found == null)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("DataUnit - SolveSCLPath - parameter {" + parameter + "} not found for " + DataOperators.GetReferenceToElement(this));
                    break;
                }
                sclPath = sclPath.Substring(0, start) + found.Value + sclPath.Substring(end + 1);
            }
            return sclPath;
        }
        #endregion

        #region Triggers
        /// <summary>
        /// The triggers of this unit: its own, or else its model's.
        /// </summary>
        [XmlIgnore]
        public List<Trigger> Triggers
        {
            get { return _triggers ?? StereotypeModel?.Triggers; }
        }

        /// <summary>
        /// The triggers of this unit that run when its value is modified.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Trigger> OnModify
        {
            get { return (Triggers ?? Enumerable.Empty<Trigger>()).Where(trg => trg.Event == DataOperators.Triggers.ONMODIFY); }
        }

        /// <summary>
        /// Runs the actions of the triggers of this unit for triggerEvent ("OnNew", "OnModify",
        /// "OnDelete"...), each as the OnTrigger method of its name, called with this unit, the
        /// action's parameters, its error message and rxUnit (this unit when null). With
        /// actionNames, only the actions of those names run. The first action that fails stops
        /// the trigger: its error message is shown, the changes the actions of this call recorded
        /// in OnTrigger.UndoActionsCommands are undone and false is returned. True when every
        /// action worked, when the unit has no such trigger or while triggers are disabled.
        /// </summary>
        public bool FireTrigger(string triggerEvent, DataUnit rxUnit = null, string[] actionNames = null)
        {
            if (!DataOperators.TriggersEnabled || Triggers == null)
                return true;

            rxUnit = rxUnit ?? this;
            bool outermost = !DataOperators.TriggerInProcess;
            int undoMark = OnTrigger.UndoActionsCommands.Count;
            bool result = true;
            DataOperators.TriggerInProcess = true;
            try
            {
                foreach (Trigger trigger in Triggers.Where(trg => trg.Event == triggerEvent).ToList())
                {
                    foreach (Trigger.TAction action in trigger.Actions ?? new List<Trigger.TAction>())
                    {
                        if (actionNames != null && !actionNames.Contains(action.Name))
                            continue;

                        MethodInfo method = DataOperators.TriggerMethods.FirstOrDefault(mi => mi.Name == action.Name && mi.GetParameters().Length == 4);
                        bool actionResult;
                        if (method == null)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error executing trigger on Element " + DataOperators.GetReferenceToElement(this) + " Unknown action : " + action.Name);
                            actionResult = false;
                        }
                        else
                        {
                            try
                            {
                                actionResult = (bool)method.Invoke(null, new object[] { this, action.parameters(), action.ErrorMessage, rxUnit });
                            }
                            catch (TargetInvocationException ex)
                            {
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error executing trigger on Element " + DataOperators.GetReferenceToElement(this) + " Error on action : " + action.Name + " - " + ex.InnerException?.Message);
                                actionResult = false;
                            }
                        }

                        if (!actionResult)
                        {
                            if (!string.IsNullOrEmpty(action.ErrorMessage))
                                CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion(action.ErrorMessage));
                            result = false;
                            break;
                        }
                    }
                    if (!result)
                        break;
                }

                if (!result)
                {
                    while (OnTrigger.UndoActionsCommands.Count > undoMark)
                        OnTrigger.UndoActionsCommands.Pop().Execute();
                }
            }
            finally
            {
                if (outermost)
                {
                    DataOperators.TriggerInProcess = false;
                    OnTrigger.UndoActionsCommands.Clear();
                }
            }
            return result;
        }
        #endregion

        #region Constraints
        /// <summary>
        /// The constraints of this unit: its own, or else its model's.
        /// </summary>
        [XmlIgnore]
        public List<Constraint> Constraints
        {
            get { return _constraints ?? StereotypeModel?.Constraints; }
        }

        /// <summary>
        /// Result of the constraints of this unit; checked on first read after a change.
        /// </summary>
        [XmlIgnore]
        public bool ConstraintsOK
        {
            get
            {
                if (constraintsOK == null)
                    CheckConstraints();
                return constraintsOK ?? true;
            }
            set
            {
                constraintsOK = value;
                OnPropertyChanged(nameof(ConstraintsOK));
            }
        }

        /// <summary>
        /// Checks the constraints of this unit (only those whose action is in actionNames, when
        /// given), each as the Validate rule of its name called with this unit, its parameters and
        /// its error message. A failed rule shows its message as a validation error of the unit;
        /// a rule that passes clears the message it showed before. The result is kept in
        /// ConstraintsOK. Always true while constraints are disabled.
        /// </summary>
        public bool CheckConstraints(string[] actionNames = null)
        {
            bool result = true;
            if (DataOperators.ConstraintsEnabled && Constraints != null)
            {
                foreach (Constraint constraint in Constraints.ToList())
                {
                    if (actionNames != null && !actionNames.Contains(constraint.Action))
                        continue;

                    MethodInfo method = DataOperators.ValidationMethods.FirstOrDefault(mi => mi.Name == constraint.Action && mi.GetParameters().Length == 3
                                                                                             && mi.GetParameters()[0].ParameterType.IsInstanceOfType(this));
                    if (method == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error checking constraint on Element " + DataOperators.GetReferenceToElement(this) + " Unknown action : " + constraint.Action);
                        result = false;
                        continue;
                    }

                    object[] arguments = { this, constraint.parameters(), constraint.ErrorMessage };
                    bool passed;
                    try
                    {
                        passed = (bool)method.Invoke(null, arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ConstraintsError, CentralConsoleAndErrorManager.ErrorDetails.EXCEPTION,
                            "Constraint " + constraint.Action + " - Exception : " + ex.InnerException?.Message, this);
                        passed = false;
                    }

                    string message = arguments[2] as string;
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (message.StartsWith("trl:"))
                            message = UITextLookupConverter.Traduccion(message);
                        CentralConsoleAndErrorManager.RemoveAllErrorsWithMessageStartsWith(CentralConsoleAndErrorManager.ErrorType.ValidationError,
                            CentralConsoleAndErrorManager.ErrorDetails.WarningMin, message, this);
                        if (!passed)
                            CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ValidationError,
                                CentralConsoleAndErrorManager.ErrorDetails.WarningMin, message, this);
                    }
                    result &= passed;
                }
            }
            ConstraintsOK = result;
            return result;
        }

        /// <summary>
        /// True when reference (a "%...%" path) points to an existing unit; a reference that does
        /// not is reported. Always true while the check is disabled.
        /// </summary>
        public bool CheckValidReference(string reference)
        {
            if (!DataOperators.CheckValidReferenceEnabled)
                return true;
            if (DataOperators.GetReferencedElement(reference, this, false, false) != null)
                return true;
            CentralConsoleAndErrorManager.ThrowError(UITextLookupConverter.Traduccion("InvalidValue") + reference);
            return false;
        }
        #endregion

        #region Nested XML types
        /// <summary>
        /// One "par" element: a parameter of a trigger action, a constraint or a function.
        /// </summary>
        [Serializable]
        public class Parameter
        {
            [XmlText]
            public string Value { get; set; }
        }

        /// <summary>
        /// A "constraint" element: the Validate rule named by action, with its parameters and the
        /// message shown when it fails.
        /// </summary>
        [Serializable]
        public class Constraint
        {
            [XmlAttribute(XNames.ACTION)]
            public string Action { get; set; }

            [XmlElement(XNames.PARAMETER)]
            public List<Parameter> Parameters { get; set; }

            [XmlElement(XNames.ERRORMESSAGE)]
            public string ErrorMessage { get; set; }

            public string[] parameters()
            {
                return (Parameters ?? new List<Parameter>()).Select(par => par.Value).ToArray();
            }
        }

        /// <summary>
        /// A "Trigger" element: the actions that run on an event of the unit.
        /// </summary>
        [Serializable]
        public class Trigger
        {
            [XmlAttribute(XNames.EVENT)]
            public string Event { get; set; }

            [XmlElement(XNames.ACTION)]
            public List<TAction> Actions { get; set; }

            /// <summary>
            /// An "action" element: the OnTrigger method of its name, with its parameters and the
            /// message shown when it fails.
            /// </summary>
            [Serializable]
            public class TAction
            {
                [XmlAttribute(XNames.NAME)]
                public string Name { get; set; }

                [XmlElement(XNames.PARAMETER)]
                public List<Parameter> Parameters { get; set; }

                [XmlElement(XNames.ERRORMESSAGE)]
                public string ErrorMessage { get; set; }

                public string[] parameters()
                {
                    return (Parameters ?? new List<Parameter>()).Select(par => par.Value).ToArray();
                }
            }
        }
        #endregion
    }
}

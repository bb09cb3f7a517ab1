/*
 * Wraps a DataUnit model as a node in a view-model tree. Most properties read straight from
 * _model, while IsExpanded and IsSelected hold local state and raise change notification only when
 * their value really changes. Each node knows its Parent and Children, so lookups walk up the
 * parent chain (GetParent, IsSonOf) or down through the children (ChangeProperty,
 * GetAllChildrenDeep). The nested AtribCopier walks a source tree alongside a target DataUnit
 * tree, copying attribute values leaf by leaf and cloning insertable branches the target lacks.
 * Attributes in auto mode are collected during that walk and get their computed defaults only
 * after the walk ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.Infrastructure.ViewModel;

namespace IEDFeatures.ViewModels
{
    public abstract class CustomViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Protected, so a subclass can change it directly without raising the IsExpanded
        /// notification that the setter sends.
        /// </summary>
        protected bool _isExpanded;
        private bool _isSelected;

        /// <summary>
        /// The constructor does not assign _model, and every model-backed property dereferences it,
        /// so a subclass must set it before any of them is read.
        /// </summary>
        protected DataUnit _model;
        protected CustomViewModelBase _parent;
        /// <summary>
        /// Holds an explicit choice only; while it is null, SelectedChildType falls back to the
        /// first allowed type.
        /// </summary>
        private IDataType selectedChildType;

        protected CustomViewModelBase()
        {
        }

        public bool CanUndoRedo { get; set; }

        public virtual string Name
        {
            get { return _model.Name; }
        }

        public string Stereotype
        {
            get { return _model.Stereotype; }
        }

        public bool IsReadOnly
        {
            // This is an exact, case-sensitive match, while Editable below tests for a substring:
            // ValKind "RO" gives read-only and not editable, and any ValKind containing "Set"
            // counts as editable.
            get { return _model.ValKind == "RO"; }
        }

        public bool Editable
        {
            get { return _model.ValKind.Contains("Set"); }
        }

        public bool CanAddChildren
        {
            // Needs both an editable model and at least one allowed type flagged as user data.
            get { return Editable && AllowedTypes.Any(); }
        }

        public string Id
        {
            get { return _model.Id; }
        }

        public virtual bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public DataUnit Model
        {
            get { return _model; }
        }

        public CustomViewModelBase Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public IEnumerable<IDataType> AllowedTypes
        {
            get
            {
                // Only types whose Userdata is the string "true" are offered; a model with no type
                // yields an empty sequence rather than null.
                if (Model.ModelType() != null)
                    return Model.ModelType().AllowedTypes.Where(datatype => datatype.Userdata == "true");
                else
                    return Enumerable.Empty<IDataType>();
            }
        }

        public IDataType SelectedChildType
        {
            // The fallback is computed again on every read and is null when no types are allowed;
            // setting null restores the fallback.
            get { return selectedChildType ?? AllowedTypes.FirstOrDefault(); }
            set { selectedChildType = value; }
        }

        public DataUnit OwnType
        {
            get
            {
                // The stereotype model counts as a separate type only when its Desc differs from
                // the model's own; with equal descriptions the result is null.
                if (Model.StereotypeModel != null && Model.StereotypeModel.Desc != Model.Desc)
                    return Model.StereotypeModel;
                return null;
            }
        }

        public virtual IEnumerable<CustomViewModelBase> Children
        {
            // The base getter returns _children, which starts as an empty sequence.
            get { return _children; }
            protected set { _children = value; }
        }

        public IEnumerable<CustomViewModelBase> VisibleChildren
        {
            // Reads the backing field rather than the virtual Children, so it only sees what was
            // stored through the protected setter, filtered by each child model's Show flag.
            get { return _children.Where(child => child.Model.Show); }
        }

        public bool CanIBeRemoved
        {
            // A root node is never removable; otherwise its parent must be editable and its own
            // model must be flagged as user data.
            get { return Parent != null ? Parent.Editable && Model.Userdata == "true" : false; }
        }

        public bool HasOrder
        {
            get
            {
                // Writes a trace line on every read.
                TracerScreen.WriteLine("get HasOrder");
                return Model.HasOrder;
            }
        }

        public void ChangeProperty(string propertyName, object newValue)
        {
            // propertyName must name a public property on the runtime type; GetProperty returns
            // null for an unknown name, and the call below then fails.
            var propertyToChange = this.GetType().GetProperty(propertyName);
            ChangeProperty(propertyToChange, newValue);
        }

        private void ChangeProperty(PropertyInfo propertyToChange, object newValue)
        {
            // The same PropertyInfo is applied down the whole subtree, so every descendant must be
            // an instance of the property's declaring type or reflection throws.
            propertyToChange.SetValue(this, newValue, null);
            if (Children != null)
                foreach (var child in Children)
                {
                    child.ChangeProperty(propertyToChange, newValue);
                }
        }

        /// <summary>
        /// Copies the attribute values of this view model into the model of another one
        /// </summary>
        /// <param name="copyToStruct">View model whose model receives the values</param>
        public void CopyAttributeValues(CustomViewModelBase copyToStruct)
        {
            // An empty exception list means every shown, writable attribute in the tree is copied.
            AtribCopier.CopyAttribs(this, copyToStruct.Model, new string[0]);
        }

        public IEnumerable<CustomViewModelBase> GetAllChildrenDeep()
        {
            return Children.GetChildren(n => n.Children);
        }

        public bool IsSonOf(string parentName)
        {
            // Checks every ancestor, not only the direct parent: for the chain A, B, C,
            // C.IsSonOf("A") tests B's name, then A's, and returns true; at the root it returns
            // false.
            return Parent != null && (Parent.Name == parentName || Parent.IsSonOf(parentName));
        }

        public T GetParent<T>() where T : class
        {
            // The search starts at Parent, so the node itself is never returned even if it is a T;
            // the result is the nearest matching ancestor, or null.
            if (Parent == null)
            {
                return null;
            }

            var parent = Parent as T;
            return parent ?? Parent.GetParent<T>();
        }

        public void SetGroupOfElementAsSelected()
        {
            // A GroupVM ancestor takes precedence: it is marked selected and the RsGroupVM path is
            // not tried.
            var groupVM = this.GetParent<GroupVM>();
            if (groupVM != null)
            {
                groupVM.IsSelected = true;
                return;
            }

            var rsGroupVM = this.GetParent<RsGroupVM>();
            if (rsGroupVM != null)
            {
                // An RsGroupVM is selected by assigning it to the enclosing StereotypedGroup's
                // SelectedGroup instead of through IsSelected; with neither ancestor, nothing
                // changes.
                StereotypedGroup parent = rsGroupVM.GetParent<StereotypedGroup>();
                if (parent != null)
                    parent.SelectedGroup = rsGroupVM;
            }
        }
        /// <summary>
        /// Defaults to empty so that Children and VisibleChildren can be enumerated before a
        /// subclass fills them.
        /// </summary>
        protected IEnumerable<CustomViewModelBase> _children = Enumerable.Empty<CustomViewModelBase>();

        
        /// <summary>
        /// Data manager is not intended to copy attributes from RO groups, but we can do it in a proper way
        /// </summary>
        public static class AtribCopier
        {
            /// <summary>
            /// Static and shared by all copies: the view-model CopyAttribs clears it first and
            /// applies it last, while the DataUnit overload neither fills nor reads it.
            /// </summary>
            static readonly List<Attrib> AutoValueAttribs = new List<Attrib>();


            /// <summary>
            /// Leaf case: a source AttributeVM paired with a target Attrib; any other pairing walks
            /// the source's Children. Recursive calls omit copyStructure, so it stays true at every
            /// level below.
            /// </summary>
            static void ProcessAttribs(CustomViewModelBase copyFromStruct, DataUnit copyToStruct, string[] exceptions, bool copyStructure = true)
            {
                if (copyFromStruct is AttributeVM && copyToStruct is Attrib)
                {
                    // Exceptions are matched against the target's Name; a match skips that
                    // attribute only.
                    if (exceptions.Any(except => except == copyToStruct.Name))
                        return;

                    AttributeVM copyFrom = (AttributeVM)copyFromStruct;
                    Attrib copyTo = (Attrib)copyToStruct;
                    if (copyFrom.Model.Show && copyTo.ValKind != "RO")
                    {
                        // Only the raw _value is copied; auto-mode targets are queued instead and
                        // keep their current value until CopyAttribs sets it.
                        if (!(copyFrom.ModeAuto)) copyTo.Value = copyFrom.ModelAtrib._value;
                        else AutoValueAttribs.Add(copyTo);
                    }
                    return;
                }

                foreach (var fromChild in copyFromStruct.Children)
                {

                    DataUnit toChild;
                    // Under a read-only source parent, the target child is matched by Id among the
                    // target's children, and SingleOrDefault throws if two share that Id;
                    // otherwise the model finds its own equivalent.
                    if (fromChild.Parent.Model.ValKind == "RO")
                    {
                        toChild = copyToStruct.getAllChildren.Where(child => child.Id == fromChild.Id).SingleOrDefault();

                    }
                    else
                    {
                        toChild = fromChild.Model.GetEquivalentChild(copyToStruct);
                    }
                    
                    //Not found in the target: copy the structure
                    if (toChild == null && copyStructure && fromChild.Model.IsInsertable())
                    {
                        // A branch missing from the target is cloned whole under copyToStruct, and
                        // the walk does not descend into it.
                        DataOperators.CloneDataUnit(fromChild.Model, copyToStruct);
                    }
                    else if (toChild != null)
                        ProcessAttribs(fromChild, toChild, exceptions);
                }
            }
            /// <summary>
            /// Mirrors the view-model overload on plain models: it walks getAllChildren, tests Show
            /// on the source attribute itself and has no auto-mode deferral.
            /// </summary>
            static void ProcessAttribs(DataUnit copyFromStruct, DataUnit copyToStruct, string[] exceptions, bool copyStructure = true)
            {
                if (copyFromStruct is Attrib && copyToStruct is Attrib)
                {
                    if (exceptions.Any(except => except == copyToStruct.Name))
                        return;
                    Attrib copyFrom = (Attrib)copyFromStruct;
                    Attrib copyTo = (Attrib)copyToStruct;
                    if (copyFrom.Show && copyTo.ValKind != "RO")
                    {
                        copyTo.Value = copyFrom._value;
                    }
                    return;
                }
                foreach (var fromChild in copyFromStruct.getAllChildren)
                {

                    DataUnit toChild;
                    if (fromChild.Parent.ValKind == "RO")
                    {
                        toChild = copyToStruct.getAllChildren.Where(child => child.Id == fromChild.Id).SingleOrDefault();
                    }
                    else
                    {
                        toChild = fromChild.GetEquivalentChild(copyToStruct);
                    }

                    //Not found in the target: copy the structure
                    if (toChild == null && copyStructure && fromChild.IsInsertable())
                    {
                        DataOperators.CloneDataUnit(fromChild, copyToStruct);
                    }
                    else if (toChild != null)
                        ProcessAttribs(fromChild, toChild, exceptions);
                }

            }
            public static void CopyAttribs(CustomViewModelBase copyFromStruct, DataUnit copyToStruct, string[] exceptions)
            {
                // Order matters: the list is cleared, filled during the walk, and the queued
                // defaults are computed only after every other value has been written.
                AutoValueAttribs.Clear();
                ProcessAttribs(copyFromStruct, copyToStruct, exceptions);
                AutoValueAttribs.ForEach(at => at.Value = at.ProcessZpathOrDictionary(at.DefaultValue));
            }

            public static void CopyAttribs(DataUnit copyFromStruct, DataUnit copyToStruct, string[] exceptions)
            {
                // Attributes in auto mode are copied like any other here, because this overload
                // has no deferral.
                ProcessAttribs(copyFromStruct, copyToStruct, exceptions);
            }

        }
    }
}

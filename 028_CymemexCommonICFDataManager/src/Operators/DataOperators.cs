/*
 * Static helpers that build, clone, insert, remove, reorder and look up elements of the DataUnit
 * tree, and that check IED names and identifiers during import. Creation runs through AddDataUnit
 * or CloneDataUnit. Both build nodes from stereotype models through NewDataUnit,
 * SetChildrenStructure and SetHierarchy, check constraints and add through
 * ObservableCollectionMethodHandler. They then fire OnNew on the element, OnModify on its parent
 * and OnNew on its descendants, undoing the add when a step fails. Removal mirrors this: OnDelete,
 * removal from the collection, descendant triggers, sibling renumbering and OnModify on the
 * parent. References are '%'-delimited, '.'-separated id paths in which '$' stands for the
 * enclosing IED, and '#'-delimited strings go to ZpathOperators. Public static flags such as
 * TriggersEnabled and TriggerInProcess are shared state; CheckUpdateIEDName switches
 * TriggersEnabled off while it runs and sets it back at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Practices.Unity;
using SelectIdentifier;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.XMLLibrary;

namespace Cymemex.Common.ICFDataManager.Operators
{
    /// <summary>
    ///     Class that contains static methods that manage IICFElement tree
    /// </summary>
    public static class DataOperators
    {
        /// <summary>
        ///     ONNEW, ONDELETE, ONMODIFY, ONRELATEDELEMENTADDED, ONRELATEDELEMENTDELETED, ONRELATEDELEMENTMODIFIED,ONFINAL
        /// </summary>
        public struct Triggers
        {
            /// <summary>
            ///     OnNew
            /// </summary>
            public const string ONNEW = "OnNew";

            /// <summary>
            ///     OnDelete
            /// </summary>
            public const string ONDELETE = "OnDelete";

            /// <summary>
            ///     OnModify
            /// </summary>
            public const string ONMODIFY = "OnModify";

            /// <summary>
            ///     OnRelatedElementAdded
            /// </summary>
            public const string ONRELATEDELEMENTADDED = "OnRelatedElementAdded";

            /// <summary>
            ///     OnRelatedElementDeleted
            /// </summary>
            public const string ONRELATEDELEMENTDELETED = "OnRelatedElementDeleted";

            /// <summary>
            ///     OnRelatedElementModified
            /// </summary>
            public const string ONRELATEDELEMENTMODIFIED = "OnRelatedElementModified";

            /// <summary>
            ///     ONFINAL
            /// </summary>
            public const string ONFINAL = "OnFinal";
        }

        /// <summary>
        /// Outcome of CheckIEDIdentifier and CheckIEDName. unique means no clash, repeated means an
        /// IED in the searched ICF carries the value, and repeatedVirtual means an Item in an SCU's
        /// IED database carries it (the node its itemIEDZPath selects). Callers test these values
        /// with == 0 and != 0, so unique has to stay zero.
        /// </summary>
        public enum iedExistanceOpts
        {
            unique = 0,
            repeated = 1,
            repeatedVirtual = 2,
        }

        /// <summary>
        ///     Enables trigger execution.
        /// </summary>
        public static bool TriggersEnabled = true;

        /// <summary>
        ///     Enables ControlOnChange function for each attribute, i.e. validating data before writing in the attribs.
        /// </summary>
        public static bool ConstraintsEnabled = true;

        /// <summary>
        ///     Attribs that contains Reference string will check if the reference is valid before being able to write the attrib
        ///     Value
        /// </summary>
        public static bool CheckValidReferenceEnabled = true;

        /// <summary>
        ///     Remove data unit with references will check if the reference is valid before being able to remove it.
        /// </summary>
        public static bool CheckReferencesOnRemoveDataUnitEnabled = true;

        /// <summary>
        ///     Each trigger sets true when trigger execution beggins, and sets false when it finishes. It
        ///     points out whether some trigger is being processed or not
        /// </summary>
        public static bool TriggerInProcess = false;

        /// <summary>
        ///     DataUnit reference delimiter
        /// </summary>
        public const char referencesDelimiter = '%';

        /// <summary>
        ///     DataUnit reference delimiter
        /// </summary>
        public const string referencesDelimiterString = "%";

        /// <summary>
        ///     Element Id delimiter
        /// </summary>
        public const char IdsSeparator = '.';

        /// <summary>
        ///     Element Id delimiter
        /// </summary>
        public const string IdsSeparatorString = ".";

        /// <summary>
        ///     DICT / VARIOS reference function and parameters delimiter
        /// </summary>
        public const char FunctionDelimiter = '?';

        /// <summary>
        ///     DICT / VARIOS reference function and parameters delimiter
        /// </summary>
        public const string FunctionDelimiterString = "?";

        /// <summary>
        ///     ZPATH function identifier
        /// </summary>
        public const char ZpathDelimiter = '#';

        /// <summary>
        ///     ZPATH function identifier
        /// </summary>
        public const string ZpathDelimiterString = "#";

        /// <summary>
        ///     Coma character
        /// </summary>
        public const char Coma = ',';

        /// <summary>
        ///     Dot character
        /// </summary>
        public const char DotChar = '.';

        /// <summary>
        ///     Coma string
        /// </summary>
        public const string ComaString = ",";

        /// <summary>
        ///     Open Curly bracket character
        /// </summary>
        public const string OpenCurlyBracketString = "{";

        /// <summary>
        ///     Close Curly bracket character
        /// </summary>
        public const string CloseCurlyBracketString = "}";

        /// <summary>
        ///     Char used to identify that ZPath must be evaluated on the ZPath evaluator.
        /// </summary>
        public const string SCLPathIdentification = "|scl_value|";

        /// <summary>
        ///     String used on a reference path to point to the current IED.
        /// </summary>
        public const string ReferenceToCurrentIED = "$";

        /// <summary>
        ///     Char used to identify that Signal is a digital Null signal.
        /// </summary>
        public const string NullDigSignal = "00007fff";

        /// <summary>
        ///     Char used to identify that Signal is an analog Null signal.
        /// </summary>
        public const string NullAnalogSignal = "080001ff";

        /// <summary>
        /// Held as an array because that is the form string.Split takes for string separators;
        /// splitting "{a},{b}" on it gives "{a" and "b}".
        /// </summary>
        public static string[] LlaveComaLlave = { "},{" };

        /// <summary>
        ///     String that identifies the ID of an ied.
        /// </summary>
        public static string TagIEDIdentfier = "IED_id";

        /// <summary>
        ///     String that identifies the name(or description) of an ied.
        /// </summary>
        public static string TagIEDName = "IED_name";

        /// <summary>
        ///     String that identifies the Virtual IED atrib.
        /// </summary>
        public static string TagVirtual = "Virtual";

        /// <summary>
        ///     String that identifies the ComsPort atrib.
        /// </summary>
        public static string TagComsPort = "ComsPort";

        /// <summary>
        /// Resolved once from the Unity container when the class is first used; if resolution fails
        /// there, the type initializer fails and every later use of DataOperators throws.
        /// </summary>
        private static readonly IUIWindowDialogService dialogService =
            UnitySingleton.Container.Resolve<IUIWindowDialogService>();

        /// <summary>
        /// Public static methods of Validate, collected by reflection once at type initialization
        /// and shared by every caller.
        /// </summary>
        public static MethodInfo[] ValidationMethods = typeof(Validate).GetMethods(BindingFlags.Static | BindingFlags.Public);

        /// <summary>
        /// Public static methods of OnTrigger, gathered once in the same way.
        /// </summary>
        public static MethodInfo[] TriggerMethods = typeof(OnTrigger).GetMethods(BindingFlags.Static | BindingFlags.Public);

        /// <summary>
        /// Public static methods of Functions, gathered once in the same way.
        /// </summary>
        public static MethodInfo[] FuntionMethods = typeof(Functions).GetMethods(BindingFlags.Static | BindingFlags.Public);

        /// <summary>
        ///     Clones a given DataUnitObject and return a list of DataUnits.
        /// </summary>
        /// <param name="dataUnitToClone">IICFElement to be cloned.</param>
        /// <param name="amount">The amount of clones that should be made.</param>
        /// <returns>List of DataUnits</returns>
        public static List<DataUnit> CloneDataUnit(this DataUnit dataUnitToClone, int amount)
        {
            // The runtime type is kept so that each copy deserializes as the same subclass rather
            // than as DataUnit; the cast in the loop relies on that.
            Type type = dataUnitToClone.GetType();

            // Serializing once and deserializing once per copy gives independent objects that
            // share no references with the source or with each other. An amount of zero or less
            // returns an empty list.
            XmlNode serializedObj = dataUnitToClone.SerializeObjectToXmlNode(); //create serialized intermediate object
            var result = new List<DataUnit>();
            for (int i = 0;
                 i < amount;
                 i++)
            {
                result.Add((DataUnit)serializedObj.DeSerializeXmlNodeToObject(type));
            }
            return result;
        }

        /// <summary>
        ///     Clones a given DataUnitObject on the given parent and add it as the parent Child.
        /// </summary>
        /// <param name="dataUnitToClone">DataUnit to clone.</param>
        /// <param name="parent">Parent where to add the iCloned icf.</param>
        /// <param name="amount">The amount of clones that should be made.</param>
        /// <param name="add2Parent">If the cloned element should be inserted on its parent.</param>
        /// <param name="resetExternalRefs"></param>
        /// <param name="resetXMLProperties"></param>
        /// <returns>Returns the clone IICF item</returns>
        public static IList<DataUnit> CloneDataUnit(this DataUnit dataUnitToClone, DataUnit parent, int amount = 1,
            bool add2Parent = true, bool resetExternalRefs = false, bool resetXMLProperties = false)
        {
            // The current override cursor is saved so that both the early return and the final
            // return can put it back.
            Cursor prev = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // The copies are made up front with no parent; the parent link, ids and triggers are
            // added only in the steps below.
            List<DataUnit> cloned = CloneDataUnit(dataUnitToClone, amount);

            IDataType stereoModel = null;

            //Only needed to CloneScuBayData function due to predefined children hierarchy
            if (parent != null && dataUnitToClone.Stereotype != null)
            {
                // When there is both a parent and a stereotype, one model is looked up in the
                // parent's allowed types (see GetStereotypeModel) and given to every copy. If no
                // model is found, the whole clone is aborted with null.
                stereoModel = GetStereotypeModel(parent, dataUnitToClone.Stereotype);
                if (stereoModel == null)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error on CloneDataUnit: StereoType " +
                                                                      dataUnitToClone.Stereotype + " not found.");
                    MouseExt.SafeOverrideCursor(prev);
                    return null;
                }
            }

            // The parent link and the subtree's Parent links are set before models are assigned;
            // SetStereotypeModels reads element.ICF for every node.
            foreach (DataUnit clone in cloned)
            {
                clone.Parent = parent;
                // ReSharper disable once PossibleNullReferenceException
                SetHierarchy(clone);
                // Without a shared model, each node is matched individually through the ICF's
                // stereotype table.
                if (stereoModel == null)
                {
                    SetStereotypeModels(clone);
                }
                else
                {
                    clone.StereotypeModel = stereoModel as DataUnit;
                    clone.SetChildrenStereotypeModel(false);
                }
            }

            // With no parent, or with add2Parent false, the copies come back detached: the parent
            // link and models are set, but no id, order, collection insert or triggers.
            if (parent != null && add2Parent)
            {
                // Indivisible is compared as text, and only exactly "true" counts. For indivisible
                // sources, RO Auto attributes keep their copied values, and OnNew failures in
                // children undo the copy.
                bool parentIndivisible = dataUnitToClone.Indivisible == "true";
                var typeToHandle = dataUnitToClone.GetType();

                // One handler is built for the source's runtime type and reused for every copy
                // inserted into the parent.
                var objCollection = new ObservableCollectionMethodHandler(parent, typeToHandle);

                // Path prefix of the source without the closing '%'. For a source with Id 3 under
                // group G in an IED it reads "%$.G.3", because the source itself is passed as
                // reference element and so its IED is written as '$'.
                string idPath = GetReferenceToElement(dataUnitToClone, dataUnitToClone).TrimEnd('%');

                for (int i = 0; i < cloned.Count; i++)
                {
                    // The copy's descendants are captured in deep order before any change, so the
                    // attribute pass and the OnNew pass below work on its original subtree.
                    DataUnit[] allChildren = cloned[i].GetAllChildrenDeepOrdered().ToArray();

                    //Dynamic list complexAttributes have to set their lists correctly in order to be able to add complex attributes.
                    allChildren.OfType<DynamicListComplexAttrib>().ForEach(d => { d.UpdateComplexAttribList(); });

                    // The copy and all its descendants reset their XML properties; the flag passed
                    // is false for the copy and true for the descendants.
                    if (resetXMLProperties)
                    {
                        cloned[i].ResetAllXmlProperies(false);
                        allChildren.ForEach(child => child.ResetAllXmlProperies(true));
                    }

                    // Order and Id are taken from the parent's existing children before the copy
                    // is inserted; for example, sibling Ids 0,1,3 give the copy Id 2.
                    SetNextOrderNumber(cloned[i]);

                    cloned[i].Id = GetNextID(parent);

                    // The copy's own path, built relative to the parent so that it uses the same
                    // '$' form as idPath, for example "%$.G.2".
                    string newidPath = GetReferenceToElement(cloned[i], parent).TrimEnd('%');

                    var attribs = allChildren.OfType<Attrib>().ToArray();

                    var attribsWithOtherClonedRef = new List<Attrib>();

                    foreach (var at in attribs)
                    {
                        //Forces RO attribs that are in mode Auto to be reseted.
                        if (!parentIndivisible && at.ValKind == "RO" && at.Config == "Auto")
                        {
                            // Only for divisible sources: read-only attributes configured Auto are
                            // reset instead of carrying the source's values.
                            at.ResetAttrib();
                        }

                        //Processes new value to substitute references if needed.
                        if (at.ValKind != "RO")
                        {
                            // Writable attributes have their raw backing value run through
                            // ProcessZpathOrDictionary; RO attributes keep the copied text.
                            at._value = at.ProcessZpathOrDictionary(at._value);
                        }
                        // Only complete "%...%" references are rewritten. The value ends with '%'
                        // and idPath does not, so a value that starts with idPath is always longer
                        // than it, and reading the character at idPath.Length stays in range.
                        if (at._value.StartsAndEndsWith("%"))
                        {
                            // The boundary check stops "%$.G.31.A%" from matching the prefix
                            // "%$.G.3": the next character must be '.' or '%'. A match such as
                            // "%$.G.3.A%" becomes "%$.G.2.A%" for a copy with Id 2.
                            if (at._value.StartsWith(idPath) &&
                                (at._value[idPath.Length] == IdsSeparator || at._value[idPath.Length] == referencesDelimiter))
                            {
                                at._value = at._value.Replace(idPath, newidPath);
                            }
                            else if (resetExternalRefs)
                            {
                                // When resetExternalRefs is set, references pointing outside the
                                // cloned subtree are blanked, and those attributes are then left
                                // out of the constraint check and the OnModify pass.
                                at._value = string.Empty;
                                attribsWithOtherClonedRef.Add(at);
                            }
                        }
                    }
                    attribs = attribs.Except(attribsWithOtherClonedRef).ToArray();


                    // All remaining attributes must pass their constraints, and the parent must
                    // pass CheckConstraints(null), before the copy is inserted.
                    if (attribs.All(at => at.ConstraintsOK) && parent.CheckConstraints(null))
                    {
                        // Insertion goes through the handler for the source's type, so the
                        // parent's collection for that type receives the copy.
                        objCollection.InvokeAdd(cloned[i]);

                        //First call the OnNew Trigger to properly initialize the element with its default values, then call OnModify
                        //That uses the default values previously set.
                        if (cloned[i].FireTrigger(Triggers.ONNEW, null, null) &&
                            parent.FireTrigger(Triggers.ONMODIFY, null, null))
                        {
                            // Descendant OnNew runs after the copy's own OnNew and the parent's
                            // OnModify. FireTriggersOnAll keeps going after a failure and also
                            // fires OnModify on each descendant's parent. A failing descendant
                            // only undoes the copy when the source is indivisible.
                            bool childrenWorked = FireTriggersOnAll(allChildren, Triggers.ONNEW);
                            if (!parentIndivisible || childrenWorked)
                            {
                                FireTriggersOnAll(attribs, Triggers.ONMODIFY);
                                // The copy receives its IntId only after every trigger succeeded,
                                // and continue skips the rollback below.
                                cloned[i].SetIntID();
                                continue;
                            }
                        }
                    }


                    // Reached on any failure for copy i. That copy is removed with its OnDelete
                    // result ignored, the entries from i onward are dropped from the list, and the
                    // loop stops. Copies before i stay in the parent and are returned; with three
                    // copies and a failure on the second, the result holds one element.
                    RemoveDataUnit(cloned[i], bypassTriggerOnElement: true);
                    cloned.RemoveRange(i, cloned.Count - i);
                    break;
                }
            }
            MouseExt.SafeOverrideCursor(prev);
            return cloned;
        }

        /// <summary>
        ///     Removes a dataUnit Object, recreate its Id and raise an OnDelete Trigger.
        /// </summary>
        /// <param name="dataUnitsToRemove"></param>
        /// <returns>Returns the list of actually removed DataUnits</returns>
        public static IList<DataUnit> RemoveDataUnit(IList<DataUnit> dataUnitsToRemove)
        {
            // An empty input returns an empty list at once, before the reference check or the
            // cursor change.
            var removedDataUnits = new List<DataUnit>();
            if (dataUnitsToRemove.Count == 0)
            {
                return removedDataUnits;
            }

            // The where-used check runs once for the whole batch. If something refers to the
            // elements, the user is asked: an explicit false cancels everything and returns an
            // empty array, while true or null lets the removal go on.
            if (CheckReferencesOnRemoveDataUnitEnabled && DataSource.referenceChecker != null)
            {
                ReferenceChecker.UsedRefsInfo analysis = DataSource.referenceChecker.CheckWhereUsedAsReference(dataUnitsToRemove, false);

                if (analysis.HasInfo)
                {
                    bool? refCheckResult = DataSource.referenceChecker.ShowWhereUsedAsReferenceModal(analysis);
                    if (refCheckResult == false)
                    {
                        return new DataUnit[0];
                    }
                }
            }

            Cursor prev = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // Each element goes through the per-element overload with its triggers. ToList runs
            // the removals immediately and keeps only the elements whose removal succeeded.
            removedDataUnits = dataUnitsToRemove.Where(du => RemoveDataUnit(du, false)).ToList();

            MouseExt.SafeOverrideCursor(prev);
            return removedDataUnits;
        }

        /// <summary>
        /// Sends a single element through the list overload, so the reference check and the
        /// confirmation apply to it too. Returns the elements actually removed: none or that one.
        /// </summary>
        public static IList<DataUnit> RemoveDataUnit(this DataUnit dataUnitToRemove)
        {
            return RemoveDataUnit(
                new List<DataUnit>(dataUnitToRemove.AsEnumerable()));
        }

        /// <summary>
        /// OnDelete always fires first because it is the left operand of ||; bypassTriggerOnElement
        /// only makes its failure be ignored. On success the element leaves its parent's
        /// collection, descendants get OnDelete (each also firing OnModify on its own parent),
        /// later siblings are renumbered and the parent gets OnModify. Inside an IED that has
        /// IEC61850Config and SCL, IntIds of the removed subtree are released and the settings
        /// updated. Returns false only when OnDelete failed and no bypass was asked for.
        /// </summary>
        public static bool RemoveDataUnit(this DataUnit dataUnitToRemove, bool bypassTriggerOnElement,
            bool doNotFireChildrenTriggers = false)
        {
            Cursor prev = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            //Tries to fire trigger on element, and if unsusccessful, doesn't remove element.
            if (dataUnitToRemove.FireTrigger(Triggers.ONDELETE) || bypassTriggerOnElement)
            {
                List<DataUnit> children = null;
                Type childrenTypeList = dataUnitToRemove.GetType();

                // The handler picks the parent's collection from the element's runtime type, the
                // same pairing used on insertion.
                var objCollection = new ObservableCollectionMethodHandler(dataUnitToRemove.Parent, childrenTypeList);
                objCollection.InvokeRemove(dataUnitToRemove);

                //If trigger on element is fired, proceed with the removal, and fire triggers on all chlidren.

                if (!doNotFireChildrenTriggers)
                {
                    // Descendants are collected here only when their triggers will fire. With
                    // doNotFireChildrenTriggers set, the list is built later, and only if the
                    // IntId branch needs it.
                    children = dataUnitToRemove.GetAllChildrenDeep().ToList();
                    FireTriggersOnAll(children, Triggers.ONDELETE);
                }

                // Siblings ordered after the removed element move down by one, so the orders stay
                // contiguous.
                ReorderOnRemove(dataUnitToRemove);
                dataUnitToRemove.Parent.FireTrigger(Triggers.ONMODIFY);

                //Launch this method only if it has IecModel, really a scl model so it is an IED, and it is not a virtualIED.

                var testingIed = dataUnitToRemove.GetParent<IED>();
                // Elements whose ancestor IED lacks IEC61850Config or SCL skip the IntId
                // bookkeeping.
                if (testingIed != null && testingIed.IEC61850Config != null && testingIed.SCL != null)
                {
                    //If children is null, retrieve all children deep.
                    children = children ?? dataUnitToRemove.GetAllChildrenDeep().ToList();

                    // ConcatSingle adds the removed element itself to its descendants; elements
                    // without an IntId are skipped.
                    foreach (DataUnit element in children.ConcatSingle(dataUnitToRemove).Where(du =>
                        !string.IsNullOrEmpty(du.IntId)))
                    {
                        element.RemoveIntID(null, processSetting: false);
                    }

                    string intIdstring = dataUnitToRemove.IntId;
                    if (!string.IsNullOrEmpty(intIdstring))
                    {
                        fileSet.UpdateIntIDInSetting(testingIed, intIdstring);
                    }
                }

                MouseExt.SafeOverrideCursor(prev);
                return true;
            }

            MouseExt.SafeOverrideCursor(prev);
            return false;
        }

        /// <summary>
        /// Removes without the reference check or the confirmation, and ignores an OnDelete
        /// failure; descendant triggers and sibling renumbering still run.
        /// </summary>
        public static void FastRemoveDataUnit(DataUnit dataUnitToRemove)
        {
            RemoveDataUnit(dataUnitToRemove, bypassTriggerOnElement: true);
        }

        /// <summary>
        /// Adds one element and returns it, or returns null when nothing could be added. A null
        /// stereoType picks the first allowed type of the parent's model.
        /// </summary>
        public static DataUnit AddDataUnit(this DataUnit parent, string stereoType = null,
            IList<OnTrigger.AttribInfo> xmlAttribInfoList = null, IList<OnTrigger.AttribInfo> attribNameOrZPathInfoList = null)
        {
            return AddDataUnit(parent, stereoType, 1, xmlAttribInfoList, attribNameOrZPathInfoList).SingleOrDefault();
        }

        /// <summary>
        /// Creates up to amount children. Each new element must pass its constraints before
        /// insertion and its triggers after. The first failure removes that element if it was
        /// already inserted and stops the loop, so elements added earlier remain and are returned.
        /// </summary>
        public static IList<DataUnit> AddDataUnit(this DataUnit parent, string stereoType, int amount,
            IList<OnTrigger.AttribInfo> xmlAttribInfoList = null, IList<OnTrigger.AttribInfo> attribNameOrZPathInfoList = null)
        {
            Cursor prev = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // A missing model is reported and an empty list is returned, leaving the tree
            // untouched.
            IDataType stereotypeModel = GetStereotypeModel(parent, stereoType);
            if (stereotypeModel == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error on AddDataUnit: StereoType " + stereoType +
                                                                  " not found.");
                MouseExt.SafeOverrideCursor(prev);
                return new List<DataUnit>();
            }

            var cloned = new List<DataUnit>();
            // New elements are instances of the model class's base type, the same type NewDataUnit
            // creates, so the handler targets that collection on the parent.
            Type typeToHandle = stereotypeModel.GetType().BaseType;
            var objCollection = new ObservableCollectionMethodHandler(parent, typeToHandle);

            for (int i = 0;
                 i < amount;
                 i++)
            {
                // NewDataUnit already sets the parent, Id and order; the element is not in the
                // parent's collection yet.
                DataUnit addedDu = NewDataUnit(parent, stereotypeModel, xmlAttribInfoList, attribNameOrZPathInfoList);

                //Only needed to CloneScuBayData function due to predefined children hierarchy
                if (parent.Stereotype == null)
                {
                    // A parent without a stereotype cannot supply one through its model, so the
                    // new element takes the stereotype name directly from the model that was
                    // found.
                    addedDu._stereotype = stereotypeModel.Stereotype;
                }

                // The descendant list is taken before insertion and triggers, so anything an OnNew
                // trigger adds later is not part of the descendant OnNew pass.
                List<DataUnit> allChildren = addedDu.GetAllChildrenDeep().ToList();
                // Only Auto-configured attributes are checked here, together with the parent's and
                // the new element's own constraints. A failure stops the loop before this element
                // is inserted.
                if (!allChildren.OfType<Attrib>().Where(at => at.Config == "Auto").All(at => at.ConstraintsOK) ||
                    !parent.CheckConstraints() || !addedDu.CheckConstraints())
                {
                    break; //Parent and added element must be valid constraints-wise in order to be able to be added
                }

                objCollection.InvokeAdd(addedDu);

                // Config set and then Reset because the element will never will be set Auto by the user. It's set in a trigger, and then
                // Gets put Fixed or Reset and viceversa. Config is just used to force the reset of the element.
                if (TriggerInProcess)
                {
                    addedDu.Config = "Auto";
                }
                // The element's OnNew runs before the parent's OnModify. If either fails, the
                // element is taken out again with its OnDelete result ignored.
                if (!addedDu.FireTrigger(Triggers.ONNEW) || !parent.FireTrigger(Triggers.ONMODIFY))
                {
                    RemoveDataUnit(addedDu, bypassTriggerOnElement: true);
                    break;
                }
                //Called after OnNew so it receives the element with its trigger defaults values set already, so they can be used on children
                bool childrenWorked = FireTriggersOnAll(allChildren, Triggers.ONNEW);

                //All variables on indivisible children must be on trigger OnNew.
                if (addedDu.Indivisible == "true" && !childrenWorked)
                {
                    RemoveDataUnit(addedDu, bypassTriggerOnElement: true);
                    break;
                }

                // An IntId is assigned only to elements that passed every step, and only those are
                // returned.
                addedDu.SetIntID();

                cloned.Add(addedDu);
            }

            MouseExt.SafeOverrideCursor(prev);
            return cloned;
        }

        /// <summary>
        /// Two cases. If the parent has no stereotype, or one missing from the dictionary,
        /// stereoType is looked up directly in the ICF dictionary; the result is null when it is
        /// absent or null. Otherwise the parent's model limits the choice to its AllowedTypes: null
        /// takes the first allowed type, and a name takes the single allowed type with that
        /// stereotype, throwing if two share it. For a parent model allowing A then B, a null
        /// stereoType yields A.
        /// </summary>
        private static IDataType GetStereotypeModel(DataUnit parent, string stereoType)
        {
            IDataType stereotypeModel = null;
            // Both cases read the stereotype table from the parent's ICF, not from DataSource.ICF.
            ICFModel currentICF = parent.ICF;
            if (parent.Stereotype == null || !currentICF.Stereotypes.StereotypesDictionary.ContainsKey(parent.Stereotype))
            {
                if (stereoType != null && currentICF.Stereotypes.StereotypesDictionary.ContainsKey(stereoType))
                {
                    stereotypeModel = currentICF.Stereotypes.StereotypesDictionary[stereoType];
                }
            }
            else
            {
                IDataType modeloClase = currentICF.Stereotypes.StereotypesDictionary[parent.Stereotype];

                if (stereoType == null)
                {
                    stereotypeModel = modeloClase.AllowedTypes.FirstOrDefault();
                }
                else
                {
                    stereotypeModel = modeloClase.AllowedTypes.SingleOrDefault(all => all.Stereotype == stereoType);
                }
            }
            return stereotypeModel;
        }

        /// <summary>
        ///     Function for launching OnNew trigger for all data units on it's list.
        /// </summary>
        /// <param name="dataUnits"></param>
        public static void AddDataUnits(IList<DataUnit> dataUnits)
        {
            // Inserts elements that already carry a Parent, each into that parent's collection for
            // its runtime type, then fires OnNew and the parent's OnModify. There is no constraint
            // check, and trigger results are ignored, so nothing is rolled back. The count is read
            // once, so the list must keep that many entries during the loop.
            int dataUnitsCount = dataUnits.Count;
            for (int i = 0;
                 i < dataUnitsCount;
                 i++)
            {
                var objCollection = new ObservableCollectionMethodHandler(dataUnits[i].Parent,
                    dataUnits[i].GetType());
                objCollection.InvokeAdd(dataUnits[i]);
                dataUnits[i].FireTrigger(Triggers.ONNEW);
                dataUnits[i].Parent.FireTrigger(Triggers.ONMODIFY);
            }
        }

        /// <summary>
        ///     New DataUnit method. Creates a new DataUnit for the given parent.
        /// </summary>
        /// <param name="parent">DataUnit parent.</param>
        /// <param name="stereotypeModel">StereoType model.</param>
        /// <param name="xmlAttribInfoList">List XMLAttribute key-value pair name to assign after the item is created</param>
        /// <param name="attribNameOrZPathInfoList"></param>
        /// <param name="workingICF">Current icf if the parent is null.</param>
        /// <returns>Returns a new DataUnit.</returns>
        public static DataUnit NewDataUnit(DataUnit parent, IDataType stereotypeModel,
            IList<OnTrigger.AttribInfo> xmlAttribInfoList = null, IList<OnTrigger.AttribInfo> attribNameOrZPathInfoList = null,
            ICFModel workingICF = null)
        {
            // The new object is an instance of the model's base class, one step above the model's
            // runtime type, and needs a parameterless constructor for Activator.CreateInstance.
            Type type = stereotypeModel.GetType().BaseType;

            // ReSharper disable once PossibleNullReferenceException
            var newDataUnit = (DataUnit)Activator.CreateInstance(type);

            // The object returned by ModelType is deep-copied (by the binary path, since the
            // result is a DataUnit) and its fields are then copied into the new instance, so the
            // new element shares nothing with the model.
            var dataUnitModel = stereotypeModel as DataUnit;
            IDataType parentStereotypeModel = dataUnitModel.ModelType();
            var cloneDataUnit = (DataUnit)CloneObject(parentStereotypeModel, false);


            // The empty loop climbs until type is the class whose direct base is DataUnit.
            // Reflection on that class reports its own non-public fields and the non-private ones
            // inherited from DataUnit, so fields declared on more derived classes and DataUnit's
            // private fields are not copied.
            for (;
                 type.BaseType != typeof(DataUnit);
                 type = type.BaseType)
            {
            }
            CopyFieldsForType(type, cloneDataUnit, newDataUnit);

            // Assigned after the field copy, so these values replace anything the copy brought in.
            newDataUnit.StereotypeModel = dataUnitModel;
            newDataUnit.Name = dataUnitModel.Name;

            ICFModel icf;

            // With a parent, the Id and order come from its existing children. Without one, Id and
            // order keep whatever the copy gave them, and workingICF supplies the stereotype
            // table.
            if (parent != null)
            {
                newDataUnit.Parent = parent;
                newDataUnit.Id = GetNextID(parent);
                SetNextOrderNumber(newDataUnit);

                icf = parent.ICF;
            }
            else
            {
                icf = workingICF;
            }

            // Leaf nodes get their structure from the ICF stereotypes first; SetHierarchy then
            // links the whole subtree, including the parts just filled in, and models are assigned
            // last.
            SetChildrenStructure(newDataUnit, icf);

            SetHierarchy(newDataUnit);

            newDataUnit.SetChildrenStereotypeModel(false);

            var childAttribs = new List<Attrib>();

            // CleanAtributes runs on every node, the root included, and every Attrib in the
            // subtree is collected for the value passes below.
            GoOverAllChildren(newDataUnit, true, element =>
            {
                element.CleanAtributes();
                if (element is Attrib)
                {
                    childAttribs.Add(element as Attrib);
                }
            });

            //Fill attribs to the newly created element depending on already set atributes.

            if (xmlAttribInfoList != null)
            {
                // ReSharper disable once PossibleInvalidOperationException
                xmlAttribInfoList.ForEach(atinfo =>
                    newDataUnit.ChangeAttributeValue("_" + atinfo.Name, atinfo.Value));
            }

            // Named values are applied before defaults, and each attribute matched here leaves
            // childAttribs so the default pass cannot overwrite it. A name wrapped in '#' is
            // evaluated as a ZPath from the new element; its first hit must be an Attrib, or the
            // cast throws.
            if (attribNameOrZPathInfoList != null)
            {
                foreach (OnTrigger.AttribInfo atinfo in attribNameOrZPathInfoList)
                {
                    Attrib auxAtt;
                    if (atinfo.Name.StartsAndEndsWith("#"))
                    {
                        auxAtt = (Attrib)ZpathOperators.ZPathEvaluateGetFirst(atinfo.Name, newDataUnit);
                    }
                    else
                    {
                        auxAtt = childAttribs.FirstOrDefault(child => child.Name == atinfo.Name);
                    }

                    // These values go through the Value property after ProcessZpathOrDictionary,
                    // whereas defaults write the backing field directly.
                    if (auxAtt != null)
                    {
                        auxAtt.Value = newDataUnit.ProcessZpathOrDictionary(atinfo.Value);
                        childAttribs.Remove(auxAtt); //To remove the atrib from the next forEach loop
                    }
                    else
                    {
                        // A missing attribute is reported and skipped; the new element is still
                        // returned.
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error on AddDataUnit, attib " + atinfo.Name +
                                                                          " not found for elements of type " +
                                                                          newDataUnit.Stereotype);
                    }
                }
            }

            //Set all unset attrib to default value.
            childAttribs.ForEach(at =>
            {
                // Only attributes with a non-empty DefaultValue are touched; the others keep what
                // the copy and CleanAtributes left.
                if (!string.IsNullOrEmpty(at.DefaultValue))
                {
                    at._value = at.ProcessZpathOrDictionary(at.DefaultValue);
                }
            });

            //Updates dynamic complex attributes to match the number of child elements and adjust structure to that required by the complex list item.

            GoOverAllChildren(newDataUnit, true,
                element =>
                {
                    if (element is DynamicListComplexAttrib)
                        (element as DynamicListComplexAttrib).UpdateComplexAttribList();
                });
            return newDataUnit;
        }

        /// <summary>
        /// Fills empty nodes from the stereotype table, top-down. A child counts as empty when it
        /// is not exactly of type Attrib (subclasses of Attrib qualify) and has no children; it
        /// then receives the fields of a fresh copy of its stereotype's model for its own runtime
        /// type. The recursion visits every child afterwards, including the ones just filled, so
        /// nested empty nodes are filled too.
        /// </summary>
        private static void SetChildrenStructure(DataUnit element, ICFModel currentICF)
        {
            DataUnit[] childrenNodeType = element.getAllChildren.Where(child => child.GetType() != typeof(Attrib) && child.getAllChildren.Count() == 0)
                .ToArray();

            // ReSharper disable once PossibleInvalidOperationException
            for (int i = 0;
                 i < childrenNodeType.Count();
                 i++)
            {
                try
                {
                    DataUnit clone =
                        (DataUnit)
                        CloneObject(currentICF.Stereotypes.StereotypesDictionary[childrenNodeType[i].Stereotype],
                            false);
                    // Each child gets its own clone, so siblings with the same stereotype share no
                    // objects.
                    CopyFieldsForType(childrenNodeType[i].GetType(), clone, childrenNodeType[i]);
                }
                catch (Exception ex)
                {
                    // A stereotype missing from the dictionary raises KeyNotFoundException, which
                    // is reported here; that child stays empty and the loop continues.
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("SetChildrenStructure - No se encuentra la clave " +
                                                                      childrenNodeType[i].Stereotype +
                                                                      "en el diccionario. " + ex.Message);
                }
            }

            element.getAllChildren.ForEach(child => { SetChildrenStructure(child, currentICF); });
        }

        /// <summary>
        /// Shallow copy: every non-public instance field that reflection reports for type is
        /// assigned by reference, so target ends up pointing at the same objects as source. The
        /// callers here pass a freshly cloned source for that reason.
        /// </summary>
        private static void CopyFieldsForType(Type type, DataUnit source, DataUnit target)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                field.SetValue(target, field.GetValue(source));
            }
        }

        /// <summary>
        /// Copies every public and non-public instance field that reflection reports for type from
        /// source to target, by reference. It then rebuilds the Parent links below target, so the
        /// copied children point at target rather than at source.
        /// </summary>
        public static void CopyFieldsForTypePreserveTargetParent(Type type, IICFElement source, IICFElement target)
        {
            FieldInfo[] fields =
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // ReSharper disable once UnusedVariable
            IICFElement parent = target.Parent;
            foreach (FieldInfo field in fields)
            {
                field.SetValue(target, field.GetValue(source));
            }

            SetHierarchy((DataUnit)target);
        }


        /// <summary>
        ///     Adds one child to other element.
        /// </summary>
        /// <param name="iDest">Destination.</param>
        /// <param name="iOrig">Origin.</param>
        /// <returns>Returns true if succesfull.</returns>
        public static bool AddExternalChild(IICFElement iDest, IICFElement iOrig)
        {
            // An element cannot become its own child; nothing is added and false is returned.
            if (iDest == iOrig)
            {
                return false;
            }

            // Dispatch is on exact runtime types, so a subclass of a listed type matches no
            // branch. For a supported destination with an unlisted child type, nothing is added
            // and true is still returned; only an unsupported destination returns false. This
            // method neither sets the child's Parent nor fires triggers.
            if (iDest.GetType() == typeof(ResourceGroup))
            {
                var dstGrp = (ResourceGroup)iDest;

                if (iOrig.GetType() == typeof(RsGroup))
                {
                    dstGrp.Groups.Add((RsGroup)iOrig);
                }
                else if (iOrig.GetType() == typeof(Attrib))
                {
                    dstGrp.Attributes.Add((Attrib)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(RsGroup))
            {
                var dstGrp = (RsGroup)iDest;
                if (iOrig.GetType() == typeof(Item))
                {
                    dstGrp.Items.Add((Item)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(Item))
            {
                var dstItem = (Item)iDest;
                if (iOrig.GetType() == typeof(Attrib))
                {
                    dstItem.Attributes.Add((Attrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ComplexAttrib))
                {
                    dstItem.ComplexAttributes.Add((ComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(DynamicListComplexAttrib))
                {
                    dstItem.DynamicListComplexAttribs.Add((DynamicListComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ListComplexAttrib))
                {
                    dstItem.ListComplexAttributes.Add((ListComplexAttrib)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(ComplexAttrib))
            {
                var dstCAt = (ComplexAttrib)iDest;
                if (iOrig.GetType() == typeof(Attrib))
                {
                    dstCAt.Attributes.Add((Attrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ComplexAttrib))
                {
                    dstCAt.ComplexAttributes.Add((ComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(DynamicListComplexAttrib))
                {
                    dstCAt.DynamicListComplexAttribs.Add((DynamicListComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ListComplexAttrib))
                {
                    dstCAt.ListComplexAttributes.Add((ListComplexAttrib)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(ReferenceGroup))
            {
                var dstRefGrp = (ReferenceGroup)iDest;
                if (iOrig.GetType() == typeof(ReferenceGroup))
                {
                    dstRefGrp.ReferenceGroups.Add((ReferenceGroup)iOrig);
                }
                else if (iOrig.GetType() == typeof(Features))
                {
                    // Features is a single slot, so adding a second one replaces the first.
                    dstRefGrp.Features = (Features)iOrig;
                }
                else if (iOrig.GetType() == typeof(ResourceGroup))
                {
                    dstRefGrp.ResourceGroups.Add((ResourceGroup)iOrig);
                }
                else if (iOrig.GetType() == typeof(DataGroup))
                {
                    dstRefGrp.DataGroups.Add((DataGroup)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(DynamicListComplexAttrib))
            {
                var dstDynLstCAt = (DynamicListComplexAttrib)iDest;
                if (iOrig.GetType() == typeof(ComplexAttrib))
                {
                    dstDynLstCAt.ComplexAttributes.Add((ComplexAttrib)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(ListComplexAttrib))
            {
                var dstLstCAt = (ListComplexAttrib)iDest;
                if (iOrig.GetType() == typeof(ComplexAttrib))
                {
                    dstLstCAt.ComplexAttributes.Add((ComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(Attrib))
                {
                    dstLstCAt.Attributes.Add((Attrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(DynamicListComplexAttrib))
                {
                    dstLstCAt.DynamicListComplexAttribs.Add((DynamicListComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ListComplexAttrib))
                {
                    dstLstCAt.ListComplexAttributes.Add((ListComplexAttrib)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(DataGroup))
            {
                var dstDs = (DataGroup)iDest;

                if (iOrig.GetType() == typeof(Attrib))
                {
                    dstDs.Attributes.Add((Attrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ComplexAttrib))
                {
                    dstDs.ComplexAttributes.Add((ComplexAttrib)iOrig);
                }
                else if (iOrig.GetType() == typeof(ComplexItem))
                {
                    dstDs.ComplexItems.Add((ComplexItem)iOrig);
                }
                else if (iOrig.GetType() == typeof(Models.Group))
                {
                    dstDs.Groups.Add((Models.Group)iOrig);
                }
                else if (iOrig.GetType() == typeof(Item))
                {
                    dstDs.Items.Add((Item)iOrig);
                }
                else if (iOrig.GetType() == typeof(ListComplexAttrib))
                {
                    dstDs.ListComplexAttributes.Add((ListComplexAttrib)iOrig);
                }
            }
            else if (iDest.GetType() == typeof(HMI))
            {
                var dstHMI = (HMI)iDest;
                if (iOrig.GetType() == typeof(Defs))
                {
                    // Defs replaces the HMI's Accessories, while SVG additions are delegated to
                    // HMIDataObjMngr.
                    dstHMI.Accessories = (Defs)iOrig;
                }
                else if (iOrig.GetType() == typeof(SVG))
                {
                    HMIDataObjMngr.AddSVG2HMI(iOrig as SVG, dstHMI);
                }
            }
            else if (iDest.GetType() == typeof(GraphicalDiagrams))
            {
                var dstGD = (GraphicalDiagrams)iDest;
                if (iOrig.GetType() == typeof(SVG))
                {
                    HMIDataObjMngr.AddSVG2GD(iOrig as SVG, dstGD);
                }
                else
                {
                    // A non-SVG child is reported, and the method still falls through to return
                    // true.
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "\r\nDataOperators - AddExternalChild - GraphicalDiagrams SUBTIPO NO SOPORTADO!! - \"" +
                        iOrig.GetType().Name + "\" sobre \"" +
                        iDest.GetType().Name +
                        "\"");
                }
            }
            else
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "\r\nDataOperators - AddExternalChild - TIPO NO SOPORTADO!! - \"" + iOrig.GetType().Name +
                    "\" sobre \"" + iDest.GetType().Name +
                    "\"");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds an element that already has its Parent into that parent's collection for its
        /// runtime type. With launchTriggers, OnNew on the element, OnModify on the parent and
        /// OnNew on all descendants follow. A failure of the first two, or of descendants for an
        /// indivisible element, removes the element again and returns false. Any exception also
        /// yields false, even when it comes after the add.
        /// </summary>
        public static bool InsertDataUnit(DataUnit dataUnit, bool launchTriggers = false)
        {
            try
            {
                var objCollection = new ObservableCollectionMethodHandler(dataUnit.Parent, dataUnit.GetType());
                objCollection.InvokeAdd(dataUnit);
                if (launchTriggers)
                {
                    if (dataUnit.FireTrigger(Triggers.ONNEW) && dataUnit.Parent.FireTrigger(Triggers.ONMODIFY))
                    {
                        bool childrenWorked = FireTriggersOnAll(dataUnit.GetAllChildrenDeep().ToList(), Triggers.ONNEW);
                        if (dataUnit.Indivisible != "true" || childrenWorked)
                        {
                            return true;
                        }
                    }
                    RemoveDataUnit(dataUnit, bypassTriggerOnElement: true);
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts DataUnit to parent, fires nescesary triggers and sets hierarchy of inserted DataUnit.
        /// </summary>
        /// <param name="dataUnit"></param>
        /// <param name="parent"></param>
        /// <param name="launchTriggers"></param>
        /// <returns></returns>
        public static bool InsertDataUnit(DataUnit dataUnit, DataUnit parent, bool launchTriggers = false)
        {
            // The parent and models are set before insertion, so the collection handler and the
            // triggers see a fully linked element.
            dataUnit.Parent = parent;
            SetHierarchy(dataUnit);
            SetStereotypeModels(dataUnit);
            return InsertDataUnit(dataUnit, launchTriggers);
        }

        /// <summary>
        ///     Returns a string that identifies a DataUnit with its path.
        /// </summary>
        /// <param name="element">target dataunit</param>
        /// <param name="referenceElement">reference element to compare</param>
        /// <returns>Path string.</returns>
        public static string GetReferenceToElement(this DataUnit element, DataUnit referenceElement = null)
        {
            // Builds "%id.id...id%" by walking up from element to just below the ICF root. When
            // referenceElement is given, the segment of the IED containing it is written as "$".
            // For example, attribute A in group G of IED 7 gives "%7.G.A%", or "%$.G.A%" when
            // referenceElement lies inside IED 7. The element's own id is never replaced, even
            // when the element is itself that IED.
            string id;
            string reference = element.Id + referencesDelimiterString;
            // Climbing stops at the ICF root or at a node without a parent; the root's own Id is
            // never part of the path.
            while (element.Parent != null && element.Parent.GetType() != typeof(ICFModel))
            {
                element = element.Parent;
                id = element.Id;

                if (element is IED && referenceElement != null)
                {
                    // Here referenceElement must be an IED or lie inside one, since the Id of its
                    // IED is read.
                    string referenceIEDid = referenceElement is IED
                        ? referenceElement.Id
                        : referenceElement.GetParent<IED>().Id;
                    if (element.Id == referenceIEDid)
                    {
                        id = ReferenceToCurrentIED;
                    }
                }

                reference = id + IdsSeparatorString + reference;
            }
            // The closing '%' was attached at the start, so only the opening one is added here.
            return referencesDelimiterString + reference;
        }

        /// <summary>
        ///     Retrieves the DataUnit that is referenced by the reference string given
        /// </summary>
        /// <param name="referencePath">Reference string</param>
        /// <param name="referenceElement">Reference element for processing reference ID if needed</param>
        /// <param name="returnParentIfNonExistant">Boolean flag to return parrents even if child does not exist</param>
        /// <param name="throwErrorIfnotFound"></param>
        /// <returns>Returns the DataUnit found.</returns>
        public static DataUnit GetReferencedElement(this string referencePath, DataUnit referenceElement = null,
            bool returnParentIfNonExistant = false, bool throwErrorIfnotFound = true)
        {
            // Resolves a path of the form GetReferenceToElement builds, one child id at a time. A
            // string shorter than three characters, or one without '%' at both ends, is not a path
            // and goes to the not-found handling.
            try
            {
                if (referencePath != null && referencePath.StartsAndEndsWith(referencesDelimiterString) &&
                    referencePath.Length > 2)
                {
                    string[] path = referencePath.Trim(referencesDelimiter).Split(IdsSeparator);
                    // Absolute paths start at the ICF of referenceElement, or at DataSource.ICF
                    // when there is none.
                    DataUnit elemToLook = referenceElement != null ? referenceElement.ICF : DataSource.ICF;
                    int i = 0;

                    // A leading "$" starts at the IED that is or contains referenceElement, and
                    // that segment is skipped. referenceElement is required in this case: a null
                    // one throws, and the catch reports it and returns null.
                    if (path[0] == ReferenceToCurrentIED)
                    {
                        if (referenceElement is IED)
                        {
                            elemToLook = referenceElement;
                        }
                        else
                        {
                            elemToLook = referenceElement.GetParent<IED>();
                        }

                        i++;
                    }

                    bool found = true;
                    for (; i < path.Count(); i++)
                    {
                        // Each segment must match exactly one direct child by Id. With
                        // returnParentIfNonExistant, the deepest element found so far is returned
                        // instead; for example, "%$.G.X%" with no child X under G gives G.
                        DataUnit temp = GetElementWithId(path[i], elemToLook, throwErrorIfnotFound);
                        if (temp == null)
                        {
                            if (returnParentIfNonExistant)
                            {
                                return elemToLook;
                            }
                            found = false;
                            break;
                        }

                        elemToLook = temp;
                    }

                    if (found)
                    {
                        return elemToLook;
                    }
                }

                // Reached for malformed strings and for missing segments. The error is reported
                // only when throwErrorIfnotFound is set, and null is returned either way.
                if (throwErrorIfnotFound)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error - Reference <" + referencePath +
                                                                      "> not found. at du _id <" + referenceElement?._id +
                                                                      ">");
                }
                return null;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("DataOperators - GetReferencedElement - Exception : " +
                                                                  ex.Message + " ref.path <" + referencePath + ">");
                return null;
            }
        }

        /// <summary>
        /// Picks the resolver by delimiter: '%...%' goes to GetReferencedElement, and '#...#' goes
        /// to ZpathOperators, returning its first hit if that is a DataUnit. Anything else is
        /// reported and gives null, and exceptions are reported and also give null.
        /// </summary>
        public static DataUnit GetElementFromReferenceOrZpath(string referenceElemString,
            DataUnit referenceElement = null, bool returnParentIfNonExistant = false)
        {
            try
            {
                if (referenceElemString != null && referenceElemString.Length > 2)
                {
                    if (referenceElemString.StartsAndEndsWith(referencesDelimiterString))
                    {
                        return GetReferencedElement(referenceElemString, referenceElement, returnParentIfNonExistant);
                    }

                    if (referenceElemString.StartsAndEndsWith(ZpathDelimiterString))
                    {
                        return ZpathOperators.ZPathEvaluateGetFirst(referenceElemString, referenceElement) as DataUnit;
                    }
                }

                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error - Reference <" + referenceElemString +
                                                                  "> not found. at du _id <" + referenceElement._id +
                                                                  ">");
                return null;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "DataOperators - GetElementFromReferenceOrZpath - Exception : " + ex.Message + " ref.path <" +
                    referenceElemString + ">");
                return null;
            }
        }

        /// <summary>
        /// Like GetElementFromReferenceOrZpath, but returns text: the Value of the referenced
        /// Attrib, or the ZPath's evaluated result. A reference to an element that is not an Attrib
        /// falls through to the error and returns null.
        /// </summary>
        public static string GetValueFromAttribReferenceOrZpath(string referenceElemString,
            DataUnit referenceElement = null, bool returnParentIfNonExistant = false)
        {
            try
            {
                if (referenceElemString != null && referenceElemString.Length > 2)
                {
                    if (referenceElemString.StartsAndEndsWith(referencesDelimiterString))
                    {
                        DataUnit referenced =
                            GetReferencedElement(referenceElemString, referenceElement, returnParentIfNonExistant);
                        if (referenced != null && referenced is Attrib)
                        {
                            return ((Attrib)referenced).Value.ToString();
                        }
                    }

                    if (referenceElemString.StartsAndEndsWith(ZpathDelimiterString))
                    {
                        return ZpathOperators.ZpathObtResultado(referenceElemString, referenceElement);
                    }
                }

                // ReSharper disable once InconsistentlySynchronizedField
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error - Reference <" + referenceElemString +
                                                                  "> not found. at du _id <" + referenceElement._id +
                                                                  ">");
                return null;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "DataOperators - GetElementFromReferenceOrZpath - Exception : " + ex.Message + " ref.path <" +
                    referenceElemString + ">");
                return null;
            }
        }

        /// <summary>
        /// A '%' reference yields the direct children of the referenced element, whereas a '#'
        /// ZPath yields its result set itself rather than the children of the results.
        /// </summary>
        public static IEnumerable<IICFElement> GetListFromParentReferenceOrZpath(string referenceElemString,
            DataUnit referenceElement = null, bool returnParentIfNonExistant = false)
        {
            try
            {
                if (referenceElemString != null && referenceElemString.Length > 2)
                {
                    if (referenceElemString.StartsAndEndsWith(referencesDelimiterString))
                    {
                        DataUnit referenced =
                            GetReferencedElement(referenceElemString, referenceElement, returnParentIfNonExistant);
                        if (referenced != null)
                        {
                            return referenced.getAllChildren;
                        }
                    }
                    else if (referenceElemString.StartsAndEndsWith(ZpathDelimiterString))
                    {
                        return ZpathOperators.ZPathEvaluate(referenceElemString, referenceElement);
                    }
                }

                // ReSharper disable once InconsistentlySynchronizedField
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error - Reference <" + referenceElemString +
                                                                  "> not found. at du _id <" + referenceElement._id +
                                                                  ">");
                return null;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "DataOperators - GetElementFromReferenceOrZpath - Exception : " + ex.Message + " ref.path <" +
                    referenceElemString + ">");
                return null;
            }
        }

        /// <summary>
        ///     Function to retrieve the Ids of valid elements of a given stereotype. Takes in consideration the inheritance so it
        ///     will add stereotypes that inherits the given one.
        /// </summary>
        /// <param name="relatedElementStereoType">Element of type stereotype</param>
        /// <param name="Caller">DataUnit that will be related by the returnet Identifiers.</param>
        /// <returns>A struct with the related deepest child Types and a list of all deep children elements belonging to those Types.</returns>
        public static RelatedElementsAndTypesStruct GetRelatedElements(string relatedElementStereoType,
            DataUnit Caller)
        {
            // Gathers the stereotypes related to the requested one, then collects every descendant
            // of the search roots whose model is among them. The roots come from Caller._scope.
            // Exceptions are reported, and whatever was filled so far is returned.
            IEnumerable<IICFElement> searches;
            var relatedStuff = new RelatedElementsAndTypesStruct();
            try
            {
                // Only the text before the first "::" is used; for example, "tFCDA::extra"
                // searches for "tFCDA".
                string[] stereoTypeToRelate = Regex.Split(relatedElementStereoType, "::");


                // A stereotype qualifies when its StereotypeChain contains the requested name, so
                // stereotypes inheriting it are included.
                relatedStuff.Types =
                    DataSource.ICF.Stereotypes.StereotypesDictionaryList.FindAll(all =>
                        all.StereotypeChain.Contains(stereoTypeToRelate[0]));

                //ICFModel, search in all the ICF for each IED child.
                //All, look in all IED's childre.
                //IED, Look only inside the IED that calls.
                if (string.IsNullOrEmpty(Caller._scope))
                {
                    // An empty scope behaves like "IED": only the caller's enclosing IED is
                    // searched.
                    searches = ZpathOperators.ZPathEvaluate("#ancestor::IED#", Caller);
                }
                else if (Caller._scope.StartsAndEndsWith("#"))
                {
                    searches = ZpathOperators.ZPathEvaluate(Caller._scope, Caller);
                }
                else
                {
                    switch (Caller._scope)
                    {
                        case "All":
                            // Every IED anywhere in DataSource.ICF is searched, not only those of
                            // Caller's ICF.
                            searches = DataSource.ICF.GetAllChildrenDeep().OfType<IED>().ToList();
                            break;
                        case "IED":
                            searches = ZpathOperators.ZPathEvaluate("#ancestor::IED#", Caller);
                            break;
                        default:
                            searches = ZpathOperators.ZPathEvaluate("#ancestor::IED#", Caller);
                            break;
                    }
                }

                relatedStuff.Elements = new List<DataUnit>();
                // Matching compares model objects, so an element counts only when its
                // StereotypeModel is one of the instances in Types.
                foreach (DataUnit res in searches)
                {
                    IEnumerable<DataUnit> result =
                        res.GetAllChildrenDeep()
                            .Where(ch => relatedStuff.Types.Contains(ch.StereotypeModel));
                    relatedStuff.Elements.AddRange(result);
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error getting related elements of type: " +
                                                                  relatedElementStereoType + " on element " +
                                                                  GetReferenceToElement(Caller) + " " + ex.Message);
            }
            return relatedStuff;
        }

        /// <summary>
        /// Result of GetRelatedElements. Either list stays null if the lookup throws before it is
        /// assigned.
        /// </summary>
        public struct RelatedElementsAndTypesStruct
        {
            public List<IDataType> Types;
            public List<DataUnit> Elements;
        }

        /// <summary>
        ///     Returns a string that corresponds to the next id on the given element.
        /// </summary>
        /// <param name="parent">DataUnit</param>
        /// <returns>Returns a string with the next id number.</returns>
        public static string GetNextID(this DataUnit parent)
        {
            // Returns the next numeric Id among parent's direct children. The ascending ids are
            // scanned and the first gap after an existing id is filled; with no gap, the result is
            // the maximum plus one. Ids 0,1,3 give "2" and 0,1,2 give "3"; 3,4 give "5", because a
            // gap below the smallest id is never filled. No numeric children give "0", and a null
            // parent gives null.
            int dum;
            if (parent == null)
            {
                return null;
            }
            // Only children whose Id parses as an int take part; other Ids are ignored.
            IEnumerable<DataUnit> childrenWithInt = parent.getAllChildren.Where(it => int.TryParse(it.Id, out dum));
            if (childrenWithInt.Count() > 0)
            {
                List<int> childrenIDs =
                    childrenWithInt.Select(el => Convert.ToInt32(el.Id)).OrderBy(id => id).ToList();
                if (childrenIDs != null)
                {
                    // The start value is the first child's Id rather than the smallest, but it
                    // never causes a return: the smallest id is never more than one above it, so
                    // the scan effectively starts at the smallest.
                    var actualID = Convert.ToInt32(childrenWithInt.First().Id);
                    for (int i = 0; i < childrenIDs.Count(); i++)
                    {
                        if (childrenIDs[i] > actualID + 1)
                        {
                            return (actualID + 1).ToString();
                        }
                        actualID = childrenIDs[i];
                    }
                    return (actualID + 1).ToString();
                }
            }
            return "0";
        }

        /// <summary>
        ///     Function to reorder a group of DataUnits, if element.HasOrder is true.
        /// </summary>
        /// <param name="element">element that will be reordered</param>
        /// <param name="index">index of the new order</param>
        /// <returns>true is reorder was succesfull</returns>
        public static bool ReorderElements(DataUnit element, int index)
        {
            // Wraps the single element in a list for the list overload.
            return ReorderElements(element.AsEnumerable().ToList(), index);
        }

        /// <summary>
        ///     Function to reorder a group of DataUnits, if element.HasOrder is true.
        /// </summary>
        /// <param name="elements">list with the elements that will be reordered</param>
        /// <param name="index">index of the new order</param>
        /// <returns>true is reorder was succesfull</returns>
        public static bool ReorderElements(IList<DataUnit> elements, int index)
        {
            // Only the first element's HasOrder is checked; if it is false, nothing moves.
            if (!elements.First().HasOrder)
            {
                return false;
            }
            var numberOfMovedElements = elements.Count();

            // Kept as a lazy query, so enumerating it again after the new orders are assigned
            // sorts by the updated values.
            IOrderedEnumerable<DataUnit> orderedCompleteList = elements.First().Parent.getAllChildren
                .Where(elem => elem.HasOrder)
                .OrderBy(elem => elem.Order);

            // The moved elements keep their relative order.
            elements = elements.OrderBy(elem => elem.Order).ToList();
            List<DataUnit> parentChildrenOrderList = orderedCompleteList.ToList();
            var originalChildrenOrderedCount = parentChildrenOrderList.Count;

            //Increasing order of children with superior order parameter to make space for new ordering
            foreach (DataUnit sib in parentChildrenOrderList.Where(sib => sib.Order >= index))
            {
                // Every ordered sibling at or above index, moved elements included, is shifted up
                // by the number moved, which opens a gap. For orders A0 B1 C2 D3 and moving D to
                // index 1: B becomes 2, C 3 and D 4, then D is set to 1, and renumbering gives A0
                // D1 B2 C3.
                sib.Order += numberOfMovedElements;
            }

            //Assigning new propperty
            foreach (DataUnit element in elements)
            {
                // index++ gives the moved elements consecutive orders starting at the requested
                // index.
                element.Order = index++;
            }

            //Normalizing order property to start at zero and have no jumping numbers.
            parentChildrenOrderList = orderedCompleteList.ToList();
            // The count taken before the moves is reused; the set of ordered siblings has not
            // changed, so the renumbering assigns 0 to n-1 across all of them.
            for (int i = 0; i < originalChildrenOrderedCount; i++)
            {
                parentChildrenOrderList[i].Order = i;
            }

            // For tFCDA elements the new order is mirrored into the SCL data set: each sibling's
            // SCL equivalent is looked up and the FCDA array rebuilt in that order.
            if (elements.First().StereotypeChain[0] == "tFCDA")
            {
                tDataSet fcdaParent =
                    CIDOperators.FindEquivalentInSCL(elements.First().GetParent<ReferenceGroup>(), null, true) as
                        tDataSet;
                var newFcdaOrder = new List<tFCDA>();
                foreach (DataUnit fcdas in parentChildrenOrderList)
                {
                    var matchSclFcda = CIDOperators.FindEquivalentInSCL(fcdas, null, true) as tFCDA;
                    newFcdaOrder.Add(matchSclFcda);
                }
                fcdaParent.FCDA = newFcdaOrder.ToArray();
            }

            return true;
        }

        /// <summary>
        ///     Sets the order value for the given element.
        ///     The given value will be the max order + 1 of its siblings.
        /// </summary>
        /// <param name="element">DataUnit.</param>
        public static void SetNextOrderNumber(DataUnit element)
        {
            // Elements without HasOrder keep their Order. Otherwise the value is the highest order
            // among the parent's ordered children plus one, or 0 when there are none; siblings
            // 0,1,4 give 5.
            if (element.HasOrder)
            {
                var siblings =
                    element.Parent.getAllChildren.Where(elem => elem.HasOrder)
                        .ToList();
                if (siblings.Any())
                {
                    int orderedIndex = siblings.Max(elem => elem.Order);
                    element.Order = orderedIndex + 1;
                }
                else
                {
                    element.Order = 0;
                }
            }
        }

        /// <summary>
        ///     Function to reorder the elements after one has been removed from the structure.
        /// </summary>
        /// <param name="element">The deleted element.</param>
        /// <param name="hasNoStereotype"></param>
        public static void ReorderOnRemove(DataUnit element, bool hasNoStereotype = false)
        {
            // Closes the gap left by a removed element: every child of its parent with a higher
            // order drops by one, so removing order 1 from 0,1,2,3 turns 2 and 3 into 1 and 2.
            // hasNoStereotype forces this even when HasOrder is false. The element's Parent must
            // still be set.
            if (element.HasOrder || hasNoStereotype)
            {
                // ReSharper disable once InconsistentlySynchronizedField
                int order = element.Order;
                foreach (DataUnit ch in
                    element.Parent.getAllChildren.OrderBy(ch => ch.Order).Where(ch => ch.Order > order).ToArray())
                {
                    ch.Order--;
                }
            }
        }

        /// <summary>
        ///     Function that searches for an element with the given Id in the selected element.
        /// </summary>
        /// <param name="id">Id to search for.</param>
        /// <param name="rootElement">Element where to search the children.</param>
        /// <param name="throwErrorIfnotFound"></param>
        /// <returns>Returns the element if succesful.</returns>
        public static DataUnit GetElementWithId(string id, DataUnit rootElement, bool throwErrorIfnotFound = true)
        {
            // Searches direct children only. SingleOrDefault throws when two children share the
            // Id, which is reported as a duplicate and returns null. A missing Id is reported only
            // when throwErrorIfnotFound is set.
            try
            {
                DataUnit element =
                    rootElement.getAllChildren.SingleOrDefault(el => el.Id == id);
                if (element == null && throwErrorIfnotFound)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Id not found :  <" + id + "> on element <" +
                                                                      rootElement + "." + rootElement.Id + ">");
                }
                return element;
            }
            catch
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Duplicated Id <" + id + "> on element <" +
                                                                  rootElement + "." + rootElement.Id + ">");
                return null;
            }
        }

        /// <summary>
        ///     Iterates the tree structure upwards, until then parent type is equal to the given type.
        /// </summary>
        /// <param name="element">DataUnit to look from.</param>
        /// <param name="parentType">The type to look for in the parent.</param>
        /// <returns>Returns the DataUnit if successful</returns>
        public static DataUnit GetParent(this DataUnit element, Type parentType)
        {
            // Walks up starting from the parent, so element itself is never returned. The type
            // must match exactly, and a subclass does not count; the result is null at the top of
            // the tree.
            if (element == null || element.Parent == null)
            {
                return null
                    ;
            }
            if (element.Parent.GetType() == parentType)
            {
                return element.Parent;
            }
            return GetParent(element.Parent, parentType);
        }

        /// <summary>
        /// It will evaluate the refAttribToShow
        /// and will return a function, attribute or ZpathResult
        /// </summary>
        /// <param name="refAttribToShow"> string to evaluate</param>
        /// <param name="refElement">DataUnit to evaluate</param>
        /// <returns>function, attribute or ZpathResult</returns>
        public static object EvaluateRefAttribToShow(string refAttribToShow, DataUnit refElement)
        {
            // Function references of the form '?...?' are not evaluated here and give null.
            if (refAttribToShow.StartsAndEndsWith("?"))
            {
                return null;
            }
            if (refAttribToShow.StartsAndEndsWith("#"))
            {
                // A ZPath that hits exactly one Attrib returns that Attrib. No hit falls back to
                // the ZPath's string result, and more than one hit makes SingleOrDefault throw.
                var evaluatedAtt =
                    (ZpathOperators.ZPathEvaluate(refAttribToShow, refElement).SingleOrDefault() as Attrib);
                if (evaluatedAtt == null)
                {
                    return ZpathOperators.ZpathObtResultado(refAttribToShow, refElement);
                }
                else
                {
                    return evaluatedAtt;
                }
            }
            // A plain string names a direct child Attrib. The result is null when there is none,
            // and SingleOrDefault throws if two share the name.
            return refElement.getAllChildren.OfType<Attrib>().SingleOrDefault(rat => rat.Name == refAttribToShow);
        }

        /// <summary>
        ///     Function that does the same process on all the tree elements.
        /// </summary>
        /// <param name="element">DataUnit</param>
        /// <param name="recursive">If the method should iterate each child recursively.</param>
        /// <param name="applyMethod">Method to apply to the IICFElements in the tree.</param>
        public static void GoOverAllChildren(DataUnit element, bool recursive, Action<DataUnit> applyMethod)
        {
            // Pre-order walk: the action runs on element before its children. With recursive false
            // only element itself is visited, because children are reached only through the
            // recursive call. Each call has its own catch, so an exception stops that node's
            // subtree, is reported, and the walk continues with the next sibling.
            try
            {
                applyMethod(element);
                foreach (DataUnit childElement in element.getAllChildren)
                {
                    if (recursive)
                    {
                        GoOverAllChildren(childElement, recursive, applyMethod);
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("DataOperators - GoOverAllChildren - Excepcion : " +
                                                                  ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        ///     Sets the Parent reference for all the children to point to the corresponding parent on the tree structure.
        /// </summary>
        /// <param name="element">The element to which the parent references should be set.</param>
        public static void SetHierarchy(this DataUnit element)
        {
            try
            {
                // Each visited node sets itself as the Parent of its direct children, so the
                // Parent links of the whole subtree are rebuilt from the child collections;
                // element's own Parent is left as it was.
                GoOverAllChildren(element, true,
                    elem =>
                        elem.getAllChildren.ForEach(child => { child.Parent = elem; }));
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("DataOperators - SetHierarchy - Excepcion : " +
                                                                  ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        ///     Sets the StereotypeModels for all the children of the given DataUnit.
        /// </summary>
        /// <param name="element">The element to which the StereotypeModel should be set.</param>
        public static void SetStereotypeModels(this DataUnit element)
        {
            GoOverAllChildren(element, true, elem =>
            {
                // The root element's ICF is used for every node. When a model is assigned, the
                // node's children models are set too, and the walk still visits those children
                // afterwards.
                if (element.ICF.Stereotypes.AsignStereotypeModel(elem))
                {
                    elem.SetChildrenStereotypeModel(false);
                }
            });
        }

        /// <summary>
        ///     Serializes and deserializes an object without boxing it.
        /// </summary>
        /// <typeparam name="T">The type to serialize.</typeparam>
        /// <param name="obj">The object to be serialized</param>
        /// <param name="forceNonBinary">If the XML serializer must be used even for DataUnits.</param>
        /// <returns>The obj param serialized and deserialized</returns>
        public static T CloneObject<T>(this T obj, bool forceNonBinary = false)
        {
            // Deep copy by round trip. DataUnits, unless forceNonBinary is set, go through
            // BinaryFormatter, which copies the whole object graph and needs serializable types.
            // Everything else goes through XmlSerializer, which carries only what XML
            // serialization handles. Null input returns default.
            XmlSerializer serializer;
            try
            {
                if (obj == null)
                {
                    return default(T);
                }

                // The XmlSerializer is built even on the binary path. Only SerializationException
                // is caught, so other failures, including one from building the serializer, reach
                // the caller.
                serializer = new XmlSerializer(obj.GetType());
                //To Save results
                using (var stream = new MemoryStream())
                {
                    if (obj is DataUnit && !forceNonBinary)
                    {
                        var binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Serialize(stream, obj);

                        // The stream is rewound so that deserialization reads from the start.
                        stream.Position = 0;
                        return (T)binaryFormatter.Deserialize(stream);
                    }

                    // A fixed namespace prefix is declared for the XML round trip.
                    var ns = new XmlSerializerNamespaces();
                    ns.Add("eziv", "http://www.cymemex.example");
                    serializer.Serialize(stream, obj, ns);

                    stream.Position = 0;
                    return (T)serializer.Deserialize(stream);
                }
            }
            catch (System.Runtime.Serialization.SerializationException sEx) 
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Failed to serialize. Reason: " + sEx.Message);
                return default(T);
            }
        }

        /// <summary>
        ///     Returns the value corresponding to an element of type enumeration depending on the index.
        /// </summary>
        /// <param name="StereoEnum">The enum name.</param>
        /// <param name="Ord">The ord string.</param>
        /// <returns>Returns the found value.</returns>
        public static string GetEnumValue(string StereoEnum, string Ord)
        {
            try
            {
                // Both inputs are trimmed and an optional "EnumType::" prefix is stripped, so "
                // EnumType::Mode " and "Mode" find the same enum. An unknown enum throws inside
                // the try and is reported as null; a known enum without a matching Ord returns
                // null without a report.
                StereoEnum = StereoEnum.Trim();
                Ord = Ord.Trim();
                if (StereoEnum.StartsWith("EnumType::"))
                {
                    StereoEnum = StereoEnum.Substring("EnumType::".Length);
                }
                EnumType testEnum = DataSource.ICF.Stereotypes.Enumtypes[StereoEnum];
                foreach (EnumVal item in testEnum.EnumVals)
                {
                    if (item.Ord.Equals(Ord))
                    {
                        return item.Value;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("DataOperators - GetEnumValue - Exception " +
                                                                  ex.Message + "\r\n" + ex.StackTrace);
                return null;
            }
        }


        /// <summary>
        ///     Fires trigger.
        /// </summary>
        /// <param name="elements">List of elements.</param>
        /// <param name="triggerType">The trigger to fire.</param>
        /// <returns>Returns true if succesfull.</returns>
        public static bool FireTriggersOnAll(IList<DataUnit> elements, string triggerType)
        {
            // Every element is processed even after a failure: its trigger fires, then OnModify on
            // its parent, and both results are ANDed into the return value. A parent shared by n
            // listed elements therefore receives n OnModify calls. Each failure is reported, and
            // one summary is added at the end.
            bool partial_result;
            //TRIGGERS ARE RUN
            bool result = true;
            elements.ForEach(child =>
            {
                partial_result = child.FireTrigger(triggerType);
                result &= partial_result;
                if (!partial_result)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "Fallo al lanzar trigger de algún hijo al borrar/añadir elemento.Hijo: " + child.Name + " Desc: " +
                        child.Desc + " Id: " + child.Id);
                }

                if (child.Parent != null)
                {
                    partial_result = child.Parent.FireTrigger(Triggers.ONMODIFY);
                }
                result &= partial_result;
                if (!partial_result)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "Fallo al lanzar trigger de algún hijo al borrar/añadir elemento.Hijo: " + child.Name + " Desc: " +
                        child.Desc + " Id: " + child.Id);
                }
            });
            if (!result)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "Fallo al lanzar trigger de algún hijo al borrar/añadir elemento");
            }
            return result;
        }

        /// <summary>
        ///     Given a Xpath retreives the children corresponding to that path.
        /// </summary>
        /// <param name="parent">Parent from where to search</param>
        /// <param name="xPath">Path to search.</param>
        /// <returns>Returns the DataUnit corresponding to the path.</returns>
        public static DataUnit FindChildGivenXPathString(DataUnit parent, string xPath)
        {
            // Walks a simple slash path from parent. Each segment is a class name from the Models
            // namespace, optionally filtered by [@name='..'], [@id='..'] and [@stereotype='..'];
            // ".." moves to the parent, "." stays, and names starting with "ICF" are skipped. For
            // example, "IED[@id='3']/Header" picks the IED child with Id 3, then that IED's only
            // Header child.
            DataUnit Children = null;
            String name,
                attName = "",
                attId = "",
                attStereo = "";
            Type ChildType;
            int entities;

            if (xPath.StartsWith("/"))
            {
                xPath = xPath.Substring(1);
            }
            // entities + 1 equals the number of pieces Split returns, so every segment is visited
            // once.
            entities = xPath.CountOccurencesOfChar('/');
            string[] xPaths = xPath.Split('/');
            Children = parent;
            for (int j = 0; j <= entities; j++)
            {
                attName = "";
                attId = "";
                attStereo = "";

                String childXpath = xPaths[j].Trim();

                // Any segment containing "..", not only one that is exactly "..", moves up one
                // level.
                if (childXpath.Contains(".."))
                {
                    Children = Children.Parent;
                }
                else if (!childXpath.Equals("."))
                {
                    if (childXpath.Contains('['))
                    {
                        if (childXpath.Contains("@name"))
                        {
                            // The value is the text between the first two single quotes after the
                            // attribute name, trimmed; "[@name='Main']" gives "Main". Each filter
                            // is found by its own search, so the filters may appear in any order.
                            String Aux =
                                childXpath.Substring(childXpath.IndexOf("@name") + "@name".Length + 1);
                            int auxint = Aux.IndexOf("'", 0) + 1;
                            attName = Aux.Substring(auxint, Aux.IndexOf("'", auxint) - auxint)
                                .Trim();
                        }
                        if (childXpath.Contains("@id"))
                        {
                            String Aux = childXpath.Substring(childXpath.IndexOf("@id") + "@id".Length + 1);
                            int auxint = Aux.IndexOf("'", 0) + 1;
                            attId = Aux.Substring(auxint, Aux.IndexOf("'", auxint) - auxint)
                                .Trim();
                        }
                        if (childXpath.Contains("@stereotype"))
                        {
                            String Aux =
                                childXpath.Substring(childXpath.IndexOf("@stereotype") + "@stereotype".Length + 1);
                            int auxint = Aux.IndexOf("'", 0) + 1;
                            attStereo = Aux.Substring(auxint, Aux.IndexOf("'", auxint) - auxint)
                                .Trim();
                        }

                        name = childXpath.Substring(0, childXpath.IndexOf('[')).Trim();
                    }
                    else
                    {
                        name = childXpath;
                    }

                    if (!name.StartsWith("ICF"))
                    {
                        // An unknown name gives a null type, which no child matches, so the step
                        // yields null.
                        ChildType = Type.GetType("Cymemex.Common.ICFDataManager.Models." + name.Trim() + ",Cymemex.Common.ICFDataManager");
                        if (Children != null)
                        {
                            Children = GetChildGivenTypeNameAndId(Children, ChildType, attName, attId, attStereo);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            return Children;
        }

        /// <summary>
        ///     Looks for an attrib or xmlAttrib in a DataUnit given XPath
        /// </summary>
        /// <param name="refElement">Element from where to search</param>
        /// <param name="xPath">Path to search.</param>
        /// <returns>Returns the DataUnit corresponding to the path.</returns>
        public static string FindValueOfAttribOrXmlAttribGivenSimpleXPathString(this DataUnit refElement, string xPath)
        {
            bool isXmlAtt = false;
            bool isZpath = false;
            string resultAttValue = string.Empty;


            // A "$(...)" wrapper is stripped, and it marks that a '#...#' value found at the path
            // must itself be evaluated relative to refElement. For example,
            // "$(Item/Attrib[@name='P'])" whose value is "#../X#" returns that ZPath's result.
            if (xPath.StartsWith("$("))
            {
                isZpath = true;
                xPath = xPath.Substring(2, xPath.Length - 3);
            }


            string lastElementOfPath = xPath.Split('/').Last();

            // A last segment "@x" means XML attribute x of the element one level up in the path,
            // read from its field "_x". Otherwise the path must end at an Attrib, whose Value is
            // returned as text; anything else gives an empty string.
            if (lastElementOfPath.StartsWith("@"))
            {
                xPath = xPath.Remove(xPath.LastIndexOf('/'));
                isXmlAtt = true;
            }

            DataUnit foundChild = FindChildGivenXPathString(refElement, xPath);

            if (isXmlAtt)
            {
                resultAttValue =
                    foundChild.GetXmlFieldValue("_" + lastElementOfPath.Substring(1));
            }
            else if (foundChild is Attrib)
            {
                resultAttValue = (foundChild as Attrib).Value.ToString();
            }

            if (!string.IsNullOrEmpty(resultAttValue) && isZpath)
            {
                if (resultAttValue.StartsAndEndsWith(ZpathDelimiterString))
                {
                    resultAttValue = ZpathOperators.ZpathObtResultado(resultAttValue, refElement);
                }
            }

            return resultAttValue;
        }

        /// <summary>
        ///     Search for a child in the parent passed given the type
        /// </summary>
        /// <param name="parent">The parent IICFElement from where to search</param>
        /// <param name="chl_type">The targeted type of the child</param>
        /// <param name="chl_name">The targeted name of the child</param>
        /// <param name="chl_id">The targeted id of the child</param>
        /// <param name="chl_stereo">The targeted stereotype of the child</param>
        /// <returns>Returns the found DataUnit, if none is found returns null.</returns>
        public static DataUnit GetChildGivenTypeNameAndId(DataUnit parent, Type chl_type, String chl_name,
            String chl_id, String chl_stereo)
        {
            // Searches direct children only, with an exact type match. Empty criteria are ignored.
            // Name and id are compared against the child's trimmed values, and stereotype exactly.
            // SingleOrDefault gives null when nothing matches and throws, uncaught here, when more
            // than one child matches.
            DataUnit Children = null;

            if (string.IsNullOrEmpty(chl_name) && string.IsNullOrEmpty(chl_id) && string.IsNullOrEmpty(chl_stereo))
            {
                Children = parent.getAllChildren.SingleOrDefault(chl => chl.GetType() == chl_type);
            }
            else if (string.IsNullOrEmpty(chl_id))
            {
                if (string.IsNullOrEmpty(chl_stereo))
                {
                    Children =
                        parent.getAllChildren.SingleOrDefault(
                            chl => chl.GetType() == chl_type && chl.Name.Trim() == chl_name);
                }
                else if (string.IsNullOrEmpty(chl_name))
                {
                    Children =
                        parent.getAllChildren.SingleOrDefault(
                            chl => chl.GetType() == chl_type && chl.Stereotype == chl_stereo);
                }
                else
                {
                    Children =
                        parent.getAllChildren.SingleOrDefault(
                            chl => chl.GetType() == chl_type && chl.Name.Trim() == chl_name && chl.Stereotype == chl_stereo);
                }
            }
            else if (string.IsNullOrEmpty(chl_name))
            {
                if (string.IsNullOrEmpty(chl_stereo))
                {
                    Children =
                        parent.getAllChildren.SingleOrDefault(
                            chl => chl.GetType() == chl_type && chl.Id != null && chl.Id.Trim() == chl_id);
                }
                else
                {
                    Children =
                        parent.getAllChildren.SingleOrDefault(
                            chl => chl.GetType() == chl_type && chl.Id != null && chl.Id.Trim() == chl_id && chl.Stereotype == chl_stereo);
                }
            }
            else if (string.IsNullOrEmpty(chl_stereo))
            {
                Children =
                    parent.getAllChildren.SingleOrDefault(
                        chl => chl.GetType() == chl_type && chl.Name.Trim() == chl_name && chl.Id.Trim() == chl_id);
            }
            else
            {
                Children =
                    parent.getAllChildren.SingleOrDefault(
                        chl =>
                            chl.GetType() == chl_type && chl.Name.Trim() == chl_name && chl.Id.Trim() == chl_id &&
                            chl.Stereotype == chl_stereo);
            }
            return Children;
        }

        /// <summary>
        ///     Retrieves a dictionary of pou and ied given a list of xPaths.
        /// </summary>
        /// <param name="icf">ICF where to look for the IEDs.</param>
        /// <param name="xPaths">List of XPaths to look</param>
        /// <returns>Dictionary of pou and ied with valid pou's.</returns>
        public static Dictionary<Pou, IED> GetPousGivenXpathString(ICFModel icf, IEnumerable<string> xPaths)
        {
            // For each XPath, the IED comes from the segment starting with "IED", its id being the
            // text between the first pair of single quotes: IED[@id='4'] gives "4". A last segment
            // pou[@name='X'] adds that pou, and a last segment starting with "ProgrammableLogic"
            // or "IED" adds all of the IED's pous. Any failure, including a pou already in the
            // dictionary, is reported for that XPath and the loop moves on; pous added before the
            // failure stay.
            var dict = new Dictionary<Pou, IED>();
            foreach (string xPath in xPaths)
            {
                try
                {
                    string[] xPathTokens = xPath.Split('/');

                    string iedRefString = xPathTokens.Last();

                    string id = xPathTokens.SingleOrDefault(x => x.StartsWith("IED")).Split('\'')[1];
                    IED selectedIED = icf.IEDs.Single(ied => ied.Id == id);

                    if (iedRefString.StartsWith("pou[@name"))
                    {
                        string pouName = iedRefString.Split('\'')[1];
                        Pou selectedPou = selectedIED.ProgrammableLogic.Programs.Pous.Single(p => p.Name == pouName);
                        dict.Add(selectedPou, selectedIED);
                    }
                    if (iedRefString.StartsWith("ProgrammableLogic") || iedRefString.StartsWith("IED"))
                    {
                        selectedIED.ProgrammableLogic.Programs.Pous.ForEach(p => dict.Add(p, selectedIED));
                    }
                }
                catch
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Fallo al procesar XPath con valor : " + xPath);
                }
            }
            return dict;
        }

        /// <summary>
        ///     Returns the next available logical identifier in the variable.
        /// </summary>
        /// <param name="scu">Reference IED, when the model is of an IED, retrieves SCU identifiers.</param>
        /// <returns>Returns the next IEDidentifier.</returns>
        public static string GetNextIEDIdentifier(DataUnit scu)
        {
            // Collects the identifiers in use. With no scu, they come from every IED in
            // DataSource.ICF, and a value that does not parse counts as 0. With an IED, they come
            // from the IED_id attributes under its IEDRefGrp reference group. Other scu types
            // collect nothing and get "0".
            var used = new List<int>();
            int value = 0;
            string newId = string.Empty;
            int freeSpare = -1;
            if (scu == null)
            {
                foreach (IED ied in DataSource.ICF.IEDs)
                {
                    int.TryParse((
                            ied.Header.Info.GetAllChildrenDeep()
                                .Where(att => att.Name == "IEDidentifier")
                                .SingleOrDefault() as Attrib).Value as String, out value);
                    used.Add(value);
                }
            }
            else if (scu.GetType() == typeof(IED))
            {
                // Single throws unless exactly one reference child has Id IEDRefGrp. IED_id
                // attributes at any depth below it count, and non-numeric ones are skipped.
                IEnumerable<Attrib> idAtts =
                    ((scu as IED).References.getAllChildren.Single(rf => rf.Id == "IEDRefGrp").GetAllChildrenDeep()
                        .OfType<Attrib>().Where(rat => rat.Name == "IED_id"));
                if (idAtts != null && idAtts.Count() > 0)
                {
                    // ReSharper disable once LoopCanBeConvertedToQuery
                    foreach (Attrib att in idAtts)
                    {
                        if (int.TryParse((att).Value as String, out value))
                        {
                            used.Add(value);
                        }
                    }
                }
            }

            if (used.Count() > 0)
            {
                List<int> usedInOrder = used.OrderBy(id => id).ToList();
                if (usedInOrder != null)
                {
                    // When the sorted identifiers end at count minus one, as with 0,1,2, the next
                    // value is the count, "3". With a duplicate such as 0,0,1, the last value is
                    // below count minus one, and the gap search runs instead.
                    if (usedInOrder[usedInOrder.Count() - 1] == usedInOrder.Count() - 1)
                    {
                        newId = used.Count().ToString();
                        // 255 is never handed out. When 0 to 254 are all used, the gap search runs
                        // and returns 255, and the check below turns that into "-1".
                        if (newId.Trim() != "255")
                        {
                            return newId;
                        }
                        freeSpare = FindFirstSpareIdentifier(used, usedInOrder);
                    }
                    else
                    {
                        // Otherwise the first gap is used, so 0,1,3 gives 2. A gap below the
                        // smallest value is not filled, so 1,2 gives 3.
                        freeSpare = FindFirstSpareIdentifier(used, usedInOrder);
                    }
                    // Any result above 254 is returned as "-1".
                    if (freeSpare > 254)
                    {
                        newId = "-1";
                    }
                    else
                    {
                        newId = freeSpare.ToString();
                    }

                    return newId;
                }
            }
            return "0";
        }

        /// <summary>
        /// Same scan as GetNextID: one past the value before the first jump of more than one in the
        /// sorted list, or the maximum plus one. The start value comes from the unsorted list but
        /// cannot cause a return, since the smallest value is never more than one above it.
        /// </summary>
        private static int FindFirstSpareIdentifier(List<int> iedidentifs, List<int> iedidentifsInOrder)
        {
            var actualID = iedidentifs[0];
            for (int i = 0; i < iedidentifsInOrder.Count(); i++)
            {
                if (iedidentifsInOrder[i] > actualID + 1)
                {
                    return actualID + 1;
                }
                actualID = iedidentifsInOrder[i];
            }
            return actualID + 1;
        }

        /// <summary>
        ///     Modifies the value of an attrib giving the element name+value
        /// </summary>
        /// <param name="element">element were to write</param>
        /// <param name="attribName">Attribute name</param>
        /// <param name="newAttValue">Value to change</param>
        /// <returns>True on success</returns>
        public static bool SetValueOfAttribInElement(this DataUnit element, string attribName, string newAttValue)
        {
            // Searches all descendants by Name. None gives false, and two with the same name make
            // SingleOrDefault throw. The write goes through the Value property.
            Attrib foundAttrib = element.GetAllChildrenDeep().OfType<Attrib>().SingleOrDefault(att => att.Name == attribName);
            if (foundAttrib != null)
            {
                foundAttrib.Value = newAttValue;
                return true;
            }
            return false;
        }

        public static string GetValueOfAttrib(string attribIdRefPath, DataUnit refElem)
        {
            try
            {
                // Resolves a '%' reference path from refElem. Only an Attrib yields a value, and a
                // null Value yields null.
                DataUnit foundAttrib = GetReferencedElement(attribIdRefPath, refElem);
                if (foundAttrib != null && foundAttrib is Attrib)
                {
                    return (foundAttrib as Attrib).Value?.ToString();
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetValueOfAttrib " + attribIdRefPath + ". " + ex.Message);
                return null;
            }

            return null;
        }

        /// <summary>
        ///     Sets a new value on a reference string to point to the given attribute
        /// </summary>
        /// <param name="idRefToSignal"></param>
        /// <param name="newValue"></param>
        /// <param name="varReference"></param>
        public static void ModifySignalsWriteableAttrib(string idRefToSignal, string newValue,
            DataUnit varReference)
        {
            // A missing reference is reported by GetReferencedElement and then ignored here.
            DataUnit refSignalAtt = GetReferencedElement(idRefToSignal, varReference);
            if (refSignalAtt != null)
            {
                refSignalAtt.CanSetValue = newValue;
            }
        }

        /// <summary>
        ///     Returns a string with all description of the name+"."+name+"."+desc of a chain of parents
        /// </summary>
        /// <param name="element">The starting point to process chain of parents</param>
        /// <returns>The string chain of desc (name+"."+name+"."+desc)</returns>
        public static string GetChainedParentsDesc(this DataUnit element)
        {
            // Prepends each ancestor's Desc followed by '.', stopping below the ICF root. Descs
            // "Bay1", "Prot" and "Trip", from the top down to the element, give "Bay1.Prot.Trip".
            string res = element.Desc;
            while (element.Parent != null && !(element.Parent is ICFModel))
            {
                element = element.Parent;
                res = element.Desc + DotChar + res;
            }
            return res;
        }

        public static void ReplaceReferenceDelimiterStringWithId(ref string refString, DataUnit refDataUnit)
        {
            // ReSharper disable once HeuristicUnreachableCode
            if (refDataUnit == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "Reference DataUnit is null, so IED Id cannot be retrieved and replaced in reference string. Error in function: ReplaceReerenceDelimiterStringWithId");
            }
            // Only full '%...%' references are touched. Every "$" in them becomes the Id of the
            // IED that is or contains refDataUnit, so "%$.G.A%" turns into "%7.G.A%".
            if (refString.StartsAndEndsWith(referencesDelimiterString))
            {
                if (refString.Contains(ReferenceToCurrentIED))
                {
                    if (refDataUnit is IED)
                    {
                        refString = refString.Replace(ReferenceToCurrentIED, refDataUnit.Id);
                    }
                    else
                    {
                        DataUnit parentIED = refDataUnit.GetParent<IED>();
                        refString = refString.Replace(ReferenceToCurrentIED, parentIED.Id);
                    }
                }
            }
        }

        /// <summary>
        /// ZPath-valued parameters are resolved first, replacing Value on the FilterParameter
        /// objects themselves, so the caller sees them changed. Then, in each filter, the first
        /// "$par(n)" token found is replaced, wherever that same token occurs, by the value of
        /// parameter n counted from 1: with values [a,b], "x=$par(2)" becomes "x=b". A different
        /// second token in the same filter stays as written. The result replaces listaFiltros as a
        /// list.
        /// </summary>
        public static void ResolveParameters(ref IEnumerable<string> listaFiltros,
            List<FilterParameter> funParams, DataUnit refDU)
        {
            // Resolve Zpaths
            foreach (FilterParameter param in funParams)
            {
                //Parámetro ZPath
                if (param.Value.StartsAndEndsWith(ZpathDelimiterString))
                {
                    param.Value = ZpathOperators.ZpathObtResultado(param.Value, refDU);
                }
            }
            // Resolve parameters
            var lista = listaFiltros.ToList();
            for (int i = 0; i < lista.Count(); i++)
            {
                if (lista[i] != null)
                {
                    int cadenaFiltroIndex = lista[i].IndexOf("$par(");

                    if (cadenaFiltroIndex > -1)
                    {
                        int closingBraceIndex = lista[i].IndexOf(")", cadenaFiltroIndex);
                        string paramCadena = lista[i].Substring(cadenaFiltroIndex, closingBraceIndex - cadenaFiltroIndex + 1);
                        // n is 1-based in the text and converted to a 0-based index; a non-number
                        // makes int.Parse throw.
                        int paramIndex = int.Parse(lista[i].Substring(cadenaFiltroIndex + "$par(".Length,
                                closingBraceIndex - (cadenaFiltroIndex + "$par(".Length))) - 1; //al 1 menos
                        lista[i] = lista[i].Replace(paramCadena, funParams[paramIndex].Value);
                    }
                }
            }
            listaFiltros = lista;
        }

        public static void SetIEDName_InIED(this IED ied, string newIEDName)
        {
            // Virtual IEDs, and IEDs without an IEDInfo/IEDname attribute, are left unchanged.
            Attrib iedNameAtrib = GetIEDNameAttrib_FromIED(ied);
            if (iedNameAtrib != null)
            {
                iedNameAtrib.Value = newIEDName;
            }

        }

        public static string GetIEDName_FromIED(this IED testingIED)
        {
            Attrib Name = GetIEDNameAttrib_FromIED(testingIED);
            // A missing or empty name is reported as a user error and returned as an empty string,
            // never null. Virtual IEDs take this path because the name lookup returns null for
            // them.
            if (Name == null || string.IsNullOrEmpty(Name.Value.ToString()))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.USER,
                    "IED name can not be null or empty.");
                return "";
            }
            return Name.Value.ToString();
        }

        public static string GetIEDIdentifier_FromIED(this IED testingIED)
        {
            Attrib IdAttrib = GetIEDIdentifierAttrib_FromIED(testingIED);
            if (IdAttrib == null)
            {
                // Virtual IEDs have no identifier attribute, so their _id is returned instead;
                // other IEDs without one give null.
                if (testingIED is VirtualIED)
                {
                    return testingIED._id;
                }
                return null;
            }
            return IdAttrib.Value.ToString();
        }

        public static Attrib GetIEDIdentifierAttrib_FromIED(this IED testingIED)
        {
            // A null IED is reported and gives null, and a virtual IED gives null without a
            // report.
            if (testingIED == null || (testingIED == null && !(testingIED is VirtualIED)))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.PROGRAM, "GetIDFromIED: parameter must be a valid IED.");
                return null;
            }
            if (testingIED is VirtualIED)
            {
                return null;
            }
            // Only a group with Id IEDInfo and an attribute with Id IEDidentifier count, both
            // compared without regard to case; the first match wins.
            if (testingIED.Header != null && testingIED.Header.Info != null)
            {
                for (int i = 0; i < testingIED.Header.Info.Groups.Count; i++)
                {
                    //Looks for the group named IEDInfo (RGROUPMODEL!)
                    if (string.Compare(testingIED.Header.Info.Groups[i].Id, "IEDInfo", true) == 0)
                    {
                        //Looks for the attrib named IEDidentifier (RATTRIBUTE!)
                        for (int j = 0; j < testingIED.Header.Info.Groups[i].Attributes.Count; j++)
                        {
                            if (string.Compare(testingIED.Header.Info.Groups[i].Attributes[j].Id, "IEDidentifier",
                                    true) == 0)
                            {
                                return testingIED.Header.Info.Groups[i].Attributes[j];
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static Attrib GetIEDNameAttrib_FromIED(this IED testingIED)
        {
            if (testingIED == null || (testingIED == null && !(testingIED is VirtualIED)))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.PROGRAM,
                    "GetIEDNameAttrib_FromIED: parameter must be a valid IED.");
                return null;
            }

            if (testingIED is VirtualIED)
            {
                return null;
            }

            // Same search as for the identifier, with attribute Id IEDname.
            if (testingIED.Header != null && testingIED.Header.Info != null)
            {
                for (int i = 0; i < testingIED.Header.Info.Groups.Count; i++)
                {
                    if (string.Compare(testingIED.Header.Info.Groups[i].Id, "IEDInfo", true) == 0)
                    {
                        for (int j = 0; j < testingIED.Header.Info.Groups[i].Attributes.Count; j++)
                        {
                            if (string.Compare(testingIED.Header.Info.Groups[i].Attributes[j].Id, "IEDname", true) == 0)
                            {
                                return testingIED.Header.Info.Groups[i].Attributes[j];
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     Retrieves identifier from testTIED, if it is an SCU Database File.
        /// </summary>
        /// <param name="itemTIED"></param>
        /// <returns></returns>
        public static string GetIEDIdentifier_FromItem(Item itemTIED)
        {
            string identifier = null;
            // Looked up by the attribute Name IED_id, without regard to case. If missing, it is
            // reported and the result is null.
            Attrib IdAttrib = GetAttribByName_FromItem(itemTIED, TagIEDIdentfier);
            if (IdAttrib != null)
            {
                identifier = IdAttrib.Value.ToString();
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.USER, "GetIEDIdentifier_FromItem: IED_id attrib not fount on Item.");
            }
            return identifier;
        }

        /// <summary>
        ///     Retrieves name from tesTTIED, if it is an SCU Database File.
        /// </summary>
        /// <param name="itemTIED"></param>
        /// <returns>string if all was OK, null if it has events on console and error table</returns>
        public static string GetIEDName_FromItem(Item itemTIED)
        {
            string name = null;
            Attrib Name = GetAttribByName_FromItem(itemTIED, TagIEDName);
            if (Name != null)
            {
                name = Name.Value.ToString();
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.USER,
                    "GetIEDName_FromItem: IED_Name attrib not fount on Item.");
            }
            return name;
        }

        public static Attrib GetAttribByName_FromItem(Item hdo, string Name)
        {
            // Direct attributes are searched before those inside list complex attributes. Names
            // are compared without regard to case, and the first match is returned.
            for (int i = 0; i < hdo.Attributes.Count; i++)
            {
                if (string.Compare(hdo.Attributes[i].Name, Name, true) == 0)
                {
                    return hdo.Attributes[i];
                }
            }
            for (int i = 0; i < hdo.ListComplexAttributes.Count; i++)
            {
                for (int j = 0; j < hdo.ListComplexAttributes[i].Attributes.Count; j++)
                {
                    if (string.Compare(hdo.ListComplexAttributes[i].Attributes[j].Name, Name, true) == 0)
                    {
                        return hdo.ListComplexAttributes[i].Attributes[j];
                    }
                }
            }
            return null;
        }

        public static Constants.TipoIED GetIEDTypeFromString(string tipoIED)
        {
            // Exact, case-sensitive match. Anything else, null included, maps to OtherIED, whereas
            // IsRelay and IsSCU ignore case.
            switch (tipoIED)
            {
                case "SCU":
                    return Constants.TipoIED.SCU;
                case "Relay":
                    return Constants.TipoIED.Relay;
                default:
                    return Constants.TipoIED.OtherIED;
            }
        }
        
        public static List<IED> GetListIEDsReferencedByIdentifier_FromICF(string IED_id)
        {
            return GetListIEDsReferencedByIdentifier_FromICF(IED_id, DataSource.ICF);
        }

        public static List<IED> GetListIEDsReferencedByIdentifier_FromICF(string IED_id, ICFModel serchingICF)
        {
            var IEDList = new List<IED>();
            // A null or empty identifier matches nothing. Identifiers are compared
            // case-sensitively, and virtual IEDs are compared by their _id.
            if (!string.IsNullOrEmpty(IED_id))
            {
                for (int i = 0; i < serchingICF.IEDs.Count; i++)
                {
                    if (string.Compare(GetIEDIdentifier_FromIED(serchingICF.IEDs.ElementAt(i)), IED_id) == 0)
                    {
                        IEDList.Add(serchingICF.IEDs.ElementAt(i));
                    }
                }
            }
            return IEDList;
        }

        public static List<IED> GetListIEDsReferencedByName_FromICF(string IED_name)
        {
            return GetListIEDsReferencedByName_FromICF(IED_name, DataSource.ICF);
        }

        public static List<IED> GetListIEDsReferencedByName_FromICF(string IED_name, ICFModel serchingICF)
        {
            var IEDList = new List<IED>();
            // Each IED's name is read through GetIEDName_FromIED, so every IED without a name,
            // virtual ones included, logs an error during the scan.
            if (!string.IsNullOrEmpty(IED_name))
            {
                for (int i = 0; i < serchingICF.IEDs.Count; i++)
                {
                    if (string.Compare(GetIEDName_FromIED(serchingICF.IEDs.ElementAt(i)), IED_name) == 0)
                    {
                        IEDList.Add(serchingICF.IEDs.ElementAt(i));
                    }
                }
            }
            return IEDList;
        }

        public static Item GetItemReferencedByIED_FromSCUDB(IED testIED, IED scu)
        {
            string idTestIED = GetIEDIdentifier_FromIED(testIED);
            return GetItemReferencedByIdentifier_FromSCUDB(idTestIED, scu);
        }
        
        /// <summary>
        /// Return null if zpathresult has more than 1 value
        /// </summary>
        public static Item GetItemReferencedByIdentifier_FromSCUDB(string idTestIED, IED scu)
        {
            if (idTestIED == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.PROGRAM,
                    "GetItemReferencedByIdentifier_FromSCUDB: idTestIED shouldn't be null");
                return null;
            }

            // The database node is found with the SCU's itemIEDZPath, which is empty for a non-SCU
            // or a missing definition; anything other than exactly one result gives null. Only its
            // direct Item children are checked, with IED_id compared without regard to case.
            IEnumerable<IICFElement> searchedItem = ZpathOperators.ZPathEvaluate(GetZPath2ReferenceDBFromSCU(scu), scu);

            if (searchedItem == null || searchedItem.Count() != 1)
            {
                return null;
            }
            for (int i = 0; i < searchedItem.ElementAt(0).getAllChildren.Count(); i++)
            {
                if (searchedItem.ElementAt(0).getAllChildren.ElementAt(i) is Item)
                {
                    // An Item without IED_id is reported by GetIEDIdentifier_FromItem and then
                    // skipped.
                    string identifier = GetIEDIdentifier_FromItem(
                            searchedItem.ElementAt(0).getAllChildren.ElementAt(i) as Item);
                    if (identifier != null && string.Compare(identifier.ToString(), idTestIED, true) == 0)
                    {
                        return searchedItem.ElementAt(0).getAllChildren.ElementAt(i) as Item;
                    }
                }
            }
            return null;
        }

        public static Item GetItemReferencedByName_FromSCUDB(IED testIED, IED scu)
        {
            return GetItemReferencedByName_FromSCUDB(GetIEDName_FromIED(testIED), scu);
        }

        public static Item GetItemReferencedByName_FromSCUDB(string nameTestIED, IED scu)
        {
            if (nameTestIED == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.PROGRAM,
                    "GetItemReferencedByName_FromSCUDB: nameTestIED shouldn't be null");
                return null;
            }

            // Same lookup as the identifier search, matching IED_name instead.
            IEnumerable<IICFElement> searchedItem = ZpathOperators.ZPathEvaluate(GetZPath2ReferenceDBFromSCU(scu), scu);
            if (searchedItem == null || searchedItem.Count() != 1)
            {
                return null;
            }
            for (int i = 0; i < searchedItem.ElementAt(0).getAllChildren.Count(); i++)
            {
                if (searchedItem.ElementAt(0).getAllChildren.ElementAt(i) is Item)
                {
                    string name = GetIEDName_FromItem(searchedItem.ElementAt(0).getAllChildren.ElementAt(i) as Item);
                    if (name != null && string.Compare(name.ToString(), nameTestIED, true) == 0)
                    {
                        return searchedItem.ElementAt(0).getAllChildren.ElementAt(i) as Item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Give match by identifier, always if scu
        /// </summary>
        /// <param name="IEDid"></param>
        /// <returns></returns>
        public static IED GetIEDReferencedByID_FromICF(string IEDid)
        {
            // Compares against the IED element's Id without regard to case, not against its
            // identifier attribute. If not found, it is reported and the result is null.
            for (int i = 0; i < DataSource.ICF.IEDs.Count; i++)
            {
                if (string.Compare(IEDid, DataSource.ICF.IEDs[i].Id, true) == 0)
                {
                    return DataSource.ICF.IEDs[i];
                }
            }

            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                CentralConsoleAndErrorManager.ErrorDetails.USER, "GetIEDReferencedByID_FromICF: IED with id =<" + IEDid + "> not found!");
            return null;
        }

        public static Constants.IEDLoadOptions CheckUniqueIEDIdentifierAndName(IED processingIED,
            ICFModel PseudoClonICFActual)
        {
            // Differs from ValidateIEDIdentifierAndName only in passing true to both checks, so
            // one match in each source is tolerated and a clash needs at least two.
            Attrib IdAtrib = GetIEDIdentifierAttrib_FromIED(processingIED);
            Attrib NameAtrib = GetIEDNameAttrib_FromIED(processingIED);

            // A missing or empty identifier or name ends the check with Skip after a user error.
            if (IdAtrib == null || string.IsNullOrEmpty(IdAtrib.Value.ToString()) || NameAtrib == null ||
                string.IsNullOrEmpty(NameAtrib.Value.ToString()))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.USER,
                    "IED and name: Identifiers can not be null or empty.");
                return Constants.IEDLoadOptions.Skip;
            }

            string Identifier = IdAtrib.Value.ToString();
            string Name = NameAtrib.Value.ToString();

            var validatedIdentifier = iedExistanceOpts.unique;
            // SCU and GID IEDs skip the identifier check; only their name is checked.
            if (!IsSCU(processingIED) && !IsGID(processingIED))
            {
                validatedIdentifier = CheckIEDIdentifier(Identifier, PseudoClonICFActual, true);
            }

            iedExistanceOpts VirtualIdentifier = CheckIEDName(Name, PseudoClonICFActual, true);
            // When both are unique the result is UpdateIED without asking; any clash opens the
            // dialog.
            if (validatedIdentifier == 0 && VirtualIdentifier == 0)
            {
                return Constants.IEDLoadOptions.UpdateIED; //Everything normal, not repeated or virtual
            }

            return GetUserAnswerIEDIdentifier(VirtualIdentifier, validatedIdentifier, ref NameAtrib, ref IdAtrib,
                PseudoClonICFActual,
                processingIED);
        }

        /// <summary>
        /// Here any single match of the identifier or the name counts as a clash.
        /// </summary>
        public static Constants.IEDLoadOptions ValidateIEDIdentifierAndName(this IED processingIED,
            ICFModel PseudoClonICFActual)
        {
            Attrib IdAtrib = GetIEDIdentifierAttrib_FromIED(processingIED);
            Attrib NameAtrib = GetIEDNameAttrib_FromIED(processingIED);

            if (IdAtrib == null || string.IsNullOrEmpty(IdAtrib.Value.ToString()) || NameAtrib == null ||
                string.IsNullOrEmpty(NameAtrib.Value.ToString()))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.USER,
                    "IED and name: Identifiers can not be null or empty.");
                return Constants.IEDLoadOptions.Skip;
            }

            string Identifier = IdAtrib.Value.ToString();
            string Name = NameAtrib.Value.ToString();

            iedExistanceOpts validatedIdentifier = iedExistanceOpts.unique;
            if (!IsSCU(processingIED) && !IsGID(processingIED))
            {
                validatedIdentifier = CheckIEDIdentifier(Identifier, PseudoClonICFActual);
            }

            iedExistanceOpts VirtualIdentifier = CheckIEDName(Name, PseudoClonICFActual);

            if (validatedIdentifier == 0 && VirtualIdentifier == 0)
            {
                return Constants.IEDLoadOptions.UpdateIED; //Everything normal, not repeated or virtual
            }

            return GetUserAnswerIEDIdentifier(VirtualIdentifier, validatedIdentifier, ref NameAtrib, ref IdAtrib,
                PseudoClonICFActual,
                processingIED);
        }

        public static void CheckUpdateIEDName(List<DataImport> lstDataImports)
        {
            // Triggers stay off for the whole pass, and the previous setting is put back at the
            // end.
            bool bufferTriggers = TriggersEnabled;
            TriggersEnabled = false;

            // All imported IEDs are collected first and passed to UpdateIEDNameReferences with
            // each rename, so references in any of them can be updated.
            var IEDs = new ObservableCollection<IED>(new List<IED>());
            lstDataImports.ForEach(at =>
            {
                IEDs.Add(at.IED);
            });

            foreach (DataImport IEDImport in lstDataImports)
            {
                // The name is read before validation because the dialog callback can write a new
                // one into this same attribute.
                string oldName = GetIEDNameAttrib_FromIED(IEDImport.IED)._value;

                if (IsRelay(IEDImport.IED) || IsSCU(IEDImport.IED) || IsGID(IEDImport.IED))
                {
                    Constants.IEDLoadOptions uresult = ValidateIEDIdentifierAndName(IEDImport.IED, DataSource.ICF);
                    // UpdateAll, Other and Skip all end the pass, leaving later imports
                    // unprocessed; only UpdateIED continues with the next one.
                    if (uresult == Constants.IEDLoadOptions.UpdateAll || uresult == Constants.IEDLoadOptions.Other)
                    {
                        break;
                    }
                    if (uresult == Constants.IEDLoadOptions.Skip)
                    {
                        break;
                    }
                    string newName = GetIEDNameAttrib_FromIED(IEDImport.IED)._value;

                    // A changed name is propagated to the references among the imported IEDs.
                    if (oldName != newName)
                    {
                        CIDOperators.UpdateIEDNameReferences(oldName, newName, IEDImport.IED, IEDs);
                    }
                }
            }

            TriggersEnabled = bufferTriggers;
        }
        /// <summary>
        /// Callback that the identifier window runs when the user confirms. It returns false,
        /// flagging the offending fields and showing a message, when the typed name or identifier
        /// clashes with the ICF or an SCU database; these checks run in the mode where any match
        /// counts. Otherwise it writes both values into the IED's attributes and reads them back,
        /// because an attribute may not hold the value written; a mismatch is flagged and reported.
        /// </summary>
        public static bool CheckNameAndIdentifier(winSelectIdentifier winSelection, object atrName,
            object atrIdentifier, object PseudoClonICFActual, object workingIEDobj)
        {
            var repeatedIED = iedExistanceOpts.unique;
            // For SCU and GID IEDs the identifier is not checked.
            if (!IsSCU(workingIEDobj as IED) && !IsGID(workingIEDobj as IED))
            {
                // Before the typed identifier is checked, the IED's identifier attribute receives
                // the current value of atrIdentifier.
                Attrib IdAtrib = GetIEDIdentifierAttrib_FromIED(workingIEDobj as IED);
                if (atrIdentifier is Attrib)
                {
                    IdAtrib.Value = (atrIdentifier as Attrib).Value;
                }
                repeatedIED = CheckIEDIdentifier(winSelection.iedIdentifier, PseudoClonICFActual as ICFModel);
            }

            iedExistanceOpts repeatedName = CheckIEDName(winSelection.iedName, PseudoClonICFActual as ICFModel);
            if (repeatedIED != 0 || repeatedName != 0)
            {
                winSelection.SetName(repeatedName != iedExistanceOpts.unique);
                winSelection.SetIdentifier(repeatedIED != iedExistanceOpts.unique);
                UpdateUserInfo(winSelection, repeatedIED, repeatedName);
                return false;
            }
            winSelection.SetName(false);
            winSelection.SetIdentifier(false);
            bool result = true;
            string Msg = "";

            (atrName as Attrib).Value = winSelection.iedName;
            if ((atrName as Attrib).Value.ToString() != winSelection.iedName)
            {
                winSelection.SetName(true);
                Msg = Msg + UITextLookupConverter.Traduccion("MsgNameError") + Constants.NewLineString;
                result = false;
            }

            (atrIdentifier as Attrib).Value = winSelection.iedIdentifier;
            if ((atrIdentifier as Attrib).Value.ToString() != winSelection.iedIdentifier)
            {
                winSelection.SetIdentifier(true);
                Msg = Msg + UITextLookupConverter.Traduccion("MsgIdentifierError") + Constants.NewLineString;
                result = false;
            }
            UpdateUserInfo(winSelection, Msg);
            return result;
        }

        /// <summary>
        /// Looks for the identifier among the IEDs of PseudoClonICFActual, then among the items of
        /// every SCU database. Without idToCheckExists, any hit returns at once. With it, one hit
        /// per source is allowed and only two or more count: an identifier held by one IED and by
        /// one database item gives unique, while a second database item gives repeatedVirtual. ICF
        /// clashes are checked first and reported as repeated.
        /// </summary>
        public static iedExistanceOpts CheckIEDIdentifier(string Identifier, ICFModel PseudoClonICFActual, bool idToCheckExists = false)
        {
            List<IED> actualIEDswithIDreferenced = GetListIEDsReferencedByIdentifier_FromICF(Identifier, PseudoClonICFActual);
            if (actualIEDswithIDreferenced.Count != 0) //If ID founded
            {
                if (idToCheckExists) //If editing an IED with valid identifier, only return false if another IED has the same one.
                {
                    if (actualIEDswithIDreferenced.Count > 1)
                    {
                        return iedExistanceOpts.repeated;
                    }
                }
                else
                {
                    return iedExistanceOpts.repeated;
                }
            }

            List<IED> SCUIEDs = CommsMngr.GetListSCUIEDsFromComsICF(PseudoClonICFActual);

            int count = 0;

            for (int i = 0; i < SCUIEDs.Count(); i++)
            {
                Item testItem = GetItemReferencedByIdentifier_FromSCUDB(Identifier, SCUIEDs.ElementAt(i));
                if (testItem != null) //If ID founded
                {
                    if (!idToCheckExists) //If not count return repeated. On count occasion, we only care if another ied has the same id.
                    {
                        return iedExistanceOpts.repeatedVirtual;
                    }
                    else
                    {
                        count++;
                    }
                }
            }

            if (count > 1)
            {
                return iedExistanceOpts.repeatedVirtual;
            }
            return iedExistanceOpts.unique;
        }

        /// <summary>
        /// Same logic as CheckIEDIdentifier, using the name in both the ICF and the SCU databases.
        /// </summary>
        public static iedExistanceOpts CheckIEDName(string name, ICFModel PseudoClonICFActual, bool IEDNameToCheckExists = false)
        {
            List<IED> actualIEDswithNameReferenced = GetListIEDsReferencedByName_FromICF(name, PseudoClonICFActual);
            if (actualIEDswithNameReferenced.Count != 0) //If ID founded
            {
                if (IEDNameToCheckExists)
                {
                    if (actualIEDswithNameReferenced.Count > 1)
                    {
                        return iedExistanceOpts.repeated;
                    }
                }
                else
                {
                    return iedExistanceOpts.repeated;
                }
            }

            List<IED> SCUIEDs = CommsMngr.GetListSCUIEDsFromComsICF(PseudoClonICFActual);

            int count = 0;

            for (int i = 0; i < SCUIEDs.Count(); i++)
            {
                Item testItem = GetItemReferencedByName_FromSCUDB(name, SCUIEDs.ElementAt(i));
                if (testItem != null) //If ID founded
                {
                    if (!IEDNameToCheckExists)
                    {
                        return iedExistanceOpts.repeatedVirtual;
                    }
                    count++;
                }
            }

            if (count > 1)
            {
                return iedExistanceOpts.repeatedVirtual;
            }

            return iedExistanceOpts.unique;
        }

        public static Constants.IEDLoadOptions GetUserAnswerIEDIdentifier(iedExistanceOpts repeatedIEDName,
            iedExistanceOpts repeatedIEDid, ref Attrib IEDName, ref Attrib IEDIdentifier, ICFModel PseudoClonICFActual,
            IED workingIED)
        {
            // The original values are kept so that every answer other than quit or select can put
            // them back, undoing anything the callback wrote.
            string name = IEDName.Value.ToString(), identifier = IEDIdentifier.Value.ToString();
            Cursor prevCursor = MouseExt.SafeOverrideCursor();
            // The override cursor is cleared while the modal dialog is open and restored when it
            // closes.
            MouseExt.SafeOverrideCursor(null);
            var win = new winSelectIdentifier();
            // CheckNameAndIdentifier runs as the window's callback with these attributes, so
            // accepted values are written into IEDName and IEDIdentifier while the dialog is still
            // open.
            win.SetCallback(CheckNameAndIdentifier, IEDName, IEDIdentifier, PseudoClonICFActual, workingIED);
            win.SetTitle(UITextLookupConverter.Traduccion("MsgIEDIdentifiers"));
            // 254 is passed as the window's maximum, the same ceiling GetNextIEDIdentifier
            // applies.
            win.SetMaxVal(254);
            win.SetButtonLabels(UITextLookupConverter.Traduccion("Accept"), UITextLookupConverter.Traduccion("MsgOmit"), UITextLookupConverter.Traduccion("Cancel"),
                UITextLookupConverter.Traduccion("MsgReplaceIED"));
            // Both fields are prefilled, and each is flagged when its check found a clash.
            win.SetName(IEDName.Value.ToString(), repeatedIEDName != 0);
            win.SetIdentifier(IEDIdentifier.Value.ToString(), repeatedIEDid != 0);
            UpdateUserInfo(win, repeatedIEDid, repeatedIEDName);
            win.Owner = GlobalVariables.MainWindow;
            win.ShowDialog();
            MouseExt.SafeOverrideCursor(prevCursor);
            switch (win.userResult)
            {
                // quit and select keep whatever the callback wrote and return UpdateIED.
                case result.quit:
                case result.select:
                    return Constants.IEDLoadOptions.UpdateIED;
                // global and change restore the original name and identifier and return UpdateAll
                // and Other respectively; any other answer restores them and returns Skip.
                case result.global:
                    IEDIdentifier.Value = identifier;
                    IEDName.Value = name;
                    return Constants.IEDLoadOptions.UpdateAll;
                case result.change:
                    IEDIdentifier.Value = identifier;
                    IEDName.Value = name;
                    return Constants.IEDLoadOptions.Other;
                default:
                    IEDIdentifier.Value = identifier;
                    IEDName.Value = name;
                    return Constants.IEDLoadOptions.Skip;
            }
        }

        public static void UpdateUserInfo(winSelectIdentifier win, iedExistanceOpts repeatedIED,
            iedExistanceOpts repeatedIEDName)
        {
            // Clashes with IEDs in the ICF and clashes with database items go into separate
            // messages. Each non-empty message is followed by its own options text, and the two
            // are shown joined by a space.
            string Msg = "";
            string MsgV = "";
            switch (repeatedIED)
            {
                case iedExistanceOpts.repeated:
                    Msg = Msg + UITextLookupConverter.Traduccion("MsgIEDAlreadyExists") + Constants.NewLineString;
                    break;
                case iedExistanceOpts.repeatedVirtual:
                    MsgV = MsgV + UITextLookupConverter.Traduccion("MsgIEDVirtualExists") + Constants.NewLineString;
                    break;
            }
            switch (repeatedIEDName)
            {
                case iedExistanceOpts.repeated:
                    Msg = Msg + UITextLookupConverter.Traduccion("MsgIEDNameAlreadyExists") + Constants.NewLineString;
                    break;
                case iedExistanceOpts.repeatedVirtual:
                    MsgV = MsgV + UITextLookupConverter.Traduccion("MsgIEDNameVirtualExists") + Constants.NewLineString;
                    break;
            }
            if (!string.IsNullOrEmpty(Msg))
            {
                Msg += UITextLookupConverter.Traduccion("MsgIEDAlreadyExistsOptions");
            }
            if (!string.IsNullOrEmpty(MsgV))
            {
                MsgV += UITextLookupConverter.Traduccion("MsgIEDVirtualExistsOptions");
            }
            win.SetMsg(Msg + " " + MsgV);
        }

        public static void UpdateUserInfo(winSelectIdentifier win, string ErrorMsg)
        {
            win.SetMsg(ErrorMsg);
        }

        public static void UpdateUserWindowName(winSelectIdentifier win, iedExistanceOpts repeatedIED)
        {
            // An ICF clash disables the update option and a database clash enables it; unique
            // changes nothing.
            switch (repeatedIED)
            {
                case iedExistanceOpts.repeated:
                    win.SetMsg(UITextLookupConverter.Traduccion("MsgIEDNameAlreadyExists") + Constants.NewLineString +
                               UITextLookupConverter.Traduccion("MsgIEDAlreadyExistsOptions"));
                    win.DisableUpdateIED();
                    break;
                case iedExistanceOpts.repeatedVirtual:
                    win.SetMsg(UITextLookupConverter.Traduccion("MsgIEDVirtualExists") + Constants.NewLineString +
                               UITextLookupConverter.Traduccion("MsgIEDVirtualExistsOptions"));
                    win.EnableUpdateIED();
                    break;
            }
        }

        public static bool IsRelay(string type)
        {
            // Case-insensitive; null gives false. IsSCU and IsGID work the same way for their type
            // names.
            if (type != null && string.Compare("Relay", type, true) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsRelay(this IED ied)
        {
            // A null IED or IEDType is reported and treated as not a relay; the SCU, GID and Other
            // overloads behave alike.
            if (ied == null || ied.IEDType == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.USER, "IsRelay: ied and ied.IEDType cannot be null.");
                return false;
            }
            return IsRelay(ied.IEDType);
        }

        public static bool IsSCU(string type)
        {
            if (type != null && string.Compare("SCU", type, true) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsSCU(this IED ied)
        {
            if (ied == null || ied.IEDType == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.USER, "IsSCU: ied and ied.IEDType cannot be null.");
                return false;
            }
            return IsSCU(ied.IEDType);
        }

        public static bool IsGID(string type)
        {
            if (type != null && string.Compare("GID", type, true) == 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsGID(this IED ied)
        {
            if (ied == null || ied.IEDType == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.USER, "IsGID: ied and ied.IEDType cannot be null.");
                return false;
            }
            return IsGID(ied.IEDType);
        }

        public static bool IsOther(string type)
        {
            // True for any non-empty type that is none of Relay, SCU or GID, compared without
            // regard to case; "relay" gives false and "Meter" gives true.
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }
            if (string.Compare(type, "Relay", true) == 0)
            {
                return false;
            }
            if (string.Compare(type, "SCU", true) == 0)
            {
                return false;
            }
            if (string.Compare(type, "GID", true) == 0)
            {
                return false;
            }
            return true;
        }

        public static bool IsOther(IED ied)
        {
            if (ied == null || ied.IEDType == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.USER, "IsOther: ied and ied.IEDType cannot be null.");
                return false;
            }
            return IsOther(ied.IEDType);
        }

        public static string GetZPath2ReferenceDBFromSCU(IED scuIED)
        {
            // A non-SCU IED, an SCU without EditComsDef, and a null itemIEDZPath all give an empty
            // string.
            if (IsSCU(scuIED))
            {
                return (scuIED.EditComsDef != null) ? scuIED.EditComsDef.itemIEDZPath ?? "" : "";
            }
            return "";
        }

        /// <summary>
        /// Return next free index on a element reference using as base a XPath formated 
        /// to use with ZpathOperators.ZPathEvaluate function
        /// example paramters:
        /// elemList: "../StagedClustering/IEDListAndDef/IEDGroup/IED"
        /// minvalue: ../StagedClustering/ClusterWithLoop/ClusterInfoRstp/HelloTime (the value must be a valid integer)
        /// </summary>
        public static int GetNextFreeIndex(string elemList, DataUnit duReference, string minValue)
        {
            int next = -1;
            try
            {
                // The start comes from minValue, which is either a number or a '#...#' ZPath; text
                // that does not parse leaves the start at 0.
                int initialValue = 0;
                //If minvalue references zpath, evaluate it.
                if (!string.IsNullOrEmpty(minValue))
                {
                    if (minValue.StartsAndEndsWith("#"))
                    {
                        int.TryParse(ZpathOperators.ZpathObtResultado(minValue, duReference), out initialValue);
                    }
                    else
                    {
                        int.TryParse(minValue, out initialValue);
                    }
                }

                next = initialValue;

                // A null or empty result returns the start value.
                IEnumerable<IICFElement> result = ZpathOperators.ZPathEvaluate(elemList, duReference);
                if (result == null)
                {
                    return initialValue;
                }
                List<IICFElement> entites = result.ToList();
                if (entites == null || entites.Count() == 0)
                {
                    return initialValue;
                }

                // Only Attrib results count, excluding duReference itself and negative values.
                // Sorting uses natural string order, so "10" follows "9". A non-numeric value
                // makes Convert throw when the query is enumerated, and the catch reports it.
                IEnumerable<int> sortedById =
                    entites.OfType<Attrib>()
                        .Where(
                            at =>
                                ((Convert.ToInt32(at.Value) >= 0)) && (at != duReference))
                        .OrderBy(at => at.Value.ToString(), new NaturalStringComparer())
                        .Select(att => Convert.ToInt32(att.Value));

                bool nextFound = true;
                // Looks for the first missing number from the start value upward: a start of 1
                // with values 1,2,4 gives 3, and 1,2,3 gives 4.
                for (int index = 0; index < sortedById.Count(); index++)
                {
                    next = index + initialValue;
                    if (next != sortedById.ElementAt(index))
                    {
                        nextFound = false;
                        break;
                    }
                }
                if (nextFound)
                {
                    next = initialValue + sortedById.Count();
                }
            }
            catch (Exception ex)
            {
                // On an exception, the value returned is whatever next held: -1 if the failure
                // came before the start value was set.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetNextFreeIndex- Excepcion : " + ex.Message +
                                                                  "\r\n" + ex.StackTrace);
            }
            return next;
        }

        /// <summary>
        /// Extrae la referencia y el tipo del objeto a partir de una referencia
        /// ej objeto ICF: "ICF:#../EthPort/AttrGrp/StatusComs[0]#"
        /// ej objeto SCL: "SCL:TCP_IED"
        /// ej objeto ST: "ST:PP,PROTECTION_TEST_TAB"
        /// </summary>
        /// <param name="templateIED"></param>
        /// <param name="objRef"></param>
        /// <returns> type of the referenced object or empty string if it is a type undefined </returns>
        public static string GetTypeReferencedObject(IED templateIED, string objRef, DataUnit dataunit = null)
        {
            // The type is the text before the first ':', so "SCL:TCP_IED" gives "SCL"; without a
            // ':' the result is empty.
            string type = string.Empty;
            string[] sourcetypeSplitted = objRef.Split(new char[] { ':' });
            if (sourcetypeSplitted.Length > 1)
            {
                type = sourcetypeSplitted[0];
            }
            return type;
        }

        /// <summary>
        /// si encuentra un patrón _scl:OBJETO_ o #PATH# será sustituidO por lo correspondiente
        /// recursivo: puede haber referencias, dentro de OBJETO, a otros _scl o #path#
        /// </summary>
        /// <param name="objref"></param>
        /// <returns></returns>
        public static string ResolveReferenceObject(IED iedConfig, string objref, DataUnit caller)
        {
            // An "_scl:" marker is looked for first, and a '#' only when there is none, so "_scl:"
            // markers are resolved before any ZPath whatever their position.
            int texini = objref.IndexOf("_scl:");
            if (texini == -1) texini = objref.IndexOf(ZpathDelimiterString);
            if (texini == -1) return objref; //devuelve referencia sin cambios al no haber coincidencia

            //busco los limites del string a interpretar
            string tipo;
            int texfin;
            // For "_scl:NAME_", the name runs from after the five-character prefix to the next
            // '_', so it cannot itself contain '_'. For a ZPath, the span runs to the next '#' and
            // keeps both delimiters.
            if (objref[texini] == '_')
            {
                texfin = objref.IndexOf("_", texini + 5);
                tipo = objref.Substring(texini + 5, texfin - texini - 5);
            }
            else
            {
                texfin = objref.IndexOf(ZpathDelimiterString, texini + 1);
                tipo = objref.Substring(texini, texfin - texini + 1);
            }
            object texRef;
            // SCL names go to the IED's SCLNav, and ZPaths are evaluated relative to caller. The
            // marker, up to its closing delimiter, is replaced by the result's text, and the whole
            // string is scanned again, so markers inside a result are resolved too; "ICF:#../A#"
            // becomes "ICF:" followed by the ZPath's result.
            if (objref[texini] == '_')
            {
                texRef = iedConfig.SCLNav.SelectedObject(tipo);
            }
            else
            {
                texRef = ZpathOperators.ZpathObtResultado(tipo, caller);
            }
            //componemos el objref nuevo
            string objref2 = objref.Substring(0, texini) + texRef.ToString() + objref.Substring(texfin + 1);

            //lanzar recursión antes de regresar
            return ResolveReferenceObject(iedConfig, objref2, caller);
        }
        /// <summary>
        /// Resolves any embedded markers, then dispatches on the prefix before the first ':'. SCL
        /// looks the name up through SCLNav, ICF resolves a '%' path relative to templateIED, ST
        /// reads the setting named by the text before the first comma, and LOGIC finds a pou by
        /// name. Only the text between the first and second ':' is used as the reference, and an
        /// unknown or missing prefix gives null.
        /// </summary>
        public static object GetReferencedObject(IED templateIED, string objRef, DataUnit dataunit = null)
        {
            //algunas referencias son _scl:OBJETO_ o #PATH# y generalmente OBJETO o PATH serán son _scl o #path#
            objRef = ResolveReferenceObject(templateIED, objRef, dataunit);

            object irefobj = null;

            string srcicf = templateIED.RelatedSCL.IED[0].name;
            string[] sourcetypeSplitted = objRef.Split(new char[] { ':' });
            if (sourcetypeSplitted.Length > 1)
            {
                string type = sourcetypeSplitted[0];
                string reference = sourcetypeSplitted[1];
                switch (type)
                {
                    case "SCL": irefobj = templateIED.SCLNav.SelectedObject(reference); break;
                    case "ICF": irefobj = DataOperators.GetReferencedElement(reference, templateIED); break;
                    case "ST":
                        {
                            // Por si la referencia incluye texto además del propio nombre, descartamos este texto.
                            string name = reference.Split(new char[] { ',' })[0].Trim();

                            irefobj = fileSet.GetSettingValueFilesetFormat(templateIED, name);
                        }
                        break;
                    case "LOGIC": irefobj = templateIED.ProgrammableLogic.Programs.Pous.SingleOrDefault(at => at.Name == reference); break;
                }
            }
            return irefobj;
        }
    }
}

/*
 * Holds the catalogue of stereotype definitions that XmlSerializer reads into typed lists, and
 * builds lookup dictionaries from them, keyed by stereotype name or by enum id. InitializeData
 * must run after deserialization and before any lookup. It merges the twelve data-type lists,
 * reports duplicate keys, builds the four dictionaries, and then walks every stereotype so each
 * DataUnit and its children point at their defining model through AsignStereotypeModel. Later,
 * AddStereotypes, RemoveStereotypes, AddEnums and RemoveEnums keep each list and its dictionary in
 * step, and AddStereotypes resolves models only for the entries it adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Root object for the stereotype XML: the XmlElement lists below map to repeated child
    /// elements, and the XmlIgnore dictionaries are derived from those lists at run time.
    /// </summary>
    [Serializable]
    public class Stereotypes
    {
        /// <summary>
        /// Init Data Stereotypes
        /// </summary>
        internal void InitializeData()
        {
            // Merges all twelve IDataType lists into one, so every one of them must be non-null,
            // because Cast and Enumerable.Concat throw ArgumentNullException on a null source. The
            // enum lists stay apart because they are keyed by idEnum, not by Stereotype.
            List<IDataType> lstIDataTypes = AttribTypesList.Cast<IDataType>()
                .Concat(ComplexAttribTypesList)
                .Concat(DynamicListComplexAttribTypesList)
                .Concat(ListComplexAttribTypesList)
                .Concat(ItemTypesList)
                .Concat(HMIDataObjectsTypesList)
                .Concat(ComplexItemTypesList)
                .Concat(GroupTypesList)
                .Concat(RsGroupTypesList)
                .Concat(ResourceGroupTypesList)
                .Concat(ReferenceGroupTypesList)
                .Concat(HierarchyGridFeaturesTypeList)
                .ToList();

            // A stereotype name must be unique across all twelve lists, not only within one: an
            // ItemType and a GroupType that share a Stereotype count as a duplicate. These checks
            // run before ToDictionary below, which throws ArgumentException on a repeated key.
            var duplicatesStereotypesDictionaryList = lstIDataTypes.Select(v => v.Stereotype).GetDuplicates();
            foreach (var stereotypeDup in duplicatesStereotypesDictionaryList)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Stereotipo Duplicado en StereotypesDictionaryList : " + stereotypeDup);
            }
            // The three enum families are checked separately, so the same idEnum may appear once
            // in each of EnumTypesList, DynamicEnumTypesList and EnumImageTypeList without being
            // reported.
            var duplicatesEnumTypes = EnumTypesList.Select(v => v.idEnum).GetDuplicates();
            foreach (var stereotypeDup in duplicatesEnumTypes)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Stereotipo Duplicado en EnumTypes : " + stereotypeDup);
            }

            var duplicatesDynamicEnumTypes = DynamicEnumTypesList.Select(v => v.idEnum).GetDuplicates();
            foreach (var stereotypeDup in duplicatesDynamicEnumTypes)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Stereotipo Duplicado en DynamicEnumtypes : " + stereotypeDup);
            }

            var duplicatesEnumImageTypeList = EnumImageTypeList.Select(v => v.idEnum).GetDuplicates();
            foreach (var stereotypeDup in duplicatesEnumImageTypeList)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Stereotipo Duplicado en EnumImageTypes : " + stereotypeDup);
            }

            // The dictionaries are rebuilt from scratch here and replace any earlier ones; the
            // lists remain the serialized source and the dictionaries are the lookup view over
            // them.
            StereotypesDictionary = lstIDataTypes.ToDictionary(ty => ty.Stereotype);
            Enumtypes = EnumTypesList.ToDictionary(ty => ty.idEnum);
            DynamicEnumtypes = DynamicEnumTypesList.ToDictionary(ty => ty.idEnum);
            EnumImageTypes = EnumImageTypeList.ToDictionary(ty => ty.idEnum);

            // Must come after the dictionary assignments, since AsignStereotypeModel resolves
            // names through StereotypesDictionary and the three enum dictionaries.
            SetStereotypesStereotypeModels();
        }

        /// <summary>
        /// Todos los Stereotipos en una lista
        /// Evitar usar esta lista, preferiblemente iterar sobre los Dictionarys
        /// </summary>
        [XmlIgnore]
        public List<IDataType> StereotypesDictionaryList
        {
            // Builds a new list from the dictionary values on every call, so adding to or removing
            // from the returned list does not change the catalogue; while StereotypesDictionary is
            // null this getter throws NullReferenceException.
            get { return StereotypesDictionary.Values.ToList(); }
        }

        /// <summary>
        /// Todos los Stereotipos en un Dictionary con key el Stereotipo
        /// <para>Cuando se instancia, se asigna el Stereotipo correspondiente a los unidata</para>
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, IDataType> StereotypesDictionary { get; set; }

        /// <summary>
        /// Enums Stereotypes
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, EnumType> Enumtypes { get; set; }

        /// <summary>
        /// DynamicEnum Stereotypes
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, DynamicEnumType> DynamicEnumtypes { get; set; }

        /// <summary>
        /// Keyed by idEnum like Enumtypes and DynamicEnumtypes, and like them it stays null until
        /// InitializeData or a caller assigns it.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, EnumImageType> EnumImageTypes { get; set; }

        /// <summary>
        /// XmlElement on a list makes XmlSerializer write each entry as a repeated element with the
        /// given name directly under the Stereotypes element, with no wrapping list element, so
        /// these names are the ones the stereotype XML must use.
        /// </summary>
        [XmlElement("ResourceGroupType")]
        public List<ResourceGroupType> ResourceGroupTypesList { get; set; }
        [XmlElement("ReferenceGroupType")]
        public List<ReferenceGroupType> ReferenceGroupTypesList { get; set; }
        [XmlElement("HierarchyGridFeaturesType")]
        public List<HierarchyGridFeaturesType> HierarchyGridFeaturesTypeList { get; set; }
        [XmlElement("GroupType")]
        public List<GroupType> GroupTypesList { get; set; }
        [XmlElement("RsGroupType")]
        public List<RsGroupType> RsGroupTypesList { get; set; }
        [XmlElement("ComplexItemType")]
        public List<ComplexItemType> ComplexItemTypesList { get; set; }
        [XmlElement("ItemType")]
        public List<ItemType> ItemTypesList { get; set; }
        [XmlElement("HMIDataObjectType")]
        public List<HMIDataObjectType> HMIDataObjectsTypesList { get; set; }
        [XmlElement("ComplexAttribType")]
        public List<ComplexAttribType> ComplexAttribTypesList { get; set; }
        [XmlElement("ListComplexAttribType")]
        public List<ListComplexAttribType> ListComplexAttribTypesList { get; set; }
        [XmlElement("DynamicListComplexAttribType")]
        public List<DynamicListComplexAttribType> DynamicListComplexAttribTypesList { get; set; }
        [XmlElement("AttribType")]
        public List<AttribType> AttribTypesList { get; set; }

        /// <summary>
        /// The enum lists are not part of StereotypesDictionary; they feed the three idEnum
        /// dictionaries, which AsignStereotypeModel consults only for Attrib units.
        /// </summary>
        [XmlElement("EnumType")]
        public List<EnumType> EnumTypesList { get; set; }
        [XmlElement("DynamicEnumType")]
        public List<DynamicEnumType> DynamicEnumTypesList { get; set; }
        [XmlElement("EnumImageType")]
        public List<EnumImageType> EnumImageTypeList { get; set; }

        /// <summary>
        /// Prefixes that CheckValueTypes tests with StartsWith, so an attribute Type counts as a
        /// value type when it begins with any entry; for example "FLOAT32" matches "FLOAT". The
        /// array is static and is shared by every Stereotypes instance.
        /// </summary>
        [XmlIgnore]
        public static string[] ValueTypes = new [] { "VisString", "MaskedVisString", "INT", "FLOAT", "BOOLEAN", "EnumType", "normalizedString", "Octect64", 
                                                      "tIPv4", "tMAC", "tImage", "DynamicEnumType", "MSDynamicEnumType", "MSEnumType",
                                                     "tColor", "tSound", "EnumImageType", "tFolder", "tFile", "tFont" };

        /// <summary>
        /// Resolves models for the whole catalogue; InitializeData calls it once the dictionaries
        /// exist.
        /// </summary>
        private void SetStereotypesStereotypeModels()
        {
            SetStereotypesStereotypeModels(StereotypesDictionary.Values.ToList());
        }

        /// <summary>
        /// Works in two passes over the given stereotypes only. Each stereotype is used as a
        /// DataUnit and each entry of its AllowedTypes is cast to one, so both must derive from
        /// DataUnit.
        /// </summary>
        private void SetStereotypesStereotypeModels(IList<IDataType> stereotypes)
        {
            // First pass: every allowed type gets its own StereotypeModel from its Stereotype, so
            // the models that children are pointed at in the second pass are already resolved.
            stereotypes.ForEach(sty =>
            {
                sty.AllowedTypes.ForEach(alwed =>
                {
                    AsignStereotypeModel((DataUnit)alwed);
                });
            });

            foreach (var stereotype in stereotypes)
            {
                var stereotypeUnit = stereotype as DataUnit;
                // Children whose Name equals an allowed type's Name take that allowed type as
                // their model and pass it down through SetChildrenStereotypeModel; the match is by
                // Name, not by Stereotype.
                foreach (DataUnit allowedType in stereotype.AllowedTypes)
                {
                    foreach (var child in stereotypeUnit.getAllChildren.Where(elem => elem.Name == allowedType.Name))
                    {
                        child.StereotypeModel = allowedType;
                        child.SetChildrenStereotypeModel();
                    }
                }

                // Every deep child is then resolved through AsignStereotypeModel, and its own
                // children are updated only when that returns true. A child already matched by
                // Name above gets a different model here if it is also among the deep children and
                // its Stereotype is in the dictionary.
                stereotypeUnit.GetAllChildrenDeep().ForEach(child =>
                {
                    if (AsignStereotypeModel(child))
                    {
                        child.SetChildrenStereotypeModel();
                    }
                });
            }
        }

        /// <summary>
        /// Given a Stereotype in the StereotypeModel of the DataUnit, searches and assigns Stereotype pointer to Stereotype in Xml
        /// </summary>
        public bool AsignStereotypeModel(DataUnit dataUnit)
        {
            // Returns true in two cases: the unit's Stereotype names an entry of
            // StereotypesDictionary, which becomes its StereotypeModel, or the unit is an Attrib
            // whose Type is a value type or a known enum id, and then no model is assigned. A null
            // _stereotype returns false with no report, and any exception is caught, reported with
            // its stack trace, and yields false.
            try
            {
                if (dataUnit._stereotype == null)
                {
                    return false;
                }

                string strStereotype = dataUnit.Stereotype;
                if (StereotypesDictionary.ContainsKey(strStereotype))
                {
                    dataUnit.StereotypeModel = (DataUnit)StereotypesDictionary[strStereotype];
                    return true;
                }
                else if (dataUnit is Attrib)
                {
                    // Example: an Attrib with Type "INT" whose Stereotype is not in the dictionary
                    // passes CheckValueTypes and returns true, and its StereotypeModel is left
                    // unchanged.
                    var castedAttrib = dataUnit as Attrib;
                    if (CheckValueTypes(castedAttrib) || Enumtypes.ContainsKey(castedAttrib.Type) || DynamicEnumtypes.ContainsKey(castedAttrib.Type) || EnumImageTypes.ContainsKey(castedAttrib.Type))
                        return true;
                }
                // Reached for a non-Attrib unit with an unknown Stereotype, or for an Attrib whose
                // Type matches nothing; the false return only takes effect if ThrowErrorDeveloper
                // returns.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Stereotype " + strStereotype + " not found ");
                return false;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("DataModels - AsignStereotypeModel - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Comprueba si el atributo tiene un ValueType, una lista cerrada
        /// </summary>
        public bool CheckValueTypes(Attrib attrib)
        {
            // Any gives false for an empty prefix list, and a null Type makes StartsWith throw
            // NullReferenceException, which the try in AsignStereotypeModel catches and reports.
            return ValueTypes.Any(val => attrib.Type.StartsWith(val));
        }

        /// <summary>
        /// Adds new stereotypes to Dictionary List and corresponding data type list
        /// </summary>
        public void AddStereotypes(IList<IDataType> newStereotypes)
        {
            foreach (var added in newStereotypes)
            {
                // Dictionary.Add throws ArgumentException if the name is already registered;
                // entries earlier in the batch stay added, and the model resolution at the end
                // does not run.
                StereotypesDictionary.Add(added.Stereotype, added);

                // Only the first matching type test applies, so an object goes into at most one
                // list; an IDataType that matches none of them is kept in the dictionary alone.
                if (added is HierarchyGridFeaturesType)
                {
                    HierarchyGridFeaturesTypeList.Add(added as HierarchyGridFeaturesType);
                }
                else if (added is ResourceGroupType)
                {
                    ResourceGroupTypesList.Add(added as ResourceGroupType);
                }
                else if (added is ReferenceGroupType)
                {
                    ReferenceGroupTypesList.Add(added as ReferenceGroupType);
                }
                else if (added is GroupType)
                {
                    GroupTypesList.Add(added as GroupType);
                }
                else if (added is RsGroupType)
                {
                    RsGroupTypesList.Add(added as RsGroupType);
                }
                else if (added is ComplexItemType)
                {
                    ComplexItemTypesList.Add(added as ComplexItemType);
                }
                else if (added is ItemType)
                {
                    ItemTypesList.Add(added as ItemType);
                }
                else if (added is HMIDataObjectType)
                {
                    HMIDataObjectsTypesList.Add(added as HMIDataObjectType);
                }
                else if (added is ComplexAttribType)
                {
                    ComplexAttribTypesList.Add(added as ComplexAttribType);
                }
                else if (added is ListComplexAttribType)
                {
                    ListComplexAttribTypesList.Add(added as ListComplexAttribType);
                }
                else if (added is DynamicListComplexAttribType)
                {
                    DynamicListComplexAttribTypesList.Add(added as DynamicListComplexAttribType);
                }
                else if (added is AttribType)
                {
                    AttribTypesList.Add(added as AttribType);
                }
            }
            // Resolves models for the new stereotypes only; existing units that refer to them by
            // name are not revisited here.
            SetStereotypesStereotypeModels(newStereotypes);
        }

        /// <summary>
        /// Removes stereotypes from Dictionary List and corresponding data type list
        /// </summary>
        public void RemoveStereotypes(IEnumerable<IDataType> oldStereotypes)
        {
            foreach (var removed in oldStereotypes)
            {
                // Dictionary.Remove ignores a name that is not present, and List.Remove drops only
                // the first equal entry and does nothing when there is none, so removing the same
                // stereotype twice raises no error.
                StereotypesDictionary.Remove(removed.Stereotype);

                // Follows the same first-match rule as AddStereotypes, but here ResourceGroupType
                // is tested first.
                if (removed is ResourceGroupType)
                {
                    ResourceGroupTypesList.Remove(removed as ResourceGroupType);
                }
                else if (removed is HierarchyGridFeaturesType)
                {
                    HierarchyGridFeaturesTypeList.Remove(removed as HierarchyGridFeaturesType);
                }
                else if (removed is ReferenceGroupType)
                {
                    ReferenceGroupTypesList.Remove(removed as ReferenceGroupType);
                }
                else if (removed is GroupType)
                {
                    GroupTypesList.Remove(removed as GroupType);
                }
                else if (removed is RsGroupType)
                {
                    RsGroupTypesList.Remove(removed as RsGroupType);
                }
                else if (removed is ComplexItemType)
                {
                    ComplexItemTypesList.Remove(removed as ComplexItemType);
                }
                else if (removed is ItemType)
                {
                    ItemTypesList.Remove(removed as ItemType);
                }
                else if (removed is HMIDataObjectType)
                {
                    HMIDataObjectsTypesList.Remove(removed as HMIDataObjectType);
                }
                else if (removed is ComplexAttribType)
                {
                    ComplexAttribTypesList.Remove(removed as ComplexAttribType);
                }
                else if (removed is ListComplexAttribType)
                {
                    ListComplexAttribTypesList.Remove(removed as ListComplexAttribType);
                }
                else if (removed is DynamicListComplexAttribType)
                {
                    DynamicListComplexAttribTypesList.Remove(removed as DynamicListComplexAttribType);
                }
                else if (removed is AttribType)
                {
                    AttribTypesList.Remove(removed as AttribType);
                }


            }
        }

        /// <summary>
        /// Adds Enum Types to list and dictionary
        /// </summary>
        public void AddEnums(IList<EnumType> newEnumTypes)
        {
            // The list is extended before the dictionary. ToDictionary throws ArgumentException
            // when the batch repeats an idEnum, and Enumtypes.Add throws when an id is already
            // registered; in either case the list keeps the new entries.
            EnumTypesList.AddRange(newEnumTypes);
            newEnumTypes.ToDictionary(ty => ty.idEnum).ForEach(x => Enumtypes.Add(x.Key, x.Value));
        }

        /// <summary>
        /// Adds Dynamic Enum Types to list and dictionary
        /// </summary>
        public void AddEnums(IList<DynamicEnumType> newEnumTypes)
        {
            // Same order and duplicate behaviour as the EnumType overload, applied to
            // DynamicEnumTypesList and DynamicEnumtypes.
            DynamicEnumTypesList.AddRange(newEnumTypes);
            newEnumTypes.ToDictionary(ty => ty.idEnum).ForEach(x => DynamicEnumtypes.Add(x.Key, x.Value));
        }

        /// <summary>
        /// EnumImageType overload, with the same list-then-dictionary order and duplicate behaviour
        /// as the other AddEnums overloads.
        /// </summary>
        public void AddEnums(IList<EnumImageType> newEnumTypes)
        {
            EnumImageTypeList.AddRange(newEnumTypes);
            newEnumTypes.ToDictionary(ty => ty.idEnum).ForEach(x => EnumImageTypes.Add(x.Key, x.Value));
        }

        /// <summary>
        /// Removes Enum Types from list and dictionary
        /// </summary>
        public void RemoveEnums(IEnumerable<EnumType> oldEnumTypes)
        {
            // Removes each entry from the list and its idEnum from the dictionary; entries or ids
            // that are missing are skipped without error, and the other two RemoveEnums overloads
            // work the same way.
            foreach (var removed in oldEnumTypes)
            {
                EnumTypesList.Remove(removed);
                Enumtypes.Remove(removed.idEnum);
            }
        }

        /// <summary>
        /// Removes Dynamic Enum Types from list and dictionary
        /// </summary>
        public void RemoveEnums(IEnumerable<DynamicEnumType> oldEnumTypes)
        {
            foreach (var removed in oldEnumTypes)
            {
                DynamicEnumTypesList.Remove(removed);
                DynamicEnumtypes.Remove(removed.idEnum);
            }
        }

        /// <summary>
        /// Removes Enum Image Types from list and dictionary
        /// </summary>
        public void RemoveEnums(IEnumerable<EnumImageType> oldEnumTypes)
        {
            foreach (var removed in oldEnumTypes)
            {
                EnumImageTypeList.Remove(removed);
                EnumImageTypes.Remove(removed.idEnum);
            }
        }
    }
}

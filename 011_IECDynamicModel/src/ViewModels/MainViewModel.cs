/*
 * Lets the user rebuild the IEC 61850 data model of one target IED. LoadData snapshots every IED's
 * SCL and config, builds a predefined model from the ICD profile of the IED's type and an editable
 * user-defined model, and fills the static lookup tables on DOVM. Drag-and-drop and the commands
 * then move, reorder, map, add and remove tree nodes, with mapping, removal and automapping
 * recorded on the shared static UndoRedo manager. The static AddUserLnNodeType builds new LN, DO,
 * DA and enum types from NSD definitions. Each type is named by a CRC-32 of its contents, so
 * identical structures share one id, and the types are merged into the static SCL's
 * DataTypeTemplates. LoadData must run first, since the statics it sets are read by the type
 * builders, Save, Exit and the drop logic.
 */
using Cymemex.Common.Infrastructure.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.Infrastructure.Wpf.Controls.MultiSelectTreeView;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.ResourceLibrary.Translation;
using IECDynamicModel.Views;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ICFDataManager.Operators;

namespace IECDynamicModel.ViewModels
{
    /// <summary>
    /// One instance serves as both the drag handler and the drop handler, so the drop decision made
    /// in DragOver and the action in Drop share the isMapOperation field.
    /// </summary>
    public class MainViewModel : ViewModelBase, IDragSource, IDropTarget
    {
        /// <summary>
        /// Set by LoadData. ModifyElement, ValidateModel, SaveChanges and the Exit paths all work
        /// on this IED, so they need LoadData to have run.
        /// </summary>
        IED targetIED;

        /// <summary>
        /// Used only by Exit, which closes the module after the user chooses to save or discard.
        /// </summary>
        IECDynamicModelModule iECDynamicModelModule;
        /// <summary>
        /// Static, so every instance and every caller that reaches it through the class share one
        /// undo history; map, remove and automap steps each open an UndoTransaction on it.
        /// </summary>
        public static UndoRedoManager UndoRedo = new UndoRedoManager();

        /// <summary>
        /// Assigned at the end of LoadData to the target IED's RelatedSCL. AddUserLnNodeType reads
        /// and rewrites its DataTypeTemplates, so the type builders need LoadData to have run
        /// before them.
        /// </summary>
        public static SCL SCL { get; private set; }

        /// <summary>
        /// Not assigned within this class; ModifyElement publishes an InfoSource on it to request
        /// editing of the selected element.
        /// </summary>
        internal IECObjectConfigEvent iecObjectConfigEvent;

        /// <summary>
        /// Not assigned within this class; Exit publishes null on it after saving, and the discard
        /// path does not publish.
        /// </summary>
        internal IECDataRefreshEvent iecDataRefreshEvent;

        //Intern Data
        public static List<string> ErrorsLoadingCID;

        /// <summary>
        /// Both are taken from the target IED's DynamicModellingInfo in LoadData. AddUserLnNodeType
        /// looks up a special DO by DO name, and SaveChanges walks the DAI lists of the special
        /// DOs.
        /// </summary>
        public static SpecialDOs SpecialDOs;
        public static SpecialLNs SpecialLNs;

        /// <summary>
        /// One snapshot per IED, in the order of DataSource.ICF.IEDs. Exit's No branch restores
        /// them by position, so that order must not change while the editor is open.
        /// </summary>
        List<Tuple<SCL, IEC61850Config>> backupDataIEDs = new List<Tuple<SCL, IEC61850Config>>();

        /// <summary>
        /// Current tree selection. The single-element commands read only index 0 after checking
        /// that the list has exactly one entry.
        /// </summary>
        List<ISelectable> selectedElements = new List<ISelectable>();

        /// <summary>
        /// Computed by DragOver for the item under the cursor and read by Drop. It is reset on
        /// every DragOver, so a drop uses the decision made on the last hover.
        /// </summary>
        bool isMapOperation;


        /// <summary>
        /// Only stores the module. LoadData must be called before the view model is used.
        /// </summary>
        public MainViewModel(IECDynamicModelModule iECDynamicModelModule)
        {
            this.iECDynamicModelModule = iECDynamicModelModule;
        }

        /// <summary>
        /// Static backing field, so the static AddUserLnNodeType can import DO types from the
        /// predefined model's dataTypeTemplates; the instance property wraps it only to raise
        /// change notification.
        /// </summary>
        public static IEDVM predefinedModel;
        public IEDVM PredefinedModel 
        { 
            get  { return predefinedModel;  }
            set { predefinedModel = value; OnPropertyChanged(nameof(PredefinedModel) ); }
        }

        /// <summary>
        /// Public field behind UserDefinedModel. SaveChanges reads this field directly when
        /// applying changes.
        /// </summary>
        public IEDVM userDefinedModel;
        public IEDVM UserDefinedModel
        {
            get { return userDefinedModel; }
            set { userDefinedModel = value; OnPropertyChanged(nameof(UserDefinedModel)); }
        }

        /// <summary>
        /// Replacing the list raises change notification. The commands query the current list each
        /// time they run or are asked whether they can run.
        /// </summary>
        public List<ISelectable> SelectedElements 
        {
            get { return selectedElements; }
            set { selectedElements = value; OnPropertyChanged(nameof(SelectedElements)); }
        }

        /// <summary>
        /// Filled by LoadData from the target IED's config, and only when that config has mapping
        /// settings.
        /// </summary>
        List<MappingSetting> mappingSettings;
        public List<MappingSetting> MappingSettings 
        {
            get { return mappingSettings; }
            set { mappingSettings = value; OnPropertyChanged(nameof(MappingSettings)); }
        }

        /// <summary>
        /// Returns the setting named "InformativeData", or null when there are no settings or no
        /// setting has that name. SaveChanges treats a value of "0" as a request to clear unset
        /// non-configurable DAI values.
        /// </summary>
        public MappingSetting InfoDataSetting
        {
            get { return MappingSettings?.SingleOrDefault(s => s.Name == "InformativeData"); }
        }

        /// <summary>
        /// Snapshots all IEDs first, then points the shared statics at the target IED, builds both
        /// models, and finally sets the static SCL. All of this runs under a wait cursor except the
        /// SCL assignment.
        /// </summary>
        public void LoadData(IED targetIED)
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                // Clears the snapshot list first, so reloading replaces earlier snapshots instead
                // of adding to them.
                backupDataIEDs.Clear();
                DataSource.ICF.IEDs.ForEach(ied =>
                {
                    // Each IED is snapshotted through CloneObject and CloneDataUnit. Exit's No
                    // branch puts these objects back in place of the IED's SCL and config.
                    backupDataIEDs.AddUnique(new Tuple<SCL, IEC61850Config>(ied.SCL.CloneObject(),
                        (IEC61850Config)ied.IEC61850Config.CloneDataUnit(ied, 1).Single()));
                });
            
                this.targetIED = targetIED;
                // These statics are read later by AddUserDoType and SaveChanges, so they always
                // reflect the most recently loaded IED.
                SpecialDOs = targetIED.IEC61850Config.DynamicModellingInfo.specialDOs;
                SpecialLNs = targetIED.IEC61850Config.DynamicModellingInfo.specialLNs;
                // Guarantees a UserDOIs container exists, because SaveChanges clears its DOI list
                // unconditionally.
                if (targetIED.IEC61850Config.UserDOIs == null)
                    targetIED.IEC61850Config.UserDOIs = new UserDOIS();

                // Resets the DOVM lookup tables, so entries from a previously loaded IED are not
                // carried over.
                DOVM.SourceModelDOIs = new Dictionary<string, DOVM>();
                DOVM.AlreadyListedDOIs = new List<DOI>();

                // Keyed by intId; ToDictionary throws if two predefined DOIs share an intId.
                DOVM.PredefDOIs = targetIED.IEC61850Config.PredefinedDOIs.DOI.ToDictionary(d => d.intId, d => d);
                DOVM.ConfigurableCDCs = targetIED.IEC61850Config.CDCS.CDC;

                // Only resources with a non-empty IntId, from the whole resource tree, are kept
                // for DOVM.
                DOVM.Resources = targetIED.Resources.GetAllChildrenDeep().Where(res => !string.IsNullOrEmpty(res.IntId)).ToList();

                //predefined Model
                var sourceSCL = ProfilesFunctions.LoadICD(targetIED.RelatedSCL.IED[0].type);
                // The predefined model comes from the ICD profile named by the type of the first
                // IED in the target's related SCL, with that profile's own data type templates.
                PredefinedModel = new IEDVM(sourceSCL.IED[0], sourceSCL.DataTypeTemplates);
                // Visits every DO, and every SDO together with its parent DO, under access points
                // that have a Server. For each intId the first DO seen is registered and later
                // duplicates are ignored; DOs without an intId are skipped.
                foreach (var d in PredefinedModel.AccessPoints.Where(apvm => apvm.Model.Server != null).SelectMany(ap => ap.LDevices).SelectMany(ld => ld.LNodes).SelectMany(ln => ln.DOs).SelectMany(d => d.SDOs.ConcatSingle(d)))
                {
                    string intId = d.DOIorSDI.GetIntId();
                    if (intId != null && !DOVM.SourceModelDOIs.ContainsKey(intId))
                        DOVM.SourceModelDOIs.Add(intId, d);
                }

                //user defined Model
                UserDefinedModel = new IEDVM(targetIED);

                // When the config has no mapping settings, MappingSettings is left unchanged.
                if (targetIED.IEC61850Config.MappingSettings != null)
                    MappingSettings = targetIED.IEC61850Config.MappingSettings.Setting;
            }
            // Set after the wait-cursor block; from here on AddUserLnNodeType writes new types
            // into this SCL's templates.
            SCL = targetIED.RelatedSCL;
        }

        #region move/map elements
        /// <summary>
        /// The dragged item itself becomes the payload, so Drop and the DragOver checks receive the
        /// view model object.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = dragInfo.SourceItem;
            dragInfo.Effects = DragDropEffects.Copy;
            
        }

        /// <summary>
        /// Every item may start a drag; DragOver decides where it can land.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            //Do nothing      
        }

        public void DragCancelled()
        {
            //Do nothing
        }

        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }

        /// <summary>
        /// Tests three cases in priority order: adopt as child, reorder next to the target, and map
        /// onto the target. If none applies, the effects are left unset and the drop is refused.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            // Without drag info or a target item there is nothing to test, and isMapOperation
            // keeps its previous value.
            if (dropInfo.DragInfo == null || dropInfo.TargetItem == null)
                return;

            isMapOperation = false;

            object data = dropInfo.DragInfo.Data;
            // Inserting before or after an item shifts the index by one. For example, a target at
            // Index 3 with a non-None insert position gives 4; dropping onto the item itself gives
            // 3.
            var offset = dropInfo.InsertPosition == RelativeInsertPosition.None ? 0 : 1;
            if (dropInfo.TargetItem is IMoveChild targetContainer && targetContainer.CanMoveChild(data))
            {
                // A container that accepts the payload as a child is highlighted; Drop handles
                // this through MoveChild.
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Copy;
            }
            else if (dropInfo.TargetItem is IReorderable target && target.CanReorder(data) && target.Index + offset >= 0)
            {
                // Reordering shows an insert line. The check requires Index plus offset to be
                // non-negative before it is allowed.
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.All;
            }
            else if (dropInfo.TargetItem is IMapeable<object> mapeableNode && mapeableNode.CanMapElement(data))
            {
                // Only this branch sets the flag, so Drop maps the payload instead of moving it.
                dropInfo.Effects = DragDropEffects.Copy;
                isMapOperation = true;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (isMapOperation)
            {
                // The mapping runs inside an undo transaction named "MapElement", so it can be
                // undone as one step.
                var mapeableNode = dropInfo.TargetItem as IMapeable<object>;
                using (new UndoTransaction(UndoRedo, "MapElement", false))
                    mapeableNode.MapElement(dropInfo.Data);
            }
            else
            {
                // Move and reorder path. If the dragged item's parent has the same runtime type as
                // the target, the target is treated as the new parent and takes the item through
                // MoveChild.
                CustomViewModelBase target = dropInfo.TargetItem as CustomViewModelBase;
                CustomViewModelBase data = dropInfo.Data as CustomViewModelBase;

                if (data.Parent.GetType().Equals(target.GetType()))
                {
                    (target as IMoveChild).MoveChild(dropInfo.Data);
                    return;
                }

                // Recomputes the same insert offset that DragOver used, so the index matches the
                // insert line that was shown.
                var offset = dropInfo.InsertPosition == RelativeInsertPosition.None ? 0 : 1;
                int insertIndex = target.Index + offset;

                // Within the same parent the item is reordered; otherwise it is relocated under
                // the target's parent at that index.
                if (data.Parent == target.Parent)
                    data.Reorder(insertIndex);
                else
                    data.Relocate(insertIndex, target.Parent);
            }
        }
        #endregion

        #region UserLN creation
        /// <summary>
        /// Builds an LN type from the selected DOs of lnVM. When originalLNType is given, its
        /// existing DO types are reused where possible. The new types are merged into
        /// SCL.DataTypeTemplates by id, and the LN type is returned.
        /// </summary>
        public static tLNodeType AddUserLnNodeType(LNodeEdition.LNClassVM lnVM, tLNodeType originalLNType = null)
        {
            // Collects the new LN type first, then every DO, DA and enum type produced for it; all
            // of them are merged into the templates at the end.
            List<object> types = new List<object>();

            tLNodeType lnTypeNode = new tLNodeType();
            lnTypeNode.lnClass = lnVM.NSDLnCLass.Name;
            types.Add(lnTypeNode);

            List<tDO> nodes = new List<tDO>();
            foreach (LNodeEdition.DataObjectVM v in lnVM.DataObjectVMList.Where(doVM => doVM.IsSelected))
            {
                // One DO per instance. When IsMulti is set the index is appended, so the name
                // "Ind" with 2 instances gives Ind1 and Ind2; otherwise the bare name is used.
                for (int i = (1); (i <= v.Instances); i++)
                {
                    tDO doNode = new tDO();
                    string sufix = ((v.IsMulti == true)
                                ? i.ToString()
                                : "");
                    doNode.name = (v.Name + sufix);
                    // Finds the DO with the same name in the original LN type, if there is one.
                    // SingleOrDefault throws if that type lists the name twice.
                    tDO originalTypeDO = (originalLNType == null) ? null : (originalLNType.DO.SingleOrDefault(d => d.name == doNode.name ));
                    
                    //if doVM.IsEditableStructure we must create the node Type even if it exists in the original LN
                    if (v.IsEditableStructure || originalTypeDO == null)
                    {
                        // The special DO entry, if any, changes which attributes are excluded and
                        // how valKind and valImport are set inside AddUserDoType.
                        SpecialDO specialDO = SpecialDOs.SpecialDO.SingleOrDefault(c => c.Name == doNode.name);
                        
                        // Only the selected DAs and SDOs are passed, so AddUserDoType uses these
                        // lists instead of the full NSD lists for this top-level DO.
                        List<INSDAttribute> dataAttributeList = v.DataAttributeVMList.Where(daVM => daVM.IsSelected == true).Select(daVM => daVM.NSDAttribute).ToList(); 
                        List<SubDataObject> subDataObjectList = v.SubDataObjectVMList.Where(sdoVM => sdoVM.IsSelected == true).Select(sdoVM => sdoVM.NSDSubdataObject).ToList(); 
                        string underlying_typeKind = v.NSDDataObject.UnderlyingTypeKind;
                        string underlying_type = v.NSDDataObject.UnderlyingType;
                        
                        //si importamos enumerados de instancias cargadas, debemos reasignar el underlying_type
                        if (string.IsNullOrEmpty(underlying_type) && originalLNType != null)
                        {
                            // Takes the first ENUMERATED attribute that has no type of its own.
                            // Its type in the original DO type becomes the underlying type for the
                            // rebuilt DO.
                            var newUnderlying = dataAttributeList.FirstOrDefault(da => da.TypeKind == "ENUMERATED" && string.IsNullOrEmpty(da.Type));
                            if (newUnderlying != null && originalTypeDO != null)
                            {
                                underlying_type = SCL.DataTypeTemplates.GetDOType(originalTypeDO.type).GetDA(SCL.DataTypeTemplates, newUnderlying.Name).type;
                            }
                        }
                            

                        // AddUserDoType returns the new DO type at position 0, followed by its
                        // nested types; only that first id is stored on the DO.
                        var newDoTypeId = AddUserDoType(specialDO, v.NSDDataObject.Type, underlying_typeKind, underlying_type, v.IsControllable, subDataObjectList, dataAttributeList, v.NSDDataObject.Variant);
                        types.AddRange(newDoTypeId);
                        doNode.type = ((tIDNaming)(newDoTypeId[0])).id;
                    }
                    else if (v.MappedElement != null)
                    {
                        // Reuses the type id of the mapped predefined DO and imports that DO type
                        // from the predefined model's templates into the target SCL.
                        doNode.type = v.MappedElement.Model.id;
                        SCL.DataTypeTemplates.ImportDOType(predefinedModel.dataTypeTemplates, v.MappedElement.Model.id);
                    }
                    else
                    {
                        // Keeps the type the DO already had in the original LN type.
                        doNode.type = originalTypeDO.type;
                    }
                    
                    nodes.Add(doNode);
                }
            }

            lnTypeNode.DO = nodes.ToArray();

            //Calculate Checksum to attach with node ID
            string unnamings = "";
            foreach (tDO node in lnTypeNode.DO)
            {
                unnamings += node.name + "_" + node.type;
            }

            // CRC-32 over the concatenated "name_type" of every DO, printed as lowercase hex
            // without padding, so two LN types with the same DOs in the same order get the same id
            // and are merged below instead of duplicated. Example: DOs Mod/ModcymemexX and
            // Beh/BehcymemexY hash the string "Mod_ModcymemexXBeh_BehcymemexY".
            string strResultCSum = Force.Crc32.Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(unnamings)).ToString("x");
            // The id is the LN class followed by "cymemex_" and the checksum, e.g.
            // "PTOCcymemex_1a2b3c4d"; the DO order produced by the loop above is part of the hash,
            // so reordering DOs yields a new type.
            lnTypeNode.id = lnTypeNode.lnClass + "cymemex_" + strResultCSum;
            lnTypeNode.SetPrivateName(lnTypeNode.id);

            // The template arrays are copied into lists, extended, and written back as new arrays.
            // A type whose id already exists is skipped, so the earlier definition stays.
            var dataTypeTemplates = SCL.DataTypeTemplates;
            List<tLNodeType> lnodeTypes = new List<tLNodeType>(dataTypeTemplates.LNodeType);
            List<tDOType> doTypes = new List<tDOType>(dataTypeTemplates.DOType);
            List<tDAType> daTypes = new List<tDAType>(dataTypeTemplates.DAType);
            List<tEnumType> enumTypes = new List<tEnumType>(dataTypeTemplates.EnumType);

            // Because the lists grow as types are added, duplicates within types itself are also
            // collapsed. Two SDOs built with the same checksum id produce only one DO type entry.
            foreach (var typeNode in types)
            {
                if (typeNode is tLNodeType)
                {
                    if (lnodeTypes.SingleOrDefault(c=> c.id == ((tLNodeType)typeNode).id)== null)
                    {
                        lnodeTypes.Add((tLNodeType)typeNode);
                    }
                }

                if (typeNode is tDOType)
                {
                    if (doTypes.SingleOrDefault(c => c.id == ((tDOType)typeNode).id) == null)
                    {
                        doTypes.Add((tDOType)typeNode);
                    }
                }

                if (typeNode is tDAType)
                {
                    if (daTypes.SingleOrDefault(c => c.id == ((tDAType)typeNode).id) == null)
                    {
                        daTypes.Add((tDAType)typeNode);
                    }
                }

                if (typeNode is tEnumType)
                {
                    if (enumTypes.SingleOrDefault(c => c.id == ((tEnumType)typeNode).id) == null)
                    {
                        enumTypes.Add((tEnumType)typeNode);
                    }
                }
            }

            // Replaces all four template arrays, including those that gained nothing.
            dataTypeTemplates.LNodeType = lnodeTypes.ToArray();
            dataTypeTemplates.DOType = doTypes.ToArray();
            dataTypeTemplates.DAType = daTypes.ToArray();
            dataTypeTemplates.EnumType = enumTypes.ToArray();

            // When an equal id already existed, the returned object is not the one stored in the
            // templates; only its id matches.
            return lnTypeNode;
        }


        
        /// <summary>
        /// Builds one DO type for a CDC and recurses into SDOs and constructed DAs. Returns a list
        /// with this DO type at position 0 followed by every nested DO, DA and enum type, which may
        /// contain repeated ids.
        /// </summary>
        private static List<object> AddUserDoType(SpecialDO specialDO, string cdc, string underlying_typeKind, string underlying_type, bool? controllable, 
            List<SubDataObject> subDataObjectList = null, List<INSDAttribute> dataAttributeList = null, string variant = null)
        {
            List<object> types2Add = new List<object>();
            
            tDOType doType = new tDOType();
            doType.cdc = cdc;
            List<tUnNaming> subDoNodes = new List<tUnNaming>();
            types2Add.Add(doType);

            // A matching CDC is required; First throws if none exists. An empty variant matches a
            // CDC of any variant.
            var cdcNSD = NSDInfo.CDCs.First(c => c.Name == cdc && (string.IsNullOrEmpty(variant) || c.Variant == variant));
            // The service CDC is optional. When present, it adds service attributes and its own
            // exclusion list.
            var CdcService = NSDInfo.ServiceCDCs.FirstOrDefault(c => c.cdc == cdc);
            
            // notSupported is a copy of the CDC's list, so the AddRange calls below affect only
            // this call.
            List<string> notSupported = new List<string>(cdcNSD.NotSupported);
            // For a special DO that names a configurable CDC, the names obtained from that CDC's
            // not-supported DA and BDA entries are also excluded.
            if (specialDO != null && !string.IsNullOrEmpty(specialDO.CymemexCDC))
            {
                var specCDC = DOVM.ConfigurableCDCs.SingleOrDefault(c => c.id == specialDO.CymemexCDC);
                if (specCDC.NotSupportedDAs.AnyAndNotNull())
                {
                    notSupported.AddRange(specCDC.NotSupportedDAs.Select(d => d.Values).IntersectAll());
                }

                if (specCDC.NotSupportedBDAs.AnyAndNotNull())
                {
                    notSupported.AddRange(specCDC.NotSupportedBDAs.Select(d => d.Values).IntersectAll());
                }
            }

            // A null list means the full NSD definition is used. Recursive calls for SDOs always
            // pass null, so nested DOs get every supported member.
            if (subDataObjectList == null)
            {
                subDataObjectList = cdcNSD.SubDataObject;
            }

            if (dataAttributeList == null)
            {
                 //DataAttributes (Except Extended ones)
                dataAttributeList = new List<INSDAttribute>();
                // Attributes with FC "EX" are left out of the default list, while service data
                // attributes are appended when a service CDC exists.
                dataAttributeList.AddRange(cdcNSD.DataAttribute.Where(da=> da.Fc != "EX"));
                
                //ServiceDataAttributes
                if (CdcService != null)
                    dataAttributeList.AddRange(CdcService.ServiceDataAttribute);
            }
            
            
            //SubDataObjects
            foreach (SubDataObject subDataObject in subDataObjectList)
            {
                // Each supported SDO gets its own DO type, built recursively with the same special
                // DO, underlying type, controllability and variant.
                if (!notSupported.Contains(subDataObject.Name))
                {
                    tSDO sdo = new tSDO();
                    sdo.name = subDataObject.Name;
                    var newdotypeId = AddUserDoType(specialDO, subDataObject.Type, underlying_typeKind, underlying_type, controllable, null, null, variant);
                    types2Add.AddRange(newdotypeId);
                    sdo.type = ((tDOType)newdotypeId[0]).id;
                    subDoNodes.Add(sdo);
                }
            }

            //Attributes
            foreach (INSDAttribute dataAttribute in dataAttributeList)
            {
                // An attribute is kept only when it is not excluded for the CDC (or the special
                // DO's CDC) and not excluded by the service CDC.
                if (!notSupported.Contains(dataAttribute.Name))
                {
                    if (CdcService == null || !CdcService.NotSupported.Contains(dataAttribute.Name))
                    {
                        // Per-attribute copies, so the overrides of a service attribute apply only
                        // to its own constructed type and do not carry over to the next attribute.
                        string underlyingtype = underlying_type;
                        string underlyingtypekind = underlying_typeKind;
                        tDA daNode = new tDA();
                        daNode.name = dataAttribute.Name;
                        // The FC text must be a tFCEnum member name; Enum.Parse throws otherwise.
                        daNode.fc = (tFCEnum)Enum.Parse(typeof(tFCEnum), dataAttribute.Fc);

                        //parameters involved only in 61850 DA (not extended DA)
                        if (dataAttribute.GetType() == typeof(DataAttribute))
                        {
                            // Exact type check, so only plain DataAttribute instances set the
                            // trigger options. Any text other than "true" gives false.
                            daNode.dchg = ((((DataAttribute)dataAttribute).Dchg == "true") ? true : false);
                            daNode.dupd = ((((DataAttribute)dataAttribute).Dupd == "true") ? true : false);
                            daNode.qchg = ((((DataAttribute)dataAttribute).Qchg == "true") ? true : false);
                        }



                        // A service attribute may override the underlying type and kind for the
                        // struct it builds. A BASIC service attribute is also tagged with a ProtNs
                        // value.
                        if (dataAttribute is ServiceDataAttribute serviceDataAttribute)
                        {

                            if (!string.IsNullOrEmpty(serviceDataAttribute.UnderlyingType))
                            {
                                underlyingtype = serviceDataAttribute.UnderlyingType;
                            }

                            if (!string.IsNullOrEmpty(serviceDataAttribute.UnderlyingTypeKind))
                            {
                                underlyingtypekind = serviceDataAttribute.UnderlyingTypeKind;
                            }

                            if (serviceDataAttribute.TypeKind == "BASIC")
                            {
                                var prns = new tProtNs() { Value = NSDInfo.GetProtNsValue };
                                daNode.ProtNs = daNode.ProtNs.AddToArray(prns);
                            }
                        }

                        if (!string.IsNullOrEmpty(dataAttribute.Value))
                        {
                            // The NSD default value becomes the attribute's single Val entry.
                            List<tVal> vals = new List<tVal>();
                            tVal val = new tVal();
                            val.Value = dataAttribute.Value;
                            vals.Add(val);
                            daNode.Val = vals.ToArray();
                        }

                        // CONSTRUCTED becomes a Struct with its own DA type, and ENUMERATED
                        // becomes an Enum type named by the attribute's Type or by the underlying
                        // type. "undefined" follows the DO's underlying kind, and anything else
                        // uses the attribute's Type as the basic type.
                        switch (dataAttribute.TypeKind)
                        {
                            case "CONSTRUCTED":
                                daNode.bType = "Struct";
                                var ca = NSDInfo.ConstructedAttribute.SingleOrDefault(c => c.Name == dataAttribute.Type);
                                if (ca != null)
                                {
                                    var newdatypeId = AddUserDaType(ca.Name, daNode.name, daNode.fc, cdc, underlyingtypekind, underlyingtype, controllable , variant);
                                    types2Add.AddRange(newdatypeId);
                                    daNode.type = ((tDAType)(newdatypeId[0])).id;
                                }
                                break;
                            case "ENUMERATED":
                                string nameEnum = dataAttribute.Type;
                                if (string.IsNullOrEmpty(nameEnum))
                                {
                                    nameEnum = underlying_type;
                                }
                                // AddEnumType returns an empty list for an unknown name. In that
                                // case the DA's type is set to the underlying type name directly.
                                var newEnumTypeIds = AddEnumType(nameEnum);
                                types2Add.AddRange(newEnumTypeIds);
                                daNode.bType = "Enum";
                                if (newEnumTypeIds.Count > 0)
                                    daNode.type = ((tEnumType)(newEnumTypeIds[0])).id;
                                else
                                    daNode.type = underlying_type;
                                break;
                            // "undefined" takes its shape from the method's underlying_typeKind
                            // and underlying_type parameters, not from the per-attribute service
                            // overrides.
                            case "undefined":
                                if (underlying_typeKind == "CONSTRUCTED")
                                {
                                    daNode.bType = "Struct";
                                    var ca2 = NSDInfo.ConstructedAttribute.SingleOrDefault(c => c.Name == underlying_type);
                                    if (ca2 != null)
                                    {
                                        var newdatypeId = AddUserDaType(ca2.Name, daNode.name, daNode.fc, cdc, underlyingtypekind, underlyingtype, controllable, variant);
                                        types2Add.AddRange(newdatypeId);
                                        daNode.type = ((tDAType)(newdatypeId[0])).id;
                                    }
                                }
                                else if (underlying_typeKind == "ENUMERATED")
                                {
                                    string nameEnum2 = dataAttribute.Type;
                                    if (string.IsNullOrEmpty(nameEnum2))
                                    {
                                        nameEnum2 = underlying_type;
                                    }
                                    var newEnumTypeIds2 = AddEnumType(nameEnum2);
                                    types2Add.AddRange(newEnumTypeIds2);
                                    daNode.bType = "Enum";
                                    if (newEnumTypeIds2.Count > 0)
                                        daNode.type = ((tEnumType)(newEnumTypeIds2[0])).id;
                                    else
                                        daNode.type = "";
                                }
                                else
                                {
                                    // For an underlying kind that is neither constructed nor
                                    // enumerated, the underlying type name itself becomes the
                                    // basic type.
                                    daNode.bType = underlying_type;
                                }
                                break;
                            default:
                                daNode.bType = dataAttribute.Type;
                                break;
                        }



                        //Attributes of "BasicDataAttribute" Struct type donÂ´t have NSDAttribute info associated
                        if (daNode.bType != "Struct")
                        {
                            // Struct attributes get no valKind or valImport because their BDAs
                            // carry them. Configurable is passed as false unless it is exactly
                            // true.
                            daNode.valKind = GetValKind(daNode.fc, daNode.name, cdc, (dataAttribute.Configurable == true ? true : false), controllable);
                            daNode.valImport = GetValImport(daNode.fc, daNode.name, cdc, (dataAttribute.Configurable == true ? true : false), controllable);
                        }

                        //special DAI handling (with "configurable" attribute)
                        if (specialDO != null)
                        {
                            // A matching special DAI with Att overrides both settings, even with
                            // null.
                            var spDAI = specialDO.dai.SingleOrDefault(d => d.name == dataAttribute.Name);

                            if (spDAI != null  && spDAI.Att != null)
                            {
                                daNode.valKind = spDAI.Att.valKind;
                                daNode.valImport = spDAI.Att.valImport;

                            }
                        }

                        //Sewtting values accordint to Zivercom needs
                        if (daNode.name == "dataNs")
                            daNode.SetValue("CYMEMEX:" + DateTime.Now.Year);

                        // The "ldNs" attribute gets its value from NSDInfo.Version7_4.
                        if (daNode.name == "ldNs")
                            daNode.SetValue(NSDInfo.Version7_4());
                        //END --> Sewtting values accordint to Zivercom needs



                        subDoNodes.Add(daNode);
                    }
                }
            }

            doType.Items = subDoNodes.ToArray();


            //Calculate Checksum for the attribute
            string unnamings = "";
            // SDOs contribute name_type. DAs contribute name_type_valKind_valImport_fc, with type
            // falling back to bType. For example, stVal with bType BOOLEAN, valKind "RO", no
            // valImport and FC ST gives "stVal_BOOLEAN_RO__ST".
            foreach (tUnNaming node in doType.Items)
            {
                if (node.GetType() == typeof(tSDO))
                {
                    unnamings += ((tSDO)node).name + "_" + ((tSDO)node).type;
                }
                else if (node.GetType() == typeof(tDA))
                {
                    string type = ((tDA)node).type != null ? ((tDA)node).type: ((tDA)node).bType;
                    unnamings += ((tDA)node).name + "_" + type + "_" + ((tDA)node).valKind + "_" + ((tDA)node).valImport+"_" + ((tDA)node).fc.ToString();
                }
            }

            string strResultCSum = Force.Crc32.Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(unnamings)).ToString("x");
            // The id is the CDC name plus "cymemex_" and the hex checksum, e.g. "SPScymemex_"
            // followed by the hash.
            doType.id = cdc + "cymemex_" + strResultCSum;
            doType.SetPrivateName(doType.id);

            return types2Add;
        }




        /// <summary>
        /// Builds the DA type for the constructed attribute caName. daBdaName carries the dotted
        /// path used by GetValKind and GetValImport. For example, "units" plus "SIUnit" becomes
        /// "units.SIUnit", which is excluded in the SV rules. Returns an empty list when neither
        /// the CDC nor a service CDC is found.
        /// </summary>
        private static List<object> AddUserDaType(string caName, string daBdaName, tFCEnum fc, string cdc, string underlying_typeKind, string underlying_type, bool? controllable, string variant = null)
        {
            List<object> types2Add = new List<object>();
            var cdcNSD = NSDInfo.CDCs.FirstOrDefault(c => c.Name == cdc && (string.IsNullOrEmpty(variant) || c.Variant == variant.ToString() ));
            var CdcService = NSDInfo.ServiceCDCs.FirstOrDefault(c => c.cdc == cdc);
            if ((cdcNSD == null) && (CdcService == null))
                return types2Add;
            var caNSD = NSDInfo.ConstructedAttribute.SingleOrDefault(c => c.Name == caName);
            // BDA types built from a service constructed attribute get a ProtNs entry after the
            // loop.
            bool isCdcService = (caNSD is ServiceConstructedAttribute);
            
            tDAType daType = new tDAType();
            types2Add.Add(daType);
            List<tBDA> bdaNodes = new List<tBDA>();
            
            //DAs
            foreach (SubDataAttribute subDataAttribute in caNSD.SubDataAttribute)
            {
                if (!cdcNSD.NotSupported.Contains(subDataAttribute.Name))
                {
                    if (CdcService == null || !CdcService.NotSupported.Contains(subDataAttribute.Name))
                    {
                        tBDA bdaNode = new tBDA();
                        bdaNode.name = subDataAttribute.Name;
                        // Same type mapping as for DAs, except that the "undefined" CONSTRUCTED
                        // branch looks up the sub-attribute's own Type rather than the underlying
                        // type.
                        switch (subDataAttribute.TypeKind)
                        {
                            case "CONSTRUCTED":
                                bdaNode.bType = "Struct";
                                var ca = NSDInfo.ConstructedAttribute.SingleOrDefault(c => c.Name == subDataAttribute.Type);
                                if (ca != null)
                                {
                                    // Nested structs extend the dotted path, so their BDAs get
                                    // valKind and valImport by full name.
                                    var newdatypeId = AddUserDaType(ca.Name, daBdaName + "." + bdaNode.name, fc, cdc, underlying_typeKind, underlying_type, controllable, variant);
                                    types2Add.AddRange(newdatypeId);
                                    bdaNode.type = ((tDAType)newdatypeId[0]).id;
                                }
                                break;
                            case "ENUMERATED":
                                string nameEnum = subDataAttribute.Type;
                                if (string.IsNullOrEmpty(nameEnum))
                                {
                                    nameEnum = underlying_type;
                                }
                                var newEnumTypeIds = AddEnumType(nameEnum);
                                types2Add.AddRange(newEnumTypeIds);
                                bdaNode.bType = "Enum";
                                if (newEnumTypeIds.Count > 0)
                                    bdaNode.type = ((tEnumType)(newEnumTypeIds[0])).id;
                                else
                                    bdaNode.type = underlying_type;
                                break;
                            case "undefined":
                                if (underlying_typeKind == "CONSTRUCTED")
                                {
                                    bdaNode.bType = "Struct";
                                    var ca2 = NSDInfo.ConstructedAttribute.SingleOrDefault(c => c.Name == subDataAttribute.Type);
                                    if (ca2 != null)
                                    {
                                        var newdatypeId = AddUserDaType(ca2.Name, daBdaName + "." + bdaNode.name, fc, cdc, underlying_typeKind, underlying_type, controllable, variant);
                                        types2Add.AddRange(newdatypeId);
                                        bdaNode.type = ((tDAType)(newdatypeId[0])).id;
                                    }
                                }
                                else if (underlying_typeKind == "ENUMERATED")
                                {
                                    string nameEnum2 = subDataAttribute.Type;
                                    if (string.IsNullOrEmpty(nameEnum2))
                                    {
                                        nameEnum2 = underlying_type;
                                    }
                                    var newEnumTypeIds2 = AddEnumType(nameEnum2);
                                    types2Add.AddRange(newEnumTypeIds2);
                                    bdaNode.bType = "Enum";
                                    if (newEnumTypeIds2.Count > 0)
                                        bdaNode.type = ((tEnumType)(newEnumTypeIds2[0])).id;
                                    else
                                        bdaNode.type = "";
                                }
                                else
                                {
                                    bdaNode.bType = underlying_type;
                                }
                                break;
                            default:
                                bdaNode.bType = subDataAttribute.Type;
                                break;
                        }



                        //Attributes of "BasicDataAttribute" Struct type donÂ´t have NSDAttribute info associated
                        if (bdaNode.bType != "Struct")
                        {
                            // Struct BDAs are skipped for the same reason as Struct DAs: their own
                            // BDAs carry the settings.
                            bdaNode.valKind = GetValKind(fc, daBdaName + "." + bdaNode.name, cdc, (subDataAttribute.Configurable == true ? true : false), controllable);
                            bdaNode.valImport = GetValImport(fc, daBdaName + "." + bdaNode.name, cdc, (subDataAttribute.Configurable == true ? true : false), controllable);
                        }
                        bdaNodes.Add(bdaNode);
                    }
                }
            }

            daType.BDA = bdaNodes.ToArray();

            //BasicDataAttribute prNs if needed
            if (isCdcService)
            {
                var prns = new tProtNs() { Value = NSDInfo.GetProtNsValue };
                List<tProtNs> protNsList = new List<tProtNs>();
                protNsList.Add(prns);
                daType.ProtNs = protNsList.ToArray();
            }

            //Calculate Checksum for the attribute
            string unnamings = "";
            // Each BDA contributes name_type_valKind_valImport_ followed by GetValue, with empty
            // parts leaving the underscores in place. For example, f with bType FLOAT32, valKind
            // "RO" and no valImport gives "f_FLOAT32_RO__" plus its value. ProtNs is not hashed.
            foreach (tBDA node in daType.BDA)
            {
                string type = node.type != null ? node.type : node.bType;
                unnamings += node.name + "_" + type + "_";
                
                if (!string.IsNullOrEmpty(node.valKind))
                    unnamings += node.valKind;
                unnamings += "_";
                if (!string.IsNullOrEmpty(node.valImport))
                    unnamings += node.valImport;
                unnamings += "_" + node.GetValue();
            }

            string strResultCSum = Force.Crc32.Crc32Algorithm.Compute(Encoding.ASCII.GetBytes(unnamings)).ToString("x");
            // The id is the constructed attribute name plus "cymemex_" and the checksum.
            daType.id = caName + "cymemex_" + strResultCSum;
            daType.SetPrivateName(daType.id);

            return types2Add;
        }



        /// <summary>
        /// Builds an enum type from the NSD enumeration of that name, or returns an empty list if
        /// none exists. The id is the name itself with no checksum, so the template merge keeps the
        /// first enum type with that name.
        /// </summary>
        private static List<object> AddEnumType(string name)
        {
            List<object> types2Add = new List<object>();
            var enumTypeNSD = NSDInfo.Enumeration.SingleOrDefault(c => c.Name == name);
            if (enumTypeNSD == null)
                return types2Add;
            tEnumType enumType = new tEnumType();
            types2Add.Add(enumType);
            List<tEnumVal> enumVals = new List<tEnumVal>();

            foreach (Literal l in enumTypeNSD.Literal)
            {
                tEnumVal enumVal = new tEnumVal();
                // ord takes the literal's numeric value and the enum value takes its name.
                enumVal.ord = l.LiteralVal.ToString();

                enumVal.Value = l.Name;
                enumVals.Add(enumVal);
            }

            enumType.EnumVal = enumVals.ToArray();
            enumType.id = name;

            return types2Add;
        }


        /// <summary>
        /// Returns "RO" unless a rule clears it to null. For example, FC SV with CDC MV clears it
        /// for any name except units.SIUnit, persistent or names containing minVal, maxVal or
        /// stepSize. FC SE with configurable false stays "RO", and FCs not listed, such as ST, stay
        /// "RO".
        /// </summary>
        private static string GetValKind(tFCEnum fc, string name, string cdc, bool configurable, bool? controllable)
        {
            string settings = "RO";

            switch (fc)
            {
                case (tFCEnum.SE):
                case (tFCEnum.SP):
                case (tFCEnum.CF):
                    if (configurable)
                        settings = null;
                    break;
                case (tFCEnum.DC):
                case (tFCEnum.EX):
                case (tFCEnum.MS):
                    settings = null;
                    break;
                case (tFCEnum.SV):
                    // Limits and units are never made writable here, whatever the CDC.
                    if (name != "units.SIUnit" && name != "persistent" && 
                        !name.Contains("minVal") && !name.Contains("maxVal") && !name.Contains("stepSize"))
                    {
                        // Command CDCs are cleared only when controllable is exactly true; null
                        // counts as not controllable.
                        if (CIDOperators.CDCCommand.Contains(cdc))
                        {
                            if (controllable == true)
                                settings = null;
                        }
                        else
                        {
                            switch (cdc)
                            {
                                case "MV":
                                case "CMV":
                                    settings = null;
                                    break;
                                case "BCR":
                                    // For BCR only units.multiplier and pulsQty are cleared.
                                    if (name == "units.multiplier" || name == "pulsQty")
                                        settings = null;
                                    break;
                            }
                        }
                    }
                    break;
            }

            return settings;
        }

        /// <summary>
        /// Returns "true" or null on rules parallel to GetValKind, with one difference: for BCR
        /// every non-excluded SV name gets "true", while GetValKind clears valKind only for
        /// units.multiplier and pulsQty.
        /// </summary>
        private static string GetValImport(tFCEnum fc, string name, string cdc, bool configurable, bool? controllable)
        {
            string settings = null;

            switch (fc)
            {
                case (tFCEnum.SE):
                case (tFCEnum.SP):
                case (tFCEnum.CF):
                    if (configurable)
                        settings = "true";
                    break;
                case (tFCEnum.DC):
                case (tFCEnum.EX):
                case (tFCEnum.MS):
                    settings = null;
                    break;
                case (tFCEnum.SV):
                    if (name != "units.SIUnit" && name != "persistent" &&
                        !name.Contains("minVal") && !name.Contains("maxVal") && !name.Contains("stepSize"))
                    {
                        if (CIDOperators.CDCCommand.Contains(cdc))
                        {
                            if (controllable == true)
                                settings = "true";
                        }
                        else if (cdc == "MV" || cdc == "CMV" || cdc == "BCR")
                        {
                            settings = "true";
                        }

                        
                    }
                    break;
            }

            return settings;
        }
        #endregion

        #region ModifyCommand
        public ICommand ModifyCommand
        {
            // A new DelegateCommand is created on each read, with CanModifyElement as its enable
            // check.
            get { return new DelegateCommand(ModifyElement, CanModifyElement); }
        }

        /// <summary>
        /// An LN node opens its own editor. DOVM, DataSetVM and LDeviceVM selections are published
        /// as view models, any other selection as its underlying Model, with the target IED
        /// attached as detail.
        /// </summary>
        void ModifyElement()
        {
            InfoSource infoSource = new InfoSource();
            infoSource.ModuleName = "IECDynamicModelModule";
            infoSource.SelectedElementDetail = this.targetIED;
            if (SelectedElements[0] is LNodeVM)
            {
                (SelectedElements[0] as LNodeVM).EditLNode();
            }
            else
            {
                if (SelectedElements[0] is DOVM || SelectedElements[0] is DataSetVM || SelectedElements[0] is LDeviceVM)
                {
                    infoSource.SelectedElement = SelectedElements[0];
                }
                else
                {
                    infoSource.SelectedElement = (SelectedElements[0] as IModel<object>).Model;
                }

                iecObjectConfigEvent.Publish(infoSource);                
            }

        }
        bool CanModifyElement()
        {
            // Enabled only for exactly one selected element whose CanEdit is true.
            return (SingleSelectedElement() && (SelectedElements[0] as CustomViewModelBase).CanEdit);
        }
        #endregion

        #region AddCommand
        public ICommand AddCommand
        {
            get { return new DelegateCommand(AddChild, CanAddChild); }
        }

        void AddChild()
        {
            (SelectedElements[0] as ICanAddChild).AddChild();
            (SelectedElements[0] as CustomViewModelBase).IsExpanded = true;
        }
        bool CanAddChild()
        {
            // Requires a single selection that implements ICanAddChild and reports CanAddChild.
            return SingleSelectedElement() && SelectedElements[0] is ICanAddChild && (SelectedElements[0] as ICanAddChild).CanAddChild;
        }
        #endregion        

        bool SingleSelectedElement()
        {
            // Null-safe, so the single-element commands are disabled before any selection is set.
            return SelectedElements != null && SelectedElements.Count == 1;
        }

        #region RemoveCommand
        public ICommand RemoveCommand
        {
            get { return new DelegateCommand(RemoveElements, CanRemoveElements); }
        }

        void RemoveElements()
        {
            // Iterates a copy, so the loop stays valid even if a Remove call changes
            // SelectedElements. All removals form one undo step.
            List<ISelectable> removableElements = SelectedElements.ToList();
            using (new UndoTransaction(UndoRedo, "RemoveElements", false))    
            removableElements.ForEach(it => (it as CustomViewModelBase).Remove());            
        }
        bool CanRemoveElements()
        {
            // Enabled when at least one element is selected and every selected element reports
            // CanBeRemoved.
            return (SelectedElements != null && SelectedElements.Any() == true)
                    && SelectedElements.Cast<CustomViewModelBase>().All(el => el.CanBeRemoved == true); ;
        }
        #endregion

        #region RemoveMappingCommand

        public ICommand RemoveMappingCommand
        {
            get { return new DelegateCommand(RemoveMapping); }
        }
        /// <summary>
        /// Mapping to null clears it on every selected mapeable element; other selections are
        /// skipped. It is one undo step, and the command is always enabled.
        /// </summary>
        void RemoveMapping()
        {
            using (new UndoTransaction(UndoRedo, "MapElement", false))
                foreach (var el in SelectedElements)
                {
                    if (el is IMapeable<object>)
                        (el as IMapeable<object>).MapElement(null);
                }
        }
        #endregion RemoveMappingCommand

        #region ValidateModelCommand
        public ICommand ValidateModelCommand
        {
            get { return new DelegateCommand(ValidateModel); }
        }

        private void ValidateModel()
        {
            // Validates the target IED, then shows only the message texts; the error types are
            // dropped. The dialog is shown even when there are no messages.
            IECValidation.ValidateIED(targetIED, true, Constants.fileType.icf);
            List<Tuple<string, Constants.ErrorType>> allMessages = IECValidation.GetLastValidationMessages();

            var errorsWindow = new VentAvisoImport("ErrorValidatingIEC61850", allMessages.Select(it => it.Item1));
            errorsWindow.ShowDialog();
        }
        #endregion ValidateModelCommand

        #region Automapping Command
        public ICommand AutomappingCommand
        {
            get { return new DelegateCommand(AutoMap); }
        }
        /// <summary>
        /// Maps each user-defined LN to the unique matching predefined LN, if there is one. The
        /// whole pass is one undo transaction, opened with true as its third argument, unlike the
        /// map and remove transactions.
        /// </summary>
        private void AutoMap()
        {
            if (UserDefinedModel == null)
                return;

            using (new UndoTransaction(UndoRedo, "AutoMap", true))
            using (new OverrideCursor(Cursors.Wait))
            {
                foreach (var ap in UserDefinedModel.AccessPoints)
                {
                    foreach (LDeviceVM ld in ap.Children)
                    {
                        foreach (LNodeVM ldUser in ld.Children)
                        {
                            LNodeVM ln = GetPredefinedLN(ldUser);
                            if (ln != null)
                            { 
                                ldUser.MapElement(ln);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects predefined LNs of the same class; the first exact prefix and instance match
        /// discards the looser candidates collected so far. A single candidate is returned
        /// directly. Otherwise only candidates containing every user DO name with the same CDC are
        /// kept, and a single survivor is returned, or null.
        /// </summary>
        private LNodeVM GetPredefinedLN(LNodeVM userLN)
        {
            var mappedLNs = new List<LNodeVM>();
            bool sufixMatch = false;
            if (userLN == null || PredefinedModel == null)
                return null;
            
            foreach (var predefinedAP in PredefinedModel.AccessPoints)
            {
                foreach(LDeviceVM ld in predefinedAP.Children)
                {
                    foreach(LNodeVM ln in ld.Children)
                    {
                        if (ln.LNClass == userLN.LNClass)
                        {
                            if (ln.Prefix == userLN.Prefix && ln.Inst == userLN.Inst)
                            {
                                // After the first exact match, non-exact candidates are no longer
                                // collected, so matches by class alone count only when no exact
                                // match exists.
                                if (!sufixMatch)
                                {
                                    mappedLNs.Clear();
                                    sufixMatch = true;
                                }
                                
                                mappedLNs.Add(ln);
                            }
                            else
                            {
                                if (!sufixMatch)
                                {
                                    mappedLNs.Add(ln);
                                }
                            }
                        }
                    }
                }
            }

            //Match is direct
            if (mappedLNs.Count == 1)
            {
                return mappedLNs[0];
            }
            else
            {
                //We compare all DOs in the User Defined LN against all possible mappedLNs
                for (int i = mappedLNs.Count - 1; i >= 0; i--)
                {
                    foreach (var userDO in userLN.DOs)
                    {
                        if (mappedLNs[i].DOs.SingleOrDefault(dovm => userDO.Name == dovm.Name && userDO.Model.cdc == dovm.Model.cdc) == null)
                        {
                            mappedLNs.RemoveAt(i);
                            break;
                        }
                    }
                }
                if (mappedLNs.Count == 1)
                return mappedLNs[0];
            }
            return null;
        }

        #endregion AutoMapping


        #region SaveCommand
        public ICommand SaveCommand
        {
            get { return new DelegateCommand(() => SaveChanges()); }
        }
        private void SaveChanges(bool refreshBackup = true)
        {
            // The user DOI list is emptied before ApplyChanges runs on the user-defined model.
            targetIED.IEC61850Config.UserDOIs.DOI.Clear();
            userDefinedModel.ApplyChanges();

            // LN types are checked against the LNs of the first IED only, and types whose id
            // starts with any IED name are always kept.
            var iedNames = targetIED.RelatedSCL.IED.Select(ied => ied.name).ToList();
            var lns = targetIED.RelatedSCL.IED[0].GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()).ToList();

            //Remove unused LNodeTypes
            foreach (var lnodeType in targetIED.RelatedSCL.DataTypeTemplates.LNodeType.ToList())
            {
                // For example, an unused type "PTOCcymemex_1a2b" is removed unless some IED name
                // is a prefix of it. The loop runs over a copy, so removal does not disturb it.
                if (!lns.Any(ln => ln.lnType == lnodeType.id) && !iedNames.Any(name => lnodeType.id.StartsWith(name)))
                {
                    targetIED.RelatedSCL.DataTypeTemplates.RemoveLNodeType(lnodeType.id);
                }
            }

            //Force Null Values if needed
            if (InfoDataSetting != null && InfoDataSetting._value == "0")
            {
                // With InformativeData set to "0", every non-configurable special DAI that has no
                // value gets its Val cleared on each LN of the first IED that has that DOI.
                foreach (tAnyLN ln in lns)
                {
                    foreach (var ssDO in SpecialDOs.SpecialDO.Where(spDO => spDO.dai.Any()))
                    {
                        var doi = ln.GetDOI(ssDO.Name);
                        if (doi != null)
                        {
                            foreach (var ssDAI in ssDO.dai.Where(dai => dai.configurable == "false" && string.IsNullOrEmpty(dai.value)))
                            {
                                var dai = doi.GetDAI(ssDAI.name);
                                if (dai != null)
                                {
                                    dai.Val = null;
                                }

                            }

                        }
                    }
                }
            }

            // Runs after the template clean-up, on every save.
            targetIED.CheckResourcesInExtRefs();

            // The save command refreshes the snapshots, so a later discard on Exit goes back to
            // the last saved state. Exit passes false because the module closes right after.
            if (refreshBackup)
            {
                backupDataIEDs.Clear();
                DataSource.ICF.IEDs.ForEach(ied => 
                {
                    backupDataIEDs.AddUnique(new Tuple<SCL, IEC61850Config>(ied.SCL.CloneObject(),
                        (IEC61850Config)ied.IEC61850Config.CloneDataUnit(ied, 1).Single()));
                });
            }

        }
        #endregion

        #region ExitCommand
        public ICommand ExitCommand 
        {
            get { return new DelegateCommand(Exit); }
        }
        private void Exit()
        {
            // Asks whether to apply changes, using the translated "ApplyChanges" text followed by
            // " ?"; Cancel or closing the box does nothing.
            MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ApplyChanges") + " ?", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            using (new OverrideCursor(Cursors.Wait))
            { 
                switch (messageBoxResult)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        // Saves, closes the module and publishes a refresh event with a null
                        // payload.
                        SaveChanges(refreshBackup:false);
                        iECDynamicModelModule.Close();
                        iecDataRefreshEvent.Publish(null);
                        break;
                    case MessageBoxResult.No:
                        // Puts each IED's snapshot back by position. This needs the IED list to
                        // have the same count and order as when LoadData or the last save took the
                        // snapshots. No refresh event is published on this path.
                        int index = 0;
                        foreach (var ied in DataSource.ICF.IEDs)
                        {
                            ied.RelatedSCL = backupDataIEDs[index].Item1;
                            ied.IEC61850Config = backupDataIEDs[index].Item2;
                            index++;
                        }
                        iECDynamicModelModule.Close();
                        break;
                    default:
                        break;

                }
            }
        }
        #endregion

        #region Undo/Redo Commands
        public ICommand UndoCommand
        {
            // Both commands delegate to the shared static manager, whose CanUndo and CanRedo
            // enable or disable them.
            get { return new DelegateCommand(UndoRedo.Undo, UndoRedo.CanUndo); }
        }

        public ICommand RedoCommand
        {
            get { return new DelegateCommand(UndoRedo.Redo, UndoRedo.CanRedo); }
        }
        #endregion Undo/Redo
    }
}

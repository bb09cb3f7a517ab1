/*
 * Builds the editable tree node for a data-object instance and, through the private constructor,
 * one child node per sub-object, recursively. Construction resolves the instance's intId against
 * static tables that must be filled before any DOVM is built, restoring an existing mapping or
 * picking up a user DOI. A node is either mapped to a same-cdc data object of another IED, taking
 * that source's intId and DOI data, or configured through a user DOI that SaveUserDOI adds to the
 * target IED config. Mapping and validity changes are reported upward through parent DOs to the
 * logical node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    public class DOVM : BaseDOVM, IMapeable<DOVM>
    {
        public static Dictionary<string, PredefDOI> PredefDOIs;  //Dictionary with key = intid -> predefDOI
        /// <summary>
        /// Source data objects keyed by intId; a predefined instance whose intId appears here
        /// starts out mapped to that entry.
        /// </summary>
        public static Dictionary<string, DOVM> SourceModelDOIs;
        /// <summary>
        /// The first node to reference a user DOI gets that object and lists it here; later nodes
        /// get a DataOperators.CloneObject result instead.
        /// </summary>
        public static List<DOI> AlreadyListedDOIs;
        internal static List<UserCDC> ConfigurableCDCs;
        public UserCDC UserCDC;
        public string Variant;
        private SpecialDOI specialDOI;
        private SpecialDO specialDO;

        internal static List<DataUnit> Resources;
        private PredefDOI PredefDOI;
        private readonly tDAI descDAI;
        public tDOI tDOI;
        public tSDI tSDI;
        private DOI userDOI;
        private DOVM mapedDOI;
        private DOVM parentDO;
        private LNodeVM parentLNode;
        private bool MustBeConfigured;
        private string originalIntId;

        public DOVM(tDOType tDOType, CustomViewModelBase parent, IEDVM parentied, bool expanded = true, tDO tDO = null, tDOI tDoi = null, tSDI tSdi = null) : base(tDOType, parentied)
        {
            Parent = parent;
            parentLNode = parent as LNodeVM;
            tDOI = tDoi;
            tSDI = tSdi;

            // Desc reads and writes the "d" DAI, or "du" when there is no "d".
            descDAI = GetDAI("d") ?? GetDAI("du");

            // DOIorSDI is null when neither a DOI nor an SDI was given, as for a sub-object
            // without SDIs; the intId lookups are then skipped.
            if(DOIorSDI != null)
            {
                originalIntId = DOIorSDI.GetIntId();
                if (!string.IsNullOrEmpty(originalIntId))
                {
                    PredefDOIs.TryGetValue(originalIntId, out PredefDOI);
                    if (PredefDOI != null)
                    {
                        if (SourceModelDOIs.Any() && SourceModelDOIs.ContainsKey(originalIntId))
                        {
                            mapedDOI = SourceModelDOIs[originalIntId];
                        }
                    }
                    else
                    {
                        // A non-predefined intId is searched among the target IED's user DOIs;
                        // SingleOrDefault throws if two share that IntId.
                        if (ParentIED.targetIED != null)
                        {
                            DOI userDOI = ParentIED.targetIED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(d => d.IntId == originalIntId);

                            if (AlreadyListedDOIs.Contains(userDOI))
                            {
                                this.userDOI = DataOperators.CloneObject(userDOI, true);
                            }
                            else
                            {
                                AlreadyListedDOIs.Add(userDOI);
                                this.userDOI = userDOI;
                            }
                        }
                    }
                }
            }

            // tDO is given only for top-level data objects, whose parent must be an LNodeVM; a
            // logical-node path P and name Pos give FCDAPath P.Pos.
            if (tDO != null)
            {
                Name = tDO.name;
                FullName = tDO.name;
                FCDAPath = parentLNode.FCDAPath + "." + tDO.name;

                // PresCond comes from the exact NSD entry; failing that, from an "Omulti" entry
                // matching the name after TrimEndDigits; with neither it becomes "E".
                DataObjectNSD = parentLNode.LNclassNSD.DataObjectsList.SingleOrDefault(d => d.Name == tDO.name);
                if (DataObjectNSD == null)
                {
                    DataObject opt = parentLNode.LNclassNSD.DataObjectsList.SingleOrDefault(d=>d.Name==tDO.name.TrimEndDigits() && d.PresCond == "Omulti");
                    if (opt != null)
                    {
                        PresCond = opt.PresCond;
                    }
                    else
                        PresCond = "E";
                }
                else
                    PresCond = DataObjectNSD.PresCond;
            }
            SDOs = new List<DOVM>();
            // For each SDO of the type: with SDI children, one node per SDI of the same name,
            // possibly none; without them, one node without an SDI.
            foreach (tSDO sdo in tDOType.Items.OfType<tSDO>())
            {
                var dotype = ParentIED.dataTypeTemplates.GetDOType(sdo.type);
                if (DOIorSDI != null && DOIorSDI.SDI != null)
                {
                    try
                    {
                        DOIorSDI.SDI.Where(tsdi => tsdi.name == sdo.name).ForEach(tsdi =>
                        {
                            SDOs.Add(new DOVM(dotype, this, sdo, tsdi));
                        });
                    }
                    catch(Exception e)
                    {
                        AddCIDLoadingError(parentied.Name + " - " + $"Error in SDI node in instance of {FCDAPath}");
                    }
                }
                else
                    SDOs.Add(new DOVM(dotype, this, sdo, null));
            }
            if(parentLNode != null && parentLNode.specialLN != null)
                specialDOI = parentLNode.specialLN.SpecialDOI.SingleOrDefault(spdoi => spdoi.Name == Name);
            specialDO = MainViewModel.SpecialDOs.SpecialDO.SingleOrDefault(spdo => spdo.Name == Name);

            // A matching special DO's CymemexCDC overrides the type's cdc for the decisions below;
            // a cdc missing from ConfigurableCDCs leaves UserCDC null and the node not
            // configurable.
            var zivcdc = specialDO?.CymemexCDC ?? Model.cdc;
            UserCDC = ConfigurableCDCs.SingleOrDefault(cdc => cdc.id == zivcdc);
            // CDCs in CDCSettingMustConfig always require configuration, those in CDCCommand only
            // when the type is controllable.
            MustBeConfigured = CIDOperators.CDCSettingMustConfig.Contains(zivcdc) || (CIDOperators.CDCCommand.Contains(zivcdc) && IsControllable);
            Variant = UserCDC?.Variants.AnyAndNotNull()==true ? Model.Items.OfType<tDA>().FirstOrDefault()?.fc.ToString() : null;
        }

        private DOVM(tDOType tDOType, DOVM parentDO, tSDO tSdo, tSDI tSdi): this(tDOType, parentDO, parentDO.ParentIED, false, null, null, tSdi)
        {
            Name = tSdo.name;
            FullName = Name;
            this.parentDO = parentDO;
            // The chained constructor saw a DOVM parent, so parentLNode was null there; it is
            // copied from the parent DO for ApplyChanges.
            parentLNode = parentDO.parentLNode;
            // Each DOVM ancestor's name is prefixed, stopping at the logical node: Z under Y under
            // data object X gives X.Y.Z.
            DOVM obj = parentDO;
            while (obj != null)
            {
                FullName = obj.Name + "." + FullName;
                obj = obj.Parent as DOVM;
            }

            FCDAPath = parentDO.FCDAPath + "." + Name;
        }
        public override bool CanEdit => Configurable && MappedElement == null;
        public override bool CanBeRemoved => false;

        public bool Configurable => UserCDC != null && (specialDOI == null || specialDOI.Configurable);

        public bool IsConfigValid
        {
            get
            {
                if (MappedFCDAPath == "???")
                    return false;

                // Configurable nodes that must be configured are valid when mapped or when every
                // DAI of the user DOI is non-empty (no DAIs also passes); other configurable nodes
                // pass. Non-configurable nodes need a mapping or a supported special DO.
                bool conf = true;
                if (Configurable)
                {
                    if (MustBeConfigured)
                    {
                        conf = MappedElement != null || (UserDOI != null && UserDOI.DAI.All(dai => !dai.IsEmpty()));
                    }
                }
                else
                {
                    conf = MappedElement != null || (specialDO != null && !specialDO.Unsupported);
                }

                if (conf)
                    return SDOs.All(sdo => sdo.IsConfigValid);

                return false;
            }
        }

        public string Desc
        {
            get => descDAI.GetValue();

            set
            {
                descDAI.SetValue(value);
                OnPropertyChanged(nameof(Desc));
            }
        }
        public string PresCond { get; private set; }

        public DataObject DataObjectNSD
        {
            get;
            private set;
        }

        public bool IsControllable
        {
            get
            {
                return Model.IsControllable();
            }
        }

        public IList<DOVM> SDOs { get; private set; }
        public string MappedFCDAPath
        {
            get
            {
                // A mapped node shows the source's path; "???" marks an intId with neither mapping
                // nor user DOI; null means nothing is assigned.
                if (mapedDOI != null)
                {
                    return mapedDOI.FCDAPath;
                }

                if(UserDOI == null && !string.IsNullOrEmpty(DOIorSDI.GetIntId()))
                {
                    return "???";
                }

                return null;
            }
        }

        public DOVM MappedElement
        {
            get => mapedDOI;

            set
            {
                MainViewModel.UndoRedo.Push(p => MappedElement = p, MappedElement, "MapElement");
                mapedDOI = value;
                // This instance takes the source's intId, or null when unmapping; when mapping,
                // the source's CopyDOI is called with this DOI or SDI and the user DOI is dropped.
                string sourceIntId = mapedDOI?.DOIorSDI.GetIntId();
                DOIorSDI.SetIntId(sourceIntId);
                if (mapedDOI != null)
                {
                    mapedDOI.DOIorSDI.CopyDOI(DOIorSDI);
                    UserDOI = null;
                }
                OnPropertyChanged(nameof(MappedFCDAPath));
                UpdateValidStatus();
            }
        }

        public DOI UserDOI
        {
            get
            {
                // Looked up lazily by the current intId and needs ParentIED.targetIED; once found,
                // the cached object is kept even if the intId changes.
                if(userDOI==null)
                {
                    userDOI = ParentIED.targetIED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(d => d.IntId == DOIorSDI.GetIntId());
                }
                return userDOI;
            }

            set
            {
                userDOI = value;
            }
        }

        public IEnumerable<string> PredefResources
        {
            get
            {
                // Unresolved references are skipped; a ShortName child S1 on a resource with empty
                // Desc and name N yields "S1 - N". Items are produced lazily per enumeration.
                if (PredefDOI != null && PredefDOI.ReferencesList.AnyAndNotNull())
                {
                    IEnumerable<DataUnit> resources = PredefDOI.ReferencesList.Select(r => Resources.SingleOrDefault(res => res.IntId == r));
                    foreach (DataUnit res in resources)
                    {
                        if (res != null)
                        {
                            string shortDesc = string.Empty; ;
                            DataUnit child = res.getAllChildren.SingleOrDefault(ch => ch.Name == "ShortName");
                            if (child != null)
                                shortDesc = (child as Attrib)._value + " - ";

                            shortDesc += string.IsNullOrEmpty(res.Desc) ? res.Name : res.Desc;

                            yield return shortDesc;
                        }
                    }
                }
            }
        }

        public bool PredefResVisible => PredefResources.AnyAndNotNull();

        public tDOI DOIorSDI
        {
            get
            {
                if (tDOI != null)
                {
                    return tDOI;
                }

                return tSDI;
            }
        }

        public tDAI GetDAI(string daiName)
        {
            return tDOI != null ? tDOI.GetDAI(daiName) : tSDI.GetDAI(daiName);
        }

        public void SaveUserDOI()
        {
            OnPropertyChanged(nameof(Desc));
            UpdateValidStatus();

            // After refreshing Desc and validity, the user DOI is added only if neither the user
            // nor the predefined DOIs already hold its intId; sub-objects are saved the same way.
            if (UserDOI != null && !string.IsNullOrEmpty(UserDOI.IntId))
            {
                var userDOIs = ParentIED.targetIED.IEC61850Config;
                if (!userDOIs.UserDOIs.DOI.Any(DOI => DOI.IntId == UserDOI.IntId) && !userDOIs.PredefinedDOIs.DOI.Any(DOI => DOI.intId == UserDOI.IntId))
                {
                    ParentIED.targetIED.IEC61850Config.UserDOIs.DOI.Add(UserDOI);
                }
            }
            SDOs.ForEach(sdo => sdo.SaveUserDOI());
        }

        private void UpdateValidStatus()
        {
            // Sub-objects notify their parent DO in turn, so every ancestor refreshes; top-level
            // objects make the logical node recheck itself.
            OnPropertyChanged(nameof(IsConfigValid));
            if (parentDO != null)
            {
                parentDO.UpdateValidStatus();
            }
            else
            {
                parentLNode.CheckLNConfigured();
            }
        }

        internal bool FCMatch(DOVM dovm)
        {
            // Compares this type's first DA with the same-named DA of the other type; missing
            // either DA counts as a match.
            var da = Model.Items.OfType<tDA>().FirstOrDefault();
            if (da != null)
            {
                var daIsrc = dovm.Model.Items.OfType<tDA>().FirstOrDefault(d=>d.name==da.name);
                if (daIsrc != null)
                    return da.fc == daIsrc.fc;
            }

            return true;
        }

        public override void ApplyChanges()
        {
            // Flags the logical node for a configuration revision update when the intId differs
            // from the one read at construction; unlike the base, Children are not walked.
            if (originalIntId != DOIorSDI.GetIntId())
            {
                parentLNode.Model.ConfigRevUpdate = true;
            }
        }
        public bool CanMapElement(object source)
        {
            return source is DOVM param && param.ParentIED != ParentIED && param.Model.cdc == Model.cdc && FCMatch(param);
        }

        public void MapElement(object source)
        {
            DOVM src = source as DOVM;
            // A source without an intId leaves the current mapping but still pairs sub-objects by
            // name and cdc; null unmaps this node and every sub-object.
            if ((src != null && !string.IsNullOrEmpty(src.DOIorSDI.GetIntId())) || source == null)
                MappedElement = src;

            if (src != null)
            {
                foreach (DOVM srcDO in src.SDOs)
                {
                    var dstSDO = SDOs.SingleOrDefault(dovm => srcDO.Name == dovm.Name && srcDO.Model.cdc == dovm.Model.cdc);
                    if (dstSDO != null)
                    {
                        dstSDO.MapElement(srcDO);
                    }
                }
            }
            else
            {
                SDOs.ForEach(sdo => sdo.MapElement(null));
            }
        }

        public void InitializeUserDOI(IED ied, UserCDC cdcTemplate)
        {
            // Without a user DOI, one is built from the CDC template; an existing one is
            // reinitialised with the IED and template.
            if (UserDOI == null)
            {
                UserDOI = new DOI(cdcTemplate);
            }
            else
            {
                UserDOI.Initialize(ied, cdcTemplate);
            }
        }
    }
}

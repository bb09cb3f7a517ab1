/*
 * Builds the editing view model for one data object: child entries come from the template's DC
 * attributes and from each AT of the user CDC, as condition flags, nested sub-object editors,
 * resource slots, reference fields, or plain and enumerated attributes. ResourceInfo and
 * IECReference accept drag-and-drop, but only for items from the same IED that also pass their
 * type rules. Each condition flag shows or hides the children that depend on it through
 * CondAtValueChanged. Stored values are turned into display form in the constructor, so
 * ConfigFinished must run when editing ends to turn them back, recompute the DOI id and save.
 */
using GongSolutions.Wpf.DragDrop;
using GooseInTree;
using IECDynamicModel.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.Models ;
using Microsoft.Practices.ServiceLocation;
using IECConfig.ViewModels;
using System.Windows.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace IECConfig.ViewModels
{
    public class DOIVM : IECListComplexAttribVM
    {
        /// <summary>
        /// One resource slot of a user DAI: index picks the slot, and a drop of exactly one
        /// DataUnit fills it.
        /// </summary>
        public class ResourceInfo : IECAttributeVM, IDropTarget
        {
            /// <summary>
            /// Comma-split list of accepted reftype entries from the AT; it stays null when the
            /// AT's reftype is empty.
            /// </summary>
            private string[] reftype;
            private DAI userDAI;
            private int index;
            private IECDynamicModel.ViewModels.DOVM dynDOVM;

            public ResourceInfo(IECDynamicModel.ViewModels.DOVM dynDOVM, AT at, DAI userDAI, int index = 0) : this(dynDOVM, at, at.Desc, at.Reftype, at.Tooltip, userDAI, index) { }
            /// <summary>
            /// The base value getter reads the resource description at slot i from userDAI, so the
            /// displayed value is fetched through the DAI each time it is read.
            /// </summary>
            public ResourceInfo(IECDynamicModel.ViewModels.DOVM dynDOVM, AT at, string desc, string reftype, string tooltip,  DAI userDAI, int i) : base(desc, () => userDAI.GetResourceDesc(i))
            {
                At = at;
                this.dynDOVM = dynDOVM;
                this.userDAI = userDAI;
                index = i;
                if (!string.IsNullOrEmpty(reftype))
                {
                    this.reftype = reftype.Split(',');
                }
                ToolTip = tooltip;
            }
            /// <summary>
            /// Clearing goes through SetValue(null), so the slot is emptied, the display refreshed
            /// and the DOI id recalculated just as for a drop, but no attribute values are pushed.
            /// </summary>
            protected override void ClearValue()
            {
                SetValue(null);
            }
            /// <summary>
            /// A drop is allowed only when every check passes and Copy is set at the end; each
            /// early return leaves the drop without the Copy effect.
            /// </summary>
            public void DragOver(IDropInfo dropInfo)
            {
                if (dropInfo.DragInfo == null)
                {
                    return;
                }
                var resources = dropInfo.DragInfo.Data as IEnumerable<DataUnit>;
                // Only a single dragged DataUnit is accepted; a selection of several is ignored.
                if (resources != null && resources.Count() == 1)
                {
                    DataUnit resource = resources.Single();
                    // The resource must belong to the very IED object this data object is edited
                    // for; the comparison is by reference.
                    if (!ReferenceEquals(resource.GetParent<Cymemex.Common.ICFDataManager.Models.IED>(), dynDOVM.ParentIED.targetIED))
                    {
                        return;
                    }
                    // Only the first two characters of each reftype entry are compared with the
                    // resource IntId prefix. reftype stays null when the AT had no reftype, and
                    // then no resource matches.
                    if (!string.IsNullOrEmpty(resource.IntId) && reftype != null && reftype.Any(reft => resource.IntId.StartsWith(reft.Substring(0, 2))))
                    {
                        // For example an IntId beginning "14" gives the prefix "14", which selects
                        // the setting checks below and is also the key for the type path lookup.
                        string intIdPrefix = resource.IntId.Substring(0, 2);
                        // Setting resources get three extra checks: the numTables rule, no user
                        // DOI DAI already referencing this IntId, and no predefined DOI for it
                        // already present in the first IED of the SCL.
                        if (intIdPrefix.Equals("14") || resource.Stereotype == "tProtSetting")
                        {
                            if (!FCNumTablesMatch(resource))
                            {
                                return;
                            }
                            Cymemex.Common.ICFDataManager.Models.IED ied = dynDOVM.ParentIED.targetIED;
                            if (ied.IEC61850Config.UserDOIs.DOI.Any(doi => doi.DAI.AnyAndNotNull(dai => dai.References.Contains(resource.IntId))))
                            {
                                return;
                            }
                            // A predefined DOI id only blocks the drop when it is non-empty and
                            // found in the DOI dictionary of SCL.IED[0].
                            string doiid = ied.IEC61850Config.PredefinedDOIs.GetIntIDWithReference(resource.IntId);
                            if (!string.IsNullOrEmpty(doiid) && Cymemex.Common.ICFDataManager.ModelsCID.ExtMthds.GetDOIDictionary(ied.SCL.IED[0]).Contains(doiid))
                            {
                                return;
                            }
                        }
                        // Only the first condition is checked; its Target path wins, otherwise the
                        // CDCS type path for the prefix is used, and with neither the condition is
                        // skipped.
                        if (At.Conditions.AnyAndNotNull())
                        {
                            Cond condition = At.Conditions.First();
                            string path;
                            if ((path = condition.Target ?? dynDOVM.ParentIED.targetIED.IEC61850Config.CDCS.TypePaths.GetTypePathValue(intIdPrefix)) != null)
                            {
                                DataUnit part = resource;
                                foreach (var name in path.Split('.'))
                                {
                                    // Walks the dotted path one child name at a time. If a name is
                                    // missing, part becomes null and stays null.
                                    part = part?.getAllChildren.SingleOrDefault(ch => ch.Name == name);
                                }
                                // The drop is refused only when the path ends at an Attrib whose
                                // value differs; a path that resolves to nothing does not block
                                // it.
                                if (part is Attrib at && !at.Value.Equals(condition.Value))
                                {
                                    return;
                                }
                            }
                        }
                        dropInfo.Effects = DragDropEffects.Copy;
                    }
                }
            }
            public void Drop(IDropInfo dropInfo)
            {
                // Relies on DragOver having accepted exactly one DataUnit; Single throws if the
                // data holds more or none.
                DataUnit resource = (dropInfo.DragInfo.Data as IEnumerable<DataUnit>).Single();
                SetValue(resource);
            }
            /// <summary>
            /// Order matters: the resource is stored first, then the display is refreshed and the
            /// DOI IntId recomputed from the updated DAI, and only then are the resource's
            /// attributes pushed into the DOI.
            /// </summary>
            private void SetValue(DataUnit resource)
            {
                userDAI.SetResource(index, resource);
                UpdateValue();
                dynDOVM.UserDOI.CalculateIntId(dynDOVM.DOIorSDI);
                if (resource != null)
                {
                    // Every Attrib at any depth under the resource is passed to
                    // OnTrigger.UpdateDAIValue for this DOI or SDI.
                    resource.GetAllChildrenDeep().OfType<Attrib>().ForEach(at => OnTrigger.UpdateDAIValue(at, dynDOVM.DOIorSDI));
                }
            }
            /// <summary>
            /// Applies only to CDCs in CDCSetting. The DA name is the part of the DAI name before
            /// the first dot, and its fc decides: SP needs numTables 0, SE needs more than 0, any
            /// other fc passes. Missing numTables counts as "0", so an SE attribute refuses such a
            /// resource.
            /// </summary>
            private bool FCNumTablesMatch(DataUnit resource)
            {
                if (Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators.CDCSetting.Contains(dynDOVM.Model.cdc))
                {
                    string numTablesStr = resource.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "numTables")?.Value.ToString() ?? "0";
                    // Convert.ToUInt16 throws for non-numeric or out-of-range text; because the
                    // result is unsigned, the "<= 0" test below means "== 0".
                    ushort numTables = Convert.ToUInt16(numTablesStr);
                    string daName = userDAI.Name.Split('.')[0];
                    string fc = dynDOVM.Model.Items.OfType<tDA>().FirstOrDefault(at => at.name == daName)?.fc.ToString();
                    if ((fc == "SP" && numTables != 0) || (fc == "SE" && numTables <= 0))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// String attribute whose allowed values come from the T61850Refs DO entry matching the DOI
        /// name after TrimEndDigits; entries of unknown kind are filled by dragging an LN or DO
        /// instead.
        /// </summary>
        private class IECReference : IECAttributeVM, IDropTarget
        {
            private bool isReference;
            T61850Refs.T61850RefsDO t61850Ref;
            private string possibleValue;
            public IECReference(string desc, tDAI dai, tAbstractDataAttribute da, string doiName) : base(desc, dai, da)
            {
                // The null-conditional chain yields null when config, CDCS or refs are absent;
                // then no PossibleValues are set and isReference stays false.
                t61850Ref = MainViewModel.IED.IEC61850Config?.CDCS?.T61850Refs?.DO?.SingleOrDefault(d => d.Name == doiName.TrimEndDigits());

                if (t61850Ref != null)
                {
                    string IEDName = MainViewModel.IED.RelatedSCL.IED[0].name;
                    List<string> result = new List<string>();
                    // LDevice gives "@"+inst for each LDevice; GoCB and SvCB list control blocks
                    // of other IEDs, e.g. IED "P1", ldInst "LD0", cbName "gcb1" gives
                    // "P1LD0/LLN0.gcb1"; Log gives "@"+inst+"/"+LN name+"."+log name.
                    switch (t61850Ref.Value)
                    {
                        case "LDevice":
                            PossibleValues = MainViewModel.IED.RelatedSCL.IED[0].GetAllLDevices().Select(ied => "@" + ied.inst);
                            break;
                        case "GoCB":
                            foreach (var cAP in MainViewModel.IED.RelatedSCL.Communication.SubNetwork.SelectMany(s => s.ConnectedAP))
                            {
                                if (cAP.iedName != IEDName && cAP.GSE != null)
                                {
                                    cAP.GSE.ForEach(gse => result.Add(cAP.iedName + gse.ldInst + "/LLN0." + gse.cbName));
                                }
                            }
                            PossibleValues = result;
                            break;
                        case "SvCB":
                            foreach (var cAP in MainViewModel.IED.RelatedSCL.Communication.SubNetwork.SelectMany(s => s.ConnectedAP))
                            {
                                if (cAP.iedName != IEDName && cAP.SMV != null)
                                {
                                    cAP.SMV.ForEach(smv => result.Add(cAP.iedName + smv.ldInst + "/LLN0." + smv.cbName));
                                }
                            }
                            PossibleValues = result;
                            break;
                        case "Log":
                            result = new List<string>();

                            foreach (var ld in MainViewModel.IED.RelatedSCL.IED[0].GetAllLDevices())
                            {
                                foreach (var ln in ld.GetAllLNodes().Where(ln => ln.Log != null))
                                {
                                    ln.Log.ForEach(log => result.Add("@" + ld.inst + "/" + ln.GetPrefixlnClassInst() + "." + log.name));
                                }
                            }

                            PossibleValues = result;
                            break;
                        default:
                            // Any other kind marks the attribute as a reference whose value comes
                            // from drag-and-drop.
                            isReference = true;
                            break;
                    }
                }
            }
            public override bool IsReference => isReference;

            public void DragOver(IDropInfo dropInfo)
            {
                if (dropInfo.DragInfo == null || dropInfo.DragInfo.Data == null)
                {
                    return;
                }
                var data = dropInfo.DragInfo.Data;
                // The accepted path is cached in possibleValue here and written in Drop, so Drop
                // applies the path of the last accepted drag-over; LN and DO must come from the
                // same parent IED and match lnClass or cdc when those are set.
                switch (t61850Ref.Value)
                {
                    case "LN":
                        if (data is IECDynamicModel.ViewModels.LNodeVM ln)
                        {
                            if (ReferenceEquals(ln.ParentIED.Model, MainViewModel.ParentIED) && (string.IsNullOrEmpty(t61850Ref.lnClass) || ln.LNClass == t61850Ref.lnClass))
                            {
                                possibleValue = ln.FCDAPath;
                                dropInfo.Effects = DragDropEffects.Copy;
                            }
                        }
                        break;
                    case "DO":
                        if (data is IECDynamicModel.ViewModels.DOVM d)
                        {
                            if (ReferenceEquals(d.ParentIED.Model, MainViewModel.ParentIED) && (string.IsNullOrEmpty(t61850Ref.cdc) || d.Model.cdc == t61850Ref.cdc))
                            {
                                possibleValue = d.FCDAPath;
                                dropInfo.Effects = DragDropEffects.Copy;
                            }
                        }
                        break;
                }
            }
            public void Drop(IDropInfo dropInfo)
            {
                Value = possibleValue;
            }
        }

        /// <summary>
        /// enumAts hold attributes whose stored ord was turned into enum text; condAts hold boolean
        /// condition flags; ConfigFinished reverses both.
        /// </summary>
        private IECDynamicModel.ViewModels.DOVM dynDOVM;
        private List<IECAttributeVM> enumAts = new List<IECAttributeVM>();
        private List<IECAttributeVM> condAts = new List<IECAttributeVM>();

        /// <summary>
        /// InitializeUserDOI must run before any UserDOI access below, since every user DAI is
        /// fetched from it.
        /// </summary>
        public DOIVM(IECDynamicModel.ViewModels.DOVM dynDOVM) : base(dynDOVM.FullName, true)
        {
            this.dynDOVM = dynDOVM;
            UserCDC dynUserCdc = dynDOVM.UserCDC;
            dynDOVM.InitializeUserDOI(MainViewModel.IED, dynUserCdc);
            IEnumerable<tDA> dtTemplateUserCdcDAs = dynDOVM.Model.Items.OfType<tDA>();
            // DAs with the DC functional constraint become plain attribute children ahead of the
            // AT-driven ones.
            foreach (tDA iedUserCdcDA in dtTemplateUserCdcDAs.Where(da => da.fc == tFCEnum.DC))
            {
                tDAI iedDai = dynDOVM.GetDAI(iedUserCdcDA.name);
                Children.Add(new IECAttributeVM(iedDai.name, iedDai, iedUserCdcDA));
            }

            foreach (AT at in dynUserCdc.At)
            {
                // userEnum and Enumeration ATs get no child of their own.
                if (at.Name == "userEnum" || at.Name == "Enumeration")
                {
                    continue;
                }
                // An AT is a condition flag when another AT names it as ConditionName. A stored
                // "1" becomes "True" and anything else, including an empty default, becomes
                // "False", so the flag is edited as a bool.
                if (dynUserCdc.At.Any(a => a.Condition != null && a.ConditionName.Equals(at.Name)))
                {
                    var userDAI = dynDOVM.UserDOI.GetDAI(at);
                    if (string.IsNullOrEmpty(userDAI.value))
                    {
                        userDAI.value = at.Default;
                    }
                    userDAI.value = userDAI.value == "1" ? "True" : "False";
                    IECAttributeVM condAt = new IECAttributeVM(at, () => bool.Parse(userDAI.value), val => userDAI.value = val.ToString());
                    Children.Add(condAt);
                    condAts.Add(condAt);
                    condAt.ValueChanged += CondAtValueChanged;

                    // The controllable flag is hidden and its value is forced from IsControllable.
                    if (at.Name == "controllable")
                    {
                        condAt.IsVisible = false;
                        condAt.Value = dynDOVM.IsControllable;
                    }
                }
                else if (at.Sdotype != null)
                {
                    // A nested DOIVM is built for the SDO with this AT's name; if none exists the
                    // AT adds nothing.
                    IECDynamicModel.ViewModels.DOVM subDO = dynDOVM.SDOs.SingleOrDefault(sdo => sdo.Name == at.Name);
                    if (subDO != null)
                    {
                        Children.Add(new DOIVM(subDO));
                    }
                }
                else if (dtTemplateUserCdcDAs.Any(da => at.Name.StartsWith(da.name)) || at.DAName != null && dtTemplateUserCdcDAs.Any(da => at.DAName.AlternateName.StartsWith(da.name)))
                {
                    // Each Ref gets its own ResourceInfo in one group; all share the same DAI and
                    // differ only by slot index.
                    if (at.Ref.Any())
                    {
                        var resources = new IECComplexAttribVM(at.Desc, true);
                        Children.Add(resources);
                        for (int i = 0; i < at.Ref.Count; i++)
                        {
                            var dai = dynDOVM.UserDOI.GetDAI(at);
                            var r = at.Ref[i];
                            resources.Children.Add(new ResourceInfo(dynDOVM, at, r.Desc, r.Reftype, r.Tooltip, dai, i));
                        }
                    }
                    else if (!string.IsNullOrEmpty(at.Reftype))
                    {
                        var userDai = dynDOVM.UserDOI.GetDAI(at);
                        Children.Add(new ResourceInfo(dynDOVM, at, userDai));
                    }
                    else if (dtTemplateUserCdcDAs.Any(da => at.Name.StartsWith(da.name)))
                    {
                        tDAI dai = dynDOVM.GetDAI(at.Name);
                        tAbstractDataAttribute iedUserCdcDA = dynDOVM.Model.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, at.Name);
                        // An existing DAI in the DOI is edited directly; otherwise, if the
                        // template has the DA, a user DAI is edited through getter and setter
                        // delegates.
                        if (dai != null)
                        {
                            if (at.Type == "61850Ref")
                            {
                                Children.Add(new IECReference(at.Desc, dai, iedUserCdcDA, dynDOVM.Name) { At = at });
                            }
                            else
                            {
                                Children.Add(new IECAttributeVM(at.Desc, dai, iedUserCdcDA) { At = at });
                            }
                        }
                        else if (iedUserCdcDA != null)
                        {
                            var userDai = dynDOVM.UserDOI.GetDAI(at);
                            IECAttributeVM userAt = new IECAttributeVM(at, 
                                                                       () => userDai.value,
                                                                       val => userDai.value = val.ToString(),
                                                                       datype: iedUserCdcDA.type);
                            Children.Add(userAt);
                            userAt.At = at;
                            if (at.Type.StartsWith("EnumAt"))
                            {
                                // For enumerations the stored ord is shown as its enum text;
                                // Single throws when no entry, or more than one, has that ord.
                                tEnumType enums = MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetEnumtype(iedUserCdcDA.type);
                                if (enums != null)
                                {
                                    userAt.PossibleValues = enums.EnumVal.Select(en => en.Value);
                                    if (!string.IsNullOrEmpty(userDai.value))
                                    {
                                        userDai.value = enums.EnumVal.Single(en => en.ord == userDai.value).Value;
                                    }
                                }
                                enumAts.Add(userAt);
                            }
                        }
                    }
                }
            }
            // Runs the handler once per condition flag so initial visibility matches the loaded
            // values.
            condAts.ForEach(CondAtValueChanged);
        }

        /// <summary>
        /// For each direct child whose AT condition names the sender, visibility is set by
        /// comparing ConditionVal with the sender's value in lower case, e.g. True gives "true". A
        /// hidden child that has a DAI in the user DOI gets its references cleared if it is a
        /// ResourceInfo, or updated otherwise.
        /// </summary>
        private void CondAtValueChanged(IECAttributeVM senderAt)
        {
            foreach (IECDataViewModel vm in Children)
            {
                IECAttributeVM at = vm as IECAttributeVM;
                if (at != null && at.At != null && at.At.Condition != null && at.At.ConditionName.Equals(senderAt.At.Name))
                {
                    at.IsVisible = at.At.ConditionVal.Equals(senderAt.Value.ToString().ToLower());
                    if (!at.IsVisible)
                    {
                        if (dynDOVM.UserDOI.DAI?.SingleOrDefault(d => d.Name == at.At.Name) != null)
                        {
                            var userDai = dynDOVM.UserDOI.GetDAI(at.At);
                            if (userDai != null)
                            {
                                if (at is ResourceInfo)
                                {
                                    userDai._references = null;
                                }
                                else
                                {
                                    userDai.UpdateReferences();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enum text is turned back into its ord, again with Single, and condition flags become "1"
        /// for "true" in any case and "0" otherwise; the handlers are detached. The IntId is
        /// computed and the DOI saved only after these conversions, so the saved values are in
        /// stored form.
        /// </summary>
        public override void ConfigFinished()
        {
            foreach (IECAttributeVM at in enumAts)
            {
                tAbstractDataAttribute iedUserCdcDA = dynDOVM.Model.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, at.At.Name);
                var userDai = dynDOVM.UserDOI.GetDAI(at.At);
                if (!string.IsNullOrEmpty(userDai.value))
                {
                    string ordValue = MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetEnumtype(iedUserCdcDA.type).EnumVal.Single(en => en.Value == userDai.value).ord;
                    userDai.value = ordValue;
                }
            }
            foreach (IECAttributeVM at in condAts)
            {
                tAbstractDataAttribute iedUserCdcDA = dynDOVM.Model.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, at.At.Name);
                var userDai = dynDOVM.UserDOI.GetDAI(at.At);
                userDai.value = userDai.value.ToLower() == "true" ? "1" : "0";
                at.ValueChanged -= CondAtValueChanged;
            }
            dynDOVM.UserDOI.CalculateIntId(dynDOVM.DOIorSDI);
            dynDOVM.SaveUserDOI();
        }
    }
}

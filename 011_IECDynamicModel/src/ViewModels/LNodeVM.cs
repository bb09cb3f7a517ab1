/*
 * Wraps one logical node (LN0 or tLN) for the editor. BuildLNVM looks its class up in the NSD
 * data, reads prefix, class and instance, builds the display text and FCDA path, and makes one
 * DOVM per DO of the node's type. An edit generates a fresh node from the LNodeEdition, fills its
 * DOIs from the current node or from defaults, renames FCDAs that referenced the old name, then
 * copies the result into the existing model and rebuilds. Mapping pairs DOs with a same-class node
 * of another IED by name, CDC and FC. Dropping a DO here deselects it from its source node in the
 * same IED, selects or adds it here, reapplies and maps the rebuilt DO to the dropped one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Windows;
using Xceed.Wpf.Toolkit;
using IECDynamicModel.Views;
using System.Collections;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ResourceLibrary.Translation;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using static Cymemex.Common.Infrastructure.ExtensionMethods.ForIEnumerable;

namespace IECDynamicModel.ViewModels
{
    public class LNodeVM : CustomViewModel<tAnyLN>, IMoveChild, IReorderable, IMapeable<LNodeVM>
    {
        private tAnyLN model;
        private LDeviceVM parentLD;
        /// <summary>
        /// These public fields are set in BuildLNVM; IsCustom marks a class that is not in the NSD
        /// list.
        /// </summary>
        public bool IsCustom;
        public string LNClass;
        public string Prefix;
        public string Inst;
        public SpecialLN specialLN;
        private ObservableCollection<DOVM> dos;
        private LNodeVM mapedLN;
        private string desc;

       
        public LNodeVM(tAnyLN lNode, LDeviceVM parentLD)
        {
            this.Parent = parentLD;
            this.parentLD = parentLD;
            // ParentIED must be set before BuildLNVM, which reads its data type templates.
            this.ParentIED = parentLD.ParentIED;
            BuildLNVM( lNode);

        }

        private void BuildLNVM(tAnyLN lNode)
        {
            this.model = lNode;
            // SingleOrDefault throws on duplicate class names; an unknown class gets a placeholder
            // LNClass.
            this.LNclassNSD = NSDInfo.LNClasses.SingleOrDefault(ln => ln.Name == lNode.GetlnClass());
            if (LNclassNSD == null)
            {
                IsCustom = true;
                LNclassNSD = new LNClass(lNode.GetlnClass());
            }

            // Stays null when the class has no special-LN entry.
            this.specialLN = MainViewModel.SpecialLNs.SpecialLN.SingleOrDefault(ln => ln.LnClass == lNode.GetlnClass());

            Groups = new List<Group>();
            // LN0 has no prefix, so Prefix is empty and names start with the class.
            if (model is LN0)
            {
                LN0 ln = model as LN0;
                this.LNClass = ln.lnClass;
                Prefix = string.Empty;
                this.Inst = ln.inst;
            }
            else
            {
                tLN ln = (tLN)this.model;
                this.LNClass = ln.lnClass;
                Prefix = ln.prefix;
                Inst = ln.inst;
            }
            // E.g. prefix "P", class "PTOC", inst "1", desc "Trip" gives "PPTOC1 - Trip"; with LD
            // inst "LD1" the FCDA path is "LD1/PPTOC1".
            Desc = Prefix + LNClass + Inst + (string.IsNullOrEmpty(lNode.desc) ? "" : " - " + lNode.desc);
            FCDAPath = $"{parentLD.Model.inst}/{Prefix + LNClass + Inst}";
           
            // DOs is replaced on every build; a node without lnType keeps it empty.
            DOs = new ObservableCollection<DOVM>();

            if (lNode.lnType != null)
            {
                LNodeType = ParentIED.dataTypeTemplates.GetLNodeType(lNode.lnType);
                foreach (tDO lnClassDO in LNodeType.DO)
                {
                    // doi is null when the node has no DOIs or none for this DO; DOVM receives
                    // that null.
                    tDOI doi = lNode.DOI == null ? null : lNode.GetDOI(lnClassDO.name);
                    DOVM dOVM = new DOVM(ParentIED.dataTypeTemplates.GetDOType(lnClassDO.type), this, ParentIED, false, lnClassDO, doi);
                    DOs.Add(dOVM);
                }



            }
        }

        public string Desc
        {
            get { return desc; }
            private set
            {
                desc = value;
                OnPropertyChanged("Desc");
            }
        }
        public string SCLPath { get; private set; }
        public string FCDAPath { get; private set; }
        public LNClass LNclassNSD { get; private set; }
        public override tAnyLN Model { get { return model; } }
        public tLNodeType LNodeType { get; private set; }

        public IList<Group> Groups { get; private set; }

        public ObservableCollection<DOVM> DOs
        {
            get { return dos; }
            set
            {
                dos = value;
                OnPropertyChanged("DOs");
            }
        }

        public LNodeVM MappedElement
        {
            get
            {
                return mapedLN;
            }

            set
            {
                // Pushes the previous value before overwriting, so each undo restores the mapping
                // as it was, including each set made by MapElement.
                MainViewModel.UndoRedo.Push<LNodeVM>(p => this.MappedElement = p, this.MappedElement, "MapElement");
                mapedLN = value;
                OnPropertyChanged("MappedElement");
            }
        }

        public bool IsConfigValid
        {
            // True for an empty DO list.
            get { return DOs.All(d => d.IsConfigValid); }
        }

        public bool CanReorder(object source)
        {
            LNodeVM sourceLN = source as LNodeVM;
            // An LN0 cannot be dragged to reorder.
            return sourceLN != null && sourceLN.ParentIED == this.ParentIED && !(sourceLN.Model is tLN0);
        }

        public bool CanMapElement(object source)
        {
            LNodeVM sourceLN = source as LNodeVM;
            return CanMapElement(sourceLN);
        }
        public bool CanMapElement(LNodeVM sourceLN)
        {
            // Needs another IED and the same lnClass string.
            return sourceLN != null && sourceLN.ParentIED != this.ParentIED && sourceLN.LNClass == LNClass;
        }

        public override bool CanBeRemoved
        {
            get
            {
                return !(this.Model is tLN0);
            }
        }

        public override void RemoveOperations(bool generalOperations=true)
        {
            // The model is only removed from the LD when the current SCL is both the target IED's
            // SCL and its RelatedSCL.
            if(MainViewModel.SCL==ParentIED.targetIED.SCL && MainViewModel.SCL == ParentIED.targetIED.RelatedSCL)
                model.RemoveLNode(((LDeviceVM)Parent).Model, ParentIED.targetIED, true);
        }

        public void MapElement(object source)
        {
            LNodeVM sourceLN = source as LNodeVM;
            using (new UndoTransaction(MainViewModel.UndoRedo, "MapElement", false))
            {
                this.MappedElement = sourceLN;
                if (sourceLN == null)
                {
                    this.DOs.ForEach(d => d.MapElement(null));
                    return;
                }
                foreach (var srcDO in sourceLN.DOs)
                {
                    // DOs pair on name, CDC and FC; unmatched source DOs are skipped and
                    // SingleOrDefault throws on two matches.
                    var doVM = this.DOs.SingleOrDefault(dovm => srcDO.Name == dovm.Name && srcDO.Model.cdc == dovm.Model.cdc && srcDO.FCMatch(dovm));
                    if (doVM != null)
                    {
                        doVM.MapElement(srcDO);
                    }
                }
            }
        }

        public void EditLNode()
        {
            LNodeEdition lnEdition = new LNodeEdition(this);
            LNConfigView dlg = new LNConfigView(lnEdition, UITextLookupConverter.Traduccion("Edit") + " LNode " + FCDAPath);
            if (dlg.ShowDialog() == true)
            {
                ApplyEditionChanges( lnEdition);
                // Pushes the validity notification up to the LD after a confirmed edit.
                CheckLNConfigured();
            }
        }
        
        public void ApplyEditionChanges(LNodeEdition lnEdition)
        {
            LDeviceVM ld = parentLD;
            
            // Any changed data-object selection forces a configuration revision update.
            if (lnEdition.SelectedLNClassVM.DataObjectVMList.Any(d => d.SelectionModified))
            {
                this.Model.ConfigRevUpdate = true;
            }
            
            tLNodeType lnType = MainViewModel.SCL.DataTypeTemplates.GetLNodeType(this.Model.lnType);
            
            // The current type is passed as the base for the new user type, and ln below is a
            // temporary node whose DOIs, type and naming are then copied into this.Model.
            tLNodeType newLnType = MainViewModel.AddUserLnNodeType(lnEdition.SelectedLNClassVM, lnType);
            tAnyLN ln;
            if (newLnType.lnClass == "LLN0") ln = MainViewModel.SCL.NewLNode(newLnType);
            else ln = MainViewModel.SCL.NewLNode(lnEdition.SelectedInst.ToString(), lnEdition.SelectedPrefix, newLnType);
            foreach (tDOI doi in ln.DOI)
            {
                
                // An exact name match is tried first, then the name after TrimEndDigits.
                LNodeEdition.DataObjectVM dataObjectVM = lnEdition.SelectedLNClassVM.DataObjectVMList.SingleOrDefault(d => d.Name == doi.name);

                if (dataObjectVM == null)
                {
                    dataObjectVM = lnEdition.SelectedLNClassVM.DataObjectVMList.SingleOrDefault(d => d.Name == doi.name.TrimEndDigits());
                }



                // A DOI that the current node already has under the same name goes through
                // oldUserDoi.CopyDOI(doi); only DOIs it lacks get defaults from the edition.
                tDOI oldUserDoi = this.Model.DOI?.SingleOrDefault(d => d.name == doi.name);
                if (oldUserDoi != null)
                {
                    oldUserDoi.CopyDOI( doi);
                }
                else
                {
                    lnEdition.SetDefaultValues(doi, dataObjectVM);
                }


                // For a DOI with Private data whose selection changed, the user DOI config found
                // by IntId is updated: its controllable DAI for command CDCs, and the values from
                // referenced resource items.
                if (doi.Private != null)
                {
                    if (dataObjectVM.SelectionModified)
                    {
                        string intid = doi.GetIntId();
                        if (!string.IsNullOrEmpty(intid))
                        {
                            DOI doiConf = ParentIED.targetIED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(d => d.IntId == intid);
                            if (doiConf != null)
                            {
                                if (dataObjectVM.IsControllable != null && CIDOperators.CDCCommand.Contains(doiConf.CDC))
                                {
                                    var controllable = doiConf.DAI.SingleOrDefault(c => c.Name == "controllable");
                                    if (controllable != null)
                                    {
                                        // A true IsControllable gives "1", false gives "0"; a null
                                        // IsControllable leaves the DAI untouched.
                                        controllable.value = (bool)dataObjectVM.IsControllable ? "1" : "0";
                                    }
                                }
                                foreach (var resRef in doiConf.DAI.SelectMany(dai => dai.References))
                                {
                                    var item = ParentIED.targetIED.Resources.GetAllChildrenDeep().OfType<Item>().SingleOrDefault(i => i.IntId == resRef);
                                    if (item != null)
                                    {
                                        // Every Attrib under each referenced resource item is
                                        // pushed into the new DOI through
                                        // OnTrigger.UpdateDAIValue.
                                        item.GetAllChildrenDeep().OfType<Attrib>().ForEach(at => OnTrigger.UpdateDAIValue(at, doi, false));
                                    }

                                }


                            }
                        }

                    }
                }

            }


            // On a rename, every FCDA in the IED that points at this LD and the old prefix, class
            // and instance is rewritten to the new name, so dataset entries follow the node; this
            // must run before this.Model's name fields are overwritten below, because the filter
            // reads the old values from it.
            if (this.Model.GetPrefixlnClassInst() != ln.GetPrefixlnClassInst())
            {
                this.Model.ConfigRevUpdate = true;

                foreach (tFCDA fCDA in ParentIED.Model.GetAllFCDAs().Where(at => at.ldInst == ld.Inst && at.prefix == this.Model.GetlnPrefix() && at.lnClass == this.Model.GetlnClass() && at.lnInst == this.Model.GetLNodeInst()))
                {
                    fCDA.lnInst = ln.GetLNodeInst();
                    fCDA.prefix = ln.GetlnPrefix();
                    fCDA.lnClass = ln.GetlnClass();
                }
            }
            this.model.desc = lnEdition.SelectedLNDesc;
            // The model object stays the same; only its DOI list and lnType are taken from the
            // temporary node.
            this.Model.DOI = ln.DOI;
            this.Model.lnType = ln.lnType;


            // For LN0 the LD receives a new LNodeVM through its LN0 setter and this instance is
            // not rebuilt; for other nodes the name is copied and BuildLNVM rebuilds DOs, Desc and
            // FCDAPath in place.
            if (this.Model is LN0)
            {
                ld.LN0 = new LNodeVM(this.Model as LN0, ld);
            }
            else
            {
                var l = this.Model as tLN;
                l.inst = ln.GetLNodeInst();
                l.prefix = ln.GetlnPrefix();
                l.lnClass = ln.GetlnClass();
                BuildLNVM(l);
            }
        }

        internal void CheckLNConfigured()
        {
            OnPropertyChanged("IsConfigValid");
            parentLD.CheckLDConfigured();
        }

        public bool CanMoveChild(object source)
        {
            DOVM sourceDO = source as DOVM;
            // Accepts a DO whose parent is a logical node, whose presence condition is not
            // "Omulti", and whose name this node does not already have.
            return sourceDO != null && sourceDO.Parent is LNodeVM && sourceDO.PresCond!="Omulti" && !DOs.Any(d=>d.Name==sourceDO.Name);                            
        }

        public void MoveChild(object child)
        {
            DOVM childDO = child as DOVM;


            // Within the same IED the DO is first removed from its source node by deselecting it
            // and reapplying, but only when that entry is editable; from another IED the source is
            // left unchanged.
            if (childDO.ParentIED == this.ParentIED)
            {
                var LNVM = childDO.Parent as LNodeVM;
                LNodeEdition LNEdition1 = new LNodeEdition(LNVM);
                // Single throws if the source node's edition has no entry with this name.
                var doeditionToUnselect = LNEdition1.SelectedLNClassVM.DataObjectVMList.Single(d => d.Name == childDO.Name);
                if (doeditionToUnselect.IsEditable)
                {
                    doeditionToUnselect.IsSelected = false;
                    LNVM.ApplyEditionChanges( LNEdition1);
                }
               
           }

            LNodeEdition lnEdition = new LNodeEdition(this);
            // A DO the class already lists is selected; otherwise it is added as an extended DO.
            var doedition = lnEdition.SelectedLNClassVM.DataObjectVMList.SingleOrDefault(d => d.Name == childDO.Name);
            if (doedition != null)
            {
                doedition.IsSelected = true;
            }
            else
                doedition = lnEdition.AddExtendedDO(childDO);

            // The new entry takes its selection state from the dropped DO.
            doedition.SetSelectionState(childDO);

            ApplyEditionChanges( lnEdition);
            // ApplyEditionChanges replaces DOs, so the new DOVM is looked up by name before it is
            // mapped to the dropped DO.
            var rebuiltDO = this.DOs.SingleOrDefault(d => d.Name == childDO.Name);
            rebuiltDO.MapElement(childDO);
        }
    }
}

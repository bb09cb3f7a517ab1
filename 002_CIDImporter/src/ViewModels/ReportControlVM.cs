/*
 * Builds view models for a report control block, its data set and the data set's FCDAs, and
 * matches each of them against the ICF model. ReportControlVM finds the ICF reference group by
 * block name and keeps its FCDA items, plus a copy holding those not yet found in the CID.
 * LoadFCDAs then creates the FCDAVMs. Each one resolves its logical device, node, DO and DA in the
 * IED, flags duplicate paths and removes its ICF match from the missing list. A resolution failure
 * disables the FCDA and records a loading error.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace CIDImporter.ViewModels
{

    public class ReportControlVM : CustomViewModelBase<tReportControl>
    {

        public ReportControlVM(tReportControl tReportControl, LNodeVM parentNode)
        {
            this.Parent = parentNode;
            this.ParentIED = parentNode.ParentIED;
            model = tReportControl;

            DataSets = new List<DataSetVM>();
            if (parentNode.Model.DataSet != null)
            {
                // Only data sets of the parent logical node whose name equals the block's datSet
                // are wrapped; Children is left unset when the node has no data sets.
                DataSets = parentNode.Model.DataSet.Where(ds => ds.name == tReportControl.datSet)
                    .Select(ds => new DataSetVM(ds, this)).OrderBy(ds => ds.Model.name, DescComparer).ToList();

                Children = DataSets.Cast<ISelectable>().ToList();
            }
            // The copy is taken after the ICF items are found, and is a separate list so FCDAVMs
            // can remove matches without changing FCDAsInICF.
            SetEquivalentInICF(parentNode.Parent as LDeviceVM);
            FCDAsMissingInCID = new List<Item>(FCDAsInICF);
        }

        private tReportControl model;
        public Cymemex.Common.ICFDataManager.Models.ReferenceGroup RCBInICF;
        public IList<DataSetVM> DataSets { get; private set; }
        public DataSetVM DataSet
        {
            // Null when no data set matched; throws if two data sets share the name.
            get { return DataSets.SingleOrDefault(); }
        }
        public IList<Item> FCDAsInICF = new List<Item>();
        public IList<Item> FCDAsMissingInCID;
        public override tReportControl Model
        {
            get { return model; }
        }

        private void SetEquivalentInICF(LDeviceVM lDeviceVM)
        {
            if (lDeviceVM.LDeviceInICF != null)
            {
                RCBInICF = lDeviceVM.LDeviceInICF.ReferenceGroups.SingleOrDefault(brcb => brcb.Tag == Model.name);

                if (RCBInICF != null)
                {
                    // Each nested level must hold exactly one group or Single throws; when no
                    // block matches, FCDAsInICF stays the empty list.
                    FCDAsInICF = RCBInICF.ReferenceGroups.Single().ResourceGroups.Single().Groups.Single().Items;
                }
            }
        }

        public void LoadFCDAs()
        {
            DataSets.ForEach(ds => ds.LoadFCDAs());
            // A block with no data sets is disabled, and so is one where any data set is disabled.
            IsEnabled = DataSets.Any() && DataSets.All(c => c.IsEnabled);
        }
    }

    public class DataSetVM : CustomViewModelBase<tDataSet>
    {

        public DataSetVM(tDataSet tDataSet, ReportControlVM parentRCB)
        {
            // FCDAs starts empty; FCDAVMs are created only by LoadFCDAs, after the owning
            // ReportControlVM has its ICF lists.
            FCDAs = new List<FCDAVM>();
            this.Parent = parentRCB;
            this.ParentIED = parentRCB.ParentIED;
            model = tDataSet;
        }

        private tDataSet model;
        public IList<FCDAVM> FCDAs { get; private set; }

        public override tDataSet Model
        {
            get { return model; }
        }

        public void LoadFCDAs()
        {
            if (model.FCDA != null)
            {
                // FCDAs whose functional constraint is not in Consts.ValidFCDAsFC are skipped.
                // Each new FCDAVM checks itself against those already added: a duplicate is not
                // added, while the earlier entry stays in the list, flagged as duplicated.
                foreach (var fcda in model.FCDA.Where(fcda => Consts.ValidFCDAsFC.Contains(fcda.fc)))
                {
                    var addMe = new FCDAVM(fcda, this);
                    if (!addMe.IsDuplicated)
                    {
                        FCDAs.Add(addMe);
                    }
                }
            }

            // Sorted by Desc. An empty result disables the data set instead of checking its state.
            FCDAs = FCDAs.OrderBy(fcda => fcda.Desc, DescComparer).ToList();

            Children = FCDAs.Cast<ISelectable>().ToList();

            if (Children.Any())
            {
                VerifyCheckState(true);
            }
            else
            {
                IsEnabled = false;
            }
        }
    }

    public class FCDAVM : CustomViewModelBase<tFCDA>
    {
#pragma warning disable

        private tFCDA model;

        public FCDAVM(tFCDA tFDA, DataSetVM dataSet)
        {
            model = tFDA;
            this.Parent = dataSet;
            this.ParentIED = dataSet.ParentIED;
            // Position in the data set's full FCDA array, counting the FCDAs that are skipped by
            // fc, so error messages point to the CID entry.
            Index = Array.IndexOf(dataSet.Model.FCDA, tFDA).ToString();
            FCDAPath = Cymemex.Common.ICFDataManager.ModelsCID.ExtMthds.GetIECPathFromFCDA(tFDA);
            // Must run before this FCDAVM is added to dataSet.FCDAs. On a match both entries are
            // flagged, a global flag is set and nothing further is resolved.
            var duplicatedOne = dataSet.FCDAs.SingleOrDefault(fcda => fcda.FCDAPath == FCDAPath);
            if (duplicatedOne != null)
            {
                MainViewModel.DuplicatedFCDADetected = true;
                duplicatedOne.IsDuplicated = true;
                this.IsDuplicated = true;
                return;
            }

            try
            {
                // Single throws when zero or several logical devices or nodes match, and the catch
                // below turns that into a loading error. A null lnInst matches any instance.
                PointedLDevice = ParentIED.LDevices.Single(ldev => tFDA.ldInst == ldev.Model.inst);

                PointedLNode = PointedLDevice.LNodes.Single(ln => ln.Prefix == tFDA.prefix && ln.LNClass == tFDA.lnClass &&
                                                                  (tFDA.lnInst == null || ln.Inst == tFDA.lnInst));

                if (tFDA.doName != null)
                {
                    // A dotted name walks down the tree, e.g. "A.B" finds DO A and then its SDO B;
                    // a missing DO ends in an exception that is caught below.
                    string[] names = tFDA.doName.Split(new char[] { '.' });
                    string doName = names[0];
                    PointedDO = PointedLNode.DOs.SingleOrDefault(d => d.Name == doName);
                    for (int i = 1; i < names.Count(); i++)
                    {
                        doName = names[i];
                        PointedDO = PointedDO.SDOs.Single(sdo => sdo.Name == doName);
                    }

                    if (tFDA.daName != null) //ask for da's
                    {
                        // The DA name is walked the same way through BDAs and the deepest match
                        // records this FCDA; without a DA name the DO records it.
                        string[] names2 = tFDA.daName.Split(new char[] { '.' });
                        string daName = names2[0];
                        PointedDAI = PointedDO.DAs.SingleOrDefault(da => da.Model.name == daName);
                        for (int i = 1; i < names2.Count(); i++)
                        {
                            daName = names2[i];
                            PointedDAI = PointedDAI.BDAs.Single(bda => bda.Model.name == daName);
                        }
                        PointedDAI.AssignUsedFCDA(this);
                    }
                    else
                    {
                        PointedDO.AssignUsedFCDA(this);
                    }
                    // The ICF match is looked up only when a DO name is given.
                    SetEquivalentInICF(dataSet);
                }
            }
            catch (Exception x)
            {
                // Any failure disables the FCDA, records a message with the IED name, data set
                // name and Index, and returns before the selection is set.
                IsEnabled = false;
                DataSetVM dataSetVM = dataSet as DataSetVM;
                string cidLoadingError = ParentIED.Name + " - Invalid FCDA in Dataset: '" + dataSetVM.Model.name + "'.   FCDA index: " + Index;
                AddCIDLoadingError(cidLoadingError);
                return;
            }

            // Selected exactly when an ICF item with the same path exists; the inherited field is
            // assigned directly.
            _isSelected = FCDAInICF != null;
        }

        public LDeviceVM PointedLDevice { get; private set; }
        public LNodeVM PointedLNode { get; private set; }
        public DOVM PointedDO { get; private set; }
        public Item FCDAInICF;
        public DAVM PointedDAI { get; private set; }
        public string Index { get; private set; }
        public string FCDAPath { get; private set; }
        public bool IsDuplicated { get; private set; }
        public string Desc
        {
            get
            {
                // Null parts become empty, e.g. ldInst L1, no prefix, lnClass C, lnInst 1, doName
                // D and no daName give "L1 - C1.D." followed by the fc in brackets.
                return Model.ldInst + " - " + Model.prefix + Model.lnClass + Model.lnInst + "." + Model.doName + "." + Model.daName + "[" + Model.fc.ToString() + "]";
            }
        }
        public override tFCDA Model
        {
            get { return model; }
        }

        private void SetEquivalentInICF(DataSetVM dataSet)
        {
            var reportControl = dataSet.Parent as ReportControlVM;

            // SingleOrDefault throws if two ICF items share the path; since this runs inside the
            // constructor's try, that becomes a loading error.
            FCDAInICF = reportControl.FCDAsInICF.SingleOrDefault(it => it.Attributes.Any(at => at.Name == "FCDAPath" && at._value == FCDAPath));

            if (FCDAInICF != null)
            {
                // On a match, PointedDO is updated and the ICF item leaves the block's
                // FCDAsMissingInCID, so any items left there have no counterpart in the CID.
                PointedDO.SetValuesSignalsAndSelect();
                reportControl.FCDAsMissingInCID.Remove(FCDAInICF);
            }
        }
    }
}

/*
 * Groups one sampled value control block of a logical device into three items: its data
 * attributes, its optional fields and its SMV control block. The SMV is looked up in the SCL by
 * IED name, logical device instance and control block name. ConfRev is shown read-only. The
 * connected access point can be switched among the access points connected to the parent IED.
 */
using GooseInTree;
using Microsoft.Practices.Unity;
using Microsoft.Practices.ObjectBuilder2;
using System.Collections.Generic;
using System;
using System.Linq;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ResourceLibrary;

namespace IECConfig.ViewModels
{
    public class SampledValueControlVM : IECDataViewModel, IGroup
    {
        public SampledValueControlVM(tSampledValueControl reportControl, tLDevice ld)
            : base()
        {
            Desc = "Sampled Value Control Block";
            Model = reportControl;
            LDevice = ld;

            Items = new List<IItem>();
            LoadData();
        }
        internal void LoadData()
        {
            // With no setter and no check, ConfRev is shown but never edited here.
            Attributes.Add(new IECAttributeVM("ConfRev", () => Model.confRev, null, (CheckValue)null));
            var ied = MainViewModel.IED.RelatedSCL.IED[0];
            var ChangeAPLocal = new SetValue((val) => ChangeAP(val.ToString()));

            // When RelatedSCL is null, the list of access point choices is empty.
            IEnumerable<string> sourceValuesAP = MainViewModel.IED.RelatedSCL != null ? MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name).Select(ds => ds.apName).ToList() : Enumerable.Empty<string>();
            Attributes.Add(new IECAttributeVM("AppConected", () => GetAP(), ChangeAPLocal, sourceValuesAP));

            Items.Add(SmvData = new SampledValueControlDataVM(this, Model));
            Items.Add(OptFields = new SampledValueOptFieldsVM(this, Model.SmvOpts));
            // The SMV is found with the same IED name, instance and block name that GetAP and
            // ChangeAP use.
            tSMV smv = MainViewModel.IED.RelatedSCL.GetSMV(MainViewModel.ParentIED.name, LDevice.inst, Model.name);
            Items.Add(SMV = new ControlBlockVM(this, smv));
        }

        private string GetAP()
        {
            tConnectedAP cap = MainViewModel.IED.RelatedSCL.GetConnectedAPfromSMV(MainViewModel.ParentIED.name, LDevice.inst, Model.name);
            tConnectedAP apRef = cap;
            return apRef.apName;
        }

        public void ChangeAP(string val)
        {
            string errorMessage = "The element is not unique (validate)";
            tConnectedAP myAP = MainViewModel.IED.RelatedSCL.GetConnectedAPfromSMV(MainViewModel.ParentIED.name, LDevice.inst, Model.name);
            tConnectedAP apRef = MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name, val);
            var allApAndSmv = MainViewModel.IED.RelatedSCL.GetConnectedAPWithSMV(MainViewModel.ParentIED.name);
            // A move to a different access point is refused with an error while more than one
            // connected access point carries SMVs. Choosing the current access point, or having at
            // most one such access point, lets the change go on.
            if (myAP != apRef && allApAndSmv.Count() > 1)
            {
                ThrowError(errorMessage, val.ToString());
                return;
            }

            tSMV smv = MainViewModel.IED.RelatedSCL.GetSMV(MainViewModel.ParentIED.name, LDevice.inst, Model.name);
            var cbs = new List<tControlBlock>() { smv };
            // Only this block's SMV is moved from its current access point to the chosen one.
            myAP.UpdateCbsAPReferences(apRef, MainViewModel.IED, cbs);
        }

        public tLDevice LDevice { get; private set; }
        public tSampledValueControl Model { get; protected set; }

        public IList<IItem> Items { get; private set; }
        public SampledValueControlDataVM SmvData { get; private set; }
        public SampledValueOptFieldsVM OptFields { get; private set; }
        public ControlBlockVM SMV { get; private set; }
    }
}

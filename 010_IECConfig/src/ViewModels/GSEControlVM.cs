/*
 * Presents a GOOSE control block for editing inside its logical device and LN0. The constructor
 * must run LoadGSEControl before LoadGSE, because LoadGSEControl creates the Items list that
 * LoadGSE appends the GSE entry to. The access point attribute reads through GetAP and writes
 * through ChangeAP. Both resolve the block's connection in MainViewModel.IED.RelatedSCL by IED
 * name, LDevice.inst and control block name.
 */
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Linq;

namespace IECConfig.ViewModels
{
    public class GSEControlVM : IECDataViewModel, IGroup
    {
 
        public tLDevice LDevice { get; private set; }
        public tLN0 LN { get; protected set; }//the LN container

        public tGSEControl Model { get; protected set; }

        public System.Collections.Generic.IList<IItem> Items { get; private set; }

        public GSEControlDataVM GSEControlData { get; private set; }

        public GSEVM GSE { get; private set; }

        public GSEControlVM(tGSEControl GSEControl, tLDevice ld, tLN0 ln0)
        {
            Desc = "gcGOOSE";
            Model = GSEControl;
            LDevice = ld;
            LN = ln0;
            LoadGSEControl();
            LoadGSE();
        }

        internal void LoadGSEControl()
        {
            Attributes.Add(new IECAttributeVM("ConfRev",
                                        () => Model.confRev));

            SetValue SetAppConnected = (val) => ChangeAP(val.ToString());
            // The choices are the names of every access point connected for the parent IED;
            // without a related SCL the list is empty.
            var optionsAPConnected = MainViewModel.IED.RelatedSCL != null
                        ? MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name).Select(ds => ds.apName).ToList()
                        : Enumerable.Empty<string>();

            Attributes.Add(new IECAttributeVM("AppConected",
                                () => GetAP(), SetAppConnected, optionsAPConnected));


            Items = new System.Collections.Generic.List<IItem>();
            GSEControlData = new GSEControlDataVM(this);
            Items.Add(GSEControlData);
        }

        private string GetAP()
        {
            // The connection is looked up twice, once to test it and once to read it; a block with
            // no connected access point shows an empty string.
            if (MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name, LDevice.inst, Model.name) != null)
                return MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name, LDevice.inst, Model.name).apName;
            return "";
        }


        public void ChangeAP(string val)
        {
            // Resolves the block's GSE, its current access point and the chosen access point, then
            // lets the old connection move the references of this single block to the new one.
            var gse = MainViewModel.IED.RelatedSCL.GetGSE(MainViewModel.ParentIED.name, this.LDevice.inst, this.Model.name);
            var connOLD = MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name, LDevice.inst, Model.name);
            var connNEW = MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name, val);

            System.Collections.Generic.List<tControlBlock> cbs = new System.Collections.Generic.List<tControlBlock>() { gse };

            connOLD.UpdateCbsAPReferences(connNEW, MainViewModel.IED, cbs);
        }

        internal void LoadGSE()
        {
            var gse = MainViewModel.IED.RelatedSCL.GetGSE(MainViewModel.ParentIED.name, this.LDevice.inst, this.Model.name);
            Items.Add(GSE = new GSEVM(this, gse, LDevice));
        }

    }
}

/*
 * Root of the IEC 61850 navigation tree for one IED. FillData builds the fixed groups and adds the
 * optional ones only when the first SCL IED declares the matching services, or, for SoE, when the
 * IED has SoE_FR. It then walks every logical device to put its setting, GOOSE and sampled value
 * controls, data sets, report controls and log controls under those groups. FillData runs again on
 * each IECDataRefreshEvent, clearing and rebuilding the children.
 */
using System;
using System.Collections.ObjectModel;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Microsoft.Practices.Prism.Events;
using Cymemex.Common.ResourceLibrary;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// For linking different windows to the given IECConfiguration
    /// </summary>
    public class IECInfo : GenericElementGroupVM, INavTreeChild
    {
        private IED parentIED;
        private tIED tIED;
        readonly IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
        /// <summary>
        /// It passes null as iecInfo because it is itself the root. ParentIED is overridden to
        /// return the stored IED instead of reading iecInfo.
        /// </summary>
        public IECInfo(IED ied) : base(null, "61850", "IEC 61850")
        {
            parentIED = ied;
            // Only the first IED of the related SCL is used for the service checks in FillData.
            tIED = ParentIED.RelatedSCL.IED[0];
            Children = new ObservableCollection<INavTreeChild>();

            FillData();
            // After the initial fill, each refresh event rebuilds the tree; the optional argument
            // lets FillData serve as the event handler.
            eventAggregator.GetEvent<IECDataRefreshEvent>().Subscribe(FillData);
        }

        private void FillData(object o = null)
        {
            // Clearing first keeps a refresh from duplicating groups; the group properties are
            // then replaced with new instances.
            Children.Clear();
            Children.Add(Communications = new IECElementGroupVM(this, "trl:WinTitleCommunications", "trl:WinTitleCommunications"));
            Communications.Children.Add(SubNetWorks = new IECElementGroupVM(this, "SubNetworks", "trl:SubNetWorks"));
            Communications.Children.Add(AccessPoint = new IECElementGroupVM(this, "AccessPoints", "trl:AccessPoints"));
            Communications.Children.Add(PublisherInfo = new IECElementGroupVM(this, "PublisherInfo", "trl:Publisher Info"));
            Children.Add(GOOOSEIN = new IECElementGroupVM(this, "GOOSEsIN", "trl:GOOSEsIN"));
            // SMVIN appears only when ClientServices exists with sv set.
            if (tIED.Services.ClientServices != null && tIED.Services.ClientServices.sv)
                Children.Add(SMVIN = new IECElementGroupVM(this, "SMVIN", "trl:SMVsIN"));
            Children.Add(Datasets = new DataSetGroupVM(this, "Datasets", "Datasets"));
            if (tIED.Services.SettingGroups != null)
                Children.Add(SGCB = new IECElementGroupVM(this, "SGCB", "trl:SGCB"));
            Children.Add(RCB = new RCBGroupVM(this, "ReportCtrlBlockRefGrp", "trl:Report Control Blocks"));
            Children.Add(GOOSEOUT = new GSEControlGroupVM(this, "GOOSEOUTRefGrp", "trl:GOOSEOUT"));
            // SMVOUT needs SMVsc with a max above zero, so a max of 0 leaves it out.
            if (tIED.Services.SMVsc != null && tIED.Services.SMVsc.max > 0)
                Children.Add(SMVOUT = new SMVControlGroupVM(this, "SMVOUT", "trl:SMVOUT"));
            if (tIED.Services.ConfLogControl != null)
                Children.Add(LCB = new LCBGroupVM(this, "LCBRefGrps", "trl:LCBs"));
            Children.Add(MAPINTERNAL = new IECElementGroupVM(this, "MapInternal", "trl:MapInternal"));
            Children.Add(CF = new IECElementGroupVM(this, "ConfigurationOfCFData", "trl:ConfigurationOfCFData"));
            CF.Children.Add(CFAnalog = new IECElementGroupVM(this, "AnalogData", "trl:MeasureData"));
            CF.Children.Add(CFCmd = new IECElementGroupVM(this, "CmdData", "CmdData"));
            CF.Children.Add(CFEnergy = new IECElementGroupVM(this, "Energy", "Energy CF"));
            // The SoE branch depends on the IED's SoE_FR rather than on SCL services, and holds
            // four fixed subgroups.
            if (parentIED.SoE_FR != null)
            {
                Children.Add(SoE = new GenericElementGroupVM(this, "SoEEvents", "trl:SoEEvents"));
                SoE.Children.Add(new GenericElementGroupVM(this, "SoEGeneral", "SoEGeneral"));
                SoE.Children.Add(new GenericElementGroupVM(this, "SoESyslog", "SoESyslog"));
                SoE.Children.Add(SoEMEAsGroups = new SoEMEAsGroupsVM(this, "SoEMEAGroups", "SoEMEAGroups"));
                SoE.Children.Add(new GenericElementGroupVM(this, "SoESignals", "SoESignals"));
            }

            // The groups must exist before this loop, because FillLN0data and FillLNdata add
            // children to them.
            foreach (tLDevice ld in parentIED.RelatedSCL.IED[0].GetAllLDevices())
            {
                FillLN0data(ld);
                ld.LN.ForEach(ln => FillLNdata(ln, ld));
            }
        }

        private void FillLN0data(tLDevice ld)
        {
            LN0 ln0 = ld.LN0;
            // SGCB is only created when SettingGroups services exist; if an LN0 has SettingControl
            // without them, SGCB is null here and the setting control is skipped.
            if (ln0.SettingControl != null && SGCB != null)
            {
                // SettingControl is a single object here, giving one entry. GSEControl and
                // SampledValueControl are iterated and give one entry each.
                SGCB.Children.Add(new IECElementVM(ld, ln0, ln0.SettingControl, SGCB));
            }
            if (ln0.GSEControl != null && GOOSEOUT != null)
            {
                ln0.GSEControl.ForEach(gooseout => GOOSEOUT.Children.Add(new IECElementVM(ld, ln0, gooseout, GOOSEOUT)));
            }
            if (ln0.SampledValueControl != null && SMVOUT != null)
            {
                ln0.SampledValueControl.ForEach(svc => SMVOUT.Children.Add(new IECElementVM(ld, ln0, svc, SMVOUT)));
            }
            // LN0 is also passed through FillLNdata, so its data sets, report controls and log
            // controls are collected like those of other LNs.
            FillLNdata(ln0, ld);
        }

        private void FillLNdata(tAnyLN ln, tLDevice ld)
        {
            // Datasets and RCB are created on every fill, so they need no null check, unlike LCB.
            if (ln.DataSet != null)
            {
                // Data set and report entries also receive the group Id, unlike the LN0 controls.
                ln.DataSet.ForEach(ds => Datasets.Children.Add(new IECElementVM(ld, ln, ds, Datasets, Datasets.Id)));
            }
            if (ln.ReportControl != null)
            {
                ln.ReportControl.ForEach(rc => RCB.Children.Add(new IECElementVM(ld, ln, rc, RCB, RCB.Id)));
            }
            if (ln.LogControl != null && LCB != null)
            {
                // LCB is null when ConfLogControl is absent, so any LogControl present here is
                // skipped.
                ln.LogControl.ForEach(lc => LCB.Children.Add(new IECElementVM(ld, ln, lc, LCB, LCB.Id)));
            }
        }

        #region Default Properties
        public IECElementGroupVM Communications { get; set; }
        /// <summary>
        /// Group for all subnetworks
        /// </summary>
        public IECElementGroupVM SubNetWorks { get; set; }

        public IECElementGroupVM AccessPoint { get; set; }
        public IECElementGroupVM PublisherInfo { get; set; }

        public IECElementGroupVM GOOOSEIN { get; set; }

        public IECElementGroupVM SMVIN { get; set; }
        public DataSetGroupVM Datasets { get; set; }
        public IECElementGroupVM SGCB { get; set; }
        public IECElementGroupVM RCB { get; set; }
        public GSEControlGroupVM GOOSEOUT { get; set; }
        public SMVControlGroupVM SMVOUT { get; set; }
        public LCBGroupVM LCB { get; set; }
        public IECElementGroupVM MAPINTERNAL { get; set; }
        public IECElementGroupVM CF { get; set; }
        public IECElementGroupVM CFAnalog { get; set; }
        public IECElementGroupVM CFCmd { get; set; }
        public IECElementGroupVM CFEnergy { get; set; }
        public GenericElementGroupVM SoE { get; set; }
        public SoEMEAsGroupsVM SoEMEAsGroups { get; set; }
        public override IED ParentIED => parentIED;
        #endregion
    }
}

/*
 * Wraps one logical node, either LN0 or a plain LN, deriving its display text, SCL selector and
 * FCDA path from prefix, class and instance. The constructor first builds the report control block
 * view models. It then walks every data object of the node's type from the SCL DataTypeTemplates,
 * creating a DOVM for each one and collecting its ISE and ISM roles into ISEandISMs.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using System.Collections.ObjectModel;

namespace CIDImporter.ViewModels
{
    public class LNodeVM : CustomViewModelBase<tAnyLN>
    {
        private tAnyLN model;

        public string LNClass;
        public string Prefix;
        public string Inst;
        public LNodeVM(tAnyLN lNode, LDeviceVM parentLD)
        {
            this.model = lNode;
            this.Parent = parentLD;
            this.ParentIED = parentLD.ParentIED;

            this.IsExpanded = true;

            // LN0 has no prefix, so Prefix is empty. Any other node is cast to tLN.
            tLN0 lN0 = model as tLN0;
            tLN lN;
            if (lN0 != null)
            {
                LNClass = lN0.lnClass;
                Prefix = string.Empty;
                Inst = lN0.inst;
            }
            else
            {
                lN = model as tLN;
                LNClass = lN.lnClass;
                Prefix = lN.prefix;
                Inst = lN.inst;
            }
            // For example, prefix "Q0", class "XCBR", inst "1" and desc "Breaker" give "Q0XCBR1 -
            // Breaker". An empty desc drops the suffix.
            this.Desc = Prefix + LNClass + Inst + (string.IsNullOrEmpty(lNode.desc) ? "" : " - " + lNode.desc);
            this.SCLPath = "LN[@prefix='" + Prefix + "' and @lnClass='" + LNClass + "' and @inst='" + Inst + "']";
            // With device inst "CTRL" this gives "CTRL/Q0XCBR1", the form compared with the
            // MandoName attribute in LDeviceVM.
            this.FCDAPath = parentLD.Model.inst + "/" + Prefix + LNClass + Inst;

            var types = MainViewModel.SCL.DataTypeTemplates;

            // Without ReportControl entries the list stays empty, so HasAnyRCB is false.
            if (lNode.ReportControl != null)
            {
                this.reportControlBlocks = lNode.ReportControl
                    .Select(rc => new ReportControlVM(rc, this))
                    .OrderBy(rc => rc.Model.name, CustomViewModelBase<tAnyLN>.DescComparer)
                    .ToList();
            }

            // The node type is resolved by lnType id through the static MainViewModel.SCL
            // templates.
            LNodeType = types.LNodeType.SingleOrDefault(nty => nty.id == lNode.lnType);

            foreach (var dio in LNodeType.DO)
            {
                // The DOI instance is optional and may be null, while the DO definition always
                // comes from the node type.
                var doi = (lNode.DOI == null) ? null : lNode.DOI.SingleOrDefault(d => d.name == dio.name);
                var tDoType = types.DOType.SingleOrDefault(dty => dty.id == dio.type);
                var doiVM = new DOVM(tDoType, this, ParentIED, false, dio, doi);
                DOs.Add(doiVM);

                // A DO that is both ISE and ISM yields two entries: one flagged true for the ISE
                // role and one flagged false for the ISM role.
                if (doiVM.IsISE)
                    iseAndIsm.Add(new ISEOrISM(doiVM, true));
                if (doiVM.IsISM)
                    iseAndIsm.Add(new ISEOrISM(doiVM, false));
            }

        }

        #region private Fields

        private List<ReportControlVM> reportControlBlocks = new List<ReportControlVM>();
        private readonly IList<ISEOrISM> iseAndIsm = new List<ISEOrISM>();
        readonly List<DOVM> dos = new List<DOVM>();
        private ObservableCollection<DOVM> _selectableDOs = new ObservableCollection<DOVM>();

        #endregion

        #region Properties

        public string Desc { get; private set; }

        public override tAnyLN Model
        {
            get { return (model); }
        }

        public string SCLPath { get; private set; }

        public string FCDAPath { get; private set; }

        public tLNodeType LNodeType { get; private set; }

        public bool HasAnyRCB
        {
            get { return this.ReportControlBlocks != null && this.ReportControlBlocks.Any(); }
        }
        public IEnumerable<ReportControlVM> ReportControlBlocks
        {
            get { return (this.reportControlBlocks); }
        }

        public IList<DOVM> DOs
        {
            get { return this.dos; }
        }

        public ObservableCollection<DOVM> SelectableDOs
        {
            get { return _selectableDOs; }
        }

        public IList<ISEOrISM> ISEandISMs
        {
            get { return this.iseAndIsm; }
        }

        #endregion

    }
}

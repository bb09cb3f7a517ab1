using PartialDataInsert.ViewModels;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace PartialDataInsert
{
    public partial class PartialDataInsert
    {
        /// <summary>
        /// Brings the IEC 61850 parts chosen in the dialog from each source IED into the target's SCL: for every
        /// logical node with something checked, the node itself (cloned when the target LD lacks it, under the chosen
        /// prefix and instance), then its DAI data, external references, datasets and control blocks as ticked; last,
        /// the resources those need.
        /// </summary>
        private static void InsertIEC(MainViewModel mainVM, DataInsert inserter)
        {
            foreach (IECModelVM iecModel in mainVM.iecModelList.Where(iec => iec.IsChecked != false))
            {
                var iecInsert = new DataInsertIEC(iecModel.IED, mainVM.TargetIED, inserter);
                foreach (LDVM ldVM in iecModel.Children.OfType<LDVM>().Where(ld => ld.IsChecked != false))
                {
                    foreach (LNVM lnVM in ldVM.Children.OfType<LNVM>().Where(ln => ln.IsChecked != false))
                    {
                        inserter.ProcessingItem = lnVM.Desc;
                        // The logical device picked in the dialog, else the one with the source's inst (created under
                        // the same access point when the target lacks it).
                        tLDevice targetLD = lnVM.TargetLD ?? iecInsert.GetTargetLD(ldVM.LD, ldVM.AP.name);
                        if (targetLD == null)
                        {
                            iecInsert.AddMessage(false, ldVM.Desc + " - " + lnVM.Desc);
                            continue;
                        }
                        string info = targetLD.inst + " - " + lnVM.Desc;
                        string inst = lnVM.SelectedInst.ToString();
                        tAnyLN targetLN;
                        if (lnVM.LN is tLN0)
                        {
                            targetLN = targetLD.LN0;
                        }
                        else
                        {
                            if (targetLD.LN == null) targetLD.LN = new List<tLN>();
                            targetLN = targetLD.FindAnyLNode(lnVM.LNClass, inst, lnVM.SelectedPrefix);
                        }

                        if (targetLN == null)
                        {
                            // A new node takes all of the source's data with it.
                            targetLN = iecInsert.CloneLN(lnVM.LN, targetLD, lnVM.SelectedPrefix, inst);
                            iecInsert.AddMessage(true, info);
                        }
                        else if (lnVM.DAIData.IsChecked == true)
                        {
                            iecInsert.CopyLNData(lnVM.LN, targetLN);
                            iecInsert.AddMessage(true, info + ": " + lnVM.DAIData.Desc);
                        }

                        if (lnVM.ExtRefs.IsChecked == true)
                            iecInsert.AddMessage(iecInsert.ImportExtRefs(lnVM.LN, targetLN), info + ": " + lnVM.ExtRefs.Desc);
                        if (lnVM.Datasets.IsChecked == true)
                            iecInsert.AddMessage(iecInsert.ImportDatasets(lnVM.LN, targetLN), info + ": " + lnVM.Datasets.Desc);
                        if (lnVM.RCBs.IsChecked == true)
                            iecInsert.AddMessage(iecInsert.ImportRCBs(lnVM.LN, targetLN), info + ": " + lnVM.RCBs.Desc);
                        if (lnVM.GCBs != null && lnVM.GCBs.IsChecked == true)
                            iecInsert.AddMessage(iecInsert.ImportGCBs(ldVM.AP, ldVM.LD, (tLN0)lnVM.LN, (tLN0)targetLN), info + ": " + lnVM.GCBs.Desc);
                        if (lnVM.SMVs != null && lnVM.SMVs.IsChecked == true)
                            iecInsert.AddMessage(iecInsert.ImportSMVs(ldVM.AP, ldVM.LD, (tLN0)lnVM.LN, (tLN0)targetLN), info + ": " + lnVM.SMVs.Desc);
                        if (lnVM.LCBs.IsChecked == true)
                            iecInsert.AddMessage(iecInsert.ImportLCBs(lnVM.LN, targetLN), info + ": " + lnVM.LCBs.Desc);
                    }
                }
                iecInsert.InsertRelatedResources();
            }
        }
    }
}

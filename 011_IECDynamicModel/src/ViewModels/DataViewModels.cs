/*
 * Tree nodes for a GSE control and a data set, each wrapping its model and the owning logical node
 * given at construction.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    public class GSEControlVM : CustomViewModel<tGSEControl>
    {
        private LNodeVM parentLN;
        public GSEControlVM(tGSEControl item, LNodeVM lNodeVM)
        {
            Model = item;
            parentLN = lNodeVM;
        }

        public override tGSEControl Model { get; }
        /// <summary>
        /// Example: logical-node path P and control name G give P.G.
        /// </summary>
        public string FCDAPath => parentLN.FCDAPath + "." + Model.name;
    }

    public class DataSetVM : CustomViewModel<tDataSet>
    {
        public LNodeVM parentLN;
        public DataSetVM(LNodeVM lNodeVM, tDataSet tDataSet)
        {
            parentLN = lNodeVM;
            Model = tDataSet;
        }

        public override tDataSet Model { get; }
    }
}

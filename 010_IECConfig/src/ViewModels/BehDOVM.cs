/*
 * Edits the behaviour configuration of one data object by way of two child grids: a list of
 * behaviours and a list of operations, both built from the same DOVM. The constructor initialises
 * the user DOI before creating the children, because each child's constructor filters
 * DOVM.UserDOI.DAI. ConfigFinished then merges the children's DAI lists back into the DOI,
 * computes its id and saves it.
 */
using IECDynamicModel.ViewModels;
using System.Collections.Generic;
using System.Windows;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;

namespace IECConfig.ViewModels
{
    public class BehDOVM : IECDataViewModel
    {
        IECDynamicModel.ViewModels.DOVM DOVM;
        BehsListVM behsList;
        SignalsListVM signalsList;
        public BehDOVM(IECDynamicModel.ViewModels.DOVM dynDOVM)
        {
            DOVM = dynDOVM;
            _desc = "BehConfTitle";
            DOVM.InitializeUserDOI(MainViewModel.IED, dynDOVM.UserCDC);
            Children.Add(behsList = new BehsListVM(dynDOVM));
            Children.Add(signalsList = new SignalsListVM(dynDOVM));
        }

        public override void ConfigFinished()
        {
            // The DOI takes the behaviour list's own List object, so the AddRange below also grows
            // BehsListDAIs. The DAIs end up with behaviours first, then operations.
            DOVM.UserDOI.DAI = behsList.BehsListDAIs;
            DOVM.UserDOI.DAI.AddRange(signalsList.SignalsListDAIs);
            DOVM.UserDOI.CalculateIntId(DOVM.DOIorSDI);
            DOVM.SaveUserDOI();
        }
    }
}

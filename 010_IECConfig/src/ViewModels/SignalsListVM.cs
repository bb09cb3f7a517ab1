/*
 * Shows the operations of a behaviour data object as an editable grid with add and delete. Each
 * row wraps one DAI named Operations. Its columns are defined by the Ref entries of the CDC's
 * Operations attribute. The DAI list built here is read back by BehDOVM.ConfigFinished.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Cymemex.Common.Infrastructure.Wpf;
using IECDynamicModel.ViewModels;
using System.Collections;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System;

namespace IECConfig.ViewModels
{
    public class SignalsListVM : IECDataGridVM
    {
        #region Constants 
        public const string OPERATIONS = "Operations";
        #endregion

        #region Properties
        public IECDynamicModel.ViewModels.DOVM DOVM;
        public AT OperationsAt;
        IList SignalsList;
        public override IList ItemsList { get { return SignalsList; } }
        public List<DAI> SignalsListDAIs;
        #endregion

        #region Constructor
        public SignalsListVM(IECDynamicModel.ViewModels.DOVM dynDOVM)
        {
            DOVM = dynDOVM;
            // Single throws if the CDC has no attribute named Operations, or more than one.
            OperationsAt = dynDOVM.UserCDC.At.Single(at => at.Name == OPERATIONS);
            Desc = OperationsAt.Desc;
            DummyVisible = false;
            Dummy = new Dummy(new OperationsVM(this), null);
            // ToList copies the matching DAIs into a list separate from UserDOI.DAI.
            SignalsListDAIs = DOVM.UserDOI.DAI.Where(dai => dai.Name == OPERATIONS).ToList();           
            SignalsList = new SyncCollection<OperationsVM, DAI>(SignalsListDAIs, dai => new OperationsVM(this, dai));
        }
        #endregion

        #region IECDataGridVM
        public override bool CanAddItems { get { return true; } }
        public override bool CanDeleteItems { get { return true; } }
        public override bool CanReorderItems { get { return false; } }

        public override void AddElements()
        {
            // The new DAI is built from OperationsAt and then named Operations, so the filter
            // above would pick it up again on reload.
            DAI dai = new DAI(OperationsAt) { Name = OPERATIONS };
            SignalsList.Add(new OperationsVM(this, dai));
        }
        #endregion

        #region OperationsVM
        public class OperationsVM : IECItemVM, IModel<DAI>
        {
            public DAI Model { get; protected set; }
            private readonly SignalsListVM parentBEHDOI;

            /// <summary>
            /// Used for the Dummy row: it holds no Model and has one editable VisString column for
            /// each Ref.
            /// </summary>
            public OperationsVM(SignalsListVM parentBEHDOI)
            {
                this.parentBEHDOI = parentBEHDOI;
                parentBEHDOI.OperationsAt.Ref.ForEach(r =>
                {
                    Children.Add(new IECAttributeVM(r.Desc, isReadOnly: false, btype: "VisString"));
                });
            }

            public OperationsVM(SignalsListVM parentBEHDOI, DAI dai)
            {
                this.parentBEHDOI = parentBEHDOI;
                AT at = parentBEHDOI.OperationsAt;
                // Passing the index i lets each ResourceInfo column edit the matching Ref position
                // of the same DAI.
                for (int i = 0; i < at.Ref.Count; i++)
                {
                    Ref r = at.Ref[i];
                    Children.Add(new DOIVM.ResourceInfo(parentBEHDOI.DOVM, at, r.Desc, r.Reftype, r.Tooltip, dai, i));
                }
                Model = dai;
            }
        }
        #endregion
    }
}

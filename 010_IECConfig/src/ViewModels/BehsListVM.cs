/*
 * Shows the behaviours linked to a data object as a grid that accepts drag-and-drop but has no add
 * button. The constructor takes the DAIs named BehsList from the user DOI and wraps each one in a
 * BehPDM. Dropping a "Beh" DOVM from another IED adds a new BehPDM whose DAI stores the source's
 * int id in _references. Each BehPDM later resolves that key back to its source DOVM and shows
 * read-only facts about it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IECDynamicModel.ViewModels;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.ModelsCID;
using GooseInTree.ViewModels;
using GongSolutions.Wpf.DragDrop;

namespace IECConfig.ViewModels
{
    public class BehsListVM : IECDataGridVM, IDropValidation
    {
        #region Constants
        public const string BEHSLIST = "BehsList";
        #endregion

        #region Properties
        public IECDynamicModel.ViewModels.DOVM DOVM;
        IList BehsList;
        public override IList ItemsList { get { return BehsList; } }
        public List<DAI> BehsListDAIs;
        #endregion

        #region Constructor
        public BehsListVM(IECDynamicModel.ViewModels.DOVM dynDOVM)
        {
            DOVM = dynDOVM;
            // Single throws if the CDC has no attribute named BehsList, or more than one.
            AT behsAt = dynDOVM.UserCDC.At.Single(at => at.Name == BEHSLIST);
            Desc = behsAt.Desc;
            DummyVisible = false;
            Dummy = new Dummy(new BehPDM(), null);
            // ToList copies the matches, so this list is separate from UserDOI.DAI until
            // BehDOVM.ConfigFinished assigns it back.
            BehsListDAIs = DOVM.UserDOI.DAI.Where(dai => dai.Name == BEHSLIST).ToList();
            BehsList = new SyncCollection<BehPDM, DAI>(BehsListDAIs, dai => new BehPDM(this, dai));
        }
        #endregion

        #region IECDataGridVM
        public override bool CanDeleteItems { get { return true; } }
        public override bool CanReorderItems { get { return false; } }
        #endregion

        #region IDropValidation
        public bool ValidateDragValues(object sourceElement)
        {
            IECDynamicModel.ViewModels.DOVM source = sourceElement as IECDynamicModel.ViewModels.DOVM;
            // The int id must be non-empty because it becomes the DAI's _references, which the DAI
            // constructor of BehPDM uses as its lookup key.
            if (source != null
                && source.ParentIED.Model != MainViewModel.ParentIED
                && source.Name == "Beh"
                && !string.IsNullOrEmpty(source.DOIorSDI.GetIntId())
                )
            {
                return true;
            }
            return false;
        }

        public void ApplyDragValues(int index, object sourceElement)
        {
            IECDynamicModel.ViewModels.DOVM source = sourceElement as IECDynamicModel.ViewModels.DOVM;
            // The index argument is ignored, so the new row goes wherever BehsList.Add places it.
            BehsList.Add(new BehPDM(this, source));
        }
        #endregion

        #region BehPDM
        public class BehPDM : IECItemVM, IModel<DAI>
        {
            public DAI Model { get; protected set; }
            IECDynamicModel.ViewModels.DOVM sourceBeh;
            string[] references = new string[3];

            #region Constructors
            /// <summary>
            /// Used only for the grid's Dummy row; sourceBeh stays null, so every row shows null
            /// and the operations getter is null.
            /// </summary>
            public BehPDM(BehsListVM parentBEHDOI = null)
            {
                LoadData();
            }

            public BehPDM(BehsListVM parentBEHDOI, DAI dai)
            {
                // Rows restored from saved DAIs find their source DOVM through the static
                // SourceModelDOIs, keyed by the same _references string written by the drop
                // constructor.
                sourceBeh = IECDynamicModel.ViewModels.DOVM.SourceModelDOIs[dai._references];
                Model = dai;
                LoadData();
            }

            public BehPDM(BehsListVM parentBEHDOI, IECDynamicModel.ViewModels.DOVM sourceBeh)
            {
                this.sourceBeh = sourceBeh;
                Model = new DAI
                {
                    Name = BEHSLIST,
                    _references = sourceBeh.DOIorSDI.GetIntId()
                };
                LoadData();
            }
            #endregion

            internal void LoadData()
            {
                // Copies at most three PredefResources into references. The check comes before the
                // write, so a fourth entry stops the loop and any entries beyond it are ignored.
                // Slots with no resource stay null.
                int i = 0;
                GetValue operations = null;
                if (sourceBeh != null)
                {
                    foreach (string r in sourceBeh.PredefResources)
                    {
                        if (i > 2)
                            break;
                        references[i++] = r;
                    }

                    // The operations text comes from the enum type of the source's stVal attribute
                    // in the IED's DataTypeTemplates. For enum values "A" and "B" the getter
                    // yields "A,B".
                    tAbstractDataAttribute enumDA = sourceBeh.Model.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, "stVal");
                    tEnumType enumType = MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetEnumtype(enumDA.type);
                    operations = () => string.Join(",", enumType?.EnumVal.Select(en => en.Value));
                }

                // Each row reads its value through a lambda, so the value is computed when the row
                // is read and not when the row is built.
                Children.Add(new IECAttributeVM(
                    desc: "Beh in Predefined DM",
                    valueGetter: () => sourceBeh?.FCDAPath));
                Children.Add(new IECAttributeVM(
                    desc: "Description",
                    valueGetter: () => sourceBeh?.Desc));
                Children.Add(new IECAttributeVM(
                    desc: "Operations",
                    valueGetter: operations));
                Children.Add(new IECAttributeVM(
                    desc: $"Reference1",
                    valueGetter: () => references[0]));
                Children.Add(new IECAttributeVM(
                    desc: $"Reference2",
                    valueGetter: () => references[1]));
                Children.Add(new IECAttributeVM(
                    desc: $"Reference3",
                    valueGetter: () => references[2]));
            }
        }
        #endregion
    }
}
